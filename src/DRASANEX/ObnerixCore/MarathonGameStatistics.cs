namespace DRASANEX.ObnerixCore
{
    /**
    * Game statistics for our Marathon game mode.
    */
    public class MarathonGameStatistics : GameStatistics
    {
        /**
        * The statistics array.
        **/
        protected int[] mMarathonStats = new int[(int)MarathonStatsEnum.Id.end];

        /**
        * Determines if the player is currently in a combo streak.
        * A combo streak ends when the player do not clear any line.
        */
        protected bool mIsInAComboStreak;

        /**
         * The starting level of the game.
        */
        protected int mStartingLevel;

        /**
        * Default ctor.
        */
        public MarathonGameStatistics() : base()
        {
            // Reset is virtual, so an override in a derived class runs here before that class's
            // own constructor body.
            this.Reset();
        }

        /**
        * Retrieves the number of cleared lines.
        *
        * @return the number of cleared lines.
        **/
        public override int GetClearedLines()
        {
            return this.mMarathonStats[(int)MarathonStatsEnum.Id.clearedLines];
        }

        /**
        * Sets the number of cleared lines awarded by the
        * T-Club Spinathon as a bonus.
        * @param lineBonus - the line bonus.
        **/
        public void SetClearedLinesTClubBonus(int lineBonus)
        {
            // This overwrites the bonus rather than adding to it. The cleared-lines total does not
            // include it.
            this.mMarathonStats[(int)MarathonStatsEnum.Id.linesBonusFromTClub] = lineBonus;
        }

        /**
        * Retrieves the number of cleared lines awarded by the
        * T-Club Spinathon as a bonus.
        * @return the number of cleared lines.
        **/
        public int GetClearedLinesTClubBonus()
        {
            return this.mMarathonStats[(int)MarathonStatsEnum.Id.linesBonusFromTClub];
        }

        /**
        * Retrieves the number of back to back.
        *
        * @return the number of back to back.
        */
        public int GetBackToBackCount()
        {
            return this.mMarathonStats[(int)MarathonStatsEnum.Id.backToBack];
        }

        /**
        * Retrieves the number of single cleared.
        *
        * @return the number of single cleared.
        */
        public int GetNumberOfSingle()
        {
            return this.mMarathonStats[(int)MarathonStatsEnum.Id.numberOfSingle];
        }

        /**
        * Retrieves the number of double cleared.
        *
        * @return the number of double cleared.
        */
        public int GetNumberOfDouble()
        {
            return this.mMarathonStats[(int)MarathonStatsEnum.Id.numberOfDouble];
        }

        /**
        * Retrieves the number of triple cleared.
        *
        * @return the number of triple cleared.
        */
        public int GetNumberOfTriple()
        {
            return this.mMarathonStats[(int)MarathonStatsEnum.Id.numberOfTriple];
        }

        /**
        * Retrieves the number of obnerix cleared.
        *
        * @return the number of obnerix cleared.
        */
        public int GetNumberOfObnerix()
        {
            return this.mMarathonStats[(int)MarathonStatsEnum.Id.numberOfObnerix];
        }

        /**
        * Retrieves the number of mini T-Spin.
        *
        * @return the number of mini T-Spin.
        */
        public int GetNumberOfMiniTSpin()
        {
            return this.mMarathonStats[(int)MarathonStatsEnum.Id.numberOfMiniTSpin];
        }

        /**
        * Retrieves the number of single mini T-Spin cleared.
        *
        * @return the number of single mini T-Spin cleared.
        */
        public int GetNumberOfSingleMiniTSpin()
        {
            return this.mMarathonStats[(int)MarathonStatsEnum.Id.numberOfMiniTSpinAndSingle];
        }

        /**
        * Retrieves the number of T-Spin.
        *
        * @return the number of T-Spin.
        */
        public int GetNumberOfTSpin()
        {
            return this.mMarathonStats[(int)MarathonStatsEnum.Id.numberOfTSpin];
        }

        /**
        * Retrieves the number of single T-Spin cleared.
        *
        * @return the number of single T-Spin cleared.
        */
        public int GetNumberOfSingleTSpin()
        {
            return this.mMarathonStats[(int)MarathonStatsEnum.Id.numberOfTSpinAndSingle];
        }

        /**
        * Retrieves the number of double T-Spin cleared.
        *
        * @return the number of double T-Spin cleared.
        */
        public int GetNumberOfDoubleTSpin()
        {
            return this.mMarathonStats[(int)MarathonStatsEnum.Id.numberOfTSpinAndDouble];
        }

        /**
        * Retrieves the number of triple T-Spin cleared.
        *
        * @return the number of triple T-Spin cleared.
        */
        public int GetNumberOfTripleTSpin()
        {
            return this.mMarathonStats[(int)MarathonStatsEnum.Id.numberOfTSpinAndTriple];
        }

        /**
        * Retrieves the number of T-Spin in general.
        *
        * @return the number of T-Spin in general.
        */
        public int GetTotalTSpin()
        {
            return this.mMarathonStats[(int)MarathonStatsEnum.Id.numberOfTotalTSpins];
        }

        /**
        * Retrieves the number of points.
        *
        * @return the number of points.
        */
        public int GetPoints()
        {
            return this.GetMarathonStats(MarathonStatsEnum.Id.points);
        }

        /**
        * Retrieves the number of endless points.
        *
        * @return the number of endless points.
        */
        public int GetEndLessPoints()
        {
            return this.GetMarathonStats(MarathonStatsEnum.Id.endlessPoints);
        }

        /**
        * Retrieves the level reached.
        *
        * @return the level reached.
        */
        public int GetLevelReached()
        {
            return this.GetMarathonStats(MarathonStatsEnum.Id.level);
        }

        /**
        * Retrieves the game duration in seconds.
        *
        * @return the duration.
        */
        public int GetGameDuration()
        {
            return this.GetMarathonStats(MarathonStatsEnum.Id.gameDurationInSec);
        }

        /**
        * Retrieves the starting level of the game.
        *
        * @return the starting level of the game.
        */
        public int GetStartingLevel()
        {
            return this.mStartingLevel;
        }

        /**
        * Retrieves the combo count.
        *
        * @return the combo count.
        */
        public int GetComboCount()
        {
            return this.GetMarathonStats(MarathonStatsEnum.Id.comboCount);
        }

        /**
        * Retrieves the max combo streak.
        *
        * @return the max combo strea.
        */
        public int GetMaxComboStreak()
        {
            return this.GetMarathonStats(MarathonStatsEnum.Id.maxComboStreak);
        }

        /**
        * @brief Retrieves a statistics related to our Marathon mode.
        *
        * @param id the type of statistic to retrieve.
        *
        * @return the stat corresponding to given parameters.
        */
        public int GetMarathonStats(MarathonStatsEnum.Id id)
        {
            int result = 0;

            // An invalid id returns 0 instead of throwing, so callers cannot tell it apart from a
            // stat that is really zero.
            if (MarathonStatsEnum.IsValid(id))
            {
                result = this.mMarathonStats[(int)id];
            }

            return result;
        }

        /**
        * Updates the game statistics.
        *
        * @param moveInfo - information related to the last locked tetrimino.
        * @param points - the current amount of points.
        * @param currentLevel - current game level.
        **/
        public override void Update (TetriminoLockedDownInfo moveInfo, int points, int currentLevel = 1)
        {
            // Keep track of number of cleared lines
            this.mMarathonStats[(int)MarathonStatsEnum.Id.clearedLines] 
                += moveInfo.GetTetriminoResult().mLineClearedCount;

            // Was it a back to back action?
            this.mMarathonStats[(int)MarathonStatsEnum.Id.backToBack] 
                = moveInfo.IsABackToBackMove() ? this.mMarathonStats [(int)MarathonStatsEnum.Id.backToBack] + 1 : this.mMarathonStats[(int)MarathonStatsEnum.Id.backToBack];

            // Was the Tetromino locked due to a cascade effect?
            if (moveInfo.GetCascadeLevel() != 0)
            {
                // Cascade lines are also added to the cleared-lines total above, so this count is
                // always a subset of that total.
                this.mMarathonStats[(int)MarathonStatsEnum.Id.linesFromCascade] 
                    += moveInfo.GetTetriminoResult().mLineClearedCount;
            }

            // Update various stats
            this.UpdateMoveStats(moveInfo.GetTetriminoResult());

            // Starting level
            if (this.mStartingLevel == -1)
            {
                // The -1 left by Reset marks "not yet set", so only the level passed to the first
                // update after a reset is kept as the starting level.
                this.mStartingLevel = currentLevel;
            }

            // This adds to a running total, so each call's points value is summed into it. Two
            // calls with 100 and 40 leave 140.
            this.mMarathonStats[(int)MarathonStatsEnum.Id.endlessPoints] += points;
            this.mMarathonStats[(int)MarathonStatsEnum.Id.points] = points;
            // Level is overwritten on every move, so it holds the latest level passed in rather
            // than the highest.
            this.mMarathonStats[(int)MarathonStatsEnum.Id.level] = currentLevel;

            // Combo handling
            if(!this.mIsInAComboStreak
                && moveInfo.GetComboCount() > 0)
            {
                // This counts streaks started, not combo steps. Combo counts 0, 1, 2, 0, 1 over
                // five moves give a combo count of 2 and a max combo streak of 2.
                this.mIsInAComboStreak = true;
                this.mMarathonStats[(int) MarathonStatsEnum.Id.comboCount]++;
            }
                
            // This runs after the start check, so one move cannot both open and close a streak.
            // Only a move reporting a combo of zero ends the streak.
            if(this.mIsInAComboStreak
                && (moveInfo.GetComboCount() == 0))
            {
                this.mIsInAComboStreak = false;
            }

            // The peak is compared with the raw combo count of each move, whether or not a streak
            // was just opened.
            if(moveInfo.GetComboCount() > this.GetMarathonStats(MarathonStatsEnum.Id.maxComboStreak))
            {
                this.mMarathonStats[(int)MarathonStatsEnum.Id.maxComboStreak] = moveInfo.GetComboCount();
            }
        }

        /**
        * Override - notifies the game statistics that a Tetromino has been locked.
        **/
        public override void OnTetriminoLocked()
        {
            // Nothing to do
        }

        /**
         * Override - notifies the game statistics that a cascade effect has been completed.
         **/
        public override void OnCascadeDone()
        {
            // Nothing to do!
        }

        /**
        * Notifies the game statistics that the game has ended.
        *
        * @param gameDurationMs - the exact duration of the game, in milliseconds.
        **/
        public override void OnEndOfGame(int gameDurationMs)
        {
            // From MS to seconds
            this.mMarathonStats[(int)MarathonStatsEnum.Id.gameDurationInSec] = gameDurationMs / 1000;
        }

        /**
        * Reset the game statistics.
        */
        public override void Reset()
        {
            for(int i = 0; i < (int) MarathonStatsEnum.Id.end; i++)
            {
                this.mMarathonStats[i] = 0;
            }

            this.mIsInAComboStreak = false;

            // -1 is the sentinel that the next update replaces with the current level.
            this.mStartingLevel = -1;
        }

        /**
         * Deep copy of statistics.
         */
        public virtual void Copy (MarathonGameStatistics other)
        {
            // Only the stat array and the streak flag are copied. The starting level of this
            // instance stays as it was.
            for (int i = 0; i < (int)MarathonStatsEnum.Id.end; i++)
            {
                this.mMarathonStats[i] = other.mMarathonStats[i];
            }

            this.mIsInAComboStreak = other.mIsInAComboStreak;
        }

        /**
        * Protected method to check if a given stat is a maximum values.
        * If true, only values with greater value that this stat are to be compared.
        *
        * @param id the id to test.
        * @return true if it is a maximum value, false otherwise.
        */
        protected virtual bool IsAMaximumStats(MarathonStatsEnum.Id id)
        {
            bool result = false;

            // Only level and maxComboStreak report true. Every other id reports false.
            switch (id)
            {
                case MarathonStatsEnum.Id.level:
                case MarathonStatsEnum.Id.maxComboStreak:
                    result = true;
                    break;
            }

            return result;

        }

        /**
        * Updates various stats related to Marathon mode.
        *
        * @param result - current move info.
        */
        private void UpdateMoveStats(TetriminoResult result)
        {
            // A four-line clear counts as a obnerix whatever its rotation move, so it never adds to
            // any spin counter.
            if(result.mLineClearedCount == 4)
            {
                ++this.mMarathonStats[(int)MarathonStatsEnum.Id.numberOfObnerix];
            }
            else if(result.mLineClearedCount == 3)
            {
                // Only a full T-spin gets its own triple or double counter. A mini T-spin that
                // clears two or three lines falls through and counts as a plain clear.
                if (result.mRotationSpecialMove == RotationSpecialMove.Type.tSpin)
                {
                    ++this.mMarathonStats[(int)MarathonStatsEnum.Id.numberOfTotalTSpins];
                    ++this.mMarathonStats[(int)MarathonStatsEnum.Id.numberOfTSpinAndTriple];
                }
                else
                {
                    ++this.mMarathonStats[(int)MarathonStatsEnum.Id.numberOfTriple];
                }
            }
            else if(result.mLineClearedCount == 2)
            {
                if (result.mRotationSpecialMove == RotationSpecialMove.Type.tSpin)
                {
                    ++this.mMarathonStats[(int)MarathonStatsEnum.Id.numberOfTotalTSpins];
                    ++this.mMarathonStats[(int)MarathonStatsEnum.Id.numberOfTSpinAndDouble];
                }
                else
                {
                    ++this.mMarathonStats[(int)MarathonStatsEnum.Id.numberOfDouble];
                }
            }
            else if(result.mLineClearedCount == 1)
            {
                // A single is the only clear size with a separate mini T-spin counter.
                if (result.mRotationSpecialMove == RotationSpecialMove.Type.tSpin)
                {
                    ++this.mMarathonStats[(int)MarathonStatsEnum.Id.numberOfTotalTSpins];
                    ++this.mMarathonStats[(int)MarathonStatsEnum.Id.numberOfTSpinAndSingle];
                }
                else if(result.mRotationSpecialMove == RotationSpecialMove.Type.miniTSpin)
                {
                    ++this.mMarathonStats[(int)MarathonStatsEnum.Id.numberOfTotalTSpins];
                    ++this.mMarathonStats[(int)MarathonStatsEnum.Id.numberOfMiniTSpinAndSingle];
                }
                else 
                {
                    ++this.mMarathonStats[(int)MarathonStatsEnum.Id.numberOfSingle];
                }
            }
            else if(result.mRotationSpecialMove == RotationSpecialMove.Type.miniTSpin)
            {
                // Each spin counter is raised together with the total, so the total equals the sum
                // of all spin counters. A move that clears no lines and has no spin changes
                // nothing here.
                ++this.mMarathonStats[(int)MarathonStatsEnum.Id.numberOfTotalTSpins];
                ++this.mMarathonStats[(int)MarathonStatsEnum.Id.numberOfMiniTSpin];
            }
            else if(result.mRotationSpecialMove == RotationSpecialMove.Type.tSpin)
            {
                ++this.mMarathonStats[(int)MarathonStatsEnum.Id.numberOfTotalTSpins];
                ++this.mMarathonStats[(int)MarathonStatsEnum.Id.numberOfTSpin];
            }
        }

        /** STATIC METHODS **/
        public static bool operator ==(MarathonGameStatistics mine, MarathonGameStatistics other)
        {
            bool equals = true;

            // The loop stops at the first differing entry. The streak flag is still compared
            // afterward.
            for (int i = 0; (i < (int)MarathonStatsEnum.Id.end) && (equals != false); i++)
            {
                equals &= (mine.mMarathonStats[i] == other.mMarathonStats[i]);
            }

            equals &= (mine.mIsInAComboStreak == other.mIsInAComboStreak);

            return equals;
        }

        /** STATIC METHODS **/
        public static bool operator !=(MarathonGameStatistics mine, MarathonGameStatistics other)
        {
            return !(mine == other);
        }

        /** STATIC METHODS **/
        public static bool operator <(MarathonGameStatistics mine, MarathonGameStatistics other)
        {
            // Ordering looks only at the points entry. Two instances can be neither less nor
            // greater and still differ under ==.
            return (mine.GetMarathonStats(MarathonStatsEnum.Id.points) < other.GetMarathonStats(MarathonStatsEnum.Id.points));
        }

        /** STATIC METHODS **/
        public static bool operator >(MarathonGameStatistics mine, MarathonGameStatistics other)
        {
            return (mine.GetMarathonStats(MarathonStatsEnum.Id.points) > other.GetMarathonStats(MarathonStatsEnum.Id.points));
        }

    } // EOF MarathonGameStatistics
} // DRASANEX.ObnerixCore
