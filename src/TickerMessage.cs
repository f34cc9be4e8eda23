/*
 * Scrolls one line of ticker text in a loop. A message from a localization key or a raw string is
 * formatted and put on the label, and its width decides how far and how long the outgoing tween
 * runs. The tween in group 0 brings the text in; when it finishes, the group 1 tween scrolls it
 * out, and when that finishes the in tween starts again. Hide maps directly to the object's own
 * active flag.
 */
using System;
using UnityEngine;

public class TickerMessage : PrefabWindowBase
{
	public override bool Hide
	{
		get
		{
			return !VersionUtility.IsActiveSelf(base.gameObject);
		}
		set
		{
			VersionUtility.SetActiveSelf(base.gameObject, !value);
		}
	}

	public Transform Marker
	{
		get
		{
			return this._marker;
		}
	}

	protected override void awakeWindow()
	{
		this._marker = this.findObject<Transform>("marker");
		this._label = this.getWidget<UILabel>("message");
		this._trans = this._label.transform;
		// The label gets its own copy of the material, so the render queue change does not affect
		// other labels; destroyWindow destroys this copy.
		this._material = new Material(this._label.material);
		this._material.renderQueue = 3000;
		this._label.material = this._material;
		TweenPosition[] components = this._label.GetComponents<TweenPosition>();
		for (int i = 0; i < components.Length; i++)
		{
			TweenPosition tweenPosition = components[i];
			// The tween group decides the role. Each role keeps the last tween found for its
			// group, and tweens in other groups are ignored.
			switch (tweenPosition.tweenGroup)
			{
			case 0:
				this._inTween = tweenPosition;
				this._inTween.enabled = false;
				this._inTween.onFinished = new UITweener.OnFinished(this.inFinishDelegate);
				break;
			case 1:
				this._outTween = tweenPosition;
				this._outTween.enabled = false;
				this._outTween.onFinished = new UITweener.OnFinished(this.outFinishDelegate);
				break;
			}
		}
	}

	protected override void updateWindow()
	{
	}

	protected override void destroyWindow()
	{
		if (this._material != null)
		{
			UnityEngine.Object.Destroy(this._material);
		}
	}

	public void setMessage(string key, params string[] options)
	{
		string text = string.Empty;
		string text2 = string.Empty;
		if (string.IsNullOrEmpty(key))
		{
			text2 = string.Empty;
		}
		else
		{
			// The text is looked up in localized table 1100 first. The ticker tips library is used
			// only when that lookup gives nothing.
			if (LocalizedData.ContainsText(1100, key))
			{
				text = LocalizedData.GetText(1100, key, false);
			}
			if (string.IsNullOrEmpty(text))
			{
				text = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.TickerTipsLib, key);
			}
			if (options != null)
			{
				try
				{
					// If formatting fails, for example because the text has a placeholder with no
					// matching option, a warning is logged and the unformatted text is shown.
					text2 = string.Format(text, options);
				}
				catch (Exception ex)
				{
					Debug.LogWarning("変換に失敗しました = {0}", new object[]
					{
						ex.Message
					});
					text2 = text;
				}
			}
			else
			{
				text2 = text;
			}
		}
		if (this._label != null)
		{
			this._label.text = text2;
		}
		this.resetPosition();
	}

	public void setMessageWithoutKey(string message, params string[] options)
	{
		string text = message;
		string text2 = string.Empty;
		if (string.IsNullOrEmpty(text))
		{
			text2 = string.Empty;
		}
		else if (options != null)
		{
			try
			{
				text2 = string.Format(text, options);
			}
			catch (Exception ex)
			{
				Debug.LogWarning("変換に失敗しました = {0}", new object[]
				{
					ex.Message
				});
				text2 = text;
			}
		}
		else
		{
			text2 = text;
		}
		if (this._label != null)
		{
			this._label.text = text2;
		}
		this.resetPosition();
	}

	public string getMessage()
	{
		if (this._label != null)
		{
			return this._label.text;
		}
		return string.Empty;
	}

	/// <summary>
	/// Restarts the in tween and sets the out tween's end point to its start shifted left by the
	/// label width plus its x scale. The duration is that distance over _outSpeed: 400 + 20 = 420
	/// units at 20 per second gives 21 seconds.
	/// </summary>
	private void resetPosition()
	{
		this._inTween.enabled = true;
		this._outTween.enabled = false;
		this._inTween.Play(true);
		this._inTween.Reset();
		Vector3 vector = this._outTween.from;
		Vector3 from = vector;
		float duration = 0f;
		if (this._trans)
		{
			Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(this._windowRoot, this._trans);
			this._size = bounds.size;
			this._size.x += this._trans.localScale.x;
			// If the width is zero, the end point equals the start and the duration stays 0.
			if (0f < this._size.x)
			{
				from.x -= this._size.x;
				duration = this._size.x / this._outSpeed;
			}
		}
		this._outTween.to = from;
		this._outTween.duration = duration;
	}

	private void inFinishDelegate(UITweener tween)
	{
		this._inTween.enabled = false;
		this._outTween.enabled = true;
		this._outTween.Play(true);
		this._outTween.Reset();
	}

	private void outFinishDelegate(UITweener tween)
	{
		this._inTween.enabled = true;
		this._outTween.enabled = false;
		this._inTween.Play(true);
		this._inTween.Reset();
	}

	private Material _material;

	private UILabel _label;

	private Transform _trans;

	private Vector2 _size;

	private TweenPosition _inTween;

	private TweenPosition _outTween;

	private Transform _marker;

	/// <summary>
	/// Scroll speed of the outgoing tween, in units per second.
	/// </summary>
	public float _outSpeed = 20f;

	public const float HELP_BASE_HEIGHT = 143f;
}
