/*
 * Builds a scrolling list on a child "ListView" object that carries a clipped UIPanel and a
 * UIDraggablePanel, all created in awakePacket. Entries live as ListItemInfo records (order and
 * position) and as ListViewItem objects. repositionItemInfo lays the infos out top-down at a fixed
 * pitch. Whenever the clip centre moves, listItemUpdate runs from updatePacket: it frees items
 * that left the view range and passes in-range infos that have no item to the ItemInfoUpdate
 * callback from setViewRange. Scrolling moves the panel and moves the clip the opposite way. Taps
 * are gathered under one UIMessageRoot, so input can be switched for the whole list.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// スクロールするリストの基底.
/// クリップ付きのパネル(listView)にドラッグを付け、表示範囲に入った項目情報(ListItemInfo)にだけ
/// 項目(ListViewItem)を割り当てて使い回します. 通信用にPacketBaseを継承しています.
/// </summary>
public class ListViewBase : PacketBase
{
	/// <summary> トゥイーン完了 </summary>
	public delegate void TweenFinished(ListViewBase listView);
	/// <summary> 表示範囲に入った項目情報に項目を割り当てる. orderは上から(true)か下から(false)か </summary>
	public delegate void ItemInfoUpdate(ListItemInfo itemInfo, bool order);

	/// <summary> リストのパネルのオブジェクト </summary>
	protected GameObject			listView;
	/// <summary> リストのパネル </summary>
	protected UIPanel				listViewPanel;
	/// <summary> ドラッグ </summary>
	protected UIDraggablePanel		dragPanel;
	/// <summary> 生成済みの項目 </summary>
	protected List<ListViewItem>	listItems		= new List<ListViewItem>();
	/// <summary> 項目情報(並び順) </summary>
	protected List<ListItemInfo>	listItemInfos	= new List<ListItemInfo>();
	/// <summary> 上下の余白 </summary>
	protected MarginListItem		marginTop;
	protected MarginListItem		marginBottom;

	/// <summary>
	/// Stays null when createSlider finds no GUIManager or no "SliderView" object, so every use
	/// checks it first.
	/// </summary>
	private SliderView			_slider;
	/// <summary>
	/// Base position. The Position setter and easeIn set it, and ClearScrollPosition scrolls back
	/// to its x and y.
	/// </summary>
	private Vector3				_position		= Vector3.zero;
	/// <summary>
	/// Height of the top margin. repositionItemInfo and repositionItem start the first row at
	/// -_marginTopPos.
	/// </summary>
	private float				_marginTopPos	= 0f;
	/// <summary>
	/// Gap between the last row and the bottom margin object.
	/// </summary>
	private float				_marginBottomPos = 0f;
	/// <summary>
	/// Last pitch passed to repositionItemInfo or repositionItem. execSort reuses it; it stays 0
	/// until one of them runs.
	/// </summary>
	private int					_cellPitch		= 0;
	/// <summary>
	/// listItemUpdate uses the larger of this value and the clip height, so the range never shrinks
	/// below the visible area.
	/// </summary>
	private int					_viewRangeHeight = 0;
	/// <summary>
	/// While null, listItemUpdate returns at once and updatePacket never calls it, so no infos get
	/// items.
	/// </summary>
	private ItemInfoUpdate		_itemInfoUpdate	= null;
	/// <summary>
	/// NaN means a refresh is pending. NaN never equals the centre, so the next updatePacket always
	/// runs listItemUpdate, and the order is top-down.
	/// </summary>
	private float				_lastViewCenter	= float.NaN;
	private bool				_eventEnabled	= true;
	/// <summary>
	/// Set to 1 when a tween begins and brought down to 0 by its finish delegate.
	/// </summary>
	private int					_tweenCount		= 0;

	#region プロパティ
	/// <summary> リストの移動するTransform(パネル) </summary>
	public Transform listTransform
	{
		// Null before awakePacket has created the panel object.
		get { return (null != listView) ? listView.transform : null; }
	}

	public UIPanel Panel
	{
		get { return listViewPanel; }
	}

	public UIDraggablePanel DragPanel
	{
		get { return dragPanel; }
	}

	/// <summary> 縦スクロールバー </summary>
	public UIScrollBar ScrollBar
	{
		get { return (null != dragPanel) ? dragPanel.verticalScrollBar : null; }
	}

	/// <summary> リストの親 </summary>
	public Transform Parent
	{
		get { return listView.transform.parent; }
		set
		{
			// Assigning a Transform parent keeps the world placement, so the local position and
			// scale are saved first and put back after the change.
			Transform trs = listView.transform;
			Vector3 pos = trs.localPosition;
			Vector3 scl = trs.localScale;
			trs.parent = value;
			trs.localPosition = pos;
			trs.localScale = scl;
			if (null != value)
			{
				// Every child takes the new parent's layer, so the camera that draws the parent
				// also draws the list.
				setLayer(listView, value.gameObject.layer);
			}
		}
	}

	/// <summary> リストの基準位置(スクロールも戻ります) </summary>
	public Vector3 Position
	{
		get { return _position; }
		set
		{
			// Scrolls back to the old base first, which restores the clip. Assigning the new
			// position directly then moves panel and clip together, without the counter-move that
			// ScrollPosition makes.
			ClearScrollPosition();
			_position = value;
			listView.transform.localPosition = value;
		}
	}

	/// <summary> 基準位置(イーズインで止まる位置. トゥイーン中も動きません) </summary>
	public Vector3 BasePosition
	{
		get { return _position; }
	}

	/// <summary> クリップ範囲(ClipRangeと同じ. 派生の計算用) </summary>
	protected Vector4 clipRange
	{
		get { return ClipRange; }
	}

	/// <summary> イーズインの開始・終了位置に加えるずれ(バナーの下へずらすなど) </summary>
	public Vector3 TweenOffset
	{
		get { return _tweenOffset; }
		set { _tweenOffset = value; }
	}
	private Vector3 _tweenOffset = Vector3.zero;

	/// <summary> クリップ範囲(中心x,y 幅 高さ、パネルのローカル) </summary>
	public Vector4 ClipRange
	{
		get { return listViewPanel.clipRange; }
		set
		{
			// Assigning a range also turns soft clipping on, so the range takes effect even if
			// clipping had been switched off.
			listViewPanel.clipping = UIDrawCall.Clipping.SoftClip;
			listViewPanel.clipRange = value;
			// The view window changed, so the next update reassigns items.
			_lastViewCenter = float.NaN;
			// Puts the slider back at the new clip's top-right corner.
			updateSliderPosition();
		}
	}

	/// <summary> スクロール位置(パネルの位置) </summary>
	public Vector3 ScrollPosition
	{
		get { return listView.transform.localPosition; }
		set
		{
			// パネルを動かした分だけクリップを逆に動かす(表示位置は変わらない)
			Transform trs = listView.transform;
			// For example, moving the panel from y=0 to y=100 gives delta 100, so clip.y goes from
			// 0 to -100 in panel space. The clip keeps its screen place while the content scrolls
			// up by 100.
			Vector3 delta = value - trs.localPosition;
			trs.localPosition = value;
			Vector4 clip = listViewPanel.clipRange;
			clip.x -= delta.x;
			clip.y -= delta.y;
			listViewPanel.clipRange = clip;
			// Items are reassigned at once rather than on the next frame.
			listItemUpdate();
		}
	}

	/// <summary> スクロールを基準位置に戻します </summary>
	public void ClearScrollPosition()
	{
		if (null != listView)
		{
			// Keeps the current z and restores only x and y.
			ScrollPosition = new Vector3(_position.x, _position.y, listView.transform.localPosition.z);
		}
	}

	/// <summary> 項目のタップを受け付けるか </summary>
	public bool EventEnabled
	{
		get { return _eventEnabled; }
		set
		{
			_eventEnabled = value;
			// The list's root goes too: a handled tap turns every root off until its owner turns it on.
			if (null != EventRoot)
			{
				EventRoot.IsEnabled = value;
			}
			// Only items that exist now are switched. createItem gives later items the current
			// state.
			foreach (ListViewItem item in listItems)
			{
				if (null == item)
				{
					continue;
				}
				if (null != item.Message)
				{
					item.Message.IsEnabled = value;
				}
				if (null != item.Collider)
				{
					item.Collider.enabled = value;
				}
			}
		}
	}

	/// <summary> 表示するか. 項目の入力のまとめ役も一緒に止めたり戻したりします </summary>
	public bool IsVisible
	{
		get { return VersionUtility.IsActiveSelf(listView); }
		set
		{
			VersionUtility.SetActiveSelf(listView, value);
			// The EventRoot getter creates the root here if the panel has none yet.
			EventRoot.IsEnabled = value;
			if (null != _slider)
			{
				VersionUtility.SetActiveSelf(_slider.gameObject, value);
			}
		}
	}

	public int ItemCount
	{
		get { return listItems.Count; }
	}

	public int ItemInfoCount
	{
		get { return listItemInfos.Count; }
	}

	/// <summary> easeIn/easeOutの最中か </summary>
	public bool IsTweening
	{
		// The count is only ever 0 or 1, because beginTween sets it to 1 rather than adding.
		get { return 0 < _tweenCount; }
	}

	/// <summary> 先頭の項目の上の余白 </summary>
	public float MarginTopPos
	{
		get { return _marginTopPos; }
		set
		{
			_marginTopPos = value;
			if (null != marginTop)
			{
				// Only the height follows the margin. Width is kept and z is forced to 1.
				Vector3 scl = marginTop.widgetScale;
				marginTop.widgetScale = new Vector3(scl.x, value, 1f);
			}
		}
	}

	/// <summary> 最後の項目の下の余白 </summary>
	public float MarginBottomPos
	{
		get { return _marginBottomPos; }
		set
		{
			_marginBottomPos = value;
			if (null != marginBottom)
			{
				Vector3 scl = marginBottom.widgetScale;
				marginBottom.widgetScale = new Vector3(scl.x, value, 1f);
			}
		}
	}
	#endregion

	#region 派生クラスのイベント
	/// <summary>
	/// Hook called at the end of awakePacket, once the panel, drag and slider exist.
	/// </summary>
	protected virtual void listHandleAwake()
	{
	}
	/// <summary>
	/// Hook called on every updatePacket, after any reassignment of items.
	/// </summary>
	protected virtual void listHandleUpdate()
	{
	}
	/// <summary>
	/// Hook called first in destroyPacket, while the panel and its items still exist.
	/// </summary>
	protected virtual void listHandleDestroy()
	{
	}
	/// <summary> 項目を破棄する直前 </summary>
	protected virtual void listHandleRemoveItem(ListViewItem item)
	{
	}
	#endregion

	#region PacketBase
	protected override void awakePacket()
	{
		listView = new GameObject("ListView");
		// The panel takes this object's layer, so the same camera draws it.
		listView.layer = gameObject.layer;
		Transform trs = listView.transform;
		trs.parent = transform;
		trs.localPosition = Vector3.zero;
		trs.localScale = Vector3.one;

		listViewPanel = listView.AddComponent<UIPanel>();
		listViewPanel.clipping = UIDrawCall.Clipping.SoftClip;
		dragPanel = listView.AddComponent<UIDraggablePanel>();
		// The drag scale has only y set, so dragging moves the list vertically only.
		dragPanel.scale = new Vector3(0f, 1f, 0f);
		dragPanel.dragEffect = UIDraggablePanel.DragEffect.MomentumAndSpring;
		dragPanel.restrictWithinPanel = true;

		// Must run after dragPanel exists, because createSlider hands it the slider's scroll bar.
		createSlider();

		listHandleAwake();
	}

	protected override void updatePacket()
	{
		if (null == listViewPanel)
		{
			return;
		}
		// スクロールしたら割り当てを更新
		if (null != _itemInfoUpdate && getViewCenter() != _lastViewCenter)
		{
			listItemUpdate();
		}
		listHandleUpdate();
	}

	protected override void destroyPacket()
	{
		// Items are children of listView and go with it. The slider hangs from this object
		// instead, so it is destroyed on its own.
		listHandleDestroy();
		if (null != _slider)
		{
			Destroy(_slider.gameObject);
			_slider = null;
		}
		if (null != listView)
		{
			Destroy(listView);
		}
	}
	#endregion

	#region 項目
	/// <summary>
	/// 項目を生成してリストに加えます. prefabがなければ空のオブジェクトに付けます.
	/// </summary>
	public T createItem<T>(string name, Object prefab) where T : ListViewItem
	{
		// A prefab that is not a GameObject casts to null and falls back to an empty object.
		GameObject go = (null != prefab) ? Instantiate(prefab) as GameObject : null;
		if (null == go)
		{
			go = new GameObject();
		}
		go.name = name;
		Transform trs = go.transform;
		// The prefab's own scale is kept, while the position is reset to the panel origin.
		Vector3 scl = trs.localScale;
		trs.parent = listView.transform;
		trs.localPosition = Vector3.zero;
		trs.localScale = scl;
		setLayer(go, listView.layer);

		// A component already on the prefab is reused, and only added when missing.
		T item = go.GetComponent<T>();
		if (null == item)
		{
			item = go.AddComponent<T>();
		}
		item.ListView = this;
		// Initialisation runs after ListView is set, so the item can reach its list during it.
		item.CallInitialize();
		// 項目とその中のボタンのメッセージをリストのまとめ役へ(まとめ役のないメッセージは通知しない)
		EventRoot.AddMessage(VersionUtility.GetComponentsInChildren<UIMessage>(item, true));
		listItems.Add(item);

		// Items created while input is off start disabled as well.
		if (!_eventEnabled)
		{
			if (null != item.Message) item.Message.IsEnabled = false;
			if (null != item.Collider) item.Collider.enabled = false;
		}
		return item;
	}

	/// <summary> 項目をすべて破棄します(項目情報は残る) </summary>
	public void removeItemAll()
	{
		// The remove hook runs on each live item before its object is destroyed.
		foreach (ListViewItem item in listItems)
		{
			if (null == item)
			{
				continue;
			}
			listHandleRemoveItem(item);
			Destroy(item.gameObject);
		}
		listItems.Clear();
		// The infos stay, but they lose their items, so the next listItemUpdate offers them to the
		// callback again.
		foreach (ListItemInfo info in listItemInfos)
		{
			info.ListItem = null;
		}
		_lastViewCenter = float.NaN;
	}

	/// <summary> 名前の項目を破棄します(最初の一つ) </summary>
	public bool removeItem(string name)
	{
		// Matches the first item whose GameObject name is equal, skipping destroyed entries.
		ListViewItem item = listItems.Find(delegate(ListViewItem obj) { return null != obj && obj.name == name; });
		if (null == item)
		{
			return false;
		}
		listItems.Remove(item);
		listHandleRemoveItem(item);
		// Every info that pointed at the removed item is unlinked.
		foreach (ListItemInfo info in listItemInfos)
		{
			if (info.ListItem == item)
			{
				info.ListItem = null;
			}
		}
		Destroy(item.gameObject);
		_lastViewCenter = float.NaN;
		return true;
	}

	/// <summary> 項目すべて(作った順) </summary>
	public ListViewItem[] getItemAll()
	{
		// Returns a new array without destroyed entries. Removing from it does not change the
		// list.
		return listItems.FindAll(delegate(ListViewItem obj) { return null != obj; }).ToArray();
	}

	/// <summary>
	/// リストの上に置いたメッセージのまとめ役(なければ作ります). 項目以外のボタンの入力もまとめて止められます.
	/// </summary>
	public UIMessageRoot EventRoot
	{
		get
		{
			// Null before awakePacket. Later, the root is created on first access and initialised
			// once.
			if (null == listView)
			{
				return null;
			}
			UIMessageRoot root = listView.GetComponent<UIMessageRoot>();
			if (null == root)
			{
				root = listView.AddComponent<UIMessageRoot>();
				root.CallInitialize();
			}
			return root;
		}
	}

	/// <summary> 項目と項目情報をすべて破棄します </summary>
	public void removeAll()
	{
		// Infos are cleared first, which resets the items; then the items are destroyed.
		removeItemInfoAll();
		removeItemAll();
	}

	/// <summary> 項目情報を作ってリストの最後に加えます(名前の省略時は型名) </summary>
	public T createItemInfo<T>(string name = null) where T : ListItemInfo, new()
	{
		T info = new T();
		// For example, createItemInfo<FooInfo>() is named "FooInfo".
		info.itemName = (null != name) ? name : typeof(T).Name;
		info.ListView = this;
		info.Initialize();
		listItemInfos.Add(info);
		return info;
	}

	/// <summary> 項目情報を作って指定の位置に差し込みます </summary>
	public T createItemInfoInsert<T>(string name, int index) where T : ListItemInfo, new()
	{
		T info = new T();
		info.itemName = (null != name) ? name : typeof(T).Name;
		info.ListView = this;
		info.Initialize();
		// The index is clamped. With 4 infos, -3 inserts at 0 and 10 appends at 4.
		listItemInfos.Insert(Mathf.Clamp(index, 0, listItemInfos.Count), info);
		return info;
	}

	/// <summary> 項目情報の一覧 </summary>
	public List<ListItemInfo> getItemInfos()
	{
		// Returns the live list, so callers that change it change the list's order directly.
		return listItemInfos;
	}

	/// <summary> 項目情報を取り除きます(割り当てた項目は空く) </summary>
	public void removeItemInfo(ListItemInfo info)
	{
		if (null == info)
		{
			return;
		}
		// The info is reset before removal, so an item it held is left without an info.
		info.ResetItemInfo();
		listItemInfos.Remove(info);
	}

	/// <summary> 名前の項目情報を取り除きます(最初の一つ) </summary>
	public void removeItemInfo(string name)
	{
		// When no info has the name, Find gives null and the overload above returns without doing
		// anything.
		removeItemInfo(listItemInfos.Find(delegate(ListItemInfo info) { return null != info && info.itemName == name; }));
	}

	/// <summary> 項目情報をすべて取り除きます </summary>
	public virtual void removeItemInfoAll()
	{
		foreach (ListItemInfo info in listItemInfos)
		{
			info.ResetItemInfo();
		}
		listItemInfos.Clear();
		// Items are reset, not destroyed, and stay available for reuse.
		foreach (ListViewItem item in listItems)
		{
			if (null != item)
			{
				item.ResetItem();
			}
		}
		_lastViewCenter = float.NaN;
	}

	/// <summary> 上の余白の項目を作ります(前の上の余白は破棄) </summary>
	public T createMarginTop<T>(string name) where T : MarginListItem
	{
		// The old margin object is destroyed before its replacement is made and stored.
		if (null != marginTop) Destroy(marginTop.gameObject);
		T margin = createMargin<T>(name);
		marginTop = margin;
		return margin;
	}

	/// <summary> 下の余白の項目を作ります(前の下の余白は破棄) </summary>
	public T createMarginBottom<T>(string name) where T : MarginListItem
	{
		if (null != marginBottom) Destroy(marginBottom.gameObject);
		T margin = createMargin<T>(name);
		marginBottom = margin;
		return margin;
	}

	private T createMargin<T>(string name) where T : MarginListItem
	{
		GameObject go = new GameObject(name);
		go.transform.parent = listView.transform;
		go.transform.localPosition = Vector3.zero;
		// Unlike createItem, margins always get a scale of one.
		go.transform.localScale = Vector3.one;
		setLayer(go, listView.layer);
		T margin = go.AddComponent<T>();
		margin.ListView = this;
		margin.CallInitialize();
		return margin;
	}
	#endregion

	#region 並びと表示範囲
	/// <summary> 項目情報を並べ替えます(派生で実装) </summary>
	public virtual void execInfoSort()
	{
	}

	/// <summary> 並べ替えて配置し直します </summary>
	public virtual void execSort()
	{
		// Before any reposition the pitch is 0, so every info would be placed at the same y.
		repositionItemInfo(_cellPitch);
	}

	/// <summary>
	/// 比較の片方でもnullなら順序を決めてtrueを返します(nullは後ろ).
	/// </summary>
	protected bool sortComparisonNullCheck(object x, object y, out int result)
	{
		// Example: x null and y set gives 1, so x sorts after y. Both null gives 0. When the
		// method returns true, the caller should return result.
		result = 0;
		if (null == x && null == y)
		{
			return true;
		}
		if (null == x)
		{
			result = 1;
			return true;
		}
		if (null == y)
		{
			result = -1;
			return true;
		}
		return false;
	}

	/// <summary>
	/// 項目情報を並べ替え、上から一定の間隔で並べます.
	/// </summary>
	protected void repositionItemInfo(int cellPitch)
	{
		// The pitch is stored first, so a later execSort repeats this layout.
		_cellPitch = cellPitch;
		execInfoSort();

		// Example: top margin 20 and pitch 100 put three infos at y -20, -120 and -220. The loop
		// ends at -320, and the bottom margin goes to -320 minus _marginBottomPos.
		float y = -_marginTopPos;
		if (null != marginTop)
		{
			marginTop.transform.localPosition = Vector3.zero;
		}
		for (int i = 0; i < listItemInfos.Count; ++i)
		{
			ListItemInfo info = listItemInfos[i];
			info.LocalPosition = new Vector3(0f, y, 0f);
			if (null != info.ListItem)
			{
				// Items already assigned move with their infos. Free items are left for the
				// reassignment below.
				info.ListItem.transform.localPosition = info.LocalPosition;
			}
			y -= cellPitch;
		}
		if (null != marginBottom)
		{
			marginBottom.transform.localPosition = new Vector3(0f, y - _marginBottomPos, 0f);
		}

		// 並びが変わったので割り当てをやり直す
		foreach (ListViewItem item in listItems)
		{
			// Items with no info are reset before the forced reassignment.
			if (null != item && !item.haveItemInfo)
			{
				item.ResetItem();
			}
		}
		_lastViewCenter = float.NaN;
		listItemUpdate();

		if (null != dragPanel)
		{
			// The content height has changed, so the scroll bar is updated.
			dragPanel.UpdateScrollbars(true);
		}
	}

	/// <summary>
	/// 項目(項目情報を使わないリスト)を作った順に、上から一定の間隔で並べます.
	/// </summary>
	public void repositionItem(int cellPitch)
	{
		// Lays out the items themselves. It neither touches infos nor calls listItemUpdate.
		_cellPitch = cellPitch;

		float y = -_marginTopPos;
		if (null != marginTop)
		{
			marginTop.transform.localPosition = Vector3.zero;
		}
		foreach (ListViewItem item in listItems)
		{
			// Destroyed entries are skipped without taking a row, so the rows close up.
			if (null == item)
			{
				continue;
			}
			// Keeps each item's z.
			item.transform.localPosition = new Vector3(0f, y, item.transform.localPosition.z);
			y -= cellPitch;
		}
		if (null != marginBottom)
		{
			marginBottom.transform.localPosition = new Vector3(0f, y - _marginBottomPos, 0f);
		}

		if (null != dragPanel)
		{
			dragPanel.UpdateScrollbars(true);
		}
	}

	/// <summary>
	/// 表示範囲の高さと、範囲に入った項目情報に項目を割り当てる処理を設定します.
	/// </summary>
	protected void setViewRange(int rangeHeight, ItemInfoUpdate update)
	{
		_viewRangeHeight = rangeHeight;
		_itemInfoUpdate = update;
		// A new range or callback forces a full reassignment at once.
		_lastViewCenter = float.NaN;
		listItemUpdate();
	}

	private float getViewCenter()
	{
		// The clip's y is the view centre in panel space. It is 0 before the panel exists.
		return (null != listViewPanel) ? listViewPanel.clipRange.y : 0f;
	}

	/// <summary>
	/// 表示範囲(クリップ中心から上下に表示範囲の高さの半分)を外れた項目を空け、
	/// 範囲に入った項目情報に項目を割り当てます.
	/// </summary>
	public void listItemUpdate()
	{
		if (null == listViewPanel || null == _itemInfoUpdate)
		{
			return;
		}
		float center = getViewCenter();
		// Example: centre -300, range 400 and clip height 600 give half 300, so top is 0 and
		// bottom is -600.
		float half = Mathf.Max(_viewRangeHeight, listViewPanel.clipRange.w) * 0.5f;
		float top = center + half;
		float bottom = center - half;
		// 上へスクロール(中心が下がる)したら上から、逆なら下から割り当てる
		bool order = float.IsNaN(_lastViewCenter) || center <= _lastViewCenter;
		_lastViewCenter = center;

		foreach (ListViewItem item in listItems)
		{
			if (null == item)
			{
				continue;
			}
			// Items bound to an info are checked against the window. Free items get the full float
			// range instead.
			if (item.haveItemInfo)
			{
				item.CheckRange(top, bottom);
			}
			else
			{
				item.CheckRange(float.MinValue, float.MaxValue);
			}
		}

		int count = listItemInfos.Count;
		for (int n = 0; n < count; ++n)
		{
			// Example: with 5 infos and order false, indexes 4, 3, 2, 1 and 0 are visited, so the
			// rows nearest the scroll direction are filled first.
			ListItemInfo info = listItemInfos[order ? n : count - 1 - n];
			// Infos that already have an item, or are outside the range, are skipped.
			if (null != info.ListItem || !info.IsRange(top, bottom))
			{
				continue;
			}
			_itemInfoUpdate(info, order);
		}
	}
	#endregion

	#region トゥイーン
	/// <summary> startから現在の位置(end)へ移動して入ってきます </summary>
	public void easeIn(Vector3 start, Vector3 end, float time, TweenFinished finishDelegate = null)
	{
		// The panel jumps to the start. _position is set to the destination before the tween, so
		// BasePosition reports where it will stop.
		listView.transform.localPosition = start + _tweenOffset;
		_position = end + _tweenOffset;
		beginTween(_position, time, UITweener.Method.EaseIn, finishDelegate);
	}

	/// <summary> 現在の位置からendへ移動して出ていきます </summary>
	public void easeOut(Vector3 end, float time, TweenFinished finishDelegate = null)
	{
		// _position is not changed, so BasePosition still reports the base during an ease-out.
		beginTween(end, time, UITweener.Method.EaseOut, finishDelegate);
	}

	private void beginTween(Vector3 pos, float time, UITweener.Method method, TweenFinished finishDelegate)
	{
		// Begin reuses the list's one TweenPosition, so a running tween is replaced and its finish
		// never comes: one tween is left to wait for.
		_tweenCount = 1;
		TweenPosition tween = TweenPosition.Begin(listView, time, pos);
		tween.method = method;
		tween.onFinished = delegate(UITweener tweener)
		{
			// Clamped so the count never goes below 0.
			_tweenCount = Mathf.Max(0, _tweenCount - 1);
			if (null != dragPanel)
			{
				dragPanel.UpdateScrollbars(true);
			}
			if (null != finishDelegate)
			{
				finishDelegate(this);
			}
		};
	}
	#endregion

	#region 内部
	/// <summary> スクロールバー(SliderView)をリストの右端に作ります </summary>
	private void createSlider()
	{
		// Returns early, leaving _slider null, when there is no GUIManager or no instance is made.
		GUIManager gui = SceneBase._guiMng;
		if (null == gui)
		{
			return;
		}
		// The slider hangs from this object, not from the panel, so it does not scroll with the
		// content.
		GameObject go = gui.InstantiateUI("SliderView", transform);
		if (null == go)
		{
			return;
		}
		_slider = go.GetComponent<SliderView>();
		if (null == _slider)
		{
			_slider = go.AddComponent<SliderView>();
		}
		_slider.CallInitialize();
		_slider.dragPanel = dragPanel;
		// The drag panel drives the slider's scroll bar from now on.
		dragPanel.verticalScrollBar = _slider.ScrollBar;
	}

	private void updateSliderPosition()
	{
		if (null == _slider)
		{
			return;
		}
		Vector4 clip = listViewPanel.clipRange;
		Transform trs = _slider.transform;
		Vector3 pos = listView.transform.localPosition;
		// Example: panel at (0,0) and clip (0,-200,400,600) put the slider at (200,100), the
		// clip's right and top edges.
		trs.localPosition = new Vector3(pos.x + clip.x + clip.z * 0.5f, pos.y + clip.y + clip.w * 0.5f, trs.localPosition.z);
	}

	private static void setLayer(GameObject go, int layer)
	{
		// Sets the layer on each Transform that VersionUtility.GetComponentsInChildren returns for
		// the object.
		foreach (Transform trs in VersionUtility.GetComponentsInChildren<Transform>(go))
		{
			trs.gameObject.layer = layer;
		}
	}
	#endregion
}
