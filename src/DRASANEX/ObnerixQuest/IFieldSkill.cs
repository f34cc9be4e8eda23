/*
 * Skill that resizes to a skill field from the current column and row counts, then returns to the
 * origin over time, each returning an ObnerixCore state.
 */
namespace DRASANEX.ObnerixQuest
{
	public interface IFieldSkill
	{
		DRASANEX.ObnerixCore.ObnerixCore.State ResizeToSkillField( int currentCol, int currentRow );
		DRASANEX.ObnerixCore.ObnerixCore.State ReturnToOrigin( int deltaTimeMs );
	}
}
