/*
 * Posts the end-of-match result of a multiplayer PvP battle to the server and hands the decoded
 * response on. apiSetParam reads the Param (win flag, player count, drop count), maps the player
 * count to a BATTLE_MODE, and leaves an empty placeholder for the token. CompressDelegate builds
 * the form, fills in the session id and an encrypted win token, and masks the session id in the
 * debug log. endBattleHandler decodes a successful response into ResponseData and passes it to
 * exitEndBattle.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

public class MultiPvPEndBattle : EndBattleBase<MultiPvPEndBattle.ResponseData>
{
    #region サーバへ送る用の型たち
    [Serializable]
    public class Param
    {
        public Param(bool isWin, int playCount, int dropCount )
        {
            this.isWin = isWin;
            this.playCount = playCount;
            this.dropCount = dropCount;
        }

        public bool isWin;
        public int playCount;
        public int dropCount;
    }    
    #endregion
    
    
    
    // enum ------------------------------------
    public enum BATTLE_MODE : int
    {
        TWO_PLAYER  = 100,
        THREE_PLAYER  = 200,
        PRACTICE    = 300,      // 仕様上は無いっぽい

        UNKNOWN = 9999,
    }



    // field -----------------------------------
    protected override string   ApiName{ get{ return "MultiPvPEndBattle"; } }


    // method ----------------------------------
    protected override void StartScene()
    {
        startProcess();
        postEndBattle();
    }

    protected override void apiSetParam(PacketBase p)
    {
        // Without a Param, no fields are set and an error is logged.
        var param = getIO<Param>() as Param;
        if( param == null )
        {
            Debug.LogError("param is null");
            return;
        }
        
        // Kept in a field because GetCryptToken reads it later, when the form is built.
        isWin = param.isWin;

        var battleMode  = GetBattleModeFromPlayCount(param.playCount);
        // Empty placeholder; CompressDelegate replaces it with the encrypted token.
        p.SetParam("token",         "");
        p.SetParam("battle_mode",   (int)battleMode);
        p.SetParam("drop",          param.dropCount);
    }

    /// <summary>
    /// 文字列データをキー・バリュー形式でまとめてぶち込みます
    /// </summary>
    protected override WWWForm CompressDelegate( out string outDebugLog, KeyValuePair<string,string>[] keyValueList, SystemData.SessionInfo session)
    {
        WWWForm wwwForm = new WWWForm();

        StringBuilder builder  = new StringBuilder();
        foreach (var it in keyValueList)
        {
            string valueStr;
            // The session id and token are filled in here, not taken from the list values.
            if( it.Key == "session_id" )
            {
                valueStr = session.session_id;
            }
            else if( it.Key == "token" )
            {
                valueStr = GetCryptToken();
            }
            else
            {
                valueStr = it.Value;
            }

            wwwForm.AddField(it.Key, valueStr);
            // The session id is written as "***" in the debug log, while the real value goes into
            // the form.
            builder.AppendFormat("{0} : {1}, ", it.Key, it.Key == "session_id" ? "***" : valueStr);
        }
        outDebugLog = builder.ToString();

        return wwwForm;
    }


    
    /// <summary>
    /// サーバからのレスポンス
    /// </summary>
    [Serializable]
    public class AchievementInfo
    {
        public uint     achievementId;
        public int      type;
        public int      subType;
        public int      clearCondition;
        public int      prizeMedal;
        public int      order;
        public string   conditionId;
    }
    
    
    /// <summary>
    /// サーバからのレスポンス
    /// </summary>
    [Serializable]
    public class ResponseData
    {
        public int                  winCount;
        public int                  loseCount;
        public int                  continueWinCount;
        public int                  doPublicity;
        public int                  gachaTicketCount;
        public AchievementInfo[]    achievedDataList;
    }    
    
    


    
    /// <summary>
    /// Only success returns true; both retry result codes return false.
    /// </summary>
    protected override bool endBattleHandler( PacketBase.Result resultCode, string result_data  )
    {
        bool isValidProcess = false;
        switch( resultCode )
        {
            case PacketBase.Result.success_e:
            {
                var resData = jsonDecode<ResponseData>(result_data);
                exitEndBattle(resData, 0);
                isValidProcess = true;
            }
            break;

            // リトライ or 画面を抜ける
            case PacketBase.Result.check_retry_e:
            case PacketBase.Result.no_retry_e:
            break;
        }
        return isValidProcess;
    }



    
    // -----------------------------------------------------
    private BATTLE_MODE GetBattleModeFromPlayCount( int playCount )
    {
        // For example, 2 maps to TWO_PLAYER, while 1 or any count not listed maps to UNKNOWN.
        switch( playCount )
        {
            case 0: return BATTLE_MODE.PRACTICE;
            case 2: return BATTLE_MODE.TWO_PLAYER;
            case 3: return BATTLE_MODE.THREE_PLAYER;
        }

        return BATTLE_MODE.UNKNOWN;
    }

    private string GetCryptToken()
    {
        var rawTokenData = new byte[4];
        // Four little-endian bytes holding 1 for a win and 0 for a loss, encrypted in place with
        // the session key; Base64 turns the 4 bytes into 8 characters.
        PackUtility.setBytesFromInt_LE( rawTokenData, 0, isWin ?  1 : 0 );
        PackUtility.cryptDataFromKey( true, rawTokenData, 0, rawTokenData.Length, ServerAccess.SessionKey, true );

        return Convert.ToBase64String(rawTokenData);
    }

}
