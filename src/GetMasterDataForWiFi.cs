/*
 * Downloads the master data for WiFi mode and then moves to "ModeWiFi". Each call to nextKind
 * requests the next entry of reqKindTable.
 */
using UnityEngine;

/// <summary>
/// マスター・ファイル一括ダウンロードのWiFi専用クラス
/// タイトルから呼び出されます．
/// </summary>
public class GetMasterDataForWiFi : GetMasterData
{
	/// <summary>
	/// 終わったら遷移するシーン
	/// </summary>
    private const string NEXT_SCENE = "ModeWiFi";

	private static readonly GetMasterData.RequestKind[] reqKindTable =
        new GetMasterData.RequestKind[]
    {
        RequestKind.GetLocalizedText_e, 
		RequestKind.GetMonsterList_e, 
        RequestKind.End_e
    };

    /// <summary>
    /// シーン開始
    /// </summary>
    protected override void StartScene()
    {
        nextScene = NEXT_SCENE;

        nextKind();
    }

    /// <summary>
    /// 次の設定処理へ
    /// </summary>
    protected override void nextKind()
    {
        // reqStep 0 gives localized text and 1 gives the monster list. At 2, End_e switches the
        // phase to exit, and any step past the end also gives End_e.
        ReqKind = (reqKindTable.Length <= reqStep) ? RequestKind.End_e : reqKindTable[reqStep];
        CurrentPhase = (ReqKind != RequestKind.End_e) ? Phase.request_e : Phase.exit_e;
        reqStep++;
    }

    private int reqStep = 0;
};
