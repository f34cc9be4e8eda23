using System;
using System.IO;
using System.Text.Json.Nodes;
using Tests.Battle;
using Tests.Support;
using UnityEngine;
using Xunit;

namespace Tests.Start
{
	public class FirstPlayTests
	{
		/// <summary>
		/// A new player (the server's user has no nickname, no monsters and empty decks) plays the
		/// first play from the start: the prologue, the first monster chosen, the tutorial battle
		/// played through (its guided taps, then the pieces placed with the engine's keys), the
		/// nickname typed and checked, the avatar chosen; InitGame registers them and the home screen
		/// shows the new name, with the chosen monster leading the deck the server answered.
		/// </summary>
		[Fact]
		public void NewPlayerPlaysTheFirstPlayToTheHomeScreen()
		{
			string repo = Host.StartupScene.FindRepo();
			JsonNode data = JsonNode.Parse(File.ReadAllText(Path.Combine(repo, "stubs", "GameServer", "gamedata.json")));
			data["user"]["nickname"] = null;
			data["monsters"] = new JsonArray();
			foreach (JsonNode deck in data["decks"].AsArray()) for (int i = 0; i < 8; i++) deck[i] = 0;
			string seed = Path.Combine(Path.GetTempPath(), "obnerix-first-" + Guid.NewGuid().ToString("N") + ".json");
			File.WriteAllText(seed, data.ToJsonString());
			using (GameServerProcess server = new GameServerProcess("--data \"" + seed + "\""))
			{
				SceneController scenes = Play.Start(server);
				Assert.True(Play.TapWhenShown(Play.Gui + "termsOfService/DialogPanel/Terms/button_agree"));
				Assert.True(Play.TapWhenShown(Play.Gui + "title/TitleMenu/TapToStart"));
				// the prologue's pages and dialogs, then the first monster
				string monster = Play.Gui + "uiTop_GameFirst/Tutorial_Monster_Select/monster1/monster1";
				int frames = 0;
				Assert.True(Frames.RunUntil(() =>
				{
					if (++frames % 40 == 0 && !Host.Program.Tap(Play.Gui + "transBtn")) Host.Program.Tap(Play.Gui + "tutorialPrologue/DialogPanel/button00");
					return Host.Program.Resolve(monster) != null;
				}, 120, Play.FrameMs));
				Assert.True(Play.TapWhenShown(monster));
				Assert.True(Play.TapWhenShown(Play.Gui + "CommonView/title/button_determine"));
				Assert.True(Frames.RunUntil(() => scenes.CurrentScene is GameFirstModeObnerixQuest, 60, Play.FrameMs));

				// the battle: the guided taps (and the top-out notice) once shown, the keys once free play is handed over
				EngineHost.FixedFrameDelta = 1f / 30f;
				PuzzlePlayer player = null;
				int shown = 0;
				Assert.True(Frames.RunUntil(() =>
				{
					ObnerixMain main = ObnerixMainAccessor.Main;
					if (null == main) return !(scenes.CurrentScene is GameFirstModeObnerixQuest);
					if (null == player) player = new PuzzlePlayer(main);
					string guide = Play.Gui + "BattlePBase/SelectArea1", topOut = Play.Gui + "tutorialTopOut/DialogPanel/button00";
					if ((null != Host.Program.Resolve(guide) || null != Host.Program.Resolve(topOut)) && ++shown >= 30)
					{
						shown = 0;
						if (!Host.Program.Tap(guide)) Host.Program.Tap(topOut);
					}
					player.Step();
					return !(scenes.CurrentScene is GameFirstModeObnerixQuest);
				}, 240));
				EngineHost.FixedFrameDelta = 0f;

				// the nickname, typed into the field: an NG word is refused (and taken out of the field), a
				// blank name is refused by the server's check, then the name is accepted; then the avatar
				string nameEntry = Play.Gui + "uiTop_GameFirst/Tutorial_NickName/Window/";
				foreach (string name in new[] { "admin", "  ", "\b\bmika" })
				{
					Assert.True(Play.TapWhenShown(nameEntry + "Input"));
					foreach (char c in name)
					{
						KeyCode key = c == ' ' ? KeyCode.Space : c == '\b' ? KeyCode.Backspace : KeyCode.A + (c - 'a');
						EngineHost.PressKey(key);
						Frames.RunUntil(() => true);
						EngineHost.ReleaseKey(key);
						Frames.RunUntil(() => true);
					}
					Assert.True(Play.TapWhenShown(nameEntry + "button_determine"));
					if (name != "\b\bmika") Assert.True(Frames.RunUntil(() => Host.Program.Screen().Contains(nameEntry + "String2 \"StringNG\""), 20, Play.FrameMs));
				}
				Assert.True(Play.TapWhenShown(Play.Gui + "uiTop_GameFirstAvatarMenu/ListView/2"));
				Assert.True(Play.TapWhenShown(Play.Gui + "CommonView/title/button_determine"));

				// home, with what InitGame registered
				Assert.True(Play.PassLogin());
				Assert.Contains(Play.Gui + "CommonView/status/name \"mika\"", Host.Program.Screen());
				Assert.Equal("mika", UserData.info.nickname);
				Assert.Equal(2u, UserData.info.avatarId);
				UserMonsterData.Info leader = UserMonsterData.GetMonster(UserData.info.deck1);
				Assert.NotNull(leader);
				Assert.Equal(1u, leader.monsterId);
			}
			File.Delete(seed);
		}
	}
}
