using System;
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

				// Stamina above its maximum (as a refund leaves it) reads as it is: nothing to recover.
				uint max = UserData.MaxStamina;
				UserData.NowStamina = max + 5;
				Assert.Equal(max + 5, UserData.NowStamina);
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

		/// <summary>
		/// A relogin cut off by a lost connection is retried as the error handler retries it: the
		/// retry goes to the relogin API again.
		/// </summary>
		[Fact]
		public void RetriedReloginPostsToTheReloginApi()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				ServerScene scene = new ServerScene(server.BaseUrl);
				SystemData.setAccountData("1", "100000000001", "standin");
				scene.Login();
				server.Dispose();
				scene.ReLogin();
				Assert.Equal(PacketBase.Result.network_error_e, scene.Code);

				using (GameServerProcess again = new GameServerProcess(string.Empty, new Uri(server.BaseUrl).Port))
				{
					scene.Answer = null;
					scene.Packet.retry();
					Assert.True(Frames.RunUntil(() => scene.Answer != null, 30));
					Assert.True(Frames.RunUntil(() => again.Output.Contains("api Relogin"), 10));
				}
			}
		}

		/// <summary>
		/// A lost connection: a call from the home screen asks to retry or cancel, retry asks again
		/// while the server is away, cancel goes back to the title, whose login can only be retried,
		/// and once the server is back that retry reaches the title and the home screen.
		/// </summary>
		[Fact]
		public void LostConnectionGoesBackToTheTitleAndItsLoginIsRetried()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				SceneController scenes = Play.Start(server);
				Assert.True(Play.ToHome());
				int frames = 0;
				Frames.RunUntil(() => ++frames >= 300, 30, Play.FrameMs);
				server.Dispose();

				Assert.True(Play.TapWhenShown(Play.Gui + "CommonView/menu/button_friend"));
				string waitMinute = Play.Gui + "waitMinute/DialogPanel/";
				Assert.True(Play.TapWhenShown(waitMinute + "button01"));
				Assert.True(Play.TapWhenShown(waitMinute + "button00"));
				Assert.True(Frames.RunUntil(() => Host.Program.Resolve(Play.Gui + "networkErrorRetryOnly/DialogPanel/button00") != null, 60, Play.FrameMs));
				Assert.Equal("Boot", scenes.CurrentScene.GetType().Name);
				Assert.Null(Host.Program.Resolve(Play.Gui + "title/TitleMenu/TapToStart"));

				using (new GameServerProcess(string.Empty, new Uri(server.BaseUrl).Port))
				{
					Assert.True(Play.TapWhenShown(Play.Gui + "networkErrorRetryOnly/DialogPanel/button00"));
					Assert.True(Play.TapWhenShown(Play.Gui + "title/TitleMenu/TapToStart"));
					Assert.True(Frames.RunUntil(() => Host.Program.Resolve(Play.Gui + "uiTop_HomeTop/HomeWidget_Quest") != null, 60, Play.FrameMs));
					Assert.Equal("ModeQuest", scenes.CurrentScene.GetType().Name);
				}
			}
		}
	}
}
