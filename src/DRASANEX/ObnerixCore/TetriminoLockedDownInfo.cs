/*
 * Snapshot of one locked-down piece: its TetriminoResult plus the back-to-back flag, combo count
 * and cascade level given at construction. No member changes these values afterwards; they are
 * only read through the getters.
 */
namespace DRASANEX.ObnerixCore
{
	public class TetriminoLockedDownInfo
	{
		readonly TetriminoResult mTetriminoResults;
		bool mIsInBackToBackSequence;
		short mComboCount;
		int mCascadeLevel;

		///////////////////////////////////////////////

		public TetriminoLockedDownInfo(TetriminoResult tetriminoResults, bool isABackToBackSequence, short comboCount, int cascadeLevel)
		{
			mTetriminoResults = tetriminoResults;
			mIsInBackToBackSequence = isABackToBackSequence;
			mComboCount = comboCount;
			mCascadeLevel = cascadeLevel;
		}

		///////////////////////////////////////////////

		public TetriminoResult GetTetriminoResult()
		{
			return mTetriminoResults;
		}

		///////////////////////////////////////////////

		public bool IsABackToBackMove()
		{
			// Needs both an active streak and at least one cleared line, so a non-clearing piece
			// during a streak gives false here while IsInBackToBackSequence stays true.
			return (mIsInBackToBackSequence && mTetriminoResults.mLineClearedCount > 0);
		}

		///////////////////////////////////////////////

		public bool IsInBackToBackSequence()
		{
			return mIsInBackToBackSequence;
		}

		///////////////////////////////////////////////

		public short GetComboCount()
		{
			return mComboCount;
		}

		///////////////////////////////////////////////

		public int GetCascadeLevel()
		{
			return mCascadeLevel;
		}
	}
}
