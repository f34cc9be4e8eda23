/*
 * Fetches the initial monster list from the server as a standalone scene and returns it in its end
 * result. UpdateScene drives three phases. request_e posts GetInitMonsterList and moves to wait_e.
 * The result delegate decodes the JSON into DataList and moves to exit_e. exit_e ends the scene
 * with a Result carrying the list. A failed request opens the network error sub-scene, and a
 * Cancel from that sub-scene changes the scene to Boot.
 */
using System;
using ObneRix.DataStream.ServerData;
using Gacha = ObneRix.DataStream.ServerData.Gacha;

public class GetInitMonsterList : SceneBase
{
    #region メンバ変数
    /// <summary>フェーズ.</summary>
    private Phase phase;

    /// <summary>モンスターリストクラス.initMonsterId</summary>
    private DataList initMonsterList;

    /// <summary>通信用.</summary>
    private PacketBase serverApi;

    #endregion

    /// <summary>モンスターリスト.</summary>
    public class DataList
    {
        /// <summary>
        /// Both fields are filled from the response JSON by JsonDecode.
        /// </summary>
        public int dataNum;
        public InitMonsterDataInfo[] dataList;

        /// <summary>ゲーム最初に引けるガチャで引けるモンスター情報.</summary>
        public class InitMonsterDataInfo
        {
            /// <summary>モンスターID.</summary>
            public uint monsterId;
            /// <summary>レベル.</summary>
            public int level = 1;
            /// <summary>使用スキルID.</summary>
            public int skillIdUse = -1;
            public int skillLvUse = 1;
            /// <summary>別のモンスター.</summary>
            public InitMonsterDataInfo[] addMonster;
        }
    }

    /// <summary>終了コード.</summary>
    public class Result : SceneBase.EndResult
    {
        /// <summary>
        /// Holds whatever JsonDecode returned, because exit_e is reached only after a successful
        /// response.
        /// </summary>
        public GetInitMonsterList.DataList initMonsterList;

        public Result(GetInitMonsterList.DataList mList)
            : base(ModeQuestMenu.EndResult.Next)
        {
            this.initMonsterList = mList;
        }
    }

    /// <summary>フェーズ.</summary>
    private enum Phase
    {
        request_e = 0,/**< リクエスト */
        wait_e,		/**< 応答待ち */
        exit_e,		/**< 終了 */
    }

    /// <summary>返却メッセージ.</summary>
    private delegate bool ApiCallback(ServerAccess.Result result);

    #region MonoBehaviour継承メソッド
    /// <summary>初期化処理.</summary>
    protected override void AwakeScene()
    {
        this.serverApi = base.gameObject.AddComponent<PacketBase>() as PacketBase;
    }

    /// <summary>開始処理.</summary>
    protected override void StartScene()
    {
        this.phase = Phase.request_e;
    }

    /// <summary>更新処理.</summary> 
    protected override void UpdateScene()
    {
        // request_e is handled on the first update, and request immediately switches to wait_e, so
        // the post happens once.
        switch (this.phase)
        {
            case Phase.request_e:
                this.request();
                break;
            case Phase.wait_e:
                break;
            case Phase.exit_e:
                this.sceneExit(new GetInitMonsterList.Result(this.initMonsterList));
                break;
        }
    }

    /// <summary>終了処理.</summary>
    protected override void DestroyScene()
    {
    }
    #endregion


    #region private Methods
    /// <summary>
    /// resultがOKでないなら、エラーハンドラー。OKであればデータを取得して終了へ。
    /// </summary>
    /// <param name="resultCode">Result code.</param>
    /// <param name="result">Result.</param>
    private void requestDelegate(PacketBase.Result resultCode, ServerAccess.Result result)
    {
        sceneExitServerAccess();
        switch (resultCode)
        {
            case PacketBase.Result.success_e:
                // データ取得
                this.initMonsterList = serverApi.Server.JsonDecode<DataList>(result.result_data);
                this.phase = Phase.exit_e;
                break;
            default:
                // On failure the phase stays wait_e, so no new request is posted from UpdateScene.
                this.entrySubScene<NetworkErrorHandler>(this.serverApi);
                break;
        }
    }

    /// <summary>モンスターデータ取得</summary>
	private void request()
	{
        // DelegateResult receives a ServerAccess.Result, and its result_data is what
        // requestDelegate decodes.
        serverApi.DelegateResult = requestDelegate;
        serverApi.InitPacket();
        // API名はGetInitMonsterList
        serverApi.post("GetInitMonsterList", false, false, null, false);
        this.sceneEnterServerAccess();

        this.phase = Phase.wait_e;
    }

    /// <summary>
    /// 子シーンからイベント.
    /// </summary>
    /// <param name="endScene">End scene.</param>
    /// <param name="result">Result.</param>
    protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
    {
        System.Type sceneType = endScene.GetType();
        int ret = result.EndCode;
        // Only a Cancel from the network error handler is acted on, and it returns to the Boot
        // scene.
        if (sceneType == typeof(NetworkErrorHandler) && ret == ModeQuestMenu.EndResult.Cancel)
        {
            // タイトルへ
            this.sceneChange("Boot", true, null);
        }
    }

    #endregion
}
