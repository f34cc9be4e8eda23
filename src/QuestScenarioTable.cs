/// <summary>
/// クエストのシナリオ(会話)の種類. シナリオのテキストキー("クエスト-ミッション-ステージ-種類")の種類の番号です.
/// </summary>
public static class QuestScenarioTable
{
	/// <summary>
	/// These values become the kind number inside a scenario text key, so changing one changes
	/// which text is looked up.
	/// </summary>
	public enum ScenarioKind
	{
		StartScenario	= 0,	///< ステージ開始(カウントダウンの前)
		EndScenario		= 1,	///< ステージクリア
		FirstScenario	= 2,	///< クエストの冒頭(最初のステージの前)
	}
}
