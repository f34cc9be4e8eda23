/*
 * Singleton that sends pointer events to registered receivers. Receivers are grouped into four
 * lists (popup, view, scroller, engine) that are searched in that order, and within each list from
 * the most recently added back. A pointer-down claims its touch id and sets a handling flag. Move,
 * up and cancel are forwarded only for that id while the flag is set, and up or cancel clear the
 * flag. Dispatch stops at the first receiver that returns true. While input is disabled, a
 * receiver gets the event only if pause is on and it allows pause.
 */
using System.Collections.Generic;
using DRASANEX.ObnerixApp;


namespace DRASANEX.ObnerixQuest
{
    public class QuestTouchEventListener : SimpleSingletonFromEA<QuestTouchEventListener>
    {
        /// <summary>
        /// The enum order is the search priority, and typeCount sizes the receiver array, so
        /// typeCount must stay last.
        /// </summary>
        public enum eEventListenerType
        {
            popupListenerType = 0,
            viewListenerType  = 1,
            scrollerListenerType = 2,
            engineListenerType = 3,
            typeCount,
        }
        
        public QuestTouchEventListener ()
        {
            mCurrentTouchId = 0;
            mIsHandlingAPointerEvent = false;
            // The field initializer runs first and allocates the array; this loop puts an empty
            // list in each slot before any registration.
            for (int i = 0; i < (int)eEventListenerType.typeCount; i ++ )
            {
                mTouchEventReceivers[i] = new List<IPointerReceiver>();
            }

        }
        
        public void RegisterForTouchEvent(IPointerReceiver receiver, eEventListenerType type = eEventListenerType.viewListenerType)
        {
            // Out-of-range types are ignored; the same receiver can be added more than once and to
            // several lists.
            if (type >= eEventListenerType.typeCount)
            {
                return;
            }
            mTouchEventReceivers[(int)type].Add(receiver);
        }
        
        /// <summary>
        /// Removes only the first occurrence from each list, so a receiver added twice to one list
        /// keeps one entry.
        /// </summary>
        public void UnRegisterForTouchEvent(IPointerReceiver receiver)
        {
            
            for (int i = 0; i < (int)eEventListenerType.typeCount; i++ )
            {
                mTouchEventReceivers[i].Remove(receiver);
            }
        }

        public bool IsRegisteredForTouchEvent(IPointerReceiver receiver)
        {
            for (int i = 0; i < (int)eEventListenerType.typeCount; i++)
            {
                for (int j = mTouchEventReceivers[i].Count - 1; j >= 0; j--)
                {
                    if (mTouchEventReceivers[i][j] == receiver)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public void OnPointerDown (object src, uint id, float x, float y, bool isEnable, bool isPause)
        {
            // A down that arrives while a touch is held is dropped, so only one touch is tracked
            // at a time.
            if (mIsHandlingAPointerEvent == false)
            {
                bool bEventHandled = false;
                mIsHandlingAPointerEvent = true;
                // The touch is claimed before dispatch and stays claimed even if no receiver
                // handles it, until up, cancel or ResetTouchEvent.
                mCurrentTouchId = id;
                for (int i = 0; i < (int)eEventListenerType.typeCount && !bEventHandled; i++)
                {
                    for (int j = mTouchEventReceivers[i].Count - 1; j >= 0 && !bEventHandled; j--)
                    {
                        if (mTouchEventReceivers [i] [j] != null) 
						{
							// With isEnable false, isPause true and IsAllowPause false, this
							// receiver is skipped and the next one is tried.
							if (isEnable == true || (isEnable == false && isPause != false && mTouchEventReceivers [i] [j].IsAllowPause () == true)) 
							{
								bEventHandled = mTouchEventReceivers [i] [j].OnPointerDown ((int)x, (int)y);
							}
						}
                    }


                }
            }
        }
        
        public void OnPointerMove(object src, uint id, float x, float y, bool isEnable, bool isPause)
        {
            // Moves are ignored when no touch is held or when they come from another touch id.
            if (mIsHandlingAPointerEvent == true && id == mCurrentTouchId)
            {
                bool bEventHandled = false;
                for (int i = 0; i < (int)eEventListenerType.typeCount && !bEventHandled; i++)
                {
                    for (int j = mTouchEventReceivers[i].Count - 1; j >= 0 && !bEventHandled; j--)
                    {
                        if (mTouchEventReceivers [i] [j] != null) 
						{
							if (isEnable == true || (isEnable == false && isPause != false && mTouchEventReceivers [i] [j].IsAllowPause () == true)) 
							{
								bEventHandled = mTouchEventReceivers [i] [j].OnPointerMove ((int)x, (int)y);
							}
						}
                    }

                }
            }
        }

        public void OnPointerUp(object src, uint id, float x, float y, bool isEnable, bool isPause)
        {
            if (mIsHandlingAPointerEvent == true && id == mCurrentTouchId)
            {
                bool bEventHandled = false;
                for (int i = 0; i < (int)eEventListenerType.typeCount && !bEventHandled; i++)
                {
                    for (int j = mTouchEventReceivers[i].Count - 1; j >= 0 && !bEventHandled; j--)
                    {
                        if (mTouchEventReceivers [i] [j] != null) 
						{
							if (isEnable == true || (isEnable == false && isPause != false && mTouchEventReceivers [i] [j].IsAllowPause () == true)) 
							{
								bEventHandled = mTouchEventReceivers [i] [j].OnPointerUp ((int)x, (int)y);
							}
						}
                    }

                }
                // Releases the claim after dispatch so the next down is accepted.
                mIsHandlingAPointerEvent = false;
            }
        }

        public void OnPointerCancel(object src, uint id, float x, float y, bool isEnable, bool isPause)
        {
            if (mIsHandlingAPointerEvent == true && id == mCurrentTouchId)
            {
                bool bEventHandled = false;
                for (int i = 0; i < (int)eEventListenerType.typeCount && !bEventHandled; i++)
                {
                    for (int j = mTouchEventReceivers[i].Count - 1; j >= 0 && !bEventHandled; j--)
                    {
                        if (mTouchEventReceivers [i] [j] != null) 
						{
							if (isEnable == true || (isEnable == false && isPause != false && mTouchEventReceivers [i] [j].IsAllowPause () == true)) 
							{
								bEventHandled = mTouchEventReceivers [i] [j].OnPointerCancel ((int)x, (int)y);
							}
						}
                    }

                }
                mIsHandlingAPointerEvent = false;
            }
        }

        //Pointer receiver's OnPointerDown may add new popup after current popup, this way will fire a OnPointerDown outside an OnPointerDown fired
        //from touch event. Here forbidden process this event again, just call OnPointerDown of receiver after current popup.
        public void OnPointerDownAfterThisReceiver(IPointerReceiver receiver, float x, float y, bool isEnable, bool isPause)
        {
            bool bEventHandled = false;
            mIsHandlingAPointerEvent = true;
            bool bFoundThisOne = false;
            for (int i = 0; i < (int)eEventListenerType.typeCount && !bEventHandled; i++)
            {
                for (int j = mTouchEventReceivers[i].Count - 1; j >= 0 && !bEventHandled; j--)
                {
                    if (mTouchEventReceivers[i][j] == receiver)
                    {
                        bFoundThisOne = true;
                    }
                    else if (bFoundThisOne)
                    {
                        if (mTouchEventReceivers [i] [j] != null) 
						{
							if (isEnable == true || (isEnable == false && isPause != false && mTouchEventReceivers [i] [j].IsAllowPause () == true)) 
							{
								bEventHandled = mTouchEventReceivers [i] [j].OnPointerDown ((int)x, (int)y);
							}
						}
                    }
                }


            }
        }
        
        /// <summary>
        /// Clears viewTouched on every ClickableView receiver and drops the current touch, while
        /// keeping all registrations.
        /// </summary>
        public void ResetTouchEvent()
        {
            ClickableView clickableView = null;
            for (int i = 0; i < (int)eEventListenerType.typeCount; i++)
            {
                for (int j = mTouchEventReceivers[i].Count - 1; j >= 0; j--)
                {
                    if (mTouchEventReceivers[i][j] != null)
                    {
                        clickableView = mTouchEventReceivers[i][j] as ClickableView;
                        if (clickableView != null)
                        {
                            clickableView.viewTouched = false;
                        }
                    }
                }
            }
            mCurrentTouchId = 0;
            mIsHandlingAPointerEvent = false;
        }

        protected uint mCurrentTouchId;
        protected bool mIsHandlingAPointerEvent;
		/// <summary>
		/// One list per listener type, indexed by the enum value.
		/// </summary>
		protected List<IPointerReceiver>[] mTouchEventReceivers = new List<IPointerReceiver>[(int)eEventListenerType.typeCount];
    }

}
