// Stand-in for the engine's UnityEngine.Input (engine stand-in): touches, mouse and keys that the host queues for the coming frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4,
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 rawPosition { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }

		public Touch(int fingerId, Vector2 position, TouchPhase phase)
		{
			this.fingerId = fingerId;
			this.position = position;
			this.rawPosition = position;
			this.deltaPosition = Vector2.zero;
			this.deltaTime = 0f;
			this.tapCount = phase == TouchPhase.Began ? 1 : 0;
			this.phase = phase;
		}
	}

	public sealed class Input
	{
		static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
		static readonly List<KeyValuePair<KeyCode, bool>> s_Queue = new List<KeyValuePair<KeyCode, bool>>();
		static Vector3 s_MousePosition;
		static Vector3 s_MouseDelta;
		static Vector3? s_QueuedMouse;
		static Touch[] s_Touches = new Touch[0];
		static Touch[] s_QueuedTouches;

		public static bool simulateMouseWithTouches { get; set; } = true;
		public static bool multiTouchEnabled { get; set; } = true;
		public static bool imeIsSelected { get { return false; } }
		/// <summary>
		/// Settable here and never read from a sensor, unlike Unity, where acceleration is
		/// read-only and comes from the device's accelerometer.
		/// </summary>
		public static Vector3 acceleration { get; set; }
		public static string inputString { get; private set; } = string.Empty;

		// ---- host side ----

		internal static KeyCode MouseKey(int button)
		{
			return (KeyCode)((int)KeyCode.Mouse0 + button);
		}

		internal static void QueueMousePosition(Vector3 position)
		{
			s_QueuedMouse = position;
		}

		internal static void QueueButton(KeyCode key, bool down)
		{
			s_Queue.Add(new KeyValuePair<KeyCode, bool>(key, down));
		}

		internal static void QueueTouches(Touch[] touches)
		{
			s_QueuedTouches = touches ?? new Touch[0];
		}

		internal static void BeginFrame()
		{
			List<KeyValuePair<KeyCode, bool>> queue = new List<KeyValuePair<KeyCode, bool>>(s_Queue);
			s_Queue.Clear();

			// touches: a new set from the host, or last frame's carried on (ended ones go, the rest stand still)
			if (s_QueuedTouches != null)
			{
				s_Touches = s_QueuedTouches;
				s_QueuedTouches = null;
			}
			else if (s_Touches.Length > 0)
			{
				List<Touch> kept = new List<Touch>();
				foreach (Touch t in s_Touches)
				{
					if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
						continue;
					Touch s = t;
					s.phase = TouchPhase.Stationary;
					s.deltaPosition = Vector2.zero;
					kept.Add(s);
				}
				s_Touches = kept.ToArray();
			}
			for (int i = 0; i < s_Touches.Length; i++)
			{
				Touch t = s_Touches[i];
				t.deltaTime = Time.deltaTime;
				s_Touches[i] = t;
			}

			Vector3 before = s_MousePosition;
			if (s_QueuedMouse.HasValue)
			{
				s_MousePosition = s_QueuedMouse.Value;
				s_QueuedMouse = null;
			}
			else if (simulateMouseWithTouches && s_Touches.Length > 0)
			{
				Touch first = s_Touches[0];
				s_MousePosition = new Vector3(first.position.x, first.position.y, 0f);
				bool hasMouse0 = queue.Exists(k => k.Key == KeyCode.Mouse0);
				if (!hasMouse0)
				{
					if (first.phase == TouchPhase.Began)
						queue.Add(new KeyValuePair<KeyCode, bool>(KeyCode.Mouse0, true));
					else if (first.phase == TouchPhase.Ended || first.phase == TouchPhase.Canceled)
						queue.Add(new KeyValuePair<KeyCode, bool>(KeyCode.Mouse0, false));
				}
			}
			s_MouseDelta = s_MousePosition - before;

			foreach (KeyValuePair<KeyCode, bool> k in queue)
			{
				if (k.Value)
				{
					if (s_Held.Add(k.Key))
						s_Down.Add(k.Key);
				}
				else if (s_Held.Contains(k.Key))
				{
					// pressed and released before one frame: the release waits for the next frame
					if (s_Down.Contains(k.Key))
						s_Queue.Add(k);
					else
					{
						s_Held.Remove(k.Key);
						s_Up.Add(k.Key);
					}
				}
			}
			inputString = TypedText();
		}

		// the text typed this frame (inputString): the keys that went down, as a keyboard gives them
		static string TypedText()
		{
			// Unity yields every character typed, as the keyboard layout gives it. This gives only
			// letters, digits, space, backspace and newline, and Shift changes only the case of
			// letters.
			bool shift = s_Held.Contains(KeyCode.LeftShift) || s_Held.Contains(KeyCode.RightShift);
			string text = string.Empty;
			foreach (KeyCode key in s_Down)
			{
				if (key >= KeyCode.A && key <= KeyCode.Z)
					text += (char)((shift ? 'A' : 'a') + (key - KeyCode.A));
				else if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9)
					text += (char)('0' + (key - KeyCode.Alpha0));
				else if (key == KeyCode.Space)
					text += ' ';
				else if (key == KeyCode.Backspace)
					text += '\b';
				else if (key == KeyCode.Return || key == KeyCode.KeypadEnter)
					text += '\n';
			}
			return text;
		}

		internal static void EndFrame()
		{
			s_Down.Clear();
			s_Up.Clear();
			s_MouseDelta = Vector3.zero;
		}

		internal static void Reset()
		{
			s_Held.Clear();
			s_Down.Clear();
			s_Up.Clear();
			s_Queue.Clear();
			s_MousePosition = Vector3.zero;
			s_MouseDelta = Vector3.zero;
			s_QueuedMouse = null;
			s_Touches = new Touch[0];
			s_QueuedTouches = null;
		}

		// ---- game side ----

		public static int touchCount
		{
			get { return s_Touches.Length; }
		}

		public static Touch[] touches
		{
			get { return (Touch[])s_Touches.Clone(); }
		}

		public static bool touchSupported
		{
			// Always true here, unlike Unity, where touchSupported reports whether the device can
			// take touch input.
			get { return true; }
		}

		public static Touch GetTouch(int index)
		{
			if (index < 0 || index >= s_Touches.Length)
				throw new ArgumentException("Index out of bounds.");
			return s_Touches[index];
		}

		public static Vector3 mousePosition
		{
			get { return s_MousePosition; }
		}

		public static bool mousePresent
		{
			// Always true here, while Unity reports whether a mouse is attached.
			get { return true; }
		}

		public static Vector2 mouseScrollDelta
		{
			// Always zero, as is the Mouse ScrollWheel axis, whereas Unity reports the wheel
			// movement of the frame.
			get { return Vector2.zero; }
		}

		public static bool GetMouseButton(int button)
		{
			return s_Held.Contains(MouseKey(button));
		}

		public static bool GetMouseButtonDown(int button)
		{
			return s_Down.Contains(MouseKey(button));
		}

		public static bool GetMouseButtonUp(int button)
		{
			return s_Up.Contains(MouseKey(button));
		}

		public static bool GetKey(KeyCode key)
		{
			return s_Held.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return s_Down.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return s_Up.Contains(key);
		}

		public static bool GetKey(string name)
		{
			return s_Held.Contains(KeyFromName(name));
		}

		public static bool GetKeyDown(string name)
		{
			return s_Down.Contains(KeyFromName(name));
		}

		public static bool GetKeyUp(string name)
		{
			return s_Up.Contains(KeyFromName(name));
		}

		public static bool anyKey
		{
			get { return s_Held.Count > 0; }
		}

		public static bool anyKeyDown
		{
			get { return s_Down.Count > 0; }
		}

		static KeyCode KeyFromName(string name)
		{
			if (string.IsNullOrEmpty(name))
				throw new ArgumentException("Input Key named: " + name + " is unknown");
			string n = name.Trim().ToLowerInvariant();
			switch (n)
			{
				case "up": return KeyCode.UpArrow;
				case "down": return KeyCode.DownArrow;
				case "left": return KeyCode.LeftArrow;
				case "right": return KeyCode.RightArrow;
				case "enter": return KeyCode.KeypadEnter;
				case "return": return KeyCode.Return;
				case "esc": return KeyCode.Escape;
			}
			if (n.Length == 1 && n[0] >= '0' && n[0] <= '9')
				return (KeyCode)((int)KeyCode.Alpha0 + (n[0] - '0'));
			if (n.StartsWith("[") && n.EndsWith("]") && n.Length == 3 && char.IsDigit(n[1]))
				return (KeyCode)((int)KeyCode.Keypad0 + (n[1] - '0'));
			string compact = n.Replace(" ", "");
			KeyCode k;
			if (Enum.TryParse(compact, true, out k))
				return k;
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}

		static float KeyAxis(KeyCode negative, KeyCode negative2, KeyCode positive, KeyCode positive2)
		{
			float v = 0f;
			if (s_Held.Contains(negative) || s_Held.Contains(negative2))
				v -= 1f;
			if (s_Held.Contains(positive) || s_Held.Contains(positive2))
				v += 1f;
			return v;
		}

		public static float GetAxis(string axisName)
		{
			switch (axisName)
			{
				case "Mouse X": return s_MouseDelta.x * 0.1f;
				case "Mouse Y": return s_MouseDelta.y * 0.1f;
				case "Mouse ScrollWheel": return 0f;
				// Keys give -1, 0 or +1 at once. Unity's GetAxis eases keyboard axes in and out by
				// sensitivity and gravity, and only GetAxisRaw skips that, so here both return the
				// same raw value.
				case "Horizontal": return KeyAxis(KeyCode.LeftArrow, KeyCode.A, KeyCode.RightArrow, KeyCode.D);
				case "Vertical": return KeyAxis(KeyCode.DownArrow, KeyCode.S, KeyCode.UpArrow, KeyCode.W);
			}
			throw new ArgumentException("Input Axis " + axisName + " is not setup.");
		}

		public static float GetAxisRaw(string axisName)
		{
			return GetAxis(axisName);
		}

		static KeyCode[] ButtonKeys(string buttonName)
		{
			// A fixed table imitating Unity's default Input Manager buttons for keyboard and
			// mouse, while Unity reads the project's own Input Manager settings.
			switch (buttonName)
			{
				case "Fire1": return new[] { KeyCode.Mouse0, KeyCode.LeftControl };
				case "Fire2": return new[] { KeyCode.Mouse1, KeyCode.LeftAlt };
				case "Fire3": return new[] { KeyCode.Mouse2, KeyCode.LeftShift };
				case "Jump": return new[] { KeyCode.Space };
				case "Submit": return new[] { KeyCode.Return, KeyCode.KeypadEnter, KeyCode.Space };
				case "Cancel": return new[] { KeyCode.Escape };
			}
			throw new ArgumentException("Input Button " + buttonName + " is not setup.");
		}

		static bool AnyIn(HashSet<KeyCode> set, string buttonName)
		{
			foreach (KeyCode k in ButtonKeys(buttonName))
			{
				if (set.Contains(k))
					return true;
			}
			return false;
		}

		public static bool GetButton(string buttonName)
		{
			return AnyIn(s_Held, buttonName);
		}

		public static bool GetButtonDown(string buttonName)
		{
			return AnyIn(s_Down, buttonName);
		}

		public static bool GetButtonUp(string buttonName)
		{
			return AnyIn(s_Up, buttonName);
		}

		public static void ResetInputAxes()
		{
			s_Held.Clear();
			s_Down.Clear();
			s_Up.Clear();
		}
	}
}
