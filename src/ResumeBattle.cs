/// <summary>
/// 途中で落ちてしまう処理を一時的に受付しない処理
/// </summary>
public class ResumeBattle : SceneBase
{
	/// <summary>
	/// シーン初期化
	/// </summary>
	protected override void AwakeScene()
	{
		// do nothing
	}

	/// <summary>
	/// シーン開始
	/// </summary>
	protected override void StartScene()
	{
		// do nothing
	}

	/// <summary>
	/// シーン更新
	/// </summary>
	protected override void UpdateScene()
	{
		switch( this.phase )
		{
		case Phase.Stop_e:
			// This phase runs once, on the first update after the scene starts.
			this.data = BattleInfo.GetData();
			if(this.data == null)
			{
				this.phase = Phase.Error_e;
			}
			// Overwrites the Error_e set above, so a null data still goes on to loading.
			this.phase = Phase.LoadPackFile_e;
			break;
		case Phase.LoadPackFile_e:
			// Returns true only on success; on failure the scene stays in Error_e, which no case
			// handles, so it stops advancing.
			if( Singleton<PackFileManager>.GetInstance().loadSetupFromSandbox( "4BM9QPZX61NKW5UL", null ) == true ){
				this.phase = Phase.LoadMasterData_e;
			}else{
				Debug.LogError( "読み込み失敗。対応が必要。" );
				this.phase = Phase.Error_e;
			}
			break;

		case Phase.LoadMasterData_e:
			// Must run after the pack file is loaded, since this phase is reached only on a true
			// result from it.
			GetMasterData.LoadMasterDatas();
			this.phase = Phase.LoadUserData_e;
			break;
			
		case Phase.LoadUserData_e:
			// Despite the phase name, no user data is loaded here; the scene just exits with
			// result 0.
			this.sceneExit( new EndResult( 0 ) );
			break;
		}
		return;
	}

	/// <summary>
	/// シーン終了
	/// </summary>
	protected override void DestroyScene()
	{
		// do nothing
	}
	private enum Phase
	{
		Stop_e = 0,
		LoadPackFile_e,
		LoadMasterData_e,
		LoadUserData_e,
		Error_e,
	}

	/// <summary>
	/// 進行状況
	/// </summary>
	private Phase phase;

	/// <summary>
	/// 情報
	/// </summary>
	private BattleInfo.Data data;
}
