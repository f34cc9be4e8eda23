/*
 * Shape of the JSON decoded from an EndTakeover reply, holding the returned gameuserId.
 */
using System;

public partial class EndTakeOver
{
	[Serializable]
	public class ResultEndTakeover
	{
		public string gameuserId;
	}
}
