/*
 * Fills the raid player-info panel from a raid event list. It shows subdue points on top, the rank
 * for ranking events, the points left until the next score reward, and that reward's name. It then
 * swaps the caption labels to texts keyed by the event type.
 */
using UnityEngine;
using ObneRix;
using ObneRix.Event;

namespace ObneRix.Event {
	public class Raid_Event_MyInformation :Event_MyInformation {

		public Raid_Event_MyInformation():base() {
		}

		public void SetInfo(Raid.RaidEventList rel, EventInfo eventInfo) {
			// With no list, every label keeps its earlier text.
			if(rel == null) {
				return;
			}

			UILabel label;

			label = getWidget<UILabel>(LabelName_CountTop);
			Utility.SetLabelCommaSeparatedNumString(label, rel.subduePoint);

			label = getWidget<UILabel>(LabelName_CountRank);
			string eventTypeStr = (eventInfo == null) ? string.Empty : eventInfo.getEventTypeString();
			TxtLib.Lib rankLabelLib;
			string rankLabelKey;
			// Ranking events show "-" for a rank of 0 or less. Other events, or a null eventInfo,
			// blank the rank value and use the reserved "empty" caption.
			if(eventInfo != null && eventInfo.isEventType_Ranking()) {
				//[ランキング]は数値にはランキングの数値を表示する。ランク内がない場合は「-」.
				label.text = string.Format(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.EventLib, "unitOfRank"), (rel.ranking <= 0) ? "-" : Utility.MakeCommaSeparatedNumString(rel.ranking) );
				Utility.AdjustTextWidth(label, 150.0f);
				rankLabelLib = TxtLib.Lib.EventLib;
				rankLabelKey = "infoRank_" + eventTypeStr;
			} else {
				label.text = string.Empty;
				rankLabelLib = TxtLib.Lib.SystemReserved;
				rankLabelKey = "empty";
			}

			label = getWidget<UILabel>(LabelName_CountCenter);
			if(rel.scoreRewardInfo != null) {
				// Shows the points still needed: needPoint 5000 with 3200 subdued gives 1800
				// before formatting.
				Utility.SetLabelCommaSeparatedNumString(label, rel.scoreRewardInfo.needPoint - rel.subduePoint);
			} else {
				label.text = "-";	//表示する報酬がなければコメンタリー文字表示なし。
			}

			label = getWidget<UILabel>(LabelName_CountBottom);
			label.text = (rel.scoreRewardInfo == null) ? "-" : rel.scoreRewardInfo.GetRewardName();

			// Caption keys end with the event type string, as in "infoNow_" plus that string; with
			// no eventInfo the suffix is empty.
			TxtLib.OverwriteChildParam[] overwriteChildParams = new TxtLib.OverwriteChildParam[] 
			{ 
				new TxtLib.OverwriteChildParam( LabelName_StringRank, rankLabelLib, rankLabelKey ),
				new TxtLib.OverwriteChildParam( LabelName_StringTop, TxtLib.Lib.EventLib, "infoNow_" + eventTypeStr ), 
				new TxtLib.OverwriteChildParam( LabelName_StringCenter, TxtLib.Lib.EventLib, "infoNext_"  + eventTypeStr ) };

			TxtLib.overwriteChildText(this.gameObject, overwriteChildParams, delegate(GameObject go, string txt) {
					UILabel _label = go.GetComponent<UILabel>();
					if(null != _label) { 
						_label.text = txt; 
					}
				}
			);
		}
	}
}
