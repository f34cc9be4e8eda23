/*
 * Classifies server API names for the network layer. An ordered list gives each API a three-digit
 * code for error display, and two sets plus a name prefix decide whether a call is a read, may be
 * resent after an error, or fetches master data. The code table is built on first use and then
 * shared by every caller. The three check methods are independent lookups and return false for a
 * null name.
 */
using System.Collections.Generic;

/// <summary>
/// サーバAPIの名前と、その分類(GET/再送可/マスターデータ)・エラー表示用のAPIコード.
/// </summary>
public static class APIName
{
	/// <summary>
	/// API一覧. 並び順の番号(1から、3桁)がエラー表示用のAPIコードです. 追加は末尾へ.
	/// </summary>
	private static readonly string[] apiList = {
		"Login", "Relogin", "CreateAccount", "FixCreateAccount", "GetServerTime",
		"GetMonsterList", "GetSkillList", "GetMonsterLevelUpExpList", "GetEvolutionCombineList", "GetAvatarList",
		"GetGachaTopicMonsterList", "GetSkillAIList", "GetEventMonsterBonusList", "GetQuestMonsterBonusList", "GetRaidMonsterBonusList",
		"GetMonsterTypeCategoryList", "GetTeamSkillConditionList", "GetBonusParamList", "GetEvolutionMaterialViewList", "GetMissionUserConditionList",
		"GetEmoticonList", "GetGachaList", "GetLocalizedTextList", "GetQuestList", "GetMissionList",
		"GetAchievementMissionList", "GetUserData", "GetMonsterData", "GetFriendTopData", "GetAchievementMissionData",
		"GetAchievementMonsterData", "GetQuestData", "GetHomeInfo", "GetShopSaleInfo", "GetInitMonsterList",
		"GetInitMonsterData", "CheckNickname", "InitGame", "InitializeFriend", "SelectAvatar",
		"SetDeck", "ChangeDeck", "SetTotalPower", "UpdatePushNotificationId", "LogNotification",
		"StartTakeover", "EndTakeover", "SearchUserFromUid", "UpdateSecretCode", "SerialCode",
		"GetBattleData", "StartBattle", "ContinueBattle", "EndBattle", "GetHelperList",
		"GetHelperProfit", "GetEarlyClearBonusData", "GetQuestClearDeck", "GetQuestClearUserList", "CombineMonster",
		"EvolutionCombineMonster", "SellMonster", "RegisterFavoriteMonster", "BuyExtensionMaxMonster", "GetExtensionMaxMonsterPaidCost",
		"BuyRecoveryStamina", "GetRecoveryStaminaPaidCost", "AlphaGacha", "GetGachaDrawList", "GetGachaNews",
		"GetRetryGacha", "GetPaymentProductList", "Prepayment", "PaymentGoogle", "GetFriendList",
		"GetFriendUserList", "RequestFriend", "ReplyRequestFriend", "FriendRelease", "FriendPresent",
		"UpdateFriendFlag", "GetMailList", "GetMailMessageData", "SendMail", "DeleteMail",
		"UpdateMailStatus", "AcceptMailAttachmentData", "AcceptAchievementMission", "GetLoginBonusInfo", "LoginBonus",
		"GetNews", "GetEventInfo", "CheckRaidEvent", "GetRaidEventList", "GetRaidHistoryList",
		"GetParticipantList", "SearchRaidHelper", "RequestRaidHelper", "StartRaidBattle", "EndRaidBattle",
		"BuyRecoveryEventStamina", "GetRecoveryEventStaminaPaidCost", "GetPvPEventList", "GetPvPMatchingList", "StartPvPBattle",
	};

	/// <summary>
	/// マスターデータ取得のAPI.
	/// </summary>
	private static readonly HashSet<string> masterApis = new HashSet<string> {
		"GetMonsterList", "GetSkillList", "GetMonsterLevelUpExpList", "GetEvolutionCombineList", "GetAvatarList",
		"GetGachaTopicMonsterList", "GetSkillAIList", "GetEventMonsterBonusList", "GetQuestMonsterBonusList", "GetRaidMonsterBonusList",
		"GetMonsterTypeCategoryList", "GetTeamSkillConditionList", "GetBonusParamList", "GetEvolutionMaterialViewList", "GetMissionUserConditionList",
		"GetEmoticonList", "GetGachaList", "GetLocalizedTextList", "GetQuestList", "GetMissionList",
		"GetAchievementMissionList",
	};

	/// <summary>
	/// 取得系(Get～)以外で、同じ要求をもう一度送っても結果が変わらないAPI.
	/// </summary>
	private static readonly HashSet<string> retryableApis = new HashSet<string> {
		"Login", "Relogin", "CheckNickname", "SelectAvatar", "SetDeck",
		"ChangeDeck", "SetTotalPower", "UpdatePushNotificationId", "LogNotification", "SearchUserFromUid",
		"UpdateFriendFlag", "UpdateMailStatus", "CheckRaidEvent", "SearchRaidHelper",
	};

	/// <summary>
	/// Maps each name to its code. It stays null until the first GetAPICode call fills it from
	/// apiList. Codes come from positions, so inserting or reordering entries shifts the code of
	/// every API after that point.
	/// </summary>
	private static Dictionary<string, string> _apiCodes = null;

	/// <summary>
	/// エラー表示用のAPIコード(3桁). 一覧にないAPIは"000".
	/// </summary>
	public static string GetAPICode(string apiName)
	{
		// The table is built only once. It is assigned to the field only after every entry is in,
		// so a half-filled table is never stored.
		if (null == _apiCodes)
		{
			Dictionary<string, string> codes = new Dictionary<string, string>();
			for (int i = 0; i < apiList.Length; ++i)
			{
				// Position i becomes i+1, padded to three digits: "Login" at index 0 gets "001"
				// and "GetServerTime" at index 4 gets "005". A name listed twice keeps the code of
				// its later position.
				codes[apiList[i]] = (i + 1).ToString("D3");
			}
			_apiCodes = codes;
		}
		string code;
		// A null name skips the lookup, because Dictionary keys cannot be null. Null and unknown
		// names both fall through to "000".
		if (null != apiName && _apiCodes.TryGetValue(apiName, out code))
		{
			return code;
		}
		return "000";
	}

	/// <summary>
	/// 取得だけのAPI(GETとして扱う)か.
	/// </summary>
	public static bool checkGetAPI(string apiName)
	{
		// This is an ordinal, case-sensitive prefix test, so every name starting with "Get" counts
		// as a read, master-data APIs included, while "getUserData" would not.
		return !string.IsNullOrEmpty(apiName) && apiName.StartsWith("Get", System.StringComparison.Ordinal);
	}

	/// <summary>
	/// エラー時にそのまま再送してよいAPIか.
	/// </summary>
	public static bool checkRetryableAPI(string apiName)
	{
		// Reads are always resendable, and other APIs only when they are listed in retryableApis.
		// For example "SetDeck" gives true and "EndBattle" gives false.
		return checkGetAPI(apiName) || (null != apiName && retryableApis.Contains(apiName));
	}

	/// <summary>
	/// マスターデータ取得のAPIか.
	/// </summary>
	public static bool checkGetMasterAPI(string apiName)
	{
		// Membership is exact and case-sensitive, and a null name returns false before the set is
		// touched.
		return null != apiName && masterApis.Contains(apiName);
	}
}
