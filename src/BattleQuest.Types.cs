/*
 * Declares the nested data types of the BattleQuest scene: a SendParam payload tagged with a
 * BattleSendType, the Battle state enum, an enemy-and-multiplier pair, atlas indices and hero
 * revival phases. It also adds a debug-build-only method that logs the AI table entry for each
 * current enemy model.
 */
using UnityEngine;

public partial class BattleQuest : SceneBase
{
	/// <summary>
	/// Pairs a BattleSendType with four numeric values; any field left unset stays zero.
	/// </summary>
	public class SendParam
	{
		public BattleSendType type;
		public int attr;
		public int count;
		public float rate;
		public float power;
	}

	/// <summary>
	/// Members have no explicit values, so each ordinal follows declaration order, and inserting a
	/// member shifts every later value.
	/// </summary>
	public enum BattleSendType
	{
		BattleStart_e,
		HeroAttack_e,
		HeroWin_e,
		HeroLose_e,
		HeroSkill_e,
		EnemyAttack_e,
		EnemyWin_e,
		EnemyLose_e,
		EnemySkill_e,
		AttackEnd_e,
		TurnEnd_e,
		
		SkillHeroBefore_e,
		SkillEnemyBefore_e,
		SkillStart_e,
		SkillBack_e,
		SkillEnd_e,
		
		StackStart_e,
		StackEnd_e,
		Continue_e,
		
		FieldClear_e,
		NextStart_e,
		QuestClear_e,
		
		SkillPuzzle_e,
		
		//状態異常
		ChangeStatus_e,
		RemoveStatus_e,
		
		HeroPercentHp_e,
		ClearDebufSkill_e,
		SetTargetArea_e,
		
		//先制攻撃
		EnemyPreemptiveSkillStart_e,
		
		ObnerixForcePause_e,
	}

	/// <summary>
	/// Ordinals also follow declaration order here, so reordering changes any stored or compared
	/// integer value.
	/// </summary>
	public enum Battle
	{
		Stop_e,
		Load_e,
		LoadMotion_e,
		LoadComp_e,
		
		Idle_e,
		Move_e,
		
		EnemyDieWait_e,
		
		NextQuestLoad_e,
		NextQuestMotionLoad_e,
		NextQuestLoadComp_e,
		
		Quest_Clear_e,
		
		HeroDieBefore_e,
		HeroDie_e,
		HeroRevival_e,
		HeroRevivalWait_e,
		
		BattleHero_e,
		BattleEnemy_e,
		BattleEnemyAttackBefore_e,
		BattleEnemyAttack_e,
		BattleStackAttackEndWait_e,
		BattleStackRegenerationH_e,
		BattleStackRegenerationE_e,
		BattleStackPoisonH_e,
		BattleStackPoisonE_e,
		BattleEnemySkill_e,
		BattleStackBefore_e,
		BattleStack_e,
		BattleStackInterval_e,
		BattleCondition_e,
		BattleAttackEndWait_e,
		TurnEnd_e,
		
		VictoryBefore_e,
		Victory_e,
		VictoryEnd_e,
		
		SkillCutIn_e,
		Skill_e,
		SkillFight_e,
		SkillShooting_e,
		SkillMagic_e,
		SkillInterval_e,
		SkillBack_e,
		SkillBackEnd_e,
		SkillEnemyBefore_e,
		
		DebugChangeBG_e,
		DebugLoadingMonster1_e,
		DebugLoadingMosnter2_e,
		DebugSkillResult_e,
		Error_e,
		SkillPazzleProcWait_e,
		
		BossEscape_e,
		
		ReinforcementsFadeIn_e,
		ReinforcementsAttackMotion_e,
		ReinforcementsAttackDamage_e,
		ReinforcementsFadeOut_e,
		
		CoopSkillCheck_e,
		CoopSkillModelIn_e,
		CoopSkillAsync_e,
		CoopSkillEnemyAsync_e,
		CoopSkillModelOut_e,
		CoopSkillEnd_e,
		
		CoopPreemptiveSkillCheck_e,
	}

	/// <summary>
	/// Pairs an enemy model with a float multiplier; the one-argument constructor leaves magni at
	/// 0.0f.
	/// </summary>
	class AttackEnemy
	{
		public AttackEnemy(MonsterModel model){
			this.model = model;
		}
		
		public AttackEnemy(MonsterModel model, float magni){
			this.model = model;
			this.magni = magni;
		}
		
		public MonsterModel model = null;
		public float magni = 0.0f;
	}

	enum Atlas
	{
		PazzlePickup = 0,
		SkillIcon,

		/// <summary>
		/// Max_e works out to 2, the number of atlas entries before it, since PazzlePickup is 0 and
		/// SkillIcon is 1.
		/// </summary>
		Max_e,
	}

	// ヒーロー復活状態
	enum HeroRevivalPhase
	{
        Init_e,
        HeroPose_e
	};
	#region //delegate(ScenarioEndDelegate)

	/// <summary>
	/// シナリオ終了時呼ばれるデリゲート
	/// </summary>
	public delegate void ScenarioEndDelegate();
	#endregion

	// 敵AIで使用するデータをデバッグ表示する
	public void DebugEnemyUseAIDataDisplay(){
		// デバックビルドではなければ処理しない
		if( Debug.isDebugBuild != true){ return; }
		
		SkillAIList.Info info = null;
		// 戦闘モデルが設定されているかチェック
		if( enemyModel == null) return;
		
		// Iterates enemyModel, which must be non-null, as the early return above ensures.
		foreach(MonsterModel tempEnemy in enemyModel){
			if(tempEnemy.AiUniqID != -1){// AIを持っている物だけ表示
				// Looks up the AI entry by the enemy's AiUniqID, then logs each field on its own
				// line.
				info = SkillAIList.GetAIDataByID( tempEnemy.AiUniqID);
				Debug.Log("Enemy:"+ tempEnemy.name);
				Debug.Log("AI ID:"+ info.id);
				Debug.Log("group:"+ info.actId);
				Debug.Log("type:"+ info.type);
				Debug.Log("max:"+ info.max);
				Debug.Log("min:"+ info.min);
				Debug.Log("skillId:"+ info.skillId);
				Debug.Log("weight:"+ info.weight);
				Debug.Log("exParam1: "+ info.exParam_1);
				Debug.Log("exTurn1:"+ info.exTurn_1);
				Debug.Log("priority:"+ info.priority);
			}
		}
	}
}
