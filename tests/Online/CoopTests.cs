using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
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
		/// it and is ready, this game, the room's host, starts, and the co-op battle begins in both.
		/// </summary>
		[Fact]
		public void TwoHostsMeetInACoopRoomAndTheBattleStartsInBoth()
		{
			using (GameServerProcess server = new GameServerProcess("--event none"))
			{
				PhotonNetwork.relayPort = FreePort();
				SceneController scenes = Play.Start(server);
				Assert.True(Play.ToHome());
				Assert.True(ToCoopRoom(Play.TapWhenShown));
				Assert.True(Frames.RunUntil(() => Host.Program.Resolve(Play.Gui + "CoopRoom/host_button") != null, 60, Play.FrameMs));

				using (SecondHost second = new SecondHost(server.BaseUrl, PhotonNetwork.relayPort))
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

		private static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>A second game: the host program in its own process, driven by its typed commands.</summary>
		private sealed class SecondHost : IDisposable
		{
			private readonly Process process;
			private readonly StringBuilder output = new StringBuilder();
			private readonly BlockingCollection<string> lines = new BlockingCollection<string>();

			public SecondHost(string serverUrl, int relayPort)
			{
				string repo = Host.StartupScene.FindRepo();
				string save = Path.Combine(Path.GetTempPath(), "obnerix-tests-" + Guid.NewGuid().ToString("N"));
				ProcessStartInfo start = new ProcessStartInfo("dotnet", "run --no-build --project \"" + Path.Combine(repo, "host")
					+ "\" -- --server " + serverUrl + " --save \"" + save + "\"");
				start.UseShellExecute = false;
				start.RedirectStandardInput = true;
				start.RedirectStandardOutput = true;
				start.RedirectStandardError = true;
				start.Environment["PHOTON_RELAY_PORT"] = relayPort.ToString();
				process = Process.Start(start);
				process.OutputDataReceived += (s, e) =>
				{
					if (e.Data == null) return;
					lock (output) output.AppendLine(e.Data);
					lines.Add(e.Data);
				};
				process.ErrorDataReceived += (s, e) => { };
				process.BeginOutputReadLine();
				process.BeginErrorReadLine();
			}

			/// <summary>As Play.ToHome: the terms, the title, the login dialogs.</summary>
			public bool ToHome()
			{
				return TapWhenShown(Play.Gui + "termsOfService/DialogPanel/Terms/button_agree")
					&& TapWhenShown(Play.Gui + "title/TitleMenu/TapToStart")
					&& TapWhenShown(Play.Gui + "LoginBonusFriendPoint/DialogPanel/button00")
					&& TapWhenShown(Play.Gui + "GachaNews/DialogPanel/button00");
			}

			public string Output
			{
				get { lock (output) return output.ToString(); }
			}

			private void Send(string command)
			{
				process.StandardInput.WriteLine(command);
				process.StandardInput.Flush();
			}

			/// <summary>Asks for the screen until the object at path shows, then taps it a second later.</summary>
			public bool TapWhenShown(string path)
			{
				DateTime until = DateTime.UtcNow.AddSeconds(120);
				while (DateTime.UtcNow < until && !process.HasExited)
				{
					while (lines.TryTake(out _)) { }
					Send("screen");
					// an unknown command answers with the command list: the end of the screen
					Send("end");
					string line;
					bool shown = false;
					while (lines.TryTake(out line, 30000) && !line.StartsWith("commands:"))
					{
						shown |= line.StartsWith(path + " ") || line.StartsWith(path + "/");
					}
					if (shown)
					{
						Send("wait 30");
						Send("tap " + path);
						return true;
					}
					Thread.Sleep(500);
				}
				return false;
			}

			public void Dispose()
			{
				try
				{
					if (!process.HasExited) process.Kill(true);
				}
				catch (InvalidOperationException)
				{
				}
				process.Dispose();
			}
		}
	}
}
