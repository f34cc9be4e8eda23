// Runs the game server stand-in (stubs/GameServer) on a free loopback port for the tests that reach it.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tests.Support
{
	public sealed class GameServerProcess : IDisposable
	{
		private readonly Process process;
		private readonly StringBuilder output = new StringBuilder();

		public string BaseUrl { get; private set; }

		/// <summary>What the stand-in printed so far: one line for each API it answered.</summary>
		public string Output
		{
			get { lock (output) return output.ToString(); }
		}

		public GameServerProcess() : this(string.Empty)
		{
		}

		/// <summary>The stand-in with further options, e.g. "--data FILE" for another seed.</summary>
		public GameServerProcess(string options) : this(options, FreePort())
		{
		}

		/// <summary>The stand-in on a given port, e.g. started again where a running game points.</summary>
		public GameServerProcess(string options, int port)
		{
			string repo = Host.StartupScene.FindRepo();
			ProcessStartInfo start = new ProcessStartInfo("dotnet",
				"run --no-build --project \"" + Path.Combine(repo, "stubs", "GameServer") + "\" -- --port " + port + " " + options);
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.RedirectStandardError = true;
			process = Process.Start(start);
			process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
			process.ErrorDataReceived += (s, e) => { };
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
			BaseUrl = "http://127.0.0.1:" + port + "/";

			DateTime until = DateTime.UtcNow.AddSeconds(60);
			while (DateTime.UtcNow < until)
			{
				try
				{
					using (TcpClient client = new TcpClient())
					{
						client.Connect(IPAddress.Loopback, port);
						return;
					}
				}
				catch (SocketException)
				{
					if (process.HasExited) break;
					Thread.Sleep(200);
				}
			}
			throw new InvalidOperationException("the game server stand-in did not start");
		}

		private static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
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
