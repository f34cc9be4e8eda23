/*
 * Measures game time from the deltas passed to OnTime while the timer is running. Every tickTimeMs
 * it notifies observers with timerTick. Once the total reaches the stop time, it sends the stop
 * message through the core messaging server and stops. Start and Stop notify observers only when
 * the running state actually changes.
 */
using System;

namespace DRASANEX.ObnerixCore
{
    public class ObnerixTimer : Observable
  {
    public enum Event
    {
      eventFirst = 0,

      timerStart            = eventFirst,
      timerTick,
      timerStop,

      eventCount,
    }


    //Events
    protected ObnerixCoreMessage.Id  mStopEvent;
    protected ObnerixCoreMessage.Id  mTickEvent;
    protected int           mStartTimeMs;
    protected int           mStopTimeMs;
    protected int           mTickTimeMs;
    protected int           mTimeElapsedMs;
    protected int           mTotalTimeElapsedMs;
    protected bool          mRunning;

    public ObnerixTimer( ObnerixCoreMessage.Id tickEvent, int tickTimeMs, ObnerixCoreMessage.Id stopEvent = ObnerixCoreMessage.Id.eIdUndefined, int stopTimeMs = 0, int startTimeMs = 0 )
    {
      mStopEvent          = stopEvent;
      mTickEvent          = tickEvent;
      mStartTimeMs        = startTimeMs;
      mStopTimeMs         = stopTimeMs;
      mTickTimeMs         = tickTimeMs;
      mTimeElapsedMs         = 0;
      mTotalTimeElapsedMs = 0;
      mRunning              = false;

      ConfigureRunningTime();
    }


    public virtual void OnTime(int totalTimeMs, int deltaTimeMs)
    {
        if(IsRunning())
        {
            mTotalTimeElapsedMs += deltaTimeMs;
            // The stop time applies only when a valid stop event is set; otherwise the timer runs
            // until Stop is called.
            if(ObnerixCoreMessage.IsValid(mStopEvent) && (mTotalTimeElapsedMs >= mStopTimeMs))
            {
                OnTimeOut();
                Stop();
            }

            if(ObnerixCoreMessage.IsValid(mTickEvent))
            {
                mTimeElapsedMs += deltaTimeMs;

                if(mTimeElapsedMs >= mTickTimeMs)
                {
                    // Keeps the remainder: with a 1000 ms tick, 950 plus a 100 ms delta leaves 50
                    // and sends one tick. A single call sends at most one tick.
                    mTimeElapsedMs = mTimeElapsedMs % mTickTimeMs;
                    NotifyObservers( (int)Event.timerTick ); //Occur every mTickTimeMs.
                }
            }
        }
    }


    public void Reset()
    {
        mTotalTimeElapsedMs = 0;
        mTimeElapsedMs      = 0;
        // Reapplies the negative start offset after zeroing.
        ConfigureRunningTime();
    }


    public void Start()
    {
      if( !IsRunning() )
      {
        mRunning = true;
        NotifyObservers( (int)Event.timerStart );
      }
    }

    public void Stop()
    {
      if( IsRunning() )
      {
          // Snaps the total to the stop time, so a countdown shows exactly its end value.
          mTotalTimeElapsedMs  = mStopTimeMs;
          mRunning = false;
          NotifyObservers( (int)Event.timerStop );
        }
    }



    public int GetTimeMs() { return Math.Abs(mTotalTimeElapsedMs); } //mTotalTimeElapsedMs can be negative if start time is not 0
    public bool IsRunning() { return mRunning; }

    public static bool IsValidEvent( Event evt ) { return evt >= Event.eventFirst && evt < Event.eventCount; }
    
    private void SetTickEvent( ObnerixCoreMessage.Id id) { mTickEvent = id; }
    private void SetStopEvent( ObnerixCoreMessage.Id id ) { mStopEvent = id; }
    private void SetTickTime( int ms ) { mTickTimeMs = ms; }
    private void SetStopTime( int ms ) { mStopTimeMs = ms; ConfigureRunningTime(); }
    private void SetStartTime( int ms ) { mStartTimeMs = ms; ConfigureRunningTime(); }

    private void ConfigureRunningTime()
    {
      // Counting down: a start of 60000 and a stop of 0 give a total of -60000, which rises to 0
      // after 60 s. Over that time GetTimeMs reports the remaining time, from 60000 down to 0.
      if(mStopTimeMs < mStartTimeMs)
        mTotalTimeElapsedMs = -mStartTimeMs;
    }

    private void OnTimeOut()
    {
        ObnerixCoreMessaging.GetServer().MessageSend((int)mStopEvent, null);
    }
  }
}
