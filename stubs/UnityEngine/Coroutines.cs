// Engine stand-in: runs coroutines (yield null, WaitForSeconds, end of frame, WWW, async operations, nested routines) and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Coroutines
	{
		internal enum Wait
		{
			NextFrame,
			Seconds,
			EndOfFrame,
			FixedUpdate,
			Coroutine,
			Www,
			AsyncOperation,
			Custom,
		}

		static readonly List<Coroutine> s_All = new List<Coroutine>();

		internal static void Clear()
		{
			s_All.Clear();
		}

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine c = new Coroutine();
			c.m_Owner = owner;
			c.m_Root = routine;
			c.m_MethodName = methodName;
			c.m_Stack.Push(routine);
			if (ReferenceEquals(owner.m_GameObject, null) || !owner.m_GameObject.IsLiveAndActive || owner.m_Destroyed)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				c.m_Done = true;
				return c;
			}
			owner.m_Coroutines.Add(c);
			s_All.Add(c);
			Step(c);
			return c;
		}

		internal static void Stop(Coroutine c)
		{
			if (c.m_Done)
				return;
			Finish(c);
		}

		static void Finish(Coroutine c)
		{
			c.m_Done = true;
			c.m_Stack.Clear();
			c.m_WaitObject = null;
			if (!ReferenceEquals(c.m_Owner, null))
				c.m_Owner.m_Coroutines.Remove(c);
		}

		// runs the routine up to its next yield and notes what it waits for
		static void Step(Coroutine c)
		{
			c.m_LastStepFrame = Time.frameCount;
			int guard = 0;
			while (!c.m_Done)
			{
				if (c.m_Stack.Count == 0)
				{
					Finish(c);
					return;
				}
				IEnumerator top = c.m_Stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e, c.m_Owner);
					Finish(c);
					if (EngineHost.RethrowExceptions)
						throw;
					return;
				}
				if (c.m_Done)
					return;
				if (!moved)
				{
					c.m_Stack.Pop();
					// a nested routine that ended goes back to its caller at once, within reason
					if (++guard > 10000)
					{
						SetWait(c, Wait.NextFrame, null);
						return;
					}
					continue;
				}
				object y = top.Current;
				if (y == null)
				{
					SetWait(c, Wait.NextFrame, null);
				}
				else if (y is WaitForSeconds ws)
				{
					SetWait(c, Wait.Seconds, null);
					c.m_WaitUntil = Time.time + ws.m_Seconds;
				}
				else if (y is WaitForEndOfFrame)
				{
					SetWait(c, Wait.EndOfFrame, null);
				}
				else if (y is WaitForFixedUpdate)
				{
					SetWait(c, Wait.FixedUpdate, null);
				}
				else if (y is Coroutine co)
				{
					SetWait(c, co.m_Done ? Wait.NextFrame : Wait.Coroutine, co);
				}
				else if (y is WWW www)
				{
					SetWait(c, Wait.Www, www);
				}
				else if (y is AsyncOperation op)
				{
					SetWait(c, Wait.AsyncOperation, op);
				}
				else if (y is CustomYieldInstruction cy)
				{
					SetWait(c, Wait.Custom, cy);
				}
				else if (y is IEnumerator nested)
				{
					c.m_Stack.Push(nested);
					if (++guard > 10000)
					{
						SetWait(c, Wait.NextFrame, null);
						return;
					}
					continue;
				}
				else
				{
					SetWait(c, Wait.NextFrame, null);
				}
				return;
			}
		}

		static void SetWait(Coroutine c, Wait w, object o)
		{
			c.m_Wait = w;
			c.m_WaitObject = o;
		}

		static bool Ready(Coroutine c)
		{
			switch (c.m_Wait)
			{
				case Wait.NextFrame:
					return true;
				case Wait.Seconds:
					return Time.time >= c.m_WaitUntil;
				case Wait.Coroutine:
					return ((Coroutine)c.m_WaitObject).m_Done;
				case Wait.Www:
					return ((WWW)c.m_WaitObject).isDone;
				case Wait.AsyncOperation:
					return ((AsyncOperation)c.m_WaitObject).isDone;
				case Wait.Custom:
					try
					{
						return !((CustomYieldInstruction)c.m_WaitObject).keepWaiting;
					}
					catch (Exception e)
					{
						Debug.LogException(e, c.m_Owner);
						Finish(c);
						return false;
					}
				default:
					return false;
			}
		}

		// resumes the routines whose wait of this kind is over; a routine moves at most once a frame
		// (except end of frame / fixed update, which come after the normal pass)
		internal static void Resume(bool endOfFrame, bool fixedUpdate)
		{
			if (s_All.Count == 0)
				return;
			Coroutine[] snapshot = s_All.ToArray();
			int frame = Time.frameCount;
			foreach (Coroutine c in snapshot)
			{
				if (c.m_Done)
					continue;
				if (!Object.IsAlive(c.m_Owner))
				{
					Finish(c);
					continue;
				}
				if (endOfFrame)
				{
					if (c.m_Wait != Wait.EndOfFrame)
						continue;
				}
				else if (fixedUpdate)
				{
					if (c.m_Wait != Wait.FixedUpdate)
						continue;
				}
				else
				{
					if (c.m_Wait == Wait.EndOfFrame || c.m_Wait == Wait.FixedUpdate)
						continue;
					if (c.m_LastStepFrame >= frame)
						continue;
					if (!Ready(c))
						continue;
				}
				Step(c);
			}
			s_All.RemoveAll(x => x.m_Done);
		}
	}

	internal static class Invokes
	{
		sealed class Entry
		{
			public MonoBehaviour owner;
			public string method;
			public float time;
			public float rate;
			public bool cancelled;
		}

		static readonly List<Entry> s_Entries = new List<Entry>();

		internal static void Clear()
		{
			s_Entries.Clear();
		}

		internal static void Add(MonoBehaviour owner, string method, float delay, float rate)
		{
			s_Entries.Add(new Entry { owner = owner, method = method, time = Time.time + Math.Max(0f, delay), rate = rate });
		}

		internal static void Cancel(MonoBehaviour owner, string method)
		{
			foreach (Entry e in s_Entries)
			{
				if (ReferenceEquals(e.owner, owner) && (method == null || e.method == method))
					e.cancelled = true;
			}
			s_Entries.RemoveAll(x => x.cancelled);
		}

		internal static bool IsInvoking(MonoBehaviour owner, string method)
		{
			foreach (Entry e in s_Entries)
			{
				if (!e.cancelled && ReferenceEquals(e.owner, owner) && (method == null || e.method == method))
					return true;
			}
			return false;
		}

		internal static void Run()
		{
			if (s_Entries.Count == 0)
				return;
			float now = Time.time;
			foreach (Entry e in s_Entries.ToArray())
			{
				if (e.cancelled || e.time > now)
					continue;
				if (!Object.IsAlive(e.owner))
				{
					e.cancelled = true;
					continue;
				}
				if (e.rate > 0f)
					e.time += e.rate;
				else
					e.cancelled = true;
				MethodInfo m = Lifecycle.FindLifecycle(e.owner.GetType(), e.method);
				if (m == null)
				{
					Debug.LogError("Trying to Invoke method: " + e.owner.GetType().Name + "." + e.method + " couldn't be called.");
					continue;
				}
				Lifecycle.InvokeMessage(e.owner, m, null);
			}
			s_Entries.RemoveAll(x => x.cancelled);
		}
	}
}
