/*
 * Caches the helper list returned by the server, keyed by gameuserId, and serves lookups and array
 * copies of it. SetHelperData replaces the whole cache and passes each leader to
 * UserMonsterData.InitMonsterInfo before storing it; the getters only read.
 */
using System;
using System.Collections.Generic;

public static class HelperData
{
	#region Web API Name
	public const string apiNameHelperList = "GetHelperList";		// competition/list
	#endregion
	
	public enum FriendType : int 
	{
		Friend_e = 1,
		Helper_e = 2,
	}

	/// <summary>フレンド情報</summary>
	[Serializable]
	public class Info
	{
		public string		gameuserId;		// (P)整理用ユーザーID
		public string		nickname;		// (T)ニックネーム
		public uint			avatarId;		// (I)アバターID
		public uint			userUid;		// (I)ユーザーUID
		public string		viewUserUid;	// (S)表示用ユーザーID
		public uint			level;			// (I)レベル
		public uint			type;			// (I)助っ人タイプ
		public uint			freePoint;		// (I)基礎ポイント

		public int			totalPower;		// (I)総合力
		public ObneRix.DateTime deadlineDate;// (T)期限

		public UserMonsterData.Info	leader;		// (T)リーダーモンスター
		public ObneRix.DateTime		lastLoginDate;	// (T)最終ログイン
	}

	/// <summary> 助っ人リスト </summary>
	[Serializable]
	public class Data
	{
		public int			helperNum;
		public Info[]		helperList;
	}



	/// <summary> 助っ人情報 キーgameuser_id </summary>
	private static Dictionary<string, Info>	_data = new Dictionary<string,HelperData.Info>();


	/// <summary> フレンド数取得 </summary>
	public static int GetHelperNum()
	{
		return _data.Count;
	}


	/// <summary> フレンドを取得 </summary>
	public static Info GetHelper( string gameuser_id )
	{
		Info info = null;
		// Returns null for an unknown id.
		if( _data.ContainsKey( gameuser_id ) )
		{
			info = _data[ gameuser_id ];
		}

		return info;
	}


	/// <summary> 助っ人情報リストを取得(array) </summary>
	public static Info[] GetHelpers()
	{
		Dictionary<string,Info>.ValueCollection vcol = _data.Values;

		Info[] list = new Info[vcol.Count];
		vcol.CopyTo( list, 0 );

		return list;
	}


	/// <summary> 助っ人情報リストを登録 </summary>
	public static void SetHelperData( Data data )
	{
		// Clearing first means a failed load leaves the cache partly filled. A null helperList
		// throws before any add, and a repeated gameuserId makes Add throw ArgumentException after
		// earlier entries are stored. helperNum is not consulted.
		_data.Clear();
		
		foreach( Info info in data.helperList )
		{
			UserMonsterData.InitMonsterInfo( info.leader );
			_data.Add( info.gameuserId, info );
		}
	}

}
