/*
 * A map node for an event. Its label text reads "nowEvent" or "prevEvent" depending on whether the
 * current adjusted UTC time is before endBattleDate. The key is combined with the event type
 * string. awakeNode builds a badge label and background from the "Badge" children and starts them
 * hidden.
 */
using ObneRix;
using ObneRix.Event;
using UnityEngine;

public class QuestMapNodeEvent : QuestMapNode
{
	protected DateTime endBattleDate = null;
	protected UILabel badge = null;
	protected UISlicedSprite background = null;

	public ObneRix.Event.EventInfo EventInfo
	{
		get { return GetNodeInfo<ObneRix.Event.EventInfo>(); }
	}

	// イベント終了時刻
	public DateTime EndBattleDate
	{
		get { return endBattleDate; }
		set { endBattleDate = value; }
	}

	public virtual string NodeLabelText
	{
		get
		{
			string eventTypeStr = EventInfo != null ? EventInfo.getEventTypeString() : string.Empty;
			string time;
			// A null end date counts as a past event.
			if (endBattleDate != null && DateTime.AdjustUtcNow < endBattleDate.Parse())
			{
				time = "nowEvent";
			}
			else
			{
				time= "prevEvent";
			}
			
			// The lookup is passed both the combined key, such as "nowEvent_" plus the type, and
			// the plain time key.
			return TxtLib.getStringWithEnumWithKeyPriority(TxtLib.Lib.QuestMenuLib, time + "_" + eventTypeStr, time);
		}
	}
	
	public void SetBadgeVisible(bool isVisible)
	{
		if (badge != null)
		{
			badge.enabled = isVisible;
		}
		if (background != null)
		{
			background.enabled = isVisible;
		}
	}

	// Unity
	protected override void awakeNode()
	{
		var badgeT = transform.Find("Badge/Label");
		if (badgeT != null)
		{
			badge = createLabel(badgeT.gameObject, string.Empty, UIWidget.Pivot.Center);
		}
		badgeT = transform.Find("Badge/Background");
		if (badgeT != null)
		{
			background = badgeT.gameObject.GetComponent<UISlicedSprite>();
		}

		SetBadgeVisible(false);
	}
}
