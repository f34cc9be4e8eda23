namespace DRASANEX.ObnerixQuest
{
	/// <summary>
	/// Builds the Wi-Fi battle engine with the same parts as the co-op one.
	/// </summary>
	public class WiFiEngineBuilder : CoopEngineBuilder
	{
		protected override QuestEngine CreateEngine()
		{
			return new WiFiEngine();
		}

		/// <summary>
		/// The Wi-Fi scene keeps the engine as a quest engine, ready (as a reset game is) until the battle starts
		/// it: the lobby's time limit counts down from that start (NetWiFiObject).
		/// </summary>
		public new QuestEngine Build(DRASANEX.ObnerixCore.GameSession gameSession, int columns, int rows, int numberOfCoins, bool arePowerUpFree)
		{
			QuestEngine engine = (QuestEngine)base.Build(gameSession, columns, rows, numberOfCoins, arePowerUpFree);
			engine.SetState(DRASANEX.ObnerixCore.ObnerixCore.State.stateReady);
			return engine;
		}
	}
}
