/// <summary>
/// The game's log front. It takes a format with arguments, and it is in the global namespace, so
/// it is used in place of UnityEngine.Debug throughout the game's code. A message given without
/// arguments is written as it is, braces included.
/// </summary>
public static class Debug
{
	public static bool isDebugBuild
	{
		get { return UnityEngine.Debug.isDebugBuild; }
	}

	public static void Log(object message)
	{
		UnityEngine.Debug.Log(message);
	}

	public static void Log(string format, params object[] args)
	{
		UnityEngine.Debug.Log(makeText(format, args));
	}

	public static void LogWarning(object message)
	{
		UnityEngine.Debug.LogWarning(message);
	}

	public static void LogWarning(string format, params object[] args)
	{
		UnityEngine.Debug.LogWarning(makeText(format, args));
	}

	public static void LogError(object message)
	{
		UnityEngine.Debug.LogError(message);
	}

	public static void LogError(string format, params object[] args)
	{
		UnityEngine.Debug.LogError(makeText(format, args));
	}

	public static void Assert(bool condition)
	{
		UnityEngine.Debug.Assert(condition);
	}

	public static void Assert(bool condition, string message)
	{
		UnityEngine.Debug.Assert(condition, message);
	}

	public static void Break()
	{
		UnityEngine.Debug.Break();
	}

	private static string makeText(string format, object[] args)
	{
		if (null == format || null == args || 0 == args.Length)
		{
			return format;
		}
		try
		{
			return string.Format(format, args);
		}
		catch (System.FormatException)
		{
			// A format the arguments do not fit is written with the arguments after it.
			return format + " [" + string.Join(", ", System.Array.ConvertAll(args, a => null == a ? "null" : a.ToString())) + "]";
		}
	}
}
