public partial class NetworkErrorHandler
{
	/// <summary>
	/// 通信エラー処理の終了コード(呼び出し元のEndSubSceneNotifyへ渡る値).
	/// </summary>
	public enum EndCode
	{
		/// <summary>
		/// Retry_e is zero, so a default-initialised EndCode reads as Retry_e; Cancel_e is the only
		/// negative value.
		/// </summary>
		Cancel_e			= -1,	///< 取り消し・不明なエラー: 前の画面へ
		Retry_e				= 0,	///< 同じ要求を送り直した(応答は元の受け取り先へ届く)
		Return_e			= 1,	///< 送り直さずに呼び出し元へ戻る(続行)
		Refreshed_e			= 2,	///< ユーザーデータを取り直した(呼び出し元が要求からやり直す)
		ApiMaintenance_e	= 3,	///< APIメンテナンス中
		InvalidVersion_e	= 4,	///< バージョン不正(アカウント作成時)
		ResumeMaster_e		= 5,	///< 再開バトルのマスターデータを取り直す
	}
}
