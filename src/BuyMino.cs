/*
 * Runs the shop screen as a phase machine that UpdateScene advances once per frame. It fetches the
 * product list from the server, asks the in-app purchase manager for store prices, builds the
 * scrolling list, and then drives each purchase. A tap posts Prepayment, then starts the store
 * payment; the manager answers through the IPaymentNotification callbacks, after which the receipt
 * is compressed, encrypted and posted, and the outcome is shown in a dialog. A single PacketBase
 * serves every request, so each post replaces its Delegate and parameters. Callbacks set the
 * shared phase field for UpdateScene to act on, while allUIEnabled and the server-access
 * enter/exit calls bracket each request.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ObneRix.DataStream.ServerData.Shop;

/// <summary>
/// ショップ画面: 商品一覧の表示と購入処理
/// </summary>
public class BuyMino : ModeQuestMenu, IPaymentNotification
{
	/// <summary>
	/// Steps of the UpdateScene state machine. Init_e, WaitManager_e, WaitSendReceipt_e and
	/// DispDialog_e do nothing per frame; they wait for a server reply, a manager callback or a
	/// dialog button to change the phase.
	/// </summary>
	protected enum Phase
	{
		Init_e,
		WaitInput_e,
		StartGetPrice_e,
		GetPrice_e,
		WaitGetPrice_e,
		ExitGetPrice_e,
		ErrorGetPrice_e,
		WaitManager_e,
		WaitSendReceipt_e,
		DispDialog_e,
		Processing_e,
		Exit_e,
		ToTitle_e,
		ToTitleWait_e,
	}

	/// <summary>
	/// Outcome kinds that pick a dialog. The integer value of each member indexes _resultDialogKey,
	/// so members and array entries must stay in the same order. For example, cancel_e is 2, which
	/// selects "canceled".
	/// </summary>
	protected enum Result
	{
		none_e,
		success_e,
		cancel_e,
		stopped_e,
		reachability_e,
		time_out_e,
		invalid_state_e,
		invalid_param_e,
		invalid_session_key_e,
		invalid_version_e,
		network_error_e,
		payment_error_e,
		disableNetworkOrRestrict_e,
        invalid_product_e,
        successWithBonus_e,
        payment_processed_e,
	}

	// ダイアログキー
	// result Enumに対応させる事
	protected static readonly string[] _resultDialogKey
		= new string[]
		{
			string.Empty,

			"boughtWithItemName",					// success_e
			"canceled",								// cancel_e
			"stopped",								// stopped_e
			"networkNotReachability",				// reachability_e
			"networkTimeOutCancelRetry",			// time_out_e
			"errMesUnknownBack",					// invalid_state_e
			"errMesUnknownBack",					// invalid_param_e
			"errLinkDeadPrevBtn",					// invalid_session_key_e
			"updateToTitle",						// invalid_version_e
			"waitMinute",							// network_error_e
			"failedITuneAccess",					// payment_error_e
			"networkDisableOrRestrict",				// disableNetworkOrRestrict_e
			"invalid_product",						// invalid_product_e
            "boughtWithItemNameWithBonus",          // successWithBonus_e
            "boughtProcessed",                      // payment_processed_e
		};

	/// <summary>
	/// Server API names posted through the shared packet: the product list, the receipt submission
	/// and the pre-purchase check.
	/// </summary>
	private const string API_NAME_GET_PRODUCT_LIST = "GetPaymentProductList";
	private const string API_NAME_PAYMENT = "PaymentGoogle";
	private const string API_NAME_PREPAYMENT = "Prepayment";

	private const string KEY_CANCEL_RETRY = "CancelRetry"; 
	private const string KEY_YES_NO = "YesNo";
	private const string KEY_SUSPEND = "Suspend";
    
    /// <summary>
    /// Together with itemId_PaidPoint, marks a product that grants paid points, which
    /// checkCanBuyProduct limits to a 999999 total.
    /// </summary>
    private const int itemType_Point = 1;        // ショップで購入時、アイテム種類：ポイント
    private const int itemId_PaidPoint = 1;      // ショップで購入時、アイテムid：有償クリスタル

    /// <summary>
    /// Frame count for the Processing_e countdown, used only when isLocal is set. It is decremented
    /// once per UpdateScene call, so at 60 frames per second it lasts two seconds.
    /// </summary>
    private const int PROCESSING_FRAME = 120;
	
	/// <summary>
	/// When true, startPurchase skips the store. Processing_e counts down and then passes
	/// paymentInfo a single receipt whose string is the selected product id.
	/// </summary>
	private bool isLocal = false;

	/// <summary>
	/// Checked only during the isLocal countdown; false there aborts with the reachability dialog.
	/// </summary>
	public bool isNetWorkReachability = true;
	public int processingTime = PROCESSING_FRAME;

	/// <summary>
	/// Seconds, accumulated from Time.deltaTime. The first limits the whole WaitGetPrice_e wait,
	/// the second the wait in GetPrice_e for a busy manager.
	/// </summary>
	private const int TEST_MODE_TIME_LIMIT_SEC = 60;
	private const int GET_PRICE_TIME_LIMIT_SEC = 60;

	/// <summary>
	/// After this many seconds in WaitInput_e, the product list is fetched again.
	/// </summary>
	private const int GET_PRODUCT_LIST_SEC = 900;
	/// <summary>
	/// When every shown item has ended its sale, checkProductListAvailable sets the elapsed time
	/// this many seconds short of GET_PRODUCT_LIST_SEC, so the refetch comes that much later.
	/// </summary>
	private const int REFRESH_AFTER_SALE_END_SEC = 3;
	
	/// <summary>
	/// Shared by every request in this class. Each call site sets Delegate and parameters again
	/// before posting, so only one request can be in flight at a time.
	/// </summary>
	private PacketBase packet = null;

	protected Phase phase = Phase.Init_e;
	
	/// <summary>
	/// Row prefab handed to createItem for every product row.
	/// </summary>
	UnityEngine.Object shopListRMPrefab = null;
	protected BuyMinoListView bmListView;

	/// <summary>
	/// Product id and data code of the last tapped row. prepaymentDelegate reads productId again to
	/// start the store payment, and the isLocal path uses it as the receipt string.
	/// </summary>
	private string productId = string.Empty;
	private string	selectedDataCode = string.Empty;

	// 最新の商品を取得するためのサーバー時間(何回目か)
	private int getServerTimeRequestedCounter = -1;

	private ProductListResult			productListResult	= null;	// 商品スクロールリスト表示用データ

	/// <summary>
	/// Last decoded receipt-submission reply; its paidPoint updates the user's balance once a
	/// purchase finishes.
	/// </summary>
	private PaymentResult				paymentResult		= null;

	private PaymentReceiptData[]		_payments;	// PaymentProcessでサーバとやりとりする為

	/// <summary>
	/// Keyed by product_id. Holds only in-session entries with a non-empty id that have had setup()
	/// called. Purchase checks, success-dialog names, bundle lookups and KPI revenue all read it.
	/// </summary>
	private Dictionary<string, ProductDataDetail> productInfo = new Dictionary<string, ProductDataDetail>();
	/// <summary>
	/// Extra row data and limited-bonus data keyed by product id. Both are rebuilt on every list
	/// reply, and a later entry with the same id replaces an earlier one.
	/// </summary>
	private Dictionary<string, ProductExData> productExInfo = new Dictionary<string, ProductExData>();
	private Dictionary<string, limitedBonusData> productLBInfo = new Dictionary<string, limitedBonusData>();

	/// <summary>
	/// Indicator dialog opened on tap and closed by closePurchaseDialog once an outcome arrives.
	/// </summary>
	private DialogBase purchaseDialog = null;
	/// <summary>
	/// Kept so that lastErrorInfo can close it and resultDialogDelegate can forget it when it is
	/// dismissed.
	/// </summary>
	protected DialogBase reachabilityDialog = null;
	
	// 有効なら選択したミノを購入しに行く
	protected bool	paymentBtnFlg	= false;

	private	float	testModeTimer	= 0;	// テストモード用のタイマー
	/// <summary>
	/// Time spent in GetPrice_e waiting for a busy manager to become free.
	/// </summary>
	private float	getPriceTimer	= 0;

	private float getProductListTime = 0;	// 前回のゲーム内商品データ通信から経過した秒数

	/// <summary>
	/// Text lookup for the bonus line, loaded on the first success dialog. Being static, the cached
	/// format is shared by every instance.
	/// </summary>
	private static string additionalFormat = null;

	/// <summary>
	/// Creates the shared packet, loads the row prefab and the list view, then parks in Init_e so
	/// that UpdateScene does nothing until the product-list reply moves the phase on.
	/// </summary>
	protected override void AwakeScene()
	{
		packet = gameObject.AddComponent<PacketBase>();
		shopListRMPrefab = Singleton<GUIManager>.GetInstance().LoadUI(("ShopListRM"));
        createListView();
		BuyMinoListItem.InitLocalization();
		phase = Phase.Init_e;
	}

	/// <summary>
	/// Registers this scene as the purchase notification target before the first list request, so
	/// manager callbacks reach it. DestroyScene unregisters it.
	/// </summary>
	protected override void StartScene()
	{
		Singleton<InAppPurchaseManager>.GetInstance().setInterface(this);

		initTitleBar("title_shop", titleButtonDelegate);
        if (titleBar != null)
        {
            titleBar.ButtonAnimationEnabled = false;
            titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.settlement_e);
        }

		GetPaymentProductList();
	}


	/// <summary>
	/// Per-frame driver. Each case either waits or moves to the next phase; the network replies and
	/// manager callbacks do the rest.
	/// </summary>
	protected override void UpdateScene()
	{
		switch (phase)
		{
		case Phase.Init_e:
			break;
		
		// 選択待ち中
		case Phase.WaitInput_e:
			// A server-access state left open while waiting for input is logged, closed, and the
			// UI is re-enabled.
			if (IsServerAccess)
			{
				Debug.LogError("Payment It becomes the IsServerAccess in WaitInput!!");
				sceneExitServerAccess();
				allUIEnabled(true);
			}

			// 商品リスト配信日次更新および発売期間終了検知用
			getProductListTime += Time.deltaTime;

			// This counter changes whenever a server-time request succeeds elsewhere, which is
			// taken as a cue to refetch the list.
			int requestedCounter = GetServerTime.getRequestedCounter();

			// サーバー時間通信成功(GetPaymentProductList実行直後に限り初期化)
			if (getServerTimeRequestedCounter == -1)
			{
				getServerTimeRequestedCounter = requestedCounter;	// サーバー時間通信が初めて成功した時点から最新の商品を取得し直す
			}
			// いずれかのサーバー時間の通信成功(GetPaymentProductList実行直後は上のif文で初期化しているのでこのelse ifには入らない)
			else if (requestedCounter != getServerTimeRequestedCounter || getProductListTime > GET_PRODUCT_LIST_SEC)	// カウンタが変わった or 一定時間経過した
			{
				// Refetches the list when the counter has moved or more than 900 seconds have
				// passed. Init_e then idles until GetPaymentProductListDelegate answers.
				GetPaymentProductList();	// 最新の商品を取得し直す
				phase = Phase.Init_e;
			}	// 発売期間終了検知
			else if (GET_PRODUCT_LIST_SEC - getProductListTime  > REFRESH_AFTER_SALE_END_SEC)
			{
				// Runs only while more than 3 seconds remain. At 896 seconds, 900 - 896 = 4 > 3,
				// so it runs. Once it sets 897, 3 > 3 is false, so it does not repeat before the
				// refetch past 900.
				checkProductListAvailable();
			}
			break;

		// 金額情報取得開始
		case Phase.StartGetPrice_e:
			// Blocks input and enters server access for the whole price fetch; ExitGetPrice_e or
			// ErrorGetPrice_e undo both.
			allUIEnabled(false);
			sceneEnterServerAccess();
			phase = Phase.GetPrice_e;
			testModeTimer = 0;
			getPriceTimer = 0;
			break;
		
		// 金額情報取得開始
		case Phase.GetPrice_e:
			// Needs a non-empty list; otherwise it drops straight to ExitGetPrice_e, which shows
			// the list with server prices.
			if (productListResult != null && productListResult.data != null && 0 < productListResult.data.Length)
			{
				InAppPurchaseManager purchaseManager = Singleton<InAppPurchaseManager>.GetInstance();
				// If the manager is still busy with an earlier job outside test mode, this waits
				// up to 60 seconds, then gives up to ExitGetPrice_e without store prices.
				if (purchaseManager.isPaymentProcessing() && false == purchaseManager.isTestMode())
				{
					getPriceTimer += Time.deltaTime;

					if (getPriceTimer < GET_PRICE_TIME_LIMIT_SEC)
					{
						break;
					}
					else
					{
						Debug.LogError("Error TestMode PaymentProcessing");
						phase = Phase.ExitGetPrice_e;
						break;
					}
				}
				
				// Gathers detail[0].product_id of every entry, so each entry needs at least one
				// detail element.
				string[] product_ids = new string[productListResult.data.Length];
				for (int i = 0; i < product_ids.Length; ++i)
				{
					ProductDataDetail productDataDetail = productListResult.data[i].detail[0];

					product_ids[i] = productDataDetail.product_id;
				}

				// On acceptance, the reply is awaited in WaitGetPrice_e. On refusal, the list is
				// shown with server prices.
				if (purchaseManager.requestProductDetails(product_ids))
				{
					phase = Phase.WaitGetPrice_e;
					break;
				}
				else
				{
					Debug.LogError("Error TestMode StartPayment");
				}
			}
			else
			{
				Debug.LogError("Empty ProductListResult");
			}
			phase = Phase.ExitGetPrice_e;
			break;

		// 金額情報取得待ち中
		case Phase.WaitGetPrice_e:
			// A list cleared while waiting counts as an error and shows the network dialog, not
			// the list.
			if (productListResult == null 
				|| productListResult.data == null
				|| productListResult.data.Length == 0)
			{
				Debug.LogError("Lost ProductListResult");
				phase = Phase.ErrorGetPrice_e;
			}
			else
			{
				// Counts the total wait; past 60 seconds it also ends in ErrorGetPrice_e.
				testModeTimer += Time.deltaTime;
				if (testModeTimer > TEST_MODE_TIME_LIMIT_SEC)
				{
					Debug.LogError("Timeout TestMode");
					phase = Phase.ErrorGetPrice_e;
				}
				else
				{
					InAppPurchaseManager purchaseManager = Singleton<InAppPurchaseManager>.GetInstance();
					
					if (false == purchaseManager.isEnablePayment())
					{
						Debug.LogError("Disable Payment");
						phase = Phase.ErrorGetPrice_e;
					}
					else
					{
						// Still working; check again next frame.
						if (purchaseManager.isPaymentProcessing())
						{
							break;
						}

						// A manager error keeps the server prices but still shows the list through
						// ExitGetPrice_e.
						if (purchaseManager.isLastError())
						{
							Debug.LogError("Error GetPrice");
							phase = Phase.ExitGetPrice_e;
						}
						else
						{
							// サーバー通信完了
							for (int i = 0; i < productListResult.data.Length; ++i)
							{
								ProductDataDetail productDataDetail = productListResult.data[i].detail[0];
								
								// A negative price leaves the server price in place; any other
								// value different from it overwrites price on the same detail
								// object that productInfo holds.
								int testPrice = purchaseManager.getTestProductPrice(productDataDetail.product_id);
								
								if (testPrice < 0)
								{
									continue;
								}
								
								if (productDataDetail.price == testPrice)
								{
									continue;
								}

								productDataDetail.price = testPrice;
							}
							
							phase = Phase.ExitGetPrice_e;
						}
					}
				}
			}
			break;

		// 金額情報取得終了
		case Phase.ExitGetPrice_e:
			// Common exit for both success and a soft failure: it closes server access, re-enables
			// input, clears test mode, rebuilds the list and waits for taps.
			sceneExitServerAccess();
			allUIEnabled(true);
			
			{
				InAppPurchaseManager purchaseManager = Singleton<InAppPurchaseManager>.GetInstance();
				purchaseManager.setTestMode(false);
			}
			
			testModeTimer = 0f;
			getPriceTimer = 0;
			
			//	商品リスト表示
			makeBuyMinoList();
			phase = Phase.WaitInput_e;
			break;

		// 金額情報取得エラー中
		case Phase.ErrorGetPrice_e:
			// Hard failure: the list is not built here. Only the dialog is shown, and closing it
			// returns to WaitInput_e through resultDialogDelegate.
			sceneExitServerAccess();
			allUIEnabled(true);
			testModeTimer = 0;
			getPriceTimer = 0;

			phase = Phase.DispDialog_e;
			showDialog(Result.disableNetworkOrRestrict_e, null);
			break;
		
		// 購入リクエスト後計測待ち中
		case Phase.WaitManager_e:
			// 計測完了時に(lastErrorInfo|lastDeferredInfo|lastCancelInfo|paymentInfo)のいずれかで応答される
			break;
		
		// 購入後サーバへ送信中
		case Phase.WaitSendReceipt_e:
			// サーバからの受信待ち
			break;

		// ダイアログ表示中
		case Phase.DispDialog_e:
			// ボタン待ち
			break;

		// 計測中
		case Phase.Processing_e:
			// Runs only for isLocal purchases; otherwise this phase idles.
			if(isLocal)
			{
				InAppPurchaseManager manager = Singleton<InAppPurchaseManager>.GetInstance();
				// While frames remain, the manager is notified each frame. If the reachability
				// flag is off, the countdown resets and the reachability dialog replaces the
				// indicator.
				processingTime--;
				if (processingTime > 0)
				{
					if (isNetWorkReachability)
					{
						processing(manager,true);
					}
					else
					{
						closePurchaseDialog();
						processingTime = PROCESSING_FRAME;
						phase = Phase.DispDialog_e;
                        reachabilityDialog = showDialog(Result.reachability_e, null);
					}
				}
				else
				{
					processingTime = PROCESSING_FRAME;
					
					// At zero, phase becomes WaitManager_e before calling paymentInfo, because
					// paymentInfo only accepts receipts in WaitManager_e or WaitInput_e.
					PaymentReceiptData[] payment = new PaymentReceiptData[1];
					PaymentReceiptData info = new PaymentReceiptData();
					
					info._receiptStr = productId;
					payment[0] = info;
					
					phase = Phase.WaitManager_e;
					paymentInfo (manager,payment,string.Empty);
				}
			}
			break;
		
		case Phase.Exit_e:
			// メニュー抜け
			menuExit(new SceneBase.EndResult(0));
			break;
		case Phase.ToTitle_e:
			// フェードアウト実行
			sceneSetFadeOut( 1.0f );
			// フェードアウト完了待ちへ.
			phase = Phase.ToTitleWait_e;
			break;
		
		case Phase.ToTitleWait_e:
			// フェードアウト完了待ち.
			if( sceneIsFadeEnd() )				// フェードアウト完了チェック.
			{
				// ブート.
				sceneChange( "Boot", true );
			}
			break;
		}
	}

	/// <summary>
	/// Returns to WaitInput_e unless a price-fetch step is running. Those steps reach WaitInput_e
	/// themselves through ExitGetPrice_e, so a dialog closing mid-fetch does not cut them short.
	/// </summary>
	protected void safeGotoPhaseWait()
	{
		// 個々に取る動作がある場合上書きするとエラー
        if (phase == Phase.GetPrice_e
            || phase == Phase.WaitGetPrice_e
            || phase == Phase.ExitGetPrice_e
            || phase == Phase.ErrorGetPrice_e
            )
		{
			return;
		}
		phase = Phase.WaitInput_e;
	}
	
	protected override void DestroyScene()
	{
		Singleton<InAppPurchaseManager>.GetInstance().setInterface(null);
	}


	/// <summary>
	/// The left button leaves the menu and returns true. The right button opens the settlement page
	/// and returns false, and so does any other button.
	/// </summary>
	private bool titleButtonDelegate(MenuTitleBar.Button buttonSide)
	{
		bool isSelect = false;
		switch (buttonSide)
		{
		case MenuTitleBar.Button.left_e:
			isSelect = true;
			menuExit(new SceneBase.EndResult(0));
			break;

		case MenuTitleBar.Button.right_e:
            openUrl("UrlSettlement");
			break;
		}
		return isSelect;
	}

	/// <summary>
	/// Overridable. The view is created with enabled set to false.
	/// </summary>
	protected virtual void createListView()
	{
		bmListView = createListView<BuyMinoListView>();
        if (bmListView != null)
        {
            bmListView.enabled = false;
        }
	}

	/// <summary>
	/// Updates the scrollbars and clamps the panel, then eases the list from x 0 to x 640, keeping
	/// y and z. The duration scales with FPS/60; for example, a configured FPS of 30 halves
	/// _easeTime.
	/// </summary>
	protected virtual void easeInListView(ListViewBase listView)
	{
		listView.DragPanel.UpdateScrollbars();
		listView.DragPanel.RestrictWithinBounds(true);
		
		Vector3 pos = new Vector3(640f, listView.Position.y, listView.Position.z);
		Vector3 start = pos + new Vector3(-640f,0,0);

		listView.easeIn(pos, start, _easeTime * (SceneBase._config.FPS / 60.0f));
	}

	/// <summary>
	/// Rebuilds every row from productListResult, skipping products out of session at the adjusted
	/// UTC time. A bundle row whose std_product_id differs from its own id hides the standard
	/// product's row. For example, if B names A, A's row is removed even when A came before B,
	/// because removals run after all rows exist.
	/// </summary>
	private void makeBuyMinoList()
	{
		var now = ObneRix.DateTime.AdjustUtcNow;

		BuyMinoListItem item;

		ProductDataDetail productData;
		ProductDataDetail orgProductData;
		ProductExData exData;
        limitedBonusData lbData;
		List<string> excludeProductId = new List<string>();
		
		bmListView.removeItemAll();
		
		if (productListResult != null && productListResult.data != null)
		{
			foreach (ProductData data in productListResult.data)
			{
				productData = data.detail[0];

				// 追加データの取得
				productExInfo.TryGetValue(productData.product_id, out exData);
                productLBInfo.TryGetValue(productData.product_id, out lbData);

				if (productData.IsInSession(now) == false)
				{
					continue;
				}

				item = bmListView.createItem<BuyMinoListItem>(productData.product_id, shopListRMPrefab);
				item.BuyButtonDelegate = buyMinoSelectItemDelegate;
				
				if (null != exData)
				{
					item.EnableBadge = exData.IsShowBadge();
					item.EnableBadgeScale = exData.IsScaleBadge();
				}

				orgProductData = null;

				// 同梱商品の場合
				if (!string.IsNullOrEmpty(productData.std_product_id)
				    && productData.product_id != productData.std_product_id)
				{
					// Stays null when the standard product is missing from productInfo, for
					// example because it was out of session at reply time.
					productInfo.TryGetValue(productData.std_product_id, out orgProductData);
					excludeProductId.Add(productData.std_product_id);
				}

				item.InitProductInfo(productData, exData, orgProductData, lbData);
			}
		}
		
		foreach (string productId in excludeProductId)
		{
			bmListView.removeItem(productId);
		}
		
		bmListView.createMarginTop<MarginListItem>("Top");
		bmListView.createMarginBottom<MarginListItem>("Bottom");
		
		bmListView.repositionItem();
		easeInListView(bmListView);
	}

	/// <summary>
	/// ミノが選択されていたら購入リクエストを送信する
	/// </summary>
	private bool buyMinoSelectItemDelegate(UIMessage instance, ListViewItem item)
	{
        // Sets paymentBtnFlg before any check, marking that the next paymentInfo comes from a tap
        // in this screen. Returning false ignores the tap.
        BuyMinoListItem BMLitem = item as BuyMinoListItem;
		paymentBtnFlg = true;
		if (phase != Phase.WaitInput_e)
		{
			return false;
		}

		// Taps are ignored while any dialog is open.
		if (0 < sceneDialogCount())
		{
			return false;
		}
		
		productId =	BMLitem.ProductId;
		selectedDataCode = BMLitem.DataCode;
		
		Debug.Log("Select:{0}", productId);

		// On failure, checkCanBuyProduct may already have opened its own dialog.
		if (checkCanBuyProduct(productId) == false)
		{
			return false;
		}

		SoundManager.PlaySE(SoundManager.SEID.ok_e);

		// タップしたらIndicatorを表示
		purchaseDialog = sceneDialogBox("Purchase", null, null, new string[]{});
		// 購入リクエスト中でボタン押せないように
		allUIEnabled(false);
		// Prepaymentを叩いてから決済画面を開く
		callPrepayment(productId, selectedDataCode);
		return true;
	}

	/// <summary>
	/// Returns false only when the manager refuses startPayment; prepaymentDelegate then shows the
	/// network dialog. Otherwise the phase waits for the manager callbacks, or for the local
	/// countdown.
	/// </summary>
	private bool startPurchase(string productId)
	{
		InAppPurchaseManager manager = Singleton<InAppPurchaseManager>.GetInstance();
		
		if (isLocal)
		{
			phase = Phase.Processing_e;
		}
		else
		{
			manager.setTestMode(false);
			if (manager.startPayment(productId) == false)
			{
				Debug.Log("BuyMino::startPayment error");
				return false;
			}
			
			phase = Phase.WaitManager_e;
		}

		return true;
	}

	// dataCode : 決済状態検知に必要
	private void callPrepayment(string productId, string dataCode)
	{
		// Sends the same provider_id as the list request, with the tapped product and its data
		// code; prepaymentDelegate handles the reply.
		this.packet.InitPacket();
		this.packet.Delegate = prepaymentDelegate;
		this.packet.SetParam("provider_id", 2);
		this.packet.SetParam("product_id", productId);
		this.packet.SetParam("data_code", dataCode);
		this.packet.post(API_NAME_PREPAYMENT, false, false, null, false);
	}

	/// <summary>
	/// Success starts the store payment. An invalid-code reply closes the indicator and, once its
	/// dialog is dismissed, refetches the list. Any other result hands the packet to
	/// NetworkErrorHandler, whose end code EndSubSceneNotify handles.
	/// </summary>
	private void prepaymentDelegate(PacketBase.Result resultCode, string result_data)
	{
		switch (resultCode)
		{
		case PacketBase.Result.success_e:
			if (false == startPurchase(productId))
			{
				closePurchaseDialog();
				
				showDialog(Result.disableNetworkOrRestrict_e, null);
			}
            
			break;

		case PacketBase.Result.invalid_code_e:
			closePurchaseDialog();

			sceneDialogBox("errPrepaymentInvalidCode",
			               (DialogBoxBase dlg, string key, int idx) =>
			{
				GetPaymentProductList();
				phase = Phase.Init_e;
			}
						   , null, new string[]{});
			break;

		default:
			closePurchaseDialog();

			entrySubScene<NetworkErrorHandler>(packet);
			break;
		}
	}

    /// <summary>
    /// Blocks input, enters server access and posts the list request. Resetting the elapsed time
    /// and taking the counter snapshot here keeps WaitInput_e from refetching again at once.
    /// </summary>
    private void GetPaymentProductList()
	{
		allUIEnabled(false);
		sceneEnterServerAccess();

		Debug.Log("BuyMino::GetPaymentProductList");
		this.packet.Delegate = GetPaymentProductListDelegate;
		this.packet.InitPacket();
		this.packet.SetParam("provider_id", 2);
		this.packet.post(API_NAME_GET_PRODUCT_LIST, false, false, null, false);

		getProductListTime = 0f;
		getServerTimeRequestedCounter = GetServerTime.getRequestedCounter();
	}

	/// <summary>
	/// Server access is closed whatever the result. A non-empty body other than "[]" is decoded and
	/// indexed, then StartGetPrice_e fetches store prices. An empty body shows the no-products
	/// dialog. A failed request goes to NetworkErrorHandler with the phase unchanged.
	/// </summary>
	private void GetPaymentProductListDelegate(PacketBase.Result resultCode, string result_data)
	{
		Debug.Log("BuyMino::GetPaymentProductListDelegate");

		sceneExitServerAccess();

		switch (resultCode)
		{
		case PacketBase.Result.success_e:
			if (!string.IsNullOrEmpty(result_data) && result_data != "[]")
			{

				productListResult = packet.Server.JsonDecode<ObneRix.DataStream.ServerData.Shop.ProductListResult>(result_data);
				productInfo.Clear();

				// 商品情報の取得
				if (productListResult != null && productListResult.data != null)
				{
					DateTime now = ObneRix.DateTime.AdjustUtcNow;

					foreach (ProductData data in productListResult.data)
					{
						if (data.detail == null || data.detail.Length == 0)
						{
							continue;
						}

						ProductDataDetail productData = data.detail[0];
						if (string.IsNullOrEmpty(productData.product_id))
						{
							continue;
						}

						if (productData.IsInSession(now) == false)
						{
							continue;
						}

						// Only in-session products with an id enter productInfo, and setup() runs
						// on each before it is stored.
						productData.setup();
						productInfo[productData.product_id] = productData;
					}

					// データリストを idの昇順に並べ替える
					Array.Sort(productListResult.data,
									(ProductData x, ProductData y) =>
					{
						// Null entries sort first. Others compare by detail[0].id through
						// subtraction; ids 3 and 7 give -4, so 3 comes first. The comparator reads
						// detail[0] of every non-null entry, including ones the loop above
						// skipped.
						return x != null ? 
							(y != null ? x.detail[0].id - y.detail[0].id
									   : 1) 
												 : (y != null ? -1 : 0);
					});
				}

				// 追加データの取得
				productExInfo.Clear();
				if (productListResult != null	&& productListResult.exDataList	!= null)
				{
					foreach (var data in productListResult.exDataList)
					{
						if (string.IsNullOrEmpty(data.productId))
						{
							continue;
						}
						
						productExInfo[data.productId] = data;
					}
				}

                // 限定ボーナスデータの取得
                productLBInfo.Clear();
                if (productListResult != null && productListResult.limitedBonusList != null)
                {
                    foreach (var data in productListResult.limitedBonusList)
                    {
                        if (string.IsNullOrEmpty(data.productId))
                        {
                            continue;
                        }

                        productLBInfo[data.productId] = data;
                    }
                }

				// タブの更新
				if (mainMenu != null)
				{
					// Lets the main menu recount its badge from the new data.
					mainMenu.updateBadgeNumber();
				}

				// The price fetch starts on the next UpdateScene call.
				phase = Phase.StartGetPrice_e;
			}
			else
			{
				// The scene is paused while the dialog is open; notPaymetListDelegate resumes it.
				scenePause();
				sceneDialogBox("notPaymentList",
				               notPaymetListDelegate,
				               null, new string[]{});
				phase = Phase.WaitInput_e;
			}
			break;
		
		default:
			entrySubScene<NetworkErrorHandler>(packet);
			break;
		}
	}

	/// <summary>
	/// Builds the form for the receipt post. session_id is taken from the session, not from the
	/// parameter value, and is masked in the log. The data value is UTF-8 encoded, gzip-compressed
	/// at level 3, encrypted in place with the session key, and base64 encoded; only the first
	/// resultSize bytes are used. Other pairs pass through unchanged.
	/// </summary>
	private WWWForm PaymentProcessDelegate(out string outDebugLog, KeyValuePair<string, string>[] param, SystemData.SessionInfo session)
	{
		WWWForm form = new WWWForm();
		string debugLog	= string.Empty;

		foreach (KeyValuePair<string, string> pair in param)
		{
			// session_idはgzipとbase64の対象外です
			if (pair.Key == "session_id")
			{
				form.AddField(pair.Key, session.session_id);
				
				debugLog += "session_id : ***, ";
 			}
			else if (pair.Key == "data")
			{
				// 文字列をgzipとbase64してAPIで渡さないといけないらしんです
				byte[] outBuff = new byte[4096];
				byte[] inBuff = System.Text.Encoding.UTF8.GetBytes(pair.Value);
				
				int resultSize = PluginInterface.GZDeflate(outBuff, inBuff, inBuff.Length, 3);
				
				// セッションキーによる暗号化
				PackUtility.cryptDataFromKey(true, outBuff, 0, resultSize, ServerAccess.SessionKey);
				
				string base64Value = System.Convert.ToBase64String(outBuff, 0, resultSize);
				
				form.AddField(pair.Key, base64Value);
				
				debugLog += pair.Key + " : " + base64Value + ", ";
			}
			else
			{
				form.AddField(pair.Key, pair.Value);
				
				debugLog += pair.Key + " : " + pair.Value + ", ";
			}
		}

		outDebugLog = debugLog;
			
		return form;
	}

	private void Payment(string transactionIds)
	{
		Debug.Log("BuyMino::Payment");

		// Posts the first stored receipt's string as data; PaymentProcessDelegate builds the
		// actual form and PaymentDelegate handles the reply.
		this.packet.Delegate = PaymentDelegate;

		this.packet.InitPacket();
		this.packet.SetParam("data", _payments[0]._receiptStr);
		this.packet.post(API_NAME_PAYMENT, false, false, PaymentProcessDelegate, false);
	}

    // KPI計測処理
    private void processKPI(List<string> productIdList, string KPIOrderId)
    {
        // For each listed product found in productInfo, one revenue event is tracked with its
        // master price in JPY. Ids missing from productInfo are skipped.
        string productId;
        foreach (string item in productIdList)
        {
            productId = item;
            ProductDataDetail productDataDetail;

            if (!productInfo.TryGetValue(productId, out productDataDetail))
            {
                continue;
            }
			com.adjust.sdk.AdjustEvent adjustEvent = new com.adjust.sdk.AdjustEvent("ADJUST_EVENT_TOKEN");
			adjustEvent.setRevenue(productDataDetail.getMasterPrice(), "JPY");
			com.adjust.sdk.Adjust.trackEvent(adjustEvent);
        }
    }

	/// <summary>
	/// Handles the receipt reply. payment_processed, errors and success are all decoded as
	/// PaymentResult. When any order is finished, the paid-point balance is updated, the subclass
	/// hook runs and the list is refetched. A decode or processing exception shows the payment
	/// error dialog with the exception text.
	/// </summary>
	private void PaymentDelegate(PacketBase.Result resultCode, string result_data)
	{
		sceneExitServerAccess();
		closePurchaseDialog();

		Debug.Log("PaymentDelegate result:" + resultCode);
			
		switch (resultCode)
		{
		case PacketBase.Result.payment_processed_e:
		case PacketBase.Result.errors_e:
		case PacketBase.Result.success_e:
			
			try
			{
				paymentResult = packet.Server.JsonDecode<PaymentResult>(result_data);
				
				bool isFinished = false;
				
				// A null decode re-enables input and shows the payment error dialog; the list is
				// not refetched.
				if (paymentResult == null)
				{
					allUIEnabled(true);

					showDialog(Result.payment_error_e, null);
					return;
				}

                List<string> productIdList = new List<string>();
                string KPIOrderId = null;

                // The local path finishes without the manager, showing the first list entry or
                // else the top-level fields.
                if (isLocal)
				{
					Debug.Log("Local ssuccess");

					isFinished = true;

					if (paymentResult.paymentList != null)
					{
						PaymentResultInfo info = paymentResult.paymentList[0];
                        showSuccessDialog(info.product_id, info.addPaidPoint, info.bonusPaidPoint);
					}
					else
					{
                        showSuccessDialog(paymentResult.product_id, paymentResult.addPaidPoint, paymentResult.bonusPaidPoint);
					}
				}
				else
				{
					if (paymentResult.paymentList != null)
					{
						var inAppPurchaseManager = Singleton<InAppPurchaseManager>.GetInstance();
						
						bool successDialog = false;
						foreach (PaymentResultInfo info in paymentResult.paymentList)
						{
							// For entries with info "", "payment_processed" and any other text:
							// the first is finished, counted for KPI and gets a success dialog;
							// the second is only finished; the third is logged and skipped. Each
							// new entry opens its own success dialog.
							bool processed = "payment_processed" == info.info;
							if (false == string.IsNullOrEmpty(info.info)
								&& processed == false)
							{
								Debug.LogError("productId:{0}, info:{1}, order_id:{2}", info.product_id, info.info, info.order_id);
								continue;
							}
							
							// An order the manager cannot finish is skipped entirely, so it
							// neither counts as finished nor gets a dialog.
							if (inAppPurchaseManager.finishPayment(info.order_id) == false)
							{
								Debug.LogWarning("{0} Finish NG (order_id:{1})", info.product_id, info.order_id);
								continue;
							}

                            if (!processed)
                            {
                                productIdList.Add(info.product_id);
                                if (KPIOrderId == null)
                                {
                                    KPIOrderId = info.order_id;
                                }

                                showSuccessDialog(info.product_id, info.addPaidPoint, info.bonusPaidPoint);

                                successDialog = true;
                            }

							isFinished = true;
							
							Debug.Log("{0} Finish OK (order_id:{1})", info.product_id, info.order_id);
						}
						
						if (successDialog)
						{
						}
						else
						{
							Debug.Log("payment already complete");
							// Reached when no entry produced a success dialog, including when
							// every entry was skipped.
							showDialog(Result.payment_processed_e, null);
						}
					}
					else
					{
						var inAppPurchaseManager = Singleton<InAppPurchaseManager>.GetInstance();
						// Without a list, the single top-level order is finished. A
						// payment_processed result code shows the already-processed dialog instead
						// of success and adds nothing to KPI.
						if (inAppPurchaseManager.finishPayment(paymentResult.order_id))
						{
							isFinished = true;

							if (resultCode == PacketBase.Result.payment_processed_e)
							{
								showDialog(Result.payment_processed_e,null);
							}
							else
							{
								productIdList.Add(paymentResult.product_id);
								KPIOrderId = paymentResult.order_id;
								showSuccessDialog(paymentResult.product_id, paymentResult.addPaidPoint, paymentResult.bonusPaidPoint);
							}

							Debug.Log("Payment OK");
						}
						else
						{
							Debug.Log("Payment NG");
						}
					}
				}

                if (0 < productIdList.Count)
                {
                    processKPI(productIdList, KPIOrderId);
                }

                if (isFinished)
				{
					// 購入が完了したら、課金額を更新しておく
					UserData.ClippedPaidPoint = paymentResult.paidPoint;
					if (userStatus != null)
					{
						userStatus.CrystalMino = paymentResult.paidPoint;
					}
					
					Debug.Log("Finish OK");

					PaymentProcessSucceeded();

					// 購入に成功してから最新のアイテム一覧に書き換える
					GetPaymentProductList();
				}
				else
				{
					Debug.Log("Finish NG");
				}
			}
			catch (Exception e)
			{
				Debug.Log("Finish Error " + e.ToString());

				allUIEnabled(true);
				showDialog(Result.payment_error_e, new[] { e.ToString() });
			}
			break;
		default:
			// DispDialog_e keeps UpdateScene idle while NetworkErrorHandler runs.
			phase = Phase.DispDialog_e;

			entrySubScene<NetworkErrorHandler>(packet);
			break;
		}
	}

	/// <summary>
	/// 購入が成功した事を通知
	/// </summary>
	protected virtual void PaymentProcessSucceeded()
	{
	}
	
	/// <summary>
	/// Only NetworkErrorHandler endings are handled. End codes -1 or 3 leave the menu; 2 refreshes
	/// the user status and returns to waiting through safeGotoPhaseWait. Any other code changes
	/// nothing here.
	/// </summary>
	protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
	{
		System.Type	type	= endScene.GetType();
		int endCode	= result.EndCode;

		if( type == typeof( NetworkErrorHandler ) )
		{
			if (endCode == -1 || endCode == 3)
			{
				allUIEnabled(true);
				menuExit(new SceneBase.EndResult(0));
			}
			else if (endCode == 2)
			{
				allUIEnabled(true);
				if (userStatus != null)
				{
					userStatus.Status = UserData.info;
				}
				safeGotoPhaseWait();
			}
		}
	}

    public void processing(InAppPurchaseManager manager, bool paymenting)
    {

    }

    /// <summary>
    /// Closes server access, the indicator and any reachability dialog. With both arrays null, it
    /// is handled as a stop through _lastCancelInfoIn. Messages take precedence over invalid ids
    /// and are shown joined in the payment error dialog. It returns true on every path.
    /// </summary>
    public bool lastErrorInfo(InAppPurchaseManager manager, string[] lastErrorMessages, string[] lastErrorInvalidProductIds)
    {
        Debug.Log("BuyMino::lastErrorInfo");
        sceneExitServerAccess();
        closePurchaseDialog();

        if (reachabilityDialog != null)
        {
            sceneDialogClose(reachabilityDialog, 0);
            reachabilityDialog = null;
        }

        if (null == lastErrorMessages && null == lastErrorInvalidProductIds)
        {
            Debug.LogWarning("Error!!");
            _lastCancelInfoIn(manager, true);
            return true;
        }

        if (null != lastErrorMessages)
        {
            foreach (string errorMessage in lastErrorMessages)
            {
                Debug.LogWarning("Error:" + errorMessage);
            }
            showDialog(Result.payment_error_e, lastErrorMessages);
            phase = Phase.DispDialog_e;
            return true;
        }

        if (null != lastErrorInvalidProductIds)
        {
            foreach (string errorMessage in lastErrorInvalidProductIds)
            {
                Debug.LogWarning("InvalidProductId:" + errorMessage);
            }
            showDialog(Result.invalid_product_e, null);
            return true;
        }

        return true;
    }

	/// <summary>
	/// Shared cleanup for cancel, stop and defer. Clearing paymentBtnFlg means a later receipt is
	/// treated as a pending one and asks before sending.
	/// </summary>
	private void cancelDeferred()
	{
		sceneExitServerAccess();
		paymentBtnFlg = false;
		allUIEnabled(true);
		closePurchaseDialog();
	}

	public bool lastCancelInfo(InAppPurchaseManager manager)
	{
		return _lastCancelInfoIn(manager, false);
	}
	
	/// <summary>
	/// A deferral only matters while waiting for the manager; it returns to input without a dialog.
	/// </summary>
	public bool lastDeferredInfo(InAppPurchaseManager manager)
	{
		if (phase == Phase.WaitManager_e)
		{
			cancelDeferred();
			phase = Phase.WaitInput_e;
		}
		return true;
	}
	
	/// <summary>
	/// Cleanup always runs, but a dialog appears only while waiting for the manager. The stopped
	/// dialog, on close, makes resultDialogDelegate query the inventory.
	/// </summary>
	protected bool _lastCancelInfoIn(InAppPurchaseManager manager, bool stopped)
	{
		Debug.LogWarning("Cancel");
		
		cancelDeferred();
		
		if (phase == Phase.WaitManager_e)
		{
			showDialog(stopped	? Result.stopped_e : Result.cancel_e);
			phase = Phase.DispDialog_e;
		}
		
		return true;
	}

	/// <summary>
	/// Receipts from the manager. While waiting for the manager with no network, the reachability
	/// dialog is shown and the receipt dropped. Null receipts are ignored, and receipts are
	/// accepted only in WaitManager_e or WaitInput_e. A tap-started purchase is sent at once;
	/// otherwise the resumePayment dialog asks first, and button 0 sends it.
	/// </summary>
	public void paymentInfo(InAppPurchaseManager manager,PaymentReceiptData[] payments,string transactionIds)
	{
        if (phase == Phase.WaitManager_e && !ServerAccess.IsNetworkReachable())
        {
            closePurchaseDialog();
            phase = Phase.DispDialog_e;
            reachabilityDialog = showDialog(Result.reachability_e, null);
            return;
        }

		if (payments == null)
		{
			return;
		}

		if ((phase == Phase.WaitManager_e) || (phase == Phase.WaitInput_e))
		{
            Debug.Log("paymentInfo");
			_payments = payments;
			
			if (paymentBtnFlg == true)
			{
				phase = Phase.WaitSendReceipt_e;
				Payment(transactionIds);
				return;
			}

			phase = Phase.DispDialog_e;
			sceneDialogBox("resumePayment",
			               new DialogBoxBase.OnFinish((DialogBoxBase dlg, string key, int buttonIdx) => 
			{
				if (buttonIdx == 0)
				{
					sceneEnterServerAccess();
					allUIEnabled(false);
					phase = Phase.WaitSendReceipt_e;
					Payment(transactionIds);
				}
			}), 
							   string.Empty, new string[]{string.Empty});
		}
	}

	/// <summary>
	/// The key both names the dialog and comes back to resultDialogDelegate. Messages are joined
	/// into one parameter with a newline after each, so ["a","b"] becomes "a\nb\n".
	/// </summary>
	private DialogBase showDialog(Result result, string[] messages = null)
	{
		string dialogKey = _resultDialogKey[(int)result];

		DialogBase dialog;
		if (messages == null)
		{
			dialog = sceneDialogBox(dialogKey, 
			                        new DialogBoxBase.OnFinish(resultDialogDelegate), 
			                        dialogKey, new string[]{string.Empty});
		}
		else
		{
			string message = string.Empty;

			foreach (string s in messages)
			{
				message += s;
				message += "\n";
			}
		
			dialog = sceneDialogBox(dialogKey, 
			                        new DialogBoxBase.OnFinish(resultDialogDelegate), 
			                        dialogKey, new string[]{message});
		}

		phase = Phase.DispDialog_e;
		
		return dialog;
	}

    /// <summary>
    /// A bonus above zero picks the bonus key; for example, bonus 0 uses "boughtWithItemName". The
    /// product name comes from productInfo, or is empty when the id is missing. The formatted bonus
    /// line is passed in both cases.
    /// </summary>
    private DialogBase showSuccessDialog(string productId, int addPoint, int bonusPoint)
    {
        if (additionalFormat == null)
        {
            additionalFormat = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.ShopMenuLib, "firstAdditional");
        }

        string dialogKey = _resultDialogKey[bonusPoint > 0 ? (int)Result.successWithBonus_e : (int)Result.success_e];

        string name = null;
        ProductDataDetail productData;
        if (!string.IsNullOrEmpty(productId) && productInfo.TryGetValue(productId, out productData))
        {
            name = productData.name;
        }

        if (null == name)
        {
            name = string.Empty;
        }

        DialogBase dialog = sceneDialogBox(dialogKey,
                                new DialogBoxBase.OnFinish(resultDialogDelegate),
                                dialogKey, new string[] { name, string.Format(additionalFormat, bonusPoint) });

        phase = Phase.DispDialog_e;
        return dialog;
    }

	/// <summary>
	/// Matches the dialog key as a string. Success, processed, invalid-product and payment-error
	/// dialogs clear paymentBtnFlg and re-enable input; reachability also forgets its dialog. The
	/// network dialog only re-enables input, and stopped queries the inventory. Every key then goes
	/// through safeGotoPhaseWait.
	/// </summary>
	protected virtual void resultDialogDelegate(DialogBoxBase instance, string key, int idx)
	{
		// 購入リクエストができるようにする
		if (key == _resultDialogKey[(int)Result.success_e]
		    || key == _resultDialogKey[(int)Result.successWithBonus_e]
		    || key == _resultDialogKey[(int)Result.payment_processed_e]
		    || key == _resultDialogKey[(int)Result.invalid_product_e]
		    || key == _resultDialogKey[(int)Result.payment_error_e])
		{
			paymentBtnFlg = false;
			allUIEnabled(true);
		}
		else if (key == _resultDialogKey[(int)Result.reachability_e])
		{
			paymentBtnFlg = false;
			allUIEnabled(true);
			reachabilityDialog = null;
		}
		else if (key == _resultDialogKey[(int)Result.disableNetworkOrRestrict_e])
		{
			allUIEnabled(true);
		}
		else if (key == _resultDialogKey[(int)Result.stopped_e])
		{
			// 何らかの方法でリセットされた場合に
			// 完了済み情報から削除して再実行を促す
			PluginInterface.QueryInventory();
		}

		safeGotoPhaseWait();
	}

	/// <summary>
	/// Resumes the scene paused for the no-products dialog; button 0 leaves the menu.
	/// </summary>
	private void notPaymetListDelegate(DialogBoxBase instance, string key, int idx)
	{
		sceneResume();
		if (idx == 0)
		{
			menuExit(new SceneBase.EndResult(0));
		}
	}

	/// <summary>
	/// Can be called repeatedly; after the first close the field is null and later calls do
	/// nothing.
	/// </summary>
	private void closePurchaseDialog()
	{
		if (null != purchaseDialog)
		{
			sceneDialogClose(purchaseDialog);
			purchaseDialog = null;
		}
	}

	/// <summary>
	/// Rejects ids missing from productInfo or out of session. For paid-point products it adds the
	/// quantity, counting a negative one as 0, to the current balance. For example, 999000 + 1500 =
	/// 1000500 &gt; 999999, so the cap dialog opens and false is returned. Closing that dialog
	/// returns to WaitInput_e.
	/// </summary>
	private bool checkCanBuyProduct(string productId)
	{
		ProductDataDetail productDetail;
		uint _paidPoint = UserData.ClippedPaidPoint;

		if (null == productInfo)
		{
			Debug.LogError("productInfo not found");
			return false;
		}
		
		if (false == productInfo.TryGetValue(productId, out productDetail))
		{
			Debug.LogError("product_id {0} is not exists", productId);
			return false;
		}

		var now = ObneRix.DateTime.AdjustUtcNow;

		if (false == productDetail.IsInSession(now))
		{
			Debug.LogError("product_id {0} is not in session", productId);
			return false;
		}
		
		if (productDetail.item_type == itemType_Point && productDetail.item_id ==  itemId_PaidPoint)
		{
			_paidPoint += (uint)((productDetail.item_quantity >= 0) ? productDetail.item_quantity : 0);
			
			if (_paidPoint > 999999)
			{
				string pointName = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.ShopMenuLib, "itemNamePaidPoint");
                string pointNum = 999999.ToString();
				
				sceneDialogBox("errMesCanNotPurchaseWithNameWithMax",
							   new DialogBoxBase.OnFinish((DialogBoxBase dlg, string key, int buttonIdx) =>
					{
						allUIEnabled(true);
						phase = Phase.WaitInput_e;
					}),
							   "error_purchase", 
							   new string[]{ pointName, pointNum });
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Overridable. It toggles list taps, the title buttons that are visible, the main-menu buttons
	/// and the avatar together.
	/// </summary>
	protected virtual void allUIEnabled(bool flg)
	{
		if (bmListView != null)
		{
			bmListView.EventEnabled = flg;
		}

		if (titleBar != null)
		{
			if (titleBar.IsButtonVisible(MenuTitleBar.Button.left_e))
			{
				titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, flg);
			}

			if (titleBar.IsButtonVisible(MenuTitleBar.Button.right_e))
			{
				titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, flg);
			}
		}
		
		if (mainMenu != null)
		{
			mainMenu.ButtonEnabled = flg;
		}
		if (userStatus != null)
		{
			userStatus.AvatarEnabled = flg;
		}
	}

    private void openUrl(string key)
    {
        // Passes both the platform-prefixed key and the plain key to the priority lookup, then
        // opens the resolved URL.
        string platformKey = "Android_" + key;
        Application.OpenURL(TxtLib.getStringWithEnumWithKeyPriority(TxtLib.Lib.UrlLib, platformKey, key));
    }

	// 表示中の商品がすべて発売期間終了していたら、まもなく商品リストを取得し直す
	private void checkProductListAvailable()
	{
		// Returns as soon as any row has not ended. If every row has ended, the elapsed time
		// becomes 897 seconds, so WaitInput_e refetches the list once it passes 900, about 3
		// seconds later.
		ListViewItem[] items = bmListView.getItemAll();

		if (productListResult == null || productListResult.data == null || productListResult.data.Length == 0)
		{
			return;
		}

		if (items == null || items.Length == 0)
		{
			return;
		}

		BuyMinoListItem item;
		foreach (ListViewItem listItem in items)
		{
			item = (BuyMinoListItem)listItem;
			if (null == item)
			{
				continue;
			}

			if (!item.IsEnd)
			{
				return;
			}
		}

		getProductListTime = GET_PRODUCT_LIST_SEC - REFRESH_AFTER_SALE_END_SEC;
	}
}
