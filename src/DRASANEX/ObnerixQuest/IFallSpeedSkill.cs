/*
 * Skill that supplies a floating-point fall speed rate.
 */
namespace DRASANEX.ObnerixQuest
{
	public interface IFallSpeedSkill
	{
		float GetFallSpeedRate();
	}
}
