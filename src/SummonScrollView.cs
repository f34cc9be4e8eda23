/*
 * Builds and scrolls a vertical list of gacha series items. initComponent loads the item and
 * button prefabs, adds the panel, message root, clip plane, input, collider and scroll bar, and
 * creates the "list" object that all items are parented to. The owner sets DataSource and calls
 * SetScrollArea, then calls Initialize, which stacks items top to bottom and computes the scroll
 * range. UpdateView, called each frame by the owner, applies flick momentum, fades the bar and
 * updates only visible items. Scrolling works by moving the list object, and item taps pass
 * through the interface methods to the observer.
 */
using UnityEngine;
using System.Collections.Generic;

public class SummonScrollView : ComponentBase, ISummonScrollView
{
	/*================================================================================================*/
	private const float FLICK_ATTENUATE = 0.75f;
	/// <summary>
	/// Seconds counted down by inputLimitProc after an item input event, before the UI is enabled
	/// again.
	/// </summary>
	private const float INPUT_WAIT_SEC = 0.3f;
	/// <summary>
	/// Vertical gap inserted after each successfully added item.
	/// </summary>
	private const float ITEM_MARGIN = 48f;
	
	
	/*================================================================================================*/
	private struct ClipArea
	{
		public GameObject plane;
		public Material material;
	}
	/// <summary>
	/// position is the distance scrolled from the top, clamped to 0..maxPosition. maxSize is the
	/// total list height, pageSize is the visible height, and offset is the list y at position 0.
	/// delta is the pending flick movement, and isDrag marks one frame of drag input.
	/// </summary>
	private struct ScrollInfo
	{
		public bool isDrag;
		public float delta;
		public float position;
		public float maxPosition;
		public float pageSize;
		public float maxSize;
		public float offset;
	}

	
	/*================================================================================================*/
	private Dictionary<string, Texture2D> bannerDic = null;
	
	private Transform listBase = null;
	private UIPanel viewPanel = null;
	private UIScrollBar scrollBar = null;
	private UIMessageRoot messRoot = null;
	private QuestMapInput scrollInput = null;
	
	private List<SummonListItem> itemList = new List<SummonListItem>();
	/// <summary>
	/// Only the width is read, in initScrollBar, to place the bar at the right edge.
	/// </summary>
	private Vector2 screenSize = new Vector2(640f, 960f);
	
	private float inputWait = 0f;
	
	private float orthoSize = 1f;
	private bool moveEnable = true;
	
	private float marginTop = 0f;
	private float marginBottom = 0f;
	
	private ScrollInfo scrollInfo;
	private ClipArea clipArea;
	
	private GameObject itemPrefab = null;
	private GameObject buttonPrefab = null;
	private IScrollViewDataSource<Gacha.Series> dataSource = null;
	private IScrollViewEventObserver<GachaList.Info> observer = null;
	
	
	/*================================================================================================*/
	public IScrollViewDataSource<Gacha.Series> DataSource
		{ get { return dataSource; } set { dataSource = value; } }
	public IScrollViewEventObserver<GachaList.Info> EventObserver
		{ get { return observer; } set { observer = value; } }
	public UIPanel Panel { get { return viewPanel; } }
	public float MarginTop { get { return marginTop; } set { marginTop = value; } }
	public float MarginBottom { get { return marginBottom; } set { marginBottom = value; } }
	public bool MoveEnable { get { return moveEnable; } set { moveEnable = value; } }
	
	/*------------------------------------------------------------------------------------------------*/
	void ISummonScrollView.OnInputEvent(UIMessage.Event kind, SummonListItem item)
	{
		// Only restarts the timer here. Re-enabling happens in inputLimitProc once the timer runs
		// out.
		inputWait = INPUT_WAIT_SEC;
	}

	/*------------------------------------------------------------------------------------------------*/
	bool ISummonScrollView.OnSelectGacha(GachaList.Info info)
	{
		// Returns true only when an observer exists and accepts the selection. Banner and
		// information taps below follow the same rule.
		if(observer == null)
			return false;
		
		if(!observer.OnSelectItem(info))
			return false;
		
		return true;
	}

	/*------------------------------------------------------------------------------------------------*/
	bool ISummonScrollView.OnSelectBanner(GachaList.Info info)
	{
		if(observer == null)
			return false;
		
		if(!observer.OnSelectBanner(info))
			return false;
		
		return true;
	}

	/*------------------------------------------------------------------------------------------------*/
	bool ISummonScrollView.OnSelectInformation(GachaList.Info info)
	{
		if(observer == null)
			return false;
		
		if(!observer.OnSelectInformation(info))
			return false;
		
		return true;
	}

	
	/*================================================================================================*/
	public SummonListItem AddSeries(Gacha.Series series, bool isSimple, ref float yPos)
	{
		// Creates nothing and returns null when the item prefab failed to load.
		if(itemPrefab == null)
			return null;
		
		GameObject obj = Instantiate(itemPrefab) as GameObject;
		// The series id is zero-padded to three digits, so 7 becomes "007".
		obj.name = string.Format("{0:000}", series.seriesId);
		obj.layer = gameObject.layer;
		
		Transform tf = obj.transform;
		Vector3 vec = tf.localPosition;
		// yPos counts downward from the top, so the item sits at the negative y.
		vec.y = -yPos;
		
		tf.parent = listBase;
		tf.localPosition = vec;
		tf.localScale = Vector3.one;
		
		SummonListItem item = obj.AddComponent<SummonListItem>();
		item.ScrollView = this;
		item.SetOrthoSize(orthoSize);
		
		float h = 0f;
		Texture2D tex = null;
		
		if(isSimple)
		{
			// A missing key leaves tex null, and the layout is built without a banner.
			if(bannerDic != null)
				bannerDic.TryGetValue(series.bannerSimpleFile, out tex);
			
			h = item.BuildLayoutSimple(series, tex, messRoot);
		}
		else
		{
			if(bannerDic != null)
				bannerDic.TryGetValue(series.bannerFile, out tex);
			
			h = item.BuildLayout(series, tex, messRoot);
		}
		
		// A height of zero or less counts as a failed layout. The object is destroyed, yPos is
		// unchanged and nothing is listed, so Initialize adds no margin either.
		if(h <= 0f)
		{
			Destroy(obj);
			return null;
		}
		
		// yPos is passed by ref, so the caller's next item starts below this one.
		yPos += h;
		itemList.Add(item);
		return item;
	}
	
	/*------------------------------------------------------------------------------------------------*/
	public void Initialize(bool isSimple = false)
	{
		// Clear runs first, so calling Initialize again replaces the items instead of adding to
		// them.
		Clear();
		
		if(dataSource == null)
			return;
		
		int cnt = dataSource.GetDataCount();
		Gacha.Series series = null;
		
		float yPos = marginTop;
		int i;
		
		for(i = 0; i < cnt; i++)
		{
			series = dataSource.GetData(i);
			
			if(series == null)
				continue;
			
			if(AddSeries(series, isSimple, ref yPos) == null)
				continue;
			
			// The margin follows only items that were actually added, so skipped series leave no
			// gap.
			yPos += ITEM_MARGIN;
		}
		
		// The trailing margin is removed and the bottom margin added. With marginTop 0, two
		// 200-high items and marginBottom 0, yPos reaches 496, so maxSize = 496 - 48 = 448.
		scrollInfo.maxSize = Mathf.Abs(yPos - ITEM_MARGIN + marginBottom);
		// This is negative when the list is shorter than the page. SetScrollArea must run earlier,
		// or pageSize is 0 and the whole height becomes scrollable.
		scrollInfo.maxPosition = scrollInfo.maxSize - scrollInfo.pageSize;
		
		initScrollBar(scrollBar, ref scrollInfo);
		// Re-applies the kept scroll position, clamped to the new range.
		Move(0f);
	}
	
	/*------------------------------------------------------------------------------------------------*/
	public void Clear()
	{
		foreach(SummonListItem item in itemList)
		{
			if(null == item)
				continue;
			
			// Destroy takes effect after the current frame, so detaching first takes the item out
			// of the list hierarchy at once.
			item.transform.parent = null;
			Destroy(item.gameObject);
		}
		itemList.Clear();
		
		// Of the scroll state, only listBase is reset here. scrollInfo.position is kept and applied
		// again by the next Move.
		listBase.localPosition = Vector3.zero;
		listBase.localScale = Vector3.one;
	}
	
	/*------------------------------------------------------------------------------------------------*/
	public void ClearScrollPosition()
	{
		scrollInfo.position = 0f;
		Move(0f);
	}
	
	/*------------------------------------------------------------------------------------------------*/
	public void Move(float delta)
	{
		// Does nothing until initComponent has created the list object.
		if(null == listBase)
			return;
		
		Vector3 vec = Vector3.zero;
		scrollInfo.position += delta;
		
		// The upper clamp runs before the lower one. With maxPosition -152 (page 600, list 448),
		// the position goes to -152 and then to 0.
		if(scrollInfo.position > scrollInfo.maxPosition)
			scrollInfo.position = scrollInfo.maxPosition;
		
		if(0f > scrollInfo.position)
			scrollInfo.position = 0f;
		
		// offset places position 0 so that item y 0 sits at the top edge of the scroll area.
		vec.y = scrollInfo.offset + scrollInfo.position;
		listBase.localPosition = vec;
		
		// The bar runs from 0 at the top to 1 at the bottom. It is left alone when there is no
		// positive range, which also avoids dividing by zero.
		if(null != scrollBar && float.Epsilon < scrollInfo.maxPosition)
			scrollBar.scrollValue = scrollInfo.position / scrollInfo.maxPosition;
	}
	
	/*------------------------------------------------------------------------------------------------*/
	public void UpdateView()
	{
		float dt = Time.deltaTime;
		inputLimitProc(dt);
		scrollProc(dt);
		
		// Despite the x names, these are the vertical bounds of the visible window, in the same
		// top-down distances as the items.
		float xMin = scrollInfo.position;
		float xMax = xMin + scrollInfo.pageSize;
		float itemY;
		
		foreach(SummonListItem item in itemList)
		{
			if(null == item)
				continue;
			
			// Item y is negative, so Abs turns it back into a distance from the top.
			itemY = Mathf.Abs(item.transform.localPosition.y);
			
			// With position 0 and pageSize 600, an item at 700 is disabled, while one spanning 550
			// to 750 stays enabled. Disabled items get no UpdateItem call.
			if(xMax < itemY || itemY + item.FrameHeight < xMin)
			{
				if(item.enabled)
					item.enabled = false;
				
				continue;
			} else {
				if(!item.enabled)
					item.enabled = true;
			}
			
			item.UpdateItem(dt);
		}
	}
	
	/*================================================================================================*/
	public void SetBannerDictionary(Dictionary<string, Texture2D> dic)
	{
		bannerDic = dic;
	}

	/*------------------------------------------------------------------------------------------------*/
	public void SetInputEnable(bool isEnable)
	{
		if(null != messRoot)
			messRoot.IsEnabled = isEnable;
	}

	/*------------------------------------------------------------------------------------------------*/
	public void SetScrollArea(Bounds area)
	{
		Rect rect = new Rect(area.center.x, area.center.y, area.size.x, area.size.y);
		
		scrollInfo.pageSize = area.size.y;
		// With area center y -20 and height 600, offset is 280, which is the area's top edge.
		scrollInfo.offset = area.size.y * 0.5f + area.center.y;
		
		if(null != scrollInput)
			scrollInput.InputRect = rect;
		
		// The collider is added by initInput, so it exists after initComponent.
		BoxCollider col = gameObject.collider as BoxCollider;
		
		if(null != col)
		{
			col.center = area.center;
			col.size = area.size;
		}
	}
	
	/*------------------------------------------------------------------------------------------------*/
	public void SetScreenSize(float width, float height, float ortho)
	{
		// Must be set before Initialize, because initScrollBar reads the width when it places the
		// bar.
		screenSize.x = width;
		screenSize.y = height;
		orthoSize = ortho;
		
		// Updates items that already exist. Items added later get the value in AddSeries.
		itemList.ForEach(delegate(SummonListItem item){ item.SetOrthoSize(ortho); });
	}
	
	/*------------------------------------------------------------------------------------------------*/
	public void UpdateClipArea(float ortho, float aspect)
	{
		if(null == clipArea.plane)
			return;
		
		Transform tf = clipArea.plane.transform;
		Vector3 vec = transform.localScale;
		
		// Sizes the plane to the camera view: 2 × ortho high and that times aspect wide, divided
		// by this object's scale. Ortho 5, aspect 0.5 and scale 1 give 5 by 10.
		float orthoSize2 = ortho * 2f;
		
		// A zero or negative scale is treated as 1, so the division below cannot be by zero.
		if(float.Epsilon > vec.x)
			vec.x = 1f;
		
		if(float.Epsilon > vec.y)
			vec.y = 1f;
		
		vec.x = orthoSize2 * aspect / vec.x;
		vec.y = orthoSize2 / vec.y;
		vec.z = 1f;
		
		tf.localScale = vec;
	}
	
	/*------------------------------------------------------------------------------------------------*/
	private void OnDestroy()
	{
		// The material was created with new Material in initClipPlane, so this object destroys it.
		if(clipArea.material != null) Destroy(clipArea.material);
		if(clipArea.plane != null) Destroy(clipArea.plane);
		
		clipArea.plane = null;
		clipArea.material = null;
		
		itemPrefab = null;
		// Pairs with SummonListItem.Setup in initComponent.
		SummonListItem.Shutdown();
	}
	
	
	/*================================================================================================*/
	protected override void initComponent()
	{
		GUIManager gui = Singleton<GUIManager>.GetInstance();
		
		itemPrefab = gui.LoadUI("Gacha/GachaSeries") as GameObject;
		buttonPrefab = gui.LoadUI("Gacha/GachaButtons") as GameObject;
		
		viewPanel = gameObject.AddComponent<UIPanel>();
		messRoot = gameObject.AddComponent<UIMessageRoot>();
		
		initClipPlane(out clipArea);
		scrollInput = initInput();
		scrollBar = loadScrollBar();
		
		scrollInfo.isDrag = false;
		scrollInfo.delta = 0f;
		scrollInfo.position = 0f;
		scrollInfo.maxPosition = 0f;
		scrollInfo.pageSize = 0f;
		scrollInfo.maxSize = 0f;
		scrollInfo.offset = 0f;
		
		// Every item is parented here, and Move scrolls by repositioning this one object.
		GameObject go = new GameObject("list");
		listBase = go.transform;
		listBase.parent = transform;
		
		// Must run before any AddSeries, since the items' buttons come from this prefab.
		SummonListItem.Setup(buttonPrefab);
	}
	
	/*------------------------------------------------------------------------------------------------*/
	private void scrollEventHandler(Vector2 delta)
	{
		// Keeps only the latest vertical drag delta instead of adding to it. scrollProc applies it
		// on the next UpdateView.
		scrollInfo.delta = delta.y;
		scrollInfo.isDrag = true;
	}
	
	/*------------------------------------------------------------------------------------------------*/
	private void setScrollPosition(ref ScrollInfo si)
	{
		Vector3 vec = Vector3.zero;
		vec.y = scrollInfo.offset + scrollInfo.position;
		listBase.localPosition = vec;
	}
	
	/*------------------------------------------------------------------------------------------------*/
	private void inputLimitProc(float dt)
	{
		// Returns at once while no wait is pending. Otherwise it re-enables the observer's UI and
		// the message root once, on the frame the timer reaches zero.
		if(inputWait <= 0f)
			return;
		
		inputWait -= dt;
		
		if(inputWait <= 0f)
		{
			inputWait = 0f;
			
			if(observer != null)
			{
				observer.SetUIEnable(true);
			}
			
			if(null != messRoot)
				messRoot.IsEnabled = true;
		}
	}
	
	/*------------------------------------------------------------------------------------------------*/
	private void scrollProc(float dt)
	{
		// Reads the bar without a null check, so initComponent must have loaded it.
		float alpha = scrollBar.alpha;
		float absDelta = Mathf.Abs(scrollInfo.delta);
		
		// While MoveEnable is false, any pending flick is thrown away rather than saved.
		if(MoveEnable && absDelta > 0.1f)
		{
			Move(scrollInfo.delta);
			scrollInfo.delta *= FLICK_ATTENUATE;
		} else {
			scrollInfo.delta = 0f;
		}
		
		// The bar fades in at 6 per second while dragging or moving, which is about 0.17 s to
		// full, and out at 3 per second, about 0.33 s.
		if(MoveEnable && (scrollInfo.isDrag || absDelta > 0.1f))
			alpha += dt * 6f;
		else
			alpha -= dt * 3f;
		
		alpha = Mathf.Clamp01(alpha);
		
		if(alpha != scrollBar.alpha)
			scrollBar.alpha = alpha;
		
		// Cleared every frame, so the bar stays bright only while new scroll events keep coming.
		scrollInfo.isDrag = false;
	}
	
	/*------------------------------------------------------------------------------------------------*/
	private void initClipPlane(out ClipArea ca)
	{
		const string PATH = "Gacha/ClipPlane";
		GUIManager gui = Singleton<GUIManager>.GetInstance();
		GameObject plane = gui.InstantiateUI(PATH, transform);
		
		// The out parameter must be assigned on every path, including the early return when the
		// prefab fails to load.
		ca.plane = null;
		ca.material = null;
		
		if(null == plane)
			return;
		
		Renderer rend = plane.renderer;
		
		const string SHADER_NAME = "Mobile/solmelix/FillDepth_Near";
		Shader shader = Shader.Find(SHADER_NAME);
		
		Material mat = new Material(shader);
		rend.material = mat;
		
		ca.plane = plane;
		ca.material = mat;
	}
	
	/*------------------------------------------------------------------------------------------------*/
	private UIScrollBar loadScrollBar()
	{
		const string PATH = "ScrollBar";
		GUIManager gui = Singleton<GUIManager>.GetInstance();
		GameObject sbObj = gui.InstantiateUI(PATH, transform);
		UIScrollBar sb;
		
		sbObj.AddComponent<UIPanel>();
		setLayer(sbObj, gameObject.layer);
		
		Transform tf = sbObj.transform;
		sb = sbObj.AddComponent<UIScrollBar>();
		
		sb.direction = UIScrollBar.Direction.Vertical;
		sb.foreground = findObject<UISlicedSprite>(tf, "bar");
		sb.background = findObject<UISlicedSprite>(tf, "base");
		sb.alpha = 1f;
		
		// Stays hidden until initScrollBar finds a list taller than the page.
		VersionUtility.SetActive(sbObj, false);
		return sb;
	}
	
	/*------------------------------------------------------------------------------------------------*/
	private void initScrollBar(UIScrollBar sb, ref ScrollInfo si)
	{
		if(null == sb || float.Epsilon > si.maxSize)
			return;
		
		// A 600 page over a 1200 list gives a bar of half the track, and the bar is shown. A value
		// of 1 or more leaves it hidden.
		float val = si.pageSize / si.maxSize;
		
		sb.scrollValue = 0f;
		sb.barSize = Mathf.Clamp01(val);
		
		if(1f > val)
			VersionUtility.SetActive(sb.gameObject, true);
		
		UISprite spr = sb.background;
		
		if(spr != null)
		{
			GameObject go = AccessInstance<Configure>.accessGO();
			ScreenSetting ss = null;
			
			Vector3 pos = new Vector3(306f, 224f, -50f);
			Vector3 scl = new Vector3(8f, 500f, 1f);
			
			if(go != null) ss = go.GetComponent<ScreenSetting>();
			
			if(ss != null)
			{
				// The ScreenSetting offset stretches the bar both ways and shifts its center:
				// offsetY 40 gives height 580 and y 264.
				scl.y += ss.offsetY * 2;
				pos.y += ss.offsetY;
			}
			
			// For a 640 wide screen: 320 - 8 = 312.
			pos.x = screenSize.x * 0.5f - scl.x;
			
			sb.transform.localPosition = pos;
			spr.transform.localScale = scl;
		}
	}
	
	/*------------------------------------------------------------------------------------------------*/
	private QuestMapInput initInput()
	{
		QuestMapInput input = addComponent<QuestMapInput>();
		input.EventReceiver = gameObject;
		gameObject.AddComponent<BoxCollider>();
		return input;
	}
}
