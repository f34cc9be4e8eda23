/*
 * Holds the combine and evolution master data in static lookup tables and answers queries by entry
 * id, by type, by source monster and by result monster. Data comes from the local cache file
 * through load, or loadAsync followed by polling waitload, or from an API JSON string through
 * Apply, and each path goes through InitData. InitData clears and rebuilds four tables: _list
 * keyed by entry id, _listWithType keyed by type and then id, and two type-then-monster tables
 * filled by AddDictionary. While doing so it also fills in each entry's material list from its six
 * material id and count slots. BreakData is a debug-only routine that randomizes fields in place
 * and then rebuilds only _list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ObneRix.DataStream.ServerData;


/// <summary>
/// 交配・進化の合成に関する必要情報
/// </summary>
public class EvolutionCombineData : DataCache
{
	public const string apiName = "GetEvolutionCombineList";

	/// <summary>
	/// Info.type is cast to this enum, and the cast also accepts values other than 1 and 2, which
	/// then form their own groups.
	/// </summary>
	public enum Type {
		Normal_e = 1,
		EvolutionMaterial_e = 2
	};				//!< 交配・進化合成タイプ

	public const int FLAG_LEVEL_NO_DOWN = 1;	//!< レベルを引き継げるかどうか

	/// <summary>
	/// One id and count pair, built by createMaterialMonsterList from a material slot of Info.
	/// </summary>
	[Serializable]
	public class MaterialInfo
	{
		public uint id;
		public uint num;

		public MaterialInfo (uint i, uint n)
		{
			id = i;
			num = n;
		}
	}

	/// <summary>
	/// 個々の合体情報.
	/// </summary>
	[Serializable]
	public class Info
	{
		/// <summary>
		/// 交配・進化の1セット分のID.
		/// </summary>
		public uint evolutionCombineInfoId;
		
		/// <summary>
		/// モンスターID.
		/// </summary>
		public uint monsterId;

		/// <summary>
		/// このIDモンスターが生成される.
		/// </summary>
		public uint evoMonsterId;

		/// <summary>
		/// 状態フラグ.
		/// </summary>
		public int flag;

		/// <summary>
		/// 種類.
		/// </summary>
		public int type;

		/// <summary>
		/// 必要なレベル.
		/// </summary>
		public int level;

		/// <summary>
		/// 追加所持金.
		/// </summary>
		public int money;

		/// <summary>
		/// 材料１ - 種類.
		/// </summary>
		public uint materialMonster_1Id;
		
		/// <summary>
		/// 材料１ - 数量.
		/// </summary>
		public uint materialMonster_1Num;
		
		/// <summary>
		/// 材料２ - 種類.
		/// </summary>
		public uint materialMonster_2Id;
		
		/// <summary>
		/// 材料２ - 数量.
		/// </summary>
		public uint materialMonster_2Num;
		
		/// <summary>
		/// 材料３ - 種類.
		/// </summary>
		public uint materialMonster_3Id;
		
		/// <summary>
		/// 材料３ - 数量.
		/// </summary>
		public uint materialMonster_3Num;

		/// <summary>
		/// 材料４ - 種類.
		/// </summary>
		public uint materialMonster_4Id;
		
		/// <summary>
		/// 材料４ - 数量.
		/// </summary>
		public uint materialMonster_4Num;
		
		/// <summary>
		/// 材料５ - 種類.
		/// </summary>
		public uint materialMonster_5Id;
		
		/// <summary>
		/// 材料５ - 数量.
		/// </summary>
		public uint materialMonster_5Num;
		
		/// <summary>
		/// 材料６ - 種類.
		/// </summary>
		public uint materialMonster_6Id;
		
		/// <summary>
		/// 材料６ - 数量.
		/// </summary>
		public uint materialMonster_6Num;

		/// <summary>
		/// 必要なIdと数をリストにしたもの
		/// </summary>
		public List<MaterialInfo> materialMonsterList;
	}

	/// <summary>
	/// Serverからダウンロードする為の基本クラス.
	/// </summary>
	[Serializable]
	public class List : MasterDataBase
	{
		/// <summary>
		/// Set to the array length by ToJson, and not used when loading.
		/// </summary>
		public int evolutionCombinerNum;
		public Info[] evolutionCombineList;

		public List() {}
		/// <summary>
		/// Constructor used during deserialization, passing the stored values to MasterDataBase.
		/// </summary>
		public List (SerializationInfo info, StreamingContext context) : base(info, context)
		{}
	}

	/// <summary>
	/// Cache file that InitData saves and load, loadAsync and waitload read.
	/// </summary>
	private static string _filename    = "EvolutionCombineList.dat";		//!< ローカルファイル保存用.
	/// <summary>
	/// Saved with the file and compared on load, so changing it makes existing cache files fail to
	/// load.
	/// </summary>
	private static string _dataVersion = "0.11.11"; //!< プログラム中でのデータのバージョン.
	
	private static string _version = string.Empty;									//!< データのバージョン.

	/// <summary>
	/// Keyed by evolutionCombineInfoId, keeping the first of any duplicates, and read by GetInfo,
	/// GetAllLists() and ToJson.
	/// </summary>
	private static Dictionary<uint, Info> _list = new Dictionary<uint, Info>();


	/// <summary>
	/// For each type, monsterId maps to every entry with that monsterId in load order, including
	/// entries whose id repeats.
	/// </summary>
	private static Dictionary<Type, Dictionary<uint, List<Info>>> _dict = new Dictionary<Type, Dictionary<uint, List<Info>>>();	//!< キーがMonsterID.
	/// <summary>
	/// Same layout keyed by evoMonsterId, so a result monster can be traced back to all the entries
	/// that produce it.
	/// </summary>
	private static Dictionary<Type, Dictionary<uint, List<Info>>> _dictOfEvoMonsterId = new Dictionary<Type, Dictionary<uint, List<Info>>>();	//!< キーがEvoMonsterId.

	/// <summary>
	/// Per-type view of entries keyed by evolutionCombineInfoId, read by GetAllLists(Type).
	/// </summary>
	private static Dictionary<Type, Dictionary<uint, Info>> _listWithType = new Dictionary<Type, Dictionary<uint, Info>>();	//!< Typeで分けたリスト.

	/// <summary>
	/// Shared by loadAsync and waitload, so only one asynchronous read can be tracked at a time.
	/// </summary>
	private static AsyncState _stateObject = new AsyncState();										//!< 非同期読み込み用のオブジェクト.

	/// <summary>
	/// 合体情報の取得
	/// </summary>
	/// <param name="evolutionCombineInfoId">合体情報のID.</param>
	/// <returns>合体情報のID.</returns>
	public static Info GetInfo(uint evolutionCombineInfoId) {
		// Returns null when the id is not loaded.
		Info info = null;
		if (_list.ContainsKey(evolutionCombineInfoId)) {
			info = _list[evolutionCombineInfoId];
		}
		return info;
	}
	
	/// <summary>
	/// Type/MonsterIdを指定して合体情報を取得する.
	/// <param name="type">交配/進化.</param>
	/// <param name="monsterId">モンスターID.</param>
	/// </summary>
	/// <returns>合体情報の配列.なければnullを返す.</returns>
	public static Info[] GetInfos(Type type, uint monsterId) {
		// Entries with this type whose source monsterId matches.
		return GetInfosSub(_dict, type, monsterId);
	}

	/// <summary>
	/// Type/EvoMonsterIdを指定して合体情報を取得する.
	/// <param name="type">交配/進化.</param>
	/// <param name="monsterId">モンスターID.</param>
	/// </summary>
	/// <returns>合体情報の配列.なければnullを返す.</returns>
	public static Info[] GetInfosOfEvoMonsterId(Type type, uint evoMonsterId) {
		// Entries with this type that produce evoMonsterId.
		return GetInfosSub(_dictOfEvoMonsterId, type, evoMonsterId);
	}

	/// <summary>
	/// GetInfos,GetInfosOfEvoMonsterIdの共通部分.
	/// </summary>
	public static Info[] GetInfosSub(Dictionary<Type, Dictionary<uint, List<Info>>> dictMain, Type type, uint key) {
		Dictionary<uint, List<Info>> dictUnit;
		// Returns null, not an empty array, when either the type or the key has no entries.
		// GetAllLists(Type) returns an empty array in the matching case.
		if (!dictMain.TryGetValue(type, out dictUnit)) {
			return null;
		}

		List<Info> listInfo;
		if (!dictUnit.TryGetValue(key, out listInfo)) {
			return null;
		}

		// A new array each call, so callers may reorder it without affecting the table, though the
		// Info objects are shared.
		return listInfo.ToArray();
	}

	/// <summary>
	/// マスターから取得した全ての交配、進化情報を取得する.
	/// </summary>
	/// <returns>交配、進化情報.</returns>
	public static Info[] GetAllLists() {
		return GetAllListsSub(_list);
	}

	/// <summary>
	/// 指定したTypeの全ての交配、進化情報を取得する.
	/// </summary>
	/// <returns>交配、進化情報.</returns>
	public static Info[] GetAllLists(Type type) {

		Dictionary<uint, Info> listDict;
		if (!_listWithType.TryGetValue(type, out listDict)) {
			// An unknown type gives an empty array rather than null.
			return new Info[0];
		}
		
		return GetAllListsSub(listDict);
	}

	/// <summary>
	/// 指定したTypeの全ての交配、進化情報を取得する.
	/// </summary>
	/// <returns>交配、進化情報.</returns>
	private static Info[] GetAllListsSub(Dictionary<uint, Info> listDict) {
		// Copies the values into a new array of exactly Count elements.
		Dictionary<uint, Info>.ValueCollection collection = listDict.Values;
		Info[] infoList = new Info[collection.Count];
		collection.CopyTo(infoList, 0);
		return infoList;
	}

	/// <summary>
	/// 初期データ設定.
	/// </summary>
	/// <param name="list">合体情報データリストのオブジェクト</param>
	/// <param name="bSave">保存を行う場合はtrue.</param>
	public static void InitData(List list, bool bSave = true)
	{
		// The converted object replaces the argument and is used for both indexing and saving.
		list = list.ConvertDeflate<EvolutionCombineData.List>();

		// A null result returns before anything is cleared, so the previously loaded tables stay
		// in use.
		if( list == null ){
			return;
		}

		_version = list.version;

		Dictionary<uint, Info> listDict = null;
		
		// All four tables are cleared together so that they always describe the same load.
		_list.Clear();
		_dict.Clear();
		_dictOfEvoMonsterId.Clear();
		_listWithType.Clear();
		
		Type type;

		foreach (EvolutionCombineData.Info info in list.evolutionCombineList)
		{
			if ( info.materialMonsterList == null ) {
				// 基本はnullの想定。未nullの時は処理をスキップ
				info.materialMonsterList = createMaterialMonsterList(info);
			}

			// A repeated evolutionCombineInfoId is logged and the first entry stays in _list, but
			// the entry is still added to the type and monster tables below.
			if ( _list.ContainsKey(info.evolutionCombineInfoId) ) {
				Debug.LogError("EvolutionCombineData: evolutionCombineInfoId " + info.evolutionCombineInfoId + " is already");
			} else {
				_list.Add(info.evolutionCombineInfoId, info);
			}

			// IDで登録
			type = (Type)info.type;
			if (! _listWithType.TryGetValue(type, out listDict)) {
				listDict = new Dictionary<uint, Info>();
				_listWithType.Add(type, listDict);
			}
			// A repeated id within the same type, already logged above, keeps the first entry
			// here as well, and loading continues.
			if (! listDict.ContainsKey(info.evolutionCombineInfoId)) {
				// Adds the entry to the per-type view by its id.
				listDict.Add(info.evolutionCombineInfoId, info);
			}

			// 親ダイクショナリへの登録
			AddDictionary(_dict, info, info.monsterId);
			// Every entry goes into both monster tables, with no check for duplicates.
			AddDictionary(_dictOfEvoMonsterId, info, info.evoMonsterId);
		}
		
		if( bSave ){
			// Skipped when loading from the cache or applying JSON, so only direct callers persist
			// data.
			dataSave(_filename, _dataVersion, list, DataCache.TargetDir.LibraryCaches_e);
		}
	}

	/// <summary>
	/// 二次ディクショナリに登録.
	/// </summary>
	public static void AddDictionary(Dictionary<Type, Dictionary<uint, List<Info>>> dictMain, Info info, uint key) {
		// Creates the type group and the key's list when they first appear, then appends the
		// entry. Calling it twice for the same entry adds it twice.
		Dictionary<uint, List<Info>> dictUnit = null;
		List<Info> listInfo = null;
		Type type = (Type)info.type;

		if (! dictMain.TryGetValue(type, out dictUnit)) {
			dictUnit = new Dictionary<uint, List<EvolutionCombineData.Info>>();
			dictMain.Add(type, dictUnit);
		}

		if (! dictUnit.TryGetValue(key, out listInfo)) {
			listInfo = new List<Info>();
			dictUnit.Add(key, listInfo);
		}

		listInfo.Add(info);
	} 

	/// <summary>
	/// Serverからダウンロードしておいた同期版のデータの読み込み.
	/// </summary>
	/// <returns>データの読み込みに成功すればtrue、さもなくばfalse.</returns>	
	public static bool load ()
	{
		DataCache.SaveData saveData;
		List data = null;
		// Synchronous read of the cached file, which fails with false when the file cannot be
		// read.
		saveData = dataLoad(_filename, DataCache.TargetDir.LibraryCaches_e);
		if (saveData == null)
		{
			return false;
		}
		
		bool bSave = false;
		// A version mismatch leaves data null, so an outdated cache is reported as failure.
		if (saveData.version.Equals(_dataVersion))
		{
			data = deserialize(saveData.data) as List;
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
		// Only starts the read. The result is collected by polling waitload.
		return dataLoadAsync(_filename, DataCache.TargetDir.LibraryCaches_e, _stateObject);
	}
	
	/// <summary>
	/// 非同期データのロード待ち.
	/// </summary>
	/// <returns>ロード完了なら1、ロード中は0、エラー時は-1を返す.</returns>
	public static int waitload ()
	{
		DataCache.SaveData saveData;
		List data = null;
		// Still pending, so the caller should poll again.
		if (!waitLoadAsync(_stateObject))
		{
			return 0;
		}
		// Collects the finished read, and -1 covers an unreadable file or a version mismatch
		// below.
		saveData = dataLoadAsyncEnd(_stateObject);
		if (saveData == null)
		{
			return -1;
		}
		bool bSave = false;
		if (saveData.version.Equals(_dataVersion))
		{
			data = deserialize(saveData.data) as List;
		}
		if (data == null)
		{
			return -1;
		}
		
		// Applied without saving, so the cache file is not rewritten.
		InitData(data, bSave);
		
		return 1;
	}

	/// <summary>
	/// 入力データから必要なモンスターと数をリストにしたものを生成する.
	/// </summary>
	/// <param name="info">入力データ</param>
	/// <returns>必要なモンスターと数をリスト</returns>		
	public static List<MaterialInfo> createMaterialMonsterList(Info info) {
		// Keeps only slots where both the id and the count are non-zero, in slot order. For
		// example, slots (101,2), (0,5), (102,0) and (103,1) give [(101,2), (103,1)].
		List<MaterialInfo> list = new List<MaterialInfo>();

		// Intermediate list holding all six slots before filtering.
		List<MaterialInfo> materialMonsterList = new List<MaterialInfo>();
		materialMonsterList.Add(new MaterialInfo(info.materialMonster_1Id, info.materialMonster_1Num));
		materialMonsterList.Add(new MaterialInfo(info.materialMonster_2Id, info.materialMonster_2Num));
		materialMonsterList.Add(new MaterialInfo(info.materialMonster_3Id, info.materialMonster_3Num));
		materialMonsterList.Add(new MaterialInfo(info.materialMonster_4Id, info.materialMonster_4Num));
		materialMonsterList.Add(new MaterialInfo(info.materialMonster_5Id, info.materialMonster_5Num));
		materialMonsterList.Add(new MaterialInfo(info.materialMonster_6Id, info.materialMonster_6Num));

		foreach(MaterialInfo mi in materialMonsterList) {
			if (mi.id == 0) {
				continue;
			}

			if (mi.num == 0) {
				continue;
			}

			list.Add(mi);
		}

		return list;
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

		System.Random rnd = new System.Random();
		// GetAllLists returns the stored Info objects, so the changes below also change what
		// _dict, _dictOfEvoMonsterId and _listWithType point to, though their keys stay as loaded.
		Info[] list = GetAllLists();
		Info info = null;
		int count = list.Length;
		bool isBreak = false;

		for (int i = 0 ; i < count; i++)
		{
			info = list[i];

			if (checkList.TryGetValue("combine_info_id", out isBreak)){
				if (isBreak) {
					// rnd.Next(0, 10000) gives 0 to 9999, and rnd.Next(-10000, 10000) below gives
					// -10000 to 9999.
					info.evolutionCombineInfoId = (uint)rnd.Next(0, 10000);
				}
			}

			if (checkList.TryGetValue("monster_id", out isBreak)){
				if (isBreak) {
					info.monsterId = (uint)rnd.Next(0, 10000);
				}
			}

			if (checkList.TryGetValue("evo_monster_id", out isBreak)){
				if (isBreak) {
					info.evoMonsterId = (uint)rnd.Next(0, 10000);
				}
			}

			if (checkList.TryGetValue("flag", out isBreak)){
				if (isBreak) {
					info.flag = rnd.Next(-10000, 10000);
				}
			}

			if (checkList.TryGetValue("level", out isBreak)){
				if (isBreak) {
					info.level = rnd.Next(-10000, 10000);
				}
			}

			if (checkList.TryGetValue("money", out isBreak)){
				if (isBreak) {
					info.money = rnd.Next(-10000, 10000);
				}
			}

			if (checkList.TryGetValue("material_1_id", out isBreak)){
				if (isBreak) {
					info.materialMonster_1Id = (uint)rnd.Next(0, 10000);
				}
			}

			if (checkList.TryGetValue("material_1_num", out isBreak)){
				if (isBreak) {
					info.materialMonster_1Num = (uint)rnd.Next(0, 10000);
				}
			}

			if (checkList.TryGetValue("material_2_id", out isBreak)){
				if (isBreak) {
					info.materialMonster_2Id = (uint)rnd.Next(0, 10000);
				}
			}

			if (checkList.TryGetValue("material_2_num", out isBreak)){
				if (isBreak) {
					info.materialMonster_2Num = (uint)rnd.Next(0, 10000);
				}
			}

			if (checkList.TryGetValue("material_3_id", out isBreak)){
				if (isBreak) {
					info.materialMonster_3Id = (uint)rnd.Next(0, 10000);
				}
			}

			if (checkList.TryGetValue("material_3_num", out isBreak)){
				if (isBreak) {
					info.materialMonster_3Num = (uint)rnd.Next(0, 10000);
				}
			}

			if (checkList.TryGetValue("material_4_id", out isBreak)){
				if (isBreak) {
					info.materialMonster_4Id = (uint)rnd.Next(0, 10000);
				}
			}

			if (checkList.TryGetValue("material_4_num", out isBreak)){
				if (isBreak) {
					info.materialMonster_4Num = (uint)rnd.Next(0, 10000);
				}
			}

			if (checkList.TryGetValue("material_5_id", out isBreak)){
				if (isBreak) {
					info.materialMonster_5Id = (uint)rnd.Next(0, 10000);
				}
			}

			if (checkList.TryGetValue("material_5_num", out isBreak)){
				if (isBreak) {
					info.materialMonster_5Num = (uint)rnd.Next(0, 10000);
				}
			}

			if (checkList.TryGetValue("material_6_id", out isBreak)){
				if (isBreak) {
					info.materialMonster_6Id = (uint)rnd.Next(0, 10000);
				}
			}

			if (checkList.TryGetValue("material_6_num", out isBreak)){
				if (isBreak) {
					info.materialMonster_6Num = (uint)rnd.Next(0, 10000);
				}
			}
		}

		List data = new List();
		data.evolutionCombineList = list;
		data.evolutionCombinerNum = count;

		// Only _list is rebuilt here. The monster and type tables keep their old keys.
		_list.Clear();
		foreach(Info info2 in list) {
			// When random ids collide, the first entry stays and the later ones are left out of
			// _list.
			if (_list.ContainsKey(info2.evolutionCombineInfoId)) {
				continue;
			}
			
			// Entries that already have a material list keep it, so changed material slots do not
			// reach materialMonsterList.
			if (info2.materialMonsterList == null) {
				info2.materialMonsterList = createMaterialMonsterList(info2);
			}
			
			_list.Add(info2.evolutionCombineInfoId, info2);
		}
	}

	/// <summary>
	/// API呼び出しで取得したjsonを適用する.
	/// </summary>
	/// <param name="json">json文字列.</param>
	public static void Apply(string json) {
		// Parses the API response with LitJson and applies it only when the entry array is
		// present, without saving the cache.
		List list = LitJson.JsonMapper.ToObject<List>(json);
		if (list != null && list.evolutionCombineList != null) {
			InitData(list, false);
		}
	}
	
	/// <summary>
	/// ExcellTest.csvに書き出す用.
	/// </summary>
	/// <returns>The json.</returns>
	public static string ToJson()
	{
		// Returns an empty string when nothing is loaded.
		if (_list == null || _list.Count <= 0) {
			return string.Empty;
		}
		List outputData = new List();
		int len = _list.Count;
		outputData.evolutionCombinerNum = len;
		outputData.evolutionCombineList = new Info[len];
		Dictionary<uint, Info>.ValueCollection c = _list.Values;
		// Exports _list, so entries dropped as duplicates during InitData or BreakData are not
		// written.
		c.CopyTo(outputData.evolutionCombineList, 0);
		return LitJson.JsonMapper.ToJson(outputData);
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
}
