/*
 * Serializable ticket record holding a name id and a numeric ticket id; nameId starts as an empty
 * string.
 */
using System;

namespace LoginBonusInfo
{
	[Serializable]
	public class Ticket
	{
		public string nameId;

		public int ticketId;

		public Ticket()
		{
			nameId = string.Empty;
		}
	}
}
