/*
 * Connects the current level, a goal system and an end-of-game rule. MarathonLineGoal creates one
 * level object and hands that same instance to the end-of-game rule, so the increment made by
 * ProcessLevel is what GetLevel later reports. Update feeds awarded lines to the goal system.
 * OnLevelChange asks the goal system for the next objective unless the end-of-game rule says the
 * game is over. NoLineGoal keeps its level unchanged and reports no progress or completion.
 */
namespace DRASANEX.ObnerixCore
{
    public abstract class ObnerixLineGoal
    {
        //Aggregation
        protected ObnerixLevel mLevel;

        public abstract void OnTurnCompleted();
        public abstract void OnLevelChange(bool isOnReset = false);
        public abstract void Update(TetriminoResult result, bool b2bBonus, short comboCount);
        public abstract bool ProcessLevel();
        public abstract int GetLevel();
        public abstract int GetStartingLevel();
        public abstract int GetCompletion();
        public abstract int GetObjective();
        public abstract bool IsCompleted();
        public abstract bool IsGameCompleted();
        public abstract void Reset();

        protected ObnerixLineGoal(int level = 1)
        {
            // Each goal creates its own level starting at the given value; SetStartingLevel later
            // moves both the start and the current level.
            mLevel = new ObnerixLevel(level);
        }

        public virtual void SetStartingLevel(int startingLevel)
        {
            mLevel.SetStartingLevel(startingLevel);
        }
    }

    public class MarathonLineGoal : ObnerixLineGoal
    {
        protected ObnerixEndOfGame mObnerixEndOfGame;
        protected ObnerixGoalSystem mObnerixGoalSystem;

        public MarathonLineGoal(ObnerixEndOfGame obnerixEndOfGame, ObnerixGoalSystem ObnerixGoalSystem, int level = 1)
            : base(level)
        {
            mObnerixEndOfGame = obnerixEndOfGame;
            mObnerixGoalSystem = ObnerixGoalSystem;
            // Shares the level object so the end-of-game rule reads the level this class
            // increments. GetLevel goes through that rule, and without this call it would
            // dereference a null level.
            mObnerixEndOfGame.SetObnerixLevel(mLevel);
            // Announces the constructor's level argument, not a level changed later through
            // SetStartingLevel.
            ObnerixCoreMessaging.GetServer().MessageSend((int)ObnerixCoreMessage.Id.eScoreUpdateLevelGoal, new MessageParam<int>(level));
        }

        public override void OnTurnCompleted()
        {
            mObnerixEndOfGame.OnTurnCompleted();
        }

        public override void OnLevelChange(bool isOnReset = false)
        {
            // Once the game is over no new objective is set; completion is filled up to the
            // objective instead.
            if (IsGameCompleted())
            {
                mObnerixGoalSystem.OnGameCompleted();
            }
            else
            {
                mObnerixGoalSystem.OnLevelChange(mLevel);
                mObnerixEndOfGame.OnLevelChange(isOnReset);
            }
        }

        public override void Update(TetriminoResult result, bool b2bBonus, short comboCount)
        {
            mObnerixGoalSystem.Update(result, b2bBonus, comboCount);
        }

        public override int GetLevel() { return mObnerixEndOfGame.GetLevel(); }
        public override int GetStartingLevel() { return mLevel.GetStartingLevel(); }
        public override int GetCompletion() { return mObnerixGoalSystem.GetCompletion(); }
        public override int GetObjective() { return mObnerixGoalSystem.GetObjective(); }
        public override bool IsGameCompleted() { return mObnerixEndOfGame.IsGameCompleted(); }

        /// <summary>
        /// For example, 12 of 10 counts as completed; in fixed mode the extra 2 carry over at the
        /// next OnLevelChange.
        /// </summary>
        public override bool IsCompleted() { return GetCompletion() >= GetObjective(); }

        //Increments the level, then returns true if the game is completed
        public override bool ProcessLevel()
        {
            mLevel.IncrementLevel(1);
            return IsGameCompleted();
        }

        public override void Reset()
        {
            mObnerixEndOfGame.Reset();
            mObnerixGoalSystem.Reset();
            mLevel.Reset();
            // Runs only after the level is back at its start and the goal system is zeroed. This
            // lets the fixed mode see the starting level and set its first, larger objective.
            OnLevelChange(true);

        }
    }

    public class NoLineGoal : ObnerixLineGoal
    {
        public NoLineGoal(int level = 1)
            : base(level)
        {
        }

        public override void OnTurnCompleted()
        {
        }

        public override void OnLevelChange(bool isOnReset = false)
        {
        }

        public override int GetLevel() { return mLevel.GetLevel(); }
        public override int GetStartingLevel() { return mLevel.GetStartingLevel(); }
        /// <summary>
        /// Objective and completion are both 0, yet IsCompleted returns false, so this goal never
        /// reports a finished level.
        /// </summary>
        public override int GetCompletion() { return 0; }
        public override int GetObjective() { return 0; }
        public override bool IsGameCompleted() { return false; }
        public override bool IsCompleted() { return false; }

        public override void Update(TetriminoResult result, bool b2bBonus, short comboCount)
        {

        }

        public override bool ProcessLevel()
        { return false; }

        public override void Reset()
        {
        }
    }
}
