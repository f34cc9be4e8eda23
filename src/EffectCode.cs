/// <summary>
/// スキル効果タイプ番号（SkillData.Info.effectType1）。名前の数字がそのまま値。
/// </summary>
public static class EffectCode
{
	public const int _013_Resurrection = 13;
	/// <summary>
	/// Each value equals the number in its name; gaps in the numbering are codes without a constant
	/// here.
	/// </summary>
	public const int _017_ResurrectionTension = 17;
	public const int _018_FullHPRecovery = 18;
	public const int _019_HPRecovery = 19;
	public const int _020_HPRecoveryTension = 20;
	public const int _021_ResurrectionAttackUpBuf = 21;
	public const int _038_AllHPRecovery = 38;
	public const int _039_AllHPRecovery2 = 39;
	public const int _041_LimitGaugeAllIncrease = 41;
	public const int _045_BlockLineClear = 45;
	public const int _076_IndependentCombo = 76;
	public const int _091_MPRecovery = 91;
	/// <summary>
	/// _091 and _092 share the same name after the number, so they can be told apart only by value.
	/// </summary>
	public const int _092_MPRecovery = 92;
}
