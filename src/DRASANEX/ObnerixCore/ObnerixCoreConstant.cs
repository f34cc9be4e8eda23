namespace DRASANEX.ObnerixCore
{
	public class ObnerixCoreConstant
	{
		/// <summary>
		/// Minos in one piece.
		/// </summary>
		public const int QuadMinoSize = ObnerixConstants.kMinoInTetrimino;
	}
}
