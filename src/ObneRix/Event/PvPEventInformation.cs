/*
 * Supplies the PvP variant of the event information screen: a fixed image path, plus the picture
 * name and button definitions copied from PvP's current event list in initialize.
 */
using UnityEngine;

namespace ObneRix.Event
{
    public class PvPEventInformation : EventInformationBase
    {
        protected override string ImagePath
        {
            get
            {
                return "/pvp/image";
            }
        }

        protected override string PictureName
        {
            get
            {
                return pictureName;
            }
        }

        private string bannerName;
        private string pictureName;
        private ButtonInfo[] buttonInfo = null;

        protected override void initialize()
        {
            PvP.PvPEventList info = PvP.GetPvPEventList();
            if (info != null)
            {
                pictureName = info.pictureInfo;
                buttonInfo = info.buttonInfo;
            }
        }

        /// <summary>
        /// Hands the ranking scene the same PvP list that initialize read from.
        /// </summary>
        protected override EventRankingBase createRankingScene()
        {
            PvP.PvPEventList info = PvP.GetPvPEventList();
            PvPRanking ret = entrySubScene<PvPRanking>();
            ret.SetPvPEventList(info);
            return ret;
        }

        /// <summary>
        /// Returns null when no list was loaded or the index is outside the array; e.g. index 2 of
        /// a two-button array gives null.
        /// </summary>
        protected override ButtonInfo getButtonInfo(int buttonIdx)
        {
            if (null == buttonInfo)
            {
                return null;
            }
            if (buttonIdx < 0 || buttonInfo.Length <= buttonIdx)
            {
                return null;
            }
            return buttonInfo[buttonIdx];
        }
    }
}
