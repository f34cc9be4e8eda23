namespace DRASANEX.Quest.Data
{
	/// <summary>
	/// How a PvP arena counts points (QuestParam.PvPPointType).
	/// </summary>
	public enum PvpPoint
	{
		Normal = 0,		// 通常
		Training = 1,	// ランキング無し
	}
}
