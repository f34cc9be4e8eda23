/*
 * Supplies the Z-shaped piece's data to Tetrimino. The constructor copies a four-row pattern table
 * and eight five-point rotation tables into the base arrays, which Fits, Rotate and
 * ApplyRootRotationOffset then read. The overrides name mino two as the pivot and set each mino's
 * attachment slots to match pattern row 0. The base constructor runs first and calls Reset, and
 * these tables are filled before any caller can call Initialize.
 */
using System.Collections.ObjectModel;

namespace DRASANEX.ObnerixCore
{
    public class ZTetrimino : Tetrimino
    {
        //! Constructor.
        public ZTetrimino(Matrix matrix) : base(matrix)
        {
            // The row index is (int)Orientation.Type, and each row lists the (x, y) offsets from
            // the root for minos 0 to 3. With the root at (5,20), row 0 gives (5,20), (6,20),
            // (6,19), (7,19), and row 1 gives (5,20), (5,19), (4,19), (4,18). The declared size
            // must match the initializer, which fixes orientationTypeCount at 4.
            int[,] patternOffsets = new int[(int)Orientation.Type.orientationTypeCount, (int)MinoID.minoIDCount * (int)CoordID.coordIDCount]
            {
                { 0,  0, 	1,  0, 	1, -1, 	 2, -1 },
                { 0,  0, 	0, -1, -1, -1, 	-1, -2 },
                { 0,  0,   -1,  0, -1,  1, 	-2,  1 },
                { 0,  0,	0,  1,	1,  1, 	 1,  2 }
            };

            for(int orientation=0; orientation<(int)Orientation.Type.orientationTypeCount; ++orientation)
            {
                for(int offset=0; offset<(int)MinoID.minoIDCount * (int)CoordID.coordIDCount; ++offset)
                {
                    mPatternOffsets[orientation, offset] = patternOffsets[orientation, offset];
                }
            }

            // Five (x, y) root shifts, in the order Rotate tries them. Each table is the negation
            // of its reverse, so (2,0) here pairs with (-2,0) in eastToNorth. Turning and then
            // turning back at the same point therefore returns the root to where it started.
            ReadOnlyCollection<int> northToEastRootOffsets = new ReadOnlyCollection<int>(new int[(int)RotationPointID.rotationPointCount * (int)CoordID.coordIDCount]
            {
                 2,  0,
                 1,  0,
                 1,  1,
                 2, -2,
                 1, -2
            });

            ReadOnlyCollection<int> northToWestRootOffsets = new ReadOnlyCollection<int>(new int[(int)RotationPointID.rotationPointCount * (int)CoordID.coordIDCount]
            {
                 0, -2,
                 1, -2,
                 1, -1,
                 0, -4,
                 1, -4,
            });

            ReadOnlyCollection<int> eastToNorthRootOffsets = new ReadOnlyCollection<int>(new int[(int)RotationPointID.rotationPointCount * (int)CoordID.coordIDCount]
            {
                -2,  0,
                -1,  0,
                -1, -1,
                -2,  2,
                -1,  2,
            });

            // Here the fourth point, (0, 0), tests the turned shape without moving the root;
            // southToEast has the same entry.
            ReadOnlyCollection<int> eastToSouthRootOffsets = new ReadOnlyCollection<int>(new int[(int)RotationPointID.rotationPointCount * (int)CoordID.coordIDCount]
            {
                 0, -2,
                 1, -2,
                 1, -3,
                 0,  0,
                 1,  0,
            });

            ReadOnlyCollection<int> southToEastRootOffsets = new ReadOnlyCollection<int>(new int[(int)RotationPointID.rotationPointCount * (int)CoordID.coordIDCount]
            {
                0, 2,
                -1, 2,
                -1, 3,
                0, 0,
                -1, 0,

            });

            ReadOnlyCollection<int> southToWestRootOffsets = new ReadOnlyCollection<int>(new int[(int)RotationPointID.rotationPointCount * (int)CoordID.coordIDCount]
            {
                -2,  0,
                -1,  0,
                -1,  1,
                -2, -2,
                -1, -2,

            });

            ReadOnlyCollection<int> westToNorthRootOffsets = new ReadOnlyCollection<int>(new int[(int)RotationPointID.rotationPointCount * (int)CoordID.coordIDCount]
            {
                 0,  2,
                -1,  2,
                -1,  1,
                 0,  4,
                -1,  4,

            });

            ReadOnlyCollection<int> westToSouthRootOffsets = new ReadOnlyCollection<int>(new int[(int)RotationPointID.rotationPointCount * (int)CoordID.coordIDCount]
            {
                2,  0,
                1,  0,
                1, -1,
                2,  2,
                1,  2,
            });
            
            // Copies all ten entries of each table; the index runs over the flattened values, not
            // over rotation points.
            for(int rotationPointID=0; rotationPointID<(int)RotationPointID.rotationPointCount * (int)CoordID.coordIDCount; ++rotationPointID)
            {
                mNorthToEastRootOffsets[rotationPointID] = northToEastRootOffsets[rotationPointID];
                mNorthToWestRootOffsets[rotationPointID] = northToWestRootOffsets[rotationPointID];
                mEastToNorthRootOffsets[rotationPointID] = eastToNorthRootOffsets[rotationPointID];
                mEastToSouthRootOffsets[rotationPointID] = eastToSouthRootOffsets[rotationPointID];
                mSouthToEastRootOffsets[rotationPointID] = southToEastRootOffsets[rotationPointID];
                mSouthToWestRootOffsets[rotationPointID] = southToWestRootOffsets[rotationPointID];
                mWestToNorthRootOffsets[rotationPointID] = westToNorthRootOffsets[rotationPointID];
                mWestToSouthRootOffsets[rotationPointID] = westToSouthRootOffsets[rotationPointID];
            }
        }
        
        //! Destructor.
        ~ZTetrimino()
        {
        }

        //! Implementation of GetPivotMino from Tetrimino.
        public override MinoID  GetPivotMino()
        {
            // Mino two sits at offset (1,-1) in pattern row 0, between mino one and mino three.
            return MinoID.minoIDTwo;
        }
        
        //! Implementation of UpdateAttachments from Tetrimino.
        protected override void UpdateAttachments()
        {
            // The slot values describe pattern row 0: each true slot, straight or diagonal, points
            // at another mino. For example, the root's east slot points at mino one one column
            // over, and its southEast slot at mino two at (1,-1). Rotate remaps these slots as the
            // piece turns.
            mMinos[(int)MinoID.minoIDRoot].SetAttached(GroupNeighbours.Type.first, false);
            mMinos[(int)MinoID.minoIDRoot].SetAttached(GroupNeighbours.Type.east, true);
            mMinos[(int)MinoID.minoIDRoot].SetAttached(GroupNeighbours.Type.south, false);
            mMinos[(int)MinoID.minoIDRoot].SetAttached(GroupNeighbours.Type.west, false);
            mMinos[(int)MinoID.minoIDRoot].SetAttached(GroupNeighbours.Type.northEast, false);
            mMinos[(int)MinoID.minoIDRoot].SetAttached(GroupNeighbours.Type.southEast, true);
            mMinos[(int)MinoID.minoIDRoot].SetAttached(GroupNeighbours.Type.southWest, false);
            mMinos[(int)MinoID.minoIDRoot].SetAttached(GroupNeighbours.Type.orientationCount, false);

            // Mino one at (1,0) joins the root to its west, mino two to its south and mino three
            // at (2,-1) diagonally.
            mMinos[(int)MinoID.minoIDOne].SetAttached(GroupNeighbours.Type.first, false);
            mMinos[(int)MinoID.minoIDOne].SetAttached(GroupNeighbours.Type.east, false);
            mMinos[(int)MinoID.minoIDOne].SetAttached(GroupNeighbours.Type.south, true);
            mMinos[(int)MinoID.minoIDOne].SetAttached(GroupNeighbours.Type.west, true);
            mMinos[(int)MinoID.minoIDOne].SetAttached(GroupNeighbours.Type.northEast, false);
            mMinos[(int)MinoID.minoIDOne].SetAttached(GroupNeighbours.Type.southEast, true);
            mMinos[(int)MinoID.minoIDOne].SetAttached(GroupNeighbours.Type.southWest, false);
            mMinos[(int)MinoID.minoIDOne].SetAttached(GroupNeighbours.Type.orientationCount, false);

            // Mino two at (1,-1) joins mino one toward first and mino three to the east; its
            // eighth slot marks the root at (0,0), diagonally toward first and west.
            mMinos[(int)MinoID.minoIDTwo].SetAttached(GroupNeighbours.Type.first, true);
            mMinos[(int)MinoID.minoIDTwo].SetAttached(GroupNeighbours.Type.east, true);
            mMinos[(int)MinoID.minoIDTwo].SetAttached(GroupNeighbours.Type.south, false);
            mMinos[(int)MinoID.minoIDTwo].SetAttached(GroupNeighbours.Type.west, false);
            mMinos[(int)MinoID.minoIDTwo].SetAttached(GroupNeighbours.Type.northEast, false);
            mMinos[(int)MinoID.minoIDTwo].SetAttached(GroupNeighbours.Type.southEast, false);
            mMinos[(int)MinoID.minoIDTwo].SetAttached(GroupNeighbours.Type.southWest, false);
            mMinos[(int)MinoID.minoIDTwo].SetAttached(GroupNeighbours.Type.orientationCount, true);

            // Mino three at (2,-1) touches mino two to its west and mino one at (1,0) diagonally
            // through the eighth slot.
            mMinos[(int)MinoID.minoIDThree].SetAttached(GroupNeighbours.Type.first, false);
            mMinos[(int)MinoID.minoIDThree].SetAttached(GroupNeighbours.Type.east, false);
            mMinos[(int)MinoID.minoIDThree].SetAttached(GroupNeighbours.Type.south, false);
            mMinos[(int)MinoID.minoIDThree].SetAttached(GroupNeighbours.Type.west, true);
            mMinos[(int)MinoID.minoIDThree].SetAttached(GroupNeighbours.Type.northEast, false);
            mMinos[(int)MinoID.minoIDThree].SetAttached(GroupNeighbours.Type.southEast, false);
            mMinos[(int)MinoID.minoIDThree].SetAttached(GroupNeighbours.Type.southWest, false);
            mMinos[(int)MinoID.minoIDThree].SetAttached(GroupNeighbours.Type.orientationCount, true);
        }
    };
}
