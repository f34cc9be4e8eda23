using System;
using System.Runtime.Serialization;

namespace SystemDataDefine
{
	/// <summary>
	/// This is abstract, so it is read only as the base of a newer level.
	/// </summary>
	[Serializable()]
	public abstract class State_v055 : State_v054
	{
		public bool _noStartBattleResponse = false;

		public State_v055() {}
		public State_v055(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}
}
