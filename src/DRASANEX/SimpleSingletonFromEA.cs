/// <summary>
/// Plain (non-component) singleton base of the engine's listeners and selectors: Get creates the
/// one instance on first use.
/// </summary>
public abstract class SimpleSingletonFromEA<T> where T : class, new()
{
	private static T sInstance = null;

	public static T Get()
	{
		if (sInstance == null)
		{
			sInstance = new T();
		}
		return sInstance;
	}
}
