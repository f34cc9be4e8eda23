/*
 * Plain serializable option fields. A new instance starts with sound, music, data sending, screen
 * cycle, flick release, notifications and assist on, and the rest off or 0.
 */
using System;

namespace SystemDataDefine
{
	/// <summary>
	/// Saved form of SystemData.OptionInfo, with the same defaults.
	/// </summary>
	[Serializable()]
	public class Option_v042
	{
		public bool enableSe = true;
		public bool enableBGM = true;
		public int modeTouch = 0;
		public int modeEffect = 0;
		public bool battleSpeed = false;
		public bool battleCamera = false;
		public bool sendBattleData = true;
		public bool screenCycle = true;
		public bool flickStackRelease = true;
		public bool notification = true;
		public bool cycleDirection = false;
		public bool beginnerAssist = true;
	}
}
