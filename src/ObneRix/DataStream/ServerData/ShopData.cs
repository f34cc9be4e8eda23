/*
 * Serializable shop records: product details with their sale periods and prices, extension data
 * with badge flags, per-user purchase limits and payment results. DateTime here resolves to
 * ObneRix.DateTime, a string-based server date, which is why the code null-checks the dates and
 * calls Parse on them.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace ObneRix.DataStream.ServerData
{
	namespace Shop
	{
		[Serializable]
		public class ShopInfo
		{
			public SaleInfo		saleInfo;
		}

		[Serializable]
		public class ProductDataDetail
		{
			public int id;
			public int game_id;
			public int provider_id;
			public string product_id;
			public int price;					// 値段(円)
			public int item_type;
			public int item_id;
			public int item_quantity;
			public string name;					// ゲーム内での表示名
			public DateTime start_date;			// 販売開始日時
			public DateTime end_date;			// 販売終了日時
			public DateTime create_date;
			public string std_product_id;		// 統合スキル用商品ID
			public int sale_type;				// 特価表示(今回の実装は見た目だけ、最終セール扱いの実装予定なので、消えるかも)(1:NEW商品, 2: HOT商品, 3:残りの個数表示, 4:在庫表示) 
			public int scaling;					// 特価ならこちらに特価率(0-100)が入る
			public string data_code;			// 商品データコード(商品内容一覧表参照)
			public int development_data;
			
			public System.DateTime StartDate
			{
				get
				{
					// A missing start counts as always started, and in EndDate a missing end
					// counts as never ending. IsInSession then uses a half-open span: true at
					// StartDate and false at EndDate itself.
					return null == start_date ? System.DateTime.MinValue : start_date.Parse();
				}
			}
			
			public System.DateTime EndDate
			{
				get
				{
					return null == end_date ? System.DateTime.MaxValue : end_date.Parse();
				}
			}
			
			public bool IsInSession(System.DateTime nowDate)
			{
				return StartDate <= nowDate && nowDate < EndDate;
			}
			
			public int  _master_price;

			/// <summary>
			/// マスターデータとして設定しておく
			/// </summary>
			public void setup()
			{
				// Copies price into _master_price; until then, getMasterPrice returns whatever the
				// field already held, which is 0 for a new object.
				_master_price = price;
			}

			/// <summary>
			/// マスター値段取得(特盛は標準品が入る)
			/// </summary>
			/// <returns>The master price.</returns>
			public int getMasterPrice()
			{
				return _master_price;
			}
		}

		[Serializable]
		public class ProductData
		{
			public ProductDataDetail[] detail;
		}

		//アイテム検索
		public class ProductExData
		{
			public enum TypeId
			{
				none_e = 0,
				minoBonus_e,	///< ミノボーナス
			}
			/// <summary> typeの拡張種別 </summary>
			public enum ExType
			{
				LIMITED_ADDITIONAL = 2,	///< 購入回数制限付きの追加購入(iParam1:回数 iParam4:上限 sParam1:リセット時刻)
			}

			public string productId;
			public int type;		// 0:none 1:ミノ特殊ボーナス
			public int iParam1;		// ミノのタイプ
			public int iParam2;		// バッジ表示
			public int iParam3;
			public int iParam4;
			public string sParam1;
			public string sParam2;
			public string sParam3;
			public string sParam4;
			public DateTime startDate;			// 販売開始日時
			public DateTime endDate;			// 販売終了日時
			/// <summary>
			/// badgeパラメータがBADGE表示ならtrue
			/// </summary>
			public bool IsShowBadge() {
				// Bit 0 of iParam2 shows the badge, and a clear bit 1 makes it scale: iParam2 = 1
				// shows a scaled badge, 3 shows an unscaled one, and 2 shows none.
				return (0 != (iParam2 & 0x0001));
			}
			
			/// <summary>
			/// badgeパラメータのSCALEビットが立っていなければtrue
			/// </summary>
			public bool IsScaleBadge() {
				return (0 == (iParam2 & 0x0002));
			}
		}
		
		#region モンスター所持数制限対応
		public class limitedBonusData
		{
			public string productId;//商品ID
			public int bonusCount;//購入したらmaxになる
			public bool isLimit;//購入制限があるか
			public string resetTime;//次の購入期間
		}
		#endregion モンスター所持数制限対応

		[Serializable]
		public class ProductListResult
		{
			public ProductData[] data;
			public int exDataNum;		// exDataListの要素数
			public ProductExData[] exDataList;	// 拡張データリスト

			#region モンスター所持数制限対応
			public int limitedBonusNum;//limitedBonusListの要素数
			public limitedBonusData[] limitedBonusList;//ユーザが購入したことのある商品で、購入制限があるならば入る/制限がなくなったらリストから削除される
			#endregion モンスター所持数制限対応

		}

		
		[Serializable]
		public class PaymentResultInfo
		{
			public int result;
			public string		info;
			public string		product_id;
			public string		order_id;
			public int			addPaidPoint;
			public int			bonusPaidPoint;
		}

		[Serializable]
		public class PaymentResult
		{
			public int status;						// 0:成功 != 0 失敗
			public uint paidPoint;
			public string		product_id;
			public string		order_id;
			public int			addPaidPoint;
			public int			bonusPaidPoint;
			public int paymentNum;
			public PaymentResultInfo[]	paymentList;
		}

	}
}//namespace ObneRix.DataStream.ServerData
