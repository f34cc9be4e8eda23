/*
 * Tracks which piece is active on one matrix and forwards movement, rotation, spawn and lock calls
 * to it. The constructor builds one Tetrimino per type index through TetriminoFactory and reuses
 * those instances; the type held in mCurrentTetriminoInfo selects the current one, and while that
 * type is invalid the forwarding methods return false, 0 or Coloring.ID.invalid instead. A caller
 * sets the type or info first, then calls Initialize to place the piece at its type-specific spawn
 * cell before moving it. Save and Load copy type, color, root cell and orientation to and from
 * PuzzleData.ObnerixPlayInfo.
 */
using System;
using UnityEngine;

namespace DRASANEX.ObnerixCore
{

    public class TetriminoManager : Observable
    {
        /// <summary>
        /// Array size and loop bound; index i holds the piece created for (TetriminoId.Type)i, so
        /// lookups index by the type's integer value.
        /// </summary>
        private const int kTetriminoTypeCount = 8;

        public TetriminoManager(Matrix matrix)
        {
            mMatrix = matrix;

            // Starts invalid so GetCurrentTetrimino returns null until a type is chosen.
            mCurrentTetriminoInfo.tetriminoType = TetriminoId.Type.typeInvalid;

            for (int type = 0; type < kTetriminoTypeCount; type++)
            {
                mTetriminos[type] = TetriminoFactory.Create((TetriminoId.Type)type, matrix);
            }
        }

        public virtual void Destruct()
        {
            for (int type = 0; type < kTetriminoTypeCount; type++)
            {
                mTetriminos[type] = null;
            }
            // After Destruct, only calls made while the type is invalid avoid indexing the
            // released array.
            mTetriminos = null;
        }

        public virtual void Reset()
        {
            // Only the type is cleared; color and the cached pieces' positions are left as they
            // were.
            SetTetriminoType(TetriminoId.Type.typeInvalid);
        }

        public TetriminoId.Type GetTetriminoType()
        {
            return mCurrentTetriminoInfo.tetriminoType;
        }

        public void SetTetriminoType(TetriminoId.Type type)
        {
            mCurrentTetriminoInfo.tetriminoType = type;
        }

        public sTetriminoInfo GetTetriminoInfo()
        {
            return mCurrentTetriminoInfo;
        }

        public void SetTetriminoInfo(sTetriminoInfo tetriminoInfo)
        {
            mCurrentTetriminoInfo = tetriminoInfo;
        }

        /// <summary>
        /// With an invalid type, dummyFlag asks for a new O piece built on the spot rather than a
        /// cached instance, so each such call creates another object.
        /// </summary>
        public Tetrimino GetCurrentTetrimino(bool dummyFlag = false)
        {
            if (!TetriminoId.IsValid(GetTetriminoType()))
            {
                if (dummyFlag)
                {
                    return TetriminoFactory.Create(TetriminoId.Type.typeO, mMatrix);
                }
                else
                {
                    return null;
                }
            }

            return mTetriminos[(int)mCurrentTetriminoInfo.tetriminoType];
        }

        public void Initialize()
        {
            // The array is ordered column then row; both offsets depend on the current type, so
            // the type must be set before this call.
            int[] position = new int[2] { GetTetriminoSpecificSpawnColumn(), GetTetriminoSpecificSpawnRow() };
            if (GetCurrentTetrimino() != null)
                GetCurrentTetrimino().Initialize(position);
        }

        public void Initialize(Mino rootMino)
        {
            int[] position = new int[2] { GetTetriminoSpecificSpawnColumn(), GetTetriminoSpecificSpawnRow() };
            // Same spawn cell as the overload above, but the piece is built around the given root
            // mino; Load uses this overload.
            if (GetCurrentTetrimino() != null)
                GetCurrentTetrimino().Initialize(position, rootMino);
        }

        public bool CanSpawn(Orientation.Type orientation)
        {
            int[] position = new int[2] { GetTetriminoSpecificSpawnColumn(), GetTetriminoSpecificSpawnRow() };
            return (GetCurrentTetrimino() != null) ? GetCurrentTetrimino().CanSpawn(position, orientation) : false;
        }

        public bool CanTranslate(Orientation.Type direction, int distance)
        {
            return (GetCurrentTetrimino() != null) ? GetCurrentTetrimino().CanTranslate(direction, distance) : false;
        }

        public bool Translate(Orientation.Type direction, int distance)
        {
            return (GetCurrentTetrimino() != null) ? GetCurrentTetrimino().Translate(direction, distance) : false;
        }

        public int TranslateToLimit(Orientation.Type direction)
        {
            return (GetCurrentTetrimino() != null) ? GetCurrentTetrimino().TranslateToLimit(direction) : 0;
        }

        public bool Rotate(bool clockwise)
        {
            return (GetCurrentTetrimino() != null) ? GetCurrentTetrimino().Rotate(clockwise, true) : false;
        }

        public RotationSpecialMove.Type OnLocked(Matrix matrix)
        {
            if (GetCurrentTetrimino() == null)
            {
                return RotationSpecialMove.Type.invalid;
            }
            // Sends messaging server message 1037 without payload before the piece's own lock
            // handling, and only when a current piece exists.
            ObnerixCoreMessaging.GetServer().MessageSend(1037, null);
            return GetCurrentTetrimino().OnLocked(matrix);
        }

        public void OnHold()
        {
            if (GetCurrentTetrimino() != null)
                GetCurrentTetrimino().OnHold();
        }

        public Coloring.ID GetColor()
        {
            return (GetCurrentTetrimino() != null) ? GetCurrentTetrimino().GetColor() : Coloring.ID.invalid;
        }

        public int GetExtremeCoord(Orientation.Type direction)
        {
            return (GetCurrentTetrimino() != null) ? GetCurrentTetrimino().GetExtremeCoord(direction) : 0;
        }

        public virtual int GetSpawnRow()
        {
            // Rows count upward from 0, as IsRowUnderGround shows, so row 21 lies above the 20
            // visible rows, whose top is row 19.
            return 21;
        }

        public virtual bool WillLockAboveSkyline()
        {

            Tetrimino currentTetrimino = GetCurrentTetrimino();
            if (currentTetrimino == null)
            {
                return false;
            }

            bool bWillLockAboveSkyline = true;
            // True only when all four minos sit at row 20 or above; the loop stops at the first
            // mino below, so a single mino on row 19 gives false.
            for (int ii = 0; ii < 4 && bWillLockAboveSkyline != false; ++ii)
            {
                int row = currentTetrimino.GetMinoRow((Tetrimino.MinoID)ii);
                if (!IsRowAboveSkyline(row))
                {
                    bWillLockAboveSkyline = false;
                }
            }

            return bWillLockAboveSkyline;
        }

        public virtual bool IsRowAboveSkyline(int row)
        {
            return (row >= ObnerixConstants.kRegularMatrixVisibleRows);
        }

        public virtual bool IsRowUnderGround(int row)
        {
            return (row < 0);
        }

        public virtual void ResizeMatrix(Matrix matrix)
        {
        }

        public int GetTopMinoPosY()
        {
            int posY = 0;
            // Starts from 0, so a piece lying wholly below row 0 reports 0; there is no null
            // check, so a current piece must exist.
            for (Tetrimino.MinoID index = Tetrimino.MinoID.minoIDRoot; (int)index < ObnerixConstants.kMinoInTetrimino; index = (Tetrimino.MinoID)((int)index + 1))
            {
                int ytemp = GetCurrentTetrimino().GetMinoRow(index);
                Debug.Log("GetTopMinoPosY++++++++++++++++++++++++++ " + ytemp);
                if (ytemp > posY)
                {
                    posY = ytemp;
                }
            }

            return posY;
        }

        /**
	    * Implementation of spawning position offsets per tetrimino types.
	    */

        protected int GetTetriminoSpecificSpawnColumn()
        {
            // Integer division centers the piece: 10 columns give (10 - 1) / 2 = 4, then I, J and
            // Z shift to 3 and L to 5.
            int spawnCol = (mMatrix.GetNumColumns() - 1) / 2;

            switch (GetTetriminoType())
            {
                case TetriminoId.Type.typeS:
                case TetriminoId.Type.typeT:
                case TetriminoId.Type.typeO:
                case TetriminoId.Type.typeM:
                    break;
                case TetriminoId.Type.typeI:
                case TetriminoId.Type.typeJ:
                case TetriminoId.Type.typeZ:
                    spawnCol -= 1;
                    break;
                case TetriminoId.Type.typeL:
                    spawnCol += 1;
                    break;
                default:
                    break;
            }
            return spawnCol;
        }

        protected int GetTetriminoSpecificSpawnRow()
        {
            int spawnRow = GetSpawnRow();

            switch (GetTetriminoType())
            {
                case TetriminoId.Type.typeL:
                case TetriminoId.Type.typeJ:
                case TetriminoId.Type.typeZ:
                case TetriminoId.Type.typeS:
                case TetriminoId.Type.typeT:
                case TetriminoId.Type.typeO:
                    break;
                case TetriminoId.Type.typeI:
                case TetriminoId.Type.typeM:
                    spawnRow -= 1;
                    break;
                default:
                    break;
            }

            return spawnRow;
        }
        public virtual void Save(PuzzleData.ObnerixPlayInfo playInfo)
        {
            // A null target or a missing current piece leaves playInfo untouched.
            if (playInfo == null) return;

            Tetrimino tetrimino = GetCurrentTetrimino();
            if (tetrimino != null)
            {
                sTetriminoInfo currentInfo = GetTetriminoInfo();
                playInfo.currentTetrimino = new PuzzleData.CurrentTetriminoInfo();
                playInfo.currentTetrimino.type = currentInfo.tetriminoType;
                playInfo.currentTetrimino.color = (Coloring.ID)currentInfo.color;
                playInfo.currentTetrimino.rootCol = tetrimino.GetMinoCol(Tetrimino.MinoID.minoIDRoot);
                playInfo.currentTetrimino.rootRow = tetrimino.GetMinoRow(Tetrimino.MinoID.minoIDRoot);
                // Orientation is stored as an int and restored with a cast in Load.
                playInfo.currentTetrimino.orientaion = (int)tetrimino.GetOrientation();
            }
        }
        public virtual void Load(PuzzleData.ObnerixPlayInfo playInfo)
        {
            // Nothing is restored, and the current piece is kept, when there is no saved piece or
            // its type is invalid.
            if (playInfo == null || playInfo.currentTetrimino == null || playInfo.currentTetrimino.type == TetriminoId.Type.typeInvalid) return;

            sTetriminoInfo tetriminoInfo = new sTetriminoInfo(playInfo.currentTetrimino.type);
            tetriminoInfo.color = (int)playInfo.currentTetrimino.color;
            SetTetriminoInfo(tetriminoInfo);
            // The piece is first spawned normally in the first orientation, then moved and turned
            // to the saved state; SetPosition takes row before column, the reverse of the array
            // order.
            Initialize(MinoFactory.Create(tetriminoInfo, Orientation.Type.first));

            int[] position = new int[2] { playInfo.currentTetrimino.rootCol, playInfo.currentTetrimino.rootRow };
            GetCurrentTetrimino().SetPosition(position[1], position[0]);
            GetCurrentTetrimino().SetOrientation((Orientation.Type)playInfo.currentTetrimino.orientaion);
        }

        protected readonly Matrix mMatrix;
        private sTetriminoInfo mCurrentTetriminoInfo;
        private Tetrimino[] mTetriminos = new Tetrimino[kTetriminoTypeCount];
    };

}
