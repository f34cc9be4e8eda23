namespace DRASANEX.ObnerixCore
{
	/// <summary>
	/// Observer notices of a matrix (NotifyObservers params) past UpdateNotification's ids.
	/// </summary>
	public partial class Matrix
	{
		public class Update
		{
			public const int Field = 15;							// the field size changed
			public const int updateLineStackBeingReleased = 16;	// a line stack release started
			public const int BeingReleasingLine = 17;				// one stock row was released
		}
	}

	/// <summary>
	/// Matrix notices the quest views check: what they must redo after a change.
	/// </summary>
	public class MatrixStatus
	{
		public enum StatusFlag
		{
			needUpdate = 10,
			needCheckClearable = 11,
			needGravity = 12,
			needResetView = 13,
		}
	}

	/// <summary>
	/// Matrix notices and messages of the non-touch matrix view.
	/// </summary>
	public class ObnerixMatrix
	{
		public class UpdateType
		{
			public const int matrix = (int)MatrixStatus.StatusFlag.needUpdate;
			public const int furthermore = 14;	// minos were added from outside the falling piece
		}

		public enum MessageID
		{
			CMD_MATRIX_FIELD_SKILL = 1111,
		}
	}
}
