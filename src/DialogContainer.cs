/*
 * Keeps one shared set of dialog settings, keyed by dialog name, parsed from a plist-style XML
 * document. On first use, each static Initialize method creates the shared instance, then loads
 * the XML from Resources, a TextAsset or the pack file. All three sources feed ElementProcessing,
 * which reads key/value sibling pairs, fills LibInfo and the default z-index, and descends into
 * the dialogs dictionary. Each dialog entry becomes a DialogSetting through CreateDialogSetting,
 * which builds its buttons with CreateButtonInfo. GetDialogPattern and zIndexDefault read from
 * that shared instance, so one of the Initialize methods has to run first.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;

public class DialogContainer
{
	public readonly static string xmlPath = "BundleFiles/dialogs";
	public readonly static string xmlPackName = "dialogs";

	public LibInfo libInfo = null;
	/// <summary>
	/// Patterns are keyed by the inner XML of the key element, and a later entry with the same key
	/// replaces an earlier one.
	/// </summary>
	public Dictionary<string, DialogBase.DialogSetting> _dialogPattern;

	/// <summary>
	/// Reads and writes the shared instance's field, so an Initialize method must already have
	/// created _dialogContainer.
	/// </summary>
	public static int zIndexDefault
	{	//実はかなり公開したくないパロメータだったりする。
		//ダイアログを作るのはデザイナの仕事じゃねーかー！ってことで。
		set { _dialogContainer._zIndexDefault = value; }
		get { return _dialogContainer._zIndexDefault; }
	}

	////////////////////////////////////////////

	private static DialogContainer _dialogContainer		= null;
	/// <summary>
	/// Starts at 200 and is overwritten when the loaded XML has a zIndexDefault key.
	/// </summary>
	public		 int			   _zIndexDefault		= 200;

	/////////////////////////////////////////////

	public static DialogBase.DialogSetting GetDialogPattern(string key)
	{
		// Returns null when nothing has been loaded or the key is absent, so callers have to
		// handle a missing pattern.
		if( _dialogContainer != null &&
			_dialogContainer._dialogPattern != null &&
			_dialogContainer._dialogPattern.ContainsKey(key))
		{
			return _dialogContainer._dialogPattern[key];
		}
		return null;
	}
	public static DialogContainer GetInstance()
	{
		return _dialogContainer;
	}
	/// <summary>
	/// Reuses an existing instance, and LoadXml clears any previously loaded patterns before
	/// reading from Resources.
	/// </summary>
	public static void Initialize()
	{
		if(_dialogContainer == null)
		{
			_dialogContainer = new DialogContainer();
		}
		_dialogContainer.LoadXml(xmlPath);
	}
	/// <summary>
	/// Unlike Initialize, this path and the pack-file path keep patterns already loaded and only
	/// add or overwrite entries, because LoadXmlWithText never clears the dictionary.
	/// </summary>
	public static void InitializeWithTextAsset(TextAsset textAsset)
	{
		if (_dialogContainer == null)
		{
			_dialogContainer = new DialogContainer();
		}
		_dialogContainer.LoadXmlWithTextAsset(textAsset);
	}
	public static void InitializeWithPackFile()
	{
		if (_dialogContainer == null)
		{
			_dialogContainer = new DialogContainer();
		}
		string xmlText = Singleton<PackFileManager>.GetInstance().getXMLFromFileId(xmlPackName);
		// With no pack entry, the instance still exists but nothing new is loaded.
		if (xmlText == null)
		{
			return;
		}
		_dialogContainer.LoadXmlWithText(xmlText);
	}
	/// <summary>
	/// Looks up an enum member by exact, case-sensitive name; a name that matches nothing, null
	/// included, sets type to the first entry of Enum.GetValues and returns false.
	/// </summary>
	public static bool TryParse<TEnum>(string value, out TEnum type) where TEnum : struct
	{
		string[] names = Enum.GetNames(typeof(TEnum));
		// Array.Find returns null when no name matches, so the IsNullOrEmpty test serves as a
		// membership check before Enum.Parse, which throws on an unknown name.
		if (names != null && 
			!string.IsNullOrEmpty(System.Array.Find(names, (string name) => {return (name == value);})))
		{
			type = (TEnum)Enum.Parse(typeof(TEnum), value);
			return true;
		}
		else
		{
			Array values = Enum.GetValues(typeof(TEnum));
			type = (TEnum)values.GetValue(0);
			return false;
		}
	}

	//ファイルを読み込み。
	public void LoadXml(string path)
	{
		if (libInfo == null)
		{
			libInfo = new LibInfo();
		}
		if(_dialogPattern != null)
		{
			_dialogPattern.Clear();
		}
		else
		{
			_dialogPattern = new Dictionary<string, DialogBase.DialogSetting>();
		}
		TextAsset xmlText = Resources.Load(path) as TextAsset;
		XmlDocument _xmlDocument = CommonUtility.newXmlDocument();
		if (xmlText != null)
		{
			try
			{
				_xmlDocument.LoadXml (xmlText.text.ToString ());
			}
			catch (System.Xml.XmlException error)
			{
				Debug.LogError (error.ToString ());
				return;
			}
		}		
		XmlElement root = _xmlDocument.DocumentElement;
		XmlNodeList dicts = ((XmlNode)root).ChildNodes;
		// Only the root's first child is parsed; its children are expected to alternate key and
		// value elements.
		XmlNodeList libInfoNodeList = dicts [0].ChildNodes;
		ElementProcessing(libInfoNodeList);
	}
	public void LoadXmlWithTextAsset(TextAsset xmlText)
	{
		if(libInfo == null)
		{
			libInfo = new LibInfo();
		}
		if(_dialogPattern == null)
		{
			_dialogPattern = new Dictionary<string, DialogBase.DialogSetting>();
		}
		if (xmlText == null || xmlText.text == null)
		{
			return;
		}
		LoadXmlWithText(xmlText.text.ToString());
	}
	public void LoadXmlWithText(string xmlText)
	{
		if(libInfo == null)
		{
			libInfo = new LibInfo();
		}
		if(_dialogPattern == null)
		{
			_dialogPattern = new Dictionary<string, DialogBase.DialogSetting>();
		}
		if (xmlText == null)
		{
			return;
		}
		XmlDocument _xmlDocument = CommonUtility.newXmlDocument();
		try
		{
			_xmlDocument.LoadXml (xmlText);
		}
		catch (System.Xml.XmlException error)
		{
			Debug.LogError (error.ToString ());
			return;
		}
		XmlElement root = _xmlDocument.DocumentElement;
		XmlNodeList dicts = ((XmlNode)root).ChildNodes;
		XmlNodeList libInfoNodeList = dicts [0].ChildNodes;
		ElementProcessing(libInfoNodeList);
	}

	/// <summary>
	/// Lowercases only the first argument, so the second must already be lowercase; either one
	/// being null gives false.
	/// </summary>
	protected bool compareCaseString(string val1, string val2_Lower)
	{
		if( val1 == null || val2_Lower == null)
		{
			return false;
		}
		return ( (val1.ToLower()) == val2_Lower );
	}
	//////////////////////////////////////////////////////////////////

	private void ElementProcessing(XmlNodeList nodeList)
	{
		// Steps by two because each key element is followed by its value element: index i is the
		// key and i+1 the value.
		for (int i = 0; i < nodeList.Count; i += 2)
		{
			XmlNode node = nodeList[i];
			XmlNode node2 = nodeList[i + 1];
			string nodeName = node.Name;
			string node2Name = node2.Name;

			// Key names are compared case-insensitively, so both UpdateDate and updatedate match
			// here.
			if (this.compareCaseString(node.InnerText, "updatedate"))
			{
				if (node2Name != "string")
				{
					// A value of the wrong type ends the whole pass, so later keys, dialogs
					// included, are not read.
					Debug.LogError("in XMLPlistContainer... updateDate is shit data.");
					return ;
				}
				libInfo.UpdateDate = node2.InnerText;
			}
			else if (this.compareCaseString(node.InnerText , "author"))
			{
				if (node2Name != "string")
				{
					Debug.LogError("in XMLPlistContainer... auther is shit data.");
					return ;
				}
				libInfo.Auther = node2.InnerText;
			}
			else if (this.compareCaseString(node.InnerText , "libname") )
			{
				if (node2Name != "string")
				{
					Debug.LogError("in XMLPlistContainer... libName is shit data.");
					return ;
				}
				libInfo.LibName = node2.InnerText;
			}
			else if (this.compareCaseString(node.InnerText, "zindexdefault"))
			{
				// int.Parse throws on a non-numeric value instead of logging, which ends the load
				// with an exception.
				_zIndexDefault = int.Parse(node2.InnerText);
			}

			else if ( this.compareCaseString ( node.InnerText, "dialogs") )
			{
				if (node2Name != "dict")
				{
					Debug.LogError("in XMLPlistContainer... language is shit data.");
					return ;
				}
				// Recurses into the dialogs dict, so its key/dict pairs reach the last branch
				// below and become patterns.
				ElementProcessing(node2.ChildNodes);
			}

			else if (nodeName == "key" && node2Name == "dict")
			{
				DialogBase.DialogSetting setting = CreateDialogSetting(node2.ChildNodes);
				if (setting != null)
				{
					// For a plain text key, the inner XML equals its text, and the indexer
					// overwrites a duplicate name.
					_dialogPattern[node.InnerXml] = setting;
				}
			}
		}
	}

	/// <summary>
	/// Builds a setting from alternating key/value nodes, matching key names case-insensitively;
	/// unknown keys are ignored, and keys that are absent leave the DialogSetting defaults in
	/// place.
	/// </summary>
	private DialogBase.DialogSetting CreateDialogSetting(XmlNodeList nodeList)
	{
		DialogBase.DialogSetting dSetting = new DialogBase.DialogSetting();
		for (int i = 0; i < nodeList.Count; i += 2)
		{
			XmlNode node = nodeList[i];
			XmlNode node2 = nodeList[i + 1];

			string nodeName = node.Name;
			string node2Name = node2.Name;

			if (nodeName == "key"
			    && node.InnerText != null)
			{
				{
					DialogBase.BaseType basetype;
					DialogBase.TextPivot textPivot;
					DialogBase.ButtonLayoutType buttonType;
					int j;
					DialogBase.ButtonInfo buttonInfo;

					switch (node.InnerText.ToLower())
					{
						case "basetype":
							// An unknown enum name leaves the field unchanged and only logs.
							if (DialogContainer.TryParse<DialogBase.BaseType>(node2.InnerText, out basetype))
							{
								dSetting.baseType = basetype;
							}
							else
							{
								Debug.LogError(node2.InnerText + " is not a member of the DialogBase.BaseType enumeration.");
							}
							break;
						case "zindex":
							// For example, a zIndex key followed by a value of 300 sets zIndex to
							// 300; a non-numeric value throws.
							dSetting.zIndex = int.Parse(node2.InnerText);
							break;
						case "msgtitlekey":
							dSetting.titleKey = node2.InnerText;
							break;
						case "msgmainpivot":
							if (DialogContainer.TryParse<DialogBase.TextPivot>(node2.InnerText, out textPivot))
							{
								dSetting.textPivot = textPivot;
							}
							else
							{
								Debug.LogError(node2.InnerText + " is not a member of the DialogBase.TextPivot enumeration.");
							}
							break;
						case "msgmainkey":
							dSetting.textKey = node2.InnerText;
							break;
						case "specialprefabname":
							dSetting.specialPrefab = node2.InnerText;
							break;
						case "buttonlayouttype":
							if (DialogContainer.TryParse<DialogBase.ButtonLayoutType>(node2.InnerText, out buttonType))
							{
								dSetting.buttonLayoutType = buttonType;
							}
							else
							{
								Debug.LogError(node2.InnerText + " is not a member of the DialogBase.ButtonLayoutType enumeration.");
							}
							break;
						case "buttons":
							// Only dict children of the array become buttons, and they are
							// appended in document order; other children are skipped.
							if (node2Name == "array")
							{
								for (j = 0; j < node2.ChildNodes.Count; j++)
								{
									if (node2.ChildNodes[j].Name == "dict")
									{
										buttonInfo = this.CreateButtonInfo(node2.ChildNodes[j].ChildNodes);
										if (buttonInfo != null)
										{
											dSetting.buttonList.Add(buttonInfo);
										}
									}
								}
							}
							break;
					}
				}
			}
		}

		return dSetting;
	}
	/// <summary>
	/// Reads display, buttonType and objectName, matched case-insensitively, from one button dict
	/// into a ButtonInfo; other keys are ignored.
	/// </summary>
	private DialogBase.ButtonInfo CreateButtonInfo(XmlNodeList nodeList)
	{
		DialogBase.ButtonInfo info = new DialogBase.ButtonInfo();
		for (int i = 0; i < nodeList.Count; i += 2)
		{
			XmlNode node = nodeList[i];
			XmlNode node2 = nodeList[i + 1];

			string nodeName = node.Name;

			if (nodeName == "key"
			    && node.InnerText != null)
			{
				switch (node.InnerText.ToLower())
				{
					case "display":
						info.textKey = node2.InnerText;
						break;
					case "buttontype":
						DialogBase.ButtonType buttonType;
						if (DialogContainer.TryParse<DialogBase.ButtonType>(node2.InnerText, out buttonType))
						{
							info.type = buttonType;
						}
						else
						{
							Debug.LogError (node2.InnerText + " is not a member of the DialogBase.BaseType enumeration.");
						}
						break;
					case "objectname":
						info.name = node2.InnerText;
						break;
				}
			}
		}
		return info;
	}

	//////////////////////////////////////////////////

	public class LibInfo
	{
		/// <summary>
		/// Each field stays __default__ until its key is read from the XML.
		/// </summary>
		string auther;
		string libName;
		string updateDate;

		public LibInfo()
		{
			auther = "__default__";
			libName = "__default__";
			updateDate = "__default__";
		}

		public string Auther
		{
			get { return auther; }
			set { auther = value; }
		}
		public string LibName
		{
			get { return libName; }
			set { libName = value; }
		}
		public string UpdateDate
		{
			get { return updateDate; }
			set { updateDate = value; }
		}

	}//end class/LibInfo
}
