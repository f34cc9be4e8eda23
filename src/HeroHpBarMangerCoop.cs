/*
 * Forwards HP and attack values for co-op heroes to per-hero gauges held in caller-supplied lists,
 * all indexed by hero position. Every index-taking method logs an error and returns early on an
 * out-of-range index, and null gauge entries are skipped. Attack gauges are set against the
 * running damage total of all heroes, kept in totalAttackDamage.
 */
using UnityEngine;

public class HeroHpBarMangerCoop {
	private ulong totalAttackDamage;
	public readonly UnityEngine.Color[] GUAGE_COLOR = {
		new Color( 255f / 255, 55f / 255, 75f / 255 ),
		new Color( 30f / 255, 255f / 255, 190f / 255 )
	};
	
	private System.Collections.Generic.List<GameObject> heroCoopList = new System.Collections.Generic.List<GameObject>();
	private System.Collections.Generic.List<HpGuageCoop> hpGuageCoopList = new System.Collections.Generic.List<HpGuageCoop>();
    private System.Collections.Generic.List<AttackGuageCoop> attackGuageCoopList = new System.Collections.Generic.List<AttackGuageCoop>();
	
	public void SetHeroCoopList(System.Collections.Generic.List<GameObject> heroCoopList)
	{
		this.heroCoopList = heroCoopList;
	}
	
	public void SetHpGuageCoopList(System.Collections.Generic.List<HpGuageCoop> hpGuageCoopList)
	{
		this.hpGuageCoopList = hpGuageCoopList;
	}
	
	public void SetAttackGuageCoopList(System.Collections.Generic.List<AttackGuageCoop> attackGuageCoopList)
	{
		this.attackGuageCoopList = attackGuageCoopList;
	}
	
	//ヒーローの表示コントロール。5人目以降は自動的に非表示になる。
	public void SetVisibleHeroHpList(bool flg)
	{
		for (int i = 0; i < heroCoopList.Count; i++)
		{
			if (i >= 4)
			{
				VersionUtility.SetActive(heroCoopList[i], false);
			}
			else
			{
				VersionUtility.SetActive(heroCoopList[i], flg);
			}
		}
	}
	
	/**
		@param index 引数に渡すのは hpGuage[]内の index番目。
	*/
	public void SetValue(int index, uint now, uint max)
	{
		if (index < 0 || hpGuageCoopList.Count <= index)
		{
			Debug.LogError("errHeroHpBarMngCoop SetValue");
			return;
		}
		
		if (hpGuageCoopList[index] != null)
		{
			hpGuageCoopList[index].SetValue(now, max);
			// The colour pair is reapplied on every SetValue, GUAGE_COLOR[0] first and
			// GUAGE_COLOR[1] second.
			hpGuageCoopList[index].SetColor(GUAGE_COLOR[0], GUAGE_COLOR[1]);
		}
	}
	
	public uint GetValue(int index)
	{
		if (index < 0 || hpGuageCoopList.Count <= index)
		{
			Debug.LogError("errHeroHpBarMngCoop GetValue");
			return 0;
		}
		
		if (hpGuageCoopList[index] != null)
		{
			return hpGuageCoopList[index].GetValue();
		}
		
		return 0;
	}
	
	public void AddValue(int index, ulong value)
	{
		if (index < 0 || hpGuageCoopList.Count <= index)
		{
			Debug.LogError("errHeroHpBarMngCoop AddValue");
			return;
		}
		
		if (hpGuageCoopList[index] != null)
		{
			hpGuageCoopList[index].AddValue(value);
		}
	}
	
	public void SubValue(int index, ulong value)
	{
		if (index < 0 || hpGuageCoopList.Count <= index)
		{
			Debug.LogError("errHeroHpBarMngCoop SubValue");
			return;
		}
		
		if (hpGuageCoopList[index] != null)
		{
			hpGuageCoopList[index].SubValue(value);
		}
	}
	
	public void Revival(int index)
	{
		if (index < 0 || hpGuageCoopList.Count <= index)
		{
			Debug.LogError("errHeroHpBarMngCoop Revival");
			return;
		}
		
		if (hpGuageCoopList[index] != null)
		{
			hpGuageCoopList[index].Revival();
		}
	}
	
	public void SetAttackValue(int index, uint now, uint max)
	{
		if (index < 0 || attackGuageCoopList.Count <= index)
		{
			Debug.LogError("errHeroHpBarMngCoop SetAttackValue");
			return;
		}
		
		if (attackGuageCoopList[index] != null)
		{
			attackGuageCoopList[index].SetValue(now, max);
        }
	}
	
	public void AddAttackValue(int index, ulong value)
	{
		if (index < 0 || attackGuageCoopList.Count <= index)
		{
			Debug.LogError("errHeroHpBarMngCoop AddAttackValue");
			return;
		}
		
		// The total only grows on this instance. Each hero's gauge gets the running total plus its
		// own part of this hit: the hitter gets value, the others 0. Example: hero 0 hits for 100,
		// then hero 1 for 50; the second call passes (0, 150) to gauge 0 and (50, 150) to gauge 1.
		totalAttackDamage += value;
		
		// Loops over heroCoopList but indexes attackGuageCoopList, so the attack list must be at
		// least as long as the hero list.
		for (int i = 0; i < heroCoopList.Count; i++)
		{
			if (attackGuageCoopList[i] != null)
			{
				ulong damage = 0;
				if (i == index)
				{
					damage = value;
				}
                attackGuageCoopList[i].SetMaxValueAddValue(damage, totalAttackDamage);	
			}
		}
	}
}
