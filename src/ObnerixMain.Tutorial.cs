/*
 * Runs the scripted in-battle tutorial of ObnerixMain as a phase machine, and also handles the
 * pause and retire dialogs, message-handler registration and periodic pruning of the field-object
 * cache. StartTutorial enters a phase. SetScenario plays that phase's localized scenario and then
 * runs tutorialScenarioDelegate, which builds or shows the select areas and arrow. SelectAreaTouch
 * replays the player's tap at the arrow point and moves the arrows to the next arrowPosition row.
 * FixTutorialMino and WaitTutorial advance tutorialPhase and arm a timer that UpdateTutorial
 * counts down before it plays the next scenario or shows the arrows again. The state they share is
 * tutorialPhase, tutorialWait/tutorialTime, the arrowPosition table and the screen-fit values from
 * CalcScreenSizeOffset.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DRASANEX.ObnerixCore;
using DRASANEX.ObnerixQuest;
using DRASANEX.DesignerConstants;
using DRASANEX.Messaging;

public partial class ObnerixMain : ObnerixBase, IHandler
{
    // tutorial用
    public void StartTutorial()
    {
        // Phase00 is the fresh start: it moves to Phase01 and creates the cover area. It also
        // computes the screen offsets that TouchTutorial needs before its first simulated tap. Any
        // phase other than 00 or 05 ends the tutorial at once.
        if( tutorialPhase == TutorialPhase.Phase00_e )
        {
            StartBattleTutorial();

            CreateCoverArea();
            ObnerixCoreMessaging.GetServer().MessageSend(1105, new MessageParam<bool>(true));
            CalcScreenSizeOffset();
        }
        else if( tutorialPhase == TutorialPhase.Phase05_e )
        {
            // This relies on the select areas and arrow already existing, because SetArrowPosition
            // writes to them without null checks. In this file they are created only by the
            // Phase01 scenario callback.
            SetArrowPosition((int)tutorialPhase, false);
            SetScenario();
        }
        else
        {
            tutorialPhase = TutorialPhase.End_e;
        }
    }

    public void EndTutorial()
    {
        tutorialPhase = TutorialPhase.End_e;
    }

    private void StartBattleTutorial()
    {
        tutorialPhase = TutorialPhase.Phase01_e;
        // Turns off the one-touch time limit, then replaces the piece queue with the scripted
        // sequence so every tutorial run deals the same pieces in battleTutorialMino order.
        DesignerConstantsManager.Get().SetOneTouchTimeLimitEnabled(false);
        mEngine.Queue.Reset();
        for( int ii = 0; ii < battleTutorialMino.Length; ++ii )
        {
            mEngine.Queue.ForceEnqueue(new sTetriminoInfo(battleTutorialMino[ii]));
        }
        SetScenario();
    }

    // tutorial用update
    private void UpdateTutorial()
    {
        // Each call handles at most one branch, chosen by phase. A pending wait is counted down
        // only in phases not handled by the earlier branches.
        if( IsTutorial() )
        {
            if (tutorialPhase == TutorialPhase.End_e)
            {
                // End only becomes Exit once the scene fade has finished, so the exit never starts
                // during a fade.
                if (sceneIsFadeEnd())
                {
                    tutorialPhase = TutorialPhase.Exit_e;
                }
            }
            else if( tutorialPhase == TutorialPhase.Phase01_e || tutorialPhase == TutorialPhase.Phase05_e )
            {
                // While a Phase01 or Phase05 scenario is playing, the battle background flag is
                // forced back on. tutorialScenarioDelegate clears it again when the scenario
                // finishes.
                if( sceneBattleQuest.IsScenario() )
                {
                    if( !battleProgress.Background )
                    {
                        battleProgress.Background = true;
                    }
                }
            }
            else if(tutorialPhase == TutorialPhase.Phase11_e)
            {
                bool isFinish = false;
                if(battleProgress != null){
                    isFinish = battleProgress.Black;
                }
                // In Phase11 input goes to mQuestObnerixInput instead of the scripted steps. The
                // finish flag stays false if battleProgress is null.
                mQuestObnerixInput.Update(dropEnable, isPause, isFinish);
            }
            else if( tutorialWait )
            {
                // The countdown subtracts frame time until it is no longer positive. The follow-up
                // action therefore fires on the first call after it reaches zero, e.g. a wait of
                // 0.5 at 0.2 per frame fires on the fourth call.
                if( tutorialTime > 0.0f )
                {
                    tutorialTime -= Time.deltaTime;
                }
                else
                {
                    // The phase was already set by WaitTutorial. Here the expired wait either
                    // plays that phase's scenario or just shows the arrows that SelectAreaTouch
                    // hid with SetArrowPosition(..., false).
                    switch( tutorialPhase )
                    {
                        case TutorialPhase.Phase02_e:
                        case TutorialPhase.Phase04_e:
                        case TutorialPhase.Phase05_e:
                        case TutorialPhase.Phase06_e:
                        case TutorialPhase.Phase09_e:
                        case TutorialPhase.Phase10_e:
                            SetScenario();
                            break;
                        case TutorialPhase.Phase03_e:
                        case TutorialPhase.Phase07_e:
                        case TutorialPhase.Phase08_e:
                            SetArrowVisible(true);
                            break;
                    }
                    // The flag is cleared even for phases outside both case groups, so an
                    // unexpected phase just drops the wait instead of counting it forever.
                    tutorialWait = false;
                }
            }
        }
    }

    private void FixTutorialMino()
    {
        // Advancing with tutorialPhase + 1 assumes that the next tutorial step is the enum member
        // one value higher. For example, Phase03 becomes Phase04 after TUTORIAL_WAIT_DROP, and
        // when the wait ends UpdateTutorial plays the Phase04 scenario.
        switch(tutorialPhase)
        {
            case TutorialPhase.Phase01_e: // ドロップ-> 回転
            case TutorialPhase.Phase03_e: // ドロップ-> x軸
            case TutorialPhase.Phase05_e: // 左ミノドロップ -> z軸
            case TutorialPhase.Phase06_e:
            case TutorialPhase.Phase07_e:
            case TutorialPhase.Phase08_e:
                WaitTutorial(TUTORIAL_WAIT_DROP, tutorialPhase + 1);
                break;
        }
    }

    public bool CoverAreaTouch(UIMessage instance, object obj) //タッチされたらよばれる
    {
        // The cover area's button swallows touches outside the select areas. This handler does
        // nothing and always returns false.
        return false;
    }
    public bool SelectAreaTouch(UIMessage instance, object obj)
    {
        // Both select areas share this handler. Each case moves the arrows to the next row, kept
        // hidden, and replays the tap through TouchTutorial. Phases 01, 03 and 05–08 do not change
        // the phase here; FixTutorialMino advances them once the piece lands.
        switch(tutorialPhase)
        {
            case TutorialPhase.Phase01_e:
                SetArrowPosition((int)tutorialPhase + 1, false);
                TouchTutorial();
                break;
            case TutorialPhase.Phase02_e:
                SetArrowPosition((int)tutorialPhase + 1, false);
                TouchTutorial();
                // TouchTutorial has to run before this call, because it reads arrowPosition by the
                // current phase. Once the phase becomes Phase03, the tap would land at the next
                // row's point.
                WaitTutorial(TUTORIAL_WAIT_ROTATE, TutorialPhase.Phase03_e); // 次の矢印を表示までのインターバル
                break;
            case TutorialPhase.Phase03_e:
                SetArrowPosition((int)tutorialPhase + 1, false);
                TouchTutorial();
                break;
            case TutorialPhase.Phase05_e:
            case TutorialPhase.Phase06_e:
            case TutorialPhase.Phase07_e:
            case TutorialPhase.Phase08_e:
                SetArrowPosition((int)tutorialPhase + 1, false);
                TouchTutorial();
                break;
            case TutorialPhase.Phase09_e:
                // Here the tap comes first and the arrows move afterwards. It still uses the
                // Phase09 row either way, since the phase changes only in WaitTutorial. When the
                // wait ends, Phase10 plays its scenario.
                TouchTutorial();
                SetArrowPosition((int)tutorialPhase + 1, false);
                WaitTutorial(TUTORIAL_WAIT_STACK, tutorialPhase + 1);
                break;
        }

        return false;
    }

    private void tutorialScenarioDelegate()
    {
        // This runs either as the completion callback of a started scenario or directly from
        // SetScenario when there is no scenario to play. Phase01 is the only phase that creates
        // the select areas and arrow, so every later phase depends on it having run.
        switch (tutorialPhase)
        {
            case TutorialPhase.Phase01_e:
                battleProgress.Background = false;
                CreateSelectArea((int)tutorialPhase);
                CreateArrow((int)tutorialPhase);
                SetArrowVisible(true);
                break;
            case TutorialPhase.Phase02_e:
            case TutorialPhase.Phase05_e:
            case TutorialPhase.Phase06_e:
            case TutorialPhase.Phase08_e:
            case TutorialPhase.Phase09_e:
                battleProgress.Background = false;
                SetArrowVisible(true);
                break;
            // ここは矢印なし
            case TutorialPhase.Phase10_e:
                battleProgress.Background = false;
                SetArrowVisible(false);
                VersionUtility.SetActive(CoverAreaObject, false);
                // Phase10 hides the arrows and cover area and steps to the next enum member.
                // UpdateTutorial treats Phase11 as free play through mQuestObnerixInput.
                tutorialPhase++;
                break;
            case TutorialPhase.Phase04_e:
                VersionUtility.SetActive(CoverAreaObject, false);
                // Phase04 jumps straight to Phase05 and hands control to
                // sceneBattleQuest.nextTutorial. The arrows stay as they are here; StartTutorial's
                // Phase05 branch repositions them.
                tutorialPhase = TutorialPhase.Phase05_e;
                sceneBattleQuest.nextTutorial();
                break;
        }
    }

    private void TouchTutorial()
    {
        // The mapping is recomputed whenever the screen size differs from the size it was last
        // computed for, e.g. after a rotation or window resize.
        if( tutorialScreenSize.x != Screen.width || tutorialScreenSize.y != Screen.height )
        {
            CalcScreenSizeOffset();
        }

        // arrowPosition points are relative to the centre of a 640x960 layout. Adding 320/480
        // moves them to a corner origin, and they are then scaled into the fitted view and shifted
        // by its offset. With a view of 1080x1620 and offsets (0,150), a point (0,0) becomes (540,
        // 960).
        int px = arrowPosition[(int)tutorialPhase, 0] + 320;
        int py = arrowPosition[(int)tutorialPhase, 1] + 480;
        float screenPx = px * tutorialViewSize.x / 640 + offsetX;
        float screenPy = py * tutorialViewSize.y / 960 + offsetY;
        // A pointer-down followed at once by a pointer-up at the same point is sent to
        // QuestTouchEventListener. The game then receives the arrow's target as a real tap.
        SimpleSingletonFromEA<QuestTouchEventListener>.Get().OnPointerDown( null, 0, screenPx, screenPy, true, true );
        SimpleSingletonFromEA<QuestTouchEventListener>.Get().OnPointerUp( null, 0, screenPx, screenPy, true, true );
    }

    private void CreateCoverArea()
    {
        // The guard stops a second cover area from being created if StartTutorial's Phase00 branch
        // runs again. The existing object is kept.
        if( null != CoverAreaObject )
        {
            Debug.Log("CoverAreaObject already exist");
            return;
        }

        // セレクトエリア
        CoverAreaObject = SceneBase._guiMng.CreateObject("CoverArea", sceneBattleQuest.nguiPBase);
        CoverAreaButton = CoverAreaObject.AddComponent<TransButton>();
        CoverAreaButton.CreateBtn(768, 1136);
        CoverAreaButton.Delegate = CoverAreaTouch;
        // Only the Z position is changed, to COVER_AREA_Z, and x and y keep their default
        // placement. The select areas use SELECT_ARROW_Z instead.
        CoverAreaObject.transform.localPosition = new Vector3(CoverAreaObject.transform.localPosition.x, CoverAreaObject.transform.localPosition.y, COVER_AREA_Z);
    }

    private void CreateSelectArea(int index)
    {
        if( null != SelectArea1Object )
        {
            Debug.LogError("SelectArea1Object already exist");
            return;
        }

        // セレクトエリア
        SelectArea1Object = SceneBase._guiMng.CreateObject("SelectArea1", sceneBattleQuest.nguiPBase);
        SelectArea1Button = SelectArea1Object.AddComponent<TransButton>();
        // Layout of an arrowPosition row: columns 0–1 hold area 1's position and 2–3 its size, 4–7
        // hold the same for area 2, 8–9 hold the arrow position and 10 its Z rotation in degrees.
        // Each hit size is shrunk by 4 in both directions.
        SelectArea1Button.CreateBtn(arrowPosition[index, 2] - 4, arrowPosition[index, 3] - 4);
        SelectArea1Button.Delegate = SelectAreaTouch;
        SelectArea1Object.transform.localPosition = new Vector3((float)arrowPosition[index, 0], (float)arrowPosition[index, 1], SELECT_ARROW_Z);

        SelectArea2Object = SceneBase._guiMng.CreateObject("SelectArea2", sceneBattleQuest.nguiPBase);
        SelectArea2Button = SelectArea2Object.AddComponent<TransButton>();
        SelectArea2Button.CreateBtn(arrowPosition[index, 6] - 4, arrowPosition[index, 7] - 4);
        SelectArea2Button.Delegate = SelectAreaTouch;
        SelectArea2Object.transform.localPosition = new Vector3((float)arrowPosition[index, 4], (float)arrowPosition[index, 5], SELECT_ARROW_Z);
    }

    private void CreateArrow(int index)
    {
        if( null != tutorialArrow )
        {
            Debug.LogError("tutorialArrow already exist");
            return;
        }

        // 矢印
        tutorialArrow = SceneBase._resMng.CreateObject("Prefabs/UI/", "Tutorial/TutorialAllow");
        // The prefab is loaded, parented under nguiPBase and then given layer 8, unit scale, the
        // row's position at z -2 and the row's rotation.
        sceneAddObject(sceneBattleQuest.nguiPBase, tutorialArrow);
        tutorialArrow.layer = 8;
        tutorialArrow.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        tutorialArrow.transform.localPosition = new Vector3((float)arrowPosition[index, 8], (float)arrowPosition[index, 9], -2.0f);
        tutorialArrow.transform.localRotation = Quaternion.Euler(0, 0, (float)arrowPosition[index, 10]);
    }

    private void tutorialTopOutDelegate(DialogBoxBase instance, String key, int idx)
    {
        // The tutorial info is read, changed and assigned back through SystemData.Tutorial, so the
        // change is stored even if TutorialInfo is a value type.
        SystemData.TutorialInfo info = SystemData.Tutorial;
        info.topOut = true;
        SystemData.Tutorial = info;
        // Closing the top-out dialog re-enables dropping and unpauses before the engine action is
        // sent.
        dropEnable = true;
        isPause = false;
        mEngine.HandleGameAction(1096u, 0);
    }

    private void tutorialSwipeDelegate(DialogBoxBase instance, String key, int idx)
    {
        SystemData.TutorialInfo info = SystemData.Tutorial;
        // Each close of the swipe dialog adds one to the stored swipe count. It then restarts play
        // through the same countdown path that the pause menu's Resume uses.
        info.swipe++;
        SystemData.Tutorial = info;
        isPauseCount = true;
        battleProgress.CountDown = 0;
    }

    private void WaitTutorial(float time, TutorialPhase phase)
    {
        tutorialTime = time;
        tutorialWait = true;
        // The phase changes immediately and only the follow-up in UpdateTutorial is delayed.
        // Touches or piece fixes during the wait are therefore handled by the new phase.
        tutorialPhase = phase;
    }

    private void SetArrowPosition(int index, bool enable)
    {
        // This reuses the existing objects and only moves and resizes them, with the same column
        // layout and 4-unit shrink as CreateSelectArea. Passing false keeps everything hidden
        // until a later step shows it.
        SelectArea1Object.transform.localPosition = new Vector3((float)arrowPosition[index, 0], (float)arrowPosition[index, 1], SELECT_ARROW_Z);
        SelectArea1Button.SetSizeCollision(arrowPosition[index, 2] - 4, arrowPosition[index, 3] - 4, UIWidget.Pivot.Center);
        SelectArea2Object.transform.localPosition = new Vector3((float)arrowPosition[index, 4], (float)arrowPosition[index, 5], SELECT_ARROW_Z);
        SelectArea2Button.SetSizeCollision(arrowPosition[index, 6] - 4, arrowPosition[index, 7] - 4, UIWidget.Pivot.Center);
        tutorialArrow.transform.localPosition = new Vector3((float)arrowPosition[index, 8], (float)arrowPosition[index, 9], -2.0f);
        tutorialArrow.transform.localRotation = Quaternion.Euler(0, 0, (float)arrowPosition[index, 10]);
        SetArrowVisible(enable);
    }

    private void SetArrowVisible(bool enable)
    {
        // Both select areas and the arrow are always shown or hidden together, so no hit area
        // stays live without its arrow.
        VersionUtility.SetActive(SelectArea1Object,   enable);
        VersionUtility.SetActive(SelectArea2Object,   enable);
        VersionUtility.SetActive(tutorialArrow,       enable);
    }

    private void SetScenario()
    {
        // The scenario key is built from TUTORIAL_SCENARIO_KEY and the phase's integer value. A
        // phase without text in the battle sheet skips straight to the callback.
        string buff = String.Format(TUTORIAL_SCENARIO_KEY, (int)tutorialPhase);
        if( LocalizedData.ContainsText((int)SheetType.BATTLE_SHEET, buff) )
        {
            if(sceneBattleQuest.StartScenario(LocalizedData.GetText((int)SheetType.BATTLE_SHEET, buff), tutorialScenarioDelegate))
            {
                // The background flag is set only when a scenario actually starts. If it fails to
                // start, the callback runs at once so the phase still makes progress.
                battleProgress.Background = true;
            }
            else
            {
                tutorialScenarioDelegate();
            }
        }
        else
        {
            tutorialScenarioDelegate();
        }
    }

    private void CalcScreenSizeOffset()
    {
        int w = Screen.width;
        int h = Screen.height;
        tutorialScreenSize = new Vector2(w, h);
        int viewX = 0, viewY = 0;
        // This grows a box in steps of 2 by 3 until either side reaches the screen size, fitting a
        // 2:3 view inside the screen. For 1080x1920 the loop stops at 1080x1620, which gives
        // offsets (0, 150).
        for ( ; viewX < w && viewY < h; viewX += 2, viewY+= 3 );
        tutorialViewSize = new Vector2(viewX, viewY);
        // Integer division centres the view. When the loop overshoots by one step the difference
        // is negative, e.g. (2048 - 2049) / 2 truncates to 0.
        offsetX = (w - viewX) / 2;
        offsetY = (h - viewY) / 2;
    }

    public bool IsTutorial()
    {
        return sceneModeObnerixQuest.IsTutorial();
    }

    protected virtual void PauseMenuDelegate(DialogBoxBase instance, String key, int buttonIdx)
    {
        // Button 1 is Resume. The countdown is restarted only when play is paused and no countdown
        // is already running, so pressing Resume twice does not reset it.
        if (1 == buttonIdx) // Resume
        {
            SkillTipsHide();
            if (!isPauseCount && isPause)
            {
                isPauseCount = true;
                battleTimer.SetVisible(false);
                battleTimer.Pause(false);

                VersionUtility.SetActive(pauseLabel, false);
                battleProgress.CountDown = 0;
            }
            Singleton<KPIManager>.GetInstance().SetAvgAdjust(false);
        }

        if (0 == buttonIdx) // Retire
        {
            // Retire picks the confirmation text by battle kind: raid, PvP training, other PvP
            // with RetireBp passed as a format argument, or the normal quest text. Every one of
            // them routes to DoYouRetireDelegate.
            if (this.sceneBattleQuest.IsRaidBattle)
            {
                this.sceneDialogBox("doYouRetireRaid", this.DoYouRetireDelegate, null, new string[0]);
            }
            else if (IsPvPBattle)
            {
                if (this.sceneModeObnerixQuest.QuestParam.PvPPointType == (int)DRASANEX.Quest.Data.PvpPoint.Training)
                {
                    this.sceneDialogBox("doYouRetirePvPTraining", this.DoYouRetireDelegate, null, new string[0]);
                }
                else
                {
                    string[] infolist = { this.sceneModeObnerixQuest.QuestParam.RetireBp.ToString() };
                    this.sceneDialogBox("doYouRetirePvP", this.DoYouRetireDelegate, null, infolist);
                }
            }
            else
            {
                this.sceneDialogBox("doYouRetire", this.DoYouRetireDelegate, null, new string[0]);
            }
        }
    }

    private void DoYouRetireDelegate(DialogBoxBase instance, String key, int buttonIdx)
    {
        SkillTipsHide();
        // Declining repeats the Resume path without the timer calls. Accepting requests
        // retirement. Any other index only hides the skill tips.
        if (0 == buttonIdx) // No
        {
            if (!isPauseCount && isPause)
            {
                isPauseCount = true;
                
                VersionUtility.SetActive(pauseLabel, false);
                battleProgress.CountDown = 0;
            }
            Singleton<KPIManager>.GetInstance().SetAvgAdjust(false);
        }
        if (1 == buttonIdx) // Yes
        {
            this.sceneModeObnerixQuest.RequestRetire();
        }
    }

    private void CreateQuickDropGuage()
    {
        GameObject qdgObject = SceneBase._guiMng.InstantiateUI("QuickDropGauge", nguiPanel.transform);
        // The gauge is created under nguiPanel and then initialized, and qdg keeps the reference
        // to it.
        qdg = qdgObject.GetComponent<QuickDropGauge>();
        qdg.CallInitialize();
    }

    #region Messageh
    public void RegisterMessageToHandle(bool registerMessage)
    {
        // Both branches must list the same IDs: the 21 IDs from 1000 to 1020 plus the 32 listed
        // one by one. An ID added only here would keep this handler registered after the removal
        // call.
        if (registerMessage == true)
        {
            for (int index = 1000; index <= 1020; index++)
            {
                ObnerixCoreMessaging.GetServer().AddHandler(this, index, false);
            }

            ObnerixCoreMessaging.GetServer().AddHandler(this, 1091, false);
            ObnerixCoreMessaging.GetServer().AddHandler(this, 1090, false);
            ObnerixCoreMessaging.GetServer().AddHandler(this, 1088, false);
            ObnerixCoreMessaging.GetServer().AddHandler(this, 1127, false);
            ObnerixCoreMessaging.GetServer().AddHandler(this, 1129, false);
            ObnerixCoreMessaging.GetServer().AddHandler(this, 1137, false);
            ObnerixCoreMessaging.GetServer().AddHandler(this, 1138, false);
            ObnerixCoreMessaging.GetServer().AddHandler(this, 1062, false);
            ObnerixCoreMessaging.GetServer().AddHandler(this, 1033, false);
            ObnerixCoreMessaging.GetServer().AddHandler(this, 1051, false);
            ObnerixCoreMessaging.GetServer().AddHandler(this, 1022, false);
            ObnerixCoreMessaging.GetServer().AddHandler(this, 1026, false);
            ObnerixCoreMessaging.GetServer().AddHandler(this, 1029, false);
            ObnerixCoreMessaging.GetServer().AddHandler(this, 1025, false);
            ObnerixCoreMessaging.GetServer().AddHandler(this, 1048, false);
            ObnerixCoreMessaging.GetServer().AddHandler(this, 1118, false);
            ObnerixCoreMessaging.GetServer().AddHandler(this, 1117, false);
            ObnerixCoreMessaging.GetServer().AddHandler(this, 1120, false);
            ObnerixCoreMessaging.GetServer().AddHandler(this, 1119, false);
            ObnerixCoreMessaging.GetServer().AddHandler(this, 1122, false);
            ObnerixCoreMessaging.GetServer().AddHandler(this, 1037, false);
            ObnerixCoreMessaging.GetServer().AddHandler(this, 1086, false);
            ObnerixCoreMessaging.GetServer().AddHandler(this, 1038, false);
            ObnerixCoreMessaging.GetServer().AddHandler(this, 1056, false);
            ObnerixCoreMessaging.GetServer().AddHandler(this, 1130, false);
            ObnerixCoreMessaging.GetServer().AddHandler(this, 1131, false);
            ObnerixCoreMessaging.GetServer().AddHandler(this, 1132, false);
            ObnerixCoreMessaging.GetServer().AddHandler(this, 1133, false);
            ObnerixCoreMessaging.GetServer().AddHandler(this, 1134, false);
            ObnerixCoreMessaging.GetServer().AddHandler(this, 1135, false);
            ObnerixCoreMessaging.GetServer().AddHandler(this, 1136, false);
            ObnerixCoreMessaging.GetServer().AddHandler(this, 1139, false);
        }
        else
        {
            for (int index = 1000; index <= 1020; index++)
            {
                ObnerixCoreMessaging.GetServer().RemoveHandler(this, index);
            }

            ObnerixCoreMessaging.GetServer().RemoveHandler(this, 1091);
            ObnerixCoreMessaging.GetServer().RemoveHandler(this, 1090);
            ObnerixCoreMessaging.GetServer().RemoveHandler(this, 1088);
            ObnerixCoreMessaging.GetServer().RemoveHandler(this, 1127);
            ObnerixCoreMessaging.GetServer().RemoveHandler(this, 1129);
            ObnerixCoreMessaging.GetServer().RemoveHandler(this, 1137);
            ObnerixCoreMessaging.GetServer().RemoveHandler(this, 1138);
            ObnerixCoreMessaging.GetServer().RemoveHandler(this, 1062);
            ObnerixCoreMessaging.GetServer().RemoveHandler(this, 1033);
            ObnerixCoreMessaging.GetServer().RemoveHandler(this, 1051);
            ObnerixCoreMessaging.GetServer().RemoveHandler(this, 1022);
            ObnerixCoreMessaging.GetServer().RemoveHandler(this, 1026);
            ObnerixCoreMessaging.GetServer().RemoveHandler(this, 1029);
            ObnerixCoreMessaging.GetServer().RemoveHandler(this, 1025);
            ObnerixCoreMessaging.GetServer().RemoveHandler(this, 1048);
            ObnerixCoreMessaging.GetServer().RemoveHandler(this, 1118);
            ObnerixCoreMessaging.GetServer().RemoveHandler(this, 1117);
            ObnerixCoreMessaging.GetServer().RemoveHandler(this, 1120);
            ObnerixCoreMessaging.GetServer().RemoveHandler(this, 1119);
            ObnerixCoreMessaging.GetServer().RemoveHandler(this, 1122);
            ObnerixCoreMessaging.GetServer().RemoveHandler(this, 1037);
            ObnerixCoreMessaging.GetServer().RemoveHandler(this, 1086);
            ObnerixCoreMessaging.GetServer().RemoveHandler(this, 1038);
            ObnerixCoreMessaging.GetServer().RemoveHandler(this, 1056);
            ObnerixCoreMessaging.GetServer().RemoveHandler(this, 1130);
            ObnerixCoreMessaging.GetServer().RemoveHandler(this, 1131);
            ObnerixCoreMessaging.GetServer().RemoveHandler(this, 1132);
            ObnerixCoreMessaging.GetServer().RemoveHandler(this, 1133);
            ObnerixCoreMessaging.GetServer().RemoveHandler(this, 1134);
            ObnerixCoreMessaging.GetServer().RemoveHandler(this, 1135);
            ObnerixCoreMessaging.GetServer().RemoveHandler(this, 1136);
            ObnerixCoreMessaging.GetServer().RemoveHandler(this, 1139);
        }
    }
    #endregion

    // フィールド上のゲームオブジェクトには、ObnerixFieldAliveObjectコンポーネントが必要!
    // そうなってない場合は、すぐに消してください。
    private bool CheckDeleteFiledObj(GameObject obj)
    {
        // This is the predicate for RefreshCache's RemoveAll, and true means the entry leaves the
        // cache. Null entries and active objects return false and stay.
        if (null == obj)
        {
            return(false);
        }
        if (VersionUtility.IsActive(obj))
        {
            return(false);
        }
        var fieldObj = obj.GetComponent<ObnerixFieldAliveObject>();
        if (null != fieldObj)
        {
            // The object is marked not alive before Destroy. Without the component, the object is
            // still destroyed after the error log and Debug.Break, which pauses the editor.
            fieldObj.Alive = false;
        }
        else
        {
            Debug.LogError("Not found ObnerixFieldAliveObject");
            Debug.Break();
        }
        UnityEngine.Object.Destroy(obj);
        return(true);
    }

    protected void RefreshCache(bool force)
    {
        if (force == false)
        {
            // Without force, the counter is incremented before the comparison, so calls 1–9 return
            // early and the 10th prunes. A forced call prunes at once and also resets the count.
            if (10 > ++refreshCacheCounter)
            {
                return;
            }
        }
        refreshCacheCounter = 0;

        // RemoveAll calls CheckDeleteFiledObj on each entry, so inactive objects are destroyed and
        // dropped from the cache in one pass.
        fieldObjectCacheArray.RemoveAll((obj) => CheckDeleteFiledObj(obj));
    }
}
