/*
 * Compile-time settings shared across the app: store and version identifiers, the payment provider
 * id, numeric caps, preference keys and allowed push identifiers.
 */
using System.Security.Cryptography;


namespace ObneRix {
	public static class Constant {
		//applicationIdentifier
		public const string storeID = "com.example.game.tetrismonsters_row";
		public const string appVersion = "0.27.27";
		public const string appVersionType = "android";
		public const string kpiPlatformType = "android";
		/// <summary>
		/// SystemData only finds or adds payment records whose providerId equals this value, so
		/// records under any other id are never matched.
		/// </summary>
		public const int appProviderId = 2;

		public const int MaxCoin = 99999999;
		public const uint MaxCrystalMino = 999999;
		public const int FreeGachaPoint = 200;
		public const int MaxSkillLevel = 10;
		public const uint MaxExtendStock = 200;

		// iPhone Const
		public const string PREFERENCE_CLEAR_BATTLE_CACHE = "enable_clear_battle_cache";
		public const string PREFERENCE_CLEAR_ALL_CACHE = "enable_clear_all_cache";
		public const string PREFERENCE_REACQUISITION_LIBRARY = "enable_reacquisition_monster_library";
		public static readonly string[] validPushList = new string[]{
					"com.example.game.tetrismonsters_row"
			};
	}
}
