/*
 * Abstract scene base for quest-mode menus: Hello creates a per-type root UI object, and every
 * panel built by createUI or loadUI is parented under it, so Cleanup can destroy them all at once.
 * The shared title bar, status, menu and ticker are held in static fields set through
 * SetCommonView, so every menu instance sees the same parts. Button message roots are tracked by
 * GameObject name, so createButtonMessage must run before setEventHandler or enabledEvent has any
 * effect. Slide tweens raise _isTween, which Bye reports until tweenFinishDelegate clears it. One
 * optional banner dialog can open at a time, and its buttons can trigger a switch to another menu.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

/* ========================================================= ///
/
/ クエストモード内メニューシーン抽象クラス
/
/ ========================================================= */
public abstract class ModeQuestMenu : SceneBase
{
	/// <summary>
	/// Root object made in Hello and destroyed in Cleanup; easeInUI and easeOutUI move it.
	/// </summary>
	protected GameObject			_uiTop;
	protected Transform				_uiTrs;
	/// <summary>
	/// True from the start of easeInUI or easeOutUI until tweenFinishDelegate runs; Bye returns
	/// false during that time.
	/// </summary>
	protected bool					_isTween = false;
	/// <summary>
	/// Keyed by the UI object's name, so two button objects with the same name cannot both be
	/// registered.
	/// </summary>
	protected Dictionary<string, UIMessageRoot>	_messRoot;
	/// <summary>
	/// At most one banner at a time: createAnnounceDialog refuses while this is set.
	/// </summary>
	protected BannerWindow bannerWindow;

	/// <summary>
	/// Static, so these are shared by every menu instance and outlive a single scene until
	/// ClearCommonView or ClearBackgroundMino runs.
	/// </summary>
	protected static CommonView			_commonView = null;
	protected static UserStatus			_userStatus = null;
	protected static MenuTitleBar		_titleBar = null;
	protected static MainMenu			_mainMenu = null;
	protected static TickerMessage		_ticker = null;
	protected static BackgroundMino		_backgroundMino = null;

	protected bool					_isSaveOption = true;

	/// <summary>
	/// Argument block for a menu; getParam reads it back from the scene's IO.
	/// </summary>
	public class Param
	{
		public UserStatus status = null;
		public MainMenu mainMenu = null;
		public MenuTitleBar titleBar = null;
		public TickerMessage ticker = null;
		public object option = null;
	}

	protected enum EaseDirection
	{
		forward_e = 0,
		backward_e = 1,
	}

	/* ======================================================================== */
	/*  共通処理                                                                 */
	/* ======================================================================== */
	protected ModeQuestMenu() {}

	/// -------------------------------------------------------- ///
	/// ハロー
	/// -------------------------------------------------------- ///
	protected override bool Hello()
	{
		// The full type name makes the root's name distinct for each menu class.
		_uiTop = _guiMng.CreateObject("uiTop_"+this.GetType().FullName, null);
		_uiTrs = _uiTop.transform;
		_messRoot = new Dictionary<string, UIMessageRoot>();
		return true;
	}

	/// -------------------------------------------------------- ///
	/// バイ
	/// -------------------------------------------------------- ///
	public virtual bool Bye()
	{
		// A menu can only be left once its slide tween has finished.
		return !IsTween;
	}

	/// -------------------------------------------------------- ///
	/// 終了処理
	/// -------------------------------------------------------- ///
	protected override void Terminate()
	{
		base.Terminate();
	}

	/// -------------------------------------------------------- ///
	/// クリーンアップ
	/// -------------------------------------------------------- ///
	protected override void Cleanup()
	{
		if (null != _uiTop) {
			GameObject.Destroy(_uiTop);
			_uiTop = null;
		}

		UIPanel.ClearCacheAll();
	}

	/// -------------------------------------------------------- ///
	/// 終了
	/// ※簡略化用
	/// -------------------------------------------------------- ///
	public virtual bool Exit()
	{
		// Starts the slide-out and detaches the title bar handler so clicks made during the tween
		// no longer reach this menu; it returns true without waiting for the tween.
		easeOutUI();
		if (titleBar != null) { titleBar.OnClickHandler = null; }
		return true;
	}

	/// -------------------------------------------------------- ///
	/// データ破棄
	/// -------------------------------------------------------- ///
	protected override void DestroyScene()
	{
		// Closes any open banner so it does not outlive the scene.
		if (null != bannerWindow) {
			bannerWindow.Close();
			bannerWindow = null;
		}
	}

	/// -------------------------------------------------------- ///
	/// メニューのパラメータを取得
	/// -------------------------------------------------------- ///
	public ModeQuestMenu.Param getParam()
	{
		return getIO<ModeQuestMenu.Param>();
	}

	/// -------------------------------------------------------- ///
	/// 共通ビューをセットする
	/// -------------------------------------------------------- ///
	public static void SetCommonView(CommonView cv)
	{
		// Passing null clears only _commonView; the four cached parts keep their earlier
		// references until ClearCommonView runs.
		_commonView = cv;
		if( _commonView != null )
		{
			_userStatus = _commonView.Status;
			_titleBar = _commonView.TitleBar;
			_mainMenu = _commonView.Menu;
			_ticker = _commonView.Ticker;
		}
	}

	/// -------------------------------------------------------- ///
	/// BackgroundMinoをセットする
	/// -------------------------------------------------------- ///
	public static void SetBackgroundMino(GameObject bgMino) {
		_backgroundMino = (null != bgMino) ? bgMino.GetComponent<BackgroundMino>() : null;
	}


	/// -------------------------------------------------------- ///
	/// 共通ビューのnullセットを行う
	/// -------------------------------------------------------- ///
	public static void ClearCommonView()
	{
		_userStatus = null;
		_titleBar = null;
		_mainMenu = null;
		_ticker = null;
		_commonView = null;
	}

	/// -------------------------------------------------------- ///
	/// BackgroundMinoをnullセットする
	/// -------------------------------------------------------- ///
	public static void ClearBackgroundMino() {
		_backgroundMino = null;
	}

	/// -------------------------------------------------------- ///
	/// Parent（親）
	/// -------------------------------------------------------- ///
	public Transform Parent
	{
		get{ return _uiTrs.parent; }
		set
		{
			// Unity keeps the world transform when parent changes, so the local values are saved
			// and restored to keep the UI's layout relative to the new parent.
			var pos	 = _uiTrs.localPosition;
			var scl  = _uiTrs.localScale;
			var rot  = _uiTrs.localRotation;
			_uiTrs.parent = value;
			_uiTrs.localRotation = rot;
			_uiTrs.localPosition = pos;
			_uiTrs.localScale    = scl;
		}
	}

	protected static CommonView commonView
	{
		get { return _commonView; }
	}

	protected static UserStatus userStatus
	{
		get { return _userStatus; }
	}

	protected static MainMenu mainMenu
	{
		get { return _mainMenu; }
	}

	protected static MenuTitleBar titleBar
	{
		get { return _titleBar; }
	}

	protected static TickerMessage ticker
	{
		get { return _ticker; }
	}

	// タイトルメニューがトゥイーン中かどうか
	public bool IsTween
	{
		get { return _isTween; }
	}

	/// -------------------------------------------------------- ///
	/// 復活フィールドからの戻り処理
	/// -------------------------------------------------------- ///
	public virtual void PauseMenu()
	{
	}

	/// -------------------------------------------------------- ///
	/// 復活フィールドから保存された状態へ戻す処理
	/// -------------------------------------------------------- ///
	public virtual void ResumeMenu()
	{
	}

	/// -------------------------------------------------------- ///
	/// ポーズで外部メニューへ保存するかどうか
	/// -------------------------------------------------------- ///
	public bool IsSaveOption
	{
		get { return _isSaveOption; }
	}

	/// -------------------------------------------------------- ///
	/// メニュー表示切替
	/// -------------------------------------------------------- ///
	protected void setCommonViewVisible(bool sw)
	{
		// Only commonView is checked, so the four parts are expected to have been set together by
		// SetCommonView.
		if (commonView != null)
		{
			userStatus.Hide = !sw;
			titleBar.Hide = !sw;
			ticker.Hide = !sw;
			mainMenu.Hide = !sw;
		}
	}

	/// -------------------------------------------------------- ///
	/// タイトルバーの初期化
	/// ※デフォルトは戻るボタン、決定ボタンになります。
	/// -------------------------------------------------------- ///
	protected void initTitleBar(string titleSprName, MenuTitleBar.OnClick clickDelegate)
	{
		// This overload hides both buttons and leaves the bar's own visibility unchanged; the
		// other overload also calls showTitleBar(true).
		if (null == titleBar) { return; }

		titleBar.Title = titleSprName;
		titleBar.OnClickHandler = clickDelegate;

		titleBar.SetButtonVisible(MenuTitleBar.Button.left_e,  false);
		titleBar.SetButtonVisible(MenuTitleBar.Button.right_e, false);
		
		titleBar.SetButtonString(MenuTitleBar.Button.left_e,  MenuTitleBar.Kind.back_e);
		titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.determine_e);
	}

	/// -------------------------------------------------------- ///
	/// タイトルバーの初期化
	/// -------------------------------------------------------- ///
	protected void initTitleBar(string titleSprName, MenuTitleBar.OnClick clickDelegate, bool isLeftVisible, bool isRightVisible = false)
	{
		if (null == titleBar){ return; }

		titleBar.Title = titleSprName;
		titleBar.OnClickHandler = clickDelegate;

		titleBar.SetButtonVisible(MenuTitleBar.Button.left_e, isLeftVisible );
		titleBar.SetButtonVisible(MenuTitleBar.Button.right_e, isRightVisible);
		
		titleBar.SetButtonString(MenuTitleBar.Button.left_e,  MenuTitleBar.Kind.back_e);
		titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.determine_e);

		showTitleBar( true );
	}

	/// -------------------------------------------------------- ///
	/// タイトルバーの表示切り替えで初期化
	/// -------------------------------------------------------- ///
	protected void initTitleBarWithHide(string titleSprName, MenuTitleBar.OnClick clickDelegate, bool isLeftVisible, bool isRightVisible, bool isHideBar = false )
	{
		// initTitleBar has already shown the bar, so this second call decides the final state:
		// isHideBar true hides it again.
		initTitleBar(titleSprName, clickDelegate, isLeftVisible, isRightVisible);
		showTitleBar(!isHideBar);
	}

	/// -------------------------------------------------------- ///
	/// タイトルデリゲートの設定を行う
	/// -------------------------------------------------------- ///
	protected void setTitleBarDelegate(MenuTitleBar.OnClick clickDelegate)
	{
		if (null == titleBar){ return; }
		titleBar.OnClickHandler = clickDelegate;
	}

	/// -------------------------------------------------------- ///
	/// タイトルバーの表示を行う
	/// -------------------------------------------------------- ///
	protected void showTitleBar(bool isShow)
	{
		// The top hit mask is switched along with the bar so both are either enabled or disabled.
		if( null == commonView || null == titleBar ){ return; }

		titleBar.SetTitleBarVisible(isShow);
		commonView.SetHitTopMaskEnable(isShow);
	}

	/// -------------------------------------------------------- ///
	/// メニューの終了処理
	/// -------------------------------------------------------- ///
	protected virtual void menuExit(SceneBase.EndResult result)
	{
		// Detaches the handler and hides both buttons before sceneExit, so the shared title bar
		// carries nothing from this menu into the next one.
		if (titleBar != null)
		{
			titleBar.OnClickHandler = null;
			titleBar.SetButtonVisible(MenuTitleBar.Button.left_e, false);
			titleBar.SetButtonVisible(MenuTitleBar.Button.right_e, false);
		}

		sceneExit(result);
	}

	/// -------------------------------------------------------- ///
	/// メインメニューBGM再生処理
	/// -------------------------------------------------------- ///
	protected void playMainMenuBGM()
	{
	}

	/// -------------------------------------------------------- ///
	/// サブメニューBGM再生処理
	/// -------------------------------------------------------- ///
	protected void playSubMenuBGM()
	{
	}
	/// -------------------------------------------------------- ///
	/// UIを作成する
	/// -------------------------------------------------------- ///
	protected GameObject createUI(UILayoutBuilder.UIPartsItem[] parts, UIAtlas[] atlas)
	{
		// The built layout is moved under _uiTrs so that it moves with the root tween and is
		// destroyed in Cleanup.
		UILayoutBuilder uiBld = new UILayoutBuilder();
		GameObject obj = uiBld.buildUILayout( parts, atlas, gameObject );

		obj.transform.parent = _uiTrs;

		return obj;
	}

	/// -------------------------------------------------------- ///
	/// UIをロードする
	/// -------------------------------------------------------- ///
	protected GameObject loadUI(string assetName)
	{
		// Returns null when the prefab cannot be created; otherwise it keeps the prefab's local
		// transform after reparenting, as the Parent setter does.
		GameObject obj = _resMng.CreateObject("Prefabs/UI/", assetName);
		if (obj == null){ return null; }

		Transform trs = obj.transform;

		Quaternion rot = trs.localRotation;
		Vector3 pos = trs.localPosition;
		Vector3 scl = trs.localScale;
		trs.parent = _uiTrs;
		trs.localRotation = rot;
		trs.localPosition = pos;
		trs.localScale    = scl;

		return obj;
	}

	/// -------------------------------------------------------- ///
	/// UIを破棄する
	/// -------------------------------------------------------- ///
	protected void destroyUI(GameObject ui)
	{
		// Drops the message root registered under this object's name so later lookups by that name
		// find nothing.
		if (_messRoot.ContainsKey(ui.name) == true)
		{
			_messRoot.Remove(ui.name);
		}

		GameObject.Destroy( ui );
	}

	/// -------------------------------------------------------- ///
	/// 指定したルートオブジェクト以下の名前に合致するコンポーネントを取得し返す
	/// 名前の指定はスラッシュで連結し指定
	/// </summary>
	/// <typeparam name="T">コンポーネントの型</typeparam>
	/// <param name="root">ルートオブジェクト</param>
	/// <param name="name">名前</param>
	/// -------------------------------------------------------- ///
	protected T findComponent<T>(Transform root, string name) where T: Component
	{
		// Transform.Find accepts slash-separated child paths; a missing path or missing component
		// gives null.
		var trs = root.Find(name);
		T ret = null;
		if (trs != null)
		{
			ret = trs.gameObject.GetComponent<T>();
		}
		return ret;
	}

	/// -------------------------------------------------------- ///
	/// UIメッセージルートを作成する
	/// -------------------------------------------------------- ///
	/// <param name="ui">ボタンが含まれるオブジェクト</param>
	/// -------------------------------------------------------- ///
	protected UIMessageRoot createButtonMessage<T>(GameObject ui) where T: Component
	{
		UIMessageRoot messRoot = UIMessageManager.BindButtonMessage<T>(null, ui, null, null, null, null, 0);

		// Dictionary.Add throws if a root is already registered under this object's name.
		_messRoot.Add(ui.name, messRoot);

		return messRoot;
	}

	/// -------------------------------------------------------- ///
	/// UIメッセージにデリゲートを登録する
	/// -------------------------------------------------------- ///
	/// <param name="ui">ボタンが含まれるオブジェクト</param>
	/// <param name="kind">デリゲートの種類</param>
	/// <param name="method">デリゲート</param>
	/// -------------------------------------------------------- ///
	protected void setEventHandler(GameObject ui, UIMessage.Event kind, UIMessage.EventHandler method)
	{
		if (null == ui) { return; }

        UIMessageRoot messRoot;
        // Objects never passed to createButtonMessage are ignored without error.
        if (_messRoot.TryGetValue(ui.name, out messRoot))
        {
            messRoot.SetEventHandler(kind, method);
        }
	}

	/// -------------------------------------------------------- ///
	/// UIメッセージのイベントを操作する
	/// -------------------------------------------------------- ///
	/// <param name="ui">ボタンが含まれるオブジェクト</param>
	/// <param name="sw">true(無効）／false(有効）</param>
	/// -------------------------------------------------------- ///
	protected void enabledEvent(GameObject ui, bool sw = true)
	{
		if (null == ui){ return; }

        UIMessageRoot messRoot;
        if (_messRoot.TryGetValue(ui.name, out messRoot))
        {
            // sw is assigned to IsEnabled exactly as given.
            messRoot.IsEnabled = sw;
        }
	}

	/// -------------------------------------------------------- ///
	/// UIパーツをフェードインする
	/// -------------------------------------------------------- ///
	public virtual void easeInUI()
	{
		if (_uiTop != null)
		{
			_isTween = true;
			// Places the root 960 units below its rest position and tweens it back to the origin.
			_uiTrs.localPosition = new Vector3(0, -960, 0f);
			sceneTweenPosition(_uiTop, Vector3.zero, UITweener.Method.EaseIn, new UITweener.OnFinished(tweenFinishDelegate));
		}
	}

	/// -------------------------------------------------------- ///
	/// UIパーツをフェードアウトする
	/// -------------------------------------------------------- ///
	public virtual void easeOutUI()
	{
		if (_uiTop != null)
		{
			_isTween = true;
			// Slides the root 960 units down, the position easeInUI starts from.
			sceneTweenPosition(_uiTop, new Vector3(0, -960, 0f), UITweener.Method.EaseOut, new UITweener.OnFinished(tweenFinishDelegate));
		}
	}

	/// -------------------------------------------------------- ///
	/// 復活フィールドから実行可能なメニューかどうかを返す
	/// -------------------------------------------------------- ///
	public virtual bool isRecallSameMenu()
	{
		// True when this menu currently has at least one sub scene.
		return ( 0 < _subScenes.Count );
	}

	/// -------------------------------------------------------- ///
	/// アプリケーションポーズ要求(無効化)
	/// -------------------------------------------------------- ///
	protected sealed override void PauseApplication(bool isPause)
	{
	}

	/// -------------------------------------------------------- ///
	/// アプリケーションポーズ処理
	/// </summary>
	/// <param name="isPause">ポーズを行うならば true</param>
	/// -------------------------------------------------------- ///
	public virtual bool OnPauseHandler(bool isPause)
	{
		bool consumed = false;

		// Each sub menu's result overwrites the previous one, so the value returned is that of the
		// last sub menu, e.g. true then false gives false; with no sub menus it is false.
		foreach (SceneBase scene in _subScenes) {
			var menu = scene as ModeQuestMenu;
			if (null == menu) { continue; }
			consumed = menu.OnPauseHandler(isPause);
		}

		return consumed;
	}

	/// <summary>
	/// Without a common view the bounds are zero, so the list sits at the origin with a 1-unit clip
	/// offset. Example: center (0,0), extents.y 400 and size (640,800) give Position (0,400,z) and
	/// ClipRange (0,-399,640,800).
	/// </summary>
	protected T createListView<T>( float zOffset  = 0.0f ) where T : ListViewBase
	{
		T ret = null;

		Bounds bounds;
		if( commonView != null )
		{
			bounds = commonView.GameAreaBounds;
		}
		else
		{
			bounds = new Bounds( Vector3.zero, Vector3.zero );
		}

		ret = gameObject.AddComponent< T >();
		ret.Parent = _uiTrs;
		ret.Position = new Vector3( bounds.center.x, bounds.center.y + bounds.extents.y, zOffset );
		ret.ClipRange = new Vector4( 0.0f, -bounds.extents.y + 1.0f, bounds.size.x, bounds.size.y ); //1.0f ← Panelとのズレ調整する為

		return ret;
	}

	protected virtual void easeInListView( ListViewBase listView,
		EaseDirection easeDir,
		ListViewBase.TweenFinished finishDelegate = null )
	{
		if( listView == null || listView.DragPanel == null || listView.listTransform == null )
		{
			return;
		}

		// Scrollbars and bounds are settled before the current local position is read as the
		// tween's base.
		listView.DragPanel.UpdateScrollbars( true );
		listView.DragPanel.RestrictWithinBounds( true );

		Vector3 size = (commonView != null) ? commonView.GameAreaBounds.size : Vector3.zero;
		Vector3 originalPos = listView.listTransform.localPosition;
		
		Vector3 posTo;
		Vector3 posFrom;

		// With size.x 640, forward gives posTo (640,y) and posFrom (0,y), and backward gives posTo
		// (-640,y) and posFrom (0,y).
		if (easeDir == EaseDirection.forward_e)
		{
			posTo = new Vector3( size.x, originalPos.y, 0.0f );
			posFrom = new Vector3( -size.x, 0, 0 ) + posTo;
		}
		else
		{
			posTo = new Vector3( -size.x, originalPos.y, 0.0f );
			posFrom = new Vector3( size.x, 0, 0 ) + posTo;            
		}

		listView.ClipRange = listView.Panel.clipRange;
		// The ease time is scaled by FPS/60: at 30 FPS the duration is half of _easeTime, and at
		// 60 it is unchanged.
		listView.easeIn( posTo, posFrom, _easeTime * (_config.FPS/60.0f), finishDelegate );
	}

	/// -------------------------------------------------------- ///
	/// EaseOut　tween
	/// -------------------------------------------------------- ///
	protected virtual void easeOutListView( ListViewBase listView,
		EaseDirection easeDir,
		ListViewBase.TweenFinished finishDelegate = null )
	{
		if( listView == null || listView.DragPanel == null || listView.listTransform == null )
		{
			return;
		}

		Vector3 size = (commonView != null) ? commonView.GameAreaBounds.size : Vector3.zero;
		Vector3 originalPos = listView.listTransform.localPosition;

		Vector3 posTo;

		if( easeDir == EaseDirection.forward_e )
		{
			// Forward slides the list off to -size.x and backward to +size.x, the opposite sign of
			// the forward case in easeInListView.
			posTo = new Vector3( -size.x, originalPos.y, 0.0f );
		}
		else
		{
			posTo = new Vector3( size.x, originalPos.y, 0.0f );
		}

		listView.easeOut( posTo, _easeTime * (_config.FPS/60.0f), finishDelegate );
	}

	/// <summary>
	/// Hook run every time the banner closes, before any menu switch; it does nothing here.
	/// </summary>
	protected virtual void OnCloseAnnounceDialog(UIMessage instance, System.Object obj)
	{
	}

	/// <summary>
	/// Closes the banner first, then runs the hook. A button other than "return" is mapped by
	/// ModeQuest to a target menu, and when one is found the menu exits and true is returned.
	/// </summary>
	protected virtual bool announceDialogDelegate(UIMessage instance, System.Object obj)
	{
		if( null != bannerWindow ) {
			bannerWindow.Close();
			bannerWindow = null;
		}

		OnCloseAnnounceDialog(instance, obj);

		if((null != instance) && (instance.name != "return")) {
			//	メニュー遷移命令秒の定義
			ModeQuest.SceneArgument arg = ModeQuest.GetChangeMenuParamFromString( instance.name, GetType() );
			if( null != arg ) {
				menuExit( new ModeQuest.ReturnParam( arg.awakeMenu, arg.menuParam, -555 ) );
				return true;
			}
		}
		return false;
	}

	protected virtual bool createAnnounceDialog(ImageDialogConverter.Result convertResult, int buttonNum = 1)
	{
		// A null conversion result or a banner that is already open gives false and opens nothing.
		if( null == convertResult || null != bannerWindow ) return false;

		bannerWindow = BannerWindow.CreateBannerWindow("News", convertResult.elementList, null, null, buttonNum);
		// Button presses on the banner are routed through announceDialogDelegate.
		bannerWindow.Delegate = announceDialogDelegate;
		return true;
	}

	/// -------------------------------------------------------- ///
	/// EaseIn完了時のデリゲート
	/// -------------------------------------------------------- ///
	protected virtual void tweenFinishDelegate(UITweener tweener)
	{
		// Registered with both the ease-in and ease-out tweens, so it ends either tween.
		_isTween = false;
	}

	public override bool DefaultCancel()
	{
		// Cancel closes an open banner through the delegate with a null instance, so no menu
		// switch happens; it returns false when no banner is open.
		if( null != bannerWindow ) {
			announceDialogDelegate( null, null );
			return true;
		}
		return false;
	}
}
