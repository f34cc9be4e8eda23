/*
 * Declares fixed layer numbers for monsters and their effects. The values are set explicitly and
 * are not consecutive.
 */
using UnityEngine;

public partial class GUIManager
{
	/// <summary>
	/// 描画レイヤー番号(カメラのカリングマスクと対応).
	/// </summary>
	public enum Layers
	{
		monster				= 9,	//!< モンスター
		use_like_monster	= 12,	//!< モンスターと同じカメラで描く物(台座・ミノなど)
		monster_effect		= 13,	//!< モンスターのエフェクト
	}
}
