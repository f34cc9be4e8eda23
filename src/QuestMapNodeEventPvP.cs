/*
 * A PvP event node. Until matching ends, its label shows the localized name of the stored event;
 * otherwise it uses the base label.
 */
using UnityEngine;
using ObneRix;
using ObneRix.Event;

public class QuestMapNodeEventPvP : QuestMapNodeEvent
{
	// 格納している直近のpvpEventList
	ObneRix.Event.PvP.PvPEventList pvpEventList = null;

	public override string NodeLabelText
	{
		get
		{
			// 終了後は名称を切り替えない
			if (endBattleDate != null &&
				DateTime.AdjustUtcNow >= endBattleDate.Parse())
			{
				return base.NodeLabelText;
			}

			// 終了前で直近情報を持っていればイベント名称、なければデフォルト名称（対戦）
			string eventName = (pvpEventList == null) ? null : LocalizedData.GetText(LocalizedData.Category.EventName, pvpEventList.eventId);
			// Without an event list, or without a localized name, the base label is used.
			return eventName ?? base.NodeLabelText;
		}
	}

	public void SetPvPEvent(EventInfo eInfo, ObneRix.Event.PvP.PvPEventList pvpList)
	{
		nodeInfo = eInfo;
		pvpEventList = pvpList;
		// A null list keeps the previous end date.
		if (pvpList != null)
		{
			endBattleDate = pvpList.matchingEndDate;
		}
	}
}
