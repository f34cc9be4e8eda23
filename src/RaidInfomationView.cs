/*
 * A scrollable image panel that can slide in and out with a tween. The scroll offset is kept in
 * mImageInfo.position and applied negated to the transform on each Update, except while a
 * TweenPosition runs. Callers feed drag movement through MoveDelta and call UpdatePosition each
 * frame. That applies the movement with decay and clamps it to limits derived from texture height,
 * scale, banner height and OffsetY. easingInView and easingOutView set position to the tween's
 * target up front, so Update continues from there without a jump.
 */
using UnityEngine;

public class RaidInfomationView : InitializedObjectBase
{
	// 減衰値.
	private const float ATTENUATE = 0.85f;
	// 閾値
	private const float THRESHOLD = 0.001f;
	// 画像の上に表示される共通UIの高さ
	private const float COMMONVIEW_TOP_UI_H = 292f;
	// 下部のUIサイズ
	private const float COMMONVIEW_BOTTOM_UI_H = 232f;
	// UIの最大サイズ
	private const float UI_MAX_H = 1136f;
	// 初期化に必要なテクスチャ幅
	private const int TEX_W = 512;
	// 初期化に必要なテクスチャ高さ
	private const int TEX_H = 1024;
	// easing入るときのイージング時間
	private const float EASING_TIME = 0.5f;

	private struct ImageInfo
	{
		public Texture2D texture;
		public UITexture drawTex;
		public Vector2 position;
		public Vector3 scale;
		public float scaleNow;
	}
	
	/// <summary>
	/// Holds the drawn texture, the scale, and the scroll position as a positive offset.
	/// </summary>
	private ImageInfo mImageInfo = default(ImageInfo);
	private Rect mViewRect = new Rect();	// 表示範囲
	
	private Vector2 mDragDelta = Vector2.zero;
	
	private float mBannerHeight;		// バナーの高さ
	private bool mIsTween;				// tween中
	private float mOffsetY;				// Y軸のマイナス領域
	
	private int mFps{get;set;}			// fps
	private bool mIsVisible{get;set;}	// 表示非表示管理

	public RaidInfomationView()
	{
		mFps = 30;
		mIsVisible = true;
	}

	public Vector2 Position
	{
		get { return mImageInfo.position; }
		set { mImageInfo.position = value; }
	}

	public Vector2 MoveDelta
	{
		get { return mDragDelta; }
		// Drag input is dropped while the component is disabled.
		set { if(enabled == true){mDragDelta = value;} }
	}

	public float BannerHeight
	{
		get { return mBannerHeight; }
		set { mBannerHeight = value; }
	}

	public int FPS
	{
		get { return mFps; }
		set { mFps = value; }
	}

	public float OffsetY
	{
		get { return mOffsetY; }
		set { mOffsetY = value; }
	}

	public bool IsTween
	{
		get { return mIsTween; }
	}

	public bool Visible
	{
		get { return mIsVisible; }
		set
		{
			// The flag only changes when the GameObject exists, so it stays in step with the
			// active state.
			if(gameObject != null)
			{
				mIsVisible = value;
				VersionUtility.SetActive(this.gameObject, mIsVisible);
			}
		}
	}

	public Texture2D ImageTexture
	{
		get {return mImageInfo.drawTex.mainTexture as Texture2D;}
		set
		{
			// Only a non-null texture is recorded for OnDestroy to destroy. Assigning null leaves
			// the previously recorded texture in place.
			mImageInfo.drawTex.mainTexture = value;
			if(mImageInfo.drawTex.mainTexture != null)
			{
				mImageInfo.texture = mImageInfo.drawTex.mainTexture as Texture2D;
				mImageInfo.drawTex.MakePixelPerfect();
			}
		}
	}

	protected override void InitializeObject()
	{
		mImageInfo.drawTex = transform.gameObject.GetComponentInChildren<UITexture>();
		mImageInfo.drawTex.shader = Shader.Find("Unlit/Transparent Colored");
		mImageInfo.scale = Vector3.one;
		mImageInfo.scaleNow = 1f;
		mImageInfo.position = Vector2.zero;
	}

	void Update()
	{
		// in out中は無処理
		if(mIsTween == true){ return; }
		// 座標更新
		this.transform.localScale = mImageInfo.scale;
		this.transform.localPosition = -mImageInfo.position;
	}

	void OnDestroy()
	{
		if(mImageInfo.texture != null)
		{
			Destroy(mImageInfo.texture);
			mImageInfo.texture = null;
		}
		mImageInfo.drawTex = null;
	}

	// 拡大率セット
	public void setScale(float scale)
	{
		mImageInfo.scaleNow = scale;
		mImageInfo.scale.Set(scale, scale, 1f);
	}

	// スクロール制限
	private void CalcScrollLimit()
	{
		// Example: for a 1024-high texture at scale 1, with no banner and no offset, otherUIH is
		// 512 - 568 = -56, so position.y is kept between minH = -176 and maxH = 236.
		float texH = ImageTexture.height * mImageInfo.scaleNow;
		float texHHalf = texH / 2f;
		float otherUIH = texHHalf - (UI_MAX_H / 2f);
		float maxH = COMMONVIEW_TOP_UI_H + mBannerHeight + otherUIH - mOffsetY;
		float minH = -(COMMONVIEW_BOTTOM_UI_H + otherUIH - mOffsetY);

		if(mImageInfo.position.y <= minH)
		{
			mImageInfo.position.y = minH;
		}
		else if(mImageInfo.position.y > maxH)
		{
			mImageInfo.position.y = maxH;
		}
	}

	// 座標更新
	public void UpdatePosition()
	{
		if(mIsTween == true || ImageTexture == null){ return; }
		// Each call moves by the remaining drag and keeps 85% of it for the next call, e.g. 10,
		// 8.5, 7.225. Once it falls under 0.001 it snaps to zero.
		mImageInfo.position.y -= mDragDelta.y;

		mDragDelta.y *= ATTENUATE;

		if(Mathf.Abs(mDragDelta.y) < THRESHOLD)
		{
			mDragDelta.y = 0f;
		}
		CalcScrollLimit();
	}

	// 座標初期化
	public void InitPosition()
	{
		// Reads the recorded texture rather than ImageTexture. Places the image where
		// easingOutView ends, fully below by the scaled texture height.
		if(mImageInfo.texture == null){ return; }
		Vector2 pos = Vector2.zero;
		pos.x = 0f;
		float texH = mImageInfo.texture.height * mImageInfo.scaleNow;
		pos.y = -texH;
		this.transform.localPosition = pos;
		mImageInfo.position.x = 0f;
		mImageInfo.position.y = -pos.y;
	}

	// View中に入ってくるイージング
	public void easingInView()
	{
		if(ImageTexture == null){ return ; }
		// 縦座標を決定
		// 無駄な部分を除いたテクスチャ高さ
		float texH = ImageTexture.height * mImageInfo.scaleNow;
		float texHHalf = texH / 2;
		float otherUIH = texHHalf - (UI_MAX_H / 2);
		float endPosX = 0;
		// The negated upper scroll limit from CalcScrollLimit, so the view lands where scrolling
		// starts.
		float endPosY = -(COMMONVIEW_TOP_UI_H + mBannerHeight + otherUIH - mOffsetY);
		
		// 縦
		Vector2 pos = (Vector2)new Vector3(endPosX, endPosY);
		mImageInfo.position = -pos;
		mIsTween = true;
		// Duration scales with FPS: at the default 30, the 0.5-second base becomes 0.25 seconds.
		float time = EASING_TIME * ((float)mFps / 60f);
		TweenPosition tween = TweenPosition.Begin(this.gameObject, time, pos);
		tween.method = UITweener.Method.EaseIn;
		tween.onFinished = onFinishTween;
	}

	// View中にOutするイージング
	public void easingOutView()
	{
		if(ImageTexture == null){ return ; }
		float texH = ImageTexture.height * mImageInfo.scaleNow;
		float endPosX = 0;
		float endPosY = -texH;
		Vector2 pos = new Vector2(endPosX, endPosY);
		mImageInfo.position = -pos;
		mIsTween = true;
		float time = EASING_TIME * ((float)mFps / 60);
		TweenPosition tween = TweenPosition.Begin(this.gameObject, time, pos);
		tween.method = UITweener.Method.EaseOut;
		tween.onFinished = onFinishTween;
	}

	/// <summary>
	/// Clearing the flag lets Update and UpdatePosition move the image again.
	/// </summary>
	void onFinishTween(UITweener tween)
	{
		mIsTween = false;
	}
}
