/*
 * Base for every screen. Scenes form a tree of MonoBehaviour components: SceneController creates
 * the root and entrySubScene creates children. The argument and parent are handed over through
 * static fields because AddComponent runs Awake at once. Unity's Awake, Start and Update drive the
 * virtual lifecycle through flags, and every step is wrapped by trapException so errors go to
 * OnException. sceneExit marks a scene, and its next Update finalizes it, destroys it and reports
 * to the parent's EndSubSceneNotify; finalizeScene runs once and handles children first. Static
 * counters of server accesses across all scenes keep the device awake, and the remaining helpers
 * forward dialogs, fades and layout to GUIManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// シーン基底クラス.
/// ゲームの各画面はこのクラスの派生で、SceneController(ルートシーン)とentrySubScene(サブシーン)から
/// コンポーネントとして生成されます.
/// 起動: Hello → AwakeScene → EntryScene → StartScene → UpdateScene(毎フレーム)
/// 終了: DestroyScene → Terminate → Cleanup → 親のEndSubSceneNotify
/// </summary>
public abstract class SceneBase : MonoBehaviour
{
	#region 型定義
	/// <summary>
	/// シーンの終了結果. 親シーンのEndSubSceneNotifyへ渡されます.
	/// </summary>
	public class EndResult
	{
		/// <summary> 終了コード </summary>
		public int		EndCode;
		/// <summary> 終了コードに添えるパラメータ </summary>
		public object	Param;

		/// <summary> メニュー系の汎用終了コード: 次へ進む </summary>
		public const int Next	= 1;
		/// <summary> メニュー系の汎用終了コード: 取り消し(通信エラーのキャンセルと同じ値) </summary>
		public const int Cancel	= -1;
		/// <summary> 親がremoveSubSceneで取り除いたときの終了コード(どの通知先の終了コードとも重ならない値) </summary>
		public const int Removed	= -200;

		/// <summary> 結果を持たない終了 </summary>
		public enum RESULT
		{
			NON = 0,	///< 結果なし
		}

		/// <summary> 終了コード0(結果なし) </summary>
		public EndResult()
		{
			EndCode	= 0;
			Param	= null;
		}

		public EndResult(int endCode)
		{
			EndCode	= endCode;
			Param	= null;
		}

		public EndResult(int endCode, object param)
		{
			EndCode	= endCode;
			Param	= param;
		}

		/// <summary> 列挙値の終了コード(値をそのまま終了コードにします) </summary>
		public EndResult(System.Enum endCode, object param = null)
		{
			// Convert.ToInt32 takes the enum's underlying value, so SceneEndCode.StartBattle_e
			// becomes end code 2.
			EndCode	= Convert.ToInt32(endCode);
			Param	= param;
		}
	}

	/// <summary>
	/// シーン間で受け渡す結果コード.
	/// お知らせ取得の値はGetNewsの終了コードと同じ値です.
	/// </summary>
	public enum ResultCode
	{
		Success_e					= 0,	///< 成功
		Restart_e					= -100,	///< やり直し(通信切断)
		BackPressed_e				= -101,	///< 戻るが押された
		AccountNotFoundClient_e		= -102,	///< 端末にアカウントがない
		AccountNotFoundServer_e		= -103,	///< サーバにアカウントがない
		LoginCodeAlreadyUsed_e		= -104,	///< ログインコード使用済み
		InvalidVersion_e			= -105,	///< バージョン不正

		NEWS_STATUS_LOAD_ERROR		= -1,	///< 取得エラー
		NEWS_STATUS_LOAD_OK			= 1,	///< 取得OK
		NEWS_STATUS_LOAD_NOTHING	= 2,	///< 取得なし
		NEWS_STATUS_LOAD_BUSY		= 4,	///< 他Newsデータ取得中
		NEWS_STATUS_LOAD_ING		= 5,	///< 自Newsデータ取得中
	}

	/// <summary>
	/// 成否だけを返すシーンの終了コード.
	/// </summary>
	public enum SceneResult
	{
		SUCCESS	= 1,	///< 成功(ModeQuestはGameFirstの1でユーザデータを読み直す)
	}

	/// <summary>
	/// 汎用の終了コード(WiFiロビー系ほか).
	/// </summary>
	public enum SceneEndCode
	{
		Back_e				= 0,	///< 戻る(親メニューへ)
		StartBattle_e		= 2,	///< 対戦開始
		MoveToMainGame_e	= 3,	///< メインゲーム(クエスト選択)へ
	}

	/// <summary>
	/// レイヤー種別.
	/// </summary>
	public enum LAYER_TYPE
	{
		/// <summary>
		/// sceneSetLayer's overload casts this to int and uses it as the Unity layer number.
		/// </summary>
		UI			= 8,
	}
	#endregion

	#region 共通参照(static)
	/// <summary> コンフィギュア </summary>
	public static Configure			_config;
	/// <summary> 画面設定 </summary>
	public static ScreenSetting		_screen;
	/// <summary> GUI管理 </summary>
	public static GUIManager		_guiMng;
	/// <summary> リソース管理 </summary>
	public static ResourceManager	_resMng;
	/// <summary> GUI Root </summary>
	public static GameObject		_uiSysRoot;
	/// <summary> NGUIの最上位(GUI Root) </summary>
	public static GameObject		_nguiTop;
	/// <summary> メニューの出入りのトゥイーン時間(60FPS基準の秒) </summary>
	public static float				_easeTime = 0.3f;

	/// <summary>
	/// 共通参照を初期化します. Instance.Awakeから呼ばれます.
	/// </summary>
	public static void InitSceneBase(Configure config)
	{
		_config		= config;
		// ScreenSetting is looked up on the Configure object itself, so both must sit on the same
		// GameObject; a null config leaves _screen null.
		_screen		= (config != null) ? config.GetComponent<ScreenSetting>() : null;
		_guiMng		= Singleton<GUIManager>.GetInstance();
		_resMng		= Singleton<ResourceManager>.GetInstance();
		// The GUI roots are cached once here; later calls to the scene helpers use these cached
		// references.
		_uiSysRoot	= _guiMng.UiSysRoot;
		_nguiTop	= _guiMng.NGUITop;
	}
	#endregion

	#region シーン生成の受け渡し
	// AddComponentの中でAwakeが走るので、生成前に引数と親をここへ置いておく
	private static object		_nextIO			= null;
	private static SceneBase	_nextParent		= null;
	/// <summary>
	/// This flag tells "nothing pending" apart from a pending setting whose io and parent are both
	/// null, as for a root scene with no argument.
	/// </summary>
	private static bool			_hasNextSetting	= false;

	/// <summary>
	/// 次に生成するシーンの引数と親を設定します(SceneControllerとentrySubSceneが使います).
	/// </summary>
	internal static void setNextSceneSetting(object io, SceneBase parent)
	{
		_nextIO			= io;
		_nextParent		= parent;
		_hasNextSetting	= true;
	}

	internal static void clearNextSceneSetting()
	{
		// Clearing all three fields means a scene added later without setNextSceneSetting cannot
		// pick up a stale argument or parent.
		_nextIO			= null;
		_nextParent		= null;
		_hasNextSetting	= false;
	}
	#endregion

	#region メンバ
	private object				_io				= null;		///< シーン引数
	private SceneBase			_parentScene	= null;		///< 親シーン
	/// <summary> サブシーン(登録順) </summary>
	protected List<SceneBase>	_subScenes		= new List<SceneBase>();
	private List<GameObject>	_sceneObjects	= new List<GameObject>();	///< sceneAddObjectで登録したオブジェクト

	private bool				_isHello		= false;	///< Hello済み
	private bool				_isAwaked		= false;	///< AwakeScene/EntryScene済み
	private bool				_isStarted		= false;	///< StartScene済み
	private bool				_isPause		= false;	///< UpdateScene停止中
	private bool				_isExit			= false;	///< 終了要求済み
	private bool				_isFinalized	= false;	///< 終了処理済み
	private EndResult			_endResult		= null;		///< 終了結果
	/// <summary>
	/// Counts only the accesses this scene entered and has not exited; finalizeScene releases
	/// whatever is left all at once.
	/// </summary>
	private int					_serverAccessCount = 0;		///< このシーンが開始したサーバアクセス数

	/// <summary>
	/// This total is shared by all scenes, and the idle timer stays disabled while it is above
	/// zero.
	/// </summary>
	private static int			_serverAccessTotal = 0;		///< 全シーンのサーバアクセス数
	#endregion

	#region 派生クラスが実装する処理
	/// <summary> シーン生成時(UIの土台作り). falseを返すと次のフレームで再度呼ばれます. </summary>
	protected virtual bool Hello()
	{
		return true;
	}
	/// <summary> シーン起動時 </summary>
	protected virtual void AwakeScene()
	{
	}
	/// <summary> 起動後、引数を受け取ったとき </summary>
	protected virtual void EntryScene()
	{
	}
	/// <summary> 最初の更新の前 </summary>
	protected virtual void StartScene()
	{
	}
	/// <summary> 毎フレームの更新 </summary>
	protected virtual void UpdateScene()
	{
	}
	/// <summary> シーン破棄時 </summary>
	protected virtual void DestroyScene()
	{
	}
	/// <summary> 破棄の後の終了処理 </summary>
	protected virtual void Terminate()
	{
	}
	/// <summary> 終了処理の後の後片付け </summary>
	protected virtual void Cleanup()
	{
	}
	/// <summary> サブシーンが終了したときの通知 </summary>
	protected virtual void EndSubSceneNotify(SceneBase endScene, EndResult result)
	{
	}
	/// <summary> マルチアスペクト(縦長画面)への配置調整 </summary>
	protected virtual void setMultiAspect()
	{
	}
	/// <summary> アプリケーションのポーズ/再開 </summary>
	protected virtual void PauseApplication(bool isPause)
	{
	}
	/// <summary> バックキー(キャンセル)の処理. 処理したらtrue. </summary>
	public virtual bool DefaultCancel()
	{
		return false;
	}
	/// <summary> シーンの処理中の例外を捕まえるか </summary>
	protected virtual bool enableSceneTrapException()
	{
		// Returning false lets exceptions propagate out of trapException. CallExitAppSetting and
		// NotifyExceptionToErrorReportScene also read it, and will not switch away from a current
		// scene that returns false.
		return true;
	}
	/// <summary> 捕まえた例外の処理. 既定はエラーレポートのシーンへ移ります. </summary>
	public virtual void OnException(Exception e)
	{
		NotifyExceptionToErrorReportScene(e);
	}
	#endregion

	#region Unityイベント
	void Awake()
	{
		// Taking the pending setting here works because AddComponent runs Awake before it returns.
		// A scene added any other way gets no argument and no parent.
		if (_hasNextSetting)
		{
			_io				= _nextIO;
			_parentScene	= _nextParent;
			clearNextSceneSetting();
		}
		if (null != _parentScene)
		{
			// The scene registers with its parent before Hello, so the parent already lists the
			// child even if Hello fails.
			_parentScene._subScenes.Add(this);
		}

		trapException(delegate() { stepHello(); });
	}

	void Start()
	{
		// Start does nothing if Hello has not succeeded yet or the scene is already finalized;
		// Update then calls stepStart later.
		if (!_isAwaked || _isFinalized)
		{
			return;
		}
		trapException(delegate() { stepStart(); });
	}

	void Update()
	{
		if (_isFinalized)
		{
			return;
		}
		// A pending exit is handled at the next Update and before any UpdateScene, so UpdateScene
		// never runs again once sceneExit has been called.
		if (_isExit)
		{
			finishExit();
			return;
		}

		trapException(delegate()
		{
			// Each Update performs at most one stage: Hello with AwakeScene and EntryScene, then
			// StartScene, then regular updates. A scene whose Hello failed in Awake therefore
			// starts one frame after Hello succeeds.
			if (!_isAwaked)
			{
				stepHello();
				return;
			}
			if (!_isStarted)
			{
				stepStart();
				return;
			}
			if (!_isPause)
			{
				UpdateScene();
				// Only debug builds can inject a test exception, after each UpdateScene.
				if (Debug.isDebugBuild)
				{
					DebugRaiseException("Scene");
				}
			}
		});
	}

	void OnApplicationPause(bool pause)
	{
		if (_isAwaked && !_isFinalized)
		{
			PauseApplication(pause);
		}
	}

	void OnDestroy()
	{
		// 親ごと破棄されたときもここで終了処理を行う(親への通知はしない)
		finalizeScene();
	}
	#endregion

	#region 内部処理
	private void stepHello()
	{
		if (!_isHello)
		{
			// When Hello returns false nothing else runs. _isHello also tells finalizeScene
			// whether Cleanup is due.
			if (!Hello())
			{
				return;
			}
			_isHello = true;
		}
		// AwakeScene and EntryScene always run back to back, in the same frame as the successful
		// Hello.
		_isAwaked = true;
		AwakeScene();
		EntryScene();
	}

	private void stepStart()
	{
		if (_isStarted)
		{
			return;
		}
		// The flag is set before StartScene, so a throw inside StartScene still counts as started
		// and StartScene is not retried.
		_isStarted = true;
		StartScene();

		// ルートシーンの開始時、フェードインを任されていなければ画面を表示する
		if (null == _parentScene)
		{
			SceneController controller = getSceneController();
			// The fade-in happens only while this scene is still the controller's current root and
			// was loaded with bFadeInStart false. Otherwise the scene is expected to fade itself
			// in.
			if (null != controller && controller.CurrentScene == this && !controller.IsFadeInStart && null != _guiMng)
			{
				_guiMng.ReqFadeInMino();
			}
		}
	}

	private void trapException(Action step)
	{
		// With trapping off, an exception leaves this method and reaches Unity's own handling.
		if (!enableSceneTrapException())
		{
			step();
			return;
		}
		try
		{
			step();
		}
		catch (Exception e)
		{
			Debug.LogError("Raised Exception!!!");
			Debug.LogError(e.ToString());
			// After the exception is logged, the scene's OnException handles it; by default that
			// queues a change to ModeException.
			OnException(e);
		}
	}

	/// <summary>
	/// 終了要求されたシーンを破棄し、親に結果を通知します.
	/// </summary>
	private void finishExit()
	{
		SceneBase parent = _parentScene;
		// A scene that exits without a result reports end code 0.
		EndResult result = (null != _endResult) ? _endResult : new EndResult(0);

		// finalizeScene runs before Destroy so DestroyScene, Terminate and Cleanup finish in this
		// frame. Unity destroys the object at the end of the frame, and the later OnDestroy finds
		// _isFinalized already set.
		finalizeScene();
		Destroy(gameObject);

		// The parent is notified after this scene is finalized, so EndSubSceneNotify can create a
		// replacement. The call goes through the parent's trapException, so the parent's own
		// handler deals with its exceptions. A finalized parent is not notified.
		if (null != parent && !parent._isFinalized)
		{
			parent.trapException(delegate() { parent.EndSubSceneNotify(this, result); });
		}
		else if (null == parent)
		{
			Debug.LogWarning("root scene " + GetType().Name + " exit: code " + result.EndCode);
		}
	}

	/// <summary>
	/// 破棄処理(一度だけ): サブシーン、DestroyScene、Terminate、Cleanup、登録オブジェクト、サーバアクセス.
	/// </summary>
	internal void finalizeScene()
	{
		if (_isFinalized)
		{
			return;
		}
		// The flag is set first so the nested calls from children and from OnDestroy return at
		// once.
		_isFinalized = true;

		// 子から先に片付ける
		SceneBase[] subs = _subScenes.ToArray();
		// The copy is needed because each child's finalizeScene removes that child from
		// _subScenes; children are handled in reverse order of registration.
		for (int i = subs.Length - 1; i >= 0; --i)
		{
			// Casting to object tests the plain reference and bypasses Unity's overloaded ==,
			// which treats destroyed objects as null. A destroyed child that was never finalized
			// still gets its teardown this way.
			if (null != (object)subs[i])
			{
				subs[i].finalizeScene();
			}
		}
		_subScenes.Clear();

		// DestroyScene and Terminate run only if AwakeScene ran, and Cleanup only if Hello
		// succeeded. Each call is trapped separately, so one that throws does not skip the others.
		if (_isAwaked)
		{
			trapException(delegate() { DestroyScene(); });
			trapException(delegate() { Terminate(); });
		}
		if (_isHello)
		{
			trapException(delegate() { Cleanup(); });
		}

		foreach (GameObject obj in _sceneObjects)
		{
			if (null != obj)
			{
				Destroy(obj);
			}
		}
		_sceneObjects.Clear();

		// Every access this scene entered but never exited is released, so a scene closed
		// mid-request cannot keep the device awake.
		releaseServerAccess(_serverAccessCount);

		if (null != (object)_parentScene)
		{
			_parentScene._subScenes.Remove(this);
		}
	}

	private static void releaseServerAccess(int count)
	{
		if (count <= 0)
		{
			return;
		}
		// The total cannot drop below zero. Example: total 3 with 2 released leaves 1, so the
		// timer stays disabled; releasing 1 more reaches 0 and the id is set back with false.
		_serverAccessTotal = Math.Max(0, _serverAccessTotal - count);
		if (0 == _serverAccessTotal)
		{
			CommonUtility.IdleTimerDisabledWithId("SceneServerAccess", false);
		}
	}

	private static SceneController getSceneController()
	{
		if (null != _config)
		{
			// The cached Configure is used when present; before InitSceneBase runs, the lookup
			// falls back to the object from AccessInstance<Configure>.accessGO().
			return _config.GetComponent<SceneController>();
		}
		GameObject go = AccessInstance<Configure>.accessGO();
		return (null != go) ? go.GetComponent<SceneController>() : null;
	}
	#endregion

	#region シーン引数・親子
	/// <summary>
	/// シーン引数を取得します. 型が違えばnull(値型ならdefault).
	/// </summary>
	protected T getIO<T>()
	{
		// `is` is false for null, so a missing argument returns null, or the value type's default
		// such as 0 for getIO<int>().
		if (_io is T)
		{
			return (T)_io;
		}
		return default(T);
	}

	/// <summary> 親シーン </summary>
	public SceneBase ParentScene
	{
		get { return _parentScene; }
	}

	/// <summary>
	/// 親をたどって指定型のシーンを探します.
	/// </summary>
	protected T getParentScene<T>() where T : SceneBase
	{
		// The search starts at the direct parent, never at this scene, and returns the nearest
		// match.
		for (SceneBase scene = _parentScene; null != scene; scene = scene._parentScene)
		{
			T ret = scene as T;
			if (null != ret)
			{
				return ret;
			}
		}
		return null;
	}

	/// <summary> 終了要求済みか </summary>
	public bool IsExit
	{
		get { return _isExit; }
	}

	/// <summary> 終了結果(終了要求前はnull) </summary>
	public EndResult SceneEndResult
	{
		get { return _endResult; }
	}
	#endregion

	#region サブシーン
	/// <summary>
	/// サブシーンを生成します. 子のGameObjectにT型のシーンを追加し、ioを引数として渡します.
	/// </summary>
	protected T entrySubScene<T>(object io = null) where T : SceneBase
	{
		// The child object is named after T, takes this scene's layer, and sits under this scene
		// with an identity local transform.
		GameObject go = new GameObject(typeof(T).Name);
		go.layer = gameObject.layer;
		go.transform.parent = transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;
		go.transform.localScale = Vector3.one;

		// The finally clears the handoff even if AddComponent throws, so no later scene inherits
		// this io and parent.
		setNextSceneSetting(io, this);
		T scene;
		try
		{
			scene = go.AddComponent<T>();
		}
		finally
		{
			clearNextSceneSetting();
		}
		return scene;
	}

	/// <summary>
	/// サブシーンを取得します.
	/// </summary>
	/// <param name="recursive">falseなら直下のサブシーンのみ</param>
	protected T getSubScene<T>(bool recursive = true) where T : SceneBase
	{
		// Direct children are searched first in registration order, skipping finalized ones. Only
		// after that does the search go depth-first into each child.
		foreach (SceneBase scene in _subScenes)
		{
			T ret = scene as T;
			if (null != ret && !scene._isFinalized)
			{
				return ret;
			}
		}
		if (recursive)
		{
			foreach (SceneBase scene in _subScenes)
			{
				T ret = scene.getSubScene<T>(true);
				if (null != ret)
				{
					return ret;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// サブシーンをすぐに取り除き、親へ終了コードRemovedで通知します.
	/// 終了済みのシーンなら何もしません(毎フレーム呼ばれても通知は一度だけ).
	/// </summary>
	protected void removeSubScene(SceneBase scene)
	{
		// Once a scene is finalized, later calls return here, so calling this every frame is
		// harmless.
		if (null == (object)scene || scene._isFinalized)
		{
			return;
		}
		// The parent is read before finalizeScene, because finalizeScene takes the scene out of
		// its parent's list.
		SceneBase parent = scene._parentScene;
		scene.finalizeScene();
		// Unity's == reports a destroyed object as null, so Destroy is skipped for a scene whose
		// object is already gone.
		if (null != scene)
		{
			Destroy(scene.gameObject);
		}

		if (null != parent && !parent._isFinalized)
		{
			// The notification is immediate, unlike sceneExit, which waits for the next Update.
			// The end code is always EndResult.Removed (-200).
			parent.trapException(delegate() { parent.EndSubSceneNotify(scene, new EndResult(EndResult.Removed)); });
		}
	}
	#endregion

	#region シーン遷移
	/// <summary>
	/// このシーンを終了し、次のフレームで親シーンへ結果を通知します.
	/// </summary>
	protected void sceneExit(EndResult result = null)
	{
		// Only the first call counts. Its result is kept, and a null result is later reported as
		// code 0.
		if (_isExit || _isFinalized)
		{
			return;
		}
		_isExit		= true;
		_endResult	= result;
	}

	/// <summary>
	/// ルートシーンを切り替えます.
	/// </summary>
	/// <param name="sceneName">シーンのクラス名</param>
	/// <param name="bFadeInStart">次のシーンが自分でフェードインするならtrue</param>
	/// <param name="param">次のシーンの引数</param>
	protected void sceneChange(string sceneName, bool bFadeInStart = true, object param = null)
	{
		SceneController controller = getSceneController();
		if (null == controller)
		{
			Debug.LogError("SceneController not found : " + sceneName);
			return;
		}
		// ChangeScene only records the request; the switch itself happens in
		// SceneController.Update.
		controller.ChangeScene(sceneName, bFadeInStart, param);
	}

	/// <summary> UpdateSceneを止めます </summary>
	protected void scenePause()
	{
		_isPause = true;
	}

	/// <summary> UpdateSceneを再開します </summary>
	protected void sceneResume()
	{
		_isPause = false;
	}

	/// <summary> UpdateScene停止中か </summary>
	public bool IsPause
	{
		get { return _isPause; }
	}

	/// <summary>
	/// アプリ終了の設定(キャッシュ全消去が指示されたときにInstanceから呼ばれる).
	/// </summary>
	public void CallExitAppSetting()
	{
		if (!enableSceneTrapException())
		{
			// 例外/終了シーンの最中はそのまま
			return;
		}
		ModeExitApp.setDialogKey("quitApp");
		sceneChange("ModeExitApp", true, null);
	}
	#endregion

	#region サーバアクセス
	/// <summary>
	/// サーバアクセス開始. 全シーンで一つでもアクセス中ならスリープを止めます.
	/// </summary>
	protected void sceneEnterServerAccess()
	{
		// Entries are counted both per scene and globally; only the step from 0 to 1 disables the
		// idle timer.
		++_serverAccessCount;
		++_serverAccessTotal;
		if (1 == _serverAccessTotal)
		{
			CommonUtility.IdleTimerDisabledWithId("SceneServerAccess", true);
		}
	}

	/// <summary>
	/// サーバアクセス終了. 自分が開始していなければ親が開始したものを終わらせます.
	/// </summary>
	protected void sceneExitServerAccess()
	{
		// Walks up from this scene to the first scene in the chain with open accesses. Example:
		// the child has 0 and its parent 2, so the parent drops to 1 and the total drops by one.
		// If no scene in the chain has any, nothing changes.
		for (SceneBase scene = this; null != scene; scene = scene._parentScene)
		{
			if (0 < scene._serverAccessCount)
			{
				--scene._serverAccessCount;
				releaseServerAccess(1);
				return;
			}
		}
	}

	/// <summary> このシーンがサーバアクセス中か </summary>
	public bool IsServerAccess
	{
		get { return 0 < _serverAccessCount; }
	}

	/// <summary> どこかのシーンがサーバアクセス中か </summary>
	public static bool IsServerAccessAny
	{
		get { return 0 < _serverAccessTotal; }
	}
	#endregion

	#region ダイアログ
	/// <summary>
	/// ダイアログを表示します(先に開いているものがあれば順番待ち).
	/// </summary>
	protected DialogBase sceneDialogBox(string dialogKey, DialogBoxBase.OnFinish method = null, string key = null, params string[] optionText)
	{
		return _guiMng.AddDialog(dialogKey, method, key, optionText);
	}

	/// <summary>
	/// ダイアログを割り込みで表示します(開いているものは閉じて後回し).
	/// </summary>
	protected DialogBase sceneDialogBoxInterrupt(string dialogKey, DialogBoxBase.OnFinish method = null, string key = null, params string[] optionText)
	{
		return _guiMng.InsertDialog(dialogKey, method, key, optionText);
	}

	/// <summary>
	/// 割り込みダイアログが破棄されたので、後回しのダイアログを開き直します.
	/// </summary>
	protected void sceneDidDialogDestroy(DialogBoxBase dialog)
	{
		_guiMng.OpenTopDialog();
	}

	/// <summary> 表示中(と順番待ち)のダイアログ数 </summary>
	protected int sceneDialogCount()
	{
		return _guiMng.GetDialogCount();
	}

	/// <summary> ダイアログを閉じます </summary>
	protected void sceneDialogClose(DialogBoxBase dialog, float duration = 0.15f)
	{
		if (null == dialog)
		{
			return;
		}
		dialog.Close(true, duration, false);
	}
	#endregion

	#region フェード
	/// <summary> 画面切り替えのフェードアウト(ミノ) </summary>
	protected void sceneSetFadeOut(float fadeTime = 0.5f)
	{
		_guiMng.ReqFadeOutMino();
	}

	/// <summary> 画面切り替えのフェードイン(ミノ) </summary>
	protected void sceneSetFadeIn(float fadeTime = 0.5f)
	{
		_guiMng.ReqFadeInMino();
	}

	/// <summary> 画面切り替えのフェードが終わったか </summary>
	protected bool sceneIsFadeEnd()
	{
		return _guiMng.isFadeMinoEnd();
	}

	/// <summary> 黒へフェードアウト </summary>
	protected void setBlackFadeOut(float fadeTime = 0.5f)
	{
		_guiMng.setBlackFade(0.0f, 1.0f, fadeTime);
	}

	/// <summary> 黒からフェードイン </summary>
	protected void setBlackFadeIn(float fadeTime = 0.5f)
	{
		_guiMng.setBlackFade(1.0f, 0.0f, fadeTime);
	}

	/// <summary> 白へフェードアウト </summary>
	protected void setWhiteFadeOut(float fadeTime = 0.5f)
	{
		_guiMng.setWhiteFade(0.0f, 1.0f, fadeTime);
	}

	/// <summary> 白からフェードイン </summary>
	protected void setWhiteFadeIn(float fadeTime = 0.5f)
	{
		_guiMng.setWhiteFade(1.0f, 0.0f, fadeTime);
	}

	protected bool sceneIsBlackFadeEnd()
	{
		return _guiMng.isFadeEnd();
	}

	protected bool sceneIsWhiteFadeEnd()
	{
		return _guiMng.isFadeEnd();
	}

	/// <summary> 黒(白)のフェード板が出ているか </summary>
	protected bool isActiveBlackFadeOut()
	{
		return _guiMng.isActiveFade();
	}

	/// <summary> 黒(白)のフェード板を消します </summary>
	protected void disableBlackFadeOut()
	{
		_guiMng.disableFade();
	}
	#endregion

	#region オブジェクト
	/// <summary>
	/// オブジェクトをシーンに登録し、親の下へ置きます(ローカルの配置はそのまま).
	/// 登録したオブジェクトはシーンの破棄時に一緒に破棄されます.
	/// </summary>
	protected void sceneAddObject(GameObject parent, GameObject obj)
	{
		if (null == obj)
		{
			return;
		}
		Transform trs = obj.transform;
		Vector3 pos = trs.localPosition;
		Quaternion rot = trs.localRotation;
		Vector3 scl = trs.localScale;

		// In Unity, setting Transform.parent keeps the world pose, so the local position, rotation
		// and scale are saved and restored to keep the object's own layout. A null parent means
		// this scene's object.
		trs.parent = (null != parent) ? parent.transform : transform;
		trs.localPosition = pos;
		trs.localRotation = rot;
		trs.localScale = scl;

		// Adding the same object again is ignored, so each object is destroyed only once with the
		// scene.
		if (!_sceneObjects.Contains(obj))
		{
			_sceneObjects.Add(obj);
		}
	}

	/// <summary>
	/// オブジェクトと子すべてのレイヤーを設定します.
	/// </summary>
	protected void sceneSetLayer(GameObject obj, int layer)
	{
		if (null == obj)
		{
			return;
		}
		foreach (Transform trs in VersionUtility.GetComponentsInChildren<Transform>(obj))
		{
			trs.gameObject.layer = layer;
		}
	}

	protected void sceneSetLayer(GameObject obj, LAYER_TYPE layer)
	{
		sceneSetLayer(obj, (int)layer);
	}

	/// <summary>
	/// UIを親の下へ置き直し、親のレイヤーに合わせます(ローカルの配置はそのまま).
	/// </summary>
	protected void sceneSetUIParent(Transform parent, Transform child)
	{
		if (null == child)
		{
			return;
		}
		Vector3 pos = child.localPosition;
		Quaternion rot = child.localRotation;
		Vector3 scl = child.localScale;

		// A null parent puts the UI under _uiSysRoot, and the layer is then copied from whichever
		// parent was chosen.
		child.parent = (null != parent) ? parent : _uiSysRoot.transform;
		child.localPosition = pos;
		child.localRotation = rot;
		child.localScale = scl;

		sceneSetLayer(child.gameObject, child.parent.gameObject.layer);
	}

	/// <summary>
	/// 現在の位置から指定位置までトゥイーンで移動します(_easeTime、FPS補正).
	/// </summary>
	protected TweenPosition sceneTweenPosition(GameObject go, Vector3 pos, UITweener.Method method, UITweener.OnFinished onFinished = null)
	{
		if (null == go)
		{
			return null;
		}
		// The duration scales with the configured FPS: at 30 it is 0.3 × 30/60 = 0.15 s, and at 60
		// it is 0.3 s.
		float fps = (null != _config) ? _config.FPS : 60.0f;
		TweenPosition tween = TweenPosition.Begin(go, _easeTime * (fps / 60.0f), pos);
		tween.method = method;
		tween.onFinished = onFinished;
		return tween;
	}
	#endregion

	#region 例外
	private static string	_debugRaiseExceptionType	= null;
	private static bool		_randomDebugRaiseException	= false;

	/// <summary> 次に指定種別の処理で例外を発生させます(デバッグ用) </summary>
	public static void setDebugRaiseExceptionType(string type)
	{
		_debugRaiseExceptionType = type;
	}

	/// <summary> ランダムに例外を発生させます(デバッグ用) </summary>
	public static void setRandomDebugRaiseException(bool enable)
	{
		_randomDebugRaiseException = enable;
	}

	/// <summary>
	/// デバッグ指定があれば例外を発生させます.
	/// </summary>
	/// <param name="type">処理種別 "Scene" "UI" "Net"</param>
	/// <param name="enableRandom">ランダム発生の対象にするか</param>
	public static void DebugRaiseException(string type, bool enableRandom = true)
	{
		if (!Debug.isDebugBuild)
		{
			return;
		}
		// The one-shot type is cleared before the throw, so it fires only once.
		if (null != _debugRaiseExceptionType && _debugRaiseExceptionType == type)
		{
			_debugRaiseExceptionType = null;
			throw new InvalidOperationException("debug raise exception : " + type);
		}
		// Random.Range with int bounds excludes the upper one, so about one call in 1000 throws.
		if (enableRandom && _randomDebugRaiseException && 0 == UnityEngine.Random.Range(0, 1000))
		{
			throw new InvalidOperationException("debug random raise exception : " + type);
		}
	}

	/// <summary>
	/// 例外をエラーレポートのシーン(ModeException)へ渡します.
	/// </summary>
	public static void NotifyExceptionToErrorReportScene(Exception e)
	{
		// The exception is stored first, so it is recorded even when no controller is found or the
		// scene change is refused.
		ModeException.setLastException(e);

		SceneController controller = getSceneController();
		if (null == controller)
		{
			return;
		}
		SceneBase current = controller.CurrentScene;
		if (null != current && !current.enableSceneTrapException())
		{
			// 例外/終了シーンの最中はループしないように移らない
			return;
		}
		controller.ChangeScene("ModeException", true, null);
	}
	#endregion
}
