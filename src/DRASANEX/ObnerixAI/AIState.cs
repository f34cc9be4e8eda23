/*
 * Mirrors a live game into a private board, piece queue and hold slot, so the search can try
 * placements without touching the game. ApplyMove locks a piece, clears full rows, records the
 * cleared rows on the move and spawns the next piece. RemoveMove reads those rows back to rebuild
 * the board and the moved piece. RemoveMove does not undo the queue or the hold-available flag, so
 * callers wrap each ApplyMove/RemoveMove pair in BackupState/RestoreState and undo in reverse
 * order. EvalState scores the board as it stands.
 */
using System;
using System.Collections.Generic;

namespace DRASANEX.ObnerixAI
{
	/// <summary>
	/// Saves only the queue and the hold-available flag, the two parts of AIState that RemoveMove
	/// does not restore.
	/// </summary>
	public class AIStateBackup
	{
		public AITetriminoQueue mTetriminoQueue = new AITetriminoQueue();
		public bool mIsHoldAvailable;
		
		public AIStateBackup()
		{
		}
	}

	public class AIState
	{
		protected ObnerixCore.Matrix 			mMatrix;
		protected ObnerixCore.TetriminoManager 	mTetriminoManager;
		protected AITetriminoQueue				mTetriminoQueue = new AITetriminoQueue();
		protected ObnerixCore.TetriminoId.Type 	mHold;
		protected bool							mIsHoldAvailable;
		protected ObnerixCore.AIMoveGenerator	mMoveGenerator;
		
		/// <summary>
		/// Candidate placements read by GenerateAllMoves, which indexes entry 0 directly, so the
		/// list must hold at least one entry before that call.
		/// </summary>
		public List<AIMovePath>					mMoves = new List<AIMovePath>(128);

		public AIState(ObnerixCore.ObnerixCore currentState)
		{
			int numCols = currentState.GetConstMatrix().GetNumColumns();
			int numRows = currentState.GetConstMatrix().GetNumRows();
		    mMatrix = new ObnerixCore.Matrix(numCols, numRows);
			// Only occupancy is copied: each occupied game cell becomes a fresh Mino, so this
			// board shares no cell objects with the game.
			for (int i = 0; i < numCols; ++i)
			{
				for (int x = 0; x < numRows; ++x)
				{
					ObnerixCore.Mino mino = null; 
					if (currentState.GetConstMatrix().GetAt(i, x) != null) mino = new ObnerixCore.Mino();
					mMatrix.SetAt(mino, i, x);
				}
			}
			
			// The queue is replayed from the game's initial seed and advanced by the bag's picked
			// count minus the preview capacity; with 10 picked and a capacity of 5 it draws 5
			// times. The do-while draws at least once even when that difference is zero or
			// negative.
			mTetriminoQueue.SetSeed(currentState.GetConstObnerixRandom().GetInitialSeed());
			int count = currentState.GetConstTetriminoBag().GetTetriminoPickedCount();
			int queueLength = currentState.GetConstQueue().GetQueueCapacity();
			int dif = count - queueLength;
			ObnerixCore.TetriminoId.Type type;
			int i_ = 0;
			do
			{
				i_++;
				type = mTetriminoQueue.PickTetrimino();
			} while (i_ < dif);
			mHold = currentState.GetConstHold().GetTetriminoType();
			mIsHoldAvailable = currentState.GetConstHold().CanHold();
            mTetriminoManager = new ObnerixCore.TetriminoManager(mMatrix);
			// Initialize tetrimino colors
            for (int i = (int)ObnerixCore.TetriminoId.Type.first; i < (int)ObnerixCore.TetriminoId.Type.typeCount; ++i)
            {
            	mTetriminoManager.SetTetriminoType((ObnerixCore.TetriminoId.Type)i);
                ObnerixCore.Mino color = new ObnerixCore.Mino();
                color.SetColor(ObnerixCore.Coloring.ID.first);
                mTetriminoManager.Initialize(color); 
            }
            SpawnTetrimino(currentState.GetConstTetriminoManager().GetTetriminoType());

		    mMoveGenerator = new ObnerixCore.AIMoveGenerator(currentState);
		}

		/// <summary>
		/// Tears down the move generator and the tetrimino manager, then nulls every matrix cell
		/// before dropping the matrix; a second call finds the fields null and does nothing.
		/// </summary>
		public virtual void Destruct()
		{
            if (mMoveGenerator != null) { mMoveGenerator.Destruct(); mMoveGenerator = null; }
            if (mTetriminoManager != null)
            {
                mTetriminoManager.Destruct();
                mTetriminoManager = null;
            }
		    if (mMatrix != null)
		    {
		        int numCols = mMatrix.GetNumColumns();
                int numRows = mMatrix.GetNumRows();
                for (int j = 0; j < numCols; ++j)
				{
					for (int i = 0; i < numRows; ++i)
					{
						mMatrix.SetAt(null, j, i);
					}
				}
		        mMatrix = null;
		    }
		}
		
		/// <summary>
		/// Emits one node copied from mMoves[0] with the hold flag cleared. When hold is available
		/// it adds a second node at the same placement with mIsHolding set, which ApplyMove treats
		/// as a hold rather than a placement. Returns the number of nodes appended, 1 or 2.
		/// </summary>
		public int GenerateAllMoves(List<AISearchNode> node)
		{
			int count = 1;
			for (int i = 0; i < count; ++i)
			{
				AISearchNode temp = new AISearchNode();
				temp.mPositionColumn = mMoves[i].mPositionColumn;
				temp.mPositionRow = mMoves[i].mPositionRow;
				temp.mOrientation = mMoves[i].mOrientation;
				temp.mIsHolding = false;
				node.Add(temp);
				mMoves[i].mIsHolding = false;
			}
			if (mIsHoldAvailable)
			{
				// One more entry is added that marks the move as a hold.
				AISearchNode holdNode = new AISearchNode();
				holdNode.mPositionColumn = mMoves[0].mPositionColumn;
				holdNode.mPositionRow = mMoves[0].mPositionRow;
				holdNode.mOrientation = mMoves[0].mOrientation;
				holdNode.mIsHolding = true;
				node.Add(holdNode);
				if (count < mMoves.Count) mMoves[count].mIsHolding = true;
				count++;
			}
			return count;
		}
		
		public bool ApplyMove(AISearchNode move)
		{
			if (move.mIsHolding)
			{
				// get current hold
				move.mIsHoldEmpty = mHold == ObnerixCore.TetriminoId.Type.typeInvalid;
				// The result of a hold depends on whether the slot was empty, so that fact is
				// stored on the move for RemoveMove to pass to UnHold.
				Hold(move.mIsHoldEmpty);					
				return true;
			}
			int numCols = mMatrix.GetNumColumns();
			int numRows = mMatrix.GetNumRows();
			mIsHoldAvailable = true;
			ObnerixCore.Tetrimino tetrimino = mTetriminoManager.GetCurrentTetrimino(false);
			// Recorded so RemoveMove can rebuild the same tetrimino after the manager has moved on
			// to the next type.
			move.mTetriminoType = mTetriminoManager.GetTetriminoType();
			tetrimino.SetOrientation(move.mOrientation);
			tetrimino.SetPosition(move.mPositionRow, move.mPositionColumn);
			// The piece's four cells are written as fresh Minos before the line check, so rows it
			// completes read as full.
			for (int i = 3; i >= 0; --i)
			{		
				mMatrix.SetAt(new ObnerixCore.Mino(), tetrimino.GetMinoCol((ObnerixCore.Tetrimino.MinoID)i), tetrimino.GetMinoRow((ObnerixCore.Tetrimino.MinoID)i));
			}
			int numLines = 0;
			int[] lineBuffer = new int[4];
			ObnerixCore.Tetrimino.MinoID k;
			// Only rows the piece touches can have become full. The lineBuffer lookup checks a row
			// shared by several minos just once, so at most four rows are collected.
			for (k = ObnerixCore.Tetrimino.MinoID.count-1; k >= ObnerixCore.Tetrimino.MinoID.minoIDRoot; --k)
			{
				int y = tetrimino.GetMinoRow(k);
				bool lineFound = false;
				for (int m = numLines - 1; m >= 0 ; --m)
				{
					if (lineBuffer[m] == y)
					{
						lineFound = true;
					}
				}
				if (!lineFound)
				{
					bool bLineClear = true;
					for (int j = numCols - 1; bLineClear && j >= 0; --j)
					{
						if (mMatrix.GetAt(j, y) == null) bLineClear = false;
					}
					if (bLineClear) lineBuffer[numLines++] = y;
				}
			}
			while (numLines < 4)
				lineBuffer[numLines++] = -1;
			
			// sort resulting line clear
			for (int i = 0; i < 4; ++i)
			{
				// Each pass copies the largest remaining entry and replaces it with -1, so
				// mLineCleared ends in descending order with -1 padding; rows {2,5} become
				// [5,2,-1,-1].
				int max = 0;
				move.mLineCleared[i] = lineBuffer[0];
				for (int j = 1; j < 4; ++j)
				{
					if (lineBuffer[j] > move.mLineCleared[i])
					{
						max = j;
						move.mLineCleared[i] = lineBuffer[j];
					}
				}	
				lineBuffer[max] = -1;
			}
			
			if (move.mLineCleared[0] >= 0) // if any
			{
				// maxLine ends at the last non-negative entry, which is the lowest cleared row.
				int maxLine = -1;
				int j;
				for (j = 0; j < 4; ++j)
				{
					if (move.mLineCleared[j] >= 0) maxLine = j;
				}
				int downshift = 0;
				
				// Walks upward from the lowest cleared row. Each cleared row bumps downshift and
				// moves maxLine to the next higher cleared row, and every other row drops by
				// downshift. For [5,2,-1,-1], rows 3 and 4 move to 2 and 3, and rows from 6 up
				// move down by 2.
				for (j = move.mLineCleared[maxLine]; j < numRows; ++j)
				{
					if (maxLine >= 0 && move.mLineCleared[maxLine] == j)
					{
						++downshift;
						--maxLine;
						continue;
					}
					for (int m = numCols - 1; m >= 0; --m)
					{
						mMatrix.SetAt(mMatrix.GetAt(m, j), m, j - downshift);
					}
				}
				
				for (int m = 1; m <= downshift; ++m)
				{
					for (int n = numCols - 1; n >= 0; --n)
					{
						mMatrix.SetAt(null, n, numRows - m);
					}
				}					
			}
			
			// Returns false when the next piece cannot spawn, and the search scores such a move as
			// lost.
			ObnerixCore.TetriminoId.Type newType = mTetriminoQueue.PickTetrimino();
			return SpawnTetrimino(newType);
		}
		
		public int EvalState(int depth)
		{
			// variables specific to evaluation function
			int eval = 0;
			int top = 0;
			// Sized for ten columns, so a wider matrix would index past this array.
			int[] colHeight = new int[10];
			int numCols = mMatrix.GetNumColumns();
			int numRows = mMatrix.GetNumRows();
			for (int i = 0; i < numCols; i++)
			{
				int highestHole = -1;
				bool foundMino = false;
				colHeight[i] = 0;
				// Scans each column from the top. Every filled cell costs 1, colHeight keeps the
				// highest filled row index, and highestHole is the first empty cell found below a
				// filled one. A column filled at rows 0, 1 and 3 costs 3 for its cells plus 10 + 2
				// for the hole at row 2.
				for (int j = numRows - 1; j >= 0; j--)
				{
					if (mMatrix.GetAt(i, j) != null)
					{
						eval--;
						foundMino = true;
						if (j > colHeight[i])
						{
							colHeight[i] = j;
							if (j >= top) 
							{
								top = j + 1;
							}
						}
					}
					else if (foundMino && highestHole < 0)
					{
						highestHole = j;
					}
				}
				// penalize the highest hole below the surface
				if (highestHole >= 0)
				{
					eval -= 10 + highestHole;
				}
			}
			
			// attempt to resolve differences in the first and second line
			if (colHeight[0] < colHeight[1]) 
			{ 
				// An edge column lower than its neighbour costs 1, a total of 3 when it is two or
				// more lower, and 8 when it is three or more lower.
				eval--;
				if (colHeight[0]+1 < colHeight[1]) 
				{ 
					eval-=2; 
					if (colHeight[0]+2 < colHeight[1])
					{ 
						eval-=5; 
					} 
				}
			}
			
			if (colHeight[numCols - 1] < colHeight[numCols - 2])
			{ 
				eval--;
				if (colHeight[numCols-1]+1 < colHeight[numCols-2])
				{ 
					eval-=2; 
					if (colHeight[numCols-1]+2 < colHeight[numCols-2]) 
					{ 
						eval-=5; 
					} 
				}
			}
			
			// With an odd column count, the middle column is tested as a well against both
			// neighbours on the same 1/3/8 scale.
			if (numCols % 2 > 0)
			{
				int k = numCols / 2;
				if (colHeight[k] < colHeight[k-1] && colHeight[k] < colHeight[k+1])
				{
					eval--;
					if (colHeight[k]+1 < colHeight[k-1] && colHeight[k]+1 < colHeight[k+1])
					{
						eval-=2;
						if (colHeight[k]+2 < colHeight[k-1] && colHeight[k]+2 < colHeight[k+1])
						{
							eval-=5;
						}
					}
				}
			}
			
			// Columns 1 up to numCols/2 - 1, and their mirrors from the right edge, are tested as
			// wells; with 10 columns that is 1 to 4 and 8 down to 5.
			for (int i = 1, j = numCols / 2; i < j; ++i)
			{
				if (colHeight[i] < colHeight[i-1] && colHeight[i] < colHeight[i+1])
				{
					eval--;
					if (colHeight[i]+1 < colHeight[i-1] && colHeight[i]+1 < colHeight[i+1])
					{
						eval-=2;
						if (colHeight[i]+2 < colHeight[i-1] && colHeight[i]+2 < colHeight[i+1])
						{
							eval-=5;
						}
					}
				}
				if (colHeight[numCols - (i+1)] < colHeight[numCols - i] && colHeight[numCols - (i+1)] < colHeight[numCols - (i+2)])
				{
					eval--;
					if (colHeight[numCols - (i+1)]+1 < colHeight[numCols - i] && colHeight[numCols - (i+1)]+1 < colHeight[numCols - (i+2)])
					{
						eval-=2;
						if (colHeight[numCols - (i+1)]+2 < colHeight[numCols - i] && colHeight[numCols - (i+1)]+2 < colHeight[numCols - (i+2)])
						{
							eval-=5;
						}
					}
				}
			}
			
			// Each row of stack height costs 15, so a stack whose highest cell is in row 4 (top 5)
			// costs 75.
			eval -= 15 * top;			
			
			// The held type adds +4 for empty, T or I, +1 for J or L, and -2 for O.
			switch (mHold)
			{
			case ObnerixCore.TetriminoId.Type.typeInvalid:
			case ObnerixCore.TetriminoId.Type.typeT:
			case ObnerixCore.TetriminoId.Type.typeI:
				eval += 4;
				break;
			case ObnerixCore.TetriminoId.Type.typeJ:
			case ObnerixCore.TetriminoId.Type.typeL:
				eval += 1;
				break;
            case ObnerixCore.TetriminoId.Type.typeO: 
				eval -= 2;
				break;
			default:
				break;
			}
			
			return eval;
		}
		
		/// <summary>
		/// Undoes ApplyMove using the cleared rows and tetrimino type that ApplyMove stored on the
		/// same move, so it must receive that node.
		/// </summary>
		public void RemoveMove(AISearchNode move)
		{
			if (move.mIsHolding)
			{
				// undo hold operation
				UnHold(move.mIsHoldEmpty);
				return;
			}
			int numCols = mMatrix.GetNumColumns();
			int numRows = mMatrix.GetNumRows();
			if (move.mLineCleared[0] >= 0)
			{
				int maxLine = -1;
				for (int j = 0; j < 4; ++j)
				{
					if (move.mLineCleared[j] >= 0) maxLine = j;
				}
				int numLines = maxLine + 1;
				int k = 0;
				// Walks down from the top to the lowest cleared row. numLines counts the cleared
				// rows at or below the current row, so each other row is pulled from that many
				// rows lower, and each cleared row is refilled with full Minos. For [5,2,-1,-1],
				// rows from 6 up take from j-2, and rows 4 and 3 take from 3 and 2.
				for (int j = numRows - 1, l = move.mLineCleared[maxLine]; j >= l; --j)
				{
					if (k <= maxLine && move.mLineCleared[k] == j)
					{
						++k;
						--numLines;
						for (int i = numCols - 1; i >= 0; --i)
						{
							mMatrix.SetAt(new ObnerixCore.Mino(), i, j);
						}
					}
					else
					{
						if (j - numLines >= 0)
						{
							for (int i = numCols - 1; i >= 0; --i)
							{
								mMatrix.SetAt(mMatrix.GetAt(i, j - numLines), i, j);
							}
						}
					}
				}
			}
			
			mTetriminoManager.SetTetriminoType(move.mTetriminoType);
			ObnerixCore.Tetrimino tetrimino = mTetriminoManager.GetCurrentTetrimino(false); // position minos in matrix according to holding information
			tetrimino.SetOrientation(move.mOrientation);
			tetrimino.SetPosition(move.mPositionRow, move.mPositionColumn);
			// Clearing the piece's cells after the rows are refilled removes every mino the piece
			// added, including those in rows it had cleared.
			for (int i = 3; i >= 0; --i)
			{
				mMatrix.SetAt(null, tetrimino.GetMinoCol((ObnerixCore.Tetrimino.MinoID)i), tetrimino.GetMinoRow((ObnerixCore.Tetrimino.MinoID)i));
			}
			SpawnTetrimino(move.mTetriminoType);
		}
		
		/// <summary>
		/// With an empty slot, the current type is stored and the next piece is drawn from the
		/// queue; otherwise the current and held types swap. Either way, hold stays blocked until
		/// the next piece locks.
		/// </summary>
		public void Hold(bool isHoldEmpty)
		{
			if (isHoldEmpty)
			{
				mHold = mTetriminoManager.GetTetriminoType();
				ObnerixCore.TetriminoId.Type newType = mTetriminoQueue.PickTetrimino();
				SpawnTetrimino(newType);			
			}
			else
			{
				ObnerixCore.TetriminoId.Type temp = mTetriminoManager.GetTetriminoType();
				SpawnTetrimino(mHold);			
				mHold = temp; 
			}
			mIsHoldAvailable = false;
		}

		/// <summary>
		/// Reverses Hold without touching the queue or the hold-available flag; only RestoreState
		/// undoes the queue draw made by an empty-slot Hold.
		/// </summary>
		public void UnHold(bool isHoldEmpty)
		{
			if (isHoldEmpty)
			{
				SpawnTetrimino(mHold);			
				mHold = ObnerixCore.TetriminoId.Type.typeInvalid;
			}
			else
			{
				ObnerixCore.TetriminoId.Type temp = mTetriminoManager.GetTetriminoType();
				SpawnTetrimino(mHold);			
				mHold = temp; 
			}
		}
		
		public void BackupState(AIStateBackup backup)
		{
		    backup.mTetriminoQueue = new AITetriminoQueue(mTetriminoQueue);
		    backup.mIsHoldAvailable = mIsHoldAvailable;
		}
		
		public void RestoreState(AIStateBackup backup)
		{
		    // Takes the backup's queue object itself rather than a copy, so later picks advance
		    // that same object.
		    mTetriminoQueue = backup.mTetriminoQueue;
		    mIsHoldAvailable = backup.mIsHoldAvailable;
		}
		
		// Helpers
		protected bool SpawnTetrimino(ObnerixCore.TetriminoId.Type type)
		{
			// When the spawn position is blocked, returns false with the type already switched. On
			// success the piece faces north and is set up by Initialize.
			mTetriminoManager.SetTetriminoType(type);
			if (!mTetriminoManager.CanSpawn(ObnerixCore.Orientation.Type.north))
				return false;
			mTetriminoManager.GetCurrentTetrimino(false).SetOrientation(ObnerixCore.Orientation.Type.north);
			mTetriminoManager.Initialize();
			mTetriminoManager.Translate(ObnerixCore.Orientation.Type.south, 1); // we need this to be able to run "move downs" in the AIMoveSearch sucessfully...
			return true;
		}
	}
}
