// Stand-in for the engine's coroutine types (engine stand-in): Coroutine, YieldInstruction and the wait objects.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Root;
		internal string m_MethodName;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal bool m_Done;
		internal Coroutines.Wait m_Wait;
		internal float m_WaitUntil;
		internal object m_WaitObject;
		internal int m_LastStepFrame = -1;

		internal Coroutine()
		{
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;

		public WaitForSeconds(float seconds)
		{
			m_Seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return keepWaiting;
		}

		public virtual void Reset()
		{
		}
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;

		public WaitUntil(Func<bool> predicate)
		{
			m_Predicate = predicate;
		}

		public override bool keepWaiting
		{
			get { return !m_Predicate(); }
		}
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;

		public WaitWhile(Func<bool> predicate)
		{
			m_Predicate = predicate;
		}

		public override bool keepWaiting
		{
			get { return m_Predicate(); }
		}
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float m_Until;

		public WaitForSecondsRealtime(float time)
		{
			m_Until = Time.realtimeSinceStartup + time;
		}

		public override bool keepWaiting
		{
			get { return Time.realtimeSinceStartup < m_Until; }
		}
	}

	// an operation that finishes later (a level load, a bundle, an unload); done is set by its owner
	public class AsyncOperation : YieldInstruction
	{
		internal bool m_IsDone;
		internal float m_Progress;

		public bool isDone
		{
			get { return m_IsDone; }
		}

		public float progress
		{
			get { return isDone ? 1f : m_Progress; }
		}

		/// <summary>
		/// priority only stores the value set on it, and nothing in these stubs reads it; Unity
		/// uses it to order the pending asynchronous operations.
		/// </summary>
		public int priority { get; set; }

		public bool allowSceneActivation { get; set; } = true;

		internal void SetDone()
		{
			m_Progress = 1f;
			m_IsDone = true;
		}
	}
}
