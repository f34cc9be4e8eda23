/*
 * Serializable containers for a clear deck: each entry pairs a battle slot number with that slot's
 * monster info, and the data holds a count and the list.
 */
using ObneRix.DataStream.ServerData;
using LitJson;

public static class ClearDeck
{	
	[System.Serializable]
	public class ClearDeckInfo
	{	
		/// <summary>
		/// 戦闘スロット番号
		/// </summary>		
		public int						slot;

		/// <summary>
		/// モンスターインフォ情報
		/// </summary>		
		public UserMonsterData.Info		monsterInfo;
	}

	[System.Serializable]
	public class ClearDeckData
	{
		public int					slotNum;
		
		public ClearDeckInfo[]		slotList;
	}
}
