/*
 * Issues a model change takeover code from the server and displays it with its user id and expiry,
 * plus a button that opens a mail draft containing it. StartScene builds the dialog. If SystemData
 * already holds a code, it posts StartTakeover with that code as old_code at once; otherwise it
 * waits for the issue button. StartTakeoverDelegate handles the reply by storing or clearing the
 * code and switching between the issue and issued views, or by handing failures to
 * NetworkErrorHandler. An error end from that handler moves to Exit_e, which ends the scene with
 * code 2.
 */
using UnityEngine;
using System;

public class SystemMenuModelChange : ModeQuestMenu
{
	private enum Phase
	{
		None_e,
		MainDialog_e,
		Wait_e,
		Exit_e
	}
	
	[Serializable]
	public class ResultStartTakeover {
		public string uid;
		public string code;
		public ObneRix.DateTime expiration;
	}
	
	private GameObject modelChangeUI;
	private PacketBase packet;
	private Phase phase;
	
	private GameObject issue;
	private GameObject issued;
	private UILabel message;
	private UIMessageRoot messRoot;
	
	private ResultStartTakeover resultStartTakeover;
	
	// =================================================
	// implements
	// =================================================
	protected override void AwakeScene()
	{
		easeInUI();
		packet = gameObject.AddComponent<PacketBase>();
		phase = Phase.None_e;
	}

	protected override void StartScene()
	{
		SystemMenuTop.InParam	inp	=	this.getIO<SystemMenuTop.InParam>();
		SystemMenu.StatusParam	dmpp	=	inp.mStatusParam;
		// Sets the system menu's return target to its top menu before any request is made.
		dmpp.m_eChangeTo	=	(SystemMenu.ESystemMenuMode.MenuTop_e);
		
		CreateModelChangeUI();
		
		SystemData.StateInfo StateInfo = SystemData.State;
		string		currentCode	= StateInfo._modelChangeCode;
		// With no stored code, the issue view waits for input; otherwise the stored code is sent
		// as old_code immediately.
		if(
			currentCode == null ||
			currentCode == string.Empty
		)
		{
			allUIEnabled( true );
			phase = Phase.MainDialog_e;
		}
		else
		{
			StartTakeover( currentCode );
		}
	}
	
	protected override void UpdateScene()
	{
		// 毎フレーム呼ぶ処理
		switch( this.phase )
		{
			case Phase.None_e:
				break;
			case Phase.MainDialog_e:
				break;
			case Phase.Wait_e:
				break;
			case Phase.Exit_e:
				// sceneExit is called on every frame while in Exit_e.
				sceneExit( new EndResult(2) );
				break;
		}
	}
	
	private void CreateModelChangeUI()
	{
		modelChangeUI = loadUI("DialogModelChangeForSystem");
		// Each missing child ends setup early and leaves the later fields null. SetIssue and the
		// messRoot check in allUIEnabled tolerate this.
		if(modelChangeUI == null) {return;}
		
		Transform windowObj = modelChangeUI.transform.FindChild("Window");
		if(windowObj == null) {return;}
		
		messRoot = windowObj.gameObject.AddComponent<UIMessageRoot>();
		messRoot.CallInitialize();
		
		Transform issueObj = windowObj.FindChild("issue");
		if(issueObj == null) {return ;}
		issue = issueObj.gameObject;
		
		Transform issuedObj = windowObj.FindChild("issued");
		if(issuedObj == null) {return ;}
		issued = issuedObj.gameObject;
		
		Transform messageObj = issuedObj.FindChild("message");
		if(messageObj == null) {return;}
		message = messageObj.GetComponent<UILabel>();
		
		Transform issueButtonObj = issueObj.FindChild("button_issue");
		if(issueButtonObj == null) {return;}
		GameObject issueButton = issueButtonObj.gameObject;
		UIMessageManager.BindButtonMessage<ImageButton>( messRoot
			, issueButton
			, IssueDelegate
		);
		
		// The issued view has its own button_issue, also bound to IssueDelegate. It requests a
		// code without old_code.
		Transform mailButtonObj = issuedObj.FindChild("button_issue");
		if(mailButtonObj == null) {return;}
		GameObject mailButton = mailButtonObj.gameObject;
		UIMessageManager.BindButtonMessage<ImageButton>( messRoot
			, mailButton
			, IssueDelegate
		);
		
		Transform mailInvitationButtonObj = issuedObj.FindChild("button_mail");
		if(mailInvitationButtonObj == null) {return;}
		GameObject mailInvitationButton = mailInvitationButtonObj.gameObject;
		UIMessageManager.BindButtonMessage<ImageButton>( messRoot
			, mailInvitationButton
			, MailDelegate
		);
		
		setMultiAspect();
		// Starts on the issue view: SetIssue(true) shows issue and hides issued.
		SetIssue(true);
	}
	
	private bool IssueDelegate(UIMessage instance, object obj)
	{
		StartTakeover();
		return true;
	}
	private bool MailDelegate(UIMessage instance, object obj)
	{
		string to = string.Empty;
		string subject = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.DialogMainLib, "mailTitleModelChange");
		string body = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.DialogMainLib, "mailMessageModelChange");
		string modelChangeMessage = getMessageAfterModelChange();
		// The body template's placeholder receives the same message shown on screen; it is empty
		// if no code has been issued yet.
		body = string.Format(body, modelChangeMessage);
		System.Text.StringBuilder sb = new System.Text.StringBuilder(body);
		// Literal backslash-n sequences become CRLF line breaks before the text is percent-encoded
		// for the mailto URL.
		sb.Replace("\\n", "\r\n");
		body = Uri.EscapeDataString(sb.ToString());
		 
		Application.OpenURL("mailto:" + to + "?subject=" + Uri.EscapeDataString(subject) + "&body=" + body);
		
		// Input stays disabled after the mail app opens. OnPauseHandler re-enables it when the app
		// resumes on the main dialog.
		allUIEnabled(false);
		return true;
	}
	
	// *************************************************
	// packet
	// *************************************************
	public void StartTakeover(string code=null)
	{
		// Disables input and sets the delegate before posting, so the reply reaches
		// StartTakeoverDelegate. The phase stays Wait_e until that reply arrives.
		allUIEnabled( false );
		sceneEnterServerAccess();
		packet.Delegate = new PacketBase.DelegateMethod(StartTakeoverDelegate);
		packet.InitPacket();
		if(code != null)
		{
			packet.SetParam("old_code", code);
		}
		packet.post ("StartTakeover", false, false, null, false);
		phase = Phase.Wait_e;
	}
	
	private void StartTakeoverDelegate(PacketBase.Result resultCode, string result_data)
	{
		sceneExitServerAccess();
		ResultStartTakeover result = null;
		// The body is decoded only when present, and the success branch reads result.code from it.
		if(result_data != null)
		{
			result = packet.Server.JsonDecode<ResultStartTakeover>(result_data);
		}
		
		SystemData.StateInfo StateInfo = SystemData.State;
		switch(resultCode)
		{
		case PacketBase.Result.success_e :
			resultStartTakeover = result;
			StateInfo._modelChangeCode = result.code;
			message.text = getMessageAfterModelChange();
			SetIssue(false);
			phase = Phase.MainDialog_e;
			allUIEnabled(true);
			break;
		// A rejected old code is cleared from the stored state, and the issue view is shown again.
		case PacketBase.Result.invalid_old_code_e:
			phase = Phase.MainDialog_e;
			SetIssue(true);
			allUIEnabled(true);
			StateInfo._modelChangeCode = string.Empty;
			break;
		case PacketBase.Result.invalid_state_e:
			string buttonKey = "errPrivilegeModelChange";
			// For an invalid state, input stays disabled until the error dialog is answered.
			sceneDialogBox(buttonKey,
					(instance, key, idx)=>{
						phase = Phase.MainDialog_e;
						SetIssue(true);
						allUIEnabled(true);
					},
					string.Empty,
					new string[]{string.Empty});
			break;
		default:
			// Any other result goes to NetworkErrorHandler, and EndSubSceneNotify handles how that
			// handler ends.
			entrySubScene<NetworkErrorHandler>(packet);
			break;
		}
		
		// The local copy, possibly changed above, is written back to SystemData after every
		// result.
		SystemData.State = StateInfo;
		
	}
	
	private void SetIssue(bool enabled)
	{
		if(null != issue) VersionUtility.SetActiveSelf(issue, enabled);
		if(null != issued) VersionUtility.SetActiveSelf(issued, !enabled);
	}
	
	// *************************************************
	// redefine for ModeQuestMenu
	// *************************************************
	protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
	{
		Type	type	=	endScene.GetType();
		int		code	=	result.EndCode;
		// Other sub-scenes, or other end codes, leave the phase unchanged.
		if( type == typeof(NetworkErrorHandler) && code == -1)	// errorで終わったらTopに戻る
		{
			phase	= Phase.Exit_e;
			allUIEnabled( true );
		}
	}
	
	private void allUIEnabled(bool sw)
	{
		ModeQuestMenu.Param		para	=	this.getIO<SystemMenuTop.InParam>().mTopInfo;
		// Only the left title button is toggled here. The main menu, the status avatar and, once
		// built, the dialog's message root also follow sw.
		para.titleBar.SetButtonEnable( MenuTitleBar.Button.left_e, sw );
		para.mainMenu.ButtonEnabled	= sw;
		para.status.AvatarEnabled	= sw;
		if(null != messRoot)
		{
			messRoot.IsEnabled = sw;
		}
	}
	
	// *************************************************
	// for Message
	// *************************************************
	private string getMessageAfterModelChange()
	{
		string message = string.Empty;
		
		// Empty until a successful StartTakeover reply has been stored.
		if(resultStartTakeover == null)
		{
			return message;
		}

		message = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.DialogMainLib, "messageAfterModelChange");
		string uid = getFormatUID(resultStartTakeover.uid);
		string modelChangeCode = resultStartTakeover.code;
		System.DateTime datetime = resultStartTakeover.expiration.Parse();
		// The expiry is converted to local time, then formatted as year/month/day hour:minute.
		datetime = datetime.ToLocalTime();
		string expiration = datetime.ToString("yyyy/MM/dd HH:mm");
		message = string.Format(message, uid, modelChangeCode, expiration);
		
		return message;
	}
	
	private string getFormatUID(string uid)
	{
		string formatedUID = string.Empty;
		// Splits the id into 4-character blocks. For example, 123456789 gives 1234, 5678 and 9,
		// joined as 1234-5678-9.
		System.Collections.Generic.List<string> list = substringAtCount(uid, 4);
		formatedUID = string.Join("-", list.ToArray());
		return formatedUID;
	}
	
	private System.Collections.Generic.List<string> substringAtCount(string source, int count)
	{
		var ret = new System.Collections.Generic.List<string>();
		// The block count is rounded up, so a trailing partial block is kept. An empty source
		// gives 0 blocks and an empty list.
		int loopNum = (int)System.Math.Ceiling(source.Length / (double)count);
		for (int i = 0 ; i < loopNum ; i++)
		{
			int startIndex = count * i;
			if (startIndex >= source.Length)
			{
				break;
			}
			if (startIndex + count > source.Length)
			{
				ret.Add(source.Substring(startIndex));
			}
			else
			{
				ret.Add(source.Substring(startIndex, count));
			}
		}
		return ret;
	}
	
	public override bool OnPauseHandler(bool isPause)
	{
		// Always returns false. Input is restored only when resuming while the built main dialog
		// is showing.
		if(!isPause && null != messRoot && phase == Phase.MainDialog_e) { allUIEnabled(true); }
		return false;
	}
	
	// =================================================
	// SceneBase
	// =================================================
	protected override void setMultiAspect()
	{
		// Applies the screen's multi-aspect top handling to the dialog's root object.
		SceneBase._screen.setMultiAspectTop(modelChangeUI);
	}
}
