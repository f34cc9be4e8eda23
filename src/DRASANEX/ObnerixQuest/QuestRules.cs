/*
 * Maps the stack-line count to the fall time per row.
 */
using UnityEngine;
using DRASANEX.ObnerixCore;

namespace DRASANEX.ObnerixQuest
{
    public class QuestRules {
        public static int GetFallingTimePerRow(int stackLines) {
            // 0 lines give 2000 and 6 give 400; 8 falls under the 0.1 floor, giving 200.
            float coeff = (10f - stackLines) * (12f - stackLines) / 120f;
            if (coeff < 0.1f) {
                coeff = 0.1f;
            }
            return (int)(2000f * coeff);
        }
    }
}
