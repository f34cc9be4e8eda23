/*
 * Runs the avatar selection screen. On awake it attaches a packet component, sets the phase to
 * SelectStart_e and builds the avatar list. The first update refreshes the list once and moves to
 * Execute_e, which does nothing per frame. Choosing an avatar through doSelectAvatar records its
 * id and enables the title bar's right-hand determine button, which starts out disabled. Pressing
 * that button leaves the scene with the chosen id as the result.
 */
using UnityEngine;

public class GameFirstAvatarMenu : AvatarMenu
{

	// Use this for initialization
	protected override void AwakeScene()
	{
		packet = gameObject.AddComponent<PacketBase>();
		
		eModePhase = EModePhase.SelectStart_e;
		
		createAvatarListView();
	}
	
	// Use this for initialization
	protected override void StartScene()
	{
		
		
		setTitleBar();
	}
	
	// シーン削除時に呼び出される関数.
	protected override void DestroyScene()
	{
	}
	
	
	// Update is called once per frame
	protected override void UpdateScene()
	{
		//---------------------------.
		// モードフェイズによって処理を分岐.
		//---------------------------.
		switch(eModePhase)
		{
			// 選択開始.
		case EModePhase.SelectStart_e:	
			mlView.UpdateList();			
			// Moving to Execute_e straight after UpdateList means the list is refreshed only on
			// the first update frame.
			eModePhase = EModePhase.Execute_e;			
			break;
			
			// 差分決定開始.
		case EModePhase.Execute_e:
			
			
			break;
		}//Switch phase
	}
	// タイトルバーをセットする
	protected override void setTitleBar()
	{
		initTitleBar("title_avatar_setting", new MenuTitleBar.OnClick(titleButtonDelegate), false, true);
		ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.determine_e);
		// The determine button stays off until doSelectAvatar turns it on, so the scene cannot
		// exit before an avatar is chosen.
		ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, false);
	}
	
	protected override bool titleButtonDelegate(MenuTitleBar.Button buttonSide)
	{
		switch(buttonSide)
		{
		case MenuTitleBar.Button.right_e :
			// The gate reads UserData.info.avatarId but the exit result carries selectAvatarId.
			// When the gate fails, the button is still disabled below and nothing else happens.
			if ( UserData.info.avatarId > 0 )
			{
				sceneExit( new SceneBase.EndResult((int)selectAvatarId) );
			}
			break;
		}
		
		// 連打を防ぐための処理
		ModeQuestMenu.titleBar.SetButtonEnable(buttonSide, false);
		
		return true;
	}

	protected override void doSelectAvatar(uint uAvatarID)
	{
		selectAvatarId = uAvatarID;
		avatarSelectResult(true,uAvatarID);
		eModePhase = EModePhase.Execute_e;
		// Each selection turns the determine button back on and lets the list take touch events
		// again.
		ModeQuestMenu.titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, true);
		mlView.EventEnabled = true;
	}
	
	#region listview　ポイントアイテムのボタン関数
	private void OnClickSetPoint(GameObject item)
	{
	}
	#endregion
	
	
}// public class GameFirstAvatarMenu : AvatarMenu
