/*
 * Maps a GravityId.Type to a new gravity implementation sized for the matrix.
 */
namespace DRASANEX.ObnerixCore
{
	public class GravityFactory
	{
		public GravityFactory()
		{
		}

		public static IGravityImpl Create(GravityId.Type gravityType, int numCols, int numRows)
		{
			IGravityImpl impl = null;
			GravityId.Type type = gravityType;
			// GravityId.Type.first yields NoGravityImpl, and any value without a case returns
			// null.
			switch (type)
			{
			case GravityId.Type.first:
				impl = new NoGravityImpl();
				break;
			case GravityId.Type.normal:
				impl = new NormalGravityImpl(numCols, numRows);
				break;
			case GravityId.Type.cascade:
				impl = new CascadeGravityImpl(numCols, numRows);
				break;
			}

			return impl;
		}
	}
}
