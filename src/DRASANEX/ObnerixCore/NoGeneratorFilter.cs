namespace DRASANEX.ObnerixCore
{
	/// <summary>
	/// Pass-through filter: the next type is the generator's own pick.
	/// </summary>
	public class NoGeneratorFilter : IGeneratorFilter
	{
		public TetriminoId.Type DoFilter(ITetriminoGenerator generator)
		{
			return generator.PickTetrimino();
		}
	}
}
