// Drives the engine stand-in's frames for the tests.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace Tests.Support
{
	public static class Frames
	{
		/// <summary>A clean engine with its own save folder.</summary>
		public static string Fresh()
		{
			EngineHost.Reset();
			string save = Path.Combine(Path.GetTempPath(), "obnerix-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(save);
			EngineHost.PersistentDataPath = save;
			EngineHost.TemporaryCachePath = Path.Combine(save, "cache");
			Directory.CreateDirectory(EngineHost.TemporaryCachePath);
			EngineHost.FixedFrameDelta = 1f / 30f;
			return save;
		}

		/// <summary>
		/// Runs frames until the condition holds; false if it never did within the time. With
		/// frameMs, each frame lasts at least that long, as on a device (the host paces them so).
		/// </summary>
		public static bool RunUntil(Func<bool> condition, double seconds = 60, int frameMs = 0)
		{
			DateTime until = DateTime.UtcNow.AddSeconds(seconds);
			while (DateTime.UtcNow < until)
			{
				DateTime frameEnd = DateTime.UtcNow.AddMilliseconds(frameMs);
				EngineHost.RunFrame();
				if (condition()) return true;
				TimeSpan rest = frameEnd - DateTime.UtcNow;
				if (rest > TimeSpan.Zero) System.Threading.Thread.Sleep(rest);
			}
			return false;
		}

		/// <summary>
		/// The game starts in a new process: every static of the game's code is as a new process
		/// has it (each field back to its default, each type's static initializer run again), and
		/// the managers Instance.Awake gets from Singleton are made anew rather than kept from an
		/// earlier test (their objects are gone).
		/// </summary>
		public static void NewProcess()
		{
			foreach (Type type in typeof(Instance).Assembly.GetTypes())
			{
				if (type.ContainsGenericParameters || type.Name.StartsWith("<PrivateImplementationDetails>")) continue;
				foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!field.IsLiteral && !field.IsInitOnly) field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
				}
				// Reflection runs a type initializer once only: its code is called directly.
				if (null != type.TypeInitializer) unsafe { ((delegate*<void>)type.TypeInitializer.MethodHandle.GetFunctionPointer())(); }
				if (typeof(SingletonInterface).IsAssignableFrom(type) && type.IsClass && !type.IsAbstract && null != type.GetConstructor(Type.EmptyTypes))
				{
					typeof(Singleton<>).MakeGenericType(type).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
				}
			}
		}
	}
}
