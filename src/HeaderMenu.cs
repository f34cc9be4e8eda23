/// <summary>
/// メニュー上部(タイトルバー)から閉じたときの終了コード.
/// </summary>
public static class HeaderMenu
{
	/// <summary>
	/// The values are set explicitly and are not consecutive: Return_e is 7, not 1.
	/// </summary>
	public enum CloseType
	{
		Back_e		= 0,	///< 直前のメニュー(ホーム)へ
		Return_e	= 7,	///< 中間地点(クエスト選択)へ
	}
}
