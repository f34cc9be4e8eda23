using System;
using System.Runtime.Serialization;

namespace SystemDataDefine
{
	/// <summary>
	/// The state level that SystemData writes now.
	/// </summary>
	[Serializable()]
	public class State_v02424 : State_v01616
	{
		public bool _isCoopQuest = false;

		public State_v02424()
		{
			Initialize();
		}
		public State_v02424(SerializationInfo info, StreamingContext context) : base(info, context) {}
		/// <summary>
		/// Fields in the stream that this class does not know are skipped, so newer saves can still
		/// be read.
		/// </summary>
		protected override void unknownField(SerializationEntry entry) {}
		protected override void Initialize()
		{
			_isCoopQuest = false;
		}
	}
}
