using DRASANEX.ObnerixCore;
using Tests.Support;
using UnityEngine;
using Xunit;

namespace Tests.Battle
{
	public class QuestScreenTests
	{
		private const string Gui = Play.Gui;

		private static bool Shown(string text)
		{
			return Frames.RunUntil(() => Host.Program.Screen().Contains(Gui + text), 60, Play.FrameMs);
		}

		/// <summary>
		/// The players who cleared a mission, from its row in the mission list: the server lists
		/// the users who cleared it with the time their battle took, and a player's row opens that
		/// player's deck, whose HP is the player's base HP and the main monsters' HP; Return goes
		/// back to the list, whose other row opens the other player's deck.
		/// </summary>
		[Fact]
		public void ClearedPlayersOfAMissionAndTheirDecksAreShown()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				Play.Start(server);
				Assert.True(Play.ToHome());
				Assert.Null(Play.TapInTurn("uiTop_HomeTop/HomeWidget_Quest/Home/WidgetQuest", "uiTop_QuestTop/QuestMap/MAP_000/rootNode/iconNode/node01",
					"uiTop_QuestTop/MissionListView//clearPlayer"));
				string list = "uiTop_QuestTop/ClearUserListView/";
				Assert.True(Shown(list + "000/name \"Friend A\"") && Shown(list + "000/score \"00:01:35\""));
				Assert.True(Shown(list + "001/name \"Stranger\"") && Shown(list + "001/score \"00:02:20\""));

				Assert.True(Play.TapWhenShown(Gui + list + "001"));
				string deck = "uiTop_ClearDeckView/clearDeck/";
				Assert.True(Shown(deck + "user_data/name \"Stranger\""));
				// 480 base HP, then monster 6 at level 4 (532) and monster 4 at level 3 (444); their costs 5 and 5
				Assert.True(Shown(deck + "monster_formation/status/totalhp \"1456\"") && Shown(deck + "monster_formation/status/cost \"10\""));
				Assert.True(Play.TapWhenShown(Gui + "CommonView/title/button_return"));
				Assert.True(Frames.RunUntil(() => Host.Program.Resolve(Gui + "uiTop_ClearDeckView") == null, 60, Play.FrameMs));
				Assert.True(Shown(list + "001/name \"Stranger\""));
				Assert.True(Play.TapWhenShown(Gui + list + "000"));
				Assert.True(Shown(deck + "user_data/name \"Friend A\""));
			}
		}

		/// <summary>
		/// A quest won with a helper who is not a friend, while the mission's early-clear bonus has
		/// places left: the quest map's ticker tells how many, the seeded stranger is offered among
		/// the helpers, and after the battle the result's Next offers the friend request, which the
		/// server takes; then the bonus dialog shows the crystals EndBattle paid, and back on the
		/// quest map the ticker counts the clear (one place fewer).
		/// </summary>
		[Fact]
		public void QuestWonWithAStrangerOffersTheFriendRequestAndPaysTheEarlyClearBonus()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				SceneController scenes = Play.Start(server);
				Assert.True(Play.ToHome());
				Assert.True(Play.TapWhenShown(Gui + "uiTop_HomeTop/HomeWidget_Quest/Home/WidgetQuest"));
				Assert.True(Shown("CommonView/ticker/message \"Early clear bonus! The next 3 to clear Into the forest get 5 crystals\""));
				Assert.Null(Play.TapInTurn("uiTop_QuestTop/QuestMap/MAP_000/rootNode/iconNode/node01", "uiTop_QuestTop/MissionListView/"));
				Assert.True(Shown("uiTop_QuestTop/HelperListView/002/name \"Stranger\""));
				Assert.Null(Play.TapInTurn("uiTop_QuestTop/HelperListView/002/select_button", "Help/HelpBase/DialogPanel/return",
					"tutorialQuestDeckCheck/DialogPanel/button00", "CommonView/title/button_determine"));
				uint crystals = UserData.ClippedPaidPoint;

				// the battle seeds its numbers from the clock once loaded: fixed seeds, and frames of a fixed 1/30 s
				Assert.True(Frames.RunUntil(() => scenes.CurrentScene is ModeObnerixQuest, 60, Play.FrameMs));
				ModeObnerixQuest mode = (ModeObnerixQuest)scenes.CurrentScene;
				Assert.True(Frames.RunUntil(() => mode.MainTurn == ModeObnerixQuest.Turn.FirstScenarioCheck_e));
				RandomGenerator.Initialize(7u);
				UnityEngine.Random.InitState(7);
				EngineHost.FixedFrameDelta = 1f / 30f;
				Assert.True(Frames.RunUntil(() => mode.MainTurn == ModeObnerixQuest.Turn.Battle_e));
				ObnerixMain main = ObnerixMainAccessor.Main;
				PuzzlePlayer player = new PuzzlePlayer(main);
				Assert.True(Frames.RunUntil(() =>
				{
					player.Step();
					return mode.MainTurn == ModeObnerixQuest.Turn.Quest_Clear_End_e || main.getEngineState() == ObnerixCore.State.stateTopOut;
				}, 120));
				Assert.Equal(ModeObnerixQuest.Turn.Quest_Clear_End_e, mode.MainTurn);
				player.Release();
				EngineHost.FixedFrameDelta = 0f;

				// the result, whose Next (after the level-up's) offers the friend request
				string request = Gui + "DialogFriendCheckAtBattleResult/DialogPanel/";
				Assert.True(Frames.RunUntil(() => Host.Program.Tap(Gui + "Tips/DialogPanel/button00"), 60, Play.FrameMs));
				Assert.True(Frames.RunUntil(() =>
				{
					Host.Program.Tap(Gui + "CommonView/title/button_determine");
					return Host.Program.Resolve(request + "button01") != null;
				}, 60, Play.FrameMs));
				Assert.True(Shown("DialogFriendCheckAtBattleResult/DialogPanel/MailSender/sender_name \"Stranger\""));
				Assert.Null(Play.TapInTurn("DialogFriendCheckAtBattleResult/DialogPanel/button01", "FriendSend/DialogPanel/button00"));
				Assert.Contains("api RequestFriend -> ok", server.Output);

				Assert.True(Shown("QuestClearBonusAtResult/DialogPanel/BonusClear/Bonus"));
				Assert.Equal(crystals + 5, UserData.ClippedPaidPoint);
				Assert.True(Play.TapWhenShown(Gui + "QuestClearBonusAtResult/DialogPanel/button00"));
				Assert.True(Shown("CommonView/ticker/message \"Early clear bonus! The next 2 to clear Into the forest get 5 crystals\""));
			}
		}

		/// <summary>
		/// A list slid out while it still slides in (the screen left at once, as the main menu allows
		/// during the slide-in): its tweening ends with the slide-out, so the screen's Bye, which
		/// waits for it, lets the screen go.
		/// </summary>
		[Fact]
		public void ListSlidOutWhileSlidingInEndsItsTweening()
		{
			Frames.Fresh();
			ListViewBase list = new GameObject("List").AddComponent<ListViewBase>();
			list.easeIn(new Vector3(640f, 0f, 0f), Vector3.zero, 0.2f);
			EngineHost.RunFrame();
			list.easeOut(new Vector3(640f, 0f, 0f), 0.2f);
			Assert.True(Frames.RunUntil(() => !list.IsTweening, 2));
		}
	}
}
