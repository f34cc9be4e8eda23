/*
 * Lists shop products in fixed-height rows. The spacing adds a cell margin read from a temporary
 * BuyMinoListViewProperty prefab instance, which is destroyed after reading.
 */
using System;
using UnityEngine;
using ObneRix;
using ObneRix.DataStream.ServerData.Shop;

public class BuyMinoListView : ListViewBase
{
    #region 定義
    private const int cellHeight = 120; // 商品のCellサイズ(Y)
    #endregion


    #region 内部実装
    /// <summary>
    /// A margin of 8 gives a row step of 120 + 8 = 128.
    /// </summary>
    public void repositionItem()
    {
		int __marginCount = 0;
		ResourceManager __rm = Singleton<ResourceManager>.GetInstance();
		GameObject		__uiPrefab = __rm.CreateObject("Prefabs/UI/", "BuyMinoListViewProperty");
		BuyMinoListViewProperty __buyMinoListViewProperty = __uiPrefab.GetComponent<BuyMinoListViewProperty>();
		__marginCount = __buyMinoListViewProperty._cellMargin;
		UnityEngine.Object.Destroy(__uiPrefab);

		repositionItem(cellHeight + __marginCount);
	}

    protected override void listHandleAwake()
    {
        this.listView.name = "BuyMinoListView";
    }

    protected override void listHandleDestroy()
    {
    }
    #endregion
}
