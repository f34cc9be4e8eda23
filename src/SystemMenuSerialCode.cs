/*
 * Lets the user type a serial code, sends it to the "SerialCode" API and reports the outcome in a
 * dialog. StartScene takes the title bar, menu and status objects from InParam, loads the input UI
 * and enters CodeInput_e. In that phase UpdateScene enables the title bar's right button each
 * frame only while the text is alphanumeric. SendSerialCode locks the UI and posts the code.
 * SendSerialCodeDelegate then picks a dialog by result code: a success dialog leads to exit with
 * end code 2, while an error dialog returns to input with the UI unlocked again.
 */
using System;
using System.Text.RegularExpressions;

using UnityEngine;

public class SystemMenuSerialCode : ModeQuestMenu
{
	public class InParam
	{
		public ModeQuestMenu.Param mTopInfo;
		public SystemMenu.StatusParam mStatusParam;

		public InParam(ModeQuestMenu.Param topInfo, SystemMenu.StatusParam statusParam, int dummy=0)
		{
			mTopInfo = topInfo;
			mStatusParam = statusParam;
		}
	}

	// 処理フェイズ.
	private enum Phase {
		None_e,
		CodeInput_e,
		Wait_e,
		Exit_e,
	};

	/// <summary>
	/// Decoded from the response body for every result code; its type field selects the localized
	/// text for the success and invalid-type dialogs.
	/// </summary>
	[Serializable]
	public class ResultSerialCode {
		public string type;
	}
	
	/// <summary>
	/// Loaded by CreateInputUI and used as the anchor for setMultiAspect.
	/// </summary>
	private GameObject			serialCodeInputUI;
	// シリアルコード入力.
	private PacketBase packet;

	private Phase	phase;
	private UIInput	input;


	protected override void AwakeScene()
	{
		this.easeInUI();
		
		packet = this.gameObject.AddComponent<PacketBase>();

		// None_e keeps UpdateScene idle until StartScene has built the UI.
		this.phase = Phase.None_e;
	}

	protected override void StartScene()
	{
		InParam inParam = getIO<InParam>();
		SystemMenu.StatusParam statParam = inParam.mStatusParam;

		MenuTitleBar titleBar = inParam.mTopInfo.titleBar;
		titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, false);

		// This is written into the StatusParam that the caller shares, before any input happens.
		statParam.m_eChangeTo = SystemMenu.ESystemMenuMode.MenuTop_e;

		// シリアルコード入力UIを生成
		CreateInputUI();

		// This runs after CreateInputUI so the input field exists to be enabled. The right
		// button's state is then recomputed by InputCheck on every CodeInput_e frame.
		this.allUIEnabled(true);

		this.phase = Phase.CodeInput_e;
	}
	
	protected override void UpdateScene()
	{
		switch (this.phase)
		{
		case Phase.None_e:
			break;

		case Phase.CodeInput_e:
		{
			ModeQuestMenu.Param topParam = getIO<InParam>().mTopInfo;
			// The check repeats each frame, so the button follows each edit of the text.
			if (InputCheck())
			{
				topParam.titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, true);
			}
			else
			{
				topParam.titleBar.SetButtonEnable(MenuTitleBar.Button.right_e, false);
			}
			break;
		}
		case Phase.Wait_e:
			break;
			
		case Phase.Exit_e:
			{
				// End code 2 is returned after a success dialog or a NetworkErrorHandler result of
				// -1.
				sceneExit( new EndResult( 2 ) );
			}
			break;
		}
	}
	
	// シリアルコード入力UI生成
	private void CreateInputUI()
	{
		// If loading fails or "Window/Input" is not found, input stays null.
		serialCodeInputUI = loadUI("DialogSerialCode");
		if (serialCodeInputUI != null)
		{
			// inputを探す
			Transform t = serialCodeInputUI.transform.FindChild("Window/Input");
			if (t != null)
			{
				input = t.GetComponent<UIInput>();
			}
			
			
			//モード毎の座標更新
			this.setMultiAspect();
		}
	}
	// サーバに送る
	public void SendSerialCode()
	{
		// Only emptiness is checked here; the alphanumeric rule is applied through InputCheck to
		// the title bar button.
		if(input.text.Length == 0)
		{
			return; // 何も打ち込まれていなかったら送らない
		}

		// 各UIの使用をOFFに	
		this.allUIEnabled(false);
		
		// サーバアクセス表示
		base.sceneEnterServerAccess();
		
		//APIコールの準備.
		this.packet.Delegate = this.SendSerialCodeDelegate;
		// The packet is reinitialized on each send, so a retry after an error dialog starts with
		// fresh parameters.
		this.packet.InitPacket();		
		this.packet.SetParam("code", this.input.text);		
		this.packet.post("SerialCode", false, false);
		
		this.phase = Phase.Wait_e;
	}
	
	/// <summary>
	/// Opens the dialog named by dialogKey with the success or the error callback. It then replaces
	/// the dialog's label text with the Common localized text messageHead+type, but only if that
	/// text exists; otherwise the dialog keeps its default text. Example: head "SerialCodeType_"
	/// and type "abc" look up "SerialCodeType_abc".
	/// </summary>
	private void sceneDialogBoxWithType(string dialogKey, bool success, string messageHead, string type)
	{
		DialogBase dialog;
		if (success)
		{
			dialog = sceneDialogBox(dialogKey, this.SuccessDialogDelegate, null, string.Empty);
		}
		else
		{
			dialog = sceneDialogBox(dialogKey, ErrorDialogDelegate, null, string.Empty);
		}

		if (null == dialog) {return;}

		if (string.IsNullOrEmpty(type)) {return;}

		string messageId = messageHead + type;
		if (!LocalizedData.ContainsText(LocalizedData.Category.Common, messageId)) {return;}
		
		Transform trans = dialog.transform.FindChild("DialogPanel/TextPanel/Text");
		if (null == trans)
		{
			return;
		}
		UILabel label = trans.GetComponent<UILabel>();
		if (null == label)
		{
			return;
		}
		
		label.text = LocalizedData.GetText(LocalizedData.Category.Common, messageId);
	}
	
	//結果待ち.
	private void SendSerialCodeDelegate(PacketBase.Result resultCode, string result_data)
	{
		// The server-access display is closed before any dialog or error subscene opens.
		this.sceneExitServerAccess();

		ResultSerialCode jsonSerialCode = null;
		// The type field is taken before the switch on the result code, so both the success and
		// the invalid-type branches can use it.
		if (null != result_data)
		{
			jsonSerialCode = packet.Server.JsonDecode<ResultSerialCode>(result_data);
		}
		string type = null;
		if (null != jsonSerialCode)
		{
			type = jsonSerialCode.type;
		}

		switch (resultCode)
		{
		case PacketBase.Result.success_e:
			{
				//シリアルコードが正しい結果が帰って来た
				// ダイアログ表示(成功)
				this.sceneDialogBoxWithType("serialCodeSuccess", true, "SerialCodeSuccess_", type);
			}
			break;
		// These result codes show fixed dialogs and return to input through ErrorDialogDelegate.
		case PacketBase.Result.not_found_e:
			{
				//シリアルコードが存在しない
				// ダイアログ表示(シリアルコードが存在しない)
				sceneDialogBox("serialCodeError", this.ErrorDialogDelegate, null, string.Empty);
			}
			break;
		case PacketBase.Result.used_e:
			{
				//シリアルコードが重複
				// ダイアログ表示（重複エラー）
				sceneDialogBox("serialCodeErrorUsed", this.ErrorDialogDelegate, null, string.Empty);
			}
			break;
		case PacketBase.Result.start_date_e:
			{
				//シリアルコードが使用期限前
				// ダイアログ表示（使用期限前）
				sceneDialogBox("serialCodeStartDate", this.ErrorDialogDelegate, null, string.Empty);
			}
			break;
		case PacketBase.Result.expiration_e:
			{
				//シリアルコードが使用期限切れ
				// ダイアログ表示（使用期限切れ）
				sceneDialogBox("serialCodeExpiration", this.ErrorDialogDelegate, null, string.Empty);
			}
			break;
		case PacketBase.Result.miss_lock_e:
			{
				//シリアルコードにミスがありロックがかかっている状態
				// ダイアログ表示（ロック時エラー）
				sceneDialogBox("serialCodeErrorContinuity", this.ErrorDialogDelegate, null, string.Empty);
			}
			break;
		case PacketBase.Result.invalid_type_e:
			{
				// シリアルコードのタイプの設定内容が引き継ぎコード用
				this.sceneDialogBoxWithType("serialCodeInvalidType", false, "SerialCodeType_", type);
			}
			break;
		case PacketBase.Result.invalid_type_limit_e:
			{
				// 引き継ぎコードの有効期限切れ
				this.sceneDialogBoxWithType("serialCodeInvalidTypeLimit", false, "SerialCodeLimit_", type);
			}
			break;
		// Any other result goes to NetworkErrorHandler, with the phase left at Wait_e until
		// EndSubSceneNotify acts.
		default:
			this.entrySubScene<NetworkErrorHandler>(this.packet);
			break;
		}
	}
	
	/// <summary>
	/// Ends through Exit_e; the UI is enabled again first.
	/// </summary>
	private void SuccessDialogDelegate(DialogBoxBase instance, string key, int idx)
	{
		this.phase = Phase.Exit_e;
		this.allUIEnabled(true);
	}
	
	/// <summary>
	/// Returns to input so the user can edit the code and send again.
	/// </summary>
	private void ErrorDialogDelegate(DialogBoxBase instance, string key, int idx)
	{
		this.phase = Phase.CodeInput_e;
		this.allUIEnabled(true);
	}
	
	
	// -------------------------------------------------------------------------
	//! サブシーンからの戻り通知.
	// -------------------------------------------------------------------------
	protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
	{
		Type endSceneType = endScene.GetType();
		int endCode = result.EndCode;
		
		// Only end code -1 exits; other handler results leave the scene in Wait_e.
		if (endSceneType == typeof(NetworkErrorHandler) &&
		    endCode == -1)
		{
			this.phase = Phase.Exit_e;
			this.allUIEnabled(true);
		}
	}
	
	/// <summary>
	/// Locks or unlocks the title bar, main menu, input field and avatar together; the input field
	/// is skipped when it was not found.
	/// </summary>
	private void allUIEnabled(bool sw)
	{
		ModeQuestMenu.Param topParam = getIO<InParam>().mTopInfo;
		topParam.titleBar.SetButtonEnable(sw, sw);
		topParam.mainMenu.ButtonEnabled = sw;
		if (null != this.input)
		{
			this.input.enabled = sw;
		}
		topParam.status.AvatarEnabled = sw;
	}
	
	/// <summary>
	/// Examples: "AB12" passes, while "AB-12" and "" fail.
	/// </summary>
	private bool InputCheck()
	{
		// 何も入っていなかったらfalse
		int length = input.text.Length;

		if (length > 0)
		{
			// 半角英数字（記号はなし）
			if (Regex.IsMatch(input.text, "^[0-9a-zA-Z]+$"))
			{
				return true;
			}			
		}
		
		return false;
	}

	// -------------------------------------------------------------------------
	//! モード毎の設定.
	// -------------------------------------------------------------------------
	protected override void setMultiAspect()
	{
		// 上基準
		SceneBase._screen.setMultiAspectTop(this.serialCodeInputUI);
	}
}
