/*
 * Toggle button that shows one of four sprites, chosen from the finger state and the toggle state,
 * and switches a child UILocalize key when the toggle state is set.
 */
using UnityEngine;
using ObneRix;

/// <summary>
/// Image button.
/// </summary>
public class SingleToggleButton : ToggleButton
{
	/// <summary>
	/// 照合中ボタンアップ時画像
	/// </summary>
	public string onPressSprite;
	/// <summary>
	/// 照合慈ボタンダウン時画像
	/// </summary>
	public string onPressIsPressedSprite;
	public string normalUILocalizeKey;
	public string pressedUILocalizeKey;
	UILocalize localize;
	/// <summary>
	/// Raises the press event.
	/// </summary>
	/// <param name="pressed">If set to <c>true</c> pressed.</param>
	override protected void OnPress (bool pressed)
	{
		if (enabled && target != null)
		{
			string sprite = null;
			if (pressed) {
				// pressed is the finger going down or up; IsPressed is the toggle state. Example:
				// a finger down on a toggled-on button shows onPressIsPressedSprite.
				if (IsPressed) {
					sprite = onPressIsPressedSprite;
				} else {
					sprite = onPressSprite;
				}
			} else {
				if (IsPressed) {
					sprite = pressedSprite;
				} else {
					sprite = normalSprite;
				}
			}
			// A null or empty name leaves the current sprite in place.
			if (sprite != null && string.Empty != sprite) {
				target.spriteName = sprite;
			}
		}
	}

	public void setPressed(bool pressed) {
		IsPressed = pressed;
		string key = null;
		if (IsPressed) {
			key = pressedUILocalizeKey;
		} else {
			key = normalUILocalizeKey;
		}
		if (!string.IsNullOrEmpty(key)) {
			// The child UILocalize is looked up on first need and cached; an empty key skips the
			// lookup entirely.
			if (null == localize) {
				localize = gameObject.GetComponentInChildren<UILocalize>();
			}
			if (null != localize) {
				localize.key = key;
				localize.Localize();
			}
		}
	}
}
