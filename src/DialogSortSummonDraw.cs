/*
 * Sort dialog for the summon draw list. It gives DialogSortBase eight buttons, each mapped to a
 * sort type.
 */
using UnityEngine;


/**
 * ガチャ　ソートダイアログ.
 */
public class DialogSortSummonDraw : DialogSortBase
{
	/// <summary>
	/// Rarity comes first, so it is the highlight fallback when ActiveSortType is set to a type
	/// this table lacks, such as getDate_e or lv_e.
	/// </summary>
	DialogSortBase.ButtonTable[] buttonTable = new DialogSortBase.ButtonTable[]
	{
			new DialogSortBase.ButtonTable("button_rare", MonsterListView.SortType.rare_e ),//レアリティ//
			new DialogSortBase.ButtonTable("button_attribute", MonsterListView.SortType.attribute_e  ),//属性//
			new DialogSortBase.ButtonTable("button_hp", MonsterListView.SortType.hp_e  ),//HP//
			new DialogSortBase.ButtonTable("button_skill", MonsterListView.SortType.skill_e ),	//スキル//
			new DialogSortBase.ButtonTable("button_attack", MonsterListView.SortType.attack_e  ),//攻撃力//
			new DialogSortBase.ButtonTable("button_defense", MonsterListView.SortType.defense_e  ),//防御力//
			new DialogSortBase.ButtonTable("button_cost", MonsterListView.SortType.cost_e ),	//Cost//
			new DialogSortBase.ButtonTable("button_arousal", MonsterListView.SortType.arousal_e  ),//覚醒//
	} ;
	
	override protected DialogSortBase.ButtonTable[] getButtonTable()
	{
		return buttonTable;
	}
}
