/*
 * Implements cascade gravity. Each group of minos falls as a unit, but only when every one of its
 * minos has either free space or a member of the same group directly below it.
 * MarkFreeFallingMinos works out one verdict per group in mGroupFallState and then copies it onto
 * each mino's free-falling flag. ApplyGravity then moves every flagged mino down one row and
 * reports whether nothing moved. CanAtLeastOneMinoFall tests the cells directly rather than
 * reading the flags, and the matrix passed in must be a GroupMatrix because of the casts.
 */
namespace DRASANEX.ObnerixCore
{
	public class CascadeGravityImpl : IGravityImpl
	{
		public CascadeGravityImpl(int numCols, int numRows)
		{
			// There is one fall flag per possible group id, sized as columns times rows, so a 10 x
			// 40 matrix gives 400 slots; every group id found in the matrix must stay below that
			// count.
			this.mMaxGroups = numCols * numRows;
			this.mGroupFallState = null;
			this.mGroupFallState = new bool[this.mMaxGroups];
		}

		#region IGravity overrides
		public void MarkFreeFallingMinos(Matrix matrix)
		{
			int i = 0;
			// Every group starts as falling, and a mino can only clear its own group's flag, so a
			// group ends true only if all of its minos can fall.
			for (; i < this.mMaxGroups; i++)
			{
				this.mGroupFallState[i] = true;
			}
			for (i = 0; i < matrix.GetNumRows(); i++)
			{
				for(int j = 0; j < matrix.GetNumColumns(); j++) 
				{
					Mino mino = matrix.GetAt(j, i);
					if (mino != null)
					{
						// is there anything there ?
						short groupId = mino.GetGroupID();
						if (groupId != -1)
						{
							// The && keeps a group false once any member is blocked. For example,
							// a vertical pair with a locked mino under its lower half is marked
							// false, even though the upper half sits on its own group mate.
							this.mGroupFallState[groupId] = (this.mGroupFallState[groupId] && this.CanMinoFall((GroupMatrix)matrix, j, i));
						}
					}
				}
			}
			
			for (i = 0; i < matrix.GetNumRows(); i++)
			{
				for(int j = 0; j < matrix.GetNumColumns(); j++) 
				{
					Mino mino = matrix.GetAt(j, i);
					if (mino != null)
					{
						short groupId = mino.GetGroupID();
						// Minos without a group (id -1) are never marked as falling.
						mino.SetFreeFalling((groupId != -1) && this.mGroupFallState[groupId]);
					}
				}
			}
		}
		
		public bool ApplyGravity(Matrix matrix)
		{
			bool stable = true;
			int rowFrom, rowTo;
			
			// Rows are visited from 0, the floor, upward. Within a group, the lower mino is
			// therefore moved before the one above it steps into its former cell.
			for (rowFrom = 0; rowFrom < matrix.GetNumRows(); rowFrom++)
			{
				for (int col = 0; col < matrix.GetNumColumns(); col++) 
				{
					Mino mino = matrix.GetAt(col, rowFrom);
					if (mino != null)
					{
						if (mino.IsFreeFalling())
						{
							stable = false;
							rowTo = rowFrom - 1;
							// Each flagged mino drops by exactly one row, so a longer fall takes
							// repeated calls.
							MatrixUtils.MoveMino(matrix, col, rowFrom, col, rowTo);
						}
					}
				}
			}
			
			return stable;
		}

		public bool IsLineClearPossibleAfterGravitation()
		{
			// In cascade gravity, it is always possible to clear lines after gravitation.
			return true;
		}

		public bool CanAtLeastOneMinoFall(Matrix matrix)
		{
			bool canAtLeastOneFall = false;
			int numRows = matrix.GetNumRows();
			int numCols = matrix.GetNumColumns();
			Mino currentMino = null;

			for (int rowFrom = 0; rowFrom < numRows && !canAtLeastOneFall; rowFrom++)
			{
				for (int col = 0; col < numCols && !canAtLeastOneFall; col++) 
				{
					currentMino = matrix.GetAt(col, rowFrom);
					
					if ((currentMino != null) 
					    && (currentMino.GetMinoType() == MinoType.Type.normal))
					{
						// Unlike MarkFreeFallingMinos, this tests a single mino rather than its
						// whole group, and it considers only normal-type minos; the scan stops at
						// the first mino that can fall.
						if (this.CanMinoFall((GroupMatrix)matrix, col, rowFrom))
						{
							canAtLeastOneFall = true;
						}
					}
				}
			}
			
			return canAtLeastOneFall;
		}

		public void Reset(Matrix matrix)
		{
			for (int i = 0; i < this.mMaxGroups; i++)
			{
				// This restores the all-falling starting state; the matrix argument is not used.
				this.mGroupFallState[i] = true;
			}
		}
		#endregion

		#region Helpers
		/// <summary>
		/// A mino can fall when it is above row 0 and the cell below it is either empty and
		/// available in the GroupMatrix, or holds a member of the same group.
		/// </summary>
		private bool CanMinoFall(GroupMatrix matrix, int col, int row)
		{
			Mino mino      = matrix.GetAt(col, row);
			Mino minoBelow = MatrixUtils.GetMino(matrix, col, row - 1);  
			short groupId = mino.GetGroupID();
			return ((row >= 1)
			        && ((minoBelow == null) && matrix.IsCellAvailable(col, row - 1)
			            ||
			            ((minoBelow != null) && matrix.GetGroup(groupId).IsFound(minoBelow))));
		}
		#endregion

		#region Data members
		private readonly int mMaxGroups;
		private bool[] mGroupFallState;
		#endregion
	}
}
