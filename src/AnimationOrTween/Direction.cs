namespace AnimationOrTween
{
	/// <summary>
	/// Just a simple direction enum shared throughout multiple tween classes below.
	/// </summary>

	public enum Direction
	{
		/// <summary>
		/// The sign gives the direction and zero means toggle.
		/// </summary>
		Reverse = -1,
		Toggle = 0,
		Forward = 1,
	}
}
