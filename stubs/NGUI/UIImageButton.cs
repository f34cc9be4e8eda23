// Stand-in for NGUI's UIImageButton: swaps its target sprite between the normal, hover, pressed and disabled sprite names as it is hovered, pressed or disabled.
using UnityEngine;

public class UIImageButton : MonoBehaviour
{
	public UISprite target;
	public string normalSprite;
	public string hoverSprite;
	public string pressedSprite;
	public string disabledSprite;

	/// <summary>Whether the button takes touches (its collider is enabled).</summary>
	public bool isEnabled
	{
		get
		{
			Collider col = GetComponent<Collider>();
			return col != null && col.enabled;
		}
		set
		{
			Collider col = GetComponent<Collider>();
			if (col == null || col.enabled == value) return;
			col.enabled = value;
			UpdateImage();
		}
	}

	void Awake()
	{
		if (target == null) target = GetComponentInChildren<UISprite>();
	}

	void OnEnable()
	{
		UpdateImage();
	}

	void UpdateImage()
	{
		if (target == null) return;
		string name = isEnabled ? (UICamera.hoveredObject == gameObject ? hoverSprite : normalSprite) : disabledSprite;
		if (!string.IsNullOrEmpty(name))
		{
			target.spriteName = name;
			target.MakePixelPerfect();
		}
	}

	void OnHover(bool isOver)
	{
		if (!isEnabled || target == null) return;
		string name = isOver ? hoverSprite : normalSprite;
		if (!string.IsNullOrEmpty(name))
		{
			target.spriteName = name;
			target.MakePixelPerfect();
		}
	}

	void OnPress(bool pressed)
	{
		if (!isEnabled || target == null) return;
		if (pressed)
		{
			if (!string.IsNullOrEmpty(pressedSprite))
			{
				target.spriteName = pressedSprite;
				target.MakePixelPerfect();
			}
		}
		else UpdateImage();
	}
}
