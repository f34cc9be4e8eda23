namespace DRASANEX.ObnerixQuest
{
	/// <summary>
	/// Rebuilds the upcoming pieces when applied, then supplies each new queue piece.
	/// </summary>
	public interface IQueueSkill
	{
		DRASANEX.ObnerixCore.ObnerixCore.State PrepareTetriminoQueue();
		DRASANEX.ObnerixCore.sTetriminoInfo Generate( DRASANEX.ObnerixCore.TetriminoId.Type initialType );
	}
}
