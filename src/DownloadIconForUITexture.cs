/*
 * Loads an icon through the AssetBundleManager singleton and shows it on a UITexture. entryIcon
 * records the group, id and optional wait, hides the texture and calls Update at once. Update then
 * polls each frame until the resource completes, assigns its texture and sets visibility from
 * IsDraw. releaseIcon hands the resource back to the manager and resets the state; OnDestroy
 * destroys the UITexture and then releases.
 */
using UnityEngine;

public class DownloadIconForUITexture : InitializedObjectBase
{
	/// <summary>
	/// 指定したIDのデータが存在しなかった場合のダウンロードに失敗した時に表示されるアイコン
	/// サーバー側に用意しているテクスチャを直接指定している
	/// </summary>
	public const uint questionIconId = 9999U;

	public enum LoadState
	{
		empty_e = 0,
		loading_e,
		complete_e,
	}

	public LoadState State
	{
		get { return loadState; }
	}

	private bool						isChanged = false;
	private int							waitCount = 0;

	private bool isDraw = true;

	public	LoadState					loadState = LoadState.empty_e;
	public 	uint     					iconId;
	public	Resource.Icon.Group			iconGroup;
	public	IconResource  				iconRes;

	// --------------------------------------------------------
	/// <summary>
	/// UITextureを返します。他のGameObjectに復元させる場合、UITextureを使用した方がいい時もあったため用意しました
	/// </summary>
	// --------------------------------------------------------
	public UITexture uiTexture { get { return iconUITexture; } }

	public UITexture iconUITexture;

	// --------------------------------------------------------
	/// <summary>
	/// シューティングバトルなどの一時的に、下のアイコンの描画を切りたい時に使用
	/// </summary>
	/// <value><c>true</c> if this instance is draw; otherwise, <c>false</c>.</value>
	// --------------------------------------------------------
	public bool IsDraw 
	{
		get { return isDraw; }
		set { isDraw = value; }
	}

	public bool IsComplete
	{
		get { return iconRes != null ?  iconRes.isComplete : false;     }
	}

	public bool IsLoading
	{
		get { return loadState == LoadState.loading_e; }
	}

	public void entryIcon( Resource.Icon.Group group, uint id, int wait = 0 )
	{
		iconId = id;
		iconGroup = group;
		// wait is a number of frames Update may skip while the manager does not yet contain the
		// icon; with wait 3, it loads at the latest on the fourth poll.
		waitCount = wait;
		isChanged = true;

		loadState = LoadState.loading_e;
		
		if(iconUITexture == null)
		{
			iconUITexture = GetComponent<UITexture>();
		}
		//利用するシェーダーを変更
		iconUITexture.shader = Shader.Find("Mobile/solmelix/UI/Texture Transparent");
		//アイコンの読み終えが完了したのち、画像を再表示
		iconUITexture.enabled = false;
		
		Update ();
	}

	public void entryIcon( Resource.Icon.Group group, int id, int wait = 0 )
	{
		// Negative ids are logged and become 0, and Update never loads id 0.
		if( id < 0 ) {
			Debug.LogError(string.Format("entryIcon: id is negative [ {0} ] convert to 0",id));
			id = 0;
		}
		entryIcon( group, (uint)id, wait );
	}

	public void releaseIcon()
	{
		if( iconRes != null )
		{
			SingletonGO<AssetBundleManager>.GetInstance().releaseAssetBundle( iconRes );
		}
		
		iconId = 0;
		iconRes = null;

		loadState = LoadState.empty_e;
	}

	protected override void InitializeObject()
	{
		iconUITexture = GetComponent<UITexture>();
	}

	void Update()
	{
		uint newIconId = iconId;
		
		// isChanged stays true until a texture is assigned, so Update keeps polling every frame
		// until then.
		if( !isChanged ) { return; }
		
		if( iconRes == null )
		{
			if( iconId == 0 ) { return; }

			if( 0 < waitCount )
			{
				if( !SingletonGO<AssetBundleManager>.GetInstance().IsContainsIcon( iconGroup, newIconId ) )
				{
					waitCount--;
					return;
				}
			}
			iconRes = SingletonGO<AssetBundleManager>.GetInstance().loadIconResource( iconGroup, newIconId );
		}
		
		if( iconRes.isComplete == false )
		{
			return;
		}
		
		// If the resource's id differs from the requested one, it is released. releaseIcon zeroes
		// iconId, so the id is restored from newIconId and the next frame loads it again.
		if( iconRes.IconId != iconId )
		{
			releaseIcon();
			iconId = newIconId;
			return;
		}
		else
		{
			if( ( iconRes.Error != AssetBundleResource.LoaderError.None_e ) )
			{
				Debug.LogError( string.Format("Avatar: icon load error [ id:{0}, error:{1} ]", iconRes.IconId, iconRes.Error.ToString() ) ); 
				// After an error the state is empty_e and iconId is 0, so later Update calls
				// return early.
				releaseIcon();
				return;
			}
			if( iconUITexture != null )
			{
				iconUITexture.mainTexture = iconRes.iconTex;
				iconUITexture.enabled = isDraw ;
				isChanged = false;
			}
		}
		// Also reached when there is no UITexture to fill; isChanged then stays true and this path
		// repeats each frame.
		loadState = LoadState.complete_e;
	}
	
	void OnDestroy ()
	{
		if(iconUITexture != null) {
			UnityEngine.Object.Destroy(iconUITexture);
		}
		releaseIcon();
	}

	public bool validIconRes()
	{
		return null != iconRes;
	}
}
