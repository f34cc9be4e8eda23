/*
 * Works out battle damage and drives attack playback. Stack and skill damage run through
 * GetCalcAttackAdjust and GetCalcDefenseAdjust, which fold in team and leader condition bonuses
 * gathered by getSkillAdjustForAttack, getSkillAdjustForDefense and GetMultiAttrBuff, then go
 * through GetIncomingDamage, the MAX_DAMAGE cap and AdjustDamageRate. Enemy hits on heroes are
 * queued in playData by DoBattleAtackEnemy and fired frame by frame in PlayAttackDataList. The
 * combo updates in DoHeroAttack and DoBattleAtackEnemy add to the shared mStackReleaseMagni.
 * ChangeHeroToReinforcements steps reinforcementsCount and countTime, so ReinforcementsAttackSetUp
 * must reset them first. Many members are virtual with pass-through defaults so game modes can
 * override them.
 */
using UnityEngine;
using System;

public partial class BattleQuest : SceneBase
{
	/// <summary>
	/// Builds one stack hit from several factors. It takes the adjusted attack, with the
	/// stack-release magnitude added to magni, and multiplies it by the line multiplier and, if
	/// asked, the attribute multiplier. That is set against 60% of the adjusted defense and scaled
	/// by 1 + magniAOE. The result is floored at safeDamage, group-adjusted and capped at
	/// MAX_DAMAGE. Leader condition 63 gives a separate flat bonus, returned through retAddDmg.
	/// That bonus is group-adjusted but not capped here.
	/// </summary>
	protected ulong GetCalcStackDamage(int index, int line, uint attack, uint defense, float magni, float magniAOE, uint mAttr, uint oAttr, TeamCondition attTeam, TeamCondition attLeader, TeamCondition defTeam, TeamCondition defLeader, int autoStackRelease, out ulong retAddDmg, out int retSafeDamage, MonsterModelData.PartyGroup attackGroup, bool attrAdjust = true, bool isLineMagni = true)
	{
		// Minimum damage for the hit, made from 1f through SafeFloatToInt. It is handed back
		// through retSafeDamage so the caller knows which floor applied.
		int safeDamage = CommonUtility.SafeFloatToInt(1f);

		// ラインの倍率を決定する
		float LineMagni = 1.0f;
		if(isLineMagni == true)
		{
			// Out-of-range lines and indexes are clamped by GetLineMagniForStackTable instead of
			// throwing.
			LineMagni = GetLineMagniForStackTable(line, index);
		}

		// 欠損感謝状、自動解放時、インスタントフィニッシュ倍率の取得
		float stackkReleaseMagni = this.GetStackAdjustMagni(attTeam, attLeader, autoStackRelease);

		// 属性の倍率を取得
		float attrMagni = this.GetAttrMagni(mAttr, oAttr);
	
		// 攻撃力を補正
		ulong conv = GetCalcAttackAdjust(attack, mAttr, attTeam, attLeader, stackkReleaseMagni + magni);
		// Each float multiply is cut back to a whole ulong, so fractions are lost step by step.
		// Example: 1001 × 1.5 gives 1501, not 1501.5, and a 0.5 attribute multiplier then gives
		// 750.
		conv = (ulong)((float)conv * LineMagni);	// ラインを倍率する
		if(attrAdjust == true)
		{
			conv = (ulong)((float)conv * attrMagni);	// 属性を倍率する
		}

		// 防御力を補正
		ulong prote = (ulong)Mathf.Ceil((float)this.GetCalcDefenseAdjust(defense, oAttr, defTeam, defLeader) * 0.6f);

		// ダメージを計算
		ulong damage = (ulong)Mathf.Max(safeDamage, this.GetIncomingDamage(conv, prote) * (1 + magniAOE));
		// Damage here is the larger of safeDamage and GetIncomingDamage(conv, prote) × (1 +
		// magniAOE). prote is 60% of the adjusted defense rounded up, so a defense of 501 gives
		// 301. The group adjustment runs before the cap, so an override that raises damage is
		// still held to MAX_DAMAGE.
		damage = AdjustDamageRate(damage, attackGroup);
		damage = MAX_DAMAGE >= damage ? damage : MAX_DAMAGE;

		// デンジャークローズで自動解放の時にスタック火力は0になる
		if (autoStackRelease != 0 && attLeader.CheckCondition(61, true))
		{
			// ダメージを0にする
			damage = 0;
			// Leader condition 61 on an auto release zeroes the hit and the floor the caller sees.
			// The flat bonus below is still worked out.
			safeDamage = 0;
			Debug.Log("デンジャークローズスキル 自動解放時の為ダメージ0");
		}
		// 加算ダメージ取得
		ulong addDamage = (ulong)attLeader.GetTotalPower(63);
		if (addDamage > 0)
		{
			// The float total of condition 63 is cut to a whole number before the group
			// adjustment.
			retAddDmg = AdjustDamageRate(addDamage, attackGroup);
		}
		else{
			retAddDmg = 0;
		}
		retSafeDamage = safeDamage;

		// デバッグ出力
		if (_config.isShowConsole) {
			Debug.Log(
				"攻撃力:" + attack.ToString() +
				" 防御力:" + defense.ToString() +
				" スタックバフ倍率:" + stackkReleaseMagni.ToString() +
				" 補正倍率:" + magni.ToString() +
				" ライン数倍率:" + LineMagni.ToString() +
				" 属性倍率:" + attrMagni.ToString() +
				" 加算ダメージ:" + addDamage
			);
			Debug.Log(
				"補正後の攻撃*倍率+加算補正:" + conv +
				" 軽減値:" + prote.ToString() +
				" 補正後の防御:" + this.GetCalcDefenseAdjust(defense, oAttr, defTeam, defLeader) +
				" 計算後:" + (conv - prote));
		}

		// The returned value leaves out retAddDmg, so the caller must add the flat bonus itself.
		return damage;
	}

	/// <summary>
	/// Fills the DebugDamageData it is given and returns the same object. magni is stored as magni
	/// + 1 and one is taken off again before GetCalcAttackAdjust runs with IsMultiplication false.
	/// That adds the skill magnitude to the condition bonuses instead of multiplying it. With
	/// isDebug set, a second pass uses emptyCondition as the leader and nlDefense, to show the
	/// damage without leader conditions.
	/// </summary>
	protected DebugDamageData GetCalcSkillAttack(uint attack, uint defense, uint nlDefense, float magni, uint mAttr, uint oAttr, TeamCondition attTeam, TeamCondition attLeader, TeamCondition defTeam, TeamCondition defLeader, DebugDamageData dData, bool attrAdjust = true)
	{
		dData.attack = attack;
		dData.defence = defense;
		dData.notLDefence = nlDefense;
		// Stored as the full multiplier, so a 0.5 bonus reads as 1.5.
		dData.magni = magni + 1.0f;
		dData.mAttr = mAttr;
		dData.oAttr = oAttr;
		dData.attrMagni = this.GetAttrMagni(dData.mAttr, dData.oAttr);
		// One random defense factor is drawn and shared by both passes, so the with-leader and
		// without-leader results can be compared.
		dData.ran = this.GetSkillDefenceRandom();

		if (this.isDebug == true)
		{
			// 条件無しの攻撃力を取得
			dData.notLPower = this.GetCalcAttackAdjust(attack, mAttr, attTeam, this.emptyCondition, dData.magni - 1f, out dData.notLAMagni, out dData.notLAddAttack, false);

			// 条件無しの防御力を取得
			dData.notLProtectoin = (ulong)Mathf.Ceil((float)this.GetCalcDefenseAdjust(nlDefense, oAttr, defTeam, this.emptyCondition, out dData.notLDMagni, out dData.notLAddDefence) * dData.ran);

			// 条件無しのダメージ計算
			dData.notLPreDamage = this.GetIncomingDamage(dData.notLPower, dData.notLProtectoin);
			dData.notLPreDamage = MAX_DAMAGE >= dData.notLPreDamage ? dData.notLPreDamage : MAX_DAMAGE;
			if (attrAdjust == true)
			{
				// The attribute multiplier scales the floored power before defense is taken off,
				// not the final damage. Power 1000 at 1.5 becomes 1500 against the same
				// protection.
				dData.notLDamage = this.GetIncomingDamage((ulong)Mathf.Floor((float)dData.notLPower * dData.attrMagni), dData.notLProtectoin);
			}
			else
			{
				dData.notLDamage = dData.notLPreDamage;
			}

			// 条件倍率を計算
			dData.notLNRMagni = dData.notLAMagni - magni;
		}

		// 攻撃力を取得
		dData.calcPower = this.GetCalcAttackAdjust(attack, mAttr, attTeam, attLeader, dData.magni - 1f, out dData.addAMagni, out dData.addAttack, false);

		// 防御力を取得
		dData.protection = (ulong)Mathf.Ceil((float)this.GetCalcDefenseAdjust(defense, oAttr, defTeam, defLeader, out dData.addDMagni, out dData.addDefence) * dData.ran);
		
		// ダメージ計算
		dData.preDamage = this.GetIncomingDamage(dData.calcPower, dData.protection);
		dData.preDamage = MAX_DAMAGE >= dData.preDamage ? dData.preDamage : MAX_DAMAGE;
		if (attrAdjust == true)
		{
			// Same attribute step as the no-leader pass, using the power that includes leader
			// conditions.
			dData.damage = this.GetIncomingDamage((ulong)Mathf.Floor((float)dData.calcPower * dData.attrMagni), dData.protection);
		}
		else
		{
			dData.damage = dData.preDamage;
		}
		// 条件倍率を計算
		dData.notRanMagni = dData.addAMagni - magni;

		// The log runs only when a debug build and the console flag are both on.
		if (Debug.isDebugBuild == true && _config.isShowConsole == true)
		{
			Debug.Log("威力:" + dData.calcPower + " 軽減値:" + dData.protection + " 調整前被ダメ:" + dData.preDamage + " 実際被ダメ:" + dData.damage);
		}
		return dData;
	}
	
	/// <summary>
	/// ※デフォルトはSceneBaseの値となる
	/// ※条件によって、ダメージが変わるゲームモードは独自に実装
	/// スタックライン対応表からライン数分の倍率を返却する
	/// </summary>
	/// <returns>
	/// 倍率
	/// </returns>
	/// <param name='line'>
	/// 列数
	/// </param>
	/// <param name='index'>
	/// 配列の番号
	/// </param>
	protected virtual float GetLineMagniForStackTable(int line, int index)
	{
		int lineNumber = Mathf.Max(Mathf.Min((line - 1), this.StackTable.Length - 1), 0);
		// The index is clamped inside the chosen row, so a high index reads that row's last entry.
		int indexNumber = Mathf.Max(Mathf.Min(index, this.StackTable[lineNumber].Length - 1), 0);
		return this.StackTable[lineNumber][indexNumber];
	}

	/// <summary>
	/// スキル：フリーズドボーンの場合、味方の攻撃力が参照に使われないようにする処理
	/// </summary>
	protected virtual uint GetHeroAttackerAttack(uint attack)
	{
		// Default passes the hero attack through unchanged. Overrides can swap the value before it
		// is used.
		return attack;
	}
	/// <summary>
	/// スキル：フリーズドボーンの場合、敵の攻撃力が参照に使われないようにする処理
	/// </summary>
	protected virtual uint GetEnemyAttackerAttack(uint attack)
	{
		// Default passes the enemy attack through unchanged.
		return attack;
	}

	/// <summary>
	/// 敵味方が攻撃を受けた際のダメージ補正
	/// ※受ける側と与える側を間違えないように注意
	/// 　例えば、敵ヒーローへ与えるダメージが増減するため、
	/// 　敵のスキル(AdjustEnemyDamageRate)へ引数を渡した。
	/// </summary>
	protected virtual ulong AdjustDamageRate(ulong damage, MonsterModelData.PartyGroup attackGroup)
	{
		// A Hero_e attacker is hurting enemies, so the enemy-side rate is used. An Enemy_e
		// attacker uses the hero-side rate. Any other group gets the damage back unchanged.
		ulong newDamage = damage;
		switch (attackGroup)
		{
			case MonsterModelData.PartyGroup.Hero_e:
				// ダメージを受けるものへ与えるダメージ補正
				newDamage = this.AdjustEnemyDamageRate(newDamage);
				break;
			case MonsterModelData.PartyGroup.Enemy_e:
				// ダメージを受けるものへ与えるダメージ補正
				newDamage = this.AdjustHeroDamageRate(newDamage);
				break;
		}
		return newDamage;
	}

	/// <summary>
	/// 敵が味方へ与えるダメージを調整
	/// </summary>
	protected virtual ulong AdjustHeroDamageRate(ulong damage)
	{
		return damage;
	}
	/// <summary>
	/// The debug-data overload also returns its input by default.
	/// </summary>
	protected virtual DebugDamageData AdjustHeroDamageRate(DebugDamageData dData)
	{
		return dData;
	}
	/// <summary>
	/// 味方が敵へ与えるダメージを調整
	/// </summary>
	protected virtual ulong AdjustEnemyDamageRate(ulong damage)
	{
		return damage;
	}
	/// <summary>
	/// The debug-data overload returns its input by default.
	/// </summary>
	protected virtual DebugDamageData AdjustEnemyDamageRate(DebugDamageData dData)
	{
		return dData;
	}

	/// <summary>
	/// 味方ヒーローの攻撃力に対するパーティ補正処理
	/// </summary>
	protected virtual ulong GetSkillAdjustAllAttack(ulong attack, bool forceFlg = false)
	{
		// Default applies no party adjustment.
		return attack;
	}
	
	/// <summary>
	/// 敵方を含め、すべての攻撃力を調整する
	/// </summary>
	private ulong GetCalcAttackAdjust(uint attack, uint attr, TeamCondition team, TeamCondition leader, float magni, out float tm, out float addV, bool IsMultiplication = true)
	{
		// Result = attack × tm + flat bonus, where tm = downMagni × (1 + conditions) × (1 + magni)
		// when multiplying, or downMagni × (1 + conditions + magni) otherwise. Example: attack
		// 1000, conditions 0.2, magni 0.5, downMagni 1 and flat 100 give 1900 when multiplying and
		// 1800 when adding.
		ulong conv = 0;

		float totalMagni = 0;
		float addValue = 0;
		float downMagni;

		// スキルやスタックなどによる倍率、加算値を取得
		this.getSkillAdjustForAttack(attack, attr, team, leader, out addValue, out totalMagni, out downMagni);
		
		// 補正倍率を攻撃力・自動解放・スタックライン倍率後に適用する場合
		if (IsMultiplication == true)
		{
			tm = downMagni * (1.0f + totalMagni) * (1.0f + magni);
		}
		else
		{
			tm = downMagni * (1.0f + totalMagni + magni);
		}
		addV = addValue;
		// The float result is cut to a whole number when cast to ulong.
		conv = (ulong)((float)attack * tm + addValue);
		return conv;
	}
	/// <summary>
	/// This wrapper always multiplies, which is the mode GetCalcStackDamage and GetHeroTotalAttack
	/// get.
	/// </summary>
	protected ulong GetCalcAttackAdjust(uint attack, uint attr, TeamCondition team, TeamCondition leader, float magni = 0f)
	{
		float tm;
		float addV;
		return this.GetCalcAttackAdjust(attack, attr, team, leader, magni, out tm, out addV);
	}

	/// <summary>
	/// 敵方を含め、すべての防御力を調整する
	/// </summary>
	protected ulong GetCalcDefenseAdjust(uint defense, uint attr, TeamCondition team, TeamCondition leader, out float tm, out float addV)
	{
		// The adjustment is ceil(flat + defense × magnitude + skill reduction) added onto defense.
		// Example: defense 500, magnitude -0.3 and flat 20 give -130 and a result of 370. Ceil
		// moves negative values toward zero, so -129.4 becomes -129.
		ulong calcDef = 0;
		// 補正倍率
		float downMagni = 0f;
		// 補正値のうち、加算値
		float downDef = 0f;	
		// 倍率から求めた補正値
		float tempDownDef = 0f;
		// 補正値のうち、スキルによる減少幅
		float skillDownDef = 0f;

		// スキルやスタックなどによる倍率、加算値を取得
		this.getSkillAdjustForDefense(defense, attr, team, leader, out downDef, out downMagni, out skillDownDef);
		// 防御力の計算
		tempDownDef = (float)defense * downMagni;
		float adjustValue = Mathf.Ceil(downDef + tempDownDef + skillDownDef);

		// A cut larger than the defense gives 0 instead of a negative value. Defense 100 with -150
		// gives 0.
		if (adjustValue < 0 && (float)defense < System.Math.Abs(adjustValue))
		{
			// マイナスの補正結果が防御力を上回っていたら、防御力を0にする
			calcDef = 0;
		}
		else
		{
			calcDef = (ulong)((float)defense + adjustValue);
		}

		if (SceneBase._config.isShowConsole == true)
		{
			double def = ((float)defense * downMagni);
			Debug.Log("防御力計算 Defense: " + defense.ToString() + " Maguni: " + downMagni.ToString() + " 補正後(倍精度): " + def.ToString() + ",補正後(繰り上げ): " + adjustValue + " 最終結果: " + calcDef);
		}

		// デバッグ出力
		tm = downMagni;
		// addV reports only the flat and skill parts. The percentage part is in tm.
		addV = downDef + skillDownDef;

		return calcDef;
	}

	/// <summary>
	/// Wrapper for callers that need only the final defense.
	/// </summary>
	protected ulong GetCalcDefenseAdjust(uint defense, uint attr, TeamCondition team, TeamCondition leader)
	{
		float tm;
		float addV;
		return this.GetCalcDefenseAdjust(defense, attr, team, leader, out tm, out addV);
	}
	
	/// <summary>
	/// 防御力対象攻撃力差分倍率の倍率計算
	/// </summary>
	private float GetCalcDefenseAdjustToHero(double attack, uint defense, uint attr, TeamCondition team, TeamCondition leader)
	{
		// Wrapper that drops the magnitude and flat outputs.
		float tm;
		float addV;
		return this.GetCalcDefenseAdjustToHero(attack, defense, attr, team, leader, out tm, out addV);
	}
	/// <summary>
	/// 防御力対象攻撃力差分倍率の倍率計算
	/// </summary>
	private float GetCalcDefenseAdjustToHero(double attack, uint defense, uint attr, TeamCondition team, TeamCondition leader, out float totalMagni, out float addV)
	{
		// Returns a damage ratio, not a defense. With attack A and defense D, each floored at 1,
		// it is 0.4 × A / D when A < D, and 1 - 0.6 × D / A otherwise. Both give 0.4 at A = D.
		// Example: A 500 and D 1000 give 0.2, while A 2000 and D 1000 give 0.7.
		float downDef = 0f;
		float skillDownDef = 0f;

		this.getSkillAdjustForDefense(defense, attr, team, leader, out downDef, out totalMagni, out skillDownDef);
		addV = downDef + skillDownDef;
		double adjustAttack = System.Math.Max(attack, 1f);
		// Only the flat and skill reductions change defense here. The percentage magnitude is used
		// only in the divisor below.
		double adjustDef = System.Math.Max((double)defense + (double)addV, 1d);
		double magni;
		if (adjustAttack < adjustDef)
		{
			magni = 0.4 * adjustAttack / adjustDef;
		}
		else
		{
			magni = 1 - 0.6 * adjustDef / adjustAttack;
		}

		// The condition magnitude divides the ratio: 0.3 gives 1 / 1.1.
		double stackMagni = (1.0 / ((totalMagni / 3d + 1)));

		return (float)(magni * stackMagni);
	}
	
	/// <summary>
	/// 攻撃力アップ（スキル効果、スタックライン効果）計算
	/// </summary>
	protected virtual void getSkillAdjustForAttack(uint attack, uint attr, TeamCondition team, TeamCondition leader, out float addcv, out float magni, out float downMagni)
	{
		// Flat bonuses go into addcv and percentages, divided by 100, into magni. Reductions
		// multiply into downMagni, starting at 1. Team and leader each add when not null. The
		// leader also adds 58, 62, and 64 when its group is Hero_e and the hero HP is full. The
		// multi-attribute buffs 78 and 81 depend on attrAtkCount, and 84 and 87 on attrCount.
		addcv		= 0;
		magni		= 0f;
		downMagni	= 1f;

		// 通常スキル
		if (team != null)
		{
			addcv		+= team.GetTotalPower(13, attr);
			magni		+= team.GetTotalUpPowerSum(22, attr) / 100f;
			// 攻撃防御
			addcv		+= team.GetTotalPower(55, attr);
			magni		+= (float)team.GetTotalPower(66) / 100f;

			addcv		+= GetMultiAttrBuff(team, 78, attr, this.attrAtkCount);
			magni		+= GetMultiAttrBuff(team, 81, attr, this.attrAtkCount) / 100f;
			addcv 		+= GetMultiAttrBuff(team, 84, attr, this.attrCount);
			magni		+= GetMultiAttrBuff(team, 87, attr, this.attrCount) / 100f;
			downMagni	*= team.GetTotalDownPowerProduct(22, attr, 100f);
		}

		if (leader != null)
		{
			addcv		+= leader.GetTotalPower(13, attr);
			magni		+= leader.GetTotalUpPowerSum(22, attr) / 100f;
			// 体力が最大にある場合、攻撃力アップ
			magni		+= leader.GetTotalPower(58) / 100f;

			// クエスト討伐時のみ効果が発生する
			magni		+= leader.GetTotalPower(62) / 100f;

			if ((int)leader.MyGroup == (int)MonsterModelData.PartyGroup.Hero_e)
			{
				// Full HP is checked against GetHeroTotalMaxHp, which also counts sub monsters and
				// UserHP.
				if (this.HeroHP >= this.GetHeroTotalMaxHp())
				{
					magni += leader.GetTotalPower(64) / 100f;
				}
			}

			addcv		+= GetMultiAttrBuff(leader, 78, attr, this.attrAtkCount);
			magni		+= GetMultiAttrBuff(leader, 81, attr, this.attrAtkCount) / 100f;
			addcv 		+= GetMultiAttrBuff(leader, 84, attr, this.attrCount);
			magni		+= GetMultiAttrBuff(leader, 87, attr, this.attrCount) / 100f;
			downMagni	*= leader.GetTotalDownPowerProduct(22, attr, 100f);
		}
	}
	/// <summary>
	/// 防御力ダウン（スキル、バフ効果、スタックライン効果）計算
	/// </summary>
	protected virtual void getSkillAdjustForDefense(uint defense, uint attr, TeamCondition team, TeamCondition leader, out float addcv, out float magni, out float addcv2)
	{
		// Same shape as the attack side. The flat parts come from 14, 75 and the multi-attribute
		// 79 and 85, and the percentages from 23, 82 and 88. The leader's condition 58 adds a
		// separate cut into addcv2 of defense × BERSERKERSKILL_DEF_RATE × count / 100. If rate ×
		// count is 10, defense 1000 is cut by 100.
		addcv = 0;
		addcv2 = 0;
		magni = 0f;
		if (team != null)
		{
			addcv += team.GetTotalPower(14, attr);
			// 攻撃防御
			addcv += team.GetTotalPower(75, attr);

			magni += team.GetTotalPower(23, attr) / 100f;

			addcv += GetMultiAttrBuff(team, 79, attr, this.attrAtkCount);
			magni += GetMultiAttrBuff(team, 82, attr, this.attrAtkCount) / 100f;
			addcv += GetMultiAttrBuff(team, 85, attr, this.attrCount);
			magni += GetMultiAttrBuff(team, 88, attr, this.attrCount) / 100f;
		}

		if (leader != null)
		{
			addcv += leader.GetTotalPower(14, attr);
			// 攻撃防御
			addcv += leader.GetTotalPower(75, attr);
			magni += leader.GetTotalPower(23, attr) / 100f;

			addcv += GetMultiAttrBuff(leader, 79, attr, this.attrAtkCount);
			magni += GetMultiAttrBuff(leader, 82, attr, this.attrAtkCount) / 100f;
			addcv += GetMultiAttrBuff(leader, 85, attr, this.attrCount);
			magni += GetMultiAttrBuff(leader, 88, attr, this.attrCount) / 100f;

			// ベルセルカースキルによる防御力ダウン
			if (leader.CheckCondition(58, true))
			{
				float rate = (float)(BERSERKERSKILL_DEF_RATE * leader.GetTotalCount(58)) / 100f;
				addcv2 += -((float)defense * rate);
			}
		}
	}

	/// <summary>
	/// Adds the power of each condition of the type whose exParam1 threshold is at most attrNum and
	/// whose attribute matches. Thresholds 3 and 5 with attrNum 4 count only the first. A null list
	/// gives 0.
	/// </summary>
	protected float GetMultiAttrBuff(TeamCondition team, int coditionType, uint attr, int attrNum)
	{
		float rtn = 0f;
		
		TeamCondition.Condition[] conditionList = team.GetConditionInfo(coditionType);
		if (conditionList == null)
		{
			return rtn;
		}
		
		foreach (TeamCondition.Condition condition in conditionList)
		{
			if (attrNum >= condition.exParam1 && condition.checkAttr(attr))
			{
				rtn += condition.power;
			}
		}
		
		return rtn;
	}

	/// <summary>
	/// 自動解放時のみ、もしくは欠損感謝状
	/// </summary>
	private float GetStackAdjustMagni(TeamCondition team, TeamCondition leader, int autoStackRelease)
	{
		// The return value is added to magni in GetCalcStackDamage. Condition 61 counts only when
		// autoStackRelease is 0, which pairs with GetCalcStackDamage zeroing 61 hits on an auto
		// release. With a null leader the result is 0.
		float rtn = 0f;

		float total2 = 0f;
		float total3 = 0f;
		float total4 = 0f;

		if (leader != null)
		{
			// 自動解放時のみ、棋魂の石
			if (autoStackRelease == 0)
			{
				total2		= leader.GetTotalPower(61) / 100f;
			}
			
			// スタック倍率が継続されるスキル：スタック火力ブーストのスタックするダメージとスキルの効果時間
			int stackPassageTurnNum = this.stackPassageTurn - 1;	// 前のターンからの継続回数
			// Turns carried over from earlier turns scale condition 47. stackPassageTurn 3 and
			// power 10 give 2 × 10 / 100 = 0.2.
			if (stackPassageTurnNum > 0)
			{
				// スタック火力ブースト
				total3		= (float)stackPassageTurnNum * leader.GetTotalPower(47) / 100f;
			}
		}

		rtn += (total2 + total3 + total4);
		return rtn;
	}

	public virtual uint GetHeroTotalMaxHp()
	{
		// Adds the MaxHP of each present hero and the maxHp of each present sub monster, then
		// UserHP. With no hero array it returns 0 without UserHP.
		uint	uiTotalMaxHp	= 0;
		
		if (this.heroModel == null)
		{
			return uiTotalMaxHp;
		}
		
		for (int hero_i = 0; hero_i < this.heroModel.Length; ++hero_i)
		{
			if (this.heroModel[hero_i] != null)
			{
				uiTotalMaxHp += this.heroModel[hero_i].MaxHP;
			}
		}
		
		if (this.subMonster != null)
		{
			for (int sub_i = 0; sub_i < this.subMonster.Length; ++sub_i)
			{
				if (this.subMonster[sub_i] != null)
				{
					uiTotalMaxHp += this.subMonster[sub_i].maxHp;
				}
			}
		}
		
		// 「もっと育てる」時は考慮しない
		return uiTotalMaxHp + UserHP;
	}

	public uint GetEnemyTotalMaxHp()
	{
		// Adds the MaxHP of each present enemy, giving 0 when there is no enemy array.
		uint	uiTotalMaxHp	= 0;
		
		if (this.enemyModel == null)
		{
			return uiTotalMaxHp;
		}
		
		for (int hero_i = 0; hero_i < this.enemyModel.Length; ++hero_i)
		{
			if (this.enemyModel[hero_i] != null)
			{
				uiTotalMaxHp += this.enemyModel[hero_i].MaxHP;
			}
		}
		
		return uiTotalMaxHp;
	}
	
	/// <summary>
	/// ヒーローの全員の攻撃力を取得し、合算した値を返却する
	/// </summary>
	protected virtual ulong GetHeroTotalAttack()
	{
		// Each present hero's attack goes through GetHeroAttackerAttack and then the multiplying
		// adjustment with hero conditions and no extra magnitude. UserAttack is added after that,
		// with no adjustment.
		ulong calcAttack = 0;
		for (int i=0; i<heroModel.Length; i++)
		{
			if (heroModel[i] != null)
			{
				calcAttack += this.GetCalcAttackAdjust(this.GetHeroAttackerAttack(heroModel[i].Attack), heroModel[i].Attr, heroCondition, heroLeader, 0);
			}
		}
		return calcAttack + this.UserAttack;
	}

	/// <summary>
	/// ヒーローの体力を増幅させる。
	/// </summary>
	protected uint GetCalcMaxHpAdjust(uint maxHp, uint attr, TeamCondition team, TeamCondition leader)
	{
		// The flat boost total1 comes from 15 and the leader's multi-attribute 86. The percentage
		// total2 comes from 24 and the leader's 89, and scales maxHp. Example: maxHp 1000, flat
		// 200 and 10% give 1300. A cut bigger than maxHp gives 1.
		uint	calcMaxHp		= 0;
		float	total1			= 0f;
		float	total2			= 0f;
		float	adjustValue		= 0f;

		if (team != null)
		{
			total1		+= team.GetTotalPower(15, attr);				// パーティで体力ブースト
			total2		+= team.GetTotalPower(24, attr) / 100f;	// パーティで天元突破
		}

		if (leader != null)
		{
			total1		+= leader.GetTotalPower(15, attr);				// リーダーで体力ブースト
			total2		+= leader.GetTotalPower(24, attr) / 100f;// リーダーで天元突破

			total1		+= GetMultiAttrBuff(leader, 86, attr, this.attrCount);
			total2		+= GetMultiAttrBuff(leader, 89, attr, this.attrCount) / 100f;
		}

		adjustValue = (float)maxHp * total2;
		if (total1 + adjustValue < 1 && (float)maxHp < System.Math.Abs(total1 + adjustValue))
		{
			calcMaxHp = 1;
		}
		else
		{
			calcMaxHp = (uint)((long)maxHp + CommonUtility.SafeFloatToInt(total1 + adjustValue));
		}
		return calcMaxHp;
	}

	private int GetStageEnemyCount(int stageNo)
	{
		// Reads the monster count from the quest data for the given stage.
		return this.questData.getMonsterInfo(stageNo).monsterNum;
	}
	private uint GetStageEnemyID(int num)
	{
		return this.monsters[num].monsterId;
	}
	/// <summary>
	/// Returns string.Empty when the monster entry or its master data is missing.
	/// </summary>
	private string GetStageEnemyModelID(int num)
	{
		if (this.monsters[num] == null || this.monsters[num].mstData == null)
		{
			return string.Empty;
		}

		return this.monsters[num].mstData.modelId;
	}
	protected virtual MonsterModel.TmpMonsterStatus GetStageEnemyStatus(int num)
	{
		QuestMonsterData.Monster		monster	= this.monsters[num];
		MonsterModel.TmpMonsterStatus	status;

		// A new status is built from the quest monster entry. The skill timer starts at 0 out of a
		// maximum of 1.
		status						= new MonsterModel.TmpMonsterStatus();
		status.id					= monster.monsterId;
		status.modelID				= monster.mstData.modelId;
		status.attack				= monster.attack;
		status.attr					= monster.mstData.attribute;
		status.defense				= monster.defense;
		status.SetHP(monster.hp);
		status.skillIdUse			= monster.skillId;
		status.skillIdLeader		= monster.skillIdLeader;
		status.skillLvUse			= monster.skillRank;
		status.sTimeMax				= 1f;
		status.sTime				= 0f;
		status.attackTime			= monster.atkInterval;
		status.scale				= monster.scale;
		status.money				= this.getStatusMoney(num);
		status.aura					= monster.aura;
		status.aiActId				= monster.actId;

		// The raid-boss maximum HP is set only for raid bosses, marked by a non-zero value.
		if (monster.raidBossMaxHp != 0)
		{
			status.SetRaidBossMaxHp(monster.raidBossMaxHp);
		}

		return status;
	}

	/// <summary>
	/// 倒した時、戦闘終了にもらえるお金を取得
	/// </summary>
	private uint getStatusMoney(int num)
	{
		// A raid boss pays money × min(hp / raidBossMaxHp, 1). Money 1000, hp 250 and max 1000
		// give 250. A monster with no money gives 0, and others give their full money.
		uint rtn = 0;
		if (this.monsters[num].raidBossMaxHp != 0)
		{
			if (this.monsters[num].money > 0)
			{
				// レイドボスの時は、倒された割合に応じて本来お金よりも減らさなければならないが、
				// 表示が大変になるので、下方丸めは行わない
				float rate = (float)this.monsters[num].hp / (float)this.monsters[num].raidBossMaxHp;
				if (rate > 1)
				{
					rate = 1;
				}
				rtn = (uint)((float)this.monsters[num].money * rate);
				// A share that truncates to 0 is raised to 1. Money 3 at 0.1 gives 0.3, which
				// becomes 1.
				if (rtn <= 0)
				{
					rtn = 1;
				}
			}
		} else {
			rtn = this.monsters[num].money;
		}
		return rtn;
	}

	private int GetStageEnemySlot(int num)
	{
		return this.monsters[num].slot;
	}

	protected int GetAliveEnmyCount()
	{
		// Counts enemies for which IsAliveOriginal holds, skipping empty slots.
		int rtn = 0;
		for (int i = 0; i < this.enemyModel.Length; i++)
		{
			if(this.enemyModel[i] == null)
			{
				continue;
			}
			if (this.enemyModel[i].IsAliveOriginal())
			{
				rtn++;
			}
		}
		return rtn;
	}

	/// <summary>
	/// 攻撃を遅延させる数を乱数で取得
	/// </summary>
	protected virtual int getAttackDelayTime()
	{
		// Makes one roll for each leader condition of type 1 and counts the rolls at or below that
		// condition's power. Powers 30 and 50 give 0 to 2.
		float rtn = 0;
		TeamCondition.Condition[] conditions = this.heroLeader.GetConditionInfo(1);

		for (int i = 0; i < conditions.Length; i++)
		{
			float rand = RandomGenerator.Range(1, 100);
			if (rand <= conditions[i].power)
			{
				rtn++;
			}
		}

		return (int)rtn;
	}

	protected void SetSkillDelayLeader(TeamCondition condition, MonsterModel model)
	{
		if (model == null)
		{
			return;
		}
		// Flat reductions come from 90, and from 92 when the attribute matches. Percentage
		// reductions come from 91 and 93. The rate is applied before the flat amount, and
		// firstTurn is -1 when the skill is not found.
		float time = condition.GetTotalPower(90);			// 初期チャージ時間短縮
		time += condition.GetTotalPower(92, model.Attr);	// 属性合致　初期チャージ時間短縮
		float rate = condition.GetTotalPower(91) / 100f;		// 再初期チャージ時間短縮
		rate += condition.GetTotalPower(93, model.Attr) / 100f;	// 属性合致再初期チャージ時間短縮
		SkillData.Info skillInfo = SkillData.GetSkill(model.SkillID);
		int firstTurn = skillInfo == null ? -1 : skillInfo.firstTurn;
		model.AddSkillTimeMaxRate(-rate, true, firstTurn);
		model.AddSkillTimeMax(-time, true, firstTurn);
	}

	/// <summary>
	/// バトル攻撃アニメーションの敵ダメージ処理
	/// </summary>
	/// <returns><c>true</c>, if battle atack enemy was done, <c>false</c> otherwise.</returns>
	protected virtual bool DoBattleAtackEnemy(MonsterModelData.AttackData aData, int line = 0, float magni = 0f)
	{
		// Handles attack data whose TargetGroup is Enemy_e by picking a hero with LotteryHero. It
		// works out the damage, lets defense skills change it, takes it off HeroHP and queues a
		// new AttackData in playData for PlayAttackDataList. Other data returns false and changes
		// nothing.
		if (aData.TargetGroup == MonsterModelData.PartyGroup.Enemy_e)
		{
			int num = this.LotteryHero((MonsterModel)aData.MySelf, true);
			// Cleared first so that only messages from this hit's calculation are copied into
			// aData, then cleared again afterwards.
			this.addDamageMessage = string.Empty;
			ulong damage = this.GetCalcAttackDamageToHero(this.GetEnemyAttackerAttack(aData.Attack), this.heroModel[num].Defense, aData.Magni, aData.Attr, this.heroModel[num].Attr, this.enemyCondition, this.enemyLeader, this.heroCondition, this.heroLeader, false, 0.6f, 0.6f);

			// スタック攻撃等バトル画面で攻撃（ヒーローが攻撃）していないのでスタック補正のみとする。
			// 調整後 =  補正前 * 倍率 + 加算値
			float adjustMag = 1.0f;
			// adjustMag is 1, so the ceil leaves the damage as it is.
			damage = (ulong)Mathf.Ceil((float)damage * adjustMag);

			// 防御スキルに対するダメージ計算
			damage = this.CheckDefenseDamageSkill(damage, true);

			if (Debug.isDebugBuild && _config.isShowConsole)
			{
				Debug.Log("調整倍率:" + adjustMag + " その他補正後のダメージ:" + damage);
			}

			aData.Damage = damage;
			aData.CountTime = 0f;
			MonsterModelData.AttackData atackData = new MonsterModelData.AttackData();
			// Taken off the shared HeroHP, floored at 0: HP 300 hit for 500 becomes 0.
			this.HeroHP = damage >= this.HeroHP ? 0 : (uint)(this.HeroHP - damage);
			aData.SetDamage(0, damage, damage);
			aData.SetAddMessage(0, this.addDamageMessage);
			// A fresh AttackData is filled through SetData and pointed at the chosen hero. That
			// object is the one counted, checked for skills and queued.
			atackData.SetData(aData);
			atackData.SetTarget(this.heroModel[num]);
			this.addHeroTotalDamage(atackData.Damage);
			this.CheckDamageAddSkill(atackData);

			playData.Add(atackData);

			this.addDamageMessage = string.Empty;
			
			
			MonsterModel enemy = (MonsterModel)aData.MySelf;
			this.PlaySE(enemy.GetBattleAttackSE(), aData.Delay + aData.SeTiming, 1, enemy.SeIndex);
			
			//ボイス転換からエフェクトSEの音を変更
			for (int i = 0; i < aData.data.Length; ++i)
			{
				// Effects with no name play no sound.
				if(aData.data[i].EffectName==null) continue;
				this.PlayEffectSE(aData.data[i].EffectName, aData.data[i].FireTime, 1, enemy.SeIndex);
			}
			
			// The miracle combo total moves into mStackReleaseMagni before OnFailed is called on
			// the combo.
			this.mStackReleaseMagni += this.mMiracleCombo.TotalRate;
			this.mMiracleCombo.OnFailed();
			return true;
		}
	
		return false;
	}

	/// <summary>
	/// プレイデータをプレイする
	/// </summary>
	/// 
	protected virtual void PlayAttackDataList()
	{
		// Each frame, every usable entry adds deltaTime to its timer. Once Delay has passed, each
		// unfired effect fires when its FireTime is reached. Damage is routed by the attacker's
		// group: Hero_e to enemy damage, Enemy_e to the hero bar. An entry is marked unused once
		// all its effects have fired.
		int num = 0;
		foreach (MonsterModelData.AttackData aData in playData)
		{
			if (aData == null || !aData.IsUse)
			{
				continue;
			}
			aData.CountTime += deltaTime;
			if (aData.Delay <= aData.CountTime)
			{
				// Counts fired effects, including ones fired in earlier frames, to tell when the
				// entry is done.
				num = 0;
				foreach (MonsterModelData.EffectData data in aData.data)
				{
					if (data.IsUse == false)
					{
						if (data.FireTime <= aData.CountTime)
						{
							MonsterModel attacker = (MonsterModel)aData.MySelf;
							MonsterModel defender = (MonsterModel)data.Target;
							this.DoEffect(data, attacker, defender);
							
							if (data.DamageMotion)
							{
								defender.DoDamageMotion();
							}
							
							data.IsUse = true;
							switch (aData.MyGroup)
							{
								case MonsterModelData.PartyGroup.Hero_e:
									if (data.Damage != 0UL)
									{
										this.DoDamageEnemy(defender, data.Damage, !aData.IsCancel, false);
										this.PopupEnemyDamage(data.Damage, data.PreDamage, defender, true);
										this.PlayTreasureBoxDamage();

										// スキル処理（攻撃した場合に呼ばれるスキル効果）
										AddSkillEffect(aData, true);
									}
									break;
								case MonsterModelData.PartyGroup.Enemy_e:
									// Hero-side hits are processed even at zero damage when they
									// carry a message.
									if (data.Damage != 0UL || data.AddMessage != string.Empty)
									{
										this.ProcessHeroBarDamage(defender, data.Damage, data.PreDamage, data.AddMessage);
										defender.DoDamage(0, !aData.IsCancel);

										// スキル処理（攻撃した場合に呼ばれるスキル効果）
										AddSkillEffect(aData, true);
									}
									break;
								default:
									break; // nop.	
							}
						}
					}
					if (data.IsUse)
					{
						num++;
					}
				}
				if (num == aData.data.Length)
				{
					aData.IsUse = false;
				}
			}
		}
		// Finished entries are removed after the loop, since changing a List during foreach
		// throws.
		playData.RemoveAll((MonsterModelData.AttackData x) => {
			return !x.IsUse;
		});
		// Every cached effect is updated each frame. Finished ones are deactivated only while
		// still enabled.
		effectCache.forEach((EffectPlayer ep) => {
			ep.UpdateEffect();
			if (ep.IsComp)
			{
				// リソースが呼ばれすぎるのを防ぐためhierarchyInActiveを持つ
				if (ep.enabled)
				{
					ep.NoneActive();
				}
			}
		});
	}
	
	/// <summary>
	/// デバッグ用代表位置への攻撃
	/// </summary>
	public void DoDebugAtack(int num)
	{
		// Tells the hero at that slot to attack. There is no range or null check.
		heroModel[num].DoBattleAttack();
	}

	/// <summary>
	/// ヒーロー攻撃
	/// </summary>
	protected virtual void DoHeroAttack(ObnerixMain.SendParam param, int turn, bool bEnableNormalAtk = true)
	{
		// 生存してなければ攻撃しない
		if (this.CheckPartyAliveOriginal() == false)
		{
			// Does nothing once the party is no longer alive.
			return;
		}

		float total = 0f;
		float beginnerstotal = 0f;
		float teatriBonusComboTotalRate = 0f;

		int ret = 0;
		float rate = 0;
		// Without a normal attack, only the miracle, aggressive and, unless a puzzle skill is in
		// use, Tetri-bonus combos are updated. It then returns before any hero gathers power. A
		// result of 0 with a positive total shows a combo message, and -1 adds rate to
		// mStackReleaseMagni.
		if (bEnableNormalAtk == false)
		{
			// 目も覚めるような連続ドラ
			ret = this.mMiracleCombo.updateCombo(this.heroLeader, param.count, out total, out rate); 
			if (ret == 0)
			{
				if (total > 0)
				{
					Vector3 pos = this.sceneObnerixMain.getDropMessagePos();
					this.sceneObnerixMain.AddSkillComboMsg(this.mMiracleCombo.NowCombo, this.mMiracleCombo.TotalRate, pos.x, pos.y, (int)ObnerixMain.COMBOTYPE.MIRACLE);
				}
			}
			else if (ret == -1)
			{
				this.mStackReleaseMagni += rate;
			}

			// 猛攻の猛は畳み込む
			total = 0f;
			ret = this.mAggressiveCombo.updateCombo(this.heroLeader, param.count, out total, out rate);
			if (ret == 0)
			{
				if (total > 0)
				{
					Vector3 pos = this.sceneObnerixMain.getDropMessagePos();
					this.sceneObnerixMain.AddSkillComboMsg(this.mAggressiveCombo.NowCombo, this.mAggressiveCombo.TotalRate, pos.x, pos.y, (int)ObnerixMain.COMBOTYPE.AGGRESSIVE);
				}
			}
			else if (ret == -1)
			{
				this.mStackReleaseMagni += rate;
			}

			// パズルスキル発動時は行わない
			if (param.usePuzzleSkill == false)
			{
				// テトリス特化スキル（猛攻）
				ret = this.mTetriBonusCombo.updateCombo(this.heroLeader, param.count, out teatriBonusComboTotalRate, out rate);
			}
			else
			{
				ret = -1; //ダミー
			}
			return;
		}

		// 攻撃可能なヒーローだけ攻撃するため、ヒーローの戦闘配置順をランダムに並び変える
		// ※頭数が減っていても後ろ詰めでヒーローが補充されないため、毎攻撃ごとに再配置する
		if (this.heroList == null)
		{
			// Built once, with -1 for empty hero slots. It is reshuffled on every call after that.
			this.heroList = new int[this.heroModel.Length];

			for (int i = 0; i < this.heroModel.Length; i++)
			{
				if (heroModel[i] == null)
				{
					this.heroList[i] = -1;
				}
				else
				{
					this.heroList[i] = i;
				}
			}
		}

		// Each slot except the last is swapped with a randomly picked later slot, so the attack
		// order changes each call.
		for (int i = 0; i < this.heroList.Length - 1; i++)
		{
			int temp = this.heroList[i];
			int repIndex = RandomGenerator.Range(i + 1, this.heroList.Length);
			this.heroList[i] = this.heroList[repIndex];
			this.heroList[repIndex] = temp;
		}

		// 目も覚めるような連続ドラ
		ret = this.mMiracleCombo.updateCombo(this.heroLeader, param.count, out total, out rate); 
		if (ret == 0)
		{
			if (total > 0)
			{
				Vector3 pos = this.sceneObnerixMain.getDropMessagePos();
				this.sceneObnerixMain.AddSkillComboMsg(this.mMiracleCombo.NowCombo, this.mMiracleCombo.TotalRate, pos.x, pos.y, (int)ObnerixMain.COMBOTYPE.MIRACLE);
			}
		}
		else if (ret == -1)
		{
			this.mStackReleaseMagni += rate;
		}
		// 猛攻の猛は畳み込む
		beginnerstotal = 0f;
		// The aggressive combo total is kept apart from the miracle total, and all three totals
		// are added when passed to the heroes.
		ret = this.mAggressiveCombo.updateCombo(this.heroLeader, param.count, out beginnerstotal, out rate);
		if (ret == 0)
		{
			if (beginnerstotal > 0)
			{
				Vector3 pos = this.sceneObnerixMain.getDropMessagePos();
				this.sceneObnerixMain.AddSkillComboMsg(this.mAggressiveCombo.NowCombo, this.mAggressiveCombo.TotalRate, pos.x, pos.y, (int)ObnerixMain.COMBOTYPE.AGGRESSIVE);
			}
		}
		else if (ret == -1)
		{
			this.mStackReleaseMagni += rate;
		}
	
		// パズルスキル発動時は行わない
		teatriBonusComboTotalRate = 0f;
		if (param.usePuzzleSkill == false)
		{
			// テトリス特化スキル（猛攻）
			ret = this.mTetriBonusCombo.updateCombo(this.heroLeader, param.count, out teatriBonusComboTotalRate, out rate);
		}
		else
		{
			ret = -1; //ダミー
		}
		
			
		float spect = param.rate;
		// Walks the shuffled order, skipping empty slots and friend heroes, until param.count
		// heroes have gathered power. Each one is delayed by alive ×
		// BEGINNER_AUTO_SKILL_EFFECT_SHOW_TIME. Example: count 2 and order [-1, 2, 0, 1], with
		// hero 2 a friend, gives heroes 0 and 1 at offsets 0 and one step.
		for (int i = 0, alive = 0; i < this.heroList.Length && alive < param.count; i++)
		{
			if (this.heroList[i] != -1 && this.heroModel[this.heroList[i]].IsFriend() == false)
			{
				this.heroModel[this.heroList[i]].Accumulation(4, param.attr, param.count, alive * BEGINNER_AUTO_SKILL_EFFECT_SHOW_TIME, turn, spect, beginnerstotal + total + teatriBonusComboTotalRate, 1.0f);
				alive++;
			}
		}
	}
	/// <summary>
	/// Builds a temporary effect-type-19 skill carrying the block's attribute, with IT as the
	/// default. Its damage is the hero condition 2 total. It hits one living enemy picked by
	/// LotteryEnemyBySkill and returns early when none is found.
	/// </summary>
	protected void DoHeroAttack_MinoGlory(ObnerixBase.BlockType minoType, int turn)
	{
		SkillData.Info skill = new SkillData.Info();
		
		int mino = (int)ObnerixBase.BlockAttribute.IT;		// デフォルトは無属性ブロック
		switch (minoType) 
		{
		case ObnerixBase.BlockType.Red_e:    mino = (int)ObnerixBase.BlockAttribute.RED;    break;
		case ObnerixBase.BlockType.Yellow_e: mino = (int)ObnerixBase.BlockAttribute.YELLOW; break;
		case ObnerixBase.BlockType.Green_e:  mino = (int)ObnerixBase.BlockAttribute.GREEN;  break;
		case ObnerixBase.BlockType.Blue_e:   mino = (int)ObnerixBase.BlockAttribute.BLUE;   break;
		case ObnerixBase.BlockType.Orange_e: mino = (int)ObnerixBase.BlockAttribute.ORANGE; break;
		case ObnerixBase.BlockType.Purple_e: mino = (int)ObnerixBase.BlockAttribute.PURPLE; break;
		}
		
		skill.effectParam1_4 = mino;
		skill.effectType1    = 19;
		skill.effectRandom1  = this.heroCondition.GetTotalPower(2);
		
		// ターゲット（敵）を抽選(生きてる奴のみ)
		int target = this.LotteryEnemyBySkill(skill, true);
		if (target < 0) return;
		
		// ターゲットにダメージ
		this.skillTarget = new MonsterModel[1];
		this.skillTarget[0] = this.enemyModel[target];

		uint totalAttack = (uint)skill.effectRandom1;

		this.DoSkillConstantDamageEnemy(skill, enemyModel[target], totalAttack, false);
		this.enemyModel[target].DoDamageMotion();
	}
	
	/// <summary>
	/// 助ヒーロー攻撃
	/// </summary>
	protected void ReinforcementsAttackSetUp()
	{
		// Resets the counter and timer that ChangeHeroToReinforcements steps, then moves to the
		// fade-in state.
		this.reinforcementsCount = 0;
		this.countTime = 0f;
		SoundManager.LoadSkillSE(SoundManager.SkillType.magic_e);
		this.PlaySE(SoundManager.SEID.magic_charge_e, 0f, 0, 0);
		this.State = Battle.ReinforcementsFadeIn_e;
	}

	/// <summary>
	/// ヒーロー攻撃が助ヒーロー攻撃に切り替える
	/// </summary>
	protected void ChangeHeroToReinforcements()
	{
		// Without reinforcements the stack ends and the enemy attack is set up straight away.
		// Otherwise one step runs each FADE_CHANGE_TIME. Up to four heroes escape one by one, with
		// a banner on the first. The reinforcements then come in one by one. When they run out,
		// the counter resets and the state moves to the attack motion after
		// REINFORCEMENTS_ATTACK_DELAY.
		if (reinforcementsModel == null)
		{
			this.sendBattleScene(BattleSendType.StackEnd_e);
			this.EnemyAttackSetUp();
			return;
		}
		this.countTime += deltaTime;

		if (this.countTime < FADE_CHANGE_TIME)
		{
			return;
		}

		this.countTime = 0f;
		if (this.reinforcementsCount < this.heroModel.Length && this.reinforcementsCount < 4)
		{
			Localization local = Localization.instance;
			if (this.reinforcementsCount == 0)
			{
				PopupCenterText(local.Get("Reinforcements"), new Vector3(0, 0, 0), false, 0, 50);
			}

			heroModel[this.reinforcementsCount].DoEscape();
			this.reinforcementsCount++;
		}
		else if (reinforcementsModel.Length > 0)
		{
			// The escape count is subtracted to get the reinforcement index. Five heroes (capped
			// at 4) or three heroes both start at index 0, after 4 and 3 steps.
			int reinforcementsModelIndex = (this.heroModel.Length <= 4) ? reinforcementsCount - this.heroModel.Length : reinforcementsCount - 4;
			if (reinforcementsModelIndex < this.reinforcementsModel.Length)
			{
				this.reinforcementsModel[reinforcementsModelIndex].DoComeIn();
				this.reinforcementsCount++;
			}
			else
			{
				this.reinforcementsCount = 0;
				this.countTime = REINFORCEMENTS_ATTACK_DELAY;
				this.State = Battle.ReinforcementsAttackMotion_e;
			}
		}
	}
}
