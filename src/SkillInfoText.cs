/*
 * Builds a skill's description text from its information template. Values from SkillData.Info are
 * turned into a dictionary of placeholder keys and localized words, and TextConvert.Convert fills
 * the template from that dictionary. The normal and coop entry points differ only in which random
 * value feeds the dictionary. All localized lookups here use text group 1300.
 */
using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// スキル説明文を作成するためのクラス
/// </summary>
public class SkillInfoText	{
	/// <summary>
	/// 引数のスキルデータから、説明文を作成して返す
	/// </summary>
	/// <returns>The skill info text.</returns>
	/// <param name="info">Info.</param>
	
	public static string CreateSkillInfoText(SkillData.Info info)
	{
		string infoString = info.InfomationStr;

		// A skill with no template is logged with its name and first effect type and gets an empty
		// description, so the caller never receives null.
		if(string.IsNullOrEmpty(infoString) == true){
			Debug.LogError(
				string.Format("SkillName = {0} : effectType1 = {1}", 
					info.Name, info.effectType1));

			return string.Empty; 
		}
		
		Dictionary<string, string> list = CreateDictinary(info, false, false);
		
		return TextConvert.Convert(infoString, list);
	}

	/// <summary>
	/// 引数のスキルデータから、協力用説明文を作成して返す
	/// </summary>
	/// <returns>The skill info text.</returns>
	/// <param name="info">Info.</param>
	
	public static string CreateSkillInfoTextCoop(SkillData.Info info, bool isEnemy)
	{
		string infoString = info.InfomationStr;
		
		if(string.IsNullOrEmpty(infoString) == true){
			Debug.LogError(
				string.Format("SkillName = {0} : effectType1 = {1}", 
					info.Name, info.effectType1));
			
			return string.Empty; 
		}

		// Coop text uses the same template as the normal text; only the random value that
		// CreateDictinary picks differs.
		Dictionary<string, string> list = CreateDictinary(info, true, isEnemy);
		return TextConvert.Convert(infoString, list);

	}

	/// <summary>
	/// スキルデータを、説明文の表示形式に沿ったDictionaryに変換する
	/// </summary>
	/// <returns>The dictinary.</returns>
	/// <param name="info">Info.</param>
	private static Dictionary<string, string> CreateDictinary(SkillData.Info info, bool useCoop, bool isEnemy)
	{
		Dictionary<string, string> list = new Dictionary<string, string>();
		string tempStr = string.Empty;

		// Group id passed to every LocalizedData.GetText call in this method.
		int id = 1300;
		float randam = info.effectRandom1;
		int param1_2 = info.effectParam1_2;
		int param1_3 = info.effectParam1_3;

		
		// In coop, the enemy or hero random value replaces effectRandom1 for all random-based keys
		// below; param1_2 and param1_3 stay the same.
		if (useCoop)
		{
			if (isEnemy)
			{
				randam = info.effectRandom1CoopEnemy;
			}
			else
			{
				randam = info.effectRandom1CoopHero;
			}
		}

		// tempStr keeps the target key until the param1_1 fallback below reads it, so the target
		// lookup must stay before that fallback and before tempStr is reused for the status key.
		tempStr = GetTargetKey(info.target);
		if(string.IsNullOrEmpty(tempStr) == false){
			list.Add("target", LocalizedData.GetText(id, tempStr, false));
		}

		string param1_1;
		// effectParam1_4 is an attribute mask; 0 or no enabled attribute gives an empty string.
		param1_1 = CreateLocalizedAttr(info.effectParam1_4);

		if(string.IsNullOrEmpty(param1_1) == false){
			list.Add("param1_1", param1_1);
		}
		else{
			// With no attribute text, param1_1 falls back to the same localized target text; if
			// the target is unknown, neither key is added.
			if(string.IsNullOrEmpty(tempStr) == false){
				list.Add("param1_1", LocalizedData.GetText(id, tempStr, false));
			}
		}

		// Status codes outside GetStatusKey's cases give an empty key, so "param1_2" is left out.
		tempStr = GetStatusKey(param1_2);
		if(string.IsNullOrEmpty(tempStr) == false){
			list.Add("param1_2", LocalizedData.GetText(id, tempStr, false));
		}

		// A random value of exactly 0 gives no sign key, so "sign" is omitted.
		tempStr = GetSignKey(randam);
		if(string.IsNullOrEmpty(tempStr) == false){
			list.Add("sign", LocalizedData.GetText(id, tempStr, false));
		}

		list.Add("random", randam.ToString());
		list.Add("random2", (randam * 2).ToString());

		float magni;
		// Turns a percentage into a multiplier: randam 20 gives 1.2, and randam -30 gives 0.7.
		magni = (randam / 100)	+ 1;
		list.Add("random_magni", magni.ToString());

		// Same multiplier for the doubled value: 20 gives 1.4, and -30 gives 0.4.
		magni = ((randam * 2)  / 100) + 1;

		list.Add("random_magni2", magni.ToString());

		list.Add("param1_3", param1_3.ToString());

		string str;
		// "drop" and "turn" are both always added, one of them empty, so a template may reference
		// either key; for example, param1_3 = 3 on a turn-type skill gives turn = "3" plus the
		// localized turn word and drop = "".
		if(SkillData.CheckTurnType(info.skillId))
		{
			str = LocalizedData.GetText(id, LocalizedData.COMMON_KEY_KIND_DROP, false);
			list.Add("drop", param1_3.ToString() + str);
			list.Add("turn", string.Empty);
		}
		else
		{
			str = LocalizedData.GetText(id, LocalizedData.COMMON_KEY_KIND_TURN, false);
			list.Add("drop", string.Empty);
			list.Add("turn", param1_3.ToString() + str);
		}

		// Matches codes 10 to 15, the second set of cases in GetStatusKey, which share their
		// status words with 1 to 6 and add a percent sign.
		if(9 < param1_2 && param1_2 < 16) //状態異常系
		{
			list.Add("per", "%");
		}
		
		return list;
	}

	/// <summary>
	/// 文字列のキーを取得する
	/// </summary>
	/// <returns>The target key.</returns>
	/// <param name="target">Target.</param>
	private static string GetTargetKey(int target){
		string str = string.Empty;
		// Target codes 1 to 4 map to a key; any other code returns an empty string, and the caller
		// then skips the target entries.
		switch(target){
		case 1: str = LocalizedData.COMMON_KEY_TARGET_MY_TEAM; 		break;
		case 2: str = LocalizedData.COMMON_KEY_TARGET_MY; 			break;
		case 3: str = LocalizedData.COMMON_KEY_TARGET_ALL_ENEMY; 	break;
		case 4: str = LocalizedData.COMMON_KEY_TARGET_ENEMY; 		break;
		default:
			break;
		}
		return str;
	}

	/// <summary>
	/// 文字列のキーを取得する
	/// </summary>
	/// <returns>The attr key.</returns>
	/// <param name="effectParam1_1">Effect param1_1.</param>
	private static string GetAttrKey(int effectParam1_1){
		// Maps codes 1 to 7 to attribute keys and any other code to an empty string.
		string str = string.Empty;
		switch(effectParam1_1)
		{
		case 1: str = LocalizedData.COMMON_KEY_ATTR_EARTH; 			break;
		case 2: str = LocalizedData.COMMON_KEY_ATTR_WATER; 			break;
		case 3: str = LocalizedData.COMMON_KEY_ATTR_FIRE; 			break;
		case 4: str = LocalizedData.COMMON_KEY_ATTR_WIND; 			break;
		case 5: str = LocalizedData.COMMON_KEY_ATTR_DARK; 			break;
		case 6: str = LocalizedData.COMMON_KEY_ATTR_LIGHT; 			break;
		case 7: str = LocalizedData.COMMON_KEY_ATTR_ALL; 			break;
		default: break;
		}
		return str;
	}

	/// <summary>
	/// 文字列のキーを取得する
	/// </summary>
	/// <returns>The status key.</returns>
	/// <param name="effectParam1_2">Effect param1_2.</param>
	private static string GetStatusKey(int effectParam1_2){
		string str = string.Empty;
		// Codes 1 to 6 and 10 to 15 pair up on the same status key; 7, 8, 9 and 16 have their own
		// keys; all others return empty.
		switch(effectParam1_2){
		case  1: case 10: str = LocalizedData.COMMON_KEY_PARAM_ATTACK;	break;
		case  2: case 11: str = LocalizedData.COMMON_KEY_PARAM_DEFENCE; break;
		case  3: case 12: str = LocalizedData.COMMON_KEY_PARAM_MAXHP; 	break;
		case  4: case 13: str = LocalizedData.COMMON_KEY_PARAM_AVOID; 	break;
		case  5: case 14: str = LocalizedData.COMMON_KEY_PARAM_HEAL; 	break;
		case  6: case 15: str = LocalizedData.COMMON_KEY_PARAM_HP; 		break;
		case  7: 			str = LocalizedData.COMMON_KEY_PARAM_GETEXP;    break;
		case  8: 			str = LocalizedData.COMMON_KEY_PARAM_GETGOLD;   break;
		case  9: 			str = LocalizedData.COMMON_KEY_PARAM_ITEMDROP;  break;
		case 16: 			str = LocalizedData.COMMON_KEY_PARAM_MINOFALL;  break;
		default: break;
		}
		return str;
	}

	/// <summary>
	/// 文字列のキーを取得する
	/// </summary>
	/// <returns>The sign key.</returns>
	/// <param name="effectRandom1">Effect random1.</param>
	private static string GetSignKey(float effectRandom1){
		string str = string.Empty;
		// Negative means down, positive means up, and zero returns empty.
		if(effectRandom1 < 0f)
			str = LocalizedData.COMMON_KEY_SIGN_DOWN;
		else if (0f < effectRandom1)
			str = LocalizedData.COMMON_KEY_SIGN_UP;
		return str;
	}


	/// <summary>
	/// 多言語対応された属性文字列を生成する
	/// </summary>
	/// <returns>The localized attr.</returns>
	/// <param name="attr">Attr.</param>
	private static string CreateLocalizedAttr(int attr)
	{
		// Tracks whether a name has already been written, so the separator goes only between names
		// and never before the first one.
		bool firstFlg = true;

		StringBuilder operandName = new StringBuilder();

		if (attr == 0)
		{
			// 0の時は属性なし
			return string.Empty;
		}

		// スキルが持っている属性一覧
		for (uint i = 0; i <= 7; i++)
		{
			// Tests each of the attribute indexes 0 to 7 against the mask through ObneRixAttr; for
			// example, a mask enabling two attributes gives the first name, the localized "period"
			// separator, then the second name.
			if(! ObneRixAttr.CheckEnableAttr((uint)attr, ObneRixAttr.ConvertAttrToFlg(i)))
			{
				// 属性に通っていない時は何もしない
				continue;
			}

			if (firstFlg)
			{
				firstFlg = false;
			}
			else
			{
				// 属性の隙間に文字列を入れる
				operandName.Append(LocalizedData.GetText(1300, "period", false));
			}

			operandName.Append(ObneRixAttr.GetString(i));
		}

		return operandName.ToString();
	}
}
