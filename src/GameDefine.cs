/// <summary>
/// ゲーム全体の定義.
/// </summary>
public static class GameDefine
{
	/// <summary>
	/// ゲームのレイヤー番号.
	/// </summary>
	public enum GameLayer
	{
		SystemUI	= 8,	//!< UI(GUI Rootと同じ)
		Monster		= 9,	//!< モンスター
	}
}
