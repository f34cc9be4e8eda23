/*
 * Storage for generator state: a tetrimino array, an index and a picked count; Load returns them
 * by reference.
 */
namespace DRASANEX.ObnerixCore
{
	public interface ITetriminoGeneratorData
	{
		void Save( int[] tetriminos, int index, int tetriminoPickedCount );
		void Load( ref int[] rTetriminos, ref int rIndex, ref int rTetriminoPickedCount );
	}
}
