// Stand-in for the engine's UnityEngine.Mesh: vertex data held in arrays; bounds and normals computed for real.
using System;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		Vector3[] m_Normals = new Vector3[0];
		Vector4[] m_Tangents = new Vector4[0];
		Vector2[] m_UV = new Vector2[0];
		Vector2[] m_UV2 = new Vector2[0];
		Color[] m_Colors = new Color[0];
		int[][] m_Triangles = new int[][] { new int[0] };
		Bounds m_Bounds;

		public Mesh()
		{
		}

		internal Mesh(Mesh src)
		{
			m_Name = src.m_Name;
			m_Vertices = (Vector3[])src.m_Vertices.Clone();
			m_Normals = (Vector3[])src.m_Normals.Clone();
			m_Tangents = (Vector4[])src.m_Tangents.Clone();
			m_UV = (Vector2[])src.m_UV.Clone();
			m_UV2 = (Vector2[])src.m_UV2.Clone();
			m_Colors = (Color[])src.m_Colors.Clone();
			m_Triangles = new int[src.m_Triangles.Length][];
			for (int i = 0; i < m_Triangles.Length; i++)
				m_Triangles[i] = (int[])src.m_Triangles[i].Clone();
			m_Bounds = src.m_Bounds;
		}

		static T[] Copy<T>(T[] a)
		{
			return a == null ? new T[0] : (T[])a.Clone();
		}

		public int vertexCount { get { return m_Vertices.Length; } }

		public Vector3[] vertices
		{
			get { return Copy(m_Vertices); }
			set
			{
				m_Vertices = Copy(value);
				RecalculateBounds();
			}
		}

		/// <summary>
		/// Unity reports an error when a normals, uv or colors array has a different length from
		/// the vertices array; these setters take an array of any length.
		/// </summary>
		public Vector3[] normals { get { return Copy(m_Normals); } set { m_Normals = Copy(value); } }
		public Vector2[] uv { get { return Copy(m_UV); } set { m_UV = Copy(value); } }
		public Color[] colors { get { return Copy(m_Colors); } set { m_Colors = Copy(value); } }

		public int[] triangles
		{
			get
			{
				int n = 0;
				foreach (int[] t in m_Triangles)
					n += t.Length;
				int[] all = new int[n];
				int k = 0;
				foreach (int[] t in m_Triangles)
				{
					Array.Copy(t, 0, all, k, t.Length);
					k += t.Length;
				}
				return all;
			}
			// Unlike Unity, this setter skips two checks and stores the array anyway: Unity
			// rejects an index count that is not a multiple of 3, and it rejects indices that
			// point past the vertex array.
			set { m_Triangles = new int[][] { Copy(value) }; }
		}

		public Bounds bounds
		{
			get { return m_Bounds; }
			set { m_Bounds = value; }
		}

		public void Clear() { Clear(true); }
		public void Clear(bool keepVertexLayout)
		{
			m_Vertices = new Vector3[0];
			m_Normals = new Vector3[0];
			m_Tangents = new Vector4[0];
			m_UV = new Vector2[0];
			m_UV2 = new Vector2[0];
			m_Colors = new Color[0];
			m_Triangles = new int[][] { new int[0] };
			m_Bounds = new Bounds();
		}

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0)
			{
				m_Bounds = new Bounds();
				return;
			}
			Vector3 mn = m_Vertices[0], mx = m_Vertices[0];
			for (int i = 1; i < m_Vertices.Length; i++)
			{
				mn = Vector3.Min(mn, m_Vertices[i]);
				mx = Vector3.Max(mx, m_Vertices[i]);
			}
			Bounds b = new Bounds();
			b.SetMinMax(mn, mx);
			m_Bounds = b;
		}

		// face normals summed per vertex, then normalised
		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[m_Vertices.Length];
			foreach (int[] tris in m_Triangles)
			{
				for (int i = 0; i + 2 < tris.Length; i += 3)
				{
					int a = tris[i], b = tris[i + 1], c = tris[i + 2];
					if (a >= n.Length || b >= n.Length || c >= n.Length)
						continue;
					Vector3 f = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
					n[a] += f;
					n[b] += f;
					n[c] += f;
				}
			}
			for (int i = 0; i < n.Length; i++)
				n[i] = n[i].normalized;
			m_Normals = n;
		}

		// reorders data for the GPU's caches: the mesh's content stays the same, so nothing to do here
		public void Optimize()
		{
		}
	}
}
