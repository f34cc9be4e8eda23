/*
 * Tetrimino source that picks the next type, resets, and saves or loads its state through
 * ITetriminoGeneratorData.
 */
namespace DRASANEX.ObnerixCore
{
	public interface ITetriminoGenerator
	{
		TetriminoId.Type PickTetrimino();
		void Reset();
		void Save( ITetriminoGeneratorData dataInterface );
		void Load( ITetriminoGeneratorData dataInterface );
	}
}
