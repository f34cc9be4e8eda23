using DRASANEX.ObnerixCore;

namespace DRASANEX.ObnerixQuest
{
	/// <summary>
	/// The quest matrix's notice and message ids.
	/// </summary>
	public partial class QuestMatrix
	{
		public enum UpdateParam
		{
			eUpdate = MatrixStatus.StatusFlag.needUpdate,
		}

		public enum MessageID
		{
			// Sent when a field skill starts or ends, so the touch view redraws its field.
			CMD_MATRIX_FIELD_SKILL = 1112,
		}
	}
}

namespace DRASANEX.ObnerixQuest
{
	/// <summary>
	/// Matrix notices of the puzzle skills (NotifyObservers params, after the matrix view's):
	/// the whole field changed, or only some blocks did.
	/// </summary>
	public enum QuestEvent
	{
		DirtyAll = 21,
		DirtyBricks = 22,
	}
}
