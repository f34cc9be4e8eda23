/// <summary>
/// ローカル通知の単位
/// </summary>
public static class LocalNotificationUnit
{
	/// <summary>
	/// Repeat interval of a local notification, passed to the notification plug-in as its
	/// number. None registers a notification that fires once.
	/// </summary>
	public enum CalendarUnit
	{
		None	= 0,			// 繰り返しなし
		Day		= 1 << 4,		// 毎日
		Hour	= 1 << 5,		// 毎時
		Minute	= 1 << 6,		// 毎分
		Week	= 1 << 8,		// 毎週
	}
}
