// Stand-in for the engine's Renderer, MeshRenderer, SkinnedMeshRenderer and MeshFilter: they hold their values; nothing is drawn.
using System;

namespace UnityEngine
{
	public enum ShadowCastingMode
	{
		Off = 0,
		On = 1,
		TwoSided = 2,
		ShadowsOnly = 3,
	}

	public enum SkinQuality
	{
		Auto = 0,
		Bone1 = 1,
		Bone2 = 2,
		Bone4 = 4,
	}

	public class Renderer : Component
	{
		bool m_Enabled = true;
		Material[] m_Materials = new Material[0];
		// instance id of the renderer that made its own material copies (a clone makes its own again)
		int m_InstancedFor;

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		// headless: visible while enabled on an active object
		public bool isVisible
		{
			// Unity instead reports whether any camera renders the object, including the editor's
			// scene view; here no camera is consulted.
			get { return m_Enabled && !ReferenceEquals(gameObject, null) && gameObject.activeInHierarchy; }
		}

		public int sortingOrder { get; set; }
		public bool castShadows
		{
			get { return shadowCastingMode != ShadowCastingMode.Off; }
			set { shadowCastingMode = value ? ShadowCastingMode.On : ShadowCastingMode.Off; }
		}
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public bool receiveShadows { get; set; } = true;

		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set
			{
				if (m_Materials.Length == 0)
					m_Materials = new Material[1];
				else
					m_Materials = (Material[])m_Materials.Clone();
				m_Materials[0] = value;
			}
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_Materials.Clone(); }
			set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); }
		}

		// the renderer's own copies of its shared materials, made on first use
		public Material material
		{
			get
			{
				InstanceMaterials();
				return m_Materials.Length > 0 ? m_Materials[0] : null;
			}
			set
			{
				sharedMaterial = value;
				m_InstancedFor = GetInstanceID();
			}
		}

		public Material[] materials
		{
			get
			{
				InstanceMaterials();
				return (Material[])m_Materials.Clone();
			}
			set
			{
				sharedMaterials = value;
				m_InstancedFor = GetInstanceID();
			}
		}

		void InstanceMaterials()
		{
			if (m_InstancedFor == GetInstanceID())
				return;
			Material[] copies = new Material[m_Materials.Length];
			for (int i = 0; i < m_Materials.Length; i++)
			{
				Material m = m_Materials[i];
				if (Object.IsAlive(m))
				{
					copies[i] = new Material(m);
					copies[i].name = m.name + " (Instance)";
				}
			}
			m_Materials = copies;
			m_InstancedFor = GetInstanceID();
		}

		// the local bounds of what the renderer draws
		internal virtual Bounds LocalBounds()
		{
			MeshFilter mf = ReferenceEquals(gameObject, null) ? null : gameObject.GetComponent<MeshFilter>();
			if (mf != null && mf.sharedMesh != null)
				return mf.sharedMesh.bounds;
			return new Bounds(Vector3.zero, Vector3.zero);
		}

		// world-space box around the local bounds
		public Bounds bounds
		{
			get
			{
				Transform t = transform;
				Bounds local = LocalBounds();
				if (ReferenceEquals(t, null))
					return local;
				return TransformBounds(t.localToWorldMatrix, local);
			}
		}

		internal static Bounds TransformBounds(Matrix4x4 m, Bounds local)
		{
			Vector3 c = m.MultiplyPoint3x4(local.center);
			Vector3 e = local.extents;
			Vector3 ext = new Vector3(
				Math.Abs(m.m00) * e.x + Math.Abs(m.m01) * e.y + Math.Abs(m.m02) * e.z,
				Math.Abs(m.m10) * e.x + Math.Abs(m.m11) * e.y + Math.Abs(m.m12) * e.z,
				Math.Abs(m.m20) * e.x + Math.Abs(m.m21) * e.y + Math.Abs(m.m22) * e.z);
			return new Bounds(c, ext * 2f);
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }
		public Transform[] bones { get; set; } = new Transform[0];
		public SkinQuality quality { get; set; } = SkinQuality.Auto;
		public Bounds localBounds { get; set; }

		internal override Bounds LocalBounds()
		{
			if (localBounds.extents != Vector3.zero)
				return localBounds;
			if (sharedMesh != null)
				return sharedMesh.bounds;
			return new Bounds(Vector3.zero, Vector3.zero);
		}
	}

	public class MeshFilter : Component
	{
		Mesh m_Mesh;
		int m_InstancedFor;

		public Mesh sharedMesh
		{
			get { return m_Mesh; }
			set { m_Mesh = value; m_InstancedFor = 0; }
		}

		// this filter's own copy of the mesh, made on first use
		public Mesh mesh
		{
			get
			{
				if (m_InstancedFor != GetInstanceID())
				{
					if (Object.IsAlive(m_Mesh))
					{
						Mesh copy = new Mesh(m_Mesh);
						copy.name = m_Mesh.name + " Instance";
						m_Mesh = copy;
					}
					else
						m_Mesh = new Mesh();
					m_InstancedFor = GetInstanceID();
				}
				return m_Mesh;
			}
			set
			{
				m_Mesh = value;
				m_InstancedFor = GetInstanceID();
			}
		}
	}
}
