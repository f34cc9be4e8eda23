// Stand-in for NGUI's UIDragPanelContents: passes presses and drags on its object to the draggable panel above it.
using UnityEngine;

public class UIDragPanelContents : MonoBehaviour
{
	public UIDraggablePanel draggablePanel;

	void Start()
	{
		if (draggablePanel == null) draggablePanel = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
	}

	void OnPress(bool pressed)
	{
		if (enabled && NGUITools.GetActive(gameObject) && Panel() != null) draggablePanel.Press(pressed);
	}

	void OnDrag(Vector2 delta)
	{
		if (enabled && NGUITools.GetActive(gameObject) && Panel() != null) draggablePanel.Drag(delta);
	}

	UIDraggablePanel Panel()
	{
		if (draggablePanel == null) draggablePanel = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
		return draggablePanel;
	}
}
