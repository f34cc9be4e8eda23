using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using Tests.Support;
using UnityEngine;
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

		private const string Tool = "HomePanel/uiOffset/";

		/// <summary>
		/// From home, with the system menu's debug button (host --debug-page), the resource tool's
		/// monster picker with monster 1 as Player1, Friend and Enemy1; then the page of the given button.
		/// </summary>
		private static void OpenResourceToolPage(GameServerProcess server, string pageButton)
		{
			string save = Frames.Fresh();
			EngineHost.FixedFrameDelta = 0f;
			Frames.NewProcess();
			Host.StartupScene.Build(server.BaseUrl, save, "Boot", true);
			Assert.True(Play.ToHome());
			Assert.Null(Play.TapInTurn("uiTop_HomeTop/HomeWidget_System/Home/WidgetSystem", "Debug/DebugBtn", Tool + "SkillTestBtn#2"));
			foreach (string slot in new[] { "PlayerBtn0", "PlayerBtn4", "EnemyBtn0" })
			{
				Assert.Null(Play.TapInTurn(Tool + slot, "HomePanel/MonsterDialog/DecideBtn"));
				string name = Play.Gui + Tool + slot.Replace("Btn", "Name");
				Assert.True(Frames.RunUntil(() => Host.Program.Resolve(name)?.GetComponent<UILabel>().text == "Monster 1 Lv:1", 30, Play.FrameMs));
			}
			Assert.Null(Play.TapInTurn(Tool + pageButton));
		}

		/// <summary>The lines logged (an exception's as "Exception: " and its text) while the tap and the next second run.</summary>
		private static List<string> LogOfTap(string path)
		{
			List<string> logged = new List<string>();
			LogCallback log = (text, stack, type) => logged.Add((type == LogType.Exception ? "Exception: " : "") + text);
			Application.logMessageReceived += log;
			try
			{
				Assert.True(Host.Program.Tap(Play.Gui + path));
				Frames.RunUntil(() => false, 1, Play.FrameMs);
			}
			finally
			{
				Application.logMessageReceived -= log;
			}
			return logged;
		}

		/// <summary>The resource tool's specific page: Friend plays the friend's motion like the other heroes' buttons.</summary>
		[Fact]
		public void ResourceToolSpecificPagePlaysTheFriend()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				OpenResourceToolPage(server, "EffectBtn#2");
				Assert.True(Frames.RunUntil(() => Host.Program.Resolve(Play.Gui + Tool + "Player0SE") != null, 30, Play.FrameMs));
				Assert.DoesNotContain(LogOfTap(Tool + "PlayerBtn4"), line => line.StartsWith("Exception: "));
			}
		}
	}
}
