using System.Collections.Generic;
#pragma warning disable CS0219 // Some avoid to have unused private variables displayed
namespace DRASANEX.ObnerixCore
{
    /// <summary>
    /// Scores moves as a weighted sum of four player-style trees, with weights updated from the
    /// moves the player actually picks.
    /// </summary>
    public class AIMarathonDecisionTreeMoveEvaluator : AIBaseDecisionTreeMoveEvaluator {
        private enum eConstants {
            kAIParamTetriminoSurroundHalfBoxSizeX = 4,
            kAIParamTetriminoSurroundHalfBoxSizeY = 4,
            kQueueLength = 3,
            kVersion = 3,
        };

        private const float kPlayerPriorityThreshold = 0.0f;
        private const float kPlayerLowStackMinimum = 0.05f;
        private const float kProbabilityWeightNewCoef = 0.4f;
        private const float kProbabilityWeightPreviousCoef = 0.6f;

        // In order to have more easily debug able data, I made this one for what we need to check the mino
        // 'surrounding) area is passed on linear memory that way the decision tree will "Read" what is on
        // this linear memory. Consequently it is mandatory that the decision tree be perfectly aligned with
        // this linear memory space

        // read by decision tree to make decision
        private int[] mData = new int[(int)eGameDataPosition.kGameDataPositionCount];
        private enum eGameDataPosition {
            kGameDataPositionFirst = 0,

            kGameDataPositionEmpty = 0,

            kGameDataPositionHoldTetriminoId = 1,
            kGameDataPositionNextTetriminoIdFirst = 2,
            kGameDataPositionNextTetriminoIdLast = 4,

            kGameDataPositionMinoSurroundingsFirst = 5,
            /// <summary>
            /// The grid is 8 by 8 around the piece, so cells take indices 5 to 68.
            /// </summary>
            kGameDataPositionMinoSurroundingsLast = 5 + (((int)eConstants.kAIParamTetriminoSurroundHalfBoxSizeX * 2) * ((int)eConstants.kAIParamTetriminoSurroundHalfBoxSizeY * 2) - 1), // 5 + 8*8-1 = 68

            kGameDataPositionCount = 5 + ((int)eConstants.kAIParamTetriminoSurroundHalfBoxSizeX * 2 * (int)eConstants.kAIParamTetriminoSurroundHalfBoxSizeY * 2), // 69
        };


        // so each tetrimino and each ghost has his own set a decision trees holds in this vector
        private Dictionary<int, List<AIDecisionTree>> mDecisionTree = new Dictionary<int, List<AIDecisionTree>>((int)ePlayerTypes.kPlayerTypeCount);

        // Simple array to store the data type
        private enum ePlayerTypes {
            kPlayerLowStack = 0,
            kPlayerObnerix,
            kPlayerTspin,
            kPlayerZTstack,
            kPlayerTypeCount
        };

        // versus each player type we store a normalized probability
        private float[] mProbabilityOfPlayerType = new float[(int)ePlayerTypes.kPlayerTypeCount];


        private enum eMinoAIType {
            kEmptyId = 2,
            kFullId,
            kTetriminoId
        };
        public AIMarathonDecisionTreeMoveEvaluator(ObnerixCore currentState) : base(currentState) {
            // Init dynamically attributed variable
            ResetPlayerAPriori();


            // One tree per tetrimino and orientation context; TREECONTEXTINDEX must stay below
            // this count.
            int numTetriminos = 32;

            // Now load the needed decision trees
            mDecisionTree[(int)ePlayerTypes.kPlayerLowStack] = new List<AIDecisionTree>(numTetriminos);
            for (int iter = 0; iter < numTetriminos; iter++) {
                mDecisionTree[(int)ePlayerTypes.kPlayerLowStack].Add(new AIDecisionTree());
            }

            mDecisionTree[(int)ePlayerTypes.kPlayerObnerix] = new List<AIDecisionTree>(numTetriminos);
            for (int iter = 0; iter < numTetriminos; iter++) {
                mDecisionTree[(int)ePlayerTypes.kPlayerObnerix].Add(new AIDecisionTree());
            }

            mDecisionTree[(int)ePlayerTypes.kPlayerTspin] = new List<AIDecisionTree>(numTetriminos);
            for (int iter = 0; iter < numTetriminos; iter++) {
                mDecisionTree[(int)ePlayerTypes.kPlayerTspin].Add(new AIDecisionTree());
            }

            mDecisionTree[(int)ePlayerTypes.kPlayerZTstack] = new List<AIDecisionTree>(numTetriminos);
            for (int iter = 0; iter < numTetriminos; iter++) {
                mDecisionTree[(int)ePlayerTypes.kPlayerZTstack].Add(new AIDecisionTree());
            }

            LoadAllTrees(mDecisionTree[(int)ePlayerTypes.kPlayerLowStack], (GetFileDirectory() + "BEGIN/"));
            LoadAllTrees(mDecisionTree[(int)ePlayerTypes.kPlayerObnerix], (GetFileDirectory() + "OBNERIX/"));
            LoadAllTrees(mDecisionTree[(int)ePlayerTypes.kPlayerTspin], (GetFileDirectory() + "TSPIN/"));
            LoadAllTrees(mDecisionTree[(int)ePlayerTypes.kPlayerZTstack], (GetFileDirectory() + "ZTSTACK/"));
        }

        public override void Destruct() {
            if (null != mDecisionTree) {
                mDecisionTree[(int)ePlayerTypes.kPlayerLowStack].Clear();
                mDecisionTree[(int)ePlayerTypes.kPlayerLowStack] = null;
                mDecisionTree[(int)ePlayerTypes.kPlayerObnerix].Clear();
                mDecisionTree[(int)ePlayerTypes.kPlayerObnerix] = null;
                mDecisionTree[(int)ePlayerTypes.kPlayerTspin].Clear();
                mDecisionTree[(int)ePlayerTypes.kPlayerTspin] = null;
                mDecisionTree[(int)ePlayerTypes.kPlayerZTstack].Clear();
                mDecisionTree[(int)ePlayerTypes.kPlayerZTstack] = null;

                mDecisionTree = null;
            }
        }

        // compute the Normalized Probabilities with which to evaluate the State
        public override void Calibrate(List<ObnerixAI.AIMovePath> movePathList, int recycleCount, int moveId, ObnerixAI.AIMovePath move) {
            // this update the probability with which a player we finish is of each type
            base.Calibrate(movePathList, recycleCount, moveId, move);

            // Can't do anything if there is no more move to do
            if (Orientation.IsValid(move.mOrientation)) {
                // Compute the probabilities for the tetrimino used and generated
                Tetrimino tetrimino = mState.GetConstTetriminoManager().GetCurrentTetrimino(false);
                if (null == tetrimino) {
                    return;
                }
                TetriminoId.Type tetriType = mState.GetConstTetriminoManager().GetTetriminoType();
                SetGameData(tetriType, move);

                TetriminoId.Type oriTetriType = GetOverwrittenType(tetriType, move.mOrientation);
                Orientation.Type oriOrient = GetOverwrittenOrientation(tetriType, move.mOrientation);
                float[] aScoreOfEveryPlayer = new float[(int)ePlayerTypes.kPlayerTypeCount];

                for (int iter = 0; iter < (int)ePlayerTypes.kPlayerTypeCount; iter++) {
                    aScoreOfEveryPlayer[iter] = mDecisionTree[iter][TREECONTEXTINDEX(oriTetriType, oriOrient)].GetDataScore(GetData());
                }

                float sum = 0;
                for (int iter = 0; iter < (int)ePlayerTypes.kPlayerTypeCount; iter++) {
                    sum += aScoreOfEveryPlayer[iter];
                }
                // When every tree scores zero or less, all styles get equal scores so the division
                // below is defined.
                if (sum <= 0) {
                    sum = 1;
                    for (int iter = 0; iter < (int)ePlayerTypes.kPlayerTypeCount; iter++) {
                        aScoreOfEveryPlayer[iter] = sum / (float)ePlayerTypes.kPlayerTypeCount; // every choose is equiprobable
                    }
                }

                float[] aNormalizedProbability = new float[(int)ePlayerTypes.kPlayerTypeCount];
                for (int iter = 0; iter < (int)ePlayerTypes.kPlayerTypeCount; iter++) {
                    // The a priori weight of each style times its tree score, so a style with
                    // weight zero stays zero.
                    aNormalizedProbability[iter] = (aScoreOfEveryPlayer[iter] * mProbabilityOfPlayerType[iter]) / sum;
                }

                float th_sum = 0;
                for (int iter = 0; iter < (int)ePlayerTypes.kPlayerTypeCount; iter++) {
                    th_sum += aNormalizedProbability[iter];
                }

                // Each style's share is raised to its minimum by adding inc to it and to the
                // total; at threshold zero only the low-stack minimum of 0.05 can take effect.
                if (th_sum > 0) {
                    // we do no want any threshold less than 0
                    // and we also what the Taspin and ZTstack to have a constant minimum probability
                    // so we assume the worst, if it happens to be true nothing is lost
                    float th_value = aNormalizedProbability[(int)ePlayerTypes.kPlayerZTstack] / th_sum;
                    if (th_value < kPlayerPriorityThreshold) {
                        float inc = (kPlayerPriorityThreshold * th_sum - aNormalizedProbability[(int)ePlayerTypes.kPlayerZTstack]) /
                                    (1.0f - kPlayerPriorityThreshold);
                        aNormalizedProbability[(int)ePlayerTypes.kPlayerZTstack] += inc;
                        th_sum += inc;
                    }
                    th_value = aNormalizedProbability[(int)ePlayerTypes.kPlayerTspin] / th_sum;
                    if (th_value < kPlayerPriorityThreshold) {
                        float inc = (kPlayerPriorityThreshold * th_sum - aNormalizedProbability[(int)ePlayerTypes.kPlayerTspin]) /
                                    (1.0f - kPlayerPriorityThreshold);
                        aNormalizedProbability[(int)ePlayerTypes.kPlayerTspin] += inc;
                        th_sum += inc;
                    }
                    th_value = aNormalizedProbability[(int)ePlayerTypes.kPlayerObnerix] / th_sum;
                    if (th_value < kPlayerPriorityThreshold) {
                        float inc = (kPlayerPriorityThreshold * th_sum - aNormalizedProbability[(int)ePlayerTypes.kPlayerObnerix]) /
                                    (1.0f - kPlayerPriorityThreshold);
                        aNormalizedProbability[(int)ePlayerTypes.kPlayerObnerix] += inc;
                        th_sum += inc;
                    }
                    th_value = aNormalizedProbability[(int)ePlayerTypes.kPlayerLowStack] / th_sum;
                    if (th_value < kPlayerLowStackMinimum) {
                        float inc = (kPlayerLowStackMinimum * th_sum - aNormalizedProbability[(int)ePlayerTypes.kPlayerLowStack]) /
                                    (1.0f - kPlayerLowStackMinimum);
                        aNormalizedProbability[(int)ePlayerTypes.kPlayerLowStack] += inc;
                        th_sum += inc;
                    }

                    for (int iter = 0; iter < (int)ePlayerTypes.kPlayerTypeCount; iter++) {
                        aNormalizedProbability[iter] = aNormalizedProbability[iter] / th_sum;
                    }

                    for (int iter = 0; iter < (int)ePlayerTypes.kPlayerTypeCount; iter++) {
                        // Exponential smoothing: 0.4 of the new estimate plus 0.6 of the old, so
                        // weights summing to one still sum to one.
                        mProbabilityOfPlayerType[iter] = kProbabilityWeightNewCoef * aNormalizedProbability[iter] + kProbabilityWeightPreviousCoef * mProbabilityOfPlayerType[iter];
                    }
                }
                else {
                    // With no usable evidence the weights fall back to the priors.
                    ResetPlayerAPriori();
                }
            }
        }

        public override string GetAIMessage() {
            return string.Empty;
        }

        protected override string GetFileDirectory() {
            return "EngineData/AI/";
        }

        // This function gets the data required to make decision
        // in an order and using the encoding defined in eMinoAIType by looking
        // at the state of the board prior to the tetriminoi moving
        protected override void SetGameData(TetriminoId.Type type, ObnerixAI.AIMovePath move) {
            // Mirror pieces are mapped onto their partners, so one set of trees serves both sides
            // of a mirrored shape.
            bool bFlip = IsFlipHorizontally(type, move.mOrientation);

            // first take hold, curent, queue
            int pos = (int)eGameDataPosition.kGameDataPositionEmpty;
            GetData()[pos++] = 0;// emptyid; // default hold id

            // with AI there is always a choose made regard of the hold so holdId != empty
            if (TetriminoId.IsValid(mState.GetConstTetriminoManager().GetTetriminoType())) {
                TetriminoId.Type holdId = mState.GetHold().GetTetriminoType();
                if (bFlip) {
                    switch (holdId) {
                        case TetriminoId.Type.typeZ: {
                            holdId = TetriminoId.Type.typeS;
                            break;
                        }
                        case TetriminoId.Type.typeS: {
                            holdId = TetriminoId.Type.typeZ;
                            break;
                        }
                        case TetriminoId.Type.typeJ: {
                            holdId = TetriminoId.Type.typeL;
                            break;
                        }
                        case TetriminoId.Type.typeL: {
                            holdId = TetriminoId.Type.typeJ;
                            break;
                        }
                        default: {
                            break;
                        }
                    }
                }

                // Setting because we skipped the basic AIParamMinoMap.EmptyID.kEmptyID which == 0
                // therefore we need to shift to get 1 for AIParamMinoMap.EmptyID.kEmptyID
                GetData()[pos++] = (int)holdId + 3;
                // iterate on queeu
                QueueIterator<sTetriminoInfo> iter = TetriminoQueue.NewIterator(mState.GetQueue());
                for (int iter2 = 0; iter2 < (int)eConstants.kQueueLength; iter2++) {
                    // A queue shorter than three fills the remaining slots with the shifted
                    // invalid type.
                    TetriminoId.Type nextId = !iter.HasNext() ? TetriminoId.Type.typeInvalid : iter.GetNext().tetriminoType;
                    if (bFlip) {
                        switch (nextId) {
                            case TetriminoId.Type.typeZ: {
                                nextId = TetriminoId.Type.typeS;
                                break;
                            }
                            case TetriminoId.Type.typeS: {
                                nextId = TetriminoId.Type.typeZ;
                                break;
                            }
                            case TetriminoId.Type.typeJ: {
                                nextId = TetriminoId.Type.typeL;
                                break;
                            }
                            case TetriminoId.Type.typeL: {
                                nextId = TetriminoId.Type.typeJ;
                                break;
                            }
                            default: {
                                break;
                            }
                        }
                    }

                    // Setting because we skipped the basic AIParamMinoMap.EmptyID.kEmptyID which == 0
                    // therefore we need to shift to get 1 for AIParamMinoMap.EmptyID.kEmptyID
                    GetData()[pos++] = (int)nextId + 3;
                }
                iter = null;

                // Iterate on the powers of kAIParamTetriminoSurroundHalfBoxSizeX and kAIParamTetriminoSurroundHalfBoxSizeY on 1st playfield extent
                int massCenterX = GetMassCenterFloorX(move);
                int massCenterY = GetMassCenterFloorY(move);

                // Rows run from 4 down to -3 and columns from -3 to 4, giving 64 cells in the
                // fixed order the trees expect.
                for (int iter3 = (int)eConstants.kAIParamTetriminoSurroundHalfBoxSizeY;
                     iter3 > -(int)eConstants.kAIParamTetriminoSurroundHalfBoxSizeY; iter3--) {
                    for (int iter4 = -(int)eConstants.kAIParamTetriminoSurroundHalfBoxSizeX + 1;
                         iter4 <= (int)eConstants.kAIParamTetriminoSurroundHalfBoxSizeX; iter4++) {
                        // flip horizontal this code, work in a different way but use same decision trees
                        int k = !bFlip ? iter4 : 1 - iter4;

                        bool isCurrentTetrimino = false;
                        for (Tetrimino.MinoID mino = Tetrimino.MinoID.minoIDRoot; mino < Tetrimino.MinoID.minoIDMax; mino++) {
                            var x = new int[] { 0, 0 };
                            mState.GetConstTetriminoManager().GetCurrentTetrimino(false).GetPatternOffset(move.mOrientation, mino, x);
                            if (((massCenterX + k) == (move.mPositionColumn + x[0])) && ((massCenterY + iter3) == (move.mPositionRow + x[1]))) {
                                isCurrentTetrimino = true;
                            }
                        }

                        // first check is we've reach a tetrimino (of course logic of !bFlip is reversed)
                        if (isCurrentTetrimino) {
                            GetData()[pos++] = (int)eMinoAIType.kTetriminoId;
                        }
                        else {
                            // next we check that mino is visible in the stack (so visible empty mino corresponding to playfield minos with EmptyState IsVisible()==true)
                            if (!mState.GetConstMatrix().IsCellVisible((massCenterX + k), (massCenterY + iter3))) {
                                GetData()[pos++] = (int)eMinoAIType.kFullId; // even playfields extent minos are full for us, because we can't have any Tetrimino there
                            }
                            else {
                                GetData()[pos++] = (int)eMinoAIType.kEmptyId; // we have a PF (non hidden) empty mino
                            }
                        }
                    }
                }
            }
        }

        protected override int[] GetData() {
            return mData;
        }

        protected override int GetDataSize() {
            return mData.Length;
        }

        protected override void EvaluateMove(ObnerixAI.AIMovePath move, Tetrimino tetrimino) {
            TetriminoId.Type tetriType = mState.GetConstTetriminoManager().GetTetriminoType();
            SetGameData(tetriType, move);

            TetriminoId.Type oriTetriType = GetOverwrittenType(tetriType, move.mOrientation);
            Orientation.Type oriOrient = GetOverwrittenOrientation(tetriType, move.mOrientation);

            // While the AI plays, only the low-stack tree counts, and this overwrites any
            // calibrated weights.
            if (mState.IsAIPlaying()) {
                mProbabilityOfPlayerType[(int)ePlayerTypes.kPlayerLowStack] = 1.0f;
                mProbabilityOfPlayerType[(int)ePlayerTypes.kPlayerObnerix] = 0.0f;
                mProbabilityOfPlayerType[(int)ePlayerTypes.kPlayerTspin] = 0.0f;
                mProbabilityOfPlayerType[(int)ePlayerTypes.kPlayerZTstack] = 0.0f;
            }

            float[] scorePerPlayerType = new float[(int)ePlayerTypes.kPlayerTypeCount];

            move.mValue = 0;
            for (int iter = 0; iter < (int)ePlayerTypes.kPlayerTypeCount; iter++) {
                scorePerPlayerType[iter] = mDecisionTree[iter][TREECONTEXTINDEX(oriTetriType, oriOrient)].GetDataScore(GetData());
                move.mValue += mProbabilityOfPlayerType[iter] * scorePerPlayerType[iter];
            }
        }

        /// <summary>
        /// Priors summing to one; Calibrate moves them from here.
        /// </summary>
        private void ResetPlayerAPriori() {
            // because it's impossible to know when player will actually finished which he will do
            // Note that in such case it important for the P LowStack to be inferior to the others
            // likewise it's sometimes important, after the player has finished we should be able
            // to "emulate" this or not :) ex: a player with a hole would be labeled at least with high
            // uncertainty on his other probabilities
            mProbabilityOfPlayerType[(int)ePlayerTypes.kPlayerLowStack] = 0.45f;
            mProbabilityOfPlayerType[(int)ePlayerTypes.kPlayerObnerix] = 0.45f;
            mProbabilityOfPlayerType[(int)ePlayerTypes.kPlayerTspin] = 0.05f;
            mProbabilityOfPlayerType[(int)ePlayerTypes.kPlayerZTstack] = 0.05f;
        }
    };
}
#pragma warning restore CS0219 // Some avoid to have unused private variables displayed
