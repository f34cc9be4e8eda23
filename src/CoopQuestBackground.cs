/*
 * Controls a background made of a left and a right sprite that can be shown, hidden and faded.
 * initComponent finds the two halves and their sprites. SetEnable with alpha values starts a fade,
 * and Update then interpolates both sprites' alpha each frame until the fade time has passed.
 * SetOffsetY moves and stretches the halves vertically.
 */
using UnityEngine;

public class CoopQuestBackground : ComponentBase 
{

	// Components
	private Transform _cachedTrs;
	private Transform _bgLeft;
	private Transform _bgRight;

	private UISprite _spriteLeft;
	private UISprite _spriteRight;

	private float _fadeTime;
	private float _fadeProcTime;
	private float _startAlpha;
	private float _targetAlpha;

	public void SetEnable(bool sw)
	{
		if (VersionUtility.IsActive(gameObject) != sw)
		{
			VersionUtility.SetActive(gameObject, sw);
		}
	}
	/// <summary>
	/// When the object is already in the requested state, nothing changes, including the fade
	/// values.
	/// </summary>
	public void SetEnable(bool sw, float startAlpha, float endAlpha, float fadeTime)
	{
		if (VersionUtility.IsActive(gameObject) != sw)
		{
			VersionUtility.SetActive(gameObject, sw);
			setSpriteAlpha(startAlpha);
			_fadeTime = fadeTime;
			_fadeProcTime = 0.0f;
			_startAlpha = startAlpha;
			_targetAlpha = endAlpha;
		}
	}
	

	public void SetOffsetY(float offsetY)
	{
		// Zero or negative offsets are ignored.
		if (offsetY > 0.0f)
		{
			setOffsetY(_bgLeft, offsetY);
			setOffsetY(_bgRight, offsetY);
		}
	}
	private void setOffsetY(Transform t, float offset)
	{
		if (null != t)
		{
			Vector3 pos = t.localPosition;
			pos.y += offset;
			t.localPosition = pos;
			// The same offset is also added to the y scale, so each half grows taller as it moves.
			pos = t.localScale;
			pos.y += offset;
			t.localScale = pos;
		}
	}


	private void setSpriteAlpha(float alpha)
	{
		if (null != _spriteLeft)
		{
			_spriteLeft.alpha = alpha;
		}
		if (null != _spriteRight)
		{
			_spriteRight.alpha = alpha;
		}
	}

	protected virtual void Update()
	{
		// Stops once the elapsed time exceeds the fade time. With a fade time of 0, one frame
		// applies the target alpha and the next frame stops.
		if (_fadeProcTime > _fadeTime)
		{
			return;
		}

		_fadeProcTime += Time.deltaTime;
		// Percent can pass 1 on the last frame, and Mathf.Lerp clamps it; a 0.5 second fade from 0
		// to 1 therefore ends at exactly 1.
		float percent = (_fadeTime > 0.0f) ? (_fadeProcTime / _fadeTime) : 1.0f;
		float alpha = (_fadeTime > 0.0f) ? Mathf.Lerp(_startAlpha, _targetAlpha, percent) : _targetAlpha;

		setSpriteAlpha(alpha);
	}




	protected override void initComponent()
	{
		_cachedTrs = transform;
		_bgLeft = _cachedTrs.Find("background_left");
		_bgRight = _cachedTrs.Find("background_right");
		if (null != _bgLeft)
		{
			_spriteLeft = _bgLeft.GetComponent<UISprite>();
		}
		if (null != _bgRight)
		{
			_spriteRight = _bgRight.GetComponent<UISprite>();
		}
	}


	protected override void destroyComponent()
	{
		_bgLeft = null;
		_bgRight = null;
	}
}
