/*
 * Runs a puzzle skill as a state machine driven by repeated UpdateState calls. Apply empties the
 * upper half of the matrix and lifts up to a set number of non-stock minos out of the lower half,
 * starting from the right edge, and sends each one flying to empty cells filled from the left
 * edge. FallMino waits for the sprites to land, Eliminate clears completed lines, and PushStack
 * updates the line stack on a 100 ms tick before returning to the falling state.
 */
namespace DRASANEX.ObnerixQuest
{
	public class PuzzleSkillShiftLeft : PuzzleSkillBase
	{
		/// <summary>
		/// Each handler moves mState to the next step; Eliminate can end the skill without reaching
		/// PushStack.
		/// </summary>
		enum InternalState
		{
			Apply,
			FallMino,
			Eliminate,
			PushStack
		}
		private const int mFallTime = 120;
		
		private InternalState mState;
		/// <summary>
		/// Upper limit on how many minos Apply lifts, taken from effectRandom1 and truncated to
		/// int.
		/// </summary>
		private int mShiftMinoNum;
		
		private DRASANEX.ObnerixCore.LineClearInfo mLineClearInfo = null;
		private int mTrimCount = 0;
		private int mStackTimer = 0;
		
		private System.Collections.Generic.List<MinoSpriteManager.MinoSpriteData> mMinoSpriteList;
		
		public PuzzleSkillShiftLeft( SkillData.Info info, int attribute, QuestEngine engine ) : base( info.effectType1, info.skillId, attribute, engine )
		{
			mState = InternalState.Apply;
			mShiftMinoNum = (int)info.effectRandom1;
			
			mLineClearInfo = null;
			mTrimCount = 0;
			mStackTimer = 0;
		}
		
		public override DRASANEX.ObnerixCore.ObnerixCore.State UpdateState(int deltaTimeMs)
		{
			DRASANEX.ObnerixCore.ObnerixCore.State state = DRASANEX.ObnerixCore.ObnerixCore.State.statePuzzleSkill;
			
			switch( mState ){
			case InternalState.Apply:
				state = Apply( deltaTimeMs );
				break;
				
			case InternalState.FallMino:
				state = FallMino( deltaTimeMs );
				break;
				
			case InternalState.Eliminate:
				state = Eliminate( deltaTimeMs );
				break;
				
			case InternalState.PushStack:
				state = PushStack( deltaTimeMs );
				break;
			}
			return state;
		}
		
		private DRASANEX.ObnerixCore.ObnerixCore.State Apply( int deltaTimeMs )
		{
			mMinoSpriteList = new System.Collections.Generic.List<MinoSpriteManager.MinoSpriteData>();
			
			int count = 0;
			// Only the lower half of the rows is searched and refilled; with 20 rows that is rows
			// 0 to 9.
			int numRows = mMatrix.GetNumRows() / 2;
			int numCols = mMatrix.GetNumColumns();
			
			// Clears every row from the one GetTopMinoRow returns down to numRows, so nothing is
			// left in the upper half.
			for( int i = DRASANEX.ObnerixCore.MatrixUtils.GetTopMinoRow( mMatrix ); i >= numRows; i-- ){
				mMatrix.ClearLine(i);
			}
			
			// Scans columns from the right and each column from row numRows-1 down to 0, skipping
			// empty cells and stock minos; with a limit of 3 and a full rightmost column, that
			// column's top three lower-half cells are taken.
			for( int i = numCols - 1; i >= 0 && count < mShiftMinoNum; i-- ){
				for( int j = numRows - 1; j >= 0 && count < mShiftMinoNum; j-- ){
					DRASANEX.ObnerixCore.Mino mino = mMatrix.GetAt(i, j);
					if( mino != null && mino.GetMinoType() != DRASANEX.ObnerixCore.MinoType.Type.stock ){
						MinoSpriteManager.MinoSpriteData data = new MinoSpriteManager.MinoSpriteData();
						data.color	  = (int)mino.GetColor();
						// Sprite positions sit one row above matrix rows: startPos and endPos use
						// row+1, while endMatrix keeps the plain cell.
						data.startPos = new UnityEngine.Vector2( (float)i, (float)(j+1) );
						data.speed	  = 200.0f;
						data.accell	  = 1200.0f;
						data.life     = 2.0f;
						data.endEffect = 1;
						data.playSE = true;
						
						mMinoSpriteList.Add( data );
						// The cell is freed at once, so the target pass below may choose it as a
						// destination.
						mMatrix.SetAt( null, i, j);
						count++;
					}
				}
			}
			
			if( mMinoSpriteList.Count > 0 ){
				// Sprites are matched in pick order to empty cells scanned from column 0 rightward
				// and row 0 upward, and i advances only on a match; sprites left over when empty
				// cells run out get no end position and no 1109 message.
				for( int i = 0, j = 0; j < numCols && i < mMinoSpriteList.Count; j++ ){
					
					for( int k = 0; k < numRows && i < mMinoSpriteList.Count; k++ ){
						DRASANEX.ObnerixCore.Mino mino = mMatrix.GetAt(j, k);
						if( mino != null   ){
							continue;
						}
						mMinoSpriteList[i].endPos = new UnityEngine.Vector2( (float)j, (float)(k+1));
						mMinoSpriteList[i].endMatrix = new UnityEngine.Vector2( (float)j, (float)k);
						PuzzleSkillEffectInfo effectInfo = new PuzzleSkillEffectInfo( 4, mMinoSpriteList[i] );	
						DRASANEX.ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend( 1109, effectInfo );
						
						i++;
					}
				}
			}
			
			mMatrix.NotifyObservers( 12 );
			
			mState = InternalState.FallMino;
			return DRASANEX.ObnerixCore.ObnerixCore.State.statePuzzleSkill;
		}
		
		public DRASANEX.ObnerixCore.ObnerixCore.State FallMino( int deltaTimeMs )
		{
			DRASANEX.ObnerixCore.ObnerixCore.State state = DRASANEX.ObnerixCore.ObnerixCore.State.statePuzzleSkill;
			
			// Waits until the sprite manager reports no sprites; observers are notified on every
			// call while waiting.
			if( Singleton<MinoSpriteManager>.GetInstance().MinoSprites == 0 ){
				mState = InternalState.Eliminate;
			}
			
			mMatrix.NotifyObservers( 10 );
			
			return state;
		}
		
		private DRASANEX.ObnerixCore.ObnerixCore.State Eliminate( int deltaTimeMs )
		{
			DRASANEX.ObnerixCore.ObnerixCore.State state = DRASANEX.ObnerixCore.ObnerixCore.State.statePuzzleSkill;
			//		消去処理の情報クリア
			mLineClearInfo = new DRASANEX.ObnerixCore.LineClearInfo();
			//		FeverモードかChainモードかのセット
			mLineClearInfo.CurrentColor = (DRASANEX.ObnerixCore.Coloring.ID)mAttribute;
			mLineClearInfo.CurrentState = mEngine.GetState();
			// A result above zero hands LineCount to the engine and moves on to PushStack;
			// otherwise the skill ends here and play returns to falling.
			if( QuestMatrixUtils.Eliminate( mMatrix, ref mLineClearInfo ) > 0 ){
				
				mEngine.LineClearCount = mLineClearInfo.LineCount;
				
				UnityEngine.Debug.Log( "PuzzleSkillShiftLeft.Eliminate: " + (DRASANEX.ObnerixCore.Coloring.ID)mAttribute );
				
				mState = InternalState.PushStack;
				mMatrix.NotifyObservers( 10 );
			}else{
				if( mEngine != null ){
					mEngine.ReturnToFallingState();
				}
				state = DRASANEX.ObnerixCore.ObnerixCore.State.stateFalling;
			
				mLineClearInfo = null;
				
				IsDone = true;
			}

			if( mEngine != null ){
				mEngine.mScoreSystem.ResetListner();
			}
			
			return state;
		}
		
		private DRASANEX.ObnerixCore.ObnerixCore.State PushStack( int deltaTimeMs )
		{
			DRASANEX.ObnerixCore.ObnerixCore.State state = DRASANEX.ObnerixCore.ObnerixCore.State.statePuzzleSkill;
			
			// Leftover time carries over, so a 130 ms delta fires one step and keeps 30 ms toward
			// the next.
			mStackTimer += deltaTimeMs;
			
			if( mStackTimer >= 100){
				mStackTimer -= 100;
				
				// On finishing, it fills the stack with as many light blue lines as were cleared
				// and stores the clear colour as the engine's stack attribute.
				if( mMatrix.TrimLineStack( mLineClearInfo.TopRow ) || mTrimCount >= mEngine.LineClearCount ){
					mMatrix.FillLineStack( (int)mLineClearInfo.GetNumberOfLineCleared(), DRASANEX.ObnerixCore.Coloring.ID.lightBlue );
					
					DRASANEX.ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend( 1117, null );

					if( mEngine != null ){
						mEngine.ReturnToFallingState();
						mEngine.LineClearCount = 0;
						mEngine.StackAttribute = (int)mLineClearInfo.CurrentColor;
					}
					mStackTimer = 0;
					mTrimCount = 0;
					state = DRASANEX.ObnerixCore.ObnerixCore.State.stateFalling;
		
					mLineClearInfo = null;
		
					IsDone = true;
				}
				
				mMatrix.NotifyObservers( 10 );
			}
			
			return state;
		}
	}
}
