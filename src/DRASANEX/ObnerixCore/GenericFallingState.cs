using System;
using DRASANEX.ObnerixAI;

namespace DRASANEX.ObnerixCore
{
    /**  
     * @brief  Generic falling state for the core
     * used as base for one input control falling states.
     **/
    public class GenericFallingState : IGameState
    {
        /** @brief use falling timer */
        protected bool mIsFallingTetrimino = true;

        /**
         *  @brief constructor
         */
        public GenericFallingState(ObnerixCore obnerixEngine, bool isFallingTetrimino)
            : base(obnerixEngine)
        {
            mIsFallingTetrimino = isFallingTetrimino;
        }

        /**
         * @brief initialize state variables. 
         * 
         * the state variables are initialized when the object is first constructed.
         * The state variables are also initialized after each call of Reset() 
         */
        public override void InitializeStateVariables()
        {
        }

        /**
         * @brief prepare the state for processing, depending of the previous state for example.
         * 
         * call InitializeGameStateVariables() first
         */
        public override void InitializeGameState()
        {
        }

        ///////////////////////////
        // IGameState Overrides

        /**
		 * @brief process one loop of this game state while it is the current game state 
		 * 
		 * @param timeMs time in milliseconds of the app (not the device)
		 * @param deltaTimeMs time since last call
		 * 
		 * @return the next state   
		 */
		public override ObnerixCore.State ProcessGameState(int totalTimeMs, int deltaTimeMs)
		{
			// Stays in the falling state unless the lock timer runs out below; callers switch
			// state on this value every frame.
			ObnerixCore.State nextState = ObnerixCore.State.stateFalling;
			
			mObnerixEngine.AddDropTime(deltaTimeMs);

            

            // When the falling timer is off, rows only drop from time already stored in
            // FallingTimer, so the piece hangs in place but can still lock.
            if (mIsFallingTetrimino)
            {
                mObnerixEngine.FallingTimer += deltaTimeMs;
            }


            // Retrieve the speed at which the current Tetrimino falls on the grid and compute how far it should fall
            // from the last frame to this one.
            // We also take the leftover time not associated with a full row drop and put it back in memory for the next frame.
			int fallingTimePerRow = mObnerixEngine.GetCurrentFallingTimePerRow();
			// Integer division: with 250 ms per row and 620 ms stored, 2 rows fall and 120 ms
			// carries over. A zero time per row would throw here.
			int rowsFallen = mObnerixEngine.FallingTimer / fallingTimePerRow;
			// Keeping the remainder means a slow frame rate never loses fall distance, it only
			// delays it.
			mObnerixEngine.FallingTimer = mObnerixEngine.FallingTimer % fallingTimePerRow;
			
			// Translate the current Tetrimino down the grid of a number of rows associated with how much time elapsed since
			// the last frame.
			if (!mObnerixEngine.GetTetriminoManager().Translate(Orientation.Type.south, rowsFallen)) {
				
				// If translation isn't possible, move the Tetrimino down to it's lowest point on the grid.
				rowsFallen = mObnerixEngine.GetTetriminoManager().TranslateToLimit(Orientation.Type.south);
			}
			
			// Retrieve the South most row on the grid reached by the Tetrimino.
    		int south = mObnerixEngine.GetTetriminoManager().GetExtremeCoord(Orientation.Type.south);

			// If we reached a new South most row for the current tetrimino, reset move-and-rotate counter and reinsert a second to the lock timer.
			if (mObnerixEngine.DeepestRowReached > south)
			{
				// Reaching a deeper row clears the lock flag and refills the move count, so the
				// lock countdown restarts when the piece sinks further.
				mObnerixEngine.HasEnterLockState = false;
				mObnerixEngine.DeepestRowReached = south;
				mObnerixEngine.LockMoveRemaining = Rules.GetLockMoveCount();
			}
			
			// If we are unable to translate downward, add the time elapsed since the last frame to the tetrimino's lock timer.
			if (!mObnerixEngine.GetTetriminoManager().CanTranslate(Orientation.Type.south, 1))
			{
				// Lock time only builds while the piece rests on something; MSSinceLastMove is
				// presumably reset elsewhere when the piece moves.
				mObnerixEngine.MSSinceLastMove += deltaTimeMs;

				// Once the lock time has reached it's maximum, the Tetrimino is locked and it's time to send a 'Lock' signal back to the game.
				if (mObnerixEngine.MSSinceLastMove >= Rules.GetLockTime(mObnerixEngine.ScoreSystem.GetLevel()))
				{
					// Clearing the fall remainder keeps leftover time from carrying into the next
					// piece.
					mObnerixEngine.FallingTimer = 0;
					mObnerixEngine.HasEnterLockState = true;
					nextState = ObnerixCore.State.stateLock;
				}
			}
			
			// If the Tetrimino did fall during this frame, notify each Tile of the updated position and send a 'Soft Drop' message back to the game.
			if (rowsFallen > 0)
			{
				if (mObnerixEngine.IsSoftDropping)
				{
					// The soft drop score is based on rows actually moved, which after
					// TranslateToLimit may be fewer than the time allowed.
					ObnerixCoreMessaging.GetServer().MessageSend(GameActionDefine.MSG_SCORE_SOFT_DROP, new MessageParam<int>(rowsFallen));
				}
				// Observers are only notified when the piece really moved, not once per frame.
				mObnerixEngine.Matrix.NotifyObservers(MatrixObserver.MSG_MATRIX_TETRIMINO_MOVE);
			}
			
			return nextState;
		} // end void processGameState(u64 timeMs)

		/**
		 * @brief called when exiting the state. 
		 * 
		 * Let the opportunity to do specific stuff before leaving the state.
		 */
		public override void FinalizeGameState()
		{
		}      
        
        
		/**
		 * @brief called when returning to this state after a pause or after gameover.
		 * 
		 * Let the opportunity to do specific stuff before starting up th current state.
		 */
		public override void ResumeGameState()
		{
		}

        
        /**
         * @brief reinitialize the state to the beginning
         * 
         */
        public override void Reset()
        {
			// nothing
        }
        
        /**
         * @brief return true if this state is busy and should return true at the next loop too 
		 * 
         */
        public override bool IsBusy()
        {
            // This state never holds input, so other receivers may take messages every loop.
            return false;
        }

		/**
		 * @brief indicate if this game state will take this message
		 * 
		 * @return true if this object handle this message
		 */
		public override bool CanHandleGameAction(uint messageId)
		{
			// The generic falling state answers no game actions; input is handled by other
			// receivers.
			return false;
		}
		
		/**
		 * @brief Handle a message
		 * 
		 * @return true if this object handle this message
		 */		
		public override bool HandleGameAction(uint messageId, object pMessage)
		{
			return false;
		}
    }
}
