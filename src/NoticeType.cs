/// <summary>
/// チュートリアルの案内状態(SystemData.TutorialInfoのforceCombine/forceMission).
/// </summary>
public static class NoticeType
{
	/// <summary> 合成の案内 </summary>
	public enum COMBINE
	{
		INCOMPLETE	= 0,	///< 未案内
		COMPLETE	= 1,	///< 案内済み
	}

	/// <summary> ミッション(実績)の案内. AchievementTopが1→2→3→5と進めます. </summary>
	public enum MISSION
	{
		INCOMPLETE	= 1,	///< 案内を始める
		COMPLETE	= 5,	///< 案内済み(初期値)
	}
}
