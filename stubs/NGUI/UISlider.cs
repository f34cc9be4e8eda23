// Stand-in for NGUI's UISlider: keeps a 0..1 value (optionally in steps), shows it on its foreground (fill amount or scale) and notifies on change.
using UnityEngine;

public class UISlider : MonoBehaviour
{
	public enum Direction
	{
		Horizontal,
		Vertical,
	}

	public delegate void OnValueChange(float val);

	/// <summary>The slider that is notifying now.</summary>
	public static UISlider current;

	/// <summary>The bar that shows the value (a filled sprite is filled, anything else scaled).</summary>
	public Transform foreground;
	public Direction direction = Direction.Horizontal;
	/// <summary>Object that gets functionName (by SendMessage) with the new value.</summary>
	public GameObject eventReceiver;
	public string functionName = "OnSliderChange";
	public OnValueChange onValueChange;
	/// <summary>Number of allowed values (0 or 1 = any).</summary>
	public int numberOfSteps = 0;

	[SerializeField] float rawValue = 1f;

	Vector2 mFullSize = Vector2.zero;
	bool mInitDone = false;

	/// <summary>Value, 0 to 1.</summary>
	public float sliderValue
	{
		get { return StepValue(rawValue); }
		set { Set(value, false); }
	}

	float StepValue(float val)
	{
		if (numberOfSteps > 1)
		{
			val = Mathf.Round(val * (numberOfSteps - 1)) / (numberOfSteps - 1);
		}
		return val;
	}

	void Init()
	{
		if (mInitDone) return;
		mInitDone = true;
		if (foreground == null)
		{
			UIWidget w = GetComponentInChildren<UIFilledSprite>();
			if (w == null) w = GetComponentInChildren<UISprite>();
			if (w != null && w.gameObject != gameObject) foreground = w.transform;
		}
		if (foreground != null && mFullSize == Vector2.zero)
		{
			Vector3 s = foreground.localScale;
			mFullSize = new Vector2(s.x, s.y);
		}
	}

	void Awake()
	{
		Init();
	}

	void Start()
	{
		ForceUpdate();
	}

	void Set(float input, bool force)
	{
		Init();
		float val = Mathf.Clamp01(input);
		if (val < 0.001f) val = 0f;

		float prevStep = StepValue(rawValue);
		rawValue = val;
		float nextStep = StepValue(rawValue);

		if (force || prevStep != nextStep)
		{
			Apply(nextStep);
			if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
			{
				current = this;
				eventReceiver.SendMessage(functionName, nextStep, SendMessageOptions.DontRequireReceiver);
				current = null;
			}
			if (onValueChange != null) onValueChange(nextStep);
		}
	}

	void Apply(float val)
	{
		if (foreground == null) return;
		UIFilledSprite fill = foreground.GetComponent<UIFilledSprite>();
		if (fill != null)
		{
			fill.fillAmount = val;
			return;
		}
		Vector3 scale = foreground.localScale;
		if (direction == Direction.Horizontal) scale.x = mFullSize.x * val;
		else scale.y = mFullSize.y * val;
		foreground.localScale = scale;
	}

	/// <summary>Shows the current value again.</summary>
	public void ForceUpdate()
	{
		Set(rawValue, true);
	}
}
