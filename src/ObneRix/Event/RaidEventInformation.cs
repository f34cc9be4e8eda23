/*
 * Supplies the raid event's information page. initialize reads the banner name, picture name and
 * per-index button data from the current raid event list, and the ranking subscene is given that
 * same list.
 */
using UnityEngine;
using static ObneRix.Event.Raid;

namespace ObneRix.Event {
	public class RaidEventInformation : EventInformationBase {

		private	string		bannerName		= null;
		private	string		pictureName		= null;
		private	ButtonInfo[] buttonInfo		= null;

		//----- override -----
		protected override string ImagePath {
			get { return "/banner_raid"; }
		}

		protected override string BannerName {
			get { return bannerName; }
		}

		protected override string PictureName {
			get { return pictureName; }
		}
		
		protected override void initialize() {
			RaidEventList	info		= Raid.GetRaidEventList();
			// With no event list, all three fields stay null, so getButtonInfo returns null for
			// every index.
			if( null != info ) {
				bannerName		= info.bannerEventPage;
				pictureName		= info.pictureInfo;
				buttonInfo		= info.buttonInfo;
			}
		}

		protected override EventRankingBase createRankingScene() {
			RaidEventList	info		= Raid.GetRaidEventList();
			RaidRanking		scene		= entrySubScene<RaidRanking>();
			scene.SetRaidEventList( info );

			return scene;
		}

		/// <summary>
		/// Returns null for a negative index or one at or past the array length; for example, index
		/// 2 on a two-entry array gives null.
		/// </summary>
		protected override ButtonInfo getButtonInfo( int buttonIdx ) {
			if( null == buttonInfo ) {
				return null;
			}
			if( (0 > buttonIdx) || ( buttonInfo.Length <= buttonIdx ) ) {
				return null;
			}

			return buttonInfo[ buttonIdx ];
		}
	}
}
