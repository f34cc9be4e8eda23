// Stand-in for the engine's UnityEngine.Camera: holds its settings and does the real screen/viewport/world maths
// (orthographic and perspective) from its transform and the Screen size; nothing is rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		Color = 2,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4,
	}

	public sealed class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth)
		{
			m_Name = string.Empty;
			m_Width = width;
			m_Height = height;
			this.depth = depth;
		}

		public int depth { get; set; }
	}

	public sealed class Camera : Behaviour
	{
		float m_Aspect = -1f;
		Rect m_Rect = new Rect(0f, 0f, 1f, 1f);

		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public RenderTexture targetTexture { get; set; }

		// the part of the screen the camera draws to, 0..1
		public Rect rect
		{
			get { return m_Rect; }
			set
			{
				float xMin = Mathf.Clamp01(value.xMin), yMin = Mathf.Clamp01(value.yMin);
				float xMax = Mathf.Clamp01(value.xMax), yMax = Mathf.Clamp01(value.yMax);
				m_Rect = Rect.MinMaxRect(xMin, yMin, Math.Max(xMin, xMax), Math.Max(yMin, yMax));
			}
		}

		float TargetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		float TargetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

		public Rect pixelRect
		{
			get
			{
				float w = TargetWidth, h = TargetHeight;
				return new Rect(m_Rect.x * w, m_Rect.y * h, m_Rect.width * w, m_Rect.height * h);
			}
			set
			{
				float w = TargetWidth, h = TargetHeight;
				if (w <= 0f || h <= 0f)
					return;
				rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
			}
		}

		public int pixelWidth { get { return (int)Math.Round(pixelRect.width); } }
		public int pixelHeight { get { return (int)Math.Round(pixelRect.height); } }

		public float aspect
		{
			get
			{
				if (m_Aspect > 0f)
					return m_Aspect;
				Rect p = pixelRect;
				return p.height > 0f ? p.width / p.height : 1f;
			}
			set { m_Aspect = value; }
		}

		public void ResetAspect() { m_Aspect = -1f; }

		// ---- which cameras ----

		static IEnumerable<Camera> EnabledCameras()
		{
			foreach (Object o in EngineHost.EnumerateSceneObjects(typeof(Camera), false))
			{
				Camera c = (Camera)o;
				if (c.enabled)
					yield return c;
			}
		}

		// the first enabled camera tagged "MainCamera"
		public static Camera main
		{
			get
			{
				foreach (Camera c in EnabledCameras())
				{
					if (c.gameObject.CompareTag("MainCamera"))
						return c;
				}
				return null;
			}
		}

		// no camera is ever rendering
		public static Camera current { get { return null; } }

		public static Camera[] allCameras
		{
			get
			{
				List<Camera> list = new List<Camera>(EnabledCameras());
				list.Sort((a, b) => a.depth.CompareTo(b.depth));
				return list.ToArray();
			}
		}

		// ---- the maths ----
		// camera space here: x right, y up, z along the view (the engine's view matrix with z flipped);
		// the transform's scale does not count, as in the engine

		Vector3 ToCamera(Vector3 world)
		{
			Transform t = transform;
			return Quaternion.Inverse(t.rotation) * (world - t.position);
		}

		Vector3 FromCamera(Vector3 local)
		{
			Transform t = transform;
			return t.position + t.rotation * local;
		}

		// half the view's height at distance z
		float HalfHeight(float z)
		{
			if (orthographic)
				return orthographicSize;
			return (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * z;
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 c = ToCamera(position);
			float hh = HalfHeight(c.z);
			float hw = hh * aspect;
			if (hh == 0f || hw == 0f)
				return new Vector3(0.5f, 0.5f, c.z);
			return new Vector3(0.5f + c.x / hw * 0.5f, 0.5f + c.y / hh * 0.5f, c.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float z = position.z;
			float hh = HalfHeight(z);
			float hw = hh * aspect;
			return FromCamera(new Vector3((position.x * 2f - 1f) * hw, (position.y * 2f - 1f) * hh, z));
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3(p.x + position.x * p.width, p.y + position.y * p.height, position.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3(p.width == 0f ? 0f : (position.x - p.x) / p.width, p.height == 0f ? 0f : (position.y - p.y) / p.height, position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(position));
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		// from the near plane into the view
		public Ray ViewportPointToRay(Vector3 position)
		{
			Vector3 start = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			if (orthographic)
				return new Ray(start, transform.forward);
			return new Ray(start, start - transform.position);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return ViewportPointToRay(ScreenToViewportPoint(position));
		}

		// nothing is drawn
		public void Render() { }
	}
}
