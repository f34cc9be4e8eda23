/*
 * Shows a friend's detail panel and lets the player unfriend them, write them mail or open their
 * leader monster. Most button and dialog callbacks only set a wait phase. UpdateScene then runs
 * that phase's action once and moves on, so dialogs and sub-scenes open from the frame loop.
 * Unfriending posts a request through the PacketBase added in AwakeScene, and its reply arrives in
 * getFriendReleaseDelegate. When a sub-scene ends, EndSubSceneNotify restores the panel, title bar
 * and input. The scene ends with FRIEND_DELETE if a friend was removed, and with END_CODE_NORMAL
 * otherwise.
 */
using UnityEngine;
using TimeSpan = System.TimeSpan;
using DateTime = System.DateTime;

public class FriendDetail : SceneBase
{
    private const float _scale = 0.04f;


    public enum Phase
    {
        MakeScene_e,                    // シーン作成
        waitDisplay_e,                  // 表示開始待ち
        Display_e,                      // 表示

        waitFriendReleaseDlg_e,         // フレンド解除ダイアログ選択待ち
        FriendReleaseDlg_e,             // フレンド解除ダイアログ選択
        waitFriendRelease_e,            // フレンド解除サーバ通信中
        waitFriendReleaseCompleteDlg_e, // フレンド解除完了ダイアログ表示待ち
        FriendReleaseCompleteDlg_e,     // フレンド解除完了ダイアログ表示
                        
        waitMonsterDisplay_e,           // モンスター詳細へ遷移待ち
        MonsterDisplay_e,               // モンスター詳細

        waitMailEdit_e,                 // メール編集待ち
        MailEdit_e,                     // メール編集

        waitExit_e,                     // 終了待ち
        Exit_e,                         // 終了
        Abort_e,                        // 中断
    }
    /// <summary>
    /// Handlers write this field and UpdateScene reads it each frame. For example,
    /// waitFriendReleaseDlg_e opens the dialog and becomes FriendReleaseDlg_e, which idles until
    /// the dialog callback fires. Other wait phases, such as waitMailEdit_e and waitExit_e, are
    /// resolved by tween or server callbacks instead.
    /// </summary>
    public Phase _phase = Phase.MakeScene_e;


    // シーンへの引数構造体
    public class Param
    {
        public ModeQuestMenu.Param mTopInfo = null;     // モードクエストメニューの情報構造体
        public FriendData.Info mInfo = null;			// フレンド情報
        public bool isShowInfo = false;					// 情報を表示するか(フレンド絞り込みでは表示、フレンド許可では表示しない)	

        public Param(ModeQuestMenu.Param topInfo, FriendData.Info info, bool showInfo, int dummy = 0)
        {
            mTopInfo = topInfo;
            mInfo = info;
            isShowInfo = showInfo;
        }
    }

    [SerializeField] private FriendData.Info _mInfo = null;
    [SerializeField] private GameObject _detailObject = null;
    [SerializeField] private FriendAvatarDetailWindow _avatarDetailWindow = null;
    [SerializeField] private FriendMonsterDetailWindow _monsterDetailWindow = null;


    //モンスター一覧遷移
    private MonsterDisplay _monsDispScene = null;

    private TweenController _tweenController = null;
    private UIMessageRoot _messRoot = null;
    private Vector3 _statOffset;

//-------------

    //通信用
    public const string apiName 			                = "FriendRelease";		//API文字
    public const int    END_CODE_NORMAL                         = 0;					//終了コード：通常
    public const int END_CODE_API_MAINTENANCE = -1;					//終了コード：メンテ

    /// <summary> 通常以外の終了コード </summary>
    public enum ExitCode
    {
        FRIEND_DELETE = 1,      // フレンドを解除した(呼び出し元のリストは古い)
    }
    private bool _friendReleased = false;   // 解除済みならFRIEND_DELETEで終了

    /// <summary>
    /// Created in AwakeScene and reused for each unfriend request. Its Delegate sends every reply,
    /// success or failure, to getFriendReleaseDelegate.
    /// </summary>
    PacketBase packet = null;



    protected override void AwakeScene ()
    {
        packet = gameObject.AddComponent< PacketBase >();
        packet.Delegate = getFriendReleaseDelegate;
    }



    protected override void StartScene ()
    {
        // The same Param is read again by other methods through getIO. Its mTopInfo supplies the
        // title bar, ticker, main menu and status that this scene drives.
        Param param = getIO<Param>();

        _mInfo				= param.mInfo;

        // タイトルバー情報初期化
        initTitleBar();


        // Without isShowInfo no detail panel is built, so _detailObject, _tweenController and
        // _messRoot stay null.
        if (getIO<Param>().isShowInfo)
        {
            _detailObject = _guiMng.InstantiateUI("FriendDetailWithLoginDate", null);

            Transform avatar = _detailObject.transform.Find("avatar");
            Transform monDetail = _detailObject.transform.Find("monster_detail");

            Transform btnLeft = _detailObject.transform.Find("left_button");
            Transform btnRight = _detailObject.transform.Find("right_button");

            // Each child is optional. A missing avatar, monster_detail, text or button child just
            // skips that part of the setup.
            if (avatar)
            {
                _avatarDetailWindow = avatar.gameObject.AddComponent<FriendAvatarDetailWindow> ();
                _avatarDetailWindow.Info = _mInfo;
            }

            if (monDetail)
            {
                _monsterDetailWindow = monDetail.gameObject.AddComponent<FriendMonsterDetailWindow>();
                _monsterDetailWindow.Info = _mInfo;

                Transform timeTrans = monDetail.Find("text_last_login");
                if (timeTrans)
                {
                    UILabel label = timeTrans.GetComponent<UILabel>();
                    if (label)
                    {
                        //最終ログイン日時を表示
                        Localization loc = Localization.instance;

                        //null(未取得)の場合は（いつ？）
                        if (_mInfo.lastLoginDate == null)
                        {
                            label.text = loc.Get("lastLoginDatetimeNull");
                        }
                        else
                        {

                            //フォーマットからの文字列をリソースから取得
                            string d = loc.Get("lastLoginDatetimeFormat");
                            //ローカルタイムへ変換
                            DateTime lastLoginTimeLocal = _mInfo.lastLoginDate.LocalTime();
                            //書式付き文字列で作成
                            string t = lastLoginTimeLocal.ToString(d);

                            // The layout of the date comes entirely from the localized format
                            // string, applied to the login time after it is converted to local
                            // time.
                            label.text = t;
                        }
                    }
                }

            }

            //フレンド解除ボタンのお名前
            if (btnLeft)
            {
                Transform nameTrans = btnLeft.Find("string");
                if (nameTrans)
                {
                    UILabel name = nameTrans.GetComponent<UILabel>();
                    if (name)
                    {
                        name.text = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.ButtonLib, "breakUp");
                    }
                }
            }

            if (btnRight)
            {
                Transform nameTrans = btnRight.Find("string");
                if (nameTrans)
                {
                    UILabel name = nameTrans.GetComponent<UILabel>();
                    if (name)
                    {
                        name.text = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.ButtonLib, "writeMail");
                    }
                }
            }

            // Later steps reuse this controller. Closing for mail or back starts tween 2 with
            // finishedCloseTween as its callback, and returning from mail starts tween 0 again.
            _tweenController = _detailObject.AddComponent<TweenController>();
            //最初は何もしないTween
            _tweenController.StartTween(0, null);

            // Every ImageButton under the panel reports clicks to imageButtonDelegate. _messRoot
            // is kept so that allUIEnabled can block all of them at once.
            _messRoot = UIMessageManager.BindButtonMessage< ImageButton > (
                                            null, _detailObject,
                                            imageButtonDelegate,
                                            null, null, null, 0);

            setMultiAspect();
        }
    }


    protected override void UpdateScene()
    {
        // Phases that only wait for a callback have empty cases, so nothing runs for them each
        // frame.
        switch (_phase)
        {
            // Input is turned on at the first update. The panel then stays in Display_e until a
            // button moves it on.
            case Phase.MakeScene_e:
                allUIEnabled(true);
                _phase = Phase.Display_e;
                break;

            case Phase.Display_e:
                break;


            // The dialog opens once. FriendReleaseDlg_e then idles until friendReleaseDelegate
            // receives the choice.
            case Phase.waitFriendReleaseDlg_e:
                // フレンド解除ダイアログ
                sceneDialogBox("wouldYouCancelFriend", friendReleaseDelegate, null);
                _phase = Phase.FriendReleaseDlg_e;
                break;
            case Phase.FriendReleaseDlg_e:
                break;

            case Phase.waitFriendRelease_e:
                break;

            // The completion dialog's callback moves to Exit_e whatever button is chosen.
            case Phase.waitFriendReleaseCompleteDlg_e:
                // フレンド解除完了ダイアログ
                sceneDialogBox("canceledFriend", friendReleaseCompleteDelegate, null);
                _phase = Phase.FriendReleaseCompleteDlg_e;
                break;
            case Phase.FriendReleaseCompleteDlg_e:
                break;

            case Phase.waitMonsterDisplay_e:
                // モンスター一覧シーン中
                Param param = getIO<Param>();
                // Opens the friend's leader monster as a sub-scene. While it runs, the back button
                // is enabled for backClick and the ticker and panel are hidden; EndSubSceneNotify
                // restores them.
                _monsDispScene = entrySubScene<MonsterDisplay>(new MonsterDisplay.Param(_mInfo.leader, true, 0));

                _phase = Phase.MonsterDisplay_e;


                //戻るボタンを表示
                param.mTopInfo.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, true);

                //チップを非表示にする
                param.mTopInfo.ticker.Hide = true;
                VersionUtility.SetActive(_detailObject, false);
                break;
            case Phase.MonsterDisplay_e:
                break;

            case Phase.Exit_e:
                // For example, after a successful unfriend the end code is 1 (FRIEND_DELETE); in
                // every other case it is 0.
                sceneExit(new EndResult(_friendReleased ? (int)ExitCode.FRIEND_DELETE : END_CODE_NORMAL));
                break;

            case Phase.Abort_e:
                sceneChange("Boot", true, null);	// 中断
                break;
        }
    }



    /**
      * 破棄(GameObject.Destroy()での破棄時に呼ばれる)
      */
    protected override void DestroyScene()
    {
        // The panel exists only when isShowInfo was set, hence the null check.
        if (_detailObject != null)
            Destroy(_detailObject);
    }


    /**
      * サブシーンが終了した時に呼ばれる 
      */
    protected override void EndSubSceneNotify(SceneBase endScene, EndResult result)
    {
        // Dispatches on the type of the sub-scene that ended. MailEdit and MonsterDisplay both
        // return to Display_e with the panel, title bar and input restored. NetworkErrorHandler
        // ends the scene.
        System.Type endSceneType = endScene.GetType();
        int endCode = result.EndCode;
        if (endSceneType == typeof(MailEdit))
        {
            // メール編集
            // ネットワークエラー戻りは即時中断
            if (endCode == -1)
            {   // ネットワークエラーハンドラで中断
                // Input is turned back on before leaving, so that the shared title bar, menu and
                // status are not left disabled.
                allUIEnabled(true);
                sceneExit(new EndResult(-1));
                return;
            }

            if (_detailObject != null)
                VersionUtility.SetActive(_detailObject, true);

            // Returning from mail replays tween 0 because that path may have closed the panel with
            // tween 2. The monster path hid the panel without a tween, so it only stops the tween.
            _tweenController.StartTween(0, null);

            _phase = Phase.Display_e;
            initTitleBar();
            allUIEnabled(true);
        }
        else if (endSceneType == typeof(MonsterDisplay))
        {
            // モンスター一覧
            if (_detailObject != null)
                VersionUtility.SetActive(_detailObject, true);

            _tweenController.StopTween();

            _phase = Phase.Display_e;
            initTitleBar();
            // Shows the ticker that was hidden when the monster list opened.
            getIO<Param>().mTopInfo.ticker.Hide = false;
            allUIEnabled(true);
        }
        else if (endSceneType == typeof(NetworkErrorHandler))
        {
            // ネットワークエラーハンドラエラー終了時
            if (endCode == -1)
            {   // ネットワーク接続失敗
                // A failed connection leaves through Exit_e, which reports FRIEND_DELETE or the
                // normal code. End code 3 exits at once with -1. Other end codes change nothing.
                allUIEnabled(true);
                _phase = Phase.Exit_e;
            }
            else if (endCode == 3)
            { // データ不整合エラー
                allUIEnabled(true);
                sceneExit(new EndResult(-1));
            }
        }
    }
    /****************************************************************
    * UIイベントデリゲート        
    ****************************************************************/
    private bool titleButtonDelegate(MenuTitleBar.Button buttonSide)
    {
        // Once closing has begun, clicks are consumed with true and ignored. The right button
        // never acts because decideClick always returns false.
        bool ret = false;

        switch (_phase)
        {
            case Phase.waitExit_e:
            case Phase.Exit_e:
                return true;
        }

        switch (buttonSide)
        {
            case MenuTitleBar.Button.left_e:
                ret = backClick();
                break;

            case MenuTitleBar.Button.right_e:
                ret = decideClick();
                break;
        }

        return ret;
    }

    /**
     * ButtonイベントDelegater
     */
    private bool imageButtonDelegate(UIMessage instance, object obj)
    {
        GameObject go = instance.gameObject;

        // Same guard as the title bar: during waitExit_e and Exit_e every click is consumed and
        // does nothing.
        switch (_phase)
        {
            case Phase.waitExit_e:
            case Phase.Exit_e:
                return true;
        }

        switch (go.name)
        {
            // If the close tween starts, mail editing waits for finishedCloseTween. If StartTween
            // returns false, the mail scene opens immediately.
            case "right_button":    // メールを送る、選択時処理
                // メール編集シーン遷移
                if (_tweenController.StartTween(2, finishedCloseTween))
                    _phase = Phase.waitMailEdit_e;
                else
                    selectMail();
                break;

            // Only requests the dialog. UpdateScene opens it on its next run.
            case "left_button":    // フレンド解除、選択時処理                   
                _phase = Phase.waitFriendReleaseDlg_e;
                break;

			case "MonsterFrame":
			case "detail":		// モンスター詳細ボタンを押した場合
                _phase = Phase.waitMonsterDisplay_e;

                break;
        }
        // The OK sound plays for every ImageButton click that passes the guard, including names
        // not handled above.
        SoundManager.PlaySE(SoundManager.SEID.ok_e);

        return true;
    }

    private void friendReleaseDelegate(DialogBoxBase instance, string key, int idx)
    {
        // Index 0 is treated as cancel and returns to Display_e. Any other index, for example 1,
        // sends the release request.
        if (idx == 0)
        {
            allUIEnabled(true);
            _phase = Phase.Display_e;
        }
        else
        {
            friendReleaseReq();
        }
    }

    private void friendReleaseCompleteDelegate(DialogBoxBase instance, string key, int idx)
    {
        _phase = Phase.Exit_e;
    }

    /// <summary>
    /// API実行後、呼び出されるデリゲートメソッド
    /// </summary>
    /// <param name="resultCode"></param>
    /// <param name="result_data"></param>
    private void getFriendReleaseDelegate(PacketBase.Result resultCode, string result_data)
    {
        // Closes the server-access state opened in friendReleaseReq, before either result is
        // handled.
        sceneExitServerAccess();
        switch (resultCode)
        {
            case PacketBase.Result.success_e:
                {
                    allUIEnabled(true);
                    _phase = Phase.waitFriendReleaseCompleteDlg_e;

                    //フレンドリストから削除する
                    FriendData.RemoveFriend(_mInfo);
                    // Makes Exit_e report FRIEND_DELETE instead of the normal end code.
                    _friendReleased = true;

                    break;
                }
            // On any failure, the packet goes to NetworkErrorHandler and its end code comes back
            // through EndSubSceneNotify. Meanwhile the phase stays waitFriendRelease_e and input
            // stays off.
            default:
                {
                    //API失敗
                    entrySubScene<NetworkErrorHandler>(packet);
                    break;
                }
        }
    }


    /********
      * TweenController Del
      **/
    private void finishedCloseTween(UITweener tween)
    {
        // Runs when tween 2 finishes. The phase set at the click tells whether the panel was
        // closing for mail or for leaving the scene.
        switch (_phase)
        {
            case Phase.waitMailEdit_e:
                selectMail();
                break;

            case Phase.waitExit_e:
                if (_detailObject != null)
                    VersionUtility.SetActive(_detailObject, false);

                _phase = Phase.Exit_e;
                break;
        }
    }

    /// <summary>
    /// 実行(フレンド解除処理)
    /// </summary>
    void friendReleaseReq()
    {
        // Input stays blocked from here until the reply, or until the error handler's end
        // re-enables it.
        allUIEnabled(false);

        packet.InitPacket();                                        //初期化
        // The friend is identified to the server by gameuserId, under the key gameuser_id.
        packet.SetParam("gameuser_id", _mInfo.gameuserId);

        //実行
        packet.post(apiName, false);

        sceneEnterServerAccess();
        _phase = Phase.waitFriendRelease_e;
    }

    void selectMail()
    {
        // MailEdit receives the same mTopInfo and this friend's info. Its end code returns through
        // EndSubSceneNotify.
        _phase = Phase.MailEdit_e;
        VersionUtility.SetActive(_detailObject, false);
        Param param = getIO<Param>();
        entrySubScene<MailEdit>(new MailEdit.Param(param.mTopInfo, _mInfo, true));
    }

    void initTitleBar()
    {
        Param param = getIO<Param>();
        // Re-run when a sub-scene ends, so the title and click handler are this scene's again.
        // Left becomes back, handled by backClick, and right is hidden and disabled.
        param.mTopInfo.titleBar.Title = "title_friend_detail";
        param.mTopInfo.titleBar.OnClickHandler = titleButtonDelegate;
        param.mTopInfo.titleBar.SetButtonString(MenuTitleBar.Button.left_e, MenuTitleBar.Kind.back_e);
        param.mTopInfo.titleBar.SetButtonVisible(MenuTitleBar.Button.left_e, true);
        param.mTopInfo.titleBar.SetButtonVisible(MenuTitleBar.Button.right_e, false);
        param.mTopInfo.titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, false);
    }

    /**
     * 戻るボタン選択処理
     */
    private bool backClick()
    {
        // Returns true only when back was acted on: closing the monster list or leaving the scene
        // from Display_e.
        bool ret = false;

        switch (_phase)
        {
            case Phase.waitMonsterDisplay_e:	// モンスター一覧シーン中
            case Phase.MonsterDisplay_e:
                {
                    if( _monsDispScene )
                    {
                        _monsDispScene.Exit();
                        _monsDispScene = null;
                    }
                    // UpdateScene has no case for waitDisplay_e. Display_e is set by
                    // EndSubSceneNotify once MonsterDisplay reports its end.
                    _phase = Phase.waitDisplay_e;
                    ret = true;
                }
                break;


            case Phase.Display_e:
                Exit();
                ret = true;
                break;


        }

        // False means the click was not handled, for example back pressed while a dialog phase is
        // active.
        return ret;
    }

    /**
     * OKボタン押下判定
     */
    private bool decideClick()
    {

        return false;
    }



    /// <summary>
    /// 退出する前にやっておかないといけない処理
    /// </summary>
    public void Exit()
    {

        // When tween 2 starts, finishedCloseTween later moves waitExit_e to Exit_e. Otherwise the
        // panel is hidden and Exit_e is set immediately.
        if (_tweenController.StartTween(2, finishedCloseTween))
            _phase = Phase.waitExit_e;
        else
        {
            if (_detailObject != null) VersionUtility.SetActive(_detailObject, false);
            _phase = Phase.Exit_e;
        }
    }

        
    /// <summary>
    /// 全てのUIを更新
    /// </summary>
    /// <param name="flg"></param>
    private void allUIEnabled(bool flg)
    {
        Param param = getIO<Param>();

        // The message root exists only when the panel was built. A missing Param skips the title
        // bar, menu and status.
        if (_messRoot != null)
        {
            _messRoot.IsEnabled = flg;
        }

        if (param == null)
            return;

        if (param.mTopInfo.titleBar != null)
        {
            param.mTopInfo.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, flg);
        }
        if (param.mTopInfo.mainMenu != null)
        {
            param.mTopInfo.mainMenu.ButtonEnabled = flg;
        }
        if (param.mTopInfo.status != null)
        {
            param.mTopInfo.status.AvatarEnabled = flg;
        }
    }

    protected override void setMultiAspect()
    {
        // Aligns the detail panel to the top of the screen for the current aspect.
        _screen.setMultiAspectChildTop(_detailObject);
    }
}
