/*
 * Builds a help dialog from a prefab and fills its scrollable text panel with images and text
 * stacked from top to bottom; BannerWindow extends it. CreateHelpWindow attaches the component,
 * lets Decorate pick an optional decorator, and assigning WindowData writes the title and starts
 * loading every image through AssetBundleManager. Open plays the open tween; when it ends, buttons
 * and widgets are enabled and the phase moves to waitDisplay_e, where updateWindow calls
 * SetElement each frame until all elements are placed. The full-screen button calls CloseWindow,
 * which plays the close tween and then destroys the object, and destroyWindow releases the loaded
 * images.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>指定されたデータのUI生成クラス.</summary>
public class HelpWindow : PrefabWindowBase
{
	/// <summary>インスタンスの作成完了時に発生.</summary>
	/// <param name="window">Window.</param>
	public delegate void OnFinished(HelpWindow window);

	/// <summary>
	/// Opening runs waitOpen_e, waitDisplay_e, Display_e and closing runs waitExit_e, Exit_e;
	/// awakeWindow sets waitDisplay_e directly and Open then resets it to waitOpen_e.
	/// </summary>
	public enum Phase
	{
		waitOpen_e,
		waitDisplay_e,
		Display_e,
		waitExit_e,
		Exit_e,
	}

	//=========================================================================
	//= 変数
	//========================================================================= 
	/// <summary>ウィンドウに表示する情報.</summary>
	private HelpWindowData _windowData;
	/// <summary>
	/// The setter writes the title, resets _elementIndex and starts image loads, so it relies on
	/// the label and fields found by initialize.
	/// </summary>
	public HelpWindowData WindowData
	{
		get { return _windowData; }
		set
		{
			_windowData = value;
			SetWindow(_windowData);
		}
	}

	/// <summary>Tween操作用コントローラ.</summary>
	protected TweenController _tweenController;

	/// <summary>文章表示用パネル.</summary>
	protected UIPanel _textPanel;
    
    /// <summary>タイトルラベル</summary>
    protected UILabel _titleLabel;

    /// <summary>画面全体のバツボタン.</summary>
    protected ImageButton _button;

    /// <summary>画面左ボタン.</summary>
    protected ImageButton _buttonL;

    /// <summary>右ボタン.</summary>
    protected ImageButton _buttonR;

	/// <summary>インスタンスの作成完了時に発生.</summary>
	protected OnFinished _onOpenFinished;
	public OnFinished OnOpenFinished
	{
		get { return _onOpenFinished; }
		private set { _onOpenFinished = value; }
	}

	/// <summary>終端チェック時に発生.</summary>
	protected OnFinished _onCloseFinished;
	public OnFinished OnCloseFinished
	{
		get { return _onCloseFinished; }
		private set { _onCloseFinished = value; }
	}

	// 制御パラメータ
	protected Phase _phase;
	/// <summary>
	/// Index of the next element to place; SetWindow resets it and SetElement advances it, resuming
	/// from it on the next frame while an image is still loading.
	/// </summary>
	protected int _elementIndex;

	// 文章生成用
	protected Rect _elementPos;
	protected Vector3 _elementStartPos;
	/// <summary>
	/// _elementStartPos is the top of the visible area at x = 0; _elementOffset grows more negative
	/// in y as elements are stacked below it.
	/// </summary>
	protected Vector3 _elementOffset;
	protected UnityEngine.Object _prefabImage;
	protected UnityEngine.Object _prefabText;
    protected UnityEngine.Object _prefabIcon;
    
    /// <summary>イベントの取りまとめビューター</summary>
    private UIMessageRoot messRoot;

	// 表示される画像
	private Dictionary< string, ImageResource > imageRes = new Dictionary< string, ImageResource >();
    /// <summary>デコレイトクラスI/V</summary>
    protected IHelpWindowDecorate _decorateInterface;


	#region callback from mothership

	/// <summary>ウィンドウ生成とデータを指定して生成.</summary>
	/// <param name="setData">Set data.</param>
	/// <param name="onOpenFinished">On open finished.</param>
	/// <param name="onCloseFinished">On close finished.</param>
	public static HelpWindow CreateHelpWindow(
		HelpWindowData setData,
		OnFinished onOpenFinished,
		OnFinished onCloseFinished,
        UnityEngine.Object exParam
		)
	{
		GameObject obj = Singleton<GUIManager>.GetInstance().InstantiateUI("Help/HelpBase");
		
		if (obj)
		{
			HelpWindow window = obj.AddComponent<HelpWindow>();

			if (window)
			{
                // Decorate runs first so the decorator exists when Open reports OnOpen with the
                // data assigned just after.
                window.Decorate(setData, exParam);

				window.WindowData = setData;
				window.OnOpenFinished = onOpenFinished;
				window.OnCloseFinished = onCloseFinished;
				window.Open();
			}

			return window;
		}
		
		return null;
	}

    /// <summary>
    /// デコレイトクラスを作成し，デコレイトの雛形とする．
    /// </summary>
    public void Decorate( HelpWindowData setData, UnityEngine.Object exParam )
    {
        // Only the ContactUs help id gets a decorator; setData is read here without a null check.
        if ("ContactUs" == setData.helpInfo.Id)
        {
            SystemMenuHelp sysHelp = exParam as SystemMenuHelp;
            if (null != sysHelp)
            {
                HelpWindowDecorate_ContactUs headline = sysHelp.outer_EntrySubScene<HelpWindowDecorate_ContactUs>();

                // Stored even when null, in which case no decorator is used.
                this._decorateInterface = headline;
                if (null != headline)
                {
                    //お問い合わせシステムのデコレイトクラスから反映される場合は、
                    //親クラスのUIMessageを賺して、操作を実行し無いように設定する
                    //操作を預けるのはデコレイトクラスという事になる
                    headline.setAllUIEnabledEx(
                        delegate(bool sw )
                        {
                            // Lets the decorator switch the window's full-screen button handling
                            // on and off; messRoot is read when the decorator calls this, and
                            // awakeWindow assigns it.
                            messRoot.IsEnabled = sw;
                        }
                        );
                }
            }
        }
    }

	public void Open()
	{
		// クリック受け付けを外す
		setButtonEnable(false);

		// Widgets stay disabled through the open tween and are re-enabled by OnOpenTweenFinished.
		UIWidget[] list
			= VersionUtility.GetComponentsInChildren<UIWidget>(_textPanel);

		foreach (var wg in list)
		{
			wg.enabled = false;
		}

		// 開始
		_phase = Phase.waitOpen_e;
		// The tween callback, not this method, re-enables input and moves the phase to
		// waitDisplay_e.
		_tweenController.StartTween(
			(int)TweenController.TweenIndex.OPEN,
			new UITweener.OnFinished(OnOpenTweenFinished)
			);

		SoundManager.PlaySE(SoundManager.SEID.dialog_e);

        if (this._decorateInterface != null)
        {
            this._decorateInterface.OnOpen(this, this.WindowData);
        }
	}
	
	public void Close()
	{
        // The decorator is told before any state changes.
        if (this._decorateInterface != null)
        {
            this._decorateInterface.OnClose(this, this.WindowData);
        }

		// Setting waitExit_e first makes CloseWindow refuse further close requests during the
		// tween.
		_phase = Phase.waitExit_e;
		setButtonEnable(false);
		
		UIWidget[] list
			= VersionUtility.GetComponentsInChildren<UIWidget>(_textPanel);
		
		foreach (var wg in list)
		{
			wg.enabled = false;
		}
		
		_tweenController.StartTween(
			(int)TweenController.TweenIndex.CLOSE,
			new UITweener.OnFinished(OnCloseTweenFinished)
			);

		SoundManager.PlaySE(SoundManager.SEID.cancel_e);
	}

	public void SetOnOpenFinished(OnFinished onOpenFinished)
	{
		_onOpenFinished = onOpenFinished;
	}

	public void SetOnCloseFinished(OnFinished onCloseFinished)
	{
		_onCloseFinished = onCloseFinished;
	}

    #endregion

    #region implementation of abstact

    /// <summary>
    /// initialize runs first because the binding below and later WindowData assignment use the
    /// panel, labels and prefabs it finds.
    /// </summary>
    protected override void awakeWindow()
    {
        this.initialize();
        //ウィンドウオープン時からタップを受け付けるように変更
        messRoot = UIMessageManager.BindButtonMessage<ImageButton>(
                                                 null
                                                 , this.gameObject
                                                 , OnBottunDelegate
                                                 , null
                                                 , null
                                                 , null
                                                 , 0);
        messRoot.IsEnabled = true;
        this._phase = Phase.waitDisplay_e;
    }

    protected override void startWindow()
    {

    }

    /// <summary>
    /// Only waitDisplay_e does work, so no elements are placed while opening or closing.
    /// </summary>
    protected override void updateWindow()
    {
        switch (_phase)
        {
        case Phase.waitDisplay_e:
            SetElement(_windowData);
            break;
        default:
            break;
        }
    }

    /// <summary> 破棄確定，該当データの返却開放処理を実行 </summary>
    protected override void destroyWindow()
    {
        releaseAssetBundle();
    }

    #endregion

    #region private function

    /// <summary>各種パラメータの設定.</summary>
    private void initialize()
	{
		_tweenController = this.gameObject.AddComponent<TweenController>();

		_textPanel = this.findObject<UIPanel>("DialogPanel/TextPanel");
        _titleLabel = this.getWidget<UILabel>("Title");
		_button = this.findObject<ImageButton>("DialogPanel/return");
        _buttonL = this.findObject<ImageButton>("DialogPanel/LeftButton");
        _buttonR = this.findObject<ImageButton>("DialogPanel/RightButton");

		_prefabImage = Singleton<GUIManager>.GetInstance().LoadUI("Help/HelpImage");
		_prefabText = Singleton<GUIManager>.GetInstance().LoadUI("Help/HelpText");
        _prefabIcon = Singleton<GUIManager>.GetInstance().LoadUI("Help/HelpMonsterIcon");

		// clipRange holds the clip centre in x,y and its size in z,w; e.g. (0, 0, 600, 800) gives
		// a 600 by 800 rect with left edge -300 and top edge 400.
		_elementPos.width = _textPanel.clipRange.z;
		_elementPos.height = _textPanel.clipRange.w;
		_elementPos.x = _textPanel.clipRange.x - _elementPos.width * 0.5f;
		_elementPos.y = _textPanel.clipRange.y + _elementPos.height * 0.5f;
		//
		_elementOffset = Vector3.zero;
		//
		_elementStartPos.x = 0;
		// Elements start just inside the top soft edge; with the example above and softness y of
		// 10, the first element's top sits at y 390.
		_elementStartPos.y = _elementPos.y - _textPanel.clipSoftness.y;
		_elementStartPos.z = 0;
	}
	
	/// <summary>Windowに文章を設定.</summary>
	/// <param name="setdata">Setdata.</param>
	private void SetWindow(HelpWindowData setdata)
	{
		if (setdata == null)
		{
			return;
		}

        // タイトル設定
        if (_titleLabel)
        {
             // Written as given, without the localization that BannerWindow's Title setter
             // applies.
             this._titleLabel.text = setdata.title;
        }

		if (setdata.listElement != null)
		{
			// Resetting here makes SetElement lay out the new data from its first element.
			_elementIndex = 0;

			foreach (HelpWindowData.HelpElement element in setdata.listElement)
			{
				switch (element.type)
				{
				case HelpWindowData.ElementType.image:
					{
						// Only image elements are fetched ahead of time; SetElement later waits on
						// each one in order.
						LoadingImage(element.element);
					}
					break;
				default:
					break;
				}
			}
		}
	}

    /// <summary>Windowに文章を設定.</summary>
    /// <param name="setdata">Setdata.</param>
    private void SetElement(HelpWindowData setdata)
	{
		if (setdata == null) 
		{
			return;
		}

		if (setdata.listElement != null) 
		{
			// Placement stops at the first element that cannot be placed yet and resumes at the
			// same index next frame.
			while (_elementIndex < setdata.listElement.Count)
			{

				GameObject obj = null;
				bool isSetted = false;

                

				switch(setdata.listElement[_elementIndex].type)
				{
				case HelpWindowData.ElementType.image:					
					// Also true for ids never registered, so an image whose load was never started
					// is placed without waiting.
					if (CheckLoadImageComplete(setdata.listElement[_elementIndex].element))
					{
						obj = Instantiate(_prefabImage) as GameObject;
						Singleton<GUIManager>.GetInstance().SetParent(_textPanel.gameObject, obj);

						if (obj)
						{
							UITexture image = obj.GetComponent<UITexture>();
							
							if (image)
							{
								ImageResource imageRes = GetImageResource(setdata.listElement[_elementIndex].element);
								// A failed load still places the image prefab and advances, just
								// without a texture.
								if (imageRes)
								{
									image.mainTexture = imageRes.ImageTex;
									_textPanel.AddWidget(image);
									image.MakePixelPerfect();
								}
							}

							_elementOffset.x = 0;
						}
						isSetted = true;
					}
					break;
				case HelpWindowData.ElementType.message:
					obj = Instantiate(_prefabText) as GameObject;
					Singleton<GUIManager>.GetInstance().SetParent(_textPanel.gameObject, obj);

					if (obj)
					{
						UILabel label = obj.GetComponent<UILabel>();

						if (label)
						{
							label.text = setdata.listElement[_elementIndex].element;
							_textPanel.AddWidget(label);
							// Moves the label left by half its line width, e.g. 400 gives x =
							// -200.
							_elementOffset.x = label.lineWidth * -0.5f;

						}
					}

					isSetted = true;
					break;
				}

				// Any element type other than image or message also lands here, so building halts
				// at that index and is retried each frame.
				if (isSetted == false)
				{
					break;
				}

				if (obj)
				{
					Bounds offset
						= NGUIMath.CalculateRelativeWidgetBounds(
							_textPanel.cachedTransform,
							obj.transform
							);
					//
					Vector3 pos = _elementStartPos + _elementOffset;
					// The element's centre goes half its height below the offset so its top meets
					// the previous element's bottom; the offset then moves down by the full
					// height.
					pos.y -= offset.extents.y;
                    pos.z = obj.transform.localPosition.z;

                    obj.transform.localPosition = pos;
					_elementOffset.y -= offset.size.y;
				}
				 
				_elementIndex++;
			}
			
			// Reached once all elements are placed; the phase change stops further SetElement
			// calls, so OnDisplay fires once.
			if (setdata.listElement.Count <= _elementIndex)
			{
				this._phase = Phase.Display_e;

                if (this._decorateInterface != null)
                {
                    this._decorateInterface.OnDisplay(this, this.WindowData);
                }
			}
		}
	}

	/// <summary>スプライトの解放処理.</summary>
	private void releaseAssetBundle()
	{
        AssetBundleManager assetBundleManager
            = SingletonGO<AssetBundleManager>.GetInstance();

		foreach (ImageResource res in imageRes.Values)
		{
            // Each loaded image is handed back to the manager before the cache is cleared.
            assetBundleManager.releaseAssetBundle(res);
		}
		
		imageRes.Clear();
	}

	/// <summary>画像ロード完了確認.</summary>
	/// <param name="imageId">Image identifier.</param>
	private bool CheckLoadImageComplete(string imageId)
	{
		// Ids not being loaded count as complete so layout never waits on them.
		if (imageRes.ContainsKey(imageId) == false)
		{
			return true;
		}

		return imageRes[imageId].isComplete;
	}

	/// <summary>画像ロードキー確認.</summary>
	/// <param name="imageId">Image identifier.</param>
	private bool CheckLoadingImageId(string imageId)
	{
		return imageRes.ContainsKey(imageId);
	}

	/// <summary>画像リソースを取得.</summary>
	/// <returns>The image resource.</returns>
	/// <param name="imageId">Image identifier.</param>
	private ImageResource GetImageResource(string imageId)
	{
		if (imageRes.ContainsKey(imageId))
		{
			ImageResource tmp = imageRes[imageId];
			// Only finished, error-free loads are returned; anything else yields null.
			if ((tmp.isComplete)
                && (AssetBundleResource.LoaderError.None_e == tmp.Error))
			{
				return tmp;
			}
		}

		return null;
	}

	/// <summary>指定イメージを読み込み.</summary>
	/// <param name="imageId">Image identifier.</param>
	private void LoadingImage(string imageId)
	{
		if (!CheckLoadingImageId(imageId))
		{
			// A repeated id keeps its first request.
			imageRes.Add(imageId, SingletonGO<AssetBundleManager>.GetInstance().loadImageResource(imageId));
		}
	}

	/// <summary>ボタンの有効無効切り替え.</summary>
	/// <param name="enable">If set to <c>true</c> enable.</param>
	private void setButtonEnable(bool enable)
	{
        // Each button is null-checked separately, so a missing one does not stop the others from
        // changing.
        if (_button != null)
        {
            // 全画面のバツボタン
            _button.gameObject.collider.enabled = enable;
        }
        if (_buttonL != null)
        {
            // 左ボタン
            _buttonL.gameObject.collider.enabled = enable;
        }
        if (_buttonR != null)
        {
            // 右ボタン
            _buttonR.gameObject.collider.enabled = enable;
        }
	}

	/// <summary>オープンアニメーション終了.</summary>
	/// <param name="tween">Tween.</param>
	private void OnOpenTweenFinished(UITweener tween)
	{
		// 再度クリック受け付けを開始
		setButtonEnable(true);

		UIWidget[] list
			= VersionUtility.GetComponentsInChildren<UIWidget>(_textPanel);
		
		foreach (var wg in list)
		{
			wg.enabled = true;
		}

		// The caller's open callback runs after input is enabled but before the phase advances.
		if (_onOpenFinished != null)
		{
			_onOpenFinished(this);
		}

		switch (_phase)
		{
		// Only an opening window moves on; any other phase, such as waitExit_e, is left unchanged.
		case Phase.waitOpen_e:
			_phase = Phase.waitDisplay_e;
			break;
		default:
			// none.
			break;
		}
	}

	/// <summary>終端アニメーション終了.</summary>
	/// <param name="tween">Tween.</param>
	private void OnCloseTweenFinished(UITweener tween)
	{
		this._phase = Phase.Exit_e;

		// The close callback runs before the object is destroyed, so it can still read the window.
		if (_onCloseFinished != null)
		{
			_onCloseFinished(this);
		}
		
		Destroy(this.gameObject);
	}

	/// <summary>ウィンドウを閉じる.</summary>
	public bool CloseWindow()
	{
		// Closing is refused while opening or already closing.
		switch (_phase)
		{
		case Phase.waitDisplay_e:
		case Phase.Display_e:
			// 表示中のみにクローズを許可
			break;
		default:
			return false;
		}

		if (this._decorateInterface != null)
		{
			// A decorator can veto closing through CheckClose.
			if (!this._decorateInterface.CheckClose(this, this.WindowData))
			{
				return false;
			}
		}

		// ダイアログを閉じる
		Close();
		// The result is false in every case, including after Close has started.
		return false;
	}

    /// <summary>
    /// 画面全体ボタンのクリック処理実施
    /// </summary>
    public bool OnBottunDelegate(UIMessage instance, System.Object obj)
    {
        // Bound in awakeWindow as the button message handler; returns CloseWindow's result.
        return CloseWindow();
    }

    #endregion
}
