/*
 * Base for UI components: the InitializedObjectBase hook InitializeObject runs initComponent, and
 * Unity's OnDestroy runs destroyComponent, so subclasses override those two methods rather than
 * the Unity messages. The protected helpers work on child transforms. They find a child by path,
 * get or add a component, create or adopt children while keeping a clean local transform and the
 * right layer, and fill labels with an optional width limit.
 */
using UnityEngine;

/// <summary>
/// UI部品のコンポーネント基底.
/// 初期化(CallInitializeかAwakeの早い方で一度だけ)で initComponent、OnDestroyで destroyComponent を呼び、
/// 子の検索や生成の補助を持ちます.
/// </summary>
public abstract class ComponentBase : InitializedObjectBase
{
	/// <summary> 初期化(一度だけ) </summary>
	protected virtual void initComponent()
	{
	}

	/// <summary> 破棄時 </summary>
	protected virtual void destroyComponent()
	{
	}

	protected override void InitializeObject()
	{
		initComponent();
	}

	void OnDestroy()
	{
		// Cleanup belongs in destroyComponent; this Unity message is the only place in this class
		// that calls it.
		destroyComponent();
	}

	/// <summary>
	/// rootからパスで子を探し、そのコンポーネントを返します. なければnull.
	/// </summary>
	protected T findObject<T>(Transform root, string path) where T : Component
	{
		if (null == root)
		{
			return null;
		}
		// Transform.Find takes a slash-separated path relative to root, such as "Panel/Title". A
		// missing node and a node without a T both give null.
		Transform trs = root.Find(path);
		return (null != trs) ? trs.GetComponent<T>() : null;
	}

	/// <summary>
	/// コンポーネントを取得し、なければ追加します.
	/// </summary>
	protected T addComponent<T>(GameObject obj = null) where T : Component
	{
		if (null == obj)
		{
			obj = gameObject;
		}
		// An existing component is reused, so calling this twice on the same object never adds a
		// second T.
		T ret = obj.GetComponent<T>();
		if (null == ret)
		{
			ret = obj.AddComponent<T>();
		}
		return ret;
	}

	/// <summary>
	/// 親の下に空のオブジェクトを作ります(親のレイヤー).
	/// </summary>
	protected GameObject createChildObject(string name, Transform parent)
	{
		GameObject go = new GameObject(name);
		Transform trs = go.transform;
		// The object is parented first and its local values are set afterwards, so it sits at the
		// parent's origin with identity rotation and unit scale. A null parent means this
		// component's own transform.
		trs.parent = (null != parent) ? parent : transform;
		trs.localPosition = Vector3.zero;
		trs.localRotation = Quaternion.identity;
		trs.localScale = Vector3.one;
		// Takes the layer of the real parent, which differs from this object's layer when another
		// parent was given.
		go.layer = trs.parent.gameObject.layer;
		return go;
	}

	/// <summary>
	/// 自分の下へ置きます(ローカルの大きさはそのまま、レイヤーを合わせる).
	/// </summary>
	protected void addChild(Transform child)
	{
		if (null == child)
		{
			return;
		}
		// Assigning parent keeps the world scale and rewrites localScale, so the old local scale
		// is saved and put back. Position and rotation are left as Unity adjusts them.
		Vector3 scl = child.localScale;
		child.parent = transform;
		child.localScale = scl;
		setLayer(child.gameObject, gameObject.layer);
	}

	/// <summary>
	/// オブジェクトと子すべてのレイヤーを設定します.
	/// </summary>
	protected void setLayer(GameObject obj, int layer)
	{
		if (null == obj)
		{
			return;
		}
		// Every Transform returned for obj gets the layer, so the object and everything under it
		// end up on the same layer.
		foreach (Transform trs in VersionUtility.GetComponentsInChildren<Transform>(obj))
		{
			trs.gameObject.layer = layer;
		}
	}

	/// <summary>
	/// rootの下の名前のラベルに文字を設定します.
	/// maxWidthが正なら、その幅に収まるよう横に縮めます.
	/// </summary>
	protected UILabel setLabel(Transform root, string name, string text, float maxWidth = 0f)
	{
		UILabel label = findObject<UILabel>(root, name);
		if (null == label)
		{
			return null;
		}
		label.text = text;
		if (0f < maxWidth)
		{
			Transform trs = label.transform;
			Vector3 scl = trs.localScale;
			float height = scl.y;
			float width = label.relativeSize.x * height;
			// Worked example: relativeSize.x 4 and scale y 20 give a width of 80. With maxWidth
			// 60, x becomes 60/4 = 15, squeezing the label to 60. With maxWidth 100, x becomes 20,
			// so the scale is made square again even if x was squeezed before.
			scl.x = (width > maxWidth && 0f < label.relativeSize.x) ? maxWidth / label.relativeSize.x : height;
			trs.localScale = scl;
		}
		return label;
	}
}
