using System;
using System.Runtime.Serialization;

namespace SystemDataDefine
{
	/// <summary>
	/// The oldest saved state level; the newer levels derive from it.
	/// </summary>
	[Serializable()]
	public abstract class State_v053 : Lib.SerializationBase
	{
		public bool _newHaveMonster = false;
		public int _newHaveMonsterNum = 0;
		public bool _newDiscoveryMonster = false;
		public bool _newInformation = false;
		public bool _termsOfServiceAgree = false;

		public State_v053() {}
		public State_v053(SerializationInfo info, StreamingContext context) : base(info, context) {}
	}
}
