// SystemMenuNewInfo_z.cs
using UnityEngine;
using System.Collections.Generic;

// 新着情報
public class SystemMenuNewInfo : ModeQuestMenu
{
	[System.Serializable]
	private class GetNewsResult
	{
		public ulong		newsId	= 0;
		public ObneRix.DateTime	endDate;
		public string		message	= string.Empty;
		public string		url		= string.Empty;
	}

	public enum EAtlas
	{
		NewInfo_e,

		Atlas_Max_e
	}

	/// <summary>
	/// Execute_e shows the news once and moves to Wait_e. A dialog result can move to WaitExit_e,
	/// which waits until waitDialog becomes null. sceneExit is called on every frame spent in
	/// Exit_e.
	/// </summary>
	private enum Phase
	{
		None_e,
		Execute_e,
		Wait_e,
		WaitExit_e,
		Exit_e,
	}

	GameObject					m_oUIOffset, m_oUILayout;
	Phase						phase;
	GetNewsResult				news;
	List<BannerWindowData>		elementList;

	DialogBase					waitDialog;

	protected override void AwakeScene()
	{
		phase = Phase.Execute_e;
	}

	protected override void StartScene()
	{
		// Before leaving, the parent is told to return to the menu top.
		SystemMenu.StatusParam _sp = getIO<SystemMenu.StatusParam>();
		_sp.m_eChangeTo = SystemMenu.ESystemMenuMode.MenuTop_e;

		// 確認したのでデータ更新
		SystemData.StateInfo _state = SystemData.State;
		// The "new information" flag is cleared as soon as the screen starts. The state is read,
		// changed and written back through SystemData.State.
		_state._newInformation = false;
		SystemData.State = _state;
	}

	protected override void UpdateScene()
	{
		switch(phase)
		{
		case Phase.None_e:
			break;

		case Phase.Execute_e:
			showNews();

			phase = Phase.Wait_e;
			break;

		case Phase.Wait_e:
			break;

		case Phase.WaitExit_e:
			if(null == waitDialog)
			{
				phase = Phase.Exit_e;
			}
			break;

		case Phase.Exit_e:
			sceneExit(new SceneBase.EndResult(1));
			break;
		}
	}

	protected override void DestroyScene()
	{
		base.DestroyScene();
	}

	// セグメントボタン
	private void onClickSegment(GameObject item)
	{
		// Only "SegmentBack" is handled: it asks SystemMenu to change to the menu top. Any other
		// name logs an error and pauses the editor.
		SystemMenu.StatusParam _sp = getIO<SystemMenu.StatusParam>();
		switch (item.name)
		{
		case "SegmentBack":
			_sp.m_eModePhase = SystemMenu.EModePhase.MenuChange_e;
			_sp.m_eChangeTo = SystemMenu.ESystemMenuMode.MenuTop_e;
			break;

		default:
			Debug.LogError("");
			Debug.Break();
			break;
		}
	}

	// 新着情報表示
	private void showNews()
	{
		SystemMenuNewInfoDataCache.NewInfoCache	_info;
		// If the cache cannot be loaded, an empty cache is installed instead. The newInfoCache
		// setter also saves that empty cache to disk.
		if(SystemMenuNewInfoDataCache.LoadData())
		{
			_info = SystemMenuNewInfoDataCache.newInfoCache;
		}
		else
		{
			Debug.LogError("新着情報データキャッシュを取得できませんでした。プログラム的にあり得ない。");
			Debug.Break();
			_info = new SystemMenuNewInfoDataCache.NewInfoCache();
			SystemMenuNewInfoDataCache.newInfoCache = _info;
		}

		// The updated cache from GetNews replaces the local copy.
		_info = GetNews.UpdateNewsInfo(_info, SystemMenuNewInfoDataCache.NewsMenuId.News_e);
		// A non-empty news log is sent through the ImageDialogConverter sub-scene. Otherwise a
		// "not found" dialog is shown, and its result arrives in resultDialogDelegate.
		if(_info._newsLog != null && _info._newsLog.Length > 0)
		{
			ConvertNews(_info._newsLog);
		}
		else
		{
			// 存在しない場合もダイアログ出す
			waitDialog = sceneDialogBox("notFoundLatestInfomation", resultDialogDelegate, "not_found", new string[]{ string.Empty });
		}
	}

	// サブシーンシーン終了通知
	// シーン終了時に被呼び出し。デフォルト実装は何もなし。
	protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
	{
		System.Type scene_type = endScene.GetType();
		int ecode = result.EndCode;
		// Only end code -1 from the network error handler ends this screen.
		if (scene_type == typeof(NetworkErrorHandler))
		{
			if (ecode == -1)
			{
				phase = Phase.Exit_e;
			}
		}
		else if (typeof(ImageDialogConverter) == scene_type)
		{
			// The converted image dialog is shown as an announcement. Closing it lands in
			// OnCloseAnnounceDialog.
			createAnnounceDialog(result as ImageDialogConverter.Result, 2);
		}
	}

	// テキストをお知らせダイアログ用に変換する
	private void ConvertNews(string mes)
	{
		ImageDialogConverter.Param prm = new ImageDialogConverter.Param();
		prm.originalText = mes;

		this.entrySubScene<ImageDialogConverter>(prm);
	}

	// 結果ダイアログ
	private void resultDialogDelegate(DialogBoxBase instance, string key, int idx)
	{
		// Button 1 or the "not_found" key closes the dialog and waits for it to go. Any other
		// button opens the cached news URL and keeps the dialog open by clearing IsCloseDialog.
		if(1 == idx || "not_found" == key)
		{
			if(null != waitDialog)
			{
				waitDialog.Close(true);
			}
			phase = Phase.WaitExit_e;
		}
		else
		{
			string url;
			SystemMenuNewInfoDataCache.NewInfoCache	_info = SystemMenuNewInfoDataCache.newInfoCache;
			url = GetNews.GetURL(_info);
			Application.OpenURL(url);
			instance.IsPlaySE = false;
			instance.IsPlayOpenCloseSE = false;
			instance.IsCloseDialog = false;
		}
	}

	// エラー時
	private void ErrorDialogDelegate(DialogBoxBase instance, string key, int idx)
	{
		// エラー
		phase = Phase.Exit_e;
	}

	// お知らせダイアログのボタン
	override protected void OnCloseAnnounceDialog(UIMessage instance, object obj)
	{
		// The exit phase is set before anything else, so any close, even one with a null instance,
		// leaves the screen. "LeftButton" also opens the news URL first.
		phase = Phase.Exit_e;

		if(null == instance)
		{
			return;
		}
		
		string url;
		SystemMenuNewInfoDataCache.NewInfoCache	_info;
		
		switch(instance.name)
		{
		case "LeftButton":
			_info = SystemMenuNewInfoDataCache.newInfoCache;
			url = GetNews.GetURL(_info);
			Application.OpenURL(url);
			break;
		case "RightButton":
			break;
		}
	}
}
