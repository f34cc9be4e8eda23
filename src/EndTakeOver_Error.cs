/*
 * Defines the end codes of a take-over. Each TakeOverError member is cast from its
 * PacketBase.Result, so an EndTakeover response code can be cast straight to this enum and
 * compared.
 */
using System;

public partial class EndTakeOver
{
	/// <summary>
	/// 引き継ぎの終了コード. EndTakeoverの応答の結果コード(PacketBase.Result)をそのまま終了コードにします.
	/// </summary>
	public enum TakeOverError
	{
		COMPLETE				= (int)PacketBase.Result.success_e,			///< 引き継ぎ完了
		EXCEPTIONAL_AND_RETRY	= (int)PacketBase.Result.found_e,			///< 確認モードで引き継ぎ元あり(確認してから本番)
		SAME_USER				= (int)PacketBase.Result.same_user_e,		///< 引き継ぎ元と引き継ぎ先が同じ
		EXPIRED_ERROR			= (int)PacketBase.Result.expiration_e,		///< 引き継ぎ期限切れ
		LOCK_ERROR				= (int)PacketBase.Result.miss_lock_to_e,		///< 引き継ぎ先のロック解除失敗
		EXCEPTIONAL_AND_RETRY2	= (int)PacketBase.Result.miss_lock_from_e,	///< 引き継ぎ元のロック解除失敗
		EXCEPTIONAL_AND_RETRY3	= (int)PacketBase.Result.miss_lock_code_e,	///< コード一致数のロック
	}
}
