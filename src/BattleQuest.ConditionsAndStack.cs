/*
 * Resolves the battle's condition effects and the stack release attack. Skill checks pick the hero
 * or enemy TeamCondition, with panel skills always using the hero side. Damage the hero takes
 * passes through a fixed chain of reduction and survival checks. Counter, reflect and gravity bomb
 * strike back at enemies and are saved on the AttackData, which AddSkillEffect later turns into HP
 * counter, gauge and popup updates. Poison and regeneration tick in ReleaseCondition. A stack
 * release starts in DoHeroStockRelease, which sets the stack timers and state; each hit is then
 * rolled, computed and applied through DoStackReleaseHitDamage, DoStackDamageSingle and
 * ExecStackDamage.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using ObneRix;

public partial class BattleQuest : SceneBase
{
	#region condition
	
	#region 個別条件チェック
	
	/// <summary>
	/// 自チームに指定された状態変化・パネル特性を持っているかどうか
	/// </summary>
	/// <param name='info'>
	/// Info.
	/// </param>
	/// <param name='group'>
	/// Group.
	/// </param>
	private bool CheckConditionType(SkillData.Info info, MonsterModelData.PartyGroup group)
	{
		// スキルの対象
		TeamCondition current = group == MonsterModelData.PartyGroup.Hero_e ? heroCondition : enemyCondition;
		// Panel skills override the group argument, so any group passed for them is ignored.
		if(SkillData.CheckPazzleSkill(info))
		{
			// パネルを対象にしたスキルは常に味方対象
			current = heroCondition;
		}
		// The result depends only on the effect type, not on its rank or on which skill applied
		// it.
		return current.CheckConditionType(info.effectOwType);
	}

	/// <summary>
	/// 自チームに指定された状態変化・パネル特性・ランクを持っているかどうか
	/// </summary>
	/// <returns><c>true</c> if this instance check condition type rank the specified info group; otherwise, <c>false</c>.</returns>
	/// <param name="info">Info.</param>
	/// <param name="group">Group.</param>
	protected bool CheckConditionTypeRank(SkillData.Info info, MonsterModelData.PartyGroup group)
	{
		// スキルの対象
		TeamCondition current = group == MonsterModelData.PartyGroup.Hero_e ? heroCondition : enemyCondition;
		// Team selection matches CheckConditionType, so both checks always look at the same
		// TeamCondition for a given skill and group.
		if(SkillData.CheckPazzleSkill(info))
		{
			// パネルを対象にしたスキルは常に味方対象
			current = heroCondition;
		}
		
		// 同じスキルIDがあれば対象外
		if( current.isEffectOl(info.skillId, info.effectOl) ){
			// An effect that the same skill already applied blocks the skill here, even if the
			// type and rank check below would pass.
			return false;
		}
		
		// This is reached only when no matching effect from this skill is active.
		return current.CheckConditionTypeRank(info.effectOwType, info.effectOwRank);
	}
	
	#endregion
	
	#region ダメージ計算
	
	/// <summary>
	/// さわやか系スキルも含む被ダメージのチェック
	/// </summary>
	/// <returns>The condition defense.</returns>
	/// <param name='damage'>
	/// Damage.
	/// </param>
	protected ulong CheckDefenseDamageSkill(ulong damage, bool addDamageMessageEnable = false)
	{
		// 倒されてたら処理しない
		if( HeroHP <= 0)return damage;
		
		// The order matters. The two percentage reductions run first, so the lethal test in
		// CheckSurvive and CheckResurrection uses the reduced damage. If CheckSurvive cuts the
		// damage to HeroHP - 1, the HeroHP <= damage test in CheckResurrection fails and no random
		// roll is made.
		damage = CheckToughness(damage);
		damage = CheckShieldAura(damage);
		damage = CheckSurvive(damage, addDamageMessageEnable);
		damage = CheckResurrection(damage, addDamageMessageEnable);
		return damage;
	}
	
	/// <summary>
	/// タフネスの確認
	/// </summary>
	/// <returns>The toughness.</returns>
	/// <param name='damage'>
	/// Damage.
	/// </param>
	protected ulong CheckToughness(ulong damage)
	{
		// HPの半分以下になった時ダメージ軽減
		float toughnessRate = 0.0f;
		// Each toughness entry is applied to the running result, so the entries multiply. For
		// damage 1000 with entries of 20 and 10, the result is 1000*80/100 = 800, then 800*90/100
		// = 720.
		ulong result = damage;
		// The threshold is half the team max HP, rounded up. With a max of 1001 it is ceil(500.5)
		// = 501, so the check passes at 501 HP or less.
		if(System.Math.Ceiling(GetHeroTotalMaxHp() * 0.5) >= HeroHP)
		{
			// Only the leader's conditions are read here, not the team-wide heroCondition.
			var conditionInfo = heroLeader.GetConditionInfo(TeamCondition.TOUGHNESS);
			for(int i = 0; i < conditionInfo.Length; i++)
			{
				toughnessRate = conditionInfo[i].power;// 何％軽減
				result = (ulong)(result * ( 100 - toughnessRate ) / 100f);
				Debug.Log("タフネス発動 ダメージ:" + damage + " 軽減率" + toughnessRate + "％ 軽減後ダメージ:" + result);
			}		
		}
		// The result is raised to at least 1, including when the incoming damage was 0 or a 100%
		// reduction truncated it to 0.
		return (ulong)(result > 0 ? result : 1);
	}
	
	/// <summary>
	/// シールド・オーラの確認
	/// </summary>
	/// <returns>The shield aura.</returns>
	/// <param name='damage'>
	/// Damage.
	/// </param>
	protected ulong CheckShieldAura(ulong damage)
	{
		// HPが減っていない場合ダメージ軽減
		float auraRate = 0.0f;
		// The same multiplying pattern as CheckToughness is used, but the check passes only while
		// HP is at or above the team max HP.
		ulong result = damage;
		// This uses >= rather than ==, so any value at or above the max counts as untouched HP.
		if(HeroHP >= GetHeroTotalMaxHp())
		{
			var conditionInfo = heroLeader.GetConditionInfo(TeamCondition.SHIELD_AURA);
			for(int i = 0; i < conditionInfo.Length; i++)
			{
				auraRate = conditionInfo[i].power;// 何％軽減
				result = (ulong)(result * ( 100 - auraRate ) / 100f);
				Debug.Log("シールドオーラ発動 ダメージ:" + damage + " 軽減率" + auraRate + "％ 軽減後ダメージ:" + result);
			}		
		}
		// Like toughness, the result never falls below 1.
		return (ulong)(result > 0 ? result : 1);
	}
	
	/// <summary>
	/// サバイブの確認
	/// </summary>
	/// <returns>The survive.</returns>
	/// <param name='damage'>
	/// Damage.
	/// </param>
	/// <param name='addDamageMessageEnable'>
	/// Add damage message enable.
	/// </param>
	protected ulong CheckSurvive(ulong damage, bool addDamageMessageEnable)
	{
		// 主人公が倒される場合HPマックス値の一定%が残る
		ulong result = damage;
		// The check runs only when this hit would bring HeroHP to zero or below.
		if(HeroHP <= damage)
		{
			// Entries are tried in the order the leader returns them, and the first one that
			// qualifies wins.
			var conditionInfo = heroLeader.GetConditionInfo(TeamCondition.SURVIVE);
			for(int i = 0; i < conditionInfo.Length; i++)
			{
				// The current HP must be at least power percent of the team max HP. With a max of
				// 1000 and power 30, the hero needs 300 HP or more; the damage then becomes HeroHP
				// - 1, leaving exactly 1 HP.
				if(HeroHP >= GetHeroTotalMaxHp() * conditionInfo[i].power / 100)
				{
					// The caller subtracts this from HeroHP, so returning HeroHP - 1 leaves 1 HP.
					result = HeroHP - 1;
					if(addDamageMessageEnable)
					{
						// The skill's localized name and a success text are joined into the extra
						// damage message that the calling damage display reads.
						addDamageMessage = "("+ LocalizedData.GetText(400, conditionInfo[i].skillId.ToString(), false) + LocalizedData.GetText(1300, "popup_success", false) +")";
					}
					Debug.Log("サバイブ発動");
					// 最初に発動したスキルのみ有効
					break;
				}
			}			
		}
		// If no entry qualifies, the damage is returned unchanged.
		return result;
	}

	/// <summary>
	/// リザレクションの確認
	/// </summary>
	/// <returns>The resurrection.</returns>
	/// <param name='damage'>
	/// Damage.
	/// </param>
	/// <param name='addDamageMessageEnable'>
	/// Add damage message enable.
	/// </param>
	protected ulong CheckResurrection(ulong damage, bool addDamageMessageEnable)
	{
		// 主人公が倒される場合一定%の確率でチームが1にとどまる
		ulong result = damage;
		// Unlike survive, there is no HP threshold here: every leader entry gets its own chance
		// roll while the hit would be lethal.
		if(HeroHP <= damage)
		{
			var conditionInfo = heroLeader.GetConditionInfo(TeamCondition.RESURRECTION);
			for(int i = 0; i < conditionInfo.Length; i++)
			{
				// Power works as a percent chance. The roll is compared with <=, so power 100 or
				// more always triggers and power 0 or less never does.
				var patternNumber = RandomGenerator.Range(1, 100);
				if(patternNumber <= conditionInfo[i].power)
				{
					// This uses the same 1 HP outcome as survive.
					result = HeroHP - 1;
					if(addDamageMessageEnable)
					{
						addDamageMessage = "("+ LocalizedData.GetText(400, conditionInfo[i].skillId.ToString(), false) + LocalizedData.GetText(1300, "popup_success", false) +")";
					}
					Debug.Log("リザレクション発動 damage:" + damage + " heroHp:" + HeroHP + " result:" + result);
					// 最初に発動したスキルのみ有効
					break;
				}
			}			
		}
		// The first successful roll ends the loop, so more entries only add more chances to
		// succeed.
		return result;
	}
	
	/// <summary>
	/// リベンジの確認
	/// </summary>
	/// <param name="damage">Damage.</param>
	protected ulong CheckRevenge(ulong damage)
	{
		// HPが最大値の1/4以下の時ダメージ増加
		float revengeRate = 0.0f;
		// The result starts at 0, so above the threshold the damage passes through with no bonus.
		ulong result = 0;
		// The threshold is a quarter of the hero team max HP, rounded up. It is tested for every
		// caller, including stack damage in DoStackDamageSingle, whichever side attacks.
		if(System.Math.Ceiling(GetHeroTotalMaxHp() * 0.25) >= HeroHP)
		{
			var conditionInfo = heroLeader.GetConditionInfo(TeamCondition.REVENGE);
			for(int i = 0; i < conditionInfo.Length; i++)
			{
				// Unlike toughness, revenge powers are summed before use, so the entries add
				// together.
				revengeRate += conditionInfo[i].power;
			}
			// For damage 400 and powers 30 and 20, the rate is 50 and the bonus is 400*50/100 =
			// 200, so 600 is returned.
			result = (ulong)( (float)damage * revengeRate / 100f) ;
			if(revengeRate > 0){
				Debug.Log("リベンジ発動 ダメージ:" + damage + " 増加率:" + revengeRate + "％ 増加ダメージ:"+ result);
			}
		}
		// The bonus is added to the original damage, never used in place of it.
		return damage + result;
	}

	#endregion
	
	#region ダメージ計算

	// ダメージスキルの追加ダメージ計算
	protected void CheckDamageAddSkill( MonsterModelData.AttackData attackData )
	{
		// A wiped party gets no counter, reflect or gravity bomb. The AttackData overload records
		// its results on the AttackData for AddSkillEffect to display.
		if (CheckPartyAliveOriginal() == false)
		{
			return;
		}
		CheckCounter(attackData);
		CheckReflect(attackData);
		CheckGravityBomb(attackData);
	}

	// ダメージスキルの追加ダメージ計算
	protected void CheckDamageAddSkill( UInt64 skillDamage )
	{
		// The raw damage overload reads the attacker from skillModel. Its three checks apply
		// damage through DoDamageEnemyBoth instead of recording add-skill data.
		if (CheckPartyAliveOriginal() == false)
		{
			return;
		}
		// The call order is the order in which the three effects hit the enemies.
		CheckCounter(skillDamage);
		CheckReflect(skillDamage);
		CheckGravityBomb(skillDamage);
	}
	
	/// <summary>
	/// カウンターの追加ダメージ計算
	/// </summary>
	/// <param name="attackData">Attack data.</param>
	protected virtual void CheckCounter (MonsterModelData.AttackData attackData) {
		// Only a nonzero attack from the enemy group can be countered.
		if (attackData.Damage > 0) {
			if (attackData.MyGroup == MonsterModelData.PartyGroup.Enemy_e) {
				var conditionAll = heroCondition.GetConditionInfo (TeamCondition.COUNTER);
				var conditionLeader = heroLeader.GetConditionInfo (TeamCondition.COUNTER);
				// Team-wide entries come first, then the leader's. Each entry fires its own
				// counter.
				var condition = new TeamCondition.Condition [conditionAll.Length + conditionLeader.Length];
				Array.Copy (conditionAll, 0, condition, 0, conditionAll.Length);
				Array.Copy (conditionLeader, 0, condition, conditionAll.Length, conditionLeader.Length);
				uint counterPowerOld = 0;
				uint counterAttr = 0;
				ulong counterDamageOld = 0;
				ulong counterDamage = 0;

				// Every counter targets the attacking monster.
				MonsterModel attacker = (MonsterModel)attackData.MySelf;

				// 複数発動対応
				foreach (var info in condition) {
					// 威力
					counterPowerOld = (uint) info.power;
					// counterPower is only used for display and as the power value saved with the
					// add-skill data. The actual damage is counterDamageOld.
					var counterPower = AdjustEnemyDamageRate ((ulong)counterPowerOld);
					counterAttr = ObneRixAttr.ConvertAttrToOld ((uint) info.attr);
					// The damage is the entry's power times the attribute multiplier of the
					// counter attribute against the attacker's attribute, rounded up by
					// CustomCeil, and then adjusted by AdjustEnemyDamageRate.
					counterDamageOld = (ulong)ObneRix.Utility.CustomCeil((float)counterPowerOld * GetAttrMagni (counterAttr, attacker.Attr));
					counterDamageOld = AdjustEnemyDamageRate (counterDamageOld);
					// The damage is applied to the attacker right away. The record below only
					// drives the later popup and HP display.
					counterDamage = DoDamageEnemyOriginal (attacker, counterDamageOld);
					if (counterDamageOld > 0) {
						Debug.Log ("カウンター発動  威力:" + counterPower + " 計算結果:" + counterDamageOld + " 被ダメージ:" + counterDamage + " 属性:" +
						ObneRixAttr.GetString(counterAttr) + " 相手:" + ObneRixAttr.GetString(attacker.Attr));
						// The saved entry lets AddSkillEffect show the counter later as enemy
						// damage on the attacker.
						attackData.SetAddSkillData (counterDamageOld, counterPower, counterAttr, MonsterModelData.AddSkillData.AddSkillType.Damage_e, (MonsterModel)attackData.data [0].Target, MonsterModelData.PartyGroup.Hero_e, (MonsterModel)attackData.MySelf, MonsterModelData.PartyGroup.Enemy_e);
					}
				}
			}
		}
	}

	/// <summary>
	/// カウンターの追加ダメージ計算
	/// </summary>
	/// <param name="skillDamage">Skill damage.</param>
	protected virtual void CheckCounter (ulong skillDamage) {
		if (skillDamage > 0) {
			if (skillModel.Group == MonsterModelData.PartyGroup.Enemy_e) {
				var conditionAll = heroCondition.GetConditionInfo (TeamCondition.COUNTER);
				var conditionLeader = heroLeader.GetConditionInfo (TeamCondition.COUNTER);
				var condition = new TeamCondition.Condition [conditionAll.Length + conditionLeader.Length];
				Array.Copy (conditionAll, 0, condition, 0, conditionAll.Length);
				Array.Copy (conditionLeader, 0, condition, conditionAll.Length, conditionLeader.Length);
				uint counterPowerOld = 0;
				uint counterAttr = 0;
				ulong counterDamageOld = 0;
				ulong counterDamage = 0;

				// 複数発動対応
				foreach (var info in condition) {
					// 威力
					counterPowerOld = (uint)Mathf.Max (0, info.power);
					var counterPower = AdjustEnemyDamageRate ((ulong)counterPowerOld);
					counterAttr = ObneRixAttr.ConvertAttrToOld ((uint) info.attr);
					counterDamageOld = (ulong)ObneRix.Utility.CustomCeil((float)counterPowerOld * GetAttrMagni (counterAttr, skillModel.Attr));
					counterDamageOld = AdjustEnemyDamageRate (counterDamageOld);
					// The damage is dealt to skillModel, the monster using the skill. In this
					// overload only the log depends on the result.
					counterDamage = DoDamageEnemyBoth (skillModel, counterDamageOld, counterPower, true , 0, -1, -1);
					if (counterDamage > 0) {
						Debug.Log ("カウンター発動  威力:" + counterPowerOld + " 計算結果:" + counterDamageOld + " 被ダメージ:" + counterDamage + " 属性:" +
						ObneRixAttr.GetString(counterAttr) + " 相手:" + ObneRixAttr.GetString(skillModel.Attr));
					}
				}
			}
		}
	}
	
	/// <summary>
	/// リフレクトの追加ダメージ計算
	/// </summary>
	/// <param name="attackData">Attack data.</param>
	protected virtual void CheckReflect (MonsterModelData.AttackData attackData) {
		if (attackData.Damage > 0) {
			if (attackData.MyGroup == MonsterModelData.PartyGroup.Enemy_e) {
				var conditionAll = heroCondition.GetConditionInfo (TeamCondition.REFLECT);
				var conditionLeader = heroLeader.GetConditionInfo (TeamCondition.REFLECT);
				var condition = new TeamCondition.Condition [conditionAll.Length + conditionLeader.Length];
				Array.Copy (conditionAll, 0, condition, 0, conditionAll.Length);
				Array.Copy (conditionLeader, 0, condition, conditionAll.Length, conditionLeader.Length);
				
				foreach (var info in condition) {
					// The reflected amount is power percent of the incoming damage, using integer
					// division. For damage 5000 and power 20 this is 1000, before
					// AdjustEnemyDamageRate.
					var rateReflect = AdjustEnemyDamageRate (attackData.Damage * (ulong)info.power / 100);
					// Each entry reflects at least 1, even for tiny hits or a power of 0.
					if (rateReflect < 1)
						rateReflect = 1;
					
					// The amount is capped at MAX_DAMAGE after the floor of 1 is applied.
					rateReflect = (MAX_DAMAGE >= rateReflect) ? rateReflect : MAX_DAMAGE;
					var result = DoDamageEnemyOriginal ((MonsterModel)attackData.MySelf, rateReflect);
					if (result > 0) {
						Debug.Log ("リフレクト発動 元ダメージ(" + attackData.Damage + ")の" + (uint)info.power + "％を反射：" + result + "ダメージ 計算値:" + rateReflect);
						// The same value is passed as both damage and power. The attribute comes
						// from the entry's own attribute, converted with ConvertAttrToOld.
						attackData.SetAddSkillData (rateReflect, rateReflect, ObneRixAttr.ConvertAttrToOld((uint)info.attr), MonsterModelData.AddSkillData.AddSkillType.Damage_e, (MonsterModel)attackData.data [0].Target, MonsterModelData.PartyGroup.Hero_e, (MonsterModel)attackData.MySelf, MonsterModelData.PartyGroup.Enemy_e);
					}
				}
			}
		}
	}

	/// <summary>
	/// リフレクトの追加ダメージ計算
	/// </summary>
	/// <param name="skillDamage">Skill damage.</param>
	protected virtual void CheckReflect (ulong skillDamage) {
		if (skillDamage > 0) {
			if (skillModel.Group == MonsterModelData.PartyGroup.Enemy_e) {
				var conditionAll = heroCondition.GetConditionInfo (TeamCondition.REFLECT);
				var conditionLeader = heroLeader.GetConditionInfo (TeamCondition.REFLECT);
				var condition = new TeamCondition.Condition [conditionAll.Length + conditionLeader.Length];
				Array.Copy (conditionAll, 0, condition, 0, conditionAll.Length);
				Array.Copy (conditionLeader, 0, condition, conditionAll.Length, conditionLeader.Length);
				
				foreach (var info in condition) {
					// This works like the AttackData overload, but takes a percentage of
					// skillDamage and strikes skillModel.
					var rateReflect = AdjustEnemyDamageRate (skillDamage * (ulong)info.power / 100);
					if (rateReflect < 1)
						rateReflect = 1;
					
					rateReflect = (MAX_DAMAGE >= rateReflect) ? rateReflect : MAX_DAMAGE;
					var result = DoDamageEnemyBoth (skillModel, rateReflect, rateReflect, true , 0, -1, -1);
					if (result > 0) {
						Debug.Log ("リフレクト発動 元ダメージ(" + skillDamage + ")の" + (uint)info.power + "％を反射：" + result + "ダメージ 計算値:" + rateReflect);
					}
				}
			}
		}
	}

	/// <summary>
	/// ブラッドディナーの回復追加計算
	/// </summary>
	/// <param name="stackDamage">Stack damage.</param>
	protected void CheckBloodDinner( ulong stackDamage)
	{
		// Zero stack damage heals nothing. Only the leader's BLOOD_DINNER entries count.
		if (stackDamage > 0) {
			var condition = heroLeader.GetConditionInfo (TeamCondition.BLOOD_DINNER);
			ulong result = 0; 
			foreach (var info in condition) {
				// Each entry heals power percent of the stack damage, at least 1 and at most 1e12.
				// For 2000 damage and power 5, it heals 100.
				var conditionResult = Mathf.Max (1, (float)stackDamage * info.power / 100);
				conditionResult = (1e+12f > conditionResult) ? conditionResult : 1e+12f;
				// The heals from all entries are added up and applied once.
				result += (ulong)conditionResult;
				Debug.Log ("ブラッドディナー発動 元ダメージ(" + stackDamage + ")の" + info.power + "％を回復：" + conditionResult);
			}
			if (result > 0) {
				// DoSkillRecoveryHero receives one combined heal, not one heal per entry.
				DoSkillRecoveryHero (result);
			}
		}
	}

	/// <summary>
	/// グラビティーボムの追加ダメージ計算
	/// </summary>
	/// <param name="attackData">Attack data.</param>
	protected void CheckGravityBomb( MonsterModelData.AttackData attackData)
	{
		// The trigger needs an enemy attacker and damage of at least half the hero team max HP,
		// using integer division.
		if( attackData.MyGroup == MonsterModelData.PartyGroup.Enemy_e )
		{
			// MAXHPの1/2以上のダメージを喰らった場合
			var damage = HeroTotalDamage;
			var maxHpHarfPoint = GetHeroTotalMaxHp() / 2;
			if( damage >= maxHpHarfPoint)
			{
				// 威力
				ulong info = (ulong)Mathf.Max(0, heroCondition.GetTotalPower (TeamCondition.GRAVITY_BOMB));
				if(info <= 0)
				{
					return;
				}
				
				// The bomb goes through the all-attack skill adjustment first, then the enemy
				// damage rate.
				info = GetSkillAdjustAllAttack(info, true);
				// スキル演出中の補正も入れる
				info = AdjustEnemyDamageRate(info);
				
				Debug.Log ("グラビティーボム発動 元ダメージ(" + damage + ")MAXHP(" + maxHpHarfPoint + ")" + 
				           info + "ダメージ");
				// Every live enemy takes the full amount, not a share of it.
				for( int index = 0; index < enemyModel.Length; index++)
				{
					if (enemyModel[index] == null || !enemyModel[index].IsAliveOriginal()) {
						continue;
					}
					var result = DoDamageEnemyOriginal (enemyModel[index], info);
					if (result > 0) {
						attackData.SetAddSkillData (info, info, 7, MonsterModelData.AddSkillData.AddSkillType.Damage_e, (MonsterModel)attackData.data [0].Target, MonsterModelData.PartyGroup.Hero_e, enemyModel[index], MonsterModelData.PartyGroup.Enemy_e);
					}
				}
				// 一度発動したら効果を消す
				heroCondition.DeleteConditionWithNum (TeamCondition.GRAVITY_BOMB);
			}
		}
	}

	/// <summary>
	/// グラビティーボムの追加ダメージ計算
	/// </summary>
	/// <param name="skillDamage">Skill damage.</param>
	protected void CheckGravityBomb(ulong skillDamage)
	{
		if( skillModel.Group == MonsterModelData.PartyGroup.Enemy_e )
		{
			// MAXHPの1/2以上のダメージを喰らった場合
			var damage = skillDamage;
			var maxHpHarfPoint = GetHeroTotalMaxHp() / 2;
			if( damage >= maxHpHarfPoint)
			{
				// 威力
				ulong info = (ulong)Mathf.Max(0, heroCondition.GetTotalPower (TeamCondition.GRAVITY_BOMB));
				if(info <= 0)
				{
					return;
				}
				
				info = GetSkillAdjustAllAttack(info, true);
				// スキル演出中の補正も入れる
				info = AdjustEnemyDamageRate(info);
				
				Debug.Log ("グラビティーボム発動 元ダメージ(" + damage + ")MAXHP(" + maxHpHarfPoint + ")" + 
				           info + "ダメージ");
				for( int index = 0; index < enemyModel.Length; index++)
				{
					if (enemyModel[index] == null || !enemyModel[index].IsAliveOriginal()) {
						continue;
					}
					// Damage is applied directly, and there is no AttackData to record it on.
					DoDamageEnemyBoth (enemyModel[index], info, info, true, 0, -1, -1);
				}
				// 一度発動したら効果を消す
				heroCondition.DeleteConditionWithNum (TeamCondition.GRAVITY_BOMB);
			}
		}
	}

	#endregion
	
	// 状態変化効果表示
	protected void AddSkillEffect( MonsterModelData.AttackData attackData ,bool cancelFlag = true)
	{
		// A null AttackData or a null add-skill list does nothing.
		if( attackData == null )return;
		if( attackData.addSkillDataList == null )return;
		
		// Replays the entries saved by counter, reflect and gravity bomb, in the order they were
		// saved.
		foreach( MonsterModelData.AddSkillData addSkillData in attackData.addSkillDataList )
		{
			MonsterModel Target = (MonsterModel)addSkillData.Target;
			MonsterModelData.PartyGroup addSkillDataTargetGroup = addSkillData.TargetGroup;
			switch(addSkillDataTargetGroup)
			{
			case MonsterModelData.PartyGroup.Hero_e:	//味方の場合
				switch( addSkillData.Type )
				{
				case MonsterModelData.AddSkillData.AddSkillType.Damage_e:
					// Hero side damage lowers only the HP counter and gauge display. HeroHP is not
					// changed here.
					heroHpCounter.SubValue( addSkillData.Power );
					heroHpGuage.SubValue( addSkillData.Power );
					PopupHeroDamage( addSkillData.Power, addSkillData.Power, Target, string.Empty);
					// The 0 damage call plays the hit motion. It is skipped when the attack was
					// cancelled.
					Target.DoDamage( 0 ,!attackData.IsCancel );
					break;
				
				case MonsterModelData.AddSkillData.AddSkillType.Recovery_e:
					heroHpCounter.AddValue( addSkillData.Power );
					heroHpGuage.AddValue( addSkillData.Power );
					PopupHeroRecovery( addSkillData.Power );
					break;
				
				}
				break;
			
			case MonsterModelData.PartyGroup.Enemy_e:	//敵の場合
				switch( addSkillData.Type )
				{
				case MonsterModelData.AddSkillData.AddSkillType.Damage_e:
					var enemy = (MonsterModel)addSkillData.Target;
					// Enemy damage is applied through DoDamageEnemy. cancelFlag only controls the
					// popup and the treasure box reaction.
					DoDamageEnemy( enemy, addSkillData.Power ,!attackData.IsCancel , false);
					if( cancelFlag )
					{
						PopupEnemyDamage( addSkillData.Power, addSkillData.DstPower, enemy, true );
						PlayTreasureBoxDamage();
					}
					break;
					
				case MonsterModelData.AddSkillData.AddSkillType.Recovery_e:
					// Enemy recovery entries are ignored.
					break;
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// 状態変化パネルの残り表示
	/// </summary>
	protected void ReleaseCondition( int turn, bool turnType = true)
	{
		// Zero turns means no ticks and no icon update.
		if( turn == 0 ) return;
		bool flag = false;
		// Each turn is processed separately, so two turns tick poison and regeneration twice.
		for (int cnt=0; cnt<turn; cnt++)
		{
			// 敵のターン時のみ処理
			if( !turnType )
			{
				// Poison ticks before regeneration.
				ConditionPoison(true);
				ConditionRegeneration();
			}
			// 範囲攻撃パネルの更新
			if( UpdateCondition(turnType) )
			{
				// flag becomes true if any turn's update returned true, and stays true.
				flag = true;
			}
		}
		// The icons are refreshed once, with the total turn count.
		UpdateCondiIcon(turn, turnType, flag);
	}
	
	private void ConditionPoison(bool flag)
	{
		// The hero side takes poison before the enemy side.
		ConditionPoisonHero(flag);
		ConditionPoisonEnemy(flag);
	}
	
	protected virtual void ConditionPoisonHero(bool flag)
	{
		// **** 毒 **** //
		TeamCondition.Condition[] poisonCondition = null;
		poisonCondition = heroCondition.GetConditionInfo( TeamCondition.POISON );
		if( poisonCondition != null )
		{
			foreach ( TeamCondition.Condition item in poisonCondition )
			{
				// Entries marked skipUpdate do not tick this time.
				if( item.skipUpdate )
				{
					continue;
				}
				ulong damage = AdjustHeroDamageRate((ulong)item.power);
				// Damage is clamped to the current HP so the uint subtraction stops at 0. The
				// popup shows the unclamped value, while KPI and the gauges use the clamped one.
				var result = (damage > HeroHP ? HeroHP : damage);
				HeroHP -= (uint)result;
				heroHpCounter.SubValue( result );
				heroHpGuage.SubValue( result );
				PopupHeroDamage( damage, damage, string.Empty);
				// The clamped amount is added to the damage-taken KPI total.
				Singleton<KPIManager>.GetInstance().SumValue("totalDamageFromEnemy", (float)result);
			}
		}
	}
	
	protected virtual void ConditionPoisonEnemy(bool flag)
	{
		TeamCondition.Condition[] poison_condition = null;
		poison_condition = enemyCondition.GetConditionInfo( TeamCondition.POISON );
		if(poison_condition != null)
		{
			foreach( TeamCondition.Condition item in poison_condition )
			{
				if( item.skipUpdate )
				{
					continue;
				}
				ulong damage = AdjustEnemyDamageRate((ulong)item.power);
				// Every live enemy takes the full poison damage from each entry.
				for(int i = 0; i < enemyModel.Length; i ++ ){
					if( !enemyModel[i].IsAliveOriginal() )continue;
					DoDamageEnemyBoth(enemyModel[i], damage, damage, flag);
				}
			}
		}
	}
	
	private void ConditionRegeneration()
	{
		// The hero side regenerates before the enemy side.
		ConditionRegenerationHero();
		ConditionRegenerationEnemy();
	}
	
	private void ConditionRegenerationEnemy()
	{
		TeamCondition.Condition[] heal_condition = null;
		heal_condition = enemyCondition.GetConditionInfo( TeamCondition.REGENERATION );
		if( heal_condition != null )
		{
			// The team-wide entries are processed first, then the leader's. The return value is
			// not used here.
			ProcessRegenerationEnemy(heal_condition);
		}
		heal_condition = enemyLeader.GetConditionInfo( TeamCondition.REGENERATION );
		if( heal_condition != null )
		{
			ProcessRegenerationEnemy(heal_condition);
		}
	}

	protected virtual ulong ProcessRegenerationEnemy(TeamCondition.Condition[] condition)
	{
		ulong value = 0;

		ulong maxValue;
		if(condition != null)
		{
			foreach ( TeamCondition.Condition item in condition )
			{
				if( item.skipUpdate )
				{
					continue;
				}
				for(int i = 0; i < enemyModel.Length; i ++ ){
					if( !enemyModel[i].IsAliveOriginal() )continue;
					var info = SkillData.GetSkill(item.skillId);
					maxValue = 0;
					// A value of 6 heals the flat power amount. A value of 15 heals power percent
					// of this enemy's MaxHP, rounded up. Any other value heals 0.
					if(info.effectParam1_2 == 6)
					{
						maxValue = (ulong)(item.power);
					}
					else if (info.effectParam1_2 == 15)
					{
						//回復は最大Hpのoo％
						maxValue = (ulong)Mathf.Ceil( enemyModel[i].MaxHP * item.power / 100);
					}
					// The heal is not clamped here, but the full amount is still added to the
					// returned total.
					DoRecoveryEnemyBoth(enemyModel[i], maxValue);
					value += maxValue;
				}
			}
		}
		return value;
	}
	
	/// <summary>
	/// 自チームのリジェネを処理する
	/// </summary>
	protected virtual void ConditionRegenerationHero()
	{
		ulong value = 0;
		// A defeated party does not regenerate.
		if( CheckPartyAliveOriginal() )
		{
			// **** リジェネ **** //
			TeamCondition.Condition[] heal_condition = null;
			heal_condition = heroCondition.GetConditionInfo( TeamCondition.REGENERATION );
			if(heal_condition != null)
			{
				// HeroHP is raised inside ProcessRegenerationHero. Only the HP counter and gauge
				// are updated here, once, with the combined total.
				value += ProcessRegenerationHero(heal_condition);
			}
			heal_condition = heroLeader.GetConditionInfo( TeamCondition.REGENERATION );
			if(heal_condition != null)
			{
				value += ProcessRegenerationHero(heal_condition);
			}
		}
		if(value > 0)
		{
			heroHpCounter.AddValue( value );
			heroHpGuage.AddValue( value );
		}
	}

	/// <summary>
	/// リジェネレーション効果を実行し、合計回復量を返す
	/// </summary>
	/// <returns>リジェネーションによる回復量</returns>
	protected ulong ProcessRegenerationHero(TeamCondition.Condition[] condition)
	{
		ulong value = 0;
		ulong subValue = 0;
		ulong maxValue = 0;
		if(condition != null)
		{
			foreach ( TeamCondition.Condition item in condition )
			{
				if( item.skipUpdate )
				{
					continue;
				}
				var info = SkillData.GetSkill(item.skillId);
				maxValue = 0;
				// A value of 6 heals the flat power amount, and 15 heals power percent of the team
				// max HP. Any other value heals 0.
				if(info.effectParam1_2 == 6)
				{
					maxValue = (ulong)item.power;
				}
				else if(info.effectParam1_2 == 15)
				{
					//回復は最大Hpのoo％
					maxValue = (ulong)Mathf.CeilToInt( GetHeroTotalMaxHp() * item.power / 100 );
				}
				// The heal is clamped to the missing HP. With a max of 1000, HP 950 and a heal of
				// 100, only 50 is added.
				subValue = ( HeroHP + maxValue) >= GetHeroTotalMaxHp() ? GetHeroTotalMaxHp() - HeroHP : maxValue;
				HeroHP += (uint)subValue;
				// The popup shows the unclamped heal, but the return value adds up only what was
				// really restored.
				PopupHeroRecovery(maxValue);
				value += subValue;
			}
		}
		return value;
	}
	#endregion
	
	#region stack

    public virtual int GetHeroStackSkillBonus()
    {
        int result = 0;

        // Each rate is truncated to an int before it is added, so fractional parts are lost.
        result += (int)mTetriBonusCombo.TotalRate;
        result += (int)mMiracleCombo.TotalRate;
        result += (int)mAggressiveCombo.TotalRate;
        result += (int)heroLeader.GetTotalPower(TeamCondition.DANGER_CLOSE);
        
        return result;
    }
	
	// ストック解放
	protected void DoHeroStockRelease( ObnerixMain.SendParam param )
	{
		
		// Each entry is checked against BATTLE_ATTACK and BATTLE_STACK to choose the leader's
		// action. The index is the line count minus one.
		int[] stackRelTable = new int[]{ 
			4,4,4,4,5,5,5,5,5,5,5,5,5,5
		};

		// The line count is capped at STACKLINE_TABLE_MAX before it is used as an index.
		int stackLine = Mathf.Min( param.count, STACKLINE_TABLE_MAX );

		if (CheckPartyAliveOriginal() == false)
		{
			return;
		}
		
		for (int index = 0; index < heroModel.Length; index++)
		{
			// Only the first leader found starts the release. The break below stops the search.
			if (heroModel[index].PostTag == MonsterModel.PartyPost.Leader_e)
			{
				if (stackRelTable[stackLine - 1] == MonsterModelData.BATTLE_ATTACK)
				{
					heroModel[index].DoBattleAttack();
				}
				else if (stackRelTable[stackLine - 1] == MonsterModelData.BATTLE_STACK)
				{
					heroModel[index].DoStackAttack();
				}
				
				MonsterModelData.EffectData[] effectData = new MonsterModelData.EffectData[1];
				effectData[0] = CreateEffectData(5, "eff_b92_001_01", EffectPlayer.TargetType.My_e, EffectPlayer.State.None_e, heroModel[index], null, BEGINNER_AUTO_SKILL_EFFECT_SHOW_TIME);
				// The attack data wraps one effect on the leader, with the stack attack type.
				MonsterModelData.AttackData attackData = CreateAttackData(effectData, MonsterModelData.BATTLE_STACK, heroModel[index], 0, 0);

				SetAttackData(attackData);
				
				// These fields reset the stack timer and save the line count and the auto-release
				// flag. The BattleStack_e state reads them afterwards.
				countTime = 0.0f;
				
				stackTime = 0.4f;
				stackCount = stackLine;
				// The auto-release flag saved here is later passed into GetCalcStackDamage.
				autoStackRelease = param.userData;

				PlaySE(SoundManager.SEID.sword_L_e, 0.0f, 0, heroModel[index].SeIndex);

				State = Battle.BattleStack_e;
				break;
			}
		}
	}


	/// <summary>
	/// スタック解放単体ダメージ
	/// </summary>
	/// <param name="index">何個目の解放か</param>
	/// <param name="line">何ラインスタック解放か</param>
	/// <param name="attacker">攻撃する</param>
	/// <param name="enemy">攻撃される側</param>
	/// <param name="isLineMagni">ラインに応じた威力かどうか</param>
	protected virtual void DoStackDamageSingle( int index, int line, MonsterModel attacker, MonsterModel enemy, bool isLineMagni = true )
	{
		// The AOE multiplier is 0 for a plain single-target hit.
		DoStackDamageSingle( index, line, attacker, enemy, 0f, isLineMagni );
	}

	/// <summary>
	/// スタック解放単体ダメージ
	/// </summary>
	/// <param name="index">何個目の解放か</param>
	/// <param name="line">何ラインスタック解放か</param>
	/// <param name="attacker">攻撃する</param>
	/// <param name="enemy">攻撃される側</param>
	/// <param name="magniAOE">範囲攻撃の倍率</param>
	/// <param name="isLineMagni">ラインに応じた威力かどうか</param>
	protected virtual void DoStackDamageSingle( int index, int line, MonsterModel attacker, MonsterModel enemy, float magniAOE, bool isLineMagni = true )
	{
		ulong result = 0;
		
		ulong damage = 0;

		// 使用する情報を保持
		uint attackerAttack = GetHeroAttackerAttack(attacker.Attack);

		var group = attacker.Group;
		var attackerAttr = attacker.Attr;
		var totalMagni = GetStackReleaseMagni();
        if (_config.isShowConsole)
        {
            Debug.Log("StackRelease Magni: TotalMagni: " + totalMagni + " TotalMagniRate: " + totalMagni / 100
            + "StackReleaseMagni: " + this.mStackReleaseMagni
            + " Miracle:" + this.mMiracleCombo.TotalRate
            + " Aggressive:" + this.mAggressiveCombo.TotalRate
            + " TetriBonus:" + this.mTetriBonusCombo.TotalRate
            + " Quick:" + this.stackAttackRate
            + " Tech:" + this.stackBonusValue);
        }
		TeamCondition teamCondition, teamLeaderCondition, enemyTeamCondition, enemyLeaderCondition;
		// ダメージ計算
		if(group == MonsterModelData.PartyGroup.Hero_e)
		{
			// A hero attacker needs a live target. An enemy attacker needs a live hero party.
			if (enemy.IsAliveOriginal() == false)
			{
				return;
			}
			// The attacker's side and the defender's side each provide a team and a leader
			// condition set for the damage formula.
			teamCondition = heroCondition;
			teamLeaderCondition = heroLeader;
			enemyTeamCondition = enemyCondition;
			enemyLeaderCondition = enemyLeader;
		}
		else
		{
			if (CheckPartyAliveOriginal() == false)
			{
				return;
			}
			teamCondition = enemyCondition;
			teamLeaderCondition = enemyLeader;
			enemyTeamCondition = heroCondition;
			enemyLeaderCondition = heroLeader;
		}
		ulong retAddDmg = 0;
		int dispPowerDetail = 0;
        // The damage formula is called twice with the same inputs except the bool after the group
        // argument. The first result becomes the pre-damage passed on to ExecStackDamage, and the
        // second becomes the damage actually applied.
        damage = GetCalcStackDamage(index, line, attackerAttack, enemy.Defense, totalMagni, magniAOE, attackerAttr, enemy.Attr,
            teamCondition, teamLeaderCondition,
            enemyTeamCondition, enemyLeaderCondition, this.autoStackRelease, out retAddDmg, out dispPowerDetail, MonsterModelData.PartyGroup.Hero_e, false, isLineMagni);

		// Both values go through the same steps: revenge, the GutsMagni multiplier, a floor at
		// dispPowerDetail, and the MAX_DAMAGE cap.
		damage = CheckRevenge (damage);	// リベンジ

		damage = (ulong)Mathf.Ceil (damage * (ulong)GutsMagni);
		if (damage < (ulong)dispPowerDetail) {
			damage = (ulong)dispPowerDetail;
		}

		damage = (MAX_DAMAGE >= damage) ? damage : MAX_DAMAGE;

        // The second call overwrites retAddDmg and dispPowerDetail, so the later steps and
        // ExecStackDamage use the values from this call.
        result = GetCalcStackDamage(index, line, attackerAttack, enemy.Defense, totalMagni, magniAOE, attackerAttr, enemy.Attr, 
            teamCondition, teamLeaderCondition, 
            enemyTeamCondition, enemyLeaderCondition, autoStackRelease, out retAddDmg, out dispPowerDetail, MonsterModelData.PartyGroup.Hero_e, true, isLineMagni);

		result = CheckRevenge (result);	// リベンジ
		result = (ulong)Mathf.Ceil (result * (ulong)GutsMagni);
		if (result < (ulong)dispPowerDetail) {
			result = (ulong)dispPowerDetail;
		}
		result = (MAX_DAMAGE >= result) ? result : MAX_DAMAGE;

		// Applied damage, pre-damage and the extra damage are handed over for display and HP
		// changes.
		ExecStackDamage (attacker, enemy, result, damage, retAddDmg);
	}

	protected virtual void ExecStackDamage(MonsterModel attacker, MonsterModel enemy, ulong damage, ulong preDamage, ulong retAddDmg)
	{
		var result = (damage);
		if (_config.isShowConsole)
		{
			Debug.Log("スタック解放攻撃 被ダメ:" + damage);
		}

		string retAddDmgString = string.Empty;
		if (retAddDmg > 0)
		{
			// The extra damage is shown on a new line as a +N suffix.
			retAddDmgString = "\n+" + retAddDmg.ToString();
		}

		if (attacker.Group == MonsterModelData.PartyGroup.Hero_e)	//味方の場合
		{
			//スタック解放攻撃による与ダメージ積算
			Singleton<KPIManager>.GetInstance().SumValue("totalStackDamage", (float)result);

            // An enemy target gets two calls. The first uses the base values, and the second adds
            // retAddDmg to both the damage and the pre-damage, with the flags reversed.
            DoDamageEnemySubHitPoint(enemy, damage, preDamage, true, 0, -1, 0, retAddDmgString, true);
            DoDamageEnemySubHitPoint(enemy, damage + retAddDmg, preDamage + retAddDmg, false, 0, -1, 0, retAddDmgString, false);
		}
		else	//敵の場合
		{
			//被ダメ集計
			Singleton<KPIManager>.GetInstance().SumValue("totalDamageFromEnemy", (float)result);
			// Hero HP is clamped at 0 instead of wrapping below zero.
			HeroHP = (damage >= HeroHP) ? 0 : (uint)(HeroHP - damage);
		}
		enemy.DoDamageMotion();
		Debug.Log("=================================>>>>>>>>>>>> damage:" + damage);
		// Blood Dinner heals from the stack damage dealt by the hero side.
		if (result > 0 && attacker.Group == MonsterModelData.PartyGroup.Hero_e)
		{
			CheckBloodDinner(result);
		}
	}
	
	/// <summary>
	/// スタック解放倍率計算
	/// </summary>
	public float GetStackReleaseMagni ()
	{
		return GetStackReleaseMagni (stackAttackRate, stackBonusValue);
	}

	/// <summary>
	/// スタック解放倍率計算（引数使う版
	/// </summary>
	public float GetStackReleaseMagni (float stackAttackRate, float stackBonusValue)
	{
		float result = 0;
        result = this.mStackReleaseMagni + this.mMiracleCombo.TotalRate + this.mAggressiveCombo.TotalRate + this.mTetriBonusCombo.TotalRate;
        // For example, a base of 100 and combos of 20, 10 and 0 give 130, then 1.3. Adding a stack
        // rate of 0.2 and a bonus of 0.1 gives 1.6.
        result /= 100;// 倍率に掛け算するから100で割る。
		result = result + stackAttackRate  + stackBonusValue;
		return result;
	}
	
	/// <summary>
	/// スタック解放ヒットエフェクト表示
	/// </summary>
	private void DoStackReleaseHitEffect()
	{
		// The effect set is chosen from hitEffectName by the current stackAttr. Each effect plays
		// on every live enemy.
		string[] hitEffect = BattleQuest.hitEffectName[stackAttr];

		for ( int i = 0; i < hitEffect.Length; i++) //エフェクトを一つずつ再生する
		{
			for( int j = 0; j < enemyModel.Length; j ++ )
			{
				if( !enemyModel[j].IsAliveOriginal() ) continue;
				
				PlayEffect( enemyModel[j], hitEffect[i] );
				PlayEffectSE( hitEffect[i], 0.0f, 1, enemyModel[j].SeIndex );
				enemyModel[j].DoDamageMotion();
			}
		}
	}

	/// <summary>
	/// スタック解放ヒットダメージ（ライン考慮
	/// </summary>
	protected virtual void DoStackReleaseHitDamage( int index, int line, MonsterModel model, bool isLineMangi = true)
	{
		// Attributes are stored one higher than their row in hitEffectName. Out of range values,
		// such as 0 becoming -1, fall back to No_field.
		int modelAttr = (int)(model.Attr - 1);
		if( modelAttr < 0 || modelAttr >= (int)ObneRixAttr.PanelTypeIndex.Max ){
			modelAttr = (int)ObneRixAttr.PanelTypeIndex.No_field;
		}
		
		// Records which release step is running, before any early return.
		currentStackAttackerIndex = index;
		
		string[] hitEffect = BattleQuest.hitEffectName[ modelAttr ];

		if( !isLineMangi )
		{
			// ライン解放でない場合はオレンジ色の演出
			hitEffect = BattleQuest.hitEffectName[hitEffectName.GetLength(0) - 1];
		}

		// A result of -1 means no target was drawn. The release count still goes up, so the
		// sequence moves on to the next step.
		int enemyIndex = LotteryEnemyForStack( line, model, isLineMangi);

		if ( -1 == enemyIndex )
		{
			mStackReleaseCount++;
			return;
		}

		var attackInfoList = new List<AttackEnemy>();

		// The main target gets AOE multiplier 0, and extra targets from getAOEAddMonsterList
		// follow with their own multipliers.
		attackInfoList.Add( new AttackEnemy( enemyModel[ enemyIndex ], 0 ) );

		var AOEInfoList = getAOEAddMonsterList( enemyIndex, model);

		if ( AOEInfoList.Count != 0 )
		{
			attackInfoList.AddRange( AOEInfoList );
		}

		
		foreach ( var attackInfo in attackInfoList )
		{
			var attackModel = attackInfo.model;
			var attackMagni = attackInfo.magni;

			for(int i = 0; i < hitEffect.Length; i ++ ) //エフェクトを一つずつ再生する
			{
				// Line releases always play their effects. Otherwise effects play only on targets
				// that are idle.
				if( isLineMangi || ( !isLineMangi && attackModel.IsIdle() ) )
				{
					PlayEffect( attackModel, hitEffect[i] );
					PlayEffectSE(hitEffect[i], 0.0f, 1, attackModel.SeIndex);
				}
			}
			
			//ダメージ
			DoStackDamageSingle( index, line, model, attackModel, attackMagni, isLineMangi);
		}
		// The count goes up once per release step, not once per target.
		mStackReleaseCount++;
	}
	#endregion
}
