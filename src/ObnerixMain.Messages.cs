/*
 * Routes messages from the puzzle engine and battle layer into the puzzle front end, and saves and
 * restores a running puzzle. HandleMessage checks the message id against a long run of separate if
 * tests rather than an else-if chain, so every test is evaluated for every message. Lock-down
 * results are turned into technique banners, and the back-to-back chain is kept in prevBonus
 * between calls. Save and Load copy engine, matrix, piece, queue, hold, skill, counter and timer
 * state into and out of a PuzzleData.ObnerixPlayInfo, and Load also rebroadcasts change messages
 * so the views redraw. The remaining methods are battle-timer helpers that only act in timer mode,
 * plus virtual hooks whose bodies here are empty or return false.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DRASANEX.ObnerixCore;
using DRASANEX.ObnerixQuest;
using DRASANEX.Messaging;

#pragma warning disable 109

//! @class ObnerixMain
//! 
//! @brief
//! テトリス本体
//! 
public partial class ObnerixMain : ObnerixBase, IHandler
{
	/// <summary>
	/// Kind tag passed first to sendBattleScene. In this class only EnterFalling_e, BlockFill_e,
	/// LockCurrentTetrimino_e and TimeUpNoStack_e are sent: on lock, top out, piece fix and a
	/// time-up with no stacked lines.
	/// </summary>
	public enum PuzzleSendType
	{
		LineComplete_e = 0,

		StockRelease_e = 1,
		BlockFill_e    = 2,
		LineFix_e      = 3,
		Skill_e        = 4,
		Pause_e        = 5,
		LockCurrentTetrimino_e = 6,
		EnemyAttackCutInEnd_e = 7,
		EnterFalling_e = 8,
		TargetEnemy_e    = 9,
		TimeUpNoStack_e    = 10,
		TimeUpWifi_e    = 11,

		Unkown_e       = 255,
	}

	/// <summary>
	/// Plain bundle of a send kind with its attribute, count, rate, user value, bonus and skill
	/// flag. It has no constructor, so every field starts at its language default.
	/// </summary>
	public class SendParam
	{
		public PuzzleSendType type;
		public int  attr;
		public int  count;
		public float rate;

		public int userData;
		public float bonus;

		public bool usePuzzleSkill;
	}
	
	public enum LeaderSkillAnnounceType{
		Main_e = 0,
		Sub_e,
		
		Max_e,
	};
	
	/// <summary>
	/// Names slots in an eleven-entry array: two selection rectangles as x, y, width and height,
	/// followed by an arrow position and its rotation.
	/// </summary>
	public enum ArrowIndex {
		Select1X_e,
		Select1Y_e,
		Select1W_e,
		Select1H_e,
		Select2X_e,
		Select2Y_e,
		Select2W_e,
		Select2H_e,
		ArrowX_e,
		ArrowY_e,
		ArrowRotate_e,
	};

	/// <summary>
	/// None is -1, so it lies outside the 0 to Max-1 range that Save and Load use to index
	/// bonusCount. Max equals 15, the count of real entries.
	/// </summary>
	public enum techBonus {
		None = -1,
		miniTSpin = 0,
		miniTSpinSingle,
		miniTSpinDouble,
		tSpin,
		tSpinSingle,
		tSpinDouble,
		tSpinTriple,
		Obnerix,
		AllClear,
		BackToBack_Obnerix,
		BackToBack_MiniTSpinSingle,
		BackToBack_MiniTSpinDouble,
		BackToBack_TSpinSingle,
		BackToBack_TSpinDouble,
		BackToBack_TSpinTriple,
		Max,
	};

	private enum StackReleaseIcon
	{
		Tap_e = 0,		// タップ
		Flick_e,		// フリック
		
		Max_e,
	}
	
	/// <summary>
	/// Travels in BattleMessage.FieldSize and in playInfo.fieldType. In both cases it is passed to
	/// MatrixSizeSetting, and on FieldSize it is also stored on the QuestMatrix.
	/// </summary>
	public enum FieldType
	{
		Normal = 0,
		Narrow,
		Wide,
		WiFi,
	};

	private enum CycleEffect
	{
		Clockwise_e = 0,
		Counterclockwise_e,

		Max_e,
	}

	private enum TestDrawType
	{
		Full_e = 0,
		NoneFrame_e,
		NoneBlock_e,
	}

	public enum TutorialPhase
	{
		None_e = 0,
		Phase00_e,
		Phase01_e,
		Phase02_e,
		Phase03_e,
		Phase04_e,
		Phase05_e,
		Phase06_e,
		Phase07_e,
		Phase08_e,
		Phase09_e,
		Phase10_e,
		Phase11_e,
		Phase12_e,
		End_e,
		Exit_e,
	}

	private delegate void OptionSetDelegate(bool val, SystemData.OptionInfo optionInfo);
	
	/// <summary>
	/// The constructor clears obj and count. time keeps the float default of 0.
	/// </summary>
	public class QuickDropData
	{
		public GameObject	obj;
		public float		time;
		public int			count;
		
		public QuickDropData()
		{
			this.obj = null;
			this.count = 0;
		}
	}
	
	/// <summary>
	/// The result is never assigned, so every path returns false, including the early return for a
	/// QuestMinoCrashDialog message with no payload. Because the tests are separate ifs, an input
	/// id such as InputHold is first offered to the controller and then reaches the sound branch
	/// further down.
	/// </summary>
	public bool HandleMessage (int messageId, object pMessage)
	{
		bool result = false;
		
		if( messageId == (int)ObnerixCoreMessage.Id.AllClear ) {
			if( !IsTutorial() ) {
				// dropGround is passed by ref, so PutTechnique may change it. Its value comes from
				// the most recent GroundTetrimino message. An all-clear never touches prevBonus,
				// so it neither starts nor breaks a back-to-back chain, and the achievement is
				// counted even in the tutorial.
				PutTechnique(techBonus.AllClear, ref dropGround);
			}

			Singleton<AchievementCountManager>.GetInstance().CountUp("allLine");
		}
		
		//! 回転技イベントメッセージ対応.
		if( messageId == (int)ObnerixCoreMessage.Id.TetriminoLockedDown) {
			// Hard cast: a payload of any other type throws InvalidCastException here.
			TetriminoLockedDownInfo iMessage = (TetriminoLockedDownInfo)pMessage;
			TetriminoResult result_work = iMessage.GetTetriminoResult();
			 
			RotationSpecialMove.Type spin_type = result_work.mRotationSpecialMove;
			// Set when this lock was scored as a technique. If it stays false and lines were
			// cleared, the chain is broken at the end of this block.
			bool reset_b2b    = false;
			

			if ( ! IsTutorial() ) {
				// Only miniTSpin and first have cases. Any other spin type posts nothing here and
				// leaves reset_b2b false.
				switch( spin_type ) {
				case RotationSpecialMove.Type.miniTSpin:
					if ( result_work.mLineClearedCount == 1 ) {
						// Example: prevBonus is tSpinDouble and a mini spin clears one line.
						// isB2BState decides whether the BackToBack_MiniTSpinSingle banner and the
						// b2b count apply. prevBonus then becomes plain miniTSpinSingle, never a
						// BackToBack value.
						if( isB2BState(prevBonus) ) {
							PutTechnique(techBonus.BackToBack_MiniTSpinSingle, ref dropGround);
							Singleton<AchievementCountManager>.GetInstance().CountUp("b2b");
						} else {
							PutTechnique(techBonus.miniTSpinSingle, ref dropGround);
						}
						prevBonus = techBonus.miniTSpinSingle;
						reset_b2b = true;
					} else if ( result_work.mLineClearedCount == 2 ) {
						if( isB2BState(prevBonus) ) {
							PutTechnique(techBonus.BackToBack_MiniTSpinDouble, ref dropGround);
							Singleton<AchievementCountManager>.GetInstance().CountUp("b2b");
						} else {
							PutTechnique(techBonus.miniTSpinDouble, ref dropGround);
						}
						prevBonus = techBonus.miniTSpinDouble;
						reset_b2b = true;
					} else {
						// A mini spin that clears zero lines, or three or more, shows a banner but
						// keeps prevBonus. Because reset_b2b is true, the chain is not broken
						// either.
						PutTechnique(techBonus.miniTSpin, ref dropGround);
						reset_b2b = true;
					}
					Singleton<AchievementCountManager>.GetInstance().CountUp("miniTspin");
					break;
				// The first spin type posts the full T-spin banners, and one to three cleared
				// lines each map to their own bonus.
				case RotationSpecialMove.Type.first:
					if ( result_work.mLineClearedCount == 1 ) {
						if( isB2BState(prevBonus) ) {
							PutTechnique(techBonus.BackToBack_TSpinSingle, ref dropGround);
							Singleton<AchievementCountManager>.GetInstance().CountUp("b2b");
						} else {
							PutTechnique(techBonus.tSpinSingle, ref dropGround);
						}
						prevBonus = techBonus.tSpinSingle;
						reset_b2b = true;
					} else if ( result_work.mLineClearedCount == 2 ) {
						if( isB2BState(prevBonus) ) {
							PutTechnique(techBonus.BackToBack_TSpinDouble, ref dropGround);
							Singleton<AchievementCountManager>.GetInstance().CountUp("b2b");
						} else {
							PutTechnique(techBonus.tSpinDouble, ref dropGround);
						}
						prevBonus = techBonus.tSpinDouble;
						reset_b2b = true;
					} else if ( result_work.mLineClearedCount == 3 ) {
						if( isB2BState(prevBonus) ) {
							PutTechnique(techBonus.BackToBack_TSpinTriple, ref dropGround);
							Singleton<AchievementCountManager>.GetInstance().CountUp("b2b");
						} else {
							PutTechnique(techBonus.tSpinTriple, ref dropGround);
						}
						prevBonus = techBonus.tSpinTriple;
						reset_b2b = true;
					} else {
						// A spin with zero or four or more lines keeps prevBonus as it was. A
						// four-line spin is handled again by the Obnerix block below.
						PutTechnique(techBonus.tSpin, ref dropGround);
						reset_b2b = true;
					}
					Singleton<AchievementCountManager>.GetInstance().CountUp("tspin");
					break;
				}
			}
		
			// A four-line clear counts as a Obnerix whether or not it was a spin. So a four-line
			// spin can post two banners, and the inner repeat of the same test never changes the
			// outcome.
			if ( result_work.mLineClearedCount == 4 ) {
				// In the tutorial no banner is posted and reset_b2b stays false, so a four-line
				// clear there sets prevBonus to None.
				if ( ! IsTutorial() ) {
					if ( result_work.mLineClearedCount == 4 ) {
						if( isB2BState(prevBonus) ) {
							PutTechnique(techBonus.BackToBack_Obnerix, ref dropGround);
							Singleton<AchievementCountManager>.GetInstance().CountUp("b2b");
						} else {
							PutTechnique(techBonus.Obnerix, ref dropGround);
						}
						prevBonus = techBonus.Obnerix;
						reset_b2b = true;
						Singleton<AchievementCountManager>.GetInstance().CountUp("obnerix");
					}
				}
			}
			
			// Example: prevBonus is Obnerix and a plain two-line clear with no spin follows.
			// reset_b2b is false and two lines is above 0, so the chain resets and the next
			// four-line clear shows the plain Obnerix banner. A lock that clears no lines leaves
			// the chain as it was.
			if( !reset_b2b && result_work.mLineClearedCount > 0 ) {
				prevBonus = techBonus.None;
			}
		}
		
		// Input ids go to the controller only when it accepts that id. Non-input ids skip this
		// step.
		if (   ObnerixCoreMessage.IsInputEvent((ObnerixCoreMessage.Id)messageId)
			&& mController.CanHandleGameAction((uint)messageId))
		{
			mController.HandleGameAction ((uint)messageId, pMessage);
		}
		

		// Blocks drops until TetriminoLocked turns them back on. The copy into dropGround is what
		// the PutTechnique calls receive, so banners appear at the latest landing spot.
		if( messageId == (int)ObnerixMessage.GroundTetrimino ) {
			dropEnable = false;

			// 落下地点にクイックドロップを表示
			dropGround = this.dropShadow;
			
			SetQuickDrop(dropShadow, GetQuickDropCount());
		}

		if( messageId == (int)ObnerixMessage.RequestAppearTetrimino ) {
			dropEnable = false;
		}
		if (messageId == (int)ObnerixMessage.ChangeSkillMode)
		{
			ChangeSkillMode(messageId, pMessage);
		}
		// While the original hero is not alive, TopOutAttack is ignored entirely and drops stay
		// enabled.
		if (messageId == (int)ObnerixMessage.TopOutAttack
			 && this.CheckHeroAliveOriginal())
		{
			dropEnable = false;
			mController.HandleGameAction((uint)messageId, pMessage);
		}

		if (messageId == (int)ObnerixMessage.BattleTimeUp)
		{
			this.TimeupProcess(pMessage);
		}
		
		// Hides the timer and calls Pause(false), the same pair of calls ForcePause makes.
		if (messageId == (int)ObnerixMessage.BattleTimeUpAttackEnd)
		{
			battleTimer.SetVisible(false);
			battleTimer.Pause(false);
		}
		
		if (messageId == (int)ObnerixMessage.RaidEscape)
		{
			this.ChangeRaidEscape();
		}
		
		if (messageId == (int)ObnerixMessage.ChangeContinueTimerLimit)
		{
			this.ChangeContinueTimerLimit();
		}

		if( messageId == (int)ObnerixSkillMessage.AttackStackAttack1) {
			this.ReleaseStack(pMessage);
		}

		if( messageId == (int)ObnerixSkillMessage.AttackStackAttackCoop) {
			ReleaseStackCoop(pMessage);
		}

		if( messageId == (int)ObnerixCoreMessage.Id.InputHold ) {
			// Holding or rotating left with no current piece plays no sound. Rotate180 below plays
			// its sound without this check.
			if( mEngine.TetriminoManager.GetCurrentTetrimino(false) != null ) {
				SoundManager.PlaySE (SoundManager.SEID.block_drop_e);
			}
		}
		
		if( messageId == (int)ObnerixCoreMessage.Id.InputRotateLeft ) {
			if( mEngine.TetriminoManager.GetCurrentTetrimino(false) != null ) {
				SoundManager.PlaySE (SoundManager.SEID.block_turn_e);
			}
		}

		if( messageId == (int)DRASANEX.ObnerixQuest.ObnerixMessage.Rotate180 ) {
			SoundManager.PlaySE (SoundManager.SEID.block_turn_e);
		}

		if( messageId == (int)ObnerixCoreMessage.Id.TetriminoLocked) {
			// Reopens drops that were closed by the ground, appear, pause and time-up paths.
			dropEnable = true;
			ResetTouchState();
			// 設置開始の通知(ここの処理は最後じゃないと、このメッセージに反応して処理ブツブツ切れる可能性が残る)
			if ( !IsTutorial() ) {
				sendBattleScene(PuzzleSendType.EnterFalling_e, 0, 0, 0, 0, 0);
			}
			RefreshCache();

			// タイマー再開
			battleTimer.Play();				
		}

		if( messageId == (int)ObnerixCoreMessage.Id.LineClearedEnd) {
			// The as cast lets a missing or different payload fall back to an auto-release value
			// of 0.
			DRASANEX.ObnerixQuest.QuestEngine.CompletionInfo infoWork = pMessage as DRASANEX.ObnerixQuest.QuestEngine.CompletionInfo;
			if(infoWork != null){
				// 色情報も
				this.SendLineFix((int)mEngine.LastTetriminoColor, infoWork.isAutoRelease);
			}else{
				// 色情報も
				this.SendLineFix((int)mEngine.LastTetriminoColor, 0);
			}
		}

		if( messageId == (int)ObnerixCoreMessage.Id.EnterGameOver ) {
			// A line fix is sent on game over unless the previous state was stateClear. A payload
			// of another type skips the line fix, but the timer is still reset.
			DRASANEX.ObnerixQuest.QuestEngine.EnterGameOverInfo infoWork = pMessage as DRASANEX.ObnerixQuest.QuestEngine.EnterGameOverInfo;
			if(infoWork != null){
				if( infoWork.prevState != DRASANEX.ObnerixCore.ObnerixCore.State.stateClear )
				{
					this.SendLineFix((int)mEngine.LastTetriminoColor, 0);
				}
			}

			GameOverBattleTimerReset();
		}

		if( messageId == (int)ObnerixCoreMessage.Id.StockReleasableEggDisp ) {
			StockReleasableIconDisp();
		}

		if (messageId == (int)ObnerixCoreMessage.Id.TopOut)
		{
			ResetTouchState();
			// topout通知.
			++topOutCount;
			sendBattleScene(PuzzleSendType.BlockFill_e, 0, 0, 0, 0, 0);
			
			ChangeGameResultWait();
		}

		if (messageId == (int)BattleMessage.TutorialPause)
		{
			// Stops drops and marks the game paused before the dialog opens.
			// tutorialTopOutDelegate runs when the dialog finishes.
			dropEnable = false;
			isPause = true;
			sceneDialogBox("tutorialTopOut", new DialogBoxBase.OnFinish(tutorialTopOutDelegate), null);
			mEngine.HandleGameAction((uint)ObnerixCoreMessage.Id.DrawCurrentTetrimino, 0);
		}

		if( messageId == (int)ObnerixCoreMessage.Id.InputLineFix ) {
			DRASANEX.ObnerixCore.LineClearInfo info = pMessage as DRASANEX.ObnerixCore.LineClearInfo;
			if( info != null ) {
				// Fever is true only while the engine is in statePuzzleSkill.
				bool fever = (info.CurrentState == DRASANEX.ObnerixCore.ObnerixCore.State.statePuzzleSkill);
				SendLineClear(info.LineCount, (int)info.CurrentColor, fever);
			}
		}

		if( messageId == (int)BattleMessage.ReliveBlockDisp ) {
			StockReleasableIconDisp();
		}

		if (messageId == (int)ObnerixMessage.LockCurrentTetrimino ) {
			// In the tutorial each placed piece moves the script on, whether or not it clears a line.
			if ( IsTutorial() ) {
				FixTutorialMino();
			}
			// The drop type goes in the attr slot when dropData exists, otherwise 0. The last
			// piece colour is always sent.
			if ( dropData != null ) {
				sendBattleScene(PuzzleSendType.LockCurrentTetrimino_e, dropData.type, 0, 0, (int)mEngine.LastTetriminoColor);
			} else {
				sendBattleScene(PuzzleSendType.LockCurrentTetrimino_e, 0, 0, 0, (int)mEngine.LastTetriminoColor);
			}
		}
		
		if( messageId == (int)BattleMessage.QuestMinoCrashDialog ) {
			DRASANEX.ObnerixQuest.MinoCrashDialogInfo infoWork = pMessage as DRASANEX.ObnerixQuest.MinoCrashDialogInfo;
			if(infoWork == null){
				// The early return skips every later test, which is harmless here because no later
				// test matches this id.
				return result;
			}
			DialogBase hopperDialog = HopperConfirmDialog(infoWork.finishDelegate, infoWork.selectNum);
			// ダイアログ表示出来た時
			if( hopperDialog != null && infoWork.puzzleSkill != null) {
				// ダイアログ情報を保存しておく
				infoWork.puzzleSkill.Dialog = hopperDialog;
			}
		}
		
		if( messageId == (int)BattleMessage.FieldSize ) {
			DRASANEX.ObnerixCore.MessageParam<FieldType> info = pMessage as DRASANEX.ObnerixCore.MessageParam<FieldType>;
			if( info != null ) {
				MatrixSizeSetting (info.Param);
				((DRASANEX.ObnerixQuest.QuestMatrix)mEngine.Matrix).FieldType = info.Param;
			}
		}

		// Skipped when no quest input exists. Disabling touch also calls battleTimer.Pause(false).
		if (messageId == (int)ObnerixMessage.ChangeTouchable &&
			mQuestObnerixInput != null) {
			DRASANEX.ObnerixCore.MessageParam<bool> info = pMessage as DRASANEX.ObnerixCore.MessageParam<bool>;
			if( info != null ) {
				mQuestObnerixInput.TouchControllerActive(info.Param);
				if (info.Param == false) {
					battleTimer.Pause(false);
				}
			}
		}

		//プレイヤーにのみ自分がこなした数を適応する
		if (messageId == (int)ObnerixMessage.ShortenFallingSpeed &&
			sceneBattleQuest != null) {
			sceneBattleQuest.updateObnerixMinoFallingSpeed();
		}
		
		//発射時のペナルティミノを受け取る
		if (messageId == (int)ObnerixMessage.RecievePenaltyMino &&
			pMessage is  DRASANEX.ObnerixQuest.WiFiEngine.PenaltyData) {
				DRASANEX.ObnerixQuest.WiFiEngine.PenaltyData	info = pMessage as DRASANEX.ObnerixQuest.WiFiEngine.PenaltyData;
				RecievePenaltyMino(info.playerId, info.penaltyMinoNum);
		}
	

		//自動でペナルティミノを送る
		if (messageId == (int)ObnerixMessage.AutoSendPenaltyMino &&
			pMessage is  DRASANEX.ObnerixQuest.WiFiEngine.PenaltyData)
		{
			DRASANEX.ObnerixQuest.WiFiEngine.PenaltyData	info = pMessage as DRASANEX.ObnerixQuest.WiFiEngine.PenaltyData;
			SendPenaltyMino(info.playerId, info.penaltyMinoNum);
		}

		//送るペナルティステージ
		if (messageId == (int)ObnerixMessage.ExecPenaltyMino &&
			pMessage != null) {
			// The payload must be a boxed int, because unboxing any other type throws
			// InvalidCastException. A null payload is filtered out by the test.
			int pMino = (int)pMessage;
			ExecPenaltyMino(pMino);
		}

		//クリアしてきたペナルティミノ数を削る
		if (messageId == (int)ObnerixMessage.ClearPenaltyMino &&
			pMessage != null) {
			int playerId = (int)pMessage;
			ClearPenaltyMino(playerId);
		}

		//ペナルティミノを送る相手を変更
		if (messageId == (int)ObnerixMessage.ChangeTargetPenaltyMino &&
			pMessage != null) {
			int target = (int)pMessage;
			ChangeTargetPenaltyMino(target);
		}

		//ペナルティステージを送る時間をずらすため落下初めにメッセージを飛ばす
		if (messageId == (int)ObnerixMessage.OffsetPenaltyMino) {
			OffsetPenaltyMino();
		}

		// ★師事される場合の、サイクル演出
		if (messageId == (int)ObnerixMessage.FlashCycleEffect
		 && pMessage is DRASANEX.ObnerixCore.MessageParam<bool>) {
			DRASANEX.ObnerixCore.MessageParam<bool> info = pMessage as DRASANEX.ObnerixCore.MessageParam<bool>;
			// Always uses CYCLE_EFFECT_DEFAULT_TIME_SEC. The bool payload is passed through as the
			// first argument.
			FlashCycleEffect(info.Param, CYCLE_EFFECT_DEFAULT_TIME_SEC);
		}

		return result;
	}

	/// <summary>
	/// ゲームオーバー時に、バトルタイマーを通常状態に戻す
	/// </summary>
	protected virtual void GameOverBattleTimerReset()
	{
		battleTimer.ResetTimer();
		battleTimer.Pause(false);
	}

	/// <summary>
	/// Acts only when a battle scene exists, it allows a stack attack, and the engine is falling or
	/// locking. With at least one stacked line the controller runs TopOutAttack. With zero lines
	/// the no-stack path redraws, resets touch with regeneration, and tells both the battle scene
	/// and the message server.
	/// </summary>
	protected virtual void TimeupProcess(object pMessage)
	{
		if (sceneBattleQuest != null)
		{
			if (sceneBattleQuest.CheckUseStackAttack())
			{
				dropEnable = false;
				PauseButtonSetVisible(false);
				if (getEngineState() == DRASANEX.ObnerixCore.ObnerixCore.State.stateFalling ||
					getEngineState() == DRASANEX.ObnerixCore.ObnerixCore.State.stateLock)
				{
					battleTimer.ResetTimer();
					battleTimer.Pause(false);
					int stackLineCount = ((DRASANEX.ObnerixQuest.QuestMatrix)mEngine.Matrix).LineCount;
					if (stackLineCount >= 1)
					{
						//技を使わせる
						mController.HandleGameAction((uint)ObnerixMessage.TopOutAttack, pMessage);
					}
					else
					{
						// With LineCount 0 there is nothing to release, so the current piece is
						// redrawn only when no attack pause is active.
						battleProgress.Black = false;
						battleProgress.Background = true;
						if (isAttackPause == false)
						{
							mEngine.HandleGameAction((uint)ObnerixCoreMessage.Id.DrawCurrentTetrimino, 0);
						}
						ResetTouchState(true);
						sendBattleScene(PuzzleSendType.TimeUpNoStack_e, 0, 0, 0, 0, 0);
						DRASANEX.ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixMessage.BattleTimeUpNoStack);
					}
				}
			}
		}
	}

	/// <summary>
	/// selectNum is passed to the dialog as a string. The caller in this class checks the returned
	/// dialog for null.
	/// </summary>
	public DialogBase HopperConfirmDialog(DialogBoxBase.OnFinish finishDelegate, int selectNum)
	{
		DialogBase dialog = sceneDialogBox("DialogSkill_00", finishDelegate, null, selectNum.ToString());
		return dialog;
	}

	/// <summary>
	/// True only when not paused, no attack pause is active, the engine is falling or locking, and
	/// the falling state is not busy.
	/// </summary>
	public virtual bool CanUseSkillForInput()
	{
		if (isPause == false &&
			isAttackPause == false &&
			(getEngineState() == DRASANEX.ObnerixCore.ObnerixCore.State.stateFalling ||
			 getEngineState() == DRASANEX.ObnerixCore.ObnerixCore.State.stateLock) &&
			mEngine.FallingState.IsBusy() == false)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Uses the same test as CanUseSkillForInput. Being a separate virtual, a subclass can change
	/// one without the other.
	/// </summary>
	public virtual bool CanUseSkillForPazzleArea()
	{
		if (isPause == false &&
		    isAttackPause == false &&
		    (getEngineState() == DRASANEX.ObnerixCore.ObnerixCore.State.stateFalling ||
			 getEngineState() == DRASANEX.ObnerixCore.ObnerixCore.State.stateLock) &&
		    mEngine.FallingState.IsBusy() == false)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// エモーション入力の可否（Engine::CanHandleGameActionとは別に必要）
	/// </summary>
	/// <returns><c>true</c>, if emoticon input was caned, <c>false</c> otherwise.</returns>
	public virtual bool CanEmoticonInput()
	{
		return false;
	}

	/// <summary>
	/// エモーション選択の可否（Engine::CanHandleGameActionとは別に必要）
	/// </summary>
	/// <returns><c>true</c>, if emoticon select was caned, <c>false</c> otherwise.</returns>
	public virtual bool CanEmoticonSelect()
	{
		return false;
	}

	public virtual bool IsStackWait()
	{
		return false;
	}
	
	protected virtual void ChangeGameResultWait()
	{
	}
	
	protected virtual void RecievePenaltyMino(int playerId, int pMino)
	{
	}
	
	protected virtual void SendPenaltyMino(int playerId, int pMino)
	{
	}
	
	protected virtual void ExecPenaltyMino(int pMino)
	{
	}
	
	protected virtual void ClearPenaltyMino(int playerId)
	{
	}
	
	protected virtual void ChangeTargetPenaltyMino(int target)
	{
	}

	protected virtual void OffsetPenaltyMino(){
	}
	
	/// <summary>
	/// ForcePause runs first, so drops, the timer and touch are stopped before the quest ends.
	/// </summary>
	protected void ChangeRaidEscape(){
		ForcePause();
		sceneModeObnerixQuest.DoQuestEnd();
	}

	protected virtual void ChangeContinueTimerLimit()
	{
	}

	/// <summary>
	/// Blocks drops, hides the timer and shows the background before the engine draws the pause
	/// screen. ClockPauseButton is then broadcast and touch is reset with regeneration.
	/// </summary>
	public void ForcePause()
	{
		isPause = true;
		dropEnable = false;
		battleTimer.SetVisible(false);
		battleTimer.Pause(false);
		battleProgress.Background = true;
		mEngine.HandleGameAction( (uint)DRASANEX.ObnerixQuest.ObnerixMessage.DrawPauseScreen, 0 );
		DRASANEX.ObnerixCore.ObnerixCoreMessaging.GetServer()
			.MessageSend( (int)DRASANEX.ObnerixQuest.ObnerixMessage.ClockPauseButton );
		ResetTouchState(true);
	}
	

	/// <summary>
	/// Does nothing for a null playInfo. The technique and quick-drop arrays in playInfo must hold
	/// at least five slots, and bonusCount at least techBonus.Max (15). Timer fields are written
	/// only when a battle timer exists; otherwise they keep their existing values.
	/// </summary>
	public void Save(PuzzleData.ObnerixPlayInfo playInfo)
	{
		if( playInfo == null ) {
			return;
		}

		mEngine.Save(playInfo);
		mEngine.Matrix.Save(playInfo);
		mEngine.TetriminoManager.Save(playInfo);
		mEngine.Queue.Save(playInfo);
		mEngine.Hold.Save(playInfo);
		if (mEngine.PuzzleSkillManager != null)
		{
			mEngine.PuzzleSkillManager.Save(playInfo);
		}
		
		if( technique != null ) {
			for( int i=0; i < 5; ++i ) {
				// Each slot gets a new info object, so nothing is shared with the live technique
				// entries.
				playInfo.technique[i] = new PuzzleData.ObnerixTechInfo();
				playInfo.technique[i].count = technique[i].count;
				playInfo.technique[i].time  = technique[i].time;
			}
		}

		if( quick_drop != null ) {
			for( int i=0; i < 5; ++i ) {
				playInfo.quick_drop[i] = new PuzzleData.QuickDropInfo();
				playInfo.quick_drop[i].count = quick_drop[i].count;
				playInfo.quick_drop[i].time  = quick_drop[i].time;
			}
		}
		
		playInfo.quickDropCounter = mEngine.QuickDropCounter;

		if( bonusCount != null ) {
			for( int i = 0; i < (int)techBonus.Max; ++i ) {
				playInfo.bonusCount[i] = bonusCount[i];
			}
		}
		playInfo.prevBonus = prevBonus;

		playInfo.engineState = (int)mEngine.GetState();
		playInfo.topOutCount = topOutCount;

		if (battleTimer != null) {
			playInfo.nowBattleTime = battleTimer.GetCurrentTime();
			playInfo.raidEscapeTime = battleTimer.GetCurrentEscapeTime();
			playInfo.raidMaxEscapeTime = battleTimer.GetMaxEscapeTimer();
		}
	}

	/// <summary>
	/// Restores in a fixed order. The engine and matrix come first, then the field size, and only
	/// then the stacked line count, so the count uses the restored size. The matrix is announced
	/// before the pieces are loaded, and the resume state is taken last.
	/// </summary>
	public void Load(PuzzleData.ObnerixPlayInfo playInfo)
	{
		if( playInfo == null ) {
			return;
		}
		mEngine.Load(playInfo);
		DRASANEX.ObnerixQuest.QuestMatrix matrix = (DRASANEX.ObnerixQuest.QuestMatrix)mEngine.Matrix;
		matrix.Load(playInfo);
		MatrixSizeSetting(playInfo.fieldType);
		matrix.UpdateLineStackCount();
		mEngine.AIMoveSelector.Reset();

		ObnerixCoreMessaging.GetServer().MessageSend((int)DRASANEX.ObnerixQuest.ObnerixMessage.MinoReset);
		matrix.NotifyObservers((int)ObnerixCoreMessage.Id.MatrixChanged);
		matrix.UpdateStackBottomColor();

		mEngine.TetriminoManager.Load(playInfo);
		// The last colour is set only for a valid current piece, so a save made with no piece
		// keeps the engine's colour.
		if( playInfo.currentTetrimino != null &&
			playInfo.currentTetrimino.type != DRASANEX.ObnerixCore.TetriminoId.Type.typeInvalid ) {
			mEngine.LastTetriminoColor = playInfo.currentTetrimino.color;
			matrix.NotifyObservers((int)ObnerixCoreMessage.Id.TetriminoChanged);
		}
		mEngine.Queue.Load(playInfo);
		ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixMessage.QueueChanged);

		// holdTetrimino is read without a null check, so a loaded playInfo must carry one.
		if( playInfo.holdTetrimino.type != DRASANEX.ObnerixCore.TetriminoId.Type.typeInvalid ) {
			mEngine.Hold.Load(playInfo);
			ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixMessage.HoldEnter);
		}

		if (mEngine.PuzzleSkillManager != null)
		{
			mEngine.PuzzleSkillManager.Load(playInfo);
		}
		
		if( technique != null && playInfo.technique != null ) {
			for( int i=0; i < 5; ++i ) {
				// Null live entries are skipped, so a short-lived slot keeps no stale data.
				if( technique[i] != null ) {
					technique[i].count = playInfo.technique[i].count;
					technique[i].time  = playInfo.technique[i].time;
				}
			}
		}

		if( quick_drop != null && playInfo.quick_drop != null ) {
			for( int i=0; i < 5; ++i ) {
				if( quick_drop[i] != null ) {
					quick_drop[i].count = playInfo.quick_drop[i].count;
					quick_drop[i].time  = playInfo.quick_drop[i].time;
				}
			}
		}
		
		mEngine.QuickDropCounter = playInfo.quickDropCounter;
		
		if( bonusCount != null && playInfo.bonusCount != null) {
			for( int i = 0; i < (int)techBonus.Max; ++i ) {
				bonusCount[i] = playInfo.bonusCount[i];
			}
		}
		prevBonus = playInfo.prevBonus;

		// 中断時の状態を適用
		mEngine.mNextStateAfterUnSerialize = GetResumeState(playInfo);

		//プレイヤーにのみ自分がこなした数を適応する
		if (sceneBattleQuest != null) {
			sceneBattleQuest.updateObnerixMinoFallingSpeed();
		}
		
		topOutCount = playInfo.topOutCount;

		if (battleTimer != null) {
			battleTimer.SetTimer(playInfo.nowBattleTime);
			battleTimer.SetEscapeTimer(playInfo.raidEscapeTime);
			battleTimer.SetMaxEscapeTimer(playInfo.raidMaxEscapeTime);
		}
	}
	
	private DRASANEX.ObnerixCore.ObnerixCore.State GetResumeState (PuzzleData.ObnerixPlayInfo playInfo)
	{
		return sceneModeObnerixQuest.CreateResumeState(playInfo);
	}

	/// <summary>
	/// In one-touch mode this broadcasts OneInputFreeze. The falling state is regenerated only when
	/// isRegenerate is true and it is an OneInputControlFallingState with a selection. Other modes
	/// reset soft drop. Both paths end by resetting the touch controller.
	/// </summary>
	public void ResetTouchState(bool isRegenerate = false)
	{
		if ( mEngine.TouchMode == SystemMenuOptionSetting.TouchMode.OneTouch ) {
			// 単色モードだった場合のリセット.
			DRASANEX.ObnerixCore.ObnerixCoreMessaging.GetServer()
				.MessageSend( (int)DRASANEX.ObnerixQuest.ObnerixMessage.OneInputFreeze );
			OneInputControlFallingState oneInputControlFallingState
				= mEngine.FallingState as OneInputControlFallingState;
			if( oneInputControlFallingState != null ) {
				if( isRegenerate == true &&
				    oneInputControlFallingState.IsSelected() == true ) {
					oneInputControlFallingState.RegenerateStateVariables();
				}
			}
		} else {
			// 分離型モードだった場合のリセット.
			mEngine.ResetSoftDropState();
		}
		mQuestObnerixInput.TouchControllerReset();
	}

    /// <summary>
    /// Treats a cancel as a press of the pause button and reports it handled.
    /// </summary>
    public override bool DefaultCancel()
	{
		TouchPauseButtonIn( true );
		return true;
	}
	
	/// <summary>
	/// Saving is refused when there is no engine or while a skill is in use.
	/// </summary>
	public bool checkCanSave(){
		if(mEngine == null){
			return false;
		}
		return !mEngine.IsUsingSkill();
	}

	/// <summary>
	/// これがバトル終了までの残り時間を表示する物だった時に、フラグを返す
	/// </summary>
	/// <returns><c>true</c>, if timer mode was ised, <c>false</c> otherwise.</returns>
	public bool isBattleTimerMode()
	{
		if (battleTimer != null &&
			battleTimer.IsTimerMode)
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// 残り時間が10秒より多いか
	/// </summary>
	/// <returns><c>true</c>, if c down battle timer was ised, <c>false</c> otherwise.</returns>
	public bool isDownBattleTimer()
	{
		if (isBattleTimerMode() == false)
		{
			return false;
		}
		
		float time = battleTimer.GetCurrentTime();
		if (time > 10f)
		{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// バトルタイマーの時間を増減させる。（1秒から永遠に戻す場合は10になる
	/// </summary>
	/// <param name="time">Time.</param>
	public void changeBattleTimer(float time)
	{
		if (isBattleTimerMode() == false)
		{
			return;
		}
		
		float nowTime = battleTimer.GetCurrentTime();
		nowTime += time;
		if (time >= 0f)
		{
			battleTimer.SetTimer(nowTime);
		}
		else
		{
			battleTimer.SetTimer(nowTime < 10f ? 10f: nowTime);
		}
		battleTimer.SetTweenTimer(time);
	}

	/// <summary>
	/// バトルタイムの最大値を入れ替える
	/// </summary>
	/// <param name="time">Time.</param>
	public void setMaxBattleTimer(float time)
	{
		if (isBattleTimerMode() == false)
		{
			return;
		}
		battleTimer.SetMaxTimerAndReset(time);
	}
	
	/// <summary>
	/// 残りの時間ゲージの最大値を引っ張ってくる
	/// </summary>
	/// <returns>The max battle timer.</returns>
	public float GetMaxBattleTimer()
	{
		if (isBattleTimerMode() == false)
		{
			return 0f;
		}
		return battleTimer.GetMaxTime();
	}
	
	/// <summary>
	/// 撤退モードか
	/// </summary>
	public bool IsRaidEscape()
	{
		if(battleTimer == null){
			return false;
		}
		
		if(battleTimer.IsEscapeMode && battleTimer.GetCurrentEscapeTime() <= 0){
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// 撤退モードかのタイマーを再設定
	/// </summary>
	public void setEscapeTimer(float time)
	{
		battleTimer.SetEscapeTimer(time);
		battleTimer.SetMaxEscapeTimer(time);
	}

	/// <summary>
	/// Returns the maximum escape time, not the current one.
	/// </summary>
	public float getEscapeTimer()
	{
		return battleTimer.GetMaxEscapeTimer();
	}
}
