/*
 * Sort dialog variant for the evolution screen. It gives DialogSortBase eight buttons, starting
 * with an ID button.
 */
using UnityEngine;


/**
 * キャラクター強化用進化画面のダイアプログソート.
 */
public class DialogSort_z : DialogSortBase
{
	/// <summary>
	/// Putting number_e first makes the ID button the fallback highlight. This table has no skill,
	/// arousal or level entries, so those types fall back to it too.
	/// </summary>
	DialogSortBase.ButtonTable[] buttonTable = new DialogSortBase.ButtonTable[]
	{
			new DialogSortBase.ButtonTable("button_number", MonsterListView.SortType.number_e ),	//ID//

			new DialogSortBase.ButtonTable("button_nyuushu", MonsterListView.SortType.getDate_e ),	//入手順//
			new DialogSortBase.ButtonTable("button_attribute", MonsterListView.SortType.attribute_e  ),//属性//
			new DialogSortBase.ButtonTable("button_hp", MonsterListView.SortType.hp_e  ),			//HP//
			new DialogSortBase.ButtonTable("button_attack", MonsterListView.SortType.attack_e  ),	//攻撃力//
			new DialogSortBase.ButtonTable("button_defense", MonsterListView.SortType.defense_e  ),	//防御力//
			new DialogSortBase.ButtonTable("button_cost", MonsterListView.SortType.cost_e ),		//Cost//
			new DialogSortBase.ButtonTable("button_rare", MonsterListView.SortType.rare_e  ),		//BOX番号//
	} ;
	
	override protected DialogSortBase.ButtonTable[] getButtonTable()
	{
		return buttonTable;
	}
}
