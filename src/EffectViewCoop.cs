/*
 * Aims the coop line-stock effect at the position from getPlayerPosBy2D, and falls back to the
 * base target when there is none.
 */
using UnityEngine;

public class EffectViewCoop : EffectView {
	public EffectViewCoop(ObnerixMain main) : base(main) {
	}

	public EffectViewCoop(ObnerixMainCoop main) : base(main) {
	}

	protected override Vector3 getLineStockEffectTarget() {

		//-v1.4.3p3 相手プレイヤー基準にするため
		ObnerixMainCoop main = mMain as ObnerixMainCoop;
		Vector3 targetPos = Vector3.zero;
		if (null != main) {
			targetPos = main.getPlayerPosBy2D();
		}
		// A zero vector counts as no position, whether it comes from a non-coop main or from the
		// call itself.
		if (Vector3.zero == targetPos) {
			targetPos = base.getLineStockEffectTarget();
		}

		return targetPos;
	}
}
