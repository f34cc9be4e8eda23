/*
 * Shows a coin count, a treasure count and a "step/max" label. Awake wraps the coin and treasure
 * labels in TreasureInfoLabel counters with a time of 0.2, and Update advances both counters every
 * frame. AddMoney and AddTreasure raise the totals and start a counter animation that moves the
 * label to z -80. When the color tween finishes, it calls InitLabelPosition through the receiver
 * to put z back to 0.
 */
using UnityEngine;
using ObneRix;

public class TreasureInfo : MonoBehaviour
{
    /// <summary>
    /// ステップラベル
    /// </summary>
    UILabel stepLabel;
    /// <summary>
    /// コインインフォラベル
    /// </summary>
    TreasureInfoLabel coinLabel = null;
    /// <summary>
    /// 宝インフォラベル
    /// </summary>
    TreasureInfoLabel treasureLabel = null;
    /// <summary>
    /// 現在のコイン所持数
    /// </summary>
    uint coin = 0;
    /// <summary>
    /// 現在の宝所持数
    /// </summary>
    uint treasure = 0;
    /// <summary>
    /// 制限ステップ
    /// </summary>
    int maxStep = 0;
    /// <summary>
    /// 現在のステップ
    /// </summary>
    int step = 1;
    
    /// <summary>
    /// 制限ステップ
    /// </summary>
    public int MaxStep
    {
        get { return maxStep; }
        // This setter rewrites the step label, so Awake must have run first. For example, step 3
        // with max 10 shows "3/10".
        set { maxStep = value; stepLabel.text = step.ToString() + "/" + maxStep.ToString(); }
    }
    /// <summary>
    /// 現在のコイン所持数
    /// </summary>
    public uint Coin
    {
        get { return coin; }
    }
    /// <summary>
    /// 現在の宝所持数
    /// </summary>
    public uint Treasure
    {
        get { return treasure; }
    }
    /// <summary>
    /// 現在のステップ
    /// </summary>
    public int Step
    {
        get { return step; }
    }
    /// <summary>
    /// 表示機能
    /// </summary>
    public bool IsVisible
    {
        get
        {
            return VersionUtility.IsActive(this.gameObject);
        }
        set
        {
            VersionUtility.SetActive(this.gameObject, value);
        }
    }
    /// <summary>
    /// 初期化
    /// </summary>
    public void Awake()
    {
        // The prefab must contain these three child paths, because GetComponent is called directly
        // on each Find result.
        UILabel l = transform.Find("CoinPanel/CoinLabel").GetComponent<UILabel>();
        l.text = (0).ToString();
        coinLabel = new TreasureInfoLabel(l, 0.2f);
        l = transform.Find("TreasurePanel/TreasureLabel").GetComponent<UILabel>();
        l.text = (0).ToString();
        treasureLabel = new TreasureInfoLabel(l, 0.2f);
        stepLabel = transform.Find("StepPanel/StepLabel").GetComponent<UILabel>();
        // This goes through the single-argument override, which adds nothing but starts the
        // label's scale and color tweens.
        coinLabel.AddValue(0);
    }
    void Update()
    {
        if (coinLabel != null)
        {
            coinLabel.CountUpdate();
        }
        if (treasureLabel != null)
        {
            treasureLabel.CountUpdate();
        }
    }

    /// <summary>
    /// コイン加算
    /// </summary>
    /// <param name="value">加算数</param>
    public void AddMoney(uint value)
    {
        // Adding zero returns early, so there is no animation and no sound.
        if (value == 0)
        {
            return;
        }
        coin += value;
        // The string must match the InitLabelPosition method name, since the color tween calls it
        // by name when it finishes.
        coinLabel.AddValue(value, this.gameObject,"InitLabelPosition");
    }
    /// <summary>
    /// 宝加算
    /// </summary>
    /// <param name="value">加算数</param>
    public void AddTreasure(uint value)
    {
        if (value == 0)
        {
            return;
        }
        treasure += value;
        // Only treasure plays a sound; coins do not.
        SoundManager.PlaySE(SoundManager.SEID.get_item_e);
        treasureLabel.AddValue(value, this.gameObject,"InitLabelPosition");
    }
    /// <summary>
    /// ステップ加算
    /// </summary>
    /// <param name="value">加算数</param>
    public void AddStep(int value)
    {
        // Nothing limits step to MaxStep. For example, step 10 with max 10 followed by AddStep(1)
        // shows "11/10".
        step += value;
        stepLabel.text = step.ToString() + "/" + MaxStep.ToString();
    }
    /// <summary>
    /// 値の再セット
    /// </summary>
    /// <param name="c">コイン</param>
    /// <param name="t">宝</param>
    /// <param name="ms">制限ステップ</param>
    /// <param name="s">現在のステップ</param>
    public void SetValue(uint c, uint t, int ms, int s)
    {
        coin = c;
        treasure = t;
        step = s;
        // step is assigned before MaxStep so that the setter writes the new step into the label.
        MaxStep = ms;
        coinLabel.SetValue(coin);
        treasureLabel.SetValue(treasure);
    }
    /// <summary>
    /// z初期化
    /// </summary>
    public void InitLabelPosition()
    {
        if (coinLabel != null)
        {
            // Resetting z to 0 undoes the -80 that the three-argument AddValue sets.
            coinLabel.Position = new Vector3(coinLabel.Position.x, coinLabel.Position.y, 0);
        }
        if (treasureLabel != null)
        {
            treasureLabel.Position = new Vector3(treasureLabel.Position.x, treasureLabel.Position.y, 0);
        }
    }
    /// <summary>
    /// 破棄
    /// </summary>
    public void Destroy()
    {
        // The counter labels are released through DestroyLabel, and only the step label's object
        // is destroyed directly.
        if (coinLabel != null)
        {
            coinLabel.DestroyLabel();
        }
        if (treasureLabel != null)
        {
            treasureLabel.DestroyLabel();
        }
        if (stepLabel != null)
        {
            Destroy(stepLabel.gameObject);
        }
    }
}
/// <summary>
/// A counter label that, on each add or subtract, first snaps its value to the interpolated point.
/// It then sets the new target, restarts the timer and replays the TweenScale and TweenColor found
/// on the label.
/// </summary>
public class TreasureInfoLabel : CounterLabelSimple
{
    TweenScale ts = null;
    TweenColor tc = null;

    /// <summary>
    /// 宝硬貨数TreasureInfo専用ラベル
    /// </summary>
    /// <param name="_label">対象のラベル</param>
    /// <param name="count">時間</param>
    public TreasureInfoLabel(UILabel _label, float count) : base(_label)
    {
        ts = _label.GetComponent<TweenScale>();
        tc = _label.GetComponent<TweenColor>();
        // The time value comes from the caller; TreasureInfo passes 0.2.
        this.time = count;
    }
    /// <summary>
    /// 減算
    /// </summary>
    /// <param name="value">減算する値</param>
    public override void SubValue(uint value)
    {
        if (!isPause)
        {
            if (procTime < time)
            {
                // If paused or if the previous run has finished, now is left unchanged. Otherwise
                // now jumps to the shown point; for example, now 100, to 200 and progress 0.5 give
                // 150, and counting continues from there.
                now = (uint)Mathf.Floor(Mathf.Lerp(now, to, progress));
            }
        }
        // The value is clamped at 0 instead of wrapping the uint; for example, to 30 minus 50
        // gives 0.
        to = (to >= value ? to - value : 0);
        procTime = 0;
        UITweener.Begin<TweenScale>(ts.gameObject, ts.duration);
        UITweener.Begin<TweenColor>(tc.gameObject, tc.duration);
    }

    /// <summary>
    /// 加算
    /// </summary>
    /// <param name="value">加算する値</param>
    public override void AddValue(uint value)
    {
        if (!isPause)
        {
            if (procTime < time)
            {
                now = (uint)Mathf.Floor(Mathf.Lerp(now, to, progress));
            }
        }
        to += value;
        procTime = 0;
        UITweener.Begin<TweenScale>(ts.gameObject, ts.duration);
        UITweener.Begin<TweenColor>(tc.gameObject, tc.duration);
    }
    /// <summary>
    /// 加算
    /// </summary>
    /// <param name="value"></param>
    /// <param name="reciever">シーケンス先のゲームオブジェクト</param>
    /// <param name="funcName">次に呼ぶ関数名</param>
    public void AddValue(uint value,GameObject reciever,string funcName)
    {
        if (!isPause)
        {
            if (procTime < time)
            {
                now = (uint)Mathf.Floor(Mathf.Lerp(now, to, progress));
            }
        }
        to += value;
        procTime = 0;
        UITweener.Begin<TweenScale>(ts.gameObject, ts.duration);
        UITweener.Begin<TweenColor>(tc.gameObject, tc.duration);
        // Each call replaces the receiver and function name on the color tween, so only the latest
        // ones are called.
        tc.eventReceiver = reciever;
        tc.callWhenFinished = funcName;
        // The label is moved to z -80 until InitLabelPosition puts it back to 0.
        Position = new Vector3(Position.x, Position.y, -80);
    }
}
