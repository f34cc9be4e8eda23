/*
 * Holds the AI's shared constants, the key actions a piece can take, and AIMovePath, one reachable
 * placement of a piece. An AIMovePath stores the column, row and orientation, the score and
 * selection count, and the key sequence that reaches the placement. Only the first mPathSize
 * entries of the fixed 128-slot action array count; the constructors, Reset and RegistData keep
 * the other slots at invalid.
 */
using System;
using DRASANEX.ObnerixCore;

namespace DRASANEX.ObnerixAI
{
	public class Constant
	{
		public enum Type
		{
			kMaxChildCount = 128,
			kMinStateValue = Int32.MinValue + 1,
			kMaxDepth = 256,
		}
	}
	
	public class Action
	{
		public enum type
		{
			keyFirst = 0,

			/// <summary>
			/// keyCW shares value 0 with keyFirst, so code that writes keyFirst records a clockwise
			/// rotation; count (6) is the number of real keys and is also used as a marker, and
			/// invalid is 7.
			/// </summary>
			keyCW = keyFirst,
			keyCCW,
			keyLeft,
			keyRight,
			keyDown,
			keyDrop,

			count,
			invalid = count + 1
		}

		/// <summary>
		/// Needs an Action instance although it reads no state; only 0 through 5 pass, so count and
		/// invalid are both rejected.
		/// </summary>
		public bool IsValid(type action)
		{
			return (0 <= action && action < type.count);
		}
	}

	public class AIMovePath : IComparable <AIMovePath>
	{
		public bool					mIsVisible;
		public bool					mIsValid;
		public int				mPositionColumn;
		public int				mPositionRow;
		public Orientation.Type	mOrientation;
		public float				mValue;
		public Action.type			mLastAction;
		public int				mLastIndex;
		public int				mSelectedCount;
		public int				mInitialOrderIndex; //used as tie-breaker
		public bool					mIsHolding;

		static readonly int kPathMaxSize = 128;
		int mPathSize;
		Action.type[] mPath = new Action.type[kPathMaxSize];

		public AIMovePath()
		{
			mPositionColumn	= 0;
			mPositionRow	= 0;
			mOrientation	= Orientation.Type.invalid;
			mValue			= 0;
			mLastAction		= Action.type.invalid;
			mLastIndex		= 0;
			mSelectedCount	= 0;
			mInitialOrderIndex	= 0;
			mPathSize			= 0;
			for (int i = 0; i < kPathMaxSize; ++i)
			{
				mPath[i] = Action.type.invalid;
			}
		}
		
		public AIMovePath(int col, int row, Orientation.Type orientation)
		{
			mPositionColumn	= col;
			mPositionRow	= row;
			mOrientation	= orientation;
			mValue			= 0;
			mLastAction		= Action.type.invalid;
			mLastIndex		= 0;
			mSelectedCount	= 0;
			mInitialOrderIndex	= 0;
			mPathSize			= 0;
			for (int i = 0; i < kPathMaxSize; ++i)
			{
				mPath[i] = Action.type.invalid;
			}
		}
		
		public AIMovePath(AIMovePath rhs)
		{
			RegistData(rhs);
		}

		virtual public void Destruct()
		{
		}

		/// <summary>
		/// Sorting orders by more selections first, then by lower value, then by lower initial
		/// index. It returns 0 only when all three keys are equal.
		/// </summary>
		public int CompareTo(AIMovePath other)
		{
			if (mSelectedCount == other.mSelectedCount && mValue == other.mValue && mInitialOrderIndex == other.mInitialOrderIndex)
			{
				return 0;
			}
			return ((mSelectedCount > other.mSelectedCount) || (mSelectedCount == other.mSelectedCount && mValue < other.mValue) || (mSelectedCount == other.mSelectedCount && mValue == other.mValue && mInitialOrderIndex < other.mInitialOrderIndex)) ? -1 : 1;
		}

		public int GetPathActionSize()
		{
			return mPathSize;
		}
		
		public Action.type GetPathAction(int actionNumber)
		{
			// Negative indices and indices at or past the used size return invalid instead of
			// throwing.
			return (actionNumber < 0 || mPathSize <= actionNumber) ? Action.type.invalid : mPath[actionNumber];
		}
		
		public void SetPathAction(int actionNumber, Action.type action)
		{
			// Only the array bounds 0 to 127 apply, not mPathSize, so a write past the used size
			// does not lengthen the path.
			if (mPath[actionNumber] != action)
			{
				mPath[actionNumber] = action;
			}
		}

		public bool DoesPathMatch(AIMovePath path)
		{
			// Compares placement only, so two paths that reach the same cell and orientation with
			// different keys still match.
			return ((path.mPositionColumn == mPositionColumn) && (path.mPositionRow == mPositionRow) && (path.mOrientation == mOrientation));
		}

		public int PathSize
		{
			get
			{
				return mPathSize;
			}
			set
			{
				mPathSize = value;
			}
		}
		
		public Action.type[] Path
		{
			get
			{
				return mPath;
			}
			set
			{
				mPath = value;
			}
		}

		/// <summary>
		/// Copies every field except mIsVisible. It clears all 128 slots first, so entries past the
		/// source's size stay invalid.
		/// </summary>
		public void RegistData(AIMovePath source)
		{
			for (int i = 0; i < kPathMaxSize; ++i)
			{
				mPath[i] = Action.type.invalid;
			}

			mIsValid		= source.mIsValid;
			mPositionColumn		= source.mPositionColumn;
			mPositionRow		= source.mPositionRow;
			mOrientation	= source.mOrientation;
			mValue			= source.mValue;
			mLastAction		= source.mLastAction;
			mLastIndex		= source.mLastIndex;
			mSelectedCount	= source.mSelectedCount;
			mInitialOrderIndex	= source.mInitialOrderIndex;
			mIsHolding			= source.mIsHolding;
			mPathSize			= source.mPathSize;
			for (int i = 0; i < mPathSize; ++i)
			{
				mPath[i] = source.mPath[i];
			}
		}

		/// <summary>
		/// Leaves mIsValid, mIsHolding and mIsVisible as they are.
		/// </summary>
		public void Reset()
		{
			mPositionColumn	= 0;
			mPositionRow	= 0;
			mOrientation	= Orientation.Type.invalid;
			mValue			= 0;
			mLastAction		= Action.type.invalid;
			mLastIndex		= 0;
			mSelectedCount	= 0;
			mInitialOrderIndex	= 0;
			mPathSize			= 0;
			for (int i = 0; i < kPathMaxSize; ++i)
			{
				mPath[i] = Action.type.invalid;
			}
		}
	}
}
