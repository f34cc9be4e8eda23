// Stand-in for the engine's UnityEngine.Transform (engine stand-in): local TRS, parent/child hierarchy, Find, world conversions.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();
		Vector3 m_LocalPosition = Vector3.zero;
		Quaternion m_LocalRotation = Quaternion.identity;
		Vector3 m_LocalScale = Vector3.one;

		internal Transform()
		{
		}

		public bool hasChanged { get; set; } = true;

		// ---- local ----

		public Vector3 localPosition
		{
			get { return m_LocalPosition; }
			set { m_LocalPosition = value; hasChanged = true; }
		}

		public Quaternion localRotation
		{
			get { return m_LocalRotation; }
			set { m_LocalRotation = value; hasChanged = true; }
		}

		public Vector3 localScale
		{
			get { return m_LocalScale; }
			set { m_LocalScale = value; hasChanged = true; }
		}

		public Vector3 localEulerAngles
		{
			get { return m_LocalRotation.eulerAngles; }
			set { localRotation = Quaternion.Euler(value); }
		}

		// ---- world ----

		public Vector3 position
		{
			get { return ReferenceEquals(m_Parent, null) ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
			set { localPosition = ReferenceEquals(m_Parent, null) ? value : m_Parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return ReferenceEquals(m_Parent, null) ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
			set { localRotation = ReferenceEquals(m_Parent, null) ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 lossyScale
		{
			get
			{
				// This stub multiplies parent and local scale axis by axis and ignores rotation
				// between them. Unity derives lossyScale from the world matrix, so the two can
				// differ under a rotated, non-uniformly scaled parent.
				if (ReferenceEquals(m_Parent, null))
					return m_LocalScale;
				return Vector3.Scale(m_Parent.lossyScale, m_LocalScale);
			}
		}

		public Vector3 right
		{
			get { return rotation * Vector3.right; }
			set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
		}

		public Vector3 up
		{
			get { return rotation * Vector3.up; }
			set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
		}

		public Vector3 forward
		{
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
				return ReferenceEquals(m_Parent, null) ? local : m_Parent.localToWorldMatrix * local;
			}
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get { return localToWorldMatrix.inverse; }
		}

		// local point of this transform -> parent space
		Vector3 LocalToParent(Vector3 p)
		{
			return m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
		}

		Vector3 ParentToLocal(Vector3 p)
		{
			Vector3 v = Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition);
			return new Vector3(SafeDiv(v.x, m_LocalScale.x), SafeDiv(v.y, m_LocalScale.y), SafeDiv(v.z, m_LocalScale.z));
		}

		static float SafeDiv(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}

		public Vector3 TransformPoint(Vector3 position)
		{
			Vector3 p = LocalToParent(position);
			return ReferenceEquals(m_Parent, null) ? p : m_Parent.TransformPoint(p);
		}

		public Vector3 TransformPoint(float x, float y, float z)
		{
			return TransformPoint(new Vector3(x, y, z));
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			Vector3 p = ReferenceEquals(m_Parent, null) ? position : m_Parent.InverseTransformPoint(position);
			return ParentToLocal(p);
		}

		public Vector3 InverseTransformPoint(float x, float y, float z)
		{
			return InverseTransformPoint(new Vector3(x, y, z));
		}

		public Vector3 TransformDirection(Vector3 direction)
		{
			return rotation * direction;
		}

		public Vector3 TransformDirection(float x, float y, float z)
		{
			return TransformDirection(new Vector3(x, y, z));
		}

		public Vector3 InverseTransformDirection(Vector3 direction)
		{
			return Quaternion.Inverse(rotation) * direction;
		}

		public Vector3 InverseTransformDirection(float x, float y, float z)
		{
			return InverseTransformDirection(new Vector3(x, y, z));
		}

		public Vector3 TransformVector(Vector3 vector)
		{
			return TransformPoint(vector) - TransformPoint(Vector3.zero);
		}

		public Vector3 InverseTransformVector(Vector3 vector)
		{
			return InverseTransformPoint(vector) - InverseTransformPoint(Vector3.zero);
		}

		// ---- movement ----

		public void Translate(Vector3 translation)
		{
			Translate(translation, Space.Self);
		}

		public void Translate(Vector3 translation, Space relativeTo)
		{
			if (relativeTo == Space.World)
				position += translation;
			else
				position += TransformDirection(translation);
		}

		public void Translate(float x, float y, float z)
		{
			Translate(new Vector3(x, y, z), Space.Self);
		}

		public void Translate(float x, float y, float z, Space relativeTo)
		{
			Translate(new Vector3(x, y, z), relativeTo);
		}

		public void Translate(Vector3 translation, Transform relativeTo)
		{
			if (relativeTo != null)
				position += relativeTo.TransformDirection(translation);
			else
				position += translation;
		}

		public void Rotate(Vector3 eulerAngles)
		{
			Rotate(eulerAngles, Space.Self);
		}

		public void Rotate(Vector3 eulerAngles, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulerAngles);
			if (relativeTo == Space.Self)
				localRotation = localRotation * q;
			else
				rotation = q * rotation;
		}

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
		}

		public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
		{
			Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
		}

		public void Rotate(Vector3 axis, float angle)
		{
			Rotate(axis, angle, Space.Self);
		}

		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			if (relativeTo == Space.Self)
				localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
			else
				rotation = Quaternion.AngleAxis(angle, axis) * rotation;
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		public void LookAt(Transform target)
		{
			LookAt(target, Vector3.up);
		}

		public void LookAt(Transform target, Vector3 worldUp)
		{
			if (target != null)
				LookAt(target.position, worldUp);
		}

		public void LookAt(Vector3 worldPosition)
		{
			LookAt(worldPosition, Vector3.up);
		}

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude < 1e-10f)
				return;
			rotation = Quaternion.LookRotation(dir, worldUp);
		}

		// ---- hierarchy ----

		public Transform parent
		{
			get { return m_Parent; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (ReferenceEquals(p, m_Parent))
				return;
			for (Transform t = p; !ReferenceEquals(t, null); t = t.m_Parent)
			{
				if (ReferenceEquals(t, this))
				{
					Debug.LogError("Can't set the parent of '" + name + "': it would make a loop in the hierarchy.");
					return;
				}
			}
			GameObject go = m_GameObject;
			bool before = go.IsLiveAndActive;
			Vector3 wp = Vector3.zero;
			Quaternion wr = Quaternion.identity;
			Vector3 ws = Vector3.one;
			if (worldPositionStays)
			{
				wp = position;
				wr = rotation;
				ws = lossyScale;
			}
			if (!ReferenceEquals(m_Parent, null))
				m_Parent.m_Children.Remove(this);
			m_Parent = p;
			if (!ReferenceEquals(p, null))
				p.m_Children.Add(this);
			if (worldPositionStays)
			{
				m_LocalPosition = ReferenceEquals(p, null) ? wp : p.InverseTransformPoint(wp);
				m_LocalRotation = ReferenceEquals(p, null) ? wr : Quaternion.Inverse(p.rotation) * wr;
				if (!ReferenceEquals(p, null))
				{
					Vector3 ps = p.lossyScale;
					m_LocalScale = new Vector3(SafeDiv(ws.x, ps.x), SafeDiv(ws.y, ps.y), SafeDiv(ws.z, ps.z));
				}
				else
					m_LocalScale = ws;
			}
			hasChanged = true;
			bool after = go.IsLiveAndActive;
			if (before != after)
				Lifecycle.ActivationChanged(go, after);
		}

		// parenting of a copy that is not in the scene yet (no activation messages)
		internal void SetParentSilently(Transform p)
		{
			m_Parent = p;
			p.m_Children.Add(this);
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (!ReferenceEquals(t.m_Parent, null))
					t = t.m_Parent;
				return t;
			}
		}

		public int childCount
		{
			get { return m_Children.Count; }
		}

		public Transform GetChild(int index)
		{
			if (index < 0 || index >= m_Children.Count)
				throw new UnityException("Transform child out of bounds");
			return m_Children[index];
		}

		[Obsolete("use Transform.childCount instead.")]
		public int GetChildCount()
		{
			return m_Children.Count;
		}

		public Transform Find(string name)
		{
			// A null name gives null in this stub, unlike Unity, which throws an
			// ArgumentNullException.
			if (name == null)
				return null;
			if (name.Length == 0)
				return this;
			// a path from the scene's root, as GameObject.Find takes it
			if (name[0] == '/')
			{
				GameObject found = GameObject.Find(name);
				return found == null ? null : found.transform;
			}
			Transform cur = this;
			foreach (string part in name.Split('/'))
			{
				if (part.Length == 0)
					continue;
				Transform next = null;
				if (part == "..")
					next = cur.m_Parent;
				else
				{
					foreach (Transform c in cur.m_Children)
					{
						if (!c.m_Destroyed && c.m_GameObject.m_Name == part)
						{
							next = c;
							break;
						}
					}
				}
				if (ReferenceEquals(next, null))
					return null;
				cur = next;
			}
			return cur;
		}

		[Obsolete("FindChild has been deprecated. Use Find instead.")]
		public Transform FindChild(string name)
		{
			return Find(name);
		}

		public bool IsChildOf(Transform parent)
		{
			for (Transform t = this; !ReferenceEquals(t, null); t = t.m_Parent)
			{
				if (ReferenceEquals(t, parent))
					return true;
			}
			return false;
		}

		public void DetachChildren()
		{
			foreach (Transform c in m_Children.ToArray())
				c.SetParent(null, true);
		}

		public int GetSiblingIndex()
		{
			if (ReferenceEquals(m_Parent, null))
			{
				int i = 0;
				foreach (GameObject go in EngineHost.RootObjects)
				{
					if (ReferenceEquals(go.m_Transform, this))
						return i;
					i++;
				}
				return 0;
			}
			return m_Parent.m_Children.IndexOf(this);
		}

		public void SetSiblingIndex(int index)
		{
			// This stub does nothing for a root transform, unlike Unity, which reorders root
			// objects within the scene.
			if (ReferenceEquals(m_Parent, null))
				return;
			List<Transform> list = m_Parent.m_Children;
			list.Remove(this);
			if (index < 0)
				index = 0;
			if (index > list.Count)
				index = list.Count;
			list.Insert(index, this);
		}

		public void SetAsFirstSibling()
		{
			SetSiblingIndex(0);
		}

		public void SetAsLastSibling()
		{
			SetSiblingIndex(int.MaxValue);
		}

		/// <summary>
		/// Unity's enumerator reads the live child list by index, so moving or destroying children
		/// during a loop can behave differently there than with this snapshot.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			// a copy, so that children may be moved or destroyed inside the loop
			return m_Children.ToArray().GetEnumerator();
		}
	}
}
