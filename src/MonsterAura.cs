/*
 * Spawns effect objects as children of this object, chosen by a numeric attribute and a rarity,
 * and removes them again. SetAuraEffect first calls ExitEffect to tear down whatever the previous
 * call created. It then instantiates every effect of the first matching settings entry. The shared
 * effectObjects list is what lets the next call or ExitEffect find and destroy them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MonsterAura :  MonoBehaviour
{
	public enum Attribute
	{
		none = 0,
		earth,
		water,
		fire,
		wind,
		dark,
		light,
		all,
	}

	[Serializable]
	public class EffectSettingData
	{
		public Attribute attribute;
		public int rarityMore;
		public int rarityLess;
		public EffectData[] effectData;

		public EffectSettingData()
		{
			attribute = Attribute.none;
			rarityMore = 0;
			rarityLess = 0;
			effectData = null;
		}
	}

	[Serializable]
	public class EffectData
	{
		public UnityEngine.Object effect;
		public Vector3 offset;

		public EffectData()
		{
			effect = null;
			offset = Vector3.zero;
		}
	}
	
	public List<EffectSettingData> settingData;
	private List<GameObject> effectObjects = new List<GameObject>();

	/// <summary>
	/// エフェクト終了
	/// </summary>
	public void ExitEffect()
	{
		// Entries already destroyed elsewhere test as false under Unity's object check and are
		// skipped.
		foreach(GameObject one in effectObjects)
		{
			if(one)
			{
				ParticleSystem ps = one.GetComponent<ParticleSystem>();
				if(ps)
				{
					ps.Clear(true);
				}

				GameObject.Destroy(one);
			}
		}
		
		effectObjects.Clear();
	}

	/// <summary>
	/// エフェクトの取得、表示
	/// </summary>
	public void SetAuraEffect(int attribute, int rarity)
	{
		ExitEffect();
		var rm = Singleton<ResourceManager>.GetInstance();

		if(null != settingData && 0 < settingData.Count)
		{
			// The first entry wins if its attribute equals the given number and its range
			// rarityMore..rarityLess holds the rarity, both ends inclusive; with rarityMore 3 and
			// rarityLess 5, rarities 3, 4 and 5 match.
			EffectSettingData curData = settingData.Find(obj => ((int)obj.attribute == attribute) && (rarity >= obj.rarityMore) && !(rarity > obj.rarityLess));
			if((curData != null) && (curData.effectData != null) && (0 < curData.effectData.Length))
			{
				foreach (EffectData one in curData.effectData)
				{
					if(null != one && null != one.effect)
					{
						GameObject effectObj = rm.CreateObject(one.effect);
						
						if(effectObj)
						{
							// Assigning the parent keeps the world pose, so the instantiated local
							// values are saved here and reapplied relative to this object, with
							// the entry's offset added to the position.
							Vector3 position = effectObj.transform.localPosition;
							Vector3 localScale = effectObj.transform.localScale;
							Quaternion rotation = effectObj.transform.localRotation;
							
							effectObj.transform.parent = gameObject.transform;
							effectObj.layer = gameObject.transform.root.gameObject.layer;
							effectObj.transform.localPosition = position + one.offset;
							effectObj.transform.localScale = localScale;
							effectObj.transform.localRotation = rotation;
							
							effectObjects.Add(effectObj);
						}
					}
				}
			}
		}
	}
}
