/// <summary>
/// UILayoutBuilder のパーツ定義で使う横方向の基準. 値は int の引数(depth)へそのまま渡ります.
/// </summary>
public static class AlignX
{
	public const int Left = 0;		// 左寄せ(奥行き0)
}

/// <summary>
/// UILayoutBuilder のパーツ定義で使う縦方向の基準. 値は int の引数(アトラス番号)へそのまま渡ります.
/// </summary>
public static class AlignY
{
	public const int Top = 0;		// 上寄せ(先頭のアトラス)
}
