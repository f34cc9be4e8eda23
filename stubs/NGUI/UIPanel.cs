// Stand-in for NGUI's UIPanel: holds its widgets, clipping mode, clip range/softness and alpha; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	static List<UIPanel> mList = new List<UIPanel>();

	[SerializeField] UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
	[SerializeField] Vector4 mClipRange = Vector4.zero;
	[SerializeField] Vector2 mClipSoftness = new Vector2(40f, 40f);
	[SerializeField] float mAlpha = 1f;
	[SerializeField] bool mWidgetsAreStatic = false;

	List<UIWidget> mWidgets = new List<UIWidget>();
	Transform mTrans;
	GameObject mGo;

	public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }
	public GameObject cachedGameObject { get { if (mGo == null) mGo = gameObject; return mGo; } }

	/// <summary>How the panel clips its widgets.</summary>
	public UIDrawCall.Clipping clipping
	{
		get { return mClipping; }
		set { mClipping = value; }
	}

	/// <summary>Clip area: x, y = centre, z, w = width, height (in the panel's local space).</summary>
	public Vector4 clipRange
	{
		get { return mClipRange; }
		set { mClipRange = value; }
	}

	public Vector2 clipSoftness
	{
		get { return mClipSoftness; }
		set { mClipSoftness = value; }
	}

	public float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	/// <summary>Tells the panel its widgets do not move (only kept; nothing is drawn).</summary>
	public bool widgetsAreStatic
	{
		get { return mWidgetsAreStatic; }
		set { mWidgetsAreStatic = value; }
	}

	/// <summary>Widgets currently held by the panel.</summary>
	public List<UIWidget> widgets { get { return mWidgets; } }

	public void AddWidget(UIWidget w)
	{
		if (w == null) return;
		if (!mWidgets.Contains(w)) mWidgets.Add(w);
		if (w.currentPanel != this) w.panel = this;
	}

	public void RemoveWidget(UIWidget w)
	{
		if (w != null) mWidgets.Remove(w);
	}

	/// <summary>Drops widgets that were destroyed and sorts the rest by depth.</summary>
	public void Refresh()
	{
		mWidgets.RemoveAll(w => w == null);
		mWidgets.Sort((a, b) => a.depth.CompareTo(b.depth));
		foreach (UIWidget w in mWidgets) w.changed = false;
	}

	/// <summary>True when the point (in world space) lies inside the clip area, or when the panel does not clip.</summary>
	public bool IsVisible(Vector3 worldPos)
	{
		if (mClipping == UIDrawCall.Clipping.None) return true;
		Vector3 p = cachedTransform.InverseTransformPoint(worldPos);
		float hw = mClipRange.z * 0.5f;
		float hh = mClipRange.w * 0.5f;
		return p.x >= mClipRange.x - hw && p.x <= mClipRange.x + hw && p.y >= mClipRange.y - hh && p.y <= mClipRange.y + hh;
	}

	/// <summary>True when the widget is shown and its rectangle at least partly lies inside the clip area.</summary>
	public bool IsVisible(UIWidget w)
	{
		if (w == null || !w.enabled || !NGUITools.GetActive(w.cachedGameObject) || w.alpha < 0.001f) return false;
		if (mClipping == UIDrawCall.Clipping.None) return true;

		Vector2 size = w.relativeSize;
		Vector2 off = w.pivotOffset;
		float x0 = off.x * size.x, y0 = off.y * size.y;
		float x1 = x0 + size.x, y1 = y0 - size.y;
		Transform wt = w.cachedTransform;
		Transform pt = cachedTransform;

		float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
		for (int c = 0; c < 4; ++c)
		{
			Vector3 v = new Vector3((c & 1) == 0 ? x0 : x1, (c & 2) == 0 ? y0 : y1, 0f);
			v = pt.InverseTransformPoint(wt.TransformPoint(v));
			minX = Mathf.Min(minX, v.x); maxX = Mathf.Max(maxX, v.x);
			minY = Mathf.Min(minY, v.y); maxY = Mathf.Max(maxY, v.y);
		}
		float hw = mClipRange.z * 0.5f;
		float hh = mClipRange.w * 0.5f;
		if (maxX < mClipRange.x - hw || minX > mClipRange.x + hw) return false;
		if (maxY < mClipRange.y - hh || minY > mClipRange.y + hh) return false;
		return true;
	}

	/// <summary>Forgets the panels' cached widget lists so they are gathered again.</summary>
	public static void ClearCacheAll()
	{
		mList.RemoveAll(p => p == null);
		foreach (UIPanel p in mList) p.mWidgets.RemoveAll(w => w == null || w.currentPanel != p);
	}

	/// <summary>Finds the panel above the object; adds one to the top object when there is none.</summary>
	public static UIPanel Find(Transform trans)
	{
		return Find(trans, true);
	}

	public static UIPanel Find(Transform trans, bool createIfMissing)
	{
		Transform origin = trans;
		UIPanel panel = null;
		while (trans != null)
		{
			panel = trans.GetComponent<UIPanel>();
			if (panel != null) return panel;
			if (trans.parent == null) break;
			trans = trans.parent;
		}
		if (createIfMissing && trans != null && trans != origin)
		{
			panel = trans.gameObject.AddComponent<UIPanel>();
		}
		return panel;
	}

	void Awake()
	{
		mList.Add(this);
	}

	void OnDestroy()
	{
		mList.Remove(this);
		foreach (UIWidget w in mWidgets.ToArray())
		{
			if (w != null && w.currentPanel == this) w.panel = null;
		}
		mWidgets.Clear();
	}

	void LateUpdate()
	{
		Refresh();
	}
}
