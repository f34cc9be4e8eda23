/*
 * Loads a Unity AssetBundle and gives derived classes helpers to take assets from it, instantiate
 * prefabs and build animation clip tables. Callers may set Delegate, then call loadEntry, which
 * starts the execLoad coroutine. That coroutine reads the bytes from a pack file or a storage
 * file, either in one call or in chunks. It then waits for a slot in a static counter shared by
 * every instance, creates the bundle from memory, and runs loadComplete and the delegate.
 * InitEnvironment sets how many bundles may be created at once; OnDestroy runs the destroy hook,
 * unloads the bundle and frees any held slot.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using System;
using System.Security;
using System.Security.Cryptography;
using System.IO;


// リソース基底クラス
public abstract class AssetBundleResource : MonoBehaviour
{
	// Asset読み込み状態
	public enum LoaderError
	{
		None_e = 0,		// エラー無し
		NotFound_e,		// Asset無し
		CannotCreate_e,	// Asset作成に失敗
		ReadError_e		// Asset読み込みエラー
	};

	// Asset利用状態
	public enum LoaderState
	{
		Idle_e = 0,		// 待機中
		Entry_e,		// ロード実行
		Exec_e,			// アセット作成
		/// <summary>
		/// isComplete compares with &gt;=, so Error_e and Destroyed_e, which come after Complete_e,
		/// also count as complete; new states must keep this order.
		/// </summary>
		Complete_e,		// 完了
		Error_e,		// エラー
		Destroyed_e,	// 破棄済み
	};

	/// <summary>
	/// filename is execLoad's parameter as it stands at the end of the load: it carries the
	/// appended .assetBundle on the storage-file path but not on the pack-file path.
	/// </summary>
	public delegate void OnAssetLoaded( AssetBundleResource instance, string filename, LoaderError error );
	/// <summary>
	/// These limits cap concurrent CreateFromMemory calls: 1 for the device name checked in
	/// InitEnvironment, 8 for any other.
	/// </summary>
	private const int MINIMUM_MAX_SEMAPHORE = 1;
	private const int DEFAULT_MAX_SEMAPHORE = 8;
	protected AssetBundle						_bundle		= null;
	protected AssetBundleCreateRequest			_req		= null;
	protected string							_uniqId		= null;			// 個別に割り与えられるID
	protected string							_filename	= null;			// ファイル名
	protected int								_offset		= 0;			// ファイルオフセット
	protected int								_size		= 0;			// 読み込みサイズ
	protected LoaderState						_state		= LoaderState.Idle_e;		// 読み込み状態
	protected LoaderError						_error		= LoaderError.None_e;		// 読み込みエラー
	protected OnAssetLoaded						_delegate	= null;							// load完了時
	/// <summary>
	/// Holds the counter value taken by getSemaphore, or -1 when this instance holds no slot; only
	/// its sign is checked, so a second release does not decrement again.
	/// </summary>
	private int									_getSemaphoreId = -1;
	/// <summary>
	/// Static, so the count of slots in use is shared by all instances and subclasses.
	/// </summary>
	private static int							_semaphore  = 0;
	private static string						_deviceName = string.Empty;
	/// <summary>
	/// Stays at 1 until InitEnvironment runs, so loads started before that create one bundle at a
	/// time.
	/// </summary>
	private static int							_maxSemaphore = MINIMUM_MAX_SEMAPHORE;
	
	// 非同期読み込み用の引き渡し情報
	protected class AsyncState
	{
		public bool isFinished;		// 読み込み完了か
		public bool isNext;			// 次の読み込みを開始して良いか
		public FileHandle handle;			// ファイルハンドル
		public byte[] data;			// 読み込みバッファ
		/// <summary>
		/// Collects the bytes of each completed chunk; execLoad turns it into the final array once
		/// isFinished is set.
		/// </summary>
		public MemoryStream memoryStream;
	};

	/* =======================================
	 * 派生クラスで行うこと
	 * 	dataを使ってAssetBundle作成
	 * 	AssetBundleを使ってデータ取得
	 * 
	 * 派生クラスで使える変数
	 * 	AssetBundle _bundle		:アセットバンドル
	 * 
	 * 本体側で行うこと
	 * 	loadEntryをコールして読み込みを開始
	 * 	読み込みが完了したらcreateObjectをコールしてオブジェクトを作成
	 * =======================================
	 */
	
	// ロード完了時の追加処理
	virtual protected void loadComplete()
	{
		return;
	}
	// デストロイ時の追加処理
	virtual protected void destroy() { return; }

	// 定常化、非定常化するか(MonoBehaviourを生成するかどうか)
	public virtual bool IsStationary
	{
		get { return false; }
	}

	/**
	 * デバイス名の初期化
	 */
	public static void InitEnvironment(string devName)
	{
		_deviceName = devName;
		
		// Only an exact match of this device name gets the single-slot limit; every other name
		// gets 8.
		if("iPod4,1" == _deviceName)
		{
			_maxSemaphore = MINIMUM_MAX_SEMAPHORE;		// ここだけ暫定でiPod4
		}
		else
		{
			_maxSemaphore = DEFAULT_MAX_SEMAPHORE;
		}
	}

	// ロードエントリ
	public void loadEntry(string filename, bool isAync = false)
	{
		// State and error are reset before the coroutine starts, so a reused instance reports
		// Entry_e until execLoad moves on; UniqueId is overwritten with filename, which
		// MonsterResource and QuestMapResource later depend on.
		_state = LoaderState.Entry_e;
		_error = LoaderError.None_e;
		UniqueId = filename;
		StartCoroutine(execLoad(filename, isAync));
	}
	/**
	 *	Assetに指定された名前の物が含まれているかどうか
	 */
	public bool IsContainsAsset(string assetName)
	{
		if(null == _bundle) { return false; }

		return _bundle.Contains(assetName);
	}
	// Assetプリフェッチ
	public bool assetPrefetch(string assetName)
	{
		if(_bundle == null)
		{
			return false;
		}
		
		// The loaded object is discarded; only whether the named asset was found is returned.
		var obj = _bundle.Load(assetName);
		
		if(obj != null)
		{
			return true;
		}
		else
		{
			return false;
		}
	}
	// Asset開放
	public void unloadAsset(bool allObjects = false )
	{
		if(_bundle == null) { return; }
	
		// Unity's Unload(true) also destroys objects already loaded from the bundle, while false
		// keeps them; clearing _bundle makes the helpers return null afterwards and a second call
		// do nothing.
		_bundle.Unload(allObjects);
		_bundle = null;
		_filename = null;
	}

	/**
	 * 個別IDを取得する
	 * これは、クォリティ別にロードされたAssetBundleを識別するために使われます
	 * ふつうは、ファイル名。
	 */
	public string UniqueId
	{
		get { return _uniqId; }
		set { _uniqId = value; }
	}
	public bool isComplete
	{
		get { return _state >= LoaderState.Complete_e; }
	}
	public LoaderState State
	{
		get { return _state; }
	}
	public LoaderError Error
	{
		get { return _error; }
	}
	public OnAssetLoaded Delegate
	{
		set { _delegate = value; }
	}

	/** 派生クラス用の便利関数 */
	/**
	 * メインオブジェクト取得
	 */
	protected UnityEngine.Object loadMainAsset()
	{
		if(_bundle == null)
		{
			return null;
		}
		
		var obj = _bundle.mainAsset;
		
		return obj;
	}
	/**
	 * アセット取得
	 */
	protected T loadAsset<T>(string assetName) where T : UnityEngine.Object
	{
		if(_bundle == null)
		{
			return default(T);
		}
		
		// The as-cast yields null both when the name is absent and when the asset is not of type
		// T.
		var obj = _bundle.Load(assetName, typeof(T)) as T;
		
		return obj;
	}
	/**
	 * 全アセット取得
	 */
	protected UnityEngine.Object[] loadAllAssets()
	{
		if(_bundle == null)
		{
			return null;
		}
		
		var obj = _bundle.LoadAll();
		
		return obj;
	}
	/**
	 * オブジェクト作成
	 */
	protected GameObject createObject(string assetName)
	{
		// obj取得
		var obj = loadAsset<GameObject>(assetName);
		GameObject result = null;
		
		if(obj != null)		// assetNameから指定されたアセットがロードできたか。
		{
			// The clone is renamed to assetName in place of the name Unity gives clones; null is
			// returned when the asset is missing or not a GameObject.
			result = Instantiate(obj) as GameObject;
			result.name = assetName;
			obj = null;
		}
		
		return result;
	}
	/**
	 * シェーダーを更新する
	 */
	protected void refreshRendererShader(GameObject obj)
	{
		var list = VersionUtility.GetComponentsInChildren<Renderer>(obj);
		foreach(var rendObj in list)
		{
			foreach(var material in rendObj.materials)
			{
				var orgShaderName = material.shader.name;
				// Shader.Find resolves a shader of the same name at runtime and it replaces the
				// bundle's shader; a miss only logs and leaves the material unchanged.
				var shader = Shader.Find(orgShaderName);
				
				if(shader != null)
				{	// シェーダーのリプレイス
					material.shader = shader;
				}
				else
				{	// リプレイスに失敗
					Debug.LogWarning("unable to refresh shader: "+orgShaderName+" in material "+material.name);
				}
			}
		}
	}
	
	/**
	 * アクションファイル読み込み
	 * @param catId モーションのカテゴリ
	 * @param sId モンスターのスケルトンID
	 * @param uniqId 固有ID
	 */
	protected AnimationClip[] loadAnimData(Resource.Motion.Category catId, MonsterModelData.Skeleton sId, uint uniqId)
	{
		StringBuilder strBuilder;
		AnimationClip[] list;
		AnimationClip clip;
		string filename;
		Resource.Motion.Action[] actTbl;
		string actPrefix;
		
		int actMax;
		// Each category picks a one-letter file prefix, its action table and its ID count; any
		// other category returns null, which callers store as that category's entry.
		switch(catId)
		{
		case Resource.Motion.Category.Battle_e:
			actPrefix = "b";
			actTbl = Resource.Motion.Battle.actTbl;
			actMax = (int)Resource.Motion.Battle.ID.IdMax_e;
			break;
		case Resource.Motion.Category.Skill_e:
			actPrefix = "s";
			actTbl = Resource.Motion.Skill.actTbl;
			actMax =  (int)Resource.Motion.Skill.ID.IdMax_e;
			break;
		case Resource.Motion.Category.Raid_e:
			actPrefix = "r";
			actTbl = Resource.Motion.Raid.actTbl;
			actMax =  (int)Resource.Motion.Raid.ID.IdMax_e;
			break;
		default:
			return null;
		}

		// Entry 0 of the action table is skipped, so the array holds actMax - 1 clips with action
		// i at index i - 1; e.g. actMax 4 loads actions 1 to 3 into slots 0 to 2.
		list = new AnimationClip[ actMax - 1 ];
		for(var i=1;i<actMax;i++)
		{
			strBuilder = new StringBuilder(32);
			
			// Numeric parts are zero-padded to 2, 3 and 4 digits; e.g. skeleton 3, prefix b, actId
			// 5, actName atk and uniqId 12 give mot03_b005_atk_0012.
			strBuilder.AppendFormat("mot{0:00}_{1}{2:000}_{3}_", (int)sId, actPrefix, actTbl[i].actId, actTbl[i].actName);
			
			strBuilder.AppendFormat("{0:0000}", uniqId);
			
			filename = strBuilder.ToString();
			
			// A missing clip stays null in its slot and the loop continues.
			clip = loadAsset<AnimationClip>(filename);
			list[ i - 1 ] = clip;
			clip = null;
			strBuilder = null;
		}
		return list;
	}
	
	// 開放(派生クラスで呼ばなくても良いように)
	protected void cleanup()
	{
		// Unloads with false, so objects already loaded from the bundle survive.
		unloadAsset();
	}
	
	// ファイル読み込み
	protected virtual IEnumerator execLoad(string filename, bool isAync = false)
	{
		FileHandle file = null;
		byte[] data = null;
		Configure config = AccessInstance<Configure>.access();

		// ファイル名保存
		_filename = filename;

		if(Debug.isDebugBuild)
		{
			Debug.Log("load start {0}", filename);
		}

		// Configure picks the source: the pack file looked up by file ID, or a storage file named
		// filename plus .assetBundle.
		if(config.isUsePackFile)
		{	// パックファイルから取得
			if(isAync)
			{
				// 先に読み込み中かキャッシュから取る
				data = PackFileManager.GetInstance().getCacheDataFromFileId(filename);

				// Only on a cache miss is the pack file located and streamed.
				if(data == null)
				{
					// パックファイルから読み込む
					PackFileManager.PackFile packFile = PackFileManager.GetInstance().getPackFileFromFileId(filename);
					if(packFile == null)
					{
						// Read failures end the coroutine here, before loadComplete and the
						// delegate run, so callers see them only through State and Error.
						_state	= LoaderState.Error_e;
						_error	= LoaderError.ReadError_e;
						yield return false;
						yield break;
					}

					PackFileManager.PackFileLoader packFileLoader = new PackFileManager.PackFileLoader(packFile);
					// 4096 is passed to the pack loader with the file ID; failing to start is
					// reported as a read error.
					if(packFileLoader.beginLoadDataFromFileId(filename, 4096) == false)
					{
						_state	= LoaderState.Error_e;
						_error	= LoaderError.ReadError_e;
						yield return false;
						yield break;
					}
					// 読み込み
					while(packFileLoader.updateLoadDataFromFileId() == true)
					{
						yield return null;
					}
					data = packFileLoader.endLoadDataFromFileId();
					if(data == null)
					{	// 読み込みエラー
						_state	= LoaderState.Error_e;
						_error	= LoaderError.ReadError_e;
						yield return false;
						yield break;
					}
				}
			}
			else
			{
				// 同期読み込み
				data = PackFileManager.GetInstance().getDataFromFileId(filename);
				if(data == null)
				{
					_state	= LoaderState.Error_e;
					_error	= LoaderError.ReadError_e;
					yield return false;
					yield break;
				}
			}
		}
		else
		{
			bool isInner = true;

			// The suffix is appended to the parameter itself, so the delegate and the final log
			// also receive the suffixed name on this path.
			filename += ".assetBundle";

			// ストレージファイルを開く
			if(isInner)
			{
				// isInner is set true just above, so the file is opened with openStm.
				file = FileManager.GetInstance().openStm(filename);
			}
			else
			{
				file = FileManager.GetInstance().openCaches(filename);
			}

			// Both are zero when passed to beginread and read below.
			_offset = 0;
			_size = 0;

			if(null == file || false == file.Exists)
			{	// エラー処理 ファイルが存在しない
				Debug.Log(filename + " not found");
				_state	= LoaderState.Error_e;
				_error	= LoaderError.NotFound_e;
				yield return false;
				yield break;
			}

			if(isAync)
			{	// 非同期読み込み
				// 渡し情報の作成
				var stateObject	= new AsyncState();
				// One buffer is reused for every chunk; the callback copies each chunk into
				// memoryStream before the next read is issued.
				stateObject.data	= new byte[4096];
				stateObject.handle	= file;
				stateObject.memoryStream = new MemoryStream();

				// Starts the first chunk; loadAsyncCallback then sets isNext after each nonempty
				// chunk, or closes the handle and sets isFinished on a zero-byte read.
				if(file.beginread(stateObject.data, _offset, (int)stateObject.data.Length, new AsyncCallback(loadAsyncCallback), stateObject, true) == false)
				{	// 読み込み開始失敗
					_state	= LoaderState.Error_e;
					_error	= LoaderError.ReadError_e;
					yield return false;
					yield break;
				}

				while(!stateObject.isFinished)
				{
					// Each later chunk is read into the buffer from index 0 through the handle's
					// Stream, at most one per frame; e.g. a 10000-byte file takes reads of 4096,
					// 4096, 1808 and a final 0.
					if(stateObject.isNext)
					{	// 次を読み込む
						stateObject.isNext = false;
						stateObject.handle.Stream.BeginRead(stateObject.data, 0, stateObject.data.Length, 
															new System.AsyncCallback(loadAsyncCallback), (object)stateObject);
					}
					yield return null;
				}
				data = stateObject.memoryStream.ToArray();

			}
			else
			{	// 同期読み込み
				// すべて読み込み
				data = file.read(_offset, _size, true);
				
				if(null == data)
				{	// エラー処理 ファイルの読み込みに失敗
					_state	= LoaderState.Error_e;
					_error	= LoaderError.ReadError_e;
					yield return false;
					yield break;
				}
			}
		}
		
		// アセット作成
		do
		{
			// The do-while waits at least one frame, then retries once per frame until
			// getSemaphore finds a free slot.
			yield return null;
		}
		while(!getSemaphore());
		_state = LoaderState.Exec_e;
		// The slot stays held until this request completes.
		_req = AssetBundle.CreateFromMemory(data);

		if(_req == null)
		{	// アセット作成に失敗
			_state	= LoaderState.Error_e;
			_error	= LoaderError.CannotCreate_e;
			data = null;
			// The slot is released on this early exit too, or other loads would keep waiting for
			// it.
			releaseSemaphore();
			Debug.LogError("CreateFromMemory error:"+_filename);
			yield return false;
			yield break;
		}
		
		// Yielding the request suspends the coroutine until Unity finishes creating the bundle.
		yield return _req;
		
		_bundle = _req.assetBundle;
		data = null;
		_req = null;
		releaseSemaphore();
		
		// 完了
		if(_bundle == null)
		{	// アセットを正常に取得できなかった
			_state	= LoaderState.Error_e;
			_error	= LoaderError.CannotCreate_e;
			Debug.LogError("Can not create asset bundle:"+_filename);
		}
		else
		{	// 正常にアセットの作成に成功
			_state = LoaderState.Complete_e;
			_error = LoaderError.None_e;
		}

		// 派生クラスでロード完了時の追加処理
		loadComplete();
		// loadComplete runs on success and on creation failure alike, so overrides must cope with
		// a null bundle; the delegate then gets the same error.
		if(null != _delegate)
		{	// ロード完了時に関数を呼ぶ
			_delegate(this, filename, _error);
		}

		if(Debug.isDebugBuild)
		{
			Debug.Log(string.Format("{0} load complete [ error : {1} ]", filename, _error.ToString()));
		}
	}
	
	// 非同期読み込みのコールバック
	protected void loadAsyncCallback(System.IAsyncResult ar)
	{
		// Runs when each BeginRead finishes; EndRead returns that chunk's byte count.
		var stateObject         = (AsyncState)ar.AsyncState;
		var myFileStream        = stateObject.handle.Stream;
		var bytesRead           = myFileStream.EndRead(ar);
		
		// Zero bytes means end of stream: the handle is closed and isFinished ends execLoad's
		// polling loop.
		if(bytesRead > 0)
		{
			stateObject.memoryStream.Write(stateObject.data, 0, bytesRead);
			
			stateObject.isNext		= true;
		}
		else
		{	// 読み込みが終わった
			//　ストリームクローズ
			stateObject.handle.close();
			
			stateObject.isFinished	= true;
		}
	}

	// リソース破棄
	private void OnDestroy()
	{
		// 破棄時追加処理
		destroy();

		// For subclasses whose destroy already unloaded, _bundle is null and cleanup returns at
		// once.
		cleanup();
		// Frees the slot if the object is destroyed while its bundle is still being created.
		releaseSemaphore();
	}

	protected bool getSemaphore()
	{
		// Refuses when every slot is taken; otherwise records the pre-increment count as this
		// instance's slot.
		if(_semaphore >= _maxSemaphore) { return false; }
		_getSemaphoreId = _semaphore++;
		
		return true;
	}
	protected bool releaseSemaphore()
	{
		if(0 > _getSemaphoreId) { return false; }		
		// Only instances holding a slot decrement, and the count never drops below 0.
		if(_semaphore > 0) { _semaphore--; }
		_getSemaphoreId = -1;
		return true;
	}
	
	public static bool isUseSemaphore()
	{
		// True while any instance holds a slot.
		return 0 < _semaphore;
	}
}
