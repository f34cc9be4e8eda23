// Stand-in for NGUI's Localization: key -> text from the language file loaded by name ("key = value" lines), with the game's Overwrite of single keys.
using System.Collections.Generic;
using UnityEngine;

public class Localization : MonoBehaviour
{
	static Localization mInstance;

	public string startingLanguage = "English";
	public TextAsset[] languages;

	Dictionary<string, string> mDictionary = new Dictionary<string, string>();
	string mLanguage;

	/// <summary>The one instance (made on first use).</summary>
	public static Localization instance
	{
		get
		{
			if (mInstance == null)
			{
				mInstance = Object.FindObjectOfType(typeof(Localization)) as Localization;
				if (mInstance == null)
				{
					GameObject go = new GameObject("_Localization");
					DontDestroyOnLoad(go);
					mInstance = go.AddComponent<Localization>();
				}
			}
			return mInstance;
		}
	}

	/// <summary>Name of the loaded language; setting it loads that language's text asset (from languages, else Resources).</summary>
	public string currentLanguage
	{
		get { return mLanguage; }
		set
		{
			if (mLanguage == value) return;
			startingLanguage = value;
			if (!string.IsNullOrEmpty(value))
			{
				if (languages != null)
				{
					for (int i = 0; i < languages.Length; ++i)
					{
						TextAsset asset = languages[i];
						if (asset != null && asset.name == value)
						{
							Load(asset);
							return;
						}
					}
				}
				TextAsset txt = Resources.Load(value, typeof(TextAsset)) as TextAsset;
				if (txt != null)
				{
					Load(txt);
					return;
				}
			}
			mDictionary.Clear();
			mLanguage = value;
		}
	}

	void Awake()
	{
		if (mInstance == null || mInstance == this)
		{
			mInstance = this;
			DontDestroyOnLoad(gameObject);
		}
		else
		{
			Destroy(gameObject);
		}
	}

	void OnDestroy()
	{
		if (mInstance == this) mInstance = null;
	}

	void Load(TextAsset asset)
	{
		mLanguage = asset.name;
		mDictionary = ReadDictionary(asset.text);
		UIRoot.Broadcast("OnLocalize", this);
	}

	/// <summary>Reads "key = value" lines; "//" starts a comment line and "\n" in a value is a line break.</summary>
	static Dictionary<string, string> ReadDictionary(string text)
	{
		Dictionary<string, string> dict = new Dictionary<string, string>();
		if (string.IsNullOrEmpty(text)) return dict;
		if (text[0] == '\uFEFF') text = text.Substring(1);
		char[] separator = new char[] { '=' };
		foreach (string raw in text.Split('\n'))
		{
			string line = raw.TrimEnd('\r');
			if (line.StartsWith("//")) continue;
			string[] split = line.Split(separator, 2, System.StringSplitOptions.RemoveEmptyEntries);
			if (split.Length == 2)
			{
				string key = split[0].Trim();
				string val = split[1].Trim().Replace("\\n", "\n");
				dict[key] = val;
			}
		}
		return dict;
	}

	/// <summary>Text for the key, or the key itself when there is none.</summary>
	public string Get(string key)
	{
		if (key == null) return null;
		string val;
		return mDictionary.TryGetValue(key, out val) ? val : key;
	}

	/// <summary>Replaces (or adds) the text of one key.</summary>
	public void Overwrite(string key, string text)
	{
		if (string.IsNullOrEmpty(key)) return;
		mDictionary[key] = text;
	}
}
