/*
 * Collects what happens to the current piece into one TetriminoResult by handling core messages:
 * rotation special move, hard and soft drop distances, the one-touch ghost percentage, lines
 * cleared and all-clear. The owner reads the accumulated result with GetResult and calls Reset to
 * start collecting again.
 */
using DRASANEX.Messaging;

namespace DRASANEX.ObnerixCore
{
	public class ScoreListener : IHandler
	{
		TetriminoResult mAccumulator = new TetriminoResult();

		///////////////////////////////////////////////

		public bool HandleMessage(int messageId, object pMessage)
		{
			// Unlisted ids are ignored. Four cases expect pMessage to be a MessageParam<int>; the
			// line-cleared case unwraps it with LineClearInfo.VoidPtrToLineClearInfo and keeps
			// only the count.
			ObnerixCoreMessage.Id id = (ObnerixCoreMessage.Id)messageId;

			switch (id)
			{
				case ObnerixCoreMessage.Id.eIdRotationSpecialMove:
					OnSpecialRotationMove(((MessageParam<int>)pMessage).Param);
					break;
				case ObnerixCoreMessage.Id.eIdHardDrop:
					OnHardDrop(((MessageParam<int>)pMessage).Param);
					break;
				case ObnerixCoreMessage.Id.eIdSoftDrop:
					OnSoftDrop(((MessageParam<int>)pMessage).Param);
					break;
				case ObnerixCoreMessage.Id.eIdOneTouchGhostPercentageWhenSelected:
					OnOneTouchGhostSelected(((MessageParam<int>)pMessage).Param);
					break;
				case ObnerixCoreMessage.Id.eIdLineCleared:
					LineClearInfo lineClearInfo = LineClearInfo.VoidPtrToLineClearInfo(pMessage);
					OnLineCleared((int)lineClearInfo.GetNumberOfLineCleared());
					break;
				case ObnerixCoreMessage.Id.eIdIsAllCleared:
					OnAllClear();
					break;
			}

			// Returns false for every message id.
			return false;
		}

		///////////////////////////////////////////////

		public void Reset()
		{
			mAccumulator.Reset();
		}

		///////////////////////////////////////////////

		public TetriminoResult GetResult()
		{
			return mAccumulator;
		}

		///////////////////////////////////////////////

		private void OnLineCleared(int nbLines)
		{
			// Overwrites, so only the last line-clear message since Reset counts.
			mAccumulator.mLineClearedCount = nbLines;
		}

		///////////////////////////////////////////////

		private void OnAllClear()
		{
			mAccumulator.mIsAllClear = true;
		}

		///////////////////////////////////////////////

		private void OnSpecialRotationMove(int type)
		{
			mAccumulator.mRotationSpecialMove = (RotationSpecialMove.Type)type;
		}

		///////////////////////////////////////////////

		private void OnHardDrop(int nbLines)
		{
			mAccumulator.mHardDropped = true;
			// A later hard drop replaces the earlier distance, whereas soft drops add up: 2 then 3
			// soft-dropped lines give 5.
			mAccumulator.mHardDroppedLines = nbLines;
		}

		///////////////////////////////////////////////

		private void OnSoftDrop(int nbLines)
		{
			mAccumulator.mSoftDroppedLines += nbLines;
		}

		///////////////////////////////////////////////

		private void OnOneTouchGhostSelected(int percentage)
		{
			mAccumulator.mOneTouchGhostPercentageWhenSelected = percentage;
		}
	}
}
