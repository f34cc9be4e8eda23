/*
 * Keeps the most recent SaleInfo in one static field shared by the whole process, set through
 * SetSaleInfo. From it the class derives the sale items valid at the server-adjusted current time
 * and the latest end date among them.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;

namespace ObneRix.DataStream.ServerData
{
	namespace Shop
	{
		public static class ShopSaleInfo
		{
			private static SaleInfo _saleInfo = null;

			/// <summary>
			/// 顧客向けメッセージ
			/// </summary>
			public static string TopMessage
			{
				get
				{
					return null == _saleInfo ? string.Empty : _saleInfo.message;
				}
			}

			/// <summary>
			/// セール終了日時（有効なセールが無い場合はDateTime.MinValue返却）
			/// </summary>
			public static System.DateTime SaleEndDate
			{
				get
				{
					ProductExData[] ary = GetAvailableSaleList();
					System.DateTime endDate = System.DateTime.MinValue;
					System.DateTime tmpDate = System.DateTime.MinValue;

					if (null != ary)
					{
						Array.ForEach(ary,
						  (ProductExData info) =>
					      {
					  	    // Items without an end date are skipped, so they never move the
					  	    // result; with end dates of 10:00 and 12:00 the property returns
					  	    // 12:00, and it returns MinValue when no item qualifies.
					  	    if (null != info.endDate)
					  	    {
					  		    tmpDate = info.endDate.Parse();
					  		    if (endDate < tmpDate)
					  		    {
					  			    endDate = tmpDate;
					  		    }
					  	    }
					      }
					    );
					}

					return endDate;
				}
			}

			/// <summary>
			/// セール品目から、有効期限内のみを取得
			/// </summary>
			/// <returns>有効期限内のセール品目</returns>
			public static ProductExData[] GetAvailableSaleList()
			{
				if (null == _saleInfo || null == _saleInfo.saleProductList)
				{
					return null;
				}

				List<ProductExData> retAry = new List<ProductExData>(_saleInfo.saleProductList.Length);
				System.DateTime nowDate = DateTime.AdjustUtcNow;
				foreach (var info in _saleInfo.saleProductList)
				{
					// Validity is judged against DateTime.AdjustUtcNow, the client clock corrected
					// by the server offset. A start equal to now counts as started, an end equal
					// to now counts as expired, and a missing date leaves that side open.
					if (null != info.startDate && nowDate < info.startDate.Parse())
					{
						continue;// 販売開始時刻未到達
					}
					if (null != info.endDate && info.endDate.Parse() <= nowDate)
					{
						continue;// 販売期限外
					}
					retAry.Add(info);
				}
				
				// An empty result comes back as null rather than an empty array, and SaleEndDate
				// checks for that.
				return (retAry.Count <= 0 ? null : retAry.ToArray());
			}

			/// <summary>
			/// セール情報の設定（ホーム画面表示時に使用する）
			/// </summary>
			/// <param name="si">セール情報</param>
			public static void SetSaleInfo(SaleInfo si)
			{
				_saleInfo = si;
			}

			/// <summary>
			/// セール情報の取得（ショップのブラウザWebView表示時に使用する）
			/// </summary>
			/// <returns>セール情報</returns>
			public static SaleInfo GetSaleInfo()
			{
				return _saleInfo;
			}
		}
	}
}//namespace ObneRix.DataStream.ServerData
