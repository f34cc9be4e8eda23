/*
 * Base for prefab windows. InitializeObject records the root and raises awakeWindow, while Unity's
 * Start (guarded to run once), Update and OnDestroy are forwarded to startWindow, updateWindow and
 * destroyWindow. Child lookups go through findGameObject, which searches by name and caches hits,
 * and findObject, getWidget and setLabel build on it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// プレハブで作られたウィンドウの基底.
/// プレハブの子を名前で引くgetWidget/findObjectと、awake/start/update/destroyのイベントを持ちます.
/// </summary>
public abstract class PrefabWindowBase : InitializedObjectBase
{
	/// <summary> GUI管理(GUIManagerの初期化で設定) </summary>
	public static GUIManager _guiMng = null;

	/// <summary>
	/// 共通参照を設定します. nullならGUIManagerのシングルトンを使います.
	/// </summary>
	public static void Initialize(GUIManager guiMng)
	{
		// A non-null argument always replaces the shared manager. Null only fills it from the
		// singleton when nothing is set yet.
		if (null != guiMng)
		{
			_guiMng = guiMng;
		}
		else if (null == _guiMng && Singleton<GUIManager>.IsInstance())
		{
			_guiMng = Singleton<GUIManager>.GetInstance();
		}
	}

	/// <summary> ウィンドウのルート(このオブジェクト) </summary>
	protected Transform _windowRoot;

	// 名前で引いた子のキャッシュ
	private Dictionary<string, GameObject> _objectCache = new Dictionary<string, GameObject>();

	private bool _isStartWindow = false;

	/// <summary>
	/// ウィンドウを隠すか. trueでオブジェクトを非アクティブにします.
	/// </summary>
	public virtual bool Hide
	{
		get { return !VersionUtility.IsActiveSelf(gameObject); }
		set { VersionUtility.SetActiveSelf(gameObject, !value); }
	}

	#region 派生クラスのイベント
	/// <summary> 初期化時 </summary>
	protected virtual void awakeWindow()
	{
	}
	/// <summary> 最初の更新の前 </summary>
	protected virtual void startWindow()
	{
	}
	/// <summary> 毎フレーム </summary>
	protected virtual void updateWindow()
	{
	}
	/// <summary> 破棄時 </summary>
	protected virtual void destroyWindow()
	{
	}
	#endregion

	protected override void InitializeObject()
	{
		_windowRoot = transform;
		awakeWindow();
	}

	void Start()
	{
		if (_isStartWindow)
		{
			return;
		}
		_isStartWindow = true;
		startWindow();
	}

	void Update()
	{
		updateWindow();
	}

	void OnDestroy()
	{
		destroyWindow();
	}

	/// <summary>
	/// 子(孫も)から名前の一致するオブジェクトを探します(見つけたものは覚えておく).
	/// </summary>
	protected GameObject findGameObject(string name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}
		GameObject go;
		// The null check also catches cached objects destroyed since, which then fall through to a
		// fresh search.
		if (_objectCache.TryGetValue(name, out go) && null != go)
		{
			return go;
		}
		Transform root = (null != _windowRoot) ? _windowRoot : transform;
		// Transform.Find matches a direct child or a slash path. Deeper descendants fall to the
		// full search, which returns the first name match it meets.
		Transform found = root.Find(name);
		if (null == found)
		{
			foreach (Transform trs in VersionUtility.GetComponentsInChildren<Transform>(root.gameObject))
			{
				if (trs.name == name)
				{
					found = trs;
					break;
				}
			}
		}
		go = (null != found) ? found.gameObject : null;
		if (null != go)
		{
			_objectCache[name] = go;
		}
		else
		{
			// A miss also removes the entry for a destroyed object cached under that name.
			_objectCache.Remove(name);
		}
		return go;
	}

	/// <summary>
	/// 名前の子のラベルに文字を設定します. maxWidthが正なら、その幅に収まるよう横に縮めます.
	/// </summary>
	protected UILabel setLabel(string name, string text, float maxWidth = 0f)
	{
		UILabel label = findObject<UILabel>(name);
		if (null == label)
		{
			return null;
		}
		label.text = text;
		// A maxWidth of 0 or less leaves the label's width untouched.
		if (0f < maxWidth)
		{
			ObneRix.Utility.AdjustTextWidth(label, maxWidth);
		}
		return label;
	}

	/// <summary>
	/// 名前の子のウィジェットを取得します. なければnull.
	/// </summary>
	protected T getWidget<T>(string name) where T : Component
	{
		return findObject<T>(name);
	}

	/// <summary>
	/// 名前の子のコンポーネントを取得します. なければnull.
	/// </summary>
	protected T findObject<T>(string name) where T : Component
	{
		GameObject go = findGameObject(name);
		if (null == go)
		{
			return null;
		}
		// Null when the child exists but has no T component.
		return go.GetComponent<T>();
	}
}
