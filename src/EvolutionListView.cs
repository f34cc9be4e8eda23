/*
 * Scrolling list of monster evolution-source entries built on ListViewBase. Item infos are sorted
 * so Enable_e entries come first. Within each group, entries with no before-info date come next,
 * then entries by before-info date, newest first. The visible range and item spacing use the cell
 * height and margin stored on the EvolutionListViewProperty prefab. The update delegate passed to
 * setViewRange gives each info to a recyclable item taken from the front or the back of the pool.
 */
using System;
using UnityEngine;

public class EvolutionListView : ListViewBase {
	/** 表示アイテム数. */
	const int listItemMax = 15;

	public override void execInfoSort()
	{
		listItemInfos.Sort( evolutionInfoSortMethod );
	}
	
	/*
	    アイテムの並び変え.
	 */
	public void repositionItem()
	{
		int cellHeight = 140;
		int cellMargin = 12;
		// モンスター図解進化元リスト一覧表示用
		// デザインに合わせて高さを調整する必要がある.
		global::ResourceManager rm = Singleton<global::ResourceManager>.GetInstance();
		// The cell size is read from the prefab on each call, so the 140 and 12 set above are
		// replaced by the prefab's values.
		GameObject obj = rm.LoadObject("Prefabs/UI/Monster/", "EvolutionListViewProperty") as GameObject;
		EvolutionListViewProperty pro = obj.GetComponent<EvolutionListViewProperty>();
		cellHeight = pro._cellHeight;
		cellMargin = pro._cellMargin;
		this.repositionItemInfo( cellHeight + cellMargin );
	}
	
	public void setEvolutionListViewRange()
	{
		this.setViewRange( this.getViewRangeHeight( listItemMax ), this.itemInfoUpdateDelegate );
	}
	
	/// <summary>
	/// リストのアイテムをリセット
	/// </summary>
	public void ResetListItems() {
		this.removeItemAll();
	}

	/// <summary>
	/// 未使用アイテムを探す
	/// </summary>
	/// <returns></returns>
	public EvolutionListItem getEmptyListItem() {
		// Returns the first EvolutionListItem with no ItemInfo, or null if there is none or the
		// list is absent.
		return (this.listItems != null) ? this.listItems.Find(obj => (obj as EvolutionListItem) != null && (obj as EvolutionListItem).ItemInfo == null) as EvolutionListItem : null;
	}

	/// <summary>
	/// 表示できるアイテム数を超えているかどうか
	/// </summary>
	/// <returns></returns>
	public bool CheckListItemNum() {
		// True while fewer than listItemMax items exist, and also when the list is null, meaning
		// another item may be added.
		return (this.listItems != null) ? this.listItems.Count < listItemMax : true;
	}

	/**
	    リストに表示するアイテムの更新.
	*/
	private void itemInfoUpdateDelegate( ListItemInfo itemInfo, bool order )
	{
		EvolutionListItem useItem;

		EvolutionListItemInfo info = itemInfo as EvolutionListItemInfo;
		if( info == null )	return;

		// 使用できるアイテム検索.
		if( order )	useItem = this.listItems.Find( obj => obj.CanBeRecycled ) as EvolutionListItem;
		else		useItem = this.listItems.FindLast( obj => obj.CanBeRecycled ) as EvolutionListItem;
		if( useItem != null )	useItem.ItemInfo = info;	// アイテムデータ設定.
	}

	protected override void listHandleAwake()
	{
		this.listView.name = "EvolutionListView";
	}
	
	protected override void listHandleUpdate()
	{
	}

	protected override void listHandleDestroy()
	{
	}

	private int getViewRangeHeight( int itemNum )
	{
		int cellHeight = 140;
		int cellMargin = 12;
		// モンスター図解進化元リスト一覧表示用
		// デザインに合わせて高さを調整する必要がある.
		global::ResourceManager rm = Singleton<global::ResourceManager>.GetInstance();
		GameObject obj = rm.LoadObject("Prefabs/UI/Monster/", "EvolutionListViewProperty") as GameObject;
		EvolutionListViewProperty pro = obj.GetComponent<EvolutionListViewProperty>();
		cellHeight = pro._cellHeight;
		cellMargin = pro._cellMargin;
		// For example, a height of 140 and a margin of 12 with 15 items give (140+12)*15 = 2280.
		return ( cellHeight + cellMargin ) * itemNum;
	}
	
	/// <summary>
	/// 図鑑モンスター進化元情報並び替え用関数
	/// </summary>
	/// <remarks>
	/// Enable が先頭
	/// BeforeInfo が null のものは前 それ以外は createDate が新しい順
	/// </remarks>
	/// <param name="x"></param>
	/// <param name="y"></param>
	/// <returns></returns>
	private int evolutionInfoSortMethod(ListItemInfo x,ListItemInfo y){
		// Null infos sort after every non-null info.
		if(x == null && y == null){  //両方nullなら同値
			return 0; 
		}else if(x == null){ //left がnullなら 右へ 
			return 1;
		}else if(y == null){ //right がnullなら左へ
			return -1;
		}
		else{ //通常の比較処理
			EvolutionListItemInfo l = x as EvolutionListItemInfo;
			EvolutionListItemInfo r = y as EvolutionListItemInfo;
			// 進化
			if(l.ItemType == EvolutionListItem.ItemType.Enable_e && r.ItemType == EvolutionListItem.ItemType.Enable_e)
			{
				if (l.BeforeInfo == null || l.BeforeInfo.createDate == null)
				{
					if (r.BeforeInfo == null || r.BeforeInfo.createDate == null) {
						return 0;
					}
				}
				if (l.BeforeInfo == null || l.BeforeInfo.createDate == null) {
					return -1;
				}
				if (r.BeforeInfo == null || r.BeforeInfo.createDate == null) {
					return 1;
				}
				DateTime rCreateDate = r.BeforeInfo.createDate.Parse();
				// Comparing r against l reverses the usual order, so the later date sorts earlier.
				return rCreateDate.CompareTo(l.BeforeInfo.createDate.Parse());
			}
			else
			{
				// 進化のみ
				if(l.ItemType == EvolutionListItem.ItemType.Enable_e)
				{
					return -1;
				}
				else if(r.ItemType == EvolutionListItem.ItemType.Enable_e)
				{
					return 1;
				}

				// Lのみ前進化対象
				if (l.BeforeInfo == null || l.BeforeInfo.createDate == null)
				{
					if (r.BeforeInfo == null || r.BeforeInfo.createDate == null) {
						return 0;
					}
				}
				// The same rule as for Enable_e pairs applies: a missing before-info or date sorts
				// first, then newest date first.
				if (l.BeforeInfo == null || l.BeforeInfo.createDate == null) {
					return -1;
				}

				//Rのみ前進化対象
				if (r.BeforeInfo == null || r.BeforeInfo.createDate == null) {
					return 1;
				}

				//両方前進化対象が対象の場合
				DateTime lCreateDate = l.BeforeInfo.createDate.Parse();
				return r.BeforeInfo.createDate.Parse().CompareTo(lCreateDate);
			}
		}
	}
    

}
