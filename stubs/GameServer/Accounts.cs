// Stand-in game server: more than one device. The first device to create an account gets the data file's account; each
// further device (a second host playing co-op with the first) gets one more account of its own, a fresh copy of the data
// file under a new game user id. Requests reach the account by the session id, a login by its game user id.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace GameServer
{
	public sealed class Accounts
	{
		private readonly List<Api> _apis = new List<Api>();
		private readonly List<GameState> _states = new List<GameState>();
		private readonly Dictionary<string, int> _devices = new Dictionary<string, int>();
		private readonly string _dataPath;
		private readonly int _port;

		public Accounts(Api first, GameState state, string dataPath, int port)
		{
			_apis.Add(first);
			_states.Add(state);
			first.Everyone = _states;
			_dataPath = dataPath;
			_port = port;
		}

		public async Task Handle(HttpContext context)
		{
			Request req = await Api.ReadRequest(context);
			Api api;
			lock (_apis)
			{
				api = _apis[Route(req)];
			}
			await api.Handle(context, req);
		}

		private int Route(Request req)
		{
			if (req.Api == "CreateAccount" || req.Api == "FixCreateAccount")
			{
				string device = req["push_id"];
				int known;
				if (device.Length == 0 || _devices.Count == 0)
				{
					known = 0;
				}
				else if (!_devices.TryGetValue(device, out known))
				{
					known = AddAccount();
				}
				if (device.Length != 0)
				{
					_devices[device] = known;
				}
				return known;
			}
			for (int i = 0; i < _states.Count; i++)
			{
				if (req.Api == "Login" ? req["gameuser_id"] == GameState.Str(_states[i].Account, "gameuser_id")
					: req["session_id"].Length != 0 && req["session_id"] == _states[i].SessionId)
				{
					return i;
				}
			}
			return 0;
		}

		/// <summary>One more account: the data file again, under the first account's game user id plus the accounts so far (after the data file's other users), with its own app_id and password.</summary>
		private int AddAccount()
		{
			GameState state = GameState.Load(_dataPath);
			state.CurrentEvent = _states[0].CurrentEvent;
			long id = long.Parse(GameState.Str(state.Account, "gameuser_id")) + 100 * _states.Count;
			state.Account["gameuser_id"] = id.ToString();
			state.Account["app_id"] = (_states.Count + 1).ToString();
			state.Account["password"] = Guid.NewGuid().ToString("N");
			state.User["gameuserId"] = id.ToString();
			state.User["nickname"] = GameState.Str(state.User, "nickname") + (_states.Count + 1);
			state.User["viewUserUid"] = (long.Parse(GameState.Str(state.User, "viewUserUid")) + _states.Count).ToString();
			_states.Add(state);
			_apis.Add(new Api(state, _port) { Everyone = _states });
			return _states.Count - 1;
		}
	}
}
