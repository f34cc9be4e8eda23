/*
 * Downloads one or more banner images over HTTP and keeps a checksummed copy of each in the tmp
 * cache, so later runs can skip the network. StartScene turns the requested filenames into URLs
 * under the configured download host and starts the downloadProcess coroutine. That coroutine tags
 * each URL with a version value, reuses valid cache files, downloads the rest while showing a
 * delayed progress dialog, and writes new cache files. When the coroutine sets phase to
 * complete_e, UpdateScene indexes the results by filename and exits the scene with them. Static
 * fields share the version value and a single progress dialog slot across instances.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography;

//! Http get banner image
public class GetBanner : SceneBase
{
    /// <summary>
    /// Default server directory used when Param.path is null or empty, giving URLs like downloadURL
    /// + "/banner/top.png".
    /// </summary>
    public const string BANNER_PATH = "/banner";
    //! URL parameter 取得のキャッシュ時間(sec)
    private const float URL_PARAM_CACHE_TIME_SEC = 60.0f;
    //! dialog progress の作成に必要な時間
    private const float CREATE_DIALOG_WAIT_TIME = 1.5f;
    //! dialog progress の削除時に延長する時間
    private const float DIALOG_ADD_WAIT_TIME = 0.5f;
    /// <summary>
    /// Number of cache writes between checkCleanupTmp calls; with the pre-increment check in
    /// downloadProcess, the first call happens on the 101st write.
    /// </summary>
    private const int CheckCreateCacheCount = 100;
    //! DialogDownload
    private DialogDownload dialogProgress = null;
    /// <summary>
    /// Dialog opened by checkCreateDialogProgress, kept so clearCreateDialogProgress can close it.
    /// </summary>
    private DialogBase dialog = null;
    /// <summary>
    /// Time.time of the first checkCreateDialogProgress call after this instance claimed the dialog
    /// slot; 0 means not claimed or already cleared, and the value also drives the minimum display
    /// wait.
    /// </summary>
    private float createDialogProgressTime = 0.0f;
    /// <summary>
    /// Nonzero while this instance owns the shared dialog slot; it holds the value taken from
    /// dialogCriticalSectionCounter.
    /// </summary>
    private long dialogCriticalSection = 0;
    //==============================================================
    public class Param
    {
        // サーバー側のアップロード先ディレクトリ取得用(nullの時は"/banner")
        public string path = null;
        // 取得するファイル名（複数指定可）
        public string[] filenames = null;
        public string filename = null;
    }
    //==============================================================
    public class ResultParam
    {
        public string filename = null;
        public byte[] image = null;
        public Texture2D texture = null;
        public string message = null;

        public ResultParam(string fname, byte[] data, Texture2D tex, string mess)
        {
            filename = fname;
            message = mess;
            image = data;
            texture = tex;
        }
    }
    //==============================================================
    public class Result : SceneBase.EndResult
    {
        public enum Error
        {
            none_e = 0,
            not_complete_e = -1,
        };
        /// <summary>
        /// Filled in the order files are resolved: cache hits first, then downloaded files in
        /// request order; resultParamDic is rebuilt from it only when the scene completes.
        /// </summary>
        public List<ResultParam> resultParams = new List<ResultParam>();
        public Dictionary<string, ResultParam> resultParamDic = new Dictionary<string, ResultParam>();

        public Result(Error error) : base((int)error)
        {
        }
        /// <summary>
        /// Called only once a download is actually started, so only a run that reaches
        /// downloadProcess can report none_e.
        /// </summary>
        public void ResetEndCode()
        {
            EndCode = (int)Error.none_e;
        }
        /// <summary>
        /// Keeps the first error recorded after ResetEndCode; later calls cannot overwrite it.
        /// </summary>
        public void SetEndCodeOnce(Error error)
        {
            if (EndCode == (int)Error.none_e)
            {
                EndCode = (int)error;
            }
        }
        /// <summary>
        /// Rebuilds the lookup from resultParams; a repeated filename would keep the last entry,
        /// though StartScene already drops duplicates.
        /// </summary>
        public void SetupResultDic()
        {
            resultParamDic.Clear();
            foreach (ResultParam resultParam in resultParams)
            {
                resultParamDic[resultParam.filename] = resultParam;
            }
        }
        /// <summary>
        /// Filename, Message, Image and Texture expose only the first result, for the single-file
        /// case, and return null when nothing was produced.
        /// </summary>
        public string Filename
        {
            get
            {
                if (resultParams.Count == 0)
                {
                    return null;
                }
                return resultParams[0].filename;
            }
        }
        public string Message
        {
            get
            {
                if (resultParams.Count == 0)
                {
                    return null;
                }
                return resultParams[0].message;
            }
        }
        public byte[] Image
        {
            get
            {
                if (resultParams.Count == 0)
                {
                    return null;
                }
                return resultParams[0].image;
            }
        }
        public Texture2D Texture
        {
            get
            {
                if (resultParams.Count == 0)
                {
                    return null;
                }
                return resultParams[0].texture;
            }
        }
    };

    //==============================================================
    //! 処理フェイズ
    public enum Phase
    {
        waiting_e = 0,              //! ダウンロード待ち
        complete_e,                 //! 完了
    };
    /// <summary>
    /// Polled by UpdateScene; set to complete_e either by an early return in StartScene or at the
    /// end of downloadProcess.
    /// </summary>
    public Phase phase = Phase.waiting_e;
    private Result result;
	
	// URLParam取得用(URL_PARAM_CACHE_TIME_SEC間キャッシュします)
	private static string urlParamCacheUrl = string.Empty;
	/// <summary>
	/// Version query value fetched from downloadVersionURL, stored with the URL it came from and
	/// the Time.time it was fetched; a negative time means nothing has been fetched yet.
	/// </summary>
	private static string urlParamCacheStr = string.Empty;
	private static float urlParamCacheTime = -1.0f;
	
    /// <summary>
    /// One shared hasher used for both the URL digest and the image digest of every cache entry.
    /// </summary>
    private static MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

    /// <summary>
    /// Count of instances holding the dialog slot; checkCreateDialogProgress only claims the slot
    /// when this is zero, so at most one progress dialog is shown across concurrent banner scenes.
    /// </summary>
    private static long dialogCriticalSectionCounter = 0;
    private static System.Object criticalSectionObject = new System.Object();
    /// <summary>
    /// Counts cache writes across all instances to throttle tmp cleanup.
    /// </summary>
    private static int createCacheCounter = 0;

    //! @brief シーン開始の処理を記述する。
    protected override void StartScene()
    {
        // A missing Param, an empty filename list with no single filename, or a list holding only
        // empty entries each end the scene at once with not_complete_e.
        Param param = this.getIO<Param>();
        result = new Result(Result.Error.not_complete_e);
        // 引き継ぎデータが無い場合はEndResultで終了
        if (param == null)
        {
            phase = Phase.complete_e;
            return;
        }
        // The single filename field is used only when filenames is null or empty, and is then
        // wrapped in a one-element array.
        if (param.filenames == null || param.filenames.Length == 0)
        {
            if (string.IsNullOrEmpty(param.filename))
            {
                phase = Phase.complete_e;
                return;
            }
            param.filenames = new string[] { param.filename };
        }
        List<FilenameURL> filenameURLs = new List<FilenameURL>();
        Dictionary<string, int> filenameCheckDic = new Dictionary<string, int>();
        for (int i = 0; i < param.filenames.Length; ++i)
        {
            string filename = param.filenames[i];
            if (string.IsNullOrEmpty(filename))
            {
                continue;
            }
            // Duplicate names are skipped so each file is fetched and cached once.
            if (filenameCheckDic.ContainsKey(filename))
            {
                continue;
            }
            filenameCheckDic.Add(filename, 0);
            string url;
            // The path is appended directly after the host, so it needs its own leading slash:
            // path "/event" and filename "a.png" give downloadURL + "/event/a.png".
            if (string.IsNullOrEmpty(param.path))
            {
                url = string.Format("{0}{1}/{2}", _config.downloadURL, BANNER_PATH, filename);
            }
            else
            {
                url = string.Format("{0}{1}/{2}", _config.downloadURL, param.path, filename);
            }
            filenameURLs.Add(new FilenameURL(filename, url));
            Debug.Log("Banner download start:{0}", url);
        }
        if (filenameURLs.Count == 0)
        {
            phase = Phase.complete_e;
            return;
        }
        phase = Phase.waiting_e;
        // リザルトコードを先行して確定しておく
        result.ResetEndCode();
        // ダウンロード開始
        StartCoroutine(downloadProcess(filenameURLs, _config.downloadVersionURL));
    }

    //! @brief シーン更新の処理を記述する。
    protected override void UpdateScene()
    {
        switch (phase)
        {
        case Phase.waiting_e:
            break;
        // Builds the filename index just before handing the result to sceneExit.
        case Phase.complete_e:
            {
                result.SetupResultDic();
                sceneExit(result);
            }
            break;
        }
    }

    // dialogprogress作成用判定関数(フレーズの繰り返し処理が終わった後に毎回呼ぶ)
    private DialogDownload checkCreateDialogProgress()
    {
        // Called every frame of the wait loop; returns the existing dialog, or null until this
        // instance both holds the shared slot and has waited CREATE_DIALOG_WAIT_TIME.
        if(null != dialogProgress){
            return dialogProgress;
        }
        // Claims the slot only if no other instance holds it; an instance that already holds it
        // skips this block.
        lock (criticalSectionObject)
        {
            if (dialogCriticalSection == 0)
            {
                if (0 < dialogCriticalSectionCounter)
                {
                    return null;
                }
                dialogCriticalSection = ++dialogCriticalSectionCounter;
            }
        }
        // The delay starts at the first call after the slot is claimed: claimed at Time.time 10.0,
        // the dialog opens on the first call at or after 11.5, so quick downloads never show a
        // dialog.
        if (createDialogProgressTime == 0.0f)
        {
            createDialogProgressTime = Time.time;
        }
        if (Time.time - createDialogProgressTime < CREATE_DIALOG_WAIT_TIME)
        {
            return null;
        }
        // If sceneDialogBox returns null, no progress component is attached and dialogProgress
        // stays null, so this path is retried on the next call.
        dialog = sceneDialogBox("Download", null, null, new string[0]);
        if (null != dialog)
        {
            dialogProgress = dialog.gameObject.AddComponent<DialogDownload>();
            if (null != dialogProgress)
            {
                dialogProgress.progress = 0.0f;
            }
        }
        // Paired with the release in clearCreateDialogProgress under the same id.
        CommonUtility.IdleTimerDisabledWithId("GetBanner", true);
        return dialogProgress;
    }
    /// <summary>
    /// Closes the dialog and returns the shared slot; the counter is decremented only when this
    /// instance had claimed it, so the second call from DestroyScene leaves the counter alone.
    /// </summary>
    private void clearCreateDialogProgress()
    {
        if (null != dialog)
        {
            dialog.Close(true, 0.15f);
            dialog = null;
        }
        dialogProgress = null;
        createDialogProgressTime = 0.0f;
        lock (criticalSectionObject)
        {
            if (0 < dialogCriticalSection)
            {
                // Clamped so the counter cannot go below zero.
                if (0 > (--dialogCriticalSectionCounter))
                {
                    dialogCriticalSectionCounter = 0;
                }
                dialogCriticalSection = 0;
                CommonUtility.IdleTimerDisabledWithId("GetBanner", false);
            }
        }
    }

    // 同期処理専用なのでコルーチンでやります。
    private IEnumerator downloadProcess(List<FilenameURL> filenameURLs, string addUrlParamUrl)
    {
        // Without a version URL, the file URLs are used as they are.
        if (null != addUrlParamUrl && 0 < addUrlParamUrl.Length)
        {
			string addUrlParam;
			// Reuses the version value for 60 seconds per version URL; a different URL or an older
			// value triggers a new request.
			if(0.0f <= urlParamCacheTime && urlParamCacheUrl == addUrlParamUrl && Time.time - urlParamCacheTime < URL_PARAM_CACHE_TIME_SEC)
			{
				addUrlParam = urlParamCacheStr;
			}
			else
			{
				// The cache URL and time are recorded before the request finishes.
				urlParamCacheUrl = addUrlParamUrl;
				urlParamCacheTime = Time.time;
				
	            // The escaped current time makes the version request URL unique; if the request
	            // fails, that time string itself becomes the version value.
	            string suffixStr = WWW.EscapeURL(DateTime.Now.ToString());
	            WWW www = new WWW(addUrlParamUrl + "?v=" + suffixStr);
	            yield return www;

				string versionInfoStr;
	            if (null != www.error)
	            {
	                versionInfoStr = suffixStr;
	            }
	            else
	            {
	                versionInfoStr = WWW.EscapeURL(www.text);
	            }
				
				addUrlParam = urlParamCacheStr = versionInfoStr;
			}
			
            // Appends v=<value> to each file URL, using & if it already has a query; because the
            // cache stores the MD5 of this full URL, a new version value invalidates every cached
            // file.
            foreach (FilenameURL filenameURL in filenameURLs)
            {
                if (null == filenameURL.filename || null == filenameURL.url)
                {
                    continue;
                }
                if (0 <= filenameURL.url.IndexOf('?'))
                {
                    filenameURL.url += "&";
                }
                else
                {
                    filenameURL.url += "?";
                }
                filenameURL.url += "v=" + addUrlParam;
            }
        }

        FileManager fileManager = Singleton<FileManager>.GetInstance();
        List<DownloadData> downloadDataDatas = new List<DownloadData>();
        // キャッシュがあるか確認してダウンロードリストに加えるかどうかを判定
        foreach (FilenameURL filenameURL in filenameURLs)
        {
            if (null == filenameURL.filename || null == filenameURL.url)
            {
                continue;
            }
            // The cache name comes from the filename with dots replaced, e.g. "top.png" becomes
            // "top_png.tmp".
            string cacheFilename = filenameURL.filename.Replace(".", "_") + ".tmp";
            FileHandle file = fileManager.open(FileManager.Path.tmp_e, cacheFilename, FileHandle.FileAccess.ReadOnly_e);
            // A missing file is closed and treated as no cache.
            if (!file.Exists)
            {
                file.close();
                file = null;
            }
            // Cache layout is the 16-byte MD5 of the full URL, then the 16-byte MD5 of the image
            // bytes, then the image bytes; a file of 32 bytes or less has no image and is
            // rejected.
            byte[] urlData = Encoding.UTF8.GetBytes(filenameURL.url);
            byte[] urlMD5 = md5.ComputeHash(urlData);
            bool completed = false;
            if (null != file)
            {
                byte[] bytes = file.read(0, 0, true);
                if (32 >= bytes.Length)
                {
                    Debug.LogWarning("#Banner cache# Invalid size:{0} [{1}]", cacheFilename, bytes.Length);
                }
                else
                {
                    bool differentMD5 = false;
                    int MD5Index = 0;
                    // The first 16 bytes must equal the URL digest; MD5Index then continues at 16
                    // for the data digest.
                    for (int j = 0; j < 16; ++j)
                    {
                        if (bytes[MD5Index] != urlMD5[j])
                        {
                            differentMD5 = true;
                            Debug.Log("#Banner cache# Different URL MD5:{0}", cacheFilename);
                            break;
                        }
                        ++MD5Index;
                    }
                    if (!differentMD5)
                    {
                        // The data digest covers everything after the 32-byte header.
                        int dataLength = bytes.Length - 32;
                        byte[] dataMD5 = md5.ComputeHash(bytes, 32, dataLength);
                        for (int j = 0; j < 16; ++j)
                        {
                            if (bytes[MD5Index] != dataMD5[j])
                            {
                                differentMD5 = true;
                                Debug.LogWarning("#Banner cache# Different Data MD5:{0}", cacheFilename);
                                break;
                            }
                            ++MD5Index;
                        }
                        if (!differentMD5)
                        {
                            byte[] imageBytes = new byte[dataLength];
                            Array.Copy(bytes, 32, imageBytes, 0, dataLength);
                            Texture2D texture = new Texture2D(8, 8, TextureFormat.ARGB32, false); // 実際にはLoadImageで自動的に設定される模様
                            // Even with matching digests, bytes that LoadImage cannot decode fall
                            // through to deletion and re-download.
                            if (texture.LoadImage(imageBytes))
                            {
                                file.close();
                                file = null;
                                Debug.Log("#Banner cache# Use:{0}", cacheFilename);
                                result.resultParams.Add(new ResultParam(filenameURL.filename, imageBytes, texture, string.Empty));
                                completed = true;
                            }
                            else
                            {
                                Destroy(texture);
                                texture = null;
                            }
                        }
                    }
                }
            }
            // Any file still open here failed a check and is removed before its download is
            // queued.
            if (null != file)
            {
                Debug.Log("#Banner cache# Delete:{0}", cacheFilename);
                file.closeRemove();
                file = null;
            }
            if (false == completed)
            {
                // The URL digest is kept so that the cache file written after download matches the
                // check above.
                downloadDataDatas.Add(new DownloadData(filenameURL.filename, cacheFilename, filenameURL.url, urlMD5));
            }
        }
        // キャッシュからのデータが全て揃っていた場合は終了
        if (downloadDataDatas.Count == 0)
        {
            // Everything came from cache, so the scene finishes without starting any request or
            // dialog.
            phase = Phase.complete_e;
            yield break;
        }
        // ダウンロード開始
        foreach (DownloadData downloadDataData in downloadDataDatas)
        {
            // All requests start together and run concurrently.
            downloadDataData.www = new WWW(downloadDataData.url);
        }
        // コルーチンから同期処理を組み込めないのでゴリ押しで対応
        // ダウンロード中は getProgress を呼び出してプログレスに処理を組み込む
        bool loop;
        // Polls once per frame until every request reports isDone; the dialog shows the mean
        // progress, e.g. two requests at 1.0 and 0.5 show 0.75.
        do
        {
            loop = false;
            float totalProgress = 0.0f;
            foreach (DownloadData downloadDataData in downloadDataDatas)
            {
                totalProgress += downloadDataData.www.progress;
                if (true == downloadDataData.www.isDone)
                {
                    continue;
                }
                loop = true;
            }
            yield return null;
            DialogDownload dialog = checkCreateDialogProgress();
            if (null != dialog) {
                dialog.progress = totalProgress / downloadDataDatas.Count;
            }
        } while (true == loop);

        // ダイアログの最小表示時間を保障する
        if (0.0f < createDialogProgressTime)
        {
            // waitTime is how long the dialog has been eligible to show; between 0 and 0.4 seconds
            // the coroutine waits 0.5 - waitTime (0.1 gives 0.4 more seconds), while a negative
            // value, meaning no dialog yet, skips the wait.
            float waitTime = Time.time - createDialogProgressTime - CREATE_DIALOG_WAIT_TIME;
            if (0.0f <= waitTime && 0.4f > waitTime)
            {
                yield return new WaitForSeconds(DIALOG_ADD_WAIT_TIME - waitTime);
            }
        }
        // progress 閉じる
        clearCreateDialogProgress();

        // ダウンロードチェック
        foreach (DownloadData downloadDataData in downloadDataDatas)
        {
            // A request error is recorded as the message with no image, and no cache file is
            // written for it.
            if (!String.IsNullOrEmpty(downloadDataData.www.error))
            {
                result.resultParams.Add(new ResultParam(downloadDataData.filename, null, null, downloadDataData.www.error));
                continue;
            }
            // An unfinished request sets not_complete_e if no earlier error code was set.
            if (false == downloadDataData.www.isDone)
            {
                result.resultParams.Add(new ResultParam(downloadDataData.filename, null, null, "not_complete"));
                result.SetEndCodeOnce(Result.Error.not_complete_e);
                continue;
            }
            // 書き込み
            if ((++createCacheCounter) > CheckCreateCacheCount)
            {
                // Every 101st write since the last reset calls checkCleanupTmp with 64 * 1024 *
                // 1024 = 67108864 as its argument.
                createCacheCounter = 0;
                fileManager.checkCleanupTmp(64 * (1024 * 1024));
            }
            FileHandle file = fileManager.open(FileManager.Path.tmp_e, downloadDataData.cacheFilename, FileHandle.FileAccess.ReadWrite_e);
            if (null != file)
            {
                byte[] dataMD5 = md5.ComputeHash( downloadDataData.www.bytes );
                bool succeedWrite = false;
                try
                {
                    // Writes go in the order URL digest, data digest, image, matching the layout
                    // the cache check reads; each must return a non-negative value, the && chain
                    // stops at the first failure, and an exception is logged and counted as a
                    // failure.
                    if (0 <= file.write(downloadDataData.urlMD5, 0, 0, true)
                        && 0 <= file.write(dataMD5, 0, 0, true)
                        && 0 <= file.write(downloadDataData.www.bytes, 0, 0, true))
                    {
                        succeedWrite = true;
                    }
                }
                catch
                {
                    Debug.LogError("#Banner cache# Exception!!!");
                }
                file.close();
                file = null;
                if (succeedWrite)
                {
                    Debug.Log("#Banner cache# Create:{0}", downloadDataData.cacheFilename);
                }
                else
                {
                    Debug.LogWarning("#Banner cache# Error Create:{0}", downloadDataData.cacheFilename);
                    // A failed write calls checkCleanupTmp with 0 at once instead of waiting for
                    // the counter.
                    fileManager.checkCleanupTmp(0);
                }
            }
            // The downloaded image is returned whether or not the cache write succeeded or the
            // file could be opened.
            result.resultParams.Add(new ResultParam(downloadDataData.filename, downloadDataData.www.bytes, downloadDataData.www.texture, string.Empty));
        }
        phase = Phase.complete_e;
    }


    //! @brief シーン廃棄の処理を記述する。
    protected override void DestroyScene()
    {
        // Releases the shared dialog slot and idle timer if the scene is destroyed while
        // downloading.
        clearCreateDialogProgress();
    }


    //==============================================================
    private class FilenameURL
    {
        public string filename;
        public string url;
        public FilenameURL(string filename, string url)
        {
            this.filename = filename;
            this.url = url;
        }
    };
    //==============================================================
    private class DownloadData
    {
        public string filename;
        public string cacheFilename;
        public string url;
        /// <summary>
        /// MD5 of the final versioned URL, written as the first 16 bytes of the cache file.
        /// </summary>
        public byte[] urlMD5;
        public WWW www;

        public DownloadData(string filename, string cacheFilename, string url, byte[] urlMD5)
        {
            this.filename = filename;
            this.cacheFilename = cacheFilename;
            this.url = url;
            this.urlMD5 = urlMD5;
        }
    };
}
