/*
 * Tracks a one-finger drag and sorts it into one of four exclusive states: recycling back,
 * recycling forward, holding, or flicking down. OnPointerDown records the start position and time
 * and zeroes the accumulated distances. OnPointerMove adds each step's delta and switches state
 * once the accumulated X or Y distance reaches a step of 50, scaled by the device resolution
 * factor. OnPointerUp and OnPointerCancel clear all four states. Two core messages can suppress
 * this tracking, and ResetTouchState lifts the suppression; every pointer handler returns false.
 */
using DRASANEX.ObnerixCore;

using System.Linq;

using UnityEngine;

namespace DRASANEX.ObnerixApp
{
    public class OneTouchController : TouchControllerBase, DRASANEX.Messaging.IHandler
    {
        const int INVALID_COORD = -1;
        /// <summary>
        /// Compared against differences of Time.time, which are in seconds.
        /// </summary>
        const float TIME_FOR_FLICK_NANOSECONDS = 0.25f;
        const int PRIORITIZED_ZONE_PADDING = 10;
        const int kTetriminoRotationPixelThreshold = 10;

        private int mLastPenInputX;
        private int mDragAccumulatedDistanceX;
        private int mLastPenInputY;
        private int mDragAccumulatedDistanceY;

        private bool mIsHoldingTetrimino;
        private bool mIsRecyclingMovesBack;
        private bool mIsRecyclingMovesForward;
        private bool mIsFlickingDown;
        private bool mIsDraggingOnScreen;
        /// <summary>
        /// While true, down, move and up leave all tracking state untouched. It is cleared only by
        /// the tutorial message carrying false or by ResetTouchState.
        /// </summary>
        private bool mIsSuppressControls;
        private float mFlickStartTime = 0;

        public OneTouchController(ObnerixBase main) : base (main)
        {
            mLastPenInputY = INVALID_COORD;

            mIsHoldingTetrimino = false;
            mIsRecyclingMovesBack = false;
            mIsRecyclingMovesForward = false;
            mIsFlickingDown = false;

            mFlickStartTime = 0;
            mDragAccumulatedDistanceY = 0;
            mLastPenInputX = INVALID_COORD;
            mDragAccumulatedDistanceX = 0;

            mIsDraggingOnScreen = false;
            mIsSuppressControls = false;

            IsActive = true; // default active

            // Destruct undoes these two registrations.
            ObnerixCoreMessaging.GetServer().AddHandler(this, (int)ObnerixCoreMessage.Id.PointerTouchControlsSuppressMsg, false);
            ObnerixCoreMessaging.GetServer().AddHandler(this, (int)ObnerixCoreMessage.Id.TutorialGameTouchControllerChange, false);
        }

       public override void Destruct()
       {
            ObnerixCoreMessaging.GetServer().RemoveHandler(this, (int)ObnerixCoreMessage.Id.PointerTouchControlsSuppressMsg);
            ObnerixCoreMessaging.GetServer().RemoveHandler(this, (int)ObnerixCoreMessage.Id.TutorialGameTouchControllerChange);
        }

       public override void Load()
       {
       }

        public override void Unload()
        {
        }

        public override bool OnPointerDown(int x, int y)
        {
            if (!IsActive)
            {
                return false;
            }

            if (!mIsSuppressControls)
            {
                mFlickStartTime = Time.time;
                // Taking the position here makes the first move measure from the touch-down point,
                // not from where the previous gesture ended.
                mLastPenInputX = x;
                mDragAccumulatedDistanceX = 0;
                mLastPenInputY = y;
                mDragAccumulatedDistanceY = 0;
            }
            return false;
        }

        public override bool OnPointerMove(int x, int y)
        {
            if (!IsActive)
            {
                return false;
            }

            if (!mIsSuppressControls)
            {
                mIsDraggingOnScreen = true;
                int deltaX = 0;
                int deltaY = 0;

                // An INVALID_COORD last position, as after construction or ResetTouchState with no
                // touch-down, gives a zero delta on that axis for this move.
                if (mLastPenInputX != INVALID_COORD)
                {
                    deltaX = x - mLastPenInputX;
                }

                if (mLastPenInputY != INVALID_COORD)
                {
                    deltaY = y - mLastPenInputY;
                }

                mLastPenInputX = x;
                mLastPenInputY = y;

                mDragAccumulatedDistanceX += deltaX;
                mDragAccumulatedDistanceY += deltaY;

                // The steps do not depend on the accumulated value; at a width factor of 1.0 the X
                // step is 50 pixels.
                int stepDistanceForX = GetDragStepX(mDragAccumulatedDistanceX);
                int stepDistanceForY = GetDragStepY(mDragAccumulatedDistanceY);

                // Checks run in a fixed order: negative X, positive X, negative Y, positive Y.
                // Each check fires only when its own state is not already set. Example with a step
                // of 50: an accumulated X of -60 enters recycling back even if Y has also passed
                // 50. Accumulated distances are not reset on a change, so they keep growing for
                // the whole drag.
                if (!mIsRecyclingMovesBack && mDragAccumulatedDistanceX <= -stepDistanceForX)
                {
                    mIsRecyclingMovesBack = true;
                    mIsRecyclingMovesForward = false;
                    mIsHoldingTetrimino = false;
                    mIsFlickingDown = false;
                }
                else if (!mIsRecyclingMovesForward && mDragAccumulatedDistanceX >= stepDistanceForX)
                {
                    mIsRecyclingMovesBack = false;
                    mIsRecyclingMovesForward = true;
                    mIsHoldingTetrimino = false;
                    mIsFlickingDown = false;
                }
                else if (!mIsHoldingTetrimino && mDragAccumulatedDistanceY <= -stepDistanceForY)
                {
                    mIsRecyclingMovesBack = false;
                    mIsRecyclingMovesForward = false;
                    mIsHoldingTetrimino = true;
                    mIsFlickingDown = false;
                }
                else if (!mIsFlickingDown && mDragAccumulatedDistanceY >= stepDistanceForY)
                {
                    mIsRecyclingMovesBack = false;
                    mIsRecyclingMovesForward = false;
                    mIsHoldingTetrimino = false;
                    mIsFlickingDown = true;
				}	
			} // if (!mIsSuppressControls)

            return false;
        }

        public override bool OnPointerUp(int x, int y)
        {
            if (!IsActive)
            {
                return false;
            }

            if (!mIsSuppressControls)
            {
                float flickTime = Time.time - mFlickStartTime;
                bool isFlicking = (flickTime < TIME_FOR_FLICK_NANOSECONDS);
                // Only the state flags are cleared; the last position and accumulated distances
                // stay until the next OnPointerDown or ResetTouchState.
                mIsHoldingTetrimino = false;
                mIsRecyclingMovesBack = false;
                mIsRecyclingMovesForward = false;
                mIsFlickingDown = false;
                mIsDraggingOnScreen = false;
            }
            return false;
        }

        // cancel and up, same code called here.
        public override bool OnPointerCancel(int x, int y)
        {
            if (!IsActive)
            {
                return false;
            }
            // you can receive both pointer cancel and pointer up from the same run
            // so don't treat different
            OnPointerUp(x, y);
            // Returns false whatever OnPointerUp returned.
            return false;
        }

        public bool HandleMessage(int messageId, object pMessage)
        {
            bool isHandled = false;

            switch (messageId)
            {
                case (int)ObnerixCoreMessage.Id.PointerTouchControlsSuppressMsg:
                    // This message only sets the flag; lifting it needs the tutorial message with
                    // false or ResetTouchState.
                    mIsSuppressControls = true;
                    isHandled = true;
                    break;

                case (int)ObnerixCoreMessage.Id.TutorialGameTouchControllerChange:
                    if (pMessage != null)
                    {
                        // A payload that is not a MessageParam<bool> leaves suppression unchanged,
                        // and the message is reported as unhandled.
                        var param = pMessage as MessageParam<bool>;
                        if (param != null)
                        {
                            mIsSuppressControls = param.Param;
                            isHandled = true;
                        }
                    }
                    break;

                default:
                    break;
            }

            return isHandled;
        }

        private static int GetDragStepX(int accumulatedDistanceX)
        {
            // The cast truncates: a width factor of 1.33 gives (int)66.5 = 66 pixels.
            int stepMoveX = (int)(50 * RuntimeFeatureSet.Get().GetDeviceWidthResolutionFactor());
            return stepMoveX;
        }

        private static int GetDragStepY(int accumulatedDistanceY)
        {
            // Same 50-pixel base, scaled by the height factor instead.
            int stepMoveY = (int)(50 * RuntimeFeatureSet.Get().GetDeviceHeightResolutionFactor());
            return stepMoveY;
        }


        private void RecycleClick()
        {
            MessageParam<RecycleParameter.Id> param = new MessageParam<RecycleParameter.Id>(RecycleParameter.Id.flickNone);
            ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixCoreMessage.Id.InGamePlayerInputRecycle, param);   // only for fast recycle
        }

        /// <summary>
        /// Returns the controller to its freshly built state and lifts suppression. The next move
        /// then measures zero deltas until OnPointerDown takes a position again.
        /// </summary>
        public override void ResetTouchState()
        {
            mLastPenInputY = INVALID_COORD;
            mLastPenInputX = INVALID_COORD;
            mIsHoldingTetrimino = false;
            mIsRecyclingMovesBack = false;
            mIsRecyclingMovesForward = false;
            mIsFlickingDown = false;
            mDragAccumulatedDistanceY = 0;
            mDragAccumulatedDistanceX = 0;
            mIsDraggingOnScreen = false;
            mIsSuppressControls = false;
        }
    }
}
