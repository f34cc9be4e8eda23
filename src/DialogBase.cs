/*
 * Builds and runs a modal dialog from a DialogSetting. SetForm fills the title and body from the
 * text libraries, places an optional extra prefab and lays out one button per ButtonInfo. It also
 * trims the text panel's clip area so the body stays clear of the extra object and the buttons.
 * OpenFunc starts tween 0 with the body text and button colliders switched off, and
 * openFinishDelegate switches them back on and moves the phase to Display_e. Close and CloseDelay
 * only record a request; updateWindow counts the delay down once opening is done and then runs
 * CloseFunc. Button clicks are dispatched by index in the base class.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// ダイアログを制御します.
/// </summary>
public class DialogBase : DialogBoxBase
{
	#region member
	/// <summary>
	/// ダイアログのボタンプレハブリソース
	/// </summary>
	public Object		prefabButton;
	/// <summary>
	/// Buttons created by SetForm; OpenFunc, CloseFunc and openFinishDelegate walk this list to
	/// switch their BoxColliders off and on, so no button can be clicked while a tween runs.
	/// </summary>
	private List<ImageButton> buttonList = new List<ImageButton>();

	/// <summary>
	/// 開閉フェーズ.
	/// </summary>
	public enum Phase
	{
		/// <summary>
		/// Starts at None_e. OpenFunc moves to Open_e, or straight to Display_e when no open tween
		/// starts. openFinishDelegate moves to Display_e and CloseFunc to Close_e.
		/// onClickBackground acts only in Display_e.
		/// </summary>
		None_e = 0,
		Open_e,
		Display_e,
		Close_e,
	}

	/// <summary>
	/// (小)背景の主な区分.
	/// </summary>
	public enum BaseType
	{
		/// <summary>
		/// Of these values, SetForm treats only MailEdit specially: it returns right after storing
		/// such a setting and skips all layout.
		/// </summary>
		Big = 0,
		Middle,
		Small,
		Small_low,
		UpSmall,
		Skill_00,// 転職.覚醒.レベルアップ系.
		MailEdit,
		TextShadow,
		Tiny_low,
	}
	/// <summary>
	/// ボタンの配置タイプ.
	/// </summary>
	public enum ButtonLayoutType
	{
		/// <summary>
		/// Horizontal splits the frame width evenly between the buttons; Vertical stacks them
		/// upward at buttonPlacementH steps and lets each use the full frame width.
		/// </summary>
		Horizontal,
		Vertical,
	}
	/// <summary>
	/// ボタンのタイプ.
	/// </summary>
	public enum ButtonType
	{
		/// <summary>
		/// Blue, MailReply and FullBlue share the blue sprites, and Red and FullRed share the red
		/// ones. The Full types also make the background and text panel clickable, and MailReply
		/// swaps the label for a reply icon.
		/// </summary>
		Blue,
		Red,
		MailReply,
		FullBlue,
		FullRed,
	}

	/// <summary>
	/// Pivot that SetForm applies to the body label; Top also shifts the label right by half its
	/// line width.
	/// </summary>
	public enum TextPivot
	{
		TopLeft,
		Top,
	}
	
	[System.Serializable]
	public class ButtonInfo
	{
		public ButtonType	type;
		/// <summary>
		/// Key into the button text library. When name is empty, the button is named from its index
		/// (button00, button01 and so on).
		/// </summary>
		public string		textKey;
		public string		name;

		public ButtonInfo()
		{
			type		= ButtonType.Blue;
			textKey		= string.Empty;
			name		= string.Empty;
		}
	} 
	[System.Serializable]
	public class DialogSetting
	{
		public BaseType		baseType;
		/// <summary>
		/// Subtracted from the dialog's local z in SetForm.
		/// </summary>
		public int			zIndex;
		public string		titleKey;
		public TextPivot	textPivot;
		public string		textKey;
		/// <summary>
		/// Name of a prefab under Dialoges/Additional/ that is placed above the body text; empty
		/// means none.
		/// </summary>
		public string		specialPrefab;
		public ButtonLayoutType	buttonLayoutType;
		[SerializeField]
		public List<ButtonInfo>	buttonList = new List<ButtonInfo>();

		public DialogSetting()
		{
			baseType	= BaseType.Big;
			zIndex		= 0;
			titleKey	= string.Empty;
			textKey		= string.Empty;
			specialPrefab = string.Empty;
			buttonLayoutType	= ButtonLayoutType.Horizontal;

			buttonList.Clear();
		}
	}
	/// <summary>
	/// Last setting passed to SetForm, stored as given.
	/// </summary>
	public DialogSetting	settingInfo;

	/// <summary>
	/// Height of the button row above the frame's bottom edge: basePos.y is this value minus half
	/// the frame height, e.g. a frame height of 300 gives -70.
	/// </summary>
	static readonly float buttonBottomOffsetY = 80.0f;
	/// <summary>
	/// Vertical step between stacked buttons in the Vertical layout; button i sits i steps above
	/// button 0.
	/// </summary>
	static readonly float buttonPlacementH = 80.0f;	// ボタンの余白.
	/// <summary>
	/// awakeWindow starts the dialog at this scale, and OpenFunc snaps it to one before tween 0
	/// runs.
	/// </summary>
	static readonly Vector3 initialScale = new Vector3(0.0001f, 0.0001f, 0.0001f);	// 0除算エラー防止用最低値.

	// 外部からつくったやつ.
	GameObject	specialObject;
	
	/// <summary>
	/// Object instantiated from specialPrefab by SetForm; null when none was given or the prefab
	/// failed to load.
	/// </summary>
	public GameObject	AdditionalObject {
		get { return specialObject; }
	}

	public System.String	Title {
		get { return getWidget<UILabel>("Title").text; }
	}
	public System.String	MainText {
		get { return getWidget<UILabel>("Text").text; }
	}

	/// <summary>
	/// Frame size as stored in the sliced sprite's localScale; zero when the frame widget is
	/// absent.
	/// </summary>
	public Vector3 FrameSize {
		get {
			UIWidget widget = getWidget<UIWidget>("frame");
			if( null == widget ) return Vector3.zero;
			return widget.cachedTransform.localScale;
		}
	}


	/// <summary>
	/// Set by CloseDelay and consumed in updateWindow, which runs CloseFunc once delayClose has
	/// counted down to zero or below.
	/// </summary>
	bool reqClose;
	float delayClose;
	Phase phase;
	TweenController _tweenController;
	/// <summary>
	/// False only while the open tween runs; a close requested in that time waits until opening
	/// ends.
	/// </summary>
	bool isOpenFinished = true;
	#endregion

	#region method
	/// <summary>
	/// タイトル文字列を取得します.
	/// </summary>
	private string GetTitleText(string textKey)
	{
		return TxtLib.getStringWithEnumWithKey( TxtLib.Lib.DialogTitleLib, textKey );	
	}

	/// <summary>
	/// 本文を取得します.
	/// </summary>
	/// <returns></returns>
	private string GetMainText(string textKey)
	{
		return TxtLib.getStringWithEnumWithKey( TxtLib.Lib.DialogMainLib, textKey );
	}

	/// <summary>
	/// ボタン文字列を取得します.
	/// </summary>
	/// <returns></returns>
	public static string GetButtonText(string textKey)
	{
		return TxtLib.getStringWithEnumWithKey( TxtLib.Lib.ButtonLib, textKey );
	}

	/// <summary>
	/// 開く使用後の処理を行います.
	/// </summary>
	private void OpenFunc()
	{
		// Restores full scale from the tiny initialScale set in awakeWindow before tween 0 starts.
		transform.localScale = Vector3.one;

		// 文字はペタッと消える.
		if( getWidget<UILabel>("Text") )
		{
			getWidget<UILabel>("Text").enabled = false;
		}

		foreach( ImageButton button in buttonList )
		{
			BoxCollider box = button.GetComponent<BoxCollider>();
			if( box ) {
				box.enabled = false;
			}
		}

		isOpenFinished = false;
		// When StartTween reports that tween 0 did not start, the finish handler runs at once, so
		// the dialog still reaches Display_e and its controls are re-enabled.
		if( !_tweenController.StartTween( 0, new UITweener.OnFinished(openFinishDelegate), false ) ) {
			openFinishDelegate(null);
		}
		else {
			phase = Phase.Open_e;
		}

		if( _isPlayOpenCloseSE ) SoundManager.PlaySE( SoundManager.SEID.dialog_e );
	}

	/// <summary>
	/// 閉じる操作を行います.
	/// </summary>
	private void CloseFunc()
	{
		// Clears the request so updateWindow does not call this again on the next frame.
		reqClose = false;

		// バックグラウンドで文字が残っているのを消すため消すのを早めておく
		if( getWidget<UILabel>("Text") )
		{
			getWidget<UILabel>("Text").enabled = false;
		}

		foreach( ImageButton button in buttonList ) {
			BoxCollider box = button.GetComponent<BoxCollider>();
			if( box ) {
				box.enabled = false;
			}
		}

		// 閉じるTweenを開始する
		if( !_tweenController.StartTween( 2, new UITweener.OnFinished(tweenFinishDelegate), false ) ) {
			// Without a close tween the finish handler runs immediately, which destroys the dialog
			// when _didFinishDestroy is set.
			tweenFinishDelegate(null);
		}
		// Set after the finish handler, so the phase reads Close_e even when the handler ran
		// synchronously.
		phase = Phase.Close_e;

		if( _isPlayOpenCloseSE ) SoundManager.PlaySE( SoundManager.SEID.cancel_e );
	}
	/// <summary>
	/// ラベルのpivotを直接指定します.
	/// </summary>
	/// <param name="key"></param>
	/// <param name="pivot"></param>
	/// <returns></returns>
	public bool setLabelPivot(string key, UIWidget.Pivot pivot)
	{
		// Returns false and changes nothing when no label has that key.
		UILabel label = getWidget<UILabel>(key);
		if( null == label ) return false;

		label.pivot = pivot;
		return true;
	}

	/// <summary>
	/// 起動時のイベント.
	/// </summary>
	protected override void awakeWindow()
	{
		// Fresh state for a new dialog: no close pending and not in the middle of opening.
		isOpenFinished = true;
		reqClose = false;
		delayClose = 0.0f;

		// initialScaleで開く
		transform.localScale = initialScale;

		// The tween controller is created here, so OpenFunc and CloseFunc depend on awakeWindow
		// having run first.
		_tweenController = gameObject.AddComponent<TweenController>();
	}

	protected override void startWindow() {}

	/// <summary>
	/// アップデート時のイベント.
	/// </summary>
	protected override void updateWindow()
	{
		// フレームが回る前にCloseを呼んでも問題ないようDelayCloseはupdate中に
		if( isOpenFinished && reqClose )
		{
			// Counts down only after opening has finished, e.g. CloseDelay(0.5f) called during the
			// open tween closes 0.5 seconds after the dialog is fully open.
			delayClose -= UnityEngine.Time.deltaTime;
			if( delayClose <= 0.0f ) CloseFunc();
		}

		UpdateDialog();
	}

	/// <summary>
	/// 破棄時のイベント.
	/// </summary>
	protected override void destroyWindow()
	{
		// Subclass cleanup runs before the destroy callback is notified.
		DestroyDialog();
		if( _delegateDestroy != null ) _delegateDestroy(this);
	}

	//===============================================================================
	// Tween Method
	//===============================================================================
	/// <summary>
	/// こっちへきたら開く動作は終わっているから
	/// </summary>
	protected void openFinishDelegate(UITweener tween)
	{
		// Undoes what OpenFunc and CloseFunc disabled and turns message handling on from this
		// point.
		if( getWidget<UILabel>("Text") )	{
			getWidget<UILabel>("Text").enabled = true;
		}
		foreach( ImageButton button in buttonList ) {
			BoxCollider box = button.GetComponent<BoxCollider>();
			if( box ) {
				box.enabled = true;
			}
		}

		if( _messRoot != null) {
			_messRoot.IsEnabled = true;
		}
		phase = Phase.Display_e;
		isOpenFinished = true;
	}

	/// <summary>
	/// 背景クリック時のイベント.
	/// </summary>
	protected bool onClickBackground(UIMessage instance, System.Object obj)
	{
		// Clicks outside Display_e are ignored.
		switch( phase )
		{
		case Phase.Display_e:
		break;

		default:
			return false;
		}

		// Reports the background click as button index 0, the same index the first button reports.
		if( _delegateFinish != null ) _delegateFinish( this, _delegateKey, 0 );
		
		// Requests a close that destroys the dialog when it ends; Close routes through CloseDelay
		// with no delay.
		Close(true, 0.15f, false);

		return false;
	}

	//===============================================================================
	// パブリックメソッド
	//===============================================================================
	/// <summary>
	/// タイトル文字列を設定します.
	/// </summary>
	public void SetTitle(string key)
	{
		// An empty key leaves the label's current text.
		if( !string.IsNullOrEmpty(key) )
		{
			getWidget<UILabel>("Title").text = GetTitleText( key );   
		}
	}
	
	/// <summary>
	/// タイトル文字列に文字追加する
	/// </summary>
	/// <param name="optionText"></param>
	public void AddOptionTextToTitle( params string[] optionText )
	{
		if( !string.IsNullOrEmpty( getWidget<UILabel>("Title").text ) )
		{
			// Uses the current title as a format string, e.g. a title of "Get {0}" with the
			// argument Sword becomes "Get Sword".
			getWidget<UILabel>("Title").text = string.Format( getWidget<UILabel>("Title").text, optionText );   
		}
	}

	/// <summary>
	/// 本文文字列を設定します.
	/// </summary>
	public void SetMainText(string key, params string[] optionText )
	{
		// Needs a key, the Text label and a non-null argument array; the library text is used as a
		// format string for optionText.
		if (!string.IsNullOrEmpty(key) && getWidget<UILabel>("Text") && optionText != null )
		{
			getWidget<UILabel>("Text").text = string.Format( GetMainText(key), optionText );
		}
	}
	
	/// <summary>
	/// バックグラウンド
	/// </summary>
	public void SetBackgroundVisible( bool isVisible )
	{
		if( getWidget<UISprite>("background") )
		{
			getWidget<UISprite>("background").enabled = isVisible;   
		}
	}
	
	/// <summary>
	/// ダイアログを構成します(ビルド時に利用)
	/// </summary>
	/// <param name="setInfo"></param>
	public void SetForm(DialogSetting setInfo, params string[] optionText )
	{
		settingInfo = setInfo;

		// MailEdit dialogs keep their prefab layout and skip everything below.
		switch( settingInfo.baseType )
		{
		case BaseType.MailEdit:
			return;
		}

		// Zオフセットは外から指定する先にUIRootで-100しているが、呼ばれた時点で値を足してしまっているので、足して引く
		Vector3 localPosition = transform.localPosition;
		// E.g. a local z of -100 with zIndex 10 becomes -110.
		localPosition.z -= setInfo.zIndex;
		transform.localPosition = localPosition;

		if( prefabButton == null )
		{
			// Loaded only when no button prefab has been assigned.
			prefabButton = Singleton<GUIManager>.GetInstance().LoadUI("Dialoges/DialogButton");
		}

		// 単純表示用
		UIPanel rootPanel = findObject<UIPanel>("DialogPanel");
		// The content panel's clipRange is the visible area of the body text; SetForm trims it
		// from the top for the extra object and from the bottom for the buttons.
		UIPanel contentPanel = findObject<UIPanel>("DialogPanel/TextPanel");

		// ボタンの数に応じた最大幅.
		Transform frame = getWidget<UISlicedSprite>("frame").transform;

		if( setInfo != null)
		{
			// タイトル.
			SetTitle(setInfo.titleKey);

			// 本文.
			SetMainText(setInfo.textKey, optionText);

			// 表示位置調整.
			Vector3 pos;
			float lineWidth;
			if (getWidget<UILabel>("Text"))
			{
				pos = getWidget<UILabel>("Text").transform.localPosition;
				lineWidth = getWidget<UILabel>("Text").lineWidth;

				switch( setInfo.textPivot )
				{
				case TextPivot.TopLeft:
					getWidget<UILabel>("Text").pivot = UIWidget.Pivot.TopLeft;
					break;
				
				case TextPivot.Top:
					getWidget<UILabel>("Text").pivot = UIWidget.Pivot.Top;
					// Moves the anchor from the left edge to the middle of the line so the text
					// keeps its place, e.g. a lineWidth of 400 shifts x by 200.
					pos.x += lineWidth * 0.5f;
					break;
				}

				getWidget<UILabel>("Text").transform.localPosition = pos;			
			}

			// 固有オブジェクト.
			if (!string.IsNullOrEmpty(setInfo.specialPrefab))
			{
				// スクロールのエリア判定.
				Vector4 textClip = contentPanel.clipRange;
				// Zero-size box at the clip area's top edge (centre y plus half the height);
				// growing it to cover the extra object shows how far down that object reaches.
				Bounds widgetArea = new Bounds(new Vector3(0, textClip.y + (textClip.w*0.5f), 0),  Vector3.zero);

				// # 固有オブジェクトを配置
				Object prefab = Singleton<GUIManager>.GetInstance().LoadUI("Dialoges/Additional/" + setInfo.specialPrefab);
				if (prefab != null)
				{
					// 配置物.
					GameObject specialObj = Instantiate(prefab) as GameObject;

					Vector3 p = specialObj.transform.localPosition;
					Vector3 s = specialObj.transform.localScale;
					// Drops the suffix that Instantiate adds to clone names.
					specialObj.name = prefab.name;

					// Assigning the parent keeps the world transform, so the prefab's own local
					// position and scale are restored afterwards.
					specialObj.transform.parent = rootPanel.transform;
					specialObj.transform.localScale = s;
					specialObj.transform.localPosition = p;

					// レンダーパネルをダイアログ共通のものに差し替え.
					if( specialObj.GetComponent<UIPanel>() == null )
					{
						// A prefab without its own panel is drawn by the dialog's root panel.
						foreach( UIWidget widget in VersionUtility.GetComponentsInChildren<UIWidget>(specialObj) )
						{
							widget.panel = rootPanel;
						}
					}

					// 固有オブジェクトの表示エリア取得.
					widgetArea.Encapsulate(NGUIMath.CalculateRelativeWidgetBounds( rootPanel.cachedTransform, specialObj.transform ));
					specialObject = specialObj;
				}
				else
				{
					Bounds titleBound = new Bounds( getWidget<UILabel>("Title").transform.localPosition, Vector3.zero );
					titleBound.Encapsulate( NGUIMath.CalculateRelativeWidgetBounds( rootPanel.cachedTransform, getWidget<UILabel>("Title").transform ) );
					
					// Places the error label half the title's height below the title's lowest
					// point.
					float pushPos = titleBound.min.y - titleBound.extents.y;
					
					UILabel debugLabel = Singleton<GUIManager>.GetInstance().CreateLabel("error", rootPanel.gameObject, new Vector3(0, pushPos, -10), "not found specialPrefab:" + setInfo.specialPrefab );
					debugLabel.font = getWidget<UILabel>("Title").font;
					debugLabel.color = Color.black;
					debugLabel.effectStyle = UILabel.Effect.Outline;
					debugLabel.effectColor = Color.red;
					
					widgetArea.Encapsulate( NGUIMath.CalculateRelativeWidgetBounds( rootPanel.cachedTransform, debugLabel.transform ) );
				}

				// スクロールページ域更新.
				if( widgetArea.min.y < textClip.y + (textClip.w*0.5f) )
				{
					// Moves the clip's top edge down to the bottom of the area and keeps the
					// bottom edge. E.g. clip y 0, height 400 and area bottom 50 give spec 150, y
					// -75 and height 250: top 50, bottom still -200.
					float spec = ((textClip.y + (textClip.w*0.5f)) - widgetArea.min.y);
					textClip.y -= spec * 0.5f;
					textClip.w -= spec;

					contentPanel.clipRange = textClip;
					
					if( getWidget<UILabel>("Text") ) {
						Vector3 localPos = getWidget<UILabel>("Text").transform.localPosition;
						// The body moves down by the same amount so it starts below the extra
						// object.
						localPos.y -= spec;
						getWidget<UILabel>("Text").transform.localPosition = localPos;
					}
				}
			}

			// ボタンの生成.
			int objectCount = setInfo.buttonList.Count;
			if( 0 < objectCount )
			{
				UIMessage message;
				ButtonInfo info;
				GameObject buttonPrefab;

				float buttonWidth = frame.localScale.x;	// ボタンの横幅は自動調整する.
				float maxButtonTextWidth = 0.0f;		// その際のテキスト領域 (テキストが一番広い値を探す).
				// Row origin: centred, buttonBottomOffsetY above the frame's bottom edge and one
				// unit forward in z.
				Vector3 basePos = new Vector3(0, buttonBottomOffsetY - (frame.localScale.y*0.5f ), -1.0f);
				Vector3 offset = Vector3.zero;

				switch( setInfo.buttonLayoutType )
				{
				case ButtonLayoutType.Horizontal:
					// Four or more buttons get 16 units of margin; fewer buttons sit edge to edge.
					float buttonMargin = objectCount < 4 ? 0.0f : 16.0f;
					
					buttonWidth = frame.localScale.x / objectCount;	// ボタンの横幅は自動調整する.
					offset.x = buttonWidth - (buttonMargin * 0.5f);

					// Puts button 0 in the middle of the leftmost slot. E.g. frame 600 with 3
					// buttons gives width 200 and x at -200, 0 and 200. With 4 buttons: width 150,
					// step 142, x at -213, -71, 71 and 213, final width 134.
					basePos.x += ((buttonWidth - frame.localScale.x)*0.5f + (buttonMargin*0.75f));

					buttonWidth -= buttonMargin;
					break;

				// 縦だけサイズ自動.
				case ButtonLayoutType.Vertical:
					offset.y = buttonPlacementH;
					break;
				}

				buttonList.Clear();

				// A new message root collects the click handlers of every button and of the
				// Full-type click areas.
				_messRoot = gameObject.AddComponent<UIMessageRoot>();
				_messRoot.CallInitialize();
				_messRoot.IsEnabled = true;

				// Position i in this array is the index reported to the finish callback when that
				// button is clicked.
				_dialogButton = new GameObject[objectCount];

				for (int i = 0; i < objectCount; i++)
				{
					info = setInfo.buttonList[i];

					buttonPrefab = Instantiate( prefabButton ) as GameObject;

					ImageButton button = buttonPrefab.GetComponent<ImageButton>();

					button.transform.parent = rootPanel.transform;
					button.transform.localScale = Vector3.one;
					button.transform.localPosition = Vector3.zero;

					foreach( UIWidget widget in VersionUtility.GetComponentsInChildren<UIWidget>(buttonPrefab) )
					{
						widget.panel = rootPanel;
					}

					if( button )
					{
						_dialogButton[i] = buttonPrefab;

						message = button.gameObject.AddComponent<UIMessage>();
						message.CallInitialize();
						message.SetEventHandler(UIMessage.Event.OnClick, onClickCallback);

						_messRoot.AddMessage( message );

						UISprite background = System.Array.Find(VersionUtility.GetComponentsInChildren<UISprite>(button), spr=>spr.name == "ButtonImage");
						UISprite icon = System.Array.Find(VersionUtility.GetComponentsInChildren<UISprite>(button), spr=>spr.name == "ButtonIcon");
						UILabel text = button.GetComponentInChildren<UILabel>();

						background.panel = rootPanel;
						text.panel = rootPanel;

						// Padding added to the text width, taken from how much taller the button
						// image is than the label; never negative.
						float buttonOffsetY = background.transform.localScale.y - text.transform.localScale.y;
						if( buttonOffsetY < 0.0f ) buttonOffsetY = 0.0f;

						button.transform.localPosition = basePos + (offset * i);

						switch( info.type )
						{
						default:
						case ButtonType.Blue:
						case ButtonType.MailReply:
						case ButtonType.FullBlue:
							button.disableSprite = "button_blue_normal";
							button.normalSprite = "button_blue_normal";
							button.pressedSprite = "button_blue_active";
							break;
							
						case ButtonType.Red:
						case ButtonType.FullRed:
							button.disableSprite = "button_red_normal";
							button.normalSprite = "button_red_normal";
							button.pressedSprite = "button_red_active";
							break;
						}

						switch( info.type )
						{
						default:
							// Blue and Red buttons show no icon.
							icon.enabled = false;
							break;

						case ButtonType.FullBlue:
						case ButtonType.FullRed:
							icon.enabled = false;

							// Full types route clicks on the dialog background and the text panel
							// to onClickBackground, which reports index 0; the handlers are added
							// once for each Full button.
							if( getWidget<UISprite>("background") != null )
							{
								// クリック時の領域を拡張.
								message = getWidget<UISprite>("background").gameObject.AddComponent<UIMessage>();
								message.CallInitialize();
								message.SetEventHandler( UIMessage.Event.OnClick, onClickBackground );
								_messRoot.AddMessage( message );
							}

							if( contentPanel != null )
							{
								// クリック時の領域を拡張.
								message = contentPanel.gameObject.AddComponent<UIMessage>();
								message.CallInitialize();
								message.SetEventHandler( UIMessage.Event.OnClick, onClickBackground );
								_messRoot.AddMessage( message );
							}
							break;

						case ButtonType.MailReply:
							icon.spriteName = "dialog_button_reply";
							text.enabled = false;
							break;
						}

						// OnEnable実行しなかったり不具合起こしている
						button.SendMessage("OnEnable");

						// Unnamed buttons get two-digit names, e.g. index 3 becomes button03.
						if(string.IsNullOrEmpty(info.name))	button.name = string.Format("button{0:00}", i );
						else button.name = info.name;
						text.text = GetButtonText( info.textKey );
						text.depth = 5;

						// Label width from its relative size times the font size. The widest label
						// plus padding, capped at buttonWidth, becomes the minimum width of every
						// button.
						float textWidth = text.relativeSize.x * text.font.size;
						if( maxButtonTextWidth < textWidth + buttonOffsetY )
						{
							maxButtonTextWidth = Mathf.Clamp( textWidth + buttonOffsetY, 0, buttonWidth );
						}
						
						buttonList.Add( button );
					}
				}

				Bounds buttonBounds = new Bounds( new Vector3(0, basePos.y, 0), Vector3.zero );
				foreach( ImageButton button in buttonList )
				{
					BoxCollider box = button.GetComponentInChildren<BoxCollider>();
					UISlicedSprite background = button.GetComponentInChildren<UISlicedSprite>();

					// ボタンを横に並べる場合は、ボタン自体の横幅を調整する
					if(box) 
					{
						Vector3 size = box.size;
						// Every button ends up at least as wide as the widest label and no wider
						// than its slot.
						size.x = Mathf.Clamp( size.x, maxButtonTextWidth, buttonWidth );
						box.size = size;
					}
					
					if(background) 
					{
						Vector3 size = background.transform.localScale;
						size.x = Mathf.Clamp( size.x, maxButtonTextWidth, buttonWidth );
						background.transform.localScale = size;
					}
					
					buttonBounds.Encapsulate( NGUIMath.CalculateRelativeWidgetBounds( rootPanel.cachedTransform, button.transform ) );
				}
				
				// スクロールページ域更新.
				Vector4 textClip = contentPanel.clipRange;
				// When the clip's bottom edge (centre y minus half the height) lies below the top
				// of the buttons, the bottom is raised to it and the top is kept. E.g. y 0, height
				// 400 and a button top of -150 give spec 50, y 25 and height 350.
				if( (textClip.y + (textClip.w*-0.5f)) < buttonBounds.max.y )
				{
					float spec = (buttonBounds.max.y) - (textClip.y + (textClip.w*-0.5f));
					textClip.y += spec * 0.5f;
					textClip.w -= spec;

					contentPanel.clipRange = textClip;
				}
			}
		}
	}
	
	/// <summary>
	/// 開く
	/// </summary>
	public override void Open(float duration = 0.15f)
	{
		// The duration is not used; the open animation is tween 0 of the tween controller.
		OpenFunc();
	}
	
	/// <summary>
	/// 閉じる
	/// </summary>
	public override void Close(bool didFinishDestroy = true, float duration = 0.15f, bool noEnd = false)
	{
		// The duration is ignored, and the close is deferred to updateWindow through CloseDelay.
		CloseDelay( 0.0f, didFinishDestroy, noEnd );
	}
	
	/// <summary>
	/// 閉じる
	/// </summary>
	public void CloseDelay( float delay = 0.0f, bool didFinishDestroy = true, bool noEnd = false )
	{
		_didFinishDestroy = didFinishDestroy;
		reqClose = true;
		delayClose = delay;

		// IsEnd turns true right away, before the close animation starts, so CallCancel already
		// ignores the dialog.
		if( !noEnd ) SetEnd();
	}
	
	/// <summary>
	/// 追加オブジェクトを生成
	/// </summary>
	public T CreateAdditionalControl<T>()
		where T : InitializedObjectBase
	{
		T obj = default(T);
		if( specialObject )
		{
			obj = specialObject.GetComponent<T>();
			// When the extra object has no T yet, one is added and initialized; an existing
			// component is returned as it is, and no extra object yields the default.
			if( obj == false )
			{
				obj = specialObject.AddComponent<T>();
				obj.CallInitialize();
			}
		}
		return obj;
	}
	
	/// <summary>
	/// 追加オブジェクトを取得
	/// </summary>
	public T GetAdditionalControl<T>()
		where T : InitializedObjectBase
	{
		// Returns null when there is no extra object or it has no T; unlike
		// CreateAdditionalControl, nothing is added.
		T obj = default(T);
		if( specialObject )
		{
			obj = specialObject.GetComponent<T>();
		}
		return obj;
	}


	/// <summary>
	/// オープンdisp中か
	/// </summary>
	public bool IsOpenDisplayFinished
	{
		// True only once opening has finished and before CloseFunc moves the phase on.
		get { return isOpenFinished && phase == Phase.Display_e; }
	}
	/// <summary>
	/// オープン、dispか
	/// </summary>
	public bool IsOpenDisplay
	{
		get { return phase == DialogBase.Phase.Open_e || phase == DialogBase.Phase.Display_e ; }
	}

	public void SetClipRange( float x, float y, float z, float w )
	{
		UIPanel contentPanel = findObject<UIPanel>("DialogPanel/TextPanel");
		// Does nothing when the dialog has no text panel.
		if( contentPanel == null ) return;

		Vector4 clip = contentPanel.clipRange;
		clip.x = x;
		clip.y = y;
		// Zero or negative sizes keep the current width or height; the centre is always replaced.
		if( 0.0f < z ) clip.z = z;
		if( 0.0f < w ) clip.w = w;
		contentPanel.clipRange = clip;
	}
	#endregion
}
