/*
 * Fills the raid defeat result panel. SetBattleInfo writes the loss message and the damage dealt,
 * creates a boss info panel under "Info" and plays the lose animation in one case. It then shows
 * the reward rows and the damage reward line. setTextNode shows or hides one labelled value row
 * under "Reward". The StringBuilder is reused for the damage reward text once the first message is
 * assigned.
 */
using System.Text;
using UnityEngine;

public class AdditionalRaidLose : ComponentBase
{
	// Use this for initialization
	public AdditionalRaidLose(){}

	public void SetBattleInfo(ObneRix.Event.Raid.RaidBossInfo info, ObneRix.Event.Raid.TransitionParam param, bool isRewardFinisherOnly)
	{
		GUIManager guiMng = GUIManager.GetInstance();
		StringBuilder loseMsg = null;
		Transform transform = base.transform;

		//メッセージ
		loseMsg = new StringBuilder();
		UILabel lbl = findObject<UILabel>(transform, "string_damage");
		// Both escape cases put a line first, and a time-up escape adds an extra blank line. Other
		// lose types start directly with the damage line.
		switch(param.loseType)
		{
		case ObneRix.Event.Raid.LoseType.EscapeTimeUp_e:
			loseMsg.AppendLine(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.DialogMainLib, "escapeRaidBoss"));
			loseMsg.Append("\n");
			break;
		case ObneRix.Event.Raid.LoseType.EscapeHp1_e:
			loseMsg.AppendLine(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.DialogMainLib, "escapeHp1"));
			break;
		}
		loseMsg.AppendFormat(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.DialogMainLib, "addDamage"), param.damage);
		lbl.text = loseMsg.ToString();
		
		//討伐Boss情報
		
		Transform infoParent = transform.Find("Info");
		RaidBossInfomation info_prevWork = guiMng.CreateRaidBossInfo(ObneRix.Event.Raid.GetGUIPath("RaidBoss_Information"), transform, infoParent);

		info_prevWork.SetInfo(info);
		setLayer(info_prevWork.gameObject, 11);

		//リザルトエフェクト
		Transform parentAnim = transform.Find("RaidAnime_Lose");
		Animation anim = parentAnim.GetComponent<Animation>();
		if(null != info_prevWork)
		{
			// Example: restHp 250 of maxHp 1000 gives 25, so the animation plays after a time-up
			// escape; in every other case the animation object is hidden.
			double hpR = ((double)info.restHp/(double)info.maxHp)*100.0;
			if(hpR <= 30 && param.loseType == ObneRix.Event.Raid.LoseType.EscapeTimeUp_e)
			{
				anim.Play("Raid_lose_01");
			}
			else{
				VersionUtility.SetActive(parentAnim.gameObject, false);
			}
		}

		//報酬表示
		Transform reward = transform.Find("Reward");
		if(null != reward ){
			setTextNode(reward, "Node_gold"  , "rewardGetGold"    , param.getGold  ,  true);
			setTextNode(reward, "Node_exp"   , "rewardGetExp"     , param.getExp   ,  true);
			// The score and bonus rows appear only when isRewardFinisherOnly is true; the bonus
			// row also needs isEnableMonsterBonus.
			setTextNode(reward, "Node_score" , "rewardGetScore"   , param.getScore , isRewardFinisherOnly);
			setTextNode(reward, "Node_tokkou", "rewardGetBonus"   , param.getMonsterBonusScore, isRewardFinisherOnly && param.isEnableMonsterBonus);
		}

		//ダメージ報酬達成表示
		UILabel rewardDamage = findObject<UILabel>(transform, "string_reward");
		if(null != rewardDamage)
		{
			loseMsg = new StringBuilder();

			// For any other flag value the label gets empty text.
			if(param.damageRewardTextFlag == 1)
			{
				string keystr = null;
				string arg0 = string.Empty;
				if(param.damageRewardInfo != null)
				{
					//報酬アイテムが存在する
					keystr = "damageReward";
					arg0 = param.damageRewardInfo.GetRewardName();
				}
				else
				{
					//報酬アイテムが無い場合
					keystr = "notAchieveDamageReward";
					// Example: 12345 remaining damage is written as "12,345".
					arg0 = param.damageRemaining.ToString("#,0");
				}
				
				if(string.IsNullOrEmpty(keystr) == false)
				{
					string format = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.DialogMainLib, keystr);
					loseMsg.AppendFormat(format, arg0);
				}
			}
			rewardDamage.text = loseMsg.ToString();

		}

	}

	private void setTextNode(Transform root, string nodeName, string textKey, uint iValue, bool isEnable)
	{
		// Unsigned values are passed on as int so both overloads share one body.
		setTextNode(root, nodeName, textKey, (int)iValue, isEnable);
	}

	private void setTextNode(Transform root, string nodeName, string textKey, int iValue, bool isEnable)
	{
		Transform tr = (null!=root)?root.Find(nodeName):null;
		if(null == tr)
		{
			return;
		}

		// The active state changes only when it differs, and a disabled row returns before its
		// labels are written.
		if(VersionUtility.IsActive(tr.gameObject) != isEnable)
		{
			VersionUtility.SetActive(tr.gameObject, isEnable);
		}

		if(false == isEnable)
		{
			return;
		}

		UILabel lbl = findObject<UILabel>(tr, "Label_string");
		if(null != lbl)
		{
			lbl.text = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.EventLib,textKey);
		}

		lbl = findObject<UILabel>(tr, "Label_value");
		if(null != lbl)
		{
			lbl.text = iValue.ToString();
		}
	}
}
