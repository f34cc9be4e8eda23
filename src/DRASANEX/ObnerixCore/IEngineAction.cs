/*
 * An action run against an ObnerixCore engine, which reports whether it is executing and whether
 * it is done.
 */
namespace DRASANEX.ObnerixCore
{
	public interface IEngineAction
	{
		void OnAction( ObnerixCore engine );
		bool IsExecuting();
		bool IsActionDone();
	}
}
