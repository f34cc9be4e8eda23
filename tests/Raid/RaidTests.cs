using System;
using System.IO;
using System.Text.Json.Nodes;
using DRASANEX.ObnerixCore;
using Tests.Battle;
using Tests.Support;
using Xunit;

namespace Tests.Raid
{
	public class RaidTests
	{
		private const string Gui = Play.Gui;

		/// <summary>
		/// The raid event from the home screen: its widget opens the event top with the live bosses,
		/// a boss's detail closed with Return leaves the boss rows answering (the row opens its detail
		/// again), the player's own boss is attacked for one event stamina with a friend's help and the deck,
		/// and the raid battle is fought with the engine's keys until the boss falls; EndRaidBattle
		/// sends the damage, the server takes it off the boss and pays the win, the raid result
		/// screen shows the money, experience and score it answered, and the event's ranking then
		/// holds the player's new points.
		/// </summary>
		[Fact]
		public void RaidBattleDamageReachesTheServerAndTheResultScreen()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				SceneController scenes = Play.Start(server);
				Assert.True(Play.ToHome());
				Assert.True(Play.TapWhenShown(Gui + "uiTop_HomeTop/HomeWidget_EventRaid/Home/WidgetEventRaid"));
				Assert.True(Play.TapWhenShown(Gui + "tutorialRaidStep1/DialogPanel/button00"));
				string boss = Gui + "uiTop_ObneRix.Event.RaidEventTop/ListView/000";
				Assert.True(Frames.RunUntil(() => Host.Program.Screen().Contains(boss + "/hp \"1,500\""), 60, Play.FrameMs));
				Assert.True(Play.TapWhenShown(boss));
				string attack = Gui + "uiTop_ObneRix.Event.RaidBossDetail/RaidMission_Information/Button_magni_one";
				Assert.True(Play.TapWhenShown(Gui + "tutorialRaidStep2/DialogPanel/button00"));
				Assert.True(Frames.RunUntil(() => Host.Program.Resolve(attack) != null, 60, Play.FrameMs));
				Assert.True(Play.TapWhenShown(Gui + "CommonView/title/button_return"));
				Assert.True(Frames.RunUntil(() => Host.Program.Resolve(attack) == null, 60, Play.FrameMs));
				Assert.True(Play.TapWhenShown(boss));
				Assert.Null(Play.TapInTurn("uiTop_ObneRix.Event.RaidBossDetail/RaidMission_Information/Button_magni_one", "UseGutsConfirm/DialogPanel/button01",
					"uiTop_QuestTop/HelperListView/000/select_button", "Help/HelpBase/DialogPanel/return", "CommonView/title/button_determine"));

				// the battle seeds its numbers from the clock once loaded: fixed seeds instead
				Assert.True(Frames.RunUntil(() => scenes.CurrentScene is ModeObnerixQuestRaid, 60, Play.FrameMs));
				ModeObnerixQuestRaid mode = (ModeObnerixQuestRaid)scenes.CurrentScene;
				Assert.True(Frames.RunUntil(() => mode.MainTurn == ModeObnerixQuest.Turn.QuestStart_e));
				RandomGenerator.Initialize(7u);
				UnityEngine.Random.InitState(7);
				Assert.True(Frames.RunUntil(() => mode.MainTurn == ModeObnerixQuest.Turn.Battle_e));
				ObnerixMain main = ObnerixMainAccessor.Main;
				BattleQuest battle = mode.GetComponentInChildren<BattleQuest>();
				PuzzlePlayer player = new PuzzlePlayer(main);
				Assert.Equal(1500u, battle.StartRaidBossHP);
				uint money = UserData.GetStatus().money;
				Assert.True(Frames.RunUntil(() =>
				{
					player.Step();
					return mode.MainTurn == ModeObnerixQuest.Turn.Quest_Clear_End_e || main.getEngineState() == ObnerixCore.State.stateTopOut;
				}, 180));
				Assert.Equal(ModeObnerixQuest.Turn.Quest_Clear_End_e, mode.MainTurn);
				Assert.Equal(1500u, battle.GetRaidBattleDamage());

				// the tips after the clear, then EndRaidBattle and the raid result
				Assert.True(Frames.RunUntil(() => Host.Program.Tap(Gui + "Tips/DialogPanel/button00"), 60, Play.FrameMs));
				Assert.True(Frames.RunUntil(() => scenes.CurrentScene is ModeQuest && null != scenes.CurrentScene.GetComponentInChildren<ResultRaid>(), 60, Play.FrameMs));
				// the win's money, paid by the server only when the damage took the boss's last HP
				Assert.Equal(money + 300, UserData.GetStatus().money);
				string result = Gui + "uiTop_ResultRaid/Event/Raid/RaidResultWin/";
				Assert.True(Frames.RunUntil(() => Host.Program.Screen().Contains(result + "Reward/GoldV \"300\"")
					&& Host.Program.Screen().Contains(result + "Reward/ExpV \"20\""), 60, Play.FrameMs));
				// the score: discovery 50, joining 10 + 1500 damage / 100, the finish 100
				Assert.True(Play.TapWhenShown(Gui + "CommonView/title/button_determine"));
				Assert.True(Frames.RunUntil(() => Host.Program.Screen().Contains(result + "Score/GetScore/point \"175\""), 60, Play.FrameMs));
				// its rewards, then the event's ranking as the server counts it now
				Assert.Null(Play.TapInTurn("getRaidReward/DialogPanel/button00", "CommonView/title/button_determine",
					"uiTop_ObneRix.Event.RaidEventInformation/Event_Information/Event_tabbutton/total"));
				string me = Gui + "uiTop_ObneRix.Event.RaidRanking/ListView/003/";
				Assert.True(Frames.RunUntil(() => Host.Program.Screen().Contains(me + "name \"Player\"")
					&& Host.Program.Screen().Contains(me + "score \"175\""), 60, Play.FrameMs));
			}
		}

		/// <summary>
		/// Event stamina bought back with crystals: with one event stamina left, the boss detail's
		/// full attack (three) opens RecoveryGuts, which asks the server's price and buys the refill;
		/// the crystals are taken, the event stamina is full and the attack goes on to the helpers.
		/// </summary>
		[Fact]
		public void ShortEventStaminaIsBoughtBackWithCrystals()
		{
			JsonNode data = JsonNode.Parse(File.ReadAllText(Path.Combine(Host.StartupScene.FindRepo(), "stubs", "GameServer", "gamedata.json")));
			data["events"]["raid"]["user"]["eventStamina"] = 1;
			string seed = Path.Combine(Path.GetTempPath(), "obnerix-guts-" + Guid.NewGuid().ToString("N") + ".json");
			File.WriteAllText(seed, data.ToJsonString());
			using (GameServerProcess server = new GameServerProcess("--data \"" + seed + "\""))
			{
				Play.Start(server);
				Assert.True(Play.ToHome());
				uint crystals = UserData.ClippedPaidPoint;
				Assert.Null(Play.TapInTurn("uiTop_HomeTop/HomeWidget_EventRaid/Home/WidgetEventRaid",
					"tutorialRaidStep1/DialogPanel/button00", "uiTop_ObneRix.Event.RaidEventTop/ListView/000",
					"tutorialRaidStep2/DialogPanel/button00"));
				Assert.Equal(1u, ObneRix.Event.Raid.GetNowEventStamina());
				Assert.Null(Play.TapInTurn("uiTop_ObneRix.Event.RaidBossDetail/RaidMission_Information/Button_magni_four",
					"doYouRecoverTheGuts/DialogPanel/button01", "fullRecoverTheGuts/DialogPanel/button00"));
				Assert.Equal(crystals - 5, UserData.ClippedPaidPoint);
				Assert.True(Frames.RunUntil(() => Host.Program.Screen().Contains(Gui + "uiTop_QuestTop/HelperListView/000/select_button"), 60, Play.FrameMs));
				Assert.Equal(10u, ObneRix.Event.Raid.GetNowEventStamina());
			}
		}
	}
}
