using Tests.Support;
using Xunit;

namespace Tests.Data
{
	public class ServerAnswerTests
	{
		/// <summary>
		/// Login keeps the session the server hands out, and the answers GetUserData asks for are
		/// parsed into the user's data, monsters and friends.
		/// </summary>
		[Fact]
		public void LoginAndUserDataAreParsedIntoTheGame()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				ServerScene scene = new ServerScene(server.BaseUrl);
				SystemData.setAccountData("1", "100000000001", "standin");

				ServerAccess.Result answer = scene.Login();
				Assert.Equal(PacketBase.Result.success_e, scene.Code);
				Assert.Equal(PacketBase.Status.login_complete_e, scene.Packet.status);
				Assert.False(string.IsNullOrEmpty(SystemData.Session.session_id));
				Assert.Equal(answer.session_id, SystemData.Session.session_id);
				Assert.Equal(answer.session_key, ServerAccess.SessionKey);

				// As at boot: the master data first, then GetUserData, which with no parameter
				// fetches every kind of user data.
				GetMasterData.SceneParam next = new GetMasterData.SceneParam();
				next.nextScene = GetMasterData.NEXT_NONE;
				SceneBase fetch = scene.Controller.LoadScene("GetMasterData", true, next);
				Assert.True(Frames.RunUntil(() => fetch == null, 60));
				fetch = scene.Controller.LoadScene("GetUserData");
				Assert.True(Frames.RunUntil(() => fetch == null, 60));
				Assert.Equal("100000000001", UserData.info.gameuserId);
				Assert.Equal("Player", UserData.info.nickname);
				Assert.Equal(5000u, UserData.info.money);
				Assert.Equal(300u, UserData.info.freePoint);
				Assert.Equal(1u, UserData.info.deckNo);
				Assert.NotEmpty(UserData.info.deckList);
				Assert.Equal(3, UserMonsterData.GetMonster(3).level);
				Assert.Equal(3u, UserMonsterData.GetMonster(3).monsterId);
				Assert.NotNull(UserMonsterData.GetMonster(3).mstData);
				Assert.Equal(2, FriendData.GetFriendNum());

				// A relogin with the kept session gets a new key, which later calls carry.
				string key = ServerAccess.SessionKey;
				scene.ReLogin();
				Assert.Equal(PacketBase.Result.success_e, scene.Code);
				Assert.Equal(PacketBase.Status.login_complete_e, scene.Packet.status);
				Assert.NotEqual(key, ServerAccess.SessionKey);
				scene.Post(UserData.apiName);
				Assert.Equal(PacketBase.Result.success_e, scene.Code);
			}
		}

		/// <summary>
		/// A call made without a valid session goes to NetworkErrorHandler, which logs in with the
		/// saved account and carries the call through.
		/// </summary>
		[Fact]
		public void LapsedSessionIsRenewedByTheErrorHandler()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				ServerScene scene = new ServerScene(server.BaseUrl);
				SystemData.setAccountData("1", "100000000001", "standin");
				UserData.InitData("{}", string.Empty);

				SceneBase fetch = scene.Controller.LoadScene("GetUserData", true, new GetUserData.Param(GetUserData.Request.UserData_e));
				Assert.True(Frames.RunUntil(() => fetch == null, 60));
				Assert.Equal("Player", UserData.info.nickname);
				Assert.False(string.IsNullOrEmpty(SystemData.Session.session_id));
			}
		}

		/// <summary>
		/// Failure answers reach the handler with the code and status PacketBase gives them: a
		/// call without a session, a refused login and a refused relogin abort, a handled outcome
		/// completes, an unknown answer and a lost connection are errors.
		/// </summary>
		[Fact]
		public void FailureAnswersTakeTheirHandlerPaths()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				ServerScene scene = new ServerScene(server.BaseUrl);
				SystemData.setAccountData("1", "100000000001", "standin");

				// No session yet.
				scene.Post(UserData.apiName);
				Assert.Equal(PacketBase.Result.invalid_session_key_e, scene.Code);
				Assert.Equal(PacketBase.Status.abort_e, scene.Packet.status);
				Assert.Equal("invalid_session_key", scene.Packet.lastResultInfo);

				SystemData.setAccountData("1", "100000000001", "wrong");
				scene.Login();
				Assert.Equal(PacketBase.Result.not_found_e, scene.Code);
				Assert.Equal(PacketBase.Status.abort_e, scene.Packet.status);

				SystemData.setAccountData("1", "100000000001", "standin");
				scene.Login();
				Assert.Equal(PacketBase.Result.success_e, scene.Code);

				// A relogin with a session the server does not know aborts.
				SystemData.setSessionData("stale", "stale");
				scene.ReLogin();
				Assert.Equal(PacketBase.Result.invalid_session_e, scene.Code);
				Assert.Equal(PacketBase.Status.abort_e, scene.Packet.status);

				// After a login answer the normal handler reads the answers again.
				scene.Post("SerialCode");
				Assert.Equal(PacketBase.Result.invalid_code_e, scene.Code);
				Assert.Equal(PacketBase.Status.complete_e, scene.Packet.status);

				scene.Post("NoSuchApi");
				Assert.Equal(PacketBase.Result.unknown_error_e, scene.Code);
				Assert.Equal(PacketBase.Status.error_e, scene.Packet.status);

				server.Dispose();
				ServerAccess.Result answer = scene.Post(UserData.apiName);
				Assert.Equal("network_error", answer.result_info);
				Assert.Equal(PacketBase.Result.network_error_e, scene.Code);
				Assert.Equal(PacketBase.Status.error_e, scene.Packet.status);
			}
		}
	}
}
