/*
 * Drives a VersionCheck component: starts it while idle, logs its result, then exits the scene
 * with 0 on completion or -1 on error, matching Result's constants.
 */
using UnityEngine;
public class VersionCheckTest : SceneBase
{
	public class Result
	{
		public const int VersionOk = 0;
		public const int NeedUpdate = 1;
		public const int CheckError = -1;
	}
	private VersionCheck verCheck;
	protected override void AwakeScene()
	{
		this.verCheck = base.gameObject.AddComponent<VersionCheck>();
	}
	protected override void UpdateScene()
	{
		// Any other state just waits for a later UpdateScene call.
		switch (this.verCheck.state)
		{
		case VersionCheck.State.idle_e:
			this.verCheck.Exec("com.example.game.app_id", "jp");
			break;
		case VersionCheck.State.complete_e:
			Debug.Log(this.verCheck.result);
			this.sceneExit(new SceneBase.EndResult(0));
			break;
		case VersionCheck.State.error_e:
			Debug.Log(this.verCheck.result);
			this.sceneExit(new SceneBase.EndResult(-1));
			break;
		}
	}
}
