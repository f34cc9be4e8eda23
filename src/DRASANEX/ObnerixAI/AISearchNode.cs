/*
 * A plain record for one AI search node: child count, next index, score, explored-node count, hold
 * flags, and the piece's type, position and orientation. The constructor zeroes every field and
 * sets type and orientation to invalid.
 */
using System;
using DRASANEX.ObnerixCore;

namespace DRASANEX.ObnerixAI
{
	public class AISearchNode
	{
		public AISearchNode()
		{
			mChildCount		= 0;
			mNextIndex		= 0;
			mValue			= 0;
			mIsHolding		= false;
			mIsHoldEmpty	= false;
			mTetriminoType	= TetriminoId.Type.typeInvalid;
			mPositionColumn	= 0;
			mPositionRow	= 0;
			mOrientation	= Orientation.Type.invalid;
			mExploredNodes	= 0;
		}
		
		public ushort					mChildCount;
		public int				mValue;
		public uint				mNextIndex;
		public bool					mIsHolding;
		public bool					mIsHoldEmpty;

		public TetriminoId.Type		mTetriminoType;
		public int				mPositionColumn;
		public int				mPositionRow;
		public Orientation.Type	mOrientation;
		public int[]			mLineCleared = new int[4];
		
		public uint				mExploredNodes;
	}
}
