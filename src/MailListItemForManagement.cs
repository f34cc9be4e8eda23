/*
 * Shows one mail in a management list as a sender name and a creation date, tinted read or unread.
 * AwakeItem finds the labels and registers click routing. Setting ItemInfo binds a
 * MailListItemInfo and copies its mail into MailInfo, which fills the labels, or hides the cell
 * when there is no mail. Only presses on the object named mail are forwarded, to the SelectMail
 * delegate.
 */
using UnityEngine;
/// <summary>
/// メール管理リスト表示用アイテム
/// </summary>
public class MailListItemForManagement : ListViewItem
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
	/// プレイヤー名
	/// </summary>
	private UILabel nameLabel;
	/// <summary>
	/// 日付ラベル
	/// </summary>
	private UILabel dateLabel;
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
		// UIPanelを削除
		UIPanel comp = gameObject.GetComponent<UIPanel>();
		// Removing the UIPanel lets the list's panel draw this cell's widgets.
		if (comp != null)
			Destroy(comp);
		
		// 領域データ
		box = gameObject.GetComponent<BoxCollider>();
		createDragObject();
		// 表示属性.
		itemProperty = gameObject.GetComponent<MailListItemProperty>();
		
		// 各部.
		baseSpr = findComponent<UISprite>("background");
		nameLabel = findComponent<UILabel>("name");
		dateLabel = findComponent<UILabel>("name_date");
		
		// 背景の大きさから生成.
		if(box == null && baseSpr != null){
			Vector3 scl = baseSpr.transform.localScale;
			// A collider is built from the background's scale only if the prefab has no
			// BoxCollider.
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
				nameLabel.text = mInfo.nickname;
				// Long nicknames are fitted to a label width of 350 units.
				ObneRix.Utility.AdjustTextWidth(nameLabel, 350f);
				// mInfo is non-null here, which updateReaded requires.
				updateReaded();

				// 作成日時を表示
				System.DateTime date = mInfo.createDate.LocalTime ();
				// The configure flag chooses between the full local date and time and a localized
				// date pattern filled with year, month and day as arguments 0, 1 and 2.
				if( AccessInstance<Configure>.access().isMailDispFullDateTime ) {
					dateLabel.text = date.ToString();
				} else {
					dateLabel.text = string.Format (TxtLib.getStringWithEnumWithKey (TxtLib.Lib.MailLib, "date"), date.Year, date.Month, date.Day);
				}

			}
			else{
				VersionUtility.SetActive(gameObject, false);
			}
		}
	}

	public void updateReaded(){
		if( null == itemProperty ) return;

		// Status 1 means read; this reads mInfo, so call it only after MailInfo holds a mail.
		itemProperty.IsReaded = (mInfo.status == 1);
	}
	
	public override UIWidget VisibleWidget { get { return baseSpr; } }

	public MailListItemInfo ItemInfo
	{
		set
		{
			// Unlinks the previous info before this reused cell is rebound.
			if( itemInfo != null )
				itemInfo.ListItem = null;
			itemInfo = value;

			MailListItemInfo mItemInfo = itemInfo as MailListItemInfo;
			// A matching info is linked back to this cell and moves it to its list position; a
			// null or non-mail info clears the display.
			if (mItemInfo != null)
			{
				mItemInfo.ListItem = this;
				MailInfo = mItemInfo.MailInfo;
				transform.localPosition = mItemInfo.LocalPosition;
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
		// Clicks on a cell with no mail are not handled.
		if (mInfo == null) {
			return isHandled;
		}

		// Only presses on the object named mail are routed, and any other name returns false.
		switch (go.name) {
		case "mail":
			if (mailSelDelegate != null)
				isHandled = mailSelDelegate(instance, this);
			break;
		}
		
		return isHandled;
	}
}
