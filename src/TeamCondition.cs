using UnityEngine;

/// <summary>
/// チームコンディション
/// </summary>
/// <remarks>
/// 使い方<br />
/// ■ターン管理メソッド<br />
/// 通常コンディションはUpdateCondition(false)（初期化：(false),減算：(true)）<br />
/// ドロップ限定コンディションはUpdateCondition(true)（初期化：(true),減算：(true)）<br />
/// ターン開始時に一回実行。ドロップ開始時にもう一回実行<br />
/// スキルを使用した瞬間にDeleteConditionWithNum()を使ってコンディションを削除する<br />
/// <br />
/// ■Correctionメソッド<br />
/// 使用後、（スキル確定後）にCorrectionメソッドを実行して矯正を行う必要がある
/// </remarks>
[System.Serializable]
public class TeamCondition
{
	public const int ATTACK_DELAY			= 1;//	攻撃力減少 <数値> 				ATK down
	public const int MINO_GROW				= 2;//	ミノの成長 <ミノ名＞ <数値>1,2,3
	public const int I_AID					= 3;//	Iミノサポート <数値>50	
	public const int I_RASH					= 4;//	Iミノ無茶 <数値>				I壊して95％で発動
	public const int FLY					= 5;//	空を飛ぶ <数値>真板の上に乗って戦う　ターン違いの真っ平は同一の真っ平とみなさない
	public const int BIGBANG				= 6;//	ビッグバン <数値>ターン消えるまで消えるまで魔法力＋ 2.0gain
	public const int REPAIR_HALL			= 7;//	修繕ホール  <数値>毎ターンデュプリケート戻して生成する	    60
	public const int COMPRESSOR				= 8;//	圧縮軽装甲器 <数値>次の相手ターンで上の行から消して圧縮する。	70
	public const int SEMI_BLACkOUT			= 9;//	半透明化 <数値>型が全く見えてない		            70
	public const int HIDE_NEXT				= 10;//	ミノ隠し <数値>NEXT隠し。カウントdown。消えた時に新しい	50
	public const int HOLD_BAN				= 11;//	ホールド禁止 <数値>攻撃力減少効果に入れ替え。ターンdown。消えた時に新しいスキルが湧く	50
	public const int REGENERATION			= 12;//	自動回復 <数値>回腹力2倍	
	public const int STATUS_ATTACK_CON		= 13;//	攻撃力 <数値> 300
	public const int STATUS_DEFENCE_CON		= 14;//	防御力 <数値> 300
	public const int STATUS_MAXHP_CON		= 15;//	最大ＨＰ <数値> 300
	public const int STATUS_AVOID_CON		= 16;//	回避率 <数値> マックス25　(1%単位)	25 partyEnemyLittleDelay
	public const int STATUS_HEAL_CON		= 17;//	回復力 <数値> 200 
	public const int STATUS_HP_CON			= 18;//	ＨＰ直接 <数値> 
	public const int STATUS_EXP_CON			= 19;//	経験値取得数 <数値> 150
	public const int STATUS_GLOD_CON		= 20;//	金取得数 <数値> 150
	public const int STATUS_ITEMDROP_CON	= 21;//	アイテムドロップ <数値> 50
	public const int STATUS_ATTACK_RAT		= 22;//	攻撃力 <数値> 300 
	public const int STATUS_DEFENCE_RAT		= 23;//	防御力 <数値> 300
	public const int STATUS_MAXHP_RAT		= 24;//	最大ＨＰ <数値> 300
	public const int STATUS_AVOID_RAT		= 25;//	回避率 <数値> マックス25　(1%単位) 25
	public const int STATUS_HEAL_RAT		= 26;//	回復力 <数値> 200 
	public const int STATUS_HP_RAT			= 27;//	ＨＰ直接 <数値> 
	public const int STATUS_EXP_RAT			= 28;//	経験値取得数 <数値> 150
	public const int STATUS_GLD_RAT			= 29;//	金取得数 <数値> 150
	public const int STATUS_DRP_RAT			= 30;//	アイテムドロップ <数値> 50
	public const int STATUS_MINO			= 31;//	ミノ落下補正 <数値> 0 
	public const int LUCKY_HEEL				= 32;//	ラッキーヒール10%確定5
	public const int VIRUS_MIST				= 33;//	毒霧15%確定5
	public const int CHICKEN_MIST			= 34;//	ビビリーカウントDOWN5
	public const int POISON					= 35;//	毒を盛る15%確定5
	public const int NIGHTMARE				= 36;//	悪夢15%確定5
	public const int SAMURAI_SOUL			= 37;//	侍の魂10%30
	public const int MINO_O_HEAL			= 38;//	Ｏミノ回復 5 演出微妙( 5ターンO壊さないと発動)
	public const int MINO_L_HEAL			= 39;//	Ｌミノ回復 5 演出微妙( 5ターンL壊さないと発動)
	public const int MINO_Z_HEAL			= 40;//	Ｚミノ回復 5 演出微妙( 5ターンZ壊さないと発動)
	public const int MINO_S_HEAL			= 41;//	Ｓミノ回復 5 演出微妙( 5ターンL壊さないと発動)
	public const int MINO_T_HEAL			= 42;//	Ｔミノ回復 5 演出微妙( 5ターンT壊さないと発動)
	public const int MINO_J_HEAL			= 43;//	Ｊミノ回復 5 演出微妙( 5ターンJ壊さないと発動)
	public const int GRAVITY_BOMB			= 44;//	グラビティボム50	毎ターンHPがどんどん減っていく375
	public const int TOUGHNESS				= 45;//	打たれ強さ50	受けるダメージが少なくなる90
	public const int REVENGE				= 46;//	リベンジ50	攻撃を受けた時にダメージ＋上昇	75
	public const int LONG_STACK				= 47;//	ロングスタック50	効果が永続的に上がっていくが受けるダメージも上がっていく
	public const int SPEED_STACK			= 48;//	速さを求めて50効果が永続的に上がっていくが受けるダメージも上がっていく
	public const int SPECIAL_STACK			= 49;//	新一の推理50効果が永続的に上がっていく
	public const int COUNTER				= 50;//	生存本能15%率50	攻撃された時に敵に同ダメージを返す75
	public const int REFLECT				= 51;//	魔法反射40%率50	攻撃された時に敵に（ダメージ＊３０％の威力の魔法を打ち返す90
	public const int BLOOD_DINNER			= 52;//	吸血種族10%率20	60
	public const int SURVIVE				= 53;//	負けん気20%率100	150
	public const int RESURRECTION			= 54;//	アンデッド20%率100	150
	public const int HIGH_SPEED_DROP		= 55;//	ハスタビリティ10%20	ミノ落下速度アップ
	public const int SHIELD_AURA			= 56;//	メタリック8回連続間防御力＋	virus
	public const int SKILL_DELAY			= 57;//	呪いの伝言12%20	戻すと進む 12％でmax6T呪
	public const int BERSERKER				= 58;//	バーサーカー	auraで5-25down 17-50%でwater
	public const int MIRACLE				= 59;//	奇跡の霊水25-50%でup　死にそうになった時再生	
	//	設定しない
	public const int AGGRESSIVE				= 60;//	好戦的な敵　呪いの泉
	public const int DANGER_CLOSE			= 61;//	死ぬ直前は威力が50の消しになる
	public const int LATEHERO				= 62;//	完全復活(1総攻撃目のみ)	
	public const int ADD_DAMAGE				= 63;//	不正データ	damege sup
	public const int POWER_ATTACK			= 64;//	不正データ	damege sup
	public const int OBNERIX_BONUS			= 65;//	テトリスボーナス	damege sup
	public const int SACRIFICE				= 66;//	不正データ	damege sup
	public const int RAGE					= 67;//	不正データ	damege sup
	public const int YOSE					= 68;//	不正データ	damege sup
	public const int BESTFIT				= 69;//	不正データ	damege sup
	public const int NARROW					= 70;//	不正データ 細くして消すシリーズ 細い幅
	public const int WIDE					= 71;//	不正データ 細くして消すシリーズ 細い幅
	public const int MINIMIZE				= 72;//	不正データ 細くして消すシリーズ 細い幅
	public const int NUU					= 73;//	不正データ
	public const int AOE					= 74;//	不正データ
	public const int TANK					= 75;//	不正データ
	public const int BIND_PREEMPTIVE_SKILL	= 76;//	戦闘時にスキルを使えなくさせる
	public const int BIND_ENEMY_USE_SKILL	= 77;//	エネミー側にスキルを使えなくさせる
	//	属性付き
	/// 攻撃力　(pasi condition)
	public const int STATUS_ATTACK_ATTR_CON			= 78;
	/// <summary>
	/// 防御力　(pasi condition)
	/// </summary>
	public const int STATUS_DEFENCE_ATTR_CON		= 79;
	/// <summary>
	/// HP最大値　(pasi condition)
	/// </summary>
	public const int STATUS_MAXHP_ATTR_CON			= 80;
	/// <summary>
	/// 攻撃力 <属性>　(pasi condition)
	/// </summary>
	public const int STATUS_ATTACK_ATTR_RAT			= 81;
	/// <summary>
	/// 防御 <属性>　(pasi condition)
	/// </summary>
	public const int STATUS_DEFENCE_ATTR_RAT		= 82;
	/// <summary>
	/// 最大HP <属性>　(pasi condition)
	/// </summary>
	public const int STATUS_MAXHP_ATTR_RAT			= 83;
	/// <summary>
	/// 攻撃力(属性)(全部)　(pasi condition)
	/// </summary>
	public const int STATUS_ATTACK_ALL_ATTR_CON		= 84;
	/// <summary>
	/// 防御力(属性)(全部)　(pasi condition)
	/// </summary>
	public const int STATUS_DEFENCE_ALL_ATTR_CON	= 85;
	/// <summary>
	/// HP最大値(属性)(全部)　(pasi condition)
	/// </summary>
	public const int STATUS_MAXHP_ALL_ATTR_CON		= 86;
	/// <summary>
	/// 攻撃力(属性)(全部)　(pasi condition)
	/// </summary>
	public const int STATUS_ATTACK_ALL_ATTR_RAT		= 87;
	/// <summary>
	/// 防御(属性)(全部)　(pasi condition)
	/// </summary>
	public const int STATUS_DEFENCE_ALL_ATTR_RAT	= 88;
	/// <summary>
	/// 最大HP(属性)(全部)　(pasi condition)
	/// </summary>
	public const int STATUS_MAXHP_ALL_ATTR_RAT		= 89;
	/// <summary>
	/// スキルディレイの増減　(pasi condition)
	/// </summary>
	public const int SKILL_DELAY_CON				= 90;
	/// <summary>
	/// スキルディレイの増減　(pasi condition)
	/// </summary>
	public const int SKILL_DELAY_RAT				= 91;
	/// <summary>
	/// スキルディレイの増減(属性付き)　(pasi condition)
	/// </summary>
	public const int SKILL_DELAY_CON_ATTR			= 92;
	/// <summary>
	/// スキルディレイの増減(属性付き)　(pasi condition)
	/// </summary>
	public const int SKILL_DELAY_RAT_ATTR			= 93;
	
	/// <summary>
	/// Upper bound for a valid condition id. UpdateCondition, AddTurn and Correction skip ids above
	/// it.
	/// </summary>
	public const int MAX					= 94;

	/// <summary>
	/// 同時管理出来るスキル数
	/// </summary>
	public const int CONDITION_MAX	= 30;

	// スキルレベルアップでの効果追加プラス効果一覧
	// ************************************************************
	/// <summary>
	/// 攻撃力増減
	/// </summary>
	public const int EFP2_ATTACK_CON	= 1;
	/// <summary>
	/// 防御力増減
	/// </summary>
	public const int EFP2_DEFENCE_CON	= 2;
	/// <summary>
	/// 最大ＨＰ増減
	/// </summary>
	public const int EFP2_MAXHP_CON		= 3;
	/// <summary>
	/// 回避率増減
	/// </summary>
	public const int EFP2_AVOID_CON		= 4;
	/// <summary>
	/// 回復力増減
	/// </summary>
	public const int EFP2_HEAL_CON		= 5;
	/// <summary>
	/// ＨＰ直接増減
	/// </summary>
	public const int EFP2_HP_CON		= 6;
	/// <summary>
	/// 経験値取得数増減
	/// </summary>
	public const int EFP2_EXP_CON		= 7;
	/// <summary>
	/// ゴールド取得数増減
	/// </summary>
	public const int EFP2_GOLD_CON		= 8;
	/// <summary>
	/// アイテムドロップ増減
	/// </summary>
	public const int EFP2_ITEMDROP_CON	= 9;
	/// <summary>
	/// 攻撃力倍率
	/// </summary>
	public const int EFP2_ATTACK_RAT	= 10;
	/// <summary>
	/// 防御力倍率
	/// </summary>
	public const int EFP2_DEFENCE_RAT	= 11;
	/// <summary>
	/// 最大ＨＰ倍率
	/// </summary>
	public const int EFP2_MAXHP_RAT		= 12;
	/// <summary>
	/// 回避率倍率
	/// </summary>
	public const int EFP2_AVOID_RAT		= 13;
	/// <summary>
	/// 回復力倍率
	/// </summary>
	public const int EFP2_HEAL_RAT		= 14;
	/// <summary>
	/// ＨＰ直接倍率
	/// </summary>
	public const int EFP2_HP_RAT		= 15;
	/// <summary>
	/// ミノ落下補正増減値
	/// </summary>
	public const int EFP2_MINOFALL		= 16;

	/// <summary>
	/// 同一スキルの重ね掛け上限
	/// </summary>
	public const int EFFECT_OL_MAX		= 4;

	/// <summary>
	/// Valid_e has the value 1, which matches the effectOl == 1 stacking check in isEffectOl.
	/// </summary>
	public enum EffectOverlap
	{
		Invalid_e		= 0,	// 上書きできない.
		Valid_e			= 1,	
	}

	/// <summary>
	/// チームの効果１
	/// </summary>
	public Condition[]			condition = new Condition[CONDITION_MAX];

	protected MonsterModelData.PartyGroup		mMyGroup = MonsterModelData.PartyGroup.Other_e;	//	パーティ

	public TeamCondition( MonsterModelData.PartyGroup Group )
	{
		mMyGroup = Group;
	}
	
	public MonsterModelData.PartyGroup MyGroup	{ get { return mMyGroup; } }

	/// <summary>
	/// Resizes the array to exactly CONDITION_MAX, keeping existing entries up to that count. This
	/// covers a null or wrong-length array, for example after deserialization. When the length is
	/// already correct, nothing changes.
	/// </summary>
	public void Normalize()
	{
		int tmpNum = ((null != condition)? condition.Length : 0);
		if( CONDITION_MAX == tmpNum )
		{
			return;
		}

		Condition[]	tmpNew = new Condition[ CONDITION_MAX ];
		if( 0 < tmpNum )
		{
			System.Array.Copy( condition , tmpNew , ( ( CONDITION_MAX <= tmpNum )? CONDITION_MAX :tmpNum ) );
		}

		condition = tmpNew;
	}


	/// <summary>
	/// ステータス限定の値を変換する
	/// </summary>
	/// <param name="num">Number.</param>
	public static int ConvertTarget(int num)
	{
		// Maps EFP2 stat codes 1-3 (flat) and 10-12 (rate) to the matching status condition. Every
		// other code returns -1.
		switch( num )
		{
		case 1	:	return STATUS_ATTACK_CON;		//	攻撃力(固定)
		case 2	:	return STATUS_DEFENCE_CON;	//	防御力(固定)
		case 3	:	return STATUS_MAXHP_CON;		//	最大HP(固定)

		case 10 :	return STATUS_ATTACK_RAT;		//	攻撃力(割合)
		case 11 :	return STATUS_DEFENCE_RAT;	//	防御力(割合)
		case 12 :	return STATUS_MAXHP_RAT;		//	最大HP(割合)
		}
		return -1;
	}

	/// <summary>
	/// ステータス限定の値を変換する
	/// 属性付き。
	/// </summary>
	/// <param name="num">Number.</param>
	public static int ConvertTargetAttr( int num , bool all = false )
	{
		// all selects the ALL_ATTR variants, which apply to every element, instead of the
		// single-element ones.
		if( all )
		{
			switch( num )
			{
			case 1	: return STATUS_ATTACK_ALL_ATTR_CON;	//	攻撃力(固定)
			case 2	: return STATUS_DEFENCE_ALL_ATTR_CON;	//	防御力(固定)
			case 3	: return STATUS_MAXHP_ALL_ATTR_CON;		//	最大HP(固定)
				
			case 10 : return STATUS_ATTACK_ALL_ATTR_RAT;	//	攻撃力(割合)
			case 11 : return STATUS_DEFENCE_ALL_ATTR_RAT;	//	防御力(割合)
			case 12 : return STATUS_MAXHP_ALL_ATTR_RAT;		//	最大HP(割合)
			}
		}
		else
		{
			switch( num )
			{
			case 1	: return STATUS_ATTACK_ATTR_CON;	//	攻撃力(固定)
			case 2	: return STATUS_DEFENCE_ATTR_CON;	//	防御力(固定)
			case 3	: return STATUS_MAXHP_ATTR_CON;		//	最大HP(固定)
				
			case 10 : return STATUS_ATTACK_ATTR_RAT;	//	攻撃力(割合)
			case 11 : return STATUS_DEFENCE_ATTR_RAT;	//	防御力(割合)
			case 12 : return STATUS_MAXHP_ATTR_RAT;		//	最大HP(割合)
			}
		}
		return -1;
	}

	/// <summary>
	/// スキルディレイの値を変換する
	/// </summary>
	/// <param name="num">Number.</param>
	/// <param name="attr">0:属性なし / その他:属性付き</param>
	public static int ConvertSkillDelay( int num, int attr )
	{
		// EFP2 codes 10-15 are rate types; everything else, including unknown codes, falls back to
		// the flat (CON) variant.
		int result = SKILL_DELAY_CON;

		if( attr == 0 )
		{
			switch( num )
			{
			case 10:
			case 11:
			case 12:
			case 13:
			case 14:
			case 15:
				result = SKILL_DELAY_RAT;
				break;
			default: result = SKILL_DELAY_CON; break;
			}
		}
		else
		{
			switch( num )
			{
			case 10:
			case 11:
			case 12:
			case 13:
			case 14:
			case 15:
				result = SKILL_DELAY_RAT_ATTR;
				break;
			default: result = SKILL_DELAY_CON_ATTR; break;
			}
		}
		return result;
	}


	/// <summary>
	/// デバッグ用
	/// ターゲットの効果の説明を返す。
	/// </summary>
	/// <param name="num">Number.</param>
	public static string DebugGetTargetText(int num)
	{
		string tmpret = string.Empty;
		string rateSuffix = " 割合";
		string fixedSuffix = " 固定";

		switch( num )
		{
		case 1	:	tmpret +=	"攻撃力" + fixedSuffix;		break;
		case 10	:	tmpret +=	"攻撃力" + rateSuffix;		break;
		case 2	:	tmpret +=	"防御" + fixedSuffix;	break;
		case 11	:	tmpret +=	"防御" + rateSuffix;	break;
		case 3	:	tmpret +=	"最大HP" + fixedSuffix;		break;
		case 12	:	tmpret +=	"最大HP" + rateSuffix;		break;
		case 4	:	tmpret +=	"回避" + fixedSuffix;		break;
		case 13	:	tmpret +=	"回避" + rateSuffix;		break;
		case 5	:	tmpret +=	"回復力" + fixedSuffix;		break;
		case 14	:	tmpret +=	"回復力" + rateSuffix;		break;
		case 6	:	tmpret +=	"HP" + fixedSuffix;			break;
		case 15	:	tmpret +=	"HP" + rateSuffix;			break;
		case 7	:	tmpret +=	"経験値" + fixedSuffix;		break;
		case 8	:	tmpret +=	"お金" + fixedSuffix;		break;
		case 9	:	tmpret +=	"アイテムドロップ" + fixedSuffix;	break;
		case 16	:	tmpret +=	"ミノ落下補正" + fixedSuffix;	break;

		default	:
			return string.Empty;
		}

		string tmpTar;
		// Codes that ConvertTarget cannot map are shown greyed and marked with [未]. The bracketed
		// hex values are color tags.
		if( 0 > ConvertTarget(num) )
		{
			tmpTar = "[b0b0b0][未]" + tmpret + "[ffffff]";
		}
		else
		{
			tmpTar = "[d0ffff]" + tmpret + "[ffffff]";
		}

		return tmpTar;

	}

	/// <summary>
	/// 空きスペースがあるか確認する
	/// </summary>
	/// <returns><c>true</c>, if space was checked, <c>false</c> otherwise.</returns>
	public virtual bool CheckSpace()
	{
		for(int i=0; i<condition.Length; i++)
		{
			if( condition[i].pazzleCondi == 0 ) return true;
		}
		
		return false;
	}
	/// <summary>
	/// 指定したコンディションがあるかどうかを確認する(パズル上の効果(pasi condition))。
	/// </summary>
	/// <returns><c>true</c>, if condition was checked, <c>false</c> otherwise.</returns>
	/// <param name="con">Conditionナンバー.</param>
	public virtual bool CheckCondition(int con , bool flg = true)
	{
		// Condition 0 marks an empty slot, so it is never reported as present.
		if (con == 0) return false;

		for(int i=0; i<condition.Length; i++)
		{
			// flg true searches the puzzle-side id (pazzleCondi); false searches the skill-side id
			// (condition).
			if (flg && condition[i].pazzleCondi == con) return true;
			else if (!flg && condition[i].condition == con) return true;
		}
		
		return false;
	}

	/// <summary>
	/// Checks only live puzzle slots for an overwrite type. Null types are skipped so that Equals
	/// is safe.
	/// </summary>
	public virtual bool CheckConditionType( string type )
	{
		for(int i=0; i<condition.Length; i++)
		{
			Condition tmp = condition[i];
			if( tmp.pazzleCondi == 0)
				continue;

			if( tmp.effectOwType == null )
				continue;

			if( tmp.effectOwType.Equals( type ) )
				return true;
		}//for()
		return false;
	}//CheckConditionType()
	
	//	effectOwRankを含めて確認.
	public virtual bool CheckConditionTypeRank( string type, int rank )
	{
		for(int i=0; i<condition.Length; i++)
		{
			Condition tmp = condition[i];
			if( tmp.pazzleCondi == 0)
				continue;

			if( tmp.effectOwType == null )
				continue;

			// Returns for the first slot with this type only: true means the given rank cannot
			// overwrite it.
			if( tmp.effectOwType.Equals( type ) )
				return (!tmp.checkRankOverwrite( rank ));
		}//for()
		return false;
	}//CheckConditionType()

	/// <summary>
	/// Returns true only when effectOl is 1 and this skill has fewer than EFFECT_OL_MAX (4) live
	/// copies. Slots with pazzleCondi 0 are not counted.
	/// </summary>
	public virtual bool isEffectOl (int skillId, int effectOl)
	{
		if (effectOl != 1) return false;
		int count = 0;
		for (int i = 0; i < condition.Length; i++) {
			Condition tmp = condition[i];
			if (tmp.skillId != skillId || tmp.pazzleCondi == 0)
				continue;
			count++;
			if (count >= EFFECT_OL_MAX) return false;
		}
		return true;
	}
	
	/// <summary>
	/// 指定コンディションの残りターン数を取得する
	/// </summary>
	/// <returns>The remaining time by type.</returns>
	/// <param name="con">Con.</param>
	public virtual int GetRemainingTimeByType(int con)
	{
		for(int i=0; i<condition.Length; i++)
		{
			// Returns the first match only, or -1 when none exists. Duplicates further along are
			// ignored.
			if (condition[i].condition == con) return condition[i].turn;
		}
		return -1;
	}

	/// <summary>
	/// 指定したコンディションの倍率を返す
	/// </summary>
	/// <returns>The power.</returns>
	/// <param name="num">コンディション.</param>
	public virtual float GetPower(int num)
	{
		return condition[num].power;
	}

	/// <summary>
	/// 指定したコンディションの倍率を返す
	/// </summary>
	/// <returns>The power.</returns>
	/// <param name="con">コンディション.</param>
	public virtual float GetPowerByType(int con)
	{
		for(int i=0; i<condition.Length; i++)
		{
			if (condition[i].condition == con) return condition[i].power;
		}

		return -1f;
	}
	
	/// <summary>
	/// 指定したコンディションの情報を返す
	/// </summary>
	/// <returns>Condition.</returns>
	/// <param name="num">num.</param>
	public virtual Condition GetCondition(int num)
	{
		return condition[num];
	}

	/// <summary>
	/// ConditionスロットのAllocを取得する
	/// </summary>
	/// <returns>The condition length.</returns>
	public virtual int GetConditionLength()
	{
		return (condition != null) ? condition.Length : 0;
	}
	
	/// <summary>
	/// 指定したコンディションを削除する
	/// </summary>
	/// <param name="num">Number.</param>
	public virtual bool DeleteConditionWithNum(int conditionNo)
	{
		bool result = false;
		// Zero and negative ids are rejected because 0 marks an empty slot.
		if(0 >= conditionNo) return false;

		for(int i=0; i<condition.Length; i++)
		{
			// Every slot with this id is cleared, not just the first, and the slots are then
			// packed.
			if ( conditionNo == condition[i].condition )
			{
				condition[i].skillId = 0;
				condition[i].condition = 0;
				condition[i].attr = 0;
				condition[i].weakAttr = 0;
				condition[i].turn = 0;
				condition[i].pazzleCondi = 0;
				condition[i].pazzleTurn = 0;
				condition[i].effectOwType = string.Empty;
				condition[i].effectOwRank = 0;
				condition[i].power = 0;
				condition[i].icon = 0;
				condition[i].enable = false;
				condition[i].advantage = false;
				condition[i].turnType = false;
				condition[i].skipUpdate = false;
				result = true;
			}
		}

		Packed();

		return result;
	}

	/// <summary>
	/// 指定したコンディションを削除する
	/// </summary>
	/// <param name="num">Number.</param>
	public virtual bool DeleteCondition(int num)
	{
		bool result = false;

		// Negative num is not checked and throws on the array access.
		if(num >= condition.Length) return result;
		
		if(condition[num].condition != 0)
		{
			condition[num].skillId = 0;
			condition[num].condition = 0;
			condition[num].attr = 0;
			condition[num].weakAttr = 0;
			condition[num].turn = 0;
			condition[num].pazzleCondi = 0;
			condition[num].pazzleTurn = 0;
			condition[num].effectOwType = string.Empty;
			condition[num].effectOwRank = 0;
			condition[num].power = 0;
			condition[num].icon = 0;
			condition[num].enable = false;
			condition[num].advantage = false;
			condition[num].turnType = false;
			condition[num].skipUpdate = false;
			
			// Shifts the following entries up one slot and stops at the first empty one. This
			// relies on live entries being contiguous, as Packed keeps them.
			for(int j=num+1; j<condition.Length; j++)
			{
				if(condition[j].condition != 0)
				{
					condition[j-1].skillId = condition[j].skillId;
					condition[j-1].condition = condition[j].condition;
					condition[j-1].attr = condition[j].attr;
					condition[j-1].weakAttr = condition[j].weakAttr;
					condition[j-1].turn = condition[j].turn;
					condition[j-1].pazzleCondi = condition[j].pazzleCondi;
					condition[j-1].pazzleTurn = condition[j].pazzleTurn;
					condition[j-1].effectOwType = condition[j].effectOwType;
					condition[j-1].effectOwRank = condition[j].effectOwRank;
					condition[j-1].power = condition[j].power;
					condition[j-1].icon = condition[j].icon;
					condition[j-1].enable = condition[j].enable;
					condition[j-1].advantage = condition[j].advantage;
					condition[j-1].turnType = condition[j].turnType;
					condition[j-1].skipUpdate = condition[j].skipUpdate;
					condition[j-1].exParam1 = condition[j].exParam1;
					condition[j-1].useSkillSlot = condition[j].useSkillSlot;
					
					condition[j].skillId = 0;
					condition[j].condition = 0;
					condition[j].attr = 0;
					condition[j].weakAttr = 0;
					condition[j].turn = 0;
					condition[j].pazzleCondi = 0;
					condition[j].pazzleTurn = 0;
					condition[j].effectOwType = string.Empty;
					condition[j].effectOwRank = 0;
					condition[j].power = 0;
					condition[j].icon = 0;
					condition[j].enable = false;
					condition[j].advantage = false;
					condition[j].turnType = false;
					condition[j].skipUpdate = false;
				}
				else
				{
					break;
				}
			}
			result = true;
		}

		return result;
	}

	/// <summary>
	/// 該当コンディションの情報を取得する
	/// </summary>
	/// <returns>The condition info.</returns>
	/// <param name="con">Con.</param>
	public virtual Condition[] GetConditionInfo(int con)
	{
		System.Collections.Generic.List<Condition> tmp = new System.Collections.Generic.List<Condition>();

		for(int i = 0; i < condition.Length; i++)
		{
			if(condition[i].condition == con)
				tmp.Add (condition[i]);
		}
		
		return tmp.ToArray();
	}

	/// <summary>
	/// 指定したスロットのアイコン名を渡す
	/// </summary>
	/// <returns>The icon.</returns>
	public virtual int GetIcon(int num)
	{
		return condition[num].icon;
	}
	
	/// <summary>
	/// 指定したコンディションが全部でいくつの値かを算出する
	/// </summary>
	/// <returns>The total power.</returns>
	/// <param name="con">Conditionナンバー.</param>
	public virtual float GetTotalPower(int con)
	{
		float tmp_total = 0;
		
		for(int i = 0; i < condition.Length; i++)
		{
			if(condition[i].condition == con)
			{
				if(condition[i].enable == true)
				{
					tmp_total += condition[i].power;
				}
			}
		}
		
		return tmp_total;
	}

	/// <summary>
	/// 指定したコンディションの効果を取得する
	/// </summary>
	/// <returns>The total exParam1.</returns>
	/// <param name="con">Conditionナンバー.</param>
	public virtual int GetTotalExParam1(int con)
	{
		int result = 0;
		
		for(int i = 0; i < condition.Length; i++)
		{
			if(condition[i].condition == con)
			{
				if(condition[i].enable == true)
				{
					result += condition[i].exParam1;
				}
			}
		}
		
		return result;
	}
	
	/// <summary>
	/// 指定したコンディションが全部でいくつあるかを算出する
	/// </summary>
	/// <returns>The total count.</returns>
	/// <param name="con">Conditionナンバー.</param>
	public virtual uint GetTotalCount(int con)
	{
		uint sum = 0;
		for(int i = 0; i < condition.Length; i++)
		{
			if (condition[i].condition == con) sum++;
		}
		return sum;
	}

	/// <summary>
	/// 指定したコンディションの反映値を取得する
	/// </summary>
	/// <returns>The total power.</returns>
	/// <param name="con">Conditionナンバー.</param>
	public virtual float GetTotalPower(int con, uint attr)
	{
		float tmp_total = 0;
		
		for(int i = 0; i < condition.Length; i++)
		{
			if( condition[i].condition != con )
				continue;
			
			// checkAttr also accepts attr 0, so entries without an element apply to every element.
			if( !condition[i].checkAttr(attr) )
				continue;
			
			if( !condition[i].enable )
				continue;
			
			tmp_total += condition[i].power;
		}
		
		return tmp_total;
	}
	/// <summary>
	/// 指定したコンディションの強化値の合計を取得する
	/// </summary>
	/// <returns>The total power.</returns>
	/// <param name="con">Conditionナンバー.</param>
	public virtual float GetTotalUpPowerSum(int con, uint attr)
	{
		float tmp_total = 0;
		uint tmpAttrFlg = ObneRixAttr.ConvertAttrToFlg( attr );
		
		for(int i = 0; i < condition.Length; i++)
		{
			if( condition[i].condition != con )
				continue;
			
			// An entry with attr 0 has no element and always matches. An entry with an element
			// must match the flag converted from the requested attr.
			if( false == ObneRixAttr.CheckEnableAttr( tmpAttrFlg, (uint)condition[i].attr ) && condition[i].attr != 0 )
				continue;	//チェック非対象属性
			
			if( !condition[i].enable )
				continue;
			
			// Only positive powers are summed. Zero and negative values are debuffs and are
			// handled by GetTotalDownPowerProduct.
			if( 0f >= condition[i].power )
				continue;	//強化ではない.
			
			tmp_total += condition[i].power;
		}
		
		return tmp_total;
	}
	/// <summary>
	/// 指定したコンディションの弱体値の総和を取得する
	/// </summary>
	/// <returns>The total power.</returns>
	/// <param name="con">Conditionナンバー.</param>
	public virtual float GetTotalDownPowerProduct(int con, uint attr, float div)
	{
		float tmp_total = 1f;
		uint tmpAttrFlg = ObneRixAttr.ConvertAttrToFlg( attr );
		
		// tmpRate is -1/div, or zero when div is close to zero. Each debuff then multiplies the
		// total by (1 - power * tmpRate) = (1 + power/div). Example: div 100 and powers -20 and
		// -50 give 0.8 * 0.5 = 0.4. With no debuffs the result is 1.
		float tmpRate = ( float.Epsilon < Mathf.Abs( div ) )? (-1f) / div : (-0f);
		
		for(int i = 0; i < condition.Length; i++)
		{
			if( condition[i].condition != con )
				continue;
			
			if( false == ObneRixAttr.CheckEnableAttr( tmpAttrFlg, (uint)condition[i].attr ) && condition[i].attr != 0 )
				continue;	//チェック非対象属性
			
			if( !condition[i].enable )
				continue;
			
			// Only negative powers count here; zero and positive values are left to
			// GetTotalUpPowerSum.
			if( 0f <= condition[i].power )
				continue;	//弱体ではない.
			
			tmp_total *= ( 1f - ( condition[i].power * tmpRate ) );
		}
		
		return tmp_total;
	}

	/// <summary>
	/// 指定したコンディションの属性別の効果値の合計を取得する
	/// </summary>
	/// <returns>The total exParam1.</returns>
	/// <param name="con">Conditionナンバー.</param>
	public virtual int GetTotalExParam1(int con, uint attr)
	{
		int result = 0;

		uint tmpAttrFlg = ObneRixAttr.ConvertAttrToFlg( attr );
		
		for(int i = 0; i < condition.Length; i++)
		{
			if( condition[i].condition != con )
				continue;
			
			if( false == ObneRixAttr.CheckEnableAttr( tmpAttrFlg, (uint)condition[i].attr ) && condition[i].attr != 0 )
				continue;	//チェック非対象属性
			
			if( !condition[i].enable )
				continue;
			
			result += condition[i].exParam1;
		}
		
		return result;
	}
	
	/// <summary>
	/// 指定したコンディションを設定する
	/// </summary>
	/// <param name="con">Conditionナンバー.</param>
	public virtual void setEnable(int con, bool bValue)
	{
		for(int i = 0; i < condition.Length; i++)
		{
			if(condition[i].condition == con) condition[i].enable = bValue;
		}
	}
	
	
	/// <summary>
	/// 空いているスロット(パズル上の効果(pasi condition))を見つけてそこにコンディションをセットする
	/// </summary>
	/// <param name="con">条件.</param>
	/// <param name="power">倍率.</param>
	/// <param name="turn">ターン数.</param>
	/// <param name="effectOwType"></param>
	/// <param name="effectOwRank"></param>
	public virtual int SetCondition(int skillId, int con, int attr, int turn, float power, int icon, string effectOwType, int effectOwRank, bool advantage, bool turnType, bool skipUpdate=false, int exParam1 = 0, MonsterModel useMonsterModel = null, int effectOl = 0)
	{
		// First pass: try to overwrite a live slot with the same effectOwType when the new rank
		// wins (higher rank, or equal rank with an '@' prefix). This is skipped when isEffectOl
		// still allows stacking for this skill.
		for(int i=0; i<condition.Length; i++)
		{
			if(0 < condition[i].pazzleCondi
			   && effectOwType != null
			   && effectOwType.Equals( condition[i].effectOwType )
			   && condition[i].checkRankOverwrite( effectOwRank )
			   && !isEffectOl( skillId, effectOl )
			   )
			{
				condition[i].skillId		= skillId;
				condition[i].condition		= con;
				condition[i].attr			= attr;
				condition[i].pazzleCondi	= con;
				condition[i].turn			= turn;
				condition[i].pazzleTurn		= turn;
				condition[i].power			= power;
				condition[i].effectOwType	= effectOwType;
				condition[i].effectOwRank	= effectOwRank;
				condition[i].icon			= icon;
				condition[i].enable			= true;
				condition[i].advantage		= advantage;
				condition[i].turnType		= turnType;
				condition[i].skipUpdate		= skipUpdate;
				condition[i].exParam1		= exParam1;
				
				// useSkillSlot records the caster's ModelIndex, or -1 when no model is given.
				if( null != useMonsterModel )
				{
					condition[i].useSkillSlot	= useMonsterModel.ModelIndex;
				}
				else
				{
					condition[i].useSkillSlot	= -1;
				}
				return i;
			}
		}
		
		// Second pass: take the first slot whose pazzleCondi is zero or negative. It returns -1
		// when all CONDITION_MAX slots are in use.
		for(int i=0; i<condition.Length; i++)
		{
			if(0 >= condition[i].pazzleCondi)
			{
				condition[i].skillId		= skillId;
				condition[i].condition		= con;
				condition[i].attr			= attr;
				condition[i].pazzleCondi	= con;
				condition[i].turn			= turn;
				condition[i].pazzleTurn		= turn;
				condition[i].power			= power;
				condition[i].effectOwType	= effectOwType;
				condition[i].effectOwRank	= effectOwRank;
				condition[i].icon			= icon;
				condition[i].enable			= true;
				condition[i].advantage		= advantage;
				condition[i].turnType		= turnType;
				condition[i].skipUpdate		= skipUpdate;
				condition[i].exParam1		= exParam1;
				
				if( null != useMonsterModel )
				{
					condition[i].useSkillSlot	= useMonsterModel.ModelIndex;
				}
				else
				{
					condition[i].useSkillSlot	= -1;
				}
				return i;
			}
		}
		return -1;
	}
	
	/// <summary>
	/// ターン経過によるコンディションの初期化を行う
	/// 仕様：減算
	/// </summary>
	/// <returns><c>true</c>, if condition was updated, <c>false</c> otherwise.</returns>
	/// <param name="drop">True=ドロップ消費スキル, False=ドロップ非消費スキル.</param>
	/// <returns>存在を確認したらtrue</returns>
	public virtual bool UpdateCondition(bool drop)
	{
		// Counts down turn for enabled entries whose skill matches the drop/non-drop kind. An
		// entry with skipUpdate set is spared once and its flag is cleared. An entry that reaches
		// zero only gets condition set to 0; Packed then overwrites it with later entries.
		bool bRet = false;
		
		for(int i=0; i<condition.Length; i++)
		{
			if (!condition[i].enable) continue;

			if (1 > condition[i].condition
			    || MAX < condition[i].condition) {
				continue;
			}

			// Drop-limited and ordinary effects are decremented on separate calls, selected by the
			// drop argument.
			if (drop != CheckTurnType( condition[i].skillId )) {
				continue;
			}
	
			// A freshly applied effect set with skipUpdate=true does not lose a turn on the first
			// update after it is applied.
			if (condition[i].skipUpdate) {
				condition[i].skipUpdate = false;
				bRet = true;
				continue;
			}

			condition[i].turn--;
			
			if(condition[i].turn <= 0)
			{
				condition[i].condition = 0;
			}
			
		}
		
		Packed();

		return bRet;
	}

	/// <summary>
	/// 再ターン経過処理
	/// </summary>
	/// <param name="drop">True=ドロップ消費スキル, False=ドロップ非消費スキル.</param>
	public virtual void AddTurn(bool drop = true)
	{
		// Counts down the puzzle-side copy (pazzleCondi/pazzleTurn) independently of turn. It
		// releases the slot for SetCondition by zeroing pazzleCondi and clearing the overwrite
		// type.
		for(int i=0; i<condition.Length; i++)
		{
			if (1 > condition[i].pazzleCondi
			    || MAX < condition[i].pazzleCondi) {
				continue;
			}

			if (drop != CheckTurnType( condition[i].skillId )) {
				continue;
			}

			if (condition[i].skipUpdate) {
				continue;
			}
			
			condition[i].pazzleTurn--;
			
			// The check is == 0, not <= 0, so an entry that starts with pazzleTurn 0 or less keeps
			// counting into negatives and is never released here.
			if(condition[i].pazzleTurn == 0)
			{
				condition[i].pazzleCondi = 0;
				condition[i].effectOwType = string.Empty;
			}
		}
	}
	
	/// <summary>
	/// コンディションの初期化(減算分黙らせる)
	/// </summary>
	/// <param name="drop">True=ドロップ消費スキル, False=ドロップ非消費スキル.</param>
	public virtual void SkipUpdateAll(bool drop)
	{
		// Sets skipUpdate on every slot of the given kind, including empty ones, so the next
		// UpdateCondition for that kind decrements nothing already present.
		for(int i=0; i<condition.Length; i++)
		{
			if (drop != CheckTurnType(condition[i].skillId)) {
				continue;
			}
			condition[i].skipUpdate = true;
		}
	}
	
	/// <summary>
	/// 補正調整を行う
	/// 仕様：初期化
	/// </summary>
	/// <returns><c>true</c>, if condition was updated routine, false if there wasn't any change.</returns>
	public virtual bool Correction()
	{
		// Resets each live turn back to pazzleTurn after a skill is confirmed. It stops at the
		// first entry that expires and returns true, so later entries in the same call are not
		// reset.
		for(int i=0; i<condition.Length; i++)
		{
			if (1 > condition[i].condition
			    || MAX < condition[i].condition) {
				continue;
			}

			condition[i].turn = condition[i].pazzleTurn;
			if(condition[i].turn <= 0)
			{
				condition[i].condition = 0;
				// No Packed call follows, so the cleared slot stays in the middle of the array
				// until another method packs it.
				return true;
			}
		}	
		return false;
	}
	
	/// <summary>
	/// 上書きコンディションに矯正する
	/// 仕様：上書き
	/// </summary>
	public virtual void Clear()
	{
		for(int i=0; i<condition.Length; i++)
		{
			condition[i].skillId		= 0;
			condition[i].condition		= 0;
			condition[i].attr			= 0;
			condition[i].weakAttr		= 0;
			condition[i].turn			= 0;
			condition[i].pazzleCondi	= 0;
			condition[i].pazzleTurn		= 0;
			condition[i].effectOwType	= string.Empty;
			condition[i].effectOwRank	= 0;
			condition[i].power			= 0;
			condition[i].icon			= 0;
			condition[i].enable			= false;
			condition[i].advantage		= false;
			condition[i].turnType		= false;
			condition[i].skipUpdate		= false;
		}
	}
	
	/// <summary>
	/// 指定したコンディションを初期化する
	/// </summary>
	/// <param name="num">Number.</param>
	public virtual void Clear(int num)
	{
		condition[num].skillId			= 0;
		condition[num].condition		= 0;
		condition[num].attr				= 0;
		condition[num].weakAttr			= 0;
		condition[num].turn				= 0;
		condition[num].pazzleCondi		= 0;
		condition[num].pazzleTurn		= 0;
		condition[num].effectOwType		= string.Empty;
		condition[num].effectOwRank		= 0;
		condition[num].power			= 0;
		condition[num].icon				= 0;
		condition[num].enable			= false;
		condition[num].advantage		= false;
		condition[num].turnType			= false;
		condition[num].skipUpdate		= false;
	}
	
	/// <summary>
	/// 有利効果を削除する
	/// </summary>
	public virtual void DeleteAdvantage()
	{
		for(int i=0; i<condition.Length; i++)
		{
			if (!condition[i].enable) {
				continue;
			}

			if (condition[i].advantage) {
				// Clear(i) also sets enable false. The list is packed once afterward instead of
				// for each removal.
				Clear(i);
			}
		}
		Packed();
	}
	
	/// <summary>
	/// 不利効果を削除する
	/// </summary>
	public virtual void DeleteDisadvantage()
	{
		for(int i=0; i<condition.Length; i++)
		{
			if (!condition[i].enable) {
				continue;
			}

			if (!condition[i].advantage) {
				Clear(i);
			}
		}
		Packed();
	}
	
	/// <summary>
	/// 不利効果のリストを渡す
	/// </summary>
	public virtual int[] GetDisadvantage()
	{
		System.Collections.Generic.List<int> tmp = new System.Collections.Generic.List<int>();
		
		for(int i=0; i<condition.Length; i++)
		{
			if (!condition[i].enable) {
				continue;
			}

			if (!condition[i].advantage) {
				// skillId can repeat when one skill has set several effects.
				tmp.Add(condition[i].skillId);
			}
		}
		return tmp.ToArray();
	}

	/// <summary>
	/// Compacts live entries (condition != 0) toward the front so that a scan can treat the first
	/// empty slot as the end of the list, as DeleteCondition's shift loop does. CounterB is the
	/// write position and CounterA the read position. When the entry at CounterB already has the
	/// same condition number as the one read, it is left in place and only CounterB advances.
	/// </summary>
	private void Packed()
	{
		int CounterA = 0;
		int CounterB = 0;
		for (; CounterA < condition.Length; CounterA++) {

			if (condition[CounterA].condition == 0) {
				continue;
			}

			// When CounterA equals CounterB this comparison is always true, so an entry that is
			// already packed is never copied onto itself and then wiped.
			if (condition[CounterB].condition == condition[CounterA].condition) {
				CounterB++;
			} else {
				// exParam1 and useSkillSlot are moved as well, so after packing those two fields
				// follow the entry.
				condition[CounterB].skillId         = condition[CounterA].skillId;
				condition[CounterB].condition       = condition[CounterA].condition;
				condition[CounterB].attr            = condition[CounterA].attr;
				condition[CounterB].weakAttr        = condition[CounterA].weakAttr;
				condition[CounterB].turn            = condition[CounterA].turn;
				condition[CounterB].pazzleCondi     = condition[CounterA].pazzleCondi;
				condition[CounterB].pazzleTurn      = condition[CounterA].pazzleTurn;
				condition[CounterB].effectOwType    = condition[CounterA].effectOwType;
				condition[CounterB].effectOwRank    = condition[CounterA].effectOwRank;
				condition[CounterB].power           = condition[CounterA].power;
				condition[CounterB].icon            = condition[CounterA].icon;
				condition[CounterB].enable          = condition[CounterA].enable;
				condition[CounterB].advantage       = condition[CounterA].advantage;
				condition[CounterB].turnType        = condition[CounterA].turnType;
				condition[CounterB].skipUpdate      = condition[CounterA].skipUpdate;
				condition[CounterB].exParam1        = condition[CounterA].exParam1;
				condition[CounterB].useSkillSlot    = condition[CounterA].useSkillSlot;

				condition[CounterA].skillId         = 0;
				condition[CounterA].condition       = 0;
				condition[CounterA].attr            = 0;
				condition[CounterA].weakAttr        = 0;
				condition[CounterA].turn            = 0;
				condition[CounterA].pazzleCondi     = 0;
				condition[CounterA].pazzleTurn      = 0;
				condition[CounterA].effectOwType    = string.Empty;
				condition[CounterA].effectOwRank    = 0;
				condition[CounterA].power           = 0;
				condition[CounterA].icon            = 0;
				condition[CounterA].enable          = false;
				condition[CounterA].advantage       = false;
				condition[CounterA].turnType        = false;
				condition[CounterA].skipUpdate      = false;

				CounterB++;
			}
		}
	}

	/// <summary>
	/// スキルIDを渡して、ドロップ消費かを確認する
	/// </summary>
	/// <param name="skillID">Skill I.</param>
	protected virtual bool CheckTurnType(int skillID)
	{
		return SkillData.CheckTurnType(skillID);
	}

	/// <summary>
	/// デバッグ用
	/// </summary>
	public virtual void DebugShow()
	{
		Debug.Log("condition show");

		for(int i=0; i<condition.Length; i++)
		{
			if (condition[i].condition == 0) continue;

			SkillData.Info skillinfo = SkillData.GetSkill( condition[i].skillId );

			if (skillinfo != null) Debug.Log( skillinfo.Name + " Rare:" + skillinfo.rare + " :" + condition[i].condition + " :" + condition[i].power);
		}
	}

	/// <summary>
	/// Clone this condition.
	/// </summary>
	public TeamCondition Clone()
	{
		// The Condition array is cloned so the copy's slots are independent. Condition is a
		// struct, so element fields are copied by value, while the effectOwType strings are
		// shared.
		TeamCondition copy = (TeamCondition)this.MemberwiseClone();
		copy.condition = (Condition[])this.condition.Clone();
		return copy;
	}
	

	[System.Serializable]
	public struct Condition
	{
		/// <summary>
		/// スキルナンバー
		/// </summary>
		public  int     skillId;
		/// <summary>
		/// 種類
		/// </summary>
		public  int     condition;
		/// <summary>
		/// 属性
		/// </summary>
		public  int     attr;
		/// <summary>
		/// 属性
		/// </summary>
		public  int     weakAttr;
		/// <summary>
		/// スキルのターン数
		/// </summary>
		public  int     turn;
		/// <summary>
		/// パズルのターン数
		/// </summary>
		public  int     pazzleCondi;
		/// <summary>
		/// パズルのターン数
		/// </summary>
		public  int     pazzleTurn;
		/// <summary>
		/// 効果タイプ
		/// </summary>
		public  string  effectOwType;
		/// <summary>
		/// 上書きランク
		/// </summary>
		public  int     effectOwRank;
		/// <summary>
		/// 倍率
		/// </summary>
		public  float   power;
		/// <summary>
		/// アイコン名
		/// </summary>
		public  int     icon;
		/// <summary>
		/// 有効
		/// </summary>
		public  bool    enable;
		/// <summary>
		/// 有利
		/// </summary>
		public  bool    advantage;
		/// <summary>
		/// システムのターン関係無し
		/// </summary>
		public  bool    turnType;
		/// <summary>
		/// Update前フラグ
		/// </summary>
		public  bool    skipUpdate;
		/// <summary>
		/// スキルレベルアップ追加効果出力値
		/// </summary>
		public  int     exParam1;
		/// <summary>
		/// スキル使用時のモデルインデックス(-1:通常効果)
		/// </summary>
		public	int		useSkillSlot;

		//	先頭が@の場合、同ランクでも上書きする。
		public bool isSameRankOverwrite()
		{
			// An empty or null type can never be overwritten at the same rank.
			if( string.IsNullOrEmpty( effectOwType ) )
				return false;

			return ( '@' == effectOwType[0] );
		}//	isSameRankOverwrite()

		//	上書き確認
		public bool checkRankOverwrite( int rank )
		{
			// A higher incoming rank always wins and a lower one always loses. On a tie, the '@'
			// prefix decides.
			if( rank > effectOwRank )
			{
				return true;
			}
			else if( rank < effectOwRank )
			{
				return false;
			}

			return isSameRankOverwrite();
		}//	checkRankOverwrite()

		//	inputAttrが対象か渡す
		public bool checkAttr( uint inputAttr )
		{
			uint inputFlg = ObneRixAttr.ConvertAttrToFlg( inputAttr );
			// Entries with attr 0 have no element and match any input.
			return( ObneRixAttr.CheckEnableAttr( inputFlg, (uint)attr ) || attr == 0 );
		}
	};

}
