/*
 * Tab bar with normal, special and event tabs: on Awake it finds child objects named after each
 * TabList value, wraps their ImageButton and UIMessage in TabItem records, and binds the
 * ImageButtons under the root to one click handler that passes the clicked GameObject to the
 * assigned OnClickDelegate. The selected property swaps active and gray sprites, and tabEnabled
 * switches every tab and the message root on or off.
 */
using UnityEngine;
using System;


public class QuestTabView : MonoBehaviour {
		#region TabViewDelegate
		public enum TabList {
				tab_normal,
				tab_special,
				tab_event,
		};

		public delegate bool OnClickDelegate(GameObject item);
		#endregion

		#region TabViewParam
		private GameObject						_tabRoot;
		private QuestTabView.TabList			_selected;
		private UIMessageRoot					_messRoot;
		private QuestTabView.OnClickDelegate	_delegate;

		/// <summary>
		/// Replaced in setTabRoot by an array sized to the TabList count; a tab whose child is not
		/// found leaves its slot null.
		/// </summary>
		private TabItem[]						_tabItem = new TabItem[3];

		private class TabItem {
				public	GameObject		go;
				public	ImageButton		btnImg;
				public	UIMessage		btnMsg;
				private	bool			_enabled;

				public bool selected {
						set {
								if(value) {
										btnImg.normalSprite = "tab_button_active";
									}
								else {
										btnImg.normalSprite = "tab_button_gray";
									}
							}
					}

				public bool enabled {
						get {
								return (_enabled);
							}
						set {
								_enabled = value;
								btnImg.enabled = value;
								btnMsg.enabled = value;
							}
					}
			};
		
		#endregion

		#region setter/getter
		public QuestTabView.TabList selected {
				get {
						return (_selected);
					}
				set {
						// The old tab is greyed before the new one is lit, so selecting the
						// current tab again still leaves it active.
						_tabItem[(int)_selected].selected = false;
						_tabItem[(int)value].selected = true;
						_selected = value;
					}
			}

		public bool tabEnabled {
				set {
						foreach(TabItem item in _tabItem) {
								item.enabled = value;
							}
						// Re-applies the active sprite to the current tab after every item is
						// toggled.
						_tabItem[(int)_selected].selected = true;
						_messRoot.IsEnabled = value;
					}
			}

		public OnClickDelegate Delegate {
				get {
						return(_delegate);
				}
				set {
						_delegate = value;
				}
		}
		#endregion

		#region privateMethods
		private void setTabRoot(GameObject obj) {
				Array array = System.Enum.GetValues(typeof(TabList));
				_tabRoot = obj;

				// タブアイテム初期化
				_tabItem = new TabItem[array.Length];
				GameObject go;
				Transform tr = _tabRoot.transform;
				Transform trSub;
				foreach(TabList item in array) {

						trSub = tr.Find(item.ToString());
						if(trSub == null) {
								continue;
							}

						TabItem tItem = new TabItem();

						go = trSub.gameObject;
						tItem.go = go;
						tItem.btnImg = go.GetComponent<ImageButton>();
						tItem.btnMsg = go.GetComponent<UIMessage>();
						if(null == tItem.btnMsg) {
								tItem.btnMsg = go.AddComponent<UIMessage>();
								tItem.btnMsg.CallInitialize();
						}
						_tabItem[(int)item] = tItem;
				}

				_messRoot = UIMessageManager.BindButtonMessage<ImageButton>(null
						, _tabRoot
						, new UIMessage.EventHandler(onClickDelegate)
						, null, null, null
						, 0);
			}
		#endregion

		#region instanceMethods
		void Awake () {
				setTabRoot(this.gameObject);
			}

		private bool onClickDelegate(UIMessage instance, System.Object obj) {
				bool result = false;
				if(_delegate != null) {
						// With no delegate assigned, a click returns false.
						result = _delegate(instance.gameObject);
					}
				return (result);
			}
		#endregion
}
