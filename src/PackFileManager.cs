/*
 * Maps file ids to the pack files that hold them and returns decoded data, keeping recently used
 * results in a size-limited cache. Packs are registered through loadSetupFile: from the bundled
 * list, from downloads when DownloadManager calls notificationComplete, or from a cached file
 * list. A later registration replaces an earlier one for the same id and evicts that id's cached
 * bytes. Lookups try the id with a version suffix first and then the plain id. PackFileLoader
 * reads one entry in chunks through asynchronous reads. The map and cache share _lock_Cache, and
 * download totals use _lock_downloadSize.
 */
using System.Collections.Generic;
using System.IO;
using System;
using System.Text;

public class PackFileManager : Singleton<PackFileManager>, SingletonInterface, IDownloadNotification
{
	/// <summary>
	/// Least-recently-used byte cache. _orderList runs from oldest to newest use, and _cacheSize
	/// tracks the total length of the stored arrays. Callers hold _lock_Cache around every call.
	/// </summary>
	protected class CacheList
	{
		private int _cacheSize = 0;
		private Dictionary<string /*fileId*/, byte[]> _cache = new Dictionary<string, byte[]>();
		private List<string /*fileId*/> _orderList = new List<string>();

		public void clear()
		{
			_cache.Clear();
			_orderList.Clear();
			_cacheSize = 0;
		}

		public byte[] findCache(string key)
		{
			if (string.IsNullOrEmpty(key))
			{
				return null;
			}

			if (!_cache.ContainsKey(key))
			{
				return null;
			}

			// 最近使ったデータを一番後ろに持ってくる（頻繁に使うデータが残りやすくする作戦）
			_orderList.Remove(key);
			_orderList.Add(key);

			return _cache[key];
		}

		public bool addCache(byte[] data, string key, int limitSize)
		{
			// Drops any existing entry for the key first, so a re-add replaces it instead of
			// throwing in Dictionary.Add. An oversize item still loses its old entry.
			deleteCache(key);

			// An item larger than the whole limit is refused. With limit 100 and 120 bytes of
			// data, this returns false and evicts nothing else.
			if (limitSize < data.Length)
			{
				return false;
			}

			// サイズをオーバーしていたら開ける
			if (_cacheSize + data.Length > limitSize)
			{
				// Evicts only the overflow. With 900 bytes cached, limit 1000 and 300 new bytes,
				// at least 200 bytes must go.
				shrinkCache(_cacheSize + data.Length - limitSize);
			}

			// キャッシュリストに格納
			_cache.Add(key, data);
			_orderList.Add(key);

			// 現在のサイズを加算
			_cacheSize += data.Length;

			return true;
		}

		public bool deleteCache(string key)
		{
			if (!_cache.ContainsKey(key))
			{
				return false;
			}

			// サイズを開ける
			byte[] data = _cache[key];
			_cacheSize -= data.Length;

			// キャッシュから削除
			_cache.Remove(key);
			_orderList.Remove(key);

			return true;
		}

		// 指定のサイズ分を開ける
		private void shrinkCache(int size)
		{
			// Removes whole entries from the oldest onward until the requested amount is covered,
			// so it can free more than asked. Asking for 200 when the oldest entries are 150 and
			// 100 bytes removes both, freeing 250. Keys are collected first because _orderList
			// cannot change while it is being enumerated.
			List<string /*fileId*/> deleteList = new List<string>();
			foreach (string key in _orderList)
			{
				deleteList.Add(key);

				byte[] data = _cache[key];
				// 指定されたサイズを減らす
				size -= data.Length;
				_cacheSize -= data.Length;

				if (0 >= size)
				{
					break;
				}
			}
			foreach (string key in deleteList)
			{
				_cache.Remove(key);
				_orderList.Remove(key);
			}
		}
	}

	/// <summary>
	/// Streams one pack entry into a MemoryStream, one buffer-sized asynchronous read at a time.
	/// beginLoadDataFromFileId starts the first read. Each updateLoadDataFromFileId call issues the
	/// next one. The completion callback sets IsNext when more bytes remain and IsFinished when the
	/// entry is complete or a read returns nothing.
	/// </summary>
	public class PackFileLoader
	{
		private PackFile _packFile = null;
		private PackLoader_FileHandle _packLoader = null;
		public byte[] _data = null;
		private MemoryStream _memoryStream = null;
		private bool _isLoding = false;
		private bool _isFinished = false;
		private bool _isNext = false;
		/// <summary>
		/// Position and size of the entry from the decoder; each load step goes ahead only when
		/// isData holds.
		/// </summary>
		PackBlockDecoder.PackDataInfo _packDataInfo = new PackBlockDecoder.PackDataInfo();

		public PackFileLoader(PackFile packFile)
		{
			_packFile = packFile;
		}

		// デストラクタ
		~PackFileLoader()
		{
		}

		public MemoryStream MemoryStream
		{
			get { return _memoryStream; }
		}

		public bool IsLoding
		{
			get { return _isLoding; }
		}

		public bool IsFinished
		{
			get { return _isFinished; }
		}

		public bool IsNext
		{
			get { return _isNext; }
		}

		public bool beginLoadDataFromFileId(string fileId, int buffsize = 10000)
		{
			if (_packFile == null)
			{
				return false;
			}
			// Opens a new handle for each load, so this read does not share a file position with
			// other loads of the same pack.
			_packLoader = new PackLoader_FileHandle(_packFile.Load_Filename, _packFile.Load_FileInner);
			_packDataInfo = _packFile.beginLoadDataFromFileId(_packLoader, fileId);
			_memoryStream = new MemoryStream();

			if (_packLoader != null && _packDataInfo.isData())
			{
				_isLoding = true;
				_data = new byte[buffsize];
				int size = _data.Length;
				// The first read is capped by the entry size: with a 10000-byte buffer and a
				// 4000-byte entry, it reads 4000.
				if (_packDataInfo._size < size)
				{
					size = _packDataInfo._size;
				}
				// A zero-length entry marks the load finished and returns false.
				if (size <= 0)
				{
					_isFinished = true;
					return false;
				}
				_packLoader.seek(_packDataInfo._pos);
				_isNext = false;
				_isFinished = false;
				if (_packLoader.beginread(_data, 0, size, loadAsyncCallback, this) == true)
				{
					return true;
				}
			}
			return false;
		}

		public bool updateLoadDataFromFileId()
		{
			if (_isFinished)
			{
				return false;
			}
			if (_packLoader != null && _packDataInfo.isData())
			{
				int size = _data.Length;
				// Reads only what remains. For a 25000-byte entry, a 10000-byte buffer and 20000
				// bytes already stored, the last read is 5000.
				if (_packDataInfo._size - _memoryStream.Length < size)
				{
					size = (int)(_packDataInfo._size - _memoryStream.Length);
				}
				if (size <= 0)
				{
					_isFinished = true;
					return false;
				}
				_isNext = false;
				// No seek here; the read continues from where the previous read left the stream.
				_packLoader.updateread(_data, 0, size, loadAsyncCallback, this);
				return true;
			}
			return false;
		}

		public void cancelLoadDataFromFileId()
		{
			if (_packFile == null)
			{
				return;
			}
			_isLoding = false;
			_packFile.cancelLoadDataFromFileId(_packLoader);
		}

		public byte[] endLoadDataFromFileId()
		{
			if (_packFile == null)
			{
				return null;
			}
			_isLoding = false;
			if (_packLoader != null && _packDataInfo.isData())
			{
				// Cache作成
				byte[] data = _memoryStream.ToArray();
				// Hands the collected bytes to the pack's end step before returning them to the
				// caller.
				_packFile.endLoadDataFromFileId(data, _packLoader, _packDataInfo);
				return data;
			}
			return null;
		}

		/// <summary>
		/// Runs from the read's completion callback. It appends the bytes just read, then sets
		/// IsFinished once the stream reaches the entry size or a read returns zero or less, and
		/// otherwise sets IsNext.
		/// </summary>
		public void loadAsyncUpdate(IAsyncResult ar)
		{
			int readsize = 0;
			readsize = _packLoader.EndRead(ar);
			if (readsize > 0)
			{
				_memoryStream.Write(_data, 0, readsize);
				if (_packDataInfo._size <= _memoryStream.Length)
				{
					// 全て読めたので終了
					_isFinished = true;
				}
				else
				{
					// 次を読む必要がある。
					_isNext = true;
				}
			}
			else
			{
				// 読み込めなかったら終了
				_isFinished = true;
			}
		}

		private void loadAsyncCallback(IAsyncResult ar)
		{
			// AsyncState is always this loader, because begin and update both pass this as the
			// state object.
			PackFileLoader loader = (PackFileLoader)ar.AsyncState;
			loader.loadAsyncUpdate(ar);
		}
	}

	/// <summary>
	/// IPackLoader over a FileHandle, opened from the bundled stream location when isInner is true
	/// and from the caches location otherwise. A missing file leaves _file null with size 0, and
	/// the methods that check it return null, -1 or false.
	/// </summary>
	protected class PackLoader_FileHandle : IPackLoader
	{
		private FileHandle _file;
		private int _fileSize;

		public PackLoader_FileHandle(string filename, bool isInner)
		{
			if (isInner) {
				_file = FileManager.GetInstance ().openStm (filename);
			} else {
				_file = FileManager.GetInstance ().openCaches (filename);
			}
			if (_file == null || !_file.Exists) {
				Debug.LogWarning ("Error not found file " + filename);
				_file = null;
				_fileSize = 0;
			} else {
				_fileSize = _file.Filesize;
			}
		}

		// デストラクタ
		~PackLoader_FileHandle()
		{
			// Finalization closes the handle if end was not called first.
			end();
		}

		public bool begin()
		{
			if (_file == null)
			{
				return false;
			}
			return _file.open(FileHandle.FileAccess.ReadOnly_e, true, true);
		}

		public void end()
		{
			if (_file != null)
			{
				_file.close();
				_file = null;
			}
		}

		public byte[] loadCopyByte(int pos, int size)
		{
			if (_file == null)
			{
				Debug.LogWarning("Error PackLoader null");
				return null;
			}

			// Rejects a range past the end of the file: a 1000-byte file with pos 900 and size 200
			// needs 1100 bytes and returns null.
			if (_fileSize < (pos + size))
			{
				Debug.LogWarning("Error PackLoader fileSize="+_fileSize+" pos="+pos+" size="+size);
				return null;
			}

			// 読み込みサイズ取得
			if (_file.seek(pos) == -1)
			{
				Debug.LogWarning("Error PackLoader seek");
				return null;
			}
			return _file.read(0, size, true);
		}
		public byte[] loadRefByte(int pos, int size)
		{
			Debug.LogWarning("Error PackLoader Not supported(Ref)");
			return null;
		}

		public int EndRead(IAsyncResult ar)
		{
			if (_file == null)
			{
				return -1;
			}
			return _file.Stream.EndRead(ar);
		}

		public int seek(int pos)
		{
			if (_file == null)
			{
				return -1;
			}
			return _file.seek(pos);
		}
		public bool beginread(byte[] data, int offset, int size, AsyncCallback callBack, object stateObject)
		{
			if (_file == null)
			{
				return false;
			}
			return _file.beginread(data, offset, size, callBack, stateObject, true);
		}
		public void updateread(byte[] data, int offset, int size, AsyncCallback callBack, object stateObject)
		{
			_file.Stream.BeginRead(data, offset, size, callBack, stateObject);
		}
	}

	/// <summary>
	/// Holds one pack's decoded header and the name and location needed to reopen it. Each
	/// synchronous load opens its own file handle.
	/// </summary>
	public class PackFile
	{
		private PackBlockDecoder _decoder = null;
		private string _load_Filename = null;
		private bool _load_FileInner = false;

		public PackFile()
		{
		}

		public string Load_Filename
		{
			get { return _load_Filename; }
		}
		public bool Load_FileInner
		{
			get { return _load_FileInner; }
		}

		public bool loadHeaderFromFile(string filename, bool isInner)
		{
			_decoder = new PackBlockDecoder();
			if (!_decoder.decodeHeader(new PackLoader_FileHandle(filename, isInner), filename))
			{
				return false;
			}
			// The name and location are stored only after the header decodes, so a failed call
			// keeps the previous ones.
			_load_Filename = filename;
			_load_FileInner = isInner;
			return true;
		}

		public List<string> getFileIdList()
		{
			if (_decoder == null)
			{
				return null;
			}
			return _decoder.getFileIdList();
		}

		public byte[] loadDataFromFileId(string fileId)
		{
			if (_decoder == null)
			{
				return null;
			}
			return _decoder.decodeDataFromFileId(new PackLoader_FileHandle(_load_Filename, _load_FileInner), PackBlockDecoder.DecodeDataType.COPY, fileId);
		}

		public PackBlockDecoder.PackDataInfo beginLoadDataFromFileId(IPackLoader packLoader, string fileId)
		{
			if (_decoder == null)
			{
				// Without a decoded header, this returns a default-constructed info.
				return new PackBlockDecoder.PackDataInfo();
			}
			return _decoder.BeginDecodeDataFromFileId(packLoader, fileId);
		}

		public void cancelLoadDataFromFileId(IPackLoader packLoader)
		{
			if (_decoder == null)
			{
				return;
			}
			_decoder.CancelDecodeDataFromIndexIn(packLoader);
		}

		public void endLoadDataFromFileId(byte[] dataBin, IPackLoader packLoader, PackBlockDecoder.PackDataInfo packDataInfo)
		{
			if (_decoder == null)
			{
				return;
			}
			if (packLoader != null && packDataInfo.isData())
			{
				_decoder.EndDecodeDataFromIndexIn(dataBin, packLoader, packDataInfo);
			}
		}
	}

	/// <summary>
	/// Bundled pack names, registered in this order by loadSetupFromInner.
	/// </summary>
	public static string[] loadList = new string[]{

	};

	private IPackFileProgress _progressInterface = null;

	/// <summary>
	/// Each file id maps to the pack registered for it most recently.
	/// </summary>
	private Dictionary<string /*fileId*/, PackFile> _fileId2PackFile = new Dictionary<string, PackFile>();

	/// <summary>
	/// Latest byte count per file name during a download; notificationStartDownload creates it.
	/// </summary>
	private Dictionary<string /*filename*/, int /*progress*/> _downloadSizeProgress = null;
	private int _downloadTotalSize = 0;
	private int _currentDownloadedTotalSize = 0;

	/// <summary>
	/// Limit used when getDataFromFileId caches data. fetchPackfile passes its own larger fixed
	/// limit instead.
	/// </summary>
	private int _decodedDataCacheSizeMax = 1024 * 1024; // 1MB
	private CacheList _decodedDataCacheList = new CacheList();
	private System.Object _lock_Cache = new System.Object();
	private System.Object _lock_downloadSize = new System.Object();

	public int DecodedDataCacheSizeMax
	{
		get { lock (_lock_Cache) { return _decodedDataCacheSizeMax; } }
		set { lock (_lock_Cache) { _decodedDataCacheSizeMax = value; } }
	}

	public int DownloadTotalSize
	{
		get { lock (_lock_downloadSize) { return _downloadTotalSize; } }
	}

	public int CurrentDownloadedTotalSize
	{
		get { lock (_lock_downloadSize) { return _currentDownloadedTotalSize; } }
	}

	private void resetDownloadTotalSize(int size)
	{
		lock (_lock_downloadSize)
		{
			_downloadTotalSize = size;
			_currentDownloadedTotalSize = 0;
		}
	}

	private int addCurrentDownloadedTotalSize(int size)
	{
		int result = 0;
		lock (_lock_downloadSize)
		{
			_currentDownloadedTotalSize += size;
			// Reads the new total inside the lock so the progress report gets a consistent value.
			result = _currentDownloadedTotalSize;
		}
		return result;
	}

	public void clearCache()
	{
		_fileId2PackFile.Clear();
		_decodedDataCacheList.clear();
	}

	public override void Awake()
	{
	}

	public override void Update()
	{
	}

	public override void Destruct()
	{
	}

	// パックから読み込む
	public bool fetchPackfile(string readPackFilename, bool isInner)
	{
		// Preloads every entry of the given pack into the cache. Ids already cached are skipped,
		// and any other id must already be registered, or the call returns false. Entries cached
		// before that failure stay cached.
		PackFile packFile = new PackFile();
		if (!packFile.loadHeaderFromFile(readPackFilename, isInner))
		{
			return false;
		}

		List<string> fileIds = packFile.getFileIdList();
		if (fileIds == null)
		{
			return false;
		}

		lock (_lock_Cache)
		{
			foreach (string fileId in fileIds)
			{
				byte[] data = _decodedDataCacheList.findCache(fileId);
				if (data != null)
				{
					// あらかじめ読み込み済み
					continue;
				}

				// 使用可能リストに含まれていなければエラーを返す
				if (!_fileId2PackFile.ContainsKey(fileId))
				{
					return false;
				}

				// 内容を取得して、キャッシュ
				data = packFile.loadDataFromFileId(fileId);
				if (data == null)
				{
					return false;
				}

				// An entry over the fixed limit is only logged, and the loop goes on to the next
				// id.
				if (!_decodedDataCacheList.addCache(data, fileId, 8388608))
				{
					Debug.LogError("cache size over [ limit:{0}, fileId:{1}, packfile:{2} ]", 8388608, fileId, readPackFilename);
				}
			}
		}

		return true;
	}

	public bool loadSetupFile(string filename, bool isInner)
	{

		PackFile packFile = new PackFile();
		if (!packFile.loadHeaderFromFile(filename, isInner))
		{
			return false;
		}

		List<string> fileIds = packFile.getFileIdList();
		if (fileIds == null)
		{
			return false;
		}

		// fileIdをkey、開くPackFileをvalueに入れとく
		lock (_lock_Cache)
		{
			// A later call wins, so registration order decides which pack serves a shared id. A
			// downloaded pack registered after a bundled one with the same id replaces it.
			foreach (string fileId in fileIds)
			{
				if (_fileId2PackFile.ContainsKey(fileId))
				{
					// 上書き
					_fileId2PackFile[fileId] = packFile;
					// 上書きしたデータのキャッシュを破棄
					_decodedDataCacheList.deleteCache(fileId);
				}
				else
				{
					_fileId2PackFile.Add(fileId, packFile);
				}
			}
		}

		return true;
	}

	// ローカルファイルから読み込み指定
	public bool loadSetupFromInner(IPackFileProgress progress = null)
	{
		// Progress runs from 0 to loadList.Length, one step per pack. The first failure stops the
		// loop and leaves earlier packs registered.
		int max = loadList.Length;
		if (progress != null)
		{
			progress.progressUpdate(0, max);
		}
		int current = 0;
		foreach (string filename in loadList)
		{
			if (this.loadSetupFile(filename, true) == false)
			{
				Debug.LogError("Error load inner file " + filename);
				return false;
			}
			current++;
			if (progress != null)
			{
				progress.progressUpdate(current, max);
			}

		}

		return true;
	}

	// DL側から読み込み指定
	public bool loadSetupFromOuter(string url, string versionUrl, IPackFileProgress progress)
	{
		const string ClientResVersion = "unity_4_6_6";
		const string PlatfomName = "android";
		// Fixed version and platform segments are appended to the base url. Results arrive later
		// through the notification methods below.
		url += "/" + ClientResVersion + "/" + PlatfomName;
		_progressInterface = progress;
		return DownloadManager.GetInstance().loadURL(url, versionUrl, this);
	}

	// サンドボックスファイルから読み込み指定
	public bool loadSetupFromSandbox(string filelistName, string[] fileList = null)
	{
		FileHandle filelist = FileManager.GetInstance().openCaches(filelistName);
		byte[] tmpHeadStr = DownloadManager.c_filelistHeadStr;

		if (filelist == null || filelist.Exists == false)
		{
			return false;
		}

		byte[] filelistBinary = filelist.read(0, 0, true);
		filelist.close();
		// Decryption starts after the header's length, so the header bytes stay untouched and
		// Substring then drops them.
		PackUtility.cryptDataFromKey(false, filelistBinary, tmpHeadStr.Length, filelistBinary.Length - tmpHeadStr.Length, filelistName, false);
		string filelistSrc = System.Text.Encoding.ASCII.GetString(filelistBinary);
		string filelistBody = filelistSrc.Substring(tmpHeadStr.Length);

		List<DownloadFileData> filelist2;
		List<DownloadFileData> filelistRemainder = DownloadManager.GetInstance().parseFilelistAndMakeDownloadList(filelistBody, out filelist2, fileList);
		// A non-empty remainder makes the call fail before any pack is registered.
		if (filelistRemainder.Count > 0)
		{
			return false;
		}
		return this.notificationComplete(filelist2);
	}

	// DownloadManagerからの通知
	// ダウンロード開始時
	public bool notificationStartDownload(List<DownloadFileData> filelist)
	{
		// Starts a fresh per-file map and total; a name listed twice makes Add throw.
		_downloadSizeProgress = new Dictionary<string, int>();
		int totalSize = 0;
		foreach (DownloadFileData filedata in filelist)
		{
			totalSize += filedata._size;
			_downloadSizeProgress.Add(filedata._name, 0);
		}
		resetDownloadTotalSize(totalSize);
		if (_progressInterface != null)
		{
			_progressInterface.progressUpdate(0, totalSize);
		}
		return true;
	}
	// １ファイル終了時
	public bool notificationCompleteDownload(DownloadFileData filedata, bool error)
	{
		if (error == false)
		{
			// A failed file adds nothing to the downloaded total.
			int current = addCurrentDownloadedTotalSize(filedata._size);
			if (_progressInterface != null)
			{
				_progressInterface.progressUpdate(current, DownloadTotalSize);
			}
		}
		return true;
	}
	// すべてのDLが終わった時
	public bool notificationComplete(List<DownloadFileData> filelist)
	{
		// 配下のパックファイル群を有効化していく
		foreach (DownloadFileData filedata in filelist)
		{
			// Registers each pack from the caches location in list order, and the first failure
			// returns false.
			if (this.loadSetupFile(filedata._name, false) == false)
			{
				Debug.LogError("Error load DL file " + filedata._name);
				return false;
			}
		}
		return true;
	}
	// DL進捗
	public bool notificationProgress(DownloadFileData filedata, int current)
	{
		if (_downloadSizeProgress.ContainsKey(filedata._name))
		{
			_downloadSizeProgress[filedata._name] = current;
		}
		if (_progressInterface != null)
		{
			// Sums the latest counts of all files, so the value reported is overall progress
			// rather than this file's alone.
			int totalSize = 0;
			foreach (var set in _downloadSizeProgress)
			{
				totalSize += set.Value;
			}
			_progressInterface.progressUpdate(totalSize, DownloadTotalSize);
		}
		return true;
	}

	/// <summary>
	/// Appends a fixed suffix; every lookup tries the suffixed id before the plain one.
	/// </summary>
	protected string getFileIdWithVersion(string fileId)
	{
		// リソース用バージョンを付ける
		return fileId + ".0.27.27";
	}

	public byte[] getDataFromFileId(string fileId)
	{
		lock (_lock_Cache)
		{
			if (string.IsNullOrEmpty(fileId))
			{
				return null;
			}

			// Lookup order: the cache under the suffixed id, the cache under the plain id, the
			// pack registered under the suffixed id, then the pack under the plain id. Decoded
			// data is cached under whichever id matched.
			string fileid_ver = getFileIdWithVersion(fileId);

			// 読み込めるか確認
			byte[] data = _decodedDataCacheList.findCache(fileid_ver);
			if (data != null)
			{
				// キャッシュがあたった
				return data;
			}

			data = _decodedDataCacheList.findCache(fileId);
			if (data != null)
			{
				// キャッシュがあたった
				return data;
			}

			// まだキャッシュにない場合はバックファイルから読み出して解凍したものをキャッシュへ入れる
			string checkFileId = null;
			if (_fileId2PackFile.ContainsKey(fileid_ver))
			{
				checkFileId = fileid_ver;
			}
			else if (_fileId2PackFile.ContainsKey(fileId))
			{
				checkFileId = fileId;
			}
			else
			{
				return null;
			}

			PackFile packFile = _fileId2PackFile[checkFileId];
			data = packFile.loadDataFromFileId(checkFileId);
			if (data == null)
			{
				return null;
			}

			// キャッシュに格納
			_decodedDataCacheList.addCache(data, checkFileId, _decodedDataCacheSizeMax);

			return data;
		}
	}

	public string getXMLFromFileId(string fileId)
	{
		byte[] data = getDataFromFileId(fileId);
		if (data == null)
		{
			return null;
		}

		// Decodes as UTF-8 first. If the text, after its leading whitespace is trimmed, does not
		// start with '<', it decodes again as UTF-16 little-endian.
		string xmlString = System.Text.Encoding.UTF8.GetString(data);
		xmlString = xmlString.TrimStart (new char[] {});
		if (xmlString [0] != '<') {
			xmlString = System.Text.Encoding.Unicode.GetString(data);
			xmlString = xmlString.TrimStart (new char[] {});
		}

		return xmlString;
	}

	public byte[] getCacheDataFromFileId(string fileId)
	{
		lock (_lock_Cache)
		{
			// Cache-only lookup, suffixed id then plain; it never decodes from a pack.
			string fileid_ver = getFileIdWithVersion(fileId);

			// 読み込めるか確認
			byte[] data = _decodedDataCacheList.findCache(fileid_ver);
			if (data != null)
			{
				// キャッシュがあたった
				return data;
			}

			return _decodedDataCacheList.findCache(fileId);
		}
	}

	// 指定したFileIdがどのPackFileに入っているか取得する
	public PackFile getPackFileFromFileId(string fileId)
	{
		lock (_lock_Cache)
		{
			// Same suffixed-then-plain order as getDataFromFileId, returning the pack without
			// reading any data.
			string fileid_ver = getFileIdWithVersion(fileId);

			// ファイルが見つかるかを探す
			string checkFileId = null;
			if (_fileId2PackFile.ContainsKey(fileid_ver))
			{
				checkFileId = fileid_ver;
			}
			else if (_fileId2PackFile.ContainsKey(fileId))
			{
				checkFileId = fileId;
			}
			else
			{
				return null;
			}

			return _fileId2PackFile[checkFileId];
		}
	}
}
