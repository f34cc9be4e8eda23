using DRASANEX;

namespace DRASANEX.ObnerixCore
{
	/// <summary>
	/// A fixed-capacity set of minos belonging to one group, stored packed from index 0.
	/// </summary>
	public class MinoGroup
	{
		public MinoGroup(sbyte capacity = 4)
		{
			this.mMinos    = null;
			this.mCapacity = capacity;
			this.mMinoCount = 0;
			this.mMinos    = new Mino[this.mCapacity];
			this.Reset();
		}
		
		// Return the amount of Mino in the group
		public sbyte GetMinoCount()
		{
			return (this.mMinoCount);
		}
		
		// Search a specific Mino and return its position in the group
		public sbyte Find(Mino mino)
		{
			for (int idx = 0; idx < this.mMinoCount; idx++)
			{
				if (this.mMinos[idx] == mino)
				{
					// Identity is by reference, not by value.
					return (sbyte)idx;
				}
			}
			return -1;
		}
		
		// Determine if the group contains the Mino as parameter
		public bool IsFound(Mino mino)
		{
			// The index returned by Find is -1 or below the count, so this is true exactly when
			// the mino is in the group.
			return (this.IsValidIndex(this.Find( mino )));
		}
		
		// Return the Mino at position idx in the group
		public Mino Get( sbyte idx )
		{
			return (this.mMinos[idx]);
		} 

		// Add a new Mino to the group
		public void Add( Mino mino )
		{
			// No capacity check is made. Adding to a full group indexes past the array.
			this.mMinos[this.mMinoCount] = mino;
			++this.mMinoCount;
		}

		// Remove the Mino from the group
		public void Remove( Mino mino )
		{
			sbyte idx = this.Find(mino);
			if (idx != -1)
			{
				this.mMinos[idx] = null;
				// Each later mino shifts down one slot to keep the array packed with no gaps.
				for (int i = idx + 1; i < this.mMinoCount; i++)
				{
					// Shifting 1 by 1
					if (this.mMinos[i] != null)
					{
						this.mMinos[i - 1] = this.mMinos[i];
						this.mMinos[i] = null;
					}
				}
				--this.mMinoCount;
			}
		}
		
		// Determine if there is any Mino in the group
		public bool IsEmpty()
		{
			return (this.mMinoCount == 0);
		}
		
		// Determine if the group is full
		public bool IsFull()
		{
			return (this.mMinoCount == this.mCapacity);
		}
		
		// Determine if the position is valid
		public bool IsValidIndex( sbyte pos )
		{
			return ((pos >= 0) && (pos < this.mCapacity));
		}
		
		// Reset the group
		public void Reset()
		{
			// The slots are cleared and the count is reset, so a later Add writes from
			// index 0.
			for (int i = 0; i < this.mCapacity; i++)
			{
				this.mMinos[i] = null;
			}
			this.mMinoCount = 0;
		}
	
		// Members
		private Mino[] mMinos;
		private readonly sbyte mCapacity;
		private sbyte mMinoCount;
	}
}
