// Stand-in for the game's native plug-in bridge (device side): answers from this machine; calls that only act on a device do nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static partial class PluginInterface
{
	static bool awoken;
	static string deviceId;
	static readonly Dictionary<string, bool> preferences = new Dictionary<string, bool>();

	/// <summary>Folder of the stand-in's own files (device id, preferences): a "device" folder beside the app's data.</summary>
	static string DeviceDir
	{
		get
		{
			string dir = Path.Combine(Application.persistentDataPath, "device");
			Directory.CreateDirectory(dir);
			return dir;
		}
	}

	public static void Awake()
	{
		if (awoken)
		{
			return;
		}
		awoken = true;
		LoadPreferences();
	}

	// ----------------------------------------------------------------
	// Device and app

	public static void SetImmersiveSticky() { }

	public static void ClearShowWhenLockedFlags() { }

	public static void UncaughtException() { }

	public static void GotoHome() { }

	public static void LaunchAppStore(string appId) { }

	public static void SetClipboardString(string label, string text)
	{
		clipboard = text;
	}

	/// <summary>What SetClipboardString copied last.</summary>
	public static string clipboard { get; private set; }

	public static string GetDeviceName()
	{
		return "Headless " + Environment.OSVersion.Platform;
	}

	public static string GetAppVersion()
	{
		return Application.version;
	}

	/// <summary>This app's package name (the one its push set-up is made for).</summary>
	public static string bundleId = ObneRix.Constant.validPushList[0];

	public static string GetBundleId()
	{
		return bundleId;
	}

	/// <summary>An id for this installation, made once and kept in a file.</summary>
	public static string GetDeviceId()
	{
		if (deviceId != null)
		{
			return deviceId;
		}
		string path = Path.Combine(DeviceDir, "device_id.txt");
		if (File.Exists(path))
		{
			deviceId = File.ReadAllText(path).Trim();
		}
		if (string.IsNullOrEmpty(deviceId))
		{
			deviceId = Guid.NewGuid().ToString("N");
			File.WriteAllText(path, deviceId);
		}
		return deviceId;
	}

	public static string GetLocale()
	{
		return "ja_JP";
	}

	public static bool IsNetworkReachable() { return true; }

	public static bool IsNetworkReachableWiFi() { return true; }

	public static bool IsNetworkReachableMobile() { return false; }

	/// <summary>The stand-in pins no certificates: the game server stand-in on loopback answers with its own.</summary>
	public static void VerifySSL(string url, byte[][] publicKeys, bool check, bool skipRootCheck) { }

	public static long GetTaskInfo_MemoryUsage()
	{
		return GC.GetTotalMemory(false);
	}

	public static string GetFilesDirPath()
	{
		return Application.persistentDataPath;
	}

	public static string GetCacheDirPath()
	{
		return Application.temporaryCachePath;
	}

	public static string GetTmpDirPath()
	{
		string dir = Path.Combine(Application.temporaryCachePath, "tmp");
		Directory.CreateDirectory(dir);
		return dir;
	}

	public static ulong GetStorageFreeSpace(string path)
	{
		try
		{
			DriveInfo drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path)));
			return (ulong)drive.AvailableFreeSpace;
		}
		catch (Exception)
		{
			return 0;
		}
	}

	// ----------------------------------------------------------------
	// Preferences (kept in a file)

	public static void SetPreference_Bool(string key, bool value)
	{
		Awake();
		preferences[key] = value;
		SavePreferences();
	}

	public static bool GetPreference_Bool(string key)
	{
		Awake();
		bool v;
		return preferences.TryGetValue(key, out v) && v;
	}

	static void LoadPreferences()
	{
		string path = Path.Combine(DeviceDir, "preferences.txt");
		if (!File.Exists(path))
		{
			return;
		}
		foreach (string line in File.ReadAllLines(path))
		{
			int i = line.IndexOf('=');
			if (i > 0)
			{
				preferences[line.Substring(0, i)] = line.Substring(i + 1) == "1";
			}
		}
	}

	static void SavePreferences()
	{
		List<string> lines = new List<string>();
		foreach (KeyValuePair<string, bool> pair in preferences)
		{
			lines.Add(pair.Key + "=" + (pair.Value ? "1" : "0"));
		}
		File.WriteAllLines(Path.Combine(DeviceDir, "preferences.txt"), lines.ToArray());
	}

	// ----------------------------------------------------------------
	// Device music player (none on this machine)

	public static void InitializeiPodMusic(string objectName, string methodName) { }

	public static bool IsiPodMusicPlaying() { return false; }

	public static double GetiPodMusicPlaybackTime() { return 0; }

	public static void iPodMusicPause() { }

	// ----------------------------------------------------------------
	// Utilities

	/// <summary>MD5 of the bytes as lower-case hex.</summary>
	public static string CalcMD5(byte[] bytes)
	{
		using (MD5 md5 = MD5.Create())
		{
			byte[] hash = md5.ComputeHash(bytes ?? new byte[0]);
			StringBuilder sb = new StringBuilder(hash.Length * 2);
			foreach (byte b in hash)
			{
				sb.Append(b.ToString("x2"));
			}
			return sb.ToString();
		}
	}

	/// <summary>Gzip-compresses inSize bytes of src into dst; the compressed size, or -1 if dst is too small.</summary>
	public static int GZDeflate(byte[] dst, byte[] src, int inSize, int level)
	{
		CompressionLevel cl = level <= 0 ? CompressionLevel.NoCompression : (level < 6 ? CompressionLevel.Fastest : CompressionLevel.Optimal);
		MemoryStream ms = new MemoryStream();
		using (GZipStream gz = new GZipStream(ms, cl, true))
		{
			gz.Write(src, 0, inSize);
		}
		if (ms.Length > dst.Length)
		{
			return -1;
		}
		ms.Position = 0;
		return ms.Read(dst, 0, (int)ms.Length);
	}

	/// <summary>Inflates gzip (isGzip) or zlib data into dst; the number of bytes written, or -1 on bad data.</summary>
	public static int GZInflate(byte[] dst, byte[] src, int inSize, bool isGzip)
	{
		try
		{
			MemoryStream input = new MemoryStream(src, 0, inSize);
			Stream z = isGzip ? (Stream)new GZipStream(input, CompressionMode.Decompress) : new ZLibStream(input, CompressionMode.Decompress);
			using (z)
			{
				int total = 0;
				int r;
				while (total < dst.Length && (r = z.Read(dst, total, dst.Length - total)) > 0)
				{
					total += r;
				}
				return total;
			}
		}
		catch (InvalidDataException)
		{
			return -1;
		}
	}
}
