/*
 * Drives a mail list screen: it fetches or reuses mail and friend data, builds a list filtered by
 * the selected tab with pooled rows capped per row kind, and routes taps to sub-scenes for reading
 * mail, friend detail or monster display. UpdateScene polls the phase each frame, while packet
 * callbacks and tween-finish delegates move it on; the list slides out first and a sub-scene is
 * entered only when that ease-out finishes. Bulk receipt runs two server calls in order:
 * AcceptMailAttachmentData applies each attachment to UserData, then UpdateMailStatus marks the
 * mails, after which updateMonster may refresh monster data. The selected tab name is static, so
 * it is shared by all instances and kept between visits.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

// フレンドメール一覧
public class FriendMail : ModeQuestMenu
{
	// constants
	private const float		TAB_BUTTON_HEIGHT		= 52.0f;
	/// <summary>
	/// Cap on pooled row objects of each kind, also handed to setMailListViewRange; once a pool is
	/// full, entries without a free row get no row.
	/// </summary>
	private const int		listItemMax				= 15;

	public const int		END_CODE_NORMAL			= 0;
	public const int		END_CODE_TO_SELL		= 1;
	public const int		END_CODE_TO_COMBINE		= 2;
	public const int		END_CODE_TO_EXPAND_SLOT	= 3;

	#region enum, struct

	/// <summary>
	/// Current step of the screen; the tap delegates act only in selectMail_e, and UpdateScene does
	/// work only in waitMailListReceive_e, selectMail_e and abort_e.
	/// </summary>
	public enum		Phase
	{
		waitMailListReceive_e = 0,
		waitFriendListReceive_e,
		selectMail_e,

		allReceipt_e,
		pieceReceiptDialog_e,
		allUpdateStatus_e,

		waitMailInfoReceive_e,
		viewMailInfo_e,

		waitfriendDetail_e,
		viewfriendDetail_e,
		viewMonsterDisplay_e,

		waitError_e,
		abort_e
	};

	// ListTween移動方向
	public enum		EaseDirection
	{
		/// <summary>
		/// forward_e slides the list out to the left and in from the right; backward_e mirrors both
		/// moves.
		/// </summary>
		forward_e = 0,
		backward_e,
	}

	#endregion


	#region variable

	// instance
	private string								currentApiName			= string.Empty;		// API名

	/// <summary>
	/// Pool of friend-mail rows; when the list is rebuilt, a row with a null MailInfo counts as
	/// free.
	/// </summary>
	private List<MailListItem>					_listItemObjects		= new List<MailListItem>();
	/// <summary>
	/// Separate pool for management, game-system and serial-code rows, which use another prefab and
	/// get no avatar or monster callbacks.
	/// </summary>
	private List<MailListItemForManagement>		_listItemManagementObjects		= new List<MailListItemForManagement>();

	/// <summary>
	/// Last decoded attachment response, kept after the accept callback so mailUpdateReq can
	/// collect mail ids from it.
	/// </summary>
	private FriendData.MailAttachmentDataList	_mailattachmentList		= null;
	/// <summary>
	/// Set when a monster attachment arrives so updateMonster requests fresh monster data after the
	/// status update; cleared once requested.
	/// </summary>
	private bool								_updateMonster			= false;

	private UnityEngine.Object					listItemManagementPrefab= null;
	private UnityEngine.Object					listItemPrefab			= null;

	/// <summary>
	/// Running monster display sub-scene; backClick exits it instead of leaving the menu.
	/// </summary>
	private MonsterDisplay						_monsDispScene			= null;

	private Phase								phase;
	private MailListView						mlView;
	private EaseDirection						easeDir;
	/// <summary>
	/// Request object reused for every call here; each use calls InitPacket first and sets its own
	/// Delegate.
	/// </summary>
	private PacketBase							packet;
	/// <summary>
	/// Mail chosen for MailRead, held until the ease-out finishes and easeOutFinishDelegate opens
	/// it.
	/// </summary>
	private FriendData.MailInfo					mailInfo;
	/// <summary>
	/// Friend looked up for the tapped mail's sender; easeOutFinishDelegate passes it to
	/// FriendDetail or MonsterDisplay.
	/// </summary>
	private FriendData.Info						friendInfo;
	/// <summary>
	/// Hidden while a sub-scene opens and shown again by easeInListView.
	/// </summary>
	private GameObject							tabBtnGo;
	private ToggleButtonGroup					tabButtons;


	#endregion


	#region functions
	protected override	void				AwakeScene()
	{
		// Both row prefabs are loaded here, before any list build, which first happens from
		// StartScene.
		packet					= base.gameObject.AddComponent<PacketBase>();

		// UIロード
		listItemPrefab = Singleton<GUIManager>.GetInstance().LoadUI("FriendMail");
		listItemManagementPrefab = Singleton<GUIManager>.GetInstance().LoadUI("EaMail");

		_listItemObjects.Clear();
		_listItemManagementObjects.Clear();

		createUI();
	}

	protected override	void				StartScene()
	{
		// Title bar first; initMailList then either starts a network fetch or builds at once from
		// cached data.
		initTitleBar();
		initMailList();
	}

	protected override	void				UpdateScene()
	{
		switch (phase)
		{
		// フレンド情報読み込み待ち
		case Phase.waitMailListReceive_e:
			// After the list view's own mail request completes, the friend list is fetched; rows
			// are built only in getFriendListDelegate once friends are stored.
			if (mlView && (mlView.status == PacketBase.Status.complete_e))
			{
				// Closes the server-access state entered in initMailList before the next request
				// goes out.
				sceneExitServerAccess();

				currentApiName = "GetFriendList";
				packet.InitPacket();
				packet.Delegate = this.getFriendListDelegate;
				packet.post("GetFriendList", false, false, null, false);
				phase = Phase.waitFriendListReceive_e;
			}
			else if (mlView && (mlView.status == PacketBase.Status.error_e))
			{
				// The error handler receives the list view; its result comes back through
				// EndSubSceneNotify.
				sceneExitServerAccess();

				phase = Phase.waitError_e;
				this.entrySubScene<NetworkErrorHandler>(mlView);
			}
			break;

		// フレンド情報読み込み待ち
		case Phase.waitFriendListReceive_e:
		{
		}
		break;

		// 通常
		case Phase.selectMail_e:
			// itemInfoUpdate is the recycle callback registered for this view in
			// createMailListView.
			mlView.listItemUpdate();
			break;

		// フレンド詳細情報読み込み待ち
		case Phase.viewMailInfo_e:
		case Phase.waitfriendDetail_e:
		case Phase.viewfriendDetail_e:
			break;

		// 中止(メニューへ)
		case Phase.abort_e:
			// Waits for the fade to end before switching to the Boot scene.
			if (sceneIsFadeEnd())
				sceneChange("Boot", true);
			break;
		}
	}
	protected override	void				DestroyScene()
	{
	}


	/// <summary>
	/// End code -1 from MailRead or FriendDetail leaves the menu; any other end code, and any other
	/// sub-scene type such as MonsterDisplay or GetUserData, rebuilds the list and title bar, which
	/// also brings the tab buttons back through easeInListView.
	/// </summary>
	protected override	void				EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
	{
		System.Type type = endScene.GetType();
		int endCode = result.EndCode;

		if (type == typeof(NetworkErrorHandler))
		{
			// Cancel or Return re-enable input and leave the menu; Retry resets the phase only
			// when the failed call was GetMailList.
			if (endCode == (int)NetworkErrorHandler.EndCode.Cancel_e
				|| endCode == (int)NetworkErrorHandler.EndCode.Return_e)
			{
				allUIEnabled(true);
				this.menuExit(new SceneBase.EndResult(0));
			}
			else if (endCode == (int)NetworkErrorHandler.EndCode.Retry_e)
			{
				if (currentApiName == "GetMailList")
				{
					phase = Phase.waitMailListReceive_e;
				}
			}
		}
		// メール情報終了
		else if (type == typeof(MailRead))
		{
			allUIEnabled(true);

			if (endCode == -1)
				this.menuExit(new SceneBase.EndResult(0));
			else
			{
				initMailList();
				initTitleBar();
			}
		}
		// フレンド詳細終了
		else if (type == typeof(FriendDetail))
		{
			if (endCode == -1)
			{
				allUIEnabled(true);
				this.menuExit(new SceneBase.EndResult(0));
			}
			else
			{
				initMailList();
				initTitleBar();
			}
		}
		else
		{
			initMailList();
			initTitleBar();
		}
	}

	// ----------------------------------------------
	// private methods
	// ----------------------------------------------
	private void		makeMailList(FriendData.MailInfo[] mail)
	{
		// Rebuilds from scratch: one info entry per mail that passes the tab filter, then margins
		// and layout, then row objects only for entries inside the clip area, then the slide-in.
		mlView.removeItemInfoAll();

		// はじめのうちはすべてインフォを生成
		foreach (FriendData.MailInfo info in mail)
		{
			// Status 1 counts as read: such mails are hidden on the unread tab, the rest are
			// hidden on the read tab, and the all tab keeps both.
			if (info.status == 1)
			{
				if (isSelectTabUnread())
					continue;
			}
			else
			{
				if (isSelectTabRead())
					continue;
			}

			MailListItemInfo infomail = null;
			FriendData.InitMailInfo(info);

			// Name is the running entry count padded to three digits plus the nickname; e.g. with
			// three entries already made and nickname abc it becomes 003abc.
			infomail = mlView.createItemInfo<MailListItemInfo>(mlView.ItemInfoCount.ToString("000") + info.nickname);
			if (infomail != null)
				infomail.MailInfo = info;
		}
		mlView.createMarginTop<MarginListItem>("Top");
		mlView.createMarginBottom<MarginListItem>("Bottom");

		// アイテム描画の開始位置調整
		mlView.MarginTopPos = TAB_BUTTON_HEIGHT;

		// ListItemを整列する
		mlView.repositionItem();

		// Rows and both pools are cleared, so the lookups below start empty and every visible
		// entry gets a new row until a pool reaches listItemMax.
		mlView.removeItemAll();
		_listItemObjects.Clear();
		_listItemManagementObjects.Clear();

		// 表示エリア内のItemInfoを生成
		{
			var panel = mlView.Panel;
			Vector4 range = panel.clipRange;
			// up and down are y plus and minus half of w, the band IsRange tests each entry
			// against; e.g. y 0 and w 800 give 400 and -400.
			float	up = range.y + range.w * 0.5f;
			float	down = range.y + range.w * -0.5f;
			foreach (MailListItemInfo info in mlView.getItemInfos())
			{
				MailListItem item = null;
				MailListItemForManagement itemForManagement = null;
				if (info != null && info.IsRange(up, down))
				{
					switch (info.MailType)
					{
						case (int)MailListItemInfo.MailTypes.management_e:
						case (int)MailListItemInfo.MailTypes.game_system_e:
						case (int)MailListItemInfo.MailTypes.serial_code_e:
							// A free row is reused first; a new one is made only while the pool is
							// under the cap, otherwise the break leaves the entry without a row.
							itemForManagement = _listItemManagementObjects.Find(obj => obj.MailInfo == null);
							if (itemForManagement == null)
							{
								if (_listItemManagementObjects.Count >= listItemMax)
									break;

								itemForManagement = mlView.createItem<MailListItemForManagement>(mlView.ItemCount.ToString("000"), listItemManagementPrefab);
								itemForManagement.ClickDelegate			= this.mailSelectItemDelegate;
								itemForManagement.SelectMail			= this.mailSelectMailDelegate;

								_listItemManagementObjects.Add(itemForManagement);
							}
							if (itemForManagement != null)
								itemForManagement.ItemInfo = info;
							break;

						case (int)MailListItemInfo.MailTypes.friend_e:
							item = _listItemObjects.Find(obj => obj.MailInfo == null);
							if (item == null)
							{
								if (_listItemObjects.Count >= listItemMax)
									break;

								// Friend rows also get avatar and monster callbacks, which
								// management rows lack.
								item = mlView.createItem<MailListItem>(mlView.ItemCount.ToString("000"), listItemPrefab);
								item.ClickDelegate			= this.mailSelectItemDelegate;
								item.SelectAvatar			= this.mailSelectAvatarDelegate;
								item.SelectMonster			= this.mailSelectMonsterDelegate;
								item.SelectMail				= this.mailSelectMailDelegate;

								_listItemObjects.Add(item);
							}
							if (item != null)
								item.ItemInfo = info;
							break;
					}
				}
			}

			// スライドイン開始
			easeInListView(mlView);
		}
	}

	private bool	titleButtonDelegate(MenuTitleBar.Button buttonSide)
	{
		// Left button goes back and right button starts bulk receipt; any other button returns
		// false.
		bool	result = false;
		switch (buttonSide)
		{
		// 戻る
		case MenuTitleBar.Button.left_e:
			result = backClick();
			break;
		// 一括受領
		case MenuTitleBar.Button.right_e:
			result = allReceiptDialogClick();
			break;
		}
		return result;
	}

	private bool	mailSelectItemDelegate(UIMessage instance, ListViewItem item)
	{
		// Plain row clicks are not handled here.
		return false;
	}

	private bool	mailSelectAvatarDelegate(UIMessage instance, ListViewItem item)
	{
		// friendDetailReq switches to viewfriendDetail_e only when the sender is in the friend
		// list, so the phase check after it tells whether the detail screen will open.
		if (phase != Phase.selectMail_e)
			return false;

		MailListItem itemMail = item as MailListItem;
		FriendData.MailInfo info = itemMail.MailInfo;

		friendDetailReq(info);
		if (phase != Phase.viewfriendDetail_e)
			return false;

		VersionUtility.SetActiveSelf(tabBtnGo, false);
		SoundManager.PlaySE(SoundManager.SEID.ok_e ,1.0f ,1.0f ,0.0f);

		return true;
	}

	private bool	mailSelectMonsterDelegate(UIMessage instance, ListViewItem item)
	{
		// Same idle guard; success is read from monsterDetailReq's returned friend rather than
		// from the phase.
		if (phase != Phase.selectMail_e)
			return false;

		MailListItem itemMail = item as MailListItem;
		FriendData.MailInfo info = itemMail.MailInfo;
		FriendData.Info friend;

		if ((friend = monsterDetailReq(info)) != null)
		{
			VersionUtility.SetActiveSelf(tabBtnGo, false);
			SoundManager.PlaySE(SoundManager.SEID.ok_e ,1.0f ,1.0f ,0.0f);
			return true;
		}
		return false;
	}

	private bool	mailSelectMailDelegate(UIMessage instance, ListViewItem item)
	{
		// Takes MailInfo from either row kind, stores it and starts the ease-out; MailRead itself
		// is entered from easeOutFinishDelegate once the list has slid away.
		if (phase != Phase.selectMail_e)
			return false;

		VersionUtility.SetActiveSelf(tabBtnGo, false);

		FriendData.MailInfo mailInfo = null;
		if (item is MailListItem)
		{
			MailListItem itemMail = item as MailListItem;
			mailInfo = itemMail.MailInfo;
		}
		else if (item is MailListItemForManagement)
		{
			MailListItemForManagement itemMail = item as MailListItemForManagement;
			mailInfo = itemMail.MailInfo;
		}

		if (mailInfo != null)
		{
			this.mailInfo = mailInfo;
			easeDir = EaseDirection.forward_e;
			phase = Phase.viewMailInfo_e;
			userStatus.Hide = false;
			easeOutListView(mlView);
			SoundManager.PlaySE(SoundManager.SEID.ok_e ,1.0f ,1.0f ,0.0f);
			return true;
		}

		return false;
	}


	/*===========================================================================*/
	/*	捨メール情報																*/
	/*===========================================================================*/
	private void		getFriendListDelegate(PacketBase.Result resultCode, string result_data)
	{
		// On success the decoded friend list is stored before rows are built, since
		// friendDetailReq and monsterDetailReq look senders up there; any other result goes to the
		// error handler with the packet.
		sceneExitServerAccess();

		switch (resultCode)
		{
			case PacketBase.Result.success_e:
			allUIEnabled(true);
			FriendData.List allList = packet.Server.JsonDecode<FriendData.List>(result_data);
			FriendData.SetFriendData(allList);

			// フレンドを取得したらメールリストを再構築する
			this.makeMailList(FriendData.GetMails());
			phase = Phase.selectMail_e;
			break;

		default:
			this.entrySubScene<NetworkErrorHandler>(packet);
			break;
		}
	}




	/*==============================================================================*/
	/*																				*/
	/*==============================================================================*/

	private void		easeInListView(ListViewBase listView)
	{
		// Scrollbars and bounds are refreshed before the tween; the list then slides 640 units to
		// x 0, e.g. from x 640 when easing forward.
		listView.DragPanel.UpdateScrollbars(true);
		listView.DragPanel.RestrictWithinBounds(true);

		Vector3 current = listView.listTransform.localPosition;
		Vector3 startPos;
		Vector3 endPos;
		if (easeDir == EaseDirection.forward_e)
		{
			startPos = new Vector3(640, current.y, 0);
			endPos = startPos + new Vector3(-640, 0, 0);
		}
		else
		{
			startPos = new Vector3(-640, current.y, 0);
			endPos = startPos + new Vector3(640, 0, 0);
		}

		listView.ClipRange = listView.Panel.clipRange;
		// Duration is _easeTime scaled by config FPS over 60, e.g. half of _easeTime at 30 FPS;
		// the finish delegate re-enables input.
		listView.easeIn(startPos, endPos, ModeQuestMenu._easeTime * (SceneBase._config.FPS / 60.0f), new ListViewBase.TweenFinished(easeInFinishDelegate));
		VersionUtility.SetActiveSelf(tabBtnGo, true);
		tabButtons.isButtonEnabled = true;
		// Re-highlights the tab from the static selection once the buttons are shown again.
		tabButtons.ChangeCurrent(s_selectTabName);
	}

	private void		easeInFinishDelegate(ListViewBase listView)
	{
		allUIEnabled(true);
	}

	private void		easeOutListView(ListViewBase listView)
	{
		// Slides the list off-screen in the ease direction, keeping its current y; the finish
		// delegate opens whichever sub-scene the phase names.
		Vector3 current = listView.listTransform.localPosition;
		Vector3 endPos;
		if (easeDir == EaseDirection.forward_e)
			endPos = new Vector3(-640, current.y, 0);
		else
			endPos = new Vector3(640, current.y, 0);

		listView.easeOut(endPos, ModeQuestMenu._easeTime * (SceneBase._config.FPS / 60.0f), new ListViewBase.TweenFinished(easeOutFinishDelegate));
	}

	private void		easeOutFinishDelegate(ListViewBase listView)
	{
		// Dispatches on the phase set by the tap handler; any other phase opens nothing.
		if (phase == Phase.viewMonsterDisplay_e)
		{
			// Title buttons are enabled so back can close the display through backClick.
			titleBar.SetButtonEnable(true, true);
			if (friendInfo != null)
			{
				_monsDispScene	= this.entrySubScene<MonsterDisplay>
				(
					new MonsterDisplay.Param
					(
						friendInfo.leader,					// info		モンスター情報
						true,								// follower	フォロワーステータスを出すか？
						0,									// evoOdds	進化候補の時、画面右上に％で成功率を載せる
						(MonsterDisplay.OnInitComplete)null,	// onInit	初期化完了時のコールバック
						0,									// hpGuage	0：表示を行わない、0<：この数値へいく
						true,								// flg		%ステータスを表示するか、絶対値を表示します
						0									// from		どこから遷移してきたか
					)
				);
			}
		}
		else if (phase == Phase.viewMailInfo_e)
		{
			if (mailInfo != null)
			{
				this.entrySubScene<MailRead>(new MailRead.Param(getIO<ModeQuestMenu.Param>(), mailInfo, true, 0));
			}
		}
		else if (phase == Phase.viewfriendDetail_e)
		{
			if (friendInfo != null)
			{
				this.entrySubScene<FriendDetail>(new FriendDetail.Param(getIO<ModeQuestMenu.Param>(), friendInfo, true, 0));
			}
		}
	}

	private void		itemInfoUpdate(ListItemInfo itemInfo, bool order)
	{
		// Recycle callback from the list view; order true takes the first recyclable row and false
		// the last, so rows come from either end of the pool. Reuse here depends on CanBeRecycled,
		// not on a null MailInfo as in makeMailList.
		MailListItem item = null;
		MailListItemForManagement itemForManagement = null;
		MailListItemInfo info = itemInfo as MailListItemInfo;
		if (info != null)
		{
			switch (info.MailType)
			{
				case (int)MailListItemInfo.MailTypes.management_e:
				case (int)MailListItemInfo.MailTypes.game_system_e:
				case (int)MailListItemInfo.MailTypes.serial_code_e:
					if (order)
						itemForManagement = _listItemManagementObjects.Find(obj => obj.CanBeRecycled);
					else
						itemForManagement = _listItemManagementObjects.FindLast(obj => obj.CanBeRecycled);

					if (itemForManagement == null)
					{
						// At the cap the break leaves this entry without a row.
						if (_listItemManagementObjects.Count >= listItemMax)
							break;

						itemForManagement = mlView.createItem<MailListItemForManagement>(mlView.ItemCount.ToString("000"), listItemManagementPrefab);
						itemForManagement.ClickDelegate			= this.mailSelectItemDelegate;
						itemForManagement.SelectMail			= this.mailSelectMailDelegate;

						_listItemManagementObjects.Add(itemForManagement);
					}
					if (itemForManagement != null)
						itemForManagement.ItemInfo = info;
					break;

				case (int)MailListItemInfo.MailTypes.friend_e:
					if (order)
						item = _listItemObjects.Find(obj => obj.CanBeRecycled);
					else
						item = _listItemObjects.FindLast(obj => obj.CanBeRecycled);

					if (item == null)
					{
						if (_listItemObjects.Count >= listItemMax)
							break;

						item = mlView.createItem<MailListItem>(mlView.ItemCount.ToString("000"), listItemPrefab);
						item.ClickDelegate			= this.mailSelectItemDelegate;
						item.SelectAvatar			= this.mailSelectAvatarDelegate;
						item.SelectMonster			= this.mailSelectMonsterDelegate;
						item.SelectMail				= this.mailSelectMailDelegate;

						_listItemObjects.Add(item);
					}
					if (item != null)
						item.ItemInfo = info;
					break;
			}
		}
	}

	private bool	backClick()
	{
		bool	result = false;
		// In monster display, back exits only that sub-scene and returns to the idle phase; in
		// every other phase it leaves the whole menu.
		switch (phase)
		{
			case Phase.viewMonsterDisplay_e:
				if (_monsDispScene)
				{
					_monsDispScene.Exit();
					_monsDispScene = null;
				}
				phase = Phase.selectMail_e;
				result = true;
				break;
			default:
				this.menuExit(new SceneBase.EndResult(0));
				result = true;
				break;
		}
		return result;
	}


	private bool	allReceiptDialogClick()
	{
		// Confirms only when some listed mail is not status 1; button index 1 starts the receipt,
		// any other button re-enables input. Always reports the click as handled.
		if (checkAllReceipt() == true)
		{
			sceneDialogBox("confirmAllReceipt", delegate(DialogBoxBase dlg, string key, int buttonIdx)
			{
				if (buttonIdx == 1)
				{
					allReceiptClick();
				}
				else
				{
					allUIEnabled(true);
				}
			});
		}
		else
		{
			createErrAllReceipt();
		}
		return true;
	}

	// 一括受領
	private void		allReceiptClick()
	{
		// （すべてを）サーバとやり取り中に変更する
		phase					= Phase.allReceipt_e;

		// Ids of every listed entry not yet status 1, joined with * and each new id prepended;
		// e.g. 5, 7, 9 in list order give 9*7*5. Only entries on the current tab are in the list
		// view.
		string ids = null;

		foreach(MailListItemInfo mailInfo in mlView.getItemInfos())
		{
			FriendData.MailInfo info = mailInfo.MailInfo;

			if (info.status == 1)
				continue;

			if (ids == null)
			{
				ids = info.mailDataId.ToString();
			}
			else
			{
				ids = info.mailDataId.ToString() + "*" + ids;
			}
		}

		// With nothing to accept, the error dialog returns to the idle phase.
		if (ids == null)
		{
			createErrAllReceipt();
			return;
		}

		// paramの生成
		packet.InitPacket();
		packet.Delegate = this.getMailAcceptDataDelegate;
		packet.SetParam("ids", ids);
		// api発行
		packet.post("AcceptMailAttachmentData", false, false, null, false);

		// Matched by sceneExitServerAccess at the start of the callback.
		sceneEnterServerAccess();
	}

	public void createErrAllReceipt()
	{
		// Closing the dialog with any button returns to the idle phase and re-enables input.
		sceneDialogBox("errAllReceipt", delegate(DialogBoxBase dlg, string key, int buttonIdx)
		{
			phase				= Phase.selectMail_e;
			allUIEnabled(true);
		});
	}

	// 情報が届いたとき
	private void		getMailAcceptDataDelegate(PacketBase.Result resultCode, string result_data)
	{
		sceneExitServerAccess();

		// success and limited_max_monster_e are handled alike: each returned attachment marks its
		// mail as status 1 in the list entries and in the pooled row showing it, then its data
		// string is decoded and applied to UserData.
		switch (resultCode)
		{
			case PacketBase.Result.success_e:
			case PacketBase.Result.limited_max_monster_e:
				_mailattachmentList = packet.Server.JsonDecode<FriendData.MailAttachmentDataList>(result_data);
				FriendData.MailAttachmentInfo mailattachment = null;

				// A null decode gives zero iterations and leaves _mailattachmentList null, so
				// mailUpdateReq then sends nothing and goes idle.
				uint num = _mailattachmentList != null ? _mailattachmentList.mailAttachmentDataNum : 0;
				for (uint cnt = 0; cnt < num; cnt++)
				{
					mailattachment = _mailattachmentList.mailAttachmentDataList[cnt];
					ModeQuestMenu.Param io = getIO<ModeQuestMenu.Param>();

					if (mailattachment == null)
						continue;

					int mailId = mailattachment.mailDataId;

					// メールを受領済にする
					foreach (MailListItemInfo itemInfo in mlView.getItemInfos())
					{
						if (itemInfo == null)
							continue;
						if (mailId != itemInfo.MailInfo.mailDataId)
							continue;

						itemInfo.MailInfo.status = 1;//更新

						break;
					}

					MailListItemForManagement itemForManagement = null;
					// Management rows are searched first; the friend pool only when no management
					// row holds the mail. updateReaded refreshes the row's read display.
					itemForManagement = _listItemManagementObjects.Find(obj => obj.MailInfo.mailDataId == mailId);
					MailListItem item = null;
					if (null != itemForManagement)
					{
						itemForManagement.MailInfo.status = 1;//更新
						itemForManagement.updateReaded();
					}
					else
					{
						item = _listItemObjects.Find(obj => obj.MailInfo.mailDataId == mailId);
						if (null != item)
						{
							item.MailInfo.status = 1;//更新
							item.updateReaded();
						}
					}

					FriendData.MailAttachmentData attachmentData = packet.Server.JsonDecode<FriendData.MailAttachmentData>(mailattachment.data);
					if (attachmentData == null)
						continue;

					// Paid points and money are also copied into io.status; free points change
					// UserData only.
					switch (attachmentData.type)
					{
						// 有償ポイント
						case 1:
							UserData.info.paidPoint += attachmentData.point;
							io.status.CrystalMino	= UserData.info.paidPoint;
							break;
						// 無償ポイント
						case 2:
							UserData.info.freePoint	+= attachmentData.point;
							break;
						// ゴールド
						case 3:
							UserData.info.money	+= attachmentData.point;
							io.status.Money			= UserData.info.money;
							break;
						// モンスター
						case 4:
							if (mailattachment == null ||
								mailattachment.monsterData == null)
							{
								Debug.LogError("メールのモンスター情報が取得できません。\n");
								Debug.Break();
							}
							// Registers the monster as newly added; the menu badge is then set
							// from SystemData's new-monster count.
							UserMonsterData.CheckAddedNewMonster(mailattachment.monsterData.id, mailattachment.monsterData.monsterId, true);
							_updateMonster = true;

							// 所持モンスター新規追加分を加算
							io.mainMenu.setBadgeNumber(MainMenu.Button.button_monster, SystemData.State._newHaveMonsterNum);

							break;
					}
				}

				// Both branches end in mailUpdateReq; with the monster cap hit it waits until the
				// dialog closes.
				if (resultCode == PacketBase.Result.limited_max_monster_e)
				{
					// モンスターの上限はオーバーしたエラー画面を出す
					// モンスターは受け取った判定を行う
					sceneDialogBox("errMailOverMaxMonster", delegate(DialogBoxBase dlg, string key, int buttonIdx)
					{
						mailUpdateReq();
					});
				}
				else
				{
					// 各プレゼントの受領を完了させないと
					// 各プレゼントの受領を完了させるべくステータス更新のAPIを発行する
					mailUpdateReq();
				}
				break;

			// 受取る物が無い時
			case PacketBase.Result.data_not_found_e:
				// Skips decoding and goes straight to the status update, which reads
				// _mailattachmentList as it stands.
				mailUpdateReq();
				break;

			default:
				this.entrySubScene<NetworkErrorHandler>(packet);
				break;
		}
	}

	private void	mailUpdateReq()
	{
		// Mail ids from the last attachment response are made distinct, so a mail listed with
		// several attachments is sent once; e.g. attachments for mails 4, 4, 6 send the two ids 4
		// and 6, joined with * in the dictionary's key order.
		string ids = null;

		if (_mailattachmentList != null)
		{
			Dictionary<int, int> dic = new Dictionary<int, int>();
			foreach (FriendData.MailAttachmentInfo attacement in _mailattachmentList.mailAttachmentDataList)
			{
				if (attacement == null)
					continue;

				int mailId = attacement.mailDataId;
				if (dic.ContainsKey(mailId))
					continue;
				dic.Add(mailId, mailId);
			}

			ModeQuestMenu.Param io = getIO<ModeQuestMenu.Param>();
			foreach (int mailId in dic.Keys)
			{
				string strMailId = mailId.ToString();
				if (ids == null)
				{
					ids = strMailId;
				}
				else
				{
					ids = ids + "*" + strMailId;
				}

				// For each distinct mail the unread count drops by one but not below zero, and the
				// friend badge is decremented when the menu exists.
				uint num = FriendData.GetUnreadMailNum();
				if (0 < num)
					FriendData.SetUnreadMailNum(num - 1);

				if (io != null && null != io.mainMenu)
				{
					io.mainMenu.addBadgeNumber(MainMenu.Button.button_friend, -1);
				}
			}
		}

		// No ids means nothing to update, so the list goes idle without a request.
		if (ids == null)
		{
			phase				= Phase.selectMail_e;
			allUIEnabled(true);
		}
		else
		{
			packet.InitPacket();
			packet.Delegate = this.getMailStatusDelegate;
			packet.SetParam("ids", ids);
			packet.SetParam("status", "1");
			packet.post("UpdateMailStatus", false, false, null, false);

			sceneEnterServerAccess();
			// The callback moves the phase back to selectMail_e.
			phase				= Phase.allUpdateStatus_e;
		}
	}

	// 情報が届いたとき
	private void		getMailStatusDelegate(PacketBase.Result resultCode, string result_data)
	{
		// Success and data_not_found_e both end idle and may start the monster refresh; the
		// not-found case first waits for its dialog to close.
		sceneExitServerAccess();

		switch (resultCode)
		{
			case PacketBase.Result.success_e:
				phase				= Phase.selectMail_e;
				allUIEnabled(true);
				updateMonster();
				break;
			case PacketBase.Result.data_not_found_e:
				sceneDialogBox("errMaiMessageNotFound", delegate(DialogBoxBase dlg, string key, int buttonIdx)
				{
					phase				= Phase.selectMail_e;
					allUIEnabled(true);
					updateMonster();
				});
				break;

			default:
				this.entrySubScene<NetworkErrorHandler>(packet);
				break;
		}
	}

	private void		updateMonster()
	{
		// モンスター更新。もどった後はフレンドメインへ
		if (!_updateMonster)
			return;

		// Requests only user monster data through a GetUserData sub-scene, whose end reaches the
		// fallback branch of EndSubSceneNotify and rebuilds the list. The flag is cleared so later
		// status updates do not repeat it.
		GetUserData.Param param = new GetUserData.Param();
		param.AddRequest(GetUserData.Request.UserMonsterData_e);
		this.entrySubScene<GetUserData>(param);
		_updateMonster = false;
	}

	private bool		checkAllReceipt()
	{
		// False for an empty list; otherwise true as soon as any entry is not status 1.
		List<ListItemInfo> itemInfoList = mlView.getItemInfos();
		if (itemInfoList.Count == 0)
			return false;

		foreach(MailListItemInfo mailInfo in itemInfoList)
		{
			FriendData.MailInfo info = mailInfo.MailInfo;

			if (info.status != 1)
				return true;
		}

		return false;
	}



	/*==============================================================================*/
	/*																				*/
	/*==============================================================================*/

	private void createUI()
	{
		// メール一覧
		this.createMailListView();

		// タブボタン
		tabBtnGo = this.loadUI("Mailtabbutton");
		// The click handler and saved tab are bound before setMultiAspect positions the buttons.
		sceneAddObject(_uiTop, tabBtnGo);
		tabBtnGo.layer = 8;

		tabButtons = tabBtnGo.GetComponent<ToggleButtonGroup>();
		tabButtons.BindMessage(tabBtnGo);
		tabButtons.ClickHandler = this.clickTabButtonHandler;
		tabButtons.ChangeCurrent(s_selectTabName);

		setMultiAspect();
	}


	// メール一覧作成
	private void createMailListView()
	{
		// View starts disabled; setMailListViewRange registers the row cap and itemInfoUpdate as
		// the recycle callback.
		mlView = this.createListView<MailListView>();
		if (mlView)
		{
			mlView.enabled = false;

			mlView.setMailListViewRange(listItemMax, itemInfoUpdate);
		}
	}


	// マルチアスペクト時だけ
	protected override void setMultiAspect()
	{
		_screen.setMultiAspectTop(tabBtnGo);
	}


	// メール一覧
	private MailListView initMailList()
	{
		// When FriendData reports the list is due for refresh, input is locked and the list view
		// requests mail itself while UpdateScene polls its status; otherwise cached mails are
		// shown at once and the phase goes idle.
		if (FriendData.CheckRequestListInterval())
		{
			allUIEnabled(false);

			currentApiName = "GetMailList";

			mlView.loadMailListReq();

			phase = Phase.waitMailListReceive_e;
			sceneEnterServerAccess();
		}
		else
		{
			// フレンドを取得したらメールリストを再構築する
			this.makeMailList(FriendData.GetMails());
			phase = Phase.selectMail_e;
		}

		return mlView;
	}

	// タイトルバー
	private void initTitleBar()
	{
		this.initTitleBar
		(
			"title_maillist",
			this.titleButtonDelegate,
			true,
			true
		);
		// Relabels the right button for bulk receipt; its clicks reach titleButtonDelegate.
		titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.allReceipt_e);
		titleBar.ButtonAnimationEnabled = false;
	}

	/*==============================================================================*/
	/*																				*/
	/*==============================================================================*/
	private void	friendDetailReq(FriendData.MailInfo minfo)
	{
		FriendData.Info info = null;

		// メール一覧には送信者のgameUserIdしか入ってない。
		// そのため情報が足りないので、フレンドリストから持ってきます
		info = FriendData.GetFriend(minfo.gameuserId);

		// When the sender is not a known friend, phase and friendInfo stay as they were, which
		// mailSelectAvatarDelegate detects through the phase.
		if (info != null)
		{
			friendInfo = info;
			easeDir = EaseDirection.forward_e;
			phase = Phase.viewfriendDetail_e;
			userStatus.Hide = false;
			easeOutListView(mlView);
		}
	}

	private FriendData.Info	monsterDetailReq(FriendData.MailInfo minfo)
	{
		FriendData.Info info = null;

		// メール一覧には送信者のgameUserIdしか入ってない。
		// そのため情報が足りないので、フレンドリストから持ってきます
		info = FriendData.GetFriend(minfo.gameuserId);

		// Both phase and friendInfo are set before the ease-out, whose finish delegate reads them;
		// null is returned when the sender is not in the friend list.
		if (info != null)
		{
			phase = Phase.viewMonsterDisplay_e;
			friendInfo = info;

			easeOutListView(mlView);
		}

		return info;
	}




	/*==============================================================================*/
	/*																				*/
	/*==============================================================================*/
	private void		allUIEnabled(bool flg)
	{
		// Toggles every input source together, skipping any that is null; tab buttons are reached
		// through tabBtnGo's component.
		if (titleBar != null)
			titleBar.SetButtonEnable(flg, flg);
		if (mlView != null)
			mlView.EventEnabled = flg;
		if (mainMenu != null)
			mainMenu.ButtonEnabled = flg;
		if (userStatus != null)
			userStatus.AvatarEnabled = flg;

		if (null != tabBtnGo)
		{
			tabButtons.isButtonEnabled = flg;
		}
	}




	/*==============================================================================*/
	/*																				*/
	/*==============================================================================*/
	private	static	string	s_selectTabName		= "unread";	// 選択中のタブ名

	// ============================================================

	// 未読タブ
	private bool					isSelectTabUnread()
	{
		// Tab names are compared as plain strings; the all tab has no helper and makeMailList
		// filters nothing for it.
		return ("unread" == s_selectTabName);
	}

	// 既読タブ
	private bool					isSelectTabRead()
	{
		return ("read" == s_selectTabName);
	}

	private bool					clickTabButtonHandler(string name)
	{
		// Ignores a click on the current tab and any name besides all, unread and read; otherwise
		// stores the tab and rebuilds the list, which also slides it in. Returns false in every
		// case.
		if (s_selectTabName == name)
			return false;

		if ("all" != name
			&& "unread" != name
			&& "read" != name)
			return false;

		s_selectTabName = name;
		tabButtons.ChangeCurrent(name);

		SoundManager.PlaySE(SoundManager.SEID.ok_e ,1.0f ,1.0f ,0.0f);

		// リストを更新
		this.makeMailList(FriendData.GetMails());

		return false;
	}
	#endregion
}
