using UnityEngine;

/// <summary>	ListViewBaseを基本のRaid系に拡張する基底	</summary>
public class RaidListViewBase : ListViewBase
{
	/// <summary>	表示枠の高さ	</summary>
	protected const int cellHeight = 120;

	/// <summary>	最大UI表示枠数	</summary>
	protected const int listItemMax = 10;

	/// <summary>	CreateList Delegate	</summary>
	/// <param name="listView">	紐づいたListView	</param>
	public delegate RaidListItemBase CreateListItem( RaidListViewBase listView );

	/// <summary>	イベントランキング同様に、ランキング項目生成Action	</summary>
	protected CreateListItem createListItemDelegate = null;

	/// <summary>	セルの高さと間隔で項目を再配置する	</summary>
	public override void execSort()
	{
		int margin = getCellHeightMargin();
		// The row step is the cell height plus the shared margin. For example, a margin of 8 gives
		// rows every 128 units.
		repositionItemInfo( cellHeight + margin );
	}

	/// <summary>	座標再設定	</summary>
	public void repositionItem()
	{
		int margin = getCellHeightMargin();
		repositionItemInfo( cellHeight + margin );
	}

	/// <summary>	描画に必要なUI数でViewの範囲を制御する </summary>
	/// <param name="createItemFunc">	RaidListItem が必要な時に作成する関数	</param>
	public void setListViewRange( CreateListItem createItemFunc = null )
	{
		createListItemDelegate = createItemFunc;

		// The view range covers listItemMax rows. For example, 10 × (120 + 8) = 1280.
		setViewRange( getViewRangeHeight( listItemMax ), listItemInfoUpdate );
	}

	/// <summary>	生成済みのフレーム数が最大数未満か確認</summary>
	public bool CheckListItemNum()
	{
		// This caps the number of rows created at listItemMax. A list that is still null counts as
		// having room.
		return ( listItems != null ) ? listItems.Count < listItemMax : true;
	}

	/// <summary>	上下マージンのサイズ設定 </summary>
	public void SetMarginSize( float sizeX, float sizeY )
	{
		MarginListItem margin = marginTop;
		if ( null != margin )
		{
			margin.widgetScale = new Vector3( sizeX, sizeY, 1 );
		}
		margin = marginBottom;
		if ( null != margin )
		{
			margin.widgetScale = new Vector3( sizeX, sizeY, 1 );
		}
	}

	/// <summary> 別のListViewは消すが、うちはListView自体が一つで破棄させない </summary>
	protected override void listHandleDestroy()
	{
		// Nothing...
	}

	/// <summary>	再利用可能な項目にListItemInfoを設定する</summary>
	/// <param name="itemInfo">	抽象クラスからのキャストを実行する	</param>
	/// <param name="order">	更新を昇順で行うか降順で行うか	</param>
	private void listItemInfoUpdate( ListItemInfo itemInfo, bool order )
	{
		RaidListItemBase listItem = null;
		RaidListItemInfoBase info = itemInfo as RaidListItemInfoBase;

		// キャスト可能か調べる
		if( info != null )
		{
			// order picks a free row from the front or the back of the list, depending on the
			// scroll direction.
			if( order == true )
			{
				listItem = listItems.Find(
						delegate( ListViewItem obj ) { return obj.CanBeRecycled; } ) as RaidListItemBase;
			}
			else
			{
				listItem = listItems.FindLast(
						delegate( ListViewItem obj ) { return obj.CanBeRecycled; } ) as RaidListItemBase;
			}
			
			// A new row is made only when none is free and fewer than listItemMax exist. Otherwise
			// this info stays unbound.
			if( createListItemDelegate != null && listItem == null && CheckListItemNum() == true )
			{
				listItem = createListItemDelegate( this );
			}

			if( listItem != null )
				listItem.ItemInfo = info;
		}
	}

	/// <summary>	Listの間隔値取得 </summary>
	protected int getCellHeightMargin()
	{
		int margin = 0;
		ResourceManager resource = Singleton<ResourceManager>.GetInstance();
		// The prefab is loaded on every call, and execSort, repositionItem and getViewRangeHeight
		// each call it.
		GameObject go = resource.LoadObject( "Prefabs/UI/", "QuestListViewProperty" ) as GameObject;
		
		QuestListViewProperty propertyListView = go.GetComponent<QuestListViewProperty>();
		margin = propertyListView._cellMargin;
		
		go = null;
		
		return margin;
	}

	/// <summary>	ListViewの表示範囲を 一つのセル高さ x 表示必要数 で算出	</summary>
	/// <returns>
	/// 表示に必要な長さ
	/// </returns>
	/// <param name='itemNum'>
	/// 表示に必要な数
	/// </param>
	protected virtual int getViewRangeHeight( int itemNum )
	{
		int margin = getCellHeightMargin();
		return ( cellHeight + margin ) * itemNum;
	}
}
