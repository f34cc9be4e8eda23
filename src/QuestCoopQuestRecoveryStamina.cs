/*
 * Sends the coop quest stamina recovery request with the battle id and handles the reply. On
 * success the decoded data's battle id is copied into UserData.BattleId and the battle is exited
 * with that data. An invalid_state_e reply exits with no data. Both paths clear
 * NetworkErrorHandler.isBattle before exiting, and any other result code returns false.
 */
using UnityEngine;

//****************************************************************
//**  スタミナ回復API
//****************************************************************
public class QuestCoopQuestRecoveryStamina : EndBattleBase<QuestCoopQuestRecoveryStamina.EndBattle>
{
	/// <summary>API名</summary>
	protected override string ApiName { get { return "CoopQuestRecoveryStamina"; } }
	//--------------------------------------------------------------
	//  Paramクラス
	//--------------------------------------------------------------
	public class Param : ParamBase
	{
		/// <summary>
		/// The parameterless form passes 0 to the base.
		/// </summary>
		public Param() : base(0) {}
		public Param(int bid) : base(bid) {}
	}
	
	//--------------------------------------------------------------
	//  戦闘終了データクラス
	//--------------------------------------------------------------
	[System.Serializable]
	public class EndBattle
	{
		public UserData.Info status;
		public int recoveryStamina;
	}
	
	//--------------------------------------------------------------
	//  パラメータ追加
	//--------------------------------------------------------------
	protected override void apiSetParam(PacketBase p)
	{
		// The battle id is sent through encodeUserSelectableToken rather than as the raw value.
		p.SetParam("battle_id", encodeUserSelectableToken(battleId));
	}
	
	//--------------------------------------------------------------
	//  戦闘終了レスポンス時の共通処理
	//--------------------------------------------------------------
	protected override bool endBattleHandler(PacketBase.Result resultCode, string result_data)
	{
		bool ret = false;
		EndBattle response;
		
		switch( resultCode ){
			case PacketBase.Result.success_e:
				// 戦闘終了
				response = jsonDecode<EndBattle>(result_data);
				// If decoding yields null, the battle id update is skipped but exitThis still runs
				// with null.
				if (response != null)
					UserData.BattleId = response.status.battleId;
				exitThis(response, 0);
				ret = true;
				break;
			// Counted as handled and exits with no response data.
			case PacketBase.Result.invalid_state_e:
				// 戦闘終了済みテンポラリーエラー
				exitThis(null, 0);
				ret = true;
				break;
			default:
				break;
		}
		// True tells the caller this result code was handled here.
		return ret;
	}
	
	//--------------------------------------------------------------
	//  終了
	//--------------------------------------------------------------
	private void exitThis(EndBattle battleInfo, int endCode)
	{
		// Cleared before handing off to exitEndBattle.
		NetworkErrorHandler.isBattle = false;
		exitEndBattle(battleInfo, endCode);
	}
}
