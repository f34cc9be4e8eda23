/*
 * Runs the pre-game tutorial summon scene on top of SummonTop. StartScene disables the UI, posts
 * the GetInitMonsterData request and builds a hidden monster-selection dialog. On success, the
 * response sets the tutorial's selected monster and partner list in SystemData and moves the phase
 * to StartSummon_e. startSummon then builds a one-entry local gacha result and starts the
 * show-time production; the result uses the first fixed tutorial ID unless the server supplied a
 * monster. initDispResult shows that monster together with the dialog. The right title button
 * either pages through results or fades out, after which the scene exits with Next.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ObneRix.DataStream.ServerData;
using ServerGacha = ObneRix.DataStream.ServerData.Gacha;

/// <summary>
/// ゲーム開始前ガチャ.
/// </summary>
public class GameFirstSummonTop : SummonTop
{
	#region クラス定義
	/// <summary>ゲーム最初に引けるガチャで引けるモンスター情報.</summary>
	private class InitMonsterDataInfo
	{
		/// <summary>モンスターID.</summary>
		public uint				monsterId; 
		/// <summary>レベル.</summary>
		public int				level 		= 1;
		/// <summary>使用スキルID.</summary>
		public int				skillIdUse	= -1;
		/// <summary>別のモンスター.</summary>
		public InitMonsterDataInfo[] addMonster;
		/// <summary>使用スキルのレベル.</summary>
		public int				skillLvUse	= 1;

		/// <summary>配列のインデックス.</summary>
		public enum AddMonsterIndex{
			monsterId_e = 0,/**<インデックス0：monsterId*/
			skillIdUse  = 1,/**<インデックス1：skillIdUse*/
		}
	}
	#endregion

	#region 定数
	/// <summary>
	/// ガチャで引くモンスター数.
	/// </summary>
	private const int GACHA_GET_NUM = 5;

	/// <summary>
	/// API名.
	/// </summary>
	private const string _apiName = "GetInitMonsterData";
	#endregion
	
	#region メンバ変数
	/// <summary>
	/// Holds the decoded server response. It stays null if the request has not succeeded or nothing
	/// was decoded, and startSummon then keeps the default ID.
	/// </summary>
	private GameFirstSummonTop.InitMonsterDataInfo initMonsterDataInfo;

	/// <summary>
	/// Created in setupUIMask during StartScene and destroyed in DestroyScene. initDispResult calls
	/// it without a null check.
	/// </summary>
	private GameFirstMonsterSelect dialogMonsterSelect = null;
	#endregion
	
	#region 定数
	//チュートリアルガチャの固定選出（デフォルトID)
	private static int[] TUTORIAL_MONSTER_ID = new int[5]
	{ 
		156, 34, 46, 124, 1
	};
	#endregion

	#region MonoBehaviourメソッド
	/// <summary>
	/// 初期化処理.
	/// </summary>
	protected override void AwakeScene()
	{
		// The packet component is attached in AwakeScene, so it exists before StartScene posts the
		// request.
		this.packet	= base.gameObject.AddComponent<PacketBase>() as PacketBase;
	}

	/// <summary>
	/// 開始処理.
	/// </summary>
	protected override void StartScene()
	{
		initTitleBar( "title_gacha", titleButtonDelegate, false ,false );

		// The UI stays disabled while the initial data request is pending.
		allUIEnabled( false );
		// Sets the phase to WaitGetSummonList_e and posts the request. Only a successful response
		// advances the phase.
		getInitMonsterDataList();
		// UIマスク作成
		setupUIMask();
	}

	/// <summary>
	/// 終了処理.
	/// </summary>
	protected override void DestroyScene()
	{
		// This is null only if the scene is destroyed before StartScene has built the dialog.
		if( dialogMonsterSelect != null )
		{
			dialogMonsterSelect.Destroy();
		}
		base.DestroyScene();
	}
	#endregion

	
	#region プロテクトメソッド
	/// <summary>
	/// Start saummon.
	/// </summary>
	protected override void startSummon()
	{
		allUIEnabled( false );
		
		_summonShowTimeFinish = false;
		
		this.selGachaInfo	= new GachaList.Info();
		
		// 固定モンスターID
		const uint gacha_num = 1;
		// The result is built locally rather than fetched. It has one entry, gachaNum 1, the first
		// tutorial default ID, level 1, no leader or use skill, and use-skill level 1.
		this._result = new ServerGacha.GachaResultList()
		{
			gachaNum	= gacha_num,
			gachaList	= new ServerGacha.GachaResult[]
			{
				new ServerGacha.GachaResult(){
					monsterId     = (uint)TUTORIAL_MONSTER_ID[0], 
					skillIdLeader = -1, 
					skillIdUse    = -1, 
					skillLvUse    = 1, 
					level         = 1
				}
			},
		};
		
		// When the server supplied data, only monsterId and skillIdUse are copied; level and
		// skillLvUse keep 1. Partner monsters from addMonster are not added to this result.
		if( initMonsterDataInfo != null )
		{
			_result.gachaList[0].monsterId		= initMonsterDataInfo.monsterId;
			_result.gachaList[0].skillIdUse		= initMonsterDataInfo.skillIdUse;
		}
		
		// dischargeNumber becomes 1, since the list holds a single entry.
		this.selGachaInfo.dischargeNumber	= (uint)this._result.gachaList.Length;
		
		//排出モンスター数、1体以下だったら１、それ以上だったら２
		this._gachaType = (_result.gachaNum <= 1)? SummonShowTime2.GachaType.RareGacha_e : SummonShowTime2.GachaType.RareGacha10_e;
		
		// 固定レアガチャ
		this._gachaType = SummonShowTime2.GachaType.RareGacha_e;
		
		// 画面フェード
		sceneSetFadeIn( 1.0f );

		// createShowTime starts the summon production, and the phase then waits for it.
		createShowTime();
		phase = Phase.WaitProduction_e;
	}

	/// <summary>
	/// Disps the result.
	/// </summary>
	protected override void initDispResult()
	{
		// Guards against a result that was never built; the phase is left unchanged.
		if( this._result == null || this._result.gachaList == null )
		{
			Debug.LogWarning( "Result is Null" );
			return;
		}
		
		// _resultPage indexes the result list. With the single local entry it stays 0.
		ServerGacha.GachaResult result = this._result.gachaList[this._resultPage];
		
		ModeQuestMenu.titleBar.SetButtonEnable  ( MenuTitleBar.Button.left_e, false );
		ModeQuestMenu.titleBar.SetButtonEnable  ( MenuTitleBar.Button.right_e,false );
		
		// Copies the result into a fresh UserMonsterData.Info before InitMonsterInfo runs. The
		// mstData field is read further down for the rarity icon.
		this.getMonsterInfo = new UserMonsterData.Info();
		this.getMonsterInfo.id            = result.id;
		this.getMonsterInfo.uid           = result.uid;
		this.getMonsterInfo.monsterId     = result.monsterId;
		this.getMonsterInfo.level         = result.level;
		this.getMonsterInfo.skillIdLeader = result.skillIdLeader;
		this.getMonsterInfo.skillIdUse    = result.skillIdUse   ;
		this.getMonsterInfo.skillLvUse    = result.skillLvUse   ;
		
		UserMonsterData.InitMonsterInfo( this.getMonsterInfo );
		
		//エフェクト追加確認
		int workIdx = MonsterDisplay.CheckAddEffect( this.getMonsterInfo );
		
		// The first display creates the MonsterDisplay sub-scene and hides the ticker, main menu
		// and user avatar. Later pages reuse that display and only swap its data.
		if( monsDisp == null )
		{
			ModeQuestMenu.ticker.   Hide = true;
			ModeQuestMenu.mainMenu. Hide = true;
			
			// モンスター表示
			monsDisp = this.entrySubScene<MonsterDisplay>( new MonsterDisplay.Param(
				// モンスター管理データ
				this.getMonsterInfo
				, true                                       // タッチ可能か
				, 0                                          // 表示タイプ
				, onInitMonsterDispCompleteDelegate				   // 初期化完了デリゲート
				, workIdx                                    // 追加エフェクトのIndex.
				, false                                      // 進化チェック.
				, 0                                          // 装備モンスター表示のタイプ.
				, false                                      // 縮小アニメ.
			));
			
			ModeQuestMenu.userStatus.AvatarEnabled = false;
		}else{
			monsDisp.SetUserMonsterDataInfo( this.getMonsterInfo );
		}
		
		//ガチャ結果SE
		SoundManager.PlaySE( SoundManager.SEID.gacha_result_e );
		
		//自動で使われたクリップドを、有料ポイントから差し引く（画面表示の為に退避）
		if( this.selGachaInfo.costType == 0 )
		{
			// costType 0 writes the result point to FreePoint; any other value writes it to
			// ClippedPaidPoint.
			UserData.FreePoint = this._result.point;
		}else{
			UserData.ClippedPaidPoint = this._result.point;
		}
		
		ModeQuestMenu.userStatus.Status = UserData.info;
		
		//ボタンスプライト設定
		switch( this._gachaType )
		{
		case SummonShowTime2.GachaType.FriendGacha_e:
			ModeQuestMenu.titleBar.SetButtonString( MenuTitleBar.Button.right_e, MenuTitleBar.Kind.next_e );
			break;
		// The right button is labelled Next for all three known gacha types.
		case SummonShowTime2.GachaType.RareGacha_e:
			ModeQuestMenu.titleBar.SetButtonString( MenuTitleBar.Button.right_e, MenuTitleBar.Kind.next_e );
			break;
		case SummonShowTime2.GachaType.RareGacha10_e:
			if( this._resultPage < this._result.gachaList.Length-1 )
			{
				ModeQuestMenu.titleBar.SetButtonString( MenuTitleBar.Button.right_e, MenuTitleBar.Kind.next_e );
			}else{
				ModeQuestMenu.titleBar.SetButtonString( MenuTitleBar.Button.right_e, MenuTitleBar.Kind.next_e );
			}
			break;
		default:
			Debug.LogError( "不明なガチャタイプ( " + _gachaType + " )を検出しました。" );
			Debug.Break();
			break;
		}
		
		//レア度表示
		this.setRarityIcon( getMonsterInfo.mstData.rare );
		
		//オーラ演出
		_bAuraEffect = false;
		monsDisp.ReqAuraEffect( false );
		// The selection dialog, hidden since setupUIMask, becomes visible with the result and
		// still shows the decided layout set there.
		dialogMonsterSelect.SetVisible(true);
		// 解像度調整
		setMultiAspect();
		phase = Phase.DispResult_e;
	}

	/// <summary>
	/// モンスター表示初期化完了デリゲート.
	/// </summary>
	public override void onInitMonsterDispCompleteDelegate()
	{
		// Available points depend on the type: free points for friend gacha, paid points for the
		// rare types. The right button is then enabled when point >= cost; for example, 5 points
		// against a cost of 5 enables it, and 4 disables it.
		uint point = 0;
		uint cost = selGachaInfo.cost;

		switch( _gachaType )
		{
		case SummonShowTime2.GachaType.FriendGacha_e :
			point = UserData.info.freePoint;
			break;
		case SummonShowTime2.GachaType.RareGacha_e :
			point = UserData.info.paidPoint;
			break;
		case SummonShowTime2.GachaType.RareGacha10_e :
			point = UserData.info.paidPoint;
			break;
		default :
			point = 0;
			Debug.LogError( "不明なガチャタイプ( " + _gachaType + " )を検出しました。" );
			Debug.Break();
			break;
		}

		//ボタン有効無効切り替え	
		switch( this._gachaType )
		{
		case SummonShowTime2.GachaType.FriendGacha_e:
			ModeQuestMenu.titleBar.SetButtonEnable( MenuTitleBar.Button.right_e, point >= cost ? true : false );
			break;
		case SummonShowTime2.GachaType.RareGacha_e:
			ModeQuestMenu.titleBar.SetButtonEnable( MenuTitleBar.Button.right_e, point >= cost ? true : false );
			break;
		case SummonShowTime2.GachaType.RareGacha10_e:
			// On a ten-pull page that is not the last, the button is always enabled so the player
			// can advance.
			if( this._resultPage < this._result.gachaList.Length-1 )
			{
				ModeQuestMenu.titleBar.SetButtonEnable( MenuTitleBar.Button.right_e, true );
			}else{
				ModeQuestMenu.titleBar.SetButtonEnable( MenuTitleBar.Button.right_e, point >= cost ? true : false );
			}
			break;
		default:
			Debug.LogError( "不明なガチャタイプ( " + _gachaType + " )を検出しました。" );
			Debug.Break();
			break;
		}
	}

	/// <summary>
	/// Handles title button.
	/// </summary>
	protected override bool titleButtonDelegate( MenuTitleBar.Button buttonSide )
	{
		bool retVal = false;
		
		switch( buttonSide )
		{
		case MenuTitleBar.Button.right_e:
			//レアリティ表示オフ
			this.hideRareStarAndStep();
			
			// Example with one result: _resultPage 0 is not below 0, so the press destroys the
			// monster display, hides both title buttons and fades out. With more results, it
			// advances one page and redraws.
			if( this._resultPage < this._result.gachaList.Length-1 )
			{
				this._resultPage++;
				initDispResult();
			}else{
				//モンスターの表示、結果表示の破棄
				if( monsDisp != null )
				{
					UnityEngine.Object.Destroy( monsDisp.gameObject );
					monsDisp = null;
				}
				ModeQuestMenu.titleBar.SetButtonEnable ( MenuTitleBar.Button.left_e, false );
				ModeQuestMenu.titleBar.SetButtonVisible( MenuTitleBar.Button.left_e, false );
				
				ModeQuestMenu.titleBar.SetButtonEnable ( MenuTitleBar.Button.right_e, false );
				ModeQuestMenu.titleBar.SetButtonVisible( MenuTitleBar.Button.right_e, false );
				
				sceneSetFadeOut( 1.0f );
				// Once the fade ends, processingAfterFading exits the scene with Next.
				phase = Phase.FadeOut_e;
			}
			
			retVal = true;
			break;
		default:
			Debug.LogError( "不明なタイトルボタンタイプ( " + buttonSide + " )を検出しました。" );
			break;
		}
		
		return retVal;
	}
	
	/// <summary>
	/// フェード処理後の次処理.
	/// </summary>
	protected override void processingAfterFading()
	{
		
		sceneExit( new SceneBase.EndResult( ModeQuestMenu.EndResult.Next ) );
	}
	#endregion

	#region イベントハンドラ
	/// <summary>
	/// Summons the delegate.
	/// </summary>
	/// <param name="instance">Instance.</param>
	/// <param name="key">Key.</param>
	/// <param name="buttonIdx">Button index.</param>
	private void	summonDelegate		( DialogBoxBase instance, string key, int buttonIdx )
	{
		// Exits with Next, the same end result used after the fade-out.
		sceneExit( new SceneBase.EndResult(ModeQuestMenu.EndResult.Next) );
	}
	#endregion

	#region 通信
	/// <summary>
	/// 初期モンスターデータリスト取得.
	/// </summary>
	private void getInitMonsterDataList()
	{
		// The phase stays WaitGetSummonList_e until a successful response. The raw-string Delegate
		// is set and DelegateResult is cleared.
		this.phase = Phase.WaitGetSummonList_e;
		this.packet.Delegate       = getInitMonsterDataListDelegate;
		this.packet.DelegateResult = null;
		this.packet.InitPacket();
		this.packet.post( _apiName, false, false, null, false );
		
		// The server-access state entered here is left at the start of the response handler.
		this.sceneEnterServerAccess();

	}
	
	/// <summary>
	/// モンスターリスト取得APIのレスポンス.
	/// </summary>
	/// <param name="resultCode">Response code.</param>
	/// <param name="result_data">Result.</param>
	private void	getInitMonsterDataListDelegate( PacketBase.Result resultCode, string result_data )
	{
		this.sceneExitServerAccess();
		switch( resultCode )
		{
		case PacketBase.Result.success_e:
			// 初期モンスター取得中状態へ.
			phase = Phase.StartSummon_e;
			// 初期モンスターデータ取得
			initMonsterDataInfo			= packet.Server.JsonDecode<InitMonsterDataInfo>( result_data );
			// 取得モンスターを選択モンスターと同じにする
			if(		initMonsterDataInfo != null )
			{
				SystemData.TutorialInfo info   = SystemData.Tutorial;
				// The selected monster becomes the server monster. The partner list starts with it
				// and appends each addMonster ID in order, so main 10 with additions 20 and 30
				// gives [10, 20, 30].
				info.selectMonsterId = (int)initMonsterDataInfo.monsterId;
				// 仲間モンスター追加.
				List<int> newIdList = new List<int>();
				// 初期取得モンスター追加.
				newIdList.Add( (int)initMonsterDataInfo.monsterId );
				// 追加取得モンスター追加.
				if(		initMonsterDataInfo.addMonster != null
				   &&	initMonsterDataInfo.addMonster.Length > 0
				   )
				{
					// 追加取得モンスター追加.
					foreach( InitMonsterDataInfo monster in initMonsterDataInfo.addMonster )
					{
						newIdList.Add( (int)monster.monsterId );
					}
				}
				
				// 追加.
				info.partnerMonsterIdList = newIdList;
				// 再保存.
				SystemData.Tutorial = info;
			}
			
			break;
		default:
			// Any other result opens the network error sub-scene and leaves the phase unchanged.
			this.entrySubScene<NetworkErrorHandler>( this.packet );
			break;
		}
	}

	/// <summary>
	/// UIマスクセットアップ.
	/// </summary>
	private void setupUIMask()
	{
		// モンスター選択初期化.
		dialogMonsterSelect = new GameFirstMonsterSelect();
		// GameObjectを取得
		GameObject model = SceneBase._resMng.CreateObject( "Prefabs/UI/", "Tutorial_Monster_Select" );
		// GameObjectを設定
		dialogMonsterSelect.SetPrefab( model );
		
		// UIレイヤーに設定.
		sceneAddObject( _uiTrs.gameObject, dialogMonsterSelect.Model );
		// レイヤ設定
		sceneSetLayer( dialogMonsterSelect.Model, 8 );
		
		// 初期化パーツ作成.
		dialogMonsterSelect.Init( null );
		
		// 解像度設定:文言が少し上がる現象の対処.
		SceneBase._screen.setMultiAspectTop( model );
		
		// ガチャ結果を表示するまで非表示設定.
		dialogMonsterSelect.SetVisible(false);
		// サブパーツを非表示
		dialogMonsterSelect.setVisibleSubParts( false );
		
		// タグメッセージの変更.
		dialogMonsterSelect.SetTagText( "GameFirstSummonTopMask" );
	}
	#endregion
}
