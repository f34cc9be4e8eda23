/*
 * Shared event helpers and records: static checks that classify an integer event type, parameters
 * for moving between event screens, and records for points, rewards, buttons and rankings. One
 * type can fall into several classes at once; type 1, for example, counts as both boss and
 * ranking. RewardInfo builds its display name from localized text according to rewardType.
 */
using System;

namespace ObneRix.Event
{
	/// <summary>
	/// イベント共通クラス
	/// </summary>
	public class EventCommon
	{
		/// <summary>
		/// イベントタイプが有効かフラグの取得
		/// </summary>
		/// <param name="eventType">タイプ</param>
		/// <returns>有効な場合はtrue。それ以外ならfalse。</returns>
		public static bool isEventType_Valid( int eventType )
		{
			// Any non-zero type counts as valid, including values that none of the checks below
			// recognise.
			return (0!=eventType);
		}

		/// <summary>
		/// ボスバトルイベントタイプ判定
		/// </summary>
		/// <param name="eventType">タイプ</param>
		/// <returns>該当する場合はtrue。それ以外ならfalse。</returns>
		public static bool isEventType_Boss( int eventType )
		{
			bool ret = false;

			// Boss types are 1 and 3; of these, only 1 also has intermediate rankings.
			switch(eventType)
			{
			case 1:
			case 3:
				ret = true;
				break;
			default:
				break;
			}

			return ret;
		}
		
		/// <summary>
		/// ポイント集計イベントタイプ判定
		/// </summary>
		/// <param name="eventType">タイプ</param>
		/// <returns>該当する場合はtrue。それ以外ならfalse。</returns>
		public static bool isEventType_Point( int eventType )
		{
			bool ret = false;

			// Point types are 2 and 4; 2 also has rankings, 4 does not.
			switch(eventType)
			{
			case 2:
			case 4:
				ret = true;
				break;
			default:
				break;
			}

			return ret;
		}

		/// <summary>
		/// PvP 集計イベントタイプ判定
		/// </summary>
		/// <param name="eventType">タイプ</param>
		/// <returns>該当する場合はtrue。それ以外ならfalse。</returns>
		public static bool isEventType_PvP( int eventType )
		{
			bool ret = false;

			// PvP types are 5, 6 and 7; 5 and 7 also have rankings.
			switch(eventType)
			{
			case 5:
			case 6:
			case 7:
				ret = true;
				break;
			default:
				break;
			}

			return ret;
		}

		/// <summary>
		/// 中間ランキングイベントタイプ判定
		/// </summary>
		/// <param name="eventType">タイプ</param>
		/// <returns>該当する場合はtrue。それ以外ならfalse。</returns>
		public static bool isEventType_Ranking( int eventType )
		{
			bool ret = false;

			// Rankings cover 1, 2, 5 and 7, so 3, 4 and 6 return false here even though they are
			// valid types.
			switch(eventType)
			{
			case 1:
			case 2:
			case 5:
			case 7:
				ret = true;
				break;
			default:
				break;
			}

			return ret;
		}
	}
	
	/// <summary>
	/// イベントランキング画面遷移時パラメータ
	/// </summary>
	public class EventTransitionParam
	{	
		// 遷移前メニューID
		public enum MenuId
		{
			Default_e,				// 通常(アプリ起動後ホーム遷移)
			BackToEventTop_e,		// イベントTOP
			ToBattleHistory_e,		// 戦績
			ToEventRanking_e,		// ランキング
			BackToBossDetail_e,		// ボスイベント詳細
			BossInfomation_e,		// 選択中のボス情報
			checkInEvent_e,			// イベント確認(リザルトの終了コード)
		};
		
		public MenuId			menuId = MenuId.Default_e;
	}

	/// <summary>
	/// 使用するイベント情報
	/// </summary>
	[Serializable]
	public class PointEventInfo
	{
		public string			eventId;
		public string			questId;		// プレイしたクエスト
		public int				missionDificulty;	// プレイしたクエストのミッション難易度
		public int				point;			// 獲得したポイント数
	}

	/// <summary>
	/// 報酬情報
	/// </summary>
	[Serializable]
	public class RewardInfo
	{
	    /// <summary>
	    /// These values are compared with rewardType in GetRewardName; any other value logs an
	    /// error and yields an empty name.
	    /// </summary>
	    const uint REWARD_TYPE_MINO    = 1;
	    const uint REWARD_TYPE_FP      = 2;
	    const uint REWARD_TYPE_GOLD    = 3;
	    const uint REWARD_TYPE_MONSTER = 4;
		const uint REWARD_TYPE_TICKET  = 5; ///< ガチャチケット

		public string				rewardKey = string.Empty;			// 報酬キー
		public uint				amount;				// 報酬量
		public uint				needPoint;			// 報酬獲得に必要なポイント数
		public uint				rewardType;			// 報酬タイプ
		public int					granted;			// 報酬獲得済み
		public uint 				monsterId;			// モンスター報酬の場合は0以外の値が入る
		public int                  ticketId = 0;       // ガチャチケット
		public int avatarId = 0;// 報酬にアバターが含まれるフラグが立っている場合はそのIDをいれておく。いずれにしてもスタックしない

		/// <summary>
		/// granted keeps its default of 0, so a reward built this way reads as not granted.
		/// </summary>
		public RewardInfo()
		{
			rewardKey = string.Empty;
			amount = 0;
			needPoint = 0;
			rewardType = 0;
			monsterId = 0;
			this.ticketId = 0;
			this.avatarId = 0;
		}

		public RewardInfo(string key, uint amt, uint point, uint type, int grant)
		{
			rewardKey = key;
			amount = amt;
			needPoint = point;
			rewardType = type;
			granted = grant;
			monsterId = 0;
			this.ticketId = 0;
			this.avatarId = 0;
		}

		/// <summary>
		/// 獲得済みかフラグの取得
		/// </summary>
		/// <returns>獲得済みの場合はtrue。それ以外ならfalse。</returns>
		public bool IsGranted
		{
			// Only exactly 1 counts as granted; any other value, including other non-zero ones,
			// reads as false.
			get { return (granted==1)?true:false; }
		}

		/// <summary>
		/// 報酬の名前の取得
		/// </summary>
		public string GetRewardName()
		{
			// The localized text for rewardKey is fetched for every type, but only the mino, free
			// point and gold cases use it.
			string typeRewardStr = LocalizedData.GetText(710, rewardKey, false);
			string quantityStr = string.Empty;
			string retStr = string.Empty;

			Localization localPtr = Localization.instance;
			
			switch(rewardType)
			{
			// ミノ
			case REWARD_TYPE_MINO:
				// Mino rewards read as text, then amount, then the "Kosuu" unit: amount 3 gives
				// the text followed by "3" and the unit.
				quantityStr = localPtr.Get("Kosuu");
				retStr = String.Format("{0}{1}{2}", typeRewardStr, this.amount, quantityStr );
				break;

				// フリーポイント
			case REWARD_TYPE_FP:
				// Free points and gold put the amount first, for example 500 followed by the text.
				retStr = amount + typeRewardStr;
				break;

				// ゴールド
			case REWARD_TYPE_GOLD:
				retStr = amount + typeRewardStr;
				break;

				// モンスター
			case REWARD_TYPE_MONSTER:
			{
				// モンスター名
				if( this.monsterId != 0 )
				{
					// A monster reward ignores the key text and uses the monster's name; with
					// monsterId 0 the name stays empty.
					retStr = LocalizedData.GetText(100, this.monsterId.ToString(), false);	
				}
				break;
			}

			case REWARD_TYPE_TICKET:
				// Ticket rewards need a positive ticketId and pass amount as the unit count;
				// otherwise the name stays empty.
				if (this.ticketId > 0)
				{
					retStr = GachaList.GetGachaTicketNameWithUnitCount(this.ticketId, (int)this.amount);
				}
				break;

			default:
				Debug.LogError("unknown rewardType : {0} (rewardKey:{1})", rewardType, rewardKey);
				break;
			}

			return retStr;
		}
	}

	/// <summary>
	/// ボタンの情報
	/// </summary>
	public class ButtonInfo
	{
		public string buttonId;
		public string title;
		public string message;

		public bool IsAvailable
		{
			get
			{
				// The button is usable only when its ID, title and message are all non-empty.
				return (!string.IsNullOrEmpty(this.buttonId) && !string.IsNullOrEmpty(this.title) && !string.IsNullOrEmpty(this.message));
			}
		}
	}

	/// <summary>
	/// ランキングユーザー情報
	/// </summary>
	public class RankingUser
	{
		public string								gameuserId;				// ゲームユーザーID 最大26桁以内
		public int									rank;					// ランキング順位 最大9桁以内
		public int									point;					// イベントポイント 最大10桁以内
		public string								nickname;				// ニックネーム 最大30桁以内
		public uint									level;					// レベル 最大4桁以内
		public int									avatarId;				// アバターID 最大10桁以内
		public string								viewUserUid;			// 詳細表示に使用するユーザーUID
		public DateTime								updateDate;				// ランキング集計日時
		public UserMonsterData.Info					leader;					// リーダー情報
		public int									toBorderPoint;			// 上位ランキングとのポイント差
		public int									totalPower;				// モンスターデータ総合力
		public int									spaceHeight;			// 履歴表示のスペース高レベル
		public DateTime								lastLoginDate;			// 最終ログイン日
	};

	/// <summary>
	/// ランキングリスト
	/// </summary>
	public class RankingList
	{
		/// <summary>
		/// userRankingNum is the element count of userRankingList, which starts as null.
		/// </summary>
		public int									userRankingNum;			// ユーザーランキング一覧要素数 最大2桁以内 
		public RankingUser [] 						userRankingList = null;	// ユーザーランキングリスト
		public DateTime								rankAggregateDate;		// ランキング集計日時
	};
}//ObneRix.Event
