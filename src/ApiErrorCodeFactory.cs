/*
 * Turns a PacketBase.Result into an error code string. It joins the code that APIName.GetAPICode
 * returns for an API name with a four-digit code looked up for the result. The pairs live in the
 * static recList table. On the first lookup they are copied into a dictionary keyed by the
 * result's integer value, and every later call reuses that dictionary. Callers use GetErrorCode,
 * and GetResultErrorCode is the protected lookup behind it.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// API名とエラーコードの整合性を管理するクラス
/// </summary>
public class ApiErrorCodeFactory
{
	/// <summary>
	/// One row of recList, pairing a result value with the code string shown for it.
	/// </summary>
	public class ResultErrorCode {
		/// <summary>
		/// Both field defaults are replaced by the constructor arguments.
		/// </summary>
		public PacketBase.Result result = PacketBase.Result.waiting_e;
		public string code = string.Empty;
		public ResultErrorCode ( PacketBase.Result r, string c ) {
			this.result = r;
			this.code = c;
		}
	}

	/// <summary>
	/// Codes run from 0001 through 0083 in declaration order, with no_responce_e set apart at 9999.
	/// Each result may appear at most once, because the dictionary is built with Add, which throws
	/// on a repeated key. A result left out of this table yields an empty code instead of an error.
	/// </summary>
	static ResultErrorCode[] recList = new ResultErrorCode[] {
		new ResultErrorCode( PacketBase.Result.success_e						,"0001" ),
		new ResultErrorCode( PacketBase.Result.same_version_e					,"0002" ),
		new ResultErrorCode( PacketBase.Result.need_fix_e						,"0003" ),
		new ResultErrorCode( PacketBase.Result.need_money_e						,"0004" ),
		new ResultErrorCode( PacketBase.Result.need_point_e						,"0005" ),
		new ResultErrorCode( PacketBase.Result.need_stamina_e					,"0006" ),
		new ResultErrorCode( PacketBase.Result.need_monster_e					,"0007" ),
		new ResultErrorCode( PacketBase.Result.need_paid_point_e				,"0008" ),
		new ResultErrorCode( PacketBase.Result.invalid_continue_point_e			,"0009" ),
		new ResultErrorCode( PacketBase.Result.lock_e							,"0010" ),
		new ResultErrorCode( PacketBase.Result.not_found_e						,"0011" ),
		new ResultErrorCode( PacketBase.Result.invalid_state_e					,"0012" ),
		new ResultErrorCode( PacketBase.Result.invalid_param_e					,"0013" ),
		new ResultErrorCode( PacketBase.Result.invalid_session_e				,"0014" ),
		new ResultErrorCode( PacketBase.Result.invalid_session_key_e			,"0015" ),
		new ResultErrorCode( PacketBase.Result.invalid_version_e				,"0016" ),
		new ResultErrorCode( PacketBase.Result.account_lock_e					,"0017" ),
		new ResultErrorCode( PacketBase.Result.no_event_e						,"0018" ),
		new ResultErrorCode( PacketBase.Result.event_not_found_e				,"0019" ),
		new ResultErrorCode( PacketBase.Result.boss_encount_e					,"0020" ),
		new ResultErrorCode( PacketBase.Result.negative_e						,"0021" ),
		new ResultErrorCode( PacketBase.Result.on_battle_e						,"0022" ),
		new ResultErrorCode( PacketBase.Result.end_battle_hunted_e				,"0023" ),
		new ResultErrorCode( PacketBase.Result.payment_processed_e				,"0024" ),
		new ResultErrorCode( PacketBase.Result.time_out_e						,"0025" ),
		new ResultErrorCode( PacketBase.Result.helper_selected_e				,"0026" ),
		new ResultErrorCode( PacketBase.Result.helper_not_found_e				,"0027" ),
		new ResultErrorCode( PacketBase.Result.not_discoverer_e					,"0028" ),
		new ResultErrorCode( PacketBase.Result.no_update_e						,"0029" ),
		new ResultErrorCode( PacketBase.Result.network_error_e					,"0030" ),
		new ResultErrorCode( PacketBase.Result.user_not_found_e					,"0031" ),
		new ResultErrorCode( PacketBase.Result.boss_not_found_e					,"0032" ),
		new ResultErrorCode( PacketBase.Result.friend_max_value_e				,"0033" ),
		new ResultErrorCode( PacketBase.Result.already_register_e				,"0034" ),
		new ResultErrorCode( PacketBase.Result.unknown_error_e					,"0035" ),
		new ResultErrorCode( PacketBase.Result.no_need_e						,"0036" ),
		new ResultErrorCode( PacketBase.Result.invalid_stamina_e				,"0037" ),
		new ResultErrorCode( PacketBase.Result.invalid_event_version_e			,"0038" ),
		new ResultErrorCode( PacketBase.Result.invalid_user_data_e				,"0039" ),
		new ResultErrorCode( PacketBase.Result.invalid_term_e					,"0040" ),
		new ResultErrorCode( PacketBase.Result.invalid_master_data_e			,"0041" ),
		new ResultErrorCode( PacketBase.Result.cost_short_e						,"0042" ),
		new ResultErrorCode( PacketBase.Result.invalid_monster_data_e			,"0043" ),
		new ResultErrorCode( PacketBase.Result.no_message_e						,"0044" ),
		new ResultErrorCode( PacketBase.Result.need_monster_level_e				,"0045" ),
		new ResultErrorCode( PacketBase.Result.failed_access_e					,"0046" ),
		new ResultErrorCode( PacketBase.Result.invalid_response_e				,"0047" ),
		new ResultErrorCode( PacketBase.Result.invalid_status_e					,"0048" ),
		new ResultErrorCode( PacketBase.Result.unknown_productid_e				,"0049" ),
		new ResultErrorCode( PacketBase.Result.limited_max_monster_e			,"0050" ),
		new ResultErrorCode( PacketBase.Result.no_battle_e						,"0051" ),
		new ResultErrorCode( PacketBase.Result.need_deck_cost_e					,"0052" ),

		new ResultErrorCode( PacketBase.Result.invalid_paid_cost_e				,"0053" ),
		new ResultErrorCode( PacketBase.Result.max_event_stamina_e				,"0054" ),
		new ResultErrorCode( PacketBase.Result.initialized_e					,"0055" ),
		new ResultErrorCode( PacketBase.Result.used_e							,"0056" ),
		new ResultErrorCode( PacketBase.Result.expiration_e						,"0057" ),
		new ResultErrorCode( PacketBase.Result.miss_lock_e						,"0058" ),
		new ResultErrorCode( PacketBase.Result.no_profit_e						,"0059" ),
		new ResultErrorCode( PacketBase.Result.waiting_e						,"0060" ),
		new ResultErrorCode( PacketBase.Result.invalid_ip_e						,"0061" ),
		new ResultErrorCode( PacketBase.Result.out_of_range_e					,"0062" ),
		new ResultErrorCode( PacketBase.Result.gacha_data_not_found_e			,"0063" ),
		new ResultErrorCode( PacketBase.Result.rarity_data_not_found_e			,"0064" ),
		new ResultErrorCode( PacketBase.Result.invalid_unlock_deck_e			,"0065" ),
		new ResultErrorCode( PacketBase.Result.duplication_id_e					,"0066" ),
		new ResultErrorCode( PacketBase.Result.check_interval_e					,"0067" ),
		new ResultErrorCode( PacketBase.Result.end_battle_timeout_e				,"0068" ),
		new ResultErrorCode( PacketBase.Result.need_user_level_e			,"0069" ),

		new ResultErrorCode( PacketBase.Result.space_short_e			,"0070" ),
		new ResultErrorCode( PacketBase.Result.friend_max_value_target_e			,"0071" ),
		new ResultErrorCode( PacketBase.Result.data_not_found_e			,"0072" ),
		new ResultErrorCode( PacketBase.Result.errors_e			,"0073" ),
		new ResultErrorCode( PacketBase.Result.no_request_e			,"0074" ),
		new ResultErrorCode( PacketBase.Result.attachment_data_found_e			,"0075" ),
		new ResultErrorCode( PacketBase.Result.main_slot_equipment_e			,"0076" ),
		new ResultErrorCode( PacketBase.Result.sub_slot_monster_e			,"0077" ),

		new ResultErrorCode( PacketBase.Result.friend_status_friend_e			,"0078" ),
		new ResultErrorCode( PacketBase.Result.friend_status_request_e			,"0079" ),
		new ResultErrorCode( PacketBase.Result.friend_status_waiting_e			,"0080" ),

		new ResultErrorCode( PacketBase.Result.invalid_step_e			,"0081" ),
		new ResultErrorCode( PacketBase.Result.end_matching_e			,"0082" ),
		new ResultErrorCode( PacketBase.Result.invalid_user_condition_e			,"0083" ),


		new ResultErrorCode( PacketBase.Result.no_responce_e					,"9999" ),
	};

	/// <summary>
	/// Stays null until the first GetResultErrorCode call fills it from recList. After that recList
	/// is not read again, so any change made to the array at run time is not seen.
	/// </summary>
	private static Dictionary<int,string> _resultErrorCode = null;

	/// <summary>
	/// Builds the cache if it is still null, then returns the code for the result; for example,
	/// need_money_e gives 0004 and no_responce_e gives 9999.
	/// </summary>
	protected static string GetResultErrorCode( PacketBase.Result result ) {
		if( _resultErrorCode==null ) {
			_resultErrorCode = new Dictionary<int,string>();
			foreach( ResultErrorCode re in recList ) {
				_resultErrorCode.Add((int)(re.result),re.code);
			}
		}
		// A result with no row in recList returns an empty string, so GetErrorCode then returns
		// the API code alone.
		if( _resultErrorCode.ContainsKey((int)result+0)==false ) {
			return( string.Empty );
		}
		return( _resultErrorCode[(int)result+0] );
	}

	/// <summary>
	/// Concatenates the API code and the result code; for example, an API name with result lock_e
	/// yields that API's code followed by 0010. The result part is empty when the result is missing
	/// from recList.
	/// </summary>
	public static string GetErrorCode(string apiName, PacketBase.Result result) {
		return APIName.GetAPICode(apiName) + GetResultErrorCode(result);
	}
}
