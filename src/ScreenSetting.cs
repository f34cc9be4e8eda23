/*
 * Computes how the fixed design canvas maps onto the current screen. Calculate runs in Awake and
 * again whenever Update sees the screen size change, and fills the size and margin fields and a
 * camera viewport. Wider screens get side margins and a narrowed viewport. Taller screens get top
 * and bottom margins up to iPhone5Height, and anything beyond that goes into iPhone5OffsetY. The
 * multi-aspect helpers then move objects by offsetY, widen a camera, or scale an anchor, using
 * whatever the last Calculate produced.
 */
using UnityEngine;

/// <summary>
/// 画面設定. Configureのオブジェクトに付けます.
/// UIはdesignWidth x designHeightで作られていて、それより縦長の画面ではoffsetY(上下それぞれの余白)、
/// 横長の画面ではoffsetX(左右それぞれの余白)が生まれます. 縦の余白はiPhone5Heightまでを使い、
/// それを超える分はiPhone5OffsetYとして黒帯になります.
/// </summary>
public class ScreenSetting : MonoBehaviour
{
	/// <summary> UIの設計幅 </summary>
	public int designWidth = 640;
	/// <summary> UIの設計高さ </summary>
	public int designHeight = 960;
	/// <summary> 縦長画面でUIが使う最大の高さ </summary>
	public int iPhone5Height = 1136;
	/// <summary> 設計幅の外側に置くUI(Outside)の幅 </summary>
	public int outsideWidth = 0;

	/// <summary> 設計画面の大きさ(designWidth, designHeight) </summary>
	public Vector2 screenSize;
	/// <summary> 実画面をUI単位にした大きさ </summary>
	public Vector2 viewScreenSize;

	/// <summary> 縦長画面の上下それぞれの余白(UI単位、iPhone5Heightまで) </summary>
	public int offsetY;
	/// <summary> 横長画面の左右それぞれの余白(UI単位) </summary>
	public int offsetX;
	/// <summary> iPhone5Heightを超える上下それぞれの余白(UI単位) </summary>
	public int iPhone5OffsetY;

	/// <summary>
	/// These start at -1 so any real screen size differs from them.
	/// </summary>
	private int _lastWidth = -1;
	private int _lastHeight = -1;
	private Rect _viewRect = new Rect(0f, 0f, 1f, 1f);

	void Awake()
	{
		Calculate();
	}

	void Update()
	{
		if (Screen.width != _lastWidth || Screen.height != _lastHeight)
		{
			Calculate();
		}
	}

	/// <summary>
	/// 実画面の大きさから余白とビューポートを計算します.
	/// </summary>
	public void Calculate()
	{
		_lastWidth = Screen.width;
		_lastHeight = Screen.height;

		// Each side is clamped to at least 1, so a zero-sized screen cannot cause a division by
		// zero.
		int width = Mathf.Max(1, Screen.width);
		int height = Mathf.Max(1, Screen.height);
		screenSize = new Vector2(designWidth, designHeight);

		float designAspect = (float)designWidth / designHeight;
		float screenAspect = (float)width / height;

		// Example with the 640×960 design (aspect ≈ 0.667): a 768×1024 screen (0.75) takes this
		// branch. viewWidth = 960 × 0.75 = 720, offsetX = 40, and the viewport is 0.889 wide
		// starting at x ≈ 0.056.
		if (screenAspect >= designAspect)
		{
			// 横長: 高さを合わせて左右に余白
			float viewWidth = designHeight * screenAspect;
			viewScreenSize = new Vector2(viewWidth, designHeight);
			offsetX = Mathf.FloorToInt((viewWidth - designWidth) / 2f);
			offsetY = 0;
			iPhone5OffsetY = 0;
			float w = designAspect / screenAspect;
			_viewRect = new Rect((1f - w) / 2f, 0f, w, 1f);
		}
		else
		{
			// 縦長: 幅を合わせて上下に余白
			float viewHeight = designWidth / screenAspect;
			viewScreenSize = new Vector2(designWidth, viewHeight);
			offsetX = 0;
			// Example: a 640×1136 screen gives viewHeight 1136, offsetY 88 and iPhone5OffsetY 0. A
			// 1080×2400 screen gives viewHeight ≈ 1422, usedHeight 1136, offsetY 88 and
			// iPhone5OffsetY = floor(286.2 / 2) = 143.
			float usedHeight = Mathf.Min(viewHeight, iPhone5Height);
			offsetY = Mathf.FloorToInt((usedHeight - designHeight) / 2f);
			iPhone5OffsetY = Mathf.FloorToInt((viewHeight - usedHeight) / 2f);
			// Tall screens keep the full viewport; convertMultiAspectCamera narrows it vertically
			// when iPhone5OffsetY is set.
			_viewRect = new Rect(0f, 0f, 1f, 1f);
		}
	}

	/// <summary> 設計画面の大きさ </summary>
	public Vector2 ScreenSize
	{
		get { return screenSize; }
	}

	/// <summary> 実画面をUI単位にした大きさ </summary>
	public Vector2 ViewScreenSize
	{
		get { return viewScreenSize; }
	}

	/// <summary> UIが使う範囲の大きさ(設計画面と上下の余白) </summary>
	public Vector2 InnerScreenSize
	{
		// Example: offsetY 88 gives 640 × 1136.
		get { return new Vector2(designWidth, designHeight + offsetY * 2); }
	}

	/// <summary> カメラのビューポート(横長画面では左右を空ける) </summary>
	public Rect ViewRect
	{
		get { return _viewRect; }
	}

	/// <summary> 設計画面に対する実画面の縦横比の比(設計と同じなら1、縦長なら1未満) </summary>
	public float AspectRatio
	{
		get
		{
			if (0f == viewScreenSize.y || 0 == designWidth)
			{
				return 0f;
			}
			// Example: viewScreenSize 640×1136 gives 0.563 / 0.667 ≈ 0.845, and a wider screen
			// gives a value above 1.
			return (viewScreenSize.x / viewScreenSize.y) / ((float)designWidth / designHeight);
		}
	}

	#region マルチアスペクトの配置
	private static void moveY(GameObject go, float y)
	{
		if (null == go || 0f == y)
		{
			return;
		}
		Transform trs = go.transform;
		Vector3 pos = trs.localPosition;
		trs.localPosition = new Vector3(pos.x, pos.y + y, pos.z);
	}

	/// <summary> 上端に合わせる(余白分上へ) </summary>
	public void setMultiAspectTop(GameObject go)
	{
		moveY(go, offsetY);
	}

	/// <summary> 余白の半分だけ上へ </summary>
	public void setMultiAspectTopHalf(GameObject go)
	{
		// offsetY is an int but is divided as a float, so 88 moves the object by 44 and 87 moves
		// it by 43.5.
		moveY(go, offsetY / 2f);
	}

	/// <summary> 下端に合わせる(余白分下へ) </summary>
	public void setMultiAspectBottom(GameObject go)
	{
		moveY(go, -offsetY);
	}

	/// <summary> 指定量だけ下へ </summary>
	public void setMultiAspectBottom(GameObject go, float offset)
	{
		moveY(go, -offset);
	}

	/// <summary> 余白の半分だけ下へ </summary>
	public void setMultiAspectBottomHalf(GameObject go)
	{
		moveY(go, -offsetY / 2f);
	}

	/// <summary>
	/// 子を上下の端へ振り分ける: 上半分の子は上端へ、下半分の子は下端へ.
	/// </summary>
	public void setMultiAspectChildTop(GameObject root)
	{
		if (null == root)
		{
			return;
		}
		Transform trs = root.transform;
		int count = VersionUtility.GetChildCount(trs);
		for (int i = 0; i < count; ++i)
		{
			Transform child = trs.GetChild(i);
			// A child exactly at y 0 counts as the top half and moves up.
			if (child.localPosition.y >= 0f)
			{
				setMultiAspectTop(child.gameObject);
			}
			else
			{
				setMultiAspectBottom(child.gameObject);
			}
		}
	}

	/// <summary>
	/// 3Dカメラを縦長画面に合わせる: 余白の分だけ視野を広げ、iPhone5Heightを超える分は黒帯にする.
	/// </summary>
	public void convertMultiAspectCamera(Camera camera)
	{
		if (null == camera)
		{
			return;
		}
		float inner = designHeight + offsetY * 2f;
		if (0 < offsetY)
		{
			// Example: offsetY 88 gives inner 1136, so the field of view grows by 1136 / 960 ≈
			// 1.18, and an orthographic size by the same factor.
			camera.fieldOfView = camera.fieldOfView * inner / designHeight;
			if (camera.orthographic)
			{
				camera.orthographicSize = camera.orthographicSize * inner / designHeight;
			}
		}
		Rect rect = camera.rect;
		if (0 < iPhone5OffsetY)
		{
			// Example: inner 1136 and iPhone5OffsetY 143 give ratio 1136 / 1422 ≈ 0.80. A full 0–1
			// rect then becomes about 0.10–0.90 around the centre, and the rest stays black.
			float ratio = inner / (inner + iPhone5OffsetY * 2f);
			float y = (rect.y - 0.5f) * ratio + 0.5f;
			float max = (rect.y + rect.height - 0.5f) * ratio + 0.5f;
			rect = new Rect(rect.x, y, rect.width, max - y);
		}
		// The horizontal part is mapped into _viewRect, so on wide screens the camera stays inside
		// the design area; the vertical part comes from the step above.
		camera.rect = new Rect(_viewRect.x + rect.x * _viewRect.width, rect.y, rect.width * _viewRect.width, rect.height);
	}

	/// <summary>
	/// 2Dカメラ(正射影サイズ1)の下のアンカーを、UI単位で画面の高さが収まる大きさにする.
	/// </summary>
	public void adjustAnchor(GameObject anchor)
	{
		if (null == anchor)
		{
			return;
		}
		Transform trs = anchor.transform;
		// Clamped to 1 so the scale stays finite.
		float height = Mathf.Max(1f, viewScreenSize.y);
		// An orthographic size of 1 spans two world units vertically, so scaling by 2 / height
		// makes height UI units fill the screen. Example: height 1136 gives a scale of about
		// 0.00176.
		float size = 2f / height;
		trs.localPosition = new Vector3(0f, 0f, trs.localPosition.z);
		trs.localScale = new Vector3(size, size, size);
	}
	#endregion
}
