/*
 * Adds a vertical scroll bar at wake-up, built from the prefab's "bar" and "base" sprites and
 * starting fully transparent. The bar is kept transparent on every update while the linked drag
 * panel is disabled.
 */
using UnityEngine;

public class SliderView : PrefabWindowBase
{
	public UIScrollBar ScrollBar
	{
		get
		{
			return this.scrollBar;
		}
	}

	protected override void awakeWindow()
	{
		this.barSpr = this.getWidget<UISlicedSprite>("bar");
		this.baseSpr = this.getWidget<UISlicedSprite>("base");
		this.scrollBar = base.gameObject.AddComponent<UIScrollBar>();
		this.scrollBar.direction = UIScrollBar.Direction.Vertical;
		this.scrollBar.foreground = this.barSpr;
		this.scrollBar.background = this.baseSpr;
		this.scrollBar.alpha = 0f;
	}

	protected override void startWindow()
	{
	}

	protected override void updateWindow()
	{
		// dragPanel has to be assigned before updates run, because it is read every frame.
		if (!this.dragPanel.enabled)
		{
			this.scrollBar.alpha = 0f;
		}
	}

	protected override void destroyWindow()
	{
	}

	private UISlicedSprite barSpr;

	private UISlicedSprite baseSpr;

	private UIScrollBar scrollBar;

	public UIDraggablePanel dragPanel;
}
