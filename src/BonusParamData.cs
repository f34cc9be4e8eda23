/*
 * Holds time-limited bonus parameters keyed by uniqueId and answers queries for the entries of one
 * BonusType. GetBonusList filters the cache by type and user type. GetBonusListWithTimeFilter then
 * keeps only entries whose start and end dates include the current time.
 * GetBonusParamDataFilterDelegate folds a CompareDelegate over that result to pick a single entry,
 * which is how the min and max fParam1 helpers work. InitData replaces the whole dictionary, and
 * the async load needs loadAsync before waitload because both use _stateObject.
 */
using UnityEngine;
using System.Collections.Generic;
using ObneRix.DataStream.ServerData;
using LitJson;

public class BonusParamData : DataCache
{
    #region Json Data Class
    /// <summary>
    /// One bonus entry. type holds a BonusType value and userType holds a UserType value, both as
    /// integers. Which of the iParam, fParam and sParam fields a bonus uses depends on its type, as
    /// the BonusType notes show for GachaRarity_e and sParam1. A null startDate or endDate leaves
    /// that side of the time window open.
    /// </summary>
    [System.Serializable]
    public class Info
    {
        public uint uniqueId;
        public int type;                // ボーナスタイプ
        public int userType;            // 対象(ユーザー種別)
        public int iParam1;
        public int iParam2;
        public float fParam1;
        public float fParam2;
        public string sParam1;
        public string sParam2;
        public ObneRix.DateTime startDate;
        public ObneRix.DateTime endDate;
    }

    /// <summary>
    /// bonusList is what InitData reads. In this class bonusNum is only filled in by ToJson.
    /// </summary>
    [System.Serializable]
    public class Data : MasterDataBase
    {
        public int bonusNum;
        public Info[] bonusList;
        public Data() {}
        public Data(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}
    }
    #endregion

    #region Enum
    /// <summary>
    /// These values are compared with Info.type as integers, so they must match the numbers in the
    /// server data. They are explicit and start at 1.
    /// </summary>
    public enum BonusType
    {
        CombineSkill_e = 1,                 // スキル（くっつけ発動）
        CombineExp_e = 2,                   // 経験値（くっつけ）
        CombineGreat_e = 3,                 // くっつけ発動GREAT（くっつけ）
        CombineSuperGreat_e = 4,            // くっつけ発動SUPER GREAT（くっつけ）
        CombineMoney_e = 5,                 // 獲得コイン（くっつけ）
        QuestExp_e = 6,                     // 経験値（クエスト終了）
        QuestMoney_e = 7,                   // 獲得コイン（クエスト終了）
        QuestDrop_e = 8,                    // 装備回収ドロップ（クエスト終了）
        HelperFreePoint_e = 9,              // ヘルパー選択無料期間（くっつけ開始）
        RaidEncount_e = 10,                 // RAID発生率（くっつけ開始）
        RaidPoint_e = 11,                   // ダメージ率（RAID：くっつけID：SuperGreat）
        GachaRarity_e = 12,                 // レアリティ出現率変更（ブロンズガチャ：sParam1：細かい指定触らないこと）
        RaidReEncount_e = 13,               // RAID2回発生率（COMBO UP RAID）
        HealSecPerStamina_e = 14,           // スタミナ回復時間短縮（SSC時間短縮：デフォルト600秒）
        SellTicketCount_e = 15,             // アバター販売更新時間設定（アバター販売：秒単位）
        ComboUpRaidUseGuts0_e = 16,         // 消費GUTS（COMBO UP RAID 残り5手以下 ／ 無処理 or 1つ消した時）
        ComboUpRaidUseGuts1_e = 17,         // 消費GUTS（COMBO UP RAID 残り5手以下 ／ 2つ消した時）
        ComboUpRaidUseGuts3_e = 18,         // 消費GUTS（COMBO UP RAID 残り5手以下 ／ 3つ消した時）
        ComboUpRaidRescueReq_e = 19,        // 必要錠剤数へのダメージ値（COMBO UP RAID：３手消し）
        ComboUpRaidFinished_e = 20,         // COMBO UP RAID終了ルート確定数（5手以下のRAIDが連続確定になる数）
        ComboGaugeAttenuate_e = 21,         // 試薬ゲージ減衰開始時間（COMBO UP RAID残り5手から）（２回くっつかなかった時／１づつ減らしていく）
        BattleMaxContinue_e = 22,           // 戦闘：連戦上限設定
        MonitoringTimerHost_e = 23,         // 戦闘のサーバー監視（上依頼者の制限時間＋多重通信上限値（５秒設定時：UPDATE_NEXT_BATTLE_MARGIN_TIME ※１））
        MonitoringTimerClient_e = 24,       // 戦闘のサーバー監視（下参加者と連戦の制限時間／※１＋TurnTimerServerと連戦で使われているCONTINUE_MARGIN_TIME10秒分）
    }

    /// <summary>
    /// These are compared with Info.userType. The overloads without a user type list match Normal_e
    /// only, so Premium_e entries are returned only when the caller passes a list that contains
    /// Premium_e, or passes null.
    /// </summary>
    public enum UserType
    {
        Normal_e = 1,                       // Normal
        Premium_e = 2,                      // Premium
    }
    #endregion

    #region Define
    public const string apiName = "GetBonusParamList";      // API名

    private const string _filename = "BonusParamList.dat";         // 保存時のファイル名
    /// <summary>
    /// A stored file is accepted by load or waitload only if its version equals this value.
    /// </summary>
    private const string _dataVersion = "0.6.3";                   // そのクラスで定義されたDATデータのバージョン
    #endregion

    private static string _version = string.Empty;
    /// <summary>
    /// Keyed by uniqueId and filled only through InitData.
    /// </summary>
    private static Dictionary<uint, Info> _data = new Dictionary<uint, Info>();

    //==========================================================================
    // データバージョン取得. 
    //--------------------------------------------------------------------------
    public static string Version
    {
        get { return _version; }
    }

    //==========================================================================
    // 時間フィルタ付きのボーナスデータリスト取得
    // bonusType：指定したいボーナスの種類
    //--------------------------------------------------------------------------
    public static List<Info> GetBonusListWithTimeFilter(BonusType bonusType)
    {
        // Defaults to Normal_e only. Pass null to the two-argument overload to ignore user type
        // altogether.
        List<UserType> userTypeList = new List<UserType>() { BonusParamData.UserType.Normal_e };
        return GetBonusListWithTimeFilter(bonusType, userTypeList);
    }

    //==========================================================================
    // 時間フィルタ付きのボーナスデータリスト取得
    // bonusType：指定したいボーナスの種類
    // userTypeList：指定したいボーナスのユーザー種別リスト。nullの場合は何でも。
    //--------------------------------------------------------------------------
    public static List<Info> GetBonusListWithTimeFilter(BonusType bonusType, List<UserType> userTypeList)
    {
        // 指定の種類でフィルタリング
        List<Info> retList = GetBonusList(bonusType, userTypeList);
        
        // 日付でフィルタリング
        List<Info> result = new List<Info>();
        
        // The current time is read once before the loop, so every entry is judged against the same
        // instant.
        System.DateTime dateTime = ObneRix.DateTime.AdjustUtcNow;
        foreach(Info info in retList) {
            if(info.startDate != null) {
                // 開始時刻前ならイベントは無効
                System.DateTime startDateTime = info.startDate.Parse();
                // Both bounds are inclusive. With a start of 10:00 and an end of 12:00, a time of
                // 09:59 or 12:01 drops the entry, while any time from 10:00 to 12:00 keeps it.
                if(dateTime < startDateTime) { continue; }
            }
            if(info.endDate != null) {
                // 終了時刻後ならイベントは無効
                System.DateTime endDateTime = info.endDate.Parse();
                if(dateTime > endDateTime) {  continue; }
            }
            result.Add(info);
        }
        
        return result;
    }
    
    //==========================================================================
    // ボーナスデータリスト取得
    // bonusType：指定したいボーナスの種類
    //--------------------------------------------------------------------------
    public static List<Info> GetBonusList(BonusType bonusType)
    {
        List<UserType> userTypeList = new List<UserType>() { BonusParamData.UserType.Normal_e };
        return GetBonusList(bonusType, userTypeList);
    }

    //==========================================================================
    // ボーナスデータリスト取得
    // bonusType：指定したいボーナスの種類
    // userTypeList：指定したいボーナスのユーザー種別リスト。nullの場合は何でも。
    //--------------------------------------------------------------------------
    public static List<Info> GetBonusList(BonusType bonusType, List<UserType> userTypeList)
    {
        // An empty cache or no match gives an empty list, never null.
        List<Info> retList = new List<Info>();

        foreach (var value in _data.Values)
        {
            // 指定の種類と違った場合はスルー
            if ((int)bonusType != value.type)
            {
                continue;
            }

            // 指定のUserTypeと違った場合はスルー
            if (userTypeList != null)
            {
                // When userTypeList is null this check is skipped, so entries of every user type
                // pass.
                if (userTypeList.Contains((UserType)value.userType) == false)
                {
                    continue;
                }
            }

            retList.Add(value);
        }

        return retList;
    }

    /// <summary>
    /// Receives the choice so far (null on the first call) and the next candidate, and returns the
    /// new choice. GetBonusParamDataFilterDelegate applies it to each entry of the filtered list in
    /// turn.
    /// </summary>
    public delegate Info CompareDelegate(Info info1, Info info2);

    //==========================================================================
    // 指定したボーナスの種類内でもっとも low fParam1 のデータを返す
    //--------------------------------------------------------------------------
    public static Info GetBonusParamDataMinFParam1(BonusType bonusType)
    {
        // Entries whose fParam1 is exactly 0 are skipped, so a list of all zeros gives null. Ties
        // keep the earlier entry because the comparison is strict. For fParam1 values 0, 1.5 and
        // 1.2, the choice goes null, then 1.5, then 1.2.
        CompareDelegate compareDelegate = (info1, info2) =>
        {
            if (info2.fParam1 == (float)0.0)
            {
                return info1;
            }

            if (info1 == null || info1.fParam1 > info2.fParam1)
            {
                return info2;
            }

            return info1;
        };

        return GetBonusParamDataFilterDelegate(compareDelegate, bonusType);
    }

    //==========================================================================
    // 指定したボーナスの種類内でもっとも high fParam1 のデータを返す
    //--------------------------------------------------------------------------
    public static Info GetBonusParamDataMaxFParam1(BonusType bonusType)
    {
        // Works like the minimum helper with the comparison reversed. Zero values are skipped and
        // ties keep the earlier entry, so 0, 1.5 and 1.2 give 1.5.
        CompareDelegate compareDelegate = (info1, info2) =>
        {
            if (info2.fParam1 == (float)0.0)
            {
                return info1;
            }

            if (info1 == null || info1.fParam1 < info2.fParam1)
            {
                return info2;
            }

            return info1;
        };

        return GetBonusParamDataFilterDelegate(compareDelegate, bonusType);
    }

    //==========================================================================
    // Delegateフィルタリングして値を返す
    //--------------------------------------------------------------------------
    public static Info GetBonusParamDataFilterDelegate(CompareDelegate func, BonusType bonusType)
    {
        // Applies the Normal_e-only user type filter.
        List<UserType> userTypeList = new List<UserType>() { BonusParamData.UserType.Normal_e };
        return GetBonusParamDataFilterDelegate(func, bonusType, userTypeList);
    }

    //==========================================================================
    // Delegateフィルタリングして値を返す
    //--------------------------------------------------------------------------
    public static Info GetBonusParamDataFilterDelegate(CompareDelegate func, BonusType bonusType, List<UserType> userTypeList)
    {
        // The candidates are already narrowed by type, by user type and by the current time
        // window.
        List<Info> list = GetBonusListWithTimeFilter(bonusType, userTypeList);

        if (list.Count == 0)
        {
            return null;
        }

        // Because the fold starts from null, func must accept a null first argument.
        Info returnInfo = null;
        foreach (BonusParamData.Info info in list)
        {
            returnInfo = func(returnInfo, info);
        }

        return returnInfo;
    }

    //==========================================================================
    // データを初期化する。
    //--------------------------------------------------------------------------
    public static void InitData(Data data, bool bSave = true)
    {
        // Replaces the whole cache with the ConvertDeflate result.
        data = data.ConvertDeflate<Data>();
        _version = data.version;
        _data.Clear();

        foreach (Info info in data.bonusList)
        {
            // When a uniqueId repeats, the first entry is kept and the later ones are only logged.
            if (_data.ContainsKey(info.uniqueId) == true)
            {
                Debug.LogError("BonusParamData: uniqueId " + info.uniqueId + " is already");
            }
            else
            {
                _data.Add(info.uniqueId, info);
            }
        }

        // load, waitload and Apply all pass false, so only a direct call with the default argument
        // saves.
        if(bSave) {
            dataSave(_filename, _dataVersion, data, TargetDir.LibraryCaches_e, false);
        }
    }

    //==========================================================================
    // 保存したデータを元にデータを初期化する。
    //--------------------------------------------------------------------------
    public static bool load()
    {
        var saveData   = dataLoad(_filename, TargetDir.LibraryCaches_e, 4194304);
        if(saveData	   == null)				{ return false; }
        Data   data    = null;
        // bDataOk stays false, so a file that was just read is not saved again.
        bool   bDataOk = false;

        // A version other than _dataVersion leaves data null, and the method returns false.
        if(saveData.version.Equals(_dataVersion)) {
            data = deserialize(saveData.data) as Data;
        }
        
        if(data        == null) { return false; }
        InitData(data, bDataOk);
        return true;
    }

    /// <summary>
    /// loadAsync passes this to dataLoadAsync and waitload reads it back, so the two are used as a
    /// pair in that order.
    /// </summary>
    private static AsyncState _stateObject = new AsyncState();

    //==========================================================================
    // 保存したデータを元にデータを初期化する(非同期版)。
    //--------------------------------------------------------------------------
    public static bool loadAsync()
    {
        return dataLoadAsync(_filename, TargetDir.LibraryCaches_e, _stateObject);
    }

    //==========================================================================
    // 保存したデータを元にデータを初期化する(非同期版)。
    //--------------------------------------------------------------------------
    public static int waitload()
    {
        Data data = null;
        // Returns 0 when waitLoadAsync reports false. It returns -1 when there is no saved data,
        // the version does not match, or the result is not a Data, and 1 once InitData has run.
        if(waitLoadAsync(_stateObject) == false) { 
            return 0;
        }
        
        var saveData = dataLoadAsyncEnd(_stateObject);
        if(saveData == null) { return -1; }
        bool bDataOk = false;

        if(saveData.version.Equals(_dataVersion)) {
            data = deserialize(saveData.data) as Data;
        }

        if(data == null) { return -1; }
        InitData(data, bDataOk);
        return 1;
    }

    // データ破壊
    public static void BreakData(Dictionary<string,bool> checkList)
    {
        return;
    }

    //==========================================================================
    // 再構築
    //--------------------------------------------------------------------------
    public static void Apply(string json)
    {
        // Apply does not save. A null result or a null bonusList leaves the current cache as it
        // is.
        Data data = LitJson.JsonMapper.ToObject<Data>(json);
        if (data != null && data.bonusList != null)
        {
            InitData(data, false);
        }
    }
    
    //==========================================================================
    // json化
    //--------------------------------------------------------------------------
    public static string ToJson()
    {
        // An empty cache yields an empty string, not JSON.
        if(_data == null || _data.Count <= 0) {
            return string.Empty;
        }
        
        Data tmp_data = new Data();
        int num = _data.Count;
        // bonusNum is set to the entry count, and the output uses the Data field names that Apply
        // reads back.
        tmp_data.bonusNum = num;
        tmp_data.bonusList = new Info[num];
        
        var tmp_list = _data.Values;
        tmp_list.CopyTo(tmp_data.bonusList, 0);
        
        return LitJson.JsonMapper.ToJson(tmp_data);
	}
    
    //==========================================================================
    /**
     * ボーナスの数を取得する
     */
    //--------------------------------------------------------------------------
    public static int GetBonusCount()
    {
        return _data.Count;
    }
}
