/*
 * Runs a skill over several frames that drops extra minos onto the field, then clears any
 * completed lines and pushes the line stack. Each UpdateState call runs one phase step. Apply
 * picks landing cells and queues sprite descriptions in mMinoSpriteList, and FallMino hands them
 * out one at a time through the messaging server. Eliminate runs line clearing into
 * mLineClearInfo, and PushStack trims and refills the stack on a 100 ms tick. The matrix, the
 * engine and the MinoSpriteManager singleton are shared state. IsDone is set when Eliminate finds
 * nothing to clear or when PushStack finishes.
 */
using UnityEngine;
using System.Collections.Generic;
using DRASANEX.ObnerixCore;
using DRASANEX.ObnerixCommon;

namespace DRASANEX.ObnerixQuest {
    /// <summary>
    /// ミノ雨スキル
    /// </summary>
    public class PuzzleSkillMinoRain : PuzzleSkillBase {
        protected const int mFallMinoTime = 60;

        // エフェクトの状態定義
        protected enum InternalState{
            Apply,          // スキル初期処理
            FallMino,       // ミノ降らせ中
            Eliminate,      // 消去処理中
            PushStack,      // 段積み中
        }

        /// <summary>
        /// Current phase. Apply moves it to FallMino, FallMino to Eliminate, and Eliminate to
        /// PushStack, or Eliminate ends the skill directly when nothing was cleared.
        /// </summary>
        protected InternalState mState;   // エフェクトの状態
        /// <summary>
        /// Taken from the skill data and raised by 3 in Apply, so a data value of 5 drops up to 8
        /// minos.
        /// </summary>
        protected int mFallMinoNum;   // 降らせるミノ数
        /// <summary>
        /// Number of sprites queued in Apply; the queuing loop stops once it reaches mFallMinoNum.
        /// </summary>
        protected int mCount;         // 開始したカウント
        /// <summary>
        /// Millisecond accumulator for FallMino; it goes negative after each release, so the next
        /// mino waits until roughly another 100 ms have passed.
        /// </summary>
        protected int mElapsed;
        /// <summary>
        /// Created in Eliminate and read by PushStack for the top row, the cleared count and the
        /// color; set back to null when the skill finishes.
        /// </summary>
        protected LineClearInfo mLineClearInfo;  // ライン消去時のライン情報
        /// <summary>
        /// Ticks spent in PushStack; it ends the phase after mEngine.LineClearCount ticks if
        /// TrimLineStack has not reported completion first.
        /// </summary>
        protected int mTrimCount;     // スタック反映時のカウンタ
        protected int mStackTimer;    // 積む時間

        /// <summary>
        /// Sprite descriptions built in Apply and taken from the front by FallMino.
        /// </summary>
        protected List<MinoSpriteManager.MinoSpriteData> mMinoSpriteList;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PuzzleSkillMinoRain(SkillData.Info info, int attribute, QuestEngine engine) : base(info.effectType1, info.skillId, attribute, engine) {
            mState = InternalState.Apply;
            mFallMinoNum = (int)info.effectRandom1;
            mCount = 0;
            mElapsed = 0;
            mLineClearInfo = null;
            mTrimCount = 0;
            mStackTimer = 0;
        }

        /// <summary>
        /// Advances exactly one phase step per call; every phase returns statePuzzleSkill until it
        /// finishes, and then returns stateFalling.
        /// </summary>
        public override ObnerixCore.ObnerixCore.State UpdateState(int deltaTimeMs){
            var ret = ObnerixCore.State.statePuzzleSkill;

            switch(mState) {
                // スキル初期処理
                case InternalState.Apply: {
                    ret = Apply(deltaTimeMs);
                } break;

                // ミノ降らせ中
                case InternalState.FallMino: {
                    ret = FallMino(deltaTimeMs);
                } break;

                // 消去処理中
                case InternalState.Eliminate: {
                    ret = Eliminate(deltaTimeMs);
                } break;

                // 段積み中
                case InternalState.PushStack: {
                    ret = PushStack(deltaTimeMs);
                } break;
            }

            return ret;
        }

        // スキル初期処理
        protected virtual ObnerixCore.State Apply(int deltaTimeMs) {
            
            // Recreated here so each run starts with an empty queue.
            mMinoSpriteList = new List<MinoSpriteManager.MinoSpriteData>();
            
            var ret = ObnerixCore.State.statePuzzleSkill;

            mFallMinoNum += 3;

            List<ObnerixUtils.Coord2i> randList = new List<ObnerixUtils.Coord2i>();
            int num = 0;

            // Highest occupied row over all columns. Rows count upward, since sprites start at
            // half height and fall down to lower landing rows.
            int topMinoRow = DRASANEX.ObnerixCore.MatrixUtils.GetTopMinoRow(mMatrix);

            int[] fallTopMinoRow = new int[mMatrix.GetNumColumns()];
            for (int i = 0; i < mMatrix.GetNumColumns(); i++) {

                int column_top = DRASANEX.ObnerixCore.MatrixUtils.GetTopMinoRowInTargetColumn(
                    mMatrix, i
                );

                // Running landing row per column: one above that column's top mino, clamped to
                // 0..rows/2. For example, with 22 rows a column whose top mino is at row 4 starts
                // at 5, and the counter is bumped after every pick.
                fallTopMinoRow[i] = Mathf.Clamp(
                    column_top + 1, 0, (mMatrix.GetNumRows() / 2)
                );

                // 落下候補を追加する
                for (int j = column_top + 1; j <= topMinoRow; j++) {
                    randList.Add(new ObnerixUtils.Coord2i(i, j));
                    num++;
                }
            }

            // 足りない場合は空の領域からも追加
            if ( randList.Count < mFallMinoNum ) {
                var numRows = mMatrix.GetNumRows();
                var numCols = mMatrix.GetNumColumns();

                for (int r = topMinoRow + 1; r < numRows && num < mFallMinoNum; r++) {
                    for (int c = 0; c < numCols; c++) {
                        Mino m = mMatrix.GetAt(c, r);
                        if(m == null) {
                            randList.Add(new ObnerixUtils.Coord2i(c, r));
                            num++;
                        }
                    }
                }
            }

            var random = new ObnerixRandom();
            // Swaps each entry with a random position. The sort that follows puts lower rows
            // first, so the shuffle can only affect the order of cells within the same row.
            for (int i = 0; i < randList.Count; i++) {
                ObnerixUtils.Coord2i temp = randList[i];

                int index = (int)random.Rand() % randList.Count;
                randList[i] = randList[index];
                randList[index] = temp;
            }

            randList.Sort((c1, c2) => {
                return c1.mY - c2.mY;
            });
                
            // Colors come from this generator, seeded from the matrix. It is separate from the
            // shuffle generator and from the UnityEngine.Random calls used for spin.
            ObnerixRandom rand = new ObnerixRandom();
	        // 乱数シードをセットしてやる //
            rand.Seed((uint)QuestMatrixUtils.GetMatrixSeed(mMatrix, true));

            // Sprites start at half the field height; with 22 rows that is row 11, which is also
            // the upper clamp for fallTopMinoRow.
            int fallStartRow = (int)(mMatrix.GetNumRows() * 0.5f);

            // 落とす数を決定
            for (int i = 0; i < randList.Count && mCount < mFallMinoNum; i++) {

                // skip fall that goes topped out
                if(fallTopMinoRow[randList[i].mX] >= fallStartRow){
                    continue;
                }

                var md = new MinoSpriteManager.MinoSpriteData();
                // Color index 0 to 6 from the seeded generator.
                md.color = (int)(rand.Rand() % 7);
                md.startPos = new Vector2(randList[i].mX, fallStartRow);
                // endMatrix is the landing cell and endPos sits one row above it; a landing row of
                // 5 gives endMatrix y 5 and endPos y 6.
                md.endPos   = new Vector2(randList[i].mX, fallTopMinoRow[randList[i].mX] + 1);
                md.endMatrix = new Vector2(randList[i].mX, fallTopMinoRow[randList[i].mX]);

                fallTopMinoRow[randList[i].mX]++;

                md.speed = 200.0f;
                md.accell = 1200;
                md.life = 2.0f;
                md.endEffect = 1;
                // Random spin: 0..5 is added to +8 or -8, giving either 8 to 13 or -8 to -3.
                md.turnSpeed = UnityEngine.Random.value * 5.0f + 8.0f * ((UnityEngine.Random.value > 0.5f) ? 1 : -1);
                md.fadeInTime = 0.15f;
                md.playSE = true;

                mMinoSpriteList.Add (md);

                mCount++;
            }

            // SE再生
            SoundManager.PlaySE(SoundManager.SEID.decide_e, 1.0f, 1.0f);

            // Matrix更新を行わないといけない
            mMatrix.NotifyObservers(ObnerixMatrix.UpdateType.furthermore);

            mState = InternalState.FallMino;
            mElapsed = 0;
            return ret;
        }

        // ミノ落とし中
        private ObnerixCore.State FallMino(int deltaTimeMs) {
            var ret = ObnerixCore.State.statePuzzleSkill;

            // Releases at most one sprite per call. Once the accumulator is non-negative it drops
            // by 100, so with 16 ms frames the first mino goes out at once (16 becomes -84) and
            // the next goes out six frames later.
            mElapsed += deltaTimeMs;

            if (0 <= mElapsed) {
                mElapsed -= 100;

                if (0 < mMinoSpriteList.Count) {
                    MinoSpriteManager.MinoSpriteData s = mMinoSpriteList [0];

                    // Hands the front description to the SKILL_EFFECT_SHOW listeners, then removes
                    // it from the queue.
                    PuzzleSkillEffectInfo info = new PuzzleSkillEffectInfo (4, s);
                    ObnerixCoreMessaging.GetServer().MessageSend (ObnerixCoreMessaging.SKILL_EFFECT_SHOW, info);

                    mMinoSpriteList.Remove (s);
                }
            }

            // ミノ全部落とし終えたら消去処理に移行
            if (Singleton<MinoSpriteManager>.GetInstance().MinoSprites == 0) {
                mState = InternalState.Eliminate;
            }

            mMatrix.NotifyObservers(ObnerixMatrix.UpdateType.matrix);
            return ret;
        }

        // 消去処理
        private ObnerixCore.State Eliminate(int deltaTimeMs) {
            var ret = ObnerixCore.State.statePuzzleSkill;

            // Fresh line-clear record for this pass, tagged with the skill attribute as its color
            // and with the engine's current state.
            mLineClearInfo = new LineClearInfo();
            mLineClearInfo.CurrentColor = (Coloring.ID)mAttribute;
            mLineClearInfo.CurrentState = mEngine.GetState();
               
            // ラインを削除
            int c = QuestMatrixUtils.Eliminate(mMatrix, ref mLineClearInfo);
            if (c > 0) {
                mEngine.LineClearCount = mLineClearInfo.LineCount;
                mState = InternalState.PushStack;
                mMatrix.NotifyObservers(ObnerixMatrix.UpdateType.matrix);
            } else {
                // 落下状態に戻す
                if (null != mEngine){
                    mEngine.ReturnToFallingState();
                    mEngine.mScoreSystem.ResetListner();
                }

                ret = ObnerixCore.State.stateFalling;
                mLineClearInfo = null;
                // Finishes the skill on the path where nothing was cleared.
                IsDone = true;
            }

            // 特訓スキルのスコアリセット
            if (mEngine != null) {
                // Runs whether or not lines were cleared.
                mEngine.mScoreSystem.ResetListner ();
            }

            return ret;
        }

        // 段積み処理
        private ObnerixCore.State PushStack(int deltaTimeMs) {
            var ret = ObnerixCore.State.statePuzzleSkill;

            // タイマ更新
            mStackTimer += deltaTimeMs;

            // 100msに一回実行
            if(mStackTimer >= 100) {
                // At most one trim step per call, with the leftover milliseconds carried in
                // mStackTimer. The phase ends when TrimLineStack reports done or after
                // LineClearCount ticks. For example, 3 cleared lines with no early completion end
                // on the third tick, about 300 ms in.
                mStackTimer -= 100;

                // スタック反映時のカウントを進める
                mTrimCount++;

                // スタックに反映が完了した
                if(mMatrix.TrimLineStack(mLineClearInfo.TopRow) || mTrimCount >= mEngine.LineClearCount) {
                    
                    // スタックを補充
                    mMatrix.FillLineStack((int)mLineClearInfo.GetNumberOfLineCleared(), Coloring.ID.lightBlue);
                    // The stack has been refilled with one lightBlue line per cleared line before
                    // the status update goes out.
                    ObnerixCoreMessaging.GetServer().MessageSend(ObnerixCoreMessaging.STATUS_UPDATE, null);

                    if (null != mEngine) {
                        mEngine.ReturnToFallingState();
                        mEngine.LineClearCount = 0;
                        // The stack keeps the color recorded in mLineClearInfo, which Eliminate
                        // took from the skill attribute.
                        mEngine.StackAttribute = (int)mLineClearInfo.CurrentColor;
                    }
                    mStackTimer = 0;
                    
                    mTrimCount = 0;
                    ret = ObnerixCore.State.stateFalling;
                    mLineClearInfo = null;

                    // The only other place IsDone is set is the no-clear path in Eliminate.
                    IsDone = true;
                }

                mMatrix.NotifyObservers(ObnerixMatrix.UpdateType.matrix);
            }

            return ret;
        }
    }
}
