/*
 * Adds leader-skill and passive-skill contributions to a team power figure. GetLeaderSkillList
 * follows the leader's skill chain through nestSkillId and keeps the skills whose checker in
 * _checkLeaderSkillMapper passes. ApplyLeaderSkill folds every listed skill through
 * _applyLeaderSkillMapper into one StatusEffect, then adds ratio times a tenth of the unit's
 * stats, plus the constants, to result. ApplyPassiveSkill adds extra attack for area-of-effect
 * passives. Both mappers are keyed by effectType1.
 */
using System.Collections.Generic;

/// <summary>
/// リーダースキルとパッシブスキルの総合力計算
/// </summary>
public static class TotalPower_Skill {
	/// <summary>
	/// The leader base stat is a tenth of the unit stat, so attack 5000 becomes 500.
	/// </summary>
	private const double BASE_PARAM_COEFFICIENT = 0.1;
	/// <summary>
	/// Subtracted from the defense ratio once for each Berserker skill applied.
	/// </summary>
	private const double BERSERKERSKILL_DEF_RATE = 0.1;

	/// <summary>
	/// リーダースキル適用
	/// </summary>
	/// <param name="skillList">リーダーの持っているスキル</param>
	/// <param name="monster">リーダーモンスター</param>
	/// <param name="unitInfo">ユニットの基本力</param>
	/// <param name="result">演算結果</param>
	public static void ApplyLeaderSkill( List<SkillData.Info> skillList, UserMonsterData.Info monster, ref TeamTotalPower.PowerInfo unitInfo, ref TeamTotalPower.PowerInfo result ) {
		// With no skills or no monster, result is left unchanged.
		if( null == skillList || null == monster ) return;

		ApplySkillEffect action;
		StatusParam baseParam;
		// All fields start at 0, so ratios only reflect what the skills add.
		StatusEffect effect = new StatusEffect();

		//スキルの効果を全部足して一回だけ計算する
		foreach( var skill in skillList ) {
			//スキルタイプをMapperで判別して対応した処理を呼びだす
			if( !_applyLeaderSkillMapper.TryGetValue( skill.effectType1, out action ) ) return;
			// An unmapped type or a null handler ends the method before anything is added to
			// result.
			if( null == action ) return;

			// Effects accumulate across skills; two AttackUp2 skills of 20 and 30 give an
			// attackRatio of 0.5.
			action( skill, monster, ref effect );
		}
		//基本力を計算する
		_calcLeaderSkillBaseParameter( ref unitInfo, out baseParam );

		//効果の合計を
		result.attack += baseParam.attack * effect.attackRatio + effect.attackConst;
		// Each stat adds base × ratio + const. Defense 3000 gives a base of 300, and one Berserker
		// with no constant adds -30.
		result.defense += baseParam.defense * effect.defenseRatio + effect.defenseConst;
		result.hitPoint += baseParam.hitPoint * effect.hitPointRatio + effect.hitPointConst;
	}

	/// <summary>
	/// リーダースキル取得
	/// </summary>
	/// <param name="monsters">モンスターパーティ</param>
	/// <returns>リーダースキルリスト</returns>
	public static List< SkillData.Info > GetLeaderSkillList( UserMonsterData.Info[] monsters ) {
		//パーティがnullなら取れない
		if( null == monsters || 1 > monsters.Length ) return null;

		//スキルを期待するモンスターがいないなら取れない
		var monster = monsters[0];
		// Only monsters[0] is used as the leader.
		if( null == monster || null == monster.mstData ) return null;

		// Records visited skill ids so a cyclic nestSkillId chain stops. The break below runs
		// before a repeat id could reach Add.
		Dictionary<int, int> searched = new Dictionary<int, int>();
		var result = new List<SkillData.Info>();

		//スキルリストをイテレートする
		var skill = SkillData.GetSkill( monster.mstData.skillIdLeader );
		// Example: A nests B and B nests A; the walk handles A and B, then stops because A is
		// already recorded.
		while( null != skill ) {
			//探索済みスキル履歴に加える
			searched.Add( skill.skillId, 0 );

			//スキルの条件が成立するのか判定する
			CheckLeaderSkillCondition checkAction;
			bool isThroughConditionCheck = true;
			// Grouped skills and skills failing CheckLearderSkill are not kept, but the chain
			// still continues past them.
			if( 0 != skill.skillGroupId || 0 < skill.skillGroupRate  ) isThroughConditionCheck = false;
			if( !SkillData.CheckLearderSkill( skill ) ) isThroughConditionCheck = false;
			//スキルタイプをMapperで判別して対応した処理を呼びだす
			if( isThroughConditionCheck && 
				_checkLeaderSkillMapper.TryGetValue( skill.effectType1, out checkAction ) && null != checkAction && checkAction( skill, monsters ) ) {
				result.Add( skill );
			}

			//次につなげないなら抜ける
			if( 0 == skill.nestSkillId || searched.ContainsKey( skill.nestSkillId ) ) break;

			//次のスキルをネストから取得
			skill = SkillData.GetSkill( skill.nestSkillId );
		}
		// Empty when no skill qualifies; null is kept for a missing party or leader.
		return result;
	}

	#region リーダーチェック用クラス
	/// <summary>
	/// リーダースキルチェックの条件処理を持つデリゲート
	/// </summary>
	/// <param name="skill">リーダースキル</param>
	/// <param name="monsters">パーティのモンスター</param>
	/// <returns>スキル条件が満たされているかどうか</returns>
	private delegate bool CheckLeaderSkillCondition( SkillData.Info skill, UserMonsterData.Info[] monsters );

	/// <summary>
	/// リーダースキル適用処理を持つデリゲート
	/// </summary>
	/// <param name="skill">リーダースキル</param>
	/// <param name="monster">リーダーモンスター</param>
	/// <param name="effectParam">効果の格納先</param>
	private delegate void ApplySkillEffect( SkillData.Info skill, UserMonsterData.Info monster, ref StatusEffect effectParam );

	/// <summary>
	/// リーダースキルステータスパラメータ
	/// </summary>
	private struct StatusParam {
		public double attack;
		public double defense;
		public double hitPoint;
	}

	/// <summary>
	/// リーダースキルステータス変更効果
	/// </summary>
	private struct StatusEffect {
		/// <summary>
		/// Const values are added directly; Ratio values multiply the leader base stats.
		/// </summary>
		public double attackConst, attackRatio;
		public double defenseConst, defenseRatio;
		public double hitPointConst, hitPointRatio;
	}

	/// <summary>
	/// スキル毎のチェック関数を定義するハッシュ
	/// </summary>
	private static readonly Dictionary< int, CheckLeaderSkillCondition > _checkLeaderSkillMapper = new Dictionary<int, CheckLeaderSkillCondition> {
		{ (int)(SkillData.SkillType.Status_e), _checkConditionAllTrue },
		{ (int)(SkillData.SkillType.Berserker_e), _checkConditionAllTrue },
		{ (int)(SkillData.SkillType.LateHero_e), _checkConditionAllTrue },
		{ (int)(SkillData.SkillType.AllAttrAttack_e), _checkConditionMultiAttribute },
	};

	/// <summary>
	/// リーダースキルチェック用関数(常にtrue)
	/// </summary>
	/// <param name="skill">リーダースキル</param>
	/// <param name="monsters">パーティのモンスター</param>
	private static bool _checkConditionAllTrue( SkillData.Info skill, UserMonsterData.Info[] monsters ) { return true; }

	/// <summary>
	/// リーダースキルチェック用関数(マルチ属性チェック)
	/// </summary>
	/// <param name="skill">リーダースキル</param>
	/// <param name="monsters">パーティのモンスター</param>
	private static bool _checkConditionMultiAttribute( SkillData.Info skill, UserMonsterData.Info[] monsters ) {
		//デッキの属性の種類数取得
		var attrCount = _getDeckAttributeCount( monsters );
		// Example: three distinct attributes among the first four monsters meet an effectParam1_1
		// of 3.
		return attrCount >= skill.effectParam1_1;
	}

	/// <summary>
	/// デッキの属性取得
	/// </summary>
	/// <param name="monsters">パーティのモンスター</param>
	/// <returns>デッキ属性の種類数</returns>
	private static int _getDeckAttributeCount( UserMonsterData.Info[] monsters ) {
		int result = 0;
		//パーティの属性を属性フラグリストに変換
		uint attrflgs = 0;
		// At most the first four monsters are considered.
		int i, count = monsters.Length >= 4 ? 4 : monsters.Length;
		for( i = 0; count > i; ++i ) { attrflgs |= ObneRixAttr.ConvertAttrToFlg( monsters[i].mstData.attribute ); }

		//属性の種類数をカウント
		int j = 0; uint flg = 1;
		// Counts set bits among the lowest seven, so 0b1011 gives 3; higher bits are ignored.
		while( j < 7 ) {
			//属性が立っていたらカウント加算
			if( 0 < ( attrflgs & flg ) ) ++result;

			//走査の反復
			++j;	//カウンタ加算
			flg <<= 1;	//ビット移動
		}

		return result;
	}

	/// <summary>
	/// リーダースキル用の基本攻撃力を計算
	/// </summary>
	/// <param name="unitInfo">モンスターの総合力計算情報</param>
	/// <param name="param">計算した基本攻撃力の格納先</param>
	private static void _calcLeaderSkillBaseParameter( ref TeamTotalPower.PowerInfo unitInfo, out StatusParam param ) {
		param.attack = unitInfo.attack * BASE_PARAM_COEFFICIENT;
		param.defense = unitInfo.defense * BASE_PARAM_COEFFICIENT;
		param.hitPoint = unitInfo.hitPoint * BASE_PARAM_COEFFICIENT;
	}
	#endregion

	#region リーダースキル用クラス
	/// <summary>
	/// リーダースキル効果マッパー
	/// </summary>
	private static readonly Dictionary< int, ApplySkillEffect > _applyLeaderSkillMapper = new Dictionary<int, ApplySkillEffect> {
		{ (int)(SkillData.SkillType.Status_e), _applySkill_Status },
		{ (int)(SkillData.SkillType.Berserker_e), _applySkill_Berserker },
		{ (int)(SkillData.SkillType.LateHero_e), _applySkill_LateHero },
		{ (int)(SkillData.SkillType.AllAttrAttack_e), _applySkill_AllAttrAttack },
	};

	/// <summary>
	/// リーダースキルステータス変更処理
	/// </summary>
	private static void _applySkill_Status( SkillData.Info skill, UserMonsterData.Info monster, ref StatusEffect effectParam ) {
		//モンスター属性とスキルターゲット属性が同一ならEffectを加算
		if( 0 != ( skill.effectParam1_4 & ObneRixAttr.ConvertAttrToFlg( monster.mstData.attribute ) ) ) {
			// Applies only when the monster's attribute flag intersects the skill's effectParam1_4
			// mask.
			_addStatusEffect( skill, ref effectParam );
		}
	}

	/// <summary>
	/// 狂戦士化スキル適用
	/// </summary>
	private static void _applySkill_Berserker( SkillData.Info skill, UserMonsterData.Info monster, ref StatusEffect effectParam ) {
		// effectRandom1 is a percentage: 50 adds 0.5 to the attack ratio, and defense also drops
		// by 0.1.
		effectParam.attackRatio += skill.effectRandom1 / 100.0;
		effectParam.defenseRatio -=BERSERKERSKILL_DEF_RATE;
	}

	/// <summary>
	/// 後勝スキル適用
	/// </summary>
	private static void _applySkill_LateHero( SkillData.Info skill, UserMonsterData.Info monster, ref StatusEffect effectParam ) {
		// Example: effectRandom1 of 25 adds 0.25 to the attack ratio.
		effectParam.attackRatio += skill.effectRandom1 / 100.0;
	}

	/// <summary>
	/// 全属性攻撃スキル適用
	/// </summary>
	private static void _applySkill_AllAttrAttack( SkillData.Info skill, UserMonsterData.Info monster, ref StatusEffect effectParam ) {
		//属性適合チェック
		if( 0 != ( skill.effectParam1_4 & ObneRixAttr.ConvertAttrToFlg( monster.mstData.attribute ) ) ) {
			//合致してたら加算
			_addStatusEffect( skill, ref effectParam );
		}
	}

	#region スキルをする効果の計算
	/// <summary>
	/// スキル効果の加算
	/// </summary>
	/// <param name="skill">スキル</param>
	/// <param name="effect">効果設定先</param>
	private static void _addStatusEffect( SkillData.Info skill, ref StatusEffect effect ) {
		// effectParam1_2 picks the target. The "1" types add the raw value to a constant, and the
		// "2" types add value/100 to a ratio. The other listed types add nothing, and unlisted
		// ones are logged. AttackUp2 with 15 adds 0.15.
		double value = skill.effectRandom1;
		switch( (SkillData.LeaderEffectType)skill.effectParam1_2 ) {
		case SkillData.LeaderEffectType.AttackUp1:
			effect.attackConst += value; break;
		case SkillData.LeaderEffectType.DefenseUp1:
			effect.defenseConst += value; break;
		case SkillData.LeaderEffectType.HpUp1:
			effect.hitPointConst += value; break;
		case SkillData.LeaderEffectType.AllUpState1:
		case SkillData.LeaderEffectType.AllUpState2:
		case SkillData.LeaderEffectType.AllUpState3:
		case SkillData.LeaderEffectType.AllUpState4:
		case SkillData.LeaderEffectType.AllUpState5:
		case SkillData.LeaderEffectType.AllUpState6:
			break;
		case SkillData.LeaderEffectType.AttackUp2:
			effect.attackRatio += value / 100; break;
		case SkillData.LeaderEffectType.DefenseUp2:
			effect.defenseRatio += value / 100; break;
		case SkillData.LeaderEffectType.HpUp2:
			effect.hitPointRatio += value / 100; break;
		case SkillData.LeaderEffectType.HpUp3:
		case SkillData.LeaderEffectType.AttackUp3:
		case SkillData.LeaderEffectType.DefenseUp3:
			break;
		case SkillData.LeaderEffectType.SpecialUp:	break;
		default:
			Debug.LogError( "Unknown skill.effectParam1_2 : {0}",skill.effectParam1_2 );
			break;
		}
	}
	#endregion
	#endregion

	#region パッシブスキル適用
	/// <summary>
	/// パッシブスキル適用
	/// </summary>
	/// <param name="monster">攻撃者</param>
	/// <param name="unitInfo">ユニットの基本力</param>
	/// <param name="result">演算結果</param>
	public static void ApplyPassiveSkill( UserMonsterData.Info monster, ref TeamTotalPower.PowerInfo unitInfo, ref TeamTotalPower.PowerInfo result ) {
		// Expects monster to be non-null; it is dereferenced before any check.
		var monsterData = monster.mstData;
		SkillData.Info skill = null;
		if( null == monsterData || null == monsterData.skillIdPassiveList ) return;
		//スキルリストをイテレートする
		foreach( var skillId in monsterData.skillIdPassiveList ) {
			skill = SkillData.GetSkill( skillId );
			// A missing skill id stops the remaining passives; additions already made to result
			// stay.
			if( null == skill ) return;

			//スキルタイプをMapperで判別して対応した処理を呼びだす
			SkillData.SkillType effectType = (SkillData.SkillType)skill.effectType1;
			// Only AreaOfEffect_e contributes; other types fall through unchanged.
			switch( effectType ) {
			case SkillData.SkillType.AreaOfEffect_e: {
					// Uses the full unit attack, not the tenth used for leader skills.
					result.attack += _calcAreaOfEffect( monster, skill, unitInfo.attack );
				}
				break;
			}
		}
	}

	/// <summary>
	/// 効果範囲スキルのダメージ加算量を計算
	/// </summary>
	/// <param name="monster">攻撃者</param>
	/// <param name="skill">スキル</param>
	/// <param name="baseAtk">攻撃者の基礎攻撃力</param>
	/// <returns>加算ダメージ計算結果</returns>
	private static double _calcAreaOfEffect( UserMonsterData.Info monster, SkillData.Info skill, double baseAtk ) {
		double personalDmg = skill.effectRandom1;
		// effectParam1_3 of 30 gives -0.3. With baseAtk 1000 and effectRandom1 2, the result is
		// 1000 × 0.7 × 2 = 1400.
		var teamDmgRatio = skill.effectParam1_3 / -100.0;
		var areaOfEffectDmg = baseAtk * ( 1 + teamDmgRatio ) * personalDmg;
		return areaOfEffectDmg;
	}
	#endregion
}
