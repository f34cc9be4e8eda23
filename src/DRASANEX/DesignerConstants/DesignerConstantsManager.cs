namespace DRASANEX.DesignerConstants
{
	/// <summary>
	/// Tuning values of the puzzle controls (hold, one-touch choices and timings), one shared set.
	/// </summary>
	public class DesignerConstantsManager
	{
		private static DesignerConstantsManager sInstance = null;

		private bool mOneTouchTimeLimitEnabled = true;

		public static DesignerConstantsManager Get()
		{
			if (sInstance == null)
			{
				sInstance = new DesignerConstantsManager();
			}
			return sInstance;
		}

		/// <summary>
		/// A hold is allowed once per piece.
		/// </summary>
		public bool GetAllowInfiniteHolds()
		{
			return false;
		}

		/// <summary>
		/// Number of landing positions offered at once in one-touch play.
		/// </summary>
		public int GetOneTouchChoiceQuantity()
		{
			return 3;
		}

		/// <summary>
		/// Falling time per row, in ms, of a one-touch piece.
		/// </summary>
		public int GetOneTouchDropTimer()
		{
			return 1000;
		}

		public bool GetOneTouchTimeLimitEnabled()
		{
			return mOneTouchTimeLimitEnabled;
		}

		public void SetOneTouchTimeLimitEnabled(bool isEnabled)
		{
			mOneTouchTimeLimitEnabled = isEnabled;
		}

		/// <summary>
		/// Time, in ms, to choose a position in one-touch play; faster levels give less time,
		/// never under two seconds.
		/// </summary>
		public int GetOneInputTimeToSelectPositionMs(int speedLevel)
		{
			int timeMs = 10000 - (speedLevel * 500);
			return (timeMs < 2000) ? 2000 : timeMs;
		}

		/// <summary>
		/// Time, in ms, of one path step while the AI plays.
		/// </summary>
		public int GetMarathonAIPowerUpPlaySpeed()
		{
			return 50;
		}

		/// <summary>
		/// A recycle made with less than this share (percent) of the choice time left gives the
		/// time back, at most GetOneInputRecycleAntiAbuseMaxAmount times.
		/// </summary>
		public int GetOneInputRecycleMinimumTimePercentage()
		{
			return 30;
		}

		public int GetOneInputRecycleAntiAbuseMaxAmount()
		{
			return 3;
		}
	}
}
