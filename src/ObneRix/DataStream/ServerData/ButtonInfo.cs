/*
 * Serializable record for one button entry in the Home namespace: display order, seconds to show,
 * message, button type, a date span and a banner name.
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
		public class ButtonInfo
		{
			public int			viewOrder;
			public int			viewSeconds;
			public string		message;
			public string		buttonType;
			public DateTime		startDate;
			public DateTime		endDate;
			public string		bannerName;
		}
	}
}
