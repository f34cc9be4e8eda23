/*
 * Returns tip strings from TxtLib's TipsAttrLib table, either at a random index from 0 to count
 * minus one, or at a given key.
 */
using UnityEngine;

public class TipsAttrGenerator
{
    public TipsAttrGenerator()
    {

    }

    public void init()
    {

    }

    public string GenerateTips()
    {
        int countForTable = TxtLib.GetCountWith(TxtLib.Lib.TipsAttrLib);
        int index = UnityEngine.Random.Range(0, countForTable);
        return TxtLib.getTipsStringWithEnumWithKey(TxtLib.Lib.TipsAttrLib, index);
    }

    public string GenerateTips(int key)
    {
        int countForTable = TxtLib.GetCountWith(TxtLib.Lib.TipsAttrLib);
        // Keys at or above the table count return an empty string.
        if (key >= countForTable)
        {
            return string.Empty;
        }
        return TxtLib.getTipsStringWithEnumWithKey(TxtLib.Lib.TipsAttrLib, key);
    }
}
