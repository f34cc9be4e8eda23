/*
 * Runs the system menu as a state machine that shows one sub-screen at a time. A single
 * StatusParam is handed to each sub-screen, so a sub-screen can write the wanted target into
 * m_eChangeTo. Once m_eModePhase becomes MenuChange_e, the next UpdateScene calls changeScene.
 * changeScene waits until the old sub-screen's Bye returns true, removes it, enters the target
 * screen, sets the title bar and ticker, and puts the phase back to Execute_e. The title bar's
 * left button triggers that switch, and its right button submits a serial code on the serial code
 * screen.
 */
using UnityEngine;

/**
 *	システムメニュー.
 *	
 *
 */
public class SystemMenu : ModeQuestMenu 
{
	#region enum定義
	/**
	 * メインフェーズ.
	 */
	public enum EModePhase
	{
		Execute_e = 0,	//! 実行中.
		MenuChange_e,	//! メニュー切り替え.
		Error_e,		//! エラー.
	}

	/// <summary>
	/// Screens to switch to. BackToHome_e and the current menu are also cast to int and passed to
	/// menuExit as end codes, so reordering these values changes those codes.
	/// </summary>
	public enum ESystemMenuMode
	{
		MenuTop_e = 0,
		NewInfo_e,
		OptionSetting_e,
		Help_e,
		Achievement_e,
		LeaderBoard_e,
		MonsterLibrary_e,
		DebugPage_e,
		Copyright_e,
		ChangeAvatar_e,
		Credit_e,
		TitleBack_e,
		SerialCode_e,
		ModelChange_e,
		Announce_e,
		BackToHome_e,
		ErrorRetryGetUser_e, 
		
		/// <summary>
		/// As a target, None_e tears down the live sub-screen without entering a new one.
		/// </summary>
		SystemMenuMode_max,
		None_e,
	}
	/// <summary>
	/// Each value indexes m_tickerMessageKey, so the two must keep the same order; Dummy_e selects
	/// the entry used when a screen sets no message.
	/// </summary>
	private enum TickerMessageID {
		Dummy_e=0,
		Top_e,
		Option_e,
		Library_e,
		SerialCode_e,
		ModelChange_e
	}
	#endregion
	
	#region ローカルクラス
	//=========================================================================
	//	状態管理用のパラメータ
	//=========================================================================
	public class StatusParam
	{
		/// <summary>
		/// Shared by reference with the sub-screens, so whatever a sub-screen writes here is what
		/// the next changeScene acts on.
		/// </summary>
		public EModePhase m_eModePhase;
		public ESystemMenuMode m_eChangeTo = ESystemMenuMode.None_e;

		public StatusParam()
		{
			this.m_eModePhase = EModePhase.Execute_e;
			this.m_eChangeTo = ESystemMenuMode.None_e;
		}
		public StatusParam(EModePhase phase)
		{
			this.m_eModePhase = phase;
			this.m_eChangeTo = ESystemMenuMode.None_e;
		}
		/// <summary>
		/// Leaves m_eModePhase at the enum's zero value, Execute_e.
		/// </summary>
		public StatusParam(ESystemMenuMode mode)
		{
			this.m_eChangeTo = mode;
		}
	}
	/**
	 * 以下個別表示情報.
	 */
	class MenuInfo
	{
		public ESystemMenuMode m_eCurrentMenu;	//!< 表示中のメニュー.
		/// <summary>
		/// The live sub-screen, or null when the current target enters none, as with TitleBack_e,
		/// ErrorRetryGetUser_e and None_e.
		/// </summary>
		public ModeQuestMenu m_oMenuScene;

		public MenuInfo()
		{
		}
	}
	
	#endregion
	
	#region メンバ変数
	/// <summary>
	/// Indexed by TickerMessageID; StartScene also uses index 1 directly.
	/// </summary>
	private readonly string[] m_tickerMessageKey = new string[] {"empty", "infomation", "config",  "monsterList", "serialCode", "modelChange"};
	StatusParam m_oStatusParam = new StatusParam();
	MenuInfo m_oMenuInfo;
	#endregion
	
	#region メンバ関数
	/// <summary>
	/// Null, empty or unknown names fall back to MenuTop_e. The match is case-sensitive: "help"
	/// gives Help_e but "Help" gives MenuTop_e.
	/// </summary>
	public static ESystemMenuMode GetMenuFromString( string menu ) {
		if (string.IsNullOrEmpty(menu)) {
			return ESystemMenuMode.MenuTop_e;
		}
		
		switch(menu) {
		case "option":
			return ESystemMenuMode.OptionSetting_e;
		case "help":
			return ESystemMenuMode.Help_e;
		case "library":
			return ESystemMenuMode.MonsterLibrary_e;
		case "avatar":
			return ESystemMenuMode.ChangeAvatar_e;
		case "serial_code":
			return ESystemMenuMode.SerialCode_e;
		case "model_change":
			return ESystemMenuMode.ModelChange_e;
		default:
			return ESystemMenuMode.MenuTop_e;
		}
	}

	#region AwakeScene
	protected override void AwakeScene()
	{
		// Must run before StartScene, UpdateScene and changeScene, which all dereference
		// m_oMenuInfo.
		this.m_oMenuInfo = new MenuInfo();
		this.m_oMenuInfo.m_eCurrentMenu = ESystemMenuMode.MenuTop_e;
	}
	#endregion

	#region Start
	protected override void StartScene()
	{
		ModeQuestMenu.Param ioParam = this.getIO<ModeQuestMenu.Param>();
		// A StatusParam in the input's option asks for a specific screen. Adopting it and setting
		// MenuChange_e makes the first UpdateScene enter its m_eChangeTo screen instead of the top
		// menu.
		if (ioParam != null && ioParam.option is SystemMenu.StatusParam) {
			m_oStatusParam = ioParam.option as SystemMenu.StatusParam;
			m_oStatusParam.m_eModePhase = EModePhase.MenuChange_e;
		} else {
			// The top menu is entered here without going through changeScene, so the title bar and
			// ticker are set by hand.
			this.m_oMenuInfo.m_oMenuScene = entrySubScene<SystemMenuTop>(new SystemMenuTop.InParam( getIO<ModeQuestMenu.Param>(), this.m_oStatusParam, 0));
			setTitleBar(ESystemMenuMode.MenuTop_e);
			ModeQuestMenu.ticker.setMessage( this.m_tickerMessageKey[1]);
			setTicker(1);
		}
	}
	#endregion

	#region DestroyScene
	protected override void DestroyScene()
	{
		// With None_e, changeScene only tears down the live sub-screen; if its Bye is not done
		// yet, changeScene returns without removing it.
		m_oStatusParam.m_eChangeTo = ESystemMenuMode.None_e;
		m_oStatusParam.m_eModePhase = EModePhase.MenuChange_e;
		changeScene();
	}
	#endregion

	#region EndSubSceneNotify
	protected override void EndSubSceneNotify( SceneBase endScene, SceneBase.EndResult result )
	{
		// End code 2 from any sub-screen just starts a switch to whatever m_eChangeTo already
		// holds.
		if(result.EndCode == 2){
			m_oStatusParam.m_eModePhase = EModePhase.MenuChange_e;
			return;
		}
		if (endScene is SystemMenuTop) {
			// A ReturnParam from the top menu is passed on as this menu's own result; otherwise
			// end code 0 exits with BackToHome_e.
			ModeQuest.ReturnParam endcode = result as ModeQuest.ReturnParam;
			if (endcode != null ){
				menuExit( endcode );
			}else if (result.EndCode == 0) {
				menuExit( new SceneBase.EndResult( (int)ESystemMenuMode.BackToHome_e));
			}
		}
		else if (endScene is AvatarMenu) {
			// From the avatar screen, only end code 0 exits, again as BackToHome_e; other codes
			// are ignored.
			if (result.EndCode == 0) {
				menuExit( new SceneBase.EndResult( (int)ESystemMenuMode.BackToHome_e));
			}
		}

	}
	#endregion
	
	#region タイトルバーの状態を一括切り替え
	private void setTitleBar(ESystemMenuMode eMenuMode) {
		switch (eMenuMode) {
			case ESystemMenuMode.MenuTop_e:
				initTitleBar("title_system", titleButtonDelegate, false, false);
				break;
			case ESystemMenuMode.NewInfo_e:
				initTitleBar("title_system", titleButtonDelegate, false, false);
				break;
			case ESystemMenuMode.OptionSetting_e:
				initTitleBar("title_settings", titleButtonDelegate, true, false);
				break;
			case ESystemMenuMode.Help_e:
				initTitleBar("title_help", titleButtonDelegate, true, false);
				break;
			case ESystemMenuMode.Achievement_e:
				initTitleBar("title_achievement", titleButtonDelegate, true, false);
				break;
			case ESystemMenuMode.LeaderBoard_e:
				initTitleBar("title_ranking", titleButtonDelegate, true, false);
				break;
			case ESystemMenuMode.MonsterLibrary_e:
				initTitleBar("title_dictionary", titleButtonDelegate, true, false);
				break;
			case ESystemMenuMode.ChangeAvatar_e:
				initTitleBar("title_avatar_setting", titleButtonDelegate, true, false);
				break;
			case ESystemMenuMode.SerialCode_e:
				initTitleBar("title_serial_code", titleButtonDelegate, true, true);
				break;
			case ESystemMenuMode.Copyright_e:
				initTitleBar("title_copyright", titleButtonDelegate, false, false);
				break;
			case ESystemMenuMode.Credit_e:
				initTitleBar("title_system", titleButtonDelegate, false, false);
				break;
			// TitleBack_e and None_e leave the title bar unchanged.
			case ESystemMenuMode.TitleBack_e:
				break;
			// The user-fetch error hides both title buttons instead of setting a title.
			case ESystemMenuMode.ErrorRetryGetUser_e:
				ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.left_e, false);
				ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.right_e, false);
				break;
			case ESystemMenuMode.ModelChange_e:
				initTitleBar("title_model_change", titleButtonDelegate, true, false);
				break;
			case ESystemMenuMode.Announce_e:
				initTitleBar("title_system", titleButtonDelegate, false, false);
				break;
			case ESystemMenuMode.None_e:
				break;
			// DebugPage_e and any unlisted value log an error and pause the editor through
			// Debug.Break.
			default:
				Debug.LogError("Unknown change menu type( " + this.m_oStatusParam.m_eChangeTo + " )");
				Debug.Break();
				break;
		}
	}

	/// <summary>
	/// Returns true when the press was handled. Left always requests a switch to the current
	/// m_eChangeTo. Right acts only on the serial code screen, and only if a SystemMenuSerialCode
	/// object is found in the scene.
	/// </summary>
	private bool titleButtonDelegate (MenuTitleBar.Button buttonSide)
	{
		bool result = false;
		switch (buttonSide) {
		case MenuTitleBar.Button.left_e:
			m_oStatusParam.m_eModePhase = EModePhase.MenuChange_e;
			result = true;
			break;
		case MenuTitleBar.Button.right_e:
			if (m_oMenuInfo.m_eCurrentMenu == ESystemMenuMode.SerialCode_e) {
				GameObject go = GameObject.Find ("SystemMenuSerialCode");
				if (go != null) {
					(go.GetComponent<SystemMenuSerialCode>()).SendSerialCode ();
					result = true;
				}
			}
			break;
		}
		return result;
	}

	#endregion

	#region Update
	protected override void UpdateScene()
	{
		// Under Execute_e the sub-screen runs on its own. Only TitleBack_e does work here: it
		// waits for the fade started in changeScene, then loads the Boot scene.
		switch (m_oStatusParam.m_eModePhase) {
		case EModePhase.Execute_e:
			switch (m_oMenuInfo.m_eCurrentMenu) {
			case ESystemMenuMode.MenuTop_e:
				break;
			case ESystemMenuMode.NewInfo_e:
				break;
			case ESystemMenuMode.OptionSetting_e:
				break;
			case ESystemMenuMode.Help_e:
				break;
			case ESystemMenuMode.Achievement_e:
				break;
			case ESystemMenuMode.LeaderBoard_e:
				break;
			case ESystemMenuMode.MonsterLibrary_e:
				break;
			case ESystemMenuMode.ChangeAvatar_e:
				break;
			case ESystemMenuMode.Copyright_e:
				break;
			case ESystemMenuMode.Credit_e:
				break;
			case ESystemMenuMode.TitleBack_e:
				//フェードアウトが終了しているか
				if( sceneIsFadeEnd() )
				{
					sceneChange( "Boot", true );
				}
				break;
			case ESystemMenuMode.SerialCode_e:
				break;
			case ESystemMenuMode.DebugPage_e:
				break;
			case ESystemMenuMode.ModelChange_e:
				break;
			case ESystemMenuMode.Announce_e:
				break;
			case ESystemMenuMode.ErrorRetryGetUser_e:
				break;
			default:
				Debug.LogError("Unknown change menu type( " + this.m_oStatusParam.m_eChangeTo + " )");
				Debug.Break();
				break;
			}
			break;
		case EModePhase.MenuChange_e:
			// Runs every frame until changeScene sets Execute_e; an early return while Bye is
			// pending means it retries on the next frame.
			this.changeScene();
			break;
		case EModePhase.Error_e:
			// Error_e proceeds only for ErrorRetryGetUser_e; any other target logs every frame and
			// stays in the error phase.
			switch (m_oStatusParam.m_eChangeTo)
			{
			case ESystemMenuMode.ErrorRetryGetUser_e:
				this.changeScene();
				break;
			default:
				Debug.LogError("error System Menu:"+m_oStatusParam.m_eModePhase+" : "+m_oStatusParam.m_eChangeTo);
				break;
			}
			break;
		}
	}
	#endregion
	
	/// <summary>
	/// True whenever any screen other than the top menu is showing.
	/// </summary>
	public override bool isRecallSameMenu()
	{
		if (ESystemMenuMode.MenuTop_e == m_oMenuInfo.m_eCurrentMenu) {
			return false;
		}
		return true;
	}
	
	#region 機能関数
	#region changeScene
	private void OnClickSetPoint (GameObject item)
	{
		Debug.Log(item.name);
	}
	
	private void changeScene()
	{
		// Stays null for targets that enter no sub-screen, which leaves m_oMenuScene null after
		// the switch.
		ModeQuestMenu currentMenu = null;
		
		TickerMessageID message = TickerMessageID.Dummy_e;
		//現在の状態を終了
		if (this.m_oMenuInfo.m_oMenuScene != null) {
			// The whole switch, including the state updates at the end, waits until a later frame
			// when Bye returns true.
			if (this.m_oMenuInfo.m_oMenuScene.Bye() == false) {
				//インアウトが終了するまでは待とう
				return;
			}
			removeSubScene(m_oMenuInfo.m_oMenuScene);
		}
		this.m_oMenuInfo.m_oMenuScene = null;
		
		// message check
		switch (m_oStatusParam.m_eChangeTo) {
		case ESystemMenuMode.MenuTop_e:
			break;
		case ESystemMenuMode.NewInfo_e:
			break;
		case ESystemMenuMode.OptionSetting_e:
			break;
		case ESystemMenuMode.Help_e:
			break;
		case ESystemMenuMode.Achievement_e:
			break;
		case ESystemMenuMode.LeaderBoard_e:
			break;
		case ESystemMenuMode.MonsterLibrary_e:
			// Opening the library clears the new-discovery flag. State is read, changed and
			// assigned back as a whole.
			SystemData.StateInfo state = SystemData.State;
			state._newDiscoveryMonster = false;
			SystemData.State = state;
			break;
		case ESystemMenuMode.ChangeAvatar_e:
			break;
		case ESystemMenuMode.Copyright_e:
			break;
		case ESystemMenuMode.Credit_e:
			break;
		case ESystemMenuMode.TitleBack_e:
			break;
		case ESystemMenuMode.SerialCode_e:
			break;
		case ESystemMenuMode.DebugPage_e:
			break;
		case ESystemMenuMode.ModelChange_e:
			break;
		case ESystemMenuMode.ErrorRetryGetUser_e:
			break;
		case ESystemMenuMode.Announce_e:
			break;
		case ESystemMenuMode.None_e:
			break;
		default:
			Debug.LogError("Unknown change menu type( " + this.m_oStatusParam.m_eChangeTo + " )");
			Debug.Break();
			break;
		}
		
		//次の状態を起動
		switch (this.m_oStatusParam.m_eChangeTo)
		{
		case ESystemMenuMode.MenuTop_e:
			currentMenu = entrySubScene<SystemMenuTop>(new SystemMenuTop.InParam( getIO<ModeQuestMenu.Param>(), this.m_oStatusParam, 0));
			message = TickerMessageID.Top_e;
			break;
		case ESystemMenuMode.NewInfo_e:
			currentMenu = entrySubScene<SystemMenuTop>(new SystemMenuTop.InParam( getIO<ModeQuestMenu.Param>(), this.m_oStatusParam, 0));
			break;
		case ESystemMenuMode.OptionSetting_e:
			currentMenu = entrySubScene<SystemMenuOptionSetting>(new SystemMenuOptionSetting.InParam( getIO<ModeQuestMenu.Param>(), this.m_oStatusParam, 0));
			message = TickerMessageID.Option_e;
			break;
		case ESystemMenuMode.Help_e:
			currentMenu = entrySubScene<SystemMenuHelp>(new SystemMenuHelp.InParam( getIO<ModeQuestMenu.Param>(), this.m_oStatusParam, 0));
			break;
		case ESystemMenuMode.Achievement_e:
			// These two screens get the StatusParam itself rather than an InParam;
			// SystemMenuAchievement reads it back with getIO.
			currentMenu = entrySubScene<SystemMenuAchievement>(this.m_oStatusParam);
			break;
		case ESystemMenuMode.LeaderBoard_e:
			currentMenu = entrySubScene<SystemMenuLeaderBoard>(this.m_oStatusParam);
			break;
		case ESystemMenuMode.MonsterLibrary_e:
			currentMenu = entrySubScene<SystemMenuMonsterLibrary>(new SystemMenuMonsterLibrary.InParam( getIO<ModeQuestMenu.Param>(), this.m_oStatusParam, 0 ));
			message = TickerMessageID.Library_e;
			break;
		case ESystemMenuMode.ChangeAvatar_e:
			currentMenu = entrySubScene<AvatarMenu>(new AvatarMenu.InParam( this.m_oStatusParam,  0 ));
			break;
		case ESystemMenuMode.Copyright_e:
			currentMenu = entrySubScene<SystemMenuTop>(new SystemMenuTop.InParam( getIO<ModeQuestMenu.Param>(), this.m_oStatusParam, 0));
			break;
		case ESystemMenuMode.Credit_e:
			currentMenu = entrySubScene<SystemMenuTop>(new SystemMenuTop.InParam( getIO<ModeQuestMenu.Param>(), this.m_oStatusParam, 0));
			break;
		case ESystemMenuMode.TitleBack_e:
			// No sub-screen is entered; UpdateScene waits for this 0.5 second fade-out under
			// TitleBack_e.
			sceneSetFadeOut( 0.5f );
			break;
		case ESystemMenuMode.SerialCode_e:
			currentMenu = entrySubScene<SystemMenuSerialCode>(new SystemMenuSerialCode.InParam( getIO<ModeQuestMenu.Param>(), this.m_oStatusParam, 0));
			message = TickerMessageID.SerialCode_e;
			break;
		case ESystemMenuMode.DebugPage_e:
			// Leaves the scene at once. Returning here skips the bookkeeping below, so the phase
			// stays MenuChange_e.
			sceneChange("ModeDebugPage", true);
			return;
		case ESystemMenuMode.ErrorRetryGetUser_e:
			// Exits with the screen that was current before this switch as the end code, for
			// example 0 if it was MenuTop_e; setTitleBar then runs again below.
			setTitleBar(this.m_oStatusParam.m_eChangeTo);
			menuExit( new SceneBase.EndResult( (int)this.m_oMenuInfo.m_eCurrentMenu ) );
			break;
		case ESystemMenuMode.ModelChange_e:
			currentMenu = entrySubScene<SystemMenuModelChange>(new SystemMenuTop.InParam( getIO<ModeQuestMenu.Param>(), this.m_oStatusParam, 0));
			message = TickerMessageID.ModelChange_e;
			break;
		case ESystemMenuMode.Announce_e:
			currentMenu = entrySubScene<SystemMenuTop>(new SystemMenuTop.InParam( getIO<ModeQuestMenu.Param>(), this.m_oStatusParam, 0));
			break;
		case ESystemMenuMode.None_e:
			break;
		default:
			Debug.LogError("Unknown change menu type( " + this.m_oStatusParam.m_eChangeTo + " )");
			Debug.Break();
			break;
		}
		//タイトルバーの設定
		setTitleBar(this.m_oStatusParam.m_eChangeTo);
		// The switch is recorded only after the new screen is entered; targets that enter nothing
		// record a null scene.
		this.m_oMenuInfo.m_oMenuScene = currentMenu;
		this.m_oMenuInfo.m_eCurrentMenu = this.m_oStatusParam.m_eChangeTo;
		this.m_oStatusParam.m_eModePhase = EModePhase.Execute_e;
		// Targets that set no message show the Dummy_e entry at index 0.
		setTicker((int)message);
		
	}
	/// <summary>
	/// mesId must lie from 0 to 5, within m_tickerMessageKey.
	/// </summary>
	private void setTicker( int mesId ){
		ModeQuestMenu.ticker.setMessage( this.m_tickerMessageKey[mesId] );
	}
	#endregion

	#endregion


	#region イベント
	/// <summary>
	/// Moves the live sub-screen under this scene's UI parent before easing it out; m_oMenuInfo is
	/// null if this runs before AwakeScene.
	/// </summary>
	public override void easeOutUI()
	{
		base.easeOutUI();

		if( null != m_oMenuInfo)
		{
			if( null != m_oMenuInfo.m_oMenuScene )
			{
				m_oMenuInfo.m_oMenuScene.Parent = this._uiTrs.parent;
				m_oMenuInfo.m_oMenuScene.easeOutUI();
			}
		}
	}
	#endregion
	
	public override bool DefaultCancel ()
	{
		// Cancel is refused while a switch is in progress.
		if (EModePhase.Execute_e != m_oStatusParam.m_eModePhase) {
			return false;
		}
		ModeQuestMenu current = null;
		ESystemMenuMode currentMenu = m_oMenuInfo.m_eCurrentMenu;
		// Only the top menu passes the cancel on to its sub-screen; every other screen returns
		// false.
		switch(currentMenu) {
		case ESystemMenuMode.MenuTop_e:
			current = m_oMenuInfo.m_oMenuScene;
			break;
		}
		if (null != current && current.DefaultCancel()) {
			// 下位シーンでキャンセル処理に成功.
			return true;
		}
		return false;
	}
	#endregion
}
