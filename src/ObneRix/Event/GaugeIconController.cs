/*
 * Lays out a row of gauge icons: CreateGaugeIcons clones a prefab once per slot, wraps each clone
 * in an IconBase subtype and places it under this object's transform, and DestroyGaugeIcons tears
 * them down again, also when the window is destroyed. The transform is cached in awakeWindow, so
 * icons created before awake get a null parent.
 */
using System;
using UnityEngine;

namespace ObneRix.Event
{
	/// <summary>
	/// 絆・気合ゲージ関連コントローラ
	/// </summary>
    [ExecuteInEditMode]
    [AddComponentMenu("ObneRix/Event/Raid/IconController")]
	public class GaugeIconController : PrefabWindowBase
	{
		//各アイコン類同士の横幅
		public float              ICON_WIDTH              = 52.0f;
		//各アイコン類の合計横幅
		public float              ICON_AREA_WIDTH         = 260.0f;

		protected Transform       thisTrs;							//自身のTransform
		protected IconBase[]      iconArray;						//アイコン配列
		/// <summary>
		/// Slot count from the last CreateGaugeIcons; subclasses loop up to it.
		/// </summary>
		protected uint            maxIcons;
		

		/// <summary>
		/// 表示ON/OFF
		/// </summary>
		public virtual void SetVisible(bool isVisible) {
			if(VersionUtility.IsActive(gameObject) != isVisible) {
				VersionUtility.SetActive(gameObject, isVisible);
			}
		}


		/// <summary>
		/// ゲージ生成
		/// </summary>
		public void CreateGaugeIcons<T>(uint numIcons, UnityEngine.Object prefab = null) where T : IconBase, new() {
			DestroyGaugeIcons();

			if(null == prefab) {
				return;
			}

			maxIcons = numIcons;
			iconArray = new T[maxIcons];

			//デフォルトでは、
			//一つのGameObjectの幅52
			//全体の幅は260
			//原点は左
			GameObject iconObj;
			T icon;
			Vector3 pos = Vector3.zero;
			Vector3 scale = Vector3.one;
			// Each slot gets an equal share of the total width: 260 over 5 slots gives 52 and over
			// 10 gives 26, and the first icon is centred at half a slot.
			float area = ICON_AREA_WIDTH / maxIcons;
			pos.x = area * 0.5f;

			if(ICON_WIDTH > area) {
				// Icons shrink only when a slot is narrower than one icon: with 26-wide slots, 26
				// / 52 scales them to 0.5.
				scale *= area / ICON_WIDTH;
			}

			for(uint i = 0; i < maxIcons; ++i) {
				iconObj = Instantiate(prefab) as GameObject;

				if(null == iconObj) {
					continue;
				}

				iconObj.name = prefab.name;
				icon = new T();
				icon.Init(iconObj, thisTrs, pos, scale);
				iconArray[i] = icon;

				pos.x += area;
			}

		}	//CreateGaugeIcons<T>()



		/// <summary>
		/// ゲージ削除
		/// </summary>
		public void DestroyGaugeIcons() {
			if(iconArray == null) {
				return;
			}

			foreach(IconBase icon in iconArray) {
				if(icon == null) {
					continue;
				}

				icon.Destroy();
			}

			iconArray = null;
		}	//DestroyGaugeIcons()


		//初期化後処理
		protected virtual void postAwakeWindow() {
		}


		//--------------------------------------
		//ステートメソッド内部処理関連
		//初期化後処理
		protected override void awakeWindow() {
			//Awakeに記述してもらわないと動かないんだなー
			thisTrs = transform;
		}

		//更新
		protected override void updateWindow() {
		}

		//削除時
		protected override void destroyWindow() {
			DestroyGaugeIcons();
		}


    }	//class GaugeIconController
}	//namespace ObneRix.Event
