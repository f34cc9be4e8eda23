/*
 * Drives a friend-list menu screen: it obtains the friend list, posts the IDs of friends whose
 * flag has bit 0 set to "UpdateFriendFlag", fetches the mail list, then builds a scrolling list
 * with one row per friend. Progress is held in `phase`; UpdateScene polls it each frame, while the
 * server callbacks and sub-scene end notifications move it forward. Taps on a row only record the
 * row, set a phase and slide the list out; `easeOutFinishDelegate` then opens the detail, monster
 * display or mail sub-scene based on that phase. After a successful flag update,
 * `UpdateFriendData` clears bit 0 on the local friend data when the scene terminates, exits or is
 * destroyed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FriendList : ModeQuestMenu
{
	/// <summary>
	/// Direction of the list slide: with forward_e the list leaves toward x = -640 and enters from
	/// x = +640; backward_e mirrors both.
	/// </summary>
	public enum EaseDirection
	{
		forward_e,
		backward_e
	}
	/// <summary>
	/// Only some phases do work in UpdateScene; the wait phases are moved on by server callbacks or
	/// sub-scene notifications.
	/// </summary>
	public enum Phase
	{
		waitFriendListReceive_e,
		waitUpdateFriendFlaglReceive_e,
		reqMailList_e,
		waitMailListReceive_e,
		selectFriend_e,
		waitFriendInfoReceive_e,
		viewFriendInfo_e,
		viewFriendDetail_e,
		viewMonsterDisplay_e,
		editMail_e,
		waitExit_e,
		Exit_e,
		waitError_e,
		abort_e
	}
	/// <summary>
	/// Name of the last request started; after a network-error retry, EndSubSceneNotify compares it
	/// with "GetFriendList" to pick the phase to return to.
	/// </summary>
	private string currentApiName = string.Empty;
	private UnityEngine.Object listItemPrefab;
	private GameObject _FriendTotalObject;
	private MonsterDisplay _monsDispScene;
	private FriendList.Phase phase;
	private FriendListView flView;
	/// <summary>
	/// Row last tapped; it is set by the avatar, monster and mail handlers and read when the
	/// slide-out finishes, and while null that callback does nothing.
	/// </summary>
	private FriendListItem currentItem;
	private FriendList.EaseDirection easeDir;
	private PacketBase packet;
	/// <summary>
	/// True only after UpdateFriendFlag succeeded, which lets UpdateFriendData clear the local flag
	/// bits once.
	/// </summary>
	private bool isUpdateFriendSuccess;
	private UILabel sortOrderButtonLabel;
	private UIMessageRoot uiMesRoot;
	/// <summary>
	/// Clears the local flags before the base teardown runs.
	/// </summary>
	protected override void Terminate()
	{
		this.UpdateFriendData();
		base.Terminate();
	}
	/// <summary>
	/// Detaches the title bar handler so later taps no longer reach titleButtonDelegate, and always
	/// reports the exit as accepted.
	/// </summary>
	public override bool Exit()
	{
		this.UpdateFriendData();
		this.easeOutUI();
		ModeQuestMenu.titleBar.OnClickHandler = null;
		return true;
	}
	/// <summary>
	/// `_FriendTotalObject` must exist before createFriendListView and setMultiAspect run, because
	/// both reparent or position it and write its label.
	/// </summary>
	protected override void AwakeScene()
	{
		this.packet = base.gameObject.AddComponent<PacketBase>();
		this.listItemPrefab = Singleton<GUIManager>.GetInstance().LoadUI("FriendList");
		this._FriendTotalObject = SceneBase._guiMng.InstantiateUI("FriendTotalSortOrder", null);
		this.isUpdateFriendSuccess = false;
		// If the sort button is missing, `uiMesRoot` and `sortOrderButtonLabel` stay null.
		Transform transform = this._FriendTotalObject.transform.Find("button_sort_order");
		if (null != transform)
		{
			this.uiMesRoot = UIMessageManager.BindButtonMessage<ImageButton>(null, transform.gameObject, new UIMessage.EventHandler(this.onClickSortOrder), null, null, null, 0);
			this.sortOrderButtonLabel = base.findComponent<UILabel>(transform, "Label");
		}
		this.createFriendListView();
		this.setMultiAspect();
	}
	protected override void StartScene()
	{
		this.initTitleBar();
		this.initFriendList();
	}
	protected override void UpdateScene()
	{
		switch (this.phase)
		{
		case FriendList.Phase.waitFriendListReceive_e:
			// Once the list view's own request completes, the flow goes either to the flag update
			// or straight to the mail request when no friend is flagged.
			if (this.flView && this.flView.status == PacketBase.Status.complete_e)
			{
				if (this.UpdateFriendFlagRequest())
				{
					this.phase = FriendList.Phase.waitUpdateFriendFlaglReceive_e;
				}
				else
				{
					this.phase = FriendList.Phase.reqMailList_e;
				}
			}
			else
			{
				if (this.flView && this.flView.status == PacketBase.Status.error_e)
				{
					this.sceneExitServerAccess();
					this.phase = FriendList.Phase.waitError_e;
					base.entrySubScene<NetworkErrorHandler>(this.flView);
				}
			}
			break;
		// Passive wait; GetUpdateFriendFlagDelegate sets the next phase.
		case FriendList.Phase.waitUpdateFriendFlaglReceive_e:
			break;
		// The phase changes in the same frame, so the mail request is posted only once.
		case FriendList.Phase.reqMailList_e:
			this.GetMailListRequest();
			this.phase = FriendList.Phase.waitMailListReceive_e;
			break;
		case FriendList.Phase.waitMailListReceive_e:
			break;
		// Refreshes the visible rows every frame while the user browses.
		case FriendList.Phase.selectFriend_e:
			this.flView.listItemUpdate();
			break;
		case FriendList.Phase.waitFriendInfoReceive_e:
			this.phase = FriendList.Phase.viewFriendInfo_e;
			break;
		case FriendList.Phase.viewFriendInfo_e:
			break;
		// Re-enables the back button each frame while the monster display is open.
		case FriendList.Phase.viewMonsterDisplay_e:
			ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, true);
			break;
		case FriendList.Phase.waitExit_e:
			// Moving straight to Exit_e keeps menuExit from running on later frames.
			this.menuExit(new SceneBase.EndResult(0));
			this.phase = FriendList.Phase.Exit_e;
			break;
		case FriendList.Phase.abort_e:
			// Scene change to "Boot" waits until the fade has ended.
			if (!this.sceneIsFadeEnd())
			{
				break;
			}
			this.sceneChange("Boot", true, null);
			break;
		}
	}
	/// <summary>
	/// Returns true only when a request was posted, which happens only when at least one friend has
	/// flag bit 0 set; the gameuserIds are joined with "*", e.g. IDs "a" and "b" become "a*b".
	/// </summary>
	private bool UpdateFriendFlagRequest()
	{
		this.sceneExitServerAccess();
		this.isUpdateFriendSuccess = false;
		FriendData.Info[] array = Array.FindAll<FriendData.Info>(FriendData.GetFriends(), (FriendData.Info obj) => (obj.flag & 1u) != 0u);
		if (array != null && 0 < array.Length)
		{
			string[] array2 = new string[array.Length];
			for (int i = 0; i < array.Length; i++)
			{
				array2[i] = array[i].gameuserId;
			}
			string text = string.Join("*", array2);
			this.currentApiName = "UpdateFriendFlag";
			this.packet.InitPacket();
			this.packet.SetParam("friend_ids", text);
			this.packet.Delegate = new PacketBase.DelegateMethod(this.GetUpdateFriendFlagDelegate);
			this.packet.post("UpdateFriendFlag", false, false, null, false);
			return true;
		}
		return false;
	}
	/// <summary>
	/// Both success and same_version continue to the mail request, but only success marks the local
	/// flags for clearing.
	/// </summary>
	private void GetUpdateFriendFlagDelegate(PacketBase.Result resultCode, string result_data)
	{
		this.sceneExitServerAccess();
		switch (resultCode)
		{
		case PacketBase.Result.success_e:
			this.isUpdateFriendSuccess = true;
			this.phase = FriendList.Phase.reqMailList_e;
			break;
		case PacketBase.Result.same_version_e:
			this.phase = FriendList.Phase.reqMailList_e;
			break;
		default:
			this.phase = FriendList.Phase.waitError_e;
			base.entrySubScene<NetworkErrorHandler>(this.packet);
			break;
		}
	}
	private void GetMailListRequest()
	{
		this.sceneExitServerAccess();
		this.currentApiName = "GetMailList";
		this.packet.InitPacket();
		this.packet.Delegate = new PacketBase.DelegateMethod(this.GetMailListDelegate);
		this.packet.post("GetMailList", false, false, null, false);
	}
	/// <summary>
	/// On success the decoded mail list is stored before the rows are built; same_version rebuilds
	/// from the cached friend data without decoding.
	/// </summary>
	private void GetMailListDelegate(PacketBase.Result resultCode, string result_data)
	{
		this.sceneExitServerAccess();
		switch (resultCode)
		{
		case PacketBase.Result.success_e:
		{
			this.allUIEnabled(true);
			FriendData.MailList mailList = this.packet.Server.JsonDecode<FriendData.MailList>(result_data);
			FriendData.SetMailData(mailList);
			this.makeFriendList(FriendData.GetFriends());
			this.phase = FriendList.Phase.selectFriend_e;
			break;
		}
		case PacketBase.Result.same_version_e:
			this.allUIEnabled(true);
			this.makeFriendList(FriendData.GetFriends());
			this.phase = FriendList.Phase.selectFriend_e;
			break;
		default:
			this.phase = FriendList.Phase.waitError_e;
			base.entrySubScene<NetworkErrorHandler>(this.packet);
			break;
		}
	}
	protected override void DestroyScene()
	{
		this.UpdateFriendData();
		if (this._FriendTotalObject)
		{
			UnityEngine.Object.Destroy(this._FriendTotalObject);
		}
	}
	/// <summary>
	/// Network errors: codes -1 and 3 leave the menu, 0 returns to a wait phase, and any other code
	/// leaves the phase unchanged. A failed "UpdateFriendFlag" or "GetMailList" both return to
	/// waitMailListReceive_e, because only "GetFriendList" is matched. Other sub-scenes ending with
	/// -1 (MailEdit, FriendDetail) also leave; every other ending rebuilds the screen.
	/// </summary>
	protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
	{
		Type type = endScene.GetType();
		int endCode = result.EndCode;
		if (type == typeof(NetworkErrorHandler))
		{
			if (endCode == -1 || endCode == 3)
			{
				this.allUIEnabled(true);
				this.menuExit(new SceneBase.EndResult(0));
				this.phase = FriendList.Phase.Exit_e;
			}
			else
			{
				if (endCode == 0)
				{
					if (this.currentApiName == "GetFriendList")
					{
						this.phase = FriendList.Phase.waitFriendListReceive_e;
					}
					else
					{
						this.phase = FriendList.Phase.waitMailListReceive_e;
					}
				}
			}
		}
		else
		{
			if ((type == typeof(MailEdit) && endCode == -1) || (type == typeof(FriendDetail) && endCode == -1))
			{
				this.allUIEnabled(true);
				this.menuExit(new SceneBase.EndResult(0));
				this.phase = FriendList.Phase.Exit_e;
			}
			else
			{
				// initFriendList overwrites this phase with waitFriendListReceive_e or
				// selectFriend_e.
				this.phase = FriendList.Phase.viewFriendInfo_e;
				ModeQuestMenu.ticker.setMessage("friendList", new string[0]);
				this.initFriendList();
				this.initTitleBar();
				VersionUtility.SetActive(this._FriendTotalObject, true);
			}
		}
	}
	/// <summary>
	/// Each info key is the current info count padded to three digits followed by the nickname,
	/// e.g. count 2 and nickname "abc" give "002abc"; the old infos are removed first.
	/// </summary>
	private void makeFriendList(FriendData.Info[] friend)
	{
		this.flView.removeItemInfoAll();
		FriendData.Info[] array = friend;
		FriendListItemInfo friendListItemInfo;
		for (int i = 0; i < array.Length; i++)
		{
			FriendData.Info info = array[i];
			friendListItemInfo = null;
			friendListItemInfo = this.flView.createItemInfo<FriendListItemInfo>(this.flView.ItemInfoCount.ToString("000") + info.nickname);
			if (friendListItemInfo != null)
			{
				friendListItemInfo.FriendInfo = info;
			}
		}
		// The sort runs before the rows are built, so the visible rows get the sorted order; the
		// button label is synced to the view's current mode.
		this.flView.execSort();
		this.setButtonSortOrder(this.flView.ModeS);
		this.CreateFriendList();
		this.initFriendTotalLabel();
		this.easeInListView(this.flView);
	}
	/// <summary>
	/// Adds top and bottom margin items, then binds row objects only to infos inside the clip
	/// window. The window edges are clip centre y plus or minus half the clip height, e.g. y = 0
	/// and w = 600 give 300 and -300. An empty row is reused first; a new one is created only while
	/// CheckListItemNum allows it, otherwise the info stays unbound.
	/// </summary>
	private void CreateFriendList()
	{
		MarginListItem marginListItem = this.flView.createMarginTop<MarginListItem>("Top");
		marginListItem.widgetScale = new Vector3(50f, 44f, 1f);
		marginListItem = this.flView.createMarginBottom<MarginListItem>("Bottom");
		marginListItem.widgetScale = new Vector3(50f, 50f, 1f);
		this.flView.repositionItem();
		this.flView.ResetListItems();
		float num = this.flView.Panel.clipRange.y + this.flView.Panel.clipRange.w * 0.5f;
		float num2 = this.flView.Panel.clipRange.y + this.flView.Panel.clipRange.w * -0.5f;
		List<ListItemInfo>.Enumerator enumerator = this.flView.getItemInfos().GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				FriendListItemInfo friendListItemInfo = (FriendListItemInfo)enumerator.Current;
				FriendListItem friendListItem = null;
				if (friendListItemInfo != null && friendListItemInfo.IsRange(num, num2))
				{
					friendListItem = this.flView.getEmptyListItem();
					if (friendListItem == null && this.flView.CheckListItemNum())
					{
						friendListItem = this.CreateListItem();
					}
					if (friendListItem != null)
					{
						friendListItem.ItemInfo = friendListItemInfo;
					}
				}
			}
		}
		finally
		{
			((IDisposable)enumerator).Dispose();
		}
	}
	/// <summary>
	/// Also handed to the list view as its row factory; the row name is the current row count
	/// padded to three digits.
	/// </summary>
	private FriendListItem CreateListItem()
	{
		FriendListItem friendListItem = this.flView.createItem<FriendListItem>(this.flView.ItemCount.ToString("000"), this.listItemPrefab);
		friendListItem.ClickDelegate = new ListViewItem.EventHandler(this.friendSelectItemDelegate);
		friendListItem.SelectAvatar = new ListViewItem.EventHandler(this.friendSelectAvatarDelegate);
		friendListItem.SelectMonster = new ListViewItem.EventHandler(this.friendSelectMonsterDelegate);
		friendListItem.SelectMail = new ListViewItem.EventHandler(this.friendSelectMailDelegate);
		return friendListItem;
	}
	/// <summary>
	/// Works only after a successful flag update: clears bit 0 of each flagged friend (4294967294
	/// has every bit set except bit 0) and zeroes the new-friend count. Resetting the success flag
	/// makes later calls from Terminate, Exit or DestroyScene do nothing.
	/// </summary>
	private void UpdateFriendData()
	{
		if (this.isUpdateFriendSuccess)
		{
			FriendData.Info[] array = Array.FindAll<FriendData.Info>(FriendData.GetFriends(), (FriendData.Info obj) => (obj.flag & 1u) != 0u);
			if (array != null && 0 < array.Length)
			{
				Array.ForEach<FriendData.Info>(array, delegate(FriendData.Info obj)
				{
					obj.flag &= 4294967294u;
				});
				FriendData.SetNewFriendsNum(0u);
			}
			this.isUpdateFriendSuccess = false;
		}
	}
	/// <summary>
	/// Left goes to backClick, right is consumed with no action, and any other button returns
	/// false.
	/// </summary>
	private bool titleButtonDelegate(MenuTitleBar.Button buttonSide)
	{
		bool result = false;
		switch (buttonSide)
		{
		case MenuTitleBar.Button.left_e:
			result = this.backClick();
			break;
		case MenuTitleBar.Button.right_e:
			result = true;
			break;
		}
		return result;
	}
	/// <summary>
	/// A plain row tap does nothing and returns false.
	/// </summary>
	private bool friendSelectItemDelegate(UIMessage instance, ListViewItem item)
	{
		return false;
	}
	/// <summary>
	/// Only prepares the detail view; FriendDetail opens in easeOutFinishDelegate once the slide
	/// ends.
	/// </summary>
	private bool friendSelectAvatarDelegate(UIMessage instance, ListViewItem item)
	{
		this.currentItem = (item as FriendListItem);
		this.phase = FriendList.Phase.viewFriendDetail_e;
		this.easeDir = FriendList.EaseDirection.forward_e;
		SoundManager.PlaySE(SoundManager.SEID.ok_e, 1f, 1f, 0f);
		this.easeOutListView(this.flView);
		return true;
	}
	/// <summary>
	/// Leaves easeDir as it was, so the slide direction is whatever an earlier tap set.
	/// </summary>
	private bool friendSelectMonsterDelegate(UIMessage instance, ListViewItem item)
	{
		this.currentItem = (item as FriendListItem);
		ModeQuestMenu.ticker.setMessage(string.Empty, new string[0]);
		this.phase = FriendList.Phase.viewMonsterDisplay_e;
		SoundManager.PlaySE(SoundManager.SEID.ok_e, 1f, 1f, 0f);
		this.easeOutListView(this.flView);
		return true;
	}
	/// <summary>
	/// Also unhides the user status bar before the list slides out.
	/// </summary>
	private bool friendSelectMailDelegate(UIMessage instance, ListViewItem item)
	{
		this.currentItem = (item as FriendListItem);
		ModeQuestMenu.ticker.setMessage(string.Empty, new string[0]);
		this.easeDir = FriendList.EaseDirection.forward_e;
		this.phase = FriendList.Phase.editMail_e;
		ModeQuestMenu.userStatus.Hide = false;
		SoundManager.PlaySE(SoundManager.SEID.ok_e, 1f, 1f, 0f);
		this.easeOutListView(this.flView);
		return true;
	}
	/// <summary>
	/// Places the list at x = ±640 and slides it by ∓640, so it ends at x = 0; forward enters from
	/// the right. The duration is scaled by FPS/60, e.g. 30 FPS halves `_easeTime`.
	/// </summary>
	private void easeInListView(ListViewBase listView)
	{
		listView.DragPanel.UpdateScrollbars(true);
		listView.DragPanel.RestrictWithinBounds(true);
		Vector3 localPosition = listView.listTransform.localPosition;
		Vector3 vector;
		if (this.easeDir == FriendList.EaseDirection.forward_e)
		{
			vector = new Vector3(640f, localPosition.y, 0f);
		}
		else
		{
			vector = new Vector3(-640f, localPosition.y, 0f);
		}
		listView.ClipRange = listView.Panel.clipRange;
		listView.easeIn(vector, vector + ((this.easeDir == FriendList.EaseDirection.forward_e) ? new Vector3(-640f, 0f, 0f) : new Vector3(640f, 0f, 0f)), _easeTime * (SceneBase._config.FPS / 60f), new ListViewBase.TweenFinished(this.easeInFinishDelegate));
	}
	/// <summary>
	/// Hides the friend-total panel as the list slides out; it is shown again in EndSubSceneNotify.
	/// </summary>
	private void easeOutListView(ListViewBase listView)
	{
		Vector3 localPosition = listView.listTransform.localPosition;
		Vector3 endPos;
		if (this.easeDir == FriendList.EaseDirection.forward_e)
		{
			endPos = new Vector3(-640f, localPosition.y, 0f);
		}
		else
		{
			endPos = new Vector3(640f, localPosition.y, 0f);
		}
		listView.easeOut(endPos, _easeTime * (SceneBase._config.FPS / 60f), new ListViewBase.TweenFinished(this.easeOutFinishDelegate));
		VersionUtility.SetActive(this._FriendTotalObject, false);
	}
	private void easeInFinishDelegate(ListViewBase listView)
	{
		this.allUIEnabled(true);
	}
	/// <summary>
	/// Dispatches on the phase set by the tap handler; any other phase opens nothing.
	/// </summary>
	private void easeOutFinishDelegate(ListViewBase listView)
	{
		if (this.currentItem == null)
		{
			return;
		}
		if (this.phase == FriendList.Phase.viewFriendDetail_e)
		{
			this.initConfirm(this.currentItem.FriendInfo);
		}
		else
		{
			if (this.phase == FriendList.Phase.viewMonsterDisplay_e)
			{
				this._monsDispScene = base.entrySubScene<MonsterDisplay>(new MonsterDisplay.Param(this.currentItem.FriendInfo.leader, true, 0, null, 0, true, 0));
			}
			else
			{
				if (this.phase == FriendList.Phase.editMail_e)
				{
					base.entrySubScene<MailEdit>(new MailEdit.Param(this.getIO<ModeQuestMenu.Param>(), this.currentItem.FriendInfo, true, 0));
				}
			}
		}
	}
	/// <summary>
	/// Always returns true. From the monster display it closes that sub-scene and goes back to
	/// browsing; from the exit phases it changes nothing; every other phase requests an exit.
	/// </summary>
	private bool backClick()
	{
		bool result = false;
		switch (this.phase)
		{
		case FriendList.Phase.viewMonsterDisplay_e:
			if (this._monsDispScene)
			{
				this._monsDispScene.Exit();
				this._monsDispScene = null;
			}
			this.phase = FriendList.Phase.selectFriend_e;
			result = true;
			break;
		case FriendList.Phase.editMail_e:
			this.phase = FriendList.Phase.waitExit_e;
			result = true;
			break;
		case FriendList.Phase.waitExit_e:
		case FriendList.Phase.Exit_e:
			result = true;
			break;
		default:
			this.phase = FriendList.Phase.waitExit_e;
			result = true;
			break;
		}
		return result;
	}
	/// <summary>
	/// The view starts disabled; CreateListItem is registered as its row factory.
	/// </summary>
	private void createFriendListView()
	{
		this.flView = base.createListView<FriendListView>(0f);
		if (this.flView)
		{
			this.flView.enabled = false;
			this.flView.setFriendListViewRange(new FriendListView.CreateListItem(this.CreateListItem));
			if (this._FriendTotalObject)
			{
				SceneBase._guiMng.SetParent(this._uiTop.transform.parent.gameObject, this._FriendTotalObject);
				this.initFriendTotalLabel();
			}
		}
	}
	/// <summary>
	/// When CheckRequestListInterval is true, the UI is locked and the view posts its own request,
	/// which UpdateScene polls; otherwise the rows are built from cached data at once.
	/// </summary>
	private FriendListView initFriendList()
	{
		if (FriendData.CheckRequestListInterval())
		{
			this.allUIEnabled(false);
			this.currentApiName = "GetFriendList";
			this.flView.loadFriendListReq();
			this.phase = FriendList.Phase.waitFriendListReceive_e;
			this.sceneEnterServerAccess();
		}
		else
		{
			this.makeFriendList(FriendData.GetFriends());
			this.phase = FriendList.Phase.selectFriend_e;
		}
		return this.flView;
	}
	private void initTitleBar()
	{
		// The right title-bar button is disabled right after setup; titleButtonDelegate ignores it
		// anyway.
		base.initTitleBar("title_friendlist", new MenuTitleBar.OnClick(this.titleButtonDelegate), true, false);
		ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, false);
	}
	/// <summary>
	/// Shows the count against the maximum, each padded to three digits, e.g. 5 of 50 gives
	/// "005/050".
	/// </summary>
	private void initFriendTotalLabel()
	{
		UILabel uILabel = base.findComponent<UILabel>(this._FriendTotalObject.transform, "Label");
		uILabel.text = FriendData.GetFriendNum().ToString("000") + "/" + UserData.MaxFriend.ToString("000");
	}
	private void initConfirm(FriendData.Info fInfo)
	{
		ModeQuestMenu.ticker.setMessage("friendDetails", new string[0]);
		// This phase lasts one frame, after which UpdateScene moves it to viewFriendInfo_e.
		this.phase = FriendList.Phase.waitFriendInfoReceive_e;
		base.entrySubScene<FriendDetail>(new FriendDetail.Param(this.getIO<ModeQuestMenu.Param>(), fInfo, true, 0));
	}
	/// <summary>
	/// Toggles list events, the back button, the main menu, the avatar and the sort button
	/// together; each target is skipped when absent.
	/// </summary>
	private void allUIEnabled(bool flg)
	{
		if (this.flView != null)
		{
			this.flView.EventEnabled = flg;
		}
		if (ModeQuestMenu.titleBar != null)
		{
			ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, flg);
		}
		if (ModeQuestMenu.mainMenu != null)
		{
			ModeQuestMenu.mainMenu.ButtonEnabled = flg;
		}
		if (ModeQuestMenu.userStatus != null)
		{
			ModeQuestMenu.userStatus.AvatarEnabled = flg;
		}
		if (null != this.uiMesRoot)
		{
			this.uiMesRoot.SetEnabled(flg);
		}
	}
	protected override void setMultiAspect()
	{
		SceneBase._screen.setMultiAspectTop(this._FriendTotalObject);
	}
	/// <summary>
	/// Rebuilds the visible rows in the new order and slides them in again; returns false.
	/// </summary>
	private bool onClickSortOrder(UIMessage instance, object obj)
	{
		SoundManager.PlaySE(SoundManager.SEID.ok_e, 1f, 1f, 0f);
		this.chengeSortMode();
		this.flView.execSort();
		this.CreateFriendList();
		this.easeInListView(this.flView);
		return false;
	}
	/// <summary>
	/// Stores the mode on the view and picks the label key; a mode other than the two listed keeps
	/// the previous key.
	/// </summary>
	protected void setButtonSortOrder(FriendListView.SortMode m)
	{
		UILocalize component = this.sortOrderButtonLabel.GetComponent<UILocalize>();
		this.flView.ModeS = m;
		switch (this.flView.ModeS)
		{
		case FriendListView.SortMode.ascending_e:
			component.key = "SortOrderAsc";
			break;
		case FriendListView.SortMode.descending_e:
			component.key = "SortOrderDesc";
			break;
		}
		component.Localize();
	}
	/// <summary>
	/// Any mode other than ascending switches to ascending.
	/// </summary>
	protected void chengeSortMode()
	{
		if (this.flView.ModeS == FriendListView.SortMode.ascending_e)
		{
			this.setButtonSortOrder(FriendListView.SortMode.descending_e);
		}
		else
		{
			this.setButtonSortOrder(FriendListView.SortMode.ascending_e);
		}
	}
}
