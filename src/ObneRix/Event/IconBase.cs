/*
 * Wraps one instantiated icon object: Init finds its child sprites named base and icon, parents
 * and positions it, then runs a subclass hook, and Destroy removes the object and drops the
 * references. The setters act on the icon sprite only and do nothing when it was not found.
 */
using UnityEngine;

namespace ObneRix.Event
{
	/// <summary>
	/// ゲージ絆・気合基底クラス
	/// </summary>
    public class IconBase
    {
		//各アイコン類内のオブジェクトのTransform
		protected Transform       transform;					//自身のTransform
		protected UISprite        baseSpr;						//基底スプライト
		protected UISprite        iconSpr;						//アイコンスプライト


		/// <summary>
		/// 表示 ON/OFF
		/// </summary>
		public bool enabled {
			set {
				if(null == iconSpr) {
					return;
				}

				iconSpr.enabled = value;
			}
		}


		/// <summary>
		/// 透明度設定
		/// </summary>
		public float alpha {
			set {
				if(null == iconSpr) {
					return;
				}

				iconSpr.alpha = value;
			}
		}


		/// <summary>
		/// アイコンスプライト名設定
		/// </summary>
		public string iconSpriteName {
			set {
				if(null == iconSpr) {
					return;
				}

				iconSpr.spriteName = value;
			}
		}


		/// <summary>
		/// コンストラクタ
		/// </summary>
		public void Init(GameObject g, Transform parent, Vector3 pos, Vector3 scale) {
			// A null object leaves all references null, so the setters and Destroy do nothing.
			if(null == g) {
				return;
			}

			transform = g.transform;

			//パーツを得る
			baseSpr = getWidget<UISprite>(transform, "base");
			iconSpr = getWidget<UISprite>(transform, "icon");

			transform.parent = parent;
			transform.localPosition = pos;
			transform.localScale = scale;

			// Runs after the sprites are found so subclasses can read them.
			postInitProc();
		}	//Init()


		/// <summary>
		/// 削除
		/// </summary>
		public void Destroy() {
			if(null != transform) {
				UnityEngine.Object.Destroy(transform.gameObject);
			}

			transform = null;
			baseSpr = null;
			iconSpr = null;
		}


		//-------------------------------
		//初期化後処理
		protected virtual void postInitProc() {
		}


		//フレーム取得
		private T getWidget<T>(Transform root, string name) where T : UIWidget {
			// Looks only at direct children by name; a missing child or component yields null.
			Transform t = (null == root) ? null : root.Find(name);
			return (null == t) ? null : t.GetComponent<T>();
		}

    }	//class IconBase
}	//namespace ObneRix.Event
