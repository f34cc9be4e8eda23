/*
 * Keeps per-event monster bonus master data in static tables and answers rate queries for the
 * event or events currently selected. Data arrives either from the local cache file through load,
 * or loadAsync then repeated waitload calls, or from an API JSON string through Apply, and every
 * path ends in InitData. InitData groups entries by eventId and then by monsterId, parses each
 * entry's battleStatusRate text into a float lookup, and clears the current selection. Callers
 * must then call setEventId before inData, GetMonsterBonusData or the rate getters return anything
 * but null or 0.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ObneRix.DataStream.ServerData;

/// <summary>
/// イベントに紐づいたモンスター増減数量のマスターデータ.
/// </summary>
public class EventMonsterBonusData : DataCache
{
	public const string apiName = "GetEventMonsterBonusList";

	// @li BATTLE_STATUS_RATE_KEY_MAIN_ATK:MAIN_ATK
	public const string BATTLE_STATUS_RATE_KEY_MAIN_ATK = "MAIN_ATK";

	// @li BATTLE_STATUS_RATE_KEY_MAIN_DEF:MAIN_DEF
	public const string BATTLE_STATUS_RATE_KEY_MAIN_DEF = "MAIN_DEF";

	// @li BATTLE_STATUS_RATE_KEY_MAIN_HP:MAIN_HP
	public const string BATTLE_STATUS_RATE_KEY_MAIN_HP  = "MAIN_HP";

	// @li BATTLE_STATUS_RATE_KEY_SUB_ATK:SUB_ATK
	public const string BATTLE_STATUS_RATE_KEY_SUB_ATK  = "SUB_ATK";

	// @li BATTLE_STATUS_RATE_KEY_SUB_DEF:SUB_DEF
	public const string BATTLE_STATUS_RATE_KEY_SUB_DEF  = "SUB_DEF";

	// @li BATTLE_STATUS_RATE_KEY_SUB_HP:SUB_HP
	public const string BATTLE_STATUS_RATE_KEY_SUB_HP   = "SUB_HP";

	// @li BATTLE_STATUS_RATE_KEY_ATK:ATK
	public const string BATTLE_STATUS_RATE_KEY_ATK = "ATK";

	// @li BATTLE_STATUS_RATE_KEY_DEF:DEF
	public const string BATTLE_STATUS_RATE_KEY_DEF = "DEF";

	// @li BATTLE_STATUS_RATE_KEY_HP:HP
	public const string BATTLE_STATUS_RATE_KEY_HP = "HP";

	// @li BATTLE_STATUS_RATE_KEY_MAIN_PREFIX:"MAIN_"
	public const string BATTLE_STATUS_RATE_KEY_MAIN_PREFIX = "MAIN_";

	// @li BATTLE_STATUS_RATE_KEY_SUB_PREFIX:"SUB_"
	public const string BATTLE_STATUS_RATE_KEY_SUB_PREFIX = "SUB_";

	/// <summary>
	/// File in the caches directory that InitData writes and load, loadAsync and waitload read
	/// back.
	/// </summary>
	private const string _filename    = "EventMonsterBonusList.dat";		//!< ローカルファイル保存用.
	/// <summary>
	/// Saved with the file and compared on load, so changing this string makes every previously
	/// cached file fail to load until fresh data is saved.
	/// </summary>
	private const string _dataVersion = "0.20.20"; //!< プログラム中でのデータのバージョン.

	/// <summary>
	/// Taken from the data passed to InitData and exposed through Version, separate from the
	/// program-side _dataVersion.
	/// </summary>
	private static string _version = string.Empty;									//!< データのバージョン.

	/// <summary>
	/// イベント毎のモンスター増減データ.
	/// </summary>
	private static Dictionary<string, Dictionary<uint, EventMonsterBonusData.Info>> _data = new Dictionary<string, Dictionary<uint, EventMonsterBonusData.Info>>();

	/// <summary>
	/// Shared by loadAsync and waitload, so only one asynchronous load of this file can be tracked
	/// at a time.
	/// </summary>
	private static AsyncState _stateObject = new AsyncState();

	/// <summary>
	/// Merged view of the events chosen through setEventId, keyed by monsterId, and the only table
	/// that inData and the rate getters consult.
	/// </summary>
	private static Dictionary<uint, EventMonsterBonusData.Info> _currentInfoList = new Dictionary<uint, EventMonsterBonusData.Info>();

	/// <summary>
	/// 初期データ設定.
	/// </summary>
	/// <param name="data">データ本体.</param>
	/// <param name="bSave">保存を行う場合はtrue.</param>
	public static void InitData(Data data, bool bSave = true) {
		// The incoming object is replaced by its ConvertDeflate result, and everything below,
		// including the saved copy, uses that converted object.
		data = data.ConvertDeflate<EventMonsterBonusData.Data>();

		// Reset both tables so a reload drops events that are missing from the new data, and the
		// selection must be made again with setEventId afterwards.
		_version = data.version;

		// 一旦撤廃
		_currentInfoList.Clear();
		// Also cleared so that the selection does not keep Info objects from the previous load.
		_data.Clear();
		// The event group for the current entry, filled by the TryGetValue call below.
		Dictionary<uint, EventMonsterBonusData.Info> dictUnit = null;
		// Entries are taken in list order, so when a monsterId repeats inside one event the first
		// one is kept.
		foreach( EventMonsterBonusData.Info info in data.bonusList ){
			dictUnit = null;

			// キャッシュ
			if( info.battleStatusRateDict == null ){
				// Builds the float lookup once from the raw text, using '|' and '=' as separators.
				// An entry that already carries a lookup, for example one deserialized with it, is
				// left as it is.
				Dictionary<string, string> workBattleStatusRateDict = CommonUtility.decodeGeneralStrOptionParam(info.battleStatusRate, '|', '=');
				info.battleStatusRateDict = CommonUtility.dictionaryValueToFloat(workBattleStatusRateDict);
			}

			// Creates the event group the first time an eventId appears.
			if( !_data.TryGetValue(info.eventId, out dictUnit) ){
				dictUnit = new Dictionary<uint, EventMonsterBonusData.Info>();
				_data.Add(info.eventId, dictUnit);
			}

			// A repeated monsterId within the same event is logged and skipped, and the rest of
			// the load goes on.
			if(dictUnit.ContainsKey(info.monsterId)){
				Debug.LogError("EventMonsterBonusData: monsterId " + info.monsterId + " is already");
				continue;
			}

			dictUnit.Add(info.monsterId, info);
		}

		// load and waitload pass false, so reading the cache never rewrites the file it just read.
		if (bSave)
		{
			dataSave(_filename, _dataVersion, data, DataCache.TargetDir.LibraryCaches_e);
		}
	}

	/// <summary>
	/// 累積している全情報を取得.
	/// </summary>
	/// <returns>EventMonsterBonusData.Info[]型.</returns>
	public static EventMonsterBonusData.Info[] GetAllInfoList() {
		// Flattens every event group into one array of the stored Info objects themselves, so
		// changes made through it also change the tables.
		List<EventMonsterBonusData.Info> listInfo = new List<EventMonsterBonusData.Info>();

		Dictionary<string, Dictionary<uint, EventMonsterBonusData.Info>>.ValueCollection valueDict = _data.Values;
		if( valueDict == null ){
			return null;
		}

		// イベント毎
		foreach( Dictionary<uint, EventMonsterBonusData.Info> allMonsterDict in valueDict ){
			Dictionary<uint, EventMonsterBonusData.Info>.ValueCollection valueAllMonsterDict = allMonsterDict.Values;
			if( valueAllMonsterDict == null ){
				continue;
			}

			// モンスターID
			foreach( EventMonsterBonusData.Info info in valueAllMonsterDict ){
				listInfo.Add(info);
			}
		}

		// Returns an empty array when nothing is loaded.
		return listInfo.ToArray();
	}

	/// <summary>
	/// Serverからダウンロードしておいた同期版のデータの読み込み.
	/// </summary>
	/// <returns>データの読み込みに成功すればtrue、さもなくばfalse.</returns>
	public static bool load ()
	{
		DataCache.SaveData saveData;
		Data data = null;
		// Synchronous read of the cached file, which fails with false when the file cannot be
		// read.
		saveData = dataLoad(_filename, DataCache.TargetDir.LibraryCaches_e);
		if (saveData == null)
		{
			return false;
		}

		bool bSave = false;
		// A version mismatch leaves data null, so an outdated cache is reported as a failure and
		// is not parsed.
		if (saveData.version.Equals(_dataVersion))
		{
			data = deserialize(saveData.data) as Data;
		}
		if (data == null)
		{
			return false;
		}

		InitData(data, bSave);

		return true;
	}


	/// <summary>
	/// Serverからダウンロードしておいた非同期版のデータの読み込み.
	/// </summary>
	/// <returns>データの読み込みに成功すればtrue、さもなくばfalse.</returns>
	public static bool loadAsync ()
	{
		// Only starts the read. The result is picked up by polling waitload.
		return dataLoadAsync(_filename, DataCache.TargetDir.LibraryCaches_e, _stateObject);
	}
	
	/// <summary>
	/// 非同期データのロード待ち.
	/// </summary>
	/// <returns>ロード完了なら1、ロード中は0、エラー時は-1を返す.</returns>
	public static int waitload ()
	{
		DataCache.SaveData saveData;
		Data data = null;
		
		// Still pending, so the caller should call again later.
		if (!waitLoadAsync(_stateObject))
		{
			return 0;
		}
		
		// Collects the finished read, and -1 covers both an unreadable file and a version mismatch
		// below.
		saveData = dataLoadAsyncEnd(_stateObject);
		if (saveData == null)
		{
			return -1;
		}

		bool bSave = false;
		if (saveData.version.Equals(_dataVersion))
		{
			data = deserialize(saveData.data) as Data;
		}
		if (data == null)
		{
			return -1;
		}
		
		// Applied without saving, as in load.
		InitData(data, bSave);
		
		return 1;
	}

	/// <summary>
	/// モンスターIDがデータに含まれているか.
	/// </summary>
	/// <param name="monsterId">monsterId.</param>
	public static bool inData(uint monsterId) {
		// Checks only the selected events, so this returns false for every id until setEventId has
		// been called after the last InitData.
		return _currentInfoList.ContainsKey(monsterId);
	}

	/// <summary>
	/// 現在有効なイベントにすっ.
	/// </summary>
	/// <param name="eventId">イベントID.</param>
	public static void setEventId(string eventId) {
		// A null or unknown eventId leaves the current selection unchanged.
		if( eventId == null ){
			return;
		}

		Dictionary<uint, EventMonsterBonusData.Info> dictUnit = null;
		if( !_data.TryGetValue(eventId, out dictUnit) ){
			return;
		}

		// Merges into the selection without clearing it, so several events can be active at once,
		// and a monsterId present in two events takes the later call's entry. Use clearEventId
		// first to switch rather than add.
		foreach( KeyValuePair<uint, EventMonsterBonusData.Info> kv in dictUnit ){
			_currentInfoList[kv.Key] = kv.Value;
		}
	}

	/// <summary>
	/// 現在有効なイベントをクリア.
	/// </summary>
	public static void clearEventId() {
		_currentInfoList.Clear();
	}

	/// <summary>
	/// 現在有効なイベントに紐づくモンスター情報を取得する.
	/// </summary>
	/// <returns>EventMonsterBonusData.Info[] 型.</returns>
	public static EventMonsterBonusData.Info[] GetCurrentMonsterList() {
		// Sized from the selection, so with nothing selected this returns an empty array, not
		// null.
		EventMonsterBonusData.Info[] listInfo = new EventMonsterBonusData.Info[ _currentInfoList.Count ];
		if( _currentInfoList.Count > 0 ){
			_currentInfoList.Values.CopyTo(listInfo, 0);
		}

		return listInfo;
	}

	/// <summary>
	/// 現在有効なイベントからmonsterIdをkeyに情報を取得する.
	/// </summary>
	public static EventMonsterBonusData.Info GetMonsterBonusData(uint monsterId) {
		// Null means the monster is absent from every selected event.
		if ( ! inData(monsterId)) {
			return null;
		}

		return _currentInfoList[monsterId];
	}

	/// <summary>
	/// Returns the MAIN_ATK value from the parsed battleStatusRate, or 0 when the monster is not
	/// selected or its text has no MAIN_ATK pair. With the sample text on Info the result would be
	/// 0.125.
	/// </summary>
	public static float GetMainBattleStatusRate(uint monsterId) {
		Info monsterBonusData = GetMonsterBonusData(monsterId);
		if (monsterBonusData == null) return 0;
		if (! monsterBonusData.battleStatusRateDict.ContainsKey(BATTLE_STATUS_RATE_KEY_MAIN_ATK)) return 0;
		return monsterBonusData.battleStatusRateDict[BATTLE_STATUS_RATE_KEY_MAIN_ATK];
	}

	/// <summary>
	/// Same lookup as GetMainBattleStatusRate but with the SUB_ATK key, and 0 in the same cases.
	/// </summary>
	public static float GetSubBattleStatusRate(uint monsterId) {
		Info monsterBonusData = GetMonsterBonusData(monsterId);
		if (monsterBonusData == null) return 0;
		if (! monsterBonusData.battleStatusRateDict.ContainsKey(BATTLE_STATUS_RATE_KEY_SUB_ATK)) return 0;
		return monsterBonusData.battleStatusRateDict[BATTLE_STATUS_RATE_KEY_SUB_ATK];
	}

	/// <summary>
	/// Returns the raw stored value, 0 when not selected, with no percentage conversion done here.
	/// </summary>
	public static float GetMainBonusRate(uint monsterId) {
		Info monsterBonusData = GetMonsterBonusData(monsterId);
		if (monsterBonusData == null) return 0;
		return monsterBonusData.mainBonusRate;
	}

	/// <summary>
	/// Raw subBonusRate of the selected entry, or 0 when the monster is not selected.
	/// </summary>
	public static float GetSubBonusRate(uint monsterId) {
		Info monsterBonusData = GetMonsterBonusData(monsterId);
		if (monsterBonusData == null) return 0;
		return monsterBonusData.subBonusRate;
	}
	
	/// <summary>
	/// Raw comboBonusRate of the selected entry, or 0 when the monster is not selected.
	/// </summary>
	public static float GetComboBonusRate(uint monsterId) {
		Info monsterBonusData = GetMonsterBonusData(monsterId);
		if (monsterBonusData == null) return 0;
		return monsterBonusData.comboBonusRate;
	}

	/// <summary>
	/// ExcellTestModeデータ書き換え
	/// </summary>
	/// <param name="checkList">key:Column名、Value:壊すフラグ.</param>
	public static void BreakData(Dictionary<string, bool> checkList)
	{
		// Does nothing for an empty list and outside debug builds.
		if ((null == checkList) || (checkList.Count <= 0)) return;
		if (false == Debug.isDebugBuild) return;

		Boolean isBreak = false;

		// These are the stored objects, so the random values below overwrite the loaded master
		// data in place.
		Info[] list = GetAllInfoList();
		if (list == null) {
			return;
		}

		System.Random rnd = new System.Random();


		int count = list.Length;
		Info info = null;
		
		for (int i = 0 ; i < count; i++)
		{
			info = list[i];

			if (checkList.TryGetValue("eventId", out isBreak)){
				if (isBreak) {
					info.eventId = null;
				}
			}

			if (checkList.TryGetValue("monsterId", out isBreak)){
				if (isBreak) {
					// rnd.Next(10000) gives 0 to 9999, and rnd.NextDouble() * 100 below gives
					// values from 0 up to but not including 100.
					info.monsterId = (uint)rnd.Next(10000);
				}
			}

			if (checkList.TryGetValue("mainBonusRate", out isBreak)){
				if (isBreak) {
					info.mainBonusRate = (float)rnd.NextDouble() * 100;
				}
			}

			if (checkList.TryGetValue("subBonusRate", out isBreak)){
				if (isBreak) {
					info.subBonusRate = (float)rnd.NextDouble() * 100;
				}
			}
		}

		// The tables are rebuilt from the changed entries, so lookups use the new eventId and
		// monsterId values, and the selection must be made again.
		_currentInfoList.Clear ();
		_data.Clear ();
		Dictionary<uint, EventMonsterBonusData.Info> dictUnit = null;
		foreach (EventMonsterBonusData.Info info2 in list) {
			// dictUnit is not reset for each entry, so an entry whose eventId is null joins the
			// group of the entry before it, or is dropped if it comes first.
			if( info2.eventId != null && !_data.TryGetValue(info2.eventId, out dictUnit) ){
				dictUnit = new Dictionary<uint, EventMonsterBonusData.Info>();
				_data.Add(info2.eventId, dictUnit);
			}

			if( dictUnit != null ){
				// When new random ids collide within a group, the first entry stays and the later
				// one is logged and left out.
				if (dictUnit.ContainsKey (info2.monsterId)) {
					Debug.LogError ("EventMonsterBonusData: monsterId " + info2.monsterId + " is already");
				} else {
					dictUnit.Add (info2.monsterId, info2);
				}
			}
		}
	}

	/// <summary>
	/// API呼び出しで取得したjsonを適用する.
	/// </summary>
	/// <param name="json">json文字列.</param>
	public static void Apply(string json) {
		// Parses the API response with LitJson and applies it only when a bonusList is present,
		// without writing the cache file.
		EventMonsterBonusData.Data list = LitJson.JsonMapper.ToObject<EventMonsterBonusData.Data>(json);
		if (list != null && list.bonusList != null) {
			InitData(list, false);
		}
	}

	/// <summary>
	/// ExcellTest.csvに書き出す用.
	/// </summary>
	/// <returns>The json.</returns>
	public static string ToJson()
	{
		if (_data == null) return string.Empty;
		EventMonsterBonusData.Data outputData = new EventMonsterBonusData.Data();
		// Serializes the current tables rather than the last received data, so entries dropped as
		// duplicates are not written.
		outputData.bonusList = GetAllInfoList();
		outputData.bonusNum = outputData.bonusList.Length;
		return LitJson.JsonMapper.ToJson(outputData);
	}

	/// <summary>
	/// イベントごとのモンスタ登録数取得
	/// </summary>
	/// <returns>The monster bonus data count.</returns>
	public static int GetMonsterBonusDataCount() {
		// Counts event groups, not the monster entries inside them.
		return _data.Count;
	}

	/// <summary>
	/// データのバージョンを取得.
	/// </summary>
	/// <value>データのバージョン.</value>
	public static string Version
	{
		// Empty until InitData has run.
		get { return _version; }
	}
	
	/// <summary>
	/// 個々のイベント紐づいたモンスター増減データ
	/// </summary>
	[Serializable]
	public class Info
	{
		/// <summary>
		/// イベントID
		/// </summary>
		public string eventId;

		/// <summary>
		/// モンスター管理番号
		/// </summary>
		public uint monsterId;

		/// <summary>
		/// メインモンスターに設定する増減割合.
		/// 64.55％というデータを想定し、軽減に乗算するレートは0.6455となる。
		/// </summary>
		public float mainBonusRate;

		/// <summary>
		/// サブに設定した時に「効果発動時」で乗算されるレート
		/// 112.05％というようなデータを想定し、計算に乗算するレートは1.1205となる。
		/// </summary>
		public float subBonusRate;

		/// <summary>
		/// 現状モンスターにメインサブの区別が無い。(MainBonusRateが0になるケースを検出)
		/// 特殊コンボによるダメージアップレート(60%アップの場合は0.6)
		/// </summary>
		public float comboBonusRate;

		/// <summary>
		/// 出現確率.
		/// </summary>
		public string encounterRate;

		/// <summary>
		/// SampleValue : MAIN_HP=0.5555|MAIN_ATK=0.125|MAIN_DEF=0.678|SUB_DEF=2.667|SUB_HP=0.55
		/// </summary>
		public string battleStatusRate;

		/// <summary>
		/// battleStatusRateの情報を、ファイル読み込み時にConvertしたものを持つ
		/// </summary>
		public Dictionary<string,float> battleStatusRateDict;
	}

	/// <summary>
	/// Serverからダウンロードする為の基本クラス.
	/// </summary>
	[Serializable]
	public class Data : MasterDataBase
	{
		/// <summary>
		/// Filled in by ToJson with the array length, and not read by the loading code here.
		/// </summary>
		public int bonusNum;
		public Info[] bonusList;

		public Data() {}
		/// <summary>
		/// Constructor used during deserialization, passing the stored values to MasterDataBase.
		/// </summary>
		public Data (SerializationInfo info, StreamingContext context) : base(info, context)
		{}
	}
}
