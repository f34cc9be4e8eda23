/*
 * Caches the player's quest progress and the quest availability rules received from the server,
 * and answers quest and mission queries from that cache. SetQuestData rebuilds the private
 * _questInfo dictionary from a List payload, merges play records and enabled missions per quest,
 * precomputes the clear and new flags, and stamps the time that CheckUpdateTime compares against a
 * 30-minute interval. Availability queries go through checkCondition and then test each
 * ConditionInfo with isValidateCondition against ObneRix.DateTime.AdjustUtcNow, so before
 * SetQuestData runs every lookup finds nothing. The last quest selection for each category is kept
 * separately in _questSelectInfo.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public static class UserQuestData
{
	public const string		apiName = "GetQuestData";
	/// <summary>
	/// Measured in minutes, because CheckUpdateTime compares it with TimeSpan.TotalMinutes.
	/// </summary>
	private const double	_updateInterval = 30.0;

    #region public ステータス
    //    ==========================================
    // public プロパティに対しての public ステータス
    //    ==========================================
	public static string MissionVersion { get {	return _missionListVersion;	} }

	/// <summary>
	/// The getter falls back to false and the setter ignores the value when there is no selection
	/// object.
	/// </summary>
	public static bool QuestSelectAutoTransition {
		get { return ( _questSelectInfo != null )? _questSelectInfo.isTransition : false;	}
		set	{
			if ( _questSelectInfo != null )
			{
				_questSelectInfo.isTransition = value;
			}
		}
	}

	public static ObneRix.QuestCategory SelectCategory {
		// Falls back to Normal_e when there is no selection object.
		get { return ( _questSelectInfo != null )? _questSelectInfo.questCategory : ObneRix.QuestCategory.Normal_e;	}
	}

    //    ==========================================
    // public メソッドに対しての public ステータス
    //    ==========================================
	/**
     * クエストがクリアされているかどうか。
     * @param   [in]    string          questId                 クエストID
     * @retval          bool            true/false              true：クリア、false：未クリア
     */
	public static bool IsQuestCleared( string questId )
    {
		// Empty ids are rejected before the lookup, because Dictionary.TryGetValue throws
		// ArgumentNullException on a null key.
		if ( string.IsNullOrEmpty( questId ) )   return  false;
        QuestInfo   qi;
        if ( !_questInfo.TryGetValue( questId, out qi ) )
        {
            return  false;
        }
        // IsClear was computed by checkClear during the last SetQuestData and is not recomputed
        // here.
        return  qi.IsClear;
    }    
	
	/**
     * クエストが新規がどうか。
     * @param   [in]    string          questId                 クエストID
     * @retval          bool            true/false              true：新規、false：既存
     */
    public static bool IsNewQuest( string questId )
    {
		if ( string.IsNullOrEmpty( questId ) )   return  false;
        QuestInfo   qi;
        if ( !_questInfo.TryGetValue( questId, out qi ) )
        {
            return  false;
        }
        // IsNew was computed by checkNew during the last SetQuestData.
        return  qi.IsNew;
    }

	/**
     * クエスト内にあるミッションのプレイ情報を取得
     * @param   [in]    string          questId                 クエストID
     * @retval          -               ミッションプレイ情報（ null：該当なし ）
     */
    public static PlayMissionInfo[] GetClearQuestList( string questId )
    {
		if ( string.IsNullOrEmpty( questId ) )   return  null;
        QuestInfo   qi;
        if ( !_questInfo.TryGetValue( questId, out qi ) )
        {
            return  null;
        }
        // ToArray returns a new array in the order the records arrived in playList, but the
        // PlayMissionInfo objects inside it are the cached ones.
        return  qi.pmil.ToArray();
    }

	/**
     * クエスト内にあるミッションのクリア数を取得
     * @param   [in]    string          questId                 クエストID
     * @retval          -               クリア数
     */
    public static uint GetClearQuestMissionCount( string questId, string missionId )
    {
		// Returns 0 for an empty id and also for an unknown quest or mission.
		if ( string.IsNullOrEmpty( questId ) || string.IsNullOrEmpty( missionId ) )		return	0;

        QuestInfo   qi;
        if ( !_questInfo.TryGetValue( questId, out qi ) )
        {
            return  0;
        }

		if ( !qi.pmid.ContainsKey( missionId ) )	return	0;

		return	qi.pmid[ missionId ].clearCount;
	}
    
	/**
     * クエスト内にあるミッションのプレイ数を取得
     * @param   [in]    string          questId                 クエストID
     * @retval          -               プレイ数
     */
    public static uint GetPlayCount( string questId, string missionId )
    {
        QuestInfo       qi;
		uint			result = 0;

		// With a missionId, only that mission's playCount is returned; without one, the playCounts
		// of all the quest's missions are summed, so missions with counts of 3 and 2 give 5.
		if ( string.IsNullOrEmpty( questId ) )      return  0;

		if ( !_questInfo.TryGetValue( questId, out qi ) )
        {
			return  0;
        }

		if ( !string.IsNullOrEmpty( missionId ) )
		{
			PlayMissionInfo	pmi;
			if ( qi.pmid.TryGetValue( missionId, out pmi ) )
			{
				result += pmi.playCount;
			}

			// An unknown missionId returns 0 here; it does not fall through to the summed total.
			return	result;
		}

		foreach ( PlayMissionInfo pmi in qi.pmid.Values )
		{
			// Null records are skipped in the sum.
			if ( pmi == null )	continue;
			result += pmi.playCount;
		}
		return	result;
    }

	/**
	 * カテゴリに属する最新クエストの属性情報
	 * @param	[in]	int		category		カテゴリ区分
	 * @retval	-		QuestInfo		クエスト属性情報
	 **/
	public static QuestData.Info GetLatestQuest( int category )
	{
		QuestData.Info[]	questInfos = QuestData.getQuestList( category );
		// Both a null list and an empty list from QuestData give null.
		if ( questInfos == null )	return	null;
		if ( questInfos.Length <= 0 )	return	null;

		// Sorts the returned array in place, highest questOrder first, so orders 3, 7 and 5 are
		// checked as 7, 5, 3.
		Array.Sort( questInfos, ( a, b ) => b.questOrder - a.questOrder	);

		DateTime	endTime;
		string		exParam;
		foreach ( QuestData.Info questInfo in questInfos )
		{
			// Returns the first quest in that order that has a currently satisfied condition.
			if ( IsQuestEnable( questInfo.questId, out endTime, out exParam ) )
			{
				return	questInfo;
			}
		}

		Debug.LogError( "GetLatestQuest( {0} ) not found quest" , category );

		return	null;
	}

	/**
	 * 本日プレイ可能な曜日限定クエストの属性情報
	 * @param	[in]	int		category		カテゴリ区分
	 * @retval	-		QuestInfo		クエスト属性情報
	 **/
	public static QuestData.Info	GetDayOfWeekToday( int category )
	{
		QuestData.Info[]	questInfos = QuestData.getQuestList( category );
        // questInfos is iterated without a null check, so QuestData.getQuestList must return an
        // array for this category.
        DateTime            today = ObneRix.DateTime.AdjustUtcNow;

        foreach ( QuestData.Info questInfo in questInfos )
        {
            // Only quests whose currently valid condition is a pure weekday rule are considered.
            ConditionInfo   ci = IsDayOfWeekLimitation( questInfo.questId );
            if ( ci == null )   continue;
            DateTime    target = today.AddMinutes( ci.timeOffsetMin );
            // The flag must equal exactly the one bit for the offset-shifted weekday, where bit n
            // matches DayOfWeek n and Sunday is 0. A flag of 2 matches Monday, while a multi-day
            // flag such as 6 never matches here.
            if ( ci.flag != ( 1u << ( int )target.DayOfWeek ) )     continue;
            return  questInfo;
        }
        return  null;
	}

    /**
     * 現在プレイ可能かどうか。
     * @param   [in]    string          questId                 クエストID
     * @retval          bool            true/false              true：可能、false：不可能
     */
    public static bool IsQuestEnable( string questId )
    {
        DateTime    et;
        string      rate;
        // Convenience overload that discards the end time and extra parameter.
        return  IsQuestEnable( questId, out et, out rate );
    }

    /// <summary>
    /// Returns true on the first condition that is currently satisfied, with that condition's end
    /// time and exParam. If none is satisfied, the outputs stay at DateTime.MaxValue and null,
    /// because isValidateCondition resets them on every call.
    /// </summary>
    public static bool IsQuestEnable( string questId, out DateTime endTime, out string exParam )
    {
        endTime = DateTime.MaxValue;
        exParam = null;
        QuestInfo   qi;
        // An unknown quest, or a quest with no conditions, is never enabled.
        if ( !checkCondition( questId, out qi ) )
        {
            return  false;
        }

        DateTime    nowDate = ObneRix.DateTime.AdjustUtcNow;

        foreach ( ConditionInfo ci in qi.cil )
        {
            if ( isValidateCondition( nowDate, ci, out endTime, out exParam ) )
            {
                return  true;
            }
        }
        return  false;
    }

	/**
	 * クエストプレイで必要とされるスタミナ数を取得する
	 **/
	public static uint GetRequireStamina( string questId, uint defaultStamina)
	{
        DateTime    et;
        string      par;
        // Called only to fetch the active condition's exParam; its return value is not used, so an
        // unavailable quest leaves par null and keeps the default.
        IsQuestEnable( questId, out et, out par );
		uint		stamina = defaultStamina;

        if ( par != null )
		{
			KeyValuePair<string, string>[]	keyValues = ObneRix.Utility.DecodeStringParam( par );
			foreach ( KeyValuePair<string,string> keyValue in keyValues )
			{
				if ( keyValue.Key == "STAMINA")
				{
					// STAMINA is a percentage applied by multiplying before dividing to keep
					// integer precision: 10 at 150 gives 15, and 10 at 5 gives 50/100 = 0. Several
					// STAMINA keys compound, and a non-numeric value makes UInt32.Parse throw
					// FormatException.
					stamina = stamina * System.UInt32.Parse( keyValue.Value ) / 100;
				}
			}
			// The floor of 1 applies only when an exParam was present; without one, a
			// defaultStamina of 0 is returned unchanged.
			if ( stamina < 1 )	stamina = 1;
		}

		return	stamina;
	}

	/**
     * ミッションが開催されているかどうか。
     * @param   [in]    string          questId                 クエストID
     * @param   [in]    string          missionId               ミッションID
     * @retval          bool            true/false              true：開催中、false：開催外
     */
	public static bool IsMissionEnabled( string questId, string missionId )
    {
        QuestInfo   qi;
        // Unlike the earlier queries there is no empty-id guard, so questId must be non-null or
        // the dictionary lookup throws.
        if ( !_questInfo.TryGetValue( questId, out qi ) )
        {
            return  false;
        }

        // A mission counts as held when it appears in the quest's enable list; its conditions and
        // needUserLevel are not consulted.
        return  ( qi.emid.ContainsKey( missionId ) );
    }

	/**
     * ミッションがクリアされているかどうか。
     * @param   [in]    string          questId                 クエストID
     * @param   [in]    string          missionId               ミッションID
     * @retval          bool            true/false              true：クリア、false：未クリア
     */
	public static bool IsMissionCleared( string questId, string missionId )
    {
        QuestInfo   qi;
        if ( !_questInfo.TryGetValue( questId, out qi ) )
        {
            return  false;
        }

        // missionId must be non-null for the same reason as questId.
        if ( !qi.pmid.ContainsKey( missionId ) )   return    false;

		// Cleared means at least one recorded clear.
		return	( 0 < qi.pmid[ missionId ].clearCount );
	}

    /// <summary>
    /// Returns the first currently valid condition that is purely weekday based: weekday bits set,
    /// no publish dates and no time-of-day bounds. Otherwise it returns null.
    /// </summary>
    public static ConditionInfo IsDayOfWeekLimitation( string questId )
    {
        QuestInfo   qi;
        if ( !checkCondition( questId, out qi ) )
        {
            return  null;
        }

        DateTime    nowDate = ObneRix.DateTime.AdjustUtcNow;
        DateTime    et;
        string      ep;

        foreach ( ConditionInfo ci in qi.cil )
        {
            if ( !isValidateCondition( nowDate, ci, out et, out ep ) )   continue;
            if ( ci.publishedStartDate != null || ci.publishedEndDate != null )
            {
                continue;
            }
            if ( ci.flag == 0 )
            {
                continue;
            }
            if ( ci.startTimeInfo != null || ci.endTimeInfo != null )
            {
                continue;
            }

            return  ci;
        }
        return  null;
    }

    /// <summary>
    /// Returns the first currently valid condition with no weekday flag that has at least one
    /// publish date or time-of-day bound. Otherwise it returns null.
    /// </summary>
    public static ConditionInfo IsTimeLimitation( string questId )
    {
        QuestInfo   qi;
        if ( !checkCondition( questId, out qi ) )
        {
            return  null;
        }

        DateTime    nowDate = ObneRix.DateTime.AdjustUtcNow;
        DateTime    et;
        string      ep;
        foreach ( ConditionInfo ci in qi.cil )
        {
            if ( !isValidateCondition( nowDate, ci, out et, out ep ) )   continue;
            if ( ci.flag != 0 )
            {
                continue;
            }
            if ( ci.publishedStartDate == null && ci.publishedEndDate == null &&
                 ci.startTimeInfo == null && ci.endTimeInfo == null )
            {
                continue;
            }

            return  ci;
        }
        return  null;
    }
    #endregion

    #region クエスト情報
    [Serializable]
    public class EnableMissionInfo
    {
        public string   missionId;                  // ミッションID
        public int      needUserLevel;              // 必要ユーザーレベル
    }

    [Serializable]
    public class PlayMissionInfo
    {
        public string   missionId;                  // ミッションID
        public uint     clearCount;                 // クリア回数
        public uint     playCount;                  // プレイ回数
        public ObneRix.DateTime createDate;          // ミッション作成時間（サーバー時間）
    }

    [Serializable]
    public class PlayInfo
    {
        public string               questId;        // クエストID
        public int                  missionNum;     // ミッション数
        public PlayMissionInfo[]    missionList;    // ミッションリスト（配列数は missionNum ）
    }

    /// <summary>
    /// A single availability rule; isValidateCondition needs every set part (publish window,
    /// weekday bits, time-of-day window) to hold.
    /// </summary>
    [Serializable]
    public class ConditionInfo
    {
		/// <summary>
		/// Read through its date string with DateTime.Parse, so it must be in a format the current
		/// culture can parse.
		/// </summary>
		public ObneRix.DateTime	publishedStartDate;	// 公開開始日
		public ObneRix.DateTime	publishedEndDate;	// 公開終了日
        public string   startTimeInfo;      // 時刻情報開始（"HH:mm:ss" 形式）　null：制限無し
        public string   endTimeInfo;        // 時刻情報終了
        /// <summary>
        /// Bit n of the low 7 bits matches System.DayOfWeek n, with Sunday as 0, and is tested on
        /// the clock shifted by timeOffsetMin.
        /// </summary>
        public uint     flag;               // 曜日フラグ（  1：日曜日
                                            //            	 2：月曜日
                                            //            	 4：火曜日
                                            //            	 8：水曜日
                                            //            	16：木曜日
                                            //            	32：金曜日
                                            //            	64：土曜日  ）
        public int      timeOffsetMin;      // 時間差（単位：Min）
        /// <summary>
        /// Returned to callers of IsQuestEnable; GetRequireStamina reads its STAMINA key.
        /// </summary>
        public string   exParam;            // 追加条件パラメータ
    }

    [Serializable]
    public class EnableInfo
    {
        public string               questId;        // クエストID
        public int                  missionNum;     // ミッション数
        public EnableMissionInfo[]  missionList;    // ミッションリスト（配列数は missionNum ）
        public int                  conditionNum;   // 条件数
        public ConditionInfo[]      conditionList;  // 条件リスト（配列数は conditionNum ）
    }

    // サーバーから送られてくる情報をもとに、プレイ情報、開催情報を作成
    [Serializable]
    public class List
    {
        public int              playNum;                // プレイ情報数
        public PlayInfo[]       playList;               // プレイ情報リスト（配列数は playNum）
        public int              enableNum;              // 開催情報数
        public EnableInfo[]     enableList;             // 開催情報リスト（配列数は enableNum）
        public string           missionListVersion;     // サーバーのバージョン
        /// <summary>
        /// SetQuestData copies this into ObneRix.DateTime.ServerDate before rebuilding the cache.
        /// </summary>
        public ObneRix.DateTime  nowDate;                // 現在サーバー時間
    }
    #endregion

    #region クエスト選択情報
    /// <summary>
    /// Remembers the last selection; questId is kept per category, so each category keeps its own
    /// last quest, while missionId is a single shared value.
    /// </summary>
    public class QuestSelectInfo
    {
		public bool							isTransition = false;
		public ObneRix.QuestCategory			questCategory = ObneRix.QuestCategory.Normal_e;
        public Dictionary< ObneRix.QuestCategory, string >	questId = new Dictionary< ObneRix.QuestCategory, string >();
        public string						missionId = null;
    }
    #endregion

    #region 以下、ローカル処理---------------------------
	/**
	 * クエストマスター情報（変更の場合は、メンバーを追加してください）
	 * **/
    private class QuestInfo
    {
        public string                           questId;        // クエストID
		private bool							isClear = false;
		private bool							isNew = false;
		/// <summary>
		/// Missions currently held for this quest, keyed by mission id; checkClear and checkNew
		/// only run when this is non-empty.
		/// </summary>
		public Dictionary<string, EnableMissionInfo>	emid = new Dictionary<string, EnableMissionInfo>();
        /// <summary>
        /// Play records keyed by mission id; pmil holds the same objects in the order they arrived.
        /// </summary>
        public Dictionary<string, PlayMissionInfo>		pmid = new Dictionary<string, PlayMissionInfo>();
        public List<PlayMissionInfo>					pmil = new List<PlayMissionInfo>();
        /// <summary>
        /// Availability rules; checkCondition treats an empty list as unavailable.
        /// </summary>
        public List<ConditionInfo>                      cil  = new List<ConditionInfo>();

		public bool	IsClear	{ get { return isClear; }	}
		public bool	IsNew	{ get { return isNew; }	}

		/// <summary>
		/// Static state that passes the mission id being searched to the static predicate, because
		/// List.Find takes a single-argument predicate. checkClear sets it before each Find.
		/// </summary>
		private static string  _findMissionId = string.Empty;

		/// <summary>
		/// The quest is cleared only if every held mission has a play record with a nonzero
		/// clearCount. For example, with held missions A and B and records A=1 and B=0, the result
		/// is false; with no held missions it is also false.
		/// </summary>
		public void checkClear()
		{
			isClear = false;

			if ( emid.Count == 0 )	return;

			foreach ( EnableMissionInfo info in emid.Values )
			{
				_findMissionId = info.missionId;
				// The first held mission without a cleared record stops the scan and leaves
				// isClear false.
				if ( pmil.Find( _findClearMissionPredicate ) == null )	return;
			}

			isClear = true;
		}

		/// <summary>
		/// The quest is new when it has held missions and no play record with playCount above 0; a
		/// quest with no records at all is therefore new.
		/// </summary>
		public void checkNew()
		{
			isNew = false;

			if ( emid.Count == 0 )  return;

			foreach ( PlayMissionInfo info in pmil )
			{
				if ( 0 < info.playCount )   return;
			}

			isNew = true;
		}

		private static	bool	_findClearMissionPredicate( PlayMissionInfo pmi )
		{
			if ( !_findMissionId.Equals( pmi.missionId ) )   return  false;

			return	pmi.clearCount != 0;
		}
    }

    private static string					_missionListVersion = string.Empty;
    /// <summary>
    /// MinValue means never updated, which makes CheckUpdateTime return true straight away.
    /// </summary>
    private static DateTime                 _lastUpdate = DateTime.MinValue;
    private static Dictionary< string, QuestInfo >  _questInfo = new Dictionary<string, QuestInfo>();
    private static QuestSelectInfo          _questSelectInfo = new QuestSelectInfo();


	/**
	 * 更新時刻を現在時刻に更新する
	 **/
	public static void	UpdateLastUpdate()
	{
        _lastUpdate = ObneRix.DateTime.AdjustUtcNow;
	}

	/**
	 * 更新時刻をクリアする
	 **/
	public static void	ClearLastUpdate()
	{
		_lastUpdate = DateTime.MinValue;
	}

	/**
	 * 更新時刻を取得する
	 **/
	public static DateTime GetLastUpdate()
	{
		return	_lastUpdate;
	}

	/**
	 * 更新する必要があるかどうかを返す
	 **/
	public static bool	CheckUpdateTime()
	{
		// If the last update was at 10:00, the result is false at 10:29 and true from 10:30 on.
		return	( ObneRix.DateTime.AdjustUtcNow - _lastUpdate ).TotalMinutes >= _updateInterval;
	}

	/**
	 * 情報をセットする
	 * @param	[in]	list	クエスト情報
	 **/
	public static void SetQuestData(List list)
	{
        // Server time is applied first so that the AdjustUtcNow calls below, including
        // UpdateLastUpdate, can use it.
        ObneRix.DateTime.ServerDate = list.nowDate;

		// The whole cache is replaced, so quests missing from this payload disappear.
		_questInfo = null;
		_questInfo = new Dictionary<string, QuestInfo>();

		foreach ( PlayInfo playInfo in list.playList )
		{
            QuestInfo   qi;
            // Several PlayInfo entries with the same questId are merged into one QuestInfo.
            if ( !_questInfo.TryGetValue( playInfo.questId, out qi ) )
			{
				qi = new QuestInfo();
                qi.questId = playInfo.questId;
                _questInfo.Add( playInfo.questId, qi );
			}

			foreach ( PlayMissionInfo pmInfo in playInfo.missionList )
			{
                // playList and missionList must be non-null, and a mission id repeated within one
                // quest makes Dictionary.Add throw ArgumentException.
                qi.pmid.Add( pmInfo.missionId, pmInfo );
                qi.pmil.Add( pmInfo );
			}
		}
		foreach ( EnableInfo eInfo in list.enableList )
		{
            QuestInfo   qi;
            if ( !_questInfo.TryGetValue( eInfo.questId, out qi ) )
			{
				qi = new QuestInfo();
                qi.questId = eInfo.questId;
				_questInfo.Add( eInfo.questId, qi );
			}

			foreach ( EnableMissionInfo emInfo in eInfo.missionList )
			{
				// The same duplicate rule applies here, and missionList must be non-null, while
				// conditionList is allowed to be null.
				qi.emid.Add( emInfo.missionId, emInfo );
			}

            if ( eInfo.conditionList != null )
            {
                foreach ( ConditionInfo ci in eInfo.conditionList )
                {
                    qi.cil.Add( ci );
                }
            }
		}

		// Flags are computed only after both lists are merged, because checkClear and checkNew
		// need both emid and pmil.
		foreach (QuestInfo questInfo in _questInfo.Values)
		{
			questInfo.checkClear();
			questInfo.checkNew();
		}

		_missionListVersion = list.missionListVersion;

		UpdateLastUpdate();
	}

	/**
     * クエスト選択情報を設定
     * @param   ObneRix.QuestCategory    category        カテゴリ種別
     * @param   string      questId         クエストID
     * @param   string      missionId       ミッションID
     */
	public static void	SetQuestSelectInfo( ObneRix.QuestCategory category, string questId = "", string missionId = "" )
	{
	    // Calling with only a category stores empty strings, not null, as that category's quest id
	    // and as the shared mission id.
	    if ( _questSelectInfo != null )
		{
			_questSelectInfo.questCategory = category;
			_questSelectInfo.questId[ category ] = questId;
            _questSelectInfo.missionId = missionId;
		}
	}

	/**
     * 選択カテゴリのクエストIDを取得
     * @param   ObneRix.QuestCategory        category        カテゴリ種別
     * @retval  string      クエストID（ null：カテゴリが範囲外 ）
     */
	public static string	GetSelectQuestId( ObneRix.QuestCategory category )
	{
        // A category at or past Max_e gives null, and so does a category that was never set, since
        // TryGetValue leaves the out value null.
        if ( ObneRix.QuestCategory.Max_e <= category )   return  null;

        string  questId;
        _questSelectInfo.questId.TryGetValue( category, out questId );

        return  questId;
    }

    /**
     * クエスト情報を取得
     * @param   string      questId         クエストID（ null：エラー ）
     * @param   QuestInfo   qi              クエストマスター情報（ null：エラー ）
     * @retval  bool        true            正常
     * retval   bool        false           エラー
     */
    private static bool checkCondition( string questId, out QuestInfo qi )
    {
        // On an empty id qi is set to null; on a missing quest TryGetValue sets it to null.
        if ( string.IsNullOrEmpty( questId ) )
        {
            qi = null;
            return  false;
        }

        if ( !_questInfo.TryGetValue( questId, out qi ) )
        {
            return  false;
        }

        // A known quest with no conditions returns false while qi still refers to it.
        if ( qi.cil.Count == 0 )
        {
            return  false;
        }

        return  true;
    }

    /**
     * 条件チェック
     * @param   DateTime    nowDate         現在時刻
     * @param   ConditionInfo ci            チェックする条情報
     * @param   DateTime    endTime         限定終了時刻（ null：チェック対象なし ）
     * @param   String      exParam         追加条件パラメータ（カンマ区切りのKeyValue形式）
     * @retval  bool        true            正常
     * @retval  bool        false           エラー
     */
    private static bool isValidateCondition( DateTime nowDate, ConditionInfo ci, out DateTime endTime, out string exParam )
    {
        // Collects the earliest applicable end on the offset-shifted clock; MaxValue means no end
        // has been found yet.
        DateTime        keepEndTime = DateTime.MaxValue;
        endTime = DateTime.MaxValue;
        exParam = null;

        // 公開開始日
		DateTime	publishedStartDate;
		if ( ci.publishedStartDate != null )
		{
            // A malformed date or time string makes DateTime.Parse throw, and the exception leaves
            // every public availability query that reaches it.
            publishedStartDate = DateTime.Parse( ci.publishedStartDate.date );
			// The publish window includes both of its ends.
			if ( nowDate < publishedStartDate )	return	false;
		}
		// 公開終了日
		DateTime	publishedEndDate;
		if ( ci.publishedEndDate != null )
		{
            publishedEndDate = DateTime.Parse( ci.publishedEndDate.date );
			if ( publishedEndDate < nowDate )	return	false;

            // Shifted into the offset clock so it can be compared with the weekday and time-of-day
            // ends; the shift is undone when endTime is set.
            keepEndTime = publishedEndDate.AddMinutes( ci.timeOffsetMin );
        }

        DateTime    targetDate = nowDate.AddMinutes( ci.timeOffsetMin );
        // The date text uses the current culture and is combined with time strings below for
        // DateTime.Parse, which reads the same culture.
        string      nowDateStr = targetDate.ToShortDateString();

		// 曜時間設定
        if ( ( ci.flag & 0x7F ) != 0 )
        {
            // The shifted date's weekday bit must be set.
            if ( ( ci.flag & ( 1 << ( int )targetDate.DayOfWeek ) ) == 0 )  return  false;

            DateTime    getEndDate  = targetDate;
            string      wkNowDateStr = nowDateStr;
            // Walks forward over consecutive flagged days to find the last day of the current run.
            // With Mon|Tue|Wed (14) and a Monday target, it stops on Wednesday; with all 7 bits
            // set it ends six days ahead.
            for ( int count = 0 ; count < 7 ; count ++ )
            {
                wkNowDateStr =  getEndDate.ToShortDateString();
                getEndDate = getEndDate.AddDays( 1 );
                if ( ( ci.flag & ( 1 << ( int )getEndDate.DayOfWeek ) ) == 0 )    break;
            }
            // The run ends at 23:59:59 on its last day, which caps keepEndTime.
            DateTime    endDateTime = DateTime.Parse( wkNowDateStr + " 23:59:59" );
            if ( keepEndTime > endDateTime )    keepEndTime = endDateTime;
        }

        DateTime    jikanBegin;
		if ( ci.startTimeInfo != null )
		{
            // Start and end times are placed on the shifted date; a missing bound becomes MinValue
            // or MaxValue.
            jikanBegin = DateTime.Parse( nowDateStr + ' ' + ci.startTimeInfo );
		}
        else
        {
            jikanBegin = DateTime.MinValue;
        }

        DateTime    jikanEnd;
		if ( ci.endTimeInfo != null )
		{
            jikanEnd = DateTime.Parse( nowDateStr + ' ' + ci.endTimeInfo );
            if ( keepEndTime > jikanEnd )
            {
                keepEndTime = jikanEnd;
            }
		}
        else
        {
            jikanEnd = DateTime.MaxValue;
        }

        // A start later than the end describes an overnight window such as 22:00 to 02:00.
        if ( jikanBegin > jikanEnd )
        {
            if ( targetDate >= jikanBegin )
            {
                // At 23:00 the window runs to 02:00 the next day, and any finite cap moves one day
                // later as well.
                jikanEnd = jikanEnd.AddDays( 1 );
                if ( keepEndTime < DateTime.MaxValue )
                {
                    keepEndTime = keepEndTime.AddDays( 1 );
                }
            }
            else
            {
                // At 01:00 the window becomes 22:00 the previous day to 02:00 today, which
                // includes it; at 12:00 it fails the check below.
                jikanBegin  = jikanBegin.AddDays( -1 );
            }
        }

        // The start is inclusive and the end exclusive.
        if ( jikanBegin > targetDate || jikanEnd <= targetDate )   return  false;

        // The offset is removed again so that the caller gets a time on the unshifted clock, or
        // MaxValue when nothing bounds the condition.
        endTime = ( keepEndTime < DateTime.MaxValue )? keepEndTime.AddMinutes( -ci.timeOffsetMin ) : DateTime.MaxValue;
        exParam = ci.exParam;

		return	true;
	}
    #endregion
}
