// ダウンロードファイルパック情報

// @name ファイル名(パス名)
// @size 総ファイルサイズ  バイト単位
// @md5  ファイルハッシュ
public struct DownloadFileData {
	/// <summary>
    /// パック情報コンストラクタ
    /// </summary>
	public DownloadFileData(string name, int size, string md5) {
		// The size is an int, so one file cannot exceed int.MaxValue bytes.
		_name = name;
		_size = size;
		_md5  = md5;
	}

    // @name ファイル名(パス名)
    public string _name;
    // @size 総ファイルサイズ、バイト単位
    public int _size;
    // @md5  ファイルハッシュ
    public string _md5;
}
