/*
 * Has no state; its constructor and Destruct do nothing.
 */
using DRASANEX.ObnerixAI;

namespace DRASANEX.ObnerixCore
{
	public class AIPlayerEvaluator
	{
		public AIPlayerEvaluator(ObnerixCore currentState)
		{
		}

		virtual public void Destruct()
		{
		}
	}
}
