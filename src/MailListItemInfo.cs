/// <summary>
/// メールリストアイテム情報クラス
/// </summary>
public class MailListItemInfo : ListItemInfo
{
	private FriendData.MailInfo mInfo;

	/// <summary>
	/// These values match the type field of the mail data; MailType returns 0 when there is no
	/// mail.
	/// </summary>
	public enum MailTypes
	{
		management_e = 1,
		game_system_e = 2,
		friend_e = 3,
		serial_code_e = 4,
	}

	/// <summary>
	/// メールのstatus値(UpdateMailStatusで送る値と同じ)
	/// </summary>
	public enum MailStatus
	{
		read_e = 1,		// 既読
	}
	
	
	/// <summary>
	/// メールのゲッタ,セッタ
	/// </summary>
	public FriendData.MailInfo MailInfo
	{
		set { mInfo = value; }
		get { return mInfo; }
	}
	
	/// <summary>
	/// メール種別のゲッタ
	/// </summary>
	public int MailType
	{
		get { return (mInfo!=null)? mInfo.type : 0; }
	}

	/// <summary>
	/// 既読ゲッタ
	/// </summary>
	public bool IsReaded
	{ get { return mInfo != null ? (mInfo.status == 1) : false; }}

}
