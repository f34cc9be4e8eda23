namespace DRASANEX.ObnerixCore
{
	/// <summary>
	/// Piece identities. The standard pieces run from 0 to 6 with no gap, so a type doubles as an
	/// array index (TetriminoManager, TetriminoBag); the one-cell M piece comes right after them.
	/// </summary>
	public class TetriminoId
	{
		public enum Type
		{
			typeInvalid = -1,
			first = 0,
			typeL = first,
			typeJ,
			typeS,
			typeZ,
			typeT,
			typeO,
			typeI,
			typeCount,
			numTypes = typeCount,
			typeM = typeCount,
			typeKana,
		};

		public static bool IsValid(Type type)
		{
			return type >= Type.first && type <= Type.typeM;
		}
	}

	/// <summary>
	/// One queued or current piece: its type plus the colour and the extra data its minos carry.
	/// </summary>
	public struct sTetriminoInfo
	{
		public TetriminoId.Type tetriminoType;
		public int color;
		public int additionalInfo;
		public int infoType;
		public int infoTypeId;

		/// <summary>
		/// The colour of a standard piece is its own (Coloring ids follow the piece order); the M
		/// piece has none until the caller sets one.
		/// </summary>
		public sTetriminoInfo(TetriminoId.Type type)
		{
			tetriminoType = type;
			color = (type >= TetriminoId.Type.first && type < TetriminoId.Type.typeCount) ? (int)type : (int)Coloring.ID.invalid;
			additionalInfo = ObnerixConstants.kInvalidMinoAdditionalInfo;
			infoType = -1;
			infoTypeId = -1;
		}
	}
}
