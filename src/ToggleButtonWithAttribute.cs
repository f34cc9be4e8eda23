/*
 * Toggle button with up to four attribute icons, set one at a time by index.
 */
using UnityEngine;

public class ToggleButtonWithAttribute : ToggleButton
{
    /// 属性表示
    public UISprite attr1Spr;
    public UISprite attr2Spr;
    public UISprite attr3Spr;
    public UISprite attr4Spr;

    public void SetAttribute(int idx, uint attr)
    {
        // idx 0 to 3 picks attr1Spr to attr4Spr; any other index, or an unassigned sprite, changes
        // nothing. The sprite name comes from ObneRixAttr for the attribute value.
        switch (idx)
        {
            case 0:
                if (attr1Spr)
                {
                    attr1Spr.spriteName = ObneRixAttr.GetAttributeAIconSpriteName(attr);
                }
                break;
            case 1:
                if (attr2Spr)
                {
                    attr2Spr.spriteName = ObneRixAttr.GetAttributeAIconSpriteName(attr);
                }
                break;
            case 2:
                if (attr3Spr)
                {
                    attr3Spr.spriteName = ObneRixAttr.GetAttributeAIconSpriteName(attr);
                }
                break;
            case 3:
                if (attr4Spr)
                {
                    attr4Spr.spriteName = ObneRixAttr.GetAttributeAIconSpriteName(attr);
                }
                break;
        }

    }

}
