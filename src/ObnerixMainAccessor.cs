/// <summary>
/// Static slot for one shared ObnerixMain, which ResetMain clears to null.
/// </summary>
public static class ObnerixMainAccessor
{
	private static ObnerixMain obnerixMain;

	public static ObnerixMain Main
	{
		get
		{
			return obnerixMain;
		}

		set
		{
			obnerixMain = value;
		}
	}

	public static void ResetMain()
	{
		obnerixMain = null;
	}
}
