namespace DRASANEX.ObnerixQuest
{
	/// <summary>
	/// How PuzzleSkillManager drives a skill: the slot it is kept in and when it counts down.
	/// </summary>
	public enum PuzzleSkillGroup
	{
		Invalid = -1,
		OneTime,	// 使ったらすぐ消える
		TurnBased,	// ライン消去の手番で数える
		Field,		// フィールドの大きさを変える
		Locked,		// 配置で発動する
		Queue,		// ネクストが変わる
		Enemy,		// 敵スキル、落下ごとに数える
		Eliminated,	// 消したときに発動する
		Generate,	// 次テトリミノが変わる
	}
}
