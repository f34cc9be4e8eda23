/*
 * Keeps the user challenge-condition master data as a static map from condition id to Info, filled
 * by InitData from server data, from the disk cache (load, or loadAsync then waitload), or from
 * JSON through Apply. Callers pass condition strings of '|'-separated ids: checkCondition tests
 * one monster against each id, checkTotalCondition tests TOTAL-marked ids against a summed value
 * over a whole list, and both collect the failing ids that getConditionName can then show in its
 * error format. Each Info compares one value with iParam1 through checkCompare and may fall back
 * to another condition through orId.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using ObneRix;
using ObneRix.DataStream.ServerData;

using System.Runtime.Serialization;

/// <summary>
/// ユーザ挑戦条件マスターデータ
/// </summary>
public class MissionUserConditionData : DataCache {
    /// <summary>
    /// 比較
    /// </summary>
    public enum Compare {
        /// <summary>
        /// Info.compare holds these values as plain ints, so their order fixes the stored numbers
        /// (Agreement_e is 0, More_e is 3); Less_e and More_e are inclusive in checkCompare.
        /// </summary>
        Agreement_e,    // 一致
        Disagreement_e, // 不一致
        Less_e,         // 以下
        More_e,         // 以上
    }

    /// <summary>
    /// チェック内容種別
    /// </summary>
    public enum Type {
        /// <summary>
        /// Numbering starts at 1, so a stored type of 0 or above 7 matches no case:
        /// checkConditionFromId then leaves its result false.
        /// </summary>
        UserLevel_e = 1,// ユーザレベル
        Attribute_e,    // 属性
        Rare_e,         // レア度
        MonsterLevel_e, // モンスターレベル
        Cost_e,         // コスト
        Arousal_e,      // 限界突破値
        TotalPower_e,   // 総合力
    }

    /// <summary>
    /// マスターデータ取得APIの名称
    /// </summary>
    public const string apiName = "GetMissionUserConditionList";
    /// <summary>
    /// An exParamList entry equal to this marker moves a condition to the total path:
    /// checkConditionFromId passes it unchecked and checkTotalConditionFromId checks only such
    /// conditions.
    /// </summary>
    public const string EXPARAM_TOTAL = "TOTAL";
    /// <summary> データキャッシュファイル名</summary>
    private const string _filename = "MissionUserConditionList.dat";
    /// <summary> データキャッシュ用バージョン情報</summary>
    private const string _dataVersion = "0.20.20";

    /// <summary>
    /// ミッション挑戦条件情報
    /// </summary>
    [Serializable]
    public class Info {
        /// <summary>条件ID</summary>
        public uint    id;
        /// <summary>チェック内容種別</summary>
        public uint    type;
        /// <summary>数値第一チェックパラメータ</summary>
        public int     iParam1;
        /// <summary>比較</summary>
        public int     compare;
        /// <summary>拡張パラメータ</summary>
        public string  exParam;
        /// <summary>拡張パラメータリスト</summary>
        public string[] exParamList;
        /// <summary>ORに該当する条件ID</summary>
        public uint    orId;
    }

    /// <summary>
    /// マスターデータ
    /// </summary>
    [Serializable]
    public class Data : MasterDataBase {
        /// <summary>条件の総数</summary>
        public int dataNum;
        /// <summary>条件情報リスト</summary>
        public Info[] dataList;
        public Data() : base() { }
        public Data(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Set from the version of the Data most recently given to InitData; empty until then.
    /// </summary>
    static string  _version = string.Empty;
    static Dictionary<uint, Info>  _data = new Dictionary<uint, Info>();

    /// <summary>
    /// Shared by loadAsync and waitload, so waitload only has a result after loadAsync has started
    /// a load with this same object.
    /// </summary>
    static DataCache.AsyncState _stateObject = new DataCache.AsyncState();

    /// <summary>
    /// Replaces every entry with those in data and, when bSave is true, writes the whole Data to
    /// the cache under _dataVersion so load can read it back.
    /// </summary>
    public static void InitData(Data data, bool bSave=true)
    {
        data = data.ConvertDeflate<Data>();

        _version = data.version;
        _data.Clear();
        foreach (Info info in data.dataList)
        {
            // Filling exParamList here lets the check and name methods pass it to Array.IndexOf,
            // which throws on a null array.
            if (null == info.exParamList)
            {
                if (string.IsNullOrEmpty(info.exParam))
                {
                    info.exParamList = new string[0];
                }
                else
                {
                    // For example, exParam "TOTAL|X" becomes the list ["TOTAL", "X"].
                    info.exParamList = info.exParam.Split(new char[] { '|' });
                }
            }

            // On a duplicate id the first Info is kept and later ones are only logged.
            if (_data.ContainsKey(info.id))
            {
                Debug.LogError("MissionUserConditionData: id " + info.id + " is already");
            }
            else
            {
                _data.Add(info.id, info);
            }
        }

        if (bSave) {
            dataSave(_filename, _dataVersion, data, DataCache.TargetDir.LibraryCaches_e);
        }
    }

    /// <summary>
    /// データの読み込み
    /// </summary>
    /// <returns></returns>
    public static bool load() {
        SaveData saveData = null;

        saveData = dataLoad(_filename, DataCache.TargetDir.LibraryCaches_e);
        if (saveData == null) {
            return false;
        }

        Data data = null;
        bool bSave=false;

        // A cache written under another _dataVersion is ignored, so load returns false and leaves
        // the current entries unchanged.
        if (saveData.version.Equals(_dataVersion)) {
            data = DataCache.deserialize(saveData.data) as Data;
        }

        if (data == null) {
            return false;
        }
        // bSave is false so that reading the cache does not write the same data back.
        InitData(data, bSave);
        
        return true;
    }

    public static bool loadAsync() {
        return dataLoadAsync(_filename, DataCache.TargetDir.LibraryCaches_e, _stateObject);
    }

    /// <summary>
    /// Returns 0 while the async load is still pending, -1 when it produced no usable data, and 1
    /// once InitData has run.
    /// </summary>
    public static int waitload() {
        if (!waitLoadAsync(_stateObject)) {
            return 0;
        }

        SaveData saveData = dataLoadAsyncEnd(_stateObject);
        if (saveData == null) {
            return -1;
        }

        Data data = null;
        bool bSave=false;

        if (saveData.version.Equals(_dataVersion)) {
            data = DataCache.deserialize(saveData.data) as Data;
        }

        if (data == null) {
            return -1;
        }
        InitData(data, bSave);

        return 1;
    }

    /// <summary>
    /// JSON that maps to no Data or to no dataList is ignored; applied data is never written to the
    /// cache.
    /// </summary>
    public static void Apply(string json)
    {
        Data data = LitJson.JsonMapper.ToObject<Data>(json);

        if (null != data && null != data.dataList)
        {
            InitData(data, false);
        }
    }

    /// <summary>
    /// Returns an empty string when nothing is loaded; otherwise dataList follows the dictionary's
    /// value order, which need not match the order the data arrived in.
    /// </summary>
    public static string ToJson()
    {
        if (null == _data || 0 >= _data.Count)
        {
            return string.Empty;
        }

        Data data = new Data();

        int count = _data.Count;

        data.dataNum = count;
        data.dataList = new Info[count];
        Dictionary<uint, Info>.ValueCollection valueCollection = _data.Values;
        valueCollection.CopyTo(data.dataList, 0);

        return LitJson.JsonMapper.ToJson(data);
    }

    /// <summary>
    /// Each id goes through uint.Parse, which throws on a non-numeric part; ids found in errIds
    /// (compared as strings, so "05" and "5" differ) use the "BattleConditionErr" format, the rest
    /// "BattleCondition", and the parts are joined with no separator.
    /// </summary>
    public static string getConditionName(string conditionId, List<string> errIds = null) {
        if (string.IsNullOrEmpty(conditionId)) {
            return string.Empty;
        }

        Localization loc = Localization.instance;
        string condition = string.Empty;
        string[] ids = conditionId.Split(new char[] { '|' });
        foreach (string id in ids) {
            string name = getConditionNameFromId(uint.Parse(id));
            if (null != errIds && errIds.Contains(id)) {
                condition += string.Format(loc.Get("BattleConditionErr"), name);
            }
            else {
                condition += string.Format(loc.Get("BattleCondition"), name);
            }
        }

        return condition;
    }

    /// <summary>
    /// Builds the label as the type text (for Attribute_e the short attribute name of iParam1), an
    /// optional total suffix, the threshold, the compare word, then "/" and the text of the orId
    /// condition; an unknown id gives an empty string.
    /// </summary>
    public static string getConditionNameFromId(uint id) {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();

        Info info;
        if (_data.TryGetValue(id, out info)) {
            Localization loc = Localization.instance;
            switch (info.type) {
                case (uint)Type.UserLevel_e: sb.Append(loc.Get("BattleConditionRank")); break;
                case (uint)Type.Attribute_e: sb.Append(ObneRixAttr.GetStringShort((uint)info.iParam1)); break;
                case (uint)Type.Rare_e: sb.Append(loc.Get("BattleConditionRare")); break;
                case (uint)Type.MonsterLevel_e: sb.Append(loc.Get("BattleConditionLevel")); break;
                case (uint)Type.Cost_e: sb.Append(loc.Get("BattleConditionCost")); break;
                case (uint)Type.Arousal_e: sb.Append(loc.Get("BattleConditionArousal")); break;
                case (uint)Type.TotalPower_e: sb.Append(loc.Get("BattleConditionTotalPower")); break;
            }
            if (0 <= Array.IndexOf(info.exParamList, EXPARAM_TOTAL)) {
                sb.Append(loc.Get("BattleConditionTotal"));
            }
            switch (info.type) {
                case (uint)Type.UserLevel_e:
                case (uint)Type.Rare_e:
                case (uint)Type.MonsterLevel_e:
                case (uint)Type.Cost_e:
                case (uint)Type.Arousal_e:
                case (uint)Type.TotalPower_e:
                    // Attribute_e is left out because its value is already shown as a name.
                    // "{0:#,#}" gives 1500 as "1,500" and gives 0 as an empty string.
                    sb.AppendFormat("{0:#,#}", info.iParam1);
                    break;
            }
            sb.Append(getCompareString(info.compare));
            if (info.orId > 0) {
                sb.AppendFormat("/{0}", getConditionNameFromId(info.orId));
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Every id is checked even after one fails, so errIds gathers all failing ids once each;
    /// errIds is created when null so the caller gets the list back through ref.
    /// </summary>
    public static bool checkCondition(string conditionId, UserMonsterData.Info userMonsterInfo, ref List<string> errIds, bool chkUserCondition = true) {
        if (null == errIds) {
            errIds = new List<string>();
        }

        if (string.IsNullOrEmpty(conditionId)) {
            return true;  // 条件指定なしの場合、OK
        }

        bool result = true;
        string[] ids = conditionId.Split(new char[] { '|' });
        foreach (string id in ids) {
            bool r = checkConditionFromId(uint.Parse(id), userMonsterInfo, chkUserCondition);
            if (!r) {
                result = false;
                if (!errIds.Contains(id)) {
                    errIds.Add(id);
                }
            }
        }
        
        return result;
    }

    /// <summary>
    /// An id missing from the map passes. With chkUserCondition false, UserLevel_e and TotalPower_e
    /// are not tested and count as passed unless an orId chain decides first. Example:
    /// MonsterLevel_e, More_e, iParam1 30, monster level 25 gives false; with orId 0 the result is
    /// false.
    /// </summary>
    public static bool checkConditionFromId(uint id, UserMonsterData.Info userMonsterInfo, bool chkUserCondition) {
        Info info;
        if (_data.TryGetValue(id, out info)) {
            if (0 <= Array.IndexOf(info.exParamList, EXPARAM_TOTAL)) {
                return true; // 合計出力 条件はOK
            }
            MonsterData.Info monsterInfo = null;
            // With no monster given, monsterInfo stays null and every monster-based type fails
            // unless its orId condition passes.
            if (userMonsterInfo != null) {
                monsterInfo = MonsterData.GetMonster(userMonsterInfo.monsterId);
            }
            bool r = false;
            switch (info.type) {
                case (uint)Type.UserLevel_e: if (chkUserCondition) r = checkCompare(info, (int)UserData.Level); break;
                case (uint)Type.Attribute_e: if (monsterInfo != null) r = checkCompare(info, (int)monsterInfo.attribute); break;
                case (uint)Type.Rare_e: if (monsterInfo != null) r = checkCompare(info, monsterInfo.rare); break;
                case (uint)Type.MonsterLevel_e: if (userMonsterInfo != null) r = checkCompare(info, userMonsterInfo.level); break;
                case (uint)Type.Cost_e: if (monsterInfo != null) r = checkCompare(info, monsterInfo.cost); break;
                case (uint)Type.Arousal_e: if (userMonsterInfo != null) r = checkCompare(info, userMonsterInfo.arousal); break;
                case (uint)Type.TotalPower_e: if (chkUserCondition) r = checkCompare(info, TeamTotalPower.GetCurrentTotalPower()); break;
            }
            if (!r) {
                // OR条件
                if (info.orId > 0) {
                    // The OR condition's result replaces this one's, so a chain A→B passes when
                    // either A or B passes.
                    return checkConditionFromId(info.orId, userMonsterInfo, chkUserCondition);
                }
                if (!chkUserCondition) {
                    return (info.type == (uint)Type.UserLevel_e || info.type == (uint)Type.TotalPower_e);
                }

                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Same collection rules as checkCondition, but each id is evaluated against the whole monster
    /// list.
    /// </summary>
    public static bool checkTotalCondition(string conditionId, UserMonsterData.Info[] userMonsterList, ref List<string> errIds) {
        if (null == errIds) {
            errIds = new List<string>();
        }

        if (string.IsNullOrEmpty(conditionId)) {
            return true;  // 条件指定なしの場合、OK
        }

        bool result = true;
        string[] ids = conditionId.Split(new char[] { '|' });
        foreach (string id in ids) {
            bool r = checkTotalConditionFromId(uint.Parse(id), userMonsterList);
            if (!r) {
                result = false;
                if (!errIds.Contains(id)) {
                    errIds.Add(id);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Non-TOTAL conditions and unknown ids pass. UserLevel_e compares the player level itself;
    /// other types sum per monster. Example: Cost_e, Less_e, iParam1 50, costs 12, 20 and 15 give
    /// total 47, which passes.
    /// </summary>
    public static bool checkTotalConditionFromId(uint id, UserMonsterData.Info[] userMonsterList) {
        Info info;
        if (_data.TryGetValue(id, out info)) {
            if (0 > Array.IndexOf(info.exParamList, EXPARAM_TOTAL)) {
                return true; // 合計出力ではない 条件はOK
            }
            int total = 0;
            if (info.type == (uint)Type.UserLevel_e) {
                total = (int)UserData.Level;
            }
            else {
                foreach (UserMonsterData.Info userMonsterInfo in userMonsterList) {
                    MonsterData.Info monsterInfo = MonsterData.GetMonster(userMonsterInfo.monsterId);
                    // TotalPower_e has no case here, so its total stays 0; an empty list also
                    // gives 0.
                    switch (info.type) {
                        case (uint)Type.Attribute_e: if (monsterInfo != null) total += (int)monsterInfo.attribute; break;
                        case (uint)Type.Rare_e:      if (monsterInfo != null) total += monsterInfo.rare; break;
                        case (uint)Type.MonsterLevel_e: if (userMonsterInfo != null) total += userMonsterInfo.level; break;
                        case (uint)Type.Cost_e:      if (monsterInfo != null) total += monsterInfo.cost; break;
                        case (uint)Type.Arousal_e:   if (userMonsterInfo != null) total += userMonsterInfo.arousal; break;
                    }
                }
            }
            bool r = checkCompare(info, total);
            if (!r) {
                // OR条件
                if (info.orId > 0) {
                    return checkTotalConditionFromId(info.orId, userMonsterList);
                }

                return false;
            }
        }
        
        return true;
    }

    /// <summary>
    /// A compare value outside the four cases gives an empty string.
    /// </summary>
    public static string getCompareString(int compare) {
        string compareName = string.Empty;
        Localization loc = Localization.instance;
        switch (compare) {
            case (int)Compare.Agreement_e:    compareName = loc.Get("BattleConditionAgreement"); break;
            case (int)Compare.Disagreement_e: compareName = loc.Get("BattleConditionDisagreement"); break;
            case (int)Compare.More_e: compareName = loc.Get("BattleConditionMore"); break;
            case (int)Compare.Less_e: compareName = loc.Get("BattleConditionLess"); break;
        }
        return compareName;
    }

    /// <summary>
    /// Bounds are inclusive: More_e with iParam1 10 passes 10; an unknown compare value always
    /// fails.
    /// </summary>
    public static bool checkCompare(Info info, int param) {
        switch (info.compare) {
            case (int)Compare.Agreement_e: 
                if (param == info.iParam1) { return true; }
                break;
            case (int)Compare.Disagreement_e: 
                if (param != info.iParam1) { return true; }
                break;
            case (int)Compare.More_e: 
                if (param >= info.iParam1) { return true; }
                break;
            case (int)Compare.Less_e: 
                if (param <= info.iParam1) { return true; }
                break;
        }
        return false;
    }

    /// <summary>
    /// Counts distinct ids only, since duplicates were dropped in InitData.
    /// </summary>
    public static int GetMissionUserConditionCount() {
        return _data.Count;
    }

    public static string Version {
        get { return _version; }
    }
}
