/*
 * Chooses which candidate placements of the current piece to offer as on-screen choices. A move
 * searcher generates, scores and sorts candidate paths, and this class copies a small, spread-out
 * subset of them into a fixed array of reusable slots that callers read by choice number.
 * FindBestMoves runs the searcher's generate and evaluate steps and numbers the resulting list
 * before the selection methods read it. A recycle index picks which page of alternatives is shown:
 * the selection runs that many passes over the list, and the pass at which it stops fixes the
 * largest index, after which increment and decrement wrap. UpdateMoves then keeps the shown slots
 * in step with the searcher's refreshed list.
 */
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable CS0414 // Some avoid to have unused private variables displayed
namespace DRASANEX.ObnerixCore {
    public class AIBaseMoveSelector {
        /// <summary>
        /// Number of choices shown, read from the designer constants; the slot array holds five
        /// more than this so column queries can return extra matches.
        /// </summary>
        protected int mSelectedMovePathCount;
        /// <summary>
        /// Reusable slot objects: selection copies path data into them with RegistData rather than
        /// storing the searcher's own objects, and the reorder for a human player swaps these
        /// references.
        /// </summary>
        protected ObnerixAI.AIMovePath[] mSelectedMovePath;
        protected readonly ObnerixCore mCurrentState = null;
        protected AIMoveSearcher mMoveSearcher = null;
        protected AIIMoveEvaluator mAIMoveEvaluator = null;
        /// <summary>
        /// Number of selection passes to run; zero or less is forced to one at selection time.
        /// </summary>
        protected int mCurrentRecycleIndex;
        /// <summary>
        /// Largest valid recycle index once discovered; -1 means not yet known, and while it is
        /// unknown SetRecycleIndex stores indices without wrapping.
        /// </summary>
        protected int mCurrentRecycleIndexMax;
        /// <summary>
        /// Cached by FindBestFitTetrimino; stays typeInvalid until that runs.
        /// </summary>
        protected TetriminoId.Type mBestFitTetrimino;

        public AIBaseMoveSelector(ObnerixCore currentState) {
            mSelectedMovePathCount = 0;
            mSelectedMovePath = null;
            mCurrentState = currentState;
            mMoveSearcher = new AIMoveSearcher(currentState);
            mCurrentRecycleIndex = 0;
            mCurrentRecycleIndexMax = -1;
            mBestFitTetrimino = TetriminoId.Type.typeInvalid;

            mSelectedMovePathCount = DesignerConstants.DesignerConstantsManager.Get().GetOneTouchChoiceQuantity();
            // Five spare slots beyond the shown count let GetBestMovesAtColumn collect up to count
            // + 5 matches, e.g. 8 slots for 3 choices.
            mSelectedMovePath = new ObnerixAI.AIMovePath[mSelectedMovePathCount + 5];
            for (int iter = 0; iter < mSelectedMovePathCount + 5; iter++) {
                mSelectedMovePath[iter] = new ObnerixAI.AIMovePath();
            }
        }

        public virtual void Destruct() {
            if (mSelectedMovePath != null) {
                for (int iter = 0; iter < (mSelectedMovePathCount + 5); iter++) {
                    mSelectedMovePath[iter] = null;
                }
                mSelectedMovePath = null;
            }
            mMoveSearcher = null;
        }

        public void Reset() {
            mMoveSearcher.Reset();
        }

        public virtual TetriminoId.Type FindBestFitTetrimino() {
            return mBestFitTetrimino = mMoveSearcher.FindBestFitTetrimino();
        }

        /// <summary>
        /// A negative reset keeps the current recycle index; otherwise it is stored as given,
        /// because the max was just cleared to -1 and SetRecycleIndex does not wrap it. Clearing
        /// the max makes the next GetBestMovesForIndex rediscover it for the new list.
        /// </summary>
        public virtual void FindBestMoves(int reset) {
            mMoveSearcher.Generate();
            mMoveSearcher.Evaluate();
            // Numbers each path by its position straight after evaluation, before any Sort
            // reorders the list.
            InitializeListOrder();

            mCurrentRecycleIndexMax = -1;

            if (0 <= reset) {
                SetRecycleIndex(reset);
            }
        }


        /// <summary>
        /// Refreshes the searcher and re-syncs each visible slot with the matching path in the new
        /// list. A matched slot takes the new data but keeps its previous score, so the shown
        /// ranking value does not change between updates.
        /// </summary>
        public virtual void UpdateMoves() {
            mMoveSearcher.Update();
            List<ObnerixAI.AIMovePath> moveList = mMoveSearcher.GetMovePathList();

            for (int iter = 0; iter < mSelectedMovePathCount; iter++) {
                if (mSelectedMovePath[iter].mIsVisible) {
                    bool finded = false;
                    foreach (ObnerixAI.AIMovePath path in moveList) {
                        if (mSelectedMovePath[iter].DoesPathMatch(path)) {
                            finded = true;
                            float value = mSelectedMovePath[iter].mValue;
                            mSelectedMovePath[iter].RegistData(path);
                            mSelectedMovePath[iter].mValue = value;
                            break;
                        }
                    }

                    // A slot whose path vanished or became invalid sends one ghost update carrying
                    // its slot index, position, orientation and the validity flag as it stood
                    // before this step, and is then marked invalid.
                    if (!finded || !mSelectedMovePath[iter].mIsValid) {
                        OneInputControlGhost control = new OneInputControlGhost((sbyte)iter, iter, mSelectedMovePath[iter].mPositionColumn, mSelectedMovePath[iter].mPositionRow,
                                                                                mSelectedMovePath[iter].mOrientation, mSelectedMovePath[iter].mIsValid);
                        ObnerixCoreMessaging.GetServer().MessageSend(ObnerixCoreMessaging.eMessageType.kMessageTypeAIGhostMoveUpdate, control);
                        mSelectedMovePath[iter].mIsValid = false;
                    }
                }
            }
        }


        /// <summary>
        /// Passes the recycle index minus one (index 3 gives 2) along with the choice number and
        /// the path currently in that slot.
        /// </summary>
        public virtual void Calibrate(int choiceNb) {
            mMoveSearcher.Calibrate(mCurrentRecycleIndex - 1, choiceNb, GetMovePath(choiceNb));
        }


        public string GetAIMessage() {
            return mMoveSearcher.GetAIMessage();
        }

        /// <summary>
        /// When the largest recycle index is unknown, runs the selection once with the index set to
        /// a ceiling so the early stop inside records the real maximum, then restores the caller's
        /// index and runs again to fill the slots. Example: 5 paths and 3 choices give a ceiling of
        /// 5*3-1 = 14; if the probe stops at pass 6, the maximum becomes 6. If the probe never
        /// stops early, the ceiling itself is kept.
        /// </summary>
        public void GetBestMovesForIndex() {
            // Re-read on every call so a changed designer setting applies to the next selection.
            mSelectedMovePathCount = DesignerConstants.DesignerConstantsManager.Get().GetOneTouchChoiceQuantity();

            if (0 <= mCurrentRecycleIndexMax) {
                _GetBestMovesForIndexIn();
                return;
            }

            List<ObnerixAI.AIMovePath> movePathList = mMoveSearcher.GetMovePathList();
            if (null == movePathList) {
                _GetBestMovesForIndexIn();
                return;
            }
            int maxRecycleIndex = (movePathList.Count * mSelectedMovePathCount) - 1;
            // One path with one choice gives 0 and an empty list gives -1, too small to probe, so
            // the selection runs once directly.
            if (0 >= maxRecycleIndex) {
                _GetBestMovesForIndexIn();
                return;
            }

            // The probe sets mCurrentRecycleIndex to 0 when it stops early, so the caller's value
            // is saved and restored.
            int recycleStore = mCurrentRecycleIndex;
            mCurrentRecycleIndex = maxRecycleIndex;
            _GetBestMovesForIndexIn();
            mCurrentRecycleIndex = recycleStore;
            _GetBestMovesForIndexIn();

            if (0 > mCurrentRecycleIndexMax) {
                mCurrentRecycleIndexMax = maxRecycleIndex;
            }
        }

        /// <summary>
        /// Runs mCurrentRecycleIndex selection passes; each pass refills slots from index 0, so
        /// only the last pass's picks remain, while each path's mSelectedCount keeps growing across
        /// passes. Pick counts and slots are cleared first so every call starts from the same
        /// state.
        /// </summary>
        private void _GetBestMovesForIndexIn() {
            List<ObnerixAI.AIMovePath> movePathList = mMoveSearcher.GetMovePathList();
            ResetMovePathListSelectionCount();

            ResetSelectedMovePath();

            // An index of zero or less would run no pass at all, so it is forced to one and the
            // log records the bad call.
            if (0 >= mCurrentRecycleIndex) {
                Debug.LogError("Invalid CurrentRecycleIndex");
                mCurrentRecycleIndex = 1;
            }
            // byDisplayedMoves counts distinct paths picked at least once; selectedCountMax is the
            // highest pick count of any single path.
            int byDisplayedMoves = 0;
            int selectedCountMax = 0;

            for (int loopCounter = 0; loopCounter < mCurrentRecycleIndex; loopCounter++) {
                // Stops once every path has been picked at least once; the pass number reached
                // becomes the largest recycle index and the index drops to 0. Example: with 4
                // paths all picked by the start of pass 2, loopCounter is 2 and the maximum
                // becomes 2.
                if (byDisplayedMoves >= movePathList.Count) {
                    mCurrentRecycleIndex = 0;
                    mCurrentRecycleIndexMax = loopCounter;
                    Debug.Log("Loop Recycle Index(Once):" + loopCounter);
                    break;
                }

                // Second stop: some path has been picked as many times as there are choices, e.g.
                // 3 times with 3 choices.
                if (selectedCountMax >= mSelectedMovePathCount) {
                    mCurrentRecycleIndex = 0;
                    mCurrentRecycleIndexMax = loopCounter;
                    Debug.Log("Loop Recycle Index(Limit):" + loopCounter);
                    break;
                }

                // Re-sorted at the start of every pass, after the previous pass has updated the
                // pick counts.
                mMoveSearcher.Sort();

                int selectedCount = 0;
                int pathCount = movePathList.Count;

                if (0 < pathCount) {
                    // Cell offsets of each of the 4 minos in each of the 4 orientations, x at
                    // [..,0] and y at [..,1], taken from the current piece so placements can be
                    // compared cell by cell.
                    int[,,] offsetMino = new int[4, 4, 2];
                    Tetrimino tetrimino = mCurrentState.GetConstTetriminoManager().GetCurrentTetrimino(false);

                    for (Orientation.Type orientation = Orientation.Type.first; Orientation.IsValid(orientation); orientation++) {
                        for (Tetrimino.MinoID mino = Tetrimino.MinoID.minoIDRoot; mino < Tetrimino.MinoID.minoIDMax; mino++) {
                            int[] offset = new int[2];
                            tetrimino.GetPatternOffset(orientation, mino, offset);
                            offsetMino[(int)orientation, (int)mino, 0] = offset[0];
                            offsetMino[(int)orientation, (int)mino, 1] = offset[1];
                        }
                    }

                    // A candidate is rejected if any of its minos lands on a mino of an already
                    // chosen slot, or if its minos sit one step left, right, up or down of chosen
                    // minos more than once in total. sameCount is not reset between chosen slots,
                    // so two such touches against different slots also reject it; the check below
                    // skips diagonal shifts.
                    const int IdenticalInf = 1;
                    for (int movePathIndex = 0; (movePathIndex < movePathList.Count) && (selectedCount < mSelectedMovePathCount); movePathIndex++) {
                        ObnerixAI.AIMovePath pathToAdd = movePathList[movePathIndex];
                        bool isIdentical = false;
                        int sameCount = 0;
                        for (int existingPath = 0; !isIdentical && (existingPath < selectedCount); existingPath++) {
                            for (Tetrimino.MinoID mino1 = Tetrimino.MinoID.minoIDRoot; !isIdentical && (mino1 < Tetrimino.MinoID.minoIDMax); mino1++) {
                                for (Tetrimino.MinoID mino2 = Tetrimino.MinoID.minoIDRoot; !isIdentical && (mino2 < Tetrimino.MinoID.minoIDMax); mino2++) {
                                    for (int offsetIter = -IdenticalInf; offsetIter <= IdenticalInf; offsetIter++) {
                                        for (int offsetIter2 = -IdenticalInf; offsetIter2 <= IdenticalInf; offsetIter2++) {
                                            if ((0 == offsetIter) || (0 == offsetIter2)) {
                                                int xFirst = offsetIter + mSelectedMovePath[existingPath].mPositionColumn + offsetMino[(int)mSelectedMovePath[existingPath].mOrientation, (int)mino1, 0];
                                                int xSecond = (int)pathToAdd.mPositionColumn + offsetMino[(int)pathToAdd.mOrientation, (int)mino2, 0];
                                                int yFirst = offsetIter2 + mSelectedMovePath[existingPath].mPositionRow + offsetMino[(int)mSelectedMovePath[existingPath].mOrientation, (int)mino1, 1];
                                                int ySecond = pathToAdd.mPositionRow + offsetMino[(int)pathToAdd.mOrientation, (int)mino2, 1];
                                                if ((xFirst == xSecond) && (yFirst == ySecond)) {
                                                    if ((0 == offsetIter) && (0 == offsetIter2)) {
                                                        isIdentical = true;
                                                    }
                                                    else {
                                                        sameCount++;
                                                        if (1 < sameCount) {
                                                            isIdentical = true;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        if (isIdentical) {
                            // Do nothing
                        }
                        else {
                            // Accepted only when at least one mino row is neither above the
                            // skyline nor underground; mino reaching 4 means no such row, so the
                            // candidate is dropped.
                            int mino = 0;
                            for (; mino < 4; mino++) {
                                int remapedY = pathToAdd.mPositionRow + offsetMino[(int)pathToAdd.mOrientation, mino, 1];
                                if (!mCurrentState.GetConstTetriminoManager().IsRowAboveSkyline(remapedY) && !mCurrentState.GetConstTetriminoManager().IsRowUnderGround(remapedY)) {
                                    break;
                                }
                            }
                            if (mino != 4) {
                                // A path's first pick in this call adds to the distinct-path total
                                // used by the first stop.
                                if (0 == pathToAdd.mSelectedCount) {
                                    byDisplayedMoves++;
                                }
                                pathToAdd.mSelectedCount++;
                                if (selectedCountMax < pathToAdd.mSelectedCount) {
                                    selectedCountMax = pathToAdd.mSelectedCount;
                                }

                                mSelectedMovePath[selectedCount].RegistData(pathToAdd);
                                mSelectedMovePath[selectedCount++].mIsVisible = true;
                            }
                        }
                    }
                }

                // Slots this pass left unfilled are hidden.
                while (selectedCount < mSelectedMovePathCount) {
                    mSelectedMovePath[selectedCount++].mIsVisible = false;
                }
            }

            // For a human player, the shown choices are ordered by column and then row, ascending,
            // with an exchange sort that repeats until a sweep makes no swap; while the AI plays,
            // selection order is kept. Swapping slot references changes which path GetMovePath
            // returns for each choice number.
            if (!mCurrentState.IsAIPlaying()) {
                bool bReorder = false;
                while (!bReorder) {
                    bReorder = true;
                    for (int index = 1; index < mSelectedMovePathCount; index++) {
                        if (mSelectedMovePath[index].mIsVisible) {
                            if (mSelectedMovePath[index].mPositionColumn < mSelectedMovePath[index - 1].mPositionColumn ||
                                (mSelectedMovePath[index].mPositionColumn == mSelectedMovePath[index - 1].mPositionColumn &&
                                    (mSelectedMovePath[index].mPositionRow < mSelectedMovePath[index - 1].mPositionRow))) {
                                ObnerixAI.AIMovePath tmp = mSelectedMovePath[index - 1];
                                mSelectedMovePath[index - 1] = mSelectedMovePath[index];
                                mSelectedMovePath[index] = tmp;
                                bReorder = false;
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Picks paths whose pivot mino ends in the given column, in sorted order, up to the whole
        /// slot array, and returns how many were copied. If none match, it falls back to paths with
        /// any mino in that column; there a path is copied once per matching mino, so a piece with
        /// all four minos in the column fills four slots.
        /// </summary>
        public int GetBestMovesAtColumn(int column) {
            ResetMovePathListSelectionCount();

            List<ObnerixAI.AIMovePath> movePathList = mMoveSearcher.GetMovePathList();
            mMoveSearcher.Sort();

            int[,,] offsetMino = new int[4, 4, 2];
            Tetrimino tetrimino = mCurrentState.GetConstTetriminoManager().GetCurrentTetrimino(true);
            for (Orientation.Type orientation = Orientation.Type.first; Orientation.IsValid(orientation); orientation++) {
                for (Tetrimino.MinoID mino = Tetrimino.MinoID.minoIDRoot; mino < Tetrimino.MinoID.minoIDMax; mino++) {
                    int[] offset = new int[2];
                    tetrimino.GetPatternOffset(orientation, mino, offset);
                    offsetMino[(int)orientation, (int)mino, 0] = offset[0];
                    offsetMino[(int)orientation, (int)mino, 1] = offset[1];
                }
            }

            int selectedCount = 0;
            foreach (ObnerixAI.AIMovePath path in movePathList) {
                int remaped = path.mPositionColumn + offsetMino[(int)path.mOrientation, (int)tetrimino.GetPivotMino(), 0];
                if (column == remaped) {
                    if (selectedCount >= mSelectedMovePath.Length) {
                        break;
                    }
                    path.mSelectedCount++;
                    mSelectedMovePath[selectedCount].RegistData(path);
                    mSelectedMovePath[selectedCount++].mIsVisible = true;
                }
            }
            if (selectedCount <= 0) {
                foreach (ObnerixAI.AIMovePath path in movePathList) {
                    for (Tetrimino.MinoID mino2 = Tetrimino.MinoID.minoIDRoot; mino2 < Tetrimino.MinoID.minoIDMax; mino2++) {
                        int remaped = path.mPositionColumn + offsetMino[(int)path.mOrientation, (int)mino2, 0];
                        if (column == remaped) {
                            if (selectedCount >= mSelectedMovePath.Length) {
                                break;
                            }
                            path.mSelectedCount++;
                            mSelectedMovePath[selectedCount].RegistData(path);
                            selectedCount++;
                        }
                    }
                }
            }

            // Slots from the result up to the shown count are hidden; when more than the shown
            // count matched, none are hidden.
            int index1 = selectedCount;
            while (index1 < mSelectedMovePathCount) {
                mSelectedMovePath[index1++].mIsVisible = false;
            }

            return selectedCount;
        }


        public TetriminoId.Type GetBestFitTetrimino() {
            return mBestFitTetrimino;
        }

        /// <summary>
        /// An unknown max (-1) reads as 0.
        /// </summary>
        private int GetRecycleIndexMax() {
            return (0 > mCurrentRecycleIndexMax) ? 0 : mCurrentRecycleIndexMax;
        }
        /// <summary>
        /// Wraps the index into 0..max once the max is known, e.g. with max 4, 5 becomes 0 and 7
        /// becomes 2; with no known max the value is stored as given.
        /// </summary>
        private void SetRecycleIndex(int index) {
            int m = GetRecycleIndexMax();
            if (0 >= m) {
                mCurrentRecycleIndex = index;
            }
            else {
                mCurrentRecycleIndex = index % (m + 1);
            }
        }

        /// <summary>
        /// Steps forward through 1..max: with max 4, index 4 becomes 5 % 5 = 0, which is replaced
        /// by 1.
        /// </summary>
        public void IncrementRecycleIndex() {
            SetRecycleIndex(mCurrentRecycleIndex + 1);

            if (0 == mCurrentRecycleIndex) {
                mCurrentRecycleIndex = 1;
            }
        }

        /// <summary>
        /// Steps back through 1..max: index 1 or below wraps to max (with max 4, 1 becomes 4), or
        /// to 1 while the max is unknown.
        /// </summary>
        public void DecrementRecycleIndex() {
            if (mCurrentRecycleIndex > 1) {
                SetRecycleIndex(mCurrentRecycleIndex - 1);
            }
            else {
                int m = GetRecycleIndexMax();
                SetRecycleIndex((0 >= m) ? 1 : m);
            }
        }

        /// <summary>
        /// Marks the max unknown so the next GetBestMovesForIndex probes it again.
        /// </summary>
        public void ResetRecycleIndex() {
            mCurrentRecycleIndex = 0;
            mCurrentRecycleIndexMax = -1;
        }

        /// <summary>
        /// Reads the slot directly; choiceNb must lie within the slot array of count + 5 entries.
        /// </summary>
        public ObnerixAI.AIMovePath GetMovePath(int choiceNb) {
            return mSelectedMovePath[choiceNb];
        }

        public bool IsHoldABetterOption() {
            return mMoveSearcher.IsHoldABetterOption();
        }


        private void ResetMovePathListSelectionCount() {
            foreach (ObnerixAI.AIMovePath path in mMoveSearcher.GetMovePathList()) {
                path.mSelectedCount = 0;
            }
        }

        /// <summary>
        /// Records each path's position in the evaluated list; FindBestMoves calls this before any
        /// Sort of the new list.
        /// </summary>
        private void InitializeListOrder() {
            int index = 0;
            foreach (ObnerixAI.AIMovePath path in mMoveSearcher.GetMovePathList()) {
                path.mInitialOrderIndex = index;
                index++;
            }
        }

        /// <summary>
        /// Resets every slot, the five spares included.
        /// </summary>
        private void ResetSelectedMovePath() {
            if (null != mSelectedMovePath) {
                for (int iter = 0; iter < mSelectedMovePath.Length; iter++) {
                    mSelectedMovePath[iter].Reset();
                }
            }
        }
    }
}
#pragma warning restore CS0414
