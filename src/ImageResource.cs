/*
 * Loads an image bundle and exposes its main asset as a Texture2D through ImageTex, unloading the
 * bundle and its loaded objects on destroy.
 */
using UnityEngine;

public class ImageResource : AssetBundleResource
{
	private	string		imageId;
	private	Texture2D	imageTex = null;

	public ImageResource()
	{
	}
	// 画像IDを取得する
	public string ImageId
	{
		get { return imageId; }
		set { imageId = value; }
	}

	// 画像テクスチャを取得する
	public Texture2D ImageTex
	{
		get { return imageTex; }
	}

	// ロード完了処理
	override protected void loadComplete()
	{
		initialize();
	}
	// デストロイ時処理
	override protected void destroy()
	{
		imageTex = null;
		
		unloadAsset(true);
	}
	/**
	 * 初期化
	 */
	private void initialize()
	{
		if(null == imageTex)
		{
			imageTex = loadMainAsset() as Texture2D;
		}

		// Logs when the main asset is absent or not a Texture2D, including after a failed
		// creation, since loadComplete runs then too.
		if(null == imageTex)
		{
			Debug.LogError(string.Format("Icon:{0} state:{1} error:{2}", imageId, State, Error));
		}
	}
}
