/*
 * Serializable records for gacha draws and gacha news. GachaResultList carries the drawn monsters
 * along with the draw's bookkeeping values. GachaNewsEx holds a list of GachaNews; once Convert
 * has decoded the message texts, it offers combined views over that list: the joined news IDs, the
 * first URL and one display text.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace ObneRix.DataStream.ServerData.Gacha
{
	/// <summary>
	/// RC_0101_Result用
	/// </summary>
	[Serializable]
	public class GachaResult
	{
		public uint id;						// GainMonster ID //!< ガチャで一旦取得したモンスターの所持モンスターデータ（ローカルデータ）ID。図鑑向けに、モンスターIDとは別に一意のIDを付与する。1スタート。
		public uint monsterId;				// モンスターID //!< 最大6桁以内。
		public int skillIdLeader;			// リーダースキルアクションID //!< 最大7桁以内。
		public int skillIdUse;				// 使用スキルアクションID //!< 最大7桁以内。
		public uint skillLvUse;				// スキルレベル //!< 最大4桁以内。
		public int level;					// レベル //!< 最大4桁以内。
		public int exp;						// 経験値 //!< 最大13桁以内。
		public bool favorite;				// お気に入りフラグ。
		public DateTime createDate;			// モンスターの登録日時。
		public string uid = string.Empty;	// モンスターの一意のID。
	};

	/// <summary>
	/// ガチャをまわした結果のデータクラス
	/// </summary>
	[Serializable]
	public class GachaResultList
	{
		public uint point;					// 最終的な有償ポイント数。
		public uint gachaNum;				// gachaListの要素数。
		public GachaResult[] gachaList;		// ガチャ結果のリスト。gachaNum個の図鑑データクラスの配列。
		public uint gachaId;				// 回したガチャのガチャID。ガチャ抽選結果履歴で使用。
		public string rewardTableId;		// 回したガチャの報酬テーブルレート適用ID。ガチャ抽選結果履歴で使用。
		public int[] rewardIds;				// 回したガチャの報酬テーブルID。サーバーからクライアントに渡す際は10個のデータをlongにまとめた文字列データで渡し、クライアント側で配列に直す。ガチャ抽選結果履歴で使用。
		public int discountUserCount;		// 回したガチャの実行ユーザ別1日あたり実行回数設定値。ガチャ抽選結果履歴で使用。
		public int maxRetryCount;			// 回したガチャの実行ユーザ別1日あたりリトライ実行回数設定値。ガチャ抽選結果履歴で使用。
		public int retryCount;				// リトライによるガチャ実行回数。ガチャ抽選結果履歴・レシート情報で使用。
		public uint costType;				// コストタイプ (0: なし, 1: 有料ポイント, 2: フリーポイント, 4: ゴールド, 5: イベントポイント, 6: コイン)

		public GachaList.Info nextGachaInfo;	// 次回ガチャ情報 (type==4 の場合はnullになるので注意)
		
		public int userStockCount = -1;		// ガチャギミックの演出に使用する値
	};

	/// <summary>
	/// ガチャニュース(個別用)
	/// </summary>
	[Serializable]
	public class GachaNews
	{
		public int order;
		public DateTime endDate;
		public string newsId = string.Empty;
		public string title = string.Empty;
		public string message = string.Empty;
		public string url = string.Empty;
	};

	/// <summary>
	/// ガチャニュース
	/// </summary>
	[Serializable]
	public class GachaNewsEx
	{
		public int newsNum;			// newsListの要素数
		public GachaNews[] newsList;	// ニュースのリスト

		/// <summary>
		/// Replaces each message in place with GetNews.Decode of itself, skipping null entries and
		/// null messages; a second call would run Decode on text that is already decoded.
		/// </summary>
		public void Convert()
		{
			if (newsList == null)
			{
				return;
			}

			// decode
			foreach (GachaNews news in newsList)
			{
				if (news == null || news.message == null)
				{
					continue;
				}

				news.message = GetNews.Decode(news.message);
			}
		}

		// "*" 繋ぎで列挙した newsList内の全ニュースのニュースID
		public string NewsId
		{
			get
			{
				// Joins the non-empty IDs with "*" and no trailing separator: the IDs "a", null,
				// "" and "b" give "a*b", and an empty or missing list gives an empty string.
				string val = string.Empty;

				if (newsList == null)
				{
					return val;
				}

				foreach (GachaNews news in newsList)
				{
					if (news == null || news.newsId == null || news.newsId == string.Empty)
					{
						continue;
					}

					if (val != string.Empty)
					{
						val += "*";
					}
					val += news.newsId;
				}

				return val;
			}
		}

		// 最初にくる url
		public string Url
		{
			get
			{
				string val = string.Empty;

				if (newsList == null)
				{
					return val;
				}

				// Returns the first non-empty url in list order, or an empty string if there is
				// none.
				foreach (GachaNews news in newsList)
				{
					if (news == null || news.url == null || news.url == string.Empty)
					{
						continue;
					}

					val = news.url;
					break;
				}

				return val;
			}
		}

		// Titleを連結したものの後にmessageを連結したもの
		public string Message
		{
			get
			{
				string val = string.Empty;
				string titleOnly = string.Empty;
				string message = string.Empty;

				if (newsList == null)
				{
					return val;
				}

				// タイトル
				int titleCount = 0;
				// The title header lists each non-empty title on its own line. It is kept only
				// when at least two entries have a title, and is then followed by a blank line.
				foreach (GachaNews news in newsList)
				{
					if (news == null || news.title == null || news.title == string.Empty)
					{
						continue;
					}

					titleCount++;
					titleOnly += news.title + "\n";
				}

				// ニュース数1個以下
				if (titleCount <= 1)
				{
					titleOnly = string.Empty;
				}

				if (titleOnly != string.Empty)
				{
					titleOnly += "\n";
				}

				// 内容
				foreach (GachaNews news in newsList)
				{
					if (news == null)
					{
						continue;
					}

					if (news.title != null && news.title != string.Empty)
					{
						message += news.title + "\n";
					}
					if (news.message != null && news.message != string.Empty)
					{
						message += news.message + "\n\n";
					}
				}

				// For two entries T1/M1 and T2/M2 the result is "T1\nT2\n\nT1\nM1\n\nT2\nM2\n\n";
				// with a single titled entry it is just "T1\nM1\n\n".
				return titleOnly + message;
			}
		}
	};

}//namespace ObneRix.DataStream.ServerData.Gacha
