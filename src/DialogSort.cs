/*
 * Sort dialog for the character list. It gives DialogSortBase ten buttons, and each entry maps a
 * child button name to the list sort type that button selects.
 */
using UnityEngine;


/**
 * キャラクター更新画面.
 */
public class DialogSort : DialogSortBase
{
	/// <summary>
	/// Order matters: when ActiveSortType is set to a type missing from this table, the base
	/// highlights index 0, the acquisition-date button. Names must match the button GameObject
	/// names, because clicks are matched by name.
	/// </summary>
	DialogSortBase.ButtonTable[] buttonTable = new DialogSortBase.ButtonTable[]
	{
			new DialogSortBase.ButtonTable("button_nyuushu", MonsterListView.SortType.getDate_e ),//入手順//
			new DialogSortBase.ButtonTable("button_attribute", MonsterListView.SortType.attribute_e  ),//属性//
			new DialogSortBase.ButtonTable("button_hp", MonsterListView.SortType.hp_e  ),//HP//
			new DialogSortBase.ButtonTable("button_skill", MonsterListView.SortType.skill_e ),	//スキル//
			new DialogSortBase.ButtonTable("button_attack", MonsterListView.SortType.attack_e  ),//攻撃力//
			new DialogSortBase.ButtonTable("button_defense", MonsterListView.SortType.defense_e  ),//防御力//
			new DialogSortBase.ButtonTable("button_cost", MonsterListView.SortType.cost_e ),	//Cost//
			new DialogSortBase.ButtonTable("button_rare", MonsterListView.SortType.rare_e  ),//BOX番号//
			new DialogSortBase.ButtonTable("button_arousal", MonsterListView.SortType.arousal_e  ),//覚醒//
			new DialogSortBase.ButtonTable("button_lv", MonsterListView.SortType.lv_e ),		//レベル//
	} ;
	
	override protected DialogSortBase.ButtonTable[] getButtonTable()
	{
		return buttonTable;
	}
}
