/*
 * Holds the data for one evolution list row. EvolutionListItem.ItemInfo reads BeforeInfo,
 * AfterInfo, the combine data, the materials, ItemType and AssginDeck from it when the row is
 * bound.
 */
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// 進化モンスター選択ポップアップ内のリストデータ
/// </summary>
public class EvolutionListItemInfo : ListItemInfo
{
	// ===========================================================
	// Public properties
		
	/// <summary>
	/// アイテムタイプ
	/// </summary>
	public EvolutionListItem.ItemType ItemType
	{
		set
		{
			// Read through EvolutionListItem.ItemViewType, which picks the frame masks from it.
			itemType = value;
		}
		get
		{
			return itemType;
		}
	}

	/// <summary>
	/// 進化前の情報
	/// </summary>
	public UserMonsterData.Info BeforeInfo
	{
		set
		{
			mBeforeInfo = value;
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
		}
		get
		{
			return mAfterInfo;
		}
	}

	/// <summary>
	/// 進化時のコンバインデータ
	/// </summary>
	public EvolutionCombineData.Info EvolutionCombineDataInfo
	{
		set
		{
			mEvolutionCombineDataInfo = value;
		}
		get
		{
			return mEvolutionCombineDataInfo;
		}
	}

	/// <summary>
	/// 変換素材
	/// </summary>
	public List<UserMonsterData.Info> MaterialInfo
	{
		set
		{
			mMaterialInfo = value;
		}
		get
		{
			return mMaterialInfo;
		}
	}
	
	/// <summary>
	/// デッキ所属のデッキインデックス
	/// </summary>
	public int DeckIndex
	{
		get
		{
			return mDeckIndex;
		}
		set
		{
			mDeckIndex	= value;
		}
	}

	/// <summary>
	/// デッキに配置中
	/// </summary>
	public bool AssginDeck
	{
		// The row copies this into its before frame's InDeck.
		get
		{
			return mAssignDeck;
		}
		set
		{
			mAssignDeck = value;
		}
	}

	// ===========================================================
	// Private fields
	
	private EvolutionListItem.ItemType				itemType;			// アイテムの種類
	private UserMonsterData.Info					mBeforeInfo;		// 進化前の情報
	private MonsterData.Info						mAfterInfo;			// 進化後の情報
		
	private EvolutionCombineData.Info				mEvolutionCombineDataInfo;	// 進化時のコンバインデータ
	private List<UserMonsterData.Info>				mMaterialInfo;				// 変換素材のデータ

	/// <summary>
	/// Starts at -1 until a deck index is set.
	/// </summary>
	private int mDeckIndex = -1;					// デッキのインデックス
	private bool mAssignDeck = false;				// デッキ配置中
}
