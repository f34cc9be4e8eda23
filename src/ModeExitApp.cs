/// <summary>
/// Shows an exit dialog and then quits the application. On the first update it opens the dialog
/// named by the static dialogKey, and any button moves to QuitApp_e, which calls Application.Quit
/// once more than a second of frame time has passed. A null or empty key skips the dialog.
/// </summary>
public class ModeExitApp : SceneBase
{
	private enum Phase {
		First_e,
		Wait_e,
		QuitApp_e,
	}
	
	/// <summary>
	/// Static, so a key set through setDialogKey carries into the next instance; it starts as
	/// quitApp.
	/// </summary>
	private static string dialogKey = "quitApp";
	
	public static void setDialogKey(string key)
	{
		ModeExitApp.dialogKey = key;
	}
	
	private Phase phase;
	
	private float appQuitFrameTimer;
	
	protected override bool enableSceneTrapException()
	{
		// 無限ループになるので、異常終了のイベント拾わないように.
		return false;
	}
	
	protected override void AwakeScene()
	{
	}
	
	protected override void StartScene()
	{
	}
	
	protected override void UpdateScene()
	{
		switch (this.phase) {
		case Phase.First_e:
			this.exitApp();
			break;
			
		case Phase.Wait_e:
			break;
			
		case Phase.QuitApp_e:
			this.appQuitFrameTimer += UnityEngine.Time.deltaTime;
			if (1f < this.appQuitFrameTimer) {
				UnityEngine.Application.Quit();
			}
			break;
		}
	}
	
	protected override void DestroyScene()
	{
	}
	
	protected void exitApp()
	{
		if (string.IsNullOrEmpty(ModeExitApp.dialogKey))
		{
			this.appQuitFrameTimer = 0f;
			this.phase = Phase.QuitApp_e;
			return;
		}
		
		DialogBoxBase.OnFinish onFinish = delegate(DialogBoxBase instance, string key, int buttonIdx) {
			this.sceneResume();
			this.appQuitFrameTimer = 0f;
			this.phase = Phase.QuitApp_e;
		};
		this.scenePause();
		this.sceneDialogBox(ModeExitApp.dialogKey, onFinish, null, new string[0]);
		this.phase = Phase.Wait_e;
	}
}
