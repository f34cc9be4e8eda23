/*
 * Animates a horizontal gauge by scaling a sliced sprite's x-scale from a start value toward a
 * target value over 0.85 seconds, rather than through the base class's filled sprite. SetValue
 * empties the bar and starts a fill up to the given value. AddValue and SubValue first settle the
 * partly animated value, then move the target within 0 to max and restart the timer. Each
 * GuageUpdate call advances the timer by Time.deltaTime and applies the interpolated scale.
 * nowLong, toLong and maxLong are shared by all of these methods, and defaultScale.x is the scale
 * of a full bar.
 */
using UnityEngine;
public class AttackGuageCoop : HpGuage
{
	protected UISlicedSprite slicedSsprite;
	/// <summary>
	/// Value the current animation starts from; toLong is the value it moves to, and maxLong is the
	/// value of a full bar.
	/// </summary>
	protected ulong nowLong;
	protected ulong maxLong;
	protected ulong toLong;
	/// <summary>
	/// Scale of a full bar; only x is multiplied by the fill ratio, while y and z are kept.
	/// </summary>
	protected Vector3 defaultScale = Vector3.zero;
	/// <summary>
	/// The base is given a null sprite, so trn is pointed at the sliced sprite's transform and all
	/// positioning and scaling act on it.
	/// </summary>
	public AttackGuageCoop(UISlicedSprite _sprite, Vector3 _pos, Vector3 _scale) : base(null, _pos, _scale, UIFilledSprite.FillDirection.Horizontal, 1f, false)
	{
		this.slicedSsprite = _sprite;
		this.trn = this.slicedSsprite.transform;
		this.defaultScale = _scale;
		this.trn.localPosition = _pos;
		this.trn.localScale = _scale;
	}
	public override void GuageUpdate()
	{
		if (!this.isPause && this.procTime < this.time)
		{
			this.procTime += Time.deltaTime;
			this.progress = Mathf.Min(this.procTime / this.time, 1f);
			// A zero maximum would divide by zero, so the bar is drawn empty instead.
			if (this.maxLong == 0uL)
			{
				this.SetScale(new Vector3(0f, this.defaultScale.y, this.defaultScale.z));
			}
			else
			{
				// Example: now 200, target 600, max 1000 at progress 0.5 gives Lerp(0.2, 0.6, 0.5)
				// = 0.4, so x = 0.4 × defaultScale.x.
				this.SetScale(new Vector3(this.defaultScale.x * Mathf.Lerp((float)this.nowLong / (float)this.maxLong, (float)this.toLong / (float)this.maxLong, this.progress), this.defaultScale.y, this.defaultScale.z));
			}
			// On completion the target becomes the new start, so later changes animate from there;
			// procTime stays at or above time, so updates stop until a setter restarts the timer.
			if (1f <= this.progress)
			{
				this.nowLong = this.toLong;
				this.progress = 0f;
			}
		}
	}
	public override void SetValue(uint nowLong, uint maxLong)
	{
		// The parameters shadow the fields: the nowLong argument becomes the target, and the
		// animation always starts from zero.
		this.nowLong = 0uL;
		this.maxLong = maxLong;
		this.toLong = (ulong)nowLong;
		this.procTime = 0f;
		this.progress = 0f;
		this.time = 0.85f;
		this.SetScale(new Vector3(0f, this.defaultScale.y, this.defaultScale.z));
	}
	public override void AddValue(ulong value)
	{
		if (!this.isPause && this.procTime < this.time)
		{
			// While an animation is running, its current point is settled before the target moves.
			// If it was moving downward, the bar snaps to the target. Otherwise the interpolated
			// value is kept, e.g. now 100, target 500 at progress 0.5 gives 300.
			if (this.nowLong > this.toLong)
			{
				this.SetFill(Mathf.Lerp((float)this.nowLong / (float)this.maxLong, (float)this.toLong / (float)this.maxLong, 1f));
				this.nowLong = this.toLong;
			}
			else
			{
				this.nowLong = (ulong)Mathf.Floor(Mathf.Lerp((float)this.nowLong, (float)this.toLong, this.progress));
			}
		}
		// The target is capped at maxLong, so the bar never exceeds a full bar.
		this.toLong += value;
		if (this.toLong > this.maxLong)
		{
			this.toLong = this.maxLong;
		}
		// Restarts the 0.85 s animation; GuageUpdate recomputes progress from procTime.
		this.procTime = 0f;
		this.time = 0.85f;
	}
	public override void SubValue(ulong value)
	{
		if (!this.isPause && this.procTime < this.time)
		{
			if (this.nowLong < this.toLong)
			{
				this.SetFill(Mathf.Lerp((float)this.nowLong / (float)this.maxLong, (float)this.toLong / (float)this.maxLong, 1f));
				this.nowLong = this.toLong;
			}
			else
			{
				this.nowLong = (ulong)Mathf.Floor(Mathf.Lerp((float)this.nowLong, (float)this.toLong, this.progress));
			}
		}
		// Clamps at zero instead of letting the unsigned subtraction wrap around.
		if (this.toLong < value)
		{
			this.toLong = 0uL;
		}
		else
		{
			this.toLong -= value;
		}
		this.procTime = 0f;
		this.time = 0.85f;
	}
	public void SetMaxValueAddValue(ulong value, ulong maxValue)
	{
		// Keeps the current fill ratio under the new maximum. Example: target 300 of 1000 gives a
		// ratio of 0.3, so a new max of 2000 makes nowLong 600. With value 100, the gap of 300 is
		// larger, so the target becomes 400 and SubValue(0) restarts the animation.
		this.nowLong = this.toLong;
		float num = 0f;
		if (this.nowLong > 0uL && this.maxLong > 0uL)
		{
			num = (float)this.nowLong / (float)this.maxLong;
		}
		this.maxLong = maxValue;
		this.nowLong = (ulong)((float)this.maxLong * num);
		ulong num2 = this.nowLong - this.toLong;
		if (num2 > value)
		{
			this.toLong += value;
			this.SubValue(0uL);
		}
		else
		{
			this.AddValue(value);
		}
	}
	public void SetDefaultScale(Vector3 _scale)
	{
		this.defaultScale = _scale;
	}
	public override void DestroyGuage()
	{
		// Either sprite may be the one in use; each is destroyed if present, and trn is cleared
		// with it.
		if (this.sprite != null)
		{
			UnityEngine.Object.Destroy(this.sprite.gameObject);
			this.sprite = null;
			this.trn = null;
		}
		if (this.slicedSsprite != null)
		{
			UnityEngine.Object.Destroy(this.slicedSsprite.gameObject);
			this.slicedSsprite = null;
			this.trn = null;
		}
	}
}
