/*
 * Gravity strategy over a Matrix: mark free-falling minos, apply gravity, query fall and
 * line-clear possibilities, and reset.
 */
namespace DRASANEX.ObnerixCore
{
	public interface IGravityImpl
	{
		void MarkFreeFallingMinos( Matrix matrix );
		bool ApplyGravity( Matrix matrix );
		bool IsLineClearPossibleAfterGravitation();
		bool CanAtLeastOneMinoFall( Matrix matrix );
		void Reset( Matrix matrix );
	}
}
