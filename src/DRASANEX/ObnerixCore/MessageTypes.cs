namespace DRASANEX.ObnerixCore
{
	/// <summary>
	/// Message numbers of the puzzle views (hold panel, skill selection, matrix view). Those that
	/// stand for a core or battle message share its number.
	/// </summary>
	public enum MessageTypes
	{
		Update = ObnerixCoreMessage.Id.messageViewUpdateNext,
		MSG_HOLD_TETRAMINO_NOTIFY = ObnerixCoreMessage.Id.eIdTetriminoHeld,
		PuzzleSkillShowMinoDialog = 1132,
		MSG_NOTIFY_HOLD_STATE = 1150,
		MSG_DATA_INPUT,
		PuzzleSkillSelectMino,
		PuzzleSkillSelectChanged,
		PuzzleChangeMatrixView,
		PuzzleSpriteGenerate,
		PuzzleChangeSkillTextureMode,
		ShowMiniHopper,
	};
}
