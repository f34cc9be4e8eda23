/*
 * Holds the content of one help window, loaded from a plist-style XML file named by a path under
 * the help folder. LoadXml tries the pack file manager first, falls back to Resources, and passes
 * the root's first child to ElementProcessing. ElementProcessing fills the HelpInfo metadata and
 * replaces listElement with the entries of the Help array, which CreateHelpElement builds.
 */
using System;
using System.IO; //File関連
using System.Xml;
using System.Xml.Serialization; //Xml関連
using System.Collections; //ArrayList
using System.Collections.Generic; //List
using UnityEngine;

public class HelpWindowData
{

	public static readonly string subDir          = "help";
	public static readonly string xmlFolderPath   = "BundleFiles/" + subDir  + "/";

	////////////////////////////////////////////////////////////////////

	public HelpInfo					helpInfo;	//XML自体のデータを大まかに分けてある。
	public string					title;
	public List<HelpElement>		listElement;

	////////////////////////////////////////////////////////////////////
	public HelpWindowData()
	{
		// Starts with one placeholder message element, so the window has content even when no XML
		// loads.
		helpInfo 		= new HelpInfo();
		title			= "title";
		listElement 	= new List<HelpElement>();
		listElement.Add(new HelpElement());
		listElement[0].type = ElementType.message;
		listElement[0].element = "text";
	}

	//ファイルを読み込み。
	public void LoadXml (string path)
	{
		//定型による確認
		if (helpInfo == null)
		{
			helpInfo = new HelpInfo();
		}

		// The pack lookup uses the id help/<path>; only when it returns null is the Resources copy
		// under BundleFiles/help/ loaded.
		string formatXml = Singleton<PackFileManager>.GetInstance().getXMLFromFileId(subDir + "/" + path);
		if (formatXml == null)
		{
			//Xmlファイルを読み込み
			TextAsset fXmlText = Resources.Load(xmlFolderPath + path) as TextAsset;
			if (null != fXmlText)
			{
				formatXml = fXmlText.text.ToString();
			}
		}

		XmlDocument fXmlDocument = CommonUtility.newXmlDocument();
		if (formatXml != null)
		{
			try
			{
				fXmlDocument.LoadXml (formatXml);
			}
			catch (System.Xml.XmlException error)
			{
				Debug.LogError (error.ToString ());
				return;
			}
		}

		//読み込んだデータを格納。
		XmlElement fRoot = fXmlDocument.DocumentElement;
		// When neither source yields text, the document stays empty, its root is null, and the
		// defaults from construction remain.
		if (fRoot == null)
		{
			return;
		}
		XmlNodeList fDicts = ((XmlNode)fRoot).ChildNodes;
		XmlNodeList fHelpInfoNodeList = fDicts [0].ChildNodes;
		ElementProcessing(fHelpInfoNodeList);
	}


	//////////////////////////////////////////////////////////////////
	private void ElementProcessing(XmlNodeList nodeList)
	{
		for (int i = 0; i < nodeList.Count; i += 2)
		{
			XmlNode node = nodeList[i];

			// A trailing key with no value element ends the loop.
			if(nodeList.Count <= i+1)
			{
				break;
			}
			XmlNode node2 = nodeList[i + 1];
			string node2Name = node2.Name;

			// Keys here are matched case-sensitively, so updatedate in lowercase would be ignored.
			if (node.InnerText == "updateDate")
			{
				// updateDate must be a date element; a value of any other type stops parsing and
				// leaves later keys unread.
				if (node2Name != "date")
				{
					Debug.LogError("in XMLPlistContainer... updateDate is shit data.");
					return ;
				}
				helpInfo.UpdateDate = node2.InnerText;		
			}
			else if (node.InnerText == "id")
			{
				if (node2Name != "string") 
				{
					Debug.LogError("in XMLPlistContainer... id is shit data.");
					return ;
				}
				helpInfo.Id = node2.InnerText;
			}
			else if (node.InnerText == "author")
			{
				if (node2Name != "string") 
				{
					Debug.LogError("in XMLPlistContainer... auther is shit data.");
					return ;
				}
				helpInfo.Auther = node2.InnerText;
			}
			else if (node.InnerText == "libName")
			{
				if (node2Name != "string")
				{
					Debug.LogError("in XMLPlistContainer... libName is shit data.");
					return ;
				}
				helpInfo.LibName = node2.InnerText;
			}
			else if (node.InnerText == "language")
			{
				if (node2Name != "string")
				{
					Debug.LogError("in XMLPlistContainer... language is shit data.");
					return ;
				}
				helpInfo.Language = node2.InnerText;
			}	

			else if (node.InnerText == "Help"
				  && node2Name == "array")
			{
		         	// The Help array replaces the whole list, placeholder included, even when it
		         	// holds no dict entries and so yields an empty list.
		         	listElement = CreateHelpElement(node2.ChildNodes);
			}
		}
	}

	//////////////////////////////////////////////////////////////////

	private List<HelpElement> CreateHelpElement(XmlNodeList nodeList)
	{	
		// Each dict child of the array becomes one element, and non-dict children are skipped.
		List<HelpElement> elementList = new List<HelpElement>();

        for (int i = 0; i < nodeList.Count;  i++) 
        {
			if( "dict" ==  nodeList[i].Name)
			{
				XmlNodeList childNodes = nodeList[i].ChildNodes;
				HelpElement helpEle = new HelpElement();
				
				for (int j = 0; j < childNodes.Count; j += 2)
				{
					XmlNode node = childNodes[j];
					XmlNode node2 = childNodes[j + 1];

					string nodeName = node.Name;
					string node2Name = node2.Name;
					
					if( "key" == nodeName )
					{
						// If a dict holds both message and image, the later one wins; for example,
						// an image key with value help/img1 gives type image and element
						// help/img1.
						switch (node.InnerText)
						{
							case "message":
								helpEle.type = ElementType.message;
								helpEle.element = node2.InnerText;
								break;
							case "image":
								helpEle.type = ElementType.image;			
								helpEle.element = node2.InnerText;
								break;
						}
					}

				}

				// A dict with neither key is still added, with type none and an empty element.
				elementList.Add( helpEle );
			}
		}

		return elementList;
	}

	//////////////////////////////////////////////////////////////////

	public class HelpInfo
	{
		/// <summary>
		/// Until read from the XML, id is empty and the other fields are __default__.
		/// </summary>
		private string id;
		private string auther;
		private string libName;
		private string updateDate;
		private string language;

		public HelpInfo()
		{
			id          = string.Empty;
			auther      = "__default__";
			libName     = "__default__";
			updateDate  = "__default__";
			language    = "__default__";
		}
	
		public string Id
		{
			get { return id; }
			set { id = value; }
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
		public string Language
		{
			get { return language; }
			set { language = value; }
		}
	}

	/// <summary>
	/// element holds the message text or image value from the XML, and type says which of the two
	/// it is.
	/// </summary>
	public class HelpElement
	{
		public ElementType type;
		public string element;

		public HelpElement()
		{
			type = ElementType.none;
			element = string.Empty;
		}
	}

	public enum ElementType
	{
		none = 0,
		message,
		image,
	}
	

}//end class/HelpWindowData
