// Stand-in for the engine's UnityEngine.Material: a shader and named properties kept in dictionaries; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		Shader m_Shader;
		int m_RenderQueue = -1;
		Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
		Dictionary<string, float> m_Floats = new Dictionary<string, float>();
		Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();
		Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector2> m_Offsets = new Dictionary<string, Vector2>();
		Dictionary<string, Vector2> m_Scales = new Dictionary<string, Vector2>();
		HashSet<string> m_Keywords = new HashSet<string>();
		// instance id these dictionaries belong to: a shallow copy (Instantiate) takes its own on first use
		int m_OwnerID;

		public Material(Shader shader)
		{
			m_Shader = shader;
			m_Name = string.Empty;
			m_OwnerID = GetInstanceID();
		}

		public Material(Material source)
		{
			m_Shader = source.m_Shader;
			m_Name = source.m_Name;
			m_RenderQueue = source.m_RenderQueue;
			m_Colors = new Dictionary<string, Color>(source.m_Colors);
			m_Floats = new Dictionary<string, float>(source.m_Floats);
			m_Vectors = new Dictionary<string, Vector4>(source.m_Vectors);
			m_Textures = new Dictionary<string, Texture>(source.m_Textures);
			m_Offsets = new Dictionary<string, Vector2>(source.m_Offsets);
			m_Scales = new Dictionary<string, Vector2>(source.m_Scales);
			m_Keywords = new HashSet<string>(source.m_Keywords);
			m_OwnerID = GetInstanceID();
		}

		void Own()
		{
			if (m_OwnerID == GetInstanceID())
				return;
			m_Colors = new Dictionary<string, Color>(m_Colors);
			m_Floats = new Dictionary<string, float>(m_Floats);
			m_Vectors = new Dictionary<string, Vector4>(m_Vectors);
			m_Textures = new Dictionary<string, Texture>(m_Textures);
			m_Offsets = new Dictionary<string, Vector2>(m_Offsets);
			m_Scales = new Dictionary<string, Vector2>(m_Scales);
			m_Keywords = new HashSet<string>(m_Keywords);
			m_OwnerID = GetInstanceID();
		}

		public Shader shader
		{
			get { return m_Shader; }
			set { m_Shader = value; }
		}

		public int renderQueue
		{
			get { return m_RenderQueue >= 0 ? m_RenderQueue : (m_Shader != null ? m_Shader.renderQueue : 2000); }
			set { m_RenderQueue = value; }
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public Vector2 mainTextureOffset
		{
			get { return GetTextureOffset("_MainTex"); }
			set { SetTextureOffset("_MainTex", value); }
		}

		public Vector2 mainTextureScale
		{
			get { return GetTextureScale("_MainTex"); }
			set { SetTextureScale("_MainTex", value); }
		}

		// a property is there once it was set; the common colour and main texture always are
		public bool HasProperty(string propertyName)
		{
			// Unity asks the shader instead. There a declared property that was never set still
			// counts, and _Color or _MainTex count only if the shader declares them.
			return propertyName == "_Color" || propertyName == "_MainTex"
				|| m_Colors.ContainsKey(propertyName) || m_Floats.ContainsKey(propertyName) || m_Vectors.ContainsKey(propertyName)
				|| m_Textures.ContainsKey(propertyName);
		}
		public bool HasProperty(int nameID) { return HasProperty(Shader.IDToProperty(nameID)); }

		public void SetColor(string propertyName, Color color) { Own(); m_Colors[propertyName] = color; }
		public void SetColor(int nameID, Color color) { SetColor(Shader.IDToProperty(nameID), color); }
		public Color GetColor(string propertyName)
		{
			Color c;
			if (m_Colors.TryGetValue(propertyName, out c))
				return c;
			Vector4 v;
			if (m_Vectors.TryGetValue(propertyName, out v))
				return v;
			return propertyName == "_Color" ? Color.white : Color.clear;
		}
		public Color GetColor(int nameID) { return GetColor(Shader.IDToProperty(nameID)); }

		public void SetVector(string propertyName, Vector4 vector) { Own(); m_Vectors[propertyName] = vector; }
		public void SetVector(int nameID, Vector4 vector) { SetVector(Shader.IDToProperty(nameID), vector); }
		public Vector4 GetVector(string propertyName)
		{
			Vector4 v;
			if (m_Vectors.TryGetValue(propertyName, out v))
				return v;
			Color c;
			if (m_Colors.TryGetValue(propertyName, out c))
				return c;
			return Vector4.zero;
		}
		public Vector4 GetVector(int nameID) { return GetVector(Shader.IDToProperty(nameID)); }

		public void SetFloat(string propertyName, float value) { Own(); m_Floats[propertyName] = value; }
		public void SetFloat(int nameID, float value) { SetFloat(Shader.IDToProperty(nameID), value); }
		public float GetFloat(string propertyName)
		{
			float f;
			return m_Floats.TryGetValue(propertyName, out f) ? f : 0f;
		}
		public float GetFloat(int nameID) { return GetFloat(Shader.IDToProperty(nameID)); }

		public void SetInt(string propertyName, int value) { SetFloat(propertyName, value); }
		public void SetInt(int nameID, int value) { SetFloat(nameID, value); }
		public int GetInt(string propertyName) { return (int)GetFloat(propertyName); }
		public int GetInt(int nameID) { return (int)GetFloat(nameID); }

		public void SetTexture(string propertyName, Texture texture) { Own(); m_Textures[propertyName] = texture; }
		public void SetTexture(int nameID, Texture texture) { SetTexture(Shader.IDToProperty(nameID), texture); }
		public Texture GetTexture(string propertyName)
		{
			Texture t;
			return m_Textures.TryGetValue(propertyName, out t) ? t : null;
		}
		public Texture GetTexture(int nameID) { return GetTexture(Shader.IDToProperty(nameID)); }

		public void SetTextureOffset(string propertyName, Vector2 offset) { Own(); m_Offsets[propertyName] = offset; }
		public Vector2 GetTextureOffset(string propertyName)
		{
			Vector2 v;
			return m_Offsets.TryGetValue(propertyName, out v) ? v : Vector2.zero;
		}
		public void SetTextureScale(string propertyName, Vector2 scale) { Own(); m_Scales[propertyName] = scale; }
		public Vector2 GetTextureScale(string propertyName)
		{
			Vector2 v;
			return m_Scales.TryGetValue(propertyName, out v) ? v : Vector2.one;
		}
	}
}
