/*
 * Keeps an in-memory cache of evolution material view entries. InitData fills it from server or
 * file data, indexing each entry by uniqueId and, separately, by type and then order, and it can
 * write the data to a cache file. load reads that file synchronously. loadAsync and waitload do
 * the same read in two steps that share _stateObject. The lookups return copied arrays. BreakData,
 * Apply and ToJson let debug tooling alter, replace or export the cached entries.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;
using ObneRix;
using ObneRix.DataStream.ServerData;

/// <summary>
/// EvolutionMaterialViewData
/// </summary>
public class EvolutionMaterialViewData : DataCache
{
    public const string apiName = "GetEvolutionMaterialViewList";
    private const string _filename = "EvolutionMaterialViewList.dat";
    private const string _dataVersion = "0.11.11";
    private static string _version = String.Empty;
    /// <summary>
    /// Keyed by uniqueId; when ids repeat, only the first entry is kept.
    /// </summary>
    private static Dictionary<Int32, Info> _data = new Dictionary<Int32, Info>();
    /// <summary>
    /// Groups entries by their type value; the inner SortedDictionary is keyed by order, so each
    /// group's values enumerate in ascending order.
    /// </summary>
    private static Dictionary<Type, SortedDictionary<Int32, Info>> _dictWithType = new Dictionary<Type, SortedDictionary<Int32, Info>>();

    [Serializable]
    public class Info
    {
        public Int32 uniqueId;			// 一意のid
        public Int32 type;				// ビューの種別識別子
        public Int32 order;				// 表示の順番
        public Int32 monsterId;			// モンスターID
    };

    [Serializable]
    public class Data : MasterDataBase
    {
        public Data() { }
        public Data(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}
        public Int32 viewNum;			// 取得件数
        public Info[] viewList;			// ビュー情報
    };

    public enum Type  // ビューの種別識別子
    {
        Normal_e = 1,	// 通常進化
        Special_e = 2,	// 特別進化
    };

    /// <summary>
    /// Shared between loadAsync and waitload, so only one asynchronous load can be tracked at a
    /// time.
    /// </summary>
    static DataCache.AsyncState _stateObject = new DataCache.AsyncState();

    #region requestGetEvolutionMaterialViewList

    /// <summary>
    /// EvolutionMaterialViewList取得
    /// </summary>
    /// <returns></returns>
    public static Info[] GetAllEvolutionMaterialViewData()
    {
        // Copying to a new array keeps callers from changing the dictionary, but the order follows
        // Dictionary enumeration rather than the order field.
        var allValues = _data.Values;
        var result = new Info[allValues.Count];
        allValues.CopyTo(result, 0);
        return result;
    }

    /// <summary>
    /// 指定された識別子に該当するEvolutionMaterialView配列を取得します
    /// </summary>
    /// <param name="type">指定する識別子</param>
    /// <returns>EvolutionMaterialView配列</returns>
    public static Info[] GetEvolutionMaterialViewList(Type type)
    {
        SortedDictionary<Int32, Info> temp = null;
        // A type that has no entries, or a cache that has not been loaded, gives an empty array
        // instead of null.
        if (_dictWithType.TryGetValue(type, out temp) == false)
        {
            return new Info[]{};
        }
        // Values come out in ascending order of the order field.
        var allValues = temp.Values;
        var result = new Info[allValues.Count];
        allValues.CopyTo(result, 0);
        return result;
    }

    /// <summary>
    /// データを更新する
    /// </summary>
    public static void InitData(EvolutionMaterialViewData.Data data, Boolean bSave = true)
    {
        // The parameter is replaced with the decompressed copy before any field is read.
        data = data.ConvertDeflate<EvolutionMaterialViewData.Data>();
        _version = data.version;
        SortedDictionary<Int32, Info> dataList = null;

        // Clearing both indexes first means each call replaces the cache instead of merging into
        // it.
        _data.Clear();
        _dictWithType.Clear();

        foreach (var view in data.viewList)
        {
            // A duplicate id is logged and left out of _data, but the same entry is still added to
            // its type group below.
            if (_data.ContainsKey(view.uniqueId) == true)
            {
                Debug.LogError("EvolutionMaterialViewData: uniqueId " + view.uniqueId + " is already");
            }
            else
            {
                _data.Add(view.uniqueId, view);
            }

            // The cast does not check that the value is a declared member, so an unknown type
            // number forms its own group.
            var key = (Type)view.type;
            if (_dictWithType.TryGetValue(key, out dataList) == false)
            {
                dataList = new SortedDictionary<Int32, Info>();
                _dictWithType.Add(key, dataList);
            }
            // SortedDictionary.Add throws ArgumentException when two entries of one type share an
            // order, which stops the rebuild with both indexes only partly filled.
            dataList.Add(view.order, view);
        }

        // 保存
        if (bSave == true)
        {
            // The load paths pass false because their data was just read from this file.
            dataSave(_filename, _dataVersion, data, DataCache.TargetDir.LibraryCaches_e, false);
        }
    }

    public static bool load()
    {
        var dataList = dataLoad(_filename, DataCache.TargetDir.LibraryCaches_e, 4194304);
        if (dataList == null) return false;
        EvolutionMaterialViewData.Data data = null;
        Boolean bSafeMode = false;
        // A file written under a different _dataVersion leaves data null, so it is reported the
        // same way as a missing file.
        if (dataList.version.Equals(EvolutionMaterialViewData._dataVersion))
        {
            data = deserialize(dataList.data) as EvolutionMaterialViewData.Data;
        }
        if (data == null) return false;

        // データを更新
        EvolutionMaterialViewData.InitData(data, bSafeMode);
        return true;
    }

    public static bool loadAsync()
    {
        return dataLoadAsync(_filename, DataCache.TargetDir.LibraryCaches_e, _stateObject);
    }

    /// <summary>
    /// Returns 0 while the read is pending, -1 when the file is missing, has another version or
    /// fails to deserialize, and 1 once the data is applied; it only has a result after loadAsync
    /// has started a read.
    /// </summary>
    public static int waitload()
    {
        if (waitLoadAsync(_stateObject) == false) return 0;
        var dataList = dataLoadAsyncEnd(_stateObject);
        if (dataList == null) return -1;
        EvolutionMaterialViewData.Data data = null;
        Boolean bSafeMode = false;
        if (dataList.version.Equals(EvolutionMaterialViewData._dataVersion))
        {
            data = deserialize(dataList.data) as EvolutionMaterialViewData.Data;
        }
        if (data == null) return -1;

        // データを更新
        EvolutionMaterialViewData.InitData(data, bSafeMode);
        return 1;
    }

    #endregion

    #region application
    /// <summary>
    /// ゲーム内改竄用データを作成
    /// 整合性は考慮せず、パラメータ単独でランダマイズする
    /// </summary>
    public static void BreakData(Dictionary<String, Boolean> checkList)
    {
        // Runs only in debug builds and only when at least one check is listed.
        if (checkList == null || checkList.Count <= 0 || _data == null || Debug.isDebugBuild == false) return;
        var dataArray = GetAllEvolutionMaterialViewData();
        if (dataArray == null) return;

        var isExist = false;
        var rand = new System.Random();
        foreach (var eel in dataArray)
        {
            // Info does not override Equals, so IndexOf matches this exact object and gives its
            // position.
            var selfIndex = Array.IndexOf(dataArray, eel);
            if (checkList.TryGetValue("unique_id", out isExist) == true && isExist == true)
            {
                // With 3 entries the new ids are 3, 4 and 5, so they are distinct from each other.
                eel.uniqueId = dataArray.Length + selfIndex;
            }
            if (checkList.TryGetValue("type", out isExist) == true && isExist == true)
            {
                eel.type = rand.Next(0, 100);
            }
            if (checkList.TryGetValue("order", out isExist) == true && isExist == true)
            {
                eel.order = rand.Next(0, 100);
            }
            if (checkList.TryGetValue("monster_id", out isExist) == true && isExist == true)
            {
                eel.monsterId = rand.Next(0, 10000);
            }
        }

        // Only _data is rebuilt; _dictWithType keeps its old type and order keys but holds the
        // same objects, so the changed fields show through it.
        _data.Clear();
        foreach (var eel in dataArray)
        {
            if (_data.ContainsKey(eel.uniqueId) == false)
            {
                _data.Add(eel.uniqueId, eel);
            }
        }
    }

    /// <summary>
    /// ゲーム内改竄用データを反映
    /// </summary>
    public static void Apply(String json)
    {
        // The JSON replaces the whole cache through InitData without saving it; input that has no
        // viewList is ignored.
        var data = JsonMapper.ToObject<EvolutionMaterialViewData.Data>(json);
        if (data != null && data.viewList != null)
        {
            InitData(data, false);
        }
    }

    /// <summary>
    /// ゲーム内改竄用データを出力
    /// </summary>
    public static String ToJson()
    {
        if (_data == null || _data.Count <= 0) return String.Empty;

        var data = new EvolutionMaterialViewData.Data();
        // viewNum matches the number of distinct ids held, not the number of entries originally
        // received.
        var cnt = _data.Count;
        data.viewNum = cnt;
        data.viewList = new Info[cnt];
        var allValues = _data.Values;
        allValues.CopyTo(data.viewList, 0);
        return JsonMapper.ToJson(data);
    }
    #endregion application

    #region メソッド
    /// <summary>
    /// ゲット総数を返します
    /// </summary>
    /// <returns></returns>
    public static Int32 GetEvolutionMaterialViewDataCount()
    {
        return _data.Count;
    }
    #endregion メソッド
    #region アクセサ
    public static String Version
    {
        get { return _version; }
    }
    #endregion
}
