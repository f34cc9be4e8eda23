namespace DRASANEX.ObnerixCore
{
	/// <summary>
	/// Walks the matrix cells of a piece's minos (or of its drop position), in mino order. A cell
	/// shared by several minos is yielded once.
	/// </summary>
	public class MinoCoordsIterator
	{
		private int[] mCoords = new int[(int)Tetrimino.MinoID.minoIDCount * (int)Tetrimino.CoordID.coordIDCount];
		private int mCount = 0;
		private int mIndex = 0;

		public void Reset(Tetrimino tetrimino, bool isGhost)
		{
			int[] coords = new int[mCoords.Length];
			if (isGhost)
			{
				tetrimino.GetGhostMinoCoords(coords);
			}
			else
			{
				tetrimino.GetMinoCoords(coords);
			}

			mCount = 0;
			mIndex = 0;
			for (int minoID = 0; minoID < (int)Tetrimino.MinoID.minoIDCount; ++minoID)
			{
				int col = coords[minoID * (int)Tetrimino.CoordID.coordIDCount + (int)Tetrimino.CoordID.coordIDX];
				int row = coords[minoID * (int)Tetrimino.CoordID.coordIDCount + (int)Tetrimino.CoordID.coordIDY];

				bool isKnown = false;
				for (int i = 0; i < mCount && !isKnown; ++i)
				{
					isKnown = (mCoords[i * 2] == col && mCoords[i * 2 + 1] == row);
				}
				if (!isKnown)
				{
					mCoords[mCount * 2] = col;
					mCoords[mCount * 2 + 1] = row;
					mCount++;
				}
			}
		}

		public bool IsDone()
		{
			return mIndex >= mCount;
		}

		public void Iterate()
		{
			mIndex++;
		}

		public int GetCurrentCol()
		{
			return mCoords[mIndex * 2];
		}

		public int GetCurrentRow()
		{
			return mCoords[mIndex * 2 + 1];
		}
	}
}
