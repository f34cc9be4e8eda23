/*
 * Maps a TetriminoId.Type to a new concrete Tetrimino subclass bound to the given matrix, one
 * fresh object per call. Any type without a case, such as typeInvalid, yields null, so callers
 * must check the result. TetriminoManager calls this once per type index at construction and again
 * for its dummy O piece.
 */
using System;

namespace DRASANEX.ObnerixCore
{

    public class TetriminoFactory
    {
        public TetriminoFactory()
        {
        }

        public static Tetrimino Create(TetriminoId.Type type, Matrix matrix)
        {
            Tetrimino tetrimino = null;
            TetriminoId.Type temp = type;
            switch (temp)
            {
                case TetriminoId.Type.typeI: tetrimino = new ITetrimino(matrix); break;
                case TetriminoId.Type.typeJ: tetrimino = new JTetrimino(matrix); break;
                case TetriminoId.Type.typeL: tetrimino = new LTetrimino(matrix); break;
                case TetriminoId.Type.typeO: tetrimino = new OTetrimino(matrix); break;
                case TetriminoId.Type.typeS: tetrimino = new STetrimino(matrix); break;
                case TetriminoId.Type.typeT: tetrimino = new TTetrimino(matrix); break;
                case TetriminoId.Type.typeZ: tetrimino = new ZTetrimino(matrix); break;
                case TetriminoId.Type.typeM: tetrimino = new MTetrimino(matrix); break;
                default: break;
            }
            return tetrimino;
        }
    };
}
