using UnityEngine;

namespace ObneRix.Event
{
	/// <summary>
	/// 絆アイコンクラス
	/// </summary>
    public class IconBonds : IconBase
    {
		private const float STEP_UNIT = 20.0f;			//20%間隔
		protected float maxIconWidth;					//アイコンの最大幅


		/// <summary>
		/// Step設定
		/// </summary>
		public void SetStep(int step) {
			if(null == iconSpr) {
				return;
			}

			// Input runs from 0 to 100 and becomes 0 to 20 steps; 57 gives 11, so the width is
			// 11/20 = 55% of the full width.
			step/=5;	//実際は最大20刻み
			// Anything below 5 rounds down to zero and hides the icon.
			if(step == 0) {		//0なら隠す
				iconSpr.enabled = false;
				return;
			}

			iconSpr.enabled = true;

			Vector3 scale = iconSpr.cachedTransform.localScale;
			// maxIconWidth stays 0 if postInitProc found no icon sprite.
			scale.x = (step / STEP_UNIT) * maxIconWidth;
			iconSpr.cachedTransform.localScale = scale;
		}	//SetStep()


		//初期化後処理
		protected override void postInitProc() {
			if(null == iconSpr) {
				return;
			}

			//基本幅取得
			maxIconWidth = iconSpr.sprite.outer.width;
		}


	}	//class IconBonds
}	//namespace ObneRix.Event
