// Stand-in for the engine's UnityEngine.SystemInfo, Profiler and Handheld (engine stand-in): answers from this machine.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public sealed class SystemInfo
	{
		static string s_UniqueId;

		static string ReadFirstLine(string path)
		{
			try
			{
				if (File.Exists(path))
				{
					string s = File.ReadAllText(path).Trim();
					if (s.Length > 0)
						return s;
				}
			}
			catch (Exception)
			{
			}
			return null;
		}

		public static string deviceModel
		{
			get { return ReadFirstLine("/sys/devices/virtual/dmi/id/product_name") ?? "PC"; }
		}

		public static string deviceName
		{
			get { return Environment.MachineName; }
		}

		public static string deviceUniqueIdentifier
		{
			get
			{
				if (s_UniqueId == null)
				{
					string seed = ReadFirstLine("/etc/machine-id") ?? Environment.MachineName;
					byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(seed));
					StringBuilder sb = new StringBuilder();
					foreach (byte b in hash)
						sb.Append(b.ToString("x2"));
					s_UniqueId = sb.ToString();
				}
				return s_UniqueId;
			}
		}

		public static string operatingSystem
		{
			get { return RuntimeInformation.OSDescription; }
		}

		public static int processorCount
		{
			get { return Environment.ProcessorCount; }
		}

		public static string processorType
		{
			get { return RuntimeInformation.ProcessArchitecture.ToString(); }
		}

		// megabytes
		public static int systemMemorySize
		{
			// This is the memory the .NET garbage collector may use, which a container limit can
			// lower, not the physical RAM Unity reports.
			get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
		}

		public static int graphicsMemorySize
		{
			get { return 0; }
		}

		public static string graphicsDeviceName
		{
			get { return "Null Device"; }
		}

		public static bool supportsImageEffects
		{
			get { return false; }
		}
	}

	public sealed class Profiler
	{
		public static bool enabled { get; set; }

		// bytes of the managed heap in use
		public static uint usedHeapSize
		{
			get { return (uint)Math.Min(GC.GetTotalMemory(false), uint.MaxValue); }
		}

		public static uint GetTotalAllocatedMemory()
		{
			return (uint)Math.Min(GC.GetTotalMemory(false), uint.MaxValue);
		}

		public static uint GetTotalReservedMemory()
		{
			return (uint)Math.Min(GC.GetGCMemoryInfo().HeapSizeBytes, uint.MaxValue);
		}

		public static uint GetMonoUsedSize()
		{
			return usedHeapSize;
		}

		public static uint GetMonoHeapSize()
		{
			return GetTotalReservedMemory();
		}

		/// <summary>
		/// Both sample methods are empty here, so nothing is recorded; in Unity they mark a named
		/// profiler sample in development builds.
		/// </summary>
		public static void BeginSample(string name)
		{
		}

		public static void EndSample()
		{
		}
	}

	public sealed class Handheld
	{
		/// <summary>How many times Vibrate was called (a device would buzz).</summary>
		internal static int s_Vibrations;

		public static void Vibrate()
		{
			s_Vibrations++;
		}
	}

	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32,
		DontSave = 52,
		HideAndDontSave = 61,
	}

	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1,
	}

	public class UnityException : Exception
	{
		public UnityException()
		{
		}

		public UnityException(string message) : base(message)
		{
		}

		public UnityException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	public class MissingReferenceException : Exception
	{
		public MissingReferenceException()
		{
		}

		public MissingReferenceException(string message) : base(message)
		{
		}
	}
}
