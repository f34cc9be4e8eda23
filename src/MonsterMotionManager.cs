/*
 * Loads motion resources per skeleton through AssetBundleManager and caches the clip arrays built
 * from them. LoadingMotion adds a resource to the list; once CheckLoadedMotion reports every
 * resource complete, GetSkeletonAnimClip builds clips from the first resource for that skeleton
 * and caches them by skeleton. Several resources may share one skeleton, so releasing one clears
 * the cache only when no other resource for it is left. Update removes null entries on every call.
 */
using UnityEngine;
using System.Collections.Generic;

public class MonsterMotionManager : Singleton<MonsterMotionManager>, SingletonInterface
{
	#region PRIVATE MEMBERS
	private List<MotionResource> 						_mMngMotionRes;
	/// <summary>
	/// Filled on demand by GetSkeletonAnimClip; a cached entry is reused without calling
	/// createObject again.
	/// </summary>
	private Dictionary<MonsterModelData.Skeleton, AnimationClip[][]>	_mClipList = new Dictionary<MonsterModelData.Skeleton, AnimationClip[][]>();
	#endregion

	#region PUBLIC METHODS
	public MonsterMotionManager()
	{
		_mMngMotionRes 			= new List<MotionResource>();
	}
	
	// Awake
	public override void Awake()
	{
	}
		
	// Update
	public override void Update()
	{
	    Clean();
	}
	
	// 破棄
	public override void Destruct()
	{
		ReleaseResource();
	}
	
	// 取得
	public AnimationClip [][] GetSkeletonAnimClip(MonsterModelData.Skeleton sklID)
	{
		// Only the first resource matching the skeleton is checked; if it is in an error state,
		// null is returned and the cache is not touched.
		foreach(MotionResource motionRes in _mMngMotionRes)
		{
			if(motionRes.SkelId == sklID)
			{
				if(motionRes.Error != AssetBundleResource.LoaderError.None_e)
				{
					Debug.LogError("Motion Loading Error:" + motionRes.UniqueId + ", " + motionRes.Error);
					return null;
				}
				else
				{
					if(_mClipList.ContainsKey(sklID))
					{
						Debug.Log("Motion Used Cache");
						return _mClipList[sklID];
					}
					else
					{
						// createObject runs only on a cache miss; a null result is not cached, so
						// the next call tries again.
						AnimationClip[][] clips = motionRes.createObject ();
						if(clips == null)
						{
							Debug.LogError("Motion Create is null");
							return null;
						}
						else
						{
							_mClipList.Add(sklID, clips);
							return clips;
						}
					}
				}
			}
		}
		Debug.LogError ("Motion Loading Error Not Found [ sklID:{0} ]",sklID.ToString());
		return null;
	}
	
	// ロード処理
	public void LoadingMotion(MonsterModelData.Skeleton sklID)
	{
		// No check for an existing entry is made, so loading the same skeleton twice adds two
		// resources, and each one needs its own release.
		_mMngMotionRes.Add (SingletonGO<AssetBundleManager>.GetInstance().loadMotionResource(sklID));
	}
	
	// 指定したリソース群を開放する
	public void ReleaseResource(MonsterModelData.Skeleton sklID)
	{
		AssetBundleManager assetBundleManager = SingletonGO<AssetBundleManager>.GetInstance();
		MotionResource releaseRes = null;
		// Searches from the end and releases only the first match it finds, which is the most
		// recently added resource for that skeleton.
		for( int i=_mMngMotionRes.Count -1 ; 0<=i ; i-- )
		{
			if( _mMngMotionRes[i] != null && _mMngMotionRes[i].SkelId == sklID)
			{
				releaseRes = _mMngMotionRes[i];
				_mMngMotionRes.Remove(releaseRes);
				assetBundleManager.releaseAssetBundle ( releaseRes );
				releaseRes = null;
				break;
			}
		}
		
		// The cached clips are kept while any resource for that skeleton remains; for example,
		// after two loads and one release the cache is still there.
		foreach(MotionResource motionRes in _mMngMotionRes)
		{
			if(motionRes.SkelId == sklID)
			{
				return;
			}
		}
		
		_mClipList.Remove(sklID);
	}
	
	// 開放処理
	public void ReleaseResource()
	{
		AssetBundleManager assetBundleManager = SingletonGO<AssetBundleManager>.GetInstance();
		if(_mMngMotionRes.Count != 0 && assetBundleManager != null)
		{
			for( int i=_mMngMotionRes.Count -1 ; 0<=i ; i-- )
			{
				if( _mMngMotionRes[i] != null)
				{
					assetBundleManager.releaseAssetBundle ( _mMngMotionRes[i] );
				}
			}
		}
		// The list and the cache are cleared even when the AssetBundleManager instance is null.
		_mMngMotionRes.Clear();
		_mClipList.Clear();
	}
	
	// 確保済か調べる
	private bool CheckLoadList(MonsterModelData.Skeleton sklID)
	{
		foreach(MotionResource motionRes in _mMngMotionRes)
		{
			if(motionRes.SkelId == sklID)
			{
				return true;	
			}
		}
		return false;
	}
	#endregion

	#region CALLBACKS AND REACTIONS TO UNITY EVENTS

    private void Clean()
    {
        int GameObjCnt 								= _mMngMotionRes.Count;
        List<MonsterModelData.Skeleton> 		deleteKeyList	= new List<MonsterModelData.Skeleton>();

        // Iterating backwards lets RemoveAt run without shifting indices that have not been
        // visited yet.
        for (int i = GameObjCnt - 1; 0 <= i; i--)
        {
            if (_mMngMotionRes[i] == null)
            {
				Debug.Log ("Mot Destroy: " +i);
                _mMngMotionRes.RemoveAt(i);
            }
        }
        
		foreach(KeyValuePair<MonsterModelData.Skeleton, AnimationClip[][]> clip in _mClipList)
		{
			if(clip.Value == null)
			{
				deleteKeyList.Add(clip.Key);
			}
		}
		
		// Keys are gathered first because removing from a Dictionary while enumerating it throws.
		foreach(MonsterModelData.Skeleton skelID in deleteKeyList)
		{
			_mClipList.Remove(skelID);
		}
    }
    
	public bool CheckLoadedMotion()
	{
		// Returns true for an empty list, and false as soon as any resource is not yet complete.
		foreach(MotionResource motionRes in _mMngMotionRes)
		{
			if(!motionRes.isComplete)
			{
				return false;
			}
		}
		return true;
	}
	#endregion
}
