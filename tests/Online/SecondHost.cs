// A second game for the online tests: the host program (host/) in its own process against the same game server, driven by its typed commands.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Tests.Support;

namespace Tests.Online
{
	/// <summary>A second game: the host program in its own process, driven by its typed commands.</summary>
	internal sealed class SecondHost : IDisposable
	{
		private readonly Process process;
		private readonly StringBuilder output = new StringBuilder();
		private readonly BlockingCollection<string> lines = new BlockingCollection<string>();

		public SecondHost(string serverUrl, IDictionary<string, string> environment)
		{
			string repo = Host.StartupScene.FindRepo();
			string save = Path.Combine(Path.GetTempPath(), "obnerix-tests-" + Guid.NewGuid().ToString("N"));
			ProcessStartInfo start = new ProcessStartInfo("dotnet", "run --no-build --project \"" + Path.Combine(repo, "host")
				+ "\" -- --server " + serverUrl + " --save \"" + save + "\"");
			start.UseShellExecute = false;
			start.RedirectStandardInput = true;
			start.RedirectStandardOutput = true;
			start.RedirectStandardError = true;
			foreach (KeyValuePair<string, string> setting in environment) start.Environment[setting.Key] = setting.Value;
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
				&& PassLogin();
		}

		/// <summary>As Play.PassLogin: closes each login dialog that shows (the stamp sheet by a touch) until the home screen.</summary>
		public bool PassLogin()
		{
			DateTime until = DateTime.UtcNow.AddSeconds(120);
			while (DateTime.UtcNow < until && !process.HasExited)
			{
				List<string> screen = Screen();
				if (screen.Exists(line => line.StartsWith(Play.Gui + "uiTop_HomeTop/HomeWidget_Quest/"))) return true;
				string dialog = Array.Find(Play.LoginDialogs, d => screen.Exists(line => line.StartsWith(Play.Gui + d + "/") || line.StartsWith(Play.Gui + d + " ")));
				if (dialog != null) Send("wait 30\ntap " + Play.Gui + dialog + "\nwait 60");
				else if (screen.Exists(line => line.StartsWith(Play.Gui + "uiTop_LoginBonus/LoginStampSheet/"))) Send("wait 90\nkey Mouse0\nwait 30");
				Thread.Sleep(500);
			}
			return false;
		}

		/// <summary>A free loopback port for a relay or lobby of the test's own.</summary>
		public static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public string Output
		{
			get { lock (output) return output.ToString(); }
		}

		/// <summary>A typed command for the second game (key, wait ...).</summary>
		public void Command(string command)
		{
			Send(command);
		}

		private void Send(string command)
		{
			process.StandardInput.WriteLine(command);
			process.StandardInput.Flush();
		}

		/// <summary>Asks for the screen until the object at path shows, then taps it a second later.</summary>
		public bool TapWhenShown(string path)
		{
			if (!Shows(path, null)) return false;
			Send("wait 30");
			Send("tap " + path);
			return true;
		}

		/// <summary>
		/// Asks for the screen until the object at path shows (or a line as the screen prints it, a path with its label or
		/// sprite); a typed command (a key ...), if any, goes in three times, 6 frames apart, between the looks.
		/// </summary>
		public bool Shows(string path, string command)
		{
			DateTime until = DateTime.UtcNow.AddSeconds(120);
			while (DateTime.UtcNow < until && !process.HasExited)
			{
				for (int i = 0; command != null && i < 3; i++)
				{
					Send(command);
					Send("wait 6");
				}
				if (Screen().Exists(line => line == path || line.StartsWith(path + " ") || line.StartsWith(path + "/"))) return true;
				Thread.Sleep(500);
			}
			return false;
		}

		/// <summary>The lines of the screen the second game prints.</summary>
		private List<string> Screen()
		{
			while (lines.TryTake(out _)) { }
			Send("screen");
			// an unknown command answers with the command list: the end of the screen
			Send("end");
			List<string> screen = new List<string>();
			string line;
			while (lines.TryTake(out line, 30000) && !line.StartsWith("commands:"))
			{
				screen.Add(line);
			}
			return screen;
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
