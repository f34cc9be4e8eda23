using System;
using System.IO;
using System.Text.Json.Nodes;
using Tests.Support;
using Xunit;

namespace Tests.Home
{
	public class AvatarMenuTests
	{
		/// <summary>
		/// The system menu's avatar list when the master's first avatar is an NPC's (genderType 2, not
		/// listed): the player's avatar 2 is the list's first item, and that item shows the check.
		/// </summary>
		[Fact]
		public void AvatarListChecksTheCurrentAvatarWhenTheMasterSkipsAnNpcAvatar()
		{
			JsonNode data = JsonNode.Parse(File.ReadAllText(Path.Combine(Host.StartupScene.FindRepo(), "stubs", "GameServer", "gamedata.json")));
			data["master"]["avatars"][0]["genderType"] = 2;
			data["user"]["avatarId"] = 2;
			string seed = Path.Combine(Path.GetTempPath(), "obnerix-avatar-" + Guid.NewGuid().ToString("N") + ".json");
			File.WriteAllText(seed, data.ToJsonString());
			using (GameServerProcess server = new GameServerProcess("--data \"" + seed + "\""))
			{
				Play.Start(server);
				Assert.True(Play.ToHome());
				Assert.Null(Play.TapInTurn("uiTop_HomeTop/HomeWidget_System/Home/WidgetSystem", "uiTop_SystemMenuTop/SystemMenuListView/Avatar"));
				string list = Play.Gui + "uiTop_AvatarMenu/ListView/";
				Assert.True(Frames.RunUntil(() => Host.Program.Resolve(list + "2") != null, 60, Play.FrameMs));
				string screen = Host.Program.Screen();
				Assert.Contains(list + "1/check_icon00 ", screen);
				Assert.DoesNotContain(list + "2/check_icon00 ", screen);
			}
			File.Delete(seed);
		}
	}
}
