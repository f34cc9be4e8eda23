// Stand-in for NGUI's UIDraggablePanel: moves its clipped panel's contents by drags (moving the object and shifting the clip range the other way), with momentum, spring back within bounds and scroll bar updates.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIDraggablePanel : MonoBehaviour
{
	public enum DragEffect
	{
		None,
		Momentum,
		MomentumAndSpring,
	}

	public delegate void OnDragFinished();

	/// <summary>Keep the contents within the clip area.</summary>
	public bool restrictWithinPanel = true;
	/// <summary>No dragging when the contents fit in the clip area.</summary>
	public bool disableDragIfFits = false;
	public DragEffect dragEffect = DragEffect.MomentumAndSpring;
	/// <summary>Axes that can move (0 = locked).</summary>
	public Vector3 scale = Vector3.one;
	public float momentumAmount = 35f;
	/// <summary>Drag amount (0..1 per axis) that ResetPosition goes to.</summary>
	public Vector2 relativePositionOnReset = Vector2.zero;
	public UIScrollBar horizontalScrollBar;
	public UIScrollBar verticalScrollBar;
	public OnDragFinished onDragFinished;

	Transform mTrans;
	UIPanel mPanel;
	bool mPressed = false;
	Vector3 mMomentum = Vector3.zero;
	Bounds mBounds;
	bool mCalculatedBounds = false;
	bool mShouldMove = false;
	bool mIgnoreCallbacks = false;
	bool mSpring = false;
	Vector3 mSpringTarget;

	public UIPanel panel { get { Init(); return mPanel; } }

	/// <summary>Bounds of the contents, in the panel's local space.</summary>
	public Bounds bounds
	{
		get
		{
			Init();
			if (!mCalculatedBounds)
			{
				mCalculatedBounds = true;
				mBounds = NGUIMath.CalculateRelativeWidgetBounds(mTrans, mTrans);
			}
			return mBounds;
		}
	}

	public Vector3 currentMomentum
	{
		get { return mMomentum; }
		set { mMomentum = value; }
	}

	public bool shouldMoveHorizontally
	{
		get
		{
			float size = bounds.size.x;
			if (mPanel.clipping == UIDrawCall.Clipping.SoftClip) size += mPanel.clipSoftness.x * 2f;
			return size > mPanel.clipRange.z;
		}
	}

	public bool shouldMoveVertically
	{
		get
		{
			float size = bounds.size.y;
			if (mPanel.clipping == UIDrawCall.Clipping.SoftClip) size += mPanel.clipSoftness.y * 2f;
			return size > mPanel.clipRange.w;
		}
	}

	bool shouldMove
	{
		get
		{
			if (!disableDragIfFits) return true;
			Vector4 clip = mPanel.clipRange;
			Bounds b = bounds;
			float hx = (clip.z == 0f) ? Screen.width : clip.z * 0.5f;
			float hy = (clip.w == 0f) ? Screen.height : clip.w * 0.5f;
			if (scale.x != 0f && (b.min.x < clip.x - hx || b.max.x > clip.x + hx)) return true;
			if (scale.y != 0f && (b.min.y < clip.y - hy || b.max.y > clip.y + hy)) return true;
			return false;
		}
	}

	void Init()
	{
		if (mTrans != null) return;
		mTrans = transform;
		mPanel = GetComponent<UIPanel>();
		if (mPanel == null) mPanel = gameObject.AddComponent<UIPanel>();
	}

	void Awake()
	{
		Init();
	}

	void Start()
	{
		UpdateScrollbars(true);
		if (horizontalScrollBar != null) horizontalScrollBar.onChange += OnScrollBar;
		if (verticalScrollBar != null) verticalScrollBar.onChange += OnScrollBar;
	}

	/// <summary>Offset that brings the rect (min..max, panel space) inside the clip area.</summary>
	Vector3 ConstrainOffset(Vector3 min, Vector3 max)
	{
		Vector4 cr = mPanel.clipRange;
		float hx = cr.z * 0.5f;
		float hy = cr.w * 0.5f;
		Vector2 minArea = new Vector2(cr.x - hx, cr.y - hy);
		Vector2 maxArea = new Vector2(cr.x + hx, cr.y + hy);
		if (mPanel.clipping == UIDrawCall.Clipping.SoftClip)
		{
			minArea += mPanel.clipSoftness;
			maxArea -= mPanel.clipSoftness;
		}

		// Contents larger than the area may move within the difference.
		float contentX = max.x - min.x, contentY = max.y - min.y;
		float areaX = maxArea.x - minArea.x, areaY = maxArea.y - minArea.y;
		if (contentX > areaX) { float d = contentX - areaX; minArea.x -= d; maxArea.x += d; }
		if (contentY > areaY) { float d = contentY - areaY; minArea.y -= d; maxArea.y += d; }

		Vector3 offset = Vector3.zero;
		if (min.x < minArea.x) offset.x += minArea.x - min.x;
		if (max.x > maxArea.x) offset.x -= max.x - maxArea.x;
		if (min.y < minArea.y) offset.y += minArea.y - min.y;
		if (max.y > maxArea.y) offset.y -= max.y - maxArea.y;
		if (scale.x == 0f) offset.x = 0f;
		if (scale.y == 0f) offset.y = 0f;
		return offset;
	}

	/// <summary>Brings the contents back inside the clip area, at once or by a spring.</summary>
	public void RestrictWithinBounds(bool instant)
	{
		Init();
		mCalculatedBounds = false;
		Bounds b = bounds;
		Vector3 constraint = ConstrainOffset(b.min, b.max);
		if (constraint.magnitude > 0.001f)
		{
			if (!instant && dragEffect == DragEffect.MomentumAndSpring)
			{
				mSpring = true;
				mSpringTarget = mTrans.localPosition + constraint;
			}
			else
			{
				MoveRelative(constraint);
				mMomentum = Vector3.zero;
				mSpring = false;
			}
		}
		else
		{
			mSpring = false;
		}
	}

	/// <summary>Sets the scroll bars from where the contents stand.</summary>
	public void UpdateScrollbars(bool recalculateBounds = true)
	{
		Init();
		if (recalculateBounds)
		{
			mCalculatedBounds = false;
			mShouldMove = shouldMove;
		}
		if (horizontalScrollBar == null && verticalScrollBar == null) return;

		Bounds b = bounds;
		Vector2 bmin = b.min;
		Vector2 bmax = b.max;
		if (mPanel.clipping == UIDrawCall.Clipping.SoftClip)
		{
			bmin -= mPanel.clipSoftness;
			bmax += mPanel.clipSoftness;
		}
		Vector4 clip = mPanel.clipRange;

		mIgnoreCallbacks = true;
		if (horizontalScrollBar != null && bmax.x > bmin.x)
		{
			float extents = clip.z * 0.5f;
			float width = bmax.x - bmin.x;
			float min = Mathf.Clamp01((clip.x - extents - bmin.x) / width);
			float max = Mathf.Clamp01((bmax.x - extents - clip.x) / width);
			float sum = min + max;
			horizontalScrollBar.barSize = 1f - sum;
			horizontalScrollBar.scrollValue = (sum > 0.001f) ? min / sum : 0f;
		}
		if (verticalScrollBar != null && bmax.y > bmin.y)
		{
			float extents = clip.w * 0.5f;
			float height = bmax.y - bmin.y;
			float min = Mathf.Clamp01((clip.y - extents - bmin.y) / height);
			float max = Mathf.Clamp01((bmax.y - extents - clip.y) / height);
			float sum = min + max;
			verticalScrollBar.barSize = 1f - sum;
			verticalScrollBar.scrollValue = (sum > 0.001f) ? 1f - min / sum : 0f;
		}
		mIgnoreCallbacks = false;
	}

	/// <summary>Scrolls to a relative place: x 0 = left edge .. 1 = right edge, y 0 = top .. 1 = bottom.</summary>
	public void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		Init();
		mSpring = false;
		Bounds b = bounds;
		if (b.min.x == b.max.x || b.min.y == b.max.y) return;

		Vector4 cr = mPanel.clipRange;
		float hx = cr.z * 0.5f;
		float hy = cr.w * 0.5f;
		float left = b.min.x + hx;
		float right = b.max.x - hx;
		float bottom = b.min.y + hy;
		float top = b.max.y - hy;
		if (mPanel.clipping == UIDrawCall.Clipping.SoftClip)
		{
			left -= mPanel.clipSoftness.x;
			right += mPanel.clipSoftness.x;
			bottom -= mPanel.clipSoftness.y;
			top += mPanel.clipSoftness.y;
		}

		float ox = Mathf.Lerp(left, right, x);
		float oy = Mathf.Lerp(top, bottom, y);

		if (!updateScrollbars)
		{
			Vector3 pos = mTrans.localPosition;
			if (scale.x != 0f) pos.x += cr.x - ox;
			if (scale.y != 0f) pos.y += cr.y - oy;
			mTrans.localPosition = pos;
		}
		if (scale.x != 0f) cr.x = ox;
		if (scale.y != 0f) cr.y = oy;
		mPanel.clipRange = cr;

		if (updateScrollbars) UpdateScrollbars(false);
	}

	/// <summary>Back to relativePositionOnReset.</summary>
	public void ResetPosition()
	{
		mCalculatedBounds = false;
		SetDragAmount(relativePositionOnReset.x, relativePositionOnReset.y, false);
		SetDragAmount(relativePositionOnReset.x, relativePositionOnReset.y, true);
	}

	void OnScrollBar(UIScrollBar sb)
	{
		if (mIgnoreCallbacks) return;
		float x = (horizontalScrollBar != null) ? horizontalScrollBar.scrollValue : 0f;
		float y = (verticalScrollBar != null) ? verticalScrollBar.scrollValue : 0f;
		SetDragAmount(x, y, false);
	}

	/// <summary>Moves the contents by the offset (in the parent's space); the clip range moves the other way so the window stays put.</summary>
	public void MoveRelative(Vector3 relative)
	{
		Init();
		mTrans.localPosition += relative;
		Vector4 cr = mPanel.clipRange;
		cr.x -= relative.x;
		cr.y -= relative.y;
		mPanel.clipRange = cr;
		UpdateScrollbars(false);
	}

	/// <summary>Moves the contents by a world-space offset.</summary>
	public void MoveAbsolute(Vector3 absolute)
	{
		Init();
		Transform parent = mTrans.parent;
		Vector3 a = (parent != null) ? parent.InverseTransformPoint(absolute) : absolute;
		Vector3 b = (parent != null) ? parent.InverseTransformPoint(Vector3.zero) : Vector3.zero;
		MoveRelative(a - b);
	}

	/// <summary>Starts (true) or ends (false) a drag of the contents.</summary>
	public void Press(bool pressed)
	{
		if (!enabled || !NGUITools.GetActive(gameObject)) return;
		Init();
		mCalculatedBounds = false;
		mShouldMove = shouldMove;
		if (!mShouldMove) return;
		mPressed = pressed;

		if (pressed)
		{
			mMomentum = Vector3.zero;
			mSpring = false;
		}
		else
		{
			if (restrictWithinPanel && mPanel.clipping != UIDrawCall.Clipping.None && dragEffect == DragEffect.MomentumAndSpring)
			{
				RestrictWithinBounds(false);
			}
			if (onDragFinished != null) onDragFinished();
		}
	}

	/// <summary>Drags the contents by the touch's movement on screen (pixels).</summary>
	public void Drag(Vector2 delta)
	{
		if (!enabled || !NGUITools.GetActive(gameObject) || !mShouldMove) return;
		Init();
		if (UICamera.currentTouch != null) UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;

		// Screen movement to the parent's space through the UI camera; without one, pixels are taken as local units.
		Vector3 offset;
		Camera cam = UICamera.currentCamera;
		Transform parent = mTrans.parent;
		if (cam != null)
		{
			Vector3 wa = cam.ScreenToWorldPoint(new Vector3(0f, 0f, 0f));
			Vector3 wb = cam.ScreenToWorldPoint(new Vector3(delta.x, delta.y, 0f));
			offset = (parent != null) ? parent.InverseTransformPoint(wb) - parent.InverseTransformPoint(wa) : wb - wa;
		}
		else
		{
			offset = new Vector3(delta.x, delta.y, 0f);
		}
		offset.x *= scale.x;
		offset.y *= scale.y;
		offset.z = 0f;

		mMomentum = Vector3.Lerp(mMomentum, mMomentum + offset * (0.01f * momentumAmount), 0.67f);
		MoveRelative(offset);

		if (restrictWithinPanel && mPanel.clipping != UIDrawCall.Clipping.None && dragEffect != DragEffect.MomentumAndSpring)
		{
			RestrictWithinBounds(true);
		}
	}

	void LateUpdate()
	{
		float dt = Mathf.Clamp(Time.unscaledDeltaTime, 0f, 1f);
		if (mPressed || mTrans == null) return;

		if (mSpring)
		{
			// Spring back toward the constrained position.
			Vector3 pos = mTrans.localPosition;
			Vector3 next = Vector3.Lerp(pos, mSpringTarget, 1f - Mathf.Exp(-13f * dt));
			if ((mSpringTarget - next).magnitude < 0.5f) next = mSpringTarget;
			MoveRelative(next - pos);
			if (next == mSpringTarget) mSpring = false;
			return;
		}

		if (dragEffect != DragEffect.None && mMomentum.magnitude > 0.01f)
		{
			// Momentum slows down over time.
			Vector3 step = mMomentum * Mathf.Min(1f, 9f * dt);
			mMomentum -= step;
			MoveRelative(step);
			if (restrictWithinPanel && mPanel.clipping != UIDrawCall.Clipping.None) RestrictWithinBounds(dragEffect != DragEffect.MomentumAndSpring);
			if (mMomentum.magnitude <= 0.01f)
			{
				mMomentum = Vector3.zero;
				if (onDragFinished != null) onDragFinished();
			}
		}
		else
		{
			mMomentum = Vector3.zero;
		}
	}
}
