/*
 * Shows one selected raid boss and lets the player start a battle against it, view its
 * participants, or back out. StartScene takes the boss from the scene's IO parameter.
 * transitionRaidBossInformation then opens a MonsterDisplay sub-scene and builds one of two
 * windows: a pre-battle window with stamina buttons, or a result window when checkSelectRaidBoss
 * fails. A stamina button leads through ReadyToBattleStart, which either opens RecoveryGuts when
 * event stamina is short or confirms and calls startBattle. UpdateScene runs startBattleProc until
 * the fade and a one-second wait end, and the exit phase hands endCode and useGuts to the caller
 * in a RaidBossReturn.
 */
namespace ObneRix.Quest
{
    public class RaidBossDetail : RaidBase
    {
        public class RaidBossReturn : SceneBase.EndResult
        {
            /// <summary>
            /// Event stamina the battle will consume, passed back to the parent scene together with
            /// the end code.
            /// </summary>
            public uint useGuts = 0;

            public RaidBossReturn(int code, uint guts)
                : base(code)
            {
                this.useGuts = guts;
            }
        }

        public class RaidBossParam
        {
            public Event.Raid.RaidBossInfo selectedBoss;
        }

        /// <summary>
        /// Values are cast to int for RaidBossReturn, so back_e is 0, startBattle_e 1, toBuyMino_e
        /// 2 and toUpdateUserData_e 3; the literal codes 2 and 3 passed in EndSubSceneNotify depend
        /// on this order.
        /// </summary>
        public enum EndCode
        {
            back_e,
            startBattle_e,
            toBuyMino_e,
            toUpdateUserData_e
        }

        private const string TITLE_NAME = "title_event";

        private enum Phase
        {
            dispBossInformation_e,
            dispParticipant_e,
            startBattle_e,
            exit_e
        }

        /// <summary>
        /// Only startBattle_e and exit_e do per-frame work; the other phases wait for input or for
        /// a sub-scene to end.
        /// </summary>
        private Phase phase = Phase.dispBossInformation_e;
        private EndCode endCode = EndCode.back_e;
        private MonsterDisplay monsDispScene = null;
        private PrefabWindowBase window = null;
        /// <summary>
        /// Seconds accumulated by startBattleProc after the medal fade ends; startBattle resets it
        /// to zero.
        /// </summary>
        private float exitWaitTimer = 0.0f;

        private Event.Raid.RaidBossInfo selectRaidBossInfo = null;
        private Event.Raid.RaidEventList raidEventList = null;

		/// <summary>
		/// Stamina reported on exit. It stays 1 until startBattle stores the chosen amount, so a
		/// back exit before any battle also reports 1.
		/// </summary>
		private uint useGuts = 1;

        //===================================================================
        //	ABSTRACT
        //===================================================================

        protected override void AwakeScene()
        {
        }
        protected override void StartScene()
        {
			RaidBossParam param = getIO<RaidBossParam>();

            raidEventList = Event.Raid.GetRaidEventList();
            selectRaidBossInfo = param.selectedBoss;
			
     		// Re-enabled in the exit phase just before menuExit.
     		ModeQuestMenu.titleBar.ButtonAnimationEnabled = false;
            transitionRaidBossInformation(selectRaidBossInfo);
        }
        protected override void UpdateScene()
        {
            switch( phase ) {
            case Phase.dispBossInformation_e:
                break;
            case Phase.dispParticipant_e:
                break;
            case Phase.startBattle_e:
                startBattleProc();
                break;
            case Phase.exit_e:
                // Tears down the monster display and window before leaving, which also clears
                // monsDispScene so that Bye can succeed.
                exitMonsterDisplay();

                ModeQuestMenu.titleBar.ButtonAnimationEnabled = true;
                menuExit(new RaidBossReturn((int)endCode, useGuts));
                break;
            }
        }
        protected override void DestroyScene()
        {
        }
        protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
        {
            System.Type endSceneType = endScene.GetType();
            // Participant ending rebuilds the boss view that transitionParticipantList destroyed.
            if (endSceneType == typeof(Participant)) {
                transitionRaidBossInformation(selectRaidBossInfo);
            } else if (endSceneType == typeof(RecoveryGuts)) {
                sceneResume();
                // The scene was paused by ReadyToBattleStart and is resumed above. Code 1 leaves
                // with 2 (toBuyMino_e) once the dialog closes. Codes 4 and 6 leave at once with 3
                // (toUpdateUserData_e). The other codes keep the player on this screen with input
                // re-enabled.
                switch (result.EndCode)
                {
                // 物理キーバックで画面戻る
                case 0:
                    allUIEnabled( true );
                    break;

                // 持ちゲツ不足
                case 1:
                    // 持ちゲツか黄ゲツが減っている可能性がある
                    ModeQuestMenu.userStatus.Status = UserData.GetStatus();	// UserStatus
                    
                    sceneDialogBox("errShortageMino", (DialogBoxBase dlg, string key, int buttonIdx) => {
                        menuExit(new RaidBossReturn(2, useGuts));
                    }, null, "");
                    break;
                // 使用ゲツ数が画面表示した時の値から食い違っている
                case 2:
                case 3:
                    // 黄ゲツが再生された可能性がある
                    // ここで一緒にスタミナ情報も最新に更新する
                    Event.Raid.SetEventStamina(raidEventList.maxEventStamina);
                    Event.Raid.RefreshLastUpdateEventStaminaDate();
                    allUIEnabled( true );
                    break;

                // いつものバトルへ
                case 4:
                case 6:
                    menuExit(new RaidBossReturn(3, useGuts));
                    break;

                // エラー
                case 5:
                    allUIEnabled( true );
                    break;
                }
            }
            return;
        }

        /// <summary>
        /// Asks the monster display to exit before the base exit, but keeps the reference, so Bye
        /// still sees it as set.
        /// </summary>
        public override bool Exit()
        {
            if (monsDispScene != null) {
                monsDispScene.Exit();
            }
            if (!base.Exit())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Refuses to finish while monsDispScene is still set; the scene can only be dismissed
        /// after exitMonsterDisplay has cleared it.
        /// </summary>
        public override bool Bye()
        {
            if (monsDispScene != null) {
                return false;
            }
            if (!base.Bye()) {
                return false;
            }
            // monsDispScene is null by this point, so this call can only destroy a window that is
            // still held.
            exitMonsterDisplay();
            return true;
        }

        /// <summary>
        /// The left button ends the scene with back_e on the next UpdateScene. The right button
        /// swaps the boss view for the participant list. Both handled sides return true.
        /// </summary>
        private bool titleButtonDelegate( MenuTitleBar.Button buttonSide )
        {
            bool result = false;
            switch( buttonSide ) {
            case MenuTitleBar.Button.left_e:
                endCode = EndCode.back_e;
                phase = Phase.exit_e;
                result = true;
                break;
            case MenuTitleBar.Button.right_e:
                transitionParticipantList();
                result = true;
                break;
            }
            return result;
        }

        /// <summary>
        /// Returns false without acting when data is missing or the matching window button is
        /// disabled. The cast gives null while the result window is shown, so neither button acts
        /// then. Button_magni_one requests the boss's own stamina cost, and Button_magni_four the
        /// event's maximum stamina.
        /// </summary>
        private bool prefabButtonDelegate(UIMessage instance, object param)
        {
            bool result = false;
            RaidMission_Information window = this.window as RaidMission_Information;

            if (selectRaidBossInfo == null || raidEventList == null) {
                UnityEngine.Debug.LogWarning("RaidBossInfo or raidEventList is null");
                return false;
            }
            switch (instance.name) {
            case "Button_magni_one":
                if (window != null && window.GetButtonEnabled(RaidMission_Information.ButtonType.type_normal_e)) {
                    ReadyToBattleStart(selectRaidBossInfo.useStamina);
                    result = true;
                }
                break;
            case "Button_magni_four":
                if (window != null && window.GetButtonEnabled(RaidMission_Information.ButtonType.type_full_e)) {
                    ReadyToBattleStart(raidEventList.maxEventStamina);
                    result = true;
                }
                break;
            }
            return result;
        }


        /// <summary>
        /// Example: with 3 stamina and a request of 5, input is disabled, RecoveryGuts is entered
        /// with the event list, and the scene pauses until EndSubSceneNotify resumes it. With
        /// enough stamina the boss is checked again before starting. A nonzero cost first asks for
        /// confirmation, where button index 0 re-enables input and any other index starts the
        /// battle.
        /// </summary>
        private void ReadyToBattleStart(uint guts)
        {
            uint nowGuts = Event.Raid.GetNowEventStamina();

            
            SoundManager.PlaySE(SoundManager.SEID.ok_e);

            if (nowGuts < guts) {
                allUIEnabled(false);
                entrySubScene<RecoveryGuts>(raidEventList);
                scenePause();
            } else {
                EndCheckReason retCode;
                bool endCheck = checkSelectRaidBoss(selectRaidBossInfo, out retCode);
                if (endCheck) {
                    if (guts > 0) {
                        sceneDialogBox("UseGutsConfirm"
                            , (DialogBoxBase dlg, string key, int buttonIdx) => {
                            if (buttonIdx == 0) {
                                allUIEnabled(true);
                            } else {
                                startBattle(guts);
                            }
                        },
                        "", 
                        guts.ToString());
                    } else {
                        startBattle(0);
                    }
                } else {
                    // The boss can no longer be fought, so closing the dialog leaves the scene
                    // with back_e.
                    showEndRaidDialog(retCode, (DialogBoxBase dlg, string key, int buttonIdx)=>{
                        endCode = EndCode.back_e;
                        phase = Phase.exit_e;
                    });
                }   
            }
        }

        /// <summary>
        /// Both references are cleared after use, so a second call finds nothing left to do.
        /// </summary>
        private void exitMonsterDisplay()
        {
            if (monsDispScene != null) {
                monsDispScene.Exit();
            }
            if (window != null) {
                destroyUI(window.gameObject);
            }
            
            monsDispScene = null;
            window = null;
        }
        /// <summary>
        /// Without a pre-battle window there is nothing to fade, so the scene exits with whatever
        /// endCode is already set. Otherwise the amount is stored for the return value and shown on
        /// the window, and input is locked. startBattleProc then takes over from the next frame.
        /// </summary>
        private void startBattle(uint guts)
        {
            // メダルアニメを停止
            RaidMission_Information window = this.window as RaidMission_Information;
            if( window == null ) {
				phase = Phase.exit_e;
                return;
            }

            useGuts = guts;
            window.UseStamina = guts;
            allUIEnabled( false );
            // メダルのフェードアウトを開始
            window.StartGutsFadeOut();
            
            exitWaitTimer = 0.0f;
            phase = Phase.startBattle_e;
        }

        /// <summary>
        /// Runs each frame in startBattle_e. Once the window reports its fade finished, the monster
        /// display is asked to exit on every frame while frame time accumulates. After one second
        /// (about 30 frames at 30 fps), the display and window are destroyed and the scene exits
        /// with startBattle_e.
        /// </summary>
        private void startBattleProc()
        {
            RaidMission_Information window = this.window as RaidMission_Information;
            if( window == null ) {
                endCode = EndCode.back_e;
            	phase = Phase.exit_e;
                return;
            }

            // メダルのフェードアウトが完了するまで動き続ける
            if( window != null && 
                window.IsGutsFadeEnd() == false ) {
                return;
            }

            if( monsDispScene != null ) {
                monsDispScene.Exit();
            }
            exitWaitTimer += UnityEngine.Time.deltaTime;
            if( exitWaitTimer < 1.0f ) {
                return;
            }
            exitMonsterDisplay();

            endCode = EndCode.startBattle_e;
            phase = Phase.exit_e;
        }

        /// <summary>
        /// The monster display and window are destroyed here; EndSubSceneNotify rebuilds them when
        /// Participant ends.
        /// </summary>
        private void transitionParticipantList()
        {
            exitMonsterDisplay();

            entrySubScene<Participant>(
                new Participant.ParticipantParam { raidId = raidEventList.raidId, bossInfo = selectRaidBossInfo });
            phase = Phase.dispParticipant_e;
        }


        /// <summary>
        /// Runs at start and again after Participant ends, entering a new MonsterDisplay each time.
        /// The window depends on checkSelectRaidBoss: a boss that can still be fought gets the
        /// pre-battle window wired to prefabButtonDelegate, otherwise the result window. The title
        /// bar handler and right-button label are reassigned on every call.
        /// </summary>
        private void transitionRaidBossInformation(Event.Raid.RaidBossInfo bossInfo)
        {
            selectRaidBossInfo = bossInfo;

            monsDispScene = entrySubScene<MonsterDisplay>(
                new MonsterDisplay.Param(selectRaidBossInfo.monsterId, false));

            EndCheckReason retCode;

            bool endCheck = checkSelectRaidBoss(selectRaidBossInfo, out retCode);
            if (endCheck) {
                RaidMission_Information preInfo = createBossPreBattleWindow(selectRaidBossInfo, prefabButtonDelegate);
                preInfo.SetRaidInfo(raidEventList);
                window = preInfo;
            } else {
                RaidBoss_Result preInfo = createBossBattleResultWindow(selectRaidBossInfo);
                preInfo.SetBossInfo(bossInfo);
                window = preInfo;
            }
            ModeQuestMenu.titleBar.OnClickHandler = titleButtonDelegate;
            ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.participant_e);
            ModeQuestMenu.titleBar.SetButtonVisible(true, true);
            allUIEnabled(true);

            ModeQuestMenu.mainMenu.Hide = false;
            ModeQuestMenu.ticker.setMessage("raidBattleFromFriend");
        }
    }

    /// <summary>
    /// Window shown instead of the pre-battle window when the selected boss can no longer be
    /// fought.
    /// </summary>
    public class RaidBoss_Result : PrefabWindowBase
    {
		public RaidBoss_Result()
		{
		}
		
		/// <summary>
		/// Fills name, level, remaining HP and a fixed placeholder time. If the monster data lookup
		/// fails, the frame gets attribute 0. Remaining HP of zero or less activates the win image,
		/// and any other value the lose image, when that image is found.
		/// </summary>
		public void SetBossInfo(Event.Raid.RaidBossInfo info)
		{
			UILabel nameLabel = getWidget<UILabel>("name");
			UILabel hpLabel = getWidget<UILabel>("hp");
			UILabel lvLabel = getWidget<UILabel>("level");
			UILabel timeLabel = getWidget<UILabel>("time");

			nameLabel.text = info.BossName;
			lvLabel.text = info.level.ToString();
			Utility.SetLabelCommaSeparatedNumString(hpLabel, info.restHp, 144);
			Utility.AdjustTextWidth(nameLabel, 480f);
			timeLabel.text = "--:--:--";
			
			MonsterFrame frame = _guiMng.CreateMonsterFrame<MonsterFrame>(transform, transform.Find("MonsterFrame"));
			if( frame != null ) {
				MonsterData.Info monsInfo = MonsterData.GetMonster(info.monsterId);
				frame.ActiveButton = false;
				frame.SetIdAndAttribute((int)info.monsterId, (monsInfo != null) ? monsInfo.attribute : 0);
			}

            UnityEngine.Transform img;
			if (info.restHp <= 0) {
                img = findObject<UnityEngine.Transform>("Result_string_win");
			}
			else {
                img = findObject<UnityEngine.Transform>("Result_string_lose");
			}
            if( img != null ) {
                VersionUtility.SetActive(img.gameObject, true);
            }
        }

        protected override void awakeWindow()
        {
        }

        protected override void updateWindow()
        {
        }
    }
}
