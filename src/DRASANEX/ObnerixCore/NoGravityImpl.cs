/*
 * Implements no-gravity mode, where only whole empty rows are collapsed and groups never fall on
 * their own. Marking flags every mino in a non-empty row above the first empty row. ApplyGravity
 * shifts such rows down one step, and the line-clear and can-fall queries always answer false.
 */
namespace DRASANEX.ObnerixCore
{
	public class NoGravityImpl : IGravityImpl
	{
		#region IGravity overrides
		public void MarkFreeFallingMinos(Matrix matrix)
		{
			bool emptyMatrix = false;
			
			for (int rowFrom = 0; rowFrom < matrix.GetNumRows(); rowFrom++)
			{
				if (MatrixAnalyser.AnalyseRow(matrix, rowFrom, MatrixAnalyser.RowPattern.rowPatternEmpty))
				{
					// Once any empty row is seen, every mino in a later non-empty row is flagged
					// as falling; minos in rows below the first empty row are flagged as not
					// falling.
					emptyMatrix = true;
				}
				else
				{
					for (int col = 0; col < matrix.GetNumColumns(); col++)
					{
						Mino mino = matrix.GetAt(col, rowFrom);
						if (mino != null)
						{
							mino.SetFreeFalling(emptyMatrix);
						}
					}
				}
			}	
		}
		
		public bool ApplyGravity(Matrix matrix)
		{
			int emptyRow = 0;
			int rowTo = 0;
			for (int rowFrom = 0; rowFrom < matrix.GetNumRows(); rowFrom++)
			{
				if (MatrixAnalyser.AnalyseRow(matrix, rowFrom, MatrixAnalyser.RowPattern.rowPatternEmpty))
				{ 
					emptyRow++;
				}
				else
				{
					if (emptyRow > 0)
					{
						// rowTo keeps the number of empty rows seen at the time of the most recent
						// shift.
						rowTo = emptyRow;
						for (int col = 0; col < matrix.GetNumColumns(); col++) 
						{
							// Each non-empty row that follows an empty one moves down only one row
							// per call.
							MatrixUtils.MoveMino(matrix, col, rowFrom, col, rowFrom-1);
						}
					}
				}
			}
			// True when nothing was shifted, or when the last shift had at most one empty row
			// beneath it. With rows 0 and 1 empty and row 2 filled, rowTo is 2 and the call
			// returns false.
			return (rowTo <= 1);
		}
		
		// For no gravity, we do not need to bother to clear lines
		// after the application of the gravity.
		public bool IsLineClearPossibleAfterGravitation()
		{
			return false;
		}

		public bool CanAtLeastOneMinoFall(Matrix matrix)
		{
			return false;
		}

		public void Reset(Matrix matrix)
		{
			// Nothing
		}
		#endregion
	}
}
