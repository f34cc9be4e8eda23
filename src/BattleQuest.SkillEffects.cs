/*
 * Applies battle skill effects and the follow-ups to attacks. A skill's `SkillData.Info` is sent
 * to damage, recovery, timer or status handlers, and the target group picks which side's HP,
 * conditions and models change. All handlers share the hero HP pool (`HeroHP` with its counter and
 * gauge), the two `TeamCondition` sets and the `skillTarget` array, which must be filled before
 * the damage and enemy-recovery handlers run. Status conditions set through `ChangeStatus` are
 * later read by the drop-heal, top-out and fall-speed code by numeric condition id. Cancelled
 * attacks are resolved at once against a drawn target.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class BattleQuest : SceneBase
{
	#region Protected Method
	/// <summary>
	/// Rage damage grows as the heroes' HP share falls. The same final value is dealt to every
	/// living target in `skillTarget`.
	/// </summary>
	protected virtual void DoSkillRage(SkillData.Info info)
	{
		// Unlike the other handlers, this reads the effect value for the caster's own group rather
		// than a fixed side.
		float rage1Pow = this.getSkillEffectRandom1(info, skillModel.Group);
		
		float powMax = rage1Pow;
		// `powRest` is the hero HP as a whole percent, floored. For example, 450 of 1000 HP gives
		// 45.
		float powRest = Mathf.Floor(Mathf.Max(0.0f, ((float)this.HeroHP * 100) / (float)this.GetHeroTotalMaxHp()));
		// Factor (p+1000)/(p²+1000) scales the max power. It is 1 at 0% or 1% HP, 1050/3500 = 0.3
		// at 50%, and 1100/11000 = 0.1 at 100%. `Min` keeps the result at or below `powMax`. For
		// example, powMax 2000 at 50% HP gives ceil(600) = 600.
		ulong calcPow = (ulong)Mathf.Ceil(Mathf.Min((powRest + 1000) / ((powRest * powRest) + 1000) * powMax, powMax));
        // Attack-wide adjustments come first, then the enemy damage rate, so both scale the rage
        // value before it is dealt.
        ulong pow = this.GetSkillAdjustAllAttack(calcPow);
        pow = AdjustEnemyDamageRate(pow);
		Debug.Log("レイジスキル: MAXPOW: " + powMax + ",計算後POW: " + (int)pow + ", 残りHP割合(%): " + powRest);
        for (int i = 0; i < skillTarget.Length; ++i)
        {
            if (skillTarget[i] != null
                && skillTarget[i].IsAliveOriginal())
            {
                // The same value is passed as both damage arguments, so the displayed and applied
                // amounts match.
                DoDamageEnemyBoth(skillTarget[i]
                    , pow
                    , pow
                    , true);
            }
        }
	}

	/// <summary>
	/// Armor-pierce dispatch. A Hero_e target means enemies hit the hero pool, and Enemy_e means
	/// heroes hit enemies. Other_e does nothing.
	/// </summary>
	private void DoSkillDamageArmorPierceAttack(SkillData.Info info)
	{
		switch (this.getSkillTargetDamage())
		{
			case MonsterModelData.PartyGroup.Hero_e:
				DoSkillDamageAPKHero(info, this.skillModel);
				break;
			case MonsterModelData.PartyGroup.Enemy_e:
				DoSkillDamageAPKEnemy(info, this.skillModel);
				break;
			case MonsterModelData.PartyGroup.Other_e:
				break;
		}
	}

	protected virtual void DoSkillDamageAPKEnemy(SkillData.Info info, MonsterModel model)	// 味方によるスキルダメージ
	{
		// The effect value is a percent; it is divided by 100 below and used as the skill
		// multiplier.
		float rage1Pow = this.getSkillEffectRandom1(info, MonsterModelData.PartyGroup.Hero_e);
		ulong damage;
		DebugDamageData debug = new DebugDamageData();
		for (int i = 0; i < this.skillTarget.Length; ++i)
		{
			if (this.skillTarget[i] != null
				&& this.skillTarget[i].IsAliveOriginal())
			{
				debug = new DebugDamageData();
				debug.damageType = 2;
				// Both defense arguments are 0, so the target's defense plays no part. Only its
				// attribute is used against the skill attribute taken from `effectParam1_4`.
				debug = GetCalcSkillAttack(
					this.GetHeroAttackerAttack(model.Attack),
					0,
					0,
					(rage1Pow / 100),
					ObneRixAttr.ConvertAttrToOld((uint)info.effectParam1_4),
					this.skillTarget[i].Attr,
					this.heroCondition,
					this.heroLeader,
					this.emptyCondition,
					this.emptyCondition,
					debug,
					true
					);
				debug = AdjustEnemyDamageRate(debug);
				// The adjust factor is reset to 1 after the enemy damage rate, so only `GutsMagni`
				// scales the two values below.
				debug.adjust = 1.0f;
				// `damage` starts from the pre-adjust value and feeds only the second popup
				// figure. `debug.damage` is what is actually subtracted.
				damage = debug.preDamage;
				damage = (ulong)Mathf.Ceil((float)damage * debug.adjust * GutsMagni);
				debug.damage = (ulong)Mathf.Ceil((float)debug.damage * debug.adjust * GutsMagni);

				if (Debug.isDebugBuild && SceneBase._config.isShowConsole)
				{
					Debug.Log("調整倍率:" + debug.adjust + " その他補正後のダメージ:" + debug.damage);
				}

				// The damage data is stored on the target before `DoDamageEnemy`, so it stays
				// available for the debug display.
				skillTarget[i].damageData = debug;
				DoDamageEnemy(skillTarget[i], debug.damage, false, true);
				if (isDebug && SceneBase._config.isShowConsole)
				{
					skillTarget[i].damageData.ShowInfo();
				}
				PopupEnemyDamage(debug.damage, damage, skillTarget[i], true);
                PlayTreasureBoxDamage();

                // KPI仕込
                Singleton<KPIManager>.GetInstance().AddSkillDamage(model.Slot, debug.damage);
			}
		}
		if (isDebug)
		{
			// In debug mode every hero model receives the damage data of the last hit target.
			for (int i = 0; i < this.heroModel.Length; ++i)
			{
				if (this.heroModel[i] != null)
				{
					this.heroModel[i].damageData = debug;
				}
			}
		}
	}

	protected virtual void DoSkillDamageAPKHero(SkillData.Info info, MonsterModel model)	// 敵によるスキルダメージ
	{
		// An enemy skill hits the shared hero HP pool once, not per hero.
		float rage1Pow = this.getSkillEffectRandom1(info, MonsterModelData.PartyGroup.Enemy_e);

		addDamageMessage = "";

		heroDame.damageType = 2;
		heroDame = GetCalcSkillAttack(
			this.GetEnemyAttackerAttack(model.Attack),
			0,
			0,
			(rage1Pow / 100),
			ObneRixAttr.ConvertAttrToOld((uint)info.effectParam1_4),
			0,
			this.enemyCondition,
			this.enemyLeader,
			this.emptyCondition,
			this.emptyCondition,
			heroDame,
			false
		);
		heroDame.adjust = 1f;
		// Defense-reducing skills are applied before the hero damage rate. The debug-only
		// `notLDamage` gets the same defense step.
		heroDame.damage = (ulong)Mathf.Ceil(CheckDefenseDamageSkill(heroDame.damage, true) * heroDame.adjust);
		heroDame = AdjustHeroDamageRate(heroDame);
		if (isDebug && SceneBase._config.isShowConsole)
		{
			heroDame.notLDamage = (ulong)Mathf.Ceil(CheckDefenseDamageSkill(heroDame.notLDamage, true) * heroDame.adjust);
		}

		if (Debug.isDebugBuild && SceneBase._config.isShowConsole)
		{
			Debug.Log("計算値:" + heroDame.preDamage + " 調整倍率:" + heroDame.adjust + "その他補正後のダメージ:" + heroDame.damage);
		}

		// When the damage exceeds the remaining HP, the unsigned arithmetic here works out to
		// `HeroHP`, so the pool is never taken below zero.
		ulong subvalue = heroDame.damage > this.HeroHP ? (this.HeroHP - heroDame.damage) + heroDame.damage : heroDame.damage;
		this.HeroHP -= (uint)subvalue;

		if (this.heroHpCounter != null)
		{
			this.heroHpCounter.SubValue(subvalue);
		}
		if (this.heroHpGuage != null)
		{
			this.heroHpGuage.SubValue(subvalue);
		}
		// The popup is anchored to `skillTarget[0]`, so that slot must be filled. The extra damage
		// message is cleared after use.
		PopupHeroDamage(heroDame.damage, heroDame.damage, this.skillTarget[0], this.addDamageMessage);
		this.addDamageMessage = "";
		addHeroTotalDamage(subvalue);
		CheckDamageAddSkill(subvalue);

		if (isDebug && SceneBase._config.isShowConsole)
		{
			Debug.Log("味方ダメージ" + subvalue);
			heroDame.ShowInfo();
			for (int i = 0; i < this.enemyModel.Length; ++i)
			{
				if (this.enemyModel[i] != null)
				{
					this.enemyModel[i].damageData = heroDame;
				}
			}
		}

		// Hero damage adds the miracle combo's total rate to `mStackReleaseMagni` and then fails
		// the combo. The top-out and cancel paths follow the same order.
		this.mStackReleaseMagni += this.mMiracleCombo.TotalRate;
		this.mMiracleCombo.OnFailed();
	}

	/// <summary>
	/// `effectRandom1` is the amount added to the battle timer. The down variant negates the same
	/// field.
	/// </summary>
	private void DoSkillUpBattleTime(SkillData.Info info)
	{
		this.sceneObnerixMain.changeBattleTimer(info.effectRandom1);
		Debug.Log("バトル時間加算: " + info.effectRandom1);
	}

	private void DoSkillSetMaxBattleTime(SkillData.Info info)
	{
		this.sceneObnerixMain.setMaxBattleTimer(info.effectRandom1);
		Debug.Log("最大バトル時間セット: " + info.effectRandom1);
	}

	private void DoSkillDownBattleTime(SkillData.Info info)
	{
		this.sceneObnerixMain.changeBattleTimer(-info.effectRandom1);
		Debug.Log("バトル時間減算: " + info.effectRandom1);
	}

	/// <summary>
	/// Reports whether recovery would have any effect. For heroes this checks the pooled HP against
	/// the team max. For enemies it needs a non-null model below `MaxHP`. Other_e always passes.
	/// The `info` argument is not read.
	/// </summary>
	protected virtual bool CheckRecoveryMaxHp(MonsterModelData.PartyGroup group, MonsterModel model, SkillData.Info info = null)
	{
		bool result = false;
		switch (group)
		{
			case MonsterModelData.PartyGroup.Hero_e:
				if (this.HeroHP < GetHeroTotalMaxHp())
					result = true;
				break;
			case MonsterModelData.PartyGroup.Enemy_e:
				if (model != null && model.OriginalHP < model.MaxHP)
					result = true;
				break;
			case MonsterModelData.PartyGroup.Other_e:
				result = true;
				break;
		}

		return result;
	}

	/// <summary>
	/// The recovery target group picks hero or enemy handling. Other_e does nothing.
	/// </summary>
	protected virtual void DoSkillRecovery(SkillData.Info info)
	{
		switch (this.getSkillTargetRecovery())
		{
			case MonsterModelData.PartyGroup.Hero_e:
				DoSkillRecoveryHero(info);
				break;
			case MonsterModelData.PartyGroup.Enemy_e:
				DoSkillRecoveryEnemy(info);
				break;
			case MonsterModelData.PartyGroup.Other_e:
				break;
		}
	}

	protected virtual void DoSkillRecoveryHero(SkillData.Info info)
	{
		ulong recovery = 0;
		float rage1Pow = this.getSkillEffectRandom1(info, MonsterModelData.PartyGroup.Hero_e);

		// Digit means a flat amount, and Percent is a share of the team max HP rounded up. For
		// example, 15% of 2000 gives 300. Any other value type leaves 0, which still triggers the
		// popup.
		if (info.effectParam1_2 == (int)SkillData.EffectValueType.Digit){
			recovery = (ulong)(rage1Pow);
		}else if (info.effectParam1_2 == (int)SkillData.EffectValueType.Percent){
			recovery = (ulong)(Mathf.Ceil((float)this.GetHeroTotalMaxHp() * rage1Pow / 100));
		}


		DoSkillRecoveryHero(recovery);
	}

	/// <summary>
	/// Uses the default hero popup positions.
	/// </summary>
	protected void DoSkillRecoveryHero(ulong recovery)
	{
		DoSkillRecoveryHero(recovery, HERO_POP_FROM, HERO_POP_TO);
	}

	protected void DoSkillRecoveryHero(ulong recovery, Vector3 from, Vector3 to)
	{
		// Caps healing at the missing HP. For example, max 1000 with HP 900 and recovery 300 adds
		// 100. The popup below still shows the requested 300.
		ulong subvalue = (this.HeroHP + recovery) >= this.GetHeroTotalMaxHp() ? this.GetHeroTotalMaxHp() - this.HeroHP : recovery;
		this.HeroHP += (uint)subvalue;

		if (this.heroHpCounter != null)
		{
			this.heroHpCounter.AddValue(subvalue, false);
		}
		if (this.heroHpGuage != null)
		{
			this.heroHpGuage.AddValue(subvalue);
		}
		PopupHeroRecovery(recovery, null);
	}

	protected void DoSkillRecoveryEnemy(MonsterModel target, ulong recovery)
	{
		DoRecoveryEnemyBoth(target, recovery);
	}

	/// <summary>
	/// Each living target is healed separately. Percent uses that target's own `MaxHP`, so equal
	/// percents give different amounts per enemy.
	/// </summary>
	protected virtual void DoSkillRecoveryEnemy(SkillData.Info info)
	{
		ulong recovery = 0;
		float rage1Pow = this.getSkillEffectRandom1(info, MonsterModelData.PartyGroup.Enemy_e);
		for (int i = 0; i < this.skillTarget.Length; ++i)
		{
			if (this.skillTarget[i] != null
				&& this.skillTarget[i].IsAliveOriginal()
				)
			{
				recovery = 0;
				if (info.effectParam1_2 == (int)SkillData.EffectValueType.Digit)
				{
					recovery = (ulong)rage1Pow;
				}
				else if (info.effectParam1_2 == (int)SkillData.EffectValueType.Percent)
				{
					recovery = (ulong)Mathf.Ceil((float)this.skillTarget[i].MaxHP * rage1Pow / 100);
				}
				DoRecoveryEnemyBoth(this.skillTarget[i], recovery);
			}
		}
	}

	//---- ドロップするブロックの色に応じたスキルの効果処理
	protected virtual void HealMinoDrop(ObnerixBase.BlockType minoType)
	{
		// Colors map to condition ids 38 to 43, which `ConvertSkillTypeToCondition` produces from
		// effect types 26 to 31. A color not listed leaves id 0, which is still looked up.
		int condId = 0;

		switch (minoType)
		{
			//　赤ならID40 の(ドロップした色が対応している間)スキルを調べる
			//　回復するダメージ量をレスポンスしてくる
			case ObnerixBase.BlockType.Red_e:
				condId = 40;
				break;

			//　黄ならID38 の(ドロップした色が対応している間)スキルを調べる
			//　回復するダメージ量をレスポンスしてくる
			case ObnerixBase.BlockType.Yellow_e:
				condId = 38;
				break;

			//　緑ならID41 の(ドロップした色が対応している間)スキルを調べる
			//　回復するダメージ量をレスポンスしてくる
			case ObnerixBase.BlockType.Green_e:
				condId = 41;
				break;

			//　青ならID43 の(ドロップした色が対応している間)スキルを調べる
			//　回復するダメージ量をレスポンスしてくる
			case ObnerixBase.BlockType.Blue_e:
				condId = 43;
				break;

			//　橙ならID39 の(ドロップした色が対応している間)スキルを調べる
			//　回復するダメージ量をレスポンスしてくる
			case ObnerixBase.BlockType.Orange_e:
				condId = 39;
				break;

			//　紫ならID42 の(ドロップした色が対応している間)スキルを調べる
			//　回復するダメージ量をレスポンスしてくる
			case ObnerixBase.BlockType.Purple_e:
				condId = 42;
				break;
		}

		// Powers of all active leader conditions with this id are added together. The sum is then
		// truncated to a whole number and healed.
		if (this.heroLeader.CheckCondition(condId)) {
			float drainDamage = 0.0f;

			TeamCondition.Condition[] conds = this.heroLeader.GetConditionInfo(condId);
			for (int i = 0; i < conds.Length; i++) {
				drainDamage += conds[i].power;
			}
			DoSkillRecoveryHero((ulong)drainDamage);
		}
	}
	
	//-- トップアウト時
	//---- 降ってくるブロックが積みきれなかった(積めなかった)時
	protected virtual ulong calcTopOutDamage()
	{
		// The base top-out damage is the rate times the team max HP, rounded up. Condition 37, set
		// by effect type 15, reduces it.
		float calcDamageRate = this.sceneObnerixMain.TopoutDamageRate;
        ulong topoutDamage = (ulong)(Mathf.Ceil((float)this.GetHeroTotalMaxHp() * calcDamageRate));
		float reduceRate = 0.0f;

		// Leader and team conditions both add to the reduction, each contributing the skill's
		// effect value over 100.
		if (this.heroLeader.CheckCondition(37) == true)
		{
			TeamCondition.Condition[] conds = this.heroLeader.GetConditionInfo(37);
			for (int i = 0; i < conds.Length; i++)
			{
				SkillData.Info skillInfo = SkillData.GetSkill(conds[i].skillId);
				reduceRate += this.getSkillEffectRandom1(skillInfo, MonsterModelData.PartyGroup.Hero_e) / 100.0f;
			}
		}

		if (this.heroCondition.CheckCondition(37) == true)
		{
			TeamCondition.Condition[] conds = this.heroCondition.GetConditionInfo(37);
			for (int i = 0; i < conds.Length; i++)
			{
				SkillData.Info skillInfo = SkillData.GetSkill(conds[i].skillId);
				reduceRate += this.getSkillEffectRandom1(skillInfo, MonsterModelData.PartyGroup.Hero_e) / 100.0f;
			}
		}

		// For example, max HP 5000 at rate 0.2 gives 1000. Reductions of 30 and 25 give 0.55 and
		// 550, so 450 is returned. A total rate of 1 or more returns 0.
		ulong reducedDamage = (ulong)((float)topoutDamage * reduceRate);
		ulong result = (uint)((reducedDamage >= topoutDamage) ? 0 : (topoutDamage - reducedDamage));
		return result;
	}

	//---- 呼び出し元が共通化してある為、Battleにメソッドが存在しています。
	protected virtual void DoDamageTopOut()
	{
		// The counter and gauge lose only the HP actually left, while the popup shows the full
		// top-out damage.
		ulong topoutDamage = this.calcTopOutDamage();

		if (topoutDamage != 0) {
			if (HeroHP <= topoutDamage)
			{
				heroHpCounter.SubValue(HeroHP);
				heroHpGuage.SubValue(HeroHP);
				PopupHeroDamage(topoutDamage, topoutDamage, "");
				// Lethal top-out stops the battle through `deadState`, and HP is set to 0.
				deadState = Battle.Stop_e;
				HeroHP = 0;
			}
			else
			{
				heroHpCounter.SubValue(topoutDamage);
				heroHpGuage.SubValue(topoutDamage);
				PopupHeroDamage(topoutDamage, topoutDamage, "");
				HeroHP -= (uint)topoutDamage;
			}

			// KPI仕込
			Singleton<KPIManager>.GetInstance().SumValue("totalDamageFromEnemy", topoutDamage);

			if (HeroHP <= 0)
			{
				Singleton<KPIManager>.GetInstance().SetAvgAdjust();
			}
		}

		// The steps from here on run even when the damage is 0. Every non-friend hero plays a hit
		// motion, the combo fails, and the field-clear message is sent.
		foreach (MonsterModel hModel in heroModel)
		{
			if (hModel == null || hModel.IsFriend() == true) continue;
			hModel.DoDamageMotion();
		}
		
		this.mStackReleaseMagni += this.mMiracleCombo.TotalRate;
		this.mMiracleCombo.OnFailed();
		this.SendWinLose(true);
		this.sendBattleScene(BattleSendType.FieldClear_e);
	}

    /// <summary>
    /// Collects the model slots of taunting (TANK) conditions, skipping entries whose slot is -1.
    /// </summary>
    protected virtual List<int> getTankIndexList(TeamCondition teamCondition)
    {
        TeamCondition.Condition[] infos = teamCondition.GetConditionInfo(TeamCondition.TANK);

        List<int> tanks = new List<int>();
        foreach (TeamCondition.Condition info in infos)
        {
            if (info.useSkillSlot == -1) continue;
 
            tanks.Add(info.useSkillSlot);   
        }
        return tanks;
    }

	/// <summary>
	/// The enemy-side tank list is checked against each living enemy's `ModelIndex`. The loop does
	/// not stop on a match, so `index` ends at the last matching enemy. The result is false, with
	/// index 0, when none match.
	/// </summary>
	protected virtual bool lotteryEnemyByTank(MonsterModel attackModel, out int index)
	{
        bool result = false;
        index = 0;

        List<int> tanks = getTankIndexList(enemyCondition);
        
        if (tanks.Count != 0)
        {
            for (int i = 0; i < enemyModel.Length; ++i)
            {
                if (null == enemyModel[i])
                {
                    continue;
                }
                
                // HP0
                if (!enemyModel[i].IsAliveOriginal())
                {
                    continue;
                }
                
                // ModelIndex == 挑発情報のSlotId
                if (!tanks.Contains(enemyModel[i].ModelIndex))
                {
                    continue;
                }
                
                index = i;
                result = true;
            }
        }

        return result;
	}

	protected void CancelEffectMotion(bool deadMotion = true)
	{
		this.NoneActiveAllEffect();
		// Effects and play data are cleared before the models, and all three groups are cancelled.
		// Reinforcements may be absent, so that array is null-checked.
		this.PlayDataClear();

		foreach (MonsterModel npc
			in heroModel)
		{
			if (npc == null) continue;

			npc.Cancel(deadMotion);
		}
		if (this.reinforcementsModel != null) {
			foreach (MonsterModel npc in this.reinforcementsModel) {
				if (null == npc)
				{
					continue;
				}
				
				npc.Cancel(deadMotion);
			}
		}
		foreach (MonsterModel npc
			in enemyModel)
		{
			if (npc == null) continue;

			npc.Cancel(deadMotion);
		}
		// The battle turn count is resynced to the puzzle turn count, so cancelled turns do not
		// drift.
		this.battleTurnCount = this.pazzleTurnCount;
	}

	public void CancelModelsAttackData()
	{
		// The hero damage total is reset first, then every model's pending attack data is dropped.
		// After that, each enemy slot goes to `DoCancelDamageEnemy`.
		resetHeroTotalDamage();
		foreach (MonsterModel npc
			in heroModel)
		{
			if (npc == null) continue;

			npc.CancelAttackData();
		}

		if (this.reinforcementsModel != null) {
			foreach (MonsterModel npc in this.reinforcementsModel) {
				if (null == npc) {
					continue;
				}
				
				npc.CancelAttackData();
			}
		}

		foreach (MonsterModel npc
			in enemyModel)
		{
			if (npc == null) continue;

			npc.CancelAttackData();
		}

		foreach (MonsterModel npc in enemyModel) {
			DoCancelDamageEnemy(npc);
		}
	}
	/// <summary>
	/// Cancelled attack data is resolved right away for the side that owns it. Groups not listed
	/// are ignored.
	/// </summary>
	public void DoCancelModelAD(MonsterModelData.AttackData attack)
	{
		switch (attack.MyGroup)
		{
			//味方
			case MonsterModelData.PartyGroup.Hero_e:
				DoCancelHeroAD(attack);
				break;
		//敵
		case MonsterModelData.PartyGroup.Enemy_e:
			DoCancelEnemyAD(attack);
			break;
		}
	}

	void DoCancelHeroAD(MonsterModelData.AttackData attack)
	{
		if (attack.TargetGroup == MonsterModelData.PartyGroup.Enemy_e)
		{
			// A target index of -1 means no enemy was drawn, and nothing happens.
			int attackTarget = LotteryEnemy(attack);

			if (attackTarget != -1)
			{
                ulong damage = 0;

                ulong damageBasic = GetCalcAttackDamage(
                    GetHeroAttackerAttack(attack.Attack),
                    enemyModel[attackTarget].Defense,
                    attack.Magni,
                    attack.Attr,
                    enemyModel[attackTarget].Attr,
                    heroCondition,
                    heroLeader,
                    enemyCondition,
                    enemyLeader,
                    false
                );

                damageBasic = CheckRevenge(damageBasic);

                damageBasic = (ulong)Mathf.Ceil((float)damageBasic * 1.0f * this.GutsMagni);

                // The damage applied is the value computed with the final flag true. Revenge is
                // applied next, and `GutsMagni` scales it, rounded up.
                damage = GetCalcAttackDamage(
                    GetHeroAttackerAttack(attack.Attack),
                    enemyModel[attackTarget].Defense,
                    attack.Magni,
                    attack.Attr,
                    enemyModel[attackTarget].Attr,
                    heroCondition,
                    heroLeader,
                    enemyCondition,
                    enemyLeader,
                    true
                );

                damage = CheckRevenge(damage);

                damage = (ulong)Mathf.Ceil((float)damage * 1.0f * this.GutsMagni);

				if (Debug.isDebugBuild && SceneBase._config.isShowConsole)
				{
					Debug.Log("調整倍率:" + 1.0f + " その他補正後のダメージ:" + damage);
				}

				// `DoDamageEnemy` returns the amount actually removed. That amount, not the
				// computed damage, is stored on the attack before the follow-up skills.
				ulong subvalue = DoDamageEnemy(enemyModel[attackTarget], damage, false, true);
				attack.Damage = subvalue;
				attack.SetTarget(enemyModel[attackTarget]);

				this.CheckDamageAddSkill(attack);

				AddSkillEffect(attack, false);
				Debug.Log("HeroCancel:" + subvalue);
			}
		}
	}

	protected virtual void DoCancelEnemyAD(MonsterModelData.AttackData attack)
	{
		if (attack.TargetGroup == MonsterModelData.PartyGroup.Enemy_e)
		{
			// The hero model picked here only supplies defense and the popup anchor. The damage
			// comes out of the shared HP pool.
			int attackTarget = LotteryHero((MonsterModel)attack.MySelf);

            ulong damage = 0;

            damage = GetCalcAttackDamageToHero(
                GetEnemyAttackerAttack(attack.Attack),
                heroModel[attackTarget].Defense,
                attack.Magni,
                0,
                0,
                enemyCondition,
                enemyLeader,
                heroCondition,
                heroLeader,
                false
            );

            damage = (ulong)Mathf.Ceil((float)damage * 1.0f);
            damage = CheckDefenseDamageSkill(damage);

			if (Debug.isDebugBuild && SceneBase._config.isShowConsole)
			{
				Debug.Log("調整倍率:" + 1.0f + " その他補正後のダメージ:" + damage);
			}

            // Subtraction is capped at the remaining HP. The popup still shows the uncapped
            // damage.
            ulong subvalue = damage >= this.HeroHP ? this.HeroHP : damage;
            this.heroHpCounter.SubValue(subvalue);
			this.heroHpGuage.SubValue(subvalue);
			PopupHeroDamage(damage, damage, heroModel[attackTarget]);
			this.HeroHP -= (uint)subvalue;
			attack.Damage = subvalue;	
			attack.SetTarget(heroModel[attackTarget]);
			addHeroTotalDamage(attack.Damage);

			CheckDamageAddSkill(attack);

			AddSkillEffect(attack, false);
			                                   
			this.mStackReleaseMagni += this.mMiracleCombo.TotalRate;
			this.mMiracleCombo.OnFailed();
			Debug.Log("EnemyCancel:" + subvalue);
		}
	}

	/// <summary>
	/// Ignores the model and forwards to the overload below.
	/// </summary>
	protected virtual int LotteryEnemyBySkill(SkillData.Info info, MonsterModel model, bool attack = false)
	{
		return this.LotteryEnemyBySkill(info, attack);
	}

	/// <summary>
	/// Picks the enemy a hero skill should aim at. A tank takes priority for attacks, then a
	/// manually chosen target (`AttackTarget` is 1-based). Otherwise each living enemy gets a
	/// weighted score and the highest wins. When `AttackTarget` is 0 and no hero exists, -1 is
	/// returned.
	/// </summary>
	protected virtual int LotteryEnemyBySkill(SkillData.Info info, bool attack = false)
	{
		float[] whReachForEnemyArray = new float[this.enemyModel.Length];
		
		float whReachForEnemyMax = 0;
		float firstHpReachForEnemy = 0;
		ulong damagesByTarget = 0;
		uint whRestHpForEnemy = 0;
		MonsterModel whAttackEndureForEnemyModel = null;
		int attackTarget = this.AttackTarget - 1;

		int whHighestReachForEnemyModelIndex = -1;
		
		if (attack == true) {
			int index = 0;
			if (this.lotteryEnemyByTank(this.skillModel, out index)) {
				return index;
			}
		}
		if (this.AttackTarget > 0)
		{
			return attackTarget;	// last target choose
		}
		//味方を取得
		if (this.heroModel == null)
		{
			return attackTarget;
		}
		
		for (int i = 0; i < heroModel.Length; i++) {
			if (heroModel[i] != null) {
				// The first non-null hero stands in as the defender when estimating each enemy's
				// attack.
				whAttackEndureForEnemyModel = heroModel[i];
				break;
			}
		}
		if (whAttackEndureForEnemyModel == null) {
			return attackTarget;
		}
		
		float power = this.getSkillEffectRandom1(info, MonsterModelData.PartyGroup.Hero_e);
		
		for (int i = 0; i < this.enemyModel.Length; ++i)
		{
			whReachForEnemyArray[i] = 0.0f;
			
			if (this.enemyModel[i] == null) {
				continue;
			}
			if (this.enemyModel[i].IsAliveOriginal())
			{
				// The estimate depends on skill type and is capped at the enemy's current HP.
				// Skill types not listed estimate 0.
				if (info.effectType1 == (int)SkillData.SkillType.DamageMyAttack_e) {
					DebugDamageData meDamage = new DebugDamageData();
					meDamage.damageType = 2;
					meDamage = this.GetEnemyDefence(meDamage);
					meDamage = GetCalcSkillAttack(
						GetHeroAttackerAttack(skillModel.Attack),
						enemyModel[i].Defense,
						enemyModel[i].Defense,
						(power / 100),
						ObneRixAttr.ConvertAttrToOld((uint)info.effectParam1_4),
						enemyModel[i].Attr,
						heroCondition,
						heroLeader,
						enemyCondition,
						enemyLeader,
						meDamage,
						true
						);
					damagesByTarget = meDamage.damage > this.enemyModel[i].HP ? this.enemyModel[i].HP : meDamage.damage;
				}
				else if (info.effectType1 == (int)SkillData.SkillType.DamageConstant_e ||
					info.effectType1 == (int)SkillData.SkillType.Drain_e)
				{
					damagesByTarget = (ulong)Mathf.Ceil(power * GetAttrMagni(ObneRixAttr.ConvertAttrToOld((uint)info.effectParam1_4), this.enemyModel[i].Attr));
					damagesByTarget = damagesByTarget > this.enemyModel[i].HP ? this.enemyModel[i].HP : damagesByTarget;
				}
				else if (info.effectType1 == (int)SkillData.SkillType.Rage_e) {
					float pow = power;
					// This repeats the rage formula from `DoSkillRage`, without the later attack
					// adjustments.
					float powRest = Mathf.FloorToInt(Mathf.Max(0.0f, (float)HeroHP / (float)GetHeroTotalMaxHp() * 100));
					ulong calcPow = (ulong)Mathf.Ceil(Mathf.Min((powRest + 1000) / ((powRest * powRest) + 1000) * pow, pow));
					damagesByTarget = calcPow;
					damagesByTarget = damagesByTarget > this.enemyModel[i].HP ? this.enemyModel[i].HP : damagesByTarget;
				}
				else
				{
					damagesByTarget = 0;
				}
				
				//이번 스킬로 얼마나 주는지 총합 계산용, 죽이면 높음.
				firstHpReachForEnemy = (float)damagesByTarget / (float)enemyModel[i].MaxHP * 10000000.0f;
				
				if (damagesByTarget >= this.enemyModel[i].HP)
				{
					firstHpReachForEnemy += 100000000.0f;
				}
				
				whReachForEnemyArray[i] += firstHpReachForEnemy;
				if (damagesByTarget > 0) {
					// The lost-HP term adds up to 1e5 when the target would be left at 0. It is
					// skipped when no damage is estimated.
					whRestHpForEnemy = damagesByTarget > this.enemyModel[i].HP ? 0 : (uint)(this.enemyModel[i].HP - damagesByTarget);
					//losthpの計算。死んでたら低い。
					float whReach2ForEnemy = 100000.0f - (float)whRestHpForEnemy / (float)enemyModel[i].MaxHP * 100000.0f;
					whReachForEnemyArray[i] += whReach2ForEnemy;
				}
				
				// Enemies closer to acting score higher. For example, an `AttackWait` of 3 adds
				// 70, and waits of 10 or more add 0.
				float score = (10.0f - this.enemyModel[i].AttackWait) * 10.0f;
				score = score < 0 ? 0 : score;
				whReachForEnemyArray[i] += score;
                
				ulong receiveDamageByEnemy = GetCalcAttackDamage(GetEnemyAttackerAttack(enemyModel[i].Attack), 
															whAttackEndureForEnemyModel.Defense, 
															1, 
															enemyModel[i].Attr, 
															whAttackEndureForEnemyModel.Attr, 
															enemyCondition, 
															enemyLeader, 
															heroCondition, 
															heroLeader,
															false);
				receiveDamageByEnemy = receiveDamageByEnemy > this.HeroHP ? this.HeroHP : receiveDamageByEnemy;
				
				// The enemy's threat to the hero pool adds 10 to 99, based on its capped damage as
				// a share of max HP.
				float damageReach = (float)receiveDamageByEnemy / (float)GetHeroTotalMaxHp() * 89.0f + 10;
				whReachForEnemyArray[i] += damageReach;

				// The random term breaks near-ties between enemies with otherwise equal scores.
				whReachForEnemyArray[i] += LotteryRandom();
			}
		}
		
		for (int i = 0; i < this.enemyModel.Length; ++i)
		{
			if (this.enemyModel[i] == null) {
				continue;
			}
			// The `>=` lets later enemies win ties, and any living enemy with a non-negative score
			// beats the start value of 0. When none are alive, -1 is returned.
			if (this.enemyModel[i].IsAliveOriginal() && whReachForEnemyArray[i] >= whReachForEnemyMax)
			{
				whReachForEnemyMax = whReachForEnemyArray[i];
				whHighestReachForEnemyModelIndex = i;
			}
		}

		return whHighestReachForEnemyModelIndex;
	}
	
	protected virtual bool ChangeStatus(SkillData.Info info, MonsterModelData.PartyGroup group, MonsterModel useMonsterModel, bool checkCondition)
	{
		TeamCondition condition = group == MonsterModelData.PartyGroup.Hero_e ? this.heroCondition : this.enemyCondition;

		// -1 means the skill type has no condition, and nothing is set.
		int id = this.ConvertSkillTypeToCondition(info);

		if (id == -1) {
			return false;
		}
		// PAZZLE SKILLの処理は　味方にすります
		if (SkillData.CheckPazzleSkill(info) == true)	{
			condition = this.heroCondition;
		}

		if (condition.CheckSpace() == false) {
			return false;
		}
		if (checkCondition) {
			// When the skill is not allowed to overwrite and `CheckConditionTypeRank` reports an
			// existing type/rank conflict, the new condition is rejected.
			if (condition.isEffectOl(info.skillId, info.effectOl) == false) {
				if (condition.CheckConditionTypeRank(info.effectOwType, info.effectOwRank)) {
                    return false;
                }
			}
		}
		bool poplus = false;
		// `&&` binds tighter than `||`, so only the first clause checks the caster's group. When
		// the skill is not turn-type, `poplus` becomes true if the enemy casts outside the
		// preemptive turn, or if the turn is preemptive, or in debug mode.
		if (this.skillModel.Group == MonsterModelData.PartyGroup.Enemy_e
            && ((isDebug || this.sceneModeObnerixQuest.MainTurn != ModeObnerixQuest.Turn.EnemyPreemptiveAttack_e) && !SkillData.CheckTurnType(info))
			|| ((isDebug || this.sceneModeObnerixQuest.MainTurn == ModeObnerixQuest.Turn.EnemyPreemptiveAttack_e) && !SkillData.CheckTurnType(info))
			) {
			poplus = true;
		}

		
        float rage1Pow = this.getSkillEffectRandom1(info, this.skillModel.Group);

		int result = condition.SetCondition(info.skillId, id, info.effectParam1_4, info.effectParam1_3,
		                    rage1Pow, info.icon, info.effectOwType, info.effectOwRank,
		                    this.CheckSkillAdvantage(info), SkillData.CheckTurnType(info),
		                                    
		                    poplus, info.effectParam1_1, useMonsterModel, info.effectOl);
		// A result of -1 means `SetCondition` failed. On success, the icons are refreshed and the
		// change is sent with the condition id, duration parameter and power.
		if (result != -1) {
			SetSkillIcon(condition, group);
			sendBattleScene(BattleSendType.ChangeStatus_e, id, info.effectParam1_3, rage1Pow);
			return true;
		} else {
			Debug.LogError("Error SetCondition");
		}

		return false;
	}

	protected void SetSkillIcon(TeamCondition condition, MonsterModelData.PartyGroup group)
	{
		// The Other group has no icon row and is ignored.
		if (group == MonsterModelData.PartyGroup.Hero_e)
		{
			this.buffParent.SetHeroIcon(condition);
		}
		else if (group == MonsterModelData.PartyGroup.Enemy_e)
		{
			this.buffParent.SetEnemyIcon(condition);
		}
	}

	protected virtual bool UpdateCondition(bool turnType)
	{
		bool result = false;
		// On the turn-type path, both sets are updated without adding a turn, and condition 44 is
		// re-enabled. On the other path, a turn is first added for each side with a living member.
		// The result is true if either set reports a change.
		if (true == turnType)
		{
			if (this.heroCondition.UpdateCondition(true))
				result = true;
			
			if (this.enemyCondition.UpdateCondition(true))
				result = true;
			
			updateObnerixMinoFallingSpeed();
			this.heroCondition.setEnable(44, true);
		} else {
			if (this.CheckPartyAliveOriginal())
			{
				this.heroCondition.AddTurn(false);
			}

			if (this.CheckEnemyAliveOriginal())
			{
				this.enemyCondition.AddTurn(false);
			}

			if (this.heroCondition.UpdateCondition(false)) {
				result = true;
			}
			
			if (this.enemyCondition.UpdateCondition(false))
			{
				result = true;
			}

			updateObnerixMinoFallingSpeed();
		}
		return result;
	}

	protected virtual void UpdateCondiIcon(int addTurn, bool turnType, bool isSkip = false)
	{
		// The skip path only redraws both icon rows from the current conditions, without advancing
		// turns or fading.
		if (!isSkip)
		{
			if (this.CheckPartyAliveOriginal())
			{
				this.buffParent.UpdateHeroTurn(addTurn, turnType);
			}

			if (this.CheckEnemyAliveOriginal())
			{
				this.buffParent.UpdateEnemyTurn(addTurn, turnType);
			}

			if (buffParent.CheckInvalid())
			{
				buffParent.SetHeroIconByBattle(heroCondition);
				buffParent.SetEnemyIconByBattle(enemyCondition);
			}

			this.buffParent.PlayChangeTurnAlpha();
		} else {
			buffParent.SetHeroIconByBattle(heroCondition);
			buffParent.SetEnemyIconByBattle(enemyCondition);
		}
	}

	public virtual void updateObnerixMinoFallingSpeed()
	{
		// Drop speed in percent starting at 100. For example, condition 55 with count 2 gives 100
		// - 40 = 60. A slow-drop puzzle skill that is still running adds its own rate.
		float rate = 100.0f;    // num of percent.
		
        bool isStepFuwa = false;

		if (this.heroLeader.CheckCondition(62))
		{
			rate += (float)(BERSERKERSKILL_DEF_RATE * this.heroLeader.GetTotalCount(62));
		}
		
		// ステップ　攻撃力アップ・初撃必殺
		if (this.heroLeader.CheckCondition(73))
		{
			rate += this.heroLeader.GetTotalPower(73);
		}
        // 攻撃アップ・攻撃力分次ターン軽減　攻撃力アップ
        if (this.heroCondition.GetTotalPower(55) > 0)
        {
            rate -= (float)(20 * this.heroCondition.GetTotalCount(55));
        }
		
		// スロードロップ
        DRASANEX.ObnerixQuest.PuzzleSkillBase skill = this.sceneObnerixMain.getPuzzleSkillManager().GetTurnBasedSkillbyType(SkillData.SkillType.SlowDrop_e);

		if (skill != null && !skill.IsDone)
		{
			DRASANEX.ObnerixQuest.IFallSpeedSkill e_fallSpeed = skill as DRASANEX.ObnerixQuest.IFallSpeedSkill;
			rate += (null == e_fallSpeed) ? 0 : e_fallSpeed.GetFallSpeedRate();
		}
		
		if (this.sceneObnerixMain.getPuzzleSkillManager().IsLockedSkill)
		{
			isStepFuwa = true;
		}

        // Only a negative rate is replaced by 1. A rate of exactly 0 is passed on.
        if (rate < 0.0f)
        {
            rate = 1.0f;
        }

        this.sceneObnerixMain.setFallingSpeedRate((int)rate, isStepFuwa);
	}

	void CorrectionCondition()
	{
		this.heroCondition.Correction();
		this.enemyCondition.Correction();		
	}
	#endregion

    #region setter & getter
    /// <summary>
    /// A null skill yields 0. The group is not used here.
    /// </summary>
    protected virtual float getSkillEffectRandom1(SkillData.Info info, MonsterModelData.PartyGroup group)
    {
        return info == null ? 0 : info.effectRandom1;
    }

    #endregion

    #region skill logic
    #region 種別コード　To 受け側無条件仕込メソド
    /// <summary>
    /// Maps an effect type to the condition id stored in `TeamCondition`, or -1 for unmapped types.
    /// Status, skill-delay and attribute-target types compute the id from their parameters. For
    /// example, type 15 gives 37 (top-out reduction), and type 56 gives 62 (read by the fall-speed
    /// code).
    /// </summary>
    protected int ConvertSkillTypeToCondition(SkillData.Info info)
    {
        if (info == null)
        {
            return -1;
        }

        switch(info.effectType1)
        {
        case (int)SkillData.SkillType.Status_e:                      return (int)TeamCondition.ConvertTarget(info.effectParam1_2);
        case 3:  return 3;
        case 4:  return 4;
        case 6:  return 6;
        case 8:  return 8;
        case 9:  return 9;
        case 10: return 10;
        case 11: return 11;
        case 17: return 1;
        case 20: return 35;
        case 21: return 12;
        case 24: return 68;
        case 25: return 69;
        case 15: return 37;
        case 26: return 38;
        case 27: return 39;
        case 28: return 40;
        case 29: return 41;
        case 30: return 42;
        case 31: return 43;
        case 33: return 45;
        case 46: return 70;
        case 47: return 71;
        case 48: return 72;
        case 54: return 73;
        case 34: return 46;
        case 35: return 47;
        case 38: return 50;
        case 39: return 51;
        case 40: return 52;
        case 42: return 53;
        case 43: return 54;
        case 44: return 55;
        case 49: return 56;
        case (int)SkillData.SkillType.SkillDelay_e:                 return TeamCondition.ConvertSkillDelay(info.effectParam1_2, info.effectParam1_4);
        case 50: return 58;
        case 51: return 61;
        case 52: return 59;
        case 53: return 60;
        case 56: return 62;
        case 2:  return 2;
        case 32: return 44;
        case 63: return 63;
        case 65: return 64;
        case 55: return 65;
        case 66: return 66;
        case 45: return 67;
        case 77: return 74;
        case 78: return 75;
        case 88: return 76;
        case 89: return 77;
        case 91: return TeamCondition.ConvertTargetAttr(info.effectParam1_2, false);
        case 92: return TeamCondition.ConvertTargetAttr(info.effectParam1_2, true);
        }
        return -1;
    }

    /// <summary>
    /// スキルを効果から説明文に変換する
    /// </summary>
    public static string DebugGetSkillTypeText(SkillData.Info info)
    {
        if (info == null)
        {
            return string.Empty;
        }
        
        // Types outside Status up to End have no text and return empty.
        if (info.effectType1 < (int)SkillData.SkillType.Status_e
            || info.effectType1 >= (int)SkillData.SkillType.End_e)
        {
            return string.Empty;
        }
        
        if (info.effectType1 == (int)SkillData.SkillType.Status_e)
        {
            return TeamCondition.DebugGetTargetText(info.effectParam1_2);
        }

        // `Enum.GetName` returns null if the value has no named member.
        return System.Enum.GetName(typeof(SkillData.SkillType), info.effectType1);
    }
    #endregion

    /// <summary>
    /// 処理前の仕込メソッド
    /// </summary>
    bool CheckCondition(SkillData.Info info, MonsterModelData.PartyGroup group)
    {
        // Resolves the condition set the same way as `ChangeStatus`, but only checks whether the
        // mapped condition is present.
        TeamCondition condition = group == MonsterModelData.PartyGroup.Hero_e ? this.heroCondition : this.enemyCondition;

        int id = this.ConvertSkillTypeToCondition(info);
        
        if (id == -1)
        {
            return false;
        }
        // PAZZLE SKILLの処理は　味方にすります
        if (SkillData.CheckPazzleSkill(info) == true)	{
            condition = this.heroCondition;
        }

        return condition.CheckCondition(id);
    }
    #endregion
}
