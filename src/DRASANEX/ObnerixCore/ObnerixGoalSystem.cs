/*
 * Tracks line-clear progress toward the next level. A goal system adds awarded lines in Update and
 * sets a new objective in OnLevelChange. The fixed variant subtracts the objective it has met and
 * carries the surplus over, while the variable variant restarts from zero. OnGameCompleted pins
 * completion to the objective.
 */
namespace DRASANEX.ObnerixCore
{
    public abstract class ObnerixGoalSystem
    {
        /// <summary>
        /// Lines awarded so far against the current objective. In fixed mode it can exceed the
        /// objective until the next level change removes the met part.
        /// </summary>
        protected int mCompletionLevel;
        protected int mCurrentObjective;

        public abstract void OnLevelChange(ObnerixLevel level);
        public abstract void Update(TetriminoResult result, bool b2bBonus, short comboCount);

        public ObnerixGoalSystem()
        {
            mCompletionLevel = 0;
            mCurrentObjective = 0;
        }

        public virtual void OnGameCompleted()
        {
            mCompletionLevel = mCurrentObjective;
        }

        public virtual int GetCompletion()
        {
            return mCompletionLevel;
        }

        public virtual int GetObjective()
        {
            return mCurrentObjective;
        }

        public virtual void Reset()
        {
            mCompletionLevel = 0;
            mCurrentObjective = 0;
        }
    }

    ///<summary>
    ///Changes the level once the objective is reach, will carry over extra lines to the next level
    ///</summary>
    public class ObnerixFixedMode : ObnerixGoalSystem
    {
        public ObnerixFixedMode()
        {
        }

        public override void OnLevelChange(ObnerixLevel level)
        {
            // Carry-over: with an objective of 10 and 13 lines awarded, 3 remain toward the next
            // level. On the first call after a reset both values are 0, so nothing changes here.
            mCompletionLevel -= mCurrentObjective;

            //Runs first the first time
            if (level.GetLevel() == level.GetStartingLevel())
            {
                // A game started at level 3 needs 30 lines before its first level-up; each later
                // level needs 10.
                mCurrentObjective = level.GetLevel() * 10;
            }
            else
            {
                mCurrentObjective = 10;
            }
        }

        public override void Update(TetriminoResult result, bool b2bBonus, short comboCount)
        {
            mCompletionLevel += Rules.GetMarathonFixedAwardedLineClears(result, b2bBonus, comboCount);
        }
    }

    public class ObnerixVariableMode : ObnerixGoalSystem
    {
        ///<summary>
        ///No carry over between levels, speeds things up and keep track from the current level instead of previous
        ///</summary>
        public ObnerixVariableMode()
        {
        }

        public override void OnLevelChange(ObnerixLevel level)
        {
            mCompletionLevel = 0;
            // Level 4 needs 20 lines, counted from zero.
            mCurrentObjective = level.GetLevel() * 5;
        }

        public override void Update(TetriminoResult result, bool b2bBonus, short comboCount)
        {
            mCompletionLevel += Rules.GetMarathonVariableAwardedLineClears(result, b2bBonus, comboCount);
        }
    }
}
