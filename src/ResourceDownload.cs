/*
 * Drives the resource download scene through a per-frame Phase state machine. A cancelable
 * progress dialog is shown first. Once it has opened, PackFileManager loads the inner setup and
 * then the outer setup. PackFileManager reports progress back through progressUpdate, while
 * receive polls DownloadManager.LoadStatus. A failed download is retried once on the secondary URL
 * when one is configured, and after that the user is offered a retry dialog. Pressing the dialog's
 * button pauses the download behind a resume dialog. On completion the dialog closes, and the icon
 * asset group is released if the icon pack was among the downloaded files.
 */
using static PackFileManager;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ResourceDownload : SceneBase, IPackFileProgress
{
	private enum Phase
	{
		start_e,
		receive_e,
		complete_e,
		waitDialog_e,
		startSetup_e,
		loadText_e,
		setupText_e,
		loadIcon_e,
		setupIcon_e,
		endSetup_e,
		exit_e,
		error_e
	}

	private const string TEXT_BUNDLE_NAME = "TxtLib";

	private const string DIALOG_ASSET_NAME = "dialogs";

	private const string MONSTER_ICON_PACK_NAME = "JYQJLHW3L37S8GX6";

	/// <summary>
	/// Several coroutines advance this with phase++ or phase += 2, so the declared order of Phase
	/// members is significant.
	/// </summary>
	private Phase phase;

	private DownloadManager dlMng;

	/// <summary>
	/// Holds current/total from the latest progressUpdate, or -1 when total was 0. receive copies
	/// it into the progress bar.
	/// </summary>
	private float downloadRate;

	private DialogDownload dialogProgress;

	private DialogBase dialog;

	private DialogBase resumeDialog;

	private TextResource textResource;

	private GameObject downloadStopButton;

	private DialogBoxBase.OnCancel cancelDelegate;

	private UILabel nowLoadingUILabel;

	private string nowLoadingOrgText = string.Empty;

	/// <summary>
	/// Cleared each time a download dialog is created. It is set by the first progress callback so
	/// that the stop button and label reset happen only once per dialog.
	/// </summary>
	private bool calledUpdate;

	/// <summary>
	/// Counts fallback attempts. At 0, start_e uses downloadURL; after one failure it is 1, and
	/// start_e switches to downloadSecondaryURL.
	/// </summary>
	private int downloadCount;

	/// <summary>
	/// Example: current 500000 and total 2000000 give a rate of 0.25 and a title suffix of
	/// "\n0.5MB/2.0MB". The first call after a dialog is created also reveals the cancel button and
	/// restores the label text without the appended wait message.
	/// </summary>
	public void progressUpdate(int current, int total)
	{
		if (total == 0)
		{
			downloadRate = -1f;
			return;
		}
		downloadRate = (float)current / (float)total;
		if (null != dialogProgress)
		{
			dialogProgress.setAddTitleText(getDownLoadAddText(current, total));
		}
		if (!calledUpdate)
		{
			if (null != downloadStopButton && !VersionUtility.IsActiveSelf(downloadStopButton))
			{
				VersionUtility.SetActiveSelf(downloadStopButton, true);
			}
			if (null != nowLoadingUILabel)
			{
				nowLoadingUILabel.text = nowLoadingOrgText;
			}
			calledUpdate = true;
		}
	}

	protected string getDataSizeText(int size)
	{
		// Divides by 1000000 and keeps one decimal, so 2500000 becomes "2.5MB".
		float num = (float)size / (float)1000000;
		return string.Format("{0:0.0}MB", num);
	}

	protected string getDownLoadAddText(int current, int total)
	{
		return "\n" + getDataSizeText(current) + "/" + getDataSizeText(total);
	}

	/// <summary>
	/// Builds the CancelableDownload dialog and resets calledUpdate. The cancel button stays hidden
	/// and the label carries an extra wait message until progressUpdate first fires.
	/// </summary>
	protected void createDownloadDialog()
	{
		dialog = sceneDialogBox("CancelableDownload", dialogDownloadDelegate, null);
		calledUpdate = false;
		if (null == dialog)
		{
			return;
		}
		dialogProgress = dialog.gameObject.AddComponent<DialogDownload>();
		// Index -1 is passed, so no button index is treated as cancel. Cancel handling comes only
		// from cancelDelegate, when one is set.
		dialog.SetCancelIndex(-1);
		dialog.setLabelPivot("Title", UIWidget.Pivot.Top);
		dialog.SetTitle("nowLoadingCheckData");
		if (cancelDelegate != null)
		{
			dialog.SetCancelDelegate(cancelDelegate);
		}
		bool flag = PluginInterface.IsNetworkReachableMobile();
		float y = 40f;
		// On a mobile network the text panel sits at 50 instead of 40, which leaves room for the
		// longer mobile progress text chosen below.
		float y2 = ((!flag) ? 40f : 50f);
		Transform transform = dialog.gameObject.transform.FindChild("DialogPanel/DialogProgress");
		if (null != transform)
		{
			Vector3 localPosition = transform.localPosition;
			localPosition.y = y;
			transform.localPosition = localPosition;
		}
		Transform transform2 = dialog.gameObject.transform.FindChild("DialogPanel/TextPanel");
		if (null != transform2)
		{
			Vector3 localPosition2 = transform2.localPosition;
			localPosition2.y = y2;
			transform2.localPosition = localPosition2;
			UIPanel componentInChildren = transform2.GetComponent<UIPanel>();
			if (null != componentInChildren)
			{
				// Clipping is turned off and dragging disabled so the text panel is shown whole
				// and cannot be scrolled.
				componentInChildren.clipping = UIDrawCall.Clipping.None;
			}
			UIDraggablePanel componentInChildren2 = transform2.GetComponent<UIDraggablePanel>();
			if (null != componentInChildren2)
			{
				componentInChildren2.enabled = false;
			}
		}
		Transform transform3 = dialog.gameObject.transform.FindChild("DialogPanel/cancel");
		if (null != transform3)
		{
			downloadStopButton = transform3.gameObject;
			VersionUtility.SetActiveSelf(downloadStopButton, false);
		}
		Transform transform4 = dialog.gameObject.transform.FindChild("DialogPanel/TextPanel/Text");
		if (null != transform4)
		{
			UILabel component = transform4.gameObject.GetComponent<UILabel>();
			if (null != component)
			{
				nowLoadingUILabel = component;
				// nowLoadingOrgText is what progressUpdate restores. On mobile it is a
				// mobile-specific message; otherwise it is the label's text before the wait
				// message is appended.
				if (flag)
				{
					nowLoadingOrgText = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.DialogMainLib, "nowLoadingAddProgressMobile");
				}
				else
				{
					nowLoadingOrgText = component.text;
				}
				component.text += TxtLib.getStringWithEnumWithKey(TxtLib.Lib.DialogMainLib, "nowLoadingAddProgressAddWaitMessage");
			}
		}
	}

	protected override void AwakeScene()
	{
		// Clears any pause left by an earlier resume dialog before the manager instance is
		// fetched.
		DownloadManager.pauseDownload = false;
		dlMng = SingletonGO<DownloadManager>.GetInstance();
		createDownloadDialog();
		downloadCount = 0;
	}

	protected override void StartScene()
	{
	}

	protected override void UpdateScene()
	{
		switch (phase)
		{
		case Phase.start_e:
		{
			// Setup waits until the dialog's open display has finished.
			if (null != dialog && !dialog.IsOpenDisplayFinished)
			{
				break;
			}
			Singleton<PackFileManager>.GetInstance().clearCache();
			PackFileManager instance = Singleton<PackFileManager>.GetInstance();
			instance.loadSetupFromInner();
			// downloadCount picks the URL: 0 selects the primary URL and any other value the
			// secondary one.
			string url = ((downloadCount != 0) ? SceneBase._config.downloadSecondaryURL : SceneBase._config.downloadURL);
			instance.loadSetupFromOuter(url, SceneBase._config.downloadVersionURL, this);
			// If the outer setup did not leave DownloadManager in LOADING, nothing is being
			// fetched and the scene moves straight to complete_e.
			if (dlMng.LoadStatus == DownloadManager.LoadStatusType.LOADING)
			{
				startDownload();
			}
			else
			{
				phase = Phase.complete_e;
			}
			break;
		}
		case Phase.receive_e:
			receive();
			break;
		case Phase.complete_e:
			// Without a dialog, the scene goes directly to startSetup_e. With a dialog, it waits
			// in waitDialog_e until dialogDestroyDelegate sets startSetup_e after the 0.5 close.
			phase = Phase.startSetup_e;
			if (dialog != null)
			{
				dialog.DestroyDelegate = dialogDestroyDelegate;
				if (dialogProgress != null)
				{
					dialogProgress.progress = 1f;
				}
				sceneDialogClose(dialog, 0.5f);
				phase = Phase.waitDialog_e;
			}
			break;
		case Phase.waitDialog_e:
			break;
		case Phase.startSetup_e:
		{
			// The lambda compares against the same literal as MONSTER_ICON_PACK_NAME. When that
			// pack was just downloaded, the icon group is released.
			bool value = dlMng.LatestDownloadList.Exists((string filename) => filename == "JYQJLHW3L37S8GX6");
			if (value)
			{
				SingletonGO<AssetBundleManager>.GetInstance().ReleaseGroup(AssetBundleManager.Group.icon_e, true);
			}
			phase = Phase.exit_e;
			break;
		}
		case Phase.loadText_e:
			StartCoroutine(setupText());
			break;
		case Phase.setupText_e:
			break;
		case Phase.loadIcon_e:
			if (isSkipPrefetchIcon())
			{
				// loadIcon_e + 2 is endSetup_e, which skips both loading and waiting on icons.
				phase += 2;
			}
			else
			{
				StartCoroutine(setupIcon());
			}
			break;
		case Phase.setupIcon_e:
			break;
		case Phase.endSetup_e:
			if (dialog != null)
			{
				sceneDialogClose(dialog, 0.5f);
			}
			phase = Phase.exit_e;
			break;
		case Phase.exit_e:
			sceneExit(new EndResult(0));
			break;
		case Phase.error_e:
			break;
		}
	}

	protected override void DestroyScene()
	{
		// Undoes both the pause flag and the idle-timer setting, covering exits from the middle of
		// a download.
		DownloadManager.pauseDownload = false;
		CommonUtility.IdleTimerDisabledWithId("ResourceDownload", false);
	}

	private void startDownload()
	{
		downloadRate = 0f;
		phase = Phase.receive_e;
		// The id "ResourceDownload" is passed with true here. The COMPLETED and error branches of
		// receive and DestroyScene pass it with false.
		CommonUtility.IdleTimerDisabledWithId("ResourceDownload", true);
	}

	/// <summary>
	/// Called every frame in receive_e. NONE simply keeps waiting, and any status other than
	/// COMPLETED, LOADING or NONE is handled as a failure.
	/// </summary>
	private void receive()
	{
		DownloadManager instance = SingletonGO<DownloadManager>.GetInstance();
		DownloadManager.LoadStatusType loadStatus = instance.LoadStatus;
		switch (loadStatus)
		{
		case DownloadManager.LoadStatusType.COMPLETED:
			CommonUtility.IdleTimerDisabledWithId("ResourceDownload", false);
			phase = Phase.complete_e;
			break;
		case DownloadManager.LoadStatusType.LOADING:
			if (dialogProgress != null)
			{
				dialogProgress.progress = downloadRate;
			}
			break;
		case DownloadManager.LoadStatusType.NONE:
			break;
		default:
			CommonUtility.IdleTimerDisabledWithId("ResourceDownload", false);
			if (dialog != null)
			{
				sceneDialogClose(dialog, 0f);
				// The field is nulled so that dialogFinishDelegate knows to build a fresh download
				// dialog on retry.
				dialog = null;
			}
			if (loadStatus == DownloadManager.LoadStatusType.ERROR_DISKFULL)
			{
				sceneDialogBox("needStorageFreeSpace", dialogFinishDelegate, null, string.Empty);
				phase = Phase.error_e;
			}
			else if (!string.IsNullOrEmpty(SceneBase._config.downloadSecondaryURL) && downloadCount == 0)
			{
				downloadCount++;
				phase = Phase.start_e;
			}
			else
			{
				downloadCount = 0;
				sceneDialogBox("errRetryDownload", dialogFinishDelegate, null, string.Empty);
				phase = Phase.error_e;
			}
			break;
		}
	}

	/// <summary>
	/// When no text resource exists it advances to loadIcon_e at once. Otherwise it waits for the
	/// bundle, initialises TxtLib and the dialog text from it, releases the bundle, and then
	/// advances.
	/// </summary>
	private IEnumerator setupText()
	{
		phase = Phase.setupText_e;
		if (textResource == null)
		{
			phase++;
			yield break;
		}
		while (!textResource.isComplete)
		{
			yield return null;
		}
		Coroutine co = StartCoroutine(TxtLib.initWithAssetBundle(textResource));
		yield return co;
		DialogContainer.InitializeWithTextAsset(textResource.loadText("dialogs"));
		SingletonGO<AssetBundleManager>.GetInstance().releaseAssetBundle(textResource);
		textResource = null;
		phase++;
	}

	/// <summary>
	/// Loads every icon listed in the pack header that is not already in the icon group and tags
	/// successful loads as monster icons. A missing header or id list skips straight to endSetup_e.
	/// </summary>
	private IEnumerator setupIcon()
	{
		AssetBundleManager abm = SingletonGO<AssetBundleManager>.GetInstance();
		PackFile packfile = new PackFile();
		int count = 0;
		phase = Phase.setupIcon_e;
		if (!packfile.loadHeaderFromFile("JYQJLHW3L37S8GX6", false))
		{
			phase++;
			yield break;
		}
		List<string> fileIdList = packfile.getFileIdList();
		if (fileIdList == null)
		{
			phase++;
			yield break;
		}
		foreach (string fileId in fileIdList)
		{
			if (!abm.IsContainsId(AssetBundleManager.Group.icon_e, fileId))
			{
				IconResource iconRes = abm.loadAssetBundle(AssetBundleManager.Group.icon_e, fileId) as IconResource;
				while (!iconRes.isComplete)
				{
					yield return 0;
				}
				if (iconRes.Error != 0)
				{
					Debug.LogError("Monster Icon load error [ {0}, {1} ]", iconRes.name, iconRes.Error);
					// A failed bundle is released instead of being kept, so it is not left in the
					// icon group.
					abm.releaseAssetBundle(iconRes);
				}
				else
				{
					iconRes.IconGroup = Resource.Icon.Group.monster_e;
				}
				yield return 0;
			}
			// Progress is set before count is incremented. With 4 ids the bar shows 0, 0.25, 0.5
			// and 0.75, and never 1 from this loop.
			dialogProgress.progress = Mathf.Min((float)count / (float)fileIdList.Count, 1f);
			count++;
		}
		phase++;
	}

	private bool isSkipPrefetchIcon()
	{
		return true;
	}

	/// <summary>
	/// Shared by the disk-full and retry dialogs. Button 0 recreates the download dialog if it was
	/// closed and restarts from start_e; other buttons leave the scene in error_e.
	/// </summary>
	private void dialogFinishDelegate(DialogBoxBase instance, string key, int buttonIdx)
	{
		switch (buttonIdx)
		{
		case 0:
			if (dialog == null)
			{
				createDownloadDialog();
			}
			phase = Phase.start_e;
			break;
		}
	}

	/// <summary>
	/// Only the CancelableDownload dialog's destruction moves waitDialog_e on to startSetup_e.
	/// </summary>
	private void dialogDestroyDelegate(DialogBoxBase instance)
	{
		if (instance.name == "CancelableDownload")
		{
			phase = Phase.startSetup_e;
		}
		else if (instance.name == "LoadingResource")
		{
		}
	}

	/// <summary>
	/// The method is stored so that dialogs created later also receive it, and it is applied to any
	/// dialog already open. The return value is always true.
	/// </summary>
	public bool setDownloadCancelDelegate(DialogBoxBase.OnCancel method)
	{
		cancelDelegate = method;
		if (null != dialog)
		{
			dialog.SetCancelDelegate(method);
		}
		if (null != resumeDialog)
		{
			resumeDialog.SetCancelDelegate(method);
		}
		return true;
	}

	/// <summary>
	/// Any button on the download dialog pauses downloading and opens the resume dialog. That
	/// dialog gets the same cancel setup as the download dialog.
	/// </summary>
	private void dialogDownloadDelegate(DialogBoxBase instance, string key, int buttonIdx)
	{
		DownloadManager.pauseDownload = true;
		resumeDialog = sceneDialogBox("resumeDownload", resumeDownloadDelegate, null);
		if (null != resumeDialog)
		{
			resumeDialog.SetCancelIndex(-1);
			if (cancelDelegate != null)
			{
				resumeDialog.SetCancelDelegate(cancelDelegate);
			}
		}
	}

	/// <summary>
	/// Unpauses and builds a new download dialog, which hides the cancel button again until the
	/// next progress callback.
	/// </summary>
	private void resumeDownloadDelegate(DialogBoxBase instance, string key, int buttonIdx)
	{
		DownloadManager.pauseDownload = false;
		createDownloadDialog();
	}
}
