using UnityEngine;

/// <summary>
/// WiFi対戦部屋情報 アイテムオブジェクト
/// スクロールリスト用
/// </summary>
public abstract class WiFiListItemBase : ListViewItem
{
	/// <summary>
	/// Trs
	/// </summary>
	protected Transform cachedTrs;

	/// <summary>
	/// 背景
	/// </summary>
	protected UISprite baseSpr;

	/// <summary>
	/// プレイヤーの名前
	/// </summary>
	protected UILabel nameLabel;

	/// <summary>
	/// アバター
	/// </summary>
	protected AvatarFrame avatarFrame;
	/// <summary>
	/// モンスター
	/// </summary>
	protected MonsterFrame monsterFrame;

	/// <summary>
	/// 配信不可時のパネル
	/// </summary>
	protected UIPanel notAvailablePanel;

	/// <summary>
	/// 配信不可時のパネルのメッセージ
	/// </summary>
	protected UILabel notAvailableLabel;

	/// <summary>
	/// アイコン選択処理
	/// </summary>
	/// <param name="itemInfo"></param>
	/// <returns></returns>
	public delegate bool IconSelectHandler(WiFiListItemInfo itemInfo);
	/// <summary>
	/// アバターの選択コールバック 
	/// </summary>
	protected IconSelectHandler avatarSelDelegate;

	/// <summary>
	/// 初期化
	/// </summary>
	protected override void AwakeItem()
	{
		// Shared setup for lobby list rows; subclasses add their own parts through postAwakeItem.
		cachedTrs = transform;

		createDragObject();

		// ベーススプライト
		baseSpr = findComponent<UISprite>(cachedTrs, "Background");

		// プレイヤーパネル
		Transform trans = cachedTrs.Find("Node_player");
		if (null != trans)
		{
			nameLabel = findComponent<UILabel>(trans, "Label_name");
			// The avatar and monster frames replace their marker nodes, which are destroyed, so
			// these parts are found only once.
			avatarFrame = createAvatarFrame(trans, "avatar");
			if (null != avatarFrame)
			{
				avatarFrame.ActiveButton = false;
			}

			monsterFrame = createMonsterFrame(trans, "monster");
			if (null != monsterFrame)
			{
				monsterFrame.FrameViewMode = MonsterFrame.ViewMode.normal_e;
				monsterFrame.ActiveButton = false;

				if (null != monsterFrame.collider)
				{
					// The monster frame's collider is turned off so that it takes no touches in
					// the list.
					monsterFrame.collider.enabled = false;
				}
			}
		}

		// 配信不可時のパネル
		trans = cachedTrs.Find("Node_notAvailable");
		if (null != trans)
		{
			notAvailablePanel = trans.GetComponent<UIPanel>();
			notAvailableLabel = findComponent<UILabel>(trans, "Label_message");

			if (null != notAvailablePanel)
			{
				// The not-available panel starts hidden and is shown by UpdateContents when the
				// item is not enabled.
				notAvailablePanel.enabled = false;
			}
		}

		postAwakeItem();
	}

	/// <summary>
	/// 破棄
	/// </summary>
	protected override void DestroyItem()
	{
	}

	/// <summary>
	/// 表示ウィジェット
	/// </summary>
	public override UIWidget VisibleWidget
	{
		get
		{
			return baseSpr;
		}
	}

	/// <summary>
	/// コンテンツの更新
	/// </summary>
	public void UpdateContents()
	{
		WiFiListItemInfo itemInfo = ItemInfo;

		if (null != itemInfo)
		{
			// プレイヤー名
			setNameLabel(itemInfo.Nickname, 0);

			// アバター
			setAvatar(itemInfo.AvatarId);
			setMonster(itemInfo.MonsterId);
			if (null != notAvailablePanel)
			{
				notAvailablePanel.enabled = !itemInfo.IsEnabled;
			}
		}

		updateItemContents();
	}

	/// <summary>
	/// アイテム固有のセットアップ処理
	/// </summary>
	protected abstract void postAwakeItem();

	/// <summary>
	/// アイテム固有のコンテンツ更新
	/// </summary>
	protected abstract void updateItemContents();

	/// <summary>
	/// 対応アイテムの初期化
	/// </summary>
	/// <param name="info"></param>
	public virtual void InitContents(WiFiListItemInfo info)
	{
	}

	/// <summary>
	/// アイテムの持っている情報の取得・設定
	/// </summary>
	public WiFiListItemInfo ItemInfo
	{
		get
		{
			return itemInfo as WiFiListItemInfo;
		}
		set
		{
			// The old info is unlinked from this row before the new one is linked, so one info
			// never points at two rows.
			if (null != itemInfo)
			{
				itemInfo.ListItem = null;
			}

			itemInfo = value;

			if (null != itemInfo)
			{
				itemInfo.ListItem = this;
				// A row bound to info is marked as not recyclable.
				CanBeRecycled = false;

				// コンテンツの更新
				UpdateContents();
				// 座標の設定
				transform.localPosition = itemInfo.LocalPosition;
			}
		}
	}

	/// <summary>
	/// アバターのコールバックの設定・取得
	/// </summary>
	public IconSelectHandler SelectAvatar
	{
		get { return avatarSelDelegate; }
		set { avatarSelDelegate = value; }
	}

	/// <summary>
	/// Transform配下からコンポーネントを探す
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="root"></param>
	/// <param name="compName"></param>
	/// <returns></returns>
	protected T findComponent<T>(Transform root, string compName) where T : Component
	{
		Transform compTrans = root.Find(compName);
		T comp = (null != compTrans) ? compTrans.GetComponent<T>() : default(T);
		return comp;
	}

	/// <summary>
	/// アバターフレームの作成
	/// </summary>
	/// <param name="root"></param>
	/// <param name="nodeName"></param>
	/// <returns></returns>
	protected AvatarFrame createAvatarFrame(Transform root, string nodeName)
	{
		Transform trans = root.Find(nodeName);
		AvatarFrame frame = null;
		if (null != trans)
		{
			GUIManager gui = Singleton<GUIManager>.GetInstance();
			// The frame gets a UIDragPanelContents so that dragging on it still scrolls the list.
			frame = gui.CreateAvatarFrame(transform, trans);
			if (null != frame)
			{
				frame.gameObject.AddComponent<UIDragPanelContents>();
			}
			Destroy(trans.gameObject);
		}
		return frame;
	}


	/// <summary>
	/// モンスターフレームの作成
	/// </summary>
	/// <param name="root"></param>
	/// <param name="nodeName"></param>
	/// <returns></returns>
	protected MonsterFrame createMonsterFrame(Transform root, string nodeName)
	{
		Transform trans = root.Find(nodeName);
		MonsterFrame frame = null;
		if (null != trans)
		{
			GUIManager gui = Singleton<GUIManager>.GetInstance();
			frame = gui.CreateMonsterFrame<MonsterFrame>(transform, trans);
			if (null != frame)
			{
				frame.gameObject.AddComponent<UIDragPanelContents>();
			}
			Destroy(trans.gameObject);
		}
		return frame;
	}

	/// <summary>
	/// プレイヤー情報をクリア
	/// </summary>
	protected void clearPlayerInfo()
	{
		// An ID of 0 is passed to clear the avatar and the monster.
		setNameLabel(string.Empty, 0);
		setAvatar(0);
		setMonster(0);
	}

	/// <summary>
	/// アバターの設定
	/// </summary>
	/// <param name="avatarId"></param>
	protected void setAvatar(uint avatarId)
	{
		if (null != avatarFrame && avatarFrame.AvatarId != avatarId)
		{
			avatarFrame.AvatarId = avatarId;
		}
	}

	/// <summary>
	/// モンスターの設定
	/// </summary>
	/// <param name="monsterId"></param>
	protected void setMonster(uint monsterId)
	{
		// The monster is looked up before the check, but the frame is only changed when its ID
		// differs.
		MonsterData.Info rule = MonsterData.GetMonster(monsterId);
		if (null != monsterFrame && monsterFrame.MonsterId != monsterId)
		{
			monsterFrame.MonsterInfo = rule;
		}
	}

	/// <summary>
	/// 名前のラベルテキスト設定
	/// </summary>
	/// <param name="text"></param>
	protected void setNameLabel(string text, float width = 0)
	{
		setLabel(nameLabel, text, width);
	}

	/// <summary>
	/// ラベルを設定
	/// </summary>
	/// <param name="label"></param>
	/// <param name="text"></param>
	protected void setLabel(UILabel label, string text, float width = 0)
	{
		if (null != label)
		{
			// The label is written only when the text changes, so the width fit is not redone
			// needlessly; null text becomes empty.
			if (text != label.text)
			{
				label.text = (null != text) ? text : string.Empty;
				if (width > 0)
				{
					ObneRix.Utility.AdjustTextWidth(label, width);
				}
			}
		}
	}

	/// <summary>
	/// カンマ区切りの数値表記でテキスト情報を指定して設定
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <param name="label"></param>
	/// <param name="num"></param>
	/// <param name="width"></param>
	/// <param name="addString"></param>
	protected void setLabelCommaSeparated<T>(UILabel label, T num, int width, string addString = null)
	{
		ObneRix.Utility.SetLabelCommaSeparatedNumString<T>(label, num, width, addString);
	}

	/// <summary>
	/// アイコンのクリック
	/// </summary>
	/// <param name="instance"></param>
	/// <param name="obj"></param>
	/// <returns></returns>
	protected virtual bool iconClickDelegate(UIMessage instance, object obj)
	{
		bool ret = false;

		if ("AvatarFrame" == instance.name)
		{
			// アバター選択コールバック呼び出し
			if (null != avatarSelDelegate)
			{
				// Only the avatar frame is handled; without a callback the result stays false, but
				// the sound still plays.
				ret = avatarSelDelegate(ItemInfo);
			}
			SoundManager.PlaySE(SoundManager.SEID.ok_e);

		}
		return ret;
	}
}
