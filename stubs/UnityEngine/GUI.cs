// Stand-in for the engine's immediate-mode GUI (GUI, GUIStyle, GUIContent ...): settings are held, nothing is
// drawn, and no control is ever clicked (a Button returns false, a TextField returns its text).
using System;

namespace UnityEngine
{
	public enum FontStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldAndItalic = 3,
	}

	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1,
		UpperRight = 2,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5,
		LowerLeft = 6,
		LowerCenter = 7,
		LowerRight = 8,
	}

	public class GUIStyleState
	{
		public Texture2D background { get; set; }
		public Color textColor { get; set; } = Color.black;
	}

	public class GUIContent
	{
		public GUIContent()
		{
			text = string.Empty;
			tooltip = string.Empty;
		}

		public GUIContent(string text)
			: this(text, null, string.Empty)
		{
		}

		public GUIContent(Texture image)
			: this(string.Empty, image, string.Empty)
		{
		}

		public GUIContent(string text, Texture image)
			: this(text, image, string.Empty)
		{
		}

		public GUIContent(string text, string tooltip)
			: this(text, null, tooltip)
		{
		}

		public GUIContent(string text, Texture image, string tooltip)
		{
			this.text = text;
			this.image = image;
			this.tooltip = tooltip;
		}

		public GUIContent(GUIContent src)
			: this(src.text, src.image, src.tooltip)
		{
		}

		public string text { get; set; }
		public Texture image { get; set; }
		public string tooltip { get; set; }
	}

	public class GUIStyle
	{
		public GUIStyle()
		{
		}

		public GUIStyle(GUIStyle other)
		{
			name = other.name;
			fontSize = other.fontSize;
			fontStyle = other.fontStyle;
			alignment = other.alignment;
			wordWrap = other.wordWrap;
			richText = other.richText;
			fixedWidth = other.fixedWidth;
			fixedHeight = other.fixedHeight;
			normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
			hover = new GUIStyleState { background = other.hover.background, textColor = other.hover.textColor };
			active = new GUIStyleState { background = other.active.background, textColor = other.active.textColor };
		}

		public string name { get; set; } = string.Empty;
		public int fontSize { get; set; }
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public bool wordWrap { get; set; }
		public bool richText { get; set; } = true;
		public float fixedWidth { get; set; }
		public float fixedHeight { get; set; }
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public GUIStyleState hover { get; set; } = new GUIStyleState();
		public GUIStyleState active { get; set; } = new GUIStyleState();
	}

	public static class GUI
	{
		public static Color color { get; set; } = Color.white;
		public static Color backgroundColor { get; set; } = Color.white;
		public static Color contentColor { get; set; } = Color.white;
		public static bool enabled { get; set; } = true;
		public static int depth { get; set; }

		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
		public static void Label(Rect position, GUIContent content) { }
		public static void Label(Rect position, GUIContent content, GUIStyle style) { }

		public static void Box(Rect position, string text) { }
		public static void Box(Rect position, string text, GUIStyle style) { }

		public static bool Button(Rect position, string text) { return false; }
		public static bool Button(Rect position, string text, GUIStyle style) { return false; }
		public static bool Button(Rect position, GUIContent content) { return false; }
		public static bool Button(Rect position, GUIContent content, GUIStyle style) { return false; }

		public static bool RepeatButton(Rect position, string text) { return false; }
		public static bool RepeatButton(Rect position, string text, GUIStyle style) { return false; }

		public static string TextField(Rect position, string text) { return text; }
		/// <summary>
		/// maxLength is ignored here, so text longer than it comes back whole, while Unity's
		/// TextField cuts the text it returns to maxLength characters.
		/// </summary>
		public static string TextField(Rect position, string text, int maxLength) { return text; }
		public static string TextField(Rect position, string text, GUIStyle style) { return text; }

		public static void BeginGroup(Rect position) { }
		public static void BeginGroup(Rect position, string text) { }
		public static void EndGroup() { }
	}
}
