/*
 * Keeps server-supplied localized text in memory, grouped by numeric category and keyed by text
 * ID, and saves it through DataCache as versioned files. Category payloads arrive through
 * SetLocalizedDataList, from the server, Apply's JSON or a cache load. SetCategory unpacks each
 * one with ConvertDeflate, merges it into _dataDic for the GetText lookups, and keeps the raw copy
 * in _dataArray until EndDataCache writes those copies to disk and drops them. Initialize must run
 * first, because every lookup and merge works on the dictionaries it creates. ManagementPrize
 * caches prize attachments by ID in the same way, and MasterDataManager combines a dummy-data flag
 * with other tables' validity checks.
 */
using UnityEngine;

using System;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Runtime.Serialization;

using ObneRix.DataStream.ServerData;


// LocalizedData.
public class LocalizedData : DataCache
{
	public const string apiName = "GetLocalizedTextList";

    /// <summary>
    /// Nests the serializable payload shapes together with the numeric category IDs that key every
    /// lookup in LocalizedData.
    /// </summary>
    public class Category
    {
        [Serializable]
        public class Info
        {
            public   string       textId;
            public   string       text;
        }

        [Serializable]
		public  class Data : ObneRix.DataStream.ServerData.MasterDataBase
        {
			/// <summary>
			/// Server status for this category: null means the payload should be applied,
			/// "same_version" means the cached copy is still current, and any other value is logged
			/// as an error by SetLocalizedDataList.
			/// </summary>
			public	string				info;
            public	int                 category;
            public  string              subcategory;
            /// <summary>
            /// Count reported by the payload, not the length of textList; SetCategory and
            /// LoadSubCategoryCache use it to judge whether the category had content.
            /// </summary>
            public	int                 textNum;
            public	LocalizedData.Category.Info[] textList;

            public Data()
            {
            }

            public Data(SerializationInfo info, StreamingContext context) : base(info, context)
            {
            }
        }

        [Serializable]
        public class DataList
        {
            public  int                 dataNum;
            public	LocalizedData.Category.Data[] dataList;
        }

		public  const int       MonsterName     = 100;
		public  const int       EquipInfo       = 110;
		public  const int       QuestName       = 200;
		public  const int       MissionName     = 300;
		public  const int       SkillName       = 400;
		public  const int       SkillInfo       = 410;
		public  const int       EventName       = 500;
		public  const int       PvPArenaName    = 510;
		public  const int       Campaign        = 600;
		public  const int       RaidBossName    = 700;
		public  const int       RewardName      = 710;
		public  const int       GachaName       = 800;
		public  const int       Tips            = 900;
		public  const int       PushMessage     = 1000;
		public  const int       Ticker          = 1100;
		public  const int       QuestScenario   = 1200;
		public  const int       Common          = 1300;
		public  const int       AchievementName = 1400;
		public  const int       AchievementDesc = 1410;
		public  const int       AchievementExplain = 1420;
		public  const int       SpecialQuest    = 1500;
		public  const int       SystemText      = 10000;
		public  const int       LocalizationText = 10100;
		public  const int       ErrorText       = 10200;
		public  const int       SystemParameter = 20000;
		
		/// <summary>
		/// CreateAPIParam, EndDataCache and BreakData walk this table in this order, and Initialize
		/// uses its length to size both dictionaries.
		/// </summary>
		public  static int[]    NumberTable = 
                        {
			                MonsterName,
			                EquipInfo,
			                QuestName,
			                MissionName,
			                SkillName,
			                SkillInfo,
			                EventName,
			                PvPArenaName,
			                Campaign,
			                RaidBossName,
			                RewardName,
			                GachaName,
			                Tips,
			                PushMessage,
			                Ticker,
			                Common,
							AchievementName,
							AchievementDesc,
							AchievementExplain,
			                SpecialQuest,
			                SystemText,
			                LocalizationText,
							ErrorText,
			                SystemParameter
		                };
    }


	// display text
    public static string GetText(int categoryNo, string key, bool notFoundEmpty = false)
    {
		// Has three distinct outcomes: null when nothing is loaded or the category is unknown
		// (each case logs a warning), an empty string when only the key is missing, and otherwise
		// the stored text.
		if(_dataDic == null) {
			Debug.LogWarning("LocalizedData: null data");
			return null;
		}

		CategoryData data;
		
		if(! _dataDic.TryGetValue(categoryNo, out data)) {
			Debug.LogWarning("LocalizedData: category {0} is no exists", categoryNo);
			return null;
		}
		
		if(! data.textData.ContainsKey(key)) {
			return string.Empty;
		}
	
		return data.textData[key];
	}
	/// <summary>
	/// Returns one element per key, in key order; unlike the single-key overload, a missing key
	/// gives a null element rather than an empty string.
	/// </summary>
	public static string[] GetText(int categoryNo, string[] keys)
	{
		if(_dataDic==null)	{
			Debug.LogWarning("LocalizedData: null data");
			return null;
		}
		
		List<string> textList = new List<string>(keys.Length);
		CategoryData data;
		string text;
		
		if(! _dataDic.TryGetValue(categoryNo, out data)) {
			Debug.LogWarning("LocalizedData: category {0} is no exists", categoryNo);
			return null;
		}
		
		foreach(string key in keys) {
			text = !data.textData.ContainsKey(key) ? null : data.textData[key];
			textList.Add(text);
		}
		
		return textList.ToArray();
	}
	/// <summary>
	/// Returns every text in the category in the dictionary's enumeration order, so callers should
	/// not rely on the order of text IDs.
	/// </summary>
	public static string[] GetText(int categoryNo)
	{
		if(_dataDic == null) {
			Debug.LogWarning("LocalizedData: null data");
			return null;
		}
		
		CategoryData data;
		
		if(! _dataDic.TryGetValue(categoryNo, out data)) {
			Debug.LogWarning("LocalizedData: category {0} is no exists", categoryNo);
			return null;
		}

		string[] textList = new string[data.textData.Values.Count];
		data.textData.Values.CopyTo(textList,0);
		
		return textList;
	}
	
	/// <summary>
	/// 指定したプレフィクスから始まるテキストを取得
	/// </summary>
	/// <returns>The text with prefix.</returns>
	/// <param name="categoryNo">Category no.</param>
	/// <param name="prefix">Prefix.</param>
	public static string[] GetTextWithPrefix(int categoryNo, string prefix)
	{
		// Scans every entry of the category, so the cost grows with category size; an empty prefix
		// matches all keys and returns every text.
		if(_dataDic == null) {
			Debug.LogWarning("LocalizedData: null data");
			return null;
		}
		
		CategoryData data;
		
		if(! _dataDic.TryGetValue(categoryNo, out data)) {
			Debug.LogWarning("LocalizedData: category {0} is no exists", categoryNo);
			return null;
		}
		
		List<string> textList = new List<string>( data.textData.Count );
		foreach(KeyValuePair<string,string> pair in data.textData){
			if(pair.Key.StartsWith(prefix)){
				textList.Add(pair.Value);
			}
		}
		
		return textList.ToArray();
	}
	
	/// <summary>
	/// 指定したcategoryIDにキーが存在するか
	/// </summary>
	/// <returns>存在するならtrue</returns>
	/// <param name="categoryNo">Category no.</param>
	/// <param name="key">キー</param>
	public static bool ContainsText(int categoryNo, string key)
	{
		// Checks only whether the key exists, so a key whose text is empty still counts as
		// present.
		if(_dataDic == null) {
			Debug.LogWarning("LocalizedData: null data");
			return false;
		}
		
		CategoryData data;
		
		if(! _dataDic.TryGetValue(categoryNo, out data)) {
			Debug.LogWarning("LocalizedData: category {0} is no exists", categoryNo);
			return false;
		}
		
		if(! data.textData.ContainsKey(key)) {
			return false;
		}
		
		return true;
	}

    /// <summary>
    /// Gives the version last stored for the category; passing false for notFoundErrorLog lets
    /// callers probe for categories that may not be loaded yet without logging a warning.
    /// </summary>
    public static string GetVersion(int categoryNo, bool notFoundErrorLog = true)
    {
		if(_dataDic == null) {
			Debug.LogWarning("LocalizedData: null data");
			return null;
		}

		CategoryData data;
		
		if(! _dataDic.TryGetValue(categoryNo, out data)) {
			if(notFoundErrorLog) {
				Debug.LogWarning("LocalizedData: category {0} is no exists", categoryNo);
			}
			return null;
		}
		
		return data.version;
	}
	
    #region methods
    /// <summary>
    /// Three-letter code set by Initialize from the system language; it stays empty until
    /// Initialize runs.
    /// </summary>
    public static string GetLocale()
    {
        return _localeISO639;
    }
    public static string GetLocaleISO2A()
    {
        return _localeISO2A;
    }
    /// <summary>
    /// Reads the SystemParameter category and falls back to defValue when the data is not loaded,
    /// when the key is missing or empty, or when the text does not parse: "12" gives 12, while
    /// "1.5" gives defValue.
    /// </summary>
    public static int GetSystemParameterInt(string key, int defValue)
    {
        var text = LocalizedData.GetText(LocalizedData.Category.SystemParameter, key);

        if (string.IsNullOrEmpty(text))
        {
            return defValue;
        }

        int retNum;
        if (!int.TryParse(text, out retNum))
        {
            retNum = defValue;
        }
        return retNum;
    }
    /// <summary>
    /// システムパラメータのデータ取得
    /// </summary>
    public static float GetSystemParameterFloat(string key, float defValue)
    {
        // Uses the same fallbacks as GetSystemParameterInt, so an unloaded category, a missing key
        // or text that will not parse all give defValue.
        var text = LocalizedData.GetText(LocalizedData.Category.SystemParameter, key);

        if (string.IsNullOrEmpty(text))
        {
            return defValue;
        }

        float retNum;
        // Parsed with the invariant culture, so a point is the decimal separator on every device.
        if (!float.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out retNum))
        {
            retNum = defValue;
        }
        return retNum;
    }
    #endregion methods

    /// <summary>
    /// Builds the request string that reports which version of each category the client holds, e.g.
    /// "100@v1*110@*200@v3" when category 110 has not been loaded; it reads _dataDic, so Initialize
    /// must already have run.
    /// </summary>
    public static string CreateAPIParam()
    {
		List<string> list = new List<string>();
		string[] array;
		string parameter;

		foreach (int category in Category.NumberTable)
        {
			string version = string.Empty;
			
			CategoryData data;
			
			if (_dataDic.TryGetValue(category, out data))
			{
				version = data.version;
			}
			
            list.Add(string.Format("{0}@{1}", category.ToString(), version));
        }
		
		array = list.ToArray();
		parameter = string.Join("*", array);

		return parameter;
    }


    /// <summary>
    /// Applies one category and reports whether it carried any text. The payload is unpacked first,
    /// a null result rejects the call, and the category's text is then replaced in full (isClear
    /// true) instead of merged.
    /// </summary>
    public static bool SetCategory(LocalizedData.Category.Data data)
    {
        // The payload as received, before conversion, is what goes into _dataArray, so
        // EndDataCache and ToJson save that form and a later reload passes it through
        // ConvertDeflate again.
        var cachedData = data;
		data = convertDeflate(data);

        if (data == null)
        {
            return false;
        }

		// _dataArray is null after EndDataCache, so from then on a category still updates the
		// lookups but is no longer recorded for saving.
		if (_dataArray != null)
		{
	        _dataArray[data.category] = cachedData;
		}

        _initCategoryData(data, true);

		// These two categories are also pushed into other text systems: SystemText rebuilds
		// TxtLib's overwrite table from scratch, and LocalizationText overwrites entries in
		// Localization.instance only when that instance exists.
		if (data.category == Category.SystemText)
		{
			TxtLib.initOverwriteText();

			foreach (Category.Info t in data.textList)
			{
				TxtLib.addOverwriteText(t.textId, t.text);
			}

			TxtLib.fixOverwriteText();
		}
		else if (data.category == Category.LocalizationText)
		{
			Localization local = Localization.instance;

			if (null != local)
			{
				foreach (Category.Info t in data.textList)
				{
					local.Overwrite(t.textId, t.text);
				}
			}
		}
		
		// The result comes from the textNum the payload reports, so a category that was applied
		// but declares zero texts still returns false.
		return 0 < data.textNum;
    }
    /// <summary>
    /// Walks every entry in the list and dispatches on its info field; null entries are skipped.
    /// </summary>
    public static void SetLocalizedDataList(LocalizedData.Category.DataList list)
    {
        foreach (var data in list.dataList)
        {
            if (data == null)
            {
                continue;
            }

            if (data.info == null)
            {
                SetCategory(data);
            }
            else if(data.info == "same_version")
            {
                // The server sent no payload for this category because the client's version
                // matches, so the copy already held is kept as it is.
                continue;
            }
            else
            {

                // サーバーデータが異常

                Debug.LogError(data.info);
                // Any other info value is logged as an error and Debug.Break is called; that entry
                // is not applied, and the loop goes on to the next one.
                Debug.Break();
            }
        }
    }
	
	/// <summary>
	/// Resets all state, then loads the whole-set cache file within a size limit of 10 MB. It
	/// returns false when the file is missing or was written under another _dataVersion. If the
	/// payload does not deserialize as a Category.Data array, nothing is applied but the method
	/// still returns true.
	/// </summary>
	public static bool InitDataCache()
	{
		Initialize();
		
		DataCache.SaveData saveData = DataCache.dataLoad(_filename, DataCache.TargetDir.LibraryCaches_e, LIMIT_FILE_SIZE);
		
		if (saveData == null)
		{
			return false;
		}

		// The stored version string must equal _dataVersion exactly; a file written under any
		// other version is not used.
		if (saveData.version.Equals(_dataVersion))
		{
			Category.Data[] masterData = DataCache.deserialize(saveData.data) as Category.Data[];

			if (masterData != null)
			{
                var list = new Category.DataList();
                list.dataNum = masterData.Length;
                list.dataList = masterData;
                SetLocalizedDataList(list);
			}
		}
		else
		{
			return false;
		}


		return true;
	}
	/// <summary>
	/// Starts the background read into the shared _stateObject; WaitDataCacheAsync must then be
	/// polled to collect the result.
	/// </summary>
	public static bool InitDataCacheAsync()
	{
		Initialize();
		
		return DataCache.dataLoadAsync(_filename, DataCache.TargetDir.LibraryCaches_e, _stateObject);
	}
	
	/// <summary>
	/// Poll result: 0 while the read is still running, -1 when the file is missing or its version
	/// does not match, and 1 once the data has been applied.
	/// </summary>
	public static int WaitDataCacheAsync()
	{
		if ( ! DataCache.waitLoadAsync(_stateObject) )
		{
			return 0;
		}

		DataCache.SaveData saveData = DataCache.dataLoadAsyncEnd(_stateObject);
		
		if (saveData == null)
		{
			return -1;
		}
		
		if (saveData.version.Equals(_dataVersion))
		{
            Category.Data[] masterData = DataCache.deserialize(saveData.data) as Category.Data[];
			
			if (masterData != null)
			{
                var list = new Category.DataList();
                list.dataNum = masterData.Length;
                list.dataList = masterData;
                SetLocalizedDataList(list);
			}
		}
		else
		{
			return -1;
		}

		return 1;
	}
	
	/// <summary>
	/// Writes the raw category copies collected since Initialize into the whole-set cache file and
	/// then drops _dataArray. This ends collection, so later categories are not recorded and ToJson
	/// returns an empty string until Initialize runs again.
	/// </summary>
	public static bool EndDataCache(bool isCullNoTable)
	{
        var list = new List<Category.Data>();

		if (_dataArray == null)
		{
			return false;
		}

		// With isCullNoTable set, only categories listed in NumberTable are written, in
		// NumberTable order; otherwise every recorded category is written in dictionary order.
		if (isCullNoTable)
		{
			foreach (int category in Category.NumberTable)
			{
				if (_dataArray.ContainsKey(category))
				{
					list.Add(_dataArray[category]);
				}
			}
		}
		else
		{
			foreach (Category.Data data in _dataArray.Values)
			{
				list.Add(data);
			}
		}
        Category.Data[] datas = list.ToArray();
        bool ret = DataCache.dataSave(_filename, _dataVersion, datas, DataCache.TargetDir.LibraryCaches_e, false);

		// キャッシュ用処理の終了
		list = null;
		datas = null;
		// Clearing _dataArray is what turns off raw-copy recording in SetCategory and empties
		// ToJson.
		_dataArray = null;

		return ret;
	}
	
	/// <summary>
	/// Loads a per-subcategory cache file and merges its texts into the category's existing
	/// entries. It fails on a missing file, a version mismatch, a payload with no texts, or a file
	/// whose stored subcategory differs from the one requested. On success, version receives the
	/// loaded payload's version.
	/// </summary>
	public static bool LoadSubCategoryCache(int category, string subcategory, out string version)
	{
		string filename;
        Category.Data data = null;
		version = string.Empty;
		DataCache.SaveData saveData;
		
		if (string.IsNullOrEmpty(subcategory))
		{
			return false;
		}

		// Subcategory names are MD5-hashed into the file name, so any string, including one with
		// characters not allowed in paths, maps to a fixed-length name.
		filename = makeFilenameSubcategory(category, subcategory);
		saveData = DataCache.dataLoad(filename, DataCache.TargetDir.LibraryCaches_e, 4 * 1024 * 1024);
		if (saveData == null)
		{
			return false;
		}

		if (_dataVersion != saveData.version)
		{
			return false;
		}

        data = DataCache.deserialize(saveData.data) as Category.Data;
		data = convertDeflate(data);
		if (data == null)
		{
			return false;
		}
        // Checking the stored subcategory guards against a file whose name matches but whose
        // payload belongs to a different subcategory.
        if (0 >= data.textNum || subcategory != data.subcategory)
		{
			return false;
		}
		
		version = data.version;
		
		// isClear is false, so these texts are added to the category rather than replacing it; a
		// text ID already present is overwritten.
		_initCategoryData(data, false);
		
		return true;
	}
	
	/// <summary>
	/// Merges a subcategory payload into the lookups, then saves the unconverted payload under the
	/// subcategory's file name. The return value reports only the save, so a payload without a
	/// subcategory is still merged but the method returns false.
	/// </summary>
	public static bool SaveSubCategoryCache(int category, Category.Data data)
	{
		bool ret = false;
		
		var targetData = convertDeflate(data);
		if (targetData == null)
		{
			return false;
		}

		_initCategoryData(targetData, false);
		
		if ( ! string.IsNullOrEmpty(targetData.subcategory) )
		{
			string filename = makeFilenameSubcategory(category, targetData.subcategory);
			// Saves the original data rather than targetData, so LoadSubCategoryCache has to run
			// convertDeflate again after reading it.
			ret = DataCache.dataSave(filename, _dataVersion, data, DataCache.TargetDir.LibraryCaches_e, false);
		}
		
		return ret;	
	}

	#region private
	/// <summary>
	/// Size cap passed to dataLoad for the whole-set file; per-subcategory files are loaded with a
	/// separate 4 MB cap.
	/// </summary>
	private const int		LIMIT_FILE_SIZE = 10 * 1024 * 1024;
	private const string	_filename		   = "LocalizedText.dat";
	private const string	_filenameFormat    = "Loc-{0}-{1}.dat";
    private const string    _dataVersion       = "0.6.3";

    public readonly static string COMMON_KEY_TARGET_MY_TEAM = "target_myteam";
    public readonly static string COMMON_KEY_TARGET_MY = "target_my";
    public readonly static string COMMON_KEY_TARGET_ALL_ENEMY = "target_allenemy";
    public readonly static string COMMON_KEY_TARGET_ENEMY = "target_enemy";

    public readonly static string COMMON_KEY_PARAM_ATTACK = "param_attack";
    public readonly static string COMMON_KEY_PARAM_DEFENCE = "param_defence";
    public readonly static string COMMON_KEY_PARAM_MAXHP = "param_maxhp";
    public readonly static string COMMON_KEY_PARAM_AVOID = "param_avoid";
    public readonly static string COMMON_KEY_PARAM_HEAL = "param_heal";
    public readonly static string COMMON_KEY_PARAM_HP = "param_hp";
    public readonly static string COMMON_KEY_PARAM_GETEXP = "param_getexp";
    public readonly static string COMMON_KEY_PARAM_GETGOLD = "param_getgold";
    public readonly static string COMMON_KEY_PARAM_ITEMDROP = "param_itemdrop";
    public readonly static string COMMON_KEY_PARAM_MINOFALL = "param_minofall";
    public readonly static string COMMON_KEY_SIGN_DOWN = "sign_down";
    public readonly static string COMMON_KEY_SIGN_UP = "sign_up";

    public readonly static string COMMON_KEY_ATTR_EARTH = "attr_earth";
    public readonly static string COMMON_KEY_ATTR_WATER = "attr_water";
    public readonly static string COMMON_KEY_ATTR_FIRE = "attr_fire";
    public readonly static string COMMON_KEY_ATTR_WIND = "attr_wind";
    public readonly static string COMMON_KEY_ATTR_DARK = "attr_dark";
    public readonly static string COMMON_KEY_ATTR_LIGHT = "attr_light";
    public readonly static string COMMON_KEY_ATTR_ALL = "attr_all";

    public readonly static string COMMON_KEY_KIND_TURN = "turn";
    public readonly static string COMMON_KEY_KIND_DROP = "drop";

    public readonly static string COMMON_KEY_NOTIFY_STAMINA = "notification_stamina";

    public readonly static string COMMON_KEY_DIFFICURITY_EASY = "easy";
    public readonly static string COMMON_KEY_DIFFICURITY_NORMAL = "normal";
    public readonly static string COMMON_KEY_DIFFICURITY_HARD = "hard";
    public readonly static string COMMON_KEY_DIFFICURITY_EXPERT = "expert";

    public readonly static string SYSTEM_PARAM_KEY_LEADER_MONSTER_SCALE = "modelScale_leaderMonster";
    public readonly static string SYSTEM_PARAM_KEY_RAID_BOSS_SCALE = "modelScale_raidBoss";
    public readonly static string SYSTEM_PARAM_KEY_SHADOW_ALPHA = "shadowAlpha_questMapMonster";
    public readonly static string SYSTEM_PARAM_KEY_SHADOW_WIDTH = "shadowWidth_questMapMonster";
    public readonly static string SYSTEM_PARAM_KEY_INDUCTION_MEDAL_COUNT = "wifi_induction_medal_count";
    public readonly static string SYSTEM_PARAM_KEY_RAID_BOSS_DETAIL_SCALE = "modelScale_raidBossDetail";
    public readonly static string SYSTEM_PARAM_KEY_BORDER_POWER = "total_power_border_by_power";
    public readonly static string SYSTEM_PARAM_KEY_BORDER_RANK = "total_power_border_by_rank";
	
    private static string _localeISO639    = string.Empty;		
    private static string _localeISO2A     = string.Empty;		
    private static Dictionary<int, CategoryData> _dataDic   = null;
	/// <summary>
	/// Raw, unconverted payloads by category, kept only between Initialize and EndDataCache so they
	/// can be written to disk or turned into JSON.
	/// </summary>
	private static Dictionary<int, LocalizedData.Category.Data> _dataArray = null;
	/// <summary>
	/// Shared by InitDataCacheAsync and WaitDataCacheAsync, so only one background cache load can
	/// be tracked at a time.
	/// </summary>
	private static DataCache.AsyncState _stateObject = new DataCache.AsyncState();
	
    /// <summary>
    /// Lookup form of one category: the last applied version plus a dictionary from text ID to
    /// text.
    /// </summary>
    private class CategoryData
    {
        public   string                   version;
        public   Dictionary<string, string>  textData;
    }
	
	
    /// <summary>
    /// Drops all loaded text, then picks the locale codes and creates empty dictionaries; every
    /// other member that reads _dataDic or _dataArray depends on this having run.
    /// </summary>
    public static void Initialize()
    {
        _destruct();

        // platform
        var platformLanguage = Application.systemLanguage;

        // Only Japanese is singled out; every other system language falls back to the English
        // codes.
        if (platformLanguage == SystemLanguage.Japanese)
        {
            _localeISO639 = "jpn";
            _localeISO2A  = "jp";
        }
        else
        {
            _localeISO639 = "eng";
            _localeISO2A  = "en";
        }

		_dataArray = new Dictionary<int, LocalizedData.Category.Data>(Category.NumberTable.Length);
        _dataDic   = new Dictionary<int, CategoryData>(Category.NumberTable.Length);
    }
	public static void dump()
	{
		foreach (KeyValuePair<int, CategoryData> act in _dataDic)
		{
			Debug.Log("Category:{0}, Version:{1} --------------------------------------", act.Key, act.Value.version);
			foreach (KeyValuePair<string, string> pair in act.Value.textData)
			{
				Debug.Log(" key:{0}, text:{1}", pair.Key, pair.Value);
			}
		}
	}
    
	/// <summary>
	/// Finds or creates the category entry, then writes the texts into it. With isClear set the
	/// category is replaced; without it, the texts are merged. The version is overwritten in both
	/// cases.
	/// </summary>
	private static CategoryData _initCategoryData(LocalizedData.Category.Data data, bool isClear)
    {
        if (data == null)
        {
            return null;
        }

		CategoryData categoryData;
		
		if (! _dataDic.TryGetValue(data.category, out categoryData))
		{
			categoryData = new CategoryData();
			categoryData.textData = new Dictionary<string, string>();
			_dataDic.Add(data.category, categoryData);
		}

		if (isClear)
		{
			categoryData.textData.Clear();
		}

        categoryData.version  = data.version;
		
		foreach(Category.Info t in data.textList) {
			// Entries without a text ID cannot be looked up, so they are logged and left out
			// instead of being stored under an empty key.
			if(string.IsNullOrEmpty(t.textId)) {
				Debug.LogWarning("textId is empty ( text:{0} )", t.text);
				continue;
			}
			// The indexer lets the later entry win when a payload repeats a text ID, e.g. two
			// entries for "a" leave only the second text.
			categoryData.textData[t.textId] = t.text;
		}
        
		return categoryData;
    }
	/// <summary>
	/// A null payload passes through as null, so each caller's null check covers both a missing
	/// payload and a failed conversion.
	/// </summary>
	private static LocalizedData.Category.Data convertDeflate(LocalizedData.Category.Data data)
	{
		if (data == null)
		{
			return null;
		}
		
		return data.ConvertDeflate<LocalizedData.Category.Data>();
	}

	/// <summary>
	/// Builds the name as "Loc-&lt;category&gt;-&lt;md5 of the UTF-8 subcategory&gt;.dat", so equal
	/// category and subcategory pairs always map to the same file.
	/// </summary>
	private static string makeFilenameSubcategory(int category, string subcategory)
	{
		string md5 = CommonUtility.MakeMD5String(System.Text.Encoding.UTF8.GetBytes(subcategory));
		string path = string.Format(_filenameFormat, category, md5);
		
		return path;
	}
	
    /// <summary>
    /// Clears each category's texts before dropping the dictionaries and then forces a garbage
    /// collection.
    /// </summary>
    private static void _destruct()
    {
        // destruct

        if (_dataDic != null)
        {
            foreach (var dataValue in _dataDic.Values)
            {
                dataValue.version = null;

                if (dataValue.textData != null)
                {
                    dataValue.textData.Clear();
                }
            }

            _dataDic.Clear();
        }
		if (_dataArray != null)
		{
			_dataArray.Clear();
		}

        _dataDic = null;
		_dataArray = null;
        System.GC.Collect();
    }
	
	/// <summary>
	/// Debug builds only: rebuilds the loaded text as a fresh server packet, optionally corrupts it
	/// according to checkList, and reapplies it. Each flag set to true corrupts its part, while
	/// false or absent keeps the real value.
	/// </summary>
	public static void BreakData(Dictionary<string, bool> checkList)
	{
		// Nothing happens without flags, without loaded data, or outside a debug build.
		if (checkList == null || checkList.Count <= 0 || _dataDic == null || !Debug.isDebugBuild)
		{
			return;
		}
		

		LocalizedData.Category.Data categoryData = null;
		LocalizedData.CategoryData categoryPair = null;
		
		
		System.Random r = new System.Random();
		bool t;

		int length=LocalizedData.Category.NumberTable.Length;
		int[] numtable=LocalizedData.Category.NumberTable;
		
		LocalizedData.Category.DataList packetData = new LocalizedData.Category.DataList();
		packetData.dataNum = length;
		packetData.dataList = new LocalizedData.Category.Data[length];

		for(int i=0 ; i<length ; i++)
		{
			packetData.dataList[i] = new LocalizedData.Category.Data();
			categoryData = packetData.dataList[i];
			categoryData.info = null;

			// category
			if (checkList.TryGetValue("category", out t))
			{
				if (t) 
				{
					// A random category from 0 to 999 usually matches no known category, so texts
					// end up stored under unexpected category IDs.
					categoryData.category = r.Next(1000);
				}
				else
				{
					categoryData.category = numtable[i];
				}
			}
			else
			{
				categoryData.category = numtable[i];
			}

			// If any NumberTable category has not been loaded, the method returns here before the
			// clears below, so the current data stays untouched.
			if (!_dataDic.TryGetValue(numtable[i], out categoryPair))
			{
				return;
			}


			LocalizedData.Category.Info textData = null;
			
			categoryData.version = categoryPair.version;
			categoryData.textNum = categoryPair.textData.Count;
			categoryData.textList = new LocalizedData.Category.Info[categoryData.textNum];


			int num = 0;
			foreach (KeyValuePair<string, string> pair in categoryPair.textData)
			{
				textData = new LocalizedData.Category.Info();
				
				// text_id
				if (checkList.TryGetValue("text_id", out t))
				{
					if (t) 
					{
						// Replaces each real ID with "textId_0", "textId_1" and so on, so lookups
						// by real keys then find nothing.
						textData.textId = "textId_" + num;
					}
					else
					{
						textData.textId = pair.Key;
					}
				}
				else
				{
					textData.textId = pair.Key;
				}

				// text_jpn
				if (checkList.TryGetValue("text_jpn", out t))
				{
					if (t) 
					{
						textData.text = string.Empty;
					}
					else
					{
						textData.text = pair.Value;
					}
				}
				else
				{
					textData.text = pair.Value;
				}
				
                categoryData.textList[num] = textData;
                num++;
			}
		}
		
		// Everything is wiped before the packet is applied, so only the rebuilt, possibly
		// corrupted, categories remain.
		_dataDic.Clear();
		_dataArray.Clear();

        SetLocalizedDataList( packetData );
	}

    /// <summary>
    /// Parses a JSON DataList of the shape ToJson writes and applies it; the result is applied only
    /// when both the list and its array are non-null.
    /// </summary>
    public static void Apply(string json)
    {
        var dataList = LitJson.JsonMapper.ToObject<Category.DataList>(json);
        if (null != dataList && null != dataList.dataList)
        {
            SetLocalizedDataList(dataList);
        }
    }
    /// <summary>
    /// Serializes the raw copies recorded since Initialize; it returns an empty string when nothing
    /// has been recorded or EndDataCache has already dropped them.
    /// </summary>
    public static string ToJson()
    {
		if (_dataArray == null || _dataArray.Count <= 0)
		{
			return string.Empty;
		}

		int length=_dataArray.Count;

        var dataList = new LocalizedData.Category.DataList();

        dataList.dataNum = length;
        dataList.dataList = new LocalizedData.Category.Data[length];

		var values = _dataArray.Values;
		// Categories are copied in dictionary order, not NumberTable order; the array is sized
		// to hold them all.
		values.CopyTo(dataList.dataList,0);

        return LitJson.JsonMapper.ToJson(dataList);
    }
    
	#endregion private
}
//----------------------------------------------------------
public sealed class ManagementPrize : DataCache
{
	#region data
	/// <summary>
	/// Attachment record parsed from each prize's JSON string; GetPrizeData returns these objects.
	/// </summary>
	[Serializable]
	public class PrizeData : FriendData.MailAttachmentData
	{
	}
	[Serializable]
	public class PrizeInfo
	{
		public uint prizeId;
		public string data;
	}
	/// <summary>
	/// プレゼントデータ全体
	/// </summary>
	[Serializable]
	public class PrizeInfoList : ObneRix.DataStream.ServerData.MasterDataBase
	{
		public string info;
		public int dataNum;
		public PrizeInfo[] dataList;

		public PrizeInfoList()
		{
		}

		public PrizeInfoList(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
	}

	/// <summary>
	/// プレゼントデータ種別
	/// </summary>
	public const uint PRIZE_TYPE_PAID_PT = 1;
	public const uint PRIZE_TYPE_FREE_PT = 2;
	public const uint PRIZE_TYPE_GOLD = 3;
	public const uint PRIZE_TYPE_MONSTER = 4;
	public const uint PRIZE_TYPE_TICKET = 5;

	/// <summary>
	/// get PrizeData.
	/// </summary>
	/// <returns>cache</returns>
	public static PrizeData GetPrizeData(uint prizeId)
	{
		if (_data == null)
		{
			return null;
		}

		if (! _data.ContainsKey(prizeId))
		{
			return null;
		}

		return _data[prizeId];
	}
	
	/// <summary>
	/// プレゼント取得
	/// </summary>
	/// <returns>プレゼントリスト</returns>
	/// <param name="prizeIds">プレゼントID</param>
	public static PrizeData[] GetPrizeData(string prizeIds)
	{
		// Splits a list like "10*12" on PRIZE_ID_SEPARATOR; a null input gives null.
		string[] prizeList = (null == prizeIds)? null : prizeIds.Split(new char[1]{PRIZE_ID_SEPARATOR});
		
		if (null == prizeList || 0 >= prizeList.Length)
		{
			return null;
		}
		
		List<PrizeData> lst =new List<PrizeData>(prizeList.Length);
		
		uint prizeId;
		
		for (int i = 0, imax = prizeList.Length; i < imax; ++i)
		{
			if (string.IsNullOrEmpty(prizeList[i]))
			{
				// 空文字回避
				continue;
			}

			if (!uint.TryParse(prizeList[i], out prizeId))
			{
				// 変換失敗回避
				continue;
			}
			
			// An unknown or unloaded ID still adds an entry (null), so for "10**x*12" the result
			// has two entries, for IDs 10 and 12, and either may be null.
			lst.Add(GetPrizeData(prizeId));
		}
		
		return lst.ToArray();
	}
	
	/// <summary>
	/// Replaces the prize table with the contents of list. When bSave is true, the unconverted list
	/// is saved first, so the file keeps the form that LoadData will convert again.
	/// </summary>
	public static void InitPrizeInfoList(PrizeInfoList list, bool bSave = true)
	{
		if (null == list)
		{
			return;
		}

		if (bSave)
		{
			// LoadData passes false here, so data just read from disk is not written straight
			// back.
			DataCache.dataSave(_filename, _dataVersion, list, DataCache.TargetDir.LibraryCaches_e, false);
		}

		// Conversion happens after saving; if it yields null or no entries, the method returns and
		// the current table and version are left unchanged.
		list = list.ConvertDeflate<PrizeInfoList>();
		
		if (null == list || null == list.dataList)
		{
			return;
		}
		
		
		_version = list.version;

		if (null == _data)
		{
			_data = new Dictionary<uint, PrizeData>(list.dataList.Length);
		}
		
		_data.Clear();
		
		foreach (PrizeInfo info in list.dataList)
		{
			// When a prize ID repeats, the first entry is kept and later ones are logged and
			// skipped.
			if (_data.ContainsKey(info.prizeId))
			{
				// 重複回避
				Debug.LogError("ManagementPrize: prizeId {0} is already", info.prizeId);
				continue;
			}
			if (string.IsNullOrEmpty(info.data))
			{
				// 中身なしの回避
				Debug.LogError("managementPrize: prizeId {0} data is null", info.prizeId);
				continue;
			}

			// Each prize's data field is itself a JSON document, parsed into PrizeData with
			// LitJson.
			var data = LitJson.JsonMapper.ToObject<PrizeData>(info.data);
			_data.Add(info.prizeId, data);
		}
	}

	/// <summary>
	/// Sets the table to null, so GetPrizeData returns null for every ID until InitPrizeInfoList
	/// runs again.
	/// </summary>
	public static void ClearPrizeInfo ()
	{
		if (null == _data) 
		{
			return;
		}
		
		_data.Clear ();
		_data = null;
		Debug.Log ("ManagementPrize: clear prize info");
	}

	public static bool LoadData()
	{
		DataCache.SaveData saveData;
		PrizeInfoList data = null;

		// Version is cleared before loading, so it stays empty whenever the load fails.
		_version = string.Empty;
		
		saveData = DataCache.dataLoad(_filename, DataCache.TargetDir.LibraryCaches_e, 4 * 1024 * 1024);
		if (saveData == null)
		{
			return false;
		}
		
		// A file saved under a different _dataVersion leaves data null, and the load reports
		// failure.
		if (saveData.version.Equals(_dataVersion))
		{
			data = DataCache.deserialize(saveData.data) as PrizeInfoList;
		}
		if (data == null)
		{
			return false;
		}

		InitPrizeInfoList(data, false);

		return true;
	}

	/// <summary>
	/// マスターデータバージョン取得
	/// </summary>
	/// <value>The version.</value>
	public static string Version
	{
		get{ return _version; }
	}

	static string _version = string.Empty;

	#endregion data

	#region private variables
	
	const string _filename = "ManagementPrize.dat";
	const string _dataVersion = "0.17.17";

	static Dictionary<uint, PrizeData> _data = null;

	/// <summary>
	/// Separator used by GetPrizeData(string) to split prize ID lists.
	/// </summary>
	public const char PRIZE_ID_SEPARATOR = '*';
	#endregion private variables
	
}
//----------------------------------------------------------


public class MasterDataManager {
    /// <summary>
    /// Set by SetDummyUsed and cleared by ClearDummyUsed; while it is set, both validity properties
    /// report true.
    /// </summary>
    static bool dummyUsed = false;

    public static void SetDummyUsed()
    {
        dummyUsed = true;
    }
    public static void ClearDummyUsed()
    {
        dummyUsed = false;
    }
    /// <summary>
    /// True when dummy data was used or when the monster, skill or skill AI tables report invalid
    /// data.
    /// </summary>
    public static bool DummyUsedOrInvalidData
    {
        get
        {
            // InvalidDataは、以前はPowerDataやMedalData、LocalizedDataものっかっていたが、
            // 今キャッシュ有る無しで、MEDAL/POWERの有無をチェックすると、
            // キャッシュがない時にダミー扱いになってしまうので、もう削除した

            return dummyUsed || !MonsterData.IsValidData || !SkillData.IsValidData || !SkillAIList.IsValidData;
        }
    }
    /// <summary>
    /// Performs the same checks as DummyUsedOrInvalidData plus MissionData's validity.
    /// </summary>
    public static bool DummyUsedOrInvalidDataPreBattle
    {
        get
        {
            // InvalidDataは、以前はPowerDataやMedalData、LocalizedDataものっかっていたが、
            // 今キャッシュ有る無しで、MEDAL/POWERの有無をチェックすると、
            // キャッシュがない時にダミー扱いになってしまうので、もう削除した

            return dummyUsed || !MonsterData.IsValidData || 
                                !MissionData.IsValidData || /* for  MissionStartResponse */
                                !SkillData.IsValidData   || /* for UtilBattleDeck.CreateAIActTypeAndValueArray → CreateDependSkillIdArray */
                                !SkillAIList.IsValidData;   /* for UtilBattleDeck.CreateAIActTypeAndValueArray → CreateDependSkillAIArray */
        }
    }
}
