/*
 * Records in static state when an error last occurred and reports whether the current time is
 * still within a given number of seconds of it (600 by default); it reports false until the first
 * record.
 */
using System;

namespace ObneRix.Event {
public class EventErrorTimer {
	private static System.DateTime lastErrorTime = default(System.DateTime);
	private static bool initialized = false;

	public static bool checkValidIgnoreErrorTime(int validTimeSec=600) {
		if (!initialized) {
			return false;
		}
		TimeSpan timeSpan = (DateTime.AdjustUtcNow - lastErrorTime);

		if (validTimeSec > timeSpan.TotalSeconds){
			return true;
		}
		return false;
	}

	public static void updateValidIgnoreErrorTime() {
		initialized = true;
		lastErrorTime = DateTime.AdjustUtcNow;
	}
}
} // namespace ObneRix.Event {}
