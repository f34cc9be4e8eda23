using System;
using UnityEngine;
using DRASANEX.ObnerixCore;
using EA.Framework;

namespace DRASANEX.ObnerixQuest
{
	/// <summary>
	/// The quest game's engine. On top of the core loop it pushes cleared lines into the line
	/// stack at the bottom of the matrix, releases the stack as an attack, runs the skill cut-in
	/// and the puzzle skills, pauses, and tells ObnerixMain and the skills when a piece is done.
	/// Row 0 is the bottom of the matrix; its upper half is the hidden spawn area.
	/// </summary>
	public class QuestEngine : DRASANEX.ObnerixCore.ObnerixCore, DRASANEX.Messaging.IHandler
	{
		/// <summary>
		/// Messages the quest engine sends when a piece is done. LINECOMPLETE is the line fix
		/// that ObnerixMain passes on to the battle (the same number as LineClearedEnd).
		/// </summary>
		public enum MessageID
		{
			CMD_QUESTENGINE_COMPLETION = 1160,
			CMD_QUESTENGINE_LINECOMPLETE = ObnerixCoreMessage.Id.LineClearedEnd,
			CMD_QUESTENGINE_COMPLETION_NO3DELETE = 1161,
		}

		/// <summary>
		/// Payload of the completion messages: 1 when the piece ended a stack release that
		/// started by itself.
		/// </summary>
		public class CompletionInfo
		{
			public int isAutoRelease;

			public CompletionInfo(int autoRelease)
			{
				isAutoRelease = autoRelease;
			}
		}

		/// <summary>
		/// Payload of EnterGameOver: the state the engine left.
		/// </summary>
		public class EnterGameOverInfo
		{
			public DRASANEX.ObnerixCore.ObnerixCore.State prevState;

			public EnterGameOverInfo(DRASANEX.ObnerixCore.ObnerixCore.State state)
			{
				prevState = state;
			}
		}

		/// <summary>
		/// What a paused quest keeps of the engine (PuzzleData.ObnerixPlayInfo.questEngineInfo).
		/// </summary>
		[Serializable]
		public class PlayInfo
		{
			public int lineClearCount;
			public int stackAttribute;
			public int compressStackCount;
			public int lastTetriminoType;
			public int lastTetriminoColor;
			public int unpauseNextState;
			public bool isAutoRelease;

			public PlayInfo()
			{
				lineClearCount = 0;
				stackAttribute = 0;
				compressStackCount = 0;
				lastTetriminoType = (int)TetriminoId.Type.typeInvalid;
				lastTetriminoColor = (int)Coloring.ID.invalid;
				unpauseNextState = (int)State.stateFalling;
				isAutoRelease = false;
			}
		}

		// Game actions ObnerixMain sends to the engine by number.
		protected const uint kActionSkillEnd = 1093;
		protected const uint kActionPause = (uint)ObnerixCoreMessage.Id.DrawCurrentTetrimino;	// 1094
		protected const uint kActionUnpause = 1096;
		protected const uint kActionStartGame = 1098;

		// 段積みの1段ごとの時間と、ストック解放の1段ごとの時間(ms)
		protected const int kReleaseStepTimeMs = 100;

		protected ObnerixMain mMain;
		protected PuzzleSkillManager mSkillManager;

		protected LineStackInfo mLineStockInfo;
		protected int mCompressStackCount;
		protected int mStackAttribute;
		protected int mStackTotalTimeMS;
		protected bool mIsAutoRelease;
		protected bool mIsAttackEnd;
		protected int mStackReleaseCount;
		protected int mStackReleaseCountWithComp;
		protected State mUnpauseNextState;

		protected TetriminoId.Type mLastTetriminoType;
		protected Coloring.ID mLastTetriminoColor;
		protected int mLineClearCount;

		protected SystemMenuOptionSetting.TouchMode mTouchMode;

		private int mTrimCount;
		private LineClearInfo mStackLineClearInfo;
		private bool mReleased;
		private bool mReleasedAuto;
		private bool mTopOutTutorialSent;
		private PuzzleSkillGenInfo mPendingSkill;

		public QuestEngine() : base()
		{
			mMain = null;
			mSkillManager = null;
			mLineStockInfo = null;
			mCompressStackCount = 0;
			mStackAttribute = 0;
			mStackTotalTimeMS = 0;
			mIsAutoRelease = false;
			mIsAttackEnd = false;
			mStackReleaseCount = 0;
			mStackReleaseCountWithComp = 0;
			mUnpauseNextState = State.stateFalling;
			mLastTetriminoType = TetriminoId.Type.typeInvalid;
			mLastTetriminoColor = Coloring.ID.invalid;
			mLineClearCount = 0;
			mTouchMode = (SystemMenuOptionSetting.TouchMode)SystemData.Option.modeTouch;
			mTrimCount = 0;
			mStackLineClearInfo = null;
			mReleased = false;
			mReleasedAuto = false;
			mTopOutTutorialSent = false;
			mPendingSkill = null;
			mHoldLocked = false;
			ObnerixCoreMessaging.GetServer().AddHandler(this, (int)QuestMessage.SetBlockHold, false);
		}

		// ホールド禁止のスキルがかかっている間はホールドできない
		private bool mHoldLocked;

		public bool IsHoldLocked { get { return mHoldLocked; } }

		public bool HandleMessage(int messageId, object pMessage)
		{
			if (messageId == (int)QuestMessage.SetBlockHold)
			{
				MessageParam<bool> param = pMessage as MessageParam<bool>;
				if (param != null)
				{
					mHoldLocked = param.Param;
				}
			}
			return false;
		}

		public override void Destruct()
		{
			ObnerixCoreMessaging.GetServer().RemoveHandler(this, (int)QuestMessage.SetBlockHold);
			if (mSkillManager != null)
			{
				mSkillManager.Destruct();
				mSkillManager = null;
			}
			mMain = null;
			base.Destruct();
		}

		#region accessors

		public ObnerixMain Main { get { return mMain; } set { mMain = value; } }

		public PuzzleSkillManager PuzzleSkillManager { get { return mSkillManager; } set { mSkillManager = value; } }

		public SystemMenuOptionSetting.TouchMode TouchMode { get { return mTouchMode; } }

		/// <summary>
		/// Lines of the last clear that are still to be pushed into the stack.
		/// </summary>
		public int LineClearCount { get { return mLineClearCount; } set { mLineClearCount = value; } }

		/// <summary>
		/// Attribute (colour) of the stack, the colour of the piece that last cleared lines.
		/// </summary>
		public int StackAttribute { get { return mStackAttribute; } set { mStackAttribute = value; } }

		public Coloring.ID LastTetriminoColor { get { return mLastTetriminoColor; } set { mLastTetriminoColor = value; } }

		public bool IsAutoRelease { get { return mIsAutoRelease; } }

		public void AddCompressStackCount(int count)
		{
			mCompressStackCount += count;
		}

		#endregion

		#region game loop

		public override void Process(int totalTimeMs, int deltaTimeMs)
		{
			State next;
			switch (mCurrentGameState)
			{
				case State.statePushLineStack:
					next = PushLineStack(totalTimeMs, deltaTimeMs);
					break;
				case State.stateReleaseLineStack:
					next = ReleaseLineStack(totalTimeMs, deltaTimeMs);
					// CoopEngine's release ends here as well
					mReleased |= next == State.stateGravitation;
					break;
				case State.stateSkillCutIn:
					next = SkillCutIn(totalTimeMs, deltaTimeMs);
					break;
				case State.statePuzzleSkill:
					next = PuzzleSkill(totalTimeMs, deltaTimeMs);
					break;
				case State.statePause:
					next = Pause(totalTimeMs, deltaTimeMs);
					break;
				case State.stateTopOut:
					next = TopOut(totalTimeMs, deltaTimeMs);
					break;
				default:
					base.Process(totalTimeMs, deltaTimeMs);
					return;
			}

			mObnerixTimer.OnTime(totalTimeMs, deltaTimeMs);
			SetState(next);
			PostProcess(totalTimeMs, deltaTimeMs);
		}

		protected override bool CanHandleTetriminoAction()
		{
			// Input reaches the piece only while it falls or locks, also when the game status
			// was not switched to run (the quest starts through its own action).
			return GetState() == State.stateFalling || GetState() == State.stateLock;
		}

		public override bool HandleGameAction(uint messageId, object pMessage)
		{
			switch (messageId)
			{
				case kActionStartGame:
					StartQuestGame();
					return true;
				case (uint)ObnerixCoreMessage.Id.eIdInputHold:
					if (mHoldLocked)
					{
						return true;
					}
					break;
				case kActionPause:
				case (uint)ObnerixMessage.DrawPauseScreen:
				case (uint)GAEI.BATL_ObnerixCore_SetPause:
					EnterPause();
					return true;
				case kActionUnpause:
					LeavePause();
					return true;
				case kActionSkillEnd:
					ProcessSkillEnd(pMessage);
					return true;
				case (uint)ObnerixMessage.ChangeSkillMode:
					mPendingSkill = pMessage as PuzzleSkillGenInfo;
					ProcessSkillStart();
					return true;
				case (uint)ObnerixSkillMessage.AttackStackAttack1:
					ProcessOnTouchLineStack();
					return true;
				case (uint)ObnerixSkillMessage.AttackStackAttackCoop:
					ProcessOnTouchLineStack();
					return true;
				case (uint)ObnerixMessage.TopOutAttack:
					// 時間切れでストックがある: 技を使わせる(ストックを解放する)
					ProcessOnTouchLineStack();
					return true;
			}
			return base.HandleGameAction(messageId, pMessage);
		}

		/// <summary>
		/// Starts the quest: the status runs at once (the quest has no count down in the engine).
		/// The first start fills the queue from a seed of the battle's random numbers, starts the
		/// timer and generates the first piece (or goes to the state a resumed battle saved).
		/// </summary>
		protected virtual void StartQuestGame()
		{
			if (mCurrentGameState == State.stateReady || mCurrentGameState == State.stateInvalid)
			{
				Initialize(RandomGenerator.Range(1, int.MaxValue));
			}
			SetGameStatus((int)GameStatus.Id.run);
		}

		protected override void Initialize(int param)
		{
			base.Initialize(param);
			SetGameStatus((int)GameStatus.Id.run);
		}

		protected override State Generate(int totalTimeMs, int deltaTimeMs)
		{
			// A generate skill hands out the next piece in place of the queue.
			if (mSkillManager != null && mSkillManager.IsAppliedGenerateSkill())
			{
				if (mPrevGameState != State.stateGenerate)
				{
					MinoCountDropped++;
					GravityAppliesForCurrentMino = 0;
					SendMessage(ObnerixCoreMessage.Id.eIdEnterGenerate, mPrevGameState);
					mPrevGameState = State.stateGenerate;
				}
				State next = Generate(mSkillManager.ExecGenerateSkill());
				mQueue.NotifyObservers(0);
				return next;
			}
			return base.Generate(totalTimeMs, deltaTimeMs);
		}

		public override State LockCurrentTetrimino()
		{
			// A locked skill (heavy mino, explosion) acts on the piece before it locks.
			if (mSkillManager != null && mSkillManager.IsLockedSkill && mSkillManager.ApplyLockedSkill())
			{
				return State.statePuzzleSkill;
			}

			mLastTetriminoType = mTetriminoManager.GetTetriminoType();
			mLastTetriminoColor = mTetriminoManager.GetColor();

			SendMessage((ObnerixCoreMessage.Id)ObnerixMessage.GroundTetrimino, null);
			State next = base.LockCurrentTetrimino();
			SendMessage((ObnerixCoreMessage.Id)ObnerixMessage.LockCurrentTetrimino, null);

			// 設置後は Iterate を経由して消去判定へ
			if (next == State.stateEliminate)
			{
				next = State.stateIterate;
			}
			return next;
		}

		protected override State OnLockOut()
		{
			return State.stateTopOut;
		}

		protected override State OnBlockOut()
		{
			return State.stateTopOut;
		}

		protected override State Eliminate(int totalTimeMs, int deltaTimeMs)
		{
			if (mPrevGameState != State.stateEliminate)
			{
				SendMessage(ObnerixCoreMessage.Id.eIdEnterEliminate, mPrevGameState);
				mPrevGameState = State.stateEliminate;
			}

			LineClearInfo lineClearInfo = new LineClearInfo();
			int lines = QuestMatrixUtils.ClearLineDetect(mMatrix, ref lineClearInfo);
			State next = State.stateCompletion;

			if (lines > 0)
			{
				lineClearInfo.CurrentType = mLastTetriminoType;
				lineClearInfo.CurrentColor = mLastTetriminoColor;
				lineClearInfo.CurrentState = GetState();
				mLastLineClearInfo = lineClearInfo;

				SendMessage(ObnerixCoreMessage.Id.eIdLineClearDetected, lineClearInfo);
				mMatrix.ClearLines(lineClearInfo);
				SendMessage(ObnerixCoreMessage.Id.eIdLineCleared, lineClearInfo);
				if (mMatrix.IsAllCleared())
				{
					SendMessage(ObnerixCoreMessage.Id.eIdIsAllCleared, null);
					SendMessage(ObnerixCoreMessage.Id.AllClear, null);
				}
				SendMessage(ObnerixCoreMessage.Id.InputLineFix, lineClearInfo);

				mLineClearCount = lines;
				mStackLineClearInfo = lineClearInfo;
				mTrimCount = 0;
				mStackTotalTimeMS = 0;
				mMatrix.NotifyObservers((int)MatrixStatus.StatusFlag.needCheckClearable);

				next = (mSkillManager != null) ? (State)mSkillManager.ExecEliminateSkill(lineClearInfo) : State.statePushLineStack;
			}
			else
			{
				SendMessage(ObnerixCoreMessage.Id.eIdNoLinesCleared, null);
			}

			mGravity.ResetMinosMarkedForFreeFallingFlag();
			SendMessage(ObnerixCoreMessage.Id.eIdEliminateStateDone, null);
			// Every lock is scored (as in WiFiEngine): a lock without lines ends the combo, and
			// ObnerixMain shows a T-spin that clears nothing.
			mScoreSystem.OnEliminationDone(true);
			return next;
		}

		/// <summary>
		/// 段積み: every step the rows below the cleared lines move up one row, until the gaps
		/// have reached the bottom; then the cleared lines are laid down as stock rows.
		/// </summary>
		protected virtual State PushLineStack(int totalTimeMs, int deltaTimeMs)
		{
			QuestMatrix matrix = (QuestMatrix)mMatrix;
			if (mStackLineClearInfo == null || mLineClearCount <= 0)
			{
				return State.stateGravitation;
			}

			mStackTotalTimeMS += deltaTimeMs;
			if (mStackTotalTimeMS >= QuestConstants.kStackDeltaTimeMs)
			{
				mStackTotalTimeMS -= QuestConstants.kStackDeltaTimeMs;
				mTrimCount++;

				if (matrix.TrimLineStack(mStackLineClearInfo.TopRow) || mTrimCount >= mLineClearCount)
				{
					matrix.FillLineStack(mStackLineClearInfo.LineCount, Coloring.ID.lightBlue);
					mStackAttribute = (int)mStackLineClearInfo.CurrentColor;
					mStackTotalTimeMS = 0;
					mTrimCount = 0;
					mStackLineClearInfo = null;
					matrix.NotifyObservers((int)MatrixStatus.StatusFlag.needCheckClearable);
					SendMessage(ObnerixCoreMessage.Id.StockReleasableEggDisp, null);
					return State.stateGravitation;
				}
				matrix.NotifyObservers((int)MatrixStatus.StatusFlag.needCheckClearable);
			}
			return State.statePushLineStack;
		}

		protected override State Gravitation(int totalTimeMs, int deltaTimeMs)
		{
			if (mPrevGameState != State.stateGravitation)
			{
				GravityAppliesForCurrentMino++;
				SendMessage(ObnerixCoreMessage.Id.eIdEnterGravitation, mPrevGameState);
				mPrevGameState = State.stateGravitation;
			}

			State next = State.stateGravitation;
			mGravitationTimer += deltaTimeMs;
			if (mGravitationTimer >= GetCurrentGravityTimePerRow())
			{
				mGravitationTimer -= GetCurrentGravityTimePerRow();
				if (QuestMatrixUtils.ApplyLineGravity(mMatrix))
				{
					mGravitationTimer = 0;
					next = OnGravitationOver();
				}
				next = OnGravityApplied(next);
				mMatrix.NotifyObservers((int)MatrixStatus.StatusFlag.needGravity);
			}
			return next;
		}

		protected override State OnGravitationOver()
		{
			LineClearInfo info = new LineClearInfo();
			if (QuestMatrixUtils.ClearLineDetect(mMatrix, ref info) > 0)
			{
				return State.stateEliminate;
			}
			// In co-op the released stock goes to the attack of the turn, which waits for every player:
			// the field stays paused (as TimeupProcess pauses it without stock) until the turn's end
			// gives the piece back (AttackEnd).
			if (mReleased && this is CoopEngine)
			{
				mReleased = false;
				return State.statePause;
			}
			// A release that interrupted a falling piece gives the piece back.
			if (mReleased && mTetriminoManager.GetCurrentTetrimino(false) != null)
			{
				SendCompletionMessages();
				return State.stateFalling;
			}
			return State.stateCompletion;
		}

		protected override State Completion(int totalTimeMs, int deltaTimeMs)
		{
			if (mPrevGameState != State.stateCompletion)
			{
				SendMessage(ObnerixCoreMessage.Id.eIdEnterCompletion, mPrevGameState);
				mPrevGameState = State.stateCompletion;
			}

			mHold.EnableHold();
			mIsSoftDropping = false;
			mHasEnteredEliminated = false;

			SendCompletionMessages();
			mScoreSystem.OnCompletionDone();

			return ReturnGenerateState();
		}

		/// <summary>
		/// The drop count for the skills, then the line fix (or the turn without a clear).
		/// </summary>
		private void SendCompletionMessages()
		{
			CompletionInfo info = new CompletionInfo(mReleasedAuto ? 1 : 0);
			ObnerixCoreMessaging.GetServer().MessageSend((int)MessageID.CMD_QUESTENGINE_COMPLETION, info);
			if (mLineClearCount > 0 || mLastLineClearInfo.LineCount > 0 || mReleased)
			{
				ObnerixCoreMessaging.GetServer().MessageSend((int)MessageID.CMD_QUESTENGINE_LINECOMPLETE, info);
			}
			else
			{
				ObnerixCoreMessaging.GetServer().MessageSend((int)MessageID.CMD_QUESTENGINE_COMPLETION_NO3DELETE, info);
			}
			mLastLineClearInfo = new LineClearInfo();
			mLineClearCount = 0;
			mReleased = false;
			mReleasedAuto = false;
			mIsAutoRelease = false;
		}

		/// <summary>
		/// The state after a completion: a field skill that has run out gives the field back
		/// first, then the next piece is generated.
		/// </summary>
		protected virtual State ReturnGenerateState()
		{
			if (mScoreSystem.IsGameCompleted())
			{
				return State.stateGameOver;
			}
			if (mSkillManager != null && mSkillManager.IsApplyEndFieldSkill())
			{
				return mSkillManager.ReturnFieldSkill();
			}
			return State.stateGenerate;
		}

		protected override State GameOver(int totalTimeMs, int deltaTimeMs)
		{
			if (mPrevGameState != State.stateGameOver)
			{
				SendMessage(ObnerixCoreMessage.Id.EnterGameOver, new EnterGameOverInfo(mPrevGameState));
			}
			return base.GameOver(totalTimeMs, deltaTimeMs);
		}

		#endregion

		#region top out

		/// <summary>
		/// The top-out tutorial is shown once; the quest scene then pauses the engine until the
		/// player closes it.
		/// </summary>
		protected virtual bool CheckTopOutTutorial()
		{
			return SystemData.Tutorial.topOut;
		}

		/// <summary>
		/// The field fills up: ObnerixMain is told (it damages the party), the placed minos are
		/// cleared, the stock stays, and play goes on with a new piece.
		/// </summary>
		protected virtual State TopOut(int totalTimeMs, int deltaTimeMs)
		{
			if (!CheckTopOutTutorial() && !mTopOutTutorialSent)
			{
				mTopOutTutorialSent = true;
				mUnpauseNextState = State.stateTopOut;
				ObnerixCoreMessaging.GetServer().MessageSend((int)BattleMessage.TutorialPause, null);
				// ObnerixMain has paused the engine for the notice: stay paused
				return GetState();
			}
			mTopOutTutorialSent = false;

			// A Wi-Fi battle's top-out loses it: the loss goes out first, and ObnerixMain hears of the
			// top-out once the lobby's host has ranked it (ObnerixMainWiFi's ChangeGameResultWait ends play by that rank)
			NetWiFiObject mine = NetWiFiObjectUtil.GetMine();
			if (mine != null && !NetWiFiObjectUtil.GetSoloMode())
			{
				if (!mine.IsLose())
				{
					NetWiFiObjectUtil.SendLose();
				}
				if (NetWiFiObjectUtil.GetRank(mine.GetPlayerID()) == 0)
				{
					return GetState();
				}
			}

			mTetriminoManager.SetTetriminoType(TetriminoId.Type.typeInvalid);
			mMatrix.ClearAllMinosOfType(MinoType.Type.normal);
			mMatrix.ClearAllMinosOfType(MinoType.Type.garbage);
			mHold.EnableHold();
			mMatrix.NotifyObservers((int)MatrixStatus.StatusFlag.needResetView);

			SendMessage(ObnerixCoreMessage.Id.TopOut, null);
			SendCompletionMessages();
			// ObnerixMain may have ended play meanwhile (the Wi-Fi battle's top-out): that stays
			if (GetState() == State.stateGameOver)
			{
				return State.stateGameOver;
			}
			return State.stateGenerate;
		}

		#endregion

		#region line stack release

		/// <summary>
		/// The player touches the line stack: it is released while a piece falls, locks, or the
		/// game is paused; the state before is kept to return to.
		/// </summary>
		protected virtual void ProcessOnTouchLineStack()
		{
			State state = GetState();
			if ((state == State.stateFalling || state == State.stateLock || state == State.statePause) &&
				((QuestMatrix)mMatrix).LineCount > 0)
			{
				if (state != State.statePause)
				{
					mUnpauseNextState = state;
				}
				StartLineStockRelease(false);
				SetState(State.stateReleaseLineStack, true);
			}
		}

		protected virtual void StartLineStockRelease(bool bAutoRelease)
		{
			QuestMatrix matrix = (QuestMatrix)mMatrix;
			Vector3 iconPos = (mMain != null) ? mMain.StackIconPos : Vector3.zero;
			mLineStockInfo = new LineStackInfo(matrix.LineCount + mCompressStackCount, mStackAttribute, mCompressStackCount, bAutoRelease ? 1 : 0, iconPos);
			if (mMain != null)
			{
				mLineStockInfo.grade = mMain.GetBonusAttackGrade();
			}

			mStackTotalTimeMS = 0;
			mStackReleaseCount = 0;
			mStackReleaseCountWithComp = 0;
			mIsAutoRelease = bAutoRelease;
			mIsAttackEnd = false;
			DropTime = QUICKDROP_LIFETIME;

			ObnerixCoreMessaging.GetServer().MessageSend(ObnerixCoreMessage.Id.eIdStockReleaseStart, mLineStockInfo);
			// ObnerixMain makes the battle scene attack with the released lines
			ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixSkillMessage.AttackStackAttack1, mLineStockInfo);
			ObnerixCoreMessaging.GetServer().MessageSend(ObnerixCoreMessage.Id.eIdPlayQuakeStockDownStart, null);
			mMatrix.NotifyObservers(Matrix.Update.updateLineStackBeingReleased);
		}

		/// <summary>
		/// Releases one stock row from the bottom per step; when none is left the rows above
		/// fall down (gravitation) and the piece that was falling comes back.
		/// </summary>
		protected virtual State ReleaseLineStack(int totalTimeMs, int deltaTimeMs)
		{
			QuestMatrix matrix = (QuestMatrix)mMatrix;
			bool releaseIsOver = false;

			if (!mIsAttackEnd)
			{
				mStackTotalTimeMS += deltaTimeMs;
				if (mStackTotalTimeMS >= kReleaseStepTimeMs)
				{
					mStackTotalTimeMS = 0;
					releaseIsOver = matrix.LineStackRelease(mStackReleaseCount);
					mLineStockInfo.releaseRow = mStackReleaseCount;
					mLineStockInfo.releaseCount = mStackReleaseCountWithComp;
					mStackReleaseCount++;
					mStackReleaseCountWithComp++;
					if (mStackReleaseCount >= matrix.GetNumRows())
					{
						releaseIsOver = true;
					}
					mMatrix.NotifyObservers(Matrix.Update.BeingReleasingLine);
					ObnerixCoreMessaging.GetServer().MessageSend(ObnerixCoreMessage.Id.eIdStockEffectStart, mLineStockInfo);
				}
			}
			else
			{
				matrix.ClearLineStack();
				mMatrix.NotifyObservers(Matrix.Update.BeingReleasingLine);
				releaseIsOver = true;
			}

			if (releaseIsOver)
			{
				mCompressStackCount = 0;
				mStackReleaseCount = 0;
				mStackReleaseCountWithComp = 0;
				mReleased = true;
				mReleasedAuto = mIsAutoRelease;
				ObnerixCoreMessaging.GetServer().MessageSend(ObnerixCoreMessage.Id.eIdPlayQuakeStockDownEnd, null);
				return State.stateGravitation;
			}
			return State.stateReleaseLineStack;
		}

		/// <summary>
		/// Recounts the stock rows after the field was changed from outside (SetMinoData).
		/// </summary>
		public void UpdateStack()
		{
			QuestMatrix matrix = (QuestMatrix)mMatrix;
			matrix.UpdateLineStackCount();
			matrix.UpdateStackBottomColor();
			mMatrix.NotifyObservers((int)MatrixStatus.StatusFlag.needUpdate);
		}

		#endregion

		#region skills

		/// <summary>
		/// スキル開始: the piece stops for the cut-in, and falls again afterwards.
		/// </summary>
		protected virtual void ProcessSkillStart()
		{
			DropTime = QUICKDROP_LIFETIME;
			State state = GetState();
			if (state == State.stateFalling || state == State.stateLock)
			{
				mUnpauseNextState = state;
			}
			else if (state != State.statePause && state != State.stateSkillCutIn)
			{
				mUnpauseNextState = State.stateFalling;
			}
			SetState(State.stateSkillCutIn, true);
		}

		/// <summary>
		/// During the cut-in a pending puzzle skill is applied; other skills wait for the skill
		/// end action.
		/// </summary>
		protected virtual State SkillCutIn(int totalTimeMs, int deltaTimeMs)
		{
			if (mPendingSkill != null)
			{
				PuzzleSkillGenInfo info = mPendingSkill;
				mPendingSkill = null;
				State next = SkillOnPuzzle(info);
				if (next == State.stateFalling)
				{
					return ResumeState();
				}
				return next;
			}
			return State.stateSkillCutIn;
		}

		/// <summary>
		/// スキル発動
		/// </summary>
		protected virtual DRASANEX.ObnerixCore.State SkillOnPuzzle(PuzzleSkillGenInfo info)
		{
			if (mSkillManager == null)
			{
				return State.stateFalling;
			}
			return mSkillManager.SkillOnPuzzle(info);
		}

		/// <summary>
		/// スキル終了: back to the state before the cut-in.
		/// </summary>
		protected virtual void ProcessSkillEnd(object pMessage)
		{
			if (GetState() == State.stateSkillCutIn)
			{
				SetState(ResumeState(), true);
			}
		}

		protected virtual State PuzzleSkill(int totalTimeMs, int deltaTimeMs)
		{
			if (mSkillManager == null)
			{
				return ResumeState();
			}

			State next = mSkillManager.UpdateSkill(BattleQuest.BattleSendType.HeroSkill_e, deltaTimeMs);
			// A skill that ended without choosing a state hands the play back.
			if (next == State.statePuzzleSkill && mSkillManager.CurrentSkill == null)
			{
				next = ResumeState();
			}
			return next;
		}

		/// <summary>
		/// The piece that fell before goes on; without one a new piece comes.
		/// </summary>
		private State ResumeState()
		{
			if (mTetriminoManager.GetCurrentTetrimino(false) == null)
			{
				return State.stateGenerate;
			}
			if (mUnpauseNextState == State.stateLock || mUnpauseNextState == State.stateFalling)
			{
				return mUnpauseNextState;
			}
			return State.stateFalling;
		}

		/// <summary>
		/// Called by the skills when they are done: the current piece falls again (a new one if
		/// there is none).
		/// </summary>
		public void ReturnToFallingState()
		{
			mUnpauseNextState = State.stateFalling;
			if (mTetriminoManager.GetCurrentTetrimino(false) != null)
			{
				SetState(State.stateFalling, true);
			}
			else
			{
				SetState(State.stateGenerate, true);
			}
		}

		/// <summary>
		/// Replaces the falling piece for a skill and returns the state the new piece starts in;
		/// the engine's state itself is left to the skill.
		/// </summary>
		public State ChangeCurrentTetriminoForSkill(sTetriminoInfo tetriminoInfo)
		{
			if (!TetriminoId.IsValid(tetriminoInfo.tetriminoType))
			{
				return State.stateGenerate;
			}
			State next = Generate(tetriminoInfo);
			mMatrix.NotifyObservers((int)UpdateNotification.Id.tetriminoCurrentChange);
			return next;
		}

		#endregion

		#region pause

		private void EnterPause()
		{
			State state = GetState();
			if (state == State.statePause || state == State.stateGameOver || state == State.stateInvalid)
			{
				return;
			}
			// A pause during the cut-in or a release goes back to the piece afterwards.
			if (state != State.stateSkillCutIn && state != State.stateReleaseLineStack)
			{
				mUnpauseNextState = state;
			}
			SetState(State.statePause, true);
		}

		private void LeavePause()
		{
			if (GetState() == State.statePause)
			{
				State next = mUnpauseNextState;
				if (next == State.statePause || next == State.stateInvalid)
				{
					next = ResumeState();
				}
				// A falling piece that has gone meanwhile (top out) is replaced.
				if ((next == State.stateFalling || next == State.stateLock) && mTetriminoManager.GetCurrentTetrimino(false) == null)
				{
					next = State.stateGenerate;
				}
				SetState(next, true);
			}
		}

		protected virtual State Pause(int totalTimeMs, int deltaTimeMs)
		{
			return State.statePause;
		}

		#endregion

		#region touch mode

		/// <summary>
		/// Switches between one touch and swipe; the falling piece starts again so that the new
		/// falling state takes it over.
		/// </summary>
		public void ChangeTouchMode(SystemMenuOptionSetting.TouchMode touchMode, sTetriminoInfo tetriminoInfo)
		{
			mTouchMode = touchMode;
			mIsSoftDropping = false;
			if (TetriminoId.IsValid(tetriminoInfo.tetriminoType) &&
				(GetState() == State.stateFalling || GetState() == State.stateLock))
			{
				SetState(Generate(tetriminoInfo), true);
			}
			else if (GetState() == State.statePause && TetriminoId.IsValid(tetriminoInfo.tetriminoType))
			{
				mUnpauseNextState = State.stateFalling;
			}
		}

		public void ResetSoftDropState()
		{
			mIsSoftDropping = false;
			if (mFallingTimer < 0)
			{
				mFallingTimer = 0;
			}
		}

		#endregion

		#region save

		public virtual void Save(PuzzleData.ObnerixPlayInfo playInfo)
		{
			if (playInfo == null)
			{
				return;
			}
			PlayInfo info = new PlayInfo();
			info.lineClearCount = mLineClearCount;
			info.stackAttribute = mStackAttribute;
			info.compressStackCount = mCompressStackCount;
			info.lastTetriminoType = (int)mLastTetriminoType;
			info.lastTetriminoColor = (int)mLastTetriminoColor;
			info.unpauseNextState = (int)mUnpauseNextState;
			info.isAutoRelease = mIsAutoRelease;
			playInfo.questEngineInfo = info;
		}

		public virtual void Load(PuzzleData.ObnerixPlayInfo playInfo)
		{
			if (playInfo == null || playInfo.questEngineInfo == null)
			{
				return;
			}
			PlayInfo info = playInfo.questEngineInfo;
			mLineClearCount = info.lineClearCount;
			mStackAttribute = info.stackAttribute;
			mCompressStackCount = info.compressStackCount;
			mLastTetriminoType = (TetriminoId.Type)info.lastTetriminoType;
			mLastTetriminoColor = (Coloring.ID)info.lastTetriminoColor;
			mUnpauseNextState = (State)info.unpauseNextState;
			mIsAutoRelease = info.isAutoRelease;
		}

		#endregion
	}
}
