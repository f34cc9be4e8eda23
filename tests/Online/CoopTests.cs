using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tests.Support;
using Xunit;

namespace Tests.Online
{
	public class CoopTests
	{
		/// <summary>
		/// Online co-op from the start in two running games: this one and a second host process against the
		/// same game server (each its own account). Both pick the co-op special quest and free matching; this
		/// game finds no room and opens one (starting the room relay, the Photon stand-in), the second joins
		/// it and is ready, this game, the room's host, starts, and the co-op battle begins in both. The second
		/// then leaves and the host plays for it: this game's stock releases hurt the enemies, the quest is
		/// cleared and the co-op result shows.
		/// </summary>
		[Fact]
		public void TwoHostsMeetInACoopRoomAndTheBattleStartsInBoth()
		{
			using (GameServerProcess server = new GameServerProcess("--event none"))
			{
				PhotonNetwork.relayPort = SecondHost.FreePort();
				SceneController scenes = Play.Start(server);
				Assert.True(Play.ToHome());
				Assert.True(ToCoopRoom(Play.TapWhenShown));
				Assert.True(Frames.RunUntil(() => Host.Program.Resolve(Play.Gui + "CoopRoom/host_button") != null, 60, Play.FrameMs));

				using (SecondHost second = new SecondHost(server.BaseUrl, new Dictionary<string, string> { { "PHOTON_RELAY_PORT", PhotonNetwork.relayPort.ToString() } }))
				{
					Task<bool> guest = Task.Run(() => second.ToHome() && ToCoopRoom(second.TapWhenShown) && second.TapWhenShown(Play.Gui + "CoopRoom/button"));
					// the guest's row shows in the room, and once it is ready the host's Go starts the battle
					Assert.True(Frames.RunUntil(() => Host.Program.Resolve(Play.Gui + "CoopRoom/player2/frame") != null, 240, Play.FrameMs));
					int frames = 0;
					Assert.True(Frames.RunUntil(() =>
					{
						if (++frames % 30 == 0) Host.Program.Tap(Play.Gui + "CoopRoom/host_button");
						return scenes.CurrentScene is ModeObnerixQuestCoop;
					}, 120, Play.FrameMs));
					ModeObnerixQuestCoop mode = (ModeObnerixQuestCoop)scenes.CurrentScene;
					Assert.True(Frames.RunUntil(() => mode.MainTurn == ModeObnerixQuest.Turn.Battle_e, 120, Play.FrameMs));
					Assert.True(guest.Result);
					Assert.Equal(2, PhotonNetwork.playerList.Length);
					Assert.True(Frames.RunUntil(() => second.Output.Contains("scene load : ModeObnerixQuestCoop"), 60, Play.FrameMs));
				}
				ModeObnerixQuestCoop coop = (ModeObnerixQuestCoop)scenes.CurrentScene;
				BattleQuest battle = coop.GetComponentInChildren<BattleQuest>();
				Tests.Battle.PuzzlePlayer player = new Tests.Battle.PuzzlePlayer(ObnerixMainAccessor.Main);
				long enemyHp = battle.EnemyModel.Sum(enemy => (long)enemy.HP);
				bool hurt = false;
				Assert.True(Frames.RunUntil(() =>
				{
					player.Step();
					hurt |= battle.EnemyModel.Sum(enemy => (long)enemy.HP) < enemyHp;
					return coop.MainTurn == ModeObnerixQuest.Turn.Quest_Clear_End_e;
				}, 200, Play.FrameMs));
				Assert.True(hurt);
				Assert.True(Play.TapWhenShown(Play.Gui + "Tips/DialogPanel/button00"));
				Assert.True(Frames.RunUntil(() => scenes.CurrentScene is ModeQuest && null != scenes.CurrentScene.GetComponentInChildren<ResultCoop>(), 90, Play.FrameMs));
				PhotonNetwork.Disconnect();
			}
		}

		/// <summary>Home -> quest -> the special quests -> the co-op quest -> its mission -> free matching -> the deck check's determine.</summary>
		private static bool ToCoopRoom(Func<string, bool> tapWhenShown)
		{
			foreach (string path in new string[] { "CommonView/menu/button_quest", "uiTop_QuestTop/QuestMap/MAP_000/node_special",
				"uiTop_ObneRix.Event.SpecialQuestTop/ListView/000", "warningCoopNetwork/DialogPanel/button00", "uiTop_QuestTop/MissionListView/",
				"SelectCoopRoomMode/free", "Help/HelpBase/DialogPanel/return", "CommonView/title/button_determine" })
			{
				if (!tapWhenShown(Play.Gui + path)) return false;
			}
			return true;
		}
	}
}
