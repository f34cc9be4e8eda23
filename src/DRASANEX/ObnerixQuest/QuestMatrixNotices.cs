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
