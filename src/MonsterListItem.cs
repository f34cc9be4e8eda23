/*
 * Displays one monster as a list-view cell by adding a MonsterFrame component to itself and
 * mirroring the state held in its MonsterListItemInfo. Assigning ItemInfo links info and cell both
 * ways, creates the frame on first use, copies the display flags and moves the cell to the info's
 * stored position. changeViewStatus and updateViewStatus pick the stat shown under the icon from
 * the list's sort order, and mSortType remembers the last one. Static members load and hand out
 * frame prefabs shared by every cell. Most properties forward to the frame and do nothing while no
 * frame exists.
 */
using UnityEngine;
using System;

/// <summary>
/// モンスターアイテムUI
/// </summary>
public class MonsterListItem : ListViewItem
{
	/// <summary>
	/// GetPrefab returns the base frame prefab for Default, TypeA, TypeB and TypeC, and the
	/// material prefab only for Material.
	/// </summary>
	public enum ItemPrefabType
	{
		Default = 0,
		TypeA,
		TypeB,
		TypeC,
		Material,
	};

	protected MonsterFrame monsterFrame;

	/// <summary>
	/// Static, so one set of loaded prefabs serves every cell. They are null until LoadPrefab and
	/// again after ClearPrefab.
	/// </summary>
	protected static UnityEngine.Object _prefabFrame;
	protected static UnityEngine.Object _prefabFrameTypeA;
	protected static UnityEngine.Object _prefabFrameTypeB;
	protected static UnityEngine.Object _prefabFrameTypeC;
	protected static UnityEngine.Object _prefabFrameMaterial;	

	/// <summary>
	/// Set to true when a frame is created in the ItemInfo setter.
	/// </summary>
	protected bool loadIcon = false;

	protected ItemPrefabType	prefabType;
	protected MonsterFrame.ViewMode viewMode = MonsterFrame.ViewMode.list_e;

	/// <summary>
	/// Starts at max_e, so the first changeViewStatus call with any other sort type applies it.
	/// </summary>
	protected MonsterListView.SortType mSortType = MonsterListView.SortType.max_e;

	public static void LoadPrefab()
	{
		_prefabFrame = Singleton<GUIManager>.GetInstance().LoadUI("MonsterFrame");
		_prefabFrameTypeA = Singleton<GUIManager>.GetInstance().LoadUI("MonsterFrame_A");
		_prefabFrameTypeB = Singleton<GUIManager>.GetInstance().LoadUI("MonsterFrame_B");
		_prefabFrameTypeC = Singleton<GUIManager>.GetInstance().LoadUI("MonsterFrame_C");
		_prefabFrameMaterial = Singleton<GUIManager>.GetInstance().LoadUI("MonsterFrameMaterial");
	}
	public static void ClearPrefab()
	{
		_prefabFrame = null;
		_prefabFrameTypeA = null;
		_prefabFrameTypeB = null;
		_prefabFrameTypeC = null;
		_prefabFrameMaterial = null;
	}
	public static UnityEngine.Object GetPrefab(ItemPrefabType type = ItemPrefabType.Default)
	{
		switch (type)
		{
			case ItemPrefabType.Default:
			case ItemPrefabType.TypeA:
			case ItemPrefabType.TypeB:
			case ItemPrefabType.TypeC:		return _prefabFrame;
			case ItemPrefabType.Material:	return _prefabFrameMaterial;
		}

		return _prefabFrame;
	}
	/// <summary>
	/// Only Material gets the material view mode, and every other value uses the list mode.
	/// </summary>
	public static MonsterFrame.ViewMode GetViewMode(ItemPrefabType type = ItemPrefabType.Default)
	{
		switch (type)
		{
		case ItemPrefabType.Material:	return MonsterFrame.ViewMode.material_e;
		}

		return MonsterFrame.ViewMode.list_e;
	}

	/// <summary>
	/// Redraws the stat only when the sort type differs from mSortType, so repeated calls with the
	/// same order are cheap. Missing monster or master data clears the icon and text without
	/// recording the sort type. While the static ViewPrice flag is set, the price is shown and
	/// mSortType stays as it was. Example: switching to hp_e for a monster with hp 350 shows the hp
	/// icon and "350".
	/// </summary>
	public void changeViewStatus( MonsterListView.SortType sortType ) {

		if (monsterFrame == null)
		{
			return;
		}

		MonsterListItemInfo monsterInfo = this.itemInfo as MonsterListItemInfo;
		if (monsterInfo == null || monsterInfo.Info == null || monsterInfo.Info.mstData == null)
		{
			monsterFrame.ParamIconType = MonsterFrame.ParamType.none_e;
			monsterFrame.StatusText = string.Empty;
			return;
		}

		UserMonsterData.Info minfo = monsterInfo.Info;

		if( MonsterFrame.ViewPrice ) 
		{
			monsterFrame.SetViewPrice();
		}
		else {

			if (mSortType != sortType) {

				switch (sortType) {

				case MonsterListView.SortType.number_e:
				case MonsterListView.SortType.getDate_e:
				case MonsterListView.SortType.attribute_e:
				case MonsterListView.SortType.rare_e:
				case MonsterListView.SortType.lv_e:
				default:
					monsterFrame.ParamIconType = MonsterFrame.ParamType.level_e;
					monsterFrame.StatusText = string.Format( "{0}", minfo.level);
					break;

				case MonsterListView.SortType.hp_e:
					monsterFrame.ParamIconType = MonsterFrame.ParamType.hp_e;
					monsterFrame.StatusText = string.Format( "{0}", minfo.hp );
					break;

				case MonsterListView.SortType.attack_e:
					monsterFrame.ParamIconType = MonsterFrame.ParamType.attack_e;
					monsterFrame.StatusText = string.Format( "{0}", minfo.attack);
					break;

				case MonsterListView.SortType.defense_e:
					monsterFrame.ParamIconType = MonsterFrame.ParamType.defense_e;
					monsterFrame.StatusText = string.Format( "{0}", minfo.defense);
					break;

				case MonsterListView.SortType.arousal_e:
					monsterFrame.ParamIconType = MonsterFrame.ParamType.arousal_e;

					// With arousal 2 and arousalMax 5 this shows "2/5". A monster whose master
					// data has arousalMax 0 shows empty text.
					monsterFrame.StatusText = minfo.mstData.arousalMax != 0 ? string.Format("{0}/{1}",minfo.arousal,minfo.mstData.arousalMax) : string.Empty;
					break;

				case MonsterListView.SortType.skill_e:
					monsterFrame.ParamIconType = MonsterFrame.ParamType.skill_e;
					monsterFrame.StatusText = string.Format( "{0}", getViewSkillName( minfo.SkillUseID ) );
					break;
				case MonsterListView.SortType.cost_e:
					monsterFrame.ParamIconType = MonsterFrame.ParamType.cost_e;
					monsterFrame.StatusText = string.Empty;
					break;
				// material_e leaves the frame untouched but is still recorded in mSortType below.
				case MonsterListView.SortType.material_e:
					break;
				}

				mSortType = sortType;
			}
		}
	}

	/// <summary>
	/// Unlike changeViewStatus, this always redraws, using the stored mSortType, and also re-copies
	/// favorite, check, mask and emission from the info. material_e and lv_e fall into default
	/// here, so they show the level.
	/// </summary>
	public void updateViewStatus()
	{
		if (monsterFrame == null)
		{
			return;
		}

		MonsterListItemInfo monsterInfo = this.itemInfo as MonsterListItemInfo;
		if (monsterInfo == null || monsterInfo.Info == null || monsterInfo.Info.mstData == null)
		{
			monsterFrame.ParamIconType = MonsterFrame.ParamType.none_e;
			monsterFrame.StatusText = string.Empty;
			return;
		}
		
		monsterFrame.MyFavorite = monsterInfo.Info.favorite;
		monsterFrame.Check = monsterInfo.CheckMark;
		monsterFrame.Mask = monsterInfo.DimMask;

		UserMonsterData.Info minfo = monsterInfo.Info;
		monsterFrame.Emission = monsterInfo.Emission;

		if (MonsterFrame.ViewPrice) 
		{
			monsterFrame.SetViewPrice();
		}
		else
		{
			switch (mSortType) {

				case MonsterListView.SortType.number_e:
				case MonsterListView.SortType.getDate_e:
				case MonsterListView.SortType.attribute_e:
				case MonsterListView.SortType.rare_e:
				default:
				monsterFrame.ParamIconType = MonsterFrame.ParamType.level_e;
				monsterFrame.StatusText = string.Format( "{0}", minfo.level);
				break;

				case MonsterListView.SortType.hp_e:
				monsterFrame.ParamIconType = MonsterFrame.ParamType.hp_e;
				monsterFrame.StatusText = string.Format( "{0}", minfo.hp );
				break;

				case MonsterListView.SortType.attack_e:
				monsterFrame.ParamIconType = MonsterFrame.ParamType.attack_e;
				monsterFrame.StatusText = string.Format( "{0}", minfo.attack);
				break;

				case MonsterListView.SortType.defense_e:
				monsterFrame.ParamIconType = MonsterFrame.ParamType.defense_e;
				monsterFrame.StatusText = string.Format( "{0}", minfo.defense);
				break;

				case MonsterListView.SortType.arousal_e:
				monsterFrame.ParamIconType = MonsterFrame.ParamType.arousal_e;

				monsterFrame.StatusText = minfo.mstData.arousalMax != 0 ? string.Format("{0}/{1}",minfo.arousal,minfo.mstData.arousalMax) : string.Empty;
				break;

				case MonsterListView.SortType.skill_e:
				monsterFrame.ParamIconType = MonsterFrame.ParamType.skill_e;
				monsterFrame.StatusText = string.Format( "{0}", getViewSkillName( minfo.SkillUseID ) );
				break;

				case MonsterListView.SortType.cost_e:
				monsterFrame.ParamIconType = MonsterFrame.ParamType.cost_e;
				monsterFrame.StatusText = string.Empty;
				break;
			}
		}
	}

	/// <summary>
	/// スキルの名前を省略して取得
	/// </summary>
	/// <param name="id">スキルID</param>
	/// <returns>スキル名</returns>
	public string getViewSkillName( int id ) {
		SkillData.Info skillInfo = SkillData.GetSkill(id);

		string name = string.Empty;

		if (skillInfo != null && !string.IsNullOrEmpty(skillInfo.Name))
		{
			name = skillInfo.Name;
		}

		if( name.Length > 6 ) {
			name = name.Substring( 0, 5 ) + TxtLib.getStringWithEnumWithKey( TxtLib.Lib.MonsterFrame, "omission" );
		}

		return name;
	}

	/// <summary>
	/// Reads false and ignores writes while no frame exists; the same pattern holds for InDeck,
	/// DimMask and Emission.
	/// </summary>
	public bool CheckeMark {
		get { return (monsterFrame != null) ? monsterFrame.Check : false; }
		set {
			if (monsterFrame != null)
				monsterFrame.Check = value;
		}
	}

	public bool InDeck {
		get { return (monsterFrame != null) ? monsterFrame.InDeck : false; }
		set {
			if (monsterFrame != null)
				monsterFrame.InDeck = value;
		}
	}

	public bool DimMask {
		get { return (monsterFrame != null) ? monsterFrame.Mask : false; }
		set {
			if (monsterFrame != null)
				monsterFrame.Mask = value;
		}
	}

	public bool Emission {
		get { return (monsterFrame != null) ? monsterFrame.Emission : false; }
		set {
			if (monsterFrame != null)
				monsterFrame.Emission = value;
		}
	}

	public MonsterFrame.ViewMode ViewMode {
		get { return viewMode; }
		set {
			viewMode = value;
		}
	}

	/// <summary>
	/// Null when no info is attached or the info is not a MonsterListItemInfo.
	/// </summary>
	public UserMonsterData.Info MonsterInfo {
		get {
			MonsterListItemInfo monsterInfo = this.itemInfo as MonsterListItemInfo;
			if (monsterInfo != null)
				return monsterInfo.Info;
			return null;
		}
	}
	
	public UITexture MonsterIcon {
		get {
			if (monsterFrame != null)
				return monsterFrame.CharaIcon;
			return null;
		}
	}

	public bool ValidMonsterIcon {
		get { return (null != monsterFrame) ? monsterFrame.validDownloadIcon() : false; }
	}
	
	/// <summary>
	/// The list view gets the frame's icon texture as this cell's visible widget, or null before
	/// the frame exists.
	/// </summary>
	public override UIWidget VisibleWidget {
		get {
			if (monsterFrame != null)
				return monsterFrame.CharaIcon;
			return null;
		}
	}

	public MonsterListItemInfo ItemInfo {
		get { return this.itemInfo as MonsterListItemInfo; }
		set {
			// Clears the old info's back-reference first, so an info never points at a cell that
			// now shows another monster.
			if (itemInfo != null)
			{
				itemInfo.ListItem = null;
			}

			itemInfo = value;
			
			if (itemInfo != null) {
				itemInfoName = itemInfo.itemName;
				itemInfo.ListItem = this;
				// Recycling is turned off whether an info is attached or cleared.
				this.CanBeRecycled = false;

				MonsterListItemInfo info = this.itemInfo as MonsterListItemInfo;

				// The static EventEnabled and QuestEnabled flags are switched to this info's
				// values only around a possible frame creation and restored afterwards, so other
				// code reading these static flags sees its old values.
				bool useEvent = MonsterFrame.EventEnabled;
				bool useQuest = MonsterFrame.QuestEnabled;

				MonsterFrame.EventEnabled = info.EventIconEnabled;
				MonsterFrame.QuestEnabled = info.QuestIconEnabled;

				if( monsterFrame == null ) {
					// モンスターフレームの生成
					monsterFrame = this.gameObject.AddComponent<MonsterFrame>();
					monsterFrame.CallInitialize();
					monsterFrame.FrameViewMode = viewMode;
					loadIcon = true;
				}

				MonsterFrame.EventEnabled = useEvent;
				MonsterFrame.QuestEnabled = useQuest;

				if( info != null && monsterFrame != null ) {
					monsterFrame.IconLoad		= true;
					monsterFrame.IsMain			= info.DispStatus;
					monsterFrame.Info			= info.Info;
					monsterFrame.MyFavorite		= info.Info.favorite;

					// Disabled entries get a fixed MonsterId and take their attribute from the
					// master data.
					if( info.Info.disableInfo ) 
					{
						monsterFrame.MonsterId = 9999;
						monsterFrame.SetAttribute( info.Info.mstData.attribute );
					}

					monsterFrame.Check			= info.CheckMark;
					monsterFrame.Mask			= info.DimMask;
					monsterFrame.InDeck			= info.InDeck;
					monsterFrame.Emission		= info.Emission;
				}

				// Places the cell at the position stored in its info, so the layout follows the
				// info rather than the cell.
				transform.localPosition = itemInfo.LocalPosition;
			} else {
				this.CanBeRecycled = false;
			}
		}
	}

	/// <summary>
	/// Write-only, and ignored until a frame exists.
	/// </summary>
	public int IconLoadWait {
		set {
			if (monsterFrame != null)
				monsterFrame.IconLoadWait = value;
		}
	}

	/// <summary> ステータスを表示するかどうか </summary>
	public bool DisplayStatus {
		get { return monsterFrame.IsMain; }
		set {
			monsterFrame.IsMain = value;
			monsterFrame.setTokkouIcon();
		}
	}


	public void SetCanArousal( bool flag ) {
		monsterFrame.SetCanArousal( flag );
	}

	override protected void AwakeItem()
	{
		// The collider is looked up before createDragObject runs.
		box = this.gameObject.GetComponent<BoxCollider>();

		createDragObject();
	}

	override protected void DestroyItem() {
	}

	/// <summary>
	/// Re-applies check and mask from the info whenever the cell becomes active again.
	/// </summary>
	void OnEnable()
	{
		MonsterListItemInfo tmpInfo = this.ItemInfo;
		if( tmpInfo != null && monsterFrame != null ) {
			monsterFrame.Check			= tmpInfo.CheckMark;
			monsterFrame.Mask			= tmpInfo.DimMask;
		}
	}

	public virtual bool IsDummy() {
		return false;
	}
	/// <summary>
	/// Clears the field directly instead of going through ItemInfo, so the info's ListItem link and
	/// the frame are left as they are.
	/// </summary>
	public override void ResetItem()
	{
		itemInfo = null;
	}
}

/// <summary>
/// A placeholder cell that deactivates its own GameObject on awake. It skips the base AwakeItem, so
/// no collider lookup or drag object happens, and it reports itself through IsDummy.
/// </summary>
public class MonsterListItemDummy : MonsterListItem
{
	protected override void AwakeItem() {
		VersionUtility.SetActive(this.gameObject, false);
	}

	public override bool IsDummy() {
		return true;
	}
}
