/*
 * Adds advice text and its buttons to the defeat dialog. The message label is found by name on
 * wake, and Delegate binds one handler to the ImageButtons under this object.
 */
using UnityEngine;

/// <summary>
/// 敗北時の「答え」ダイアログの追加表示: 助言の文と、チーム編集・戦力強化・ガチャ・閉じるのボタン.
/// 押されたボタンは名前(button_team など)で Delegate に渡ります.
/// </summary>
public class AdditionalBattleLoseSolution : PrefabWindowBase
{
	private UILabel		messageLabel = null;

	/// <summary>
	/// ボタンを押した時のハンドラ
	/// </summary>
	public UIMessage.EventHandler	Delegate
	{
		set
		{
			// The property is write-only: the handler is passed straight to BindButtonMessage and
			// is not kept.
			UIMessageManager.BindButtonMessage<ImageButton>(null, base.gameObject, value, null, null, null, 0);
		}
	}

	/// <summary>
	/// 助言の文
	/// </summary>
	public string	Message
	{
		// Until awakeWindow finds the label, reading gives an empty string and writing is ignored.
		get { return (messageLabel != null) ? messageLabel.text : string.Empty; }
		set
		{
			if (messageLabel != null)
			{
				messageLabel.text = (value != null) ? value : string.Empty;
			}
		}
	}

	protected override void awakeWindow()
	{
		messageLabel = this.getWidget<UILabel>("message");
	}
}
