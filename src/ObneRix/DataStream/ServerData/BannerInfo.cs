/*
 * Serializable record for one banner entry in the Home namespace: display order, banner name,
 * ticker text, link type and the date span it is shown in.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using ObneRix.DataStream.ServerData.Gacha;
using ObneRix.Event;

//TETRiS固有の定義
namespace ObneRix.DataStream.ServerData
{
	namespace Home
	{

		[Serializable]
		public class BannerInfo
		{
			public int			viewOrder;
			public string		bannerName;
			public string		ticker;
			public string		linkType;
			public DateTime		startDate;
			public DateTime		endDate;
		}
	}
}
