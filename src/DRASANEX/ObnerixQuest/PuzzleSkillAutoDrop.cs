/*
 * Skill type that passes its effect type, id, attribute and engine to the base and overrides
 * nothing, so every base default applies.
 */
using UnityEngine;
using static DRASANEX.ObnerixCommon.ObnerixUtils;
using DRASANEX.ObnerixCore;

namespace DRASANEX.ObnerixQuest
{
    public class PuzzleSkillAutoDrop : PuzzleSkillBase
    {
        public PuzzleSkillAutoDrop(SkillData.Info info, int attribute, QuestEngine engine)
            : base (info.effectType1, info.skillId, attribute, engine)
        {
        }
    }
}
