/*
 * Models one four-mino piece moving on a Matrix. A subclass fills the pattern and rotation-offset
 * tables. Initialize copies a root mino's attributes onto the four minos and places them. The move
 * methods test cells with Matrix.IsCellAvailable before changing any stored coordinate. Every
 * position derives from the root cell plus the pattern offsets of the root's current orientation:
 * mRootMino carries the orientation and mMinosMatrixCoords the cells. Rotate tries up to five
 * shifted root positions in order and remaps each mino's neighbour attachments. OnLocked writes
 * the minos into a Matrix and then calls Reset, after which Initialize is needed again.
 */
namespace DRASANEX.ObnerixCore
{
    public abstract class Tetrimino
    {
        /// <summary>
        /// Indexes the four minos. minoIDCount is 4 and every alias after it shares that value, so
        /// those aliases cannot appear as separate cases in one switch.
        /// </summary>
        public enum MinoID
        {
            minoIDRoot,
            minoIDOne,
            minoIDTwo,
            minoIDThree,
            minoIDCount,
            minoIDMax = minoIDCount,
            minoCount = minoIDCount,
            count = minoIDCount,
            minoId_e = minoIDCount,
            minoIDInvalid = -1
        };

        /// <summary>
        /// X is the column and Y the row; coordinate arrays store them as pairs at index minoID *
        /// coordIDCount + coord.
        /// </summary>
        public enum CoordID
        {
            coordIDX,
            coordIDY,
            coordIDCount,
            coordIDInvalid = -1
        };
        
        /// <summary>
        /// The five candidate root shifts, which Rotate tries in this order; mIsRotation5Used
        /// records a success at the fifth.
        /// </summary>
        public enum RotationPointID
        {
            rotationPointOne,
            rotationPointTwo,
            rotationPointThree,
            rotationPointFour,
            rotationPointFive,
            rotationPointCount,
            rotationPointInvalid = -1
        }
        
        /// <summary>
        /// Written by Reset into every slot of mMinosMatrixCoords, so coordinates read -1 until
        /// Initialize places the piece.
        /// </summary>
        public const int kInvalidMatrixCoord = -1;
        
        protected enum Action
        {
            actionInitialization,
            actionTranslation,
            actionRotation,
            actionCount,
            actionInvalid = -1
        };
        
        /// <summary>
        /// Set by Initialize, Translate and Rotate, and cleared to actionInvalid by Reset; it is
        /// left for FindRotationSpecialMove overrides to read.
        /// </summary>
        protected Action mLastPerformedAction;
        /// <summary>
        /// Only Rotate sets this, when rotation point five is the first to fit; only Translate and
        /// Reset clear it.
        /// </summary>
        protected bool mIsRotation5Used;
        protected Matrix mMatrix;
        private Mino mRootMino;
        
        /// <summary>
        /// One row per orientation, each holding eight ints: every mino's (x, y) offset from the
        /// root cell, at index minoID * 2 + coord. The subclass constructor fills it.
        /// </summary>
        protected int[,] mPatternOffsets = new int[(int)Orientation.Type.orientationTypeCount, (int)MinoID.minoIDCount * (int)CoordID.coordIDCount];
        /// <summary>
        /// Each rotation table holds five (x, y) root shifts, one per RotationPointID, at index
        /// point * 2 + coord. ApplyRootRotationOffset picks the table from the start and target
        /// orientations.
        /// </summary>
        protected int[] mNorthToEastRootOffsets = new int[(int)RotationPointID.rotationPointCount * (int)CoordID.coordIDCount];
        protected int[] mNorthToWestRootOffsets = new int[(int)RotationPointID.rotationPointCount * (int)CoordID.coordIDCount];
        protected int[] mEastToNorthRootOffsets = new int[(int)RotationPointID.rotationPointCount * (int)CoordID.coordIDCount];
        protected int[] mEastToSouthRootOffsets = new int[(int)RotationPointID.rotationPointCount * (int)CoordID.coordIDCount];
        protected int[] mSouthToEastRootOffsets = new int[(int)RotationPointID.rotationPointCount * (int)CoordID.coordIDCount];
        protected int[] mSouthToWestRootOffsets = new int[(int)RotationPointID.rotationPointCount * (int)CoordID.coordIDCount];
        protected int[] mWestToNorthRootOffsets = new int[(int)RotationPointID.rotationPointCount * (int)CoordID.coordIDCount];
        protected int[] mWestToSouthRootOffsets = new int[(int)RotationPointID.rotationPointCount * (int)CoordID.coordIDCount];
        
        /// <summary>
        /// These are the piece's own mino objects, distinct from mRootMino. Initialize copies the
        /// root's attributes into them, and OnLocked hands them to the Matrix.
        /// </summary>
        protected Mino[] mMinos = new Mino[(int)MinoID.minoIDCount];
        /// <summary>
        /// Absolute cells of the four minos, flattened as minoID * 2 + coord; GetMinoCol and
        /// GetMinoRow read them.
        /// </summary>
        private int[] mMinosMatrixCoords = new int[(int)MinoID.minoIDCount * (int)CoordID.coordIDCount];
        
        //! Constructor for Tetrimino.
        public Tetrimino(Matrix matrix)
        {
            
            // The minos are allocated once here and reused across Reset and Initialize cycles;
            // neither of those reallocates them.
            for(int i=0; i<(int)MinoID.minoIDCount; ++i)
            {
                mMinos[i] = new Mino();
            }
            
            mLastPerformedAction = Action.actionInvalid;
            mIsRotation5Used = false;
            
            mMatrix = matrix;
            mRootMino = null;
            
            // Leaves mRootMino null and every coordinate at kInvalidMatrixCoord, so IsInitialized
            // reports false until Initialize is called.
            Reset();
        }
        
        //! Destructor for Tetrimino.
        ~Tetrimino()
        {
            mRootMino = null;
        }

        //! Initializes the tetrimino at the given position. mRootMino must be valid.
        public void Initialize(int[] rootMinoStartMatrixCoords)
        {
            Initialize(rootMinoStartMatrixCoords, mRootMino);
        }

        /// <summary>
        /// rootMino must be non-null because it is dereferenced at once. Only mMinos[0] takes its
        /// group ID, while all four minos take its orientation, colors and info. Coordinates are
        /// computed after mRootMino is assigned because GetOrientation reads it.
        /// </summary>
        public void Initialize(int[] rootMinoStartMatrixCoords, Mino rootMino)
        {
            mRootMino = rootMino;
            mMinos[0].SetGroupID(mRootMino.GetGroupID());
            
            for(int i=0; i<(int)MinoID.minoIDCount; ++i)
            {
                mMinos[i].SetOrientation(mRootMino.GetOrientation());
                mMinos[i].SetColor(mRootMino.GetColor());
                mMinos[i].SetAltColor(mRootMino.GetAltColor());
                mMinos[i].SetAdditionalInfo(mRootMino.GetAdditionalInfo());
                mMinos[i].SetInfoType(mRootMino.GetInfoType());
                mMinos[i].SetInfoTypeId(mRootMino.GetInfoTypeId());
            }
            
            mLastPerformedAction = Action.actionInitialization;

            // Places all four minos at the root cell plus the pattern row of the root's
            // orientation.
            UpdateMinosMatrixCoordsFromRoot(rootMinoStartMatrixCoords, GetOrientation());
            
            // Attachments are set last, once the minos hold their attributes and cells.
            UpdateAttachments();
        }

        public bool IsInitialized()		// check if this Tetrimino is playable
        {
            return mRootMino != null;
        }
        
        /// <summary>
        /// Only tests the cells; placing the piece is done by Initialize.
        /// </summary>
        public bool CanSpawn(int[] rootMinoStartMatrixCoords, Orientation.Type orientation)
        {
            return Fits(rootMinoStartMatrixCoords, orientation);
        }

        /// <summary>
        /// Tests every step from 1 to distance, not only the end, so the piece cannot pass through
        /// an unavailable cell. For example, distance 3 east tests columns +1, +2 and +3 for all
        /// four minos. Distance 0 or less returns true without testing anything. A direction with
        /// no x or y offset re-tests the current cells.
        /// </summary>
        public bool CanTranslate(Orientation.Type direction, int distance)
        {
            bool hasNoCollision = true;

            for(int i=1; (i<=distance) && (hasNoCollision != false); ++i)
            {
                int translateX = GetOrientedOffsetX(i, direction);
                int translateY = GetOrientedOffsetY(i, direction);

                for(int minoID=0; minoID<(int)MinoID.minoIDCount && (hasNoCollision != false); ++minoID)
                {
                    int newMinoCol = GetMinoCol((MinoID)minoID) + translateX;
                    int newMinoRow = GetMinoRow((MinoID)minoID) + translateY;
                    
                    hasNoCollision = mMatrix.IsCellAvailable(newMinoCol, newMinoRow);
                }
            }
            
            return hasNoCollision;
        }

        /// <summary>
        /// On failure nothing changes, including mLastPerformedAction. On success the piece jumps
        /// straight to the end cell and the rotation-five flag is cleared, so the last action reads
        /// as a translation.
        /// </summary>
        public bool Translate(Orientation.Type direction, int distance)
        {
            bool successfulTranslate = true;

            successfulTranslate = CanTranslate(direction, distance);
            
            if(successfulTranslate)
            {
                mLastPerformedAction = Action.actionTranslation;
                mIsRotation5Used = false;
                
                int translateX = GetOrientedOffsetX(distance, direction);
                int translateY = GetOrientedOffsetY(distance, direction);
                OffsetMinosMatrixCoords(translateX, translateY);
            }
            
            return successfulTranslate;
        }
        
        /// <summary>
        /// Steps one cell at a time until a step fails, then returns the number of steps taken; 0
        /// means the piece was already blocked. Each step is a separate Translate call.
        /// </summary>
        public int TranslateToLimit(Orientation.Type direction)
        {
            int translateDistance = 0;
            
            while(Translate(direction, 1))
            {
                translateDistance++;
            }
            
            return translateDistance;
        }
        
        /// <summary>
        /// When isFitInMatrix is false the rotation is applied around the unshifted root without
        /// any fit test, yet the method still returns false.
        /// </summary>
        public bool Rotate(bool clockwise, bool isFitInMatrix = true)
        {
            bool successfulRotate = false;

            Orientation.Type crtOrientation = mRootMino.GetOrientation();
            // Adds 1 or -1 and wraps over orientationTypeCount (4); the added 4 keeps the sum
            // non-negative. For example, index 0 turned counterclockwise gives (0 - 1 + 4) % 4 =
            // 3.
            Orientation.Type desiredOrientation = (Orientation.Type)(((int)crtOrientation + (!clockwise ? -1 : 1) + (int)Orientation.Type.orientationTypeCount) % (int)Orientation.Type.orientationTypeCount);

            // If isFitInMatrix is false, these unshifted coordinates are the ones used, so the
            // root cell stays put.
            int[] rootMinoCoords = new int[(int)CoordID.coordIDCount];
            rootMinoCoords[(int)CoordID.coordIDX] = GetMinoCol(MinoID.minoIDRoot);
            rootMinoCoords[(int)CoordID.coordIDY] = GetMinoRow(MinoID.minoIDRoot);
            
            if (isFitInMatrix)
            {
                // Stops at the first rotation point whose shifted root fits. The root is reloaded
                // on each pass because ApplyRootRotationOffset adds in place. With the Z tables, a
                // root at (5,20) turning from first to east tries (7,20), (6,20), (6,21), (7,18)
                // and then (6,18).
                for (int rotationPointID = 0; (rotationPointID < (int) RotationPointID.rotationPointCount) && !successfulRotate; ++rotationPointID)
                {
                    rootMinoCoords[(int) CoordID.coordIDX] = GetMinoCol(MinoID.minoIDRoot);
                    rootMinoCoords[(int) CoordID.coordIDY] = GetMinoRow(MinoID.minoIDRoot);

                    ApplyRootRotationOffset(rootMinoCoords, crtOrientation, desiredOrientation,
                        (RotationPointID) rotationPointID);
                    successfulRotate = Fits(rootMinoCoords, desiredOrientation);

                    if (successfulRotate && rotationPointID == (int) RotationPointID.rotationPointFive)
                    {
                        mIsRotation5Used = true;
                    }
                }
            }

            // Orientation lives on mRootMino, so only that mino is updated here; mMinos keep the
            // orientation copied at Initialize.
            if (successfulRotate || !isFitInMatrix)
            {
                mLastPerformedAction = Action.actionRotation;

                mRootMino.SetOrientation(desiredOrientation);
                UpdateMinosMatrixCoordsFromRoot(rootMinoCoords, desiredOrientation);
                
                // Each mino's attachment flags turn with the piece. They are first gathered into a
                // fresh array from the old slots and only then written back, so no slot is read
                // after it has been overwritten.
                for (int minoID=0; minoID<(int)MinoID.minoIDCount; ++minoID)
                {
                    bool[] isNeighbourAttached = new bool[(uint)GroupNeighbours.Type.orientationCount * 2];
                    
                    for (GroupNeighbours.Type neighbourType = GroupNeighbours.Type.first; neighbourType < GroupNeighbours.Type.orientationCount; ++neighbourType)
                    {
                        if (clockwise)
                        {
                            // Clockwise, new slot k takes the old value of slot k - 1, wrapping
                            // over four, so slot 0 takes slot 3. The diagonal at k + 4 likewise
                            // takes old slot k - 1 + 4. This relies on the straight slots sitting
                            // below GroupNeighbours.Type.orientationCount, with each diagonal four
                            // higher.
                            GroupNeighbours.Type rotatedNeighbourType = (GroupNeighbours.Type)(((int)neighbourType + (int)Orientation.Type.orientationTypeCount - 1) % (int)Orientation.Type.orientationTypeCount);

                            isNeighbourAttached[(int)neighbourType] = mMinos[minoID].IsAttached(rotatedNeighbourType);
                            
                            GroupNeighbours.Type rotatedNeighbourDiagonalType = rotatedNeighbourType + (int)Orientation.Type.orientationTypeCount;
                            
                            isNeighbourAttached[(int)neighbourType + (int)Orientation.Type.orientationTypeCount] = mMinos[minoID].IsAttached(rotatedNeighbourDiagonalType);
                        }
                        else
                        {
                            // Counterclockwise, new slot k takes old slot k + 1, so slot 3 takes
                            // slot 0; diagonals shift the same way, four higher.
                            GroupNeighbours.Type rotatedNeighbourType = (GroupNeighbours.Type)(((int)neighbourType + 1) % (int)Orientation.Type.orientationTypeCount);
                            
                            isNeighbourAttached[(int)neighbourType] = mMinos[minoID].IsAttached(rotatedNeighbourType);
                            
                            GroupNeighbours.Type rotatedNeighbourDiagonalType = rotatedNeighbourType + (int)Orientation.Type.orientationTypeCount;
                            
                            isNeighbourAttached[(int)neighbourType + (int)Orientation.Type.orientationTypeCount] = mMinos[minoID].IsAttached(rotatedNeighbourDiagonalType);
                        }
                    }

                    // Writes back all orientationCount * 2 slots, straight and diagonal.
                    for (GroupNeighbours.Type neighbourType = GroupNeighbours.Type.first; (int)neighbourType < isNeighbourAttached.Length; ++neighbourType)
                    {
                        mMinos[minoID].SetAttached(neighbourType, isNeighbourAttached[(int)neighbourType]);
                    }
                }
            }
            
            return successfulRotate;
        }
        
        //! Sets the position of the tetrimino.
        public void SetPosition(int row, int col)
        {
            // Shifts every mino by the root's delta so the root lands on (col, row); row is the
            // first argument. There is no fit check and mLastPerformedAction is left unchanged.
            // Example: with the root at (5,20), SetPosition(18, 3) shifts every mino by (-2, -2).
            int offsetX = col - GetMinoCol(MinoID.minoIDRoot);
            int offsetY = row - GetMinoRow(MinoID.minoIDRoot);

            OffsetMinosMatrixCoords(offsetX, offsetY);
        }
        
        //! Sets the orientation for the tetrimino.
        public void SetOrientation(Orientation.Type orientation)
        {
            // Turns one step per unit of index difference, with no kicks and no fit checks. Going
            // from index 0 to 3 takes three clockwise steps, and from 3 to 0 three
            // counterclockwise ones. Each step keeps the root cell fixed and records a rotation as
            // the last action.
            int deltaOrientation = (int)orientation - (int)GetOrientation();
            bool clockwise = true;
            if (deltaOrientation < 0)
            {
                deltaOrientation *= -1;
                clockwise = false;
            }
            
            for (int i=0; i<deltaOrientation; ++i)
            {
                Rotate(clockwise, false);
            }
        }
        
        public void SetPositionAndOrientation(int row, int col, Orientation.Type orientation)
        {
            // Rotating keeps the root cell fixed, so after both calls the root sits at (col, row)
            // and the other minos follow the new orientation's pattern.
            SetOrientation(orientation);
            SetPosition(row, col);
        }

        //! Updates everything related to tetrimino when it is's lock in the game area.
        public RotationSpecialMove.Type OnLocked(Matrix matrix)
        {
            // Computed before AddMinosToMatrix and Reset, while the coordinates, the last action
            // and the rotation-five flag still describe the locked piece; Reset clears all of
            // them.
            RotationSpecialMove.Type specialMove = FindRotationSpecialMove();
        
            // Writes into the matrix passed in, which is a separate argument from mMatrix, the
            // matrix used for the collision tests.
            AddMinosToMatrix(matrix);
            
            Reset();
        
            return specialMove;
        }
        
        //! Updates everything related to tetrimino when it requests hold.
        public void OnHold()
        {
            // Clears the root and all coordinates, so the piece must go through Initialize before
            // it is moved again.
            Reset();
        }

        //! Returns the color of the tetrimino.
        public Coloring.ID GetColor()
        {
            // mRootMino is null after Reset, so this throws a NullReferenceException on a piece
            // that is not initialized; GetOrientation behaves the same.
            return mRootMino.GetColor();
        }
        
        //! Returns the orientation of the tetrimino.
        public Orientation.Type GetOrientation()
        {
            return mRootMino.GetOrientation();
        }
        
        //! Returns the extreme matrix coordinate along the given direction.
        public int GetExtremeCoord(Orientation.Type direction)
        {
            // Starts from the root's cell and scans all four minos. Direction first gives the
            // highest row, south the lowest row, east the highest column and west the lowest
            // column. For the Z with its root at (5,20) in pattern row 0, the minos sit at (5,20),
            // (6,20), (6,19) and (7,19), giving 20, 19, 7 and 5. Any other direction returns the
            // root's column.
            int minoCol = GetMinoCol(MinoID.minoIDRoot);
            int minoRow = GetMinoRow(MinoID.minoIDRoot);

            for(int minoID=0; minoID<(int)MinoID.minoIDCount; ++minoID)
            {
                int crtMinoCol = GetMinoCol((MinoID)minoID);
                int crtMinoRow = GetMinoRow((MinoID)minoID);
                
                switch(direction)
                {
                    case Orientation.Type.first:
                    {
                        if(crtMinoRow > minoRow)
                        {
                            minoRow = crtMinoRow;
                        }
                        break;
                    }
                    case Orientation.Type.east:
                    {
                        if(crtMinoCol > minoCol)
                        {
                            minoCol = crtMinoCol;
                        }
                        break;
                    }
                    case Orientation.Type.south:
                    {
                        if(crtMinoRow < minoRow)
                        {
                            minoRow = crtMinoRow;
                        }
                        break;
                    }
                    case Orientation.Type.west:
                    {
                        if(crtMinoCol < minoCol)
                        {
                            minoCol = crtMinoCol;
                        }
                        break;
                    }
                    default:
                    {
                        break;
                    }
                };
            }

            return direction == Orientation.Type.first || direction == Orientation.Type.south ? minoRow : minoCol;
        }
        
        //! Returns the mino with the given mino ID.
        public Mino GetMino(MinoID minoID)
        {
            return mMinos[(int)minoID];
        }
        
        //! Returns the column of the minoID in the matrix.
        public int GetMinoCol(MinoID minoID)
        {
            // Returns kInvalidMatrixCoord (-1) after Reset, until Initialize places the piece.
            return mMinosMatrixCoords[(int)minoID * (int)CoordID.coordIDCount + (int)CoordID.coordIDX];
        }
        
        //! Returns the row of the minoID in the matrix.
        public int GetMinoRow(MinoID minoID)
        {
            return mMinosMatrixCoords[(int)minoID * (int)CoordID.coordIDCount + (int)CoordID.coordIDY];
        }
        
        //! Returns the middle of the tetrimino on the column axis.
        public float GetMiddleCol()
        {
            // Averages the smallest and largest column over all four minos as a float, so an even
            // span lands between cells: columns 5 to 7 give 6.0, and columns 4 to 5 give 4.5.
            int minMinoCol = GetMinoCol(MinoID.minoIDOne);
            minMinoCol = minMinoCol >= GetMinoCol(MinoID.minoIDTwo) ? GetMinoCol(MinoID.minoIDTwo) : minMinoCol;
            minMinoCol = minMinoCol >= GetMinoCol(MinoID.minoIDThree) ? GetMinoCol(MinoID.minoIDThree) : minMinoCol;
            minMinoCol = minMinoCol >= GetMinoCol(MinoID.minoIDRoot) ? GetMinoCol(MinoID.minoIDRoot) : minMinoCol;
            
            int maxMinoCol = GetMinoCol(MinoID.minoIDOne);
            maxMinoCol = maxMinoCol <= GetMinoCol(MinoID.minoIDTwo) ? GetMinoCol(MinoID.minoIDTwo) : maxMinoCol;
            maxMinoCol = maxMinoCol <= GetMinoCol(MinoID.minoIDThree) ? GetMinoCol(MinoID.minoIDThree) : maxMinoCol;
            maxMinoCol = maxMinoCol <= GetMinoCol(MinoID.minoIDRoot) ? GetMinoCol(MinoID.minoIDRoot) : maxMinoCol;
            
            return (minMinoCol + maxMinoCol) / 2.0f;
        }

        //! Returns the middle of the tetrimino on the row axis.
        public float GetMiddleRow()
        {
            // Works like GetMiddleCol on rows; Z pattern row 0 with its root at row 20 spans rows
            // 19 to 20, giving 19.5.
            int minMinoRow = GetMinoRow(MinoID.minoIDOne);
            minMinoRow = minMinoRow >= GetMinoRow(MinoID.minoIDTwo) ? GetMinoRow(MinoID.minoIDTwo) : minMinoRow;
            minMinoRow = minMinoRow >= GetMinoRow(MinoID.minoIDThree) ? GetMinoRow(MinoID.minoIDThree) : minMinoRow;
            minMinoRow = minMinoRow >= GetMinoRow(MinoID.minoIDRoot) ? GetMinoRow(MinoID.minoIDRoot) : minMinoRow;
            
            int maxMinoRow = GetMinoRow(MinoID.minoIDOne);
            maxMinoRow = maxMinoRow <= GetMinoRow(MinoID.minoIDTwo) ? GetMinoRow(MinoID.minoIDTwo) : maxMinoRow;
            maxMinoRow = maxMinoRow <= GetMinoRow(MinoID.minoIDThree) ? GetMinoRow(MinoID.minoIDThree) : maxMinoRow;
            maxMinoRow = maxMinoRow <= GetMinoRow(MinoID.minoIDRoot) ? GetMinoRow(MinoID.minoIDRoot) : maxMinoRow;

            return (minMinoRow + maxMinoRow) / 2.0f;
        }

        /// <summary>
        /// coords must hold at least eight ints; it receives each mino's (col, row) as pairs in
        /// mino order.
        /// </summary>
        public void GetMinoCoords(int[] coords)
        {
            for(int minoID=0; minoID<(int)MinoID.minoIDCount; ++minoID)
            {
                coords[minoID * (int)CoordID.coordIDCount + (int)CoordID.coordIDX] = GetMinoCol((MinoID)minoID);
                coords[minoID * (int)CoordID.coordIDCount + (int)CoordID.coordIDY] = GetMinoRow((MinoID)minoID);
            }
        }
        
        /// <summary>
        /// Copies the current cells, then lowers the copy one row at a time (south is -1 in Y)
        /// while every lowered cell is available; the piece itself never moves. The loop ends only
        /// when some mino's next cell is reported unavailable. For example, if minos at rows 20 and
        /// 19 had free rows down to 0 and row -1 were unavailable, the copy would end at rows 1 and
        /// 0.
        /// </summary>
        public void GetGhostMinoCoords(int[] coords)
        {
            GetMinoCoords(coords);

            bool hasNoCollision = true;
            int translateY = GetOrientedOffsetY(1, Orientation.Type.south);

            while (hasNoCollision)
            {
                for (int minoID = 0; minoID < (int) MinoID.minoIDCount && hasNoCollision != false; ++minoID)
                {
                    int newMinoCol = coords[minoID * (int) CoordID.coordIDCount + (int) CoordID.coordIDX];
                    int newMinoRow = coords[minoID * (int) CoordID.coordIDCount + (int) CoordID.coordIDY] + translateY;

                    hasNoCollision = mMatrix.IsCellAvailable(newMinoCol, newMinoRow);
                }

                if (hasNoCollision)
                {
                    for (int minoID = 0; minoID < (int) MinoID.minoIDCount; ++minoID)
                    {
                        coords[minoID * (int) CoordID.coordIDCount + (int) CoordID.coordIDY] += translateY;
                    }
                }
            }
        }
        
        /// <summary>
        /// Writes one mino's offset from the root, for the given orientation, into coords[0] (x)
        /// and coords[1] (y).
        /// </summary>
        public void GetPatternOffset(Orientation.Type orientation, MinoID minoID, int[] coords)
        {
            coords[(int)CoordID.coordIDX] = mPatternOffsets[(int)orientation, (int)minoID * (int)CoordID.coordIDCount + (int)CoordID.coordIDX];
            coords[(int)CoordID.coordIDY] = mPatternOffsets[(int)orientation, (int)minoID * (int)CoordID.coordIDCount + (int)CoordID.coordIDY];
        }

        /// <summary>
        /// Adds, in place, one rotation point's shift from the table that matches the turn. A pair
        /// with no table, such as the same or the opposite orientation, leaves rootMinoCoords
        /// unchanged. Rotate only passes an orientation one index away.
        /// </summary>
        public void ApplyRootRotationOffset(int[] rootMinoCoords, Orientation.Type currentOrientation, Orientation.Type desiredOrientation, RotationPointID rotationPointID)
        {
            switch (currentOrientation)
            {
                case Orientation.Type.first:
                    if (desiredOrientation == Orientation.Type.east)
                    {
                        rootMinoCoords[(int) CoordID.coordIDX] += mNorthToEastRootOffsets[(int) rotationPointID * (int) CoordID.coordIDCount + (int) CoordID.coordIDX];
                        rootMinoCoords[(int) CoordID.coordIDY] += mNorthToEastRootOffsets[(int) rotationPointID * (int) CoordID.coordIDCount + (int) CoordID.coordIDY];
                    }
                    else if (desiredOrientation == Orientation.Type.west)
                    {
                        rootMinoCoords[(int) CoordID.coordIDX] += mNorthToWestRootOffsets[(int) rotationPointID * (int) CoordID.coordIDCount + (int) CoordID.coordIDX];
                        rootMinoCoords[(int) CoordID.coordIDY] += mNorthToWestRootOffsets[(int) rotationPointID * (int) CoordID.coordIDCount + (int) CoordID.coordIDY];
                    }
                    break;

                case Orientation.Type.east:
                    if (desiredOrientation == Orientation.Type.first)
                    {
                        rootMinoCoords[(int) CoordID.coordIDX] += mEastToNorthRootOffsets[(int) rotationPointID * (int) CoordID.coordIDCount + (int) CoordID.coordIDX];
                        rootMinoCoords[(int) CoordID.coordIDY] += mEastToNorthRootOffsets[(int) rotationPointID * (int) CoordID.coordIDCount + (int) CoordID.coordIDY];
                    }
                    else if (desiredOrientation == Orientation.Type.south)
                    {
                        rootMinoCoords[(int) CoordID.coordIDX] += mEastToSouthRootOffsets[(int) rotationPointID * (int) CoordID.coordIDCount + (int) CoordID.coordIDX];
                        rootMinoCoords[(int) CoordID.coordIDY] += mEastToSouthRootOffsets[(int) rotationPointID * (int) CoordID.coordIDCount + (int) CoordID.coordIDY];
                    }
                    break;

                case Orientation.Type.south:
                    if (desiredOrientation == Orientation.Type.east)
                    {
                        rootMinoCoords[(int) CoordID.coordIDX] += mSouthToEastRootOffsets[(int) rotationPointID * (int) CoordID.coordIDCount + (int) CoordID.coordIDX];
                        rootMinoCoords[(int) CoordID.coordIDY] += mSouthToEastRootOffsets[(int) rotationPointID * (int) CoordID.coordIDCount + (int) CoordID.coordIDY];
                    }
                    else if (desiredOrientation == Orientation.Type.west)
                    {
                        rootMinoCoords[(int) CoordID.coordIDX] += mSouthToWestRootOffsets[(int) rotationPointID * (int) CoordID.coordIDCount + (int) CoordID.coordIDX];
                        rootMinoCoords[(int) CoordID.coordIDY] += mSouthToWestRootOffsets[(int) rotationPointID * (int) CoordID.coordIDCount + (int) CoordID.coordIDY];
                    }
                    break;

                case Orientation.Type.west:
                    if (desiredOrientation == Orientation.Type.first)
                    {
                        rootMinoCoords[(int) CoordID.coordIDX] += mWestToNorthRootOffsets[(int) rotationPointID * (int) CoordID.coordIDCount + (int) CoordID.coordIDX];
                        rootMinoCoords[(int) CoordID.coordIDY] += mWestToNorthRootOffsets[(int) rotationPointID * (int) CoordID.coordIDCount + (int) CoordID.coordIDY];
                    }
                    else if (desiredOrientation == Orientation.Type.south)
                    {
                        rootMinoCoords[(int) CoordID.coordIDX] += mWestToSouthRootOffsets[(int) rotationPointID * (int) CoordID.coordIDCount + (int) CoordID.coordIDX];
                        rootMinoCoords[(int) CoordID.coordIDY] += mWestToSouthRootOffsets[(int) rotationPointID * (int) CoordID.coordIDCount + (int) CoordID.coordIDY];
                    }
                    break;
            }
        }

        //! Checks whether all minos of the tetrimino can be found in the game matrix.
        public bool Fits(int[] rootMinoCoords, Orientation.Type orientation)
        {
            // Lays the orientation's pattern at the root and stops at the first mino whose cell
            // IsCellAvailable rejects; only rootMinoCoords[0] and [1] are read.
            bool found = true;

            for(int minoID=0; minoID<(int)MinoID.minoIDCount && found != false; ++minoID)
            {
                int minoCol = rootMinoCoords[(int)CoordID.coordIDX] + mPatternOffsets[(int)orientation, minoID * (int)CoordID.coordIDCount + (int)CoordID.coordIDX];
                int minoRow = rootMinoCoords[(int)CoordID.coordIDY] + mPatternOffsets[(int)orientation, minoID * (int)CoordID.coordIDCount + (int)CoordID.coordIDY];

                found = mMatrix.IsCellAvailable(minoCol, minoRow);
            }

            return found;
        }

        public bool Fits(int[] coords)
        {
            // Runs the same test on absolute cells laid out the way GetMinoCoords fills them, for
            // example the output of GetGhostMinoCoords.
            bool found = true;

            for(int minoID=0; minoID<(int)MinoID.minoIDCount && found != false; ++minoID)
            {
                int minoCol = coords[minoID * (int)CoordID.coordIDCount + (int)CoordID.coordIDX];
                int minoRow = coords[minoID * (int)CoordID.coordIDCount + (int)CoordID.coordIDY];

                found = mMatrix.IsCellAvailable(minoCol, minoRow);
            }

            return found;
        }

        //! Resets everything related to the tetrimino.
        public void Reset()
        {
            // Clears the last action and the rotation-five flag so that the next placement starts
            // with no previous move; mMinos and their attachment flags are kept.
            mLastPerformedAction = Action.actionInvalid;
            mIsRotation5Used = false;
            
            for(int minoID=0; minoID<(int)MinoID.minoIDCount; ++minoID)
            {
                mMinosMatrixCoords[minoID * (int)CoordID.coordIDCount + (int)CoordID.coordIDX] = kInvalidMatrixCoord;
                mMinosMatrixCoords[minoID * (int)CoordID.coordIDCount + (int)CoordID.coordIDY] = kInvalidMatrixCoord;
            }
            
            if (mRootMino != null)
            {
                mRootMino = null;
            }
        }

        //! Returns the pivot mino for the tetrimino. Used for kicks.
        public abstract MinoID GetPivotMino();

        //! Configures tetrimino's neighbours.
        protected abstract void UpdateAttachments();

        //! Returns the rotation special move type.
        protected virtual RotationSpecialMove.Type FindRotationSpecialMove()
        {
            // This is the default for pieces without special moves. OnLocked calls it before
            // clearing state, so overrides can read mLastPerformedAction, mIsRotation5Used and the
            // coordinates.
            return RotationSpecialMove.Type.invalid;
        }

        //! Returns the x offset of the mino in the given direction.
        private static int GetOrientedOffsetX(int offset, Orientation.Type direction)
        {
            // Only east and west move along X: east gives +offset, west gives -offset and every
            // other direction gives 0.
            switch(direction)
            {
                case Orientation.Type.east:
                    return offset;
    
                case Orientation.Type.west:
                    return -offset;
    
                default:
                    break;
            }
    
            return 0;
        }
    
        //! Returns the y offset of the mino in the given direction.
        private static int GetOrientedOffsetY(int offset, Orientation.Type direction)
        {
            // first gives +offset and south -offset on Y, so rows grow toward first; east and west
            // give 0.
            switch(direction)
            {
                case Orientation.Type.first:
                    return offset;
    
                case Orientation.Type.south:
                    return -offset;
    
                default:
                    break;
            }
    
            return 0;
        }

        private void UpdateMinosMatrixCoordsFromRoot(int[] rootMinoCoords, Orientation.Type desiredOrientation)
        {
            // Each mino's cell is the root plus that mino's pattern offset for desiredOrientation.
            // SetPosition and GetExtremeCoord read mino 0 as the root cell, which holds when the
            // pattern gives mino 0 the offset (0,0), as ZTetrimino's does.
            for(int minoID=0; minoID<(int)MinoID.minoIDCount; ++minoID)
            {
                mMinosMatrixCoords[minoID * (int)CoordID.coordIDCount + (int)CoordID.coordIDX] = rootMinoCoords[(int)CoordID.coordIDX] + mPatternOffsets[(int)desiredOrientation, minoID * (int)CoordID.coordIDCount + (int)CoordID.coordIDX];
                mMinosMatrixCoords[minoID * (int)CoordID.coordIDCount + (int)CoordID.coordIDY] = rootMinoCoords[(int)CoordID.coordIDY] + mPatternOffsets[(int)desiredOrientation, minoID * (int)CoordID.coordIDCount + (int)CoordID.coordIDY];
            }
        }
        
        //! Applies translateX and translateY offsets to all minos of the tetrimino.
        private void OffsetMinosMatrixCoords(int offsetX, int offsetY)
        {
            // No bounds or fit checks are made here; Translate tests with CanTranslate first,
            // while SetPosition moves without testing.
            for(int minoID=0; minoID<(int)MinoID.minoIDCount; ++minoID)
            {
                mMinosMatrixCoords[minoID * (int)CoordID.coordIDCount + (int)CoordID.coordIDX] += offsetX;
                mMinosMatrixCoords[minoID * (int)CoordID.coordIDCount + (int)CoordID.coordIDY] += offsetY;
            }
        }
        
        //! Sets the minos of the tetrimino in the game matrix.
        private void AddMinosToMatrix(Matrix matrix)
        {
            // The iterator is reset over this piece; Matrix.Set then receives it together with
            // mMinos and the count of four minos.
            MinoCoordsIterator iterator = new MinoCoordsIterator();
            iterator.Reset(this, false);

            matrix.Set(iterator, mMinos, (int)MinoID.minoIDCount);
        }
    };
}
