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
		/// The Wi-Fi scene keeps the engine as a quest engine.
		/// </summary>
		public new QuestEngine Build(DRASANEX.ObnerixCore.GameSession gameSession, int columns, int rows, int numberOfCoins, bool arePowerUpFree)
		{
			return (QuestEngine)base.Build(gameSession, columns, rows, numberOfCoins, arePowerUpFree);
		}
	}
}
