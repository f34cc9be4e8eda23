/*
 * Serializable container that groups home data: button and banner lists, achievement and friend
 * summaries, sale and event data, and the server's current time in nowDate.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using ObneRix.DataStream.ServerData.Shop;
using ObneRix.Event;
using ObneRix.DataStream.ServerData.Home;

namespace ObneRix.DataStream.ServerData
{
	[Serializable]
	public class HomeInfo
	{
		public Home.ButtonInfo[]			buttonInfo = null;
		public Home.BannerInfo[]			bannerInfo = null;
		public AchievementData.List			achievementUserData = null;
		public FriendData.TopData			friendTopData = null;
		public SaleInfo						saleInfo = null;
		public EventInfo					eventInfo = null;
		public DateTime						nowDate;
	}

}
