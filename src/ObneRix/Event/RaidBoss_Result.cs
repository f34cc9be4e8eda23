/*
 * Fills a prefab window with a finished raid boss's name, level, remaining HP and a placeholder
 * time, builds a monster frame from the monster id, and switches on a win or lose banner.
 */
using UnityEngine;
using ObneRix.Event;
using static ObneRix.Event.Raid;


namespace ObneRix.Event {
	public class RaidBoss_Result : PrefabWindowBase
	{
		public void SetBossInfo(RaidBossInfo info)
		{
			UILabel		nameLabel		= getWidget<UILabel>("name");
			UILabel		hpLabel			= getWidget<UILabel>("hp");
			UILabel		levelLabel		= getWidget<UILabel>("level");
			UILabel		timeLabel		= getWidget<UILabel>("time");

			nameLabel.text				= info.BossName;
			levelLabel.text				= info.level.ToString();
			Utility.SetLabelCommaSeparatedNumString(hpLabel, info.restHp, 144, null);
			// Fits the name label into a width of 480.
			Utility.AdjustTextWidth( nameLabel, 480.0f );
			timeLabel.text				= "--:--:--";

			MonsterFrame monsterFrame = PrefabWindowBase._guiMng.CreateMonsterFrame<MonsterFrame>(this.transform, this.transform.Find("MonsterFrame"));
			if (null != monsterFrame)
			{
				MonsterData.Info monsterInfo = MonsterData.GetMonster(info.monsterId);

				monsterFrame.ActiveButton = false;
				// The attribute falls back to 0 when no monster data exists for the id.
				monsterFrame.SetIdAndAttribute((int)info.monsterId, ((null == monsterInfo) ? 0 : monsterInfo.attribute), 0, 0);
			}

			Transform resultObject;
			// A restHp of 0 counts as a win; any positive HP shows the lose string.
			if (0 >= info.restHp)
			{
				resultObject = this.findObject<Transform>("Result_string_win");
			}
			else
			{
				resultObject = this.findObject<Transform>("Result_string_lose");
			}
			if(null != resultObject)
			{
				VersionUtility.SetActive(resultObject.gameObject, true);
			}
		}

		protected override void awakeWindow() {

		}
		protected override void updateWindow() {

		}
	}
}
