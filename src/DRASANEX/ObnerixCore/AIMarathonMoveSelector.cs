namespace DRASANEX.ObnerixCore {
    public class AIMarathonMoveSelector : AIBaseMoveSelector {
        public AIMarathonMoveSelector(ObnerixCore currentState) : base(currentState) {
            mAIMoveEvaluator = new AIMarathonDecisionTreeMoveEvaluator(currentState);
            mMoveSearcher.SetMoveEvaluator(mAIMoveEvaluator);
        }

        /// <summary>
        /// The evaluator is detached while mMoveSearcher still exists; the base call then leaves
        /// mMoveSearcher set to null.
        /// </summary>
        public override void Destruct() {
            mMoveSearcher.SetMoveEvaluator(null);
            mAIMoveEvaluator = null;
            base.Destruct();
        }
    }
}
