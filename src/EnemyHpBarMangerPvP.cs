/*
 * Enemy HP display for PvP: one HpGuage plus a HeroHpCounter replace the base class's gauge array,
 * and each overridden value call forwards to both, ignoring index, slot and attr. The base arrays
 * stay null unless the inherited setters are used, so base.DestroyGuage then has nothing to free.
 */
using UnityEngine;

public class EnemyHpBarMangerPvP : EnemyHpBarManger {
	
	private HpGuage guage;
	private UISlicedSprite back;
	
	//--------------- PVP追加 -------------
	
	private HeroHpCounter enemyHpCounter;
	
	// ---------------------------------

	public void SetGuage(HpGuage guage)
	{
		this.guage = guage;
	}
	
	public void SetHpCounter(HeroHpCounter hpCounter)
	{
		enemyHpCounter = hpCounter;
	}
	
	public void SetBackGround(UISlicedSprite back)
	{
		this.back = back;
	}
	
	public override void UpdateGuage()
	{
		if (guage != null)
		{
			guage.GuageUpdate();
		}

		//--------------- PVP追加 ---------------
		if ( enemyHpCounter != null )
		{
			enemyHpCounter.CountUpdate();
		}
		//--------------------------------------
	}
	
	public override void SetValue(int index, uint now, uint max, int slot, uint attr)
	{
		if (guage != null)
		{
			guage.SetValue(now, max);
		}
		
		// ---- PVP追加 -------
		if ( enemyHpCounter != null )
		{
			enemyHpCounter.SetValue(now, max);
		}
		//---------------------
	}

	public override void AddValue(int s, ulong value)
	{
		if (guage != null)
		{
			guage.AddValue(value);
		}
		
		// ---- PVP追加 -------
		if (enemyHpCounter != null)
		{
			enemyHpCounter.AddValue( value, false );
		}
		//---------------------
	}
	
	public override void SubValue(int s, ulong value)
	{
		if (guage != null)
		{
			guage.SubValue(value);
		}
		//---------------------
		if ( enemyHpCounter != null )
		{
			enemyHpCounter.SubValue( value );
		}
		//---------------------
	}

	/// <summary>
	/// Frees any base-class gauges first, then destroys the back sprite's and the counter's
	/// objects; the single gauge is only asked to destroy itself.
	/// </summary>
	public override void DestroyGuage()
	{
		base.DestroyGuage();

		if (guage != null)
		{
			guage.DestroyGuage();
		}
		if (back != null)
		{
			Object.Destroy(back.gameObject);
			back = null;
		}

		guage = null;
		back = null;
		
		if ( enemyHpCounter != null )
		{
			Object.Destroy( enemyHpCounter.gameObject );
			enemyHpCounter = null;
		}
	}
}
