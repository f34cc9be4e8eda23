using System.Collections.Generic;

/// <summary>
/// Callbacks for a download run: start with the file list, each file finishing with an error flag,
/// progress per file, and the end with the processed list.
/// </summary>
public interface IDownloadNotification
{
    /// <summary>
    /// ダウンロード開始通知
    /// </summary>
    /// <param name="filelist">ファイルリスト</param>
    bool notificationStartDownload( List<DownloadFileData> filelist );
    /// <summary>
    /// ダウンロード完了
    /// </summary>
    /// <param name="filedata">ダウンロードしたファイル情報</param>
    /// <param name="error">true if エラー</param>
    bool notificationCompleteDownload( DownloadFileData filedata, bool error);
    /// <summary>
    /// ダウンロード処理終了
    /// </summary>
    /// <param name="filelist">処理したファイルリスト</param>
    bool notificationComplete( List<DownloadFileData> filelist );
    /// <summary>
    /// 進捗
    /// </summary>
    /// <param name="filedata">ダウンロード中のファイル情報</param>
    /// <param name="current">ファイル進捗</param>
    bool notificationProgress( DownloadFileData filedata, int current );
}
