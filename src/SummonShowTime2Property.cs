/*
 * Holds public timing and toggle settings for a summon effect sequence.
 */
using UnityEngine;

// 演出設定項目
public class SummonShowTime2Property : MonoBehaviour {
	// エフェクトの開始時間
	public float _startShowTime;

	// 10連ガチャの専用エフェクトの出現を許可
	public bool _EnableGacha10Effect;

	// ブロック（各エフェクト）のロック時間
	public float[] _startBlockLockTime;

	/// <summary>
	/// Empty, so the fields keep the values assigned in the scene or prefab.
	/// </summary>
	void Awake()
	{
	}
}
