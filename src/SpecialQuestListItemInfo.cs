/*
 * Wraps a QuestData.Info as a special-quest list entry and exposes its fields with defaults when
 * no info is set. setItemInfoCallback runs InitQuestCondition, which asks UserQuestData for the
 * quest's end time and option string. That string is decoded into exParamDic, and BannerName and
 * the GetExParamValue methods read from that dictionary.
 */
using System;

/// <summary>
/// スペシャルクエストリスト情報
/// </summary>
public class SpecialQuestListItemInfo : EventListItemInfoBase<QuestData.Info>
{
    /// <summary>
    /// 拡張パラメータキー：バナー
    /// </summary>
    private const  string EX_PARAM_KEY_BANNER = "BANNER";

    /// <summary>
    /// クエスト終了日時
    /// </summary>
    private DateTime endDateTime = DateTime.MaxValue;

    /// <summary>
    /// 拡張パラメータディクショナリ
    /// </summary>
    private System.Collections.Generic.Dictionary<string, string> exParamDic = new System.Collections.Generic.Dictionary<string, string>();

    /// <summary>
    /// アイテム情報名を取得
    /// </summary>
    public override string InfoName
    {
        // Returns an empty string rather than null when no info is set, whereas QuestId returns
        // null.
        get { return (ItemInfo == null) ? string.Empty : ItemInfo.Name; }
    }

    /// <summary>
    /// クエストIDを取得
    /// </summary>
    public string QuestId
    {
        get { return (ItemInfo == null) ? null : ItemInfo.questId; }
    }

    /// <summary>
    /// クエスト終了日時を取得(ユーザデータサーバ基準/日時無し：DateTime.MaxValue)
    /// </summary>
    public DateTime EndDateTime
    {
        get { return endDateTime; }
    }

    /// <summary>
    /// クエストの表示順序を取得
    /// </summary>
    public int QuestOrder
    {
        get { return (ItemInfo == null) ? 0 : ItemInfo.questOrder; }
    }

    /// <summary>
    /// クエスト属性を取得
    /// </summary>
    public int Attribute
    {
        get { return (ItemInfo == null) ? 0 : ItemInfo.attribute; }
    }

    /// <summary>
    /// 最小難易度を取得
    /// </summary>
    public int MinDifficulty
    {
        get { return (ItemInfo == null) ? 0 : ItemInfo.minDifficulty; }
    }

    /// <summary>
    /// 最大難易度を取得
    /// </summary>
    public int MaxDifficulty
    {
        get { return (ItemInfo == null) ? 0 : ItemInfo.maxDifficulty; }
    }

    /// <summary>
    /// 協力クエストフラグを取得
    /// </summary>
    public bool IsCoop
    {
        get { return ((ItemInfo != null) && (ItemInfo.isCoop())); }
    }

    /// <summary>
    /// バナー名を取得する
    /// </summary>
    public string BannerName
    {
        get
        {
            string result = null;
            // Null when the option string has no BANNER key; getBannerList skips such items.
            GetExParamValue(EX_PARAM_KEY_BANNER, out result);
            return result;
        }
    }

    /// <summary>
    /// 拡張パラメータを取得する
    /// </summary>
    /// <param name="key">キー</param>
    /// <param name="value">値格納用</param>
    /// <returns>true：成功、false：失敗</returns>
    public bool GetExParamValue(string key, out string value)
    {
        // value is null on every false return, including a null or empty key.
        value = null;
        if (string.IsNullOrEmpty(key)) { return false; }
        return exParamDic.TryGetValue(key, out value);
    }

    /// <summary>
    /// 拡張パラメータをfloatで取得する
    /// </summary>
    /// <param name="key">キー</param>
    /// <param name="value">値格納用</param>
    /// <returns>true：成功、false：失敗</returns>
    public bool GetExParamValueFloat(string key, out float value)
    {
        value = 0.0f;
        string stringValue;
        if (!GetExParamValue(key, out stringValue)) { return false; }
        // Example: "1.5" gives true and 1.5. A missing key, or text that does not parse, gives
        // false and 0.
        return float.TryParse(stringValue, out value);
    }

    /// <summary>
    /// クエスト参照条件情報を構築する
    /// </summary>
    public void InitQuestCondition()
    {
        // Cleared first so an item without info ends up with no options. Otherwise the dictionary
        // is replaced by the decoded result.
        exParamDic.Clear();
        if (ItemInfo == null) { return; }
        string additionalParams;
        // The enable result is not used here. Only the end time and option string are taken from
        // the out parameters.
        UserQuestData.IsQuestEnable(ItemInfo.questId, out endDateTime, out additionalParams);
        exParamDic = CommonUtility.decodeGeneralStrOptionParam(additionalParams);
    }

    /// <summary>
    /// 情報設定最終処理
    /// </summary>
    override protected void setItemInfoCallback()
    {
        InitQuestCondition();
    }
}
