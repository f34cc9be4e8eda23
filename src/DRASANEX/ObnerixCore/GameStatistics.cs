/*
 * Abstract contract for game scoring statistics: updates per locked piece with points and level,
 * cascade and lock notifications, end-of-game duration in milliseconds, and reset.
 */
using UnityEngine;

namespace DRASANEX.ObnerixCore
{
    public abstract class GameStatistics
    {
        public abstract int GetClearedLines();
        public abstract void Update(TetriminoLockedDownInfo moveInfo, int points, int currentLevel = 1);
        public abstract void OnTetriminoLocked();
        public abstract void OnCascadeDone();
        public abstract void OnEndOfGame(int gameDurationMs);
        public abstract void Reset();
    }
}
