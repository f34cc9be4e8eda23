/*
 * One button row of the system menu list, bound to a tree entry whose subTitle becomes its label.
 * Its news and book icons start hidden and are toggled through write-only properties.
 */
using System;
using UnityEngine;
using ObneRix;

public class SystemMenuListItem : ListViewItem
{
	public const int cellWidth	= 528; // 表示領域の横幅（画面サイズ1280x720想定）
	public const int cellHeight	= 103; // 表示領域の縦幅（画面サイズ1280x720想定）
	
	SystemMenuContainer.TreeSub	mTreeSub;
	
	UISprite	baseSpr;
	UILabel buttonLabel;
	
	UISprite newsIcon;
	UISprite bookIcon;

	#region public static method
		[Obsolete("deprecated", false)]
		public static void LoadAtlas()
		{
		}
	#endregion

	#region virtual
	protected override void AwakeItem()
	{
		// Removes any UIPanel the prefab carries, so the item has no panel of its own.
		UIPanel uiPanel = gameObject.GetComponent<UIPanel>();
		if( uiPanel != null )
		{
			GameObject.Destroy( uiPanel );
		}
		
		baseSpr = findComponent<UISprite>("Background");
		buttonLabel = findComponent<UILabel>("Label");

		newsIcon = findComponent<UISprite>("newsIcon");
		if(newsIcon != null)
			VersionUtility.SetActive(newsIcon.gameObject, false);

		bookIcon = findComponent<UISprite>("bookIcon");
		if(bookIcon != null)
			VersionUtility.SetActive(bookIcon.gameObject, false);

		box = gameObject.GetComponent<BoxCollider>();
		// The collider's object gets UIDragPanelContents, so dragging a row drags the enclosing
		// scroll panel.
		box.gameObject.AddComponent<UIDragPanelContents>();
	}
	
	protected override void DestroyItem()
	{
	}
	#endregion

	public SystemMenuContainer.TreeSub TreeSub {
		get{return mTreeSub;}
		set{
			// Setting TreeSub needs AwakeItem to have found the label first.
			mTreeSub = value;
			buttonLabel.text = mTreeSub.subTitle;
		}
	}

	public bool NewsIcon
	{
		set{
			if(newsIcon != null)
				VersionUtility.SetActive(newsIcon.gameObject, value);
		}
	}

	public bool BookIcon
	{
		set{
			if(bookIcon != null)
				VersionUtility.SetActive(bookIcon.gameObject, value);
		}
	}


	public override UIWidget VisibleWidget
	{
		get{return	baseSpr as UIWidget;}
	}
}
