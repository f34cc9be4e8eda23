// Engine stand-in: calls the MonoBehaviour messages (Awake, OnEnable, Start, Update ...) by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Lifecycle
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		static readonly Dictionary<(Type, string), MethodInfo[]> s_Methods = new Dictionary<(Type, string), MethodInfo[]>();
		static readonly Dictionary<(Type, string, Type), MethodInfo> s_Lifecycle = new Dictionary<(Type, string, Type), MethodInfo>();
		static readonly Dictionary<string, Type> s_TypesByName = new Dictionary<string, Type>();

		// every method of that name from the most derived class up to MonoBehaviour
		static MethodInfo[] MethodsNamed(Type type, string name)
		{
			lock (s_Methods)
			{
				MethodInfo[] found;
				if (s_Methods.TryGetValue((type, name), out found))
					return found;
				List<MethodInfo> list = new List<MethodInfo>();
				HashSet<MethodInfo> seenBase = new HashSet<MethodInfo>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				{
					foreach (MethodInfo m in t.GetMethods(Flags))
					{
						if (m.Name != name || m.IsGenericMethodDefinition)
							continue;
						// an override is reached through the most derived one already
						MethodInfo b = m.GetBaseDefinition();
						if (seenBase.Contains(b))
							continue;
						seenBase.Add(b);
						list.Add(m);
					}
				}
				found = list.ToArray();
				s_Methods[(type, name)] = found;
				return found;
			}
		}

		// the lifecycle method with no parameter (or the given parameter type), or null
		internal static MethodInfo FindLifecycle(Type type, string name, Type paramType = null)
		{
			var key = (type, name, paramType ?? typeof(void));
			lock (s_Lifecycle)
			{
				MethodInfo found;
				if (s_Lifecycle.TryGetValue(key, out found))
					return found;
			}
			MethodInfo result = null;
			foreach (MethodInfo m in MethodsNamed(type, name))
			{
				ParameterInfo[] ps = m.GetParameters();
				if (paramType == null ? ps.Length == 0 : (ps.Length == 1 && ps[0].ParameterType == paramType))
				{
					result = m;
					break;
				}
			}
			lock (s_Lifecycle)
				s_Lifecycle[key] = result;
			return result;
		}

		// a SendMessage / StartCoroutine(string) receiver: one parameter that takes the value, or none
		internal static MethodInfo FindMessage(Type type, string name, object value)
		{
			MethodInfo noParam = null;
			foreach (MethodInfo m in MethodsNamed(type, name))
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 1)
				{
					Type pt = ps[0].ParameterType;
					if (value == null ? (!pt.IsValueType || Nullable.GetUnderlyingType(pt) != null) : pt.IsInstanceOfType(value))
						return m;
				}
				else if (ps.Length == 0 && noParam == null)
				{
					noParam = m;
				}
			}
			if (noParam != null)
				return noParam;
			// a value-type parameter with no value given gets its default
			foreach (MethodInfo m in MethodsNamed(type, name))
			{
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 1 && value == null)
					return m;
			}
			return null;
		}

		internal static object InvokeMessage(object target, MethodInfo m, object value, bool rethrow = false)
		{
			ParameterInfo[] ps = m.GetParameters();
			object[] args;
			if (ps.Length == 0)
				args = null;
			else
			{
				object v = value;
				if (v == null && ps[0].ParameterType.IsValueType)
					v = Activator.CreateInstance(ps[0].ParameterType);
				args = new object[] { v };
			}
			try
			{
				return m.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				// Unity only logs here and never rethrows. This stub rethrows when the caller asks
				// for it and the host flag is set.
				if (rethrow && EngineHost.RethrowExceptions)
					throw;
				return null;
			}
		}

		// calls a lifecycle message; an exception is logged and the frame goes on, as in the engine
		internal static object Call(MonoBehaviour mb, string name)
		{
			MethodInfo m = FindLifecycle(mb.GetType(), name);
			if (m == null)
				return null;
			return Invoke(mb, m, null);
		}

		internal static object Call(MonoBehaviour mb, string name, Type paramType, object arg)
		{
			MethodInfo m = FindLifecycle(mb.GetType(), name, paramType);
			if (m == null)
				return null;
			return Invoke(mb, m, new object[] { arg });
		}

		static object Invoke(MonoBehaviour mb, MethodInfo m, object[] args)
		{
			try
			{
				return m.Invoke(mb, args);
			}
			catch (TargetInvocationException e)
			{
				Exception inner = e.InnerException ?? e;
				Debug.LogException(inner, mb);
				// Unity only logs an exception thrown by a message and goes on. With
				// EngineHost.RethrowExceptions set, this stub also throws it again, wrapped in an
				// exception naming the method.
				if (EngineHost.RethrowExceptions)
					throw new Exception(m.DeclaringType.Name + "." + m.Name + " threw", inner);
				return null;
			}
		}

		internal static bool HasMessage(MonoBehaviour mb, string name)
		{
			return FindLifecycle(mb.GetType(), name) != null;
		}

		// ---- state changes ----

		internal static void AwakeAndEnable(MonoBehaviour mb)
		{
			GameObject go = mb.m_GameObject;
			if (!mb.m_Awoken)
			{
				mb.m_Awoken = true;
				Call(mb, "Awake");
			}
			if (mb.m_Enabled && !mb.m_Running && !mb.m_Destroyed && go.IsLiveAndActive)
			{
				mb.m_Running = true;
				Call(mb, "OnEnable");
			}
		}

		internal static void Disable(MonoBehaviour mb)
		{
			if (!mb.m_Running)
				return;
			mb.m_Running = false;
			Call(mb, "OnDisable");
		}

		internal static void EnabledChanged(MonoBehaviour mb, bool enabled)
		{
			GameObject go = mb.m_GameObject;
			if (ReferenceEquals(go, null) || !go.IsLiveAndActive || mb.m_Destroyed)
				return;
			if (enabled)
				AwakeAndEnable(mb);
			else
				Disable(mb);
		}

		// the object's activity in the hierarchy changed: Awake/OnEnable or OnDisable down the tree
		internal static void ActivationChanged(GameObject go, bool nowActive)
		{
			if (nowActive)
			{
				foreach (Component c in go.m_Components.ToArray())
				{
					if (c is MonoBehaviour mb && !mb.m_Destroyed && go.IsLiveAndActive)
						AwakeAndEnable(mb);
				}
			}
			else
			{
				foreach (Component c in go.m_Components.ToArray())
				{
					if (c is MonoBehaviour mb && !mb.m_Destroyed)
					{
						Disable(mb);
						// deactivating the object stops its coroutines
						mb.StopAllCoroutines();
					}
				}
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
			{
				GameObject cg = child.m_GameObject;
				if (cg.m_ActiveSelf && !cg.m_Destroyed && cg.IsLiveAndActive == nowActive)
					ActivationChanged(cg, nowActive);
			}
		}

		// ---- messages ----

		internal static bool SendMessageTo(GameObject go, string methodName, object value)
		{
			if (!Object.IsAlive(go) || !go.activeInHierarchy)
				return false;
			bool received = false;
			foreach (Component c in go.m_Components.ToArray())
			{
				if (!(c is MonoBehaviour mb) || mb.m_Destroyed)
					continue;
				MethodInfo m = FindMessage(mb.GetType(), methodName, value);
				if (m == null)
					continue;
				received = true;
				InvokeMessage(mb, m, value);
			}
			return received;
		}

		// ---- type names ----

		internal static bool TypeNameMatches(Type t, string name)
		{
			return t.Name == name || t.FullName == name;
		}

		internal static Type FindTypeByName(string name)
		{
			lock (s_TypesByName)
			{
				Type found;
				if (s_TypesByName.TryGetValue(name, out found))
					return found;
				// the game assembly first, as the engine looks up script names
				List<Assembly> assemblies = new List<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
				int game = assemblies.FindIndex(a => a.GetName().Name == "Assembly-CSharp");
				if (game > 0)
				{
					assemblies.Insert(0, assemblies[game]);
					assemblies.RemoveAt(game + 1);
				}
				foreach (Assembly a in assemblies)
				{
					Type[] types;
					try { types = a.GetTypes(); }
					catch (ReflectionTypeLoadException e) { types = e.Types; }
					foreach (Type t in types)
					{
						if (t != null && (t.Name == name || t.FullName == name) && typeof(Component).IsAssignableFrom(t))
						{
							found = t;
							break;
						}
					}
					if (found != null)
						break;
				}
				// not found yet: the assembly may load later
				if (found != null)
					s_TypesByName[name] = found;
				return found;
			}
		}
	}
}
