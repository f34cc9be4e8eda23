/*
 * Runs the options screen: AwakeScene copies the saved options into this scene's properties, and
 * StartScene builds a scrolling list that holds one item full of paired on/off buttons. A tap on
 * either button of a pair flips that setting, applies it at once to sound, touch or effect
 * systems, and writes the option record back to SystemData. updateButton then shows only the
 * button of each pair that matches the current value; it needs the dicButtun map that initScene
 * fills. UpdateScene tints the BGM label red while BGM cannot play, and DestroyScene writes the
 * final property values back to the stored options.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// システムメニュー/オプション設定最上位.
/// </summary>
public class SystemMenuOptionSetting : ModeQuestMenu
{
	/// <summary>
	/// Each value must match a GameObject name in the SystemSettings prefab exactly, including the
	/// space in "button_one touch". onMenuClick switches on these names, and initScene uses them as
	/// dicButtun keys. For each pair, the first name passed to menuOptionDelegate_Item is the
	/// button that is visible while the setting is true.
	/// </summary>
	private const string strButtonOnSE				= "button_on_se";
	private const string strButtonOffSE				= "button_off_se";
	private const string strButtonOnBGM				= "button_on_bgm";
	private const string strButtonOffBGM			= "button_off_bgm";

	private const string strButtonOneTouch			= "button_one touch";
	private const string strButtonSwipe				= "button_swipe";
	private const string strButtonStar				= "button_star";
	private const string strButtonObnerix			= "button_obnerix";

	private const string strButtonBSNormal			= "button_BS_normal";
	private const string strButtonBSFast			= "button_BS_fast";
	private const string strButtonBCNormal			= "button_BC_normal";
	private const string strButtonBCSimple			= "button_BC_simple";
	private const string strButtonOnBattleData		= "button_on_BD";
	private const string strButtonOffBattleData		= "button_off_BD";

	private const string strButtonFullScreenCycle	= "button_full_SC";
	private const string strButtonRightScreenCycle	= "button_right_SC";
	private const string strButtonCDNormal			= "button_CD_normal";
	private const string strButtonCDReverse			= "button_CD_reverse";
	private const string strButtonTouchStackRelease	= "button_touch_SR";
	private const string strButtonFlickStackRelease	= "button_flick_SR";

	private const string strButtonOnNotification	= "button_on_notification";
	private const string strButtonOffNotification	= "button_off_notification";
	private const string strButtonOnBeginnerAssist	= "button_on_assist";
	private const string strButtonOffBeginnerAssist	= "button_off_assist";

	/// <summary>2D GUIメニュー.</summary>
	private GameObject topMenu;
	/// <summary>タッチ方法設定.</summary>
	private TouchMode m_iTouch = TouchMode.OneTouch;
	/// <summary>タッチ時エフェクト方向設定.</summary>
	private ScreenTouchEffect.EffectMode m_iEffect = ScreenTouchEffect.EffectMode.Star;
	/// <summary>変身演出.</summary>
	private bool m_bBSpeed = false;
	/// <summary>戦闘時カメラ.</summary>
	private bool m_bBCamera = false;
	/// <summary>フリックピーストック.</summary>
	private bool m_bFlickStackRelease = false;
	/// <summary>ステータス周り回転方向.</summary>
	private bool m_bCycleDirection = false;
	/// <summary>初心者支援ターン.</summary>
	private bool m_bBeginnerAssist = false;
	/// <summary>BGMラベル.</summary>
	private UILabel bgmStringUILabel = null;
	/// <summary>
	/// The label's own colours are kept here so that UpdateScene can restore them after BGM becomes
	/// playable again.
	/// </summary>
	private Color bgmStringUILabel_color = Color.white;
	private Color bgmStringUILabel_effectColor = Color.white;
	/// <summary>オプション情報.</summary>
	private SystemData.OptionInfo m_oOption;
	/// <summary>前回のBGM再生可否(-1:未判定).</summary>
	private int lastEnabledBGM = -1;
	/// <summary>ボタン一覧.</summary>
	private Dictionary<string, ImageButton> dicButtun = new Dictionary<string, ImageButton>();

	/// <summary>
	/// Copies every stored option into the properties before the UI exists, so that initScene's
	/// updateButton shows the saved state. The enum casts assume the stored ints use the enum
	/// values, for example modeTouch 1 becomes Swipe.
	/// </summary>
	protected override void AwakeScene()
	{
		//////////////////////
		// オプション情報取得.
		//////////////////////
		m_oOption = SystemData.Option;

		SE = m_oOption.enableSe;
		BGM = m_oOption.enableBGM;
		Touch = (TouchMode)m_oOption.modeTouch;
		Effect = (ScreenTouchEffect.EffectMode)m_oOption.modeEffect;
		BattleSpeed = m_oOption.battleSpeed;
		BattleCamera = m_oOption.battleCamera;
		BattleData = m_oOption.sendBattleData;
		ScreenCycle = m_oOption.screenCycle;
		FlickStackRelease = m_oOption.flickStackRelease;
		Notification = m_oOption.notification;
		CycleDirection = m_oOption.cycleDirection;
		BeginnerAssist = m_oOption.beginnerAssist;
	}

	/// <summary>
	/// Start this instance.
	/// </summary>
	protected override void StartScene()
	{
		// This must run first, because it creates topMenu, and the BGM label lookup below searches
		// under it.
		initScene();

		SystemMenu.StatusParam statusParam = getIO<InParam>().mStatusParam;
		// Sets MenuTop_e as the target mode on the shared status parameter from InParam.
		statusParam.m_eChangeTo = SystemMenu.ESystemMenuMode.MenuTop_e;

		// The fields are reset before the lookup, so a failed lookup leaves the label null, and
		// UpdateScene then does nothing.
		bgmStringUILabel = null;
		bgmStringUILabel_color = Color.white;
		bgmStringUILabel_effectColor = Color.white;

		if(null == _uiTop ||
		   null == topMenu){
		   return;
		}
		// The path is relative to the option item, so the label exists only if the prefab has a
		// "bgm" child with a "string" child.
		Transform	tf	= topMenu.transform.Find("bgm/string");
		GameObject	go	= (null != tf) ? tf.gameObject : null;
		if(null == go){
			return;
		}
		bgmStringUILabel = go.GetComponent<UILabel>();
		if(null != bgmStringUILabel){
			bgmStringUILabel_color       = bgmStringUILabel.color;
			bgmStringUILabel_effectColor = bgmStringUILabel.effectColor;
		}
	}

	/// <summary>
	/// Updates this instance.
	/// </summary>
	protected override void UpdateScene()
	{
		// Recolours only when SoundManager's playable-BGM flag changes, not on every frame.
		if(null == bgmStringUILabel){
			return;
		}
		// The flag becomes an int so it can be compared with lastEnabledBGM, whose starting value
		// -1 matches neither 0 nor 1. Example: on the first frame the flag is true, so 1 != -1,
		// the saved colours are applied and 1 is stored. Later frames return early until the flag
		// turns false and 0 is seen.
		int enabledPlayableBGM = SoundManager.enabledPlayableBGM ? 1 : 0;
		if(lastEnabledBGM == enabledPlayableBGM){
			return;
		}
		lastEnabledBGM = enabledPlayableBGM;

		if(enabledPlayableBGM == 1){
			bgmStringUILabel.color       = bgmStringUILabel_color;
			bgmStringUILabel.effectColor = bgmStringUILabel_effectColor;
		}else{
						  // BGM is not playable, so the label turns red and its effect colour is
						  // replaced.
						  bgmStringUILabel.color       = Color.red;
			/*r,g,b値は、0～255の値を0～1の範囲に変換したものになります。
			  とりあえずの処置のため、ここには結果を決め打ちで記載しています。*/
			bgmStringUILabel.effectColor = new Color(150f/256f,   0f/256f,  90f/256f);
		}
	}
	
	/// <summary>
	/// Destroy this instance.
	/// </summary>
	protected override void DestroyScene()
	{
		// Writes every property back into m_oOption and stores it in SystemData.Option, so the
		// saved options match the scene's final values.
		m_oOption.enableSe = SE;
		m_oOption.enableBGM = BGM;
		m_oOption.modeTouch = (int)Touch;
		m_oOption.modeEffect = (int)Effect;
		m_oOption.battleSpeed = BattleSpeed;
		m_oOption.battleCamera = BattleCamera;
		m_oOption.sendBattleData = BattleData;
		m_oOption.screenCycle = ScreenCycle;
		m_oOption.flickStackRelease = FlickStackRelease;
		m_oOption.notification = Notification;
		m_oOption.cycleDirection = CycleDirection;
		m_oOption.beginnerAssist = BeginnerAssist;

		SystemData.Option = m_oOption;
	}

	/// <summary>
	/// The argument is the new value of the setting; menuOptionDelegate_Item works it out from
	/// which button of the pair was tapped.
	/// </summary>
	private delegate void OptionSetDelegate(bool val);
	
	/// <summary>
	/// タッチ方法.
	/// </summary>
	public enum TouchMode
	{
		/// <summary>
		/// The options store these as ints (OneTouch 0, Swipe 1). onMenuClick can set only OneTouch
		/// or Swipe. None hides both touch buttons in updateButton.
		/// </summary>
		OneTouch,	// ワンタッチ
		Swipe,		// フリック
		None = -1,	// タッチ操作なし(キー)
	}
	
	/// <summary>
	/// モードパラメーター.
	/// </summary>
	public class InParam
	{
		/// <summary>トップ情報.</summary>
		public ModeQuestMenu.Param mTopInfo;
		/// <summary>ステータスパラメーター.</summary>
		public SystemMenu.StatusParam mStatusParam;
		
		/// <summary>
		/// allUIEnabled reads mTopInfo to reach the title bar, main menu and status. StartScene
		/// reads mStatusParam.
		/// </summary>
		public InParam(ModeQuestMenu.Param topInfo, SystemMenu.StatusParam statusParam, int dummy = 0)
		{
			mTopInfo = topInfo;
			mStatusParam = statusParam;
		}
	}
	
	/// <summary>
	/// BGMを使うかどうか.
	/// </summary>
	public bool BGM {
		get { return m_bBGM; }
		set { m_bBGM = value; }
	}
	/// <summary>
	/// Starts true, but AwakeScene replaces it with the stored value.
	/// </summary>
	private bool m_bBGM = true;
	
	/// <summary>
	/// SEを使うかどうか.
	/// </summary>
	public bool SE {
		get { return m_bSE; }
		set { m_bSE = value; }
	}
	private bool m_bSE = true;
	
	/// <summary>
	/// タッチ方法.
	/// </summary>
	public TouchMode Touch {
		get { return m_iTouch; }
		set { m_iTouch = value; }
	}

	/// <summary>
	/// タッチエフェクト方法.
	/// </summary>
	public ScreenTouchEffect.EffectMode Effect {
		get { return m_iEffect; }
		set { m_iEffect = value; }
	}

	/// <summary>
	/// バトルスピード.
	/// </summary>
	public bool BattleSpeed {
		get { return m_bBSpeed; }
		set { m_bBSpeed = value; }
	}

	/// <summary>
	/// バトルカメラ.
	/// </summary>
	public bool BattleCamera {
		get { return m_bBCamera; }
		set { m_bBCamera = value; }
	}

	/// <summary>
	/// バトルデータ送信.
	/// </summary>
	public bool BattleData {
		get { return m_bBattleData; }
		set { m_bBattleData = value; }
	}
	private bool m_bBattleData = true;
	
	/// <summary>
	/// 全画面サイクル.
	/// </summary>
	public bool ScreenCycle {
		get { return m_bScreenCycle; }
		set { m_bScreenCycle = value; }
	}
	private bool m_bScreenCycle = true;
	
	/// <summary>
	/// フリックピーリリース.
	/// </summary>
	public bool FlickStackRelease {
		get { return m_bFlickStackRelease; }
		set { m_bFlickStackRelease = value; }
	}

	/// <summary>
	/// プッシュ通知.
	/// </summary>
	public bool Notification {
		get { return m_bNotification; }
		set { m_bNotification = value; }
	}
	private bool m_bNotification = true;

	/// <summary>
	/// ステータス回転方向.
	/// </summary>
	public bool CycleDirection {
		get { return m_bCycleDirection; }
		set { m_bCycleDirection = value; }
	}

	/// <summary>
	/// 初心者支援ターン.
	/// </summary>
	public bool BeginnerAssist {
		get { return m_bBeginnerAssist; }
		set { m_bBeginnerAssist = value; }
	}

	/// <summary>
	/// Each visible button shows the current state, so tapping it sets the opposite value. Example:
	/// SE is on, so button_on_se is visible; tapping it makes trueName equal name, sw is true, and
	/// the callback receives false. Tapping button_off_se passes true. The OK sound plays after the
	/// callback, so the new SE setting is already in force when it plays.
	/// </summary>
	private void menuOptionDelegate_Item(string trueName, OptionSetDelegate callback, string name)
	{
		bool sw = (trueName == name);
		callback.Invoke(sw ? false : true);
		SoundManager.PlaySE (SoundManager.SEID.ok_e);
	}

	/// <summary>
	/// Both buttons of a pair go to the same case. After the setting changes, the option record is
	/// stored, the pair's visibility is refreshed and the UI is enabled again.
	/// </summary>
	private bool onMenuClick(UIMessage instance, object obj)
	{
		GameObject	go0	= instance.gameObject;

		switch(go0.name){
		case strButtonOnSE:
		case strButtonOffSE:
			// SE設定.
			menuOptionDelegate_Item(strButtonOnSE,
									(bool val)=>{
										// One chained assignment updates the stored option, the
										// backing field and SoundManager together, so the three
										// cannot disagree.
										m_oOption.enableSe = m_bSE = SoundManager.enabledSe = val;
									}, go0.name);
			break;
		case strButtonOnBGM:
		case strButtonOffBGM:
			// BGM設定.
			menuOptionDelegate_Item(strButtonOnBGM,
									(bool val)=>{
										// BGM is forced on only when it is switched on; switching
										// it off only clears the flags.
										m_oOption.enableBGM = m_bBGM = SoundManager.enabledBGM = val;
										if(m_bBGM){
											SoundManager.forceEnabledBGM();
										}
									}, go0.name);
			break;
		case strButtonOneTouch:
		case strButtonSwipe:
			// 操作方法.
			menuOptionDelegate_Item(strButtonOneTouch,
									(bool val)=>{
										// true means OneTouch and false means Swipe.
										// ObnerixMain.isOneTouch receives the same bool, so it is
										// true only for OneTouch.
										m_iTouch = val ? TouchMode.OneTouch : TouchMode.Swipe;
										m_oOption.modeTouch = (int)m_iTouch;
										ObnerixMain.isOneTouch = val;
									}, go0.name);
			break;
		case strButtonStar:
		case strButtonObnerix:
			// エフェクト表示方法.
			menuOptionDelegate_Item(strButtonStar,
									(bool val)=>{
										// true selects Star and false selects Obnerix, and the
										// choice goes straight to ScreenTouchEffect.
										m_iEffect = val ? ScreenTouchEffect.EffectMode.Star : ScreenTouchEffect.EffectMode.Obnerix;
										m_oOption.modeEffect = (int)m_iEffect;
										ChangeScreenEffect(m_iEffect);
									}, go0.name);
			break;
		case strButtonBSFast:
		case strButtonBSNormal:
			// バトル速度.
			menuOptionDelegate_Item(strButtonBSFast,
									(bool val)=>{
										m_oOption.battleSpeed = m_bBSpeed = val;
									}, go0.name);
			break;
		case strButtonBCSimple:
		case strButtonBCNormal:
			// バトルカメラ.
			menuOptionDelegate_Item(strButtonBCSimple,
									(bool val)=>{
										m_oOption.battleCamera = m_bBCamera = val;
									}, go0.name);
			break;
		case strButtonOnBattleData:
		case strButtonOffBattleData:
			// バトルとライバーデータの送信許可.
			menuOptionDelegate_Item(strButtonOnBattleData,
									(bool val)=>{
										m_oOption.sendBattleData = m_bBattleData = val;
										// Turning this off opens a confirmation dialog whose
										// cancel button sets the value back to true.
										ChangeBattleData(m_bBattleData);
									}, go0.name);
			break;
		case strButtonFullScreenCycle:
		case strButtonRightScreenCycle:
			// ステータス周り回転(全画面サイクル変更).
			menuOptionDelegate_Item(strButtonFullScreenCycle,
									(bool val)=>{
										m_oOption.screenCycle = m_bScreenCycle = val;
									}, go0.name);
			break;
		case strButtonCDReverse:
		case strButtonCDNormal:
			// ステータス周り回転方向.
			menuOptionDelegate_Item(strButtonCDReverse,
									(bool val)=>{
										m_oOption.cycleDirection = m_bCycleDirection = val;
									}, go0.name);
			break;
		case strButtonFlickStackRelease:
		case strButtonTouchStackRelease:
			// フリックでピーストック解放.
			menuOptionDelegate_Item(strButtonFlickStackRelease,
									(bool val)=>{
										m_oOption.flickStackRelease = m_bFlickStackRelease = val;
									}, go0.name);
			break;
		case strButtonOnNotification:
		case strButtonOffNotification:
			// プッシュ通知.
			menuOptionDelegate_Item(strButtonOnNotification,
									(bool val)=>{
										m_oOption.notification = m_bNotification = val;
										// The dialog's finish callback resets or clears local
										// notifications and then enters the
										// UpdatePushNotificationId sub-scene.
										ChangeNotification(m_bNotification);
									}, go0.name);
			break;
		case strButtonOnBeginnerAssist:
		case strButtonOffBeginnerAssist:
			// 初心者支援ターン.
			menuOptionDelegate_Item (strButtonOnBeginnerAssist,
			                         (bool val) =>{
				m_oOption.beginnerAssist = m_bBeginnerAssist = val;
			}, go0.name);
			break;
		default:
			// An unknown button name is logged, and Debug.Break pauses play in the Unity editor.
			// The option record is still stored below.
			Debug.LogError("Unknoen menu type = \"" + go0.name + "\"");
			Debug.Break();
			break;
		}

		// The options are saved after every tap, so they persist even if DestroyScene never runs.
		SystemData.Option = m_oOption;

		updateButton();

		allUIEnabled(true);
		return true;
	}


	/// <summary>
	/// 初期化.
	/// </summary>
	private void initScene()
	{
		// Loads the SystemSettings prefab; createItem below builds the single option item from it.
		UnityEngine.Object prefab = SceneBase._resMng.LoadObject("Prefabs/UI/", "SystemSettings");

		// Without commonView the bounds are all zero, so the list sits at the origin and the clip
		// range is empty.
		Bounds widthBounds = (null != commonView) ? commonView.GameAreaBounds : new Bounds(Vector3.zero, Vector3.zero);
		float posX0 = widthBounds.size.x;
		OptionSettingListView	itemList	= this.gameObject.AddComponent<OptionSettingListView>();
		itemList.Parent = _uiTop.transform;
		// Anchors the list at the top edge of the game area. Example: centre y 0 and height 960
		// give extents 480, so the list is placed at y 480, and the clip range starts 479 below
		// that (-480 + 1).
		itemList.Position = new Vector3(widthBounds.center.x,
									   (widthBounds.center.y + widthBounds.extents.y), 0.0f);
		itemList.ClipRange = new Vector4(0.0f, -widthBounds.extents.y + 1.0f, widthBounds.size.x, widthBounds.size.y);

		OptionSettingListItem			item				= itemList.createItem<OptionSettingListItem>("option", prefab);
		itemList.createMarginTop<MarginListItem>("top");
		itemList.createMarginBottom<MarginListItem>("bottom");

		// 親要素に下線付の白枠を張っていると、下線も一緒に移動してうざい事になるので、
		// どうやらこれは明示的に呼んでやらないといけない様だ.
		UIPanel	uiPanel	= item.gameObject.GetComponent<UIPanel>();
		// The item's own bounds give its real height for repositioning. Subtracting the bounds
		// centre y shifts the item so its content is centred on its original origin. Example: a
		// centre y of -300 moves the item up by 300.
		if(null != uiPanel){
			Transform tfList = uiPanel.cachedTransform;
			widthBounds = NGUIMath.CalculateRelativeWidgetBounds(tfList, tfList);
		
			itemList.repositionItem((int)widthBounds.size.y);
		
		
			Transform tfItem = item.transform;
			Vector3 localPosition = tfItem.localPosition;
			localPosition.y      -= widthBounds.center.y;
			tfItem.localPosition = localPosition;
		
			// 再スクロール.
			itemList.DragPanel.UpdateScrollbars (true);
			itemList.DragPanel.RestrictWithinBounds (true);
		}

		// The list slides in from an x offset equal to the game area width. The duration is scaled
		// by FPS/60, so at 30 FPS it is half of _easeTime.
		Vector3 location = new Vector3(posX0, itemList.Position.y, 0.0f);
		Vector3 moveAdd = new Vector3(0.0f, itemList.Position.y, 0.0f);
		itemList.easeIn(location, moveAdd, _easeTime * (SceneBase._config.FPS / 60.0f));

		topMenu = item.gameObject;

		// Click messages and the onMenuClick handler are attached to the whole option item, and
		// the UI is enabled before the buttons are collected.
		createButtonMessage<ImageButton>(topMenu);
		setEventHandler(topMenu, UIMessage.Event.OnClick, onMenuClick);

		allUIEnabled(true);

		// Only the known names are added. Dictionary.Add throws if two buttons share a name. If a
		// name is missing, updateButton's indexer throws KeyNotFoundException.
		ImageButton[] buttun = VersionUtility.GetComponentsInChildren<ImageButton>(topMenu);
		foreach(ImageButton button in buttun){
			switch(button.name){
			case strButtonOnSE:					dicButtun.Add(strButtonOnSE,				button); break;
			case strButtonOffSE:				dicButtun.Add(strButtonOffSE,				button); break;
			case strButtonOnBGM:				dicButtun.Add(strButtonOnBGM,				button); break;
			case strButtonOffBGM:				dicButtun.Add(strButtonOffBGM,				button); break;
			case strButtonOneTouch:				dicButtun.Add(strButtonOneTouch,			button); break;
			case strButtonSwipe:				dicButtun.Add(strButtonSwipe,				button); break;
			case strButtonStar:					dicButtun.Add(strButtonStar,				button); break;
			case strButtonObnerix:				dicButtun.Add(strButtonObnerix,				button); break;
			case strButtonBSNormal:				dicButtun.Add(strButtonBSNormal,			button); break;
			case strButtonBSFast:				dicButtun.Add(strButtonBSFast,				button); break;
			case strButtonBCNormal:				dicButtun.Add(strButtonBCNormal,			button); break;
			case strButtonBCSimple:				dicButtun.Add(strButtonBCSimple,			button); break;
			case strButtonOnBattleData:			dicButtun.Add(strButtonOnBattleData,		button); break;
			case strButtonOffBattleData:		dicButtun.Add(strButtonOffBattleData,		button); break;
			case strButtonFullScreenCycle:		dicButtun.Add(strButtonFullScreenCycle,		button); break;
			case strButtonRightScreenCycle:		dicButtun.Add(strButtonRightScreenCycle,	button); break;
			case strButtonCDNormal:				dicButtun.Add(strButtonCDNormal,			button); break;
			case strButtonCDReverse:			dicButtun.Add(strButtonCDReverse,			button); break;
			case strButtonTouchStackRelease:	dicButtun.Add(strButtonTouchStackRelease,	button); break;
			case strButtonFlickStackRelease:	dicButtun.Add(strButtonFlickStackRelease,	button); break;
			case strButtonOnNotification:		dicButtun.Add(strButtonOnNotification,		button); break;
			case strButtonOffNotification:		dicButtun.Add(strButtonOffNotification,		button); break;
			case strButtonOnBeginnerAssist:		dicButtun.Add(strButtonOnBeginnerAssist,	button); break;
			case strButtonOffBeginnerAssist:	dicButtun.Add(strButtonOffBeginnerAssist,	button); break;
			}
		}
		// Shows the saved state as soon as the buttons are registered.
		updateButton();

		setMultiAspect();
	}

	/// <summary>
	/// ボタンステータスの更新.
	/// </summary>
	private void updateButton()
	{
		// Each pair shows exactly one button for its bool. The touch pair shows neither when
		// m_iTouch is None.
		VersionUtility.SetActive(dicButtun[strButtonOnBGM].gameObject,					m_bBGM);
		VersionUtility.SetActive(dicButtun[strButtonOffBGM].gameObject,					!m_bBGM);

		VersionUtility.SetActive(dicButtun[strButtonOnSE].gameObject,					m_bSE);
		VersionUtility.SetActive(dicButtun[strButtonOffSE].gameObject,					!m_bSE);

		VersionUtility.SetActive(dicButtun[strButtonOneTouch].gameObject,				(m_iTouch == TouchMode.OneTouch));
		VersionUtility.SetActive(dicButtun[strButtonSwipe].gameObject,					(m_iTouch == TouchMode.Swipe));
		// This runs on every refresh while Swipe is selected, including the first one, but the
		// dialog appears only while the tutorial counter is 0.
		if(m_iTouch==TouchMode.Swipe){
			CheckSwipeTutorial();
		}
		VersionUtility.SetActive(dicButtun[strButtonStar].gameObject,					(m_iEffect == ScreenTouchEffect.EffectMode.Star));
		VersionUtility.SetActive(dicButtun[strButtonObnerix].gameObject,					(m_iEffect == ScreenTouchEffect.EffectMode.Obnerix));

		VersionUtility.SetActive(dicButtun[strButtonBSFast].gameObject,					m_bBSpeed);
		VersionUtility.SetActive(dicButtun[strButtonBSNormal].gameObject,				(m_bBSpeed == false));
		VersionUtility.SetActive(dicButtun[strButtonBCNormal].gameObject,				(m_bBCamera == false));
		VersionUtility.SetActive(dicButtun[strButtonBCSimple].gameObject,				m_bBCamera);

		VersionUtility.SetActive(dicButtun[strButtonOnBattleData].gameObject,			m_bBattleData);
		VersionUtility.SetActive(dicButtun[strButtonOffBattleData].gameObject,			(m_bBattleData == false));

		VersionUtility.SetActive(dicButtun[strButtonFullScreenCycle].gameObject,		m_bScreenCycle);
		VersionUtility.SetActive(dicButtun[strButtonRightScreenCycle].gameObject,		(m_bScreenCycle == false));

		VersionUtility.SetActive(dicButtun[strButtonCDNormal].gameObject,				(m_bCycleDirection == false));
		VersionUtility.SetActive(dicButtun[strButtonCDReverse].gameObject,				m_bCycleDirection);

		VersionUtility.SetActive(dicButtun[strButtonFlickStackRelease].gameObject,		m_bFlickStackRelease);
		VersionUtility.SetActive(dicButtun[strButtonTouchStackRelease].gameObject,		(m_bFlickStackRelease == false));
		
		VersionUtility.SetActive(dicButtun[strButtonOnNotification].gameObject,			m_bNotification);
		VersionUtility.SetActive(dicButtun[strButtonOffNotification].gameObject,		(m_bNotification == false));

		VersionUtility.SetActive(dicButtun[strButtonOnBeginnerAssist].gameObject,		m_bBeginnerAssist);
		VersionUtility.SetActive(dicButtun[strButtonOffBeginnerAssist].gameObject,		(m_bBeginnerAssist == false));
	}
	
	/// <summary>
	/// UI操作ＯＮＯＦＦ切り替え処理.
	/// </summary>
	/// <param name="sw">スイッチ</param>
	private void allUIEnabled(bool sw)
	{
		// Switches taps on or off for the option item, the left title-bar button, the main menu
		// buttons and the avatar, all together.
		ModeQuestMenu.Param param = getIO<InParam>().mTopInfo;
		enabledEvent(topMenu, sw);
		param.titleBar.SetButtonEnable(MenuTitleBar.Button.left_e, sw);
		param.mainMenu.ButtonEnabled = sw;
		param.status.AvatarEnabled = sw;
	}
	
	/// <summary>
	/// スワイプチュートリアル表示チェック.
	/// </summary>
	private void CheckSwipeTutorial()
	{
		SystemData.TutorialInfo tutorialInfo = SystemData.Tutorial;
		// A swipe count of 0 means the swipe tutorial dialog has not yet been closed.
		if(tutorialInfo.swipe == 0){
			sceneDialogBox("tutorialSwipe", tutorialSwipeDelegate, null);
		}
	}
	
	/// <summary>
	/// スワイプチュートリアル終了時の処理.
	/// </summary>
	/// <param name="instance">Instance.</param>
	/// <param name="key">Key.</param>
	/// <param name="idx">Index.</param>
	private void tutorialSwipeDelegate(DialogBoxBase instance, string key, int idx)
	{
		SystemData.TutorialInfo tutorialInfo;
		tutorialInfo             = SystemData.Tutorial;
		// The new count is written back through SystemData.Tutorial, so any value above 0 stops
		// the dialog from appearing again.
		tutorialInfo.swipe      += 1;
		SystemData.Tutorial = tutorialInfo;
	}

	/// <summary>
	/// 全画面エフェクト変更.
	/// </summary>
	/// <param name="mode">エフェクトモード.</param>
	private void ChangeScreenEffect(ScreenTouchEffect.EffectMode mode)
	{
		ScreenTouchEffect.ChangeEffect(mode);
	}

	/// <summary>
	/// サブシーンの終了を通知されたときに呼ばれます.
	/// </summary>
	/// <param name="endScene">終了したサブシーン.</param>
	protected override void EndSubSceneNotify(SceneBase endScene, EndResult result)
	{
		// Only the end of UpdatePushNotificationId resumes this scene and enables the UI; other
		// sub-scenes are ignored here.
		Type type = endScene.GetType();
		if(type == typeof(UpdatePushNotificationId)) {
			// サブシーンの終了通知
			sceneResume();
			allUIEnabled (true);
		}
	}

	/// <summary>
	/// バトルとライバーデータの送信許可を切ります.
	/// </summary>
	/// <param name="battleData"></param>
	private void ChangeBattleData(bool battleData)
	{
		// Turning it on needs no confirmation, so a dialog appears only for off.
		if(battleData){
			// ONは確認する必要性無し
			return;
		}

		sceneDialogBox(
			"askSendBattleDataOff",
			(DialogBoxBase instance, string key, int buttonIdx)=>{
				// キャンセルは ON に戻す.
				if(buttonIdx == 0){
					// Button index 0 cancels: the value goes back to true and the pair is
					// refreshed. Any other index keeps it off. Either way the UI is enabled again.
					m_oOption.sendBattleData = m_bBattleData = true;
					updateButton();
				}
				allUIEnabled (true);
			},
			string.Empty
		);
	}

	/// <summary>
	/// プッシュ通知.
	/// </summary>
	/// <param name="notification">True:ON, False:OFF</param>
	private void ChangeNotification(bool notification)
	{
		sceneDialogBox(
			"updateNotification",
			/*onFinish=*/(DialogBoxBase instance, string key, int buttonIdx)=>{
				// Uses the field, not the parameter, to choose between registering and clearing
				// local notifications after the dialog closes with any button.
				if(m_bNotification){
					// プッシュ通知登録.
					LocalNotificationHelper.ResetLocalNotifications();
				}else{
					// プッシュ通知クリア.
					LocalNotificationHelper.ClearLocalNotifications();
				}

				// The sub-scene's end is handled in EndSubSceneNotify, which resumes this scene
				// and enables the UI.
				entrySubScene<UpdatePushNotificationId>();
			},
			string.Empty
		);
	}
	
	/// <summary>
	/// レイアウトサイズの変更を通知.
	/// </summary>
	protected override void setMultiAspect()
	{
	}
}
