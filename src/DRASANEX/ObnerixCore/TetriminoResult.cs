/*
 * Holds the outcome of one locked piece: lines cleared, any special rotation move, hard and soft
 * drop distances, whether it was hard dropped, whether it was an all clear, and a percentage
 * value. ObnerixScore reads it from its listener and passes it to the score calculator.
 */
namespace DRASANEX.ObnerixCore
{
    public class TetriminoResult
    {
        public int                          mLineClearedCount;
        public RotationSpecialMove.Type     mRotationSpecialMove;
        public int                          mHardDroppedLines;
        public int                          mSoftDroppedLines;
        public bool                         mHardDropped;
        public bool                         mIsAllClear;
        public int                          mOneTouchGhostPercentageWhenSelected;

        public TetriminoResult()
        {
            this.mLineClearedCount       = 0;
            // Starts with the invalid rotation move type; Reset restores these same defaults.
            this.mRotationSpecialMove    = RotationSpecialMove.Type.invalid;
            this.mHardDroppedLines       = 0;
            this.mSoftDroppedLines       = 0;
            this.mHardDropped            = false;
            this.mIsAllClear            = false;
            this.mOneTouchGhostPercentageWhenSelected = 0;
        }

        public void Assign(TetriminoResult result)
        {
            // Copies every field into this instance, so a holder can refresh its result without
            // replacing the reference; result must not be null.
            this.mLineClearedCount       = result.mLineClearedCount;
            this.mRotationSpecialMove    = result.mRotationSpecialMove;
            this.mHardDroppedLines       = result.mHardDroppedLines;
            this.mSoftDroppedLines       = result.mSoftDroppedLines;
            this.mHardDropped            = result.mHardDropped;
            this.mIsAllClear             = result.mIsAllClear;
            this.mOneTouchGhostPercentageWhenSelected = result.mOneTouchGhostPercentageWhenSelected;
        }

        public void Reset()
        {
            this.mLineClearedCount       = 0;
            this.mRotationSpecialMove    = RotationSpecialMove.Type.invalid;
            this.mHardDroppedLines       = 0;
            this.mSoftDroppedLines       = 0;
            this.mHardDropped            = false;
            this.mIsAllClear             = false;
            this.mOneTouchGhostPercentageWhenSelected = 0;
        }
    }
}
