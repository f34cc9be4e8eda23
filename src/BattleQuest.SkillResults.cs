/*
 * Resolves a skill once it has played. SkillEnd first runs DoSkillResult, which expands the used
 * skill into a chain of nested and group-picked skills with getNestSkillList. DoSkillResult then
 * re-targets and re-checks each link in that chain, shows a popup for it, and sends it through
 * DoSkillResultOne to a status change, a puzzle message, or a damage, recovery, delay or sacrifice
 * handler. Damage handlers choose a side through getSkillTargetDamage, build a DebugDamageData
 * record, and subtract the result from the shared hero HP pool or from each enemy target, updating
 * counters, gauges and popups. These methods share state through skillModel, skillTarget,
 * skillTargetGroup, skillGroup and heroDame, so results are applied before SkillEnd resets the
 * models and returns the battle to Idle_e.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 戦闘シーン.
/// </summary>
public partial class BattleQuest : SceneBase
{
	/// <summary>
	/// スキル終了時の処理
	/// </summary>
	protected virtual void SkillEnd()
	{
		// Resets the caster's skill timing before any result is applied, so the result pass starts
		// from the cleared state.
		ClearSkillTime(skillModel, true);
		
		// Counts only the enemies brought back to idle, so each gets WaitTime 0.2 times its order:
		// the first active enemy waits 0, the second 0.2, the third 0.4.
		int attack_idx = 0;
		
		// All effects are applied here, before the loops below, so those loops act on the friend
		// and stop states the skill left behind.
		DoSkillResult();
		
		sendBattleScene(BattleSendType.SkillEnd_e);
		
		for (int i = 0; i < this.heroModel.Length; i++)
		{
			if (null == this.heroModel[i])
			{
				continue;
			}
			// Friend or stopped models are hidden; every other hero is shown again and eased back
			// into its idle animation.
			if (this.heroModel[i].IsFriend() || this.heroModel[i].IsStop())
			{
				this.heroModel[i].SetActiveObject(false);
			}
			else
			{
				this.heroModel[i].SetActiveObject(true);
				this.heroModel[i].SetStateIdle(false);
				this.heroModel[i].CrossFadeIdle();
			}
		}
		for (int i = 0; i < this.enemyModel.Length; i++)
		{
			if (null == this.enemyModel[i])
			{
				continue;
			}
			if (this.enemyModel[i].IsFriend() || this.enemyModel[i].IsStop())
			{
				this.enemyModel[i].SetActiveObject(false);
			}
			else
			{
				this.enemyModel[i].SetActiveObject(true);
				// attack_idx grows only for enemies shown here, so hidden or null enemies leave no
				// gap in the stagger.
				this.enemyModel[i].WaitTime = 0.2f * attack_idx;
				attack_idx++;
				this.enemyModel[i].SetStateIdle(false);
				this.enemyModel[i].CrossFadeIdle();
			}
		}
		FadeInEnemyBalloon();
		
		this.skillModel.ClearAIUniqID();
		
		sendBattleScene(BattleSendType.AttackEnd_e);
		
		// Returning to Idle_e is the last step, after both SkillEnd_e and AttackEnd_e have been
		// sent to the scene.
		this.State = Battle.Idle_e;
	}

	/// <summary>
	/// スキル発動を確認する
	/// </summary>
	/// <returns></returns>
	protected bool DoSkillResultOne(SkillData.Info info, bool checkCondition)
	{
		// Dispatches on effectType1. Only the ChangeStatus-based cases and the puzzle cases can
		// return true. Every direct handler case breaks out and returns false, as do codes 57, 58
		// and 64, which do nothing, and any unknown code, which is also logged as an error.
		switch (info.effectType1)
		{
		case 1:
		case 2:
		case 15:
		case 20:
		case 21:
		case 32:
		case 38:
		case 39:
		case 78:
		case 89:
		case 91:
		case 92:
			// checkCondition is passed unchanged; DoSkillResult sets it for the first link, for
			// later links while no status change has yet succeeded, and for any link whose
			// effectOwType differs from the root skill's.
			return this.ChangeStatus(info, this.skillTargetGroup, this.skillModel, checkCondition);

		case 44:
		{
			bool ret = this.ChangeStatus(info, this.skillTargetGroup, this.skillModel, checkCondition);
			// The falling speed is refreshed after the status change whatever ChangeStatus
			// returned, and the change's own result is what gets returned.
			updateObnerixMinoFallingSpeed();
			return ret;
		}

		case 3:
		case 4:
		case 5:
		case 6:
		case 7:
		case 8:
		case 9:
		case 10:
		case 11:
		case 22:
		case 23:
		case 24:
		case 25:
		case 46:
		case 47:
		case 48:
		case 54:
		case 59:
		case 60:
		case 61:
		case 62:
		case 67:
		case 68:
		case 69:
		case 70:
		case 71:
		case 72:
		case 73:
		case 74:
		case 79:
		case 80:
		case 81:
		case 82:
		case 83:
			// When effectParam1_3 is positive, the skill must also change hero status; if that
			// change fails, no puzzle message is sent and false is returned. With effectParam1_3
			// of 0 or less, the puzzle message is always sent.
			if (0 < info.effectParam1_3 &&
				!this.ChangeStatus(info, MonsterModelData.PartyGroup.Hero_e, this.skillModel, checkCondition))
			{
				return false;
			}
			// The caster's attribute, cast to int, travels with the skill id in the puzzle
			// message.
			this.SendPazzleSkill((int)this.skillModel.Attr, info);
			return true;

		case 13:
			this.DoSkillDamage(info);
			break;
		case 45:
			this.DoSkillRage(info);
			break;

		case 17:
			this.DoAttackDelay(info);
			break;

		case 19:
			this.DoSkillConstantDamage(info);
			break;
			
		case 14:
			this.DoSkillRecovery(info);
			break;
		case 41:
			this.DoSkillConstantDamage(info);
			break;

		case 18:
			this.DoSkillDelay(info);
			break;

		case 66:// スキル生贄
			{
				// The sacrifice cost is paid only when the status change succeeded, and that same
				// result is returned.
				bool ret = this.ChangeStatus(info, this.skillTargetGroup, this.skillModel, checkCondition);
				if (ret)
				{
					this.DoSkillSacrifice(info);
				}
				return ret;
			}

		case 76:
			this.DoSkillDamageArmorPierceAttack(info);
			break;

		case 84:
			this.DoSkillUpBattleTime(info);
			break;
		case 85:
			this.DoSkillSetMaxBattleTime(info);
			break;
		case 86:
			this.DoSkillDownBattleTime(info);
			break;
		case 87:
			this.DoSkillRateDamage(info);
			break;
		case 90:
			this.DoSkillDamage(info);
			break;
		case 93:
			this.DoSkillConstantDamage(info);
			break;

		case 57:
		case 58:
		case 64:
			break;
		default:
			Debug.LogError("DoSkillResult Error!!" + info.effectType1);
			break;
		}
		return false;
	}

	/// <summary>
	/// パズルスキルを発動させる.
	/// </summary>
	/// <param name="attr">Attr.</param>
	/// <param name="info">Info.</param>
	protected virtual void SendPazzleSkill(int attr, SkillData.Info info)
	{
		// Forwards the attribute and skill id to the scene. Effect 54 also refreshes the mino
		// falling speed, which DoSkillResultOne otherwise does only for effect 44.
		sendBattleScene(BattleSendType.SkillPuzzle_e, attr, info.skillId);

		if (info.effectType1 == 54) {
			updateObnerixMinoFallingSpeed();
		}
	}

	/// <summary>
	/// ネストしてるスキルのリストを取得する.
	/// </summary>
	/// <returns>The nest skill list.</returns>
	/// <param name="info">Info.</param>
	public List<SkillData.Info> getNestSkillList(SkillData.Info info)
	{
		// Walks the nest chain from info. A link with skillGroupId is replaced by one weighted
		// pick from its group; a link with no group but a positive skillGroupRate is kept or
		// dropped by chance. The picked skill is appended and its nestSkillId is followed.
		// Example: A (nest B) then B (group 5 picks C, nest 0) gives [A, C], and B itself is not
		// in the list.
		Dictionary<int, int> useSkillDic = new Dictionary<int, int>();
		Dictionary<int, int> useGroupDic = new Dictionary<int, int>();
		List<SkillData.Info> ret = new List<SkillData.Info>();
		while (info != null)
		{
			// Every visited id is recorded, including ids later replaced by a group pick, so a
			// nest link back to any of them ends the walk.
			useSkillDic.Add(info.skillId, 0);
			if (info.skillGroupId != 0)
			{
				if (useGroupDic.ContainsKey(info.skillGroupId))
				{
					// Reaching the same group a second time ends the walk, so groups cannot cycle
					// into each other.
					break;
				}
				useGroupDic.Add(info.skillGroupId, 0);
				info = getNestSkillList_SelectGroupFromId(info.skillGroupId);
			}
			else if (0f < info.skillGroupRate)
			{
				// With no group, the skill keeps itself roughly skillGroupRate times out of 100
				// (e.g. 30 keeps it about 30% of the time); otherwise info becomes null and the
				// walk stops.
				info = getNestSkillList_SelectGroup(new SkillData.Info[]{ info }, info.skillGroupRate);
			}
			if (info == null)
			{
				break;
			}
			ret.Add(info);
			if (info.nestSkillId == 0)
			{
				break;
			}
			if (useSkillDic.ContainsKey(info.nestSkillId))
			{
				break;
			}
			info = SkillData.GetSkill(info.nestSkillId);
		}
		return ret;
	}
	
	/// <summary>
	/// グループIDからスキルを選択する.
	/// </summary>
	/// <returns>The nest skill list_ select group from identifier.</returns>
	/// <param name="groupId">Group identifier.</param>
	private SkillData.Info getNestSkillList_SelectGroupFromId(int groupId)
	{
		float totalRate;
		// GetSkillGroup returns the members and reports their rate sum through totalRate.
		SkillData.Info[] infoList = SkillData.GetSkillGroup(groupId, out totalRate);
		return getNestSkillList_SelectGroup(infoList, totalRate);
	}

	/// <summary>
	/// スキルグループから一つを選択する.
	/// </summary>
	/// <returns>The nest skill list_ select group.</returns>
	/// <param name="groupInfoList">Group info list.</param>
	/// <param name="totalRate">Total rate.</param>
	protected virtual SkillData.Info getNestSkillList_SelectGroup(SkillData.Info[] groupInfoList, float totalRate)
	{
		// Weighted pick: a roll in the 0 to totalRate range is reduced by each member's
		// skillGroupRate until it goes negative. A total below 100 is raised to 100, so the
		// leftover share picks nothing. For example, rates 20 and 30 give the first member 20%,
		// the second 30%, and null 50%. A total of 0 or less always gives null.
		if (totalRate <= 0f)
		{
			return null;
		}
		if (totalRate < 100f)
		{
			totalRate = 100;
		}
		float choice = RandomGenerator.RangeEx(0f, totalRate);
		foreach (SkillData.Info info in groupInfoList)
		{
			choice -= info.skillGroupRate;
			if (choice >= 0f)
			{
				continue;
			}
			return info;
		}
		
		return null;
	}

	/// <summary>
	/// スキルを解析し発動させる.
	/// </summary>
	protected void DoSkillResult()
	{
		// Looks up the skill the caster is using; if it is not found, the error is logged and
		// nothing at all is applied.
		int needSkillId = this.getSkillModelSkillId();
		SkillData.Info needInfo = SkillData.GetSkill(needSkillId);
		if (needInfo == null)
		{
			Debug.LogError("Not found skill " + needSkillId);
			return;
		}
		
		// Damage records on every hero and enemy model are reset so this skill's records start
		// empty.
		this.ClearDamageData();
		
		{
			this.resetHeroTotalDamage();
			this.heroCondition.setEnable(44, true);
			
			List<SkillData.Info> infoList = this.getNestSkillList(needInfo);
			
			// flag stays true until a link's status change succeeds. preOwType is never updated,
			// so it stays the root skill's effectOwType, and any link with a different
			// effectOwType is always checked.
			string preOwType = needInfo.effectOwType;
			bool flag = true;
			int popupCount = 0;
			int skipPopupCount = 0;
			
			int cur = 0;
			foreach (SkillData.Info info in infoList)
			{
				++cur;
				// The first link keeps the existing targets only when it is the used skill itself.
				// Every later link, or a first link replaced by a group pick, is re-targeted.
				if (1 < cur || needSkillId != info.skillId)
				{
					int target = info.target;
					// When bit 256 of useFlag is set and any current target is still alive by
					// IsAliveOriginal, the link keeps the current targets instead of re-targeting.
					if (0 != target && 0 != (info.useFlag & 256))
					{
						bool	hit = false;
						for (int idx = 0; idx < this.skillTarget.Length; ++idx)
						{
							if ((null != this.skillTarget[idx]) && this.skillTarget[idx].IsAliveOriginal())
							{
								hit = true;
								break;
							}
						}
						if (hit)
						{
							target = 0;
						}
					}
					
					if (0 != target)
					{
						// A link that finds no target is skipped completely, with no popup and no
						// effect.
						if (!this.SkillTargeting(this.skillGroup, info))
						{
							continue;
						}
					}
				}
				
				// Enemy casters use checkEnemySkillStart and all others use checkSkillStart; a
				// failed check skips the link before its popup.
				if (this.skillGroup == MonsterModelData.PartyGroup.Enemy_e)
				{
					if (!this.checkEnemySkillStart(this.skillGroup, this.skillModel, false, info))
					{
						continue;
					}
				}
				else
				{
					if (!this.checkSkillStart(this.skillGroup, this.skillModel, false, info))
					{
						continue;
					}
				}
				
				// Shown popups are stacked by popupCount. A link without a popup raises
				// skipPopupCount, which resets after each shown popup and is passed to the next
				// one.
				if (this.DoSkillPopup(info, popupCount, skipPopupCount))
				{
					++popupCount;
					skipPopupCount = 0;
				}
				else
				{
					++skipPopupCount;
				}

				// Example with root effectOwType A and links of types A, A, B: link 1 is checked
				// because flag is true. If link 1 succeeds, link 2 is not checked, and link 3 is
				// checked because its type differs.
				if (this.DoSkillResultOne(info, flag || preOwType != info.effectOwType))
				{
					flag = false;
				}
			}
			
			this.heroCondition.setEnable(44, true);

			// Only hero skills in the quest mode held by sceneModeObnerixQuest, and only when
			// CheckPazzleSkillForMinoArea rejects the used skill, force a save of the
			// HeroSkillEnd_e phase.
			if (MonsterModelData.PartyGroup.Hero_e == skillGroup &&
				null != sceneModeObnerixQuest &&
				!SkillData.CheckPazzleSkillForMinoArea(needInfo))
			{
				sceneModeObnerixQuest.SaveForceRegist(BattleInfo.BattlePhase.HeroSkillEnd_e);
			}
		}
	}

	/// <summary>
	/// スキルポップを表示する
	/// </summary>
	/// <returns>popupCount:この間に発動したスキルの数 / skipPopupCount:この間にスキル効果はないがスキルを発動した数。(効果が重複する場合)</returns>
	/// <param name="info">Info.</param>
	protected virtual bool DoSkillPopup(SkillData.Info info, int popupCount, int skipPopupCount)
	{
		// Returns false, so the caller counts the link as skipped, when the skill has no name or
		// CheckShowPopupSkill rejects it.
		string skillName = info.Name;
		if (string.IsNullOrEmpty(skillName))
		{
			return false;
		}
		
		if (!SkillData.CheckShowPopupSkill(info))
		{
			return false;
		}
		
		// Each shown popup sits 24 units below the previous one: popup 0 at y 0, popup 2 at y -48.
		Vector3 basePos = new Vector3(0, -24 * popupCount, 0);
		
		// plus is true when the skill targets the hero side.
		bool plus = (this.skillTargetGroup == MonsterModelData.PartyGroup.Hero_e);
		
		PopupCenterText(info.Name, basePos, plus, skipPopupCount);
		
		return true;
	}

	// モデルが持っているダメージデータをリセットする
	private void ClearDamageData()
	{
		this.heroDame.Clear();
		for (int i = 0; i < heroModel.Length; ++i)
		{
			if (null == this.heroModel[i])
			{
				continue;
			}
			heroModel[i].damageData.Clear();
		}
		for (int i = 0; i < enemyModel.Length; ++i)
		{
			if (null == this.enemyModel[i])
			{
				continue;
			}
			enemyModel[i].damageData.Clear();
		}
	}

	// スキルのダメージのターゲット単位に変換
	private MonsterModelData.PartyGroup getSkillTargetDamage()
	{
		// Hero and enemy targets map to themselves; Other_e maps to the side opposite the caster,
		// so a hero caster damages enemies. Anything else gives Other_e, which the damage
		// dispatchers ignore.
		MonsterModelData.PartyGroup ret = this.skillTargetGroup;
		switch (ret)
		{
		case MonsterModelData.PartyGroup.Hero_e: return MonsterModelData.PartyGroup.Hero_e;
		case MonsterModelData.PartyGroup.Enemy_e: return MonsterModelData.PartyGroup.Enemy_e;
		case MonsterModelData.PartyGroup.Other_e:
			switch (this.skillModel.Group)
			{
			case MonsterModelData.PartyGroup.Hero_e: return MonsterModelData.PartyGroup.Enemy_e;
			case MonsterModelData.PartyGroup.Enemy_e: return MonsterModelData.PartyGroup.Hero_e;
			}
			break;
		}
		return MonsterModelData.PartyGroup.Other_e;
	}

	// スキルの回復のターゲット単位に変換
	protected MonsterModelData.PartyGroup getSkillTargetRecovery()
	{
		// Works like getSkillTargetDamage, except that Other_e resolves to the caster's own side.
		MonsterModelData.PartyGroup ret = this.skillTargetGroup;
		switch (ret)
		{
		case MonsterModelData.PartyGroup.Hero_e: return MonsterModelData.PartyGroup.Hero_e;
		case MonsterModelData.PartyGroup.Enemy_e: return MonsterModelData.PartyGroup.Enemy_e;
		case MonsterModelData.PartyGroup.Other_e:
			switch (this.skillModel.Group)
			{
			case MonsterModelData.PartyGroup.Hero_e: return MonsterModelData.PartyGroup.Hero_e;
			case MonsterModelData.PartyGroup.Enemy_e: return MonsterModelData.PartyGroup.Enemy_e;
			}
			break;
		}
		return MonsterModelData.PartyGroup.Other_e;
	}

	/// <summary>
	/// スキル(ダメージ処理)
	/// </summary>
	/// <param name="info">スキル情報</param>
	private void DoSkillDamage(SkillData.Info info)
	{
		// Other_e matches neither case, so no damage is dealt.
		MonsterModelData.PartyGroup target = this.getSkillTargetDamage();
		switch (target)
		{
		case MonsterModelData.PartyGroup.Hero_e:
			this.DoSkillDamageHero(info, this.skillModel);
			break;
		
		case MonsterModelData.PartyGroup.Enemy_e:
			this.DoSkillDamageEnemy(info, this.skillModel);
			break;
		}
	}

	/// <summary>
	/// ヒーローにスキルダメージを与える
	/// </summary>
	/// <param name="info">スキル情報</param>
	/// <param name="model">使用モデルのポインタ</param>
	protected virtual void DoSkillDamageHero(SkillData.Info info, MonsterModel model)
	{
		uint defence = 0;
		uint notLDefence = 0;
		uint oAttr = 0;
		// Heroes share one HP pool. With skillTargetType 0, the defence values come from
		// skillTarget[0]; otherwise the party values prepared by CalcHeroDefence are used, and the
		// target attribute stays 0.
		this.CalcHeroDefence();
		if (this.skillTargetType == 0)
		{
			// leaderに効果が当たるとき
			defence = this.skillTarget[0].Defense;
			notLDefence = this.skillTarget[0].Defense;
			oAttr = (uint)this.skillTarget[0].Attr;
		}
		else {
			defence = this.GetHeroDefence();
			notLDefence = this.GetNotLeaderHeroDefence();
		}

		
		// The rolled value is a percentage, hence the division by 100 in the call; the skill's
		// element comes from effectParam1_4 converted by ConvertAttrToOld.
		float adjustRandom = this.getSkillEffectRandom1(info, MonsterModelData.PartyGroup.Enemy_e);
		
		this.addDamageMessage = string.Empty;
		this.heroDame.damageType = 2;
		this.heroDame = this.GetCalcSkillAttack(
			this.GetEnemyAttackerAttack(model.Attack),
			defence,
			notLDefence,
			adjustRandom / 100.0f,
			ObneRixAttr.ConvertAttrToOld((uint)info.effectParam1_4),
			oAttr,
			this.enemyCondition, this.enemyLeader,
			this.heroCondition, this.heroLeader,
			this.heroDame, false);

		this.heroDame = this.AdjustHeroDamageRate(this.heroDame);
		// adjust is fixed at 1, so after CheckDefenseDamageSkill the damage is only rounded up.
		heroDame.adjust = 1f;
		this.heroDame.damage = (ulong)Mathf.Ceil(this.CheckDefenseDamageSkill(this.heroDame.damage, true) * heroDame.adjust);
		if (this.isDebug && _config.isShowConsole)
		{
			this.heroDame.notLDamage = (ulong)Mathf.Ceil(this.CheckDefenseDamageSkill(this.heroDame.notLDamage, false) * heroDame.adjust);
		}
        if (Debug.isDebugBuild && _config.isShowConsole)
			Debug.Log("計算値:" + this.heroDame.preDamage + " 調整倍率:" + heroDame.adjust + "その他補正後のダメージ:" + this.heroDame.damage);

		// Damage is clamped to the remaining pool: 500 damage against 300 HP removes 300, so
		// HeroHP stops at 0. The popup still shows the unclamped value.
		ulong dame = this.heroDame.damage > this.HeroHP ? this.HeroHP : this.heroDame.damage;
		this.HeroHP = (uint)(this.HeroHP - dame);
		if (null != this.heroHpCounter)
		{
			this.heroHpCounter.SubValue(dame);
		}
		if (null != heroHpGuage)
			heroHpGuage.SubValue(dame);

		this.PopupHeroDamage(this.heroDame.damage, this.heroDame.damage, this.skillTarget[0], this.addDamageMessage);
		this.addDamageMessage = string.Empty;
		// The clamped amount is what feeds the running total and CheckDamageAddSkill.
		this.addHeroTotalDamage(dame);
		this.CheckDamageAddSkill(dame);
		// デバッグ用
		if (this.isDebug && _config.isShowConsole)
		{
			Debug.Log("味方ダメージ" + dame);
			this.heroDame.ShowInfo();
			for (int i = 0; i < enemyModel.Length; ++i)
			{
				if (null == this.enemyModel[i])
				{
					continue;
				}
				enemyModel[i].damageData = this.heroDame;
			}
		}
		// Taking skill damage adds the miracle combo's TotalRate to mStackReleaseMagni and then
		// marks the combo as failed.
		this.mStackReleaseMagni += this.mMiracleCombo.TotalRate;
		this.mMiracleCombo.OnFailed();
	}

	/// <summary>
	/// 敵にスキルダメージを与える
	/// </summary>
	/// <param name="info">スキル情報</param>
	/// <param name="model">使用モデルのポインタ</param>
	protected virtual void DoSkillDamageEnemy(SkillData.Info info, MonsterModel model)
	{
		DebugDamageData debug = new DebugDamageData();
		
		bool isDead = false;
		float adjustRandom = this.getSkillEffectRandom1(info, MonsterModelData.PartyGroup.Hero_e);
		// Each non-null target still alive by IsAliveOriginal gets its own record. The percentage
		// roll is taken once before the loop, so every target shares it.
		for (int counter = 0; counter < this.skillTarget.Length; ++counter)
		{
			if (null == this.skillTarget[counter])
			{
				continue;
			}
			if (!this.skillTarget[counter].IsAliveOriginal())
			{
				continue;
			}
			
			debug = new DebugDamageData();
			debug.damageType = 2;
			debug = this.GetEnemyDefence(debug);
			debug = this.GetCalcSkillAttack(
				this.GetHeroAttackerAttack(model.Attack),
				this.skillTarget[counter].Defense,
				this.skillTarget[counter].Defense,
				adjustRandom / 100.0f,
				ObneRixAttr.ConvertAttrToOld((uint)info.effectParam1_4),
				this.skillTarget[counter].Attr,
				this.heroCondition, this.heroLeader,
				this.enemyCondition, this.enemyLeader,
				debug, true);

			debug = this.AdjustEnemyDamageRate(debug);
			debug.adjust = 1f;
			ulong preDamage = debug.preDamage;
			// preDamage is scaled the same way for the popup; with adjust at 1, only GutsMagni
			// changes it, e.g. 100 with GutsMagni 1.5 becomes 150.
			preDamage = (ulong)Mathf.Ceil(preDamage * debug.adjust * GutsMagni);
			debug.damage = (ulong)Mathf.Ceil(debug.damage * debug.adjust * GutsMagni);
			
			if (this.isDebug && _config.isShowConsole) {
				debug.notLDamage = (ulong)Mathf.Ceil((debug.notLPreDamage * GutsMagni) * debug.adjust);
			}
            if (Debug.isDebugBuild && _config.isShowConsole)
			{
				Debug.Log("調整倍率:" + debug.adjust + " その他補正後のダメージ:" + debug.damage);
			}
			
			this.skillTarget[counter].damageData = debug;
			
			ulong dame = this.DoDamageEnemy(this.skillTarget[counter], debug.damage, false);

			// isDead becomes true if any target's OriginalHP reaches 0; for effect 90 this then
			// delays the caster through DoQuickAttackDelay.
			if (0 == this.skillTarget[counter].OriginalHP)
			{
				isDead = true;
			}

			//Debug
			if (this.isDebug && _config.isShowConsole)
			{
				this.skillTarget[counter].damageData.ShowInfo();
			}

			this.PopupEnemyDamage(debug.damage, preDamage, this.skillTarget[counter], true);
			this.PlayTreasureBoxDamage();
			
			// Damage is recorded per caster slot for each target hit.
			Singleton<KPIManager>.GetInstance().AddSkillDamage(model.Slot, debug.damage);
Debug.Log("=================================>>>>>>>>>>>> danage: " + dame + "/gutsMagni:" + GutsMagni);
		}

		// 奇襲専用処理
		if (info.effectType1 == 90)
		{
			if (isDead)
			{
				DoQuickAttackDelay(info, model);
			}
		}

		// デバッグ用
		if (this.isDebug)
		{
			// Only the last target's record, or a fresh empty one if no target was hit, is copied
			// to every hero model.
			for (int i = 0; i < heroModel.Length; ++i)
			{
				if (null == this.heroModel[i])
				{
					continue;
				}
				heroModel[i].damageData = debug;
			}
		}
	}

	/// <summary>
	/// HP固定ダメージスキル
	/// </summary>
	private void DoSkillConstantDamage(SkillData.Info info)
	{
		// The rolled value is used directly as the fixed damage and truncated to uint, e.g. 123.7
		// becomes 123.
		MonsterModelData.PartyGroup target = this.getSkillTargetDamage();
		float attack;
		
		switch (target)
		{
		case MonsterModelData.PartyGroup.Hero_e:
			attack = this.getSkillEffectRandom1(info, MonsterModelData.PartyGroup.Enemy_e);
			this.DoSkillConstantDamageHero(info, this.skillModel, (uint)attack);
			break;
		
		case MonsterModelData.PartyGroup.Enemy_e:
			attack = this.getSkillEffectRandom1(info, MonsterModelData.PartyGroup.Hero_e);
			this.DoSkillConstantDamageEnemy(info, this.skillModel, (uint)attack);
			break;
		}
	}

	/// <summary>
	/// HP固定ダメージを与える
	/// </summary>
	/// <param name="info">スキル情報</param>
	/// <param name="model">使用モデルのポインタ</param>
	/// <param name="attack">固定ダメージ</param>
	protected virtual void DoSkillConstantDamageHero(SkillData.Info info, MonsterModel model, uint attack)
	{
		this.addDamageMessage = string.Empty;
		
		// Fixed damage skips the attack and defence formula. preDamage equals attack, passes
		// through CheckDefenseDamageSkill, is scaled by the element multiplier against attribute
		// 0, and then goes through AdjustHeroDamageRate.
		this.heroDame.damageType = 3;
		this.heroDame.attack = attack;
		this.heroDame.preDamage = this.heroDame.attack;
		this.heroDame.notLPreDamage = this.heroDame.attack;
		this.heroDame.mAttr = ObneRixAttr.ConvertAttrToOld((uint)info.effectParam1_4);
		this.heroDame.oAttr = 0;
		this.heroDame.attrMagni = this.GetAttrMagni(this.heroDame.mAttr, this.heroDame.oAttr);
		
		this.heroDame.damage = (ulong)Mathf.Ceil(this.CheckDefenseDamageSkill(this.heroDame.preDamage, true) * this.heroDame.attrMagni);
		this.heroDame = this.AdjustHeroDamageRate(this.heroDame);
		if (this.isDebug && _config.isShowConsole)
		{
			this.heroDame.notLDamage = (ulong)Mathf.Ceil(this.CheckDefenseDamageSkill(this.heroDame.notLPreDamage, false) * this.heroDame.attrMagni);
		}
        if (Debug.isDebugBuild && _config.isShowConsole)
			Debug.Log("その他補正後のダメージ:" + this.heroDame.damage);
		
		// Clamped to the pool as in DoSkillDamageHero. For effect 41, the caster recovers by the
		// unclamped heroDame.damage before HeroHP is reduced.
		ulong dame = (this.heroDame.damage > this.HeroHP) ? this.HeroHP : this.heroDame.damage;
		
		//HPが0より多い場合
		if (info.effectType1 == 41 && dame > 0)
		{
			//回復・HP固定ダメージ状態の回復処理
			this.DoSkillRecoveryEnemy(model, this.heroDame.damage);
		}

		this.HeroHP = (uint)(this.HeroHP - dame);
		if (null != this.heroHpCounter)
		{
			this.heroHpCounter.SubValue(dame);
		}
		if (null != heroHpGuage)
			heroHpGuage.SubValue(dame);

		this.PopupHeroDamage(this.heroDame.damage, this.heroDame.damage, this.skillTarget[0], this.addDamageMessage);
		this.addDamageMessage = string.Empty;
		this.addHeroTotalDamage(dame);
		this.CheckDamageAddSkill(dame);
		
		Debug.Log("味方が受けた固定スキルダメージ計算 攻撃力:" + attack + " ダメージ: " + this.heroDame.damage);
		
		// デバッグ用
		if (this.isDebug && _config.isShowConsole)
		{
			Debug.Log("味方ダメージ" + dame);
			this.heroDame.ShowInfo();
			for (int i = 0; i < enemyModel.Length; ++i)
			{
				if (null == this.enemyModel[i])
				{
					continue;
				}
				enemyModel[i].damageData = this.heroDame;
			}
		}
	}

	/// <summary>
	/// Applies a fixed amount to each living target, scaled by the element multiplier against that
	/// target's attribute and then by AdjustEnemyDamageRate; e.g. 200 at multiplier 1.5 gives 300.
	/// Effect 41 heals the heroes by each target's damage, effect 93 delays the caster if any
	/// target died, and waitFlag goes to the popup.
	/// </summary>
	protected virtual void DoSkillConstantDamageEnemy(SkillData.Info info, MonsterModel model, uint attack, bool waitFlag = true)
	{
		ulong dame = 0;
		DebugDamageData debug = new DebugDamageData();
		
		bool isDead = false;
		for (int counter = 0; counter < this.skillTarget.Length; ++counter)
		{
			if (null == this.skillTarget[counter])
			{
				continue;
			}
			if (!this.skillTarget[counter].IsAliveOriginal())
			{
				continue;
			}
			
			debug = new DebugDamageData();
			debug.damageType = 3;
			debug.attack = attack;
			debug.preDamage = debug.attack;
			debug.notLPreDamage = debug.attack;
			debug.mAttr = ObneRixAttr.ConvertAttrToOld((uint)info.effectParam1_4);
			debug.oAttr = this.skillTarget[counter].Attr;
			debug.attrMagni = this.GetAttrMagni(debug.mAttr, debug.oAttr);
			
			debug.damage = (ulong)Mathf.Ceil((float)debug.preDamage * debug.attrMagni);
			if (this.isDebug && _config.isShowConsole)
			{
				debug.notLDamage = (ulong)Mathf.Ceil((float)debug.notLPreDamage * debug.attrMagni);
			}
			if (Debug.isDebugBuild && _config.isShowConsole)
			{
				Debug.Log("属性倍率:" + debug.attrMagni + " その他補正後のダメージ:" + debug.damage);
			}
			
			debug = this.AdjustEnemyDamageRate(debug);
			
			this.skillTarget[counter].damageData = debug;
			
			dame = this.DoDamageEnemy(this.skillTarget[counter], debug.damage, false);

			//回復・HP固定ダメージ状態の回復処理
			if (info.effectType1 == 41 && 0 < dame)
			{
				DoSkillRecoveryHero(debug.damage);
			}

			if (0 == this.skillTarget[counter].OriginalHP)
			{
				isDead = true;
			}
			
			Debug.Log("敵が受けた固定スキルダメージ計算 攻撃力:" + attack + " ダメージ:" + debug.damage + " 属性: " + debug.mAttr + " 相手属性: " + this.skillTarget[counter].Attr);

			//Debug
			if (this.isDebug && _config.isShowConsole)
			{
				this.skillTarget[counter].damageData.ShowInfo();
			}

			this.PopupEnemyDamage(debug.damage, debug.preDamage, this.skillTarget[counter], waitFlag);
			this.PlayTreasureBoxDamage();

			Singleton<KPIManager>.GetInstance().AddSkillDamage(model.Slot, debug.damage);
		}

		if (info.effectType1 == 93)
		{
			// 奇襲専用処理
			if (isDead)
			{
				DoQuickAttackDelay(info, model);
			}
		}

		// デバッグ用
		if (this.isDebug)
		{
			for (int i = 0; i < heroModel.Length; ++i)
			{
				if (null == this.heroModel[i])
				{
					continue;
				}
				heroModel[i].damageData = debug;
			}
		}
	}

	/// <summary>
	/// 割合ダメージスキル
	/// </summary>
	private void DoSkillRateDamage(SkillData.Info info)
	{
		// The rolled value is a percentage of current HP, not an attack value.
		MonsterModelData.PartyGroup target = this.getSkillTargetDamage();
		float attack = info.effectRandom1;
		
		switch (target)
		{
		case MonsterModelData.PartyGroup.Hero_e:
			attack = this.getSkillEffectRandom1(info, MonsterModelData.PartyGroup.Enemy_e);
			this.DoSkillRateDamageHero(info, this.skillModel, attack);
			break;
		
		case MonsterModelData.PartyGroup.Enemy_e:
			attack = this.getSkillEffectRandom1(info, MonsterModelData.PartyGroup.Hero_e);
			this.DoSkillRateDamageEnemy(info, this.skillModel, attack);
			break;
		}
	}

	/// <summary>
	/// HP割合のダメージを与える。
	/// </summary>
	/// <param name="info">スキル情報</param>
	/// <param name="model">使用モデルのポインタ</param>
	/// <param name="attack">ダメージ割合</param>
	protected virtual void DoSkillRateDamageHero(SkillData.Info info, MonsterModel model, float attack)
	{
		this.addDamageMessage = string.Empty;
		
		this.heroDame.damageType = 4;
		this.heroDame.attack = (uint)attack;
		// Damage is a percentage of the current pool, rounded up: 1000 HP at 25 gives 250.
		// attrMagni only feeds the debug notLDamage; damage comes from CheckDefenseDamageSkill and
		// AdjustHeroDamageRate.
		this.heroDame.preDamage = (ulong)Mathf.Ceil((float)this.HeroHP * attack / 100.0f);
		this.heroDame.notLPreDamage = this.heroDame.preDamage;
		this.heroDame.mAttr = ObneRixAttr.ConvertAttrToOld((uint)info.effectParam1_4);
		this.heroDame.oAttr =  0;
		this.heroDame.attrMagni = this.GetAttrMagni(this.heroDame.mAttr, this.heroDame.oAttr);
		this.heroDame.damage = this.CheckDefenseDamageSkill(this.heroDame.preDamage, true);
		this.heroDame = this.AdjustHeroDamageRate(this.heroDame);

		if (this.isDebug && _config.isShowConsole)
		{
			this.heroDame.notLDamage = (ulong)Mathf.Ceil((float)this.heroDame.notLPreDamage * this.heroDame.attrMagni);
		}
        if (Debug.isDebugBuild && _config.isShowConsole)
			Debug.Log("その他補正後のダメージ:" + this.heroDame.damage);
		
		// When damage exceeds HeroHP, the expression reduces to HeroHP, so at most the remaining
		// pool is removed.
		ulong dame = (this.heroDame.damage > this.HeroHP) ? (this.heroDame.damage + (this.HeroHP - this.heroDame.damage)) : this.heroDame.damage;
		this.HeroHP = (uint)(this.HeroHP - dame);
		if (null != this.heroHpCounter)
		{
			this.heroHpCounter.SubValue(dame);
		}
		if (null != heroHpGuage)
			heroHpGuage.SubValue(dame);

		this.PopupHeroDamage(this.heroDame.damage, this.heroDame.damage, this.skillTarget[0], this.addDamageMessage);
		this.addDamageMessage = string.Empty;
		this.addHeroTotalDamage(dame);
		this.CheckDamageAddSkill(dame);
		
		Debug.Log("味方が受けた割合スキルダメージ計算 攻撃力:" + attack + "％ ダメージ: " + dame);
		
		// デバッグ用
		if (this.isDebug && _config.isShowConsole)
		{
			Debug.Log("味方ダメージ" + dame);
			this.heroDame.ShowInfo();
			for (int i = 0; i < enemyModel.Length; ++i)
			{
				if (null == this.enemyModel[i])
				{
					continue;
				}
				enemyModel[i].damageData = this.heroDame;
			}
		}
	}

	protected virtual void DoSkillRateDamageEnemy(SkillData.Info info, MonsterModel model, float attack, bool waitFlag = true)
	{
		ulong dame = 0;
		DebugDamageData debug = new DebugDamageData();
		
		for (int counter = 0; counter < this.skillTarget.Length; ++counter)
		{
			if (null == this.skillTarget[counter])
			{
				continue;
			}
			if (!this.skillTarget[counter].IsAliveOriginal())
			{
				continue;
			}
			
			debug = new DebugDamageData();
			debug.damageType = 4;
			debug.attack = (uint)CommonUtility.SafeFloatToInt(attack);
			// Each target loses a percentage of its own OriginalHP, rounded up, with no element
			// scaling before AdjustEnemyDamageRate; e.g. 30 against 999 HP gives ceil(299.7) =
			// 300.
			debug.preDamage = (ulong)Mathf.Ceil((float)this.skillTarget[counter].OriginalHP * attack / 100.0f);
			debug.notLPreDamage = debug.preDamage;
			debug.mAttr = ObneRixAttr.ConvertAttrToOld((uint)info.effectParam1_4);
			debug.oAttr = this.skillTarget[counter].Attr;
			debug.attrMagni = this.GetAttrMagni(debug.mAttr, debug.oAttr);
			debug.damage = debug.preDamage;
			
			if (this.isDebug && _config.isShowConsole)
			{
				debug.notLDamage = (ulong)Mathf.Ceil((float)debug.notLPreDamage * debug.attrMagni);
			}
			if (Debug.isDebugBuild && _config.isShowConsole)
			{
				Debug.Log("属性倍率:" + debug.attrMagni + " その他補正後のダメージ:" + debug.damage);
			}
			
			debug = this.AdjustEnemyDamageRate(debug);
			
			this.skillTarget[counter].damageData = debug;

			dame = this.DoDamageEnemy(this.skillTarget[counter], debug.damage, false);
			
			Debug.Log("敵が受けた割合スキルダメージ計算 攻撃力:" + attack + "％ ダメージ: " + dame);
			
			//Debug
			if (this.isDebug && _config.isShowConsole)
			{
				this.skillTarget[counter].damageData.ShowInfo();
			}
			
			this.PopupEnemyDamage(debug.damage, debug.preDamage, this.skillTarget[counter], waitFlag);
			this.PlayTreasureBoxDamage();
			
			Singleton<KPIManager>.GetInstance().AddSkillDamage(model.Slot, debug.damage);
		}
		
		// デバッグ用
		if (this.isDebug)
		{
			for (int i = 0; i < heroModel.Length; ++i)
			{
				if (null == this.heroModel[i])
				{
					continue;
				}
				heroModel[i].damageData = debug;
			}
		}
	}

	/// <summary>
	/// スキルディレイ(スキル発動中の敵を遅延)
	/// </summary>
	/// <param name="info">スキル情報</param>
	protected virtual void DoAttackDelay(SkillData.Info info)
	{
		for (int i = 0; i < skillTarget.Length; i++)
		{
			if (null == skillTarget[i])
			{
				continue;
			}
			// Each non-null target rolls separately, and the delay hits when effectRandom1 is at
			// least the roll, so 50 hits about half the time.
			float randNum = RandomGenerator.Range(1, 100);
			bool randFlag = (info.effectRandom1 >= randNum);
			
			if (randFlag)
			{
				skillTarget[i].DoAttackDelay(1);
			}

			// The icon is placed over the target. Its skeleton-corrected root point is converted
			// to viewport space; x is centred on the screen, and y is mapped into the battle-field
			// band and lowered by 32. A hit shows Clock and a miss shows ClockStop, each destroyed
			// after 1.5 seconds.
			Vector3 controlPos1 = skillTarget[i].GetRootTranslatePoint(EnemyBalloon.SkelCorrectTable[(int)skillTarget[i].SkelID - 1]);
			controlPos1 = mainCamera.WorldToViewportPoint(controlPos1);
			controlPos1.x = controlPos1.x * screenSize.x;
			controlPos1.x = controlPos1.x - screenSize.x / 2;
			controlPos1.y = battle_bottom_y + battleField_y * controlPos1.y - 32.0f;
			controlPos1.z = 0.0f;
			
			GameObject obj;
			if (randFlag)
				obj = _guiMng.InstantiateUI("PuzzleSkillEffect/Clock", _uiSysRoot.transform);
			else
				obj = _guiMng.InstantiateUI("PuzzleSkillEffect/ClockStop", _uiSysRoot.transform);

			obj.transform.localPosition = controlPos1;
			GameObject.Destroy(obj, 1.5f);
		}
	}

	/// <summary>
	/// スキルディレイ(スキル発動中の相手を遅延)
	/// </summary>
	/// <param name="info">スキル情報</param>
	private void DoSkillDelay(SkillData.Info info)
	{
		// One roll serves every target, and targets for which CheckSkillModel is true are skipped.
		float randNum = this.getSkillEffectRandom1(info, this.skillModel.Group);

		for (int i = 0; i < this.skillTarget.Length; i++)
		{
			if (this.CheckSkillModel(this.skillTarget[i]))
			{
				continue;
			}

			// A target is affected when CheckEnableAttr accepts its converted attribute flag
			// against effectParam1_4, or when effectParam1_4 is 0.
			if (ObneRixAttr.CheckEnableAttr(ObneRixAttr.ConvertAttrToFlg(this.skillTarget[i].Attr), (uint)info.effectParam1_4) ||
			    0 == info.effectParam1_4)
			{
				// For effectParam1_2 from 10 to 14, the roll becomes a negative hundredth (20
				// becomes -0.2) for DoSkillDelayRateMax, and 15 passes the same value to
				// DoSkillDelayRate. Any other value calls DoSkillDelayConst with the negated roll.
				switch (info.effectParam1_2)
				{
				case 10:
				case 11:
				case 12:
				case 13:
				case 14:
					// 遅延時間上書き
					this.skillTarget[i].DoSkillDelayRateMax(randNum * -0.01f);
					break;
				case 15:
					// 遅延時間加算
					this.skillTarget[i].DoSkillDelayRate(randNum * -0.01f);
					break;
				default:
					this.skillTarget[i].DoSkillDelayConst(randNum * -1.0f);
					break;
				}
			}
		}

		// Skill icons on every monster frame are refreshed after the delays have changed.
		foreach (MonsterFrameBattle monster in this.monsterFrame)
		{
			monster.SkillIconSwitching();
		}
	}

	/// <summary>
	/// 奇襲専用処理
	/// </summary>
	/// <param name="info"></param>
	protected void DoQuickAttackDelay(SkillData.Info info, MonsterModel model)
	{
		// Delays the caster itself, using effectParam1_1 instead of a roll. For effectParam1_2
		// from 10 to 15, DoSkillDelayRateMax gets the negated hundredth (30 gives -0.3), but only
		// when effectParam1_1 is not negative. Other values call DoSkillDelayConst with the
		// negated parameter.
		switch (info.effectParam1_2)
		{
		case 10:
		case 11:
		case 12:
		case 13:
		case 14:
		case 15:
			if (0 <= info.effectParam1_1)
			{
				model.DoSkillDelayRateMax(info.effectParam1_1*-0.01f);
			}
			break;
		default:
			model.DoSkillDelayConst(info.effectParam1_1 * -1.0f);
			break;
		}
		
		foreach (MonsterFrameBattle monster in this.monsterFrame)
		{
			monster.SkillIconSwitching();
		}
	}

	/// <summary>
	/// スキル生贄(使用者のHPを半分消費する)
	/// </summary>
	/// <param name="info">スキル情報</param>
	protected virtual void DoSkillSacrifice(SkillData.Info info)
	{
		// Hero casters lose half the shared pool, rounded down: 501 HP loses 250, and at 1 HP or
		// less nothing is taken but a 0 popup still shows. Enemy casters lose half their own HP
		// through DoDamageEnemyBoth.
		switch (skillModel.Group)
		{
		case MonsterModelData.PartyGroup.Hero_e:
			ulong damagehp = 0;
			if (1 < HeroHP)
			{
				damagehp = HeroHP / 2;
				HeroHP = (uint)(HeroHP - damagehp);
			}
			if (null != this.heroHpCounter)
			{
				this.heroHpCounter.SubValue(damagehp);
			}
			if (null != heroHpGuage)
				heroHpGuage.SubValue(damagehp);

			this.PopupHeroDamage(damagehp, damagehp, this.skillModel, string.Empty);
			
			break;
		case MonsterModelData.PartyGroup.Enemy_e:
			ulong damge = 0;
			if (1 < this.skillModel.HP)
			{
				damge = this.skillModel.HP / 2;
			}
			
			this.DoDamageEnemyBoth(this.skillModel, damge, damge, true);
			break;
		}
	}
}
