using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tests.Battle;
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
		/// it and is ready, this game, the room's host, starts, and the co-op battle begins in both. This game
		/// sends an emoticon, which shows over its hero in the second game, and stocks its leader's skill once charged (a
		/// touch on its icon), which the second game shows over that hero and the turn's attack uses. The second hard-drops its pieces
		/// until its field has topped out its hero's HP away and gives up on its continue dialog; this game
		/// plays on with the tests' player, its field still while each turn's attack waits for both players,
		/// until the boss falls. Both show the co-op result, offer the partner a friend request (this game
		/// sends it, the second declines) and are back on the quest screen.
		/// </summary>
		[Fact]
		public void TwoHostsMeetInACoopRoomAndPlayTheBattleToBothResults()
		{
			using (GameServerProcess server = new GameServerProcess("--event none"))
			{
				SceneController scenes = Play.Start(server);
				// after the start, which makes every static of the game's code anew
				PhotonNetwork.relayPort = SecondHost.FreePort();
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

					// the emoticon button (top left of the screen), then the first emoticon of its list: it shows over this
					// game's hero in both games (tried again until the field takes touches, once the battle's start is over)
					ObnerixMain main = ObnerixMainAccessor.Main;
					Assert.True(Frames.RunUntil(() =>
					{
						Touch(36, 48);
						Touch(150, 46);
						return Frames.RunUntil(() => Host.Program.Screen().Contains(Balloon + " \"Hello!\"\n"), 1, Play.FrameMs);
					}, 60));
					Assert.True(second.Shows(Balloon + " \"Hello!\"", null));

					// this game's player clears lines, keeping them in stock, until its leader's skill is charged; a touch on the
					// leader's icon (the top of the left column) and the confirm's stock button stock it: the second game shows it
					// over this game's hero, and the turn's attack uses it (the leader's gauge starts again)
					PuzzlePlayer player = new PuzzlePlayer(main) { FlickRows = 9 };
					MonsterFrameBattle leader = UnityEngine.Object.FindObjectsOfType<MonsterFrameBattle>().OrderByDescending(f => f.transform.position.y).First();
					Assert.True(Frames.RunUntil(() => { player.Step(); return leader.IsMax(); }, 60, Play.FrameMs));
					player.Release();
					player.FlickRows = 2;
					Assert.True(Frames.RunUntil(() =>
					{
						Touch(68, 550);
						return Host.Program.Resolve(Play.Gui + "SkillConfirm2Coop/DialogPanel/button01") != null;
					}, 60));
					Assert.True(Play.TapWhenShown(Play.Gui + "SkillConfirm2Coop/DialogPanel/button01"));
					Assert.True(Frames.RunUntil(() => mode.GetMySkillStock() == 0, 10, Play.FrameMs));
					Assert.True(second.Shows(SkillBalloon, null));

					// the guest tops out and gives up; meanwhile this game waits, its turns passing at its time limit
					string giveUp = Play.Gui + "doYouContinueWithRequireCountWithCurrentCountCoop/DialogPanel/button00";
					Task<bool> guestGiveUp = Task.Run(() => second.Shows(giveUp, "key UpArrow") && second.TapWhenShown(giveUp));
					Assert.True(Frames.RunUntil(() => guestGiveUp.IsCompleted, 180, Play.FrameMs));
					Assert.True(guestGiveUp.Result);
					Assert.True(Frames.RunUntil(() => mode.GetMySkillStock() < 0, 60, Play.FrameMs));
					Assert.False(leader.IsMax());
					Task<bool> guestResult = Task.Run(() => second.TapWhenShown(Play.Gui + "Tips/DialogPanel/button00")
						&& second.Shows(Play.Gui + "uiTop_ResultCoop", null) && LeaveResult(second.Shows, second.TapWhenShown, false)
						&& second.Shows(QuestScreen, null));

					// this game plays on to the boss's fall, its field still while each turn's attack goes on
					BattleQuest battle = mode.GetComponentInChildren<BattleQuest>();
					int waits = 0;
					bool still = true;
					Assert.True(Frames.RunUntil(() =>
					{
						player.Step();
						ModeObnerixQuestCoop.PhotonPhase phase = mode.GetPhotonPhaseFromId(mode.PlayerID);
						if (phase == ModeObnerixQuestCoop.PhotonPhase.WaitAttackMode_e || phase == ModeObnerixQuestCoop.PhotonPhase.WaitSkillCheck_e)
						{
							waits++;
							still &= main.getEngineState() != DRASANEX.ObnerixCore.ObnerixCore.State.stateFalling
								&& main.getEngineState() != DRASANEX.ObnerixCore.ObnerixCore.State.stateLock;
						}
						return mode.MainTurn == ModeObnerixQuest.Turn.Quest_Clear_End_e;
					}, 240, Play.FrameMs));
					player.Release();
					Assert.True(0 < waits && still);
					Assert.True(0 < battle.HeroHP);
					Assert.True(Play.TapWhenShown(Play.Gui + "Tips/DialogPanel/button00"));
					Assert.True(Frames.RunUntil(() => scenes.CurrentScene is ModeQuest && null != scenes.CurrentScene.GetComponentInChildren<ResultCoop>(), 120, Play.FrameMs));
					Assert.True(LeaveResult(Shows, Play.TapWhenShown, true));
					Assert.True(Frames.RunUntil(() => guestResult.IsCompleted && Host.Program.Resolve(QuestScreen) != null, 120, Play.FrameMs));
					Assert.True(guestResult.Result);
				}
				PhotonNetwork.Disconnect();
			}
		}

		// the balloon over a player's hero
		private const string Balloon = Play.Gui + "ModeObnerixQuestBase/emoticon/CommentBalloon/Label";
		// the stocked skill's mark over this game's hero in the partner's game
		private const string SkillBalloon = Play.Gui + "BattleBBase/SkillBalloon0/Node_Skill";
		private const string QuestScreen = Play.Gui + "uiTop_QuestTop";

		/// <summary>A touch on the battle screen at a point of the 640x960 layout (from its top left), down one frame and up the next.</summary>
		private static void Touch(float x, float y)
		{
			Transform top = SceneBase._nguiTop.transform;
			Vector3 world = top.TransformPoint(new Vector3(x - SceneBase._screen.designWidth / 2, SceneBase._screen.designHeight / 2 - y, 0));
			Vector2 at = Host.Program.Resolve("/UI_Root/Camera").GetComponent<Camera>().WorldToScreenPoint(world);
			EngineHost.SetTouches(new UnityEngine.Touch(1, at, TouchPhase.Began));
			Frames.RunUntil(() => true);
			EngineHost.SetTouches(new UnityEngine.Touch(1, at, TouchPhase.Ended));
			Frames.RunUntil(() => true);
		}

		/// <summary>The result's next until it offers the partner a friend request, which is sent (its sent notice closed) or declined.</summary>
		private static bool LeaveResult(Func<string, string, bool> shows, Func<string, bool> tapWhenShown, bool send)
		{
			string request = Play.Gui + "DialogFriendCheckAtBattleResultCoop";
			return shows(request, "tap " + Play.Gui + "CommonView/title/button_determine")
				&& tapWhenShown(request + "/DialogPanel/" + (send ? "button01" : "button00"))
				&& (!send || tapWhenShown(Play.Gui + "FriendSend/DialogPanel/button00"));
		}

		/// <summary>As SecondHost.Shows, in this game: runs frames until the object at path shows, the command going in once a second meanwhile.</summary>
		private static bool Shows(string path, string command)
		{
			int frames = 0;
			return Frames.RunUntil(() =>
			{
				if (0 == ++frames % 60) Host.Program.Run(command);
				return Host.Program.Resolve(path) != null;
			}, 120, Play.FrameMs);
		}

		/// <summary>
		/// A friend-only room's name keeps the whole game user id, so two players whose ids differ only in
		/// their leading digits do not get the same room.
		/// </summary>
		[Fact]
		public void FriendOnlyRoomNamesOfDifferentPlayersDiffer()
		{
			Assert.Equal("201234567890-q1-m1", MatchingPUNObject.createFriendOnlyRoomName("q1", "m1", "201234567890"));
			Assert.NotEqual(MatchingPUNObject.createFriendOnlyRoomName("q1", "m1", "201234567890"),
				MatchingPUNObject.createFriendOnlyRoomName("q1", "m1", "221234567890"));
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
