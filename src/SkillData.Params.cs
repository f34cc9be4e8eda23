/// <summary>
/// Meanings of the skill parameters that the battle and the team power read.
/// </summary>
public partial class SkillData
{
	/// <summary>
	/// Info.effectParam1_2 of a status leader skill: 1 to 9 add a flat value, 10 to 15 a rate
	/// (1/10 attack, 2/11 defense, 3/12 max HP, 4/13 avoid, 5/14 heal, 6/15 HP, 7 exp, 8 gold,
	/// 9 drop), 16 the mino fall. Only attack, defense and max HP count for the team power.
	/// </summary>
	public enum LeaderEffectType
	{
		AttackUp1		= 1,	// 攻撃力(実数)
		DefenseUp1		= 2,	// 防御力(実数)
		HpUp1			= 3,	// 最大HP(実数)
		AllUpState1		= 4,	// 回避(実数)
		AllUpState2		= 5,	// 回復(実数)
		AllUpState3		= 6,	// HP(実数)
		AllUpState4		= 7,	// 獲得経験値
		AllUpState5		= 8,	// 獲得ゴールド
		AllUpState6		= 9,	// ドロップ
		AttackUp2		= 10,	// 攻撃力(割合)
		DefenseUp2		= 11,	// 防御力(割合)
		HpUp2			= 12,	// 最大HP(割合)
		HpUp3			= 13,	// 回避(割合)
		AttackUp3		= 14,	// 回復(割合)
		DefenseUp3		= 15,	// HP(割合)
		SpecialUp		= 16,	// ミノ落下
	}

	/// <summary>
	/// Info.effectParam1_2 of a recovery: a flat amount or a percentage of the max HP.
	/// </summary>
	public enum EffectValueType
	{
		Digit	= 6,	// 実数
		Percent	= 15,	// パーセンテージ
	}

	/// <summary>
	/// スキルの対象範囲 (BattleQuest.skillTargetType)
	/// </summary>
	public enum TargetType
	{
		SIMPLE_e	= 0,	// 単体
		RANGE_e		= 1,	// 全体
	}
}
