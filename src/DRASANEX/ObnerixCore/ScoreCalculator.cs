/*
 * Tracks combo and back-to-back streak state across locked pieces, one TetriminoResult per Compute
 * call. Compute advances the cascade counter, updates the combo when combos are enabled, then
 * moves the back-to-back state according to lines cleared and the rotation special move; callers
 * read the state through the getters. OnCascadeDone and Reset put the cascade counter back to -1,
 * and Reset also restarts combo and back-to-back.
 */
namespace DRASANEX.ObnerixCore
{
	public class ScoreCalculator
	{
		BackToBack.Bonus mBackToBack;
		Combo.Bonus mCombo;
		short mComboCount;
		int mCascadeLevel;
		bool mIsUsingCombo;

		///////////////////////////////////////////////

		public ScoreCalculator(bool isUsingHardDrop = true, bool isUsingCombo = false, bool isUsingAllClearBonus = false)
		{
			mBackToBack = BackToBack.Bonus.first;
			mCombo = Combo.Bonus.first;
			mComboCount = 0;
			mCascadeLevel = -1;

			mIsUsingCombo = isUsingCombo;

			Reset();
		}

		///////////////////////////////////////////////

		public int Compute(TetriminoResult result, int level, bool isAllMatrixCleared = false)
		{
			// Starting from -1, the first call after construction, Reset or OnCascadeDone reports
			// cascade level 0, the next 1.
			mCascadeLevel++;
			int score = 0;

			#region Combo update
			if (mIsUsingCombo)
			{
				if (LineClearMove.IsALineClear((LineClearMove.Type)result.mLineClearedCount))
				{
					// mCombo starts at first, so the first clear after a reset already sets bonus
					// with count 1; further clears in a row raise the count to 2, 3 and so on, and
					// any result without a line clear drops back to first and 0.
					mCombo = (mCombo == Combo.Bonus.none) ? Combo.Bonus.first : Combo.Bonus.bonus;
					if (mCombo == Combo.Bonus.bonus)
					{
						mComboCount++;
					}
				}
				else
				{
					mCombo = Combo.Bonus.first;
					mComboCount = 0;
				}
			}
			#endregion

			#region Back to back
			// UpdateBackToBack turns none into first and anything else into bonus, so from the
			// reset state of first one qualifying clear sets bonus. Clears of 1 to 4 lines with no
			// special move qualify, as does a one-line mini T-spin; other special moves on 1 to 3
			// lines set first.
			if (result.mLineClearedCount == 4)
			{
				UpdateBackToBack();
			}
			else if (result.mLineClearedCount == 3)
			{
				if (result.mRotationSpecialMove == RotationSpecialMove.Type.none)
				{
					UpdateBackToBack();
				}
				else
				{
					SetBackToBack(BackToBack.Bonus.first);
				}
			}
			else if (result.mLineClearedCount == 2)
			{
				if (result.mRotationSpecialMove == RotationSpecialMove.Type.none)
				{
					UpdateBackToBack();
				}
				else
				{
					SetBackToBack(BackToBack.Bonus.first);
				}
			}
			else if (result.mLineClearedCount == 1)
			{
				if (result.mRotationSpecialMove == RotationSpecialMove.Type.none)
				{
					UpdateBackToBack();
				}
				else if (result.mRotationSpecialMove == RotationSpecialMove.Type.miniTSpin)
				{
					UpdateBackToBack();
				}
				else
				{
					SetBackToBack(BackToBack.Bonus.first);
				}
			}
			else
			{
				// With no lines cleared, a mini T-spin or no special move keeps none as none and
				// turns first or bonus into first, ending a streak; any other special move without
				// lines leaves the state unchanged.
				if (result.mRotationSpecialMove == RotationSpecialMove.Type.miniTSpin)
				{
					SetBackToBack((mBackToBack == BackToBack.Bonus.none) ? BackToBack.Bonus.none : BackToBack.Bonus.first);
				}
				else if (result.mRotationSpecialMove == RotationSpecialMove.Type.none)
				{
					SetBackToBack((mBackToBack == BackToBack.Bonus.none) ? BackToBack.Bonus.none : BackToBack.Bonus.first);
				}
			}
			#endregion

			return score;
		}

		///////////////////////////////////////////////

		public bool IsInABackToBackSequence()
		{
			return (mBackToBack == BackToBack.Bonus.bonus);
		}

		///////////////////////////////////////////////

		public short GetComboCount()
		{
			return mComboCount;
		}

		///////////////////////////////////////////////

		public BackToBack.Bonus GetBackToBack()
		{
			return mBackToBack;
		}

		///////////////////////////////////////////////

		public Combo.Bonus GetCombo()
		{
			return mCombo;
		}

		///////////////////////////////////////////////

		public int GetCascadeLevel()
		{
			return mCascadeLevel;
		}

		///////////////////////////////////////////////

		public void OnCascadeDone()
		{
			mCascadeLevel = -1;
		}

		///////////////////////////////////////////////

		public void Reset()
		{
			mBackToBack = BackToBack.Bonus.first;
			mCombo = Combo.Bonus.first;
			mComboCount = 0;
			mCascadeLevel = -1;
		}

		///////////////////////////////////////////////

		public void ResetBackToBack()
		{
			// Only an active streak drops to first; none and first stay as they are.
			SetBackToBack((mBackToBack == BackToBack.Bonus.bonus ? BackToBack.Bonus.first : mBackToBack));
		}

		///////////////////////////////////////////////

		private void UpdateBackToBack()
		{
			SetBackToBack(((mBackToBack == BackToBack.Bonus.none) ? BackToBack.Bonus.first : BackToBack.Bonus.bonus));
		}

		///////////////////////////////////////////////

		private void SetBackToBack(BackToBack.Bonus b)
		{
			mBackToBack = b;
		}
	}
}
