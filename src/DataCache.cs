/*
 * Stores objects as binary files with a checksum and an XOR scramble, in one of three storage
 * areas chosen by TargetDir, through the FileManager singleton. Saving serializes the object,
 * wraps those bytes in a SaveData with a version string, serializes the wrapper and writes it with
 * binarySave, optionally also to a ".2nd" copy. dataLoad reads the main file, falls back to the
 * copy, and rewrites whichever side is damaged. The asynchronous path has a fixed call order:
 * dataLoadAsync starts the first read, waitLoadAsync is polled until it returns true, then
 * dataLoadAsyncEnd deserializes the collected bytes.
 */
using UnityEngine;
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Security.Cryptography;

/// <summary>
/// Abstract base that subclasses use through its protected static members; it holds no instance
/// state, so every subclass shares one MD5 provider and one file layout.
/// </summary>
public abstract class DataCache
{
	/// <summary>
	/// バイナリファイルのフォーマットヘッダ
	/// </summary>
	public static readonly byte[] HEADER_STR = { (byte)'D', (byte)'C', 1, 0 };
	/// <summary>
	/// Size of the fixed file prefix: the 4 bytes of HEADER_STR plus the 16-byte MD5 digest, so the
	/// scrambled body starts at offset 20.
	/// </summary>
	const int HEADER_SIZE = 20;
	/// <summary>
	/// Key passed to PackUtility.cryptXOR on every save and every load, so the save and load paths
	/// must keep using the same value.
	/// </summary>
	const uint cryptBaseValue = 20121231;

	//その他
	const int defaultLimitFileSize = 4194304;//4MB

	//格納先タイプ
	public enum TargetDir
	{
		Document_e,
		Temporary_e,
		LibraryCaches_e
	};
	/// <summary>
	/// Shared by binarySave and binaryLoad; the digest is taken over the scrambled body, not over
	/// the plain data.
	/// </summary>
	static MD5CryptoServiceProvider md5Provider = new MD5CryptoServiceProvider();

	/// <summary>
	/// クラス内データのシリアライズ保存
	/// </summary>
	protected static bool dataSave(string filename, string version, System.Object obj, TargetDir dir, bool useBackup = false)
	{
		// Returns false at once when the object can't be serialized, because serialize logs the
		// exception and yields null.
		var data = serialize(obj);
		if (data == null)
		{
			return false;
		}

		// The payload is serialized twice: the object's bytes go into SaveData.data with the
		// caller's version, and the wrapper itself becomes the file content that dataLoad later
		// casts back to SaveData.
		SaveData sd = new SaveData();
		sd.version = version;
		sd.data = data;
		data = serialize(sd);

		var ret = binarySave(filename, data, dir);
		// The backup is written only after the main write succeeded, and it receives the same
		// bytes; the result is true only when every attempted write succeeded.
		if (useBackup)
		{
			if (ret)
			{
				string backupFileName = makeBackupFileName(filename);
				ret = binarySave(backupFileName, data, dir);
			}
		}
		data = null;
		sd = null;
		return ret;
	}

	/// <summary>
	/// クラス内データのデシリアライズ読込み
	/// </summary>
	protected static SaveData dataLoad(string filename, TargetDir dir, int limitSize = defaultLimitFileSize)
	{
		bool fileExists;
		// binaryLoad returns the decoded body, or null for a file that is missing, oversized, has
		// a wrong header or fails its checksum; fileExists tells a missing file apart from a
		// damaged one.
		var data = binaryLoad(filename, dir, out fileExists, limitSize);
		string backupFilename = makeBackupFileName(filename);
		SaveData saveData = null;
		// Recovery rules: if the main file is unreadable and the backup is good, the main file is
		// rewritten from the backup. If the main file is good and the backup exists but is
		// unreadable, the backup is rewritten. A backup that does not exist stays absent, and if
		// both files are unreadable the method returns null.
		if (data == null)
		{
			//オリジナルデータがない
			data = binaryLoad(backupFilename, dir, out fileExists, limitSize);
			if (data == null)
			{
			 //バックアップもないので失敗
				return null;
			}
			//オリジナルファイルが無かったのでバックアップの方から読み出せたので、オリジナルとして保存しなおしておく
			binarySave(filename, data, dir);
				
		}
		else
		{
			//オリジナルのデータがあるので、それぞれのチェック
			var backupData = binaryLoad(backupFilename, dir, out fileExists, limitSize);
			// fileExists now describes the backup, because the second binaryLoad call overwrote
			// it.
			if (fileExists && backupData == null)
			{
				//2ndが存在するが読み込めない場合のみ保存
				binarySave(backupFilename, data, dir);
			}
		}
		// The bytes written back above are the decoded body, and binarySave scrambles them again,
		// so a repaired file has the same layout as one written by dataSave. The result is null
		// when deserialization fails or the content is not a SaveData.
		saveData = deserialize(data) as SaveData;
		return saveData;
	}

	/// <summary>
	/// クラス内データのデシリアライズ読込み
	/// </summary>
	protected static bool dataLoadAsync(string filename, TargetDir dir, AsyncState stateObject)
	{
		return binaryLoadAsync(filename, dir, stateObject);
	}
	
	/// <summary>
	/// クラス内データのデシリアライズ読込み
	/// </summary>
	protected static SaveData dataLoadAsyncEnd(AsyncState stateObject)
	{
		SaveData saveData = null;
		// stateObject.data is allocated only when binaryLoadAsync found the file, so null here
		// means no read was started.
		if (stateObject.data == null)
		{
			return null;
		}
		// Deserializes the body prepared by waitLoadAsync, so call this only after waitLoadAsync
		// has returned true.
		saveData = deserialize(stateObject.memoryStream) as SaveData;
		return saveData;
	}

	/// <summary>
	/// シリアライズ
	/// </summary>
	protected static byte[] serialize(System.Object obj)
	{
		BinaryFormatter bf = new BinaryFormatter();
		// Sets the Mono runtime variable MONO_REFLECTION_SERIALIZER before each BinaryFormatter
		// use; both deserialize overloads do the same.
		System.Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");

		byte[] bin = null;
		using (MemoryStream ms = new MemoryStream())
		{
			try
			{
				bf.Serialize(ms, obj);
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogWarning("DataCache: " + e.ToString());
				// A failure comes back as null after a warning log, and dataSave treats null as a
				// failed save.
				return null;
			}
			bin = ms.ToArray();
		}
		return bin;
	}

	/// <summary>
	/// デシリアライズ
	/// </summary>
	protected static System.Object deserialize(byte[] data)
	{
		BinaryFormatter bf = new BinaryFormatter();
		System.Object obj = null;
		System.Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");

		using (var ms = new MemoryStream(data))
		{
			try
			{
				obj = bf.Deserialize(ms);
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogWarning("DataCache: " + e.ToString());
			}
		}
		// Exceptions from Deserialize are logged and swallowed, so malformed bytes give null
		// rather than an exception.
		return obj;
	}
	
	/// <summary>
	/// デシリアライズ
	/// </summary>
	protected static System.Object deserialize(MemoryStream data)
	{
		BinaryFormatter bf = new BinaryFormatter();
		System.Object obj = null;
		System.Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");
		
		// ToArray copies the whole stream whatever its Position is, so a stream whose position was
		// left at its end after writing still deserializes from the start.
		using (var ms = new MemoryStream(data.ToArray()))
		{
			try
			{
				obj = bf.Deserialize(ms);
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogWarning("DataCache: " + e.ToString());
			}
		}
		return obj;
	}

	/// <summary>
	/// Wrapper stored in every file: version is the caller's string from dataSave, and data holds
	/// the object's own serialized bytes.
	/// </summary>
	[Serializable]
	protected class SaveData
	{
		public string				version = string.Empty;
		public byte[]				data;
	}
				
	/// <summary>
	/// バイナリデータとして保存
	/// </summary>
	protected static bool binarySave(string filename, byte[] data, TargetDir dir)
	{
		FileManager fm = Singleton<FileManager>.GetInstance();
		FileHandle file = null;
		switch (dir)
		{
		case TargetDir.Document_e:			file = fm.openDoc(filename);			break;
		case TargetDir.Temporary_e:			file = fm.openTmp(filename);			break;
		case TargetDir.LibraryCaches_e:		file = fm.openCaches(filename);			break;
		}
		// Returns false when dir matched none of the three cases or FileManager returned no
		// handle.
		if (file == null)
		{
			return false;
		}

		if (file.Exists == false)
		{	// ファイルが無い場合新規登録
			file.create();
			file.open(FileHandle.FileAccess.WriteOnly_e, false, true);
		}

		// Works on a copy so the caller's array is not scrambled in place; dataSave passes that
		// same array to a second binarySave for the backup.
		byte[] buf = data.Clone() as byte[];
		if (buf == null)
		{
			return false;
		}

		PackUtility.cryptXOR(buf, 0, data.Length, cryptBaseValue);
		// Written in the order binaryLoad checks: HEADER_STR (4 bytes), then the 16-byte MD5 of
		// the scrambled body, then the body, so a 100-byte body gives a 120-byte file.
		file.write(HEADER_STR, 0, 0, true);
		byte[] md5 = md5Provider.ComputeHash(buf);
		file.write(md5, 0, 0, true);
		file.write(buf, 0, 0, true);
		// 不要領域削除
		file.endOfFile();
		file.close();
		buf = null;
		md5 = null;
		return true;
	}

	/// <summary>
	/// バイナリのファイルの読み込み
	/// </summary>
	/// <returns>読み込めた場合はデータを、読み込めなかった場合はnullを返す</returns>
	protected static byte[] binaryLoad(string filename, TargetDir dir, out bool fileExists, int limitSize = 0)
	{
		FileManager fm = Singleton<FileManager>.GetInstance();
		FileHandle file = null;
		// Stays true only if the first bytes match HEADER_STR; on a mismatch the body is never
		// read and the method returns null.
		bool checkHeader = true;
		switch (dir)
		{
		case TargetDir.Document_e:			file = fm.openDoc(filename);			break;
		case TargetDir.Temporary_e:			file = fm.openTmp(filename);			break;
		case TargetDir.LibraryCaches_e:		file = fm.openCaches(filename);			break;
		}
		if (file == null)
		{
			fileExists = false;
			return null;
		}
		// fileExists is true even when the content later fails the size, header or MD5 checks;
		// dataLoad relies on this to decide whether to rewrite a backup.
		fileExists = file.Exists;
		if (file.Exists == false)
		{	// ファイルが無い場合
			file.close();
			// データもないので　nullを返す
			return null;
		}

		// A limitSize of zero or less turns off the size check; with the 4 MiB default, a
		// 5,000,000-byte file is rejected here.
		if (0 < limitSize && limitSize < file.Filesize)
		{
			Debug.LogError("DataCache:{0} size over. [ {1} / {2} byte ]", filename, file.Filesize, limitSize);
			file.close();
			return null;
		}

		var conf = AccessInstance<Configure>.access();
		// In non-release builds, files larger than half the limit are reported to Configure; with
		// a 4 MiB limit that means anything above 2,097,152 bytes.
		if (null != conf && false == conf.isReleaseMode() && file.Filesize > limitSize/2)
		{
			conf.DidFilesizeWarning(filename, (int)file.Filesize, limitSize);
		}
		file.open(FileHandle.FileAccess.ReadOnly_e, false, true);

		// ファイルヘッダ
		byte[] fileheader = file.read(0, HEADER_SIZE, true);
		// Only the first 4 bytes are compared here; bytes 4 to 19 of the same read hold the stored
		// MD5 used below.
		for (int i = 0; i < HEADER_STR.Length; i++)
		{
			if (HEADER_STR[i] != fileheader[i])
			{
				checkHeader = false;
				break;
			}
		}

		byte[] data = null;
		if (checkHeader == true)
		{
			// ファイルヘッダの読み込みに成功した
			data = file.read(0, file.Filesize - HEADER_SIZE, true);
			if (data != null)
			{
				// The digest is recomputed over the still-scrambled body and compared with the 16
				// bytes stored after HEADER_STR; any difference discards the data.
				byte[] tmpMD5 = md5Provider.ComputeHash(data);
				for (int i = 0; i < 16; i++)
				{
					if (tmpMD5[i] != fileheader[i + HEADER_STR.Length])
					{
						data = null;
						break;
					}
				}
			}
			if (data != null)
			{
				// Only data that passed both checks gets here; it goes through cryptXOR with the
				// same key and range binarySave used before hashing.
				PackUtility.cryptXOR(data, 0, data.Length, cryptBaseValue);
			}
		}

		file.close();

		return data;
	}

	/// <summary>
	/// 拡張子を変えた別名バックアップファイル名を作成する
	/// </summary>
	private static string makeBackupFileName(string filename)
	{
		// GetFileNameWithoutExtension drops both the directory and the extension, so
		// "saves/user.dat" becomes "user.2nd"; names that differ only in directory or extension
		// share one backup.
		string fileBody = Path.GetFileNameWithoutExtension(filename);//拡張子除いた後ろ
		string retFilename = fileBody + ".2nd";//バックアップファイル名
		return retFilename;
	}

	/// <summary>
	///バイナリの非同期読込み
	/// </summary>
	protected static bool binaryLoadAsync(string filename, TargetDir dir, AsyncState stateObject)
	{
		FileManager fm = Singleton<FileManager>.GetInstance();
		switch (dir)
		{
		case TargetDir.Document_e:			stateObject.handle = fm.openDoc(filename);		break;
		case TargetDir.Temporary_e:			stateObject.handle = fm.openTmp(filename);		break;
		case TargetDir.LibraryCaches_e:		stateObject.handle = fm.openCaches(filename);	break;
		}
		// Returns false when no handle came back or the file does not exist; no read is started in
		// either case.
		if (stateObject.handle == null)
		{
			return false;
		}

		if (stateObject.handle.Exists)
		{
			stateObject.isFinished = false;
			stateObject.isNext = false;
			stateObject.handle.open(FileHandle.FileAccess.ReadOnly_e, false, true);
			// Reads arrive in 65,536-byte chunks, so a 150,000-byte file takes three chunk reads
			// plus a final zero-byte read that ends the load.
			stateObject.data = new byte[64 * 1024];
			stateObject.memoryStream = new MemoryStream();
			stateObject.handle.beginread(stateObject.data, 0, stateObject.data.Length
				, new System.AsyncCallback(loadAsyncCallback), stateObject, true);
			return true;
		}
		return false;
	}

	/// <summary>
	/// 非同期読込み ステータス取得
	/// </summary>
	protected static bool waitLoadAsync( AsyncState stateObject )
	{
		// Must be polled repeatedly: the callback only sets isNext, and the next BeginRead is
		// issued here, so a caller that stops polling leaves the file half-read and its handle
		// open.
		if ( stateObject.isFinished == false )
		{
			if( stateObject.isNext == true )
			{
				stateObject.isNext = false;
				//読み込み再開
				stateObject.handle.Stream.BeginRead( stateObject.data, 0, stateObject.data.Length
					, new System.AsyncCallback(loadAsyncCallback), stateObject );
			}
			return false;
		}
		
		// After the last chunk, the first HEADER_SIZE bytes (HEADER_STR and MD5) are dropped and
		// the rest goes through cryptXOR with the same key; a file of 20 bytes or fewer leaves an
		// empty body.
		if (stateObject.memoryStream != null)
		{
			// ファイルヘッダとMD5を除いた本体部分のみを残す
			byte[] all = stateObject.memoryStream.ToArray();
			MemoryStream body = new MemoryStream();
			if (all.Length > HEADER_SIZE)
			{
				body.Write(all, HEADER_SIZE, all.Length - HEADER_SIZE);
			}
			stateObject.memoryStream = body;
			PackUtility.cryptXOR(stateObject.memoryStream, 0, (int)stateObject.memoryStream.Length, cryptBaseValue);
		}

		return true;
	}

	/// <summary>
	/// 非同期読込み コールバック
	/// </summary>
	protected static void loadAsyncCallback(IAsyncResult ar)
	{
		AsyncState stateObject = (AsyncState) ar.AsyncState;
		FileStream fs = stateObject.handle.Stream;
		// Each completed read appends readbytes from the shared buffer to memoryStream and sets
		// isNext for waitLoadAsync; a zero-byte read marks the end of the file, closes the handle
		// and sets isFinished.
		int readbytes = fs.EndRead(ar);
		if (readbytes > 0)
		{
			//データをコピー
			stateObject.memoryStream.Write(stateObject.data, 0, readbytes);

			stateObject.isNext = true;
		}
		else
		{
			//終了処理
			stateObject.handle.close();
			stateObject.isFinished = true;
		}
	}

	/// <summary>
	/// State shared by the caller, waitLoadAsync and loadAsyncCallback: data is the chunk buffer
	/// reused for every read, memoryStream collects the file, and isNext and isFinished pass
	/// control back and forth.
	/// </summary>
	protected class AsyncState
	{
		public bool			isFinished;
		public bool			isNext;
		public FileHandle	handle;
		public byte[]		data;
		public MemoryStream	memoryStream;
	}


	/// <summary>
	/// 指定したファイルを削除する。
	/// </summary>
	/// <param name="filename"></param>
	protected static bool deleteFile(string filename)
	{
		// This overload always targets the Document_e area.
		return deleteFile(filename, TargetDir.Document_e);
	}
	
	/// <summary>
	/// 指定したファイルを削除する。
	/// </summary>
	/// <param name="filename">ファイルネーム</param>
	/// <param name="dir">ターゲットディレクトリ</param>
	/// <returns></returns>
	protected static bool deleteFile(string filename, TargetDir dir)
	{
		FileManager fm = Singleton<FileManager>.GetInstance();
		bool bRet = false;
		// ファイル名の再確認
		FileHandle handle = null;
		switch (dir)
		{
		case TargetDir.Document_e:			handle = fm.openDoc(filename);		break;
		case TargetDir.Temporary_e:			handle = fm.openTmp(filename);		break;
		case TargetDir.LibraryCaches_e:		handle = fm.openCaches(filename);	break;
		}
		// Returns false when the file is absent, so false does not by itself mean that removal
		// failed.
		if (handle != null && handle.Exists)
		{
			// 見つかった場合
			bRet = handle.remove();
		}
		return bRet;
	}

	/// <summary>
	/// 削除されないファイルのリネーム処理。リネーム先が存在する場合は先に削除する
	/// </summary>
	/// <param name="fromName">対象ファイル名</param>
	/// <param name="fromDir">対象フォルダ</param>
	/// <param name="toName">リネーム先ファイル名</param>
	/// <param name="toDir">リネーム先フォルダ</param>
	protected static bool renameFile(string fromName, TargetDir fromDir, string toName, TargetDir toDir)
	{
		FileManager fm = Singleton<FileManager>.GetInstance();
		FileHandle formFile = null;
		FileHandle toFile = null;
		switch (fromDir)
		{
		case TargetDir.Document_e:			formFile = fm.openDoc(fromName);		break;
		case TargetDir.Temporary_e:			formFile = fm.openTmp(fromName);		break;
		case TargetDir.LibraryCaches_e:		formFile = fm.openCaches(fromName);		break;
		}
		switch (toDir)
		{
		case TargetDir.Document_e:			toFile = fm.openDoc(toName);		break;
		case TargetDir.Temporary_e:			toFile = fm.openTmp(toName);		break;
		case TargetDir.LibraryCaches_e:		toFile = fm.openCaches(toName);		break;
		}

		// An existing target is removed first; if that removal fails, the source is left untouched
		// and false is returned.
		if( toFile.Exists && toFile.remove() == false )
		{
			//失敗
			return false;
		}
		string fullToName = string.Empty;
		bool bRet = false;
		// The target handle is closed before the rename, which receives the target's full path. A
		// missing source returns false, even if the target has already been removed.
		if (formFile != null && formFile.Exists)
		{
			// リネームファイル名
			fullToName = toFile.getFullName();
			toFile.close();
			bRet = formFile.rename(fullToName);
		}
		return bRet;
	}


	/// <summary>
	/// 指定したファイルがあるかどうか
	/// </summary>
	/// <param name="filename">存在チェックするファイルの名前</param>
	/// <param name="dir">ターゲットフォルダ</param>
	protected static bool existsFile(string filename, TargetDir dir)
	{
		FileManager fm = Singleton<FileManager>.GetInstance();
		FileHandle file = null;
		bool bRet = false;
		switch (dir)
		{
		case TargetDir.Document_e:			file = fm.openDoc(filename);		break;
		case TargetDir.Temporary_e:			file = fm.openTmp(filename);		break;
		case TargetDir.LibraryCaches_e:		file = fm.openCaches(filename);		break;
		}
		if (file != null)
		{
			// ファイルが存在するならtrue
			if (file.Exists == true)
			{
				bRet = true;
			}
		}
		return bRet;
	}

}
