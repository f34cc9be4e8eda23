/// <summary>
/// Purchase callbacks from an InAppPurchaseManager: a processing flag, payment receipts with
/// transaction ids, the last error messages with invalid product ids, and the last cancel or
/// deferred outcomes.
/// </summary>
public interface IPaymentNotification
{
	void	processing( InAppPurchaseManager manager, bool paymenting );

	void	paymentInfo( InAppPurchaseManager manager, 
						 PaymentReceiptData[] payments,
						 string transactionIds );
	bool	lastErrorInfo( InAppPurchaseManager manager, 
						   string[] lastErrorMessages, 
						   string[] lastErrorInvalidProductIds );

	bool	lastCancelInfo( InAppPurchaseManager manager );

	bool	lastDeferredInfo( InAppPurchaseManager manager );
}
