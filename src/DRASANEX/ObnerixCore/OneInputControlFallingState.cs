/*
 * Moves the falling piece along move paths chosen by the AI in a one-input control mode. The
 * engine's AI move selector generates and ranks candidate paths, and ChooseNextBestMoves sends
 * each visible path out as a ghost message. A click message picks a path by index and calibrates
 * the selector to it. The piece then follows that path one action per step, tracked by
 * mCurrentPathStep, until the step reaches the path's action count; it can also be placed directly
 * at the path's end. mSelectGhostId holds the chosen ghost, and -1 means none is chosen.
 */
using System;

namespace DRASANEX.ObnerixCore
{
    public class OneInputControlFallingState : OneInputControlFallingStateBase
    {
        public OneInputControlFallingState(ObnerixCore obnerixEngine, bool isFallingTetrimino)
            : base(obnerixEngine, isFallingTetrimino)
        {
        }

        public override void InitializeGameState()
        {
            // Sends message 1036 with no payload when the state is initialized; nothing else is
            // set up here.
            DRASANEX.ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend(1036, null);
        }

        public override void Reset()
        {
            base.Reset();
            mObnerixEngine.GetAIMoveSelector().Reset();
        }

        public override bool HandleGameAction(uint messageId, object pMessage)
        {
            if (messageId == 1006u)
            {
                // The click payload is an int index. Values below 0, or at or above the one-touch
                // choice quantity, are ignored, and only paths flagged valid calibrate the
                // selector.
                int idxClick = ((MessageParam<int>)pMessage).Param;
                if(idxClick>=0&&idxClick<DRASANEX.DesignerConstants.DesignerConstantsManager.Get().GetOneTouchChoiceQuantity()){
                if (mObnerixEngine.GetAIMoveSelector().GetMovePath(idxClick).mIsValid)
                {
                    mObnerixEngine.GetAIMoveSelector().Calibrate(idxClick);
                }
                }
                // The selection is cleared after every click message, including one that was
                // ignored.
                ClearSelectId();
            }

            //Record the selected ghost ID
            if (messageId == 1014u)
            {
                mSelectGhostId = ((MessageParam<int>)pMessage).Param;
            }

            // Every message is still passed on to the base handler, whether or not it was handled
            // here.
            return base.HandleGameAction(messageId, pMessage);
        }

        protected override void MoveTetriminoToNextPosition()
        {
            ObnerixAI.AIMovePath path = GetMovePath();

            // The step advances even when the path is empty. For a path of 3 actions, the
            // destination check passes after the third call, because 3 >= 3.
            if (path.GetPathActionSize() != 0)
            {
                ObnerixAI.Action.type actionType = GetMovePath().GetPathAction(mCurrentPathStep);
                ExecuteAction(actionType);
            }
            mCurrentPathStep++;
        }

        protected override bool HasTetriminoReachedDestination()
        {
            ObnerixAI.AIMovePath path = GetMovePath();

            // An empty path counts as already reached, because 0 >= 0.
            return mCurrentPathStep >= path.GetPathActionSize();
        }

        protected override void ChooseNextBestMoves()
        {
            mObnerixEngine.GetAIMoveSelector().GetBestMovesForIndex();
            DRASANEX.ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend(1070,null);
            for (sbyte idxNextPath = 0; idxNextPath < DRASANEX.DesignerConstants.DesignerConstantsManager.Get().GetOneTouchChoiceQuantity(); idxNextPath++)
            {
                ObnerixAI.AIMovePath path = mObnerixEngine.GetAIMoveSelector().GetMovePath(idxNextPath);
                // mNoMoreValidMove ends true only when path 0 is hidden and no later path is
                // visible, since any visible path sets it back to false; for example, path 0
                // hidden and path 1 visible sets it true, then false.
                if (path.mIsVisible)
                {
                    mNoMoreValidMove = false;

                    // The loop index is used as both the ghost id and the path index.
                    OneInputControlGhost ghost = new OneInputControlGhost(idxNextPath,
                                                                          idxNextPath,
                                                                          path.mPositionColumn,
                                                                          path.mPositionRow,
                                                                          path.mOrientation,
                                                                          path.mIsValid);
                    DRASANEX.ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend(1068, ghost);
                }
                else if (idxNextPath == 0)
                {
                    mNoMoreValidMove = true;
                }

            }
        }

        protected override void ChooseNextBestMoveAtColumn(int column, int offset)
        {
            // The recycle index is cleared before the column query. Only path 0 of the result is
            // used, and its ghost carries the currently selected ghost id rather than its path
            // index.
            ResetNextBestMoves();

            int movesCount = mObnerixEngine.GetAIMoveSelector().GetBestMovesAtColumn(column);
            int nextPathIdx = 0;
            ObnerixAI.AIMovePath path;
            path = mObnerixEngine.GetAIMoveSelector().GetMovePath(nextPathIdx);

            if (path.mIsVisible)
            {
                OneInputControlGhost ghost = new OneInputControlGhost((sbyte)mSelectGhostId,
                                                                      nextPathIdx,
                                                                      path.mPositionColumn,
                                                                      path.mPositionRow,
                                                                      path.mOrientation,
                                                                      path.mIsValid);
                DRASANEX.ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend(1069, ghost);
            }
        }

        protected override ObnerixAI.Action.type GetNextActionType()
        {
            ObnerixAI.AIMovePath path = GetMovePath();

            // For an empty path this returns invalid instead of reading an action.
            ObnerixAI.Action.type actionType = ObnerixAI.Action.type.invalid;
            if (path.GetPathActionSize() != 0)
            {
                actionType = path.GetPathAction(mCurrentPathStep);
            }
            return actionType;
        }

        protected override void PositionTetriminoToSelectedPosition()
        {
            ObnerixAI.AIMovePath path = GetMovePath();

            TetriminoManager tetriminoManager = mObnerixEngine.GetTetriminoManager();
            // Places the current piece at the path's row, column and orientation in one step,
            // without walking the path.
            tetriminoManager.GetCurrentTetrimino(false).SetPositionAndOrientation(path.mPositionRow,
                                                                                   path.mPositionColumn,
                                                                                   path.mOrientation);
        }

        protected override void GenerateMoves(int reset = -1)
        {
            base.GenerateMoves(reset);
            mObnerixEngine.GetAIMoveSelector().FindBestMoves(reset);

            // At this point moves might have been regenerated. Best moves
            // are therefore regenerated.
            ChooseNextBestMoves();
        }

        protected override void UpdateMoves()
        {
            mObnerixEngine.GetAIMoveSelector().UpdateMoves();
        }

        protected  virtual float GetAvgTetriminoRow(DRASANEX.ObnerixAI.AIMovePath path)
        {
            // Adds the path row to each of the 4 minos' row offsets for the path's orientation,
            // then divides by 4f; for example, row 10 with offsets 0, 0, 1 and 1 gives 42 / 4 =
            // 10.5.
            int TetID = 0;
            for (Tetrimino.MinoID i = Tetrimino.MinoID.minoIDRoot; (int)i < 4; i++)
            {
                int[] offset = new int[2];
                mObnerixEngine.GetConstTetriminoManager().GetCurrentTetrimino(false).GetPatternOffset(path.mOrientation,
                                                                                                      i,
                                                                                                      offset);
                TetID += path.mPositionRow + offset[1];
            }

            return TetID / 4f;
        }


        protected override void ResetNextBestMoves()
        {
            mObnerixEngine.GetAIMoveSelector().ResetRecycleIndex();
        }
        public override void RegenerateStateVariables()
        {
            mSelectedPosition = -1;
            mTetriminoPositionTimer = -1;
            mCurrentPathStep = 0;
            // reset defaults to 1 and takes the engine's cycle override only when the override is
            // positive: an override of 3 gives GenerateMoves(3), while 0 or -2 gives
            // GenerateMoves(1).
            int reset = 1;

            if (mObnerixEngine.GetCycleOverride() > 0)
            {
                reset = mObnerixEngine.GetCycleOverride();
            }

            /* Generate the move for the next tetrimino */
            GenerateMoves(reset);
        }

        public override void ReturnToFallingState()
        {
            // Uses the same reset rule as RegenerateStateVariables, but leaves the selected
            // position, timer and path step unchanged.
            int reset = 1;

            if (mObnerixEngine.GetCycleOverride() > 0)
            {
                reset = mObnerixEngine.GetCycleOverride();
            }

            /* Generate the move for the next tetrimino */
            GenerateMoves(reset);
        }

        public bool IsSelected()
        {
            // Any non-negative id counts as selected; -1, set by ClearSelectId, means nothing is
            // selected.
            if(mSelectGhostId>=0){
                return true;
            }
            return false;
        }

        public void ClearSelectId()
        {
            mSelectGhostId = -1;
        }
    }
}
