using System.Collections.Generic;

namespace DRASANEX.ObnerixCore
{
	/// <summary>
	/// Iterates a Queue&lt;T&gt; from its front, reading the backing array through the public
	/// accessors.
	/// </summary>
	public class QueueIterator< T > where T : new()
	{
		private readonly Queue< T > mQueue;
		private int mCurrentIndex;
		
		// Constructor  
		public QueueIterator( Queue< T > queue )
		{
			this.mQueue   = queue;
			this.mCurrentIndex = Queue< T >.kInvalidValue;
		}
		
		// Resets the position in the queue.  
		public void Reset()
		{
			this.mCurrentIndex = Queue< T >.kInvalidValue;
		}
		
		// Returns the next element in a queue.  
		public T GetNext()
		{
			this.mCurrentIndex++;
			// With front 9, capacity 10 and offset 2, this reads slot 1.
			int index = (this.mQueue.FrontIndex + this.mCurrentIndex) % this.mQueue.Capacity;
			return this.mQueue.Elements[index];
		}
		
		// Determines if there is a next element in a queue.  
		public bool HasNext()
		{
			return (this.mCurrentIndex + 1) < this.mQueue.Size;
		}
	}
}
