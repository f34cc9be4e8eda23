/*
 * Runs the scene entered after an error. On the first update it writes any stored exception to an
 * error report and asks whether to send an existing report. It then tells the user it is returning
 * to Boot or quitting. The static quitApp and lastException are set from outside before this scene
 * runs, and each dialog pauses the scene until its callback resumes it. Quitting waits a little
 * over one second of frame time before calling Application.Quit.
 */
using System;

public class ModeException : SceneBase
{
	private enum Phase {
		First_e,
		Wait_e,
		QuitApp_e,
	}
	
	private Phase phase;
	
	/// <summary>
	/// Static, so both values carry over from the scene that failed into this one.
	/// </summary>
	private static bool quitApp = false;
	private static Exception lastException = null;
	
	private float appQuitFrameTimer;
	
	public static void setQuitApp(bool val)
	{
		ModeException.quitApp = val;
	}
	
	public static void setLastException(Exception e)
	{
		ModeException.lastException = e;
	}
	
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
			this.enterException();
			// enterException only opens dialogs and returns; Wait_e idles until a dialog callback
			// moves on.
			this.phase = Phase.Wait_e;
			break;
		case Phase.Wait_e:
			break;
		case Phase.QuitApp_e:
			this.appQuitFrameTimer += UnityEngine.Time.deltaTime;
			if (1f < this.appQuitFrameTimer)
			{
				UnityEngine.Application.Quit();
			}
			break;
		}
	}
	
	protected override void DestroyScene()
	{
	}
	
	protected void enterException()
	{
		FileManager fileManager = Singleton<FileManager>.GetInstance();
		
		if (lastException != null) {
			// 例外情報が格納されていれば、エラーレポートファイルを生成しておく
			// ちなみにUnauthorizedAccessExceptionは、エラーレポートファイル生成中の書き込みに失敗するので、
			// エラーレポートの生成はしない
			if (lastException is UnauthorizedAccessException) {
				// エラーメッセージを表示して、終了させてしまう.
				DialogBoxBase.OnFinish unauthorizedOnFinish = delegate(DialogBoxBase instance, string key, int buttonIdx) {
					this.sceneResume();
					this.exitException(false);
				};
				this.scenePause();
				this.sceneDialogBox("unauthorizedAccessSD", unauthorizedOnFinish, null, new string[0]);
				return;
			}
			fileManager.WriteExceptionToErrorReportFile(lastException);
			// Cleared once written, so the same exception is not written again on a later entry.
			lastException = null;
		}
		
		// With no report file, whether freshly written or left from before, the user sees only the
		// error exit message.
		if (fileManager.CheckErrorReportFileExists() == false) {
			// データ送信いらないね、例外脱出ね.
			this.exitException(true);
			return;
		}
		
		// 確認メッセージを出して脱出.
		DialogBoxBase.OnFinish onFinish = delegate(DialogBoxBase instance, string key, int buttonIdx) {
			this.sceneResume();
			// Button 1 approves the report and any other button deletes it; cleanup, stopped while
			// the dialog is open, restarts in both cases.
			if (buttonIdx == 1) {
				// OK
				Singleton<ErrorReportManager>.GetInstance().ApprovalErrorReportFile();
			}
			else {
				// キャンセル.
				Singleton<ErrorReportManager>.GetInstance().RemoveErrorReportFile();
			}
			Singleton<ErrorReportManager>.GetInstance().StartCleanupException();
			this.exitException(false);
		};
		Singleton<ErrorReportManager>.GetInstance().StopCleanupException();
		this.scenePause();
		this.sceneDialogBox("confirmSendErrorReport2", onFinish, null, new string[0]);
	}
	
	protected void exitException(bool errorMessage)
	{
		DialogBoxBase.OnFinish onFinish = delegate(DialogBoxBase instance, string key, int buttonIdx) {
			this.sceneResume();
			if (ModeException.quitApp) {
				this.appQuitFrameTimer = 0f;
				this.phase = Phase.QuitApp_e;
			} else {
				this.sceneChange("Boot", true, null);
			}
		};
		this.scenePause();
		if (ModeException.quitApp) {
			// errorMessage picks the error wording, and quitApp picks between quitting and loading
			// Boot, a choice the callback makes again.
			this.sceneDialogBox(errorMessage ? "errorQuitApp" : "quitApp", onFinish, null, new string[0]);
		} else {
			this.sceneDialogBox(errorMessage ? "errorBackToTitle" : "backToTitle", onFinish, null, new string[0]);
		}
	}
}
