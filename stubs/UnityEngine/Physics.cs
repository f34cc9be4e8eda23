// Stand-in for the engine's physics queries: Physics.Raycast/RaycastAll tested for real against the active
// BoxCollider and SphereCollider components; Collider, Rigidbody, RaycastHit and LayerMask hold their values.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RaycastHit
	{
		internal Vector3 m_Point;
		internal Vector3 m_Normal;
		internal float m_Distance;
		internal Collider m_Collider;

		public Vector3 point { get { return m_Point; } set { m_Point = value; } }
		public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
		public float distance { get { return m_Distance; } set { m_Distance = value; } }
		public Collider collider { get { return m_Collider; } }
		public Transform transform { get { return m_Collider == null ? null : m_Collider.transform; } }
	}

	public struct LayerMask
	{
		// the engine's built-in layers; the others have no name unless the host gives one
		static readonly string[] s_Names = new string[32];

		static LayerMask()
		{
			s_Names[0] = "Default";
			s_Names[1] = "TransparentFX";
			s_Names[2] = "Ignore Raycast";
			s_Names[4] = "Water";
			s_Names[5] = "UI";
		}

		int m_Mask;

		public int value
		{
			get { return m_Mask; }
			set { m_Mask = value; }
		}

		public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
		public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

		// the host names the project's own layers (the engine reads them from the project settings)
		internal static void SetLayerName(int layer, string name)
		{
			if (layer >= 0 && layer < 32)
				s_Names[layer] = name;
		}

		public static string LayerToName(int layer)
		{
			if (layer < 0 || layer >= 32)
				return string.Empty;
			return s_Names[layer] ?? string.Empty;
		}

		public static int NameToLayer(string layerName)
		{
			for (int i = 0; i < 32; i++)
			{
				if (s_Names[i] != null && s_Names[i] == layerName)
					return i;
			}
			return -1;
		}

		public static int GetMask(params string[] layerNames)
		{
			if (layerNames == null)
				throw new ArgumentNullException("layerNames");
			int mask = 0;
			foreach (string n in layerNames)
			{
				int l = NameToLayer(n);
				if (l != -1)
					mask |= 1 << l;
			}
			return mask;
		}
	}

	public class Collider : Component
	{
		bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		public bool isTrigger { get; set; }

		public Rigidbody attachedRigidbody
		{
			get { return ReferenceEquals(gameObject, null) ? null : gameObject.GetComponentInParent<Rigidbody>(); }
		}

		// world-space box around the collider
		public Bounds bounds
		{
			get
			{
				Transform t = transform;
				// Unity gives empty bounds for a disabled collider or one on an inactive object.
				// This getter always computes the box from the transform.
				return ReferenceEquals(t, null) ? LocalBounds() : Renderer.TransformBounds(t.localToWorldMatrix, LocalBounds());
			}
		}

		internal virtual Bounds LocalBounds()
		{
			return new Bounds(Vector3.zero, Vector3.zero);
		}

		// a hit where the ray enters the shape, within maxDistance; a ray starting inside hits nothing
		internal virtual bool Intersect(Ray ray, float maxDistance, out float distance, out Vector3 normal)
		{
			// Only BoxCollider and SphereCollider override this. Any other collider type keeps
			// this fallback, so a ray never hits it here, whereas Unity hits capsule, mesh and
			// other colliders too.
			distance = 0f;
			normal = Vector3.zero;
			return false;
		}

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			float d;
			Vector3 n;
			if (!Intersect(ray, maxDistance, out d, out n))
				return false;
			hitInfo.m_Point = ray.GetPoint(d);
			hitInfo.m_Normal = n;
			hitInfo.m_Distance = d;
			hitInfo.m_Collider = this;
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public Vector3 size { get; set; } = Vector3.one;

		[Obsolete("Use BoxCollider.size instead.")]
		public Vector3 extents
		{
			get { return size * 0.5f; }
			set { size = value * 2f; }
		}

		internal override Bounds LocalBounds()
		{
			return new Bounds(center, size);
		}

		// slab test against the box as an oriented box in world space (a zero-thickness box is a flat rectangle)
		internal override bool Intersect(Ray ray, float maxDistance, out float distance, out Vector3 normal)
		{
			distance = 0f;
			normal = Vector3.zero;
			Transform t = transform;
			if (ReferenceEquals(t, null))
				return false;
			Matrix4x4 m = t.localToWorldMatrix;
			Vector3 c = m.MultiplyPoint3x4(center);
			Vector3[] axes = { new Vector3(m.m00, m.m10, m.m20), new Vector3(m.m01, m.m11, m.m21), new Vector3(m.m02, m.m12, m.m22) };
			Vector3 s = size;
			Vector3[] unit = new Vector3[3];
			float[] half = new float[3];
			for (int i = 0; i < 3; i++)
			{
				float len = axes[i].magnitude;
				half[i] = len * Math.Abs(s[i]) * 0.5f;
				unit[i] = len > 1E-12f ? axes[i] / len : Vector3.zero;
			}
			for (int i = 0; i < 3; i++)
			{
				if (unit[i] == Vector3.zero)
				{
					// a zero scale on this axis: its direction is normal to the other two
					Vector3 a = unit[(i + 1) % 3], b = unit[(i + 2) % 3];
					unit[i] = Vector3.Cross(a, b).normalized;
					if (unit[i] == Vector3.zero)
						return false;
				}
			}
			Vector3 p = c - ray.origin;
			Vector3 dir = ray.direction;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			Vector3 enterNormal = Vector3.zero;
			for (int i = 0; i < 3; i++)
			{
				float e = Vector3.Dot(unit[i], p);
				float f = Vector3.Dot(unit[i], dir);
				if (Math.Abs(f) > 1E-9f)
				{
					float t1 = (e - half[i]) / f;
					float t2 = (e + half[i]) / f;
					if (t1 > t2)
					{
						float tt = t1;
						t1 = t2;
						t2 = tt;
					}
					if (t1 > tmin)
					{
						tmin = t1;
						// the face that looks back at the ray
						enterNormal = f > 0f ? -unit[i] : unit[i];
					}
					if (t2 < tmax)
						tmax = t2;
					if (tmin > tmax)
						return false;
				}
				else if (-e - half[i] > 0f || -e + half[i] < 0f)
					return false;
			}
			if (tmin < 0f || tmin > maxDistance)
				return false;
			distance = tmin;
			normal = enterNormal;
			return true;
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; } = Vector3.zero;
		public float radius { get; set; } = 0.5f;

		internal override Bounds LocalBounds()
		{
			return new Bounds(center, Vector3.one * (radius * 2f));
		}

		internal override bool Intersect(Ray ray, float maxDistance, out float distance, out Vector3 normal)
		{
			distance = 0f;
			normal = Vector3.zero;
			Transform t = transform;
			if (ReferenceEquals(t, null))
				return false;
			Vector3 c = t.TransformPoint(center);
			Vector3 ls = t.lossyScale;
			float r = radius * Mathf.Max(Math.Abs(ls.x), Mathf.Max(Math.Abs(ls.y), Math.Abs(ls.z)));
			Vector3 oc = ray.origin - c;
			float b = Vector3.Dot(oc, ray.direction);
			float cc = Vector3.Dot(oc, oc) - r * r;
			if (cc <= 0f)
				return false;
			float disc = b * b - cc;
			if (disc < 0f)
				return false;
			float d = -b - (float)Math.Sqrt(disc);
			if (d < 0f || d > maxDistance)
				return false;
			distance = d;
			normal = (ray.GetPoint(d) - c).normalized;
			return true;
		}
	}

	public class Rigidbody : Component
	{
		bool m_Sleeping;

		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public bool useGravity { get; set; } = true;
		public bool isKinematic { get; set; }

		public void Sleep() { m_Sleeping = true; }
		public void WakeUp() { m_Sleeping = false; }
		public bool IsSleeping() { return m_Sleeping; }
	}

	public static class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public const int AllLayers = ~0;

		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
		public static bool queriesHitTriggers { get; set; } = true;

		// every hit of the ray on an enabled collider of an active object in the mask, nearest first
		static List<RaycastHit> Cast(Ray ray, float maxDistance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Object o in EngineHost.EnumerateSceneObjects(typeof(Collider), false))
			{
				Collider c = (Collider)o;
				if (!c.enabled || (c.isTrigger && !queriesHitTriggers))
					continue;
				GameObject go = c.gameObject;
				if (((1 << go.layer) & layerMask) == 0)
					continue;
				RaycastHit h;
				if (c.Raycast(ray, out h, maxDistance))
					hits.Add(h);
			}
			hits.Sort((a, b) => a.m_Distance.CompareTo(b.m_Distance));
			return hits;
		}

		public static bool Raycast(Ray ray) { RaycastHit h; return Raycast(ray, out h, Mathf.Infinity, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, float maxDistance) { RaycastHit h; return Raycast(ray, out h, maxDistance, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, float maxDistance, int layerMask) { RaycastHit h; return Raycast(ray, out h, maxDistance, layerMask); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, Mathf.Infinity, DefaultRaycastLayers); }
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) { return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers); }

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			List<RaycastHit> hits = Cast(ray, maxDistance, layerMask);
			hitInfo = hits.Count > 0 ? hits[0] : new RaycastHit();
			return hits.Count > 0;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction) { RaycastHit h; return Raycast(new Ray(origin, direction), out h, Mathf.Infinity, DefaultRaycastLayers); }
		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) { RaycastHit h; return Raycast(new Ray(origin, direction), out h, maxDistance, DefaultRaycastLayers); }
		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) { RaycastHit h; return Raycast(new Ray(origin, direction), out h, maxDistance, layerMask); }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) { return Raycast(new Ray(origin, direction), out hitInfo, Mathf.Infinity, DefaultRaycastLayers); }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) { return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, DefaultRaycastLayers); }
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) { return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask); }

		public static RaycastHit[] RaycastAll(Ray ray) { return RaycastAll(ray, Mathf.Infinity, DefaultRaycastLayers); }
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) { return RaycastAll(ray, maxDistance, DefaultRaycastLayers); }
		/// <summary>
		/// Cast sorts the hits by distance. Unity makes no promise about the order of RaycastAll
		/// results, so code that takes the first element as the nearest hit can behave differently
		/// there.
		/// </summary>
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) { return Cast(ray, maxDistance, layerMask).ToArray(); }
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction) { return RaycastAll(new Ray(origin, direction), Mathf.Infinity, DefaultRaycastLayers); }
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance) { return RaycastAll(new Ray(origin, direction), maxDistance, DefaultRaycastLayers); }
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) { return RaycastAll(new Ray(origin, direction), maxDistance, layerMask); }
	}
}
