/*
 * Plugs an AISimpleDecisionTreeMoveEvaluator into the base selector's move searcher, and detaches
 * it from the searcher before base teardown.
 */
using UnityEngine;

namespace DRASANEX.ObnerixCore
{	
	public class AISimpleMoveSelector : AIBaseMoveSelector
	{
		public AISimpleMoveSelector(ObnerixCore currentState) : base(currentState)
		{
		    mAIMoveEvaluator = new AISimpleDecisionTreeMoveEvaluator(currentState);
			mMoveSearcher.SetMoveEvaluator(mAIMoveEvaluator);
		}
		
		public override void Destruct()
		{
			mMoveSearcher.SetMoveEvaluator(null);
		    mAIMoveEvaluator = null;
			base.Destruct();
		}		
	
	}
}
