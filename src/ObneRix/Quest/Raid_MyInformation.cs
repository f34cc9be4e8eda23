/*
 * A window component that shows the player's raid points, rank and next score reward. awakeWindow
 * adds a UIPanel, and the Hide property toggles that panel's enabled flag. Height reads the
 * background sprite's vertical scale, which RaidTop uses for layout. SetInfo fills the number
 * labels from a RaidEventList and sets the caption labels from text keys built from the event
 * type.
 */
using UnityEngine;

namespace ObneRix.Quest
{
    /// <summary>
    /// ポイントとランキングを表示するウインドウ.
    /// </summary>
    public class Raid_MyInformation : PrefabWindowBase
    {
        /// <summary>
        /// パネル.
        /// </summary>
        private UIPanel panel = null;

        /// <summary>
        /// 表示/非表示.
        /// </summary>
        public override bool Hide
        {
            get
            {
                // Without a panel (before awakeWindow) the window counts as hidden, and setting
                // Hide does nothing.
                if (null != this.panel)
                {
                    return !this.panel.enabled;
                }
                else
                {
                    return true;
                }
            }

            set
            {
                if (null != this.panel)
                {
                    this.panel.enabled = !value;
                }
            }
        }
        
        /// <summary>
        /// 高さ.
        /// </summary>
        public float Height
        {
            get
            {
                // Height is the background sprite's y scale; it is 0 when no "background" widget
                // is found.
                UISlicedSprite background = this.getWidget<UISlicedSprite>("background");
                if (null != background)
                {
                    return background.transform.localScale.y;
                }
                return 0.0f;
            }
        }
        
        /// <summary>
        /// 現在のスコアと順位を設定する.
        /// </summary>
        /// <param name="rel">イベント一覧情報.</param>
        /// <param name="eventInfo">イベント情報.</param>
        public void SetInfo(ObneRix.Event.Raid.RaidEventList rel, global::ObneRix.Event.EventInfo eventInfo)
        {
            // A null list leaves every label as it was.
            if (null == rel)
            {
                return;
            }
            
            UILabel label = this.getWidget<UILabel>("count_score");
            Utility.SetLabelCommaSeparatedNumString(label, rel.subduePoint, 240);
            
            //// 順位
            label = this.getWidget<UILabel>("count_rank");
            TxtLib.Lib lib;
            string tag;
            string eventTypeStr = ( eventInfo != null )? eventInfo.getEventTypeString() : string.Empty;
            // The rank is shown only for ranking events; a ranking of 0 or less shows "-". The
            // rank caption key is built as "infoRank_" plus the event type string.
            if( eventInfo != null && eventInfo.isEventType_Ranking() ) {
                // 順位表示（イベントタイプランキングのみ）
                label.text = string.Format( TxtLib.getStringWithEnumWithKey(TxtLib.Lib.EventLib, "unitOfRank") ,
                    (rel.ranking > 0) ? Utility.MakeCommaSeparatedNumString(rel.ranking) : "-"
                );
                Utility.AdjustTextWidth(label, 150f);
                lib = TxtLib.Lib.EventLib;
                tag = "infoRank_" + eventTypeStr;
            }
            else {
                // 表示しない.
                label.text = string.Empty;
                // Non-ranking events get the SystemReserved "empty" key for the rank caption.
                lib = TxtLib.Lib.SystemReserved;
                tag = "empty";
            }

            label = this.getWidget<UILabel>("count_nextrewardscore");
            if (null != rel.scoreRewardInfo)
            {
                // The points still needed are needPoint - subduePoint, e.g. 5000 - 3200 shows
                // 1800.
                Utility.SetLabelCommaSeparatedNumString(label, rel.scoreRewardInfo.needPoint - rel.subduePoint, 240);
            }
            else
            {
                label.text = "-";
            }
            label = this.getWidget<UILabel>("count_nextreward");
            label.text = null != rel.scoreRewardInfo ? rel.scoreRewardInfo.GetRewardName() : "-"; 

            // With a null eventInfo the type string is empty, so the score and next-reward keys
            // become "infoNow_" and "infoNext_".
            TxtLib.OverwriteChildParam[] param = new TxtLib.OverwriteChildParam[]{
                new TxtLib.OverwriteChildParam("string_rank", lib, tag),
                new TxtLib.OverwriteChildParam("string_score", TxtLib.Lib.EventLib, "infoNow_" + eventTypeStr),
                new TxtLib.OverwriteChildParam("string_nextrewardscore", TxtLib.Lib.EventLib, "infoNext_" + eventTypeStr),
            };
            // Each named child gets its text only if it has a UILabel.
            TxtLib.overwriteChildText(this.gameObject, param,
                (go, text) => {
                    UILabel label_go = go.GetComponent<UILabel>();
                    if (null != label_go)
                    {
                        label_go.text = text;
                    }
                });
        }
        
        /// <summary>
        /// ウインドウ生成時に呼ばれる関数.
        /// </summary>
        protected override void awakeWindow()
        {
            // The layer is set to 8 before the panel is added; the panel is what Hide controls.
            this.gameObject.layer = 8;
            this.panel = this.gameObject.AddComponent<UIPanel>();
        }
        
        /// <summary>
        /// ウインドウ更新.
        /// </summary>
        protected override void updateWindow()
        {

        }
    }
}
