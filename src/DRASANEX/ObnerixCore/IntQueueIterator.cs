/*
 * Walks an IntQueue from front to rear by counting an offset from the queue's current front index.
 */
namespace DRASANEX.ObnerixCore
{
	public class IntQueueIterator
	{
		private readonly IntQueue mQueue;
		private int mCurrentIndex;
		
		public IntQueueIterator(IntQueue queue)
		{
			this.mQueue = queue;
			// Starting at -1 makes the first GetNext return the front element.
			this.mCurrentIndex = IntQueue.kInvalidValue;
		}
		
		public void Reset()
		{
			this.mCurrentIndex = IntQueue.kInvalidValue;
		}
		
		public int GetNext()
		{
			this.mCurrentIndex++;
			// The index wraps around the ring: with capacity 10, front 8 and size 3, the iterator
			// visits slots 8, 9 and 0.
			int index = (this.mQueue.GetFrontIndex() + this.mCurrentIndex) % this.mQueue.GetCapacity();
			return this.mQueue.GetElement(index);
		}
		
		public bool HasNext()
		{
			return (this.mCurrentIndex + 1) < this.mQueue.GetSize();
		}
	}
}
