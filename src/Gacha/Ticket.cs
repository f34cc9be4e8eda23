/*
 * Describes an exchange ticket and builds its display strings. The localized name is combined with
 * a count formatted in the ticket's unit, optionally wrapped in color tags. Rarity selects the
 * icon name from a table.
 */
using System;
using ObneRix;

namespace Gacha
{
	[Serializable]
	public class Ticket
	{
		public const uint COLOR = 0xFFCC88;

		// レアリティ(メダル表の添字: 1 ブロンズ, 2 シルバー ...)
		public enum Rarity
		{
			RARE = 2,
		}

		public int ticketId;
		public string nameId;
		public int rarity;
		public int stockCount; //交換枚数
		public ObneRix.DateTime startDate;
		public ObneRix.DateTime endDate;

		#region IconName

		private static readonly string[] GACHA_MEDAL_NAME_TABLE =
			{
				"",
				"icon_medal_bronze",
				"icon_medal_silver",
				"icon_medal_gold",
				"icon_medal_platinum",
				"icon_peace",
				"icon_ticket_silver",
				"icon_ticket_gold",
				"icon_ticket_platinum",
				"icon_ticket",
			};

		#endregion

		public string Name { get { return LocalizedData.GetText(710, nameId, false); } }
		public string IconName { get { return Ticket.GetMedalIconName(rarity); } }

		public string UnitFormat
		{
			get {
				string ticketKey = string.Format("TicketUnit_{0}", nameId);
				string defKey = "gachaTicketUnit";
				// Looks up a per-ticket unit key first and falls back to the shared default unit
				// key.
				string unit = TxtLib.getStringWithEnumWithKeyPriority(TxtLib.Lib.GachaMenuLib, ticketKey, defKey);
				// The unit is placed into the format string here, and callers fill in the count
				// later.
				string format = string.Format(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.GachaMenuLib, "gachaTicketUnitFormatWithUnit"), unit);
				return format;
			}
		}

		public string GetNameWithUnitCount(int count)
		{
			string name = Name;
			return string.Format("{0}{1}", name ?? string.Empty, string.Format(UnitFormat, count));
		}

		public string GetNameWithUnitCountWithColor(int count)
		{
			string name = Name;
			// COLOR is written as six hex digits, giving "[FFCC88]". The text then follows, and
			// "[FFFFFF]" resets the color to white.
			return string.Format("[{0:X6}]{1}{2}[FFFFFF]", COLOR, name ?? string.Empty, string.Format(UnitFormat, count));
		}

		public static string GetMedalIconName(int rarity)
		{
			// 不正な値の時はブロンズ
			if (rarity <= 0 || GACHA_MEDAL_NAME_TABLE.Length <= rarity)
			{
				// Any value outside 1 to 9 falls back to 1. Because of this, the empty entry at
				// index 0 is never returned.
				rarity = 1;
			}
			

			return GACHA_MEDAL_NAME_TABLE[rarity];
		}
	}
}
