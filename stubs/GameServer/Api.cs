// Stand-in game server API: index.php?api=NAME, a form in, {"result"...} out with result_data as JSON text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace GameServer
{
	/// <summary>
	/// One posted request: api name and form fields (first value of each key).
	/// </summary>
	public sealed class Request
	{
		public string Api;
		public Dictionary<string, string> Form = new Dictionary<string, string>();
		public Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();

		public string this[string key]
		{
			get
			{
				string v;
				return Form.TryGetValue(key, out v) ? v : string.Empty;
			}
		}

		public long Long(string key, long def = 0)
		{
			long v;
			return long.TryParse(this[key], out v) ? v : def;
		}

		/// <summary>
		/// A list of ids sent as "1,2,3" (any of , | * or space between).
		/// </summary>
		public List<long> Ids(string key)
		{
			var list = new List<long>();
			foreach (string s in this[key].Split(new char[] { ',', '|', '*', ' ', ':' }, StringSplitOptions.RemoveEmptyEntries))
			{
				long v;
				if (long.TryParse(s.Trim(), out v))
				{
					list.Add(v);
				}
			}
			return list;
		}
	}

	/// <summary>
	/// An answer: result_info ("" is success), result_data and the login-only fields.
	/// </summary>
	public sealed class Reply
	{
		public string Info = string.Empty;
		public JsonNode Data;
		public bool IsLogin;

		public static Reply Ok(JsonNode data)
		{
			return new Reply { Data = data };
		}

		public static Reply Fail(string info)
		{
			return new Reply { Info = info };
		}
	}

	public sealed partial class Api
	{
		private static readonly JsonSerializerOptions JsonOut = new JsonSerializerOptions
		{
			Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
		};

		// APIs that run before a session exists.
		private static readonly HashSet<string> NoSession = new HashSet<string>
		{
			"Login", "Relogin", "CreateAccount", "FixCreateAccount", "EndTakeover", "SearchUserFromUid", "GetServerTime",
		};

		private readonly GameState _state;
		private readonly int _port;
		/// <summary>Every device's account on this server, this one's among them (Accounts keeps the list).</summary>
		public List<GameState> Everyone;
		private readonly Dictionary<string, Func<Request, Reply>> _handlers = new Dictionary<string, Func<Request, Reply>>();
		private readonly Random _random = new Random();

		public Api(GameState state, int port)
		{
			_state = state;
			_port = port;
			RegisterSession();
			RegisterMaster();
			RegisterUser();
			RegisterQuest();
			RegisterMonster();
			RegisterGacha();
			RegisterFriend();
			RegisterOther();
			RegisterRaid();
			RegisterPvP();
		}

		private void On(string api, Func<Request, Reply> handler)
		{
			_handlers[api] = handler;
		}

		public IEnumerable<string> ApiNames
		{
			get { return _handlers.Keys; }
		}

		public async Task Handle(HttpContext context)
		{
			await Handle(context, await ReadRequest(context));
		}

		public static async Task<Request> ReadRequest(HttpContext context)
		{
			var req = new Request();
			req.Api = context.Request.Query["api"].ToString();
			foreach (var q in context.Request.Query)
			{
				if (q.Key != "api")
				{
					req.Form[q.Key] = q.Value.ToString();
				}
			}
			if (context.Request.HasFormContentType)
			{
				IFormCollection form = await context.Request.ReadFormAsync();
				foreach (var f in form)
				{
					req.Form[f.Key] = f.Value.Count > 0 ? f.Value[0] : string.Empty;
				}
				foreach (IFormFile file in form.Files)
				{
					using (var ms = new MemoryStream())
					{
						await file.CopyToAsync(ms);
						req.Files[file.Name] = ms.ToArray();
					}
				}
			}
			return req;
		}

		public async Task Handle(HttpContext context, Request req)
		{
			Reply reply;
			lock (_state.Lock)
			{
				reply = Dispatch(req);
			}
			string text = Envelope(reply);
			Console.WriteLine("api " + req.Api + " -> " + (reply.Info == string.Empty ? "ok" : reply.Info));
			context.Response.ContentType = "application/json; charset=utf-8";
			await context.Response.WriteAsync(text, Encoding.UTF8);
		}

		private Reply Dispatch(Request req)
		{
			Func<Request, Reply> handler;
			if (string.IsNullOrEmpty(req.Api) || !_handlers.TryGetValue(req.Api, out handler))
			{
				// An API the stand-in does not know: the client shows its unknown-error path.
				return Reply.Fail("unknown");
			}
			if (!NoSession.Contains(req.Api))
			{
				string key = req["session_key"];
				if (_state.SessionKey.Length == 0 || (key.Length != 0 && key != _state.SessionKey))
				{
					return Reply.Fail("invalid_session_key");
				}
			}
			try
			{
				return handler(req);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("api " + req.Api + " failed: " + e);
				return Reply.Fail("unknown");
			}
		}

		private string Envelope(Reply reply)
		{
			var env = new JsonObject
			{
				["result"] = reply.Info.Length == 0 ? "1" : "0",
				["result_info"] = reply.Info,
				["result_data"] = reply.Data == null ? string.Empty : reply.Data.ToJsonString(JsonOut),
				["result_info_debug"] = string.Empty,
				["error_info"] = string.Empty,
				["result_code"] = 0,
				["session_key"] = _state.SessionKey,
			};
			if (reply.IsLogin)
			{
				env["session_id"] = _state.SessionId;
				env["session_id2"] = _state.SessionId2;
				env["privilege_info"] = GameState.Str(_state.Root, "privilegeInfo");
				env["version_info"] = new JsonArray(string.Empty, string.Empty, string.Empty);
				env["login_date"] = GameState.Now();
			}
			return env.ToJsonString(JsonOut);
		}

		private static JsonObject Empty()
		{
			return new JsonObject();
		}

		private string NewKey()
		{
			byte[] b = new byte[16];
			_random.NextBytes(b);
			return Convert.ToHexString(b).ToLowerInvariant();
		}
	}
}
