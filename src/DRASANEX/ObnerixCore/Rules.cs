/*
 * Supplies static game timing and marathon scoring rules. Most timing getters return fixed values
 * whatever level they are given, while the one-touch drop time comes from the designer constants
 * manager. Marathon goal points for a locked piece are built from a move-type base
 * (GetMarathonGoalPoints or GetMarathonTSpinGoalPoints), a back-to-back half bonus and
 * GetComboGoalPoints; the fixed variant counts cleared lines only.
 */
namespace DRASANEX.ObnerixCore
{
    public class Rules
    {
        public Rules() { }

        /// <summary>
        /// The level argument is ignored; every level falls at 2000 ms per row, and the first
        /// assignment of 0 is overwritten.
        /// </summary>
        public static int GetFallingTimePerRow(int level)
        {
            int delayPerRow = 0;
            delayPerRow = 2000;
            return delayPerRow;
        }

        public static  int GetOneTouchFallingTimePerRow(int level)
        {
            return DesignerConstants.DesignerConstantsManager.Get().GetOneTouchDropTimer();
        }

        /// <summary>
        /// Scales a 0 to 100 percentage onto at most 40 points, rounding down: 55 gives 40 * 55 /
        /// 100 = 22, and anything outside the range gives 0.
        /// </summary>
        public static int GetOneTouchScoreBonusForTouchGhost(int percentage)
        {
            int bonus = 0;

            if (percentage >= 0 && percentage <= 100)
            {
                float bonusFloat = 40f * percentage / 100f;
                bonus = (int)System.Math.Floor(bonusFloat);
            }

            return bonus;
        }

        public static int GetLockTime(int level)
        {
            return 2000;
        }

        public static int GetLockMoveCount()
        {
            return 15;
        }

        // 1row = 1/20th cell
        public static int GetSoftDropDivisor()
        {
            return 20;
        }

        public static int GetMoveDelayTime()
        {
            return 300;
        }

        public static int GetCountDownTime()
        {
            return 3000;
        }

        public static int GetReticleMovingSpeed()
        {
            return 1000;
        }

        public static int GetMarathonNumLevels()
        {
            return 15;
        }

        /// <summary>
        /// Grows by five lines per level, so level 3 needs 15; no upper bound is applied here.
        /// </summary>
        public static int GetMarathonNumLinesToClear(int level)
        {
            return level * 5;
        }

        /// <summary>
        /// Goal points for one locked piece: base points from the move type, plus half again for
        /// back-to-back when lines were cleared, plus the combo points. Example: a back-to-back
        /// Obnerix scores 8 + (8 &gt;&gt; 1) = 12, and a combo count of 10 adds 4, for 16.
        /// </summary>
        public static int GetMarathonVariableAwardedLineClears(TetriminoResult result, bool b2bBonus, short comboCount)
        {
            int awardedLineClears = 0;
            switch (result.mRotationSpecialMove)
            {
                case RotationSpecialMove.Type.invalid:
                    awardedLineClears = GetMarathonGoalPoints(result.mLineClearedCount);
                    break;
                case RotationSpecialMove.Type.miniTSpin:
                    // A mini T-Spin scores the integer value of LineClearMove.Type.typeDouble when
                    // it clears any line and of typeSingle when it clears none; rotation types not
                    // listed in this switch leave the base at 0.
                    awardedLineClears = (result.mLineClearedCount != 0) ? (int)LineClearMove.Type.typeDouble : (int)LineClearMove.Type.typeSingle;
                    break;
                case RotationSpecialMove.Type.tSpin:
                    awardedLineClears = GetMarathonTSpinGoalPoints(result.mLineClearedCount);
                    break;
            }



            // The shift halves and rounds down, so a triple's base of 5 becomes 5 + 2 = 7; a move
            // that clears no lines gets no bonus even with b2bBonus set.
            if (b2bBonus && result.mLineClearedCount > 0)
            {
                awardedLineClears += awardedLineClears >> 1;
            }

            awardedLineClears += GetComboGoalPoints(comboCount);

            return awardedLineClears;
        }

        /// <summary>
        /// Below 10 the combo count is halved with rounding down, so 7 gives 3 and 9 gives 4;
        /// exactly 10 gives 4 and anything above 10 caps at 5.
        /// </summary>
        public static short GetComboGoalPoints(short comboCount)
        {
            short comboGoalPoints = 0;
            if (comboCount < 10)
            {
                comboGoalPoints = (short)( comboCount >> 1 );
            }
            else if (comboCount == 10)
            {
                comboGoalPoints = 4;
            }
            else
            {
                comboGoalPoints = 5;
            }
            return comboGoalPoints;
        }

        /// <summary>
        /// Has no case for typeObnerix, so that count, like any value outside the four listed
        /// members, returns -1.
        /// </summary>
        public static int GetMarathonTSpinGoalPoints(int nbLines)
        {
            int points = -1;
            switch ((LineClearMove.Type)nbLines)
            {
                case LineClearMove.Type.typeFirst: points = 4; break;
                case LineClearMove.Type.typeSingle: points = 8; break;
                case LineClearMove.Type.typeDouble: points = 12; break;
                case LineClearMove.Type.typeTriple: points = 16; break;
                default: break;
            }

            return points;
        }

        /// <summary>
        /// Returns -1 for any line count above a Obnerix or below zero, and that -1 then goes into
        /// the awarded total unchanged.
        /// </summary>
        public static int GetMarathonGoalPoints(int nbLines)
        {
            int points = -1;
            switch ((LineClearMove.Type)nbLines)
            {
                case LineClearMove.Type.typeFirst: points = 0; break;
                case LineClearMove.Type.typeSingle: points = 1; break;
                case LineClearMove.Type.typeDouble: points = 3; break;
                case LineClearMove.Type.typeTriple: points = 5; break;
                case LineClearMove.Type.typeObnerix: points = 8; break;
                default: break;
            }

            return points;
        }

        /// <summary>
        /// Counts only the cleared lines: b2bBonus and comboCount do not change the result, so a
        /// double is worth 2 whatever the combo.
        /// </summary>
        public static int GetMarathonFixedAwardedLineClears(TetriminoResult result, bool b2bBonus, short comboCount)
        {
            int awardedLineClears = result.mLineClearedCount;
            return awardedLineClears;
        }
    };
}
