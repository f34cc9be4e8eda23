/*
 * Creates a MonsterAura from a prefab when initialized and attaches it under this object.
 * ReqAuraEffect then sets the aura from a monster's attribute and rarity, or ends the effect when
 * given null. ReqAuraEffect always returns true.
 */
using UnityEngine;

public class SummonTopicMonsterAura : InitializedObjectBase
{
	/*================================================================================================*/
	MonsterAura monsterAura = null;
	
	
	/*================================================================================================*/
	public bool ReqAuraEffect(MonsterData.Info mInfo)
	{
		if(mInfo != null)
		{
			// The aura can be missing if the prefab has no MonsterAura component, and then a
			// non-null request does nothing.
			if ( monsterAura != null )
			{
				monsterAura.SetAuraEffect( (int)mInfo.attribute, mInfo.rare );
			}
		}
		else // 空なら切る.
		{
			monsterAura.ExitEffect();
		}
		
		return true;
	}
	
	/*================================================================================================*/
	protected override void InitializeObject()
	{
		GameObject auraObj = Singleton<ResourceManager>.GetInstance().CreateObject("Prefabs/Object/MonsterDetail/", "MonsterAura");
		// Sets the layer on the aura's root object only.
		auraObj.layer = gameObject.layer;
		monsterAura = auraObj.GetComponent<MonsterAura>();
		if( monsterAura )
		{
			// Setting the parent keeps the world pose, so the prefab's local position, scale and
			// rotation are saved and reapplied relative to this object.
			Vector3 oldPos = monsterAura.transform.localPosition;
			Vector3 oldScale = monsterAura.transform.localScale;
			Quaternion oldRot = monsterAura.transform.localRotation;
			monsterAura.transform.parent = transform;
			monsterAura.transform.localPosition = oldPos;
			monsterAura.transform.localScale = oldScale ;
			monsterAura.transform.localRotation = oldRot;
		}
	}
}
