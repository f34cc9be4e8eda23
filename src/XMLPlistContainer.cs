/*
 * Loads a plist-style XML text table into the lib dictionary, with metadata going into libInfo.
 * init creates both and must run before parsing: initWithPath calls it, while initWithText and
 * initWithTextAsset parse into whatever already exists. Parsing takes the first child of the root
 * element, walks its children as key/value pairs and recurses into a "lib" dict. The indexer
 * returns the key itself when it is absent.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

#region XML(Plist)用のクラス
public class XMLPlistContainer
{
    /// <summary>
    /// Set by initWithPath and initForUpdateWithURL, and used in node error logs.
    /// </summary>
    protected string targetPath;
    protected LibInfo libInfo;

    /// <summary>
    /// Null until init runs; TxtLib reads and writes it directly.
    /// </summary>
    public Dictionary<string, string> lib;

    public XMLPlistContainer()
    {

    }

    // Key-Value ペアを取得する
    public virtual string this[string key]
    {
        get
        {
            // A missing key returns the key, so an absent "btn_ok" reads as "btn_ok".
            return lib.ContainsKey(key) ? lib[key] : key;
        }
    }

    // ターゲットファイルの取得と設定
    public string targetFile
    {
        get { return this.targetPath; }
        set { this.targetPath = value; }
    }

    public virtual void init()
    {
        this.libInfo = new LibInfo();
        this.lib = new Dictionary<string, string>();
    }

    public virtual void initWithPath(string path, string language = "Japanese")
    {
        // init replaces the dictionary, so this reload drops earlier keys, unlike initWithText.
        init();
        targetPath = path;

        //load the source xml
        TextAsset textAsset = Resources.Load(path) as TextAsset;

        XmlDocument xml = CommonUtility.newXmlDocument();

        if (textAsset != null)
        {
            try
            {
                xml.LoadXml(textAsset.text.ToString());
            }
            catch (XmlException e)
            {
                Debug.LogError(e.ToString());
                return;
            }

        }
        XmlElement root = xml.DocumentElement;

        XmlNodeList rootChildren = root.ChildNodes;

        // The first child of the root is the plist's top-level dict.
        XmlNodeList libChildren = rootChildren[0].ChildNodes;
        ElementProcessing(libChildren);
    }

    public virtual void initWithTextAsset(TextAsset xmlFileString)
    {
        if (xmlFileString == null || xmlFileString.text == null)
        {
            return;
        }

        initWithText(xmlFileString.text.ToString());
    }

    /// <summary>
    /// Does not call init, so keys are merged into the current dictionary and libInfo.
    /// </summary>
    public virtual void initWithText(string text)
    {
        if (text == null)
        {
            return;
        }
        //load the source xml
        XmlDocument xml = CommonUtility.newXmlDocument();

        try
        {
            xml.LoadXml(text);
        }
        catch (XmlException e)
        {
            Debug.LogError(e.ToString());
            return;
        }
        XmlElement root = xml.DocumentElement;

        XmlNodeList rootChildren = root.ChildNodes;

        XmlNodeList libChildren = rootChildren[0].ChildNodes;
        ElementProcessing(libChildren);
    }

    public bool isUpdatedFile()
    {
        return false;
    }

    public void initForUpdateWithURL(string url)
    {
        // Resets the tables and records the URL without loading anything.
        init();
        targetPath = url;
    }

    protected bool compareCaseString(string val1, string val2_Lower)
    {
        // Only val1 is lowercased, so the second argument must already be lowercase.
        return val1 != null && val2_Lower != null && (val1.ToLower() == val2_Lower);
    }

    // 辞書の解析.
    public virtual void ElementProcessing(XmlNodeList nodeList)
    {
        // Steps by two over key/value element pairs.
        for (int index = 0; index < nodeList.Count; index = index + 2)
        {
            XmlNode currentNodeStart = nodeList[index];
            XmlNode currentNodeEnd = nodeList[index + 1];

            // XmlNodeList returns null past its end, so a trailing key without a value is logged
            // and skipped rather than throwing.
            if (null == currentNodeStart || null == currentNodeEnd)
            {
                Debug.LogError("Error XML Node Index[" + (this.targetPath ?? "(null)") + "]:" + index);
                continue;
            }

            string startNodeName = currentNodeStart.Name;
            string endNodeName = currentNodeEnd.Name;

            // 文言ファイルの付加情報.
            if (compareCaseString(currentNodeStart.InnerText, "updatedate"))
            {
                // A metadata entry whose value is not a string logs and returns, so later pairs,
                // including the lib dict, are not read.
                if (endNodeName != "string")
                {
                    Debug.LogError("in XMLPlistContainer... updateDate is shit data.");
                    return;
                }
                this.libInfo.UpdateDate = currentNodeEnd.InnerText;
            }
            else if (compareCaseString(currentNodeStart.InnerText, "author"))
            {
                if (endNodeName != "string")
                {
                    Debug.LogError("in XMLPlistContainer... author is shit data.: " + endNodeName);
                    return;
                }
                this.libInfo.Author = currentNodeEnd.InnerText;
            }
            else if (compareCaseString(currentNodeStart.InnerText, "libname"))
            {
                if (endNodeName != "string")
                {
                    Debug.LogError("in XMLPlistContainer... libName is shit data.: " + endNodeName);
                    return;
                }
                this.libInfo.LibName = currentNodeEnd.InnerText;
            }
            else if (compareCaseString(currentNodeStart.InnerText, "language"))
            {
                if (endNodeName != "string")
                {
                    Debug.LogError("in XMLPlistContainer... language is shit data.: " + endNodeName);
                    return;
                }
                this.libInfo.Language = currentNodeEnd.InnerText;
            }
            else if (compareCaseString(currentNodeStart.InnerText, "lib"))
            {
                if (endNodeName != "dict")
                {
                    Debug.LogError("in XMLPlistContainer... language is shit data.: " + endNodeName);
                    return;
                }

                // The nested dict is walked by this same loop, so its key/string pairs land in lib
                // and pairs of other types are ignored.
                ElementProcessing(currentNodeEnd.ChildNodes);
            }
            // 利用可能ならば辞書に登録する.
            else if (startNodeName == "key" && endNodeName == "string")
            {
                // InnerXml keeps markup and entity escapes as they are, for example "&amp;" stays
                // escaped. A repeated key overwrites the earlier value.
                lib[currentNodeStart.InnerXml] = currentNodeEnd.InnerXml;
            }

        }
    }
}
#endregion
