using DRASANEX.ObnerixCore;

namespace DRASANEX.ObnerixQuest
{
	/// <summary>
	/// Row helpers of the quest matrix. Row 0 is the bottom; stock rows lie from row 0 upward and
	/// are never cleared as lines.
	/// </summary>
	public class QuestMatrixUtils
	{
		/// <summary>
		/// Records every full row that is not a stock row, highest first, and returns their count.
		/// The matrix is not changed.
		/// </summary>
		public static int ClearLineDetect(Matrix matrix, ref LineClearInfo lineClearInfo)
		{
			if (lineClearInfo == null)
			{
				lineClearInfo = new LineClearInfo();
			}
			else if (!lineClearInfo.IsEmpty())
			{
				lineClearInfo.Reset();
			}

			for (int row = matrix.GetNumRows() - 1; row >= 0; --row)
			{
				if (MatrixAnalyser.AnalyseRow(matrix, row, MatrixAnalyser.RowPattern.rowPatternFull) &&
					!MatrixAnalyser.AnalyseRow(matrix, row, MatrixAnalyser.RowPattern.rowPatternStock))
				{
					lineClearInfo.AddLineCleared(row);
				}
			}
			return lineClearInfo.LineCount;
		}

		/// <summary>
		/// Detects the full rows and empties them; the rows above are not moved.
		/// </summary>
		public static int Eliminate(Matrix matrix, ref LineClearInfo lineClearInfo)
		{
			int count = ClearLineDetect(matrix, ref lineClearInfo);
			if (count > 0)
			{
				matrix.ClearLines(lineClearInfo);
			}
			return count;
		}

		/// <summary>
		/// One step of line gravity: everything above the lowest empty row that has minos above
		/// it moves down one row. Returns true when no such gap is left.
		/// </summary>
		public static bool ApplyLineGravity(Matrix matrix)
		{
			int top = MatrixUtils.GetTopMinoRow(matrix);
			for (int row = 0; row < top; ++row)
			{
				if (MatrixAnalyser.AnalyseRow(matrix, row, MatrixAnalyser.RowPattern.rowPatternEmpty))
				{
					for (int r = row + 1; r <= top; ++r)
					{
						for (int col = 0; col < matrix.GetNumColumns(); ++col)
						{
							MatrixUtils.MoveMino(matrix, col, r, col, r - 1);
						}
					}
					// Done once the rows moved down leave no gap below the top row.
					return !HasGap(matrix);
				}
			}
			return true;
		}

		private static bool HasGap(Matrix matrix)
		{
			int top = MatrixUtils.GetTopMinoRow(matrix);
			for (int row = 0; row < top; ++row)
			{
				if (MatrixAnalyser.AnalyseRow(matrix, row, MatrixAnalyser.RowPattern.rowPatternEmpty))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// True when every mino left in the matrix belongs to a stock row (also when it is empty).
		/// </summary>
		public static bool IsOnlyLineStackInMatrix(Matrix matrix)
		{
			for (int row = 0; row < matrix.GetNumRows(); ++row)
			{
				if (!MatrixAnalyser.AnalyseRow(matrix, row, MatrixAnalyser.RowPattern.rowPatternEmpty) &&
					!MatrixAnalyser.AnalyseRow(matrix, row, MatrixAnalyser.RowPattern.rowPatternStock))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Number of rows holding minos, stock rows left out.
		/// </summary>
		public static int GetPlacedMinoRowCount(Matrix matrix)
		{
			int count = 0;
			for (int row = 0; row < matrix.GetNumRows(); ++row)
			{
				if (!MatrixAnalyser.AnalyseRow(matrix, row, MatrixAnalyser.RowPattern.rowPatternEmpty) &&
					!MatrixAnalyser.AnalyseRow(matrix, row, MatrixAnalyser.RowPattern.rowPatternStock))
				{
					++count;
				}
			}
			return count;
		}

		/// <summary>
		/// Number of rows holding minos above the visible half of the matrix.
		/// </summary>
		public static int GetPlacedOutOfLineRowCount(Matrix matrix)
		{
			int count = 0;
			for (int row = matrix.GetNumRows() / 2; row < matrix.GetNumRows(); ++row)
			{
				if (!MatrixAnalyser.AnalyseRow(matrix, row, MatrixAnalyser.RowPattern.rowPatternEmpty))
				{
					++count;
				}
			}
			return count;
		}

		/// <summary>
		/// A seed made from the field's contents, so that every player with the same field draws
		/// the same random sequence. With withStock false the stock rows are left out.
		/// </summary>
		public static int GetMatrixSeed(Matrix matrix, bool withStock)
		{
			uint seed = 2166136261;
			for (int row = 0; row < matrix.GetNumRows(); ++row)
			{
				if (!withStock && MatrixAnalyser.AnalyseRow(matrix, row, MatrixAnalyser.RowPattern.rowPatternStock))
				{
					continue;
				}
				for (int col = 0; col < matrix.GetNumColumns(); ++col)
				{
					Mino mino = matrix.GetAt(col, row);
					uint cell = (mino == null) ? 0u : (uint)(1 + (int)mino.GetMinoType());
					seed = (seed ^ cell) * 16777619;
				}
			}
			// 0 is left out, since a seed of 0 keeps the generator's current seed.
			int result = (int)(seed & 0x7fffffff);
			return result == 0 ? 1 : result;
		}
	}
}
