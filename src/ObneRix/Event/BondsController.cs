/*
 * Spreads a bond total across the gauge icons, filling each icon up to 100 in order and giving it
 * a sprite from a five-name cycle, so later icons show the remainder.
 */
using UnityEngine;

namespace ObneRix.Event
{
	/// <summary>
	/// ゲージ絆コントローラ
	/// </summary>
	[ExecuteInEditMode]
    [AddComponentMenu("ObneRix/Event/Raid/BondsController")]
	public class BondsController : GaugeIconController
    {
		//各絆アイコンのスプライト名
		private readonly string[] ICON_SPRITE_NAME = new string[] {
			"gauge_kizuna_on1",
			"gauge_kizuna_on2",
			"gauge_kizuna_on3",
			"gauge_kizuna_on4",
			"gauge_kizuna_on5"
		};


		/// <summary>
		/// 絆設定
		/// </summary>
		public void SetNowBonds(int bonds) {
			if(iconArray == null) {
				return;
			}

			int allSpr = ICON_SPRITE_NAME.Length;
			for(uint i = 0; i < maxIcons; ++i) {
				IconBonds ib = iconArray[i] as IconBonds;
				if(ib == null) {
					continue;
				}

				// Sprite names repeat every five icons, so icon index 5 reuses the first name.
				ib.iconSpriteName = ICON_SPRITE_NAME[i % allSpr];
				// With 250 over five icons the steps are 100, 100, 50, 0, 0, and SetStep hides the
				// icons given 0.
				if(bonds < 100) {	//最後の半端を加味
					ib.SetStep(Mathf.Min(bonds, 100));
				}
				else {
					ib.SetStep(100);
				}
				bonds -= (bonds <= 100) ? bonds : 100;
			}
		}	//SetNowBonds()
	}	//class BondsController
}	//namespace ObneRix.Event
