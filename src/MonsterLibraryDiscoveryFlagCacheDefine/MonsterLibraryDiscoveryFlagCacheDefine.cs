/*
 * Frozen per-version shapes of the serialized discovery table, kept in their own namespace so the
 * loader can tell cache formats apart by type. Version 0.1.0 held only a list of IDs; 0.1.1 holds
 * per-monster Info records plus the re-fetch flag.
 */
using UnityEngine;
using System.Collections.Generic;
using ObneRix;

/// <summary>
/// モンスター図鑑用発見フラグキャッシュ.
/// MonsterLibraryDiscoveryFlagCache.csの定義と同じにしないこと！
/// バージョンごとの構造のサブセット.
/// 誤用を防ぐためにcsファイルを分けて同じ定義がないようにしてます.
/// </summary>
namespace MonsterLibraryDiscoveryFlagCacheDefine {
//--------------------------------------------------------------------
// cacheバージョン 0.1.0.
//--------------------------------------------------------------------
	/// <summary>
	/// 発見フラグテーブル情報 cacheバージョン 0.1.0.
	/// </summary>
	[System.Serializable]
	public class MonsterFlagTables_v010
	{
		public List<uint> _listDiscoveryFlag;			//!< 図鑑発見リスト.
	}

//--------------------------------------------------------------------
// cacheバージョン 0.1.1.
//--------------------------------------------------------------------
	/// <summary>
	/// 発見フラグテーブル情報 cacheバージョン 0.1.1.
	/// </summary>
	[System.Serializable]
	public class MonsterFlagTables_v011
	{
		/// <summary>
		/// Uses the live Info class, so changing Info changes this stored shape too.
		/// </summary>
		public Dictionary<uint, MonsterLibraryDiscoveryFlagCache.Info> _listDiscoveryFlag;	//!< 図鑑発見リスト.
		public bool _reacquisitionServer;							// サーバからの再取得の有無(trueは再取得必要).
	}
}
