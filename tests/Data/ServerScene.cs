// Test support: what the start-up scene and Instance.Awake set up for the game's server calls, and one call run to its answer.
using System;
using UnityEngine;

namespace Tests.Data
{
	public sealed class ServerScene
	{
		public readonly PacketBase Packet;
		public readonly SceneController Controller;
		public PacketBase.Result Code;
		public ServerAccess.Result Answer;

		/// <summary>
		/// The start-up scene as the host builds it (Configure pointing at the server, Instance with
		/// its managers, SceneController) with no first scene yet, and a PacketBase on its own
		/// object as the scenes add it.
		/// </summary>
		public ServerScene(string baseUrl)
		{
			string save = Tests.Support.Frames.Fresh();
			// ServerAccess times a request out by game time: frames follow the real clock here.
			EngineHost.FixedFrameDelta = 0f;
			Tests.Support.Frames.NewProcess();
			Host.StartupScene.Build(baseUrl, save, string.Empty);
			Controller = AccessInstance<Configure>.accessGO().GetComponent<SceneController>();

			Packet = new GameObject("Packet").AddComponent<PacketBase>();
			Packet.DelegateResult = (code, answer) =>
			{
				Code = code;
				Answer = answer;
			};
			// Configure starts (and loads the save data) in the first frame.
			EngineHost.RunFrame();
		}

		/// <summary>
		/// Posts the API with its parameters (key, value, ...) as the scenes do and runs frames
		/// until the answer is handled.
		/// </summary>
		public ServerAccess.Result Post(string api, params string[] param)
		{
			Answer = null;
			Packet.InitPacket();
			for (int i = 0; i + 1 < param.Length; i += 2)
			{
				Packet.SetParam(param[i], param[i + 1]);
			}
			Packet.post(api);
			return Wait();
		}

		public ServerAccess.Result Login()
		{
			Answer = null;
			Packet.Login();
			return Wait();
		}

		public ServerAccess.Result ReLogin()
		{
			Answer = null;
			Packet.ReLogin();
			return Wait();
		}

		private ServerAccess.Result Wait()
		{
			if (!Tests.Support.Frames.RunUntil(() => Answer != null, 30))
			{
				throw new TimeoutException("no answer from the server");
			}
			return Answer;
		}
	}
}
