/*
 * Shows one friend as a list cell for sending a present: name, rank, total power, avatar and
 * monster. AwakeItem finds the child widgets, localizes the total power caption and creates the
 * avatar and monster frames. Assigning ItemInfo binds a FriendListItemInfo whose FriendInfo fills
 * the cell through Info, or hides the cell when there is none. Presses are routed by object name
 * to the avatar, monster, present or inherited click handlers.
 */
using UnityEngine;

/// <summary>
/// フレンドリスト表示用アイテム
/// </summary>
public class PresentListItem : ListViewItem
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
	/// トータルパワー数値ラベル.
	/// </summary>
	private UILabel totalPowerLabel;
	
	/// <summary>
	/// フレンド
	/// </summary>
	private FriendData.Info mInfo;
	/// <summary>
	/// アバター押下デリゲート
	/// </summary>
	private EventHandler avatarSelDelegate;
	/// <summary>
	/// モンスター押下デリゲート
	/// </summary>
	private EventHandler monsterSelDelegate;
	/// <summary>
	/// プレゼント贈る押下デリゲート
	/// </summary>
	private EventHandler presentSelDelegate;

	/// <summary>
	/// アイテム起動
	/// </summary>
	protected override void AwakeItem()
	{
		Transform thisTransform = gameObject.transform;
		// UIPanelを削除
		UIPanel comp = gameObject.GetComponent<UIPanel>();
		// Drops the cell's own UIPanel so that the list panel renders its widgets.
		if (comp != null)
			Destroy(comp);

		// 領域データ
		box = gameObject.GetComponent<BoxCollider>();
		createDragObject();

		// 各部.
		baseSpr = findComponent<UISprite>("background");
		playerName = findComponent<UILabel>("name");
		rank = findComponent<UILabel>("rank");
		totalPowerLabel = findComponent<UILabel>("totalpower/totalpower");

		// トータルパワー文言.
		UILabel totalPowerStr = findComponent<UILabel>("totalpower/string_total");
		// The caption is set once from the TotalPower localization key, and only if that label
		// exists.
		if (null != totalPowerStr)
		{
			totalPowerStr.text = Localization.instance.Get("TotalPower");
		}
		
		avatarFrame = Singleton<GUIManager>.GetInstance().CreateAvatarFrame(thisTransform, thisTransform.Find("avatar"));
		// Drags that start on the frames still scroll the list.
		avatarFrame.gameObject.AddComponent<UIDragPanelContents>();

		monsterFrame = Singleton<GUIManager>.GetInstance().CreateMonsterFrame<MonsterFrame>(thisTransform, thisTransform.Find("monster"));
		monsterFrame.gameObject.AddComponent<UIDragPanelContents>();

		// 背景の大きさから生成.
		if(box == null && baseSpr != null){
			// A collider is built from the background's scale, truncated to integers, only when
			// the prefab has none.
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
	/// フレンドのゲッタ、セッタ
	/// </summary>
	public FriendData.Info Info
	{
		get { return mInfo; }
		set {
			mInfo = value;
			// 情報がセットされていない場合は、自分自身を非表示にする
			if( mInfo != null ){
				VersionUtility.SetActive(gameObject, true);
				playerName.text = mInfo.nickname;
				rank.text = mInfo.level.ToString();
				// TeamTotalPower formats the power value into the label.
				TeamTotalPower.SetLabelTotalPower (totalPowerLabel, mInfo.totalPower);
				avatarFrame.AvatarId = ( uint)mInfo.avatarId;
				// The monster frame receives the whole friend record.
				monsterFrame.FriendInfo = mInfo;
			}
			else{
				VersionUtility.SetActive(gameObject, false);
			}
		}
	}

	public override UIWidget VisibleWidget { get { return baseSpr; } }

	public FriendListItemInfo ItemInfo
	{
		set
		{
			// Unlinks the previous info so that it stops referencing this reused cell.
			if( itemInfo != null )
				itemInfo.ListItem = null;
			itemInfo = value;
			
			if (itemInfo != null)
			{
				itemInfo.ListItem = this;
				// The cell leaves the recyclable pool only when real info is bound.
				CanBeRecycled = false;
				FriendListItemInfo fItemInfo = itemInfo as FriendListItemInfo;
				// An info of another type yields a null Info, which hides the cell.
				Info = (fItemInfo != null) ? fItemInfo.FriendInfo : null;
				transform.localPosition = itemInfo.LocalPosition;
			}
			else
				Info = null;
		}
		get { return itemInfo as FriendListItemInfo; }
	}

	/// <summary>
	/// アバター押下デリゲートのセット、ゲット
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
	/// プレゼント贈る押下デリゲートのセッタ、ゲッタ
	/// </summary>
	public EventHandler SelectPresent
	{
		set { presentSelDelegate = value; }
		get { return presentSelDelegate; }
	}

	/// <summary>
	/// アイテム内のボタン押下処理
	/// </summary>
	private bool itemClickDelegate(UIMessage instance, object obj) {
		GameObject go = instance.gameObject;
		bool isHandled = false;

		// No check for a bound friend comes before routing; only the sending object's name is
		// used, and names without a case return false.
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
		case "present":
			if (presentSelDelegate != null)
				isHandled = presentSelDelegate(instance, this);
			break;
		}
		
		return isHandled;
	}
}
