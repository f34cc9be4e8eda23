// Stand-in for the device's push and local notifications behind PluginInterface: hands back a token and keeps scheduled notifications in a list.
using System.Collections.Generic;
using System.Text;

public static partial class PluginInterface
{
	/// <summary>A local notification as the device plug-in takes it.</summary>
	public class AndroidNotification
	{
		public int id;
		public string tag;
		public long alarmEpochTime;
		public string title;
		public string message;
		public bool sound;
		public string data;
		public int repeatInterval;
	}

	static readonly List<AndroidNotification> scheduledNotifications = new List<AndroidNotification>();
	static readonly List<AndroidNotification> receivedNotifications = new List<AndroidNotification>();
	static bool remoteNotificationSetup;

	/// <summary>The notifications scheduled now (for tests and the host).</summary>
	public static List<AndroidNotification> ScheduledNotifications
	{
		get { return new List<AndroidNotification>(scheduledNotifications); }
	}

	public static void SetupRemoteNotification()
	{
		remoteNotificationSetup = true;
	}

	public static void ReleaseRemoteNotification()
	{
		remoteNotificationSetup = false;
	}

	/// <summary>The push token: derived from this installation's id once remote notifications are set up.</summary>
	public static byte[] GetDeviceToken()
	{
		if (!remoteNotificationSetup)
		{
			return null;
		}
		return Encoding.UTF8.GetBytes("token-" + GetDeviceId());
	}

	public static void ScheduleLocalNotification(AndroidNotification param)
	{
		if (param == null)
		{
			return;
		}
		scheduledNotifications.RemoveAll(n => n.id == param.id && n.tag == param.tag);
		scheduledNotifications.Add(param);
		// logged, so the host's output shows what is scheduled
		UnityEngine.Debug.Log("local notification scheduled: " + param.tag + " " + param.data);
	}

	public static void CancelLocalNotification(string key, int keyId)
	{
		scheduledNotifications.RemoveAll(n => n.id == keyId && n.tag == key);
	}

	public static void CancelAllLocalNotifications(int[] keyIds)
	{
		if (keyIds == null)
		{
			return;
		}
		scheduledNotifications.RemoveAll(n => System.Array.IndexOf(keyIds, n.id) >= 0);
	}

	/// <summary>Clears the notifications already delivered.</summary>
	public static void ClearLocalNotifications()
	{
		receivedNotifications.Clear();
	}

	public static bool CheckScheduledNotification(string key, int keyId)
	{
		return scheduledNotifications.Exists(n => n.id == keyId && n.tag == key);
	}

	public static bool CheckReceivedNotification(string key, int keyId)
	{
		return receivedNotifications.Exists(n => n.id == keyId && n.tag == key);
	}

	public static string GetScheduledNotificationData(string key, int keyId)
	{
		AndroidNotification n = scheduledNotifications.Find(x => x.id == keyId && x.tag == key);
		return n != null ? n.data : string.Empty;
	}
}

