namespace DRASANEX.ObnerixCore
{
    /// <summary>
    /// Decides when a game ends and which level is reported; SetObnerixLevel must be called before
    /// GetLevel.
    /// </summary>
    public abstract class ObnerixEndOfGame
    {
        protected ObnerixLevel mObnerixLevel;

        public abstract int GetLevel();
        public abstract bool IsGameCompleted();

        public ObnerixEndOfGame()
        {
        }

        public virtual void OnTurnCompleted()
        {
        }

        public virtual void OnLevelChange(bool isOnReset)
        {
        }

        public virtual void SetObnerixLevel(ObnerixLevel level) { mObnerixLevel = level; }

        public virtual void Reset()
        {
        }
    }

    /// <summary>
    /// Endless mode: the level keeps rising and the game never completes.
    /// </summary>
    public class ObnerixMarathonEndLess : ObnerixEndOfGame
    {
        public ObnerixMarathonEndLess() { }
        public override void OnTurnCompleted()
        {
        }

        public override void OnLevelChange(bool isOnReset)
        {
        }
        /// <summary>
        /// Throws if SetObnerixLevel was never called.
        /// </summary>
        public override int GetLevel() { return mObnerixLevel.GetLevel(); }
        public override bool IsGameCompleted() { return false; }

    }
}
