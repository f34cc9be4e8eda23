namespace DRASANEX.ObnerixCore
{
	/// <summary>
	/// Inputs the puzzle's screen parts send (MessageTypes.MSG_DATA_INPUT with the input's id);
	/// each id is the engine input message it stands for.
	/// </summary>
	public class DataInput
	{
		public enum InputID
		{
			EID_HOLD_PIECE = ObnerixCoreMessage.Id.eIdInputHold,
		}
	}

	/// <summary>
	/// Parts of the puzzle screen ObnerixMain tells its views to update (CommonBaseView.Update).
	/// </summary>
	public enum GameParts
	{
		Matrix = 0,
		TetriminoQueue,
		TetriminoHold,
	}

	/// <summary>
	/// Messages of the flying block sprites: a sprite's attack block reached the field (shown
	/// as a puzzle skill effect at the cell).
	/// </summary>
	public static class ObnerixCmd
	{
		public const ObnerixCoreMessage.Id skillAttack = ObnerixCoreMessage.Id.eIdPuzzleSkillEffect;
	}

	/// <summary>
	/// Effect kinds of the blocks' reactions (PuzzleSkillEffectInfo.skillType), after the
	/// sprite kinds of MinoSpriteManager.Type: a block added to the field.
	/// </summary>
	public static class ObnerixReactionEffect
	{
		public enum Xor
		{
			Add = MinoSpriteManager.Type.Break + 1,
		}
	}
}
