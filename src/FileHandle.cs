/*
 * Wraps one file path in a FileInfo plus a FileStream that is opened lazily, and offers sync and
 * async reads and writes, truncation, seeking, delete, rename and object serialization. The stream
 * and file fields are shared by all methods: read, write, beginread and beginwrite open the stream
 * themselves when open() was not called first, and close() and closeRemove() clear both fields.
 * Some failures go through setError, which also flips Status to error_e. Most I/O methods log
 * through Unity's Debug and then either rethrow or return a failure value, depending on
 * throwException.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public class FileHandle {
	public enum FileStatus {
		idle_e = 0,
		reading_e,
		completed_e,
		error_e,
	};
	public enum FileError {
		none_e      = 0,
		not_found_e ,
		not_opened_e,
        already_exists_e,
		cannot_EOF_e,
		unknown_e,	
	};
	public enum FileAccess {
		ReadOnly_e = 0,
		WriteOnly_e,
		ReadWrite_e,
	};

	private FileStatus status;
	private FileError error;
	private FileInfo file;
	private FileStream stream;
	private string path;
    /// <summary>
    /// Holds only the result of the latest beginread; isComplete reports on it, and beginwrite does
    /// not store its result here.
    /// </summary>
    private IAsyncResult async;
    /// <summary>
    /// Extra free space required beyond the growth a write would cause; see checkStorageSize.
    /// </summary>
    private const long STORAGE_MARGIN_SIZE = 65536;
    /// <summary>
    /// The same value is passed to cryptXOR in serialize and in deserialize, so both sides must
    /// keep using it.
    /// </summary>
    private const uint cryptBaseValue = 20121231;

    /// <summary>
    /// If building the FileInfo throws, the failure is recorded in Status and Error as unknown_e
    /// rather than thrown to the caller.
    /// </summary>
    public FileHandle(string filename){
        path = filename;
        status = FileStatus.idle_e;
        error = FileError.none_e;
        try {
            file = new FileInfo(path);
            if (Debug.isDebugBuild) Debug.Log ("FileHandle: " + file);
        }
        catch (Exception e) {
            setError(FileError.unknown_e);
            Debug.LogError("FileHandle: " + e.ToString());
        }
    }
    // Create new file
    public bool create(){
        if( file.Exists ){
            setError(FileError.already_exists_e);
            return false;
        }
        stream = file.Create();
        stream.Close();
        stream = null;
        // クラス再生成
        file = new FileInfo(path);
        return true;
    }
    // Open. Existing file only.
    public bool open(FileAccess access = FileAccess.ReadOnly_e, bool isShare = false, bool throwException = true){
        if( !file.Exists ){
            setError(FileError.not_found_e);
            return false;
        }
        System.IO.FileAccess fileAccess = System.IO.FileAccess.Read;
        switch(access){
        case FileAccess.ReadOnly_e:
            fileAccess = System.IO.FileAccess.Read;
            break;
        case FileAccess.WriteOnly_e:
            fileAccess = System.IO.FileAccess.Write;
            break;
        case FileAccess.ReadWrite_e:
            fileAccess = System.IO.FileAccess.ReadWrite;
            break;
        }
        try {
            if( isShare ){
                stream = file.Open(FileMode.Open, fileAccess, FileShare.Read);
            } else {
                stream = file.Open(FileMode.Open, fileAccess);
            }
        } catch (Exception e) {
            Debug.LogError("FileOpen: " + e.ToString());
            setError(FileError.unknown_e);
            if( throwException ){ throw e; }
            return false;
        }
        return true;
    }

    /// <summary>
    /// Also drops the FileInfo, so this handle cannot be reopened afterwards.
    /// </summary>
    public void close(){
        if( null != stream ){
            stream.Close();
        }
        stream = null;
        file = null;
    }

    /// <summary>
    /// A size of 0 means the whole stream length: for a 1200-byte file, read(0, 0) returns a
    /// 1200-byte array. offset is an index into the returned buffer, while reading starts at the
    /// stream's current position. The byte count returned by Stream.Read is discarded.
    /// </summary>
    public byte[] read(int offset, int size, bool throwException = true){
        if( null == stream ){
            stream = file.OpenRead();
        }
        if( 0 == size ){
            size = (int)stream.Length;
        } else if( 0 > size ){
            Debug.LogError("Error read size:" + size);
            return null;
        }
        byte[] data = new byte[size];
        try {
            stream.Read(data, offset, size);
        } catch (Exception e) {
            Debug.LogError("FileRead: " + e.ToString());
            if( throwException ){ throw e; }
            return null;
        }

        return data;
    }

    /**
    * Write
    * @return size
    * @return -1 Error
    */
    public int write(byte[] data, int offset, int size, bool throwException = true){
        if( null == stream ){
            stream = file.OpenWrite();
        }
        if( 0 == size ){
            size = data.Length;
        } else if( 0 > size ) {
            Debug.LogError("Error write size:" + size);
            return -1;
        }

        if( !checkStorageSize(size) ){
            return -1;
        }
        try {
            stream.Write(data, offset, size);
        } catch (Exception e) {
            Debug.LogError("FileWrite: " + e.ToString());
            if( throwException ){ throw e; }
            return -1;
        }
        return size; 
    }
    /// <summary>
    /// The callback runs when the read finishes. The returned bool only says whether BeginRead gave
    /// back a result.
    /// </summary>
    public bool beginread(byte[] data, int offset, int size, AsyncCallback callBack, object stateObject, bool throwException = true){
        try {
            if( null == stream ){
                stream = file.OpenRead();
            }
            async = stream.BeginRead(data, offset, size, callBack, stateObject);
            return null != async;
        } catch (Exception e) {
            Debug.LogError("beginread: " + e.ToString());
            if( throwException ){ throw e; }
        }
        return false;
    }
    /// <summary>
    /// Returns the requested size as soon as the write is queued, not a count of bytes written. A
    /// size of 0 means all of data.
    /// </summary>
    public int beginwrite(byte[] data, int offset, int size, AsyncCallback callBack, object stateObject, bool throwException = true){
        try {
            if( null == stream ){
                stream = file.OpenWrite();
            }
            if( 0 == size ){
                size = data.Length;
            }
            stream.BeginWrite(data, offset, size, callBack, stateObject);
            return size;
        } catch (Exception e) {
            Debug.LogError("beginwrite: " + e.ToString());
            if( throwException ){ throw e; }
        }
        return -1;
    }

    /// <summary>
    /// Does not close an open stream; closeRemove closes it first.
    /// </summary>
    public bool remove(){
        if( null == file ){
            return false;
        }
        bool result = true;
        Debug.Log("FileHandle: remove file - " + path);
        try {
            file.Delete();
        } catch (Exception e) {
            Debug.LogError("FileHandle: " + e.ToString());
            result = false;
        }
        return result;
    }

    public bool closeRemove(){
        if( null != stream ){
            stream.Close();
        }
        stream = null;
        bool result = remove();
        file = null;
        return result;
    }

    /// <summary>
    /// Truncates the file at the current position: after writing 100 bytes from position 0 into a
    /// 500-byte file, the file becomes 100 bytes.
    /// </summary>
    public bool endOfFile(){
        if( null == stream ){
            return false;
        }
        long pos = stream.Position;
        try {
            stream.SetLength(pos);
        } catch (Exception e) {
            setError(FileError.cannot_EOF_e);
            Debug.LogError("FileHandle: " + e.ToString());
            return false;
        }
        return true;
    }

    /// <summary>
    /// When no stream is open, write opens one with OpenWrite, which starts at position 0 without
    /// truncating; endOfFile cuts off any older tail.
    /// </summary>
    public bool serialize(object obj){
        if( !file.Exists ){
            create();
        }
        using (MemoryStream ms = new MemoryStream()) {
            BinaryFormatter bf = new BinaryFormatter ();
            bf.Serialize (ms, obj);
            byte[] dataBytes = ms.ToArray();
            PackUtility.cryptXOR(dataBytes, 0, dataBytes.Length, cryptBaseValue);
            write(dataBytes, 0, 0);
        }
        return true;
    }
    /// <summary>
    /// Reads from the current stream position to a buffer the size of the whole stream. The same
    /// cryptXOR call as in serialize is applied before BinaryFormatter decodes the bytes.
    /// </summary>
    public object deserialize(){
        if( !file.Exists ){
            return null;
        }
        byte[] dataBytes = read(0, 0);
        if( null == dataBytes ){
            return null;
        }
        PackUtility.cryptXOR(dataBytes, 0, dataBytes.Length, cryptBaseValue);
        object outObj;
        using (MemoryStream ms = new MemoryStream(dataBytes)) {
            BinaryFormatter bf = new BinaryFormatter ();
            outObj = bf.Deserialize(ms);
        }
        return outObj;
    }

    /// <summary>
    /// Returns -1 when no stream is open. The int parameter and the int cast limit positions to the
    /// int range.
    /// </summary>
    public int seek(int position){
        if( null == stream ){
            return -1;
        }
        stream.Position = position;
        return (int)stream.Position;
    }

    /// <summary>
    /// Only growth is counted. For a 1000-byte file and a size of 3000, delta is 2000 + 65536 =
    /// 67536, and the directory must have at least that much free. A size of Filesize or less
    /// returns true without asking PluginInterface.
    /// </summary>
    public bool checkStorageSize(int size){
        long delta = size - Filesize;
        if( delta > 0 ){
            delta += STORAGE_MARGIN_SIZE;
            ulong free = PluginInterface.GetStorageFreeSpace(System.IO.Path.GetDirectoryName(file.FullName));
            if( free < (ulong)delta ){
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// When MoveTo fails, the error is logged and false is returned instead of throwing.
    /// </summary>
    public bool rename(string fileName){
        bool result = true;
        Debug.Log("FileHandle: rename file - " + path);
        try {
            file.MoveTo(fileName);
        } catch (Exception e) {
            Debug.LogError("FileHandle: " + e.ToString());
            result = false;
        }
        return result;
    }

    public string getFullName(){
        return file.FullName;
    }

    // Query
	public int Filesize{
		get{
            if( !file.Exists ){
                return 0;
            }
            return (int)file.Length;
        }
	}
    public bool Exists{
        get{
            return file.Exists;
        }
    }

    public FileStream Stream{
        get{
            return stream;
        }
    }

	public FileStatus Status{
        get{
            return status;
        }
        private set{
			status = value;
		}
    }
    public FileError Error{
        get{
            return error;
        }
        private set{
			error = value;
		}
    }

    /// <summary>
    /// Always returns true.
    /// </summary>
    public bool proceed(){
        return true;
    }
    /// <summary>
    /// Returns true when no beginread has been issued.
    /// </summary>
    public bool isComplete(){
        if( null == async ){
            return true;
        }
        return async.IsCompleted;
    }
    /// <summary>
    /// Error codes are only set together with error_e status here, so the two stay in step.
    /// </summary>
    private void setError(FileError err){
		status = FileStatus.error_e;
        error = err;
	}

}
