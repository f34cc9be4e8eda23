using UnityEngine;

/// <summary>
/// NGUIのボタンでタッチ/ホバー時に画像を変更させたいときに使用してください。
/// 
/// </summary>
[ExecuteInEditMode]
[AddComponentMenu("ObneRix/UI/ImageButton")]
public class ImageButton : MonoBehaviour {
	/// <summary>
	/// The target sprite to swap sprites on.
	/// </summary>
	public UISprite target;

	/// <summary>
	/// The sprite name for the "normal" state.
	/// </summary>
	public string normalSprite;

	/// <summary>
	/// The sprite name for the PUSHED state.
	/// </summary>
	public string pressedSprite;

	/// <summary>
	/// The sprite name for the DISABLE state.
	/// </summary>
	public string disableSprite;

	/// <summary>
	/// ポップはされているか
	/// </summary>
	bool isPressed = false;

	/// <summary>
	/// Set the initial sprite to be used.
	/// </summary>
	public void Reset ()
	{
		// Does nothing until a target sprite is set or found in Start.
		if (target == null)
			return;

		if (!enabled)
		{
			this.target.spriteName = disableSprite;
		}
		else
		{
			this.target.spriteName = isPressed ? pressedSprite : normalSprite;
		}
	}

	/// <summary>
	/// ボタンの復帰処理
	/// </summary>
	void OnEnable()
	{
		// Enabling always shows the normal sprite, even if the button was held when it was
		// disabled.
		if (target != null)
		{
			target.spriteName = normalSprite;
		}
	}

	/// <summary>
	/// ボタンの停止処理
	/// </summary>
	void OnDisable()
	{
		if (target != null)
		{
			target.spriteName = disableSprite;
		}
	}

	/// <summary>
	/// Invoked by NGUI when something cancels a press.
	/// E.g. user pressed the mouse button, dragged outside, released it, dragged back in, released it again.
	/// The second release will be cancelled, and sprite reverted to normal.
	/// </summary>
	void OnCancel ()
	{
		if (target != null)
		{
			this.target.spriteName = enabled ? normalSprite : disableSprite;
		}
	}

	/// <summary>
	/// Find the sprite to swap out, if none was specified.
	/// </summary>
	void Start ()
	{
		// Without an assigned target, the first child sprite is used.
		if (target == null)
			target = GetComponentInChildren<UISprite>();
	}

	/// <summary>
	/// Called when the example is pressed.
	/// </summary>
	/// <param name="pressed">If set to <c>true</c> pressed.</param>
	protected virtual void OnPress (bool pressed)
	{
		// Presses on a disabled button change neither the sprite nor the pressed state.
		if (enabled && target != null)
		{
			isPressed = pressed;
			target.spriteName = pressed ? pressedSprite : normalSprite;
			target.MakePixelPerfect();
		}
	}
}
