/*
 * Holds the monster type category master data as a flat static list of (categoryId, monsterType)
 * pairs. InitData fills the list, removing duplicate pairs, and can also write the data to the
 * library cache. The synchronous load, the loadAsync/waitload pair and Apply all go through
 * InitData without writing back. Queries scan the list linearly.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ObneRix;
using ObneRix.DataStream.ServerData;
using LitJson;
using System;

/// <summary>
/// モンスター種別カテゴリマスターデータ読み込みクラス
/// </summary>
public class MonsterTypeCategoryData : DataCache
{
	[Serializable]
    public class Info
    {
        public int categoryId;
        public int monsterType;
    }
    
    [Serializable]
    public class Data : MasterDataBase
    {
        public int typeNum;
        public Info[] typeList;

        public Data()
        {
        }

        public Data( SerializationInfo info, StreamingContext context )
            : base( info, context )
        {
        }
    }

    public const string apiName = "GetMonsterTypeCategoryList";

	private const string _filename = "MonsterTypeCategoryList.dat";
	const string _dataVersion = "0.6.3";
	
	// バージョン
	static string _version = string.Empty;

	/// <summary>
	/// Cleared and refilled in place by InitData; callers holding Info objects from it keep
	/// references to the same records.
	/// </summary>
	static List<Info> _data = new List<Info>();
	static DataCache.AsyncState _stateObject = new DataCache.AsyncState();

    /// <summary>
    /// Collects types in list order, e.g. pairs (1,10), (2,20), (1,30) give [10, 30] for category
    /// 1; an unknown category gives an empty array, not null.
    /// </summary>
    public static int[] GetCategory(int categoryId) {

		List<int> typeList = new List<int>();
		foreach ( MonsterTypeCategoryData.Info data in _data )
		{
			if ( data.categoryId != categoryId )
			{
				continue;
			}
            typeList.Add(data.monsterType);
		}
		return typeList.ToArray();
	}

    /// <summary>
    /// A new array, but the Info objects inside are the stored ones.
    /// </summary>
    public static Info[] GetAllCategory()
    {
        return _data.ToArray();
    }

	public static string Version
	{
		get
		{
			return _version;
		}
	}

    public static void InitData(Data data, bool bSave = true)
    {
        // Converted before anything else, so the version and type list come from the converted
        // object.
        data = data.ConvertDeflate<Data>();
		_version = data.version;
        _data.Clear();
        foreach (Info info in data.typeList)
        {
			bool isset = true;
			foreach ( Info setInfo in _data )
			{
				// Pairs are compared on both fields; for input (1,5), (1,5), (2,5) two records are
				// kept and one error is logged.
				if ( info.categoryId == setInfo.categoryId && info.monsterType == setInfo.monsterType )
                {
					Debug.LogError("MonsterTypeCategoryData: categoryId " + info.categoryId + " monsterType " + info.monsterType + " is already" );
					isset = false;
					break;
				}
			}
			if ( isset )
			{
				_data.Add( info );
			}
        }
		// データキャッシュ.
		if ( bSave )
		{
			// Saves the converted data as received, duplicates included, not the filtered list.
			dataSave(_filename, _dataVersion, data, TargetDir.LibraryCaches_e, false);
		}
    }

    public static bool load()
    {
		SaveData saveData;
        Data data = null;

		saveData = dataLoad(_filename, TargetDir.LibraryCaches_e, 4 * 1024 * 1024);
		if (saveData == null) return false;

        bool isBackup = false;
		
		// A cache written under another _dataVersion is ignored, and load reports failure.
		if ( saveData.version.Equals(_dataVersion) )
		{
			data = deserialize(saveData.data) as Data;
		}
		
		// データ無いのでエラーリターン.
		if ( data == null )
		{
			return false;
		}
		
        // isBackup is false, so data just read from disk is not written back.
        InitData(data, isBackup);

		return true;
    }

	/// <summary>
	/// Starts the read that waitload later polls through the shared _stateObject.
	/// </summary>
	public static bool loadAsync()
    {
		// 非同期でデータキャッシュ読み込み開始.
		return dataLoadAsync(_filename, TargetDir.LibraryCaches_e, _stateObject);
	}

    /// <summary>
    /// Returns 0 while the read started by loadAsync is still running, -1 when there is no usable
    /// cache, and 1 once the list is rebuilt.
    /// </summary>
    public static int waitload()
    {
		SaveData saveData;
		Data data = null;

		if ( !waitLoadAsync(_stateObject) )
		{
			return 0; // データロード中.
		}
		
		saveData = dataLoadAsyncEnd(_stateObject);
		
		// データ無いのでエラーリターン.
		if ( saveData == null )
		{
			return -1;
		}
		
        bool isBackup = false;
		
		if ( saveData.version.Equals(_dataVersion) )
		{
			data = deserialize(saveData.data) as Data;
		}
		
		// データ無いのでエラーリターン.
		if ( data == null )
		{
			return -1;
		}
		
        InitData(data, isBackup);
		return 1;
	}

	/// <summary>
    /// バグ対応
    /// </summary>
    /// <param name="checkList">調整する項目(指定がなければ対象外とする)</param>
    public static void BreakData(Dictionary<string, bool> checkList)
    {
        // Debug-build helper that sets the chosen fields of every stored record to a random value
        // from 0 to 9999.
        if (checkList == null || checkList.Count <= 0)
        {
            return;
        }
        if (!Debug.isDebugBuild)
        {
            return;
        }
        System.Random rnd = new System.Random();
        // The array holds the same Info objects as _data, so the randomization changes the stored
        // records directly.
        Info[] data = GetAllCategory();
        Info info = null;
        int num = data.Length;
        bool check = false;
        for (int i=0; i<num; ++i)
        {
            info = data[i];
            if (checkList.TryGetValue("categoryId", out check))
            {
                if (check)
                {
                    info.categoryId = rnd.Next(0, 10000);
                }
            }
            if (checkList.TryGetValue("monsterType", out check))
            {
                if (check)
                {
                    info.monsterType = rnd.Next(0, 10000);
                }
            }
        }

        Data dataCache = new Data();
        dataCache.typeList = data;
        dataCache.typeNum = num;

        _data.Clear();
        // Rebuilds the list, dropping pairs that became equal after randomization; nothing is
        // written to disk.
        foreach (Info setInfo in data)
        {
            bool isset = true;
            foreach (Info addInfo in _data)
            {
                if (setInfo.categoryId == addInfo.categoryId && setInfo.monsterType == addInfo.monsterType)
                {
                    isset = false;
                }
            }
            if (isset)
            {
                _data.Add(setInfo);
            }
        }
    }

    public static void Apply(string json)
    {
        // The JSON must have the Data shape that ToJson produces; a missing typeList leaves the
        // current data untouched, and nothing is cached to disk.
        Data data = JsonMapper.ToObject<Data>(json);
        if (data != null && data.typeList != null)
        {
            InitData(data, false);
        }
    }

    public static string ToJson()
    {
        if (_data == null)
        {
            return string.Empty;
        }
        int num = _data.Count;
        Data data = new Data();
        data.typeNum = num;
        data.typeList = new Info[num];
        // Copies the current list into a Data object whose typeNum is its count.
        _data.CopyTo(data.typeList, 0);
        return JsonMapper.ToJson(data);
    }

	public static int GetCategoryCount() {
		return _data.Count;
	}
}
