using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tests.Support;
using UnityEngine;
using Xunit;

namespace Tests.Online
{
	public class CoopTests
	{
		/// <summary>
		/// Online co-op from the start in two running games: this one and a second host process against the
		/// same game server (each its own account). Both pick the co-op special quest and free matching; this
		/// game finds no room and opens one (starting the room relay, the Photon stand-in), the second joins
		/// it and is ready, this game, the room's host, starts, and the co-op battle begins in both. Both then
		/// play it: each hard-drops its pieces where they fall until its field has topped out its hero's HP
		/// away, each gives up on its continue dialog, and both show the co-op result.
		/// </summary>
		[Fact]
		public void TwoHostsMeetInACoopRoomAndPlayTheBattleToBothResults()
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

					string giveUp = Play.Gui + "doYouContinueWithRequireCountWithCurrentCountCoop/DialogPanel/button00";
					Task<bool> guestResult = Task.Run(() => second.Shows(giveUp, "key UpArrow") && second.TapWhenShown(giveUp)
						&& second.Shows(Play.Gui + "uiTop_ResultCoop", null));
					int frame = 0;
					Assert.True(Frames.RunUntil(() =>
					{
						if (0 == ++frame % 2) EngineHost.PressKey(KeyCode.UpArrow);
						else EngineHost.ReleaseKey(KeyCode.UpArrow);
						return Host.Program.Resolve(giveUp) != null;
					}, 120, Play.FrameMs));
					EngineHost.ReleaseKey(KeyCode.UpArrow);
					Assert.Equal(0u, mode.GetComponentInChildren<BattleQuest>().HeroHP);
					Assert.True(Play.TapWhenShown(giveUp));
					Assert.True(Frames.RunUntil(() => guestResult.IsCompleted && scenes.CurrentScene is ModeQuest
						&& null != scenes.CurrentScene.GetComponentInChildren<ResultCoop>(), 180, Play.FrameMs));
					Assert.True(guestResult.Result);
				}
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
