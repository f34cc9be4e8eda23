/*
 * Fills one PvP opponent row from its OpponentInfo: nickname, level, ranking point with its unit
 * text, avatar and the first monster of the opponent's deck, with long presses wired to the item's
 * delegate.
 */
using UnityEngine;

using ObneRix.Event;

public class OpponentListItem : EventListItemBase
{
    private ObneRix.Event.PvP.OpponentInfo oppoInfo;

    private UILabel   labelRank            = null;
    private UILabel   labelRankingPoint    = null;
    private UILabel   labelRPUnit          = null;

    protected override void postAwakeItem()
    {
        // Labels are looked up by child path; the ranking point value and unit sit under
        // RankingPoint_node.
        labelRank = findComponent<UILabel>("rank");
        labelRankingPoint = findComponent<UILabel>("RankingPoint_node/rp_label");
        labelRPUnit = findComponent<UILabel>("RankingPoint_node/rp_unit");

        createButtonMessage<ImageButton>(gameObject, null, itemLongPressDelegate);
    }

    public ObneRix.Event.PvP.OpponentInfo Info
    {
        get
        {
            return getInfo<ObneRix.Event.PvP.OpponentInfo>();
        }
        set
        {
            setInfo<ObneRix.Event.PvP.OpponentInfo>(value);
        }
    }

    protected override void updateItemContents()
    {
        oppoInfo = getInfo<ObneRix.Event.PvP.OpponentInfo>();

        // With no info the row is left as it was.
        if (null == oppoInfo)
        {
            return;
        }

        setNameLabel(oppoInfo.nickname);
        setLabel(labelRank, oppoInfo.level.ToString());
        setLabel(labelRankingPoint, oppoInfo.rankingPoint.ToString());

        //"{0}pt"
        setLabel(labelRPUnit, TxtLib.getStringWithEnumWithKey(
            TxtLib.Lib.EventLib, "unitOfRankingPoint")
        );

        if (null != avatarFrame)
        {
            avatarFrame.AvatarId = (uint)oppoInfo.avatarId;
        }

        if (null != monsterFrame)
        {
            // Only deck1 is shown in the row.
            monsterFrame.Info = oppoInfo.deckInfo.deck1;
        }
    }
}
