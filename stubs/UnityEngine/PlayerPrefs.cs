// Stand-in for the engine's UnityEngine.PlayerPrefs (engine stand-in): kept in PlayerPrefs.json under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public class PlayerPrefsException : Exception
	{
		public PlayerPrefsException(string error) : base(error)
		{
		}
	}

	public sealed class PlayerPrefs
	{
		const string FileName = "PlayerPrefs.json";

		// type letter (i, f, s) and value as text
		static Dictionary<string, KeyValuePair<char, string>> s_Values;
		static readonly object s_Lock = new object();

		static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, FileName); }
		}

		// next use reads the file again (the host changed the folder, or a test reset)
		internal static void Unload()
		{
			lock (s_Lock)
				s_Values = null;
		}

		static Dictionary<string, KeyValuePair<char, string>> Values
		{
			get
			{
				if (s_Values == null)
					s_Values = Load();
				return s_Values;
			}
		}

		static Dictionary<string, KeyValuePair<char, string>> Load()
		{
			Dictionary<string, KeyValuePair<char, string>> d = new Dictionary<string, KeyValuePair<char, string>>();
			string path = FilePath;
			if (!File.Exists(path))
				return d;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(path, Encoding.UTF8)))
				{
					foreach (JsonProperty p in doc.RootElement.EnumerateObject())
					{
						string t = p.Value.GetProperty("t").GetString();
						string v = p.Value.GetProperty("v").GetString();
						if (!string.IsNullOrEmpty(t))
							d[p.Name] = new KeyValuePair<char, string>(t[0], v ?? string.Empty);
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogWarning("PlayerPrefs: could not read " + path + ": " + e.Message);
			}
			return d;
		}

		public static void Save()
		{
			lock (s_Lock)
			{
				if (s_Values == null)
					return;
				string path = FilePath;
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				using (MemoryStream ms = new MemoryStream())
				{
					using (Utf8JsonWriter w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
					{
						w.WriteStartObject();
						foreach (KeyValuePair<string, KeyValuePair<char, string>> kv in s_Values)
						{
							w.WriteStartObject(kv.Key);
							w.WriteString("t", kv.Value.Key.ToString());
							w.WriteString("v", kv.Value.Value);
							w.WriteEndObject();
						}
						w.WriteEndObject();
					}
					string tmp = path + ".tmp";
					File.WriteAllBytes(tmp, ms.ToArray());
					File.Move(tmp, path, true);
				}
			}
		}

		static void Set(string key, char type, string value)
		{
			// A value of any size is stored and no PlayerPrefsException is raised, unlike Unity,
			// which throws that exception when a value would pass the platform's storage limit.
			lock (s_Lock)
				Values[key] = new KeyValuePair<char, string>(type, value);
		}

		static bool TryGet(string key, char type, out string value)
		{
			lock (s_Lock)
			{
				KeyValuePair<char, string> kv;
				if (Values.TryGetValue(key, out kv) && kv.Key == type)
				{
					value = kv.Value;
					return true;
				}
			}
			value = null;
			return false;
		}

		public static void SetInt(string key, int value)
		{
			Set(key, 'i', value.ToString(CultureInfo.InvariantCulture));
		}

		public static void SetFloat(string key, float value)
		{
			Set(key, 'f', value.ToString("R", CultureInfo.InvariantCulture));
		}

		public static void SetString(string key, string value)
		{
			Set(key, 's', value ?? string.Empty);
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			string v;
			int r;
			if (TryGet(key, 'i', out v) && int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out r))
				return r;
			return defaultValue;
		}

		public static float GetFloat(string key)
		{
			return GetFloat(key, 0f);
		}

		public static float GetFloat(string key, float defaultValue)
		{
			string v;
			float r;
			if (TryGet(key, 'f', out v) && float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out r))
				return r;
			return defaultValue;
		}

		public static string GetString(string key)
		{
			return GetString(key, string.Empty);
		}

		public static string GetString(string key, string defaultValue)
		{
			string v;
			if (TryGet(key, 's', out v))
				return v;
			return defaultValue;
		}

		public static bool HasKey(string key)
		{
			lock (s_Lock)
				return Values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			lock (s_Lock)
				Values.Remove(key);
		}

		public static void DeleteAll()
		{
			lock (s_Lock)
				Values.Clear();
		}
	}
}
