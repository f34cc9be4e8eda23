/*
 * Keeps one in-memory news cache slot for each NewsMenuId category and saves each slot to its own
 * file in the library caches directory. LoadData reads a category's file and, through
 * convertVersionNewInfoCache, accepts either the single-entry v0.1.0 layout or the multi-entry
 * v0.16.16 layout, always turning it into a NewInfoCache. setNewInfoCache and the newInfoCache
 * setter store a slot and save it straight away in the v0.16.16 layout. A slot stays null until it
 * is loaded or set, so reads before LoadData return null.
 */
using UnityEngine;
using SystemMenuNewInfoDataCacheDefine;

// ローカルキャッシュ処理
// システムメニュー新着情報

public class SystemMenuNewInfoDataCache : DataCache
{
	/// <summary>
	/// This version string is written with every save made by saveNewInfoCacheData.
	/// </summary>
	public const string _newInfoCacheDataVer = "0.16.16";		// データキャッシュのバージョン

    public enum NewsMenuId
    {
        News_e,
        StoryQuest_e,
        SpecialQuest_e,
        Monster_e,
        Gacha_e,
        Shop_e,
        Friend_e,
        System_e,
        Max_e
    };
    /// <summary>
    /// The array is indexed by NewsMenuId, so the order of the eight names must match the enum up
    /// to Max_e.
    /// </summary>
    public static string[]  _newInfoCacheDataFile = new string[]{"NewInfoCache.dat", //お知らせ
        "NewStoryInfoCache.dat",   // ストーリークエスト
        "NewSpecialInfoCache.dat", // スペシャルクエスト
        "NewMonsterInfoCache.dat", // モンスター
        "NewGachaInfoCache.dat",   // ガチャ
        "NewShopInfoCache.dat",    // ショップ
        "NewFriendInfoCache.dat",  // 友助
        "NewSystemInfoCache.dat"   // システム
    }; // 各種新着情報

	// ***********************************************************************
	//  staticメソッド
	// ***********************************************************************
	
	// 新着情報キャッシュ
	private static NewInfoCache[] _newInfoCache = new NewInfoCache[(int)NewsMenuId.Max_e];

    // データキャッシュから新着情報データを読み込む
    public static bool LoadData(NewsMenuId type = NewsMenuId.News_e)
	{
		SaveData savedata;
		bool	ret = false;

		// The file for the requested category is loaded with a 4 MB limit (4 * 1024 * 1024 bytes).
		// If the load returns null, the call returns false and the slot is left as it was.
		savedata = DataCache.dataLoad(_newInfoCacheDataFile[(int)type], TargetDir.LibraryCaches_e, 4 * 1024 * 1024);
		if( savedata != null ){
			convertVersionNewInfoCache(savedata, (int)type);
			ret = true;
		}

		return ret;
	}
    public static bool LoadDataFileExists(NewsMenuId type = NewsMenuId.News_e)
    {
        FileManager cacheFileManager = Singleton<FileManager>.GetInstance();
        // The path is built as LibraryPath followed by the same file name that LoadData uses.
        string path = cacheFileManager.LibraryPath + _newInfoCacheDataFile[(int)type];
        return System.IO.File.Exists(path);
    }
	
	// データキャッシュに新着情報データを保存する
	private static bool saveNewInfoCacheData(int type = (int)NewsMenuId.News_e)
	{
                // The slot's fields are copied into a v0.16.16 object. The array fields are
                // references, so they are shared with the slot rather than duplicated. The slot
                // must be non-null before saving.
                NewInfoCache_v01616 data = new NewInfoCache_v01616 ();
                data._newsNum = _newInfoCache[type]._newsNum;
                data._newsIds = _newInfoCache[type]._newsIds;
                data._newsLog = _newInfoCache[type]._newsLog;
                data._newsId = _newInfoCache[type]._newsId;
                data._title = _newInfoCache[type]._title;
                data._message = _newInfoCache[type]._message;
                data._url = _newInfoCache[type]._url;
                data._order = _newInfoCache[type]._order;
                data._endDate = _newInfoCache[type]._endDate;
		
		bool ret = DataCache.dataSave(_newInfoCacheDataFile[type], _newInfoCacheDataVer, data, TargetDir.LibraryCaches_e);
		if(!ret){
			Debug.LogWarning("新着情報データキャッシュの読み込みに失敗しました。");
		}
		return ret;
	}

    public static NewInfoCache getNewInfoCache(int type)
    {
        // A type at or beyond the array length returns null instead of throwing.
        if (_newInfoCache == null || _newInfoCache.Length <= type) return null; 
        return _newInfoCache[type];
    }
    /// <summary>
    /// An out-of-range type is ignored. Otherwise the slot is replaced and written to disk at once.
    /// </summary>
    public static void setNewInfoCache(NewInfoCache data, int type)
    {
        if (_newInfoCache == null || _newInfoCache.Length <= type) return; 
        _newInfoCache[type] = data;
        saveNewInfoCacheData(type);
    }
    /// <summary>
    /// This is a shortcut to the News_e slot. Assigning it also saves that slot.
    /// </summary>
    public static NewInfoCache newInfoCache
    {
        get
        {
            if (_newInfoCache == null || _newInfoCache.Length <= 0) return null; 
            return _newInfoCache[(int)NewsMenuId.News_e];
        }

        set
        {
            if (_newInfoCache == null || _newInfoCache.Length <= 0) return; 
            _newInfoCache[(int)NewsMenuId.News_e] = value;
            saveNewInfoCacheData();
        }
    }

	// バージョン変換
	private static void convertVersionNewInfoCache(SaveData savedata, int type = (int)NewsMenuId.News_e)
	{
		object	ser_data = deserialize(savedata.data);
		// The slot is replaced before the data type is checked, so data in an unsupported layout
		// leaves a default cache: zero entries, empty strings and null arrays.
		_newInfoCache[type] = new NewInfoCache();
		// The old single-entry layout is expanded into one-element arrays. For example, _newsId 42
		// becomes _newsIds "42" and _newsId[0] "42", with an empty title and order 0. The message
		// also becomes _newsLog.
		if(ser_data is NewInfoCache_v010) {
			NewInfoCache_v010 seri_tmp = ser_data as NewInfoCache_v010;
			_newInfoCache[type]._newsNum = 1;
			_newInfoCache[type]._newsIds = string.Empty + seri_tmp._newsId;
			_newInfoCache[type]._newsLog = seri_tmp._message;
			_newInfoCache[type]._newsId = new string[_newInfoCache[type]._newsNum];
			_newInfoCache[type]._newsId[0] = string.Empty + seri_tmp._newsId;
			_newInfoCache[type]._title = new string[_newInfoCache[type]._newsNum];
			_newInfoCache[type]._title[0] = string.Empty;
			_newInfoCache[type]._message = new string[_newInfoCache[type]._newsNum];
			_newInfoCache[type]._message[0] = seri_tmp._message;
			_newInfoCache[type]._url = new string[_newInfoCache[type]._newsNum];
			_newInfoCache[type]._url[0] = seri_tmp._url;
			_newInfoCache[type]._order = new int[_newInfoCache[type]._newsNum];
			_newInfoCache[type]._order[0] = 0;
			_newInfoCache[type]._endDate = new ObneRix.DateTime[_newInfoCache[type]._newsNum];
			_newInfoCache[type]._endDate[0] = seri_tmp._endDate;
		}else if(ser_data is NewInfoCache_v01616) {
                NewInfoCache_v01616 seri_tmp = ser_data as NewInfoCache_v01616;
                _newInfoCache[type]._newsNum = seri_tmp._newsNum;
                _newInfoCache[type]._newsIds = seri_tmp._newsIds;
                _newInfoCache[type]._newsLog = seri_tmp._newsLog;
                _newInfoCache[type]._newsId = seri_tmp._newsId;
                _newInfoCache[type]._title = seri_tmp._title;
                _newInfoCache[type]._message = seri_tmp._message;
                _newInfoCache[type]._url = seri_tmp._url;
                _newInfoCache[type]._order = seri_tmp._order;
                _newInfoCache[type]._endDate = seri_tmp._endDate;
		}else{
            Debug.LogError("unsupport _newInfoCache[" + (NewsMenuId)type + "] version: {0}", ser_data);
		}
	}
	
	// ***********************************************************************
	//  内部クラス
	// ***********************************************************************

	// ローカルキャッシュデータ
	public sealed class NewInfoCache
	{
        /// <summary>
        /// The arrays run parallel, indexed by entry, and _newsNum gives the entry count. The
        /// default count is 0 and the default arrays are null.
        /// </summary>
        public int      _newsNum = 0;
        public string   _newsIds = string.Empty;
        public string   _newsLog = string.Empty;
        public string[] _newsId;
        public string[] _title;
        public string[] _message;
        public string[] _url;
        public int[] _order;
        public ObneRix.DateTime[] _endDate;
	};
}

// サーバーキャッシュデータ
namespace SystemMenuNewInfoDataCacheDefine
{
	// 新着情報
	[System.Serializable]
	public class NewInfoCache_v010	// v0.1.0
    {
        public ulong    _newsId                 = 0;
        public ObneRix.DateTime _endDate;
        public string   _message                = string.Empty;
        public string   _url                    = string.Empty;
	}
        // 新着情報
        [System.Serializable]
        public class NewInfoCache_v01616	// v0.16.16複数化
        {
            /// <summary>
            /// This mirrors NewInfoCache field for field, so saving and loading copy the values one
            /// to one.
            /// </summary>
            public int     _newsNum = 0;
            public string _newsIds = string.Empty;
            public string _newsLog = string.Empty;
            public string[]     _newsId;
            public string[]     _title;
            public string[]     _message;
            public string[]     _url;
            public int[] _order;
            public ObneRix.DateTime[] _endDate;
        }
}
