/*
 * Slides this object in or out along one of four directions with a TweenPosition added in Awake.
 * play sets the direction, computes from and to positions, copies timing from easeIn or easeOut,
 * then resets and starts the tween. When the tween ends it calls easeInOutFinishedEventHandler by
 * name, which runs an optional delegate. Ease-in moves from an offset position to basePosition;
 * ease-out moves from basePosition to the offset.
 */
using UnityEngine;

public class EaseInOut : MonoBehaviour 
{
	/// <summary>
	/// Indexed by DirectionType, so the order must match the enum: up, down, left, right.
	/// </summary>
	private readonly Vector3[] moveBaseList = new Vector3[]
	{
		Vector3.up, //UP
		Vector3.down, //DOWN
		Vector3.left, //LEFT
		Vector3.right, //RIGHT
	} ;

	public enum DirectionType
	{
		up,
		down,
		left,
		right,
	};

	[System.Serializable]
	public class Settings
	{
		public float delay;
		public float duration = 0.3f;
		public bool steeperCurves;
	
		public Settings(float delay = 0.0f, float duration = 1.0f, bool steeperCurves = false)
		{
			this.delay = delay;
			this.duration = duration;
			this.steeperCurves = steeperCurves;
		}

		/**
		 * 設定値をセットする.
		 */
		public void pushSet(TweenPosition tween)
		{
			tween.delay = delay;
			tween.duration = duration;
			tween.steeperCurves = steeperCurves;
		}
	}

	private TweenPosition tween;

	public Vector3 basePosition = new Vector3(0.0F, 0.0F, 0.0F);
	public DirectionType direction = DirectionType.right;
	public bool autoSettingBasePosition = true;

	public Settings easeIn = new Settings(0, 0.3F, false);
	public Settings easeOut = new Settings(0, 0.5F, true);

	private void Awake()
	{
		tween = gameObject.AddComponent<TweenPosition>();
		tween.style = UITweener.Style.Once;
		tween.ignoreTimeScale = true;
		if(autoSettingBasePosition && transform != null)
		{
			// The resting point is the local position at Awake; later moves do not update
			// basePosition.
			basePosition = transform.localPosition;
		}

		tween.eventReceiver = gameObject;
		// The tween invokes the handler by its method name, so renaming the handler breaks the
		// finish callback.
		tween.callWhenFinished = "easeInOutFinishedEventHandler";
	}

	/**
	 * 　TweenPositionをiTween移行前の仕様に沿うように設定を行う.
	 */
	private void setupTweenPosition(UITweener.Method method)
	{
		Vector3 fromPos = basePosition;
		Vector3 toPos = basePosition;
		Vector3 moveLock = moveBaseList[(int)direction];
		int graphWidth	= 640 ;
		int graphHight	= 960 ;

		// The offset is one full 640 by 960 span; for example, right gives (640,0,0) and down
		// gives (0,-960,0).
		moveLock.x *= graphWidth;
		moveLock.y *= graphHight;

		// Any method other than EaseOut, Linear included, is played as ease-in with the easeIn
		// timing and the EaseIn curve.
		if(method != UITweener.Method.EaseOut)
		{
			easeIn.pushSet(tween);
			fromPos += moveLock;
			tween.method = UITweener.Method.EaseIn;
		}
		else
		{
			easeOut.pushSet(tween);
			toPos += moveLock;
			tween.method = UITweener.Method.EaseOut;
		}	
		tween.from = fromPos;
		tween.to = toPos;
	}
		
	// 移動方向のリセット
	public void up() { direction = DirectionType.up; }
	public void down() { direction = DirectionType.down; }
	public void left() { direction = DirectionType.left; }
	public void right() { direction = DirectionType.right; }

	/**
	 * 再生時の移動方向.
	 *
	 * @param direction up/down/left/right
	 */
	public void setDirection(DirectionType direction)
	{
		this.direction = direction;
	}

	public delegate bool FinishedDelegate();
	private FinishedDelegate finishedDelegate;

    // 徐々に早くなるように表示
    public void playEaseIn() { play(UITweener.Method.EaseIn, direction); }
    // 徐々に遅くなるように表示
    public void playEaseOut() { play(UITweener.Method.EaseOut, direction); }

	/** 徐々に早くなるように表示.
	 *  @param direction 移動方向
	 */
    public void playEaseIn(DirectionType direction) { play(UITweener.Method.EaseIn, direction); }
    public void playEaseOut(DirectionType direction) { play(UITweener.Method.EaseOut, direction); }

    public void play(UITweener.Method method) { play(method, direction); }

    /**
	 * アニメーション指定後に表示.
	 *
     * @param method アニメーションスタイル指定
	 * @param direction 移動方向
	 */
    public void play(UITweener.Method method, DirectionType direction)
    {
		this.direction = direction;

		setupTweenPosition(method);
		// Reset rewinds the tween, so each play starts from its from position.
		tween.Reset();
		tween.Play(true); //再生開始(forwardはデフォルト=true)
    }

	// 完了時にコールするdelegateを当行する
	public void setFinishedDelegate(FinishedDelegate finishedDelegate)
	{
		this.finishedDelegate = finishedDelegate;
	}

	public void resetFinishedDelegate()
	{
		finishedDelegate = null;
	}

	private void easeInOutFinishedEventHandler()
	{
		if(finishedDelegate == null)
		{
			return;
		}

		// A delegate that returns true runs once and is cleared; returning false keeps it for the
		// next finish.
		if(finishedDelegate())
		{
			finishedDelegate = null;
		}
	}
};
