/// <summary>
/// 課金管理情報
/// </summary>
public struct PaymentReceiptData
{
	/// <summary>
	/// Transaction identifier taken from the plugin's receipt list; Update pairs it with the
	/// receipt string at the same index.
	/// </summary>
	public string _transactionId;
	public string _receiptStr;

	/// <summary>
	/// 課金履歴情報
	/// </summary>
	public PaymentReceiptData(string transactionId, string receiptStr)
	{
		this._transactionId = transactionId;
		this._receiptStr = receiptStr;
	}
}


/// <summary>
/// Passes each call straight to the native PluginInterface. Update polls the plugin each frame and
/// forwards results to the receiver bound with setInterface.
/// </summary>
public class InAppPurchaseManager : Singleton<InAppPurchaseManager>, SingletonInterface
{
	/// <summary>
	/// While this is null, Update returns at once, so results are neither delivered nor cleared.
	/// </summary>
	IPaymentNotification _paymentInterface;

	public override void Awake()
	{
		Setup();
	}

	/// <summary>
	/// Sets the Android public key before the manager setup call; Awake runs this once.
	/// </summary>
	protected void Setup()
	{
		PluginInterface.SetupParam_Android(PaymentHelper.getPaymentPublicKey());
		PluginInterface.SetupInAppPurchaseManager();
	}

	/// <summary>
	/// Each frame reports either the processing state or pending receipts, then checks the
	/// deferred, cancel and error flags in that order.
	/// </summary>
	public override void Update()
	{
		if (_paymentInterface == null)
		{
			return;
		}

		if (PluginInterface.IsPurchaseProcessing())
		{
			// Returning here skips the deferred, cancel and error checks until processing ends.
			_paymentInterface.processing(this, PluginInterface.IsPaymenting());
			return;
		}
		else
		{
			// 課金中ではないので処理済み情報を調べる
			int transactionCount = PluginInterface.GetTransactionCount();
			// This method never clears transactions, so paymentInfo is called again on every frame
			// the count stays above zero.
			if (0 < transactionCount)
			{
				int receiptListSize = PluginInterface.GetReceiptListSize();
				// Stays null when the receipt list is empty, so the receiver can get a null array
				// together with the transaction ids.
				PaymentReceiptData[] paymentReceiptList = null;
				if (0 < receiptListSize)
				{
					paymentReceiptList = new PaymentReceiptData[receiptListSize];
					for (int i = 0; i < receiptListSize; ++i)
					{
						paymentReceiptList[i] = new PaymentReceiptData(PluginInterface.GetReceiptListAtIndex_TransactionId(i), PluginInterface.GetReceiptListAtIndex_ReceiptStr(i));
					}
				}
				_paymentInterface.paymentInfo(this, paymentReceiptList, PluginInterface.GetTransactionIds());
			}
		}


		// 保留中情報
		if (isLastDeferred())
		{
			// A flag is cleared only when the receiver returns true; on false the same notice is
			// sent again next frame. Cancel and error below work the same way.
			if (_paymentInterface.lastDeferredInfo(this))
			{
				clearLastDeferred();
			}
		}

		// キャンセル情報
		if (isLastCancel())
		{
			if (_paymentInterface.lastCancelInfo(this))
			{
				clearLastCancel();
			}
		}

		// 中断エラー情報
		if (isLastError())
		{
			int LastErrorTransactionListSize = PluginInterface.GetLastErrorTransactionListSize();
			// Either array stays null when its size is zero, so lastErrorInfo gets null rather
			// than an empty array.
			string[] LastErrorTransactionListArray = null;
			int i;
			if (0 < LastErrorTransactionListSize)
			{
				LastErrorTransactionListArray = new string[LastErrorTransactionListSize];
				for (i = 0; i < LastErrorTransactionListSize; ++i)
				{
					LastErrorTransactionListArray[i] = PluginInterface.GetLastErrorTransactionListAtIndex(i);
				}
			}

			int LastInvalidProductListSize = PluginInterface.GetLastInvalidProductListSize();
			string[] LastInvalidProductListArray = null;
			if (0 < LastInvalidProductListSize)
			{
				LastInvalidProductListArray = new string[LastInvalidProductListSize];
				for (i = 0; i < LastInvalidProductListSize; ++i)
				{
					LastInvalidProductListArray[i] = PluginInterface.GetLastInvalidProductListAtIndex(i);
				}
			}

			if (_paymentInterface.lastErrorInfo(this, LastErrorTransactionListArray, LastInvalidProductListArray))
			{
				clearLastError();
			}
		}
	}

	/// <summary>
	/// Releases the native manager that Setup created.
	/// </summary>
	public override void Destruct()
	{
		PluginInterface.ReleaseInAppPurchaseManager();
	}

	// クエリ
	/// <summary>
	/// 課金処理中かどうか
	/// </summary>
	public bool isPaymentProcessing()
	{
		return (PluginInterface.IsPurchaseProcessing());
	}

	/// <summary>
	/// 処理済みの課金があるかどうか
	/// </summary>
	public bool isPaymentReceipt()
	{
		return (0 < PluginInterface.GetReceiptListSize());
	}

	/// <summary>
	/// 課金が可能かどうか
	/// </summary>
	public bool isEnablePayment()
	{
		return PluginInterface.CanMakePurchases();
	}

	/// <summary>
	/// 直前のエラー情報の破棄
	/// </summary>
	public bool clearLastError()
	{
		return (PluginInterface.ClearPurchaseLastError());
	}

	/// <summary>
	/// 直前のキャンセル情報の破棄
	/// </summary>
	public bool clearLastCancel()
	{
		return (PluginInterface.ClearPurchaseLastCancel());
	}

	/// <summary>
	/// 直前の保留情報の破棄
	/// </summary>
	public bool clearLastDeferred()
	{
		return (PluginInterface.ClearPurchaseLastDeferred());
	}


	// 状態のチェック
	/// <summary>
	/// 直前にエラーが発生していたかどうか
	/// </summary>
	public bool isLastError()
	{
		return (PluginInterface.IsPurchaseLastError());
	}
	
	/// <summary>
	/// 直前にキャンセルしていたかどうか
	/// </summary>
	public bool isLastCancel()
	{
		return (PluginInterface.IsPurchaseLastCancel());
	}

	/// <summary>
	/// 直前に保留されていたかどうか
	/// </summary>
	public bool isLastDeferred()
	{
		return (PluginInterface.IsPurchaseLastDeferred());
	}

	// Test mode
	public bool isTestMode()
	{
		return (PluginInterface.IsPurchaseTestMode());
	}

	public void setTestMode(bool val)
	{
		PluginInterface.SetPurchaseTestMode(val);
	}

	public int getTestProductPrice(string productId)
	{
		return PluginInterface.GetTestProductPrice(productId);
	}

	// バインド
	public void setInterface(IPaymentNotification paymentInterface)
	{
		_paymentInterface = paymentInterface;
	}

	// 課金要求
	/// <summary>
	/// 課金を開始する
	/// </summary>
	/// <returns>true:成功した場合、false:課金中だったり失敗した場合</returns>
	public bool startPayment(string productId)
	{
		// Returns false without a request while a purchase is running or purchases are disabled;
		// only otherwise is the plugin's product-data request result returned.
		if (isPaymentProcessing())
		{
			return false;
		}

		if (!isEnablePayment())
		{
			// 課金不可
			return false;
		}

		// 要求
		return PluginInterface.RequestProductData(productId);
	}

	/// <summary>
	/// 商品詳細情報をおこなう
	/// </summary>
	public bool requestProductDetails(string[] productIds)
	{
		if (isPaymentProcessing())
		{
			return false;
		}

		if (!isEnablePayment())
		{
			// 課金不可
			return false;
		}

		// 要求
		return PluginInterface.RequestProductDetails(productIds);
	}

	/// <summary>
	/// 課金を終了する
	/// </summary>
	public bool finishPayment(string transactionId)
	{
		// A transaction can be finished only while no purchase is in progress.
		if (isPaymentProcessing())
		{
			return false;
		}

		return PluginInterface.FinishTransaction(transactionId);
	}
}
