/*
 * Shows a scrollable dialog built from a list of banner images, text lines and monster icons, and
 * forwards clicks on those elements to a caller-supplied handler. CreateBannerWindow instantiates
 * a one- or two-button prefab, attaches this component and opens it through the inherited open
 * tween. While the phase is waitDisplay_e, updateWindow lays out all elements top to bottom in one
 * pass inside the inherited text panel, grouping monster icons four to a row. Clickable elements
 * get a UIMessage whose click goes to the handler set via Delegate and whose press and drag are
 * passed on to the panel's scroller. On destruction the window destroys the banner textures and
 * every monster frame it created.
 */
using UnityEngine;
using System.Collections.Generic;

public class BannerWindow : HelpWindow
{
    //=========================================================================
    //= 変数(readonly)
    //=========================================================================
    private const string PATH_NAME = "Dialoges/";			// プレハブパス名
	private const string DIALOG_NAME_1 = "BannerDialog1";	// ダイアログボタン1つ
	private const string DIALOG_NAME_2 = "BannerDialog2";	// ダイアログボタン2つ

    /// <summary>
    /// SetMonsterFrame looks up children icon1 to icon4 of each row prefab by this position; a
    /// missing slot is skipped.
    /// </summary>
    private const int MONSTER_ICON_MAX = 4;                 //  1枠ずつの最大登録数

    /// <summary>
    /// Span over which RePositionMonsterFrame spreads a row; half of it (300) is the hard-coded
    /// shift that centres the row on x = 0.
    /// </summary>
    private const float MONSTER_FRAME_WIDTH = 600.0f;       // モンスターフレームの横幅
    private const float MONSTER_FRAME_OFFSET = -20;         // モンスターアイコンフレームの補正値    

    //=========================================================================
    //= 変数
    //=========================================================================
    /// <summary>ウィンドウに表示する情報.</summary>
	private List<BannerWindowData> bannerData;
	/// <summary>
	/// Setting this does not call SetWindow, so banner textures are used as given and nothing goes
	/// into the inherited image cache.
	/// </summary>
	public List<BannerWindowData> BannerData
	{
		get { return bannerData; }
		set { bannerData = value; }
	}
    /// <summary>
    /// Looks the value up through Localization before display, unlike SetTitleString; it has no
    /// effect while _titleLabel is not set.
    /// </summary>
    public string Title
    {
        set
        {
            Localization uitext = Localization.instance;
            if(_titleLabel)
            {
                _titleLabel.text = uitext.Get(value);
            }
        }        
    }

    /// <summary>ドラッグ物</summary>
    private UIDraggablePanel draggablePanel;

    /// <summary>ダイアログ終了時のフック玉.</summary>
    private UIMessage.EventHandler dialogCloseEvent;

    /// <summary>現在の枠に登録中のモンスターフレーム</summary>
    private List<MonsterFrame> currentMonsterFrameList = new List<MonsterFrame>();

    /// <summary>生成した全てのモンスターフレーム</summary>
    private List<MonsterFrame> monsterFrameList = new List<MonsterFrame>();

    /// <summary>
    /// Stores the handler that OnClick forwards element clicks to, and also binds it as a button
    /// message on this window's object, enabled at once.
    /// </summary>
    public UIMessage.EventHandler Delegate
    {
        set
        {
            dialogCloseEvent = value;
            UIMessageRoot mm = UIMessageManager.BindButtonMessage<ImageButton>(
                null 
                                                            , this.gameObject                            
                                                            , value               
                                                            , null                                            
                                                            , null                        
                                                            , null
                                                            , 0);
            mm.IsEnabled = true;
        }
    }

    /// <summary>ダイアログを生成しInitialize実施.</summary>
	/// <param name="title">Title string.</param>	
	/// <param name="setData">SetData.</param>
	/// <param name="onOpenFinished">On open finished.</param>
	/// <param name="onCloseFinished">On close finished.</param>
	/// <param name="buttonNum">Button num.</param>
    public static BannerWindow CreateBannerWindow(
                                                string title,
                                                List<BannerWindowData> setData, 
                                                BannerWindow.OnFinished onOpenFinished,
                                                BannerWindow.OnFinished onCloseFinished,
                                                int buttonNum
                                                )
	{
        string dialogName;
        // Any buttonNum other than 1, including 0 or negative values, selects the two-button
        // prefab.
        if (buttonNum == 1)
		{
            dialogName = DIALOG_NAME_1;
		}
		else 
		{
            dialogName = DIALOG_NAME_2;
		}
		//
		GameObject obj = Singleton<GUIManager>.GetInstance().InstantiateUI(PATH_NAME + dialogName);
		//
		if (obj)
        {
             BannerWindow window = obj.AddComponent<BannerWindow>();

            if (window)
            {
                window.Title = title;
                window.BannerData = setData;
                window.SetOnOpenFinished(onOpenFinished);
                window.SetOnCloseFinished(onCloseFinished);
                // Open comes last because it starts the open tween whose end enables buttons and
                // calls the open callback set just above.
                window.Open();
            }
			//
			return window;
        }
		//        
		return null;
	}

    /// <summary>
    /// タイトル文字を設定
    /// </summary>
    /// <param name="title">文字列</param>
    public void SetTitleString(string title)
    {
        // Sets the text as given, without localization; nothing happens when the title label is
        // missing.
        if (null == _titleLabel)
        {
            return;
        }

        _titleLabel.text = title;
    }

	#region callback from mothership

	/// <summary>内部データ削除.</summary>
	protected override void destroyWindow()
	{
		// The window takes ownership of each banner texture it was given and destroys it here, so
		// callers cannot reuse them after the dialog is gone.
		if (bannerData != null) 
		{
			foreach (var item in bannerData) 
			{
				if(item.bunner)
				{
					Destroy(item.bunner);
				}
			}
		}

        // Frames from every row are destroyed, not only the latest row held in
        // currentMonsterFrameList.
        if( monsterFrameList != null )
        {
            foreach( var item in monsterFrameList)
            {
                if( item != null )
                {
                    Destroy( item.gameObject );
                }
            }
        }
	}

    #endregion
    #region implementation of abstact

    /// <summary>
    /// Replaces the inherited update, so content comes from bannerData rather than WindowData;
    /// other phases do nothing each frame.
    /// </summary>
    protected override void updateWindow()
    {
        switch( _phase )
        {
        case Phase.waitDisplay_e:
            SetElement(bannerData);
            break;
        }
    }

    #endregion
    #region private function

    /// <summary>Windowに文章を設定.</summary>
    /// <param name="setdata">Setdata.</param>
    private void SetElement(List<BannerWindowData> setdata)
	{
		// With no data the phase stays waitDisplay_e, so this returns early on every frame.
		if (setdata == null) 
		{
			return;
		}

        // Cached for the press, release and drag handlers, which ignore input while it is still
        // null.
        draggablePanel = _textPanel.GetComponent<UIDraggablePanel>();
        // obj outlives each iteration: an icon that continues a row adds its frame to the row
        // object made for an earlier element.
        GameObject obj = null;
        bool isSetted  = false;
        // Counts icons in the current row; it restarts at 0 on every call and after any banner or
        // text element, so an icon after those opens a new row.
        int monsterIconPosition = 0;
        // Unlike the inherited version this loop never stops early, so all elements are placed in
        // a single frame.
        for(; _elementIndex < setdata.Count; ++_elementIndex )
        {
			isSetted = false;
			switch (setdata[_elementIndex].type)
			{
			case BannerWindowData.ElementType.banner_e:
				// A null texture places nothing and leaves obj unchanged, but still ends the
				// current icon row.
				if (setdata[_elementIndex].bunner != null) 
				{ 
					obj = Instantiate(_prefabImage) as GameObject;
					Singleton<GUIManager>.GetInstance().SetParent(_textPanel.gameObject, obj);
					
					if (obj)
					{
						UITexture image = obj.GetComponent<UITexture>();
						
						if (image)
						{
							image.mainTexture = setdata[_elementIndex].bunner;
							_textPanel.AddWidget(image);
							image.MakePixelPerfect();
						}

                        // Only banners with text become clickable: the collider takes touches and
                        // the object is renamed to that text so clicks on different banners can be
                        // told apart.
                        if (!string.IsNullOrEmpty(setdata[_elementIndex].text))
                        {
                            BoxCollider component = image.gameObject.AddComponent<BoxCollider>();
                            component.center = new Vector3(0 , 0 , 0);
                            SetEventHandler(image.gameObject);

                            //文字列のチカラで識別
                            obj.name = setdata[_elementIndex].text;
                        }

						_elementOffset.x = 0;
					}
					isSetted = true;
				}				
                monsterIconPosition = 0;
				break;
			case BannerWindowData.ElementType.text_e:
				obj = Instantiate(_prefabText) as GameObject;
				Singleton<GUIManager>.GetInstance().SetParent(_textPanel.gameObject, obj);
				
				if (obj)
				{
					UILabel label = obj.GetComponent<UILabel>();
					
					if (label)
					{
						label.text = setdata[_elementIndex].text;
						_textPanel.AddWidget(label);
						// Moves the label left by half its line width from x = 0, e.g. a line
						// width of 400 gives x = -200.
						_elementOffset.x = label.lineWidth * -0.5f;
					}
				}
				isSetted = true;
                monsterIconPosition = 0;
				break;
            case BannerWindowData.ElementType.monsterIcon_e:
                //モンスターアイコンの表示個数を調整する
                ++monsterIconPosition;
                // The count is reset once it reaches MONSTER_ICON_MAX, so in practice only 1
                // enters here; six icons in a row give positions 1,2,3,4,1,2 and two row objects.
                if (1 >= monsterIconPosition || monsterIconPosition > MONSTER_ICON_MAX)
                {
                    // Starts a new row: only this row's frames are re-spaced by
                    // RePositionMonsterFrame, while monsterFrameList keeps them all for
                    // destruction.
                    currentMonsterFrameList.Clear();
                    obj = Instantiate(_prefabIcon) as GameObject;
                    Singleton<GUIManager>.GetInstance().SetParent(_textPanel.gameObject, obj);

                    SetMonsterFrame(obj, setdata[_elementIndex].monsterId, monsterIconPosition);

                    _elementOffset.x = 0;
                    if (_elementOffset.y != 0)
                    {
                        // Subtracting the negative offset moves a row that is not first up by 20
                        // toward the element above, and the step at 290 pulls the next element up
                        // 20 too. Trace: offset -100 and row height 120 give offset -80, row
                        // centre at start -140, then offset -180.
                        _elementOffset.y -= MONSTER_FRAME_OFFSET;
                    }

                    isSetted = true;
                }
                else
                {
                    SetMonsterFrame(obj, setdata[_elementIndex].monsterId, monsterIconPosition);
                    // Later icons in a row do not advance the vertical offset; the row's height
                    // was measured when its first icon was placed.
                    isSetted = false;
                }

                if (monsterIconPosition >= MONSTER_ICON_MAX)
                {
                    monsterIconPosition = 0;
                }

                break;
            default:
                // Unknown types clear obj without resetting the icon count, so a following icon
                // that would continue a row is handed a null row and dropped by SetMonsterFrame.
                obj = null;
                break;
			}
			//
			if (isSetted)
			{
				if (obj)
				{
					// The element's centre goes half its height below the running offset so its
					// top edge sits at the offset; e.g. start y 390, offset -100 and height 80
					// give y 250 and a new offset of -180.
					Bounds offset = NGUIMath.CalculateRelativeWidgetBounds( _textPanel.cachedTransform, obj.transform );
					//
					Vector3 pos = _elementStartPos + _elementOffset;
					pos.y -= offset.extents.y;
                    pos.z = obj.transform.localPosition.z;
					obj.transform.localPosition = pos;
                    if (setdata[_elementIndex].type == BannerWindowData.ElementType.monsterIcon_e)
                    {
                        _elementOffset.y -= offset.size.y + MONSTER_FRAME_OFFSET;
                    }
                    else
                    {
                        _elementOffset.y -= offset.size.y;
                    }
				}
			}
		}
        // Always true after the loop when data exists, so the phase becomes Display_e and layout
        // runs only once.
        if (setdata.Count <= _elementIndex)
        {
            this._phase = Phase.Display_e;
        }
	}

    /// <summary>
    /// モンスターアイコンの登録
    /// </summary>
    private void SetMonsterFrame(GameObject obj, uint id, int position)
    {
        if (obj == null)
        {
            return;
        }

        Transform frameTransform = obj.transform.Find("icon" + position);
        if (frameTransform)
        {
            // Transform.Find matched a direct child, so the frame is created under the row object,
            // with the slot transform passed along.
            MonsterFrame e = Singleton<GUIManager>.GetInstance().CreateMonsterFrame<MonsterFrame>(frameTransform.parent, frameTransform);
            e.FrameViewMode = MonsterFrame.ViewMode.detail_e;
            e.MonsterId = id;
            e.MonsterInfo = MonsterData.GetMonster(id);

            // This name is what identifies a clicked frame, as the text name does for banners.
            e.name = "monster:id=" + id.ToString();             //  先の押下判定はこちらで行う

            e.ActiveButton = true;

            SetEventHandler(e.gameObject);

            currentMonsterFrameList.Add(e);
            monsterFrameList.Add(e);

            // Re-spaces the whole current row after each addition, so a partly filled row stays
            // centred.
            RePositionMonsterFrame();
        }
    }

    private void RePositionMonsterFrame()
    {
        if( currentMonsterFrameList.Count <= 0)
        {
            return;
        }

        int index = 1;

        foreach( MonsterFrame frame in currentMonsterFrameList)
        {
            Vector3 pos = frame.gameObject.transform.localPosition;
            // Splits the 600 span into count+1 gaps and shifts by 300 to centre on 0; e.g. 3
            // frames give width 150 and x -150, 0, 150, and 4 give -180, -60, 60, 180.
            float width = MONSTER_FRAME_WIDTH / (currentMonsterFrameList.Count + 1);
            pos.x = (width * index) - 300;
            frame.gameObject.transform.localPosition = pos;

            index++;
        }
    }

	/// <summary>
    ///  イベントハンドラの登録呼び出し
    /// </summary>
    private void SetEventHandler(GameObject obj)
    {
        // The root is looked up on the window itself; only when it is absent is a new root created
        // on the element, holding that element's message.
        UIMessageRoot root = this.gameObject.GetComponent<UIMessageRoot>();
        if (null == root)
        {
            root = obj.AddComponent<UIMessageRoot>();
            root.CallInitialize();
        }

        UIMessage message = obj.AddComponent<UIMessage>();
        message.SetEventHandler(UIMessage.Event.OnClick, OnClick);
        message.SetEventHandler(UIMessage.Event.OnDrag, OnDrag);
        message.SetEventHandler(UIMessage.Event.OnPress, OnPress);
        message.SetEventHandler(UIMessage.Event.OnRelease, OnRelease);

        root.AddMessage(message);

    }

    /// <summary>
    /// 受け取りに回る引数チェック実施
    /// </summary>
    private bool OnClick(UIMessage instance, System.Object param)
    {
        // Without a handler set through Delegate, clicks are reported as unhandled.
        if (instance == null || this.dialogCloseEvent == null)
        {
            return false;
        }

        bool ret = this.dialogCloseEvent(instance, param);

        return ret;
    }

    private bool OnPress(UIMessage instance, object param)
    {
        if (draggablePanel != null)
        {
            // Passes touches on element colliders through to the scroll panel so the list can
            // still be dragged from them.
            draggablePanel.Press(true);
        }
        return false;
    }
    private bool OnRelease(UIMessage instance, object param)
    {
        if (draggablePanel != null)
        {
            draggablePanel.Press(false);
        }

        return false;
    }

    /// <summary>
    /// x , y 値の移動
    /// </summary>
    private bool OnDrag(UIMessage instance, System.Object param)
    {
        if (param == null)
        {
            return false;
        }

        if (draggablePanel == null)
        {
            return false;
        }

        // param must be a boxed Vector2; any other type throws InvalidCastException here.
        Vector2 move = (Vector2)param;
        draggablePanel.Drag(move);
        return false;
    }

    #endregion

}
