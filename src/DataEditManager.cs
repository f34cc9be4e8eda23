/*
 * Maps a data table name to the static ToJson and Apply of the class that holds that table. A
 * caller can read a table as JSON text and write edited JSON back. The two switches list the same
 * names, so a name read through Search writes back to the same class through Apply, and the lists
 * have to be kept in step.
 */
using UnityEngine;

public class DataEditManager
{
	public static string Search(string name)
	{
		string str = string.Empty;

		// Labels are matched exactly, and some differ from the class they select: "AvatorData"
		// reads AvatarData and "SkillAIData" reads SkillAIList. Unknown names return the empty
		// string.
		switch(name){
		case "AvatorData" :
			str = AvatarData.ToJson();
			break;
		case "MonsterData" :
			str = MonsterData.ToJson();
			break;
		case "SkillData" :
			str = SkillData.ToJson();
			break;
		case "LocalizedData" :
			str = LocalizedData.ToJson();
			break;
		case "EvolutionCombineData" :
			str = EvolutionCombineData.ToJson();
			break;
		case "GachaList" :
			str = GachaList.ToJson();
			break;
		case "GachaTopicMonsterData" :
			str = GachaTopicMonsterData.ToJson();
			break;
		case "UserMonsterData" :
			str = UserMonsterData.ToJson();
			break;
		case "MonsterLevelUpInfo" :
			str = MonsterLevelUpInfo.ToJson();
			break;
		case "MonsterTypeCategoryData" :
			str = MonsterTypeCategoryData.ToJson();
			break;
		case "QuestData" :
			str = QuestData.ToJson();
			break;
		case "EventMonsterBonusData" :
			str = EventMonsterBonusData.ToJson();
			break;
		case "QuestMonsterBonusData" :
			str = QuestMonsterBonusData.ToJson();
			break;
		case "SkillAIData" :
			str = SkillAIList.ToJson();
			break;
		case "TeamSkillConditionData" :
			str = TeamSkillConditionData.ToJson();
			break;
		case "MissionUserConditionData" :
			str = MissionUserConditionData.ToJson();
			break;
		}

		return str;
	}

	public static void Apply(string name, string json)
	{
		// An unknown name does nothing, so the JSON is dropped without any error.
		switch(name){
		case "AvatorData" :
			AvatarData.Apply(json);
			break;
		case "MonsterData" :
			MonsterData.Apply(json);
			break;
		case "SkillData" :
			SkillData.Apply(json);
			break;
		case "LocalizedData" :
			LocalizedData.Apply(json);
			break;
		case "EvolutionCombineData" :
			EvolutionCombineData.Apply(json);
			break;
		case "GachaList" :
			GachaList.Apply(json);
			break;
		case "GachaTopicMonsterData" :
			GachaTopicMonsterData.Apply(json);
			break;
		case "UserMonsterData" :
			UserMonsterData.Apply(json);
			break;
		case "MonsterLevelUpInfo" :
			MonsterLevelUpInfo.Apply(json);
			break;
		case "MonsterTypeCategoryData" :
			MonsterTypeCategoryData.Apply(json);
			break;
		case "QuestData" :
			QuestData.Apply(json);
			break;
		case "EventMonsterBonusData" :
			EventMonsterBonusData.Apply(json);
			break;
		case "QuestMonsterBonusData" :
			QuestMonsterBonusData.Apply(json);
			break;
		case "SkillAIData" :
			SkillAIList.Apply(json);
			break;
		case "TeamSkillConditionData" :
			TeamSkillConditionData.Apply(json);
			break;
		case "MissionUserConditionData" :
			MissionUserConditionData.Apply(json);
			break;
		}
	}

}
