/*
 * Displays one mail in a reused list cell: sender name, rank, avatar and monster, with read or
 * unread styling. AwakeItem wires up the child widgets and click routing once. Assigning ItemInfo
 * links the cell to a MailListItemInfo, whose mail goes into MailInfo to refresh the display or
 * hide the cell. If the sender is found among friends, the friend record supplies the profile and
 * the avatar and monster frames become pressable. Otherwise the mail's own copy of the profile is
 * shown with those frames disabled. Clicks are dispatched by the pressed object's name to
 * delegates set by the owner.
 */
using UnityEngine;

/// <summary>
/// メールリスト表示用アイテム
/// </summary>
public class MailListItem : ListViewItem
{
	/// <summary>
	/// セルの幅
	/// </summary>
	public const int cellWidth = 528;
	/// <summary>
	/// セルの高さ
	/// </summary>
	public const int cellHeight = 103;

	/// <summary>
	/// 背景スプライト
	/// </summary>
	private UISprite baseSpr;
	/// <summary>
	/// アバター
	/// </summary>
	private AvatarFrame avatarFrame;
	/// <summary>
	/// モンスター
	/// </summary>
	private MonsterFrame monsterFrame;
	/// <summary>
	/// プレイヤー名
	/// </summary>
	private UILabel playerName;
	/// <summary>
	/// ランク
	/// </summary>
	private UILabel rank;
	/// <summary>
	/// 表示属性.
	/// </summary>
	private MailListItemProperty itemProperty;

	/// <summary>
	/// メール
	/// </summary>
	private FriendData.MailInfo mInfo;
	/// <summary>
	/// アバター押下デリゲート
	/// </summary>
	private EventHandler avatarSelDelegate;
	/// <summary>
	/// モンスター押下デリゲート
	/// </summary>
	private EventHandler monsterSelDelegate;
	/// <summary>
	/// メール押下デリゲート
	/// </summary>
	private EventHandler mailSelDelegate;
	/// <summary>
	/// メール詳細押下デリゲート
	/// </summary>
	private EventHandler detailSelDelegate;

	/// <summary>
	/// アイテム起動
	/// </summary>
	protected override void AwakeItem()
	{
		Transform thisTransform = gameObject.transform;
		// UIPanelを削除
		UIPanel comp = gameObject.GetComponent<UIPanel>();
		// Removing the cell's own UIPanel lets the enclosing list panel draw this cell's widgets.
		if (comp != null)
			Destroy(comp);

		// 領域データ
		box = gameObject.GetComponent<BoxCollider>();
		createDragObject();
		// 表示属性.
		itemProperty = gameObject.GetComponent<MailListItemProperty>();

		// 各部.
		baseSpr = findComponent<UISprite>("background");
		playerName = findComponent<UILabel>("name");
		rank = findComponent<UILabel>("rank");

		avatarFrame = Singleton<GUIManager>.GetInstance().CreateAvatarFrame(thisTransform, thisTransform.Find("avatar"));
		// UIDragPanelContents lets a drag that starts on the frame scroll the list instead of
		// stopping at the frame.
		avatarFrame.gameObject.AddComponent<UIDragPanelContents>();

		monsterFrame = Singleton<GUIManager>.GetInstance().CreateMonsterFrame<MonsterFrame>(thisTransform, thisTransform.Find("monster"));
		monsterFrame.gameObject.AddComponent<UIDragPanelContents>();

		// 背景の大きさから生成.
		if(box == null && baseSpr != null){
			// Only when the prefab has no BoxCollider is a collider built, from the background's
			// scale truncated to whole units.
			Vector3 scl = baseSpr.transform.localScale;
			createCollision((int)scl.x, (int)scl.y, baseSpr.pivot);
		}

		// 各UIコンポーネントにイベント登録.
		createButtonMessage<ImageButton>(gameObject, itemClickDelegate, null);
	}

	/// <summary>
	/// アイテムを削除時の処理.
	/// </summary>
	protected override void DestroyItem(){
	}

	/// <summary>
	/// メールのゲッタ、セッタ
	/// </summary>
	public FriendData.MailInfo MailInfo
	{
		get { return mInfo; }
		set {
			mInfo = value;
			// 情報がセットされていない場合は、自分自身を非表示にする
			if( mInfo != null ){
				VersionUtility.SetActive(gameObject, true);
				// The sender is looked up among friends by gameuserId, and a null result selects
				// the mail's own copy of the profile below.
				FriendData.Info info = FriendData.GetFriend (mInfo.gameuserId);
				// Runs before the labels are filled; it reads mInfo, which is already set and
				// non-null at this point.
				updateReaded();

				if (info != null) {
					playerName.text = info.nickname;
					rank.text = info.level.ToString ();
					avatarFrame.AvatarId = ( uint)info.avatarId;
					monsterFrame.FriendInfo = info;

					// The frames are pressable only for friends, whose record the monster frame
					// now holds.
					avatarFrame.ActiveButton = true;
					monsterFrame.ActiveButton = true;
				} else {
					playerName.text = mInfo.nickname;
					rank.text = mInfo.level.ToString ();
					avatarFrame.AvatarId = mInfo.avatarId;
					MonsterData.Info monInfo = MonsterData.GetMonster (mInfo.monsterId);
					if (monInfo != null) {
						monsterFrame.MonsterInfo = monInfo;
					}

					avatarFrame.ActiveButton = false;
					monsterFrame.ActiveButton = false;
				}
			}
			else{
				VersionUtility.SetActive(gameObject, false);
			}
		}
	}

	public void updateReaded(){
		if( null == itemProperty ) return;

		// Status 1 means read, the same value as MailListItemInfo.MailStatus.read_e. mInfo must be
		// non-null, and without a MailListItemProperty the call does nothing.
		itemProperty.IsReaded = (mInfo.status == 1);
	}

	public override UIWidget VisibleWidget { get { return baseSpr; } }

	public MailListItemInfo ItemInfo
	{
		set
		{
			// The old info is unlinked first so that it no longer points at this reused cell.
			if( itemInfo != null )
				itemInfo.ListItem = null;
			itemInfo = value;

			// The cell is marked in use before binding, and the flag stays false even when null is
			// assigned.
			CanBeRecycled = false;
			if (itemInfo != null)
			{
				itemInfo.ListItem = this;
				MailListItemInfo mItemInfo = itemInfo as MailListItemInfo;
				// A non-mail info clears MailInfo, which hides the cell.
				MailInfo = (mItemInfo != null) ? mItemInfo.MailInfo : null;
				transform.localPosition = itemInfo.LocalPosition;
			}
			else
				MailInfo = null;
		}
		get { return itemInfo as MailListItemInfo; }
	}

	/// <summary>
	/// アバター押下デリゲートのセッタ、ゲッタ
	/// </summary>
	public EventHandler SelectAvatar
	{ 
		set { avatarSelDelegate = value; }
		get { return avatarSelDelegate; }
	}
	
	/// <summary>
	/// モンスター押下デリゲートのセッタ、ゲッタ
	/// </summary>
	public EventHandler SelectMonster
	{
		set { monsterSelDelegate = value; }
		get { return monsterSelDelegate; }
	}
	
	/// <summary>
	/// メール押下デリゲートのセッタ、ゲッタ
	/// </summary>
	public EventHandler SelectMail
	{
		set { mailSelDelegate = value; }
		get { return mailSelDelegate; }
	}
	
	/// <summary>
	/// メール詳細押下デリゲートのセッタ、ゲッタ
	/// </summary>
	public EventHandler SelectDetail
	{
		set { detailSelDelegate = value; }
		get { return detailSelDelegate; }
	}

	/// <summary>
	/// アイテム内のボタン押下処理
	/// </summary>
	private bool itemClickDelegate(UIMessage instance, object obj) {
		GameObject go = instance.gameObject;
		bool isHandled = false;
		// When no mail is bound, the click is ignored and reported as unhandled.
		if (mInfo == null) {
			return isHandled;
		}

		// Routes by the name of the object that sent the message: select_button goes to the
		// inherited onClickHandler, and any other name returns false.
		switch (go.name) {
		case "AvatarFrame":
			if (avatarSelDelegate != null)
				isHandled = avatarSelDelegate(instance, this);
			break;
		case "MonsterFrame":
			if (monsterSelDelegate != null)
				isHandled = monsterSelDelegate(instance, this);
			break;
		case "select_button":
			if (onClickHandler != null)
				isHandled = onClickHandler(instance, this);
			break;
		case "mail":
			if (mailSelDelegate != null)
				isHandled = mailSelDelegate(instance, this);
			break;
		case "detail":
			if (detailSelDelegate != null)
				isHandled = detailSelDelegate(instance, this);
			break;
		}
		
		return isHandled;
	}
}
