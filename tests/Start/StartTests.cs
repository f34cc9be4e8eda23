using Tests.Support;
using UnityEngine;
using Xunit;

namespace Tests.Start
{
	public class StartTests
	{
		/// <summary>
		/// From the start-up scene as the host builds it: Boot shows the terms and the title, the
		/// player is registered and logged in against the game server stand-in, the master data is
		/// loaded, and the game changes scene to the home screen, where the player's own data shows.
		/// </summary>
		[Fact]
		public void GameStartsFromBootstrapToTheHomeScreen()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				SceneController scenes = Play.Start(server);

				Assert.True(Play.ToHome());
				Assert.Equal("ModeQuest", scenes.CurrentScene.GetType().Name);
				Assert.NotNull(scenes.CurrentScene.GetComponentInChildren<HomeTop>());
				Assert.Equal("100000000001", SystemData.Account.gameuser_id);
				Assert.Contains(Play.Gui + "CommonView/status/name \"Player\"", Host.Program.Screen());
			}
		}
	}
}
