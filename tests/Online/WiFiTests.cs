using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Tests.Support;
using Xunit;

namespace Tests.Online
{
	public class WiFiTests
	{
		private const string Entrance = Play.Gui + "uiTop_ModeWiFi/CommonView/uiTop_WiFiEntrance/Entrance/";
		private const string TimeLimit = Play.Gui + "uiTop_ModeWiFi/CommonView/title/TimeLimitPopup/popup";

		/// <summary>
		/// Local Wi-Fi play from the title in two running games: this one creates a lobby (its TNet game server
		/// and lobby on loopback), a second host process lists it, joins and is ready (its lobby showing the time
		/// limit this game, the lobby's host, picked), and this game starts the battle, which begins in both and
		/// runs on that time limit. The guest's field then tops out: this game's thumbnail of it shows its right columns
		/// and top rows, it has lost, and both games show their results (this one first, the guest second) and post them
		/// to the server.
		/// </summary>
		[Fact]
		public void SecondHostJoinsTheLobbyAndTheBattleIsPlayedToItsResult()
		{
			string lobbyPort = SecondHost.FreePort().ToString();
			string before = Environment.GetEnvironmentVariable("TNET_LOBBY_PORT");
			Environment.SetEnvironmentVariable("TNET_LOBBY_PORT", lobbyPort);
			try
			{
				using (GameServerProcess server = new GameServerProcess("--event none"))
				{
					SceneController scenes = Play.Start(server);
					Assert.True(ToEntrance(Play.TapWhenShown) && Play.TapWhenShown(Entrance + "Button_create"));
					string lobby = Play.Gui + "uiTop_ModeWiFi/CommonView/uiTop_WiFiLobbyHost/";
					Assert.True(Frames.RunUntil(() => Host.Program.Resolve(lobby + "ButtonUnder") != null, 60, Play.FrameMs));
					// the lobby's host picks the battle's time limit
					Assert.True(Play.TapWhenShown(TimeLimit) && Play.TapWhenShown(TimeLimit + "/Drop-down List/60"));

					using (SecondHost second = new SecondHost(server.BaseUrl, new Dictionary<string, string> { { "TNET_LOBBY_PORT", lobbyPort } }))
					{
						string guestLobby = Play.Gui + "uiTop_ModeWiFi/CommonView/uiTop_WiFiLobbyClient/";
						Task<bool> guest = Task.Run(() => ToEntrance(second.TapWhenShown) && second.TapWhenShown(Entrance + "Button_select")
							&& second.TapWhenShown(Play.Gui + "uiTop_ModeWiFi/CommonView/uiTop_WiFiLobbySelect/ListView/000")
							&& second.Shows(TimeLimit + "/Label \"60\"", null) && second.TapWhenShown(guestLobby + "ButtonUnder"));
						// the guest's row shows in the host's lobby; once it is ready the host's start begins the battle
						Assert.True(Frames.RunUntil(() => Host.Program.Screen().Contains(lobby + "ListView/001/Node_player/Label_name \"Player2\""), 240, Play.FrameMs));
						int frames = 0;
						Assert.True(Frames.RunUntil(() =>
						{
							if (++frames % 30 == 0) Host.Program.Tap(lobby + "ButtonUnder");
							return scenes.CurrentScene is ModeObnerixQuestWiFi;
						}, 120, Play.FrameMs));
						Assert.True(guest.Result);
						Assert.True(Frames.RunUntil(() => second.Output.Contains("scene load : ModeObnerixQuestWiFi"), 60, Play.FrameMs));
						// the battle runs on the time limit picked, counting down from its start
						Assert.True(Frames.RunUntil(() => 0f < NetWiFiObjectUtil.GetLimitTime() && NetWiFiObjectUtil.GetLimitTime() < 58f, 30, Play.FrameMs));
						Assert.False(NetWiFiObjectUtil.IsLimitInfinity());

						// the guest hard-drops (its first pieces moved to the right wall) every half second, and every 2.5 s once
						// this game's thumbnail of its field shows the stack past row 7 (the field goes out every 2 s), until the
						// thumbnail, 10x18 as the field, shows the right columns and the top rows; it then tops out: it loses, and
						// both games show their results and post them
						MatrixThumbnail thumb = UnityEngine.Object.FindObjectsOfType<NetWiFiObject>().First(o => o.isSetMatrixThumb()).GetMatrixThumb();
						int[,] cells = (int[,])typeof(MatrixThumbnail).GetField("mColBuf", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(thumb);
						Assert.Equal(new[] { 10, 18 }, new[] { cells.GetLength(0), cells.GetLength(1) });
						int drops = 0;
						frames = 0;
						Assert.True(Frames.RunUntil(() =>
						{
							if (++frames % (Enumerable.Range(0, 10).Any(x => cells[x, 7] >= 0) ? 150 : 30) == 0)
							{
								for (int r = 0; drops < 3 && r < 5; r++) { second.Command("key RightArrow"); second.Command("wait 2"); }
								second.Command("key UpArrow");
								drops++;
							}
							return Enumerable.Range(0, 18).Any(y => cells[9, y] >= 0) && Enumerable.Range(0, 10).Any(x => cells[x, 14] >= 0);
						}, 120, Play.FrameMs));
						for (int i = 0; i < 20; i++) { second.Command("key UpArrow"); second.Command("wait 15"); }
						guest = Task.Run(() => second.TapWhenShown(Play.Gui + "Tips/DialogPanel/button00")
							&& second.TapWhenShown(Play.Gui + "resultWiFiPlay/DialogPanel/button00"));
						Assert.True(Play.TapWhenShown(Play.Gui + "Tips/DialogPanel/button00"));
						Assert.Equal(1, UnityEngine.Object.FindObjectOfType<ObnerixMainWiFi>().Rank);
						Assert.True(Play.TapWhenShown(Play.Gui + "resultWiFiPlay/DialogPanel/button00"));
						Assert.True(Frames.RunUntil(() => guest.IsCompleted && Host.Program.Resolve(lobby + "ButtonUnder") != null, 120, Play.FrameMs));
						Assert.True(guest.Result);
						Assert.Equal(2, server.Output.Split("api MultiPvPEndBattle -> ok").Length - 1);
					}
					TNet.TNServerInstance.Stop();
				}
			}
			finally
			{
				Environment.SetEnvironmentVariable("TNET_LOBBY_PORT", before);
			}
		}

		/// <summary>The terms, the title's Wi-Fi button, and the about-Wi-Fi-play dialog a first visit shows.</summary>
		private static bool ToEntrance(Func<string, bool> tapWhenShown)
		{
			return tapWhenShown(Play.Gui + "termsOfService/DialogPanel/Terms/button_agree")
				&& tapWhenShown(Play.Gui + "title/TitleMenu/StartToWiFi")
				&& tapWhenShown(Play.Gui + "aboutWiFiPlay/DialogPanel/button00");
		}
	}
}
