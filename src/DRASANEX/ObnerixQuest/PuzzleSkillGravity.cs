/*
 * Repeatedly finds an empty cell that is a gap and lets the blocks above it in that column fall
 * into it, clearing any lines that form. It stops once a set number of gaps is closed or no gap is
 * left. UpdateState dispatches on mState each frame: Apply, LookForGap, FallMino, Eliminate, and
 * on a clear PushStack and Gravity, with each path returning to LookForGap. mTargetGap carries the
 * chosen cell from LookForGap to FallMino, and mLineClearInfo carries the clear result on to
 * PushStack and SkillEnd. Every exit goes through SkillEnd, which hands control back to the
 * falling piece.
 */
using UnityEngine;
using DRASANEX.ObnerixCommon;
using DRASANEX.ObnerixCore;


using DRASANEX.ObnerixQuest;

namespace DRASANEX.ObnerixQuest
{
	public class PuzzleSkillGravity : PuzzleSkillBase
	{
		private enum InternalState
		{ 
			Apply = 0,
			LookForGap,
			FallMino,
			Eliminate,
			PushStack,
			Gravity
		}
		private InternalState mState = InternalState.Apply;
		/// <summary>
		/// Number of gaps to close, truncated from effectRandom1. At 0 the skill ends at the first
		/// LookForGap.
		/// </summary>
		private int mFillGapNum;
		/// <summary>
		/// Incremented in FallMino when a column finishes falling, whether or not a line then
		/// clears.
		/// </summary>
		private int mGapCount = 0;
		private ObnerixUtils.Coord2i mTargetGap;
		private bool mValidTargetGap;
		private LineClearInfo mLineClearInfo = null;
		private int mTrimCount = 0;
		private int mStackTimer = 0;
		private int mElapsed;
		private int mGravitationTimer;
		/// <summary>
		/// Step length in milliseconds, shared by falling, stack trimming and gravity.
		/// </summary>
		const int mMinoFallTime = 100;

		public PuzzleSkillGravity(SkillData.Info info, int attribute, QuestEngine engine)
			: base((SkillData.SkillType)info.effectType1, info.skillId, attribute, engine)
		{
			mState = InternalState.Apply;
			mFillGapNum = (int)info.effectRandom1;
			mGapCount = 0;
			mLineClearInfo = null;
			mTrimCount = 0;
			mStackTimer = 0;
			mElapsed = 0;
			mGravitationTimer = 0;
		}

		public override ObnerixCore.ObnerixCore.State UpdateState(int deltaTimeMs)
		{
			ObnerixCore.ObnerixCore.State nextState = ObnerixCore.ObnerixCore.State.statePuzzleSkill;

			switch (mState)
			{
				case InternalState.Apply: nextState = Apply(deltaTimeMs); break;
				case InternalState.LookForGap: nextState = LookForGap(deltaTimeMs); break;
				case InternalState.FallMino: nextState = FallMino(deltaTimeMs); break;
				case InternalState.Eliminate: nextState = Eliminate(deltaTimeMs); break;
				case InternalState.PushStack: nextState = PushStack(deltaTimeMs); break;
				case InternalState.Gravity: nextState = Gravity(deltaTimeMs); break;
			}

			return nextState;
		}

		private ObnerixCore.ObnerixCore.State Apply(int deltaTimeMs)
		{
			mMatrix.NotifyObservers((int)MatrixStatus.StatusFlag.needResetView);
			mState = InternalState.LookForGap;
			return ObnerixCore.ObnerixCore.State.statePuzzleSkill;
		}

		/// <summary>
		/// Scans rows downward from the top block row, and each row left to right, so the highest
		/// gap is chosen, leftmost within its row. Which empty cells count as gaps is decided by
		/// GetMatrixCellGapType.
		/// </summary>
		private ObnerixCore.ObnerixCore.State LookForGap(int deltaTimeMs)
		{
			// 積み終わりに到達していたら終了
			if (mMatrix.IsAllCleared() || mGapCount >= mFillGapNum || QuestMatrixUtils.IsOnlyLineStackInMatrix(mMatrix))
			{
				SkillEnd();
				return ObnerixCore.ObnerixCore.State.stateFalling;
			}

			// 上から一段ずつ探していく
			int topRow = MatrixUtils.GetTopMinoRow(mMatrix);
			bool isFind = false;
			for (int row = topRow; row >= 0 && !isFind; --row)
			{
				if (MatrixAnalyser.AnalyseRow(mMatrix, row, MatrixAnalyser.RowPattern.rowPatternStock))
				{
					// すでにLINEスタックが積まれているならば列は調べない
					continue;
				}
				for (int col = 0; col < mMatrix.GetNumColumns() && !isFind; ++col)
				{
					Mino mino = mMatrix.GetAt(col, row);
					if (mino == null)
					{
						// 空きがあったなら、その場所が穴かどうかをチェックする
						MatrixUtils.MatrixCellGapType gapType = MatrixUtils.GetMatrixCellGapType(mMatrix, col, row);
						if (gapType != MatrixUtils.MatrixCellGapType.gapNone)
						{
							// 穴が開いていたなら、落下地点として確定
							mTargetGap = new ObnerixUtils.Coord2i(col, row);
							mValidTargetGap = true;
							isFind = true;
						}
					}
				}
			}

			// 空きがない場合
			if (!isFind)
			{
				// 何も出来なかったので終了させる意味で「終わり」判定にする
				SkillEnd();
				return ObnerixCore.ObnerixCore.State.stateFalling;
			}

			// 穴の上にあるブロックを全て浮遊落下モードにする
			for (int i = mTargetGap.mY; i < mMatrix.GetNumRows(); ++i)
			{
				Mino mino = mMatrix.GetAt(mTargetGap.mX, i);
				if (mino != null)
				{
					// Stock blocks are left unflagged, so FallMino never moves them.
					if (mino.GetMinoType() != MinoType.Type.stock)
					{
						mino.SetFreeFalling(true);
					}
				}
			}

			mState = InternalState.FallMino;
			return ObnerixCore.ObnerixCore.State.statePuzzleSkill;
		}

		public ObnerixCore.ObnerixCore.State FallMino(int deltaTimeMs)
		{
			ObnerixCore.ObnerixCore.State nextState = ObnerixCore.ObnerixCore.State.statePuzzleSkill;

			// Guards against reaching this step without a chosen gap; LookForGap ends the skill
			// itself when it finds none.
			if (!mValidTargetGap)
			{
				SkillEnd();
				return ObnerixCore.ObnerixCore.State.stateFalling;
			}

			bool fixMino = true;
			mElapsed += deltaTimeMs;
			if (mElapsed >= mMinoFallTime)
			{
				mElapsed -= mMinoFallTime;

				// Scanning from row 0 upward moves lower flagged blocks first. A block directly
				// above one that just moved can follow it in the same tick, so the column drops
				// one row per step.
				for (int i = 0; i < mMatrix.GetNumRows(); ++i)
				{
					Mino mino = mMatrix.GetAt(mTargetGap.mX, i);
					if (mino != null)
					{
						if (mino.IsFreeFalling())
						{
							if (MatrixUtils.CanMinoFall(mMatrix, mTargetGap.mX, i))
							{
								MatrixUtils.MoveMino(mMatrix, mTargetGap.mX, i, mTargetGap.mX, i - 1);
								fixMino = false;
							}
							else
							{
								// A block that cannot fall any further is unflagged, so it is not
								// tested again.
								mino.SetFreeFalling(false);
							}
						}
					}
				}

				// Resetting drops the remainder, so a long frame still moves blocks by at most one
				// row.
				mElapsed = 0;
				mMatrix.NotifyObservers((int)MatrixStatus.StatusFlag.needCheckClearable);

				// 落下するミノがなかったら
				if (fixMino)
				{
					++mGapCount;
					mState = InternalState.Eliminate;
				}
			}
			return nextState;
		}

		/// <summary>
		/// A pass with no clear does not end the skill; it goes back to LookForGap for the next
		/// gap.
		/// </summary>
		private ObnerixCore.ObnerixCore.State Eliminate(int deltaTimeMs)
		{
			ObnerixCore.ObnerixCore.State nextState = ObnerixCore.ObnerixCore.State.statePuzzleSkill;

			mLineClearInfo = new LineClearInfo();
			mLineClearInfo.CurrentColor = (Coloring.ID)mAttribute;
			mLineClearInfo.CurrentState = mEngine.GetState();
			if(QuestMatrixUtils.Eliminate(mMatrix, ref mLineClearInfo) > 0)
			{
				mEngine.LineClearCount = mLineClearInfo.LineCount;
				mState = InternalState.PushStack;
				mMatrix.NotifyObservers((int)MatrixStatus.StatusFlag.needCheckClearable);
			}
			else
			{
				mState = InternalState.LookForGap;
			}

			return nextState;
		}

		/// <summary>
		/// Trims one step every mMinoFallTime. It ends when TrimLineStack returns true or after
		/// LineClearCount steps. It then fills the stack with the cleared count in light blue and
		/// moves to Gravity instead of finishing.
		/// </summary>
		private ObnerixCore.ObnerixCore.State PushStack(int deltaTimeMs)
		{
			ObnerixCore.ObnerixCore.State nextState = ObnerixCore.ObnerixCore.State.statePuzzleSkill;
			mStackTimer += deltaTimeMs;
			if (mStackTimer >= mMinoFallTime)
			{
				mStackTimer -= mMinoFallTime;
				++mTrimCount;
				if (mMatrix.TrimLineStack(mLineClearInfo.TopRow) || mTrimCount >= mEngine.LineClearCount)
				{
					mMatrix.FillLineStack((int)mLineClearInfo.GetNumberOfLineCleared(), Coloring.ID.lightBlue);
					
					ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixCoreMessaging.StackEffectMessage.FinishStackEffect, null);
					mState = InternalState.Gravity;
					mStackTimer = 0;
					mTrimCount = 0;
				}

				mMatrix.NotifyObservers((int)MatrixStatus.StatusFlag.needCheckClearable);
			}

			return nextState;
		}

		/// <summary>
		/// Applies line gravity every mMinoFallTime and sends needGravity on each step. It returns
		/// to LookForGap only once ApplyLineGravity returns true.
		/// </summary>
		private ObnerixCore.ObnerixCore.State Gravity(int deltaTimeMs)
		{
			ObnerixCore.ObnerixCore.State nextState = ObnerixCore.ObnerixCore.State.statePuzzleSkill;
			mGravitationTimer += deltaTimeMs;
			if (mGravitationTimer >= mMinoFallTime)
			{
				mGravitationTimer -= mMinoFallTime;
				if (QuestMatrixUtils.ApplyLineGravity(mMatrix))
				{
                    mState = InternalState.LookForGap;
					mGravitationTimer = 0;
				}

				mMatrix.NotifyObservers((int)MatrixStatus.StatusFlag.needGravity);
			}
			return nextState;
		}

		/// <summary>
		/// StackAttribute is set whenever Eliminate has run at least once, because mLineClearInfo
		/// stays in place even after a pass with no clear.
		/// </summary>
		private void SkillEnd()
		{
			if(mEngine != null)
			{
				mEngine.ReturnToFallingState();
				mEngine.LineClearCount = 0;
				mEngine.mScoreSystem.ResetListner();	// snipe系スキル対策
				if (mLineClearInfo != null)
				{
					mEngine.StackAttribute = (int)mLineClearInfo.CurrentColor;
				}
			}
			mStackTimer = 0;
			mTrimCount = 0;
			mGravitationTimer = 0;
			mLineClearInfo = null;
			IsDone = true;
		}
	}
}
