/*
 * Collects the rows cleared by one line-clear move, along with the tetrimino type, color and state
 * set through the properties. AddLineCleared keeps the row list sorted in ascending order and
 * refreshes BottomRow and TopRow, so the range of rows to process after the clear is known without
 * rescanning the list.
 */
using DRASANEX;
using System;
using System.Collections.Generic;

namespace DRASANEX.ObnerixCore
{
	public class LineClearInfo
	{
		public LineClearInfo()
		{
			this.scoreLines  = true;
			this.mCurrentType   = TetriminoId.Type.typeInvalid;
			this.mCurrentColor  = Coloring.ID.invalid;
			this.mCurrentState  = ObnerixCore.State.stateInvalid;
			this.mTopRow = -1;
			this.mBottomRow = -1;
		}
		
		public void AddLineCleared(int lineNb)
		{
			// Duplicate rows are kept and counted. Adding 5 and then 2 gives [2, 5], with bottom 2
			// and top 5.
			mLineList.Add(lineNb);
			mLineList.Sort();
			mBottomRow = mLineList[0];
			mTopRow = mLineList[mLineList.Count - 1];
		}
		
		public LineClearMove.Type GetNumberOfLineCleared()
		{
			// The number of cleared rows is cast directly to LineClearMove.Type.
			return (LineClearMove.Type)mLineList.Count;
		}
		
		public static LineClearInfo VoidPtrToLineClearInfo(object msgPtr)
		{
			// Throws InvalidCastException if the message is a non-null object of some other type.
			LineClearInfo lineCleanInfo = (LineClearInfo)msgPtr;
			return lineCleanInfo;
		}

		public int GetMatrixLinePositionAt(int index)
		{
			return mLineList[index];
		}

		public bool IsEmpty()
		{
			return (mLineList.Count == 0);
		}

		public void Reset()
		{
			// Only the list is emptied; TopRow, BottomRow, scoreLines and the current type, color
			// and state keep their values.
			mLineList.Clear();
		}

		public TetriminoId.Type CurrentType
		{
			get{
				return(mCurrentType);
			}
			set
			{
				mCurrentType = value;
			}
		}

		public Coloring.ID CurrentColor
		{
			get{
				return(mCurrentColor);
			}
			set
			{
				mCurrentColor = value;
			}
		}

		public ObnerixCore.State CurrentState
		{
			get{
				return(mCurrentState);
			}
			set
			{
				mCurrentState = value;
			}
		}

		public List<int> LineList
		{
			get{
				// Returns the live list, so changes made through it bypass the sorting and the top
				// and bottom update.
				return(mLineList);
			}
		}

		public int LineCount
		{
			get{
				return mLineList.Count;
			}
		}

		public int TopRow
		{
			get{
				return(mTopRow);
			}
		}

		public int BottomRow
		{
			get{
				return(mBottomRow);
			}
		}

		private TetriminoId.Type mCurrentType;
		private ObnerixCore.State mCurrentState;
		private Coloring.ID mCurrentColor;
		List<int> mLineList = new List<int>();
		public bool scoreLines;
		// In order to decrease processing, we only keep track of the start (bottom) and end (top) row
        // that we have to process when updating the matrix AFTER tetrimino line clear.
		private int mTopRow;
        private int mBottomRow; 
	}
}
