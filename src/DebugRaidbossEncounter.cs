/**
 *	@brief  レイドボス遭遇シーン
 */
public class DebugRaidBossEncounter : RaidbossEncounter
{
	//----------変数----------
	private	bool			isLoaded	= false;			//!< ロード完了フラグ
	/// <summary>
	/// Created on the first pass through DebugSelectModel_e and reused after that by showing or
	/// hiding it; DestroyScene destroys it.
	/// </summary>
	private	UnityEngine.GameObject	dialog		= null;				//!< ダイアログ
	private	GUIManager		guiMng		= null;				//!< GUIマネージャ
	private	UIAtlas			atlas		= null;				//!< テクスチャ
	private	UISlicedSprite	bg		= null;				//!< 背景
	/// <summary>
	/// Four single-digit labels. Index 0 holds the ones digit, index 3 the thousands digit.
	/// </summary>
	private	UILabel[]		idLabel		= null;				//!< IDラベル
	private	UILabel			monsName	= null;				//!< モンスター名ラベル

	//----------関数----------
	/**
	 *	コンストラクタ
	 */
	public DebugRaidBossEncounter()
	{
	}

	/**
	 *	初期化をします
	 */
	protected override void AwakeScene()
	{
		base.gameObject.layer		= 9;	//レイヤーを変更しとく

		//初期フェーズ
		phase	= Phase.LoadBG_e;
	}

	/// <summary>
	/// Every later step can read transitionParam without a null check, because a missing one is
	/// replaced by Param(null, null). The monster, event type and background fall back to 0, None
	/// and null unless raid info is present.
	/// </summary>
	protected override void StartScene()
	{
		//遷移前の情報がある場合は貰う
		transitionParam		= this.getIO<Param>();
		if( transitionParam == null )
		{
			//レイド情報が無い場合は適当に作成する
			transitionParam	= new Param(
				null, 
				null
			);
		}

		//デフォルト値を設定しておく
		paramMonsterId	= 0; 
		paramEventType	= ObneRix.Event.EventType.None;
		paramBGId	= null;

		//レイド情報が存在する場合は値を取得する
		if( transitionParam.checkRaidEventInfo != null)
		{
			//モンスター情報
			if( transitionParam.checkRaidEventInfo.raidBossList != null)
			{
				// Only the first entry of raidBossList supplies the monster ID.
				ObneRix.Event.Raid.RaidBossInfo raidBossInfo	= transitionParam.checkRaidEventInfo.raidBossList[0];
				if( raidBossInfo != null)
				{
					paramMonsterId		= raidBossInfo.monsterId;
				}
			}
			//イベントタイプ ※現状はレイド戦のみ対応なので固定
			paramEventType	= (ObneRix.Event.EventType)transitionParam.checkRaidEventInfo.eventType;
			//背景名 ※文字列型で連想配列でもIOでもない
			paramBGId		= transitionParam.checkRaidEventInfo.bgId;
		}


		//使用するテクスチャを先にロードしておく
		atlas				= Singleton<ResourceManager>.GetInstance().LoadAtlas( "DebugTex01");
		// CreateDialog uses guiMng and atlas, so both must be set here before UpdateScene first
		// reaches DebugSelectModel_e.
		guiMng				= Singleton<GUIManager>.GetInstance();

		//動作確認用にサイドバーを非表示にしておく
		sideBar				= SceneBase._uiSysRoot.transform.Find( "Outside");
		// The sidebar is hidden only while this scene runs; DestroyScene switches it back on.
		if( sideBar != null)
		{
			VersionUtility.SetActive( sideBar.gameObject, false);
		}
	}

	/// <summary>
	/// Left empty so that no telop resource is loaded when the base load sequence runs.
	/// </summary>
	protected override void LoadOther_Telop(){ /* レイドボス確認用なので読み込みなし */ }

	/**
	 *	更新をします
	 */
	protected override void UpdateScene()
	{
		//フェーズ更新前を記録しておく(更新後の処理で利用したいので)
		Phase	oldPhase	= phase;
		// The base class may change phase here, so the switch below tests the phase from before
		// the update. Each branch can then compare it with phase to tell what the base class just
		// moved to.
		base.UpdateScene();

		switch( oldPhase ){
		// Reached from the decide buttons, which start a 2-second black fade. The next phase is
		// held back until that fade has finished.
		case Phase.DebugInitFadeOut_e:
			//デシジョンボタンを押した際に行う、フェードアウト/カット後の初期化シーケンス残り
			if( !sceneIsBlackFadeEnd())
			{
				break;
			}

			//フェードが完了したらモデルロードシーケンスに移行
			phase	= Phase.LoadModel_e;
			break;

		//モンスターIDを決定した場合のフェーズ遷移前に行う処理が残っている
		case Phase.DebugSelectModel_e:

			// The first visit builds the dialog from paramMonsterId, with 0 shown as 1. Later
			// visits only make it visible again, so the ID picked last time is kept.
			if( dialog == null){
				CreateDialog( paramMonsterId);
			}else{
				SetVisibleDialog( true);
			}

			//シーンを停止しておく
			scenePause();

			break;


        //IDをキャンセルしてページ移項移行する前に行う処理
        case Phase.FadeOutWait_e:
			// Each frame, returns here until the black fade ends. After that it resets the
			// encounter so a new monster can be picked: instant fade-in, model destroyed, dialog
			// shown.
			if( !sceneIsBlackFadeEnd())
			{
				//フェードが完了してから次の処理を行う
				break;
			}

			//モデル選定に戻り、モデルの破棄等を行う
			phase	= Phase.DebugSelectModel_e;
			setBlackFadeIn( 0.0f);
			DestroyModel();
			SetVisibleDialog( true);

			//テロップアニメーションを戻しておく
			telopAnim[ telopAnim.clip.name].time	= 0.0f;
			telopAnim.Sample();
			telopAnim.Stop();

			//テロップ本体の破棄
			if( null != telop)
			{
				Destroy( telop);
				telop	= null;
			}

			//リザルト本体の破棄
			if( null != resultObj)
			{
				Destroy( resultObj);
				resultObj	= null;
			}

			//カメラモーションを戻しておく
			cam.PlayEndFrame();

			//レイド出現演出用のパーティクルを戻しておく
			encountPos.PlayEndFrame();

			//BGMを止める
			SoundManager.StopBGM();

			break;

		// These phases need no work beyond what the base update already did.
		case Phase.WaitDialog_e:
			break;

        case Phase.Exit_e:
			break;


		// Acts only once isLoaded is set, and only when the base update has just moved to
		// LoadBG_e. On the first load cycle isLoaded is still false, so this setup runs only on
		// later cycles that start after a monster is chosen.
		case Phase.LoadModelWait_e:
			//背景3Dのロードが完了するまで
			//モデル用座標軸の変更
			if( phase == Phase.LoadBG_e && isLoaded){
		
				//モンスター情報が無い場合は飛ばす
				if( null == monster)
				{
					// If no monster model exists, the shadow and particle setup below is skipped
					// and the scene goes straight to fade-in.
					phase	= Phase.FadeIn_e;
					break;
				}

				//モンスターデータ
				MonsterData.Info monData	= MonsterData.GetMonster(paramMonsterId);

				//影の設定をそのモンスターのスケルトンで再計算する
				shadow.Target	= monster;
				// The shadow is pointed at the new monster and re-clung to its skeleton when that
				// monster and skeleton call for it.
				if( shadow.IsClingFlg( monster.ID, monster.SkelID))
				{
					shadow.ChangeCling( EffectPlayer.State.Cling_e, monster, monster.ID, monster.SkelID);
				}

				if( monData != null)
				{
					//登場パーティクルのためスケーリング調整
					swConf.DefaltScale	= (swConf.GetSize( monster.SkelID) * monData.scale);
				}
				//発生パーティクルがある場合は鳴らしておく
				swConf.Play();

				SetModelScale();
				SetModelPosition();
				
				phase	= Phase.FadeIn_e;
			}
			break;

		// Marks the first full load as done and sends the scene to monster selection instead of
		// letting it continue into fade-in.
		case Phase.LoadOhter_e:
			//メイン以外のロードが完了するまで
			if( phase == Phase.FadeIn_e){
				isLoaded	= true;
				phase	= Phase.DebugSelectModel_e;
			}
			break;
		}
	}
    /**
     * 終了処理
     */
    protected override void DestroyScene()
    {
		//サイドバーを可視化する	※EXITで呼ばれなかった場合はここでやる
		if( sideBar != null)
		{
			// Restores the sidebar that StartScene hid, then clears the effect objects and the
			// dialog.
			VersionUtility.SetActive( sideBar.gameObject, true);
		}

        //各演出に関するオブジェクトを破棄する
        Cleaning();


		if( dialog != null){
			//ダイアログ破棄
			Destroy( dialog);
		}		
    }

	//----------エリア：UI設定系関数----------
	/**
	 *	ID番号を場所毎に割り振る
	 */
	private void SetIDNumber( uint tmp)
	{
		// Writes the ID one digit per label, lowest digit first. For example 1234 gives "4", "3",
		// "2", "1" in labels 0 to 3; digits beyond the fourth are not shown. The name label shows
		// "なし" when the ID has no monster data.
		uint id	= tmp;
		for( int i = 0; i < idLabel.Length; i++)
		{
			//１桁落とした値をもらう
			idLabel[i].text	= (id%10).ToString();
			id	/=10;
		}

		MonsterData.Info monData	= MonsterData.GetMonster( tmp);
		if( monData != null)
		{
			monsName.text	= monData.Name;
		}else{
			monsName.text	= "なし";
		}
	}

	/**
	 *	モンスターIDの情報を付与
	 */
	private void SetIDValue( uint id)
	{
		//0でない場合はセットしておく
		if( 0 < id)
		{
			// An ID of 0 is replaced by 1, so the dialog never starts at 0.
			paramMonsterId	= id;
		}else{
			paramMonsterId	= 1;
		}
		SetIDNumber( paramMonsterId);
	}

	/**
	 *	ダイアログの有効性を調整する
	 */
	private void SetVisibleDialog( bool flg)
	{
		VersionUtility.SetActive( dialog.gameObject, flg);
	}

	//----------エリア：ボタン系関数----------
	/**
	 *	仮ID上げコールバック
	 */
	private void TouchIDUp( UnityEngine.GameObject obj)
	{
		//切り捨てた後の桁数が何桁かを調べる
		int number	= int.Parse(  obj.name.Substring( "IDUp".Length));
		// The digit position comes from the button name after "IDUp", and the step is 10 to that
		// power. For example "IDUp2" gives a step of 100. A result of 10000 or more is clamped to
		// 9999, so 9950 + 100 becomes 9999.
		uint add		= 1;
		for( int i = 0; i < number; i++)
		{
			add	*= 10;
		}
		paramMonsterId	+= add;

		//4桁以上は上げれない
		if( 10000 <= paramMonsterId)
		{
			paramMonsterId	= 9999;
		}

		//数値を再セットする
		SetIDNumber( paramMonsterId);
	}

	/**
	 *	仮ID下げコールバック
	 */
	private void TouchIDDown( UnityEngine.GameObject obj)
	{
		//切り捨てた後の桁数が何桁かを調べる
		int number	= int.Parse(  obj.name.Substring( "IDDown".Length));
		// As with TouchIDUp, "IDDown1" gives a step of 10.
		uint add		= 1;
		for( int i = 0; i < number; i++)
		{
			add	*= 10;
		}

		// An ID that would drop to 0 or below becomes 1, so 100 minus a step of 100 gives 1, while
		// 150 minus 100 gives 50.
		if( paramMonsterId <= add)
		{
			paramMonsterId	= 1;
		}else{
			paramMonsterId	-= add;
		}

		//数値を再セットする
		SetIDNumber( paramMonsterId);
	}

	//決定ボタン(レイド)のコールバック
	private void DecideMonID_Raid()
	{
		//シーンを進行させておく
		sceneResume();

		//フェードアウトを開始しておく
		setBlackFadeOut( 2.0f);

		//ダイアログ削除
		SetVisibleDialog( false);

		//レイド戦の設定をしておく
		paramEventType	= ObneRix.Event.EventType.Raid;

		//エントリーしているイベント情報の書き換えも行ってしまう
		loadTelop();

		//フェージングに移行
		phase	= Phase.DebugInitFadeOut_e;
	}

	//決定ボタン(ポイント)のコールバック
	private void DecideMonID_Point()
	{
		//シーンを進行させておく
		sceneResume();

		//フェードアウトを開始しておく
		setBlackFadeOut( 2.0f);

		//ダイアログ削除
		SetVisibleDialog( false);

		//ポイント戦の設定をしておく
		paramEventType	= ObneRix.Event.EventType.Point;

		//エントリーしているイベント情報の書き換えも行ってしまう
		loadTelop();

		//フェージングに移行
		phase	= Phase.DebugInitFadeOut_e;
	}

	/// <summary>
	/// Resumes the scene paused in DebugSelectModel_e so that the base update can process Exit_e.
	/// </summary>
	private void ExitDebug()
	{
		//シーンを進行させておく
		sceneResume();

		//終了に移行
		phase	= Phase.Exit_e;
	}


	//----------エリア：ダイアログ系関数----------
	/**
	 *	ID決定用ダイアログ生成
	 */
	private void CreateDialog( uint id)
	{
		// The background, buttons and labels all sit under this root object. SetIDValue runs last
		// because it writes into the labels that CreateLabel makes.
		dialog	= guiMng.CreateObject( "MonsterDialog", SceneBase._nguiTop);
		bg		= guiMng.CreateSprite<UISlicedSprite>(
			"DialogBack",
			dialog,
			atlas,
			"Background",
			new UnityEngine.Vector3( 0.0f, 0.0f, 50),
			UIWidget.Pivot.Center);
		bg.depth			= -1;
		bg.transform.localPosition	= new UnityEngine.Vector3( 0, -110, 50);
		bg.transform.localScale		= new UnityEngine.Vector3( 450, 460, 1);

		CreateButton();
		CreateLabel();
		SetIDValue( id);
	}

	/**
	 *	ラベル生成
	 */
	private void CreateLabel()
	{
		//IDラベル
		idLabel	= new UILabel[4];
		for( int i = 0; i < idLabel.Length; i++)
		{
			// The x position 120 - i*90 puts label 0 (the ones digit) on the right; i = 3 gives x
			// = -150.
			idLabel[i]	= guiMng.CreateLabel(
				"DialogID" + i.ToString(),
				dialog,
				new UnityEngine.Vector3( 120 - i *90, -45, 5),
				"0",
				UIWidget.Pivot.TopLeft);
			idLabel[i].transform.localScale	= new UnityEngine.Vector3( 48, 48, 1);
		}
		//モンスター表記
		guiMng.CreateLabel(
			"MonsterID",
			dialog,
			new UnityEngine.Vector3( 0, 65, 5),
			"モンスターID",
			UIWidget.Pivot.Center);

		//モンスター表記
		monsName	= guiMng.CreateLabel(
			"MonsterName",
			dialog,
			new UnityEngine.Vector3( 0, -185, 5),
			string.Empty,
			UIWidget.Pivot.Center);
		monsName.transform.localScale	= new UnityEngine.Vector3( 29, 29, 1);
	}

	/**
	 *	各ボタン生成
	 */
	private void CreateButton()
	{
		//==== ID上下ボタン ====
		UnityEngine.GameObject obj;
		// Button i is named IDUp{i} or IDDown{i}, and its number is parsed back as the digit
		// position. Its x position, 110 - i*90, lines it up with digit label i. Callbacks are
		// bound by method name, so renaming a handler breaks its button.
		for( int i = 0; i < 4; i++)
		{
			//上ボタン
			obj	= guiMng.CreateButton(
				"IDUp" + i.ToString(),
				dialog,
				gameObject,
				"TouchIDUp",
				atlas,
				"btn05",
				"btn07",
				string.Empty);
			obj.transform.localPosition	= new UnityEngine.Vector3( 110 -i *90, 0.0f, 5.0f);
			obj.transform.localScale	= new UnityEngine.Vector3( 0.8f, 0.8f, 0.8f);

			obj	= guiMng.CreateButton(
				"IDDown" + i.ToString(),
				dialog,
				gameObject,
				"TouchIDDown",
				atlas,
				"btn06",
				"btn08",
				string.Empty);
			obj.transform.localPosition	= new UnityEngine.Vector3( 110 -i *90, -100, 5.0f);
			obj.transform.localScale	= new UnityEngine.Vector3( 0.8f, 0.8f, 0.8f);
		}

		//==== 決定ボタン ====
		//決定ボタン(レイド戦)
		obj	= guiMng.CreateButton(
			"DecideBtn_Raid",
			dialog,
			gameObject,
			"DecideMonID_Raid",
			atlas,
			"btn03",
			"btn04",
			string.Empty);
		obj.transform.localPosition	= new UnityEngine.Vector3( -200, -250, 10);
		//ボタン表記
		guiMng.CreateLabel(
			"DicideTxt",
			dialog,
			new UnityEngine.Vector3( -175, -260, 5),
			"レイド",
			UIWidget.Pivot.TopLeft);

		//決定ボタン(ポイント戦)
		obj	= guiMng.CreateButton(
			"DecideBtn_Point",
			dialog,
			gameObject,
			"DecideMonID_Point",
			atlas,
			"btn03",
			"btn04",
			string.Empty);
		obj.transform.localPosition	= new UnityEngine.Vector3( -50, -250, 10);
		//ボタン表記
		guiMng.CreateLabel(
			"DicideTxt",
			dialog,
			new UnityEngine.Vector3( -34, -260, 5),
			"ポイント",
			UIWidget.Pivot.TopLeft);

		//終了ボタン
		obj	= guiMng.CreateButton(
			"ExitBtn",
			dialog,
			gameObject,
			"ExitDebug",
			atlas,
			"btn03",
			"btn04",
			string.Empty);
		obj.transform.localPosition	= new UnityEngine.Vector3( 90, -250, 10);
		//ボタン表記
		guiMng.CreateLabel(
			"ExitTxt",
			dialog,
			new UnityEngine.Vector3( 125, -260, 5),
			"終了",
			UIWidget.Pivot.TopLeft);
	}
}
