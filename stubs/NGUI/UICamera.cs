// Stand-in for NGUI's UICamera: each frame turns the host's touches and mouse into OnHover/OnPress/OnClick/OnDrag/OnDrop/OnSelect messages on the object hit (BoxCollider raycast from the UI camera); Notify lets the host tap an object directly.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	/// <summary>State of one touch or mouse button.</summary>
	public class MouseOrTouch
	{
		public Vector2 pos;				// current screen position
		public Vector2 lastPos;
		public Vector2 delta;			// movement since the last frame
		public Vector2 totalDelta;		// movement since the press
		public Camera pressedCam;		// camera the press started on
		public GameObject last;			// object under the touch last frame
		public GameObject current;		// object under the touch now
		public GameObject pressed;		// object the press started on
		public GameObject dragged;		// object receiving the drag
		public float clickTime = 0f;
		public ClickNotification clickNotification = ClickNotification.Always;
		public bool touchBegan = true;
		public bool pressStarted = false;
		public bool dragStarted = false;
	}

	public enum ClickNotification
	{
		None,
		Always,
		BasedOnDelta,
	}

	public bool useMouse = true;
	public bool useTouch = true;
	public bool allowMultiTouch = true;
	/// <summary>Layers whose objects receive events.</summary>
	public LayerMask eventReceiverMask = -1;
	/// <summary>Skip hits that lie outside their panel's clip area.</summary>
	public bool clipRaycasts = true;
	public float rangeDistance = -1f;
	public float mouseDragThreshold = 4f;
	public float mouseClickThreshold = 10f;
	public float touchDragThreshold = 40f;
	public float touchClickThreshold = 40f;

	/// <summary>Screen position of the last touch or mouse event.</summary>
	public static Vector2 lastTouchPosition = Vector2.zero;
	/// <summary>Last raycast hit.</summary>
	public static RaycastHit lastHit;
	/// <summary>The UICamera sending events now.</summary>
	public static UICamera current = null;
	/// <summary>The camera of the last event (kept after it).</summary>
	public static Camera currentCamera = null;
	/// <summary>Id of the touch being handled (mouse buttons are -1, -2, -3).</summary>
	public static int currentTouchID = -1;
	/// <summary>The touch being handled; null outside event handling.</summary>
	public static MouseOrTouch currentTouch = null;
	/// <summary>Gets a copy of every event too.</summary>
	public static GameObject genericEventHandler;
	/// <summary>Receives the events that hit nothing.</summary>
	public static GameObject fallThrough;

	static List<UICamera> mList = new List<UICamera>();
	static GameObject mHover;
	static GameObject mSel;
	static MouseOrTouch[] mMouse = new MouseOrTouch[] { new MouseOrTouch(), new MouseOrTouch(), new MouseOrTouch() };
	static Dictionary<int, MouseOrTouch> mTouches = new Dictionary<int, MouseOrTouch>();
	static MouseOrTouch mHostTouch = new MouseOrTouch();
	static float mNextRaycast = 0f;

	Camera mCam;

	/// <summary>The Camera on the same object.</summary>
	public Camera cachedCamera
	{
		get
		{
			if (mCam == null) mCam = GetComponent<Camera>();
			return mCam;
		}
	}

	/// <summary>Object under the mouse (or the last touch).</summary>
	public static GameObject hoveredObject
	{
		get { return mHover; }
		set
		{
			if (mHover == value) return;
			if (mHover != null) Send(mHover, "OnHover", false);
			mHover = value;
			if (mHover != null) Send(mHover, "OnHover", true);
		}
	}

	/// <summary>Object that was last clicked (it gets OnSelect(true/false)).</summary>
	public static GameObject selectedObject
	{
		get { return mSel; }
		set
		{
			if (mSel == value) return;
			if (mSel != null) Send(mSel, "OnSelect", false);
			mSel = value;
			if (mSel != null) Send(mSel, "OnSelect", true);
		}
	}

	/// <summary>The event camera that draws the given layer.</summary>
	public static UICamera FindCameraForLayer(int layer)
	{
		int layerMask = 1 << layer;
		for (int i = 0; i < mList.Count; ++i)
		{
			UICamera cam = mList[i];
			if (cam == null) continue;
			Camera uc = cam.cachedCamera;
			if (uc != null && (uc.cullingMask & layerMask) != 0) return cam;
		}
		return null;
	}

	/// <summary>Sends the message to the object (and to genericEventHandler). Called from outside an event (as the host does to tap an object), it runs as a touch on that object.</summary>
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go == null) return;
		if (currentTouch != null)
		{
			Send(go, funcName, obj);
			return;
		}

		UICamera cam = FindCameraForLayer(go.layer);
		if (cam != null && cam.cachedCamera != null)
		{
			currentCamera = cam.cachedCamera;
			Vector3 sp = currentCamera.WorldToScreenPoint(go.transform.position);
			mHostTouch.delta = new Vector2(sp.x, sp.y) - mHostTouch.pos;
			mHostTouch.pos = new Vector2(sp.x, sp.y);
		}
		mHostTouch.last = mHostTouch.current;
		mHostTouch.current = go;
		lastTouchPosition = mHostTouch.pos;

		bool press = (funcName == "OnPress");
		bool down = press && (obj is bool) && (bool)obj;
		if (down)
		{
			mHostTouch.pressed = go;
			mHostTouch.dragged = go;
			mHostTouch.pressedCam = currentCamera;
			mHostTouch.pressStarted = true;
			mHostTouch.dragStarted = false;
			mHostTouch.totalDelta = Vector2.zero;
			mHostTouch.clickNotification = ClickNotification.Always;
		}

		currentTouch = mHostTouch;
		currentTouchID = -1;
		try
		{
			// A tap selects what it lands on, as a release on the pressed object does.
			if (funcName == "OnClick") selectedObject = go;
			Send(go, funcName, obj);
		}
		finally
		{
			if (press && !down)
			{
				mHostTouch.pressStarted = false;
				mHostTouch.pressed = null;
				mHostTouch.dragged = null;
			}
			currentTouch = null;
		}
	}

	static void Send(GameObject go, string funcName, object obj)
	{
		if (go == null) return;
		go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
		if (genericEventHandler != null && genericEventHandler != go)
		{
			genericEventHandler.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>Finds the nearest collider under the screen position, trying the event cameras from the front one back.</summary>
	public static bool Raycast(Vector3 inPos, ref RaycastHit hit)
	{
		for (int i = 0; i < mList.Count; ++i)
		{
			UICamera cam = mList[i];
			if (cam == null || !cam.enabled || !NGUITools.GetActive(cam.gameObject)) continue;
			Camera c = cam.cachedCamera;
			if (c == null || !c.enabled) continue;

			currentCamera = c;
			Vector3 vp = c.ScreenToViewportPoint(inPos);
			if (vp.x < 0f || vp.x > 1f || vp.y < 0f || vp.y > 1f) continue;

			Ray ray = c.ScreenPointToRay(inPos);
			int mask = c.cullingMask & (int)cam.eventReceiverMask;
			float dist = (cam.rangeDistance > 0f) ? cam.rangeDistance : c.farClipPlane - c.nearClipPlane;

			RaycastHit[] hits = Physics.RaycastAll(ray, dist, mask);
			if (hits == null || hits.Length == 0) continue;
			System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
			for (int b = 0; b < hits.Length; ++b)
			{
				if (hits[b].collider == null) continue;
				if (!cam.clipRaycasts || IsVisible(ref hits[b]))
				{
					hit = hits[b];
					return true;
				}
			}
		}
		return false;
	}

	static bool IsVisible(ref RaycastHit hit)
	{
		UIPanel panel = NGUITools.FindInParents<UIPanel>(hit.collider.gameObject);
		return panel == null || panel.IsVisible(hit.point);
	}

	// Front camera (highest depth) first; equal depths keep their order.
	static void SortList()
	{
		for (int i = 1; i < mList.Count; ++i)
		{
			UICamera c = mList[i];
			float d = Depth(c);
			int j = i - 1;
			while (j >= 0 && Depth(mList[j]) < d)
			{
				mList[j + 1] = mList[j];
				--j;
			}
			mList[j + 1] = c;
		}
	}

	static float Depth(UICamera c)
	{
		return (c != null && c.cachedCamera != null) ? c.cachedCamera.depth : 0f;
	}

	void Awake()
	{
		mList.Add(this);
		SortList();
		if (currentCamera == null) currentCamera = cachedCamera;
	}

	void OnDestroy()
	{
		mList.Remove(this);
		if (currentCamera == mCam) currentCamera = null;
	}

	void Update()
	{
		// Only the first enabled event camera (the front one) reads the input.
		SortList();
		if (!IsFirstActive()) return;

		current = this;
		// The engine stand-in also moves the mouse with the first touch, so a frame with touches is read as touches only.
		if (useTouch && Input.touchCount > 0) ProcessTouches();
		else if (useMouse) ProcessMouse();
		current = null;
	}

	bool IsFirstActive()
	{
		for (int i = 0; i < mList.Count; ++i)
		{
			UICamera cam = mList[i];
			if (cam != null && cam.enabled && NGUITools.GetActive(cam.gameObject)) return cam == this;
		}
		return false;
	}

	void ProcessMouse()
	{
		bool updateRaycast = false;
		for (int i = 0; i < 3; ++i)
		{
			if (Input.GetMouseButton(i) || Input.GetMouseButtonUp(i)) { updateRaycast = true; break; }
		}

		Vector3 mp = Input.mousePosition;
		mMouse[0].pos = new Vector2(mp.x, mp.y);
		mMouse[0].delta = mMouse[0].pos - lastTouchPosition;
		bool posChanged = (mMouse[0].pos != lastTouchPosition);
		lastTouchPosition = mMouse[0].pos;
		if (posChanged) updateRaycast = true;
		for (int i = 1; i < 3; ++i)
		{
			mMouse[i].pos = mMouse[0].pos;
			mMouse[i].delta = mMouse[0].delta;
		}

		bool isPressed = false;
		for (int i = 0; i < 3; ++i)
		{
			if (Input.GetMouseButton(i)) { isPressed = true; break; }
		}

		if (updateRaycast || mNextRaycast < Time.realtimeSinceStartup)
		{
			mNextRaycast = Time.realtimeSinceStartup + 0.02f;
			GameObject hitObj = Raycast(mp, ref lastHit) ? lastHit.collider.gameObject : fallThrough;
			if (hitObj == null) hitObj = genericEventHandler;
			for (int i = 0; i < 3; ++i) mMouse[i].current = hitObj;
		}

		bool highlightChanged = (mMouse[0].last != mMouse[0].current);

		for (int i = 0; i < 3; ++i)
		{
			bool pressed = Input.GetMouseButtonDown(i);
			bool unpressed = Input.GetMouseButtonUp(i);
			currentTouch = mMouse[i];
			currentTouchID = -1 - i;
			// The camera stays the one the press started on while the button is held.
			if (pressed) currentTouch.pressedCam = currentCamera;
			else if (currentTouch.pressed != null) currentCamera = currentTouch.pressedCam;
			ProcessTouch(pressed, unpressed);
		}
		currentTouch = null;

		if (!isPressed && highlightChanged) hoveredObject = mMouse[0].current;

		mMouse[0].last = mMouse[0].current;
		for (int i = 1; i < 3; ++i) mMouse[i].last = mMouse[0].last;
	}

	void ProcessTouches()
	{
		for (int i = 0; i < Input.touchCount; ++i)
		{
			Touch input = Input.GetTouch(i);
			currentTouchID = allowMultiTouch ? input.fingerId : 1;
			currentTouch = GetTouch(currentTouchID);

			bool pressed = (input.phase == TouchPhase.Began) || currentTouch.touchBegan;
			bool unpressed = (input.phase == TouchPhase.Canceled) || (input.phase == TouchPhase.Ended);
			currentTouch.touchBegan = false;

			currentTouch.delta = pressed ? Vector2.zero : input.position - currentTouch.pos;
			currentTouch.pos = input.position;

			GameObject hitObj = Raycast(currentTouch.pos, ref lastHit) ? lastHit.collider.gameObject : fallThrough;
			if (hitObj == null) hitObj = genericEventHandler;
			currentTouch.last = currentTouch.current;
			currentTouch.current = hitObj;
			mHover = hitObj;
			lastTouchPosition = currentTouch.pos;

			if (pressed) currentTouch.pressedCam = currentCamera;
			else if (currentTouch.pressed != null) currentCamera = currentTouch.pressedCam;

			if (input.tapCount > 1) currentTouch.clickTime = Time.realtimeSinceStartup;

			ProcessTouch(pressed, unpressed);

			if (unpressed) mTouches.Remove(currentTouchID);
			currentTouch.last = null;
			currentTouch = null;
		}
	}

	static MouseOrTouch GetTouch(int id)
	{
		MouseOrTouch touch;
		if (!mTouches.TryGetValue(id, out touch))
		{
			touch = new MouseOrTouch();
			touch.touchBegan = true;
			mTouches.Add(id, touch);
		}
		return touch;
	}

	/// <summary>Sends the press, drag, release and click events of currentTouch.</summary>
	void ProcessTouch(bool pressed, bool unpressed)
	{
		bool isMouse = (currentTouch == mMouse[0] || currentTouch == mMouse[1] || currentTouch == mMouse[2]);
		float drag = isMouse ? mouseDragThreshold : touchDragThreshold;
		float click = isMouse ? mouseClickThreshold : touchClickThreshold;

		if (pressed)
		{
			currentTouch.pressStarted = true;
			Send(currentTouch.pressed, "OnPress", false);
			currentTouch.pressed = currentTouch.current;
			currentTouch.dragged = currentTouch.current;
			currentTouch.clickNotification = isMouse ? ClickNotification.BasedOnDelta : ClickNotification.Always;
			currentTouch.totalDelta = Vector2.zero;
			currentTouch.dragStarted = false;
			Send(currentTouch.pressed, "OnPress", true);

			// A press elsewhere clears the selection.
			if (currentTouch.pressed != mSel) selectedObject = null;
		}
		else if (currentTouch.pressed != null && currentTouch.delta.magnitude != 0f)
		{
			currentTouch.totalDelta += currentTouch.delta;
			float mag = currentTouch.totalDelta.magnitude;

			if (!currentTouch.dragStarted && drag < mag)
			{
				currentTouch.dragStarted = true;
				currentTouch.delta = currentTouch.totalDelta;
			}
			if (currentTouch.dragStarted)
			{
				Send(currentTouch.dragged, "OnDrag", currentTouch.delta);
				currentTouch.lastPos = currentTouch.pos;
				// Moved too far to count as a click.
				if (currentTouch.clickNotification == ClickNotification.BasedOnDelta && click < mag)
				{
					currentTouch.clickNotification = ClickNotification.None;
				}
			}
		}

		if (unpressed)
		{
			currentTouch.pressStarted = false;
			if (currentTouch.pressed != null)
			{
				Send(currentTouch.pressed, "OnPress", false);
				if (useMouse && currentTouch.pressed == mHover) Send(currentTouch.pressed, "OnHover", true);

				// Released on the object it was pressed on (or not moved far): a click, and the object is selected.
				if (currentTouch.dragged == currentTouch.current ||
					(currentTouch.clickNotification != ClickNotification.None && currentTouch.totalDelta.magnitude < drag))
				{
					selectedObject = currentTouch.pressed;
					if (currentTouch.clickNotification != ClickNotification.None)
					{
						float time = Time.realtimeSinceStartup;
						Send(currentTouch.pressed, "OnClick", null);
						if (currentTouch.clickTime + 0.35f > time) Send(currentTouch.pressed, "OnDoubleClick", null);
						currentTouch.clickTime = time;
					}
				}
				else
				{
					// Released over another object: a drop there.
					Send(currentTouch.current, "OnDrop", currentTouch.dragged);
				}
			}
			currentTouch.dragStarted = false;
			currentTouch.pressed = null;
			currentTouch.dragged = null;
		}
	}
}
