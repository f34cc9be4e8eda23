namespace ObneRix.Event
{
	/// <summary>
	/// イベント種別 (EventInfo.eventType). The groups follow EventCommon: boss events are 1 and 3,
	/// point events 2 and 4, PvP events 5 to 7, and 1, 2, 5 and 7 have a ranking. The names are
	/// also part of text keys such as "infoRank_" + name.
	/// </summary>
	public enum EventType
	{
		None			= 0,	// イベントなし
		Raid			= 1,	// ボスイベント(ランキングあり)
		Point			= 2,	// ポイントイベント(ランキングあり)
		RaidNoRanking	= 3,	// ボスイベント(ランキングなし)
		PointNoRanking	= 4,	// ポイントイベント(ランキングなし)
		PvP				= 5,	// PvPイベント(ランキングあり)
		PvPNoRanking	= 6,	// PvPイベント(ランキングなし)
		PvPArena		= 7,	// PvPイベント(アリーナ別ランキング)
	}
}
