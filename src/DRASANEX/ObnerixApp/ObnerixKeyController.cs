/*
 * Turns Unity key events into core input messages sent through the ObnerixCoreMessaging server,
 * and repeats left or right movement while its key is held. OnKeyDown maps each key to a message
 * id and an int parameter and sends one message at once; for left and right it also sets a moving
 * flag. OnTime is given a running time in milliseconds. On its first call after a moving flag is
 * set it records the hold start, and once Rules.GetMoveDelayTime has passed it sends the same move
 * message on every later call. OnKeyUp clears the flag and the recorded start, or ends a soft
 * drop.
 */
using DRASANEX.ObnerixCore;
using UnityEngine;

namespace DRASANEX.ObnerixApp
{
    public class ObnerixKeyController : IKeyboardReceiver
    {
        /// <summary>
        /// Marks a hold start that has not been recorded yet; OnTime writes the real time on its
        /// next call.
        /// </summary>
        private const int kInvalidTimeMs = -1;

        private bool mIsMovingLeft;
        private bool mIsMovingRight;
        private int mMoveLeftHoldStartTimeMs;
        private int mMoveRightHoldStartTimeMs;

        public ObnerixKeyController()
        {
            mIsMovingLeft = false;
            mIsMovingRight = false;
            mMoveLeftHoldStartTimeMs = kInvalidTimeMs;
            mMoveRightHoldStartTimeMs = kInvalidTimeMs;
        }

        /// <summary>
        /// Left wins when both flags are set, so a held right key does not begin its delay until
        /// left is released.
        /// </summary>
        public virtual void OnTime(int totalTimeMs, int deltaTimeMs)
        {
            if (mIsMovingLeft)
            {
                if (mMoveLeftHoldStartTimeMs == kInvalidTimeMs)
                {
                    mMoveLeftHoldStartTimeMs = totalTimeMs;
                }
                else
                {
                    // Example: with a delay of 200 and a start recorded at 1000, a call at 1100
                    // sends nothing, and calls at 1200 and later each send a move.
                    if (totalTimeMs - mMoveLeftHoldStartTimeMs >= Rules.GetMoveDelayTime())
                    {
                        // Same id and parameter that OnKeyDown sends for Keypad4 and LeftArrow.
                        MessageParam<int> messageParam = new MessageParam<int>(3);
                        ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixCoreMessage.Id.eIdFirst, messageParam);
                    }
                }
            }
            else if (mIsMovingRight)
            {
                if (mMoveRightHoldStartTimeMs == kInvalidTimeMs)
                {
                    mMoveRightHoldStartTimeMs = totalTimeMs;
                }
                else
                {
                    if (totalTimeMs - mMoveRightHoldStartTimeMs >= Rules.GetMoveDelayTime())
                    {
                        // Same id and parameter that OnKeyDown sends for Keypad6 and RightArrow.
                        MessageParam<int> messageParam = new MessageParam<int>(1);
                        ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixCoreMessage.Id.eIdFirst, messageParam);
                    }
                }
            }
        }

        public void OnKeyDown(UnityEngine.KeyCode key)
        {
            Debug.Log("OnKeyDown " + key);
            // A key with no case below keeps eIdUndefined and 0, and that pair is still sent at
            // the end.
            ObnerixCoreMessage.Id messageId = ObnerixCoreMessage.Id.eIdUndefined;
            int messageParam = 0;

            switch (key)
            {
                case KeyCode.Keypad1:
                case KeyCode.Keypad5:
                case KeyCode.Keypad9:
                case KeyCode.KeypadDivide:
                case KeyCode.KeypadEnter:
                    messageId = ObnerixCoreMessage.Id.eIdInputRotation;
                    messageParam = 0;
                    break;
                case KeyCode.None:
                case KeyCode.Keypad3:
                case KeyCode.Keypad7:
                case KeyCode.KeypadMultiply:
                    messageId = ObnerixCoreMessage.Id.eIdInputRotation;
                    messageParam = 1;
                    break;
                case KeyCode.Keypad2:
                case KeyCode.DownArrow:
                    messageId = ObnerixCoreMessage.Id.eIdInputSoftDrop;
                    messageParam = 0;
                    break;
                case KeyCode.Keypad8:
                case KeyCode.UpArrow:
                    // Hard drop sends the default parameter of 0.
                    messageId = ObnerixCoreMessage.Id.eIdInputHardDrop;
                    break;
                case KeyCode.Keypad0:
                    messageParam = 0;
                    messageId = ObnerixCoreMessage.Id.eIdInputHold;
                    break;
                // Sends one move now; setting the flag lets OnTime add repeats after the delay.
                case KeyCode.Keypad4:
                case KeyCode.LeftArrow:
                    messageId = ObnerixCoreMessage.Id.eIdFirst;
                    messageParam = 3;
                    mIsMovingLeft = true;
                    break;
                case KeyCode.Keypad6:
                case KeyCode.RightArrow:
                    messageId = ObnerixCoreMessage.Id.eIdFirst;
                    messageParam = 1;
                    mIsMovingRight = true;
                    break;
                case KeyCode.Space:
                    messageId = ObnerixCoreMessage.Id.eIdInputTetriminoPosition;
                    // Space passes the designer-configured choice quantity as the position.
                    messageParam = DRASANEX.DesignerConstants.DesignerConstantsManager.Get().GetOneTouchChoiceQuantity();
                    break;
                case KeyCode.Alpha1:
                case KeyCode.Alpha2:
                case KeyCode.Alpha3:
                case KeyCode.Alpha4:
                case KeyCode.Alpha5:
                case KeyCode.Alpha6:
                case KeyCode.Alpha7:
                case KeyCode.Alpha8:
                case KeyCode.Alpha9:
                    messageId = ObnerixCoreMessage.Id.eIdInputTetriminoPosition;
                    // Alpha1 to Alpha9 are consecutive KeyCode values, so this yields 0 to 8;
                    // Alpha3 gives 2.
                    messageParam = key - KeyCode.Alpha1;
                    break;
                case KeyCode.Alpha0:
                    messageId = ObnerixCoreMessage.Id.eIdInputTetriminoPosition;
                    // Alpha0 comes after Alpha9 as position 9.
                    messageParam = 9;
                    break;
            }

            MessageParam<int> message = new MessageParam<int>(messageParam);
            ObnerixCoreMessaging.GetServer().MessageSend((int)messageId, message);
        }

        /// <summary>
        /// Does nothing; held movement repeats through OnTime instead.
        /// </summary>
        public void OnKeyRepeat(UnityEngine.KeyCode key)
        {
        }

        public void OnKeyUp(UnityEngine.KeyCode key)
        {
            switch (key)
            {
                case KeyCode.Keypad2:
                case KeyCode.DownArrow:
                    // Parameter 1 ends the soft drop that OnKeyDown started with parameter 0.
                    MessageParam<int> messageParam = new MessageParam<int>(1);
                    ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixCoreMessage.Id.eIdInputSoftDrop, messageParam);
                    break;
                case KeyCode.Keypad4:
                case KeyCode.LeftArrow:
                    // Clearing the start makes the next press wait the full delay again before
                    // repeats.
                    mMoveLeftHoldStartTimeMs = kInvalidTimeMs;
                    mIsMovingLeft = false;
                    break;
                case KeyCode.Keypad6:
                case KeyCode.RightArrow:
                    mMoveRightHoldStartTimeMs = kInvalidTimeMs;
                    mIsMovingRight = false;
                    break;
            }
        }

        public void OnKeyCancel(UnityEngine.KeyCode key)
        {
        }
    }
}
