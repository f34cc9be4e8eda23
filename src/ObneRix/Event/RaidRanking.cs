/*
 * Points the shared event ranking screen at raid data: the raid API names, the raid_id request
 * parameter, and the banner for each mode.
 */
namespace ObneRix.Event {
	public class RaidRanking : EventRankingBase {
		private string raidId;
		
		protected override string ApiNameRankingAll {
			get { return "GetRaidAllRanking"; }
		}

		protected override string ApiNameRankingFriend {
			get { return "GetRaidFriendRanking"; }
		}

		protected override void setApiParam(PacketBase packet) {
			packet.SetParam("raid_id", raidId);
		}

		public void SetRaidEventList(Raid.RaidEventList list) {
			// A null list keeps the previous raid id and banners.
			if(list != null) {
				raidId = list.raidId;
				modeInfo[(int)RankingMode.all_e].bannerName = list.bannerRankingAll;
				modeInfo[(int)RankingMode.friend_e].bannerName = list.bannerRankingFriend;
			}
		}
	}
}
