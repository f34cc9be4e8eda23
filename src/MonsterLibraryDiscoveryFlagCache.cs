/*
 * Persists the monster library discovery table to one file in the document directory and reads it
 * back. SaveLibrary writes the table as a MonsterFlagTables_v011 snapshot. LoadLibrary hands the
 * loaded record to convertVersionMonsterFlag, which picks a path by the runtime type of the
 * deserialized object rather than by the stored version string. A 0.1.0 file, which held only IDs,
 * is upgraded to the current dictionary form, and any other type yields null.
 */
using UnityEngine;
using System.Collections.Generic;
using ObneRix;

/// <summary>
/// モンスター図鑑用発見フラグキャッシュ.
/// </summary>
public class MonsterLibraryDiscoveryFlagCache : DataCache {
    // monsterLibraryキャッシュのファイル名.
    public static string __monsterFlagCacheFile = "MonsterLibraryDiscoveryFlagCache.sys";

    // monsterLibraryキャッシュのバージョン.
    public const string __monsterFlagCacheVer = "0.1.1";

	[System.Serializable]
	public class Info
	{
		public uint monsterId;							//!< 図鑑ID.
		public ObneRix.DateTime createDate;				//!< 作成日時.
		public bool resultDisp;							//!< リザルト表示済み:true 未表示:false.
		public Info()
		{
			monsterId = 0;
			createDate = new ObneRix.DateTime();
			resultDisp = false;
		}
	}

    /// <summary>
    /// 発見フラグテーブル情報.
    /// </summary>
    [System.Serializable]
    public sealed class MonsterFlagTables
    {
        /// <summary>
        /// Keyed by monster ID; every path shown that builds an entry also stores that ID in
        /// Info.monsterId.
        /// </summary>
        public Dictionary<uint, Info> _listDiscoveryFlag;	//!< 図鑑発見リスト.
        public bool _reacquisitionServer;					// サーバからの再取得の有無(trueは再取得必要).
    }


	/// <summary>
    /// モンスター図鑑読み出し.
    /// </summary>
    /// <returns>読み出した発見フラグテーブル情報.</returns>
    public static MonsterLibraryDiscoveryFlagCache.MonsterFlagTables LoadLibrary() {
        DataCache.SaveData saveData;
        MonsterLibraryDiscoveryFlagCache.MonsterFlagTables monsterFlagTable = null;
        // 4194304 is 4 * 1024 * 1024, the same value the other caches pass to dataLoad; a null
        // result is returned as null without conversion.
        saveData = dataLoad( __monsterFlagCacheFile, TargetDir.Document_e, 4194304 );

		if ( saveData != null )
		{
			monsterFlagTable = convertVersionMonsterFlag( saveData );
		}
		return monsterFlagTable;
    }

    /// <summary>
    /// モンスター図鑑保存.
    /// </summary>
    /// <param name="monsterFlagTable">保存する発見フラグテーブル情報.</param>
    /// <returns>保存ステータス.</returns>
    public static bool SaveLibrary(MonsterLibraryDiscoveryFlagCache.MonsterFlagTables monsterFlagTable)
    {
		// Copying into the v011 type fixes the serialized type that convertVersionMonsterFlag
		// matches on when loading; the dictionary itself is handed over, not copied.
		MonsterLibraryDiscoveryFlagCacheDefine.MonsterFlagTables_v011 data = new MonsterLibraryDiscoveryFlagCacheDefine.MonsterFlagTables_v011();
		if ( monsterFlagTable._listDiscoveryFlag == null )
		{
			Debug.LogError("MonsterLibrary Error list is null");
			return false;
		}
		data._listDiscoveryFlag = monsterFlagTable._listDiscoveryFlag;
		data._reacquisitionServer = monsterFlagTable._reacquisitionServer;
		// The version string is stored with the data, but LoadLibrary never compares it.
		bool result = dataSave( __monsterFlagCacheFile, __monsterFlagCacheVer, data, TargetDir.Document_e, false );
		if ( result == false )
		{
			Debug.LogWarning("モンスター図鑑発見フラグキャッシュの保存に失敗しました。初回起動はエラーになる。");
		}
		return result;
    }

	/// <summary>
	/// 旧バーションのMonsterLibraryFlagを新バージョンに変換.
	/// </summary>
	/// <param name="savedata">読み込んだ発見フラグテーブル情報.</param>
	/// <returns>新バージョンの発見フラグテーブル情報.</returns>
	static private MonsterLibraryDiscoveryFlagCache.MonsterFlagTables convertVersionMonsterFlag( DataCache.SaveData savedata )
	{
		// Dispatch is by type, so a null or unrecognised object falls through to the error branch
		// and null is returned.
		object deserializeObj = deserialize( savedata.data );
		MonsterLibraryDiscoveryFlagCache.MonsterFlagTables monsterFlagTable = null;
		if ( deserializeObj is MonsterLibraryDiscoveryFlagCacheDefine.MonsterFlagTables_v011 )
		{
			monsterFlagTable = new MonsterLibraryDiscoveryFlagCache.MonsterFlagTables();
			MonsterLibraryDiscoveryFlagCacheDefine.MonsterFlagTables_v011 data = deserializeObj as MonsterLibraryDiscoveryFlagCacheDefine.MonsterFlagTables_v011;
			// The loaded v011 dictionary is reused as it is.
			monsterFlagTable._listDiscoveryFlag = data._listDiscoveryFlag;
			monsterFlagTable._reacquisitionServer = data._reacquisitionServer;
		}
		else if ( deserializeObj is MonsterLibraryDiscoveryFlagCacheDefine.MonsterFlagTables_v010 )
		{
			monsterFlagTable = new MonsterLibraryDiscoveryFlagCache.MonsterFlagTables();
			MonsterLibraryDiscoveryFlagCacheDefine.MonsterFlagTables_v010 data = deserializeObj as MonsterLibraryDiscoveryFlagCacheDefine.MonsterFlagTables_v010;

			// 変換.
			monsterFlagTable._listDiscoveryFlag = new Dictionary<uint, MonsterLibraryDiscoveryFlagCache.Info>();
			// Upgraded tables start without the re-fetch flag, and each entry gets resultDisp
			// false from the Info constructor.
			monsterFlagTable._reacquisitionServer = false;
			foreach ( uint mixId in data._listDiscoveryFlag )
			{
				MonsterLibraryDiscoveryFlagCache.Info information = new MonsterLibraryDiscoveryFlagCache.Info();
				information.monsterId = mixId;
				// The upgrade time stands in as the creation date, since 0.1.0 stored none; a
				// repeated ID in the old list makes Dictionary.Add throw, which the try block in
				// loadOnce turns into an empty table.
				information.createDate.date = ObneRix.DateTime.AdjustUtcNow.ToString();
				monsterFlagTable._listDiscoveryFlag.Add(mixId, information);
			}
		}
		else
		{
			Debug.LogError("unsupport _monsterFlagTable version: {0}", deserializeObj);
		}
		return monsterFlagTable;
	}
}
