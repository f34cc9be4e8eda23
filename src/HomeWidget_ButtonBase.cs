/*
 * Base for home-screen buttons: initialize loads the prefab named by the subclass, caches its
 * widgets and image button, and routes clicks through a private handler to the overridable
 * buttonClickCallback. It then runs the subclass's initButtonCallback and applies
 * IsInitialVisible, which is hidden by default. Subclasses also get greying out, badge lookup, and
 * helpers that filter server ButtonInfo entries by type, sort them, and cycle to the next entry
 * inside its date window. The nested Badge wraps a badge object's active state, label text and
 * alpha.
 */
using System.Collections.Generic;
using UnityEngine;
using ObneRix;
using ObneRix.DataStream.ServerData.Home;


/// <summary>
/// ボタン型フォーム画面トップ基底クラス
/// </summary>
public abstract class HomeWidget_ButtonBase : HomeWidget
{
	/// <summary>
	/// 接続するプレファブ名
	/// </summary>
	protected abstract string PrefabName { get; }


	/// <summary>
	/// Filled only by initialize; stays null when loading fails, and setWidgetTint then does
	/// nothing.
	/// </summary>
	protected UIWidget[] allWidgets;
	protected ImageButton imageButton;

	protected HomeWidget_ButtonBase() { }

	/// <summary>
	/// 初期表示設定
	/// </summary>
	protected virtual bool IsInitialVisible { get { return false; } }

	/// <summary>
	/// インスタンス化後、ボタンオブジェクト生成後のコールバック
	/// </summary>
	/// <param name="button">生成したボタンルートオブジェクト</param>
	protected virtual void initButtonCallback(GameObject button)
	{
	}

	/// <summary>
	/// ボタンクリック時に呼ばれるコールバック
	/// </summary>
	/// <param name="instance"></param>
	/// <param name="param"></param>
	/// <returns></returns>
	protected virtual bool buttonClickCallback(UIMessage instance, object param)
	{
		return false;
	}

	protected override void initialize()
	{
		// Without a prefab name nothing is loaded, no click is bound and ShowWidget is never
		// called.
		if (string.IsNullOrEmpty(this.PrefabName))
		{
			Debug.LogError("PrefabName is null");
			return;
		}

		var obj = this.loadHomeUI(this.PrefabName, null);
		if (null == obj)
		{
			return;
		}

		// Searched under cachedTrs, not under obj, and done before initButtonCallback so
		// subclasses see these fields already filled.
		this.allWidgets = cachedTrs.GetComponentsInChildren<UIWidget>();
		this.imageButton = cachedTrs.GetComponentInChildren<ImageButton>();

		// Subclasses override only buttonClickCallback; the binding itself stays here.
		bindInputEvent(obj, UIMessage.Event.OnClick, this.buttonClickHandler);

		this.initButtonCallback(obj);
		// Visibility is applied last, after the subclass has built its badges and labels.
		this.ShowWidget(this.IsInitialVisible);
	}

	public virtual void SetButtonEnable(bool isEnable)
	{
		// White leaves widget colours as they are, grey dims them; the component's and the image
		// button's enabled flags follow the same value.
		var tint = (isEnable) ? Color.white : Color.gray;
		setWidgetTint(ref tint);
		enabled = isEnable;

		if (null != this.imageButton)
		{
			this.imageButton.enabled = isEnable;
		}
	}

	protected void setWidgetTint(ref Color tint)
	{
		if (null != this.allWidgets)
		{
			foreach (var widget in this.allWidgets)
			{
				// Overwrites each widget's own colour, so any per-widget tint set elsewhere is
				// lost.
				widget.color = tint;
			}
		}
	}

	/// <summary>
	/// ボタンに配置しているバッジ情報のオブジェクト生成
	/// </summary>
	/// <param name="button">生成したボタンルートオブジェクト</param>
	/// <param name="badgeName">バッジオブジェクト名</param>
	/// <returns></returns>
	protected Badge getBadge(GameObject button, string badgeName)
	{
		if (null == button)
		{
			return null;
		}

		// Find takes a path relative to the button root, so "Badge" means a direct child with that
		// name.
		var badgeObj = button.transform.Find(badgeName);
		if (null == badgeObj)
		{
			Debug.LogError("Badge not found:{0}", badgeName);
			return null;
		}

		var badge = new Badge();
		// The label may be missing; the Badge text setter then does nothing.
		UILabel label = findObject<UILabel>(badgeObj, "Label");
		badge.Init(badgeObj.gameObject, label);

		return badge;
	}

	/// <summary>
	/// ボタン情報のフィルタ
	/// </summary>
	/// <param name="biArray">全情報</param>
	/// <param name="buttonType">ボタン種別</param>
	/// <param name="outBiList">出力配列</param>
	protected void filterButtonInfo(ButtonInfo[] biArray, string buttonType, List<ButtonInfo> outBiList)
	{
		// On any null input or an empty type the output list is left as it was, not cleared.
		if (null == biArray || null == outBiList || string.IsNullOrEmpty(buttonType))
		{
			return;
		}

		outBiList.Clear();
		foreach (var bi in biArray)
		{
			if (null == bi)
			{
				continue;
			}
			if (bi.buttonType == buttonType)
			{
				outBiList.Add(bi);
			}
		}

		if (0 < outBiList.Count)
		{
			// Descending by viewOrder: entries with 5, 1 and 3 end up in the order 5, 3, 1.
			outBiList.Sort((bi1, bi2) => { return (bi2.viewOrder - bi1.viewOrder); });
		}
	}

	/// <summary>
	/// 表示するボタン情報インデックスを取得
	/// </summary>
	/// <param name="biList">ボタン情報リスト</param>
	/// <param name="startIdx">開始インデックス</param>
	/// <returns></returns>
	protected int findButtonInfo(List<ButtonInfo> biList, int startIdx)
	{
		if (null == biList)
		{
			return -1;
		}

		// Search starts after startIdx, so -1 (nothing shown) starts at entry 0, and the current
		// index moves on to the next one.
		startIdx++;
		if (startIdx < 0)
		{
			startIdx = 0;
		}

		var now = DateTime.AdjustUtcNow;
		var loop = 0;
		// Each entry is checked at most once, wrapping at the end: with Count 3 and startIdx 1 it
		// checks 2, then 0, then 1. An empty list leaves loop at 1, which is more than 0, so -1 is
		// returned.
		while (loop++ < biList.Count)
		{
			if (startIdx >= biList.Count)
			{
				startIdx = 0;
			}

			var bi = biList[startIdx];

			// A null date leaves that side open; entries that have not started or have already
			// ended are skipped.
			if (null != bi.startDate && now < bi.startDate.Parse())
			{
				startIdx++;
				continue;
			}
			else if (null != bi.endDate && (bi.endDate.Parse() < now))
			{
				startIdx++;
				continue;
			}

			break;
		}

		// If every entry is out of its period the loop runs to completion and loop ends past
		// Count, so -1 is returned.
		return (biList.Count < loop || biList.Count <= startIdx) ? -1 : startIdx;
	}

	private bool buttonClickHandler(UIMessage instance, object param)
	{
		return this.buttonClickCallback(instance, param);
	}

	#region inner class
	/// <summary>
	/// バッジ情報
	/// </summary>
	protected class Badge
	{
		public Badge()
		{
		}

		public bool enabled
		{
			// False until Init has supplied a root.
			get { return (null == this.root) ? false : VersionUtility.IsActive(this.root); }
			set 
			{
				if (null != this.root)
				{
					VersionUtility.SetActive(this.root, value);
				}
			}
		}

		public string text
		{
			set
			{
				if (null != this.label)
				{
					this.label.text = value;
				}
			}
		}

		/// <summary>
		/// Applies only to the widgets captured in Init, so widgets added under the badge later
		/// keep their alpha.
		/// </summary>
		public float alpha
		{
			set
			{
				if (null != widgets)
				{
					foreach (var widget in this.widgets)
					{
						if (null == widget)
						{
							continue;
						}
						widget.alpha = value;
					}
				}
			}
		}

		/// <summary>
		/// バッジ情報の初期化
		/// </summary>
		/// <param name="go">バッジのルートオブジェクト</param>
		/// <param name="lbl">バッジのラベル</param>
		public void Init(GameObject go, UILabel lbl)
		{
			// The properties do nothing until this is called; getBadge calls it right after
			// creating the badge.
			this.root = go;
			this.label = lbl;

			if (null != go)
			{
				this.widgets = go.GetComponentsInChildren<UIWidget>();
			}
		}

		private GameObject root;
		private UILabel label;
		private UIWidget[] widgets;
	}
	#endregion
}
