/*
 * Answers battle-state and turn questions for BattleQuest, and picks attack targets for heroes and
 * enemies. The state checks map the current Battle value onto groups of performance phases. The
 * turn checks scan the hero, reinforcement and enemy models for accumulated turns. DoBattleAttack
 * routes an AttackData by the attacker's group. On the hero path, LotteryEnemy picks an enemy,
 * damage is computed twice through GetCalcAttackDamage (without and with attribute scaling),
 * applied, and a new entry is queued in playData. Touch handlers keep AttackTarget as a one-based
 * enemy index, with 0 meaning none, and the enemy lotteries return it before any scoring.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObneRix;
using UnityEngine;

public partial class BattleQuest : SceneBase
{
    #region validation function

    /// <summary>
    /// True while a skill phase from cut-in through enemy-before runs, or a hero or enemy attack
    /// phase runs. Unlike CheckSkillPerformance, it includes BattleHero_e and BattleEnemy_e but not
    /// SkillPazzleProcWait_e.
    /// </summary>
    protected bool CheckBattlePerformance()
    {
        switch (State)
        {
            case Battle.SkillCutIn_e:
            case Battle.Skill_e:
            case Battle.SkillFight_e:
            case Battle.SkillShooting_e:
            case Battle.SkillMagic_e:
            case Battle.SkillInterval_e:
            case Battle.SkillBack_e:
			case Battle.SkillBackEnd_e:
            case Battle.SkillEnemyBefore_e:
            case Battle.BattleHero_e:
            case Battle.BattleEnemy_e:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Stops at the first hero whose IsUseSkill(true) is false and returns false. An empty
    /// heroModel yields true. Every slot is dereferenced, so heroModel must hold no null entries
    /// here.
    /// </summary>
    private bool CheckAllHeroCanUseSkill()
    {
        int len = heroModel.Length;
        for (int i = 0; i < len; i++)
        {
            if (!heroModel[i].IsUseSkill(true))
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Hook for subclasses to veto a hero skill; the base class allows every skill.
    /// </summary>
    protected virtual bool CheckBanSkill(SkillData.Info info)
    {
        return true;
    }

    /// <summary>
    /// Hook for subclasses to veto an enemy skill; the base class allows every skill.
    /// </summary>
    protected virtual bool CheckBanEnemySkill(SkillData.Info info)
    {
        return true;
    }
    /// <summary>
    /// Hook for subclasses to switch attack delay off; the base class always uses it.
    /// </summary>
    protected virtual bool CheckUseAttackDelay()
    {
        return true;
    }

    /// <summary>
    /// True for the skill phases and the puzzle processing wait. The attack phases BattleHero_e and
    /// BattleEnemy_e are not included.
    /// </summary>
    protected bool CheckSkillPerformance()
    {
        switch (State)
        {
            case Battle.SkillCutIn_e:
            case Battle.Skill_e:
            case Battle.SkillFight_e:
            case Battle.SkillShooting_e:
            case Battle.SkillMagic_e:
            case Battle.SkillInterval_e:
            case Battle.SkillBack_e:
            case Battle.SkillBackEnd_e:
            case Battle.SkillEnemyBefore_e:
            case Battle.SkillPazzleProcWait_e:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// True only during the stack phase and its interval.
    /// </summary>
    protected bool CheckStackPerformance()
    {
        switch (State)
        {
            case Battle.BattleStack_e:
            case Battle.BattleStackInterval_e:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Returns false if the original party check fails. Otherwise it returns true as soon as any
    /// hero or reinforcement has accumulated a turn, or any living enemy has. It needs non-null
    /// arrays and entries, since none are skipped here.
    /// </summary>
    protected bool CheckAttackTurn()
    {
        if (!CheckPartyAliveOriginal())
        {
            return false;
        }

        foreach (MonsterModel model in heroModel)
        {
            if (model.CheckAccumulation())
            {
                return true;
            }
        }
        foreach (MonsterModel model in reinforcementsModel)
        {
            if (model.CheckAccumulation())
            {
                return true;
            }
        }
        foreach (MonsterModel model in enemyModel)
        {
            if (model.CheckAccumulation() && model.IsAlive())
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Same scan as above, but keyed by a turn count, and it skips null entries and a null
    /// reinforcementsModel. Enemies count only while alive; heroes and reinforcements count
    /// regardless.
    /// </summary>
    protected bool CheckAttackTurn(int turn)
    {
        if (!CheckPartyAliveOriginal())
        {
            return false;
        }

        foreach (MonsterModel model in heroModel)
        {
            if (model == null)
            {
                continue;
            }
            if (model.CheckAccumulation(turn))
            {
                return true;
            }
        }
        if (reinforcementsModel != null)
        {
            foreach (MonsterModel model in reinforcementsModel)
            {
                if (model == null)
                {
                    continue;
                }
                if (model.CheckAccumulation(turn))
                {
                    return true;
                }
            }
        }
        foreach (MonsterModel model in enemyModel)
        {
            if (model == null)
            {
                continue;
            }
            if (model.CheckAccumulation(turn) && model.IsAlive())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Enemy-only version of the parameterless scan, without the party check.
    /// </summary>
    protected bool CheckEnemyAttackTurn()
    {
        foreach (MonsterModel model in enemyModel)
        {
            if (model.CheckAccumulation() && model.IsAlive())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A null or empty mEnemySkillUseModels means no enemy skill turn. Otherwise it is true when
    /// any queued model passes IsAliveOriginal.
    /// </summary>
    protected bool CheckEnemyUseSkillTurn()
    {
        if (mEnemySkillUseModels == null || mEnemySkillUseModels.Count <= 0)
        {
            return false;
        }
        foreach (MonsterModel model in mEnemySkillUseModels)
        {
            if (model.IsAliveOriginal())
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Checks living heroes in array order and stops at the first whose CheckStartAttack(turn) is
    /// true. r holds the last checked result, so it is false when no hero starts.
    /// </summary>
    protected bool CheckHeroAttack(int turn)
    {
        bool r = false;
        foreach (MonsterModel model in heroModel)
        {
            if (model.IsAliveOriginal())
            {
                r = model.CheckStartAttack(turn);
                if (r)
                {
                    break;
                }
            }
        }
        return r;
    }

    /// <summary>
    /// Every background resource must be complete. The mortal background is optional, so a null one
    /// counts as loaded.
    /// </summary>
    protected bool CheckLoadBG()
    {
        foreach (BGResource bg in bgRes)
        {
            if (!bg.isComplete)
            {
                return false;
            }
        }

        if (bgResMortal == null)
        {
            return true;
        }
        return bgResMortal.isComplete;
    }



	/// <summary>
	/// Matches on UniqueId only. True means the id is already listed in bgRes, whether or not it
	/// has finished loading.
	/// </summary>
	private bool CheckLoadingBG(string id)
	{
		foreach (BGResource bg in bgRes)
		{
			if (bg.UniqueId.Equals(id))
			{
				return true;
			}
		}
		return false;
	}


    protected void CheckPassiveSkillMonsterModel(MonsterModel.TmpMonsterStatus status)
    {

        // In debug builds, a configured developer passive id of 0 or more replaces
        // passiveSkillIdList with that single id, and a status is created if none was passed.
        if (Debug.isDebugBuild)
        {
            Configure config = AccessInstance<Configure>.access();
            int skill = config.getSafeDevPassiveSkillId();
            if (0 <= skill)
            {
                if (status == null)
                {
                    status = new MonsterModel.TmpMonsterStatus();
                }
                status.passiveSkillIdList = new List<int>();
                status.passiveSkillIdList.Add(skill);
            }
        }


        if (status == null)
        {
            return;
        }
        if (status.passiveSkillIdList == null)
        {
            return;
        }
        // Ids -1 and 0 are treated as empty slots. Each remaining id is expanded through
        // getNestSkillList into its nested skills, and only entries that pass CheckPassiveSkill
        // are registered.
        foreach (int passive in status.passiveSkillIdList)
        {
            int skillId = passive;
            if (skillId == -1 || skillId == 0)
            {
                continue;
            }
            SkillData.Info skillInfo = SkillData.GetSkill(skillId);

            List<SkillData.Info> skillList = getNestSkillList(skillInfo);

            foreach (SkillData.Info info in skillList)
            {
                if (!SkillData.CheckPassiveSkill(info))
                {
                    continue;
                }

                if (status.passiveCondition.CheckConditionTypeRank(info.effectOwType, info.effectOwRank))
                {
                    continue;
                }

                int type = ConvertSkillTypeToCondition(info);
                float random = getSkillEffectRandom1(info, MonsterModelData.PartyGroup.Hero_e);
                // Registers the passive with its converted condition type and a random factor
                // rolled for the hero side. It also passes the advantage flag from the veffect
                // digit and the turn type from SkillData.
                status.passiveCondition.SetCondition(info.skillId, type, info.effectParam1_4, 0, random, info.icon,
                    info.effectOwType, info.effectOwRank, CheckSkillAdvantage(info), SkillData.CheckTurnType(info), false, info.effectParam1_3, null, info.effectOl);

            }


        }
    }

    /// <summary>
    /// Matches by name, not by reference. skillModel must be set, and two models that share a name
    /// match each other.
    /// </summary>
    public bool CheckSkillModel(MonsterModel model)
    {
        return skillModel.name.Equals(model.name);
    }



    /// <summary>
    /// A null target array yields false. Null slots are skipped, and a match is by name.
    /// </summary>
    public bool CheckSkillTargetModel(MonsterModel model)
    {
        if (skillTarget == null)
        {
            return false;
        }
        for (int i = 0; i < skillTarget.Length; i++)
        {
            if (skillTarget[i] == null)
            {
                continue;
            }
            if (skillTarget[i].name.Equals(model.name))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Tests the ten-thousands digit of veffect. For 12345, 12345 / 10000 = 1 and 1 % 10 = 1, so
    /// the result is true. 25000 gives 2 and 9999 gives 0, so both are false.
    /// </summary>
    protected bool CheckSkillAdvantage(SkillData.Info info)
    {
        return ((info.veffect / 10000) % 10 == 1);
    }

    protected bool CheckPazzleSkillId(int skillId)
    {
        SkillData.Info skill = SkillData.GetSkill(skillId);
        return SkillData.CheckPazzleSkill(skill);
    }

    /// <summary>
    /// Skips null slots and returns true if any hero carries the given post tag.
    /// </summary>
    private bool IsHeroPost(MonsterModel.PartyPost post)
    {
        for (int i = 0; i < heroModel.Length; i++)
        {
            if (heroModel[i] == null)
            {
                continue;
            }
            if (heroModel[i].PostTag == post)
            {
                return true;
            }
        }
        return false;
    }

    #endregion

    /// <summary>
    /// Every object whose name equals id is activated and every other one is deactivated, so
    /// passing an unknown id hides all backgrounds.
    /// </summary>
    protected void VisibleBG(string id)
    {
        foreach (GameObject bg in bgStage)
        {
            if (bg.name.Equals(id))
            {
                VersionUtility.SetActive(bg,true);
            }
            else
            {
                VersionUtility.SetActive(bg, false);
            }
        }
    }

    public bool DoBattleAttack(MonsterModelData.AttackData attack)
    {
        // Routes by attacker group. Only the plain BATTLE_ATTACK type sends the attack performance
        // message before damage resolves. Any other group returns false with no effect.
        switch (attack.MyGroup)
        {
            case MonsterModelData.PartyGroup.Hero_e:
                if (attack.Type == MonsterModelData.BATTLE_ATTACK)
                {
                    //ヒーローアタック演出送る用
                    sendBattleScene(BattleQuest.BattleSendType.HeroAttack_e);
                }
                return DoBattleAtackHero(attack);
            case MonsterModelData.PartyGroup.Enemy_e:
                if (attack.Type == MonsterModelData.BATTLE_ATTACK)
                {
                    sendBattleScene(BattleQuest.BattleSendType.EnemyAttack_e);
                }
                return DoBattleAtackEnemy(attack);
        }
        return false;
    }



    /// <summary>
    /// ヒーローがエネミーに攻撃判定
    /// </summary>
    /// <returns>ダメージがあるときはtrue</returns>
    protected virtual bool DoBattleAtackHero(MonsterModelData.AttackData attack)
    {
        // Only attacks aimed at the enemy group are resolved; any other target returns false.
        if (attack.TargetGroup == MonsterModelData.PartyGroup.Enemy_e)
        {
            // -1 means no living enemy was chosen, so nothing is dealt.
            int enemyi = LotteryEnemy(attack);
            if (enemyi != -1)
            {
               
                ulong div = 0;
                // The first pass runs with attrAdjust false, giving damage without attribute
                // scaling, which is kept as totalAttack for SetDamage. The second pass below
                // includes attribute scaling, and that value is what is actually dealt.
                ulong totalAttack = GetCalcAttackDamage(GetHeroAttackerAttack(attack.Attack), enemyModel[enemyi].Defense, attack.Magni, attack.Attr, enemyModel[enemyi].Attr,
                    heroCondition, heroLeader, enemyCondition, enemyLeader, false,0.6f,0.6f);
                totalAttack = CheckRevenge(totalAttack);

                //攻撃力補正
                totalAttack = (ulong)Mathf.Ceil(totalAttack * 1f * GutsMagni);

                // GutsMagni scaling rounds up. For example, 100 * 1.25 = 125 stays 125, while 101
                // * 1.25 = 126.25 becomes 127.
                div = GetCalcAttackDamage(GetHeroAttackerAttack(attack.Attack), enemyModel[enemyi].Defense, attack.Magni, attack.Attr, enemyModel[enemyi].Attr,
                    heroCondition, heroLeader, enemyCondition, enemyLeader, true,0.6f,0.6f);
                div = CheckRevenge(div);

                //攻撃力補正 
                div = (ulong)Mathf.Ceil(div * 1f * GutsMagni);

                if (Debug.isDebugBuild && _config.isShowConsole)
                    Debug.Log("調整倍率:" + 1f + "その他補正後のダメージ:" + div);

                // If zero damage is returned, nothing landed: no play data, sound or effect is
                // queued and the method returns false.
                ulong damage = DoDamageEnemyOriginal(enemyModel[enemyi], div);

                if (damage != 0)
                {
                    attack.Damage = div;
                    attack.CountTime = 0;
                    attack.SetDamage(0, div, totalAttack);
                    // Builds a separate AttackData from attack, binds the chosen enemy, lets
                    // CheckDamageAddSkill act on it, and then queues it in playData for playback.
                    MonsterModelData.AttackData data = new MonsterModelData.AttackData();
                    data.SetData(attack);
                    data.SetTarget(enemyModel[enemyi]);
                    CheckDamageAddSkill(data);
                    playData.Add(data);
                    MonsterModel model = (MonsterModel)attack.MySelf;
                    // The attack sound plays only when isSubSe is set, delayed by the attack delay
                    // plus the model's sub-effect timing.
                    if (isSubSe)
                    {
                        PlaySE(model.GetBattleAttackSE(), attack.Delay + model.SubEffectTiming, 0, model.SeIndex);
                    }

                    // Each named effect plays its sound at its own fire time; unnamed entries are
                    // skipped.
                    for (int i = 0; i < attack.data.Length; i++)
                    {
                        if (attack.data[i].EffectName == null)
                        {
                            continue;
                        }
                        PlayEffectSE(attack.data[i].EffectName, attack.data[i].FireTime, 0, model.SeIndex);
                    }
                    Debug.Log("=================================>>>>>>>>>>>> danage: "+div + "/gutsMagni:" + GutsMagni);
                    return true;

                }
            }
        }

        return false;
    }



    protected virtual void SendWinLose(bool saveFlag = true)
    {
        // At most one result is sent: a hero win when no enemy is alive, otherwise a loss when no
        // hero is alive. If both apply, only the win is sent.
        if (!CheckEnemyAliveOriginal())
        {
             sendBattleScene(BattleQuest.BattleSendType.HeroWin_e);
            // The camera's IsNoEnemy flag is set only when the win is found in the stack state or
            // the enemy-die-wait state.
            if (State == Battle.BattleStack_e || State == Battle.EnemyDieWait_e)
            {
                sceneObnerixMain.sceneControledCamera.IsNoEnemy = true;
            }
        }
        else if (!CheckHeroAliveOriginal())
        {
            sendBattleScene(BattleQuest.BattleSendType.HeroLose_e);
        }

        // Saving runs whenever saveFlag is true, even if neither side has fallen; SaveWinLose
        // checks both sides on its own.
        if (saveFlag)
        {
            SaveWinLose();
        }
    }

    /// <summary>
    /// True when either side has no living member by the original checks; both conditions may hold
    /// at once.
    /// </summary>
    public bool CheckWinLose()
    {
        bool r = false;
        if (!CheckEnemyAliveOriginal())
        {
            r = true;
        }
        if (!CheckHeroAliveOriginal())
        {
            r = true;
        }

        return r;
    }
	
	/// <summary>
	/// Each side is checked separately, so if both sides are wiped out, Win_e is registered and
	/// then Lose_e.
	/// </summary>
	protected void SaveWinLose(){
		if (!CheckEnemyAliveOriginal())
        {
            sceneModeObnerixQuest.SaveRegist(BattleInfo.BattlePhase.Win_e);
        }
        if (!CheckHeroAliveOriginal())
        {
            sceneModeObnerixQuest.SaveRegist(BattleInfo.BattlePhase.Lose_e);
        }
	}
    #region touch

    /// <summary>
    /// Only forwards monsterNum to the scene; AttackTarget is left unchanged.
    /// </summary>
    protected void SetTargetEnemyArea(int monsterNum)
    {
        sendBattleScene(BattleQuest.BattleSendType.SetTargetArea_e, 0, monsterNum);
    }

    /// <summary>
    /// targetNum is one-based, from 1 to enemyModel.Length. A value of 0 or out of range returns
    /// without changing anything or playing a sound. The current marker is always paused and
    /// stopped first. Choosing the same enemy again, or one that is not alive, clears AttackTarget
    /// to 0 and plays the cancel sound. Example: with AttackTarget 2, a call with 2 clears it to 0,
    /// while a call with 3 on a living enemy moves the marker and sets 3.
    /// </summary>
    protected virtual void SetTargetEnemy(int targetNum, bool isSoundPlay = true)
    {
        if (targetNum <= 0 || targetNum > enemyModel.Length)
        {
            return;
        }
        //同じとこじゃなければ実行
        if (AttackTarget > 0 && AttackTarget <= enemyModel.Length)
        {
            if (enemyModel[AttackTarget - 1].TargetMarker != null)
            {
                enemyModel[AttackTarget - 1].TargetMarker.PauseNotVisible();
                enemyModel[AttackTarget - 1].TargetMarker.Stop();
            }
        }
        if (targetNum != AttackTarget && enemyModel[targetNum-1].IsAliveOriginal())
        {
            // The marker is created the first time this enemy is selected.
            if (enemyModel[targetNum - 1].TargetMarker == null)
            {
                SetTargetMarker(enemyModel[targetNum - 1]);
            }
            enemyModel[targetNum - 1].TargetMarker.Play();
            enemyModel[targetNum - 1].TargetMarker.ClingReposition();
            AttackTarget = targetNum;
            if (isSoundPlay)
            {
                SoundManager.PlaySE(SoundManager.SEID.ok_e);
            }
        }
        else
        {
            AttackTarget = 0;
            if (isSoundPlay)
            {
                SoundManager.PlaySE(SoundManager.SEID.cancel_e);
            }
        }

    }

    /// <summary>
    /// Hides the current marker if AttackTarget is in range, then resets it to 0. The cancel sound
    /// plays even if nothing was targeted.
    /// </summary>
    public void ClearTargetEnemy(bool isSoundPlay = true)
    {
        if (AttackTarget > 0 && AttackTarget <= enemyModel.Length)
        {
            if (enemyModel[AttackTarget - 1].TargetMarker != null)
            {
                enemyModel[AttackTarget - 1].TargetMarker.PauseNotVisible();
                enemyModel[AttackTarget - 1].TargetMarker.Stop();
            }
        }

        AttackTarget = 0;
        if (isSoundPlay)
        {
            SoundManager.PlaySE(SoundManager.SEID.cancel_e);
        }
    }



    /// <summary>
    /// touchType 0 maps a touch area onto stage slots. The first enemy whose slot equals area + 1
    /// or area + 2 is targeted; for example, area 2 matches slot 3 or 4. Any other touchType treats
    /// the area as a zero-based enemy index.
    /// </summary>
    protected virtual void touchTargetEnemy(int touchType, int touchArea)
    {
        if (touchType == 0)
        {
            for (int i = 0; i < enemyModel.Length; i++)
            {
                if (GetStageEnemySlot(i) == touchArea + 1 || GetStageEnemySlot(i) == touchArea + 2)
                {
                    SetTargetEnemy(i + 1);
                    break;
                }
            }
        }
        else
        {
            SetTargetEnemy(touchArea + 1);
        }

    }
    #endregion



    /// <summary>
    /// Returns a zero-based enemy index. A set AttackTarget is returned as is. Otherwise each
    /// living enemy is scored and the highest score wins. Ties go to the later index because of the
    /// &gt;= test. Every living score is at least 0, so -1 results only when no enemy is alive.
    /// </summary>
    protected virtual int LotteryEnemy(MonsterModelData.AttackData attack)
    {
        float[] check = new float[enemyModel.Length];
        float bestFlg = 0;
        float tmp = 0;
        ulong damage = 0;
        uint HP = 0;
        int ret = -1;

        if (AttackTarget > 0)
        {
            return AttackTarget - 1;
        }

        for (int i = 0; i < enemyModel.Length; i++)
        {
            check[i] = 0;
            //撃破確率
            if (!enemyModel[i].IsAliveOriginal())
            {
                continue;
            }

            //HeroHP
            damage = GetCalcAttackDamage(GetHeroAttackerAttack(attack.Attack), enemyModel[i].Defense, attack.Magni, attack.Attr, enemyModel[i].Attr,
                heroCondition, heroLeader, enemyCondition, enemyLeader, true,0.6f,0.6f);

            // Damage is clamped to current HP, so the ratio below never exceeds 1.
            damage = damage > enemyModel[i].HP ? enemyModel[i].HP : damage;

            // Kill term: damage / MaxHP scaled to at most 10,000,000, plus 100,000,000 when the
            // hit would finish the enemy. The other terms add at most about 10,000,000 + 100,000 +
            // 100 + 99 plus the random value, so any killable enemy outranks every one that is
            // not. Example: 300 damage against MaxHP 1000 adds 3,000,000.
            tmp = ((float)damage / (float)enemyModel[i].MaxHP) * 10000000.0f;
            if (damage >= enemyModel[i].HP)
            {
                tmp += 100000000.0f;
            }
            check[i] += tmp;

            //残りHP
            HP = damage > enemyModel[i].HP ? 0 : (uint)(enemyModel[i].HP - damage);
            // Remaining-HP term: 100,000 times the share of MaxHP gone after the hit. Leaving 400
            // of 1000 HP adds 60,000.
            tmp = 100000.0f - (((float)HP / (float)enemyModel[i].MaxHP) * 100000.0f);
            check[i] += tmp;

            // Enemies with a smaller AttackWait gain up to 100. A wait of 3 adds 70, and a wait of
            // 10 or more adds 0.
            tmp = (10 - enemyModel[i].AttackWait) * 10;
            tmp = tmp < 0 ? 0 : tmp;
            check[i] += tmp;

            //反撃確率
            damage = GetCalcAttackDamageToHero(GetEnemyAttackerAttack(enemyModel[i].Attack), ((MonsterModel)attack.MySelf).Defense, 1f, enemyModel[i].Attr, ((MonsterModel)attack.MySelf).Attr,
                enemyCondition, enemyLeader, heroCondition, heroLeader, false, 0.6f,0.6f);

            // Counter term: the enemy's damage to the attacking hero, capped at HeroHP. It is
            // taken as a share of total hero max HP and mapped onto 10 to 99, so a hit of half the
            // total adds 54.5.
            damage = damage > HeroHP ? HeroHP : damage;

            tmp = ((float)damage / (float)GetHeroTotalMaxHp()) * 89.0f + 10.0f;
            check[i] += tmp;
            // Adds the LotteryRandom value, so enemies with close scores can swap order.
            check[i] += LotteryRandom();
        }
        for (int i = 0; i < enemyModel.Length; i++)
        {
            if (enemyModel[i].IsAliveOriginal() && check[i] >= bestFlg)
            {
                bestFlg = check[i];
                ret = i;
            }
        }
        return ret;
    }

    /// <summary>
    /// Stack version of the lottery. A tank-forced target returns first, then a set AttackTarget
    /// whose enemy still has OriginalHP above 0. After that, scoring matches LotteryEnemy but uses
    /// stack damage and OriginalHP.
    /// </summary>
    protected virtual int LotteryEnemyForStack(int line, MonsterModel model,bool isLineMagni =true)
    {

        float[] check = new float[enemyModel.Length];
        float bestFlg = 0;
        float stackReleaseMagni = GetStackReleaseMagni();
        float tmp = 0;
        ulong damage = 0;
        uint HP = 0;
        ulong tDam;
        int index =-1;
        int heroTurn = 1;

        

        int tankIndex = 0;
        if (lotteryEnemyByTank(model, out tankIndex))
        {
            return tankIndex;
        }

        if (AttackTarget > 0)
        {
            int pi = AttackTarget - 1;
            if (pi < enemyModel.Length &&  enemyModel[pi].OriginalHP > 0)
            {
                return pi;
            }
        }

        for (int i = 0; i < enemyModel.Length; i++)
        {
            check[i] = 0;
            
            
            int links = 0;
            // links is the stack entry at the current release count, or 0 when the list is null or
            // has no entry at that count. It is the same for every enemy.
            if (mStackIndexList != null && mStackIndexList.Count > mStackReleaseCount)
            {
                links = mStackIndexList[mStackReleaseCount];
            }

            //撃破確率
            if (!enemyModel[i].IsAliveOriginal())
            {
                continue;
            }
            
            //HeroHP
            damage = GetCalcStackDamage(links, line, GetHeroAttackerAttack(model.Attack), enemyModel[i].Defense, stackReleaseMagni, 0,model.Attr, enemyModel[i].Attr,
                heroCondition, heroLeader, enemyCondition, enemyLeader,autoStackRelease,out tDam,out heroTurn,MonsterModelData.PartyGroup.Hero_e, true, isLineMagni);

            // OriginalHP takes the place that HP has in LotteryEnemy, for both the clamp and the
            // kill bonus.
            damage = damage > enemyModel[i].OriginalHP ? enemyModel[i].OriginalHP : damage;
            
            tmp = ((float)damage / (float)enemyModel[i].MaxHP) * 10000000.0f;
            if (damage >= enemyModel[i].OriginalHP)
            {
                tmp += 100000000.0f;
            }
            check[i] += tmp;

            //残りHP
            HP = damage > enemyModel[i].OriginalHP ? 0 : (uint)(enemyModel[i].OriginalHP - damage);
            tmp = 100000.0f - (((float)HP / (float)enemyModel[i].MaxHP) * 100000.0f);
            check[i] += tmp;

            tmp = (10 - enemyModel[i].AttackWait) * 10;
            tmp = tmp < 0 ? 0 : tmp;
            check[i] += tmp;

            //反撃確率
            damage = GetCalcAttackDamageToHero(GetEnemyAttackerAttack(enemyModel[i].Attack), model.Defense, 1f, enemyModel[i].Attr, model.Attr,
                enemyCondition, enemyLeader, heroCondition, heroLeader, false, 0.6f,0.6f);

            damage = damage > HeroHP ? HeroHP : damage;

            tmp = ((float)damage / (float)GetHeroTotalMaxHp()) * 89.0f + 10.0f;
            check[i] += tmp;
            check[i] += LotteryRandom();
        }
        for (int i = 0; i < enemyModel.Length; i++)
        {
            if (enemyModel[i].IsAliveOriginal() && check[i] >= bestFlg)
            {
                bestFlg = check[i];
                index = i;
            }
        }
        return index;
    }    
    /// <summary>
    /// ヒーローを抽選する
    /// </summary>
    /// <param name="attack">攻撃か防衛か</param>
    /// <returns>モデルの番号</returns>
    protected virtual int LotteryHero(MonsterModel attackModel, bool attack = true)
    {
        // The per-slot weights for slots 0 to 4 are 35, 30, 25, 10 and 0, and empty slots stay at
        // 0. The fixed five-element arrays need heroModel to have at most five slots.
        int[] check = {35, 30, 25, 10, 0};
        int[] checkIds = { 0, 1, 2, 3, 4 };
        int[] ratios = new int[5];
        for (int i = 0; i < heroModel.Length; i++)
        {
            if (heroModel[i] != null)
            {
                ratios[i] = check[i];
            }
        }

        // When attacking and any tanks exist, every non-tank slot's weight is set to 0.
        if (attack )
        {
            List<int> tanks = getTankIndexList(heroCondition);
            if (tanks.Count != 0)
            {
                for (int i = 0; i < ratios.Length; i++)
                {
                    if (tanks.Contains(i))
                    {
                        continue;
                    }
                    ratios[i] = 0;
                }
            }
        }
        
        
        // Passes the ids and weights to GetLotteryIds, asks for one result, and returns the first
        // one as a hero index.
        return ObneRix.Utility.GetLotteryIds(checkIds, ratios, 1)[0];

        
    }

    protected virtual int LotteryRandom()
    {
        return RandomGenerator.Range(0, 10);
    }
    /// <summary>
    /// Returns the index of the unique maximum, or -1 when the maximum occurs more than once. For
    /// example, {3, 7, 5} gives 1 and {7, 2, 7} gives -1.
    /// </summary>
    private int CheckHighIndex(int[] array)
    {
        int ret = -1;
        int Max = Mathf.Max(array);
        for (int i = 0; i < array.Length; i++)
        {
            if (array[i] == Max)
            {
                if (ret != -1)
                {
                    return -1;
                }
                ret = i;
            }
        }
        return ret;
    }

    private int GetOnlyFlg(bool[] flgs)
    {
        int res = -1;
        for (int i = 0; i < flgs.Length; i++)
        {
            if (flgs[i])
            {
                if (res != -1)
                {
                    return -1;
                }
                res = i;
            }
        }

        // The loop only returns -1 when a second set flag is found; a single set flag returns its
        // index res, and no set flag falls through to -2.
        return res != -1 ? res : -2;
    }



    /// <summary>
    /// Returns the first hero holding the post. Unlike IsHeroPost, it needs every slot to be
    /// non-null.
    /// </summary>
    private MonsterModel CheckPostHero(MonsterModel.PartyPost post)
    {
        for (int i = 0; i < heroModel.Length; i++)
        {
            if (heroModel[i].PostTag == post)
            {
                return heroModel[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the index of the first strict maximum, so ties keep the earlier index: {4, 9, 9}
    /// gives 1. Because tmp starts at -1, an array whose values are all -1 or less gives -1.
    /// </summary>
    private int GetHighIndex(int[] array)
    {
        int index = -1;
        int tmp = -1;
        for (int i = 0; i < array.Length; i++)
        {
            if (tmp < array[i])
            {
                tmp = array[i];
                index = i;
            }
        }
        return index;
    }

    #region debug用

    public MonsterModel GetHeroMonsterModel(int num)
    {
        // Returns null when num is at or past Length; num must not be negative.
        if (heroModel.Length <= num)
        {
            return null;
        }
        return heroModel[num];
    }
    public MonsterModel GetReinforcementsMonsterModel(int num)
    {
        if (reinforcementsModel.Length <= num)
        {
            return null;
        }
        return reinforcementsModel[num];
    }

    public MonsterModel GetEnemyMonsterModel(int num)
    {
        if (enemyModel.Length <= num)
        {
            return null;
        }
        return enemyModel[num];
    }


    #endregion

    /// <summary>
    /// モンスター配列からモンスター数を取得
    /// </summary>
    /// <returns></returns>
    private int GetMainHeroCount()
    {
        // Counts only non-null slots, so empty positions in heroModel are skipped.
        int count = 0;
        for (int i = 0; i < heroModel.Length; i++)
        {
            if (heroModel[i] != null)
            {
                count++;
            }
        }
        return count;
    }

    private int GetSubMonsterCount()
    {
        // A null subMonster counts as 0. Otherwise every slot counts, whether null or not.
        if (subMonster == null)
        {
            return 0;
        }
        return subMonster.Length;
    }

    /// <summary>
    /// 仲間じゃない数を取得
    /// </summary>
    /// <returns></returns>
    private int GetHeroCountNotFriend()
    {
        // Counts heroes that are present and for which IsFriend is false.
        int count = 0;
        for (int i = 0; i < heroModel.Length; i++)
        {
            if (heroModel[i] != null && !heroModel[i].IsFriend())
            {
                count++;
            }
        }
        return count;
    }


    /// <summary>
    /// Fills heroDame.defenceList per slot with 20% of each hero's defense, adjusted by team and
    /// leader conditions; a defense of 500 enters as 100. Debug builds also store the full defense
    /// with an empty leader condition.
    /// </summary>
    protected virtual void CalcHeroDefence()
    {
        ulong check = 0;
        for (int i = 0; i < heroModel.Length; i++)
        {
            if (heroModel[i] == null)
            {
                continue;
            }
            heroDame.defenceList[i] = GetCalcDefenseAdjust((uint)(heroModel[i].Defense * 0.2f), heroModel[i].Attr, heroCondition, heroLeader);

            if (Debug.isDebugBuild && isDebug)
            {
                heroDame.notLDefenceList[i] = GetCalcDefenseAdjust(heroModel[i].Defense, heroModel[i].Attr, heroCondition, emptyCondition);
            }
            check += heroDame.defenceList[i];
        }

    }

    /// <summary>
    /// Writes each hero's full, leader-adjusted defense into dData by slot and returns the same
    /// object.
    /// </summary>
    protected virtual DebugDamageData GetHeroDefence(DebugDamageData dData)
    {
        for (int i = 0; i < heroModel.Length; i++)
        {
            if (heroModel[i] == null)
            {
                continue;
            }
            dData.defenceList[i] = GetCalcDefenseAdjust(heroModel[i].Defense, heroModel[i].Attr, heroCondition, heroLeader);

            if (Debug.isDebugBuild && isDebug)
            {
                dData.notLDefenceList[i] = GetCalcDefenseAdjust(heroModel[i].Defense, heroModel[i].Attr, heroCondition, heroCondition);
            }
        }
        return dData;
    }

    /// <summary>
    /// Enemy counterpart: writes each enemy's leader-adjusted defense into dData by slot, and in
    /// debug builds also the value with an empty leader condition.
    /// </summary>
    protected DebugDamageData GetEnemyDefence(DebugDamageData dData)
    {
        for (int i = 0; i < enemyModel.Length; i++)
        {
            if (enemyModel[i] == null)
            {
                continue;
            }
            dData.defenceList[i] = GetCalcDefenseAdjust(enemyModel[i].Defense, enemyModel[i].Attr, enemyCondition, enemyLeader);

            if (Debug.isDebugBuild && isDebug)
            {
                dData.notLDefenceList[i] = GetCalcDefenseAdjust(enemyModel[i].Defense, enemyModel[i].Attr, enemyCondition, emptyCondition);
            }
        }
        return dData;
    }

    /// <summary>
    /// Sums the main defence from heroDame, which CalcHeroDefence fills, and adds UserDefense.
    /// </summary>
    protected uint GetHeroDefence()
    {
        uint defence = (uint)heroDame.GetMainTotalDefence();
        return defence + UserDefense;
    }

    /// <summary>
    /// Same as GetHeroDefence but uses the totals computed without the leader.
    /// </summary>
    protected uint GetNotLeaderHeroDefence()
    {
        uint defence = (uint)heroDame.GetMainTotalNotLeaderDefence();
        return defence + UserDefense;
    }
    private float GetSkillDefenceRandom()
    {
        
        // 0.6 when isRandom is set, otherwise 1.
        return isRandom ? 0.6f : 1;

    }


    protected virtual float GetAttrMagni(uint attr,uint weak)
    {
        return ObneRixAttr.GetMagni(attr, weak);
    }

    /// <summary>
    /// Attack is first adjusted by team and leader, with magni - 1 passed in, so a magni of 1.5
    /// becomes 0.5. It is then optionally scaled by the attribute factor. Defense is adjusted and
    /// multiplied by a random factor drawn between cftLow and cftHigh. GetIncomingDamage then
    /// combines the two, the enemy damage rate applies, and the result is capped.
    /// </summary>
    protected ulong GetCalcAttackDamage(uint attack, uint defense, float magni, uint mAttr, uint oAttr,
        TeamCondition attTeam, TeamCondition attLeader, TeamCondition defTeam, TeamCondition defLeader, bool attrAdjust = true,float cftLow = 0.6f,float cftHigh =0.6f)
    {
        ulong sum = GetCalcAttackAdjust(attack, mAttr, attTeam, attLeader, magni - 1f);
        if (attrAdjust)
        {
            // Attribute scaling truncates: 1000 * 1.5 = 1500, while 333 * 1.5 = 499.5 becomes 499.
            sum = (ulong)(sum * GetAttrMagni(mAttr, oAttr));
        }
        ulong def = (ulong)(GetCalcDefenseAdjust(defense, oAttr, defTeam, defLeader) * RandomGenerator.Range(cftLow, cftHigh));
        ulong res = GetIncomingDamage(sum,def);

        res = AdjustEnemyDamageRate(res);
        // Anything above MAX_DAMAGE is capped to MAX_DAMAGE.
        res = res <= MAX_DAMAGE ? res : MAX_DAMAGE;

        // When the console is on, logs the raw inputs and the intermediate sum, reduction and
        // result.
        if (_config.isShowConsole)
        {
            Debug.Log("攻撃力:" + attack + " 防御力:" + defense + " 攻撃倍率:" + magni + "攻属" + mAttr + "防属" + oAttr);
            Debug.Log("補正後の攻撃*倍率:" + sum + " 軽減値:" + def + " 補正後の防御:"
                + GetCalcDefenseAdjust(defense, oAttr, defTeam, defLeader) + " 被ダメ:" + res);
        }
        return res;

    }

    /// <summary>
    /// Hero-side formula: the attribute factor (1 when attrAdjust is false) times the adjusted
    /// attack times a defense factor df from GetCalcDefenseAdjustToHero. The product is truncated,
    /// raised to at least 1, scaled by the hero damage rate and capped at MAX_DAMAGE.
    /// </summary>
    protected ulong GetCalcAttackDamageToHero(uint attack, uint defense, float magni, uint mAttr, uint oAttr,
       TeamCondition attTeam, TeamCondition attLeader, TeamCondition defTeam, TeamCondition defLeader, bool attrAdjust = true,float cftLow = 0.6f,float cftHigh =0.6f)
    {

        float sum = attrAdjust ? GetAttrMagni(mAttr, oAttr) : 1;
        ulong adj = GetCalcAttackAdjust(attack, mAttr, attTeam, attLeader, magni - 1f);
        double df = GetCalcDefenseAdjustToHero(adj * sum, defense, oAttr, defTeam, defLeader);
        ulong raw = (ulong)(sum*(float)(adj) * df);

        // A hit never rounds down to zero here: a raw value of 0 becomes 1 before the hero damage
        // rate applies.
        ulong res = (ulong)(raw < 1 ? 1 : raw);
        res = AdjustHeroDamageRate(res);

        res = res <= MAX_DAMAGE ? res : MAX_DAMAGE;

        if (_config.isShowConsole)
        {
            // For comparison, the console also shows the enemy-side formula run without attribute
            // scaling.
            ulong test = GetCalcAttackDamage(attack, defense, magni, mAttr, oAttr, attTeam, attLeader, defTeam, defLeader, false,0.6f,0.6f);
            Debug.Log("攻撃力:{0} 防御力:{1} 攻撃倍率:{2} 攻属:{3} 防属:{4}\n補正後の攻撃*倍率:{5} 補正値:{6} 被ダメ:{7} 元のダメ:{8}",
                attack, defense, magni, mAttr, oAttr, raw, df, res, test);
        }
        return res;

    }
}
