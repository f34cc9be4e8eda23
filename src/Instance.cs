/*
 * Sets up the application's managers at startup and drives them every frame from one persistent
 * object. Awake adds Singleton managers to updateList in a fixed order, parents SingletonGO
 * managers under this object, and wires Configure, server access and scene setup before marking
 * the object to survive scene loads. Update then runs the registered managers, sound ticking,
 * periodic garbage collection, FPS and memory display, the optional debug manager and security
 * refreshes. AccessInstance<T> caches a component found on a GameObject named after T's full type
 * name. Pause and quit handlers forward to sound, messaging, error reporting and the current
 * scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Accessor の Component を保持し、Access要求時はそれを返却するように変更.
/// アタッチしているオブジェクトからタグやコンポーネントで検索するのは無駄ですので
/// 永久に必要なオブジェクトはAccessInstance<>を使って取得する
/// StaticMonoBaseを使用しているSigletonはAccessInstance<>は利用できません
/// </summary>
/// <remarks>
/// リソーススコアに依存しないコンポーネントにのみ使用してください
/// </remarks>
public class AccessInstance<T>
	where T : Component
{
	/// <summary>
	/// クエリし、保持したComponentを返却します.
	/// null が返却された場合は見つからなかった
	/// 高い頻度で呼ばれるならキャッシュしましょう
	/// </summary>
	public static T access()
	{
		// Static fields of a generic class are separate for each T, so each T has its own cache,
		// and locking on the closed type gives it its own lock too. Because the platform's ==
		// reports destroyed objects as null, a destroyed cached object triggers a fresh lookup.
		lock(typeof(AccessInstance<T>))
		{
			if(_access == null)
			{
				if(_accessGO == null)
				{
					_accessGO = GameObject.Find( typeof(T).FullName );
				}

				if(_accessGO != null)
				{
					// GetComponent runs only while nothing is cached, so an object found without a
					// T component is queried again on every call.
					_access = _accessGO.GetComponent<T>();
				}
			}
			
			return _access;
		}
	}

	/// <summary>
	/// GameObjectをキャッシュして取得します.
	/// null が返却された場合は見つからなかった
	/// </summary>
	public static GameObject accessGO()
	{
		lock(typeof(AccessInstance<T>))
		{
			// Shares _accessGO with access, so whichever call finds the object first fills the
			// cache for both.
			if(_accessGO == null)
			{
				_accessGO = GameObject.Find( typeof(T).FullName );
			}
			return _accessGO;
		}
	}

	private static T			_access		= null;
	private static GameObject	_accessGO	= null;
}

/// <summary>
/// アプリケーションの初期処理を行うクラス。
/// Instanceがアタッチされたオブジェクトは、GameObjectルートに配置し、
/// SceneDestroyerの対象から外しておくこと。
/// 管理クラス
/// </summary>
public class Instance : MonoBehaviour
{
	/// <summary>
	/// Update calls GC.Collect on frames whose frameCount is a multiple of this value, such as
	/// frames 30, 60 and 90.
	/// </summary>
	public const int forceGCInterval = 30;

	/// <summary>
	/// Set to request one UnloadAssets call; Update resets it to false before unloading, so each
	/// request runs once.
	/// </summary>
	public bool unloadAssets = false;
	
	private List<SingletonInterface> updateList = new List<SingletonInterface> ();
	private List<SingletonInterface> fixedUpdateList = new List<SingletonInterface>();
	

	private GameObject dbgDispRoot;	// デバッグ表示のオブジェクト
	enum DispDebugInfo
	{
		FPS_e = 0,
		Heep_e,
		GameUserId_e,

		Max_e
	}
	/// <summary>
	/// Sized to the entries before Max_e, so three label slots, and filled lazily while showFPS is
	/// on.
	/// </summary>
	private UILabel[] dispDbgInfo = null;

	private double lastInterval;		// Last interval end time
	private float frames = 0;			// Frames over current interval
	private float fps;					// Fps (calculated each newInterval)


	/// <summary>
	/// Seconds of frames to gather before fps is recomputed.
	/// </summary>
	public float updateInterval = 0.5f;	// How often should the number be updated
	private long maxMemoryUse = 0;

	public bool isDebugText = true;
	private Configure config;

	void Awake()
	{
        // The scrambled flag is created only in debug builds; Update tests the same condition
        // before touching it.
        if (Debug.isDebugBuild)
        {
            secure_IsDebugBuild = new ScrambleBoolFalse(() => { return 644030050; }, true);
        }

        //パラメーターなどクラウドと比較してあっていないといけないクラスを見つける
        PluginInterface.Awake();//プラグイン

        LocalNotificationHelper.Awake ();	// ローカル通知初期化

		// 管理クラス初期化  カメラ・UIが存在していないと内部でシーンが起動する
		updateList.Add (Singleton<CameraManager>.GetInstance ());	// カメラ初期化

		// Update calls the managers in the order they are added here, every frame.
		GUIManager gui;
		updateList.Add (gui = Singleton<GUIManager> .GetInstance ());
		updateList.Add (Singleton<ResourceManager>.GetInstance ());		// 資源管理
		updateList.Add (Singleton<FileManager>.GetInstance ());			// FileManager初期化
		updateList.Add (Singleton<PackFileManager>.GetInstance ());		// PackFileManager初期化

		updateList.Add (Singleton<InAppPurchaseManager>.GetInstance ());	// 課金管理

		ServerAccess access;
		updateList.Add (Singleton<UIMessageManager> .GetInstance ());	// メッセージ受信管理

		// Resourceのタイミングで次の2行間違いなく初期化しなければならない
		updateList.Add (Singleton<MonsterMotionManager>.GetInstance ());
		updateList.Add (Singleton<MonsterObjectManager>.GetInstance ());
		
		// Achievement管理初期化
		updateList.Add (Singleton<AchievementCountManager>.GetInstance());

		//-------------------- 以下、変更を禁止する。。 ------------------

		// 一時的にシーン管理クラスより先に呼び出す  戻すトランザクション
		setHierarchy( this.gameObject, SingletonGO<DownloadManager>.GetInstance() );		// DL管理

		// AssetBundle管理がInstanceより上に配置されていると依存関係の解決時に解決できないエラーを起こす。
		setHierarchy( this.gameObject, SingletonGO<AssetBundleManager>.GetInstance() );		// アセットバンドル管理

		// access is kept because ServerApi.InitServerApi below needs the same instance.
		setHierarchy( this.gameObject, access = SingletonGO<ServerAccess> .GetInstance ());	// リソース管理

		// Setting上で読まれているものなので、Sceneと同じレベルまで引き上げておく
		setHierarchy( this.gameObject, SingletonGO<MonsterLibraryDiscoveryFlagLocal> .GetInstance ());

		setHierarchy( this.gameObject, SingletonGO<PUNManager>.GetInstance() );
		
		// The lookup needs a GameObject named with Configure's full type name; Update, pause and
		// quit all read config afterwards.
		config = (Configure)AccessInstance<Configure>.access();
		ServerApi.InitServerApi(access);

		SceneBase.InitSceneBase(config);	// SceneBase初期化

		UIMessageRoot.SetMessageManager (Singleton<UIMessageManager>.GetInstance ());	// メッセージ管理

        //バージョン報告の為に、ローカルファイルを起動時に一度読み込む
        SoundManager.LoadStaySE();
        AssetBundleResource.InitEnvironment(config.deviceName);     // バージョンチェックの為に、環境チェックはInstance

		PrefabWindowBase.Initialize(null);

		dbgDispRoot = gui.CreateObject("Debug Info", null);
		// デバッグ表示はヒエラルキーに表示しない
		dbgDispRoot.hideFlags = HideFlags.HideInHierarchy;

		// Keeps this object and every manager parented under it by setHierarchy alive across scene
		// loads.
		DontDestroyOnLoad(this.gameObject);
	}

	void Start()
	{
		// Starts the first fps interval at the current time.
		lastInterval = Time.time;
		frames = 0x00;
	}

	private ScrambleBoolFalse	secure_IsDebugBuild;

    void Update()
    {
        // In debug builds the flag is scrambled and checked each frame; when IsData reports false,
        // the app quits, destroys this and the config object, loads EmptyScene and skips the rest
        // of the frame.
        if (Debug.isDebugBuild)
        {
            secure_IsDebugBuild.Scramble();
            if (secure_IsDebugBuild.IsData() == false)
            {
                Application.Quit();
                GameObject.Destroy(this.gameObject);
                GameObject.Destroy(config.gameObject);
                Application.LoadLevel("EmptyScene");

                return;
            }
        }
        foreach (SingletonInterface instance in updateList)
        {
            instance.Update();
        }

        SoundManager.Tick(Time.deltaTime);

        if (unloadAssets)
        {
            unloadAssets = false;

            Singleton<ResourceManager>.GetInstance().UnloadAssets();
        }

        if ( (Time.frameCount % forceGCInterval) == 0 ){
            GC.Collect();
        }
        // frames counts updates since lastInterval; once more than updateInterval seconds have
        // passed, fps is frames divided by the elapsed time. Example: 31 frames over 0.52 s gives
        // about 59.6.
        ++frames;
        float timeNow = Time.time;
        if (timeNow > lastInterval + updateInterval)
        {
            fps = (float)(frames / (timeNow - lastInterval));
            frames = 0x00;
            lastInterval = timeNow;
        }

        if ( config.showFPS )
        {
            if (dispDbgInfo == null)
            {
                dispDbgInfo = new UILabel[(int)DispDebugInfo.Max_e];
            }
            GUIManager gui = Singleton<GUIManager>.GetInstance();
            ResourceManager resmgr = Singleton<ResourceManager>.GetInstance();
            float deep = -200.0f;
            if (dispDbgInfo[(int)DispDebugInfo.FPS_e] == null)
            {
                UILabel instanceLabel = dispDbgInfo[(int)DispDebugInfo.FPS_e] = gui.CreateLabel("fps", dbgDispRoot, new Vector3(-300, 28 - Screen.height/2, deep), null, UIWidget.Pivot.TopLeft);
                instanceLabel.font = resmgr.LoadUIFont("Font/Seurat28pt dialog");
            }
            dispDbgInfo[(int)DispDebugInfo.FPS_e].text = "FPS: " + fps.ToString("f2");

            if (dispDbgInfo[(int)DispDebugInfo.Heep_e] == null)
            {
                UILabel instanceLabel = dispDbgInfo[(int)DispDebugInfo.Heep_e] = gui.CreateLabel("heap", dbgDispRoot, new Vector3(-300, 56 - Screen.height/2, deep), null, UIWidget.Pivot.TopLeft);
                instanceLabel.font = resmgr.LoadUIFont("Font/Seurat28pt dialog");
            }

            // The counter starts at -1, so the first frame samples. It then counts up until it
            // exceeds half of targetFrameRate: at 60 a sample is taken every 32 frames, and at -1
            // the half truncates to 0, so every second frame.
            if (0 > updateMemoryUsageCounter || Application.targetFrameRate/2 < updateMemoryUsageCounter) {
                updateMemoryUsageCounter = 0;
                lastMemoryUsage = PluginInterface.GetTaskInfo_MemoryUsage();
            }
            else {
                updateMemoryUsageCounter++;
            }

            long usedSysmem = lastMemoryUsage;
            string memory_mode = string.Empty;
            // A negative plugin result is replaced by Profiler.usedHeapSize without the "(Native)"
            // tag. The maximum stays in bytes while the current figure is shown in MiB, so
            // 157286400 bytes shows as 150.
            if (0 > usedSysmem) {
                usedSysmem = Profiler.usedHeapSize;
            }else{
                memory_mode = "(Native)";
            }
            if (maxMemoryUse < usedSysmem) {
                maxMemoryUse = usedSysmem;
            }
            dispDbgInfo[(int)DispDebugInfo.Heep_e].text = string.Format("SysMem:{0} / {1} MiB {2} (max:{3}byte)", usedSysmem / 1048576L, SystemInfo.systemMemorySize, memory_mode, maxMemoryUse);

            // The user id label is created only once an account exists, and its text is set at
            // creation only.
            if (dispDbgInfo[(int)DispDebugInfo.GameUserId_e] == null)
            {
                SystemData.AccountInfo account = SystemData.Account;
                if (account != null)
                {
                    UILabel instanceLabel = dispDbgInfo[(int)DispDebugInfo.GameUserId_e] = gui.CreateLabel("gameuser_id", dbgDispRoot, new Vector3(80, 28 - Screen.height/2, deep), null, UIWidget.Pivot.TopLeft);
                    instanceLabel.font = resmgr.LoadUIFont("Font/Seurat28pt dialog");
                    instanceLabel.text = account.gameuser_id;
                }
            }
        }

        if (dispDbgInfo != null)
        {
            // Each label is toggled only when its active state disagrees with showFPS, so
            // switching showFPS off hides the labels and switching it on reuses them.
            foreach (UILabel lbl in dispDbgInfo)
            {
                if (null == lbl)
                {
                    continue;
                }
                bool active = VersionUtility.IsActiveSelf(lbl.gameObject);
                if (active)
                {
                    if (config.showFPS)
                    {
                        continue;
                    }
                }
                else
                {
                    if (!config.showFPS)
                    {
                        continue;
                    }
                }
                VersionUtility.SetActiveSelf(lbl.gameObject, !active);
            }
        }

        {
            if (config.EnableDebugManager)
            {
                // IsInstance is checked first so that at most one DebugManager is created and
                // parented here.
                if (!SingletonGO<DebugManager>.IsInstance())
                {
                    setHierarchy(this.gameObject, SingletonGO<DebugManager>.GetInstance());
                }
            }
            else
            {
                DebugManager dbgMgr = SingletonGO<DebugManager>.TestInstance();
                if (null != dbgMgr)
                {
                    // 非表示にする際には本体をDontDestroyOnLoadの対象から外す
                    dbgMgr.transform.parent = null;
                    GameObject.Destroy(dbgMgr.gameObject);
                    dbgMgr = null;
                }
            }
        }

        // Runs every frame after all other work, in debug and release builds alike.
        UserData.UpdateSecurity();
        TeamTotalPower.UpdateSecurity();
    }

	void FixedUpdate()
	{//Physicsの挙動を安定化させるのにUpdateを同期する
		foreach(SingletonInterface instance in fixedUpdateList)
		{
			instance.FixedUpdate();
		}
	}

	void OnApplicationPause( bool pause )
	{

		int nowClearAllCache = Singleton<FileManager>.GetInstance().CheckClearAllCacheFromFile()?1:0;

		// oldClearAllCache starts at -1, so a resume with no recorded pause never reaches the exit
		// path. CallExitAppSetting runs only when a pause was recorded, the cache flag is set now
		// and setEnableClearAllCacheQuitApp has been called.
		if ( pause )
		{//ポーズの場合はClearCacheを記録
			oldClearAllCache = nowClearAllCache;
		}else if ( 
				  -1 != oldClearAllCache
				  && 1 == nowClearAllCache
				  && enableClearAllCacheQuitApp
				  )
		{
			SceneController sceneController = config.GetComponent<SceneController> ();
			if (null != sceneController)
			{
				SceneBase scene = sceneController.CurrentScene;
				if ( null != scene)
				{
					scene.CallExitAppSetting();
				}
			}
		}

		// This runs for pause and resume alike, and message events are cancelled in both cases.
		SoundManager.Pause ( pause );

		// 中断中ならメッセージの送受信を解除
		Singleton<UIMessageManager> .GetInstance ().CancemEvent();

		if ( pause )
		{
			Singleton<ErrorReportManager>.GetInstance().AutoCleanupException();
		}


	}


	void OnApplicationQuit()
	{
		// Removes the SceneController component from the config object, then this object, then
		// runs the error report cleanup.
		SceneController sceneController = config.GetComponent<SceneController> ();
		Debug.Log ( "OnApplicationQuit()" );
		if ( sceneController != null )
		{
			GameObject.Destroy (sceneController);
		}

		GameObject.Destroy (this.gameObject);

		Singleton<ErrorReportManager>.GetInstance().AutoCleanupException();
	}

	private void ChangeMusicPlayerState( string state )
	{
		SoundManager.ChangePlayerState( state );
	}

	private void setHierarchy( GameObject parent, Component child )
	{// 上位階層に管理クラスを配置する
		// Parenting under this object lets its DontDestroyOnLoad cover the child as well.
		child.transform.parent = parent.transform;
	}

	public static void setEnableClearAllCacheQuitApp()
	{
		// Static, so once set it holds for every later resume; nothing here resets it.
		enableClearAllCacheQuitApp = true;
	}
	private static bool enableClearAllCacheQuitApp = false;

	private int updateMemoryUsageCounter = -1;
	private int oldClearAllCache = -1;

	private long lastMemoryUsage = 0;
}
