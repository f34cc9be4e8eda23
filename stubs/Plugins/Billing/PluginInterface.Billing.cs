// Stand-in for the store's billing behind PluginInterface: every purchase ends unpaid (cancelled); only a test's own GrantNextPurchase call lets one succeed.
using System.Collections.Generic;

public static partial class PluginInterface
{
	/// <summary>The store stand-in's state, one purchase at a time.</summary>
	static class Store
	{
		public static bool setup;
		public static bool testMode;
		public static bool processing;
		public static bool paymenting;
		public static string pendingProduct;
		public static int pendingFrames;
		public static bool lastCancel;
		public static bool lastError;
		public static bool lastDeferred;
		public static readonly List<string> errorTransactions = new List<string>();
		public static readonly List<string> invalidProducts = new List<string>();
		public static readonly List<PaymentReceiptData> receipts = new List<PaymentReceiptData>();
		public static PaymentReceiptData? granted;
	}

	/// <summary>
	/// For tests only: the next purchase request succeeds with this transaction and receipt.
	/// </summary>
	public static void GrantNextPurchase(string transactionId, string receipt)
	{
		Store.granted = new PaymentReceiptData(transactionId, receipt);
	}

	public static void SetupParam_Android(string publicKey) { }

	public static void SetupInAppPurchaseManager()
	{
		Store.setup = true;
	}

	public static void ReleaseInAppPurchaseManager()
	{
		Store.setup = false;
		Store.processing = false;
		Store.paymenting = false;
		Store.pendingProduct = null;
	}

	public static bool CanMakePurchases()
	{
		return Store.setup;
	}

	/// <summary>Starts a purchase; it ends a few polls later, cancelled unless a test granted it.</summary>
	public static bool RequestProductData(string productId)
	{
		if (!Store.setup || Store.processing || string.IsNullOrEmpty(productId))
		{
			return false;
		}
		Store.processing = true;
		Store.paymenting = true;
		Store.pendingProduct = productId;
		Store.pendingFrames = 3;
		return true;
	}

	public static bool RequestProductDetails(string[] productIds)
	{
		return Store.setup && !Store.processing;
	}

	public static bool IsPurchaseProcessing()
	{
		if (Store.processing && --Store.pendingFrames <= 0)
		{
			FinishPending();
		}
		return Store.processing;
	}

	static void FinishPending()
	{
		Store.processing = false;
		Store.paymenting = false;
		if (Store.granted.HasValue)
		{
			Store.receipts.Add(Store.granted.Value);
			Store.granted = null;
		}
		else
		{
			Store.lastCancel = true;
		}
		Store.pendingProduct = null;
	}

	public static bool IsPaymenting()
	{
		return Store.paymenting;
	}

	public static int GetTransactionCount()
	{
		return Store.receipts.Count;
	}

	public static int GetReceiptListSize()
	{
		return Store.receipts.Count;
	}

	public static string GetReceiptListAtIndex_TransactionId(int index)
	{
		return (index >= 0 && index < Store.receipts.Count) ? Store.receipts[index]._transactionId : string.Empty;
	}

	public static string GetReceiptListAtIndex_ReceiptStr(int index)
	{
		return (index >= 0 && index < Store.receipts.Count) ? Store.receipts[index]._receiptStr : string.Empty;
	}

	/// <summary>The unfinished transactions' ids, comma separated.</summary>
	public static string GetTransactionIds()
	{
		List<string> ids = new List<string>();
		foreach (PaymentReceiptData r in Store.receipts)
		{
			ids.Add(r._transactionId);
		}
		return string.Join(",", ids.ToArray());
	}

	public static bool FinishTransaction(string transactionId)
	{
		return Store.receipts.RemoveAll(r => r._transactionId == transactionId) > 0;
	}

	/// <summary>Asks the store again for unfinished purchases; the stand-in keeps them in memory already.</summary>
	public static void QueryInventory() { }

	public static bool IsPurchaseLastCancel() { return Store.lastCancel; }

	public static bool ClearPurchaseLastCancel()
	{
		Store.lastCancel = false;
		return true;
	}

	public static bool IsPurchaseLastError() { return Store.lastError; }

	public static bool ClearPurchaseLastError()
	{
		Store.lastError = false;
		Store.errorTransactions.Clear();
		Store.invalidProducts.Clear();
		return true;
	}

	public static bool IsPurchaseLastDeferred() { return Store.lastDeferred; }

	public static bool ClearPurchaseLastDeferred()
	{
		Store.lastDeferred = false;
		return true;
	}

	public static int GetLastErrorTransactionListSize() { return Store.errorTransactions.Count; }

	public static string GetLastErrorTransactionListAtIndex(int index) { return Store.errorTransactions[index]; }

	public static int GetLastInvalidProductListSize() { return Store.invalidProducts.Count; }

	public static string GetLastInvalidProductListAtIndex(int index) { return Store.invalidProducts[index]; }

	public static bool IsPurchaseTestMode() { return Store.testMode; }

	public static void SetPurchaseTestMode(bool val)
	{
		Store.testMode = val;
	}

	/// <summary>Test-mode price: none is known to the stand-in (negative: no store price, the server's stays).</summary>
	public static int GetTestProductPrice(string productId) { return -1; }
}
