// Stand-in for the attribution SDK (com.adjust.sdk): accepts events and does nothing more.
namespace com.adjust.sdk
{
	public class AdjustEvent
	{
		public string eventToken;
		public double? revenue;
		public string currency;

		public AdjustEvent(string eventToken)
		{
			this.eventToken = eventToken;
		}

		public void setRevenue(double amount, string currency)
		{
			this.revenue = amount;
			this.currency = currency;
		}
	}

	public class Adjust
	{
		public static void trackEvent(AdjustEvent adjustEvent) { }
	}
}
