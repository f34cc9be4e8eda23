// Stand-in for the engine's UnityEngine.Resources and TextAsset (engine stand-in): assets read from the folder the host names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		internal byte[] m_Bytes;
		string m_Text;

		public TextAsset() : this(new byte[0])
		{
		}

		public TextAsset(string text)
		{
			m_Text = text ?? string.Empty;
			m_Bytes = Encoding.UTF8.GetBytes(m_Text);
		}

		internal TextAsset(byte[] bytes)
		{
			m_Bytes = bytes ?? new byte[0];
		}

		public string text
		{
			get
			{
				if (m_Text == null)
				{
					byte[] b = m_Bytes;
					if (b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF)
						m_Text = Encoding.UTF8.GetString(b, 3, b.Length - 3);
					else
						m_Text = Encoding.UTF8.GetString(b);
				}
				return m_Text;
			}
		}

		public byte[] bytes
		{
			get { return m_Bytes; }
		}

		public override string ToString()
		{
			return text;
		}
	}

	// how a named asset becomes an engine object (shared by Resources and AssetBundle)
	internal static class AssetFactory
	{
		static readonly HashSet<string> s_TextExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			".txt", ".bytes", ".json", ".xml", ".csv", ".html", ".htm", ".yaml", ".plist", ".tsv",
		};

		static readonly HashSet<string> s_ImageExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			".png", ".jpg", ".jpeg", ".tga", ".bmp", ".psd", ".gif",
		};

		internal static bool IsText(string ext)
		{
			return s_TextExtensions.Contains(ext);
		}

		internal static bool IsPrefab(string ext)
		{
			return ext.Equals(".prefab", StringComparison.OrdinalIgnoreCase);
		}

		// a prefab asked for as a component type: that component of its root, as the engine answers
		internal static Object FromPrefab(GameObject go, Type type)
		{
			if (ReferenceEquals(go, null) || type == null || type.IsAssignableFrom(typeof(GameObject)))
				return go;
			return typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
		}

		// the object for the data of a file with that extension, as the requested type (null: what the file is)
		internal static Object FromData(string name, string ext, Func<byte[]> read, Type type)
		{
			if (type == null || type == typeof(Object))
			{
				if (IsText(ext))
					type = typeof(TextAsset);
				else if (s_ImageExtensions.Contains(ext))
					type = typeof(Texture2D);
				else if (IsPrefab(ext))
					type = typeof(GameObject);
				else if (ext.Equals(".mat", StringComparison.OrdinalIgnoreCase))
					type = typeof(Material);
				else
					type = typeof(TextAsset);
			}
			if (IsPrefab(ext) && (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)))
				return FromPrefab(PlainPrefab.Read(name, read()), type);
			if (type == typeof(TextAsset))
			{
				TextAsset t = new TextAsset(read());
				t.name = name;
				return t;
			}
			if (typeof(Texture).IsAssignableFrom(type) && s_ImageExtensions.Contains(ext))
			{
				Texture2D tex = new Texture2D(2, 2);
				tex.name = name;
				// the real size when the image can be read; nothing is drawn
				try
				{
					tex.LoadImage(read());
				}
				catch (Exception)
				{
				}
				tex.name = name;
				return tex;
			}
			return Placeholder(name, type);
		}

		// art that is missing: a blank object of the asked type with just its name
		// (text has no placeholder: a missing TextAsset is null, as the engine answers)
		internal static Object Placeholder(string name, Type type)
		{
			if (type == null || type == typeof(Object) || type == typeof(GameObject))
				return GameObject.CreateAsset(name);
			if (type == typeof(TextAsset))
				return null;
			if (typeof(Component).IsAssignableFrom(type))
			{
				GameObject go = GameObject.CreateAsset(name);
				if (type == typeof(Transform))
					return go.transform;
				if (type.IsAbstract)
					return null;
				return go.AddComponent(type);
			}
			if (type == typeof(Texture) || type == typeof(Texture2D))
			{
				Texture2D tex = new Texture2D(2, 2);
				tex.name = name;
				return tex;
			}
			if (type == typeof(Material))
			{
				Material m = new Material(Shader.Find("Diffuse"));
				m.name = name;
				// its art, the main texture, a blank one too
				m.mainTexture = (Texture)Placeholder(name, typeof(Texture2D));
				return m;
			}
			if (!typeof(Object).IsAssignableFrom(type) || type.IsAbstract)
				return null;
			try
			{
				Object o = (Object)Activator.CreateInstance(type, true);
				o.name = name;
				return o;
			}
			catch (MissingMethodException)
			{
				return null;
			}
		}
	}

	public sealed class ResourceRequest : AsyncOperation
	{
		internal Object m_Asset;

		public Object asset
		{
			get { return m_Asset; }
		}
	}

	public sealed class Resources
	{
		static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
		static readonly HashSet<string> s_Loading = new HashSet<string>();

		internal static void Clear()
		{
			s_Cache.Clear();
		}

		static string FullPath(string path)
		{
			return Path.Combine(EngineHost.ResourcesFolder, path.Replace('\\', '/').TrimStart('/'));
		}

		// files named path.* (any extension), text ones first when text is wanted
		static List<string> Candidates(string path)
		{
			List<string> found = new List<string>();
			string full = FullPath(path);
			string dir = Path.GetDirectoryName(full);
			string file = Path.GetFileName(full);
			if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
				return found;
			foreach (string f in Directory.GetFiles(dir))
			{
				if (string.Equals(Path.GetFileNameWithoutExtension(f), file, StringComparison.Ordinal) && !f.EndsWith(".meta"))
					found.Add(f);
			}
			found.Sort(StringComparer.Ordinal);
			return found;
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null)
				return null;
			Type type = systemTypeInstance ?? typeof(Object);
			string key = type.FullName + "|" + path;
			Object cached;
			if (s_Cache.TryGetValue(key, out cached) && Object.IsAlive(cached))
				return cached;
			Object result = null;
			string name = Path.GetFileName(path);
			List<string> files = Candidates(path);
			string chosen = null;
			foreach (string f in files)
			{
				string ext = Path.GetExtension(f);
				if (type == typeof(TextAsset) && !AssetFactory.IsText(ext))
					continue;
				chosen = f;
				break;
			}
			if (chosen != null && AssetFactory.IsPrefab(Path.GetExtension(chosen)) && (type == typeof(Object) || typeof(Component).IsAssignableFrom(type)))
			{
				// one prefab asset whatever type it is asked as
				result = AssetFactory.FromPrefab(Load(path, typeof(GameObject)) as GameObject, type);
			}
			else if (chosen != null)
			{
				// a prefab that refers to itself through its resources gets null there
				if (!s_Loading.Add(key))
				{
					Debug.LogWarning("Resources.Load: '" + path + "' refers to itself");
					return null;
				}
				string c = chosen;
				try
				{
					result = AssetFactory.FromData(name, Path.GetExtension(c), () => File.ReadAllBytes(c), type);
				}
				finally
				{
					s_Loading.Remove(key);
				}
			}
			else
			{
				// No file was found, so this gives a blank named object of the asked type (null
				// only for text, abstract or unbuildable types), whereas Unity returns null for
				// any path it cannot find.
				result = AssetFactory.Placeholder(name, type);
			}
			if (result != null)
				s_Cache[key] = result;
			return result;
		}

		public static ResourceRequest LoadAsync(string path)
		{
			return LoadAsync(path, typeof(Object));
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object
		{
			return LoadAsync(path, typeof(T));
		}

		public static ResourceRequest LoadAsync(string path, Type type)
		{
			// The load runs here synchronously, so the request is already done when it is
			// returned; in Unity the load continues over later frames until isDone.
			ResourceRequest r = new ResourceRequest();
			r.m_Asset = Load(path, type);
			r.SetDone();
			return r;
		}

		public static Object[] LoadAll(string path)
		{
			return LoadAll(path, typeof(Object));
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in LoadAll(path, typeof(T)))
			{
				if (o is T t)
					list.Add(t);
			}
			return list.ToArray();
		}

		// every file in that folder (and below), as the type asked
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			List<Object> list = new List<Object>();
			string dir = FullPath(path ?? string.Empty);
			if (!Directory.Exists(dir))
				return list.ToArray();
			string root = Path.GetFullPath(EngineHost.ResourcesFolder);
			List<string> files = new List<string>(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
			files.Sort(StringComparer.Ordinal);
			foreach (string f in files)
			{
				if (f.EndsWith(".meta"))
					continue;
				string rel = Path.GetRelativePath(root, f).Replace('\\', '/');
				string relNoExt = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
				Object o = Load(relNoExt, systemTypeInstance);
				if (o != null && systemTypeInstance.IsInstanceOfType(o))
					list.Add(o);
			}
			return list.ToArray();
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			// Only cache entries whose objects are already dead are dropped before a garbage
			// collection; unlike Unity, no asset still in the cache is unloaded.
			List<string> dead = new List<string>();
			foreach (KeyValuePair<string, Object> kv in s_Cache)
			{
				if (!Object.IsAlive(kv.Value))
					dead.Add(kv.Key);
			}
			foreach (string k in dead)
				s_Cache.Remove(k);
			GC.Collect();
			AsyncOperation op = new AsyncOperation();
			op.SetDone();
			return op;
		}

		public static void UnloadAsset(Object assetToUnload)
		{
			if (ReferenceEquals(assetToUnload, null))
				return;
			// Only cache entries go; the object stays as it was, and the next Load of that path
			// builds a new object, whereas Unity frees the asset's loaded data.
			List<string> keys = new List<string>();
			foreach (KeyValuePair<string, Object> kv in s_Cache)
			{
				if (ReferenceEquals(kv.Value, assetToUnload))
					keys.Add(kv.Key);
			}
			foreach (string k in keys)
				s_Cache.Remove(k);
		}
	}
}
