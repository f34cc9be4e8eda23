/*
 * Caches avatar master records in a static dictionary keyed by avatarId and answers lookups from
 * it. InitData fills the cache and replaces it completely each time it runs. InitData is reached
 * from Apply with JSON, from load or waitload reading a saved file, or by a direct call, which
 * also saves the data. The async load needs loadAsync before waitload, since both use
 * _stateObject. ToJson writes the cache back out in the Data shape that Apply reads, and BreakData
 * alters entries in debug builds only.
 */
using UnityEngine;
using System.Collections.Generic;
using ObneRix.DataStream.ServerData;
using LitJson;

public class AvatarData : DataCache
{
    /// <summary>
    /// One avatar record. The same objects sit in _data and in the arrays the getters return, so
    /// changing a field on a returned Info changes the cached entry.
    /// </summary>
    [System.Serializable]
	public class Info
    {
		public int avatarId;
		public int genderType;						//0が男子アバター、1が女子アバター、2がNPCアバター
		public int exFlag;
	}
	
	/// <summary>
	/// avatarList is what InitData reads. In this class avatarNum is only filled in by ToJson. The
	/// SerializationInfo constructor hands its arguments to the MasterDataBase constructor of the
	/// same shape.
	/// </summary>
	[System.Serializable]
	public class Data : MasterDataBase
    {
		public int avatarNum;
		public Info[] avatarList;
		public Data() {}
		public Data(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}
	}

    /// <summary>
    /// Male_e, Female_e and NPC_e are 0, 1 and 2, which line up with the genderType codes on Info.
    /// Max_e is 3, the count of the entries above it.
    /// </summary>
    public enum Gender
    {
        Male_e,
        Female_e,
        NPC_e,

        Max_e,
    };


    public const string apiName = "GetAvatarList";

    private const string _filename = "AvatarList.dat";
    /// <summary>
    /// A stored file is accepted by load or waitload only if its version equals this value, so
    /// changing it causes earlier saved files to be ignored.
    /// </summary>
    private const string _dataVersion = "0.15.15";

    /// <summary>
    /// Holds the version carried by the last data given to InitData, which is separate from
    /// _dataVersion.
    /// </summary>
    private static string _version = string.Empty;
    private static Dictionary<int, Info> _data = new Dictionary<int, Info>();

    /// <summary>
    /// loadAsync passes this to dataLoadAsync and waitload reads it back, so the two are used as a
    /// pair in that order.
    /// </summary>
    private static AsyncState _stateObject = new AsyncState();

    //==========================================================================
    /**
     * 定数データを取得
     */
    //--------------------------------------------------------------------------
    public static Info GetAvatar(int avatarId)
    {
        Info info = null;
        // Returns null for an id that is not cached, including before any data has been loaded.
        if (_data.ContainsKey(avatarId))
        {
            info = _data[avatarId];
        }
        return info;
    }

    //==========================================================================
    /**
     * 定数データを取得
     */
    //--------------------------------------------------------------------------
    public static Info[] GetAvatar(int[] avatarIds)
    {
        // The result has one slot per requested id, in the same order, with null where an id is
        // unknown. For example, ids {10, 99} with only 10 cached give {info10, null}.
        List<Info> list = new List<Info>();
        foreach (var avatarId in avatarIds)
        {
            list.Add(GetAvatar(avatarId));
        }
        return list.ToArray();
    }

    //==========================================================================
    /**
     * 定数データを全て取得
     */
    //--------------------------------------------------------------------------
    public static Info[] GetAllAvatar()
    {
        Dictionary<int, Info>.ValueCollection values = _data.Values;
        Info[] infos = new Info[values.Count];
        // The array holds the cached Info objects themselves, not copies.
        values.CopyTo(infos, 0);
        return infos;
    }

    //==========================================================================
    /**
     * 定数データのアバターIDの配列を全て取得
     */
    //--------------------------------------------------------------------------
    public static int[] GetAvatarIds()
    {
        Dictionary<int, Info>.KeyCollection keys = _data.Keys;
        int[] ids = new int[keys.Count];
        keys.CopyTo(ids, 0);
        return ids;
    }
    
    //==========================================================================
    // データを初期化する。
    //--------------------------------------------------------------------------
    public static void InitData(Data data, bool bSave = true)
    {
        // The converted object replaces the argument, so the version, the entries and the saved
        // file all come from the ConvertDeflate result.
        data = data.ConvertDeflate<Data>();
        _version = data.version;
        // The cache is cleared before it is refilled, so new data replaces the old rather than
        // merging with it. An empty avatarList leaves the cache empty.
        _data.Clear();

        foreach (Info info in data.avatarList)
        {
            // When an avatarId repeats, the first entry is kept and the later ones are only
            // logged.
            if (_data.ContainsKey(info.avatarId))
            {
                Debug.LogError("AvatarData: avatarId " + info.avatarId + " is already");
            }
            else
            {
                _data.Add(info.avatarId, info);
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
        if(saveData    == null) 				{ return false; }
        Data   data    = null;
        // bDataOk stays false, so data just read from the file is not written back by InitData.
        bool   bDataOk = false;
        
        // A file saved under a different _dataVersion leaves data null, and the method returns
        // false.
        if(saveData.version.Equals(_dataVersion)) {
            data = deserialize(saveData.data) as Data;
        }
        
        if(data == null) { return false; }
        InitData(data, bDataOk);
        return true;
    }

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
        // Does nothing unless checkList is non-empty and this is a debug build.
        if (checkList == null || checkList.Count <= 0 || _data == null)
        {
            return;
        }
        if (Debug.isDebugBuild == false)
        {
            return;
        }
        
        // GetAllAvatar returns the cached objects, so the edits below change the entries in place.
        Info[] infos = GetAllAvatar();
        if(infos == null) {
            return;
        }

		bool flag = false;
		System.Random random = new System.Random();

		int len = infos.Length;
        for (int i=0; i<len; ++i)
        {
            if(checkList.TryGetValue("avator_id", out flag)) {
                if(flag) {
                    // Each id becomes len + i, so three entries get 3, 4 and 5, which are all
                    // distinct.
                    infos[i].avatarId = len + i;
                }
            }
			if(checkList.TryGetValue("gender_type", out flag)) {
				if(flag) {
					// random.Next(4, 100) yields a value from 4 to 99, outside the 0 to 2 codes of
					// Gender.
					infos[i].genderType = random.Next(4, 100);
                }
            }
        }

        // The dictionary is rebuilt so its keys match the rewritten ids. An id that is already
        // present is skipped.
        _data.Clear();
        foreach (Info info in infos)
        {
            if (_data.ContainsKey(info.avatarId) == false)
            {
                _data.Add(info.avatarId, info);
            }
        }
    }

    //==========================================================================
    // 再構築
    //--------------------------------------------------------------------------
    public static void Apply(string json)
    {
        // Apply does not save. An input that parses to null, or whose avatarList is null, leaves
        // the cache untouched.
        Data data = LitJson.JsonMapper.ToObject<Data>(json);
        if (data != null && data.avatarList != null)
        {
            InitData(data, false);
        }
	}
    
    //==========================================================================
    // json化
    //--------------------------------------------------------------------------
	public static string ToJson()
    {
		// An empty cache yields an empty string rather than JSON with an empty list.
		if(_data == null || _data.Count <= 0) {
			return string.Empty;
		}
		
		Data tmp_data = new Data();
		int num = _data.Count;
		tmp_data.avatarNum  = num;
		tmp_data.avatarList = new Info[num];
        
		var tmp_list = _data.Values;
		tmp_list.CopyTo(tmp_data.avatarList, 0);
		
		return LitJson.JsonMapper.ToJson(tmp_data);
    }
	
    //==========================================================================
    // バージョン取得.
    //--------------------------------------------------------------------------
    public static string Version
    {
        get { return _version; }
    }
    
    //==========================================================================
    /**
     * アバターの数を取得する
     */
    //--------------------------------------------------------------------------
	public static int GetAvatarIDCount()
	{
		return _data.Count;
	}
}
