/// <summary>
/// Adapts the puzzle battle controller to cooperative play, routing pause, stack release, attack
/// timing, the battle timer and emoticons through the co-op mode scene held in
/// sceneModeObnerixQuestCoop. Stack data makes a round trip: ReleaseStackCoop stores the incoming
/// LineStackInfo in myStackData and asks the mode to send a request, SetStackData later passes
/// myStackData to the core messaging server, ReleaseStack sends it to the battle scene, and
/// StackEnd resets it. Watch mode (IsWatchMode) changes many branches: it shows the pause button
/// and pause menu, and it keeps the battle timer hidden and stopped after a countdown. Several
/// methods cast sceneBattleQuest to BattleQuestCoop and sceneControledCamera to
/// ControledCameraCoop, so those scenes must be the co-op variants.
/// </summary>
public class ObnerixMainCoop : ObnerixMain
{
	/// <summary>
	/// Same object as sceneModeObnerixQuest, typed as the co-op mode; it is assigned in
	/// setModeObnerixQuest and read by most methods here, so it must be set before input or battle
	/// callbacks run.
	/// </summary>
	private ModeObnerixQuestCoop sceneModeObnerixQuestCoop;

	/// <summary>
	/// Co-op effect view, also stored in the base mEffectView; CreateEffectView keeps both fields
	/// pointing at the same instance.
	/// </summary>
	private EffectViewCoop mEffectViewCoop;

	/// <summary>
	/// Last readiness flag received in WaitAttackEffectRecieve; it is only read there.
	/// </summary>
	private bool isAttackReady;

	/// <summary>
	/// Local player's pending line stack. It is built with the same constructor arguments in
	/// BuildEngine and StackEnd and replaced by the message in ReleaseStackCoop. It becomes null
	/// when that message is not a LineStackInfo, which makes ReleaseStack skip and GetMyStackCount
	/// return 0.
	/// </summary>
	private DRASANEX.ObnerixQuest.LineStackInfo myStackData;

	/// <summary>
	/// Created in createContinueTimer; the wrapper methods below do nothing while it is null.
	/// </summary>
	protected ContinueTimer continueTimer;

	/// <summary>
	/// Pause menu opened in watch mode; while it holds a dialog, TouchPauseButtonIn does not open a
	/// second one.
	/// </summary>
	private DialogBase pauseDialog;

	/// <summary>
	/// Set when the app resumes during the falling state; it makes the next CountDownOff with a
	/// living hero clear Black and Background even without fade-in, and that call then clears it.
	/// </summary>
	private bool isSuspend;

	public ObnerixMainCoop()
	{
	}

	protected override void StartScene()
	{
		this.skillTipsPositionZ = -20f;
		base.StartScene();
	}

	public override void setModeObnerixQuest(ModeObnerixQuest scene)
	{
		this.sceneModeObnerixQuest = scene;
		// Both fields refer to the same scene. The cast throws if the scene is not a
		// ModeObnerixQuestCoop.
		this.sceneModeObnerixQuestCoop = (ModeObnerixQuestCoop)scene;
	}

	protected override void BuildEngine()
	{
		DRASANEX.ObnerixQuest.CoopEngineBuilder coopEngineBuilder = new DRASANEX.ObnerixQuest.CoopEngineBuilder();
		// The builder result is cast to QuestEngine, so the cast throws if the builder returns
		// another engine type.
		this.mEngine = (DRASANEX.ObnerixQuest.QuestEngine)coopEngineBuilder.Build(this.mGameSession, this.mColumns, this.mRows, 0, false);
		// Gives myStackData a value before any stack message arrives; StackEnd recreates the same
		// default record.
		this.myStackData = new DRASANEX.ObnerixQuest.LineStackInfo(0, 6, 0, 0, default(UnityEngine.Vector3));
	}

	protected override void CreateEffectView()
	{
		// Both old references are released before the new view replaces them.
		if (this.mEffectView != null)
		{
			this.mEffectView.Release();
		}
		if (this.mEffectViewCoop != null)
		{
			this.mEffectViewCoop.Release();
		}
		// The new view goes into both fields, so base code that uses mEffectView works with the
		// co-op view.
		this.mEffectViewCoop = new EffectViewCoop(this);
		this.mEffectView = this.mEffectViewCoop;
	}

	protected override void InputUpdate()
	{
		// In watch mode or after quest clear, input is updated with drops enabled and no pause.
		// While CoopWait is set, it is updated as paused with drops disabled. Otherwise the live
		// dropEnable, isPause and Black values are passed.
		if (this.sceneModeObnerixQuestCoop.IsWatchMode || this.sceneModeObnerixQuest.MainTurn == ModeObnerixQuest.Turn.Quest_Clear_End_e)
		{
			this.mQuestObnerixInput.Update(true, false, false);
		}
		else if (this.battleProgress.CoopWait)
		{
			this.mQuestObnerixInput.Update(false, true, false);
		}
		else
		{
			// Black counts as false when battleProgress is absent.
			bool bg = false;
			if (this.battleProgress != null)
			{
				bg = this.battleProgress.Black;
			}
			this.mQuestObnerixInput.Update(this.dropEnable, this.isPause, bg);
		}
	}

	public int GetPlayerPosition()
	{
		return this.sceneModeObnerixQuestCoop.PlayerPosition;
	}

	protected override void DoNextStart()
	{
		// Returns without enabling drops or resetting the engine when the local hero is not alive.
		if (!base.CheckHeroAliveOriginal())
		{
			return;
		}
		this.dropEnable = true;
		base.RefreshCache(true);
		// Tutorials leave the pause button as it is.
		if (!base.IsTutorial())
		{
			this.PauseButtonSetVisible(true);
		}
		this.mEngine.ResetForNextStage();
		base.StockReleasableIconDisp();
	}

	public override void PauseButtonSetVisible(bool flg)
	{
		// The panel must contain a child named pauseButton; otherwise reading gameObject from the
		// null Find result throws.
		UnityEngine.GameObject pauseButton = this.nguiPanel.transform.Find("pauseButton").gameObject;
		// Outside watch mode the pause button is hidden and CoopWatch cleared whatever flg is; in
		// watch mode both follow flg.
		if (!this.sceneModeObnerixQuestCoop.IsWatchMode)
		{
			VersionUtility.SetActive(pauseButton, false);
			this.battleProgress.CoopWatch = false;
		}
		else
		{
			VersionUtility.SetActive(pauseButton, flg);
			this.battleProgress.CoopWatch = flg;
		}
		// The option button is hidden in every case.
		if (this.pauseMenuOptionButton != null)
		{
			VersionUtility.SetActive(this.pauseMenuOptionButton, false);
		}
		if (this.attributeDiagram != null)
		{
			VersionUtility.SetActive(this.attributeDiagram.gameObject, flg);
		}
		((BattleQuestCoop)this.sceneBattleQuest).SetVisibleHeroHpList(flg);
		if (this.emoticonButton != null)
		{
			// The emoticon fade and the mode's emoticon restart or pause follow flg, in step with
			// the rest of the battle UI.
			if (flg)
			{
				this.emoticonButton.FadeIn();
				this.sceneModeObnerixQuestCoop.EmoticonRestart();
			}
			else
			{
				this.emoticonButton.FadeOut();
				this.sceneModeObnerixQuestCoop.EmoticonPause();
			}
		}
		((BattleQuestCoop)this.sceneBattleQuest).SetSkillBalloonVisible(flg);
	}

	protected override void TouchPauseButtonIn(bool gotoRetire)
	{
		// Touches are ignored while an emoticon is being chosen.
		if (this.emoticonButton != null && this.emoticonButton.IsSelectEmoticon())
		{
			return;
		}
		// Only watch mode opens the co-op pause menu, and only while no pause dialog is held.
		if (this.sceneModeObnerixQuestCoop.IsWatchMode && null == this.pauseDialog)
		{
			this.dropEnable = false;
			this.isPause = true;
			this.battleProgress.CountDown = 0;
			this.battleProgress.Black = true;
			this.battleTimer.SetVisible(false);
			this.battleTimer.Pause(false);
			this.ClearStockReleasableIcon();
			// The menu gets four strings: quest name, mission name, current stage as a two-digit
			// 1-based number, and total stages. For example, stageCount 0 with StageNum 5 gives
			// "01" and "05".
			string[] data = new string[]
			{
				"0",
				"0",
				string.Empty,
				string.Empty
			};
			string questId = this.sceneModeObnerixQuestCoop.QuestParam.QuestId;
			string missionId = this.sceneModeObnerixQuestCoop.QuestParam.MissionId;
			data[0] = this.sceneModeObnerixQuestCoop.QuestParam.QuestInfo.Name;
			data[1] = this.sceneModeObnerixQuestCoop.QuestParam.MissionInfo.getNameFromQuestMission(questId, missionId);
			data[2] = (this.sceneModeObnerixQuestCoop.stageCount + 1).ToString("00");
			data[3] = this.sceneModeObnerixQuestCoop.QuestParam.StageNum.ToString("00");
			this.pauseDialog = base.sceneDialogBox("PauseMenuCoop", new DialogBoxBase.OnFinish(this.PauseMenuCoopDelegate), null, data);
			// Shows every skill tip while the menu is open; the menu delegates hide them again.
			for (int i = 0; i < this.skillTipsBalloon.Length; i++)
			{
				base.SkillTipsShow(i);
			}
			// Matched by SetAvgAdjust(false) in PauseMenuCoopDelegate and
			// DoYouRetireWatchModeDelegate.
			Singleton<KPIManager>.GetInstance().SetAvgAdjust(true);
			this.ResetTouchState(true);
		}
	}

	public void AsyncPause()
	{
		// The isPause guard means repeated calls send the engine action only once until
		// AsyncUnPause or CountDownOff clears the flag.
		if (this.isPause)
		{
			return;
		}
		this.dropEnable = false;
		this.isPause = true;
		this.battleTimer.Pause(!this.sceneModeObnerixQuestCoop.IsWatchMode);
		this.battleProgress.Background = true;
		this.mEngine.HandleGameAction(1094u, 0);
	}

	public void AsyncUnPause()
	{
		// Outside watch mode, the overlay flags are cleared even when no pause was active.
		if (!this.sceneModeObnerixQuestCoop.IsWatchMode)
		{
			this.battleProgress.Black = false;
			this.battleProgress.Background = false;
			this.battleProgress.BackgroundForCoop = false;
		}
		// In watch mode the pause state is left as it is, so only a pause started outside watch
		// mode is undone here.
		if (!this.isPause || this.sceneModeObnerixQuestCoop.IsWatchMode)
		{
			return;
		}
		this.dropEnable = true;
		this.isPause = false;
		this.battleTimer.Play();
		this.mEngine.HandleGameAction(1096u, 0);
	}

	protected override void PauseApplication(bool isPause)
	{
		// Applies when the app resumes (isPause false) outside a tutorial while pieces are
		// falling; the flag makes the next CountDownOff clear the overlays even without fade-in.
		if (!isPause && !base.IsTutorial() && this.mEngine.GetState() == DRASANEX.ObnerixCore.ObnerixCore.State.stateFalling)
		{
			this.isSuspend = true;
		}
		base.PauseApplication(isPause);
	}

	private void PauseMenuCoopDelegate(DialogBoxBase instance, string key, int buttonIdx)
	{
		// Button 0 opens the retire confirmation; button 1 hides the tips and turns the average
		// adjustment off.
		if (buttonIdx == 0)
		{
			base.sceneDialogBox("doYouRetireCoop", new DialogBoxBase.OnFinish(this.DoYouRetireWatchModeDelegate), null, new string[0]);
		}
		if (buttonIdx == 1)
		{
			base.SkillTipsHide();
			Singleton<KPIManager>.GetInstance().SetAvgAdjust(false);
		}
	}

	private void DoYouRetireWatchModeDelegate(DialogBoxBase instance, string key, int buttonIdx)
	{
		// In the confirmation, button 0 does the same cleanup as the pause menu's button 1, and
		// button 1 asks the mode to retire.
		if (buttonIdx == 0)
		{
			base.SkillTipsHide();
			Singleton<KPIManager>.GetInstance().SetAvgAdjust(false);
		}
		if (buttonIdx == 1)
		{
			this.sceneModeObnerixQuest.RequestRetire();
		}
	}

	protected override void PauseCount()
	{
		if (this.isPauseCount)
		{
			// reopenTimer drains by frame time from the 3 that CountDownOff sets. For example, at
			// 2.4 the count shows 3, at 1.6 it shows 2, at 0.5 it shows 1, and at or below 0
			// CountDownOff(false) ends the pause.
			this.reopenTimer -= UnityEngine.Time.deltaTime;
			if (this.reopenTimer <= 0f)
			{
				this.CountDownOff(false);
			}
			else if (this.reopenTimer <= 1f)
			{
				this.battleProgress.CountDown = 1;
			}
			else if (this.reopenTimer <= 2f)
			{
				this.battleProgress.CountDown = 2;
			}
			else if (this.reopenTimer <= 3f)
			{
				// The battle timer reappears at the three-second mark only outside watch mode.
				if (!this.sceneModeObnerixQuestCoop.IsWatchMode)
				{
					this.battleTimer.SetVisible(true);
				}
				this.battleProgress.CountDown = 3;
			}
		}
	}

	public override void CountDownOff(bool isFadeIn = true)
	{
		// Resets the countdown and every pause flag first, so the next countdown starts again from
		// 3.
		this.reopenTimer = 3f;
		this.isPauseCount = false;
		this.isPause = false;
		this.isAttackPause = false;
		// With a living hero play resumes here; otherwise the mode's DoNextStart is called
		// instead.
		if (base.CheckHeroAliveOriginal())
		{
			this.dropEnable = true;
			// The overlays are cleared when fading in or after a suspend recorded by
			// PauseApplication; isSuspend is reset only on this branch.
			if (isFadeIn || this.isSuspend)
			{
				this.battleProgress.Black = false;
				this.battleProgress.Background = false;
			}
			base.StockReleasableIconDisp();
			base.EnginePauseAction();
			this.isSuspend = false;
		}
		else
		{
			this.sceneModeObnerixQuestCoop.DoNextStart();
		}
		this.battleProgress.OffBattleCount();
		this.battleProgress.CountDown = 0;
		// The battle timer resumes only outside watch mode.
		if (!this.sceneModeObnerixQuestCoop.IsWatchMode)
		{
			this.battleTimer.Play();
		}
		if (base.IsTutorial())
		{
			base.StartTutorial();
		}
		else
		{
			this.PauseButtonSetVisible(true);
		}
		// Sends the battle scene a Pause_e notice after all local state has been restored.
		base.sendBattleScene(ObnerixMain.PuzzleSendType.Pause_e, 0, 0, 0f, 0, 0f);
	}

	public override void SendStackRelease(int count, int attribute, int autoRelease)
	{
		// Drops stay disabled from here. The stored attribute, quick-drop rate, auto-release value
		// and bonus go to the battle scene together.
		this.dropEnable = false;
		this.lineStockAttr = attribute;
		base.SetAutoRelease(autoRelease);
		base.sendBattleScene(ObnerixMain.PuzzleSendType.StockRelease_e, this.lineStockAttr, count, base.CalcQuickDropRate(), autoRelease, base.CalcBonusValue());
		this.battleProgress.BackgroundForCoop = true;
		this.ShowPuzzleTechniqueBonus();
	}

	protected override void ReleaseStack(object pMessage)
	{
		// Uses the stored stack data and ignores pMessage. An autoRelease of 0 plays the large
		// open sound; any other value plays the small one.
		if (this.myStackData != null)
		{
			this.sceneControledCamera.StackCameraStart(this.myStackData.stackLineCount, this.HeroAttackMember());
			this.SendStackRelease(this.myStackData.stackLineCount, this.myStackData.stackAttribute, this.myStackData.autoRelease);
			if (this.myStackData.autoRelease == 0)
			{
				SoundManager.PlaySE(SoundManager.SEID.stock_open_L_e, 1f, 1f, 0f);
			}
			else
			{
				SoundManager.PlaySE(SoundManager.SEID.stock_open_S_e, 1f, 1f, 0f);
			}
		}
	}

	protected override void ReleaseStackCoop(object pMessage)
	{
		// These defaults give a zero-line request when the message is null or not a LineStackInfo,
		// though the multiplier is still computed from the current rates.
		int stackLineCount = 0;
		float num = 0f;
		bool isAutoRelease = false;
		if (pMessage != null)
		{
			// A message of any other type sets myStackData to null.
			this.myStackData = pMessage as DRASANEX.ObnerixQuest.LineStackInfo;
			if (this.myStackData != null)
			{
				stackLineCount = this.myStackData.stackLineCount;
				isAutoRelease = this.ConvertAutoRelease(this.myStackData.autoRelease);
			}
		}
		float q = this.CalcQuickDropRate();
		float il = this.CalcBonusValue(isAutoRelease);
		// The multiplier combines the quick-drop rate and the bonus; it goes to the mode with the
		// line count through SendStackDataRequest.
		num = this.sceneBattleQuest.GetStackReleaseMagni(q, il);
		this.sceneModeObnerixQuestCoop.SendStackDataRequest(stackLineCount, num);
	}

	public void SetStackData()
	{
		// Clears drops, pop-ups, releasable icons and the co-op wait flag before handing
		// myStackData to the core messaging server.
		this.dropEnable = false;
		this.HideAllPopUp();
		this.ClearStockReleasableIcon();
		this.battleProgress.CoopWait = false;
		DRASANEX.ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend(1088, this.myStackData);
	}

	public override int[] HeroStackMember()
	{
		// The stack involves only the local player's slot, while HeroAttackMember asks the mode
		// for the attacking members.
		return new int[]
		{
			this.sceneModeObnerixQuestCoop.PlayerPosition
		};
	}

	protected override void AttackEnd()
	{
		// Outside alive mode the base handling is skipped: only the attack flag is cleared, and
		// the pause button is shown if both enemy and party still stand.
		if (this.sceneModeObnerixQuestCoop.IsAliveMode)
		{
			base.AttackEnd();
		}
		else
		{
			this.isEnemyAttackNow = false;
			if (this.sceneBattleQuest.CheckEnemyAliveOriginal() && this.sceneBattleQuest.CheckPartyAliveOriginal())
			{
				this.PauseButtonSetVisible(true);
			}
		}
	}

	protected override void ChangeContinueTimerLimit()
	{
		this.PauseButtonSetVisible(true);
		this.sceneModeObnerixQuestCoop.TimeOutContinue();
	}

	protected override void UpdateContinueTimer(float time)
	{
		if (this.continueTimer != null)
		{
			this.continueTimer.Update(time);
		}
	}

	protected override void createBattleAnnounce()
	{
		base.createBattleAnnounce();
		this.battleProgress.SetActionPlayerEnable(true);
	}

	protected override void createContinueTimer()
	{
		// Links the new timer to the current battleProgress instance.
		this.continueTimer = new ContinueTimer();
		this.continueTimer.SetBattleProgress(this.battleProgress);
	}

	public void StartContinueTimer(bool reset = true)
	{
		if (this.continueTimer != null)
		{
			this.continueTimer.StartContinueTimer(reset);
		}
	}

	public void EndContinueTimer()
	{
		if (this.continueTimer != null)
		{
			this.continueTimer.EndContinueTimer();
		}
	}

	public void WaitAttackEffect()
	{
		this.sceneModeObnerixQuestCoop.SendWaitAttackMode();
	}

	public void WaitAttackEffectRecieve(bool isReady, bool isMine)
	{
		// When ready, the pause button and skill UI hide and co-op hero skills start. When not
		// ready, and the notice is the local player's own outside watch mode, the pause button
		// returns and CoopWait is set.
		this.isAttackReady = isReady;
		if (this.isAttackReady)
		{
			this.PauseButtonSetVisible(false);
			if (this.battleProgress.CoopWait)
			{
				this.battleProgress.CoopWait = false;
			}
			this.battleProgress.Background = true;
			((BattleQuestCoop)this.sceneBattleQuest).CloseSkillDialog();
			((BattleQuestCoop)this.sceneBattleQuest).SetSkillBalloonVisible(false);
			((BattleQuestCoop)this.sceneBattleQuest).StartCoopHeroSkill();
		}
		else if (isMine && !this.sceneModeObnerixQuestCoop.IsWatchMode)
		{
			this.PauseButtonSetVisible(true);
			this.battleProgress.CoopWait = true;
		}
	}

	public void StartAttackEffect()
	{
		// The cut-in plays only with an enemy alive and at least one attacker; the camera attack
		// effect starts either way.
		if (this.sceneBattleQuest.CheckEnemyAliveOriginal() && this.HeroAttackMember().Length > 0)
		{
			this.HideAllPopUp();
			this.StackAttackCutInPlay();
		}
		((ControledCameraCoop)this.sceneControledCamera).StartAttackEffect();
	}

	public void FinishAsyncStackDamage()
	{
		((ControledCameraCoop)this.sceneControledCamera).FnishAsync();
	}

	public int[] HeroAttackMember()
	{
		return this.sceneModeObnerixQuestCoop.HeroAttackMember();
	}

	public int GetAttackerCount()
	{
		return ((ControledCameraCoop)this.sceneControledCamera).GetAttackerCount();
	}

	public void StopStackCamera()
	{
		((ControledCameraCoop)this.sceneControledCamera).StackCameraEnd();
	}

	public void StartEnemyAttack()
	{
		base.sendBattleScene(ObnerixMain.PuzzleSendType.TimeUpNoStack_e, 0, 0, 0f, 0, 0f);
	}

	public int GetMyStackCount()
	{
		// myStackData is null after a message that is not a LineStackInfo; that case reports zero.
		if (this.myStackData == null)
		{
			return 0;
		}
		return this.myStackData.stackLineCount;
	}

	protected override void StackEnd()
	{
		base.StackEnd();
		// Restores the default record from BuildEngine, so later reads never see the finished
		// stack.
		this.myStackData = new DRASANEX.ObnerixQuest.LineStackInfo(0, 6, 0, 0, default(UnityEngine.Vector3));
	}

	public void ShowPlayerName(int index = 0)
	{
		ModeObnerixQuestCoop.CoopPartyInfo coopPartyInfoFromIndex = this.sceneModeObnerixQuestCoop.GetCoopPartyInfoFromIndex(index);
		// An unknown index leaves the name display unchanged.
		if (coopPartyInfoFromIndex == null)
		{
			return;
		}
		this.battleProgress.SetActionPlayerName(coopPartyInfoFromIndex.nickname, true, 0.25f);
	}

	public void HidePlayerName()
	{
		this.battleProgress.SetActionPlayerTween(true, 0.25f);
	}

	public void SetEnableCoopWatchMode(bool enable)
	{
		this.battleProgress.CoopWatch = enable;
	}

	public void SetEnableCoopWaiteMode(bool enable)
	{
		this.battleProgress.CoopWait = enable;
	}

	public override bool CanUseSkillForInput()
	{
		// Adds the alive checks and the absence of an open skill dialog to the puzzle-area rule.
		return this.CheckHeroAliveOriginal() && this.CheckEnemyAliveOriginal() && !((BattleQuestCoop)this.sceneBattleQuest).IsOpenSkillDialog() && this.CanUseSkillForPazzleArea();
	}

	public override bool CanUseSkillForPazzleArea()
	{
		// Skills are allowed only with neither pause flag set and the engine falling, locked or
		// paused.
		return !this.isPause && !this.isAttackPause && (this.getEngineState() == DRASANEX.ObnerixCore.ObnerixCore.State.stateFalling || this.getEngineState() == DRASANEX.ObnerixCore.ObnerixCore.State.stateLock || this.getEngineState() == DRASANEX.ObnerixCore.ObnerixCore.State.statePause);
	}

	public override bool CanEmoticonInput()
	{
		return !(this.emoticonButton == null);
	}

	public override bool CanEmoticonSelect()
	{
		return !(this.emoticonButton == null) && this.emoticonButton.IsSelectEmoticon();
	}

	public override bool IsStackWait()
	{
		// True while CoopWait is set or whenever the mode is not in alive mode.
		bool result = this.battleProgress.CoopWait || !this.sceneModeObnerixQuestCoop.IsAliveMode;
		return result;
	}

	protected override void ChangeSkillMode(int messageId, object pMessage)
	{
		// Outside watch mode the board moves to the background and the pause button and releasable
		// icons hide; the controller gets the message in every case.
		if (!this.sceneModeObnerixQuestCoop.IsWatchMode)
		{
			this.battleProgress.Black = false;
			this.battleProgress.Background = true;
			this.PauseButtonSetVisible(false);
			this.SetActiveStockReleasableIcon(false);
		}
		this.mController.HandleGameAction((uint)messageId, pMessage);
	}

	protected override void OnSkillEnd()
	{
		// Passes isPuzzleSkill to the engine before clearing it, so the order of these two lines
		// matters.
		this.mEngine.HandleGameAction(1093u, new DRASANEX.ObnerixCore.MessageParam<bool>(this.isPuzzleSkill));
		this.isPuzzleSkill = false;
		// Touch state is reset only while a current piece exists.
		if (this.mEngine.TetriminoManager.GetCurrentTetrimino(false) != null)
		{
			this.ResetTouchState(true);
		}
		// Enemy skills end the pause here and bring back the releasable icons.
		if (base.IsEnemySkill())
		{
			this.isPause = false;
			base.StockReleasableIconDisp();
		}
	}

	protected override void ProcessHeroLose()
	{
		this.dropEnable = false;
		// The engine action is sent only when neither pause flag is set.
		if (!this.isPause && !this.isAttackPause)
		{
			this.mEngine.HandleGameAction(1094u, 0);
		}
		DRASANEX.ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend(1070, null);
	}

	protected override void TimeupProcess(object pMessage)
	{
		if (this.sceneBattleQuest != null)
		{
			this.sceneModeObnerixQuestCoop.timeupProcessEvent();
			// Time-up is ignored while the local player waits for stack data, plays the stack
			// effect or waits for attack mode; UpdateBattleTimer keeps the timer running in these
			// same three phases.
			if (this.sceneModeObnerixQuestCoop.GetPhotonPhaseFromId(this.sceneModeObnerixQuestCoop.PlayerID) == ModeObnerixQuestCoop.PhotonPhase.WaitStackData_e || this.sceneModeObnerixQuestCoop.GetPhotonPhaseFromId(this.sceneModeObnerixQuestCoop.PlayerID) == ModeObnerixQuestCoop.PhotonPhase.StackEffect_e || this.sceneModeObnerixQuestCoop.GetPhotonPhaseFromId(this.sceneModeObnerixQuestCoop.PlayerID) == ModeObnerixQuestCoop.PhotonPhase.WaitAttackMode_e)
			{
				return;
			}
			// Acts only when a stack attack may be used and the engine is falling, locked or
			// paused.
			if (this.sceneBattleQuest.CheckUseStackAttack() && (this.getEngineState() == DRASANEX.ObnerixCore.ObnerixCore.State.stateFalling || this.getEngineState() == DRASANEX.ObnerixCore.ObnerixCore.State.stateLock || this.getEngineState() == DRASANEX.ObnerixCore.ObnerixCore.State.statePause))
			{
				this.battleTimer.ResetTimer();
				this.battleTimer.Pause(false);
				this.sceneModeObnerixQuestCoop.CloseContinueDialog();
				this.battleProgress.Black = false;
				int lineCount = ((DRASANEX.ObnerixQuest.QuestMatrix)this.mEngine.Matrix).LineCount;
				// With at least one line and a living hero, the controller handles the stack.
				// Otherwise, for example with LineCount 0, a zero-line request
				// SendStackDataRequest(0, 0f) is sent instead.
				if (1 <= lineCount && base.CheckHeroAliveOriginal())
				{
					this.mController.HandleGameAction(1090u, pMessage);
				}
				else
				{
					if (!this.isAttackPause)
					{
						this.mEngine.HandleGameAction(1094u, 0);
					}
					this.ResetTouchState(true);
					this.sceneModeObnerixQuestCoop.SendStackDataRequest(0, 0f);
					DRASANEX.ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend(1128, null);
				}
			}
		}
	}

	protected override void ShowBonusLabel(int grade, int attackPer, UnityEngine.Vector3 pos)
	{
		// Bonus visuals appear only when the local hero is alive and at least one member attacks.
		if (!this.CheckHeroAliveOriginal() || this.HeroAttackMember().Length <= 0)
		{
			return;
		}
		base.ShowBonusLabel(grade, attackPer, pos);
	}

	protected override void ShowPuzzleTechniqueBonus()
	{
		if (!this.CheckHeroAliveOriginal() || this.HeroAttackMember().Length <= 0)
		{
			return;
		}
		base.ShowPuzzleTechniqueBonus();
	}

	protected override void FlashCycleEffect(bool clockwise, float timeSec = 0.2f)
	{
		// Suppressed in watch mode.
		if (this.sceneModeObnerixQuestCoop.IsWatchMode)
		{
			return;
		}
		base.FlashCycleEffect(clockwise, timeSec);
	}

	protected override void GameOverBattleTimerReset()
	{
	}

	protected override void UpdateBattleTimer(float time)
	{
		ModeObnerixQuestCoop.CoopPartyInfo myPartyInfo = this.sceneModeObnerixQuestCoop.GetMyPartyInfo();
		// flag forces the timer to advance while waiting to continue, while a skill dialog is
		// open, or during the three stack and attack phases. For example, the timer still ticks
		// when paused with a skill dialog open.
		bool flag = false;
		if (myPartyInfo != null && myPartyInfo.playerStatus == ModeObnerixQuestCoop.CoopPartyInfo.PlayerStatus.WaitContinue_e)
		{
			flag = true;
		}
		if (((BattleQuestCoop)this.sceneBattleQuest).IsOpenSkillDialog())
		{
			flag = true;
		}
		if (this.sceneModeObnerixQuestCoop.GetPhotonPhaseFromId(this.sceneModeObnerixQuestCoop.PlayerID) == ModeObnerixQuestCoop.PhotonPhase.WaitStackData_e || this.sceneModeObnerixQuestCoop.GetPhotonPhaseFromId(this.sceneModeObnerixQuestCoop.PlayerID) == ModeObnerixQuestCoop.PhotonPhase.StackEffect_e || this.sceneModeObnerixQuestCoop.GetPhotonPhaseFromId(this.sceneModeObnerixQuestCoop.PlayerID) == ModeObnerixQuestCoop.PhotonPhase.WaitAttackMode_e)
		{
			flag = true;
		}
		if ((this.battleTimer != null && !this.isPause && this.dropEnable) || flag)
		{
			this.battleTimer.Update(time);
		}
	}

	public void BattleTimerPlay()
	{
		if (this.battleTimer != null)
		{
			this.battleTimer.Play();
		}
	}

	public void BattleTimerPause()
	{
		if (this.battleTimer != null)
		{
			this.battleTimer.Pause(false);
		}
	}

	public void BattleTimerReset()
	{
		if (this.battleTimer != null)
		{
			// The reset leaves the timer paused; BattleTimerPlay starts it again.
			this.battleTimer.ResetTimer();
			this.battleTimer.Pause(false);
		}
	}

	public void ClosePauseDialog()
	{
		if (null != this.pauseDialog)
		{
			this.pauseDialog.Close(true, 0.15f, false);
		}
	}

	protected override void PauseSkillConfirmAdjustBattleTimer()
	{
	}

	public override void SendEmoticonRequest(int actionID, int posX, int posY)
	{
		// Unlike the other emoticon methods, this one has no null check, so emoticonButton must be
		// set before it is called.
		if (!this.emoticonButton.IsEnableEmoticon())
		{
			return;
		}
		// Action 0 clicks the emoticon button, and 1 and 2 page backward and forward. Action 3
		// picks a balloon at posX, posY and sends it through the mode if one was hit. Other ids do
		// nothing.
		switch (actionID)
		{
		case 0:
			this.emoticonButton.OnClickEmoticonButton();
			break;
		case 1:
			this.emoticonButton.OnClickPrevButton();
			break;
		case 2:
			this.emoticonButton.OnClickNextButton();
			break;
		case 3:
		{
			EmoticonData.Info info = this.emoticonButton.OnClickEmoticonBalloon(posX, posY);
			if (info != null)
			{
				this.sceneModeObnerixQuestCoop.SendEmoticon(info.message, info.frameType, info.size);
			}
			break;
		}
		}
	}

	public override void SendEmoticonCancel()
	{
		if (this.emoticonButton != null)
		{
			this.emoticonButton.Cancel();
		}
	}

	public void EmoticonReset(bool isPause)
	{
		if (this.emoticonButton != null)
		{
			this.emoticonButton.FadeIn();
			this.sceneModeObnerixQuestCoop.EmoticonReset(isPause);
		}
	}

	public UnityEngine.Vector3 getPlayerPosBy2D()
	{
		BattleQuestCoop battleQuestCoop = this.sceneBattleQuest as BattleQuestCoop;
		// Returns Vector3.zero when the battle scene is not a BattleQuestCoop.
		if (null == battleQuestCoop)
		{
			return UnityEngine.Vector3.zero;
		}
		int playerPosition = this.GetPlayerPosition();
		return battleQuestCoop.getHeroPosBy2D(playerPosition);
	}
}
