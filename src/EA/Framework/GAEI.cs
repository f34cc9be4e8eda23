namespace EA.Framework
{
	/// <summary>
	/// Game action event ids the battle and quest scenes send to the puzzle engine and its
	/// falling states (the numbers follow ObnerixMessage's).
	/// </summary>
	public enum GAEI
	{
		BATL_ObnerixCore_SetPause = 1147,			// the battle pauses the engine
		QUEST_ObnerixCore_SetMinoMoving = 1148,		// swipe control takes over the piece
		QUEST_ObnerixCore_StoreMinoMove = 1149,		// one-touch control keeps the piece's moves
		QUEST_ObnerixCore_setForcedSoftDrop = 1162,	// MessageParam<bool>: soft drop held by swipe control
	}
}
