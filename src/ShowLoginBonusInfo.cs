/*
 * Runs the login stamp screen. On start it posts a GetLoginBonusInfo request, and the reply is
 * decoded into stamp sheet cells and dialog data for the next total and continuous login bonuses.
 * Once the sheet exists, UpdateScene advances its animation every frame. The left and right
 * buttons of the home UI open the matching next-bonus dialog. The title bar's left button moves
 * the phase to Exit, which eases the UI out, waits for the tweens to finish and then leaves the
 * menu.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShowLoginBonusInfo : LoginBonusBase
{
    #region Declaraion

    private const string BUTTON_NAME_LEFT = "button_left";
    private const string BUTTON_NAME_RIGHT = "button_right";

    /// <summary>
    /// The map is static and filled lazily on the first click, so every instance of the screen
    /// shares it. It maps a button object's name to the dialog slot that the button opens.
    /// </summary>
    private static Dictionary<string, int> buttonBonusType;

    private enum BonusType
    {
        /// <summary>
        /// Total_e (1) and Continuity_e (2) are the same numbers as the bonus type codes sent by
        /// the server, which lets bonus.type index dialogDataList directly. Max_e sizes that array.
        /// This nested name hides LoginBonusInfo.BonusType inside the class, which is why the
        /// server constants are always written in full.
        /// </summary>
        Start_e = 0,
        Total_e,            // 総合ログインボーナス
        Continuity_e,       // 継続ログインボーナス
        Max_e,
    }

    private enum Phase
    {
        GetLoginBonusInfo_e = 0,
        DispStamp_e,
        Exit_e,
        ExitWait_e,
    }

    #endregion    // Declaraion
    #region Variable

    /**	ローカル変数	*/
    private Phase phase;
    private PacketBase packet;
    /// <summary>
    /// The slots start as null and are only created for bonus types present in nextBonus; a slot
    /// that stays null causes its button to be hidden.
    /// </summary>
    private BonusDialogData[] dialogDataList = new BonusDialogData[(int)BonusType.Max_e];

    private GameObject homeUI;

    private StampSheet stampSheet;
    private StampSheet.CellInfo[] cellInfo;

    #endregion    // Variable

    #region Scene Process

    /* @override */ protected override void StartScene()
    {
        // The delegate is set before getLoginBonusInfo posts the request, so the reply always
        // reaches getLoginBonusDelegate.
        packet = gameObject.AddComponent<PacketBase>();
        packet.Delegate = getLoginBonusDelegate;

        initTitleBar("title_login_stamp", titleButtonDelegate, true, false);

        ModeQuestMenu.mainMenu.ButtonEnabled = true;
        ModeQuestMenu.ticker.setMessage("showLoginBonusInfo");

        getLoginBonusInfo();
    }

    /* @override */ protected override void UpdateScene()
    {
        switch (phase) {
            // Nothing happens while waiting for the reply; the delegate moves the phase on.
            case Phase.GetLoginBonusInfo_e:
                break;

            case Phase.DispStamp_e:
                stampDispProc();
                break;

            case Phase.Exit_e:
                easeOutUI();
                phase = Phase.ExitWait_e;
                break;

            case Phase.ExitWait_e:
                // Leaving the menu waits for the ease-out tweens to finish, so the UI is not torn
                // down while it is still moving.
                if (IsTween) {
                    break;
                }
                menuExit(new EndResult(0));
                break;
        }
    }

    /* @override */ protected override void DestroyScene()
    {
        destroyStamp();
    }

    /* @override */ public override bool DefaultCancel()
    {
        // Returning false means a default cancel never closes this screen; it is only left through
        // the title bar's left button.
        return false;
    }

    /** マルチアスペクト用位置指定
    * <breif>
    * UIひとつひとつに位置指定をするのは非効率的なので、 UIをグルーピングして指定する
    * </breif>
    */
    /* @override */ protected override void setMultiAspect()
    {
        // アスペクト下部に配置するUI
        _screen.setMultiAspectBottom(homeUI);
    }

    #endregion     // Scene Process
    #region Base Process

    /** パケット通信 ログインボーナス情報の取得
    */
    private void getLoginBonusInfo()
    {
        // The access state entered here is exited at the top of getLoginBonusDelegate, whatever
        // the result.
        sceneEnterServerAccess();
        packet.InitPacket();
        packet.post("GetLoginBonusInfo", false, false, null, false);

        phase = Phase.GetLoginBonusInfo_e;
    }

    /** パケット通信のデリゲート
    */
    private void getLoginBonusDelegate(PacketBase.Result resultCode, string result_data)
    {
        sceneExitServerAccess();

        switch (resultCode) {
            case PacketBase.Result.success_e:
                // A reply that cannot be decoded ends the screen through the Exit phase instead of
                // showing an empty sheet.
                LoginBonusInfo.Bonus_info bonusInfo = packet.Server.JsonDecode<LoginBonusInfo.Bonus_info>(result_data);
                if (bonusInfo == null) {
                    Debug.LogError("ShowLoginBonusInfo:Bonus_Info is null");
                    phase = Phase.Exit_e;
                    return;
                }
                initResult(bonusInfo);
                // createStamp also sets the phase. If the reply had no stamp prizes, cellInfo is
                // still null, no sheet is created and the phase becomes Exit, so the screen leaves
                // on a later update.
                createStamp(cellInfo);

                createHomeUI();
                setMultiAspect();
                easeInUI();
                break;

            default:
                // Any result other than success is passed to a NetworkErrorHandler sub-scene bound
                // to this packet.
                NetworkErrorHandler networkErrorHandler = this.entrySubScene<NetworkErrorHandler>(packet);
                break;
        }
    }

    /** 通信で得た情報を整形
    */
    private void initResult(LoginBonusInfo.Bonus_info bonusInfo)
    {
        if (bonusInfo == null) {
            return;
        }

        // 次回のダイアログ用データ作成
        if (bonusInfo.nextBonus != null) {
            string str;
            foreach (LoginBonusInfo.Bonus bonus in bonusInfo.nextBonus) {
                // Types at or above Max_e (3) are skipped, so only slots 1 and 2 are ever filled.
                if (bonus.type >= dialogDataList.Length) {
                    continue;
                }
                if (dialogDataList[bonus.type] == null) {
                    dialogDataList[bonus.type] = new BonusDialogData();
                }
                BonusDialogData bdd = dialogDataList[bonus.type];
                // All entries of one bonus are merged into the same BonusDialogData by
                // setBonusDialogData.
                foreach (LoginBonusInfo.BonusData data in bonus.list) {
                    setBonusDialogData(bdd, data);
                }
                switch (bonus.type) {
                    case LoginBonusInfo.BonusType.EXPAND:   // 総合ログインボーナス
                        str = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.LoginBonusLib, "BonusAccumlateMainWithDaysWithNext");
                        // The format receives the current login count and the number of days until
                        // the next bonus, in that order.
                        bdd.dialogMainText = string.Format(str, bonusInfo.totalLoginCount, bonus.afterDays);
                        bdd.dialogDoneText = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.LoginBonusLib, "BonusWillGet");
                        break;

                    case LoginBonusInfo.BonusType.MONSTER:  // 継続ログインボーナス
                        str = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.LoginBonusLib, "BonusContinueMainWithDaysWithNext");
                        bdd.dialogMainText = string.Format(str, bonusInfo.continueLoginCount, bonus.afterDays);
                        bdd.dialogDoneText = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.LoginBonusLib, "BonusWillGet");
                        break;
                }
            }
        }

        // ログインスタンプ用データ作成
        LoginBonusInfo.BonusData[] stampData = bonusInfo.loginStampPrizeList;
        int stampCount = bonusInfo.loginStampCount;
        // The first loginStampCount cells are marked as acquired. For example, a count of 3 over 7
        // prizes marks cells 0 to 2; no cell is flagged as new on this screen.
        int stampNum = (stampData == null)? 0 : stampData.Length;
        if (stampNum > 0) {
            cellInfo = new StampSheet.CellInfo[stampNum];
            int stampIndex = 0;
            foreach (LoginBonusInfo.BonusData data in stampData) {
                initStampCellInfo(ref cellInfo[stampIndex], data, (stampIndex < stampCount), false);
                stampIndex++;
            }
        }
    }

    /** ログインボーナス情報の表示
    **/
    private void createHomeUI()
    {
        homeUI = loadUI("ShowLoginBonusInfo");
        if ((null == homeUI)) {
            return;
        }
        
        Transform homeTransform = homeUI.transform;
        createButtonMessage<ImageButton>(homeUI);
        // A single click handler is attached to the whole UI, and homeButtonDelegate tells the
        // buttons apart by object name.
        setEventHandler(homeUI, UIMessage.Event.OnClick, homeButtonDelegate);

        Transform bonusRoot = homeTransform.Find(BUTTON_NAME_LEFT);
        if (null != bonusRoot) {
            initUIButton(bonusRoot, "BonusAccumulate", dialogDataList[(int)BonusType.Total_e]);
        }

        bonusRoot = homeTransform.Find(BUTTON_NAME_RIGHT);
        if (null != bonusRoot) {
            initUIButton(bonusRoot, "BonusContinue", dialogDataList[(int)BonusType.Continuity_e]);
        }
    }

    /** ボタン情報を初期化 */
    private void initUIButton(Transform button, string buttonTitleKey, BonusDialogData bdd)
    {
        // The Label child is checked first: a button without one returns before the null-data
        // check, so it stays visible. A button with a label but no dialog data is deactivated.
        Transform label = (null != button) ? button.Find("Label") : null;
        if (null == label) {
            return;
        }
        if (bdd == null) {
            VersionUtility.SetActive(button.gameObject, false);
            return;
        }
        UILabel uiLabel = label.GetComponent<UILabel>();
        if (null != uiLabel) {
            uiLabel.text = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.LoginBonusLib, buttonTitleKey);
        }
    }

    /* ログインボーナス ボタン点ダイアログ
    **/
    private bool homeButtonDelegate(UIMessage instance, System.Object param)
    {
        string sender = instance.name;
        if (null != sender) {
            // The names here must match the BUTTON_NAME_ constants used in createHomeUI. A click
            // from any other object is ignored.
            if (null == buttonBonusType) {
                buttonBonusType = new Dictionary<string, int>(2);
                buttonBonusType.Add(BUTTON_NAME_LEFT, (int)BonusType.Total_e);
                buttonBonusType.Add(BUTTON_NAME_RIGHT, (int)BonusType.Continuity_e);
            }
            int idx;
            if (buttonBonusType.TryGetValue(sender, out idx)) {
                switch (idx) {
                    case (int)BonusType.Total_e:
                        createDialog(BonusType.Total_e);
                        break;

                    case (int)BonusType.Continuity_e:
                        createDialog(BonusType.Continuity_e);
                        break;
                }
            }
        }

        // Always returns false, so the click is still passed on after a dialog has been opened.
        return false;
    }

    /** 戻るボタンに指定されたメソッド
     * @param buttonSide ボタンの種類
     * @retval true consumed(消費した)  操作を親に上げない
     * @retval false unconsumed(未消費) 操作を親に上げる
     */
    private bool titleButtonDelegate(MenuTitleBar.Button buttonSide)
    {
        // Only the left title button is handled, and only once the stamp sheet is showing; during
        // the request or the exit it is passed to the parent.
        if (buttonSide == MenuTitleBar.Button.left_e && phase == Phase.DispStamp_e) {
            phase = Phase.Exit_e;
            return true;
        }
        return false;
    }

    /** ボタン処理子 */
    private void createDialog(BonusType type)
    {
        switch (type) {
            case BonusType.Total_e:
                // Each bonus type opens its own dialog prefab, filled from the matching slot;
                // createBonusDialog returns null when that slot has no data.
                createBonusDialog("LoginBonusAccumulate", DialogDelegate, dialogDataList[(int)type]);
                break;

            case BonusType.Continuity_e:
                createBonusDialog("LoginBonusContinue", DialogDelegate, dialogDataList[(int)type]);
                break;

            default:
                break;
        }
    }

    /** ダイアログボタン押下処理
     */
    private void DialogDelegate(DialogBoxBase instance, string key, int idx)
    {
    }

    #endregion     // Base Process
    #region Login Stemp Process

    /** スタンプシートの表示更新
    */
    protected void stampDispProc()
    {
        // Advances the sheet's animation by the frame time, and does nothing when no sheet exists.
        if (null != stampSheet) {
            stampSheet.UpdateSheet(Time.deltaTime);
        }
    }

    /** スタンプシート生成
    */
    protected void createStamp(StampSheet.CellInfo[] ci)
    {
        // Any previous sheet is destroyed first, so at most one sheet exists; a failed creation
        // sends the scene to Exit.
        destroyStamp();

        stampSheet = createStampSheet(ci);
        if (null != stampSheet) {
            stampSheet.ShowMessage(false);
            phase = Phase.DispStamp_e;
        } else {
            phase = Phase.Exit_e;
        }
    }

    /** スタンプシート破棄
    */
    protected void destroyStamp()
    {
        // Clearing the reference after Destroy keeps a repeated call from DestroyScene or
        // createStamp from acting on a destroyed object.
        if (null != stampSheet) {
            Destroy(stampSheet.gameObject);
            stampSheet = null;
        }
    }

    #endregion     // Login Stemp Process
}
