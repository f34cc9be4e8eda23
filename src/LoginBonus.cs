/*
 * Runs the login bonus scene as a phase machine that UpdateScene advances once per frame. It posts
 * three requests in turn (LoginBonus, GetHelperProfit, GetGachaNews). Each request sets Wait_e
 * until its delegate picks the next phase. Cached news is then loaded and, when present, passed
 * through the ImageDialogConverter subscene. UpdateResult turns the bonus data into dialog data
 * and pending flags. CheckBonusType then shows one pending item per pass, and each dialog's close
 * callback returns to DispDialog_e; when no flag is left, money and paid points go to the menu
 * status and the scene exits.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using ObneRix.DataStream.ServerData.Gacha;

/// <summary>
/// LoginBonusシーンクラス.
/// </summary>
public class LoginBonus : LoginBonusBase
{
	/// <summary>
	/// Values index dialogDataList and are compared with the server's bonus.type; Max_e sizes the
	/// array at five entries.
	/// </summary>
	private enum BonusType :int
	{
		Start_e = 0,
		Total_e,
		Continuity_e,
		FriendshipPoint_e,
		Stamp_e,
		
		Max_e,
	}
	
	/// <summary>
	/// None_e and Wait_e do nothing, so the scene stays in Wait_e until a packet delegate, a dialog
	/// callback or a subscene notification sets another phase.
	/// </summary>
	private enum Phase :int
	{
		None_e = 0,
		Execute_e,
		Wait_e,
		GetFirendshipPoint_e,
		GetGachaNews_e,
		GetNewInfo_e,
		ConvertNews_e,
		Result_e,
		DispDialog_e,
		DispStamp_e,
		Exit_e,
	}
	
	private const float GACHA_NEWS_CLIP_Y = -32f;
	private const float GACHA_NEWS_CLIP_H = 480f;
	

	/// <summary>
	/// One packet component serves all three requests; each request replaces Delegate and calls
	/// InitPacket before posting.
	/// </summary>
	private PacketBase				packet						= null;
	private Phase					phase						= Phase.None_e;
	private DialogBase				dialog						= null;
	private LoginBonusBase.BonusDialogData[]
									dialogDataList				= new LoginBonusBase.BonusDialogData[(int)BonusType.Max_e];
	/// <summary>
	/// These flags are set while results are gathered and cleared one at a time by CheckBonusType
	/// in its fixed order.
	/// </summary>
	private bool					isStart						= false;
	private bool					isTotal						= false;
	private bool					isContinuity				= false;
	private bool					isFriendshipPoint			= false;
	private bool					isGachaNews					= false;
	private bool					isNewInfo					= false;
	private bool					isStamp						= false;
	private LoginBonusInfo.Bonus_info
									bonusInfo					= null;
	private LoginBonusInfo.FriendshipPoint
									firendshipPoint				= null;
	/// <summary>
	/// Friendship texts are built in GetFriendshipPointDelegate and written into the dialog labels
	/// later, in CreateDialog.
	/// </summary>
	private string					tempValueBP					= string.Empty;
	private string					tempMainTextBP				= string.Empty;
	private string					tempDoneTextBP				= string.Empty;
	private string					newInfoMsg					= string.Empty;
	private GachaNewsEx				news						= null;
	/// <summary>
	/// The banner texture can arrive before or after the gacha news dialog exists, so both
	/// EndSubSceneNotify and CheckBonusType assign it.
	/// </summary>
	private Texture2D				gachaNewsBanner				= null;
	private List<BannerWindowData>	elementList					= null;
	private AdditionalGachaBanner	gachaBanner					= null;
	private StampSheet				stampSheet					= null;
	/// <summary>
	/// Built in UpdateResult; it is used both for the stamp sheet and for the stamp dialog
	/// contents.
	/// </summary>
	private StampSheet.CellInfo[]	cellInfo					= null;
	private PlayerObnerixInput		stampInput					= null;
	

	/// <summary>
	/// Awake.
	/// </summary>
	protected override void AwakeScene()
	{
		this.packet = this.gameObject.AddComponent<PacketBase>();
		// The first UpdateScene therefore posts the LoginBonus request.
		this.phase = Phase.Execute_e;
	}

	/// <summary>
	/// 開始.
	/// </summary>
	protected override void StartScene()
	{
		if(null != ModeQuestMenu.mainMenu)
		{
			// Main menu buttons are disabled while this scene runs.
			ModeQuestMenu.mainMenu.ButtonEnabled = false;
		}
	}
	

	/// <summary>
	/// 更新.
	/// </summary>
	protected override void UpdateScene()
	{
		switch(this.phase)
		{
		case Phase.None_e:
			break;
			
		case Phase.Execute_e:
			UpdateLoginBonus();
			break;
			
		case Phase.Wait_e:
			break;
			
		case Phase.GetFirendshipPoint_e:
			GetFriendshipPoint();
			break;
			
		case Phase.GetGachaNews_e:
			GetGachaNews();
			break;
			
		case Phase.GetNewInfo_e:
			GetNewInfo();
			break;
			
		case Phase.ConvertNews_e:
			ConvertNews(this.newInfoMsg);
			break;
			
		case Phase.Result_e:
			UpdateResult();
			break;
			
		case Phase.DispDialog_e:
			CheckBonusType();
			break;

		case Phase.DispStamp_e:
			stampDispProc();
			break;
			
		case Phase.Exit_e:
			{
				SceneBase.EndResult result = new SceneBase.EndResult((int)SceneResult.SUCCESS);
				this.sceneExit(result);
			}
			break;
		}
	}
	

	/// <summary>
	/// 解放.
	/// </summary>
	protected override void DestroyScene()
	{
		// ゲームフックバナーロード中破棄.
		if(null != gachaNewsBanner)
		{
			// The texture received from GetBanner is destroyed here along with the scene.
			Destroy(gachaNewsBanner);
			gachaNewsBanner = null;
		}
		
		// GDEバナーウインドウの消去.
		if(null != bannerWindow)
		{
			bannerWindow.Close();
			bannerWindow = null;
		}
		
		// ダイアログを閉じる処理
		if(dialog != null)
		{
			dialog.Close(true);
			dialog = null;
		}

		// スタンプシートの消去.
		if(null != stampSheet)
		{
			UnityEngine.Object.Destroy(stampSheet.gameObject);
			stampSheet = null;
		}

		// ロードしたアセットを解放.
		Singleton<ResourceManager>.GetInstance().UnloadAssets();
	}
	

	/// <summary>
	/// シーン終了通知.
	/// </summary>
	/// <param name="endScene">End scene.</param>
	/// <param name="result">Result.</param>
	protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
	{
		System.Type calledType = endScene.GetType();
		int sceneRet = result.EndCode;

		// If the gacha news dialog is already open, the texture goes straight onto its banner;
		// otherwise CheckBonusType applies it when the dialog is created.
		if(typeof(GetBanner) == calledType)
		{
			GetBanner.Result res = result as GetBanner.Result;
			if(null != res)
			{
				gachaNewsBanner = res.Texture;
				
				if((null != gachaBanner) && (gachaNewsBanner != null))
				{
					gachaBanner.Texture = gachaNewsBanner;
				}
			}
		}
		else if(typeof(NetworkErrorHandler) == calledType)
		{
			// Only Cancel_e ends the scene; other end codes leave the phase as it is.
			if(sceneRet == (int)NetworkErrorHandler.EndCode.Cancel_e)
			{
				this.phase = Phase.Exit_e;
			}
		}
		else if(typeof(ImageDialogConverter) == calledType)
		{
			ImageDialogConverter.Result dialogResult = result as ImageDialogConverter.Result;
			
			if(null != dialogResult)
			{
				this.elementList = dialogResult.elementList;
				
				// The converted elements feed the banner window that CheckBonusType opens when
				// isNewInfo is set.
				this.phase = Phase.Result_e;
			}
		}
	}
	

	/// <summary>
	/// ボーナス処理の判定.
    /// </summary>
	private void CheckBonusType()
	{
		// The branch order fixes the display order: stamp, start, total, continuity, friendship
		// points, gacha news, news window, then exit. Clearing each flag lets the next
		// DispDialog_e pass move on.
		if(this.isStamp)
		{
			// スタンプボーナスの表示.
			CreateStamp(cellInfo);
			this.isStamp = false;
		}
		else if(this.isStart)
		{
			// スタートの処理
			CreateDialog(BonusType.Start_e);
			this.isStart = false;
		}
		// ログイン累計
		else if(this.isTotal)
		{
			CreateDialog(BonusType.Total_e);
			this.isTotal = false;
		}
		// 連続
		else if(this.isContinuity)
		{
			CreateDialog(BonusType.Continuity_e);
			this.isContinuity = false;
		}
		// 友情ボーナス表示
		else if(this.isFriendshipPoint)
		{
			CreateDialog(BonusType.FriendshipPoint_e);
			this.isFriendshipPoint = false;
		}
		// ゲームフック表示
		else if(this.isGachaNews)
		{
			dialog = sceneDialogBox("GachaNews",
				new DialogBoxBase.OnFinish(DialogDelegate),
				null,
				new string[]{ this.news.Message });
			
			// The banner control is created even if the texture has not arrived yet;
			// EndSubSceneNotify fills it in later.
			this.gachaBanner = dialog.CreateAdditionalControl<AdditionalGachaBanner>();
			
			if(null != gachaNewsBanner)
			{
				this.gachaBanner.Texture = this.gachaNewsBanner;
			}
			
			dialog.SetClipRange(0f, GACHA_NEWS_CLIP_Y, 0f, GACHA_NEWS_CLIP_H);
			
			this.isGachaNews = false;
			// The dialog's close callback, DialogDelegate, returns the scene to DispDialog_e.
			this.phase = Phase.Wait_e;
		}
		// NEW表示
		else if(this.isNewInfo)
		{
			bannerWindow = BannerWindow.CreateBannerWindow("News",
				elementList,
				null,
				null,
				2);

			// Button presses in the window are routed to newsDialogDelegate, which decides the
			// next phase.
			bannerWindow.Delegate = this.newsDialogDelegate;

			this.isNewInfo = false;
			this.phase = Phase.Wait_e;
		}
		else
		{
			// 所持金と有償ポイントを反映.
			ModeQuestMenu.userStatus.Money = UserData.info.money;
			ModeQuestMenu.userStatus.CrystalMino = UserData.info.paidPoint;

			this.phase = Phase.Exit_e;
		}
	}


	/// <summary>
	/// スタンプ表示処理.
	/// </summary>
	private void stampDispProc()
	{
		int UI_LAYER = 8;

		UICamera uicamera = UICamera.FindCameraForLayer(UI_LAYER);
		Camera cam = (uicamera != null) ? uicamera.cachedCamera : null;

		// Without a UI camera or an input component, the stamp step is skipped and the next
		// pending item is shown.
		if(null == cam || null == stampInput)
		{
			this.phase  = Phase.DispDialog_e;
			return ;
		}
		
		// dialog表示後.
		if(null != stampSheet)
		{
			// While UpdateSheet returns false the scene keeps waiting here on later frames.
			if(!stampSheet.UpdateSheet(Time.deltaTime)) return ;
		}

		// The sheet is removed only after UserInput reports true, and then the stamp dialog is
		// opened.
		if(!stampInput.UserInput(cam, UI_LAYER)) return;

		Destroy(stampSheet.gameObject);
		stampSheet = null;

		CreateDialog(BonusType.Stamp_e);
	}


	/// <summary>
	/// スタンプセット作成.
	/// </summary>
	/// <param name="ci">Ci.</param>
	private void CreateStamp(StampSheet.CellInfo[] ci)
	{
		// Any sheet already present is destroyed first, so only one sheet exists at a time.
		if(null != stampSheet)
		{
			GameObject.Destroy(stampSheet.gameObject);
			stampSheet = null;
		}

		stampSheet = createStampSheet(ci);

		if(null != stampSheet)
		{
			stampInput = stampSheet.gameObject.AddComponent<PlayerObnerixInput>();
			this.phase = Phase.DispStamp_e;
		}
		else
		{
			// If no sheet could be created, the scene goes on to the next pending item; isStamp is
			// cleared by the caller.
			this.phase = Phase.DispDialog_e;
		}
		return ;
	}
	

	/// <summary>
	/// ダイアログボーナスの作成.
	/// </summary>
	private void CreateDialog(BonusType type)
	{
		// Every path except a failed stamp dialog ends in Wait_e, and DialogDelegate resumes once
		// the dialog closes.
		Debug.Log("LoginBonus::CreateDialog " + type);
		switch(type)
		{
		// スタート.
		case BonusType.Start_e:
			break;
			
		// 累計ボーナス処理判定
		case BonusType.Total_e:
			dialog = createBonusDialog("LoginBonusAccumulate",
				new DialogBoxBase.OnFinish(DialogDelegate),
				dialogDataList[(int)type]);
			break;
			
		// 連続ボーナス処理判定
		case BonusType.Continuity_e:
			dialog = createBonusDialog("LoginBonusContinue",
				new DialogBoxBase.OnFinish(DialogDelegate),
				dialogDataList[(int)type]);
			break;
			
		// 友情ボーナス処理判定
		case BonusType.FriendshipPoint_e:
			dialog = sceneDialogBox("LoginBonusFriendPoint", // prefab名.
				new DialogBoxBase.OnFinish(DialogDelegate),
				null,
				new string[]{string.Empty});
			
			if(dialog != null)
			{
				// The labels are found by global hierarchy path in the opened friend point dialog
				// and filled with texts prepared earlier.
				GameObject objMainText = GameObject.Find("BonusPoint/string1");
				if(objMainText != null)
				{
					UILabel label = objMainText.GetComponent<UILabel>();
					label.text = tempMainTextBP;
				}

				GameObject objValue = GameObject.Find("BonusPoint/bonus_first/value");
				if(objValue != null)
				{
					UILabel label = objValue.GetComponent<UILabel>();
					label.text = tempValueBP;
				}

				GameObject objDone = GameObject.Find("BonusPoint/string4");
				if(objDone != null)
				{
					UILabel label = objDone.GetComponent<UILabel>();
					label.text = tempDoneTextBP;
				}
			}
			break;

		// スタンプ.
		case BonusType.Stamp_e:
			dialog = sceneDialogBox("LoginStampBonus",
				new DialogBoxBase.OnFinish(DialogDelegate),
				null,
				new string[]{string.Empty});

			// With no stamp dialog there is no close callback, so the phase returns to
			// DispDialog_e at once instead of Wait_e.
			if(null == dialog)
			{
				this.phase = Phase.DispDialog_e;
				return ;
			}
			setLoginStampDialogContents(dialog);
			break;
		}
		
		this.phase = Phase.Wait_e;
	}


	/// <summary>
	/// ログインスタンプ用のダイアログ内容を反映.
	/// </summary>
	/// <param name="dlg">Dlg.</param>
	private void setLoginStampDialogContents(DialogBase dlg)
	{
		// Example: loginStampCount 5 and loginStampGetCount 2 give restDay 3. bonusInfo must
		// already be decoded.
		int restDay = (bonusInfo.loginStampCount - bonusInfo.loginStampGetCount);

		GameObject addObj =  ((null != dlg) ? dlg.AdditionalObject : null);

		if(null == addObj || null == cellInfo)
		{
			return ;
		}

		// The added component is initialized before the remaining days and cells are passed to it.
		AdditionalBonusStamp abs = addObj.AddComponent<AdditionalBonusStamp>();
		abs.CallInitialize();
		abs.SetStampBonus(restDay, cellInfo);
	}
	

	/// <summary>
	/// ダイアログ実行
	/// </summary>
	private void DialogDelegate(DialogBoxBase instance , string key,System.Int32 idx)
	{
		// Every dialog closed through this callback sends the scene back to CheckBonusType for the
		// next item.
		dialog = null;
		
		if(instance.name == "GachaNews")
		{
			this.gachaBanner = null;
		}

		this.phase = Phase.DispDialog_e;
	}
	

	/// <summary>
	/// ログインボーナスの表示.
	/// </summary>
	private void UpdateLoginBonus()
	{
		Debug.Log("LoginBonus::UpdateLoginBonus");
		// The phase is set to Wait_e, and sceneEnterServerAccess here is paired with
		// sceneExitServerAccess in the delegate.
		packet.Delegate = this.UpdateLoginBonusDelegate;
		packet.InitPacket();
		packet.post("LoginBonus");
		this.phase = Phase.Wait_e;

		this.sceneEnterServerAccess();
	}
	

	/// <summary>
	/// ログインボーナスのデリゲート.
	/// </summary>
	private void UpdateLoginBonusDelegate(PacketBase.Result resultCode ,string result_data)
	{
		Debug.Log("UpdateLoginBonus::UpdateLoginBonusDelegate");
		this.sceneExitServerAccess();
		
		switch(resultCode)
		{
		case PacketBase.Result.success_e:
			{
				// 受け取ったタイミングをリセット.
				SceneBase._config.ResetLoginBonusTimer();
				
				bonusInfo = packet.Server.JsonDecode<LoginBonusInfo.Bonus_info>(result_data);
				if(bonusInfo == null)
				{
					// An undecodable response ends the scene without showing any bonus.
					Debug.LogError("LoginBonus:Bonus_Info is null");
					this.phase = Phase.Exit_e;
					return ;
				}
				
				uint newMonsterNum = 0;

				foreach(LoginBonusInfo.Bonus bonus in bonusInfo.bonus)
				{
					if(bonus.list == null)
					{
						continue;
					}
					
					// 所持モンスター一覧.
					foreach(LoginBonusInfo.BonusData bonusData_loop in bonus.list)
					{
						if(bonusData_loop.type == LoginBonusInfo.BonusType.MONSTER)
						{
							if(bonusData_loop.monster != null)
							{
								foreach(LoginBonusInfo.Monster dropMonster_loop in bonusData_loop.monster)
								{
									// Drops without a uid are counted so the unread mail count
									// rises by that many. For example, two such drops add 2 to the
									// mail badge; drops with a uid are registered as new monsters
									// instead.
									if(string.IsNullOrEmpty(dropMonster_loop.uid))
									{
										// 管理モンスター所持数オーバー.
										++newMonsterNum;
									}
									else
									{
										UserMonsterData.CheckAddedNewMonster(dropMonster_loop.id, (uint)dropMonster_loop.monsterId, true);
									}
								}
							}
						}
					}
				}

				if(null != ModeQuestMenu.mainMenu)
				{
					ModeQuestMenu.mainMenu.setBadgeNumber(MainMenu.Button.button_monster, SystemData.State._newHaveMonsterNum);
					
					if(newMonsterNum > 0)
					{
						// 管理モンスター所持数オーバー→メールUI.
						FriendData.SetUnreadMailNum(FriendData.GetUnreadMailNum() + newMonsterNum);
						ModeQuestMenu.mainMenu.updateBadgeNumberFriend();
					}
				}

				// On success the chain continues with the friendship point request; on failure
				// NetworkErrorHandler takes over and the phase stays Wait_e.
				this.phase = Phase.GetFirendshipPoint_e;
			}
			break;
			
		default:
			this.entrySubScene<NetworkErrorHandler>(packet);
			break;
		}
	}
	

	/// <summary>
	/// 結果を更新.
	/// </summary>
	private void UpdateResult()
	{
		string tempMainText = string.Empty;
		
		foreach(LoginBonusInfo.Bonus bonus in bonusInfo.bonus)
		{
			// A dialog entry is created only when bonus.type lies within the array and none exists
			// yet; the switch then picks the handling by type.
			if(dialogDataList != null && 
				bonus.type < dialogDataList.Length &&
				dialogDataList[bonus.type] == null)
			{
				dialogDataList[bonus.type] = new LoginBonusBase.BonusDialogData();
			}

			switch(bonus.type)
			{
				case (int)BonusType.Total_e:
					UpdateBonus(bonus); // ログインダイアログ作成.
					
					tempMainText = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.LoginBonusLib, "BonusAccumlateMainWithDays");
					// The template's placeholder is filled with the login count; for example, a
					// count of 7 fills {0} with 7.
					dialogDataList[(int)BonusType.Total_e].dialogMainText = string.Format(tempMainText, bonusInfo.totalLoginCount);
					dialogDataList[(int)BonusType.Total_e].dialogDoneText = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.LoginBonusLib, "BonusAccumlateDone");
					
					this.isTotal = true;
					break;
					
				case (int)BonusType.Continuity_e:
					UpdateBonus(bonus); // ログインダイアログ作成.
					
					tempMainText = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.LoginBonusLib, "BonusContinueMainWithDays");
					dialogDataList[(int)BonusType.Continuity_e].dialogMainText = string.Format(tempMainText, bonusInfo.continueLoginCount);
					dialogDataList[(int)BonusType.Continuity_e].dialogDoneText = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.LoginBonusLib, "BonusContinueDone");

					this.isContinuity = true;
					break;

				// For bonus type 3, one stamp cell is built per prize. With loginStampCount 5 and
				// loginStampGetCount 2, achievedDay is 3. Indices 0-2 get (true, false), indices
				// 3-4 get (true, true), and index 5 onward gets (false, false).
				case 3:
					UpdateBonus(bonus); // ログインダイアログ作成.
					
					cellInfo = new StampSheet.CellInfo[bonusInfo.loginStampPrizeList.Length];
					int index = 0;

					// 達成済みか.
					int achievedDay = bonusInfo.loginStampCount - bonusInfo.loginStampGetCount;

					foreach(LoginBonusInfo.BonusData src in bonusInfo.loginStampPrizeList)
					{
						// セルの取得状態.
						ref StampSheet.CellInfo dst = ref cellInfo[index];
						initStampCellInfo(ref dst,
						                  src,
						                  ((index < bonusInfo.loginStampCount) == true),
						                  ((achievedDay <= index) && (index < bonusInfo.loginStampCount)));
						index++;
					}

					this.isStamp = true;
					break;
			}
		}
		
		// Pending flags are now set, so display begins with CheckBonusType.
		this.phase = Phase.DispDialog_e;
	}


	/// <summary>
	/// ボーナスの更新.
	/// </summary>
	/// <param name="bns">ボーナス.</param>
	private void UpdateBonus(LoginBonusInfo.Bonus bns)
	{
		// Returns without changes on null input, an out-of-range type or a missing dialog entry.
		// The entry's monster list is cleared so repeated calls do not add up.
		if(bns == null || bns.list == null ||
			dialogDataList == null)
		{
			return;
		}
		
		int bonusType = bns.type;

		if(bonusType >= dialogDataList.Length ||
			dialogDataList[bonusType] == null)
		{
			return;
		}

		if(dialogDataList[bonusType].dialogMonsterInfo != null)
		{
			// モンスター出現個数の初期化.
			dialogDataList[bonusType].dialogMonsterInfo.Clear();
		}

		foreach(LoginBonusInfo.BonusData data in bns.list)
		{
			updateBonusData(data);

			// Every item goes through updateBonusData, but dialog data is filled only for total
			// and continuity bonuses.
			switch(bonusType)
			{
				case (int)BonusType.Total_e:
				case (int)BonusType.Continuity_e:
				setBonusDialogData(dialogDataList[bonusType], data);
				break;
			}
		}
	}

	
	/// <summary>
	/// Gets the friendship point.
	/// </summary>
	private void GetFriendshipPoint()
	{
		packet.Delegate = this.GetFriendshipPointDelegate;
		packet.InitPacket();
		packet.post("GetHelperProfit");
		this.phase = Phase.Wait_e;
		
		this.sceneEnterServerAccess();
	}


	/// <summary>
	/// 友情ポイントのゲットデリゲート.
	/// </summary>
	private void GetFriendshipPointDelegate(PacketBase.Result resultCode ,string result_data)
	{
		this.sceneExitServerAccess();
		
		switch(resultCode)
		{
		case PacketBase.Result.success_e:
			// A null decode still moves on to the gacha news request, just without the friendship
			// dialog.
			this.firendshipPoint = packet.Server.JsonDecode<LoginBonusInfo.FriendshipPoint>(result_data);
			
			if(firendshipPoint != null)
			{
				this.isFriendshipPoint = true;
				
				string tempMainText = string.Empty;
				string mainTextFriend = string.Empty;
				string mainTextFree = string.Empty;
				string mainTextEnd = string.Empty;
				
				// The friend and free-helper segments are included only when their counts are
				// nonzero. For example, friend count 2 and free count 0 give the friend segment
				// followed by the end text.
				if(firendshipPoint.friendHelperCount != 0)
				{
					tempMainText = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.LoginBonusLib, "BonusPointMainWithFriendCount");
					System.Text.StringBuilder sb = new System.Text.StringBuilder();
					sb.AppendFormat(tempMainText, firendshipPoint.friendHelperCount.ToString());
					mainTextFriend = sb.ToString();
				}
				
				if(firendshipPoint.freeHelperCount != 0)
				{
					tempMainText = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.LoginBonusLib, "BonusPointMainWithPlayerCount");
					System.Text.StringBuilder sb = new System.Text.StringBuilder();
					sb.AppendFormat(tempMainText, firendshipPoint.freeHelperCount.ToString());
					mainTextFree = sb.ToString();
				}
				
				mainTextEnd = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.LoginBonusLib, "BonusPointMainEnd");
				
				tempMainTextBP = mainTextFriend + mainTextFree + mainTextEnd;
				tempValueBP = firendshipPoint.freePoint.ToString();
				tempDoneTextBP = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.LoginBonusLib, "BonusPointDone");
			}
			
			this.phase = Phase.GetGachaNews_e;
			break;
			
		// When there is no profit, the friendship dialog is skipped and the request chain
		// continues.
		case PacketBase.Result.no_profit_e:
			this.phase = Phase.GetGachaNews_e;
			break;
			
		default:
			this.entrySubScene<NetworkErrorHandler>(packet);
			break;
		}
	}
	

	/// <summary>
	/// ゲームフックを取得
	/// </summary>
	private void GetGachaNews()
	{
		packet.Delegate = this.GachaGetNewsDelegate;
		packet.InitPacket();
		// The stored news id is sent, and the id from the response is saved back into it.
		packet.SetParam("news_ids", UserData._gachaNewsId);
		packet.post("GetGachaNews");
		this.phase = Phase.Wait_e;
		
		this.sceneEnterServerAccess();
	}
	

	/// <summary>
	/// ゲームフック取得デリゲート.
	/// </summary>
	private void GachaGetNewsDelegate(PacketBase.Result resultCode ,string result_data)
	{
		this.sceneExitServerAccess();
		
		switch(resultCode)
		{
		case PacketBase.Result.success_e:
			this.news = packet.Server.JsonDecode<GachaNewsEx>(result_data);
			if(news == null)
			{
				this.phase = Phase.GetNewInfo_e;
			}
			else
			{
				// 告知フックが取れた.
				news.Convert();
				
				// gachaNewsを保存.
				UserData._gachaNewsId = this.news.NewsId;
				
				this.isGachaNews = true;
				
				GetBanner.Param p = new GetBanner.Param();
				p.filename = news.Url;
				
				// The banner download runs as a subscene; the phase moves on without waiting, and
				// the texture arrives through EndSubSceneNotify.
				this.entrySubScene<GetBanner>(p);
			
				this.phase = Phase.GetNewInfo_e;
			}
			break;
			
		// These results mean there is no gacha news to show, so the gacha news dialog is not
		// queued.
		case PacketBase.Result.same_version_e:
		case PacketBase.Result.no_update_e:
		case PacketBase.Result.no_message_e:	// 何もなし
			this.phase = Phase.GetNewInfo_e;
			break;
			
		default:
			this.entrySubScene<NetworkErrorHandler>(packet);
			break;
		}
	}
	

	/// <summary>
	/// ダイアログ実行
	/// </summary>
	private void ErrorDialogDelegate(DialogBoxBase instance , string key,System.Int32 idx)
	{
		this.phase = Phase.Result_e;
	}
	

	/// <summary>
	/// InfoNewsを表示
	/// </summary>
	private void GetNewInfo()
	{
		SystemMenuNewInfoDataCache.NewInfoCache activeCache ;
		// A missing cache is replaced by a new one, stored in the shared field so
		// newsDialogDelegate can read the link later.
		if( SystemMenuNewInfoDataCache.LoadData( SystemMenuNewInfoDataCache.NewsMenuId.News_e ))	// キャッシュは存在するかい？
		{
			activeCache = SystemMenuNewInfoDataCache.newInfoCache;	// 存在したらキャッシュをロードする
		}
		else
		{
			activeCache = new SystemMenuNewInfoDataCache.NewInfoCache();	// 無かったら作る
			SystemMenuNewInfoDataCache.newInfoCache = activeCache;
		}
		
		activeCache = GetNews.UpdateNewsInfo(activeCache, SystemMenuNewInfoDataCache.NewsMenuId.News_e);	// ニュース情報の展開
		
		// A non-empty news log queues the news window; an empty one goes straight to building
		// results.
		if(activeCache._newsLog != null && activeCache._newsLog.Length > 0)
		{
			isNewInfo   = true;
			newInfoMsg = activeCache._newsLog;
			phase = Phase.ConvertNews_e;
		}
		else
		{
			phase = Phase.Result_e;	// なにもなかったから結果を表示しよう
		}
	}
	

	/// <summary>
	/// ニュースをコンバートします.
	/// </summary>
	/// <param name="mes">テキスト.</param>
	private void ConvertNews(string mes)
	{
		ImageDialogConverter.Param convPram = new ImageDialogConverter.Param();
		convPram.originalText = mes;
		// The converter's result reaches EndSubSceneNotify, which stores the elements and moves to
		// Result_e.
		this.entrySubScene<ImageDialogConverter>(convPram);
		phase = Phase.Wait_e;
	}
	

	/// <summary>
	/// ニュースウインドウのデリゲート.
	/// </summary>
	private bool newsDialogDelegate(UIMessage instance , object obj)
	{
		bool bRet = false;

		switch(instance.name)
		{
		case "LeftButton":
			// The window is closed before the link from the cached news info is opened, and the
			// remaining items are then shown.
			closeBannerWindow();
			{
				SystemMenuNewInfoDataCache.NewInfoCache activeCache = SystemMenuNewInfoDataCache.newInfoCache;
				
				Application.OpenURL( GetNews.GetURL(activeCache) );	// リンク先へ飛ぶ
				phase = Phase.DispDialog_e;
			}
			break;

		case "RightButton":
			closeBannerWindow();
			phase = Phase.DispDialog_e;
			break;

		default:
			// Other button names are mapped to a menu change; only then does the scene leave
			// through menuExit, and true is returned.
			ModeQuest.SceneArgument ret = ModeQuest.GetChangeMenuParamFromString(instance.name, typeof(LoginBonus));
			if(ret != null)
			{
				closeBannerWindow();
				// セレクトメニューに戻る
				this.menuExit(new ModeQuest.ReturnParam(ret.awakeMenu, ret.menuParam, ModeQuest.ReturnParam.CHANGE_MENU_FROM_PARAM));
				bRet = true;
			}
			break;
		}

		return bRet;
	}


	/// <summary>
	/// バナーウインドウを閉じる.
	/// </summary>
	private void closeBannerWindow()
	{
		if(null != bannerWindow)
		{
			bannerWindow.Close();
			bannerWindow = null;
		}
	}


	/// <summary>
	/// デフォルトの戻る処理.
	/// </summary>
	public override bool DefaultCancel()
	{
		// The back action closes an open news window the same way the right button does, and
		// returns true when it handled it.
		if( null != bannerWindow )
		{
			closeBannerWindow();
			phase = Phase.DispDialog_e;
			return true;
		}

		return false;
	}
}
