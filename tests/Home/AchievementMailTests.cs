using System;
using System.Linq;
using Tests.Support;
using Xunit;

namespace Tests.Home
{
	public class AchievementMailTests
	{
		/// <summary>
		/// From the home screen's mail button to the mail list; opening the system mail that holds a
		/// present (100 free points in the server's seed) receives it: the server hands the attachment
		/// over and the player's free points grow by it, the mail's text shows them, and the mail is
		/// marked read.
		/// </summary>
		[Fact]
		public void OpeningAMailReceivesItsPresent()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				Play.Start(server);
				Assert.True(Play.ToHome());
				uint freePoint = UserData.info.freePoint;

				Assert.True(Play.TapWhenShown(Play.Gui + "uiTop_HomeTop/HomeWidget_Mail/Home/WidgetMail"));
				Assert.True(Frames.RunUntil(() => Host.Program.Screen().Contains("/name \"Present\""), 60, Play.FrameMs));
				string row = Host.Program.Screen().Split('\n').First(line => line.EndsWith("/name \"Present\""));
				Assert.True(Play.TapWhenShown(row.Substring(0, row.LastIndexOf("/name ", StringComparison.Ordinal)) + "/mail"));

				Assert.True(Frames.RunUntil(() => Host.Program.Resolve(Play.Gui + "mailReadFromAdmin/DialogPanel/button01") != null, 60, Play.FrameMs));
				Assert.Contains(Play.Gui + "mailReadFromAdmin/DialogPanel/TextPanel/Text \"100\"", Host.Program.Screen());
				Assert.Equal(freePoint + 100, UserData.info.freePoint);
				Assert.Equal(1, FriendData.GetMails().First(mail => mail.subject == "Present").status);
			}
		}

		/// <summary>
		/// From the home screen's achievement button to the achievement list the server answers; the
		/// achieved mission's reward (500 coins in the server's seed) is received from its dialog: the
		/// server marks it received and the player's coins grow by it.
		/// </summary>
		[Fact]
		public void ReceivingAnAchievementsRewardAddsItToThePlayer()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				Play.Start(server);
				Assert.True(Play.ToHome());
				uint money = UserData.Money;

				Assert.Null(Play.TapInTurn("uiTop_HomeTop/HomeWidget_Achievement/Home/WidgetAchievement",
					"uiTop_AchievementTop/ListView/000", "AchievementInfo/DialogPanel/AchievementReward/achievementReceive"));

				Assert.True(Frames.RunUntil(() => AchievementData.GetStatus(1) == AchievementData.STATUS_RECEIVED, 60, Play.FrameMs));
				Assert.Equal(money + 500, UserData.Money);
				Assert.Contains(Play.Gui + "CommonView/status/coin \"" + (money + 500) + "\"", Host.Program.Screen());
			}
		}
	}
}
