/*
 * Adapts the generic tree container to help menus. It creates help TreeSub nodes, records whether
 * a leaf opens a help window or a web page, and turns a window leaf into a HelpWindow whose
 * content is loaded from the help XML named by the leaf's key.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

public class HelpContainer : BaseTreeContainer<HelpContainer>
{
	/// <summary>
	/// Window data cached per key and created on first use; an entry is reused for the same key but
	/// reloaded on every call.
	/// </summary>
	private Dictionary<string, HelpWindowData> _helpDataDict;

	////////////////////////////////////////////////////////////////////
	public HelpContainer():base()
	{
		_xmlPath = "BundleFiles/HelpTree_default";
		_xmlPackName = "HelpTree_default";
	}

	/// <summary>
	/// Sets the path and pack name on the instance returned by TestCreateInstance, then runs Clear
	/// and both Initialize methods in that order.
	/// </summary>
	public static void ClearInitialize(string path, string pathName)
	{//テストコード的なもの
		HelpContainer tempInstance = BaseTreeContainer<HelpContainer>.TestCreateInstance();
		tempInstance._xmlPath = path;
		tempInstance._xmlPackName = pathName;
		BaseTreeContainer<HelpContainer>.Clear();
		BaseTreeContainer<HelpContainer>.Initialize();
		BaseTreeContainer<HelpContainer>.InitializeWithPackFile();
	}

	public HelpWindow CreateHelpWindow(HelpContainer.TreeSub treeSub, HelpWindow.OnFinished onOpenFinished, HelpWindow.OnFinished onCloseFinished, UnityEngine.Object exParam)
	{
		HelpWindowData hWindowData = null;

		if (_helpDataDict == null)
		{
			_helpDataDict = new Dictionary<string, HelpWindowData>();
		}
		if (_helpDataDict.ContainsKey(treeSub.key))
		{
			hWindowData = _helpDataDict[treeSub.key];
		}
		else
		{
			hWindowData = new HelpWindowData();
			_helpDataDict.Add(treeSub.key, hWindowData);
		}
		
		if (hWindowData != null)
		{

			// Title and content are refreshed on every call, so a cached entry follows the current
			// node and its XML.
			hWindowData.title = treeSub.subTitle;
			hWindowData.LoadXml( treeSub.key );
			
			return HelpWindow.CreateHelpWindow(hWindowData, onOpenFinished, onCloseFinished, exParam);
		}
		return null;
	}

	////////////////////////////////////////////////////////////////////

	protected override BaseTreeContainer<HelpContainer>.BaseTreeSub CreateTreeSub()
	{
		return (new TreeSub());
	}

	protected override void TreeSubDefalutKey(BaseTreeContainer<HelpContainer>.BaseTreeSub	baseTreeSub,
											  string										key,
											  XmlNode										valueNode)
	{
		TreeSub helpTreeSub = baseTreeSub as TreeSub;

		// For example, key window with value help/partition_1/window makes a window leaf whose key
		// is that path.
		switch(key)	//<key>partition_1</key>
					//<dict>
        //   			<key>window</key>
        //   			<string>help/partition_1/window</string>
       	//   			<key>title</key>
       	//   			<string>パーティション1</string>
      	//		</dict>
		{
			case "window":
				helpTreeSub.type	= SubType.window;
				helpTreeSub.key 	= valueNode.InnerText;
				break;
			case "web":
				helpTreeSub.type	= SubType.web;
				helpTreeSub.key 	= valueNode.InnerText;
				break;
		}
	}

	protected override void TreeSubSetTreeType(BaseTreeContainer<HelpContainer>.BaseTreeSub	baseTreeSub)
	{
		TreeSub helpTreeSub = baseTreeSub as TreeSub;
		// Sets the node's type to tree; otherwise it stays none until a window or web key sets it.
		helpTreeSub.type = SubType.tree;
	}

	//////////////////////////////
	public class TreeSub :BaseTreeContainer<HelpContainer>.BaseTreeSub
	{
		public SubType type;
		public string key;

		public TreeSub()
			: base()
		{
			this.type		= SubType.none;
			this.key		= string.Empty;
		}
	}
	public enum SubType
	{
		none,
		window,
		tree,
		web,
	}
}
