/*
 * Supplies the PvP ranking API names and the event_id request parameter to the shared ranking
 * base; the id comes from SetPvPEventList, and a null list keeps the previous one.
 */
using static ObneRix.Event.PvP;

namespace ObneRix.Event {
	public class PvPRanking : EventRankingBase {
		private string eventId;

		public PvPRanking() {
		}

		protected override string ApiNameRankingAll {
			get { return "GetPvPAllRanking"; }
		}

		protected override string ApiNameRankingFriend {
			get { return "GetPvPFriendRanking"; }
		}

		protected override void setApiParam(PacketBase packet) {
			packet.SetParam("event_id", eventId);
		}

		public void SetPvPEventList(PvPEventList list) {
			if (list != null) {
				eventId = list.eventId;
			}
		}

	}	//class PvPRanking
}	//namespace ObneRix.Event
