/*
 * Builds the contact-us panel inside a help window. It shows the user's formatted id, a button
 * that reveals a secret code, a button that asks for a new one, and a button that opens a support
 * URL. Button handlers only set `phase`, and UpdateScene advances it each frame: it clears the
 * stored code, posts "UpdateSecretCode" through a PacketBase and then idles until the reply
 * arrives. getUpdateSecretCodeDelegate stores and shows the returned code, or starts a
 * NetworkErrorHandler sub-scene whose end code EndSubSceneNotify may turn into Exit_e. OnOpen must
 * run first, because it creates the UI, the packet and all bindings.
 */
using System;
using UnityEngine;

public class HelpWindowDecorate_ContactUs : SceneBase, IHelpWindowDecorate {
    [Serializable]
	public class UpdateSecretCode {
		public string secretCode;
	}
	/// <summary>
	/// Lets an outside owner enable or disable its own controls together with this panel;
	/// allUIEnabled forwards every switch to it.
	/// </summary>
	public delegate void SetAllUIEnabledExCallback(bool sw);

	/// <summary>
	/// None_e is idle. Ask opens a confirmation dialog and Wait_e holds until it answers. Start
	/// clears the code, Access posts the request, and WaitUpdate holds until the reply. Exit_e
	/// closes the window.
	/// </summary>
	private enum Phase {
		None_e = 0,
		AskUpdateSecretCode_e,
		StartUpdateSecretCode_e,
		AccessUpdateSecretCode_e,
		WaitUpdateSecretCode_e,

		Exit_e,
		Wait_e
	}
	private HelpWindow helpWindow = null;
	private GameObject contactUs_UI = null;
	private Transform stringGameid = null;
	private Transform stringSecretCodeText = null;
	private Transform stringSecretCode = null;
	private Transform showSecretCode = null;
	private Transform updateSecretCode = null;
	private Transform secretCodeArea = null;
	private Transform web = null;
	private UILabel UILabel_GameId = null;
	private UILabel UILabel_SecretCode = null;
	private UIMessageRoot messRoot = null;
	private string secretCodeQueryingText = null;
	/// <summary>
	/// Written by the button handlers, the dialog callback, the packet callback and
	/// EndSubSceneNotify; read every frame by UpdateScene and by CheckClose.
	/// </summary>
	private Phase phase = Phase.None_e;

	private PacketBase packet = null;

	private SetAllUIEnabledExCallback setAllUIEnabledExCallback = null;

	public void OnOpen(HelpWindow window, HelpWindowData data) {
		helpWindow = window;
        secretCodeQueryingText = TxtLib.getStringWithEnumWithKey( TxtLib.Lib.SystemMenuLib, "secretCodeQuerying" );
		contactUs_UI = Singleton<GUIManager>.GetInstance().InstantiateUI("Help/ContactUs", window.transform);
		// When the prefab cannot be created, every later field stays null, and OnDisplay and
		// OnClose return without doing anything.
		if(null == contactUs_UI) {
			return;
		}

		// One packet component is reused for every request; its Delegate is reassigned before each
		// post.
		packet = gameObject.AddComponent<PacketBase>();

		// All three buttons bind to this root, so allUIEnabled can block them all at once through
		// IsEnabled.
		messRoot = contactUs_UI.AddComponent<UIMessageRoot>();
		messRoot.CallInitialize();


		stringGameid = contactUs_UI.transform.FindChild("string_gameid");
		stringSecretCodeText = contactUs_UI.transform.FindChild("string_secret_code_text");
		stringSecretCode = contactUs_UI.transform.FindChild("string_secret_code");
		showSecretCode = contactUs_UI.transform.FindChild("show_secret_code");
		updateSecretCode = contactUs_UI.transform.FindChild("update_secret_code");
		secretCodeArea = contactUs_UI.transform.FindChild("secret_code_area");
		web = contactUs_UI.transform.FindChild("web");

		if(null != stringGameid) {
			UILabel_GameId = stringGameid.GetComponent<UILabel>();
		}
		if(null != UILabel_GameId) {
			UILabel_GameId.text = UserData.info.getFormatViewUserUid();
		}

		if(null != stringSecretCode) {
			UILabel_SecretCode = stringSecretCode.GetComponent<UILabel>();
		}
		if(null != UILabel_SecretCode) {
			UILabel_SecretCode.text = string.Empty;
		}

		if(null != showSecretCode) {
			// Reveal handler. If a code is already stored, it is shown at once with no server
			// access. Otherwise the phase jumps straight to StartUpdateSecretCode_e, skipping the
			// confirmation dialog that the update button goes through.
			UIMessageManager.BindButtonMessage<ImageButton>(messRoot, showSecretCode.gameObject, delegate(UIMessage instance, object obj) {
				dispSecuretCode(true);

				if(!string.IsNullOrEmpty(SystemData.SystemEx.secret_code)) {
					// secretCodeのDBへの登録アクセスは不要だが表示はすでに保存されているsecretCodeを表示する
					if(null != UILabel_SecretCode) {
						UILabel_SecretCode.text = SystemData.SystemEx.secret_code;
					}
					return false;
				}

				// secretCodeの表示は出来ることだが、同意されていないのでDBへの登録の確認は処理が必要
				phase = Phase.StartUpdateSecretCode_e;

				return true;
			});
		}

		if(null != updateSecretCode) {
			// Update handler; goes through AskUpdateSecretCode_e so the user confirms before a new
			// code is requested.
			UIMessageManager.BindButtonMessage<ImageButton>(messRoot, updateSecretCode.gameObject, delegate(UIMessage instance, object obj) {
				phase = Phase.AskUpdateSecretCode_e;

				return true;
			});
		}

		if(null != web) {
			UIMessageManager.BindButtonMessage<ImageButton>(messRoot, web.gameObject, delegate(UIMessage instance, object obj) {
				Application.OpenURL( TxtLib.getStringWithEnumWithKey( TxtLib.Lib.UrlLib, "UrlSupport" ) );
				return false;
			} );
		}

		Transform titlePanelTrans = window.transform.FindChild("DialogPanel/TextPanel");
		if(null != titlePanelTrans) {
			titlePanelTrans.localPosition = new Vector3(0.0f, 60.0f, -10.0f);
		}


		contactUs_UI.transform.localPosition = new Vector3( 0.0f, -40.0f, -10.0f );

		// The panel starts with only the reveal button showing and the code area hidden.
		dispSecuretCode(false);

		// Stays hidden until OnDisplay shows it; OnClose hides it again.
		VersionUtility.SetActiveSelf(contactUs_UI, false);

		allUIEnabled(true);
	}
	
	public void OnDisplay(HelpWindow window, HelpWindowData data) {
		if(null == contactUs_UI) {
			return;
		}

		VersionUtility.SetActiveSelf(contactUs_UI, true);
	}

	public void OnClose(HelpWindow window, HelpWindowData data) {
		if(null == contactUs_UI) {
			return;
		}

		VersionUtility.SetActiveSelf(contactUs_UI, false);
	}

	/// <summary>
	/// Closing is allowed only when idle. While the dialog is up (Wait_e), a request is pending or
	/// Exit_e is set, it returns false.
	/// </summary>
	public bool CheckClose(HelpWindow window, HelpWindowData data) {
		if(phase == Phase.None_e) {
			return true;
		}

		return false;
	}

	protected override void UpdateScene( )
	{
		switch(phase) {
		case Phase.AskUpdateSecretCode_e: {
			// Button index 1 moves on to the request; any other index returns to idle. Both paths
			// resume the scene and re-enable the buttons.
			DialogBoxBase.OnFinish finish = delegate (DialogBoxBase instance, string key, int buttonIdx) {
				if(buttonIdx == 1) {
					// 登録アクセスする
					phase = Phase.StartUpdateSecretCode_e;
				}
				else {
					phase = Phase.None_e;
				}

				sceneResume();

				allUIEnabled(true);
			};

			sceneDialogBox("askUpdateSecretCode", finish);

			// Wait_e stops the next frame from opening the dialog a second time; the finish
			// callback replaces it.
			phase = Phase.Wait_e;
		}
		break;
		case Phase.StartUpdateSecretCode_e: {
			// Buttons stay disabled from here until a successful reply re-enables them.
			allUIEnabled(false);

			if(null != UILabel_SecretCode) {
				UILabel_SecretCode.text = secretCodeQueryingText;
			}

			// Writes an empty value to the same slot that the success path later fills with the
			// returned code.
			SystemData.setSystemExData(SystemData.Account.app_id, string.Empty);

			phase = Phase.AccessUpdateSecretCode_e;
		}
		break;
		case Phase.AccessUpdateSecretCode_e: {
			// Paired with sceneExitServerAccess at the start of getUpdateSecretCodeDelegate.
			sceneEnterServerAccess();
			// The delegate is set before InitPacket and post so that the reply is routed to
			// getUpdateSecretCodeDelegate.
			packet.Delegate = new PacketBase.DelegateMethod(getUpdateSecretCodeDelegate);
			packet.InitPacket();
			packet.post("UpdateSecretCode", false, false, null, false);

			phase = Phase.WaitUpdateSecretCode_e;
		}
		break;
		// Nothing happens here; only the packet callback moves the phase on.
		case Phase.WaitUpdateSecretCode_e: {
		}
		break;
		// Exit_e is never reset here, so Close is called on every frame this runs.
		case Phase.Exit_e: {
			if(null != helpWindow) {
				helpWindow.Close();
			}
		}
		break;
		case Phase.Wait_e: {
		}
		break;
		}
	}

	/// <summary>
	/// With true it shows the code label, the code, the area and the update button, and hides the
	/// reveal button; false does the reverse. The reveal and update buttons are therefore never
	/// visible together.
	/// </summary>
	private void dispSecuretCode(bool show) {
		if(null != stringSecretCodeText) {
			VersionUtility.SetActiveSelf(stringSecretCodeText.gameObject, show);
		}
		if(null != stringSecretCode) {
			VersionUtility.SetActiveSelf(stringSecretCode.gameObject, show);
		}
		if(null != secretCodeArea) {
			VersionUtility.SetActiveSelf(secretCodeArea.gameObject, show);
		}
		if(null != updateSecretCode) {
			VersionUtility.SetActiveSelf(updateSecretCode.gameObject, show);
		}
		if(null != showSecretCode) {
			VersionUtility.SetActiveSelf(showSecretCode.gameObject, !show);
		}
	}

	private void allUIEnabled(bool sw) {
		if(null != messRoot) {
			messRoot.IsEnabled = sw;
		}
		if(null != setAllUIEnabledExCallback) {
			setAllUIEnabledExCallback(sw);
		}
	}

	/// <summary>
	/// On success the code is decoded, stored, shown, the buttons are re-enabled and the phase
	/// returns to None_e. Any other result starts NetworkErrorHandler, and the phase stays
	/// WaitUpdateSecretCode_e.
	/// </summary>
	private void getUpdateSecretCodeDelegate(PacketBase.Result resultCode, string result_data) {
		sceneExitServerAccess();

		switch(resultCode) {
		case PacketBase.Result.success_e: {
			UpdateSecretCode updateSecretCode = packet.Server.JsonDecode<UpdateSecretCode>(result_data);

			SystemData.setSystemExData(SystemData.Account.app_id, updateSecretCode.secretCode);

			if(null != UILabel_SecretCode) {
				UILabel_SecretCode.text = updateSecretCode.secretCode;
			}

			allUIEnabled(true);

			phase = Phase.None_e;
		}
		break;
		default:{
			// Network Error.
			this.entrySubScene<NetworkErrorHandler>(packet);
		}
		break;
		}
	}

	/// <summary>
	/// When NetworkErrorHandler ends with code -1 or 3, the window is closed through Exit_e; its
	/// other codes leave the phase unchanged. Any other sub-scene ending re-enables the buttons and
	/// returns to idle.
	/// </summary>
	protected override void EndSubSceneNotify( SceneBase endScene, SceneBase.EndResult result )
	{
		Type scene_type;
		scene_type = endScene.GetType();
		int code;
		code = result.EndCode;
		if(typeof(NetworkErrorHandler) == scene_type) {
			if(-1 == code || 3 == code) {
				phase = Phase.Exit_e;
			}
		}
		else {
			allUIEnabled(true);
			phase = Phase.None_e;
		}
	}

	public void setAllUIEnabledEx( SetAllUIEnabledExCallback callback ) {
		setAllUIEnabledExCallback = callback;
	}
}
