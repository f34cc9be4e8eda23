/*
 * Holds the monster master table in a static dictionary keyed by monster ID. InitData fills it
 * from server data, from the cache file or from edited JSON, and lookups hand out shallow copies
 * of its entries. InitData replaces the whole cache, builds each entry's passive skill list and
 * can write the data to the cache file together with a format tag. load and the loadAsync/waitload
 * pair read that file back and accept it only when the tag matches. The nested Info type holds one
 * monster's row plus its stat, price, ticket and flag calculations, and List is the serializable
 * envelope used for transport and storage.
 */
using System.Collections.Generic;
using LitJson;
using ObneRix;
using UnityEngine;
using System.Runtime.Serialization;

/// <summary>
/// モンスターデータ.
/// </summary>
public class MonsterData : DataCache
{
    /// <summary>
    /// Bits tested against Info.shapeType by isShapeType_QuestMapOutline and
    /// isShapeType_QuestMapShadow; a shapeType of 3 sets both.
    /// </summary>
    public const uint SHAPE_TYPE_BIT_QUEST_MAP_OUT_LINE = 0x01;     // クエスト時のマップ上で、表示上、枠線がつく
    public const uint SHAPE_TYPE_BIT_QUEST_MAP_SHADOW   = 0x02;     // クエスト時のマップ上で、表示上、影がつく

    /// <summary>
    /// Each flag for Info.specialParam takes its own bit, so several can be combined in one value;
    /// the Info helpers test them with a bitwise AND.
    /// </summary>
    public const uint SPECIAL_PARAM_BIT_LEVEL_UP                = (0x01 << 0);    // レベルが上げられる
    public const uint SPECIAL_PARAM_BIT_SKILL_UP                = (0x01 << 1);   // スキルレベルが上げられる
    public const uint SPECIAL_PARAM_BIT_EVOLUTION               = (0x01 << 2);   // 進化できる
    public const uint SPECIAL_PARAM_BIT_GACHA_LIMITED           = (0x01 << 3);   // ガチャ限定で入手できる
    public const uint SPECIAL_PARAM_BIT_ALWAYS_SKILL_UP         = (0x01 << 4);   // 常にスキルレベルが上がっている（種族値が上がっている）
    public const uint SPECIAL_PARAM_BIT_DEFAULT_FAVORITE        = (0x01 << 5);   // お気に入りフラグのデフォルトがtrueになる
    public const uint SPECIAL_PARAM_BIT_EQUIPMENT               = (0x01 << 6);   // 装備品専用
    public const uint SPECIAL_PARAM_BIT_EQUIPMENT_BOTH          = (0x01 << 7);   // 装備品もしくは装備込みの主パーティ専用
    public const uint SPECIAL_PARAM_BIT_EQUIPMENT_NO_EFFECT     = (0x01 << 8);   // 装備品として装備した場合、装備効果発動無しを示す
    public const uint SPECIAL_PARAM_BIT_COMBINE_ALL_AROUSAL     = (0x01 << 9);   // 覚醒数を全て合算する（プレイアブルモンスターのみ）
    public const uint SPECIAL_PARAM_BIT_ONLY_RAID               = (0x01 << 10);   // レイド限定で入手できる

	/// <summary>
	/// Combines bits 6 and 7 (0xC0), so SpecialParam_IsEquipmentOnly can tell EQUIPMENT alone apart
	/// from EQUIPMENT together with EQUIPMENT_BOTH.
	/// </summary>
	public const uint SPECIAL_PARAM_BIT_EQUIPMENT_MASK          = (SPECIAL_PARAM_BIT_EQUIPMENT | SPECIAL_PARAM_BIT_EQUIPMENT_BOTH);    // 装備品関連のマスク時に使用する

    // 売却チケット単価
    public const float SELL_TICKET_PRICE6 = 1;
    /// <summary>
    /// No suffix, G and R give the plain, gacha-limited and raid-limited price for each rarity;
    /// calcPriceTicket checks R first, then G, then the plain price.
    /// </summary>
    public const float SELL_TICKET_PRICE6G = 2;
	public const float SELL_TICKET_PRICE6R = 2;
    public const float SELL_TICKET_PRICE7 = 3;
    public const float SELL_TICKET_PRICE7G = 5;
    public const float SELL_TICKET_PRICE7R = 6;
    public const float SELL_TICKET_PRICE8 = 8;
    public const float SELL_TICKET_PRICE8G = 15;
    public const float SELL_TICKET_PRICE8R = 20;
    public const float SELL_TICKET_PRICE9 = 20;
    public const float SELL_TICKET_PRICE9G = 40;
	public const float SELL_TICKET_PRICE9R = 60;
    public const float SELL_TICKET_PRICE10 = 80;
    public const float SELL_TICKET_PRICE10G = 120;
	public const float SELL_TICKET_PRICE10R = 160;
	public const float SELL_TICKET_PRICE11 = 280;
    public const float SELL_TICKET_PRICE11G = 310;
	public const float SELL_TICKET_PRICE11R = 340;

    // 売却チケットレア度ごとの上限
    public const float SELL_TICKET_PRICE6MAX = 1;
    public const float SELL_TICKET_PRICE6GMAX = 2;
    public const float SELL_TICKET_PRICE7MAX = 3;
    public const float SELL_TICKET_PRICE7GMAX = 6;
    public const float SELL_TICKET_PRICE8MAX = 10;
    public const float SELL_TICKET_PRICE8GMAX = 20;
    public const float SELL_TICKET_PRICE9MAX = 30;
    public const float SELL_TICKET_PRICE9GMAX = 60;
    public const float SELL_TICKET_PRICE10MAX = 80;
    public const float SELL_TICKET_PRICE10GMAX = 160;

    // 進化素材モンス進化時払い戻しチケット数
    public const int EVOLUTION_TICKET_PAYBACK6 = 2;
    /// <summary>
    /// calcPayBackTicketEvolution uses the G amount when the monster is gacha-limited or
    /// raid-limited, and multiplies the chosen amount by the arousal count.
    /// </summary>
    public const int EVOLUTION_TICKET_PAYBACK6G = 3;
    public const int EVOLUTION_TICKET_PAYBACK7 = 5;
    public const int EVOLUTION_TICKET_PAYBACK7G = 10;
    public const int EVOLUTION_TICKET_PAYBACK8 = 20;
    public const int EVOLUTION_TICKET_PAYBACK8G = 30;
    public const int EVOLUTION_TICKET_PAYBACK9 = 50;
    public const int EVOLUTION_TICKET_PAYBACK9G = 70;
    public const int EVOLUTION_TICKET_PAYBACK10 = 200;
    public const int EVOLUTION_TICKET_PAYBACK10G = 300;

    // exParamのキー
    public const string COMBINE_AROUSAL_RARE = "CONBINE_AROUSAL_RARE";
    /// <summary>
    /// Lookups compare these string values, not the constant names, against the keys decoded from
    /// Info.exParam.
    /// </summary>
    public const string COMBINE_AROUSAL_GROUP_ID = "COMBINE_AROUSAL_GROUP_ID";

    /// <summary>
    /// Stored in Info.attribute as a plain uint; max_e gets the value 8, one past all_e.
    /// </summary>
    public enum Attribute
    {
        dummy_e = 0,
        earth_e = 1,
        water_e = 2,
        fire_e = 3,
        wind_e = 4,
        dark_e = 5,
        light_e = 6,
		all_e = 7,
        max_e,
    }

    /// <summary>
    /// Info.invisibleType1 stores the same numbers as an int rather than as this enum.
    /// </summary>
    public enum InvisibleType
    {
        None_e = 0,     // 表示
        Invisible_e = 1,    // 倉庫非表示
        Secret_e = 2,       // 図鑑非表示

    }

    public const int importantRare = 3;

    public const int canNotUseRare = 99;
    public const string apiName = "GetMonsterList";

    public const uint naviCharaId = 223;

    /// <summary>
    /// Cache file under TargetDir.LibraryCaches_e that InitData writes and load and loadAsync read.
    /// </summary>
    private const string _filename = "MonsterList.dat";
    /// <summary>
    /// dataSave stores this tag next to the data, and load and waitload reject any file whose tag
    /// is not equal to it. Changing the tag therefore discards caches written with an older column
    /// layout.
    /// </summary>
    private const string _dataVersion = "0.18.18";     // 追加のカラム構成を変更した時は、この値を変更する必要がある

    /// <summary>
    /// Version of the last data accepted by InitData, exposed through Version; empty until the
    /// first call.
    /// </summary>
    private static string _version = string.Empty;
    /// <summary>
    /// Created once here and afterwards only cleared and refilled, by InitData and BreakData.
    /// </summary>
    static Dictionary<uint, Info> _list = new Dictionary<uint, Info>();

    /// <summary>
    /// Carries the pending file read from loadAsync to waitload, so waitload is only meaningful
    /// after loadAsync has started a read.
    /// </summary>
    static AsyncState _stateObject = new AsyncState();

    /// <summary>
    /// 指定IDのモンスターデータを取得する
    /// データが無かったらnullを返す.
    /// </summary>
    /// <param name="monsterId"></param>
    /// <returns></returns>
    public static Info GetMonster(uint monsterId)
    {
        // Returns null for an unknown ID. Otherwise it returns a MemberwiseClone: value fields on
        // the copy can change without touching the cache, but reference fields such as
        // skillIdPassiveList and equipBoostMonsterIds still share the cached objects.
        Info ret = null;
        if (_list.ContainsKey(monsterId))
        {
            ret = _list[monsterId].Clone() as MonsterData.Info;
        }
        return ret;
    }

    /// <summary>
    /// 指定IDのモンスターデータをまとめて取得
    /// データが無かったらnullが入る
    /// </summary>
    /// <param name="monsterId"></param>
    /// <returns></returns>
    public static Info[] GetMonsters(uint[] monsterIds)
    {
        List<Info> monsList = new List<Info>();
        // The result keeps the input order and length. An unknown ID leaves null in its place, so
        // {5, 999999} with only 5 cached gives {copy of 5, null}.
        foreach (uint monsId in monsterIds)
        {
            monsList.Add(GetMonster(monsId));
        }
        return monsList.ToArray();
    }

    /// <summary>
    /// すべてのモンスターデータを取得.
    /// </summary>
    /// <returns></returns>
    public static Info[] GetAllMonsters()
    {
        // Entries come in dictionary enumeration order, not sorted by ID.
        Info[] ret = new Info[_list.Count];
        int i = 0;
        foreach (Info data in _list.Values)
        {
            ret[i++] = data.Clone() as MonsterData.Info;
        }
        return ret;
    }

    /// <summary>
    /// 指定IDのモンスターが存在するか.
    /// </summary>
    /// <param name="monsterId"></param>
    /// <returns></returns>
    public static bool ContainsMonster(uint monsterId)
    {
        if (_list == null)
        {
            return false;
        }
        return _list.ContainsKey(monsterId);
    }

	/// <summary>
    /// 初期化
    /// </summary>
    /// <param name="list"></param>
    /// <param name="bSave">セーブするかどうか</param>
    public static void InitData(List list,bool bSave = true)
    {
        // ConvertDeflate runs before anything else. When it yields null the method returns at once
        // and leaves the current cache and version as they were.
        list = list.ConvertDeflate<List>();
        if (list == null)
        {
            return;
        }

        _version = list.version;
        // The cache is cleared only after conversion has succeeded, so a failed conversion never
        // leaves it empty.
        _list.Clear();

        foreach (Info chara in list.monsterList)
        {
            // For a duplicate monsterId an error is logged and the first row is kept; later rows
            // with that ID are dropped.
            if (_list.ContainsKey(chara.monsterId))
            {
                Debug.LogError("MonsterData: monsterId " + chara.monsterId + " is already");
            }
            else
            {
                // A row that already has skillIdPassiveList keeps it. Otherwise the list is built
                // from slots 1 to 3 in order, skipping zeros: 101, 0, 305 gives [101, 305].
                if (chara.skillIdPassiveList == null)
                {
                    // skillIdPassive1 ～ 3から作成する
                    List<int> ipsList = new List<int>();
                    addSkillIdList(ipsList, chara.skillIdPassive1);
                    addSkillIdList(ipsList, chara.skillIdPassive2);
                    addSkillIdList(ipsList, chara.skillIdPassive3);
                    chara.skillIdPassiveList = ipsList;
                }
                _list.Add(chara.monsterId, chara);
            }
        }
        // load, waitload and Apply pass false so that data just read from the file or from JSON is
        // not written back. The save stores the converted list, not the original argument.
        if (bSave)
        {
            dataSave(_filename, _dataVersion, list, TargetDir.LibraryCaches_e);
        }
    }

    // パッシブスキルID使用されていれば追加
    static void addSkillIdList(List<int> skillIdList, int skillIdPassive)
    {
        // A zero ID marks an empty passive slot and is not added.
        if (skillIdPassive == 0)
        {
            return;
        }

        skillIdList.Add(skillIdPassive);
    }

    /// <summary>
    /// データ読み込み
    /// </summary>
    /// <returns>
    /// </returns>
    public static bool load()
    {
        SaveData saveData;
        List data = null;

        // Synchronous read of the cache file; a missing or unreadable file makes the method return
        // false.
        saveData = dataLoad(_filename, TargetDir.LibraryCaches_e);
        if (saveData == null)
        {
            return false;
        }

        // Passed to InitData as bSave, so false keeps the loaded content from being saved again.
        bool ignoreCheck = false;
        // もし、デバイスのバージョンが詳細バージョンが
        // 更新されていれば、ローディングの処理を飛ばす。
        if (saveData.version.Equals(_dataVersion))
        {
            // Deserializes only when the stored tag equals _dataVersion. Otherwise data stays
            // null, the method returns false and the cache is left unchanged.
            data = DataCache.deserialize(saveData.data) as List;
        }
        if (data == null)
        {
            return false;
        }

        InitData(data, ignoreCheck);

        return true;
    }

    /// <summary>
    /// 非同期ロード開始.
    /// 戻り値は開始出来たかどうかのため、完了を待っていない。
    /// </summary>
    /// <returns></returns>
    public static bool loadAsync()
    {
        // The return value only says whether the read started; waitload collects the result
        // through _stateObject.
        return dataLoadAsync(_filename, TargetDir.LibraryCaches_e, _stateObject);
    }

    /// <summary>
    /// 非同期データ読み込み完了待ち
    /// </summary>
    /// <returns></returns>
    public static int waitload()
    {
        // Returns 0 while waitLoadAsync reports false, and -1 when the read yields nothing, the
        // tag differs or deserialization fails. It returns 1 after InitData has replaced the cache
        // without saving it.
        SaveData saveData;
        List data = null;

        if (!waitLoadAsync(_stateObject))
        {
            return 0;
        }

        // Takes the finished read out of the shared state object.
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
            data = DataCache.deserialize(saveData.data) as List;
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
        // Runs only in debug builds with a non-empty checkList and a non-empty cache; otherwise it
        // returns without changes.
        if (checkList == null || checkList.Count <= 0 || Debug.isDebugBuild == false)
        {
            return;
        }

        if (_list == null || _list.Count <= 0)
        {
            return;
        }

        System.Random rnd = new System.Random();
        // Works on clones from GetAllMonsters and then puts them into the cache below, so copies
        // handed out earlier stay as they were.
        MonsterData.Info[] data = GetAllMonsters();
        Info target = null;
        int max = data.Length;
        bool brk = false;

        for (int i = 0; i < max; i++)
        {
            target = data[i];

            // For each key that maps to true, the field is set to a random value in the shown
            // range in every monster; System.Random.Next excludes the upper bound. Missing keys or
            // false leave the field as it is.
            if (checkList.TryGetValue("monster_id", out brk)) { if (brk) target.monsterId = (uint)rnd.Next(1000, 10000);	 }
            if (checkList.TryGetValue("attribute", out brk)) { if (brk) target.attribute = (uint)rnd.Next(10, 100);	 }
            if (checkList.TryGetValue("type1", out brk)) { if (brk) target.type1 = rnd.Next(-10000, 10000);	 }
            if (checkList.TryGetValue("type2", out brk)) { if (brk) target.type2 = rnd.Next(-10000, 10000);	 }
            if (checkList.TryGetValue("type3", out brk)) { if (brk) target.type3 = rnd.Next(-10000, 10000);	 }
            if (checkList.TryGetValue("invisibleType1", out brk)) { if (brk) target.invisibleType1 = rnd.Next(-10000, 10000);	 }
            // The model ID is set to null rather than to a random value.
            if (checkList.TryGetValue("model_id", out brk)) { if (brk) target.modelId = null; }
            if (checkList.TryGetValue("rare", out brk)) { if (brk) target.rare = rnd.Next(-100, 100);	 }
            if (checkList.TryGetValue("special_param", out brk)) { if (brk) target.specialParam = rnd.Next(-100, 100);	 }
            if (checkList.TryGetValue("cost", out brk)) { if (brk) target.cost = rnd.Next(-100, 100);	 }
            if (checkList.TryGetValue("sale_price", out brk)) { if (brk) target.salePrice = rnd.Next(-100, 100);	 }
            if (checkList.TryGetValue("limit_lv", out brk)) { if (brk) target.limitLv = rnd.Next(1000);	 }
            if (checkList.TryGetValue("growth_type_hp", out brk)) { if (brk) target.growthTypeHp = rnd.Next(-100, 100);	 }
            if (checkList.TryGetValue("growth_type_atk", out brk)) { if (brk) target.growthTypeAtk = rnd.Next(-100, 100);	 }
            if (checkList.TryGetValue("growth_type_def", out brk)) { if (brk) target.growthTypeDef = rnd.Next(-100, 100);	 }
            if (checkList.TryGetValue("icon", out brk)) { if (brk) target.icon = rnd.Next(-1000, 1000);	 }
            if (checkList.TryGetValue("skill_id_leader", out brk)) { if (brk) target.skillIdLeader = rnd.Next(-1000, 10000);	 }
            if (checkList.TryGetValue("skill_id_use", out brk)) { if (brk) target.skillIdUse = rnd.Next(-1000, 10000);	 }
            if (checkList.TryGetValue("level_up_info_id", out brk)) { if (brk) target.monsterLevelUpInfoId = rnd.Next(-1000, 1000); }
            if (checkList.TryGetValue("level_up_info_id", out brk)) { if (brk) target.combineExp = rnd.Next(-10000, 10000);	 }
            if (checkList.TryGetValue("hp_base", out brk)) { if (brk) target.hpBase = rnd.Next(-10000, 10000);	 }
            if (checkList.TryGetValue("hp_max", out brk)) { if (brk) target.hpMax = rnd.Next(-10000, 10000);	 }
            if (checkList.TryGetValue("atk_base", out brk)) { if (brk) target.atkBase = rnd.Next(-10000, 10000);	 }
            if (checkList.TryGetValue("atk_max", out brk)) { if (brk) target.atkMax = rnd.Next(-10000, 10000);	 }
            if (checkList.TryGetValue("def_base", out brk)) { if (brk) target.defBase = rnd.Next(-10000, 10000);	 }
            if (checkList.TryGetValue("def_max", out brk)) { if (brk) target.defMax = rnd.Next(-10000, 10000);	 }
        }

        List list = new List();
        list.monsterList = data;
        list.monsterNum = max;

        // The cache is rebuilt from the altered clones. When randomized monsterIds collide, the
        // first is kept and later ones are skipped without a log, so the count can shrink.
        _list.Clear();
        foreach (Info mons in list.monsterList)
        {
            if (_list.ContainsKey(mons.monsterId))
            {
                // Error：すでにあり
            }
            else
            {
                _list.Add(mons.monsterId, mons);
            }
        }
    }

    /// <summary>
    /// 編集されたjsonを反映させる
    /// </summary>
    /// <param name="json"></param>
    public static void Apply(string json)
    {
        // LitJson parses the text. When the result or its monsterList is null nothing changes;
        // otherwise InitData replaces the cache and the edits are not written to the cache file.
        List data = JsonMapper.ToObject<List>(json);
        if (data != null && data.monsterList != null)
        {
            InitData(data, false);
        }
    }

    public static string ToJson()
    {
        // An empty cache returns an empty string rather than JSON with an empty array.
        if (_list == null || _list.Count <= 0)
        {
            return string.Empty;
        }

        List list = new List();

        // Copies the cached Info references, not clones, into a new List with monsterNum set, in
        // the same shape that Apply reads.
        int max = _list.Count;
        list.monsterNum = max;
        list.monsterList = new Info[max];
        Dictionary<uint, Info>.ValueCollection values = _list.Values;
        values.CopyTo(list.monsterList, 0);

        return JsonMapper.ToJson(list);
    }

    public static string GetArousalString(int a)
    {
        return string.Empty;
    }

    /// <summary>
    /// バージョン
    /// </summary>
    public static string Version
    {
        get
        {
            return _version;
        }
    }

    /// <summary>
    /// 件数
    /// </summary>
    public static int Length
    {
        get { return _list.Count; }
    }

    /// <summary>
    /// True once InitData has stored at least one monster.
    /// </summary>
    public static bool IsValidData
    {
        get
        {
            return (null != _list && 0 < _list.Count);
        }
    }

    /// <summary>
    /// One master row. It is Serializable for the DataCache file and cloneable for GetMonster.
    /// LitJson maps JSON keys to these public field names, so renaming a field changes the format
    /// that Apply and ToJson use.
    /// </summary>
    [System.Serializable]
    public class Info : System.ICloneable
    {
        public uint monsterId = 0;      // モンスターID
        public string monsterName = null;   // モンスター名
        public uint albumOrder = 0;     // 図鑑順
        public uint attribute = 0;      // 属性
        public int type1 = 0;           // 「種別１」
        public int type2 = 0;           // 「種別２」
        public int type3 = 0;           // 「種別３」
        public int invisibleType1 = 0;  // 隠し情報 (0:表示 1:倉庫非表示 2:図鑑非表示)
        public int icon = 0;            // アイコン
        public string modelId = null;   // 「3D ファイル名」
        public float scale = 0;         // 「スケール」
        public int shapeType = 0;       // 「造形バリエーション」
        public int state = 0;           // 「状態」
        public int rare = 0;            // 「レア」
        public int specialId = 0;       // 「隠しステータスパラメータID」

        public int specialParam = 0;    // 「追加パラメータ・ビット」

        public int cost = 0;            // 「コスト」
        public int salePrice = 0;       // 「売却価格」
        public int limitLv = 0;         // 「レベル限界」

        public int growthTypeHp = 0;    // 「成長タイプＨＰ」
        public int growthTypeAtk = 0;   // 「成長タイプ攻撃」
        public int growthTypeDef = 0;   // 「成長タイプ防御」

        public int hpBase = 0;          // 「ＨＰ基準値」
        public int hpMax = 0;           // 「ＨＰ最大値」
        public int atkBase = 0;         // 「攻撃基準値」
        public int atkMax = 0;          // 「攻撃最大値」
        public int defBase = 0;         // 「防御基準値」
        public int defMax = 0;          // 「防御最大値」

        public int criticalProb = 0;    // 「会心発動率」
        public int avoidProb = 0;       // 「回避発動率」
        public int skillIdLeader = 0;   // 「リーダースキルID」
        public int skillIdUse = 0;      // 「使用スキルID」
        /// <summary>
        /// Defaults to 1, which is also the table MonsterLevelUpInfo.GetInfo falls back to.
        /// </summary>
        public int monsterLevelUpInfoId = 1;  // 「モンスターレベル情報マスタID」
        public int combineExp = 0;      // 合成時に渡す経験値
        public int skillIdPassive1 = 0; // 「パッシブスキルID１」
        public int skillIdPassive2 = 0; // 「パッシブスキルID２」
        public int skillIdPassive3 = 0; // 「パッシブスキルID３」
        /// <summary>
        /// パッシブスキルのスキルID配列
        /// </summary>
        public List<int> skillIdPassiveList = null;

        public int hpPlus = 0;          // 「ＨＰ上昇値」
        public int atkPlus = 0;         // 「攻撃上昇値」
        public int defPlus = 0;         // 「防御上昇値」
        public int arousalMax = 0;      // 「覚醒上限」
        public int hpArousal = 0;       // 「覚醒時ＨＰ上昇値」
        public int atkArousal = 0;      // 「覚醒時攻撃上昇値」
        public int defArousal = 0;      // 「覚醒時防御上昇値」
        public string exParam = null;   // 「拡張マスターパラメータ」

        /// <summary>
        /// MemberwiseClone is shallow, so lists and arrays are shared with the source object.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        /***********************************************************/
        /// <summary>
        /// 名前にアクセスする用
        /// </summary>
        public string Name
        {
            // Reads localized text keyed by the monsterId string in the MonsterName category; the
            // monsterName field is not used here.
            get { return LocalizedData.GetText(LocalizedData.Category.MonsterName, monsterId.ToString()); }
        }
        /***********************************************************/


        public int saleTicketCount = 0; // 「売却チケット価格」
        public uint[] equipBoostMonsterIds = null;// 装備ブースト対象外指定モンスターリスト
        public string equipBoostStatus = null;// 「装備時ブーストステータス」

        /// <summary>
        /// Each of the three getters passes one stat's base value, max value, growth type and
        /// per-arousal bonus to calcParam.
        /// </summary>
        public uint getAttackPoint(int level, int arousal = 0)
        {
            return calcParam(level, atkBase, atkMax, growthTypeAtk, arousal, atkArousal);
        }

        public uint getDefensePoint(int level, int arousal = 0)
        {
            return calcParam(level, defBase, defMax, growthTypeDef, arousal, defArousal);
        }

        public uint getHitPoint(int level, int arousal = 0)
        {
            return calcParam(level, hpBase, hpMax, growthTypeHp, arousal, hpArousal);
        }

        /// <summary>
        /// Result = base + CustomCeil((max − base) × ((level − 1)/(limitLv − 1))^exponent) +
        /// arousal × arousalType. For example, with limitLv 99, level 50, base 100, max 1100 and
        /// growth type 2: 1000 × (49/98)^1.0 = 500 is added, giving 600, and arousal 3 with a bonus
        /// of 10 adds 30.
        /// </summary>
        public uint calcParam(int level, int baseValue, int maxValue, int growthType, int arousal = 0, int arousalType = 0)
        {
            // Exponents by growth type: a larger exponent keeps values low early and rises late.
            // With type 3, level 50 above gives 0.5^1.3 ≈ 0.41 of the range instead of 0.5.
            float[] growthRate = new float[] { 0.0f, 0.8f, 1.0f, 1.3f };

            int limit = limitLv - 1;
            uint value = (uint)baseValue;

            // Out-of-range growth types fall back to index 1 (exponent 0.8). Index 0 gives
            // exponent 0, which makes the rate 1 at every level, so such a stat starts at its max.
            if (growthType < 0 || growthType >= growthRate.Length)
            {
                growthType = 1;
            }

            // When limitLv is 1 or less the curve is skipped, which also avoids dividing by zero;
            // the value stays at base plus any arousal bonus.
            if (limit > 0)
            {
                float point = maxValue - baseValue;
                float rate = UnityEngine.Mathf.Pow((float)(level - 1) / limit, growthRate[growthType]);
                float hp = point * rate;
                value += (uint)ObneRix.Utility.CustomCeil(hp);
            }
            if (arousal > 0)
            {
                // The arousal bonus is linear: arousal × per-step bonus.
                value += (uint)(arousal * arousalType);
            }
            return value;
        }

        // データによる算出価格
        public int calcPrice(int level)
        {
            // Multipliers indexed by rare, from 0 to 11.
            float[] rarePrice = new float[] { 0, 1, 1.2f, 2.0f, 2.4f, 5.0f, 10, 20, 40, 80, 200, 400 };

            int racareCount = rarePrice.Length;
            // An out-of-range rare is written back into this instance's rare field as 1, so later
            // calls on the same object also see 1.
            if (rare < 0 || rare >= racareCount)
            {
                rare = 1;
            }

            // A positive salePrice is returned as it is. Otherwise, for level 10, cost 5 and rare
            // 3: (200 + 200 + 110) × 2.0 = 1020.
            return salePrice <= 0 ? CommonUtility.SafeFloatToInt((200f + (level * 20f) + (cost * 22f)) * rarePrice[rare]) : salePrice
                ;
        }

        /// <summary>
        /// 買取価格チケットの金額算出
        /// 基礎値
        /// * 個数
        /// * 覚醒度
        /// * (売却チケットレア別)
        /// * ガチャ限定補正
        /// * レイド限定補正
        /// * ボーナス倍率
        /// </summary>
        /// <param name="arousal"></param>
        /// <returns></returns>
        public int calcPriceTicket(int arousal)
        {
            // Multiplier taken from the BonusParamData entry returned for SellTicketCount_e; it is
            // 1.0 when there is none.
            BonusParamData.Info bonus = BonusParamData.GetBonusParamDataMaxFParam1(BonusParamData.BonusType.SellTicketCount_e);
            float ticketLimit = (bonus == null) ? 1.0f : bonus.fParam1;

            // A positive saleTicketCount overrides the rarity table: 4 tickets at arousal 2 with
            // multiplier 1.0 gives 4 × 3 = 12.
            if (saleTicketCount > 0)
            {
                return CommonUtility.SafeCeilFloat(saleTicketCount * (arousal + 1) * ticketLimit);
            }

            bool gacha = SpecialParam_IsGachaLimited();
            bool raid = SpecialParam_IsRaidLimited();

            float price = 0;

            // Raid-limited takes precedence over gacha-limited. A rare outside 6 to 11 leaves
            // price at 0, and the method then returns 0.
            if (rare == 6)
            {
                price = (raid == true) ? SELL_TICKET_PRICE6R : ((gacha == true) ? SELL_TICKET_PRICE6G : SELL_TICKET_PRICE6);
            }
            else if (rare == 7)
            {
                price = (raid == true) ? SELL_TICKET_PRICE7R : ((gacha == true) ? SELL_TICKET_PRICE7G : SELL_TICKET_PRICE7);
            }
            else if (rare == 8)
            {
				price = (raid == true) ? SELL_TICKET_PRICE8R : ((gacha == true) ? SELL_TICKET_PRICE8G : SELL_TICKET_PRICE8);
            }
            else if (rare == 9)
            {
				price = (raid == true) ? SELL_TICKET_PRICE9R : ((gacha == true) ? SELL_TICKET_PRICE9G : SELL_TICKET_PRICE9);
            }
            else if (rare == 10)
            {
				price = (raid == true) ? SELL_TICKET_PRICE10R : ((gacha == true) ? SELL_TICKET_PRICE10G : SELL_TICKET_PRICE10);
            }
			else if (rare == 11)
			{
				price = (raid == true) ? SELL_TICKET_PRICE11R : ((gacha == true) ? SELL_TICKET_PRICE11G : SELL_TICKET_PRICE11);
			}

            // Price × (1 + arousal) × multiplier: rare 8, gacha-limited, arousal 2 and multiplier
            // 1.5 gives 15 × 3 × 1.5 = 67.5, which is passed to SafeCeilFloat.
            price = ((price + (price * arousal)) * ticketLimit);

            return CommonUtility.SafeCeilFloat(price);
        }

        public int calcPayBackTicketEvolution(int arousal)
        {
            // Without arousal there is nothing to pay back.
            if (arousal == 0)
            {
                return 0;
            }

            bool gacha = SpecialParam_IsGachaLimited();
            bool raid = SpecialParam_IsRaidLimited();

            int sell = 0;

            // Gacha-limited or raid-limited monsters get the G amount; rarities outside 6 to 10
            // get 0. For example, rare 9, raid-limited and arousal 3 gives 70 × 3 = 210.
            if (rare == 6)
            {
                sell = (gacha == false && raid == false) ? EVOLUTION_TICKET_PAYBACK6 : EVOLUTION_TICKET_PAYBACK6G;
            }
            else if (rare == 7)
            {
                sell = (gacha == false && raid == false) ? EVOLUTION_TICKET_PAYBACK7 : EVOLUTION_TICKET_PAYBACK7G;
            }
            else if (rare == 8)
            {
                sell = (gacha == false && raid == false) ? EVOLUTION_TICKET_PAYBACK8 : EVOLUTION_TICKET_PAYBACK8G;
            }
            else if (rare == 9)
            {
                sell = (gacha == false && raid == false) ? EVOLUTION_TICKET_PAYBACK9 : EVOLUTION_TICKET_PAYBACK9G;
            }
            else if (rare == 10)
            {
                sell = (gacha == false && raid == false) ? EVOLUTION_TICKET_PAYBACK10 : EVOLUTION_TICKET_PAYBACK10G;
            }

            return sell * arousal;
        }

        public bool isShapeType_QuestMapOutline()
        {
            // The signed int field is widened to long before masking with the uint constant.
            return (0 != ((long)shapeType & (long)MonsterData.SHAPE_TYPE_BIT_QUEST_MAP_OUT_LINE));
        }

        public bool isShapeType_QuestMapShadow()
        {
            return (0 != ((long)shapeType & (long)MonsterData.SHAPE_TYPE_BIT_QUEST_MAP_SHADOW));
        }


        // アクセス用
        public bool SpecialParam_IsEvolution()
        {
            return (0 != ((long)specialParam & (long)MonsterData.SPECIAL_PARAM_BIT_EVOLUTION));
        }

        public bool SpecialParam_IsAvailableMainSlot()
        {
            // False only when EQUIPMENT is set and EQUIPMENT_BOTH is not. With specialParam 0x40
            // it is false; with 0xC0 or 0 it is true.
            return ((specialParam & (long)MonsterData.SPECIAL_PARAM_BIT_EQUIPMENT) == 0 || (0 != (specialParam & (long)MonsterData.SPECIAL_PARAM_BIT_EQUIPMENT_BOTH)));
        }

        public bool SpecialParam_IsAvailableSubSlot()
        {
            // True whenever EQUIPMENT is set, whether or not EQUIPMENT_BOTH is set.
            return (0 != (specialParam & (long)MonsterData.SPECIAL_PARAM_BIT_EQUIPMENT));
        }

        public bool SpecialParam_IsEquipmentOnly()
        {
            // Masks both equipment bits and requires exactly EQUIPMENT: 0x40 gives true, 0xC0
            // gives false.
            return ((long)MonsterData.SPECIAL_PARAM_BIT_EQUIPMENT == (specialParam & (long)MonsterData.SPECIAL_PARAM_BIT_EQUIPMENT_MASK));
        }

        public bool SpecialParam_IsEquipmentNoEffect()
        {
            return (0 != ((long)specialParam & (long)MonsterData.SPECIAL_PARAM_BIT_EQUIPMENT_NO_EFFECT));
        }

        /// <summary>
        /// セットされているかどうかを返す。
        /// </summary>
        /// <returns></returns>
        public bool SpecialParam_IsAlwaysSkillUp()
        {
            return (0 != ((long)specialParam & (long)MonsterData.SPECIAL_PARAM_BIT_ALWAYS_SKILL_UP));
        }

        public bool SpecialParam_IsAllArousal()
        {
            return (0 != ((long)specialParam & (long)MonsterData.SPECIAL_PARAM_BIT_COMBINE_ALL_AROUSAL));
        }

        public bool SpecialParam_IsGachaLimited()
        {
            // calcPriceTicket and calcPayBackTicketEvolution read this flag and the raid flag to
            // pick their ticket amounts.
            return (0 != ((long)specialParam & (long)MonsterData.SPECIAL_PARAM_BIT_GACHA_LIMITED));
        }

        public bool SpecialParam_IsRaidLimited()
        {
            return (0 != ((long)specialParam & (long)MonsterData.SPECIAL_PARAM_BIT_ONLY_RAID));
        }

        // ここからexParamから情報を取得したい時のものを書いていく

        // 覚醒合成可能のレアリティを取得
        public int GetArousalRare()
        {
            // exParam is decoded into a map with '|' between entries and '=' between key and
            // value. A missing key gives 0; int.Parse throws a FormatException for a non-numeric
            // value.
            Dictionary<string, string> dic = CommonUtility.decodeGeneralStrOptionParam(exParam, '|', '=');
            int max = 0;
            if (dic.ContainsKey(MonsterData.COMBINE_AROUSAL_RARE) == true)
            {
                max = int.Parse(dic[MonsterData.COMBINE_AROUSAL_RARE]);
            }
            return max;
        }

        // 合成可能の覚醒グループIDを取得
        public string GetCombineArousalGroupID()
        {
            Dictionary<string, string> dic = CommonUtility.decodeGeneralStrOptionParam(exParam, '|', '=');
            string id = null;
            if (dic.ContainsKey(MonsterData.COMBINE_AROUSAL_GROUP_ID) == true)
            {
                id = dic[MonsterData.COMBINE_AROUSAL_GROUP_ID];
                // An empty value is treated the same as a missing key and gives null.
                if (string.Empty == id)
                {
                    id = null;
                }
            }
            return id;
        }


        public void initDummy()
        {
            // Logs an error and reports the use to MasterDataManager; initDummySilent fills the
            // same values without either step.
            Debug.LogError("Dummy was used!!!");
            initDummySilent();

            MasterDataManager.SetDummyUsed();
        }

        public void initDummySilent()
        {
            // Fixed placeholder values. With limitLv 1, calcParam returns the base value 1; with
            // salePrice 1, calcPrice returns 1; and with saleTicketCount 0 and rare 1,
            // calcPriceTicket returns 0.
            monsterId = 1;
            monsterName = string.Empty;
            albumOrder = 0;
            attribute = 1;
            type1 = 0;
            type2 = 0;
            type3 = 0;
            invisibleType1 = 0;
            icon = 1;
            modelId = "mdl_0001";
            scale = 1;
            shapeType = 1;
            state = 1;
            rare = 1;
            specialId = 1;

            specialParam = 0;
            cost = 1;
            salePrice = 1;
            limitLv = 1;

            growthTypeHp = 1;
            growthTypeAtk = 1;
            growthTypeDef = 1;

            hpBase = 1;
            hpMax = 1;
            atkBase = 1;
            atkMax = 1;
            defBase = 1;
            defMax = 1;

            criticalProb = 1;
            avoidProb = 1;
            skillIdLeader = 0;
            skillIdUse = 0;

            monsterLevelUpInfoId = 1;
            combineExp = 1;

            arousalMax = 0;
            hpArousal = 0;
            atkArousal = 0;
            defArousal = 0;

            skillIdPassiveList = new List<int>();

            exParam = "";

            saleTicketCount = 0;
        }
    }

    /// <summary>
    /// Envelope whose MasterDataBase part carries version. ToJson and BreakData fill monsterNum,
    /// but InitData ignores it and walks monsterList directly.
    /// </summary>
    [System.Serializable]
    public class List : global::ObneRix.DataStream.ServerData.MasterDataBase
    {
        public int monsterNum;
        public Info[] monsterList = null;

		/// <summary>
		/// Parameterless constructor that LitJson needs to create the object in Apply, also used by
		/// ToJson and BreakData.
		/// </summary>
		public List()
		{}

        /// <summary>
        /// Deserialization constructor that hands the stored state to MasterDataBase.
        /// </summary>
        public List(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
