/*
 * Animates a hero's HP label as "current/max", easing the shown number from a committed value
 * toward a target over one or two seconds and tinting it by health ratio. SetValue snaps both
 * values at once; SubValue, AddValue and Revival move the target and restart the timer. The owner
 * must call CountUpdate every frame to advance the tween and refresh the colour. Awake must run
 * before any call that writes the label.
 */
using UnityEngine;

public class HeroHpCounter : MonoBehaviour
{
	private const int COUNT_TIME = 1;
	private const int REVIVAL_TIME = 2;

	// 回復してから色を戻すまでの時間
	private const float RECOVARY_AFTER = 1.5f;

	/// <summary> ポーズフラグ </summary>
	private bool isPause = false;

	/// <summary>
	/// HPのラベル
	/// </summary>
	private UILabel label;
	/// <summary> 表示HP </summary>
	private uint disp = 0;
	/// <summary> 現在の値 </summary>
	private uint now = 0;
	/// <summary> 最大値 </summary>
	private uint max = 0;
	/// <summary> 目標値 </summary>
	private uint to = 0;
	/// <summary> 経過時間 </summary>
	private float procTime = 0;
	/// <summary> 進行度 </summary>
	private float progress = 0;
	private float time = COUNT_TIME;

	public Color normalColor = Color.white;
	public Color cautionColor = Color.white;
	public Color warningColor = Color.white;
	public Color recoveryColor = Color.white;

	/// <summary> 回復後経過時間 </summary>
	private float afterTime = 0;
	/// <summary> 回復しているか </summary>
	private bool isRecovary = false;

	/// <summary>
	/// ポジション
	/// </summary>
	public Vector3 Position
	{
		set
		{
			transform.localPosition = value;
		}
		get
		{
			return transform.localPosition;
		}
	}

	/// <summary>
	/// スケール
	/// </summary>
	public Vector3 Scale
	{
		set
		{
			transform.localScale = value;
		}
		get
		{
			return transform.localScale;
		}
	}

	void Awake()
	{
		label = GetComponentInChildren<UILabel>();
	}

	/// <summary>
	/// 演出更新
	/// </summary>
	public void CountUpdate()
	{
		if( !isPause && procTime < time )
		{
			procTime += Time.deltaTime;
			progress = Mathf.Min( procTime / time, 1.0f );
			// Example: now 100, to 40, progress 0.5 gives Lerp 70, so the label shows "70/max".
			disp = (uint)(Mathf.Floor( Mathf.Lerp( now, to, progress )));
			label.text = disp + "/" + max;
			if( 1.0f <= progress )
			{
				// Once finished, procTime stays at or above time, so this branch is skipped until
				// a change resets procTime.
				now = to;//無駄な処理を減らすために演出完了時に補正
				progress = 0.0f;
			}
		}

		SetLabelColor();
	}

	/// <summary>
	/// パラメータセット
	/// </summary>
	public void SetValue( uint now, uint max )
	{
		this.now = now;
		this.max = max;

		disp = now;
		to = now;

		procTime = 0.0f;
		progress = 0.0f;

		time = COUNT_TIME;
		label.text = now + "/" + max;
	}

	/// <summary>
	/// 減らす
	/// </summary>
	public virtual void SubValue( ulong value )
	{
		if( !isPause && procTime < time )
		{
			// Commits the partly shown value as the new start, so an interrupted tween continues
			// from what is on screen instead of jumping.
			now = (uint)(Mathf.Floor( Mathf.Lerp( now, to, progress ) ));//まだ演出中ならここまでのを確定させてから
		}

		to = CommonUtility.SafeUintSubUlong( to, value );

		procTime = 0.0f;
		time = COUNT_TIME;

		// Damage cancels any recovery tint and its hold time, so the health colour returns at
		// once.
		isRecovary = false;
		afterTime = 0;
	}

	/// <summary>
	/// 増やす
	/// </summary>
	public virtual void AddValue( ulong value, bool limitOver = false )
	{
		uint maxValue = max;

		if( !isPause && procTime < time )
		{
			now = (uint)(Mathf.Floor( Mathf.Lerp( now, to, progress ) ));//まだ演出中ならここまでのを確定させてから
		}

		if ( limitOver ) {
			// Example: max 500 lets the target reach 1000.
			maxValue *= 2;//オーバー許可
		}

		to = CommonUtility.SafeUintAddUlong( to, value, maxValue );//最大値を上限とする。

		procTime = 0.0f;
		time = COUNT_TIME;

	}

	/// <summary>
	/// 復活演出
	/// </summary>
	public void Revival()
	{
		to = max;

		procTime = 0.0f;
		time = REVIVAL_TIME;//ちょっと長めに演出
	}

	/// <summary>
	/// 生きているか
	/// </summary>
	public bool IsAlive()
	{
		// Checks the committed value, not the target, so it stays true until a tween down to zero
		// finishes.
		return 0 < now;
	}

	/// <summary>
	/// 表示/非表示を設定
	/// </summary>
	/// <param name="flg">true:表示, false:非表示</param>
	public void SetVisible(bool flg)
	{
		if (label == null)
		{
			return;
		}
		VersionUtility.SetActive(label.gameObject, flg);
	}

	public void SetLabelColor() {
		// Recovery colour is kept while the committed value is below the target and the tween is
		// unfinished.
		if ( now < to && progress < 1) {
			label.color = recoveryColor;
			isRecovary = true;
		}
		else {
			if( isRecovary ) {
				// Keeps the recovery colour for 1.5 seconds after a heal finishes before the
				// health colour returns.
				afterTime = RECOVARY_AFTER;
				isRecovary = false;
			}

			if( 0 <= afterTime ) {
				afterTime -= Time.deltaTime;
			}

			if( 0 < afterTime ) {
				return;
			}
			// Example: disp 25 of max 100 gives 25, which falls in the caution band (above 10, up
			// to 30).
			float calc = (float)disp / (float)max * 100.0f;

			if (calc <= 10) {
				label.color = warningColor;
			}
			else if (10 < calc && calc <= 30) {
				label.color = cautionColor;
			}
			else {
				label.color = normalColor;
			}
		}
	}
}
