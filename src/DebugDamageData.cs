/*
 * Holds each intermediate value of one damage calculation twice, once with leader skills applied
 * and once without, so the two results can be compared in the debug log. The public fields and the
 * two five-entry defence lists are filled from outside this class. ShowInfo prints both pipelines
 * and both lists. The total and index getters read the lists, and Clear zeroes most values so one
 * instance can be reused for the next hit.
 */
using UnityEngine;

/// <summary>ダメージ計算用クラス</summary>
public class DebugDamageData
{
	public uint		   attack				= 0;			// 攻撃力※リーダースキル適応
	public uint		   defence				= 0;			// 防御力※リーダースキル適応
	public uint		   notLDefence			= 0;			// 防御力※リーダースキル非適応
	public float	   magni				= 0;			// 最終倍率※リーダースキル適応後
    public float       notRanMagni          = 0;           // 最終倍率※リーダースキル適応後・乱数反映なし
	public float	   addAMagni			= 0;			// 攻撃倍率
	public float	   addDMagni			= 0;			// 防御倍率
	public float	   addAttack			= 0;			// 攻撃加算値
	public float 	   addDefence			= 0;			// 防御加算値
	public uint		   mAttr				= 0;			// 攻撃属性
	public uint		   oAttr				= 0;			// 対象属性
	public float 	   attrMagni			= 0;			// 属性倍率
	public float	   ran					= 0;			// 乱数
	public ulong	   notLPower			= 0;			// Power※リーダースキル非適用
	public ulong	   notLProtectoin		= 0;			// Protection※リーダースキル非適用
	/// <summary>
	/// Reduced damage with leader skills not applied; the counterpart of preDamage.
	/// </summary>
	public ulong	   notLPreDamage		= 0;			
	public ulong	   notLDamage			= 0;			// 最終ダメージ※リーダースキル非適用
	public float	   notLAMagni			= 0;			// 攻撃倍率※リーダースキル非適用
	public float	   notLDMagni			= 0;			// 防御倍率※リーダースキル非適用
	public float	   notLAddAttack		= 0;			// 攻撃加算値※リーダースキル非適用
	public float 	   notLAddDefence		= 0;			// 防御加算値※リーダースキル非適用
    public float	   notLNRMagni			= 0;			// 最終倍率※リーダースキル非適用・effect_random1の効果なし

	/// <summary>
	/// Fixed at five entries, because ShowInfo reads indices 0 to 4 directly and would throw on a
	/// shorter array.
	/// </summary>
	public ulong[]	   defenceList			= new ulong[5];	// リーダースキルで強化した防御リスト
	public ulong[]	   notLDefenceList		= new ulong[5]; // リーダースキル非適用防御リスト

    public ulong       calcPower            = 0;           // Power
    public ulong	   preDamage			= 0;			// 軽減後ダメージ
    public ulong	   damage				= 0;			// 最終ダメージ※リーダースキル適用
	public ulong	   protection			= 0;			// Protection
	public float	   adjust				= 0;			// 調整倍率

	public int		   damageType			= 0;			// ダメージの種類バトルor攻撃スキル
 	public MonsterModelData.PartyGroup attacker = MonsterModelData.PartyGroup.Other_e;		// 攻撃者指定

	/// <summary>
	/// Damage kinds for damageType, numbered 0 to 4; nothing in this class reads them.
	/// </summary>
	public const int   BATTLE_ATTACK		= 0;			// 通常攻撃
	public const int   STACK_ATTACK			= 1;			// スタック攻撃
	public const int   SKILL_ATTACK			= 2;			// スキル攻撃
	public const int   SKILL_CONSTANT		= 3;			// 定数攻撃
	public const int   SKILL_RATE			= 4;			// 計算式＋割合攻撃

    /// <summary>ダメージ関連情報情報の表示。※デバック用</summary>
    public void ShowInfo(){
		// Prints the leader-skill-applied values first, then the leader-skill-free ones, then both
		// defence lists. sAttr holds the target attribute name only while attacker equals the
		// enum's zero value; otherwise it holds the fixed text なし. Both blocks use sAttr.
		string sAttr = attacker != 0 ? "なし" : ObneRixAttr.GetString(oAttr);

		Debug.Log ("リーダースキルあり");
		// Multipliers are stored as increments, so the printed percentage adds 1 first: an
		// addAMagni of 0.25 prints 125%. notRanMagni is printed with two decimals.
		Debug.Log ("攻撃力:" + attack + " 攻撃倍率:" + (1 + addAMagni) * 100 + "% 固定増加攻撃力:" + addAttack + " 攻撃属性:" + ObneRixAttr.GetString (mAttr) + " 攻撃倍率(effect_randam1なしの増加分):" + notRanMagni.ToString ("F2") + "%");
		Debug.Log ("防御力:" + defence + " 防御倍率:" + (1 + addDMagni) * 100 + "% 固定増加防御力:" + addDefence + " 防御属性:" + sAttr + " 防御乱数:" + ran);
        Debug.Log("威力:" + calcPower + " 防軽減:" + protection + " 軽減後:" + preDamage + " 調整倍率:" + adjust + "属性倍率:" + attrMagni + " その他補正後のダメージ" + damage);

		// This block has the same layout but uses the notL fields; ran, adjust and attrMagni are
		// shared by both blocks.
		Debug.Log ("リーダースキルなし");
		Debug.Log ("攻撃力:" + attack + " 攻撃倍率:" + ((1f + notLAMagni) * 100) + "% 固定増加攻撃力:" + notLAddAttack + " 攻撃属性:" + ObneRixAttr.GetString (mAttr) + " 攻撃倍率(effect_randam1なしの増加分):" + notLNRMagni.ToString ("F2") + "%");
		Debug.Log ("防御力:" + notLDefence + " 防御倍率:" + ((1f + notLDMagni) * 100) + "% 固定増加防御力:" + notLAddDefence + " 防御属性:" + sAttr + " 防御乱数:" + ran);
        Debug.Log("威力:" + notLPower + " 防軽減:" + notLProtectoin + " 軽減後:" + notLPreDamage + " 調整倍率:" + adjust + "属性倍率:" + attrMagni + " その他補正後のPNダメージ" + notLDamage);

		Debug.Log ("リーダー補正あり防御力");
		Debug.Log ("1:" + defenceList [0] + " 2:" + defenceList [1] + " 3:" + defenceList [2] + " 4:" + defenceList [3] + " 5:" + defenceList [4]);

		Debug.Log ("リーダー補正なし防御力");
		Debug.Log ("1:" + notLDefenceList [0] + " 2:" + notLDefenceList [1] + " 3:" + notLDefenceList [2] + " 4:" + notLDefenceList [3] + " 5:" + notLDefenceList [4]);
	}

	/// <summary>
	/// Sums every entry of defenceList, with unset entries counting as 0; for example, {100, 200,
	/// 0, 0, 50} gives 350.
	/// </summary>
	public ulong GetMainTotalDefence(){
		ulong totalMainDefence = 0;
		for (int i = 0; i < defenceList.Length; i++)
			totalMainDefence += defenceList [i];
		return totalMainDefence;
	}

	/// <summary>
	/// Same sum as GetMainTotalDefence, taken over the leader-skill-free list.
	/// </summary>
	public ulong GetMainTotalNotLeaderDefence(){
		ulong totalMainDefence = 0;
		for (int i = 0; i < notLDefenceList.Length; i++)
			totalMainDefence += notLDefenceList [i];
		return totalMainDefence;
	}

	/// <summary>
	/// num indexes the list directly, so it must be 0 to 4, otherwise an IndexOutOfRangeException
	/// is thrown.
	/// </summary>
	public ulong GetDefence(int num) {
		return defenceList[num];
	}
	public ulong GetNotLeaderDefence(int num) {
		return notLDefenceList[num];
	}

	/// <summary>データのクリアー</summary>
	public void Clear(){
		// Resets the attack and defence inputs, both damage pipelines and both defence lists to
		// zero. notLDefence, notRanMagni, notLNRMagni, attrMagni, adjust, damageType and attacker
		// keep their values.
		attack = 0;
		defence = 0;
		magni = 0;
		addAMagni = 0;
		addDMagni = 0;
		addAttack = 0;
		addDefence = 0;
		mAttr = 0;
		oAttr = 0;
		ran = 0;
        notLPower           = 0;
        notLProtectoin      = 0;
        notLPreDamage       = 0;
		notLDamage			= 0;
		notLAMagni			= 0;
		notLDMagni			= 0;
		notLAddAttack		= 0;
		notLAddDefence		= 0;

		for (int i = 0; i < defenceList.Length; i++)
			defenceList [i] = 0;
		for (int i = 0; i < notLDefenceList.Length; i++)
			notLDefenceList [i] = 0;

        calcPower      = 0;
        preDamage      = 0;
        damage         = 0;
        protection     = 0;
    }
}
