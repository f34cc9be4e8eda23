/*
 * Keeps a list of monster model resources that are requested from the AssetBundleManager and
 * handed out to callers as model objects or unique motion clips. LoadingModel registers a
 * resource, CheckLoadedMonster and GetLoadedModelId report load progress, and GetModelObject and
 * CreateUniqueMotion then look resources up by their exact ID string. Each frame Update drops null
 * entries from the list, and the ReleaseResource overloads give resources back to the bundle
 * manager. Destruct releases all of them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class MonsterObjectManager : Singleton<MonsterObjectManager>, SingletonInterface
{
	/// <summary>
	/// Filled only by LoadingModel. Entries can repeat, because adding does no duplicate check.
	/// </summary>
	List<MonsterResource> _mMngMonsterRes = new List<MonsterResource>();

	public MonsterObjectManager() : base()
	{
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public override void Awake()
	{
	}



	/// <summary>
	/// 毎フレーム
	/// </summary>
	public override void Update()
	{
		this.Clean();
	}

	/// <summary>
	/// 破棄
	/// </summary>
	public override void Destruct()
	{
		this.ReleaseResource();
	}

	/// <summary>
	/// モデルアセットを取得する。
	/// </summary>
	/// <param name="idstr">モンスターモデルID</param>
	/// <returns>モデルアセット本体</returns>
	public GameObject GetModelObject( string idstr) {
		// Returns the dummy model for an unparsable ID or a failed load, and null when the ID was
		// never registered or the object could not be created.
		uint _modelID = 0;

		_modelID = CreateModelID(idstr);

		if( _modelID == 0 ) {
			return this.CreateGhost();
		}

		foreach (MonsterResource mons in _mMngMonsterRes)
		{
			// Matches the exact string, not the numeric ID, so "MDL_1" does not find an entry
			// registered as "mdl_1".
			if (mons.UniqueId.Equals(idstr))
			{
				if (mons.Error != AssetBundleResource.LoaderError.None_e)
				{
					//error
					return this.CreateGhost();
				}

				GameObject retObj = null;
				retObj = mons.createObject();
				if( retObj == null ) {
					return null;
				}else{
					return retObj;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// 固有モーションをロードしてAnimationClip[]を返す。
	/// </summary>
	public AnimationClip[][] CreateUniqueMotion(string idstr, MonsterModelData.Skeleton sklID)
	{
		MonsterResource mons = this.GetMonsterResource(idstr);
		if (mons != null)
		{
			return mons.loadUniqueMotion( sklID );
		}

		return null;
	}

	/// <summary>
	/// ロードする
	/// </summary>
	/// <param name="idstr">モデルのID</param>
	public void LoadingModel( string idstr)
	{
		uint _modelID = 0;

		_modelID = CreateModelID(idstr);
		if (_modelID == 0)
		{
			return;
		}

		// Registering the same ID twice adds a second entry. Lookups find the first one, and
		// ReleaseResource(string) removes the last one.
		this._mMngMonsterRes.Add(SingletonGO<AssetBundleManager>.GetInstance().loadMonsterResource(idstr));
	}



	/// <summary>
	/// モデルアセットのリソース解放
	/// </summary>
	public void ReleaseResource( string modelId ) {

		AssetBundleManager bundleMgr = SingletonGO<AssetBundleManager>.GetInstance();

		MonsterResource targetMons = null;

		// Removes only one matching entry; the break keeps Remove from changing the list while the
		// loop is still walking it.
		for (int i = (_mMngMonsterRes.Count - 1); 0 <= i; i--)
		{
			if( _mMngMonsterRes[i] != null && _mMngMonsterRes[i].UniqueId.Equals(modelId) ) {
				targetMons = _mMngMonsterRes[i];
				_mMngMonsterRes.Remove(targetMons);
				bundleMgr.releaseAssetBundle(targetMons);
				targetMons = null;

				break;
			}
		}
	}


	/// <summary>
	/// モデルアセットのリソース解放
	/// </summary>
	public void ReleaseResource()
	{
		AssetBundleManager bundleMgr = SingletonGO<AssetBundleManager>.GetInstance();

		// The list is cleared even when the bundle manager is missing, so those resources are then
		// dropped without being released.
		if ((this._mMngMonsterRes.Count != 0) && (bundleMgr != null))
		{
			for (int i = (_mMngMonsterRes.Count - 1); 0 <= i; i--)
			{
				if (this._mMngMonsterRes[i] != null)
				{
					bundleMgr.releaseAssetBundle(this._mMngMonsterRes[i]);
				}
			}
		}

		_mMngMonsterRes.Clear();
	}


	/// <summary>
	/// モデル読込が完了しているかを返す
	/// </summary>
	/// <returns>完了しているならTRUE</returns>
	public bool CheckLoadedMonster()
	{
		// Returns true for an empty list.
		foreach (MonsterResource mons in this._mMngMonsterRes)
		{
			if (mons.isComplete == false)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// ロードされたモデルIDを取得する
	/// </summary>
	public string[] GetLoadedModelId()
	{
		List<string> ret = new List<string>();

		foreach( MonsterResource mons in _mMngMonsterRes ) {
			if( mons.isComplete == true ) {
				ret.Add(mons.UniqueId);
			}
		}

		return ret.ToArray();

	}

	/// <summary>
	/// 全て消されたモンスターはリストから消す
	/// </summary>
	void Clean()
	{
		int Length = this._mMngMonsterRes.Count;
		for (int i = Length-1; 0 <= i ;i--)
		{
			if (this._mMngMonsterRes[i] == null)
			{
				Debug.Log("Mons Destroy: " + i);
				this._mMngMonsterRes.RemoveAt(i);
			}
		}
	}


	GameObject CreateGhost()
	{
		return Singleton<ResourceManager>.GetInstance().CreateObject("Prefabs/Object/Dummy/", "DummyModel");
	}

	/// <summary>
	/// 特定のモンスター
	/// </summary>
	/// <param name="idstr"></param>
	private MonsterResource GetMonsterResource (string idstr)
	{
		uint _modelID = 0;

		_modelID = CreateModelID(idstr);

		if (_modelID == 0)
		{
			return null;
		}

		foreach (MonsterResource mons in _mMngMonsterRes)
		{
			if (mons.UniqueId.Equals(idstr))
			{
				return mons;
			}
		}
		return null;
	}

	/// <summary>
	/// IDを数値に変換する
	/// </summary>
	/// <param name="idstr"></param>
	public static uint CreateModelID(string idstr)
	{
		if (string.IsNullOrEmpty(idstr))
		{
			return 0;
		}

		string workstr = idstr.ToLower();

		// The prefix may appear anywhere, but the first four characters are always stripped. For
		// example, "MDL_0123" becomes "mdl_0123", then "0123", which parses to 123.
		if (workstr.IndexOf("mdl_") == - 1 )
		{
			Debug.LogWarning(workstr);
			return 0;
		}
		workstr = workstr.Remove(0, 4);

		uint convertID = 0;
		// A parsed value of 0, as from "mdl_0", is returned the same way as a failure, and every
		// caller rejects it.
		if (!uint.TryParse(workstr, out convertID))
		{
			return 0;
		}
		else
		{
			return convertID;
		}
	}
}
