/// <summary>
/// 合成の種類を選ぶダイアログ("combineSelect")のボタン番号.
/// </summary>
public static class CombineSelectDialog
{
	/// <summary>
	/// Each member's value is the button number, so the values must stay as written.
	/// </summary>
	public enum Selection
	{
		Normal_e	= 0,	///< 通常合成
		Evolution_e	= 1,	///< 進化合成
		Material_e	= 2,	///< 素材進化
	}
}
