/*
 * Collects the names of the PvP server calls, the PvP prefab paths and the serializable data the
 * PvP screens use. It also caches the latest PvP event list and its EventInfo in static fields.
 * SetPvPEventList fills that cache and stamps the time, and IsNeedUpdatePvPEventList uses the
 * stamp to decide when to refresh. Until the list is set, the getters for ranking points and arena
 * count return 0. PvPEventList, PvPArenaInfo, OpponentInfo, DeckInfo, MatchingList and PvPResult
 * describe the event, its arenas, opponents and a battle result.
 */
using UnityEngine;
using System;

namespace ObneRix.Event {
public static class PvP {
	public const string	apiNameGetPvPEventList		= "GetPvPEventList";
	public const string	apiNameGetPvPMatchingList	= "GetPvPMatchingList";
	public const string	apiNameStartPvPBattle		= "StartPvPBattle";
	public const string	apiNameEndPvPBattle			= "EndPvPBattle";
	public const string	apiNameGetAllRanking		= "GetPvPAllRanking";
	public const string	apiNameGetFriendRanking		= "GetPvPFriendRanking";
	public const string	apiNameGetPvPHistoryList	= "GetRaidHistoryList";
	public const string	prefabNameArenaList			= "ArenaList";
	public const string prefabNameOpponentList		= "OpponentList";
	public const string prefabNameDeckCheck			= "PvPDeckCheck";
	public const string	prefabNameVS				= "VS";
	public static readonly Vector3 OPPONENT_DETAIL_POS = new Vector3(0f,-60f,0f);
	public const string	AWS_IMAGE_PATH				= "/pvp/image";
	/// <summary>
	/// Minimum age, in seconds, of the cached list before IsNeedUpdatePvPEventList asks for a
	/// refresh.
	/// </summary>
	private const int	INFO_UPDATE_INTERVAL		= 30;	// 秒
	/// <summary>
	/// These values match the numbers stored in PvPArenaInfo.pointType.
	/// </summary>
	public enum ArenaPointType {
		normal_e		= 0,
		no_ranking_e	= 1,
	}

	// リソースパスを作成
	public static string GetGUIPath(string prefabName){
		// For example, prefabNameVS gives "Event/PvP/VS".
		return string.Format("Event/PvP/{0}", prefabName);
	}

	private static PvPEventList	_pvpEventList	= null;
	private static EventInfo	_eventInfo		= null;
	/// <summary>
	/// Starting at MinValue makes the first update check report that a refresh is needed.
	/// </summary>
	private static System.DateTime	_lastUpdateList	= System.DateTime.MinValue;

	public static PvPEventList GetPvPEventList(){
		return _pvpEventList;
	}

	public static EventInfo GetEventInfo() {
		return _eventInfo;
	}
	
	/// <summary>
	/// The time is stamped even for a null list, so a null result still postpones the next refresh.
	/// The monster bonus event id is cleared first and then set only when a list is present.
	/// </summary>
	public static void SetPvPEventList(PvPEventList info, EventInfo eventInfo){
		_pvpEventList = info;
		_eventInfo = eventInfo;
		_lastUpdateList = DateTime.AdjustUtcNow;
		EventMonsterBonusData.clearEventId();
		if (info == null) {
			return;
		}
		EventMonsterBonusData.setEventId(info.eventId);
	}

	// 情報の更新が必要かどうか
	public static bool IsNeedUpdatePvPEventList() {
		TimeSpan timeSpan = (DateTime.AdjustUtcNow - _lastUpdateList);

		// The check is strictly greater: at exactly 30 seconds no update is requested yet.
		if ( (double)INFO_UPDATE_INTERVAL < timeSpan.TotalSeconds ) {
			return true;
		}
		return false;
	}

	// レイドポイントを取得
	public static long GetRankingPoint() {
		if ( _pvpEventList == null ) {
			return 0;
		}
		return _pvpEventList.rankingPoint;
	}

	// 利用可能なアリーナ数を取得
	public static int GetAvailableArenaCount() {
		if ( _pvpEventList == null ) {
			return 0;
		}
		return _pvpEventList.arenaNum;
	}

	// 指定したアリーナが選択可能かどうか
	public static bool CheckSelectArena(PvPArenaInfo arenaInfo, out EndCheckReason reason) {
		// Every arena is accepted, and the reason is always none_e.
		reason = EndCheckReason.none_e;
		return true;
	}
/**
 * アリーナデータ構造
 */
	[Serializable]
	public class PvPArenaInfo
	{
		public string	eventId				;		// イベントID
		public string	arenaId				;		// アリーナID
		public string	bgId				;		// 背景キー
		public int		order				;		// 表示順
		public int		needStamina			;		// 消費スタミナ量
		public int		battleTimeLimit		;		// タイムリミット
		public float	dmgRate				;		// 通常ダメージ
		public float	dmgRateOpponent		;		// 相手に対するダメージ
		public int		pointType			;		// ポイント増減計算方式(0=通常、1=ランキング無し)
		public float	continueAtkRate		;		// ダメージ増加量
	
		public string	Name {
			get {
				string txt = LocalizedData.GetText( LocalizedData.Category.PvPArenaName, this.arenaId , false );
				// When there is no localized name for the arenaId, a shared default arena name is
				// used.
				return (txt != null)? txt : TxtLib.getStringWithEnumWithKey( TxtLib.Lib.EventLib , "pvpDefaultArenaName" ) ;
			}
		}
	};	//class PvPArenaInfo {}

/**
 * イベント情報リストデータ構造
 */
	[Serializable]
	public class PvPEventList
	{
		public string			eventId			;					// イベントID
		public DateTime			eventStartDate	;					// イベント開始日
		public DateTime			eventEndDate	;					// イベント終了日
		public DateTime			matchingEndDate	;					// マッチング終了日
		public uint				monsterId		;					// ボスモンスターID
		public string			pictureTop		= string.Empty;		// 写真(TOP)
		public string			pictureInfo		= string.Empty;		// 写真(イベント情報)
		public int				arenaNum		;					// 利用可能アリーナの数
		public PvPArenaInfo[]	arenaList		;					// 利用可能アリーナ
		public int				ranking			;					// 現在順位
		public long				rankingPoint	;					// 現在順位計算の元になるレイドポイント
		public long				battlePoint		;					// バトル貢献度
		public int				battleCount		;					// プレイした回数
		public int				winCount		;					// 勝利回数
		public int				loseCount		;					// 敗北回数
		public ButtonInfo[]		buttonInfo		;					// イベント下の領域ボタン

		public PvPEventList() {}

		public bool IsInSession {
			// Only matchingEndDate is checked: a null date means not in session, and the start
			// date plays no part.
			get { return (this.matchingEndDate != null) ? (DateTime.AdjustUtcNow < this.matchingEndDate.Parse()) : false ; }
		}

		public int GetAvailableArenaNum() {
			// This counts the array itself, which can differ from the arenaNum value reported by
			// the server.
			return (this.arenaList != null) ? this.arenaList.Length : 0 ;
		}

		// 指定したアリーナ情報を取得
		public PvPArenaInfo GetArenaInfo( string arenaId ) {
			if (this.arenaList == null) {
				return null;
			}
			// The first arena with an equal arenaId is returned; null means none matched or there
			// is no list.
			foreach (var arenaInfo in this.arenaList) {
				if (arenaId == arenaInfo.arenaId) {
					return arenaInfo;
				}
			}
			return null;
		}
	
	};	// public class PvPEventList {}

	

	// マイデッキ情報
	[Serializable]
	public class DeckInfo
	{
		public UserMonsterData.Info deck1;
		public UserMonsterData.Info deck2;
		public UserMonsterData.Info deck3;
		public UserMonsterData.Info deck4;
		public UserMonsterData.Info deck5;
		public UserMonsterData.Info deck6;
		public UserMonsterData.Info deck7;
		public UserMonsterData.Info deck8;

	    // スロットを指定してデッキ情報を取得する
		public UserMonsterData.Info GetSlot(int idx)
		{
			UserMonsterData.Info deck;
			// Slots 0 to 7 map to deck1 to deck8; any other index logs an error and returns null.
			switch (idx)
			{
			case 0:     deck = deck1; break;
			case 1:     deck = deck2; break;
			case 2:     deck = deck3; break;
			case 3:     deck = deck4; break;
			case 4:     deck = deck5; break;
			case 5:     deck = deck6; break;
			case 6:     deck = deck7; break;
			case 7:     deck = deck8; break;
			default:    Debug.LogError("out of range:{0}", idx); deck = null; break;
			}
			return deck;
		}
	};	// public class DeckInfo {}

   // 対戦相手情報
	[Serializable]
	public class OpponentInfo {
		public string			gameuserId;				// ゲームユーザーID
		public string			viewUserUid;			// 閲覧データ用ユーザーUID
		public int				avatarId;				// アイコン
		public string			nickname;				// ニックネーム
		public int				level;					// レベル
		public UserMonsterData.Info	leader;				// リーダーモンスター
		public long				rankingPoint;			// 順位計算の元となるレイドポイント
		public long				battlePoint;			// バトル貢献度
		public int				stackAvgTime;			// バトル残り時間平均
		public int				stackAvgLine;			// バトル積み上がり平均
		public DeckInfo			deckInfo;				// 登録デッキ情報(最大8つまで)
		public DateTime			lastLoginDate;			// ラストログイン日時
		public int				totalPower;				// パワー

		public OpponentInfo() {}

	};	// public class OpponentInfo {}

/**
 * 対戦相手リスト情報構造
 */
	[Serializable]
	public class MatchingList
	{
		public int				matchingNum;			// 対戦相手の人数
		public OpponentInfo[]	matchingList;			// 対戦相手リスト

		public MatchingList() {}
	
	};	// public class MatchingList {}

  
/**
 * バトル結果構造
 */
	[Serializable]
	public class PvPResult
	{
		public	Boolean				isWin;					// バトル結果(true=勝利、false=敗北)
		public	UserData.Info		oldStatus;				// ミッション報酬取得した時のプレイヤー情報
		public	uint				leaderMonsterId;		// リーダーになっているモンスターのID
		public  UserData.Info		status;					// ミッション報酬取得後のプレイヤー情報
		public  OpponentInfo		opponentData;			// 対戦相手のユーザー情報
		public	int					getExp;                 // プレイヤーが獲得した経験値
		public	int					getMoney;               // プレイヤーが獲得したお金
		public	int					getRankingPoint;		// イベントポイント獲得数
		public	int					getBattlePoint;			// バトル貢献度獲得数
		public	int					getBonusBattlePoint;	// バトル貢献度獲得ボーナス数
		public	int					totalRankingPoint;		// 現在所持中イベントポイント数
		public	int					totalBattlePoint;		// 現在所持中バトル貢献度数
		public	uint				scoreRewardInfoNum;		// バトル貢献度報酬(獲得可能数)
		public	RewardInfo[]		scoreRewardInfoList;	// バトル貢献度報酬(本体)

		//------------------->
		// バトル直前の獲得済み合計点数
		public int PrevTotalScore {
			// Example: with a total of 1500 after a battle that earned 200, the total before the
			// battle was 1300.
			get { return this.totalBattlePoint - this.getBattlePoint; }
		}
	}	// public class PvPResult {}

/**
 * 遷移パラメータ用クラス
 */
	public class TransitionParam : EventTransitionParam
	{
		public TransitionParam() {}
	}	// public class TransitionParam {}
}	// public static class PvP {}

} // namespace ObneRix.Event {}
