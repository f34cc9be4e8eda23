/*
 * Holds experience-per-level tables in a static two-level dictionary, keyed first by
 * monsterLevelUpInfoId and then by level, so different monsters can follow different curves.
 * InitData fills it from server data, from the cache file or from edited JSON, maps IDs below 1 to
 * 1 and can save the data with a format tag. load and the loadAsync/waitload pair accept the file
 * only when that tag matches. GetInfo falls back to table 1 and then to a row with zero
 * experience, so it never returns null.
 */
using System.Collections.Generic;
using LitJson;
using ObneRix;
using System.Runtime.Serialization;

/// <summary>
/// モンスターレベル情報マスタ.
/// </summary>
public class MonsterLevelUpInfo : DataCache
{
    public const string apiName = "GetMonsterLevelUpExpList";
    private const string _filename = "MonsterLvUpExpList.dat";
    /// <summary>
    /// dataSave stores this tag with the file; when a loaded file's tag differs, load and waitload
    /// reject it.
    /// </summary>
    private const string _dataVersion = "0.6.3";     // 追加のカラム構成を変更した時は、この値を変更する必要がある

    /// <summary>
    /// Returned by Version until InitData replaces it with data.version.
    /// </summary>
    private static string _version = "0000-00-00 00:00:00";
    /// <summary>
    /// The outer key is a table ID of 1 or more and the inner key is the level; each Info object is
    /// stored in exactly one table.
    /// </summary>
    private static Dictionary<int, Dictionary<int, Info>> _table = new Dictionary<int, Dictionary<int, Info>>();
    private static AsyncState _stateObject = new AsyncState();    // 非同期ロード管理

    public static string Version
    {
        get { return _version; }
    }

    /// <summary>
    /// テーブルから取得
    /// </summary>
    /// <param name="level"></param>
    /// <returns></returns>
    public static Info GetInfo(int level, int monsterLevelUpInfoId = 1)
    {
        // GetInfo(5, 7) with no table 7 reads level 5 from table 1.
        Dictionary<int, Info> table = null;
        Info ret = null;

        if (_table.ContainsKey(monsterLevelUpInfoId) == true)
        {
            table = _table[monsterLevelUpInfoId];
        }
        // 指定idが無い場合は１を取得する。
        else if (_table.ContainsKey(1) == true)
        {
            table = _table[1];
        }

        if (table != null && table.ContainsKey(level) == true)
        {
            ret = table[level];
        }

        // When neither table has the level, a new Info(level, 0, 0) is returned. It is not stored
        // and its monsterLevelUpInfoId is 0.
        if (ret == null)
        {
            // 見つからなかったら安全値を返す
            ret = new Info(level, 0, 0);
        }

        return ret;
    }

    /// <summary>
    /// 全リストを取得
    /// </summary>
    /// <returns></returns>
    public static Info[] GetInfoList()
    {
        // Returns the cached objects themselves, not copies, grouped table by table, so changing
        // them changes the cache; BreakData relies on this.
        List<Info> list = new List<Info>();
        foreach (Dictionary<int, Info> dic in _table.Values)
        {
            foreach (Info info in dic.Values)
            {
                list.Add(info);
            }
        }
        return list.ToArray();
    }

    public static void InitData(Data data, bool bSave = true)
    {
        // When ConvertDeflate yields null the method returns and the existing tables stay in
        // place.
        data = data.ConvertDeflate<Data>();
        if (data == null)
        {
            return;
        }

        _version = data.version;
        _table.Clear();
        foreach (Info info in data.monsterLevelUpInfoList)
        {
            // 1未満は1として扱う
            int tableIndex = info.monsterLevelUpInfoId;
            // The normalized ID is written back into the Info, so a row that came in with -3 is
            // filed under 1 and ToJson exports it as 1.
            if (tableIndex < 1)
            {
                tableIndex = 1;
            }
            info.monsterLevelUpInfoId = tableIndex;

            Dictionary<int, Info> table = null;
            if (_table.ContainsKey(info.monsterLevelUpInfoId) == true)
            {
                table = _table[info.monsterLevelUpInfoId];
            }
            else
            {
                table = new Dictionary<int, Info>();
                _table.Add(info.monsterLevelUpInfoId, table);
            }

            // A second row with the same level in the same table is dropped without a log.
            if (!table.ContainsKey(info.level))
            {
                table.Add(info.level, info);
            }
        }

        // load, waitload and Apply pass false so that data just read is not saved again.
        if (bSave)
        {
            dataSave(_filename, _dataVersion, data, TargetDir.LibraryCaches_e);
        }
    }

    /// <summary>
    /// データ読み込み
    /// 
    /// </summary>
    /// <returns>
    /// </returns>
    public static bool load()
    {
        SaveData saveData;
        Data data = null;

        saveData = dataLoad(_filename, TargetDir.LibraryCaches_e);
        if (saveData == null)
        {
            return false;
        }

        bool ignoreCheck = false;
        // もし、デバイスのバージョンが詳細バージョンが
        // 更新されていれば、ローディングの処理を飛ばす。
        if (saveData.version.Equals(_dataVersion))
        {
            // Deserializes only on an exact tag match; otherwise the method returns false and the
            // tables stay unchanged.
            data = DataCache.deserialize(saveData.data) as Data;
        }
        if (data == null)
        {
            return false;
        }

        InitData(data, ignoreCheck);

        return true;
    }

    /// <summary>
    /// 非同期ロード開始
    /// </summary>
    /// <returns></returns>
    public static bool loadAsync()
    {
        return dataLoadAsync(_filename, TargetDir.LibraryCaches_e, _stateObject);
    }

    /// <summary>
    /// 非同期データ読み込み完了待ち
    /// </summary>
    /// <returns></returns>
    public static int waitload()
    {
        // Returns 0 while waitLoadAsync reports false, -1 on a missing file, a tag mismatch or a
        // failed deserialization, and 1 after InitData has run.
        SaveData saveData;
        Data data = null;

        if (waitLoadAsync(_stateObject) == false)
        {
            return 0;
        }

        saveData = dataLoadAsyncEnd(_stateObject);
        if (saveData == null)
        {
            return -1;
        }

        bool ignoreCheck = false;
        // もし、デバイスのバージョンが詳細バージョンが
        // 更新されていれば、ローディングの処理を飛ばす。
        if (saveData.version.Equals(_dataVersion))
        {
            data = DataCache.deserialize(saveData.data) as Data;
        }
        if (data == null)
        {
            return -1;
        }

        InitData(data, ignoreCheck);

        return 1;
    }

    /// <summary>
    /// データを破損させる（デバッグビルドのみ）
    /// </summary>
    /// <param name="checkList"></param>
    public static void BreakData(Dictionary<string, bool> checkList)
    {
        // Works only in debug builds with a non-empty checkList.
        if (checkList == null || checkList.Count <= 0 || UnityEngine.Debug.isDebugBuild == false)
        {
            return;
        }

        System.Random rnd = new System.Random();
        Info[] infoList = GetInfoList();
        Info target = null;
        int max = infoList.Length;
        bool brk = false;

        for(int i=0 ; i<max ; i++)
        {
            target = infoList[i];
            // Each key that maps to true randomizes that field in place on the cached objects.
            if (checkList.TryGetValue("level", out brk)) { if (brk) target.level = rnd.Next(-10000,10000); }
            if (checkList.TryGetValue("exp", out brk)) { if (brk) target.exp = rnd.Next(-10000,10000); }
            if (checkList.TryGetValue("total", out brk)) { if (brk) target.total = rnd.Next(-10000,10000); }
            if (checkList.TryGetValue("monsterLevelUpInfoId", out brk)) { if (brk) target.monsterLevelUpInfoId = rnd.Next(-10000,10000); }
        }
        // Rebuilds the tables with the same ID normalization as InitData; random levels that
        // collide drop rows, so entries can disappear.
        _table.Clear();

        Dictionary<int, Info> table;
        foreach (Info info in infoList)
        {
            // 1未満は1として扱う
            int tableIndex = info.monsterLevelUpInfoId;
            if (1 > tableIndex)
            {
                tableIndex = 1;
            }
            info.monsterLevelUpInfoId = tableIndex;
            
            if (_table.ContainsKey(info.monsterLevelUpInfoId) == true)
            {
                table = _table[info.monsterLevelUpInfoId];
            }
            else
            {
                table = new Dictionary<int, Info>();
                _table.Add(info.monsterLevelUpInfoId, table);
            }

            if (!table.ContainsKey(info.level))
            {
                table.Add(info.level, info);
            }
        }
    }

    /// <summary>
    /// 編集されたjsonを反映させる
    /// </summary>
    /// <param name="json"></param>
    public static void Apply(string json)
    {
        Data data = JsonMapper.ToObject<Data>(json);
        // When parsing fails to give a list, nothing changes; otherwise the tables are replaced
        // without saving.
        if (data != null && data.monsterLevelUpInfoList != null)
        {
            InitData(data, false);
        }
    }

    public static string ToJson()
    {
        if (_table == null)
        {
            return string.Empty;
        }

        Data json = new Data();
        // The count is taken from the collected array, so empty tables produce an empty list in
        // the JSON.
        json.monsterLevelUpInfoList = GetInfoList();
        json.monsterLevelUpInfoNum = json.monsterLevelUpInfoList.Length;

        return JsonMapper.ToJson(json);
    }

    [System.Serializable]
    public class Info
    {
        public int level = 0;    // レベル
        public int exp = 0;      // 次レベルまでの経験値
        public int total = 0;    // 総経験値
        public int monsterLevelUpInfoId = 0;    // モンスターレベル情報マスタID

        [System.NonSerialized]
        private int rate = 0;
        [System.NonSerialized]
        private int monster_level_up_info_id = 0;

        public Info()
        {
        }

        /// <summary>
        /// Leaves monsterLevelUpInfoId at 0; GetInfo uses this constructor for its fallback row.
        /// </summary>
        public Info(int l, int e, int t)
        {
            level = l;
            exp = e;
            total = t;
        }
    }

    /// <summary>
    /// Envelope whose MasterDataBase part carries the version that InitData copies into _version.
    /// </summary>
    [System.Serializable]
    public class Data : global::ObneRix.DataStream.ServerData.MasterDataBase
    {
        public int monsterLevelUpInfoNum = 0;
        public Info[] monsterLevelUpInfoList = null;

        public Data()
        { }

        public Data(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
