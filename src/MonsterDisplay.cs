/*
 * Shows one monster's 3D model in its own camera viewport, with an optional detail window, an
 * aura, confetti particles and a synthesis-success effect. The caller supplies a Param that the
 * scene reads through getIO<Param>(). StartScene copies the pre-change stats and calls
 * SetUserMonsterDataInfo, which builds the detail UI and resets the phase. UpdateScene then runs a
 * phase machine: load the model asynchronously, place camera and model, fire the completion
 * delegate and aura, and each frame fade in, rotate by touch drag with inertia, track flicks and
 * play requested random motions. Exit fades the model out before ending the scene, and the
 * favorite button posts its new state to the server and reverts the toggle if the reply does not
 * confirm it.
 */
using System;
using UnityEngine;


//======================================================================
//      モンスター情報表示UI
//==============================================================================

public class MonsterDisplay : SceneBase{

    /// <summary>
    /// Initialization bundle read through getIO&lt;Param&gt;(); each constructor chooses the detail
    /// type and mode flags for one kind of caller. mInfo is later overwritten by
    /// SetUserMonsterDataInfo, isLibrary/isRaid/isGacha pick the viewport in createModel,
    /// nAddEffect and nAddSuccessCondition drive initAddEffect, and bAuraEffect and
    /// onInitCompletedDelegate are used when the phase reaches InitCompleted_e.
    /// </summary>
    public class Param {
        public UserMonsterData.Info mInfo;
        public MonsterDisplay.PreInfo mPreInfo;
        public bool isShowInfo;
        /// <summary>
        /// Bit mask of EAddEffect flags; each set bit yields one confetti player in initAddEffect,
        /// so a value of 3 (Confetti1_e | Confetti2_e) creates two players.
        /// </summary>
        public int nAddEffect;
        public bool bAuraEffect;
        /// <summary>
        /// Bit mask of EAddSuccessCondition flags; only GreatSuccsess_e and SuperGreatSuccsess_e
        /// choose an effect in initAddEffect, and the latter wins when both are set.
        /// </summary>
        public int nAddSuccessCondition;
        public MonsterDetailWindow.DetailType    eDetailType;
        public bool isRaid;
        public bool isLibrary;
        public bool isGacha;

        /// <summary>
        /// Invoked once when initialization reaches InitCompleted_e, or once from LoadModel_e when
        /// the model cannot be loaded, so a caller waiting on it is released in both outcomes.
        /// </summary>
        public MonsterDisplay.OnInitComplete     onInitCompletedDelegate;

        /// <summary>
        /// Owned-monster overload: keeps the given info object itself and uses the normal_e detail
        /// layout.
        /// </summary>
        public Param(UserMonsterData.Info info, bool showInfo, int dummy = 0, MonsterDisplay.OnInitComplete onInitCompletedDelegateParam = null,
            int nAddEffectParam = 0, bool bAuraEffectParam = true, int nAddSuccessConditionParam = 0, bool isGacha = false)
        {
            mInfo           = info;
            mPreInfo        = null;
            this.isShowInfo = showInfo;
            nAddEffect      = nAddEffectParam;
            bAuraEffect     = bAuraEffectParam;
            nAddSuccessCondition = nAddSuccessConditionParam;
            eDetailType = MonsterDetailWindow.DetailType.normal_e;
            isRaid          = false;
            isLibrary       = false;
            this.isGacha    = isGacha;
            onInitCompletedDelegate  = onInitCompletedDelegateParam;
        }

		//※ 新規作成
		public Param( UserMonsterData.Info info, MonsterDisplay.PreInfo preInfo, bool showInfo, int dummy = 0, MonsterDisplay.OnInitComplete onInitCompletedDelegateParam = null,
			int nAddEffectParam = 0, bool bAuraEffectParam = true, int nAddSuccessConditionParam = 0 ){
			// Overload carrying the stats before a change; StartScene copies mPreInfo into
			// _mPreInfo, and SetUserMonsterDataInfo passes it to the detail window as PreInfo,
			// using the conbine_e layout.
			mInfo			= info;
			mPreInfo		= preInfo;
			this.isShowInfo	= showInfo;
			nAddEffect		= nAddEffectParam;
			bAuraEffect		= bAuraEffectParam;
			nAddSuccessCondition = nAddSuccessConditionParam;
			eDetailType = MonsterDetailWindow.DetailType.conbine_e;
			isRaid			= false;
			isLibrary       = false;
			isGacha         = false;
			onInitCompletedDelegate  = onInitCompletedDelegateParam;
		}

        /// <summary>
        /// Friend-monster overload: converts FriendData.MonsterInfo into a new UserMonsterData.Info
        /// and selects the friend_e layout.
        /// </summary>
        public Param(FriendData.MonsterInfo info, bool showInfo, int dummy = 0, MonsterDisplay.OnInitComplete onInitCompletedDelegateParam = null,
            int nAddEffectParam = 0, bool bAuraEffectParam = true, int nAddSuccessConditionParam = 0)
        {
            mInfo           = new UserMonsterData.Info(info);
            mPreInfo        = null;
            this.isShowInfo = showInfo;
            nAddEffect      = nAddEffectParam;
            bAuraEffect     = bAuraEffectParam;
            nAddSuccessCondition = nAddSuccessConditionParam;
            eDetailType = MonsterDetailWindow.DetailType.friend_e;
            isRaid          = false;
            isLibrary       = false;
            isGacha         = false;
            onInitCompletedDelegate  = onInitCompletedDelegateParam;
        }

        /// <summary>
        /// Raid overload: only the monster id is known, so a fresh Info is filled by
        /// UserMonsterData.InitMonsterInfo; isRaid true makes createModel use the library viewport.
        /// </summary>
        public Param(uint raidMonsterId, bool showInfo, int dummy = 0, MonsterDisplay.OnInitComplete onInitCompletedDelegateParam = null,
            int nAddEffectParam = 0, bool bAuraEffectParam = true, int nAddSuccessConditionParam = 0)
        {
            mInfo = new UserMonsterData.Info();
            mInfo.monsterId = raidMonsterId;
            UserMonsterData.InitMonsterInfo(mInfo);
            mPreInfo        = null;
            this.isShowInfo = showInfo;
            nAddEffect      = nAddEffectParam;
            bAuraEffect     = bAuraEffectParam;
            nAddSuccessCondition = nAddSuccessConditionParam;
            eDetailType = MonsterDetailWindow.DetailType.normal_e;
            isRaid          = true;
            isLibrary       = false;
            isGacha         = false;
            onInitCompletedDelegate  = onInitCompletedDelegateParam;
        }

        /// <summary>
        /// Master-data overload: builds an Info whose attack, defense and hp are computed at level
        /// useParamLv with the new Info's arousal value, sets skillIdLeader to -1, and uses
        /// simple_e, which selects the "_z" detail prefab variants.
        /// </summary>
        public Param(MonsterData.Info info, bool showInfo, uint useParamLv, int dummy = 0, MonsterDisplay.OnInitComplete onInitCompletedDelegateParam = null,
            int nAddEffectParam = 0, bool bAuraEffectParam = true, int nAddSuccessConditionParam = 0)
        {
            mInfo = new UserMonsterData.Info();
            mInfo.monsterId = info.monsterId;
            mInfo.mstData = info;
            mInfo.attack = mInfo.mstData.getAttackPoint((int)useParamLv, mInfo.arousal);
            mInfo.defense = mInfo.mstData.getDefensePoint((int)useParamLv, mInfo.arousal);
            mInfo.hp = mInfo.mstData.getHitPoint((int)useParamLv, mInfo.arousal);
            mInfo.skillIdLeader = -1;
            mPreInfo        = null;
            this.isShowInfo = showInfo;
            nAddEffect      = nAddEffectParam;
            bAuraEffect     = bAuraEffectParam;
            nAddSuccessCondition = nAddSuccessConditionParam;
            eDetailType = MonsterDetailWindow.DetailType.simple_e;
            isRaid          = false;
            isLibrary       = false;
            isGacha         = false;
            onInitCompletedDelegate  = onInitCompletedDelegateParam;
        }

        /// <summary>
        /// Same as the master-data overload above, plus an isLibrary flag that makes createModel
        /// use the library viewport.
        /// </summary>
        public Param(MonsterData.Info info, bool showInfo, uint useParamLv, bool isLibrary, int dummy = 0, MonsterDisplay.OnInitComplete onInitCompletedDelegateParam = null,
            int nAddEffectParam = 0, bool bAuraEffectParam = true, int nAddSuccessConditionParam = 0)
        {
            mInfo = new UserMonsterData.Info();
            mInfo.monsterId = info.monsterId;
            mInfo.mstData = info;
            mInfo.attack = mInfo.mstData.getAttackPoint((int)useParamLv, mInfo.arousal);
            mInfo.defense = mInfo.mstData.getDefensePoint((int)useParamLv, mInfo.arousal);
            mInfo.hp = mInfo.mstData.getHitPoint((int)useParamLv, mInfo.arousal);
            mInfo.skillIdLeader = -1;
            mPreInfo = null;
            this.isShowInfo = showInfo;
            nAddEffect = nAddEffectParam;
            bAuraEffect = bAuraEffectParam;
            nAddSuccessCondition = nAddSuccessConditionParam;
            eDetailType = MonsterDetailWindow.DetailType.simple_e;
            isRaid = false;
            this.isLibrary = isLibrary;
            isGacha = false;
            onInitCompletedDelegate = onInitCompletedDelegateParam;
        }

    }

	//※ 新規作成
    public class PreInfo {
        /// <summary>
        /// Stats before a change, shown by the detail window for comparison; the parameterless
        /// constructor zeroes every field and the other copies level, attack, defense, hp and exp
        /// from an Info.
        /// </summary>
        public uint attack;
        public uint defense;
        public uint hp;
        public int level;
        public int exp;

        //  コンストラクタ
        public PreInfo()
        {
            attack = 0u;
            defense = 0u;
            hp = 0u;
            level = 0;
            exp = 0;
        }

        //  コンストラクタ
        public PreInfo(UserMonsterData.Info info)
        {
            level = info.level;
            attack = info.attack;
            defense = info.defense;
            hp = info.hp;
            exp = info.exp;
        }
    }


    /// <summary>
    /// Signature of the completion callback stored in Param.onInitCompletedDelegate.
    /// </summary>
    public delegate void OnInitComplete();


	//  初期化用パラメータインスタンス
	protected UserMonsterData.Info  _mInfo = null;  //  情報

	//※ 新規作成
	protected MonsterDisplay.PreInfo _mPreInfo = null;  //  情報

	/// <summary>
	/// Located in AwakeScene with FindObjectOfType, so it is null when no ModeQuest exists; most
	/// uses check it first.
	/// </summary>
	protected ModeQuest   _modeQuest = null;

    // 詳細情報表示
    protected GameObject _detailObject = null;
    /// <summary>
    /// Detail window component added to _detailObject; both are rebuilt on every
    /// SetUserMonsterDataInfo call with isShowInfo set.
    /// </summary>
    protected MonsterDetailWindow _detailWindow = null;
    /// <summary>
    /// Set by SetEquipEffectValue and handed to the detail window only inside
    /// SetUserMonsterDataInfo, so it must be set before StartScene or before the next
    /// SetUserMonsterDataInfo call to take effect.
    /// </summary>
    protected MonsterDetailWindow.EquipEffectInfo _detailEquipInfo = null;

	/// <summary>
	/// Component on _model that loads and animates the monster; loadModel replaces it together with
	/// the model.
	/// </summary>
	protected MonsterObjectBase	_monsterScript = null;

    //装備品用装着チェックボタン
    protected GameObject buttonFavorite = null;
    /// <summary>
    /// Toggle component of the favorite button; its IsPressed state is the local favorite flag that
    /// is posted to the server.
    /// </summary>
    protected SingleToggleButton buttonFavoriteToggleButton = null;
	//===================================================
	//==================================※ 新規作成
	protected bool favoriteMode = false;

	//===================================================

    //  フェーズ情報
    private enum Phase{
        /// <summary>
        /// Order matters: MakeScene_e and InitCompleted_e advance with _phase + 1, ReqAuraEffect
        /// compares against InitCompleted_e, and AAPhase exposes the integer value. No transition
        /// in this class enters LoadMotion_e or WaitLoadMotion_e; their cases do nothing.
        /// </summary>
        LoadModel_e     = 0,
        WaitLoadModel_e,
        LoadMotion_e,
        WaitLoadMotion_e,
        MakeScene_e,
        InitCompleted_e,

        Display_e,
        Error_e,

        Exit_e
    }

    /// <summary>
    /// Reset to LoadModel_e by SetUserMonsterDataInfo and SetAddEffect, which makes UpdateScene
    /// reload and rebuild the model.
    /// </summary>
    private Phase               _phase          = Phase.LoadModel_e;    //  フェーズ
    protected GameObject _model = null;
    private MonsterAura         _monsterAura    = null;

    /// <summary>
    /// playAnim draws from 0 up to IdMax_e exclusive, so None_e is one of four equally likely
    /// results and then no motion plays.
    /// </summary>
    protected enum RandomAnim{
        None_e = 0,     //  なし
        Attack1_e,      //  攻撃1
        Attack3_e,      //  攻撃3
        Win_e,          //  勝利
		IdMax_e,
    }

    /// <summary>
    /// Created from a prefab in AwakeScene; its rect and field of view are set in createModel and
    /// its position in initScene.
    /// </summary>
    private       Camera  _camera     = null;
    /// <summary>
    /// Shader.Find returns null when the named shader is not included in the build. The transparent
    /// shader is used while fading, and the opaque one is swapped in once fade-in alpha reaches 1.
    /// </summary>
    private       Shader  _normalShader = null;
    private       Shader  _transShader = null;

    /// <summary>
    /// White tint whose alpha fadeProc drives; initScene starts it at 0.
    /// </summary>
    private Color       _color     = new Color();
    /// <summary>
    /// Seconds elapsed in the current fade; initScene and Exit reset it so both fade-in and
    /// fade-out last _fadeInTime (0.25 s).
    /// </summary>
    private float       _fadeTime  = 0.0f;
    private readonly float _fadeInTime = 0.25f;

    /// <summary>
    /// Normalized viewport rectangles (x, y, width, height) chosen in createModel; the default one
    /// spans 40% to 79.5% of the screen height.
    /// </summary>
    private Rect defaultViewPort = new Rect(0.000000000f, 0.4f, 1.0f, 0.395f);
    private Rect defaultViewPortLibrary = new Rect(0.000000000f, 0.36f, 1.0f, 0.43f);
    private Rect defaultViewPortGacha = new Rect(0.000000000f, 0.15f, 1.0f, 0.69f);
    /// <summary>
    /// Field of view for the default and library viewports; the gacha viewport uses
    /// fieldOfViewGacha (60).
    /// </summary>
    private float   fieldOfView = 40.0f;
    private readonly float fieldOfViewGacha = 60.0f;

    /// <summary>
    /// Camera position set in initScene; the model sits near the origin rotated 180 degrees, so it
    /// faces this camera 27 units down -z.
    /// </summary>
    private Vector3     DEFAULT_CAMERA_POS = new Vector3(0.0f, 0.0f, -27.0f);

    //  操作管理
    private bool        _isControlEnabled = true;           //  操作を受け付けるかどうか
    /// <summary>
    /// Touch positions of the previous and current frame; their x difference drives drag rotation,
    /// and both are zero when nothing is touched.
    /// </summary>
    private Vector3     _oldPos      = Vector3.zero;
    private Vector3     _nowPos      = Vector3.zero;

    /// <summary>
    /// Touched state from the previous frame, used by rotateModel to detect the release frame.
    /// </summary>
    private bool        _isPressed   = false;               // panelを押しているかどうか
    /// <summary>
    /// Accumulated hold time of the current touch, capped at 1 second.
    /// </summary>
    private float       _pressTime   = 0f;

    /// <summary>
    /// True only on the frame a touch held for 0.25 s or less is released; it is cleared on the
    /// next frame without a touch.
    /// </summary>
    private bool        _isTap       = false;

    /// <summary>
    /// Flick start and end come from the first touch's Began and Ended phases in
    /// calculateFlickXRate.
    /// </summary>
    private Vector3     _startPos    = Vector3.zero;        // フリック開始地点
    private Vector3     _endPos      = Vector3.zero;        // フリック終了地点
    /// <summary>
    /// (start.x - end.x) / Screen.width, so a leftward flick is positive: starting at 800 and
    /// ending at 200 on a 1080-wide screen gives about 0.556. The value persists until the next
    /// flick ends.
    /// </summary>
    private float       _flickXRate  = 0f;                  // 方向と速度

    /// <summary>
    /// Set in AwakeScene from whether a ResultRaid object exists; this is separate from
    /// Param.isRaid.
    /// </summary>
    private bool        _isRaid = false;

    // 慣性移動制御
    //  for ROTATE_MOTION
    private const float _inertiaTimeLimit = 0.5f;    //  慣性を利かせる時間
    /// <summary>
    /// After a release the model keeps turning and slows down linearly over _inertiaTimeLimit
    /// seconds; _inertiaDeltaY holds the last frame's horizontal drag in pixels, _inertiaTime the
    /// release time and _inertiaDir its sign.
    /// </summary>
    private bool        _inertia       = false;         //  慣性管理(　states のうちの一つ？)
    private float       _inertiaDeltaY = 0.0f;
    private float       _inertiaTime   = 0.0f;
    private float       _inertiaDir    = 1.0f;  // 1.0 or -1.0

    private Vector3     _statOffset    = Vector3.zero;

    private bool            _isFade = true;

    public bool IsTap { get { return _isTap; } }

    private bool _playRandomAnim = false;   //  ランダムモーション再生
    /// <summary>
    /// Setting true requests one random motion; playAnim consumes the request on the next Display_e
    /// frame and clears it.
    /// </summary>
    public bool PlayRandomAnim  { get{ return _playRandomAnim; } set{ _playRandomAnim = value; } }
    public float FlickXRate     { get{ return _flickXRate; } }
    public bool IsFade          { get{ return _isFade; } }
    /// <summary>
    /// rotateModel and calculateFlickXRate return early while this is false.
    /// </summary>
    public bool IsControlEnabled{
        get{ return _isControlEnabled; }
        set{ _isControlEnabled = value;
            // Disabling also clears the pressed and inertia state, so the model stops at once and
            // the next enable starts from a fresh touch.
            if(!value){
                _isPressed = value;
                _inertia = value;
            }
        }
    }

    //  for エラー表示
    protected bool _isError = false;                //  エラー発生？
    /// <summary>
    /// Message binding for the favorite button; it is created when FavoriteMode turns on with a
    /// button present and deleted when FavoriteMode turns off.
    /// </summary>
    private UIMessageRoot uiMesRoot = null;
    /// <summary>
    /// Added in AwakeScene and reused for every favorite post; its Delegate receives the reply.
    /// </summary>
    private PacketBase serverApi = null;

	//===================================================

    private int _randomAnimIdx = (int)RandomAnim.None_e;


    // 外側のエフェクトの位置 (Param の第3引数に渡される値. Param はこれを使わない)
    public enum outEffect
    {
            upper_e = 1,
    };

    // Add Effect
    public enum EAddEffect
    {
            None_e = 0,
            Confetti1_e = 1<<0,     // 低重力(緑)
            Confetti2_e = 1<<1,     // 中重力(水)
            Confetti3_e = 1<<2,     // 高重力(赤)

            /// <summary>
            /// All three confetti bits together, value 7.
            /// </summary>
            All_e       = ( Confetti1_e | Confetti2_e | Confetti3_e )
    };

    /// <summary>
    /// Bit flags; Succsess_e and SuperSkillUp_e choose no effect in initAddEffect, and a mask with
    /// only those bits removes any existing success effect.
    /// </summary>
    public enum EAddSuccessCondition
    {
            None_e = 0,
            Succsess_e          = 1 << 0,
            GreatSuccsess_e     = 1 << 1,
            SuperGreatSuccsess_e= 1 << 2,
            SuperSkillUp_e      = 1 << 3,
    };

    /// <summary>
    /// Rarity thresholds used by CheckAddEffect: 3–4 gives one confetti layer, 5–6 two, and 7 or
    /// more all three.
    /// </summary>
    private const int _AddEffectLv1_Rare_Min = 3;   // レア度3　低重力
    private const int _AddEffectLv1_Rare_Max = 4;   // レア度4　低重力

    private const int _AddEffectLv2_Rare_Min = 5;   // レア度5　中重力
    private const int _AddEffectLv2_Rare_Max = 6;   // レア度6　中重力

    private const int _AddEffectLv3_Rare_Min = 7;   // レア度7　高重力


    /// <summary>
    /// One EffectPlayer per set confetti bit, ordered by bit; rebuilt by initAddEffect and
    /// CreatePaperEffect and destroyed in DestroyScene.
    /// </summary>
    private EffectPlayer[]  _addEffectPlayer = null;        // 紙吹雪エフェクト

    /// <summary>
    /// Parented under the UI system root rather than this scene's object, so Exit, DestroyScene and
    /// initAddEffect each destroy it explicitly.
    /// </summary>
    private GameObject      _objSuccessEffect = null;       //  合成成功エフェクト
    private Animation       _animSuccessEffect = null;      //  合成成功アニメーション


    //================================================================================
    // スクリプト
    //================================================================================

    //------------------------------------------------------------
    // 初期化
    //------------------------------------------------------------
    protected virtual void onInitScene(){}

    //------------------------------------------------------------
	public bool FavoriteMode {
		// Returns the requested flag, which may differ from the button's state before the button
		// exists.
		get{ return favoriteMode; }
		// Always stores the flag; if the button exists, it shows or hides the button and creates
		// or deletes the click binding to match. Setting true again while already bound does not
		// bind a second time, because uiMesRoot is already non-null.
		set{ favoriteMode = value; if (buttonFavorite != null) {
			VersionUtility.SetActive(buttonFavorite, favoriteMode);
			if (uiMesRoot != null) {
				if (!favoriteMode) {
					uiMesRoot.DeleteMessageAll();
					uiMesRoot = null;
				}
			} else {
				if (favoriteMode) {
					// Routes button clicks to onClickFavorite.
					uiMesRoot = UIMessageManager.BindButtonMessage<SingleToggleButton>(null, buttonFavorite, onClickFavorite, null, null,null,0);
				}
			}
		}}
	}

    //------------------------------------------------------------
    public virtual void Exit()
    {
        // Repeated calls are ignored. Exit begins the fade-out, and UpdateScene in Exit_e then
        // runs fadeProc(1) and ends the scene when it reports completion.
        if( _phase == Phase.Exit_e ) return;

        //  情報を消す
        if (_detailWindow != null) {
            // Hides the detail window and shows the quest ticker again.
            _detailWindow.Hide = true;
            if (_modeQuest) {
                _modeQuest.TickerMessageHide = false;
            }
        }

        if (_monsterScript != null) {
            // Back to the transparent shader so the fading alpha is visible.
            _monsterScript.SetShader(_transShader);
        }

        if (_monsterAura != null) {
            _monsterAura.ExitEffect();
        }

        destroySuccessEffect();

        // Restarting the timer makes fadeProc(1) run its full 0.25 s from alpha 1.
        _fadeTime = 0.0f;
        _phase = Phase.Exit_e;
    }

    //------------------------------------------------------------
    //オーラエフェクトの起動要請
    public bool ReqAuraEffect(bool bEnable)
    {
        // Enabling is refused with false before InitCompleted_e, because the model and scene are
        // not yet set up. Disabling always returns true.
        if(bEnable)
        {
            if(_phase< Phase.InitCompleted_e )
           {
                return false;
            }

            if(_mInfo != null && _monsterAura)
            {
               // The aura appearance is chosen from the master data attribute (as an int) and
               // rarity.
               _monsterAura.SetAuraEffect((int)(_mInfo.mstData.attribute),_mInfo.mstData.rare);
            }
        } else {
            _monsterAura.ExitEffect();
        }
        return true;
    }

    //------------------------------------------------------------
    //装備情報の割り当て(合成前後の差分の表示用として)
    public void SetEquipEffectValue(uint atk,uint def,uint hp)
    {
        // Each call replaces the previous equip values with a new object; they reach the detail
        // window on the next SetUserMonsterDataInfo.
        _detailEquipInfo = new MonsterDetailWindow.EquipEffectInfo();
        _detailEquipInfo.attack = atk;
        _detailEquipInfo.defense = def;
        _detailEquipInfo.hp = hp;
    }


    //------------------------------------------------------------
    //     初期化
    //------------------------------------------------------------
    protected override void AwakeScene() 
    {
        // The camera is parented under this scene's object so it moves with it; createModel
        // configures the viewport later.
        GameObject objCame = SceneBase._resMng.CreateObject( "Prefabs/Camera/","MonsterDisplayCamera" );
        _camera =  objCame.GetComponent<Camera>(); 
        _camera.transform.parent  = gameObject.transform;

        // The aura object is created before any monster is known; ReqAuraEffect starts its effect
        // after initialization.
        createAura();

        _normalShader  = Shader.Find("Mobile/solmelix/Character/Outline");
        _transShader  = Shader.Find("Mobile/solmelix/Character/Outline Transparent");

        // Null when the scene runs outside a ModeQuest.
        _modeQuest = FindObjectOfType(typeof(ModeQuest)) as ModeQuest;

        if(FindObjectOfType(typeof(ResultRaid)) as ResultRaid != null )
        {
            _isRaid = true;
        }
        else
        {
            _isRaid = false;
        }

        // Turns the quest ticker back on and disables the main menu while this display is open.
        if( _modeQuest || _isRaid )
        {
            _modeQuest.TickerMessageHide = false;
            _modeQuest.MainMenuEnabled = false;
        }

        // Packet component used for the favorite registration request.
        serverApi = gameObject.AddComponent<PacketBase>();
    }

    //  情報セット
    public virtual void SetUserMonsterDataInfo( UserMonsterData.Info info ){

        // Writes the new info back into Param so later getIO reads see it. If isShowInfo is set,
        // the detail window is rebuilt. The phase is always reset to LoadModel_e so UpdateScene
        // reloads the model for the new monster.
        Param Param = getIO<Param>();

        Param.mInfo = info;
        _mInfo = Param.mInfo;

        if( Param.isShowInfo )
        {

            // Removes the previous detail UI before instantiating a new one.
            if (_detailObject != null) {
                UnityEngine.Object.Destroy(_detailObject);
                _detailWindow = null;
            }

            // md is null when no info was given, which selects the non-equip branch below.
            MonsterData.Info md = _mInfo == null ? null : _mInfo.mstData;

            // アサルトでは装備システムがグローバルでは出来ない可能性があるため。
            String strMonsterDetailUiName = "monster_detail";

            // Sub-slot-capable monsters get the equip prefab and an EquipmentDetailWindow;
            // simple_e picks the "_z" variant, for example simple_e with a sub slot gives
            // "monster_detail_z_equip".
            if(md != null && md.SpecialParam_IsAvailableSubSlot())
            {
            	
                strMonsterDetailUiName = (Param.eDetailType != MonsterDetailWindow.DetailType.simple_e) ? "monster_detail_equip" : "monster_detail_z_equip";
                _detailObject = SceneBase._guiMng.InstantiateUI(strMonsterDetailUiName);
                _detailWindow = _detailObject.AddComponent<EquipmentDetailWindow>();
            }
            else
            {
                strMonsterDetailUiName = (Param.eDetailType != MonsterDetailWindow.DetailType.simple_e) ? "monster_detail" : "monster_detail_z";
                _detailObject = SceneBase._guiMng.InstantiateUI(strMonsterDetailUiName);
                _detailWindow = _detailObject.AddComponent<MonsterDetailWindow>();
            }
            
            // The favorite button is wired only for a nonzero monster id, and only if the prefab
            // has a child named "button_favorite".
            if (_detailObject != null && _mInfo.id != 0)
            {
                //お気に入り
                Transform buttonFavorite_tf = _detailObject.transform.Find("button_favorite");
                if (null != buttonFavorite_tf)
                {
                    buttonFavorite = buttonFavorite_tf.gameObject;
                    buttonFavoriteToggleButton = buttonFavorite.GetComponent<SingleToggleButton>();
					// Re-applies the stored flag now that buttonFavorite is set, so the button's
					// visibility and click binding match it.
					FavoriteMode = favoriteMode;
                    // Shows the monster's stored favorite state on the toggle.
                    buttonFavoriteToggleButton.IsPressed = _mInfo.favorite;
                    allUIEnabled(true);
                }
            }

            if (null != _detailWindow)
            {
				// Pre-change stats come from StartScene and equip values from SetEquipEffectValue;
				// both must be set before this call to appear.
				_detailWindow.PreInfo    = _mPreInfo;    //  加算値情報設定
                _detailWindow.EquipInfo  = _detailEquipInfo;
                _detailWindow.Info       = _mInfo;
				_detailWindow.DetailViewType = Param.eDetailType;
            }

        }

		_phase          = Phase.LoadModel_e;
        return;
    }

    //------------------------------------------------------------
    //  初期化
    //------------------------------------------------------------
    protected override void StartScene() 
    {
        Param Param = getIO<Param>();
		// Must precede SetUserMonsterDataInfo, which hands _mPreInfo to the detail window.
		_mPreInfo		= Param.mPreInfo;		//※ 加算値情報を取得
        SetUserMonsterDataInfo(Param.mInfo);
    }

    //------------------------------------------------------------
    //  更新
    //------------------------------------------------------------
    protected override void UpdateScene() 
    {
        // Per-frame phase machine; each initialization phase finishes in one frame, except
        // WaitLoadModel_e, which waits for the asynchronous load.
        switch( _phase )
        {
            case Phase.LoadModel_e:
                // loadModel fails only when the model id is empty. The scene then stays in Error_e
                // with nothing displayed, but the completion delegate is still invoked.
                if(loadModel())
                {
                    _phase = Phase.WaitLoadModel_e;
                }

                //  エラー
                else
                {
                    _isError = true;

                    _phase  = Phase.Error_e;
                    
                    Param Param = getIO<Param>();

                    if( Param.onInitCompletedDelegate != null )
                    {
                        Param.onInitCompletedDelegate();
                    }
                }
                break;

            case Phase.WaitLoadModel_e:
                // Polls until the Load coroutine started by loadModel reports the model loaded.
                if(!_monsterScript.IsLoaded)
                {
                    break;
                }

                // Configures the camera and attaches the model; initScene runs on the next frame.
                createModel();

                // シーン作成
                _phase = Phase.MakeScene_e;
                break;

            case Phase.LoadMotion_e:
                break;
            case Phase.WaitLoadMotion_e:
                break;

            case Phase.MakeScene_e:
                initScene();            // シーン作成
                    
                // Moves from MakeScene_e to InitCompleted_e, which depends on the enum order.
                _phase =  _phase + 1;
                break;

            case Phase.InitCompleted_e:
            {
                Param Param = getIO<Param>();

                if( Param.onInitCompletedDelegate != null )
                {
                    // The caller is notified before the aura starts and before the first Display_e
                    // frame.
                    Param.onInitCompletedDelegate();
                }

                if (Param.bAuraEffect)
                {
                    ReqAuraEffect(true);
                }

                // Moves from InitCompleted_e to Display_e.
                _phase = _phase + 1;
                break;
            }
            case Phase.Display_e:
                // Fades in until 0.25 s have passed; after that the call changes nothing.
                fadeProc(0);
                rotateModel();
                calculateFlickXRate();
                updateAddSuccessConditionScene();
                playAnim();
                break;

            case Phase.Exit_e:
                // fadeProc(1) returns true once _fadeTime reaches 0.25 s, so the scene ends about
                // a quarter second after Exit.
                if(fadeProc(1) )
                {
                        sceneExit(new SceneBase.EndResult(0));
                }
                break;
            case Phase.Error_e:
                break;

            default:
                // Reached only for a value outside the enum; it logs the phase and pauses the
                // editor.
                Debug.LogError("不明なフェーズ( " + _phase + " ) を検出しました。");
                Debug.Break();
                break;
        }
    }

    //------------------------------------------------------------
    //  終了時
    //------------------------------------------------------------
    protected override void DestroyScene() 
    {
        // Releases everything this scene created, then unloads unused assets.
        if (_modeQuest) {
            _modeQuest.TickerMessageHide = false;
        }

        // 詳細情報表示
        if (_detailWindow != null) {
            UnityEngine.Object.Destroy(_detailObject);
            _detailWindow = null;
        }

        if(_monsterAura != null)
        {
            _monsterAura.ExitEffect();
            Destroy(_monsterAura.gameObject);
            _monsterAura = null;
        }

        if (_model != null)
        {
            UnityEngine.Object.Destroy(_model);
            _model = null;
        }

        // Entries are null-checked here, unlike the rebuild loops in initAddEffect and
        // CreatePaperEffect.
        if(_addEffectPlayer!=null)
        {
            for (int i = 0; i < _addEffectPlayer.Length; i++)
            {
                EffectPlayer effect = _addEffectPlayer[i];

                if ( null != effect)
                {
                    effect.Stop();
                    Destroy(effect.gameObject);

                }
            }
            _addEffectPlayer = null;
        }

        if(_objSuccessEffect!=null)
        {
            Destroy(_objSuccessEffect);
            _objSuccessEffect=null;
            _animSuccessEffect=null;
        }


        // カメラ破棄
        if (null != _camera)
        {
            Destroy(_camera);
            _camera = null;
        }

        // Runs after all objects are destroyed so their assets can be unloaded.
        SceneBase._resMng.UnloadAssets();
    }

    //------------------------------------------------------------
    //  モデルロード
    //------------------------------------------------------------
    private bool loadModel()
    {
        //  とりあえずモデル削除
        if (_model != null)
        {
            // Clears any previous model and its script before a new load, which matters when
            // SetUserMonsterDataInfo or SetAddEffect restarts the phases.
            Destroy(_model);
            _model  = null;
            _monsterScript      = null;
        }

        // シーン割り当て
        _model = new GameObject();
        _model.name = "Display";

        // The new Display object gets a MonsterObjectBase; Load runs as a coroutine on this scene,
        // and WaitLoadModel_e polls IsLoaded.
        _monsterScript = _model.AddComponent<MonsterObjectBase>();

        // Requires _mInfo and its mstData; only an empty or null model id reports failure.
        if( !string.IsNullOrEmpty( _mInfo.mstData.modelId) )
        {
            StartCoroutine( _monsterScript.Load( _mInfo.mstData.modelId ) );
        }

        //  モデルIDが拾えない
        else
        {
            Debug.LogError("model ID is null");
            return false;
        }

        return true;
    }

    //------------------------------------------------------------
    //　モデル作成
    //------------------------------------------------------------
    private void createModel()
    {
        // Viewport priority is library or raid first, then gacha, then default; a Param with both
        // isRaid and isGacha set gets the library viewport.
        Param Param = getIO<Param>();
        
        //  ライブラリ
        if( Param.isLibrary || Param.isRaid )
        {
          _camera.rect = defaultViewPortLibrary;
            _camera.fieldOfView = this.fieldOfView;
        }
        //  ガチャ
        else if (Param.isGacha)
        {
            _camera.rect = defaultViewPortGacha;
            _camera.fieldOfView = this.fieldOfViewGacha;
        }
        else {
            _camera.rect = defaultViewPort;
            _camera.fieldOfView = this.fieldOfView;
        }

		//※ カメラ解像度設定
		SceneBase._screen.convertMultiAspectCamera( _camera );

        // 見えなくしておく
        _monsterScript.SetRendererEnable(false);

        //  シーンにモデルをつける
        sceneAddObject(gameObject, _model);
    }

    //------------------------------------------------------------
    //　オーラ作成
    //------------------------------------------------------------
    private void createAura()
    {
        // とりあえず削除
        if(_monsterAura != null)
        {
            // Replaces any earlier aura object so only one exists.
            Destroy(_monsterAura.gameObject);
            _monsterAura = null;
        }

        GameObject auraObj = _resMng.CreateObject("Prefabs/Object/MonsterDetail/","MonsterAura" );
        _monsterAura = auraObj.GetComponent<MonsterAura>();

        if (_monsterAura)
        {
        // Saves the prefab's local transform and restores it after sceneAddObject, so the prefab's
        // own placement, scale and rotation survive attaching it to the scene.
        Vector3 pos = _monsterAura.transform.localPosition;
        Vector3 scl = _monsterAura.transform.localScale;
        Quaternion rot = _monsterAura.transform.localRotation;
            sceneAddObject(gameObject, _monsterAura.gameObject);
        _monsterAura.transform.localPosition = pos;
        _monsterAura.transform.localScale = scl;
            _monsterAura.transform.localRotation = rot;
        }
    }

    //------------------------------------------------------------
    //　シーン初期化
    //------------------------------------------------------------
    private void initScene() 
    {
        // The model is scaled uniformly by the master scale (1.5 gives 1.5 on every axis), and
        // adjustPosition sets its height by skeleton type.
        Vector3 localScale      = Vector3.one;
        Vector3 localPosition   = Vector3.zero;
        
        // 倍率掛け算
        localScale *= _mInfo.mstData.scale;

        // Places the camera at (0, 0, -27) before the model is positioned.
        _camera.transform.position = DEFAULT_CAMERA_POS;

        adjustScale(ref localScale);
        adjustPosition(ref localPosition);

        _monsterScript.LocalScale = localScale;
        _monsterScript.LocalPos = localPosition;
        // Turns the model 180 degrees about Y so it faces the camera on -z.
        _monsterScript.LocalRot = Quaternion.Euler(0f, 180f, 0f);

        sceneSetLayer(_model, (int)GameDefine.GameLayer.Monster);

        // Starts fully transparent with the transparent shader, so fadeProc(0) can raise alpha
        // from 0.
        _color      = new Color(1f, 1f, 1f, 0f);
        _fadeTime   = 0.0f;

        _monsterScript.SetShader(_transShader);     // シェーダー初期化
        _monsterScript.SetColor(_color);            // 色初期化
        _monsterScript.SetRendererEnable(true);     // 表示状態

        // Clears touch tracking so the first Display_e frame produces no rotation delta.
        _oldPos     = Vector3.zero;
        _nowPos     = Vector3.zero;
        _isPressed  = false;

        _monsterScript.PlayIdle();

        // initAddEffect creates the confetti players inactive and stopped; the loop below places
        // them 10 units in front of the camera (z = -27 + 10 = -17), activates them and plays
        // them.
        initAddEffect();

        if (_addEffectPlayer != null)
        {
            Vector3 effectPos;
            for (int i = 0; i < _addEffectPlayer.Length; ++i)
            {
                // 表示位置初期化
                effectPos = _addEffectPlayer[i].transform.localPosition;
                effectPos.z = _camera.transform.position.z + 10;
                _addEffectPlayer[i].transform.localPosition = effectPos;
                VersionUtility.SetActive(_addEffectPlayer[i].gameObject, true);
                _addEffectPlayer[i].Play();
            }
        }

        // 初期化処理完了
        onInitScene();
    }

    //------------------------------------------------------------
    //　フェードイン、アウト処理
    //---------------------------------------------------------
    private bool fadeProc(int mode)
    {
        // Mode 0 fades in and mode 1 fades out. The method returns true once _fadeTime has reached
        // _fadeInTime, and after that it no longer touches the color.
        bool endFade = true;

        if (_fadeTime < _fadeInTime)
        {
            // フェード中
            endFade = false;

            // With a 0.1 s frame time, fade-in alpha goes 0.4, 0.8, then min(1.2, 1) = 1, and
            // fade-out alpha goes 0.6, 0.2, then 0.
            _fadeTime += Time.deltaTime;

            switch( mode )
            {
                case 0:
                    _color.a = Mathf.Min(_fadeTime/_fadeInTime, 1f);

                    if (_color.a >= 1f)
                    {
                        // At full opacity the opaque outline shader replaces the transparent one.
                        _monsterScript.SetShader(_normalShader);
                    }
                    break;

                case 1:
                    _color.a = Mathf.Max(1f - _fadeTime/_fadeInTime, 0f);
                    break;

                default:
                    break;
            }

            _isFade = endFade;
            
            if (_monsterScript != null)
            {
                // Guarded because Exit can run before a model exists.
                _monsterScript.SetColor(_color);
            }
        }

        return endFade;
    }

    //------------------------------------------------------------
    //　ロードモデル回転処理
    //------------------------------------------------------------
    private void rotateModel()
    {
        // Uses only the first touch. Dragging turns the model about Y by -0.8 degrees per pixel of
        // horizontal movement each frame, and releasing hands off to inertia.
        if (!_isControlEnabled)
        {
            return;
        }

        bool    pressed = false;
        Vector3 pos = Vector3.zero;

        if (_inertia)
        {
            pos = Vector3.zero;
        }
        else
        {
            pos = Vector3.zero;
        }

        // タッチしているか
        if (Input.touchCount > 0)
        {
            pressed = true;
        }
        
        // 検出
        if (pressed)
        {
            pos = Input.GetTouch(0).position;
        }

        // 座標更新
        _oldPos = _nowPos;
        _nowPos = pos;

        // タッチ中
        if (_isPressed)
        {
            // タッチしていない
            if (!pressed)
            {
                // 押下時間が0.25秒以下であればタップ検出
                if(0.25f >= _pressTime){
                    // タイムが規定値以下であるのでタップとして判断
                    _isTap = true;
                }
                else
                {
                    _isTap    = false;
                }

                // The release frame resets the hold time and starts inertia from the current time.
                _pressTime = 0f;
                _inertia = true;
                _inertiaTime = Time.time;
            }
            else
            {
            // 押下時間加算
            _pressTime += Time.deltaTime;
            // Caps the hold time at 1 second.
            if (_pressTime > 1)
            {
                _pressTime = 1f;
            }

            // 回転    _input.touchPos
            Vector3 Delta = _nowPos - _oldPos;
            // Dragging 50 px to the right turns the model by -40 degrees this frame.
            _monsterScript.LocalRot = Quaternion.Euler(0f, -Delta.x * 0.8f, 0f) * _monsterScript.LocalRot;

            // Keeps the drag size and sign for inertia. The direction is +1 when Delta.x is
            // negative, so inertia keeps turning the same way the drag did: a drag of -10 px turns
            // +8 degrees, and inertia continues with a positive sign.
            _inertiaDeltaY = System.Math.Abs(Delta.x);

            _inertiaDir   = Delta.x < 0.0f ? 1.0f : -1.0f;
            _inertia = false;
            }
        }
        else
        {
            // Clears the one-frame tap flag when nothing was being pressed.
            _isTap = false;

        // 慣性
        if (_inertia)
        {
            float delta = Time.time;

            float rotTime = delta - _inertiaTime;

            if (rotTime > _inertiaTimeLimit)
            {
                rotTime = _inertiaTimeLimit;
            }

            // The rotation decays linearly: a 20 px last drag gives 20 × (1 − 0.25 / 0.5) = 10 at
            // 0.25 s, which turns 8 degrees that frame. At 0.5 s it reaches 0 and inertia stops.
            float rotY = _inertiaDeltaY * (1f - (rotTime/_inertiaTimeLimit) );

            _monsterScript.LocalRot = Quaternion.Euler(0f, rotY * _inertiaDir * 0.8f, 0f) * _monsterScript.LocalRot;

            if (rotY < float.Epsilon)
            {
                _inertia = false;
            }
        }
        }

        // Stored for the next frame's release detection.
        _isPressed = pressed;
    }

    //----------------------------------------------------
    /// ドラッグ＆スライドパネルの処理状況初期化
    //----------------------------------------------------
    private void calculateFlickXRate()
    {
        // The rate is recomputed only on a frame where the first touch is in its Ended phase;
        // otherwise the previous value remains.
        if (!_isControlEnabled)
        {
            return;
        }
        
        // タッチしているか
        bool    touch = false;
        Vector3 temp = Vector3.zero;
        
        if (Input.touchCount > 0)
        {
            Touch input = Input.GetTouch(0);
            
            if (input.phase == TouchPhase.Began)
            {
                _startPos = input.position;
            }
            
            if (input.phase == TouchPhase.Ended)
            {
                _endPos = input.position;
                touch  = true;
            }
        }
        
        if (touch == true)
        {
            temp       = _startPos - _endPos;
            
            // Guards the division by the screen width.
            if (Screen.width > 0)
            {
                _flickXRate = temp.x / Screen.width;
            }
        }
    }

    //------------------------------------------------
    //      スケール調整
    //------------------------------------------------
    private void adjustScale(ref Vector3 scale)
    {

    }

    //------------------------------------------------
    //      ポジション調整
    //------------------------------------------------
    private void adjustPosition(ref Vector3 pos)
    {
        // Lowers the model by an amount that depends on its skeleton type, with -7 for any type
        // not listed.
        switch (_monsterScript.SkelID)
        {
          case (MonsterModelData.Skeleton.Only1_e):
              pos.y = -6.0f;
              break;
          case (MonsterModelData.Skeleton.Only2_e):
              pos.y = -3.0f;
              break;
          case (MonsterModelData.Skeleton.Parson2_e):
              pos.y = -4.0f;
              break;
          case (MonsterModelData.Skeleton.Quadruped1_e):
              pos.y = -7.5f;
              break;
          case (MonsterModelData.Skeleton.Quadruped2_e):
              pos.y = -4.0f;
              break;
          default:
              pos.y = -7.0f;          
              break;
        }
    }

    //------------------------------------------------
    //      アニメーション再生
    //------------------------------------------------
    private void playAnim()
    {
        // A pending request draws a random motion and queues the matching cross-fade; a draw of
        // None_e queues nothing.
        if (_playRandomAnim){
            _randomAnimIdx = UnityEngine.Random.Range(0, (int)RandomAnim.IdMax_e);

			switch(_randomAnimIdx){
			case (int)RandomAnim.Attack1_e:	_monsterScript.CrossFadeQueuedAttack();	break;
			case (int)RandomAnim.Attack3_e:	_monsterScript.CrossFadeQueuedStack();	break;
			case (int)RandomAnim.Win_e:		_monsterScript.CrossFadeQueuedWin();	break;
			}
            _playRandomAnim = false;
        }

        // Once the drawn motion is no longer playing and idle is not already playing, the model
        // cross-fades back to idle; None_e needs no handling.
        switch(_randomAnimIdx){
        case (int)RandomAnim.Attack1_e:
            if ( !_monsterScript.IsPlayAttack() && !_monsterScript.IsPlayIdle() ){
                _monsterScript.CrossFadeIdle();
            }
            break;

        case (int)RandomAnim.Attack3_e:
            if ( !_monsterScript.IsPlayStack() && !_monsterScript.IsPlayIdle() ){
                _monsterScript.CrossFadeIdle();
            }
            break; 

        case (int)RandomAnim.Win_e:
            if ( !_monsterScript.IsPlayWin() && !_monsterScript.IsPlayIdle() ){
                _monsterScript.CrossFadeIdle();
            }
            break;
        }
    }

    /// <summary>
    /// Plays a named motion directly, without changing _randomAnimIdx.
    /// </summary>
    public void playAnim(string name) {
        if(_monsterScript != null)  _monsterScript.CrossFadeAnimation(name);
    }

    /// <summary>
    /// Returns false when no model script exists.
    /// </summary>
    public bool isPlayingAnim(string name) {
        return _monsterScript == null ? false : _monsterScript.IsPlayAnim(name);
    }

    //------------------------------------------------
    //　お気に入りボタンコールバック
    //------------------------------------------------
    private bool onClickFavorite(UIMessage instance, System.Object obj)
    {

        // The toggle is flipped locally first and the new state is then posted; returning false is
        // passed back to the message system.
        SoundManager.PlaySE(SoundManager.SEID.ok_e);

        changeFavoriteToggleButton();

        postRegisterFavoriteMonster();

        return false;
    }

    //------------------------------------------------
    //　お気に入り画像の状態を切り替えて返す
    //------------------------------------------------
    private bool changeFavoriteToggleButton()
    {
        // Flips the current toggle state.
        return changeFavoriteToggleButton(!buttonFavoriteToggleButton.IsPressed);
    }

    //------------------------------------------------
    //　フラグに併せたお気に入りボタンの状態に更新
    //------------------------------------------------
    private bool changeFavoriteToggleButton(bool flag)
    {
        // Keeps _mInfo.favorite and the detail window's icon frame in step with the toggle, then
        // returns the new state.
        buttonFavoriteToggleButton.IsPressed = flag;
        if (_mInfo != null)
        {
            _mInfo.favorite = buttonFavoriteToggleButton.IsPressed;
        }

        if (null != _detailWindow)
        {
            _detailWindow.IconFrame.MyFavorite = buttonFavoriteToggleButton.IsPressed;
        }
        return buttonFavoriteToggleButton.IsPressed;
    }

    //------------------------------------------------
    //　シーン全体の操作制御
    //------------------------------------------------
    private void allUIEnabled(bool flg)
    {
        // Blocks the favorite binding and any visible title-bar buttons while a server request is
        // in flight; the success reply enables them again.
        if (null != uiMesRoot) {
            uiMesRoot.SetEnabled(flg);
        }
        if (null != _modeQuest)
        {
            MenuTitleBar title = _modeQuest.TitleBar;
            if (null != title)
            {
                if (title.IsButtonVisible(MenuTitleBar.Button.left_e))
                {
                    title.SetButtonEnable(MenuTitleBar.Button.left_e, flg);
                }
                if (title.IsButtonVisible(MenuTitleBar.Button.right_e))
                {
                    title.SetButtonEnable(MenuTitleBar.Button.right_e, flg);
                }
            }
        }
    }


    //------------------------------------------------
    public int AAPhase()
    {
        // Phase as an integer in enum order, for example 6 for Display_e and 8 for Exit_e.
        return (int)_phase;
    }
    
    //-----------------------------------------------
    //      Add Effect
    //-----------------------------------------------
    public static int CheckAddEffect(UserMonsterData.Info info)
    {
        // The three ranges do not overlap, so at most one branch applies: rarity 2 gives 0, rarity
        // 5 gives 3 and rarity 8 gives 7. Requires info.mstData.
        int nAddEffect = (int)EAddEffect.None_e;
        if ( _AddEffectLv1_Rare_Min <= info.mstData.rare && info.mstData.rare <= _AddEffectLv1_Rare_Max )
        {
            // 低重力(緑)
            nAddEffect = (int)EAddEffect.Confetti1_e;
        }
        if ( _AddEffectLv2_Rare_Min <= info.mstData.rare && info.mstData.rare <= _AddEffectLv2_Rare_Max )
        {
            // 低重力(緑) + 中重力(水)
            nAddEffect = (int)(EAddEffect.Confetti1_e | EAddEffect.Confetti2_e);
        }
        if ( _AddEffectLv3_Rare_Min <= info.mstData.rare )
        {
            // 全て
            nAddEffect = (int)EAddEffect.All_e;
        }

        return nAddEffect;
    }

    /// <summary>
    /// Stores the new mask, rebuilds the players inactive and stopped, and restarts loading;
    /// initScene calls initAddEffect again on the way to display, so the players are built once
    /// more there before being activated and played.
    /// </summary>
    public void SetAddEffect( int nAddEffectParam )
    {
        Param Param = getIO<Param>();
        Param.nAddEffect = nAddEffectParam;

        initAddEffect();

        // やり直し
        _phase          = Phase.LoadModel_e;
    }

    /// <summary>
    /// Builds confetti from the argument instead of Param and starts playing it immediately at
    /// height 15. An effect value with no confetti bits leaves the existing players as they are.
    /// </summary>
    public void CreatePaperEffect(int effect)
    {
        int num = 0;

        if ((effect & (int)EAddEffect.Confetti1_e) == (int)EAddEffect.Confetti1_e) ++num;      // 低重力(緑)
        if ((effect & (int)EAddEffect.Confetti2_e) == (int)EAddEffect.Confetti2_e) ++num;      // 中重力(水)
        if ((effect & (int)EAddEffect.Confetti3_e) == (int)EAddEffect.Confetti3_e) ++num;      // 高重力(赤)

        if (num > 0)
        {
            if (_addEffectPlayer != null)
            {
                for (int i = 0; i < _addEffectPlayer.Length; i++)
                {
                    _addEffectPlayer[i].Stop();
                    Destroy(_addEffectPlayer[i].gameObject);
                }
            }
            // The array size equals the number of set bits, and names fill in bit order, so index
            // i matches tempName[i].
            _addEffectPlayer = new EffectPlayer[num];

            GameObject tempObject;
            string[] tempName = new string[num];

            int ec = 0;

            if ((effect & (int)EAddEffect.Confetti1_e) == (int)EAddEffect.Confetti1_e)
            {
                tempName[ec++] = "eff_kf01_001_01";      // 低重力(緑)
            }
            if ((effect & (int)EAddEffect.Confetti2_e) == (int)EAddEffect.Confetti2_e)
            {
                tempName[ec++] = "eff_kf02_001_01";      // 中重力(水)
            }
            if ((effect & (int)EAddEffect.Confetti3_e) == (int)EAddEffect.Confetti3_e)
            {
                tempName[ec++] = "eff_kf03_001_01";      // 高重力(赤)
            }

            for (int i = 0; i < num; ++i)
            {
                // Each player is attached to this scene on the Monster layer, so the monster
                // camera renders it.
                tempObject = SceneBase._resMng.CreateObject("test_Effects/Cmn/Prefabs/Particle/", tempName[i]);
                sceneAddObject(gameObject, tempObject);
                sceneSetLayer(tempObject, (int)GameDefine.GameLayer.Monster);
                _addEffectPlayer[i] = tempObject.GetComponent<EffectPlayer>();
                _addEffectPlayer[i].Init();

                // 表示位置初期化
                Vector3 effectPos = _addEffectPlayer[i].transform.localPosition;
                effectPos.y = 15f;
                _addEffectPlayer[i].transform.localPosition = effectPos;
                _addEffectPlayer[i].Play();
            }
        }
    }

    /// <summary>
    /// A mask without confetti bits leaves existing players untouched. New players are created
    /// inactive and stopped until initScene activates and plays them.
    /// </summary>
    protected void initAddEffect()
    {
        Param Param = getIO<Param>();
        int num = 0;

        if ((Param.nAddEffect & (int)EAddEffect.Confetti1_e) == (int)EAddEffect.Confetti1_e) ++num;      // 低重力(緑)
        if ((Param.nAddEffect & (int)EAddEffect.Confetti2_e) == (int)EAddEffect.Confetti2_e) ++num;      // 中重力(水)
        if ((Param.nAddEffect & (int)EAddEffect.Confetti3_e) == (int)EAddEffect.Confetti3_e) ++num;      // 高重力(赤)

        if (num > 0)
        {
            if (_addEffectPlayer != null)
            {
                for (int i = 0; i < _addEffectPlayer.Length; i++)
                {
                    _addEffectPlayer[i].Stop();
                    Destroy(_addEffectPlayer[i].gameObject);
                }
            }
            _addEffectPlayer = new EffectPlayer[num];

            GameObject tempObject;
            string[] tempName = new string[num];

            int ec = 0;

            if ( (Param.nAddEffect & (int)EAddEffect.Confetti1_e) == (int)EAddEffect.Confetti1_e)
            {
                tempName[ec++] = "eff_kf01_001_01";      // 低重力(緑)
            }
            if ( (Param.nAddEffect & (int)EAddEffect.Confetti2_e) == (int)EAddEffect.Confetti2_e)
            {
                tempName[ec++] = "eff_kf02_001_01";      // 中重力(水)
            }
            if ( (Param.nAddEffect & (int)EAddEffect.Confetti3_e) == (int)EAddEffect.Confetti3_e)
            {
                tempName[ec++] = "eff_kf03_001_01";      // 高重力(赤)
            }

            for (int i = 0; i < num; ++i)
            {
                tempObject = SceneBase._resMng.CreateObject("test_Effects/Cmn/Prefabs/Particle/", tempName[i]);
                sceneAddObject(gameObject, tempObject);
                sceneSetLayer(tempObject, (int)GameDefine.GameLayer.Monster);

                VersionUtility.SetActive(tempObject, false);

                _addEffectPlayer[i] = tempObject.GetComponent<EffectPlayer>();
                _addEffectPlayer[i].Init();

                // 表示位置初期化
                Vector3 effectPos = _addEffectPlayer[i].transform.localPosition;
                effectPos.y = 15f;
                _addEffectPlayer[i].transform.localPosition = effectPos;
                _addEffectPlayer[i].Stop();
            }
        }

        // SuperGreatSuccsess_e overrides GreatSuccsess_e, so a mask of 6 loads
        // "ComposeSuccessSpecial". A positive mask with neither bit removes any existing effect,
        // while a mask of 0 or less leaves it as it is.
        if(Param.nAddSuccessCondition > 0)
        {
            string effectName = string.Empty;

            if ((Param.nAddSuccessCondition & (int)EAddSuccessCondition.GreatSuccsess_e) == (int)EAddSuccessCondition.GreatSuccsess_e)
            {
                effectName = "ComposeSuccessBig";
            }
            if ((Param.nAddSuccessCondition & (int)EAddSuccessCondition.SuperGreatSuccsess_e) == (int)EAddSuccessCondition.SuperGreatSuccsess_e)
            {
                effectName = "ComposeSuccessSpecial";
            }

            if( effectName.Length > 0 )
            {
                GameObject	            tempObject = SceneBase._resMng.CreateObject( "Prefabs/UI/",effectName );
                UnityEngine.Vector3 orgLocalPosition;
                UnityEngine.Vector3 orgLocalScale;

                // Saves the prefab's local transform and restores it after attaching it under the
                // UI system root on the SystemUI layer.
                orgLocalPosition = tempObject.transform.localPosition;
                orgLocalScale = tempObject.transform.localScale;

                sceneAddObject(SceneBase._uiSysRoot, tempObject);
                sceneSetLayer(tempObject, (int)GameDefine.GameLayer.SystemUI);

                tempObject.transform.localPosition = orgLocalPosition;
                tempObject.transform.localScale = orgLocalScale;

                Animation anim = tempObject.GetComponent<Animation>();

                // Only one success effect exists at a time; the previous one is destroyed before
                // the new one is stored.
                if (_objSuccessEffect != null)
                {
                    Destroy(_objSuccessEffect);
                    _objSuccessEffect = null;
                    _animSuccessEffect = null;
                }

                _objSuccessEffect   = tempObject;
                _animSuccessEffect  = anim;
            }
            else
            {
                if (_objSuccessEffect != null)
                {
                    Destroy(_objSuccessEffect);
                    _objSuccessEffect = null;
                    _animSuccessEffect = null;
                }
            }
        }
    }

    public void updateAddSuccessConditionScene()
    {
        if(_animSuccessEffect == null) return;
    }

    /// <summary>
    /// Also called from Exit so the effect disappears when the fade-out starts.
    /// </summary>
    public void destroySuccessEffect()
    {
        if (_objSuccessEffect != null)
        {
            Destroy(_objSuccessEffect);
            _objSuccessEffect = null;
            _animSuccessEffect = null;
        }
    }

    //-----------------------------------------------------------------
    //
    // DataA要求
    //
    //-----------------------------------------------------------------
    //  お気に入りモンスターの登録
    private void postRegisterFavoriteMonster()
    {
        // Posts the state already set by the toggle: "ids" is the monster id and "status" is 1 for
        // favorite and 0 otherwise. The server-access state and disabled UI last until
        // postRegisterFavoriteMonsterDelegate runs.
        if (_mInfo == null) return;

        sceneEnterServerAccess();
        allUIEnabled(false);

        serverApi.Delegate = postRegisterFavoriteMonsterDelegate;
        serverApi.InitPacket();
        serverApi.SetParam("ids", _mInfo.id.ToString());
        serverApi.SetParam("status", _mInfo.favorite ? 1.ToString() : 0.ToString());
        serverApi.post("RegisterFavoriteMonster");
    }

    //  お気に入りモンスターの登録
    private void postRegisterFavoriteMonsterDelegate(PacketBase.Result resultCode, string result_data)
    {
        // Closes the server-access state opened by postRegisterFavoriteMonster, whatever the
        // result.
        sceneExitServerAccess();

        switch (resultCode) {
        case PacketBase.Result.success_e:
            allUIEnabled(true);
            // A null decode is treated as an empty reply, which counts as not confirmed.
            UserMonsterData.FavoriteMonster favoriteData = serverApi.Server.JsonDecode<UserMonsterData.FavoriteMonster>(result_data);
            bool favFlag = false;
            if (favoriteData == null) {
                favoriteData = new UserMonsterData.FavoriteMonster();
            }
            // The change is confirmed only when the first entry of changeList equals this
            // monster's id; otherwise the toggle is flipped back, undoing the local change.
            if (favoriteData.changeList != null && favoriteData.changeNum > 0) {
                uint hitID = favoriteData.changeList[0];
                if (hitID == _mInfo.id) {
                    favFlag = true;
                }
            }
            if (!favFlag) {
                changeFavoriteToggleButton();
            }
            break;
        default:
            // On failure the packet is handed to NetworkErrorHandler, and the UI stays disabled
            // because only the success branch re-enables it.
            entrySubScene<NetworkErrorHandler>(serverApi);
            break;
        }
    }

    //-----------------------------------------------
    //      
    //-----------------------------------------------
    protected override void EndSubSceneNotify(
        SceneBase  endScene,
        SceneBase.EndResult result  )
    {
        Type    end_scene_type = endScene.GetType();

 	    int     id    = result.EndCode;

        // Only NetworkErrorHandler results are handled; an end code of 0 re-enters the
        // server-access state.
        if( end_scene_type == typeof( NetworkErrorHandler ) )
        {
            if( id == 0 )
            {
                // NetworkError ハンドラーではリトライが成功したらシーンを中断する仕様だったが
                // アサルトでは通信失敗でもシーンを継続させる仕様のため、リトライ後にシーンを中断しないように修正
                sceneEnterServerAccess();
            }
        }
    }
}
