/// <summary>
/// ただ単純に数字を表示し続けるだけのラベル
/// 減らしたり加算したりはアニメーションせずパッと表示数が変わります
/// </summary>
public class CounterLabelSimple : CounterLabel {

	public CounterLabelSimple(UILabel _label)
		: base(_label)
	{
	}

	/// <summary>
	/// Uses the same timed interpolation as the base class, but the label shows only the number,
	/// with no "/max".
	/// </summary>
	public override void CountUpdate()
	{
		if (!isPause)
		{
			if (procTime < time)
			{
				procTime += UnityEngine.Time.deltaTime;
				progress = UnityEngine.Mathf.Min(procTime / time, 1f);
				label.text = ((uint)UnityEngine.Mathf.Floor(UnityEngine.Mathf.Lerp(now, to, progress))).ToString();
				if (1f <= progress)
				{
					now = to;
					// Writes the exact target once the animation is complete.
					label.text = now.ToString();
				}
			}
		}
	}


	/// <summary>
	/// An overload rather than an override. It leaves max untouched and shows the value at once.
	/// </summary>
	public void SetValue(uint now) 
	{
		this.now = now;
		this.to = now;
		this.procTime = COUNT_TIME;
		this.progress = 1f;
		this.time = COUNT_TIME;
		this.label.text = now.ToString();
	}


	public override void SubValue(uint value)
	{
		if (!isPause)
		{
			if (procTime < time)
			{
				now = (uint)UnityEngine.Mathf.Floor(UnityEngine.Mathf.Lerp(now, to, progress));
			}
		}
		// Stops at 0 so the uint cannot wrap.
		to = (to >= value) ? to - value : 0;
		this.procTime = 0f;
		this.time = COUNT_TIME;
	}


	public override void AddValue(uint value)
	{
		if (!isPause)
		{
			if (procTime < time)
			{
				// 送る前のアニメーションがそのままだと
				// 表示数がおかしくなるので
				// 一度表示数を回復させる
				now = (uint)UnityEngine.Mathf.Floor(UnityEngine.Mathf.Lerp(now, to, progress));
			}
		}
		// Unlike the base AddValue, there is no cap at max.
		to = to + value;
		this.procTime = 0f;
		this.time = COUNT_TIME;
	}

}
