namespace DRASANEX.ObnerixCore
{
    public class GameStatus
    {
        // There are two part of the core that can be set to game running or paused
        // - the Engine is part of the obnerix core and could still be active (gravitation) when the game is paused or loading
        // - the obnerix or marathon controller can be set to game paused status, this is the top call to let the player know this is really out of the game loop

        public enum Id
        {
            /// <summary>
            /// The value count closes the list and is equal to the number of states, so new states
            /// must go before it.
            /// </summary>
            first = 0,
            gameNotStarted = first,
            gameRunning,
            gamePaused,
            gameOver,
            run = gameRunning,
            pause = gamePaused,
            review = gameOver,
            count,
        };
    }
}
