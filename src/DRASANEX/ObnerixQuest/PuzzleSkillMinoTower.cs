/*
 * Runs a skill over several frames that stacks a tower of same-colored minos in one randomly
 * chosen inner column, then clears completed lines and pushes the line stack. Each UpdateState
 * call runs one phase step. Apply picks the column and queues sprite descriptions, and FallMino
 * releases them one by one through the messaging server. Eliminate fills mLineClearInfo from the
 * matrix, and PushStack trims and refills the stack on a 100 ms tick. The matrix, engine and
 * MinoSpriteManager singleton are shared state, and IsDone is set when Eliminate clears nothing or
 * when PushStack finishes.
 */
using UnityEngine;
using System.Collections.Generic;
using DRASANEX.ObnerixCore;

namespace DRASANEX.ObnerixQuest {
    /// <summary>
    /// ミノ送りスキル
    /// </summary>
    public class PuzzleSkillMinoTower : PuzzleSkillBase {
        protected const int mFallMinoTime = 60;

        // エフェクトの状態定義
        protected enum InternalState{
            Apply,          // スキル初期処理
            FallMino,       // ミノ降らせ中
            Eliminate,      // 消去処理中
            PushStack,      // 段積み中
        }

        protected InternalState mState;   // エフェクトの状態
        /// <summary>
        /// Upper limit on minos in the tower, taken from the skill data unchanged; the free height
        /// of the chosen column can cap it lower.
        /// </summary>
        protected int mFallMinoNum;   // 降らせるミノ数
        /// <summary>
        /// Sprite color index used for every mino of the tower.
        /// </summary>
        protected int mColor;
        protected int mCount;         // 開始したカウント
        protected int mElapsed;
        protected LineClearInfo mLineClearInfo;  // ライン消去時のライン情報
        protected int mTrimCount;     // スタック反映時のカウンタ
        protected int mStackTimer;    // 積む時間

        protected List<MinoSpriteManager.MinoSpriteData> mMinoSpriteList;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PuzzleSkillMinoTower(SkillData.Info info, int attribute, QuestEngine engine) : base(info.effectType1, info.skillId, attribute, engine) {
            mState = InternalState.Apply;
            mFallMinoNum = (int)info.effectRandom1;

            int color = (int)ObneRixAttr.ConvertAttrToOld((uint)info.effectParam1_4);
            // A converted attribute of 1 or more maps to one less, and zero or below maps to 6;
            // for example, converted 1 gives 0 and converted 0 gives 6.
            mColor = ( color <= 0 ) ? 6 : (color - 1);

            mCount = 0;
            mElapsed = 0;
            mLineClearInfo = null;
            mTrimCount = 0;
            mStackTimer = 0;
        }

        /// <summary>
        /// Dispatches one phase step per call. The phase methods return stateFalling when they hand
        /// back control, including Apply when no column qualifies.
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

            mMinoSpriteList = new List<MinoSpriteManager.MinoSpriteData>();

            var ret = ObnerixCore.State.statePuzzleSkill;

            List<int> colList = new List<int>();

            int numCol = mMatrix.GetNumColumns();
            // Work is limited to the lower half of the field; 22 rows give numRow 11, which is
            // both the tower ceiling and the sprite start row.
            int numRow = mMatrix.GetNumRows () / 2;
            // Edge columns 0 and numCol-1 are never chosen. A column qualifies only if its top
            // mino is below row numRow-1, which leaves room for at least one mino.
            for (int i = 1; i < numCol-1; i++) {
                if (DRASANEX.ObnerixCore.MatrixUtils.GetTopMinoRowInTargetColumn (mMatrix, i) < numRow-1) {
                    colList.Add (i);
                }
            }

            // とりま判定なしで無いなら終わり
            if (colList.Count <= 0) {
                // With no qualifying column, the method returns at once: nothing is queued, mState
                // stays Apply and IsDone stays unset.
                ret = ObnerixCore.State.stateFalling;
                return ret;
            }

            // Picks one qualifying column at random; the whole tower goes into that column.
            int col = colList[RandomGenerator.Range (0, colList.Count)];

            int start = DRASANEX.ObnerixCore.MatrixUtils.GetTopMinoRowInTargetColumn (mMatrix, col) + 1;
            // Fills consecutive rows from just above the column top up to numRow-1, stopping at
            // mFallMinoNum. For example, with the top at 3 and numRow 11, a limit of 5 gives rows
            // 4 to 8, and a limit of 10 is cut to 7 minos in rows 4 to 10.
            for (int i = start; i < numRow && mCount < mFallMinoNum; i++) {

                MinoSpriteManager.MinoSpriteData md = new MinoSpriteManager.MinoSpriteData ();
                md.color = mColor;
                // Every sprite starts at the same point, row numRow of the column; endPos is one
                // row above its landing cell endMatrix.
                md.startPos = new Vector2 ((float)col, (float)numRow);
                md.endPos = new Vector2 ((float)col, (float)(i + 1));
                md.endMatrix = new Vector2 ((float)col, (float)i);

                md.speed = 200.0f;
                md.accell = 1200;
                md.life = 2.0f;
                md.endEffect = 1;
                // Random spin of 8 to 13 or -8 to -3 from UnityEngine.Random, independent of the
                // column pick.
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
            // One sprite goes out per 100 ms accumulated. The accumulator turns negative after
            // each release and must climb back to zero first.
            mElapsed += deltaTimeMs;
            if (0 <= mElapsed) {
                mElapsed -= 100;
                if (0 < mMinoSpriteList.Count) {
                    MinoSpriteManager.MinoSpriteData s = mMinoSpriteList [0];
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
            // New line-clear record for each pass, colored by the skill attribute.
            mLineClearInfo = new LineClearInfo();
            mLineClearInfo.CurrentColor = (Coloring.ID)mAttribute;
            mLineClearInfo.CurrentState = mEngine.GetState ();

            // ラインを削除
            int c = QuestMatrixUtils.Eliminate(mMatrix, ref mLineClearInfo);
            // A positive count sets the engine's LineClearCount and hands over to PushStack; zero
            // returns stateFalling and finishes the skill.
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
                IsDone = true;
            }

            // 特訓スキルのスコアリセット
            if (mEngine != null) {
                // Runs on both branches.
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
                // One trim step per 100 ms. A long frame still performs only one step, and the
                // remainder stays in mStackTimer. The phase ends on TrimLineStack reporting done
                // or after LineClearCount ticks.
                mStackTimer -= 100;

                // スタック反映時のカウントを進める
                mTrimCount++;

                // スタックに反映が完了した
                if(mMatrix.TrimLineStack(mLineClearInfo.TopRow) || mTrimCount >= mEngine.LineClearCount) {
                    
                    // スタックを補充
                    mMatrix.FillLineStack((int)mLineClearInfo.GetNumberOfLineCleared(), Coloring.ID.lightBlue);
                    // The refill adds one lightBlue line per cleared line before the status
                    // broadcast.
                    ObnerixCoreMessaging.GetServer().MessageSend(ObnerixCoreMessaging.STATUS_UPDATE, null);

                    if (null != mEngine) {
                        mEngine.ReturnToFallingState();
                        mEngine.LineClearCount = 0;
                        // Leaves the engine's stack attribute at the color Eliminate recorded.
                        mEngine.StackAttribute = (int)mLineClearInfo.CurrentColor;
                    }
                    mStackTimer = 0;

                    mTrimCount = 0;
                    ret = ObnerixCore.State.stateFalling;
                    mLineClearInfo = null;

                    // Completes the skill on the trim path; the engine was already returned to
                    // falling above.
                    IsDone = true;
                }

                mMatrix.NotifyObservers(ObnerixMatrix.UpdateType.matrix);
            }

            return ret;
        }
    }
}
