/*
 * A dialog that shows an image above a block of text inside a clipped panel and closes on its
 * single button. CreateImageDialgWindow instantiates the base prefab, adds this component, stores
 * the title, text, resource id and callbacks, then calls Open. Open starts the image load and the
 * opening tween. After the tween, updateWindow retries SetElement every frame until the image is
 * ready; the button then plays the closing tween, which destroys the object. Loaded image
 * resources are kept in imageRes by id and released in destroyWindow.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 画像表示するウインドウのようなものらしい
/// 
/// </summary>
public class ImageWindow : PrefabWindowBase
{
	private ImageWindow.Phase _phase;
	private TweenController _tweenController;
	private UIPanel _textPanel;
	private UILabel _titleLabel;
	private ImageButton _button;

	private string _titleData;
	private string _textData;
	private string _resorceId;

	private ImageWindow.OnFinished _onOpenFinished;
	private ImageWindow.OnFinished _onCloseFinished;

	/// <summary>
	/// The panel's clip rect turned into its top-left corner plus size. For a clipRange of (0, 0,
	/// 400, 300): width 400, height 300, x -200, y 150.
	/// </summary>
	private Rect _elementPos;
	/// <summary>
	/// Top edge minus vertical softness, where elements start stacking downward. With y 150 and
	/// softness 10, this is 140.
	/// </summary>
	private Vector3 _elementStartPos;
	/// <summary>
	/// Running placement offset. Its y drops by each placed element's height; its x is set for each
	/// element.
	/// </summary>
	private Vector3 _elementOffset;

	private UnityEngine.Object _prefabImage;
	private UnityEngine.Object _prefabText;


	public string TitleData{
		get {
			return _titleData;
		}
		private set {
			_titleData = value;
		}
	}
	
	public string TextData{
		get {
			return _textData;
		}
		private set {
			_textData = value;
		}
	}

	public string ResorceId{
		get {
			return _resorceId;
		}
		private set {
			_resorceId = value;
		}
	}

	public ImageWindow.OnFinished OnOpenFinished{
		get {
			return _onOpenFinished;
		}
		private set {
			_onOpenFinished = value;
		}
	}

	public ImageWindow.OnFinished OnCloseFinished{
		get {
			return _onCloseFinished;
		}
		private set {
			_onCloseFinished = value;
		}
	}

	// アイコン用のクラスオブジェクト
	private Dictionary<string, ImageResource> imageRes = new Dictionary<string, ImageResource>();

	/// <summary>
	/// Returns null when the base prefab cannot be instantiated.
	/// </summary>
	public static ImageWindow CreateImageDialgWindow( string titleData, string textData, string resorceId, ImageWindow.OnFinished onOpenFinished, ImageWindow.OnFinished onCloseFinished )
	{
		GameObject parent = Singleton<GUIManager>.GetInstance().InstantiateUI("Help/HelpBase");

		if( parent ) 
		{
			ImageWindow window = parent.AddComponent<ImageWindow>();
			if( window ) {

				window.TitleData = titleData;
				window.TextData = textData;
				window.ResorceId = resorceId;
				window.OnOpenFinished = onOpenFinished;
				window.OnCloseFinished = onCloseFinished;
				// Open runs after the fields are set, because it reads TitleData and ResorceId.
				window.Open();
			}
			return window;
		}
		return null;
	}

	public void Open()
	{
		if(_titleLabel)
		{
			_titleLabel.text = TitleData;
		}
		LoadingImage(ResorceId);

		// はいボタンのテキストをつぎへとして表示
		UILocalize change_text = this.findObject<UILocalize>("DialogPanel/return/Label");
		if(change_text)
		{
			// The return button's localization key is switched to "Next".
			change_text.key = "Next";
		}

		_phase = ImageWindow.Phase.waitOpen_e;
		// The button collider and the text widgets stay disabled while the tween runs;
		// OnOpenTweenFinished turns them back on.
		_button.gameObject.collider.enabled = false;
		foreach(UIWidget widget in VersionUtility.GetComponentsInChildren<UIWidget>(_textPanel))
		{
			widget.enabled = false;
		}
		// Open uses tween 0 and Close uses tween 2, each with its own finish handler.
		_tweenController.StartTween( 0, OnOpenTweenFinished, false );
		SoundManager.PlaySE( SoundManager.SEID.dialog_e );
	}

	public void Close()
	{
		_phase = ImageWindow.Phase.waitExit_e;
		_button.gameObject.collider.enabled = false;
		foreach(UIWidget widget in VersionUtility.GetComponentsInChildren<UIWidget>(_textPanel))
		{
			widget.enabled = false;
		}
		_tweenController.StartTween( 2, OnCloseTweenFinished, false );

		SoundManager.PlaySE( SoundManager.SEID.cancel_e );

		// Removes the cancel entry registered under "ImageWindow" by the binding in awakeWindow.
		UIMessageManager.UnregisterCancel("ImageWindow");
	}

	protected override void awakeWindow( )
	{
		initialize();
		// Binds the "return" child under the name "ImageWindow", which Close later unregisters.
		UIMessageRoot msgRoot = UIMessageManager.BindButtonMessage<ImageButton>(null, gameObject, OnBottunDelegate, null, "ImageWindow", "return");
		msgRoot.IsEnabled = true;
		_phase = ImageWindow.Phase.waitDisplay_e;
	}

	protected override void startWindow( ){ }

	protected override void updateWindow( )
	{
		switch(_phase)
		{
		case ImageWindow.Phase.waitOpen_e:
		{
		}
			break;
		case ImageWindow.Phase.waitDisplay_e:
		{
			// Called every frame in this phase; it returns early while the image is loading and
			// sets Display_e once it has placed the elements.
			SetElement(_textData, _resorceId);
		}
			break;
		case ImageWindow.Phase.Display_e:
		{
		}
			break;
		case ImageWindow.Phase.waitExit_e:
		{
		}
			break;
		case ImageWindow.Phase.Exit_e:
		{
		}
			break;
		}
	}

	protected override void destroyWindow( )
 	{
		releaseAssetBundle();
	}

	/// <summary>
	/// _textPanel is used without a check, so the prefab must contain DialogPanel/TextPanel.
	/// </summary>
	private void initialize( )
	{
		_tweenController = gameObject.AddComponent<TweenController>();
		_textPanel = findObject<UIPanel>("DialogPanel/TextPanel");
		_titleLabel = getWidget<UILabel>("Title");
		_button = findObject<ImageButton>("DialogPanel/return");

		_prefabImage = Singleton<GUIManager>.GetInstance().LoadUI("Help/HelpImage");
		_prefabText = Singleton<GUIManager>.GetInstance().LoadUI("Help/HelpText");

		_elementPos.width = _textPanel.clipRange.z;
		_elementPos.height = _textPanel.clipRange.w;
		_elementPos.x = _textPanel.clipRange.x - _elementPos.width * 0.5f;
		_elementPos.y = _textPanel.clipRange.y + _elementPos.height * 0.5f;

		_elementOffset = Vector3.zero;

		_elementStartPos.x = 0;
		_elementStartPos.y = _elementPos.y -_textPanel.clipSoftness.y;
		_elementStartPos.z = 0;
	}

	/// <summary>
	/// Each element is placed so its top sits at start plus offset: y = start.y + offset.y - half
	/// its height, after which offset.y drops by its full height. Example: start 140 and an image
	/// 100 high put its center at 90 with offset -100. A 40-high text then gets its center at
	/// 140-100-20 = 20.
	/// </summary>
	private void SetElement(string textData, string resorceId)
	{
		GameObject element = null;
		if(!CheckLoadImageComplete(resorceId))
		{
			return;
		}
		if(CheckLoadImageComplete(resorceId))
		{
			// The image prefab is instantiated even for an id with no entry in imageRes;
			// GetImageResource then returns null and no texture is set.
			element = UnityEngine.Object.Instantiate(_prefabImage) as GameObject;
			Singleton<GUIManager>.GetInstance().SetParent(_textPanel.gameObject, element);
			if(element)
			{
				var tex = element.GetComponent<UITexture>();
				if(tex)
				{
					var imgRes = GetImageResource(resorceId);

					if(imgRes)
					{
						tex.mainTexture = imgRes.ImageTex;
						_textPanel.AddWidget(tex);
						tex.MakePixelPerfect();
					}
				}

				// 画像のピクセルに合わせてサイズをセットしているのでオフセットを0にする
				_elementOffset.x = 0;
			}
		}

		if(element)
		{
			Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(_textPanel.cachedTransform, element.transform); 
			Vector3 pos = _elementStartPos + _elementOffset;
			pos.y -= bounds.extents.y;
			pos.z = element.transform.localPosition.z;
			element.transform.localPosition = pos;
			_elementOffset.y -= bounds.size.y;
		}
		
		element = UnityEngine.Object.Instantiate(_prefabText) as GameObject;
		Singleton<GUIManager>.GetInstance().SetParent(_textPanel.gameObject, element);
		if(element)
		{
			var label = element.GetComponent<UILabel>();
			if(label)
			{
				// 表示テキストをセット
				label.text = textData;
				_textPanel.AddWidget(label);
				// Example: a lineWidth of 300 gives an x offset of -150.
				_elementOffset.x = label.lineWidth * -0.5f;	// 文字は複数行あるかも知れないので、一番幅の広い場所でそろえる
			}
		}

		if(element)
		{
			Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(_textPanel.cachedTransform, element.transform); 
			Vector3 pos = _elementStartPos + _elementOffset;
			pos.y -= bounds.extents.y;
			pos.z = element.transform.localPosition.z;
			element.transform.localPosition = pos;
			_elementOffset.y -= bounds.size.y;
		}

		// Display_e stops updateWindow from calling SetElement again.
		_phase = ImageWindow.Phase.Display_e;
	}

	// リソースを開放する
	private void releaseAssetBundle()
	{
		AssetBundleManager manager = SingletonGO<AssetBundleManager>.GetInstance();
		foreach( ImageResource imgRes in imageRes.Values ) {
			manager.releaseAssetBundle(imgRes);
		}

		imageRes.Clear();
	}

	// リソースがロードされているか
	private bool CheckLoadImageComplete(string imageId)
	{
		// An id with no entry counts as complete, so SetElement never waits on it.
		if(!imageRes.ContainsKey(imageId))
			return true; // リソースを持っていない(特殊用途：標準の画像を使用)

		return imageRes[imageId].isComplete;
	}

	// リソースが何かチェック
	private bool CheckLoadingImageId(string imageId)
	{
		return imageRes.ContainsKey(imageId);
	}

	// キークラスからリソースのポインタを取得する。ロードされたのかをチェックするためにロード状態をチェックするObjectのポインタを返している。
	private ImageResource GetImageResource(string imageId)
	{
		// Returns a resource only when it has finished loading with no error; otherwise the caller
		// gets null.
		if(!imageRes.ContainsKey(imageId))
			return null; // リソースを持っていない(特殊用途：標準の画像を使用)

		ImageResource res = imageRes[imageId];
		if( res.isComplete && res.Error == AssetBundleResource.LoaderError.None_e ) {
			return res;
		}
		return null;
	}

	// リソースのキャッシュをチェックしてどこにも同じチケットがなければ追加チケット発行。あればget
	private void LoadingImage(string imageId)
	{
		//　チケット存在チェック
		if ( !CheckLoadingImageId( imageId ) )
		{
			// 追加
			imageRes.Add( imageId, SingletonGO<AssetBundleManager>.GetInstance().loadImageResource( imageId ) );
		}
	}

	/// <summary>
	/// Re-enables the input and the text, calls the open callback, and then moves waitOpen_e on to
	/// waitDisplay_e.
	/// </summary>
	private void OnOpenTweenFinished( UITweener tween )
	{
		_button.gameObject.collider.enabled = true;
		foreach(UIWidget widget in VersionUtility.GetComponentsInChildren<UIWidget>(_textPanel))
		{
			widget.enabled = true;
		}
		if(_onOpenFinished != null)
		{
			_onOpenFinished(this);
		}

		switch(_phase)
		{
		case ImageWindow.Phase.waitOpen_e:
		{
			_phase = ImageWindow.Phase.waitDisplay_e;
		}
			break;
		}
	}

	/// <summary>
	/// The close callback runs before the object is destroyed.
	/// </summary>
	private void OnCloseTweenFinished( UITweener tween )
	{
		_phase = ImageWindow.Phase.Exit_e;
		if(_onCloseFinished != null)
		{
			_onCloseFinished(this);
		}
		Destroy(gameObject);
	}

	/// <summary>
	/// Closes only in waitDisplay_e or Display_e, so presses during either tween are ignored.
	/// Always returns false.
	/// </summary>
	private bool OnBottunDelegate(UIMessage instance, object obj)
	{
		switch(_phase)
		{
		case ImageWindow.Phase.waitDisplay_e:
		case ImageWindow.Phase.Display_e:
		{
			Close();
		}
			break;
		}
		return false;
	}








	///////////////////////////////////////////////////////

	public enum Phase
	{
		waitOpen_e,
		waitDisplay_e,
		Display_e,
		waitExit_e,
		Exit_e,
	}

	public delegate void OnFinished( ImageWindow window );
}
