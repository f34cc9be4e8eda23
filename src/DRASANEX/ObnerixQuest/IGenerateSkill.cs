/*
 * Skill that supplies the next tetrimino type to generate.
 */
namespace DRASANEX.ObnerixQuest
{
	public interface IGenerateSkill
	{
		DRASANEX.ObnerixCore.TetriminoId.Type GetNextTetriminoType();
	}
}
