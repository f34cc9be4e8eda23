using UnityEngine;

namespace DRASANEX.ObnerixCore
{
	/// <summary>
	/// Fixed-capacity circular queue of ints; slots not holding a live element carry kInvalidValue.
	/// </summary>
	public class IntQueue
	{
		public const int kInvalidValue = -1;

		//---------------------------------------------------------//  
		//  Constructors
		//---------------------------------------------------------//  
		public IntQueue(int capacity = 10)
		{
			this.mElements  = null;
			this.mFrontIndex = 0;
			this.mRearIndex  = -1;
			this.mSize       = 0;
			this.mCapacity   = capacity;
			// Rear starts one slot behind front, so the first Enqueue wraps it to index 0. With
			// capacity 10: (9 + 1) % 10 = 0.
			this.mRearIndex  = capacity - 1;
			this.mElements = new int[this.mCapacity];
			// Every slot starts as kInvalidValue, so an empty slot read through Peek or GetElement
			// returns -1 rather than 0.
			this.ClearArray(this.mElements, this.mCapacity);
			Debug.Log("----------IntQueue size" + this.mCapacity);
		}

		//---------------------------------------------------------//  
		//  Destructor - user should call Queue.destruct explicitly 
		//---------------------------------------------------------//  
		public virtual void Destruct()
		{
			if (this.mElements != null)
			{
				this.mElements = null;
			}
		}

		//---------------------------------------------------------//  
		//  Enqueue.  
		//  Puts a new element in the queue.  
		//---------------------------------------------------------//  
		public bool Enqueue(int element)
		{
			// Enqueue never overwrites. On a full queue it returns false and the element is not
			// stored.
			if (this.IsFull())
			{
				return false;
			}
			
			// Add new element  
			++(this.mSize);
			// The rear index wraps modulo capacity. With capacity 3 and rear 2, the next element
			// goes to slot 0.
			this.mRearIndex = (this.mRearIndex + 1) % this.mCapacity;
			this.mElements[this.mRearIndex] = element;
			
			return true;
		}
		
		//---------------------------------------------------------//  
		//  Dequeue.  
		//  Removes an element from the queue.
		//  If the queue is empty, we return -1.
		//---------------------------------------------------------//  
		public int Dequeue()
		{
			// On an empty queue this returns -1, which cannot be told apart from a stored -1.
			if (this.IsEmpty())
			{
				return IntQueue.kInvalidValue;
			}
			--(this.mSize);
			int element = this.mElements[this.mFrontIndex];
			// The vacated slot is reset to kInvalidValue so it no longer shows the removed value.
			this.mElements[this.mFrontIndex] = IntQueue.kInvalidValue;
			this.mFrontIndex = (this.mFrontIndex + 1) % this.mCapacity;
			return element;
		}
		
		//---------------------------------------------------------//  
		//  Checks whether the queue is empty or not.  
		//---------------------------------------------------------//  
		public bool IsEmpty()
		{
			return this.mSize == 0;
		}
		
		//---------------------------------------------------------//  
		//  Checks whether the queue is full or not.  
		//---------------------------------------------------------//  
		public bool IsFull()
		{
			return this.mSize == this.mCapacity;
		}
		
		//---------------------------------------------------------//  
		//  Find( int )  
		//  Returns 0 if the element is not found.  
		//  Returns an element's index +1 if found.  
		//---------------------------------------------------------//  
		public int Find(int element)
		{
			// The result is the 1-based position counted from the front, not the array slot. 0
			// means not found.
			int ret = 0;
			int n = this.mFrontIndex;
			for (int i = 0; i < this.mSize; i++)
			{
				if (this.mElements[n] == element)
				{
					ret = i + 1;
					break;
				}
				n = (n + 1) % this.mCapacity;
			}
			return ret;
		}
		
		//---------------------------------------------------------//  
		//  Kind of like a "PEEK" function...  
		//  It returns the first element of the queue.  
		//---------------------------------------------------------//  
		public int Peek()
		{
			// No emptiness check is made here. On an empty queue this returns whatever the front
			// slot holds, normally kInvalidValue.
			return this.mElements[this.mFrontIndex];
		}
		
		//---------------------------------------------------------//  
		//  Get Queue's current number of elements.  
		//---------------------------------------------------------//  
		public int GetSize()
		{
			return this.mSize;
		}
		
		//---------------------------------------------------------//  
		//  Get Queue's capacity  
		//---------------------------------------------------------//  
		public int GetCapacity()
		{
			return this.mCapacity;
		}

		public int GetFrontIndex()
		{
			return this.mFrontIndex;
		}

		/// <summary>
		/// The index is a raw array slot, not a position from the front. The bound is checked
		/// against the capacity, not the size.
		/// </summary>
		public int GetElement(int index)
		{
			if (this.mCapacity <= index)
			{
				return IntQueue.kInvalidValue;
			}
			return this.mElements[index];
		}
		
		//---------------------------------------------------------//  
		//  Resize the queue.  
		//  It can increase or decrease the queue's size.  
		//  ** NOTE ** Newly created empty entries are filled  
		//  with InvalidValue  
		//  
		//---------------------------------------------------------//  
		public void Resize(int newCapacity)
		{
			// Init a temporary array of the new size.  
			int[] temp    = new int[newCapacity];
			this.ClearArray(temp, newCapacity);

			// Copy elements over  
			int index = 0;
			// Draining with Dequeue empties the old array. Copied elements land from slot 0
			// upward.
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
			temp             = null;
		}

		public void ClearArray(int[] pArray, int size)
		{
			for(int i = 0; i<size;i++)
			{
				pArray[i] = IntQueue.kInvalidValue;
			}
		}
		
		// Queue's Data Members  
		private int[] mElements;
		private int mFrontIndex;
		private int mRearIndex ;
		private int mSize;
		private int mCapacity;
	}
}
