/*
 * Holds one ghost placement: its ids, column, row, orientation and validity flag, plus an initial
 * index and a select count.
 */
namespace DRASANEX.ObnerixCore 
{
    public class OneInputControlGhost
    {
        public sbyte mGhostId;
        public int mPositionId;
        public int mPositionColumn;
        public int mPositionRow;
        public bool mValid;
        public Orientation.Type mOrientation;
		public int mInitialIdx;
		public int mSelectCount;

        public OneInputControlGhost() { }

        /// <summary>
        /// This overload leaves mInitialIdx and mSelectCount at 0.
        /// </summary>
        public OneInputControlGhost(sbyte ghostId, int positionId, int col, int row, Orientation.Type orientation, bool valid)
        {
            mGhostId = ghostId;
            mPositionId = positionId;
            mPositionColumn = col;
            mPositionRow = row;
            mOrientation = orientation;
            mValid = valid;
        }
		
		/// <summary>
		/// Sets every field: the six values of the shorter overload plus mInitialIdx and
		/// mSelectCount.
		/// </summary>
		public OneInputControlGhost(sbyte ghostId, int positionId, int col, int row, Orientation.Type orientation, bool valid, int initIdx, int selCount)
		{
			mGhostId = ghostId;
			mPositionId = positionId;
			mPositionColumn = col;
			mPositionRow = row;
			mOrientation = orientation;
			mValid = valid;
			mInitialIdx = initIdx;
			mSelectCount = selCount;
		}		
    }

} // namespace DRASANEX.ObnerixCore 
