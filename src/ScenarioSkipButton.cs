using System;
using UnityEngine;

/// <summary>
/// シナリオスキップボタン
/// </summary>
public class ScenarioSkipButton
{
	/// <summary>
	/// モデル
	/// </summary>
	public GameObject Model{ get; set; }

	/// <summary>
	/// デリゲート
	/// </summary>
	public UIMessage.EventHandler Delegate
	{
		set
		{
			// Binds the handler to Model, so SetPrefab must be called before this setter is
			// assigned.
			UIMessageManager.BindButtonMessage<ImageButton>(null, this.Model, value, null, "ScenarioSkip", "button_skip", 0);
		}
	}
	/// <summary>
	/// プレハブセット
	/// </summary>
	/// <param name="obj"></param>
	public void SetPrefab(GameObject obj)
	{
		// Every other member reads Model, so this must come first.
		Model = obj;
		return;
	}

	/// <summary>
	/// 表示非表示
	/// </summary>
	public void SetVisible(bool flg)
	{
		VersionUtility.SetActive(Model, flg);
		return;
	}

	/// <summary>
	/// スケール変更
	/// </summary>
	/// <param name="scale"></param>
	public void SetScale(Vector3 scale)
	{
		Model.transform.localScale = scale;
		return;
	}

	/// <summary>
	/// ポジション変更
	/// </summary>
	/// <param name="pos"></param>
	public void SetPosition(Vector3 pos)
	{
		Model.transform.localPosition = pos;
		return;
	}

	/// <summary>
	/// 破棄
	/// </summary>
	public void Destroy()
	{
		if (Model != null)
		{
			// The null check lets Destroy be called before SetPrefab or more than once.
			GameObject.Destroy(Model);
		}
		return;
	}
}
