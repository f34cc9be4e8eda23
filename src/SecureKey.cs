/******************************************************************************/
/**
 * Securekeyクラス
 */
public class SecureKey
{
	/// ビルド、または開発区別キー
	public const uint Instance_SBK_IsDebugBuild = 644030050u;

	// デバッグマネージャ表示キー
	public const uint Configure_SBK_EnableDebugManager = 861777608u;

	// デバッグコマンド表示キー
	public const uint Configure_SBK_EnableDebugCommand = 497437803u;

	// ヒーローのHP
	public const uint BattleQuest_SVK_HeroHp = 1335085344u;

	/// ユーザー攻撃力
	public const uint BattleQuest_SVK_UserAttack = 1408642808u;

	/// ユーザー防御力
	public const uint BattleQuest_SVK_UserDefense = 4036249449u;

	/// ユーザーHP
	public const uint BattleQuest_SVK_UserHp = 878323969u;

	// 全敵HP
	public const uint BattleQuest_SVK_AllEnemyHp = 706379037u;

	// AnalyticsManager
	public const uint AnalyticsManager_SVK = 3195055016u;

	// TeamTotalPower
	public const uint TeamTotalPower_SVK = 2351123340u;
}
