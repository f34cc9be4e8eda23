/*
 * Fills one PvP arena row from its PvPArenaInfo, showing the arena name in white with a black
 * effect and the stamina it needs.
 */
using UnityEngine;

using ObneRix.Event;

public class PvPArenaListItem : EventListItemBase
{
    private ObneRix.Event.PvP.PvPArenaInfo arenaInfo;

    private UILabel   conditionLabel     = null;
    private UILabel   conditionNameLabel = null;
    private UILabel   staminaLabel       = null;

    protected override void postAwakeItem()
    {
        // Any label missing from the prefab stays null, and updateItemContents skips it.
        staminaLabel    = findComponent<UILabel>("stamina");
        conditionLabel  = findComponent<UILabel>("condition");
        conditionNameLabel = findComponent<UILabel>("conditionLabel");
    }

    public ObneRix.Event.PvP.PvPArenaInfo Info
    {
        get
        {
            return getInfo<ObneRix.Event.PvP.PvPArenaInfo>();
        }
        set
        {
            setInfo<ObneRix.Event.PvP.PvPArenaInfo>(value);
        }
    }

    protected override void updateItemContents()
    {
        // Re-read on each update; with no info the row keeps its previous text.
        arenaInfo = getInfo<ObneRix.Event.PvP.PvPArenaInfo>();

        if (null == arenaInfo)
        {
            return;
        }

        // Passes 496, written as 480 plus 16, to setNameLabel with the name; the colors are then
        // forced on the label.
        setNameLabel(arenaInfo.Name, 480f+16f);
        if(null != nameLabel)
        {
            nameLabel.color       = Color.white;
            nameLabel.effectColor = Color.black;
        }

        if (null != staminaLabel)
        {
            staminaLabel.text = arenaInfo.needStamina.ToString();
        }

        if(null != conditionLabel && null != conditionNameLabel)
        {
            string stageLabel = string.Empty;
            string difficulty = string.Empty;

            conditionNameLabel.text = stageLabel;
            conditionLabel.text = difficulty;
        }
    }
}
