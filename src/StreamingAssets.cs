/*
 * Overrides the load so that a bundle file found by openStm under the name plus .assetBundle is
 * read and created here; when it is absent, the base load runs in its place. The read, slot wait,
 * CreateFromMemory, loadComplete and delegate steps keep the same order and shared slot counter as
 * AssetBundleResource.execLoad.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Security;
using System.Security.Cryptography;
using System.IO;


// ストリーミングアセット
public class StreamingAssets : AssetBundleResource
{
	public StreamingAssets()
	{

	}

	// ファイル読み込み
	override protected IEnumerator execLoad(string filename, bool isAsync = false)
	{
		FileHandle file = null;
		byte[] data = null;

		// ファイル名保存
		_filename = filename;

		// On this path the delegate and the completion log always get the suffixed name.
		filename += ".assetBundle";

		file = FileManager.GetInstance().openStm(filename);

		_offset = 0;
		_size = 0;

		if(null == file || false == file.Exists)
		{	// ストリーミングアセットから読み込めなかったので、通常の方法で読み込む
			// The handle is closed before falling back, and the unsuffixed _filename is passed so
			// base adds its own suffix or uses the pack file.
			if(null != file) { file.close(); }
			IEnumerator baseProc = base.execLoad(_filename, isAsync);
			// Pumping the base enumerator re-yields each of its values, including the bundle
			// request, so Unity still waits on them frame by frame.
			while(baseProc.MoveNext())
			{
				yield return baseProc.Current;
			}
			// One extra false is yielded after the base load has finished.
			yield return false;
			yield break;
		}

		Debug.LogWarning("{0} load from StreamingAssets", filename);

		// 以下は親クラスからのコピー
		if(isAsync)
		{	// 非同期読み込み
			// 渡し情報の作成
			var stateObject	= new AsyncState();
			stateObject.data	= new byte[4096];
			stateObject.handle	= file;
			stateObject.memoryStream = new MemoryStream();

			// Same chunked read as the base: the callback appends each 4096-byte chunk and sets
			// isNext, or closes the handle and sets isFinished.
			if(file.beginread(stateObject.data, _offset, (int)stateObject.data.Length, new AsyncCallback(loadAsyncCallback), stateObject, true) == false)
			{	// 読み込み開始失敗
				_state	= LoaderState.Error_e;
				_error	= LoaderError.ReadError_e;
				yield return false;
				yield break;
			}

			while(!stateObject.isFinished)
			{
				if(stateObject.isNext)
				{	// 次を読み込む
					stateObject.isNext = false;
					stateObject.handle.Stream.BeginRead(stateObject.data, 0, stateObject.data.Length, 
						new System.AsyncCallback(loadAsyncCallback), (object)stateObject);
				}
				yield return null;
			}
			data = stateObject.memoryStream.ToArray();

		}
		else
		{	// 同期読み込み
			// すべて読み込み
			data = file.read(_offset, _size, true);
			
			if(null == data)
			{	// エラー処理 ファイルの読み込みに失敗
				_state	= LoaderState.Error_e;
				_error	= LoaderError.ReadError_e;
				yield return false;
				yield break;
			}
		}

		// アセット作成
		do
		{
			// Waits at least one frame, then one frame per retry until a slot under the shared
			// limit is free.
			yield return null;
		}
		while(!getSemaphore());
		_state = LoaderState.Exec_e;
		_req = AssetBundle.CreateFromMemory(data);
		
		if(_req == null)
		{	// アセット作成に失敗
			_state	= LoaderState.Error_e;
			_error	= LoaderError.CannotCreate_e;
			data = null;
			// The slot is released on this exit too so waiting loads can proceed.
			releaseSemaphore();
			yield return false;
			yield break;
		}
		
		yield return _req;
		
		_bundle = _req.assetBundle;
		data = null;
		_req = null;
		releaseSemaphore();
		
		// 完了
		if(_bundle == null)
		{	// アセットを正常に取得できなかった
			_state	= LoaderState.Error_e;
			_error	= LoaderError.CannotCreate_e;
		}
		else
		{	// 正常にアセットの作成に成功
			_state = LoaderState.Complete_e;
			_error = LoaderError.None_e;
		}
		
		// 派生クラスでロード完了時の追加処理
		loadComplete();
		// loadComplete and the delegate run on success and on creation failure; the read failures
		// above end before them.
		if(null != _delegate)
		{	// ロード完了時に関数を呼ぶ
			_delegate(this, filename, _error);
		}

		
		if(Debug.isDebugBuild)
		{
			Debug.Log(string.Format("{0} load complete [ error : {1} ]", filename, _error.ToString()));
		}
	}
}
