/*
 * Base class for alternate game states that holds the engine reference; by default a state reports
 * it cannot process and returns the invalid state, so subclasses override both methods.
 */
namespace DRASANEX.ObnerixCore
{
    public class IAlternateGameState
    {
        public IAlternateGameState(ObnerixCore obnerixEngine)
        {
            mObnerixEngine = obnerixEngine;
        }

        ~IAlternateGameState()
        {
        }

        /* Override by sub class*/
        public virtual bool CanProcess()
        {
            return false;
        }

        public virtual ObnerixCore.State Process()
        {
            return ObnerixCore.State.stateInvalid;
        }
        
        protected ObnerixCore mObnerixEngine;
    }
}
