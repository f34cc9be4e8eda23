/*
 * Shows one list row with a monster before evolution and its result after evolution. AwakeItem
 * removes the row's own UIPanel, builds two MonsterFrames under the "monster_before" and
 * "monster_after" anchors, and binds a touch handler. Setting ItemInfo copies an
 * EvolutionListItemInfo into the row: names, frames, arousal, combine data, materials, display
 * type and deck flag. The display type decides which frame is masked. Touches are routed by the
 * touched instance's name to the SelectBefore or SelectAfter delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using ObneRix;

/// <summary>
/// 進化モンスター選択ポップアップ内のリストデータ
/// </summary>
public class EvolutionListItem : ListViewItem
{
	// 名前の限界幅
	private const float MAX_NAME_WIDTH = 272f;
	
	// ===========================================================
	// Public classes

	/// <summary>
	/// アイテムタイプ
	/// </summary>
	public enum ItemType
	{
		Disable_e,		// 選択できない
		Enable_e,		// 選択可能
		BeforeOnly_e,	// 進化前だけ表示名
		AfterOnly_e,	// 進化後だけ表示
	};

	/// <summary>
	/// モンスター選択コールバック
	/// </summary>
	public delegate void OnSelectBefore(UIMessage.Event kind, ListViewItem item);
	
	/// <summary>
	/// モンスター選択コールバック
	/// </summary>
	public delegate void OnSelectAfter(UIMessage.Event kind, ListViewItem item);

	// ===========================================================
	// Private fields

	private ItemType	itemType;			// アイテムの種類
	
	MonsterFrame	beforeFrame;			// 進化前のMonsterフレーム
	MonsterFrame	afterFrame;				// 進化後のMonsterフレーム
	
	UILabel			beforeName;				// 進化前の名前
	UILabel			afterName;				// 進化後の名前
	
	EvolutionListItemProperty	itemProperty;	// 見た目だけを処理するためのプロパティ
	
	private UserMonsterData.Info					mBeforeInfo;		// 進化前の情報
	private MonsterData.Info						mAfterInfo;			// 進化後の情報

	private ListViewItem.EventHandler				beforeSelDelegate;	// 選択用デリゲート
	private ListViewItem.EventHandler				afterSelDelegate;	// 選択用デリゲート
	
	private EvolutionCombineData.Info	mEvolutionCombineDataInfo;	// 進化時のコンバインデータ
	private List<UserMonsterData.Info>	mMaterialInfo;				// 変換素材のデータ
	
	// ===========================================================
	
	protected override void  AwakeItem()
	{
		// パネル非表示
		var panelCache		= transform;
		var panel			= gameObject.GetComponent<UIPanel>();
		if (null != panel)
		{
			// Any UIPanel found on the row is destroyed before the frames are built.
			Destroy(panel);
		}
		
		box					= gameObject.GetComponent<BoxCollider>();

		createDragObject();

        // 見た目
		itemProperty		= gameObject.GetComponent<EvolutionListItemProperty>();
		// 進化前名前
		beforeName			= findComponent<UILabel> ("monster_before_name");
		// 進化後名前
		afterName			= findComponent<UILabel> ("monster_after_name");

		// 進化前
		beforeFrame			= Singleton<GUIManager>.GetInstance().CreateMonsterFrame<MonsterFrame>(panelCache, panelCache.Find("monster_before"));
		// Only the before frame is put into the evolution view mode.
		beforeFrame.FrameViewMode = MonsterFrame.ViewMode.evolution_e;
		// itemTouchDelegate compares against this name and "afterFrame", so renaming either one
		// stops its selection from firing.
		beforeFrame.gameObject.name		= "beforeFrame";
		// UIDragPanelContents passes drags on the frame to the enclosing NGUI panel, so the list
		// still scrolls when a drag starts on a frame.
		beforeFrame.gameObject.AddComponent<UIDragPanelContents>();
		
		// 進化後
		afterFrame			= Singleton<GUIManager>.GetInstance().CreateMonsterFrame<MonsterFrame>(panelCache, panelCache.Find("monster_after"));
		afterFrame.gameObject.name		= "afterFrame";
		afterFrame.gameObject.AddComponent<UIDragPanelContents>();

		// 選択ボタン
		createButtonMessage<ImageButton>(gameObject, null, itemTouchDelegate);
	}
	
	protected override void  DestroyItem()
	{
		
	}

	/// <summary>
	/// 一番上にある表示画像
	/// ドラッグしたときに単一画像情報が無いと動かない
	/// </summary>
	public override UIWidget VisibleWidget
	{
		get
		{
			return null;
		}
	}

	// ===========================================================
	// Public methods

	/// <summary>
	/// 進化前の情報
	/// </summary>
	public UserMonsterData.Info BeforeInfo
	{
		set
		{
			mBeforeInfo = value;
			
			// 名前（進化前）
			beforeName.text	= mBeforeInfo.Name;
			// 表示設定（進化前）
			beforeFrame.Info = mBeforeInfo;
			
			// Runs after the text is set, so the new name is fitted to the 272-unit limit.
			Utility.AdjustTextWidth(beforeName, MAX_NAME_WIDTH);
		}
		
		get
		{
			return mBeforeInfo;
		}
	}

	/// <summary>
	/// 進化後の情報
	/// </summary>
	public MonsterData.Info AfterInfo
	{
		set
		{
			mAfterInfo = value;
			
			// 名前（進化後）
			afterName.text	= (null != mAfterInfo) ? mAfterInfo.Name : string.Empty; 
			// 表示設定（進化後）
			afterFrame.MonsterInfo = mAfterInfo;
			
			Utility.AdjustTextWidth(afterName, MAX_NAME_WIDTH);
		}
		
		get
		{
			return mAfterInfo;
		}
	}

	/// <summary>
	/// 進化前のマスク設定
	/// </summary>
	public bool BeforeMask
	{
		set
		{
			if (null != beforeFrame)
			{
				beforeFrame.Mask = value;
			}
		}

		get
		{
			// Reads as unmasked when the frame does not exist.
			return (null != beforeFrame) ? beforeFrame.Mask : false;
		}
	}

	/// <summary>
	/// 進化後のマスク設定
	/// </summary>
	public bool AfterMask
	{
		set
		{
			if (null != afterFrame)
			{
				afterFrame.Mask = value;
			}
		}
		
		get
		{
			return (null != afterFrame) ? afterFrame.Mask : false;
		}
	}

	/// <summary>
	/// アイテム表示モード
	/// </summary>
	public ItemType ItemViewType
	{
		set
		{
			itemType = value;
			
			if (itemProperty)
			{
				itemProperty.ItemType = itemType;
			}

			// Masks are recomputed every time the type is set, even if the type has not changed.
			SetMask(itemType);
		}
		
		get
		{
			return itemType;
		}
	}

	/// <summary>
	/// 進化時のコンバインデータ
	/// </summary>
	public EvolutionCombineData.Info EvolutionCombineDataInfo
	{
		get
		{
			return mEvolutionCombineDataInfo;
		}
		set
		{
			mEvolutionCombineDataInfo = value;
		}
	}

	/// <summary>
	/// 変換素材
	/// </summary>
	public List<UserMonsterData.Info> MaterialInfo
	{
		get
		{
			return mMaterialInfo;
		}
		set
		{
			mMaterialInfo = value;
		}
	}

	/// <summary>
	/// 情報
	/// </summary>
	public EvolutionListItemInfo ItemInfo
	{
		set
		{
			// The previous info is unlinked from this row before the new one is linked, so an info
			// never points at a row that has moved on to other data.
			if (null != itemInfo)
			{
				itemInfo.ListItem	= null;
			}
			
			itemInfo	= value;
			CanBeRecycled = false;
			
			if (null != itemInfo)
			{
				itemInfo.ListItem	= this;
				
				EvolutionListItemInfo info	= itemInfo as EvolutionListItemInfo;
				if (null != info)
				{
					BeforeInfo	= info.BeforeInfo;
					AfterInfo	= info.AfterInfo;
					// Must come after BeforeInfo and AfterInfo are assigned, since it reads both.
					// The arousal comes from the before monster's arousal; the maximum is
					// AfterInfo.arousalMax, or 0 when there is no after monster.
					SetAfterArousal(UserMonsterData.GetArousalAfterEvolution(BeforeInfo.arousal), (null != AfterInfo) ? AfterInfo.arousalMax : 0);
					EvolutionCombineDataInfo	= info.EvolutionCombineDataInfo;
					MaterialInfo				= info.MaterialInfo;
					// Assigned after the data so that the masks are applied to frames that already
					// show the new monsters.
					ItemViewType				= info.ItemType;
					
					// デッキかどうか
					beforeFrame.InDeck	= info.AssginDeck;
				}
				
				// The row moves to the position stored in the info, whichever info type it is.
				transform.localPosition	= itemInfo.LocalPosition;
			}
		}
		
		get
		{
			// Returns null if the stored info is not an EvolutionListItemInfo.
			return itemInfo as EvolutionListItemInfo;
		}
	}

	/// <summary>
	/// 選択ボタンデリゲート
	/// </summary>
	public ListViewItem.EventHandler SelectBefore
	{
		set
		{
			beforeSelDelegate	= value;
		}
		get
		{
			return beforeSelDelegate;
		}
	}
	
	/// <summary>
	/// 選択ボタンデリゲート
	/// </summary>
	public ListViewItem.EventHandler SelectAfter
	{
		set
		{
			afterSelDelegate = value;
		}
		get
		{
			return afterSelDelegate;
		}
	}

	// ===========================================================
	// Private method

	private bool itemTouchDelegate(UIMessage instance, object obj)
	{
		// Stays false when the touched name matches neither frame or no delegate is set; the sound
		// plays only when a delegate runs.
		bool ret	= false;
		
		// 進化前選択された
		if(instance.name == "beforeFrame")
		{
			if(beforeSelDelegate != null)
			{
				ret	= beforeSelDelegate(instance, this);
				SoundManager.PlaySE(SoundManager.SEID.ok_e);
			}
		}
		// 進化後選択された
		else if(instance.name == "afterFrame")
		{
			if(afterSelDelegate != null)
			{
				ret	= afterSelDelegate(instance, this);
				SoundManager.PlaySE(SoundManager.SEID.ok_e);
			}
		}
		
		return ret;
	}

	/// <summary>
	/// タイプによるマスク設定
	/// </summary>
	/// <param name="type">
	/// タイプ.
	/// </param>
	private void SetMask(ItemType type)
	{
		// いろいろ
		switch(type)
		{
		// The before frame is never masked here. Disable_e and BeforeOnly_e mask only the after
		// frame; Enable_e and AfterOnly_e leave both frames unmasked.
		case ItemType.Disable_e:
			AfterMask	= true;
			BeforeMask	= false;
			break;
		
		case ItemType.Enable_e:
			AfterMask	= false;
			BeforeMask	= false;
			break;
		
		case ItemType.BeforeOnly_e:
			AfterMask	= true;
			BeforeMask	= false;
			break;
		
		case ItemType.AfterOnly_e:
			AfterMask	= false;
			BeforeMask	= false;
			break;
		}
	}

	/// <summary>
	/// 名前の長さの為にサイズを調整
	/// </summary>
	private void AdjustNameSize()
	{
		// Names of 13 or more characters shrink by one unit per extra character, down to 20. For
		// example, 15 characters give 28 - 2 = 26, and 21 or more give 20. Shorter names get 29.
		var	limitLength	= 13;
		
		if(beforeName.text.Length >= limitLength)
		{
			beforeName.transform.localScale =
				new Vector3( Mathf.Max( 20, 28 - ( beforeName.text.Length - limitLength ) ), Mathf.Max( 20, 28 - ( beforeName.text.Length - limitLength ) ), 1 );
		}
		else
		{
			beforeName.transform.localScale = new Vector3(29, 29, 1);
		}
		
		if(afterName.text.Length >= limitLength)
		{
			afterName.transform.localScale =
				new Vector3( Mathf.Max( 20, 28 - ( afterName.text.Length - limitLength ) ), Mathf.Max( 20, 28 - ( afterName.text.Length - limitLength ) ), 1 );
		}
		else
		{
			afterName.transform.localScale = new Vector3(29, 29, 1);
		}
	}

	/// <summary>
	/// 解放数
	/// </summary>
	/// <param name='arousal'>
	/// 解放数.
	/// </param>
	/// <param name='arousalMax'>
	/// 最大解放数.
	/// </param>
	private void SetAfterArousal(int arousal, int arousalMax = 0)
	{
		// Sets the arousal on the after frame only.
		afterFrame.SetArousal(arousal, arousalMax);
	}
}
