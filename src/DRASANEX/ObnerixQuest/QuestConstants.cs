/*
 * Shared numeric settings for quest play: stock release step timing, empty and invalid row
 * markers, queue lengths, meteor sizes, animation and fall timings, and the default field height.
 * The engine builder uses kQueueTetriminoCount, and PuzzleSkillWideArea.PushStack uses
 * kStackDeltaTimeMs as its step interval.
 */
using UnityEngine;

namespace DRASANEX.ObnerixQuest
{
	public class QuestConstants
	{
		/// <summary>
		/// PushStack trims one stack step each time this many ms have built up.
		/// </summary>
		public const int kStackDeltaTimeMs = 100;

		public const int kAllowOpenStock = 1;
		public const float kMinimumDistanceTetriminoGhost = 0.5f;

		//-1はマトリックスの行が空いている
		public const int kMatrixRowEmpty = -1;

		public const int kInvalidStockRow = -1;

		public const int kQueueTetriminoCount = 3;
		public const int kQueueTetriminoCountTutorial = 7;

		// 降る隕石の数がランダム計算に使われます 大 12 中 9 小 3 1隕石５つ降ると２０ラインだけ削除する  
		public const int kMeteorLowSize = 3;
		public const int kMeteorRandomSize = 9;
		/// <summary>
		/// Sum of the two sizes: 9 + 3 = 12.
		/// </summary>
		public const int kTotalMeteorSize = kMeteorRandomSize + kMeteorLowSize;

		public const int kAllLeftAnimTimeMs = 1000;	// 1秒で左端まで動く早さ
		public const int FirstFallTime = 2000;

		public const int FallingBaseTime = 2000;
		/// <summary>
		/// Used with FallingBaseTime (2000 ms) for fall timing.
		/// </summary>
		public const float FallingAjustValue = 0.12f;
		public const int StackEffectMaxNum = 13;	// ストックエフェクトの最大総数

		public const int kDefaultFieldRaw = 28 ;	// デフォルトのフィールド行数 OBNERIX®COOP Jira#4520
	}
}
