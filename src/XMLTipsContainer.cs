/*
 * A tips table: it handles the plist header like XMLPlistContainer, but its "lib" entry is an
 * array of strings stored by position and read by integer index. init sets up a list instead of
 * the base dictionary, and ReadTipsDatas appends each string and copies the list into the array
 * that Count and the indexer read.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

#region XMLTipsContainer
public class XMLTipsContainer : XMLPlistContainer {
    private List<string> tipsLib_List;
    private string[] tipsLib_Array;

    public int Count {
        get {
            return tipsLib_Array != null ? tipsLib_Array.Length : 0;
        }
    }

    public XMLTipsContainer()
        : base()
	{
    }

	public string this[ int num ] {
		get {
			// An index out of range, or a null entry, returns the number as text; with 2 entries,
			// num 2 gives "2".
			return tipsLib_Array != null && num >= 0 && tipsLib_Array.Length > num ? tipsLib_Array[ num ] ?? num.ToString() : num.ToString();
		}
	}

	/// <summary>
	/// The base dictionary is not created here, so TxtLib key lookups on this table report it as
	/// missing or return an empty string.
	/// </summary>
	public override void init() {
		libInfo = new LibInfo();
		tipsLib_List = new List<string>();
		tipsLib_Array = null;
	}

	/// <summary>
	/// Here "lib" must be an array, and pairs with any other key are ignored.
	/// </summary>
	public override void ElementProcessing( XmlNodeList nodeList ){
        for( int index = 0; index < nodeList.Count; index = index + 2 )
        {
            XmlNode currentNodeStart = nodeList[index];
            XmlNode currentNodeEnd = nodeList[index + 1];
            string endNodeName = currentNodeEnd.Name;

            // 文言ファイルの付加情報.
            if( compareCaseString( currentNodeStart.InnerText, "updatedate" ) )
            {
                if( "string" != endNodeName )
                {
                    Debug.LogError( "in XMLTipsContainer... updateDate is shit data." );
                    return;
                }
                this.libInfo.UpdateDate = currentNodeEnd.InnerText;
            }
            else if( compareCaseString( currentNodeStart.InnerText, "author" ) )
            {
                if( "string" != endNodeName )
                {
                    Debug.LogError( "in XMLTipsContainer... author is shit data." );
                    return;
                }
                this.libInfo.Author = currentNodeEnd.InnerText;
            }
            else if( compareCaseString( currentNodeStart.InnerText, "libname" ) )
            {
                if( "string" != endNodeName )
                {
                    Debug.LogError( "in XMLTipsContainer... libName is shit data." );
                    return;
                }
                this.libInfo.LibName = currentNodeEnd.InnerText;
            }
            else if( compareCaseString( currentNodeStart.InnerText, "language" ) )
            {
                if( "string" != endNodeName )
                {
                    Debug.LogError( "in XMLTipsContainer... language is shit data." );
                    return;
                }
                this.libInfo.Language = currentNodeEnd.InnerText;
            }
            // 配列追加クラス
            else if( compareCaseString( currentNodeStart.InnerText, "lib" ) )
            {
                if( "array" != endNodeName )
                {
                    Debug.LogError( "in XMLTipsContainer... language is shit data." );
                    return;
                }
                ReadTipsDatas( currentNodeEnd.ChildNodes );
            }
        }
	}

	private void ReadTipsDatas( XmlNodeList nodeList ){
        for( int index = 0; index < nodeList.Count; index++ ){
            var node = nodeList[ index ];
                string currentNodeStart = node.Name;
			if( "string" == currentNodeStart )
                {
                // Only <string> elements are stored, so indexes count strings alone; InnerXml
                // keeps any markup inside them.
                tipsLib_List.Add( node.InnerXml );
                }
            }

        // The array is rebuilt from the whole list after each lib array is read.
        tipsLib_Array = tipsLib_List.ToArray();
	}
}

/// <summary>
/// Tips生成の確認用
/// </summary>
public class _TestDriver : MonoBehaviour
{
	// Use this for initialization
	void Start()
	{
        // Loads every table, then logs the TipsGenerator output for each value from 1 to 999.
        TxtLib.init();

        TipsGenerator tips = new TipsGenerator();

        tips.init();
        for (int i = 1; i < 1000; i++)
        {

            Debug.Log(i + ":" + tips.GenerateTips(i));

        }
    }
	// Update is called once per frame
	void Update()
	{
	}
}
#endregion
