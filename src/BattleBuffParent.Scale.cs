using UnityEngine;

public partial class BattleBuffParent
{
	/// <summary>
	/// アイコン数から縮小率を求める.
	/// DEFAULT_MAX_ICON 個までは等倍(一段に8個)、LINE_LIMIT_ICON 個までは一段に収まるよう縮め、
	/// それ以上は LINE_LIMIT_ICON 個の時の縮小率のまま次の段へ折り返す.
	/// </summary>
	/// <returns>縮小率(1で等倍)</returns>
	/// <param name="iconCount">表示するアイコン数</param>
	/// <param name="nodeScale">アイコンを並べるノードに設定する大きさ</param>
	protected float calcScaleRatio( int iconCount, out Vector3 nodeScale )
	{
		float ratio = 1.0f;
		if( iconCount > DEFAULT_MAX_ICON )
		{
			int lineCount = Mathf.Min( iconCount, LINE_LIMIT_ICON );
			ratio = (float)DEFAULT_MAX_ICON / (float)lineCount;
		}
		nodeScale = new Vector3( ratio, ratio, 1.0f );
		return ratio;
	}
}
