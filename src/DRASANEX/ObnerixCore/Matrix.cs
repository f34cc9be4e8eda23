/*
 * Stores the playfield as a grid of Mino references indexed [column, row], with operations to
 * place pieces, detect and clear full rows, shift content vertically, query occupancy and save or
 * load the grid. Writes go through the virtual SetAt and ClearMino, so a subclass overriding them
 * sees every placement and removal, including those made by Reset, ClearLine and
 * OffsetMatrixContent. Only the two Set overloads notify observers, once per call after all cells
 * are written. DetectLines only records matching rows in a LineClearInfo; ClearLines empties those
 * rows but leaves the rows above in place, so moving content down is a separate
 * OffsetMatrixContent call.
 */
using System.Collections.Generic;
using DRASANEX.ObnerixCommon;

namespace DRASANEX.ObnerixCore
{
	public partial class Matrix : Observable
	{
		protected int mNumColumns;
		protected int mNumRows;
		/// <summary>
		/// An empty cell holds null.
		/// </summary>
		protected Mino[,] mMinos;

		/// <summary>
		/// Clones placed by the array overload of Set, indexed by their position in the iterator's
		/// sequence; only indices below QuadMinoSize are recorded, and ClearLastMinoAdded empties
		/// all four slots.
		/// </summary>
		protected Mino[] mLastAddedMinos = new Mino[4] { null, null, null, null };

		public Matrix() : base() { }

		public Matrix(int matrixColumns, int matrixRows)
		{
			mNumColumns = matrixColumns;
			mNumRows = matrixRows;
			// The grid is allocated and cleared through Utils; Resize and Destruct hand it back
			// through ReleaseArray2D with the same dimensions.
			mMinos = Utils.AllocateNewArray2D(matrixColumns, matrixRows);
			Utils.ClearArray2D(mMinos, matrixColumns, matrixRows);
		}

		public virtual void Destruct()
		{
			// Emptying cells through Reset first lets ClearMino overrides see each removal before
			// the storage is released.
			Reset();
			Utils.ReleaseArray2D(mMinos, mNumColumns, mNumRows);
		}

		public virtual void Resize(int matrixColumns, int matrixRows)
		{
			// Same dimensions leave the grid and its content untouched; any change empties the old
			// grid cell by cell and replaces it with a new empty one, so content is not carried
			// over.
			if (mNumColumns != matrixColumns || mNumRows != matrixRows)
			{
				Reset();
				// The release needs the old dimensions, so it runs before mNumColumns and mNumRows
				// are updated.
				Utils.ReleaseArray2D(mMinos, mNumColumns, mNumRows);

				mNumColumns = matrixColumns;
				mNumRows = matrixRows;
				mMinos = Utils.AllocateNewArray2D(matrixColumns, matrixRows);
				Utils.ClearArray2D(mMinos, matrixColumns, matrixRows);
			}
		}

		#region get/set matrix data

		public int GetNumColumns()
		{
			return mNumColumns;
		}

		public int GetNumRows()
		{
			return mNumRows;
		}

		///////////////////////////////////////////////

		public Mino GetAt(int col, int row)
		{
			// No bounds check: out-of-range indices throw, so callers use IsValidColumnIndex,
			// IsValidRowIndex or IsCellAvailable first.
			return mMinos[col, row];
		}

		///////////////////////////////////////////////

		public virtual void SetAt(Mino mino, int col, int row)
		{
			mMinos[col, row] = mino;
		}

		///////////////////////////////////////////////

		public virtual void Set(MinoCoordsIterator it, Mino root)
		{
			while (!it.IsDone())
			{
				int col = it.GetCurrentCol();
				int row = it.GetCurrentRow();
				// The iterator advances before the write, so SetAt uses the coordinates read
				// above; each cell gets its own Clone of root rather than root itself.
				it.Iterate();

				Mino clone = root.Clone();
				SetAt(clone, col, row);
			}

			// SetAt alone does not notify, so this single message covers every cell written above.
			NotifyObservers((int)MatrixMessage.Event.eIdMatrixModified);
		}

		///////////////////////////////////////////////

		public virtual void Set(MinoCoordsIterator it, Mino[] mino, int minoCount)
		{
			int minoIndex = 0;
			while (!it.IsDone())
			{
				int col = it.GetCurrentCol();
				int row = it.GetCurrentRow();
				it.Iterate();

				// The nth coordinate takes a clone of mino[n], so the array must hold an entry for
				// every coordinate the iterator yields.
				Mino clone = mino[minoIndex].Clone();
				SetAt(clone, col, row);
				// The clone that went into the grid is recorded, so GetLastMinoAddedAt returns the
				// object actually stored in the cell.
				SetLastAddedMinoAt(clone, minoIndex);
				++minoIndex;
			}

			NotifyObservers((int)MatrixMessage.Event.eIdMatrixModified);
		}

		///////////////////////////////////////////////

		public Mino AddMinoAt(int minoType, int col, int row)
		{
			// BuildMino returns null for any type other than MinoType.Type.mino, in which case
			// this clears the cell and returns null.
			Mino mino = BuildMino(minoType);
			SetAt(mino, col, row);
			return mino;
		}

		///////////////////////////////////////////////

		public virtual void ClearMino(int col, int row)
		{
			SetAt(null, col, row);
		}

		///////////////////////////////////////////////

		private void EliminateMino(int col, int row)
		{
			ClearMino(col, row);
		}

		#endregion

		#region get lines bases on pattern

		public void DetectLines(int lineCount, MatrixAnalyser.RowPattern pattern, LineClearInfo outLineClearInfo)
		{
			// Earlier content is discarded, so the result lists only rows matched by this call.
			if (!outLineClearInfo.IsEmpty())
			{
				outLineClearInfo.Reset();
			}
			// Rows are scanned from lineCount - 1 down to 0, so matches are added highest index
			// first; with lineCount 22, rows 21 to 0 are checked and any rows above 21 are
			// ignored.
			for (int row = lineCount - 1; row >= 0; --row)
			{
				if (MatrixAnalyser.AnalyseRow(this, row, pattern))
				{
					outLineClearInfo.AddLineCleared(row);
				}
			}
		}

		#endregion

		#region line clear

		///////////////////////////////////////////////

		public virtual void ClearLines(LineClearInfo lineClearInfo)
		{
			// Rows are emptied in the order LineClearInfo stores them; content above them is not
			// moved here.
			for (int i = 0; i < (int)lineClearInfo.GetNumberOfLineCleared(); ++i)
			{
				int row = lineClearInfo.GetMatrixLinePositionAt(i);

				ClearLine(row);
			}
		}

		///////////////////////////////////////////////

		public virtual void ClearAllMinosOfType(MinoType.Type minoType)
		{
			for (int row = GetNumRows() - 1; row >= 0; --row)
			{
				for (int col = GetNumColumns() - 1; col >= 0; --col)
				{
					Mino mino = GetAt(col, row);
					if (mino != null)
					{
						if (mino.GetMinoType() == minoType)
						{
							ClearMino(col, row);
						}
					}
				}
			}
		}

		///////////////////////////////////////////////

		public virtual void ClearLine(int row)
		{
			for (int col = 0; col < GetNumColumns(); ++col)
			{
				ClearMino(col, row);
			}
		}

		///////////////////////////////////////////////

		public void OffsetMatrixContent(int lineCount)
		{
			// A positive lineCount moves each mino to a row index lineCount higher, a negative one
			// to a row index that much lower.
			if (lineCount == 0)
				return;

			if (lineCount >= 0)
			{
				// Sources run from the top source row downward, so each destination row has
				// already been moved out before anything lands in it: with 22 rows and lineCount
				// 2, row 19 goes to 21 first and row 0 to 2 last. Only occupied source cells are
				// written, so a destination whose source is empty keeps what it had.
				for (int row = GetNumRows() - lineCount - 1; row >= 0; --row)
				{
					for (int col = 0; col < GetNumColumns(); ++col)
					{
						Mino mino = GetAt(col, row);
						if (mino != null)
						{
							SetAt(mino, col, row + lineCount);
							SetAt(null, col, row);
						}
					}
				}
			}
			else
			{
				lineCount *= -1;

				// Ascending order for the same reason: with lineCount -2, row 2 moves to 0 before
				// row 4 moves to 2.
				for (int row = lineCount; row < GetNumRows(); ++row)
				{
					for (int col = 0; col < GetNumColumns(); ++col)
					{
						Mino mino = GetAt(col, row);
						if (mino != null)
						{
							SetAt(mino, col, row - lineCount);
							SetAt(null, col, row);
						}
					}
				}
			}
		}

		#endregion

		///////////////////////////////////////////////

		public virtual bool IsCellAvailable(int col, int row)
		{
			return (IsValidColumnIndex(col) && IsValidRowIndex(row) && GetAt(col, row) == null);
		}

		///////////////////////////////////////////////

		public virtual bool IsCellVisible(int col, int row)
		{
			// Rows with index 20 or more count as not visible even when they are in bounds and
			// empty.
			return (row < 20 && IsCellAvailable(col, row));
		}

		///////////////////////////////////////////////

		public virtual bool IsAllCleared()
		{
			if (GetHightestRow() < 0)
				return true;
			else
				return false;
		}

		///////////////////////////////////////////////

		public int GetHightestRow()
		{
			int highestRow = -1;

			// Scanning from the largest row index down returns the first occupied row met, which
			// is the largest occupied index; -1 means the grid is empty, which IsAllCleared relies
			// on.
			for (int row = GetNumRows() - 1; row >= 0; --row)
			{
				for (int col = GetNumColumns() - 1; col >= 0; --col)
				{
					Mino mino = GetAt(col, row);
					if (mino != null)
					{
						highestRow = row;
						return highestRow;
					}
				}
			}

			return highestRow;
		}

		///////////////////////////////////////////////

		public virtual void Reset()
		{
			// Clears through ClearMino so overrides see each removal; no observer message is sent.
			for (int row = GetNumRows() - 1; row >= 0; --row)
			{
				for (int col = GetNumColumns() - 1; col >= 0; --col)
				{
					Mino mino = GetAt(col, row);
					if (mino != null)
					{
						ClearMino(col, row);
					}
				}
			}
		}

		///////////////////////////////////////////////

		public bool IsValidColumnIndex(int index)
		{
			return (index >= 0 && index < GetNumColumns());
		}

		///////////////////////////////////////////////

		public bool IsValidRowIndex(int index)
		{
			return (index >= 0 && index < GetNumRows());
		}

		///////////////////////////////////////////////

		public Mino GetLastMinoAddedAt(int index)
		{
			// The index must fall within the four slots; a slot is null until the array overload
			// of Set fills it, and again after ClearLastMinoAdded.
			return mLastAddedMinos[index];
		}

		///////////////////////////////////////////////

		public Mino GetConstLastMinoAddedAt(int index)
		{
			return mLastAddedMinos[index];
		}

		///////////////////////////////////////////////

		public void ClearLastMinoAdded()
		{
			for (int i = 0; i < 4; ++i)
			{
				mLastAddedMinos[i] = null;
			}
		}

		///////////////////////////////////////////////

		public int GetMinoRow(Mino mino)
		{
			// Matches by reference in column-major order and returns -1 when the mino is not in
			// the grid; a null argument matches the first empty cell.
			for (int col = 0; col < GetNumColumns(); ++col)
			{
				for (int row = 0; row < GetNumRows(); ++row)
				{
					if (GetAt(col, row) == mino)
					{
						return row;
					}
				}
			}

			return -1;
		}

		///////////////////////////////////////////////

		public ObnerixUtils.Coord2i GetMinoPos(Mino mino)
		{
			// Same search as GetMinoRow; (-1, -1) means not found.
			for (int col = 0; col < GetNumColumns(); ++col)
			{
				for (int row = 0; row < GetNumRows(); ++row)
				{
					if (GetAt(col, row) == mino)
					{
						return new ObnerixUtils.Coord2i(col, row);
					}
				}
			}

			return new ObnerixUtils.Coord2i(-1, -1);
		}

		///////////////////////////////////////////////

		protected virtual void OnMinoRead(Mino mino)
		{
		}

		///////////////////////////////////////////////

		protected virtual Mino BuildMino(int minoType)
		{
			Mino mino = null;

			if (minoType == (int)MinoType.Type.mino)
			{
				mino = new Mino();
			}

			return mino;
		}

		///////////////////////////////////////////////

		protected void SetLastAddedMinoAt(Mino clone, int index)
		{
			// Indices at or beyond QuadMinoSize are dropped, so a longer placement records only
			// its first minos.
			if (index < ObnerixCoreConstant.QuadMinoSize)
			{
				mLastAddedMinos[index] = clone;
			}
		}

		public virtual void Save(PuzzleData.ObnerixPlayInfo playInfo)
		{
			if (playInfo == null)
				return;

			// Only occupied cells are written, row by row from row 0, each with its type, colour
			// and coordinates; the dimensions are stored too so Load can resize.
			List<PuzzleData.MinoInfo> minosList =  new List<PuzzleData.MinoInfo>();

			for (int row = 0; row < mNumRows; ++row)
			{
				for (int column = 0; column < mNumColumns; ++column)
				{
					Mino mino = GetAt(column, row);
					if (mino != null)
					{
						PuzzleData.MinoInfo info = new PuzzleData.MinoInfo();

						info.type = (int)mino.GetMinoType();
						info.color = (int)mino.GetColor();
						info.x = column;
						info.y = row;

						minosList.Add(info);
					}
				}
			}

			playInfo.matrix = minosList;
			playInfo.columns = mNumColumns;
			playInfo.rows = mNumRows;
		}

		public virtual void Load(PuzzleData.ObnerixPlayInfo playInfo)
		{
			if (playInfo == null)
				return;

			// Resizing empties the grid; when the sizes already match, existing content stays and
			// saved minos are written over it, so cells absent from the list keep their current
			// minos.
			if (mNumColumns != playInfo.columns || mNumRows != playInfo.rows)
			{
				Resize(playInfo.columns, playInfo.rows);
			}

			if (playInfo.matrix != null)
			{
				foreach (PuzzleData.MinoInfo info in playInfo.matrix)
				{
					// Each entry becomes a new Mino with the saved type and colour; coordinates
					// are not range-checked, so an entry outside the grid throws.
					Mino mino = new Mino();

					mino.SetMinoType((MinoType.Type)info.type);
					mino.SetColor((Coloring.ID)info.color);

					SetAt(mino, info.x, info.y);
				}
			}
		}
	}
}
