// Stand-in for NGUI's UITweener: the base of the tweens; moves a factor from 0 to 1 over duration after delay in Update, shaped by method and style, and calls the finish callbacks.
using AnimationOrTween;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Method
	{
		Linear,
		EaseIn,
		EaseOut,
		EaseInOut,
		BounceIn,
		BounceOut,
	}

	public enum Style
	{
		Once,
		Loop,
		PingPong,
	}

	public delegate void OnFinished(UITweener tween);

	public Method method = Method.Linear;
	public Style style = Style.Once;
	/// <summary>Run on the real clock, so the tween also plays while the game's time is scaled or stopped.</summary>
	public bool ignoreTimeScale = true;
	public float delay = 0f;
	public float duration = 1f;
	/// <summary>Sharper ease-in/out curves.</summary>
	public bool steeperCurves = false;
	/// <summary>Group number; the game starts and stops tweens by group.</summary>
	public int tweenGroup = 0;
	public OnFinished onFinished;
	/// <summary>Object that receives callWhenFinished (by SendMessage) when the tween finishes.</summary>
	public GameObject eventReceiver;
	public string callWhenFinished;

	bool mStarted = false;
	float mStartTime = 0f;
	float mDuration = 0f;
	float mAmountPerDelta = 1f;
	float mFactor = 0f;

	int mLastFrame = -1;
	bool mRealTimeStarted = false;
	float mRealTime = 0f;

	/// <summary>Factor change per second (negative when playing in reverse).</summary>
	public float amountPerDelta
	{
		get
		{
			if (mDuration != duration)
			{
				mDuration = duration;
				mAmountPerDelta = Mathf.Abs((duration > 0f) ? 1f / duration : 1000f) * Mathf.Sign(mAmountPerDelta);
			}
			return mAmountPerDelta;
		}
	}

	/// <summary>Current factor, 0 to 1.</summary>
	public float tweenFactor
	{
		get { return mFactor; }
		set { mFactor = Mathf.Clamp01(value); }
	}

	/// <summary>Which way the tween is playing.</summary>
	public Direction direction { get { return (mAmountPerDelta < 0f) ? Direction.Reverse : Direction.Forward; } }

	// Frame time unaffected by timeScale (the engine stand-in's unscaled delta, which also follows a fixed frame step).
	float RealTimeDelta()
	{
		float delta = mRealTimeStarted ? Mathf.Clamp(Time.unscaledDeltaTime, 0f, 1f) : 0f;
		mRealTimeStarted = true;
		mRealTime += delta;
		return delta;
	}

	protected virtual void OnEnable()
	{
		mRealTimeStarted = false;
	}

	protected virtual void Start()
	{
		Update();
	}

	protected virtual void Update()
	{
		// Start runs the first step itself; the frame's Update then has nothing more to do.
		if (mLastFrame == Time.frameCount) return;
		mLastFrame = Time.frameCount;

		float delta = ignoreTimeScale ? RealTimeDelta() : Time.deltaTime;
		float time = ignoreTimeScale ? mRealTime : Time.time;

		if (!mStarted)
		{
			mStarted = true;
			mStartTime = time + delay;
		}
		if (time < mStartTime) return;

		mFactor += amountPerDelta * delta;

		if (style == Style.Loop)
		{
			if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
		}
		else if (style == Style.PingPong)
		{
			if (mFactor > 1f)
			{
				mFactor = 1f - (mFactor - Mathf.Floor(mFactor));
				mAmountPerDelta = -mAmountPerDelta;
			}
			else if (mFactor < 0f)
			{
				mFactor = -mFactor;
				mFactor -= Mathf.Floor(mFactor);
				mAmountPerDelta = -mAmountPerDelta;
			}
		}

		if (style == Style.Once && (mFactor > 1f || mFactor < 0f))
		{
			mFactor = Mathf.Clamp01(mFactor);
			Sample(mFactor, true);

			if (onFinished != null) onFinished(this);
			if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
			{
				eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);
			}

			// Stops unless a callback started it again.
			if ((mFactor == 1f && mAmountPerDelta > 0f) || (mFactor == 0f && mAmountPerDelta < 0f))
			{
				enabled = false;
			}
		}
		else
		{
			Sample(mFactor, false);
		}
	}

	protected virtual void OnDisable()
	{
		mStarted = false;
	}

	/// <summary>Applies the value at that factor (0 = from, 1 = to), shaped by method.</summary>
	public void Sample(float factor, bool isFinished)
	{
		float val = Mathf.Clamp01(factor);

		switch (method)
		{
		case Method.EaseIn:
			val = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - val));
			if (steeperCurves) val *= val;
			break;
		case Method.EaseOut:
			val = Mathf.Sin(0.5f * Mathf.PI * val);
			if (steeperCurves)
			{
				val = 1f - val;
				val = 1f - val * val;
			}
			break;
		case Method.EaseInOut:
			{
				const float pi2 = Mathf.PI * 2f;
				val = val - Mathf.Sin(val * pi2) / pi2;
				if (steeperCurves)
				{
					val = val * 2f - 1f;
					float sign = Mathf.Sign(val);
					val = 1f - Mathf.Abs(val);
					val = 1f - val * val;
					val = sign * val * 0.5f + 0.5f;
				}
			}
			break;
		case Method.BounceIn:
			val = Bounce(val);
			break;
		case Method.BounceOut:
			val = 1f - Bounce(1f - val);
			break;
		}
		OnUpdate(val, isFinished);
	}

	static float Bounce(float val)
	{
		if (val < 0.363636f) return 7.5685f * val * val;
		if (val < 0.727272f) { val -= 0.545454f; return 7.5625f * val * val + 0.75f; }
		if (val < 0.909090f) { val -= 0.818181f; return 7.5625f * val * val + 0.9375f; }
		val -= 0.9545454f;
		return 7.5625f * val * val + 0.984375f;
	}

	/// <summary>Plays forward or in reverse from where the tween stands.</summary>
	public void Play(bool forward)
	{
		mAmountPerDelta = Mathf.Abs(amountPerDelta);
		if (!forward) mAmountPerDelta = -mAmountPerDelta;
		enabled = true;
	}

	/// <summary>Back to the start of the current direction (from when forward, to when in reverse); the delay counts again.</summary>
	public void Reset()
	{
		mStarted = false;
		mFactor = (mAmountPerDelta < 0f) ? 1f : 0f;
		Sample(mFactor, false);
	}

	/// <summary>Applies the shaped factor to the tweened value.</summary>
	protected abstract void OnUpdate(float factor, bool isFinished);

	/// <summary>Gets or adds the tween on the object and starts it once, forward, from its start, with no callbacks.</summary>
	public static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.mStarted = false;
		comp.duration = duration;
		comp.mFactor = 0f;
		comp.mAmountPerDelta = Mathf.Abs(comp.amountPerDelta);
		comp.style = Style.Once;
		comp.eventReceiver = null;
		comp.callWhenFinished = null;
		comp.onFinished = null;
		comp.enabled = true;
		return comp;
	}
}
