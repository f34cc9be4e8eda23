/*
 * Builds resource paths for the event screens by joining the "Event" folder with a fixed prefab
 * name. ImageObject wraps an instantiated prefab and its UITexture, keeping the widget hidden
 * until a texture is assigned. Assigning a texture destroys the one it replaces and resizes the
 * object to the texture's pixel size.
 */
using UnityEngine;

namespace ObneRix.Event {
public static class EventPrefab {

	// イベントのパス
	public const string PATH="Event";

	// イベントPrefab名
	public const string TOP_PAGE = "Event_MyInformation";
	public const string HISTORY_BUTTON = "Event_Button_History";
	public const string IMAGE_OBJECT = "Event_Image";
	public const string DETAIL_PICTURE = "Event_Information";
	public const string DETAIL_TAB_BUTTON = "Event_tabbutton";
	public const string DETAIL_BUTTON_UNDER = "Event_tabbuttonUnder";
	public const string RANKING_LIST_PREFAB = "Event_RankingList";

	// パス取得
	public static string GetGUIPath(string prefabName){
		// For example, IMAGE_OBJECT gives "Event/Event_Image".
		return string.Format("{0}/{1}",PATH,prefabName);
	}


	// トップ画面
	public static string GetEventTop() {
		return GetGUIPath(TOP_PAGE);
	}

	// 履歴ボタン
	public static string GetHistoryButton() {
		return GetGUIPath(HISTORY_BUTTON);
	}


	// 画像オブジェクト
	public static string GetImageObject() {
		return GetGUIPath(IMAGE_OBJECT);
	}

	// 詳細情報
	public static string GetInformation() {
		return GetGUIPath(DETAIL_PICTURE);
	}

	// タブボタン
	public static string GetTabButton() {
		return GetGUIPath(DETAIL_TAB_BUTTON);
	}

	// ボタン下部
	public static string GetButtonUnder() {
		return GetGUIPath(DETAIL_BUTTON_UNDER);
	}
	
	// ランキングリスト
	public static string GetRankingList() {
		return GetGUIPath(RANKING_LIST_PREFAB);
	}

/****
 * ① 画像読み込み用プレハブ(オブジェクト)の取得
 */
	public class ImageObject {
		public GameObject go;
		private Transform transform;
		private UITexture image;

		//---------------------->
		// Prefabから構築
		public ImageObject( GameObject instance ) {
			// With a null instance every field stays null, and the pivot and position getters fall
			// back to Center and Vector3.zero.
			if (null != instance) {
				this.go = instance;
				this.transform = instance.transform;
				this.image = instance.GetComponent<UITexture>();
				if (null != this.image) {
					// 表示を外す
					this.image.enabled = false;
				}
			}
		}

		//---------------------->
		// 表示位置の指定
		public UIWidget.Pivot pivot{
			get { return (null != this.image) ? this.image.pivot : UIWidget.Pivot.Center; }
			set { if (null != this.image) { this.image.pivot = value; } }
		}

		//---------------------->
		// 表示位置の指定
		public Vector3 position{
			get { return (null != this.transform) ? this.transform.localPosition : Vector3.zero; }
			set { if (null != this.transform) { this.transform.localPosition = value; } }
		}

		//---------------------->
		// テクスチャ指定
		public Texture  texture {
			get {
				return (null != this.image) ? this.image.mainTexture : null;
			}
			set {
				// The replaced texture is destroyed, so the caller must not keep using the old
				// Texture after assigning a new one.
				Texture oldbuff = this.texture;
				if (null != oldbuff){
					GameObject.Destroy(oldbuff);
				}
				this.image.mainTexture = value;

				// Assigning null hides the widget and leaves the scale unchanged.
				if (null == value){
					this.image.enabled = false;
					return ;
				}
				
				this.image.enabled = true;
				Vector3	localScale = this.transform.localScale;
				// The scale equals the size in pixels: a 256x128 texture gives a local scale of
				// (256, 128, 1).
				localScale.Set((float)value.width,(float)value.height,1.0f);
				this.transform.localScale = localScale;

			}	// set(){}
		}
	};	// public class ImageObject {}

}	// public static class EventPrefab {}

}	// namespace ObneRix.Event {}
