/*
 * Fetches the mail list from the server, then sizes and lays out a scrolling list of mail cells.
 * loadMailListReq posts the request, and responcePacket passes the decoded mails to
 * FriendData.SetMailData without keeping a copy. The caller supplies the row count and the update
 * delegate that binds infos to cells.
 */
using UnityEngine;

/// <summary>
/// MailListViewクラス
/// </summary>
public class MailListView : ListViewBase
{
	/// <summary>
	/// セルの高さ
	/// </summary>
	private const int cellHeight = 120;

	/// <summary>
	/// mail_list_req送信
	/// </summary>
	public void loadMailListReq()
	{
		InitPacket();
		post("GetMailList", false, false, null, false);
		// Stays pending until responcePacket sets complete_e or error_e.
		status = PacketBase.Status.waiting_e;
	}

	/// <summary>
	/// リストアイテムの配置をし直すためのメソッド
	/// </summary>
	public void repositionItem()
	{
		// セルのマージンをプロパティから適用
		int cellMargin = 0;
		ResourceManager rm = Singleton<ResourceManager>.GetInstance();
		// The temporary property instance is destroyed as soon as its margin is read.
		GameObject obj = rm.CreateObject("Prefabs/UI/", "MailListViewProperty");
		MailListViewProperty prop = obj.GetComponent<MailListViewProperty>() ;
		cellMargin = prop._cellMargin;
		UnityEngine.Object.Destroy(obj);
		
		repositionItemInfo (cellHeight + cellMargin);
	}

	/// <summary>
	/// リスト個数によってRangeを設定する
	/// </summary>
	public void setMailListViewRange(int itemNum, ListViewBase.ItemInfoUpdate updateDelegate)
	{
		setViewRange(getViewRangeHeight(itemNum), updateDelegate);
	}

	/// <summary>
	/// リストハンドラ
	/// </summary>
	protected override void listHandleAwake(){
		listView.name = "MailListView";
	}
	protected override void listHandleUpdate(){
	}
	protected override void listHandleDestroy(){
	}

	/// <summary>
	/// responcePacketデータ解析
	/// </summary>
	protected override void responcePacket(PacketBase.Result resultCode, string result_data)
	{
		switch (resultCode)
		{
		case PacketBase.Result.success_e:
			FriendData.MailList mailList = Server.JsonDecode<FriendData.MailList>(result_data);
			FriendData.SetMailData(mailList);
			status = PacketBase.Status.complete_e;
			break;
		case PacketBase.Result.same_version_e:
			status = PacketBase.Status.complete_e;
			// same_version_e completes without updating the stored mail.
			break;
		default:
			status = PacketBase.Status.error_e;
			break;
		}
	}

	/// <summary>
	/// リスト表示高さを取得
	/// </summary>
	private int getViewRangeHeight(int itemNum)
	{
		// セルのマージンをプロパティから適用
		int cellMargin = 0;
		ResourceManager rm = Singleton<ResourceManager>.GetInstance();
		GameObject obj = rm.LoadObject("Prefabs/UI/", "MailListViewProperty") as GameObject;
		MailListViewProperty prop = obj.GetComponent<MailListViewProperty>() ;
		// With a margin of 8 and 5 mails, the range is (120 + 8) * 5 = 640.
		cellMargin = prop._cellMargin;
		
		// リストのセル高さ×要素数
		return (cellHeight + cellMargin) * itemNum;
	}
}
