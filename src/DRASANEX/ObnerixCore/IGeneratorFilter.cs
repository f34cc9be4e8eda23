/*
 * A filter that derives a tetrimino type from a supplied tetrimino generator.
 */
namespace DRASANEX.ObnerixCore
{
	public interface IGeneratorFilter
	{
		TetriminoId.Type DoFilter( ITetriminoGenerator generator );
	}
}
