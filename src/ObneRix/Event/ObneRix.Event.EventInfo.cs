/*
 * Describes one event, and wraps lists of events, as serializable data. The type checks pass the
 * stored numeric type to EventCommon, and the period checks compare stored dates against
 * DateTime.AdjustUtcNow. optimize builds on checkConditionEventPeriod to drop the point-event list
 * once the event is outside its period.
 */
using System;
using UnityEngine;

namespace ObneRix.Event {
/**
 * イベント情報構造
 */
	[Serializable]
	public class EventInfo
	{
		public string	eventId			;				// System
		public int		eventType		;				// System
		public DateTime	startDate		;				// System
		public DateTime	endDate			;				// System
		public DateTime	endBattleDate	;				// System
		public DateTime	endEncountDate	;				// ポイント
		public DateTime	matchingEndDate	;				// PvP
		public int		pointEventNum	;				// ポイント
		public PointEventInfo[]	pointEventList	;		// ポイント

		//---------------------------->
		// イベント種別を初期化
		public void clearEventType( )
		{
			this.eventType = 0;
		}

		//----------------------->
		// 有効なイベントのみtrue
		public bool isEventType_Valid( )
		{
			return EventCommon.isEventType_Valid( eventType );
		}

		//----------------------->
		// ボスイベント
		public bool isEventType_Boss( )
		{
			return EventCommon.isEventType_Boss( eventType );
		}

		//----------------------->
		// ポイントイベント
		public bool isEventType_Point( )
		{
			return EventCommon.isEventType_Point( eventType );
		}

		//----------------------->
		// PvP イベント
		public bool isEventType_PvP( )
		{
			return EventCommon.isEventType_PvP( eventType );
		}

		//----------------------->
		// ランキングイベント
		public bool isEventType_Ranking( )
		{
			return EventCommon.isEventType_Ranking( eventType );
		}

		//----------------------->
		// イベント種別文字列
		public string getEventTypeString( )
		{
			// Enum.GetName returns null when eventType matches no EventType member, so callers may
			// receive null.
			string str = Enum.GetName( typeof(EventType), eventType);
			return str;
		}

		//-------------------------------------------------------------------
		// イベント開催期間内かどうかチェックする.
		// 常設は[true]
		public bool checkConditionEventPeriod( )
		{
			// A null bound counts as open; the start is inclusive and the end exclusive, so at
			// exactly endDate the event is already closed.
			System.DateTime now = DateTime.AdjustUtcNow;
			
			if ( startDate != null ) {
				if ( startDate.Parse() > now ) {

					return false;
				}
			}
			if ( endDate != null ) {
				if ( endDate.Parse() <= now ) {
					
					return false;
				}
			}

			return true;
		}

		//-------------------------------------------------------------------
		// イベントバトル開催期間内かどうかチェックする.
		// 常設は[true]
		public bool checkConditionEventBattlePeriod( )
		{
			System.DateTime now = DateTime.AdjustUtcNow;
			
			// イベント終了日
			DateTime end = null;

			// The end date depends on the type; for a type other than boss, point or PvP, end
			// stays null and the method returns false.
			if( isEventType_Boss() ) {
				// ボスバトル
				end = this.endBattleDate;
			
			}else if ( isEventType_Point() ) {
				// ポイントバトル
				end = this.endEncountDate;

			}else if (isEventType_PvP()) {
				// PvPバトル
				end = this.matchingEndDate;
			}

			// Unlike checkConditionEventPeriod, a missing date here means closed rather than open.
			if ( this.startDate == null || end == null ) {
				return false;
			}

			if ( this.startDate.Parse() > now ||
				 end.Parse() <= now ) {
					
				return false;
			}

			return true;
		}

		//-------------------------------------------------------------------
		// イベント終了日を過ぎていたらポイントイベント情報を削除する
		// [true]=削除した
		public bool optimize( )
		{
			if ( this.pointEventList == null ) {
				return false;
			}

			// checkConditionEventPeriod is also false before the start date, so the list is
			// cleared for events that have not begun as well as for finished ones.
			if ( this.checkConditionEventPeriod() == true ) {
				return false;
			}

			this.pointEventNum	= 0;
			this.pointEventList	= null;

			return true;
		}

		//-------------------------------------------------------------------
		// PvPバトルで指定したクエストが有効か
		// 有効であれば[true]
		public bool checkValidEventInfo( string questId )
		{
			if ( this.pointEventList == null ) {
				return false;
			}

			// An entry with a null questId accepts any quest; an empty list accepts none.
			foreach ( PointEventInfo info in this.pointEventList ) {
				if (info.questId == null) {
					return true;
				} else if ( info.questId == questId ){
					return true;
				}
			}

			return false;
		}
	};	//class EventInfo {}

	/**
	 * イベントリスト構造
	 */
	[Serializable]
	public class EventList
	{
		public	int				eventNum	;
		public	EventInfo[]		eventList	;
	};	//class EventList {}

} // namespace ObneRix.Event {}
