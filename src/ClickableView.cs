/*
 * Base class for views that take touch input. The touch listener calls the IPointerReceiver
 * methods, and a press claims the touch only when the subclass hit test accepts the point.
 * viewTouched ties the calls together: a press over the view sets it, which makes the following
 * moves and the release belong to this view, and a release or cancel clears it.
 */
using DRASANEX.ObnerixApp;
using DRASANEX.ObnerixQuest;

/// <summary>
/// タッチで操作するパズル画面の表示部品の基底.
/// 押した位置が部品の上(IsPointerHittingView)ならタッチを受け取り、その上で離したらOnPointerClickを呼びます.
/// Initializeでタッチの受け取りを登録し、Releaseで外します.
/// </summary>
public abstract class ClickableView : CommonBaseView, IPointerReceiver
{
	/// <summary> 押されている(押した位置が部品の上だった) </summary>
	public bool viewTouched = false;

	public ClickableView(ObnerixBase main) : base(main)
	{
	}

	/// <summary> 画面座標(x, y)が部品の上か </summary>
	protected abstract bool IsPointerHittingView(int x, int y);

	/// <summary> 部品の上で押して離した </summary>
	public virtual void OnPointerClick()
	{
	}

	/// <summary> 部品の上で押した </summary>
	public virtual void OnPointerClickDown()
	{
	}

	public override void Initialize()
	{
		base.Initialize();
		// Registration is skipped when this view is already registered, so calling Initialize
		// again does not add a second listener entry.
		if (NeedToRegisterForTouch() && !QuestTouchEventListener.Get().IsRegisteredForTouchEvent(this))
		{
			QuestTouchEventListener.Get().RegisterForTouchEvent(this, QuestTouchEventListener.eEventListenerType.viewListenerType);
		}
	}

	public override void Release()
	{
		QuestTouchEventListener.Get().UnRegisterForTouchEvent(this);
		viewTouched = false;
		base.Release();
	}

	#region IPointerReceiver
	public virtual bool OnPointerDown(int x, int y)
	{
		if (!IsPointerHittingView(x, y))
		{
			return false;
		}
		viewTouched = true;
		OnPointerClickDown();
		return true;
	}

	public virtual bool OnPointerMove(int x, int y)
	{
		// 押している間の移動はこの部品が受け取る
		return viewTouched;
	}

	public virtual bool OnPointerUp(int x, int y)
	{
		if (!viewTouched)
		{
			return false;
		}
		viewTouched = false;
		// The release is claimed either way, but the click fires only when the finger is still
		// over the view.
		if (IsPointerHittingView(x, y))
		{
			OnPointerClick();
		}
		return true;
	}

	public virtual bool OnPointerCancel(int x, int y)
	{
		// Reports whether this view owned the cancelled touch, and clears the flag so that a later
		// release is ignored.
		bool wasTouched = viewTouched;
		viewTouched = false;
		return wasTouched;
	}

	public virtual bool NeedToRegisterForTouch()
	{
		return true;
	}

	/// <summary> 一時停止中もタッチを受けるか </summary>
	public virtual bool IsAllowPause()
	{
		return false;
	}
	#endregion
}
