/*
 * Maps game actions to Unity key codes and forwards keyboard events to registered receivers. Each
 * KeyDefine constant is a KeyCode cast to int, and some actions have more than one key.
 * KeyboardEventListener is a singleton that keeps a list of IKeyboardReceiver objects. Its four
 * On* methods pass key down, repeat, up and cancel events to each non-null receiver in the order
 * they registered.
 */
using System;
using UnityEngine;
using DRASANEX.DesignerConstants;

namespace DRASANEX.ObnerixApp
{
	/// <summary>
	/// Any of the numbered keys for an action triggers that action, e.g. Keypad2 or DownArrow for
	/// soft drop.
	/// </summary>
	public class KeyDefine
	{
		public const int ROTATE_CW_KEY1 = (int) KeyCode.Keypad1;
		public const int ROTATE_CW_KEY2 = (int) KeyCode.Keypad5;
		public const int ROTATE_CW_KEY3 = (int) KeyCode.Keypad9;
		public const int ROTATE_CW_KEY4 = (int) KeyCode.KeypadDivide;
		public const int ROTATE_CW_KEY5 = (int) KeyCode.KeypadEnter;
		public const int ROTATE_CCW_KEY1 = (int) KeyCode.Keypad3;
		public const int ROTATE_CCW_KEY2 = (int) KeyCode.Keypad7;
		public const int ROTATE_CCW_KEY3 = (int) KeyCode.KeypadMultiply;
		public const int ROTATE_CCW_KEY4 = (int) KeyCode.None;

		public const int SOFT_DROP_KEY1	= (int) KeyCode.Keypad2;
		public const int SOFT_DROP_KEY2	= (int) KeyCode.DownArrow;
		public const int HARD_DROP_KEY1 = (int) KeyCode.Keypad8;
		public const int HARD_DROP_KEY2 = (int) KeyCode.UpArrow;
		public const int HOLD_KEY1	    = (int) KeyCode.Keypad0;
		public const int MOVE_LEFT_KEY1 = (int) KeyCode.Keypad4;
		public const int MOVE_LEFT_KEY2 = (int) KeyCode.LeftArrow;
		public const int MOVE_RIGHT_KEY1= (int) KeyCode.Keypad6;
		public const int MOVE_RIGHT_KEY2= (int) KeyCode.RightArrow;

        /// <summary>
        /// Space picks the best one-input position, and the digit row picks positions 1 to 10, with
        /// Alpha0 as the tenth.
        /// </summary>
        public const int ONEINPUTCONTROL_POSITION_BEST = (int)KeyCode.Space;
        public const int ONEINPUTCONTROL_POSITION_1 = (int)KeyCode.Alpha1;
        public const int ONEINPUTCONTROL_POSITION_2 = (int)KeyCode.Alpha2;
        public const int ONEINPUTCONTROL_POSITION_3 = (int)KeyCode.Alpha3;
        public const int ONEINPUTCONTROL_POSITION_4 = (int)KeyCode.Alpha4;
        public const int ONEINPUTCONTROL_POSITION_5 = (int)KeyCode.Alpha5;
        public const int ONEINPUTCONTROL_POSITION_6 = (int)KeyCode.Alpha6;
        public const int ONEINPUTCONTROL_POSITION_7 = (int)KeyCode.Alpha7;
        public const int ONEINPUTCONTROL_POSITION_8 = (int)KeyCode.Alpha8;
        public const int ONEINPUTCONTROL_POSITION_9 = (int)KeyCode.Alpha9;
        public const int ONEINPUTCONTROL_POSITION_10 = (int)KeyCode.Alpha0;
	}

    /**
    * @class KeyboardEventListener
    * @brief a singleton receiving event from the Unity Engine and transfering them to the concerned entities.
    * 
    **/
	public class KeyboardEventListener : SimpleSingletonFromEA<KeyboardEventListener>
	{
        /// <summary>
        /// Registration order is dispatch order, and the list keeps duplicates, so a receiver added
        /// twice gets every event twice.
        /// </summary>
        private System.Collections.Generic.List<IKeyboardReceiver> mKeyboardEventReceivers = new System.Collections.Generic.List<IKeyboardReceiver>();

		public KeyboardEventListener()
		{
		}

        /// <summary>
        /// There is no duplicate or null check, so null entries can end up in the list.
        /// </summary>
        public void RegisterForKeyboardEvent(IKeyboardReceiver receiver)
        {
            mKeyboardEventReceivers.Add(receiver);
        }

        /// <summary>
        /// List.Remove takes out only the first matching entry and does nothing if the receiver is
        /// absent.
        /// </summary>
        public void UnRegisterForKeyboardEvent(IKeyboardReceiver receiver)
        {
            mKeyboardEventReceivers.Remove(receiver);
        }

		/// <summary>
		/// The src argument is not used. Count is read again on each pass, so a receiver added
		/// during dispatch also gets this event.
		/// </summary>
		public virtual void OnKeyDown(System.Object src, KeyCode key)
		{
            for (int i = 0; i < mKeyboardEventReceivers.Count; i++)
            {
                // This check is needed because null entries can be registered.
                if (mKeyboardEventReceivers[i] != null)
                {
                    mKeyboardEventReceivers[i].OnKeyDown(key);
                }
            }
		}

		/// <summary>
		/// Uses the same dispatch as OnKeyDown, for repeat events.
		/// </summary>
		public virtual void OnKeyRepeat(System.Object src, KeyCode key)
		{
            for (int i = 0; i < mKeyboardEventReceivers.Count; i++)
            {
                if (mKeyboardEventReceivers[i] != null)
                {
                    mKeyboardEventReceivers[i].OnKeyRepeat(key);
                }
            }
		}

		/// <summary>
		/// Uses the same dispatch as OnKeyDown, for release events.
		/// </summary>
		public virtual void OnKeyUp(System.Object src, KeyCode key)
		{
            for (int i = 0; i < mKeyboardEventReceivers.Count; i++)
            {
                if (mKeyboardEventReceivers[i] != null)
                {
                    mKeyboardEventReceivers[i].OnKeyUp(key);
                }
            }
		}

		/// <summary>
		/// Uses the same dispatch as OnKeyDown, for cancel events.
		/// </summary>
		public virtual void OnKeyCancel(System.Object src, KeyCode key)
		{
            for (int i = 0; i < mKeyboardEventReceivers.Count; i++)
            {
                if (mKeyboardEventReceivers[i] != null)
                {
                    mKeyboardEventReceivers[i].OnKeyCancel(key);
                }
            }
		}
	}
}
