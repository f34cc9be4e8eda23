/*
 * Fills the player's PvP information panel from the event's list data: ranking points, rank,
 * battle points and win/loss record in the count labels, plus caption texts chosen by the event
 * type's key suffix. A null list leaves the panel untouched.
 */
using static ObneRix.Event.PvP;
using UnityEngine;

namespace ObneRix.Event {
	public class PvP_Event_MyInformation : Event_MyInformation {

		public PvP_Event_MyInformation() {
		}

		public void SetInfo(PvPEventList pel, EventInfo eventInfo) {
			if(pel == null) {
				return;
			}

			UILabel label;

			// With no event info the suffix is empty, so every event-specific key ends in an
			// underscore.
			string chainName = (eventInfo == null) ? string.Empty : eventInfo.getEventTypeString();

			// 一覧用
			string unitOfRankingPoint = TxtLib.getStringWithEnumWithKeyPriority(TxtLib.Lib.EventLib, "unitOfRankingPoint_" + chainName, "unitOfRankingPoint");
			// 遊び方用
			string unitOfBattlePoint = TxtLib.getStringWithEnumWithKeyPriority(TxtLib.Lib.EventLib, "unitOfBattlePoint_" + chainName, "unitOfBattlePoint");

			label = getWidget<UILabel>(LabelName_CountTop);
			Utility.SetLabelCommaSeparatedNumString<long>(label, pel.rankingPoint, 240, unitOfRankingPoint);

			label = getWidget<UILabel>(LabelName_CountRank);

			TxtLib.Lib lib;
			string labelKey;
			// Rank is shown only for ranking-type events, and a rank of 0 or below prints a dash.
			if(eventInfo != null && eventInfo.isEventType_Ranking()) {
				label.text = string.Format(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.EventLib, "unitOfRank"),
										(pel.ranking <= 0) ? "-" : Utility.MakeCommaSeparatedNumString<int>(pel.ranking));
				Utility.AdjustTextWidth(label, 150.0f);

				lib       = TxtLib.Lib.EventLib;
				labelKey  = "infoRank_" + chainName;
			} else {
				// Other events clear the rank and point its caption at the reserved empty key.
				label.text  = string.Empty;

				lib      = TxtLib.Lib.SystemReserved;
				labelKey = "empty";
			}

			label = getWidget<UILabel>(LabelName_CountCenter);
			Utility.SetLabelCommaSeparatedNumString<long>(label, pel.battlePoint, 240, unitOfBattlePoint);

			label = getWidget<UILabel>(LabelName_CountBottom);
			// The record text gets total, wins and losses: 7 wins and 3 losses pass 10, 7, 3.
			label.text  = string.Format(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.EventLib, "battleRecord_PvP"),
										pel.winCount + pel.loseCount,
										pel.winCount,
										pel.loseCount);

			TxtLib.OverwriteChildParam[] args = new TxtLib.OverwriteChildParam[] {				
				new TxtLib.OverwriteChildParam(LabelName_StringRank, lib, labelKey),
				new TxtLib.OverwriteChildParam(LabelName_StringTop, TxtLib.Lib.EventLib, "infoRanking_" + chainName),
				new TxtLib.OverwriteChildParam(LabelName_StringCenter, TxtLib.Lib.EventLib, "infoBattle_" + chainName),
				new TxtLib.OverwriteChildParam(LabelName_StringBottom, TxtLib.Lib.EventLib, "infoRecord_" + chainName)
			};

			// Captions go through the callback, which writes the text only to children that have a
			// UILabel.
			TxtLib.overwriteChildText(gameObject, args, delegate(GameObject go, string text) {
									UILabel l = go.GetComponent<UILabel>();
									if(null != l) {
										l.text = text;
									}
								});

		}	//SetInfo()

	}	//class PvP_Event_MyInformation

}	//namespace ObneRix.Event
