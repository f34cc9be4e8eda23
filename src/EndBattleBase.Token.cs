using System;

public abstract partial class EndBattleBase<T>
{
	/// <summary>
	/// Packs a battle id for the end-of-battle request: the id as a 4-byte little-endian int,
	/// masked with PackUtility.cryptDataFromKey(encrypt, ..., session key, true), as Base64. Only
	/// the holder of the session key can read which id was sent.
	/// </summary>
	protected string encodeUserSelectableToken(int battleId)
	{
		byte[] token = new byte[4];
		PackUtility.setBytesFromInt_LE(token, 0, battleId);
		PackUtility.cryptDataFromKey(true, token, 0, token.Length, ServerAccess.SessionKey, true);
		return Convert.ToBase64String(token);
	}
}
