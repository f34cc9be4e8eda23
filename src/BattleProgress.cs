/*
 * Drives a battle HUD window made of NGUI sprites and labels: a start countdown, a two-digit
 * progress fraction, a battle timer that turns into one large pulsing digit below ten, continue
 * and escape timers, a popup for timer changes, a sliding action-player name and co-op wait/watch
 * indicators. awakeWindow looks every widget up by name and fills the fields that all the setters
 * and methods dereference, so it has to run before any of them. The black, background and co-op
 * background layers are faded by tween lists where tweenGroup 0 is the fade-in and tweenGroup 2 is
 * the fade-out. The longest fade-out tween in each layer carries a finished callback that disables
 * the layer's sprites. updateWindow only times out the timer-change popup.
 */
using UnityEngine;
using System.Collections.Generic;

public class BattleProgress : PrefabWindowBase
{
	/// <summary>
	/// Serves as the decimal base when numbers are split into digits. It is also the threshold
	/// below which the battle timer shows one big digit and the continue timer drops its tens
	/// digit.
	/// </summary>
	public const int BIG_TIMER_LIMIT = 10;
	/// <summary>
	/// Big-digit values below this (0 to 3) are tinted red in BattleTimer.
	/// </summary>
	public const int BIG_TIMER_COLOR = 4;
	
	/// <summary>
	/// DENOM1_POS is the ones digit's place when the tens digit shows. When the tens digit is
	/// hidden, the ones digit moves to DENOM10_POS, the tens slot.
	/// </summary>
	private readonly Vector3 DENOM1_POS = new Vector3(64, -28, -2);
	private readonly Vector3 DENOM10_POS = new Vector3(30, -28, -2);
	
	/// <summary>
	/// Spacing of battle timer digits: two digits sit at -13.5 and 13.5, and three sit at -27, 0
	/// and 27.
	/// </summary>
	private readonly float TIMER_NUM_WIDTH = 27;
	/// <summary>
	/// Seconds that the timer-change label stays enabled after SetTweenBattleTimer, counted in
	/// updateWindow.
	/// </summary>
	private readonly float BATTLE_TIMER_CHANGE_DISP = 1.5f;
	/// <summary>
	/// Escape timer scale for counts above 3. At 3 or below it grows by ESCAPE_TEXT_ADD_SIZE per
	/// step, e.g. 3 gives 50 and 1 gives 70.
	/// </summary>
	private readonly float ESCAPE_TEXT_DEFAULT_SIZE = 40;
	private readonly float ESCAPE_TEXT_ADD_SIZE = 10;
	/// <summary>
	/// Continue timer digits sit at -38 and 38 when both show.
	/// </summary>
	private readonly float CONTINUE_TIMER_NUM_WIDTH = 76;
	/// <summary>
	/// Added to the measured label width. The sum sets the background's x scale and the slide
	/// distance in SetActionPlayerTween.
	/// </summary>
	private readonly float ACTION_PLAYER_BACKGROUND_MARGIN_X = 90f;
	
	private UISprite countdownSprite	        = null;
	private UISprite backgroundSprite	        = null;
	private UISprite backgroundForCoopWaitSprite= null;
	private UISprite blackSprite		        = null;
	private UISprite blackHoldSprite	        = null;
	private UISprite blackNextSprite	        = null;
	private UISprite molecule1			        = null;
	private UISprite molecule10			        = null;
	private UISprite denominator1		        = null;
	private UISprite denominator10		        = null;
	private UISprite battleTimer1		        = null;
	private UISprite battleTimer10		        = null;
	private UISprite battleTimer100		        = null;
	private UISprite battleTimerBig		        = null;
	private TweenScale battleTimerBigTweener    = null;
	private TweenScale      battleTimerScale    = null;
	private TweenColorArray battleTimerColorArray = null;
	private UILabel	escapeTimer			        = null;
	private UILabel	escapeText			        = null;
	private UIPanel	battlePanel			        = null;
	private UIPanel	battleTimerPanel	        = null;
	private UIPanel	battleTimerChangePanel      = null;
	private TweenPosition battleTimerChangePosition = null;
	private TweenAlpha	  battleTimerChangeAlpha    = null;
	private UILabel	battleTimerChangeLabel		= null;
	/// <summary>
	/// Seconds since the change label was shown. It is reset by SetTweenBattleTimer and advanced
	/// only while the label is enabled.
	/// </summary>
	private float	battleTimerChangeDeltaTime	= 0.0f;
	
	private UISprite continueTimer1		= null;
	private UISprite continueTimer10	= null;
	
	private UILabel coopWaitText        = null;
	private UILabel actionPlayerLabel	= null;
	private TweenPosition	actionPlayerTweener	= null;
	/// <summary>
	/// Resting position of the action-player tweener, captured in awakeWindow. SetOffsetY shifts it
	/// cumulatively, and both slide directions are computed from it.
	/// </summary>
	private Vector3			actionPlayerBasePos	= Vector3.zero;
	private UISprite		actionPlayerBackground	= null;
	private Transform		coopWatchBalloon    = null;
	private UILabel			coopWatchText	    = null;

	/// <summary>
	/// Filled in awakeWindow from the components on each sprite. All entries start disabled, and
	/// playTween chooses which ones run by their tweenGroup.
	/// </summary>
	private List<UITweener> blackTween = new List<UITweener>();
	private List<UITweener> blackHoldTween = new List<UITweener>();
	private List<UITweener> blackNextTween = new List<UITweener>();
	private List<UITweener> backgroundTween = new List<UITweener>();
	private List<UITweener> backgroundForCoopWaitTween = new List<UITweener>();

	/// <summary>
	/// Only the last two digits are shown: 123 gives tens 2 and ones 3. A negative value clamps its
	/// digits to 0. The tens sprite hides when tens is 0, so 7 and 107 both show a lone 7.
	/// </summary>
	private int BattleMolecule {
		set {
			
			int tens = Mathf.Clamp((value / BIG_TIMER_LIMIT) % BIG_TIMER_LIMIT, 0, 9);
			int ones = Mathf.Clamp(value % BIG_TIMER_LIMIT, 0, 9);
			
			molecule1.spriteName = string.Format("battle_number{0}", ones);
			molecule10.spriteName = string.Format("battle_number{0}", tens);
			
			if (tens == 0) {
				molecule10.enabled = false;
			} else {
				molecule10.enabled = true;
			}
		}
	}
	
	/// <summary>
	/// Splits the value like BattleMolecule. With no tens digit the ones sprite takes the tens
	/// position, so 5 draws at x 30 instead of x 64.
	/// </summary>
	private int BattleDenominator {
		set {
			
			int tens = Mathf.Clamp((value / BIG_TIMER_LIMIT) % BIG_TIMER_LIMIT, 0, 9);
			int ones = Mathf.Clamp(value % BIG_TIMER_LIMIT, 0, 9);
			
			denominator1.spriteName = string.Format("battle_number{0}", ones);
			denominator10.spriteName = string.Format("battle_number{0}", tens);
			
			if (tens == 0) {
				denominator1.transform.localPosition = DENOM10_POS;
				denominator10.enabled = false;
			} else {
				denominator1.transform.localPosition = DENOM1_POS;
				denominator10.enabled = true;
			}
		}
	}
	
	/// <summary>
	/// Clamped to 0 to 3. Zero or a negative value hides the sprite, and 5 shows the sprite for 3.
	/// </summary>
	public int CountDown {
		set {
			int count = Mathf.Clamp(value, 0, 3);
			
			if (0 < count) {
				countdownSprite.enabled = true;
				countdownSprite.spriteName = string.Format("start_count_{0}", count);
			} else {
				countdownSprite.enabled = false;
			}
		}
	}
	
	/// <summary>
	/// Splits the value into three digits, e.g. 125 gives 1, 2 and 5. Below 10 only the big digit
	/// shows, and its scale tween restarts on every set. From 10 up only positions change here, and
	/// the small digits are turned on by setBattleTimerVisible.
	/// </summary>
	public int BattleTimer {
		set {
			int hundreds = Mathf.Clamp((value / 100) % BIG_TIMER_LIMIT, 0, 9);
			int tens = Mathf.Clamp((value / BIG_TIMER_LIMIT) % BIG_TIMER_LIMIT, 0, 9);
			int ones = Mathf.Clamp(value % BIG_TIMER_LIMIT, 0, 9);
			
			battleTimer1.spriteName = string.Format("battle_number{0}", ones);
			battleTimer10.spriteName = string.Format("battle_number{0}", tens);
			battleTimer100.spriteName = string.Format("battle_number{0}", hundreds);
			battleTimerBig.spriteName = string.Format("battle_number{0}", ones);
			
			if (value < BIG_TIMER_LIMIT) {
				if (value < BIG_TIMER_COLOR) {
					battleTimerBig.color = new Color(1.0f, 0.5f, 0.5f); // red
				} else {
					battleTimerBig.color = Color.white;
				}
				battleTimer100.enabled = false;
				battleTimer10.enabled = false;
				battleTimer1.enabled = false;
				battleTimerBig.enabled = true;
				
				battleTimerBigTweener.Reset();
				battleTimerBigTweener.Play(true);
			} else if (value < 100) {
				battleTimer100.enabled = false;
				battleTimer10.transform.localPosition = new Vector3(TIMER_NUM_WIDTH / -2, 0, 0);
				battleTimer1.transform.localPosition = new Vector3(TIMER_NUM_WIDTH / 2, 0, 0);
				battleTimerBig.enabled = false;
			} else {
				battleTimer100.transform.localPosition = new Vector3(-TIMER_NUM_WIDTH, 0, 0);
				battleTimer10.transform.localPosition = new Vector3(0, 0, 0);
				battleTimer1.transform.localPosition = new Vector3(TIMER_NUM_WIDTH, 0, 0);
				battleTimerBig.enabled = false;
			}
		}
	}
	
	/// <summary>
	/// Uses the rank_number sprite set. Below 10 the tens sprite hides and the ones digit sits at x
	/// 0. From 10 up both show, so 15 puts the 1 at -38 and the 5 at 38.
	/// </summary>
	public int ContinueTimer {
		set {
			int tens = Mathf.Clamp((value / BIG_TIMER_LIMIT) % BIG_TIMER_LIMIT, 0, 9);
			int ones = Mathf.Clamp(value % BIG_TIMER_LIMIT, 0, 9);
			
			continueTimer1.spriteName = string.Format("rank_number_{0}", ones);
			continueTimer10.spriteName = string.Format("rank_number_{0}", tens);
			
			if (value < BIG_TIMER_LIMIT) {
				continueTimer10.enabled = false;
				continueTimer1.transform.localPosition = new Vector3(0, 0, 0);
			} else {
				continueTimer10.enabled = true;
				continueTimer10.transform.localPosition = new Vector3(-CONTINUE_TIMER_NUM_WIDTH / 2, 0, 0);
				continueTimer1.transform.localPosition = new Vector3(CONTINUE_TIMER_NUM_WIDTH / 2, 0, 0);
			}
		}
	}
	/// <summary>
	/// The [RRGGBB] prefixes are NGUI colour tags: red with an enlarged number at 3 or below,
	/// yellow otherwise. A value of 0 gives scale 80. Localize restores the plain localized text
	/// first, so a colour tag is never prepended to the previous one.
	/// </summary>
	public int EscapeTimer {
		set {
			UILocalize text = escapeText.GetComponent<UILocalize>();
			if( value <= 3 ){
				escapeTimer.text = "[FF0000]" + value;
				float addSize = ESCAPE_TEXT_ADD_SIZE * (4-value);
				escapeTimer.transform.localScale = new Vector3( ESCAPE_TEXT_DEFAULT_SIZE+addSize, ESCAPE_TEXT_DEFAULT_SIZE+addSize, 1);
				text.Localize();
				escapeText.text = "[FF0000]" + escapeText.text;
			}else{
				escapeTimer.text = "[FFFF00]" + value;
				escapeTimer.transform.localScale = new Vector3( ESCAPE_TEXT_DEFAULT_SIZE, ESCAPE_TEXT_DEFAULT_SIZE, 1);
				text.Localize();
				escapeText.text = "[FFFF00]" + escapeText.text;
			}
		}
	}
	
	/// <summary>
	/// Reads only blackSprite. The sprite stays enabled through the fade-out until
	/// finishedOffBlackTween runs, so this reads true while the layer is fading.
	/// </summary>
	public bool Black {
		get {
			return blackSprite.enabled;
		}
		set {
			if (value) {
				onBlack();
			} else {
				offBlack();
			}
		}
	}
	
	public bool Background {
		get {
			return backgroundSprite.enabled;
		}
		set {
			if (value) {
				onBackground();
			} else {
				offBackground();
			}
		}
	}
	
	public bool BackgroundForCoop {
		get {
			return backgroundForCoopWaitSprite.enabled;
		}
		set {
			if (value) {
				onBackgroundForCoopWait();
			} else {
				offBackgroundForCoopWait();
			}
		}
	}
	
	/// <summary>
	/// Drives the same co-op background as BackgroundForCoop, and also toggles the wait label.
	/// </summary>
	public bool CoopWait {
		get {
			return coopWaitText.enabled;
		}
		set {
			if (value) {
				onBackgroundForCoopWait();
			} else {
				offBackgroundForCoopWait();
			}
			if (coopWaitText != null) {
				coopWaitText.enabled = value;
			}
		}
	}
        
    /// <summary>
    /// Write-only. The label and the balloon object are toggled together, and either may be absent.
    /// </summary>
    public bool CoopWatch {
        set {
			if (coopWatchText != null) {
				coopWatchText.enabled = value;
			}
			if (coopWatchBalloon != null) {
				NGUITools.SetActive(coopWatchBalloon.gameObject, value);
			}
		}
	}
      
    /// <summary>
    /// The offset adds to earlier offsets, so two calls with 10 move things by 20. The tweener's
    /// current position jumps straight to the new base.
    /// </summary>
    public void SetOffsetY(float offsetY) {
		actionPlayerBasePos.y += offsetY;

		if (null != actionPlayerTweener) {
			actionPlayerTweener.position = actionPlayerBasePos;
		}
		
		if (null != coopWatchBalloon) {
			coopWatchBalloon.localPosition = new Vector3(coopWatchBalloon.localPosition.x, coopWatchBalloon.localPosition.y + offsetY, coopWatchBalloon.localPosition.z);
		}
	}
     
	/// <summary>
	/// Activates the panel before writing the digits. OffBattleCount only deactivates it and leaves
	/// the digits as they were.
	/// </summary>
	public void SetBattleCount(int molecule, int denominator)
	{
		VersionUtility.SetActive(battlePanel.gameObject, true);
		BattleMolecule = molecule;
		BattleDenominator = denominator;
	}
	
	public void OffBattleCount()
	{
		VersionUtility.SetActive(battlePanel.gameObject, false);
	}
	
	/// <summary>
	/// The sign of changeTime picks the text key and the flash colour: 0 or more counts as an
	/// increase (green), below 0 as a decrease (red). Clearing the delta time makes updateWindow
	/// hide the label 1.5 s later.
	/// </summary>
	public void SetTweenBattleTimer( float changeTime, bool scaleTweenFlg, bool colorTweenFlg )
	{
		battleTimerChangeLabel.enabled = true;
		battleTimerChangeDeltaTime = 0.0f;
		
		if( scaleTweenFlg ){
			// Restarts the timer panel's existing scale tween, using its configured duration.
			UITweener.Begin<TweenScale>(battleTimerScale.gameObject, battleTimerScale.duration);
		}
		if( colorTweenFlg ){
			if( 0 <= changeTime ){
				TweenColorArray.Begin(battleTimerColorArray.gameObject, battleTimerColorArray.duration, Color.green, Color.white );
			}else{
				TweenColorArray.Begin(battleTimerColorArray.gameObject, battleTimerColorArray.duration, Color.red, Color.white );
			}
		}
		
		Localization l = Localization.instance;
		
		if( 0 <= changeTime ){
			// The number is formatted with the float's default ToString, e.g. 5 or -2.5, into the
			// localized template.
			battleTimerChangeLabel.text = string.Format(l.Get("BattleTimeUp"),changeTime.ToString());
		}else{
			battleTimerChangeLabel.text = string.Format(l.Get("BattleTimeDown"),changeTime.ToString());
		}
		// Reset then Play restarts the popup's slide and fade from the beginning on each call.
		battleTimerChangePosition.Reset();
		battleTimerChangePosition.Play(true);
		battleTimerChangeAlpha.Reset();
		battleTimerChangeAlpha.Play(true);
	}
	
	public void SetActionPlayerEnable( bool sw )
	{
		if (null != actionPlayerLabel) {
			VersionUtility.SetActive(actionPlayerLabel.gameObject, sw);
		}
	}
	
	/// <summary>
	/// An empty or missing label still reaches the slide-in when isEaseIn is set.
	/// </summary>
	public void SetActionPlayerName( string nickname, bool isEaseIn=false , float duration=0.25f )
	{
		if (null != actionPlayerLabel) {
			actionPlayerLabel.text = nickname;
		}
		
		if( isEaseIn ){
			SetActionPlayerTween( false , duration);
		}
	}
	
	/// <summary>
	/// Slide-in runs from the base shifted left by the width to the base. Slide-out runs from the
	/// tweener's current x to that shifted point. With a 100-wide label and a background the width
	/// is 190, so a slide-in goes from base.x-190 to base.x.
	/// </summary>
	public void SetActionPlayerTween( bool outFlag , float duration=0.25f )
	{
		// Measured before the tweener check. Without a label the width is 0, or only the margin
		// when a background exists.
		float labelWidth = null != actionPlayerLabel ? ObneRix.Utility.GetTextWidth(actionPlayerLabel) : 0;
		
		if (null == actionPlayerTweener) {
			return;
		}
		
		if (null != actionPlayerBackground) {
			labelWidth += ACTION_PLAYER_BACKGROUND_MARGIN_X;
			Vector3 localScale = actionPlayerBackground.transform.localScale;
			localScale.x = labelWidth;
			actionPlayerBackground.transform.localScale = localScale;
		}
		
		Vector3 tweenerBasePos = actionPlayerTweener.position;

		Vector3 from = actionPlayerBasePos;
		Vector3 to = actionPlayerBasePos;
		
		if( !outFlag ){
			from.x -= labelWidth;	// スライドイン
		} else {
			from.x = tweenerBasePos.x;	// スライドアウト
			to.x -= labelWidth;
		}
		
		actionPlayerTweener.method = outFlag ? UITweener.Method.EaseOut : UITweener.Method.EaseIn;
		actionPlayerTweener.duration = duration;
		actionPlayerTweener.from = from;
		actionPlayerTweener.to = to;
		// Group 0 is passed, so the tweener plays only if its tweenGroup is 0. Otherwise playTween
		// disables it.
		playTween( actionPlayerTweener , 0);
	}
	
	/// <summary>
	/// Widgets are found by child name. The setters and update methods rely on the fields assigned
	/// here, so this must run first.
	/// </summary>
	protected override void awakeWindow()
	{
		countdownSprite = getWidget<UISprite>("countdown");
		backgroundSprite = getWidget<UISprite>("background");
		backgroundForCoopWaitSprite = getWidget<UISprite>("backgroundForCoopWait");
		blackSprite = getWidget<UISprite>("black");
		blackHoldSprite = getWidget<UISprite>("black_hold");
		blackNextSprite = getWidget<UISprite>("black_next");
		
		molecule1 = getWidget<UISprite>("Molecule1");
		molecule10 = getWidget<UISprite>("Molecule10");
		
		denominator1 = getWidget<UISprite>("Denominator1");
		denominator10 = getWidget<UISprite>("Denominator10");
		
		battleTimer1 = getWidget<UISprite>("battleTimer1");
		battleTimer10 = getWidget<UISprite>("battleTimer10");
		battleTimer100 = getWidget<UISprite>("battleTimer100");
		
		battleTimerBig = getWidget<UISprite>("battleTimerBig");
		battleTimerBigTweener = battleTimerBig.gameObject.GetComponent<TweenScale>();
		
		escapeTimer = getWidget<UILabel>("escapeTimer");
		escapeText = getWidget<UILabel>("escapeText");

		coopWaitText = getWidget<UILabel>("coopWaitText");
		coopWatchText = getWidget<UILabel>("coopWatchText");
		coopWatchBalloon = transform.FindChild("Badge_Balloon");
        
		battlePanel = findObject<UIPanel>("battle");
		
		battleTimerPanel = findObject<UIPanel>("battleTimer");
		battleTimerScale = battleTimerPanel.gameObject.GetComponent<TweenScale>();
		battleTimerColorArray = battleTimerPanel.gameObject.GetComponent<TweenColorArray>();
		
		battleTimerChangePanel = findObject<UIPanel>("changeTime");
		battleTimerChangePosition = battleTimerChangePanel.gameObject.GetComponent<TweenPosition>();
		battleTimerChangeAlpha = battleTimerChangePanel.gameObject.GetComponentInChildren<TweenAlpha>();
		battleTimerChangeLabel = battleTimerChangePanel.gameObject.GetComponentInChildren<UILabel>();
		
		continueTimer1 = getWidget<UISprite>("continueTimer1");
		continueTimer10 = getWidget<UISprite>("continueTimer10");
		
		Transform	trans;
		trans = this.transform.Find("actionPlayer");
		if (null != trans) {
			actionPlayerLabel = trans.GetComponentInChildren<UILabel>();
			if (null != actionPlayerLabel) {
				actionPlayerTweener = trans.GetComponentInChildren<TweenPosition>();
				// The base position is whatever position the tweener holds at awake time.
				actionPlayerBasePos = actionPlayerTweener.position;
			}
			actionPlayerBackground = trans.GetComponentInChildren<UISprite>();
		}
		SetActionPlayerEnable(false);
		
		countdownSprite.enabled = false;
		backgroundSprite.enabled = false;
		backgroundForCoopWaitSprite.enabled = false;
		blackSprite.enabled = false;
		blackHoldSprite.enabled = false;
		blackNextSprite.enabled = false;
		
		// With enable false every timer digit and the change label are hidden. The -1 count does
		// not matter here.
		setBattleTimerVisible(false, -1);
		setContinueTimerVisible(false);
		battleTimerChangeDeltaTime = 0.0f;
		
		// The tween lists are still empty at this point, so this only disables the wait label and
		// plays no fade.
		CoopWait = false;
		CoopWatch = false;
        
		VersionUtility.SetActive(battlePanel.gameObject, false);
		
		// Every tween starts disabled so nothing animates on load. Among the group-2 (fade-out)
		// tweens of all three black sprites, the one ending last (largest delay plus duration)
		// gets the callback that hides all three. For example, 0.2+0.5 beats 0+0.3. Ties keep the
		// first found, and tweens totalling 0 are never chosen.
		if (blackSprite) {
			UITweener endTweener = null;
			float endTime = 0.0f;
			foreach (UITweener tween in blackSprite.GetComponents<UITweener>()) {
				tween.enabled = false;
				blackTween.Add(tween);
				
				if (tween.tweenGroup != 2) { continue; }
				
				if (endTime < tween.delay + tween.duration) {
					endTweener = tween;
					endTime = tween.delay + tween.duration;
				}
			}
			foreach (UITweener tween in blackHoldSprite.GetComponents<UITweener>()) {
				tween.enabled = false;
				blackHoldTween.Add(tween);
				
				if (tween.tweenGroup != 2) { continue; }
				
				if (endTime < tween.delay + tween.duration) {
					endTweener = tween;
					endTime = tween.delay + tween.duration;
				}
			}
			foreach (UITweener tween in blackNextSprite.GetComponents<UITweener>()) {
				tween.enabled = false;
				blackNextTween.Add(tween);
				
				if (tween.tweenGroup != 2) { continue; }
				
				if (endTime < tween.delay + tween.duration) {
					endTweener = tween;
					endTime = tween.delay + tween.duration;
				}
			}
			
			if (endTweener != null) {
				endTweener.onFinished = finishedOffBlackTween;
			}
		}
		
		// Same selection as the black layer, limited to the background sprite's own tweens.
		if (backgroundSprite) {
			UITweener endTweener = null;
			float endTime = 0.0f;
			foreach (UITweener tween in backgroundSprite.GetComponents<UITweener>()) {
				tween.enabled = false;
				backgroundTween.Add(tween);
				
				if (tween.tweenGroup != 2) { continue; }
				
				if (endTime < tween.delay + tween.duration) {
					endTweener = tween;
					endTime = tween.delay + tween.duration;
				}
			}
			
			if (endTweener != null) {
				endTweener.onFinished = finishedOffBackgroundTween;
			}
		}
		
		// Same selection for the co-op background.
		if (backgroundForCoopWaitSprite) {
			UITweener endTweener = null;
			float endTime = 0.0f;
			foreach (UITweener tween in backgroundForCoopWaitSprite.GetComponents<UITweener>()) {
				tween.enabled = false;
				backgroundForCoopWaitTween.Add(tween);
				
				if (tween.tweenGroup != 2) { continue; }
				
				if (endTime < tween.delay + tween.duration) {
					endTweener = tween;
					endTime = tween.delay + tween.duration;
				}
			}
			
			if (endTweener != null) {
				endTweener.onFinished = finishedOffBackgroundForCoopWaitTween;
			}
		}
	}
	
	protected override void startWindow()
	{
	}
	
	protected override void updateWindow()
	{
		// The popup is timed by accumulated frame time, not by the end of its tweens.
		if( battleTimerChangeLabel.enabled ){
			battleTimerChangeDeltaTime += Time.deltaTime;
			if( BATTLE_TIMER_CHANGE_DISP <= battleTimerChangeDeltaTime ){
				battleTimerChangeLabel.enabled = false;
			}
		}
	}
	
	protected override void destroyWindow()
	{
	}
	
	/// <summary>
	/// Registered in awakeWindow as the onFinished of the last-ending fade-out tween.
	/// </summary>
	private void finishedOffBlackTween(UITweener tween)
	{
		blackSprite.enabled = false;
		blackHoldSprite.enabled = false;
		blackNextSprite.enabled = false;
	}
	
	private void finishedOffBackgroundTween(UITweener tween)
	{
		backgroundSprite.enabled = false;
	}
	
	private void finishedOffBackgroundForCoopWaitTween(UITweener tween)
	{
		backgroundForCoopWaitSprite.enabled = false;
	}

	/// <summary>
	/// Enables all three sprites and restarts their group-0 tweens. Any other group, including a
	/// running fade-out, is disabled. There is no enabled guard here, so a repeated call restarts
	/// the fade-in.
	/// </summary>
	private void onBlack()
	{
		blackSprite.enabled = true;
		blackTween.ForEach( delegate(UITweener obj) {
			playTween(obj, 0);
		});
		
		blackHoldSprite.enabled = true;
		blackHoldTween.ForEach( delegate(UITweener obj) {
			playTween(obj, 0);
		});
		
		blackNextSprite.enabled = true;
		blackNextTween.ForEach( delegate(UITweener obj) {
			playTween(obj, 0);
		});
	}

	/// <summary>
	/// The sprites stay enabled here. They are disabled only when the chosen group-2 tween
	/// finishes.
	/// </summary>
	private void offBlack()
	{
		blackTween.ForEach( delegate(UITweener obj) {
			playTween(obj, 2);
		});
		
		blackHoldTween.ForEach( delegate(UITweener obj) {
			playTween(obj, 2);
		});
		
		blackNextTween.ForEach( delegate(UITweener obj) {
			playTween(obj, 2);
		});
	}

 	/// <summary>
 	/// Shows the black layer already in its fully faded-in state by sampling group-0 tweens at
 	/// their end rather than animating.
 	/// </summary>
 	public void onEndFrameBlack()
	{
		blackSprite.enabled = true;
		blackTween.ForEach( delegate(UITweener obj) {
			playEndFrame(obj, 0);
		});
		
		blackHoldSprite.enabled = true;
		blackHoldTween.ForEach( delegate(UITweener obj) {
			playEndFrame(obj, 0);
		});
		
		blackNextSprite.enabled = true;
		blackNextTween.ForEach( delegate(UITweener obj) {
			playEndFrame(obj, 0);
		});
	}

	/// <summary>
	/// The enabled guard stops a repeat call from restarting the fade-in. It also means a call made
	/// during a fade-out, while the sprite is still enabled, plays no fade-in.
	/// </summary>
	private void onBackground()
	{
		if (!backgroundSprite.enabled) {
			backgroundSprite.enabled = true;
			backgroundTween.ForEach( delegate(UITweener obj) {
				playTween(obj, 0);
			});
		}
	}

	private void offBackground()
	{
		backgroundTween.ForEach( delegate(UITweener obj) {
			playTween(obj, 2);
		});
	}

 	/// <summary>
 	/// Same guard as onBackground, but it jumps straight to the end frame.
 	/// </summary>
 	public void onEndFrameBackground()
	{
		if (!backgroundSprite.enabled) {
			backgroundSprite.enabled = true;
			backgroundTween.ForEach( delegate(UITweener obj) {
				playEndFrame(obj, 0);
			});
		}
	}
	
	private void onBackgroundForCoopWait()
	{
		if (!backgroundForCoopWaitSprite.enabled) {
			backgroundForCoopWaitSprite.enabled = true;
			backgroundForCoopWaitTween.ForEach( delegate(UITweener obj) {
				playTween(obj, 0);
			});
		}
	}
	
	private void offBackgroundForCoopWait()
	{
		backgroundForCoopWaitTween.ForEach( delegate(UITweener obj) {
			playTween(obj, 2);
		});
	}

	/// <summary>
	/// Play(true) then Reset starts the tween forward from the beginning. Tweens of other groups
	/// are disabled, which stops a fade-in when a fade-out begins and the reverse.
	/// </summary>
	private void playTween( UITweener tween, int tweenGroup )
	{
		if (tween.tweenGroup == tweenGroup) {
			tween.Play(true);
			tween.Reset();
		}
		else {
			tween.enabled = false;
		}
	}

	private void playEndFrame( UITweener tween, int tweenGroup )
	{
		if (tween.tweenGroup == tweenGroup) {
			// Samples the tween at its final factor, so its end state is applied immediately.
			tween.Sample(1f, true);
		}
		else {
			tween.enabled = false;
		}
	}

	/// <summary>
	/// Picks digit sprites from count. Below 10 (including the default -1) only the big digit
	/// shows, 10 to 99 show the ones and tens digits, and 100 or more show all three. Hiding also
	/// clears the change label, while showing leaves it as it is.
	/// </summary>
	public void setBattleTimerVisible(bool enable,int count=-1){

		if( null!=battleTimer1 ){
			if( enable && count >= BIG_TIMER_LIMIT ){
				battleTimer1.enabled = true;
			}else{
				battleTimer1.enabled = false;
			}
		}

		if( null!=battleTimer10 ){
			if( enable && count >= BIG_TIMER_LIMIT ){
				battleTimer10.enabled = true;
			}else{
				battleTimer10.enabled = false;
			}
		}

		if( null!=battleTimer100 ){
			if( enable && count >= 100 ){
				battleTimer100.enabled = true;
			}else{
				battleTimer100.enabled = false;
			}
		}

		if( null!=battleTimerBig ){
			if( enable && count < BIG_TIMER_LIMIT ){
				battleTimerBig.enabled = true;
			}else{
				battleTimerBig.enabled = false;
			}
		}

		// 経過時間の有効無効
		if( null != (battleTimerChangeLabel) && false == enable ){
			battleTimerChangeLabel.enabled=enable;
		}
	}

	public void setContinueTimerVisible(bool enable) {
		if (null != continueTimer1) {
			continueTimer1.enabled = enable;
		}

		if (null != continueTimer10) {
			continueTimer10.enabled = enable;
		}
	}

	/// <summary>
	/// Both escape labels follow the same flag, and either may be absent.
	/// </summary>
	public void setEscapeBattleTimerVisible(bool enable,int count=-1){
		if( null!=escapeTimer ){
			if( enable ){
				escapeTimer.enabled = true;
			}else{
				escapeTimer.enabled = false;
			}
		}
		if (null != escapeText) {
			if( enable ){
				escapeText.enabled = true;
			}else{
				escapeText.enabled = false;
			}
		}
	}
}
