using DRASANEX.ObnerixApp;
using DRASANEX.ObnerixAI;
using DRASANEX.DesignerConstants;
using DRASANEX.ObnerixCommon;

namespace DRASANEX.ObnerixCore
{
    /**  PlayingOneInput
     * @brief play the game, one input controls
     */
    public abstract class OneInputControlFallingStateBase : IGameState
    {
        /** @brief Position isn't selected yet. */
        public const int INVALID_POSITION = -1;
        /** @brief The number of milliseconds a tetrimino takes to move from one column to the next */
        public const int TETRIMINO_MOVE_TIME_MS = 30;
        /// <summary>
        /// Marks that the move step timer has not started, so the first frame after a selection
        /// counts from zero rather than adding that frame's delta.
        /// </summary>
        public const int TETRIMINO_MOVE_TIME_MS_NOT_SET = -1;

        /** @brief current move selected */
        protected int mSelectedPosition = 0;
        /** @brief time left for player to choose the position in time mode */
        protected int mTimeLeftForPositionSelection = 0;
        /** @brief */
        protected int mTetriminoPositionTimer;
        /** @brief step the Tetrimino is currently at in its move towards its destination. */
        protected int mCurrentPathStep;
        /** @brief counter to prevent players from abusing One Touch in order to achieve marathon easilly */
        protected int mAntiAbuseCounter;

        /** @brief id of the selection ghost in matrix overlay */
        protected int mSelectGhostId = -1;

        /** */
        protected bool mIsFirstFlick = true;
        /** */
        protected bool mIsCurrentBaseDirectionRight = true;
        /** @brief earlier we had some times when there was no valid position. Now this cannot happen but the instruct and warning is there - maybe for marathon then*/
        protected bool mNoMoreValidMove = false;
        /** @brief true when player has stopped timer by choosing the rotation */
        protected bool mIsTimeStopped = false;
        /** @brief true when AI state is up to date with recent Input changes */
        protected bool mIsAIStateUpToDate = false;
        /** @brief true when Tetrimino falls down with time (and goes in the lock state) */
        protected bool mIsFallingTetrimino = false;

        /// <summary>
        /// Subclasses supply move choice and path following; the processing loop here only times
        /// them and decides when to lock.
        /// </summary>
        protected abstract void ChooseNextBestMoves();
        protected abstract void ChooseNextBestMoveAtColumn(int column, int offset);
        protected abstract void ResetNextBestMoves();
        protected abstract void PositionTetriminoToSelectedPosition();
        protected abstract void MoveTetriminoToNextPosition();
        protected abstract bool HasTetriminoReachedDestination();
        protected abstract Action.type GetNextActionType();

        /**
         * @brief Constructor.
         */
        public OneInputControlFallingStateBase(ObnerixCore obnerixEngine, bool isFallingTetrimino)
            : base(obnerixEngine) 
        {
            // The same values are set again in InitializeStateVariables, which also sets the
            // selection timer to its full length and builds the first choices.
            mSelectedPosition = INVALID_POSITION;
            mTimeLeftForPositionSelection = 0;
            mTetriminoPositionTimer = TETRIMINO_MOVE_TIME_MS_NOT_SET;
            mCurrentPathStep = 0;
            mAntiAbuseCounter = 0;
            mSelectGhostId = -1;
            mIsFirstFlick = true;
            mIsCurrentBaseDirectionRight = true;
            mNoMoreValidMove = false;
            mIsTimeStopped = false;
            mIsAIStateUpToDate = false;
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
            mSelectedPosition = INVALID_POSITION;
            mTimeLeftForPositionSelection = GetOneInputTimeToSelectPositionMs();
            mTetriminoPositionTimer = TETRIMINO_MOVE_TIME_MS_NOT_SET;
            mCurrentPathStep = 0;
            mIsTimeStopped = false;

            // A cycle override above zero picks the starting choice index; zero or below keeps
            // index 1.
            int positionIndex = 1;
            if (mObnerixEngine.GetCycleOverride() > 0)
            {
                positionIndex = mObnerixEngine.GetCycleOverride();
            }
            GenerateMoves(positionIndex);
        }

        /**
         * @brief prepare the state for processing, depending of the previous state for example.
         * 
         * call InitializeGameStateVariables() first
         */
        public override void InitializeGameState()
        {
        }
         
        /////////////////////////////////////////////////////
        // Overrides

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
            mObnerixEngine.AddDropTime(deltaTimeMs);

            // Process One Touch control selection
            float normalizedTimeLeftForPositionSelection;
            if (DesignerConstantsManager.Get().GetOneTouchTimeLimitEnabled())
            {
                // Sent as a fraction from 1 down to 0, and below 0 once time runs out. The value
                // is sent before this frame's time is taken off, so the display lags by one frame.
                normalizedTimeLeftForPositionSelection = (float) mTimeLeftForPositionSelection / (float) GetOneInputTimeToSelectPositionMs();
                ObnerixCoreMessaging.GetServer().MessageSend(GameActionDefine.MSG_ONEINPUTCONTROL_SEND_TIMELEFTUPDATED, new MessageParam<float>(normalizedTimeLeftForPositionSelection));

                if (!mIsTimeStopped)
                {
                    // Once the player stops time through direct access, the countdown freezes, but
                    // the fraction is still sent.
                    mTimeLeftForPositionSelection -= deltaTimeMs;
                }
            }

            int positionQuantity = DesignerConstantsManager.Get().GetOneTouchChoiceQuantity();

            bool isInAIPlayMode = mObnerixEngine.IsAIPlaying();

            if (isInAIPlayMode && !IsPositionSelected())
            {
                // refresh AI
                if (!mIsAIStateUpToDate)
                {
                    // The search state is rebuilt only once for each piece (or after a power up);
                    // later frames carry on with the same search.
                    mObnerixEngine.GetAISearchMoveSelector().ResetState();
                    mIsAIStateUpToDate = true;
                }

                // Searches in steps of 500 per frame so the frame is not blocked; when the choice
                // time runs out, the best result found so far is used.
                bool complete = mObnerixEngine.GetAISearchMoveSelector().Search(500u);

                if (complete || mTimeLeftForPositionSelection < 0)
                {
                    mObnerixEngine.GetAISearchMoveSelector().FindBestMove();
                    mObnerixEngine.GetAISearchMoveSelector().PlayBestMove();

                    if (mObnerixEngine.GetAISearchMoveSelector().IsHoldABetterOption())
                    {
                        // Choosing hold leaves no selection, so the next piece gets chosen on a
                        // later frame.
                        mSelectedPosition = INVALID_POSITION;

                        if (!mObnerixEngine.HoldCurrentTetrimino())
                        {
                        }
                    }
                    else
                    {
                        // An index equal to the number of choices means "use the search path" in
                        // GetMovePath, not one of the listed choices.
                        mSelectedPosition = positionQuantity;
                    }
                }
            }

            // State to return
            ObnerixCore.State nextState = ObnerixCore.State.stateFalling;

            // Check if tetriminoes can still be played.
            if (mNoMoreValidMove)
            {
                // Game over wins over any selection or fall in the same frame.
                nextState = ObnerixCore.State.stateGameOver; 
            }
            else if (IsPositionSelected()) // Player has selected his move from one of the choices
            {
                // Position the Tetrimino toward its chosen position one action at a time.
                // There is a time threshold for actions to be performed to avoid extremely fast Tetrimino manipulation by the player.
                
                // Check if the position timer is unset, and if set clears it to start the timer. If it's clear, increment the timer by the amount of time that elasped since last frame.
                if (mTetriminoPositionTimer == TETRIMINO_MOVE_TIME_MS_NOT_SET)
                {
                    // The first selected frame only starts the timer, so no move happens on the
                    // frame the choice is made.
                    mTetriminoPositionTimer = 0;
                }
                else
                {
                    mTetriminoPositionTimer += deltaTimeMs;
                }
                
                float moveTimeMsPerRow = GetOneInputFallingTimePerRowMs();
                if (mObnerixEngine.IsAIPlaying())
                {
                    // In AI play the step time comes from a designer constant rather than the
                    // speed level.
                    moveTimeMsPerRow = DesignerConstantsManager.Get().GetMarathonAIPowerUpPlaySpeed();
                }
                
                // Define how many actions can be performed.
				int actionCount = (int) (mTetriminoPositionTimer / moveTimeMsPerRow);

                // fractional part of the move "actionCount" is post-pone for future frame, do not loose it
				mTetriminoPositionTimer -= (int) (moveTimeMsPerRow * actionCount);
                
                // The loop cycle while the Tetrimino has not reached it's target position and we still have available actions.
                while ((actionCount > 0) && (!HasTetriminoReachedDestination())) 
                {  
                    // Reset the Falling timer to make sure the Tetrimino doesn't fall mid-cycle while the player is moving it.
                    mObnerixEngine.FallingTimer = 0;
                    
                    // One action of the loop is evaluated.
                    --actionCount;
                    
                    // In this context, any actions the player takes moves the Tetrimino one column toward its destination
                    MoveTetriminoToNextPosition();
                }

        
                if (HasTetriminoReachedDestination()) 
                { 	
                    // Locks in the same frame the path finishes, even if step time is left over.
                    nextState = mObnerixEngine.LockCurrentTetrimino();
                }
                else if (GetNextActionType() == Action.type.keyDown)
                {
                    // If the current action that the player is taking is to initiate a freefall, show it.
					float relativeTimeDownPerRow = mTetriminoPositionTimer / moveTimeMsPerRow;
					// Turns the leftover step time into the same share of a normal row fall. For
					// example, 15 ms left of a 30 ms step with 400 ms per row gives 200.
					mObnerixEngine.FallingTimer = (int)(relativeTimeDownPerRow * mObnerixEngine.GetCurrentFallingTimePerRow());
                }
            }
			else
			{
				if (mTimeLeftForPositionSelection < 0)
                {
					// Running out of time with nothing selected forces a hard drop at the current
					// spot.
					nextState = mObnerixEngine.HardDropCurrentTetrimino();

				}
				else if (mIsFallingTetrimino) 
				{											
					// This repeats the fall and lock logic of GenericFallingState, plus
					// UpdateMoves. Keep the two in step when changing either.
					mObnerixEngine.FallingTimer += deltaTimeMs;
								
					// Retrieve the speed at which the current Tetrimino falls on the grid and compute how far it should fall
					// from the last frame to this one.
					// We also take the leftover time not associated with a full row drop and put it back in memory for the next frame.
					int fallingTimePerRow = mObnerixEngine.GetCurrentFallingTimePerRow();
					// Integer division: the remainder carries over so no fall time is lost between
					// frames.
					int rowsFallen = mObnerixEngine.FallingTimer / fallingTimePerRow;
					mObnerixEngine.FallingTimer = mObnerixEngine.FallingTimer % fallingTimePerRow;
					
					// Translate the current Tetrimino down the grid of a number of rows associated with how much time elapsed since
					// the last frame.
					if (!mObnerixEngine.TetriminoManager.Translate(Orientation.Type.south, rowsFallen)) {
						
						// If translation isn't possible, move the Tetrimino down to it's lowest point on the grid.
						rowsFallen = mObnerixEngine.TetriminoManager.TranslateToLimit(Orientation.Type.south);
					}
					
					// Retrieve the South most row on the grid reached by the Tetrimino.
		    		int south = mObnerixEngine.TetriminoManager.GetExtremeCoord(Orientation.Type.south);
					
					// If we reached a new South most row for the current tetrimino, reset move-and-rotate counter and reinsert a second to the lock timer.
					if (mObnerixEngine.DeepestRowReached > south)
					{
						// A new deepest row resets the lock flag and the number of moves left
						// before locking.
						mObnerixEngine.HasEnterLockState = false;
						mObnerixEngine.DeepestRowReached = south;
						mObnerixEngine.LockMoveRemaining = Rules.GetLockMoveCount();
					}
					
					// If we are unable to translate downward, add the time elapsed since the last frame to the tetrimino's lock timer.
					if (!mObnerixEngine.TetriminoManager.CanTranslate(Orientation.Type.south, 1))
					{
						// Lock time only builds while the piece cannot go down.
						mObnerixEngine.MSSinceLastMove += deltaTimeMs;

						// Once the lock time has reached it's maximum, the Tetrimino is locked and it's time to send a 'Lock' signal back to the game.
						if (mObnerixEngine.MSSinceLastMove >= Rules.GetLockTime(mObnerixEngine.ScoreSystem.GetLevel()))
						{
							// Clears the fall remainder so it does not carry into the next piece.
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
							// The score message counts only rows actually moved.
							ObnerixCoreMessaging.GetServer().MessageSend(GameActionDefine.MSG_SCORE_SOFT_DROP, new MessageParam<int>(rowsFallen));
						}
						
						mObnerixEngine.Matrix.NotifyObservers(MatrixObserver.MSG_MATRIX_TETRIMINO_MOVE);
                        // The choices are recomputed after each fall because the places the piece
                        // can still reach have changed.
                        UpdateMoves();
					}
				}
            }

            if (!isInAIPlayMode && nextState != ObnerixCore.State.stateFalling)
            {
                // Outside AI play, leaving this state marks the AI state out of date, so AI play
                // started later begins with a fresh search.
                mIsAIStateUpToDate = false;
            }

            return nextState;
        }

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
            // Resuming always starts again from choice 1 and ignores any cycle override.
            GenerateMoves(1);
		}
        
        /**
         * @brief reinitialize the state to the beginning
         * 
         */
        public override void Reset()
        {
			mSelectedPosition = INVALID_POSITION;
            // The timer is set to 0 rather than full; it starts full again only when
            // InitializeStateVariables runs.
            mTimeLeftForPositionSelection = 0;
        }
        
        /**
         * @brief indicate if this game state will take this message
         * 
         * @return true if this object handle this message
         */
        public override bool CanHandleGameAction(uint messageId)
        {
            bool lmCanHandleMessage = false;

            if (messageId == GameActionDefine.MSG_ONEINPUTCONTROL_RECEIVE_KEYDOWN_LEFT_OR_RIGHT)
            {
                // One Input control can be selected at anytime (even before Tetrimino slow fall).
                // But once the position has been selected, it is no longer possible.
				lmCanHandleMessage = !IsPositionSelected() && (mObnerixEngine.GetGameStatus() == 1); // only one 'falling' state, if more, can use IsBusy
            }
            else if (messageId == GameActionDefine.MSG_ONEINPUTCONTROL_RECEIVE_FLICK)
            {
				lmCanHandleMessage = !IsPositionSelected() && (mObnerixEngine.GetGameStatus() == 1); // only one 'falling' state, if more, can use IsBusy
            }
            else if (messageId == GameActionDefine.MSG_ONEINPUTCONTROL_RECEIVE_DIRECT_ACCESS)
            {
                // These messages are always accepted, even after a choice is made.
                lmCanHandleMessage = true;
            }
            else if (messageId == GameActionDefine.MSG_ONEINPUTCONTROL_RECEIVE_REVERSE)
            {
                lmCanHandleMessage = true;
            }
            else if (messageId == GameActionDefine.MSG_ONEINPUTCONTROL_RECEIVE_DIRECT_ACCESS_DONE)
            {
                lmCanHandleMessage = true;
            }
            else if (messageId == GameActionDefine.MSG_ONEINPUTCONTROL_RECEIVE_LASTONETCHOICE)
            {
                lmCanHandleMessage = true;
            }
            else if (messageId == GameActionDefine.MSG_CHEAT_PLAY_ONETOUCH)
            {
                lmCanHandleMessage = true;
            }
            else if (messageId == GameActionDefine.MSG_COMPETITION_POWER_UP_PLAYER)
            {
                // The Player can press the Power Up button to play only when the Drop button can't be pressed
                bool isCheatPlayingByAI = mObnerixEngine.IsAIPlaying();
                // While the AI is playing, power up requests are refused.
                if (!isCheatPlayingByAI)
                {
                    lmCanHandleMessage = true;
                }
            }
            else if (messageId == GameActionDefine.MSG_CHEAT_RESET_MARATHON_TIMER)
            {
                lmCanHandleMessage = true;
            }
            
            return lmCanHandleMessage;
        }
        
        /**
         * @brief Handle a message
         * 
         * @return true if this object handle this message
         */
        public override bool HandleGameAction(uint messageId, object pMessage)
        {
            bool lmHasBeenHandled = false;
                        
            if (messageId == GameActionDefine.MSG_ONEINPUTCONTROL_RECEIVE_KEYDOWN_LEFT_OR_RIGHT)
            {
                // Begin the game, if the game has started for this current game instance, the message will be discarded and will not switch the state.
                // In AI play mode, this message is not required.
                ObnerixCoreMessaging.GetServer().MessageSend(GameActionDefine.MSG_GAMESTATE_CHANGED_FLAGUE, null);

                // Grab the position and store it as our destination.
                int lmKey = (int)((MessageParam<int>)pMessage).Param;
                // The number in the key message is used as the choice index without a range check;
                // GetMovePath sends any index at or above the choice count to the search path.
                mSelectedPosition = (int)(lmKey);

                // pause falling tetrimino
                float relativeTimeLeft = (mTimeLeftForPositionSelection * 100.0f) / GetOneInputTimeToSelectPositionMs();
                // Percent of choice time left, rounded down, for example 1234 of 5000 ms gives 24.
                int newTimeLeft = (int)System.Math.Floor(relativeTimeLeft);
                ObnerixCoreMessaging.GetServer().MessageSend(GameActionDefine.MSG_ONEINPUTCONTROL_SEND_MEANSTIMERESUMED, new MessageParam<int>(newTimeLeft));

                lmHasBeenHandled = true;
            }
            else if ((messageId == GameActionDefine.MSG_ONEINPUTCONTROL_RECEIVE_FLICK) && !mObnerixEngine.IsAIPlaying())
            {
                // A flick is ignored while the AI plays; the check sits in the branch condition,
                // so CanHandleGameAction alone does not guarantee it is handled.
                RecycleParameter.Id flickDirection = (RecycleParameter.Id)((MessageParam<RecycleParameter.Id>)pMessage).Param;
                switch (flickDirection)
                {
                    case RecycleParameter.Id.flickLeft:
                        // The first flick fixes which way is "forward"; later flicks step the list
                        // relative to that, so reversing direction moves back through the choices.
                        if (mIsFirstFlick)
                        {
                            mIsCurrentBaseDirectionRight = false;
                            mIsFirstFlick = false;
                        }

                        if (mIsCurrentBaseDirectionRight) mObnerixEngine.GetAIMoveSelector().DecrementRecycleIndex();
                        else mObnerixEngine.GetAIMoveSelector().IncrementRecycleIndex();
                        break;
                        
                    case RecycleParameter.Id.flickRight:
                        if (mIsFirstFlick)
                        {
                            mIsCurrentBaseDirectionRight = true;
                            mIsFirstFlick = false;
                        }

                        if (mIsCurrentBaseDirectionRight) mObnerixEngine.GetAIMoveSelector().IncrementRecycleIndex();
                        else mObnerixEngine.GetAIMoveSelector().DecrementRecycleIndex();
                        break;

                    case RecycleParameter.Id.reverse:
                        if (mIsFirstFlick)
                        {
                            mIsCurrentBaseDirectionRight = true;
                            mIsFirstFlick = false;
                        }

                        mObnerixEngine.GetAIMoveSelector().DecrementRecycleIndex();
                        break;
  
                    default:
                        if (mIsFirstFlick)
                        {
                            mIsCurrentBaseDirectionRight = true;
                            mIsFirstFlick = false;
                        }

                        mObnerixEngine.GetAIMoveSelector().IncrementRecycleIndex();
                        break;
                }

                ChooseNextBestMoves();

                // Lowest time a flick can push the timer up to, for example 5000 ms at 20 percent
                // gives 1000 ms.
                int minimumTime = GetOneInputTimeToSelectPositionMs() * DesignerConstantsManager.Get().GetOneInputRecycleMinimumTimePercentage() / 100;

                // The timer is raised only a limited number of times per piece; GenerateMoves
                // resets the count.
                if (mTimeLeftForPositionSelection < minimumTime && mAntiAbuseCounter < DesignerConstantsManager.Get().GetOneInputRecycleAntiAbuseMaxAmount())
                {
                    mTimeLeftForPositionSelection = minimumTime;
                    mAntiAbuseCounter++;
                }
                
                ObnerixCoreMessaging.GetServer().MessageSend(GameActionDefine.MSG_ONEINPUTCONTROL_SEND_FLICK, flickDirection);

                lmHasBeenHandled = true;
            }
            else if (messageId == GameActionDefine.MSG_ONEINPUTCONTROL_RECEIVE_DIRECT_ACCESS)
            {
                ObnerixUtils.Coord2i value = ((ObnerixUtils.Coord2i)pMessage);
                ChooseNextBestMoveAtColumn(value.mX, value.mY);
                
                lmHasBeenHandled = true;
            }
            else if (messageId == GameActionDefine.MSG_ONEINPUTCONTROL_RECEIVE_REVERSE)
			{
                ResetNextBestMoves();

                lmHasBeenHandled = true;
            }
            else if (messageId == GameActionDefine.MSG_ONEINPUTCONTROL_RECEIVE_DIRECT_ACCESS_DONE)
            {
                // Stops the countdown but returns false, as do the next three branches.
                mIsTimeStopped = true;
            }
            else if (messageId == GameActionDefine.MSG_ONEINPUTCONTROL_RECEIVE_LASTONETCHOICE)
            {
                mTimeLeftForPositionSelection = GetOneInputTimeToSelectPositionMs();
            }
            else if (messageId == GameActionDefine.MSG_CHEAT_PLAY_ONETOUCH)
            {
                if (IsPositionSelected())
                {
                    // A cheat that plays the whole path at once, skipping step timing, then locks
                    // and sets the state right away.
                    while (!HasTetriminoReachedDestination())
                    {
                        MoveTetriminoToNextPosition();
                    }
                    
                    mObnerixEngine.SetState(mObnerixEngine.LockCurrentTetrimino(), false);
                }
            }
            else if (messageId == GameActionDefine.MSG_COMPETITION_POWER_UP_PLAYER)
            {
                mIsAIStateUpToDate = false;
            }

            return lmHasBeenHandled;
        }
		/**
		 * @brief indicate if a position has been selected. Used to make the difference between the "action" and
		 * the "position choice" state (each of these states has its own handler for messages)
		 *
		 * @return true if a position is selected.
		 */
		public virtual bool IsPositionSelected()
		{
			// Any value other than -1 counts as selected, including the search path index.
			return (INVALID_POSITION != mSelectedPosition);
		}	
		
		/////////////////////////////////////////////////////
		// IMGActionReceiver Overrides
		
		/**
		 * @brief return true if this state is busy and should return true at the next loop too 
		 * 
		 */
		public override bool IsBusy()
		{
			// Busy while a path is running, so choice messages are refused until the piece locks.
			return IsPositionSelected();
		}

        public virtual int GetTimeLeftForPositionSelection()
        {
            return mTimeLeftForPositionSelection;
        }

        public int GetOneInputTimeToSelectPositionMs()
        {
            // With no constant speed level set (-1), level 3 is used.
            int speedLevel = 3;
            if (mObnerixEngine.GetConstantFallingSpeedLevel() != -1)
            {
                speedLevel = mObnerixEngine.GetConstantFallingSpeedLevel();
            }
            return DesignerConstantsManager.Get().GetOneInputTimeToSelectPositionMs(speedLevel);
        }

        protected int GetOneInputFallingTimePerRowMs()
        {
            int speedLevel = 3;
			if (mObnerixEngine.GetConstantFallingSpeedLevel() != -1)
            {
                speedLevel = mObnerixEngine.GetConstantFallingSpeedLevel();
            }
            return Rules.GetOneTouchFallingTimePerRow(speedLevel);
        }

        /// <summary>
        /// A move that fails is not reported to the caller.
        /// </summary>
        protected void ExecuteAction(Action.type action)
        {
            bool moveIsSuccessful = false;

            switch (action)
            {
                case Action.type.keyFirst:
                    moveIsSuccessful = mObnerixEngine.RotateCurrentTetrimino(true);
                    break;

                case Action.type.keyCCW:
                    moveIsSuccessful = mObnerixEngine.RotateCurrentTetrimino(false);
                    break;
                    
                case Action.type.keyLeft:
                    moveIsSuccessful = mObnerixEngine.MoveCurrentTetrimino(Orientation.Type.west);
                    break;
                    
                case Action.type.keyRight:
                    moveIsSuccessful = mObnerixEngine.MoveCurrentTetrimino(Orientation.Type.east);
                    break;
                    
                case Action.type.keyDown:
                    moveIsSuccessful = mObnerixEngine.MoveCurrentTetrimino(Orientation.Type.south);
                    break;
                    
                case Action.type.keyDrop:
                    // Counts as done when the hard drop leaves the falling state.
                    moveIsSuccessful = mObnerixEngine.HardDropCurrentTetrimino() != ObnerixCore.State.stateFalling;
                    
				    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Resets flick direction and the anti abuse count; subclasses add making the choices.
        /// </summary>
        protected virtual void GenerateMoves(int reset = -1)
        {
            mAntiAbuseCounter = 0;
            mIsFirstFlick = true;
        }

		protected AIMovePath GetMovePath()
		{
			int positionQuantity = DesignerConstantsManager.Get().GetOneTouchChoiceQuantity();
            // Indexes below the choice count read the listed choices; anything else reads the
            // search result.
            if (mSelectedPosition < positionQuantity)
			{
                return mObnerixEngine.GetAIMoveSelector().GetMovePath(mSelectedPosition);
			}
            return mObnerixEngine.GetAISearchMoveSelector().GetMovePath();
		}
        
        protected virtual void UpdateMoves()
        {
        }
    }
}
