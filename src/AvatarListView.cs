/*
 * Builds, lays out and tracks the checked state of a grid of avatar items. UpdateList clears the
 * list and reads grid spacing from the item prefab's OrganizedListData, or falls back to fixed
 * values. It then creates one item per avatar ID that passes a genderType check, places the items
 * and the top and bottom margins, and checks the item for the user's current avatar.
 * getListItemIndexFromAvatarID repeats the same check to turn an avatar ID into a list position,
 * so both loops must keep the same condition. Clicks on visible, enabled items are passed on to
 * the delegate set through SelItemDelegate.
 */
using UnityEngine;

public class AvatarListView : ListViewBase
{
	private ListViewItem.EventHandler selectCallback;
	public ListViewItem.EventHandler SelItemDelegate
	{
		get { return this.selectCallback; }
		set { this.selectCallback = value; }
	}
	
	private Vector2 _listStartPos;
	private Vector2 _nextItemOffset;
	private int _maxPerLine;

	public AvatarListView() : base()
	{
	}
	
	public void Clear()
	{
		removeItemAll();
	}
	
	public void UpdateList()
	{
		uint uiAvatarCount = 50;

		Clear();

		OrganizedListData organizedListData = null;
			
		// GetPrefab loads the prefab before the cast; a prefab without OrganizedListData leaves
		// the fallback spacing below in use.
		if (AvatarListItem.GetPrefab()) {
			GameObject prefab = AvatarListItem.GetPrefab() as GameObject;
			organizedListData = prefab.GetComponent<OrganizedListData>();
		}

		if (organizedListData != null)
		{
			this._listStartPos = organizedListData.ListStartPos;
			this._nextItemOffset = organizedListData.NextItemOffset;
			this._maxPerLine = organizedListData.maxPerLine;
		}
		else
		{
			this._listStartPos.x = -256.0f;
			this._listStartPos.y = 0f;
			this._nextItemOffset.x = 120.0f;
			this._nextItemOffset.y = -120.0f;
			this._maxPerLine = 5;
		}

		uiAvatarCount = 50u;

		// 最大数分アイテムを生成する
		
		uint itemIndex = 0;
		// IDs start at 1; an ID is listed when it has no Info or its genderType is 0 or 1.
		// itemIndex counts only listed IDs, so item names and AvatarIndex run 1, 2, 3 without gaps
		// while AvatarIconIndex keeps the raw ID.
		for (uint i = 1; i <= uiAvatarCount; i++) {
			AvatarData.Info info = AvatarData.GetAvatar((int)i);
			if (info == null || info.genderType == 0 || info.genderType == 1) {
				itemIndex++;
				createItem(itemIndex, i);
			}
		}

		// マージン作成
		Vector3 position = Vector3.zero;
		if (this.marginTop) {
			if (this.marginTop.VisibleWidget) {
				float baseTop = this.marginTop.VisibleWidget.cachedTransform.localScale.y;
				position.x = this._nextItemOffset.x;
				position.y = baseTop;
				marginTop.transform.localPosition = position;
			}
		}

		// リストアイテムのポジショニング
		for (int i = 0, max = listItems.Count; i < max; i++)
		{
			// Fills rows left to right. With the fallback spacing, item i = 7 lands in column 2,
			// row 1, at x = 2*120 - 256 = -16 and y = -120.
			position.x = (i % this._maxPerLine) * this._nextItemOffset.x + this._listStartPos.x;
			position.y = (i / this._maxPerLine) * this._nextItemOffset.y + this._listStartPos.y;

			listItems[i].transform.localPosition = position;
		}

		// マージン作成
		if (this.marginBottom)
		{
			if (this.marginBottom.VisibleWidget)
			{
				position.x = this._nextItemOffset.x;
				// position still holds the last item's place, so the bottom margin sits half a row
				// below the final row; with 12 items, five per line, that is y = -240 - 60 = -300.
				position.y = position.y + this._nextItemOffset.y * 0.5f;

				this.marginBottom.transform.localPosition = position;
			}
		}

		// 選択状態設定
		if (this.getListItemIndexFromAvatarID(UserData.info.avatarId) < listItems.Count) {
			int iSelectIndex = this.getListItemIndexFromAvatarID(UserData.info.avatarId);
			if (-1 < iSelectIndex) {
				AvatarListItem avatarlistItem = (AvatarListItem)this.listItems[iSelectIndex];
				avatarlistItem.IsChecked = true;
			}
		}
	}
	
	public void SetSelectedAvatarId(uint uSelectedAvatarId)
	{
		for (int i = 0; i < this.listItems.Count; i++) {
			AvatarListItem avatarlistItem = (AvatarListItem)this.listItems[i];
			// Checks only the item whose position matches the given ID, so an unlisted ID unchecks
			// all of them.
			if (i != this.getListItemIndexFromAvatarID(uSelectedAvatarId)) {
				avatarlistItem.IsChecked = false;
			} else {
				avatarlistItem.IsChecked = true;
			}
		}
	}
	
	protected override void listHandleAwake()
	{
		MarginListItem margin;
		margin = this.createMarginTop<MarginListItem>("Top");
		margin.widgetScale = new Vector3(50f, 0f, 1f);
		margin = this.createMarginBottom<MarginListItem>("Bottom");
		margin.widgetScale = new Vector3(50f, 20f, 1f);
	}

	protected override void listHandleDestroy()
	{
	}
	
	/// <summary>
	/// Counts the IDs listed up to the given one using the same filter as UpdateList; -1 when not listed.
	/// </summary>
	private int getListItemIndexFromAvatarID(uint uAvatarID)
	{
		// Example: if IDs 1 to 3 pass the check and 4 does not, ID 5 gives 3, its item's position;
		// ID 0 skips the loop and gives -1.
		int index = -1;
		for (uint i = 1; i <= uAvatarID; i++) {
			AvatarData.Info info = AvatarData.GetAvatar((int)i);
			if (info == null || info.genderType == 0 || info.genderType == 1) {
				index++;
				if (i == uAvatarID) {
					return index;
				}
			}
		}
		return -1;
	}
	private AvatarListItem createItem(uint uIndex, uint iconIndex)
	{
		AvatarListItem avatarlistItem = this.createItem<AvatarListItem>(uIndex.ToString(), AvatarListItem.GetPrefab());
		avatarlistItem.AvatarIndex = uIndex;
		avatarlistItem.AvatarIconIndex = iconIndex;
		avatarlistItem.ClickDelegate = new ListViewItem.EventHandler(this.handleSelectItem);
		return avatarlistItem;
	}
	
	private bool handleSelectItem(UIMessage instance, ListViewItem item)
	{
		AvatarListItem avatarlistItem = item as AvatarListItem;
		bool bReturn = false;
		// The click reaches SelItemDelegate only when the icon lies in the panel's visible area
		// and the item is enabled; the delegate is invoked directly, so it must be assigned before
		// any click arrives.
		if (this.listViewPanel.IsVisible(avatarlistItem.AvatarIcon) && avatarlistItem.IsEnabled)
		{
			bReturn = this.selectCallback(instance, item);
		}

		return bReturn;
	}
}
