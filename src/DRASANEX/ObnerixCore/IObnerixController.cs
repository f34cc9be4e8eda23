/*
 * Controller lifecycle contract extending IGameActionReceiver: load and unload, entry points,
 * initialise and destruct, time and processing calls given total and delta milliseconds, and
 * status queries.
 */
namespace DRASANEX.ObnerixCore
{
	public interface IObnerixController : IGameActionReceiver
	{
		void Load();
		void Unload();
		bool IsLoaded();
		void GetEntryPoints();
		void Initialize();
		void Destruct();
		void OnAction( IEngineAction action );
		void OnTime( int totalTimeMs, int deltaTimeMs );
		void Process( int totalTimeMs, int deltaTimeMs );
		void OnUserGameOver();
		bool IsDone();
		int GetGameStatus();
		bool IsWaitingCountdown();
	}
}
