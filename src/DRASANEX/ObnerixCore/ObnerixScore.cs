/*
 * Turns messages about locked pieces into points, statistics and goal progress. Instances are
 * created through Build. Construction registers the instance as a handler for several score
 * messages on the core messaging server and then resets the goal. HandleMessage passes each
 * message to a listener that builds the current piece result, and it also updates statistics on
 * lock-down. OnEliminationDone scores that result at the current level and posts the points
 * message. OnCompletionDone closes the cascade in the calculator and the statistics before telling
 * the goal that a turn ended.
 */
using System.Collections.Generic;
using DRASANEX.Messaging;

namespace DRASANEX.ObnerixCore
{
  public class ObnerixScore : IHandler
  {
    private GameStatistics  mStatisticsTracker;
    private ObnerixLineGoal  mGoal;

    private ScoreListener mListener = new ScoreListener();
    /// <summary>
    /// Replaced in the constructor by a calculator built from the Build arguments.
    /// </summary>
    private ScoreCalculator mCalculator = new ScoreCalculator( true, false, false );
    /// <summary>
    /// One observer list per item; Suscribe ignores items that have no list.
    /// </summary>
    private Dictionary<Item, List<IObserver>> mObservers = new Dictionary<Item, List<IObserver>>();

    public enum Item
    {
      first = 0,

      /// <summary>
      /// goal shares the value 0 with first, so the list added for first also serves goal.
      /// </summary>
      goal = first,
      points,
      level,

      count
    }

    private ObnerixScore( ObnerixLineGoal obnerixGoal, GameStatistics statisticsTracker,
      bool isCalculatingHardDrop = true, bool isUsingCombo = false, bool isUsingAllClearBonus = false)
    {
      mObservers.Add( Item.first, new List<IObserver>() );
      mObservers.Add( Item.level, new List<IObserver>() );
      mObservers.Add( Item.points, new List<IObserver>() );
      mStatisticsTracker = statisticsTracker;
      mCalculator = new ScoreCalculator( isCalculatingHardDrop, isUsingCombo, isUsingAllClearBonus );
      mGoal = obnerixGoal;
      ObnerixCoreMessaging.GetServer().AddHandler( this, (int)ObnerixCoreMessage.Id.eScoreTetriminoLocked );
      ObnerixCoreMessaging.GetServer().AddHandler( this, (int)ObnerixCoreMessage.Id.eScoreCascadeOperationDone );
      ObnerixCoreMessaging.GetServer().AddHandler( this, (int)ObnerixCoreMessage.Id.eComboTracked );
      if (isUsingAllClearBonus)
      {
        ObnerixCoreMessaging.GetServer().AddHandler( this, (int)ObnerixCoreMessage.Id.eScoreAllClearTracked );
      }
      ObnerixCoreMessaging.GetServer().AddHandler( this, (int)ObnerixCoreMessage.Id.eScoreTimeUpdateCurrentTime );
      ObnerixCoreMessaging.GetServer().AddHandler( this, (int)ObnerixCoreMessage.Id.eScorePieceLockedDown );
      ObnerixCoreMessaging.GetServer().AddHandler( this, (int)ObnerixCoreMessage.Id.eScoreBackToBackTracked );
      // Resets the goal so its level and first objective are set before any scoring.
      mGoal.Reset();
    }

    public static ObnerixScore Build( ObnerixLineGoal obnerixGoal, GameStatistics statisticsTracker, 
      bool isCalculatingHardDrop = true, bool isUsingCombo = false, bool isUsingAllClearBonus = false ) {
      ObnerixScore ret = new ObnerixScore( obnerixGoal, statisticsTracker, isCalculatingHardDrop, isUsingCombo, isUsingAllClearBonus );
      return ret;
    }

    public virtual bool HandleMessage(int messageId, object pMessage)
    {
      // A lock-down also counts the piece in the statistics. Every message still goes on to the
      // listener, and the listener's return value is passed back.
      if (messageId == (int)ObnerixCoreMessage.Id.eScorePieceLockedDown)
        mStatisticsTracker.OnTetriminoLocked();
      return mListener.HandleMessage(messageId, pMessage);
    }

    public GameStatistics GetGameStats()
    {
      return mStatisticsTracker;
    }
    public GameStatistics GetUpdatableGameStats()
    {
      return mStatisticsTracker;
    }
    public int GetLevel() { return mGoal.GetLevel(); }
    public void SetStartingLevel( int startingLevel ) { mGoal.SetStartingLevel( startingLevel ); }
    public int GetStartingLevel() { return mGoal.GetStartingLevel(); }
    /// <summary>
    /// Requires the statistics tracker to be a MarathonGameStatistics; any other type makes the
    /// cast throw.
    /// </summary>
    public int GetPoints() { DRASANEX.ObnerixCore.MarathonGameStatistics ms = (DRASANEX.ObnerixCore.MarathonGameStatistics)mStatisticsTracker; return ms.GetPoints();}
    public int GetGoalCompletion() { return mGoal.GetCompletion(); }
    public int GetGoalObjective() { return mGoal.GetObjective(); }
    public TetriminoResult GetResult() { return mListener.GetResult(); }
    public short GetComboCount() { return mCalculator.GetComboCount(); }
    public BackToBack.Bonus GetBackToBack() { return mCalculator.GetBackToBack(); }
    public void ResetBackToBack() { mCalculator.ResetBackToBack(); }
    public Combo.Bonus GetCombo() { return mCalculator.GetCombo(); }
    public bool IsGameCompleted() { return mGoal.IsGameCompleted(); }
    public void Reset() { mListener.Reset(); mStatisticsTracker.Reset(); mCalculator.Reset(); mGoal.Reset(); }
    public void ResetListner() { mListener.Reset(); }

    public void OnEliminationDone( bool canGainPoints )
    {
      if (canGainPoints)
      {
        TetriminoResult result      = mListener.GetResult(); 
        // Points use the level at this moment, so a result scored before a level change uses the
        // old level.
        int pointsGained            = mCalculator.Compute(result, GetLevel(), false);
        TetriminoLockedDownInfo tetriminoLockedDownInfo = new TetriminoLockedDownInfo( result, mCalculator.IsInABackToBackSequence(),
                                                                                      mCalculator.GetComboCount(), mCalculator.GetCascadeLevel() );

        ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixCoreMessage.Id.eScoreUpdatePoints, tetriminoLockedDownInfo);
      }

      // Cleared whether or not points were awarded, so the next piece's result starts from empty.
      mListener.Reset();
    }

    public void OnCompletionDone()
    {
      // Closes the cascade in the calculator and the statistics, then lets the goal's end-of-game
      // rule react to the finished turn.
      mCalculator.OnCascadeDone();
      mStatisticsTracker.OnCascadeDone();
      mGoal.OnTurnCompleted();
    }


    public void OnEndOfGame( int gameDurationMs )
    {
      mStatisticsTracker.OnEndOfGame( gameDurationMs );
    }

    public void Suscribe( IObserver o, Item item )
    {
      List<IObserver> observers;
      // Adds o only if the item has a list and o is not already in it, compared by reference;
      // otherwise the call does nothing.
      if ( mObservers.TryGetValue( item, out observers ) && observers != null )
      {
        foreach ( var observer in observers )
        {
          if ( observer == o )
          {
            return;
          }
        }
        observers.Add( o );
      }
    }

    public static bool IsValidItem( Item anItem )
    {
      // Valid items run from first up to, but not including, count: goal, points and level.
      return anItem >= Item.first && anItem < Item.count;
    }

    public int GetRealNbOfLineCleared()
    {
      return mStatisticsTracker.GetClearedLines();
    }

    private void NotifyObserver( Item item, int param = 0 )
    {
      List<IObserver> observers;
      if ( mObservers.TryGetValue( item, out observers ) && observers != null )
      {
        foreach ( var observer in observers )
        {
          observer.Update( param );
        }
      }
    }
  }
}
