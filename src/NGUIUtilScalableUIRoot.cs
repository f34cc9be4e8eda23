/*
 * Keeps the UIRoot on this object at a fixed design height that grows on screens taller than the
 * design aspect, so the whole design width always fits. Update calls apply only when the screen
 * size differs from the last one applied, and setting ScreenSize applies at once; with no UIRoot,
 * apply returns before recording the size, so Update keeps retrying.
 */
using UnityEngine;

/// <summary>
/// UIRootの高さを画面に合わせて変えるスケーラー.
/// 設計画面(ScreenSize)の幅が必ず画面に収まるように、縦長の画面では高さを増やします.
/// </summary>
public class NGUIUtilScalableUIRoot : MonoBehaviour
{
	private Vector2 _screenSize = new Vector2(640f, 960f);
	private UIRoot _root;
	private int _lastWidth = -1;
	private int _lastHeight = -1;

	/// <summary> 設計画面の大きさ </summary>
	public Vector2 ScreenSize
	{
		get { return _screenSize; }
		set
		{
			_screenSize = value;
			_lastWidth = -1;
			apply();
		}
	}

	void Awake()
	{
		_root = GetComponent<UIRoot>();
	}

	void Update()
	{
		if (Screen.width != _lastWidth || Screen.height != _lastHeight)
		{
			apply();
		}
	}

	private void apply()
	{
		if (null == _root)
		{
			_root = GetComponent<UIRoot>();
			if (null == _root)
			{
				return;
			}
		}
		_lastWidth = Screen.width;
		_lastHeight = Screen.height;

		// Clamped to 1 so a zero-sized screen cannot divide by zero. Example: 1080x2160 gives 640
		// * 2160 / 1080 = 1280, above 960, so manualHeight is 1280; 1536x2048 gives about 853, so
		// 960 is kept.
		int width = Mathf.Max(1, Screen.width);
		int height = Mathf.Max(1, Screen.height);
		// 幅を合わせたときの高さ. 設計より横長なら設計の高さのまま(左右に余白)
		float fitHeight = _screenSize.x * height / width;
		_root.scalingStyle = UIRoot.Scaling.FixedSize;
		_root.manualHeight = Mathf.Max(Mathf.RoundToInt(_screenSize.y), Mathf.RoundToInt(fitHeight));
	}
}
