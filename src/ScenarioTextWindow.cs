/*
 * Wraps one message-window prefab. SetPrefab finds its panel, avatar frame and name and text
 * labels, and SetState fills them. The other members move, show, re-tween or destroy the window.
 * SetPrefab must run before any other member, because each of them uses the fields it sets.
 */
using UnityEngine;

public class ScenarioTextWindow
{
	/*!
	 * @brief	オブジェクトのArrayIndexを管理する.
	 */
	private enum ObjIndex {
		//! 背景
		BG_e = 0,
		//! アバター
		Avatar_e,
		//! アバターの名前
		Name_e,
		//! シナリオ本文.
		ScenarioText_e,
		//! 表示物の数.
		Max_e,
	}

	//! オブジェクト
	public GameObject Model
	{
		get;
		set;
	}

	private UIPanel panel;
	// アバターアイコン
	private AvatarFrame	avatarFrame;
	// アバター名
	private UILabel 	name;
	// テキストフレーム
	private UILabel 	scenarioText;
	//!ウィンドウの表示時間
	public float Duration
	{
		get;
		set;
	}
	/*!
	 * @brief	セットアップ.
	 * @param[in]	avatarId	アバターID.
	 * @param[in]	nameData	名前.
	 * @param[in]	textData	テキスト.
	 * @param[in]	kind	アイコンタイプ.
	 */
	public void SetState(int avatarId, string nameData, string textData, int kind)
	{
		// Kind 1 shows avatarId as an avatar icon and 2 as a monster icon; any other value leaves
		// the icon as it was, while name and text are set in every case.
		switch(kind)
		{
		case 1: avatarFrame.AvatarId = (uint)avatarId; break;
		case 2: avatarFrame.MonsterId = (uint)avatarId; break;
		}
		name.text = nameData;
		scenarioText.text = textData;
	}

	public void SetPrefab(GameObject obj)
	{
		Model = obj;
		panel = obj.transform.Find("Panel").GetComponent<UIPanel>();
		// The prefab's slide duration is captured before anything changes it, so NextPage can
		// later restore the original timing.
		Duration = panel.GetComponent<TweenPosition>().duration;
		avatarFrame = Singleton<GUIManager>.GetInstance().CreateAvatarFrame(panel.transform, panel.transform.Find("avatar"));
		avatarFrame.ActiveButton = false;
		name = panel.transform.Find("Name").GetComponent<UILabel>();
		scenarioText = panel.transform.Find("Text").GetComponent<UILabel>();
	}
	/*!
	 * @brief	プレハブのセッターメソッド.
	 * @param[in]	obj	プレハブのゲームオブジェクト.
	 */
	public void SetPrefab(GameObject obj, int avatarId, string nameData, string textData, int kind)
	{
		// Same lookup as the single-argument overload, followed by SetState.
		Model = obj;
		panel = obj.transform.Find("Panel").GetComponent<UIPanel>();
		Duration = panel.GetComponent<TweenPosition>().duration;
		avatarFrame = Singleton<GUIManager>.GetInstance().CreateAvatarFrame(panel.transform, panel.transform.Find("avatar"));
		avatarFrame.ActiveButton = false;
		name = panel.transform.Find("Name").GetComponent<UILabel>();
		scenarioText = panel.transform.Find("Text").GetComponent<UILabel>();

		// テクスチャ更新.
		SetState(avatarId, nameData, textData, kind);
	}

	public void SetVisible(bool flg)
	{
		VersionUtility.SetActive(Model, flg);
	}

	public void SetScale(Vector3 scale)
	{
		Model.transform.localScale = scale;
	}
	public void SetAvatarMirror()
	{
		avatarFrame.Mirror = true;
	}

	public void SetPosition(Vector3 pos)
	{
		Model.transform.localPosition = pos;
	}
	/*!
	 * @param[in]	time	ウィンドウ表示にかける時間
	 */
	public void SetDuration(float time)
	{
		// Restarts the panel's position tween over time seconds; 0 makes it finish at once.
		UITweener.Begin<TweenPosition>(panel.gameObject, time);
	}
	public string GetText()
	{
		return scenarioText.text;
	}
	/*!
	 * @brief	デストロイメソッド.
	 */
	public void Destroy()
	{
		if(Model != null) {
			GameObject.Destroy(Model);
		}

		// The avatar frame is released through the GUI manager, separately from the model.
		if(avatarFrame != null) {
			Singleton<GUIManager>.GetInstance().DestroyUI(avatarFrame.gameObject);
		}

		Model = null;
		name = null;
		scenarioText = null;
	}
}
