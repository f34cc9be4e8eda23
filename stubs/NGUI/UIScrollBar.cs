// Stand-in for NGUI's UIScrollBar: keeps scroll value and bar size (0..1), lays the foreground out within the background and notifies on change.
using UnityEngine;

public class UIScrollBar : MonoBehaviour
{
	public enum Direction
	{
		Horizontal,
		Vertical,
	}

	public delegate void OnScrollBarChange(UIScrollBar sb);

	/// <summary>The bar that is notifying now.</summary>
	public static UIScrollBar current;

	[SerializeField] UISprite mBG;
	[SerializeField] UISprite mFG;
	[SerializeField] Direction mDir = Direction.Horizontal;
	[SerializeField] bool mInverted = false;
	[SerializeField] float mScroll = 0f;
	[SerializeField] float mSize = 1f;

	public OnScrollBarChange onChange;

	bool mIsDirty = false;

	public UISprite background
	{
		get { return mBG; }
		set { if (mBG != value) { mBG = value; mIsDirty = true; } }
	}

	public UISprite foreground
	{
		get { return mFG; }
		set { if (mFG != value) { mFG = value; mIsDirty = true; } }
	}

	public Direction direction
	{
		get { return mDir; }
		set { if (mDir != value) { mDir = value; mIsDirty = true; } }
	}

	public bool inverted
	{
		get { return mInverted; }
		set { if (mInverted != value) { mInverted = value; mIsDirty = true; } }
	}

	/// <summary>Position of the bar, 0 to 1.</summary>
	public float scrollValue
	{
		get { return mScroll; }
		set
		{
			float val = Mathf.Clamp01(value);
			if (mScroll != val)
			{
				mScroll = val;
				ForceUpdate();
				Changed();
			}
		}
	}

	/// <summary>Size of the bar relative to the background, 0 to 1.</summary>
	public float barSize
	{
		get { return mSize; }
		set
		{
			float val = Mathf.Clamp01(value);
			if (mSize != val)
			{
				mSize = val;
				ForceUpdate();
				Changed();
			}
		}
	}

	/// <summary>Alpha of background and foreground (the foreground's when it has none).</summary>
	public float alpha
	{
		get
		{
			if (mFG != null) return mFG.alpha;
			if (mBG != null) return mBG.alpha;
			return 0f;
		}
		set
		{
			if (mFG != null) mFG.alpha = value;
			if (mBG != null) mBG.alpha = value;
		}
	}

	void Changed()
	{
		if (onChange == null) return;
		current = this;
		onChange(this);
		current = null;
	}

	static Vector4 Border(UISprite sp)
	{
		UIAtlas.Sprite s = (sp != null) ? sp.sprite : null;
		if (s == null || !(sp is UISlicedSprite)) return Vector4.zero;
		return new Vector4(s.inner.xMin - s.outer.xMin, s.inner.yMin - s.outer.yMin, s.outer.xMax - s.inner.xMax, s.outer.yMax - s.inner.yMax);
	}

	/// <summary>Sizes and places the foreground within the background for the current value and size.</summary>
	public void ForceUpdate()
	{
		mIsDirty = false;
		if (mBG == null || mFG == null) return;

		Vector4 bg = Border(mBG);
		Vector4 fg = Border(mFG);
		Vector3 bgScale = mBG.cachedTransform.localScale;
		Vector2 bgs = new Vector2(Mathf.Max(0f, bgScale.x - bg.x - bg.z), Mathf.Max(0f, bgScale.y - bg.y - bg.w));
		float val = mInverted ? 1f - mScroll : mScroll;

		if (mDir == Direction.Horizontal)
		{
			Vector2 fgs = new Vector2(bgs.x * mSize, bgs.y);
			mFG.pivot = UIWidget.Pivot.Left;
			mBG.pivot = UIWidget.Pivot.Left;
			mBG.cachedTransform.localPosition = Vector3.zero;
			mFG.cachedTransform.localPosition = new Vector3(bg.x - fg.x + (bgs.x - fgs.x) * val, 0f, 0f);
			mFG.cachedTransform.localScale = new Vector3(fgs.x + fg.x + fg.z, fgs.y + fg.y + fg.w, 1f);
		}
		else
		{
			Vector2 fgs = new Vector2(bgs.x, bgs.y * mSize);
			mFG.pivot = UIWidget.Pivot.Top;
			mBG.pivot = UIWidget.Pivot.Top;
			mBG.cachedTransform.localPosition = Vector3.zero;
			mFG.cachedTransform.localPosition = new Vector3(0f, -bg.y + fg.y - (bgs.y - fgs.y) * val, 0f);
			mFG.cachedTransform.localScale = new Vector3(fgs.x + fg.x + fg.z, fgs.y + fg.y + fg.w, 1f);
		}
	}

	/// <summary>
	/// Start only lays out the bar. NGUI's scroll bar also hooks press and drag events on its
	/// background and foreground here, but this stub takes no input, so the bar moves only when
	/// code sets scrollValue or barSize.
	/// </summary>
	void Start()
	{
		ForceUpdate();
	}

	void Update()
	{
		if (mIsDirty) ForceUpdate();
	}
}
