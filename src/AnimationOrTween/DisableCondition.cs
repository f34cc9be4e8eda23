namespace AnimationOrTween
{
	/// <summary>
	/// Just a simple disable condition enum shared throughout multiple tween classes below.
	/// </summary>

	public enum DisableCondition
	{
		/// <summary>
		/// The sign ties disabling to the reverse or forward direction.
		/// </summary>
		DisableAfterReverse = -1,
		DoNotDisable = 0,
		DisableAfterForward = 1,
	}
}
