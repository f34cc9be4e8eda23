/*
 * Sends a master data name to the matching data class's break method and passes the check list
 * through unchanged. Some names reach a second method on the same class, such as
 * GachaListRewardInfo on GachaList and StageInfo on MissionData. A name with no case falls through
 * the switch, and nothing happens.
 */
using UnityEngine;
using System.Collections.Generic;

public class MasterDataBreaker : MonoBehaviour
{
	public void BreakMasterData(string name, Dictionary<string, bool> checkList)
	{
		// Matching is exact and case-sensitive, so the caller's name must equal a case label
		// character for character.
		switch (name)
		{
		case "Avator":
			AvatarData.BreakData(checkList);
			break;
		case "Localize":
			LocalizedData.BreakData(checkList);
			break;
		case "MonsterInfo":
			MonsterData.BreakData(checkList);
			break;
		case "Skill":
			SkillData.BreakData(checkList);
			break;
		case "SkillAI":
			SkillAIList.BreakData(checkList);
			break;
		case "Evolution":
			EvolutionCombineData.BreakData(checkList);
			break;
		case "GachaTopic":
			GachaTopicMonsterData.BreakData(checkList);
			break;
		case "GachaList":
			GachaList.BreakData(checkList);
			break;
		case "GachaListRewardInfo":
			GachaList.BreakRewardInfo(checkList);
			break;
		case "MissionInfo":
			MissionData.BreakData(checkList);
			break;
		case "StageInfo":
			MissionData.BreakStageList(checkList);
			break;
		case "MonsterLevelUpInfo":
			MonsterLevelUpInfo.BreakData(checkList);
			break;
		case "QuestData":
			QuestData.BreakData(checkList);
			break;
		case "QuestInfo":
			QuestData.BreakQuestInfo(checkList);
			break;
		case "EventMonsterBonus":
			EventMonsterBonusData.BreakData(checkList);
			break;
		}
	}
}
