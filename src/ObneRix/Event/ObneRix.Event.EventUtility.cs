/*
 * Provides event UI helpers: one lays out the text area of a reward dialog, and the others animate
 * a number toward a target over time. CountValue holds the animation state. Each frame the caller
 * passes it by reference to CountValueCount or CountValueLerp together with the frame time. The
 * frame time is scaled by the configured FPS, which is fetched once and cached in a static field.
 */
using UnityEngine;

namespace ObneRix.Event {
public static class EventUtility {
	static EventUtility() {
	}

	private static Configure	_configure;
	
	//----------------------->
	// ダイアログのレイアウト調整
	public static void setupRewardDialog(DialogBase dialog) {
		Transform    panel  = null;

		// Each lookup stops the method silently when a child or component is missing; changes
		// already applied stay in place.
		panel = dialog.transform.FindChild("DialogPanel/TextPanel");
		if (null == panel){
			return;
		}

		UIPanel	uiPanel = panel.GetComponent<UIPanel>();
		if (null == uiPanel){
			return;
		}
		uiPanel.transform.localPosition = new Vector3(0f,310f,-10.0f);
		uiPanel.clipRange = new Vector4(0,-290,510,600);

		panel = uiPanel.transform.FindChild("Text");
		if (null == panel){
			return;
		}
		UILabel label = panel.GetComponent<UILabel>();
		if (null == label){
			return;
		}
		label.transform.localPosition = new Vector3(0f,-20.0f,-5f);
	}

	//-----------------------------------------------------------------------------------------
	// 経過時間によるテキスト表示変化処理
	public class CountValue {
		public int target;
		public int value;
		public int deltaValue;
		public float targetTime;
		public float curTime;
		public float progress;
		
		public CountValue( ) {
		}

		// countを0から引数countの数字まで、timeの時間をかけて変化する。
		public void init(int _current, int _target, float _time){
			this.target     = _target;
			this.value      = _current;
			// The duration is stored as an absolute value, so a negative time acts like a positive
			// one.
			this.targetTime = Mathf.Abs(_time);
			this.curTime    = 0 ;
			this.progress   = 0 ;
		}

		/// <summary>
		/// Jumps straight to the finished state, so isEnd reports true afterwards.
		/// </summary>
		public void End() {
			this.value		= this.target;
			this.curTime	= this.targetTime;
			this.progress	= 1.0f;
			return;
		}

		public bool isEnd(){
			return (this.progress >= 1.0f);
		}
	}	// public class CountValue {}

	public static void CountValueCount(ref CountValue count, float dt)
	{
		if (null == _configure){
			_configure = AccessInstance<Configure>.access();
		}
		
		// countを0から引数countで指定した数字まで、timeの時間をかけて変化する。
		// dtは、Time.deltaTimeを使用して下さい。
		float	fps = _configure.FPS;
		// Time advances by dt scaled to a 60 fps base: at FPS 30, dt 0.033 adds about 0.067.
		count.curTime += (dt * (60.0f / fps));

		if( count.curTime > count.targetTime ) { 
			count.curTime = count.targetTime;
		}

		var oldValue    = count.value;
		// A zero duration completes at once. Example: with target 100, targetTime 2 and curTime
		// 0.5, progress is 0.25 and value becomes 25.
		count.progress  = (count.targetTime > 0.0f) ?
			Mathf.Min(count.curTime / count.targetTime, 1.0f) : 1.0f;

		// The value is taken as a fraction of target, so the starting value given to init does not
		// affect this result.
		count.value     = (int)(count.target * count.progress);
		count.deltaValue = count.value - oldValue;

	}

	//-----------------------------------------------------------------------------------------
	// Lerp版
	public static int CountValueLerp(ref CountValue count, float dt)
	{
		if (null == _configure){
			_configure = AccessInstance<Configure>.access();
		}
		// countを0から引数countで指定した数字まで、timeの時間をかけて変化する。
		// dtは、Time.deltaTimeを使用して下さい。
		float	fps = _configure.FPS;
		count.curTime += (dt * (60.0f / fps));

		if( count.curTime > count.targetTime ) { 
			count.curTime = count.targetTime;
		}

		var oldValue = count.value;
		count.progress  = (count.targetTime > 0.0f) ?
			Mathf.Min(count.curTime / count.targetTime, 1.0f) : 1.0f;

		// count.value is not written here; each call interpolates from the value set at init, and
		// deltaValue is measured against that same value.
		var result = (int)Mathf.Lerp(count.value, count.target, count.progress);
		count.deltaValue = result - oldValue;
		return result;
	}	// public static int CountValueLerp( ref CountValue count, float dt ){}

}	// public static class EventUtility {}

} // namespace ObneRix.Event {}
