/*
 * A selectable avatar cell for a list view. On wake it attaches an AvatarFrame that draws the
 * icon, the check mark and the mask. The IsChecked, IsEnabled and AvatarIconIndex setters forward
 * their values to that frame, so they work only after AwakeItem has run. The frame prefab is
 * cached in a static field shared by every item.
 */
using UnityEngine;

public class AvatarListItem : ListViewItem
{
	protected uint uAvatarIndex;
	protected uint uAvatarIconIndex;
	
	protected bool isChecked = false;
	protected bool isEnabled = true;
	protected AvatarFrame avatarFrame;

	protected static Object _prefabFrame = null;
	
	private static void LoadAtlas()
	{
		AvatarListItem._prefabFrame = Singleton<GUIManager>.GetInstance().LoadUI("AvatarFrame");
	}
	
	/// <summary>
	/// Loads through GUIManager on the first call and returns the cached object afterwards; a null
	/// load result makes the next call try again.
	/// </summary>
	public static Object GetPrefab()
	{
		if (AvatarListItem._prefabFrame == null) {
			AvatarListItem.LoadAtlas();
		}
		return AvatarListItem._prefabFrame;
	}
	
	public bool IsChecked {
		get{ return this.isChecked; }
		set {
			this.isChecked = value;
			this.avatarFrame.Check = value;
		}
	}
	
	public bool IsEnabled {
		get{ return this.isEnabled; }
		set {
			// A checked item ignores enable changes, so the current selection cannot be masked
			// out; disabling shows the frame's mask.
			if (this.IsChecked) return;
			this.isEnabled = value;
			this.avatarFrame.Mask = !value;
		}
	}
	
	public UITexture AvatarIcon {
		get{ return this.avatarFrame.CharaIcon; }
	}
	
	public override UIWidget VisibleWidget
	{
		get{ return this.avatarFrame.CharaIcon; }
	}
	
	
	public uint AvatarIndex
	{
		get{ return this.uAvatarIndex; }
		set { this.uAvatarIndex = value; }
	}
	
	public uint AvatarIconIndex
	{
		get{ return this.uAvatarIconIndex; }
		set {
			this.uAvatarIconIndex = value;
			this.avatarFrame.AvatarId = uAvatarIconIndex;
		}
	}
	
	protected override void AwakeItem()
	{
		this.box = this.gameObject.GetComponent<BoxCollider>();
		
		createDragObject();

		// バックグラウンド
		this.avatarFrame = this.gameObject.AddComponent<AvatarFrame>();
		// The frame is added after the drag object is created, and every setter above dereferences
		// it.
		this.avatarFrame.FrameViewMode = AvatarFrame.ViewMode.normal_e;
	}
	
	protected override void DestroyItem()
	{
	}
}
