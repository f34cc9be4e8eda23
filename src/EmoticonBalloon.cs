/*
 * Drives an on-screen speech balloon. It writes a message into a label, picks a frame sprite by
 * type, sizes the frame to the text, places it by pivot, and fades it in and out through a
 * TweenController. A timed message counts down drawTimer after its fade-in ends and then fades
 * out. A message that arrives while another is visible waits in next and is shown after a forced
 * fade-out. pause and restart fade the balloon out and back in, keeping current so it can return,
 * and one-shot delegates let them add a step after a fade that is already running.
 */
using UnityEngine;

public class EmoticonBalloon : MonoBehaviour {

    private const float SPRITE_PADDING_X = 65.0f ;
    private const float SPRITE_FIX_WIDTH_X = 300.0f ;
    private const float DEFAULT_DRAW_TIME = 3.0f ;
    private const float RESTART_DRAW_TIME_MIN = 0.5f ;
    private const float NONE_FADE_DRAW_TIME = -1.0f ;
    private const string LEFT_SPRITE_NAME_SUFFIX = "parts2" ;
	private const string BOTTOM_SPRITE_NAME_SUFFIX = "parts";
	/// <summary>
	/// Indexed by frameType after clamping to 0..3, so types 0 and 1 share a sprite; arrow sprite
	/// names are these plus a suffix.
	/// </summary>
	private static readonly string[] SPRITE_NAME_LIST = new string[]{
		"Coment_Balloon_ivory",
		"Coment_Balloon_ivory",
		"Coment_Balloon_orange",
		"Coment_Balloon_purple"
	} ;

    public const float PLAYER_MARGIN_X = 10.0f ;
	public const float PLAYER_MARGIN_Y = 40.0f ;
	public const float PLAYER_MARGIN_Z = 0.0f ;
    public const float QUEST_END_PLAYER_MARGIN_X = 0.0f ;
	public const float QUEST_END_PLAYER_MARGIN_Y_UPPER = 130.0f ;
    public const float QUEST_END_PLAYER_MARGIN_Y_LOWER = 80.0f ;
    public const float QUEST_END_PLAYER_MARGIN_Z = 0.0f ;
    public static readonly float[] PLAYER_ADD_MARGIN_Y = new float[]{
        0.0f,
        -5.0f,
        10.0f,
        35.0f
    } ;

    public const float PIVOT_MIN_X = -120.0f ;
    public const float PIVOT_MAX_X = 115.0f ;

    /// <summary>
    /// Settings for one message; current holds what is shown and next holds the single queued
    /// message.
    /// </summary>
    private class Param
    {
        public string message ;
        public int frameType ;
        public uint size ;
        public float timer ;

        public Param(){}

        public void setup( string message, int frameType, uint size, float timer = 0.0f )
        {
            this.message = message ;
            this.frameType = frameType ;
            this.size = size ;
            this.timer = timer ;
        }

        public void setup( Param param )
        {
            setup( param.message, param.frameType, param.size, param.timer ) ;
        }
    }

    public enum FrameArrow
    {
        Left_e,
        Bottom_e,
    }

    public enum FramePivot
    {
        None_e,
        Left_e,
        Center_e,
        Right_e,
    }

    /// <summary>
    /// Each member's int value is the group id passed to TweenController.StartTween, so reordering
    /// the members changes which tween group runs.
    /// </summary>
    private enum TweenGroupID
    {
        FadeIn_e,
        FadeOutForce_e,
        FadeOut_e,
    }

    private TweenController tweenController ;
    private UISlicedSprite frameSprite ;
    private UISlicedSprite leftArrowSprite ;
    private UISlicedSprite bottomArrowSprite ;
	private UILabel label;

    private Param current ;
    private Param next ;
    private bool isVisible ;
    private bool isPause ;
    private float drawTimer ;

    private FrameArrow frameArrow ;
    private FramePivot framePivot ;

    private GameObject baseObject ;
    private float initAlpha ;
    private Vector3 initScale ;

    private UITweener.OnFinished fadeInFinishedOneDelegate ;
    private UITweener.OnFinished fadeOutFinishedOneDelegate ;

    //
    //******************************************
    //******************************************
    // 
    void Awake()
    {
        // Adds a TweenController when none is attached, so later StartTween calls always have a
        // target.
        tweenController = GetComponent<TweenController>() ;
        if( null == tweenController )
        {
            tweenController = gameObject.AddComponent<TweenController>() ;
        }

		label = GetComponentInChildren<UILabel>();

        Transform tmpTransform = null ;

        // Missing children are tolerated here, but the private setup returns early unless base,
        // frame and both arrows were all found.
        tmpTransform = transform.Find( "base" ) ;
        if( null != tmpTransform )
        {
            baseObject = tmpTransform.gameObject ;

            tmpTransform = baseObject.transform.Find( "frame" ) ;
            if( null != tmpTransform )
            {
                frameSprite = tmpTransform.GetComponent<UISlicedSprite>() ;
                // The frame's starting alpha is saved so setup can restore it, because the balloon
                // is hidden at alpha 0 below.
                initAlpha = frameSprite.alpha ;
            }

            tmpTransform = baseObject.transform.Find( "hidari" ) ;
            if( null != tmpTransform )
            {
                leftArrowSprite = tmpTransform.GetComponent<UISlicedSprite>() ;
            }
            
            tmpTransform = baseObject.transform.Find( "sita" ) ;
            if( null != tmpTransform )
            {
                bottomArrowSprite = tmpTransform.GetComponent<UISlicedSprite>() ;
            }
        }

        initScale = transform.localScale ;

        setAlpha( 0.0f ) ;
    }

    void Update()
    {
        updateTimer() ;
    }

    private void updateTimer()
    {
        if( isPause )
        {
            // ポーズ中なら何もしない
            return ;
        }

        // 時間制限なし or 表示中tweenチェック
        if( 0.0f >= drawTimer )
        {
            return ;
        }
        else if( tweenController.CheckStartedTween() )
        {
            return ;
        }

        drawTimer -= Time.deltaTime ;
        if( 0.0f < drawTimer )
        {
            return ;
        }

        // Clamping to 0 stops any further countdown; with the default 3 s, the normal fade-out
        // starts about 3 s after the fade-in ends.
        drawTimer = 0.0f ;
        startTween( TweenGroupID.FadeOut_e ) ;
    }

    //
    //******************************************
    //******************************************
    // 
    void OnFadeInFinished( UITweener tween )
    {
        // 表示中に新たなメッセージが来ていたら切り替え
        if( null != next )
        {
            // A message queued during the fade-in replaces this one at once; the fade-out handler
            // then shows next.
            startTween( TweenGroupID.FadeOutForce_e ) ;
        }

        // 外部から割り込み設定があったら
        if( null != fadeInFinishedOneDelegate )
        {
            // EX:古いメッセージを消さずに、新たなメッセージを割り込ませる用
            fadeInFinishedOneDelegate( tween ) ;
            // Cleared after a single call, so each assignment of the delegate runs once.
            fadeInFinishedOneDelegate = null ; 
        }
    }

    void OnFadeOutFinished( UITweener tween )
    {
        isVisible = false ;

        // fadeIn reads next before it is cleared; isVisible was set false just above, so fadeIn
        // takes its set-up branch rather than queueing again. While paused, current is kept so
        // restart can bring it back.
        if( null != next )
        {
            fadeIn( next.message, next.frameType, next.size ) ;
            next = null ;
        }
        else if( ! isPause )
        {
            current = null ;
        }

        // 外部から割り込み設定があったら
        if( null != fadeOutFinishedOneDelegate )
        {
            // EX:古いメッセージを消さずに、新たなメッセージを割り込ませる用
            fadeOutFinishedOneDelegate( tween ) ;
            fadeOutFinishedOneDelegate = null ; 
        }
    }

    //
    //******************************************
    //******************************************
    // 
    private void startTween( TweenGroupID tweenGroupID )
    {
        UITweener.OnFinished finishedEvent = null ;

        switch( tweenGroupID )
        {
        case TweenGroupID.FadeIn_e :
            // isVisible becomes true when the fade-in starts but false only in OnFadeOutFinished,
            // so a balloon that is fading out still counts as visible.
            isVisible = true ;
            finishedEvent = this.OnFadeInFinished ;
            break ;

        case TweenGroupID.FadeOutForce_e :
        // Both fade-out groups share one finish handler; they differ only in the group id sent to
        // the controller.
        case TweenGroupID.FadeOut_e :
        default :
            finishedEvent = this.OnFadeOutFinished ;
            break ;
        }

        tweenController.StartTween( (int)tweenGroupID, finishedEvent, false ) ;
    }

    //
    //******************************************
    //******************************************
    // 
    private void setup( string message, int frameType, uint size, float timer, bool fixWidth = false )
    {
        // current is created before the checks, so it exists even when a missing sprite makes
        // setup return without drawing.
        if( null == current )
        {
            current = new Param() ;
        }

        if( null == baseObject )
        {
            return ;
        }

        if( null == frameSprite )
        {
            return ;
        }

        if( null == leftArrowSprite )
        {
            return ;
        }

        if( null == bottomArrowSprite )
        {
            return ;
        }

        current.setup( message, frameType, size, timer ) ;

		label.text = message;

        // Clamps frameType into the list: -2 gives index 0 and 7 gives index 3.
        int targetIndex = frameType ;
        targetIndex = Mathf.Max( targetIndex, 0 ) ;
        targetIndex = Mathf.Min( targetIndex, SPRITE_NAME_LIST.Length - 1 ) ;
        frameSprite.spriteName = SPRITE_NAME_LIST[ targetIndex ] ;

        if( FrameArrow.Left_e == frameArrow )
        {
            VersionUtility.SetActive( leftArrowSprite.gameObject, true ) ;
            VersionUtility.SetActive( bottomArrowSprite.gameObject, false ) ;
        }
        else
        {
            VersionUtility.SetActive( leftArrowSprite.gameObject, false ) ;
            VersionUtility.SetActive( bottomArrowSprite.gameObject, true ) ;
        }
        leftArrowSprite.spriteName = SPRITE_NAME_LIST[ targetIndex ] + LEFT_SPRITE_NAME_SUFFIX ; 
        bottomArrowSprite.spriteName = SPRITE_NAME_LIST[ targetIndex ] + BOTTOM_SPRITE_NAME_SUFFIX ; 

		label.transform.localScale = new Vector3((float)size, (float)size, 1.0f);

		// Rendered text width: the label's X scale times its relative size.
		float fontWidth = (label.transform.localScale.x * label.relativeSize.x);
		
		Vector3 sizeSprite = frameSprite.transform.localScale;
        float maxLabelWidth ;
        float adjustScale ;
		// At fixed width, text wider than 235 is squeezed horizontally: size 20 with width 470
		// gives adjustScale 0.5 and an X scale of 10, and the frame stays at 300. Otherwise the
		// frame is the text width plus 65 of padding.
		if( fixWidth )
		{
            maxLabelWidth = 235.0f ;
			if( maxLabelWidth < fontWidth )
			{
                // 固定幅の時最大幅を超えてる場合はサイズを縮小
                adjustScale = maxLabelWidth / fontWidth ;
				label.transform.localScale = new Vector3((float)size * adjustScale, (float)size, 1.0f);
			}
			sizeSprite.x = SPRITE_FIX_WIDTH_X;
		}
		else
		{
			sizeSprite.x = fontWidth + SPRITE_PADDING_X;
		}

		frameSprite.transform.localScale = sizeSprite;
		
		Vector3 localPosition = baseObject.transform.localPosition;
        if( FramePivot.None_e != framePivot )
        {
            // pivotX starts at minus half the frame width, which centres the frame. Left limits it
            // to at least -120, and Right keeps the right edge at most 115. For width 300: centre
            // -150, Left -120, Right 115 - 300 = -185.
            float pivotX = sizeSprite.x / -2.0f ;
            if( FramePivot.Left_e == framePivot )
            {
                pivotX = Mathf.Max( PIVOT_MIN_X, pivotX ) ;
            }
            else if( FramePivot.Right_e == framePivot )
            {
                if( PIVOT_MAX_X < (pivotX + sizeSprite.x) )
                {
                    pivotX = PIVOT_MAX_X - sizeSprite.x ;
                }
            }
		    localPosition.x = pivotX;

            Vector3 arrowLocalPosition = bottomArrowSprite.transform.localPosition ;
            // The bottom arrow gets the opposite X, so its offset and the base's cancel out along
            // X.
            arrowLocalPosition.x = -pivotX ;
            bottomArrowSprite.transform.localPosition = arrowLocalPosition ;
        }
        else
		{
			localPosition.x = 0.0f;
		}
		baseObject.transform.localPosition = localPosition;
		
		// Shows the balloon at once and undoes any scale a tween left behind; the new timer counts
		// down only while no tween runs.
		setAlpha( initAlpha ) ;
		
		transform.localScale = initScale ;

		drawTimer = timer ;
	}

	private void setAlpha( float alpha ) 
	{
		if( null != frameSprite )
		{
			frameSprite.alpha = alpha;
		}
		if( null != leftArrowSprite )
		{
			leftArrowSprite.alpha = alpha;
		}
		if( null != bottomArrowSprite )
		{
			bottomArrowSprite.alpha = alpha;
		}
	}


//
//******************************************
//******************************************
// 
public void setup( string message, int frameType, uint size ) 
{
	// Shows a message immediately at fixed width, without a tween and with a -1 timer, so
	// updateTimer never fades it out.
	setup( message, frameType, size, NONE_FADE_DRAW_TIME, true ) ;
	isVisible = true ;
}

//
//******************************************
//******************************************
// 
public void hide() 
{
	// Only blanks the sprites and the text; current, next, drawTimer and any running tween are
	// left as they are.
	setAlpha( 0.0f ) ;
	label.text = string.Empty ;

	isVisible = false ;
}

//
//******************************************
//******************************************
// 

public void fadeIn( string message, int frameType, uint size )
{
	float drawTime = DEFAULT_DRAW_TIME ;

	//---
	if( isVisible )
	{
		// Only one message can wait: a later call overwrites next before it is shown.
		if( null == next )
		{
			next = new Param() ;
		}
		next.setup( message, frameType, size, drawTime ) ;

		// With no tween running, a forced fade-out starts now; if a fade is already running, its
		// finish handler picks up next.
		if( ! tweenController.CheckStartedTween() )
		{
			startTween( TweenGroupID.FadeOutForce_e ) ;
		}
	}
	//---
	else
	{
		// While paused, the content is set up but no fade-in starts; restart starts it later
		// because isVisible is still false.
		setup( message, frameType, size, drawTime, false ) ;

		// ポーズ中はTweenを動かさない
		if( ! isPause )
		{
			startTween( TweenGroupID.FadeIn_e ) ;
		}
	}
}

public void pause()
{
	// Repeated calls do nothing. isPause is set even when nothing is shown, so a later fadeIn will
	// not start its tween.
	if( isPause )
	{
		return ;
	}

	isPause = true ;

	if( null == current )
	{
		return ;
	}
	if( ! isVisible )
	{
		return ;
	}

	// An idle visible balloon fades out now, and during a fade-in the fade-out waits until it
	// ends. During a fade-out nothing more is needed, and OnFadeOutFinished keeps current because
	// isPause is set.
	if( ! tweenController.CheckStartedTween() )
	{
		startTween( TweenGroupID.FadeOutForce_e ) ;
	}
	else if( tweenController.CheckStartedTween( (int)TweenGroupID.FadeIn_e ) )
	{
		// フェードイン↑なら終わり次第強制フェードアウトにして止める
		fadeInFinishedOneDelegate = ( tweener ) => 
		{
			startTween( TweenGroupID.FadeOutForce_e ) ;
		} ;
	}
}

public void restart()
{
	if( ! isPause )
	{
		return ;
	}

	isPause = false ;

	if( null == current )
	{
		return ;
	}

	//
	if( NONE_FADE_DRAW_TIME != drawTimer )
	{
		if( RESTART_DRAW_TIME_MIN > drawTimer )
		{
			drawTimer = RESTART_DRAW_TIME_MIN ;
		}
	}

	//---
	if( ! isVisible )
	{
		startTween( TweenGroupID.FadeIn_e ) ;
	}
	//---
	else
	{
		// フェードイン中でない場合は
		// フェードアウト中でも次へ進まないので何かする必要なし
		if( tweenController.CheckStartedTween() && ! tweenController.CheckStartedTween( (int)TweenGroupID.FadeIn_e ) )
		{
			// フェードアウト↓なら終わり次第強制フェードインにして戻す
			fadeOutFinishedOneDelegate = ( tweener ) => 
			{
				startTween( TweenGroupID.FadeIn_e ) ;
			} ;
		}
	}
}

public void reset( bool flag )
{
	// Drops the queue and the countdown, then runs pause, which fades out a shown message unless
	// the balloon was already paused. isPause is then set to flag, so with false the balloon ends
	// up unpaused while that fade-out still runs.
	next = null ;
	drawTimer = 0.0f ;
	pause() ;
	isPause = flag ;
}

public void setFrameArrow( FrameArrow mode )
{
	// Takes effect at the next setup, which chooses which arrow sprite is active.
	frameArrow = mode ;
}

public void setFramePivot( FramePivot pivot )
{
	// Read by the next setup when it positions the base object and the bottom arrow.
	framePivot = pivot ;
}

}
