/*
 * Base for debug overlays that draw IMGUI text with a black outline. One default GUIStyle is
 * shared by all instances and created on first use.
 */
using UnityEngine;

/// <summary>
/// DebugManagerが名前で追加するデバッグ表示の基底.
/// </summary>
public abstract class DebugBase : MonoBehaviour
{
	private static GUIStyle _defaultStyle = null;

	/// <summary>
	/// 縁取り(黒)をつけた文字を表示します.
	/// </summary>
	protected void showRoundColor(Rect rect, string text, GUIStyle style)
	{
		if (null == style)
		{
			if (null == _defaultStyle)
			{
				_defaultStyle = new GUIStyle();
			}
			style = _defaultStyle;
		}

		Color textColor = style.normal.textColor;
		// Draws the text eight times in black, offset by one pixel in each direction, then once in
		// white on top. The caller's text colour is restored at the end, so the text itself is
		// always white.
		style.normal.textColor = Color.black;
		for (int dx = -1; dx <= 1; ++dx)
		{
			for (int dy = -1; dy <= 1; ++dy)
			{
				if (0 == dx && 0 == dy)
				{
					continue;
				}
				GUI.Label(new Rect(rect.x + dx, rect.y + dy, rect.width, rect.height), text, style);
			}
		}
		style.normal.textColor = Color.white;
		GUI.Label(rect, text, style);
		style.normal.textColor = textColor;
	}
}
