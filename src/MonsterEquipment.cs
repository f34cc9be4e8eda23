/*
 * Holds the monsters placed in each deck slot and caches, for every main slot, the bonuses granted
 * by the monster in its paired equipment slot. Callers fill slots with SetSlotMonster, or with
 * SetSlotMonsterPvP for an opponent, whose quest data is rebuilt in the owned-monster shape.
 * InitStatus must then be called, because the four getters only read the cached arrays and never
 * look at the slots themselves.
 */
using UnityEngine;

/// <summary>
/// 編成の装備(サブ枠のモンスター)を管理し、メイン枠ごとの装備効果を計算します.
/// デッキのslot 0～3がメイン、4～7がそれぞれのメインの装備です(メインi番の装備はslot i + MAX_MAIN_MONSTER).
/// </summary>
public class MonsterEquipment
{
	/// <summary>
	/// InitStatus reads index i + MAX_MAIN_MONSTER from this array, so MAX_DECK_MONSTER must be at
	/// least twice MAX_MAIN_MONSTER.
	/// </summary>
	private UserMonsterData.Info[]	slotMonster		= new UserMonsterData.Info[UserData.MAX_DECK_MONSTER];	///< 枠のモンスター
	private uint[]					attackEffect	= new uint[UserData.MAX_MAIN_MONSTER];					///< 攻撃力の加算
	private uint[]					defenseEffect	= new uint[UserData.MAX_MAIN_MONSTER];					///< 防御力の加算
	private uint[]					hpEffect		= new uint[UserData.MAX_MAIN_MONSTER];					///< HPの加算
	private float[]					skillDropEffect	= new float[UserData.MAX_MAIN_MONSTER];				///< スキルが溜まるまでの短縮

	/// <summary>
	/// 枠のモンスターを設定します(空き枠はnull). InitStatusで効果を計算し直してください.
	/// </summary>
	public void SetSlotMonster(int slot, UserMonsterData.Info info)
	{
		// An out-of-range slot is logged and ignored, so whatever monster was already in that slot
		// stays there.
		if (slot < 0 || slotMonster.Length <= slot)
		{
			Debug.LogError("MonsterEquipment: slot out of range " + slot);
			return;
		}
		slotMonster[slot] = info;
	}

	/// <summary>
	/// 対戦相手の枠のモンスターを設定します. クエストのモンスターデータを所持モンスターの形にして持ちます.
	/// </summary>
	public void SetSlotMonsterPvP(int slot, QuestMonsterData.Monster monster)
	{
		UserMonsterData.Info info = null;
		if (null != monster)
		{
			info			= new UserMonsterData.Info();
			info.monsterId	= monster.monsterId;
			info.level		= monster.level;
			info.arousal	= monster.arousal;
			// Falls back to the master lookup by monsterId when the quest monster carries no
			// master record.
			info.mstData	= (null != monster.mstData) ? monster.mstData : MonsterData.GetMonster(monster.monsterId);
			// 対戦相手の能力値はサーバが計算済み
			info.attack		= monster.attack;
			info.defense	= monster.defense;
			info.hp			= monster.hp;
		}
		SetSlotMonster(slot, info);
	}

	/// <summary>
	/// 設定されている枠から、メイン枠ごとの装備効果を計算します.
	/// </summary>
	public void InitStatus()
	{
		for (int i = 0; i < UserData.MAX_MAIN_MONSTER; ++i)
		{
			// Each main slot is reset first, so a slot whose wearer or equipment was removed since
			// the last call ends with zero bonuses instead of stale ones.
			attackEffect[i]		= 0;
			defenseEffect[i]	= 0;
			hpEffect[i]			= 0;
			skillDropEffect[i]	= 0.0f;

			UserMonsterData.Info wearer	= slotMonster[i];
			UserMonsterData.Info equip	= slotMonster[i + UserData.MAX_MAIN_MONSTER];
			// 装備する側と装備の両方が揃ったときだけ効果がある
			if (null == wearer || null == equip)
			{
				continue;
			}
			uint atk;
			uint def;
			uint hp;
			// The equipment computes its effect against the wearer: the return value is the skill
			// shortening, and attack, defense and HP come back through the out parameters.
			skillDropEffect[i]	= equip.getEquipEffect(wearer, out atk, out def, out hp);
			attackEffect[i]		= atk;
			defenseEffect[i]	= def;
			hpEffect[i]			= hp;
		}
	}

	/// <summary> メイン枠の攻撃力の加算 </summary>
	public uint GetAttackEffectAt(int index)
	{
		// Any index outside the main range, including equipment-slot indices, yields zero instead
		// of throwing.
		return isMainIndex(index) ? attackEffect[index] : 0;
	}

	/// <summary> メイン枠の防御力の加算 </summary>
	public uint GetDefenseEffectAt(int index)
	{
		return isMainIndex(index) ? defenseEffect[index] : 0;
	}

	/// <summary> メイン枠のHPの加算 </summary>
	public uint GetHPEffectAt(int index)
	{
		return isMainIndex(index) ? hpEffect[index] : 0;
	}

	/// <summary> メイン枠のスキルが溜まるまでの短縮 </summary>
	public float GetSkillDropEffectAt(int index)
	{
		return isMainIndex(index) ? skillDropEffect[index] : 0.0f;
	}

	private bool isMainIndex(int index)
	{
		return 0 <= index && index < UserData.MAX_MAIN_MONSTER;
	}
}
