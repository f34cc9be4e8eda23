namespace DRASANEX.ObnerixCore
{
	public class MatrixFactory
	{
		public MatrixFactory()
		{
		}
		
		public static Matrix Create(int matrixColumns, 
		                            int matrixRows,
		                            bool useMinoGroups)
		{
			Matrix matrix = null;
			if (useMinoGroups)
			{
				// Create a Mino groups and set it to max group size.
				matrix = new GroupMatrix(matrixColumns, matrixRows, 4);
			}
			else
			{
				matrix = new Matrix(matrixColumns, matrixRows);
			}
			return matrix;
		}

	}
}
