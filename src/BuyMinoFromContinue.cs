/*
 * Runs a purchase screen that exits back to its caller when the player is done. It loads its own
 * UI prefab, wires a return button and a list view on top of the BuyMino base flow, and reports
 * how it ended through an end code passed to sceneExit. The back button only acts while the base
 * phase is WaitInput_e. Result dialogs and network-error sub-scenes either return the phase to
 * WaitInput_e or leave through menuExit. After a successful payment, it saves a continue point on
 * the SubParam the scene was given.
 */
using UnityEngine;
using ObneRix;

/**
 * クエストのコンティニュー、もう少しでクリアから呼ばれるシーン。
**/
public class BuyMinoFromContinue : BuyMino, IPaymentNotification
{
		#region 定義
	/// <summary>
	/// Input parameter read back with getIO&lt;SubParam&gt; in PaymentProcessSucceeded; when it or
	/// mtq is null no continue point is saved.
	/// </summary>
	public class SubParam
	{
		public ModeObnerixQuest mtq;

		public SubParam(ModeObnerixQuest mtq)
		{
			this.mtq = mtq;
		}
	}
	#endregion


	#region 変数
	private const string btnName = "button_return";
	private const int listViewPosY = 368;
	private const int listViewPosZ = -2;
	/// <summary>
	/// END_CODE_NORMAL is passed on back or network-error exits and END_CODE_SUCCESS after the
	/// success dialog closes.
	/// </summary>
	public const int END_CODE_NORMAL = 0;
	public const int END_CODE_NEW_VERSION = 1;
	public const int END_CODE_SUCCESS = 2;
	private Button _returnBtn;
	/// <summary>
	/// Applied at creation and again before easing in, so the list keeps the same clip window after
	/// the base class moves it.
	/// </summary>
	private readonly Vector4 listClipRange = new Vector4(0f, -380f, 640f, 800f);
	/// <summary>
	/// Setting enabled pushes the value to both the image and message components so they stay in
	/// step; visible activates or deactivates the whole object.
	/// </summary>
	private class Button
	{
		public GameObject go;
		public ImageButton btnImg;
		public UIMessage btnMsg;

		private bool _enabled = false;
		public bool enabled
		{
			get { return _enabled; }
			set
			{
				_enabled = value;
				btnImg.enabled = value;
				btnMsg.enabled = value;
			}
		}

		private bool _isVisible = true;
		public bool visible
		{
			get { return _isVisible; }
			set
			{
				_isVisible = value;
				VersionUtility.SetActive(go, value);
			}
		}
	}
	//ボタンイベント
	private UIMessageRoot __messRoot = null;
	#endregion


	#region 実装
	protected override bool Hello()
	{
		return true;
	}

	protected override void AwakeScene()
	{
		_uiTop = SceneBase._resMng.CreateObject("Prefabs/UI/Battle/", "BuyMinoFromContinue");
		_guiMng.SetParent(null, _uiTop);
		_uiTrs = _uiTop.transform;

		//戻るボタン
		Transform		__trs = _uiTop.transform.Find(btnName);
		GameObject		__go  = __trs.gameObject;

		this._returnBtn = new Button();
		this._returnBtn.go     = __go;
		this._returnBtn.btnImg = __go.GetComponent<ImageButton>();
		this._returnBtn.btnMsg = __go.GetComponent<UIMessage>();
		// A UIMessage is added and initialized when the prefab lacks one, so the enabled setter
		// always has a component to toggle.
		if (this._returnBtn.btnMsg == null)
		{
			this._returnBtn.btnMsg = __go.AddComponent<UIMessage>();
			this._returnBtn.btnMsg.CallInitialize();
		}
		this._returnBtn.enabled = true;
		// The returned root is kept so allUIEnabled can switch the back button's input on and off.
		__messRoot = UIMessageManager.BindButtonMessage<ImageButton>(
			null, _uiTop, OnBackClick, null, "BuyMinoFromContinue_back", btnName, 0);

		// _uiTop and _uiTrs are set before the base runs; createListView parents the list to
		// _uiTrs.
		base.AwakeScene();
	}

	protected override void createListView()
	{
		this.bmListView = this.gameObject.AddComponent<BuyMinoListView>();
		this.bmListView.Parent    = this._uiTrs;
		this.bmListView.Position  = new Vector3(0f, listViewPosY, 0f);
		this.bmListView.ClipRange = listClipRange;
        this.bmListView.enabled   = false;
		this.bmListView.Panel.clipSoftness = new Vector2(1, 20);
	}

	protected override void easeInListView(ListViewBase listView)
	{
		// Scrollbars are refreshed and content pulled inside its bounds before the clip range is
		// reapplied and the ease starts.
		listView.DragPanel.UpdateScrollbars(true);
		listView.DragPanel.RestrictWithinBounds(true);
		listView.ClipRange = listClipRange;
		Vector3 viewPos    = new Vector3(640f, listViewPosY, listViewPosZ);
		// easeAmount is (640,368,-2) minus (640,0,0), which gives (0,368,-2); the duration is
		// scaled by FPS/60, so at 30 FPS it is half of _easeTime.
		Vector3 easeAmount = viewPos - new Vector3(640f, 0f, 0f);
		listView.easeIn(viewPos, easeAmount, _easeTime * (_config.FPS / 60f));
	}

	/// <summary>
	/// Clicks outside WaitInput_e are ignored; the handler returns true either way.
	/// </summary>
	private bool OnBackClick(UIMessage instance, object obj)
	{
		switch (phase)
		{
		case Phase.WaitInput_e:
			phase = Phase.Exit_e;
			break;
		}
		return true;
	}

	/// <summary>
	/// The null checks mean a second call skips the destroy and only repeats sceneExit.
	/// </summary>
	protected override void menuExit(SceneBase.EndResult result)
	{
		if (this._returnBtn != null)
		{
			this._returnBtn = null;
		}

		if (_uiTop != null)
		{
			Destroy(_uiTop);
			_uiTop = null;
		}

		this.sceneExit(result);
	}

	/// <summary>
	/// Either target may still be null if AwakeScene has not finished.
	/// </summary>
	protected override void allUIEnabled(bool flg)
	{
		if (bmListView != null)
		{
			bmListView.EventEnabled = flg;
		}

		if (__messRoot != null)
		{
			__messRoot.IsEnabled = flg;
		}

		return;
	}

	/// <summary>
	/// Only NetworkErrorHandler endings are handled: Cancel, Return and Refreshed re-enable the UI
	/// and exit with END_CODE_NORMAL; other codes and sub-scene types do nothing.
	/// </summary>
	protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
	{
		System.Type	__type	= endScene.GetType();
		int		__code	= result.EndCode;

		// ネットワークエラー
		if (__type == typeof(NetworkErrorHandler))
		{
			if (__code == (int)NetworkErrorHandler.EndCode.Cancel_e
			 || __code == (int)NetworkErrorHandler.EndCode.Return_e
			 || __code == (int)NetworkErrorHandler.EndCode.Refreshed_e)
			{
				this.allUIEnabled(true);
				this.menuExit(new SceneBase.EndResult(END_CODE_NORMAL));
			}
		}
	}

	protected override void PaymentProcessSucceeded()
	{
		var	__param	= this.getIO<SubParam>();
		if (__param != null
		 && __param.mtq != null)
		{
			__param.mtq.SaveContinuePoint();
		}
	}

	protected override void resultDialogDelegate(DialogBoxBase instance, string key, int idx)
	{
		// The success check is separate from the chain below, so after menuExit the final else
		// also sets phase to WaitInput_e.
		if (key == _resultDialogKey[(int)Result.success_e])
		{
			paymentBtnFlg = false;
			menuExit(new SceneBase.EndResult(END_CODE_SUCCESS));
		}

		if (key == _resultDialogKey[(int)Result.invalid_product_e]
		 ||      key == _resultDialogKey[(int)Result.payment_error_e])
		{
			paymentBtnFlg = false;
			allUIEnabled(true);
			phase = Phase.WaitInput_e;
		}
		else if (key == _resultDialogKey[(int)Result.invalid_session_key_e])
		{
			paymentBtnFlg = false;
			allUIEnabled(true);
			phase = Phase.WaitInput_e;
			reachabilityDialog = null;
		}
		else if (key == _resultDialogKey[(int)Result.network_error_e])
		{
			allUIEnabled(true);
			phase = Phase.WaitInput_e;
		}
		else
		{
			phase = Phase.WaitInput_e;
		}

		return;
	}
	#endregion
}
