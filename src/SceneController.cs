/*
 * Owns the single root scene. ChangeScene only records a request. The next Update then clears
 * cancel registrations and dialogs, finalizes and destroys the old root, creates the new one by
 * class name through LoadScene, and unloads unused assets. LoadScene passes its argument through
 * SceneBase's static handoff with no parent, which makes the new scene a root. _isFadeInStart is
 * read by the new root when it starts, to decide whether it gets faded in.
 */
using System;
using UnityEngine;

/// <summary>
/// ルートシーンの管理. Configureのオブジェクトに付けられ、最初のシーンをクラス名で読み込み、
/// sceneChangeの要求でシーンを切り替えます.
/// </summary>
public class SceneController : MonoBehaviour
{
	private SceneBase	_currentScene	= null;		///< 現在のルートシーン
	private bool		_isFadeInStart	= true;		///< 現在のシーンが自分でフェードインするか

	private bool		_isRequest		= false;	///< 切り替え要求あり
	private string		_nextScene		= null;
	private bool		_nextFadeInStart	= true;
	private object		_nextParam		= null;

	/// <summary> 現在のルートシーン </summary>
	public SceneBase CurrentScene
	{
		get { return _currentScene; }
	}

	/// <summary> 現在のシーンが自分でフェードインするか(falseなら開始時にフェードインされる) </summary>
	public bool IsFadeInStart
	{
		get { return _isFadeInStart; }
	}

	/// <summary>
	/// シーンをすぐに読み込みます(現在のシーンは破棄).
	/// </summary>
	/// <param name="sceneName">SceneBase派生クラスの名前</param>
	public SceneBase LoadScene(string sceneName, bool bFadeInStart = true, object param = null)
	{
		Type type = FindSceneType(sceneName);
		if (null == type)
		{
			Debug.LogError("scene not found : " + sceneName);
			return null;
		}

		// The name is resolved before the old scene is destroyed, so an unknown name leaves the
		// current scene running.
		destroyCurrentScene();

		_isFadeInStart = bFadeInStart;

		GameObject go = new GameObject(sceneName);
		SceneBase.setNextSceneSetting(param, null);
		try
		{
			_currentScene = (SceneBase)go.AddComponent(type);
		}
		finally
		{
			SceneBase.clearNextSceneSetting();
		}
		Debug.Log("scene load : " + sceneName);
		return _currentScene;
	}

	/// <summary>
	/// シーンの切り替えを要求します. 次のフレームの初めに切り替わります.
	/// </summary>
	public void ChangeScene(string sceneName, bool bFadeInStart = true, object param = null)
	{
		// Several requests in one frame overwrite each other, and only the last one is loaded.
		_isRequest			= true;
		_nextScene			= sceneName;
		_nextFadeInStart	= bFadeInStart;
		_nextParam			= param;
	}

	/// <summary>
	/// クラス名からシーンの型を探します.
	/// </summary>
	public static Type FindSceneType(string sceneName)
	{
		if (string.IsNullOrEmpty(sceneName))
		{
			return null;
		}
		// Assembly.GetType needs the namespace-qualified name and searches only this class's
		// assembly. Abstract types and types that are not scenes are rejected.
		Type type = typeof(SceneController).Assembly.GetType(sceneName);
		if (null == type || !typeof(SceneBase).IsAssignableFrom(type) || type.IsAbstract)
		{
			return null;
		}
		return type;
	}

	void Update()
	{
		if (!_isRequest)
		{
			return;
		}
		_isRequest = false;

		string sceneName = _nextScene;
		object param = _nextParam;
		_nextScene = null;
		_nextParam = null;

		// シーン番号が変わるのでキャンセル登録とダイアログを片付け、未使用の資源を解放する
		UIMessageManager.ClearCancel();
		if (null != SceneBase._guiMng)
		{
			SceneBase._guiMng.DestroyAllDialog();
		}
		// LoadScene comes after the dialogs are cleared and before UnloadAssets. By the time
		// assets are unloaded, the old root is finalized and the new root's Awake has run.
		LoadScene(sceneName, _nextFadeInStart, param);
		if (null != SceneBase._resMng)
		{
			SceneBase._resMng.UnloadAssets();
		}
	}

	void OnDestroy()
	{
		destroyCurrentScene();
	}

	private void destroyCurrentScene()
	{
		if (null == (object)_currentScene)
		{
			return;
		}
		SceneBase scene = _currentScene;
		// The field is cleared first so CurrentScene no longer returns the old scene during its
		// teardown. A scene whose object was destroyed elsewhere already finalized itself in
		// OnDestroy, so it is only dropped here.
		_currentScene = null;
		if (null != scene)
		{
			// 次のシーンの起動より先に終了処理を済ませる
			scene.finalizeScene();
			Destroy(scene.gameObject);
		}
	}
}
