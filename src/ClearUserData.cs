using System.Collections.Generic;

/// <summary>
/// クリアしたユーザーリストのデータを扱うクラス
/// </summary>
public static class ClearUserData
{
	/// <summary>
	/// クエストをクリアしたユーザーリスト取得のAPI名
	/// </summary>
	public const string		apiNameClearUserList = "GetQuestClearUserList";

	//----------------

	[System.Serializable]
	public class Info
	{
		/// <summary>
		/// ゲームユーザーID
		/// </summary>
		public string							gameuserId;

		/// <summary>
		/// ユーザー名
		/// </summary>
		public string							nickname;

		/// <summary>
		/// レベル
		/// </summary>
		public uint								level;

		/// <summary>
		/// Avatar ID
		/// </summary>
		public uint								avatarId;

		/// <summary>
		/// HP基礎値
		/// </summary>
		public uint								hpBase;

		/// <summary>
		/// 戦闘時間(秒)
		/// </summary>
		public float							battleTime;
	
	    /// <summary>
	    /// リーダー情報
	    /// </summary>
	    public UserMonsterData.Info				leader;

		/// <summary>
		/// 総合戦闘力
		/// </summary>
		public int								totalPower;
	}

	//----------------

	[System.Serializable]
	public class Data
	{	
		/// <summary>
		/// ユーザー数
		/// </summary>
		public int								userNum;
		
		/// <summary>
		/// ユーザーリスト
		/// </summary>
		public Info[]							userList;
	}

	//----------------

	private static Dictionary <string, Info>	_data	= new Dictionary <string, Info>();

	//----------------

	/// <summary>
	/// データ数を返す
	/// </summary>
	/// <returns>クリアしたユーザー数</returns>
	public static int GetClearUserNum()
	{
		return _data.Count;
	}

	/// <summary>
	/// 指定したゲームユーザーIDの情報を返す
	/// </summary>
	/// <param name="gameuser_id">クリアしたユーザーID</param>
	public static Info GetClearUser(string gameuser_id)
	{
		Info result = null;

		if( _data.ContainsKey(gameuser_id) == true)		result = _data[gameuser_id];
		
		return result;
	}

	/// <summary>
	/// 現在データ内にあるユーザー情報を配列で返す
	/// </summary>
	/// <returns>クリアしたユーザー情報の配列</returns>
	public static Info[] GetClearUsers()
	{
		// Returns a new array each call, so changing the array does not change the stored list.
		// The Info objects are shared.
		Dictionary<string, Info>.ValueCollection collection = _data.Values;
		Info[] results = new Info[collection.Count];
		collection.CopyTo(results, 0);
		
		return results;
	}

	/// <summary>
	/// ALLUser情報を保存する
	/// </summary>
	public static void SetClearUserData(Data data)
	{
		// Replaces the whole list. Each leader is prepared through InitMonsterInfo before it is
		// stored.
		_data.Clear();
		
		foreach(Info clearUser in data.userList)
		{			
			UserMonsterData.InitMonsterInfo(clearUser.leader);
			
			_data.Add(clearUser.gameuserId, clearUser);
		}
	}
}
