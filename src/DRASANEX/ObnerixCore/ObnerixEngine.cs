namespace DRASANEX.ObnerixCore
{
	/// <summary>
	/// What a builder hands out and a controller drives: one Process per frame, game actions
	/// (ObnerixCoreMessage ids) and the status queries.
	/// </summary>
	public abstract class ObnerixEngine : IGameActionReceiver
	{
		public abstract void Process(int totalTimeMs, int deltaTimeMs);

		public abstract bool CanHandleGameAction(uint messageId);
		public abstract bool HandleGameAction(uint messageId, object pMessage);

		public abstract void OnAction(IEngineAction action);

		public abstract int GetGameStatus();
		public abstract bool IsGameOver();
		public abstract bool IsReady();
		public abstract bool IsUsingSkill();
	}
}
