// Stand-in for the game server: answers index.php?api=NAME, the connect-URL file and the download side on 127.0.0.1.
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Logging;

namespace GameServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			// Settings: command line first, then environment, then defaults.
			int port = 8980;
			string dataPath = null;
			string eventText = Environment.GetEnvironmentVariable("GAMESERVER_EVENT");
			string portText = Environment.GetEnvironmentVariable("GAMESERVER_PORT");
			string dataText = Environment.GetEnvironmentVariable("GAMESERVER_DATA");
			string privilegeText = Environment.GetEnvironmentVariable("GAMESERVER_PRIVILEGE");
			for (int i = 0; i < args.Length; i++)
			{
				if ((args[i] == "--port" || args[i] == "-p") && i + 1 < args.Length)
				{
					portText = args[++i];
				}
				else if (args[i].StartsWith("--port="))
				{
					portText = args[i].Substring(7);
				}
				else if (args[i] == "--data" && i + 1 < args.Length)
				{
					dataText = args[++i];
				}
				else if (args[i].StartsWith("--data="))
				{
					dataText = args[i].Substring(7);
				}
				else if (args[i] == "--event" && i + 1 < args.Length)
				{
					eventText = args[++i];
				}
				else if (args[i].StartsWith("--event="))
				{
					eventText = args[i].Substring(8);
				}
				else if (args[i] == "--privilege" && i + 1 < args.Length)
				{
					privilegeText = args[++i];
				}
				else if (args[i] == "--help" || args[i] == "-h")
				{
					Console.WriteLine("GameServer [--port N] [--data gamedata.json] [--event raid|pvp|none] [--privilege INFO]   (env GAMESERVER_PORT, GAMESERVER_DATA, GAMESERVER_EVENT, GAMESERVER_PRIVILEGE)");
					return 0;
				}
			}
			if (!string.IsNullOrEmpty(portText) && (!int.TryParse(portText, out port) || port <= 0 || port > 65535))
			{
				Console.Error.WriteLine("bad port: " + portText);
				return 2;
			}
			dataPath = FindDataFile(dataText);
			if (dataPath == null)
			{
				Console.Error.WriteLine("gamedata.json not found");
				return 2;
			}

			GameState state = GameState.Load(dataPath);
			if (!string.IsNullOrEmpty(eventText))
			{
				// The event GetEventInfo names, over the data file's "current".
				state.CurrentEvent = eventText == "none" ? string.Empty : eventText;
			}
			if (!string.IsNullOrEmpty(privilegeText))
			{
				// The first account's privilege_info at login, over the data file's "privilegeInfo".
				state.Root["privilegeInfo"] = privilegeText;
			}
			Api api = new Api(state, port);
			Download download = new Download(state, port);
			Accounts accounts = new Accounts(api, state, dataPath, port);

			var cert = TlsSniff.CreateCertificate();
			var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { Args = new string[0] });
			builder.Logging.ClearProviders();
			builder.WebHost.ConfigureKestrel(options =>
			{
				options.AddServerHeader = false;
				// One port speaks both: plain HTTP, or TLS when the first byte is a handshake.
				options.Listen(IPAddress.Loopback, port, listen =>
				{
					listen.Protocols = HttpProtocols.Http1;
					listen.Use(TlsSniff.Middleware(cert));
				});
			});
			var app = builder.Build();
			app.Run(async context =>
			{
				string path = context.Request.Path.Value ?? "/";
				try
				{
					if (path == "/index.php" || path == "/index.php/")
					{
						await accounts.Handle(context);
					}
					else if (path.StartsWith("/connect/"))
					{
						await download.ConnectFile(context);
					}
					else if (path.StartsWith("/download/") || path == "/download")
					{
						await download.Handle(context);
					}
					else
					{
						context.Response.StatusCode = 404;
					}
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("error " + path + ": " + e);
					if (!context.Response.HasStarted)
					{
						context.Response.StatusCode = 500;
					}
				}
			});
			Console.WriteLine("GameServer listening on 127.0.0.1:" + port + " (http and https), data " + dataPath);
			Console.WriteLine("event " + (state.CurrentEvent.Length == 0 ? "none" : state.CurrentEvent));
			Console.WriteLine("serverURL 127.0.0.1:" + port + "  connect file http://127.0.0.1:" + port + "/connect/");
			app.Run();
			return 0;
		}

		private static string FindDataFile(string given)
		{
			if (!string.IsNullOrEmpty(given))
			{
				return File.Exists(given) ? Path.GetFullPath(given) : null;
			}
			string[] tries = {
				Path.Combine(AppContext.BaseDirectory, "gamedata.json"),
				Path.Combine(Directory.GetCurrentDirectory(), "gamedata.json"),
			};
			foreach (string t in tries)
			{
				if (File.Exists(t))
				{
					return t;
				}
			}
			return null;
		}
	}
}
