namespace AnimationOrTween
{
	/// <summary>
	/// Just a simple enable condition enum shared throughout multiple tween classes below.
	/// </summary>

	public enum EnableCondition
	{
		/// <summary>
		/// Zero means no action.
		/// </summary>
		DoNothing = 0,
		EnableThenPlay = 1,
	}
}
