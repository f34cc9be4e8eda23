/*
 * Counts pieces taken from the queue and pieces locked down, from two messages the constructor
 * subscribes to on the core messaging server. Each counted message notifies observers with
 * eIdTetriminoUpdate; Reset zeroes both counts without notifying.
 */
using DRASANEX.Messaging;

namespace DRASANEX.ObnerixCore
{
	public class TetriminoCountManager : Observable, IHandler
	{
		public enum Event
		{
			eIdTetriminoUpdate
		}

		int mTetriminoLockedDownCount;
		int mTetriminoDequeuedCount;

		///////////////////////////////////////////////

		public TetriminoCountManager()
		{
			mTetriminoLockedDownCount = 0;
			mTetriminoDequeuedCount = 0;

			ObnerixCoreMessaging.GetServer().AddHandler(this, (int)ObnerixCoreMessage.Id.eIdLockUpDone, false);
			ObnerixCoreMessaging.GetServer().AddHandler(this, (int)ObnerixCoreMessage.Id.eIdTetriminoDequeued, false);
		}

		///////////////////////////////////////////////

		public bool HandleMessage(int messageId, object pMessage)
		{
			if (messageId == (int)ObnerixCoreMessage.Id.eIdTetriminoDequeued)
			{
				mTetriminoDequeuedCount++;
				// Dequeues may run at most one ahead of lock-downs: with 3 locked and 4 dequeued,
				// another dequeue makes 5, exceeds 4 and is undone, yet observers are still
				// notified.
				if (mTetriminoDequeuedCount > mTetriminoLockedDownCount + 1)
				{
					mTetriminoDequeuedCount--;
				}
				NotifyObservers((int)Event.eIdTetriminoUpdate);
			}
			else if (messageId == (int)ObnerixCoreMessage.Id.eIdLockUpDone)
			{
				mTetriminoLockedDownCount++;
				NotifyObservers((int)Event.eIdTetriminoUpdate);
			}

			// Returns false for every message.
			return false;
		}

		///////////////////////////////////////////////

		public int GetTetriminoLockedDownCount()
		{
			return mTetriminoLockedDownCount;
		}

		///////////////////////////////////////////////

		public int GetTetriminoDequeuedCount()
		{
			return mTetriminoDequeuedCount;
		}


		///////////////////////////////////////////////

		public virtual void Reset()
		{
			mTetriminoLockedDownCount = 0;
			mTetriminoDequeuedCount = 0;
		}
	}
}
