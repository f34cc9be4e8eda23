// Stand-in for the engine's UnityEngine.AssetBundle (engine stand-in): a bundle is a zip of named assets; missing art gives placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public sealed class AssetBundleCreateRequest : AsyncOperation
	{
		internal AssetBundle m_Bundle;

		public AssetBundle assetBundle
		{
			get { return m_Bundle; }
		}
	}

	public sealed class AssetBundleRequest : AsyncOperation
	{
		internal Object m_Asset;
		internal Object[] m_AllAssets;

		public Object asset
		{
			get { return m_Asset; }
		}

		public Object[] allAssets
		{
			get { return m_AllAssets ?? (m_Asset == null ? new Object[0] : new[] { m_Asset }); }
		}
	}

	public sealed class AssetBundle : Object
	{
		// asset name (lower case, no extension) -> entry file name and bytes
		readonly Dictionary<string, KeyValuePair<string, byte[]>> m_Entries = new Dictionary<string, KeyValuePair<string, byte[]>>();
		readonly List<string> m_Order = new List<string>();
		readonly Dictionary<string, Object> m_Loaded = new Dictionary<string, Object>();
		string m_MainName;

		AssetBundle()
		{
		}

		// null when the data is not a bundle, as the engine answers for broken data
		internal static AssetBundle FromBytes(byte[] data, string sourceName)
		{
			if (data == null)
				return null;
			AssetBundle b = new AssetBundle();
			string baseName = Path.GetFileNameWithoutExtension(sourceName ?? string.Empty);
			if (baseName.EndsWith(".assetBundle", StringComparison.OrdinalIgnoreCase))
				baseName = Path.GetFileNameWithoutExtension(baseName);
			b.name = baseName;
			try
			{
				using (ZipArchive zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
				{
					foreach (ZipArchiveEntry e in zip.Entries)
					{
						if (e.FullName.EndsWith("/"))
							continue;
						string file = Path.GetFileName(e.FullName);
						string key = Path.GetFileNameWithoutExtension(file).ToLowerInvariant();
						using (Stream s = e.Open())
						using (MemoryStream ms = new MemoryStream())
						{
							s.CopyTo(ms);
							if (!b.m_Entries.ContainsKey(key))
								b.m_Order.Add(key);
							b.m_Entries[key] = new KeyValuePair<string, byte[]>(file, ms.ToArray());
						}
					}
				}
			}
			catch (InvalidDataException)
			{
				Debug.LogError("AssetBundle: the data of '" + sourceName + "' is not an asset bundle");
				return null;
			}
			// The main asset is picked by name: first an entry named like the bundle file, then
			// one named "main", then the first entry. Unity's bundle records its main asset when
			// it is built.
			string lowerBase = baseName.ToLowerInvariant();
			if (b.m_Entries.ContainsKey(lowerBase))
				b.m_MainName = lowerBase;
			else if (b.m_Entries.ContainsKey("main"))
				b.m_MainName = "main";
			else if (b.m_Order.Count > 0)
				b.m_MainName = b.m_Order[0];
			return b;
		}

		public static AssetBundleCreateRequest CreateFromMemory(byte[] binary)
		{
			AssetBundleCreateRequest r = new AssetBundleCreateRequest();
			r.m_Bundle = FromBytes(binary, null);
			// The request is already done when it is returned, while Unity completes it on a later
			// frame. The same holds for the request made in LoadFromFileAsync.
			r.SetDone();
			return r;
		}

		public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary)
		{
			return CreateFromMemory(binary);
		}

		public static AssetBundle CreateFromMemoryImmediate(byte[] binary)
		{
			return FromBytes(binary, null);
		}

		public static AssetBundle LoadFromMemory(byte[] binary)
		{
			return FromBytes(binary, null);
		}

		public static AssetBundle CreateFromFile(string path)
		{
			return LoadFromFile(path);
		}

		public static AssetBundle LoadFromFile(string path)
		{
			if (!File.Exists(path))
				return null;
			return FromBytes(File.ReadAllBytes(path), path);
		}

		public static AssetBundleCreateRequest LoadFromFileAsync(string path)
		{
			AssetBundleCreateRequest r = new AssetBundleCreateRequest();
			r.m_Bundle = LoadFromFile(path);
			r.SetDone();
			return r;
		}

		public Object mainAsset
		{
			get { return m_MainName == null ? null : Load(m_MainName, typeof(Object)); }
		}

		public bool Contains(string name)
		{
			return name != null && m_Entries.ContainsKey(Key(name));
		}

		static string Key(string name)
		{
			string n = Path.GetFileName(name.Replace('\\', '/'));
			string ext = Path.GetExtension(n);
			if (ext.Length > 0 && ext.Length <= 7)
				n = n.Substring(0, n.Length - ext.Length);
			return n.ToLowerInvariant();
		}

		public Object Load(string name)
		{
			return Load(name, typeof(Object));
		}

		public T Load<T>(string name) where T : Object
		{
			return Load(name, typeof(T)) as T;
		}

		public Object Load(string name, Type type)
		{
			if (m_Destroyed || name == null)
				return null;
			type = type ?? typeof(Object);
			string key = Key(name);
			string cacheKey = type.FullName + "|" + key;
			Object cached;
			if (m_Loaded.TryGetValue(cacheKey, out cached) && IsAlive(cached))
				return cached;
			Object result;
			KeyValuePair<string, byte[]> entry;
			if (m_Entries.TryGetValue(key, out entry) && AssetFactory.IsPrefab(Path.GetExtension(entry.Key)) && (type == typeof(Object) || typeof(Component).IsAssignableFrom(type)))
			{
				// one prefab asset whatever type it is asked as
				result = AssetFactory.FromPrefab(Load(name, typeof(GameObject)) as GameObject, type);
			}
			else if (m_Entries.ContainsKey(key))
			{
				byte[] bytes = entry.Value;
				result = AssetFactory.FromData(Path.GetFileNameWithoutExtension(entry.Key), Path.GetExtension(entry.Key), () => bytes, type);
			}
			else
			{
				// A name with no entry gives a placeholder of the asked type. Unity's bundle
				// returns null for an asset it does not contain.
				result = AssetFactory.Placeholder(Path.GetFileName(name), type);
			}
			if (result != null)
				m_Loaded[cacheKey] = result;
			return result;
		}

		public Object LoadAsset(string name)
		{
			return Load(name, typeof(Object));
		}

		public Object LoadAsset(string name, Type type)
		{
			return Load(name, type);
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			return Load(name, typeof(T)) as T;
		}

		public AssetBundleRequest LoadAsync(string name, Type type)
		{
			AssetBundleRequest r = new AssetBundleRequest();
			r.m_Asset = Load(name, type);
			r.SetDone();
			return r;
		}

		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			return LoadAsync(name, type);
		}

		public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
		{
			return LoadAsync(name, typeof(T));
		}

		public Object[] LoadAll()
		{
			return LoadAll(typeof(Object));
		}

		public Object[] LoadAll(Type type)
		{
			List<Object> list = new List<Object>();
			foreach (string key in m_Order)
			{
				Object o = Load(key, type);
				if (o != null && type.IsInstanceOfType(o))
					list.Add(o);
			}
			return list.ToArray();
		}

		public Object[] LoadAllAssets()
		{
			return LoadAll(typeof(Object));
		}

		public string[] GetAllAssetNames()
		{
			List<string> names = new List<string>();
			foreach (string key in m_Order)
				names.Add(m_Entries[key].Key);
			return names.ToArray();
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
			{
				foreach (Object o in m_Loaded.Values)
				{
					if (IsAlive(o))
						DestroyImmediate(o is Component c ? c.gameObject : o);
				}
			}
			m_Loaded.Clear();
			m_Entries.Clear();
			m_Order.Clear();
			m_Destroyed = true;
		}
	}
}
