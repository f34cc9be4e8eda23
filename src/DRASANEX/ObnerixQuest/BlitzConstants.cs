/*
 * Compile-time settings for Blitz mode, kept together on one class: board width, queue and hold
 * sizes, one-touch thresholds, leaderboard and coin caps, frenzy and power-up pacing, and limits
 * on animations. Every member is a const, so its value is copied into each referencing assembly
 * when that assembly is compiled, and changing a value needs those callers rebuilt.
 */
namespace DRASANEX.ObnerixQuest
{
    public class BlitzConstants
    {
        public const int kBlitzGameLevel = 1;
        /// <summary>
        /// 1000 * 10 gives 10000 ms, so flashing begins in the last ten seconds.
        /// </summary>
        public const int kBlitzGameTimeStartFlashingMS = 1000 * 10; // in milliseconds
        public const int kMatrixTotalColumns = 7;
        /// <summary>
        /// This cap is 3, while the queue count on the next line shows only 1 piece.
        /// </summary>
        public const int kBlitzMaxQueueTetriminoCount = 3;
        public const int kBlitzQueueTetriminoCount = 1;

        public const int kNumHolds = 1;

        public const int kOneTouchDragSensitivity = 20;      // in pixels.
        /// <summary>
        /// Integer math, multiply first: 20 * 2 = 40, then 40 / 5 = 8 pixels. Dividing first would
        /// round differently for other drag values.
        /// </summary>
        public const int kOneTouchColSensitivity = kOneTouchDragSensitivity * 2 / 5; // in pixels

        public const bool kEnableOneTouchDrop = true;
        public const bool kEnableOneTouchDragging = true;

        public const int kMaxFriendsInLeaderboard = 50;

        private const uint kBlitzBaseScoreMultiplier = 10;
        public const int kSpawnMagicMinosLineReq = 4;
        public const int kNumberOfPowerUpInGame = 3;

        private const uint kBlitzLandFillPowerUpNbMinoToFill = 5;
        public const int kBlitzInitialNumberOfLife = 1;
        public const int kMaxBlitzCoinsInAGame = 9999;

        public const int kRippleMaxBrokenMino = 15;
        public const int kBestFitRowsFromTopPos = 1;
        public const int kBlitzDefaultPowerUpLevel = 1;

        public const int kAiPlayPowerUpPosition = 2;
        public const int kScoreBoostMultiplier = 2;
        public const int kTetrominoRainPerFrame = 4;
        public const int kLastHurrahActionTime = 1000;

        public const int kInitialFrenzy = 0;
        public const int kFrenzySize = 7;
        public const int kFrenzyReset = 2;
        public const int kFrenzyInvalidMoves = 7;
        private const bool kDropLinesOnInvalid = false;
        private const bool kDropLinesOnFrezyExit = false;
        public const int kFrenzyGarbageRows = 5;
        public const int kFrenzyGapIncreaseInterval = 10;
        public const int kFrenzyGapMinGaps = 1;
        public const int kFrenzyGapMaxGaps = 4;

        public const int kFrenzyGarbageAddBackAt = 5;

        public const int kPowerUpPace = 7;
        public const int kPowerUpBagSize = 3;
        public const int kMaxActivePowerUps = 3;
        public const int kPowerUpBagCount = 1;

        /// <summary>
        /// Min and max are both 1, so the first finisher offer comes after a fixed count rather
        /// than a random one.
        /// </summary>
        public const int kInitialOfferFinisherAfterMin = 1;
        public const int kInitialOfferFinisherAfterMax = 1;

        /// <summary>
        /// Later offers use the range 2 to 3, which is wider than the initial one.
        /// </summary>
        public const int kOfferFinisherAfterMin = 2;
        public const int kOfferFinisherAfterMax = 3;

        public const int kLineClearMaxAnimations = 20;

        public const int kMaxPowerUpClearAnimations = 12;
        public const int kMaxFireworks = 10;
    }
}
