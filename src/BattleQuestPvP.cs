/**
 * BattleQuestPvP.cs
 * 対人クエスト用バトルクラス
 */

using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Battle logic for a quest fought against another player's team, built on BattleQuest. The
/// opposing team shares one HP pool (AllEnemyHp) shown on a single bar. Damage is scaled by the
/// quest's dmgRate and dmgRateOpponent values. Targets are chosen by taunt first, otherwise by the
/// slot that mirrors the attacker's own ModelIndex. Enemy skills count down one unit per
/// UpdateSkillTime call and fire through LotteryAiPvP.
/// </summary>
public class BattleQuestPvP : BattleQuest
{
    /** 敵のパズル上のテクニカル値 */
    protected const float ENEMY_PAZZLE_TECHNIQUE = 1.0f;
	
	/** 敵体力計オブジェクトディスタンス */
    private const float ENEMY_HP_COUNTER_OFFSET = 350f;

    /// <summary>コンストラクタ</summary>
    public BattleQuestPvP()
        : base()
    {

    }

    /// <summary>属性倍率取得</summary>
    /// <param name="attr">攻撃者属性</param>
    /// <param name="weak">被ダメージ者属性</param>
    protected override float GetAttrMagni(uint attr, uint weak)
    {
        // Uses the PvP attribute table instead of the quest table, so every attribute multiplier
        // in this class goes through it.
        return ObneRixAttr.GetMagniPvP(attr, weak);
    }

    //----------------------------------------------------

    /// <summary>敵HPバー生成</summary>
    protected override void CreateEnemyHpBar()
    {
        // 敵HP管理クラス生成
        EnemyHpBarMangerPvP _ehpMngPvP = new EnemyHpBarMangerPvP();

		// HP外枠背景生成
        UISlicedSprite back = SceneBase._guiMng.CreateSprite<UISlicedSprite>(
            "EnemyHpBack", nguiPBase, obnerixAtlas, "HpFrameHero",
            new Vector3(180f, 176f - sceneObnerixMain.GRID_TOP_Y_OFFSET, 100f),
            UIWidget.Pivot.Center);
        // The sprite is created at its natural size and then stretched to the frame size here.
        back.transform.localScale = new Vector3(274f, 26f, 1f);
        _ehpMngPvP.SetBackGround(back);
        back = null;

        // HPゲージ生成
        UIFilledSprite spr = SceneBase._guiMng.CreateSprite<UIFilledSprite>("EnemyHpGauge", nguiPBase, obnerixAtlas, "HpHero",
            Vector3.zero, UIWidget.Pivot.BottomRight);
        // The gauge fills horizontally from a bottom-right pivot. Its Y is shifted by
        // GRID_TOP_Y_OFFSET like the background so the two stay aligned.
        HpGuage gauge = new HpGuage(spr,
            new Vector3(313f, 166.5f - sceneObnerixMain.GRID_TOP_Y_OFFSET, 90f),
            new Vector3(266, 18f, 0f),
            UIFilledSprite.FillDirection.Horizontal,
            1.0f, true);
        _ehpMngPvP.SetGuage(gauge);
        spr = null;

		// 数値部分生成
		GameObject counter = SceneBase._guiMng.InstantiateUI("HeroHpCounter", nguiPBase.transform);
		// Starts from the prefab's own local position and shifts it right by
		// ENEMY_HP_COUNTER_OFFSET and up by the grid offset. Example: a prefab at x = -175 ends at
		// x = 175.
		Vector3 counterPos = counter.transform.localPosition;
		counterPos.x += ENEMY_HP_COUNTER_OFFSET;
		counterPos.y -= sceneObnerixMain.GRID_TOP_Y_OFFSET;
		counter.transform.localPosition = counterPos;
		HeroHpCounter counterScript = counter.GetComponent<HeroHpCounter>();
		_ehpMngPvP.SetHpCounter(counterScript);

        // 敵HP管理クラスセット
        enemyHpMng = _ehpMngPvP;
    }

    /// <summary>敵HPバー設定</summary>
    protected override void SetEnemyHpBar()
    {
        // Bar index 1 is the single combined bar. It is set to the pooled current HP out of the
        // summed max HP of all opponents.
        enemyHpMng.SetValue(1, AllEnemyHp, GetEnemyTotalMaxHp(), 0, 0);
        SetTargetEnemyArea (enemyCount);
    }

    //----------------------------------------------------

    /// <summary>敵攻撃実行</summary>
    protected override void DoEnemyAttack(int turn)
    {
        // ダメージ計算で使用する
        int atkCount = 0;
        // Both rates stay zero in PvP, so Accumulation receives no charge or skip bias.
        float preAttackRate = 0f;   // 空溜まり比率
        float skipAttackRate = 0f;  // 空スキップ比率

        // 敵のスタック段数を平均値から抽選
        enemystackLine = enemyStackAvgLine + RandomGenerator.Range(0, 3) + RandomGenerator.Range(0, 3) - 2;
        if (enemystackLine <= 0)
        {
            enemystackLine = 1;
        }
        if (enemystackLine > 12)
        {
            enemystackLine = 12;
        }

        // Walks the opposing slots from last to first. Each one that attacks increments atkCount,
        // so the next one gets an extra 0.4 in Accumulation's fourth argument (0, 0.4, 0.8 and so
        // on).
        int index = enemyModel.Length - 1;
        while (0 <= index)
        {
            // Monsters already queued to use a skill this turn do not also make a normal attack.
            if (mEnemySkillUseModels.IndexOf(enemyModel[index]) >= 0)
            {
                --index;
                continue;
            }

            // The stack line gates deeper slots. Slot 0 always qualifies because the line is at
            // least 1. Slot 1 needs 4 or more, slot 2 needs 7 or more, and slot 3 needs 10 or
            // more.
            if (enemyModel[index].CheckEnemyAttack() && enemystackLine > index * 3)
            {
                enemyModel[index].Accumulation(
                    4, -1, 1, (float)atkCount * 0.4f, turn,
                    preAttackRate, skipAttackRate,
                    ENEMY_PAZZLE_TECHNIQUE);
                enemyModel[index].AttackCountStart(getAttackDelayTime());
                ++atkCount;
            }
            --index;
        }
    }

    /// <summary>バトル中攻撃処理</summary>
    protected override bool DoBattleAtackEnemy(MonsterModelData.AttackData aData, int line = 0, float magni = 0)
    {
        // All opponents share AllEnemyHp, so once the pool is empty no member may attack.
        if (!CheckEnemyAliveOriginal())
        {	// 敵が死亡しているなら中断
            return false;
        }

        if (aData.TargetGroup == MonsterModelData.PartyGroup.Enemy_e)
        {
            //------------------------
            // 通常攻撃
            int index = LotteryHero((MonsterModel)aData.MySelf, true);
            ulong damage = 0;
            ulong connectionDamage = 0;
            uint mAttack = GetEnemyAttackerAttack(aData.Attack);
            uint mAttr = aData.Attr;
            // Example: a magni of 0.5 gives a stack multiplier of 1.5.
            float stackReleaseMagni = magni + ENEMY_PAZZLE_TECHNIQUE;
            ulong cancelDamage = 0;
            int divisionLDamage = 1;

            MonsterModel attacker = (MonsterModel)aData.MySelf;
            addDamageMessage = string.Empty;

            // The two GetCalcStackDamage calls differ only in the bool before the last one. The
            // out values cancelDamage and divisionLDamage are overwritten by the second call. Each
            // result is scaled by GutsMagni, rounded up, and then raised to at least
            // divisionLDamage.
            connectionDamage = GetCalcStackDamage(attacker.ModelIndex, enemystackLine, mAttack, heroModel[index].Defense, stackReleaseMagni, 0f, mAttr, heroModel[index].Attr, enemyCondition, enemyLeader, heroCondition, heroLeader, autoStackRelease, out cancelDamage, out divisionLDamage, MonsterModelData.PartyGroup.Enemy_e, false, true);
            connectionDamage = (ulong)Mathf.Ceil((float)(connectionDamage * GutsMagni));
            if (connectionDamage < (ulong)divisionLDamage)
            {
            	connectionDamage = (ulong)divisionLDamage;
            }
                
            // 相手の勇者変身スキルによるダメージ減算効果
            connectionDamage = CheckDefenseDamageSkill(connectionDamage, true);

            // Same stack calculation as above with the other flag. This value is what is
            // subtracted from HeroHP and recorded as the turn's damage.
            damage = GetCalcStackDamage(attacker.ModelIndex, enemystackLine, mAttack, heroModel[index].Defense, stackReleaseMagni, 0f, mAttr, heroModel[index].Attr, enemyCondition, enemyLeader, heroCondition, heroLeader, autoStackRelease, out cancelDamage, out divisionLDamage, MonsterModelData.PartyGroup.Enemy_e, true, true);
            damage = (ulong)Mathf.Ceil((float)(damage * GutsMagni));
			if (damage < (ulong)divisionLDamage)
            {
            	damage = (ulong)divisionLDamage;
            }
                
            // 相手の勇者変身スキルによるダメージ減算効果              
            damage = CheckDefenseDamageSkill(damage, true);

            if (Debug.isDebugBuild && SceneBase._config.isShowConsole)
            {
                Debug.Log("調整倍率:" + ENEMY_PAZZLE_TECHNIQUE + " その他補正後のダメージ:" + damage);
            }

            aData.Damage = damage;
            aData.CountTime = 0f;
            MonsterModelData.AttackData ad = new MonsterModelData.AttackData(); //playDataに新しくAttackDataを作成する
			// Clamps at zero so the uint never wraps. Example: 300 damage against 250 HP leaves 0.
			HeroHP = (damage >= HeroHP) ? 0 : (uint)(HeroHP - damage);  // ダメージ分HPへ加算処理
			aData.SetDamage ( 0, damage, connectionDamage );
			aData.SetAddMessage ( 0, addDamageMessage );
            // The HP change is applied at once, and the copied AttackData is queued in playData
            // for the later presentation step.
            ad.SetData(aData);
			ad.SetTarget (heroModel [index]);						// ターゲットをヒーローに
			addHeroTotalDamage (ad.Damage);					// ターンごとの合計ダメージも足す！
			CheckDamageAddSkill(ad);
            playData.Add(ad);
            addDamageMessage = string.Empty;
            PlaySE(attacker.GetBattleAttackSE(), aData.Delay + aData.SeTiming, 1, attacker.SeIndex);
			// Plays the attack SE and then one SE per effect entry, skipping entries with a null
			// EffectName.
			for( int i = 0; i < aData.data.Length; i++ )
			{
				if(aData.data[i].EffectName == null)
				{
					continue;
				}
				PlayEffectSE (aData.data[i].EffectName, aData.data[i].FireTime, 1, attacker.SeIndex);
			}

            // 魔力の輝きのリセット
            mStackReleaseMagni += mMiracleCombo.TotalRate;
            // TotalRate is added to mStackReleaseMagni before OnFailed runs, so the accumulated
            // combo rate is folded in first.
            mMiracleCombo.OnFailed();
            return true;
        }
        else if (aData.TargetGroup == MonsterModelData.PartyGroup.Hero_e)
        {
            //------------------------
            // レリーズ攻撃
        }
        // Attacks aimed at the hero group are not handled in PvP, so they report false.
        return false;
    }

	/// <summary>相手の発動型スキルによって味方が受けるダメージ計算</summary>
	/// <param name="info">スキルデータ</param>
	protected override void DoSkillDamageHero( SkillData.Info info , MonsterModel model )
	{
		// Cleared first so no message from an earlier hit reaches this skill's popups.
		addDamageMessage = string.Empty;
		
        // 攻撃対象の勇者に対してスキルダメージの計算
        for (int i = 0; i < skillTarget.Length; i++)
        {
			// Skips empty slots and dead targets. The calculation then reuses the shared heroDame
			// field rather than a new object for each target.
			if( skillTarget[i] == null || skillTarget[i].IsAliveOriginal() == false )
			{
				continue;
			}
            heroDame.damageType = 2;
			// Hero defence is applied to the record before the skill formula, with damageType 2
			// set just before.
			heroDame = GetHeroDefence(heroDame);
			// effectRandom1 is a percentage (150 becomes 1.5). effectParam1_4 is the skill's
			// attribute, converted to the old attribute scheme.
			heroDame = GetCalcSkillAttack( (uint)GetSkillAdjustAllAttack( GetEnemyAttackerAttack(model.Attack) ), skillTarget[i].Defense, skillTarget[i].Defense, info.effectRandom1 / 100f, ObneRixAttr.ConvertAttrToOld((uint)info.effectParam1_4), skillTarget[i].Attr, enemyCondition, enemyLeader, heroCondition, heroLeader, heroDame);
            heroDame = AdjustHeroDamageRate(heroDame);	// ダメージ調整
            // The adjust factor is forced to 1, so the two Ceil lines below only apply
            // GutsMagni.
            heroDame.adjust = 1f;
			// preDamage is only used for the popup, so it is scaled separately from the stored
			// damage.
			ulong preDamage = heroDame.preDamage;
			preDamage = (ulong)Mathf.Ceil( preDamage * heroDame.adjust * (float)GutsMagni );
			heroDame.damage = (ulong)Mathf.Ceil( heroDame.damage * heroDame.adjust * (float)GutsMagni );
			if( isDebug && SceneBase._config.isShowConsole )
			{
	           // The debug-only value without the leader effect gets the same GutsMagni scaling.
	           heroDame.notLDamage = (ulong)Mathf.Ceil( (float)(heroDame.notLPreDamage * GutsMagni) * heroDame.adjust );
			}

            if (Debug.isDebugBuild && SceneBase._config.isShowConsole)
            {
                Debug.Log("調整倍率:" + heroDame.adjust + " その他補正後のダメージ:" + heroDame.damage);
            }

            skillTarget[i].damageData = heroDame;
            // Caps the loss at the remaining shared hero HP before the uint subtraction. The
            // counter and gauge receive the capped value, while the popup and KPI receive the full
            // calculated damage.
            ulong damage = ( heroDame.damage > HeroHP ) ? HeroHP : heroDame.damage;
            HeroHP = (uint)(HeroHP - damage);
            if (heroHpCounter != null)
                heroHpCounter.SubValue(damage);
            if (heroHpGuage != null)
                heroHpGuage.SubValue(damage);
            // ダメージポップアップ生成
            PopupHeroDamage(heroDame.damage, preDamage, skillTarget[i], addDamageMessage);
            addDamageMessage = string.Empty;

			// The turn total and the damage-triggered skill check receive the capped value.
			addHeroTotalDamage ( damage );					// ターンごとの合計ダメージも足す！
			CheckDamageAddSkill(damage);
		
			// Opponent KPI slots are indexed one lower than model.Slot, unlike the hero-side
			// AddSkillDamage call.
			Singleton<KPIManager>.GetInstance().AddOpponentSkillDamage(model.Slot - 1, heroDame.damage);
				if( isDebug && SceneBase._config.isShowConsole )
				{
					skillTarget[i].damageData.ShowInfo();
				}
              Debug.Log("=================================>>>>>>>>>>>> damage: " + damage);
        }
        
        // 魔力の輝きのリセット
        mStackReleaseMagni += mMiracleCombo.TotalRate;
        // Any enemy damage skill ends the current miracle combo in the same way as a normal enemy
        // attack.
        mMiracleCombo.OnFailed();
	}

	/// <summary>相手の発動スキルによって敵が受けるダメージ計算</summary>
	/// <param name="info">スキルデータ</param>
	protected override void DoSkillDamageEnemy( SkillData.Info info , MonsterModel model )
	{
        // Mirror of DoSkillDamageHero for the player's skill hitting the opponents. Each target
        // gets a fresh DebugDamageData, so records stored on the targets are not shared.
        DebugDamageData dData = new DebugDamageData();
	    // 味方のスキルで攻撃する対象に対してスキルダメージの計算
	    for ( int i = 0; i < skillTarget.Length; i++ )
	    {
			if( skillTarget[i] == null || skillTarget[i].IsAliveOriginal() == false )
			{
				continue;
			}
			dData = new DebugDamageData();
           dData.damageType = 2;
			dData = GetEnemyDefence(dData);
	    	// Hero conditions and leader come first here because the hero is the attacker.
	    	dData = GetCalcSkillAttack( (uint)GetSkillAdjustAllAttack( GetHeroAttackerAttack(model.Attack) ), skillTarget[i].Defense, skillTarget[i].Defense, info.effectRandom1 / 100f, ObneRixAttr.ConvertAttrToOld((uint)info.effectParam1_4), skillTarget[i].Attr, heroCondition, heroLeader, enemyCondition, enemyLeader, dData);
            // Scaled by dmgRateOpponent with a floor of 1.
            dData = AdjustEnemyDamageRate(dData);	// ダメージ調整
            dData.adjust = 1f;
			ulong preDamage = dData.preDamage;
			preDamage = (ulong)Mathf.Ceil( preDamage * dData.adjust * (float)GutsMagni );
			dData.damage = (ulong)Mathf.Ceil( dData.damage * dData.adjust * (float)GutsMagni );
			if( isDebug && SceneBase._config.isShowConsole )
			{
	           dData.notLDamage = (ulong)Mathf.Ceil( (float)(dData.notLPreDamage * GutsMagni) * dData.adjust );
			}

            if (Debug.isDebugBuild && SceneBase._config.isShowConsole)
            {
                Debug.Log("調整倍率:" + dData.adjust + " その他補正後のダメージ:" + dData.damage);
            }

	        skillTarget[i].damageData = dData;
            // Passes false so no damage motion plays. The returned value is capped by the pooled
            // HP and may trigger the die mode.
            ulong damage = DoDamageEnemy(skillTarget[i], dData.damage, false);
				if( isDebug && SceneBase._config.isShowConsole )
				{
					skillTarget[i].damageData.ShowInfo();
				}
            // The popup shows the uncapped damage and preDamage and waits (true).
            PopupEnemyDamage(dData.damage, preDamage, skillTarget[i], true);
            PlayTreasureBoxDamage();

            // The player's own slot is recorded without the -1 offset.
            Singleton<KPIManager>.GetInstance().AddSkillDamage(model.Slot, dData.damage);
            Debug.Log("=================================>>>>>>>>>>>> damage: " + damage + "/gutsMagni:" + GutsMagni);
	    }
	}

	/// <summary>相手の発動型スキルによって味方が受ける固定値ダメージ計算</summary>
	/// <param name="info">スキルデータ</param>
	/// <param name="model">発動したモンスターのモデル</param>
	/// <param name="attack">固定値にするダメージに使用する攻撃値</param>
	protected override void DoSkillConstantDamageHero( SkillData.Info info , MonsterModel model , uint attack )
	{
        // Fixed-value skill against heroes. Damage comes from the given attack value and the
        // attribute multiplier, not from the attack formula, and GutsMagni is not applied.
        ulong damage = 0;
		addDamageMessage = string.Empty;
        // 攻撃対象の勇者に対してスキルダメージの計算
        for (int i = 0; i < skillTarget.Length; i++)
        {
			if( skillTarget[i] == null || skillTarget[i].IsAliveOriginal() == false )
			{
				continue;
			}
            heroDame.damageType = 3;
            heroDame.attack = attack;
            // Halved when more than one target is hit. Example: attack 800 on two heroes gives a
            // preDamage of 400.
            heroDame.preDamage = GetSkillAdjustAllAttack((ulong)attack);
            heroDame.notLPreDamage = heroDame.preDamage;
            heroDame.mAttr = ObneRixAttr.ConvertAttrToOld( (uint)info.effectParam1_4 );
            heroDame.oAttr = skillTarget[i].Attr;
            heroDame.attrMagni = GetAttrMagni(heroDame.mAttr, heroDame.oAttr);
            // Example: a preDamage of 400 with an attribute multiplier of 1.5 gives 600, which is
            // then scaled by dmgRate.
            heroDame.damage = (ulong)Mathf.Ceil(heroDame.preDamage * heroDame.attrMagni);
            heroDame = AdjustHeroDamageRate(heroDame);  // ダメージ調整
			
			
			if( isDebug && SceneBase._config.isShowConsole )
			{
	           heroDame.notLDamage = (ulong)Mathf.Ceil( heroDame.notLPreDamage * heroDame.attrMagni );
			}

            if (Debug.isDebugBuild && SceneBase._config.isShowConsole)
            {
                Debug.Log("属性倍率:" + heroDame.attrMagni + " その他補正後のダメージ:" + heroDame.damage);
            }

            skillTarget[i].damageData = heroDame;
            
            // When damage exceeds HeroHP, the unsigned difference wraps and adding it back yields
            // exactly HeroHP. This caps the loss in the same way as the other hero methods.
            damage = (heroDame.damage > HeroHP) ? heroDame.damage + (HeroHP - heroDame.damage) : heroDame.damage;

            // Drain heals the opponent by the uncapped heroDame.damage. It runs before HeroHP is
            // reduced, and only when the capped damage is above zero.
            if( info.effectType1 == (int)SkillData.SkillType.Drain_e && 0 < damage )	// 攻撃吸収スキル
            {
                DoSkillRecoveryEnemy(model, heroDame.damage);
            }
            
            // Safe to narrow because damage is at most HeroHP here.
            HeroHP = (uint)(HeroHP - damage);
            if (heroHpCounter != null)
                heroHpCounter.SubValue(damage);
            if (heroHpGuage != null)
                heroHpGuage.SubValue(damage);
            // ダメージポップアップ生成
            PopupHeroDamage(heroDame.damage, heroDame.preDamage, skillTarget[i], addDamageMessage);
            addDamageMessage = string.Empty;

			addHeroTotalDamage(damage);					// ターンごとの合計ダメージも足す！
			CheckDamageAddSkill(damage);		
		
			Singleton<KPIManager>.GetInstance().AddOpponentSkillDamage(model.Slot - 1, heroDame.damage);
            Debug.Log("味方が受けた固定スキルダメージ計算 攻撃力:" + attack +
                        " ダメージ: " + heroDame.damage +
                        " 属性: " + heroDame.mAttr +
                        " 相手属性: " + skillTarget[i].Attr);
			if( isDebug && SceneBase._config.isShowConsole )
			{
				skillTarget[i].damageData.ShowInfo();
			}
        }
	}
	/// <summary>相手の発動スキルによって敵が受ける固定値ダメージ計算</summary>
	/// <param name="info">スキルデータ</param>
	/// <param name="model">発動したモンスターのモデル</param>
	/// <param name="attack">固定値にするダメージに使用する攻撃値</param>
	protected override void DoSkillConstantDamageEnemy( SkillData.Info info , MonsterModel model , uint attack , bool waitFlag = true )
	{
        // Fixed-value skill from the player against the opponents. waitFlag is passed through to
        // each popup.
        ulong damage = 0;
        DebugDamageData dData = new DebugDamageData();

	    // 味方のスキルで攻撃する対象に対してスキルダメージの計算
	    for ( int i = 0; i < skillTarget.Length; i++ )
	    {
			if( skillTarget[i] == null || skillTarget[i].IsAliveOriginal() == false )
			{
				continue;
			}
			dData = new DebugDamageData();
           dData.damageType = 3;
            // The adjusted attack is stored as attack, preDamage and the debug base alike.
            dData.attack = (uint)GetSkillAdjustAllAttack((ulong)attack);
            dData.preDamage = dData.attack;
            dData.notLPreDamage = dData.attack;
            dData.mAttr = ObneRixAttr.ConvertAttrToOld( (uint)info.effectParam1_4 );
            dData.oAttr = skillTarget[i].Attr;
            dData.attrMagni = GetAttrMagni(dData.mAttr, dData.oAttr);
            dData.damage = (ulong)Mathf.Ceil(dData.preDamage * dData.attrMagni);
            dData = AdjustEnemyDamageRate(dData);  // ダメージ調整
			
			if( isDebug && SceneBase._config.isShowConsole )
			{
	           dData.notLDamage = (ulong)Mathf.Ceil( dData.notLPreDamage * dData.attrMagni );
			}

            if (Debug.isDebugBuild && SceneBase._config.isShowConsole)
            {
                Debug.Log("属性倍率:" + dData.attrMagni + " その他補正後のダメージ:" + dData.damage);
            }

            skillTarget[i].damageData = dData;
            // The damage actually applied is capped by AllEnemyHp. A drain then heals the hero
            // only if this value is above zero, so an already empty pool gives no drain.
            damage = DoDamageEnemy(skillTarget[i], dData.damage, false);

            if( info.effectType1 == (int)SkillData.SkillType.Drain_e && 0 < damage )	// 攻撃吸収スキル
            {
                // The hero is healed by the full calculated damage, not by the capped amount.
                DoSkillRecoveryHero(dData.damage);
            }
            
            Debug.Log("敵が受けた固定スキルダメージ計算 攻撃力:" + attack +
				        " ダメージ:" + dData.damage +
				        " 属性: " + dData.mAttr +
				        " 相手属性: " + skillTarget[i].Attr ) ;
			if( isDebug && SceneBase._config.isShowConsole )
			{
				skillTarget[i].damageData.ShowInfo();
			}
			PopupEnemyDamage(dData.damage, dData.preDamage, skillTarget[i], waitFlag);
            PlayTreasureBoxDamage();
            Singleton<KPIManager>.GetInstance().AddSkillDamage(model.Slot, dData.damage);
	    }
	}

	/// <summary>相手の発動型スキルによって味方が受ける攻略法ダメージ計算</summary>
	/// <param name="info">スキルデータ</param>
	protected override void DoSkillDamageAPKHero( SkillData.Info info , MonsterModel model )
	{
		// Variant of DoSkillDamageHero that passes zero defence and emptyCondition for the hero
		// side. Hero defence, conditions and leader therefore do not reduce it.
		addDamageMessage = string.Empty;
        // 攻撃対象の勇者に対してダメージ計算
        for (int i = 0; i < skillTarget.Length; i++)
        {
			if( skillTarget[i] == null || skillTarget[i].IsAliveOriginal() == false )
			{
				continue;
			}

            // This variant does not call GetHeroDefence before the calculation.
            heroDame.damageType = 2;
			
	    	heroDame = GetCalcSkillAttack( (uint)GetSkillAdjustAllAttack( GetEnemyAttackerAttack(model.Attack) ), 0, 0, info.effectRandom1 / 100f, ObneRixAttr.ConvertAttrToOld((uint)info.effectParam1_4), skillTarget[i].Attr, enemyCondition, enemyLeader, emptyCondition, emptyCondition, heroDame);
            heroDame = AdjustHeroDamageRate(heroDame);	// ダメージ調整
            heroDame.adjust = 1f;
			ulong preDamage = heroDame.preDamage;
			preDamage = (ulong)Mathf.Ceil( preDamage * heroDame.adjust * (float)GutsMagni );
            // The defence-reducing transform effect is applied before GutsMagni. Example: if it
            // returns 500 and GutsMagni is 1.2, damage becomes 600.
            heroDame.damage = (ulong)Mathf.Ceil(CheckDefenseDamageSkill(heroDame.damage, true) * heroDame.adjust * (float)GutsMagni);
			if( isDebug && SceneBase._config.isShowConsole )
			{
	           heroDame.notLDamage = (ulong)Mathf.Ceil( CheckDefenseDamageSkill( heroDame.notLDamage, true ) * heroDame.adjust );
			}

            if (Debug.isDebugBuild && SceneBase._config.isShowConsole)
            {
                Debug.Log("計算値:"+heroDame.preDamage+" 調整倍率:" + heroDame.adjust + "その他補正後のダメージ:" + heroDame.damage);
            }

            skillTarget[i].damageData = heroDame;
            // Caps the loss at the remaining hero HP, as in the other hero damage methods.
            ulong damage = ( heroDame.damage > HeroHP ) ? HeroHP : heroDame.damage;
            HeroHP = (uint)(HeroHP - damage);
            if (heroHpCounter != null)
                heroHpCounter.SubValue(damage);
            if (heroHpGuage != null)
                heroHpGuage.SubValue(damage);
            // ダメージポップアップ生成
            PopupHeroDamage(heroDame.damage, heroDame.damage, skillTarget[i], addDamageMessage);
            addDamageMessage = string.Empty;

			addHeroTotalDamage ( damage );					// ターンごとの合計ダメージも足す！
			CheckDamageAddSkill(damage);

		Singleton<KPIManager>.GetInstance().AddOpponentSkillDamage(model.Slot - 1, heroDame.damage);
        }
        
        // 魔力の輝きのリセット
        mStackReleaseMagni += mMiracleCombo.TotalRate;
        // Like the other enemy damage paths, this ends the miracle combo.
        mMiracleCombo.OnFailed();
	}
	/// <summary>相手の発動スキルによって敵が受ける攻略法ダメージ計算</summary>
	/// <param name="info">スキルデータ</param>
	protected override void DoSkillDamageAPKEnemy( SkillData.Info info , MonsterModel model )
	{
        // Mirror of DoSkillDamageAPKHero against the opponents. Zero defence and emptyCondition on
        // the enemy side mean enemy defence and conditions are ignored.
        DebugDamageData dData = new DebugDamageData();
	    // 味方のスキルで攻撃する対象に対してスキルダメージの計算
	    for ( int i = 0; i < skillTarget.Length; i++ )
	    {
			if( skillTarget[i] == null || skillTarget[i].IsAliveOriginal() == false )
			{
				continue;
			}
			dData = new DebugDamageData();
           dData.damageType = 2;
            dData = GetCalcSkillAttack((uint)GetSkillAdjustAllAttack((ulong)GetHeroAttackerAttack(model.Attack)), 0, 0, info.effectRandom1 / 100f, ObneRixAttr.ConvertAttrToOld((uint)info.effectParam1_4), skillTarget[i].Attr, heroCondition, heroLeader, emptyCondition, emptyCondition, dData);
            dData = AdjustEnemyDamageRate(dData);	// ダメージ調整						
            dData.adjust = 1f;
			ulong preDamage = dData.preDamage;
			preDamage = (ulong)Mathf.Ceil( preDamage * dData.adjust * (float)GutsMagni );
			dData.damage = (ulong)Mathf.Ceil( dData.damage * dData.adjust * (float)GutsMagni );
			

            if (Debug.isDebugBuild && SceneBase._config.isShowConsole)
            {
                Debug.Log("調整倍率:" + dData.adjust + " その他補正後のダメージ:" + dData.damage);
            }

	         skillTarget[i].damageData = dData;
			// The capped return value is not used here. Only dData.damage is shown and recorded.
			DoDamageEnemy(skillTarget[i], dData.damage, false);

				if( isDebug && SceneBase._config.isShowConsole )
				{
					skillTarget[i].damageData.ShowInfo();
				}

            PopupEnemyDamage(dData.damage, preDamage, skillTarget[i], true);
            PlayTreasureBoxDamage();
            Singleton<KPIManager>.GetInstance().AddSkillDamage(model.Slot, dData.damage);
	    }
	}

    /// <summary>スキルダメージ算出に使用する攻撃力を調整して返す</summary>
    protected override ulong GetSkillAdjustAllAttack(ulong attack, bool forceFlg = false)
    {
        // ２体以上にスキルを撃つ時は攻撃力を半分にする
        float adjust = 1f;
        // Both halving rules share one factor, so they do not stack. Example: attack 301 on two
        // targets gives 150.5, which becomes 150. The result is never below 1, so an attack of 1
        // halved still returns 1.
        if ((skillTarget != null && (skillTarget.Length > 1)) 
        || forceFlg == true)
        {
            adjust = 0.5f;
        }
        return (ulong)Mathf.Max(1f, attack * adjust);
    }

    //----------------------------------------------------

    /// <summary>敵にダメージを与える</summary>
    /// <param name="model">ダメージを受ける対象</param>
    /// <param name="damage">ダメージ値</param>
    /// <param name="isMotion">被ダメージ時のダメモ再生を行うかどうか</param>
    /// <param name="isDamageOriginal">元の値にダメージを与えるかどうか</param>
    /// <return>与えたダメージ</return>
    protected override ulong DoDamageEnemy(MonsterModel model, ulong damage, bool isMotion, bool isDamageOriginal = true)
    {
        // model is only null-checked. The damage always comes out of the shared pool, whichever
        // member is passed.
        if (model == null)
        {
            return 0;
        }

        // Example: a pool of 120 hit for 500 loses 120, and 120 is returned.
        ulong dd = (AllEnemyHp < damage) ? AllEnemyHp : damage;
		AllEnemyHp = (uint)(AllEnemyHp - dd);  // ダメージ分HPへ加算処理
        // 被ダメージモーション開始
        if (isMotion == true)
        {
            model.DoDamageMotion();
        }
        // Gauge index 1 is the combined bar created in CreateEnemyHpBar.
        if (enemyHpMng != null)
            enemyHpMng.SubValue(1, dd);
        // 敵のHPが0になったら死亡開始
        if (!CheckEnemyAlive())
        {
            // When the pool is empty, every opponent model is zeroed and the battle moves to the
            // wait state.
            SetEnemyDieMode();
        }

        return dd;
    }

    /// <summary>敵に与えたダメージを返す</summary>
    /// <param name="model">モデル</param>
    /// <param name="damage">ダメージ値</param>
    /// <return>与えたダメージ</return>
    protected override ulong DoDamageEnemyOriginal(MonsterModel model, ulong damage)
    {
        // Same capped pool subtraction as DoDamageEnemy, but with no motion, no gauge update and
        // no death check.
        if (model == null)
        {
            return 0;
        }

        ulong dd = (AllEnemyHp < damage) ? AllEnemyHp : damage;
		AllEnemyHp = (uint)(AllEnemyHp - dd);  // ダメージ分HPへ加算処理
        return dd;
    }

    /// <summary>敵にカウンターダメージを与える</summary>
    /// <param name="model">カウンターを持つモンスターのモデル</param>
    /// <return>与えたダメージ</return>
    protected override ulong DoCancelDamageEnemy(MonsterModel model)
    {
        // Counter damage comes from the model and is scaled by dmgRateOpponent. That scaling can
        // raise a fraction to 1 but is only reached when the raw value is positive.
        if (model == null ||
            model.GetCancalDamage() <= 0)
        {
            return 0;
        }

        ulong dd = AdjustEnemyDamageRate(model.GetCancalDamage());
        // Capped to the pool so the uint subtraction cannot go below zero.
        dd = (AllEnemyHp < dd) ? AllEnemyHp : dd;
		AllEnemyHp = (uint)(AllEnemyHp - dd);  // ダメージ分HPへ加算処理
        if (enemyHpMng != null)
            enemyHpMng.SubValue(1, dd);
        // 敵のHPが0になったら死亡開始
        if (!CheckEnemyAlive())
        {
            SetEnemyDieMode();
        }

        return dd;
    }

	/// <summary>敵にリジェネを受けさせる</summary>
	/// <param name="model">リカバリーを受けるモンスターのモデル</param>
	/// <param name="recovery">リカバリー値</param>
	protected override void DoRecoveryEnemy(MonsterModel model, ulong recovery)
	{
		if( model == null )
		{
			return;
		}
        // Caps at the summed max. Example: max 1000, HP 900 and recovery 300 restore 100.
        ulong recoveryValue = (GetEnemyTotalMaxHp() < (recovery + AllEnemyHp)) ? (GetEnemyTotalMaxHp()-AllEnemyHp) : recovery;
		AllEnemyHp = (uint)(AllEnemyHp + recoveryValue); // HPへ加算処理
		// ゲージの更新
        if (recoveryValue != 0 && enemyHpMng != null)
        {
            enemyHpMng.AddValue(1, recoveryValue);
        }
	}

	/// <summary>敵の回復とその他の処理を合わせたもの</summary>
	/// <param name="model">リカバリーを受けるモンスターのモデル</param>
	/// <param name="recovery">リカバリー値</param>
	protected override void DoRecoveryEnemyBoth(MonsterModel model, ulong recovery)
	{
		// Applies the capped recovery, while the popup below shows the requested amount.
		DoRecoveryEnemy(model, recovery);

		// ダメモ生成
		PopupEnemyRecovery(recovery);
	}

	/// <summary>敵の毒コンディション処理</summary>
	/// <param name="flag">ターン終了時のタイミングか</param>
    protected override void ConditionPoisonEnemy(bool flag)
    {
        // Each active poison entry hits the pooled HP through enemyModel[0]. Both damage arguments
        // are scaled by dmgRateOpponent, with a minimum of 1.
        ulong poison;
        TeamCondition.Condition[] info = null;

        // 毒
        info = enemyCondition.GetConditionInfo(TeamCondition.POISON);
        if (info != null)
        {
            foreach (TeamCondition.Condition param in info)
            {
                // Checked inside the loop, so entries after the one that empties the pool are
                // skipped.
                if (CheckEnemyAliveOriginal() == false)
                {   // 死んでいたら中断
                    continue;
                }

                if (param.skipUpdate == true)
                {   // 対象外ならば対象外
                    continue;
                }

                poison = DoDamageEnemyBoth(enemyModel[0], AdjustEnemyDamageRate((ulong)(param.power)), AdjustEnemyDamageRate((ulong)(param.power)), false);

                PopupEnemyDamage(poison);
            }
        }
    }
	
	/// <summary>敵のリジェネレーション処理</summary>
	/// <param name="condition">リジェネの効果状態：参照型</param>
    protected override ulong ProcessRegenerationEnemy(TeamCondition.Condition[] condition)
    {
		    ulong heal = 0;
		    ulong recovery = 0;
			if (condition != null)
			{
		        foreach (TeamCondition.Condition param in condition)
		        {
					if( CheckEnemyAliveOriginal() == false )
					{	// 死んでいたら中断
		                continue;
					}

                	if (param.skipUpdate == true)
                	{   // 対象外ならば対象外
                    	continue;
                	}

					// Recovery is either the flat power or a percentage of the summed max HP,
					// rounded up. Example: max 2000 at 5 percent gives 100. Other value types give
					// 0.
					SkillData.Info info = SkillData.GetSkill(param.skillId);
	          		recovery = 0;
					if( info.effectParam1_2 == (int)SkillData.EffectValueType.Digit )
					{
						recovery = (ulong)param.power;
					}							
					else if( info.effectParam1_2 == (int)SkillData.EffectValueType.Percent )
					{
						recovery = (ulong)Mathf.Ceil( GetEnemyTotalMaxHp() * param.power / 100f );
					}
			        // Caps at the summed max. DoRecoveryEnemy also caps, so the amount added and
			        // the popup agree.
			        recovery = ( (AllEnemyHp + recovery) >= GetEnemyTotalMaxHp() ) ? GetEnemyTotalMaxHp() - AllEnemyHp : recovery;
		            // All opponent regeneration is routed through enemyModel[0], because HP is
		            // pooled.
		            DoRecoveryEnemyBoth(enemyModel[0], recovery);
		       	}
			}
		    return heal;
	}

    //----------------------------------------------------

    // 攻撃演出のDelay時間は０
    protected override void DoAttackDelay(SkillData.Info info)
    {
    }

    /// <summary>味方攻撃力取得</summary>
    /// <param name="attack">攻撃力</param>
    protected override uint GetHeroAttackerAttack(uint attack)
    {
        // Scales attack by 1 plus continueAtkRate times the continue count. Example: 1000 with
        // rate 0.2 and count 2 gives 1400. Negative results are clamped to 0.
        return (uint)Mathf.Max(0f, CommonUtility.SafeFloatToInt((float)attack * (1f + GetContinueAttackRate(0))));
    }

    /// <summary>敵攻撃力取得</summary>
    /// <param name="attack">攻撃力</param>
    protected override uint GetEnemyAttackerAttack(uint attack)
    {
        // The opponent's attack is used unmodified.
        return attack;
    }

    //----------------------------------------------------

    /// <summary>ダメージ調整値</summary>
    protected override ulong AdjustHeroDamageRate(ulong damage)
    {
        // The float product is rounded down by the cast, but never below 1. A zero damage
        // therefore becomes 1.
        return (ulong)Mathf.Max(1f, damage * dmgRate);
    }
    /// <summary>ダメージ調整値</summary>
    protected override DebugDamageData AdjustHeroDamageRate(DebugDamageData dData)
    {
        // Scales both the displayed and the applied values so they stay consistent.
        dData.preDamage = AdjustHeroDamageRate(dData.preDamage);
        dData.damage = AdjustHeroDamageRate(dData.damage);
        return dData;
    }
    /// <summary>相手のダメージ調整値</summary>
    protected override ulong AdjustEnemyDamageRate(ulong damage)
    {
        // Same as AdjustHeroDamageRate but uses the rate for damage dealt to the opponent.
        return (ulong)Mathf.Max(1f, damage * dmgRateOpponent);
    }
    /// <summary>相手のダメージ調整値</summary>
    protected override DebugDamageData AdjustEnemyDamageRate(DebugDamageData dData)
    {
        dData.preDamage = AdjustEnemyDamageRate(dData.preDamage);
        dData.damage = AdjustEnemyDamageRate(dData.damage);
        return dData;
    }

    //----------------------------------------------------

    /// <summary>敵HPと防御値に関連する死亡と防御時の処理</summary>
    public override bool CheckEnemyAlive()
    {
        // 敵HPが０になったら死亡する。防御時処理なし
        if (CheckEnemyAliveOriginal() == false)
        {
            // PvP has no defence-time handling, so this is identical to CheckEnemyAliveOriginal.
            return false;
        }
        return true;
    }

    /// <summary>敵が死亡してるかどうか</summary>
    public override bool CheckEnemyAliveOriginal()
    {
    	// 敵HPが０になったら死亡する。防御時処理なし
        if (AllEnemyHp <= 0)
        {
            // The team counts as alive while the shared pool holds any HP.
            return false;
        }
        return true;
    }
    //----------------------------------------------------

    /// <summary>味方ダメポ生成</summary>
    /// <param name="damage">実際に与えたダメージ</param>
    /// <param name="preDamage">計算上のダメージ</param>
    /// <param name="model">受け取るモンスターのモデル</param>
    public override void PopupHeroDamage(ulong damage, ulong preDamage, MonsterModel model, string addMessage = "")
    {
        // addMessage is not forwarded. The popup always gets an empty message.
        plMng.PopupDamage(damage, preDamage, model, String.Empty, true);
    }

    //----------------------------------------------------

    /// <summary>ターゲット設定</summary>
    protected override void SetTargetEnemy(int targetNum, bool isSoundPlay = true)
    {
        // Manual targeting is disabled. The stored target is always reset to 0.
        AttackTarget = 0;
    }
    /// <summary>相手チームへの攻撃対象抽選</summary>
    /// <param name="attack">攻撃時に参照するデータ</param>
    protected override int LotteryEnemy(MonsterModelData.AttackData attack)
    {
        // A missing attacker falls back to slot 0.
        if( attack == null || attack.MySelf == null )
        {
            return 0;
        }

        MonsterModel attackModel = (MonsterModel)attack.MySelf;
        // The index from LotteryPvP is checked against this side's array, and any out-of-range or
        // empty slot falls back to 0.
        int target = LotteryPvP(attackModel);

        // 範囲外 or Index指示のモデルがnullなら
        if ( enemyModel.Length <= target || target < 0 ||
            enemyModel[target] == null )
        {
            target = 0;
        }
        return target;
    }
    /// <summary>連打用ターゲット抽選</summary>
    protected override int LotteryEnemyForStack(int line, MonsterModel model, bool isLineMagni = true)
    {
        // Stack attacks use the same taunt-or-mirror rule. line and isLineMagni do not affect the
        // choice.
        int target = LotteryPvP(model);

        // 範囲外 or Index指示のモデルがnullなら
        if (enemyModel.Length <= target || target < 0 ||
            enemyModel[target] == null)
        {
            target = 0;
        }
        return target;
    }
    /// <summary>ターン経過後の敵の攻撃対象決定</summary>
    /// <param name="attackModel">攻撃するモンスターモデル</param>
	protected override int LotteryHero( MonsterModel attackModel , bool attack = true )
	{

        // Used by DoBattleAtackEnemy to pick which hero's defence and attribute the stack damage
        // is computed against.
        int attackTarget = LotteryPvP(attackModel);

        // 範囲外 or Index指示のモデルがnullなら
        if (heroModel.Length <= attackTarget || attackTarget < 0 ||
            heroModel[attackTarget] == null)
        {
            attackTarget = 0;
        }

		return attackTarget;
	}
	/// <summary>スキル攻撃の対象の選出</summary>
	/// <param name="info">発動スキルのデータ</param>
	/// <param name="model">発動するモンスターモデル</param>
	protected override int LotteryEnemyBySkill( SkillData.Info info , MonsterModel model , bool attack = false )
	{
        // Skill targeting also uses taunt-or-mirror and ignores the skill info.
        int target = LotteryPvP(model);

        // 範囲外 or Index指示のモデルがnullなら
        if (enemyModel.Length <= target || target < 0 ||
            enemyModel[target] == null)
        {
            target = 0;
        }
		return target;
	}

    /// <summary>ターゲット抽選</summary>
    private int LotteryPvP(MonsterModel model)
    {
        // Returns the taunting slot when there is one. Otherwise it returns the attacker's own
        // ModelIndex, which is the mirrored opposite slot. A null model gives 0.
        int target = 0;

        if (model == null)
        {
            return target;
        }

        // ターゲット抽選
        if (lotteryEnemyByTank(model, out target) == false)
        {
            // 挑発しているモンスターがいない
            target = model.ModelIndex;
        }
        return target;
    }

    /// <summary>挑発しているやつがいるならそいつをターゲットにして返す</summary>
    protected override bool lotteryEnemyByTank(MonsterModel attackModel, out int index)
    {
        // Only slots 0 to 3 can be drawn. A taunting slot outside that range gets no weight.
        int[] enableIds = new int[] { 0, 1, 2, 3 };
        int[] nearDis = new int[4];
        bool isTank = false;
        index = 0;

        if (attackModel == null)
        {
            return isTank;
        }

        // 挑発しているか
        List<int> tankList;
        // Taunt is read from the condition of the side being hit. When a hero attacks, the enemy
        // taunts count.
        if (attackModel.Group == MonsterModelData.PartyGroup.Hero_e)
        {
            // 勇者がモンスターに対して攻撃した時
            tankList = getTankIndexList(enemyCondition);
        }
        else
        {
            // モンスターが勇者に対して攻撃した時
            tankList = getTankIndexList(heroCondition);
        }

        if (tankList.Count > 0)
        {
            // 挑発増加
            isTank = true;
            // When the slot opposite the attacker is taunting, it is always chosen.
            if (tankList.Contains(attackModel.ModelIndex) == true)
            {   // 常に自分に対して攻撃
                index = attackModel.ModelIndex;
            }
            else
            {
                for (int i = 0; i < nearDis.Length; ++i)
                {   // 順番に対象処理
                    if (tankList.Contains(i) == true)
                    {   // 挑発ステータスならば対象
                        // Taunting slots get weight 1 and the others stay 0, and GetLotteryIds
                        // draws one id from these weights.
                        nearDis[i] = 1;
                    }
                }
                index = ObneRix.Utility.GetLotteryIds(enableIds, nearDis, 1, -1)[0];
            }
        }

        return isTank;
    }
    //----------------------------------------------------

    /// <summary>全回復が効く範囲なのかを調べる</summary>
    /// <param name="group">陣営</param>
    /// <param name="model">判定するモデル</param>
    /// <param name="info">スキル値</param>
    /// <return>範囲回復を使用してもOKならtrue</return>
    protected override bool CheckRecoveryMaxHp(MonsterModelData.PartyGroup group, MonsterModel model, SkillData.Info info = null)
    {
        bool isRecover = false;

        // Decides whether a recovery skill is worth using for the given side.
        switch (group)
        {
            case MonsterModelData.PartyGroup.Hero_e:
                // 味方
                if (HeroHP < GetHeroTotalMaxHp())
                {   // HPが減ってたら回復必要
                    isRecover = true;
                }
                break;
            case MonsterModelData.PartyGroup.Enemy_e:
                // 敵
                if (model != null)
                {
                    // For the opponents, recovery is allowed only when the lost HP is at least
                    // half the heal. Example: max 1000, HP 700 (300 lost) and a heal of 500 give
                    // 250 <= 300, so true. With 200 lost it is false.
                    uint lostHp = GetEnemyTotalMaxHp() - AllEnemyHp;
                    uint healValue = 0;
                    if (info.effectParam1_2 == (int)SkillData.EffectValueType.Digit)
                    {   // 実数
                        healValue = (uint)info.effectRandom1;
                    }
                    else if (info.effectParam1_2 == (int)SkillData.EffectValueType.Percent)
                    {   // パーセンテージ
                        healValue = (uint)(Mathf.CeilToInt((float)GetEnemyTotalMaxHp() * info.effectRandom1 / 100f));
                    }

                    // Integer division rounds down, so a heal of 501 also needs 250 lost.
                    if ((healValue / 2u) <= lostHp)
                    {   // 半分以上減ってたら回復
                        isRecover = true;
                    }
                }
                break;
            case MonsterModelData.PartyGroup.Other_e:
                // The Other group is always allowed to recover.
                isRecover = true;
                break;
        }
        return isRecover;
    }

    /// <summary>敵に対するスキル回復</summary>
    /// <param name="info">効果</param>
    protected override void DoSkillRecoveryEnemy(SkillData.Info info)
    {
		// Flat or percentage heal of the pooled HP, applied through enemyModel[0]. Example: max
		// 3000 at 10 percent gives 300.
		ulong recovery = 0;
      	if( info.effectParam1_2 == (int)SkillData.EffectValueType.Digit )
      	{	// 実数
      		recovery = (ulong)info.effectRandom1;
      	}							
      	else if( info.effectParam1_2 == (int)SkillData.EffectValueType.Percent )
      	{	// パーセンテージ
      		recovery = (ulong)Mathf.Ceil( GetEnemyTotalMaxHp() * info.effectRandom1 / 100f );
      	}
        // 全体に対する数よりも足して最大なら、残りだけ回復する
        recovery = ((AllEnemyHp + recovery) >= GetEnemyTotalMaxHp()) ? GetEnemyTotalMaxHp() - AllEnemyHp : recovery;
        DoRecoveryEnemyBoth(enemyModel[0], recovery);
    }

    //----------------------------------------------------

    /// <summary>死亡モード開始処理</summary>
    public override void SetEnemyDieMode()
    {
        // HPを０にする
        if (enemyModel != null)
        {
            // Each model's HP is reduced by its own max so every member shows as dead, even though
            // the pool already drives the death check.
            foreach (MonsterModel model in enemyModel)
            {
                model.SubHitPoint(model.MaxHP);
            }
        }

        // Empties the combined bar before the state changes to the wait mode.
        enemyHpMng.SubValue(1, GetEnemyTotalMaxHp());
        state = Battle.EnemyDieWait_e;
    }

    /// <summary>リーダースキルが効くポジションか</summary>
    protected override bool checkEnableLeaderSkill(MonsterModel.PartyPost partyPost)
    {
    	// The two enemy posts match the postTag values assigned in GetStageEnemyStatus, so the
    	// opponent's leader and sub-leader skills both apply.
    	return ( partyPost == MonsterModel.PartyPost.Leader_e
    		  || partyPost == MonsterModel.PartyPost.Vanguard3_e
    		  || partyPost == MonsterModel.PartyPost.EnemyLeader_e
    		  || partyPost == MonsterModel.PartyPost.EnemySubLeader_e
    		   );
    }

    /// <summary>敵のHP、攻撃力、防御力等のステータス設定</summary>
    /// <param name="enemyData">敵ステータス</param>
    public override void SetEnemyDataStatus(MonsterModel.TmpMonsterStatus[] enemyData)
    {
        // Empty or null input leaves the current enemyLeader untouched.
        if (enemyData == null || enemyData.Length == 0)
        {
            return;
        }

        // Cleared first so leader effects from an earlier setup do not accumulate.
        enemyLeader.Clear();
        SetCommonStatusData(enemyData, enemyLeader);
    }

    /// <summary>
    /// Adds PvP roles and skills to the base stage status. Slot 0 becomes the enemy leader and slot
    /// 3 the sub-leader.
    /// </summary>
    protected override MonsterModel.TmpMonsterStatus GetStageEnemyStatus(int num)
    {
        MonsterModel.TmpMonsterStatus status = base.GetStageEnemyStatus(num);
        if (num == 0)
        {
            status.postTag = MonsterModel.PartyPost.EnemyLeader_e;
        }
        else if (num == 3)
        {
            status.postTag = MonsterModel.PartyPost.EnemySubLeader_e;
        }

        MonsterData.Info monsterData = MonsterData.GetMonster(status.id);
        // Resolves usable skill ids before passive skills and skill time are filled in.
        getEnemySkillIdUseAndSkillIdLeader(monsterData, ref status.skillIdUse, ref status.skillIdLeader);
        if (monsterData != null)
        {
            status.passiveSkillIdList = monsterData.skillIdPassiveList;
        }

        if (0 < status.skillIdUse)
        {
            SkillData.Info info = SkillData.GetSkill(status.skillIdUse);
            if (info != null)
            {
                // The countdown maximum comes from the skill and its level. It stays at the base
                // value when the skill is absent or unknown.
                status.sTimeMax = ModeObnerixQuest.CalcSkillTimeMax(info, status.skillLvUse);
            }
        }
        // A max of -1 starts the countdown at 0. Otherwise the skill starts fully uncharged.
        status.sTime = (status.sTimeMax == -1) ? 0f : status.sTimeMax;

        return status;
    }

    /// <summary>対人モードの場合の敵専用スキル・リーダースキル選出</summary>
    public void getEnemySkillIdUseAndSkillIdLeader(MonsterData.Info info, ref int skillIdUse, ref int skillIdLeader)
    {
        // クエストで変更されたのではなかったなら
        if (skillIdUse == -1)
        {
            if (info != null)
            {
                if (SkillData.CheckEnableEnemySkill(SkillData.GetSkill(info.skillIdUse)) == true)
                {
                    skillIdUse = info.skillIdUse;
                }
                else
                {
                    skillIdUse = 0;
                }
            }
        }
        else
        {
            if (SkillData.CheckEnableEnemySkill(SkillData.GetSkill(skillIdUse)) == false)
            {
                skillIdUse = 0;
            }
        }

        // The leader skill follows the same rules as the active skill above, using the
        // leader-skill check.
        if (skillIdLeader == -1)
        {
            if (info != null)
            {
                if (SkillData.CheckEnableEnemyLeaderSkill(SkillData.GetSkill(info.skillIdLeader)) == true)
                {
                    skillIdLeader = info.skillIdLeader;
                }
                else
                {
                    skillIdLeader = 0;
                }
            }
        }
        else
        {
            if (SkillData.CheckEnableEnemyLeaderSkill(SkillData.GetSkill(skillIdLeader)) == false)
            {
                skillIdLeader = 0;
            }
        }
    }

    /// <summary>インターセプトによる再開時、Infoから全体敵hpの情報を取得する</summary>
    protected override uint GetAllEnemyHpFromResumeData(BattleInfo.Data data)
    {
        // A missing resume record gives 0 HP.
        uint resultAllEnemyHp = 0;
        if (data == null)
        {
            return resultAllEnemyHp;
        }
        resultAllEnemyHp = data.allEnemyHp;

        return resultAllEnemyHp;
    }

    //----------------------------------------------------

    /// <summary>スキル発動可能</summary>
    protected override void UpdateSkillTime()
    {
        // After the base update, every opponent's skill countdown drops by one unit per call.
        base.UpdateSkillTime();

        if (enemyModel == null)
        {
            return;
        }

        // 敵スキル発動時間減らしていく
        float delta = 1f;
        foreach (MonsterModel model in enemyModel)
        {
            model.SubSkillTime((float)delta);
        }
    }
    /// <summary>スキル使用済み</summary>
    protected override bool ClearSkillTime(MonsterModel monsterModel, bool addUseSkillCount)
    {
        // The base class handles the reset when it returns true. Otherwise this class counts the
        // use if asked and resets the model's timer.
        if (null == monsterModel)
        {
            return false;
        }

        if (base.ClearSkillTime(monsterModel, addUseSkillCount) == true)
        {
            return true;
        }

        if (addUseSkillCount == true)
        {
            monsterModel.AddUseSkillCount();
        }
        monsterModel.ResetSkillTime();
        return true;
    }
    /// <summary>スキル使用可能か</summary>
    protected override bool CheckBanSkill(SkillData.Info info)
    {
        // The hero's skill must pass the PvP allow check.
        return SkillData.CheckEnableHeroSkillPvP(info);
    }
    /// <summary>スキル使われる時間かどうか＋使われるかどうかを判定</summary>
    protected override bool testEnemySkillConditions(MonsterModel model, QuestMonsterData.Monster questMonsterData)
    {
        // The countdown must be ready first. Only then does the PvP AI lottery decide whether the
        // skill fires.
        if (!model.IsUseSkill(EnableSkillTimeEnemy()))
        {
            return false;
        }

        // 発動するかどうかの判定
        return model.LotteryAiPvP();
    }

    //----------------------------------------------------
    // スキル

    /// <summary>ふきだし表示可能</summary>
    protected override bool CheckEnableBalloon(int index)
    {
        // Out-of-range indexes show no balloon. Otherwise a balloon shows only for a positive
        // skill id.
        if (0 > index || enemyModel.Length <= index)
        {
            return false;
        }
        else
        {
            return 0 < enemyModel[index].SkillID;
        }
    }

    /// <summary>ふきだし表示状況取得</summary>
    protected override int GetBalloonDispState(int index)
    {
        if (0 > index || enemyModel.Length <= index)
        {
            return 0;
        }
        else
        {
            // Returns the remaining skill time as an int, with negative time reported as 0.
            return (int)(Mathf.Max(enemyModel[index].SkillTime, 0));
        }
    }

    /// <summary>ふきだし表示状況取得</summary>
    protected override EnemyBalloon.ColorType GetEnemyBalloonColor()
    {
        // Opponent balloons are always blue in PvP.
        return EnemyBalloon.ColorType.Blue_e;
    }

    /// <summary>スキル発動確認ダイアログを開く</summary>
    protected override void OpenSkillConfirmDialog(SkillData.Info skillInfo)
    {
        // 敵味方両方のスキル発動状態を踏まえて発動できるかどうかを判定(enableSkillを使用)
        bool enableSkill = true;

        // 対象が生きているか判定
        if (CheckHeroAliveOriginal() == false)
        {
            // The dialog still opens when the hero team is down or the skill cannot start. It only
            // switches to a non-activating variant.
            enableSkill = false;
        }

        // 発動処理込みで開始チェック
        if (checkSkillStart(MonsterModelData.PartyGroup.Hero_e, heroModel[skillUseSlot] ,true) == false)
        {
            enableSkill = false;
        }

        DialogBase dialog;
        string message = SkillInfoText.CreateSkillInfoText(skillInfo) + "\n";

        // ビギナーアシスト中の自動発動スキルの場合、下部にお知らせテキストを挿入
        SystemData.OptionInfo optionInfo = SystemData.Option;
        if (optionInfo.beginnerAssist && CheckBeginnerAutoSkill(skillInfo.skillId, false))
        {
            Localization localization = Localization.instance;
            message += localization.Get("BegginerAssistSkill");
        }

        if (enableSkill == true)
        {
            // Usable skill: shows the PvP confirmation along with the max time from
            // CalcSkillTimeMax(1).
            dialog = sceneDialogBox("SkillConfirm2PvP", SkillConfirmDialogOnClick, null,
                                                                    message,
                                   ((int)heroModel[skillUseSlot].CalcSkillTimeMax(1)).ToString());
        }
        else
        {
            // Not startable now: a skill that is charged gets the PvP variant, and one that is not
            // charged gets the plain dialog with CalcSkillTimeMax(0).
            if (heroModel[skillUseSlot].IsUseSkill(true) == true)
            {
                dialog = sceneDialogBox("SkillConfirm1PvP", SkillConfirmDialogOnClick, null,
                                                                    message,
                                       ((int)heroModel[skillUseSlot].CalcSkillTimeMax(1)).ToString());
            }
            else
            {
                dialog = sceneDialogBox("SkillConfirm1", SkillConfirmDialogOnClick, null,
                                                                    message,
                                    ((int)heroModel[skillUseSlot].CalcSkillTimeMax(0)).ToString());
            }
        }
        // Every branch assigns dialog, so the localized skill name is always added to the title.
        dialog.AddOptionTextToTitle(new string[1] { LocalizedData.GetText(LocalizedData.Category.SkillName, skillInfo.skillId.ToString(), false) });
    }

	/// <summary>敵のスキルに駆動時間を考慮させるかどうか（使用モンスタータイプで違う）</summary>
	protected override bool EnableSkillTimeEnemy()
	{
		// Enemy skills in PvP always follow their countdown.
		return true;
	}

	/// <summary>会心の一撃攻撃タスクを活用するか</summary>
	protected override bool CheckUseAttackDelay()
	{
		// The critical-attack delay task is not used in PvP.
		return false;
	}

    //----------------------------------------------------

    public override void setQuestParam(QuestParam param)
    {
        // The base is called first so questParam is set before the rates are read.
        base.setQuestParam(param);

        // 0fの場合があるので、補正をかける。
        dmgRate = (questParam.DmgRate <= 0f) ? 1f : questParam.DmgRate;
        // A zero or negative rate becomes 1, which keeps the Max(1, damage * rate) adjustments
        // from flattening all damage to 1.
        dmgRateOpponent = (questParam.DmgRateOpponent <= 0f) ? 1f : questParam.DmgRateOpponent;
        // Taken as is. Zero disables the continue bonus in GetHeroAttackerAttack.
        continueAtkRate = questParam.ContinueAtkRate;
    }
    
    /// <summary> 味方攻撃上昇補正倍率を連撃補正分も含めた形で返す </summary>
    /// <param name="addCount"> 連続撃破計算用調子に載せる補正値 </param>
    /// <returns> 味方攻撃上昇補正倍率(連撃補正を含む) </returns>
    public float GetContinueAttackRate(int addCount = 0)
    {
        // Without the quest scene there is no continue count, so the bonus is 0.
        if (sceneModeObnerixQuest == null)
        {
            return 0;
        }

        // Example: a rate of 0.2 with ContinueCount 3 and addCount 0 gives 0.6.
        return (continueAtkRate * (sceneModeObnerixQuest.ContinueCount + addCount));
    }

    //----------------------------------------------------
    // 攻撃力換算時のpreDamge計算のための確率とテクニカルを持ったデフォルト値を指定する
    private float dmgRate = 1f;           // HPダメージ攻撃ダメージ増減率
    private float dmgRateOpponent = 1f;   // 相手のHPダメージに対する被ダメージ減算率
    /// <summary>
    /// The default is used until setQuestParam replaces it.
    /// </summary>
    private float continueAtkRate = 0.2f; // 連撃で攻撃力を参照とする場合、１回につき何倍増すか

    /// <summary>
    /// Average stack depth for the opponents, set through SetStackAvgLine. DoEnemyAttack randomizes
    /// it each enemy turn.
    /// </summary>
    private int enemyStackAvgLine;
    /// <summary>
    /// Stack depth drawn in DoEnemyAttack. It gates which slots attack and is passed to the stack
    /// damage calculation in DoBattleAtackEnemy.
    /// </summary>
    private int enemystackLine;

    /// <summary>
    /// Must be called before the first enemy turn, or the average stays 0 and the drawn line is 1
    /// to 2.
    /// </summary>
    public void SetStackAvgLine( int avg )
    {
        enemyStackAvgLine = avg;
    }

    //----------------------------------------------------

    /// <summary>スキル使用KPIの記録</summary>
    protected override void countUpSkillUse(MonsterModelData.PartyGroup Group, MonsterModel model)
    {
        // kpiの記録
        if (skillGroup == MonsterModelData.PartyGroup.Hero_e)
        {
            // Player skill uses are recorded by slot and also count toward the skill achievement.
            Singleton<KPIManager>.GetInstance().CountUpSkillUse(model.Slot);
            Singleton<AchievementCountManager>.GetInstance().CountUp(AchievementCountManager.SKILL);
        }
        else if (skillGroup == MonsterModelData.PartyGroup.Enemy_e)
        {
            // Opponent uses are recorded with the same slot - 1 offset as the other opponent KPI
            // calls.
            Singleton<KPIManager>.GetInstance().CountUpOpponentSkillUse(model.Slot - 1);
        }
    }

    /// <summary>各キャラKPIに残すステータス値を記録</summary>
    protected override void SetKPIOpponentMainSlotStatus()
    {
        // Records each opponent's max HP, attack and defence with leader effects applied, using
        // emptyCondition so that no battle conditions are included.
        for (int i = 0; i < enemyModel.Length; ++i)
        {
            Singleton<KPIManager>.GetInstance().SetOpponentMainSlotHp(i, (int)GetCalcMaxHpAdjust(enemyModel[i].MstMaxHP, enemyModel[i].Attr, emptyCondition, enemyLeader));
            Singleton<KPIManager>.GetInstance().SetOpponentMainSlotAttack(i, (int)GetCalcAttackAdjust(enemyModel[i].Attack, enemyModel[i].Attr, emptyCondition, enemyLeader, 0f));
            Singleton<KPIManager>.GetInstance().SetOpponentMainSlotDefense(i, (int)GetCalcDefenseAdjust(enemyModel[i].Defense, enemyModel[i].Attr, emptyCondition, enemyLeader));
        }
    }

    /// <summary>
    /// UI object released in DestroyScene if it was set.
    /// </summary>
    private GameObject enemyHpLabelUI;

    protected override void DestroyScene()
    {
        // The base teardown runs first, then the label is destroyed and cleared so a second call
        // does nothing.
        base.DestroyScene();

        if (enemyHpLabelUI != null)
        {
            SceneBase._guiMng.DestroyUI(enemyHpLabelUI);
            enemyHpLabelUI = null;
        }
    }
}
