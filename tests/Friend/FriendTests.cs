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

		private static bool Shown(string line)
		{
			return Frames.RunUntil(() => Host.Program.Screen().Contains(Play.Gui + line + "\n"), 30, Play.FrameMs);
		}
	}
}
