namespace DRASANEX.ObnerixQuest
{
	/// <summary>
	/// Builds the single-player quest engine with the same parts as the co-op one.
	/// </summary>
	public class QuestEngineBuilder : CoopEngineBuilder
	{
		protected override QuestEngine CreateEngine()
		{
			return new QuestEngine();
		}
	}
}
