/*
 * Home button for mail that is shown while the unread count is not zero. Its badge shows the
 * count, with anything over 99 shown as "99+". A click opens the friend top in mail mode.
 */
using UnityEngine;
using ObneRix;

/// <summary>
/// メールお知らせフォーム画面
/// </summary>
public class HomeWidget_Mail : HomeWidget_ButtonBase
{
	private const string PREFAB_NAME_BUTTON = "WidgetMail";
	protected override string PrefabName { get { return PREFAB_NAME_BUTTON; } }

	private Badge badge;

	public HomeWidget_Mail() { }

	/// <summary>
	/// メールボタン情報の初期化処理
	/// 未読件数から表示判定処理 
	/// </summary>
	/// <param name="pos">表示座標</param>
	/// <returns>表示有無</returns>
	public bool InitMailInfo(Vector3 pos)
	{
		var show = false;
		var unreadNum = FriendData.GetUnreadMailNum();

		// Any non-zero count shows the button; the position is set only in that case.
		show = (0 != unreadNum);
		this.ShowWidget(show);

		if (show)
		{
			SetPosition(pos);
		}
		if (null != this.badge)
		{
			// 7 shows "7"; 120 shows "99+".
			this.badge.text = (unreadNum <= 99) ? unreadNum.ToString() : "99+";
		}

		return show;
	}

	/// <summary>
	/// ボタンの処理
	/// フレンドトップ > メールに遷移する
	/// </summary>
	/// <param name="instance"></param>
	/// <param name="param"></param>
	/// <returns></returns>
	protected override bool buttonClickCallback(UIMessage instance, object param)
	{
		transitionModeQuest(ModeQuest.MenuId.Friend_e, new FriendTop.SubParam(FriendTop.EditMode.Mail_e));
		return true;
	}

	/// <summary>
	/// ボタンオブジェクト生成時の処理
	/// バッジを作成し、生成したボタンオブジェクトに入れる
	/// </summary>
	/// <param name="button"></param>
	protected override void initButtonCallback(GameObject button)
	{
		this.badge = this.getBadge(button, "Badge");
		if (null == this.badge)
		{
			return;
		}
		this.badge.enabled = true;
	}

	protected override void setMultiAspect()
	{
		screenSetting.setMultiAspectTop(gameObject);
	}
}
