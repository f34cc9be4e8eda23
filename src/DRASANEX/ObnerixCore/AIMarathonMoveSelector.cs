namespace DRASANEX.ObnerixCore {
    public class AIMarathonMoveSelector : AIBaseMoveSelector {
        public AIMarathonMoveSelector(ObnerixCore currentState) : base(currentState) {
            mAIMoveEvaluator = new AIMarathonDecisionTreeMoveEvaluator(currentState);
            mMoveSearcher.SetMoveEvaluator(mAIMoveEvaluator);
        }

        /// <summary>
        /// The base call runs first while mMoveSearcher still exists, and that call leaves
        /// mMoveSearcher set to null.
        /// </summary>
        public override void Destruct() {
            base.Destruct();
            mMoveSearcher.SetMoveEvaluator(null);
            mAIMoveEvaluator = null;
        }
    }
}
