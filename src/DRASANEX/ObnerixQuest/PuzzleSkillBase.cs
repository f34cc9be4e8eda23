/*
 * Defines the shared skill object that subclasses extend, along with three small data carriers
 * used in skill messaging and effects. PuzzleSkillBase holds the skill's id, type and attribute,
 * the engine and its matrix, a done flag and a turn counter. Every hook is a no-op or returns the
 * puzzle-skill state, so a subclass overrides only the hooks it needs. The constructors that take
 * an engine read the matrix from it once, at construction.
 */
using UnityEngine;
using static DRASANEX.ObnerixCommon.ObnerixUtils;
using DRASANEX.ObnerixCore;

namespace DRASANEX.ObnerixQuest
{
    public class PuzzleSkillGenInfo
    {
        public int skillId = 0;
        public int skillAttr = 0;

        public PuzzleSkillGenInfo()
        {
            skillId = 0;
            skillAttr = 0;
        }

        public PuzzleSkillGenInfo(int id, int attr)
        {
            skillId = id;
            skillAttr = attr;
        }
    }

    /// <summary>
    /// Message payload that pairs a skill type number with an untyped data object.
    /// PuzzleSkillArrangement sends one carrying sprite data.
    /// </summary>
    public class PuzzleSkillEffectInfo
    {
        public int skillType = 0;
        public object skillData = null;

        public PuzzleSkillEffectInfo()
        {
            skillType = 0;
            skillData = null;
        }

        public PuzzleSkillEffectInfo(int type, object data)
        {
            skillType = type;
            skillData = data; 
        }

        /// <summary>
        /// Casts the enum to int so both typed constructors fill the same field.
        /// </summary>
        public PuzzleSkillEffectInfo(SkillData.SkillType type, object data) : this((int)type, data)
        {
        }
    }

    /// <summary>
    /// Tint description for a dropping piece; the parameterless constructor leaves skillType at 0.
    /// </summary>
    public class DropTetriminoEffectInfo
    {
        public bool enable = false;
        public Color effectColor = Color.white;
        public int skillType = 0;

        public DropTetriminoEffectInfo()
        {
            enable = false;
            effectColor = Color.white;
        }

        public DropTetriminoEffectInfo(bool isEnable, Color color, int type)
        {
            enable = isEnable;
            effectColor = color;
            skillType = type;
        }
    }

    public class PuzzleSkillBase
    {
        protected int mId;
        protected QuestEngine mEngine;
        protected QuestMatrix mMatrix;
        protected bool mIsDone;
        protected SkillData.SkillType mType;
        protected int mAttribute;
        protected int mTurnCount;

        /// <summary>
        /// Leaves mEngine unset and marks the type as Invalid_e with attribute -1 until
        /// SetSkillParam assigns them.
        /// </summary>
        public PuzzleSkillBase()
        {
            mId = 0;
            mMatrix = null;
            mIsDone = false;
            mType = SkillData.SkillType.Invalid_e;
            mAttribute = -1;
            mTurnCount = 0;
        }

        public PuzzleSkillBase(SkillData.SkillType type, int id, int attribute, QuestEngine engine)
            : this((int)type, id, attribute, engine)
        {
        }

        /// <summary>
        /// The engine must be non-null because its Matrix is read and cast to QuestMatrix; a matrix
        /// of another type makes the cast throw.
        /// </summary>
        public PuzzleSkillBase(int type, int id, int attribute, QuestEngine engine)
        {
            mId = id;
            mEngine = engine;
            mMatrix = (QuestMatrix)engine.Matrix;
            mIsDone = false;
            mType = (SkillData.SkillType)type;
            mAttribute = attribute;
            mTurnCount = 0;
        }

        public virtual void Destruct()
        {
        }

		public virtual void Initialize()
		{
		}

        public virtual void Process(int deltaTimeMs)
        {
        }

        /// <summary>
        /// Staying in the puzzle-skill state keeps the skill running; subclasses return another
        /// state to hand control back.
        /// </summary>
        public virtual ObnerixCore.ObnerixCore.State UpdateState(int deltaTimeMs)
        {
            return ObnerixCore.State.statePuzzleSkill;
        }

        /// <summary>
        /// スキルタイプを返す
        /// </summary>
        public SkillData.SkillType Type
        {
            get { return mType; }
        }

        /// <summary>
        /// スキルIDを返す
        /// </summary>
        public int Id
        {
            get { return mId; }
        }

        /// <summary>
        /// スキルの属性を返す
        /// </summary>
        public int Attribute
        {
            get { return mAttribute; }
        }

        /// <summary>
        /// スキルが発動した手番数を返す
        /// </summary>
        public int TurnCount
        {
            get { return mTurnCount; }
        }

        /// <summary>
        /// スキルは完了したか
        /// </summary>
        public bool IsDone
        {
            get { return mIsDone; }
            // The public setter lets a subclass end itself, as PuzzleSkillArrangement does.
            set { mIsDone = value; }
        }

		/// <summary>
		/// FallingState落とした後に呼ばれます。
		/// </summary>
		public virtual void DropCountUp()
		{
		}

		/// <summary>
		/// PuzzleMainLoopでターンが回ってきた時に呼ばれます。
		/// </summary>
		public virtual void TurnCountUp()
		{
		}

        public virtual bool IsApplyEnd()
        {
            return false;
        }

        /// <summary>
        /// スキル情報をセットする
        /// </summary>
        public virtual void SetSkillParam(SkillData.Info info, int attribute)
        {
            mId = info.skillId;
            mType = (SkillData.SkillType)info.effectType1;
            mAttribute = attribute;
        }

        /// <summary>
        /// スキルの発動
        /// </summary>
        /// <param name="param">パラメータ</param>
        /// <returns>Matrixを処理するステート</returns>
        public virtual ObnerixCore.ObnerixCore.State StartApplying(object param = null)
        {
            return ObnerixCore.State.statePuzzleSkill;
        }

        /// <summary>
        /// スキルの停止用コールバック
        /// </summary>
        public virtual void StopApplying()
        {
        }

        /// <summary>
        /// 途中から実行用：dataはそれぞれのスキルで固有の値です
        /// </summary>
        /// <param name="data">スキル固有のデータ</param>
        public virtual void Resume(object data)
        {
        }
    }
}
