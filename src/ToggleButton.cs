/*
 * Image button whose sprite follows a stored on/off state instead of the finger press.
 */
using ObneRix;
using UnityEngine;

[AddComponentMenu("ObneRix/UI/ToggleButton")]
[ExecuteInEditMode]
public class ToggleButton : ImageButton
{
    private bool _isPressed;
    /// <summary>
    /// 枠付きタイプのボタン用
    /// </summary>
    public UISprite btnFrame;

    /// <summary>
    /// The empty override means a press does not change the sprite; only the IsPressed setter does.
    /// </summary>
    protected override void OnPress(bool pressed)
    {
    }

    public bool IsPressed
    {
        get
        {
            return this._isPressed;
        }
        set{
            _isPressed = value;
            // The value is stored even when the button is disabled or has no target, but the
            // sprite and frame then stay unchanged.
            if (base.enabled && (target != null))
            {
                target.spriteName = (!this._isPressed) ? normalSprite : pressedSprite;
                // 枠付きタイプの対応
                if (btnFrame != null)
                {
					VersionUtility.SetActive(btnFrame.gameObject, IsPressed);
                }
            }
        }
    }
}
