/*
 * Counts down from 30 seconds while continue-limit mode is on and shows the whole seconds on
 * BattleProgress. The display is written only when that number changes. At zero it sends the
 * ChangeContinueTimerLimit message. StartContinueTimer and EndContinueTimer switch the mode and
 * visibility, and Update must be fed each frame's delta.
 */
using UnityEngine;
using DRASANEX.ObnerixCore;

public class ContinueTimer
{
	private const float TIMER_MAX = 30.0f;
	
	private BattleProgress battleProgress;
	
	private bool isContinueLimitMode;
	
	private float continueTimerCount;
	
	/// <summary>
	/// Starts at -1 so the first count is always pushed. 29.7 seconds shows as 29.
	/// </summary>
	private int preContinueTimerCount = -1;
	
	public void SetBattleProgress( BattleProgress bp ){
		battleProgress = bp;
	}
	
	public void Update( float deltaTime ){
		if( isContinueLimitMode ){
			continueTimerCount -= deltaTime;
			if( continueTimerCount <= 0.0f ){
				continueTimerCount = 0.0f;
				SetContinueTimerCount();
				sendContinueTimerLimit();
			} else {
				SetContinueTimerCount();
			}
		}
	}
	
	private void ResetContinueTimer(){
		continueTimerCount = TIMER_MAX;
		SetContinueTimerCount();
	}
	
	private void SetContinueTimerCount(){
		if( battleProgress == null ) return;
        
        if( isContinueLimitMode && preContinueTimerCount != (int)continueTimerCount ){
        	preContinueTimerCount = (int)continueTimerCount;
        	battleProgress.ContinueTimer = preContinueTimerCount;
        }
	}
	
	private void SetVisible( bool enable ){
		if( battleProgress == null ) return;
		if( isContinueLimitMode ){
			battleProgress.setContinueTimerVisible( enable );
			SetContinueTimerCount();
		} else {
			battleProgress.setContinueTimerVisible( false );
		}
	}
	
	private void sendContinueTimerLimit(){
		DRASANEX.ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend( (int)DRASANEX.ObnerixQuest.ObnerixMessage.ChangeContinueTimerLimit, null );
	}
	
	/// <summary>
	/// Passing reset false resumes the time left instead of restarting at 30.
	/// </summary>
	public void StartContinueTimer( bool reset = true ){
		isContinueLimitMode = true;
		if( reset ){
			ResetContinueTimer();
		}
		SetVisible( true );
	}
	
	public void EndContinueTimer(){
		isContinueLimitMode = false;
		SetVisible( false );
	}
}
