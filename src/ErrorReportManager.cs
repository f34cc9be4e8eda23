/*
 * Forwards error-report file actions to the FileManager singleton, which checkInstance fetches
 * once on first use.
 */
using UnityEngine;

public class ErrorReportManager : Singleton<ErrorReportManager>, SingletonInterface {
    FileManager _fileManager;

    protected void checkInstance(){
        if( null != _fileManager ){
            return;
        }
        _fileManager = Singleton<FileManager>.GetInstance();
    }

    /// <summary>
    /// The approval file is made before the pending report is removed.
    /// </summary>
    public void ApprovalErrorReportFile(){
        checkInstance();
        _fileManager.MakeApprovalErrorReportFile();
        _fileManager.RemoveErrorReportFile();
    }
    public void RemoveErrorReportFile(){
        checkInstance();
        _fileManager.RemoveApprovalErrorReportFile();
        _fileManager.RemoveErrorReportFile();
    }


	protected void CleanupException(){
		checkInstance();
        _fileManager.RemoveErrorReportFile();
	}
	private bool _startCleanupException = false;
	/// <summary>
	/// Does nothing until StartCleanupException is called, and again after StopCleanupException, so
	/// callers may invoke it on every pass.
	/// </summary>
	public void AutoCleanupException(){
		if( !_startCleanupException ){ return; }
		CleanupException();
	}
	public void StartCleanupException(){
        _startCleanupException = true;
    }
	public void StopCleanupException(){
        _startCleanupException = false;
    }


}
