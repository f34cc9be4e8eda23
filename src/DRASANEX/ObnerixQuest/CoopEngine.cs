/*
 * Co-op version of the quest engine. It changes how the stacked attack lines are released, how
 * skills start and end, and how a top-out is checked in the tutorial. StartLineStockRelease fills
 * mLineStockInfo and the release timer and then broadcasts the start. ReleaseLineStack is then
 * called each frame in the release state and pops one line per step until it hands control to
 * gravitation. Skill handling either pauses or cuts in, depending on whether the hero is alive and
 * on the flag in the skill-end message.
 */
using UnityEngine;
using DRASANEX.ObnerixCore;


namespace DRASANEX.ObnerixQuest
{
	public class CoopEngine : QuestEngine
	{
		public CoopEngine() : base()
		{
		}

		override protected void StartLineStockRelease(bool bAutoRelease)
		{
			Debug.Log("QuestEngine.StartLineStockRelease");
			// The total is the visible stack lines plus the compressed ones. The auto-release flag
			// is passed as 1 or 0.
			mLineStockInfo = new LineStackInfo(
				((QuestMatrix)mMatrix).LineCount + mCompressStackCount,
				mStackAttribute,
				mCompressStackCount,
				bAutoRelease ? 1 : 0,
				mMain.StackIconPos);
			mLineStockInfo.grade = mMain.GetBonusAttackGrade();

			// The timer is primed to a full interval in ms. The step threshold in ReleaseLineStack
			// is interval * at most 680, so the first line is released on the first tick. For
			// example, with an interval of 1, 1000 >= 680.
			mStackTotalTimeMS = (int)mMain.stockReleaseInterval * 1000;
			mIsAutoRelease = bAutoRelease;
			mIsAttackEnd = false;
			DropTime = QUICKDROP_LIFETIME;

			ObnerixCoreMessaging.GetServer().MessageSend(ObnerixCoreMessage.Id.eIdStockReleaseStart, mLineStockInfo);
			ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixSkillMessage.AttackStackAttackCoop, mLineStockInfo);
			ObnerixCoreMessaging.GetServer().MessageSend(ObnerixCoreMessage.Id.eIdPlayQuakeStockDownStart, null);
			this.mMatrix.NotifyObservers(Matrix.Update.updateLineStackBeingReleased);
		}

		override protected State ReleaseLineStack(int totalTimeMs, int deltaTimeMs)
		{
			bool releaseIsOver = false;
			bool releasedLineClear = false;
			State state = ObnerixCore.State.stateReleaseLineStack;

			if (false == mIsAttackEnd)
			{
				this.mStackTotalTimeMS += deltaTimeMs;

				// どんなに少なくとも0.68秒でリリースする
				float releaseTime = 680f;
				// On tall boards the per-line time shrinks in proportion. For example, 56 rows
				// give 680 * 28 / 56 = 340 ms.
				if (((QuestMatrix)mMatrix).GetNumRows() > 28)
				{
					releaseTime = releaseTime * (28f / ((QuestMatrix)mMatrix).GetNumRows());
				}

				if (this.mStackTotalTimeMS >= (mMain.stockReleaseInterval * releaseTime))
				{
					// mStackReleaseCount only moves once the compressed phase is over, so during
					// that phase the same row index is released again on each step.
					releaseIsOver = ((QuestMatrix)this.mMatrix).LineStackRelease(this.mStackReleaseCount);

					//緑/青圧縮ラインをリリースする
					mLineStockInfo.releaseRow = this.mStackReleaseCount;
					mLineStockInfo.releaseCount = this.mStackReleaseCountWithComp;
					mLineStockInfo.grade = mMain.GetBonusAttackGrade();

					this.mStackReleaseCountWithComp++;

					//最後の緑/青ブロックが解放された。通常のスタッキングリリースパターンに切り替える。
					if (((this.mLineStockInfo.compStackLineCount < this.mStackReleaseCountWithComp) || (13 < this.mStackReleaseCountWithComp)) ||
						((this.mStackReleaseCountWithComp + ((QuestMatrix)mMatrix).LineCount) >= ((QuestMatrix)mMatrix).GetNumRows() / 2))
					{
						this.mStackReleaseCount++;
						releasedLineClear = true;
					}

					// The timer resets after each step, so every later line waits a full release
					// time.
					this.mStackTotalTimeMS = 0;
					this.mMatrix.NotifyObservers(Matrix.Update.BeingReleasingLine);
					ObnerixCoreMessaging.GetServer().MessageSend(ObnerixCoreMessage.Id.eIdStockEffectStart, mLineStockInfo);
				}
			}
			else
			{
				// リリースしてない場合はリリースを終わる
				((QuestMatrix)mMatrix).ClearLineStack();
				this.mMatrix.NotifyObservers(Matrix.Update.BeingReleasingLine);
				releaseIsOver = true;
				releasedLineClear = true;
			}

			// リリースが終了したか
			if (releaseIsOver)
			{
				// The counters are reset only when the release finished on a clearing step.
				// Otherwise the state stays at the release state for the next frame.
				if (releasedLineClear)
				{
					this.mCompressStackCount = 0;
					this.mStackReleaseCount = 0;
					this.mStackReleaseCountWithComp = 0;
					state = ObnerixCore.State.stateGravitation;
					return state;
				}
			}
			return state;
		}

		override protected void ProcessOnTouchLineStack()
		{
			State state = GetState();

			// A release may only start from falling, lock or pause. The state being interrupted is
			// stored so that unpausing returns to it. From pause, the earlier stored state is
			// kept.
			if (state == ObnerixCore.State.stateFalling ||
				state == ObnerixCore.State.stateLock ||
				state == ObnerixCore.State.statePause)
			{
				if (state != ObnerixCore.State.statePause)
				{
					mUnpauseNextState = state;
				}
				StartLineStockRelease(false);
				SetState(ObnerixCore.State.stateReleaseLineStack, true);
			}
		}

		// スキル開始時 スタートイベント受信時
		override protected void ProcessSkillStart()
		{
			DropTime = QUICKDROP_LIFETIME;
			this.mUnpauseNextState = ObnerixCore.State.stateFalling;
			SetState(ObnerixCore.State.stateSkillCutIn, true);
		}

		//********************************************************************
		// スキル発動
		override protected ObnerixCore.State SkillOnPuzzle(PuzzleSkillGenInfo info)
		{
			// If the hero is not alive, the engine pauses instead of running the skill.
			ObnerixCore.State state = State.statePause;
			if (((ObnerixMainCoop)Main).CheckHeroAliveOriginal())
			{
				state = this.mSkillManager.SkillOnPuzzle(info);
			}
			return state;
		}

		// スキル終了のイベント受信時
		override protected void ProcessSkillEnd(object pMessage)
		{
			// The message must be a MessageParam<bool>. A false Param pauses the engine, and true
			// leaves the state as it is.
			MessageParam<bool> message = (MessageParam<bool>)pMessage;
			if (false == message.Param)
			{
				SetState(ObnerixCore.State.statePause, true);
			}
			return;
		}

		override protected bool CheckTopOutTutorial()
		{
			return true; 
		}
	}
}
