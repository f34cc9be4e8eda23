/*
 * Keeps mission data cached per quest and asks the server only when the cached version differs
 * from the one requested. loadMissionListReq records the quest id and sets isLoading before
 * posting. responcePacket later decodes the reply, stores it under that recorded id, saves it,
 * sets status and clears isLoading. Items are sorted by descending mission order and spaced by a
 * fixed cell height plus a margin read from a prefab.
 */
using UnityEngine;
using System.Xml.Serialization;

public class MissionListView : ListViewBase {

	private const int cellHeight = 120;

	private string lastQuestId = null;
	private bool isLoading = false;
	public bool IsLoading
	{
		get { return isLoading; }
	}

	///<summary>
	///  ミッションデータ読み込み
	///</summary>
	public void loadMissionListReq(string version, string questId)
	{
		MissionData.Data data;
		
		//****今持っているデータのバージョンを取得する****
		string sendVersion = string.Empty;
		//保存データからバージョンを取得
		data = MissionData.getMissionData(questId);
		
		// With no cached data, sendVersion stays empty and the request is always posted.
		if (data != null)
		{
			//保存バージョンと要求バージョンは一致しているか
			if (version == data.version)
			{
				// Returns before posting, so isLoading and lastQuestId stay unchanged and no
				// response follows.
				status = PacketBase.Status.complete_e;
				return;
			}
			sendVersion = data.version;
		}
		
		InitPacket();
		
		//バージョンを保存しているものと一致しないのでAPIリクエスト
		SetParam("version", sendVersion);
		SetParam("quest_id", questId);
		post("GetMissionList", false, false, null, false);
		
		// responcePacket saves its result under this id, so the id from the latest call is the one
		// used when a reply is stored.
		lastQuestId = questId;
		isLoading = true;
	}

	/// <summary>
	/// ミッションデータを返す
	/// </summary>
	public MissionData.Data getMissionList(string questId) {
		return MissionData.getMissionData(questId);
	}

	//アイテムのソート
	public override void execSort()
	{
		listItems.Sort(sortByOrder);
		
		int cellMargin = 0;
		ResourceManager rm = Singleton<ResourceManager>.GetInstance();
		// The prefab is created only to read its margin and is destroyed right after.
		GameObject lrp = rm.CreateObject("Prefabs/UI/", "MissionListViewProperty");
		MissionListViewProperty prop = lrp.GetComponent<MissionListViewProperty>();
		cellMargin = prop._cellMargin;
		GameObject.Destroy(lrp);
		
		// For example, a margin of 10 spaces items 130 apart.
		repositionItem(cellHeight + cellMargin);
	}
	
	//リストハンドラ Awake
	protected override void listHandleAwake()
	{
		this.listView.name = "MissionListView";
		loadMissionData();
	}
	
	protected override void listHandleDestroy()
	{
	}

	//レスポンス
	protected override void responcePacket(
		PacketBase.Result resultCode,
		string result_data
	)
	{
		switch (resultCode)
		{
		case PacketBase.Result.success_e:
		{
			MissionData.Data data = Server.JsonDecode<MissionData.Data>(result_data);
			MissionData.setData(lastQuestId, data);
			MissionData.save();
			status = PacketBase.Status.complete_e;
			break;
		}
		case PacketBase.Result.same_version_e:
			//サーバー通信はしたけど差分が無いのでローカルデータを使う
			status = PacketBase.Status.complete_e;
			break;
		default:
			status = PacketBase.Status.error_e;
			break;
		}
		
		// Cleared for every result code, errors included.
		isLoading = false;
	}
	
	//ミッションデータ読み込み
	private void loadMissionData()
	{
		MissionData.load();
	}

	private int sortByOrder(ListViewItem x, ListViewItem y)
	{
		var xInfo = (x as MissionListItem).MissionInfo;
		var yInfo = (y as MissionListItem).MissionInfo;
		
		// Items without MissionInfo sort after those that have it.
		if (xInfo == null && yInfo == null)
		{
			return 0;
		}
		else if (yInfo == null)
		{
			return -1;
		}
		else if (xInfo == null)
		{
			return 1;
		}
		
		//表示は入れ替わっているが、0がTopである。
		return yInfo.missionOrder - xInfo.missionOrder;
	}
}
