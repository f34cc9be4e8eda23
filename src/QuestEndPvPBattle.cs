/*
 * Finishes a PvP battle through the EndPvPBattle request, sending two stack averages taken from
 * its Param when they are set. The decoded PvPResult is passed on with the win flag filled in on
 * the client.
 */
using UnityEngine;
using System;
using static ObneRix.Event.PvP;

public class QuestEndPvPBattle : EndBattleBase<PvPResult>
{
    protected override string ApiName { get { return "EndPvPBattle"; } }

	/// <summary>
	/// -1 means not set; apiSetParam sends only values above zero.
	/// </summary>
	protected int stackAvgTime = -1;
	protected int stackAvgLine = -1;

    ///パラメータ
    public class Param : ParamBase
    {
		public int stackAvgTime ;
		public int stackAvgLine ;
        public Param() : base() { }
		public Param(int bid , int svt = -1 , int svl = -1 ) : base(bid)
		{
			stackAvgTime = svt ;
			stackAvgLine = svl ;
		}
    }


	//--------------------------------------------------------------------
	// override
	//--------------------------------------------------------------------
    protected override void StartScene()
	{
		// Without a Param the fields keep their defaults. The win is derived from battleId alone:
		// 0 counts as a loss, any other value as a win.
		Param prm = getIO< Param >() ;
		if( null == prm ){
			Debug.LogError( "param is null" ) ;
		}else{
			battleId = prm.battleId ;
			stackAvgTime = prm.stackAvgTime ;
			stackAvgLine = prm.stackAvgLine ;
		}
		isWin = !( 0 == battleId ) ;

		startProcess();
		postEndBattle();
	}

    /// <summary>
    /// End codes -1 and 2 from the network error subscene exit with code -2 and no result.
    /// </summary>
    protected override bool endSubSceneHandler(SceneBase endScene, SceneBase.EndResult result)
    {
        Type it = endScene.GetType();
        int code = result.EndCode;
        bool resultFlag = false;

        if (it == typeof(NetworkErrorHandler))
        {
            if (code == -1 || code == 2)
            {
                exitThis(null, -2);
                resultFlag = true;
            }
        }

        return resultFlag;
    }

    ///Api戦闘結果受取ハンドラの返却値 true：キャッチ, false：未キャッチ
    protected override bool endBattleHandler(PacketBase.Result resultCode, string result_data)
    {
        bool resultFlag = false;

        switch (resultCode)
        {
        case PacketBase.Result.success_e:
            PvPResult eb = jsonDecode<PvPResult>(result_data);

            if( eb != null 
                && eb.status != null )
            {
                UserData.BattleId = eb.status.battleId;
            }

            if( eb != null )
            {
                // The client's own win flag overwrites whatever the decoded reply held.
                eb.isWin = isWin ;
            }
            exitThis(eb, 0);
            resultFlag = true;
            break;
        default:
            break;
        }

        return resultFlag;
    }


	protected override void apiSetParam( PacketBase p ){
		base.apiSetParam( p ) ;
		// Zero and negative values are left out of the request.
		if( 0<stackAvgTime ){
			p.SetParam( "stack_avg_time"  , stackAvgTime ) ;
		}
		if( 0<stackAvgLine ){
			p.SetParam( "stack_avg_line"  , stackAvgLine ) ;
		}
	}


    /// <summary>
    /// Only a successful end with a win keeps NetworkErrorHandler.isBattle set.
    /// </summary>
    private void exitThis(PvPResult battleInfo, int endCode)
    {
        if ((endCode != 0) || !isWin)
        {
			NetworkErrorHandler.isBattle = false;
		}

        exitEndBattle(battleInfo, endCode);
    }
}
