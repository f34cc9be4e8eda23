namespace DRASANEX.ObnerixQuest
{
	/// <summary>
	/// Messages between the quest engine, the battle scene and ObnerixMain. The numbers are the
	/// ones ObnerixMain registers for (RegisterMessageToHandle) and the ones sent by number.
	/// </summary>
	public enum ObnerixMessage
	{
		GroundTetrimino = 1025,
		RequestAppearTetrimino = 1026,
		LockCurrentTetrimino = 1056,
		Rotate180 = 1062,
		ChangeTouchable = 1086,
		ChangeSkillMode = 1091,
		TopOutAttack = 1118,
		BattleTimeUp = 1119,
		BattleTimeUpAttackEnd = 1120,
		ShortenFallingSpeed = 1122,
		RaidEscape = 1127,
		BattleTimeUpNoStack = 1128,
		ChangeContinueTimerLimit = 1130,
		RecievePenaltyMino = 1134,
		AutoSendPenaltyMino = 1135,
		ExecPenaltyMino = 1136,
		ClearPenaltyMino = 1137,
		ChangeTargetPenaltyMino = 1138,
		OffsetPenaltyMino = 1139,
		FlashCycleEffect = 1140,
		QueueChanged = 1141,
		HoldEnter = 1142,
		MinoReset = 1143,
		OneInputFreeze = 1144,
		DrawPauseScreen = 1145,
		ClockPauseButton = 1146,
	};

	/// <summary>
	/// Stack attack release requests (the player's own, and the co-op one with its stack data).
	/// In co-op the report (AttackStackAttackCoop) comes first; once every player has reported,
	/// ObnerixMainCoop.SetStackData sends 1088 for the attack itself.
	/// </summary>
	public enum ObnerixSkillMessage
	{
		AttackStackAttack1 = 1088,
		AttackStackAttackCoop = 1090,
	};

	/// <summary>
	/// Battle scene notices to ObnerixMain.
	/// </summary>
	public enum BattleMessage
	{
		ReliveBlockDisp = 1129,
		TutorialPause = 1131,
		QuestMinoCrashDialog = 1132,
		FieldSize = 1133,
	};
}

namespace DRASANEX.ObnerixQuest
{
	/// <summary>
	/// Messages the puzzle skills send to the views: an effect to show (the same number as the
	/// core's puzzle skill effect) and the hold lock (the hold panel's hold state notice, true
	/// while holding is blocked).
	/// </summary>
	public enum QuestMessage
	{
		PuzzleSkillEffectRequest = DRASANEX.ObnerixCore.ObnerixCoreMessage.Id.eIdPuzzleSkillEffect,
		SetBlockHold = DRASANEX.ObnerixCore.MessageTypes.MSG_NOTIFY_HOLD_STATE,
	}
}
