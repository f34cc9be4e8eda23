/*
 * Implements normal gravity for grouped minos. A group falls as a unit, and it may also rest on
 * another group that is itself still marked as falling. MarkFreeFallingMinos works out one verdict
 * per group in mGroupFallState, rescanning a row until its verdicts settle, and then copies the
 * verdicts onto each mino's free-falling flag. ApplyGravity moves flagged minos down one row per
 * call, and CanAtLeastOneMinoFall reads those flags, so it reflects the last marking pass. The
 * casts require a GroupMatrix.
 */
using DRASANEX;
using UnityEngine;

namespace DRASANEX.ObnerixCore
{
	public class NormalGravityImpl : IGravityImpl
	{
		public NormalGravityImpl(int numCols, int numRows)
		{
			// There is one flag per possible group id, sized as columns times rows; Reset
			// reallocates the array if the matrix size changes.
			this.mMaxGroups       = numCols * numRows;
			this.mGroupFallState = null;
			this.mGroupFallState = new bool[this.mMaxGroups];
		}

		#region IGravity overrides
		public void MarkFreeFallingMinos(Matrix matrix)
		{
			int row     = 0;
			int col     = 0;

			// initialize all groups to fall state
			for (row = 0; row < this.mMaxGroups; row++)
			{
				this.mGroupFallState[row] = true;
			}
			// parse the matrix, update group state if corresponding mino is in the falling state
			row = 0;
			// Rows are handled bottom first, since row 0 is the floor, as CanMinoFall's row >= 1
			// test shows.
			while (row < matrix.GetNumRows())
			{
				bool updated = false;
				for (col = 0; col < matrix.GetNumColumns(); col++) 
				{
					Mino mino = matrix.GetAt(col, row);
					if (mino != null)
					{
						short groupId = mino.GetGroupID();
						if (groupId != -1)
						{
							bool canFall = this.CanMinoFall((GroupMatrix)matrix, col, row);

							// Remember whether the state of a group changed on this row
							updated = ((this.mGroupFallState[groupId] != (this.mGroupFallState[groupId] && canFall)) 
							           || updated);
							// Flags only ever flip from true to false, and every rescan follows a
							// pass with at least one flip, so the number of rescans is bounded by
							// the number of groups.
							this.mGroupFallState[groupId] = this.mGroupFallState[groupId] && canFall;
						}
					}
				}

				// Scan the same row again while group states keep changing
				if (!updated)
				{
					// The row advances only after a pass with no change. A group cleared later in
					// the row may sit under a mino that was checked earlier in the same row, and
					// that mino's group relied on the cleared group still falling.
					row++;
				}
			}
			
			// apply falling state to affected minos
			for (row = 0; row < matrix.GetNumRows(); row++)
			{
				for (col = 0; col < matrix.GetNumColumns(); col++) 
				{
					Mino mino = matrix.GetAt(col, row);
					if (mino != null)
					{
						short groupId = mino.GetGroupID();
						// Ungrouped minos (id -1) never fall.
						mino.SetFreeFalling((groupId != -1) && this.mGroupFallState[groupId]);
					}
				}
			}
		}
		
		public virtual bool ApplyGravity(Matrix matrix)
		{
			int rowFrom, rowTo; 
			bool stable = true;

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
							MatrixUtils.MoveMino(matrix, col, rowFrom, col, rowTo);
						}
					}
				}
			}
			return stable;
		}
		
		public virtual bool IsLineClearPossibleAfterGravitation()
		{
			return true;
		}

		public virtual bool CanAtLeastOneMinoFall(Matrix matrix)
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
	
					// Uses the flags from the last MarkFreeFallingMinos instead of retesting the
					// cells, and counts only normal-type minos.
					if (currentMino != null 
					    && currentMino.GetMinoType() == MinoType.Type.normal
					    && currentMino.IsFreeFalling())
					{
						canAtLeastOneFall = true;
					}
				}
			}

			return canAtLeastOneFall;
		}
		
		public virtual void Reset(Matrix matrix)
		{
			// The array is reallocated only when the matrix cell count differs from the current
			// size.
			if (this.mMaxGroups != matrix.GetNumColumns() * matrix.GetNumRows())
			{
				this.mMaxGroups = matrix.GetNumColumns() * matrix.GetNumRows();
				this.mGroupFallState = new bool[this.mMaxGroups];
			}
			// Initialize all groups to fall state
			for (int i = 0; i < this.mMaxGroups; i++)
			{
				this.mGroupFallState[i] = true;
			}
		}
		#endregion;

		#region Helpers
		/// <summary>
		/// A mino can fall when it is above row 0 and the cell below it meets one of three
		/// conditions. That cell is empty and available, or it holds a member of the same group, or
		/// it holds a mino whose group is still marked as falling.
		/// </summary>
		protected virtual bool CanMinoFall(GroupMatrix matrix, int col, int row)
		{
			Mino mino      = matrix.GetAt(col, row);
			Mino minoBelow = MatrixUtils.GetMino(matrix, col, row - 1); 
			short groupId = mino.GetGroupID();
			bool alreadyProcessed = false;
			if (minoBelow != null)
			{
				short currGroupId = minoBelow.GetGroupID();
				// Because flags start true, a group below that has not yet been ruled out on the
				// rows scanned so far counts as falling.
				alreadyProcessed = (currGroupId != -1) && this.mGroupFallState[currGroupId];
			}

			return ((row >= 1)
			        && ((minoBelow == null) && matrix.IsCellAvailable(col, row - 1)
			            ||
			            ((minoBelow != null) && matrix.GetGroup(groupId).IsFound(minoBelow))
			            || alreadyProcessed));
		}
		#endregion
		#region Data members
		protected int mMaxGroups;
		protected bool[] mGroupFallState;
		#endregion
	}
}
