/*
 * Scales the raid boss model uniformly by a localized system parameter that defaults to 1.0.
 */
using UnityEngine;

namespace ObneRix.Event {
	public class RaidBossDisplay : MonsterDisplay
	{
		protected override void onInitScene()
		{
			float scale = LocalizedData.GetSystemParameterFloat(LocalizedData.SYSTEM_PARAM_KEY_RAID_BOSS_DETAIL_SCALE, 1.0f);
			if (null != _model)
			{
				_model.transform.localScale = new Vector3(scale, scale, scale);
			}
		}
	}
}
