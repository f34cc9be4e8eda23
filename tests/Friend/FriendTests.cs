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

				Assert.Null(Play.TapInTurn("CommonView/menu/button_friend", "uiTop_FriendTop/SystemMenuListView/friendRequest",
					"uiTop_FriendTop/uiTop_FriendRequestList/FriendListView/000/detail"));
				Assert.True(Shown("FriendDetail/avatar/name \"Applicant\""));
				Assert.Null(Play.TapInTurn("FriendDetail/right_button", "doYouRequestFriend/DialogPanel/button01",
					"registrationFriend/DialogPanel/button00"));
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

				Assert.Null(Play.TapInTurn("CommonView/menu/button_friend", "uiTop_FriendTop/SystemMenuListView/friendList",
					"uiTop_FriendTop/uiTop_FriendList/FriendListView/000/mail"));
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

		/// <summary>
		/// The friend menu's refusals: the request the server holds is opened and denied, which the
		/// game asks to confirm and then reports, and the server drops it: its friend list, fetched
		/// again, does not hold the sender; a search for an id no player has is answered not found,
		/// and after that dialog the search window is back with the id typed.
		/// </summary>
		[Fact]
		public void AReceivedRequestIsDeniedAndASearchForAnUnknownIdIsNotFound()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				Play.Start(server);
				Assert.True(Play.ToHome());

				Assert.Null(Play.TapInTurn("CommonView/menu/button_friend", "uiTop_FriendTop/SystemMenuListView/friendRequest",
					"uiTop_FriendTop/uiTop_FriendRequestList/FriendListView/000/detail", "FriendDetail/left_button"));
				Assert.True(Shown("doYouDenialFriendRequest/DialogPanel/MailSender/sender_name \"Applicant\""));
				Assert.True(Play.TapWhenShown(Play.Gui + "doYouDenialFriendRequest/DialogPanel/button01"));
				Assert.True(Play.TapWhenShown(Play.Gui + "deniedFriendRequest/DialogPanel/button00"));
				Assert.Equal(0, FriendData.GetReceiveNum());
				Assert.Null(FriendData.GetFriend("100000000005"));

				Assert.DoesNotContain("100000000005", Play.ServerAnswer("GetFriendList").GetRawText());

				Assert.True(Play.TapWhenShown(Play.Gui + "CommonView/title/button_return"));
				Assert.True(Play.TapWhenShown(Play.Gui + "uiTop_FriendTop/SystemMenuListView/friendSearch"));
				const string window = "uiTop_FriendTop/uiTop_FriendSearch/DialogFriendSearch/Window/";
				Assert.True(Play.TapWhenShown(Play.Gui + window + "Input"));
				foreach (string key in new[] { "Alpha9", "Alpha8", "Alpha7", "Alpha6" }) Host.Program.Run("key " + key);
				Assert.True(Play.TapWhenShown(Play.Gui + window + "search"));
				Assert.True(Play.TapWhenShown(Play.Gui + "errFriendNotFoundWithErrorNum/DialogPanel/button00"));
				Assert.True(Shown(window + "Input/Input_Label \"9876\""));
			}
		}

		private static bool Shown(string line)
		{
			return Frames.RunUntil(() => Host.Program.Screen().Contains(Play.Gui + line + "\n"), 30, Play.FrameMs);
		}
	}
}
