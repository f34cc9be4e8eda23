/*
 * Holds one monster's list state whether or not a cell currently shows it, and pushes every visual
 * change to the linked MonsterListItem when one is attached. Setting Info parses the creation date
 * and derives IsEnabled from disableInfo. Flags can be staged through the setPending calls and
 * applied together by fixPending, which reconciles check, dim mask, enabled and selected state,
 * deck and status display. In the end the dim mask follows the enabled state.
 */
using UnityEngine;
using System;

/// <summary>
/// MonsterListView用 モンスターアイテム管理クラス
/// </summary>
public class MonsterListItemInfo : ListItemInfo
{
	/// <summary>
	/// Entries start enabled and selected.
	/// </summary>
	private bool isEnabled = true;
	private bool isSelected = true;

	private bool dispStatus = true;

	private MonsterFrame.ParamType paramType;
	private UserMonsterData.Info minfo;

	private bool isChecked;

	private bool checkMark;
	private bool dimMask;
	private bool inDeck;
	private bool eventEnabled;
	private bool questEnabled;
	private bool isEmission;

	// 表示ステータスのデータを保存
	private bool pending_check;
	private bool pending_enable;
	private bool pending_deck;
	private bool pending_dispStatus;	

	private DateTime createDate;

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public MonsterListItemInfo() {
	}

	/// <summary>
	/// 初期化を行う
	/// </summary>
	public override void Initialize() {
	}

	public MonsterFrame.ParamType ParamType {
		get { return paramType; }
		set {
			paramType = value;
		}
	}

	/// <summary>
	/// A non-null createDate must hold a string DateTime.Parse accepts, or the setter throws. A
	/// null Info or date leaves the default DateTime. The IsEnabled update is ignored while the
	/// entry is checked.
	/// </summary>
	public UserMonsterData.Info Info {
		get { return minfo; }
		set {
			minfo = value;
			if( minfo != null ) {
				this.IsEnabled = !this.minfo.disableInfo;
				if( minfo.createDate != null ) {
					createDate = DateTime.Parse( minfo.createDate.date );
				} else {
					createDate = new DateTime();
				}
			} else {
				createDate = new DateTime();
			}
		}
	}

	public DateTime CreateDate {
		get { return createDate; }
	}

	/// <summary>
	/// チェック状態の指定
	/// </summary>
	public bool IsChecked {
		get { return isChecked; }
		set {
			isChecked = value;
			CheckMark = value;
			DimMask = value;
		}
	}

	/// <summary>
	/// 選択可能かを設定
	/// </summary>
	public bool IsEnabled {
		get { return isEnabled; }
		set {
			if (IsChecked)	// チェックされている場合は操作不可になっているので、無視
				return;

			isEnabled = value;
			isSelected = value;
			DimMask = !value;
		}
	}

	/// <summary>
	/// 選択された状態かを設定
	/// </summary>
	public bool IsSelected {
		get { return isSelected; }
		set {
			isSelected = value;
		}
	}

	public bool CheckMark {
		get { return checkMark; }
		private set {
			checkMark = value;
			MonsterListItem monsterItem = listItem as MonsterListItem;
			if (monsterItem != null)
				monsterItem.CheckeMark = checkMark;
		}
	}

	public bool DimMask {
		get { return dimMask; }
		private set {
			dimMask = value;
			MonsterListItem monsterItem = listItem as MonsterListItem;
			if (monsterItem != null)
				monsterItem.DimMask = dimMask;
		}
	}

	public bool InDeck {
		get { return inDeck; }
		set {
			inDeck = value;
			MonsterListItem monsterItem = listItem as MonsterListItem;
			if (monsterItem != null)
				monsterItem.InDeck = inDeck;
		}
	}

	public bool EventIconEnabled {
		get { return eventEnabled; }
		set { eventEnabled = value; }
	}

	public bool QuestIconEnabled {
		get { return questEnabled; }
		set { questEnabled = value; }
	}

	/// <summary> ステータスを表示するかどうか </summary>
	public bool DispStatus {
		get { return dispStatus; }
		set {
			dispStatus = value;
			MonsterListItem monsterItem = listItem as MonsterListItem;
			if (monsterItem != null)
				monsterItem.DisplayStatus = dispStatus;
		}
	}

	public bool Emission {
		get { return isEmission; }
		set {
			isEmission = value;
			MonsterListItem monsterItem = listItem as MonsterListItem;
			if (monsterItem != null)
				monsterItem.Emission = isEmission;
		}
	}

	public void updateViewStatus() {
		MonsterListItem monsterItem = listItem as MonsterListItem;
		if (monsterItem != null)
			monsterItem.updateViewStatus();
	}

	public void setPending( bool check, bool enable, bool deck, bool dStatus ) {
		pending_check = check;
		pending_enable = enable;
		pending_deck = deck;
		pending_dispStatus = dStatus;
	}

	public void setPending_Check( bool val ) {
		pending_check = val;
	}
	public void setPending_Enable( bool val ) {
		pending_enable = val;
	}
	public void setPending_Deck( bool val ) {
		pending_deck = val;
	}
	public void setPending_DisplayStatus( bool val ) {
		pending_dispStatus = val;
	}

	public void fixPending() 
	{
		// Applies the check first, because IsEnabled ignores writes while the entry is checked.
		if( IsChecked != pending_check ) 
		{
			IsChecked = pending_check;
		}

		bool mask = DimMask;

		if( isChecked )
		{
			if( !CheckMark )
			{
				CheckMark = true;
			}
			if( mask == false )
			{
				mask = true;
			}

		}
		else
		{
			if( CheckMark )
			{
				CheckMark = false;
			}
			if( mask == true )
			{
				mask = false;
			}


		}

		// Only a true emission is pushed again; a false one is not re-sent here.
		if( isEmission )
		{
			Emission = true;
		}

		if( IsEnabled != pending_enable ) 
		{
			IsEnabled = pending_enable;
		}

		// The enabled state overrides the mask chosen from the check. Example: pending check true
		// and enable true first dims the cell, then ends with DimMask false and the check mark
		// still shown.
		if( isEnabled )
		{
			if( isSelected == false )
			{
				isSelected = true;
			}


			if( mask == true )
			{
				mask = false;
			}
		}
		else
		{
			if( isSelected == true )
			{
				isSelected = false;
			}

			if( mask == false )
			{
				mask = true;
			}
		}

		// DimMask is written only on change, so the cell is touched once at most.
		if( mask != DimMask )
		{
			DimMask = mask;
		}

		if( InDeck != pending_deck ) 
		{
			InDeck = pending_deck;
		}

		if( dispStatus != pending_dispStatus )
		{
			DispStatus = pending_dispStatus;
		}
	}

	public void SetCanArousal( bool flag ) {
		MonsterListItem monsterItem = listItem as MonsterListItem;
		if (monsterItem != null)
			monsterItem.SetCanArousal( flag );
	}
}
