/*
 * Shrinks the playing field to a 6 by 22 matrix and later restores it to 8 by 28, animating each
 * carried-over mino from its old grid cell to its new one. ResizeToSkillField and ReturnToOrigin
 * copy minos into the 6x11 mMinos buffer, resize the matrix and tetrimino manager, and create
 * flying sprites. Both then call FinishResize, which refreshes the stack count, AI selector and
 * observers and sets the next phase. UpdateState then waits in Apply or Finish until the
 * MinoSpriteManager has no sprites left, and Apply continues into line clearing and stack pushing.
 * IsApplyEnd reports when TurnCountUp calls have reached mApplyTurnNum.
 */
using UnityEngine;
using System.Collections.Generic;
using DRASANEX.ObnerixCore;
using System;

namespace DRASANEX.ObnerixQuest {
    /// <summary>
    /// エリア制限スキル
    /// </summary>
    public class PuzzleSkillNarrowArea : PuzzleSkillAreaBase, IFieldSkill {
        public enum InternalState {
            Apply,      // 狭くなるまでの表示処理
            Finish,     // 狭くなった処理
            Eliminate,  // ライン消し処理
            PushStack,  // スタック反映処理
        }

        /// <summary>
        /// Starts in Apply; FinishResize overwrites it with the phase passed by the resize method.
        /// </summary>
        private InternalState mState = InternalState.Apply;

        /// <summary>
        /// Snapshot of the narrow window, 6 columns by 11 rows, reused by both resize directions.
        /// </summary>
        private Mino[,] mMinos;
        /// <summary>
        /// Turn limit taken from the skill data; IsApplyEnd compares mTurnCount against it.
        /// </summary>
        private int mApplyTurnNum;

        /// <summary>
        /// Set in Eliminate and used by PushStack for the top row, the cleared count and the color;
        /// cleared when either of them finishes.
        /// </summary>
        private LineClearInfo mLineClearInfo;   // ライン消しで使う情報
        private int mTrimCount;     // スタック反映時のカウンタ
        /// <summary>
        /// Milliseconds toward the next 100 ms trim step.
        /// </summary>
        private int mStackTimer;    // スタック反映の為のタイマーカウンタ

        public PuzzleSkillNarrowArea(SkillData.Info info, int attribute, QuestEngine engine) : base(info.effectType1, info.skillId, attribute, engine) {
            mApplyTurnNum = (int)info.effectRandom1;
            mMinos = new Mino[6, 11];
        }

        public override void Initialize() {
        }

        /// <summary>
        /// One phase step per call. Apply and Finish wait for the resize animation, while Eliminate
        /// and PushStack handle the line clearing that follows Apply.
        /// </summary>
        public override ObnerixCore.ObnerixCore.State UpdateState(int deltaTimeMs) {
            
            var ret = ObnerixCore.State.statePuzzleSkill;

            switch(mState) {
                // 狭くなる前での処理
                case InternalState.Apply: {
                    ret = Apply(deltaTimeMs);
                } break;

                // 狭くなってから
                case InternalState.Finish: {
                    ret = Finish(deltaTimeMs);
                } break;

                // 消去処理
                case InternalState.Eliminate: {
                    ret = Eliminate(deltaTimeMs);
                } break;

                // スタック反映処理
                case InternalState.PushStack: {
                    ret = PushStack(deltaTimeMs);
                } break;
            }

            return ret;
        }

        /// <summary>
        /// Shared tail of both resize methods: it refreshes the stack count and AI next field,
        /// notifies views, plays the SE, sets mState to the given phase and returns
        /// statePuzzleSkill.
        /// </summary>
        private ObnerixCore.State FinishResize(InternalState state)
        {
            mMatrix.UpdateLineStackCount ();
            // エネミーのネクストフィールドをリセット
            mEngine.AIMoveSelector.Reset();

            // 更新命令
            ObnerixCoreMessaging.GetServer().MessageSend(ObnerixCoreMessaging.MATRIX_UPDATE, null);
            mMatrix.NotifyObservers(ObnerixMatrix.UpdateType.matrix);

            // SE再生
            SoundManager.PlaySE(SoundManager.SEID.stock_open_L_e, 1.0f, 1.0f);

            // ステータス更新
            ObnerixCoreMessaging.GetServer().MessageSend(
                ObnerixCoreMessaging.STATUS_UPDATE, null
                );
            mState = state;
            return ObnerixCore.State.statePuzzleSkill;
        }

        /// <summary>
        /// Shrinks the field from the given current size to 6x22. It keeps the centered 6-column
        /// window of the lowest 11 rows and sends every other mino off as a fading sprite.
        /// </summary>
        public ObnerixCore.ObnerixCore.State ResizeToSkillField(int currentCol, int currentRow)
        {
            // Without the buffer, nothing is captured or animated and only the shared refresh
            // runs.
            if (null == mMinos)
            {
                return FinishResize(InternalState.Apply);
            }

            // Centers the 6-column window: 8 columns give offset 1 (columns 1 to 6) and 12 columns
            // give offset 3 (columns 3 to 8).
            int colOffset = currentCol / 2 - 3;
            if (colOffset < 0)
            {
                colOffset = 0;
            }

            // 退避してからリサイズしないとバッファが死んでげに
            var backupMinos = new List<BackupMinoColor>();
            // A field width of 8 selects the 8x14 source grid below; any other width uses the
            // 12x21 grid.
            bool sizeIsDoubleSizeMin = (8 == currentCol);

            // ここからリサイズ処理
            for (int j = 0; j < 11; j++)
            {
                for (int i = 0; i < 6; i++)
                {
                    // Window cells go straight into the buffer, stock minos included.
                    mMinos[i, j] = mMatrix.GetAt(i + colOffset, j);
                }

                // Side columns are backed up in pairs, left column i and its mirror
                // currentCol-i-1, with positions relative to the window. With 8 columns, column 0
                // becomes -1 and column 7 becomes 6.
                for(int i= 0; i < colOffset; i++) {
                    Mino m = mMatrix.GetAt(i, j);
                    if(null != m){
                        backupMinos.Add(new BackupMinoColor((int)m.GetColor(), i - colOffset, j));
                    }

                    int i2 = currentCol - i - 1;
                    if(0 <= i2){
                        m = mMatrix.GetAt(i2, j);
                        if(null != m){
                            backupMinos.Add(new BackupMinoColor((int)m.GetColor(), i2 - colOffset, j));
                        }
                    }
                }
            }

            // Rows 11 and above are backed up across the full width, since none of them fit the
            // 11-row window.
            for (int j = 11; j < currentRow; j++)
            {
                for (int i = 0; i < currentCol; i++)
                {
                    Mino m = mMatrix.GetAt(i, j);
                    if(null != m){
                        backupMinos.Add(new BackupMinoColor((int)m.GetColor(), i - colOffset, j));
                    }
                }
            }
            // フィールドリサイズとミノマネージャのリサイズ
            mMatrix.Resize(6, 22);
            ObnerixCoreMessaging.GetServer().MessageSend(ObnerixCoreMessaging.MATRIX_RIZE, new MessageParam<ObnerixMain.FieldType>(ObnerixMain.FieldType.Narrow));
            // The tetrimino manager is pointed at the resized matrix and then reinitialized.
            var tMan = mEngine.GetTetriminoManager();
            tMan.ResizeMatrix(mMatrix);
            tMan.Initialize();

            // エフェクト生成部分のパラメータ設定
            int from_cols = (false == sizeIsDoubleSizeMin) ? 12 : 8;
            int from_row = (false == sizeIsDoubleSizeMin) ? 21 : 14;
            var mgr = Singleton<MinoSpriteManager>.GetInstance();
            // Sprites start at 6/from_cols scale: 0.5 when coming from 12 columns and 0.75 when
            // coming from 8.
            float start_scale = 6 / (float)from_cols;
            float fadeTimeSec = 1.2f;
            var gswd = (false == sizeIsDoubleSizeMin) ? gridScale_Wide : gridScale_Normal;
            var gsnw = gridScale_Narrow;
            var gpwd = (false == sizeIsDoubleSizeMin) ? gridPos_Wide : gridPos_Normal;
            var gpnw = gridPos_Narrow;

            // Shared placement. The start is the old grid cell (col+colOffset, row counted down
            // from from_row) and the end is the narrow grid cell with the row counted down from
            // 11. Speed is distance divided by 1.2 s, so every sprite arrives at the same time.
            var calcParam = new _SetupMinoSprite( (md, col, row) => {
                    md.startPos = calcStartPos(gpwd, gswd, col + colOffset, from_row - row);
                    md.endPos = calcEndPos(gpnw, gsnw, col, 11 - row);
                    md.speed = (md.endPos - md.startPos).magnitude / fadeTimeSec;
                    md.startScale = start_scale;
                    md.life = 2.0f;
                    md.playSE = false;
                });

            // 待機中のミノ生成するエフェクト生成
            for (int j = 0; j < 11; j++)
            {
                for (int i = 0; i < 6; i++)
                {
                    // Each kept mino gets a sprite that ends on its matrix cell with endEffect 1;
                    // stock-type minos are also flagged setAsStack.
                    if (null != mMinos[i, j])
                    {
                        var md = new MinoSpriteManager.MinoSpriteData();
                        calcParam(md, i, j);
                        md.endMatrix = new Vector2(i, j);
                        md.color = (int)mMinos[i, j].GetColor();
                        md.endEffect = 1;

                        if (mMinos[i, j].GetMinoType() == DRASANEX.ObnerixCore.MinoType.Type.stock)
                        {
                            md.setAsStack = true;
                        }

                        mgr.CreateMinoSprite(md);
                    }
                }
            }

            // 消えていくミノの生成エフェクト
            backupMinos.ForEach(obj => {
                // Backed-up minos end at (-1,-1), fade out over the same 1.2 s and use endEffect 2
                // instead of 1.
                var md = new MinoSpriteManager.MinoSpriteData();
                calcParam(md, obj.col, obj.row);
                md.endMatrix = new Vector2(-1, -1);
                md.color = obj.color;
                md.fadeOutTime = fadeTimeSec;
                md.endEffect = 2;
                mgr.CreateMinoSprite(md);
            });

            return FinishResize(InternalState.Apply);
        }


        // 狭くなる前での処理
        private ObnerixCore.State Apply(int deltaTimeMs) {
            
            var ret = ObnerixCore.State.statePuzzleSkill;

            // アニメーションが終わったらスキル終了
            if(Singleton<MinoSpriteManager>.GetInstance().MinoSprites == 0) {
                // Runs once all sprites are gone: it refreshes the stack count, AI selector,
                // observers and status, then moves on to Eliminate.
                mMatrix.UpdateLineStackCount ();

                mEngine.AIMoveSelector.Reset();
                mMatrix.NotifyObservers(ObnerixMatrix.UpdateType.matrix);
                ObnerixCoreMessaging.GetServer().MessageSend(ObnerixCoreMessaging.STATUS_UPDATE, null);

                mState = InternalState.Eliminate;
            } else {
                // マトリックスの更新のみを行う
                mMatrix.NotifyObservers(ObnerixMatrix.UpdateType.furthermore);
                // While sprites are still flying, a furthermore and a matrix notification go out
                // every frame.
                mMatrix.NotifyObservers(ObnerixMatrix.UpdateType.matrix);
            }

            return ret;
        }

        /// <summary>
        /// Restores an 8x28 field. It copies the narrow window of up to 6x11 into mMinos, resizes,
        /// and animates each mino into the centered columns of the normal grid.
        /// </summary>
        public ObnerixCore.ObnerixCore.State ReturnToOrigin(int deltaTimeMs)
        {
            if (null == mMinos)
            {
                return FinishResize(InternalState.Finish);
            }

            // Window size is clamped to the current matrix; a 6x22 field gives w 6 and h 11.
            int w = 6 > mMatrix.GetNumColumns() ? mMatrix.GetNumColumns() : 6;
            int h = 11 > mMatrix.GetNumRows() ? mMatrix.GetNumRows() : 11;
            // Column shift that centers w columns inside 8: w of 6 gives cofs 1, so narrow column
            // 0 lands in column 1.
            int cofs = 4 - (w / 2);
            if (cofs < 0)
            {
                cofs = 0;
            }

            // ここからリサイズ処理
            for (int j = 0; j < h; j++)
            {
                for (int i = 0; i < w; i++)
                {
                    mMinos[i, j] = mMatrix.GetAt(i, j);
                }
            }
            // The resize comes after the window has been copied.
            mMatrix.Resize(8, 28);
            ObnerixCoreMessaging.GetServer().MessageSend(ObnerixCoreMessaging.MATRIX_RIZE, new MessageParam<ObnerixMain.FieldType>(ObnerixMain.FieldType.Normal));
            var tMan = mEngine.GetTetriminoManager();
            tMan.ResizeMatrix(mMatrix);


            // エフェクト生成部分のパラメータ設定
            var mgr = Singleton<MinoSpriteManager>.GetInstance();
            float start_scale = 1/0.75f;    // 1 / (6 / 8)
            float fadeTimeSec = 1.2f;
            var gswd = gridScale_Narrow;
            var gsnw = gridScale_Normal;
            var gpwd = gridPos_Narrow;
            var gpnw = gridPos_Normal;

            // 待機中のミノ生成するエフェクト生成
            for (int j = 0; j < 11; j++)
            {
                for (int i = 0; i < 6; i++)
                {
                    if (null != mMinos[i, j])
                    {
                        var md = new MinoSpriteManager.MinoSpriteData();
                        md.color = (int)mMinos[i, j].GetColor();
                        md.startPos     = calcStartPos  (gpwd, gswd, i, 11 - j);
                        // Rows count down from 11 in the narrow grid and from 14 in the normal
                        // grid; speed again makes every sprite arrive after 1.2 s.
                        md.endPos       = calcEndPos    (gpnw, gsnw, i + cofs, 14 - j);
                        md.speed        = (md.endPos - md.startPos).magnitude / fadeTimeSec;
                        md.endMatrix    = new Vector2(i + cofs, j);
                        md.endEffect    = 1;
                        md.startScale   = start_scale;
                        md.life         = 2.0f;
                        md.playSE       = false;
                        mgr.CreateMinoSprite(md);
                    }
                }
            }


            ObnerixCoreMessaging.GetServer().MessageSend(1129, null);

            // The next phase is Finish, which waits for these sprites.
            return FinishResize(InternalState.Finish);
        }

        // 狭くなってから
        private ObnerixCore.State Finish(int deltaTimeMs) {
            var ret = ObnerixCore.State.statePuzzleSkill;

            // Finish never changes mState. Each call made after the sprites are gone reruns the
            // refresh and returns the state from ChangeCurrentTetriminoForSkill.
            if(Singleton<MinoSpriteManager>.GetInstance().MinoSprites == 0) {

                mMatrix.UpdateLineStackCount ();

                mEngine.AIMoveSelector.Reset();

                    mMatrix.NotifyObservers(ObnerixMatrix.UpdateType.matrix);
                    ObnerixCoreMessaging.GetServer().MessageSend(ObnerixCoreMessaging.STATUS_UPDATE, null);

                ret = mEngine.ChangeCurrentTetriminoForSkill(mEngine.GetTetriminoManager().GetTetriminoInfo());
            } else {
                // マトリックスの更新のみを行う
                mMatrix.NotifyObservers(ObnerixMatrix.UpdateType.matrix);
            }

            return ret;
        }

        // 消去処理
        private ObnerixCore.State Eliminate(int deltaTimeMs) {

            var ret = ObnerixCore.State.statePuzzleSkill;

            // Line-clear record for this pass, colored by the skill attribute.
            mLineClearInfo = new LineClearInfo();
            mLineClearInfo.CurrentColor = (Coloring.ID)mAttribute;
            mLineClearInfo.CurrentState = mEngine.GetState();

            // ラインを削除
            int c = QuestMatrixUtils.Eliminate(mMatrix, ref mLineClearInfo);
            // If lines were cleared, PushStack takes over. If none were, the engine returns to
            // falling and the state comes from ChangeCurrentTetriminoForSkill; this class never
            // sets IsDone.
            if ( c > 0 ) {
                mEngine.LineClearCount = mLineClearInfo.LineCount;
                mState = InternalState.PushStack;
            } else {
                if (null != mEngine)
                {
                    mEngine.ReturnToFallingState();
                }

                ret = mEngine.ChangeCurrentTetriminoForSkill(mEngine.GetTetriminoManager().GetTetriminoInfo());
                mLineClearInfo = null;
            }

            // マトリックスの更新のみを行う
            mMatrix.NotifyObservers(ObnerixMatrix.UpdateType.matrix);

            // 特訓スキルのスコアリセット
            if (mEngine != null) {
                mEngine.mScoreSystem.ResetListner ();
            }

            return ret;
        }

        // スタック反映処理
        private ObnerixCore.State PushStack(int deltaTimeMs) {
            var ret = ObnerixCore.State.statePuzzleSkill;

            // タイマ更新
            mStackTimer += deltaTimeMs;

            // 一定時間毎に実行
            if(mStackTimer >= 100) {
                // One trim step per 100 ms, with the remainder kept in mStackTimer.
                mStackTimer -= 100;
                mTrimCount++;

                // Done when TrimLineStack reports completion or after LineClearCount ticks, so 2
                // cleared lines finish on the second tick at the latest.
                if(    mMatrix.TrimLineStack(mLineClearInfo.TopRow) 
                    || mTrimCount >= mEngine.LineClearCount ) {
        
                    // スタックを補充
                    mMatrix.FillLineStack((int)mLineClearInfo.GetNumberOfLineCleared(), Coloring.ID.lightBlue);
                    ObnerixCoreMessaging.GetServer().MessageSend(ObnerixCoreMessaging.STATUS_UPDATE, null);

                    if (null != mEngine) {
                        mEngine.ReturnToFallingState();
                        mEngine.LineClearCount = 0;
                        // Stack color follows the attribute recorded in mLineClearInfo.
                        mEngine.StackAttribute = (int)mLineClearInfo.CurrentColor;
                    }

                    mStackTimer = 0;
                    mTrimCount = 0;
                    // As in Eliminate, the returned state comes from
                    // ChangeCurrentTetriminoForSkill rather than being stateFalling.
                    ret = mEngine.ChangeCurrentTetriminoForSkill(mEngine.GetTetriminoManager().GetTetriminoInfo());
                    mLineClearInfo = null;
                }

                // マトリックスの更新のみを行う
                mMatrix.NotifyObservers(ObnerixMatrix.UpdateType.matrix);
            }

            return ret;
        }

        /// <summary>
        /// Adds one turn; IsApplyEnd compares the total with mApplyTurnNum.
        /// </summary>
        public override void TurnCountUp() {
            ++mTurnCount;
        }

        /// <summary>
        /// True once mTurnCount reaches the limit. A limit of 3 is reached after three TurnCountUp
        /// calls, and a limit of 0 is met at once.
        /// </summary>
        public override bool IsApplyEnd() {
			return ( mTurnCount >= mApplyTurnNum );
        }

        /// <summary>
        /// Reapplies skill data: restarts the turn count and takes the new limit.
        /// </summary>
        public override void SetSkillParam(SkillData.Info info, int attribute) {
            base.SetSkillParam(info, attribute);

            mTurnCount = 0;
            mApplyTurnNum = (int)info.effectRandom1;
        }
        /// <summary>
        /// Restores id, type, turn count and attribute from a PuzzleSkillInfo. Null or any other
        /// type changes nothing, and mApplyTurnNum keeps its current value.
        /// </summary>
        public override void Resume(object data) {

            if (null != data) {
                var info = data as PuzzleData.PuzzleSkillInfo;
                if(null != info) {
                    mId = info.id;
                    mType = (SkillData.SkillType)info.type;
                    mTurnCount = info.turn;
                    mAttribute = info.attribute;
                }
            }
        }
    }
}
