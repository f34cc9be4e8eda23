/*
 * Base scene for starting a battle. Subclasses supply the API name, the request parameters and the
 * result handlers, while this class runs the shared checks and the request flow through sealed
 * scene overrides. StartScene calls setupProcess, checks deck cost and owned monster count, then
 * checks master data, and only then calls startProcess. startBattleRequest posts the subclass's
 * API through one PacketBase, and the reply goes first to startBattleHandler; if that does not
 * handle it, the reply becomes a Result.Code, a user-data refresh or NetworkErrorHandler. Every
 * exit passes through exitStartBattle, which stores the code, runs endProcess and ends the scene.
 */
using UnityEngine;


/// <summary>
/// The lifecycle overrides are sealed, so subclasses customise the flow only through the abstract
/// members and the virtual hooks.
/// </summary>
public abstract class StartBattleBase : SceneBase
{
    /// <summary>
    /// シーンを終了するのに使用する結果
    /// </summary>
    public class Result : SceneBase.EndResult
    {
        /// <summary>
        /// 終了コード用の列挙
        /// </summary>
        public enum Code
        {
            /// <summary>
            /// Codes count up from 0 and are stored as the int EndCode, so inserting a member
            /// shifts every later value.
            /// </summary>
            success_e = 0,          //成功

            need_stamina_e,         //スタミナ不足
            cost_over_e,            //コスト超過

            invalid_state_e,        //操作タイミングが無効
            invalid_version_e,      //バージョンの不正
            invalid_master_data_e,  //マスターデータが不正テリ
            monster_over_e,         //所持上限に達したことを告げる(本来はいらんか？)
            monster_over_quest_e,   //所持上限に達したことを告げるがダイアログボックスで処理される
            update_user_data_e,     //ユーザーデーの更新(ローカル)
            invalid_helper_e,       //助っ人不正に付きまとめサーバーから再投入を要請
            invalid_deck_main_e,    //メインスロット不正
            invalid_deck_sub_e,     //サブスロット不正
            helper_leader_equipment_e, //助っ人かリーダーの装備不正
            on_battle_e,            //戦闘中(すでに戦闘中のクエストを開始しようとした場合)
            end_battle_hunted,      //ハントされて戦闘終了(たまたま戦闘を開始したのが他ユーザーにハントされた後だった場合発生)
            end_battle_timeout,     //制限時間を超えたので戦闘終了
            time_out_e,             //タイムアウトエラー
            network_error_e,        //ネットワークエラー
            invalid_session_key_e,  //セッションキーが不正
            no_event_e,             //近くイベントが無い
            user_not_found_e,       //目的のユーザーが見つからない(フレンドがアプリをアンインストール等したときに発生)
            boss_not_found_e,       //目的のボスモンスターが既に倒されている
            boss_encount_e,         //目的のボスクエストを既に受けている(辞めた後再挑戦しようとした時に発生)
            invalid_stamina_e,      //スタミナチェックでNG貰った時
            invalid_event_version,  //イベント挑戦時にサーバーからNG貰った時
            arena_info_not_found_e, //闘技場対戦相手要求時にサーバーからNG貰った時
            opponent_not_found_e,   //目的の闘技場対戦相手が見つからない
            end_matching_e,         //マッチング終了
            invalid_user_condition_e,   //リミット到達
            api_maintenance,         //APIメンテ発生(サーバー返し専用なのでクライアントコードから使用することは無い)
            error_e,                //つまり、これどうしようもねーじゃねーか

        }

        //結果情報が必要なら拡大する
        public ObneRix.DataStream.ServerData.UserDataBase battleInfo = null;

        /// <summary>
        /// The parameterless form starts as success_e, and exitStartBattle overwrites EndCode
        /// later.
        /// </summary>
        public Result() : base( (int)Code.success_e ) {}
        public Result( Code code ) : base( (int)code ) {}
    }

    //ターン(フェーズ)列挙
    private enum Turn
    {
        /// <summary>
        /// Fields default to Wait_e, so nothing is sent until startBattleRequest runs.
        /// </summary>
        Wait_e = 0,									//送信抑制中

        RequestQuestStartBattle_e = 1,				//クエスト開始のAPI要求をリクエスト
    }


    /// <summary>
    /// 継承元へ完了コードを送る。詳しくは説明しない(完了コードと言われているのだから察しろ。)
    /// </summary>
    protected Result result = new Result();



    /// <summary>
    /// Holds RequestQuestStartBattle_e while a request is pending and returns to Wait_e once it has
    /// been posted.
    /// </summary>
    private Turn turn;
    private PacketBase packet;


    // 依存関数
    protected abstract string startBattleApiName { get; }

    // 依存関数
    protected abstract void apiSetParam( PacketBase p );                // APIへのparam 呼び出し専用
    /// <summary>
    /// Returning true means the subclass has consumed the reply, and the mapping in
    /// startBattleDelegate is skipped; success_e must be handled here, or it ends as
    /// invalid_state_e.
    /// </summary>
    protected abstract bool startBattleHandler( PacketBase.Result resultInfo, ServerAccess.Result result );        // endSceneHandlerのAwake後
    /// <summary>
    /// The same contract applies to sub-scene ends: returning true skips the base handling in
    /// EndSubSceneNotify.
    /// </summary>
    protected abstract bool endSubSceneHandler( SceneBase endScene, SceneBase.EndResult result );



#region template

    // ここの変数は簡易継承型を崩さず、呼び出しやすくするためのもの
    #region テンプレート変数
    protected virtual bool isCheckCost
    {
        // When this is false, StartScene skips checkCostOver entirely.
        get { return true; }        //true = チェックする
    }

    protected virtual bool isCheckMonsterOver
    {
        // This does not turn off the monster count check: true ends at once with
        // monster_over_quest_e, and false asks the user whether to continue.
        get { return true; }        //true = チェックする
    }

    protected virtual bool isCheckDummyMission
    {
        // Selects which flag callStartProcess reads: the pre-battle flag when true, the general
        // one otherwise.
        get { return false; }         //false = チェックしない

        // trueの場合、preBattleのdummy汚染が検出された場合、invalid_master_data_e<-これで終了させる
        // true = チェックする(主にサムエルと闘技場の場合)
    }

    #endregion

    #region テンプレート関数
    /// <summary>
    /// クエに応じた初期設定および必要なスクリプトインスタンスのAdd
    /// abstract(抽象)のはずなのだが、Unity4.3で抽象化を継承させることが出来なかったので中身の無い関数を置いてある。
    /// </summary>
    protected virtual void setupProcess()                                   // 起動前の開戦
    {
    }

    /// <summary>
    /// 開戦前に必要なリクエストを行う(ミッション開始・開戦API発行など)
    /// </summary>
    protected virtual void startProcess()                                   // デリゲート後
    {
    }

    /// <summary>
    /// 毎フレーム呼び出される関数
    /// </summary>
    protected virtual void updateProcess()
    {
    }

    protected virtual void endProcess()                                         // exit直前
    {
    }

    /// <summary>
    /// 出撃前にリクエストする前に行う処理
    /// </summary>
    protected virtual bool requestPreprocess()
    {
        // Returning false makes startBattleRequest return before sending anything.
        return true;
    }

    #endregion

#endregion


#region override

    // 定期的な処理予約禁止
    protected sealed override void EntryScene()                  // シーン開始
    {
        // The packet is created before StartScene, so jsonDecode and startBattleRequest can use it
        // from the start.
        packet = this.gameObject.AddComponent<PacketBase>();
    }

    protected sealed override void StartScene()                         // EntryScene&APIリクエスト前
    {
        setupProcess();

        // Cost is checked before monster count, so a deck over cost ends with cost_over_e even
        // when the monster count is also over.
        if( isCheckCost && checkCostOver() ) {
            exitStartBattle( Result.Code.cost_over_e );
        } else if( checkMonsterOver() ) {
            if( isCheckMonsterOver ) {
                exitStartBattle( Result.Code.monster_over_quest_e );
            } else {
                // The handler calls sceneResume before acting; index 0 exits with monster_over_e,
                // and any other index goes on to callStartProcess.
                DialogBoxBase.OnFinish onFinish = delegate( DialogBoxBase instance, string key, int buttonIdx ) {
                    this.sceneResume();
                    if( buttonIdx == 0 ) {
                        this.exitStartBattle( Result.Code.monster_over_e );
                    } else {
                        this.callStartProcess();
                    }
                };

                this.sceneDialogBox( "continueOverMaxMonster", onFinish, string.Empty );
            }

        } else {
            callStartProcess();
        }
    }

    protected void callStartProcess()
    {
        // When the chosen flag is set, the dummy-used state is cleared before the scene exits with
        // invalid_master_data_e, and startProcess never runs.
        bool isInvalidMaster = isCheckDummyMission ? MasterDataManager.DummyUsedOrInvalidDataPreBattle : MasterDataManager.DummyUsedOrInvalidData;
        if( isInvalidMaster ) {
            MasterDataManager.ClearDummyUsed();
            exitStartBattle( Result.Code.invalid_master_data_e );
            return;
        }

        startProcess();
    }

    // 定期的な処理予約禁止
    protected sealed override void UpdateScene()                                    // 更新
    {
        // A pending RequestQuestStartBattle_e turn calls startBattleRequest again each frame, and
        // updateProcess runs every frame whatever the turn.
        switch( turn ) {
        case Turn.Wait_e:
        break;
        case Turn.RequestQuestStartBattle_e:                    // クエストスタートAPI(boss)
        startBattleRequest();
        break;
        }

        updateProcess();
    }

    protected sealed override void EndSubSceneNotify( SceneBase endScene, SceneBase.EndResult er )        // グローバルサブシーン
    {
        System.Type endSceneType = endScene.GetType();
        var endCode = er.EndCode;

        //継承先でハンドリング
        if( endSubSceneHandler( endScene, er ) ) {
            return;
        }

        if( endSceneType == typeof( NetworkErrorHandler ) ) {
            // From NetworkErrorHandler, -1 and 3 both end as error_e and 2 ends as
            // update_user_data_e; any other code leaves the scene running.
            if( (endCode == -1) || (endCode == 3) ) {
                exitStartBattle( Result.Code.error_e );
            } else if( endCode == 2 ) {
                exitStartBattle( Result.Code.update_user_data_e );
            }
        } else if( endSceneType == typeof( GetUserData ) ) {
            // データ更新結果で最大モンスター数ではないことが判明した場合
            if( packet.result == PacketBase.Result.limited_max_monster_e ) {
                exitStartBattle( Result.Code.monster_over_quest_e );
            } else if( packet.result == PacketBase.Result.need_deck_cost_e ) {
                exitStartBattle( Result.Code.cost_over_e );
            } else {
                exitStartBattle( Result.Code.success_e );
            }
        } else {
            Debug.LogError( "not handle EndSubSceneNotify( {0}, {1} )", endSceneType.FullName, er );
        }
    }

#endregion

    protected JSON jsonDecode<JSON>( string text ) where JSON : class
    {
        // Decodes with the server object of the same packet that carried the start-battle reply.
        return packet.Server.JsonDecode<JSON>( text );
    }

    #region Network
    protected void startBattleRequest()
    {
        // turn is set before requestPreprocess, so a false result leaves the request pending and
        // UpdateScene retries it on the next frame.
        turn = Turn.RequestQuestStartBattle_e;
        if( !requestPreprocess() )
            return;

        //初期化
        sceneEnterServerAccess();

        //送信
        packet.DelegateResult = startBattleDelegate;
        // DelegateResult is assigned before InitPacket, and the subclass parameters are added
        // after it.
        packet.InitPacket();

        apiSetParam( packet );
        // This runs after apiSetParam, so an ignore_svc parameter set by the subclass is removed
        // before posting.
        packet.RemoveParam( "ignore_svc" );		//不正検出を復活させる

        packet.post( startBattleApiName, false );
        // Returning to Wait_e stops UpdateScene from posting again while the reply is outstanding.
        turn = Turn.Wait_e;
    }

    protected void getUserDataRequest()
    {
        // Refreshes both user data and monster data; EndSubSceneNotify then picks the exit code
        // from packet.result.
        var param = new GetUserData.Param();
        param.AddRequest( GetUserData.Request.UserData_e );
        param.AddRequest( GetUserData.Request.UserMonsterData_e );

        entrySubScene<GetUserData>( param );
    }
    #endregion Network

    protected void exitStartBattle( Result.Code code )
    {
        // result is one instance for the whole scene, so whatever a subclass stored in it, such as
        // battleInfo, goes out with the code.
        result.EndCode = (int)code;

        endProcess();
        sceneExit( result );
    }

    /// <summary>
    /// Sums the master-data cost over the deck from GetDeck(-1), skipping null entries, and reports
    /// an overrun only when the sum is strictly above MaxCost. For example, with MaxCost 50, costs
    /// of 20, 20 and 10 total 50 and pass, while 20, 20 and 11 total 51 and fail.
    /// </summary>
    protected bool checkCostOver()
    {
        int totalCost = 0;
        ulong[] deck =  UserData.GetDeck( -1 );
        UserMonsterData.Info[] mons = UserMonsterData.GetMonsters( deck );  //デッキから自分所持のモンスターへ絞込み

        foreach( var mon in mons ) {
            if( mon == null )
                continue;
            totalCost += mon.mstData.cost;
        }

        return UserData.MaxCost < totalCost;
    }

    protected bool checkMonsterOver()
    {
        // True only when owned monsters exceed the maximum, so owning exactly MaxMonster passes;
        // both sides compare as long.
        return UserMonsterData.NumMonsters > (long)UserData.MaxMonster;
    }



    private void startBattleDelegate( PacketBase.Result resultInfo, ServerAccess.Result result )
    {
        // Server access is closed before any handling, even when the subclass consumes the reply.
        sceneExitServerAccess();

        if( startBattleHandler( resultInfo, result ) ) {
            return;
        }

        switch( resultInfo ) {
        // Both cases refresh user and monster data instead of exiting, and the final code is
        // chosen in EndSubSceneNotify.
        case PacketBase.Result.limited_max_monster_e:
        case PacketBase.Result.need_deck_cost_e:        // コスト超過もapi発行すればプラス1体捕獲できる状態になっていることがある
        getUserDataRequest();                   //強制データ取得して終了
        break;
        case PacketBase.Result.main_slot_equipment_e: exitStartBattle( Result.Code.invalid_deck_main_e ); break;           // メンイ変だよ
        case PacketBase.Result.sub_slot_monster_e: exitStartBattle( Result.Code.invalid_deck_sub_e ); break;         // よくわかんないけどサブスロットのモンスターが無効か足りない
        case PacketBase.Result.helper_leader_equipment_e: exitStartBattle( Result.Code.helper_leader_equipment_e ); break;
        case PacketBase.Result.on_battle_e: exitStartBattle( Result.Code.on_battle_e ); break;               // 他の人がこのクエストをやった後で戦闘開始しようとした場合
        // end_battle_e falls through and ends the same way as end_battle_hunted_e.
        case PacketBase.Result.end_battle_e:    //他人戦闘中(APIのバグによって「おじゃま」(戦闘終了)のタイミングが送られてくる事がある仕様確定案件用の扱い)
        case PacketBase.Result.end_battle_hunted_e: exitStartBattle( Result.Code.end_battle_hunted ); break;
        case PacketBase.Result.end_battle_timeout_e: exitStartBattle( Result.Code.end_battle_timeout ); break;       // 時間切れ エラーで探索へ
        // boss_encount_e is reported to the caller as boss_not_found_e.
        case PacketBase.Result.boss_encount_e: exitStartBattle( Result.Code.boss_not_found_e ); break;          // ボスクエストで既に挑戦中の場合を考慮(辞めた場合など)
        // A success reply reaches this point only when startBattleHandler did not consume it.
        case PacketBase.Result.success_e:
            Debug.LogError( "{0} API not success handled", packet.latestApiName );
            exitStartBattle( Result.Code.invalid_state_e );
            // エラー
            break;
        case PacketBase.Result.need_stamina_e:                               //スタミナが足りない
            exitStartBattle( Result.Code.need_stamina_e );
            break;
        case PacketBase.Result.invalid_helper_e:                             // 助っ人不正
            exitStartBattle( Result.Code.invalid_helper_e );
            break;
        case PacketBase.Result.invalid_state_e:
            exitStartBattle( Result.Code.invalid_state_e );
            break;
        case PacketBase.Result.invalid_stamina_e:						//スタミナが足りない
            exitStartBattle( Result.Code.invalid_stamina_e );
            break;
        case PacketBase.Result.invalid_user_condition_e:
            exitStartBattle( Result.Code.invalid_user_condition_e );
            break;

        default:
            // それ以外のエラーは一律ネットワークエラーへ
            entrySubScene<NetworkErrorHandler>( packet );
            break;
        }
    }

}
