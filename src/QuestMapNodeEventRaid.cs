/*
 * A raid event node that shows the number of available bosses on its badge while the event is in
 * session.
 */
using UnityEngine;

public class QuestMapNodeEventRaid : QuestMapNodeEvent
{
	private ObneRix.Event.Raid.RaidEventList raidEventList = null;

	public void SetRaidEvent(ObneRix.Event.EventInfo eInfo, ObneRix.Event.Raid.RaidEventList eList)
	{
		nodeInfo = eInfo;
		raidEventList = eList;

		// The badge and endBattleDate are updated only when both the badge and the list exist. If
		// the badge is missing, the end date is left unchanged.
		if (badge != null && raidEventList != null)
		{
			var num = raidEventList.GetAvailableBossNum();
			if (num > 0 && raidEventList.IsInSession)
			{
				badge.text = num.ToString();
				SetBadgeVisible(true);
			}
			else
			{
				SetBadgeVisible(false);
			}
			endBattleDate = raidEventList.endBattleDate;
		}
	}
}
