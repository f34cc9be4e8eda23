/*
 * Holds a single icon texture: after the bundle loads, its main asset is cast to Texture2D into
 * iconTex. On destroy, the texture reference is dropped and the bundle is unloaded together with
 * its loaded objects. IconId and IconGroup are plain values set by callers, used here only in the
 * error log.
 */
using UnityEngine;

// アイコンリソース基底クラス
public sealed class IconResource : AssetBundleResource
{
	public const int IconWidth	= 96;		// アイコンの横幅
	public const int IconHeight	= 96;		// アイコンの高さ
	private uint						iconId;				// アイコンのID
	private Resource.Icon.Group			iconGroup;			// アイコンをグループを表します
	public Texture2D					iconTex = null;		// アイコンテクスチャ
	
	public IconResource()
	{
	}
	// 非常駐リソースとして処理するかどうか
	public override bool IsStationary
	{
		// Always returns true.
		get { bool result = false; result = true; return result; }
	}
	
	// アイコンIDを取得する
	public uint IconId
	{
		get { return iconId; }
		set { iconId = value; }
	}
	// アイコングループを取得する
	public Resource.Icon.Group IconGroup
	{
		get { return iconGroup; }
		set { iconGroup = value; }
	}
	// ロード完了処理
	override protected void loadComplete()
	{
		initialize();
	}
	// デストロイ時処理
	override protected void destroy()
	{
		iconTex = null;
		
		// true also destroys the texture taken from the bundle; cleanup in OnDestroy then finds no
		// bundle.
		unloadAsset(true);
	}
	/**
	 * アイコン初期化
	 */
	private void initialize()
	{
		if(null == iconTex)
		{
			iconTex = loadMainAsset() as Texture2D;
			if(null == iconTex)
			{
				Debug.LogError(string.Format("Icon:{0} state:{1} error:{2}", iconId, State, Error));
			}
		}
	}
}
