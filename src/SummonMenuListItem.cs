/*
 * Draws one gacha button row with title, cost and count labels, switching between a normal look
 * and a rare or ticket look. AwakeItem finds the widgets, hides the rare background and the price
 * icon, and fetches the root ImageButton and BoxCollider. ChangeNormal, ChangeRare and
 * ChangeTicket each show one background and show or hide the price icon. Each then points the
 * button at that background's normal, pressed and disabled sprites through SetButtonSprites.
 */
using UnityEngine;

// ガチャリストアイテム (ガチャ共通)
public class SummonMenuListItem : ListViewItem
{
	public const int	cellWidth	= 528;
	public const int	cellHeight	= 103;
	/// <summary>
	/// Each look uses its 00 image for normal and disabled and its 01 image for pressed.
	/// </summary>
	private const string nn_sprite = "button_blue_big00.psd";
	private const string np_sprite = "button_blue_big01.psd";
	private const string nd_sprite = "button_blue_big00.psd";
	private const string rn_sprite = "button_gacha_big00.psd";
	private const string rp_sprite = "button_gacha_big01.psd";
	private const string rd_sprite = "button_gacha_big00.psd";

	private UISprite buttonNormal;
	private UISprite buttonRare;
	private UILabel  titleLabel;
	private UILabel  costLabel;
	private UILabel  countLabel;
	private UISprite crystalSpr;

	private ImageButton gachaButton;
	
	private GachaList.Info	gachaInfo;
	
	//-----------------------------------------------------
	public SummonMenuListItem() {
	}
	
	// インターフェース合わせるために残しました
	[System.Obsolete( "deprecated", false )]
	public static void LoadAtlas()
	{
	}
	
	//-----------------------------------------------------
	protected override void AwakeItem()
	{
		var panel = gameObject.GetComponent<UIPanel>();
		if( null != panel ) {
			// Removing the row's own UIPanel makes its widgets belong to the enclosing list panel.
			GameObject.Destroy(panel);
		}
		
		buttonNormal = findComponent<UISprite>("gacha_point/Background");
		buttonRare = findComponent<UISprite>("gacha_rare/Background");
		// The row starts with the normal look's parts visible. The rare background and price icon
		// are shown only by the Change methods.
		if (buttonRare != null)
		{
			VersionUtility.SetActive(buttonRare.gameObject, false);
		}
		titleLabel = findComponent<UILabel>("string");
		costLabel = findComponent<UILabel>("price");
		countLabel = findComponent<UILabel>("count");
		crystalSpr = findComponent<UISprite>("icon_price");
		if (crystalSpr != null)
		{
			VersionUtility.SetActive(crystalSpr.gameObject, false);
		}
		gachaButton = gameObject.GetComponent<ImageButton>();
		if (gachaButton == null)
		{
			Debug.Log("***************null");
		}
		// The root must carry a BoxCollider. UIDragPanelContents on it lets drags that start on
		// the row scroll the list.
		box = gameObject.GetComponent<BoxCollider>();
		box.gameObject.AddComponent<UIDragPanelContents>();
	}
	
	//-----------------------------------------------------
	protected override void DestroyItem()
	{
	}

	//-----------------------------------------------------
	public string Title {
		get{ return titleLabel.text; }
		set{ titleLabel.text = value; }
	}
	
	//-----------------------------------------------------
	public string Cost {
		get{ return costLabel.text; }
		set{ costLabel.text = value; }
	}
	
	//-----------------------------------------------------
	public string Count {
		get{ return countLabel.text; }
		set{ countLabel.text = value; }
	}
	
	//-----------------------------------------------------
	public GachaList.Info GachaInfo {
		get{ return gachaInfo; }
		set{ gachaInfo = value; }
	}
	
	//-----------------------------------------------------
	public override UIWidget VisibleWidget {
		get{ return crystalSpr; }
	}
	
	//-----------------------------------------------------
	public void ChangeNormal() {
		if (buttonNormal != null)
		{
			VersionUtility.SetActive(buttonNormal.gameObject, true);
		}
		if (buttonRare != null)
		{
			VersionUtility.SetActive(buttonRare.gameObject, false);
		}
		if (crystalSpr != null)
		{
			VersionUtility.SetActive(crystalSpr.gameObject, false);
		}
		SetButtonSprites(buttonNormal,
		                 nn_sprite,
		                 np_sprite,
		                 nd_sprite);
		// Cost and count labels move to the same spot here; ChangeRare and ChangeTicket do not
		// move them back.
		costLabel.transform.localPosition = new Vector3(-37, -18, -18);
		countLabel.transform.localPosition = new Vector3(-37, -18, -18);
	}
	//-----------------------------------------------------
	public void ChangeRare() {
		if (buttonNormal != null)
		{
			VersionUtility.SetActive(buttonNormal.gameObject, false);
		}
		if (buttonRare != null)
		{
			VersionUtility.SetActive(buttonRare.gameObject, true);
		}
		if (crystalSpr != null)
		{
			VersionUtility.SetActive(crystalSpr.gameObject, true);
		}
		SetButtonSprites(buttonRare,
		                 rn_sprite,
		                 rp_sprite,
		                 rd_sprite);
	}
	
	//-----------------------------------------------------
	public void ChangeTicket() {
		// Shares the rare background and sprites with ChangeRare and differs only in hiding the
		// price icon.
		if (buttonNormal != null)
		{
			VersionUtility.SetActive(buttonNormal.gameObject, false);
		}
		if (buttonRare != null)
		{
			VersionUtility.SetActive(buttonRare.gameObject, true);
		}
		if (crystalSpr != null)
		{
			VersionUtility.SetActive(crystalSpr.gameObject, false);
		}
		SetButtonSprites(buttonRare,
		                 rn_sprite,
		                 rp_sprite,
		                 rd_sprite);
	}
	
	//-----------------------------------------------------
	private void SetButtonSprites( UISprite s, string normal, string press, string disable ) {
		
		// gachaButton must have been found in AwakeItem, since every Change method ends here.
		gachaButton.target			= s;
		gachaButton.normalSprite	= normal;
		gachaButton.pressedSprite	= press;
		gachaButton.disableSprite	= disable;
	}
}
