using DRASANEX.ObnerixApp;
using DRASANEX.ObnerixAI;

namespace DRASANEX.ObnerixCore
{
    /**
    * @brief game state
    * 
    * the game share a list of game state objects. Each one is a set of actions that can be performed by the user. 
	* A shared action is used when yu want to duplicate an already existing action. The real trick of the game play is to 
	* switch between states. This trick is hidden in the SetStateXXXX() in functions
    * 
    **/
    public abstract class IGameState : IGameActionReceiver
    {
		/** @brief link to the game instance */
		protected ObnerixCore mObnerixEngine;

        /////////////////////////////////////////////////////
        // Implement IGameState
        
        /**
         * @brief initialize state variables. 
         * 
         * the state variables are initialized when the object is first constructed.
         * The state variables are also initialized after each call of Reset() 
         */
        public abstract void InitializeStateVariables();
        
        /**
         * @brief prepare the state for processing, depending of the previous state for example.
         * 
         * call InitializeGameStateVariables() first
         */
        public abstract void InitializeGameState();

        
        /**
		 * @brief process one loop of this game state while it is the current game state 
		 * 
		 * @param timeMs time in milliseconds of the app (not the device)
		 * @param deltaTimeMs time since last call
		 * 
		 * @return the next state   
		 */
		public abstract ObnerixCore.State ProcessGameState(int totalTimeMs, int deltaTimeMs);

        
		/**
		 * @brief called when exiting the state. 
		 * 
		 * Let the opportunity to do specific stuff before leaving the state.
		 */
		public abstract void FinalizeGameState();        
        
        
		/**
		 * @brief called when returning to this state after a pause or after gameover.
		 * 
		 * Let the opportunity to do specific stuff before starting up th current state.
		 */
		public abstract void ResumeGameState();

        
        /**
         * @brief reinitialize the state to the beginning
         * 
         */
        public abstract void Reset();
        
        /**
         * @brief return true if this state is busy and should return true at the next loop too 
		 * 
         */
        public abstract bool IsBusy();

		/**
		 * @brief indicate if this game state will take this message
		 * 
		 * @return true if this object handle this message
		 */
		public abstract bool CanHandleGameAction(uint messageId);
		
		/**
		 * @brief Handle a message
		 * 
		 * @return true if this object handle this message
		 */		
		public abstract bool HandleGameAction(uint messageId, object pMessage);

        /**
         * @brief Constructor
         */
        public IGameState(ObnerixCore obnerixEngine)
        {
   			// Every state shares one engine; state objects hold no board data of their own and
   			// read or write it all through this reference.
   			mObnerixEngine = obnerixEngine;
        }

        /**
         * @brief Called on Unpause
         */
		public virtual void RegenerateStateVariables() 
		{
			// do nothing
		}

        /**
         * @brief Called on Unpause
         */
		public virtual void ReturnToFallingState() 
		{
			// do nothing
		}
    }
}
