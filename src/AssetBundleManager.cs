/*
 * Caches asset bundle resources per group by string id, with reference counting, so repeated loads
 * of one id share one component that lives on a child GameObject of this manager. loadAssetBundle
 * either revives an entry through getCachedResource or creates a new one. releaseAssetBundle
 * lowers the count, and at zero it moves the entry to delList or, for a stationary resource,
 * offers it to that group's release pool. Each frame, Update trims the icon pool toward
 * STATIONARY_COUNT and destroys the delList entries whose loading has finished or has not yet
 * started executing. Awake builds every dictionary and pool these members rely on.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

// AssetBundleResourceで扱っている、アセットバンドルマネージャ

/// <summary>
/// アセットバンドルマネージャ
/// </summary>
public class AssetBundleManager : SingletonGO<AssetBundleManager>
{
	/// アセットバンドルのグループリスト
	public enum Group
	{
		/// <summary>
		/// Each value is also the index into assetInfo and releasePool, so the numbering has to
		/// stay contiguous from zero.
		/// </summary>
		bg_e        = 0,	/// 背景
		monster_e   = 1,	/// モンスター
		motion_e    = 2,	/// モーション
		icon_e      = 3,	/// アイコン
		image_e     = 4,	/// 汎用画像
		questMap_e  = 5,	/// クエスト用マップ
		questIcon_e = 6,	/// クエスト用アイコン
		text_e      = 7,	/// テキストデータ

		/// <summary>
		/// Equals the number of groups: Awake sizes each per-group array with it, and the entry
		/// points reject any group at or above it.
		/// </summary>
		max_e,
	}
	
	/// <summary>
	/// Bookkeeping for one id: refCount is the number of loads not yet matched by a release,
	/// resource is the component that owns the bundle, and reference holds that component weakly.
	/// </summary>
	protected class AssetInfo
	{
		public int		refCount = 0;
		public AssetBundleResource	resource = null;
		public WeakReference	reference = null;
	}

	private const int defCapacity = 50;

	/// ストックするアイコン数
	private const int STATIONARY_COUNT = 150; 

	// アセット情報
	private Dictionary<string, AssetInfo>[]	assetInfo = null;
	/// <summary>
	/// Entries with no references left, waiting for Update to unload and destroy them;
	/// getCachedResource can pull one back if its id is loaded again before that happens.
	/// </summary>
	private List<AssetInfo>	delList = null;

	// 再利用保留データリスト
	private List<AssetInfo>[] releasePool = null;

	/// <summary>
	/// 管理しているAssetBundleResourceの個数（破棄予定を含む）
	/// </summary>
	public int LoadCount 
	{
		// Includes delList because those resources still exist until Update destroys them.
		get { 
				int		sum	= delList.Count;
			foreach(Dictionary<string, AssetInfo> ai in assetInfo){
				sum += ai.Count;
			}
			return sum;
		}
	}

	/// <summary>
	/// グループにIDが含まれるかを調べる
	/// </summary>
	/// <param name='group'>
	/// どのグループから調べるか
	/// </param>
	/// <param name='id'>
	/// ID
	/// </param>
	public bool IsContainsId(Group group, string id)
	{
		// True for zero-reference stationary entries still in the dictionary, but false for
		// entries already moved to delList.
		if(group >= Group.max_e){ return false; }
		return assetInfo[(int)group].ContainsKey(id);
	}

	/// <summary>
	/// アイコンの存在チェック
	/// </summary>
	/// <param name="group">アイコングループ</param>
	/// <param name="id">ID</param>
	public bool IsContainsIcon(Resource.Icon.Group group, uint id)
	{
		// Uses the same string that loadIconResource builds, so this check matches what that
		// method cached.
		string  sid = MakeIconId(group, id);

		return IsContainsId(Group.icon_e, sid);
	}

	/// <summary>
	/// 指定したグループ／IDのアイコンIDを取得
	/// </summary>
	/// <returns>The icon identifier.</returns>
	/// <param name='group'>Group.</param>
	/// <param name='id'>Identifier.</param>
	public string MakeIconId(Resource.Icon.Group group, uint id)
	{
		string	file_id	= null;

		// Ids are zero-padded to four digits: avatar 7 gives "face_0007" and monster 123 gives
		// "icon_0123", while larger ids print in full; any other group leaves file_id null.
		switch(group){
		case Resource.Icon.Group.avatar_e:	///< アバター画像
			file_id	= string.Format("face_{0:0000}", id);
			break;

		case Resource.Icon.Group.monster_e:	///< モンスター画像
			file_id	= string.Format("icon_{0:0000}", id);
			break;

		/// ボタンアイコンは独自ネーミングであり、グループだけでは取得できないので
		/// 一律追加しない事にする
		
		}

		return file_id;
	}

	/// <summary>
	/// テキストリソースをロードする
	/// </summary>
	/// <returns>
	/// テキストリソース
	/// </returns>
	/// <param name='id'>
	/// ユニークID
	/// </param>
	public TextResource loadTextResource(string id)
	{
		return loadAssetBundle(Group.text_e, id) as TextResource;
	}
	
	/// <summary>
	/// モンスターリソースをロードする
	/// </summary>
	/// <returns>
	/// モンスターリソース
	/// </returns>
	/// <param name='id'>
	/// ユニークID
	/// </param>
	public MonsterResource loadMonsterResource(string id)
	{
		return loadAssetBundle(Group.monster_e, id) as MonsterResource;
	}
	
	/// <summary>
	/// モーションリソースをロードする
	/// </summary>
	/// <returns>
	/// モーションリソース
	/// </returns>
	/// <param name='id'>
	/// モーションID
	/// </param>
	public MotionResource loadMotionResource(MonsterModelData.Skeleton id)
	{
		// The skeleton value is formatted to two digits, so 3 loads "mot03"; SkelId is set on
		// cached hits as well as on new loads.
		MotionResource	res	= loadAssetBundle(
								Group.motion_e, string.Format("mot{0:00}", (int)id)
							  ) as MotionResource;

		/// IDの設定
		res.SkelId	= id;

		return res;
	}

	/// <summary>
	/// BGリソースをロードする
	/// </summary>
	/// <returns>
	/// BGリソース
	/// </returns>
	/// <param name='bgId'>
	/// 背景ID
	/// </param>
	public BGResource loadBGResource(string bgId)
	{
		return loadAssetBundle(Group.bg_e, bgId) as BGResource;
	}
	
	/// <summary>
	/// アイコンリソースをロードする
	/// </summary>
	/// <returns>
	/// アイコンリソース
	/// </returns>
	/// <param name='group'>
	/// グループ
	/// </param>
	/// <param name='id'>
	/// ID
	/// </param>
	public IconResource loadIconResource(Resource.Icon.Group group, uint id)
	{
		string  sid	= MakeIconId(group, id);
		
		IconResource  res = null;

		// Groups that MakeIconId does not name return null without touching the cache.
		if(null == sid){
			return null;
		}

		res = loadAssetBundle(Group.icon_e, sid) as IconResource;

		// IconId and IconGroup are written on every call, whether the resource is new or cached.
		res.IconId    = id;
		res.IconGroup = group;

		return res;
	}

	/// <summary>
	/// イメージリソースをロードする
	/// </summary>
	/// <returns>
	/// イメージリソース
	/// </returns>
	/// <param name='imageId'>
	/// ユニークID
	/// </param>
	public ImageResource loadImageResource(string imageId)
	{
		return loadAssetBundle(Group.image_e, imageId) as ImageResource;
	}

	/// <summary>
	/// クエスト用マップリソースをロードする
	/// </summary>
	/// <returns>
	/// マップリソース
	/// </returns>
	/// <param name='mapId'>
	/// マップID
	/// </param>
	public QuestMapResource loadQuestMapResource(string mapId)
	{
		return loadAssetBundle(Group.questMap_e, mapId) as QuestMapResource;
	}

	/// <summary>
	/// クエスト用アイコンリソースをロードする
	/// </summary>
	/// <returns>
	/// アイコンリソース
	/// </returns>
	/// <param name='iconId'>
	/// アイコンID
	/// </param>
	public QuestIconResource loadQuestIconResource(string iconId)
	{
		return loadAssetBundle(Group.questIcon_e, iconId) as QuestIconResource;
	}

	/// <summary>
	/// アセットをロードする
	/// </summary>
	/// <returns>
	/// アセット
	/// </returns>
	/// <param name='group'>
	/// アセットを作成するグループ
	/// </param>
	/// <param name='id'>
	/// ID
	/// </param>
	public AssetBundleResource loadAssetBundle(AssetBundleManager.Group group, string id)
	{
		// Null or empty ids and out-of-range groups return null before the cache is read.
		if(string.IsNullOrEmpty(id))
		{
			return null;
		}

		if(group >= Group.max_e){ return null; }

		AssetInfo	info = null;

		// A hit has already counted this caller's reference inside getCachedResource, so nothing
		// is incremented here.
		if(getCachedResource(group, id, out info)){
			/// 既にロード済み
			return info.resource;
		}

		info = new AssetInfo();

		// Each group below max_e creates the component type that releaseAssetBundle later maps
		// back to the same group.
		switch(group){
		case Group.bg_e:
			info.resource = createAssetBundleResource<BGResource>(id);
			break;
		case Group.monster_e:
			info.resource = createAssetBundleResource<MonsterResource>(id);
			break;
		case Group.motion_e:
			info.resource = createAssetBundleResource<MotionResource>(id);
			break;
		case Group.icon_e:
			info.resource = createAssetBundleResource<IconResource>(id);
			break;
		case Group.image_e:
			info.resource = createAssetBundleResource<ImageResource>(id);
			break;
		case Group.questMap_e:
			info.resource = createAssetBundleResource<QuestMapResource>(id);
			break;
		case Group.questIcon_e:
			info.resource = createAssetBundleResource<QuestIconResource>(id);
			break;
		case Group.text_e:
			info.resource = createAssetBundleResource<TextResource>(id);
			break;
		
		}

		/// アセットを参照するための参照数をインクリメント
		info.refCount += 1;

		// The new entry carries the caller's single reference, and its delegate and weak reference
		// are set before it is added to the group's dictionary.
		info.resource.Delegate	= onAssetLoad;

		info.reference	= new WeakReference(info.resource);

		/// グループ別にアセットを管理
		assetInfo[(int)group].Add(id, info);
		
		return info.resource;
	}
	
	/// <summary>
	/// アセットをリリースする
	/// </summary>
	/// <param name='res'>
	/// リリースするアセット
	/// </param>
	public void	releaseAssetBundle(AssetBundleResource res)
	{
		// Casting to UnityEngine.Object uses Unity's overloaded equality, so a destroyed component
		// is treated as null here too.
		if(null == (UnityEngine.Object)res){
			Debug.LogWarning("AssetBundleResource is null");
			return;
		}

		Group group2 = Group.max_e;

		// The first matching type test decides the group.
		if(res is BGResource)		 group2 = Group.bg_e;
		else if(res is MonsterResource)	 group2 = Group.monster_e;
		else if(res is MotionResource)	 group2 = Group.motion_e;
		else if(res is IconResource)     group2 = Group.icon_e;
		else if(res is ImageResource)    group2 = Group.image_e;
		else if(res is QuestMapResource) group2 = Group.questMap_e;
		else if(res is QuestIconResource)group2 = Group.questIcon_e;
		else if(res is TextResource)  group2 = Group.text_e;

		if(group2 == Group.max_e){
			Debug.LogError("====== unsupported AssetBundleResource {0}", res.GetType().FullName);
			return;
		}
		
		Dictionary<string, AssetInfo> info = assetInfo[(int)group2];
		
		// A resource whose id is not in its group's dictionary, because it was never loaded or is
		// already queued in delList, is ignored.
		if(!info.ContainsKey(res.UniqueId)){
			return;
		}

		AssetInfo	ai = info[res.UniqueId];
		// Counts never drop below zero. Example: a resource loaded twice and then released twice
		// goes 2, 1, 0, and only at zero does it leave the dictionary or join the pool.
		if(ai.refCount > 0){
			ai.refCount--;

			if(ai.refCount == 0){
				// 常駐リソースかを判別
				if(!res.IsStationary){
					delList.Add(ai);
					info.Remove(res.UniqueId);
				}else{
					// Awake creates a pool only for icon_e; for other groups entryReleasePool
					// returns, and the zero-count entry stays in the dictionary.
					entryReleasePool(group2, ai);
				}
			}
		}
	}

	/// <summary>
	/// グループを指定して解放
	/// </summary>
	/// <param name="group">解放するグループ</param>
	public void ReleaseGroup(AssetBundleManager.Group group, bool isForceRelease)
	{
		if(group >= Group.max_e){ return; }

		Dictionary<string, AssetInfo> info = assetInfo[(int)group];
		
		Dictionary<string, AssetInfo>.ValueCollection	ac = info.Values;
		// The values are copied into an array because removing from a Dictionary while enumerating
		// it throws.
		AssetInfo[]  list = new AssetInfo[ac.Count];
		
		ac.CopyTo(list, 0);
		
		bool isClear = false;
		
		foreach(AssetInfo ai in list){
			// 強制解放でなければ常駐系は解放しない
			
			if(!isForceRelease && ai.resource.IsStationary){ continue; }
			
			// The count is forced to zero whatever loads are outstanding, so later
			// releaseAssetBundle calls for these resources find no key and return.
			ai.refCount = 0;
			delList.Add(ai);
			info.Remove(ai.resource.UniqueId);
			
			isClear = true;
		}
		
		// The group's pool is emptied whenever at least one entry was moved, including the case
		// where only non-stationary entries were moved.
		if(isClear){
			if(null != releasePool[(int)group]){
				releasePool[(int)group].Clear();
			}
		}
	}
	
	/// <summary>
	/// メモリ上にロードした全データを解放
	/// </summary>
	public void ReleaseAll(bool isForceRelease = false)
	{
		// Enum.GetValues also yields max_e, which is skipped.
		foreach(Group group in Enum.GetValues( typeof( Group ) ) ){
			if(group >= Group.max_e){ continue; }
			ReleaseGroup(group, isForceRelease);
		}
		
		// Resources are only queued here; unloading happens in later Update calls, and
		// isReleaseAllComplete reports when that is done.
		GC.Collect();
	}
	
	/// <summary>
	/// 解放処理が完了したかを調べる
	/// </summary>
	/// <returns>true:解放終了 false:処理途中</returns>
	public bool isReleaseAllComplete()
	{	
		// Entries whose loading is still executing keep this false until Update can destroy them.
		return delList.Count == 0;
	}


	/// <summary>
	/// アセットロード完了コールバック
	/// </summary>
	void onAssetLoad(AssetBundleResource instance, string filename, AssetBundleResource.LoaderError error)
	{
	}

	T createAssetBundleResource<T>(string uniqId, bool isAsync = false)
		where T : AssetBundleResource 
	{
		// Each resource gets its own GameObject, named by its id and parented here, so Update's
		// Destroy removes the component with it.
		GameObject  findGo = new GameObject(uniqId);
		
		T	comp = findGo.AddComponent<T>() as T;
		findGo.transform.parent	= this.transform;

		comp.loadEntry(uniqId, false);

		return comp;
	}

	bool getCachedResource(Group group, string id, out AssetInfo info)
	{
		Dictionary<string, AssetInfo>  infoList = assetInfo[(int)group];

		if(string.IsNullOrEmpty(id))
		{
			info = null;
			return false;
		}

		// A hit at zero references is a pooled stationary entry; taking it out of the pool keeps
		// cullReleasePool from evicting a resource that is back in use.
		if(infoList.TryGetValue(id, out info))
		{
			// 参照数取得処理
			if(0 == info.refCount){
				// 再利用リストから除外
				removeReleasePool(group, info);
			}
			info.refCount+=1;
			return true;
		}

		// Otherwise delList is searched for a queued resource that has not yet been destroyed.
		// Reviving it with one reference avoids loading the bundle again, and entries with a null
		// resource are skipped.
		info = delList.Find(
								(ai) => {
											return ai.resource != null ? id == ai.resource.UniqueId : false;
									   }
						   );

		if(info != null){
			info.refCount = 1;
			infoList.Add(id, info);
			delList.Remove(info);
			return true;
		}

		return false;
	}

	/// <summary>
	/// 再利用リスト初期化
	/// </summary>
	void initReleasePool(Group group)
	{
		if(group >= Group.max_e){ return; }

		int gindex = (int)group;

		// The pool is created only when absent, so calling this again keeps the existing contents.
		List<AssetInfo>	pool = releasePool[gindex];
		if(null == pool){
			pool = new List<AssetInfo>();
			releasePool[gindex]	= pool;
		}	
	}

	/// <summary>
	/// 指定のグループの再利用プールにリソースを追加する
	/// </summary>
	void entryReleasePool(Group group, AssetInfo info)
	{
		if(group >= Group.max_e){ return; }
		
		List<AssetInfo>	groupPool = releasePool[(int)group];

		if(null == groupPool){
			return;
		}

		// Prevents the same entry from being listed twice when it reaches zero references again.
		if(!groupPool.Contains(info)){
			groupPool.Add(info);
		}
	}

	/// <summary>
	/// 再利用リストから指定したデータを削除
	/// </summary>
	void removeReleasePool(Group group, AssetInfo info)
	{
		if(group >= Group.max_e){
			return;
		}

		List<AssetInfo>	groupPool = releasePool[(int)group];
		if(null == groupPool){
			return;
		}

		groupPool.Remove(info);
	}

	/// <summary>
	/// 再利用リスト管理
	/// </summary>
	void cullReleasePool(Group group)
	{
		if(group >= Group.max_e){
			return;
		}

		if(null == releasePool[(int)group]){
			return;
		}

		Dictionary<string, AssetInfo>  infoList = assetInfo[(int)group];
		List<AssetInfo>	   groupPool	= releasePool[(int)group];

		// Nothing is culled until the group holds at least STATIONARY_COUNT (150) entries.
		if(infoList.Count < STATIONARY_COUNT){
			return;
		}

		// Evicts up to Count minus 150 entries from the front of the pool, the earliest added
		// first, and stops when the pool is empty. Example: with 153 entries and two pooled, the
		// loop starts at 3, moves both entries to delList, then returns.
		for(int i = infoList.Count - STATIONARY_COUNT; i > 0; i-- ){
			if(groupPool.Count <= 0){ return; }

			AssetInfo info = groupPool[0];

			Debug.Log("{0} culling", info.resource.UniqueId);

			infoList.Remove(info.resource.UniqueId);
			delList.Add(info);
			groupPool.Remove(info);
		}

	}

	/// <summary>
	/// Raises the awake event.
	/// </summary>
	void Awake()
	{
		int		maxline		= (int)Group.max_e;


		delList = new List<AssetInfo>();
		assetInfo	= new Dictionary<string, AssetInfo>[maxline];
		for(int i = 0; i < maxline; i++){
			assetInfo[i]	= new Dictionary<string, AssetInfo>(defCapacity);
		}


		releasePool = new List<AssetInfo>[maxline];
		// Only icon_e gets a pool; the null slots of other groups read as no pool in
		// entryReleasePool, removeReleasePool and cullReleasePool.
		initReleasePool(Group.icon_e);

	}
	
	/// <summary>
	/// Raises the update event.
	/// </summary>
	void Update()
	{
		// 再利用リスト整理
		cullReleasePool(Group.icon_e);

		// delListを走査し処理が完了しているものを削除する
		AssetInfo[]  list = delList.ToArray();
		// A copy is iterated so that entries can be removed from delList inside the loop.
		foreach(AssetInfo ai in list){
			bool isRelease;

			// An entry is released when its resource has finished or its state is still before
			// Exec_e; one that is mid-execution stays queued for a later frame.
			if(ai.resource.isComplete){
				isRelease = true;
			}else if(ai.resource.State < AssetBundleResource.LoaderState.Exec_e){
				isRelease = true;
			}else{
				isRelease = false;
			}

			if(isRelease){
				// Coroutines are stopped first, then the assets are unloaded, then the GameObject
				// is destroyed.
				ai.resource.StopAllCoroutines();
				
				ai.resource.unloadAsset(true);
				
				GameObject.Destroy(ai.resource.gameObject);
				delList.Remove(ai);
			}
		}
	}
	
	/// <summary>
	/// Raises the destroy event.
	/// </summary>
	void OnDestroy()
	{
	}
}
