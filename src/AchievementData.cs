/*
 * Keeps an in-memory cache of achievement progress values, keyed by type then subType, and of
 * per-achievement statuses keyed by id, both filled from one List. SetAchievementMissionData
 * replaces each table only when its array is present, syncs AchievementState for every status
 * whose mission is known, recounts the summary counters, stamps the update time and saves
 * AchievementState. CheckInvalidStatus re-evaluates every stored status's isInvalid flag against
 * mission info, the login privilege and the given event, then recounts. Because countCondition
 * skips invalid entries, the exposed counters reflect valid statuses only.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public static class AchievementData {
	/// <summary>
	/// SetStatus accepts only 1, 2, 100 and 101; anything else, including STATUS_NONE, is logged
	/// and stored as 0.
	/// </summary>
	public const int STATUS_NONE					= 0;
	public const int STATUS_CLEARED					= 1;
	public const int STATUS_RECEIVED				= 2;

	public const int STATUS_CONDITION_ACTIVE		= 100;
	public const int STATUS_CONDITION_CLEAR			= 101;

	/// <summary>
	/// In seconds: with a stamp at 12:00:00, CheckUpdateTime turns true at 12:10:00.
	/// </summary>
	const double _updateInterval = 600.0;

	/// <summary>
	/// アチーブメントの実績値データ
	/// </summary>
	[System.Serializable]
	public class ValueData {
		public int type;		//タイプ
		public int subType;		//サブタイプ
		public int resetId;		//クリアしたか判定
		public int value;		//実績値
	}

	/// <summary>
	/// アチーブメントの状態値データ
	/// </summary>
	[System.Serializable]
	public class StatusData {
		public uint achievementId;
		public int status;					//状態
		public int resetId;					//クリアしたか判定
		public bool isInvalid;				//不正なアチーブメントか判定

		/// <summary>
		/// Same test as StatusIsClear, so STATUS_RECEIVED does not count as clear.
		/// </summary>
		public bool IsClear => STATUS_CLEARED == status || STATUS_CONDITION_CLEAR == status;
	}

	/// <summary>
	/// サーバーからそのままストアーできるリスト構造体
	/// </summary>
	[System.Serializable]
	public class List {
		/// <summary>
		/// SetAchievementMissionData iterates the arrays themselves; neither count is read by the
		/// code here.
		/// </summary>
		public int dataNum;
		public ValueData[] dataList;

		public int statusNum;
		public StatusData[] statusList;
	}
	

	/// <summary>
	/// MinValue makes the first CheckUpdateTime return true, and ClearLastUpdate restores that
	/// state.
	/// </summary>
	static DateTime _lastUpdate = DateTime.MinValue;

	// DB
	static Dictionary<int, Dictionary<int, ValueData>> _valueInfo = new Dictionary<int, Dictionary<int, ValueData>>();
	/// <summary>
	/// Holds the very StatusData objects from the last stored list, so SetStatus and
	/// CheckInvalidStatus change those instances in place.
	/// </summary>
	static Dictionary<uint, StatusData> _statusInfo = new Dictionary<uint, StatusData>();

	// 表示件数計算用
	struct CountInfo {
		/// <summary>
		/// Filled by countConditionSub: received, clear and active count their statuses, reward
		/// counts cleared and condition-clear entries, and available counts all four.
		/// </summary>
		public int available;
		public int clear;
		public int received;
		public int active;
		public int reward;
	}

	struct LatestCount {
		public CountInfo daily;
		public CountInfo normal;
		public CountInfo total;
	}

	/// <summary>
	/// Zeroed by the static constructor and rebuilt by countCondition after each data set or
	/// invalid check; SetStatus alone does not refresh it.
	/// </summary>
	static LatestCount _latestCount;

	public static int AvailableCountDaily => _latestCount.daily.available;
	public static int AvailableCountNormal => _latestCount.normal.available;

	public static int ActiveCountDaily => _latestCount.daily.active;

	public static int RewardCountDaily => _latestCount.daily.reward;
	public static int RewardCountNormal => _latestCount.normal.reward;
	public static int RewardCount => _latestCount.total.reward;

	static AchievementData() {
		clearCount( ref _latestCount );
	}

	/// <summary>
	/// 有効な状態表示中か判定
	/// </summary>
	/// <param name="status">状態</param>
	/// <returns>true:有効な表示中状態</returns>
	public static bool StatusIsClear( int status ) {
		return( ( STATUS_CLEARED == status ) || ( STATUS_CONDITION_CLEAR == status ) );
	}

	public static bool StatusIsReceived( int status ) {
		return( STATUS_RECEIVED == status );
	}

	/// <summary>
	/// An id with no stored status is treated as invalid.
	/// </summary>
	public static bool IsInvalidStatus( uint achievementId ) {
		var status = GetStatusData( achievementId );
		return( null == status || status.isInvalid );
	}

	/// <summary>
	/// Returns 0 when either the type or the subType is missing.
	/// </summary>
	public static int GetValue( int type, int subType ) {
		var data = getValueData( type, subType );
		return null == data ? 0 : data.value;
	}

	public static ValueData GetValueData( int type, int subType ) {
		return getValueData( type, subType );
	}

	public static int GetStatus( uint achievementId ) {
		var data = GetStatusData( achievementId );
		if( null == data ) { return STATUS_NONE; }
		return data.status;
	}

	public static StatusData GetStatusData( uint achievementId ) {
		StatusData data;
		_statusInfo.TryGetValue( achievementId, out data );
		return data;
	}

	public static StatusData[] GetAllStatusData() {
		// The array is a snapshot in dictionary order, but its elements are the stored objects
		// themselves.
		StatusData[] data = new StatusData[_statusInfo.Count];
		_statusInfo.Values.CopyTo( data, 0 );
		return data;
	}

	public static void SetStatus( uint achievementId, int status ) {
		StatusData data = GetStatusData( achievementId );
		if( null == data ) { return; }

		// Only statuses already stored are changed; an unknown id returns before this check.
		switch( status ) {
		case STATUS_CLEARED:
		case STATUS_RECEIVED:
		case STATUS_CONDITION_ACTIVE:
		case STATUS_CONDITION_CLEAR:
			break;
		default:
			Debug.LogError( "unknown status : SetStatus( {0} )", status );
			status = 0;
			break;
		}

		data.status = status;
	}

	// 不正なステータスのチェック
	public static void CheckInvalidStatus( ObneRix.Event.EventInfo ei ) {
		// 特権アチーブメント所持判定用
		bool privilegeFlag = false;
		// When the privilege table holds "FreeAchievement", every status other than STATUS_NONE
		// passes CheckMissionStatus.
		var privilege = Login.LastPrivilegeInfo;
		if( null != privilege ) {
			privilegeFlag = privilege.ContainsKey( "FreeAchievement" );
		}

		// アチーブメントステータスデータチェック
		foreach( var status in _statusInfo.Values ) {
			if( null == status ) { continue; }
			// Reset first so the flag reflects only this pass.
			status.isInvalid = false;

			// アチーブメント情報なしは不正
			AchievementInfo.Mission info = AchievementInfo.GetMission( status.achievementId );
			if( null == info ) {
				status.isInvalid = true;
			}

			// アチーブメントミッション状態チェック
			if( !CheckMissionStatus( info, status, ei, privilegeFlag ) ) {
				status.isInvalid = true;
			}
		}

		countCondition( ref _latestCount );
	}

	// アチーブメントミッションの開放状態をチェック
	public static bool CheckMissionStatus( AchievementInfo.Mission mission, StatusData sd, ObneRix.Event.EventInfo ei, bool isPrivilege ) {
		// Checks run in order: a missing mission, a missing status or STATUS_NONE fails.
		// Privilege, cleared or received then pass. A quest-flagged mission fails if its quest
		// check fails. A raid or PvP flag then decides the result alone. Example: CONDITION_ACTIVE
		// with the raid flag and no event in period gives false.
		if( null == mission || null == sd ) { return false; }

		// 状態チェック
		if( AchievementData.STATUS_NONE == sd.status ) { return false; }

		// 特権所持は無条件で開放
		if( isPrivilege ) { return true; }

		// 解放済みは無条件にチェックを通す
		if( STATUS_CLEARED == sd.status || STATUS_RECEIVED == sd.status ) { return true; }

		// Flag = bit0(1) : エリアミッションであり、且つクエストを踏破していない
		if( mission.Flag_IsQuest() && !checkFlagBit0( mission.addInfo, ei ) ) { return false; }

		// Flag = bit1(2) : レイドミッションであり、且つレイドイベント期間外
		if( mission.Flag_IsRaid() ) { return checkFlagBit1( mission.addInfo, ei ); }

		// Flag = bit2(4) : ウォーミッションであり、且つウォーイベント期間外
		if( mission.Flag_IsPvP() ) { return checkFlagBit2( mission.addInfo, ei ); }

		// 条件を満たしていると判定
		return true;
	}

	// 進捗、状態の設定
	public static void SetAchievementMissionData( List list ) {
		// A null list changes nothing, not even the update stamp.
		if( null == list ) { return; }

		if( null != list.dataList ) {
			// Values are replaced before statuses because the status loop reads them through
			// GetValue.
			_valueInfo.Clear();
			Dictionary<int, ValueData> subTypeData;
			foreach( var data in list.dataList ) {
				if( null == data ) { continue; }
				if( !_valueInfo.TryGetValue( data.type, out subTypeData ) ) {
					subTypeData = new Dictionary<int, ValueData>();
					_valueInfo[data.type] = subTypeData;
				}
				// For a duplicate type and subType, the later entry wins.
				subTypeData[data.subType] = data;
			}
		}

		if( null != list.statusList ) {
			_statusInfo.Clear();
			foreach( var status in list.statusList ) {
				if( null == status ) { continue; }
				AchievementInfo.Mission info = AchievementInfo.GetMission( status.achievementId );
				// Statuses with no mission info are dropped, so IsInvalidStatus later reports them
				// invalid.
				if( null == info ) { continue; }
				_statusInfo[status.achievementId] = status;
				int value = GetValue( info.type, info.subType );
				// STATUS_NONE entries are stored but skip AchievementState. CONDITION_ACTIVE calls
				// ClearStateNew only when TryCreateState returns false and the initial value
				// differs from the current one. The three clear or received codes always call
				// TryCreateState and then ClearStateNew.
				switch( status.status ) {
				case STATUS_NONE:
					continue;
				case STATUS_CONDITION_ACTIVE:
					if( AchievementState.TryCreateState( status.achievementId, value ) ) { continue; }
					if( AchievementState.GetInitialValue( status.achievementId ) != value ) {
						AchievementState.ClearStateNew( status.achievementId );
					}
					continue;
				case STATUS_CLEARED:
				case STATUS_RECEIVED:
				case STATUS_CONDITION_CLEAR:
					AchievementState.TryCreateState( status.achievementId, value );
					AchievementState.ClearStateNew( status.achievementId );
					continue;
				}
			}
		}

		// The isInvalid flags counted here are those on the incoming objects until
		// CheckInvalidStatus runs again.
		countCondition( ref _latestCount );
		UpdateLastUpdate();
		AchievementState.Save();
	}

	public static void UpdateLastUpdate() {
		_lastUpdate = ObneRix.DateTime.AdjustUtcNow;
	}

	public static void ClearLastUpdate() {
		_lastUpdate = DateTime.MinValue;
	}

	public static DateTime GetLastUpdate() {
		return _lastUpdate;
	}

	public static bool CheckUpdateTime() {
		return( ( ObneRix.DateTime.AdjustUtcNow - _lastUpdate ).TotalSeconds >= _updateInterval );
	}

	static ValueData getValueData( int type, int subType ) {
		Dictionary<int, ValueData> subTypeData;
		_valueInfo.TryGetValue( type, out subTypeData );
		// A missing type returns null before the subType lookup.
		if( null == subTypeData ) { return null; }

		ValueData data;
		subTypeData.TryGetValue( subType, out data );
		return data;
	}

	static void clearCount( ref LatestCount count ) {
		clearCountInfo( ref count.daily );
		clearCountInfo( ref count.normal );
		clearCountInfo( ref count.total );
	}

	static void clearCountInfo( ref CountInfo info ) {
		info.available = 0;
		info.clear = 0;
		info.reward = 0;
		info.active = 0;
		info.received = 0;
	}

	static void countCondition( ref LatestCount count ) {
		// Example: daily statuses 1, 2 and 100 give daily clear 1, reward 1, received 1, active 1
		// and available 3. The totals are then the sums of daily and normal.
		clearCount( ref count );

		AchievementInfo.Mission info;
		foreach( var status in _statusInfo.Values ) {
			if( null == status ) { continue; }
			if( status.isInvalid ) { continue; }
			info = AchievementInfo.GetMission( status.achievementId );
			if( null == info ) { continue; }
			if( info.Type_IsDaily() ) {
				countConditionSub( status.status, ref count.daily );
			} else {
				countConditionSub( status.status, ref count.normal );
			}
		}

		count.total.available = count.daily.available + count.normal.available;
		count.total.clear = count.daily.clear + count.normal.clear;
		count.total.received = count.daily.received + count.normal.received;
		count.total.active = count.daily.active + count.normal.active;
		count.total.reward = count.daily.reward + count.normal.reward;
	}

	static void countConditionSub( int status, ref CountInfo info ) {
		// STATUS_NONE and unknown codes return early, so they never add to available.
		switch( status ) {
		case AchievementData.STATUS_RECEIVED:
			++( info.received );
			break;
		case AchievementData.STATUS_CLEARED:
		case AchievementData.STATUS_CONDITION_CLEAR:
			++( info.clear );
			++( info.reward );
			break;
		case AchievementData.STATUS_CONDITION_ACTIVE:
			++( info.active );
			break;
		default:
			return;
		}
		++( info.available );
	}

	// Flagの第0bitに対する解析処理 
	static bool checkFlagBit0( string addInfo, ObneRix.Event.EventInfo ei ) {
		// addInfo is "questGuid" or "questGuid:missionGuid". With "Q1:M1" both Q1 and M1 under it
		// must be enabled. With "Q1" or "Q1:" only the quest is checked. An empty string or an
		// empty quest part fails.
		if( string.IsNullOrEmpty( addInfo ) ) { return false; }

		string[] split = addInfo.Split( ':' );
		int length = split.Length;
		if( 0 >= length ) { return false; }

		string questGuid = split[0];
		string missionGuid = ( 1 >= length ) ? null : split[1];

		// 書式エラー
		if( string.IsNullOrEmpty( questGuid ) ) { return false; }

		// Quest未開放
		if( !UserQuestData.IsQuestEnable( questGuid ) ) { return false; }

		// Mission未開放
		if( !string.IsNullOrEmpty( missionGuid ) && !UserQuestData.IsMissionEnabled( questGuid, missionGuid ) ) { return false; }

		return true;
	}

	// Flagの第1bitに対する解析処理
	static bool checkFlagBit1( string addInfo, ObneRix.Event.EventInfo ei ) {
		// Passes only when an event is given, is within its period and is of boss type.
		if( null == ei ) { return false; }
		if( !ei.checkConditionEventPeriod() ) { return false; }
		if( !ei.isEventType_Boss() ) { return false; }
		return true;
	}

	// Flagの第2bitに対する解析処理
	static bool checkFlagBit2( string addInfo, ObneRix.Event.EventInfo ei ) {
		// Passes only when an event is given, is within its period and is of PvP type.
		if( null == ei ) { return false; }
		if( !ei.checkConditionEventPeriod() ) { return false; }
		if( !ei.isEventType_PvP() ) { return false; }
		return true;
	}
}
