namespace ObneRix
{
	/// <summary>
	/// クエストカテゴリ. The numbers are the category ids of the quest master data; 1, the normal
	/// quests, and 2, the special quests, are also used as plain numbers.
	/// </summary>
	public enum QuestCategory
	{
		Normal_e = 1,		// 通常クエスト
		Special_e = 2,		// スペシャルクエスト(探索)
		Event_e = 3,		// イベントクエスト
		Max_e,
	}
}
