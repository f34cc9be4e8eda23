namespace Resource.Font
{
	/// <summary>
	/// Index into the fonts that ResourceManager loads, in the order of its font table.
	/// </summary>
	public enum Type
	{
		Normal_e = 0,	// 28ptフォントを22pt相当で使用
		Normal28_e,		// 28ptフォント(等倍)
		Mode48_e,		// 48ptフォント
	}
}
