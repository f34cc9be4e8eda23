/*
 * Plays a raid boss encounter scene as a phase machine that UpdateScene advances once per frame.
 * It loads the monster model, then the background, then the camera, encounter position, shadow,
 * smoke and telop. It then fades in and plays the entrance, and for non-boss events shows a result
 * panel that counts gained points toward score reward thresholds. After fade-out it shows a dialog
 * for granted rewards, if any, and exits with endCode. Later phases rely on fields the loaders
 * fill in, such as monster, encountPos, cam and transitionParam, and a touch or cancel input jumps
 * straight to the fade-out wait.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using AnimationOrTween;
using IE = System.Collections.IEnumerator;
using ObneRix;
using ObneRix.Event;
using static ObneRix.Event.Raid;

public class RaidbossEncounter : SceneBase
{
	public const string SMOKE_EFF_NAME = "eff_a12_001_01";
	/// <summary>
	/// Seconds, counted from the start of fade-in during Acting_e, before the smoke effect fires
	/// once.
	/// </summary>
	protected const float SMOKE_TIMING = 1.3333334f;		// 煙のタイミング
	/// <summary>
	/// Marks the smoke timer as idle; Acting_e compares against this exact value, so the timer must
	/// be stopped through StopSmokeTime.
	/// </summary>
	protected const float SMOKE_STOP_TIME = -1f;

	/// <summary>
	/// Scene input read in StartScene; checkRaidEventInfo supplies monster, event type, background
	/// and point data, and uiTrs is the parent for the result panel.
	/// </summary>
	public class Param{
		public CheckRaidEventInfo checkRaidEventInfo;
		public Transform uiTrs;
		public Param( CheckRaidEventInfo checkRaidEventInfo, Transform uiTrs ){
			this.checkRaidEventInfo = checkRaidEventInfo;
			this.uiTrs = uiTrs;
		}
	}	

	/// <summary>
	/// UpdateScene normally runs these in order from LoadModel_e through Exit_e; the two Debug
	/// phases do nothing there.
	/// </summary>
	public enum Phase{
		Stop_e,

		LoadModel_e,
		LoadModelWait_e,
		LoadBG_e,
		LoadBGWait_e,
		LoadOhter_e,
		
		FadeIn_e,
		Acting_e,
		FadeOut_e,
		FadeOutWait_e,
		WaitDialog_e,

		Exit_e,
		
		DebugSelectModel_e,
		DebugInitFadeOut_e,
	}

	protected uint paramMonsterId;
	protected ObneRix.Event.EventType paramEventType;
	protected string paramBGId;
	/// <summary>
	/// Starting at LoadModel_e makes the first UpdateScene begin loading.
	/// </summary>
	protected Phase phase = Phase.LoadModel_e;
	protected RaidbossEncountCamera cam;
	protected MonsterModel monster;
	protected BGResource bgRes;
	protected UnityEngine.GameObject bgObj;
	protected RaidbossEncountPos encountPos;
	protected EffectPlayer shadow;
	protected ShadowConfig swConf;

	protected EffectPlayer smoke;				// 煙
	/// <summary>
	/// Seconds since StartSmokeTime, or SMOKE_STOP_TIME while idle.
	/// </summary>
	protected float smokeTime;					// 煙用

	protected UnityEngine.GameObject telop;
	protected UnityEngine.Animation telopAnim;
	protected Transform sideBar;
	/// <summary>
	/// Set by DefaultCancel and consumed by CheckTouch during Acting_e.
	/// </summary>
	private bool skip;

	protected Param transitionParam;
	/// <summary>
	/// Index into scoreRewardInfoList of the threshold being counted toward; -1 means there is no
	/// list, so countPoint reports done at once.
	/// </summary>
	protected int currentPointIndex = -1;
	
	protected UnityEngine.GameObject resultObj;
	
	/// <summary>
	/// Children of the "Score" node that stay visible; the order matches ResultLabel, so
	/// resultLabels[i] holds the "point" label under the i-th name.
	/// </summary>
	private readonly string[] r_showResultObjNames = new string[]{
		"GetScore",
		"MonsterBonus",
		"NextScore",
	};
	private enum ResultLabel{
		ResultLabel_GetScore_e = 0,
		ResultLabel_MonsterBonus_e,
		ResultLabel_NextScore_e,
	}
	
	protected ObneRix.Event.EventUtility.CountValue countValue = new ObneRix.Event.EventUtility.CountValue();
	/// <summary>
	/// Points from the start of the current threshold segment up to that threshold.
	/// </summary>
	protected int nextPoint;
	/// <summary>
	/// Sum of earlier segments already used up by the counter, subtracted from the counter value in
	/// countPoint.
	/// </summary>
	protected int diffPoint;
	
	protected DialogBase pointRewardDialog;
	
	protected UILabel[] resultLabels = null;
	
	/// <summary>
	/// Passed to sceneExit; rewardDialogDelegate sets END_CODE_TO_RAID when button 0 is pressed.
	/// </summary>
	protected int endCode = -1;
	
	protected override void AwakeScene(){}

	protected override void StartScene()
	{
		// A missing input is replaced by an empty Param, so later checks only need to test its
		// fields.
		transitionParam = getIO<Param>();
		if ( transitionParam == null ) {
			transitionParam = new Param( null, null );
		}

		if ( transitionParam.checkRaidEventInfo != null ) {
			if ( transitionParam.checkRaidEventInfo.raidBossList != null ) {
				// Only element 0 is read, so a non-null list must hold at least one entry.
				RaidBossInfo raidBossInfo = transitionParam.checkRaidEventInfo.raidBossList[0];
				if ( raidBossInfo != null ) {
					paramMonsterId = raidBossInfo.monsterId;
				} else {
					paramMonsterId = 0;
				}
			} else {
				paramMonsterId = 0;
			}
			paramEventType = (ObneRix.Event.EventType)transitionParam.checkRaidEventInfo.eventType;
			paramBGId = transitionParam.checkRaidEventInfo.bgId;
		} else {
			paramMonsterId = 0;
			paramEventType = ObneRix.Event.EventType.None;
			paramBGId = null;
		}
		// Layer 9 is also applied by every sceneSetLayer call in this scene.
		gameObject.layer = 9;

		// Hides the "Outside" UI node while the scene runs; DestroyScene shows it again.
		sideBar = _uiSysRoot.transform.Find("Outside");
		if ( sideBar != null ) {
			VersionUtility.SetActive( sideBar.gameObject, false );
		}
	}

	protected override void UpdateScene()
	{
		switch(phase) {
		case Phase.Stop_e:
			break;
		case Phase.LoadModel_e:
			LoadModel();
			break;

		case Phase.LoadModelWait_e:
			LoadedCheckModel();
			break;
		case Phase.LoadBG_e:
			LoadBG();
			break;

		case Phase.LoadBGWait_e:
			LoadedCheckBG();
			break;
		case Phase.LoadOhter_e:
			LoadOther();
			// Scale and position come after LoadOther because both need the encountPos it creates.
			SetModelScale();
			SetModelPosition();

			break;

		// Runs for a single frame: it starts the fade, animations, smoke timer, telop and sound,
		// then switches to Acting_e.
		case Phase.FadeIn_e:
			setBlackFadeIn(2.5f);
			if ( cam != null && monster != null ) {
				cam.Play( (int)monster.SkelID, 1 );
			}
			if ( encountPos != null ) {
				encountPos.Play( 1 );
			}
			if ( monster != null ) {
				monster.PlayRaidEncount();
			}
			StartSmokeTime();							// 登場時の煙のタイミング開始
			if ( null != telop && null != telopAnim ) {
				VersionUtility.SetActiveSelf( telop, true );
				telopAnim.Play();
			}
			// A valid boss event plays battle BGM; any other valid event plays a jingle and builds
			// the result panel; an invalid event does neither.
			if( ObneRix.Event.EventCommon.isEventType_Valid( (int)paramEventType ) ){
				if( ObneRix.Event.EventCommon.isEventType_Boss( (int)paramEventType ) ){
					SoundManager.PlayBGM( SoundManager.BGMID.BattleEvent_e, true );
				}
				else{
					SoundManager.PlayJingle( SoundManager.JingleID.point_e, false );

					createResultUI();
				}
			}
			phase = Phase.Acting_e;
			break;
		case Phase.Acting_e:
			// The smoke fires on the first frame the elapsed time exceeds SMOKE_TIMING, and
			// stopping the timer keeps it from firing again.
			if (smokeTime != SMOKE_STOP_TIME){			// 登場時の煙のタイミング
				smokeTime += Time.deltaTime;
				if (SMOKE_TIMING < smokeTime ){
					PlaySmoke();						// 煙起動
					StopSmokeTime();					// タイミング終了
				}
			}
			// While the result panel is waiting or counting, the frame ends here, so neither
			// fade-out nor skip can start.
			if( !updateResultUI() )break;
			
			// cam and encountPos must be non-null here, which LoadOther provides.
			if( cam.IsFadeoutTime && encountPos.IsFadeoutTime )
			{
				phase = Phase.FadeOut_e;
			}else{
				CheckTouch();
			}
			break;
			
		case Phase.FadeOut_e:
			setBlackFadeOut(2f);
			phase = Phase.FadeOutWait_e;
			break;
		case Phase.FadeOutWait_e:
			if( !sceneIsBlackFadeEnd() )break;

			// Runs only after the black fade has fully ended.
			createRewardDialog();
			if( null != pointRewardDialog )
			{
				phase = Phase.WaitDialog_e;
			}else{
				phase = Phase.Exit_e;
			}
			break;
		// Stays here until rewardDialogDelegate sets Exit_e.
		case Phase.WaitDialog_e:
			// ダイアログ待ち
			break;

		case Phase.Exit_e:
			if ( transitionParam != null && transitionParam.checkRaidEventInfo != null ) {
				SoundManager.StopBGM();
			}
			sceneExit( new EndResult( endCode ) );
			break;
		case Phase.DebugSelectModel_e:
		case Phase.DebugInitFadeOut_e:
			break;
		}
		if ( shadow != null ) {
			shadow.UpdateEffect();
		}
	}
	
	/// <summary>
	/// Unity keeps the world pose when a parent changes, so the prefab's local rotation, position
	/// and scale are saved and restored to apply them relative to uiTrs.
	/// </summary>
	protected UnityEngine.GameObject loadUI( string assetName, Transform uiTrs )
	{
		UnityEngine.GameObject obj = _resMng.CreateObject("Prefabs/UI/", assetName);
		Transform trs = obj.transform;
		var q = trs.localRotation;
		var p = trs.localPosition;
		var s = trs.localScale;
		trs.parent = uiTrs;
		trs.localRotation = q;
		trs.localPosition = p;
		trs.localScale = s;
		return obj;
	}
	
	/// <summary>
	/// Builds the panel hidden: it moves the Mask child and, under Score, hides everything except
	/// the three named entries, whose labels it caches. Any other child is hidden. updateResultUI
	/// activates the panel once the fade ends.
	/// </summary>
	protected void createResultUI()
	{
		if( transitionParam == null ||
			transitionParam.checkRaidEventInfo == null ||
			null == transitionParam.uiTrs )
		{
			return;
		}
		// Replaces a panel left from an earlier call.
		if( null != resultObj )
		{
			UnityEngine.Object.Destroy( resultObj );
		}
		
		resultObj = loadUI( ObneRix.Event.Raid.GetGUIPath( "RaidResultWin" ), transitionParam.uiTrs );
		if( null == resultObj )
		{
			return;
		}
		
		resultObj.transform.localPosition = new Vector3( 0.0f, -250.0f, 0.0f );
		
		for(int i = resultObj.transform.childCount,j = 0;j<i;j++)
		{
			Transform trans = resultObj.transform.GetChild( j );
			if( null == trans || null == trans.gameObject )
			{
				continue;
			}
			if( "Mask" == trans.gameObject.name )
			{
				trans.localPosition = new Vector3( 0.0f, -90.0f, 0.0f );
				trans.localScale = new Vector3( 0.8f, 0.25f, 1.0f );
			}else
			if( "Score" == trans.gameObject.name )
			{
				for(int i2 = trans.gameObject.transform.childCount,j2 = 0;j2<i2;j2++)
				{
					Transform trans2 = trans.gameObject.transform.GetChild( j2 );
					if( null == trans2 || null == trans2.gameObject )
					{
						continue;
					}
					VersionUtility.SetActive( trans2.gameObject, false );
				}
				// Entries stay null where a named child or its "point" child is missing; readers
				// check for null.
				resultLabels = new UILabel[ r_showResultObjNames.Length ];
				for( int i3=0; i3<r_showResultObjNames.Length; i3++ )
				{
					Transform trans3 = trans.gameObject.transform.FindChild( r_showResultObjNames[i3] );
					if( null == trans3 || null == trans3.gameObject )
					{
						continue;
					}
					VersionUtility.SetActive( trans3.gameObject, true );
					
					Transform child = trans3.gameObject.transform.FindChild( "point" );
					if( null == child )
					{
						continue;
					}
					resultLabels[i3] = child.GetComponent<UILabel>();
				}
			}else{
				VersionUtility.SetActive( trans.gameObject, false );
			}
		}
		VersionUtility.SetActiveSelf( resultObj, false );
	}
	
	/// <summary>
	/// Returns true once Acting_e may go on. Without event info or a panel it returns true at once,
	/// and before the scene fade ends it returns false. The first call after the fade fills the
	/// labels, starts the counter, shows the panel and returns false; later calls return
	/// countPoint's result.
	/// </summary>
	protected bool updateResultUI()
	{
		if( transitionParam == null ||
			transitionParam.checkRaidEventInfo == null )
		{
			return true;
		}
		if( null == resultObj )
		{
			return true;
		}
		if( !sceneIsFadeEnd() )
		{
			return false;
		}
		
		if( VersionUtility.IsActiveSelf( resultObj ) )
		{
			return countPoint();
		}
		
		UILabel pointLabel;
		
		pointLabel = resultLabels[(int)ResultLabel.ResultLabel_GetScore_e];
		if( null != pointLabel )
		{
			pointLabel.text = transitionParam.checkRaidEventInfo.point.ToString();
		}
		
		pointLabel = resultLabels[(int)ResultLabel.ResultLabel_MonsterBonus_e];
		if( null != pointLabel )
		{
			pointLabel.text = transitionParam.checkRaidEventInfo.bonusPoint.ToString();
		}
		
		pointLabel = resultLabels[(int)ResultLabel.ResultLabel_NextScore_e];
		if( null != pointLabel )
		{
			pointLabel.text = "0";
		}
		
		initPointCount();
		
		VersionUtility.SetActiveSelf( resultObj, true );
		return false;
	}
	
	/// <summary>
	/// basePoint is the total before this encounter. For example, totalPoint 1500 and point 500
	/// give base 1000, and a first needPoint of 1200 gives nextPoint 200. The counter then runs
	/// from 0 to 500 over 4 seconds.
	/// </summary>
	private void initPointCount()
	{
		if( transitionParam != null &&
			transitionParam.checkRaidEventInfo != null &&
			transitionParam.checkRaidEventInfo.scoreRewardInfoList != null &&
			0 < transitionParam.checkRaidEventInfo.scoreRewardInfoList.Length )
		{
			int basePoint = ( transitionParam.checkRaidEventInfo.totalPoint - transitionParam.checkRaidEventInfo.point );
			nextPoint = (int)transitionParam.checkRaidEventInfo.scoreRewardInfoList[0].needPoint - basePoint;
			currentPointIndex = 0;
		}else{
			nextPoint = 0;
			currentPointIndex = -1;
		}
		
		int initValue = 0;
		int nextValue;
		if( transitionParam != null &&
			transitionParam.checkRaidEventInfo != null )
		{
			nextValue = transitionParam.checkRaidEventInfo.point;
		}else{
			nextValue = 0;
		}
		countValue.init( initValue, nextValue, 4f );
		diffPoint = 0;
	}
	
	/// <summary>
	/// Shows the points still needed, nextPoint minus (counter minus diffPoint), clamped to
	/// 0..nextPoint. Continuing the example with needPoints 1200 and 2000, a counter of 150 shows
	/// 50. At 200 it moves to threshold 1 with diffPoint 200 and nextPoint 800. A counter of 500
	/// then shows 800-(500-200)=500.
	/// </summary>
	private bool countPoint()
	{
		UILabel pointLabel = resultLabels[(int)ResultLabel.ResultLabel_NextScore_e];
		if( null == pointLabel )
		{
			return true;
		}
		if( 0 > currentPointIndex )
		{
			return true;
		}
		ObneRix.Event.EventUtility.CountValueCount( ref countValue, Time.deltaTime );
		
		int newPoint = countValue.value;
		int nowPoint = Mathf.Clamp((nextPoint-(newPoint-diffPoint)),0,nextPoint);
		if( 0 < nowPoint )
		{
			pointLabel.text = nowPoint.ToString();
			
			return countValue.isEnd();
		}
		
		// Remaining hit zero, so the threshold is reached and the next one becomes current.
		currentPointIndex += 1;
		// Past the last threshold the count reports done, even if the counter has not ended.
		if( currentPointIndex >= transitionParam.checkRaidEventInfo.scoreRewardInfoList.Length )
		{
			return true;
		}
		int pointPrev = (int)transitionParam.checkRaidEventInfo.scoreRewardInfoList[ ( currentPointIndex - 1 ) ].needPoint;
		int pointNow = (int)transitionParam.checkRaidEventInfo.scoreRewardInfoList[ currentPointIndex ].needPoint;
		
		diffPoint += nextPoint;
		
		nextPoint = ( pointNow - pointPrev );
		nowPoint = nextPoint;
		
		pointLabel.text = nowPoint.ToString();

		return countValue.isEnd();
	}
	
	/// <summary>
	/// Any button ends the scene; only button 0 also changes endCode.
	/// </summary>
	private void rewardDialogDelegate( DialogBoxBase instance, string key, int buttonIdx )
	{
		if( buttonIdx == 0 )
		{
			endCode = Result.END_CODE_TO_RAID;
		}
		
		phase = Phase.Exit_e;
	}
		
	/// <summary>
	/// Joins every granted reward into one text argument, each formatted with the "pointReward"
	/// template and followed by a blank line. If none is granted, no dialog opens and FadeOutWait_e
	/// goes straight to Exit_e.
	/// </summary>
	private void createRewardDialog()
	{
		if( transitionParam == null ||
			transitionParam.checkRaidEventInfo == null ||
			transitionParam.checkRaidEventInfo.scoreRewardInfoList == null )
		{
			return;
		}
		// Keeps a second call from opening another dialog.
		if( null != pointRewardDialog )
		{
			return;
		}
		
		string[] mainTextArgs = new string[]{ string.Empty };
		string mainTextRewardString = TxtLib.getStringWithEnumWithKey( TxtLib.Lib.DialogMainLib, "pointReward" );
		
		bool rewardExists = false;
		foreach( ObneRix.Event.RewardInfo pointReward in transitionParam.checkRaidEventInfo.scoreRewardInfoList )
		{
			if( !pointReward.IsGranted )
			{
				continue;
			}
			
			mainTextArgs[0] += ( String.Format( mainTextRewardString, pointReward.GetRewardName() ) ) + "\n\n";
			rewardExists = true;
		}
		if( !rewardExists )
		{
			return;
		}
		
		pointRewardDialog = sceneDialogBox( "getRaidReward", rewardDialogDelegate, null, new string[]{ string.Empty } );
		if( null == pointRewardDialog )
		{
			return;
		}

		ObneRix.Event.EventUtility.setupRewardDialog( pointRewardDialog );
		
		pointRewardDialog.SetCancelIndex(1);
		pointRewardDialog.SetMainText( "pointRewardMain", mainTextArgs );
	}
	
	/// <summary>
	/// Restores the sidebar and hides the panel before Cleaning destroys the scene objects.
	/// </summary>
	protected override void DestroyScene()
	{
		if ( sideBar != null ) {
			VersionUtility.SetActive( sideBar.gameObject, true );
		}
		
		if( null != resultObj  )
		{
			VersionUtility.SetActiveSelf( resultObj, false );
		}
		
		Cleaning();
	}

	/// <summary>
	/// Starts the model load as a coroutine with the id zero-padded to four digits (12 gives
	/// "mdl_0012"). The phase advances at once, and LoadedCheckModel polls for completion.
	/// </summary>
	protected void LoadModel()
	{

		GameObject mdl = new GameObject();

		monster = mdl.AddComponent<MonsterModel>();
		mdl.name = "RaidBoss";
		if ( monster != null ){
			StartCoroutine( monster.Load("mdl_" + paramMonsterId.ToString("0000")) );
		}

		phase = Phase.LoadModelWait_e;
	}

	/// <summary>
	/// Polled every frame; the phase stays LoadModelWait_e until the model reports loaded.
	/// </summary>
	protected void LoadedCheckModel()
	{
		if ( monster != null && monster.IsLoaded ){
			sceneAddObject( gameObject, monster.gameObject );
			sceneSetLayer( monster.gameObject, 9 );
			phase = Phase.LoadBG_e;
		}
	}
	
	/// <summary>
	/// With no id, the argument is a string, so the "000" format is not applied and the name is
	/// "bg_999"; otherwise the id is lowercased. Any earlier bundle is released first.
	/// </summary>
	protected void LoadBG()
	{
		string fileName;
		if( string.IsNullOrEmpty( paramBGId ) )
		{
			fileName = string.Format( "bg_{0:000}", "999" );
			
		}else{
			fileName = paramBGId.ToLower();
		}
		
		if ( null != bgRes ) {
			SingletonGO<AssetBundleManager>.GetInstance().releaseAssetBundle( bgRes );
		}
		bgRes = SingletonGO<AssetBundleManager>.GetInstance().loadBGResource(fileName);
		
		phase =Phase.LoadBGWait_e;
	}

	/// <summary>
	/// On a load error, a warning is logged and the scene goes on without a background; the phase
	/// advances either way.
	/// </summary>
	protected void LoadedCheckBG()
	{
		if ( bgRes.isComplete ) {
			if ( null != bgObj ) {
				UnityEngine.Object.Destroy(bgObj);
			}
			if ( AssetBundleResource.LoaderError.None_e != bgRes.Error ) {
				Debug.LogWarning( bgRes.UniqueId + "は読み込めません" );
			} else {
				bgObj = bgRes.createObject();
				sceneAddObject( gameObject, bgObj );
				sceneSetLayer( bgObj, 9 );
			}
			phase = Phase.LoadOhter_e;
		}
	}
	
	/// <summary>
	/// Boss events get the emergence telop, other valid events get the "get" telop raised 300
	/// units, and invalid events get none. The telop starts inactive; FadeIn_e shows and plays it.
	/// </summary>
	protected void loadTelop()
	{
		if ( null != telop ) {
			UnityEngine.Object.Destroy(telop);
		}
		telopAnim = null;
		UnityEngine.GameObject telopObj = null;
		if( ObneRix.Event.EventCommon.isEventType_Valid( (int)paramEventType ) )
		{
			if( ObneRix.Event.EventCommon.isEventType_Boss( (int)paramEventType ) )
			{
				telopObj = _guiMng.InstantiateUI(ObneRix.Event.Raid.GetGUIPath( "RaidBoss_emergence" ), null);
			}else
			{
				telopObj = _guiMng.InstantiateUI(ObneRix.Event.Raid.GetGUIPath( "RaidBoss_get" ), null);
				telopObj.transform.localPosition = new Vector3( 0.0f, 300.0f, 0.0f );
			}
		}
		if ( null != telopObj ) {
			telop = telopObj;
			telopAnim = telopObj.GetComponent<UnityEngine.Animation>();
			VersionUtility.SetActiveSelf( telop, false );
		}
	}
	
	/// <summary>
	/// Removes leftovers from an earlier call, then creates the camera, encounter position, shadow
	/// effect, stopped smoke effect and telop, and moves to FadeIn_e.
	/// </summary>
	protected void LoadOther()
	{
		UnityEngine.GameObject obj = null;
		if ( null != cam ) {
			UnityEngine.Object.Destroy(cam);
		}
		if ( null != encountPos ) {
			UnityEngine.Object.Destroy(encountPos.gameObject);
		}
		if ( null != shadow ) {
			UnityEngine.Object.Destroy(shadow.gameObject);
		}
		if ( null != smoke ) {
			UnityEngine.Object.Destroy(smoke.gameObject);
		}

		obj = Singleton<ResourceManager>.GetInstance().CreateObject("Prefabs/Camera/", "RaidbossEncountCamera" );
		if ( obj != null ) {
			sceneAddObject( gameObject, obj );
			sceneSetLayer( obj, 9 );
			cam = obj.GetComponent<RaidbossEncountCamera>();
		}

		obj = Singleton<ResourceManager>.GetInstance().CreateObject("Sample/", "RaidbossEncountPos" );
		if ( obj != null ) {
			sceneAddObject( gameObject, obj );
			sceneSetLayer( obj, 9 );
			encountPos = obj.GetComponent<RaidbossEncountPos>();
		}

		obj = _resMng.CreateObject("test_Effects/Battle/Prefabs/ModelsB/", "eff_a01_001_01" );
		if ( obj != null ) {
			sceneAddObject( gameObject, obj );
			sceneSetLayer( obj, 9 );
			shadow = obj.GetComponent<EffectPlayer>();
			shadow.Init();
			shadow.Target = monster;
			if ( monster != null ) {
				// The shadow attaches to the monster only when IsClingFlg allows it for this id
				// and skeleton.
				if ( shadow.IsClingFlg ( monster.ID, monster.SkelID ) ) {
					shadow.ChangeCling( EffectPlayer.State.Cling_e, monster, monster.ID, monster.SkelID );
				}
			}
		}
		// The ShadowConfig is read from the shadow effect object, so that prefab must load.
		swConf = obj.GetComponent<ShadowConfig>();
		swConf.modelAlpha = 1f;
		if ( monster != null ) {
			swConf.DefaltScale = swConf.GetSize ( monster.SkelID );
			swConf.Play();
		}
		if ( shadow != null ) {
			shadow.Play();
		}

		obj = _resMng.CreateObject("test_Effects/Battle/Prefabs/Particle/", SMOKE_EFF_NAME );
		if ( obj != null ) {
			sceneAddObject( gameObject, obj );
			sceneSetLayer( obj, 9 );
			smoke = obj.GetComponent<EffectPlayer>();
			smoke.Init();
			smoke.Target = monster;

			// The smoke stays stopped until PlaySmoke runs.
			smoke.Stop();
		}

		LoadOther_Telop();

		phase = Phase.FadeIn_e;
	}
	
	/// <summary>
	/// Virtual so a subclass can replace how the telop is loaded.
	/// </summary>
	protected virtual void LoadOther_Telop()
	{
		loadTelop();
	}

	protected void StartSmokeTime(){
		smokeTime = 0;
	}
	protected void StopSmokeTime(){
		smokeTime = SMOKE_STOP_TIME;
	}
	/// <summary>
	/// Restarts the smoke at the monster's root, facing its forward direction. It adds a
	/// per-monster offset scaled by MonsterScale and then a per-monster rotation.
	/// </summary>
	protected void PlaySmoke()
	{
		if ( smoke != null && monster != null ) {
			smoke.Target = monster;
			Vector3 correctionValue = smoke.GetCorrectionPosition(monster.ID, monster.SkelID) * monster.MonsterScale;
			Vector3 correctionRot = smoke.GetCorrectionRotation(monster.ID, monster.SkelID);

			smoke.Stop();

			Quaternion forwardRotation = Quaternion.LookRotation(monster.GetForward());
			smoke.SetRotate(forwardRotation);

			smoke.SetPosition( monster.GetRootPosition() );
			smoke.Translate( correctionValue );	// 煙を調整値分ずらす
			smoke.Rotate( correctionRot );

			smoke.Play();
		}
	}
	
	/// <summary>
	/// A skip comes either from the cancel flag or from a touch that has just begun.
	/// </summary>
	protected void CheckTouch()
	{
		if ( phase != Phase.Acting_e ) {
			return;
		}
		if( skip ) {
			Skip();
			return;
		}
		if( Input.touchCount > 0 ) {
			if( Input.GetTouch(0).phase == TouchPhase.Began ){
				Skip();
			}
		}
	}
	
	/// <summary>
	/// Only sets the flag; the skip itself happens in CheckTouch during Acting_e.
	/// </summary>
	public override bool DefaultCancel()
	{
		skip = true;
		return true;
	}

	/// <summary>
	/// The negative x mirrors the model. Master scale is used only when encountPos marks skeleton
	/// index SkelID-1; otherwise scale is 1, still mirrored.
	/// </summary>
	protected void SetModelScale()
	{
		MonsterData.Info enableInfo = MonsterData.GetMonster( paramMonsterId );
		if ( monster == null ) {
			return;
		}
		if( enableInfo != null
			&& encountPos != null 
			&& encountPos.IsMasterScale( (int)( monster.SkelID-1 ) ) )
		{
			monster.SetDefaultScale( new Vector3( -enableInfo.scale, enableInfo.scale, enableInfo.scale ) );
		}else{
			monster.SetDefaultScale( new Vector3( -1f,1f,1f ) );
		}
	}
	
	protected void SetModelPosition()
	{
		if( null != monster && null != encountPos )
		{
			// Parents the monster under the first enemy position node of encountPos, so it moves
			// with that node.
			Transform effTrans = encountPos.transform.Find( BattleQuest.ENEMY_POS_NAME[0] );
			sceneAddObject( effTrans.gameObject, monster.gameObject );
			sceneSetLayer( monster.gameObject, 9 );
		}
	}

	/// <summary>
	/// Uses a shorter 1-second fade and jumps to FadeOutWait_e, bypassing FadeOut_e.
	/// </summary>
	protected void Skip()
	{
		setBlackFadeOut(1f);
		phase = Phase.FadeOutWait_e;
	}
	
	/// <summary>
	/// Destroys every object this scene created and releases the background bundle, nulling each
	/// field so a repeated call does nothing.
	/// </summary>
	protected void Cleaning()
	{
		DestroyModel();
		
		if ( null != cam ) {
			UnityEngine.Object.Destroy(cam.gameObject);
			cam = null;
		}
		if ( null != encountPos ) {
			UnityEngine.Object.Destroy(encountPos.gameObject);
			encountPos = null;
		}
		if ( null != bgObj ) {
			UnityEngine.Object.Destroy(bgObj);
			bgObj = null;
		}
		if ( null != bgRes ) {
			SingletonGO<AssetBundleManager>.GetInstance().releaseAssetBundle(bgRes);
			bgRes = null;
		}
		if ( null != shadow ) {
			UnityEngine.Object.Destroy(shadow.gameObject);
			shadow = null;
		}
		if ( null != smoke ) {
			UnityEngine.Object.Destroy(smoke.gameObject);
			smoke = null;
		}
		if ( null != telop ) {
			UnityEngine.Object.Destroy(telop);
			telopAnim = null;
			telop = null;
		}
		if( null != resultObj )
		{
			UnityEngine.Object.Destroy( resultObj );
			resultObj = null;
		}
	}

	protected void DestroyModel()
	{
		if ( null != monster ) {
			UnityEngine.Object.Destroy(monster.gameObject);
			monster = null;
		}
	}
}
