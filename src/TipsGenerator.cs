/*
 * Maps a player level to a range of tip indices and returns a random tip from TxtLib's TipsLib
 * table within that range. init must run first: it builds the resource path and fills the level
 * table from an XML text asset, one range per row, with each max capped at the TipsLib count.
 * GenerateTips reads level N from row N-1 and clamps levels above the row count to the last row.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class TipsGenerator
{
    private const string dirName = "BundleFiles";
    private const string fileName = "LevelTableForTips";

    private class lvRange
    {
        public lvRange(int min, int max)
        {
            max_num = max;
            min_num = min;
        }

        public string PrintMe()
        {
            return "min:" + min_num + " max:" + max_num;
        }
        public int max_num;
        public int min_num;
    }

    List<lvRange> _levelTable;
    private string path; 
    public TipsGenerator()
    {
        
    }

    public void init()
    {
        path = dirName + '/' + fileName;
        _levelTable = new List<lvRange>();
        ReadTableFile();           
    }

    public void CheckMyTable()
    {
        int i = 0;
        foreach (var j in _levelTable)
        {
            Debug.Log("checkMyTable:" + i + ":" + j.min_num + ":" + j.max_num);
            ++i;
        }

        for (int i1 = 0; i1 < _levelTable.Count; ++i1)
        {
            var k = _levelTable[i1];
            Debug.Log("printMe:" + i1 + ":" +  k.PrintMe());
            Debug.Log("asprops:" + i1 + ": min:" + k.min_num + " max: " + k.max_num);
        }
    }

    public string GenerateTips(uint level)
    {
         return GenerateTips((int)level);
    }

    public string GenerateTips(int level)
    {
        Debug.Log("input arg lv :" + level);
        if (level > _levelTable.Count)
        {
            level = _levelTable.Count;
        }
        // Levels are 1-based. For example, level 5 with 3 rows clamps to 3 and then reads row
        // index 2.
        level--;
        lvRange range = _levelTable[level];

        // The integer Random.Range excludes max_num, so a row of 10 to 20 yields indices 10 to 19.
        int randomIndex = Random.Range(range.min_num, range.max_num);
        return TxtLib.getTipsStringWithEnumWithKey(TxtLib.Lib.TipsLib, randomIndex);
    }

    private void ReadTableFile()
    {
        var textObj = Resources.Load(path) as TextAsset;
        XmlDocument doc = CommonUtility.newXmlDocument();
        if (textObj != null)
        {
            try
            {
                doc.LoadXml(textObj.text.ToString());
            }
            catch (XmlException e)
            {
                Debug.LogError(e.ToString());
                return;
            }
        }

        XmlElement root = doc.DocumentElement;
        XmlNodeList xmlNodeList = root.ChildNodes;        
        XmlNodeList xmlNodeList1 = xmlNodeList[0].ChildNodes;
        ElementProcessing(xmlNodeList1);



    }

    private void ElementProcessing(XmlNodeList nodeList)
    {
        // Steps two at a time and reads only odd-indexed nodes, so each element named tables must
        // follow another node. Any other name stops processing.
        for (int i = 0; i < nodeList.Count; i = i + 2)
        {
            XmlNode Child = nodeList[i + 1];
            string Id = Child.Name;
            switch(Id)
            {
                case "tables":
                    ReadTableData(Child.ChildNodes);
                    break;
                default:
                    Debug.LogError("table is shit data."); 
                    return;
            }
        }
    }

    void ReadTableData(XmlNodeList nodeList)
    {
        Debug.Log("Count : " + nodeList.Count);
        for (int loop = 0; loop < nodeList.Count; loop++)
        {
            XmlNode currNode = nodeList[loop];
            XmlNodeList nodeRow = currNode.ChildNodes;
            int min_num = System.Convert.ToInt32(nodeRow[0].InnerXml);
            int max_num = System.Convert.ToInt32(nodeRow[1].InnerXml);
            int countForTable = TxtLib.GetCountWith(TxtLib.Lib.TipsLib);
            // With 50 tips, a row of 40 to 60 becomes 40 to 50, which keeps the exclusive random
            // index below 50.
            max_num = max_num > countForTable ? countForTable : max_num;
            lvRange Range = new lvRange(min_num, max_num);
            _levelTable.Add(Range);
        }
    }
        
   

}
