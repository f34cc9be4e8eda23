/*
 * Adds co-op results to the end-of-battle request. apiSetParam builds a JSON object of the
 * overall, team and per-user results. It prefixes the object with its MD5 hash and a colon and
 * sends it as coop_play_info.
 */
using UnityEngine;

using System;
using System.Text;
using System.Collections.Generic;


//共闘クエストの、クエスト終了時バトル終了データ送信用
public class CoopEndBattle : QuestEndBattle
{
    public class EndParam : QuestEndBattle.Param
    {
        public CoopInfo coopInfo;

        public EndParam(int bid, CoopInfo ci)
                : base(bid)
        {
            coopInfo = ci;
        }
    }

    [Serializable]
    public class CoopInfo
    {
        public int result;
        public int teamResult;
        public KeyValuePair<string, int>[] userResult;
    }


    /// <summary>
    /// バトル終了データをパケットに追加
    /// </summary>
    protected override void apiSetParam(PacketBase p)
    {
        base.apiSetParam(p);

        EndParam param = this.getIO<EndParam>();
        // Without an EndParam or co-op data, only the base parameters are sent.
        CoopInfo coopInfo = (null == param) ? null : param.coopInfo;
        if (null == coopInfo)
        {
            return;
        }
        
        StringBuilder sb = new StringBuilder();

        sb.Append("{");

        sb.AppendFormat("\"result\":{0}", coopInfo.result);
        sb.AppendFormat(",\"teamResult\":{0}", coopInfo.teamResult);

        // The userResult key is left out entirely when the array is null or empty.
        if (null != coopInfo.userResult && 0 < coopInfo.userResult.Length)
        {
            sb.Append(",\"userResult\":[");
            int allLen = coopInfo.userResult.Length;
            for (int i = 0; i < allLen; i++)
            {
                KeyValuePair<string, int> uresult = coopInfo.userResult[i];
                // Each user becomes its own one-key object, with commas only between items;
                // ("a",1) and ("b",0) give [{"a":1},{"b":0}].
                sb.AppendFormat("{0}{1}",
                        makeUserResult(uresult.Key, uresult.Value),
                        (i >= (allLen-1) ? string.Empty : ","));
            }
            sb.Append("]");
        }

        sb.Append("}");

        string json = sb.ToString();
        // The hash covers exactly the UTF-8 bytes of the JSON text sent after the colon.
        string md5 = PluginInterface.CalcMD5(System.Text.Encoding.UTF8.GetBytes(json));
        string md5Json = md5 + ":" + json;
        p.SetParam("coop_play_info", md5Json);
        return;
    }

    private string makeUserResult(string gameuserId, int result)
    {
        // The doubled braces produce literal braces around the key and value.
        string ret = string.Format("{{\"{0}\":{1}}}", gameuserId, result);
        return ret;
    }
}
