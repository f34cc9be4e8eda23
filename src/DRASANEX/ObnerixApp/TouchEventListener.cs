/*
 * Dispatches one pointer gesture at a time to receivers grouped into popup, view, scroller and
 * engine tiers. A down event locks onto its touch id; move, up and cancel pass through only while
 * that lock holds and the id matches, and up or cancel release it. Each dispatch walks tiers in
 * enum order and, within a tier, from the newest registration backwards, stopping at the first
 * receiver that returns true. Coordinates reach receivers as ints truncated toward zero.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DRASANEX.ObnerixApp
{
    public class TouchEventListener : SimpleSingletonFromEA<TouchEventListener>
    {

        /// <summary>
        /// Id of the touch that opened the current gesture; move, up and cancel events carrying any
        /// other id are ignored.
        /// </summary>
        protected System.UInt32                   mCurrentTouchId;
        /// <summary>
        /// One receiver list per tier, indexed by eEventListenerType; typeCount only sizes the
        /// array and is not a tier itself.
        /// </summary>
        protected List<IPointerReceiver>[]        mTouchEventReceivers = new List<IPointerReceiver>[(int)eEventListenerType.typeCount];
        /// <summary>
        /// Set by a down event and cleared by up or cancel; while it is set, further down events
        /// are dropped.
        /// </summary>
        protected bool                            mIsHandlingAPointerEvent;

        #region Enum
        public enum eEventListenerType
        {
            popupListenerType,
            viewListenerType,
            scrollerListenerType,
            engineListenerType,
            typeCount,
        }
        #endregion

        public TouchEventListener()
            : base()
        {
            mCurrentTouchId          = 0;
            mIsHandlingAPointerEvent = false;

            for (int i = 0; i < (int)eEventListenerType.typeCount; i++)
            {
                mTouchEventReceivers[i] = new List<IPointerReceiver>();
            }
        }

        public void RegisterForTouchEvent(IPointerReceiver receiver, eEventListenerType type = eEventListenerType.viewListenerType)
        {
            // Only values below typeCount index the array; List.Add allows the same receiver in
            // several tiers or twice in one tier.
            if (type >= eEventListenerType.typeCount)
                return;

            mTouchEventReceivers[(int)type].Add(receiver);
        }

        public void UnRegisterForTouchEvent(IPointerReceiver receiver)
        {
            for (int i = 0; i < (int)eEventListenerType.typeCount; i++)
            {
                // Remove takes only the first match per tier, so a receiver registered twice in
                // one tier stays registered once.
                mTouchEventReceivers[i].Remove(receiver);
            }
        }

        public bool IsRegisteredForTouchEvent(IPointerReceiver receiver)
        {
            for (int i = 0; i < (int)eEventListenerType.typeCount; i++)
            {
                for (int j = mTouchEventReceivers[i].Count - 1; j >= 0 ; --j)
                {
                    if (mTouchEventReceivers[i][j] == receiver)
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        #region IPointerReceiver
        public virtual void OnPointerDown(object src, System.UInt32 id, float x, float y)
        {
            // A second finger going down mid-gesture is ignored entirely, not queued for later.
            if (mIsHandlingAPointerEvent == false)
            {
                bool wasHandled = false;

                mIsHandlingAPointerEvent = true;
                mCurrentTouchId          = id;

                // Tier order sets priority: popups get the first chance at a touch and the engine
                // tier the last.
                for (int i = 0; i < mTouchEventReceivers.Length && wasHandled == false; i++)
                {
                    // Walking backwards gives the most recently registered receiver priority; the
                    // first receiver returning true ends the whole dispatch.
                    for (int j = mTouchEventReceivers[i].Count - 1; j >= 0 && wasHandled == false; --j)
                    {
                        if (mTouchEventReceivers[i][j] != null)
                            wasHandled = mTouchEventReceivers[i][j].OnPointerDown((int)x, (int)y);
                    }
                }
            }
        }

        public virtual void OnPointerMove(object src, System.UInt32 id, float x, float y)
        {
            if (mIsHandlingAPointerEvent == true && id == mCurrentTouchId)
            {
                bool wasHandled = false;

                for (int i = 0; i < mTouchEventReceivers.Length && wasHandled == false; i++)
                {
                    for (int j = mTouchEventReceivers[i].Count - 1; j >= 0 && wasHandled == false; --j)
                    {
                        if (mTouchEventReceivers[i][j] != null)
                            wasHandled = mTouchEventReceivers[i][j].OnPointerMove((int)x, (int)y);
                    }
                }
            }
        }

        public virtual void OnPointerUp(object src, System.UInt32 id, float x, float y)
        {
            if (mIsHandlingAPointerEvent == true && id == mCurrentTouchId)
            {
                bool wasHandled = false;

                for (int i = 0; i < mTouchEventReceivers.Length && wasHandled == false; i++)
                {
                    for (int j = mTouchEventReceivers[i].Count - 1; j >= 0 && wasHandled == false; --j)
                    {
                        if (mTouchEventReceivers[i][j] != null)
                            wasHandled = mTouchEventReceivers[i][j].OnPointerUp((int)x, (int)y);
                    }
                }

                // Released whether or not any receiver handled the up event, so the next down
                // always starts a fresh gesture.
                mIsHandlingAPointerEvent = false;
            }
        }

        public virtual void OnPointerCancel(object src, System.UInt32 id, float x, float y)
        {
            if (mIsHandlingAPointerEvent == true && id == mCurrentTouchId)
            {
                bool wasHandled = false;

                for (int i = 0; i < mTouchEventReceivers.Length && wasHandled == false; i++)
                {
                    for (int j = mTouchEventReceivers[i].Count - 1; j >= 0 && wasHandled == false; --j)
                    {
                        if (mTouchEventReceivers[i][j] != null)
                            wasHandled = mTouchEventReceivers[i][j].OnPointerCancel((int)x, (int)y);
                    }
                }
                
                mIsHandlingAPointerEvent = false;
            }
        }

        /// <summary>
        /// Re-sends a down event to the receivers after the given one in dispatch order, letting a
        /// receiver pass a touch onward. It sets the gesture flag but leaves mCurrentTouchId
        /// unchanged, so later moves must carry the id of the touch that last went down; if the
        /// receiver is not registered, no one is called.
        /// </summary>
        public virtual void OnPointerDownAfterThisReceiver(IPointerReceiver receiver, float x, float y)
        {
            bool wasHandled = false;

            mIsHandlingAPointerEvent = true;

            bool receiverWasFound = false;

            for (int i = 0; i < mTouchEventReceivers.Length && wasHandled == false; i++)
            {
                for (int j = mTouchEventReceivers[i].Count - 1; j >= 0 && wasHandled == false; --j)
                {
                    if (mTouchEventReceivers[i][j] == receiver)
                    {
                        // The found flag carries across tiers, so a receiver found in the popup
                        // tier hands on to the rest of that tier and then to every later tier.
                        receiverWasFound = true;

                    }
                    else if (receiverWasFound == true && mTouchEventReceivers[i][j] != null)
                    {
                        wasHandled = mTouchEventReceivers[i][j].OnPointerDown((int)x, (int)y);
                    }
                }
            }
        }
        #endregion
    }
}
