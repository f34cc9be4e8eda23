/*
 * Turns touch gestures into the same core input messages the keyboard path sends. A horizontal
 * drag sends one move message for each GetMinoMoveDistanceX of accumulated distance. A negative-Y
 * drag starts a soft drop that continues until release, and a positive-Y drag arms a hold. On
 * release, a quick gesture turns a drop into a hard drop and an armed hold into a hold message. A
 * release with no counted drag is a tap: it rotates according to the left zone and the area right
 * of the field, then resizes the two zones. Load must run before taps are handled, because it
 * builds the zones that OnPointerUp and AdjustLeftRightZones use; Unload clears them again.
 */
using static DRASANEX.ObnerixCommon.ObnerixUtils;
using DRASANEX.ObnerixCore;
using DRASANEX.GameFoundation;
using System;
using System.Linq;
using UnityEngine;

namespace DRASANEX.ObnerixApp
{
    internal class TouchController : TouchControllerBase, DRASANEX.Messaging.IHandler
    {
        const int INVALID_COORD = -1;
        const float TIME_FOR_FLICK_MS = 0.5f;
        const int PRIORITIZED_ZONE_WIDTH = 170;
        const int kTetriminoMovePixelWeight = 8;
        const int kTetriminoRotationPixelThreshold = 10;

        const int ROTATE_CCW_KEY1 = 49; // HOT FIX ROTATE_CCW_KEY1
        const int ROTATE_CW_KEY1 = 51; // HOT FIX ROTATE_CW_KEY1

        private ObnerixBase mBase;
        private ZoneRect mLeftZone;
        private ZoneRect mRightZone;
        private Coord2i mLastPenInput;

        private bool mIsMovingLeft;
        private bool mIsMovingRight;
        private bool mIsDropping;
        private bool mIsHolding;

        /// <summary>
        /// Holds a Time.time value in seconds; OnPointerUp compares the elapsed time with
        /// TIME_FOR_FLICK_MS to decide whether a release was a flick.
        /// </summary>
        private float mFlickStartTimeMs;
        private int mDragAccumulatedDistanceX;
        private int mDragAccumulatedDistanceY;
        /// <summary>
        /// Set by any move past the first, after OnPointerMove has taken its starting position; a
        /// release while it is still false is treated as a tap.
        /// </summary>
        private bool mDragged;

        // Hot Fix for 2017/2/21
        private bool mDropContinues;

        /// <summary>
        /// Gates only the hold message sent on release, since dragging still arms the holding state
        /// when it is false. SetHoldEnable writes it, and the tutorial easy-touch message writes
        /// its inverse.
        /// </summary>
        private bool mHoldEnable;

        const int kMinoWidth = 30;
        const int HITTING_RIGHT_VIEW_UPPER_OFFSET = 46;

        public TouchController(ObnerixBase main) : base(main)
        {
            mBase = main;
            mLeftZone = null;
            mRightZone = null;
            // Both coordinates start invalid, so the first move only takes a starting position.
            mLastPenInput = new Coord2i(INVALID_COORD, INVALID_COORD);
            mIsMovingLeft = false;
            mIsMovingRight = false;
            mIsDropping = false;
            mIsHolding = false;
            mFlickStartTimeMs = 0;
            mDragAccumulatedDistanceX = 0;
            mDragAccumulatedDistanceY = 0;
            mDragged = false;
            IsActive = true; // default active

            // Hot Fix for 2017/2/21
            mDropContinues = false;

            mHoldEnable = true;

            // Destruct removes this registration.
            ObnerixCoreMessaging.GetServer().AddHandler(this, (int)ObnerixCoreMessage.Id.TutorialGameEasyTouchControllerChange, false);
        }

        public override void Destruct()
        {
            ObnerixCoreMessaging.GetServer().RemoveHandler(this, (int)ObnerixCoreMessage.Id.TutorialGameEasyTouchControllerChange);
        }

        public override void Load()
        {
            int deviceWidth = Screen.width;
            int deviceHeight = Screen.height;
            mLeftZone = new ZoneRect();
            mLeftZone.SetKey((KeyCode)ROTATE_CCW_KEY1);
            mLeftZone.SetTop(0);
            mLeftZone.SetLeft(0);
            // Both zones start as equal halves of the screen before AdjustLeftRightZones resizes
            // their widths.
            mLeftZone.SetWidth(deviceWidth / 2);
            mLeftZone.SetHeight(deviceHeight);

            mRightZone = new ZoneRect();
            mRightZone.SetKey((KeyCode)ROTATE_CW_KEY1);
            mRightZone.SetLeft(deviceWidth / 2);
            mRightZone.SetTop(0);
            mRightZone.SetWidth(deviceWidth / 2);
            mRightZone.SetHeight(deviceHeight);

            // Starts with the right zone prioritized: it gets the scaled PRIORITIZED_ZONE_WIDTH
            // and the left zone gets the rest.
            AdjustLeftRightZones(mRightZone, mLeftZone);
        }

        public override void Unload()
        {
            // After this, a tap in screen-cycle mode needs Load again before OnPointerUp can test
            // the left zone.
            mLeftZone = null;
            mRightZone = null;
        }

        public override bool OnPointerDown(int x, int y)
        {
            if (!IsActive)
            {
                return false;
            }

            // Time.time is in seconds.
            mFlickStartTimeMs = Time.time;

            mLastPenInput.mX = x;
            mLastPenInput.mY = y;
            mDragAccumulatedDistanceX = 0;
            mDragAccumulatedDistanceY = 0;   
            
            // Only the horizontal flags are cleared; a drop or hold from an earlier gesture stays
            // set until OnPointerUp or ResetTouchState clears it.
            if (mIsMovingLeft)
            {
                mIsMovingLeft = false;
            }

            if (mIsMovingRight)
            {
                mIsMovingRight = false;
            }
            
            // Returns true, unlike the base class and OneTouchController.
            return true;
        }

        public override bool OnPointerMove(int x, int y)
        {
            if (!IsActive)
            {
                return false;
            }

            // After construction or ResetTouchState, the first move only records where the pointer
            // is; it does not count as a drag and returns false.
            if (mLastPenInput.mX == INVALID_COORD && mLastPenInput.mY == INVALID_COORD)
            {
                mLastPenInput.mX = x;
                mLastPenInput.mY = y;
                return false;
            }

            // Any counted move marks the gesture as a drag; only the small-movement branch at the
            // end can clear the mark again.
            mDragged = true;
            int deltaX = 0;
            int deltaY = 0;
            deltaX = GetDragDistanceX(mLastPenInput, new Coord2i(x, y));
            deltaY = GetDragDistanceY(mLastPenInput, new Coord2i(x, y));

            mLastPenInput.mX = x;
            mLastPenInput.mY = y;
            // Radius for a step small enough to keep a tap alive: 10 pixels at a width factor of
            // 1.0.
            int kTetriminoRotationPixelThresholdMin = (int)(kTetriminoRotationPixelThreshold * 
                RuntimeFeatureSet.Get().GetDeviceWidthResolutionFactor());
            // A step that is at least as horizontal as vertical and goes against the current
            // direction zeroes both accumulations, so the reversed drag starts from nothing.
            // Example: moving left with an accumulated X of -20, a step of +5 leaves +5 rather
            // than -15.
            if (mIsMovingLeft && deltaX > 0 && Math.Abs(deltaY) <= Math.Abs(deltaX))
            {
                // move to right
                mIsMovingLeft = false;
                mIsMovingRight = true;
                mDragAccumulatedDistanceX = 0;
                mDragAccumulatedDistanceY = 0;
            }
            else if (mIsMovingRight && deltaX < 0 && Math.Abs(deltaY) <= Math.Abs(deltaX))
            {
                // move to left

                mIsMovingLeft = true;
                mIsMovingRight = false;
                mDragAccumulatedDistanceX = 0;
                mDragAccumulatedDistanceY = 0;
            }

            mDragAccumulatedDistanceX += deltaX;
            mDragAccumulatedDistanceY += deltaY;

            // The Y step is 30 pixels scaled by the height factor, whatever the accumulated value.
            int stepDistanceY = GetDragStepY(mDragAccumulatedDistanceY);

            // A move needs both enough accumulated X and a step that is at least as horizontal as
            // vertical, so a steep step does not move sideways.
            if (mDragAccumulatedDistanceX >= GetMinoMoveDistanceX() && Math.Abs(deltaY) <= Math.Abs(deltaX))
            {
                // Sideways movement ends any soft drop in progress with parameter 1, the same stop
                // signal OnPointerUp sends.
                if (mIsDropping)
                {
                    mIsDropping = false;
                    ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixCoreMessage.Id.eIdInputSoftDrop, new MessageParam<int>(1));
                }

                if (mIsHolding)
                {
                    mIsHolding = false;
                }

                mIsMovingLeft = false;
                mIsMovingRight = true;
                mDragAccumulatedDistanceY = 0;
                // Sends one move per whole step and keeps the remainder. Example at a width factor
                // of 1.0, with a step of 38: an accumulated 85 sends two right moves and leaves 9.
                while (mDragAccumulatedDistanceX >= GetMinoMoveDistanceX())
                {
                    mDragAccumulatedDistanceX -= GetMinoMoveDistanceX();
                    ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixCoreMessage.Id.eIdFirst, new MessageParam<int>(1));
                }
            }
            else if (mDragAccumulatedDistanceX <= -GetMinoMoveDistanceX() && Math.Abs(deltaY) <= Math.Abs(deltaX))
            {
                if (mIsDropping)
                {
                    mIsDropping = false;
                    ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixCoreMessage.Id.eIdInputSoftDrop, new MessageParam<int>(1));
                }

                if (mIsHolding)
                {
                    mIsHolding = false;
                }

                mIsMovingLeft = true;
                mIsMovingRight = false;
                mDragAccumulatedDistanceY = 0;
                while (mDragAccumulatedDistanceX <= -GetMinoMoveDistanceX())
                {
                    mDragAccumulatedDistanceX += GetMinoMoveDistanceX();
                    // Same left-move id and parameter that ObnerixKeyController sends for
                    // LeftArrow.
                    ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixCoreMessage.Id.eIdFirst, new MessageParam<int>(3));
                }
            }
            else if (!mIsHolding && mDragAccumulatedDistanceY >= stepDistanceY)
            {
                // A fast step of 8 pixels or more restarts the flick timer, so the release is
                // timed from this step rather than from touch-down.
                if (Math.Abs(deltaY) >= kTetriminoMovePixelWeight)
                {
                    mFlickStartTimeMs = Time.time;
                    Debug.Log("TouchController::OnPointerMove Up:" + deltaY + " / " + mFlickStartTimeMs);
                } 

                // Hot Fix for demo 2017/2/21
                mIsMovingLeft = false;
                mIsMovingRight = false;
                // The !mIsHolding guard makes this branch fire once per armed hold.
                mIsHolding = true;
                
                if (mIsDropping)
                {
                    mIsDropping = false;
                    ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixCoreMessage.Id.eIdInputSoftDrop, new MessageParam<int>(1));
                }
            }
            else if (mDropContinues ||
                    (!mIsDropping && mDragAccumulatedDistanceY <= -stepDistanceY))
            {
                // Once a drop has started, mDropContinues keeps this branch taken on every later
                // move that fails the earlier tests, until OnPointerUp clears it. A fast negative
                // step restarts the flick timer. Any other step sets the timer to 0, so the
                // release counts as a flick only if Time.time itself is under 0.5 seconds.
                if (Math.Abs(deltaY) >= kTetriminoMovePixelWeight && deltaY < 0)
                {
                    mFlickStartTimeMs = Time.time;
                    Debug.Log("TouchController::OnPointerMove Down:" + deltaY + " / " + mFlickStartTimeMs);
                }
                else
                {
                    mFlickStartTimeMs = 0;
                    Debug.Log("Not TouchController::OnPointerMove Down:" + deltaY + " / " + mFlickStartTimeMs);
                }

                mIsMovingLeft = false;
                mIsMovingRight = false;
                mIsHolding = false;                
                mIsDropping = true;

                // Hot Fix for demo 2017/2/21
                mDropContinues = true;
                // Parameter 0 is sent again on every move that reaches this branch; OnPointerUp
                // and sideways moves stop the drop with parameter 1.
                ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixCoreMessage.Id.eIdInputSoftDrop, new MessageParam<int>(0));

            }
            else if (deltaX * deltaX + deltaY * deltaY <= kTetriminoRotationPixelThresholdMin * kTetriminoRotationPixelThresholdMin)
            {
                // Reached only when no earlier branch fired; a step within the radius clears the
                // drag mark, so the release can still be a tap. Example at factor 1.0: a step of
                // (6, 8) has a squared length of 100, equal to the limit of 100, so it qualifies.
                mDragged = false; // Handled, but only Y.
            }

            return true;
        }

        protected bool IsPointerHittingRightUpperView(int x, int y)
        {
            // Converts the screen point into the base-screen space that the field rectangle from
            // GetFieldSize uses.
            Vector3 point = UICamera.currentCamera.ScreenToWorldPoint(new Vector3(x, y));
            Vector3 scaledPosition = CommonUtility.ConvertWorldToBaseScreenPos(point);   // based on origin at left-bottom
            Rect fieldRect = mBase.GetFieldSize();

            // True for points right of the field and strictly inside its vertical span whose
            // height above the field bottom is under half the field height plus
            // HITTING_RIGHT_VIEW_UPPER_OFFSET. Example: with yMin 100 and yMax 900 the limit is
            // 446. So y = 500 (400 above the bottom) returns true, and y = 600 (500 above) returns
            // false.
            return (scaledPosition.x > fieldRect.xMax && fieldRect.yMin < scaledPosition.y && scaledPosition.y < fieldRect.yMax &&
                    (fieldRect.yMax - fieldRect.yMin) / 2 + HITTING_RIGHT_VIEW_UPPER_OFFSET > (scaledPosition.y - fieldRect.yMin));
        }

        protected bool IsPointerHittingRightLowerView(int x, int y)
        {
            Vector3 point = UICamera.currentCamera.ScreenToWorldPoint(new Vector3(x, y ));    // based on pivot center
            Vector3 scaledPosition = CommonUtility.ConvertWorldToBaseScreenPos(point);   // based on origin at left-bottom
            Rect fieldRect = mBase.GetFieldSize();

            // Same band right of the field, but at or above that limit, so any point in the band
            // makes exactly one of the two methods true.
            return (scaledPosition.x > fieldRect.xMax && fieldRect.yMin < scaledPosition.y && scaledPosition.y < fieldRect.yMax &&
                     (fieldRect.yMax - fieldRect.yMin) / 2 + HITTING_RIGHT_VIEW_UPPER_OFFSET <= (scaledPosition.y - fieldRect.yMin));
        }


        public override bool OnPointerUp(int x, int y)
        {
            if (!IsActive)
            {
                return false;
            }

            // for the fast darop
            if (mIsMovingLeft || mIsMovingRight || mIsDropping || mIsHolding)
            {
                // Elapsed seconds since touch-down or since the last fast vertical step; anything
                // under TIME_FOR_FLICK_MS counts as a flick. A release after a sideways move also
                // comes through here, which skips the tap test without sending anything.
                float flickTime = Time.time - mFlickStartTimeMs;
                bool isFlicking = (flickTime < TIME_FOR_FLICK_MS);

                if (mIsDropping)
                {
                    // stop
                    mIsDropping = false;
                    mIsHolding = false; // I don't know the reason here, but it makes Fling down brings holding, too.
                    // A soft drop is stopped on every such release; a quick release also sends a
                    // hard drop.
                    ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixCoreMessage.Id.eIdInputSoftDrop, new MessageParam<int>(1));
                    if (isFlicking)
                    {
                        ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixCoreMessage.Id.eIdInputHardDrop, new MessageParam<int>(0));
                    }
                }
                else if (mIsHolding)
                {
                    // stop
                    mIsDropping = false;
                    mIsHolding = false;
                    // A hold needs both a quick release and mHoldEnable; otherwise the armed hold
                    // is simply cleared.
                    if (isFlicking && mHoldEnable)
                    {
                        ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixCoreMessage.Id.eIdInputHold, new MessageParam<int>(0));
                    }
                }
            }
            // for the tap
            else if (!mDragged)
            {
                // rotate mechanism determined by system data and tap zone
                bool screenCycle = SystemData.Option.screenCycle;
                // Tap rotation starts from no direction chosen.
                bool singleTapHittingRightClockwise = false;
                bool singleTapHittingRightCounterclockwise = false;

                // In screen-cycle mode every tap rotates. A tap in the left zone is
                // counterclockwise; elsewhere, a tap is counterclockwise only if it lands in the
                // half of the right band chosen by cycleDirection. All other taps are clockwise.
                if (screenCycle)
                {
                    if (mLeftZone.IsInside(x, y))
                    {
                        singleTapHittingRightCounterclockwise = true;
                    }
                    else
                    {
                        // if cycle direction is true, right is counterclockwise, false clockwise
                        if (SystemData.Option.cycleDirection)
                        {
                            singleTapHittingRightCounterclockwise = IsPointerHittingRightLowerView(x, y);
                        }
                        else
                        {
                            singleTapHittingRightCounterclockwise = IsPointerHittingRightUpperView(x, y);
                        }
                    }

                    singleTapHittingRightClockwise = !singleTapHittingRightCounterclockwise;

                }
                else
                {
                    // Without screen cycling, only taps inside the band right of the field rotate,
                    // with cycleDirection choosing which half turns clockwise; taps anywhere else
                    // do nothing.
                    if (SystemData.Option.cycleDirection)
                    {
                        singleTapHittingRightClockwise = IsPointerHittingRightUpperView(x, y);
                        singleTapHittingRightCounterclockwise = IsPointerHittingRightLowerView(x, y);
                    }
                    else
                    {
                        singleTapHittingRightClockwise = IsPointerHittingRightLowerView(x, y);
                        singleTapHittingRightCounterclockwise = IsPointerHittingRightUpperView(x, y);
                    }
                }

                // Counterclockwise sends rotation 1 and ZoneChangeMessage false, and gives the
                // left zone the scaled PRIORITIZED_ZONE_WIDTH. Clockwise sends rotation 0 and
                // ZoneChangeMessage true, and gives that width to the right zone.
                if (singleTapHittingRightCounterclockwise)
                {
                    ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixCoreMessage.Id.eIdInputRotation, new MessageParam<int>(1));
                    ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixCoreMessage.Id.ZoneChangeMessage, new MessageParam<bool>(false));
                    AdjustLeftRightZones(mLeftZone, mRightZone);
                }
                else if (singleTapHittingRightClockwise)
                {
                    ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixCoreMessage.Id.eIdInputRotation, new MessageParam<int>(0));
                    ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixCoreMessage.Id.ZoneChangeMessage, new MessageParam<bool>(true));
                    AdjustLeftRightZones(mRightZone, mLeftZone);
                }
            }

            // Hot Fix for demo 2017/2/21
            mDropContinues = false;
            // These per-gesture marks are reset on every release, tap or not.
            mDragged = false;
            return true;
        }
        /// <summary>
        /// Cancel runs the full release logic, so it can still stop a drop, hard drop, hold or
        /// rotate.
        /// </summary>
        public override bool OnPointerCancel(int x, int y)
        {
            if (!IsActive)
            {
                return false;
            }
            Debug.Log("TouchController::OnPointerCancel");
            // you can receive both pointer cancel and pointer up from the same run
            // so don't treat different
            return OnPointerUp(x, y);
        }

        public bool HandleMessage(int messageId, object pMessage)
        {
            bool isHandled = false;

            switch (messageId)
            {
                case (int)ObnerixCoreMessage.Id.TutorialGameEasyTouchControllerChange:
                    if (pMessage != null)
                    {
                        var param = pMessage as MessageParam<bool>;

                        // A true payload disables holds; a null payload leaves mHoldEnable
                        // unchanged but still counts as handled.
                        mHoldEnable = !param.Param;
                    }
                    isHandled = true;

                    break;

                default:
                    break;
            }

            return isHandled;
        }

        private static int GetDragDistanceX(Coord2i pt1, Coord2i pt2)
        {
            // Signed difference: second point minus first.
            return pt2.mX - pt1.mX;
        }

        private static int GetDragDistanceY(Coord2i pt1, Coord2i pt2)
        {
            return pt2.mY - pt1.mY;
        }

        /// <summary>
        /// The step shrinks as the drag grows. At a width factor of 1.0 it is 40 below 55 pixels,
        /// 15 from 55 up to 85, and 5 at 85 or more, so an accumulated -60 gives 15.
        /// </summary>
        private static int GetDragStepX(int accumulatedDistanceX)
        {
            RuntimeFeatureSet instance = RuntimeFeatureSet.Get();
            float multiplyFactor = instance.GetDeviceWidthResolutionFactor();
            int stepMoveX = (int)(40 * multiplyFactor);
            if (Mathf.Abs(accumulatedDistanceX) >= (85.0f * multiplyFactor))
            {
                stepMoveX = (int)(5 * multiplyFactor);
            }
            else if (Mathf.Abs(accumulatedDistanceX) >= (55.0f * multiplyFactor))
            {
                stepMoveX = (int)(15 * multiplyFactor);
            }
            return stepMoveX;
        }

        private static int GetDragStepY(int accumulatedDistanceY)
        {
            // 30 pixels scaled by the height factor; a factor of 2.0 gives 60.
            int stepMoveY = (int)(30 * RuntimeFeatureSet.Get().GetDeviceHeightResolutionFactor());
            return stepMoveY;
        }

        int GetMinoMoveDistanceX()
        {
            // Horizontal distance per move message, truncated after scaling; a width factor of 1.5
            // gives 57.
            return (int)(38 * RuntimeFeatureSet.Get().GetDeviceWidthResolutionFactor());
        }

        /// <summary>
        /// The prioritized zone gets PRIORITIZED_ZONE_WIDTH scaled by the width factor, and the
        /// other zone gets the rest of Screen.width. The right zone's left edge then moves to the
        /// left zone's new width so the two stay side by side. Example: Screen.width 1080 at factor
        /// 1.0 gives 170 and 910; with the right zone prioritized, the left zone spans 0 to 910 and
        /// the right 910 to 1080.
        /// </summary>
        void AdjustLeftRightZones(ZoneRect prioritizedZone, ZoneRect nonPrioritizedZone)
        {
            uint dispWidth = 0;
            uint dispHeight = 0;
            uint zoneWidth = 0;

            dispWidth = (uint)(Screen.width);
            zoneWidth = (uint)(PRIORITIZED_ZONE_WIDTH * RuntimeFeatureSet.Get().GetDeviceWidthResolutionFactor());
            dispHeight = dispWidth - zoneWidth;

            int prioritizedWidth = (int)zoneWidth;
            int nonPrioritizedWidth = (int)dispHeight;

            prioritizedZone.SetWidth(prioritizedWidth);
            nonPrioritizedZone.SetWidth(nonPrioritizedWidth);
            // Reads mLeftZone and mRightZone directly, whichever argument was prioritized, so both
            // fields must be set by Load.
            mRightZone.SetLeft(mLeftZone.GetWidth());
        }

        public override void ResetTouchState()
        {
            // Invalid coordinates make the next move only take a starting position; mDragged and
            // mHoldEnable keep their values.
            mLastPenInput.mX = INVALID_COORD;
            mLastPenInput.mY = INVALID_COORD;
            mIsMovingLeft = false;
            mIsMovingRight = false;
            mIsDropping = false;
            mIsHolding = false;
            mDragAccumulatedDistanceX = 0;
            mDragAccumulatedDistanceY = 0;
        }

        public void SetHoldEnable(bool enable)
        {
            // Writes the same flag that the tutorial easy-touch message sets.
            mHoldEnable = enable;
        }
    }
}
