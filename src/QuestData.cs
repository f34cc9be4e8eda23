/*
 * Holds quest master data per quest category and indexes it three ways: raw Data per category,
 * quest lists per category sorted by questOrder, and Info by quest ID. SetQuestDataList routes
 * each incoming Data to SetCategory unless it is marked to be skipped. It is fed by the disk cache
 * loaders, by Apply from JSON and by the debug helpers. CreateAPIParam builds a request string
 * from the cached version of each category, and EndDataCache writes the raw Data back to disk. One
 * of the cache loaders must run first, since it creates the indexes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using LitJson;
using ObneRix;
using ObneRix.DataStream.ServerData;

/// <summary>
/// クエストマスターデータ読み込みクラス
/// </summary>
public sealed class QuestData : DataCache
{
    [Serializable]
    public class Info
    {
        public string Name {
            get {
                // No quest ID means no name; otherwise the text comes from the quest-name
                // localization category keyed by the quest ID.
                if (string.IsNullOrEmpty(this.questId)) {
                    return string.Empty;
                }
				// クエストはタイトルを判別するためキー文字列は特殊
                return LocalizedData.GetText(LocalizedData.Category.QuestName, questId, false);
            }
        }
		/// <summary>
		/// 強制的に図鑑達成チェックするか.
		/// </summary>
		/// <returns>The force check monster over.</returns>
		public bool isForceCheckMonsterOver()
		{
			// Bit test on flag; with flag 0x0003 both this and isForceNoCheckMonsterOver return
			// true.
			return 0 != (this.flag & (uint)FlagParam.ForceCheckMonsterOver_e);
		}
		/// <summary>
		/// 強制的に図鑑達成チェックしないか.
		/// </summary>
		/// <returns>The force no check monster over.</returns>
		public bool isForceNoCheckMonsterOver()
		{
			return 0 != (this.flag & (uint)FlagParam.ForceNoCheckMonsterOver_e);
		}

        public bool isSolo()
        {
            // By enum order, matchingType 0 is solo and 1 is co-op; any other value makes both
            // checks false.
            return (int)MatchingType.Solo_e == this.matchingType;
        }
        
        public bool isCoop()
        {
            return (int)MatchingType.Coop_e == this.matchingType;
        }

        public string questId;
        public int questOrder;
        public string mapId;
        public string nodeId;
        public string buttonName;
        public string modelId;
		public uint monsterId;
        public float modelScale;
        public int category;
        public uint flag;
        public int minDifficulty;
        public int maxDifficulty;
        public int attribute;
        public int matchingType;
        public int maxPlayerBitData;
    }
    
    [Serializable]
    public class Data : MasterDataBase {
        /// <summary>
        /// Null for category data to apply, "same_version" for a category to skip, and any other
        /// text is treated as an error message by SetQuestDataList.
        /// </summary>
        public string info;
        public int category;
        /// <summary>
        /// Used as the list capacity in SetCategory and as the loop bound in BreakQuestInfo.
        /// </summary>
        public int questNum;
        public Info[] questList;

        public Data()
        {
        }

        public Data( SerializationInfo info, StreamingContext context )
            : base( info, context )
        {
        }
    }
    
    [Serializable]
    public class DataList
    {
        public int dataNum;
        public Data[] dataList;
    }

    public const string apiName = "GetQuestList";

    private const string _filename = "QuestList.dat";
    private const string _dataVersion = "0.25.25";

    /// <summary>
    /// The first element has the lowest questOrder because SetCategory sorts each list; an unknown
    /// category gives null.
    /// </summary>
    public static Info getFirstQuest(int category)
    {
        List<Info> list;
        if (!_infoDic.TryGetValue(category, out list))
        {
            return null;
        }
        return list[0];
    }

    public static Info getLastQuest(int category)
    {
        List<Info> list;
        if (!_infoDic.TryGetValue(category, out list))
        {
            return null;
        }
        // Returns the quest with the highest questOrder; an empty list returns null.
        if (list.Count == 0)
        {
            return null;
        }
        return list[list.Count - 1];
    }

    /// <summary>
    /// Returns a copy, so callers cannot reorder the stored list; an unknown category gives null.
    /// </summary>
    public static Info[] getQuestList(int category)
    {
        List<Info> list;
        if (!_infoDic.TryGetValue(category, out list))
        {
            return null;
        }
        return list.ToArray();
    }

    /// <summary>
    /// Order follows the dictionary's enumeration, not the category value.
    /// </summary>
    public static Data[] GetDataList()
    {
        if (_dataDic == null) {
            return null;
        }
        
        Dictionary<int, Data>.ValueCollection collection = _dataDic.Values;
        Data[] list = new Data[collection.Count];
        collection.CopyTo(list, 0);
        
        return list;
    }

    public static Info getQuestInfo(string questId)
    {
        if (_infoQuestIdDic == null) {
            return null;
        }
        
        if (!_infoQuestIdDic.ContainsKey(questId)) {
            return null;
        }

        return _infoQuestIdDic[questId];
    }

    /// <summary>
    /// Returns 0 both before loading and for an unknown quest ID.
    /// </summary>
    public static int getCategory(string questId)
    {
        if (_infoQuestIdDic == null) {
            return 0;
        }
        
        if (!_infoQuestIdDic.ContainsKey(questId)) {
            return 0;
        }
        
        return _infoQuestIdDic[questId].category;
    }
    
    /// <summary>
    /// The three categories CreateAPIParam reports, in this order.
    /// </summary>
    static readonly QuestCategory[] categoryList =
    {
        QuestCategory.Normal_e,
        QuestCategory.Special_e,
        QuestCategory.Event_e
    };

    public static void SetCategory(Data data)
    {
        // Converted first; a null result ends here before any index is touched.
        data = data.ConvertDeflate<Data>();

        if (data == null) {
            return;
        }
        
        List<Info> infoList = new List<Info>(data.questNum);
        
        // Removing the old entries lets the Add calls at the end succeed when a category is sent
        // again.
        if (_infoDic.ContainsKey(data.category))
        {
            _infoDic.Remove(data.category);
        }
        
        if (_dataDic.ContainsKey(data.category))
        {
            _dataDic.Remove(data.category);
        }
        
        if (data.questList != null)
        {
            foreach (Info info in data.questList)
            {
                infoList.Add(info);
                
                // A quest ID seen again, in this or another category, points to the latest Info;
                // IDs missing from a resent category stay in this index.
                if (_infoQuestIdDic.ContainsKey(info.questId))
                {
                    _infoQuestIdDic[info.questId] = info;
                }
                else
                {
                    _infoQuestIdDic.Add(info.questId, info);
                }
            }
        }
        // Ascending questOrder, e.g. orders 3, 1, 2 become 1, 2, 3; List.Sort is unstable, so
        // equal orders end up in no set order.
        infoList.Sort((a,b) =>
        {
            return (a.questOrder-b.questOrder);
        });
        _infoDic.Add(data.category, infoList);
        _dataDic.Add(data.category, data);
    }
    
    //--------------------------------------------------------------------
    public static void SetQuestDataList(DataList list)
    {
        // An entry with null info replaces its category, "same_version" keeps what is already
        // loaded for it, and any other text is logged and followed by Debug.Break.
        foreach (Data data in list.dataList)
        {
            if (data.info == null)
            {
                SetCategory(data);
            }
            else if (data.info == "same_version")
            {
                continue;
            }
            else
            {
                Debug.LogError(data.info);
                Debug.Break();
            }
        }
    }

    public static string CreateAPIParam()
    {
        Data masterData;
        List<string> list = new List<string>();
        foreach (QuestCategory category in categoryList)
        {
            int intCategory = (int)category;
            _dataDic.TryGetValue(intCategory, out masterData);
            // TryGetValue sets masterData to null on a miss, so a category with nothing cached
            // sends an empty version. Entries are "category@version" joined by "*": were the
            // categories 1, 2 and 3 with only 1 cached at version "5", the result would be
            // "1@5*2@*3@".
            list.Add(string.Format("{0}@{1}", intCategory, null == masterData ? string.Empty : masterData.version));
        }
        
        string[] strings = list.ToArray();
        string apiParam = string.Join("*", strings);
        
        return apiParam;
    }
    
    //--------------------------------------------------------------------
    public static bool InitDataCache()
    {
        SaveData saveData;
        Data[] data = null;

        //--------------------------------
        _infoDic = new Dictionary<int, List<Info>>(4);
        _dataDic = new Dictionary<int, Data>(4);
        
        _infoQuestIdDic = new Dictionary<string, Info>();
            
        //--------------------------------
        saveData = dataLoad(_filename,  TargetDir.LibraryCaches_e, 4 * 1024 * 1024);
        // No file or a version mismatch gives false; a payload that is not a Data[] still returns
        // true with empty indexes.
        if ( saveData == null ) return false;
        //--------------------------------
        if ( saveData.version.Equals( _dataVersion ) )
        {
            // The file holds the Data[] written by EndDataCache; those entries were stored with
            // null info, so all of them pass through SetCategory.
            data = deserialize( saveData.data ) as Data[];
            
            if (data != null)
            {
                DataList list = new DataList();
                list.dataNum = data.Length;
                list.dataList = data;
            
                SetQuestDataList(list);
            }
        }
        else
        {
            return false;
        }
        return true;
    }
    
    public static bool InitDataCacheAsync()
    {
        // Starts the read; poll WaitDataCacheAsync until it returns a nonzero value.
        return dataLoadAsync(_filename, TargetDir.LibraryCaches_e, _stateObject);
    }
    
    public static int WaitDataCacheAsync()
    {
        SaveData saveData;
        Data[] data = null;

		// Returns 0 while the read is pending, leaving the indexes as they were, -1 for no file or
		// a version mismatch, and 1 otherwise.
		if ( !waitLoadAsync(_stateObject)) {
			return 0;
		}

        //--------------------------------
        _infoDic = new Dictionary<int, List<Info>>(4);
        _dataDic = new Dictionary<int, Data>(4);
        
        _infoQuestIdDic = new Dictionary<string, Info>();
            
        //--------------------------------
        saveData = dataLoadAsyncEnd(_stateObject);
		if ( saveData == null )
		{
			return -1;
		}
		
        //--------------------------------
        if ( saveData.version.Equals( _dataVersion ) )
        {
            data = deserialize( saveData.data ) as Data[];
            
            if (data != null)
            {
                DataList list = new DataList();
                list.dataNum = data.Length;
                list.dataList = data;
            
                SetQuestDataList(list);
            }
        }
        else
        {
            return -1;
        }
        return 1;
    }
    
    public static bool EndDataCache()
    {
        // Needs _dataDic, so one of the loaders must have run; only Data applied through
        // SetCategory is stored here, after its ConvertDeflate step.
        Data[] data = new Data[_dataDic.Values.Count];
        _dataDic.Values.CopyTo(data, 0);
        bool result = dataSave(_filename, _dataVersion, data, TargetDir.LibraryCaches_e, false);
		data = null;
        return result;
    }

    /// <summary>
    /// バグ対応
    /// </summary>
    /// <param name="checkList">調整する項目(指定がなければ対象外とする)</param>
    public static void BreakData(Dictionary<string, bool> checkList)
    {
        // Debug-build helper that alters the chosen fields of every category's Data and replays
        // them through SetQuestDataList.
        if (checkList == null || checkList.Count <= 0 || _dataDic == null)
        {
            return;
        }
        if (!Debug.isDebugBuild)
        {
            return;
        }
        System.Random rnd = new System.Random();
        // The array holds the same Data objects as _dataDic, so the changes happen in place before
        // the indexes are cleared.
        Data[] data = GetDataList();
        if (data == null)
        {
            return;
        }
        Data info = null;
        int num = data.Length;
        bool check = false;
        for (int i=0; i<num; ++i)
        {
            info = data[i];
            if (checkList.TryGetValue("info", out check))
            {
                if (check)
                {
                    info.info = null;
                }
            }
            if (checkList.TryGetValue("category", out check))
            {
                if (check)
                {
                    // A category from -10000 to 9999, which files the data under that new key on
                    // replay.
                    info.category = rnd.Next(-10000, 10000);
                }
            }
            if (checkList.TryGetValue("questNum", out check))
            {
                if (check)
                {
                    info.info = null;
                }
            }
            if (checkList.TryGetValue("questList", out check))
            {
                if (check)
                {
                    // A null quest list replays as that category with an empty list.
                    info.questList = null;
                }
            }
        }

        _dataDic.Clear();
        _infoDic.Clear();
        _infoQuestIdDic.Clear();

        DataList dataCache = new DataList();
        dataCache.dataNum = data.Length;
        dataCache.dataList = data;
        SetQuestDataList(dataCache);
    }
    public static void BreakQuestInfo(Dictionary<string, bool> checkList)
    {
        if (checkList == null || checkList.Count <= 0 || _dataDic == null)
        {
            return;
        }
        if (!Debug.isDebugBuild)
        {
            return;
        }
        System.Random rnd = new System.Random();
        Data[] data = GetDataList();
        if (data == null)
        {
            return;
        }
        Data dataCache = null;
        Info info = null;
        int num = data.Length;
        bool check = false;
        for (int i=0; i<num; ++i)
        {
            dataCache = data[i];
            if (dataCache.questList == null)
            {
                continue;
            }
            // Bounded by questNum, so questNum must not exceed the questList length.
            for (int j=0; j<dataCache.questNum; ++j)
            {
                info = dataCache.questList[j];
                if (checkList.TryGetValue("questId", out check))
                {
                    if (check)
                    {
                        info.questId = null;
                    }
                }
                if (checkList.TryGetValue("questOrder", out check))
                {
                    if (check)
                    {
                        info.questOrder = rnd.Next(-10000, 10000);
                    }
                }
                if (checkList.TryGetValue("mapId", out check))
                {
                    if (check)
                    {
                        info.mapId = null;
                    }
                }
                if (checkList.TryGetValue("nodeId", out check))
                {
                    if (check)
                    {
                        info.nodeId = null;
                    }
                }
                if (checkList.TryGetValue("buttonName", out check))
                {
                    if (check)
                    {
                        info.buttonName = null;
                    }
                }
                if (checkList.TryGetValue("modelId", out check))
                {
                    if (check)
                    {
                        info.modelId = null;
                    }
                }
                if (checkList.TryGetValue("monsterId", out check))
                {
                    if (check)
                    {
                        // An ID from 0 to 9999.
                        info.monsterId = (uint)rnd.Next(10000);
                    }
                }
            }
        }

        _dataDic.Clear();
        _infoDic.Clear();
        _infoQuestIdDic.Clear();

        DataList list = new DataList();
        list.dataNum = data.Length;
        list.dataList = data;
        SetQuestDataList(list);
    }
    
    public static void Apply(string json) {
        // Parsed as a DataList, the shape ToJson writes; on a null result or list the current
        // indexes stay as they are.
        DataList data = JsonMapper.ToObject<DataList>(json);
        if (data != null && data.dataList != null)
        {
            _dataDic.Clear();
            _infoDic.Clear();
            _infoQuestIdDic.Clear();
            SetQuestDataList(data);
        }
    }
    
    public static string ToJson() {
        if (_dataDic == null) {
            return string.Empty;
        }
        
        DataList list = new DataList();
        
        // The order of dataList follows the dictionary's value enumeration.
        int num = _dataDic.Count;
        list.dataNum = num;
        list.dataList = new Data[num];
        
        Dictionary<int, Data>.ValueCollection collection = _dataDic.Values;
        collection.CopyTo(list.dataList, 0);
        
        return JsonMapper.ToJson(list);
    }

    /// <summary>
    /// These three stay null until InitDataCache or WaitDataCacheAsync creates them, and several
    /// accessors rely on that having happened.
    /// </summary>
    private static Dictionary<int, List<Info>> _infoDic = null;
    private static Dictionary<int, Data> _dataDic = null;
    
    private static Dictionary<string, Info> _infoQuestIdDic = null;

    /// <summary>
    /// Shared by InitDataCacheAsync and WaitDataCacheAsync.
    /// </summary>
    private static DataCache.AsyncState _stateObject = new DataCache.AsyncState();

	private enum FlagParam
	{
		/// <summary>
		/// Bit values tested against Info.flag.
		/// </summary>
		ForceCheckMonsterOver_e		= 0x0001,	//!< 強制的に図鑑達成チェックするか.
		ForceNoCheckMonsterOver_e	= 0x0002,	//!< 強制的に図鑑達成チェックをしない.
	}

    private enum MatchingType
    {
        /// <summary>
        /// Implicit values 0 and 1, compared with Info.matchingType.
        /// </summary>
        Solo_e,
        Coop_e
    }
}
