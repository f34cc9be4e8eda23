using UnityEngine;


/**
 * バトル共通のタイマー用クラス
 */
public class BattleTimer {
	/** タイマーの最大値 */
	private const float TIMER_MAX = 1000f;
	
	private BattleProgress battleProgress;
	
	// タイマーモード
	private bool isTimerMode = false;
	/// <summary>
	/// タイマーモードを利用するか.
	/// </summary>
	/// <value><c>true</c> if is timer mode; otherwise, <c>false</c>.</value>
	public bool IsTimerMode{
		get{return isTimerMode;}
		set{isTimerMode = value;}
	}//
	
	// 離脱モード
	private bool isEscMode = false;
	/// <summary>
	/// 離脱処理モードを利用するかどうか.
	/// </summary>
	/// <value><c>true</c> if is escape mode; otherwise, <c>false</c>.</value>
	public bool IsEscapeMode{
		get{return isEscMode;}
		set{isEscMode = value;}
	}
	
	private bool isPause = false;
	
	// 現在のカウント
	private float timerCount = 0;
	// 最大値
	private float maxTimerCount = 0;
	// 離脱用カウント
	private float escTimerCount = 0;
	// 最大値
	private float escMaxTimerCount = 0;
	// 離脱時の最大値
	private float maxEscTimerCount = 0;
	
	
	// 前回表示した時間（整数のみ）
	int preTimerCount = -1;
	
	// 前回表示した時間（整数のみ）
	int preEscTimerCount = -1;
	
	/**
	 * バトルシーンを設定する.
	 * @param bp シーン
	 */
	public void SetBattleProgress(BattleProgress bp){
		battleProgress = bp;
	}//
	
	/**
	 * 更新する.
	 * @param deltaTime 経過時間
	 */
	public void Update(float deltaTime)
	{
		if(isPause){
			// ポーズ
			return;
		}//
		
		// Hitting zero sends the time-up message and returns early, so in that frame the escape
		// timer does not tick.
		if( isTimerMode ){
			// 時間切れまで考慮する場合
			this.timerCount -= deltaTime;
			if( this.timerCount <= 0 ){
				// 時間切れ
				this.timerCount = 0;
				// The time-up message is sent again every unpaused frame while the count stays at
				// zero.
				sendTimeUp();
				
				SetTimerCount();
				return;
			}else{
				SetTimerCount();
			}//if
		}//if

		if( isEscMode ){
			// 離脱
			this.escTimerCount -= deltaTime;
			if( this.escTimerCount <= 0 ){
				// 離脱系時間切れ
				this.escTimerCount = 0;
				// The escape message is likewise sent every frame while the escape count stays at
				// zero.
				sendEscape();
			}//if
			SetEscapeTimerCount();
		}//if
	}//public void Update(float deltaTime)
	
	/**
	 * 再生する.
	 */
	public void Play() {
		if( isTimerMode || isEscMode ){
			isPause = false;
			this.SetVisible(true);
		}//if
	}//public void Play() 
	
	/**
	 * 一時停止する.
	 */
	public void Pause(bool isVisible = false) {
		// 一時停止
		isPause = true;
		this.SetVisible(isVisible);
	}//public void Pause(bool isVisible) 
	
	/**
	 * バトルシーンに設定されているバーの最大値を変更する.
	 * @param maxTime 変更後の値
	 */
	public void SetMaxTimerAndReset(float maxTime) {
		// The maximum is capped at TIMER_MAX, so 1500 becomes 1000.
		this.maxTimerCount = ( maxTime < TIMER_MAX )? maxTime : TIMER_MAX;
		this.ResetTimer();
	}//public void SetMaxTimerAndReset(float maxTime) 
	
	/// <summary>
	/// Also unpauses, but the display is not made visible; call Play for that.
	/// </summary>
	public void ResetTimer()
	{
		this.timerCount = this.maxTimerCount;
		isPause = false;
		SetTimerCount();
	}//public void ResetTimer()

	public void ResetEscapeTimer()
	{
		// Uses escMaxTimerCount, which SetMaxEscapeTimer writes.
		this.escTimerCount = this.escMaxTimerCount;
		isPause = false;
		SetEscapeTimerCount();
	}//public void ResetEscapeTimer()

	/**
	 * バトルシーンのバーの値を変更する.
	 * @param timerData 変更後の値
	 */
	public void SetTimer(float timeData) {
		if( timeData > this.maxTimerCount ){
			timeData = this.maxTimerCount;
		}//if
		this.timerCount = timeData;
	}//public void SetTimer(float timeData) 
	
	/**
	 * バトルシーンの離脱バーの値を変更する.
	 * @param timerData 変更後の値
	 */
	public void SetEscapeTimer(float timeData) {

		// A value of zero or less turns escape mode off altogether.
		if(timeData > 0)
		{
			isEscMode = true;
			this.escTimerCount = timeData;
		}
		else
		{
			isEscMode = false;
			this.escTimerCount = 0;
		}
		
	}//public void SetEscapeTimer(float timeData) 
	
	/**
	 * バトルシーンの離脱バーの最大値を変更する.
	 * @param timerData 変更後の値
	 */
	public void SetMaxEscapeTimer(float timeData) {
		this.escMaxTimerCount = timeData;
	}//public void SetMaxEscapeTimer(float timeData) 
	/**
	 * バトルシーンの離脱バーの最大値を取得する.
	 *
	 */
	public float GetMaxEscapeTimer() {
		return this.escMaxTimerCount;
	}//public float GetMaxEscapeTimer() 
	
	/** バトルシーンの離脱バーの値を変更するようにアニメーションを再生する
	 * @param time ディレイ(ミリ秒)
	 */
	public void SetTweenTimer(float time) {
		// タイマーによるアニメーション再生	
		bool animFlag   = (this.timerCount > 10f);
		bool animFlagEx = (this.timerCount > 4f); // 残り4秒から点滅アニメーション開始
		
		battleProgress.SetTweenBattleTimer(time, animFlag, animFlagEx);
	}//

	/**
	 * 現在のタイマー値を取得する.
	 * @return 現在のタイマー値
	 */
	public float GetCurrentTime() {
		return timerCount;
	}//
	
	/**
	 * 現在の離脱タイマー値を取得する.
	 * @return 現在のタイマー値
	 */
	public float GetCurrentEscapeTime() {
		return escTimerCount;
	}//
	
	
	/**
	 * 最大時間を取得する.
	 * @return 最大時間
	 */
	public float GetMaxTime() {
		return maxTimerCount;
	}//
	
	/**
	 * 最大時間を取得する.
	 * @return 最大時間
	 */
	public float GetMaxEscapeTime() {
		return escMaxTimerCount;
	}//
	
	/**
	 * タイマーを設定する.
	 */
	public void SetTimerCount() {
		if( battleProgress == null ){ return; }//

		// タイマーモード
		if( isTimerMode && ((int)timerCount != preTimerCount )){
			preTimerCount = (int)timerCount;
			battleProgress.BattleTimer = preTimerCount;
		}//
	}//public void SetTimerCount()
	
	/**
	 * 離脱タイマーを設定する.
	 */
	public void SetEscapeTimerCount() {
		if( battleProgress == null ){ return; }//

		// 離脱タイマーモード
		if( isEscMode && ((int)escTimerCount != preEscTimerCount )){
			preEscTimerCount = (int)escTimerCount;
			battleProgress.EscapeTimer = preEscTimerCount;
		}//
	}//public void SetEscapeTimerCount()
	
	
	
	/**
	 * タイマー関係を表示状態にする.
	 * @param enable 有効化するかどうか
	 */
	public void SetVisible(bool enable){
		if( battleProgress == null ){ return; }//

		if( isTimerMode ){
			battleProgress.setBattleTimerVisible(enable, (int)timerCount);
			SetTimerCount();
		}else{
			battleProgress.setBattleTimerVisible(false, -1);
		}//
		
		if( isEscMode ){
			battleProgress.setEscapeBattleTimerVisible(enable, (int)escTimerCount);
			SetEscapeTimerCount();
		}else{
			battleProgress.setEscapeBattleTimerVisible(false, -1);
		}//
	}//public void SetVisible(bool enable)
	
	private void sendTimeUp () {
		DRASANEX.ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend((int)DRASANEX.ObnerixCore.ObnerixCoreMessaging.CommandID.Qtkmb,null);
	}//func

	private void sendEscape () {
		DRASANEX.ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend((int)DRASANEX.ObnerixCore.ObnerixCoreMessaging.CommandID.Qtesc,null);
	}//func

}//class
