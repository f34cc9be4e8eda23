/*
 * Runs a tutorial battle on top of BattleQuest and replaces most outcomes with fixed numbers.
 * recieveFromObnerixMain turns puzzle messages into battle state changes. LineFix advances the
 * puzzle turn and ticks enemy frame timers, and Skill checks a skill and starts its cut-in. The
 * stack, skill and enemy-attack overrides set damage to fixed fractions of max HP instead of using
 * the normal formulas. GameFirstModeObnerixQuest drives this class through SetHeroDataGameFirst,
 * SetVisibleHeroModel, HideEnemyModel and BattleStart.
 */
using UnityEngine;

/// <summary>
/// チュートリアル戦闘.
/// </summary>
public class GameFirstBattle : BattleQuest
{
	/// <summary>
	/// スキルゲージをマイナスする時間.
	/// </summary>
	const int SKILL_CHARGE_TIME = 9;
	/// <summary>
	/// スキルスロットにいる味方を示す.
	/// </summary>
	public const int SKILL_USER_SLOT = 2;

	/// <summary>
	/// Amount taken off each occupied monster frame's timer on every LineFix message.
	/// </summary>
	private float addtime = 1.0f;


	/// <summary>
	/// Returns true for most message types. LineFix and Skill return true only when they actually
	/// switched state (to the hero turn or the skill cut-in), and false otherwise.
	/// </summary>
	protected override bool recieveFromObnerixMain(ObnerixMain.SendParam param)
	{
		Debug.Log("type=" + param.type + " param=" + param.attr + " count=" + param.count);
		
		SkillData.Info skill;
		
		switch(param.type)
		{
		case ObnerixMain.PuzzleSendType.LineComplete_e:
			{	
				// The attack is tagged with the turn number one past the current pazzleTurnCount.
				DoHeroAttack(param, pazzleTurnCount+1);
				
				PlayLineCompleteHero(param.count);
			}	
			break;
		case ObnerixMain.PuzzleSendType.StockRelease_e:
			state = Battle.BattleStackBefore_e;
			
			// The difference is how many puzzle turns have passed since the last release; for
			// example, with puzzle 7 and battle 4 it passes 3. battleTurnCount is synced right
			// after, so the next release counts from this point.
			ReleaseCondition(pazzleTurnCount-battleTurnCount, true);
			
			battleTurnCount = pazzleTurnCount;
			// Queued attacks and effect motions are cancelled before the stack release sequence
			// takes over.
			CancelModelsAttackData();
			CancelEffectMotion(true);
			stackCount = param.count;
			autoStackRelease = param.userData;
			
			stackAttr = param.attr;
			
			stackAttackRate = param.rate;
			
			// A stack release always acts through hero slot 0 and restarts its release counter at
			// zero. The slot and index lists are cleared only when they exist.
			mStackModel = heroModel[0];
			mStackReleaseCount = 0;
			
			if( mStackSlotList != null) mStackSlotList.Clear();
			if( mStackIndexList != null) mStackIndexList.Clear();
			break;
		case ObnerixMain.PuzzleSendType.BlockFill_e:
			{
				sendBattleScene(BattleSendType.FieldClear_e);
			}
			break;
		case ObnerixMain.PuzzleSendType.LineFix_e:
			{
				// Each fixed line counts as one puzzle turn.
				pazzleTurnCount++;
				
				// Only frames holding a positive MonsterId tick down, by addtime per fix.
				for(int idx=0; idx<monsterFrame.Length; ++idx)
				{
					if(monsterFrame[idx].MonsterId > 0)
					{
						monsterFrame[idx].SubTime( addtime );
					}
				}
				
				// The hero phase starts after a 0.3 delay only when a next turn is due and no
				// stack performance is running. Otherwise false reports that nothing started.
				if(CheckNextTurn() == true  && !CheckStackPerformance())
				{
					state = Battle.BattleHero_e;
					heroDelayCount = 0.3f;
					return true;
				}
			}
			return false;
		case ObnerixMain.PuzzleSendType.Skill_e:
			// The request is dropped if the hero side is dead, a skill or stack performance is
			// running, or param.count maps to no hero slot (-1).
			if(!CheckHeroAliveOriginal())
			{
				return false;
			}
			if(CheckSkillPerformance() == true || CheckStackPerformance())	//スキル中またはスタック演出中は処理を溜めない
			{
				return false;
			}
			
			int slot = GetHeroIDByPostTag(param.count);
			if(slot == -1)
			{
				return false;
			}
			
			skill = SkillData.GetSkill(heroModel[slot].SkillID);
			
			//リーダースキルは発動できない
			if (skill != null && !SkillData.CheckLearderSkill(skill) && !CheckConditionTypeRank(skill, this.CreateSkillTargetGroup(MonsterModelData.PartyGroup.Hero_e, skill.target)))
			{
				if(CheckEnemyAliveOriginal() && slot != -1)
				{
					if(heroModel[slot].IsUseSkill())
					{
						if(skillPerData.CheckData(skill.veffect))
						{
							string output = SkillInfoText.CreateSkillInfoText(skill);
							
							skillGroup = MonsterModelData.PartyGroup.Hero_e;
							skillModel = heroModel[slot];
							
							sendBattleScene(BattleSendType.SkillStart_e);
							//スキル効果時間取得
							SetSkillEndTime(skill.veffect / 1000000, false);
							//カットイン設定
							CutInSlideIn(skill.Name,output,skill.rare,skillModel.ID);
							
							state = Battle.SkillCutIn_e;
							return true;
							
						}
						else
						{
							// When effect data is missing, an error dialog opens and the method
							// then returns false.
							sceneDialogBox("errEffectDataDoesntExist", new DialogBoxBase.OnFinish(DialogOnClick), null, new string[]{string.Empty});
						}
					}
				}
			}

			return false;
		case ObnerixMain.PuzzleSendType.Pause_e:
			// Animations are collected again on every pause message, so models created since the
			// last one are included. An attr of 1 freezes them and any other value resumes them.
			charaAnims = modelsParent.GetComponentsInChildren<Animation>();
			if( param.attr == 1 )
			{
				foreach( Animation charaAnim in charaAnims )
				{
					charaAnim.enabled = false;
				}
			}
			else
			{
				foreach( Animation charaAnim in charaAnims )
				{
					charaAnim.enabled = true;
				}
			}
			
			break;
		case ObnerixMain.PuzzleSendType.EnemyAttackCutInEnd_e:
			State = Battle.BattleEnemyAttack_e;
			break;
		default:
			break;
		}
		
		return true;
	}

	/// <summary>
	/// Shows or hides hero models from slot 1 upward; slot 0 is never touched. monsterFrame is read
	/// with the same index as heroModel, so it must be at least as long.
	/// </summary>
	public void SetVisibleHeroModel(bool flg)
	{
		for(int index=1; index<this.heroModel.Length; ++index)
		{
			if(this.heroModel[index] == null)
			{
				continue;
			}
			// Friends and dead heroes only toggle the model and keep their frame as it is.
			if( this.heroModel[index].IsFriend() ||
			    !this.heroModel[index].IsAliveOriginal() )
			{
				this.heroModel[index].SetActiveObject(flg);
				continue;
			}
			this.heroModel[index].SetActiveObject(flg);
			
			//画像が部分表示状態になるのを防ぐ
			if(this.monsterFrame[index] == null)
			{
				continue;
			}
			// Showing restores the frame's id, attribute and turn label. Hiding empties the frame:
			// id -1, fill 0, and the label off.
			if( flg )
			{
				this.monsterFrame[index].Check = false;
				this.monsterFrame[index].SetIdAndAttribute((int)this.heroModel[index].ID, this.heroModel[index].Attr, 0, 0);
				this.monsterFrame[index].SetVisibleTurnLabel(flg);
			}
			else
			{
				this.monsterFrame[index].Check = false;
				this.monsterFrame[index].SetFillAmount(0f);
				this.monsterFrame[index].SetIdAndAttribute(-1, 0, 0, 0);
				this.monsterFrame[index].SetVisibleTurnLabel(flg);
			}
		}
	}
	
	/// <summary>
	/// モンスターフレームArray作成
	/// </summary>
	protected override void DeployMonsterFrame()
	{
		// Does nothing when either array is null.
		if( this.monsterFrame == null || this.heroModel == null)
		{
			return;
		}
		
		int idx = 0; //mstat.postTagはポジション的な感じで0～4までしか使わない
		int friendIndex = 4;
		
		for(int m = 0; m < this.monsterFrame.Length; ++m)
		{
			if(this.monsterFrame[m] == null)
			{
				continue;
			}
			VersionUtility.SetActive(this.monsterFrame[m].gameObject, true);
			// Frames stack downward 101 units apart, starting at -22 minus the grid offset. For
			// example, m = 2 gives y = -224 - GRID_TOP_Y_OFFSET.
			this.monsterFrame[m].transform.localPosition = new Vector3(-252, -22 - (101*m) - sceneObnerixMain.GRID_TOP_Y_OFFSET, 40);
			// Every frame is reset first, so a frame with no matching hero stays empty.
			this.monsterFrame[m].SetIdAndAttribute(-1, 0, 0, 0);
			this.monsterFrame[m].Check = false;
			this.monsterFrame[m].SetFillAmount(0f);
		}
		
		for(int i = 0; i < this.heroModel.Length; ++i)
		{
			if(this.heroModel[i] == null)
			{
				continue;
			}
			if(this.heroModel[i].PostTag != MonsterModel.PartyPost.Friend_e)
			{
				// Non-friend heroes use their PostTag as the frame index. Only PostTag 0 gets the
				// leader icon plus id and attribute; other posts only have the check mark cleared.
				idx = (int)this.heroModel[i].PostTag;
				
				if((int)this.heroModel[i].PostTag == 0)
				{
					this.monsterFrame[idx].Check = true;
					this.monsterFrame[idx].CheckSpriteName = "IconLeader";
					this.monsterFrame[idx].CheckPos = new Vector3(-44.0f, -37.0f, this.monsterFrame[idx].CheckPos.z);
					this.monsterFrame[idx].CheckScale = new Vector3(43.0f,30.0f,1.0f);
					this.monsterFrame[idx].SetIdAndAttribute((int)this.heroModel[i].ID, this.heroModel[i].Attr, 0, 0);
				}
				else
				{
					this.monsterFrame[idx].Check = false;
				}
				
			}
			else
			{
				// The friend always goes to frame 4 with the friend icon. As with every placed
				// hero, its skill gauge is then set up for that frame index.
				idx = friendIndex;
				this.monsterFrame[idx].Check = true;
				this.monsterFrame[idx].CheckSpriteName = "IconFriend";
				this.monsterFrame[idx].CheckPos = new Vector3(-45.0f, -35.0f, this.monsterFrame[idx].CheckPos.z);
				this.monsterFrame[idx].CheckScale = new Vector3(35.0f,37.0f,1.0f);
				this.monsterFrame[idx].SetIdAndAttribute((int)this.heroModel[i].ID, this.heroModel[i].Attr, 0, 0);
			}

			// スキルゲージの初期化
			MonsterFrameInitSkillGauge( idx, this.heroModel[i] );
		}
	}
	public void HidePlayerHp()
	{
		VersionUtility.SetActive(heroHpLabelUI, false);
	}
	/// <summary>
	/// Clears pause, marks the battle active and plays camera and model animation 1. It then
	/// refreshes the attack count display on every enemy before notifying the scene.
	/// </summary>
	public override void BattleStart()
	{
		isPause = false;
		isBattle = true;
		
		PlayCameraAnim(1);
		PlayModelsAnim(1);
		
		foreach(MonsterModel model in enemyModel)
		{
			model.SetAttackCountDisp();
		}
		sendBattleScene(BattleSendType.BattleStart_e);
	}
	/// <summary>
	/// Public entry point that lets the mode class pass hero data into the protected SetHeroData.
	/// </summary>
	public void SetHeroDataGameFirst(MonsterModel.TmpMonsterStatus[] heroData)
	{
		SetHeroData(heroData);
	}
	/// <summary>
	/// Victory goes straight to VictoryEnd_e, which the mode's update turns into a NextStageCheck
	/// call.
	/// </summary>
	protected override void InitVictory()
	{
		State = Battle.VictoryEnd_e;
	}
	protected override MonsterModel.TmpMonsterStatus GetStageEnemyStatus(int num)
	{
		// Stats come from the stage monster data, but the skill fields are fixed for every enemy:
		// skill 172, sTimeMax 1 and sTime 0.
		MonsterModel.TmpMonsterStatus status = new MonsterModel.TmpMonsterStatus();
		
		status.id = monsters[num].monsterId;
		status.modelID = monsters[num].mstData.modelId;
		status.attack = (uint)monsters[num].attack;
		status.attr = monsters[num].mstData.attribute;
		status.defense = (uint)monsters[num].defense;
		status.skillIdUse = 172;
		status.sTimeMax = 1;
		status.sTime = 0;
		status.attackTime = monsters[num].atkInterval;
		status.scale = monsters[num].scale;
		status.money = monsters[num].money;
		status.aura = monsters[num].aura;
		
		return status;
	}
	
	/// <summary>
	/// スタックダメージを入れる関数
	/// </summary>
	protected override void DoStackDamageSingle(int index, int line, MonsterModel attacker, MonsterModel enemy, float magniAOE, bool isLineMagni = true)
	{
		// Ignores the attacker, line and multipliers. It deals 80% of max HP, or all remaining HP
		// once HP is at or below half. With MaxHP 1000 and HP 900 the hit deals 800; the next hit
		// sees HP 100, which is at or below 500, and deals 100.
		ulong damage = (ulong)((float)enemy.MaxHP * 0.8f);
		if(enemy.OriginalHP <= enemy.MaxHP/2 )
		{
			damage = enemy.OriginalHP;
		}
		DoDamageEnemySubHitPoint(enemy, damage, damage, true);
		enemy.DoDamageMotion();
	}
	
	/// <summary>
	/// スキルのダメージを敵にあたえる
	/// </summary>
	/// <param name="info"></param>
	/// <param name="model"></param>
	protected override void DoSkillDamageEnemy( SkillData.Info info, MonsterModel model)
	{
		ulong dmg = 0;
		
		DebugDamageData debugData = new DebugDamageData();
		// Each living target gets a full skill calculation, but only to compare damage with
		// preDamage; both values are then replaced.
		for(int index=0; index<skillTarget.Length; ++index)
		{
			if(skillTarget[index] == null || !skillTarget[index].IsAliveOriginal())
			{
				continue;
			}
			
			debugData = new DebugDamageData();
			debugData.damageType = 2;
			debugData = GetEnemyDefence(debugData);
			debugData = GetCalcSkillAttack(model.Attack,
			                               skillTarget[index].Defense,
			                               skillTarget[index].Defense,
			                               (float)info.effectRandom1 
			                               / 100f,
			                               ObneRixAttr.ConvertAttrToOld(
			                               (uint)info.effectParam1_4),
			                               skillTarget[index].Attr, 
			                               emptyCondition, 
			                               emptyCondition, 
			                               enemyCondition, 
			                               enemyLeader, 
			                               debugData,
			                               true );
			
			// When damage exceeds preDamage, damage becomes MaxHP/2 and preDamage a quarter of
			// MaxHP. When damage is lower, preDamage becomes MaxHP/2 and the computed damage is
			// halved. When they are equal, both become MaxHP/2. With MaxHP 1000 the first case
			// shows 500 with a preDamage of 250.
			if(debugData.damage > debugData.preDamage)
			{
				debugData.damage = skillTarget[index].MaxHP / 2;
				debugData.preDamage = debugData.damage / 2;
			}
			else if(debugData.damage < debugData.preDamage)
			{
				debugData.preDamage = skillTarget[index].MaxHP / 2;
				debugData.damage = debugData.damage / 2;
			}
			else
			{
				debugData.damage = skillTarget[index].MaxHP / 2;
				debugData.preDamage = debugData.damage;
			}
			
			// The HP manager receives SubHitPoint's return value, while the popup shows
			// debugData.damage.
			dmg = skillTarget[index].SubHitPoint( debugData.damage );
			skillTarget[index].damageData = debugData;
			
			if(enemyHpMng != null)
			{
				enemyHpMng.SubValue(skillTarget[index].Slot, dmg);
			}
			
			
			
			// The popup and the treasure box effect both run once per hit target.
			PopupEnemyDamage(debugData.damage, debugData.preDamage, skillTarget[index]);
			//	スキル処理による宝箱演出の出現
			PlayTreasureBoxDamage();
		}
	}
	
	/// <summary>
	/// スキルのダメージを敵にあたえる
	/// </summary>
	/// <param name="info"></param>
	/// <param name="model"></param>
	protected override void DoSkillConstantDamageEnemy(SkillData.Info info, MonsterModel model, uint attack, bool waitFlag = true)
	{
		// Same fixed-fraction rule as DoSkillDamageEnemy. Here preDamage is the given attack and
		// damage is attack times the attribute multiplier, rounded up. The branch taken therefore
		// depends only on whether that multiplier is above, below or equal to 1.
		ulong dmg = 0;
		
		DebugDamageData debugData = new DebugDamageData();
		for(int index=0; index<skillTarget.Length; ++index)
		{
			if(skillTarget[index] == null || !skillTarget[index].IsAliveOriginal())
			{
				continue;
			}
			debugData = new DebugDamageData();
			debugData.damageType = 3;
			debugData.attack = attack;
			debugData.preDamage = debugData.attack;
			debugData.notLPreDamage = debugData.attack;
			
			debugData.mAttr = ObneRixAttr.ConvertAttrToOld((uint)info.effectParam1_4);
			debugData.oAttr = skillTarget[index].Attr;
			debugData.attrMagni = GetAttrMagni(debugData.mAttr, debugData.oAttr);
			// For example, attack 200 with a multiplier of 1.5 gives 300, which exceeds 200, so
			// the first branch applies.
			debugData.damage = (ulong)Mathf.Ceil(debugData.preDamage * debugData.attrMagni);
			
			if(debugData.damage > debugData.preDamage)
			{
				debugData.damage = skillTarget[index].MaxHP / 2;
				debugData.preDamage = debugData.damage / 2;
			}
			else if(debugData.damage < debugData.preDamage)
			{
				debugData.preDamage = skillTarget[index].MaxHP / 2;
				debugData.damage = debugData.damage / 2;
			}
			else
			{
				debugData.damage = skillTarget[index].MaxHP / 2;
				debugData.preDamage = debugData.damage;
			}
			
			dmg = skillTarget[index].SubHitPoint( debugData.damage );
			skillTarget[index].damageData = debugData;
			
			if(enemyHpMng != null)
			{
				enemyHpMng.SubValue(skillTarget[index].Slot, dmg);
			}
			
			PopupEnemyDamage(debugData.damage, debugData.preDamage, skillTarget[index], waitFlag);
			//	スキル処理による宝箱演出の出現
			PlayTreasureBoxDamage();
		}
	}
	
	/// <summary>
	/// 敵が味方へ攻撃する処理
	/// </summary>
	/// <param name="attack"></param>
	/// <param name="line"></param>
	/// <param name="magni"></param>
	/// <returns></returns>
	protected override bool DoBattleAtackEnemy(MonsterModelData.AttackData attack, int line = 0, float magni = 0f)
	{
		// Handles only attacks whose TargetGroup is Enemy_e and returns false for any other.
		if(attack.TargetGroup == MonsterModelData.PartyGroup.Enemy_e)
		{
			// Damage is fixed at one eighth of hero slot 0's max HP, whatever the attacker's
			// stats; a MaxHP of 800 gives 100.
			uint dmg = heroModel[0].MaxHP / 8;
			attack.Damage = dmg;
			attack.CountTime = 0f;
			MonsterModelData.AttackData playDataState = new MonsterModelData.AttackData();
			
			// HP is clamped at zero because the unsigned subtraction would otherwise wrap.
			HeroHP = dmg >= HeroHP ? 0 : HeroHP - dmg;
			
			attack.SetDamage(0, dmg, dmg);
			playDataState.SetData(attack);
			playDataState.SetTarget(heroModel[0]);
			addHeroTotalDamage(playDataState.Damage);
			playData.Add(playDataState);
			
			MonsterModel enemy = (MonsterModel)attack.MySelf;
			
			// Sounds are timed from the attack's delay plus its SE timing. Effect entries with a
			// null name are skipped.
			PlaySE(enemy.GetBattleAttackSE(), attack.Delay + attack.SeTiming, 1, enemy.SeIndex );
			for(int i=0; i < attack.data.Length; ++i)
			{
				if(attack.data[i].EffectName == null)
				{
					continue;
				}
				PlayEffectSE( attack.data[i].EffectName, attack.data[i].FireTime, 1, enemy.SeIndex );
				
				
				
			}
			
			return true;
		}
		return false;
	}
}
