/*
 * Fetches the helper list for one raid boss from the server and keeps the decoded result.
 * loadRaidHelperListReq posts SearchRaidHelper and marks the status waiting, and responcePacket
 * later sets it to complete or error. getHelperList needs an earlier success response, since
 * helperData stays null until one arrives.
 */
using UnityEngine;

/// <summary>
/// レイド攻略　サポーターしょうかいListView
/// </summary>
public class RaidHelperListView : ListViewBase
{
	/// <summary>
	/// The fixed row height that repositionItem lays the rows out with.
	/// </summary>
	private const int cellHeight = 120;
	
	private HelperData.Data helperData = null;

	/// <summary>
	/// サポーター一覧を要求する.
	/// </summary>
	public void loadRaidHelperListReq(ulong raidBossId){

		Debug.Log ("RaidHelperListView::loadRaidHelperListReq");
		InitPacket();

		SetParam("raid_boss_real_id", raidBossId);
		post("SearchRaidHelper",false,false,null);

		status = PacketBase.Status.waiting_e;
	}

	public void repositionItem() {
		repositionItem(cellHeight);
	}
	
	public HelperData.Info[] getHelperList() {
		return helperData.helperList;
	}
	
	/// <summary>
	/// リストが初期化されたタイミングで呼ばれます (好きなように初期化してください)
	/// </summary>
	protected override void listHandleAwake()
	{
		listView.name = "RaidHelperListView";
	}
	
	/// <summary>
	/// リストが消去されたタイミングで呼ばれます (ここではParentの消去をするように)
	/// </summary>
	protected override void listHandleDestroy()
	{
	}
	
	protected override void responcePacket(PacketBase.Result resultCode, string result_data)
	{
		switch (resultCode)
		{
		case PacketBase.Result.success_e:
			helperData =  Server.JsonDecode<HelperData.Data>(result_data);
			HelperData.SetHelperData(helperData); // helper_list生成
			status = PacketBase.Status.complete_e;
			break;
		// A same-version answer completes without replacing helperData, so an earlier result is
		// kept.
		case PacketBase.Result.same_version_e:
			status = PacketBase.Status.complete_e;
			break;
		default:
			status = PacketBase.Status.error_e;
			break;
		}
	}
	

}
