/*
 * Keeps the coin balance and several running counters, and awards coins whenever a
 * tetrimino-locked-down message reaches the core messaging server. The constructor registers the
 * handler, so coins are awarded as soon as an instance exists. HandleMessage turns the lock-down
 * result into an amount through GetAwardedLineCoins. UpdateCoins applies that amount to the
 * counters and broadcasts it in a requested-coins-update message. Reset and ResetDeltaCoins clear
 * the per-game and per-resume counters but leave the total untouched.
 */
using System;
using DRASANEX;
using DRASANEX.Messaging;
using UnityEngine;

namespace DRASANEX.ObnerixCore
{
	public class CoinsManager : DRASANEX.Messaging.IHandler
	{	
		private const int kTetriminoLockedDownMessageId = 1038;
		private const int kRequestedCoinsUpdateMessageId = 1081;

		public enum Event
		{
			eventFirst = 0,
			
			coinsUpdate = eventFirst,
			
			eventCount
		}

		public CoinsManager()
		{
			mInGameNumberOfCoinsSinceLastResume = 0;
			mNumberOfCoinsGainedSinceLastResume = 0;
			mNumberOfCoinsGainedInGame = 0;
			ObnerixCoreMessaging.GetServer().AddHandler(this, kTetriminoLockedDownMessageId, false);
		}
		
		public bool HandleMessage(int messageId, object pMessage)
		{
			if (messageId == kTetriminoLockedDownMessageId)
			{
				TetriminoLockedDownInfo pLockDownInfo = (TetriminoLockedDownInfo)pMessage;
				// The combo count is always passed as 0 here, so Rules.GetComboGoalPoints(0) is
				// what gets added to the award.
				int coins = this.GetAwardedLineCoins(pLockDownInfo.GetTetriminoResult(), pLockDownInfo.IsABackToBackMove(), 0);
				if (coins > 0)
				{
					this.UpdateCoins(coins);
				}
			}
			// Returns false in every case, including for the message id it handles.
			return false;
		}
		
		public int GetNumberOfInGameCoinsSinceLastResume()
		{
			return mInGameNumberOfCoinsSinceLastResume;
		}
		
		public int GetNumberOfCoinsGainedSinceLastResume()
		{
			return mNumberOfCoinsGainedSinceLastResume;
		}
		
		public int GetNumberOfCoinsGainedInGame()
		{
			return mNumberOfCoinsGainedInGame;
		}
		
		public void SetNumberOfCoins(int numberOfCoins)
		{		
			mTotalNumberOfCoins = numberOfCoins;
			// A zero delta broadcasts the update message without changing any counter, because the
			// gained counters only grow on positive amounts.
			UpdateCoins(0);
		}
		
		public int GetNumberOfCoins()
		{
			return mTotalNumberOfCoins;
		}
		
		public void OnCoinsCheatApplied(int coins)
		{
			// Unlike UpdateCoins, this changes only the total and sends no update message.
			mTotalNumberOfCoins += coins;
		}
		
		public virtual void Reset()
		{		
			mInGameNumberOfCoinsSinceLastResume = 0;
			mNumberOfCoinsGainedInGame = 0;
			mNumberOfCoinsGainedSinceLastResume = 0;
		}
		
		public virtual void ResetDeltaCoins()
		{		
			mNumberOfCoinsGainedSinceLastResume = 0;
			mInGameNumberOfCoinsSinceLastResume = 0;
		}
		
		// LOCAL FUNCTIONS //
		protected virtual void UpdateCoins(int coins)
		{		
			// A negative amount lowers the total and the in-game counter, but never the two gained
			// counters.
			mTotalNumberOfCoins += coins;
			mInGameNumberOfCoinsSinceLastResume += coins;      
			if (coins > 0)
			{	  
				mNumberOfCoinsGainedSinceLastResume += coins;
				mNumberOfCoinsGainedInGame += coins;
			}   
			ObnerixCoreMessaging.GetServer().MessageSend(kRequestedCoinsUpdateMessageId, new MessageParam< int >(coins));
		}
		
		protected virtual int GetAwardedLineCoins(TetriminoResult result, bool b2bBonus, short comboCount)
		{		
			int awardedPoints = 0;
			switch (result.mRotationSpecialMove)
			{
			case RotationSpecialMove.Type.invalid:
				awardedPoints = this.GetCoinsForLineCleared(result.mLineClearedCount);
				break;
			case RotationSpecialMove.Type.miniTSpin:
				// A mini T-spin earns a flat 2 if it cleared any line, and 0 otherwise.
				awardedPoints = result.mLineClearedCount != 0 ? 2 : 0;
				break;
			case RotationSpecialMove.Type.tSpin:
				awardedPoints = Rules.GetMarathonTSpinGoalPoints(result.mLineClearedCount);
				break;
			}
            
			// The back-to-back bonus adds half the points, rounded down, and applies only when
			// lines were cleared; a triple worth 5 becomes 5 + 2 = 7.
			if (b2bBonus && (result.mLineClearedCount > 0))
			{            
				awardedPoints += awardedPoints >> 1;
			}

			awardedPoints += Rules.GetComboGoalPoints(comboCount);
			
			return awardedPoints;
		}

		protected virtual int GetCoinsForLineCleared(int lineClearedCount)
		{
			int coins = -1;
			// The line count is cast to LineClearMove.Type. typeFirst gives 0, single gives 1,
			// double gives 3, triple gives 5, and any other value falls to the default of 8.
			switch ((LineClearMove.Type)lineClearedCount)
			{
			case LineClearMove.Type.typeFirst:
				coins = 0;
				break;
			case LineClearMove.Type.typeSingle:
				coins = 1;
				break;
			case LineClearMove.Type.typeDouble:
				coins = 3;
				break;
			case LineClearMove.Type.typeTriple:
				coins = 5;
				break;
			default:
				coins = 8;
				break;
			}
			return coins;
		}

		private int mInGameNumberOfCoinsSinceLastResume;
		private int mNumberOfCoinsGainedSinceLastResume;
		private int mNumberOfCoinsGainedInGame;
		private int mTotalNumberOfCoins;
	}
}
