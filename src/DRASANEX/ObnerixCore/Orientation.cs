namespace DRASANEX.ObnerixCore
{
	/// <summary>
	/// Piece orientations and the four directions of the matrix; north (first) is up, the
	/// rows growing upward. A clockwise turn adds one.
	/// </summary>
	public class Orientation
	{
		public enum Type
		{
			invalid = -1,
			first = 0,
			north = first,
			east,
			south,
			west,
			orientationTypeCount,
			orientationCount = orientationTypeCount,
			numOrientations = orientationTypeCount,
		};

		public static bool IsValid(Type type)
		{
			return type >= Type.first && type < Type.orientationTypeCount;
		}
	}

	/// <summary>
	/// The eight neighbours of a mino: the four sides in orientation order, then the four
	/// diagonals, each one a quarter turn clockwise from the one before (northWest shares its
	/// value with orientationCount).
	/// </summary>
	public class GroupNeighbours
	{
		public enum Type
		{
			first = 0,
			north = first,
			east,
			south,
			west,
			orientationCount,
			northWest = orientationCount,
			northEast,
			southEast,
			southWest,
			count,
		};
	}

	/// <summary>
	/// The four corners of a mino cell.
	/// </summary>
	public class Corners
	{
		public enum Type
		{
			NW,
			NE,
			SE,
			SW,
			Count,
		};
	}

	/// <summary>
	/// Shape of a piece outline at a mino corner, read from the mino's attachments.
	/// </summary>
	public class CornerVertices
	{
		public enum Type
		{
			Invalid = -1,
			Acute,
			CWRight,
			CCWRight,
			CWObtuse,
			Square,
			Count,
		};
	}
}
