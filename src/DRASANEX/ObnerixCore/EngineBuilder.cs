/*
 * Factory contract that builds an ObnerixEngine from a given GameSession.
 */
namespace DRASANEX.ObnerixCore
{
	public interface EngineBuilder
	{
		ObnerixEngine Build( GameSession gameSession );
	}
}
