/*
 * Caches the friend, friend-request and mail data returned by the server, and answers queries from
 * that cache. SetFriendData splits one server list into three dictionaries by status. SetFriendTop
 * stores summary counters, and SetMailData and AddMailMessage fill the mail caches; the array
 * getters copy dictionary values into new arrays. Two timestamps and the _checkRequestTop flag
 * feed CheckRequestListInterval and CheckRequestTopInterval, which callers poll to decide whether
 * a new request is due. InitMailInfo and ConvertSystemMailText turn raw mail subjects and JSON
 * bodies into display text.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;


public static class FriendData
{
	#region Web API Name
	public const string apiNameInit = "InitializeFriend";		// friend/initialize
	public const string apiNameTopData = "GetFriendTopData";	// friend/topData
	public const string apiNameFriendList = "GetFriendList";	// friend/getList
	public const string apiNameMailList = "GetMailList";		// friend/getList/mail
	public const string apiNameUpdateFriendFlag = "UpdateFriendFlag";		// friend/updateFriendFlag
	#endregion

    /// <summary>
    /// Also the length of the fixed prefix in a friend mail subject: InitMailInfo reads three
    /// 4-character numbers from the first 12 characters and treats the rest as the sender name.
    /// </summary>
    public const int UserIdMaxLength = 12;

	/// <summary>フレンド情報</summary>
	[Serializable]
	public class Info
	{
		public string		gameuserId;		// (P)整理用ユーザーID
		public uint			status;			// (I)ステータス
		public uint			flag;			// (I)フラグ
		public uint			intimacy;		// (I)親密度
		public string		viewUserUid;	// (S)表示用ユーザーID
		public string		nickname;		// (T)ニックネーム
		public uint			level;			// (I)レベル
		public int			avatarId;		// (I)アバターID
		public ObneRix.DateTime updateDate;	// (T)更新日時
		public MonsterInfo	leader;			// (T)リーダーモンスター
		public ObneRix.DateTime lastLoginDate;	// (T)最終ログイン
		public int			totalPower;		// (I)総合力
	}

	/// <summary>フレンドデータのリスト</summary>
	[Serializable]
	public class List
	{
		public uint		friendNum;		// (I)長さ
		public Info[]	friendList;		// (TA)フレンドデータリスト
	}

	/// <summary>モンスターの情報</summary>
	[Serializable]
	public class MonsterInfo
	{
		public int			monsterId;			// (I)モンスターID
		public uint			level;				// (I)現在のLv
		public uint			exp;				// (I)累計経験値
		public int			skillIdLeader;		// (I)リーダースキルid
		public int			skillIdUse;			// (I)スキルid
		public int			skillLvUse;			// (I)スキルLv

		/// <summary>
		/// Master data read by SkillUseID, SkillIdLeader and Name; the skill getters tolerate null
		/// here, but Name requires it to be set.
		/// </summary>
		public MonsterData.Info	mstData;
		public uint			attack;
		public uint			defense;
		public uint			hp;
        public uint arousal;
        /// <summary>
        /// A stored -1 falls back to the master data's skillIdUse when that is positive, otherwise
        /// 0; any other negative becomes 0 and non-negative values pass through. For example, -1
        /// with master 15 gives 15, -3 gives 0, and 7 gives 7. The setter stores the raw value
        /// without clamping.
        /// </summary>
        public int SkillUseID
        {
            get
            {
                if (skillIdUse == -1) // Not initialized
                {
                    if (mstData != null && 0 < mstData.skillIdUse)
                    {
                        return mstData.skillIdUse;
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    return 0 > skillIdUse ? 0 : skillIdUse;
                }
            }
            set
            {
                this.skillIdUse = value;
            }
        }
        /// <summary>
        /// Same resolution as SkillUseID, applied to skillIdLeader and the master data's leader
        /// skill.
        /// </summary>
        public int SkillIdLeader
        {
            get
            {
                if (skillIdLeader == -1) // Not initialized
                {
                    if (mstData != null && 0 < mstData.skillIdLeader)
                    {
                        return mstData.skillIdLeader;
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    return 0 > skillIdLeader ? 0 : skillIdLeader;
                }
            }
            set
            {
                this.skillIdLeader = value;
            }
        }

        /// <summary>
        /// Joins the master monster name with the suffix MonsterData builds from arousal; throws
        /// NullReferenceException when mstData is null.
        /// </summary>
        public string Name
        {
            get
            {
                return mstData.Name + MonsterData.GetArousalString((int)arousal);
            }
        }
	}


	/// <summary>SNS順位情報獲得リクエスト用の情報</summary>
	[Serializable]
	public class TopData
	{
		public uint	friendsNum;					// (I)フレンド数
		public uint	waitingFriendsNum;			// (I)フレンド申請中数
		public uint	requestFriendsNum;			// (I)フレンド申請数 (まだ受諾していない数)
		public uint	newFriendsNum;				// (I)新規フレンド数 (前回フレンド一覧取得から増加した数)
		public uint	requestFriends;				// (I)受諾待ちのフレンド申請数
		public uint	unreadMail;					// (I)未読メール数
		public uint	presentBorderLevel;			// (I)プレゼント機能開放レベル
		public uint	presentStatus;				// (I)プレゼント ステータス
	}


	/// <summary>フレンド検索結果</summary>
	[Serializable]
	public class SearchResult
	{
		public string		gameuserId;		// (P)整理用ユーザーID
		public string		viewUserUid;	// (S)表示用ユーザーID
		public int			avatarId;		// (I)アバターID
		public string		nickname;		// (T)ニックネーム
		public uint			level;			// (I)レベル
		public ObneRix.DateTime updateDate;	// (T)更新日時
		public MonsterInfo	leader;			// (T)リーダーモンスター
		public ObneRix.DateTime lastLoginDate;	// (T)最終ログイン
		public int			totalPower;		// (I)総合力
	}


	/// <summary>プレゼント情報</summary>
	[Serializable]
	public class GiftInfo
	{
		public uint			type;			// (I)付け替え種別
		public int			point;			// (I)新LP (付け替え種別=SOUL時)
		public MonsterInfo	monster;		// (T)現在のリーダーモンスター情報 (付け替え種別=MONSTER時)
	}


	/// <summary> メール情報 </summary>
	[Serializable]
	public class MailInfo
	{
		public int			mailDataId;		// メールデータID
		public string		gameuserId;		// 整理用ユーザーID
		public int			type;			// メールタイプ 1: メール 2: フレンドメール
		public int			status;			// ステータス 1: 未読 2: 既読
		public string		subject;		// 件名
		public ObneRix.DateTime createDate;	// 作成日時
        public string       nickname;       // ニックネーム
        public int          level;          // レベル
        public uint         avatarId;       // アバターID
        public uint         monsterId;      // モンスターID
	}


	/// <summary> メール本文</summary>
	[Serializable]
	public class MailMessage
	{
		public int			mailDataId;		// メールデータID
		public string		gameuserId;		// 整理用ユーザーID
		public string		message;		// 本文
		public ObneRix.DateTime createDate;	// 作成日時
	}


	/// <summary> メールメッセージリスト </summary>
	[Serializable]
	public class MailMessageList
	{
		public uint			mailMessageDataNum;			// 件数
		public MailMessage[] mailMessageDataList;			// メールメッセージリスト
	}


	/// <summary> メールリスト </summary>
	[Serializable]
	public class MailList
	{
		public uint			mailNum;					// 件数
		public MailInfo[]	mailList;					// メールリスト
	}

	/// <summary> メール添付情報 </summary>
	[Serializable]
	public class MailAttachmentData
	{
		public uint	type;			// 配布物の種類
		public uint	point;			// ソウル数または石数
		public uint	monsterId;		// モンスターID
		public int	level;			// モンスターLv
		public int	skillIdLeader;	// スキルID
		public int	skillIdUse;		// スキルID
		public uint	skillLvUse;		// スキルLv
		public int  ticketId;       // ガチャチケットID
	}


	/// <summary> メール添付情報 </summary>
	[Serializable]
	public class MailAttachmentInfo
	{
		public int			mailAttachmentDataId;			// 添付情報ID
		public int			mailDataId;						// メールデータID
		public string		gameuserId;						// 整理用ユーザーID
		public string		data;							// メール添付情報
		public ObneRix.DateTime createDate;					// 作成日時
		public UserMonsterData.Info monsterData;			// モンスターデータ
	}


	/// <summary> メール添付情報リスト </summary>
	[Serializable]
	public class MailAttachmentDataList
	{
		public uint			mailAttachmentDataNum;			// 件数
		public MailAttachmentInfo[] mailAttachmentDataList;	// メール添付情報リスト
	}

	/// <summary>
	/// Shape of the JSON parsed by ConvertSystemMailText; LitJson fills members by matching name,
	/// so renaming a field changes which JSON key fills it.
	/// </summary>
	private class SystemMailData 
	{
		public string textKey;		// 描画用文言キー
		public string rewardKey;	// 報酬文言キー
		public uint point;			// ソウル数または石数
		public uint monsterId;		// モンスターID
		public uint bossNameId;		// RaidBossNameId
		public string nickname;     // ニックネーム
		public uint rank;           // 順位
        public string dateTime;		// 日付
		public string nameKey;		// プレゼント範囲名キー
        public int ticketId;        // ガチャチケットID
        public int avatarId;        // アバターID
	}


	private static double _requestListInterval = 30;		// フレンドリスト取得リクエスト間隔 (秒)
	/// <summary>
	/// Written by both SetFriendData and SetMailData, so loading mail also restarts the friend-list
	/// interval. It starts at MinValue, so the first list check sees a huge elapsed time and
	/// returns true.
	/// </summary>
	private static DateTime _listDateTime = DateTime.MinValue;	// リスト取得タイムスタンプ

	/// <summary>
	/// The three dictionaries are keyed by gameuserId, are refilled together by SetFriendData, and
	/// hand out the same Info objects that callers receive.
	/// </summary>
	private static Dictionary<string, Info> _friendlist = new Dictionary<string, FriendData.Info>();		// フレンドリストデータ
	private static Dictionary<string, Info> _requestlist = new Dictionary<string, FriendData.Info>();		// フレンドリクエストリストデータ
	private static Dictionary<string, Info> _receivelist = new Dictionary<string, FriendData.Info>();		// フレンド申請受信リストデータ
	/// <summary>
	/// SetFriendData sets this to the server's friendNum, so entries skipped for a null leader
	/// still count. AddFriend, RemoveFriend and RemoveReceive recompute it as the sum of the three
	/// dictionary sizes.
	/// </summary>
	private static int _friendListNum = 0;									// リスト中の全数

	/// <summary>
	/// Starts true so the first CheckRequestTopInterval call asks for a request; AddFriend and
	/// RemoveFriend set it and SetFriendTop clears it.
	/// </summary>
	private static bool _checkRequestTop = true;						// 前回取得タイムスタンプ以降に申請TOPで新規申請があったかのフラグ
	private static double _requestTopInterval = 30;						// フレンドTOP情報取得リクエスト間隔(秒)
	private static DateTime _friendTopDateTime = DateTime.MinValue;		// TOP情報取得タイムスタンプ
	/// <summary>
	/// Overwritten by both SetFriendTop and SetFriendData, so it reflects whichever ran last.
	/// </summary>
	private static uint _friendNum		 = 0;	// フレンド数
	private static uint _requestFriendsNum = 0;	// フレンド申請数 (まだ受諾していない数)
	private static uint _newFriendsNum	 = 0;	// 新規フレンド数 (前回フレンド一覧取得から増加した数)
	private static uint _unreadMailNum	 = 0;	// 未読メール数
	private static uint _presentBorderLevel = 0;	// プレゼント解放LV
	private static uint _presentStatus	= 0;	// プレゼント受け取り状態

	// メール一覧
	private static SortedDictionary<int, MailInfo> _maillist = new SortedDictionary<int, MailInfo>();	// メールリストデータ
	/// <summary>
	/// Taken from the server's mailNum in SetMailData; RemoveMailMessage resets it to the remaining
	/// list size.
	/// </summary>
	private static int _mailNum	= 0;							// メールリスト中の全数

	// メール本文
	private static Dictionary<string, MailMessage> _mailmessagelist = new Dictionary<string, MailMessage>();	// メール本文リストデータ


	/// <summary> フレンド数取得 </summary>
	public static int GetFriendNum()
	{
		return (int)_friendNum;
	}


	/// <summary> フレンド情報リスト数取得 </summary>
	public static int GetFriendListNum()
	{
		return _friendListNum;	// フレンド + リクエスト + 申請
	}


	/// <summary> フレンド申請待ち数取得 </summary>
	public static int GetRequestNum()
	{
		return _requestlist.Count;
	}


	/// <summary> フレンド申請受取数取得 </summary>
	public static int GetReceiveNum()
	{
		return _receivelist.Count;
	}


	/// <summary> フレンドを取得 </summary>
	public static Info GetFriend( string gameuser_id )
	{
		Info data = null;
		// Returns null for an unknown id; a null id makes ContainsKey throw ArgumentNullException.
		if( _friendlist.ContainsKey( gameuser_id ) )
		{
			data = _friendlist[ gameuser_id ];
		}

		return data;
	}


	// フレンド情報リストデータを取得
	public static List GetFriendList()
	{
		Info[] list = null;
		// _friendNum may have been overwritten by SetFriendTop, so friendNum can differ from
		// friendList.Length.
		uint num = _friendNum;

		list = GetFriends();

		List mlist = new List();
		mlist.friendList = list;
		mlist.friendNum = num;

		return mlist;
	}


	/// <summary> フレンド情報リストを取得(array) </summary>
	public static Info[] GetFriends()
	{
		// The array is new, but its elements are the cached Info objects; the order follows
		// dictionary enumeration and is not sorted.
		Dictionary<string,Info>.ValueCollection vcol = _friendlist.Values;

		Info[] data = new Info[vcol.Count];
		vcol.CopyTo( data, 0 );

		return data;
	}


	/// <summary> フレンド申請待ちリストを取得(array) </summary>
	public static Info[] GetRequests()
	{
		Dictionary<string, Info>.ValueCollection vcol = _requestlist.Values;

		Info[] data = new Info[vcol.Count];
		vcol.CopyTo( data, 0 );

		return data;
	}


	/// <summary> フレンド申請受取数取得リストを取得(array) </summary>
	public static Info[] GetReceives()
	{
		Dictionary<string, Info>.ValueCollection vcol = _receivelist.Values;

		Info[] data = new Info[vcol.Count];
		vcol.CopyTo( data, 0 );

		return data;
	}


	/// <summary> フレンド情報リストを登録 </summary>
	public static void SetFriendData( List list )
	{
		// The header count gates the loop: a friendNum of 0 leaves all three dictionaries empty
		// even if friendList has entries, and a positive count with a null friendList throws.
		_friendListNum = (int)list.friendNum;
		_friendlist.Clear();
		_requestlist.Clear();
		_receivelist.Clear();

		int friends_num = 0;

		if( 0 < _friendListNum )
		{
			foreach( Info info in list.friendList )
			{
				// Entries without a leader are dropped entirely and never reach InitMonsterInfo.
				if (info.leader == null) continue;
				UserMonsterData.InitMonsterInfo( info.leader );

				// Status 1 and any unrecognized status go to _friendlist, 2 to _requestlist and 3
				// to _receivelist. Add throws ArgumentException if a gameuserId repeats within one
				// bucket.
				switch( info.status )
				{
				case 1:		// 相互フォロー
				default:
					_friendlist.Add( info.gameuserId, info );
					friends_num++;
					break;

				case 2:		// フレンド申請済み
					_requestlist.Add( info.gameuserId, info );
					break;

				case 3:		// フォロー申請済み
					_receivelist.Add( info.gameuserId, info );
					break;
				}
			}
		}

		// Only the friend bucket counts toward _friendNum, and the pending count mirrors
		// _receivelist; the timestamp restarts the list interval.
		_friendNum = (uint)friends_num;
		_requestFriendsNum = (uint)_receivelist.Count;
		_listDateTime = DateTime.Now;
	}


	/// <summary> フレンド削除 </summary>
	public static void RemoveFriend(Info info)
	{
		// Acts only when the id is cached. Setting the flag forces the next
		// CheckRequestTopInterval to return true, so the counters are fetched again.
		if(info != null && _friendlist.ContainsKey(info.gameuserId))
		{
			_friendlist.Remove(info.gameuserId);
			_friendNum = (uint)_friendlist.Count;
			_friendListNum = _friendlist.Count + _requestlist.Count + _receivelist.Count;
			_checkRequestTop = true;
		}
	}


	/// <summary> フレンド登録 </summary>
	public static void AddFriend(Info info)
	{
		// An id that is already cached is ignored rather than replaced.
		if(info != null && !_friendlist.ContainsKey(info.gameuserId))
		{
			_friendlist.Add( info.gameuserId, info);
			_friendNum = (uint)_friendlist.Count;
			_friendListNum = _friendlist.Count + _requestlist.Count + _receivelist.Count;
			_checkRequestTop = true;
		}
	}


	/// <summary> フレンド申請受信を削除 </summary>
	public static void RemoveReceive(Info info)
	{
		// Unlike RemoveFriend, this leaves _checkRequestTop unchanged.
		if(info != null && _receivelist.ContainsKey(info.gameuserId))
		{
			_receivelist.Remove(info.gameuserId);
			_requestFriendsNum = (uint)_receivelist.Count;
			_friendListNum = _friendlist.Count + _requestlist.Count + _receivelist.Count;
		}
	}


	/// <summary> メール情報リストを取得(array) </summary>
	public static MailInfo[] GetMails()
	{
		// Values enumerate in ascending key order, so after the reverse, keys 3, 5, 7 come back as
		// 7, 5, 3.
		SortedDictionary<int, MailInfo>.ValueCollection vcol = _maillist.Values;

		MailInfo[] data = new MailInfo[vcol.Count];
		vcol.CopyTo( data, 0 );
		// ID昇順のデータを反転してIDの降順に並び変える
		Array.Reverse(data);

		return data;
	}

	/// <summary> メール情報リストを登録する </summary>
	public static void SetMailData(MailList maillist) 
	{
		// A mailNum of 0 clears the cache and skips the array, even if mailList has entries.
		_mailNum = (int)maillist.mailNum;
		_maillist.Clear();

		if( 0 < _mailNum )
		{
			// メール情報をメールの作成日順にソートする
			Array.Sort(maillist.mailList, delegate(MailInfo x, MailInfo y) {

                // Each comparison parses both dates, so an unparsable date makes the sort fail
                // with an exception; comparing y to x orders the newest first.
                DateTime xdate = DateTime.Parse(x.createDate.date);
                DateTime ydate = DateTime.Parse(y.createDate.date);

                return ydate.CompareTo(xdate);
            });

			// 送信されたメール情報をディクショナリに登録する
			foreach( MailInfo info in maillist.mailList )
			{
				// Add throws ArgumentException on a repeated mailDataId.
				_maillist.Add(info.mailDataId,info);
			}
		}

		// Shares _listDateTime with SetFriendData.
		_listDateTime = DateTime.Now;
	}


	/// <summary> メール情報を分解して登録する </summary>
	public static void InitMailInfo( MailInfo mailinfo )
	{
		// The subject field carries encoded sender data, and the type decides how it is decoded
		// into nickname, avatarId, monsterId and level. Unknown types only log and leave the
		// record unchanged.
		string dataString = mailinfo.subject; 

		switch( (MailListItemInfo.MailTypes)mailinfo.type )
		{
		default:
			Debug.LogError("Unknown type of mail. {0}", mailinfo.type);
			break;

			// 運営からのメール
		case MailListItemInfo.MailTypes.management_e:
        case MailListItemInfo.MailTypes.serial_code_e:
			// データ初期化
			mailinfo.avatarId  = 0;
			// Mail from the operator has no sender avatar, monster or level, so all three are
			// zeroed.
			mailinfo.monsterId = 0;
			mailinfo.level	   = 0;

			// ニックネーム
			if (string.IsNullOrEmpty(dataString)) {
				// An empty subject shows the library's default entry, a subject that is not a key
				// is shown as written, and a known key is looked up.
				mailinfo.nickname = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.AdminMailLib, "default");
			} else if (!TxtLib.ContainsKey(TxtLib.Lib.AdminMailLib, dataString)) {
				mailinfo.nickname = dataString;
			} else {
				mailinfo.nickname = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.AdminMailLib, dataString);
			}
			break;

			// システムからのメール
		case MailListItemInfo.MailTypes.game_system_e:
			// データ初期化
			mailinfo.avatarId  = 0;
			mailinfo.monsterId = 0;
			// Same rule as operator mail, but checked against the system title library, and an
			// empty subject gives an empty name instead of a default.
			mailinfo.level	   = 0;

			// ニックネーム
			if (string.IsNullOrEmpty(dataString)) {
				mailinfo.nickname = string.Empty;
			} else if (!TxtLib.ContainsKey(TxtLib.Lib.SystemMailTitleLib, dataString)) {
				mailinfo.nickname = dataString;
			} else {
				mailinfo.nickname = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.SystemMailTitleLib, dataString);
			}
			break;

			// フレンドからのメール
		case MailListItemInfo.MailTypes.friend_e:

            // The subject must be longer than 12 characters so that at least one name character
            // follows the numeric prefix; shorter or empty subjects leave the fields as received.
            // Example: 000100230015Taro gives avatarId 1, monsterId 23, level 15 and nickname
            // Taro.
            if (!string.IsNullOrEmpty(dataString) && UserIdMaxLength < dataString.Length)
			{
                string rawAvatarId = dataString.Substring(0, 4);        // アバターID 4byte
                string rawMonsterId = dataString.Substring(4, 4);       // モンスターID 4byte
				string rawLevel	   = dataString.Substring(8, 4);		// レベル 4byte		
				string senderName  = dataString.Substring(UserIdMaxLength);	// プレイヤー名 20byteまで可変

				// Parse throws FormatException if a 4-character slice is not numeric.
				mailinfo.avatarId  = uint.Parse(rawAvatarId);
				mailinfo.monsterId = uint.Parse(rawMonsterId);
				mailinfo.level	   = int.Parse(rawLevel);
				mailinfo.nickname  = senderName;
			}
			break;
		}
	}


	/// <summary> メール本文データを追加する </summary>
	public static void AddMailMessage( MailMessage message )
	{
		// Keyed by the id's decimal string; the first message stored for an id wins and later ones
		// are ignored.
		if( !_mailmessagelist.ContainsKey( message.mailDataId.ToString() ) )
		{
			_mailmessagelist.Add( message.mailDataId.ToString(), message );
		}
	}


	/// <summary> メール本文データを取得 </summary>
	public static MailMessage GetMailMessage( int mailDataId )
	{
		// Returns null when the body has not been cached.
		MailMessage data = null;
		if( _mailmessagelist.ContainsKey( mailDataId.ToString() ) )
		{
			data = _mailmessagelist[ mailDataId.ToString() ];
		}

		return data;
	}

	/// <summary> メール本文データを削除する </summary>
	public static void RemoveMailMessage(int mailDataId)
	{
		// The body and the list entry are removed independently, so either may be absent; the
		// count is reset only when the list entry existed.
		if(_mailmessagelist.ContainsKey(mailDataId.ToString()))
		{
			_mailmessagelist.Remove(mailDataId.ToString());
		}

		// メール情報削除
		if(_maillist.ContainsKey(mailDataId)) 
		{
			_maillist.Remove(mailDataId);
			SetMailNum(_maillist.Count);
		}
	}


	/// <summary> 新規フレンド数取得 </summary>
	public static uint GetNewFriendsNum()
	{
		return _newFriendsNum;
	}

	public static void SetNewFriendsNum( uint num )
	{
		_newFriendsNum = num;
	}

	/// <summary> 申請で認証待ち数取得 </summary>
	public static uint GetRequestFriendsNum()
	{
		return _requestFriendsNum;
	}

	public static void SetRequestFriendsNum( uint num )
	{
		_requestFriendsNum = num;
	}

	/// <summary> 未読メール数取得 </summary>
	public static uint GetUnreadMailNum()
	{
		return _unreadMailNum;
	}

	public static void SetUnreadMailNum( uint num )
	{
		_unreadMailNum = num;
	}

	/// <summary> プレゼント解放レベル取得 </summary>
	public static uint GetPresentBorderLevel()
	{
		return _presentBorderLevel;

	}

	/// <summary> プレゼント受け取りステータス取得 </summary>
	public static uint GetPresentStatus()
	{
		return _presentStatus;
	}

	public static void SetPresentStatus( uint status )
	{
		_presentStatus = status;
	}

	/// <summary> メール数取得 </summary>
	public static uint GetMailNum()
	{
		return (uint)_mailNum;
	}

	public static void SetMailNum( int num )
	{
		_mailNum = num;
	}

	/// <summary> フレンドリスト取得 </summary>
	public static bool CheckRequestListInterval()
	{
		// フレンド申請一覧取得リクエスト間隔チェック
		// 初回 もしくは 前回リクエスト時からフレンドリストに変更があった場合はtrue返却
		if( _listDateTime < _friendTopDateTime )
		{
			// Reached when SetFriendTop ran after the last SetFriendData or SetMailData.
			return true;	// フレンドリスト要リクエスト
		}

		// Otherwise a request is due once 30 seconds have passed: a list loaded at 10:00:00 gives
		// false at 10:00:20 and true at 10:00:30.
		TimeSpan ts = DateTime.Now - _listDateTime;
		return _requestListInterval <= ts.TotalSeconds;
	}


	/// <summary> フレンドTOP情報取得 </summary>
	public static bool CheckRequestTopInterval()
	{
		// フレンド申請TOP情報取得リクエスト間隔チェック
		// 初回 もしくは 前回リクエスト時からフレンドリストに変更があった場合はtrue返却
		if( _checkRequestTop )
		{
			// The flag is true before the first SetFriendTop and after any AddFriend or
			// RemoveFriend.
			return true;	// フレンドリスト要リクエスト
		}

		// Otherwise the same 30-second rule applies, measured from the last SetFriendTop.
		TimeSpan ts = DateTime.Now - _friendTopDateTime;
		return _requestTopInterval <= ts.TotalSeconds;
	}


	/// <summary> SNSのTOPデータを登録 </summary>
	public static void SetFriendTop( TopData topdata )
	{
		// Only these six TopData fields are copied, replacing counters that SetFriendData and the
		// setters may also have written.
		_friendNum = topdata.friendsNum;
		_requestFriendsNum = topdata.requestFriendsNum;
		_newFriendsNum		= topdata.newFriendsNum;
		_unreadMailNum		= topdata.unreadMail;
		_presentBorderLevel	= topdata.presentBorderLevel;
		_presentStatus		= topdata.presentStatus;

		// Stamping the time and clearing the flag makes CheckRequestTopInterval return false for
		// the next 30 seconds unless a friend is added or removed. It also makes
		// CheckRequestListInterval return true until the list is reloaded.
		_friendTopDateTime = DateTime.Now;
		_checkRequestTop = false;
	}

	/// <summary> メール内容を表示用文字列に変換する </summary>
	public static string ConvertSystemMailText(string srcText) 
	{
		SystemMailData mailData = null;
		try
		{	// エラーハンドリング強化
			// Any parse failure is logged and the input text is returned unchanged.
			mailData = LitJson.JsonMapper.ToObject<SystemMailData>(srcText);
		}
		catch(Exception exc)
		{	// エラーが発生した場合はログを出力する。
			Debug.LogError(exc.ToString());
			mailData = null;
		}
		// 変換できた場合は加工した内容を返す
		if (mailData != null) 
		{
			string rewardStr = string.Empty;
			// 報酬部分を抽出する
			if (!string.IsNullOrEmpty(mailData.rewardKey)) 
			{
				string monsterName = String.Empty;

				// モンスター名称を取得する
				MonsterData.Info monster = MonsterData.GetMonster(mailData.monsterId);
				if (monster != null)
				{
					monsterName = monster.Name;
				}

				// A positive ticketId prefers the gacha ticket name with its count; if that comes
				// back empty, the generic template below is used.
				if (0 < mailData.ticketId)
				{
					rewardStr = GachaList.GetGachaTicketNameWithUnitCountWithColor(mailData.ticketId, (int)mailData.point);
				}

				if (string.IsNullOrEmpty(rewardStr))
				{
					// 支給文字列を作成する
					rewardStr = string.Format(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.SystemMailLib, mailData.rewardKey), mailData.point, monsterName);
				}
			}
			string mailText = string.Empty;
			// 本文部分を抽出する
			if (!string.IsNullOrEmpty(mailData.textKey))
			{
				// 本文部分を作成する
				string bossName = string.Empty;
				// The boss name is looked up only when the localized table has the id; otherwise
				// it stays empty.
				if (containsRaidBossName((int)mailData.bossNameId))
				{
					bossName = getRaidBossName((int)mailData.bossNameId);
				}
				string nickname = (null != mailData.nickname) ? mailData.nickname : string.Empty;
				string dateTime	= (null != mailData.dateTime) ? mailData.dateTime : string.Empty;
				// Missing optional JSON fields become empty strings, and nameKey is resolved
				// through LocalizedData rather than inserted as written.
				string nameKey = (null != mailData.nameKey) ? LocalizedData.GetText(800, mailData.nameKey, false) : string.Empty;
				// Template arguments in order: reward text, boss name, nickname, rank, date, range
				// name.
				mailText = string.Format(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.SystemMailLib, mailData.textKey), rewardStr, bossName, nickname, mailData.rank, dateTime, nameKey);
				// Only this path returns converted text; valid JSON without a textKey also falls
				// through and returns the input.
				return mailText;
			}
		}
		// 変換できなかった場合はそのまま返す
		return srcText;
	}

	/// <summary>
	/// Both helpers query the same LocalizedData table by the id's decimal string.
	/// </summary>
	static string getRaidBossName(int id) {
		return LocalizedData.GetText(700, id.ToString(), false);
	}

	static bool containsRaidBossName(int id) {
		return LocalizedData.ContainsText(700, id.ToString());
	}
}
