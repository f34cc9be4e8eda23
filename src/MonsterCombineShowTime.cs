/*
 * Runs the monster synthesis presentation as a state machine that UpdateScene steps once per
 * frame. It loads the target monster model and builds hidden icon frames for the material
 * monsters. It zooms the model down while the icons are laid out around it, then lets a
 * CombineAnimation spiral the icons inward while the model pulses once per absorbed icon. After
 * that it plays a prepared effect, fades to white, exits and calls the finish delegate, and a
 * touch or DefaultCancel jumps straight to the fade. _modelZoom is shared by the zoom and pulse
 * steps, and _isExpantion hands each absorbed icon from IconAnimation to ModelExpantion.
 */
using UnityEngine;



//-------------------------------------------------
// モンスター合成演出クラス
//-------------------------------------------------
public class MonsterCombineShowTime : SceneBase
{
	public delegate void OnFinish();					//!< シーン終了デリゲート
	public delegate void OnInitScean();					//!< シーン初期化デリゲート
	
	//-------------------------------------------------
	// 引数管理用構造体
	//-------------------------------------------------
	public class Param
	{
		//-------------------------------------------------
		// コンストラクタ
		//-------------------------------------------------
		public Param(UserMonsterData.Info monsTo, UserMonsterData.Info[] monsFrom,OnInitScean method = null)
		{
			//関して引数の値をセット
			_monsTo = monsTo;
			_monsFrom = monsFrom;
			_delegateInitScean = method;
		}
		
		/// <summary>
		/// The length of _monsFrom sets how many icons are built and animated. _delegateInitScean
		/// may be null, in which case it is skipped.
		/// </summary>
		public UserMonsterData.Info _monsTo;							//!< 合成先モンスターデータ
		public UserMonsterData.Info[] _monsFrom;						//!< 合成素材モンスターデータ
		public OnInitScean		_delegateInitScean;						//!< シーン初期化デリゲートオブジェクト
	}
	
	
	
	//-------------------------------------------------
	// フェーズ管理用列挙型
	//-------------------------------------------------
	private enum Phase
	{
		/// <summary>
		/// Phases mostly advance with _phase++, so the member order here is the run order, and
		/// inserting or reordering members changes which phase follows which. WaitLoadModel_e jumps
		/// straight to LoadIcon_e, so the two motion phases are never entered.
		/// </summary>
		InitScean_e = 0,			//!< シーン初期化
		LoadModel_e,				//!< 合成先モンスターロード
		WaitLoadModel_e,			//!< 合成先モンスターロード完了待ち
		LoadMotion_e,				//!< モーションロード（未使用）
		WaitLoadMotion_e,			//!< モーションロード待ち（未使用）
		LoadIcon_e,					//!< 合成素材モンスターアイコンロード　
		WaitLoadIcon_e,				//!< 合成素材モンスターアイコンロード完了待ち
		MakeScene_e,				//!< シーン初期化
		EmissionSetup_e,			//!< エフェクトプレハブ生成
		CameraZoomSetup_e,			//!< カメラズーム（エフェクト用）初期化
		CameraZoom_e,				//!< カメラズーム（エフェクト用）
		Absorption_e,				//!< 素材アイコン吸い込みパフォーマンス
		Expantion_e,				//!< 合成先モンスターアイメージ拡大
		Emission_e,					//!< エフェクト再生
		FadeWhiteOut_e,				//!< ホワイトフェードアウト
		Exit_e						//!< 終了
	};
	
	
	
	//-------------------------------------------------
	// エフェクトパス
	//-------------------------------------------------
	private const string COMBINE_EFFECT_PATH = "test_Effects/Cmn/Prefabs/Particle/";
	
	
	
	Phase 				_phase;						//!< フェーズ
	UserMonsterData.Info _monsTo;					//!< 合成先モンスターデータ
	GameObject		_root;							//!< ＵＩシステムルート
	GameObject		_parentObj;						//!< 素材モンスターアイコン用パレントオブジェクト
	GameObject		_model;							//!< モデルオブジェクト
	MonsterObjectBase			_monsterScript;		//!< モンスタースクリプト
	float			_baseScale;						//!< 元のスケール
	float			_waitTime;						//!< 終了待ちタイム
	
	Vector3			_modelZoomOriginal;				//!< 元のスケール
	Vector3			_modelZoom;						//!< 現在のスケール
	/// <summary>
	/// _modelZoomFlap marks the end of the first shrink and _modelZoomFlap2 the end of the regrow
	/// in ObjectFirstAnimation. Together they pick grow or shrink each frame.
	/// </summary>
	bool			_modelZoomFlap;					//!< ズーム倍率スケール増減制御フラグ
	bool			_modelZoomFlap2;				//!< ズーム倍率スケール増減制御フラグ２
	/// <summary>
	/// _isExpantion is set by IconAnimation when an icon is absorbed and cleared by ModelExpantion
	/// when its pulse ends. _isExpantionFlap switches that pulse from growing to shrinking.
	/// </summary>
	bool			_isExpantion;					//!< 拡大ズーム
	bool			_isExpantionFlap;				//!< 拡大ズーム制御フラグ
	
	/// <summary>
	/// Default zoom speed and first scale. SetZoomModelInfo can replace both before
	/// CameraZoomSetup_e reads them.
	/// </summary>
	float 			_modelZoomSpeed = 1.0f;			//!< ズーム倍速
	float			_modelFirstScale = 2.0f;		//!< 素材モンスターが吸い込まれる前に拡大されるスケール
	float			_expantionScale = 1.1f;			//!< 素材モンスターが吸い込まれると次にモンスターが拡大される際のスケール
	/// <summary>
	/// Current pulse target, toggled between _expantionScale while growing and 1 while shrinking.
	/// </summary>
	float			_calcExpantionScale = 1.0f;		//!< 演算用スケール
	
	GameObject		_modelOMino;					//!< 台座
	bool			_iconMoveEnd;					//!< アイコン移動終了したかどうか
	
	Camera			_camera;						//!< カメラ
	float			_distanceCamera;				//!< エフェクト用カメラとモンスターとの距離
	
	Shader			_normalShader;					//!< 通常モデルシェーダー
	Shader			_transShader;					//!< 透過モデルシェーダー
	
	Color			_color;							//!< 色
	readonly float 	_fadeInTime = 0.25f;			//!< フェードイン時間
	/// <summary>
	/// Elapsed time of the fade driven by fadeProc; reset by initScene and by Exit.
	/// </summary>
	float			_fadeTime;						//!< 現在のフェードタイム
	Vector3			_statOffset;					//!< 偏差値差分値
	
	protected OnFinish		_delegateFinish;		//!< シーン終了デリゲートオブジェクト
	/// <summary>
	/// Timer for Emission_e. It is zeroed in MakeScene_e and preset to 0.3 on skip, so the fade
	/// starts on the first Emission_e frame.
	/// </summary>
	float fItsShowTime =0;							//!< マイフレーム表示時間
	//-------------------------------------------------
	// 素材モンスターアイコンリスト
	//-------------------------------------------------
	MonsterFrame[]			_frame;					//!< モンスターフレーム配列
	CombineAnimation		_CombineAnimation;		//!< 合成アニメーション
	UserMonsterData.Info[] 			_iconInfo;				//!< アイコン情報配列
	
	
	GameObject	_objTapToSkip;						//!< TapToSkipボタンオブジェクト
	EffectPlayer _effectPlayer;						//!< エフェクト再生用スクリプト
	Color _ModelColor;								//!< モデル色
	GameObject _backScreen;							//!< 背景

	
	/// <summary>
	/// Latched: once set by a touch or by DefaultCancel, it stays true.
	/// </summary>
	protected bool	_skip = false;					//!< 演出をスキップするかどうか
	
	
	//-------------------------------------------------
	// エフェクト終了リセット関数
	//-------------------------------------------------
	public void Exit()
	{
		// Switches to the transparent shader and jumps directly to Exit_e, bypassing the fade
		// phases. _fadeTime is zeroed so a later fadeProc starts from the beginning.
		_monsterScript.SetShader(_transShader);
		_fadeTime = 0.0f;
		_phase = Phase.Exit_e;
	}
	
	
	//-------------------------------------------------
	// シーン初回処理
	//-------------------------------------------------
	protected override void AwakeScene()
	{
		//-------------------------------------------------
  // エフェクト再生カメラプレハブを生成、セットアップ
  //-------------------------------------------------
		GameObject work = _resMng.CreateObject("Prefabs/Camera/", "MonsterCombineDisplayCamera");
		_camera = work.GetComponent<Camera>();
		_camera.transform.parent = gameObject.transform;
		
		// The outline shader is applied while the model is built and faded in; the transparent one
		// is applied by Exit.
		_normalShader = Shader.Find("Mobile/solmelix/Character/Outline Add All Color");
		_transShader = Shader.Find("Mobile/solmelix/Character/Outline Transparent");
	}

	//-------------------------------------------------
	// ダウンロードしたアイコン情報のセットアップ
	//-------------------------------------------------
	public void downloadIconSetup()
	{
		// Copies each entry of _monsFrom into _iconInfo; its length becomes the icon count for
		// CombineAnimation and for the frames.
		var argument = getIO<Param>();
		_iconInfo = new UserMonsterData.Info[argument._monsFrom.Length];
		for (int i = 0; i < _iconInfo.Length; i++) {
			_iconInfo[i] = argument._monsFrom[i];
		}
	}

	//-------------------------------------------------
	// アイコンフレームオブジェクトセットアップ
	//-------------------------------------------------
	public void createIconObject()
	{
		
		// Parent of every icon frame under _root, which createBackScreen sets during StartScene.
		_parentObj = new GameObject();
		_parentObj.name = "IconParent";
		sceneAddObject(_root, _parentObj);
		sceneSetLayer(_parentObj, (int)GUIManager.Layers.monster);
		_parentObj.transform.localScale = new Vector3(1,1,1);
		
		_frame = new MonsterFrame[_iconInfo.Length];
		var guiManager = Singleton<GUIManager>.GetInstance();
		for(int i=0; i<_iconInfo.Length; ++i)
		{
			_frame[i] = guiManager.CreateMonsterFrame<MonsterFrame>(_parentObj.gameObject.transform);
			
			//-------------------------------------------------
			// UIPanelのbaseClipping対策でダミーで入れる
			//-------------------------------------------------
			_frame[i].gameObject.AddComponent<UIPanel>();
			
			_frame[i].Info = _iconInfo[i];
			// Frames start hidden; ObjectFirstAnimation shows them once they have a position on
			// the ring.
			VersionUtility.SetActive(_frame[i].transform.gameObject, false);
			_frame[i].MonsterBack = false;
		}
		
	}
	
	
	
	//-------------------------------------------------
	// TapToSkipボタンオブジェクト
	//-------------------------------------------------
	protected void craeteTapToSkipObject()
	{
		GameObject work = _resMng.CreateObject("Prefabs/UI/", "TapToSkip");
		
		// The prefab's own local position and scale are read before sceneAddObject and written
		// back after it, so those are the values the button ends up with.
		Vector3 pos = work.transform.localPosition;
		Vector3 scale = work.transform.localScale;
		
		sceneAddObject(_uiSysRoot, work);
		sceneSetLayer(work, (int)GUIManager.Layers.monster);
		work.transform.localPosition = pos;
		work.transform.localScale = scale;
		
		_objTapToSkip = work;
	}
	
	
	//-------------------------------------------------
	// シーン開始時の処理
	//-------------------------------------------------
	protected override void StartScene()
	{
		//シーン引数取得
		var argument = getIO<Param>();
		setWhiteFadeIn(0.0f);
		_monsTo = argument._monsTo;
		//-------------------------------------------------
		// 背景作成
		//-------------------------------------------------
		createBackScreen();
	}
	
	//-------------------------------------------------
	// シーン処理毎フレームアップデート処理
	//-------------------------------------------------
	protected override void UpdateScene()
	{
		
		switch(_phase)
		{
			
		//-------------------------------------------------
  // 呼び出し側のシーンからコールバック（色々表示させるとか、ＳＥを鳴らすなどが出来る）
  //-------------------------------------------------
		case Phase.InitScean_e:
		{
			// The caller's init callback runs once, since the phase advances right after it.
			Param argument = getIO<Param>();
			if(argument._delegateInitScean != null)
				argument._delegateInitScean();
			_phase++;
		}
			break;
			
		//-------------------------------------------------
  // モデルプレハブ生成、ロード開始
  //-------------------------------------------------
		case Phase.LoadModel_e:
		{
			_modelOMino = _resMng.CreateObject("Prefabs/Object/Gousei/","mdl_o_mino1");
			// Loading runs as a coroutine, and WaitLoadModel_e polls IsLoaded each frame until it
			// finishes.
			loadModel(_monsTo.mstData.modelId);
			_phase++;
		}
			break;
			
		case Phase.WaitLoadModel_e:
		{
  		//-------------------------------------------------
  // モデルのロード待ち
  //-------------------------------------------------
			if(!_monsterScript.IsLoaded)
				break;
			
			//-------------------------------------------------
  // モデルプレハブセットアップ
  //-------------------------------------------------
			createModel();
			
			// Jumps over LoadMotion_e and WaitLoadMotion_e.
			_phase = Phase.LoadIcon_e;
			break;
		}
		case Phase.LoadMotion_e:
			break;
			
		case Phase.WaitLoadMotion_e:
			break;
			
		//-------------------------------------------------
  // アイコンプレハブ生成開始
  //-------------------------------------------------
		case Phase.LoadIcon_e:
		{
			downloadIconSetup();
			_phase++;
		}
			break;
			
		case Phase.WaitLoadIcon_e:
		{
			//-------------------------------------------------
  // アニメクラスセットアップ
  //-------------------------------------------------
			_CombineAnimation = new CombineAnimation(_iconInfo.Length);
			_CombineAnimation.Start();
			
			//-------------------------------------------------
  // アイコンフレームオブジェクトを作成
  //-------------------------------------------------
			createIconObject();
			//-------------------------------------------------
  // TapToSkipボタンを生成
  //-------------------------------------------------
			craeteTapToSkipObject();
			
			_phase ++;
		}
			break;
			
		case Phase.MakeScene_e:
		{
			//-------------------------------------------------
  // モデルの初期セットアップ
  //-------------------------------------------------
			initScene();
			_phase++;
			// Reset so that, on the normal path, Emission_e measures 0.3 seconds from its own
			// start.
			fItsShowTime = 0;
		}
			break;
			
		//-------------------------------------------------
  // エフェクトプレハブを生成
  //-------------------------------------------------
		case Phase.EmissionSetup_e:
		{
			createEffect();
			_phase ++;
		}
			break;
			
		//-------------------------------------------------
  // カメラズームの初期状態をいじる　※ズーム自体は次のフェーズで
  //-------------------------------------------------
		case Phase.CameraZoomSetup_e:
		{
			// Rendering, disabled in createModel, is turned back on only now, after initScene and
			// createEffect have placed the model.
			_monsterScript.SetRendererEnable(true);
			_modelZoomOriginal = _monsterScript.LocalScale;
			// The zoom starts at _modelFirstScale times the current local scale, by default 2
			// times, and ObjectFirstAnimation brings it back to 1.
			_modelZoom = _modelZoomOriginal * _modelFirstScale;
			_phase++;
		}
			break;
			
		//-------------------------------------------------
  // カメラズーム
  //-------------------------------------------------
		case Phase.CameraZoom_e:
		{
			
			// Skipping bypasses Expantion_e, so neither the effect nor the finish SE plays.
			// Setting fItsShowTime to 0.3 makes Emission_e start the white fade on its first
			// frame.
			if(checkSkip())
			{
				fItsShowTime = 0.3f;
				_phase = Phase.Emission_e;
			}
			//-------------------------------------------------
  // カメラズーム処理（自動）
  //-------------------------------------------------
			else if(ObjectFirstAnimation())
				_phase++;
		}
			break;
			
		//-------------------------------------------------
  // アイコン吸い込みパフォーマンス矢印エフェクトを途中でいれる
  //-------------------------------------------------
		case Phase.Absorption_e:
		{
			if(checkSkip())
			{
				fItsShowTime = 0.3f;
				_phase = Phase.Emission_e;
			}
			else
			{
				// Icons stop being updated once the last one has finished, but pulses can still
				// run. The phase advances only when a pulse ends after the last icon has been
				// absorbed.
				if (!_iconMoveEnd)
					IconAnimation();
				
				if(_isExpantion && ModelExpantion())
				{
					_phase ++;
				}
			}
		}
			break;
			
		//-------------------------------------------------
  // エフェクトプレハブ実行、ＳＥ再生
  //-------------------------------------------------
		case Phase.Expantion_e:
		{
			// Plays the effect that createEffect created, placed, stopped and deactivated.
			_effectPlayer.Play();
			SoundManager.PlaySE(SoundManager.SEID.combine_finish_e, 1.0f, 1.0f,0.0f);
			_phase ++;
		}
			break;
			
		case Phase.Emission_e:
		{
      //-------------------------------------------------
			// エフェクトプレハブ実行
      //-------------------------------------------------
      fItsShowTime += Time.deltaTime;
      // Waits 0.3 seconds after the effect starts before starting the white fade-out.
      if (fItsShowTime >= 0.3f)
      {
	      setWhiteFadeOut (2 / 1);
	      _phase++;
      }
		}
			break;
			
		//-------------------------------------------------
  // ホワイトフェードで終了
  // ※次シーンの合成成功画面出力まで少し遅らせる
  //-------------------------------------------------
		case Phase.FadeWhiteOut_e:
		{
			// Holds for 0.5 seconds after the white fade completes before moving to Exit_e.
			if(sceneIsWhiteFadeEnd())
			{
				_waitTime += Time.deltaTime;
				if(_waitTime >= 0.5f)
				{
					_phase = Phase.Exit_e;
				}
			}
		}
			break;
			
		//-------------------------------------------------
  // ここでコールバックしてカメラぶっこ抜きと終了合図出す
  //-------------------------------------------------
		case Phase.Exit_e:
		{
			sceneExit(new SceneBase.EndResult(0));
			if(_delegateFinish != null)
				_delegateFinish();
		}
			break;
		}
	}
	
	//-------------------------------------------------
	// シーン削除処理
	//-------------------------------------------------
	protected override void DestroyScene()
	{
		// Each object is checked for null because Exit or a skip can reach the end without passing
		// every phase that creates one.
		if(_objTapToSkip != null)
		{
			Destroy(_objTapToSkip);
			_objTapToSkip = null;
		}
		
		if(_parentObj != null)
			Destroy(_parentObj);
		if(_model != null)
			Destroy(_model);
		
		if(_modelOMino != null)
			Destroy(_modelOMino);
		
		if(_backScreen != null)
			Destroy(_backScreen);
		
		Destroy(_camera);
	}
	
	//-------------------------------------------------
	// エフェクト終了デリゲートオブジェクトセット
	//-------------------------------------------------
	public void SetFinishDelegate(OnFinish method)
	{
		// The stored delegate is called from Exit_e after sceneExit.
		_delegateFinish = method;
	}
	
	//-------------------------------------------------
	// シーン上にモデルプレハブとオミノプレハブを配置
	//-------------------------------------------------
	private void createModel()
	{
		// Kept hidden until CameraZoomSetup_e so the model is not seen before initScene scales and
		// places it.
		_monsterScript.SetRendererEnable(false);
		
		sceneAddObject(gameObject, _model);
		sceneAddObject(gameObject, _modelOMino);
	}
	
	//-------------------------------------------------
	// エフェクトプレハブをシーンに追加、各種セットアップ
	//-------------------------------------------------
	private void createEffect()
	{
		GameObject work = _resMng.CreateObject(COMBINE_EFFECT_PATH, "eff_go01_001_01");
		
		sceneAddObject(gameObject, work);
		sceneSetLayer(work, (int)GUIManager.Layers.use_like_monster);
		
		//-------------------------------------------------
  // エフェクト生成、再生開始からポジション指定の順にで無いと、ポジションが合わない。下記コールバック内で別のエフェクトが再生している可能性もある
  //-------------------------------------------------
		_effectPlayer = work.GetComponent<EffectPlayer>();
		// After Init, the effect is placed at the breast track if there is one, otherwise at the
		// hip track, otherwise at the model's local position set in initScene.
		_effectPlayer.Init();
		
		//-------------------------------------------------
  // モデルにバストトラックの存在チェック
  //-------------------------------------------------
		if(_monsterScript.IsBreastTrn){
			
			//-------------------------------------------------
  // モデルに胸トラックが存在する場合、胸の位置に合成エフェクトを発生させる
  //-------------------------------------------------
			
			Debug.Log("breast");
			
			_effectPlayer.SetPosition(_monsterScript.GetBreastPosition());
		}else if(_monsterScript.IsHipTrn){
			
			//-------------------------------------------------
  // モデルに腰トラックが存在する場合、腰の位置に合成エフェクトを発生させる
  //-------------------------------------------------
			Debug.Log("hip");
			
			_effectPlayer.SetPosition(_monsterScript.GetHipPosition());
			
		}else{
			
			//-------------------------------------------------
  // それ以外の場合は親から与えられた位置に合成エフェクトを作成する
  //-------------------------------------------------
			Debug.Log("floor");
			_effectPlayer.SetLocalPosition(_monsterScript.LocalPos);
			
		}
		// Rotates the effect to match the model, which initScene turned 180 degrees about Y.
		_effectPlayer.Rotate(_monsterScript.LocalRot.eulerAngles);
		
		// Stopped and deactivated so it stays hidden until Expantion_e plays it.
		_effectPlayer.Stop();
		VersionUtility.SetActive(work, false);
	}
	
	//-------------------------------------------------
	// モデルの初期状態をセットアップ
	//-------------------------------------------------
	private void initScene()
	{
		Bounds bounds = _monsterScript.Bounds;
		Vector3 scale = Vector3.one * _monsTo.mstData.scale;
		
		//-------------------------------------------------
  // モデルボーンの演算
  //-------------------------------------------------
		Vector3 calcb1 = _monsterScript.GetWorldToLocalMatrix() * bounds.center;
		// Moves the model so its bounds centre, taken into the model's local space, sits at y 0.
		// adjustPosition then lowers it by 1 more, or by 4 for Bird1 skeletons.
		Vector3 pos = new Vector3(0, -calcb1.y, 0);
		// sin holds the length of the bounds' extents, the radius of a sphere that encloses them.
		float sin = Mathf.Sqrt(bounds.extents.sqrMagnitude);
		
		//-------------------------------------------------
  // エフェクト用カメラとズーム演算
  //-------------------------------------------------
		_distanceCamera = sin / Mathf.Sin(_camera.fieldOfView / 180 * Mathf.PI / 2);
		_camera.transform.position = new Vector3(0, 0, -_distanceCamera);
		// The camera's final local pose is fixed at (0, 10, -70), tilted down 10 degrees, relative
		// to the parent set in AwakeScene.
		_camera.transform.localPosition = new Vector3(0,10,-70);
		_camera.transform.localRotation = Quaternion.Euler(10,0,0);
		
		// Scale is the master scale, multiplied by 1.5 for Dragon1 skeletons.
		adjustScale(ref scale);
		adjustPosition(ref pos);
		
		//-------------------------------------------------
  // 位置とサイズを設定
  //-------------------------------------------------
		_baseScale = _monsTo.mstData.scale;
		_monsterScript.LocalScale = scale;
		_monsterScript.LocalPos = pos;
		_monsterScript.LocalRot = Quaternion.Euler(0,180,0);
		
		//-------------------------------------------------
  // レイヤーや親子関係を指定
  //-------------------------------------------------
		sceneSetLayer(_model, (int)GUIManager.Layers.use_like_monster);
		sceneSetLayer(_modelOMino, (int)GUIManager.Layers.use_like_monster);
		
		// The pedestal sits at the model's adjusted height.
		_modelOMino.transform.localPosition = new Vector3(0,  pos.y, 0);
		//-------------------------------------------------
  // 色や透過値を設定
  //-------------------------------------------------
		_color = new Color(0.0f, 0.0f, 0.0f, 1.0f);
		_fadeTime = 0.0f;
		_monsterScript.SetShader(_normalShader);
		_monsterScript.SetColor(_color);
		
		//-------------------------------------------------
  // SEとモーション再生
  //-------------------------------------------------
		SoundManager.PlayJingle(SoundManager.JingleID.combine_e);
		_monsterScript.PlayIdle();
		
		// Sets the first pulse target to the grow scale.
		_calcExpantionScale = _expantionScale;
	}
	
	private void createBackScreen(){
		_backScreen = _resMng.CreateObject("Prefabs/UI/", "BgGousei01");
		// _root is found by name and later also parents the icon frames built in createIconObject.
		_root = GameObject.Find("GUI Root");
		sceneAddObject(_root, _backScreen);
		sceneSetLayer(_backScreen, (int)GUIManager.Layers.monster_effect);
		_backScreen.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
	}
	
	//-------------------------------------------------
	// モデルフェード処理
	//-------------------------------------------------
	private bool fadeProc(int mode)
	{
		// Returns true once _fadeTime reaches _fadeInTime (0.25 s). Before that it advances the
		// timer and sets alpha: mode 0 fades in, so 0.1 s gives alpha 0.4, and the normal shader
		// is restored at full alpha. Mode 1 fades out, and any other mode only advances the time.
		bool result = true;
		
		if(_fadeTime < _fadeInTime)
		{
			result = false;
			
			_fadeTime += Time.deltaTime;
			
			switch(mode)
			{
					//-------------------------------------------------
  // フェードイン
  //-------------------------------------------------
			case 0:
				_color.a = Mathf.Min(_fadeTime / _fadeInTime, 1.0f);
				if(_color.a >= 1.0f){
					_monsterScript.SetShader(_normalShader);
				}
				break;
					//-------------------------------------------------
  // フェードアウト
  //-------------------------------------------------
			case 1:
				_color.a = Mathf.Max(1.0f - _fadeTime / _fadeInTime, 0.0f);
				break;
			}
			
			_monsterScript.SetColor(_color);
		}
		
		return result;
	}
	
	/**
  * emissionでズームしてからモンスターが縮小する。
  */
	//-------------------------------------------------
	// モデル初回拡大縮小アニメーション
	//-------------------------------------------------
	private bool ObjectFirstAnimation()
	{
		// Until the first shrink ends, the ring radius follows the zoom as 225 * zoom + 200 *
		// (zoom - 1): 650 at zoom 2, 437.5 at 1.5 and 225 at 1. This keeps the icons around the
		// shrinking model, and the last value becomes the spiral's start radius.
		if(!_modelZoomFlap)
		{
			_CombineAnimation.IconFirstMove(225 * _modelZoom.x + 200 * (_modelZoom.x - 1));
			for(int i=0; i<_iconInfo.Length; ++i)
			{
				VersionUtility.SetActive(_frame[i].transform.gameObject, true);
				CombineAnimation._IconInfo info = _CombineAnimation.GetEffectPos(i);
				Vector3 v = _frame[i].transform.localPosition;
				Vector3 item = info.pos;
				v.x = item.x;
				v.y = item.y;
				v.z = item.z;_frame[i].transform.localPosition = v;
			}
		}
		float time = Time.deltaTime;
		// Shrinks in the first and third stages and grows in the second; the stage changes
		// multiply the speed by 0.5 and then by 0.75.
		if(!_modelZoomFlap || _modelZoomFlap2)
		{
			_modelZoom.x -= time * _modelZoomSpeed;
			_modelZoom.y -= time * _modelZoomSpeed;
			_modelZoom.z -= time * _modelZoomSpeed;
			_monsterScript.LocalScale = _modelZoom * _baseScale;
		}else{
			_modelZoom.x += time * _modelZoomSpeed;
			_modelZoom.y += time * _modelZoomSpeed;
			_modelZoom.z += time * _modelZoomSpeed;
			_monsterScript.LocalScale = _modelZoom * _baseScale;
		}
		//-------------------------------------------------
  // 収縮時、２段階の拡大縮小は一旦縮小から
  //-------------------------------------------------
		if(_modelZoom.x < 1f && !_modelZoomFlap)
		{
			// With default speed 1 from zoom 2, the first shrink takes about one second, after
			// which the model regrows past 1.1 at half speed.
			_modelZoomFlap = true;
			_modelZoomSpeed *= 0.5f;
		}
		//-------------------------------------------------
  // 収縮時、２段階の拡大縮小の拡大分から
  //-------------------------------------------------
		else if(_modelZoom.x > 1.1f && _modelZoomFlap)
		{
			_modelZoomFlap2 = true;
			_modelZoomSpeed *= 0.75f;
		}
		//-------------------------------------------------
  // 収縮時、２段階の拡大縮小の縮小分が終わり
  //-------------------------------------------------
		else if(_modelZoom.x < 1f && _modelZoomFlap2)
		{
			// Snaps to exactly 1 so ModelExpantion pulses from a known scale, then reports
			// completion.
			_modelZoom.x = 1f;
			_modelZoom.y = 1f;
			_modelZoom.z = 1f;
			_monsterScript.LocalScale = _modelZoom * _baseScale;
			return true;
		}
		
		return false;
	}
	
	/**
  * アイコン吸い込みのパフォーマンスアニメーション
  */
	//-------------------------------------------------
	// アイコン吸い込みアニメーション
	//-------------------------------------------------
	private void IconAnimation()
	{
		// Do and End both start a pulse and reset the model to white with _modelColorValue at 1,
		// for ModelExpantion to darken. End also stops further icon updates.
		switch(_CombineAnimation.IconSecondMove(Time.deltaTime))
		{
		case CombineAnimation.Result.Do:
		{
			_isExpantion = true;
			_monsterScript.SetColor(new Color(1, 1, 1, 1));
			_modelColorValue = 1;
		}
			break;
			
		case CombineAnimation.Result.End:
		{
			_isExpantion = true;
			_iconMoveEnd = true;
			_monsterScript.SetColor(new Color(1, 1, 1, 1));
			_modelColorValue = 1;
		}
			break;
		}
		
		CombineAnimation._IconInfo info = new CombineAnimation._IconInfo();
		// Copies every icon's position, scale and alpha onto its frame, including finished icons,
		// which IconSecondMove left at scale and alpha 0.
		for(int i=0; i<_iconInfo.Length; ++i)
		{
			info = _CombineAnimation.GetEffectPos(i);
			Vector3 v = _frame[i].transform.localPosition;
			Vector3 i2 = info.pos;
			v.x = i2.x;
			v.y = i2.y;
			v.z = i2.z;
			_frame[i].transform.localPosition = v;
			v = _frame[i].transform.localScale;
			Vector2 s = info.scaleMagni;
			v.x = s.x;
			v.y = s.y;
			_frame[i].transform.localScale = v;
			_frame[i].Alpha = info.alpha;
		}
	}
	
	/**
  * モデル拡大縮小
  */
	private float _modelColorValue = 1;
	//-------------------------------------------------
	// モデル拡大縮小
	//-------------------------------------------------
	private bool ModelExpantion()
	{
		// One pulse: the zoom grows by deltaTime per second up to _expantionScale, then shrinks at
		// the same rate back to 1. For example, going from 1.0 to 1.1 and back takes about 0.2
		// seconds.
		float time = Time.deltaTime;
		time *= 1;
		if(!_isExpantionFlap)
		{
			_modelZoom.x += time;
			_modelZoom.y += time;
			_modelZoom.z += time;
			_monsterScript.LocalScale = _modelZoom * _baseScale;
			
			// While growing, the model darkens from white to black across the 0.1 scale step and
			// reaches black at 1.1. The 0.001 guards the division when _expantionScale is 1.
			float temp = _expantionScale - 1f;
			if(temp == 0 )temp = 0.001f;
			_modelColorValue -= time / temp;
			if(_modelColorValue < 0)_modelColorValue = 0;
			_monsterScript.SetColor(new Color(_modelColorValue, _modelColorValue, _modelColorValue, 1));
		}else{
			_modelZoom.x -= time;
			_modelZoom.y -= time;
			_modelZoom.z -= time;
			_monsterScript.LocalScale = _modelZoom * _baseScale;
		}
		
		if(_modelZoom.x >= _calcExpantionScale && !_isExpantionFlap)
		{
			_isExpantionFlap = true;
			_calcExpantionScale = 1;
		}
		
		// Ending a pulse clears _isExpantion so Absorption_e waits for the next absorbed icon; it
		// returns true only once all icons are done.
		if(_modelZoom.x <= _calcExpantionScale && _isExpantionFlap)
		{
			_isExpantionFlap = false;
			_calcExpantionScale = _expantionScale;
			_isExpantion = false;
			
			SoundManager.PlaySE(SoundManager.SEID.combine_add_e, 1.0f, 1.0f,0.0f);
			if(_iconMoveEnd)
				return true;
		}
		
		return false;
	}
	
	/**
  * サイズ調整
  */
	//-------------------------------------------------
	// サイズ調整
	//-------------------------------------------------
	private void adjustScale(ref Vector3 scale)
	{
		scale *= _monsterScript.SkelID == MonsterModelData.Skeleton.Dragon1_e ? 1.5f : 1.0f;
	}
	
	/**
  * ポジション調整
  */
	//-------------------------------------------------
	// ポジション調整
	//-------------------------------------------------
	private void adjustPosition(ref Vector3 pos)
	{
		pos.y -=  _monsterScript.SkelID == MonsterModelData.Skeleton.Bird1_e ? 4.0f : 1.0f;
	}
	
	//-------------------------------------------------
	// 演出をスキップするかを判定する
	//-------------------------------------------------
	private bool checkSkip()
	{
		if(_skip)
		{
			return true;
		}
		
		// Any touch in this frame latches the skip for the rest of the scene.
		if(Input.touchCount > 0)
		{
			_skip = true;
		}
		
		return _skip;
	}
	
	/**
  * ズーム倍率を設定
  */
	//-------------------------------------------------
	// ズーム倍率を設定
	//-------------------------------------------------
	public void SetZoomModelInfo(float scale, float spd)
	{
		// Takes effect only if called before CameraZoomSetup_e, which reads _modelFirstScale, and
		// before CameraZoom_e, which uses the speed.
		_modelFirstScale = scale;
		_modelZoomSpeed = spd;
	}
	
	/**
  * モデルデータ読み込み
  */
	//-------------------------------------------------
	// モデルデータ読み込み
	//-------------------------------------------------
	private void loadModel(string modelID)
	{
		//モデル既に読み込み済み対応
		if(_model != null)
		{
			//-------------------------------------------------
  // ここの時点で前のシーンのがいないと、パフォーマンスが残り続ける
  //-------------------------------------------------
			Destroy(_model);
			_model = null;
			_monsterScript = null;
		}
		
		_model = new GameObject();
		_model.name = "Display";
		// The model is an empty object named Display whose MonsterObjectBase loads the model by
		// modelID in the coroutine started next.
		_monsterScript = _model.AddComponent<MonsterObjectBase>();
		StartCoroutine(_monsterScript.Load(modelID));
	}
	
	/**
  * システムメッセージ生成時の戻るボタンコール
  */
	public override bool DefaultCancel()
	{
		// A cancel only requests a skip, which checkSkip acts on during CameraZoom_e and
		// Absorption_e.
		_skip = true;
		return true;
	}
}
