/*
 * Finishes a normal quest battle. The base sends the EndBattle request, and endBattleHandler
 * decodes a successful reply, stores the new battle id and passes the result to exitThis. exitThis
 * registers new monsters and sets battle flags before calling exitEndBattle. Closing the network
 * error subscene also exits through exitThis, without data.
 */
using UnityEngine;
using System;

public class QuestEndBattle : EndBattleBase<QuestEndBattle.EndBattle>
{
    protected override string ApiName { get { return "EndBattle"; } }

    ///クエストバトル終了情報
    [Serializable]
    public class EndBattle
    {
        public UserData.Info status = null;                 ///ユーザーステータス情報
        public uint getExp = 0;							    ///戦闘で得た経験値
        public uint getMoney = 0;                           ///戦闘で得たお金
        public uint getPaidPoint = 0;                       ///戦闘で得た有料石
        public int monsterNum = 0;                          ///モンスターの所持数
        public UserMonsterData.Info[] monsterList = null;   ///モンスター情報
        public uint isMaxFriend = 0;                        ///フレンド機能開放済みかどうか
    }

    ///パラメータ
    public class Param : ParamBase
    {
        public Param() : base() { }
        public Param(int bid) : base(bid) { }
    }

    #region オーバーライド関数群
    ///終了命令ハンドラの返却値 true：キャッチ, false：未キャッチ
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
                EndBattle eb = jsonDecode<EndBattle>(result_data);

                //成功時は戦闘用バトルIDを上書きする
                if (eb != null)
                {
                    UserData.BattleId = eb.status.battleId;
                }

                exitThis(eb, 0);
                resultFlag = true;
                break;
            default:
                break;
        }

        return resultFlag;
    }

    #endregion

    #region プライベート関数群
    /// <summary>
    /// New monsters are checked only when the result carries a monster list. A win ending with code
    /// 0 sets _notCallCheckRaidEvent; every other outcome clears NetworkErrorHandler.isBattle
    /// instead.
    /// </summary>
    private void exitThis(EndBattle battleInfo, int endCode)
    {
        if ((null != battleInfo))
        {
            if (null != battleInfo.monsterList)
            {
                foreach (UserMonsterData.Info monster in battleInfo.monsterList)
                {
                    UserMonsterData.CheckAddedNewMonster(monster.id, monster.monsterId);
                }
            }
        }


        if ((endCode == 0) && isWin)
        {
            SystemData.State._notCallCheckRaidEvent = true;
        }
        else
        {
            NetworkErrorHandler.isBattle = false;
        }

        exitEndBattle(battleInfo, endCode);
    }
    #endregion
}
