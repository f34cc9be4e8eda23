/*
 * Displays one quest row: the quest name, clear and new markers, a rotating campaign bonus line
 * and a countdown to the quest's end. AwakeItem finds child widgets by name and blanks them. The
 * owning list then fills the row through the QuestInfo, EndTime, CampaignInfo, cleared and isNew
 * setters. Each UpdateItem frame rewrites the campaign label from the current entry and moves to
 * the next entry once the display interval has passed. It also refreshes the remaining time once
 * an end time earlier than DateTime.MaxValue has been set.
 */
using UnityEngine;
using System.Collections.Generic;
using ObneRix;

using QuestLib = TxtLib.Lib;

public class QuestListItem : ListViewItem
{
    // キャンペーン情報紹介の表示間隔
    const float campaignDispTime = 1.0f;


    #region private members

    UISprite baseSpr;
    UILabel questName;
    UILabel eventInfo;
    UILabel remainTime;
    UISprite clearSpr;
    UISprite newSpr;

    QuestData.Info qInfo;
    /// <summary>
    /// MaxValue means no end time, so the remain label is only written after EndTime has been given
    /// an earlier value.
    /// </summary>
    System.DateTime questEndTime = System.DateTime.MaxValue;
    /// <summary>
    /// Stays null until CampaignInfo receives a non-null string, and while it is null the event
    /// label keeps its empty text.
    /// </summary>
    Campaign campaign;

    #endregion // private members


    #region MonoBehaviour methods

	protected override void AwakeItem()
    {
        createDragObject();
        
        // baseSpr is returned by VisibleWidget, and questName is written by the QuestInfo setter.
        baseSpr = this.findComponent<UISprite>("Background");
        questName = this.findComponent<UILabel>("Label");

        clearSpr = this.findComponent<UISprite>("clear");
        // Unlike the other optional children, clear is dereferenced here without a null check.
        clearSpr.enabled = false;

        newSpr = this.findComponent<UISprite>("new");
        // The new, event and remain children are optional, and every later use checks them for
        // null.
        if (newSpr != null)
        {
            newSpr.enabled = false;
        }

        eventInfo = this.findComponent<UILabel>("event");
        if (eventInfo != null)
        {
            eventInfo.text = string.Empty;
        }

        remainTime = this.findComponent<UILabel>("remain");
        if (remainTime != null)
        {
            remainTime.text = string.Empty;
        }
	}

    protected override void UpdateItem()
    {
        if (campaign != null && eventInfo != null)
        {
            // Only the entry at dispIndex is shown each frame, and each known key picks a
            // localized format whose {0} receives the multiplier.
            KeyValuePair<string, string> param = campaign.param[campaign.dispIndex];
            string prefix = string.Empty;
            string dispStr;
            float value;

            switch (param.Key)
            {
                case "DROP":
                    prefix = TxtLib.getStringWithEnumWithKey(QuestLib.QuestMenuLib, "campaignDropWithCoefficient");
                    // DROP values can carry several '&'-separated coefficients, and only the first
                    // one is displayed.
                    string[] coefs = param.Value.Split('&');
                    // Values are in hundredths, so "150" becomes 1.5 and "200" becomes 2.
                    value = float.Parse(coefs[0]) / 100;
                    break;
                case "STAMINA":
                    prefix = TxtLib.getStringWithEnumWithKey(QuestLib.QuestMenuLib, "campaignStaminaWithCoefficient");
                    value = float.Parse(param.Value) / 100;
                    break;
                case "MONEY":
                    prefix = TxtLib.getStringWithEnumWithKey(QuestLib.QuestMenuLib, "campaignCoinWithCoefficient");
                    value = float.Parse(param.Value) / 100;
                    break;
                case "EXP":
                    prefix = TxtLib.getStringWithEnumWithKey(QuestLib.QuestMenuLib, "campaignExpWithCoefficient");
                    value = float.Parse(param.Value) / 100;
                    break;
                default:
                    // Unknown keys show a placeholder format only in debug builds; otherwise the
                    // prefix stays empty and the label text becomes empty.
                    if (Debug.isDebugBuild) prefix = "unknown key {0}";
                    value = 0f;
                    break;
            }

            // Fractional values keep one decimal and whole values keep none, so 1.5 gives "1.5"
            // and 2 gives "2".
            dispStr = value%1 > 0f ? value.ToString("#0.#") : value.ToString("##");
            
            eventInfo.text = string.Format(prefix, dispStr);

            campaign.dispTime += Time.deltaTime;
            if (campaignDispTime <= campaign.dispTime)
            {
                // Subtracting instead of resetting to zero carries any overshoot into the next
                // interval, so an accumulated 1.02 leaves 0.02.
                campaign.dispTime -= 1f;
                // Wraps back to 0 after the last entry, so with three entries the index runs 0, 1,
                // 2, 0.
                campaign.dispIndex = (campaign.dispIndex + 1) % campaign.param.Length;
            }
        }

        // 残り時間
        if (remainTime != null && qInfo != null && System.DateTime.MaxValue > questEndTime)
        {
            remainTime.text = ConvertRemain(questEndTime);
        }
    }

	protected override void DestroyItem()
    { // override
	}

    #endregion // MonoBehaviour methods

    #region Public members

    /// <summary>
    /// Setting the value also copies Name into the label, and QuestListView.sortByOrder reads the
    /// value back through the getter.
    /// </summary>
    public QuestData.Info QuestInfo
    {
        get { return this.qInfo; }
        set
        { 
            this.qInfo = value;
            this.questName.text = this.qInfo.Name;
        }
    }

    public System.DateTime EndTime
    {
        set { this.questEndTime = value; }
    }

    /// <summary>
    /// Only a non-null string replaces the campaign and restarts rotation at the first entry; null
    /// leaves any existing campaign as it is.
    /// </summary>
    public string CampaignInfo
    {
        set
        {
            if (value != null)
            {
                this.campaign = new Campaign();
                this.campaign.param = ObneRix.Utility.DecodeStringParam(value);
                this.campaign.dispIndex = 0;
                this.campaign.dispTime = 0f;
            }
        }
    }

    public bool cleared
    {
        set
        {
            if (clearSpr != null)
            {
                clearSpr.enabled = value;
            }
        }
    }

    /// <summary>
    /// Turning the marker on also enables its TweenScale; turning it off hides the sprite but
    /// leaves the tween unchanged.
    /// </summary>
    public bool isNew
    {
        set
        {
            if (newSpr != null)
            {
                newSpr.enabled = value;
                if (value == true)
                {
                    TweenScale tween = newSpr.gameObject.GetComponent<TweenScale>();
                    tween.enabled = true;
                }
            }
        }
    }

    #endregion // Public members

    #region override methods

    public override UIWidget VisibleWidget
    {
        get { return this.baseSpr; }
    }

    #endregion // override methods


    #region private members

    /// <summary>
    /// Picks the coarsest nonzero unit: 2 days 5 hours gives the day format with 2, 3 h 20 min
    /// gives hours and minutes, and 45 min gives minutes only. A span under one minute, or a
    /// negative span once the end has passed, returns an empty string.
    /// </summary>
    private string ConvertRemain(System.DateTime endTime)
    {
        System.TimeSpan tSpan = endTime - DateTime.AdjustUtcNow;

        if (0 < tSpan.Days)
        {
            return string.Format(TxtLib.getStringWithEnumWithKey(QuestLib.QuestMenuLib, "timeRemainWithDay"), tSpan.Days);
        }

        if (0 < tSpan.Hours)
        {
            return string.Format(TxtLib.getStringWithEnumWithKey(QuestLib.QuestMenuLib, "timeRemainWithHourWithMinute"), tSpan.Hours, tSpan.Minutes);
        }

        if (0 < tSpan.Minutes)
        {
            return string.Format(TxtLib.getStringWithEnumWithKey(QuestLib.QuestMenuLib, "timeRemainWithMinute"), tSpan.Minutes);
        }

        return string.Empty;
    }

    #endregion private members


    #region inner class

    /// <summary>
    /// Rotation state holding the decoded key/value entries, the index currently shown and the
    /// seconds accumulated toward the next switch.
    /// </summary>
    private class Campaign
    {
        public KeyValuePair<string, string>[] param;
        public int dispIndex;
        public float dispTime;
    }

    #endregion // inner class
}
