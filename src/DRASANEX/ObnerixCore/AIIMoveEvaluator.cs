/*
 * AI move-evaluation contract: calibrate against a selected move path, evaluate lists of candidate
 * move paths, and report a message string.
 */
using System.Collections.Generic;

namespace DRASANEX.ObnerixCore
{
	public interface AIIMoveEvaluator
	{
		void Calibrate( List<DRASANEX.ObnerixAI.AIMovePath> movePathList, int recycleCount, int moveId, DRASANEX.ObnerixAI.AIMovePath selectedMove );
		void Evaluate( List<DRASANEX.ObnerixAI.AIMovePath> movePathList );
		string GetAIMessage();
	}
}
