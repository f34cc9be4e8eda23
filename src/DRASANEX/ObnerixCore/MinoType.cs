namespace DRASANEX.ObnerixCore
{
	/// <summary>
	/// Kinds of mino in the matrix. Piece minos keep the default kind (first); stock minos are
	/// the line-stack rows pushed in from the bottom.
	/// </summary>
	public class MinoType
	{
		public enum Type
		{
			first = 0,
			mino = first,
			normal = first,
			regular = first,
			garbage,
			stock,
			count,
		};

		public static bool IsMinoType(Mino mino, Type type)
		{
			return mino != null && mino.GetMinoType() == type;
		}
	}

	/// <summary>
	/// Mino colours. The piece colours follow the piece order of TetriminoId (L orange first);
	/// an M piece carries one of them as its attribute.
	/// </summary>
	public class Coloring
	{
		public enum ID
		{
			invalid = -1,
			first = 0,
			orange = first,
			darkBlue,
			green,
			red,
			purple,
			yellow,
			lightBlue,
			count,
		};

		public static bool IsValid(ID id)
		{
			return id >= ID.first && id < ID.count;
		}
	}

	/// <summary>
	/// Gravity kinds a session can choose; first is no gravity.
	/// </summary>
	public class GravityId
	{
		public enum Type
		{
			invalid = -1,
			first = 0,
			none = first,
			normal,
			cascade,
			count,
		};
	}

	/// <summary>
	/// Game variants of a session.
	/// </summary>
	public class GameType
	{
		public enum Variant
		{
			eVariantInvalid = -1,
			eVariantMarathon = 0,
			eVariantQuest,
			eVariantCount,
		};
	}

	/// <summary>
	/// Life cycle of a game session.
	/// </summary>
	public class GameSessionState
	{
		public enum Id
		{
			first = 0,
			notStarted = first,
			running,
			paused,
			ended,
			count,
		};
	}
}
