/*
 * Builds and runs the system menu screen. AwakeScene loads the item prefab, creates the list view
 * and resets the static menu tree. StartScene then fills the list, sets up the title bar and, if
 * asked, jumps straight into news or the announcement. Each list item gets a click delegate that
 * writes a phase and a target mode into the shared StatusParam, or opens a sub-scene, a dialog or
 * a URL. allUIEnabled turns input off while something else is open, and it is turned back on when
 * the list finishes easing in, when a sub-scene ends or when the announcement dialog closes.
 * isForceChangeMenu and cancelableSubScene carry state between these callbacks.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// System menu top.

/// </summary>
public class SystemMenuTop : ModeQuestMenu
{
	/// <summary>
	/// End code passed to menuExit when the left (home) title button is pressed.
	/// </summary>
	public const int END_CODE_BACK_TO_HOME = 0;
	private const string PRIVILEGE_API_KEY = "PrivilegeAPI";
	private const int listStartPosY = 256;

	/// <summary>
	/// Position and clip range that makeSystemMenuList applies to the list after it has been laid
	/// out, but only when one is passed in.
	/// </summary>
	public class ListViewPos
	{
		public Vector3 localPosition;
		public Vector4 clipRange;
		public ListViewPos()
		{
			localPosition	= new Vector3(0,18,0);
			// The 640 width matches the ±640 slide offsets used in easeInListView and
			// easeOutListView.
			clipRange		= new Vector4(0,-53,640,620);
		}
		public ListViewPos(Vector3 pos, Vector4 range)
		{
			localPosition	= pos;
			clipRange		= range;
		}
	}

	/// <summary>
	/// Input data read back through getIO; it holds both the quest menu info and the status param
	/// that the delegates write into.
	/// </summary>
	public class InParam
	{
		public ModeQuestMenu.Param mTopInfo;
		public SystemMenu.StatusParam mStatusParam;
		public InParam(
		    ModeQuestMenu.Param topInfo,
		    SystemMenu.StatusParam statusParam,
		    int dummy = 0)
		{
			mTopInfo	= topInfo;
			mStatusParam = statusParam;
		}
	}
	
	private GameObject _debugObj;
	
	private UIAtlas _atlas;
	
    /// <summary>
    /// Chooses the side from which the list slides in and out.
    /// </summary>
    public enum EaseDirection
    {
		forward_e,
		backward_e,
	};
	
	private SystemMenuListView menuView;
	
    private BaseTreeContainer<SystemMenuContainer>.TreeList	nowTree;
	private BaseTreeContainer<SystemMenuContainer>.TreeList	nextTree;
	private Object	listItemPrefab;
    private EaseDirection	easeDir;

	// 任意　アナウンス用
    private SystemMenuNewInfoDataCache.NewInfoCache newInfoCache;

	/// <summary>
	/// Set when a news or privilege sub-scene is entered and cleared in EndSubSceneNotify;
	/// DefaultCancel passes cancels on to it.
	/// </summary>
	private SceneBase cancelableSubScene;

	/// <summary>
	/// Set when StartScene jumps straight into news or the announcement, so the list's ease-in ends
	/// with the UI still disabled; OnCloseAnnounceDialog clears it.
	/// </summary>
	private bool isForceChangeMenu;

	/// <summary>
	/// 何かやる前に完了が必要な設定情報を取得する
	/// </summary>
	protected override void AwakeScene()
	{
		// リストアイテムのプレハブロード
		listItemPrefab = Singleton<GUIManager>.GetInstance().LoadUI("SystemMenu/SystemMenuButton");
		// リスト作成
		createSystemMenuListView();

		// 静的ツリー初期化
		SystemMenuContainer.ClearInitialize("BundleFiles/SystemMenuTree_default", "SystemMenuTree_default");
	}

	/// <summary>
	/// この時点では開始=>何かやる前提リース取得が完了している
	/// </summary>
	protected override void StartScene()
	{
		// リスト取得
		nowTree = BaseTreeContainer<SystemMenuContainer>.GetTree();
		// 検索して内容表示
		makeSystemMenuList(nowTree);
	
		// タイトル設定
		setTitleBar();
		// The left title button is shown as the home button.
		ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.left_e, MenuTitleBar.Kind.home_e);
		// デバッグUIのアクティブ切り替え
		if (SceneBase._config.isDebugPage) {
			createDebugBtn ();
		}

        // The param may be null here; in that case no jump is made and the menu is shown normally.
        SystemMenuTop.InParam param = getIO<SystemMenuTop.InParam>();
        if (param != null && param.mStatusParam != null) {
            switch (param.mStatusParam.m_eChangeTo) {
            case SystemMenu.ESystemMenuMode.NewInfo_e:
                // The request is reset to MenuTop_e before acting on it, so it is used only once.
                param.mStatusParam.m_eChangeTo = SystemMenu.ESystemMenuMode.MenuTop_e;
                openNewInfo(param.mTopInfo, param.mStatusParam);

				isForceChangeMenu = true;
				allUIEnabled(false);

                break;
            case SystemMenu.ESystemMenuMode.Announce_e:
                param.mStatusParam.m_eChangeTo = SystemMenu.ESystemMenuMode.MenuTop_e;

                // newInfoCache was filled by setTitleBar above, so this step depends on that call
                // order.
                if (newInfoCache != null) {            
                    createAnnounceWindow(newInfoCache._newsLog);
                }

                isForceChangeMenu = true;
				allUIEnabled(false);

                break;
            }
        }
	}
	
	/// <summary>
	/// シーン内更新
	/// </summary>
	protected override void UpdateScene()
	{

	}
	
	/// <summary>
	/// シーン終了が終了してシーンが消されるときに呼ばれる
	/// </summary>
	protected override void DestroyScene()
	{
        // ベースクラスへのデストラクターリクエスト
        base.DestroyScene ();

        listItemPrefab = null;
		// Debug objects exist only when isDebugPage is set, because createDebugBtn runs under the
		// same condition.
		if (SceneBase._config.isDebugPage) {
			if (_debugObj != null) {
				Destroy (_debugObj);
			}
			_debugObj	= null;
			_atlas		= null;
		}
        // setTitleBar turns button animation off when news exists, and it is turned back on here.
        ModeQuestMenu.titleBar.ButtonAnimationEnabled = true;
	}
    
    /// <summary>
    /// 新着マーク有効の切り替え
    /// </summary>
    public void EnableNew(SystemMenu.ESystemMenuMode eMenu, bool bEnable)
    {
        // Only NewInfo_e is handled; any other mode logs an error and calls Debug.Break.
        switch (eMenu) {
            case SystemMenu.ESystemMenuMode.NewInfo_e:
                ListViewItem[] items = menuView.getItemAll();
                if (items != null)
                {
                    foreach (ListViewItem item in items) {
                        SystemMenuListItem smenu = (SystemMenuListItem)item;
                        if (smenu.TreeSub.button == "news")
                            smenu.NewsIcon = bEnable;
                    }
                }
                break;
            default:
                Debug.LogError("サポートされていないシステムメニューモード(" + eMenu + ")を検出しました。");
                Debug.Break();
                break;
        }
    }


	/// <summary>
	/// Builds the key with the "Android_" prefix and asks TxtLib for a URL, passing the prefixed
	/// key together with the plain key, then opens the result through showWeb.
	/// </summary>
	private void showWebFromKey(
		SystemMenu.StatusParam	oStatusParam,
		string					key)
	{
		string newKey = "Android_" + key;
		if (newKey == null) {
			showWeb(oStatusParam, TxtLib.getStringWithEnumWithKey(TxtLib.Lib.UrlLib, key));
		}else{
			showWeb(oStatusParam, TxtLib.getStringWithEnumWithKeyPriority(TxtLib.Lib.UrlLib, newKey, key));
		}
	}


	/// <summary>
	/// Handles a click on a tree item by switching on TreeSub.button. It returns true for known
	/// buttons and false for URL items and unknown ones. Most cases only set MenuChange_e and a
	/// target mode on the StatusParam.
	/// </summary>
	private bool menuSelectDelegate(
	    UIMessage			instance,
	    ListViewItem		item)
	{	// メニュー選択
		bool	ret			= true;
        SystemMenuTop.InParam param = getIO<SystemMenuTop.InParam>();
		ModeQuestMenu.Param		questParam	= param.mTopInfo;
		SystemMenu.StatusParam	oStatusParam = param.mStatusParam;
		SystemMenuListItem	sItem		= item as SystemMenuListItem;
		SystemMenuContainer.TreeSub	sTreeSub	= sItem.TreeSub;

		easeDir	= EaseDirection.forward_e;	// 決定したら次の画面へ
		switch(sTreeSub.button){
		    case "news":
			openNewInfo(questParam, oStatusParam);
			break;
		    case "settings":
			oStatusParam.m_eModePhase	= SystemMenu.EModePhase.MenuChange_e;
			oStatusParam.m_eChangeTo	= SystemMenu.ESystemMenuMode.OptionSetting_e;
			break;
		    case "help":
			oStatusParam.m_eModePhase	= SystemMenu.EModePhase.MenuChange_e;
			oStatusParam.m_eChangeTo	= SystemMenu.ESystemMenuMode.Help_e;
			break;
		    case "achivement":
			oStatusParam.m_eModePhase	= SystemMenu.EModePhase.MenuChange_e;
			oStatusParam.m_eChangeTo	= SystemMenu.ESystemMenuMode.Achievement_e;
			break;
		    case "Monsterdictionary":
			oStatusParam.m_eModePhase	= SystemMenu.EModePhase.MenuChange_e;
			oStatusParam.m_eChangeTo	= SystemMenu.ESystemMenuMode.MonsterLibrary_e;
			break;
			case "changeAvatar":
				oStatusParam.m_eModePhase	= SystemMenu.EModePhase.MenuChange_e;
				oStatusParam.m_eChangeTo	= SystemMenu.ESystemMenuMode.ChangeAvatar_e;
				break;
		    case "DebugBtn":
			oStatusParam.m_eModePhase	= SystemMenu.EModePhase.MenuChange_e;
			oStatusParam.m_eChangeTo	= SystemMenu.ESystemMenuMode.DebugPage_e;
			break;
		    case "copyright":
			showDialog(questParam, oStatusParam, "Copyright");
			break;
		    case "credit":
			showDialog(questParam, oStatusParam, "Credit");
			break;
		    case "titleBack":
			oStatusParam.m_eModePhase	= SystemMenu.EModePhase.MenuChange_e;
			oStatusParam.m_eChangeTo	= SystemMenu.ESystemMenuMode.TitleBack_e;
			break;
		    case "modelChange":
			oStatusParam.m_eModePhase	= SystemMenu.EModePhase.MenuChange_e;
			oStatusParam.m_eChangeTo	= SystemMenu.ESystemMenuMode.ModelChange_e;
			break;
		    default:
			// A button name that starts with "Url" is treated as a URL key. For example, "UrlHelp"
			// looks up "Android_UrlHelp" and "UrlHelp".
			if(sTreeSub.button.IndexOf("Url") == 0){
				showWebFromKey(oStatusParam, sTreeSub.button);
				ret = false;
			}else{
				Debug.LogError("Unknoen menu type = \"" + sTreeSub.button + "\"");
				Debug.Break();
				ret = false;
			}
			break;
		}
		// The confirm sound plays for every branch, including the unknown-button branch.
		SoundManager.PlaySE(SoundManager.SEID.ok_e);
		
		return ret;
	}
	// プライビレッジAPI
	private bool menuPrivilegeAPISelectDelegate( UIMessage instance, ListViewItem	item ) 
	{
		SystemMenuListItem		sItem		= item as SystemMenuListItem;
		SystemMenuContainer.TreeSub	sTreeSub	= sItem.TreeSub;

		easeDir	= EaseDirection.forward_e;	// 決定したら次の画面へ
		cancelableSubScene = entrySubScene<SystemMenuPrivilegeAPI>(new SystemMenuPrivilegeAPI.TransitionParam (sTreeSub.button));
		SoundManager.PlaySE(SoundManager.SEID.ok_e);

		return true;
	}
	// ローカル管理プライビレッジ
	private bool menuLocalPrivilegeSelectDelegate( UIMessage instance, ListViewItem	item ) 
	{
		SystemMenuListItem		sItem		= item as SystemMenuListItem;
		SystemMenuContainer.TreeSub	sTreeSub	= sItem.TreeSub;

		easeDir	= EaseDirection.forward_e;	// 決定したら次の画面へ
		cancelableSubScene = entrySubScene<SystemMenuLocalPrivilege>(new SystemMenuLocalPrivilege.TransitionParam (sTreeSub.button));
		SoundManager.PlaySE(SoundManager.SEID.ok_e);
		
		return true;
	}

	// メニューボタン
	private bool titleButtonDelegate(MenuTitleBar.Button buttonSide)
	{
		bool retButtonProc = false;
		// エッジ前提で呼ばれる前提で実装

		switch(buttonSide){
		case MenuTitleBar.Button.left_e:
			if(null != menuView && menuView.IsTweening){
				break;
			}
		    menuExit(new SceneBase.EndResult(END_CODE_BACK_TO_HOME));
			retButtonProc = true;
			break;
		case MenuTitleBar.Button.right_e:
	        if (newInfoCache != null) {
		        createAnnounceWindow(newInfoCache._newsLog);
            }
            else {
                Localization localization = Localization.instance;
                string announceErrorTxt = string.Empty;
                if (localization != null) {
                    announceErrorTxt = localization.Get("AnnounceError");
                }
                createAnnounceWindow(announceErrorTxt);
            }
            retButtonProc = true;
			break;
		}
		
		return retButtonProc;
	}


	/// <summary>
	/// Handles clicks from the debug button, matched by its GameObject name; any other name logs an
	/// error and returns false.
	/// </summary>
	private bool onMenuClick (UIMessage instance, object obj)
	{
		GameObject	orgGameObject = instance.gameObject;
		bool		ret = true;
        SystemMenuTop.InParam param = getIO<SystemMenuTop.InParam>();
		SystemMenu.StatusParam	oStatusParam = param.mStatusParam;
		
		switch(orgGameObject.name){
		case "DebugBtn":
			oStatusParam.m_eModePhase	= SystemMenu.EModePhase.MenuChange_e;
			oStatusParam.m_eChangeTo	= SystemMenu.ESystemMenuMode.DebugPage_e;
			break;
		default:
			Debug.LogError("Unknoen menu type = \"" + orgGameObject.name + "\"");
			Debug.Break();
			ret = false;
			break;
		}
		SoundManager.PlaySE(SoundManager.SEID.ok_e);
		return ret;
	}

	// システムメニューのリストビュー作成
	private void createSystemMenuListView()
	{
		// Ease time in seconds at 60 FPS; easeInListView and easeOutListView scale it by the
		// configured FPS.
		_easeTime	= 0.3f;
		menuView = createListView<SystemMenuListView>(0);
		if(menuView){
			menuView.enabled = false;
		}
	}

	/// <summary>
	/// Turns off the main menu buttons and the avatar, opens the news sub-scene, marks the phase as
	/// Execute, clears the stored new-information flag and hides the news badge on the list.
	/// </summary>
	private void openNewInfo(ModeQuestMenu.Param questParam, SystemMenu.StatusParam oStatusParam)
	{
		questParam.mainMenu.ButtonEnabled = false;
		questParam.status.AvatarEnabled = false;

		cancelableSubScene = entrySubScene<SystemMenuNewInfo>(oStatusParam);
		
		oStatusParam.m_eModePhase	= SystemMenu.EModePhase.Execute_e;

		// 新着情報を閲覧したフラグ
		SystemData.StateInfo userInfo = SystemData.State;
		userInfo._newInformation = false;
        EnableNew(SystemMenu.ESystemMenuMode.NewInfo_e, userInfo._newInformation);
    }

	/// <summary>
	/// メニューツリーの作成
	/// </summary>
	void makeSystemMenuList(
	    BaseTreeContainer<SystemMenuContainer>.TreeList menuList, 
	    SystemMenuTop.ListViewPos				viewPos = null
	    )
	{
		if(menuList == null){
			return;
		}

		// ハードにあるデータを全削除
		menuView.removeItemAll();
		
        SystemMenuListItem				item;
        foreach (SystemMenuContainer.TreeSub	sTreeSub in menuList.subList) {

			item = menuView.createItem<SystemMenuListItem>(sTreeSub.subTitle, listItemPrefab);
			item.ClickDelegate = menuSelectDelegate;
			item.TreeSub = sTreeSub;
            setNewIcon(item);
		}
        
        // プライビレッジAPI
        if(Login.LastPrivilegeInfo != null){
            if(Login.LastPrivilegeInfo.ContainsKey(PRIVILEGE_API_KEY)){
                Dictionary<string, string> privilegeDict = Login.LastPrivilegeInfo[PRIVILEGE_API_KEY];
                foreach (KeyValuePair<string, string> pair in privilegeDict) {

                    // The loop stops at the first value that is not "api", "menu" or "local", so
                    // no later entries are added.
                    if ("api" != pair.Value && "menu" != pair.Value && "local" != pair.Value){
                        break;
                    }

                    item = menuView.createItem<SystemMenuListItem>(pair.Key, listItemPrefab);
                    if ("api" == pair.Value) {
                        item.ClickDelegate = menuPrivilegeAPISelectDelegate;
                    } else if ("menu" == pair.Value) {
                        item.ClickDelegate = menuSelectDelegate;
                    } else {
                        item.ClickDelegate = menuLocalPrivilegeSelectDelegate;
                    }
					// The key fills both TreeSub arguments, because the delegates switch on
					// TreeSub.button.
					item.TreeSub = new SystemMenuContainer.TreeSub(pair.Key, pair.Key);
                }
            }
        }
        
		// 画面外位置オフセット
		MarginListItem marginItem = menuView.createMarginTop<MarginListItem>("Top");
		// 画面下位置オフセット
		marginItem = menuView.createMarginBottom<MarginListItem>("Bottom");
		marginItem.widgetScale = new Vector3(50, 10, 1);
		
		// リストを並び直す
		menuView.repositionItem();
		
		// Applied after repositionItem, so this position overrides the computed layout.
		if(viewPos != null){
 			menuView.listTransform.localPosition	= viewPos.localPosition;
			menuView.Panel.clipRange				= viewPos.clipRange;
		}

		// リストの間延び
		easeInListView(menuView);
	}

    /// <summary>
    /// 新着登録
    /// </summary>
    private void setNewIcon(SystemMenuListItem item)
    {
        if (item == null)
            return;

		SystemData.StateInfo userInfo = SystemData.State;
        switch(item.TreeSub.button){
        case "news":
            item.NewsIcon = userInfo._newInformation;
            break;
        case "Monsterdictionary":
            item.BookIcon = userInfo._newDiscoveryMonster;
            break;
        default:
            break;
        }
    }

    /// <summary>
    /// アナウンスダイアログを作成する
    /// </summary>
    void createAnnounceWindow(string message)
	{
		ImageDialogConverter.Param param = new ImageDialogConverter.Param();
		param.originalText = message;

		entrySubScene<ImageDialogConverter>(param);
	}
	
	/// <summary>
	/// デバッグボタンを作る
	/// </summary>
	void createDebugBtn()
	{
        _atlas =  SceneBase._resMng.LoadAtlas("DebugTex01");
		_debugObj = SceneBase._guiMng.CreateObject("Debug",null);
		GameObject go = SceneBase._guiMng.CreateButton("DebugBtn",_debugObj,null,"",_atlas,"btn03","btn04");
		SceneBase._guiMng.CreateLabel("DebugBtnTxt",_debugObj,new Vector3(210,-325,-50),"デバッグ",UIWidget.Pivot.TopLeft);
        go.transform.localPosition = new Vector3 (200, -315, -50);
		createButtonMessage<ImageButton>(_debugObj);
		setEventHandler(_debugObj , UIMessage.Event.OnClick, onMenuClick );
	}

	/// <summary>
	/// リストビューが画面に出るトランジション
	/// </summary>
	void easeInListView(ListViewBase listView)
	{
		listView.DragPanel.UpdateScrollbars(true);
		listView.DragPanel.RestrictWithinBounds(true);
		// 最終座標
		Vector3 targetPosition = listView.listTransform.localPosition;
		Vector3 fromPosition;
		Vector3 toPosition;
		if(easeDir == EaseDirection.forward_e){
			fromPosition	= new Vector3(640, targetPosition.y, 0);
			toPosition		= fromPosition + new Vector3(-640, 0, 0);
		}else{
			fromPosition	= new Vector3(-640, targetPosition.y, 0);
			toPosition		= fromPosition + new Vector3(640, 0, 0);
		}
		listView.ClipRange = listView.Panel.clipRange;
		listView.easeIn(	fromPosition, toPosition, _easeTime * (SceneBase._config.FPS / 60f), easeInFinishDelegate);
	}
	/// <summary>
	/// リストビューが画面から消えるトランジション
	/// </summary>
	void easeOutListView(ListViewBase listView, ListViewBase.TweenFinished finishDelegate)
	{
		Vector3 originPosition = listView.listTransform.localPosition;
		Vector3 toPosition;
		if(easeDir == EaseDirection.forward_e){
			toPosition		= new Vector3(-640, originPosition.y, 0);
		}else{
			toPosition		= new Vector3(640, originPosition.y, 0);
		}
		listView.easeOut(toPosition, _easeTime * (SceneBase._config.FPS / 60f), finishDelegate);
	}
	/// <summary>
	/// After the ease-in, input is turned back on unless a forced jump to news or the announcement
	/// is pending.
	/// </summary>
	void easeInFinishDelegate(ListViewBase listView)
	{
        if (!isForceChangeMenu)
		    allUIEnabled(true);
        else
            allUIEnabled(false);
	}
	/// <summary>
	/// Always switches list events when the view exists. The title bar, main menu and avatar are
	/// switched only when both the param and mTopInfo are present, and each title button only when
	/// it is visible.
	/// </summary>
	private void allUIEnabled(bool sw)
	{
		if(null != menuView){
			menuView.EventEnabled = sw;
		}

		SystemMenuTop.InParam param = getIO<SystemMenuTop.InParam>();
		if(param == null){
			return;
		}
		ModeQuestMenu.Param	questParam	= param.mTopInfo;
		if(questParam == null){
			return;
		}
		if(null != titleBar){
			if(titleBar.IsButtonVisible(MenuTitleBar.Button.left_e)){
				titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, sw);
			}
			if(titleBar.IsButtonVisible(MenuTitleBar.Button.right_e)){
				titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, sw);
			}
		}
		questParam.mainMenu.ButtonEnabled = sw;
		questParam.status.AvatarEnabled = sw;
	}


	/// <summary>
	/// サブシーンが廃棄されるときに移譲されたコールバック
	/// </summary>
	protected override void	EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
	{
		System.Type checkType = endScene.GetType();
		// Cleared before branching, so a cancel after any sub-scene ends is no longer passed on.
		cancelableSubScene = null;

		if(checkType == typeof(SystemMenuNewInfo)){	// ニュー
            ModeQuest.ReturnParam returnParam = result as ModeQuest.ReturnParam;
            // A ModeQuest.ReturnParam from the news screen leaves the menu; any other result
            // brings the menu input back.
            if (returnParam != null) {
				menuExit(returnParam);
            }else{
				SystemMenuTop.InParam param = getIO<SystemMenuTop.InParam>();
				param.mTopInfo.mainMenu.ButtonEnabled	= true;
				allUIEnabled(true);
            }
		}else if(checkType == typeof(ImageDialogConverter)){	// アナウンス
			// If createAnnounceDialog returns true, input stays off here and is turned back on
			// later by OnCloseAnnounceDialog.
			if(!createAnnounceDialog(result as ImageDialogConverter.Result, 1)){
				allUIEnabled(true);
			}
		}else if(checkType == typeof(SystemMenuPrivilegeAPI)){	// プライビレッジAPI
			allUIEnabled(true);
		}else if(checkType == typeof(SystemMenuLocalPrivilege)){	// ローカル管理プライビレッジ
			allUIEnabled(true);
		}
	}

	/// <summary>
	/// Disables the main menu and avatar and marks the phase as Execute; the dialog's close
	/// callback re-enables them.
	/// </summary>
	void showDialog(
		ModeQuestMenu.Param		questParam, 
		SystemMenu.StatusParam	oStatusParam,
		string					key)
	{
		questParam.mainMenu.ButtonEnabled	= false;
		questParam.status.AvatarEnabled = false;
		oStatusParam.m_eModePhase	= SystemMenu.EModePhase.Execute_e;
		
		if(!string.IsNullOrEmpty(key)){
			sceneDialogBox(key, (dlg, k, buttonIdx) =>{
				questParam.mainMenu.ButtonEnabled = true;
				allUIEnabled(true);
			});
		}
	}

	void showWeb(
		SystemMenu.StatusParam	oStatusParam,
		string			url)
	{
		oStatusParam.m_eModePhase	= SystemMenu.EModePhase.Execute_e;

		Application.OpenURL(url);
	}

	private void setTitleBar()
	{
		if (SystemMenuNewInfoDataCache.LoadData(SystemMenuNewInfoDataCache.NewsMenuId.System_e)) {
			// Uses the cached news for the system menu when loading succeeds; otherwise it stores
			// a fresh empty cache.
			newInfoCache = SystemMenuNewInfoDataCache.getNewInfoCache(7/*お知らせの新着情報ID：管理システム側から名前で取れないので、手動で指定*/);
		} else {
			newInfoCache = new SystemMenuNewInfoDataCache.NewInfoCache();
			SystemMenuNewInfoDataCache.newInfoCache = newInfoCache;
		}

		// 更新(NULLでも更新可能)
		newInfoCache = GetNews.UpdateNewsInfo(newInfoCache, SystemMenuNewInfoDataCache.NewsMenuId.System_e);

        // お知らせがあるかどうか
        if (newInfoCache._newsLog != null && newInfoCache._newsLog.Length > 0) {
            initTitleBar(titleBar.Title, titleButtonDelegate, true, true);
            // ボタンアニメーションOFF
            titleBar.ButtonAnimationEnabled = false;

            titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.news_e);
            // Shown but disabled for now; allUIEnabled(true) later enables it, because the button
            // is visible.
            titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, false);
        }
		else {
			initTitleBar(titleBar.Title, titleButtonDelegate, true, false);
		}
	}

	/// <summary>
	/// キャンセル入力があったのでデフォルトの戻るを実行する
	/// </summary>
	public override bool DefaultCancel()
	{
        if (base.DefaultCancel()) {
            return true;
        }

        if (null == cancelableSubScene) {
            return false;
        }

		return cancelableSubScene.DefaultCancel();
	}

	/// <summary>
	/// アナウンスダイアログを閉じたとき
	/// </summary>
	override protected void OnCloseAnnounceDialog(UIMessage	instance, object obj)
	{
		// Clears the forced-jump flag so that later ease-ins turn input back on.
		isForceChangeMenu = false;
		allUIEnabled(true);
	}
}
