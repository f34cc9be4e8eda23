namespace ObneRix
{
	/// <summary>
	/// クエストカテゴリ. The numbers are the category ids of the quest master data; 2, the special
	/// quests, is also tested as a plain number.
	/// </summary>
	public enum QuestCategory
	{
		Normal_e = 0,		// 通常クエスト
		Event_e = 1,		// イベントクエスト
		Special_e = 2,		// スペシャルクエスト(探索)
		Max_e,
	}
}
