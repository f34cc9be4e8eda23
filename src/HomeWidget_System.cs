/*
 * Home button for the system menu. InitSystemInfo always shows it, and a click opens system mode;
 * its layout uses the top-screen aspect setting.
 */
using UnityEngine;
using ObneRix;

/// <summary>
/// システムフォーム画面
/// </summary>
public class HomeWidget_System : HomeWidget_ButtonBase
{
	private const string PREFAB_NAME_BUTTON = "WidgetSystem";
	protected override string PrefabName { get { return PREFAB_NAME_BUTTON; } }

	private Badge badge;

	public HomeWidget_System() { }

	/// <summary>
	/// システムボタンの初期化処理
	/// </summary>
	public void InitSystemInfo()
	{
		this.ShowWidget(true);
	}

	/// <summary>
	/// ボタンの処理
	/// システムに遷移する
	/// </summary>
	/// <returns></returns>
	protected override bool buttonClickCallback(UIMessage instance, object param)
	{
		transitionModeQuest(ModeQuest.MenuId.System_e, null);
		return true;
	}

	protected override void setMultiAspect()
	{
		screenSetting.setMultiAspectTop(gameObject);
	}
}
