/*
 * Caches raid monster bonus entries by raid ID and then by monster ID, and serves the entries of
 * the currently selected raid. Data enters through InitData, either from the saved cache file
 * (load, or loadAsync followed by polling waitload) or from JSON through Apply. InitData turns
 * each entry's battle status rate string into a float dictionary, rebuilds the lookup and can save
 * it back. setRaidId copies one raid's entries into a current list that inData and the getters
 * read, and clearRaidId empties that list. All state is static and shared, and any InitData run
 * drops the current selection, so setRaidId must be called again after a reload.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SerializationInfo = System.Runtime.Serialization.SerializationInfo;
using StreamingContext = System.Runtime.Serialization.StreamingContext;
using UnityEngine;
using LitJson;
using ObneRix.DataStream.ServerData;


public class RaidMonsterBonusData : DataCache {
	// -----------------------------------------------
	#region デフォルトクラス

	[System.Serializable]
	public class Info {
		public string						raidId;

		/// <summary>モンスターID.</summary>	
		public uint							monsterId;

		/// <summary>ボーナス倍率(メイン属性).</summary>	
		public float						mainBonusRate;

		/// <summary>ボーナス倍率(サブ属性).</summary>	
		public float						subBonusRate;

		/// <summary>出現時キャラのレベル攻略対象倍率.</summary>	
		public string						encounterRate;

		/// <summary>降臨キャラの戦闘ステータス倍率.</summary>	
		public string						battleStatusRate;

		/// <summary>
		/// InitData fills this from battleStatusRate, split with the '|' and '=' separators, only
		/// when it is still null.
		/// </summary>
		public Dictionary<string, float>	battleStatusRateDict;
	}

	[System.Serializable]
	public class Data : MasterDataBase {
		/// <summary>
		/// ToJson sets this to the length of bonusList; InitData never reads it.
		/// </summary>
		public int				bonusNum;
		public Info[]			bonusList;

		public Data(){}
		public Data(SerializationInfo info, StreamingContext context): base(info, context){}
	}
	#endregion // デフォルトクラス

	#region 内部キー定義

	/// <summary>
	/// 降臨ボーナス－戦闘ステータス倍率（攻撃力）
	/// </summary>
	public const string					BATTLE_STATUS_RATE_KEY_MAIN_ATK = "MAIN_ATK";

	/// <summary>
	/// 降臨ボーナス－戦闘ステータス倍率（防御力）
	/// </summary>
	public const string					BATTLE_STATUS_RATE_KEY_MAIN_DEF = "MAIN_DEF";

	/// <summary>
	/// 降臨ボーナス－戦闘ステータス倍率（生命力）
	/// </summary>
	public const string					BATTLE_STATUS_RATE_KEY_MAIN_HP = "MAIN_HP";

	/// <summary>
	/// 降臨ボーナス－戦闘ステータス倍率（攻撃力）
	/// </summary>
	public const string					BATTLE_STATUS_RATE_KEY_SUB_ATK = "SUB_ATK";

	/// <summary>
	/// 降臨ボーナス－戦闘ステータス倍率（防御力）
	/// </summary>
	public const string					BATTLE_STATUS_RATE_KEY_SUB_DEF = "SUB_DEF";

	/// <summary>
	/// 降臨ボーナス－戦闘ステータス倍率 (生命力)
	/// </summary>
	public const string					BATTLE_STATUS_RATE_KEY_SUB_HP = "SUB_HP";

	/// <summary>
	/// 降臨ボーナス－戦闘ステータス倍率（攻撃力）
	/// </summary>
	public const string					BATTLE_STATUS_RATE_KEY_ATK = "ATK";

	/// <summary>
	/// 降臨ボーナス－戦闘ステータス倍率（防御力）
	/// </summary>
	public const string					BATTLE_STATUS_RATE_KEY_DEF = "DEF";

	/// <summary>
	/// 降臨ボーナス－戦闘ステータス倍率 (生命力)
	/// </summary>
	public const string					BATTLE_STATUS_RATE_KEY_HP = "HP";

	/// <summary>
	/// 降臨ボーナス－戦闘ステータス倍率キー　ボーナス属性プレフィックス
	/// </summary>
	public const string					BATTLE_STATUS_RATE_KEY_MAIN_PREFIX = "MAIN_";

	/// <summary>
	/// 降臨ボーナス－戦闘ステータス倍率キー　サブ属性プレフィックス
	/// </summary>
	public const string					BATTLE_STATUS_RATE_KEY_SUB_PREFIX = "SUB_";

	#endregion // 内部キー定義

	public const string					apiName = "GetRaidMonsterBonusList";
	/// <summary>
	/// キャッシュファイル名.
	/// </summary>
	private const string					_filename		= "RaidMonsterBonusList.dat";
	/// <summary>
	/// Stored with the cache file and compared on both load paths, so a file saved under any other
	/// version string is treated as a failed load.
	/// </summary>
	private const string					_dataVersion	= "0.12.12";
	private static string					_version		= string.Empty;
	/// <summary>
	/// Outer key is raidId and inner key is monsterId; a monster may appear under several raids but
	/// only once per raid.
	/// </summary>
	private static Dictionary<string, Dictionary<uint, Info>>
											_data			= new Dictionary<string, Dictionary<uint, Info>>();
	/// <summary>
	/// Shared by loadAsync and waitload, so only one asynchronous load can be tracked at a time.
	/// </summary>
	private static AsyncState				_stateObject	= new AsyncState();
	// 現在フィーバー対象中のモンスターだけ
	private static Dictionary<uint, Info>	_currentInfoList = new Dictionary<uint, Info>();

	public static void InitData(Data data, bool bSave = true)
	{
		// キャッシュに保存
		data = data.ConvertDeflate<Data>();
		_version = data.version;
		// Any previously selected raid is dropped here, so inData returns false for every monster
		// until setRaidId runs again.
		_currentInfoList.Clear();
		
		// ----------------------------------------------
		_data.Clear();
		Dictionary<uint, Info>		d = null;
		foreach (Info info in data.bonusList)
		{
			d = null;
			// Entries that already carry a dictionary keep it, and the string is not parsed again.
			if (null == info.battleStatusRateDict)
			{
				Dictionary<string, string>
						dict	= CommonUtility.decodeGeneralStrOptionParam(info.battleStatusRate, '|', '=');
				info.battleStatusRateDict	= CommonUtility.dictionaryValueToFloat(dict);
			}
			if (!_data.TryGetValue(info.raidId, out d))
			{
				d = new Dictionary<uint, Info>();
				_data.Add(info.raidId, d);
			}
			// For a repeated monsterId within one raid the first entry is kept, and later ones are
			// logged and discarded.
			if (d.ContainsKey(info.monsterId))
			{
				Debug.LogError("RaidMonsterBonusData: monsterId " + info.monsterId + " is already");
			}
			else
			{
				d.Add(info.monsterId, info);
			}
		}

		if (bSave)
		{
			DataCache.dataSave(_filename, _dataVersion, data, DataCache.TargetDir.LibraryCaches_e, false);
		}
	}

	/// <summary>
	/// Flattens every raid's entries into one array in dictionary enumeration order; with no data
	/// loaded it returns an empty array.
	/// </summary>
	public static Info[] GetAllInfoList()
	{
		List<Info>		l	= new List<Info>();
		Dictionary<string, Dictionary<uint, Info>>.ValueCollection	vc = _data.Values;
		if (null == vc)
			return null;

		foreach (Dictionary<uint, Info> d in vc)
		{
			Dictionary<uint, Info>.ValueCollection	vc2	= d.Values;
			if (null == vc2)
				continue;

			foreach (Info info in vc2)
			{
				l.Add(info);
			}
		}

		return l.ToArray();
	}

	// ----------------------------------------------

	/// <summary>
	/// 同期ロード
	/// 帰り値は　成功　true / 失敗　false
	/// エラー時はサーバーから読み込むようにすること 
	/// </summary>
	public static bool load()
	{
		// Size of 4 * 1024 * 1024 = 4,194,304 bytes, passed on to dataLoad.
		int					nSize = 1024 * 1024 * 4;
		SaveData			saveData;
		RaidMonsterBonusData.Data	data = null;
			
		// 通常の端末上ファイルからのロード
		saveData = DataCache.dataLoad(_filename, DataCache.TargetDir.LibraryCaches_e, nSize);
		if (null == saveData)
			return false;

		// On a version mismatch data stays null, so the method returns false without
		// deserializing.
		if (saveData.version.Equals(_dataVersion))
		{
			data	= DataCache.deserialize(saveData.data) as RaidMonsterBonusData.Data;
		}
		if (null == data)
			return false;
					
		// bSave keeps its default of true, so the data just read is written back to the same cache
		// file.
		InitData(data);

		return true;
	}

	/// <summary>
	/// 非同期ロード
	/// </summary>
	/// <returns>true 必要 / false 不要でした</returns>
	public static bool	loadAsync()
	{
		// 通常の端末上ファイルからのロード
		return DataCache.dataLoadAsync(_filename, DataCache.TargetDir.LibraryCaches_e, _stateObject);
	}

	/// <summary>
	/// (回避策)データロードマルチスレッド待ち
	/// </summary>
	/// <returns>終了したら1 / エラーで-1 / 待ちは0が返ります</returns>
	public static int	waitload()
	{
		RaidMonsterBonusData.Data	data = null;
		// Returns 0 while the background read is still running; callers poll until the result is 1
		// or -1.
		if (!DataCache.waitLoadAsync(_stateObject))
			return 0;
		
		SaveData	saveData	= DataCache.dataLoadAsyncEnd(_stateObject);
		if (null == saveData)
			return -1;

		if (saveData.version.Equals(_dataVersion))
		{
			data	= DataCache.deserialize(saveData.data) as RaidMonsterBonusData.Data;
		}
		if (null == data)
			return -1;
					
		// As in load, this rebuilds the lookup and saves the file again.
		InitData(data);

		return 1;
	}

	/// <summary>
	/// モンスターIDが現在のボーナス対象か判定
	/// </summary>
	/// <param name="monsterId"></param>
	public static bool inData(uint monsterId)
	{
		return _currentInfoList.ContainsKey(monsterId);
	}

	// -----------------------------------------------
	#region PUBLIC INTERFACE

	/// <summary>
	/// 現在有効であるフェスイベントIDを設定する
	/// </summary>
	/// <param name="raidId">降臨ボスID(nil可)</param>
	public static void			setRaidId(string raidId)
	{
		if (null == raidId)
			return;

		Dictionary<uint, Info>		d = null;
		if (!_data.TryGetValue(raidId, out d))
			return;

		// Entries are merged rather than replacing the whole list, so monsters chosen for other
		// raids stay active until clearRaidId.
		foreach (KeyValuePair<uint, Info> pair in d)
		{
			// An already selected monsterId is replaced by this raid's entry, so calling this twice
			// for the same or an overlapping raid without clearRaidId first keeps the latest entry.
			_currentInfoList[pair.Key] = pair.Value;
		}
	}

	/// <summary>
	/// 現在有効であるフェスイベントIDを削除する
	/// </summary>
	public static void			clearRaidId()
	{
		_currentInfoList.Clear();
	}

	// ----------------------------------------------

	public static Info GetMonsterBonusData(uint monsterId)
	{
		// Checking first avoids the KeyNotFoundException the indexer throws for an absent key.
		if (!inData(monsterId))
			return null;

		return _currentInfoList[monsterId];
	}

	/// <summary>
	/// Returns 0 both for a monster that is not currently active and for one whose stored rate is
	/// 0; callers cannot tell these apart from the value alone.
	/// </summary>
	public static float GetMainBonusRate(uint monsterId)
	{
		Info info = GetMonsterBonusData(monsterId);
		if (info == null)
			return 0f;

		return info.mainBonusRate;
	}

	public static float GetSubBonusRate(uint monsterId)
	{
		Info info = GetMonsterBonusData(monsterId);
		if (info == null)
			return 0f;

		return info.subBonusRate;
	}

	/// <summary>
	/// CPユーザ用：データを破壊する
	/// ※リリースビルドでは実行されません
	/// </summary>
	/// <param name="checkList"></param>
	public static void BreakData(Dictionary<string, bool> checkList)
	{
		// Returns at once in release builds, with an empty or null checklist, or when no flag is
		// set to true for any field.
		if (checkList == null || checkList.Count <= 0 || !Debug.isDebugBuild) {
			return;
		}

		bool flg = false;
		Info[] list = GetAllInfoList();
		if (list == null) {
			return;
		}

		var rand = new System.Random();
		int num	 = list.Length;
		Info info = null;
		for (int i = 0; i < num; i++) 
		{
			info = list[i];
			if (checkList.TryGetValue("raidId", out flg) && flg)
			{
				info.raidId = null;
			}

			if (checkList.TryGetValue("monsterId", out flg) && flg)
			{
				// Random IDs fall in the range 0 to 9999, so two entries in one raid can collide;
				// the rebuild below logs the second one and drops it.
				info.monsterId = (uint)rand.Next(10000);
			}

			if (checkList.TryGetValue("mainBonusRate", out flg) && flg)
			{
				// Gives a rate in the range 0 up to but not including 100.
				info.mainBonusRate = (float)rand.NextDouble() * 100f;
			}

			if (checkList.TryGetValue("subBonusRate", out flg) && flg)
			{
				info.subBonusRate = (float)rand.NextDouble() * 100f;
			}
		}

		// ----------------------------------------------
		_currentInfoList.Clear();
		// The scrambled entries are re-indexed without re-parsing battleStatusRate, and the
		// current selection is cleared.
		_data.Clear();
		Dictionary<uint, Info>		d = null;
		foreach (Info info2 in list)
		{
			if (null != info2.raidId && !_data.TryGetValue(info2.raidId, out d))
			{
				d = new Dictionary<uint, Info>();
				_data.Add(info2.raidId, d);
			}
			if (null != d)
			{
				if (d.ContainsKey(info2.monsterId))
				{
					Debug.LogError("RaidMonsterBonusData: monsterId " + info2.monsterId + " is already");
				}
				else
				{
					d.Add(info2.monsterId, info2);
				}
			}
		}
	}
	
	/// <summary>
	/// bSave is false, so JSON input replaces the in-memory data without touching the cache file;
	/// JSON without a bonusList is ignored.
	/// </summary>
	public static void Apply(string json)
	{
		Data data = JsonMapper.ToObject<Data>(json);
		if (data != null && data.bonusList != null) {
			InitData(data, false);
		}
	}

	/// <summary>
	/// The Data object is newly built, so its version is left at its default rather than taken from
	/// _version.
	/// </summary>
	public static string ToJson()
	{
		// ---------------------------------------------------------
		if (null == _data)
			return string.Empty;

		Data data = new Data();
		data.bonusList	= GetAllInfoList();
		data.bonusNum	= data.bonusList.Length;

		// ---------------------------------------------------------

		return JsonMapper.ToJson(data);
	}

	/// <summary>
	/// Counts raid IDs in the outer dictionary, not monsters.
	/// </summary>
	public static int GetAvatarIDCount()
	{
		return _data.Count;
	}

	/// <summary>
	/// Holds the version from the last InitData call, and an empty string before any data has been
	/// loaded.
	/// </summary>
	public static string Version {
		get {
			return _version;
		}
	}
	#endregion
}
