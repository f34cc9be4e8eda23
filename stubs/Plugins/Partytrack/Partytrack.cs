// Stand-in for the install-tracking SDK: accepts its calls and does nothing more.
public static class Partytrack
{
	public static void start(int appId, string appKey) { }
}
