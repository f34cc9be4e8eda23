/*
 * Runs a puzzle skill as a state machine with the same steps and timing as the shift-left skill,
 * but it spreads the minos sideways. Apply empties the upper half, then lifts minos from the two
 * centre columns outward, alternating between the left and right cell on each row.
 * SetLeftMinoEndPos sends left-side minos to empty cells packed against the left edge, and
 * SetRightMinoEndPos sends right-side minos against the right edge. FallMino, Eliminate and
 * PushStack then wait for the sprites, clear lines and update the line stack before play returns
 * to falling.
 */
namespace DRASANEX.ObnerixQuest
{
	public class PuzzleSkillSplit : PuzzleSkillBase 
	{
		enum InternalState
		{
			Apply,
			FallMino,
			Eliminate,
			PushStack
		}
		private const int mFallTime = 120;
		
		private InternalState mState;
		private int mShiftMinoNum;
		
		private DRASANEX.ObnerixCore.LineClearInfo mLineClearInfo = null;
		private int mTrimCount = 0;
		private int mStackTimer = 0;
		
		private System.Collections.Generic.List<MinoSpriteManager.MinoSpriteData> mMinoLeftSpriteList;
		private System.Collections.Generic.List<MinoSpriteManager.MinoSpriteData> mMinoRightSpriteList;
		
		public PuzzleSkillSplit( SkillData.Info info, int attribute, QuestEngine engine ) : 
				base( info.effectType1, info.skillId, attribute, engine )
		{
			mState = InternalState.Apply;
			// Total limit shared by both sides, taken from effectRandom1.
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
			mMinoLeftSpriteList = new System.Collections.Generic.List<MinoSpriteManager.MinoSpriteData>();
			mMinoRightSpriteList = new System.Collections.Generic.List<MinoSpriteManager.MinoSpriteData>();
			
			int numCols = mMatrix.GetNumColumns();
			int numRows = mMatrix.GetNumRows() / 2;
			
			for( int i = DRASANEX.ObnerixCore.MatrixUtils.GetTopMinoRow( mMatrix ); i >= numRows; i-- ){
				mMatrix.ClearLine(i);
			}
			int count = 0;
			// With 10 columns the centre pair is columns 4 and 5, and dx from 0 to 4 reaches
			// columns 4 to 0 on the left and 5 to 9 on the right.
			int centerLeftCol = numCols / 2 - 1;
			int centerRightCol = numCols / 2;
			
			// Each row checks the left cell before the right one, so when the limit is odd the
			// left side gets the extra mino.
			for( int dx = 0; dx < numCols / 2 && count < mShiftMinoNum; dx++ ){
				for( int row = numRows - 1; row >= 0 && count < mShiftMinoNum; row-- ){
					DRASANEX.ObnerixCore.Mino leftMino = mMatrix.GetAt(centerLeftCol - dx, row);
					if( leftMino != null && leftMino.GetMinoType() != DRASANEX.ObnerixCore.MinoType.Type.stock ){
						mMinoLeftSpriteList.Add( CreateMinoSprite(centerLeftCol - dx, row, leftMino) );
						mMatrix.SetAt( null, centerLeftCol - dx, row);
						count++;
					}
					
					// Stops before the right cell once the left pick reaches the limit, so the
					// total never goes past mShiftMinoNum.
					if( count >= mShiftMinoNum ){
						break;
					}
					
					DRASANEX.ObnerixCore.Mino rightMino = mMatrix.GetAt(centerRightCol + dx, row);
					if( rightMino != null && rightMino.GetMinoType() != DRASANEX.ObnerixCore.MinoType.Type.stock ){
						mMinoRightSpriteList.Add( CreateMinoSprite(centerRightCol + dx, row, rightMino) );
						mMatrix.SetAt( null, centerRightCol + dx, row);
						count++;
					}
				}
			}
			
			// Both target passes run after every pick has been removed, so freed cells count as
			// empty destinations.
			SetLeftMinoEndPos( numCols, numRows );
			
			SetRightMinoEndPos( numCols, numRows );

			mMatrix.NotifyObservers( 12 );
			
			mState = InternalState.FallMino;
			return DRASANEX.ObnerixCore.ObnerixCore.State.statePuzzleSkill;
		}
		
		public DRASANEX.ObnerixCore.ObnerixCore.State FallMino( int deltaTimeMs )
		{
			DRASANEX.ObnerixCore.ObnerixCore.State state = DRASANEX.ObnerixCore.ObnerixCore.State.statePuzzleSkill;
			
			// Waits until the sprite manager reports no sprites, notifying observers on every
			// call.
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
			// A result above zero goes on to PushStack; otherwise the skill finishes here and play
			// returns to the falling state.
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
				// Runs whether or not any line was cleared.
				mEngine.mScoreSystem.ResetListner();
			}
			
			return state;
		}
		
		private DRASANEX.ObnerixCore.ObnerixCore.State PushStack( int deltaTimeMs )
		{
			DRASANEX.ObnerixCore.ObnerixCore.State state = DRASANEX.ObnerixCore.ObnerixCore.State.statePuzzleSkill;
			
			// Time carries over, so one step runs per 100 ms and a 250 ms delta runs a single
			// step, keeping 150 ms for the next.
			mStackTimer += deltaTimeMs;
			
			if( mStackTimer >= 100){
				mStackTimer -= 100;
				
				// On finishing, it fills the stack with one light blue line per cleared line,
				// sends message 1117, hands the clear colour to the engine and resets the timer
				// and counters.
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
		
		private void SetLeftMinoEndPos( int limitCol, int limitRow )
		{
			if( mMinoLeftSpriteList == null ){
				return;
			}
			
			// Fills the left half from column 0 toward the centre, row 0 upward in each column;
			// with 10 columns, columns 0 to 4 are used.
			for( int count = 0, dx = 0; dx < limitCol / 2 && count < mMinoLeftSpriteList.Count; dx++ ){
				
				// Occupied cells are skipped, and count advances only when a sprite is assigned,
				// so sprites keep their pick order.
				for( int j = 0; j < limitRow && count < mMinoLeftSpriteList.Count; j++ ){
					DRASANEX.ObnerixCore.Mino mino = mMatrix.GetAt(dx, j);
					if( mino != null   ){
						continue;
					}
					mMinoLeftSpriteList[count].endPos = new UnityEngine.Vector2( (float)dx, (float)(j+1));
					mMinoLeftSpriteList[count].endMatrix = new UnityEngine.Vector2( (float)dx, (float)j);
					PuzzleSkillEffectInfo effectInfo = new PuzzleSkillEffectInfo( 4, mMinoLeftSpriteList[count] );
					
					DRASANEX.ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend( 1109, effectInfo );
					
					// Sprites still unassigned when the half runs out of empty cells get no end
					// position and no 1109 message.
					count++;
				}
			}
		}
		
		private void SetRightMinoEndPos( int limitCol, int limitRow )
		{
			if( mMinoRightSpriteList == null ){
				return;
			}
			
			// Mirrors the left pass, working inward from the rightmost column; with 10 columns,
			// columns 9 down to 5 are used.
			for( int count = 0, dx = limitCol - 1; dx >= limitCol / 2 && count < mMinoRightSpriteList.Count; dx-- ){
				
				for( int j = 0; j < limitRow && count < mMinoRightSpriteList.Count; j++ ){
					DRASANEX.ObnerixCore.Mino mino = mMatrix.GetAt(dx, j);
					if( mino != null   ){
						continue;
					}
					mMinoRightSpriteList[count].endPos = new UnityEngine.Vector2( (float)dx, (float)(j+1));
					mMinoRightSpriteList[count].endMatrix = new UnityEngine.Vector2( (float)dx, (float)j);
					PuzzleSkillEffectInfo effectInfo = new PuzzleSkillEffectInfo( 4, mMinoRightSpriteList[count] );
					
					DRASANEX.ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend( 1109, effectInfo );
					
					count++;
				}
			}
		}
		
		/// <summary>
		/// Builds the flight data for one mino; startPos uses row+1, the same one-row offset as
		/// endPos in the target passes.
		/// </summary>
		private MinoSpriteManager.MinoSpriteData CreateMinoSprite( int col, int row, DRASANEX.ObnerixCore.Mino mino )
		{
			MinoSpriteManager.MinoSpriteData data;
			
			data = new MinoSpriteManager.MinoSpriteData();
			data.color	  = (int)mino.GetColor();
			data.startPos = new UnityEngine.Vector2( (float)col, (float)(row+1) );
			data.speed	  = 200.0f;
			data.accell	  = 1200.0f;
			data.life     = 2.0f;
			data.endEffect = 1;
			data.playSE = true;
			
			return data;
		}
	}
}
