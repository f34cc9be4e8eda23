/*
 * Drives the friend menu top screen: it fetches friend summary data when needed, slides in a
 * button menu with count badges, and opens the chosen sub-screen. UpdateScene runs a Phase state
 * machine in which getFriendReq_e either posts GetFriendTopData, whose reply handler stores the
 * data, or skips the request. Both paths end in initScene. initScene refreshes the badges, then
 * either opens the sub-screen named by the scene parameter or slides the menu in. When a
 * sub-screen ends, EndSubSceneNotify either exits with a result code or resets phase so the data
 * is checked again. allUIEnabled locks input around requests, dialogs and transitions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FriendTop : ModeQuestMenu
{
    /// <summary>
    /// Button names are the menu tree's button ids; menuTreeInfo, makeSystemMenuList and
    /// changeTopMenu all look entries up by them.
    /// </summary>
    private const string BUTTON_NAME_FRIENDLIST            = "friendList";
    private const string BUTTON_NAME_FRIENDREQUEST = "friendRequest";
    private const string BUTTON_NAME_FRIENDSEARCH       = "friendSearch";
    private const string BUTTON_NAME_RECEIVEMAIL            = "receiveMail";
    private const string BUTTON_NAME_PRESENT                       = "present";
    private const string BUTTON_NAME_LOGINBONUS                = "loginBonus";

    /// <summary>
    /// Folder prefix for badge prefabs, joined as 'Friend/ListBadge' in makeSystemMenuList.
    /// </summary>
    private const string FRIEND_PREFAB_PATH = "Friend";

    #region enum method

    /// <summary>
    /// Maps a mode keyword to EditMode; null, empty or unknown text gives None_e. For example,
    /// 'mail' gives Mail_e, and 'present' gives None_e because no case covers it.
    /// </summary>
    public static EditMode GetEditModeFromString(string mode)
    {
        if (!string.IsNullOrEmpty(mode)) {
            switch(mode) {
                case "list":            return EditMode.List_e;
                case "request":         return EditMode.Request_e;
                case "search":          return EditMode.Search_e;
                case "mail":            return EditMode.Mail_e;
                case "login_bonus":     return EditMode.LoginBonus_e;
            }
        }
        return EditMode.None_e;
    }

    #endregion

    /// <summary>
    /// Starts at getFriendReq_e so the first UpdateScene checks whether friend data must be
    /// fetched.
    /// </summary>
    private Phase               phase   = Phase.getFriendReq_e;

    private EditMode            editMode                = EditMode.None_e;          //  開く機能
    private ModeQuestMenu       curScene;                                           //  現在のシーン
    private PacketBase          packet;                                             //  サーバ通信

    /// <summary>
    /// News cache filled by setTitleBar; its news log supplies the text of the announce window.
    /// </summary>
    private SystemMenuNewInfoDataCache.NewInfoCache newInfoCache = null;        //  更新

    /// <summary>
    /// Keyed by button name. Each entry's badge panel and label are filled in when the menu items
    /// are built, so badge updates made before that find null and do nothing. Entries with an empty
    /// badge name never get a badge.
    /// </summary>
    private readonly Dictionary<string, MenuTreeInfo> menuTreeInfo = new Dictionary<string, MenuTreeInfo>() {                     //  ツリー情報
        {BUTTON_NAME_FRIENDLIST,     new MenuTreeInfo("ListBadge",    EditMode.List_e)},
        {BUTTON_NAME_FRIENDREQUEST,  new MenuTreeInfo("RequestBadge", EditMode.Request_e)},
        {BUTTON_NAME_FRIENDSEARCH,   new MenuTreeInfo(string.Empty,   EditMode.Search_e)},
        {BUTTON_NAME_RECEIVEMAIL,    new MenuTreeInfo("MailBadge",    EditMode.Mail_e)},
        {BUTTON_NAME_PRESENT,        new MenuTreeInfo(string.Empty,   EditMode.Present_e)},
        {BUTTON_NAME_LOGINBONUS,     new MenuTreeInfo(string.Empty,   EditMode.LoginBonus_e)},
    };

    private UnityEngine.Object  listItemPrefab;
    private SystemMenuListView  topMenu;

    private BaseTreeContainer<SystemMenuContainer>.TreeList nowTree;                    //  表示中のツリー
    /// <summary>
    /// Direction of the next slide-in: forward on first entry, backward after returning from a
    /// sub-screen or cancelling the present dialog.
    /// </summary>
    private EaseDirection       easeDir;                                                //  登場/転出方向

    //  パラメータクラス
    public class SubParam
    {
        /// <summary>
        /// Mode to open directly. None_e and Announce_e both show the menu first, and Announce_e
        /// opens the news window after the slide-in.
        /// </summary>
        public EditMode initialMode;

        public SubParam(EditMode mode = EditMode.None_e)
        {
            initialMode = mode;
        }
    }

    #region MenuMonoBehaviour methods

    //  初期化
    protected override void AwakeScene()
    {
        // The packet's reply handler is set once here, before any post.
        packet = this.gameObject.AddComponent<PacketBase>();
        packet.Delegate = getFriendDataDelegate;

        createSystemMenuListView();
        Vector3 pos = topMenu.listTransform.localPosition;
        // The list starts shifted along x by the full game-area width, ahead of the first
        // slide-in.
        pos.x = commonView.GameAreaBounds.size.x;
        topMenu.listTransform.localPosition = pos;

        easeDir = EaseDirection.forward_e;
    }

    //  初期化後開始
    protected override void StartScene()
    {
        setTitleBar("title_friend");
        titleBar.SetButtonString(MenuTitleBar.Button.left_e, MenuTitleBar.Kind.home_e);

        ticker.setMessage("friendPhase");
    }

    //  更新
    protected override void UpdateScene()
    {
        switch(phase) {
        case Phase.getFriendReq_e:
            // Runs every frame while in this phase; getFriendDataReq leaves it by switching to
            // waitFriendReq_e or through initScene.
            getFriendDataReq();
            break;

        case Phase.waitFriendReq_e:
            break;

        //  下から出てくる
        case Phase.waitEaseInUI_e:
            if(topMenu.IsTweening)
                break;

            phase = Phase.execute_e;
            break;

        //  入力待ち中
        case Phase.execute_e:
            break;

        //  贈収詳細ダイアログ
        case Phase.presentInfoDlg_e:
            break;

        //  下に引っ込む
        case Phase.return_e:
            if(topMenu.IsTweening)
                break;

            // Exits once the slide-out started by the back button has finished.
            menuExit(new EndResult((int)Result.none_e));
            break;

        //  アプリケーションに戻る
        case Phase.abort_e:
            if(!sceneIsFadeEnd())
                break;

            sceneChange("Boot", true);
            break;
        }
    }

    //  終了
    protected override void DestroyScene()
    {
        base.DestroyScene();

        // Title bar button animation is turned back on, since setTitleBar turns it off when it
        // adds the news button.
        titleBar.ButtonAnimationEnabled = true;
    }
    #endregion

    #region protected methods

    // イベント関数群
    //-----------------------------------------------------------
    //  サブシーン終了通知
    protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
    {
        Type endSceneType = endScene.GetType();

        //  ネットワークエラー
        if(endSceneType == typeof(NetworkErrorHandler)) {
            // End code -1 from the network error screen exits to the top; any other code from it
            // returns without changing state.
            if(result.EndCode == -1) {
                //  TOPに戻る
                menuExit(new EndResult((int)Result.none_e));
                allUIEnabled(true);
            }
            return;
        }

        //  メール
        if(endSceneType == typeof(FriendMail)) {
            // The sell, combine and expand-slot end codes from the mail screen each exit the menu
            // with the matching Result and unlock input.
            if(result.EndCode == FriendMail.END_CODE_TO_SELL) {
                menuExit(new EndResult((int)Result.toSell_e));
                allUIEnabled(true);
                return;
            }
            if(result.EndCode == FriendMail.END_CODE_TO_COMBINE) {
                menuExit(new EndResult((int)Result.toCombine_e));
                allUIEnabled(true);
                return;
            }
            if(result.EndCode == FriendMail.END_CODE_TO_EXPAND_SLOT) {
                menuExit(new EndResult((int)Result.toSlotExtend_e));
                allUIEnabled(true);
                return;
            }
        }
        //  お知らせ表示
        else if(endSceneType == typeof(ImageDialogConverter)) {
            //  表示済みならなにもしない
            if(!createAnnounceDialog(result as ImageDialogConverter.Result, 1))
                allUIEnabled(true);

            // Input stays locked when createAnnounceDialog shows another dialog, and is unlocked
            // when it returns false.
            return;
        }

        // Any other ending, including other mail end codes, restores the title and ticker and
        // restarts from getFriendReq_e with a backward slide-in.
        ticker.setMessage("friendPhase");
        setTitleBar("title_friend");
        titleBar.SetButtonString(MenuTitleBar.Button.left_e, MenuTitleBar.Kind.home_e);
        easeDir  = EaseDirection.backward_e;
        editMode = EditMode.None_e;
        phase    = Phase.getFriendReq_e;
    }

    #endregion

    #region private methods

    //  付随情報設定
    private void setTitleBar(string titleName)
    {
        //  お知らせボタンの作成
        if(SystemMenuNewInfoDataCache.LoadData(SystemMenuNewInfoDataCache.NewsMenuId.Friend_e)) {
            // When cached news loads, it is read back; otherwise an empty cache is created and
            // published as the shared one.
            newInfoCache = SystemMenuNewInfoDataCache.getNewInfoCache(6);
        }
        else {
            newInfoCache = new SystemMenuNewInfoDataCache.NewInfoCache();
            SystemMenuNewInfoDataCache.newInfoCache = newInfoCache;
        }

        //  最新レストに合わせて更新
        newInfoCache = GetNews.UpdateNewsInfo(newInfoCache, SystemMenuNewInfoDataCache.NewsMenuId.Friend_e);

        //  ボタンの有無を設定
        if(newInfoCache._newsLog != null && newInfoCache._newsLog.Length > 0) {
            // A non-empty news log adds the right-side news button, disabled and not animated at
            // first; allUIEnabled later enables it, because it toggles only visible buttons.
            initTitleBar(
                titleName,
                titleButtonDelegate,
                true,
                true
            );

            titleBar.ButtonAnimationEnabled = false;
            titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.news_e);
            titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, false);
        }
        else {
            initTitleBar(
                titleName,
                titleButtonDelegate,
                true,
                false
            );
        }
    }

    //  外部からの起動時の初期化処理
    private void initScene()
    {
        //  ボタン処理登録
        changeTopMenu();

        // The option in the scene parameter decides how the screen starts: a real mode other than
        // Announce_e locks the UI and opens that sub-screen at once, skipping the menu slide-in.
        SubParam sub = this.getIO<Param>()?.option as SubParam;
        if(sub != null && sub.initialMode != EditMode.None_e && sub.initialMode != EditMode.Announce_e) {
            //  全部のUIを切る
            allUIEnabled(false);

            editMode = sub.initialMode;
            curScene = createSubScene();
            // Phase moves straight to execute_e, and the option is cleared afterwards so a later
            // return to the menu does not reopen the sub-screen.
            phase    = Phase.execute_e;

            //  IO引継ぎ情報を消去
            this.getIO<Param>().option = null;
        }
        else {
            editMode = EditMode.None_e;
            phase    = Phase.waitEaseInUI_e;
            // Otherwise the menu slides in, and easeInFinishDelegate then unlocks input or opens
            // the news window.
            easeInListView(topMenu, easeDir, easeInFinishDelegate);
        }

    }

    //  メニューリスト作成
    private void createSystemMenuListView()
    {
        //  起動時にキャッシュさせておく
        SystemMenuContainer.ClearInitialize("BundleFiles/FriendMenuTree_default", "FriendMenuTree_default");
        // The tree is read right after the default friend menu tree is loaded, and it is the only
        // tree used to build the menu.
        nowTree = BaseTreeContainer<SystemMenuContainer>.GetTree();

        listItemPrefab = Singleton<GUIManager>.GetInstance().LoadUI("SystemMenu/SystemMenuButton");

        _easeTime = 0.3f;
        // The list view is created disabled; makeSystemMenuList then fills it.
        topMenu            = createListView<SystemMenuListView>(0.0f);
        if(topMenu != null)
            topMenu.enabled = false;
        makeSystemMenuList(nowTree);
    }

    //  リスト作成
    private void makeSystemMenuList(BaseTreeContainer<SystemMenuContainer>.TreeList menuList)
    {
        // A null tree leaves the current items untouched.
        if(menuList == null)
            return;

        //  リストの再構成
        topMenu.removeItemAll();

        SystemMenuListItem item;
        MenuTreeInfo       data;

        // Each sub entry becomes a button whose clicks go to menuSelectDelegate; buttons with no
        // menuTreeInfo entry, or with an empty badge name, get no badge.
        foreach(SystemMenuContainer.TreeSub sub in menuList.subList) {
            item = topMenu.createItem<SystemMenuListItem>(sub.button, listItemPrefab);
            item.ClickDelegate = menuSelectDelegate;
            item.TreeSub       = sub;

            //  バッジ
            if(!menuTreeInfo.TryGetValue(sub.button, out data))
                continue;
            if(string.IsNullOrEmpty(data.badgeName))
                continue;

            // The badge prefab is instantiated under the button, e.g. 'Friend/MailBadge'; its
            // panel and label are stored in the shared MenuTreeInfo so changeTopMenu can update
            // the counts.
            GameObject badge = _guiMng.InstantiateUI(string.Format("{0}/{1}", FRIEND_PREFAB_PATH, data.badgeName), item.transform);
            if(null != badge) {
                data.panel = badge.GetComponent<UIPanel>();
                data.label = badge.GetComponentInChildren<UILabel>();
            }
        }

        MarginListItem margin = topMenu.createMarginTop<MarginListItem>("Top");
        margin = topMenu.createMarginBottom<MarginListItem>("Bottom");
        margin.widgetScale = new Vector3(50, 10, 1);

        // Items are positioned once, after all buttons and margins exist.
        topMenu.repositionItem();
    }

    //  表示終了
    private void easeInFinishDelegate(ListViewBase listView)
    {
        SubParam sub = this.getIO<Param>()?.option as SubParam;
        // Announce_e is consumed here by resetting it to None_e, so the news window opens only
        // once for that parameter.
        if(sub != null && sub.initialMode == EditMode.Announce_e) {
            sub.initialMode = EditMode.None_e;

            //  データが取れていたら作成
            if(newInfoCache != null) {
                //  全部のUIを切る
                allUIEnabled(false);
                createAnnounceWindow(newInfoCache._newsLog);
            }
            else
                allUIEnabled(true);
        }
        else
            allUIEnabled(true);
    }

    //  ボタン表示変更
    private void changeTopMenu()
    {
        MenuTreeInfo data;
        int          num;

        //  ボタンの有無を設定
        if(menuTreeInfo.TryGetValue(BUTTON_NAME_FRIENDLIST, out data)) {
            // Each badge shows its count and is hidden at zero. The mail badge caps its text at
            // '99+' from 100 up: 135 shows 99+, while 99 shows 99.
            num = (int)FriendData.GetNewFriendsNum ();
            data.SetPanelEnable(0 < num);
            data.SetString(num.ToString());
        }
        if(menuTreeInfo.TryGetValue(BUTTON_NAME_FRIENDREQUEST, out data)) {
            num = (int)FriendData.GetRequestFriendsNum();
            data.SetPanelEnable(0 < num);
            data.SetString(num.ToString());
        }
        if(menuTreeInfo.TryGetValue(BUTTON_NAME_RECEIVEMAIL, out data)) {
            num = (int)FriendData.GetUnreadMailNum();
            data.SetPanelEnable(0 < num);
            data.SetString(num >= 100 ? "99+" : num.ToString());
        }
        // A non-zero present status removes the present button and lays out the list again.
        if(0 != FriendData.GetPresentStatus()) {
            topMenu.removeItem(BUTTON_NAME_PRESENT);
            topMenu.repositionItem();
        }

        mainMenu.updateBadgeNumber();
    }

    //  サブシーン作成
    private ModeQuestMenu createSubScene()
    {
        ModeQuestMenu instance=null;
        // Title bar buttons are hidden while a sub-screen is open.
        titleBar.SetButtonVisible(false, false);
        titleBar.ButtonAnimationEnabled = true;

        // Modes without a case, None_e and Announce_e, create nothing and return null.
        switch(editMode) {
        case EditMode.List_e:
            userStatus.Hide = false;
            instance = entrySubScene<FriendList>(getIO<Param>());
            ticker.setMessage(BUTTON_NAME_FRIENDLIST);
            break;

        case EditMode.Request_e:
            userStatus.Hide = false;
            instance = entrySubScene<FriendRequestList>(getIO<Param>());
            ticker.setMessage("friendApplierList");
            break;

        case EditMode.Search_e:
            userStatus.Hide = false;
            instance = entrySubScene<FriendSearch>(getIO<Param>());
            ticker.setMessage("tellYourIdentifier");
            break;

        case EditMode.Mail_e:
            userStatus.Hide = false;
            instance = entrySubScene<FriendMail>(getIO<Param>());
            ticker.setMessage("mailList");
            break;

        case EditMode.Present_e:
            userStatus.Hide = false;
            instance = entrySubScene<FriendPresent>(getIO<Param>());
            ticker.setMessage(string.Empty);
            break;

        case EditMode.LoginBonus_e:
            userStatus.Hide = false;
            // The login bonus screen is the only one entered without the scene parameter.
            instance = entrySubScene<ShowLoginBonusInfo>();
            ticker.setMessage(string.Empty);
            break;
        }

        // The new sub-screen is parented under this menu's UI transform.
        if(instance != null)
            instance.Parent = _uiTrs;

        return instance;
    }

    //  インターバルが過ぎていたらフレンド取得
    private void getFriendDataReq()
    {
        // A request is sent only when the interval check passes; otherwise the stored data is used
        // and initScene runs in the same frame.
        if(FriendData.CheckRequestTopInterval()) {
            //  全部のUIを切る
            allUIEnabled(false);

            packet.InitPacket();
            packet.post("GetFriendTopData");
            sceneEnterServerAccess();

            phase = Phase.waitFriendReq_e;
        }
        else {
            initScene();
        }
    }
    //  贈物箱受け取りダイアログ作成
    private void createPresentInfoDlg()
    {
        // At or above the border level, the dialog continues through friendPresentDelegate; below
        // it, the only outcome is a return to the menu. For example, border 10 at level 10 shows
        // the enabled dialog.
        if(FriendData.GetPresentBorderLevel() <= UserData.Level) {
            sceneDialogBox("presentTipsEnable", friendPresentDelegate, null, new string[]{FriendData.GetPresentBorderLevel().ToString()});
        }
        else {
            sceneDialogBox(
                "presentTipsDisable",
                (instance, key, buttonIdx) => {
                    editMode = EditMode.None_e;
                    phase    = Phase.waitEaseInUI_e;
                    easeInListView(topMenu, EaseDirection.backward_e);
                    allUIEnabled(true);
                },
                null,
                new string[]{FriendData.GetPresentBorderLevel().ToString()}
            );
        }

        // Phase is set after the dialog opens; cancelling, or closing the disabled dialog, moves
        // it to waitEaseInUI_e.
        phase = Phase.presentInfoDlg_e;
    }

    //  ウィンドウ作成
    private void createAnnounceWindow(string message)
    {
        // The message text goes to ImageDialogConverter, whose ending returns through
        // EndSubSceneNotify.
        ImageDialogConverter.Param p = new ImageDialogConverter.Param();
        p.originalText = message;
        entrySubScene<ImageDialogConverter>(p);
    }

    //-----------------------------------------------------------
    //  フレンド取得要求返答
    private void getFriendDataDelegate(PacketBase.Result resultCode, string result_data)
    {
        //  サーバアクセス終了
        sceneExitServerAccess();

        switch(resultCode) {
        case PacketBase.Result.success_e:
            //  データ取得
            FriendData.TopData data = packet.Server.JsonDecode<FriendData.TopData>(result_data);
            FriendData.SetFriendTop(data);
            break;

        default:
            //  データ取得に失敗しました
            //  ネットワークエラーのサブシーン呼び出し
            entrySubScene<NetworkErrorHandler>(packet);
            return;
        }

        //  レスポンス整合
        initScene();
    }

    //  贈物箱受取ダイアログ
    private void friendPresentDelegate(DialogBoxBase instance, string key, int idx)
    {
        // Button index 0 cancels: the mode is reset and the menu slides back. Any other index
        // opens the present sub-screen, because editMode is still Present_e from
        // menuSelectDelegate.
        if(idx == 0) {
            editMode = EditMode.None_e;
            phase    = Phase.waitEaseInUI_e;
            easeInListView(topMenu, EaseDirection.backward_e);
            allUIEnabled(true);
            return;
        }

        curScene = createSubScene();
    }
    //-----------------------------------------------------------
    //  タイトルボタン
    private bool titleButtonDelegate(MenuTitleBar.Button buttonSide)
    {
        bool isPlaySE = false;

        switch(buttonSide) {
        //  戻る
        case MenuTitleBar.Button.left_e:
            // Back works only while the menu waits for input with no mode set; the slide-out then
            // ends the scene in UpdateScene's return_e case.
            if(phase == Phase.execute_e && editMode == EditMode.None_e) {
                easeOutListView(topMenu, EaseDirection.backward_e);
                phase = Phase.return_e;
                isPlaySE = true;
            }
            break;

        case MenuTitleBar.Button.right_e:
            // Without a news cache, the window shows the localized AnnounceError text, or an empty
            // string when localization is unavailable.
            if(newInfoCache != null) {
                createAnnounceWindow(newInfoCache._newsLog);
            }
            else {
                Localization loc = Localization.instance;
                string       str = string.Empty;
                if(loc != null)
                    str = loc.Get("AnnounceError");

                createAnnounceWindow(str);
            }
            isPlaySE = true;
            break;
        }

        return isPlaySE;
    }

    //  メニュー選択
    private bool menuSelectDelegate(UIMessage instance, ListViewItem item)
    {
        SystemMenuListItem sysItem   = item as SystemMenuListItem;
        SystemMenuContainer.TreeSub  sysMenuTree = sysItem.TreeSub;                             //  ツリーデータ
        MenuTreeInfo       info      = null;

        // Buttons with no menuTreeInfo entry are ignored and return false, so no sound plays and
        // the menu does not slide out.
        if(!menuTreeInfo.TryGetValue(sysMenuTree.button, out info))
            return false;

        if(info == null)
            return false;

        editMode = info.editMode;
        // Any open sub-screen is removed before the new one is created.
        if(curScene != null)
            removeSubScene(curScene);

        // Present first shows the info dialog instead of opening its screen.
        if(editMode != EditMode.Present_e)
            curScene = createSubScene();
        else
            createPresentInfoDlg();

        // The menu slides out forward for every handled choice, including the present dialog path.
        SoundManager.PlaySE(SoundManager.SEID.ok_e);
        easeOutListView(topMenu, EaseDirection.forward_e);

        return true;
    }

    //  UIダイアログを出している時用
    private void allUIEnabled(bool flg)
    {
        // Each part is checked for null, and title buttons are toggled only when visible, so
        // hidden buttons keep their state.
        if(mainMenu != null)
            mainMenu.ButtonEnabled = flg;

        if(userStatus != null)
            userStatus.AvatarEnabled = flg;

        if(null != topMenu)
            topMenu.EventEnabled = flg;

        if(titleBar != null) {
            if(titleBar.IsButtonVisible(MenuTitleBar.Button.left_e))
                titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, flg);
            if(titleBar.IsButtonVisible(MenuTitleBar.Button.right_e))
                titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, flg);
        }
    }

    //-----------------------------------------------------------
    //  アナウンスウィンドウ閉じた
    protected override void OnCloseAnnounceDialog(UIMessage instance, object obj)
    {
        // Closing the announce window unlocks the input that was locked before it opened.
        allUIEnabled(true);
    }
    #endregion

    #region 内部型
    private enum Phase
    {
        getFriendReq_e = 0,     //  フレンド一覧情報要求中
        waitFriendReq_e,        //  フレンド一覧情報返答待ち
        waitEaseInUI_e,         //  下から表示中
        execute_e,              //  入力中
        presentInfoDlg_e,       //  贈物箱受け取り説明ダイアログ
        return_e,               //  下に引っ込む
        abort_e                 //  アプリケーションに戻る
    }

    /// <summary>
    /// Result codes passed to menuExit; none_e is the plain exit.
    /// </summary>
    public enum Result
    {
        none_e = 0,
        toSell_e,
        toCombine_e,
        toSlotExtend_e,
    }

    /// <summary>
    /// Announce_e is only a start option; no menu button maps to it.
    /// </summary>
    public enum EditMode
    {
        None_e = 0,
        List_e,
        Request_e,
        Search_e,
        Mail_e,
        Present_e,
        LoginBonus_e,
        Announce_e,
    }

    /// <summary>
    /// Per-button state: the badge prefab name and mode are fixed at construction, and the panel
    /// and label are filled when the badge is created.
    /// </summary>
    private class MenuTreeInfo
    {
        public string   badgeName;
        public EditMode editMode;

        public UIPanel panel;
        public UILabel label;

        public MenuTreeInfo(string name, EditMode mode)
        {
            badgeName = name;
            editMode  = mode;
        }

        /// <summary>
        /// Both setters do nothing until a badge has been created.
        /// </summary>
        public void SetPanelEnable(bool isenable)
        {
            if(null != panel)
                panel.enabled = isenable;
        }

        public void SetString(string str)
        {
            if(null != label)
                label.text = str;
        }
    }
    #endregion

}
