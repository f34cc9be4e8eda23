/*
 * Resolves one document, one temporary and one cache directory per platform in Awake, stores each
 * with a trailing slash, and builds FileHandle objects by appending bare filenames to them, so
 * Awake has to run before any path-based method. On top of those roots it sweeps .tmp files once
 * they pass a size threshold, empties the cache folder, and tracks a clear-all-cache marker file.
 * It also keeps an error report log in the temporary folder: entries are appended as text, then
 * packed with any memory-warning log into a compressed approval file that can be read back or
 * removed. A static switch can redirect paths into a configured debug subfolder.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using UnityEngine;


public class FileManager : Singleton<FileManager>, SingletonInterface
{
	/// <summary>
	/// Selects which stored root the three-argument open overload prefixes to the filename.
	/// </summary>
	public enum Path
	{
		Documents_e,
		LibraryCaches_e,
		tmp_e,
	}

	private const string ErrorReportFilename = "error_report.log";
	private const string ApprovalErrorReportFilename = "approval_error_report.log";
	private const string MemoryWarningFilename = "memory_warning.log";
	/// <summary>
	/// 1024 * 512 + 256 = 524544 bytes; both the raw error report and the approval file are refused
	/// above this size.
	/// </summary>
	private const int ErrorReportFileSizeLimit = 1024 * 512 + 256;
	private const int MemoryWarningFileSizeLimit = 1024;
	/// <summary>
	/// 1024 * 1024 * 64 = 67108864 bytes, the default threshold for checkCleanupTmp.
	/// </summary>
	private const long DefaultDeleteTmpFileSize = 1024*1024*64;

	private string documentPath;
	private string temporaryPath;
	private string libraryPath;

	/// <summary>
	/// Created in Awake; within this class it is only ever enqueued to, by loadEntry.
	/// </summary>
	private Queue<FileHandle> fileHandle;

	/// <summary>
	/// Public static and writable, so changing it moves the marker file used by both
	/// clear-all-cache checks.
	/// </summary>
	public static string clearAllCacheFileName = "ClearAllCache.dat";
	
	/// <summary>
	/// ファイルハンドリング作成（既存のファイルをオープン）.
	/// </summary>
	/// <param name="filename">ファイル名.</param>
	/// <returns>ファイルハンドリング.</returns>
	public FileHandle open (string filename, FileHandle.FileAccess access)
	{
		// The handle is returned even when the file is missing, just left unopened, so callers
		// must test Exists themselves.
		FileHandle fileHandle = new FileHandle (DocumentPath + filename);
		if (fileHandle.Exists) {
			fileHandle.open (access);
		}
		return fileHandle;
	}
	
	/// <summary>
	/// 指定パスに応じてファイルハンドリング作成（既存のファイルをオープン）.
	/// </summary>
	/// <param name="filename">ファイル名.</param>
	/// <returns>ファイルハンドリング.</returns>
	public FileHandle open (FileManager.Path path, string filename, FileHandle.FileAccess access)
	{
		// p stays null for an enum value no case matches, and then null is returned instead of a
		// handle.
		string p = null;
		FileHandle fileHandle = null;
		switch (path) {
		case Path.Documents_e:
			p = DocumentPath;
			break;
		case Path.LibraryCaches_e:
			p = LibraryPath;
			break;
		case Path.tmp_e:
			p = TemporaryPath;
			break;
		}
		if (p != null) {
			fileHandle = new FileHandle (p + filename);
			if (fileHandle.Exists) {
				fileHandle.open (access);
			}
		}
		return fileHandle;
	}
	
	/// <summary>
	/// ファイルハンドリング作成（ファイル新規作成）.
	/// </summary>
	/// <param name="filename">ファイル名.</param>
	/// <returns>ファイルハンドリング.</returns>
	public FileHandle create (string filename)
	{
		FileHandle fileHandle = new FileHandle (DocumentPath + filename);
		fileHandle.create ();
		Debug.Log ("create: " + filename);

		return fileHandle;
	}

	/// <summary>
	/// Deletes every .tmp file in the temporary folder once their combined size reaches
	/// totalFileSize; a zero or negative argument skips the size check and deletes them all.
	/// Example with the 64 MiB default: files of 30, 20 and 10 MiB sum to 60 and nothing is
	/// removed; adding a 5 MiB file lifts the sum to 65 and all four are deleted.
	/// </summary>
	public void checkCleanupTmp(long totalFileSize = DefaultDeleteTmpFileSize)
	{
		DirectoryInfo dir = new DirectoryInfo(TemporaryPath);
		try{
			if(dir.Exists == true){
				FileInfo[] info = dir.GetFiles("*.tmp");

				if(0 < totalFileSize){
					Debug.Log("Temporary cleanup check");
					long size = 0;
					foreach(FileInfo file in info){
						size += file.Length;
						// Stops summing as soon as the threshold is reached, since only that fact
						// matters.
						if(totalFileSize <= size){
							break;
						}
					}
					if(totalFileSize > size){
						return;
					}
				}
				Debug.Log("Temporary cleanup delete");
				foreach(FileInfo file in info){
					Debug.Log(file.Name+" delete");
					file.Delete();
				}
			}
		}catch(Exception e){
			Debug.LogWarning("FileManager+cleanupTmp: "+e.ToString());
		}
	}
	/// <summary>
	/// ファイルハンドリング作成（ファイルキュー開く）
	/// </summary>
	/// <param name="filename">ファイル名</param>
	/// <returns>ファイルハンドリング</returns>
	public FileHandle loadEntry (string filename, FileHandle.FileAccess access)
	{
		// Unlike open, this opens without checking Exists and keeps the handle in the queue.
		FileHandle fileHandle = null;

		fileHandle = new FileHandle (DocumentPath + filename);
		fileHandle.open (access);
		this.fileHandle.Enqueue (fileHandle);
		Debug.Log ("load entry: " + filename);
		return fileHandle;
	}

	/// <summary>
	/// Points into the bundled data folder, using "/Raw/" on iPhone and "/StreamingAssets/"
	/// elsewhere; the handle is not opened.
	/// </summary>
	public FileHandle openStm (string filename)
	{
		string path;
		string temp;
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			temp = "/Raw/";
		} else {
			temp = "/StreamingAssets/";
		}
		path = Application.dataPath + temp;
		FileHandle fileHandle = new FileHandle (path + filename);
		return fileHandle;

	}

	/// <summary>
	/// Builds the handle without opening it; openTmp and openCaches do the same under their own
	/// roots.
	/// </summary>
	public FileHandle openDoc (string filename)
	{
		FileHandle fileHandle = null;
		fileHandle = new FileHandle (DocumentPath + filename);
		return fileHandle;
	}
	public FileHandle openTmp (string filename)
	{
		FileHandle fileHandle = null;
		fileHandle = new FileHandle (TemporaryPath + filename);
		return fileHandle;
	}
	public FileHandle openCaches (string filename)
	{
		FileHandle fileHandle = null;
		fileHandle = new FileHandle (LibraryPath + filename);
		return fileHandle;
	}
	/// <summary>
	/// Drops the last character, the trailing slash Awake appends, so "…/Caches/" becomes
	/// "…/Caches".
	/// </summary>
	public string getCachesDirName ()
	{
		string dname = LibraryPath;
		return dname.Substring (0, dname.Length - 1);
	}
	/// <summary>
	/// Only top-level files go; subfolders and their contents are left, and exceptions are logged
	/// and swallowed.
	/// </summary>
	public void cleanupCaches(){
		DirectoryInfo dir = new DirectoryInfo(LibraryPath);
		Debug.LogWarning("Library/Caches cleanup");
		try{
			if(dir.Exists == true){
				FileInfo[] info = dir.GetFiles("*");
				foreach(FileInfo file in info){
					Debug.Log(file.Name+" delete");
					file.Delete();
				}
			}
		}catch(Exception e){
			Debug.LogWarning("FileManager+cleanupCaches: "+e.ToString());
		}
	}

	/// <summary>
	/// Removes the error report, the approval file and the memory-warning log; each is skipped
	/// quietly if absent.
	/// </summary>
	public void cleanupErrorReports()
	{
		RemoveErrorReportFile();
		RemoveApprovalErrorReportFile();
		RemoveMemoryWarningFile();
	}
	
	/// <summary>
	/// 初期化.
	/// </summary>
	public override void Awake ()
	{
		// Every root gets a trailing "/" so callers can append plain filenames; Windows, OSX and
		// Android also go down into "Caches", while iPhone uses the plugin cache directory as is.
		// On any other platform the three fields stay null.
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			//iphone/sandbox
			this.documentPath = GetiPhoneDocumentsPath () + "/";
			this.temporaryPath = GetiPhoneTemporaryPath () + "/";
			this.libraryPath = GetiPhoneLibraryPath () + "/";
		} else if (Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor) {
			//win/sandbox
			this.documentPath = GetWindowsDocumentsPath () + "/";
			this.temporaryPath = GetWindowsTemporaryPath () + "/";
			this.libraryPath = GetWindowsLibraryPath () + "/Caches/";
		} else if (Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.OSXEditor) {
			//osx/sandbox
			this.documentPath = GetOSXDocumentsPath () + "/";
			this.temporaryPath = GetOSXTemporaryPath () + "/";
			this.libraryPath = GetOSXLibraryPath () + "/Caches/";
		} else if (Application.platform == RuntimePlatform.Android) {
			// Runs first so the Android folders, including Library/Caches, exist before the fields
			// point at them.
			createAndroidSandBoxDirectory();
			this.documentPath = GetAndroidDocumentsPath () + "/";
			this.temporaryPath = GetAndroidTemporaryPath () + "/";
			this.libraryPath = GetAndroidLibraryPath () + "/Caches/";
		}

		// The queue exists only from here on, so loadEntry called before Awake has nothing to
		// enqueue into.
		fileHandle = new Queue<FileHandle> ();
		Debug.Log ("documentsPath : " + this.documentPath);
		Debug.Log ("temporaryPath : " + this.temporaryPath);
		Debug.Log ("libraryPath : " + this.libraryPath);
	}
	
	/// <summary>
	/// 更新.
	/// </summary>
	public override void Update ()
	{
	}
	
	/// <summary>
	/// 破棄.
	/// </summary>
	public override void Destruct ()
	{	 
	}

	/// <summary>
	/// Gets the documents path.
	/// </summary>
	/// <value>The documents path.</value>
	public string DocumentPath {
		get {
			return documentPath;
		}
	}
	
	/// <summary>
	/// Gets the temporary path.
	/// </summary>
	/// <value>The temporary path.</value>
	public string TemporaryPath {
		get {
			return temporaryPath;
		}
	}
	
	/// <summary>
	/// Gets the library path.
	/// </summary>
	/// <value>The library path.</value>
	public string LibraryPath {
		get {
			return libraryPath;
		}
	}
	
	/// <summary>
	/// Gets the iphone application path.
	/// </summary>
	/// <returns>The iphone application path.</returns>
	private static string GetiPhoneAppPath ()
	{
		// Cuts five characters off dataPath, then everything from the last '/'. Example:
		// "/a/App.app/Data" becomes "/a/App.app", then "/a".
		string path = Application.dataPath.Substring (0, Application.dataPath.Length - 5);
		path = path.Substring (0, path.LastIndexOf ('/'));
		return path;
	}
	
	/// <summary>
	/// Gets the windows application path.
	/// </summary>
	/// <returns>The windows application path.</returns>
	private static string GetWindowsAppPath ()
	{
		// Cuts seven characters off dataPath and adds "/SandBox". Example: an editor dataPath
		// "C:/Proj/Assets" becomes "C:/Proj/SandBox"; the OSX version below works the same way.
		string path = Application.dataPath.Substring (0, Application.dataPath.Length - 7);
		return path + "/SandBox";
	}
	
	/// <summary>
	/// Gets the OSX application path.
	/// </summary>
	/// <returns>The OSX application path.</returns>
	private static string GetOSXAppPath ()
	{
		string path = Application.dataPath.Substring (0, Application.dataPath.Length - 7);
		return path + "/SandBox";
	}
	
	/// <summary>
	/// Gets the documents path for iphone.
	/// </summary>
	/// <returns>The documents path.</returns>
	private static string GetiPhoneDocumentsPath ()
	{
		// iPhone uses the plugin's files directory directly, while Android adds "/Documents" to
		// the same call.
		return PluginInterface.GetFilesDirPath ();
	}
	
	/// <summary>
	/// Gets the documents path for windows.
	/// </summary>
	/// <returns>The documents path.</returns>
	private static string GetWindowsDocumentsPath ()
	{
		string path = GetWindowsAppPath ();
		return path + "/Documents";
	}
	
	/// <summary>
	/// Gets the documents path for OSX.
	/// </summary>
	/// <returns>The documents path.</returns>
	private static string GetOSXDocumentsPath ()
	{
		string path = GetOSXAppPath ();
		return path + "/Documents";
	}
	
	/// <summary>
	/// Gets the temporary path for iphone.
	/// </summary>
	/// <returns>The temporary path.</returns>
	private static string GetiPhoneTemporaryPath ()
	{
		return PluginInterface.GetTmpDirPath ();
	}
	
	/// <summary>
	/// Gets the temporary path for windows.
	/// </summary>
	/// <returns>The temporary path.</returns>
	private static string GetWindowsTemporaryPath ()
	{
		string path = GetWindowsAppPath ();
		return path + "/tmp";
	}
	
	/// <summary>
	/// Gets the temporary path for OSX.
	/// </summary>
	/// <returns>The temporary path.</returns>
	private static string GetOSXTemporaryPath ()
	{
		string path = GetOSXAppPath ();
		return path + "/tmp";
	}
	
	/// <summary>
	/// Gets the library path for iphone.
	/// </summary>
	/// <returns>The library path.</returns>
	private static string GetiPhoneLibraryPath ()
	{
		return PluginInterface.GetCacheDirPath ();
	}
	
	/// <summary>
	/// Gets the library path for windows.
	/// </summary>
	/// <returns>The library path.</returns>
	private static string GetWindowsLibraryPath ()
	{
		string path = GetWindowsAppPath ();
		return path + "/Library";
	}
	
	/// <summary>
	/// Gets the library path for OSX.
	/// </summary>
	/// <returns>The library path.</returns>
	private static string GetOSXLibraryPath ()
	{
		string path = GetOSXAppPath ();
		return path + "/Library";
	}

	/// <summary>
	/// Gets the documents path for Android.
	/// </summary>
	/// <returns>The documents path.</returns>
	private static string GetAndroidDocumentsPath ()
	{
		string path = PluginInterface.GetFilesDirPath ();
		return path + "/Documents";
	}

	/// <summary>
	/// Gets the temporary path.
	/// </summary>
	/// <returns>The temporary path.</returns>
	private static string GetAndroidTemporaryPath ()
	{
		// Android temporary and library roots sit under Application.persistentDataPath rather than
		// the plugin directories.
		string path = Application.persistentDataPath;
		return path + "/tmp";
	}

	/// <summary>
	/// Gets the library path.
	/// </summary>
	/// <returns>The library path.</returns>
	private static string GetAndroidLibraryPath ()
	{
		string path = Application.persistentDataPath;
		return path + "/Library";
	}
	/// <summary>
	/// Directory.CreateDirectory does nothing for folders that already exist, so calling this on
	/// every start is harmless.
	/// </summary>
	public void createAndroidSandBoxDirectory() {
		Directory.CreateDirectory(GetAndroidDocumentsPath());
		Directory.CreateDirectory(GetAndroidTemporaryPath());
		Directory.CreateDirectory(GetAndroidLibraryPath());
		Directory.CreateDirectory(GetAndroidLibraryPath()+"/Caches");
	}
	/// <summary>
	/// The marker lives in the plugin cache directory, not LibraryPath, which differs on Windows
	/// and OSX. Only when the marker is missing and create succeeds is one byte written; then, if
	/// the system data file already exists in documents, the "enable_clear_all_cache" preference is
	/// set true. A first run with no system data creates the marker but leaves the preference
	/// alone.
	/// </summary>
	public void CheckClearAllCacheFile()
	{
		string path = PluginInterface.GetCacheDirPath();		
		FileHandle file = new FileHandle(path+"/"+clearAllCacheFileName);
		bool bCreated = false;
		if (!file.Exists && file.create()) {
			file.write(new byte[]{1}, 0, 1, true);
			bCreated = true;
		}
		file.close();
		if (bCreated) {
			FileHandle datFile = openDoc(SystemData.systemDataFile);
			if (datFile.Exists) {
				PluginInterface.SetPreference_Bool("enable_clear_all_cache", true);
			}
			datFile.close();
		}
	}
	/// <summary>
	/// Returns true only when the marker file is absent and the system data file exists; the local
	/// named exists holds the negated marker check.
	/// </summary>
	public bool CheckClearAllCacheFromFile() {
		string path = PluginInterface.GetCacheDirPath();		
		FileHandle file = new FileHandle(path+"/"+clearAllCacheFileName);
		bool exists = !file.Exists;
		file.close();
		if (exists) {
			FileHandle datFile = openDoc(SystemData.systemDataFile);
			if (!datFile.Exists) {
				exists = false;
			}
			datFile.close();
		}
		return exists;
	}

	/// <summary>
	/// File.AppendAllText creates the file when missing, so the first report starts it and later
	/// ones add to its end.
	/// </summary>
	public void WriteErrorReportFile(string text)
	{
		File.AppendAllText(TemporaryPath+"/"+ErrorReportFilename, text);
	}

	/// <summary>
	/// A null exception writes nothing. Each entry starts with CRLF, then the local timestamp, a
	/// fixed app version line and the exception text, so entries stay apart even though none ends
	/// with a newline.
	/// </summary>
	public void WriteExceptionToErrorReportFile(Exception exception)
	{
		if(exception == null)
		{
			return;
		}
		string strLog = exception.ToString();
		DateTime dateTime =  System.DateTime.Now;
		string strText = "\r\n";
		strText += dateTime.ToString() + "\r\n";
		strText += "app_ver:0.27.27\r\n";
		strText += strLog;
		WriteErrorReportFile (strText);
	}
	
	public bool CheckErrorReportFileExists()
	{
		FileHandle fileH = new FileHandle(TemporaryPath+"/"+ErrorReportFilename);
		bool result = fileH.Exists;
		fileH.close();
		return result;
	}
	
	public void RemoveErrorReportFile()
	{
		var fileHandle = new FileHandle(TemporaryPath+"/"+ErrorReportFilename);
		if(fileHandle.Exists) {
			fileHandle.closeRemove();
		}
		else {
			fileHandle.close();
		}
	}

	public void RemoveMemoryWarningFile()
	{
		var fileHandle = new FileHandle(TemporaryPath+"/"+MemoryWarningFilename);
		if(fileHandle.Exists) {
			fileHandle.closeRemove();
		}
		else {
			fileHandle.close();
		}
	}

	/// <summary>
	/// Returns false and removes any stale approval file when the report is missing or larger than
	/// 524544 bytes. An oversized memory-warning log is deleted and left out, not treated as a
	/// failure. The source report itself is not removed here.
	/// </summary>
	public bool MakeApprovalErrorReportFile()
	{
		var fileHandle = new FileHandle(TemporaryPath+"/"+ErrorReportFilename);
		var approvalFileHandle = new FileHandle(TemporaryPath+"/"+ApprovalErrorReportFilename);
		var memoryWarningFileHandle = new FileHandle(TemporaryPath+"/"+MemoryWarningFilename);
		
		// error_report.logファイルをオープン
		if(!fileHandle.Exists) {
			fileHandle.close();
			approvalFileHandle.closeRemove();
			return false;
		}
		// エラーリポートのファイルサイズが512KB+256バイトを超えている場合は失敗
		if(ErrorReportFileSizeLimit < fileHandle.Filesize) {
			fileHandle.close();
			approvalFileHandle.closeRemove();
			return false;
		}
		// ファイルを読む
		var readBytesFromFile = fileHandle.read(0, 0, true);
		fileHandle.close();

		// memory_warning.logファイルをオープンしてエラーログに追記
		if(memoryWarningFileHandle.Exists) {
			// 最終メモリ警告のファイルサイズが1KBを超えている場合は失敗
			if(MemoryWarningFileSizeLimit < memoryWarningFileHandle.Filesize)
			{
				memoryWarningFileHandle.closeRemove();
			}
			else
			{
				// メモリ警告ファイルを読む
				var memoryWarningReadBytesFromFile = memoryWarningFileHandle.read(0, 0, true);
				// The combined bytes are laid out as report, then this marker text, then the
				// memory-warning bytes.
				byte[] textBytesMemoryWarning = Encoding.UTF8.GetBytes("\r\nLast Memory Warning:");
				byte[] combinedBytes = new byte[readBytesFromFile.Length + memoryWarningReadBytesFromFile.Length + textBytesMemoryWarning.Length];
				Array.Copy(readBytesFromFile, combinedBytes, readBytesFromFile.Length);
				Array.Copy(textBytesMemoryWarning, 0, combinedBytes, readBytesFromFile.Length, textBytesMemoryWarning.Length);
				Array.Copy(memoryWarningReadBytesFromFile, 0, combinedBytes, readBytesFromFile.Length+textBytesMemoryWarning.Length, memoryWarningReadBytesFromFile.Length);
				readBytesFromFile = combinedBytes;
			}
		}
		memoryWarningFileHandle.close();

		// approval_error_report.log にファイルを圧縮して書き込み
		var sendAreaBytes = new byte[1024*512+1280];
		int sendSize = PluginInterface.GZDeflate(sendAreaBytes, readBytesFromFile, readBytesFromFile.Length, 9);
		approvalFileHandle.write(sendAreaBytes, 0, sendSize, true);
		approvalFileHandle.endOfFile();
		approvalFileHandle.close();
		
		return true;
	}

	/// <summary>
	/// Returns null when the file is missing, or when it is over the limit, in which case it is
	/// also deleted; otherwise returns its bytes.
	/// </summary>
	public byte[] GetApprovalErrorReportFile()
	{
		var approvalFileHandle = new FileHandle(TemporaryPath+"/"+ApprovalErrorReportFilename);
		if(!approvalFileHandle.Exists) {
			approvalFileHandle.close();
			return null;
		}
		// エラーリポートのファイルサイズが512KB+256バイトを超えている場合は失敗
		if(ErrorReportFileSizeLimit < approvalFileHandle.Filesize) {
			Debug.LogError("Invalid ApprovalErrorReportFile Size");
			approvalFileHandle.closeRemove();
			return null;
		}
		var readBytes = approvalFileHandle.read(0, 0, true);
		approvalFileHandle.close();
		
		return readBytes;
	}

	public void RemoveApprovalErrorReportFile()
	{
		var fileHandle = new FileHandle(TemporaryPath+"/"+ApprovalErrorReportFilename);
		if(fileHandle.Exists) {
			fileHandle.closeRemove();
		}
		else {
			fileHandle.close();
		}
	}

	/// <summary>
	/// Fetched once and cached for the lifetime of the static class.
	/// </summary>
	private static Configure _config = null;
	private static Configure GetConfigure()
	{
		if(null != _config)
		{
			return _config;
		}
		_config = AccessInstance<Configure>.access();
		return _config;
	}

	private static bool _enableDebugDataPath = false;
	/// <summary>
	/// Returns path unchanged unless the debug switch is on and the configured folder is non-empty;
	/// then Path.Combine("docs/", "dbg" + "/") gives "docs/dbg/". A rooted debugDataPath replaces
	/// path entirely, since Path.Combine returns a rooted second argument as is.
	/// </summary>
	private static string GetDebugDataPath(string path)
	{
		if(!_enableDebugDataPath)
		{	// デバッグデータのパスモードでない場合はパスをそのまま返す
			return path;
		}
		Configure cfg = GetConfigure();
		string debug_data_path = cfg.debugDataPath;
		if(null == debug_data_path || debug_data_path.Length == 0)
		{	// デバッグ用ファイルのパスが設定されていない場合はパスをそのまま返す
			return path;
		}
		// 設定されている時は追加したパスを返す
		return System.IO.Path.Combine(path, debug_data_path + "/");
	}
	
	/// <summary>
	/// Static flag, so it changes the result of every later GetDebugDataPath call.
	/// </summary>
	public static void SetEnableDebugDataPath(bool val)
	{
		_enableDebugDataPath = val;
	}
}
