/*
 * Extends the puzzle grid with line stacks, which are rows of stock minos built up from row 0 and
 * counted in mLineStackCount. TrimLineStackAll clears full and stock rows and shifts the remaining
 * rows to higher indices. It then calls FillLineStack to rebuild that many stock rows from row 0
 * upward, while ClearLine keeps the count in step as stock rows vanish. FillLineStack also picks
 * the old and new stack colors and sets stackFlashY, after which repeated UpdateStackColor calls
 * sweep the new color downward one row at a time. The field type is carried through Save and Load.
 */
using UnityEngine;
using DRASANEX.ObnerixCore;
using static DRASANEX.ObnerixCore.Coloring;

namespace DRASANEX.ObnerixQuest
{
    public partial class QuestMatrix : Matrix {
        /// <summary>
        /// Number of stock rows; FillLineStack and UpdateLineStackCount set it from a scan, while
        /// LineCount and ClearLine adjust it in place.
        /// </summary>
        int    mLineStackCount;
        ObnerixMain.FieldType mFieldType;

        public ID oldColor, newColor;
        /// <summary>
        /// Row the color sweep reaches next: rows from here up to the top stock row already have
        /// newColor, rows below still show oldColor, and zero ends the sweep.
        /// </summary>
        public int stackFlashY;
        float timeElapsed = 0;

        public QuestMatrix(int matrixColumns, int matrixRows) : base(matrixColumns, matrixRows)
        {
            mLineStackCount = 0;
            mFieldType      = ObnerixMain.FieldType.Normal;
        }

        /// <summary>
        /// Indexed by (count-1)/3 clamped to 0..4, so counts 1 to 3 take the first entry, 4 to 6
        /// the second, and 13 or more the last.
        /// </summary>
        static ID[] stackColor = new ID[] {
            ID.lightBlue, ID.green, ID.yellow, ID.first, ID.red
        };

        /// <summary>
        /// Scans from clearLineTopRow down to row 0 counting empty rows; once any are seen, each
        /// non-empty, non-stock row below moves one index higher. Empty rows 5 and 4 above content
        /// at row 3 leave a gap count of 2, so the result is false.
        /// </summary>
        public bool TrimLineStack(int clearLineTopRow) {
            int lineClearConut = 0;
            int stackConut    = 0;
            int column        = GetNumColumns();
            int row;

            for( row=clearLineTopRow; row >= 0; row-- ) {
                if(  MatrixAnalyser.AnalyseRow( this, row, MatrixAnalyser.RowPattern.rowPatternEmpty ) == true ) {		//空白行を検出した
                    lineClearConut++;
                    continue;
                }
                if(  lineClearConut > 0
                    && MatrixAnalyser.AnalyseRow( this, row, MatrixAnalyser.RowPattern.rowPatternStock ) == false ) {	//消去対象行があり、解放行でなかった場合
                    stackConut = lineClearConut;
                    for( int j=0; j < column; j++ ) {
                        MatrixUtils.MoveMino( this, j, row, j, row+1 );
                    }
                }
            }

            return stackConut <= 1;		//下に１行の空白行以外の空白が無かった
        }

        /// <summary>
        /// Clears each full or stock row from the top mino row down and moves the other non-empty
        /// rows up by the number cleared so far, then rebuilds that many stock rows. Stock rows 0
        /// and 1 plus a full row 3 give 3 clears; ClearLine drops LineCount to 0, and
        /// FillLineStack(3) builds three stock rows.
        /// </summary>
        public bool TrimLineStackAll() { 
            int lineClearConut = 0;
            int column        = GetNumColumns();
            int clearLineTopRow = MatrixUtils.GetTopMinoRow( this );
            int row, j;

            for( row=clearLineTopRow; row >= 0; row-- ) {
                if(  MatrixAnalyser.AnalyseRow( this, row, MatrixAnalyser.RowPattern.rowPatternFull ) == true   ||
                    MatrixAnalyser.AnalyseRow( this, row, MatrixAnalyser.RowPattern.rowPatternStock ) == true )	{	//揃ってる行または、解放行であった場合
                    lineClearConut++;
                    ClearLine( row );
                    continue;
                }
                //消える行を下まで下げる
                if( MatrixAnalyser.AnalyseRow( this, row, MatrixAnalyser.RowPattern.rowPatternEmpty ) == true ) {
                    continue;
                }
                if(  lineClearConut > 0 ) {
                    for( j=0; j < column; j++ ) {
                        MatrixUtils.MoveMino( this, j, row, j, row+lineClearConut );
                    }
                } 
            }

            bool ret = lineClearConut >= 1;		//ラインを消した
			//スタックを消したらその分のスタックを設置する
			if( ret == true ) {
				FillLineStack( lineClearConut, ID.lightBlue );
			}
            return ret;
        }

        public bool FillLineStack(int clearLine, ID color ) {
            // The stock rows left plus the rows just cleared; this sets newColor and where the
            // sweep starts.
            int count = mLineStackCount + clearLine;
            int column   = GetNumColumns();
            int row      = GetNumRows();
            int row_count = 0, line_count = 0;

            stackFlashY = count;
            // C# integer division truncates toward zero, so a count of 0 gives (-1)/3 = 0 and
            // still uses the first color.
            newColor    = stackColor[ Mathf.Clamp( (count-1)/3, 0, 4 ) ];
            oldColor    = stackColor[ Mathf.Clamp( (mLineStackCount-1)/3, 0, 4 ) ];
            timeElapsed = 0;

            // Walks up from row 0 until clearLine empty rows are filled; stock rows on the way are
            // recolored and counted but do not use up clearLine, and other rows are skipped.
            for( int i=0; (i < row) && (row_count < clearLine); i++ ) {
                if(  MatrixAnalyser.AnalyseRow( this, i, MatrixAnalyser.RowPattern.rowPatternEmpty ) == true ) {
                    for( int j=0; j < column; j++ ) {
                        Mino mino = new Mino();
                        //色設定
                        if( i < 2 && !ObnerixMain.isOneTouch ) {
                            mino.SetColor(ID.darkBlue);
                        }else{
                            mino.SetColor(oldColor);
                        }
                        mino.SetMinoType( MinoType.Type.stock );
                        SetAt( mino, j, i );
                    }
                    line_count++;
                    row_count++;
                }else if(  MatrixAnalyser.AnalyseRow( this, i, MatrixAnalyser.RowPattern.rowPatternStock ) == true ) {
                    for( int j=0; j < column; j++ ) {
                        Mino mino = GetAt( j, i );
                        if( mino != null ) {
                            if( i < 2 && !ObnerixMain.isOneTouch ) {
                                mino.SetColor(ID.darkBlue);
                            }else{
                                mino.SetColor(oldColor);
                            }
                        }
                    }
                    line_count++;
                }
            }

            // Only stock rows met before the loop stopped are counted.
            mLineStackCount = line_count;
            return true;
        }

        /// <summary>
        /// Empties rowCount only when it is a stock row, then recounts every row; returns true once
        /// no stock rows remain.
        /// </summary>
        public bool LineStackRelease(int rowCount) {
            if(  MatrixAnalyser.AnalyseRow( this, rowCount, MatrixAnalyser.RowPattern.rowPatternStock ) == true ) {
                for( int i=0; i < mNumColumns; i++ ) {
                    SetAt( null, i, rowCount );
                }
            }
 
            mLineStackCount = UpdateLineStackCount();
            if(  mLineStackCount <= 0 ) { 
                return true;
            }else{
                return false;
            }
        }
        public void ClearLineStack() {
            for( int i=0; i < mNumRows; i++ ) {
                if(  MatrixAnalyser.AnalyseRow( this, i, MatrixAnalyser.RowPattern.rowPatternStock ) == true ) {
                    for( int j=0; j < mNumColumns; j++ ) {
                        SetAt( null, j, i );
                    }
                }
            }
            mLineStackCount = 0;
        }
        public override void Reset() {
            base.Reset();

            mLineStackCount       = 0;
        }

        public override void ClearLine(int row) {
            // Checked before base.ClearLine empties the row, since afterwards it can no longer be
            // recognized as stock.
            if(  MatrixAnalyser.AnalyseRow( this, row, MatrixAnalyser.RowPattern.rowPatternStock ) == true ) {
                LineCount--;
            }
            base.ClearLine(row);
        }

        public override bool IsAllCleared() {
            if( GetHightestRow() < 0 || QuestMatrixUtils.IsOnlyLineStackInMatrix( this ) ) {
                return true;
            }
            return false;
        }
        public int LineCount {
            // Negative values clamp to 0, and the sweep position follows the new count.
            set {
                mLineStackCount = value;
                if( mLineStackCount < 0 ) { 
                    mLineStackCount = 0;
                }
                stackFlashY = mLineStackCount;
            }
            get { 
                return mLineStackCount; 
            }
        }
        public int UpdateLineStackCount() {
            mLineStackCount = 0;
            for( int i=0; i < mNumRows; i++ ) {
                if(  MatrixAnalyser.AnalyseRow( this, i, MatrixAnalyser.RowPattern.rowPatternStock ) == true ) {
                    mLineStackCount++;
                }
            }
            return mLineStackCount;
        }
        public int GetNumVisibleRows() {
            return mNumRows / 2;
        }

        /// <summary>
        /// Recolors stock rows 0 and 1: dark blue when one-touch is off, otherwise oldColor below
        /// stackFlashY and newColor from there on.
        /// </summary>
        public void UpdateStackBottomColor() {
            int column        = GetNumColumns();
            for( int n=0; n < 2; n++ ) {
                if( MatrixAnalyser.AnalyseRow( this, n, MatrixAnalyser.RowPattern.rowPatternStock ) == true ) {
                    ID id;
                    if( !ObnerixMain.isOneTouch ) {
                        id = ID.darkBlue;
                    }else if( n < stackFlashY ) {
                        id = oldColor;
                    }else{
                        id = newColor;
                    }
                    for( int j=0; j < column; j++ ) {
                        Mino mino = GetAt( j, n );
                        if( mino != null ) {
                            mino.SetColor(id);
                        }
                    }
                }
            }
            NotifyObservers(2);
        }

        /// <summary>
        /// Called per frame; each time more than 0.1 s has built up, stackFlashY steps down and
        /// that row gets newColor. From 3, rows 2, 1 and 0 change over about 0.3 s, but with
        /// one-touch off rows 0 and 1 are passed over and stay dark blue.
        /// </summary>
        public void UpdateStackColor() {
            if( stackFlashY == 0 ) { 
                return; 
            }
            int column = GetNumColumns();
            timeElapsed += Time.deltaTime;
            if( 0.1f < timeElapsed ) {
                // Subtracting keeps the leftover time, and at most one row changes per call even
                // after a long frame.
                timeElapsed -= 0.1f;
                stackFlashY--;
                if( stackFlashY < 2 && !ObnerixMain.isOneTouch ) {
                    return;
                }
                for( int j=0; j < column; j++ ) {
                    Mino mino = GetAt( j, stackFlashY );
                    if( mino != null ) {
                        mino.SetColor( newColor );
                    }
                }
                NotifyObservers(2);
            }
        }

        public ObnerixMain.FieldType FieldType {
            set {
                mFieldType = value;
            }
            get { 
                return mFieldType; 
            }
        }

        //セーブ
        public override void Save(PuzzleData.ObnerixPlayInfo playInfo) {		
            if( playInfo == null ) {
                return;
            }
            
            base.Save(playInfo);
            playInfo.fieldType = mFieldType;
        }

        //ロード
        public override void Load(PuzzleData.ObnerixPlayInfo playInfo) {
            if( playInfo == null ) {
                return;
            }
            
            base.Load(playInfo);
            mFieldType = playInfo.fieldType;
        }

    }
}
