/*
 * Runs the prologue cutscene as a quest-menu scene. AwakeScene builds the camera, UI, mascot,
 * tetrimino model and particle effects, mostly hidden, and UpdateScene then steps through Phase
 * once per frame. During ObnerixEffect_e, UpdateObnerixEffect plays the animation, spawn effects,
 * lock sounds and completion effects, then starts a white fade. waitTime is one shared countdown
 * that each phase reloads and tests. SetPlayerScenario walks scenarioKeyCount through
 * SCENARIO_TYPE, and when the list runs out a tap or dialog callback starts the final fade and
 * exits the menu.
 */
using System;
using UnityEngine;

public class PrologueScenario : ModeQuestMenu
{
		/// フェーズ.
		private enum Phase
		{
				/// <summary>
				/// Phases run in declared order. Talk_e does nothing per frame and is left only
				/// when a tap or dialog callback finds no scenario line left.
				/// </summary>
				Init_e,				///< 初期化
				Black_e,			///< 黒
				ObnerixEffect_e,		///< テトリスエフェクト
				WhiteFadeOut_e,		///< 白フェードアウト（モデルチェンジのため）
				WhiteFadeIn_e,		///< 白フェードイン
				Talk_e,				///< 会話
				FadeOut_e,			///< フェードアウト
		}

		/// テトリスエフェクトフェーズ
		private enum ObnerixEffectPhase
		{
				AnimePlay_e,			// アニメ再生
				ShowEffect_e,			// 出現エフェクト
				CompleteEffect_e,		// 完成エフェクト
				FinishEffect_e,			// 終了エフェクト（未使用）
				WhiteOut_e,				// 白フェードアウト
				End_e,					// 終了
		}

		// 会話キャラクター設定
		private enum TalkCharactor{
			/// <summary>
			/// Player values write into the on-screen message label. Mascot values open a
			/// tutorialPrologue dialog, and closing it advances the script.
			/// </summary>
			PlayerWithTap_e = 0,	// プレイヤー（タップ表示あり）
			PlayerOnly_e,			// プレイヤー（ブレイヤー表示なし）
			MascotWithPlayer_e,		// マスコット（プレイヤーも表示）
			MascotOnly_e,			// マスコット
		}

		/// 出現マスコットモンスターID
		private const int MASCOT_ID = 223;

		/// 黒フェードの時間
		private const float BLACK_FADE_IN_TIME = 1.0f;
		/// <summary>
		/// The near-zero time blacks out the screen almost at once when AwakeScene starts.
		/// </summary>
		private const float BLACK_FADE_OUT_TIME = 0.01f;

		/// 白フェードの時間
		private const float WHITE_FADE_IN_TIME = 1.0f;
		private const float WHITE_FADE_OUT_TIME = 3.0f;

		// シナリオ設定な待ち時間
		private const float SCENARIO_WAIT_TIME = 1.2f;
		/// <summary>
		/// Each value is loaded into waitTime. ANIME_PLAY_WAIT_TIME serves both after the model
		/// animation starts and after the white fade-in begins.
		/// </summary>
		private const float ANIME_PLAY_WAIT_TIME = 1.3f;
		private const float SHOW_EFFECT_WAIT_TIME = 1.4f;
		private const float COMPLETE_EFFECT_WAIT_TIME = 0.4f;

		/// タップボタンサイズ
		private const int TRANS_BUTTON_WIDTH = 768;
		private const int TRANS_BUTTON_HEIGHT = 1136;

		// マスコトの状態
		private readonly Vector3 MASCOT_SCALE = new Vector3( 40f, 40f, 1f );
		/// <summary>
		/// The mascot is created at MASCOT_OUT_POSITION and moved to MASCOT_IN_POSITION while the
		/// screen is fully white in WhiteFadeOut_e.
		/// </summary>
		private readonly Vector3 MASCOT_IN_POSITION = new Vector3( 0f, -100f, -52f );
		private readonly Vector3 MASCOT_OUT_POSITION = new Vector3( 1000f, 0f, -52f );

		// カメラ座標
		private readonly Vector3 CAMERA_POSITION = new Vector3( 0f, 6f, -14f );

		// エフェクトの場所
		private readonly Vector3 COMPLETE_EFFECT_POSITION = new Vector3( -0.03f, 1.9f, 6.4f );

		/// マスコトモンスターの名前
		private const string MASCOT_NAME = "mascot";

		/// テトリミノのモデルパス
		private const string MODEL_PATH = "Prefabs/Object/Gacha/";
		private const string TETRIMINO_NAME = "mdl_mino_7_01";
		private const string SHADER_NAME = "Mobile/8ing/Character/Outline Add All Color";

		// パーティクルパス
		private const string PARTICLE_PATH = "test_Effects/Cmn/Prefabs/Particle/";

		// テトリミノの出現エフェクト名 
		private const string MINO_SHOW_EFFECT_NAME = "eff_gc02_001_01";

		// ライン消去エフェクト
		private const string MINO_COMPLETE_EFFECT_NAME = "eff_gc03_001_01";

		// エフェクトの名前
		private const string MINO_GACHA_EFFECT_NAME = "eff_gc04_001_01";

		/// チュートリアル用のキー名
		private const string SCENARIO_KEY = "TutorialScenario";

		/// テトリミノがロックするSEの間隔
		private readonly float[] MINO_LOCK_SE_TIME = {
				0.48f,
				0.45f,
				0.38f,
				0.30f,
				0.29f,
				0.25f,
				0.20f,
				0.15f,
				0.11f,
				0.01f
		};

		/// シナリオ話す相手
		private readonly TalkCharactor[] SCENARIO_TYPE = {
			TalkCharactor.PlayerOnly_e, TalkCharactor.PlayerOnly_e, TalkCharactor.PlayerOnly_e, TalkCharactor.PlayerOnly_e,
			TalkCharactor.PlayerWithTap_e, TalkCharactor.PlayerWithTap_e, TalkCharactor.MascotWithPlayer_e, TalkCharactor.PlayerWithTap_e,
			TalkCharactor.MascotWithPlayer_e, TalkCharactor.MascotOnly_e, TalkCharactor.PlayerWithTap_e, TalkCharactor.MascotOnly_e,
			TalkCharactor.MascotOnly_e, TalkCharactor.PlayerWithTap_e, TalkCharactor.MascotWithPlayer_e, TalkCharactor.PlayerWithTap_e,
				TalkCharactor.MascotWithPlayer_e
		};

		/// シーン状態
		private Phase phase;

		// テトリスエフェクトのフェーズ
		private ObnerixEffectPhase obnerixEffectPhase;

		/// <summary>
		/// UpdateScene lowers this by frame time only while it is positive, so it can end slightly
		/// below zero. Phases test it with either &lt;= 0 or &lt; 0.
		/// </summary>
		private float waitTime;	/// 待ち時間計測

		/// タップボタンのオブジェクト
		private GameObject trsBtnObj;
		private TransButton transBtn;

		private Transform sideBar;

		private Camera camera3D;	/// テトリスで使用する3Dカメラ

		private GameObject bg;		/// 背景オブジェクト

		/// テトリミノの表示するマスコットモンスター
		private QuestMapMonster mascot;

		/// プレイヤーのしゃべりメッセージオブジェクト
		private GameObject playerMessageObj;
		private UILocalize playerMessageText;

		/// <summary>
		/// Index of the next SCENARIO_TYPE entry and suffix of the localization key; for example, 3
		/// gives the key TutorialScenario3. Only SetPlayerScenario advances it.
		/// </summary>
		private int scenarioKeyCount;

		private GameObject tapObj;
		private GameObject backgroundMino;	/// テトリミノ背景

		/// テトリミノ.
		private GameObject tetriMino;
		private Animation tetriMinoAnim;
		private SkinnedMeshRenderer[] tetriMinoRendereres;	/// テトリミノのレンダラー
		private Transform[] tetriMinoTransforms;	/// テトリミノの Transform
		/// <summary>
		/// Per-renderer copies returned by Renderer.material; DestroyScene destroys each one.
		/// </summary>
		private Material[] tetriMinoMaterials;		/// テトリミノのマテリアル
		private Shader tetriMinoNormalShader;	/// テトリミノの元々のシェーダ
		private Color tetriMinoColor;	 // テトリミノの色

		/// テトリミノの出現エフェクトの情報
		private struct STetriMinoShowEffectInfo
		{
				public GameObject tetriMinoShowEffect;	/// テトリミノエフェクトのGameobject
				public EffectPlayer tetriMinoShowEffectPlayer;	// テトリミノエフェクトのプレイヤー
				public bool tetriMinoShowEffectEnable;	/// テトリミノエフェクトの有効無効フラグ
		}

		/// テトリミノの出現エフェクトの情報
		private STetriMinoShowEffectInfo[] tetriMinoShowEffectInfo;

		/// テトリミノの消しエフェクトのGameObject
		private GameObject tetriMinoLineCompleteEffect;
		private EffectPlayer tetriMinoLineCompleteEffectPlayer;	// テトリミノのエフェクトプレイヤー

		/// <summary>
		/// Lock-sound thresholds in descending order. An entry becomes 0 once its sound has played.
		/// </summary>
		private float[] tetriMinoLineCompleteSETime;		// ライン消去SEの間隔

		/// テトリミノのゲットエフェクト
		private GameObject tetriMinoGachaCompleteEffect;
		private EffectPlayer tetriMinoGachaCompleteEffectPlayer;	// ゲットエフェクトプレイヤー

		// 初期化
		protected override void AwakeScene()
		{
				// The black fade starts before anything is built, and Init_e waits for it to
				// finish.
				setBlackFadeOut( BLACK_FADE_OUT_TIME );

				// UIの作成
				CreateUI();

				// Init_e also needs this half second to run out, besides the fade finishing.
				waitTime = 0.5f;
		}

		// 開始
		protected override void StartScene()
		{
		}

		// 更新
		protected override void UpdateScene()
		{
				// The countdown stops shrinking once it reaches or passes zero.
				if( waitTime > 0f )
				{
						waitTime -= Time.deltaTime;
				}

				switch( phase )
				{
						case Phase.Init_e:
								// フェードアウト終了待ち
								if( sceneIsBlackFadeEnd() && waitTime <= 0f )
								{
										SetPlayerScenario();

										// フェードイン
										setBlackFadeIn( BLACK_FADE_IN_TIME );

										waitTime = SCENARIO_WAIT_TIME;

										phase = Phase.Black_e;

								}

								break;

						case Phase.Black_e:
								// This test is strict, so the phase moves on only after waitTime
								// drops below zero, SCENARIO_WAIT_TIME seconds after the fade-in
								// starts.
								if( waitTime < 0f )
								{
										phase = Phase.ObnerixEffect_e;
								}

								break;

						case Phase.ObnerixEffect_e:
								// UpdateObnerixEffect itself switches phase to WhiteFadeOut_e once
								// its sequence reaches WhiteOut_e.
								UpdateObnerixEffect();

								break;

						case Phase.WhiteFadeOut_e:
								if( sceneIsWhiteFadeEnd() )
								{
										// While the screen is fully white, the layout is swapped:
										// mascot moved in, background and mino backdrop on,
										// message and 3D tetrimino off. The fade-in then reveals
										// the new layout.
										mascot.Position = MASCOT_IN_POSITION;

										// 背景表示
										VersionUtility.SetActive( bg, true );

										// プレイヤーメッセージを消す
										VersionUtility.SetActive( playerMessageObj, false );

										VersionUtility.SetActive( tetriMino, false );
										VersionUtility.SetActive( backgroundMino, true );

										setWhiteFadeIn( WHITE_FADE_IN_TIME );

										// The fade-in and this countdown run at the same time, and
										// WhiteFadeIn_e needs both to finish.
										waitTime = ANIME_PLAY_WAIT_TIME;

										phase = Phase.WhiteFadeIn_e;
								}

								break;

						case Phase.WhiteFadeIn_e:
								if( sceneIsWhiteFadeEnd() && waitTime < 0f )
								{
										// Shows the next line and enters Talk_e, where later lines
										// come only from taps or dialog callbacks.
										SetPlayerScenario();

										VersionUtility.SetActive( playerMessageObj, true );

										phase = Phase.Talk_e;
								}

								break;

						case Phase.Talk_e:
								// Nothing happens per frame; TouchDelegate and
								// tutorialScenarioDelegate drive the talk.
								break;

						case Phase.FadeOut_e:
								if( sceneIsFadeEnd() )
								{
										// Leaves the menu only after the final fade, started by a
										// tap or dialog callback, has ended.
										menuExit( new SceneBase.EndResult( 0 ) );
								}

								break;
				}
		}

		// 終了
		protected override void DestroyScene()
		{
				// Re-enables the side-bar colliders that CreateUI disabled; if Outside was not
				// found, both steps are skipped.
				if( sideBar != null )
				{
						BoxCollider[] tbc = VersionUtility.GetComponentsInChildren<BoxCollider>( sideBar.gameObject );
						foreach( BoxCollider bc in tbc )
						{
								bc.enabled = true;
						}
				}

				if( camera3D != null )
				{
						Destroy( camera3D.gameObject );
						camera3D = null;
				}

				if( bg != null )
				{
						// bg and backgroundMino came from _guiMng.InstantiateUI, so they are
						// released through _guiMng.DestroyUI rather than Destroy.
						SceneBase._guiMng.DestroyUI( bg );
						bg = null;
				}

				if( trsBtnObj != null )
				{
						Destroy( trsBtnObj );
						trsBtnObj = null;
				}

				if( backgroundMino != null )
				{
						SceneBase._guiMng.DestroyUI( backgroundMino );
						backgroundMino = null;
				}

				if( tapObj != null )
				{
						Destroy( tapObj.gameObject );
						tapObj = null;
				}

				if( playerMessageObj != null )
				{
						Destroy( playerMessageObj.gameObject );
						playerMessageObj = null;
				}

				if( mascot != null )
				{
						Destroy( mascot.gameObject );
						mascot = null;
				}

				if( tetriMino != null )
				{
						Destroy( tetriMino );
						tetriMino = null;
				}

				if( tetriMinoRendereres != null )
				{
						for( int i = 0; i < tetriMinoRendereres.Length; i++ )
						{
								if( tetriMinoRendereres[i] != null )
								{
										Destroy( tetriMinoRendereres[i] );
										tetriMinoRendereres[i] = null;
								}
						}
				}

				if( tetriMinoTransforms != null )
				{
						for( int i = 0; i < tetriMinoTransforms.Length; i++ )
						{
								if( tetriMinoTransforms[i] != null )
								{
										Destroy( tetriMinoTransforms[i] );
										tetriMinoTransforms[i] = null;
								}
						}
				}

				// LoadTetrimino stored per-renderer material copies, so each copy is destroyed
				// here.
				if( tetriMinoMaterials != null )
				{
						for( int i = 0; i < tetriMinoMaterials.Length; i++ )
						{
								if( tetriMinoMaterials[i] != null )
								{
										Destroy( tetriMinoMaterials[i] );
										tetriMinoMaterials[i] = null;
								}
						}
				}

				// The entries are structs, so their fields are cleared in place through the array
				// index.
				if( tetriMinoShowEffectInfo != null )
				{
						for( int i = 0; i < tetriMinoShowEffectInfo.Length; i++ )
						{
								if( tetriMinoShowEffectInfo[i].tetriMinoShowEffect != null )
								{
										Destroy( tetriMinoShowEffectInfo[i].tetriMinoShowEffect );
										tetriMinoShowEffectInfo[i].tetriMinoShowEffect = null;
								}

								tetriMinoShowEffectInfo[i].tetriMinoShowEffectPlayer = null;
						}
				}

				if( tetriMinoLineCompleteEffect != null )
				{
						Destroy( tetriMinoLineCompleteEffect );
						tetriMinoLineCompleteEffect = null;
				}

				tetriMinoLineCompleteEffectPlayer = null;

				if( tetriMinoGachaCompleteEffect != null )
				{
						Destroy( tetriMinoGachaCompleteEffect );
						tetriMinoGachaCompleteEffect = null;
				}

				tetriMinoGachaCompleteEffectPlayer = null;

				// SEの開放
				SoundManager.ReleasePuzzleSE();

		}
		
		// マルチアス設定
		protected override void setMultiAspect()
		{
		}

		/// <summary>
		/// UIの作成
		/// </summary>
		private void CreateUI()
		{
				// SEの読み込み
				SoundManager.LoadPuzzleSE();

				// カメラの読み込み
				LoadCamera();

				// 背景の読み込み
				LoadBG();

				// プレイヤーメッセージの読み込み
				LoadPlayerMessage();

				// マスコットの読み込み
				LoadMascot();

				// テトリミノの読み込み
				LoadTetrimino();

				// Taps on this TRANS_BUTTON_WIDTH by TRANS_BUTTON_HEIGHT button go to
				// TouchDelegate, which reacts only in Talk_e.
				trsBtnObj = SceneBase._guiMng.CreateObject( "transBtn", SceneBase._uiSysRoot );
				transBtn = trsBtnObj.AddComponent<TransButton>();
				transBtn.CreateBtn( TRANS_BUTTON_WIDTH, TRANS_BUTTON_HEIGHT );
				transBtn.Delegate = TouchDelegate;
				trsBtnObj.transform.localPosition = new Vector3( trsBtnObj.transform.localPosition.x, trsBtnObj.transform.localPosition.y,  -20 );
		
				// Colliders under Outside stay disabled for the scene's lifetime.
				sideBar = SceneBase._uiSysRoot.transform.Find("Outside");
				if( sideBar != null){
					BoxCollider[] tbc = VersionUtility.GetComponentsInChildren<BoxCollider>( sideBar.gameObject );
					foreach( BoxCollider bc in tbc ){
						bc.enabled = false;
					}
				}

				// This class overrides setMultiAspect with an empty body, so the call does nothing
				// here.
				setMultiAspect();
		}

		/// <summary>
		/// カメラの読み込み
		/// </summary>
		private void LoadCamera()
		{
				GameObject cameraObj = SceneBase._resMng.CreateObject( "Prefabs/Camera/", "GachaDisplayCamera" );
				camera3D = cameraObj.GetComponent<Camera>();
				camera3D.transform.localPosition = CAMERA_POSITION;
				camera3D.transform.localRotation = Quaternion.Euler( 0f, 0f, 0f );
				// The camera gets a full-screen viewport before convertMultiAspectCamera is
				// applied to it.
				camera3D.rect = new Rect( 0f, 0f, 1f, 1f );
				SceneBase._screen.convertMultiAspectCamera( camera3D );
				camera3D.cullingMask = 0x0200;
				camera3D.enabled = true;
		}

		/// <summary>
		/// 背景の読み込み
		/// </summary>
		private void LoadBG()
		{
				// The background, tap hint and mino backdrop start hidden. WhiteFadeOut_e shows bg
				// and backgroundMino, and SetPlayerScenario toggles tapObj.
				bg = SceneBase._guiMng.InstantiateUI( "BgGacha02", SceneBase._uiSysRoot.transform );
				sceneSetLayer( bg, 10 );
				VersionUtility.SetActive( bg, false );

				tapObj = SceneBase._resMng.CreateObject( "Prefabs/UI/", "Tap" );
				sceneAddObject( SceneBase._uiSysRoot, tapObj );
				sceneSetLayer( tapObj, 10 );
				tapObj.transform.localScale = Vector3.one;
				tapObj.transform.localPosition = Vector3.zero;
				VersionUtility.SetActive( tapObj, false );


				backgroundMino = SceneBase._guiMng.InstantiateUI( "BackgroundMino", SceneBase._uiSysRoot.transform );
				VersionUtility.SetActive( backgroundMino, false );
		}

		/// <summary>
		/// プレイヤーメッセージの読み込み
		/// </summary>
		private void LoadPlayerMessage()
		{
				playerMessageObj = SceneBase._resMng.CreateObject( "Prefabs/UI/", "Tutorial_Scenario" );
				sceneAddObject( SceneBase._uiSysRoot, playerMessageObj );
				sceneSetLayer( playerMessageObj, 8 );
				playerMessageObj.transform.localScale = Vector3.one;
				playerMessageObj.transform.localPosition = Vector3.zero; 
				VersionUtility.SetActive( playerMessageObj, true );

				// Setting this UILocalize key and calling Localize is how every player line
				// reaches the screen.
				playerMessageText = playerMessageObj.transform.Find( "string_message" ).GetComponent<UILocalize>();

				SetPlayerScenario();
		}

		/// <summary>
		/// マスコットの読み込み
		/// </summary>
		private void LoadMascot()
		{
				GameObject mascotObj = new GameObject( MASCOT_NAME );
				Transform mascotTransform = mascotObj.transform;

				// CallInitialize runs before parent, scale, MonsterId and Position are assigned.
				mascot = mascotObj.AddComponent<QuestMapMonster>();
				mascot.CallInitialize();
				mascotTransform.parent = SceneBase._uiSysRoot.transform;
				mascotTransform.localScale = MASCOT_SCALE;
				mascotTransform.localPosition = Vector3.zero;
				mascot.MonsterId = MASCOT_ID;
				mascot.Position = MASCOT_OUT_POSITION;
				mascot.Scale = Vector3.one;

				VersionUtility.SetActive( mascot.gameObject, true );
		}

		/// <summary>
		/// テトリミノの読み込み
		/// </summary>
		private void LoadTetrimino()
		{
				tetriMino = SceneBase._resMng.CreateObject( MODEL_PATH, TETRIMINO_NAME );
				tetriMinoAnim = tetriMino.GetComponent<Animation>();

				// Skinned renderers under group2 and Transforms under root are collected up front.
				// Their counts size the material and spawn-effect arrays.
				tetriMinoRendereres = VersionUtility.GetComponentsInChildren<SkinnedMeshRenderer>( tetriMino.transform.Find( "group2" ) );
				tetriMinoTransforms = VersionUtility.GetComponentsInChildren<Transform>( tetriMino.transform.Find( "root" ) );

				tetriMinoNormalShader = Shader.Find( SHADER_NAME );
				// Every material gets the outline shader and opaque black.
				tetriMinoColor = new Color( 0f, 0f, 0f, 1f );
				tetriMinoMaterials = new Material[tetriMinoRendereres.Length];
				for( int i = 0; i < tetriMinoRendereres.Length; i++ )
				{
						tetriMinoMaterials[i] = tetriMinoRendereres[i].material;
						tetriMinoMaterials[i].shader = tetriMinoNormalShader;
						tetriMinoMaterials[i].color = tetriMinoColor;
				}
				
				sceneAddObject( gameObject, tetriMino );
				sceneSetLayer( tetriMino, 9 );
				// The model stays hidden, with its animation stopped, until AnimePlay_e starts it.
				VersionUtility.SetActive(  tetriMino, false );
				tetriMino.transform.localPosition = Vector3.zero;
				tetriMino.transform.localRotation = Quaternion.Euler( Vector3.zero );
				tetriMinoAnim.Stop();

				// There is one spawn effect per collected Transform, so index i here always
				// matches tetriMinoTransforms[i] in PlayMinoShowEffect.
				tetriMinoShowEffectInfo = new STetriMinoShowEffectInfo[tetriMinoTransforms.Length];		
				for( int i = 0; i < tetriMinoShowEffectInfo.Length; i++ )
				{
						tetriMinoShowEffectInfo[i].tetriMinoShowEffect = SceneBase._resMng.CreateObject( PARTICLE_PATH, MINO_SHOW_EFFECT_NAME );
						sceneAddObject( gameObject, tetriMinoShowEffectInfo[i].tetriMinoShowEffect );
						sceneSetLayer( tetriMinoShowEffectInfo[i].tetriMinoShowEffect, 9 );
						VersionUtility.SetActive(  tetriMinoShowEffectInfo[i].tetriMinoShowEffect, false );
						tetriMinoShowEffectInfo[i].tetriMinoShowEffectPlayer = tetriMinoShowEffectInfo[i].tetriMinoShowEffect.GetComponent<EffectPlayer>();		
						tetriMinoShowEffectInfo[i].tetriMinoShowEffectPlayer.Init();
						tetriMinoShowEffectInfo[i].tetriMinoShowEffectPlayer.Stop();
				}

				// The line-clear and get effects share COMPLETE_EFFECT_POSITION and are played
				// together by PlayMinoLineCompleteEffect.
				tetriMinoLineCompleteEffect = SceneBase._resMng.CreateObject( PARTICLE_PATH, MINO_COMPLETE_EFFECT_NAME );
				sceneAddObject( gameObject, tetriMinoLineCompleteEffect );
				sceneSetLayer( tetriMinoLineCompleteEffect, 9 );
				VersionUtility.SetActive(  tetriMinoLineCompleteEffect, false );
				tetriMinoLineCompleteEffect.transform.localPosition = COMPLETE_EFFECT_POSITION;
				tetriMinoLineCompleteEffectPlayer = tetriMinoLineCompleteEffect.GetComponent<EffectPlayer>();
				tetriMinoLineCompleteEffectPlayer.Init();
				tetriMinoLineCompleteEffectPlayer.Stop();

				tetriMinoGachaCompleteEffect = SceneBase._resMng.CreateObject( PARTICLE_PATH, MINO_GACHA_EFFECT_NAME );
				sceneAddObject( gameObject, tetriMinoGachaCompleteEffect );
				sceneSetLayer( tetriMinoGachaCompleteEffect, 9 );
				VersionUtility.SetActive(  tetriMinoGachaCompleteEffect, false );
				tetriMinoGachaCompleteEffect.transform.localPosition = COMPLETE_EFFECT_POSITION;
				tetriMinoGachaCompleteEffectPlayer = tetriMinoGachaCompleteEffect.GetComponent<EffectPlayer>();
				tetriMinoGachaCompleteEffectPlayer.Init();
				tetriMinoGachaCompleteEffectPlayer.Stop();
		}

		/// <summary>
		/// テトリスのエフェクト更新
		/// </summary>
		private void UpdateObnerixEffect()
		{
				switch( obnerixEffectPhase )
				{
						case ObnerixEffectPhase.AnimePlay_e:
								// This step lasts one frame. Without an Animation component the
								// model stays hidden, but the sequence still moves on.
								if( tetriMinoAnim != null )
								{
										tetriMinoAnim.Play();
										VersionUtility.SetActive(  tetriMino, true );
								}

								waitTime = ANIME_PLAY_WAIT_TIME;
								obnerixEffectPhase = ObnerixEffectPhase.ShowEffect_e;

								break;

						case ObnerixEffectPhase.ShowEffect_e:
								if( waitTime <= 0f )
								{
										SetPlayerScenario();

										PlayMinoShowEffect();

										waitTime = SHOW_EFFECT_WAIT_TIME;

										// The lock-sound thresholds are measured against the
										// SHOW_EFFECT_WAIT_TIME countdown that starts here.
										tetriMinoLineCompleteSETime = MINO_LOCK_SE_TIME;
										obnerixEffectPhase = ObnerixEffectPhase.CompleteEffect_e;
								}

								break;

						case ObnerixEffectPhase.CompleteEffect_e:
								// Plays one lock sound for each threshold the countdown has
								// reached. Played entries are 0 and are skipped, and the loop
								// stops at the first threshold still ahead. Example: with waitTime
								// at 0.37, entries 0.48, 0.45 and 0.38 have fired on this or
								// earlier frames, and the loop breaks at 0.30.
								for( int i = 0; i < tetriMinoLineCompleteSETime.Length; i++ )
								{
										if( tetriMinoLineCompleteSETime[i] == 0f )
										{
												continue;
										}
										if( tetriMinoLineCompleteSETime[i] >= waitTime )
										{
												tetriMinoLineCompleteSETime[i] = 0f;
												SoundManager.PlaySE( SoundManager.SEID.block_lock_e, 1f, 1f, 0f );
										}
										else
										{
												break;
										}
								}

								// The sound loop runs first, so on the frame that ends the
								// countdown every remaining threshold, down to 0.01, has already
								// fired.
								if( waitTime <= 0f )
								{
										SetPlayerScenario();

										PlayMinoLineCompleteEffect();

										waitTime = COMPLETE_EFFECT_WAIT_TIME;

										obnerixEffectPhase = ObnerixEffectPhase.WhiteOut_e;
								}

								break;

						case ObnerixEffectPhase.WhiteOut_e:
								// After COMPLETE_EFFECT_WAIT_TIME, the white fade starts and
								// control returns to UpdateScene through phase. End_e keeps this
								// method idle afterwards.
								if( waitTime <= 0f )
								{
										// 白フェードアウト
										setWhiteFadeOut( WHITE_FADE_OUT_TIME );
										waitTime = 0f;

										phase = Phase.WhiteFadeOut_e;

										obnerixEffectPhase = ObnerixEffectPhase.End_e;
								}

								break;

						case ObnerixEffectPhase.End_e:
								break;
				}
		}

		/// <summary>
		/// テトリミノエフェクトの再生
		/// </summary>
		private void PlayMinoShowEffect()
		{
				for( int i = 0; i < tetriMinoTransforms.Length; i++ )
				{
						Vector3 pos = tetriMinoTransforms[i].position;
						// Transforms whose world x and y are both zero get no spawn effect.
						if(	pos.x == 0f &&
							tetriMinoTransforms[i].position.y == 0f )
						{
								continue;
						}
						
						VersionUtility.SetActive(  tetriMinoShowEffectInfo[i].tetriMinoShowEffect, true );
						tetriMinoShowEffectInfo[i].tetriMinoShowEffectPlayer.SetPosition( tetriMinoTransforms[i].position );
						tetriMinoShowEffectInfo[i].tetriMinoShowEffectPlayer.Play();
				}
		}

		/// <summary>
		/// テトリミノ完成時のエフェクト再生
		/// </summary>
		private void PlayMinoLineCompleteEffect()
		{
				// Both completion effects start on the same frame.
				tetriMinoLineCompleteEffectPlayer.Play();
				tetriMinoGachaCompleteEffectPlayer.Play();
		}

		/// <summary>
		/// プレイヤーシナリオの設定
		/// </summary>
		private bool SetPlayerScenario()
		{
			// Returns false without changing anything once all 17 entries are used; callers take
			// that as the end of the script.
			if( SCENARIO_TYPE.Length <= scenarioKeyCount ){
				return false;
			}
			Localization instance = Localization.instance;
			// Example: index 6 is MascotWithPlayer_e, so the TutorialScenario6 text opens in a
			// tutorialPrologue dialog while the message object stays visible.
			switch( SCENARIO_TYPE[ scenarioKeyCount ] ){
			case TalkCharactor.PlayerWithTap_e:
					VersionUtility.SetActive( playerMessageObj, true );
					VersionUtility.SetActive( tapObj, true );
                    playerMessageText.key = SCENARIO_KEY + scenarioKeyCount;
                    playerMessageText.Localize();
				break;
			case TalkCharactor.PlayerOnly_e:
					VersionUtility.SetActive( playerMessageObj, true );
					VersionUtility.SetActive( tapObj, false );
                    playerMessageText.key = SCENARIO_KEY + scenarioKeyCount;
                    playerMessageText.Localize();
				break;
			case TalkCharactor.MascotWithPlayer_e:
					VersionUtility.SetActive( playerMessageObj, true );
					VersionUtility.SetActive( tapObj, false );
					// Mascot lines appear in a dialog with its background sprite switched off.
					// Closing the dialog calls tutorialScenarioDelegate, which shows the next
					// line.
					DialogBase db = sceneDialogBox("tutorialPrologue", tutorialScenarioDelegate,null,new string[] { instance.Get(SCENARIO_KEY + scenarioKeyCount) });
					db.transform.Find("background").GetComponent<UISprite>().enabled = false;
        		break;
			case TalkCharactor.MascotOnly_e:
					VersionUtility.SetActive( playerMessageObj, false );
					VersionUtility.SetActive( tapObj, false );
					DialogBase db2 = sceneDialogBox("tutorialPrologue", tutorialScenarioDelegate, null, new string[] { instance.Get(SCENARIO_KEY + scenarioKeyCount) });
					db2.transform.Find("background").GetComponent<UISprite>().enabled = false;
        		break;
			}
			// The counter rises for every line shown, so each entry is used exactly once.
			scenarioKeyCount ++;

			return true;
		}

		///タッチ時のコールバック.
		protected bool TouchDelegate(UIMessage instance, System.Object obj)
		{
				// Taps advance the script only in Talk_e and are ignored in other phases. The
				// method always returns false.
				switch( phase )
				{
						case Phase.Talk_e:
								if( SetPlayerScenario() == false )
								{
										// When no line is left, the screen fades out, and
										// FadeOut_e in UpdateScene exits once the fade ends.
										sceneSetFadeOut( 1.0f );
										phase = Phase.FadeOut_e;
								}

								break;	

				}
				
				return false;
		}

		// シナリオの終了用デリゲード
		private void tutorialScenarioDelegate( DialogBoxBase instance, string key, int idx )
		{
				// Dialog closes advance the script in any phase, with the same end handling as
				// TouchDelegate.
				if( SetPlayerScenario() == false )
				{
						sceneSetFadeOut( 1.0f );
						phase = Phase.FadeOut_e;
				}
		}

		/// <summary>
		/// A cancel is treated as a tap, and the method always returns true.
		/// </summary>
		public override bool DefaultCancel()
		{
			this.TouchDelegate(null,null);
			return true;
		}

}
