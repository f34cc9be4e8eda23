/*
 * Skill hook that receives LineClearInfo through its Eliminated method.
 */
namespace DRASANEX.ObnerixQuest
{
	public interface IEliminatedSkill
	{
		void Eliminated( DRASANEX.ObnerixCore.LineClearInfo info );
	}
}
