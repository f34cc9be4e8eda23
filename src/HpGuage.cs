/*
 * Animated HP gauges that move a displayed value `now` toward a target `to` over a fixed time, one
 * step per `GuageUpdate` call, usually once per frame using `Time.deltaTime`. The base class
 * drives the fill fraction of a filled sprite. `HpGuageCoop` spreads the value over two sliced
 * sprites: the first covers 0..max and the second covers max..limit, and it animates them in two
 * timed phases. `HpGuageExtend` stretches one sliced sprite horizontally. `SetValue` should come
 * before any update, because `max` is the divisor in every fraction. `AddValue`, `SubValue` and
 * `Revival` retarget and restart the timer, even when an animation is still running.
 */
using System.Linq;
using UnityEngine;

public class HpGuage
{
	//--------------------------------------------------------------------
	// Constant

	protected const float COUNT_TIME = 0.85f;
	protected const float REVIVAL_TIME = 0.85f;
	
	
	protected UIFilledSprite sprite;
	protected Transform trn;
	
	
	// メンバ変数
	protected bool isPause;
	/// <summary>
	/// `now` is the value at the start of the current animation, `to` is the target, and `max` is
	/// the full value.
	/// </summary>
	protected uint	now;
	protected uint	max;
	protected uint	to;
	/// <summary>
	/// `procTime` is the seconds elapsed in the current animation; `progress` is that time as a
	/// fraction from 0 to 1.
	/// </summary>
	protected float	procTime = 0.0f;
	protected float	progress = 0.0f;
	
	/// <summary>
	/// Duration of the current animation; updates only advance while `procTime` is below it.
	/// </summary>
	protected float time = COUNT_TIME;
	
	/// <summary>
	/// With a null sprite, `trn` stays null, so `SetPosition` and `SetScale` do nothing here.
	/// Subclasses pass null and assign `trn` themselves afterwards.
	/// </summary>
	public HpGuage(UIFilledSprite _sprite, Vector3 _pos, Vector3 _scale, UIFilledSprite.FillDirection _dir, float _amount, bool _invert)
	{
		if(_sprite != null)
		{
			this.sprite = _sprite;
			trn = sprite.transform;
			sprite.fillDirection = _dir;
			sprite.fillAmount = _amount;
			sprite.invert = _invert;
		}
		
		
		SetPosition(_pos);
		SetScale(_scale);
	}
	
	public virtual void GuageUpdate()
	{
		if(!isPause)
		{
			// Guage
			if(procTime < time) 
			{
				// Example: now=0, to=50, max=100. After 0.425s, progress is 0.5 and the fill is
				// 0.25.
				procTime += Time.deltaTime;
				progress = Mathf.Min(procTime / time, 1.0f);
				SetFill(Mathf.Lerp((float)now / (float)max, (float)to / (float)max, progress));
				// When finished, `now` snaps to `to`. `procTime` stays at or above `time`, so
				// updates stop until something resets `procTime`.
				if( 1.0f <= progress )
				{
					now = to;
					progress = 0.0f;
				}
			}
		}
	}
	
	public virtual void SetValue(uint now, uint max)
	{
		// `now` starts at 0, so the following updates animate the gauge up from empty to the given
		// value over `COUNT_TIME`.
		this.now = 0;
		this.max = max;
		to = now;
		procTime = 0f;
		progress = 0.0f;
		time = COUNT_TIME;
		SetFill(1.0f);
	}
	
	public uint GetValue()
	{
		// Returns the target, not the value currently shown.
		return to;	
	}
	
	public virtual void AddValue(ulong value)
	{
		if(!isPause)
		{
			// Guage
			if(procTime < time) 
			{
				// 増分が多かった場合
				if(now > to)
				{
					// `now` above `to` means the gauge was falling. The fill snaps to `to/max`,
					// since Lerp at 1.0 returns the end value.
					SetFill(Mathf.Lerp((float)now / (float)max, (float)to / (float)max, 1.0f));
					now = to;
				}
				else
				{
					// Otherwise the shown value is estimated from the current progress and
					// floored, so the new animation starts where the gauge appears to be. Example:
					// now=20, to=60, progress=0.5 gives now=40.
					now = (uint)Mathf.Floor(Mathf.Lerp(now, to, progress));
				}
			}
		}
		
		// `max` is passed as the bound for the sum.
		to = CommonUtility.SafeUintAddUlong(to, value, max);
		// Resetting the timer restarts the animation from the rebased `now` to the new `to`.
		procTime = 0f;
		
		time = COUNT_TIME;
	}
	
	public virtual void SubValue(ulong value)
	{
		if(!isPause)
		{
			// Guage
			if(procTime < time) 
			{
				// `now` below `to` means the gauge was rising, so it snaps to the target instead.
				if(now < to)
				{
					SetFill(Mathf.Lerp((float)now / (float)max, (float)to / (float)max, 1.0f));
					now = to;
				}
				else
				{
					now = (uint)Mathf.Floor(Mathf.Lerp(now, to, progress));
				}
			}
		}
		
		to = CommonUtility.SafeUintSubUlong(to, value);
		procTime = 0f;
		
		time = COUNT_TIME;
	}
	
	public void SetPosition(Vector3 _pos)
	{
		if(trn != null)
		{
			trn.localPosition = _pos;
		}
	}
	
	public void SetScale(Vector3 _scale)
	{
		if(trn != null)
		{
			trn.localScale = _scale;
		}
	}
	
	public void SetFill(float amount)
	{
		if(sprite != null)
		{
			sprite.fillAmount = amount;
		}
	}
	
	/// <summary>
	/// `now` is not rebased here, so the refill animates from the last `now` up to `max`.
	/// </summary>
	public virtual void Revival()
	{
		to = max;
		procTime = 0f;
		
		time = REVIVAL_TIME;
	}
	
	public virtual void DestroyGuage ()
	{
		if(sprite != null)
		{
			GameObject.Destroy(sprite.gameObject);
			sprite = null;
			// Clearing `trn` turns later `SetPosition` and `SetScale` calls into no-ops.
			trn = null;
		}
	}
}

public class HpGuageCoop : HpGuage 
{
	protected UISlicedSprite slicedSsprite;
	protected UISlicedSprite slicedSsprite2;
	protected Transform		trn2;
	
	/// <summary>
	/// Set to `max*2` in `SetValue`; the second tier maps values between `max` and `limit`.
	/// </summary>
	protected uint	limit = 0;
	
	/// <summary>
	/// Shares of `COUNT_TIME` given to each tier. `procGuageTime` counts time within the current
	/// phase only.
	/// </summary>
	protected float		firstTime = 0.0f;
	protected float		secondTime = 0.0f;
	protected float		procGuageTime = 0.0f;
	
	public Phase				phase;
	
	// SPRITEサイズ
	protected Vector3 defaultScale = Vector3.zero;
	
	public HpGuageCoop(UISlicedSprite _sprite, UISlicedSprite _sprite2, Vector3 _pos, Vector3 _scale) : 
		base(null, _pos, _scale, UIFilledSprite.FillDirection.Horizontal, 1.0f, false)
	{
		this.slicedSsprite = _sprite;
		// A null sliced sprite would throw here. The second sprite starts at zero scale, which
		// hides it.
		trn = slicedSsprite.transform;
		
		this.slicedSsprite2 = _sprite2;
		trn2 = slicedSsprite2.transform;
		
		defaultScale = _scale;
		
		trn.localPosition = _pos;
		trn.localScale = _scale;
		
		trn2.localPosition = _pos;
		trn2.localScale = Vector3.zero;
	}
	
	// Update
	public override void GuageUpdate()
	{
		// GUAGE制御
		if(!isPause)
		{
			if(procTime < time) 
			{
				procTime += Time.deltaTime;
				procGuageTime += Time.deltaTime;
				
				if(phase == Phase.first_e)
				{
					progress = Mathf.Min(procGuageTime / firstTime, 1.0f);
					if(procTime >= time)
					{
						// Forcing completion when the total time has run out keeps float rounding
						// from leaving a phase unfinished.
						progress = 1.0f;
					}
					
					if(max == 0.0f)
					{
						trn.localScale = new Vector3(1.0f, 1.0f, 1.0f);
					}
					else
					{
						// `now` and `to` are clamped to `max`, so this sprite stays full while the
						// value is above `max`.
						trn.localScale = new Vector3(
							defaultScale.x * Mathf.Lerp((float)((now <= max) ? now : max) / (float)max, (float)((to <= max) ? to : max) / (float)max, progress), 
							defaultScale.y, 
							defaultScale.z);
					}
					
					if( 1.0f <= progress )
					{
						// The phase timer resets so the second phase measures its own
						// `secondTime`.
						procGuageTime = 0.0f;
						phase = Phase.second_e;
					}
				}
				else if(phase == Phase.second_e)
				{
					progress = Mathf.Min(procGuageTime / secondTime, 1.0f);
					if(procTime >= time)
					{
						progress = 1.0f;
					}
					
					
					if(max == 0.0f)
					{
						trn2.localScale = new Vector3(1.0f, 1.0f, 1.0f);
					}
					else
					{
						// Example: max=100, limit=200, to=150 gives width 0.5×`defaultScale.x`.
						trn2.localScale = new Vector3(
							defaultScale.x * Mathf.Lerp((float)((now >= max) ? now - max : 0.0f) / (float)(limit - max), (float)((to >= max) ? to - max : 0.0f) / (float)(limit - max), progress), 
							defaultScale.y,
							defaultScale.z);
					}
				
					if( 1.0f <= progress )
					{
						procGuageTime = 0.0f;
						phase = Phase.first_e;
					}
				}
				
				
				// After the total time, the value settles regardless of which phase ran last.
				if( procTime >= time )
				{
					now = to;
					progress = 0.0f;
				}
			}
		}
	}
	
	public override void SetValue(uint now, uint max)
	{
		base.SetValue (now, max);
		
		limit = max * 2;
		
		firstTime = 0.0f;
		secondTime = 0.0f;
		procGuageTime = 0.0f;
		phase = Phase.first_e;
	}
	
	public override void AddValue(ulong value) 
	{
		if(!isPause)
		{
			// GUAGE制御
			if(procTime < time) 
			{
				// 増分が多かった場合
				if(now > to)
				{
					now = to;
					trn.localScale = new Vector3(
							defaultScale.x * Mathf.Lerp((float)((now <= max) ? now : max) / (float)max, (float)((to <= max) ? to : max) / (float)max, 1.0f), 
							defaultScale.y, 
							defaultScale.z);
					trn2.localScale = new Vector3(
							defaultScale.x * Mathf.Lerp((float)((now >= max) ? now - max : 0) / (float)(limit - max), (float)((to >= max) ? to - max : 0) / (float)(limit - max), 1.0f), 
							defaultScale.y, 
							defaultScale.z);
				}
				else
				{
					float ratio = 0.0f;
					
					if(phase == Phase.first_e)
					{
						// In the first phase, `ratio*progress` is the fraction of the whole move
						// completed so far.
						ratio = firstTime / COUNT_TIME;
						now = (uint)Mathf.Floor(Mathf.Lerp(now, to, ratio * progress));
					}
					else if(phase == Phase.second_e)
					{
						ratio = secondTime / COUNT_TIME;
						// The second phase begins after the first tier's share, 1−ratio, is done.
						// Example: ratio 0.4 at progress 0.5 gives 0.8.
						now = (uint)Mathf.Floor(Mathf.Lerp(now, to, 1.0f - ratio + ratio * progress));
					}
				}
			}
			
		}
		
		to = CommonUtility.SafeUintAddUlong(to, value, limit);
		procTime = 0; 
		procGuageTime = 0.0f;
		
		// 二段へ
		uint firstAmount = (now >= max) ? 0 : max - now;
		uint secondAmount = (to >= max) ? (uint)(to - max) : 0;
		
		time = 0.0f;
		// If both amounts are zero, `time` stays 0 and no animation runs.
		if(firstAmount + secondAmount > 0)
		{
			firstTime = COUNT_TIME * ((float)firstAmount / (float)(firstAmount + secondAmount)); 
			secondTime = COUNT_TIME * ((float)secondAmount / (float)(firstAmount + secondAmount));
			
			phase = (firstTime > 0) ? Phase.first_e : Phase.second_e;
			
			time = COUNT_TIME;
		}
	}
	
	public override void SubValue(ulong value) 
	{
		if(!isPause)
		{
			// GUAGE制御
			if(procTime < time) 
			{
				// 減分が多かった場合
				if(now < to)
				{
					now = to;
					trn.localScale = new Vector3(
							defaultScale.x * Mathf.Lerp((float)((now <= max) ? now : max) / (float)max, (float)((to <= max) ? to : max) / (float)max, 1.0f), 
							defaultScale.y, 
							defaultScale.z);
					trn2.localScale = new Vector3(
							defaultScale.x * Mathf.Lerp((float)((now >= max) ? now - max : 0.0f) / (float)(limit - max), (float)((to >= max) ? to - max : 0.0f) / (float)(limit - max), 1.0f), 
							defaultScale.y, 
							defaultScale.z);
				}
				else
				{
					float ratio = 0.0f;
						
					// 二段から
					if(phase == Phase.first_e)
					{
						ratio = firstTime / COUNT_TIME;
						// A drop empties the second tier first, so the first phase starts after
						// the second tier's share.
						now = (uint)Mathf.Floor(Mathf.Lerp(now, to, 1.0f - ratio + ratio * progress));
					}
					else if(phase == Phase.second_e)
					{
						ratio = secondTime / COUNT_TIME;
						now = (uint)Mathf.Floor(Mathf.Lerp(now, to, ratio * progress));
					}
				}
			}
		}
		
		to = CommonUtility.SafeUintSubUlong(to, value);
		procTime = 0;
		procGuageTime = 0.0f;
		
		// 二段へ
		uint firstAmount = (to >= max) ? 0 : max - to;
		uint secondAmount = (now >= max) ? (uint)(now - max) : 0;
		
		time = 0.0f;
		if(firstAmount + secondAmount > 0)
		{
			firstTime = COUNT_TIME * ((float)firstAmount / (float)(firstAmount + secondAmount)); 
			secondTime = COUNT_TIME * ((float)secondAmount / (float)(firstAmount + secondAmount));
			
			// Drops start in the second phase unless nothing lies above `max`.
			phase = (secondTime > 0) ? Phase.second_e : Phase.first_e;
			
			time = COUNT_TIME;
		}
	}
	
	public override void Revival()
	{
		to = max;
		procTime = 0f;
		procGuageTime = 0.0f;
		
		// The whole refill time goes to the first tier; the second tier is not animated.
		firstTime = REVIVAL_TIME;
		secondTime = 0;
		phase = Phase.first_e;
		
		time = REVIVAL_TIME;
	}
	
	public void SetDefaultScale(Vector3 _scale)
	{
		defaultScale = _scale;
	}
	
	public void SetColor(Color color, Color color2)
	{
		if(slicedSsprite != null)
		{
			slicedSsprite.color = color;
		}
		
		if(slicedSsprite2 != null)
		{
			slicedSsprite2.color = color2;
		}
	}
	
	public override void DestroyGuage ()
	{
		if(sprite != null)
		{
			GameObject.Destroy(sprite.gameObject);
			sprite = null;
			trn = null;
		}
		
		if(slicedSsprite != null)
		{
			GameObject.Destroy(slicedSsprite.gameObject);
			slicedSsprite = null;
			trn = null;
		}
		
		if(slicedSsprite2 != null)
		{
			GameObject.Destroy(slicedSsprite2.gameObject);
			slicedSsprite2 = null;
			trn2 = null;
		}
	}

	/// <summary>
	/// `first_e` animates the 0..max sprite; `second_e` animates the max..limit sprite.
	/// </summary>
	public enum Phase
	{
		first_e,
		second_e,
	}
}

/// <summary>
/// A single sliced sprite whose x-scale is `defaultScale.x` times `now/max`.
/// </summary>
public class HpGuageExtend : HpGuage 
{
	protected UISlicedSprite slicedSsprite;
	
	public bool active = false;
	
	// SPRITEサイズ
	protected Vector3 defaultScale = Vector3.zero;
	
	public HpGuageExtend(UISlicedSprite _sprite, Vector3 _pos, Vector3 _scale) : 
		base(null, _pos, _scale, UIFilledSprite.FillDirection.Horizontal, 1.0f, false)
	{
		this.slicedSsprite = _sprite;
		// `trn` is assigned after the base constructor, so the position and scale calls below take
		// effect.
		trn = slicedSsprite.transform;
		defaultScale = _scale;
		SetPosition(_pos);
		SetScale(_scale);
	}
	
	public override void GuageUpdate() {
		// GUAGE制御
		if(!isPause)
		{
			if(procTime < time) 
			{
				procTime += Time.deltaTime;
				progress = Mathf.Min(procTime / time, 1.0f);
				
				if(max == 0.0f)
				{
					// With `max` at 0, the sprite is shown at unit scale, not at `defaultScale`.
					SetScale(new Vector3(1.0f, 1.0f, 1.0f));
				}
				else
				{
					SetScale(new Vector3(defaultScale.x * Mathf.Lerp((float)now / (float)max, (float)to / (float)max, progress), defaultScale.y, defaultScale.z));
				}
				if( 1.0f <= progress )
				{
					now = to;
					progress = 0.0f;
				}
			}
		}
	}
	
	public void SetDefaultScale(Vector3 _scale)
	{
		// Only affects the width written by the next update.
		defaultScale = _scale;
	}
	
	public void SetColor(Color color)
	{
		if(slicedSsprite != null)
		{
			slicedSsprite.color = color;
		}
	}
	
	public void SetVisible(bool flg)
	{
		if(slicedSsprite != null)
		{
			VersionUtility.SetActive(slicedSsprite.gameObject, flg);
		}
	}
	
	public override void DestroyGuage ()
	{
		if(sprite != null)
		{
			GameObject.Destroy(sprite.gameObject);
			sprite = null;
			trn = null;
		}
		
		if(slicedSsprite != null)
		{
			GameObject.Destroy(slicedSsprite.gameObject);
			slicedSsprite = null;
			trn = null;
		}
	}
}
