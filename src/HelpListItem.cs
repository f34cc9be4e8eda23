/*
 * Shows one help subtopic as a list row. Setting TreeSub copies its subTitle into the label that
 * AwakeItem looks up, so AwakeItem must run first. The Background sprite serves as the row's
 * visible widget.
 */
using UnityEngine;

public class HelpListItem : ListViewItem
{
	public const int cellWidth = 528;
	public const int cellHeight = 103;
	
	HelpContainer.TreeSub mTreeSub;
	public HelpContainer.TreeSub TreeSub{
		get{return mTreeSub;}
		set{
			mTreeSub = value;
			buttonLabel.text = mTreeSub.subTitle;
		}
	}
	private UISprite baseSpr;
	private UILabel buttonLabel;
	public override UIWidget VisibleWidget
	{
		get
		{
			return baseSpr;
		}
	}
	
	[System.Obsolete("deprecated")]
	public static void LoadAtlas(){
	}
	
	protected override void AwakeItem()
	{
		UIPanel panelCom = gameObject.GetComponent<UIPanel>();
		if (panelCom != null)
			Destroy (panelCom);
		
		baseSpr = findComponent<UISprite>("Background");
		buttonLabel = findComponent<UILabel>("Label");
		
		// Expects a BoxCollider on this object; drags on it move the enclosing panel.
		box = gameObject.GetComponent<BoxCollider>();
		box.gameObject.AddComponent<UIDragPanelContents>();
	}

	protected override void DestroyItem()
	{
	}
}
