using Tests.Support;
using Xunit;

namespace Tests.Home
{
	public class SerialCodeTests
	{
		private const string Input = Play.Gui + "uiTop_SystemMenuSerialCode/DialogSerialCode/Window/Input";

		/// <summary>
		/// The serial code screen, through the achievement that links to it from the home screen: a code
		/// the server does not know gets its error dialog and the screen stays for another try; the
		/// server's own code is then accepted, and the screen closes after its success dialog.
		/// </summary>
		[Fact]
		public void AnUnknownSerialCodeIsRefusedAndTheRightOneIsAccepted()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				Play.Start(server);
				Assert.True(Play.ToHome());

				Assert.Null(Play.TapInTurn("uiTop_HomeTop/HomeWidget_Achievement/Home/WidgetAchievement",
					"uiTop_AchievementTop/ListView/001", "AchievementInfo/DialogPanel/AchievementReward/challenge"));

				Assert.True(Play.TapWhenShown(Input));
				Type("N", "O");
				Assert.True(Play.TapWhenShown(Play.Gui + "CommonView/title/button_determine"));
				Assert.True(Play.TapWhenShown(Play.Gui + "serialCodeError/DialogPanel/button00"));

				Assert.True(Play.TapWhenShown(Input));
				Type("Backspace", "Backspace", "O", "B", "N", "E", "R", "I", "X", "Alpha2", "Alpha0", "Alpha2", "Alpha6");
				Assert.Contains(Input + "/Label \"obnerix2026\"", Host.Program.Screen());
				Assert.True(Play.TapWhenShown(Play.Gui + "CommonView/title/button_determine"));
				Assert.True(Play.TapWhenShown(Play.Gui + "serialCodeSuccess/DialogPanel/button00"));
				Assert.True(Frames.RunUntil(() => Host.Program.Resolve(Input) == null
					&& Host.Program.Resolve(Play.Gui + "uiTop_SystemMenuTop/SystemMenuListView") != null, 60, Play.FrameMs));
			}
		}

		private static void Type(params string[] keys)
		{
			foreach (string key in keys)
			{
				Host.Program.Run("key " + key);
				int frames = 0;
				Frames.RunUntil(() => ++frames >= 2, 10, Play.FrameMs);
			}
		}
	}
}
