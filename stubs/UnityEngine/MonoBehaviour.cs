// Stand-in for the engine's UnityEngine.MonoBehaviour (engine stand-in): lifecycle state, coroutines, Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken;
		internal bool m_Started;
		// OnEnable was called and OnDisable not yet
		internal bool m_Running;
		internal long m_CreationOrder;
		internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

		public bool useGUILayout { get; set; } = true;

		public static void print(object message)
		{
			Debug.Log(message);
		}

		// ---- coroutines ----

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			// A null routine logs an error and returns null here; Unity throws a
			// NullReferenceException.
			if (routine == null)
			{
				Debug.LogError("StartCoroutine: routine is null");
				return null;
			}
			return Coroutines.Start(this, routine, null);
		}

		public Coroutine StartCoroutine_Auto(IEnumerator routine)
		{
			return StartCoroutine(routine);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			return StartCoroutine(methodName, null);
		}

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Lifecycle.FindMessage(GetType(), methodName, value);
			if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			IEnumerator routine = (IEnumerator)Lifecycle.InvokeMessage(this, m, value, true);
			if (routine == null)
				return null;
			return Coroutines.Start(this, routine, methodName);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			if (routine == null)
				return;
			foreach (Coroutine c in m_Coroutines.ToArray())
			{
				if (ReferenceEquals(c.m_Root, routine))
					Coroutines.Stop(c);
			}
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null && ReferenceEquals(routine.m_Owner, this))
				Coroutines.Stop(routine);
		}

		public void StopCoroutine(string methodName)
		{
			foreach (Coroutine c in m_Coroutines.ToArray())
			{
				if (c.m_MethodName == methodName)
					Coroutines.Stop(c);
			}
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in m_Coroutines.ToArray())
				Coroutines.Stop(c);
		}

		// ---- invoke ----

		public void Invoke(string methodName, float time)
		{
			Invokes.Add(this, methodName, time, -1f);
		}

		/// <summary>
		/// A negative rate gives one call and no error here, as Invokes.Run drops entries whose
		/// rate is not positive; Unity throws a UnityException for such a rate.
		/// </summary>
		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			Invokes.Add(this, methodName, time, repeatRate);
		}

		public void CancelInvoke()
		{
			Invokes.Cancel(this, null);
		}

		public void CancelInvoke(string methodName)
		{
			Invokes.Cancel(this, methodName);
		}

		public bool IsInvoking()
		{
			return Invokes.IsInvoking(this, null);
		}

		public bool IsInvoking(string methodName)
		{
			return Invokes.IsInvoking(this, methodName);
		}
	}
}
