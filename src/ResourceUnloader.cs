/*
 * Runs Resources.UnloadUnusedAssets in a coroutine and tracks it as Idle_e, Exec_e, then
 * Complete_e, so ResourceManager can start an unload and poll for its end.
 */
using UnityEngine;
using System.Collections;

using System.Runtime.InteropServices;				// StructLayout

/**
 * ResourcesUnloadUnusedAssets処理を１フレーム待って実行する(非同期実行)
 **/
public class ResourceUnloader : MonoBehaviour
{
	public enum UnloadState
	{
		Idle_e,
		Exec_e,
		Complete_e
	}

	UnloadState state;

	public void UnloadAssets()
	{
		// A call while an unload runs is ignored.
		if( state != UnloadState.Exec_e )
		{
			StartCoroutine( execUnload() );
			state = UnloadState.Exec_e;
		}
	}

	IEnumerator execUnload()
	{
		AsyncOperation ao;

		ao = Resources.UnloadUnusedAssets();
		// 処理終了まで待つ
		yield return ao;

		state = UnloadState.Complete_e;
	}

	public bool isExecUnload(){
		return UnloadState.Exec_e == state;
	}

	public UnloadState State{
		get{
			return state;
		}
	}
}
