/*
 * Shows a "current/max" counter on a UILabel that counts toward a target over time. SubValue,
 * AddValue and Revival set the target and restart the timer. Each CountUpdate call then writes the
 * floored value between now and to, and the caller must run it every frame. SetValue shows a value
 * at once and marks the animation as finished.
 */
using UnityEngine;

public class CounterLabel
{

	protected const int COUNT_TIME = 1;
	private const int REVIVAL_TIME = 2;
	/// <summary>
	/// When true, CountUpdate freezes, and SubValue and AddValue do not fold the shown value into
	/// now.
	/// </summary>
	protected bool						isPause		= false;

	protected UILabel					label;
	protected Transform					trn;

	/// <summary>
	/// now is where the running animation started and becomes to once it finishes. max caps
	/// AddValue and is shown after the slash.
	/// </summary>
	protected uint						now			= 0;
	private   uint						max			= 0;
	protected uint						to			= 0;

	protected float						time		= COUNT_TIME;

	protected float						procTime	= 0f;
	protected float						progress	= 0f;


	public CounterLabel(UILabel _label, Color _color, UILabel.Effect _effect, Color _effectColor)
	{
		label = _label;
		label.color = _color;
		label.effectStyle = _effect;
		label.effectColor = _effectColor;
		trn = label.transform;
	}


	public CounterLabel(UILabel _label)
	{
		label = _label;
		trn = label.transform;
	}


	public Vector3 Position
	{
		set
		{
			trn.localPosition = value;
		}
		get
		{
			return trn.localPosition;
		}
	}

	
	public Vector3 Scale
	{
		set
		{
			trn.localScale = value;
		}
		get
		{
			return trn.localScale;
		}
	}
	
	
	public virtual void CountUpdate()
	{
		if (!isPause)
		{
			if (procTime < time)
			{
				procTime += Time.deltaTime;
				progress = Mathf.Min(procTime / time, 1f);
				// For example, now 100, to 40 and progress 0.5 give Lerp 70, so the label shows
				// "70/max".
				label.text = ((uint)Mathf.Floor(Mathf.Lerp(now, to, progress))) + "/" + max;
				if (1f <= progress)
				{
					now = to;
				}
			}
		}
	}
	
		
	public void SetValue(uint now, uint max)
	{
		this.now		= now;
		this.max		= max;
		this.to			= now;
		// Setting procTime equal to time makes CountUpdate skip until a new change arrives.
		this.procTime	= COUNT_TIME;
		this.progress	= 1f;
		this.time		= COUNT_TIME;
		this.label.text = now + "/" + max;
	}
	
	
	public virtual void SubValue(uint value)
	{
		if (!isPause)
		{
			if (procTime < time)
			{
				// Folds the value on screen into now, so the new animation starts from there. For
				// example, 100 to 40 at progress 0.5 gives now = 70.
				now = (uint)Mathf.Floor(Mathf.Lerp(now, to, progress));
			}
		}
		// Stops at 0 instead of wrapping the uint: 30 minus 50 gives 0.
		to = (to >= value) ? to - value : 0;
		this.procTime	= 0f;
		this.time		= COUNT_TIME;
	}
	
	
	public virtual void AddValue(uint value)
	{
		if (!isPause)
		{
			if (procTime < time)
			{
				now = (uint)Mathf.Floor(Mathf.Lerp(now, to, progress));
			}
		}
		to = (max >= to + value) ? to + value : max;
		this.procTime	= 0f;
		this.time		= COUNT_TIME;
	}


	public void Revival()
	{
		to = max;
		procTime = 0f;
		time = REVIVAL_TIME;
	}


	public bool IsAlive()
	{
		// Reads now rather than to, so the counter stays alive until the count actually reaches 0.
		return (0 < now);
	}


	public void DestroyLabel()
	{
		if (label != null)
			Object.Destroy(label.gameObject);
		label = null;
		trn = null;
	}

}
