// Stand-in for NGUI's UIInput: a text field; keeps its text (shown in its label), takes typed keys while selected and sends its submit on Enter.
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public delegate void OnSubmit(string inputString);

	/// <summary>The field that is submitting now.</summary>
	public static UIInput current;

	public UILabel label;
	/// <summary>Most characters kept (0 = any).</summary>
	public int maxChars = 0;
	public bool isPassword = false;
	/// <summary>Take the label's text as the starting text.</summary>
	public bool useLabelTextAtStart = false;
	public Color activeColor = Color.white;
	/// <summary>Object that gets functionName (by SendMessage) on submit; the field itself when not set.</summary>
	public GameObject eventReceiver;
	public string functionName = "OnSubmit";
	public OnSubmit onSubmit;

	string mText = "";
	string mDefaultText = "";
	Color mDefaultColor = Color.white;
	bool mDoInit = true;

	/// <summary>The entered text.</summary>
	public string text
	{
		get
		{
			if (mDoInit) Init();
			return mText;
		}
		set
		{
			if (mDoInit) Init();
			mText = (value != null) ? value : "";
			if (maxChars > 0 && mText.Length > maxChars) mText = mText.Substring(0, maxChars);
			UpdateLabel();
		}
	}

	/// <summary>Whether the field has the input focus (it is the selected object).</summary>
	public bool selected
	{
		get { return UICamera.selectedObject == gameObject; }
		set
		{
			if (!value && UICamera.selectedObject == gameObject) UICamera.selectedObject = null;
			else if (value) UICamera.selectedObject = gameObject;
		}
	}

	void Init()
	{
		if (!mDoInit) return;
		mDoInit = false;
		if (label == null) label = GetComponentInChildren<UILabel>();
		if (label != null)
		{
			if (useLabelTextAtStart) mText = label.text;
			mDefaultText = label.text;
			mDefaultColor = label.color;
			label.supportEncoding = false;
			label.password = isPassword;
		}
	}

	void Awake()
	{
		Init();
	}

	void OnSelect(bool isSelected)
	{
		if (mDoInit) Init();
		if (label != null && enabled && NGUITools.GetActive(gameObject)) UpdateLabel();
	}

	void Update()
	{
		if (!selected) return;
		string s = Input.inputString;
		if (!string.IsNullOrEmpty(s)) Append(s);
	}

	/// <summary>Adds typed characters: backspace removes one, Enter submits.</summary>
	void Append(string input)
	{
		for (int i = 0; i < input.Length; ++i)
		{
			char c = input[i];
			if (c == '\b')
			{
				if (mText.Length > 0) mText = mText.Substring(0, mText.Length - 1);
			}
			else if (c == '\r' || c == '\n')
			{
				Submit();
				return;
			}
			else if (c >= ' ')
			{
				if (maxChars > 0 && mText.Length >= maxChars) continue;
				mText += c;
			}
		}
		UpdateLabel();
	}

	/// <summary>Sends the text to onSubmit and to eventReceiver's functionName, and drops the focus.</summary>
	public void Submit()
	{
		current = this;
		try
		{
			if (onSubmit != null) onSubmit(mText);
			GameObject receiver = (eventReceiver != null) ? eventReceiver : gameObject;
			if (!string.IsNullOrEmpty(functionName)) receiver.SendMessage(functionName, mText, SendMessageOptions.DontRequireReceiver);
		}
		finally
		{
			current = null;
		}
		selected = false;
		UpdateLabel();
	}

	void UpdateLabel()
	{
		if (label == null) return;
		string shown = string.IsNullOrEmpty(mText) ? mDefaultText : mText;
		label.supportEncoding = false;
		label.password = isPassword && !string.IsNullOrEmpty(mText);
		label.text = shown;
		label.color = (selected || !string.IsNullOrEmpty(mText)) ? activeColor : mDefaultColor;
	}
}
