/*
 * Keeps a local cache in step with a server. An optional version file and a file list are fetched;
 * the list's body is decoded in place by PackUtility.cryptDataFromKey. Each listed file whose
 * cached copy is missing, has the wrong size or has a different MD5 is downloaded, and the list
 * itself is saved only after every file has been written and re-checked. loadURL starts
 * loadProceed, which reruns loadProceedOne until an attempt ends with _resultLoadStatus still NONE
 * or the retries run out, then publishes LoadStatus. loadProceedOne starts one downloadFile
 * coroutine per file at once; they throttle themselves through a static byte budget and report
 * failure through the shared ErrorDownload flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class DownloadManager : SingletonGO<DownloadManager> {
    /// <summary>
    /// Used as the file list's request path on the server, as its cache file name and as the key
    /// passed to PackUtility.cryptDataFromKey.
    /// </summary>
    public const string _filelistName = "4BM9QPZX61NKW5UL"; 
    public const string _PreloadfilelistName = "FG2C2HPDL4T0FPI9";
    /// <summary>
    /// Every downloaded file list must begin with these two bytes; they are checked, skipped when
    /// decoding and cut from the text before parsing.
    /// </summary>
    public static readonly byte[] c_filelistHeadStr = new byte[]{ (byte)'F', (byte)'L' };
    /// <summary>
    /// Budget of 10 MiB (10,485,760 bytes) of listed file sizes that may be downloading at the same
    /// time.
    /// </summary>
    private const int PARALLEL_DOWNLOAD_SIZE_MAX = 10*1024*1024; 
    private Configure _config;
    /// <summary>
    /// Names of the files fetched by the last successful run; replaced only after the file list is
    /// saved and notificationComplete accepts.
    /// </summary>
    private List<string> _latestDownloadList = new List<string>();
    #region error
    /// <summary>
    /// Set by any failing downloadFile coroutine and read by loadProceedOne once all of them have
    /// finished; cleared before each batch starts.
    /// </summary>
    private bool _errorDownload;
    private object _lock_errorDownload = new object();
    private bool ErrorDownload{
        get{
            lock (_lock_errorDownload) {
                return _errorDownload;
            }
        }
        set{
            lock (_lock_errorDownload) {
              	 _errorDownload = value;
            }
        }
    }
    #endregion
    #region retry
    /// <summary>
    /// Number of extra attempts after the first; the last attempt also adds a time-based query to
    /// every URL.
    /// </summary>
    private int _downloadRetryTimes = 3; 
    private object _lock_downloadRetryTimes = new object();
    public int DownloadRetryTimes{
        get{
            lock (_lock_downloadRetryTimes) {
				return _downloadRetryTimes;
			}
        }
        set{
            lock (_lock_downloadRetryTimes) {
				_downloadRetryTimes = value;
			}
        }
    }
    /// <summary>
    /// Counts the retries already made in the current loadProceed run; reset to 0 when the run
    /// starts.
    /// </summary>
    private int _currentDownloadRetryTimes; 
    private object _lock_currentDownloadRetryTimes = new object();
    public int CurrentDownloadRetryTimes{
        get{
            lock (_lock_currentDownloadRetryTimes) {
				return _currentDownloadRetryTimes;
			}
        }
        private set{
            lock (_lock_currentDownloadRetryTimes) {
				_currentDownloadRetryTimes = value;
			}
        }
    }
    /// <summary>
    /// Increments and reads under one lock so the returned count is the value just stored.
    /// </summary>
    private int incCurrentDownloadRetryTimes(){
        lock (_lock_currentDownloadRetryTimes) {
            return ++_currentDownloadRetryTimes;
		}
    }
     
    #endregion
    protected MD5CryptoServiceProvider _md5 = new MD5CryptoServiceProvider(); 

    private Configure getConfigure(){
        if( null == _config ){
            _config = AccessInstance<Configure>.access();
        }
        return _config;
    }
    public List<string>LatestDownloadList{
        get{
            return _latestDownloadList;
        }
    }
    /// <summary>
    /// Zero and positive values mean idle or in progress; negative values are final failure kinds
    /// copied from _resultLoadStatus.
    /// </summary>
    public enum LoadStatusType{
        NONE = 0,
        LOADING,
        COMPLETED,
        ERROR_DOWNLOAD = -1,
        ERROR_ETC = -2,
        ERROR_DISKFULL = -3,
    };
    public LoadStatusType LoadStatus{
        get{
            lock (_lock_loadStatus) {
                return _loadStatus;
            }
        }
        private set{
            lock (_lock_loadStatus) {
				_loadStatus = value;
			}
        }
    }
    private LoadStatusType _loadStatus;
    /// <summary>
    /// Outcome of one loadProceedOne attempt; NONE means it reached the end without error, anything
    /// else makes loadProceed retry or give up.
    /// </summary>
    private LoadStatusType _resultLoadStatus;
    private object _lock_loadStatus = new object();
    void Start(){
    }
    void Update(){
    }
    public bool loadURL(string url, string versionUrl, IDownloadNotification notification){
        // Test-and-set under the lock, so a second call during a run returns false instead of
        // starting a parallel run; LoadStatus stays LOADING until loadProceed stores the final
        // result.
        lock (_lock_loadStatus) {
            if( _loadStatus == LoadStatusType.LOADING ){
                return false;
            }
    		_loadStatus = LoadStatusType.LOADING;
		}
        StartCoroutine(loadProceed(url, versionUrl, notification));
        return true;
    }
    
    private string makeMD5TextFromBytes(byte[] bytes){
        string hashText = PluginInterface.CalcMD5(bytes);
        return hashText;
    }

    /// <summary>
    /// Rejects null, rooted paths and any ".." segment split on either slash, so a list name is
    /// always taken relative to the cache folder: "data/a.bin" passes, "data/../x" and "/x" do not.
    /// </summary>
    private static bool isCacheRelativeName(string name){
        if( null == name || Path.IsPathRooted(name) ){
            return false;
        }
        foreach( string part in name.Split('/', '\\') ){
            if( part == ".." ){
                return false;
            }
        }
        return true;
    }

    private string makeMD5TextFromStream(Stream stm){
        // Hashes from the stream's current position to its end, so callers pass a freshly opened
        // stream; the result is 32 lowercase hex characters.
        var hash = _md5.ComputeHash(stm);

        StringBuilder builder = new StringBuilder();
        foreach (var data in hash){
            builder.Append(data.ToString("x2"));
        }
        string hashText = builder.ToString();
        return hashText;
    }

    /// <summary>
    /// Each non-empty line must be "name,size,md5". A wrong column count or a name failing
    /// isCacheRelativeName rejects the whole list with null, and a non-numeric size throws from
    /// int.Parse. With fileList given, only names in it are kept, and a duplicate in fileList
    /// throws from Dictionary.Add. allFilenameList gets every kept entry; the returned list holds
    /// only those whose cache copy must be fetched.
    /// </summary>
    public List<DownloadFileData> parseFilelistAndMakeDownloadList(string filelistText, out List<DownloadFileData> allFilenameList, string[] fileList = null){
        List<DownloadFileData> list = new List<DownloadFileData>();
        allFilenameList = new List<DownloadFileData>();
        Dictionary<string, int> fileListTbl = null;
        if( null != fileList ){
            fileListTbl = new Dictionary<string, int>();
            foreach( string fileListData in fileList ){
                fileListTbl.Add(fileListData, 0);
            }
        }
        {
            string[] tokens = filelistText.Split('\n');
            foreach(string token in tokens){
                if( 0 == token.Length ){
                    continue;
                }
                string[] t2 = token.Split(','); 
                if( 3 != t2.Length ){
                    Debug.LogWarning("Error Filelist ColumnSize"+t2.Length);
                    return null;
                }
                DownloadFileData fileData = new DownloadFileData(t2[0],int.Parse(t2[1]), t2[2]);
                if( !isCacheRelativeName(fileData._name) ){
                    Debug.LogWarning("Error Filelist FileName "+fileData._name);
                    return null;
                }
                if( null != fileListTbl && !fileListTbl.ContainsKey(fileData._name) ){   // 事前読み込み有無で振り分け
                    continue;
                }
				
				list.Add(fileData);
				allFilenameList.Add(fileData);
            }
            // 古いデータのファイルのMD5値を比較
			List<DownloadFileData> list2 = new List<DownloadFileData>();
			// An entry is queued when its cache file is missing, has another size, gives no stream
			// or has a different MD5; size is checked first, so the hash is computed only for
			// files of the right length.
			foreach(DownloadFileData dataPre in list){
				FileHandle file = Singleton<FileManager>.GetInstance().openCaches(dataPre._name);
				if( !file.Exists ){
					list2.Add(dataPre);
					file.close();
					continue;
				}
				if( file.Filesize != dataPre._size ){
					list2.Add(dataPre);
					file.close();
					continue;
				}
				file.open(FileHandle.FileAccess.ReadOnly_e);
				Stream stm = file.Stream;
				if( null == stm ){
					list2.Add(dataPre);
					file.close();
					continue;
				}
				if( makeMD5TextFromStream(stm) != dataPre._md5 ){
					list2.Add(dataPre);
				}
				stm = null;
				file.close();
			}
 
			return list2;
        }
    } 
#region pause
    /// <summary>
    /// Static, so pausing affects every download coroutine; polled by downloadFile while a request
    /// is running.
    /// </summary>
    private static bool _pauseDownload = false;
    public static bool pauseDownload {
        get {
            return _pauseDownload;
        }
        set {
            _pauseDownload = value;
        }
    }
#endregion
#region iscylinder
    static private int _semaphore = 0;
    static private int _maxSemaphore = PARALLEL_DOWNLOAD_SIZE_MAX; 
    /// <summary>
    /// Refills the budget to the full 10 MiB; called once before a batch of downloads starts.
    /// </summary>
    private void resetemaphore() {
		_semaphore = _maxSemaphore;
	}
    /// <summary>
    /// A file is always granted when the budget is untouched, even one larger than the whole
    /// budget, so it can run on its own; otherwise enough must be left. Example: from 10 MiB, a 3
    /// MiB file leaves 7 MiB, then a 5 MiB file leaves 2 MiB, and a 4 MiB file waits for a release;
    /// a 12 MiB file taken at full budget drives it to -2 MiB and blocks the rest until it ends.
    /// </summary>
    private bool getSemaphore(int size) {
        if( _semaphore >= _maxSemaphore ){
            _semaphore -= size;
            return true;
        }
        if( _semaphore < size ){
            return false;
        }
        _semaphore -= size;
        return true;
    }
    private void releaseSemaphore(int size) {
		_semaphore += size;
	}
#endregion
    /// <summary>
    /// Waits a frame at a time for budget, downloads into the cache and cuts off old trailing
    /// content. It then reopens the file and checks existence, size and MD5 against the list. Every
    /// failure breaks out of the loop rather than returning, so the budget is released and the
    /// notification still hears about the file.
    /// </summary>
    IEnumerator downloadFile(string url, string versionInfo, DownloadFileData filelistData, IDownloadNotification notification, int fileSize){
        do {
            yield return null;
        } while( !getSemaphore(fileSize) );
        bool error = false;
        // Set only when a paused request was disposed, so the same file is requested again after
        // resuming.
        bool loop = false;  
        do {
            loop = false;  
            string downloadURL = url + "/" + filelistData._name + versionInfo;

            using (WWW www = new WWW(downloadURL)) {
                // Without a notification there is no progress reporting and no pause handling; the
                // request is simply awaited.
                if( null == notification ){
                    yield return www;
                } else {
                    while (!www.isDone) {
                        if (_pauseDownload) {
                            // If the request could be disposed, it is started over once the pause
                            // ends; otherwise it keeps running and polling resumes after a
                            // one-second wait.
                            bool dispose = VersionUtility.WWWDispose(www);
                            while (_pauseDownload) {
                                yield return null;
                            }
                            if (dispose) {
                                loop = true;
                                break;
                            } else {
                                yield return new WaitForSeconds(1.0f);
                            }
                        }
                        yield return null;
                        {
                            // Progress is reported in bytes: a 2,000-byte file at progress 0.25
                            // reports 500.
                            int current = (int)(filelistData._size * www.progress);
                            notification.notificationProgress(filelistData,current);
                        }
                    }
                    if (loop) {
                        // In a do-while, continue jumps to the condition, and loop is true here,
                        // so the download begins again; leaving the using block disposes the
                        // abandoned request.
                        continue;
                    }
                }

                if (www.error != null) {
                    Debug.LogWarning("LoadError["+filelistData._name+ "]"+www.error);
                    error = true;
                    break;
                }
                Configure config = getConfigure();
                // When the configuration's isRandomNetErrorRate returns true, an otherwise good
                // response is treated as a failure and logged as a debug error.
                if( config.isRandomNetErrorRate() ){
                    Debug.LogWarning("LoadError(Debug)["+filelistData._name+ "] [Debug]");
                    error = true;
                    break;
                }
                byte[] data = www.bytes; 
                FileManager fileManager = Singleton<FileManager>.GetInstance();
                try {
                    FileHandle file = fileManager.openCaches(filelistData._name);
                    // write opens the cache file without truncating it, so endOfFile cuts it at
                    // the written length; otherwise a shorter new version would keep the old
                    // file's trailing bytes.
                    file.write(data, 0, 0);
                    if( !file.endOfFile() ){
                        file.close();
                        Debug.LogError("Error download(end of file) "+filelistData._name);
                        error = true;
                        break;
                    }
                    file.close();
                } catch(Exception e){
                    Debug.LogError("ErrorException download(write)["+filelistData._name+ "]"+e.ToString());
                    error = true;
                    break;
                }
            }
            // Runs after the using block has disposed the request and its byte array is out of
            // scope, before the check pass reopens the file.
            System.GC.Collect();
            yield return null;
            {
                FileManager fileManager = Singleton<FileManager>.GetInstance();
                try {
                    // The written file is read back rather than trusted: it must exist, match the
                    // listed size and match the listed MD5.
                    FileHandle file = fileManager.openCaches(filelistData._name);
                    if( !file.Exists ){
                        Debug.LogError("LoadError(test open) "+filelistData._name);
                           error = true;
                        break;
                    }
					
                    if( file.Filesize != filelistData._size ){
                        file.close();
                        Debug.LogError("LoadError(test size) "+filelistData._name);
                        error = true;
                        break;
                    }	
                  
                    file.open(FileHandle.FileAccess.ReadOnly_e);
                    {
                        Stream stm = file.Stream;
                        if( null == stm ){
                            file.close();
                            Debug.LogError("LoadError(test stream is null) "+filelistData._name);
                            error = true;
                            break;
                        }
                        if( makeMD5TextFromStream(stm) != filelistData._md5 )
                        {
                            stm = null;
                            file.close();
                            Debug.LogError("LoadError(test MD5) "+filelistData._name);
                            error = true;
                            break;
                        }
                        stm = null;
                        file.close();
                    }
                } catch(Exception e){
                    Debug.LogError("ErrorException download(test) "+e.ToString());
                    error = true;
                    break;
                }
            }
        } while (loop);
        releaseSemaphore(fileSize);
        if( null != notification ){
            // A false return from the notification turns even a verified file into a failure.
            if( !notification.notificationCompleteDownload(filelistData, error) ){
                error = true;
            }
        }
        if( error ){
            ErrorDownload = true;
        }
        yield return null;
    }
    IEnumerator loadProceedOne(string url, string versionUrl, IDownloadNotification notification, bool forceLoad) {
        // The escaped current time is a cache-busting query value for the version file and, when
        // forceLoad is set, for the file list and files.
        string suffixStr = WWW.EscapeURL(System.DateTime.Now.ToString());
        // バージョンファイル取得
        Configure config = getConfigure();
        string versionInfo = string.Empty;
        WWW www;
		// Without a version URL, versionInfo stays empty and the list and files are requested with
		// no query string.
		if( null != versionUrl && 0 < versionUrl.Length ){
			www = new WWW(versionUrl+"?v=" + suffixStr);
			{
				yield return www;

				if (www.error != null) {
					Debug.LogWarning("LoadError(Version) " + www.error);
					_resultLoadStatus = LoadStatusType.ERROR_DOWNLOAD;
					yield break;   // エラー
				}
				if( config.isRandomNetErrorRate() ){
					Debug.LogWarning("LoadError(Version) [Debug]");
					_resultLoadStatus = LoadStatusType.ERROR_DOWNLOAD;
					yield break;   // エラー
				}
				string versionInfoStr = WWW.EscapeURL(www.text);
				versionInfo = "?v=" + versionInfoStr;
				// forceLoad is true only on the last allowed attempt; the time suffix makes its
				// URLs differ from every earlier attempt.
				if( forceLoad ) {
					versionInfo += "&v2="+suffixStr;
				}
				Debug.Log("version=" + versionInfoStr);
			}
		}
        // ファイルリスト取得
        string downloadURL = url+"/" + _filelistName + versionInfo;

        www = new WWW(downloadURL);
        {
            yield return www;

            if(www.error != null){
                Debug.LogWarning("LoadError(FileList) " + www.error);
                _resultLoadStatus = LoadStatusType.ERROR_DOWNLOAD;
                yield break;   // エラー
            }
            if( config.isRandomNetErrorRate() ){
                Debug.LogWarning("LoadError(FileList) [Debug]");
                _resultLoadStatus = LoadStatusType.ERROR_DOWNLOAD;
                yield break;   // エラー
            }
            byte[] data = www.bytes;

            // 先頭文字確認
            if( c_filelistHeadStr.Length > data.Length ){
                Debug.LogWarning("LoadError Head(size)");
                _resultLoadStatus = LoadStatusType.ERROR_ETC;
                yield break;   // エラー
            }
            for( int i = 0; i < c_filelistHeadStr.Length; i++ ){
                if( data[i] != c_filelistHeadStr[i] ){
                    Debug.LogWarning("LoadError Head");
                    _resultLoadStatus = LoadStatusType.ERROR_ETC;
                    yield break;   // エラー
                }
            }
            // The clone keeps the bytes exactly as downloaded, header included, because that form
            // is saved to the cache later; data itself is decoded in place from just after the
            // header.
            byte[] dataClone = (byte[])data.Clone();
            PackUtility.cryptDataFromKey(false, data, c_filelistHeadStr.Length, data.Length - c_filelistHeadStr.Length, _filelistName);
            string dataString = Encoding.ASCII.GetString(data);
            {
                List<DownloadFileData> allFilenameList;

                // The header bytes also become the first characters of the ASCII string, so they
                // are cut off before parsing.
                List<DownloadFileData> downloadList = parseFilelistAndMakeDownloadList(dataString.Substring(c_filelistHeadStr.Length), out allFilenameList);
                if( null == downloadList ){
                    _resultLoadStatus = LoadStatusType.ERROR_ETC;
                    yield break;   // エラー
                }

                // ディスク容量チェック
                {
                    FileManager fileManager = Singleton<FileManager>.GetInstance();
                    // Only files about to be fetched count: listed sizes minus their current cache
                    // sizes (0 when missing). Example: fetching 5,000,000 bytes to replace files
                    // of 3,000,000 needs 2,000,000 plus the 1 MiB margin, 3,048,576 bytes free; if
                    // the total does not grow, no check is made.
                    int totalDLSize = 0;
                    int totalFileSize = 0;
                    foreach(DownloadFileData filelistData in downloadList){
                        FileHandle file = fileManager.openCaches(filelistData._name);
                        totalFileSize += file.Filesize;
                        file.close();
                        totalDLSize += filelistData._size;
                    }
                    long deltaSize = (totalDLSize - totalFileSize);
                    if( deltaSize > 0 ){
                        deltaSize += 1024 * 1024; 
                        ulong free = PluginInterface.GetStorageFreeSpace(fileManager.getCachesDirName());
                        if( free < (ulong)deltaSize ){
                            _resultLoadStatus = LoadStatusType.ERROR_DISKFULL;
                            yield break;   // エラー
                        }
                    }
                }

                if( null != notification ){
                    if( !notification.notificationStartDownload(downloadList) ){
                        _resultLoadStatus = LoadStatusType.ERROR_ETC;
                        yield break;
                    }
                }
                yield return null;
                // Cleared and refilled just before the batch, so an earlier run's failures or
                // leftover budget don't affect this one.
                ErrorDownload = false;
                resetemaphore(); 
                List<Coroutine> downloadCoroutines = new List<Coroutine>();
                // All coroutines start at once and each waits in downloadFile for budget, so about
                // 10 MiB of files download together; waiting on each in turn returns only after
                // the slowest has finished.
                foreach(var filelistData in downloadList){
                    downloadCoroutines.Add(StartCoroutine(downloadFile(url, versionInfo, filelistData, notification, filelistData._size)));
                }
                foreach(var downloadCoroutine in downloadCoroutines){
                    yield return downloadCoroutine;
                }
                if( ErrorDownload ){
                    _resultLoadStatus = LoadStatusType.ERROR_DOWNLOAD;
                    yield break;   // エラー
                }
                // ファイルリストを保存
                {
                    FileManager fileManager = Singleton<FileManager>.GetInstance();
                    try {
                        // The list is saved in its downloaded form only after every file passed
                        // its check, so a failed batch leaves the previous list in the cache.
                        FileHandle file = fileManager.openCaches(_filelistName);
                        file.write(dataClone, 0, 0);
                        if( !file.endOfFile() ){
                            file.close();
                            Debug.LogError("Error save filelist(end of file) {0}", _filelistName);
                            yield break;   // エラー
                        }
                        file.close();
                    } catch(Exception e){
                        Debug.LogError("ErrorException save filelist(write)[{0}]{1}", _filelistName, e.ToString());
                        yield break;   // エラー
                    }
                }
                dataClone = null;
                if( null != notification ){
                    if( !notification.notificationComplete(allFilenameList) ){
                        _resultLoadStatus = LoadStatusType.ERROR_ETC;
                        yield break;   // エラー
                    }
                }

                // Records only the names actually fetched in this run, not the whole file list.
                _latestDownloadList.Clear();
                
                foreach (var filelistData in downloadList){
                    _latestDownloadList.Add(filelistData._name);
                }
            }
        }
        yield return null;
    }
    /// <summary>
    /// Attempts run while the retry count is below DownloadRetryTimes; with the default 3, that is
    /// up to four attempts with counts 0, 1, 2 and 3, the last using forceLoad. Success at any
    /// point sets COMPLETED; a failure on the last attempt becomes LoadStatus.
    /// </summary>
    IEnumerator loadProceed(string url, string versionUrl, IDownloadNotification notification) {
        CurrentDownloadRetryTimes = 0;
        while (true) {
            _resultLoadStatus = LoadStatusType.NONE;
            yield return StartCoroutine(loadProceedOne(url, versionUrl, notification, (CurrentDownloadRetryTimes >= DownloadRetryTimes)));
            if ( _resultLoadStatus == LoadStatusType.NONE ) {      // エラーなしに終了。
                LoadStatus = LoadStatusType.COMPLETED;
                break;
            } else if (CurrentDownloadRetryTimes >= DownloadRetryTimes) {
                LoadStatus = _resultLoadStatus;
                break;
            } else {
                int times = incCurrentDownloadRetryTimes();
                Debug.Log("Retry download " + times + "/" + DownloadRetryTimes);
            }
        }
    }
}
