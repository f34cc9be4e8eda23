/*
 * Adds a header, a banner and an option button to the common view for WiFi screens. Awake adds a
 * UIMessageRoot and caches the "header" and "banner" children. The other methods work on those
 * cached objects. SetClickHandler binds one handler to both the option button and the banner
 * through that root. It binds the button only if addComponentOption has already created it.
 */
using UnityEngine;
using ObneRix;

public class CommonViewForWiFi : CommonView
{
	protected const int BANNER_AREA_HEIGHT = 94;

	//--------- 公開関数 ---------//

	public GameObject BannerObject
	{
		get
		{
			return ( null != _bannerTrans ) ? _bannerTrans.gameObject : null;
		}
	}

	/// <summary>
	/// Because this method is declared with new, callers holding a plain CommonView reference run
	/// only the base version. The header moves up by offsetY and the banner moves down by the same
	/// amount.
	/// </summary>
	public new void SetOffsetY( float offsetY )
	{
		base.SetOffsetY( offsetY );

		if ( null != _headerTrans )
		{
			var pos = _headerTrans.localPosition;
			pos.y += offsetY;
			_headerTrans.localPosition = pos;
		}

		if ( null != _bannerTrans )
		{
			var pos = _bannerTrans.localPosition;
			pos.y -= offsetY;
			_bannerTrans.localPosition = pos;
		}
	}

	public void AllInputEnabled( bool isEnabled )
	{
		MenuTitleBar titlebar = TitleBar;
		if ( null != titlebar )
		{
			// The left button is enabled or disabled only while it is visible.
			if ( titlebar.IsButtonVisible( MenuTitleBar.Button.left_e ) )
				titlebar.SetButtonEnable( MenuTitleBar.Button.left_e, isEnabled );
		}
		if ( null != _commonMessRoot )
		{
			_commonMessRoot.IsEnabled = isEnabled;
		}
	}

	public void SetBannerTexture( Texture image )
	{
		var go = BannerObject;
		var texture = ( null != go ) ? go.GetComponent<UITexture>() : null;
		if ( null == texture ) return;

		texture.mainTexture = image;
		texture.MakePixelPerfect();

		// MakePixelPerfect sizes the widget to the image. The position is then shifted by half the
		// height difference from the 94-unit area. For example, a 120-pixel image moves up 13 and
		// a 74-pixel image moves down 10. Each call adds to the current position.
		if ( null != image )
		{
			// スペースの高さで上下を合わせる
			var offsetY = ( image.height - BANNER_AREA_HEIGHT ) * 0.5f;
			var pos = texture.cachedTransform.localPosition;
			pos.y += offsetY;
			texture.cachedTransform.localPosition = pos;
		}
	}

	public OptionButtonForWiFi addComponentOption( string prefabPath )
	{
		// The new button is parented to the anchor's parent. If "Node_option" is absent, it is
		// created without a parent.
		var anker = transform.Find( "header/Node_option" );
		var go = Singleton<GUIManager>.GetInstance().InstantiateUI( prefabPath, ( null != anker ) ? anker.parent : null );
		_optionButton = ( null != go ) ? go.AddComponent<OptionButtonForWiFi>() : null;
		if ( null != _optionButton )
		{
			_optionButton.CallInitialize();
			var trans = _optionButton.transform;
			if ( null != anker )
			{
				// Copying the anchor's local transform puts the button exactly where the
				// placeholder node sits.
				trans.parent = anker.parent;
				trans.localPosition = anker.localPosition;
				trans.localRotation = anker.localRotation;
				trans.localScale = anker.localScale;
			}
		}

		return _optionButton;
	}

	public void SetClickHandler( UIMessage.EventHandler handler )
	{
		if ( null != _optionButton )
		{
			UIMessageManager.BindButtonMessage<ImageButton>( _commonMessRoot, _optionButton.gameObject, handler );
		}
		if ( null != _bannerTrans )
		{
			UIMessageManager.BindButtonMessage<BoxCollider>( _commonMessRoot, _bannerTrans.gameObject, handler );
		}
	}

	//--------- 非公開関数 ---------//

	protected new void Awake()
	{
		base.Awake();

		// AllInputEnabled and SetClickHandler use this root, so they depend on Awake having run.
		_commonMessRoot = gameObject.AddComponent<UIMessageRoot>();
		_headerTrans = transform.Find( "header" );
		_bannerTrans = transform.Find( "banner" );
	}

	//--------- 非公開変数 ---------//

	protected UIMessageRoot _commonMessRoot;
	protected OptionButtonForWiFi _optionButton;

	protected Transform _headerTrans;
	protected Transform _bannerTrans;
}
