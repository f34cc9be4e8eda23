/*
 * Adapts the generic tree container to the system menu, whose nodes carry a button string instead
 * of a window key.
 */
using System.Xml;
using System.Xml.Serialization;

public class SystemMenuContainer : BaseTreeContainer<SystemMenuContainer>
{
	////////////////////////////////////////////////////////////////////
	public SystemMenuContainer():base()
	{
	}

	/// <summary>
	/// Same reset sequence as the help container: set the paths on the TestCreateInstance object,
	/// then run Clear, Initialize and InitializeWithPackFile.
	/// </summary>
	public static void ClearInitialize(string path, string pathName)
	{//テストコード的なもの
		SystemMenuContainer tempInstance = BaseTreeContainer<SystemMenuContainer>.TestCreateInstance();
		tempInstance._xmlPath = path;
		tempInstance._xmlPackName = pathName;
		BaseTreeContainer<SystemMenuContainer>.Clear();
		BaseTreeContainer<SystemMenuContainer>.Initialize();
		BaseTreeContainer<SystemMenuContainer>.InitializeWithPackFile();
	}
	////////////////////////////////////////////////////////////////////
	protected override BaseTreeContainer<SystemMenuContainer>.BaseTreeSub CreateTreeSub()
	{
		return (new TreeSub());
	}

	protected override void TreeSubDefalutKey(BaseTreeContainer<SystemMenuContainer>.BaseTreeSub	baseTreeSub,
											  string										key,
											  XmlNode										valueNode)
	{
		// Only the button key is read, and other keys under a node are ignored here.
		TreeSub helpTreeSub = baseTreeSub as TreeSub;

		switch(key)
		{
			case "button":
				helpTreeSub.button 	= valueNode.InnerText;
				break;
		}
	}

	protected override void TreeSubSetTreeType(BaseTreeContainer<SystemMenuContainer>.BaseTreeSub	baseTreeSub)
	{
		TreeSub helpTreeSub = baseTreeSub as TreeSub;
		helpTreeSub.type = SubType.tree;
	}

	//////////////////////////////
	public class TreeSub :BaseTreeContainer<SystemMenuContainer>.BaseTreeSub
	{
		/// <summary>
		/// Nodes parsed from XML keep none until TreeSubSetTreeType marks them tree; only the
		/// two-argument constructor sets button.
		/// </summary>
		public SubType type;
		public string button;

		public TreeSub()
			: base()
		{
			this.type		= SubType.none;
			this.button		= string.Empty;
		}
		/// <summary>
		/// Builds a button leaf directly in code, with type button and the given title, without any
		/// XML.
		/// </summary>
		public TreeSub(string button, string subTitle)
			: base()
		{
			this.type		= SubType.button;
			this.button		= button;
			this.subTitle	= subTitle;
		}
	}
	public enum SubType
	{
		none,
		tree,
		button,
	}
}
