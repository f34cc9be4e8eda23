using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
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

		/// <summary>The characters (hero or enemy category) whose SE the effect page has queued.</summary>
		private static int QueuedSe(int category)
		{
			BattleSeManager se = UnityEngine.Object.FindObjectOfType<DebugResourceTest2EffectSelect>().GetComponent<BattleSeManager>();
			BattleSeManager.Info[] data = (BattleSeManager.Info[])typeof(BattleSeManager).GetField("data", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(se);
			return data.Count(i => i.isUse && i.category == category);
		}

		/// <summary>
		/// The resource tool's effect page with an effect that has an SE (eff_b11_001_01): Enemy All as
		/// the first click queues the enemy's SE, Char All the SE of Player1, Friend and Enemy1, and
		/// Friend plays the effect on the friend.
		/// </summary>
		[Fact]
		public void ResourceToolEffectPagePlaysTheEffectAndSeOnEachCharacter()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				OpenResourceToolPage(server, "EffectBtn#1");
				Assert.Null(Play.TapInTurn(Tool + "Effect1Btn", "uiTop_DebugResourceTest2EffectSelectDialog/DebugTextListView/8"));
				Assert.True(Frames.RunUntil(() => Host.Program.Screen().Contains("\"with SE\""), 30, Play.FrameMs));
				Assert.True(Host.Program.Tap(Play.Gui + Tool + "FireBtnE#1"));
				Assert.Equal(1, QueuedSe(BattleSeManager.CATEGORY_ENEMY));
				Assert.True(Frames.RunUntil(() => QueuedSe(BattleSeManager.CATEGORY_ENEMY) == 0, 10, Play.FrameMs));
				Assert.True(Host.Program.Tap(Play.Gui + Tool + "FireBtnE#2"));
				Assert.Equal(2, QueuedSe(BattleSeManager.CATEGORY_HERO));
				Assert.Equal(1, QueuedSe(BattleSeManager.CATEGORY_ENEMY));
				Assert.True(Frames.RunUntil(() => QueuedSe(BattleSeManager.CATEGORY_HERO) == 0, 10, Play.FrameMs));
				List<string> logged = LogOfTap(Tool + "PlayerBtn4");
				Assert.DoesNotContain(logged, line => line.StartsWith("Exception: "));
				Assert.Contains("eff_b11_001_01 : False", logged);
			}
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
