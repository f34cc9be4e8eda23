namespace ObneRix
{
	/// <summary>
	/// クエストカテゴリ. The numbers are the category ids that the quest master data uses.
	/// </summary>
	public enum QuestCategory
	{
		Normal_e = 0,		// 通常クエスト
		Special_e,			// スペシャルクエスト
		Event_e,			// イベントクエスト
		Max_e,
	}
}
