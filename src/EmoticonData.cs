/*
 * Caches emoticon message records keyed by uniqueId and also groups the same records into per-type
 * lists for lookup by Type. InitData is the only method that fills both structures, and it
 * replaces them each time it runs. InitData is reached from Apply with JSON, from load or waitload
 * reading a saved file, or by a direct call, which also saves the data. The async load needs
 * loadAsync before waitload because both use _stateObject. ToJson writes the dictionary back in
 * the Data shape, and BreakData rewrites entries in debug builds.
 */
using UnityEngine;
using System.Collections.Generic;
using ObneRix.DataStream.ServerData;
using LitJson;

public class EmoticonData : DataCache
{
    /// <summary>
    /// The values 0 to 2 are compared with Info.type and serve as the keys of _typeList.
    /// </summary>
    public enum Type
	{
        None_e = 0,
		Player_e,	// プレイヤー発言
        NPC_e,      // NPC発言
	};
    /// <summary>
    /// The values are implicit: None_e is 0, Normal_e 1, Giza_e 2 and Command_e 3.
    /// </summary>
    public enum FrameType
    {
        None_e = 0,
        Normal_e,   // 通常バルーン
        Giza_e,     // 逆バルーン
        Command_e,  // コマンドブロック
    }

    /// <summary>
    /// One message entry. The same object is held in _data and in its type list, so a change to one
    /// of its fields shows in both.
    /// </summary>
    [System.Serializable]
    public class Info
    {
        public uint uniqueId;
        public int type;            // _e_type_XXX
        public int order;           // 辞書順並び替えのインデックスとして必要（CSV順ではなく辞書順に並びたいため）
        public int frameType;       // _e_frame_XXX
        public string message;
        public uint size;
    }

    /// <summary>
    /// dataList is what InitData reads. In this class dataNum is only filled in by ToJson.
    /// </summary>
    [System.Serializable]
    public class Data : MasterDataBase
    {
        public int dataNum;
        public Info[] dataList;
        public Data() {}
        public Data(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}
    }

    public const string apiName = "GetEmoticonList";
    private const string _filename = "EmoticonList.dat";
    /// <summary>
    /// A stored file is accepted by load or waitload only if its version equals this value.
    /// </summary>
    private const string _dataVersion = "0.26.26";

    private static string _version = string.Empty;
    private static Dictionary<uint, Info> _data = new Dictionary<uint, Info>();
    /// <summary>
    /// Maps each Info.type value to that type's entries in dataList order. It is built only by
    /// InitData.
    /// </summary>
    private static Dictionary<int, List<Info>> _typeList = new Dictionary<int, List<Info>>();

    //==========================================================================
    // データバージョン取得. 
    //--------------------------------------------------------------------------
	public static string Version
    {
        get { return _version; }
    }

    //==========================================================================
    /**
    * 定数データを取得
    */
    //--------------------------------------------------------------------------
    public static Info GetEmoticon(uint uniqueId)
    {
        Info info = null;
        // Returns null for an unknown id, including before any data has been loaded.
        if (_data.ContainsKey(uniqueId) == true)
        {
            info = _data[uniqueId];
        }
        return info;
    }

    //==========================================================================
    /**
    * 定数データを取得
    */
    //--------------------------------------------------------------------------
    public static Info[] GetEmoticon(uint[] uniqueIds)
    {
        // The result has one slot per requested id, in order, with null where an id is unknown.
        // For example, ids {3, 8} with only 8 cached give {null, info8}.
        List<Info> list = new List<Info>();
        foreach (var emoticomId in uniqueIds)
        {
            list.Add(GetEmoticon(emoticomId));
        }
        return list.ToArray();
    }

    //==========================================================================
    /**
    * 定数データを全て取得
    */
    //--------------------------------------------------------------------------
    public static Info[] GetAllEmoticon()
    {
        Dictionary<uint, Info>.ValueCollection values = _data.Values;
        Info[] infos = new Info[values.Count];
        // The array holds the cached objects themselves, not copies.
        values.CopyTo(infos, 0);
        return infos;
    }

    //==========================================================================
    /**
    * 定数データのIDの配列を全て取得
    */
    //--------------------------------------------------------------------------
    public static uint[] GetEmoticonIds()
    {
        Dictionary<uint, Info>.KeyCollection keys = _data.Keys;
        uint[] ids = new uint[keys.Count];
        keys.CopyTo(ids, 0);
        return ids;
    }

    //==========================================================================
    // タイプで分割された定数データ.
    //--------------------------------------------------------------------------
    public static List<Info> GetEmoticonListOfType(Type type) {
        List<Info> list = null;
        // Returns null, not an empty list, when no entry has that type. Otherwise it returns the
        // cache's own list, so adding to or removing from that list changes the cache.
        if(!_typeList.TryGetValue((int)type, out list)) {
            return null;
        }
        return list;
    }

    //==========================================================================
    // データを初期化する。
    //--------------------------------------------------------------------------
    public static void InitData(Data data, bool bSave = true)
    {
        data = data.ConvertDeflate<Data>();
        _version = data.version;
        _data.Clear();
        // Both maps are cleared so that neither keeps entries from an earlier load.
        _typeList.Clear();

        foreach(Info info in data.dataList) {
            // A repeated uniqueId is logged and left out of both maps. For example, ids 5 (type
            // 1), 7 (type 2), 5 again and 9 (type 1) give _typeList entries 1 → [5, 9] and 2 →
            // [7].
            if(_data.ContainsKey(info.uniqueId)) {
                Debug.LogError("EmoticonData: uniqueId " + info.uniqueId + " is already");
            } else {
                _data.Add(info.uniqueId, info);
                
                // タイプで分割したデータリスト.
                List<Info> typeList;
                // A type's list is created when its first entry arrives, so only types that
                // actually occur get a key.
                if(!_typeList.TryGetValue(info.type, out typeList)) {
                    typeList = new List<Info>();
                    _typeList.Add(info.type, typeList);
                }
                typeList.Add(info);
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
        if(saveData    == null)					{ return false; }
        Data   data    = null;
        // bDataOk stays false, so the file that was just read is not saved again.
        bool   bDataOk = false;
        
        // A file saved under a different _dataVersion leaves data null, and the method returns
        // false.
        if(saveData.version.Equals(_dataVersion)) {
            data = deserialize(saveData.data) as Data;
        }
        
        if(data        == null) { return false; }
        InitData(data, bDataOk);
        return true;
    }
    
    /// <summary>
    /// Shared by loadAsync and waitload, so the two are used as a pair in that order.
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
        // Does nothing unless checkList is non-empty and this is a debug build.
        if (checkList == null || checkList.Count <= 0 || _data == null)
        {
            return;
        }
        if (Debug.isDebugBuild == false)
        {
            return;
        }

        // The array holds the cached objects, so the edits below change them in place.
        EmoticonData.Info[] infos = GetAllEmoticon();
        if(infos == null) {
            return;
        }

        bool flag = false;
        System.Random random = new System.Random();

        int len = infos.Length;
        for(int i = 0;i < len; ++i)
        {
            // The avator_id key rewrites uniqueId to len + i, giving 3, 4 and 5 for three entries.
            // The gender_type key sets type to a random value from 4 to 99.
            if(checkList.TryGetValue("avator_id", out flag)) {
                if(flag) {
                    infos[i].uniqueId = (uint)(len + i);
                }
            }
            if(checkList.TryGetValue("gender_type", out flag)) {
                if(flag) {
                    infos[i].type = random.Next(4, 100);
                }
            }
        }

        // _data is rebuilt under the new ids, and an id that is already present is skipped.
        _data.Clear();
        foreach(Info info in infos)
        {
            if(_data.ContainsKey(info.uniqueId) == false) {
                _data.Add(info.uniqueId, info);
            }
        }
    }

    //==========================================================================
    // 再構築
    //--------------------------------------------------------------------------
    public static void Apply(string json)
    {
        // Apply does not save. A null result or a null dataList leaves both maps as they are.
        EmoticonData.Data data = LitJson.JsonMapper.ToObject<EmoticonData.Data>(json);
        if (data != null && data.dataList != null)
        {
            InitData(data, false);
        }
    }

    //==========================================================================
    // json化
    //--------------------------------------------------------------------------
    public static string ToJson()
    {
        // An empty cache yields an empty string.
        if (_data == null || _data.Count <= 0) {
            return string.Empty;
        }

        EmoticonData.Data tmp_data = new EmoticonData.Data();
        int num = _data.Count;
        // Only the flat list is written, because InitData rebuilds the per-type grouping from each
        // entry's type.
        tmp_data.dataNum = num;
        tmp_data.dataList = new EmoticonData.Info[num];

        var tmp_list = _data.Values;
        tmp_list.CopyTo(tmp_data.dataList, 0);

        return LitJson.JsonMapper.ToJson(tmp_data);
    }

    //==========================================================================
    /**
    * 数取得
    */
    //--------------------------------------------------------------------------
    public static int GetEmoticonIDCount()
    {
        return _data.Count;
    }
}
