// Stand-in for the engine's UnityEngine.Shader: a named shader object; nothing is compiled.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
		static readonly Dictionary<string, int> s_PropertyIDs = new Dictionary<string, int>();
		static readonly List<string> s_PropertyNames = new List<string>();

		internal Shader(string name)
		{
			m_Name = name;
		}

		public int renderQueue { get; internal set; } = 2000;

		// the same object for the same name, as the engine gives
		public static Shader Find(string name)
		{
			if (name == null)
				return null;
			lock (s_Shaders)
			{
				Shader s;
				if (!s_Shaders.TryGetValue(name, out s) || !Object.IsAlive(s))
				{
					// Any name gets a shader here, so this never gives null for a non-null name,
					// whereas Unity returns null for a shader it cannot find.
					s = new Shader(name);
					s_Shaders[name] = s;
				}
				return s;
			}
		}

		public static int PropertyToID(string name)
		{
			lock (s_PropertyIDs)
			{
				int id;
				if (!s_PropertyIDs.TryGetValue(name, out id))
				{
					id = s_PropertyNames.Count;
					s_PropertyNames.Add(name);
					s_PropertyIDs[name] = id;
				}
				return id;
			}
		}

		internal static string IDToProperty(int id)
		{
			lock (s_PropertyIDs)
			{
				return id >= 0 && id < s_PropertyNames.Count ? s_PropertyNames[id] : string.Empty;
			}
		}
	}
}
