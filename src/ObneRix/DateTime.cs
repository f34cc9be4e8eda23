/*
 * Represents a date as sent by the server, a date string with timezone fields, and keeps the
 * process-wide offset between the server and client clocks. ExitUpdate passes each server time to
 * ServerDate, which sets the offset; AdjustUtcNow then adds that offset to the client's UTC time.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;

namespace ObneRix
{
	[Serializable]
	public class DateTime
	{
		public string date;
		public string timezone ;
		public int timezone_type;

		public DateTime()
		{
		}

		public DateTime(DateTime src)
		{
			this.date = src.date;
			this.timezone = src.timezone;
			this.timezone_type = src.timezone_type;
		}

		static System.DateTime serverDateTime = System.DateTime.UtcNow;			// 最後にしたサーバー時刻
		static System.TimeSpan offset = System.TimeSpan.Zero;	// サーバー時刻とクライアント時刻がどれだけずれているか
		const int THRESHOLD_MIN = 2;								// サーバー時刻とのずれがTHRESHOLD_MIN未満なら合わせない	
		//=============================================
		/// <summary>
		/// 時間をDateTimeに変換
		/// </summary>
		public System.DateTime Parse()
		{	
			System.DateTime ret;
			// A null or unparsable date string gives the current client UTC time instead of an
			// exception.
			if (!System.DateTime.TryParse(date, out ret))
			{
				ret = DateTime.UtcNow;
			}
			return ret;
		}
		/// <summary>
		/// 指定日時をローカルタイムに変換
		/// </summary>
		public System.DateTime LocalTime()
		{	
			return Parse().ToLocalTime();
		}
		
		public static DateTime ServerDate
		{
			set
			{
				if (value == null)
				{
					return ;
				}
				serverDateTime = value.Parse();
				System.TimeSpan diff = serverDateTime - System.DateTime.UtcNow;
				// Differences under two minutes are ignored: a server time 90 seconds ahead keeps
				// the offset at zero, while one 5 minutes ahead sets it to +5 minutes, and one 5
				// minutes behind sets it to -5 minutes.
				if (System.Math.Abs(diff.TotalMinutes) < THRESHOLD_MIN)
				{
					offset = TimeSpan.Zero;	// サーバーとの時刻が近いならそのまま
				}
				else
				{
					offset = diff;
				}
			}
		}
		
		
		/// <summary>
		/// サーバー時刻に合わせた現在日時
		/// </summary>
		public static System.DateTime AdjustUtcNow
		{
			get
			{
				return System.DateTime.UtcNow + offset;
			}
		}
		
		/// <summary>
		/// 現在日時
		/// </summary>
		public static System.DateTime UtcNow
		{
			get
			{
				return System.DateTime.UtcNow;
			}
		}
		
		/// <summary>
		/// サーバー時刻とのオフセットを取得する
		/// </summary>
		public static TimeSpan ServerOffset
		{
			get
			{
				return offset;
			}
		}

		
		public static void EnterUpdate()
		{
		}
		
		public static void ExitUpdate(DateTime nowDate)
		{
			ServerDate = nowDate;
		}
		
		/// <summary>
		/// サーバー時刻補正を使うための初期化
		/// サーバー時刻渡しがないビルド向け
		/// </summary>
		public static void SaveLastDateTime()
		{
			// Stores the adjusted current time as serverDateTime without changing offset.
			serverDateTime = AdjustUtcNow;
		}
		
		// 指定時刻が期間内なら
		public static bool IsInSession(System.DateTime nowDate, DateTime startDate, DateTime endDate)
		{
			// Both bounds are inclusive here, unlike ProductDataDetail.IsInSession, and a null
			// bound leaves that side open.
			if (startDate != null && nowDate < startDate.Parse())
			{
				return false;
			}
			
			if (endDate != null && endDate.Parse() < nowDate)
			{
				return false;
			}
			
			return true;
		}

		/// <summary>
		/// 文字列化（送信用）
		/// </summary>
		public string ToJson()
		{
			System.Text.StringBuilder b = new System.Text.StringBuilder();
			b.Append("{");
			b.Append("\"date\":\"" + this.date + "\",");
			b.Append("\"timezone\":\"" + this.timezone + "\",");
			b.Append("\"timezone_type\":" + this.timezone_type);
			b.Append("}");
			return b.ToString();
		}
	};
}
