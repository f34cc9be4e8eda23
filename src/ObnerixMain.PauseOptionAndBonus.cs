/*
 * Drives two in-battle overlays: the pause options dialog and the technique bonus breakdown. The
 * dialog is built hidden once and opened by TouchPauseMenuOptionButton only while the engine is
 * falling or locked. Each button press goes through pauseMenuOptionDelegate, which moves the
 * highlight within an on/off pair, writes the choice into SystemData.Option and applies any
 * immediate side effect. The return button plays the close tween and, when the touch mode changed,
 * rebuilds input and falling state through ChangeTouchMode. The bonus side reads the shared
 * bonusCount array and TECH_RATE constants and sums them into a percentage that
 * GetBonusAttackGrade maps to one of five grades. ShowPuzzleTechniqueBonus lays out one sliding
 * row per bonus present plus a total line, and the grade label it spawns stays until
 * UpdateBonusLabel counts its view time down and releases it.
 */
using System;
using UnityEngine;
using DRASANEX.ObnerixCore;
using DRASANEX.ObnerixQuest;
using EA.Framework;
using DRASANEX.Messaging;

public partial class ObnerixMain : ObnerixBase, DRASANEX.Messaging.IHandler
{
    // PauseMenuOption
    //-------------------------------------
    // メニュー生成処理
    private void CreatePauseMenuOption()
    {
        // Instantiated once. The TweenController added below drives the open animation (index 0),
        // started by TouchPauseMenuOptionButton, and the close animation (index 2), started by the
        // return button.
        pauseMenuOption = CreateEffect("Prefabs/UI/Dialoges/", "DialogGameOption", Vector3.zero, true, false);
        pauseMenuOption.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        pauseMenuOptionTwnCtrl = pauseMenuOption.AddComponent<TweenController>();

        // The current saved settings decide which button of each pair starts with its frame
        // highlighted.
        SystemData.OptionInfo data = SystemData.Option;

		//閉じるボタン
		UIMessageManager.BindButtonMessage<ImageButton>(null, pauseMenuOption, this.pauseMenuOptionDelegate,
		null, "PauseMenuOption", "button_return");

        // Reset first, so a missing label object leaves the cached colors at white rather than at
        // values from an earlier dialog.
        bgmStringUILabel = null;
        bgmStringUILabel_color = Color.white;
        bgmStringUILabel_effectColor = Color.white;

        // Path lookup by the instance name. GameObject.Find only returns active objects, so this
        // lookup and the frame lookups below must run before the dialog is deactivated at the end
        // of this method.
        GameObject bgmStringUILabel_gameObject = GameObject.Find(pauseMenuOption.name + "/Window/string_bgm");
        if (null != bgmStringUILabel_gameObject)
        {
            bgmStringUILabel = bgmStringUILabel_gameObject.GetComponent<UILabel>();
            if(null != bgmStringUILabel)
            {
                bgmStringUILabel_color = bgmStringUILabel.color;
                bgmStringUILabel_effectColor = bgmStringUILabel.effectColor;
            }
        }

        // Only the currently selected button of each pair gets its frame turned on; the other
        // keeps whatever the prefab shows. The control-mode pair reads the isOneTouch field
        // instead of the saved option.
        PauseMenuOptionButtonFrameSetVisible(data.enableBGM ? "button_on_bgm" : "button_off_bgm", true);	// BGM
        PauseMenuOptionButtonFrameSetVisible(data.enableSe ? "button_on_se" : "button_off_se", true);			// SE
        PauseMenuOptionButtonFrameSetVisible(isOneTouch ? "button_one touch" : "button_swipe", true);	// 操作
        PauseMenuOptionButtonFrameSetVisible(data.battleSpeed ? "button_BS_fast" : "button_BS_normal", true);	// バトルスピード
        PauseMenuOptionButtonFrameSetVisible(data.battleCamera ? "button_BC_simple" : "button_BC_normal", true);	// バトルカメラ
        PauseMenuOptionButtonFrameSetVisible(data.screenCycle ? "button_SC_full" : "button_SC_right", true);	// スクリーン表示
        PauseMenuOptionButtonFrameSetVisible(data.cycleDirection ? "button_CD_reverse" : "button_CD_normal", true);	// サイクルの回転方向
        PauseMenuOptionButtonFrameSetVisible(data.flickStackRelease ? "button_SR_flick" : "button_SR_touch", true);			// 技能タップリリース

        // Stays hidden until the pause button opens it.
        VersionUtility.SetActive(pauseMenuOption, false);
    }

    private void TouchPauseMenuOptionButton()
    {
        // Ignored when already paused or during the tutorial, so a second tap cannot run the pause
        // sequence again.
        if(isPause || IsTutorial())
        {
            return;
        }

        // Pausing is only allowed while a piece is falling or locking; in any other engine state
        // the tap does nothing.
        if( mEngine.GetState() != ObnerixCore.State.stateFalling && mEngine.GetState() != ObnerixCore.State.stateLock)
        {
            return;
        }

        // 手動入力系を全て殺す
        dropEnable = false;

        // ここは味方も敵も関係なく共通の動作をする。
        isPause = true;

        // Clears the countdown and hides the timer while the dialog is up. The return button later
        // sets isPauseCount so the countdown can run again.
        battleProgress.CountDown = 0;
        battleProgress.Black = true;
        battleTimer.SetVisible(false);
        battleTimer.Pause(false);

        SoundManager.PlaySE(SoundManager.SEID.dialog_e);

        // 敵の攻撃が戻して溜まっているパターンの時は止めない。
        if (isAttackPause == false)
        {
            mEngine.HandleGameAction((uint)GAEI.BATL_ObnerixCore_SetPause, 0);
        }

        // スキル関係の処理
        ClearStockReleasableIcon();

        // ここより 味方(自分) 敵分かれる
        sendBattleScene(PuzzleSendType.Pause_e, 1, 0);
        // The dialog is activated before its open tween starts and before its message root is
        // enabled, so the animation and button input both act on a live object.
        VersionUtility.SetActive(pauseMenuOption, true);
        this.pauseMenuOptionTwnCtrl.StartTween(0);
        UIMessageRoot root = pauseMenuOption.GetComponent<UIMessageRoot> ();
        // Enabled last, so the dialog's buttons only take input once it is shown.
        root.IsEnabled = true;
    }

    /// <summary>
    /// Turns the highlight of one option button on or off by toggling both the sliced sprite and
    /// the color tween on its "frame" child. A missing dialog, button, child or component makes
    /// that part a no-op. The lookup is global by name, so button names must be unique among active
    /// objects.
    /// </summary>
    private void PauseMenuOptionButtonFrameSetVisible(string buttonName, bool flg)
    {
        if (pauseMenuOption != null)
        {
            GameObject button = GameObject.Find(buttonName);
            if (button != null)
            {
                Transform parts = button.transform.FindChild("frame");
                if (parts != null)
                {
                    UISlicedSprite sprite = parts.gameObject.GetComponent<UISlicedSprite>();
                    if (sprite != null)
                    {
                        sprite.enabled = flg;
                    }

                    TweenColor t_color = parts.gameObject.GetComponent<TweenColor>();

                    if(t_color != null)
                    {
                        t_color.enabled= flg;
                    }
                }
            }
        }
    }
    // 押された時のアイテム表示設定処理(TrueNameがON時)
    private bool pauseMenuOptionDelegate_Item(string trueName, string falseName, OptionSetDelegate callback, string name)
    {
        // True when the pressed button is the first ("true") side of the pair. For example,
        // pressing button_off_se with trueName button_on_se gives false, so the off frame lights
        // and the on frame goes dark.
        bool UpName_flg = (trueName == name);
        PauseMenuOptionButtonFrameSetVisible(trueName, UpName_flg);
        PauseMenuOptionButtonFrameSetVisible(falseName, !UpName_flg);

        // Reads the saved settings, lets the callback change the one field for this pair, then
        // stores them back so the choice is kept.
        SystemData.OptionInfo data = SystemData.Option;

        callback(UpName_flg, data);

        SystemData.Option = data;

        // SE再生
        SoundManager.PlaySE(SoundManager.SEID.ok_e);

        // Returned so callers can apply extra effects that depend on the new value, as the BGM
        // case does.
        return UpName_flg;
    }

    // 押された時のアイテム表示設定処理
    private bool pauseMenuOptionDelegate(UIMessage instance, System.Object obj)
    {
        // Dispatches on the name of the pressed button's game object. Names not listed fall
        // through with no change apart from re-enabling the root.
        GameObject obj2 = instance.gameObject;

        switch (obj2.name)
        {
            case "button_on_bgm":
            case "button_off_bgm":
                {
                    // Turning BGM on forces playback through forceEnabledBGM, while turning it off
                    // only clears the enabled flag.
                    if (pauseMenuOptionDelegate_Item("button_on_bgm", "button_off_bgm",
                        delegate(bool val, SystemData.OptionInfo opt) { opt.enableBGM = val; },
                        obj2.name))
                    {
                        SoundManager.forceEnabledBGM();
                    }
                    else
                    {
                        SoundManager.enabledBGM = false;
                    }
                }
                break;
            case "button_on_se":
            case "button_off_se":
                {
                    // SE also sets SoundManager.enabledSe inside the callback, so the change takes
                    // effect before the dialog closes.
                    pauseMenuOptionDelegate_Item("button_on_se", "button_off_se",
                        delegate(bool val, SystemData.OptionInfo opt) { SoundManager.enabledSe = val; opt.enableSe = val; },
                        obj2.name
                        );
                }
                break;
            case "button_one touch":
            case "button_swipe":
                {
                    // Only the pending mode mTempTouchMode, the isOneTouch flag and the saved
                    // option change here. The engine keeps its old touch mode until the return
                    // button applies it.
                    pauseMenuOptionDelegate_Item("button_one touch", "button_swipe", delegate(bool val, SystemData.OptionInfo opt)
                    {
                        isOneTouch = val;
                        SystemMenuOptionSetting.TouchMode touchMode = val ? SystemMenuOptionSetting.TouchMode.OneTouch : SystemMenuOptionSetting.TouchMode.Swipe;
                        mTempTouchMode = touchMode;
                        opt.modeTouch = (int)mTempTouchMode;
                    }, obj2.name);
                }
                break;
            case "button_BS_fast":
            case "button_BS_normal":
                {
                    // Battle speed, camera and screen layout only update the saved option here;
                    // nothing else is applied at once by this code.
                    pauseMenuOptionDelegate_Item("button_BS_fast", "button_BS_normal",
                        delegate(bool val, SystemData.OptionInfo opt) { opt.battleSpeed = val; },
                        obj2.name
                        );
                }
                break;
            case "button_BC_simple":
            case "button_BC_normal":
                {
                    pauseMenuOptionDelegate_Item("button_BC_simple", "button_BC_normal",
                        delegate(bool val, SystemData.OptionInfo opt) { opt.battleCamera = val; },
                        obj2.name
                        );
                }
                break;
            case "button_SC_full":
            case "button_SC_right":
                {
                    pauseMenuOptionDelegate_Item("button_SC_full", "button_SC_right",
                        delegate(bool val, SystemData.OptionInfo opt) { opt.screenCycle = val; },
                        obj2.name
                        );
                }
                break;
            case "button_CD_reverse":
            case "button_CD_normal":
                {
                    // The cycle sprites are redrawn right after the direction changes.
                    pauseMenuOptionDelegate_Item("button_CD_reverse", "button_CD_normal",
                        delegate(bool val, SystemData.OptionInfo opt) { opt.cycleDirection = val; UpdateCycleSprites(); },
                        obj2.name
                        );
                }
                break;
            case "button_SR_flick":
            case "button_SR_touch":
                {
                    // The releasable icon display is refreshed right after the release style
                    // changes.
                    pauseMenuOptionDelegate_Item("button_SR_flick", "button_SR_touch",
                        delegate(bool val, SystemData.OptionInfo opt) { opt.flickStackRelease = val; StockReleasableIconDisp(); },
                        obj2.name
                        );
                }
                break;
            case "button_return":
                {
                    //もしクローズの演出中に押されたら、選択肢を終了させない。
                    if (pauseMenuOptionTwnCtrl.CheckStartedTween(2))
                    {
                        break;
                    }

                    // The dialog is deactivated by PauseMenuOptionClose only when this close tween
                    // finishes, not here.
                    pauseMenuOptionTwnCtrl.StartTween(2, new UITweener.OnFinished(PauseMenuOptionClose));

                    // OffボタンSE再生
                    SoundManager.PlaySE(SoundManager.SEID.cancel_e);

                    // 操作をワンタッチに切り替えて戻ってきたときには
                    // 操作設定の保存をする
                    if(mTempTouchMode == SystemMenuOptionSetting.TouchMode.OneTouch && mEngine.TouchMode == SystemMenuOptionSetting.TouchMode.OneTouch)
                    {
                        // Both the pending mode and the engine's current mode must be OneTouch, so
                        // this runs when one-touch was already active and kept, not when it is
                        // newly chosen. If the falling state is the one-input kind, it then
                        // rebuilds its variables.
                        ObnerixCoreMessaging.GetServer().MessageSend((int)GAEI.QUEST_ObnerixCore_StoreMinoMove, null);
                        OneInputControlFallingState state = mEngine.FallingState as OneInputControlFallingState;
                        if(state != null)
                        {
                            state.RegenerateStateVariables();
                        }
                    }

                    // The touch controller and soft drop are reset on every close, whether or not
                    // the mode changed.
                    mQuestObnerixInput.TouchControllerReset();

                    // ソフトドロップ状態をリセットしておく
                    mEngine.ResetSoftDropState();

                    // Only a real change rebuilds input: the mode is saved, the stack bottom color
                    // is updated and ChangeTouchMode swaps the falling state. Picking the same
                    // mode again skips all of this.
                    if (mEngine.TouchMode != mTempTouchMode)
                    {
                        SystemData.Option.modeTouch = (int)mTempTouchMode;

                        //ストック位置のブロックの変更
                        ((QuestMatrix)mEngine.Matrix).UpdateStackBottomColor();

                        ChangeTouchMode(mTempTouchMode);
                    }

                    //チュートリアルの最中に、スワイプで終了したかを検知する。
                    SystemData.TutorialInfo tutorialInfo = SystemData.Tutorial;
                    // If the tutorial's swipe flag is still 0 and swipe control is active, the
                    // tutorial dialog opens instead of resuming. Otherwise the pause countdown
                    // starts.
                    if ( (  0 == tutorialInfo.swipe ) && ( false == isOneTouch ))
                    {
                        sceneDialogBox("tutorialSwipe", this.tutorialSwipeDelegate, null);
                    }
                    else
                    {
                        isPauseCount = true;
                        battleProgress.CountDown = 0;
                    }
                }
                break;
        }

        // Reached for every button, including an ignored second return press, so the dialog keeps
        // taking input; the method returns true in all cases.
        instance.Root.IsEnabled = true;
        return true;
    }

    private void ChangeTouchMode(SystemMenuOptionSetting.TouchMode touchMode)
    {
        // This local shadows the isOneTouch field, so the field is not changed here; the options
        // callback sets it.
        bool isOneTouch = touchMode == SystemMenuOptionSetting.TouchMode.OneTouch;
        // Stays true when there is no hold view.
        bool isHoldAvailable = true;

        //チュートリアルの最中は操作の切り替えが演出の途中で行われることがあるため
        //ストックホールドのフラグが存在しているかを見て使われているかどうかを判断
        if(this.holdView != null)
        {
            isHoldAvailable = this.holdView.IsHoldEnable();
        }

        //切り替わりの処理など
        mQuestObnerixInput.ChangeTouchMode(isOneTouch, this, isHoldAvailable);
        // Passed to the new falling state. It is true unless a debug build's Configure sets
        // isStopFallingMino, in which case it becomes false.
        bool isStopFallingMino = true;

        if (Debug.isDebugBuild)
        {
            Configure config = AccessInstance<Configure>.access();
            if (null != config && config.isStopFallingMino)
            {
                isStopFallingMino = false;
            }
        }

        if (isOneTouch)
        {
            // A new falling state object replaces the old one on every switch.
            this.mEngine.FallingState = new OneInputControlFallingState(this.mEngine, isStopFallingMino);
        }
        else
        {
            // Swipe mode sends SetMinoMoving before installing the generic falling state.
            ObnerixCoreMessaging.GetServer().MessageSend((int)GAEI.QUEST_ObnerixCore_SetMinoMoving, null);
            this.mEngine.FallingState = new GenericFallingState(this.mEngine, isStopFallingMino);
        }

        // Forced soft drop is the opposite of one-touch: true for swipe and false for one-touch.
        ObnerixCoreMessaging.GetServer().MessageSend((int)GAEI.QUEST_ObnerixCore_setForcedSoftDrop, new MessageParam<bool>(!isOneTouch));

        // The matrix view is switched first, then the engine, which receives the current tetrimino
        // info along with the mode.
        this.matrixView.ChangeTouchMode(touchMode);
        this.mEngine.ChangeTouchMode(touchMode, mEngine.GetTetriminoManager().GetTetriminoInfo());
    }

    /// <summary>
    /// オプションメニュークローズ時
    /// </summary>
    private void PauseMenuOptionClose(UITweener tween)
    {
        // Runs as the close tween's finish callback. The null check covers a dialog that was never
        // created.
        if (pauseMenuOption != null)
        {
            VersionUtility.SetActive(pauseMenuOption, false);
        }
    }
    //-------------------------------------
    // PauseMenuOption


    // 絵文字ボタンクラスを生成
    protected void CreateEmoticonButton()
    {
        // Created under the NGUI top root, then given an EmoticonButton component; Init is called
        // only after AddComponent has attached it.
        GameObject obj = SceneBase._guiMng.InstantiateUI("emoticon/SpeechButton", Singleton<GUIManager>.GetInstance().NGUITop.transform);
        // EmoticonButtonクラスを追加
        emoticonButton = obj.AddComponent<EmoticonButton>();
    
        // EmoticonButtonクラスの初期化
        emoticonButton.Init();
    }

    // 絵文字表示要求 対戦用
    public virtual void SendEmoticonRequest(int actionID, int posX, int posY)
    {
    }

    // 絵文字表示要求キャンセル 対戦用
    public virtual void SendEmoticonCancel()
    {
    }

    // PuzzleTechniqueBonus
    //-------------------------------------
    // メニュー生成処理
    private void CreatePuzzleTechniqueBonus()
    {
        // Loaded once. Its fourteen child rows are cached into fields, so later displays can
        // toggle them without searching again.
        GameObject bonusObj = CreateEffect("Prefabs/UI/", "PuzzleTechniqueBonus", Vector3.zero, true, false);
        bonusObj.transform.localPosition = new Vector3(0.0f, 0.0f, -100.0f);

        if (bonusObj != null)
        {
            Transform parent = bonusObj.transform;
            // Each FindChild path must exist in the prefab. Child names map to fields one to one,
            // for example BonusB2B to bonusBackToBack.
            bonusObneRix = parent.FindChild("BonusObneRix").gameObject;
            bonusT_Spin = parent.FindChild("BonusTSpin").gameObject;
            bonusT_SpinSingle = parent.FindChild("BonusTSpinSingle").gameObject;
            bonusT_SpinDouble = parent.FindChild("BonusTSpinDouble").gameObject;
            bonusT_SpinTriple = parent.FindChild("BonusTSpinTriple").gameObject;
            bonusMiniT_Spin = parent.FindChild("BonusMiniTSpin").gameObject;
            bonusMiniT_SpinSingle = parent.FindChild("BonusMiniTSpinSingle").gameObject;
            bonusMiniT_SpinDouble = parent.FindChild("BonusMiniTSpinDouble").gameObject;
            bonusAllClear = parent.FindChild("BonusAllClear").gameObject;
            bonusBackToBack = parent.FindChild("BonusB2B").gameObject;
            bonusQuickDrop = parent.FindChild("BonusQuickDrop").gameObject;
            bonusTotal = parent.FindChild("BonusTotal").gameObject;
            bonusSkill = parent.FindChild("BonusSkill").gameObject;
            bonusRelease = parent.FindChild("BonusRelease").gameObject;

            // Tween 2 on this controller is the hide animation that HidePuzzleTechniqueBonus
            // starts.
            bonusTwnCtrl = bonusObj.AddComponent<TweenController>();
            // The panel starts with every row hidden.
            SetPuzzleTechniqueBonusVisible(false);
        }
    }

    private void SetPuzzleTechniqueBonusVisible(bool flg)
    {
        // Toggles all fourteen cached rows together. ShowPuzzleTechniqueBonus hides them all first
        // and then enables only the rows it fills.
        VersionUtility.SetActive(bonusObneRix, flg);
        VersionUtility.SetActive(bonusT_Spin, flg);
        VersionUtility.SetActive(bonusT_SpinSingle, flg);
        VersionUtility.SetActive(bonusT_SpinDouble, flg);
        VersionUtility.SetActive(bonusT_SpinTriple, flg);
        VersionUtility.SetActive(bonusMiniT_Spin, flg);
        VersionUtility.SetActive(bonusMiniT_SpinSingle, flg);
        VersionUtility.SetActive(bonusMiniT_SpinDouble, flg);
        VersionUtility.SetActive(bonusAllClear, flg);
        VersionUtility.SetActive(bonusBackToBack, flg);
        VersionUtility.SetActive(bonusQuickDrop, flg);
        VersionUtility.SetActive(bonusTotal, flg);
        VersionUtility.SetActive(bonusSkill, flg);
        VersionUtility.SetActive(bonusRelease, flg);
    }

    private int GetQuickDropBonusPercent()
    {
        // Turns the quick-drop multiplier into the percent above 100, rounded down. A rate of
        // 1.234 gives 123.4 - 100 = 23.4, which floors to 23. A rate of 1.0 gives 0, and a rate
        // below 1 gives a negative value.
        return Mathf.FloorToInt((GetQuickDropRate(GetQuickDropCount()) * 100.0f) - 100.0f);
    }

    // オートリリース
    protected void SetAutoRelease(int autoRelease)
    {
        // Any positive value counts as auto-release; 0 or a negative value does not.
        isAutoRelease = ConvertAutoRelease(autoRelease);
    }

    // オートリリース
    protected bool ConvertAutoRelease(int autoRelease)
    {
        return (autoRelease > 0);
    }

    // オートリリースの場合はボーナスはなし
    protected int GetReleaseBonus()
    {
        // Uses the stored isAutoRelease flag.
        return GetReleaseBonus(isAutoRelease);
    }

    // オートリリースの場合はボーナスはなし
    protected int GetReleaseBonus(bool isAutoRelease)
    {
        // Manual release adds a flat 5 percent; auto-release adds nothing.
        return (isAutoRelease == true) ? 0 : 5;
    }

    private int GetB2BBonusCount()
    {
        // Adds the six back-to-back counters into one count. Zero entries add nothing, so the
        // result is their plain sum: two T-Spin Double B2B and one ObneRix B2B give 3.
        int result = 0;

        if (bonusCount[(int)BonusCountNum.MiniTSpinSingleB2B_e] != 0)
        {
            result += bonusCount[(int)BonusCountNum.MiniTSpinSingleB2B_e];
        }
        if (bonusCount[(int)BonusCountNum.MiniTSpinDoubleB2B_e] != 0)
        {
            result += bonusCount[(int)BonusCountNum.MiniTSpinDoubleB2B_e];
        }
        if (bonusCount[(int)BonusCountNum.TSpinSingleB2B_e] != 0)
        {
            result += bonusCount[(int)BonusCountNum.TSpinSingleB2B_e];
        }
        if (bonusCount[(int)BonusCountNum.TSpinDoubleB2B_e] != 0)
        {
            result += bonusCount[(int)BonusCountNum.TSpinDoubleB2B_e];
        }
        if (bonusCount[(int)BonusCountNum.TSpinTripleB2B_e] != 0)
        {
            result += bonusCount[(int)BonusCountNum.TSpinTripleB2B_e];
        }
        if (bonusCount[(int)BonusCountNum.ObnerixB2B_e] != 0)
        {
            result += bonusCount[(int)BonusCountNum.ObnerixB2B_e];
        }

        return result;
    }

    private int GetMiniTSpinBonusCount()
    {
        // Each getter reads one slot of the shared bonusCount array, which ResetBonusCount zeroes.
        return bonusCount[(int)BonusCountNum.mini_TSpin_e];
    }

    private int GetMiniTSpinSingleBonusCount()
    {
        return bonusCount[(int)BonusCountNum.mini_TSpin_single_e];
    }

    private int GetMiniTSpinDoubleBonusCount()
    {
        return bonusCount[(int)BonusCountNum.mini_TSpin_double_e];
    }

    private int GetTSpinBonusCount()
    {
        return bonusCount[(int)BonusCountNum.TSpin_e];
    }

    private int GetTSpinSingleBonusCount()
    {
        return bonusCount[(int)BonusCountNum.TSpin_single_e];
    }

    private int GetTSpinDoubleBonusCount()
    {
        return bonusCount[(int)BonusCountNum.TSpin_double_e];
    }

    private int GetTSpinTripleBonusCount()
    {
        return bonusCount[(int)BonusCountNum.TSpin_triple_e];
    }

    private int GetAllClearBonusCount()
    {
        return bonusCount[(int)BonusCountNum.Obnerix_all_clear_e];
    }

    private int GetObnerixBonusCount()
    {
        return bonusCount[(int)BonusCountNum.Obnerix_e];
    }

    /// <summary>
    /// Multiplies each technique count by its TECH_RATE constant, then adds the quick-drop and hero
    /// skill percents as they are. For example, with no techniques, a quick-drop percent of 23 and
    /// a hero bonus of 10, the result is 33.
    /// </summary>
    public int GetTotalBonusPercent()
    {
        //割合　B2B = 30%
        int b2bPercent = GetB2BBonusCount() * TECH_RATE_BACK_TO_BACK;
        //割合　t-spin = 20%
        int tSpinPercent = GetTSpinBonusCount() * TECH_RATE_TSPIN;
        //割合　t-spin-single = 30%
        int tSpinSinglePercent = GetTSpinSingleBonusCount() * TECH_RATE_TSPIN_SINGLE;
        //割合　t-spin-double = 40%
        int tSpinDoublePercent = GetTSpinDoubleBonusCount() * TECH_RATE_TSPIN_DOUBLE;
        //割合　t-spin-triple
        int tSpinTriplePercent = GetTSpinTripleBonusCount() * TECH_RATE_TSPIN_TRIPLE;
        //割合　all-clear = 30%
        int allClearPercent = GetAllClearBonusCount() * TECH_RATE_ALL_CLEAR;
        //割合　mini-t-spin = 10%
        int miniTSpinPercent = GetMiniTSpinBonusCount() * TECH_RATE_MINI_TSPIN;
        //割合　mini-t-spin-single = 20%
        int miniTSpinSinglePercent = GetMiniTSpinSingleBonusCount() * TECH_RATE_MINI_TSPIN_SINGLE;
        //割合　mini-t-spin-double = 30%
        int miniTSpinDoublePercent = GetMiniTSpinDoubleBonusCount() * TECH_RATE_MINI_TSPIN_DOUBLE;
        //割合　obnerix = 40%
        int obnerixPercent = GetObnerixBonusCount() * TECH_RATE_OBNERIX;
        //クイックドロップの割合はGetQuickDropRateの戻り値
        int quickDropPercent = this.GetQuickDropBonusPercent();

		// ヒーロー技能割合
		int heroStackSkillPercent = sceneBattleQuest.GetHeroStackSkillBonus();

        //リリースボーナスはオートリリースかどうかで割合が変わるので、ここには足さない。

        //割合を足す
        int totalPercent = b2bPercent + tSpinPercent + tSpinSinglePercent + tSpinDoublePercent + tSpinTriplePercent +
                            allClearPercent + miniTSpinPercent + miniTSpinSinglePercent + miniTSpinDoublePercent + obnerixPercent +
                            quickDropPercent + heroStackSkillPercent;

        return totalPercent;
    }

    private int GetTotalAttackBonusPercent()
    {
        // Adds EFFECT_BASE_VALUE to the summed bonus percent to get the total that the grade is
        // based on.
        return EFFECT_BASE_VALUE + this.GetTotalBonusPercent();
    }

    // ボーナスルールテーブル結果
    public int GetBonusAttackGrade()
    {
        // Maps the total onto five grades, with the thresholds in rising order. Below
        // EFFECT_GRADE_VALUE_1 gives grade 0, each band from one threshold up to the next gives
        // the matching grade, and EFFECT_GRADE_VALUE_4 or above gives grade 4.
        int total = this.GetTotalAttackBonusPercent();

        if (total < EFFECT_GRADE_VALUE_1)
        {
            return PuzzleTechnique.PUZZLE_TECHNIQUE_GRADE_0;
        }
        else if (EFFECT_GRADE_VALUE_1 <= total && total < EFFECT_GRADE_VALUE_2)
        {
            return PuzzleTechnique.PUZZLE_TECHNIQUE_GRADE_1;
        }
        else if (EFFECT_GRADE_VALUE_2 <= total && total < EFFECT_GRADE_VALUE_3)
        {
            return PuzzleTechnique.PUZZLE_TECHNIQUE_GRADE_2;
        }
        else if (EFFECT_GRADE_VALUE_3 <= total && total < EFFECT_GRADE_VALUE_4)
        {
            return PuzzleTechnique.PUZZLE_TECHNIQUE_GRADE_3;
        }
        else
        {
            return PuzzleTechnique.PUZZLE_TECHNIQUE_GRADE_4;
        }
    }

    protected virtual void ShowPuzzleTechniqueBonus()
    {
        // Rows are laid out upward from a base of 110, with 26.5 units between them.
        float posY = 110.0f;
        float step = 26.5f;
        int showNumCount = 0;

		// Holds the quick-drop percent. It stays 0 in the tutorial, so no quick-drop row appears
		// there.
		int HERO_FIX_VALUE		= 0 ;

        //総計
        int t_total = 0;

        // All counts are read once up front; the rows below use these locals.
        int B2B				= this.GetB2BBonusCount();
        int tSpin			= this.GetTSpinBonusCount();
        int tSpinSingle		= this.GetTSpinSingleBonusCount();
        int tSpinDouble		= this.GetTSpinDoubleBonusCount();
        int tSpinTriple		= this.GetTSpinTripleBonusCount();
        int tAllClear		= this.GetAllClearBonusCount();
        int miniTSpin		= this.GetMiniTSpinBonusCount();
        int miniTSpinSingle = this.GetMiniTSpinSingleBonusCount();
        int miniTSpinDouble = this.GetMiniTSpinDoubleBonusCount();
        int obnerix			= this.GetObnerixBonusCount();
		int heroBonus_tmp   = sceneBattleQuest.GetHeroStackSkillBonus();
        // 0 under auto-release, otherwise 5.
        int releaseBonus	= this.GetReleaseBonus();
        int totalRate = 0;

		// Clears every row left from an earlier display before enabling the ones that apply.
		SetPuzzleTechniqueBonusVisible(false);

        if (!this.IsTutorial())
        {
			//QUICK_DROP 値
            HERO_FIX_VALUE = this.GetQuickDropBonusPercent();
        }

        // Collected only to count the entries above zero, and that count fixes where the first row
        // starts.
        int[] allBonus =
        {
            HERO_FIX_VALUE   ,
            
            B2B ,
            tSpin,
            tSpinSingle,
            tSpinDouble,
            tSpinTriple,
            tAllClear,
            miniTSpin,
            miniTSpinSingle,
            miniTSpinDouble,
            obnerix,
            heroBonus_tmp,
            releaseBonus
        };

        int count = 0;
        foreach (int onceBonus in allBonus)
        {
            if(onceBonus > 0)
            {
                count++;
            }
        }
 
        // Moves the start down by one step per counted row plus 20. With 3 rows, posY = 110 -
        // (79.5 + 20) = 10.5, so the rows sit at 10.5, 37 and 63.5. posY then ends at 90, and the
        // total line is placed at 90 + 20 = 110.
        posY -= (step * count + 20.0f);

        // Quick drop is shown for any nonzero value, so a negative percent also gets a row. Its
        // count is passed as 0, so no "x" count appears.
        if (HERO_FIX_VALUE != 0)
        {
            VersionUtility.SetActive(bonusQuickDrop, true);
            this.SetPuzzleTechniqueBonusContent(bonusQuickDrop, "QuickDrop", 0, HERO_FIX_VALUE, posY, showNumCount);
            posY += step;
            showNumCount++;
            t_total += HERO_FIX_VALUE;
        }

        // Each row follows the same pattern: activate it, fill its text and tween using its order
        // index as the delay step, advance posY, and add count times rate to t_total, matching the
        // sum in GetTotalBonusPercent.
        if (B2B > 0)
        {
            VersionUtility.SetActive(bonusBackToBack, true);
            this.SetPuzzleTechniqueBonusContent(bonusBackToBack, "Back To Back", B2B, TECH_RATE_BACK_TO_BACK, posY, showNumCount);
            posY += step;
            showNumCount++;
            t_total += B2B * TECH_RATE_BACK_TO_BACK;
        }

        if (tAllClear > 0)
        {
            VersionUtility.SetActive(bonusAllClear, true);
            // Reads the same all-clear slot that tAllClear already holds.
            this.SetPuzzleTechniqueBonusContent(bonusAllClear, "Perfect Clear", bonusCount[(int)BonusCountNum.Obnerix_all_clear_e], TECH_RATE_ALL_CLEAR, posY, showNumCount);
            posY += step;
            showNumCount++;
            t_total += tAllClear * TECH_RATE_ALL_CLEAR;
        }

        if (miniTSpin > 0)
        {
            VersionUtility.SetActive(bonusMiniT_Spin, true);
            this.SetPuzzleTechniqueBonusContent(bonusMiniT_Spin, "Mini T-Spin", miniTSpin, TECH_RATE_MINI_TSPIN, posY, showNumCount);
            posY += step;
            showNumCount++;
            t_total += miniTSpin * TECH_RATE_MINI_TSPIN;
        }

        if (tSpin > 0)
        {
            VersionUtility.SetActive(bonusT_Spin, true);
            this.SetPuzzleTechniqueBonusContent(bonusT_Spin, "T-Spin", tSpin, TECH_RATE_TSPIN, posY, showNumCount);
            posY += step;
            showNumCount++;
            t_total += tSpin * TECH_RATE_TSPIN;
        }

        if (miniTSpinSingle > 0)
        {
            VersionUtility.SetActive(bonusMiniT_SpinSingle, true);
            this.SetPuzzleTechniqueBonusContent(bonusMiniT_SpinSingle, "Mini T-Spin Single", miniTSpinSingle, TECH_RATE_MINI_TSPIN_SINGLE, posY, showNumCount);
            posY += step;
            showNumCount++;
            t_total += miniTSpinSingle * TECH_RATE_MINI_TSPIN_SINGLE;
        }

        if (miniTSpinDouble > 0)
        {
            VersionUtility.SetActive(bonusMiniT_SpinDouble, true);
            this.SetPuzzleTechniqueBonusContent(bonusMiniT_SpinDouble, "Mini T-Spin Double", miniTSpinDouble, TECH_RATE_MINI_TSPIN_DOUBLE, posY, showNumCount);
            posY += step;
            showNumCount++;
            t_total += miniTSpinDouble * TECH_RATE_MINI_TSPIN_DOUBLE;
        }

        if (tSpinSingle > 0)
        {
            VersionUtility.SetActive(bonusT_SpinSingle, true);
            this.SetPuzzleTechniqueBonusContent(bonusT_SpinSingle, "T-Spin Single", tSpinSingle, TECH_RATE_TSPIN_SINGLE, posY, showNumCount);
            posY += step;
            showNumCount++;
            t_total += tSpinSingle * TECH_RATE_TSPIN_SINGLE;
        }

        if (tSpinDouble > 0)
        {
            VersionUtility.SetActive(bonusT_SpinDouble, true);
            this.SetPuzzleTechniqueBonusContent(bonusT_SpinDouble, "T-Spin Double", tSpinDouble, TECH_RATE_TSPIN_DOUBLE, posY, showNumCount);
            posY += step;
            showNumCount++;
            t_total += tSpinDouble * TECH_RATE_TSPIN_DOUBLE;
        }

        if (tSpinTriple > 0)
        {
            VersionUtility.SetActive(bonusT_SpinTriple, true);
            this.SetPuzzleTechniqueBonusContent(bonusT_SpinTriple, "T-Spin Triple", tSpinTriple, TECH_RATE_TSPIN_TRIPLE, posY, showNumCount);
            posY += step;
            showNumCount++;
            t_total += tSpinTriple * TECH_RATE_TSPIN_TRIPLE;
        }

        if (obnerix > 0)
        {
            VersionUtility.SetActive(bonusObneRix, true);
            this.SetPuzzleTechniqueBonusContent(bonusObneRix, "ObneRix", bonusCount[(int)BonusCountNum.Obnerix_e], TECH_RATE_OBNERIX, posY, showNumCount);
            posY += step;
            showNumCount++;
            t_total += obnerix * TECH_RATE_OBNERIX;
        }

		// The hero skill bonus is already a percent, so it is shown with count 0 and added
		// unchanged.
		if( heroBonus_tmp > 0 )
		{
			VersionUtility.SetActive(bonusSkill, true);
			// ヒーローパズル技能
			this.SetPuzzleTechniqueBonusContent( bonusSkill, "Skill Bonus", 0, heroBonus_tmp, posY, showNumCount ) ;
			posY += step;
			showNumCount++;
			t_total += heroBonus_tmp;
		}

        //オートリリースの場合はボーナスなし
        if (releaseBonus > 0)
        {
            // The release bonus is added to the displayed total here but not to
            // GetTotalBonusPercent.
            VersionUtility.SetActive(bonusRelease, true);
            this.SetPuzzleTechniqueBonusContent(bonusRelease, "Release Bonus", 0, releaseBonus, posY, showNumCount);
            posY += step;
            showNumCount++;
            t_total += releaseBonus;
        }

        // The total line appears only when the sum is nonzero.
        if (t_total != 0)
        {
            VersionUtility.SetActive(bonusTotal, true);
            UILabel label = bonusTotal.GetComponent<UILabel>();
            if (label != null)
            {
                Localization loc = Localization.instance;
                // Shows the sum as a multiplier: t_total 150 gives 150 / 100 + 1 = 2.5, formatted
                // as "2.50".
                string rate = "  x" + ((float)t_total / 100 + 1).ToString(".00") + loc.Get("Rate") + "!!";
                string bonusTotalStr = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.EventLib, "bonusTotal");
                label.text = bonusTotalStr + rate;
                label.alpha = 1;
            }

            // The color tween is reset and disabled so the line starts fully visible, just as each
            // row does.
            TweenColor color = bonusTotal.GetComponent<TweenColor>();
            if(null != color)
            {
                color.Reset();
                color.enabled = false;
            }

            TweenPosition tweenPos = bonusTotal.GetComponent<TweenPosition>();
            if (tweenPos != null)
            {
                // Delayed by one fade step per shown row, so the total slides in after the last
                // row.
                tweenPos.delay = CYCLE_EFFECT_FADE_TIME_SEC * showNumCount;
                tweenPos.enabled = (t_total != 0);
                tweenPos.Reset();
                tweenPos.from = new Vector3(-800, posY + 20, 0);
                tweenPos.to = new Vector3(-170, posY + 20, 0);
                tweenPos.method = UITweener.Method.EaseOut;
                tweenPos.duration = TOP_OUT_DAMAGE_SECOND;
                // When this tween ends, NGUI calls HidePuzzleTechniqueBonus on this object by
                // name, which starts the panel's hide tween; renaming that method breaks the link.
                tweenPos.eventReceiver = gameObject;
                tweenPos.callWhenFinished = "HidePuzzleTechniqueBonus";
                tweenPos.Play(true);
            }
        }

        // テクニックボーナス	総計ボーナス
        totalRate = t_total + EFFECT_BASE_VALUE;

        // totalRate includes the release bonus, while the grade from GetBonusAttackGrade does not,
        // so the label's grade and percent come from different sums. Neither is shown during the
        // tutorial.
        if (!this.IsTutorial())
        {
            // エフェクト値の表示
            this.ShowBonusLabel(this.GetBonusAttackGrade(), totalRate, StackIconPos);
        }
    }

    private void ResetBonusCount()
    {
        // Zeroes every counter, so the next display starts from none.
        for (int i = 0; i < bonusCount.Length; ++i)
        {
            bonusCount[i] = 0;
        }
    }

    /// <summary>
    /// Fills one row with the name, then "  xN" when num is nonzero, then the percent as a
    /// fraction. Num 2 with percent 30 gives "name  x2  : +0.6" plus the Rate text. Num 0 with
    /// percent 23 gives "name  : +0.23" plus Rate. A zero percent leaves only the name and count.
    /// </summary>
    private void SetPuzzleTechniqueBonusContent(GameObject obj, string name, int num, int percent, float posY, int order)
    {
        if (obj == null)
            return;
        UILabel label = obj.GetComponent<UILabel>();
        if (label != null)
        {
            string time = string.Empty;
            if (num != 0)
            {
                time = "  x" + num.ToString();
            }

            string ratio = string.Empty;
            if (percent != 0)
            {
                int value = percent;
                if (num != 0)
                {
                    value *= num;
                }
                Localization loc = Localization.instance;
                ratio = "  : +" + ((float)value / 100).ToString() + loc.Get("Rate");
            }

            label.text = name + time + ratio;
            label.alpha = 1;
        }

        TweenColor color = obj.GetComponent<TweenColor>();
        if(null != color)
        {
            color.Reset();
            color.enabled = false;
        }

        TweenPosition tweenPos = obj.GetComponent<TweenPosition>();
        if (tweenPos != null)
        {
            // Each row waits order fade steps before sliding from x -800 to -170 at its own y, so
            // the rows enter one after another.
            float fade_wait_time = CYCLE_EFFECT_FADE_TIME_SEC * order;

            tweenPos.delay = fade_wait_time;
            tweenPos.enabled = true;
            tweenPos.Reset();
            tweenPos.from = new Vector3(-800, posY, 0);
            tweenPos.to = new Vector3(-170, posY, 0);
            tweenPos.method = UITweener.Method.EaseOut;
            tweenPos.duration = TOP_OUT_DAMAGE_SECOND;
            tweenPos.Play(true);
        }
    }

    /// <summary>
    /// Prints the percent as a whole number with "%": percent 25 gives "name  : +25%". Unlike the
    /// other overload, it takes no count and leaves the color tween alone.
    /// </summary>
    private void SetPuzzleTechniqueBonusContent(GameObject obj, string name, int percent, float posY, int order)
    {
        if (obj == null)
            return;

        UILabel label = obj.GetComponent<UILabel>();
        if (label != null)
        {
            string value = string.Empty;
            if (percent != 0)
            {
                int percent_val = percent;
                value = "  : +" + percent_val.ToString() + "%";
            }

            label.text = name + value;
            label.alpha = 1;
        }

        TweenPosition tweenPos = obj.GetComponent<TweenPosition>();
        if (tweenPos != null)
        {
            tweenPos.enabled = true;
            tweenPos.Reset();
            tweenPos.from = new Vector3(-800, posY, 0);
            tweenPos.to = new Vector3(-170, posY, 0);

            tweenPos.delay = CYCLE_EFFECT_FADE_TIME_SEC * order;
            tweenPos.method = UITweener.Method.EaseOut;
            tweenPos.duration = TOP_OUT_DAMAGE_SECOND;
            tweenPos.Play(true);
        }
    }

    // ストックエフェクト倍率数表
    protected virtual void ShowBonusLabel(int grade, int attackPer, Vector3 pos)
    {
        // エフェクト生成
        stackBonusLabel = CreateEffect("Prefabs/UI/", "Battle/BonusPercentLabel", Vector3.zero, true, false);
        // A new label object is created on each call and kept in stackBonusLabel until
        // UpdateBonusLabel releases it.
        VersionUtility.SetActive(stackBonusLabel, true);

        // ラベル一覧を非表示にする
        {
            // Hides label_0 through label_4 so that only the grade's label shows; each of these
            // children must exist in the prefab.
            for (int i = PuzzleTechnique.PUZZLE_TECHNIQUE_GRADE_0; i <= PuzzleTechnique.PUZZLE_TECHNIQUE_GRADE_4; i++)
            {
                Transform t = stackBonusLabel.transform.Find("label_" + i);
                GameObject chld = t.gameObject;
                VersionUtility.SetActive(chld, false);
            }
        }

        // 必要なラベルを表示する
        {
            // grade must lie in the GRADE_0 to GRADE_4 range for its label to be found.
            Transform t = stackBonusLabel.transform.Find("label_" + grade);
            GameObject chld = t.gameObject;
            VersionUtility.SetActive(chld, true);
            chld.transform.localPosition = pos;

            UILabel uiLabel = chld.GetComponent<UILabel>();
            // Shows the attack percent, so 133 becomes "133%".
            uiLabel.text = string.Empty + attackPer + "%";

            TweenScale tween = chld.GetComponent<TweenScale>();
            // Keeps the label up for the scale animation plus BONUS_LABEL_VIEW_TIME;
            // UpdateBonusLabel counts this down.
            this.stackBonusLabelViewTime = tween.duration + BONUS_LABEL_VIEW_TIME;

            tween.Play(true);
        }
    }

    private void UpdateBonusLabel(float time)
    {
        // Counts down by the elapsed time while a label is shown. When the time reaches zero or
        // below, it is clamped to 0 and the label is released once, since the guard then fails. A
        // view time of 1.0 with steps of 0.4 releases on the third call.
        if (this.stackBonusLabelViewTime > 0.0f)
        {
            this.stackBonusLabelViewTime -= time;
            if (this.stackBonusLabelViewTime <= 0.0f)
            {
                this.stackBonusLabelViewTime = 0.0f;
                if (null != stackBonusLabel)
                {
                    SceneBase._resMng.ReleaseObject(stackBonusLabel);
                }
            }
        }
    }

    private void HidePuzzleTechniqueBonus()
    {
        // Starts the panel's hide tween; it is called by name from the total line's position
        // tween.
        if (bonusTwnCtrl != null)
        {
            bonusTwnCtrl.StartTween(2);
        }
    }
    //-------------------------------------
    // PuzzleTechniqueBonus

    public void HideAllPopUp()
    {
        // Hides the quest scene's popup, money popup and enemy balloon together.
        this.sceneBattleQuest.HidePopUp();
        this.sceneBattleQuest.HideMoneyPopUp();
        this.sceneBattleQuest.HideEnemyBalloon();
    }

    public void InitBattleTutorial()
    {
        // Puts the tutorial back to its first phase and hides the battle timer, in the same way
        // the pause does.
        this.tutorialPhase = TutorialPhase.Phase00_e;
        this.battleTimer.SetVisible(false);
        this.battleTimer.Pause(false);
    }
}
