/*
 * Displays gacha cost, owned amount, a message, a discount and step-up info on labels found by
 * their child names. InitializeObject must run first so the labels are bound. After that, each
 * setter writes its text at once and skips any label that was not found. Cost and Have format
 * through the stored unit format, so UnitFormat has to be set before them for it to apply.
 */
using UnityEngine;

public class AdditionalGacha : InitializedObjectBase
{
	//===============================================
	// メンバ変数
	//===============================================
	
	private	UILabel	num_now;
	private	UILabel	num_once;
	private	UILabel	num_str;
	private UILabel discount_message;
	private UILabel	num_step;
	private UILabel	countdown_message;

	/// <summary>
	/// Format string with one {0} slot for the amount; null means plain numbers.
	/// </summary>
	private string	unit_format;

	//===============================================
	// アクセサ
	//===============================================
	
	public uint Cost
	{
		set {
			if (num_once != null)
			{
				num_once.text = parseCost(value);
			}
		}
	}
	
	public uint Have
	{
		set {
			if (num_now != null)
			{
				num_now.text = parse(value);
			}
		}
	}
	
	public string UnitFormat
	{
		set {
			unit_format = value;
		}
	}

	public string Message
	{
		set {
			if(num_str != null)
			{
				num_str.text = value;
			}
		}
	}

	public string DisscountMessage
	{
		set
		{
			if (discount_message != null)
			{
				// Wraps the text in NGUI color markup and switches back to white after it.
				discount_message.text = "[FF8888]" + value + "[FFFFFF]";
			}
		}
	}

	/// <summary>
	/// Writes the step number label. When both the countdown label and an end time exist, it also
	/// attaches a CountDownSummonTime to the countdown label; without a countdown, the step label
	/// is moved to x 0 so it is centered on its own.
	/// </summary>
	public void setStepInfo(uint stepNumber, ObneRix.DateTime countdownValue)
	{
		if(num_step != null)
		{
			num_step.text = "[FFFF00]"+string.Format(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.GachaMenuLib, "stepupGachaWithStepNum"), stepNumber.ToString());
			
			if(countdown_message == null || countdownValue == null)
			{
				Vector3 lp = num_step.transform.localPosition;
				lp = new Vector3(0, lp.y, lp.z);
				num_step.transform.localPosition = lp;
			}

		}

		if(countdown_message != null && countdownValue != null)
		{
			string text = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.EventLib, "summonTopWithLimitTimeOver");
			string format = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.EventLib, "summonTopWithLimitTime");
			// A new CountDownSummonTime is added on every call, and Init gives it both texts and
			// the end time.
			CountDownSummonTime Menu_CountDown = countdown_message.gameObject.AddComponent<CountDownSummonTime>();
			Menu_CountDown.Init( format, text, countdownValue );
		}
	}

	/// <summary>
	/// Shows the original and the discounted cost through one localized format; either value at
	/// zero becomes the free text.
	/// </summary>
	public void setDiscountValue(uint value, uint discountValue)
	{
		num_once.text = string.Format(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.GachaMenuLib, "salesSystemMessWithDiscountCostWithCost"), parseCost(value), parseCost(discountValue));
	}
	
	private string parseCost(uint value)
	{
		string	ret = null;
		
		// The value is unsigned, so this matches only zero, which shows the localized free text
		// instead of a number.
		if ( value <= 0 )	//0だった場合
		{
			ret = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.GachaMenuLib, "gachaFreeUnitFormatWithCost");
		}
		else
		{
			ret = parse(value);
		}
		
		return ret;
	}
	
	private string parse( uint value )
	{
		string ret = null;
		
		// Example: with a format of "{0}x", a value of 5 becomes "5x"; without a format it becomes
		// "5".
		if ( unit_format != null )
		{
			ret = string.Format(unit_format, value);
		}
		else
		{
			ret = value.ToString();
		}
		
		return	ret;
	}
	
	//===============================================
	// InitializedObjectBaseオーバーライド
	//===============================================
	
	protected override void	InitializeObject()
	{
		// Labels are matched by exact GameObject name. Other names are ignored, and when names
		// repeat, the last one found wins.
		var	label_components = VersionUtility.GetComponentsInChildren<UILabel>(base.gameObject);
		foreach ( var label_component in label_components )
		{
			var	component_name = label_component.name;
			if ( component_name != null)
			{
				switch (component_name)
				{
				case "now":				num_now = label_component; break;
				case "once":			num_once = label_component; break;
				case "str":				num_str = label_component; break;
				case "discountMessage":	discount_message = label_component; break;
				case "step":			num_step = label_component; break;
				case "countdown":		countdown_message = label_component; break;
				}
			}
		}
	}

	//===============================================
	// 継承メソッド
	//===============================================
	
	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}
}
