// Test support: the save folder as the game sets it up, and the save files read and written through DataCache's own calls.
using System.IO;
using UnityEngine;

namespace Tests.Data
{
	public sealed class SaveFiles : DataCache
	{
		/// <summary>
		/// A fresh engine with its own save folder; FileManager picks its folders again, as on an
		/// Android device.
		/// </summary>
		public static string Fresh()
		{
			Tests.Support.Frames.Fresh();
			EngineHost.Platform = RuntimePlatform.Android;
			Singleton<FileManager>.GetInstance().Awake();
			return Singleton<FileManager>.GetInstance().DocumentPath;
		}

		public static string Doc(string name)
		{
			return Singleton<FileManager>.GetInstance().DocumentPath + name;
		}

		/// <summary>Writes obj in the save format an older version of the game wrote.</summary>
		public static bool Write(string filename, string version, object obj, bool useBackup, TargetDir dir = TargetDir.Document_e)
		{
			return dataSave(filename, version, obj, dir, useBackup);
		}

		/// <summary>Reads a save file back: its version text and the object it holds.</summary>
		public static object Read(string filename, out string version)
		{
			SaveData data = dataLoad(filename, TargetDir.Document_e);
			version = (data != null) ? data.version : null;
			return (data != null) ? deserialize(data.data) : null;
		}

		/// <summary>Flips one byte of the stored data, as a broken write would.</summary>
		public static void Damage(string name)
		{
			byte[] bytes = File.ReadAllBytes(Doc(name));
			bytes[bytes.Length - 1] ^= 0x5A;
			File.WriteAllBytes(Doc(name), bytes);
		}
	}
}
