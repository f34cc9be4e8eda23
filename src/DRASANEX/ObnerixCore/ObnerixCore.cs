/*
 * Runs one player's falling-block game as a state machine driven by ticks: Process advances the
 * timer, calls the handler for the current State and passes the state it returns to SetState. A
 * piece goes Generate → Falling → Lock → Eliminate, then to Waiting when rows were cleared or to
 * Completion, and from Completion back to Generate. Gravitation is not entered by any handler
 * here; once set from outside it drops loose minos and hands over to Eliminate or Completion.
 * Input arrives through HandleGameAction, which moves, rotates, drops or holds the current piece
 * through the TetriminoManager and reports each result as a message. Per-piece timers and lock
 * counters are shared between the tick and input paths, while the matrix, queue, hold, score,
 * timer and falling state are assigned from outside before play starts.
 */
using System;
using UnityEngine;
using DRASANEX.ObnerixAI;

namespace DRASANEX.ObnerixCore
{
    public class ObnerixCore : ObnerixEngine
    {
        /// <summary>
        /// Process has a case only for generate through game over; every other value, including
        /// stateInvalid, leaves the engine idle until something calls SetState.
        /// </summary>
        public enum State
        {
            stateGenerate,
            stateFalling,
            stateLock,

            stateIterate,
            stateEliminate,
            stateGravitation,
            stateCompletion,

            stateIntroduction,
            stateWaiting,
            stateReady,
            stateGameOver,
            stateCount,

            stateTopOut,
            statePause,

            statePushLineStack,
            stateReleaseLineStack,

            stateSkillCutIn,
            statePuzzleSkill,
            stateClear,

            stateInvalid = -1,
        };

        /// <summary>
        /// HardDropCurrentTetrimino compares mDropTime with this value. At or below it the drop
        /// counts as quick and raises the quick-drop counter; above it the counter decays.
        /// </summary>
        public const int QUICKDROP_LIFETIME = 750; // Time lower than this corresponds to a high speed hard drop for the player. In ms.

        protected Matrix mMatrix;
        protected TetriminoQueue mQueue;
        protected TetriminoHold mHold;
        protected TetriminoManager mTetriminoManager;
        /// <summary>
        /// Seeded in Initialize only before the bag has picked any piece.
        /// </summary>
        protected ObnerixRandom mObnerixRandom; // This is used while picking a new tetrimino. It shouldn't be used elsewhere
        protected Gravity mGravity;
        public ObnerixScore mScoreSystem;

        protected TetriminoCountManager mTetriminoCountManager;
        protected ObnerixTimer mObnerixTimer;

        protected TetriminoBag mTetriminoBag;

        /// <summary>
        /// mCurrentGameState picks the handler each tick. mPrevGameState records the last handler
        /// that ran, so each handler sends its "enter" message once per entry and not on every
        /// tick.
        /// </summary>
        protected State mCurrentGameState;
        protected State mPrevGameState;

        /// <summary>
        /// Receives InitializeGameState and FinalizeGameState whenever SetState enters or leaves
        /// stateFalling, and also gets stateFalling messages forwarded from HandleGameAction.
        /// </summary>
        protected IGameState mFallingState;
        protected AIBaseMoveSelector mAIMoveSelector;
        protected AISearchMoveSelector mAISearchMoveSelector;

        /// <summary>
        /// When set, Falling runs this instead of mFallingState, but only on ticks where
        /// mFallingState is not busy and this reports CanProcess.
        /// </summary>
        protected IAlternateGameState mAlternateFallingState;
        protected IAlternateGameState mAlternateIterateState;

        protected CoinsManager mCoinsManager;
        protected LineClearInfo mLastLineClearInfo = new LineClearInfo();
        /// <summary>
        /// Consumed once by Resume: a value other than stateInvalid becomes the start state and is
        /// then cleared.
        /// </summary>
        public State mNextStateAfterUnSerialize = State.stateInvalid;

        /// <summary>
        /// -1 means no override is set; ResetCycleOverride restores that.
        /// </summary>
        protected int mCycleOverride = -1;

        private GameStatus.Id mGameStatus = GameStatus.Id.first;
        /// <summary>
        /// Time accumulated toward the next row drop. SoftDropCurrentTetrimino rescales it when the
        /// drop speed changes, and Lock zeroes it while the piece rests.
        /// </summary>
        protected int mFallingTimer = 0;
        /// <summary>
        /// Percentage applied to the level's falling time in GetCurrentFallingTimePerRow; 100
        /// leaves it unchanged.
        /// </summary>
        protected int mFallingSpeedRate = 100;

        protected bool mIsSoftDropping = false;
        /// <summary>
        /// Reset sets this to the matrix row count; each spawn sets it to the new piece's southmost
        /// coordinate.
        /// </summary>
        protected int mDeepestRowReached = -1;
        /// <summary>
        /// True once a rotation has left the piece unable to move down. From then on each move or
        /// rotation spends one of mLockMoveRemaining and restarts mMSSinceLastMove.
        /// </summary>
        protected bool mHasEnterLockState = false;
        protected int mLockMoveRemaining = 0;
        protected int mMSSinceLastMove = 0;
        /// <summary>
        /// Set by the first clear of a piece cycle so that a later pass through EliminateLines with
        /// no rows, such as after gravity, does not send eIdNoLinesCleared. Completion clears it.
        /// </summary>
        protected bool mHasEnteredEliminated = false;

        /// <summary>
        /// Counts up by deltaTimeMs in Gravitation; each time it passes
        /// GetCurrentGravityTimePerRow, one gravity step is applied and that period is subtracted.
        /// </summary>
        protected int mGravitationTimer = 0; // Used to measure time between gravitations until then interface has processed them
        private int mTimeRemainingBeforeStart = 0;
        
        private int mIntroStateToDisplay = -1;

        /// <summary>
        /// -1 means no constant level is set; other values come through
        /// SetConstantTimeToSelectPositionLevel.
        /// </summary>
        private int mConstantTimeToSelectPositionLevel = -1; // Used to simulate a constant time for finding an optimal position, usful for when real time processing needed, or for unit tests
        /// <summary>
        /// -1 means the falling speed follows the score level; any other value replaces that level
        /// in GetCurrentFallingTimePerRow.
        /// </summary>
        private int mConstantFallingSpeedLevel = -1;
        private bool mIsAIPlaying = false;

        public int MinoCountDropped = 0;
        public int GravityAppliesForCurrentMino = 0;

        /// <summary>
        /// Both arrays have ten fixed entries, so IsColumnBlocked, IsRowBlocked and the Block
        /// methods accept indices 0 to 9 only; anything else throws IndexOutOfRangeException.
        /// </summary>
        private bool[] mBlockedColumns = new bool[10];
        private bool[] mBlockedRows = new bool[10];
        private int mHighRow = 0;

        protected bool isTest;

        public bool mQuickDrop;
        public int mDropTime;
        public float mQuickDropCounter;

        /// <summary>
        /// Only mGravity and mObnerixRandom are created here. The matrix, queue, hold, manager,
        /// score, timer, bag and falling state must be assigned through the properties before
        /// Reset, Initialize or Process, because those dereference them.
        /// </summary>
        public ObnerixCore()
        {
            mMatrix = null;
            mQueue = null;
            mHold = null;
            mTetriminoManager = null;
            mScoreSystem = null;
            mObnerixTimer = null;
            mTetriminoBag = null;
            mCurrentGameState = State.stateInvalid;
            mFallingState = null;
            mAlternateFallingState = null;
            mAlternateIterateState = null;
            mAIMoveSelector = null;
            mAISearchMoveSelector = null;
            mNextStateAfterUnSerialize = State.stateInvalid;
            mGameStatus = GameStatus.Id.first;

            mFallingTimer = 0;
            mDropTime = 0;
            IsQuickDrop = false;
            mQuickDropCounter = 0;
            mIsSoftDropping = false;
            mDeepestRowReached = -1;
            mHasEnterLockState = false;
            mLockMoveRemaining = 0;
            mMSSinceLastMove = 0;

            mGravitationTimer = 0;
            mTimeRemainingBeforeStart = 0;
            mIntroStateToDisplay = -1;
            mConstantTimeToSelectPositionLevel = -1;
            mConstantFallingSpeedLevel = -1;
            mIsAIPlaying = false;

            mCycleOverride = -1;

            MinoCountDropped = 0;
            GravityAppliesForCurrentMino = 0;

            mGravity = new Gravity();
            mObnerixRandom = new ObnerixRandom();

            isTest = false;
        }

        /// <summary>
        /// Drops references to the collaborators so they can be collected; mGravity,
        /// mObnerixRandom, the alternate states and the count manager are left in place.
        /// </summary>
        public virtual void Destruct()
        {
            mScoreSystem = null;
            mHold = null;

            mMatrix = null;
            mQueue = null;
            mTetriminoManager = null;

            mFallingState = null;
            mAIMoveSelector = null;

            mObnerixTimer = null;
            mAISearchMoveSelector = null;

            mTetriminoBag = null;
        }

        /// <summary>
        /// Each handler returns the state to use next, and SetState applies it right away. A
        /// handler that returns its own state keeps running on later ticks; a different state fires
        /// the falling-state hooks in SetState and takes effect on the next tick.
        /// </summary>
        public override void Process(int totalTimeMs, int deltaTimeMs)
        {
            // Timers.
            mObnerixTimer.OnTime(totalTimeMs, deltaTimeMs);

            switch (mCurrentGameState)
            {
                case State.stateGenerate:
                    SetState(Generate(totalTimeMs, deltaTimeMs));
                    break;
                case State.stateFalling:
                    SetState(Falling(totalTimeMs, deltaTimeMs));
                    break;
                case State.stateLock:
                    SetState(Lock(totalTimeMs, deltaTimeMs));
                    break;
                case State.stateIterate:
                    SetState(Iterate(totalTimeMs, deltaTimeMs));
                    break;
                case State.stateEliminate:
                    SetState(Eliminate(totalTimeMs, deltaTimeMs));
                    break;
                case State.stateGravitation:
                    SetState(Gravitation(totalTimeMs, deltaTimeMs));
                    break;
                case State.stateCompletion:
                    SetState(Completion(totalTimeMs, deltaTimeMs));
                    break;
                case State.stateIntroduction:
                    SetState(Introduction(totalTimeMs, deltaTimeMs));
                    break;
                case State.stateReady:
                    SetState(Ready(totalTimeMs, deltaTimeMs));
                    break;
                case State.stateWaiting:
                    SetState(Waiting(totalTimeMs, deltaTimeMs));
                    break;
                case State.stateGameOver:
                    SetState(GameOver(totalTimeMs, deltaTimeMs));
                    break;
            }

            // Runs every tick after the state step, whatever the state; the base does nothing.
            PostProcess(totalTimeMs, deltaTimeMs);
        }

        protected virtual void PostProcess(int totalTimeMs, int deltaTimeMs)
        {
        }

        public override bool IsGameOver()
        {
            // Only the gameOver status counts here. The base SetGameOverGameStatus sets review, so
            // this stays false after a base game over unless an override sets gameOver.
            return mGameStatus == GameStatus.Id.gameOver;
        }

        public override bool IsReady()
        {
            return mCurrentGameState == ObnerixCore.State.stateReady;
        }

        // ObnerixEngine
        public override bool IsUsingSkill()
        {
            return (mCurrentGameState == State.stateSkillCutIn || mCurrentGameState == State.statePuzzleSkill);
        }
        // ~ObnerixEngine

        protected virtual void Reset()
        {
            // Assigned directly instead of through SetState, so FinalizeGameState is not called on
            // mFallingState; mFallingState.Reset follows a few lines below.
            mCurrentGameState = State.stateReady;

            mMatrix.Reset();
            mQueue.Reset();
            mQueue.NotifyObservers(0);
            mHold.EnableHold();
            mHold.SetTetriminoType(TetriminoId.Type.typeInvalid);
            mTetriminoManager.Reset();
            mObnerixTimer.Reset();
            // Reset after mMatrix.Reset, since it is handed the matrix.
            mGravity.Reset(mMatrix);

            mScoreSystem.Reset();
            mFallingState.Reset();

            mGameStatus = GameStatus.Id.first;

            mFallingTimer = 0;
            mDropTime = 0;
            IsQuickDrop = false;
            mQuickDropCounter = 0;
            mIsSoftDropping = false;
            mDeepestRowReached = mMatrix.GetNumRows();
            mHasEnterLockState = false;
            mLockMoveRemaining = 0;
            mMSSinceLastMove = 0;

            mGravitationTimer = 0;
            // The countdown comes from Rules, so each reset starts a fresh countdown.
            mTimeRemainingBeforeStart = Rules.GetCountDownTime();
            mIntroStateToDisplay = -1;
            mIsAIPlaying = false;
        }

        protected void ResetForContinue()
        {
        }

        /// <summary>
        /// Setting mDropTime to exactly QUICKDROP_LIFETIME keeps the first hard drop of the next
        /// stage within the quick-drop test, since that test uses &lt;=.
        /// </summary>
        public void ResetForNextStage()
        {
            mDropTime = QUICKDROP_LIFETIME;
        }

        /// <summary>
        /// Piece input is accepted only while the status is run and the state is falling or lock,
        /// so during a pause, an intro, line elimination or game over it is rejected.
        /// </summary>
        protected virtual bool CanHandleTetriminoAction()
        {
            bool canHandle = false;

            if (GetGameStatus() == (int)GameStatus.Id.run)
            {
                if (GetState() == State.stateFalling ||
                    GetState() == State.stateLock)
                {
                    canHandle = true;
                }
            }

            return canHandle;
        }

        public override bool CanHandleGameAction(uint messageId)
        {
            bool canHandle = false;

            // Only the ids for piece input are gated by CanHandleTetriminoAction; every other id,
            // including pause, reset and AI toggle, is always accepted.
            switch ((ObnerixCoreMessage.Id)messageId)
            {
                case ObnerixCoreMessage.Id.eIdFirst:
                case ObnerixCoreMessage.Id.eIdInputRotation:
                case ObnerixCoreMessage.Id.eIdInputHardDrop:
                case ObnerixCoreMessage.Id.eIdInputSoftDrop:
                case ObnerixCoreMessage.Id.eIdInputTetriminoPosition:
                case ObnerixCoreMessage.Id.eIdInputHold:
                {
                    canHandle = CanHandleTetriminoAction();
                }
                break;
                default:
                {
                    canHandle = true;
                }
                break;
            }

            return canHandle;
        }

        public override bool HandleGameAction(uint messageId, object pMessage)
        {
            bool isHandled = true;

            switch ((ObnerixCoreMessage.Id)messageId)
            {
                // eIdFirst carries a move; its int parameter is cast to the Orientation.Type
                // direction.
                case ObnerixCoreMessage.Id.eIdFirst:
                {
                    int orientation = ((MessageParam<int>)pMessage).Param;
                    MoveCurrentTetrimino((Orientation.Type)orientation);
                    Debug.Log("ObnerixCore.HandleGameAction ObnerixCoreMessage.Id.eIdInputMove");
                }
                break;
                case ObnerixCoreMessage.Id.eIdInputRotation:
                {
                    int orientation = ((MessageParam<int>)pMessage).Param;
                    // A parameter of 0 rotates clockwise; any other value rotates
                    // counterclockwise.
                    RotateCurrentTetrimino(orientation == 0); // true is clockwise; false is counter clockwise
                }
                break;
                case ObnerixCoreMessage.Id.eIdInputHardDrop:
                {
                    // The state returned by the drop (lock result, or stateFalling when not in
                    // falling or lock) goes straight to SetState, so a hard drop can change state
                    // outside the tick.
                    SetState(HardDropCurrentTetrimino());
                }
                break;
                case ObnerixCoreMessage.Id.eIdInputSoftDrop:
                {
                    int startOrStopSoftDrop = ((MessageParam<int>)pMessage).Param;
                    // A parameter of 1 stops soft dropping; any other value starts it.
                    SoftDropCurrentTetrimino(startOrStopSoftDrop != 1);
                }
                break;
                case ObnerixCoreMessage.Id.eIdInputHold:
                {
                    // Hold is ignored while the AI plays.
                    if (!mIsAIPlaying)
                    {
                        HoldCurrentTetrimino();
                    }
                }
                break;
                case ObnerixCoreMessage.Id.eIdToggleAIPlayMode:
                {
                    // A null message leaves the AI mode as it is.
                    if (pMessage != null)
                    {
                        mIsAIPlaying = ((MessageParam<bool>)pMessage).Param;
                    }
                }
                break;
                case ObnerixCoreMessage.Id.eIdEnterGameScene:
                {
                    // The int parameter is the random seed passed to Initialize; 0 keeps the
                    // current seed.
                    Initialize(((MessageParam<int>)pMessage).Param);
                }
                break;
                case ObnerixCoreMessage.Id.eIdStartOrResumeGame:
                {
                    OnStartOrResume();
                }
                break;
                case ObnerixCoreMessage.Id.eIdPause:
                {
                    // After game over, pause is ignored, so the status stays as game over set it.
                    if (!IsGameOver())
                    {
                        OnPause();
                    }
                }
                break;
                case ObnerixCoreMessage.Id.eIdGameEnd:
                {
                    SetState(State.stateGameOver);
                }
                break;
                case ObnerixCoreMessage.Id.eIdGameReset:
                {
                    Reset();
                }
                break;
                default:
                {
                    isHandled = false;
                }
                break;
            }

            // Runs after the switch, so while falling a message can be handled both here and by
            // mFallingState. The return value reflects only the switch above.
            if (mCurrentGameState == State.stateFalling && GetState(mCurrentGameState).CanHandleGameAction(messageId))
            {
                GetState(mCurrentGameState).HandleGameAction(messageId, pMessage);
            }

            return isHandled;
        }

        /// <summary>
        /// Replaces the current piece by spawning the given one. Forcing the state change re-runs
        /// FinalizeGameState and InitializeGameState even when already falling; on a failed spawn
        /// the state becomes the OnBlockOut result.
        /// </summary>
        public void ChangeCurrentTetrimino(sTetriminoInfo tetriminoInfo)
        {
            State newState = Generate(tetriminoInfo);
            SetState(newState, true);
            mMatrix.NotifyObservers((int)UpdateNotification.Id.tetriminoMove);
        }

        public Matrix GetMatrix() { return mMatrix; }
        public Matrix GetConstMatrix() { return mMatrix; }
        public TetriminoQueue GetQueue() { return mQueue; }
        public TetriminoQueue GetConstQueue() { return mQueue; }
        public TetriminoHold GetHold() { return mHold; }
        public TetriminoHold GetConstHold() { return mHold; }
        public TetriminoManager GetTetriminoManager() { return mTetriminoManager; }
        public TetriminoManager GetConstTetriminoManager() { return mTetriminoManager; }
        public Gravity GetGravity() { return mGravity; }
        public ObnerixScore GetScore() { return mScoreSystem; }
        public TetriminoCountManager GetTetriminoCountManager() { return mTetriminoCountManager; }

        /// <summary>
        /// Without forceStateChange, setting the current state again does nothing. With it, a
        /// falling-to-falling change finalizes and re-initializes mFallingState, which resets its
        /// per-piece data for a new spawn. Only stateFalling has an IGameState object, so the hooks
        /// fire for no other state.
        /// </summary>
        public void SetState(State state, bool forceStateChange = false)
        {
            if (forceStateChange || state != mCurrentGameState)
            {
                if (mCurrentGameState == State.stateFalling)
                {
                    GetState(mCurrentGameState).FinalizeGameState();
                }

                mCurrentGameState = state;

                if (state == State.stateFalling)
                {
                    GetState(state).InitializeGameState();
                }
            }
        }

        public State GetState() { return mCurrentGameState; }
        /// <summary>
        /// Returns mFallingState for stateFalling and null for every other state; callers check for
        /// stateFalling before dereferencing.
        /// </summary>
        protected IGameState GetState(State state)
        {
            IGameState newGameState = null;

            if (state == State.stateFalling) { newGameState = mFallingState; }

            return newGameState;
        }

        protected void SendMessage(ObnerixCoreMessage.Id theId, int theMsg)
        {
            ObnerixCoreMessaging.GetServer().MessageSend((int)theId, new MessageParam<int>(theMsg));
        }
        protected void SendMessage(ObnerixCoreMessage.Id theId, object theMsg)
        {
            ObnerixCoreMessaging.GetServer().MessageSend((int)theId, theMsg);
        }

        /// <summary>
        /// Moves one cell in the given direction. In lock mode a successful move spends one lock
        /// move and restarts the lock delay, which lets the player slide along the floor until
        /// mLockMoveRemaining runs out.
        /// </summary>
        public bool MoveCurrentTetrimino(Orientation.Type orientation)
        {
            bool doneOne = false;

            if (GetState() == State.stateFalling ||
                GetState() == State.stateLock)
            {
                if (mTetriminoManager.Translate(orientation, 1))
                {
                    doneOne = true;
                    SendMessage(ObnerixCoreMessage.Id.eIdTetriminoMove, orientation);
                    if (mHasEnterLockState)
                    {
                        mMSSinceLastMove = 0;
                        mLockMoveRemaining--;
                    }
                    mMatrix.NotifyObservers((int)UpdateNotification.Id.tetriminoMove);
                }
                else
                {
                    // A failed move sends an impossible message and leaves all counters untouched.
                    SendMessage(ObnerixCoreMessage.Id.eIdTetriminoMoveImpossible, null);
                }
            }

            return doneOne;
        }

        public bool RotateCurrentTetrimino(bool isClockwise)
        {
            bool doneOne = false;

            if (GetState() == State.stateFalling ||
                GetState() == State.stateLock)
            {
                if (mTetriminoManager.Rotate(isClockwise))
                {
                    doneOne = true;
                    int rotationType = isClockwise ? (int)TetriminoRotationMessage.Type.clockwise : (int)TetriminoRotationMessage.Type.counterClockwise;
                    SendMessage(ObnerixCoreMessage.Id.eIdTetriminoRotation, rotationType);
                    if (mHasEnterLockState)
                    {
                        mMSSinceLastMove = 0;
                        mLockMoveRemaining--;
                    }

                    // Checked after the rotation because the rotated shape may now rest on the
                    // stack. The timers are zeroed and lock mode starts at once, which also arms
                    // lock-move counting for later moves and rotations.
                    bool goingToLock = !mTetriminoManager.CanTranslate(Orientation.Type.south, 1);
                    if (goingToLock)
                    {
                        mFallingTimer = 0;
                        mDropTime = 0;
                        IsQuickDrop = false;
                        mHasEnterLockState = true;
                        SetState(State.stateLock);
                    }

                    mMatrix.NotifyObservers((int)UpdateNotification.Id.tetriminoMove);
                }
                else
                {
                    SendMessage(ObnerixCoreMessage.Id.eIdTetriminoRotationImpossible, null);
                }
            }

            return doneOne;
        }

        /// <summary>
        /// A quick drop is judged from mDropTime before the piece moves. The piece then slides down
        /// as far as it can and locks at once, without lock delay, so the returned state is that of
        /// LockCurrentTetrimino.
        /// </summary>
        public State HardDropCurrentTetrimino()
        {
            State nextState = State.stateFalling;

            if (GetState() == State.stateFalling ||
                GetState() == State.stateLock)
            {
                if (mDropTime <= QUICKDROP_LIFETIME)
                {
                    AddQuickDropCounter();
                }
                else
                {
                    ClearQuickDropCounter();
                }

                // Returns the number of rows travelled; 0 means the piece was already resting, and
                // then no hard-drop message or move notification is sent.
                int howManyRows = mTetriminoManager.TranslateToLimit(Orientation.Type.south);
                if (howManyRows > 0)
                {
                    SendMessage(ObnerixCoreMessage.Id.eIdHardDrop, new MessageParam<int>(howManyRows));
                }

                if (howManyRows > 0)
                {
                    mMatrix.NotifyObservers((int)UpdateNotification.Id.tetriminoMove);
                }

                nextState = LockCurrentTetrimino();
            }
            return nextState;
        }

        /// <summary>
        /// Changing the soft-drop flag rescales the progress within the current row to the new
        /// speed. Example: falling time 1000 with a soft-drop divisor of 20 gives 50; mFallingTimer
        /// 2300 splits into 2000 whole rows plus 300, and becomes 2000 + 300*50/1000 = 2015. While
        /// soft dropping, the timer is then reduced modulo the row time, 2015 % 50 = 15. Both row
        /// times are at least 1, so the division and modulo never divide by zero.
        /// </summary>
        private bool SoftDropCurrentTetrimino(bool continueSoftDropping)
        {
            if (mIsSoftDropping != continueSoftDropping)
            {
                int oldValue = GetCurrentFallingTimePerRow();
                mIsSoftDropping = continueSoftDropping;
                int newValue = GetCurrentFallingTimePerRow();

                int current = mFallingTimer % oldValue;
                int left = mFallingTimer - current;
                mFallingTimer = left + (current * newValue / oldValue);
            }

            if (mIsSoftDropping)
            {
                mFallingTimer = mFallingTimer % GetCurrentFallingTimePerRow();
            }
            return true;
        }

        public bool HoldCurrentTetrimino()
        {
            bool doneOne = false;

            // A hold needs the run status, the falling or lock state, a hold slot that allows it,
            // and a current piece.
            if (IsHoldAllowed() && mTetriminoManager.GetCurrentTetrimino(false) != null)
            {
                doneOne = true;
                mTetriminoManager.OnHold();

                // Swap stores the current piece and returns the one held before. typeInvalid means
                // the slot was empty, so the next piece is taken from the queue instead.
                sTetriminoInfo heldTetriminoInfo = mHold.Swap(mTetriminoManager.GetTetriminoInfo());
                SendMessage(ObnerixCoreMessage.Id.eIdTetriminoHeld, null);
                if (heldTetriminoInfo.tetriminoType == TetriminoId.Type.typeInvalid)
                {
                    heldTetriminoInfo = mQueue.Dequeue();
                }
                State stateToSet = Generate(heldTetriminoInfo);
                // Forced so a hold while falling re-initializes mFallingState for the swapped-in
                // piece; a failed spawn yields the OnBlockOut state here.
                SetState(stateToSet, true);

                mMatrix.NotifyObservers((int)UpdateNotification.Id.tetriminoCurrentChange);
                mHold.NotifyObservers((int)TetriminoPanelUpdate.Id.tetrimino);
                mQueue.NotifyObservers(0);
            }
            else
            {
                SendMessage(ObnerixCoreMessage.Id.eIdTetriminoHeldImpossible, null);
            }

            return doneOne;
        }

        /// <summary>
        /// The skyline test runs first, while the manager still holds the piece; OnLocked then
        /// reports any special rotation move, and the type is cleared so no current piece remains.
        /// Locking above the skyline gives the OnLockOut result, stateGameOver in the base;
        /// otherwise rows are checked next in stateEliminate.
        /// </summary>
        public virtual State LockCurrentTetrimino()
        {
            State nextState = State.stateEliminate;

            bool isLockingAboveSkyline = mTetriminoManager.WillLockAboveSkyline();
            RotationSpecialMove.Type rotationSpecialMoveType = mTetriminoManager.OnLocked(GetMatrix());
            SendMessage(ObnerixCoreMessage.Id.eIdRotationSpecialMove, (int)rotationSpecialMoveType);

            mTetriminoManager.SetTetriminoType(TetriminoId.Type.typeInvalid);

            if (isLockingAboveSkyline)
            {
                nextState = OnLockOut();
            }

            return nextState;
        }

        protected virtual bool IsHoldAllowed()
        {
            return (GetGameStatus() == (int)GameStatus.Id.run &&
                    (GetState() == State.stateFalling || GetState() == State.stateLock) &&
                    mHold.CanHold());
        }

        // Override functions for synch AI
        protected virtual State Generate(int totalTimeMs, int deltaTimeMs)
        {
            // Entry work runs once per piece: the drop count rises and the per-piece gravity count
            // restarts.
            if (mPrevGameState != State.stateGenerate)
            {
                MinoCountDropped++;
                GravityAppliesForCurrentMino = 0;

                SendMessage(ObnerixCoreMessage.Id.eIdEnterGenerate, mPrevGameState);
                mPrevGameState = State.stateGenerate;
            }

            // Create a new Tetrimino
            State nextState = Generate(mQueue.Dequeue());

            mQueue.NotifyObservers(0);

            return nextState;
        }

        protected virtual State Falling(int totalTimeMs, int deltaTimeMs)
        {
            if (mPrevGameState != State.stateFalling)
            {
                SendMessage(ObnerixCoreMessage.Id.eIdEnterFalling, mPrevGameState);
                mPrevGameState = State.stateFalling;
            }

            if (IsGameOver())
            {
                return State.stateGameOver;
            }

            State nextState = State.stateInvalid;
            // The alternate state gets the tick only while the main falling state is idle and the
            // alternate can process; otherwise the main falling state advances the piece.
            if (!mFallingState.IsBusy() && mAlternateFallingState != null && mAlternateFallingState.CanProcess())
            {
                nextState = mAlternateFallingState.Process();
            }
            else
            {
                nextState = mFallingState.ProcessGameState(totalTimeMs, deltaTimeMs);
            }

            return nextState;
        }

        /// <summary>
        /// Lock delay: the piece stays here while resting on the stack. It locks when no lock moves
        /// remain or when mMSSinceLastMove reaches the level's lock time. Moves and rotations zero
        /// mMSSinceLastMove, so example values of 500 ms lock time and 15 moves allow repeated
        /// resets only until the 15th move.
        /// </summary>
        protected virtual State Lock(int totalTimeMs, int deltaTimeMs)
        {
            if (mPrevGameState != State.stateLock)
            {
                SendMessage(ObnerixCoreMessage.Id.eIdEnterLock, mPrevGameState);
                mPrevGameState = State.stateLock;
            }

            State nextState = State.stateLock;

            mMSSinceLastMove += deltaTimeMs;

            // Determine next state:
            if (mTetriminoManager.CanTranslate(Orientation.Type.south, 1)) // if we can go down
            {
                nextState = State.stateFalling;
            }
            else
            {
                mFallingTimer = 0;
                if (mLockMoveRemaining <= 0 || mMSSinceLastMove >= Rules.GetLockTime(mScoreSystem.GetLevel()))
                {
                    mMSSinceLastMove = 0;
                    nextState = LockCurrentTetrimino();
                }
            }

            return nextState;
        }

        /// <summary>
        /// Base behaviour ends the game when a piece locks above the skyline; subclasses can return
        /// another state.
        /// </summary>
        protected virtual State OnLockOut()
        {
            return State.stateGameOver;
        }

        /// <summary>
        /// The base skips iteration and goes straight to line detection.
        /// </summary>
        protected virtual State Iterate(int totalTimeMs, int deltaTimeMs)
        {
            return State.stateEliminate;
        }

        protected virtual State Eliminate(int totalTimeMs, int deltaTimeMs)
        {
            if (mPrevGameState != State.stateEliminate)
            {
                SendMessage(ObnerixCoreMessage.Id.eIdEnterEliminate, mPrevGameState);
                mPrevGameState = State.stateEliminate;
            }

            // Refills mLastLineClearInfo with every full row over the whole matrix height,
            // replacing the previous piece's result.
            mMatrix.DetectLines(mMatrix.GetNumRows(), MatrixAnalyser.RowPattern.rowPatternFull, mLastLineClearInfo);

            if (mLastLineClearInfo.GetNumberOfLineCleared() > 0)
            {
                SendMessage(ObnerixCoreMessage.Id.eIdLineClearDetected, mLastLineClearInfo);
                // Process enters here with the state set to stateEliminate, so this branch returns
                // stateWaiting only when a call above has already switched the state to waiting.
                if (mCurrentGameState == State.stateWaiting)
                {
                    return State.stateWaiting;
                }
            }

            return EliminateLines();
        }

        /// <summary>
        /// With rows found, the clear is announced and the free-fall marks are reset, and the
        /// engine moves to Waiting, which returns itself until an outside SetState moves it on.
        /// With none, it goes straight to Completion.
        /// </summary>
        protected virtual State EliminateLines()
        {
            if (mLastLineClearInfo.GetNumberOfLineCleared() > 0)
            {
                SendMessage(ObnerixCoreMessage.Id.eIdLineCleared, mLastLineClearInfo);
                mHasEnteredEliminated = true;
                SendMessage(ObnerixCoreMessage.Id.eIdRotationSpecialMove, (int)RotationSpecialMove.Type.invalid);
                mGravity.ResetMinosMarkedForFreeFallingFlag();
            }
            else if (!mHasEnteredEliminated)
            {
                SendMessage(ObnerixCoreMessage.Id.eIdNoLinesCleared, null);
            }
            
            SendMessage(ObnerixCoreMessage.Id.eIdEliminateStateDone, null);

            return mLastLineClearInfo.GetNumberOfLineCleared() > 0 ? State.stateWaiting : State.stateCompletion;
        }

        /// <summary>
        /// Applies at most one gravity step per tick even if the timer holds several periods; the
        /// surplus carries over. Example with the base 100 ms period and 16 ms ticks: the seventh
        /// tick reaches 112, applies one step and keeps 12.
        /// </summary>
        protected virtual State Gravitation(int totalTimeMs, int deltaTimeMs)
        {
            if (mPrevGameState != State.stateGravitation)
            {
                GravityAppliesForCurrentMino++;
                SendMessage(ObnerixCoreMessage.Id.eIdEnterGravitation, mPrevGameState);
                mPrevGameState = State.stateGravitation;
            }
            
            // Apply gravity no matter what the current state is 

            State nextState = State.stateGravitation;
            mGravitationTimer += deltaTimeMs;
            // Marks the minos that can fall before the first step, so ApplyGravity has marked
            // minos to move.
            if (!mGravity.AreMinosMarkedForFreeFalling())
                mGravity.MarkFreeFallingMinos(mMatrix);

            if (mGravitationTimer >= GetCurrentGravityTimePerRow())
            {
                mGravitationTimer -= GetCurrentGravityTimePerRow();

                // True means gravity has finished. The timer restarts and OnGravitationOver
                // chooses between another elimination pass and completion; otherwise the state
                // stays stateGravitation.
                if (mGravity.ApplyGravity(mMatrix))
                {
                    mGravitationTimer = 0;
                    nextState = OnGravitationOver();
                }

                nextState = OnGravityApplied(nextState);

                // Re-marked after every step so the next step moves the minos that are still
                // unsupported.
                mGravity.MarkFreeFallingMinos(mMatrix);
                mMatrix.NotifyObservers((int)UpdateNotification.Id.mattixGravity);
            }

            return nextState;
        }

        protected virtual State OnGravityApplied(State nextState)
        {
            return nextState;
        }

        /// <summary>
        /// After gravity settles, rows that can now be cleared send the engine back to Eliminate,
        /// which allows chains; otherwise the piece cycle completes.
        /// </summary>
        protected virtual State OnGravitationOver()
        {
            State nextState = State.stateCompletion;

            if (mGravity.IsLineClearPossibleAfterGravitation())
            {
                nextState = State.stateEliminate;
            }

            return nextState;
        }

        protected virtual bool IsLineClearPossibleAfterGravitation()
        {
            return mGravity.IsLineClearPossibleAfterGravitation();
        }

        /// <summary>
        /// Closes a piece cycle: hold is enabled again, soft drop stops and the no-clear flag is
        /// cleared for the next piece. The score's completion test runs before OnCompletionDone is
        /// called.
        /// </summary>
        protected virtual State Completion(int totalTimeMs, int deltaTimeMs)
        {
            if (mPrevGameState != State.stateCompletion)
            {
                SendMessage(ObnerixCoreMessage.Id.eIdEnterCompletion, mPrevGameState);
                mPrevGameState = State.stateCompletion;
            }

            mHold.EnableHold();
            mIsSoftDropping = false;
            mHasEnteredEliminated = false;

            State nextState = State.stateGenerate;
            if (mScoreSystem.IsGameCompleted())
            {
                nextState = State.stateGameOver;
            }

            mScoreSystem.OnCompletionDone();

            return nextState;            
        }

        /// <summary>
        /// Notifies once and moves on to stateReady.
        /// </summary>
        protected virtual State Introduction(int totalTimeMs, int deltaTimeMs)
        {
            mMatrix.NotifyObservers((int)UpdateNotification.Id.gameStateIntroduction);
            mHold.NotifyObservers((int)TetriminoPanelUpdate.Id.tetrimino); // notify that Hold is ready as well to preserve the state
            return State.stateReady;
        }

        /// <summary>
        /// Returns itself every tick and re-notifies the matrix and hold observers each time;
        /// leaving Ready takes an outside SetState, such as the one in Resume.
        /// </summary>
        protected virtual State Ready(int totalTimeMs, int deltaTimeMs)
        {
            if (mPrevGameState != State.stateReady)
            {
                SendMessage(ObnerixCoreMessage.Id.eIdEnterReady, mPrevGameState);
                mPrevGameState = State.stateReady;
            }

            mMatrix.NotifyObservers((int)UpdateNotification.Id.gameStateReady);
            mHold.NotifyObservers((int)TetriminoPanelUpdate.Id.tetrimino); // notify that Hold is ready as well to preserve the state
            
            return State.stateReady;
        }

        protected virtual State Waiting(int totalTimeMs, int deltaTimeMs)
        {
            if (mPrevGameState != State.stateWaiting)
            {
                SendMessage(ObnerixCoreMessage.Id.eIdEnterWaiting, mPrevGameState);
                mPrevGameState = State.stateWaiting;
            }

            return State.stateWaiting;
        }

        /// <summary>
        /// Returns stateInvalid, which Process has no case for, so the end-of-game scoring, status
        /// change and messages run on one tick only.
        /// </summary>
        protected virtual State GameOver(int totalTimeMs, int deltaTimeMs)
        {
            if (mPrevGameState != State.stateGameOver)
            {
                SendMessage(ObnerixCoreMessage.Id.eIdEnterGameOver, mPrevGameState);
                mPrevGameState = State.stateGameOver;
            }

            mScoreSystem.OnEndOfGame(mObnerixTimer.GetTimeMs());
            SetGameOverGameStatus();

            int gameStatus = GetGameStatus();
            SendMessage(ObnerixCoreMessage.Id.eIdGameOver, gameStatus);
            OnGameOver();

            return State.stateInvalid;
        }

        protected virtual void SetGameOverGameStatus()
        {
            //after game over we are in review mode
            SetGameStatus((int)GameStatus.Id.review);
        }

        /// <summary>
        /// Rows 19 down to 0 are scanned; each row that is not empty is announced as cleared, and
        /// one combined clear and flash is sent if any were found. Then minos of
        /// MinoType.Type.first are removed from the matrix.
        /// </summary>
        protected virtual void OnGameOver()
        {
            LineClearInfo lineClearInfo = new LineClearInfo();
            for (int line = 19; line >=0; line--)
            {
                if (!MatrixAnalyser.AnalyseRow(mMatrix, line, MatrixAnalyser.RowPattern.rowPatternEmpty))
                {
                    lineClearInfo.AddLineCleared(line);
                    SendMessage(ObnerixCoreMessage.Id.eIdClearLine, line);
                }
            }
            if(lineClearInfo.GetNumberOfLineCleared() > 0)
            {
                SendMessage(ObnerixCoreMessage.Id.eIdLineCleared, lineClearInfo);

                SendMessage(ObnerixCoreMessage.Id.eIdLineClearFlash, lineClearInfo);
            }

            mMatrix.ClearAllMinosOfType(MinoType.Type.first);                                    
        }

        /// <summary>
        /// Example: a level time of 1000 with mFallingSpeedRate 85 gives 850; while soft dropping
        /// with a divisor of 20 this becomes 42. Both stages are clamped to at least 1, so callers
        /// can divide by the result.
        /// </summary>
        public virtual int GetCurrentFallingTimePerRow()
        {
            int levelToUse = mScoreSystem.GetLevel();
            if (mConstantFallingSpeedLevel != -1) 
                levelToUse = mConstantFallingSpeedLevel;

            int fallingTimePerRow = Rules.GetFallingTimePerRow(levelToUse);

            // apply rulebook bodily fitting adjustments
            // ex. 1: -15% falling speed -> 0.85 * fallingTimePerRow
            // ex. 2: +10% falling speed -> 1.10 * fallingTimepPerRow
            float adjustment = (float)mFallingSpeedRate / 100f;
            float result = fallingTimePerRow * adjustment;
            fallingTimePerRow = (int)result;

            if (fallingTimePerRow <= 0)
            {
                fallingTimePerRow = 1;
            }

            int realTimePerRowToUse = fallingTimePerRow / ((mIsSoftDropping) ? Rules.GetSoftDropDivisor() : 1);

            if (realTimePerRowToUse <= 0)
            {
                realTimePerRowToUse = 1;
            }

            return realTimePerRowToUse;
        }

        /// <summary>
        /// Fixed period in ms between gravity steps; subclasses can change it.
        /// </summary>
        public virtual int GetCurrentGravityTimePerRow() { return 100; }
        /// <summary>
        /// Reports the real falling progress only while the AI plays; otherwise 0.
        /// </summary>
        public int GetCurrentFallingTimer() { return mIsAIPlaying ? mFallingTimer : 0; }
        public int GetCurrentGravityTimer() { return mGravitationTimer; }

        public int GetConstantFallingSpeedLevel() { return mConstantFallingSpeedLevel; }
        public int GetConstantTimeToSelectPositionLevel() { return mConstantTimeToSelectPositionLevel; }

        public ObnerixTimer GetTimer() { return mObnerixTimer; }
        public TetriminoBag GetConstTetriminoBag() { return mTetriminoBag; }
        public ObnerixRandom GetConstObnerixRandom() { return mObnerixRandom; }

        public AIBaseMoveSelector GetAIMoveSelector() { return mAIMoveSelector; }
        public AISearchMoveSelector GetAISearchMoveSelector() { return mAISearchMoveSelector; }

        public virtual LineClearInfo GetLastLineClearInfo() { return mLastLineClearInfo; }

        public virtual void SetConstantTimeToSelectPositionLevel(int level) { mConstantTimeToSelectPositionLevel = level; }
        public virtual void SetConstantFallingSpeedLevel(int level) { mConstantFallingSpeedLevel = level; }

        /// <summary>
        /// Per-piece reset run on every successful spawn. It must follow the spawn and the first
        /// move south, because mDeepestRowReached reads the placed piece's southmost coordinate.
        /// The lock-move allowance is refilled from Rules.
        /// </summary>
        protected void InitializeStateVariables()
        {
            mFallingTimer = 0;
            mDropTime = 0;
            IsQuickDrop = false;
            mMSSinceLastMove = 0;
            mLockMoveRemaining = Rules.GetLockMoveCount();
            mHasEnterLockState = false;
            mDeepestRowReached = mTetriminoManager.GetExtremeCoord(Orientation.Type.south);
            mFallingState.InitializeStateVariables();
        }

        protected virtual State Generate(sTetriminoInfo tetriminoInfo)
        {
            // Action
            mTetriminoManager.SetTetriminoInfo(tetriminoInfo);

            // State result
            State nextGameStateToSet = State.stateGameOver;

            // The spawn test uses the default orientation. On success the piece is created and
            // moved one row south at once; that move's result is not checked.
            if (mTetriminoManager.CanSpawn(Orientation.Type.first))
            {
                mTetriminoManager.Initialize(MinoFactory.Create(tetriminoInfo, Orientation.Type.first));
                mTetriminoManager.Translate(Orientation.Type.south, 1);

                InitializeStateVariables();
                nextGameStateToSet = State.stateFalling;

                mMatrix.NotifyObservers((int)UpdateNotification.Id.tetriminoSpawn);
            }
            else
            {
                // With no room to spawn, no current piece is kept and the OnBlockOut result is
                // used, game over in the base.
                mTetriminoManager.SetTetriminoType(TetriminoId.Type.typeInvalid);
                nextGameStateToSet = OnBlockOut();

                mMatrix.NotifyObservers((int)UpdateNotification.Id.tetriminoSpawnFail);
            }

            return nextGameStateToSet;
        }

        protected virtual State OnBlockOut()
        {
            return State.stateGameOver;
        }

        /// <summary>
        /// Sets run only if the game has not ended, so a resume after game over does not restart
        /// play.
        /// </summary>
        protected virtual void OnStartOrResume()
        {
            if (!IsGameOver())
            {
                //To be sure we're in the game we override here the start game
                SetGameStatus((int)GameStatus.Id.run);
            }
        }

        protected virtual void Initialize(int param)
        {
            // Seeds only before the bag has picked a piece and only for a non-zero value, so a
            // game that is resuming keeps its existing sequence.
            if (mTetriminoBag.GetTetriminoPickedCount() == 0)
            {
                if (param != 0)
                {
                    mObnerixRandom.Seed((uint)param);
                }
            }

            // The queue must be filled before Resume, because the first Generate dequeues from it.
            mQueue.Fill();
            mObnerixTimer.Start();
            Resume();
        }

        // Called at launch (in Initialize()).
        private void Resume()
        {
            State nextState = State.stateGenerate;
            
            if (mNextStateAfterUnSerialize != State.stateInvalid)
            {
                nextState = mNextStateAfterUnSerialize;
                mNextStateAfterUnSerialize = State.stateInvalid;

                mQueue.NotifyObservers(0);

                if (nextState == State.stateFalling)
                {
                    GetState(nextState).ResumeGameState();
                }

            }
            Debug.Log("Resume:" + nextState);
            SetState(nextState);

            mMatrix.NotifyObservers((int)UpdateNotification.Id.obnerixResume);
        }

        public virtual void InitializeFromXML()
        {
        }

        /// <summary>
        /// States without a case here, such as waiting, pause or skill states, give an empty
        /// string.
        /// </summary>
        protected virtual string StateIdToString(State stateId)
        {
            string stringToReturn = string.Empty;

            switch (stateId)
            {
                case State.stateGenerate:
                {
                    stringToReturn = "stateGenerate";
                }
                    break;
                case State.stateFalling:
                {
                    stringToReturn = "stateFalling";
                }
                break;
                case State.stateLock:
                {
                    stringToReturn = "stateLock";
                }
                break;
                case State.stateIterate:
                {
                    stringToReturn = "stateIterate";
                }
                break;
                case State.stateEliminate:
                {
                    stringToReturn = "stateEliminate";
                }
                break;
                case State.stateGravitation:
                {
                    stringToReturn = "stateGravitation";
                }
                break;
                case State.stateCompletion:
                {
                    stringToReturn = "stateCompletion";
                }
                break;
                case State.stateIntroduction:
                    {
                        stringToReturn = "stateIntroduction";
                    }
                    break;
                case State.stateReady:
                {
                    stringToReturn = "stateReady";
                }
                break;
                case State.stateGameOver:
                {
                    stringToReturn = "stateGameOver";
                }
                break;
                case State.stateInvalid:
                {
                    stringToReturn = "stateInvalid";
                }
                break;
                default:
                {
                    // Do nothing
                }
                break;
            }

            return stringToReturn;
        }

        /// <summary>
        /// Lets the action run its logic against this engine.
        /// </summary>
        public override void OnAction(IEngineAction action)
        {
            action.OnAction(this);
        }

        public override int GetGameStatus()
        {
            return (int)mGameStatus;
        }

        /// <summary>
        /// Only the status changes; the current state is kept, and CanHandleTetriminoAction then
        /// rejects piece input.
        /// </summary>
        protected virtual void OnPause()
        {
            SetGameStatus((int)GameStatus.Id.pause);
        }

        protected virtual void SetGameStatus(int gameStatus)
        {
            mGameStatus = (GameStatus.Id)gameStatus;
        }

        public bool IsAIPlaying() { return mIsAIPlaying; }

        protected void SetFallingTimer(int fallingTimer) { mFallingTimer = fallingTimer; }
        protected void SetGravitationTimer(int gravitationTimer) { mGravitationTimer = gravitationTimer; }

        public int FallingTimer { get { return mFallingTimer; } set { mFallingTimer = value; } }
        public void SetGravityImpl(IGravityImpl impl) { mGravity.SetImpl(impl); }

        public void SetCycleOverride(int value) { mCycleOverride = value; }
        public int GetCycleOverride() { return mCycleOverride; }
        public void ResetCycleOverride() { mCycleOverride = -1; }

        public bool IsColumnBlocked(int column) { return mBlockedColumns[column]; }
        public bool IsRowBlocked(int row) { return mBlockedRows[row]; }
        public void ResetBlocked()
        {
            for (int i = 0; i < 10; ++i)
            {
                mBlockedColumns[i] = false;
                mBlockedRows[i] = false;
            }
        }
        /// <summary>
        /// Every column except the up to three given indices is blocked. Example: BlockColumns(3,
        /// 4, -1) leaves columns 3 and 4 open and blocks the other eight; an index outside 0 to 9
        /// simply excludes nothing.
        /// </summary>
        public void BlockColumns(int excludeA, int excludeB, int excludeC)
        {
            for (int i = 0; i < 10; ++i)
            {
                if (i == excludeA || i == excludeB || i == excludeC)
                {
                    mBlockedColumns[i] = false;
                }
                else
                {
                    mBlockedColumns[i] = true;
                }
            }
        }
        /// <summary>
        /// Same rule as BlockColumns, applied to the ten row flags.
        /// </summary>
        public void BlockRows(int excludeA, int excludeB, int excludeC)
        {
            for (int i = 0; i < 10; ++i)
            {
                if (i == excludeA || i == excludeB || i == excludeC)
                {
                    mBlockedRows[i] = false;
                }
                else
                {
                    mBlockedRows[i] = true;
                }
            }
        }

        public int DeepestRowReached { get { return mDeepestRowReached; } set { mDeepestRowReached = value; } }

        public bool HasEnterLockState { get { return mHasEnterLockState; } set { mHasEnterLockState = value; } }

        public int LockMoveRemaining { get { return mLockMoveRemaining; } set { mLockMoveRemaining = value; } }

        public int MSSinceLastMove { get { return mMSSinceLastMove; } set { mMSSinceLastMove = value; } }

        public bool IsSoftDropping { get { return mIsSoftDropping; } set { mIsSoftDropping = value; } }

        public Matrix Matrix { get { return mMatrix; } set { mMatrix = value; } }

        public TetriminoManager TetriminoManager { get { return mTetriminoManager; } set { mTetriminoManager = value; } }

        public Gravity Gravity { get { return mGravity; } set { mGravity = value; } }

        public TetriminoBag TetriminoBag { get { return mTetriminoBag; } set { mTetriminoBag = value; } }

        public ObnerixRandom ObnerixRandom { get { return mObnerixRandom; } set { mObnerixRandom = value; } }

        public TetriminoQueue Queue { get { return mQueue; } set { mQueue = value; } }

        public TetriminoHold Hold { get { return mHold; } set { mHold = value; } }

        public ObnerixTimer ObnerixTimer { get { return mObnerixTimer; } set { mObnerixTimer = value; } }

        public ObnerixScore ScoreSystem { get { return mScoreSystem; } set { mScoreSystem = value; } }

        public IGameState FallingState { get { return mFallingState; } set { mFallingState = value; } }

        public AIBaseMoveSelector AIMoveSelector { get { return mAIMoveSelector; } set { mAIMoveSelector = value; } }

        public AISearchMoveSelector AISearchMoveSelector { get { return mAISearchMoveSelector; } set { mAISearchMoveSelector = value; } }

        public bool IsQuickDrop { get { return mQuickDrop; } set { mQuickDrop = value; } }
        public int DropTime { get { return mDropTime; } set { mDropTime = value; } }
        /// <summary>
        /// Drop time accumulates only while the last hard drop was not quick; a quick drop freezes
        /// it until the next spawn resets it.
        /// </summary>
        public void AddDropTime(int deltatime) { if (!mQuickDrop) { mDropTime += deltatime; } }
        public float QuickDropCounter { get { return mQuickDropCounter; } set { mQuickDropCounter = value; } }
        /// <summary>
        /// Each quick hard drop adds 0.1, capped at 1, so ten consecutive quick drops fill the
        /// counter.
        /// </summary>
        public void AddQuickDropCounter() { mQuickDropCounter = Mathf.Clamp(mQuickDropCounter + 0.1f, 0, 1); IsQuickDrop = true; }
        /// <summary>
        /// Decays by Unity's frame Time.deltaTime in seconds, not the engine's ms delta. Example:
        /// 0.5 with a 0.016 s frame becomes 0.4968, never below 0.
        /// </summary>
        public void ClearQuickDropCounter() { mQuickDropCounter = Mathf.Clamp(mQuickDropCounter - (Time.deltaTime * 0.2f), 0, 1); IsQuickDrop = false; }
        public void setFallingSpeedRate(int rate) { mFallingSpeedRate = rate; }
        public int getFallingSpeedRate() { return mFallingSpeedRate; }
    }
}
