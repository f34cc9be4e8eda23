/*
 * Scrolls and animates one image inside an event information panel. The owning scene feeds drag
 * deltas through MoveDelta and calls UpdatePosition each frame; that method decays the delta and
 * clamps the stored position, and Update copies the negated position and the scale onto the
 * transform. easingInView and easingOutView hand the transform to a TweenPosition and set
 * mIsTween, which suspends both Update and UpdatePosition until onFinishTween clears it.
 * InitializeObject must run before ImageTexture is used, because the texture setter writes to the
 * UITexture found there.
 */
using UnityEngine;
using System;

public class EventInformationView : InitializedObjectBase
{
	/// <summary>
	/// Held as a mutable struct in a field, so its members are changed in place through mImageInfo;
	/// a copy in a local would not carry changes back.
	/// </summary>
	private struct ImageInfo {
		public Texture2D	texture;
		public UITexture	drawTex;
		public Vector2		position;
		public Vector3		scale;
		public float		scaleNow;
	}

	private Rect	mViewRect;
	private float	mBannerHeight;
	private	bool	mIsTween;
	private ImageInfo	mImageInfo = new ImageInfo();
	private float	mOffsetY;

	private Vector2	mDragDelta	= Vector2.zero;
	private int		mFps		= 30;
	private bool	mIsVisible	= true;

	/// <summary>１フレームごとに移動する距離の減衰率</summary>
	private const float ATTENUATE = 0.85f;
	/// <summary>ドラッグ終了とみなす移動量のしきい値</summary>
	private const float THRESHOLD = 0.001f;
	/// <summary>Viewエリアのトップバナーを除いたUIのサイズ</summary>
	private const float COMMONVIEW_TOP_UI_H =	292;
	private const float COMMONVIEW_BOTTOM_UI_H = 232;
	/// <summary>
	/// Design height; half of it is taken from half the scaled image height to centre the image in
	/// CalcScrollLimit and easingInView.
	/// </summary>
	private const float UI_MAX_H = 1136;
	/// <summary>テクスチャの変換時のデフォルトテクスチャサイズ</summary>
	private const int TEX_W = 512;
	private const int TEX_H = 1024;
	private const float EASING_TIME = 0.5f;

	/// <summary>
	/// Clamps position.y between a lower limit set by the bottom UI and an upper limit set by the
	/// top UI plus banner. For a 1024-pixel texture at scale 1 with no banner or offset, imgOffsetY
	/// is 512 - 568 = -56, the upper limit 292 - 56 = 236 and the lower limit -(232 - 56) = -176.
	/// </summary>
	private void CalcScrollLimit()
	{
		float imgH = ( this.ImageTexture.height * this.mImageInfo.scaleNow );
		float imgOffsetY = ( imgH / 2.0f ) - ( EventInformationView.UI_MAX_H / 2.0f );

		float displayImgH = EventInformationView.COMMONVIEW_TOP_UI_H + this.mBannerHeight + imgOffsetY - this.mOffsetY;
		float displayImgL = -( EventInformationView.COMMONVIEW_BOTTOM_UI_H + imgOffsetY - this.mOffsetY );

		if ( this.mImageInfo.position.y <= displayImgL ) {
			this.mImageInfo.position.y = displayImgL;
		} else if ( this.mImageInfo.position.y > displayImgH ) {
			this.mImageInfo.position.y = displayImgH;
		}
	}

	/// <summary> コンストラクタ </summary>
	public EventInformationView()
	{

	}

	/// <summary>現在の画像の座標取得</summary>
	public Vector2 Position { get{ return( this.mImageInfo.position ); } set{ this.mImageInfo.position = value; } }

	/// <summary> ドラッグの移動量設定 </summary>
	public Vector2 MoveDelta {
		set {
			// Drags are dropped while the component is disabled, which is how the owning scene
			// freezes scrolling during ranking and dialogs.
			if ( enabled ) {
				this.mDragDelta = value;
			}
		}
		get{ return( this.mDragDelta ); }
	}

	/// <summary> バナー専用領域の幅設定 </summary>
	public float BannerHeight { set{ this.mBannerHeight = value; } get{ return( this.mBannerHeight ); } }

	/// <summary> 使用しているフレームレート </summary>
	public int FPS { set{ this.mFps = value; } get{ return( this.mFps ); } }

	/// <summary> 画面サイズオフセット </summary>
	public float OffsetY { set{ this.mOffsetY = value; } get{ return( this.mOffsetY ); } }

	/// <summary> 移動中ならtrue </summary>
	public bool IsTween { get{ return( this.mIsTween ); } }

	/// <summary>表示状態設定</summary>
	public bool Visible {
		set {
			if ( gameObject != null ) {
				mIsVisible = value;
				VersionUtility.SetActive( gameObject, mIsVisible );
			}
		}
		get{ return( this.mIsVisible ); }
	}

	/// <summary> 画像用Texture </summary>
	public Texture2D ImageTexture {
		set {
			this.mImageInfo.drawTex.mainTexture = value;

			if ( this.mImageInfo.drawTex.mainTexture != null ) {
				this.mImageInfo.texture = mImageInfo.drawTex.mainTexture as Texture2D;
				this.mImageInfo.drawTex.MakePixelPerfect();
			}
		}
		get{ return( this.mImageInfo.drawTex.mainTexture as Texture2D ); }
	}

	/// <summary> 初期化 </summary>
	protected override void InitializeObject()
	{
		this.mImageInfo.drawTex = gameObject.GetComponentInChildren<UITexture>();
		mImageInfo.drawTex.shader = Shader.Find( "Unlit/Transparent Colored" );

		mImageInfo.scale = Vector3.one;
		mImageInfo.scaleNow = 1.0f;
		mImageInfo.position = Vector2.zero;
	}

	/// <summary> 毎フレーム更新 </summary>
	private void Update()
	{
		// While a tween runs it owns localPosition, so the stored position is not written back.
		if ( this.mIsTween == true ) {
			return;
		}

		transform.localScale		= this.mImageInfo.scale;
		transform.localPosition	= -this.mImageInfo.position;
	}

	/// <summary> 削除時 </summary>
	private void OnDestroy()
	{
		// The view destroys the Texture2D it was given, so the caller must not use that texture
		// after this object is destroyed.
		if ( mImageInfo.texture != null ) {
			UnityEngine.Object.Destroy( mImageInfo.texture );
			mImageInfo.texture = null;
		}

		mImageInfo.drawTex = null;
	}

	/// <summary>スケール設定</summary>
	public void setScale( float scale )
	{
		this.mImageInfo.scaleNow = scale;
		this.mImageInfo.scale.Set( scale, scale, 1.0f );
	}

	/// <summary> スクロール位置の制限/補正 </summary>
	public void UpdatePosition()
	{
		if ( this.mIsTween == true || this.ImageTexture == null ) {
			return;
		}

		// Example: a delta of 10 moves the image 10 units, then 8.5, then 7.225 and so on; after
		// about 57 calls it falls under THRESHOLD and is zeroed.
		this.mImageInfo.position.y -= this.mDragDelta.y;
		this.mDragDelta.y *= ATTENUATE;

		if ( Mathf.Abs( mDragDelta.y ) < THRESHOLD ) {
			this.mDragDelta.y = 0f;
		}

		this.CalcScrollLimit();
	}

	/// <summary> イメージの初期化 </summary>
	public void InitPosition()
	{
		// Textureが生成されているかどうかで再描画を行うか判定
		if ( this.mImageInfo.texture == null ) {
			return;
		}

		Vector2 newRot = Vector2.zero;
		newRot.x = 0f;

		// Places the image one full scaled height down, the same point easingOutView tweens to; a
		// 1024-high texture at scale 1 sits at y = -1024.
		float newH = mImageInfo.texture.height * mImageInfo.scaleNow;
		
		newRot.y = -newH;

		this.transform.localPosition = newRot;

		this.mImageInfo.position.x = 0f;
		this.mImageInfo.position.y = -newRot.y;
	}

	/// <summary>INからビューが表示されます</summary>
	public void easingInView()
	{
		if ( this.ImageTexture == null ) {
			return;
		}

		// The target equals the upper scroll limit of CalcScrollLimit, and position is preset to
		// it so clamping agrees with the transform once the tween ends.
		float circleTexH = this.ImageTexture.height * mImageInfo.scaleNow;
		float offsetTexY = ( circleTexH / 2.0f ) - ( EventInformationView.UI_MAX_H / 2.0f );

		float circleTexDisplayY = EventInformationView.COMMONVIEW_TOP_UI_H + this.mBannerHeight + offsetTexY - this.mOffsetY;

		float startX = 0f;
		float startY = -circleTexDisplayY;

		Vector2 start = new Vector3( startX, startY );

		this.mImageInfo.position = -start;
		this.mIsTween = true;

		// At 30 fps this is 0.5 * 30 / 60 = 0.25; at 60 fps it is the full 0.5.
		float tweenDuration = EventInformationView.EASING_TIME * ( (float)this.mFps / 60f );

		TweenPosition tween = TweenPosition.Begin( this.gameObject, tweenDuration, start );
		tween.method = UITweener.Method.EaseIn;
		// onFinished clears mIsTween, which lets Update and UpdatePosition run again.
		tween.onFinished = this.onFinishTween;
	}

	/// <summary>OUTからビューが表示されます</summary>
	public void easingOutView()
	{
		if ( this.ImageTexture == null ) {
			return;
		}

		float circleTexH = this.ImageTexture.height * mImageInfo.scaleNow;

		float startX = 0f;
		float startY = -circleTexH;

		Vector2 start = new Vector2( startX, startY );

		this.mImageInfo.position = -start;
		this.mIsTween = true;

		float tweenDuration = EventInformationView.EASING_TIME * ( (float)this.mFps / 60f );

		TweenPosition tween = TweenPosition.Begin( this.gameObject, tweenDuration, start );
		tween.method = UITweener.Method.EaseOut;
		tween.onFinished = this.onFinishTween;
	}

	private void onFinishTween( UITweener tween )
	{
		this.mIsTween = false;
	}
}
