/*
 * Enumerates every placement the current piece can reach, using a breadth-first search over a grid
 * with one node per column, row and orientation. Reset sizes and labels the grid. GenerateMoves
 * clears the visit marks, seeds the search at the piece's root mino, and expands each dequeued
 * node by down, both rotations, left, right and soft drop. mLastAction and mLastIndex record the
 * step that first reached a node, and PushIfNotRedundant follows them back to build each path.
 */
using UnityEngine;
using System.Collections.Generic;

using DRASANEX.ObnerixAI;

namespace DRASANEX.ObnerixCore
{
	public class AIMoveGenerator
	{
		public AIMoveGenerator(ObnerixCore currentState)
		{
			mCurrentState	= currentState;
			mMatrixWidth	= currentState.GetMatrix().GetNumColumns();
			mMatrixHeight	= currentState.GetMatrix().GetNumRows();
			mRowStepSize	= mMatrixWidth * 4;
			mMatrixNode		= null;
			mIsMovePushedArray = null;
			// One slot per node is enough because a node is marked before it is enqueued, so it
			// can never enter the queue twice.
			mIndexQueue = new IntQueue(mMatrixWidth * mMatrixHeight * 4);
			Reset(null);
		}
		
		virtual public void Destruct()
		{
			ClearArray();
		}

		public void GenerateMoves(List <AIMovePath> list)
		{
			list.Clear();

			// Only the visit marks and pushed flags are cleared here. Node positions and
			// orientations come from Reset.
			for (int i = 0, arraySize = mMatrixWidth * mMatrixHeight * 4; i < arraySize; ++i)
			{
				mMatrixNode[i].mLastAction	= Action.type.invalid;
				mIsMovePushedArray[i]		= false;
			}

			Tetrimino tetrimino = mCurrentState.GetTetriminoManager().GetCurrentTetrimino(false);
			if (tetrimino == null)
			{
				return;
			}

			for (Orientation.Type orientation = Orientation.Type.first; Orientation.IsValid(orientation); ++orientation)
			{
				for (Tetrimino.MinoID minoId = Tetrimino.MinoID.minoIDRoot; (int)minoId < 4; ++minoId)
				{
					int[] seed = new int[2];
					tetrimino.GetPatternOffset(orientation, minoId, seed);
					mCurrentTetriminoOffset[(int)orientation, (int)minoId, 0] = seed[0];
					mCurrentTetriminoOffset[(int)orientation, (int)minoId, 1] = seed[1];
				}
			}

			// Init matrix queue and node
			int[] rootMinoCoords	= { tetrimino.GetMinoCol(Tetrimino.MinoID.minoIDRoot), tetrimino.GetMinoRow(Tetrimino.MinoID.minoIDRoot) };
			Orientation.Type orientation_0	= tetrimino.GetOrientation();
			int index = GetMatrixIndex(orientation_0, rootMinoCoords[0], rootMinoCoords[1]);
			// count marks the root, where path rebuilding stops; invalid means a node has not been
			// reached.
			mMatrixNode[index].mLastAction = Action.type.count;
			mIndexQueue.Enqueue(index);

			for (;!mIndexQueue.IsEmpty();)
			{
				int current = mIndexQueue.Dequeue();
				int[] rootMinoCoords_0	= {	mMatrixNode[current].mPositionColumn, mMatrixNode[current].mPositionRow	};
				Orientation.Type orientation_1 = mMatrixNode[current].mOrientation;
				
				bool isHittingBottom = false;

				// Down
				int[] rootMinoCoords_down = { rootMinoCoords_0[0], rootMinoCoords_0[1] - 1 };
				// A node that cannot move one row lower is a landing spot and becomes a move. The
				// search still expands it, because rotations or sideways steps may reach other
				// spots.
				if (!tetrimino.Fits(rootMinoCoords_down, orientation_1))
				{
					isHittingBottom = true;
					PushIfNotRedundant(list, mMatrixNode[current], rootMinoCoords_0, orientation_1, mCurrentState.GetTetriminoManager());
				}

				// Rotate CW
				int[] rootMinoCoords_cw		= { rootMinoCoords_0[0], rootMinoCoords_0[1] };
				Orientation.Type orientation_cw	= (Orientation.Type)(((int)orientation_1 + 1) % 4);
				// IsRotationFitting may shift the copied coordinates by a rotation offset, so the
				// target index uses the adjusted position.
				if (IsRotationFitting(rootMinoCoords_cw, current, orientation_cw))
				{
					int index_cw = GetMatrixIndex(orientation_cw, rootMinoCoords_cw[0], rootMinoCoords_cw[1]);
					if (mMatrixNode[index_cw].mLastAction == Action.type.invalid)
					{
						mMatrixNode[index_cw].mLastIndex	= current;
						// keyFirst has the same value as keyCW.
						mMatrixNode[index_cw].mLastAction	= Action.type.keyFirst;
						mIndexQueue.Enqueue(index_cw);
					}
				}
				
				// Rotate CCW
				int[] rootMinoCoords_ccw		= { rootMinoCoords_0[0], rootMinoCoords_0[1] };
				Orientation.Type orientation_ccw	= (Orientation.Type)(((int)orientation_1 + (4 - 1)) % 4);
				if (IsRotationFitting(rootMinoCoords_ccw, current, orientation_ccw))
				{
					int index_ccw = GetMatrixIndex(orientation_ccw, rootMinoCoords_ccw[0], rootMinoCoords_ccw[1]);
					if (mMatrixNode[index_ccw].mLastAction == Action.type.invalid)
					{
						mMatrixNode[index_ccw].mLastIndex	= current;
						mMatrixNode[index_ccw].mLastAction	= Action.type.keyCCW;
						mIndexQueue.Enqueue(index_ccw);
					}
				}

				// Left
				if (0 <= (rootMinoCoords_0[0] - 1))
				{
					// One column left is 4 slots lower, so 93 in the GetMatrixIndex example
					// becomes 89.
					int index_left = current - (4 * 1);
					if (mMatrixNode[index_left].mLastAction == Action.type.invalid)
					{
						int[] rootMinoCoords_left = { rootMinoCoords_0[0] - 1, rootMinoCoords_0[1] };
						if (tetrimino.Fits(rootMinoCoords_left, orientation_1))
						{
							mMatrixNode[index_left].mLastIndex	= current;
							mMatrixNode[index_left].mLastAction	= Action.type.keyLeft;
							mIndexQueue.Enqueue(index_left);
						}
					}
				}

				// Right
				if ((rootMinoCoords_0[0] + 1) < mMatrixWidth)
				{
					int index_right = current + (4 * 1);
					if (mMatrixNode[index_right].mLastAction == Action.type.invalid)
					{
						int[] rootMinoCoords_right = { rootMinoCoords_0[0] + 1, rootMinoCoords_0[1] };
						if (tetrimino.Fits(rootMinoCoords_right, orientation_1))
						{
							mMatrixNode[index_right].mLastIndex		= current;
							mMatrixNode[index_right].mLastAction	= Action.type.keyRight;
							mIndexQueue.Enqueue(index_right);
						}
					}
				}

				// Soft Drop
				if (!isHittingBottom)
				{
					// One row down is mRowStepSize slots lower. This step is only tried when the
					// down test above found room.
					int index_drop = current - mRowStepSize;
					if (mMatrixNode[index_drop].mLastAction == Action.type.invalid)
					{
						int[] rootMinoCoords_drop = { rootMinoCoords_0[0], rootMinoCoords_0[1] - 1 };
						if (tetrimino.Fits(rootMinoCoords_drop, orientation_1))
						{
							mMatrixNode[index_drop].mLastIndex	= current;
							mMatrixNode[index_drop].mLastAction	= Action.type.keyDown;
							mIndexQueue.Enqueue(index_drop);
						}
					}
				}
			}
		}

		public void Reset(List <AIMovePath> list)
		{
			mMatrixWidth	= mCurrentState.GetConstMatrix().GetNumColumns();
			mMatrixHeight	= mCurrentState.GetConstMatrix().GetNumRows();
			mRowStepSize	= mMatrixWidth * 4;

			int indexNum = mMatrixWidth * mMatrixHeight * 4;
			// The queue grows when the grid has more nodes than it holds, but it never shrinks.
			if (indexNum > mIndexQueue.GetCapacity())
			{
				mIndexQueue.Resize(indexNum);
			}
			ClearArray();

			int nodeSize = mMatrixWidth * mMatrixHeight * 4;
			// The grid is rebuilt on every call, so move objects handed out earlier are no longer
			// the generator's nodes.
			mMatrixNode = new AIMovePath[nodeSize];
			for (int i = 0; i < nodeSize; ++i)
			{
				mMatrixNode[i] = new AIMovePath();
			}
			mIsMovePushedArray = new bool[mMatrixWidth * mMatrixHeight * 4];

			for (int col = 0; col < mMatrixWidth; ++col)
			{
				for (int row = 0; row < mMatrixHeight; ++row)
				{
					for (Orientation.Type orientation = Orientation.Type.first; (int)orientation < 4; ++orientation)
					{
						int index = GetMatrixIndex(orientation, col, row);
						mMatrixNode[index].mOrientation			= orientation;
						mMatrixNode[index].mPositionColumn		= col;
						mMatrixNode[index].mPositionRow			= row;
						mMatrixNode[index].mLastAction			= Action.type.invalid;
						mIsMovePushedArray[index] = false;
					}
				}
			}
		}

		protected int GetMatrixIndex(Orientation.Type orientation, int col, int row)
		{
			// The index is row-major by root position, with the four orientations next to each
			// other. For width 10, column 3, row 2 and orientation 1, it is (20 + 3) * 4 + 1 = 93.
			return ((row * mMatrixWidth + col) * 4 + (int)orientation);
		}

		protected bool IsRotationFitting(int[] outRotationCenter, int currentIndex, Orientation.Type newOrientation)
		{
			Tetrimino tetrimino = mCurrentState.GetTetriminoManager().GetCurrentTetrimino(false);
			Orientation.Type currentOrientation = mMatrixNode[currentIndex].mOrientation;

			bool isFitting = false;
			int[] rotationCenter = new int[2];
			// Tries rotation points 0 to 4 in order, each applied to the original center, and
			// stops at the first that fits. The center from the last attempt is written back even
			// when the result is false.
			for (int i = 0; !isFitting && i < 5; ++i)
			{
				rotationCenter[0] = outRotationCenter[0];
				rotationCenter[1] = outRotationCenter[1];
				tetrimino.ApplyRootRotationOffset(rotationCenter, currentOrientation, newOrientation, (Tetrimino.RotationPointID)i);

				isFitting = tetrimino.Fits(rotationCenter, newOrientation);
			}
			outRotationCenter[0] = rotationCenter[0];
			outRotationCenter[1] = rotationCenter[1];

			return isFitting;
		}

		protected void PushIfNotRedundant(List <AIMovePath> list, AIMovePath move, int[] rootMinoCoords, Orientation.Type orientation, TetriminoManager tManager)
		{
			bool isRedundant = false;

			// The orientations listed are treated as redundant and are not emitted. Other piece
			// types keep isRedundant false.
			switch (tManager.GetTetriminoType())
			{
			case TetriminoId.Type.typeO:
				isRedundant = orientation == Orientation.Type.south || orientation == Orientation.Type.east || orientation == Orientation.Type.west;
				break;			
			case TetriminoId.Type.typeZ:
			case TetriminoId.Type.typeS:
			case TetriminoId.Type.typeI:
				isRedundant = orientation == Orientation.Type.south || orientation == Orientation.Type.west;
				break;
			}

			if (!isRedundant)
			{
				int index = GetMatrixIndex(orientation, rootMinoCoords[0], rootMinoCoords[1]);
				mIsMovePushedArray[index] = true;

				move.mIsValid		= true;
				move.PathSize= 0;
				// Follows the back links from the landing node to the root, so actions come out
				// last-first. The path is written into the grid node that was passed in.
				for (; mMatrixNode[index].mLastAction != Action.type.count; index = mMatrixNode[index].mLastIndex)
				{
					move.Path[move.PathSize++] = mMatrixNode[index].mLastAction;
				}

				// Reverse path
				for (int i = -1, half = move.PathSize; ++i < --half;)
				{
					Action.type storage	= move.Path[i];
					move.Path[i]		= move.Path[half];
					move.Path[half]		= storage;
				}

				list.Add(move);
			}
		}
		
		/// <summary>
		/// Maps east, south or west to one mino and moves the root by that mino's offset. Returns
		/// whether the node at that position, under the summed orientation, was already emitted.
		/// </summary>
		protected bool IsRedundantWithOtherOrientation(Tetrimino tetrimino, Orientation.Type currentOrientation, int[] rootMinoCoords, Orientation.Type rotation)
		{
			int[] offsetFromRoot = { 0, 0 };

			Tetrimino.MinoID testId = Tetrimino.MinoID.minoIDInvalid;
			switch (rotation)
			{
			case Orientation.Type.east:		testId = Tetrimino.MinoID.minoIDOne;	break;
			case Orientation.Type.south:	testId = Tetrimino.MinoID.minoIDThree;	break;
			case Orientation.Type.west:		testId = Tetrimino.MinoID.minoIDTwo;	break;
			}

			tetrimino.GetPatternOffset(currentOrientation, testId, offsetFromRoot);

			int index = GetMatrixIndex(	GetOrientationSum(currentOrientation, rotation),
										rootMinoCoords[0] + offsetFromRoot[0],
										rootMinoCoords[1] + offsetFromRoot[1]);
			return mIsMovePushedArray[index];
		}

		protected Orientation.Type GetOrientationSum(Orientation.Type orientation, Orientation.Type add)
		{
			// Orientations add modulo 4, so 3 plus 2 gives 1.
			return (Orientation.Type)(((int)orientation + (int)add) % 4);
		}

		protected void ClearArray()
		{
			// Drops the nodes and both arrays. GenerateMoves needs Reset to reallocate them first.
			if (mMatrixNode != null)
			{
				for (int i = 0; i < mMatrixNode.Length; ++i)
				{
					mMatrixNode[i] = null;
				}
				mMatrixNode = null;
			}
			if (mIsMovePushedArray != null)
			{
				mIsMovePushedArray = null;
			}
		}

		protected readonly ObnerixCore mCurrentState;
		protected int mMatrixWidth;
		protected int mMatrixHeight;
		protected int mRowStepSize;
		protected AIMovePath[] mMatrixNode;
		protected bool[] mIsMovePushedArray;
		protected IntQueue mIndexQueue;
		protected int[,,] mCurrentTetriminoOffset = new int[4, 4, 2];
	}
}
