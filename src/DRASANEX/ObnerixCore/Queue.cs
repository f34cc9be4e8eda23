using System;
using System.Collections.Generic;

namespace DRASANEX.ObnerixCore
{
	/// <summary>
	/// Generic version of the fixed-capacity circular queue. Unused slots hold default(T) instead
	/// of a sentinel.
	/// </summary>
	public class Queue< T > where T : new()
	{
		public const int kInvalidValue = -1;
		
		// Constructor  
		public Queue( int capacity = 10 )
		{
			this.mElements   = null;
			this.mFrontIndex = 0;
			this.mRearIndex  = -1;
			this.mSize       = 0;
			this.mCapacity   = capacity;
			// Rear starts at capacity - 1 so the first Enqueue wraps it to slot 0.
			this.mRearIndex  = capacity - 1;
			this.mElements   = new T[this.mCapacity];
		}
		
		// Enqueue  
		public bool Enqueue( T element )
		{
			if (this.IsFull())
			{
				return false;
			}
			
			// Add new element  
			++(this.mSize);
			this.mRearIndex = (this.mRearIndex + 1) % this.mCapacity;   // update rear  
			this.mElements[this.mRearIndex] = element;
			
			return true;
		}
		
		// Dequeue  
		public T Dequeue()
		{
			if (this.IsEmpty())
			{
				// On an empty queue this returns default(T). Unlike IntQueue, the dequeued slot is
				// not cleared.
				return default(T);
			}

			--(this.mSize);
			T element = this.mElements[this.mFrontIndex];
			this.mFrontIndex = (this.mFrontIndex + 1) % this.mCapacity; // update front
			return element;
		}
		
		// Is empty  
		public bool IsEmpty()
		{
			return(this.mSize == 0);
		}
		
		// Is full  
		public bool IsFull()
		{
			return(this.mSize == this.mCapacity);
		}
		
		// Find - Returns 0 if the element is not found.  
		// Returns an element's index +1 if found.  
		public int Find( T element )
		{
			int ret = 0;
			int n = this.mFrontIndex;
			for (int i = 0; i < this.mSize; i++)
			{
				// Equals is called on the stored element, so a null reference stored in the queue
				// throws here.
				if (this.mElements[n].Equals(element))
				{
					ret = i + 1;
					break;
				}
				
				n = (n + 1) % this.mCapacity;
			}
			
			return ret;
		}
		
		// Kind of like a "PEEK" function... it returns the first element  
		// in the queue.      
		public T Peek()
		{
			return(this.mElements[this.mFrontIndex]);
		}
		
		// Get Queue size  
		public int GetSize()
		{
			return(this.mSize);
		}
		
		// Get Queue capacity  
		public int GetCapacity()
		{
			return(this.mCapacity);
		}

		// Resize  
		public void Resize( int newCapacity )
		{
			T[] temp = new T[newCapacity];
			
			// Copy elements over  
			int index = 0;
			// Elements are copied in order starting at slot 0, and front is set to 0 to match.
			while (!this.IsEmpty())
			{
				temp[index++] = this.Dequeue();
			}
			
			// Update indicies  
			this.mFrontIndex = 0;
			this.mRearIndex  = index - 1;
			this.mSize       = index;
			this.mCapacity   = newCapacity;
			this.mElements   = null;
			this.mElements   = temp;
			temp           = null;
		}

		/// <summary>
		/// Exposes the backing array directly. Callers see raw slots, including stale ones outside
		/// the live range.
		/// </summary>
		public T[] Elements
		{
			get{
				return(this.mElements);
			}
		}

		public int FrontIndex
		{
			get{
				return(this.mFrontIndex);
			}
		}

		public int RearIndex
		{
			get{
				return(this.mRearIndex);
			}
		}

		public int Size
		{
			get{
				return(this.mSize);
			}
		}

		public int Capacity
		{
			get{
				return(this.mCapacity);
			}
		}

		// Data Members  
		private T[] mElements;
		private int mFrontIndex;
		private int mRearIndex ;
		private int mSize;
		private int mCapacity;
	}
}
