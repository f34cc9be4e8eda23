using System;
using System.Collections.Generic;

using UnityEngine;

using ObneRix;
using ObneRix.DataStream.ServerData;

using System.Runtime.Serialization;
/// <summary>
/// クエストマスターデータクラス
/// </summary>
public sealed class MissionData : DataCache {

    /// <summary> マスターデータ取得APIの名称 </summary>
    public const string apiName = "GetMissionList";

    /// <summary> データキャッシュファイル名</summary>
    private const string _filename = "Mission.dat";
    /// <summary> データキャッシュ用バージョン情報 </summary>
    private const string _dataVersion = "0.25.25";

    /// <summary>
    /// ステージ情報
    /// </summary>
    [Serializable]
    public class StageInfo {
        /// <summary>ステージID</summary>
        public string stageId;
        /// <summary>背景ID</summary>
        public string bgId;
        /// <summary>次のステージID</summary>
        public string nextStageId;
        /// <summary>戦闘テーマ楽曲ID</summary>
        public int bgmId;
        /// <summary>戦闘時間制限 【秒】</summary>
        public int battleTimeLimit;
        /// <summary>拡張パラメータ</summary>
        public string exParam;

        public void initDummy() {
            Debug.LogError("Dummy was used!!!");
            stageId = string.Empty;
            bgId = "BG_001";
            nextStageId = string.Empty;
            bgmId = 0;
            battleTimeLimit = 0;
            exParam = string.Empty;
            MasterDataManager.SetDummyUsed();
        }
    }

    /// <summary>
    /// ミッション情報
    /// </summary>
    [Serializable]
    public class Info {
        /// <summary>ミッションテキストの種別番号</summary>
        private const int missionTextFile = 300;

        /// <summary>クエストID</summary>
        public string questId;
        /// <summary>ミッションID</summary>
        public string missionId;
        /// <summary>解放されるクエストID</summary>
        public string unlockQuestId;
        /// <summary>解放されるミッションID</summary>
        public string unlockMissionId;
        /// <summary>必要石</summary>
        public uint requireStamina ;
        /// <summary>ミッション並び順</summary>
        public int missionOrder ;
        /// <summary>開始ステージID</summary>
        public string startStageId ;
        /// <summary>クエスト名</summary>
        public string missionName ;
        /// <summary>デフォルト取得フラグ</summary>
        public bool defaultMission ;
		/// <summary>初回クリア報酬</summary>
		public uint firstClearBooty;
        /// <summary>ステージ数</summary>
        public int stageNum ;
        /// <summary>ミッション難易度</summary>
        public int missionDificulty ;
        /// <summary>ステージ情報リスト</summary>
        public StageInfo[] stageList;
        /// <summary>フィールドグループID</summary>
        public string groupId;
        /// <summary>解放フィールドグループID</summary>
        public string unlockGroupId;
        /// <summary>ユーザ挑戦条件ID</summary>
        public string userConditionId;
        /// <summary>最大プレイ可能人数</summary>
        public int maxPlayer;
        /// <summary>最小プレイ可能人数</summary>
        public int minPlayer;
        /// <summary>マッチング補正値</summary>
        public int matchingAdjustValue;

        /// <summary>
        /// クエストIDとミッションIDからミッション名を取得
        /// </summary>
        /// <param name="questId">クエストID</param>
        /// <param name="missionId">ミッションID</param>
		/// <returns>ミッション名</returns>
        public string getNameFromQuestMission(string questId, string missionId) {
            uint count = UserQuestData.GetClearQuestMissionCount(questId, missionId);
            return getName(count);
        }

        private string getNameKey(uint clearCount) {
            string name = string.Format("{0}-{1}-Ref", questId, missionId);

            if (LocalizedData.ContainsText(missionTextFile, name)) {
                uint? refClearCount;
                string refName;
                if (CommonUtility.GetQuestLocalizedRefInfo(LocalizedData.GetText(missionTextFile, name), clearCount, out refClearCount, out refName)) {
                    if (refName != null) {
                        return refName;
                    }
                    clearCount = refClearCount.GetValueOrDefault(0);
                }
            }

            name = string.Format("{0}-{1}-{2}", questId, missionId, clearCount);

            if (LocalizedData.ContainsText(missionTextFile, name)) {
                return name;
            }

            if (0 < clearCount) {
                name = string.Format("{0}-{1}-Clear", questId, missionId);
                if (LocalizedData.ContainsText(missionTextFile, name)) {
                    return name;
                }
            }

            return string.Format("{0}-{1}", questId, missionId);
        }

        private string getName(uint clearCount) {
            return replaceName(LocalizedData.GetText(missionTextFile, getNameKey(clearCount)), clearCount);
        }

        private string replaceName(string text, uint clearCount) {
            if (string.IsNullOrEmpty(text)) {
                return text;
            }

            return text.Replace("${COUNT}", clearCount.ToString());
        }
    }

    /// <summary>
    /// ミッションマスター情報
    /// </summary>
    [Serializable]
    public class Data : MasterDataBase {

        /// <summary>ミッション情報数</summary>
        public int missionNum ;
        /// <summary>ミッション情報リスト</summary>
        public Info[] missionList ;

        public Data() : base() { }
        public Data(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    //-----------------------------------------------------------------
    /// <summary> ミッション難易度 </summary>
    public enum Difficurity {
        None_e,
        Easy_e,
        Normal_e,
        Hard_e,
        Expert_e,
        Max_e
    }

    /// <summary>
    /// 難易度解放ランク情報
    /// </summary>
    public struct MissonRankLimitInfo {
        public Difficurity difficurity;
        public int userLank;

        public MissonRankLimitInfo(Difficurity dif, int rank) {
            difficurity = dif;
            userLank = rank;
        }
    }
    //-----------------------------------------------------------------
    /// <summary>
    /// 保存用のデータに付けるヘッダー情報
    /// </summary>
    [Serializable]
    class MissionSaveData {
        /// <summary> クエストID </summary>
        public string questId;
        /// <summary> 保存データ </summary>
        public MissionData.Data missionData;
    }
    //-----------------------------------------------------------------
    //-----------------------------------------------------------------
    //-----------------------------------------------------------------

    /// <summary>
    /// ミッション難易度とそれを解放できるユーザランクの情報
    /// </summary>
    static readonly MissonRankLimitInfo[] missionLankInfoTable = new MissonRankLimitInfo[] {
        new MissonRankLimitInfo(Difficurity.None_e, 0),
        new MissonRankLimitInfo(Difficurity.Easy_e, 1),
        new MissonRankLimitInfo(Difficurity.Normal_e, 10),
        new MissonRankLimitInfo(Difficurity.Hard_e, 25),
        new MissonRankLimitInfo(Difficurity.Expert_e, 50)};

    //-----------------------------------------------------------------
    static Dictionary<string, Data> _mlist = new Dictionary<string, Data>();
    static bool _isDataBreak = false;

    public static void Clear() {
        _mlist.Clear();
    }

    /// <summary>
    /// 解放に必要なユーザランクを取得
    /// </summary>
    /// <param name="dif">解放したい難易度</param>
    /// <returns>ユーザランク</returns>
    public static int getMissionNeedLevel(int dif) {
        int maxNum = missionLankInfoTable.Length;

        if (0 >= dif || dif >= maxNum) return 0;

        int needRank = missionLankInfoTable[dif].userLank;
        return needRank;
    }

    /// <summary>
    /// ミッション難易度の数を取得
    /// </summary>
    /// <returns>難易度の数</returns>
    public static int getMissionDifficurityNum() {
        return missionLankInfoTable.Length;
    }

    /// <summary>
    /// クエストマスターデータを取得
    /// </summary>
    /// <returns>取得したミッション情報クラス</returns>
    public static Data getMissionData(string questId) {
        return _mlist.ContainsKey(questId) ? _mlist[questId] : null;
    }

    /// <summary>
    /// ミッション情報関数
    /// </summary>
    /// <param name="questId">クエストID</param>
    /// <param name="missionId">ミッションID</param>
    /// <returns></returns>
    public static Info getMissionInfo(string questId, string missionId) {
        Data mdata = _mlist.ContainsKey(questId) ? _mlist[questId] : null;
        if (mdata == null || mdata.missionList == null) return null;

        Info rtnInfo = null;
        foreach (Info info in mdata.missionList) {
            if (info == null) continue;

            if (info.missionId == missionId) {
                rtnInfo = info;
                break;
            }
        }

        return rtnInfo;
    }

    /// <summary>
    /// 指定したミッションリストを取得
    /// </summary>
    /// <param name="questId">ミッションのリストを取りたいクエストのID</param>
    /// <returns>受け取ったクエストIDに対応するクエストのミッションリスト</returns>
    public static Info[] getMissionList(string questId) {
        if (_mlist.ContainsKey(questId) == false) {
			if (Debug.isDebugBuild) {
				Debug.LogWarning(questId + " not contains in MissionList");
			}
			return null;
		}
        Data data = _mlist[questId];

        return data.missionList;
    }

	public static void setData(string questId, Data data) {
        data = data.ConvertDeflate<Data>();
        if (data == null) return;

		if (_mlist.ContainsKey(questId)) {
			Data saveData = _mlist[questId];
			if (saveData.version.Equals(data.version)) {
				Debug.LogWarning("same version: " + questId);
				return; //if data is same, not update
			} else {
				_mlist.Clear();
			}
		}

		if (Debug.isDebugBuild) {
			//V1.25モザイクの問題対応
			//unity3d 0.2.19ではモザイクが起きたが、彩色フォント削除により、現象がなくなった
			//念のためマスター取得の時点でnull情報で上書き
			foreach(Info info in data.missionList) {
				info.missionName = null;
			}
		}

		_mlist.Add(questId, data);
	}

    /// <summary>
    /// クエストマスターデータを保存
    /// </summary>
    /// <returns>保存処理の成否</returns>
    public static bool save() {
		if (_isDataBreak)
            return false;

        Dictionary<string, Data>.KeyCollection keySet = _mlist.Keys;
        int dataNum = keySet.Count;
        int count = 0;
        MissionSaveData[] saveDataArray = new MissionSaveData[dataNum];
        saveDataArray = new MissionSaveData[dataNum];

        foreach (string key in keySet) {
            MissionSaveData sdata = new MissionSaveData();
            sdata.questId = key;
            sdata.missionData = _mlist[key];

            saveDataArray[count] = sdata;
            count++;
        }

        return dataSave(_filename, _dataVersion, saveDataArray, DataCache.TargetDir.LibraryCaches_e);
    }

    /// <summary>
    /// クエストマスターデータをロード
    /// </summary>
    /// <returns>ロード処理の成否</returns>
    public static bool load() {
        Clear(); //global data

        SaveData saveData = dataLoad(_filename, DataCache.TargetDir.LibraryCaches_e);
        if (saveData == null) return false;

        MissionSaveData[] saveDataArray = null;

        if (saveData.version.Equals(_dataVersion)) {
            saveDataArray = DataCache.deserialize(saveData.data) as MissionSaveData[];
        }

        if (saveDataArray == null) return false;

        foreach (MissionSaveData sdata in saveDataArray) {
            setData(sdata.questId, sdata.missionData);
        }

        return true;
    }

#region Debug
#if UNITY_EDITOR || UNITY_DEBUG || DEBUG
    /// <summary>
    /// データをランダム破壊
    /// </summary>
    /// <param name="checkList"></param>
    public static void BreakData(Dictionary<string, bool> checkList) {
        if (null == checkList || 0 >= checkList.Count || !Debug.isDebugBuild) {
            return;
        }

        System.Random random = new System.Random();
        Dictionary<string, Data>.KeyCollection keyCollection = _mlist.Keys;

        Info info = null;
        Data data = null;
        bool isBreak = false;
        foreach (string key in keyCollection) {
            data = _mlist[key];
            for (int i = 0; i < data.missionNum; ++i) {
                info = data.missionList[i];
                if (checkList.TryGetValue("missionId", out isBreak)) {
                    if (isBreak) {
                        info.missionId = null;
                    }
                }
                if (checkList.TryGetValue("unlockQuestId", out isBreak)) {
                    if (isBreak) {
                        info.unlockQuestId = null;
                    }
                }
                if (checkList.TryGetValue("unlockMissionId", out isBreak)) {
                    if (isBreak) {
                        info.unlockMissionId = null;
                    }
                }
                if (checkList.TryGetValue("requireStamina", out isBreak)) {
                    if (isBreak) {
                        info.requireStamina = (uint)random.Next(0, 10000);
                    }
                }
                if (checkList.TryGetValue("missionOrder", out isBreak)) {
                    if (isBreak) {
                        info.missionOrder = random.Next(-10000, 10000);
                    }
                }
                if (checkList.TryGetValue("startStageId", out isBreak)) {
                    if (isBreak) {
                        info.startStageId = null;
                    }
                }
                if (checkList.TryGetValue("missionName", out isBreak)) {
                    if (isBreak) {
                        info.missionName = null;
                    }
                }
                if (checkList.TryGetValue("defaultMission", out isBreak)) {
                    if (isBreak) {
                        info.defaultMission = false;
                    }
                }
                if (checkList.TryGetValue("firstClearBooty", out isBreak)) {
                    if (isBreak) {
                        info.firstClearBooty = (uint)random.Next(0, 10000);
                    }
                }
                if (checkList.TryGetValue("stageNum", out isBreak)) {
                    if (isBreak) {
                        info.stageNum = random.Next(-10000, 10000);
                    }
                }
                if (checkList.TryGetValue("missionDificulty", out isBreak)) {
                    if (isBreak) {
                        info.missionDificulty = random.Next(-10000, 10000);
                    }
                }
            }
        }

        _isDataBreak = true;
    }

    /// <summary>
    /// データ中のStageListだけをランダム破壊
    /// </summary>
    /// <param name="checkList"></param>
    public static void BreakStageList(Dictionary<string, bool> checkList) {
        if (null == checkList || 0 >= checkList.Count || !Debug.isDebugBuild) {
            return;
        }

        System.Random random = new System.Random();
        Dictionary<string, Data>.KeyCollection keyCollection = _mlist.Keys;

        Info info = null;
        Data data = null;
        StageInfo stageInfo = null;
        bool isBreak = false;
        foreach (string key in keyCollection) {
            data = _mlist[key];
            for (int i = 0; i < data.missionNum; ++i) {
                info = data.missionList[i];
                if (null != info.stageList) {
                    for (int j = 0; j < info.stageList.Length; ++j) {
                        stageInfo = info.stageList[j];
                        if (checkList.TryGetValue("stageId", out isBreak)) {
                            if (isBreak) {
                                stageInfo.stageId = null;
                            }
                        }
                        if (checkList.TryGetValue("bgId", out isBreak)) {
                            if (isBreak) {
                                stageInfo.bgId = null;
                            }
                        }
                        if (checkList.TryGetValue("nextStageId", out isBreak)) {
                            if (isBreak) {
                                stageInfo.nextStageId = null;
                            }
                        }
                        if (checkList.TryGetValue("bgmId", out isBreak)) {
                            if (isBreak) {
                                stageInfo.bgmId = random.Next(-10000, 10000);
                            }
                        }
                        if (checkList.TryGetValue("battleTimeLimit", out isBreak)) {
                            if (isBreak) {
                                stageInfo.battleTimeLimit = random.Next(-10000, 10000);
                            }
                        }
                    }
                }
            }
        }

        _isDataBreak = true;
    }
#endif
#endregion

    /// <summary>
    /// マスターデータが保持されているか。
    /// </summary>
    public static bool IsValidData {
        get { return (null != _mlist && 0 < _mlist.Count); }
    }
}
