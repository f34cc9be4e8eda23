/*
 * Keeps a list of IObserver instances and calls Update on each with an integer parameter when
 * NotifyObservers runs. Observers are compared by reference, so adding the same one twice has no
 * effect, and notification follows registration order.
 */
using System;
using System.Collections.Generic;

namespace DRASANEX.ObnerixCore
{
    public class Observable
    {
        public Observable() { }

        public void AddObserver(IObserver o)
        {
            foreach (IObserver observer in mObservers)
            {
                if (observer == o)
                {
                    return;
                }
            }
            mObservers.Add(o);
        }

        public void RemoveObserver(IObserver o)
        {
            foreach (IObserver observer in mObservers)
            {
                if (observer == o)
                {
                    mObservers.Remove(o);
                    // Stops after the first removal; continuing the foreach over a list that was
                    // just modified would throw InvalidOperationException.
                    break;
                }
            }
        }

        public void ResetObservers()
        {
            mObservers.Clear();
        }

        public virtual void NotifyObservers(int param = 0)
        {
            foreach (IObserver observer in mObservers)
            {
                if (observer != null)
                {
                    observer.Update(param);
                }
            }
        }

        protected List<IObserver> mObservers = new List<IObserver>();
    };
}
