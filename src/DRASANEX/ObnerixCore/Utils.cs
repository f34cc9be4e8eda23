/*
 * Helpers for Mino grids indexed [col, row]: allocating a grid, and nulling every cell in the
 * first colCount by rowCount block.
 */
using UnityEngine;

namespace DRASANEX.ObnerixCore {
    internal class Utils {
        public Utils() {
        }

        public static Mino[,] AllocateNewArray2D(int colCount, int rowCount) {
            Mino[,] pArray2D = new Mino[colCount, rowCount];
            return pArray2D;
        }

        public static void ReleaseArray2D(Mino[,] pArray2D, int colCount, int rowCount) {

            for (int col = 0; col < colCount; col++) {
                for (int row = 0; row < rowCount; row++) {
                    pArray2D[col, row] = null;
                }
            }
            // Assigning null only changes the local parameter; the caller's own reference to the
            // array is unaffected.
            pArray2D = null;
        }

        public static void ClearArray2D(Mino[,] pArray2D, int colCount, int rowCount) {
            for (int col = 0; col < colCount; col++) {
                for (int row = 0; row < rowCount; row++) {
                    pArray2D[col, row] = null;
                }
            }
        }
    }
}
