///<summary>
///Used to keep track of the level we're players in. The level is passed on by reference.
///</summary>
using System;
namespace DRASANEX.ObnerixCore
{
  /// <summary>
  /// One level instance is shared by reference between goal objects.
  /// </summary>
  public class ObnerixLevel
  {
        private int mStartingLevel;
        private int mLevel;

    public ObnerixLevel(int startingLevel = 1)
    {
      mStartingLevel = startingLevel;
      mLevel = startingLevel;
      Reset();
    }

    public int GetLevel() { return mLevel; }
    public int GetStartingLevel() { return mStartingLevel; }

    /// <summary>
    /// Also moves the current level, as at the start of a game.
    /// </summary>
    public void SetStartingLevel( int startingLevel )
    {
      mStartingLevel = startingLevel;
      mLevel = startingLevel;
    }

    /// <summary>
    /// Clamped so the level never drops below 1; the other setters do not clamp.
    /// </summary>
    public void SetLevel(int lvl) { mLevel = Math.Max(lvl,1); }

    public void IncrementLevel(int lvl = 1)
    {
        mLevel += lvl;
    }

    public void Reset()
    {
      mLevel = mStartingLevel;
    }
  }
}
