/*
 * Parses a plist-style XML document into a tree of nodes held by a single lazily created instance
 * of the subclass T. The static Clear, Initialize and InitializeWithPackFile entry points first
 * create that instance through TestCreateInstance, then load XML from a Resources path or from
 * text supplied by PackFileManager. Both loaders read the first child of the root element as
 * alternating key/value elements. Metadata keys fill TreeInfo, a "tree" entry merges into the
 * current tree and a "newtree" entry replaces it. CreateTree recursively builds TreeList levels,
 * and subclasses hook in through CreateTreeSub, TreeSubSetTreeType and TreeSubDefalutKey.
 */
using UnityEngine;
using System.Collections.Generic;											// List用
using System.Xml;											// XmlDocument用
using System;												// Enum用

/// <summary>
/// TreeにおけるBaseのコンテナ
/// </summary>
public abstract class BaseTreeContainer<T>
	where T : BaseTreeContainer<T>, new()
{
	/// <summary>
	/// 基本情報のデータ構造
	/// </summary>
	public class TreeInfo
	{
		private string		auther;
		private string		libName;
		private string		updateDate;
		private string		language;

		/// <summary>
		/// Every field starts as "__default__", so a value that ElementProcessing never sets stays
		/// visible as that placeholder.
		/// </summary>
		public TreeInfo()
		{
			auther		= "__default__";
			libName		= "__default__";
			updateDate	= "__default__";
			language	= "__default__";
		}

		public string					Auther {
			get {
				return auther;
			}
			set {
				auther = value;
			}
		}

		public string					LibName {
			get {
				return libName;
			}
			set {
				libName = value;
			}
		}

		public string					UpdateDate {
			get {
				return updateDate;
			}
			set {
				updateDate = value;
			}
		}

		public string					Language {
			get {
				return language;
			}
			set {
				language = value;
			}
		}
	}

	public class BaseTreeSub
	{
		/// <summary>
		/// キャラ名差分の際にバリエーション分けのキーとなる部分
		/// </summary>
		public string			id;

		/// <summary>
		/// Starts empty; when a node's dict has no id key, CreateTree copies subTitle into id, so
		/// it then also serves as the lookup key.
		/// </summary>
		public string			subTitle;

		/// <summary>
		/// 下に伸びるツリー
		/// </summary>
		public TreeList			subTree;

		/// <summary>
		/// A null id is what CreateTree tests to decide whether subTitle is used for lookup and
		/// becomes the key.
		/// </summary>
		public BaseTreeSub()
		{
			id					= null;
			subTitle			= string.Empty;
			subTree				= null;
		}
	}
	
	public class TreeList
	{
		/// <summary>
		/// Set by CreateTree to the list that holds the node owning this list; it stays null for
		/// the top-level list and Clear resets it.
		/// </summary>
		public TreeList					parent;
		/// <summary>
		/// subList keeps display order and subDict indexes the same node objects by id; CreateTree
		/// adds to and removes from both together, so they stay in step.
		/// </summary>
		public List<BaseTreeSub>		subList;
		public Dictionary<string, BaseTreeSub>		subDict;

		public TreeList()
		{
			parent				= null;
			subList				= new List<BaseTreeSub>();
			subDict				= new Dictionary<string, BaseTreeSub>();
		}

		/// <summary>
		/// List<>部分の長さ
		/// </summary>
		public int						Count {
			get {
				// Guards against a null list so Count returns 0 instead of throwing.
				return subList == null ? 0 : subList.Count;
			}
		}

		/// <summary>
		/// Empties both collections and detaches parent; subtrees reachable only through the
		/// removed nodes go with them.
		/// </summary>
		public void						Clear()
		{
			parent				= null;
			subList.Clear();
			subDict.Clear();
		}
	}

	/// <summary>
	/// テーブルを解析する
	/// </summary>
	protected TreeInfo							_treeInfo;

	/// <summary>
	/// テーブルを解析した内容が格納されている
	/// </summary>
	protected TreeList							_tree;

	/// <summary>
	/// databaseを保存しているファイルのバス
	/// </summary>
	protected string							_xmlPath					= string.Empty;
	/// <summary>
	/// databaseを保存しているファイルのバス
	/// </summary>
	protected string							_xmlPackName				= string.Empty;

	protected BaseTreeContainer()
	{
	}

	private static T		_container;

	public static T GetInstance()
	{
		// Returns null until Clear, Initialize or InitializeWithPackFile has run
		// TestCreateInstance.
		return _container;
	}

	public TreeInfo				GetTreeInfo()
	{
		// Reads the static singleton rather than this object, whereas _GetTreeInfo reads this
		// instance's own field.
		return _container == null ? null : _container._treeInfo;
	}

	public static TreeList				GetTree()
	{
		// Null before the instance exists, and still null after creation until a "tree" or
		// "newtree" entry has been parsed.
		return _container == null ? null : _container._tree;
	}

	

	protected abstract BaseTreeSub			CreateTreeSub();

	public string GetXMLPath() {
		return _xmlPath; 
	}

	public string GetXMLPackName() {
		return _xmlPackName;
	}

	public TreeInfo		_GetTreeInfo()
	{
		return _treeInfo;
	}

	public TreeList		_GetTree()
	{
		return _tree;
	}

	/// <summary>
	/// Cleanメソッドの中核
	/// </summary>
	protected void								ClearTree()
	{
		// _tree stays null until parsing meets a tree entry, so the guard lets Clear run before
		// any load.
		if( _tree != null ) {
			_tree.Clear();
		}
	}

	#region public
	public static void			Clear()
	{
		// Creating the instance first keeps _container from being null on the next line.
		TestCreateInstance();							// 無くてもOKだけど、、、
		_container.ClearTree();
	}

	public static void					Initialize()
	{
		TestCreateInstance();							// 無くてもOKだけど、、
		// Loads from _xmlPath, which the field initializer sets to string.Empty unless the
		// subclass assigns it.
		_container.LoadXml( _container._xmlPath );
	}

	/// <summary>
	/// Tree を PackFile から読み込みを行うとき
	/// </summary>
	public static void					InitializeWithPackFile()
	{
		TestCreateInstance();
		// Fetches the XML text by _xmlPackName; a null result returns early and leaves the current
		// tree and info unchanged.
		string text = Singleton<PackFileManager>.GetInstance().getXMLFromFileId( _container._xmlPackName );
		if( null == text ) {
			return;
		}
		_container.LoadXmlWithText( text );
	}

	/// <summary>
	/// Tree を XmlPath で読み込みを行うとき
	/// </summary>
	/// <param name="path"></param>
	public void					LoadXml( string path = null )
	{
		// A null argument falls back to the configured _xmlPath.
		if( null == path ) {
			path = _xmlPath;
		}

		// Info
		if( _treeInfo == null ) {
			// TreeInfo is created once and reused, so metadata from an earlier load stays until a
			// later file overwrites it.
			_treeInfo = new TreeInfo();
		}

		//load the source xml
		TextAsset textAsset = Resources.Load( path ) as TextAsset;

		XmlDocument xml = CommonUtility.newXmlDocument();
		if( null != textAsset )
		{
			// A parse error is logged and the load abandoned before any node is touched, keeping
			// the previous tree.
			try
			{
				xml.LoadXml( textAsset.text.ToString() );
			}
			catch( XmlException e )
			{
				Debug.LogError( e.ToString() );
				return;
			}
		}
		XmlElement root = xml.DocumentElement;

		XmlNodeList rootChildren = root.ChildNodes;

		// Only the first child of the root is read; in a plist that is the top-level dict, whose
		// children alternate key and value.
		XmlNodeList libChildren = rootChildren[ 0 ].ChildNodes;
		ElementProcessing( libChildren );
	}

	/// <summary>
	/// Tree を テキスト で読み込みを行うとき
	/// </summary>
	/// <param name="text"></param>
	public void					LoadXmlWithText( string text )
	{
		// Info
		if( _treeInfo == null )
		{
			_treeInfo = new TreeInfo();
		}

		XmlDocument xml = CommonUtility.newXmlDocument();
		if( null != text )
		{
			try
			{
				xml.LoadXml( text );
			}
			catch( XmlException e )
			{
				Debug.LogError( e.ToString() );
				return;
			}
		}
		XmlElement root = xml.DocumentElement;

		XmlNodeList rootChildren = root.ChildNodes;

		XmlNodeList libChildren = rootChildren[ 0 ].ChildNodes;
		ElementProcessing( libChildren );
	}
	#endregion

	#region protected
	protected bool						compareCaseString( string val1, string val2_Lower )
	{
		// Only val1 is lowercased, so the second argument must already be lowercase; "UpdateDate"
		// matches "updatedate", and a null on either side gives false.
		return val1 != null && val2_Lower != null && ( val1.ToLower() == val2_Lower );
	}

	/// <summary>
	/// ６項＝＞辞書
	/// </summary>
	private void						ElementProcessing( XmlNodeList nodeList )
	{
		// Steps by two: nodeList[index] is the key element and nodeList[index + 1] is its value
		// element.
		for( int index = 0; index < nodeList.Count; index = index + 2 )
		{
			XmlNode			currentNodeStart				= nodeList[ index ];
			XmlNode			currentNodeEnd					= nodeList[ index + 1 ];

			string			endNodeName						= currentNodeEnd.Name;

			// 文言ファイルの付加情報.
			if( compareCaseString( currentNodeStart.InnerText, "updatedate" ) )				// updatedate
			{
				// Here updatedate requires a <date> value. A mismatch in any metadata entry logs
				// and returns, skipping all later pairs while earlier ones stay applied.
				if( "date" != endNodeName )
				{
					Debug.LogError( "in XMLPlistContainer... updateDate is shit data." );
					return;
				}
				this._treeInfo.UpdateDate					= currentNodeEnd.InnerText;
			}
			else if( compareCaseString( currentNodeStart.InnerText, "author" ) )				// author
			{
				if( "string" != endNodeName )
				{
					Debug.LogError( "in XMLPlistContainer... auther is shit data." );
					return;
				}
				this._treeInfo.Auther						= currentNodeEnd.InnerText;
			}
			else if( compareCaseString( currentNodeStart.InnerText, "libname" ) )			// libname
			{
				if( "string" != endNodeName )
				{
					Debug.LogError( "in XMLPlistContainer... libName is shit data." );
					return;
				}
				this._treeInfo.LibName						= currentNodeEnd.InnerText;
			}
			else if( compareCaseString( currentNodeStart.InnerText, "language" ) )			// language
			{
				if( "string" != endNodeName )
				{
					Debug.LogError( "in XMLPlistContainer... language is shit data." );
					return;
				}
				this._treeInfo.Language						= currentNodeEnd.InnerText;
			}
			else if( compareCaseString( currentNodeStart.InnerText, "tree" ) )					// tree
			{
				// "tree" passes the current _tree so new entries merge into it; "newtree" at 357
				// builds a fresh list and drops the old one. A value that is not an array is
				// ignored.
				if( "array" == endNodeName )
				{
					this._tree								= CreateTree( currentNodeEnd.ChildNodes, this._tree );
				}
			}
			else if( compareCaseString( currentNodeStart.InnerText, "newtree" ) )				// newtree
			{
				if( "array" == endNodeName )
				{
					this._tree								= CreateTree( currentNodeEnd.ChildNodes );
				}
			}
		}
	}

	protected virtual void				TreeSubDefalutKey( BaseTreeSub baseTreeSub, string key, XmlNode valueNode ) { }
	protected virtual void				TreeSubSetTreeType( BaseTreeSub baseTreeSub ) { }

	private TreeList					CreateTree( XmlNodeList nodeList, TreeList treeList = null )
	{
		// A null list starts a new level; a passed list is edited in place, which is how merging
		// works.
		if( treeList == null ) {
			treeList = new TreeList();
		}

		for( int index = 0; index < nodeList.Count; index ++ )
		{
			// Only dict elements describe nodes; anything else in the array is skipped.
			if( nodeList[ index ].Name != "dict" )				// 辞書を処理するわけなので、それ以外はスキップ（こないはずだけど）
			{
				continue;
			}

			XmlNodeList			nodeList00				= nodeList[ index ].ChildNodes;

			// Starts from a fresh subclass node, which may be swapped for an existing node once an
			// id or subtitle matches.
			BaseTreeSub			baseTreeSub				= CreateTreeSub();
			bool				isDelete				= false;
			int					listIndex				= -1;

			// The dict's children are again key/value pairs; pairs whose first element is not
			// "key" are skipped.
			for( int i = 0; i < nodeList00.Count; i += 2 )
			{
				XmlNode keyNode		= nodeList00[ i ];
				XmlNode valueNode	= nodeList00[ i + 1 ];

				// versionの部分はスキップ
				string keyNode_Name		= keyNode.Name;
				if( keyNode_Name != "key" || keyNode.InnerText == null ) {
					continue;
				}

				string keyNode_InnerText	= keyNode.InnerText.ToLower();
				switch( keyNode_InnerText )										// innerText != null のこと前提
				{
					case "id":
						baseTreeSub.id				= valueNode.InnerText;
						// When the id already exists, later keys in this dict edit that existing
						// node in place. Keys that came before id were written into the discarded
						// fresh object, so only keys after id reach the existing node.
						if( treeList.subDict.ContainsKey( baseTreeSub.id ) ) {
							baseTreeSub				= treeList.subDict[ baseTreeSub.id ];
						}
						break;

					case "subtitle":
						baseTreeSub.subTitle		= valueNode.InnerText;
						// subTitle is used for lookup only while no id has been seen in this dict.
						if( null == baseTreeSub.id ) {
							if( treeList.subDict.ContainsKey( baseTreeSub.subTitle ) ) {
								baseTreeSub			= treeList.subDict[ baseTreeSub.subTitle ];
							}
						}
						break;

					case "tree":
						TreeSubSetTreeType( baseTreeSub );
						// "tree" merges into the node's existing subtree, while "newtree" at 423
						// replaces it; the type hook runs first in both cases.
						baseTreeSub.subTree			= CreateTree( valueNode.ChildNodes, baseTreeSub.subTree );
						// Links the child level back to the list that holds this node.
						baseTreeSub.subTree.parent	= treeList;
						break;

					case "newtree":
						TreeSubSetTreeType( baseTreeSub );
						baseTreeSub.subTree			= CreateTree( valueNode.ChildNodes );
						baseTreeSub.subTree.parent	= treeList;
						break;

					case "delete":
						isDelete					= true;
						break;

					case "index":
						// Text that does not parse becomes -1, which later means "append at the
						// end".
						if( !int.TryParse( valueNode.InnerText, out listIndex ) )
						{
							listIndex = -1;
						}
						break;

					default:																		// 現状はこないはずだけど、わかんねえからな
						// Unrecognised keys go, lowercased, to the subclass hook together with
						// their value element.
						TreeSubDefalutKey( baseTreeSub, keyNode_InnerText, valueNode );
						break;
				}
			}

			// With no id, subTitle becomes the key; a dict with neither is stored under
			// string.Empty, the constructor's subTitle.
			if( null == baseTreeSub.id ) {
				baseTreeSub.id		= baseTreeSub.subTitle;
			}

			if( isDelete )
			{
				// Deleting an unknown id does nothing. subList.Remove works by reference and finds
				// the node because the id match at 402 or 410 swapped in the stored object.
				if( treeList.subDict.ContainsKey( baseTreeSub.id ) )
				{
					treeList.subDict.Remove( baseTreeSub.id );
					treeList.subList.Remove( baseTreeSub );
				}
			}
			else
			{
				// An id that already exists is not added again; its edits were already made on the
				// stored object.
				if( !treeList.subDict.ContainsKey( baseTreeSub.id ) )
				{
					treeList.subDict.Add( baseTreeSub.id, baseTreeSub );
					// Accepts positions 0 through Count inclusive. With Count 3, index 3 inserts
					// at the end and index 5 falls back to Add.
					if( 0 <= listIndex && treeList.subList.Count >= listIndex )
					{
						treeList.subList.Insert( listIndex, baseTreeSub );
					}
					else
					{
						treeList.subList.Add( baseTreeSub );
					}
				}
			}
		}

		return treeList;
	}

	/// <summary>
	/// そのまんま
	/// </summary>
	public static bool TryParse<TEnum>( string value, out TEnum	type )
		where TEnum : struct
	{
		// Matches names exactly and case-sensitively, so numeric text such as "1" fails. On
		// failure, type is the first element of Enum.GetValues and the result is false.
		string[] names = Enum.GetNames( typeof( TEnum ) );

		if( names != null && !string.IsNullOrEmpty( Array.Find( names, ( name ) =>
		{
			return name == value;
		} ) ) )
		{
			type	= (TEnum)Enum.Parse( typeof( TEnum ), value );
			return true;
		}
		else
		{
			type	= (TEnum)Enum.GetValues( typeof( TEnum ) ).GetValue( 0 );
			return false;
		}
	}

	/// <summary>
	/// これもうわざわざstaticで外部から読まなくてもいいやつ
	/// </summary>
	protected static T	TestCreateInstance()
	{
		// Lazily creates the single T through its parameterless constructor; every later call
		// returns that same object.
		if( _container == null ) {
			_container = new T();
		}

		return _container;
	}
	#endregion
}
