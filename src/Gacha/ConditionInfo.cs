/*
 * Decides whether a gacha is available at a given time and until when. The published start and end
 * dates bound it first. The weekday bit flags and a daily time window are then checked against the
 * current time shifted by timeOffsetMin. The earliest limit found becomes the returned end time,
 * moved back onto the unshifted clock.
 */
using System;
using LitJson;
using ObneRix;
using ObneRix.DataStream.ServerData;
using DateTime = System.DateTime;

namespace Gacha
{
    /// <summary>
    /// ガチャ出現条件
    /// </summary>
    [Serializable]
    public class ConditionInfo
    {
        public ObneRix.DateTime publishedStartDate;
        public ObneRix.DateTime publishedEndDate;
        public String startTimeInfo;
        public String endTimeInfo;
        public UInt32 flag;
        public Int32 timeOffsetMin;

        public String exParam;

     
    /// <summary>
    /// 指定日付での条件チェック
    /// </summary>
    public Boolean IsValidateCondition(DateTime nowDate, out DateTime outEndDate)
    {
        var validateEndDate = DateTime.MaxValue;
        outEndDate = DateTime.MaxValue;

        // 公開開始日
        if(publishedStartDate != null)
        {
            var date = publishedStartDate.Parse();
            if(nowDate < date) { return false; }
        }

        // 公開終了日
        if(publishedEndDate != null)
        {
            var date = publishedEndDate.Parse();
            if(date < nowDate) { return false; }
            validateEndDate = date.AddMinutes(timeOffsetMin);
        }

        // Every weekday and time-window check uses this shifted clock, not nowDate.
        var adjustedNow = nowDate.AddMinutes(timeOffsetMin);
        var dateOnly = adjustedNow.ToShortDateString();
        
        // 曜日フラグ
        if((this.flag & 0x7f) != 0)
        {
            // Bits 0 to 6 match DayOfWeek from Sunday as 0; for example, flag 6 allows Monday and
            // Tuesday only.
            if(((1 << (Int32)adjustedNow.DayOfWeek) & this.flag) == 0) { return false; }

            var s = adjustedNow;
            var e = dateOnly;
            // Moves forward while the following days are still allowed: with flag 6 on a Monday, e
            // reaches Tuesday and the loop stops at Wednesday.
            for (var i = 0; i < (Int32)DayOfWeek.Saturday + 1; i++)
            {
                e = s.ToShortDateString();
                s = s.AddDays(1);
                if (((1 << (Int32)s.DayOfWeek) & this.flag) == 0)
                {
                    break;
                }
            }

            // The date text was formatted with the current culture and is parsed with it again
            // here.
            var tmp = DateTime.Parse(e + " 23:59:59");
            if (validateEndDate > tmp) { validateEndDate = tmp; }
        }

        // 開始時間帯
        var nowStartTime = String.IsNullOrEmpty(this.startTimeInfo) ? DateTime.MinValue : DateTime.Parse(String.Format("{0} {1}", dateOnly, this.startTimeInfo));
        
        // 終了時間帯
        DateTime nowEndTime;
        if(!String.IsNullOrEmpty(this.endTimeInfo)) 
        {
            nowEndTime = DateTime.Parse(String.Format("{0} {1}", dateOnly, this.endTimeInfo));
            if(validateEndDate > nowEndTime) { validateEndDate = nowEndTime; }
        }
        else { nowEndTime = DateTime.MaxValue; }
        
        // 開始時間が終了時間帯より大きい場合は日付をまたぐ時間帯として扱う
        if(nowStartTime > nowEndTime)
        {
            // For a 22:00 to 02:00 window, 23:00 moves the end to 02:00 of the next day, while
            // 01:00 moves the start back to 22:00 of the previous day.
            if(adjustedNow >= nowStartTime)
            {
                nowEndTime = nowEndTime.AddDays(1);
                if(validateEndDate < DateTime.MaxValue) { validateEndDate = validateEndDate.AddDays(1); }
            }
            else
            {
                nowStartTime = nowStartTime.AddDays(-1);
            }
        }

        // 時間帯制限
        if(nowStartTime <= adjustedNow && nowEndTime > adjustedNow) 
        {
            // Subtracting the offset returns the end time to the caller's clock, so a published
            // end date comes back unchanged.
            outEndDate = validateEndDate < DateTime.MaxValue ? validateEndDate.AddMinutes(-timeOffsetMin) : DateTime.MaxValue;
            return true;
        }
        return false;
    }
    }
}
