// Stand-in for NGUI's UILocalize: puts the localized text of `key` into the label (or sprite name) on the same object.
using UnityEngine;

public class UILocalize : MonoBehaviour
{
	/// <summary>Localization key; empty = the label's text at first, else the object's name.</summary>
	public string key;

	string mLanguage;
	bool mStarted = false;

	void OnLocalize(Localization loc)
	{
		if (mLanguage != loc.currentLanguage) Localize();
	}

	void OnEnable()
	{
		if (mStarted) Localize();
	}

	void Start()
	{
		mStarted = true;
		Localize();
	}

	/// <summary>Looks the key up and shows the text.</summary>
	public void Localize()
	{
		Localization loc = Localization.instance;
		UIWidget w = GetComponent<UIWidget>();
		UILabel lbl = w as UILabel;
		UISprite sp = w as UISprite;

		if (string.IsNullOrEmpty(mLanguage) && string.IsNullOrEmpty(key) && lbl != null) key = lbl.text;

		string val = string.IsNullOrEmpty(key) ? loc.Get(gameObject.name) : loc.Get(key);

		if (lbl != null)
		{
			lbl.text = val;
		}
		else if (sp != null)
		{
			sp.spriteName = val;
			sp.MakePixelPerfect();
		}
		mLanguage = loc.currentLanguage;
	}
}
