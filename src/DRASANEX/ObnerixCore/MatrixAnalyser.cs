/*
 * Tests one matrix row against a pattern: every cell empty, every cell filled, or at least one
 * mino of the garbage or stock type.
 */
using System;

namespace DRASANEX.ObnerixCore
{
	public class MatrixAnalyser
	{
		public enum RowPattern
		{
			rowPatternInvalid = -1,
			
			rowPatternEmpty = 0,
			rowPatternFull,
			rowPatternGarbageLine,
			
			rowPatternCount,
			
			/// <summary>
			/// rowPatternStock is declared after rowPatternCount, so it falls outside the range
			/// from 0 to rowPatternCount.
			/// </summary>
			rowPatternStock,
		}
		
		
		
		public MatrixAnalyser()
		{
		}

		public static bool AnalyseRow(Matrix matrix, int row, RowPattern pattern)
		{
			switch (pattern)
			{
				case RowPattern.rowPatternEmpty:
					return AnalyseRowPatternEmpty(matrix, row);
				
				case RowPattern.rowPatternFull:
					return AnalyseRowPatternFull(matrix, row);
				
				case RowPattern.rowPatternGarbageLine:
					return AnalyseRowPattern(matrix, row, MinoType.Type.garbage);
					
				case RowPattern.rowPatternStock:
					return AnalyseRowPattern(matrix, row, MinoType.Type.stock);
			}
			// rowPatternInvalid and rowPatternCount reach this line and give false.
			return false;
		}
		#region Analyse helpers
		private static bool AnalyseRowPatternEmpty(Matrix matrix, int row)
		{
			bool isRowEmpty = true;
			for (int col = 0; (col < matrix.GetNumColumns()) && (isRowEmpty != false); col++)
			{
				isRowEmpty = (matrix.GetAt(col, row) == null);
			}
			return isRowEmpty;
		}
		
		private static bool AnalyseRowPatternFull(Matrix matrix, int row)
		{
			bool isRowFull = true;
			// The cell test runs in the increment, after the condition. With 10 columns, cells 0
			// to 9 are tested in turn, and the loop exits at the first empty cell or when col
			// reaches 10.
			for (int col = 0; (col < matrix.GetNumColumns()) && (isRowFull != false); isRowFull = (matrix.GetAt(col, row) != null), col++)
			{
				;
			}
			return isRowFull;
		}
		
		private static bool AnalyseRowPattern(Matrix matrix, int row, MinoType.Type minoType)
		{
			bool ret = false;
			// True as soon as any cell matches, so the result means the row contains that type,
			// not that the whole row is made of it.
			for (int col = 0; (col < matrix.GetNumColumns()) && (ret != true); ret = MinoType.IsMinoType(matrix.GetAt(col, row), minoType), col++)
			{
				;
			}
			return ret;
		}
		#endregion
	}
}
