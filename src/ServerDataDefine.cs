/// <summary>
/// サーバーデータの定義値
/// </summary>
public static class ServerDataDefine
{
	/// <summary>
	/// ショップの決済プロバイダ(provider_id)
	/// </summary>
	public enum ShopProvider
	{
		Billing = 2,	// アプリ内課金
	}
}
