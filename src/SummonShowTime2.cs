/*
 * Plays an animated summon reveal. AwakeScene loads a camera, three animation rigs held on their
 * first frame, and timing values from a property prefab. StartScene uses the Param from getIO to
 * choose the background, item mino, mascot and whether ten-pull effects load, and builds
 * everything hidden. UpdateScene then runs a phase machine each frame, driven by the models rig's
 * animation frame. It plays effects and sound effects at fixed frames, white-fades the screen and
 * models, and exits by calling the finish delegate. A touch or cancel sets a sticky skip flag,
 * which jumps straight to the fade, and DestroyScene tears every created object down.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SummonShowTime2 : SceneBase {
	/// <summary>
	/// The three ...10_e members make StartScene create the ten staggered effects. Friend variants
	/// select their own background and mino prefab, while Rare and Ticket variants load the same
	/// background and mino prefab names.
	/// </summary>
	public enum GachaType {
		FriendGacha_e = 0,		// フレンドガチャ
		RareGacha_e,			// レアガチャ
		RareGacha10_e,			// レアガチャ10連
		TicketGacha_e,			// チケットガチャ
		FriendGacha10_e,		// フレンドガチャ10連
		TicketGacha10_e,		// チケットガチャ10連
	}

	/// <summary>
	/// The numeric value indexes _MASCOT_OBJECTNAME_TABLE, so the three members line up with its
	/// three entries; a new member needs a new table entry too.
	/// </summary>
	public enum RarityType {
		Normal_e = 0,
		Silver_e ,
		Gold_e	 ,
	}

	/// <summary>
	/// Speed multipliers passed to SetSpeed on the models rig and the ten-pull effect rig in
	/// AwakeScene; the camera rig keeps its default speed.
	/// </summary>
	private const float		_MODELSPARENT_SPEED = 1.0f;
	private const float		_GACHA10EFFECTSPARENT_SPEED = 1.0f;

	/// <summary>
	/// Joined with _SHADER_OUTLINECOLOR to find the shader set on the mascot material; StartScene
	/// looks up the same full path as a literal for the tetrimino materials.
	/// </summary>
	private const string	_SHADERPATH = "Mobile/solmelix/Character/";
	private const string	_SHADER_OUTLINECOLOR = "Outline Add All Color";

	private const string	_CAMERA_PATH = "Prefabs/Camera/";
	private const string	_CAMERA_OBJECTNAME = "GachaDisplayCamera";
	
	private const string	_BACKSCREEN_PREFABPATH = "Prefabs/UI/";
	private const string	_BACKSCREEN_FRIENDGACHA = "BgGacha01";
	private const string	_BACKSCREEN_RAREGACHA = "BgGacha02";
	private const string	_BACKSCREEN_TICKETGACHA = "BgGacha02";

	private const string	_GACHAOBJECT_PATH = "Prefabs/Object/Gacha/";
	private const string	_MODELSPARENT_OBJECTNAME = "gacha_pos01";
	private const string	_GACHA10EFFECTPARENTT_OBJECTNAME = "gacha10_01";
	private const string	_CAMERAPARENT_OBJECTNAME = "gacha_cam01_3";

	/// <summary>
	/// Mascot prefab names indexed by (int)RarityType, in the order Normal_e, Silver_e, Gold_e.
	/// </summary>
	private readonly string[] _MASCOT_OBJECTNAME_TABLE =
	{
		"mdl_0223"
	,	"mdl_1112"
	,	"mdl_1113"
	};
	
	private const string	_itemMino_OBJECTNAME_FRIENDGACHA	= "mdl_y_mino01";
	private const string	_itemMino_OBJECTNAME_RAREGACHA		= "mdl_c_mino01";
	private const string	_itemMino_OBJECTNAME_RAREGACHA10		= "mdl_c_mino01";
	private const string	_itemMino_OBJECTNAME_TICKETGACHA		= "mdl_c_mino01";

	/// <summary>
	/// テトリミノが出現しはじめるフレーム数を定数として設定
	/// </summary>
	private const float		_tetriMinoViewEnableFrame = 36.0f;
	private const string	_TETRIMINO_OBJECTNAME_7_01 = "mdl_mino_7_01";
	private const string	_PARTICLE_PATH = "test_Effects/Cmn/Prefabs/Particle/";
	private const string	_ITEMMINOERASE_EFFECTNAME = "eff_gc01_001_01";
	/// <summary>
	/// Trigger for TetriMinoScaleMax_e: show effects play once the x scale of the second transform
	/// under the tetrimino's "root" reaches this value, so that hierarchy needs at least two
	/// transforms.
	/// </summary>
	public const float		_tetriMinoShowEffectShowTriggerScale = 0.53f;
	private const string	_TETRIMINOSHOW_EFFECTNAME = "eff_gc02_001_01";
	private const string	_TETRIMINOLINECOMPLETE_EFFECTNAME = "eff_gc03_001_01";
	/// <summary>
	/// These frame values, like _tetriMinoViewEnableFrame and _WHITEOUTTIME_STARTFRAME, are
	/// compared with _summonModelsParent.GetFrame(), not with seconds; the phases test them in the
	/// order 36, 83, 93, 130, each phase waiting only for its own threshold.
	/// </summary>
	private const float		_TETRIMINOLINECOMPLETE_SHOWEFFECTFRAME = 83.0f;
	private const string	_TETRIMINOGACHACOMPLETE_EFFECTNAME = "eff_gc04_001_01";
	private const float		_TETRIMINOGACHACOMPLETE_SHOWEFFECTFRAME = 93.0f;
	
	private const string	_GACHA10_EFFECTNAME = "eff_gc05_001_01";

	private const float		_WHITEOUTTIME_STARTFRAME = 130.0f;		// 光るのを開始するまでの時間（Frame）
	private const float		_WHITEOUTTIME_SCREEN = 0.5f;			// 光っている時間（Sec）
	private const float		_WHITEOUTTIME_OBJECT = 0.45f;			// 光っている時間（Sec）
	/// <summary>
	/// Thresholds for GetRarityType; gold is tested first, so 9 or more is gold and 7 or 8 is
	/// silver.
	/// </summary>
	private const int		MASCOT_SILVER_RARITY = 7;
	private const int		MASCOT_GOLD_RARITY = 9;


	/// <summary>
	/// Seconds, read from the SummonShowTime2Property prefab, that Start_e waits after StartScene
	/// before showing the models and starting the rigs.
	/// </summary>
	private float						_stsrtShowTime;
	/// <summary>
	/// When true, the ten-pull effects are created even for single-pull gacha types.
	/// </summary>
	private bool						_EnableGacha10Effect;

	#region Script State
	/// <summary>
	/// UpdateScene advances with _phase++, so the declared order is the playback order; a skip
	/// jumps straight to FadeOutSetup_e.
	/// </summary>
	private enum Phase
	{
		Start_e = 0,
		TetriMinoView_e,
		TetriMinoScaleMax_e,
		TetriMinoLineComplete_e,
		TetriMinoGachaComplete_e,
		Execute_e,
		FadeOutSetup_e,
		FadeOut_e,
		Finish_e,
		Exit_e
	}
	private Phase _phase;

	// 開始時刻
	private float _SceneStartTime;
	#endregion

	// ルートオブジェクト
	private GameObject _root = null;

	// 標準シェーダ
	private Shader _normalShader = null;

	// カメラオブジェクト
	private Camera _camera = null;
	
	// バックスクリーン
	private GameObject _backScreen = null;

	// モデル類
	protected SummonModelsParent _summonModelsParent = null;
	
	// 10 連ガチャ用エフェクト
	protected Gacha10EffectParent _summonGacha10EffectParent = null;
	
	// カメラ
	protected SummonCameraParent _summonCameraParent = null;
	
	// マスコットモデル
	protected GameObject _mascot = null;
	/// <summary>
	/// Stopped at the end of the mascot setup in StartScene and played when Start_e ends.
	/// </summary>
	protected Animation _mascotAnim = null;
	protected Color _mascotColor;

	// マスコットモデルのレンダラ
	private SkinnedMeshRenderer _renderer = null;

	// マスコットモデルのマテリアル
	private Material _material = null;

	// マスコットモデルの色
	private Color _color;

	// ミノ
	protected GameObject _itemMino = null;
	/// <summary>
	/// Its parent, Item_position1 on the models rig, is the anchor that the erase, line-complete
	/// and gacha-complete effects are placed on.
	/// </summary>
	private Transform _itemMinoTrs = null;

	// テトリミノ
	protected GameObject _tetriMino = null;
	protected Animation _tetriMinoAnim = null;
	/// <summary>
	/// Renderers found under the tetrimino's "group2"; disabled in StartScene and enabled at frame
	/// 36 in TetriMinoView_e.
	/// </summary>
	private SkinnedMeshRenderer[] _tetriMinoRendereres;
	/// <summary>
	/// Transforms under the tetrimino's "root"; index i matches _tetriMinoShowEffectInfo[i], and
	/// index 1 drives the scale trigger.
	/// </summary>
	private Transform[] _tetriMinoTransform;
	/// <summary>
	/// Per-renderer material instances with the same length and order as _tetriMinoRendereres; the
	/// object whiteout writes their color.
	/// </summary>
	private Material[] _tetriMinoMaterials = null; // 孫っぽいのがたくさん出る(泣)
	private Shader _tetriMinoNormalShader = null;
	private Color _tetriMinoColor;

	// アイテムミノ消去エフェクト
	private GameObject _itemMinoEraseEffect = null;
	private EffectPlayer _itemMinoEraseEffectPlayer = null;

	// テトリミノエフェクトに必要な情報
	private struct STetriMinoShowEffectInfo
	{
		public GameObject	_tetriMinoShowEffect;
		public EffectPlayer _tetriMinoShowEffectPlayer;
		/// <summary>
		/// False for the entry whose transform is named "root", so no show effect plays there.
		/// </summary>
		public bool			_tetriMinoShowEffectEnable;
	};
	private STetriMinoShowEffectInfo[] _tetriMinoShowEffectInfo;

	// テトリミノライン消去エフェクト
	private GameObject	_tetriMinoLineCompleteEffect = null;
	private EffectPlayer _tetriMinoLineCompleteEffectPlayer = null;
	/// <summary>
	/// Frame times from the property prefab at which a block-lock SE plays during
	/// TetriMinoLineComplete_e; the array length decides how many such sounds exist.
	/// </summary>
	private float[]		_startBlockLockTime;	//	SEを鳴らす時間を5つに分ける
	/// <summary>
	/// Same length as _startBlockLockTime; true means that sound has not played yet, and it is
	/// cleared once played so each plays at most once.
	/// </summary>
	private bool[]		_tetriMinoLineCompleteSEplay;	//	SEを鳴らしたかどうかのフラグ
	
	// テトリミノガチャ終了エフェクト
	private GameObject	_tetriMinoGachaCompleteEffect = null;
	private EffectPlayer _tetriMinoGachaCompleteEffectPlayer = null;
	
	// 10 連ガチャ用のエフェクトに必要な情報
	private struct SSummonGacha10EffectInfo
	{
		public GameObject	_summonGacha10Effect;
		public EffectPlayer _summonGacha10EffectPlayer;
		
		/// <summary>
		/// Frame on _summonGacha10EffectParent at which this effect starts, copied from
		/// EF1_position through EF10_position.
		/// </summary>
		public float		_startFrame;
		/// <summary>
		/// Set once played so updateScene_Gacha10Effect starts each effect only once.
		/// </summary>
		public bool			_summonGacha10EffectEnable;
	};
	/// <summary>
	/// Stays null unless a ten-pull type or _EnableGacha10Effect; updateScene_Gacha10Effect returns
	/// early on null.
	/// </summary>
	private SSummonGacha10EffectInfo[] _summonGacha10EffectInfo = null;

	// 画面が光っている時間
	private float _whiteOutObjectTime;

	// スキップ用オブジェクト
	private GameObject _objTapToSkip = null;

	// 終了の挙動を検出するためのデリゲート
	public delegate void OnFinish();
	/// <summary>
	/// Invoked in Exit_e after sceneExit when set; assigned by SetFinishDelegate.
	/// </summary>
	protected OnFinish _delegateFinish;

	// エフェクト用イテレータ
	protected IEnumerator _iEffectEnumerator = null;

	// スキップフラグ
	protected bool _skip = false;


	/// <summary>
	/// Input read through getIO in StartScene; _reserve is not read in this class.
	/// </summary>
	public class Param
	{
		public int        _reserve;
		public GachaType  _gachaType;
		public RarityType _rareType;

		/// <summary>
		/// _rareType starts at Normal_e; callers set it after construction to get the silver or
		/// gold mascot.
		/// </summary>
		public Param( int reserve, GachaType gachaType )
		{
			_reserve = reserve;
			_gachaType = gachaType;

			_rareType = RarityType.Normal_e;
		}
	}

	/// <summary>
	/// Example: 6 gives Normal_e, 8 gives Silver_e, 9 or 12 gives Gold_e.
	/// </summary>
	public static RarityType GetRarityType(int rare)	{
		if(rare >= MASCOT_GOLD_RARITY)
			return RarityType.Gold_e;
		else if(rare >= MASCOT_SILVER_RARITY)
			return RarityType.Silver_e;
		else
			return RarityType.Normal_e ;
	}


	/// <summary>
	/// Awakes the scene.
	/// </summary>
	protected override void AwakeScene()
	{
		// 標準シェーダ
		_normalShader = Shader.Find(_SHADERPATH + _SHADER_OUTLINECOLOR);

		// Loads the puzzle SEs that DestroyScene releases, then creates the camera and the three
		// rigs and reads timing values; StartScene depends on these rigs already existing.
		SoundManager.LoadPuzzleSE();

		// カメラ読み込み
		GameObject cameraObj = _resMng.CreateObject( _CAMERA_PATH, _CAMERA_OBJECTNAME );
		_camera = cameraObj.GetComponent<Camera>();

		// モデルの親の位置モーションの読み込み
		GameObject aSummonModelsParent   = _resMng.CreateObject( _GACHAOBJECT_PATH, _MODELSPARENT_OBJECTNAME );
		aSummonModelsParent.transform.parent        = this.transform;
		_summonModelsParent   = aSummonModelsParent.GetComponent<SummonModelsParent>();
		if( _summonModelsParent == null )
		{
			Debug.LogError( "モデルたちの親の位置モーションの読み込みに失敗しました。" );
			Debug.Break();
		}
		// Play, Pause then SetTime(0) leaves the rig's animation loaded and held on its first
		// frame until StartScene and UpdateScene drive it.
		_summonModelsParent.Play();
		_summonModelsParent.Pause();
		_summonModelsParent.SetSpeed( _MODELSPARENT_SPEED ); // 再生速度調整
		_summonModelsParent.SetTime( 0 );
		
		// 10 連ガチャ用のエフェクトの親の位置モーションの読み込み
		GameObject aSummonGacha10EffectParent = _resMng.CreateObject( _GACHAOBJECT_PATH, _GACHA10EFFECTPARENTT_OBJECTNAME );
		aSummonGacha10EffectParent.transform.parent = this.transform;
		_summonGacha10EffectParent = aSummonGacha10EffectParent.GetComponent<Gacha10EffectParent>();
		if( _summonGacha10EffectParent == null )
		{
			Debug.LogError( "10 連ガチャのエフェクトの位置モーションの読み込みに失敗しました。" );
			Debug.Break();
		}
		_summonGacha10EffectParent.Play();
		_summonGacha10EffectParent.Pause();
		_summonGacha10EffectParent.SetSpeed( _GACHA10EFFECTSPARENT_SPEED ); // 再生速度調整
		_summonGacha10EffectParent.SetTime( 0 );
		
		// カメラーの親の位置モーションの読み込み
		GameObject aSummonCameraParent   = _resMng.CreateObject( _GACHAOBJECT_PATH, _CAMERAPARENT_OBJECTNAME );
		// Unlike the other two rigs this one is not parented under this object; DestroyScene
		// destroys it explicitly.
		_summonCameraParent   = aSummonCameraParent.GetComponent<SummonCameraParent>();
		if( _summonCameraParent == null )
		{
			Debug.LogError( "カメラの親の位置モーションの読み込みに失敗しました。" );
			Debug.Break();
		}
		_summonCameraParent.Play();
		_summonCameraParent.Pause();
		_summonCameraParent.SetTime( 0 );
		
		// カメラの設定
		_camera.transform.parent                   = _summonCameraParent.transform;
		_camera.transform.localPosition            = Vector3.zero;
		_camera.transform.localRotation            = Quaternion.Euler( 0.0f, -90.0f, 0.0f );
		_screen.convertMultiAspectCamera( _camera );
		_camera.cullingMask = 1 << 9;
		_camera.enabled = true;

		// マスコットの表示する時刻の定数読み込み
		ResourceManager resUI = Singleton< ResourceManager >.GetInstance();
		GameObject secondphase = resUI.CreateObject( _GACHAOBJECT_PATH, "SummonShowTime2Property" ) ;
		SummonShowTime2Property summonShowTime2Data = secondphase.GetComponent<SummonShowTime2Property>();

		// Values are stored in fields before the property object is destroyed below;
		// _startBlockLockTime keeps the array reference read from the component.
		_stsrtShowTime = summonShowTime2Data._startShowTime;

		_EnableGacha10Effect		= summonShowTime2Data._EnableGacha10Effect;
		_startBlockLockTime			= summonShowTime2Data._startBlockLockTime;

		Object.Destroy(secondphase);
	}
	
	/// <summary>
	/// Starts the scene.
	/// </summary>
	protected override void StartScene()
	{
		// Its gacha type picks background, item mino and whether ten-pull effects load; its rarity
		// picks the mascot.
		Param prm = getIO<Param>();

		// ホワイトフェードを消す
		setWhiteFadeIn(0.0f);

		// 開始時刻取得
		_SceneStartTime = Time.time;
		
		// OnException may already have set Exit_e; setup then stops here and UpdateScene goes
		// straight to exiting.
		if (_phase == Phase.Exit_e)
			return;

		// バックスクリーンの読み込み
		string backScreenName = _BACKSCREEN_FRIENDGACHA;
		// Rare and Ticket cases resolve to the same background name; an unknown value logs an
		// error and falls back to the friend background.
		switch(prm._gachaType)	{
		case GachaType.FriendGacha_e	:
		case GachaType.FriendGacha10_e	:
			backScreenName = _BACKSCREEN_FRIENDGACHA;
			break;
		case GachaType.RareGacha_e		:
		case GachaType.RareGacha10_e	:
			backScreenName = _BACKSCREEN_RAREGACHA;
			break;
		case GachaType.TicketGacha_e	:
		case GachaType.TicketGacha10_e	:
			backScreenName = _BACKSCREEN_TICKETGACHA;
			break;
		default:
			Debug.LogError("不明なガチャタイプ( " + prm._gachaType + " )を検出しました。");
			backScreenName = _BACKSCREEN_FRIENDGACHA;
			break;
		}

		_backScreen = _resMng.CreateObject( _BACKSCREEN_PREFABPATH,
					 backScreenName );
		_root = GameObject.Find("GUI Root");
		sceneAddObject( _root, _backScreen );
		// The background sits on layer 10 under "GUI Root", outside this scene camera's layer-9
		// mask.
		sceneSetLayer(_backScreen, 10);
		_backScreen.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

		// マスコット読み込み
		_mascot    = _resMng.CreateObject( _GACHAOBJECT_PATH,
		                                   _MASCOT_OBJECTNAME_TABLE[(int)prm._rareType] );
		_mascotAnim = _mascot.GetComponent<Animation>();
		_renderer   = _mascot.GetComponentInChildren<SkinnedMeshRenderer>();
		_renderer.enabled = true;
		sceneAddObject( gameObject, _mascot );
		sceneSetLayer(_mascot, 9);
		// Parenting to PL1_position makes the mascot follow the models rig's animation.
		Transform mascotPosition = _summonModelsParent.transform.Find("PL1_position");
		_mascot.transform.parent        = mascotPosition;
		_mascot.transform.localPosition = Vector3.zero;
		_mascot.transform.localRotation = Quaternion.Euler(Vector3.zero);

		// マテリアルの設定
		_color     = new Color( 0, 0, 0, 1 );
		// Reading Renderer.material gives this renderer its own material instance; that instance
		// is what the whiteout recolors and DestroyScene destroys.
		_material  = _renderer.material;
		_material.shader = _normalShader;
		// Starts black with full alpha; objectIsWhiteFadeEnd raises the rgb toward white.
		_material.color  = _color;
		_mascotAnim.Stop();
		
		// ミノの読み込み
		string objName_Mino = _itemMino_OBJECTNAME_FRIENDGACHA;
		switch(prm._gachaType)	{
		case GachaType.FriendGacha_e	:
		case GachaType.FriendGacha10_e	:
			objName_Mino = _itemMino_OBJECTNAME_FRIENDGACHA;
			break;
		case GachaType.RareGacha_e		:
		case GachaType.RareGacha10_e	:
			objName_Mino = _itemMino_OBJECTNAME_RAREGACHA;
			break;
		case GachaType.TicketGacha_e	:
		case GachaType.TicketGacha10_e	:
			objName_Mino = _itemMino_OBJECTNAME_TICKETGACHA;
			break;
		default:
			Debug.LogError("不明なガチャタイプ( " + prm._gachaType + " )を検出しました。");
			// The fallback here is the rare mino name, unlike the background switch, whose
			// fallback is the friend background.
			objName_Mino = _itemMino_OBJECTNAME_RAREGACHA;
			break;
		}
		_itemMino = _resMng.CreateObject( _GACHAOBJECT_PATH,
		                                  objName_Mino );
		sceneAddObject( gameObject, _itemMino);
		sceneSetLayer(_itemMino, 9);
		Transform itemMinoPosition = _summonModelsParent.transform.Find("Item_position1");
		_itemMinoTrs = _itemMino.transform;
		_itemMinoTrs.parent = itemMinoPosition;
		_itemMinoTrs.localPosition = Vector3.zero;
		_itemMinoTrs.localRotation = Quaternion.Euler(Vector3.zero);
		_itemMinoTrs.localScale    = new Vector3(1.0f, 1.0f, 1.0f);
		
		// テトリミノの読み込み
		_tetriMino = _resMng.CreateObject( _GACHAOBJECT_PATH,
		                                   _TETRIMINO_OBJECTNAME_7_01 );
		_tetriMinoAnim     = _tetriMino.GetComponent<Animation>();

		// 確立のないルートはそのセットされているので、孫のみとする
		_tetriMinoRendereres= VersionUtility.GetComponentsInChildren<SkinnedMeshRenderer>(_tetriMino.transform.Find("group2"));
		_tetriMinoTransform= VersionUtility.GetComponentsInChildren<Transform>(_tetriMino.transform.Find("root"));

		_tetriMinoNormalShader = Shader.Find("Mobile/solmelix/Character/Outline Add All Color");
		_tetriMinoColor     = new Color( 0, 0, 0, 1 );
		// One material instance per renderer at the same index; renderers start disabled so the
		// tetrimino stays invisible until frame 36 even after its object is activated.
		_tetriMinoMaterials = new Material[_tetriMinoRendereres.Length];
		for( int i = 0; i < _tetriMinoRendereres.Length; i++ )
		{
			_tetriMinoMaterials[i]        = _tetriMinoRendereres[i].material;
			_tetriMinoMaterials[i].shader = _tetriMinoNormalShader;
			_tetriMinoMaterials[i].color  = _tetriMinoColor;
			_tetriMinoRendereres[i].enabled = false;
		}
		sceneAddObject( gameObject, _tetriMino);
		sceneSetLayer(_tetriMino, 9);
		Transform tetriMinoPosition = _summonModelsParent.transform.Find("Mino_position1");

		// Setting parent keeps the world transform by default, which can change localScale;
		// restoring the saved value keeps the prefab's own local scale under Mino_position1.
		Vector3 oldscale = _tetriMino.transform.localScale;

		_tetriMino.transform.parent = tetriMinoPosition;
		_tetriMino.transform.localPosition = Vector3.zero;
		_tetriMino.transform.localRotation = Quaternion.Euler(Vector3.zero);

		_tetriMino.transform.localScale = oldscale;

		_tetriMinoAnim.Stop();

		// アイテムミノ消去エフェクトの読み込み
		_itemMinoEraseEffect = _resMng.CreateObject( _PARTICLE_PATH,
		                                             _ITEMMINOERASE_EFFECTNAME );
		sceneAddObject( gameObject, _itemMinoEraseEffect );
		sceneSetLayer(_itemMinoEraseEffect, 9);
		Transform itemPosition_Effect = _summonModelsParent.transform.Find("Item_position1");
		sceneAddObject( gameObject, _itemMinoEraseEffect );
		sceneSetLayer(_itemMinoEraseEffect, 9);
		VersionUtility.SetActive( _itemMinoEraseEffect, false);
		_itemMinoEraseEffectPlayer = _itemMinoEraseEffect.GetComponent<EffectPlayer>();
		_itemMinoEraseEffectPlayer.Init();
		_itemMinoEraseEffectPlayer.Stop();
		// The erase effect starts at Item_position1's local pose; TetriMinoView_e moves it to that
		// point's world position just before playing.
		_itemMinoEraseEffectPlayer.Translate( itemPosition_Effect.localPosition );
		_itemMinoEraseEffectPlayer.Rotate( itemPosition_Effect.localRotation.eulerAngles );
		
		// テトリミノエフェクトの読み込み
		_tetriMinoShowEffectInfo = new STetriMinoShowEffectInfo[_tetriMinoTransform.Length];
		for( int i = 0; i < _tetriMinoShowEffectInfo.Length; i++ )
		{
			_tetriMinoShowEffectInfo[i]._tetriMinoShowEffect = _resMng.CreateObject( _PARTICLE_PATH,
			                                                                         _TETRIMINOSHOW_EFFECTNAME );
			Transform itemPosition_Effect_Show = _summonModelsParent.transform.Find("Item_position1");
			sceneAddObject( gameObject, _tetriMinoShowEffectInfo[i]._tetriMinoShowEffect );
			sceneSetLayer(_tetriMinoShowEffectInfo[i]._tetriMinoShowEffect, 9);
			VersionUtility.SetActive( _tetriMinoShowEffectInfo[i]._tetriMinoShowEffect, false );
			_tetriMinoShowEffectInfo[i]._tetriMinoShowEffectPlayer = _tetriMinoShowEffectInfo[i]._tetriMinoShowEffect.GetComponent<EffectPlayer>();
			_tetriMinoShowEffectInfo[i]._tetriMinoShowEffectPlayer.Init();
			_tetriMinoShowEffectInfo[i]._tetriMinoShowEffectPlayer.Stop();
			_tetriMinoShowEffectInfo[i]._tetriMinoShowEffectPlayer.Translate( itemPosition_Effect_Show.localPosition );
			_tetriMinoShowEffectInfo[i]._tetriMinoShowEffectPlayer.Rotate( itemPosition_Effect_Show.localRotation.eulerAngles );
			_tetriMinoShowEffectInfo[i]._tetriMinoShowEffectEnable = _tetriMinoTransform[i].name != "root" ? true : false;
		}

		// テトリミノライン消去エフェクトの読み込み
		_tetriMinoLineCompleteEffect = _resMng.CreateObject( _PARTICLE_PATH,
		                                                     _TETRIMINOLINECOMPLETE_EFFECTNAME );
		Transform itemPosition_Effect_TetriMinoLineComplete = _summonModelsParent.transform.Find("Item_position1");
		sceneAddObject( gameObject, _tetriMinoLineCompleteEffect );
		sceneSetLayer(_tetriMinoLineCompleteEffect, 9);
		VersionUtility.SetActive( _tetriMinoLineCompleteEffect, false );
		_tetriMinoLineCompleteEffectPlayer = _tetriMinoLineCompleteEffect.GetComponent<EffectPlayer>();
		_tetriMinoLineCompleteEffectPlayer.Init();
		_tetriMinoLineCompleteEffectPlayer.Stop();
		// Only rotation is set here; UpdateScene moves this effect onto Item_position1's world
		// position every frame.
		_tetriMinoLineCompleteEffectPlayer.Rotate( itemPosition_Effect_TetriMinoLineComplete.localRotation.eulerAngles );

		// ガチャ終了音は合わせて一回
		_tetriMinoLineCompleteSEplay = new bool[_startBlockLockTime.Length];
		for (int i = 0; i < _tetriMinoLineCompleteSEplay.Length; i++) {
			_tetriMinoLineCompleteSEplay[i] = true;
		}

		// テトリミノガチャ終了エフェクトの読み込み
		_tetriMinoGachaCompleteEffect = _resMng.CreateObject( _PARTICLE_PATH,
		                                                      _TETRIMINOGACHACOMPLETE_EFFECTNAME );
		Transform itemPosition_Effect_TetriMinoGachaComplete = _summonModelsParent.transform.Find("Item_position1");
		sceneAddObject( gameObject, _tetriMinoGachaCompleteEffect );
		sceneSetLayer(_tetriMinoGachaCompleteEffect, 9);
		VersionUtility.SetActive( _tetriMinoGachaCompleteEffect, false );
		_tetriMinoGachaCompleteEffectPlayer = _tetriMinoGachaCompleteEffect.GetComponent<EffectPlayer>();
		_tetriMinoGachaCompleteEffectPlayer.Init();
		_tetriMinoGachaCompleteEffectPlayer.Stop();
		_tetriMinoGachaCompleteEffectPlayer.Rotate( itemPosition_Effect_TetriMinoGachaComplete.localRotation.eulerAngles );

		// 10 連ガチャのエフェクトを読み込み
		if( prm._gachaType == GachaType.RareGacha10_e || prm._gachaType == GachaType.FriendGacha10_e ||prm._gachaType == GachaType.TicketGacha10_e || _EnableGacha10Effect)	{
			_summonGacha10EffectInfo = new SSummonGacha10EffectInfo[10];
			for( int i = 0; i < 10; i++ )
			{
				// エフェクト読み込み
				_summonGacha10EffectInfo[i]._summonGacha10Effect = _resMng.CreateObject( _PARTICLE_PATH,
				                                                                         _GACHA10_EFFECTNAME );
				
				// 親の位置モーションへのエフェクト設定情報取得
				Transform parentTransform = _summonGacha10EffectParent.transform.Find( Gacha10EffectParent._effectsItemPosName[i] );
				if( parentTransform == null )
				{
					Debug.LogError( "10 連ガチャのエフェクト用モーションの " + i + " 番目のモーションの取得に失敗しました。" );
					Debug.Break();
				}
				
				sceneAddObject( gameObject, _summonGacha10EffectInfo[i]._summonGacha10Effect );
				sceneSetLayer(_summonGacha10EffectInfo[i]._summonGacha10Effect, 9);
				VersionUtility.SetActive( _summonGacha10EffectInfo[i]._summonGacha10Effect, false );
				_summonGacha10EffectInfo[i]._summonGacha10EffectPlayer = _summonGacha10EffectInfo[i]._summonGacha10Effect.GetComponent<EffectPlayer>();
				_summonGacha10EffectInfo[i]._summonGacha10EffectPlayer.Init();
				_summonGacha10EffectInfo[i]._summonGacha10EffectPlayer.Stop();
				_summonGacha10EffectInfo[i]._summonGacha10EffectPlayer.Rotate( parentTransform.localRotation.eulerAngles );
				// Parented under its named rig child at zero local pose so it follows that child's
				// animation.
				_summonGacha10EffectInfo[i]._summonGacha10EffectPlayer.transform.parent = parentTransform;
				_summonGacha10EffectInfo[i]._summonGacha10EffectPlayer.transform.localPosition = Vector3.zero;
				_summonGacha10EffectInfo[i]._summonGacha10EffectPlayer.transform.localRotation = Quaternion.Euler( Vector3.zero );
				switch( i )
				{
				case 0: _summonGacha10EffectInfo[i]._startFrame = _summonGacha10EffectParent.EF1_position; break;
				case 1: _summonGacha10EffectInfo[i]._startFrame = _summonGacha10EffectParent.EF2_position; break;
				case 2: _summonGacha10EffectInfo[i]._startFrame = _summonGacha10EffectParent.EF3_position; break;
				case 3: _summonGacha10EffectInfo[i]._startFrame = _summonGacha10EffectParent.EF4_position; break;
				case 4: _summonGacha10EffectInfo[i]._startFrame = _summonGacha10EffectParent.EF5_position; break;
				case 5: _summonGacha10EffectInfo[i]._startFrame = _summonGacha10EffectParent.EF6_position; break;
				case 6: _summonGacha10EffectInfo[i]._startFrame = _summonGacha10EffectParent.EF7_position; break;
				case 7: _summonGacha10EffectInfo[i]._startFrame = _summonGacha10EffectParent.EF8_position; break;
				case 8: _summonGacha10EffectInfo[i]._startFrame = _summonGacha10EffectParent.EF9_position; break;
				case 9: _summonGacha10EffectInfo[i]._startFrame = _summonGacha10EffectParent.EF10_position; break;
				default:
					Debug.LogError( "不明な 10 連ガチャ用エフェクトのインデックス( " + i + " )を検出しました。" );
					Debug.Break();
					break;
				}
				_summonGacha10EffectInfo[i]._summonGacha10EffectEnable = false;
			}
		}
		
		// スキップ用オブジェクトの読み込み
		GameObject obj;
		// The prefab's local position and scale are saved before sceneAddObject places it under
		// _uiSysRoot and restored afterwards.
		obj = _resMng.CreateObject(_BACKSCREEN_PREFABPATH, "TapToSkip");
		Vector3 pos   = obj.transform.localPosition;
		Vector3 scale = obj.transform.localScale;
		sceneAddObject(_uiSysRoot, obj);
		sceneSetLayer(obj, 8);
		obj.transform.localPosition = pos;
		obj.transform.localScale    = scale;
		_objTapToSkip               = obj;
		
		// 1F目は不可視状態とする	
		VersionUtility.SetActive( _mascot, false );
		VersionUtility.SetActive( _itemMino, false );
		VersionUtility.SetActive( _tetriMino, false );
		
		// Resum then Stop leaves all three rigs stopped; Start_e calls Play on each when the delay
		// passes.
		_summonModelsParent.Resum();
		_summonCameraParent.Resum();
		_summonGacha10EffectParent.Resum();
		_summonModelsParent.Stop();
		_summonCameraParent.Stop();
		_summonGacha10EffectParent.Stop();

	}


	/// <summary>
	/// ミノ表示エフェクトを実行
	/// イテレータ方式で、処理が実行できた場合にはtrue、処理が終了した場合にはfalseを返す
	/// 再利用を考えて、処理が終了した後にも、頭に戻られるようにしておいてください
	/// </summary>
	/// <returns>処理あり:true、処理終了:false</returns>
	private IEnumerator playMinoShowEffect()
	{
		// First MoveNext moves every enabled show effect onto its tetrimino transform's current
		// world position, plays it and yields true; the next MoveNext ends and returns false.
		// Calling the method again gives a fresh iterator for a replay.
		for( int i = 0; i < _tetriMinoTransform.Length; i++ )
		{
			if( _tetriMinoShowEffectInfo[i]._tetriMinoShowEffectEnable == true )
			{
				_tetriMinoShowEffectInfo[i]._tetriMinoShowEffectPlayer.SetPosition( _tetriMinoTransform[i].position );
				_tetriMinoShowEffectInfo[i]._tetriMinoShowEffectPlayer.Play();
			}
		}
		yield return true;
	}

	/// <summary>
	/// ミノ消去エフェクトを実行
	/// イテレータ方式で、処理が実行できた場合にはtrue、処理が終了した場合にはfalseを返す
	/// 再利用を考えて、処理が終了した後にも、頭に戻られるようにしておいてください
	/// </summary>
	/// <returns>処理あり:true、処理終了:false</returns>
	private IEnumerator playMinoEraseEffect()
	{
		// Same one-step pattern: the first MoveNext plays the erase effect and returns true, the
		// second returns false.
		_itemMinoEraseEffectPlayer.Play();
		yield return true;
	}

	/// <summary>
	/// ミノLineCompleteエフェクトを実行
	/// イテレータ方式で、処理が実行できた場合にはtrue、処理が終了した場合にはfalseを返す
	/// 再利用を考えて、処理が終了した後にも、頭に戻られるようにしておいてください
	/// </summary>
	/// <returns>処理あり:true、処理終了:false</returns>
	private IEnumerator playMinoLineCompleteEffect()
	{
		// First MoveNext plays the line-complete effect; the next returns false.
		_tetriMinoLineCompleteEffectPlayer.Play();
		yield return true;
	}

	/// <summary>
	/// ミノガチャ終了エフェクトを実行
	/// イテレータ方式で、処理が実行できた場合にはtrue、処理が終了した場合にはfalseを返す
	/// 再利用を考えて、処理が終了した後にも、頭に戻られるようにしておいてください
	/// </summary>
	/// <returns>処理あり:true、処理終了:false</returns>
	private IEnumerator playMinoGachaCompleteEffect()
	{
		// First MoveNext plays the gacha-complete effect; the next returns false.
		_tetriMinoGachaCompleteEffectPlayer.Play();
		yield return true;
	}

	/// <summary>
	/// シーン更新
	/// </summary>
	protected override void UpdateScene()
	{
		// _iEffectEnumerator holds the effect iterator prepared by the previous phase; most phases
		// call MoveNext once to play it and then store the next one.
		switch(_phase) {
		case Phase.Start_e:

			// 開始時刻を超えているか？
			if(Time.time - _SceneStartTime > _stsrtShowTime) {

				// Example: with _stsrtShowTime 0.5, this runs on the first frame where more than
				// 0.5 s have passed since StartScene.
				VersionUtility.SetActive( _mascot, true );
				VersionUtility.SetActive( _itemMino, true );
				VersionUtility.SetActive( _tetriMino, true );
				
				_summonModelsParent.Play();
				_summonCameraParent.Play();
				_summonGacha10EffectParent.Play();

				_mascotAnim.Play();
				_tetriMinoAnim.Play();
							
				// 最初の演出である、アイテム消去時のみをエフェクトを生成
				_iEffectEnumerator = playMinoEraseEffect();
				
				_phase++;
				break;
			}
			
			break;
			
		// Start_e does not check for a skip, but checkSkip keeps _skip set, so a tap during the
		// start delay takes effect here.
		case Phase.TetriMinoView_e:
			// スキップ確認
			if (checkSkip()) {
				// superover防止のため、FadeOutSetup後はループしない
				_phase = Phase.FadeOutSetup_e;
				break;
			}

			if( _summonModelsParent.GetFrame() >= _tetriMinoViewEnableFrame )
			{
				for( int i = 0; i < _tetriMinoRendereres.Length; i++ )
				{
					_tetriMinoRendereres[i].enabled = true;
				}
				// At frame 36 the erase effect is moved to Item_position1's world position, played
				// by MoveNext, and the show-effect iterator is prepared.
				_itemMinoEraseEffectPlayer.SetPosition( _itemMinoTrs.parent.position );
				_iEffectEnumerator.MoveNext();
				_iEffectEnumerator = playMinoShowEffect();
				SoundManager.PlaySE(SoundManager.SEID.payment_e);
				_phase++;
			}
			break;
		
		case Phase.TetriMinoScaleMax_e:
			// スキップ確認
			if (checkSkip()) {
				// superover防止のため、FadeOutSetup後はループしない
				_phase = Phase.FadeOutSetup_e;
				break;
			}

			// Trace: on the first frame the scale is at least 0.53, MoveNext plays all show
			// effects and returns true, so the phase stays. On the next frame with the scale still
			// at or above 0.53, MoveNext returns false, the line-complete effect is prepared and
			// the phase advances.
			if( _tetriMinoTransform[1].localScale.x >= _tetriMinoShowEffectShowTriggerScale )
			{
				if( _iEffectEnumerator.MoveNext() == false )
				{
					// Only rotation is updated, from Item_position1's local rotation.
					_tetriMinoLineCompleteEffectPlayer.Rotate( _itemMinoTrs.parent.localRotation.eulerAngles );	// Rotationのみ更新
					_iEffectEnumerator = playMinoLineCompleteEffect();
					_phase++;
				}
			}
			break;
			
		case Phase.TetriMinoLineComplete_e:
			// スキップ確認
			if (checkSkip()) {
				// superover防止のため、FadeOutSetup後はループしない
				_phase = Phase.FadeOutSetup_e;
				break;
			}

			// ブロック固定SE
			for(int i=0;i<_tetriMinoLineCompleteSEplay.Length;i++)	{
				// Each SE plays once when the frame reaches its time, and several can fire on the
				// same frame; a time not reached before frame 83 ends this phase never plays.
				if(_tetriMinoLineCompleteSEplay[i] && _summonModelsParent.GetFrame() >= _startBlockLockTime[i])	{
					SoundManager.PlaySE(SoundManager.SEID.block_lock_e);
					_tetriMinoLineCompleteSEplay[i] = false;
				}
			}

			// ミノガチャ完成エフェクト
			if( _summonModelsParent.GetFrame() >= _TETRIMINOLINECOMPLETE_SHOWEFFECTFRAME )
			{
				// Plays the line-complete effect and prepares the gacha-complete one.
				_iEffectEnumerator.MoveNext();
				_iEffectEnumerator = playMinoGachaCompleteEffect();
				_phase++;
			}
			break;
		
		case Phase.TetriMinoGachaComplete_e:
			// スキップ確認
			if (checkSkip()) {
				// superover防止のため、FadeOutSetup後はループしない
				_phase = Phase.FadeOutSetup_e;
				break;
			}

			// At frame 93 this plays the gacha-complete effect and SE; that iterator is not
			// advanced again.
			if( _summonModelsParent.GetFrame() >= _TETRIMINOGACHACOMPLETE_SHOWEFFECTFRAME )
			{
				// ミノガチャ完成エフェクトのアニメーション実行
				_iEffectEnumerator.MoveNext();
				SoundManager.PlaySE(SoundManager.SEID.stock_open_L_e);
				_phase++;
			}
			break;
		
		case Phase.Execute_e:
			// スキップ確認
			if (checkSkip()) {
				// superover防止のため、FadeOutSetup後はループしない
				_phase = Phase.FadeOutSetup_e;
				break;
			}

			// At frame 130 the normal path reaches the fade; skip paths land in FadeOutSetup_e
			// directly.
			if( _summonModelsParent.GetFrame() >= _WHITEOUTTIME_STARTFRAME )
			{
				_phase++;
			}
			break;

		case Phase.FadeOutSetup_e:
			// Runs for one frame: starts the 0.5 s screen fade and resets the object whiteout
			// counter.
			setWhiteFadeOut(_WHITEOUTTIME_SCREEN);
			whiteOutObject();
			++_phase;
			break;
		
		case Phase.FadeOut_e:
			// Both results are taken before the test, so objectIsWhiteFadeEnd keeps brightening
			// the objects every frame even while the screen fade is still running.
			bool e1 = sceneIsWhiteFadeEnd();
			bool e2 = objectIsWhiteFadeEnd();
			if (e1 == true && e2 == true) {
				_phase++;
			}
			break;

		case Phase.Finish_e:
			_phase++;
			break;

		case Phase.Exit_e:
			sceneExit();
			if (_delegateFinish != null) {
				_delegateFinish();
			}
			break;

		default:
			Debug.LogError("不明なフェーズ(" + _phase + ")を検出しました。");
			Debug.Break();
			break;
		}
		
		// テトリミノエフェクトを表示される位置に配置し直す
		if( _itemMinoTrs != null )
		{
			// After every phase step, the line-complete effect follows Item_position1's world
			// position and local rotation, and the gacha-complete effect follows its position
			// only; each is moved only while its EffectPlayer component is enabled.
			Transform trs = _itemMinoTrs.parent;
			if( _tetriMinoLineCompleteEffectPlayer != null )
			{
				if( _tetriMinoLineCompleteEffectPlayer.enabled == true )
				{
					Transform effectTrs = _tetriMinoLineCompleteEffectPlayer.transform;
					effectTrs.position = trs.position;
					effectTrs.localRotation = trs.localRotation;
				}
			}
			if( _tetriMinoGachaCompleteEffectPlayer != null )
			{
				if( _tetriMinoGachaCompleteEffectPlayer.enabled == true )
				{
					Transform effectTrs = _tetriMinoGachaCompleteEffectPlayer.transform;
					effectTrs.position = trs.position;
				}
			}
		}

		// 10 連ガチャのエフェクトのシーン更新
		updateScene_Gacha10Effect();
	}

	/// <summary>
	/// 10 連ガチャのエフェクトのシーン更新
	/// </summary>
	protected void updateScene_Gacha10Effect()
	{
		// Null when the ten-pull effects were not created.
		if( _summonGacha10EffectInfo == null )
		{
			return;
		}
		
		for( int i = 0; i < _summonGacha10EffectInfo.Length; i++ )
		{
			// Runs every frame in every phase; each effect starts on the first frame the ten-pull
			// rig reaches its start frame and is then marked so it never restarts.
			if( _summonGacha10EffectInfo[i]._summonGacha10EffectEnable == false &&
				_summonGacha10EffectParent.GetFrame() >= _summonGacha10EffectInfo[i]._startFrame )
			{
				_summonGacha10EffectInfo[i]._summonGacha10EffectPlayer.Play();
				_summonGacha10EffectInfo[i]._summonGacha10EffectEnable = true;
			}
		}
	}

	/// <summary>
	/// シーン消去
	/// </summary>
	protected override void DestroyScene()
	{

		// MASCOT
		if( _mascot != null )
		{
			// Every reference is null-checked before it is destroyed and cleared, so teardown also
			// copes with a scene stopped partway through setup.
			Object.Destroy( _mascot );
			_mascot = null;
		}

		// MESH RENDERER
		if( _renderer != null )
		{
			Object.Destroy( _renderer );
			_renderer = null;
		}

		// MATERIAL
		if( _material != null )
		{
			Object.Destroy( _material );
			_material = null;
		}

		// オブジェクト
		if( _objTapToSkip != null )
		{
			Object.Destroy( _objTapToSkip );
			_objTapToSkip = null;
		}


		// ミノ
		if( _itemMino != null )
		{
			Object.Destroy( _itemMino );
			_itemMino = null;
		}
		
		// テトリミノ
		if( _tetriMino != null )
		{
			Object.Destroy( _tetriMino );
			_tetriMino = null;
		}
		
		// テトリミノ系
		if( _tetriMinoRendereres != null )
		{
			for( int i = 0; i < _tetriMinoRendereres.Length; i++ )
			{
				if( _tetriMinoRendereres[i] != null )
				{
					// Destroys the renderer components; the tetrimino object itself is destroyed
					// above.
					Object.Destroy( _tetriMinoRendereres[i] );
					_tetriMinoRendereres[i] = null;
				}
			}
		}
		if( _tetriMinoTransform != null )
		{
			for( int i = 0; i < _tetriMinoTransform.Length; i++ )
			{
				if( _tetriMinoTransform[i] != null )
				{
					Object.Destroy( _tetriMinoTransform[i] );
					_tetriMinoTransform[i] = null;
				}
			}
		}
		if( _tetriMinoMaterials != null )
		{
			for( int i = 0; i < _tetriMinoMaterials.Length; i++ )
			{
				if( _tetriMinoMaterials[i] != null )
				{
					// Destroys the material instances created by reading .material in StartScene.
					Object.Destroy( _tetriMinoMaterials[i] );
					_tetriMinoMaterials[i] = null;
				}
			}
		}
		
		// エフェクト
		if( _itemMinoEraseEffect != null )
		{
			Object.Destroy( _itemMinoEraseEffect );
			_itemMinoEraseEffect = null;
		}
		// The player component belongs to the destroyed effect object, so only the reference is
		// cleared.
		_itemMinoEraseEffectPlayer = null;
		if( _tetriMinoShowEffectInfo != null )
		{
			for( int i = 0; i < _tetriMinoShowEffectInfo.Length; i++ )
			{
				if( _tetriMinoShowEffectInfo[i]._tetriMinoShowEffect != null )
				{
					Object.Destroy( _tetriMinoShowEffectInfo[i]._tetriMinoShowEffect );
					_tetriMinoShowEffectInfo[i]._tetriMinoShowEffect = null;
				}
				_tetriMinoShowEffectInfo[i]._tetriMinoShowEffectPlayer = null;
			}
		}
		
		// テトリミノライン消去エフェクトの削除
		if( _tetriMinoLineCompleteEffect != null )
		{
			Object.Destroy( _tetriMinoLineCompleteEffect );
			_tetriMinoLineCompleteEffect = null;
		}
		_tetriMinoLineCompleteEffectPlayer = null;
		
		// テトリミノガチャ完成エフェクトの削除
		if( _tetriMinoGachaCompleteEffect != null )
		{
			Object.Destroy( _tetriMinoGachaCompleteEffect );
			_tetriMinoGachaCompleteEffect = null;
		}
		_tetriMinoGachaCompleteEffectPlayer = null;
		
		// バックスクリーン
		if( _backScreen != null )
		{
			Object.Destroy( _backScreen );
			_backScreen = null;
		}
		
		// カメラ
		if( _camera != null )
		{
			// Destroys the whole camera GameObject, not just the Camera component.
			Object.Destroy( _camera.gameObject );
			_camera = null;
		}

		// モデルたちの親
		if( _summonModelsParent != null )
		{
			Object.Destroy( _summonModelsParent.gameObject );
			_summonModelsParent = null;
		}
		
		// 10 連ガチャ用エフェクトの親
		if( _summonGacha10EffectParent != null )
		{
			Object.Destroy( _summonGacha10EffectParent.gameObject );
			_summonGacha10EffectParent = null;
		}
		
		// カメラパラメーター制御用の親
		if( _summonCameraParent != null )
		{
			Object.Destroy( _summonCameraParent.gameObject );
			_summonCameraParent = null;
		}

		// Pairs with LoadPuzzleSE in AwakeScene.
		SoundManager.ReleasePuzzleSE();
	}

	/// <summary>
	/// 終了時刻を検出するデリゲートのセット
	/// </summary>
	/// <param name="method">呼び出されるメソッド</param>
	public void SetFinishDelegate(OnFinish method)
	{
		// Replaces any earlier delegate; only one is kept.
		_delegateFinish = method;
	}

	// メソッド
	/// <summary>
	/// スキップチェック
	/// </summary>
	/// <returns>スキップの状態</returns>
	private bool checkSkip()
	{
		// スキップしていたらスキップ可能
		if (_skip == true)
		{
			// _skip is sticky: once set by a touch or DefaultCancel, every later call returns
			// true.
			return true;
		}

		// タッチが一回でもしていたらスキップ
		if (Input.touchCount > 0)
		{
			// Any frame with at least one touch counts, without waiting for release.
			_skip = true;
		}

		// スキップか？
		return _skip;
	}

	
	/// <summary>
	/// オブジェクトのホワイトアウト開始
	/// </summary>
	private void whiteOutObject()
	{
		// カウンタをリセットしてホワイトアウト開始
		_whiteOutObjectTime = 0.0f;
	}
	
	/// <summary>
	/// オブジェクトのホワイトアウト終了状態か
	/// </summary>
	/// <returns>終了状態</returns>
	private bool objectIsWhiteFadeEnd()
	{
		// Returns false while fading. Each call adds deltaTime to the counter and raises the
		// shared rgb of the mascot and tetrimino by deltaTime / 0.45. Example at 30 fps (deltaTime
		// about 0.033): each step is about 0.074, so black reaches about white in about 14 calls,
		// after which this returns true.
		bool ret = true;
		
		if (_whiteOutObjectTime < _WHITEOUTTIME_OBJECT)
		{
			// 画面を光らせる
			_whiteOutObjectTime += Time.deltaTime;
			
			_color.r += Mathf.Min( Time.deltaTime / _WHITEOUTTIME_OBJECT, 1.0f );
			_color.g  = _color.r;
			_color.b  = _color.r;
			_material.color    = _color;
			// Loops over the renderer count to index materials; both arrays were built with the
			// same length.
			for( int i = 0; i < _tetriMinoRendereres.Length; i++ )
			{
				_tetriMinoMaterials[i].color    = _color;
			}
			ret = false;
		}
		
		return ret;
	}

	/// <summary>
	/// キャンセルボタン処理
	/// </summary>
	/// <returns>キャンセルを受け付けたか</returns>
	override public bool DefaultCancel()
	{
		// デフォルトキャンセルボタンを無効にする
		_skip = true;
		// A cancel becomes a skip, taking effect at the next checkSkip; returning true reports the
		// cancel as handled.
		return true;
	}

	/// <summary>
	/// Any exception routes to Exit_e, so the next update exits and calls the finish delegate; if
	/// it comes before StartScene, setup stops early.
	/// </summary>
	public override void OnException(System.Exception e)
	{
		_phase = Phase.Exit_e;
	}
}
