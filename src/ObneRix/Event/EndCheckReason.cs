namespace ObneRix.Event
{
	/// <summary>
	/// Why an event target (raid boss, arena) can no longer be entered.
	/// </summary>
	public enum EndCheckReason
	{
		none_e		= 0,	// 参加可能
		timeout_e	,		// 時間切れ
		finished_e	,		// 終了済み(討伐済み)
	}
}
