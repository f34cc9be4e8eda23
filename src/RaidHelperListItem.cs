/*
 * Shows one helper entry in a list: nickname, level, avatar, leader monster and a select button.
 * AwakeItem builds the frames and finds the widgets. It must run before HelperInfo is set, because
 * that setter writes straight into them. Clicks on the avatar or monster frame go to delegates
 * supplied through SelectAvatar and SelectMonster. The select button only toggles its own look
 * through isSelect.
 */
using UnityEngine;

/// <summary>
/// サポーターダイアログ リスト
/// </summary>
public class RaidHelperListItem : ListViewItem
{
	private UISprite baseSpr = null;
	private AvatarFrame avatarFrame = null;	// アバター
	private MonsterFrame monsterFrame = null;	// モンスター
	private UILabel playerName = null; // プレイヤー名
	private UILabel rank = null;
	private UISprite buttonBG = null;     	// 選択中、選択ボタンを判別するのに使用
	private UILocalize buttonText = null; 	// 選択中、選択ボタンを判別するのに使用
	private ImageButton selectButton = null;	// 選択ボタン
	private HelperData.Info hInfo = null;	    // サポーター情報はここに入る
	
	private ListViewItem.EventHandler avatarSelDelegate = null;
	private ListViewItem.EventHandler monsterSelDelegate = null;
	
	/// <summary>
	/// Starts true, so the first select-button click shows the red Select2 state and the second
	/// returns to the blue Selected state.
	/// </summary>
	public bool isSelect = true; //選択項目の切り替えをするかのスイッチ

	//=============================================================//
	// public methods
	//=============================================================//
	//-------------------------------------------------------------
	// レイド後サポーター選択画面では選択機能を外す
	public void DisableSelctButton()
	{
		// Hides the select button's two sprites and sets the rank label's local z to -1 while
		// keeping x and y. The click handler and isSelect stay as they were.
		var spr = findComponent<UISprite>("select_button/Background");
		spr.enabled = false;
		spr = findComponent<UISprite>("select_button/string");
		spr.enabled = false;
		rank.transform.localPosition = new Vector3(rank.transform.localPosition.x, rank.transform.localPosition.y, -1);
	}
	//-----------------------------------------------------
	/// <summary>
	/// 開始。
	/// </summary>
	protected override void AwakeItem()
	{
		var gm = Singleton<GUIManager>.GetInstance();
		
		var objTransform = gameObject.transform;
		var childPanel = gameObject.GetComponent<UIPanel>();
		if( null != childPanel ) {
			// Removing the row's own UIPanel makes its widgets belong to the enclosing list panel.
			GameObject.Destroy(childPanel);
		}
		
		createDragObject<ImageButton>();
		baseSpr = findComponent<UISprite>("background");
		playerName = findComponent<UILabel>("name");
		rank = findComponent<UILabel>("rank");
		avatarFrame = gm.CreateAvatarFrame(objTransform, objTransform.Find("avatar"));
		// UIDragPanelContents lets a drag that starts on the frame scroll the list panel.
		avatarFrame.gameObject.AddComponent<UIDragPanelContents>();

		monsterFrame = gm.CreateMonsterFrame<MonsterFrame>(objTransform, objTransform.Find("monster"));
		monsterFrame.gameObject.AddComponent<UIDragPanelContents>();

		buttonBG = findComponent<UISprite>("select_button/Background");
		var parts = gameObject.transform.Find("select_button/string");
		buttonText = parts.gameObject.GetComponent<UILocalize>();
		parts = gameObject.transform.Find("select_button");
		selectButton = parts.gameObject.GetComponent<ImageButton>();
		
		// A collider is only created when none exists. It is sized from the background's local
		// scale and pivot.
		if( null == box )
		{
			var s = baseSpr.transform.localScale;
			createCollision( (int)s.x, (int)s.y, baseSpr.pivot );
		}
		this.createButtonMessage<ImageButton>( gameObject, itemClickDelegate, null );
	}
	//-----------------------------------------------------
	protected override void DestroyItem()
	{
	}
	
	public HelperData.Info HelperInfo
	{
		get{ return hInfo; }
		set{ 
			hInfo = value;
			// value must not be null. Every field is copied at once, with the level turned into
			// text.
			playerName.text = hInfo.nickname;
			rank.text = "" + hInfo.level;
			avatarFrame.AvatarId = hInfo.avatarId;
			monsterFrame.Info = hInfo.leader;
		}
	}
	
	public override UIWidget VisibleWidget {
		get{ return baseSpr; }
	}

	public ListViewItem.EventHandler SelectAvatar {
		get{ return avatarSelDelegate; }
		set{ avatarSelDelegate = value; }
	}
	
	public ListViewItem.EventHandler SelectMonster {
		get{ return monsterSelDelegate; }
		set{ monsterSelDelegate = value; }
	}
	
	/// <summary>
	/// モンスター、アバター　クリック時と選択ボタン
	/// </summary>
	bool itemClickDelegate( UIMessage instance, object obj )
	{
		GameObject go = instance.gameObject;
		bool ret = false;
		
		// Dispatch is by the clicked GameObject's name. A frame whose delegate is unset returns
		// false, and so does the select button.
		switch( go.name )
		{
			case "AvatarFrame":
				if( null != avatarSelDelegate ) {
					ret = avatarSelDelegate(instance, this);
				}
				break;
				
			case "MonsterFrame":
				if( null != monsterSelDelegate ) {
					ret = monsterSelDelegate(instance, this);
				}
				break;
			
			
			
			//サポーターダイアログ　リスト　選択ボタン　クリック時
			case "select_button":
			// All three button sprites are set to the same image, so the pressed look matches the
			// normal one.
			if(isSelect)
			{
				buttonBG.spriteName = "button_red_normal.psd";
				buttonText.key = "Select2";
				buttonText.Localize();
				selectButton.normalSprite = "button_red_normal.psd";
				selectButton.pressedSprite = "button_red_normal.psd";
				selectButton.disableSprite = "button_red_normal.psd";
				isSelect = false;
			}
			else
			{
				buttonBG.spriteName = "button_blue_normal.psd";
				buttonText.key = "Selected";
				buttonText.Localize();
				selectButton.normalSprite = "button_blue_normal.psd";
				selectButton.pressedSprite = "button_blue_normal.psd";
				selectButton.disableSprite = "button_blue_normal.psd";
				isSelect = true;
				
				break;
			}
			break;
		}
		return ret;
	}
}
