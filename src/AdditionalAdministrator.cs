/*
 * Shows a mail's subject and receive time in labels that are looked up by name when the window
 * wakes. Assigning MailInfo fills them, and a null mail leaves the labels as they were.
 */
using UnityEngine;

/// <summary>
/// 運営・システムからのメールを読むダイアログの追加表示: 件名と受信日時.
/// </summary>
public class AdditionalAdministrator : PrefabWindowBase
{
	private FriendData.MailInfo		mInfo = null;
	public  FriendData.MailInfo		MailInfo
	{
		get { return mInfo; }
		set
		{
			mInfo = value;
			if (mInfo == null)
			{
				return;
			}
			// The labels exist only after awakeWindow, so a MailInfo set before then is stored but
			// not shown.
			if (subjectLabel)
			{
				subjectLabel.text = (mInfo.subject != null) ? mInfo.subject : string.Empty;
			}
			if (dateLabel)
			{
				// 日時が無いメールは空欄
				dateLabel.text = (mInfo.createDate != null && !string.IsNullOrEmpty(mInfo.createDate.date))
					? mInfo.createDate.LocalTime().ToString("yyyy/MM/dd HH:mm")
					: string.Empty;
			}
		}
	}

	private UILabel		subjectLabel = null;
	private UILabel		dateLabel    = null;

	protected override void awakeWindow()
	{
		subjectLabel = this.getWidget<UILabel>("subject");
		dateLabel    = this.getWidget<UILabel>("date");
	}
}
