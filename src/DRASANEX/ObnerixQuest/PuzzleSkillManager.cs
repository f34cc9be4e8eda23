/*
 * Tracks the puzzle skills that are active in a quest battle and steps them through play.
 * SkillOnPuzzle looks up a skill by id and sorts its first effect type into a group with
 * GetPuzzleSkillGroup. It then stores the object the factory builds in one of three places: the
 * current slot that UpdateSkill runs frame by frame, one of the single slots (generate, queue,
 * eliminate, field, locked), or one of three tables keyed by skill type. Completion messages from
 * the engine advance drop counters and line-complete messages advance turn counters, and table
 * entries that report done are swept out. The engine pulls slot skills through the Exec methods,
 * ApplyLockedSkill and ReturnFieldSkill. Save writes each unfinished skill into a play-info
 * record, and Load rebuilds skills from such a record through the factory.
 */
using System;
using System.Collections.Generic;
using DRASANEX.ObnerixCore;
using DRASANEX.Messaging;

namespace DRASANEX.ObnerixQuest
{
    using ObnerixCore = DRASANEX.ObnerixCore.ObnerixCore;

    /// <summary>
    /// Lifecycle: construct with the engine, call Initialize to register the message handlers, and
    /// call Destruct to destroy the skills and unregister. As an IHandler it receives the
    /// registered messages through HandleMessage.
    /// </summary>
    public class PuzzleSkillManager : IHandler
    {
        /// <summary>
        /// パズルスキルのエフェクトの種類(PuzzleSkillEffectInfo.skillType). ミノのスプライトを飛ばすのは
        /// MinoSpriteManager.Type.Normal と同じ.
        /// </summary>
        public static class PuzzleSkillType
        {
            public const int SPAWN_SPRITE = (int)MinoSpriteManager.Type.Normal;
        }

        /// <summary>
        /// Engine that supplies the matrix, tetrimino manager, touch mode and AI move selector, and
        /// is passed to each skill the factory builds. Destruct sets it to null, so methods that
        /// use it afterwards throw NullReferenceException.
        /// </summary>
        private QuestEngine mEngine;

        /// <summary>
        /// Skill that UpdateSkill drives frame by frame. It can be a one-time skill, a new field
        /// skill, the eliminate skill after ExecEliminateSkill (then also held in mEliminateSkill),
        /// the locked skill after ApplyLockedSkill, or the field skill moved over by
        /// ReturnFieldSkill.
        /// </summary>
        private PuzzleSkillBase mCurrentSkill;
        /// <summary>
        /// Skill that picks the next tetrimino type; ExecGenerateSkill reads it and clears the slot
        /// once it reports done.
        /// </summary>
        private PuzzleSkillBase mGenerateSkill;
        /// <summary>
        /// Skill that builds tetriminos through IQueueSkill.Generate in ExecQueueSkill; cleared
        /// there once it reports done.
        /// </summary>
        private PuzzleSkillBase mQueueSkill;
        /// <summary>
        /// Skill that waits for a line clear; ExecEliminateSkill hands it the clear info, and
        /// DropCountUP counts its drops and empties the slot when it reports done.
        /// </summary>
        private PuzzleSkillBase mEliminateSkill;
        /// <summary>
        /// Field skill that resized the matrix; TurnCountUP counts it per turn and ReturnFieldSkill
        /// moves it to the current slot.
        /// </summary>
        private PuzzleSkillBase mFieldSkill;
        /// <summary>
        /// Skill held while a piece is placed; SkillOnPuzzle starts it with StartApplying and
        /// ApplyLockedSkill moves it to the current slot.
        /// </summary>
        private PuzzleSkillBase mLockedSkill;

        /// <summary>
        /// Per-type tables that hold at most one entry per SkillData.SkillType, because a new skill
        /// of a type already present stops and replaces the old entry. Drop-based and enemy entries
        /// are counted on each completion and turn-based ones on each line complete, and
        /// SweepDonePuzzleSkill removes entries that report done.
        /// </summary>
        private Dictionary<SkillData.SkillType, PuzzleSkillBase> mDropBasedSkills;
        private Dictionary<SkillData.SkillType, PuzzleSkillBase> mTurnBasedSkills;
        private Dictionary<SkillData.SkillType, PuzzleSkillBase> mEnemySkills;

        /// <summary>
        /// Starts with every slot empty and every table empty; message handlers are registered
        /// separately by Initialize.
        /// </summary>
        public PuzzleSkillManager(QuestEngine engine)
        {
            mEngine = engine;

            mCurrentSkill = null;
            mGenerateSkill = null;
            mQueueSkill = null;
            mEliminateSkill = null;
            mFieldSkill = null;
            mLockedSkill = null;

            mDropBasedSkills = new Dictionary<SkillData.SkillType, PuzzleSkillBase>();
            mTurnBasedSkills = new Dictionary<SkillData.SkillType, PuzzleSkillBase>();
            mEnemySkills = new Dictionary<SkillData.SkillType, PuzzleSkillBase>();
        }

        /// <summary>
        /// Destroys the held skills before dropping the engine reference. It then unregisters the
        /// same three message IDs that Initialize added, so the server no longer routes them to
        /// HandleMessage on this object.
        /// </summary>
        public virtual void Destruct()
        {
            RemoveAllPuzzleSkill();

            mEngine = null;

            ObnerixCoreMessaging.GetServer().RemoveHandler(this, (int)QuestEngine.MessageID.CMD_QUESTENGINE_COMPLETION);
            ObnerixCoreMessaging.GetServer().RemoveHandler(this, (int)QuestEngine.MessageID.CMD_QUESTENGINE_LINECOMPLETE);
            ObnerixCoreMessaging.GetServer().RemoveHandler(this, (int)QuestEngine.MessageID.CMD_QUESTENGINE_COMPLETION_NO3DELETE);
        }

        /// <summary>
        /// After this runs, the server can route the completion, line-complete and no-3-delete
        /// completion IDs to HandleMessage; Destruct removes the same three.
        /// </summary>
        public void Initialize()
        {
            ObnerixCoreMessaging.GetServer().AddHandler(this, (int)QuestEngine.MessageID.CMD_QUESTENGINE_COMPLETION, false);
            ObnerixCoreMessaging.GetServer().AddHandler(this, (int)QuestEngine.MessageID.CMD_QUESTENGINE_LINECOMPLETE, false);
            ObnerixCoreMessaging.GetServer().AddHandler(this, (int)QuestEngine.MessageID.CMD_QUESTENGINE_COMPLETION_NO3DELETE, false);
        }

        /// <summary>
        /// Routes engine messages to the duration counters. A plain completion goes to DropCountUP
        /// with the message cast to CompletionInfo; if the cast fails, info is null and the drop
        /// still counts. A line complete and a completion without the 3-delete both go to
        /// TurnCountUP. Returns true for these three IDs and false for any other.
        /// </summary>
        public bool HandleMessage(int messageId, object pMessage)
        {
            var ret = false;

            if (messageId == (int)QuestEngine.MessageID.CMD_QUESTENGINE_COMPLETION)
            {
                var info = pMessage as QuestEngine.CompletionInfo;
                DropCountUP(info);
                ret = true;
            }
            else if (messageId == (int)QuestEngine.MessageID.CMD_QUESTENGINE_LINECOMPLETE ||
                     messageId == (int)QuestEngine.MessageID.CMD_QUESTENGINE_COMPLETION_NO3DELETE)
            {
                TurnCountUP();
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Runs the current skill for one frame and returns the state the core should enter next.
        /// With no current skill, or one already done, it returns statePuzzleSkill without calling
        /// the skill. The done check is repeated after UpdateState, so a skill that finishes this
        /// frame is destroyed at once, right after the AI move selector's recycle index is reset.
        /// In that case the returned state is the one from its final UpdateState.
        /// </summary>
        public ObnerixCore.State UpdateSkill(BattleQuest.BattleSendType type, int deltaTimeMs)
        {
            ObnerixCore.State ret = ObnerixCore.State.statePuzzleSkill;

            if (mCurrentSkill != null)
            {
                if (!mCurrentSkill.IsDone)
                {
                    ret = mCurrentSkill.UpdateState(deltaTimeMs);
                }

                if (mCurrentSkill.IsDone)
                {
                    mEngine.GetAIMoveSelector().ResetRecycleIndex();

                    mCurrentSkill.Destruct();
                    mCurrentSkill = null;
                }
            }

            return ret;
        }

        public void Process(int deltaTimeMs)
        {
        }

        /// <summary>
        /// Setting this calls Destruct on the previous skill, so the manager owns whatever is
        /// stored here; assigning null destroys and clears the slot.
        /// </summary>
        public PuzzleSkillBase CurrentSkill
        {
            get { return mCurrentSkill; }
            set
            {
                if (mCurrentSkill != null)
                {
                    mCurrentSkill.Destruct();
                    mCurrentSkill = null;
                }

                mCurrentSkill = value;
            }
        }

        // Blockの配置でスキルを発動出来るかチェック
        public bool CheckSkill(BattleQuest.BattleSendType type)
        {
            var check = false;

            switch (type)
            {
                case BattleQuest.BattleSendType.HeroSkill_e:
                    break;
                default:
                    break;
            }

            return check;
        }

        /// <summary>
        /// The IsApplied checks treat a slot as applied only while it is set and not done; a done
        /// skill left in its slot reads as not applied.
        /// </summary>
        public bool IsAppliedGenerateSkill()
        {
            return mGenerateSkill != null && !mGenerateSkill.IsDone;
        }

        public bool IsAppliedQueueSkill()
        {
            return mQueueSkill != null && !mQueueSkill.IsDone;
        }

        public bool IsAppliedEliminateSkill()
        {
            return mEliminateSkill != null && !mEliminateSkill.IsDone;
        }

        public bool IsAppliedFieldSkill()
        {
            return mFieldSkill != null && !mFieldSkill.IsDone;
        }

        /// <summary>
        /// Unlike IsAppliedFieldSkill, this asks the field skill's own IsApplyEnd rather than
        /// IsDone, and it is false when no field skill is held.
        /// </summary>
        public bool IsApplyEndFieldSkill()
        {
            return mFieldSkill != null && mFieldSkill.IsApplyEnd();
        }

        /// <summary>
        /// True only while a locked skill is waiting and not done; ApplyLockedSkill empties the
        /// slot, which makes this false.
        /// </summary>
        public bool IsLockedSkill
        {
            get
            {
                return mLockedSkill != null && !mLockedSkill.IsDone;
            }
        }

        /// <summary>
        /// Moves the waiting locked skill into the current slot so UpdateSkill runs it, and empties
        /// the locked slot. Returns true when a skill was moved, even one already done, and false
        /// when none was waiting.
        /// </summary>
        public bool ApplyLockedSkill()
        {
            if (mLockedSkill != null)
            {
                mCurrentSkill = mLockedSkill;
                mLockedSkill = null;
                return true;
            }
            else
            {
                mLockedSkill = null;
                return false;
            }
        }

        /// <summary>
        /// Returns the turn-based skill of that type only while it is active; a missing key, a null
        /// entry or a done skill all give null. Done entries stay in the table until TurnCountUP
        /// sweeps them, and this check hides them in between.
        /// </summary>
        public PuzzleSkillBase GetTurnBasedSkillbyType(SkillData.SkillType type)
        {
            PuzzleSkillBase puzzleSkill = null;

            if (mTurnBasedSkills.TryGetValue(type, out puzzleSkill))
            {
                if (puzzleSkill != null)
                {
                    if (!puzzleSkill.IsDone)
                    {
                        return puzzleSkill;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same lookup for the drop-based table; done entries stay until DropCountUP sweeps them
        /// and read here as null.
        /// </summary>
        public PuzzleSkillBase GetDropBasedSkillbyType(SkillData.SkillType type)
        {
            PuzzleSkillBase puzzleSkill = null;

            if (mDropBasedSkills.TryGetValue(type, out puzzleSkill))
            {
                if (puzzleSkill != null)
                {
                    if (!puzzleSkill.IsDone)
                    {
                        return puzzleSkill;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Asks the generate skill for the next tetrimino type and wraps it in a new
        /// sTetriminoInfo. mGenerateSkill must be set and must implement IGenerateSkill, since it
        /// is cast and called directly; IsAppliedGenerateSkill is true only when it is set and not
        /// done. If the skill is done after this draw, it is destroyed and the slot cleared, so the
        /// draw that finishes it still returns its piece.
        /// </summary>
        public sTetriminoInfo ExecGenerateSkill()
        {
            var generator = (IGenerateSkill)mGenerateSkill;

            var type = generator.GetNextTetriminoType();
            var info = new sTetriminoInfo(type);

            if (mGenerateSkill.IsDone)
            {
                mGenerateSkill.Destruct();
                mGenerateSkill = null;
            }

            return info;
        }

        /// <summary>
        /// Has the queue skill build a tetrimino for the given type. It has the same precondition
        /// and end-of-skill cleanup as ExecGenerateSkill: once the skill reports done after this
        /// call, it is destroyed and the slot cleared.
        /// </summary>
        public sTetriminoInfo ExecQueueSkill(TetriminoId.Type type)
        {
            var queue = (IQueueSkill)mQueueSkill;

            var info = queue.Generate(type);

            if (mQueueSkill.IsDone)
            {
                mQueueSkill.Destruct();
                mQueueSkill = null;
            }

            return info;
        }

        /// <summary>
        /// Called with a line clear's info. With no eliminate skill, or one that does not implement
        /// IEliminatedSkill, it returns statePushLineStack. Otherwise the skill receives the clear
        /// info and becomes the current skill for UpdateSkill while also staying in
        /// mEliminateSkill, and statePuzzleSkill is returned.
        /// </summary>
        public ObnerixCore.State ExecEliminateSkill(LineClearInfo info)
        {
            ObnerixCore.State ret = ObnerixCore.State.statePushLineStack;

            if (mEliminateSkill != null)
            {
                // The as-cast gives null for a skill without IEliminatedSkill, which leaves the
                // statePushLineStack result.
                var eliminatedSkill = mEliminateSkill as IEliminatedSkill;
                if (eliminatedSkill != null)
                {
                    eliminatedSkill.Eliminated(info);

                    mCurrentSkill = mEliminateSkill;
                    ret = ObnerixCore.State.statePuzzleSkill;
                }
            }

            return ret;
        }

        /// <summary>
        /// Ends the field skill by calling ReturnToOrigin(0) on it, destroying the current skill
        /// and making the field skill current so UpdateSkill drives it. It then sends the matrix
        /// message and empties the field slot. The slot is cleared only when the skill implements
        /// IFieldSkill. The method returns statePuzzleSkill in every case, even when no field skill
        /// was held.
        /// </summary>
        public ObnerixCore.State ReturnFieldSkill()
        {
            if (mFieldSkill != null)
            {
                var field = mFieldSkill as IFieldSkill;
                if (field != null)
                {
                    field.ReturnToOrigin(0);

                    if (mCurrentSkill != null)
                    {
                        mCurrentSkill.Destruct();
                        mCurrentSkill = null;
                    }

                    mCurrentSkill = mFieldSkill;

                    // Touch play uses the QuestMatrix message ID and other play uses the
                    // ObnerixMatrix one, so the matching matrix handler receives it.
                    int id = (mEngine.TouchMode != SystemMenuOptionSetting.TouchMode.None) ? (int)QuestMatrix.MessageID.CMD_MATRIX_FIELD_SKILL : (int)ObnerixMatrix.MessageID.CMD_MATRIX_FIELD_SKILL;
                    ObnerixCoreMessaging.GetServer().MessageSend(id, null);

                    // Once the slot is empty, TurnCountUP no longer counts this skill; it is held
                    // only as the current skill from here on.
                    mFieldSkill = null;
                }
            }

            return ObnerixCore.State.statePuzzleSkill;
        }

        #region AddSkill

        /// <summary>
        /// Adds a drop-based skill while keeping one per type; a null skill is ignored. If the type
        /// already has an entry, the old skill is stopped when still active, its key removed, and
        /// the new skill started and stored. Remove must come before Add because Dictionary.Add
        /// throws on an existing key. Example: adding a second skill of type T while the first is
        /// active calls StopApplying on the first and StartApplying on the second.
        /// </summary>
        public void AddDropBasePuzzleSkill(SkillData.SkillType type, PuzzleSkillBase puzzleSkill)
        {
            if (puzzleSkill == null)
            {
                return;
            }

            PuzzleSkillBase oldPuzzleSkill = null;
            if (mDropBasedSkills.TryGetValue(type, out oldPuzzleSkill))
            {
                // 同じスキルタイプのものは消す
                if (oldPuzzleSkill != null)
                {
                    if (!oldPuzzleSkill.IsDone)
                    {
                        oldPuzzleSkill.StopApplying();
                    }
                }
                mDropBasedSkills.Remove(type);
                puzzleSkill.StartApplying();
                mDropBasedSkills.Add(type, puzzleSkill);
            }
            else
            {
                puzzleSkill.StartApplying();
                mDropBasedSkills.Add(type, puzzleSkill);
            }
        }

        /// <summary>
        /// Same replace-by-type rule for the turn-based table. SkillOnPuzzle uses it for the
        /// TurnBased group, so casting SlowDrop_e twice stops the first SlowDrop skill if it is not
        /// done and keeps only the second.
        /// </summary>
        public void AddTurnBasePuzzleSkill(SkillData.SkillType type, PuzzleSkillBase puzzleSkill)
        {
            if (puzzleSkill == null)
            {
                return;
            }

            PuzzleSkillBase oldPuzzleSkill = null;
            if (mTurnBasedSkills.TryGetValue(type, out oldPuzzleSkill))
            {
                // 同じスキルタイプのものは消す
                if (oldPuzzleSkill != null)
                {
                    if (!oldPuzzleSkill.IsDone)
                    {
                        oldPuzzleSkill.StopApplying();
                    }
                }
                mTurnBasedSkills.Remove(type);
                puzzleSkill.StartApplying();
                mTurnBasedSkills.Add(type, puzzleSkill);
            }
            else
            {
                puzzleSkill.StartApplying();
                mTurnBasedSkills.Add(type, puzzleSkill);
            }
        }

        /// <summary>
        /// Walks the enum range instead of the dictionary, so entries can be removed safely. A
        /// foreach over the dictionary would throw on Remove. Types outside Status_e..End_e are
        /// never swept, and null values are left in place.
        /// </summary>
        public void SweepDonePuzzleSkill(Dictionary<SkillData.SkillType, PuzzleSkillBase> skills)
        {
            if (skills == null)
            {
                return;
            }

            // The enum variable is stepped as an integer, so any gaps between defined values are
            // visited too and simply miss in TryGetValue.
            for (var type = SkillData.SkillType.Status_e; type <= SkillData.SkillType.End_e; type++)
            {
                PuzzleSkillBase puzzleSkill = null;
                if (skills.TryGetValue(type, out puzzleSkill))
                {
                    if (puzzleSkill != null)
                    {
                        if (puzzleSkill.IsDone)
                        {
                            // 終わっているものは削除
                            puzzleSkill.StopApplying();
                            // Only done entries are removed; StopApplying runs on them first, and
                            // Destruct is not called here, unlike in RemoveAllPuzzleSkill.
                            skills.Remove(type);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Destroys each skill in the three tables and in the current, generate, field, queue and
        /// eliminate slots, then leaves them empty. Each table is cleared after its foreach ends,
        /// because changing a Dictionary inside a foreach over it throws InvalidOperationException.
        /// </summary>
        public void RemoveAllPuzzleSkill()
        {
            foreach (var skill in mDropBasedSkills)
            {
                if (skill.Value != null)
                {
                    skill.Value.Destruct();
                }
            }
            mDropBasedSkills.Clear();

            foreach (var skill in mTurnBasedSkills)
            {
                if (skill.Value != null)
                {
                    skill.Value.Destruct();
                }
            }
            mTurnBasedSkills.Clear();

            foreach (var skill in mEnemySkills)
            {
                if (skill.Value != null)
                {
                    skill.Value.Destruct();
                }
            }
            mEnemySkills.Clear();

            if (mCurrentSkill != null)
            {
                mCurrentSkill.Destruct();
                mCurrentSkill = null;
            }

            if (mGenerateSkill != null)
            {
                mGenerateSkill.Destruct();
                mGenerateSkill = null;
            }

            if (mFieldSkill != null)
            {
                mFieldSkill.Destruct();
                mFieldSkill = null;
            }

            if (mQueueSkill != null)
            {
                mQueueSkill.Destruct();
                mQueueSkill = null;
            }

            if (mEliminateSkill != null)
            {
                mEliminateSkill.Destruct();
                mEliminateSkill = null;
            }
        }

        /// <summary>
        /// Enemy skills follow the same one-per-type replacement: an active old skill is stopped,
        /// its key removed, and the new one started and stored. SkillOnPuzzle adds Darkness_e,
        /// HideNext_e and HoldBan_e skills this way.
        /// </summary>
        public void AddEnemyPuzzleSkill(SkillData.SkillType type, PuzzleSkillBase puzzleSkill)
        {
            if (puzzleSkill == null)
            {
                return;
            }

            PuzzleSkillBase oldPuzzleSkill = null;
            if (mEnemySkills.TryGetValue(type, out oldPuzzleSkill))
            {
                // 同じスキルタイプのものは消す
                if (oldPuzzleSkill != null)
                {
                    if (!oldPuzzleSkill.IsDone)
                    {
                        oldPuzzleSkill.StopApplying();
                    }
                }
                mEnemySkills.Remove(type);
                puzzleSkill.StartApplying();
                mEnemySkills.Add(type, puzzleSkill);
            }
            else
            {
                puzzleSkill.StartApplying();
                mEnemySkills.Add(type, puzzleSkill);
            }
        }

        /// <summary>
        /// Stops one enemy skill (a cleared debuff) and drops it from the dictionary.
        /// </summary>
        public void StopEnemyPuzzleSkill(SkillData.SkillType type)
        {
            PuzzleSkillBase puzzleSkill = null;
            if (mEnemySkills.TryGetValue(type, out puzzleSkill))
            {
                // A missing type does nothing. An existing entry is removed even when it is null
                // or already done, and only an active skill gets StopApplying.
                if (puzzleSkill != null && !puzzleSkill.IsDone)
                {
                    puzzleSkill.StopApplying();
                }
                mEnemySkills.Remove(type);
            }
        }

        /// <summary>
        /// Stops each held enemy skill, done or not, and empties the table. Unlike
        /// RemoveAllPuzzleSkill, it calls StopApplying rather than Destruct. Clear runs after the
        /// loop because the table cannot change during foreach.
        /// </summary>
        public void ClearEnemySkill()
        {
            foreach (var skill in mEnemySkills)
            {
                if (skill.Value != null)
                {
                    skill.Value.StopApplying();
                }
            }
            mEnemySkills.Clear();
        }

        #endregion

        #region PuzzleSkill

        /// <summary>
        /// Turns a skill activation into puzzle-side effects and returns the core state to enter.
        /// An unknown id, a group of Invalid, or a null factory result leaves the default
        /// stateFalling, except in the Field group, where the state from
        /// ChangeCurrentTetriminoForSkill stands. The group comes from effectType1 alone, and that
        /// same value, cast to SkillType, keys the table entries. Example: effectType1 SlowDrop_e
        /// goes to the turn-based table and returns stateFalling; Darkness_e goes to the enemy
        /// table and returns statePause.
        /// </summary>
        public ObnerixCore.State SkillOnPuzzle(PuzzleSkillGenInfo genInfo)
        {
            ObnerixCore.State state = ObnerixCore.State.stateFalling;

            SkillData.Info skill = SkillData.GetSkill(genInfo.skillId);

            if (skill != null)
            {
                switch (GetPuzzleSkillGroup(skill.effectType1))
                {
                    // One-time skills take over at once: the old current skill is destroyed, the
                    // new one is initialized and made current, the matrix field-skill message is
                    // sent, and statePuzzleSkill lets UpdateSkill run it.
                    case PuzzleSkillGroup.OneTime:
                        {
                            var puzzleSkill = PuzzleSkillFactory.CreatePuzzleSkill(skill.effectType1, skill, genInfo.skillAttr, mEngine);
                            if (puzzleSkill != null)
                            {
                                if (mCurrentSkill != null)
                                {
                                    mCurrentSkill.Destruct();
                                    mCurrentSkill = null;
                                }

                                puzzleSkill.Initialize();

                                mCurrentSkill = puzzleSkill;

                                // Same touch-mode choice of matrix message ID as in
                                // ReturnFieldSkill; the message carries no payload.
                                int id = mEngine.TouchMode != SystemMenuOptionSetting.TouchMode.None ? (int)QuestMatrix.MessageID.CMD_MATRIX_FIELD_SKILL : (int)ObnerixMatrix.MessageID.CMD_MATRIX_FIELD_SKILL;
                                ObnerixCoreMessaging.GetServer().MessageSend(id, null);

                                state = ObnerixCore.State.statePuzzleSkill;
                            }
                        }
                        break;

                    // Turn-based skills start applying and wait in the table while play keeps
                    // falling; TurnCountUP advances them.
                    case PuzzleSkillGroup.TurnBased:
                        {
                            var puzzleSkill = PuzzleSkillFactory.CreatePuzzleSkill(skill.effectType1, skill, genInfo.skillAttr, mEngine);
                            if (puzzleSkill != null)
                            {
                                AddTurnBasePuzzleSkill((SkillData.SkillType)skill.effectType1, puzzleSkill);

                                state = ObnerixCore.State.stateFalling;
                            }
                        }
                        break;

                    case PuzzleSkillGroup.Field:
                        {
                            // The current tetrimino is handed to the engine first. Its returned
                            // state is what the method gives back, unless a resize below replaces
                            // it.
                            state = mEngine.ChangeCurrentTetriminoForSkill(mEngine.GetTetriminoManager().GetTetriminoInfo());

                            var puzzleSkill = PuzzleSkillFactory.CreatePuzzleSkill(skill.effectType1, skill, genInfo.skillAttr, mEngine);
                            if (puzzleSkill != null)
                            {
                                // 変わらないパラメータのスキルはリサイズしないように
                                if (mFieldSkill != null && mFieldSkill.Type == puzzleSkill.Type)
                                {
                                    // For the same Type as the held field skill, the held instance
                                    // takes the new parameters and stays in the slot. No resize or
                                    // matrix message happens, and the earlier state is kept. The
                                    // new instance still becomes the current skill below.
                                    mFieldSkill.SetSkillParam(skill, genInfo.skillAttr);
                                }
                                else
                                {

                                    // A first or different field skill resizes the field to the
                                    // matrix's column count and visible row count, and the resize
                                    // decides the state; the matrix must be a QuestMatrix for this
                                    // cast. A skill that is not an IFieldSkill is still stored,
                                    // without a resize.
                                    var field = puzzleSkill as IFieldSkill;
                                    if (field != null)
                                    {
                                        var cols = mEngine.Matrix.GetNumColumns();
                                        var rows = ((QuestMatrix)mEngine.Matrix).GetNumVisibleRows();

                                        state = field.ResizeToSkillField(cols, rows);
                                    }

                                    mFieldSkill = puzzleSkill;

                                    int id = mEngine.TouchMode != SystemMenuOptionSetting.TouchMode.None ? (int)QuestMatrix.MessageID.CMD_MATRIX_FIELD_SKILL : (int)ObnerixMatrix.MessageID.CMD_MATRIX_FIELD_SKILL;
                                    ObnerixCoreMessaging.GetServer().MessageSend(id, null);
                                }

                                // In both branches the new instance replaces the current skill
                                // after Initialize, so in the resize branch the same object sits
                                // in both mFieldSkill and mCurrentSkill.
                                if (mCurrentSkill != null)
                                {
                                    mCurrentSkill.Destruct();
                                    mCurrentSkill = null;
                                }

                                puzzleSkill.Initialize();
                                mCurrentSkill = puzzleSkill;
                            }
                        }
                        break;

                    case PuzzleSkillGroup.Locked:
                        {
                            // Locked skills need a QuestTetriminoManager; with any other manager
                            // nothing happens and stateFalling is returned. The new skill starts
                            // applying at once but becomes current only through ApplyLockedSkill.
                            var manager = mEngine.TetriminoManager as QuestTetriminoManager;
                            if (manager != null)
                            {
                                // Lockedスキルは、毎回新しくスキル効果を作る
                                var puzzleSkill = PuzzleSkillFactory.CreatePuzzleSkill(skill.effectType1, skill, genInfo.skillAttr, mEngine);
                                if (puzzleSkill != null)
                                {
                                    // Locked中にスキルが来たら、前のを消して上書きする
                                    if (mLockedSkill != null)
                                    {
                                        mLockedSkill.StopApplying();
                                    }
                                    mLockedSkill = null;

                                    puzzleSkill.StartApplying();
                                    mLockedSkill = puzzleSkill;
                                }
                            }
                        }
                        break;

                    case PuzzleSkillGroup.Eliminated:
                        {
                            // The eliminate skill must implement IEliminatedSkill. It replaces and
                            // destroys any earlier one, is initialized, and waits for
                            // ExecEliminateSkill while pieces keep falling.
                            var puzzleSkill = PuzzleSkillFactory.CreatePuzzleSkill(skill.effectType1, skill, genInfo.skillAttr, mEngine);
                            if (puzzleSkill != null)
                            {
                                var eliminatedSkill = puzzleSkill as IEliminatedSkill;
                                if (eliminatedSkill != null)
                                {
                                    if (mEliminateSkill != null)
                                    {
                                        mEliminateSkill.Destruct();
                                        mEliminateSkill = null;
                                    }

                                    puzzleSkill.Initialize();

                                    mEliminateSkill = puzzleSkill;

                                    state = ObnerixCore.State.stateFalling;
                                }
                            }
                        }
                        break;

                    case PuzzleSkillGroup.Generate:
                        {
                            // Same pattern for a generate skill, which ExecGenerateSkill then
                            // draws tetrimino types from.
                            var puzzleSkill = PuzzleSkillFactory.CreatePuzzleSkill(skill.effectType1, skill, genInfo.skillAttr, mEngine);
                            if (puzzleSkill != null)
                            {
                                var generateSkill = puzzleSkill as IGenerateSkill;
                                if (generateSkill != null)
                                {
                                    if (mGenerateSkill != null)
                                    {
                                        mGenerateSkill.Destruct();
                                        mGenerateSkill = null;
                                    }

                                    puzzleSkill.Initialize();

                                    mGenerateSkill = puzzleSkill;

                                    state = ObnerixCore.State.stateFalling;
                                }
                            }
                        }
                        break;

                    case PuzzleSkillGroup.Queue:
                        {
                            // A queue skill replaces the earlier one as in the generate case, but
                            // the returned state comes from PrepareTetriminoQueue on the new
                            // skill.
                            var puzzleSkill = PuzzleSkillFactory.CreatePuzzleSkill(skill.effectType1, skill, genInfo.skillAttr, mEngine);
                            if (puzzleSkill != null)
                            {
                                var queueSkill = puzzleSkill as IQueueSkill;
                                if (queueSkill != null)
                                {
                                    if (mQueueSkill != null)
                                    {
                                        mQueueSkill.Destruct();
                                        mQueueSkill = null;
                                    }

                                    puzzleSkill.Initialize();

                                    mQueueSkill = puzzleSkill;

                                    state = queueSkill.PrepareTetriminoQueue();
                                }
                            }
                        }
                        break;

                    case PuzzleSkillGroup.Enemy:
                        {
                            // Enemy skills go into the enemy table under the one-per-type rule and
                            // return statePause.
                            var puzzleSkill = PuzzleSkillFactory.CreatePuzzleSkill(skill.effectType1, skill, genInfo.skillAttr, mEngine);
                            if (puzzleSkill != null)
                            {
                                AddEnemyPuzzleSkill((SkillData.SkillType)skill.effectType1, puzzleSkill);

                                state = ObnerixCore.State.statePause;
                            }
                        }
                        break;

                    default:
                        break;
                }
            }

            return state;
        }

        /// <summary>
        /// Maps a skill type to the way the manager holds it. The listed combat-side types and any
        /// type not named fall to the default and return Invalid, which SkillOnPuzzle ignores.
        /// Examples: MinoChangeT_e is OneTime, MinoChangeMini_e is Queue, MinoChangeBest_e is
        /// Generate and HeavyMino_e is Locked.
        /// </summary>
        private PuzzleSkillGroup GetPuzzleSkillGroup(int type)
        {
            var ret = PuzzleSkillGroup.Invalid;

            switch ((SkillData.SkillType)type)
            {
                case SkillData.SkillType.MinoCrash_e:
                case SkillData.SkillType.MinoRain_e:
                case SkillData.SkillType.ClearTop_e:
                case SkillData.SkillType.MinoChangeT_e:
                case SkillData.SkillType.MinoChangeO_e:
                case SkillData.SkillType.MinoChangeS_e:
                case SkillData.SkillType.MinoChangeZ_e:
                case SkillData.SkillType.MinoChangeJ_e:
                case SkillData.SkillType.MinoChangeL_e:
                case SkillData.SkillType.MinoGravity_e:
                case SkillData.SkillType.BadMinoRain_e:
                case SkillData.SkillType.Meteor_e:
                case SkillData.SkillType.ZigZag_e:
                case SkillData.SkillType.MinoTower_e:
                case SkillData.SkillType.Split_e:
                case SkillData.SkillType.ClearBottom_e:
                case SkillData.SkillType.FixHole_e:
                case SkillData.SkillType.Compressor_e:
                case SkillData.SkillType.ShiftLeft_e:
                case SkillData.SkillType.AutoDrop_e:
                case SkillData.SkillType.Arrangement_e:
                    // 使ったらすぐ消える
                    ret = PuzzleSkillGroup.OneTime;
                    break;

                case SkillData.SkillType.SlowDrop_e:
                    // 持続中はすべてのBlockDropを影響する
                    ret = PuzzleSkillGroup.TurnBased;
                    break;

                case SkillData.SkillType.NarrowArea_e:
                case SkillData.SkillType.WideArea_e:
                    // フィールド
                    ret = PuzzleSkillGroup.Field;
                    break;

                case SkillData.SkillType.HeavyMino_e:
                case SkillData.SkillType.Explosion_e:
                    // 配置かつ発生に依存するスキル
                    ret = PuzzleSkillGroup.Locked;
                    break;

                case SkillData.SkillType.MinoChangeMini_e:
                case SkillData.SkillType.Iaid_e:
                case SkillData.SkillType.Irash_e:
                    // ネクストが変わる
                    ret = PuzzleSkillGroup.Queue;
                    break;

                case SkillData.SkillType.Darkness_e:
                case SkillData.SkillType.HideNext_e:
                case SkillData.SkillType.HoldBan_e:
                    // 持続の間すべてのBlockDropに影響する
                    ret = PuzzleSkillGroup.Enemy;
                    break;

                case SkillData.SkillType.ChainClear_e:
                    // 消したときに発動する
                    ret = PuzzleSkillGroup.Eliminated;
                    break;

                case SkillData.SkillType.MinoChangeBest_e:
                    // 次テトリミノが変わる
                    ret = PuzzleSkillGroup.Generate;
                    break;

                case SkillData.SkillType.ShieldAura_e:
                case SkillData.SkillType.Berserker_e:
                case SkillData.SkillType.DangerClose_e:
                case SkillData.SkillType.Miracle_e:
                case SkillData.SkillType.Aggressive_e:
                case SkillData.SkillType.ObnerixBonus_e:
                case SkillData.SkillType.LateHero_e:
                case SkillData.SkillType.Dummy57_e:
                case SkillData.SkillType.Dummy58_e:
                case SkillData.SkillType.AddDamage_e:
                case SkillData.SkillType.Dummy64_e:
                case SkillData.SkillType.PowerAttack_e:
                case SkillData.SkillType.Sacrifice_e:
                case SkillData.SkillType.MinoStop_e:
                case SkillData.SkillType.ArmorPierceMyAtk_e:
                case SkillData.SkillType.AreaOfEffect_e:
                case SkillData.SkillType.Tank_e:
                    // 戦闘演出に依存するスキル
                default:
                    break;
            }

            return ret;
        }

        #endregion

        #region 効果持続カウント

        /// <summary>
        /// Advances the drop-counted skills by one placed piece; a null info still counts. The
        /// drop-based and enemy tables are counted first and swept afterwards, because removing
        /// entries inside their foreach loops would throw. The eliminate skill is counted only
        /// while active, and its slot is emptied the moment it reports done. If DropCountUp leaves
        /// an enemy skill done, the sweep removes it in the same call.
        /// </summary>
        private void DropCountUP(QuestEngine.CompletionInfo info)
        {
            // CompletionのAutoReleaseは無視
            if (info != null && info.isAutoRelease == 1)
            {
                return;
            }

            // DropBaseなスキル
            if (mDropBasedSkills != null)
            {
                foreach (var skill in mDropBasedSkills)
                {
                    if (skill.Value != null)
                    {
                        skill.Value.DropCountUp();
                    }
                }

                SweepDonePuzzleSkill(mDropBasedSkills);
            }

            // Eliminate
            if (mEliminateSkill != null && !mEliminateSkill.IsDone)
            {
                mEliminateSkill.DropCountUp();

                if (mEliminateSkill.IsDone)
                {
                    mEliminateSkill = null;
                }
            }

            // Enemy
            if (mEnemySkills != null)
            {
                foreach (var skill in mEnemySkills)
                {
                    if (skill.Value != null)
                    {
                        skill.Value.DropCountUp();
                    }
                }

                SweepDonePuzzleSkill(mEnemySkills);
            }
        }

        /// <summary>
        /// Advances turn counts after a line complete or a no-3-delete completion. The field skill
        /// is counted whenever the slot is set, even if done, and is not cleared here; it leaves
        /// the slot through ReturnFieldSkill, SkillOnPuzzle, the FieldSkill setter or
        /// RemoveAllPuzzleSkill. Turn-based entries are counted, then swept once the loop has
        /// ended.
        /// </summary>
        private void TurnCountUP()
        {
            if (mFieldSkill != null)
            {
                mFieldSkill.TurnCountUp();
            }

            if (mTurnBasedSkills != null)
            {
                foreach (var skill in mTurnBasedSkills)
                {
                    if (skill.Value != null)
                    {
                        skill.Value.TurnCountUp();
                    }
                }

                SweepDonePuzzleSkill(mTurnBasedSkills);
            }
        }

        #endregion

        #region Accessor

        /// <summary>
        /// These setters store the value directly, with no Destruct, StopApplying or StartApplying
        /// on either the old or the new skill; Load uses them to put resumed skills in place.
        /// </summary>
        public PuzzleSkillBase GenerateSkill
        {
            get { return mGenerateSkill; }

            set { mGenerateSkill = value; }
        }

        public PuzzleSkillBase QueueSkill
        {
            get { return mQueueSkill; }

            set { mQueueSkill = value; }
        }

        public PuzzleSkillBase EliminateSkill
        {
            get { return mEliminateSkill; }

            set { mEliminateSkill = value; }
        }

        public PuzzleSkillBase FieldSkill
        {
            get { return mFieldSkill; }

            set { mFieldSkill = value; }
        }

        public PuzzleSkillBase LockedSkill
        {
            get { return mLockedSkill; }

            set { mLockedSkill = value; }
        }

        /// <summary>
        /// The tables are returned by reference, so callers that add or remove entries change the
        /// manager's own state; Load fills them this way.
        /// </summary>
        public Dictionary<SkillData.SkillType, PuzzleSkillBase> DropBasedSkills
        {
            get { return mDropBasedSkills; }
        }

        public Dictionary<SkillData.SkillType, PuzzleSkillBase> TurnBasedSkills
        {
            get { return mTurnBasedSkills; }
        }

        public Dictionary<SkillData.SkillType, PuzzleSkillBase> EnemySkills
        {
            get { return mEnemySkills; }
        }

        #endregion

        #region Resume
        // ポーズ時にスキル情報を保存しておく
        public void Save(PuzzleData.ObnerixPlayInfo playInfo)
        {
            // Writes each unfinished skill as type, id, attribute and turn count. A single slot
            // that is empty or done leaves the matching playInfo field as it was. The three lists
            // are always replaced with new lists, which stay empty when nothing is active. Each
            // table entry's Value is read directly, so entries must not be null here.
            if (playInfo == null)
            {
                return;
            }

            // The current skill can be the same object as a slot skill, for example the eliminate
            // skill after ExecEliminateSkill, and is then written in both places.
            if (CurrentSkill != null)
            {
                if (CurrentSkill.IsDone == false)
                {
                    playInfo.currentSkill = new PuzzleData.PuzzleSkillInfo();
                    playInfo.currentSkill.type = (int)CurrentSkill.Type;
                    playInfo.currentSkill.id = CurrentSkill.Id;
                    playInfo.currentSkill.attribute = CurrentSkill.Attribute;
                    playInfo.currentSkill.turn = CurrentSkill.TurnCount;
                }
            }

            // GenerateSkill
            var generateSkill = GenerateSkill;
            if (generateSkill != null)
            {
                if (generateSkill.IsDone == false)
                {
                    playInfo.generateSkill = new PuzzleData.PuzzleSkillInfo();
                    playInfo.generateSkill.type = (int)generateSkill.Type;
                    playInfo.generateSkill.id = generateSkill.Id;
                    playInfo.generateSkill.attribute = generateSkill.Attribute;
                    playInfo.generateSkill.turn = generateSkill.TurnCount;
                }
            }

            var queueSkill = QueueSkill;
            if (queueSkill != null)
            {
                if (queueSkill.IsDone == false)
                {
                    playInfo.queueSkill = new PuzzleData.PuzzleSkillInfo();
                    playInfo.queueSkill.type = (int)queueSkill.Type;
                    playInfo.queueSkill.id = queueSkill.Id;
                    playInfo.queueSkill.attribute = queueSkill.Attribute;
                    playInfo.queueSkill.turn = queueSkill.TurnCount;
                }
            }

            var eliminateSkill = EliminateSkill;
            if (eliminateSkill != null)
            {
                if (eliminateSkill.IsDone == false)
                {
                    playInfo.eliminateSkill = new PuzzleData.PuzzleSkillInfo();
                    playInfo.eliminateSkill.type = (int)eliminateSkill.Type;
                    playInfo.eliminateSkill.id = eliminateSkill.Id;
                    playInfo.eliminateSkill.attribute = eliminateSkill.Attribute;
                    playInfo.eliminateSkill.turn = eliminateSkill.TurnCount;
                }
            }

            var fieldSkill = FieldSkill;
            if (fieldSkill != null)
            {
                if (fieldSkill.IsDone == false)
                {
                    playInfo.fieldSkill = new PuzzleData.PuzzleSkillInfo();
                    playInfo.fieldSkill.type = (int)fieldSkill.Type;
                    playInfo.fieldSkill.id = fieldSkill.Id;
                    playInfo.fieldSkill.attribute = fieldSkill.Attribute;
                    playInfo.fieldSkill.turn = fieldSkill.TurnCount;
                }
            }

            var lockedSkill = LockedSkill;
            if (lockedSkill != null)
            {
                if (lockedSkill.IsDone == false)
                {
                    playInfo.lockedSkill = new PuzzleData.PuzzleSkillInfo();
                    playInfo.lockedSkill.type = (int)lockedSkill.Type;
                    playInfo.lockedSkill.id = lockedSkill.Id;
                    playInfo.lockedSkill.attribute = lockedSkill.Attribute;
                    playInfo.lockedSkill.turn = lockedSkill.TurnCount;
                }
            }

            // Drop
            playInfo.dropSkills = new List<PuzzleData.PuzzleSkillInfo>();
            // Entries are written in the table's enumeration order; Load adds them back keyed by
            // the saved type.
            if (DropBasedSkills != null)
            {
                if (DropBasedSkills.Count > 0)
                {
                    foreach (var skill in DropBasedSkills)
                    {
                        var current = skill.Value;

                        if (current.IsDone == false)
                        {
                            var skillInfo = new PuzzleData.PuzzleSkillInfo();
                            skillInfo.type = (int)current.Type;
                            skillInfo.id = current.Id;
                            skillInfo.attribute = current.Attribute;
                            skillInfo.turn = current.TurnCount;

                            playInfo.dropSkills.Add(skillInfo);
                        }
                    }
                }
            }

            // Turn
            playInfo.turnSkills = new List<PuzzleData.PuzzleSkillInfo>();
            if (TurnBasedSkills != null)
            {
                if (TurnBasedSkills.Count > 0)
                {
                    foreach (var skill in TurnBasedSkills)
                    {
                        var current = skill.Value;

                        if (current.IsDone == false)
                        {
                            var skillInfo = new PuzzleData.PuzzleSkillInfo();
                            skillInfo.type = (int)current.Type;
                            skillInfo.id = current.Id;
                            skillInfo.attribute = current.Attribute;
                            skillInfo.turn = current.TurnCount;

                            playInfo.turnSkills.Add(skillInfo);
                        }
                    }
                }
            }

            // Enemy
            playInfo.enemySkills = new List<PuzzleData.PuzzleSkillInfo>();
            if (EnemySkills != null)
            {
                if (EnemySkills.Count > 0)
                {
                    foreach (var skill in EnemySkills)
                    {
                        var current = skill.Value;

                        if (current.IsDone == false)
                        {
                            var skillInfo = new PuzzleData.PuzzleSkillInfo();
                            skillInfo.type = (int)current.Type;
                            skillInfo.id = current.Id;
                            skillInfo.attribute = current.Attribute;
                            skillInfo.turn = current.TurnCount;

                            playInfo.enemySkills.Add(skillInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds skills from a saved record through the factory, using the saved type and
        /// attribute rather than the skill data's effect type. Slot skills are resumed and then
        /// stored through the property setters, which replace any held skill without Destruct.
        /// Table skills are added before Resume. Dictionary.Add throws ArgumentException when the
        /// type already has an entry, so the tables must be empty first, as after construction or
        /// RemoveAllPuzzleSkill. Restored skills get Resume only, not Initialize or StartApplying.
        /// </summary>
        public void Load(PuzzleData.ObnerixPlayInfo playInfo)
        {
            if (playInfo == null)
            {
                return;
            }

            if (playInfo.generateSkill != null)
            {
                var skill = SkillData.GetSkill(playInfo.generateSkill.id);

                var puzzleSkill = PuzzleSkillFactory.CreatePuzzleSkill(playInfo.generateSkill.type, skill, playInfo.generateSkill.attribute, mEngine);

                // A null factory result leaves the slot as it was; the same holds for each slot
                // below.
                if (puzzleSkill != null)
                {
                    puzzleSkill.Resume(playInfo.generateSkill);

                    GenerateSkill = puzzleSkill;
                }
            }

            if (playInfo.queueSkill != null)
            {
                var skill = SkillData.GetSkill(playInfo.queueSkill.id);

                var puzzleSkill = PuzzleSkillFactory.CreatePuzzleSkill(playInfo.queueSkill.type, skill, playInfo.queueSkill.attribute, mEngine);

                if (puzzleSkill != null)
                {
                    puzzleSkill.Resume(playInfo.queueSkill);

                    QueueSkill = puzzleSkill;
                }
            }

            if (playInfo.eliminateSkill != null)
            {
                var skill = SkillData.GetSkill(playInfo.eliminateSkill.id);

                var puzzleSkill = PuzzleSkillFactory.CreatePuzzleSkill(playInfo.eliminateSkill.type, skill, playInfo.eliminateSkill.attribute, mEngine);

                if (puzzleSkill != null)
                {
                    puzzleSkill.Resume(playInfo.eliminateSkill);

                    EliminateSkill = puzzleSkill;
                }
            }

            if (playInfo.fieldSkill != null)
            {
                var skill = SkillData.GetSkill(playInfo.fieldSkill.id);

                var puzzleSkill = PuzzleSkillFactory.CreatePuzzleSkill(playInfo.fieldSkill.type, skill, playInfo.fieldSkill.attribute, mEngine);

                if (puzzleSkill != null)
                {
                    puzzleSkill.Resume(playInfo.fieldSkill);

                    FieldSkill = puzzleSkill;
                }
            }

            if (playInfo.lockedSkill != null)
            {
                var skill = SkillData.GetSkill(playInfo.lockedSkill.id);

                var puzzleSkill = PuzzleSkillFactory.CreatePuzzleSkill(playInfo.lockedSkill.type, skill, playInfo.lockedSkill.attribute, mEngine);

                if (puzzleSkill != null)
                {
                    puzzleSkill.Resume(playInfo.lockedSkill);

                    LockedSkill = puzzleSkill;
                }
            }

            if (playInfo.turnSkills != null)
            {
                if (playInfo.turnSkills.Count > 0)
                {
                    foreach (var turnSkill in playInfo.turnSkills)
                    {
                        var skill = SkillData.GetSkill(turnSkill.id);

                        var puzzleSkill = PuzzleSkillFactory.CreatePuzzleSkill(turnSkill.type, skill, turnSkill.attribute, mEngine);

                        if (puzzleSkill != null)
                        {
                            // The saved int type is cast back to SkillType for the key, matching
                            // the casts used in SkillOnPuzzle.
                            TurnBasedSkills.Add((SkillData.SkillType)turnSkill.type, puzzleSkill);

                            puzzleSkill.Resume(turnSkill);
                        }
                    }
                }
            }

            if (playInfo.dropSkills != null)
            {
                if (playInfo.dropSkills.Count > 0)
                {
                    foreach (var dropSkill in playInfo.dropSkills)
                    {
                        var skill = SkillData.GetSkill(dropSkill.id);

                        var puzzleSkill = PuzzleSkillFactory.CreatePuzzleSkill(dropSkill.type, skill, dropSkill.attribute, mEngine);

                        if (puzzleSkill != null)
                        {
                            DropBasedSkills.Add((SkillData.SkillType)dropSkill.type, puzzleSkill);

                            puzzleSkill.Resume(dropSkill);
                        }
                    }
                }
            }

            if (playInfo.enemySkills != null)
            {
                if (playInfo.enemySkills.Count > 0)
                {
                    foreach (var enemySkill in playInfo.enemySkills)
                    {
                        var skill = SkillData.GetSkill(enemySkill.id);

                        var puzzleSkill = PuzzleSkillFactory.CreatePuzzleSkill(enemySkill.type, skill, enemySkill.attribute, mEngine);

                        if (puzzleSkill != null)
                        {
                            EnemySkills.Add((SkillData.SkillType)enemySkill.type, puzzleSkill);

                            puzzleSkill.Resume(enemySkill);
                        }
                    }
                }
            }
        }
        #endregion

    }
}
