// Stand-in for NGUI's UIWidget: the base of every widget, keeping colour, alpha, depth, pivot and size (its local scale); nothing is drawn.
using UnityEngine;

public abstract class UIWidget : MonoBehaviour
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	[SerializeField] protected Material mMat;
	[SerializeField] protected Texture mTex;
	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mDepth = 0;

	protected Transform mTrans;
	protected GameObject mGo;
	protected UIPanel mPanel;
	Transform mPanelParent;		// parent when the panel was looked up
	bool mPanelSet;				// panel given by the game, not looked up
	protected bool mChanged = true;

	/// <summary>Colour of the widget, alpha included.</summary>
	public Color color
	{
		get { return mColor; }
		set { if (mColor != value) { mColor = value; mChanged = true; } }
	}

	/// <summary>Alpha of the widget's colour.</summary>
	public float alpha
	{
		get { return mColor.a; }
		set { Color c = mColor; c.a = value; color = c; }
	}

	/// <summary>Where the widget's origin lies on its rectangle.</summary>
	public Pivot pivot
	{
		get { return mPivot; }
		set { if (mPivot != value) { mPivot = value; mChanged = true; } }
	}

	/// <summary>Draw order within the panel (higher is in front).</summary>
	public int depth
	{
		get { return mDepth; }
		set { if (mDepth != value) { mDepth = value; mChanged = true; } }
	}

	public virtual Material material
	{
		get { return mMat; }
		set { if (mMat != value) { mMat = value; mChanged = true; } }
	}

	public virtual Texture mainTexture
	{
		get
		{
			if (mTex != null) return mTex;
			Material mat = material;
			return (mat != null) ? mat.mainTexture : null;
		}
		set { if (mTex != value) { mTex = value; mChanged = true; } }
	}

	public Transform cachedTransform { get { if (mTrans == null) mTrans = transform; return mTrans; } }
	public GameObject cachedGameObject { get { if (mGo == null) mGo = gameObject; return mGo; } }

	/// <summary>The panel the widget belongs to: the nearest one above it (looked up again when the widget was moved to another parent; one is added to the top object if there is none). Setting it moves the widget to that panel.</summary>
	public UIPanel panel
	{
		get
		{
			if (mPanel == null || (!mPanelSet && cachedTransform.parent != mPanelParent))
			{
				mPanelParent = cachedTransform.parent;
				UIPanel p = UIPanel.Find(cachedTransform);
				if (p != mPanel)
				{
					if (mPanel != null) mPanel.RemoveWidget(this);
					mPanel = p;
					if (mPanel != null && enabled) mPanel.AddWidget(this);
				}
			}
			return mPanel;
		}
		set
		{
			mPanelSet = (value != null);
			if (mPanel == value) return;
			if (mPanel != null) mPanel.RemoveWidget(this);
			mPanel = value;
			if (mPanel != null && enabled) mPanel.AddWidget(this);
		}
	}

	/// <summary>The panel as set, without looking one up.</summary>
	internal UIPanel currentPanel { get { return mPanel; } }

	/// <summary>Size relative to the local scale (1 x 1 for plain widgets).</summary>
	public virtual Vector2 relativeSize { get { return Vector2.one; } }

	/// <summary>Offset of the rectangle from the origin, in relative units (x right, y down).</summary>
	public Vector2 pivotOffset
	{
		get
		{
			Vector2 v = Vector2.zero;
			switch (mPivot)
			{
			case Pivot.Top: case Pivot.Center: case Pivot.Bottom: v.x = -0.5f; break;
			case Pivot.TopRight: case Pivot.Right: case Pivot.BottomRight: v.x = -1f; break;
			}
			switch (mPivot)
			{
			case Pivot.Left: case Pivot.Center: case Pivot.Right: v.y = 0.5f; break;
			case Pivot.BottomLeft: case Pivot.Bottom: case Pivot.BottomRight: v.y = 1f; break;
			}
			return v;
		}
	}

	/// <summary>True when something changed since the panel last looked.</summary>
	public bool changed { get { return mChanged; } set { mChanged = value; } }

	/// <summary>Rounds position and scale to whole pixels.</summary>
	public virtual void MakePixelPerfect()
	{
		Transform t = cachedTransform;
		Vector3 scale = t.localScale;
		int width = Mathf.RoundToInt(scale.x);
		int height = Mathf.RoundToInt(scale.y);
		scale.x = width;
		scale.y = height;
		scale.z = 1f;

		Vector3 pos = t.localPosition;
		pos.z = Mathf.RoundToInt(pos.z);
		// An odd size on a centred axis sits on a half pixel.
		bool halfX = (width % 2 == 1) && (mPivot == Pivot.Top || mPivot == Pivot.Center || mPivot == Pivot.Bottom);
		bool halfY = (height % 2 == 1) && (mPivot == Pivot.Left || mPivot == Pivot.Center || mPivot == Pivot.Right);
		pos.x = halfX ? Mathf.Floor(pos.x) + 0.5f : Mathf.Round(pos.x);
		pos.y = halfY ? Mathf.Ceil(pos.y) - 0.5f : Mathf.Round(pos.y);
		t.localPosition = pos;
		t.localScale = scale;
	}

	protected virtual void OnEnable()
	{
		mChanged = true;
		if (mPanel != null) mPanel.AddWidget(this);
	}

	// The panel is looked up once the widget is in place (after the code that made it has parented it).
	protected virtual void Start()
	{
		UIPanel p = panel;
	}

	protected virtual void OnDisable()
	{
		if (mPanel != null) mPanel.RemoveWidget(this);
	}

	protected virtual void OnDestroy()
	{
		if (mPanel != null) mPanel.RemoveWidget(this);
		mPanel = null;
	}
}
