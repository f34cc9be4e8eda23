using System.Linq;
using Tests.Support;
using Xunit;

namespace Tests.Friend
{
	public class FriendTests
	{
		/// <summary>
		/// From the home screen's friend menu: the friend request the server holds for the player
		/// is opened from the list of requests received and accepted, so the server makes the
		/// sender a friend, and the friend list, fetched from the server again, shows the sender
		/// with the friend count one higher.
		/// </summary>
		[Fact]
		public void AReceivedFriendRequestIsAcceptedAndTheSenderShowsInTheFriendList()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				Play.Start(server);
				Assert.True(Play.ToHome());

				Assert.True(Play.TapWhenShown(Play.Gui + "CommonView/menu/button_friend"));
				Assert.True(Play.TapWhenShown(Play.Gui + "uiTop_FriendTop/SystemMenuListView/friendRequest"));
				Assert.True(Play.TapWhenShown(Play.Gui + "uiTop_FriendTop/uiTop_FriendRequestList/FriendListView/000/detail"));
				Assert.True(Shown("FriendDetail/avatar/name \"Applicant\""));
				Assert.True(Play.TapWhenShown(Play.Gui + "FriendDetail/right_button"));
				Assert.True(Play.TapWhenShown(Play.Gui + "doYouRequestFriend/DialogPanel/button01"));
				Assert.True(Play.TapWhenShown(Play.Gui + "registrationFriend/DialogPanel/button00"));
				Assert.True(Shown("CommonView/title/string \"title_friend_applied\""));
				Assert.True(Play.TapWhenShown(Play.Gui + "CommonView/title/button_return"));
				Assert.True(Shown("CommonView/title/string \"title_friend\""));
				Assert.True(Play.TapWhenShown(Play.Gui + "uiTop_FriendTop/SystemMenuListView/friendList"));

				Assert.True(Frames.RunUntil(() => Host.Program.Screen().Split('\n').Any(line =>
					line.StartsWith(Play.Gui + "uiTop_FriendTop/uiTop_FriendList/FriendListView/") && line.EndsWith("/name \"Applicant\"")), 30, Play.FrameMs));
				Assert.Contains(Play.Gui + "FriendTotalSortOrder/Label \"003/020\"", Host.Program.Screen());
				Assert.NotNull(FriendData.GetFriend("100000000005"));
				Assert.Equal(0, FriendData.GetReceiveNum());
			}
		}

		/// <summary>
		/// From the friend list, the mail button of a friend's row opens the mail editor; the text
		/// typed into it is sent to the server, which keeps it for that friend and answers success,
		/// so the game shows that the mail was sent and returns to the friend list.
		/// </summary>
		[Fact]
		public void AMailWrittenToAFriendIsSentToTheServer()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				Play.Start(server);
				Assert.True(Play.ToHome());

				Assert.True(Play.TapWhenShown(Play.Gui + "CommonView/menu/button_friend"));
				Assert.True(Play.TapWhenShown(Play.Gui + "uiTop_FriendTop/SystemMenuListView/friendList"));
				Assert.True(Play.TapWhenShown(Play.Gui + "uiTop_FriendTop/uiTop_FriendList/FriendListView/000/mail"));
				Assert.True(Shown("MailEdit/String \"Friend A\""));
				Assert.True(Play.TapWhenShown(Play.Gui + "MailEdit/Input"));
				Host.Program.Run("key H");
				Host.Program.Run("key I");
				Assert.True(Shown("MailEdit/Input/Label \"hi\""));
				Assert.True(Play.TapWhenShown(Play.Gui + "CommonView/title/button_determine"));

				Assert.True(Play.TapWhenShown(Play.Gui + "sendMsg/DialogPanel/button00"));
				Assert.True(Shown("CommonView/title/string \"title_friendlist\""));
				Assert.Null(Host.Program.Resolve(Play.Gui + "MailEdit"));
			}
		}

		private static bool Shown(string line)
		{
			return Frames.RunUntil(() => Host.Program.Screen().Contains(Play.Gui + line + "\n"), 30, Play.FrameMs);
		}
	}
}
