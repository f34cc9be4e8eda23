using System;
using System.Collections.Generic;
using UnityEngine;
using DRASANEX.ObnerixCore;

public class BattleQuestCoop : BattleQuest
{
	/// <summary>
	/// Status suffix chosen in SetName: Normal_e leaves the shortened nickname bare, and the other
	/// three append the localized text for NameDie, NameImpossibleContinue or NameRevival.
	/// </summary>
	public enum NameType
	{
		Normal_e,
		Die_e,
		ImpossibleContinue_e,
		Revival_e
	}

	/// <summary>
	/// Step of the fade-driven model swap run by ChangeHeroToCoopSkillModel and
	/// ChangeCoopSkillModelToHero; each step advances once per COOP_FADE_CHANGE_TIME, and Wait_e
	/// means the swap is finished and the next phase has already been started.
	/// </summary>
	public enum CoopSkillModelStatus
	{
		None_e,
		Escape_e,
		ComeIn_e,
		Wait_e
	}

	// async_wait待機を強制的に解除する際のタイマー
	private const float ASYNC_WAIT_MAX_TIMER = 20.0f;
    /// <summary>
    /// モデル再配置タイマー
    /// </summary>
    private const float MODEL_REPOSITION_TIMER = 01.6f;
    /// <summary>
    /// 最大協力プレイ人数
    /// </summary>
    private const int COOP_PLAYER_MAX = 4;
	/// <summary>
	/// 協力プレイ時のスキルスロットのフェード時間
	/// </summary>
	private const float COOP_FADE_CHANGE_TIME = 0.4f;
	/// <summary>
	/// 協力プレイ時のスキルチェック間隔
	/// </summary>
	private const float COOP_SKILL_CHECK_TIME = 0.9f;
	/// <summary>
	/// 極限状態状態継続ターン数
	/// </summary>
	private const int COOP_HP_LIMIT_OVER = 2;

    /// <summary>
    /// This value of -50 is the x offset used when the quest-end HP gauges are moved, and
    /// DeployMonsterFrame also uses it as the y base for the non-leader monster frames.
    /// </summary>
    private const float QUEST_END_HERO_HP_POSITION_X_OFFSET = -50.0f;

	/// <summary>
	/// シーンクラス取得
	/// </summary>
	private ModeObnerixQuestCoop sceneModeObnerixQuestCoop;

    /// <summary>
    /// キャラクター上部に表示するHPバーを管理するクラス
    /// </summary>
    protected HeroHpBarMangerCoop heroHpMngCoop;
    /// <summary>
    /// Stock indicator for the local player's queued skill; it is created in DeployMonsterFrame,
    /// filled by the confirm dialog's stock button and cleared when that player's coop skill
    /// starts.
    /// </summary>
    protected SkillStockUI skillStockUI;

    /// <summary>
    /// HpバーのノードをキャラクターのRootpointの位置に移動したかどうか
    /// </summary>
    protected bool isAdjustPositionHeroHpCoop = false;

	/// <summary>
	/// スキルを使用したプレイヤーのインデックス
	/// </summary>
	protected int skillUsePlayerIndex = 0;
	/// <summary>
	/// 敵スキル使用キャラの使用スロット
	/// </summary>
	protected int skillEnemyUseSlot = 0;
	
	/// <summary>
	/// 協力プレイのスキルモデルの状態
	/// </summary>
	protected CoopSkillModelStatus coopSkillModelStatus = CoopSkillModelStatus.None_e;

	/// <summary>
	/// Kept after OpenSkillConfirmDialog so that CloseSkillDialog and IsOpenSkillDialog can act on
	/// the open dialog from outside.
	/// </summary>
	protected DialogBase skillDialog = null;

	/// <summary>
	/// Party index of the hero being defended. It is set just before each GetCalcAttackDamageToHero
	/// call so that getSkillAdjustForDefense reads that hero's entry in attrCountList.
	/// </summary>
	private int currentDefenseIndex;

    /// <summary>
    /// One leader TeamCondition per party member, appended in SetCommonStatusData in
    /// PartyLeaderInfo order; GetHeroLeader(index) reads it and returns emptyCondition for an index
    /// outside the list.
    /// </summary>
    protected List<TeamCondition> heroLeaderList = new List<TeamCondition>();
    /// <summary>
    /// UI root per hero (HP gauge, attack gauge, name label) built in CreateHeroHpBar. The gauge
    /// and name lists below share its index, which is the party position.
    /// </summary>
    protected List<GameObject> heroCoopList = new List<GameObject>();
    /// <summary>
    /// HPゲージのデータを保持するリスト
    /// </summary>
    protected List<HpGuageCoop> hpGuageCoopList = new List<HpGuageCoop>();
    /// <summary>
    /// Attack gauge per hero; an entry is null when the GuageAttack child or its sprite is missing,
    /// so that the index still matches.
    /// </summary>
    protected List<AttackGuageCoop> attackGuageCoopList = new List<AttackGuageCoop>();
    /// <summary>
    /// Name label per hero, written by SetName; an entry is null when the prefab has no UILabel.
    /// </summary>
    protected List<UILabel> nameList = new List<UILabel>();

    /// <summary>
    /// Seconds since MovePerformanceStart. The value -1 means idle, and ProcessMoving counts only
    /// while the value is 0 or above.
    /// </summary>
    protected float moveStateTimer = -1.0f;

    /// <summary>
    /// ダメージ計算のための現在の被ダメージ量
    /// </summary>
    private List<ulong> heroTotalDamageList = new List<ulong>();

	/// <summary>
	/// Number of distinct attributes among each party member's skill models, built in CreateHero
	/// and indexed by party position; the attribute-count buffs in the attack, defence and max HP
	/// adjustments read it.
	/// </summary>
	private List<int> attrCountList = new List<int>();

	/// <summary>
	/// 味方ボスのスキルボーナス表示UI
	/// </summary>
	public class HeroSkillBalloon
	{
		/// <summary>
		/// スキルアイコンID
		/// </summary>
		public int iconId;
		/// <summary>
		/// ノードオブジェクト
		/// </summary>
		public GameObject nodeSkill;
		/// <summary>
		/// スプライトオブジェクト
		/// </summary>
		public UISprite iconSprite;
	}
	/// <summary>
	/// One balloon per hero, indexed by party position; iconId 0 means no stocked skill and keeps
	/// that balloon hidden.
	/// </summary>
	protected List<HeroSkillBalloon> heroSkillBalloonList = new List<HeroSkillBalloon>();

	/// <summary>
	/// Stack multiplier by a player's stack count, read by GetLineMagniForStackTable: count 1 gives
	/// 0.8, count 7 gives 1.0, and any count of 14 or more clamps to the last entry, 1.3.
	/// </summary>
	private readonly float[] StackTableCoop = new float[]
	{
		0.8f, 0.8f, 0.8f,
		0.9f, 0.9f, 0.9f,
		1.0f, 1.0f, 1.0f,
		1.1f, 1.1f, 1.1f,
		1.2f, 1.3f
	};

	/// <summary>
	/// Leader conditions are cleared before the base setup because SetCommonStatusData appends to
	/// this list; stale entries would shift every party index.
	/// </summary>
	protected override void AwakeScene()
    {
        base.AwakeScene();
        heroLeaderList.Clear();
    }

	/// <summary>
	/// The scene is stored twice: in the base field for inherited code, and as a coop-typed copy
	/// for the coop calls here. The explicit cast throws if a non-coop scene is passed.
	/// </summary>
	public override void setModeObnerixQuest( ModeObnerixQuest scene )
	{
		sceneModeObnerixQuest = scene;
		sceneModeObnerixQuestCoop = (ModeObnerixQuestCoop)scene;
	}

    /// <summary>
    /// The coop manager is created before the base call, because SetHeroHpGuage here reads its
    /// GUAGE_COLOR. After that, one HeroCoop UI is built per hero from the prefab. Guage/Guage2 are
    /// wrapped as the HP gauge and GuageAttack as the attack gauge. Null entries are added when
    /// children are missing, so every list keeps one entry per heroModel slot. The lists go to
    /// heroHpMngCoop hidden; SetVisibleHeroHpList will not show them until AdjustPositionHeroHpCoop
    /// has placed them.
    /// </summary>
    protected override void CreateHeroHpBar()
    {
        heroHpMngCoop = new HeroHpBarMangerCoop();
        base.CreateHeroHpBar();

        isAdjustPositionHeroHpCoop = false;

        // HPゲージ
        heroCoopList = new List<GameObject>();
        hpGuageCoopList = new List<HpGuageCoop>();
        attackGuageCoopList = new List<AttackGuageCoop>();
        nameList = new List<UILabel>();
        for (int i = 0; i < heroModel.Length; i++)
        {
            // Each HeroCoop root is parented under nguiBBase and named HeroCoop0, HeroCoop1 and so
            // on by index, so the objects can be told apart at run time.
            GameObject obj = SceneBase._guiMng.InstantiateUI("Battle/HeroCoop", nguiBBase.transform);
            obj.name = "HeroCoop" + i;
            heroCoopList.Add(obj);

            HpGuageCoop hpGauge = null;
            Transform tHpGauge = obj.transform.FindChild("Guage");
            Transform tHpGauge2 = obj.transform.FindChild("Guage2");
            // Both sprites must exist for a gauge; otherwise null is added, so that
            // hpGuageCoopList[i] still belongs to hero i.
            if ((null != tHpGauge) && (null != tHpGauge2))
            {
                UISlicedSprite spbase = tHpGauge.GetComponent<UISlicedSprite>();
                UISlicedSprite spgauge = tHpGauge2.GetComponent<UISlicedSprite>();
                if ((null != spbase) && (null != spgauge))
                {
                    hpGauge = new HpGuageCoop(spbase, spgauge, spbase.transform.localPosition, spbase.transform.localScale);
                }
            }
            hpGuageCoopList.Add(hpGauge);

            AttackGuageCoop atkGauge = null;
            Transform tAtkGauge = obj.transform.FindChild("GuageAttack");
            if (null != tAtkGauge)
            {
                UISlicedSprite spGuageAttack = tAtkGauge.GetComponent<UISlicedSprite>();
                if (null != spGuageAttack)
                {
                    atkGauge = new AttackGuageCoop(spGuageAttack, spGuageAttack.transform.localPosition, spGuageAttack.transform.localScale);
                }
            }
            attackGuageCoopList.Add(atkGauge);

            // 名前
            UILabel name = null;
            name = heroCoopList[i].GetComponentInChildren<UILabel>();
            nameList.Add(name);
            // SetName reads nameList[index], so it can only run after the label for this index has
            // been added.
            SetName(i);
        }

        heroHpMngCoop.SetHeroCoopList(heroCoopList);
        heroHpMngCoop.SetHpGuageCoopList(hpGuageCoopList);
        heroHpMngCoop.SetAttackGuageCoopList(attackGuageCoopList);
        heroHpMngCoop.SetVisibleHeroHpList(false);
    }

    /// <summary>
    /// Shows the player's nickname cut to five characters plus "..." when it is six or longer
    /// ("Adventurer" becomes "Adven...", "Alice" stays as it is), then appends the tag for the
    /// given status. Nothing happens for an index past the label list, a null label or missing
    /// party info, and an empty nickname gets no tag.
    /// </summary>
    public void SetName(int index, NameType type = NameType.Normal_e)
    {
        if (nameList.Count <= index) return;
        ModeObnerixQuestCoop.CoopPartyInfo coopInfo = sceneModeObnerixQuestCoop.GetCoopPartyInfoFromIndex(index);
        UILabel label = nameList[index];
        if ((null != label) && (null != coopInfo))
        {
            label.text = coopInfo.nickname;
            if (!string.IsNullOrEmpty(label.text))
            {
                label.text = (label.text.Length < 6) ? label.text : label.text.Substring(0, 5) + "...";
                switch (type)
                {
                    case NameType.Die_e:
                        label.text += Localization.instance.Get("NameDie");
                        break;
                    case NameType.ImpossibleContinue_e:
                        label.text += Localization.instance.Get("NameImpossibleContinue");
                        break;
                    case NameType.Revival_e:
                        label.text += Localization.instance.Get("NameRevival");
                        break;
                    case NameType.Normal_e:
                    default:
                        break;
                }
            }
        }
    }

    /// <summary>
    /// 体力ゲージ生成
    /// </summary>
    protected override void SetHeroHpGuage()
    {
        // Replaces the base player HP gauge with a coop-styled one. It sits at a fixed position
        // lowered by the grid's top offset and takes its colours from GUAGE_COLOR[0] and [1], so
        // heroHpMngCoop must already exist.
        UISlicedSprite spbase = SceneBase._guiMng.CreateSprite<UISlicedSprite>("HeroHpGauge", nguiPBase, obnerixAtlas, "HpEnemy", Vector3.zero, UIWidget.Pivot.BottomRight);
        UISlicedSprite spgauge = SceneBase._guiMng.CreateSprite<UISlicedSprite>("HeroHpGauge2", nguiPBase, obnerixAtlas, "HpEnemy", Vector3.zero, UIWidget.Pivot.BottomRight);
        heroHpGuage = new HpGuageCoop(spbase, spgauge, new Vector3(-47, 166.5f - sceneObnerixMain.GRID_TOP_Y_OFFSET, 90.0f), new Vector3(266, 18, 0));
        ((HpGuageCoop)heroHpGuage).SetColor(heroHpMngCoop.GUAGE_COLOR[0],heroHpMngCoop.GUAGE_COLOR[1]);
    }

    /// <summary>
    /// Seeds every per-hero coop gauge with current and max HP and an attack value of zero, and
    /// appends one zero damage slot per non-null hero. After that the single-player counter, gauge
    /// and HeroHP are set to the local player's max HP. It returns early before the manager exists,
    /// and skips the local part when PlayerPosition is outside heroModel.
    /// </summary>
    protected override void SetHeroHP()
    {
		if (heroHpMngCoop == null)
		{
			return;
		}

        for (int i = 0; i < heroModel.Length; ++i)
        {
            if (null == heroModel[i])
            {
                continue;
            }
            heroHpMngCoop.SetValue(i, heroModel[i].HP, heroModel[i].MaxHP);
            heroHpMngCoop.SetAttackValue(i, 0, 0);

            //被合計ダメージ初期化
            heroTotalDamageList.Add(0);
        }

        //リーダー用の処理を行う
        int playerPos = sceneModeObnerixQuestCoop.PlayerPosition;
        // A PlayerPosition outside heroModel would make the leader lines below read past the
        // array, so the local part stops here.
        if (playerPos >= heroModel.Length)
        {
            return;
        }
        heroHpCounter.SetValue(heroModel[playerPos].MaxHP, heroModel[playerPos].MaxHP);
        heroHpGuage.SetValue(heroModel[playerPos].MaxHP, heroModel[playerPos].MaxHP);
        HeroHP = heroModel[playerPos].MaxHP;
    }

    /// <summary>
    /// ゲージをキャラの配置位置へ移動させる
    /// </summary>
    protected void AdjustPositionHeroHpCoop(float offsetX = 0f, float offsetY = 0f)
    {
        for (int i = 0; i < heroModel.Length; ++i)
        {
            Vector3 point = heroModel[i].GetRootTranslatePoint(Vector3.zero);
            Vector3 vp = mainCamera.WorldToViewportPoint(point);
            vp.x *= BattleQuest.screenSize.x;
            vp.x -= BattleQuest.screenSize.x / 2 - 10 - offsetX;

            vp.y = BattleQuest.battle_bottom_y + BattleQuest.battleField_y * vp.y + offsetY;
            vp.z = 90.0f;
            heroCoopList[i].transform.localPosition = vp;
        }
        isAdjustPositionHeroHpCoop = true;
    }

    /// <summary>
    /// 全ハートゲージの表示を変更する
    /// </summary>
    public void SetVisibleHeroHpList(bool flg)
    {
        if ((null == heroHpMngCoop) || !isAdjustPositionHeroHpCoop)
        {
            return;
        }
        heroHpMngCoop.SetVisibleHeroHpList(flg);
    }

	/// <summary>
	/// 味方ボスのスキルボーナス表示UI生
	/// </summary>
	protected override void CreateHeroSkillBalloon()
	{
		heroSkillBalloonList = new List<HeroSkillBalloon>();
		for( int i = 0; i < heroModel.Length; i ++ )
		{
			GameObject obj = SceneBase._guiMng.InstantiateUI( "MonsterSkillBase", nguiBBase.transform );
			obj.name = "SkillBalloon" + i;
			HeroSkillBalloon hero = new HeroSkillBalloon();
			hero.iconId = 0;
			hero.nodeSkill = obj;
			if( obj != null )
			{
				Transform child = obj.transform.FindChild( "Node_Skill" );
				if( null != child )
				{
					hero.iconSprite = child.GetComponent<UISprite>();
				}
			}
			heroSkillBalloonList.Add( hero );
		}
		SetSkillBalloonVisible( false );
	}
	
	/// <summary>
	/// Places each balloon above its hero, using EnemyBalloon.SkelCorrectTable at SkelID − 1 as the
	/// root offset, so SkelID is expected to be 1 or more. z is 70 here against 90 for the HP
	/// gauges.
	/// </summary>
	protected void AdjustPositionHeroSkillBalloon()
	{
		for( int i = 0; i < heroModel.Length; i ++ )
		{
			Vector3 point = heroModel[i].GetRootTranslatePoint( EnemyBalloon.SkelCorrectTable[(int)heroModel[i].SkelID-1] );
			Vector3 vp = mainCamera.WorldToViewportPoint( point );
			vp.x *= BattleQuest.screenSize.x;
			vp.x -= BattleQuest.screenSize.x / 2;
			vp.y = BattleQuest.battle_bottom_y + BattleQuest.battleField_y * vp.y;
			vp.z = 70;

			heroSkillBalloonList[i].nodeSkill.transform.localPosition = vp;
		}
	}

	/// <summary>
	/// Stores the stocked skill icon and shows the balloon with the sprite small_bg_NN, the id
	/// padded to two digits (7 gives small_bg_07). Without a sprite the id is still stored but
	/// visibility is not changed.
	/// </summary>
	public void SetSkillBalloonIconAndVisible( int index, int iconId )
	{
		if( heroSkillBalloonList.Count <= index || index < 0 )
		{
			Debug.LogWarning( "SetSkillBalloon Index Error" );
			return;
		}

		heroSkillBalloonList[index].iconId = iconId;
		if( null != heroSkillBalloonList[index].iconSprite )
		{
			heroSkillBalloonList[index].iconSprite.spriteName = "small_bg_" + iconId.ToString( "00" );
            VersionUtility.SetActive(heroSkillBalloonList[index].nodeSkill, true);
		}
	}

	/// <summary>
	/// A balloon shows only when it holds an icon (iconId &gt; 0); empty ones are hidden whatever
	/// flg is.
	/// </summary>
	public void SetSkillBalloonVisible( bool flg )
	{
		foreach( HeroSkillBalloon obj in heroSkillBalloonList )
		{
			if( obj.iconId > 0 )
			{
                VersionUtility.SetActive(obj.nodeSkill, flg);
			}
			else
			{
                VersionUtility.SetActive(obj.nodeSkill, false);
			}
		}
	}

	/// <summary>
	/// Per-player form of the rule above; an out-of-range index only logs a warning.
	/// </summary>
	public void SetSkillBalloonVisible( int index, bool flg )
	{
		if( heroSkillBalloonList.Count <= index || index < 0 )
		{
			Debug.LogWarning( "SetSkillBalloon Index Error" );
			return;
		}
		if( heroSkillBalloonList[index].iconId > 0 )
		{
            VersionUtility.SetActive(heroSkillBalloonList[index].nodeSkill, flg);
		}
		else
		{
            VersionUtility.SetActive(heroSkillBalloonList[index].nodeSkill, false);
		}
	}

	/// <summary>
	/// Empties one balloon and hides it; StartCoopHeroSkillReceive calls this when that player's
	/// stocked skill fires.
	/// </summary>
	public void ClearSkillBalloon( int index )
	{
		if( heroSkillBalloonList.Count <= index || index < 0 )
		{
			Debug.LogWarning( "SetSkillBalloon Index Error" );
			return;
		}

		heroSkillBalloonList[index].iconId = 0;
        VersionUtility.SetActive( heroSkillBalloonList[index].nodeSkill, false );
	}

	/// <summary>
	/// Empties every balloon; the visibility pass then hides all of them because iconId is 0.
	/// </summary>
	public void ClearSkillBalloon()
	{
        foreach (HeroSkillBalloon obj in heroSkillBalloonList)
		{
			obj.iconId = 0;
		}
		SetSkillBalloonVisible( false );
	}

	/// <summary>
	/// Advances buff and debuff conditions for one phase and reports whether either side changed.
	/// With turnType true, both sides update, the fall speed is recomputed and hero condition type
	/// 44 is enabled again. Otherwise hero turns advance only while not every player is watching,
	/// and enemy turns only while an enemy lives; then both sides update and the fall speed is
	/// recomputed.
	/// </summary>
	protected override bool UpdateCondition( bool turnType )
	{
		bool ret = false;
		if( turnType == true )
		{
			if( heroCondition.UpdateCondition( true ) == true ) ret = true;
			if( enemyCondition.UpdateCondition( true ) == true ) ret = true;
			updateObnerixMinoFallingSpeed();
			heroCondition.setEnable( 44, true );
		}
		else
		{
			if ( sceneModeObnerixQuestCoop.IsWatchModeAllPlayer == false )
			{
				heroCondition.AddTurn( false );
			}
			if (CheckEnemyAliveOriginal())
			{
				enemyCondition.AddTurn(false);
			}
			if (heroCondition.UpdateCondition(false) == true) ret = true;
			if (enemyCondition.UpdateCondition(false) == true) ret = true;
			updateObnerixMinoFallingSpeed();
		}
		return ret;
	}

	/// <summary>
	/// Mirrors UpdateCondition for the buff icons: turn counters move under the same watch-mode and
	/// enemy-alive checks, both icon sets are rebuilt only when buffParent reports them invalid,
	/// and the turn-change fade plays. isSkip just rebuilds both icon sets.
	/// </summary>
	protected override void UpdateCondiIcon( int addTurn, bool turnType, bool isSkip = false )
	{
		if (isSkip == false)
		{

			if (sceneModeObnerixQuestCoop.IsWatchModeAllPlayer == false)
			{
				buffParent.UpdateHeroTurn(addTurn, turnType);
			}
			if (CheckEnemyAliveOriginal())
			{
				buffParent.UpdateEnemyTurn(addTurn, turnType);
			}
			if (buffParent.CheckInvalid())
			{
				buffParent.SetHeroIconByBattle(heroCondition);
				buffParent.SetEnemyIconByBattle(enemyCondition);
			}
			buffParent.PlayChangeTurnAlpha();
		}
		else
		{
			buffParent.SetHeroIconByBattle(heroCondition);
			buffParent.SetEnemyIconByBattle(enemyCondition);
		}

	}

    /// <summary>
    /// After the base update, every per-player HP and attack gauge is ticked; this expects every
    /// entry built by CreateHeroHpBar to be non-null.
    /// </summary>
    protected override void HeroHPUpdate()
    {
        //HP表示更新処理
        base.HeroHPUpdate();
        foreach (HpGuageCoop hp in hpGuageCoopList)
        {
            hp.GuageUpdate();
        }
        foreach (AttackGuageCoop ag in attackGuageCoopList)
        {
            ag.GuageUpdate();
        }
    }

    /// <summary>
    /// The single-player counter and gauge move only for the local player's hero, while the damage
    /// popup and that hero's coop gauge update for anyone.
    /// </summary>
    protected override void ProcessHeroBarDamage(MonsterModel target, ulong damage, ulong preDamage, string message)
    {
        if (null == target)
        {
            return;
        }

        if (target.ModelIndex == sceneModeObnerixQuestCoop.PlayerPosition)
        {
            heroHpCounter.SubValue(damage);
            heroHpGuage.SubValue(damage);
        }
        PopupHeroDamage(damage, preDamage, target, message);
        heroHpMngCoop.SubValue(target.ModelIndex, damage);
    }

	/// <summary>
	/// The total max HP is the local player's max HP alone, so top-out damage and the other ratios
	/// against total HP are per player; the result is 0 when PlayerPosition is outside heroModel.
	/// </summary>
	public override uint GetHeroTotalMaxHp()
	{
		if( heroModel.Length <= sceneModeObnerixQuestCoop.PlayerPosition )
		{
			return 0;
		}
		return heroModel[sceneModeObnerixQuestCoop.PlayerPosition].MaxHP;
	}

	public override bool CheckHeroAliveOriginal()
	{
		return CheckHeroAliveOriginalFromIndex(sceneModeObnerixQuestCoop.PlayerPosition);
	}

	/// <summary>
	/// False when heroModel is missing or the index is past its end; otherwise the hero's own
	/// IsAliveOriginal.
	/// </summary>
	public bool CheckHeroAliveOriginalFromIndex(int index)
	{
		if (heroModel == null || index >= heroModel.Length)
		{
			return false;
		}
		return heroModel[index].IsAliveOriginal();
	}

	/// <summary>
	/// True as soon as one hero is found alive; false only when every hero is down or heroModel is
	/// missing.
	/// </summary>
	public override bool CheckPartyAliveOriginal()
	{
		if (heroModel == null)
		{
			return false;
		}
		bool ret = false;
		for (int i = 0; i < heroModel.Length; i++)
		{
			if (CheckHeroAliveOriginalFromIndex(i) == true)
			{
				ret = true;
				break;
			}
		}
		return ret;
	}

	/// <summary>
	/// Out-of-range indexes give the shared emptyCondition instead of throwing, so callers can pass
	/// PlayerPosition or loop indexes directly.
	/// </summary>
	public TeamCondition GetHeroLeader(int index)
	{
		if( index >= heroLeaderList.Count || index < 0 )
		{
			return emptyCondition;
		}
		return heroLeaderList[index];
	}

	/// <summary>
	/// Current HP as OriginalHP. An out-of-range index gives 0, which the callers here treat the
	/// same as a dead hero.
	/// </summary>
	public uint GetPartyHp(int index)
	{
		if( index >= heroModel.Length || index < 0 )
		{
			return 0;
		}
		return heroModel[index].OriginalHP;
	}

	public uint GetPartyMaxHp(int index)
	{
		if( index >= heroModel.Length || index < 0 )
		{
			return 0;
		}
		return heroModel[index].MaxHP;
	}

    /// <summary>
    /// Stores each hero's adjusted defence in heroDame.defenceList at its party index. The base is
    /// 20% of Defense (500 gives 100), then the team conditions and that hero's own leader apply.
    /// In debug builds with isDebug, notLDefenceList gets the full Defense adjusted without a
    /// leader.
    /// </summary>
    protected override void CalcHeroDefence()
    {
        ulong totalDefence = 0;
        for (int i = 0; i < heroModel.Length; ++i)
        {
            if (null == heroModel[i])
            {
                continue;
            }
            heroDame.defenceList[i] = GetCalcDefenseAdjust((uint)((float)heroModel[i].Defense * 0.2f), heroModel[i].Attr, heroCondition, GetHeroLeader(i));
            if(Debug.isDebugBuild && isDebug )
			{
				heroDame.notLDefenceList[i] = GetCalcDefenseAdjust((uint)heroModel[i].Defense, heroModel[i].Attr, heroCondition, emptyCondition);
			}
			totalDefence += heroDame.defenceList[i];
		}
    }

    /// <summary>
    /// Debug variant: full defence with each hero's own leader, and notLDefenceList repeats it with
    /// heroCondition in the leader's place.
    /// </summary>
    protected override DebugDamageData GetHeroDefence(DebugDamageData dData)
    {
        for (int i = 0; i < heroModel.Length; ++i)
        {
            if (null == heroModel[i])
            {
                continue;
            }
            dData.defenceList[i] = GetCalcDefenseAdjust(heroModel[i].Defense, heroModel[i].Attr, heroCondition, GetHeroLeader(i));
			if(Debug.isDebugBuild && isDebug )
			{
				dData.notLDefenceList[i] = GetCalcDefenseAdjust(heroModel[i].Defense, heroModel[i].Attr, heroCondition, heroCondition);
			}
		}
        return dData;
    }

    /// <summary>
    /// Sums every hero's adjusted attack, each with its own leader condition, and then adds
    /// UserAttack.
    /// </summary>
    protected override ulong GetHeroTotalAttack()
    {
        ulong ret = 0;
        for (int i = 0; i < heroModel.Length; ++i)
        {
            if (null != heroModel[i])
            {
                ret += GetCalcAttackAdjust(GetHeroAttackerAttack(heroModel[i].Attack), heroModel[i].Attr, heroCondition, GetHeroLeader(i), 0f);
            }
        }
        return ret + UserAttack;
    }

    /// <summary>
    /// Reports each slot's adjusted max HP, attack and defence to KPI. All of them use the local
    /// player's leader and no team conditions.
    /// </summary>
    protected override void SetKPIMainSlotStatus()
    {
        for (int i = 0; i < heroModel.Length; i++)
        {
            Singleton<KPIManager>.GetInstance().SetMainSlotHp(i, (int)GetCalcMaxHpAdjust(heroModel[i].MstMaxHP, heroModel[i].Attr, emptyCondition, GetHeroLeader(sceneModeObnerixQuestCoop.PlayerPosition), i));
            Singleton<KPIManager>.GetInstance().SetMainSlotAttack(i, (int)GetCalcAttackAdjust(heroModel[i].Attack, heroModel[i].Attr, emptyCondition, GetHeroLeader(sceneModeObnerixQuestCoop.PlayerPosition), 0f));
            Singleton<KPIManager>.GetInstance().SetMainSlotDefense(i, (int)GetCalcDefenseAdjust(heroModel[i].Defense, heroModel[i].Attr, emptyCondition, GetHeroLeader(sceneModeObnerixQuestCoop.PlayerPosition)));
        }
    }

    /// <summary>
    /// Zeroes the base total and every per-hero slot without removing them. StartEnemyAttack calls
    /// this before each enemy attack phase, which is what lets CheckGravityBomb judge the damage
    /// taken in one phase.
    /// </summary>
    protected override void resetHeroTotalDamage()
    {
        heroTotalDamage = 0;
        for(int i = 0; i < heroTotalDamageList.Count; i++)
        {
            heroTotalDamageList[i] = 0;
        }
    }

    /// <summary>
    /// indexで指定したキャラのダメージを0にする
    /// </summary>
    protected void resetHeroTotalDamage(int index)
    {
        if (heroTotalDamageList.Count <= index)
        {
            return;
        }
        heroTotalDamageList[index] = 0;
    }

	/// <summary>
	/// Adds to one hero's running total and ignores an index past the list. Only the local player's
	/// damage goes to KPI, so each client reports just its own.
	/// </summary>
	protected void addHeroTotalDamage(ulong dmg, int index)
	{
		if (heroTotalDamageList.Count <= index)
		{
			return;
		}
		heroTotalDamageList[index] += dmg;
		if (index == sceneModeObnerixQuestCoop.PlayerPosition)
		{
			Singleton<KPIManager>.GetInstance().SumValue("totalDamageFromEnemy", (float)dmg);
		}
	}

    /// <summary>
    /// 指定したキャラのトータル被ダメージ量を返します
    /// </summary>
    protected ulong GetHeroTotalDamage(int index)
    {
        if (heroTotalDamageList.Count <= index)
        {
            return 0;
        }
        return heroTotalDamageList[index];
    }

	/// <summary>
	/// Skill models of the local player, or null when coopSkillModelList has no entry for
	/// PlayerPosition.
	/// </summary>
	private MonsterModel[] GetMySkillModels()
	{
		if (coopSkillModelList == null || coopSkillModelList.Count <= sceneModeObnerixQuestCoop.PlayerPosition)
		{
			return null;
		}
		return coopSkillModelList[sceneModeObnerixQuestCoop.PlayerPosition];
	}

	private MonsterModel[] GetMySkillModels(int index)
	{
		if (coopSkillModelList == null || coopSkillModelList.Count <= index)
		{
			return null;
		}
		return coopSkillModelList[index];
	}

	private MonsterModel GetMySkillModelFromIndex(int slot)
	{
		return GetSkillModelFromIndex(sceneModeObnerixQuestCoop.PlayerPosition, slot);
	}

	/// <summary>
	/// Null when either index is out of range. Slot 0 holds the hero's own model loaded a second
	/// time, because LoadingHeroMonsterModel puts member[0] into the skill list as well.
	/// </summary>
	private MonsterModel GetSkillModelFromIndex(int index, int slot)
	{
		if (coopSkillModelList == null || coopSkillModelList.Count <= index)
		{
			return null;
		}
		if (slot >= coopSkillModelList[index].Length || slot < 0)
		{
			return null;
		}
		return coopSkillModelList[index][slot];
	}

	/// <summary>
	/// The gauges and balloons need the heroes' placed positions, so both are adjusted before
	/// base.BattleStart runs.
	/// </summary>
	public override void BattleStart()
	{
		AdjustPositionHeroHpCoop();
		AdjustPositionHeroSkillBalloon();
		base.BattleStart();
	}

	/// <summary>
	/// バトル開始時に使用するキャラモデルの配列の生成
	/// </summary>
	protected override void AllocHeroModel()
	{
        if (sceneModeObnerixQuestCoop.PartyLeaderInfo != null)
        {
            heroModel = new MonsterModel[sceneModeObnerixQuestCoop.PartyLeaderInfo.Count];
        }
        else
        {
            heroModel = new MonsterModel[5];
        }
	}

	/// <summary>
	/// リーダーおよび控えキャラの読み込み
	/// </summary>
	protected override void LoadingHeroMonsterModel()
	{
		uint modelid = 0;
		GameObject obj = null;
		int i = 0;
		foreach (MonsterModel.TmpMonsterStatus[] member in sceneModeObnerixQuestCoop.PartyMonsterList)
		{
			if (i >= heroModel.Length)
			{
				break;
			}
			if (member == null || member.Length <= 0)
			{
				continue;
			}
			obj = new GameObject("Hero" + i);
			sceneAddObject(gameObject, obj);
			heroModel[i] = obj.AddComponent<MonsterModel>();
			StartCoroutine(heroModel[i].Load(member[0].modelID));
			modelid = MonsterObjectManager.CreateModelID(member[0].modelID);
			iconRes.Add(assetBundleMng.loadIconResource(Resource.Icon.Group.monster_e, modelid));

			// 味方ボスのスキルモデルを先にロード
			List<MonsterModel> skillList = new List<MonsterModel>();
			int j = 0;
			foreach (MonsterModel.TmpMonsterStatus skillData in member)
			{
				if (skillData == null)
				{
					continue;
				}
				obj = new GameObject("CoopSkill" + j);
				sceneAddObject(gameObject, obj);
				MonsterModel model = obj.AddComponent<MonsterModel>();
				skillList.Add(model);
				StartCoroutine(model.Load(skillData.modelID));

				modelid = MonsterObjectManager.CreateModelID(skillData.modelID);
				iconRes.Add(assetBundleMng.loadIconResource(Resource.Icon.Group.monster_e, modelid));
				j++;
			}
			coopSkillModelList.Add(skillList.ToArray());
			i++;
		}

		if (tmpReinforcementsHeroData != null)
		{
			for (i = 0; i < tmpReinforcementsHeroData.Length; i++)
			{
				obj = new GameObject("Reinforcements" + i);
				sceneAddObject(gameObject, obj);
				modelid = MonsterObjectManager.CreateModelID(tmpReinforcementsHeroData[i].modelID);
				reinforcementsModel[i] = obj.AddComponent<MonsterModel>();
				StartCoroutine(reinforcementsModel[i].Load(tmpReinforcementsHeroData[i].modelID));
			}
		}

	}

	/// <summary>
	/// About Parameter & Model settings
	/// </summary>
	protected override List<string> CreateHero()
	{
		List<string> ret = new List<string>();

		Dictionary<int, MonsterModel.TmpMonsterStatus> partyInfo = sceneModeObnerixQuestCoop.PartyLeaderInfo;
		int i = 0;
		foreach (KeyValuePair<int, MonsterModel.TmpMonsterStatus> member in partyInfo)
		{
			if( i >= heroModel.Length )
			{
				break;
			}
			MonsterModel model = heroModel[i];
			sceneSetLayer( model.gameObject, 9 );
			model.SetBattleQuest( this );
			model.Initialize2();
			model.Group = MonsterModelData.PartyGroup.Hero_e;
			model.SetStatus(member.Value);
			model.PostTag = (MonsterModel.PartyPost)i;
            model.CoopPlayerID = member.Key;
			model.SeIndex = i;
			model.Slot = i;
			model.ModelIndex = i;
			model.DisableFadeOut = true;
			// Heroes start hidden; MovePerformanceStart and ProcessMoving show them once the entry
			// performance places them.
			model.SetActiveObject(false);
			List<string> names = model.GetEffectName();
			foreach (string name in names)
			{
				if (ret.IndexOf(name) == -1)
				{
					ret.Add(name);
				}
			}
			i++;
		}

		i = 0;
		foreach (MonsterModel.TmpMonsterStatus[] member in sceneModeObnerixQuestCoop.PartyMonsterList)
		{
			for (int j = 0; j < member.Length; j++)
			{
				MonsterModel model = coopSkillModelList[i][j];
				sceneSetLayer(model.gameObject, 9);
				model.SetBattleQuest(this);
				model.Initialize2();
				model.Group = MonsterModelData.PartyGroup.Hero_e;
				model.SetStatus(member[j]);
				model.SeIndex = j;
				model.Slot = i;
				model.ModelIndex = i;
				SetSkillDelayLeader(GetHeroLeader(i), model);
				model.SetActiveObject(false);
			}
			i++;
		}

		// アタック時の属性数
		attrCount = 0;
		// Counts distinct attributes in each hero's skill set; attributes 1, 1 and 3 give 2. The
		// count is appended in hero order for the attribute-count buffs.
		for (int i2 = 0; i2 < heroModel.Length; ++i2)
		{
			MonsterModel[] skillArray = GetMySkillModels(i2);
			if (skillArray == null)
			{
				continue;
			}
			List<int> attrList = new List<int>();
			foreach (var skill in skillArray)
			{
				if (!attrList.Contains((int)skill.Attr))
				{
					attrList.Add((int)skill.Attr);
				}
			}
			attrCountList.Add(attrList.Count);
		}

		SetKPIMainSlotStatus();

		DeployMonsterFrame();
		// The max HP adjustment must come before SetHeroHP, which seeds the gauges and HeroHP from
		// MaxHP.
		for (int i2 = 0; i2 < heroModel.Length; ++i2)
		{
			MonsterModel model = heroModel[i2];
			model.SetAdjustHP(GetCalcMaxHpAdjust(model.MstMaxHP, model.Attr, heroCondition, GetHeroLeader(i2), i2));
		}
		SetHeroHP();

		if (reinforcementsModel != null && tmpReinforcementsHeroData != null)
		{
			for (i = 0; i < reinforcementsModel.Length; i++)
			{
				MonsterModel model = reinforcementsModel[i];
				sceneSetLayer(model.gameObject, 9);
				model.SetBattleQuest(this);
				model.Initialize2();
				model.Group = MonsterModelData.PartyGroup.Hero_e;
				model.SetStatus(tmpReinforcementsHeroData[i]);
				model.SeIndex = i;
				model.Slot = i;
				model.ModelIndex = i;
				model.SetActiveObject(false);
				List<string> names = model.GetEffectName();
				foreach (string name in names)
				{
					if (ret.IndexOf(name) == -1)
					{
						ret.Add(name);
					}
				}
			}
		}
		return ret;
	}

	/// <summary>
	/// Sets up the battle frames for the local player's skill models only. Each frame in use is
	/// first reset to one shared position with no monster. Then, in array order skipping nulls, the
	/// leader post (PostTag 0) gets the leader frame, and the others are scaled to 85% and stacked
	/// downward at y = −50 − 88·n, so n = 1 lands at −138 and n = 2 at −226. Last, a skill stock UI
	/// is created and bound to monsterFrame[4].
	/// </summary>
	protected override void DeployMonsterFrame()
	{
		int playerPos = sceneModeObnerixQuestCoop.PlayerPosition;
		if (coopSkillModelList == null || playerPos >= coopSkillModelList.Count || playerPos < 0 )
		{
			return;
		}
		int frameID = 0;
		int i;
		for (i = 0; i < coopSkillModelList[playerPos].Length; i++)
		{
			VersionUtility.SetActive(monsterFrame[i].gameObject, true);
            monsterFrame[i].transform.localPosition = new Vector3( -252f, -38f, 40 );
			monsterFrame[i].SetIdAndAttribute(-1, 0, 0, 0);
			monsterFrame[i].Check = false;
			monsterFrame[i].SetFillAmount(0.0f);
		}

		int cnt = 0;
		foreach( MonsterModel member in coopSkillModelList[playerPos] )
		{
			if (member == null)
			{
				continue;
			}
            frameID = cnt;
			if ((int)member.PostTag == 0)
			{
				monsterFrame[frameID].LeaderFrame = true;
			}
			else
			{
				//リーダー位置以外はサイズ変更
                Vector3 ls = monsterFrame[cnt].transform.localScale;
                monsterFrame[cnt].transform.localScale = new Vector3(ls.x * 0.85f, ls.y * 0.85f, ls.z);
                Vector3 lp = monsterFrame[cnt].transform.localPosition;
                monsterFrame[cnt].transform.localPosition = new Vector3(lp.x, QUEST_END_HERO_HP_POSITION_X_OFFSET + -88f * cnt, lp.z);
			}
			monsterFrame[frameID].SetIdAndAttribute((int)member.ID, member.Attr, member.Arousal, 0);
			MonsterFrameInitSkillGauge( frameID, member );
			cnt++;
		}


        //味方ボスのスキルストックUI
        {
            GameObject obj = SceneBase._guiMng.InstantiateUI("MonsterSkillStock", nguiPBase.transform);
            if (null != obj)
            {
                skillStockUI = obj.AddComponent<SkillStockUI>();
                skillStockUI.CallInitialize();
                skillStockUI.SetMonsterFrame(monsterFrame[4]);
				skillStockUI.ClearSkillStock();
            }
        }
	}

	/// <summary>
	/// Loads the coop camera prefab. The MayaCamera comes from the first object named
	/// MayaCameraChild found in the scene, and the shake manager drives the ControledCameraCoop on
	/// the prefab root.
	/// </summary>
	protected override void LoadCamera()
	{
		GameObject cameraObj = SceneBase._resMng.CreateObject("Prefabs/Camera/", "MayaCameraCoop");
		sceneAddObject(gameObject, cameraObj);

		GameObject mayaCameraChildObj = GameObject.Find("MayaCameraChild");
		mayaCamera = mayaCameraChildObj.GetComponent<MayaCamera>();
		mayaCamera.receiver = gameObject;
		mayaCamera.Initialize(SceneBase._screen.ViewRect, SceneBase._screen.designWidth);
		conCamera = cameraObj.GetComponent<ControledCameraCoop>();
		shakeManager = new BattleShakeManager();
		shakeManager.ShakeCamera = conCamera;

		mainCamera = cameraObj.transform.Find("Camera").GetComponent<Camera>();
	}

	/// <summary>
	/// Builds heroLeaderList from PartyLeaderInfo rather than from the statusData argument. Each
	/// non-null member gets a fresh hero-group condition, which stays empty for a leader skill id
	/// of 0 or −1. Otherwise the skill's nested list is filtered to leader skills, and each one is
	/// set with its coop effect value. Passive skills are checked either way. A null member adds no
	/// entry, so the later members then sit one index lower.
	/// </summary>
	protected override void SetCommonStatusData( MonsterModel.TmpMonsterStatus[] statusData, TeamCondition teamCondition )
	{
		if( sceneModeObnerixQuestCoop.PartyLeaderInfo == null )
		{
			return;
		}
		foreach(KeyValuePair<int, MonsterModel.TmpMonsterStatus> member in sceneModeObnerixQuestCoop.PartyLeaderInfo)
		{
			if (member.Value == null)
			{
				continue;
			}
			TeamCondition leaderCondition = new TeamCondition(MonsterModelData.PartyGroup.Hero_e);
			heroLeaderList.Add(leaderCondition);
			if (member.Value.skillIdLeader == -1 || member.Value.skillIdLeader == 0)
			{
				CheckPassiveSkillMonsterModel(member.Value);
				continue;
			}
            
			int id = member.Value.skillIdLeader;
			SkillData.Info sInfo = SkillData.GetSkill(id);
			List<SkillData.Info> nestInfoList = getNestSkillList(sInfo);
			foreach (SkillData.Info info in nestInfoList)
			{
				if (SkillData.CheckLearderSkill(info) == false)
				{
					continue;
				}
				int convertType = ConvertSkillTypeToCondition(info);
				float rand1 = getSkillEffectRandom1(info, MonsterModelData.PartyGroup.Hero_e);
				leaderCondition.SetCondition(info.skillId, convertType, info.effectParam1_4, info.effectParam1_3, rand1, info.icon, info.effectOwType, info.effectOwRank, CheckSkillAdvantage(info), SkillData.CheckTurnType(info), false, info.effectParam1_1, null, info.effectOl);
			}

			CheckPassiveSkillMonsterModel(member.Value);
		}
	}
	
    /// <summary>
    /// Walk animation for living heroes that are not friends.
    /// </summary>
    public override void PlayHeroWalkAnim()
	{
		foreach (MonsterModel obj in heroModel)
		{
            if (obj.IsFriend() || !obj.IsAliveOriginal())
			{
				continue;
			}
			obj.CrossFadeWalk();
		}
	}

    /// <summary>
    /// Packs the living heroes into consecutive HERO_POS_NAME slots in party order, so a dead
    /// second player leaves no gap, and hides the dead ones. The timer started here lets
    /// ProcessMoving reveal and reposition every model after MODEL_REPOSITION_TIMER.
    /// </summary>
    public override void MovePerformanceStart()
    {
        moveStateTimer = 0.0f;
		int cnt = 0;
		
		for (int i = 0; i < heroModel.Length; ++i)
		{
			if (CheckHeroAliveOriginalFromIndex(i) == true && cnt < HERO_POS_NAME.Length)
			{
				Transform parent = this.modelsParent.transform.Find(HERO_POS_NAME[cnt]);
				heroModel[i].SetParent(parent);
				heroModel[i].ResetTransform();
				heroModel[i].SetDefaultScale(new Vector3(heroModel[i].MonsterScale, heroModel[i].MonsterScale, heroModel[i].MonsterScale));
				cnt++;

			}
			else
			{
				heroModel[i].SetActiveObject(false);
			}
		}

        base.MovePerformanceStart();
    }

    /// <summary>
    /// 1.6 s after MovePerformanceStart, every hero model is shown again and the objects are
    /// repositioned; setting the timer back to −1 makes this fire only once per start.
    /// </summary>
    protected override void ProcessMoving()
    {
        if (moveStateTimer >= 0.0f)
        {
            moveStateTimer += Time.deltaTime;
        }
        if (moveStateTimer >= MODEL_REPOSITION_TIMER)
        {
            moveStateTimer = -1.0f;
			foreach (MonsterModel model in heroModel)
			{
				model.SetActiveObject(true);
			}
            ObjectReposition();
        }
    }

	/// <summary>
	/// Hides friend models and shows all others; only living ones are returned to idle, so dead
	/// heroes stay visible without an idle pose.
	/// </summary>
	public override void ChangeHeroIdle()
	{
		foreach (MonsterModel obj in heroModel)
		{
			if (obj == null)
			{
				continue;
			}
			if (obj.IsFriend())
			{
				obj.SetActiveObject(false);
			}
			else
			{
				obj.SetActiveObject(true);
				if (!obj.IsAliveOriginal())
				{
					continue;
				}
				obj.SetStateIdle(false);
				obj.CrossFadeIdle();
			}
		}
	}

	/// <summary>
	/// True when the local hero is idle, stopped, a friend or dead; false when PlayerPosition is
	/// out of range or the hero is in any other state.
	/// </summary>
	public virtual bool CheckHeroIdleOrDie()
	{
		if (sceneModeObnerixQuestCoop.PlayerPosition >= heroModel.Length)
		{
			return false;
		}

		if (!heroModel[sceneModeObnerixQuestCoop.PlayerPosition].IsIdle() && !heroModel[sceneModeObnerixQuestCoop.PlayerPosition].IsStop() && !heroModel[sceneModeObnerixQuestCoop.PlayerPosition].IsFriend() && !heroModel[sceneModeObnerixQuestCoop.PlayerPosition].IsDie())
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Left empty, so the base friend-stack check does not run in coop.
	/// </summary>
	protected override void CheckStackFriendMonster()
	{
	}

	/// <summary>
	/// Chooses one of three dialog texts for the local player's skill in skillUseSlot.
	/// SkillConfirm1Coop is used when the hero is dead or checkSkillStart fails, SkillConfirm2Coop
	/// when nothing is stocked yet (GetMySkillStock() &lt; 0), and SkillConfirm2CoopSwap otherwise.
	/// The dialog shows the skill text and the model's SkillTimeMax, its title gets the skill name,
	/// and the dialog's own background is hidden behind the scene background.
	/// </summary>
	protected override void OpenSkillConfirmDialog( SkillData.Info skillInfo)
	{
		if( GetMySkillModelFromIndex( skillUseSlot) == null )
		{
			return;
		}
		bool useStockFlg = true;
		string messageKey = string.Empty;
		if( CheckHeroAliveOriginal() == false )
		{
			useStockFlg = false;
		}
		if ( checkSkillStart( MonsterModelData.PartyGroup.Hero_e, GetMySkillModelFromIndex( skillUseSlot ), true, null ) == false )
		{
			useStockFlg = false;
		}

		if( useStockFlg == true )
		{
			if (sceneModeObnerixQuestCoop.GetMySkillStock() < 0)
			{
                messageKey = "SkillConfirm2Coop";
			}
			else
			{
                messageKey = "SkillConfirm2CoopSwap";
			}
		}
		else
		{
			messageKey = "SkillConfirm1Coop";
		}
		string message = getSkillInfoText(MonsterModelData.PartyGroup.Hero_e, skillInfo) + "\n";
		skillDialog = sceneDialogBox(messageKey, SkillConfirmDialogOnClick, null, new string[] { message, ((int)GetMySkillModelFromIndex(skillUseSlot).SkillTimeMax).ToString() } );
		skillDialog.AddOptionTextToTitle( new string[] { LocalizedData.GetText( 400, skillInfo.skillId.ToString(), false ) } );
		skillDialog.transform.Find("background").GetComponent<UISprite>().enabled = false;
		sceneObnerixMain.SetBackground(true);
	}

	/// <summary>
	/// Button 0 only closes the dialog. Button 1 stocks the skill locally (stock UI, effect, frame
	/// animation) and sends SendSkillStock so the other players show the balloon. In both cases the
	/// countdown resumes unless the main scene is waiting on a stack; in that case only the
	/// background is cleared.
	/// </summary>
	protected override void SkillConfirmDialogOnClick( DialogBoxBase instance, string key, int buttonIdx )
	{
		HideBeginnerAutoSkillEffect();
		if ( buttonIdx == 0 )
		{
			instance.Close( true, 0.15f, false );
			if (((ObnerixMainCoop)sceneObnerixMain).IsStackWait() == false)
			{
				sceneObnerixMain.CountDownOff( true );
			}
			else
			{
				sceneObnerixMain.SetBackground( false );
			}
		}
		else if ( buttonIdx == 1 )
		{
			if( GetMySkillModels() != null && GetMySkillModels().Length > skillUseSlot )
			{
				skillStockUI.SetSkillStock( GetMySkillModels()[skillUseSlot].ID );
                PlayEffect( BATTLE_EFFECT_PATH, SKILL_STOCK_EFFECT, nguiABase, new Vector3(-254f, -420f, -20f), 8, false );
				sceneModeObnerixQuestCoop.SendSkillStock( skillUseSlot );
				monsterFrame[COOP_PLAYER_MAX].PlayAnimSkillStock();
			}
			instance.Close(true, 0.15f, false);
			SoundManager.LoadSkillSE(SoundManager.SkillType.magic_e);
			PlaySE(SoundManager.SEID.magic_start_e, 0.0f, 0, 0);
			if (((ObnerixMainCoop)sceneObnerixMain).IsStackWait() == false)
			{
				sceneObnerixMain.CountDownOff( true );
			}
			else
			{
				sceneObnerixMain.SetBackground( false );
			}
		}
	}

	/// <summary>
	/// Shows player id's stocked skill icon on that player's balloon; nothing happens when the slot
	/// or the skill is unknown.
	/// </summary>
	public void SetSkillStock( int id, int slot )
	{
		MonsterModel model = GetSkillModelFromIndex( id, slot );
		if(  model == null )
		{
			return;
		}
		SkillData.Info info = SkillData.GetSkill(model.SkillID);
		if( info == null )
		{
			return;
		}
		SetSkillBalloonIconAndVisible( id, info.skillIcon );
	}

	public void ClearSkillStock( int id )
	{
		ClearSkillBalloon( id );
	}

	/// <summary>
	/// Coop uses its own enable list for hero skills.
	/// </summary>
	protected override bool CheckBanSkill( SkillData.Info info )
	{
		return SkillData.CheckEnableHeroSkillCoop( info );
	}

	/// <summary>
	/// Coop uses its own enable list for enemy skills.
	/// </summary>
	protected override bool CheckBanEnemySkill( SkillData.Info info )
	{
		return SkillData.CheckEnableEnemySkillCoop( info );
	}

	/// <summary>
	/// Entry to the coop skill round, and also its loop point after each swap back. It resets the
	/// battle timer and countTime, closes any continue dialog, resyncs HP from the host, and hands
	/// over to the CoopSkillCheck_e state.
	/// </summary>
	public void StartCoopHeroSkill()
	{
		((ObnerixMainCoop)sceneObnerixMain).BattleTimerReset();
		sceneModeObnerixQuestCoop.CloseContinueDialog();
		countTime = 0f;
		SendAsyncHostData();
		state = Battle.CoopSkillCheck_e;
	}

	/// <summary>
	/// Host only, and only after COOP_SKILL_CHECK_TIME (0.9 s): picks one stocked skill to fire.
	/// Entries from GetCoopSkillSlotList map player index to slot, with a negative slot meaning
	/// none. They are tried in descending player index, and the first with a model, a living owner
	/// and a passing checkSkillStart is broadcast. With no enemy alive, no list or no usable entry,
	/// the round ends through SendEndCoopHeroSkill. For {0:2, 3:1}, player 3 is tried first.
	/// </summary>
	protected override void CheckCoopSkill()
	{
		if( ! sceneModeObnerixQuestCoop.IsHost )
		{
			return;
		}

		countTime += deltaTime;
		if (countTime < COOP_SKILL_CHECK_TIME)
		{
			return;
		}
		if (!CheckEnemyAliveOriginal())
		{
			state = Battle.CoopSkillEnd_e;
			sceneModeObnerixQuestCoop.SendEndCoopHeroSkill();
			return;
		}

		Dictionary<int, int> skillSlotList = sceneModeObnerixQuestCoop.GetCoopSkillSlotList();
		if( skillSlotList == null || skillSlotList.Count < 0 )
		{
			state = Battle.CoopSkillEnd_e;
			sceneModeObnerixQuestCoop.SendEndCoopHeroSkill();
			return;
		}
		List<KeyValuePair<int, int>> sortList = new List<KeyValuePair<int, int>>(skillSlotList);
		sortList.Sort( CompareCoopSkillSlotList );

		int usePlayerIndex = -1;
		int useSlot = -1;
		foreach ( KeyValuePair<int, int> entry in sortList)
		{
			if ( entry.Value < 0 )
			{
				continue;
			}
			MonsterModel model = GetSkillModelFromIndex(entry.Key, entry.Value);
			if (null == model)
			{
				continue;
			}
			if (GetPartyHp(entry.Key) <= 0)
			{
				continue;
			}
			if ( checkSkillStart( MonsterModelData.PartyGroup.Hero_e, model, false, null ) == false )
			{
				continue;
			}
			usePlayerIndex = entry.Key;
			useSlot = entry.Value;
			break;
		}

		if (usePlayerIndex >= 0 && useSlot >= 0)
		{
			sceneModeObnerixQuestCoop.SendStartCoopHeroSkill(usePlayerIndex, useSlot);
		}
		else
		{
			state = Battle.CoopSkillEnd_e;
			sceneModeObnerixQuestCoop.SendEndCoopHeroSkill();
			return;
		}
	}

	/// <summary>
	/// Comparison for List.Sort that orders entries by key, highest player index first.
	/// </summary>
	public int CompareCoopSkillSlotList( KeyValuePair<int, int> x, KeyValuePair<int, int> y )
	{
		return y.Key - x.Key;
	}

	/// <summary>
	/// Applies the host's choice on this client. It clears that player's balloon, and also the
	/// local stock UI and skill timer when the skill is ours. It uses the skill model, or the hero
	/// itself for slot 0, and records user, slot and model. Pending attacks and effects are
	/// cancelled, the target marker is shown on the user's hero, and the state becomes
	/// CoopSkillModelIn_e with the swap status reset.
	/// </summary>
	public void StartCoopHeroSkillReceive(int index, int slot)
	{
		MonsterModel model = GetSkillModelFromIndex(index, slot);
		if (model == null)
		{
			return;
		}
		ClearSkillBalloon( index );
		if (index == sceneModeObnerixQuestCoop.PlayerPosition)
		{
			skillStockUI.ClearSkillStock();
			ClearSkillTime(model, true);
		}
		if (slot == 0)
		{
			model = heroModel[index];
		}

		SkillData.Info skillInfo = SkillData.GetSkill(model.SkillID);
		if (skillInfo == null)
		{
			return;
		}
		skillUsePlayerIndex = index;
		skillUseSlot = slot;
		skillGroup = MonsterModelData.PartyGroup.Hero_e;
		skillModel = model;
		CancelModelsAttackData();
		CancelEffectMotion( true );
		countTime = 0f;
		coopSkillModelStatus = CoopSkillModelStatus.None_e;
		SetVisibleTarget( heroModel[skillUsePlayerIndex], true );
		state = Battle.CoopSkillModelIn_e;
	}

	/// <summary>
	///　敵のスキル発動依頼受け取り
	/// </summary>
	public void StartCoopEnemySkillReceive(int index, int skillId)
	{
		// Set before the checks, so even a rejected request moves DoEnemySkillStart's next scan
		// past this enemy.
		skillEnemyUseSlot = index + 1;
		if( index < 0 || mEnemySkillUseModels.Count <= index )
		{
			return;
		}
		MonsterModel model = mEnemySkillUseModels[index];
		if (model == null)
		{
			return;
		}
		SkillData.Info skillInfo = SkillData.GetSkill(skillId);
		if (skillInfo == null)
		{
			return;
		}
		string skillInfoText = getSkillInfoText(MonsterModelData.PartyGroup.Enemy_e, skillInfo);
		skillGroup = MonsterModelData.PartyGroup.Enemy_e;
		skillModel = model;
		skillUseSlot = model.ModelIndex;
		sendBattleScene(BattleSendType.SkillStart_e);
		CutInSlideIn(skillInfo.Name, skillInfoText, skillInfo.rare, skillModel.ID);
		SetSkillEndTime( skillInfo.veffect / 1000000, true);
		State = Battle.SkillCutIn_e;
		countUpSkillUse(skillGroup, model);
		model.AddUseActCount();
		ObnerixCoreMessaging.GetServer().MessageSend(1091, null);

		// 敵ボスのスキルが使われた時にディレイ
		int delay = getAttackDelayTime();
		StartAttackDelayRecieve(skillUseSlot, delay , true);
		if (sceneModeObnerixQuestCoop.IsPreemptiveSkill)
		{
			sendBattleScene(BattleSendType.EnemyPreemptiveSkillStart_e);
		}
	}

	/// <summary>
	/// 敵スキルキャンセル
	/// </summary>
	public void CancelCoopEnemySkillReceive( int index )
	{
		if ( index < 0 || mEnemySkillUseModels.Count <= index )
		{
			return;
		}
		MonsterModel model = mEnemySkillUseModels[index];
		if (model == null)
		{
			return;
		}
		// キャンセルされた際にディレイ
		int delay = getAttackDelayTime();
		StartAttackDelayRecieve( model.ModelIndex, delay, true );
		model.ClearAIUniqID();
	}

	/// <summary>
	/// Starts a skill cut-in directly, without the coop swap. skillGroup stays Other_e while
	/// checking, so a failed check leaves it there and plays the refusal SE. Enemies are checked
	/// with checkEnemySkillStart and the others with checkSkillStart, both without the skill-time
	/// check.
	/// </summary>
	protected override bool DoSkillStart(MonsterModelData.PartyGroup Group, MonsterModel model)
	{
		if (null == model)
		{
			return false;
		}
		SkillData.Info sInfo = SkillData.GetSkill(model.SkillID);
		if (sInfo == null)
		{
			return false;
		}
		skillGroup = MonsterModelData.PartyGroup.Other_e;
        bool flg;
        if (Group != MonsterModelData.PartyGroup.Enemy_e)
        {
			flg = checkSkillStart(Group, model, false, null);
		}
        else
        {
			flg = checkEnemySkillStart( Group, model, false, null );
		}
		if( flg == true )
		{
			string info = getSkillInfoText(Group, sInfo);
			skillGroup = Group;
			skillModel = model;
			sendBattleScene(BattleSendType.SkillStart_e);
			CutInSlideIn(sInfo.Name, info, sInfo.rare, skillModel.ID);
			SetSkillEndTime(sInfo.veffect / 1000000, true);
			State = Battle.SkillCutIn_e;
			countUpSkillUse(skillGroup, model);
			return true;
		}

		SoundManager.PlaySE(SoundManager.SEID.decision_not_e, 1.0f, 1.0f, 0.0f);
		return false;
	}
	/// <summary>
	/// Swap-in sequence, one step per 0.4 s. For slot 0 the hero casts its own skill, so it goes
	/// straight to Wait_e and the cut-in. Otherwise None_e makes the hero escape, Escape_e brings
	/// the skill model in, and ComeIn_e plays its shadow and starts the cut-in. A bad player index
	/// or a missing model ends the round instead. Wait_e does nothing, because the state has
	/// already moved on.
	/// </summary>
	protected override void ChangeHeroToCoopSkillModel()
	{
		if (heroModel.Length <= skillUsePlayerIndex || null == skillModel)
		{
			state = Battle.CoopSkillEnd_e;
			sceneModeObnerixQuestCoop.SendEndCoopHeroSkill();
			return;
		}
		countTime += deltaTime;
		if (countTime < COOP_FADE_CHANGE_TIME)
		{
			return;
		}
		countTime = 0;
		switch (coopSkillModelStatus)
		{
			case CoopSkillModelStatus.None_e:
				if (skillUseSlot != 0)
				{
					heroModel[skillUsePlayerIndex].DoEscape();
					coopSkillModelStatus = CoopSkillModelStatus.Escape_e;
				}
				else
				{
					coopSkillModelStatus = CoopSkillModelStatus.Wait_e;
					StartCoopHeroEffect();
				}
				break;
			case CoopSkillModelStatus.Escape_e:
				skillModel.DoComeIn();
				coopSkillModelStatus = CoopSkillModelStatus.ComeIn_e;
				break;
			case CoopSkillModelStatus.ComeIn_e:
				skillModel.Shadow.Play();
				coopSkillModelStatus = CoopSkillModelStatus.Wait_e;
				StartCoopHeroEffect();
				break;
		}
    }
    /// <summary>
    /// Hides the target marker and starts the cut-in for the coop skill, like DoSkillStart but
    /// without a start check, since the host already checked it in CheckCoopSkill.
    /// </summary>
    protected void StartCoopHeroEffect()
    {
        SetVisibleTarget(heroModel[skillUsePlayerIndex], false);
        SkillData.Info sInfo = SkillData.GetSkill(skillModel.SkillID);
        sendBattleScene(BattleSendType.SkillStart_e);
        ObnerixCoreMessaging.GetServer().MessageSend(1091, null);
        string info = getSkillInfoText(MonsterModelData.PartyGroup.Hero_e, sInfo);
        CutInSlideIn(sInfo.Name, info, sInfo.rare, skillModel.ID);
        SetSkillEndTime(sInfo.veffect / 1000000, true);
        State = Battle.SkillCutIn_e;
        countUpSkillUse(skillGroup, skillModel);
    }

	/// <summary>
	/// The host finishes the effect phase only once IsSkillAsyncAllPlayer reports every player
	/// done.
	/// </summary>
	protected override void CoopSkillAsyncWait()
	{
		if (sceneModeObnerixQuestCoop.IsHost && sceneModeObnerixQuestCoop.IsSkillAsyncAllPlayer)
		{
			SkillEnd();
		}
	}

	/// <summary>
	/// Reverse swap, one step per 0.4 s. The skill model escapes and the hero is hidden; then the
	/// hero is shown and comes in; then StartCoopHeroSkill loops back to check for the next stocked
	/// skill. Slot 0 goes straight to that loop.
	/// </summary>
	protected override void ChangeCoopSkillModelToHero()
	{
		if (heroModel.Length <= skillUsePlayerIndex || null == skillModel)
		{
			state = Battle.CoopSkillEnd_e;
			sceneModeObnerixQuestCoop.SendEndCoopHeroSkill();
			return;
		}
		countTime += deltaTime;
		if (countTime < COOP_FADE_CHANGE_TIME)
		{
			return;
		}
		countTime = 0f;
		switch (coopSkillModelStatus)
		{
			case CoopSkillModelStatus.None_e:
				if (skillUseSlot != 0)
				{
					skillModel.DoEscape();
					heroModel[skillUsePlayerIndex].SetActiveObject(false);
					coopSkillModelStatus = CoopSkillModelStatus.Escape_e;
				}
				else
				{
					coopSkillModelStatus = CoopSkillModelStatus.Wait_e;
					StartCoopHeroSkill();
				}
				break;
			case CoopSkillModelStatus.Escape_e:
                heroModel[skillUsePlayerIndex].SetActiveObject(true);
				heroModel[skillUsePlayerIndex].DoComeIn();
				coopSkillModelStatus = CoopSkillModelStatus.ComeIn_e;
				break;
			case CoopSkillModelStatus.ComeIn_e:
				coopSkillModelStatus = CoopSkillModelStatus.Wait_e;
				StartCoopHeroSkill();
				break;
		}
	}

	/// <summary>
	/// Closes the coop skill round. It clears the slots, enters BattleStackInterval_e, and tells
	/// the camera no enemy is left when that is so. It counts the distinct attributes among this
	/// turn's attacking members into attrAtkCount, skipping bad indexes and null heroes; the attack
	/// and defence adjustments read that count. Then the main scene starts the attack effect.
	/// </summary>
	public void EndCoopHeroSkill()
	{
		skillUseSlot = -1;
		skillEnemyUseSlot = 0;
		state = Battle.BattleStackInterval_e;
		if (CheckEnemyAliveOriginal() == false
			&& sceneObnerixMain.sceneControledCamera != null)
		{
			sceneObnerixMain.sceneControledCamera.IsNoEnemy = true;
		}
		attrAtkCount = 0;
		int[] attackerIndexList = sceneModeObnerixQuestCoop.HeroAttackMember();
		if ( attackerIndexList != null && attackerIndexList.Length > 0)
		{
            List<int> attrList = new List<int>();
            foreach (int index in attackerIndexList)
            {
                if (index < 0 || index >= heroModel.Length || null == heroModel[index])
                {
                    continue;
                }
                if (!attrList.Contains((int)heroModel[index].Attr))
                {
                    attrList.Add((int)heroModel[index].Attr);
                }
            }
            attrAtkCount = attrList.Count;
		}
		((ObnerixMainCoop)sceneObnerixMain).StartAttackEffect();
	}

	/// <summary>
	/// Overload that starts a hero skill by player and slot; null when either index is out of
	/// range.
	/// </summary>
	protected bool DoSkillStart(int index, int slot)
	{
		MonsterModel model = GetSkillModelFromIndex(index, slot);
		if (null == model )
		{
			return false;
		}
		return DoSkillStart(MonsterModelData.PartyGroup.Hero_e, model);
	}

	/// <summary>
	/// Resets every model to its default transform and facing, with enemies mirrored on x, then
	/// stages the skill. A hero skill model goes to HERO_POS_NAME[4]. For an enemy skill, the
	/// caster, matched by GameObject name, moves to ENEMY_POS_NAME[2], and the other living enemies
	/// fill the row indexArr[alive − 1] in order. With 3 alive the two others go to positions 0 and
	/// 4; with 2 alive the other goes to 0. Aura enemies keep a mirrored unit scale and get their
	/// aura effect if it is missing.
	/// </summary>
	protected override void SkillReposition(MonsterModelData.PartyGroup group, MonsterModel model)
	{
		Transform target;
		int[][] indexArr = new[] { new[] { 2 }, new int[1], new[] { 0, 4 }, new[] { 0, 1, 3 }, new[] { 0, 1, 3, 4 } };
		int enemyPos = 0;
		foreach (MonsterModel member in heroModel)
		{
			if (null == member)
			{
				continue;
			}
			member.ResetTransform();
			member.SetDefaultScale(new Vector3(member.MonsterScale, member.MonsterScale, member.MonsterScale));
		}
		foreach (MonsterModel member in enemyModel)
		{
			if (null == member)
			{
				continue;
			}
			member.ResetTransform();
			member.SetDefaultScale(new Vector3(-member.MonsterScale, member.MonsterScale, member.MonsterScale));
		}
		switch (group)
		{
			case MonsterModelData.PartyGroup.Hero_e:
				target = this.modelsParent.transform.Find(HERO_POS_NAME[4]);
				skillModel.SetParent(target);
				skillModel.ResetTransform();
				skillModel.SetDefaultScale(new Vector3(skillModel.MonsterScale, skillModel.MonsterScale, skillModel.MonsterScale));
				skillModel.SetActiveObject( true );
				break;
			case MonsterModelData.PartyGroup.Enemy_e:
				int cnt = GetAliveEnmyCount();
				for (int i = 0; i < enemyModel.Length; i++)
				{
					if (null == enemyModel[i] || !(enemyModel[i].IsAliveOriginal()))
					{
						continue;
					}
					if (enemyModel[i].name.Equals(skillModel.name))
					{
						target = this.modelsParent.transform.Find(ENEMY_POS_NAME[2]);
						skillModel.SetParent(target);
						skillModel.ResetTransform();
					}
					else
					{
						target = this.modelsParent.transform.Find(ENEMY_POS_NAME[indexArr[cnt-1][enemyPos]]);
						enemyModel[i].SetParent(target);
						enemyModel[i].ResetTransform();
						enemyPos++;
					}
					
					if (enemyModel[i].Aura)
					{
						enemyModel[i].SetDefaultScale(new Vector3(-1.0f, 1.0f, 1.0f));
						if (enemyModel[i].AuraEffect == null)
						{
							SetAuraEffect(enemyModel[i]);
						}
					}
					else
					{
						enemyModel[i].SetDefaultScale(new Vector3(-enemyModel[i].MonsterScale, enemyModel[i].MonsterScale, enemyModel[i].MonsterScale));
					}
				}
				break;
		}
	}

	/// <summary>
	/// Fills skillTarget and skillTargetType from info.target, read from the caster's side: 1 is
	/// the caster's whole side, 2 one pick on its side, 3 the whole opposite side, 4 one pick on
	/// the opposite side, and 6 the caster alone. A single-target code returns false when the
	/// lottery finds nobody. Codes 5, 7 and 8 set the array but leave skillTargetType as it was.
	/// </summary>
	protected override bool SkillTargeting(MonsterModelData.PartyGroup group, SkillData.Info info)
	{
		int target;
		switch (group)
		{
			case MonsterModelData.PartyGroup.Enemy_e:
				switch( info.target )
				{
					case 1:
						skillTarget = enemyModel;
						skillTargetType = 1;
						break;
					case 2:
						target = LotteryEnemyBySkill(info, skillModel, false);
						if (0 > target)
						{
							return false;
						}
						skillTarget = new MonsterModel[1];
						skillTarget[0] = enemyModel[target];
						skillTargetType = 0;
						break;
					case 3:
						skillTarget = heroModel;
						skillTargetType = 1;
						break;
					case 4:
						target = LotteryHero(this.skillModel, true);
						if( 0 > target )
						{
							return false;
						}
						skillTarget = new MonsterModel[1];
						skillTarget[0] = heroModel[target];
						skillTargetType = 0;
						break;
					case 5:
						skillTarget = enemyModel;
						break;
					case 6:
						skillTarget = new MonsterModel[1];
						skillTarget[0] = skillModel;
						skillTargetType = 0;
						break;
					case 7:
						skillTarget = enemyModel;
						break;
					case 8:
						skillTarget = enemyModel;
						break;
					default:
						skillTarget = new MonsterModel[1];
						skillTarget[0] = skillModel;
						break;
				}
				break;
			case MonsterModelData.PartyGroup.Hero_e:
				switch( info.target )
				{
					case 1:
						// A hero-side area skill takes all heroes except the caster's hero when
						// another model stands in for it (slot ≠ 0), and adds the skill model
						// itself.
						List<MonsterModel> list = new List<MonsterModel>();
						int teamIndex = 0;
						foreach (MonsterModel model in heroModel)
						{
							if (teamIndex == skillUsePlayerIndex && skillUseSlot != 0)
							{
								teamIndex++;
								continue;
							}
							list.Add(model);
							teamIndex++;
						}
						list.Add(skillModel);
						skillTarget = list.ToArray();
						skillTargetType = 1;
						break;
					case 2:
						target = LotteryHero(skillModel, false);
						if( 0 > target )
						{
							return false;
						}
						skillTarget = new MonsterModel[1];
						skillTarget[0] = heroModel[target];
						skillTargetType = 0;
						break;
					case 3:
						skillTarget = enemyModel;
						skillTargetType = 1;
						break;
					case 4:
						target = LotteryEnemyBySkill(info, this.skillModel, true);
						if( 0 > target )
						{
							return false;
						}
						skillTarget = new MonsterModel[1];
						skillTarget[0] = enemyModel[target];
						skillTargetType = 0;
						break;
					case 5:
						skillTarget = heroModel;
						break;
					case 6:
						skillTarget = new MonsterModel[1];
						skillTarget[0] = skillModel;
						skillTargetType = 0;
						break;
					case 7:
						skillTarget = heroModel;
						break;
					case 8:
						skillTarget = heroModel;
						break;
					default:
						skillTarget = new MonsterModel[1];
						skillTarget[0] = skillModel;
						break;
				}
				break;
		}
		skillTargetGroup = CreateSkillTargetGroup( group, info.target );
		return true;
	}

	/// <summary>
	/// Tears the skill staging down. Effects, SE and shake stop, and the camera, model animation
	/// and background reset. Heroes return to the positions named by their PostTag, every skill
	/// model of player n to HERO_POS_NAME[n], and enemies to their slot positions. Then the
	/// balloons, treasure box and alert mask fade come back. Friend-type skill models are hidden
	/// again.
	/// </summary>
	protected override void SkillBackEnd()
	{
		// スキルエフェクト無効化
		NoneActiveAllEffect();

		PlayDataClear();

		// 各所演出終わってるはずだからここでCancel
		seManager.Cancel();

		// カメラ揺れ解除
		shakeManager.ShakeEnd();

		// Anim・カメラ座標初期化・背景初期化
		PlayModelsAnim(1);
		PlayCameraAnim(1);
		VisibleBG(bgID);
        VersionUtility.SetActive(bgMortal, false);

		// 座標初期化
		VisibleHero(true);
		VisibleEnemy();
		if (skillModel.IsFriend())
		{
			skillModel.SetActiveObject(false);
		}
		int i;
		Transform parent;
		for (i = 0; i < heroModel.Length; ++i)
		{
			if (null == heroModel[i])
			{
				continue;
			}
			if (heroModel[i].PostTag == MonsterModel.PartyPost.Friend_e)
			{
				continue;
			}
			parent = modelsParent.transform.Find(HERO_POS_NAME[(int)heroModel[i].PostTag]);
			heroModel[i].SetParent(parent);
			heroModel[i].ResetTransform();
			heroModel[i].SetDefaultScale(new Vector3(heroModel[i].MonsterScale, heroModel[i].MonsterScale, heroModel[i].MonsterScale));
			if (heroModel[i].IsAliveOriginal())
			{
				heroModel[i].PlayAnimation(0);
			}
		}
		int cnt = 0;
		foreach (MonsterModel[] up in coopSkillModelList)
		{
			if (up != null)
			{
				for (i = 0; i < up.Length; ++i)
				{
					if (null == up[i] || cnt >= HERO_POS_NAME.Length)
					{
						continue;
					}
					parent = modelsParent.transform.Find(HERO_POS_NAME[cnt]);
					up[i].SetParent(parent);
					up[i].ResetTransform();
					up[i].SetDefaultScale(new Vector3(up[i].MonsterScale, up[i].MonsterScale, up[i].MonsterScale));
				}
			}
			cnt++;
		}

		for (i = 0; i < enemyModel.Length; ++i)
		{
			if (null == enemyModel[i])
			{
				continue;
			}
			Transform child = getSafeTransformFromNameIndex(enemyModel[i].Slot - 1);
			enemyModel[i].SetParent(child);
			enemyModel[i].ResetTransform();
			enemyModel[i].SetDefaultScale(new Vector3(-enemyModel[i].MonsterScale, enemyModel[i].MonsterScale, enemyModel[i].MonsterScale));
			enemyModel[i].PlayAnimation(0);
		}
		ShowEnemyBalloon();

		treasureInfo.SetVisibleBox(true);
		conCamera.HolizontalFlip = false;

		// エフェクトやSEの後始末
		RemoveRegistEffects();
		SoundManager.ReleaseSkillSE();

		alertMask.SetRenderQueue(4000);
		alertMask.setFade(1f, 0f, 0.2f, new Vector3(0f, 380f, 0f), new Vector2(640f, 376f));

		State = Battle.SkillBackEnd_e;
    }

    /// <summary>
    /// 宝箱のモデルをドロップ時と同じ位置に配置する
    /// </summary>
    protected override void DoSkillEnd()
    {
        //ドロップ位置を宝箱にセット
        if (treasureInfo.IsTreasure)
        {
            MonsterModel dropModel = GetTreasureDropModel();
            if (null != dropModel)
            {
                treasureInfo.BoxPos = dropModel.GetPosition();
                treasureInfo.BoxAngle = dropModel.GetForward();
            }
        }

		if ( alertMask.isFadeEnd() == true )
		{
			state = Battle.CoopSkillAsync_e;
			if (skillGroup == MonsterModelData.PartyGroup.Enemy_e)
			{
				sceneModeObnerixQuestCoop.SendEndCoopEnemySkillEffect();
			}
			else
			{
				sceneModeObnerixQuestCoop.SendEndCoopHeroSkillEffect();
			}
			SendWinLose( true );
		}
    }

	/// <summary>
	/// Only the host runs SkillEnd when a finished hero effect is reported.
	/// </summary>
	public void EndCoopHeroSkillEffect()
	{
		if( sceneModeObnerixQuestCoop.IsHost )
		{
			SkillEnd();
		}
	}

	/// <summary>
	/// Only the host runs SkillEnd when a finished enemy effect is reported.
	/// </summary>
	public void EndCoopEnemySkillEffect()
	{
		if (sceneModeObnerixQuestCoop.IsHost)
		{
			SkillEnd();
		}
	}

	/// <summary>
	/// Applies the skill result, then shows or hides models: friends and stopped models are hidden
	/// and the rest are shown. Each shown enemy's WaitTime is staggered by 0.2 s (0, 0.2, 0.4 …).
	/// After that the end of the enemy or hero skill is broadcast.
	/// </summary>
	protected override void SkillEnd()
	{
		int paraIdx = 0;
		DoSkillResult();
		foreach (MonsterModel member in heroModel)
		{
			if (null == member)
			{
				continue;
			}
			if (member.IsFriend() || member.IsStop())
			{
				member.SetActiveObject(false);
			}
			else
			{
				member.SetActiveObject(true);
				if (member.IsAliveOriginal() && member.IsStop())
				{
					member.SetStateIdle(false);
					member.CrossFadeIdle();
				}
			}
		}
		for (int i = 0; i < enemyModel.Length; i++)
		{
			if (enemyModel[i] == null)
			{
				continue;
			}
			if (enemyModel[i].IsFriend() || enemyModel[i].IsStop())
			{
				enemyModel[i].SetActiveObject(false);
			}
			else
			{
				enemyModel[i].SetActiveObject(true);
				enemyModel[i].WaitTime = 0.2f * paraIdx;
				paraIdx++;
				if (enemyModel[i].IsStop())
				{
					enemyModel[i].SetStateIdle(false);
					enemyModel[i].CrossFadeIdle();
				}
			}
		}

		if (skillGroup == MonsterModelData.PartyGroup.Enemy_e)
		{
			sceneModeObnerixQuestCoop.SendEndCoopEnemySkillAsync();
		}
		else
		{
			sceneModeObnerixQuestCoop.SendEndCoopHeroSkillAsync();
		}
	}

	/// <summary>
	/// The state moves to CoopSkillModelOut_e so that ChangeCoopSkillModelToHero swaps the hero
	/// back in.
	/// </summary>
	public void EndCoopHeroSkillAsync()
	{
		sendBattleScene(BattleSendType.SkillEnd_e);
		state = Battle.CoopSkillModelOut_e;
		coopSkillModelStatus = CoopSkillModelStatus.None_e;
	}

	/// <summary>
	/// After an enemy skill, the caster's AI choice is cleared. Then, in this order, the state goes
	/// to the puzzle-skill wait when the AI asks for no attack, to the hero-down flow when every
	/// hero is dead, or to the turn end for a preemptive skill; otherwise it goes to hero
	/// regeneration.
	/// </summary>
	public void EndCoopEnemySkillAsync()
	{
		countTime = 0.0f;
		sendBattleScene(BattleSendType.SkillEnd_e);
		skillModel.ClearAIUniqID();
		if (CheckUseAIInfoNotAttack())
		{
			State = Battle.SkillPazzleProcWait_e;
			return;
		}
		if (!CheckPartyAliveOriginal())
		{
			deadState = Battle.BattleEnemySkill_e;
			SetStateInHeroDie();
			sendBattleScene(BattleSendType.AttackEnd_e);
			return;
		}
		else
		{
			if (sceneModeObnerixQuestCoop.IsPreemptiveSkill)
			{
				State = Battle.TurnEnd_e;
			}
			else
			{
				State = Battle.BattleStackRegenerationH_e;
			}
		}
	}

	/// <summary>
	/// The host found no usable enemy skill: a preemptive turn ends and unpauses, and any other
	/// turn goes on to hero regeneration.
	/// </summary>
	public void EndCoopEnemyNoSkill()
	{
		if (sceneModeObnerixQuestCoop.IsPreemptiveSkill)
		{
			EndPreemptiveSkill();
		}
		else
		{
			State = Battle.BattleStackRegenerationH_e;
		}
	}

	/// <summary>
	/// The preemptive check reuses the host's enemy skill scan in DoEnemySkillStart.
	/// </summary>
	protected override void CheckCoopPreemptiveSkill()
	{
		// 先制スキル使用可能チェック
		DoEnemySkillStart();
	}

	protected void EndPreemptiveSkill()
	{
		State = Battle.TurnEnd_e;
		((ObnerixMainCoop)sceneObnerixMain).AsyncUnPause();
	}

	/// <summary>
	/// Puzzle skills are sent to every player instead of being applied locally; PazzleSkillRecieve
	/// applies them.
	/// </summary>
	protected override void SendPazzleSkill(int attr, SkillData.Info info)
	{
		sceneModeObnerixQuestCoop.SendPazzleSkill(attr, info);
	}

	/// <summary>
	/// パズルスキル受け取り
	/// </summary>
	public void PazzleSkillRecieve(int attr, SkillData.Info info)
	{
		// Forwards the puzzle skill to the main scene; effect type 54 also recomputes the fall
		// speed.
		sendBattleScene(BattleSendType.SkillPuzzle_e, attr, info.skillId, 0);
		if (info.effectType1 == 54)
		{ // ミノ落下速度変更
			updateObnerixMinoFallingSpeed();
		}
	}

	/// <summary>
	/// Weighted pick of one skill from a group. The shared RandomSeed is set first so that every
	/// client draws the same number. A total below 100 is raised to 100, which leaves room for no
	/// pick. With rates 30 and 30 the draw is 0–99: 45 selects the second skill (45 − 30 = 15, then
	/// 15 − 30 &lt; 0), and 70 selects none. A total of 0 or less returns null.
	/// </summary>
	protected override SkillData.Info getNestSkillList_SelectGroup(SkillData.Info[] groupInfoList, float totalRate)
	{
		UnityEngine.Random.seed = sceneModeObnerixQuestCoop.RandomSeed;
		if (0f >= totalRate)
		{
			return null;
		}
		if (100f > totalRate)
		{
			totalRate = 100f;
		}
		int lottery = UnityEngine.Random.Range(0, CommonUtility.SafeFloatToInt(totalRate));
		foreach (SkillData.Info info2 in groupInfoList)
		{
			lottery -= CommonUtility.SafeFloatToInt(info2.skillGroupRate);
			if (0 > lottery)
			{
				return info2;
			}
		}
		return null;
	}

	/// <summary>
	/// Chooses which enemy an attacker hits. A target set by the attacking player
	/// (coopInfo.attackTarget, 1-based, falling back to AttackTarget) is returned first. Otherwise
	/// each living enemy is scored from damage share, a kill bonus, low remaining HP, a short
	/// attack wait and how hard it would hit back. LotteryRandom adds 0 in coop, so the choice
	/// depends only on battle state. Ties go to the higher index, and −1 means no enemy is alive.
	/// </summary>
	protected override int LotteryEnemy(MonsterModelData.AttackData attack)
	{
		float[] p = new float[enemyModel.Length];
		float maxRate = 0;
		float lottery = 0;
		ulong calDamage = 0;
		uint attackedHP = 0;
		int ret = -1;

		int index = attack.MySelf == null ? 0 : ((MonsterModel)attack.MySelf).ModelIndex;
		ModeObnerixQuestCoop.CoopPartyInfo coopInfo = sceneModeObnerixQuestCoop.GetCoopPartyInfoFromIndex(index);
		int nextAttackTarget = AttackTarget;
		if (coopInfo != null)
		{
			nextAttackTarget = coopInfo.attackTarget;
		}
		// A positive target number is 1-based, so 2 picks enemyModel[1]; it is returned without
		// checking whether that enemy still lives.
		if (nextAttackTarget > 0)
		{
			return nextAttackTarget - 1;
		}

		for (int i = 0; i < enemyModel.Length; i++)
		{
			p[i] = 0;
			// とどめ判定
			if (enemyModel[i].IsAliveOriginal())
			{
				calDamage = GetCalcAttackDamage(GetHeroAttackerAttack(attack.Attack), enemyModel[i].Defense, attack.Magni, attack.Attr, enemyModel[i].Attr, heroCondition, GetHeroLeader(index), enemyCondition, enemyLeader, true, 0.6f, 0.6f);
				calDamage = calDamage > enemyModel[i].HP ? enemyModel[i].HP : calDamage;
				// Example: 500 damage capped to the enemy's 400 HP of 1000 gives 4,000,000 here,
				// and the kill bonus below adds 100,000,000, so an enemy that can be killed
				// outranks any that survives.
				lottery = calDamage / (float)enemyModel[i].MaxHP * 10000000f;

				// 攻撃して倒せる場合 1
				if (calDamage >= enemyModel[i].HP)
				{
					lottery += 100000000f;
				}
				p[i] += lottery;

				attackedHP = calDamage > enemyModel[i].HP ? 0 : (uint)(enemyModel[i].HP - calDamage);
				lottery = 100000 - (attackedHP / (float)enemyModel[i].MaxHP) * 100000;
				p[i] += lottery;

				// Enemies closer to attacking score more: a wait of 3 adds 70, and a wait of 10 or
				// more adds nothing.
				lottery = (10 - enemyModel[i].AttackWait) * 10;
				lottery = lottery < 0 ? 0 : lottery;
				p[i] += lottery;

				// 攻撃された時に倒されそう
				currentDefenseIndex = index;
				calDamage = GetCalcAttackDamageToHero(GetEnemyAttackerAttack(enemyModel[i].Attack), ((MonsterModel)attack.MySelf).Defense, 1, enemyModel[i].Attr, ((MonsterModel)attack.MySelf).Attr, enemyCondition, enemyLeader, heroCondition, GetHeroLeader(index), false, 0.6f, 0.6f);
				calDamage = calDamage > HeroHP ? HeroHP : calDamage;
				// Counter term: the share of the local player's max HP that this enemy would deal,
				// mapped onto 10–99.
				lottery = calDamage / (float)GetHeroTotalMaxHp() * 89f + 10f;
				p[i] += lottery;

				p[i] += LotteryRandom();
			}
		}

		for (int i = 0; i < enemyModel.Length; i++)
		{
			if (enemyModel[i].IsAliveOriginal())
			{
				if (p[i] >= maxRate)
				{
					maxRate = p[i];
					ret = i;
				}
			}
		}
		return ret;
	}

	/// <summary>
	/// Target for one stack release hit. A tank condition's target comes first, then the player's
	/// chosen target if it is in range with HP left, then the same scoring as LotteryEnemy. The
	/// scoring uses the stack damage for the current release entry and the player's
	/// stackReleaseMagni.
	/// </summary>
	protected override int LotteryEnemyForStack(int line, MonsterModel model, bool isLineMagni = true)
	{
		float[] p = new float[enemyModel.Length];
		float maxRate = 0;
		ModeObnerixQuestCoop.CoopPartyInfo coopInfo = sceneModeObnerixQuestCoop.GetCoopPartyInfoFromIndex(model.ModelIndex);
		float stackReleaseMagni = 0;
		float lottery = 0;
		ulong calDamage = 0;
		uint attackedHP = 0;
		ulong preDamage = 0;
		int line2 = 1;
		int ret = -1;
		int tankTarget = 0;
		int nextAttackTarget = AttackTarget;
		if (coopInfo != null)
		{
			stackReleaseMagni = coopInfo.stackReleaseMagni;
			nextAttackTarget = coopInfo.attackTarget;
		}
		//タンク持ちは狙われる
		if (lotteryEnemyByTank(model, out tankTarget))
		{
			return tankTarget;
		}

		if (nextAttackTarget > 0)
		{
			int target = nextAttackTarget - 1;
			if (target < enemyModel.Length && enemyModel[target].OriginalHP > 0)
			{
				return target;
			}
		}

		for (int i = 0; i < enemyModel.Length; i++)
		{
			p[i] = 0;
			int stackIndex = 0;
			// The stack index comes from the release queue at mStackReleaseCount, and is 0 once
			// the count has run past the queue.
			if (mStackIndexList != null && mStackIndexList.Count > mStackReleaseCount)
			{
				stackIndex = mStackIndexList[mStackReleaseCount];
			}
			// とどめ判定
			if (enemyModel[i].IsAliveOriginal())
			{
				calDamage = GetCalcStackDamage(stackIndex, line, GetHeroAttackerAttack(model.Attack), enemyModel[i].Defense, stackReleaseMagni
                    , 0, model.Attr, enemyModel[i].Attr, heroCondition, GetHeroLeader(model.ModelIndex), 
					enemyCondition, enemyLeader, this.autoStackRelease, out preDamage, out line2, MonsterModelData.PartyGroup.Hero_e, true, isLineMagni);
				calDamage = calDamage > enemyModel[i].OriginalHP ? enemyModel[i].OriginalHP : calDamage;
				lottery = calDamage / (float)enemyModel[i].MaxHP * 10000000f;

				// 攻撃して倒せる場合 1
				if (calDamage >= enemyModel[i].OriginalHP)
				{
					lottery += 100000000f;
				}
				p[i] += lottery;

				attackedHP = calDamage > enemyModel[i].OriginalHP ? 0 : (uint)(enemyModel[i].OriginalHP - calDamage);
				lottery = 100000 - (attackedHP / (float)enemyModel[i].MaxHP) * 100000;
				p[i] += lottery;

				lottery = (10 - enemyModel[i].AttackWait) * 10;
				lottery = lottery < 0 ? 0 : lottery;
				p[i] += lottery;

				// 攻撃された時に倒されそう
				currentDefenseIndex = model.ModelIndex;
				calDamage = GetCalcAttackDamageToHero(GetEnemyAttackerAttack(enemyModel[i].Attack), model.Defense, 1, enemyModel[i].Attr, model.Attr, enemyCondition, enemyLeader, heroCondition,GetHeroLeader(model.ModelIndex), false, 0.6f, 0.6f);
				calDamage = calDamage > HeroHP ? HeroHP : calDamage;
				lottery = calDamage / (float)GetHeroTotalMaxHp() * 89f + 10f;
				p[i] += lottery;

				p[i] += LotteryRandom();
			}
		}

		for (int i = 0; i < enemyModel.Length; i++)
		{
			if (enemyModel[i].IsAliveOriginal())
			{
				if (p[i] >= maxRate)
				{
					maxRate = p[i];
					ret = i;
				}
			}
		}
		return ret;
	}

	/// <summary>
	/// 重みづけ抽選、スキルに対して主人公側が対象型だった場合
	/// </summary>
	protected override int LotteryEnemyBySkill(SkillData.Info info, bool attack = false)
	{
		float[] p = new float[enemyModel.Length];
		float maxRate = 0;
		float lottery = 0;
		ulong calDamage = 0;
		uint attackedHP = 0;
		MonsterModel usePlayerModel = null;
		ModeObnerixQuestCoop.CoopPartyInfo coopInfo = sceneModeObnerixQuestCoop.GetCoopPartyInfoFromIndex(skillUsePlayerIndex);
		int nextAttackTarget = AttackTarget;
		if (coopInfo != null)
		{
			nextAttackTarget = coopInfo.attackTarget;
		}
		int nextSkillTarget = nextAttackTarget - 1;
		int ret = -1;
		if (attack)
		{
			int tankTarget = 0;
			//タンク持ちは狙われる
			if (lotteryEnemyByTank(skillModel, out tankTarget))
			{
				return tankTarget;
			}
		}

		if (nextAttackTarget > 0)
		{
			return nextSkillTarget;
		}
		if (heroModel == null)
		{
			return nextSkillTarget;
		}
		int i;
		for (i = 0; i < heroModel.Length; i++)
		{
			if (heroModel[i] != null)
			{
				usePlayerModel = heroModel[i];
				break;
			}
		}
		if (usePlayerModel == null)
		{
			return nextSkillTarget;
		}

		float rand1 = getSkillEffectRandom1(info, MonsterModelData.PartyGroup.Hero_e);
		for (i = 0; i < enemyModel.Length; i++)
		{
			p[i] = 0;
			if( enemyModel[i] == null )
			{
				continue;
			}
			// とどめ判定
			if (enemyModel[i].IsAliveOriginal())
			{
				if (info.effectType1 == 13)
				{
					DebugDamageData debugData = new DebugDamageData();
					debugData.damageType = 2;
					debugData = GetEnemyDefence(debugData);
					debugData = GetCalcSkillAttack(GetHeroAttackerAttack(this.skillModel.Attack), enemyModel[i].Defense, enemyModel[i].Defense, rand1 / 100.0f, ObneRixAttr.ConvertAttrToOld((uint)info.effectParam1_4), enemyModel[i].Attr, heroCondition, GetHeroLeader(this.skillModel.ModelIndex), enemyCondition, enemyLeader, debugData, true);
					calDamage = debugData.damage > enemyModel[i].HP ? enemyModel[i].HP : debugData.damage;
				}
				else if (info.effectType1 == 19 || info.effectType1 == 41)
				{
					calDamage = (ulong)Mathf.Ceil(rand1 * GetAttrMagni(ObneRixAttr.ConvertAttrToOld((uint)info.effectParam1_4), enemyModel[i].Attr));
					calDamage = calDamage > enemyModel[i].HP ? enemyModel[i].HP : calDamage;
				}
				else if (info.effectType1 == 45)
				{
					float maxAttack = rand1;
					float heroRiminderHpRate = Mathf.Floor(Mathf.Max(0, (float)HeroHP * 100f / (float)GetHeroTotalMaxHp()));
					// Scales with the remaining HP rate r (percent, floored) by (r + 1000) / (r² +
					// 1000), capped at 1: r = 0 gives the full rand1, r = 10 about 0.92 of it, and
					// r = 100 gives 0.1.
					ulong calDamageSkill = (ulong)Mathf.Ceil(Mathf.Min((heroRiminderHpRate + 1000) / (heroRiminderHpRate * heroRiminderHpRate + 1000) * maxAttack, maxAttack));
					calDamage = calDamageSkill;
					calDamage = calDamage > enemyModel[i].HP ? enemyModel[i].HP : calDamage;
				}
				else
				{
					calDamage = 0;
				}
				lottery = calDamage / (float)enemyModel[i].MaxHP * 10000000f;

				// 攻撃して倒せる場合 1
				if (calDamage >= enemyModel[i].HP)
				{
					lottery += 100000000f;
				}
				p[i] += lottery;

				// The remaining-HP term counts only for effects that deal damage.
				if (calDamage > 0)
				{
					attackedHP = calDamage > enemyModel[i].HP ? 0 : (uint)(enemyModel[i].HP - calDamage);
					lottery = 100000 - (attackedHP / (float)enemyModel[i].MaxHP) * 100000;
					p[i] += lottery;
				}

				lottery = (10 - enemyModel[i].AttackWait) * 10;
				lottery = lottery < 0 ? 0 : lottery;
				p[i] += lottery;

				// 攻撃された時に倒されそう
				calDamage = GetCalcAttackDamage(GetEnemyAttackerAttack(enemyModel[i].Attack), usePlayerModel.Defense, 1, enemyModel[i].Attr, usePlayerModel.Attr, enemyCondition, enemyLeader, heroCondition, GetHeroLeader(this.skillModel.ModelIndex), false, 0.6f, 0.6f);
				calDamage = calDamage > HeroHP ? HeroHP : calDamage;
				lottery = calDamage / (float)GetHeroTotalMaxHp() * 89f + 10f;
				p[i] += lottery;

				p[i] += LotteryRandom();
			}
		}

		for (i = 0; i < enemyModel.Length; i++)
		{
			if( enemyModel[i] == null )
			{
				continue;
			}
			if (enemyModel[i].IsAliveOriginal())
			{
				if (p[i] >= maxRate)
				{
					maxRate = p[i];
					ret = i;
				}
			}
		}
		return ret;
	}

	/// <summary>
	/// Debug用乱数の重みづけを無くす
	/// </summary>
	protected override int LotteryRandom()
	{
		return 0;
	}

	/// <summary>
	/// Slot list for the enemy skill lottery: each enemy's own index, or −1 for an empty slot.
	/// </summary>
	protected override int[] makeLotteryEnemySkillList()
	{
		int[] memberSlotList = new int[enemyModel.Length];
		for (int i = 0; i < enemyModel.Length; i++)
		{
			if (enemyModel[i] == null)
			{
				memberSlotList[i] = -1;
			}
			else
			{
				memberSlotList[i] = i;
			}
		}
		return memberSlotList;
	}

	/// <summary>
	/// Rolls each enemy's preemptive AI with the shared seed, once per leader. For each of that
	/// leader's type-76 conditions, a bind happens when the AI skill's effect type matches exParam1
	/// (or exParam1 is 0) and a RandomGenerator.Range(1, 100) roll is at most the power. A bind
	/// clears the AI, adds the enemy's Slot to bindPreemptiveEnemyList and stops the other leaders
	/// for that enemy. countTime is raised by COOP_SKILL_CHECK_TIME so that the next
	/// DoEnemySkillStart passes its wait at once.
	/// </summary>
	public override bool LotteryAiPreemptive()
	{
		if (enemyModel == null)
		{
			return false;
		}
		//先制攻撃もち先制攻撃可能時スキルリスト
		this.bindPreemptiveEnemyList.Clear();

		foreach (MonsterModel model in enemyModel)
		{
			foreach (TeamCondition leader in heroLeaderList)
			{
				TeamCondition.Condition[] cond = leader.GetConditionInfo(76);

				model.LotteryAiPreemptive(sceneModeObnerixQuestCoop.RandomSeed);

				if (model.AiUniqID == -1)
				{
					continue;
				}

				SkillAIList.Info info = SkillAIList.GetAIDataByID(model.AiUniqID);
				int skillType = -1;
				if (info.skillId > 0)
				{
					SkillData.Info skillElement = SkillData.GetSkill(info.skillId);
					if (skillElement != null)
					{
						skillType = skillElement.effectType1;
					}
				}

				bool bindFlg = false;
				for (int i = 0; i < cond.Length; i++)
				{
					uint rate = (uint)RandomGenerator.Range(1, 100);
					if (skillType == cond[i].exParam1 || cond[i].exParam1 == 0)
					{
						if (rate <= cond[i].power)
						{
							model.ClearAIUniqID();
							this.bindPreemptiveEnemyList.Add(model.Slot);
							bindFlg = true;
							break;
						}
					}
				}
				if (bindFlg == true)
				{
					break;
				}
			}
		}
		
		countTime += COOP_SKILL_CHECK_TIME;

		return CheckUseAIInfo();
	}

	/// <summary>
	/// 自動スタック開放時
	/// 協力プレイ用最終攻撃判定
	/// </summary>
	/// <param name="model">最終攻撃モデル</param>
	/// <param name="animPattern">攻撃動作クリップ</param>
	/// <param name="index">最終攻撃モデルリスト内インデックス</param>
	protected override void CheckLastAttackAnimePattern(MonsterModel model, int animPattern, int index)
	{
		mStackSlotList.Add(model.ModelIndex);
		mStackIndexList.Add(index);
		if (sceneModeObnerixQuestCoop.IsHost)
		{
			State = Battle.BattleStack_e;
        }
	}

    protected override void DoStackReleaseHitDamage(int index, int line, MonsterModel model, bool isLineMangi = true)
	{
        // After the base hit, mStackReleaseCount is stepped back and SendNextAttack asks for the
        // next hit; NextAttackRecieve is where the count is stepped forward again.
        base.DoStackReleaseHitDamage(index, line, model, isLineMangi);

		// スタック内の攻撃が続く場合はカウントを下げる
		mStackReleaseCount--;
		// 通常攻撃を送る
		sceneModeObnerixQuestCoop.SendNextAttack();
	}

    /// <summary>
    /// 単体スタック攻撃処理
    /// </summary>
    /// <param name="enemy">相手モデル</param>
    /// <param name="magniAOE">スキルなどの攻撃倍率</param>
    protected override void DoStackDamageSingle(int index, int line, MonsterModel attacker, MonsterModel enemy, float magniAOE, bool isLineMagni = true)
    {
        ulong adjustDamage = 0;
        ulong damage = 0;
        uint attack = GetHeroAttackerAttack(attacker.Attack);
        uint attr = attacker.Attr;
        ModeObnerixQuestCoop.CoopPartyInfo coopInfo = sceneModeObnerixQuestCoop.GetCoopPartyInfoFromIndex(index);
        float stackReleaseMagni = 0;
        ulong preDamage = 0;
        int line2 = CommonUtility.SafeFloatToInt(1);
        if (coopInfo != null)
        {
            stackReleaseMagni = coopInfo.stackReleaseMagni;
        }

        TeamCondition attackerModeCondition;
        TeamCondition attackerLeaderCondition;
        TeamCondition enemyModelCondition;
        TeamCondition enemyLeaderCondition;
        if ((int)attacker.Group == (int)MonsterModelData.PartyGroup.Hero_e)
        {
            if (!enemy.IsAliveOriginal())
            {
                return;
            }
            attackerModeCondition = heroCondition;
            attackerLeaderCondition = GetHeroLeader(index);
            enemyModelCondition = enemyCondition;
            enemyLeaderCondition = enemyLeader;
        }
        else
        {
            if (!CheckPartyAliveOriginal())
            {
                return;
            }
            attackerModeCondition = enemyCondition;
            attackerLeaderCondition = enemyLeader;
            enemyModelCondition = heroCondition;
            enemyLeaderCondition = GetHeroLeader(index);
        }

        damage = GetCalcStackDamage(index, line, attack, enemy.Defense, stackReleaseMagni, magniAOE, attr, enemy.Attr, attackerModeCondition, attackerLeaderCondition, enemyModelCondition, enemyLeaderCondition, autoStackRelease, out preDamage, out line2, MonsterModelData.PartyGroup.Hero_e, false, isLineMagni);
        damage = CheckRevenge(damage, index);
        // Guts is applied after revenge and before the floor, so the line2 minimum still holds
        // when the multiplier is below 1.
        damage = (ulong)Mathf.Ceil((float)(damage * GutsMagni));
        if (damage < (ulong)line2)
        {
            damage = (ulong)line2;
        }
        damage = MAX_DAMAGE >= damage ? damage : MAX_DAMAGE;

        adjustDamage = GetCalcStackDamage(index, line, attack, enemy.Defense, stackReleaseMagni, magniAOE, attr, enemy.Attr, attackerModeCondition, attackerLeaderCondition, enemyModelCondition, enemyLeaderCondition, autoStackRelease, out preDamage, out line2, MonsterModelData.PartyGroup.Hero_e, true, isLineMagni);
        adjustDamage = CheckRevenge(adjustDamage, index);
        adjustDamage = (ulong)Mathf.Ceil((float)(adjustDamage * GutsMagni));
        if (adjustDamage < (ulong)line2)
        {
            adjustDamage = (ulong)line2;
        }
        adjustDamage = MAX_DAMAGE >= adjustDamage ? adjustDamage : MAX_DAMAGE;
        ExecStackDamage(attacker, enemy, adjustDamage, damage, preDamage);
    }

	protected override void ExecStackDamage( MonsterModel attacker, MonsterModel enemy, ulong damage, ulong preDamage, ulong retAddDmg )
	{
		// Only the host sends stack damage; every client applies it in ExecStackDamageRecieve.
		if( sceneModeObnerixQuestCoop.IsHost )
		{
            sceneModeObnerixQuestCoop.SendStackDamage(enemy.ModelIndex, damage, preDamage, retAddDmg, attacker.ModelIndex);
        }
	}

    /// <summary>
    /// Applies one stack hit. The attacker's attack gauge and KPI grow by damage. The enemy is hit
    /// twice through DoDamageEnemySubHitPoint: once with damage, and once with damage plus
    /// retAddDmg under the other flags, showing "+n" when retAddDmg &gt; 0. The host applies the
    /// blood dinner heal, and clients recheck win/lose without saving and return to
    /// BattleStackInterval_e.
    /// </summary>
    public void ExecStackDamageRecieve(int enemyIndex, ulong damage, ulong preDamage, ulong retAddDmg, int attackerIndex)
	{
        if (enemyIndex<0 || enemyIndex >= enemyModel.Length)
        {
            // An enemy index out of range falls back to enemy 0.
            enemyIndex = 0;
        }
        MonsterModel enemy = enemyModel[enemyIndex];
		ulong forceDamage = damage;
		if( SceneBase._config.isShowConsole == true )
		{
			Debug.Log( "スタック解放攻撃 被ダメ:" + damage );
		}
		string addDamage = string.Empty;
		if ( retAddDmg > 0 )
		{
			addDamage = "\n+" + retAddDmg.ToString();
		}
        heroHpMngCoop.AddAttackValue(attackerIndex, damage);
		Singleton<KPIManager>.GetInstance().SumValue( "totalStackDamage", (float)forceDamage );
		DoDamageEnemySubHitPoint( enemy, damage, preDamage, true, 0, -1, 0, addDamage, true );
		DoDamageEnemySubHitPoint( enemy, (damage + retAddDmg ), (preDamage + retAddDmg ), false, 0, -1, 0, addDamage, false );
		enemy.DoDamageMotion();

		if( sceneModeObnerixQuestCoop.IsHost && forceDamage > 0 )
		{
			CheckBloodDinner( forceDamage, attackerIndex );
		}

		if( sceneModeObnerixQuestCoop.IsHost == false )
		{
			SendWinLose( false );
			State = Battle.BattleStackInterval_e;
		}
	}

	public void NextAttackRecieve()
	{
		mStackReleaseCount++;
	}

	/// <summary>
	/// Sums flat attack (addcv), additive rate (magni, power / 100) and a multiplicative down
	/// factor from the team and then the leader conditions, by condition type and attribute. The
	/// attribute-count buffs use attrAtkCount, the number of distinct attacking attributes this
	/// turn, or the current stack attacker's entry in attrCountList. One leader rate applies only
	/// while that attacker's HP is at least its max.
	/// </summary>
	protected override void getSkillAdjustForAttack(uint attack, uint attr, TeamCondition team, TeamCondition leader, out float addcv, out float magni, out float downMagni)
	{
		addcv = 0;
		magni = 0;
		downMagni = 1;
		if (team != null)
		{
			addcv += team.GetTotalPower(13, attr);
			magni += team.GetTotalUpPowerSum(22, attr) / 100.0f;

			addcv += team.GetTotalPower(55, attr);
			magni += team.GetTotalPower(66) / 100.0f;

			//記載属性数が固定値
			addcv += GetMultiAttrBuff(team, 78, attr, attrAtkCount);
			magni += GetMultiAttrBuff(team, 81, attr, attrAtkCount) / 100.0f;

			//記載属性数が記載キャラの属性数連動
			if (currentStackAttackerIndex >= 0 && currentStackAttackerIndex < attrCountList.Count)
			{
				addcv += GetMultiAttrBuff(team, 84, attr, attrCountList[currentStackAttackerIndex]);
				magni += GetMultiAttrBuff(team, 87, attr, attrCountList[currentStackAttackerIndex]) / 100.0f;
			}
			downMagni *= team.GetTotalDownPowerProduct(22, attr, 100);
		}
		if (leader != null)
		{
			addcv += leader.GetTotalPower(13, attr);
			magni += leader.GetTotalUpPowerSum(22, attr) / 100.0f;
			magni += leader.GetTotalPower(58) / 100.0f;
			magni += leader.GetTotalPower(62) / 100.0f;
			if (leader.MyGroup == MonsterModelData.PartyGroup.Hero_e && this.GetPartyHp(currentStackAttackerIndex) >= this.GetPartyMaxHp(currentStackAttackerIndex))
			{
				magni += leader.GetTotalPower(64) / 100.0f;
			}

			//記載属性数が固定値
			addcv += GetMultiAttrBuff(leader, 78, attr, attrAtkCount);
			magni += GetMultiAttrBuff(leader, 81, attr, attrAtkCount) / 100.0f;

			//記載属性数が記載キャラの属性数連動
			if (currentStackAttackerIndex >= 0 && currentStackAttackerIndex < attrCountList.Count)
			{
				addcv += GetMultiAttrBuff(leader, 84, attr, attrCountList[currentStackAttackerIndex]);
				magni += GetMultiAttrBuff(leader, 87, attr, attrCountList[currentStackAttackerIndex]) / 100.0f;
			}
			downMagni *= leader.GetTotalDownPowerProduct(22, attr, 100);
		}
	}

	/// <summary>
	/// Same shape for defence, with the per-player count read at currentDefenseIndex. A leader's
	/// type-58 condition also adds addcv2 = −defence × 10 × count / 100, so count 2 on 500 defence
	/// gives −100.
	/// </summary>
	protected override void getSkillAdjustForDefense(uint defense, uint attr, TeamCondition team, TeamCondition leader, out float addcv, out float magni, out float addcv2)
	{
		addcv = 0;
		addcv2 = 0;
		magni = 0;
		if (team != null)
		{
			addcv += team.GetTotalPower(14, attr);
			addcv += team.GetTotalPower(75, attr);
			magni += team.GetTotalPower(23, attr) / 100.0f;

			//記載属性数が固定値
			addcv += GetMultiAttrBuff(team, 79, attr, attrAtkCount);
			magni += GetMultiAttrBuff(team, 82, attr, attrAtkCount) / 100.0f;

			//記載属性数が記載キャラの属性数連動
			if (currentDefenseIndex >= 0 && currentDefenseIndex < attrCountList.Count)
			{
				addcv += GetMultiAttrBuff(team, 85, attr, attrCountList[currentDefenseIndex]);
				magni += GetMultiAttrBuff(team, 88, attr, attrCountList[currentDefenseIndex]) / 100.0f;
			}
		}
		if (leader != null)
		{
			addcv += leader.GetTotalPower(14, attr);
			addcv += leader.GetTotalPower(75, attr);
			magni += leader.GetTotalPower(23, attr) / 100.0f;

			//記載属性数が固定値
			addcv += GetMultiAttrBuff(leader, 79, attr, attrAtkCount);
			magni += GetMultiAttrBuff(leader, 82, attr, attrAtkCount) / 100.0f;

			//記載属性数が記載キャラの属性数連動
			if (currentDefenseIndex >= 0 && currentDefenseIndex < attrCountList.Count)
			{
				addcv += GetMultiAttrBuff( leader, 85, attr, attrCountList[currentDefenseIndex]     );
				magni += GetMultiAttrBuff( leader, 88, attr, attrCountList[currentDefenseIndex] ) / 100.0f;
			}

			// ※自部隊ボスだけ特別
			if (leader.CheckCondition(58, true))
			{
				float effectParam = 10 * leader.GetTotalCount(58) / 100.0f;
				addcv2 += -(defense * effectParam);
			}
		}
	}

	/// <summary>
	/// Returns maxHp + flat + maxHp × rate, including the attribute-count buffs for index when it
	/// is given; 1000 with +50 flat and 20% gives 1250. When the total change is negative and
	/// larger than maxHp, for example −1500 on 1000, the result is 1 instead of going below zero.
	/// </summary>
	protected uint GetCalcMaxHpAdjust(uint maxHp, uint attr, TeamCondition team, TeamCondition leader, int index = -1)
	{
		uint ret = 0;
		float magni = 0f;
		float addcv = 0f;
		float other = 0f;
		if (team != null)
		{
			addcv += team.GetTotalPower(15, attr);
			magni += team.GetTotalPower(24, attr) / 100.0f;
		}
		if (leader != null)
		{
			addcv += leader.GetTotalPower(15, attr);
			magni += leader.GetTotalPower(24, attr) / 100.0f;
			if (index >= 0 && index < attrCountList.Count)
			{
				addcv += GetMultiAttrBuff(leader, 86, attr, this.attrCountList[index]);
				magni += GetMultiAttrBuff(leader, 89, attr, this.attrCountList[index]) / 100.0f;

			}
		}
		other = maxHp * magni;
		if ((addcv + other) < 1 && maxHp < Mathf.Abs(addcv + other))
		{
			ret = 1;
		}
		else
		{
			ret = (uint)(maxHp + CommonUtility.SafeFloatToInt(addcv + other));
		}
		return ret;
	}

	/// <summary>
	/// Picks one living hero that holds a tank condition at random through RandomGenerator; −1 when
	/// there is none or the chosen index is past heroModel.
	/// </summary>
	protected int GetTankPlayer()
	{
		var ret = -1;
		List<int> tankIndexList = getTankIndexList(heroCondition);
		if (tankIndexList.Count <= 0)
		{
			return ret;
		}
		int index = RandomGenerator.Range(0, tankIndexList.Count);
		ret = tankIndexList[index];
		if( heroModel.Length <= ret )
		{
			ret = -1;
		}
		return ret;
	}

	/// <summary>
	/// Type-75 conditions carry their owner's party index in useSkillSlot, set in
	/// ChangeStatusRecieve; those with −1 or a dead owner are dropped. Duplicate entries stay,
	/// which weights the random pick in GetTankPlayer.
	/// </summary>
	protected override List<int> getTankIndexList(TeamCondition teamCondition)
	{
		TeamCondition.Condition[] cond = teamCondition.GetConditionInfo(75);
		List<int> list = new List<int>();
		foreach (TeamCondition.Condition c in cond)
		{
			if (c.useSkillSlot == -1 || !CheckHeroAliveOriginalFromIndex(c.useSkillSlot))
			{
				continue;
			}
			list.Add(c.useSkillSlot);
		}
		return list;
	}

	/// <summary>
	/// Start of the enemy attack phase. A finished escape goes to idle, and no living enemy means a
	/// host resync and EnemyDieWait_e. Otherwise the attack is counted, the enemy skill is drawn
	/// and turn pazzleTurnCount + 1 is prepared. If the next turn applies, the state goes to the
	/// pre-attack state when an attack or skill turn is due, or straight to the attack, with a 0.3
	/// s hero delay. Otherwise the phase ends in Idle_e and the result is saved.
	/// </summary>
	protected override void EnemyAttackSetUp()
	{
		if (isFinishEscape)
		{
			State = Battle.Idle_e;
			return;
		}
		if( CheckEnemyAliveOriginal() == false )
		{
            SendAsyncHostData();
            State = Battle.EnemyDieWait_e;
            return;
		}

		SubEnemyAttackCount(1, 1f);

		// 攻撃時吹き出し表示
		if (!isDebug)
		{
			ShowEnemyBalloon();
		}

		// 攻撃したら攻撃数をカウント
		AddEnemyAttackNum();
		//敵のスキル攻撃抽選
		LotteryEnemySkill();
		// 攻撃準備
		DoEnemyAttack(pazzleTurnCount+1);
		
        pazzleTurnCount++;
		if (CheckNextTurn())
		{
			if (CheckEnemyAttackTurn() || CheckEnemyUseSkillTurn())
			{
				sendBattleScene(BattleSendType.EnemyAttack_e);
				State = Battle.BattleEnemyAttackBefore_e;
			}
			else
			{
				State = Battle.BattleEnemyAttack_e;
			}

			heroDelayCount = 0.3f;
			SendWinLose(false);
		}
		else
		{
			sendBattleScene(BattleSendType.AttackEnd_e);
			State = Battle.Idle_e;
			SendWinLose(true);
		}
	}

	/// <summary>
	/// Per-phase damage is cleared first because CheckGravityBomb reads it. Living enemies then
	/// start from last to first, the host running the full attack and clients the coop client
	/// variant. Returns the longest wait.
	/// </summary>
	protected override float StartEnemyAttack(int turn)
	{
		float maxWaitTime = 0f;
		resetHeroTotalDamage();
		for (int i = enemyModel.Length - 1; i >= 0; i--)
		{
			if (enemyModel[i].IsAliveOriginal())
			{
				if( sceneModeObnerixQuestCoop.IsHost )
				{
					maxWaitTime = Mathf.Max(maxWaitTime, enemyModel[i].StartAttack(turn));
				}
				else
				{
					maxWaitTime = Mathf.Max(maxWaitTime, enemyModel[i].StartAttackCoopClient(turn));
				}
			}
		}

		return maxWaitTime;
	}

	/// <summary>
	/// Host only: turns one enemy attack into per-hero hits. Without a tank, each living hero takes
	/// its own damage after the survival chain and invincibility, adds it to its damage total,
	/// triggers reactive skills and is queued. With a tank, every pass aims at the tank and the
	/// damage is summed; on the last index the sum goes through the same checks as one hit and a
	/// Tank popup is sent. With 4 heroes and 100 per hit the tank takes 400. The queue is broadcast
	/// as one list.
	/// </summary>
	protected override bool DoBattleAtackEnemy(MonsterModelData.AttackData aData, int line = 0, float magni = 0)
	{
		if( sceneModeObnerixQuestCoop.IsHost == false )
		{
			return false;
		}
		List<MonsterModelData.AttackDataForCoop> atkDataCoopList = new List<MonsterModelData.AttackDataForCoop>();
		if (aData.TargetGroup == MonsterModelData.PartyGroup.Enemy_e)
		{
			int tankPlayerIndex = GetTankPlayer();
			ulong damageTotal = 0;
			for( int i = 0; i < heroModel.Length; i ++ )
			{
				int target = i;
				if( tankPlayerIndex >= 0 )
				{
					target = tankPlayerIndex;
				}
				if( CheckHeroAliveOriginalFromIndex( target ) == false )
				{
					continue;
				}
                currentDefenseIndex = target;
				ulong damage = GetCalcAttackDamageToHero(GetEnemyAttackerAttack(aData.Attack), heroModel[target].Defense, aData.Magni, aData.Attr, heroModel[target].Attr, enemyCondition, enemyLeader, heroCondition, GetHeroLeader(target), false, 0.6f, 0.6f);
                damage = (ulong)Mathf.Ceil((float)damage * 1);

                aData.Target = heroModel[target];
				aData.CountTime = 0;
				MonsterModelData.AttackData attack;
                attack = new MonsterModelData.AttackData();
				aData.SetAddMessage(0, string.Empty);
				attack.SetData(aData);
				attack.SetTarget(heroModel[target]);

				if ( tankPlayerIndex < 0 )
				{
					damage = CheckDefenseDamageSkill( damage, target, true );
					damage = CheckInvincibleTurn(heroModel[target], damage);
					attack.Damage = damage;
					attack.SetDamage(0, damage, damage);
					addHeroTotalDamage(attack.Damage, target);
					CheckDamageAddSkill(attack, target);


					MonsterModelData.AttackDataForCoop atkDataCoop = ConvertAttackDataToCoop(attack);
					atkDataCoopList.Add(atkDataCoop);
				}
				else
				{
					damageTotal += damage;

					if ( ( i >= heroModel.Length - 1 ) )
					{
						damageTotal = CheckDefenseDamageSkill(damageTotal, target, true);
						damageTotal = CheckInvincibleTurn(heroModel[target], damageTotal);
						attack.Damage = damageTotal;
						attack.SetDamage(0, damageTotal, damageTotal);
						addHeroTotalDamage(damageTotal, target);
						CheckDamageAddSkill(attack, target);

                        MonsterModelData.AttackDataForCoop atkDataCoop = ConvertAttackDataToCoop(attack);
						atkDataCoopList.Add(atkDataCoop);

						Localization localization = Localization.instance;
						sceneModeObnerixQuestCoop.SendTextPopup( localization.Get( "Tank" ) );
					}
				}
			}
		}
		if (atkDataCoopList.Count > 0)
		{
			MonsterModelData.AttackDataForCoopList sendList = new MonsterModelData.AttackDataForCoopList();
			sendList.attackDataList = atkDataCoopList;
			sceneModeObnerixQuestCoop.SendHeroBattleAttackEnemy(sendList);
		}


		// PT人数アップによって、受けるダメージが増大しないようにタイミング修正
		mStackReleaseMagni += mMiracleCombo.TotalRate;
		mMiracleCombo.OnFailed();

		return true;
	}

	/// <summary>
	/// スキルによるディレイのキャンセル
	/// </summary>
	protected override void DoCancelEnemyAD( MonsterModelData.AttackData attack )
	{
		if( attack.TargetGroup == MonsterModelData.PartyGroup.Enemy_e )
		{
			int target = LotteryHero((MonsterModel)attack.MySelf, true);
			int index = ((MonsterModel)attack.MySelf == null ? 0 : ((MonsterModel)attack.MySelf).ModelIndex);
            currentDefenseIndex = target;
            ulong damage = GetCalcAttackDamageToHero(GetEnemyAttackerAttack(attack.Attack), heroModel[target].Defense, attack.Magni, 0, 0, enemyCondition, enemyLeader, heroCondition, GetHeroLeader(target), false, 0.6f, 0.6f);
            damage = (ulong)Mathf.Ceil((float)damage * 1);
            damage = CheckDefenseDamageSkill( damage, target );
			if( Debug.isDebugBuild && SceneBase._config.isShowConsole )
			{
				Debug.Log( "調整倍率:" + 1.0f + " その他補正後のダメージ:" + damage );
			}
			ulong adjustCancel = damage >= HeroHP ? HeroHP : damage;
			heroHpCounter.SubValue( adjustCancel );
			heroHpGuage.SubValue( adjustCancel );
			PopupHeroDamage( damage, damage, heroModel[target], string.Empty );
			HeroHP -= (uint)adjustCancel;
			attack.Damage = adjustCancel;
			attack.SetTarget(heroModel[target]);
			addHeroTotalDamage(attack.Damage);
			CheckDamageAddSkill(attack);
            AddSkillEffect(attack, false);

			mStackReleaseMagni += mMiracleCombo.TotalRate;
			mMiracleCombo.OnFailed();
            Debug.Log("EnemyCancel:"+adjustCancel);
		}
	}

	/// <summary>
	/// Host only, after the 0.9 s wait: scans enemies starting at skillEnemyUseSlot. Each living
	/// enemy that cannot use its skill gets a cancel broadcast, and the first that can gets a start
	/// broadcast and ends the scan. If none starts, SendEndCoopEnemyNoSkill follows. Clients and an
	/// unfinished wait return true.
	/// </summary>
	public override bool DoEnemySkillStart()
	{
		countTime += deltaTime;
		if (!sceneModeObnerixQuestCoop.IsHost)
		{
			return true;
		}
		if (countTime < COOP_SKILL_CHECK_TIME)
		{
			return true;
		}

		bool ret = false;
		for (int i = skillEnemyUseSlot; i < mEnemySkillUseModels.Count; i++)
		{
			MonsterModel model = mEnemySkillUseModels[i];
			if (null != model && model.IsAliveOriginal())
			{
				if( checkEnemySkillStart(MonsterModelData.PartyGroup.Enemy_e, model, false, null) )
				{
					sceneModeObnerixQuestCoop.SendStartCoopEnemySkill( i, model.SkillID );
					ret = true;
					break;
				}
				else
				{
					sceneModeObnerixQuestCoop.SendCancelCoopEnemySkill( i );
				}
			}
		}
		if( ret == false )
		{
			sceneModeObnerixQuestCoop.SendEndCoopEnemyNoSkill();
		}
		return ret;
	}

	/// <summary>
	/// Damage becomes 0 while the hero has invincible turns left; RevivalHeroContinueRecieve grants
	/// them.
	/// </summary>
	private ulong CheckInvincibleTurn(MonsterModel model, ulong damage)
	{
		if ( model.IsInvincibleTurnCount > 0 )
		{
			damage = (ulong)0;
		}
		return damage;
	}

	/// <summary>
	/// Applies the host's enemy hits on this client. Entries with indexes out of range are skipped,
	/// but a null entry returns at once, so the remaining entries and the combo update are not
	/// applied. Each hit lowers the hero's synced HP, the local HeroHP when the hero is ours, and
	/// the damage total on clients only, since the host added it while computing. The hit is queued
	/// in playData for timed visuals, with attack and effect SE scheduled.
	/// </summary>
	public void DoBattleAtackEnemyRecieve(MonsterModelData.AttackDataForCoopList aDataList)
	{
		if( aDataList == null || aDataList.attackDataList == null )
		{
			return;
		}
		foreach (var aData in aDataList.attackDataList)
		{
			if (aData == null)
			{
				return;
			}
			if (aData.TargetIndex < 0 || aData.TargetIndex >= heroModel.Length || null == heroModel[aData.TargetIndex]
				|| aData.MySelfIndex < 0 || aData.MySelfIndex >= enemyModel.Length || null == enemyModel[aData.MySelfIndex])
			{
				continue;
			}
			// The remaining HP is computed before the damage is applied and clamped at 0, so
			// HeroHP cannot wrap below zero.
			uint heroModelHp = aData.Damage >= GetPartyHp(aData.TargetIndex) ? 0 : (uint)(GetPartyHp(aData.TargetIndex) - aData.Damage);
			heroModel[aData.TargetIndex].DoDamageOriginal(aData.Damage);

			if (aData.TargetIndex == sceneModeObnerixQuestCoop.PlayerPosition)
			{
				HeroHP = heroModelHp;
			}
			if (!sceneModeObnerixQuestCoop.IsHost)
			{
				addHeroTotalDamage(aData.Damage, aData.TargetIndex);
			}

			playData.Add(ConvertAttackDataToNormal(aData));
			MonsterModel attacker = enemyModel[aData.MySelfIndex];
			PlaySE(attacker.GetBattleAttackSE(), aData.Delay + aData.SeTiming, 1, attacker.SeIndex);

			for (var j = 0; aData.effectDataList != null && j < aData.effectDataList.Length; j++ )
			{
				if( aData.effectDataList[j] == null || aData.effectDataList[j].EffectName == null )
				{
					continue;
				}
				PlayEffectSE(aData.effectDataList[j].EffectName, aData.effectDataList[j].FireTime, 1, attacker.SeIndex);
			}
		}

		// PT人数アップによって、受けるダメージが増大しないようにタイミング修正
		mStackReleaseMagni += mMiracleCombo.TotalRate;
		mMiracleCombo.OnFailed();
	}

	/// <summary>
	/// Makes a sendable copy in which model references become ModelIndex values (attacker, target,
	/// each effect target, each added-skill source and target). They stay at their defaults when
	/// the reference is null. ConvertAttackDataToNormal maps them back.
	/// </summary>
	private MonsterModelData.AttackDataForCoop ConvertAttackDataToCoop(MonsterModelData.AttackData aData)
	{
		if (aData == null)
		{
			return null;
		}
		MonsterModelData.AttackDataForCoop cData = new MonsterModelData.AttackDataForCoop();

		cData.SetAttackData(aData);
		if (aData.MySelf != null)
		{
			cData.MySelfIndex = ((MonsterModel)aData.MySelf).ModelIndex;
		}
		if (aData.Target != null)
		{
			cData.TargetIndex = ((MonsterModel)aData.Target).ModelIndex;
		}
		if (aData.data != null && aData.data.Length > 0)
		{
			cData.effectDataList = new MonsterModelData.EffectDataForCoop[aData.data.Length];
			for (int i = 0; i < aData.data.Length; i++)
			{
				if (aData.data[i] == null)
				{
					continue;
				}
				cData.effectDataList[i] = new MonsterModelData.EffectDataForCoop();
				cData.effectDataList[i].SetEffectData(aData.data[i]);
				if (aData.data[i].Target != null)
				{
					cData.effectDataList[i].TargetIndex = ((MonsterModel)aData.data[i].Target).ModelIndex;
				}
			}
		}
		if (aData.addSkillDataList != null && aData.addSkillDataList.Count > 0)
		{
			cData.addSkillDataList = new List<MonsterModelData.AddSkillDataForCoop>();
			foreach (MonsterModelData.AddSkillData addSkillData in aData.addSkillDataList)
			{
				if (addSkillData == null)
				{
					continue;
				}
				MonsterModelData.AddSkillDataForCoop addSkillDataCoop = new MonsterModelData.AddSkillDataForCoop();
				addSkillDataCoop.SetAddSkillData(addSkillData);
				if (addSkillData.MySelf != null)
				{
					addSkillDataCoop.MySelfIndex = ((MonsterModel)addSkillData.MySelf).ModelIndex;
				}
				if (addSkillData.Target != null)
				{
					addSkillDataCoop.TargetIndex = ((MonsterModel)addSkillData.Target).ModelIndex;
				}

				cData.addSkillDataList.Add(addSkillDataCoop);
			}
		}
		return cData;
	}

	/// <summary>
	/// Rebuilds model references from the indexes by group; an index out of range leaves that
	/// reference null.
	/// </summary>
	private MonsterModelData.AttackData ConvertAttackDataToNormal(MonsterModelData.AttackDataForCoop aData)
	{
		if (aData == null)
		{
			return null;
		}
		MonsterModelData.AttackData nData = new MonsterModelData.AttackData();
		nData.SetCoopData(aData);
		if (aData.MyGroup == MonsterModelData.PartyGroup.Hero_e)
		{
			if (aData.MySelfIndex >= 0 && aData.MySelfIndex < heroModel.Length)
			{
				nData.MySelf = heroModel[aData.MySelfIndex];
			}
		}
		else if (aData.MyGroup == MonsterModelData.PartyGroup.Enemy_e)
		{
			if (aData.MySelfIndex >= 0 && aData.MySelfIndex < enemyModel.Length)
			{
				nData.MySelf = enemyModel[aData.MySelfIndex];
			}
		}

		if (aData.TargetGroup == MonsterModelData.PartyGroup.Hero_e)
		{
			if (aData.TargetIndex >= 0 && aData.TargetIndex < heroModel.Length)
			{
				nData.Target = heroModel[aData.TargetIndex];
			}
		}
		else if (aData.MyGroup == MonsterModelData.PartyGroup.Enemy_e)
		{
			if (aData.TargetIndex >= 0 && aData.TargetIndex < enemyModel.Length)
			{
				nData.Target = enemyModel[aData.TargetIndex];
			}
		}

		if (aData.effectDataList != null && aData.effectDataList.Length > 0)
		{
			nData.data = new MonsterModelData.EffectData[aData.effectDataList.Length];
			for (int i = 0; i < aData.effectDataList.Length; i++)
			{
				if (aData.effectDataList[i] == null)
				{
					continue;
				}
				nData.data[i] = new MonsterModelData.EffectData();
				nData.data[i].SetCoopData(aData.effectDataList[i]);
				if (aData.effectDataList[i].TargetGroup == MonsterModelData.PartyGroup.Hero_e)
				{
					if (aData.effectDataList[i].TargetIndex >= 0 && aData.effectDataList[i].TargetIndex < heroModel.Length)
					{
						nData.data[i].Target = heroModel[aData.effectDataList[i].TargetIndex];
					}
				}
				else if (aData.effectDataList[i].TargetGroup == MonsterModelData.PartyGroup.Enemy_e)
				{
					if (aData.effectDataList[i].TargetIndex >= 0 && aData.effectDataList[i].TargetIndex < enemyModel.Length)
					{
						nData.data[i].Target = enemyModel[aData.effectDataList[i].TargetIndex];
					}
				}
			}
		}

		if (aData.addSkillDataList != null && aData.addSkillDataList.Count > 0)
		{
			nData.addSkillDataList = new List<MonsterModelData.AddSkillData>();
			foreach (MonsterModelData.AddSkillDataForCoop addSkillDataCoop in aData.addSkillDataList)
			{
				if (addSkillDataCoop == null)
				{
					continue;
				}
				MonsterModelData.AddSkillData addSkillData = new MonsterModelData.AddSkillData();
				addSkillData.SetCoopData(addSkillDataCoop);
				if (addSkillDataCoop.MyGroup == MonsterModelData.PartyGroup.Hero_e)
				{
					if (addSkillDataCoop.MySelfIndex >= 0 && addSkillDataCoop.MySelfIndex < heroModel.Length)
					{
						addSkillData.MySelf = heroModel[addSkillDataCoop.MySelfIndex];
					}
				}
				else if (addSkillDataCoop.MyGroup == MonsterModelData.PartyGroup.Enemy_e)
				{
					if (addSkillDataCoop.MySelfIndex >= 0 && addSkillDataCoop.MySelfIndex < enemyModel.Length)
					{
						addSkillData.MySelf = enemyModel[addSkillDataCoop.MySelfIndex];
					}
				}

				if (addSkillDataCoop.TargetGroup == MonsterModelData.PartyGroup.Hero_e)
				{
					if (addSkillDataCoop.TargetIndex >= 0 && addSkillDataCoop.TargetIndex < heroModel.Length)
					{
						addSkillData.Target = heroModel[addSkillDataCoop.TargetIndex];
					}
				}
				else if (addSkillDataCoop.TargetGroup == MonsterModelData.PartyGroup.Enemy_e)
				{
					if (addSkillDataCoop.TargetIndex >= 0 && addSkillDataCoop.TargetIndex < enemyModel.Length)
					{
						addSkillData.Target = enemyModel[addSkillDataCoop.TargetIndex];
					}
				}

				nData.addSkillDataList.Add(addSkillData);
			}
		}

		return nData;
	}

    /// <summary>
    /// Per frame, each queued attack's clock advances. After its Delay, each effect fires once when
    /// its FireTime is reached: it plays, runs the damage motion and then, by attacker group,
    /// applies enemy damage with popup and treasure box hit, or the hero bar damage. An attack is
    /// dropped on the frame after all its effects have fired, because i counts only effects already
    /// used when the loop reaches them. Finished effect players are deactivated.
    /// </summary>
    protected override void PlayAttackDataList()
    {
        foreach (MonsterModelData.AttackData aData in playData)
        {
            if (null == aData || !aData.IsUse)
            {
                continue;
            }
            aData.CountTime += deltaTime;
            if (aData.Delay > aData.CountTime)
            {
                continue;
            }
            int i = 0;
            foreach (MonsterModelData.EffectData data in aData.data)
            {
                if (data.IsUse)
                {
                    i++;
                    continue;
                }
                if (data.FireTime > aData.CountTime)
                {
                    continue;
                }
                MonsterModel myself = (MonsterModel)aData.MySelf;
                MonsterModel target = (MonsterModel)data.Target;
                DoEffect(data, myself, target);
                if (data.DamageMotion)
                {
                    target.DoDamageMotion();
                }
                data.IsUse = true;
                switch (aData.MyGroup)
                {
                    case MonsterModelData.PartyGroup.Hero_e:
                        if (data.Damage != 0)
                        {
                            DoDamageEnemy(target, data.Damage, !aData.IsCancel, false);
                            PopupEnemyDamage(data.Damage, data.PreDamage, target, true);
                            PlayTreasureBoxDamage();
                            AddSkillEffect(aData, true);
                        }
                        break;
                    case MonsterModelData.PartyGroup.Enemy_e:
                        if (data.Damage != 0 || data.AddMessage != string.Empty)
                        {
                            ProcessHeroBarDamage(target, data.Damage, data.PreDamage, data.AddMessage);
                            target.DoDamage(data.Damage, !aData.IsCancel);
							AddSkillEffect(aData, true);
                        }
                        break;
                }
            }
            if (i == aData.data.Length)
            {
                aData.IsUse = false;
            }
        }
        // Attacks marked unused above are removed after the loop, since the list cannot change
        // while it is being enumerated.
        playData.RemoveAll(x => { return !x.IsUse; });
        effectCache.forEach((ep) => {
            ep.UpdateEffect();
            if (ep.IsComp && ep.enabled)
            {
                ep.NoneActive();
            }
        });
    }

    /// <summary>
    /// index is a post tag from the main scene, mapped to the local player's skill slot. The
    /// request is refused during a skill or stack performance, or when the slot has no model or
    /// skill.
    /// </summary>
    protected override bool recieveFromObnerixMainProcessSkill(int index)
    {
        skillUseSlot = GetHeroIDByPostTag(index);
        if (skillUseSlot == -1)
        {
            return false;
        }
		if (CheckSkillPerformance() || CheckStackPerformance())
		{
			return false;
		}
        if( GetMySkillModelFromIndex( skillUseSlot ) == null )
        {
			return false;
        }
        SkillData.Info skillInfo = SkillData.GetSkill( GetMySkillModelFromIndex( skillUseSlot ).SkillID);
        if (skillInfo == null)
        {
            return false;
        }
        OpenSkillConfirmDialog(skillInfo);
        return true;
    }

    protected override void recieveFromObnerixMainStockRelease( ObnerixMain.SendParam param )
    {
		// After a stock release the battle returns to Idle_e.
		base.recieveFromObnerixMainStockRelease( param );
		State = Battle.Idle_e;
    }

    /// <summary>
    /// ミノ消) 消した列数に応じて友味方のアニメーションを更新する
    /// </summary>
    protected override void PlayLineCompleteHero(int lineCount)
    {
		// Only broadcasts; DoPlayLineComplete plays the animation for each living hero.
		sceneModeObnerixQuestCoop.SendPlayLineComplete();
    }

    /// <summary>
    /// Does nothing for a dead party. With bEnableNormalAtk false it updates the miracle,
    /// aggressive and bonus combos from the local player's leader. An updated miracle or aggressive
    /// combo with a positive rate shows a combo message, and an adjust of −1 moves the returned
    /// gauge rate into mStackReleaseMagni. The bonus combo is skipped for puzzle skills.
    /// </summary>
    protected override void DoHeroAttack(ObnerixMain.SendParam param, int turn, bool bEnableNormalAtk = true)
    {
		if (!CheckPartyAliveOriginal())
		{
			return;
		}
		float stackReleaseMagni;

        if (!bEnableNormalAtk)
        {
            // 先制スキル用の処理
            {
                // 連鎖コンボ
                stackReleaseMagni = 0.0f;
                float addMgageMagni = 0;
                //◆ コンボが続くか判断(ミスならスタックの解放倍率はゼロ) ◆
                int adjust = mMiracleCombo.updateCombo(GetHeroLeader(sceneModeObnerixQuestCoop.PlayerPosition), param.count, out stackReleaseMagni, out addMgageMagni);
                if (adjust == 0)
                {
                    //◆ ゲームゲージコンボ倍率UPの更新、更新主はリーダーのみ ◆
                    if (stackReleaseMagni > 0)
                    {
                        Vector3 ptl = sceneObnerixMain.getDropMessagePos();
                        sceneObnerixMain.AddSkillComboMsg(mMiracleCombo.NowCombo, mMiracleCombo.TotalRate, ptl.x, ptl.y, 1);
                    }
                }
                else if (adjust == -1)
                {
                    mStackReleaseMagni += addMgageMagni;
                }
                // 猛攻コンボ
                addMgageMagni = 0;
                adjust = mAggressiveCombo.updateCombo(GetHeroLeader(sceneModeObnerixQuestCoop.PlayerPosition), param.count, out stackReleaseMagni, out addMgageMagni);
                if (adjust == 0)
                {
                    //◆ ゲームゲージコンボ倍率UPの更新、更新主はリーダーのみ ◆
                    if (stackReleaseMagni > 0)
                    {
                        Vector3 ptl = sceneObnerixMain.getDropMessagePos();
                        sceneObnerixMain.AddSkillComboMsg(mAggressiveCombo.NowCombo, mAggressiveCombo.TotalRate, ptl.x, ptl.y, 0);
                    }
                }
                else if (adjust == -1)
                {
                    mStackReleaseMagni += addMgageMagni;
                }
                // ObneRix BONUSコンボ
                stackReleaseMagni = 0.0f;
                if (param.usePuzzleSkill == false)
                {
                    adjust = mTetriBonusCombo.updateCombo(GetHeroLeader(sceneModeObnerixQuestCoop.PlayerPosition), param.count, out stackReleaseMagni, out addMgageMagni);
                }
                else
                {
                    adjust = -1;
                }
            }
			return;
		}

    }

    protected override void DoDamageTopOut()
    {
        // Top-out damage is computed here but applied only through the broadcast handled by
        // DoDamageTopOutRecieve.
        ulong calTopOutDamage = calcTopOutDamage();
		sceneModeObnerixQuestCoop.SendTopOutDamage( calTopOutDamage );
    }

	/// <summary>
	/// Applies top-out damage to player index, clamped to that hero's current HP. The coop gauge
	/// and the hero model drop, and for the local player the counter, gauge and HeroHP drop too; a
	/// lethal hit to the local player sets deadState to Stop_e. The local player's call also moves
	/// the miracle combo into mStackReleaseMagni, rechecks win/lose and clears the field.
	/// </summary>
	public void DoDamageTopOutRecieve( int index, ulong damage )
	{
		if( damage != 0 && index < heroModel.Length )
		{	
			if (GetPartyHp(index) <= damage)
			{
				heroHpMngCoop.SubValue(index, GetPartyHp(index));
				if (index == sceneModeObnerixQuestCoop.PlayerPosition)
				{
                    heroHpCounter.SubValue(HeroHP);
                    heroHpGuage.SubValue(HeroHP);
					deadState = Battle.Stop_e;
					HeroHP = 0;
				}
			}
			else
			{
				heroHpMngCoop.SubValue(index, damage);
				if (index == sceneModeObnerixQuestCoop.PlayerPosition)
				{
					heroHpCounter.SubValue(damage);
					heroHpGuage.SubValue(damage);
					HeroHP -= (uint)damage;
				}
			}
			heroModel[index].SubHitPoint( damage );
			heroModel[index].DoDamageMotion();
            PopupHeroDamage(damage, damage, heroModel[index]);    //演出とダメ計算分けてるからここでポップアップやっとく
			Singleton<KPIManager>.GetInstance().SumValue("totalDamageFromEnemy", (float)damage);
			if (HeroHP <= 0)
			{
				Singleton<KPIManager>.GetInstance().SetAvgAdjust(true);
			}
		}
		if (index == sceneModeObnerixQuestCoop.PlayerPosition)
		{
			// PT人数アップによって、受けるダメージが増大しないようにタイミング修正
			mStackReleaseMagni += mMiracleCombo.TotalRate;
			mMiracleCombo.OnFailed();
			SendWinLose();
			sendBattleScene(BattleSendType.FieldClear_e);
		}
	}

	/// <summary>
	/// Computes ceil(max HP × TopoutDamageRate), reduced by the summed effect values / 100 of the
	/// type-37 conditions on the local leader and the team. Max 2000 at rate 0.1 gives 200, and a
	/// reduction of 25 leaves 150; reductions that sum to 100 or more give 0.
	/// </summary>
	protected override ulong calcTopOutDamage()
	{
		// 最大HPからTopOut攻撃力を計算
		var rate = sceneObnerixMain.TopoutDamageRate;
		var dvalue = (ulong)Mathf.Ceil( (float)GetHeroTotalMaxHp() * rate );
		// スキル効果でトップアウトダメージの値を軽減する
		var topoutdamageSkill = 0.0f;
		if (GetHeroLeader(sceneModeObnerixQuestCoop.PlayerPosition).CheckCondition(37, true))
		{
			TeamCondition.Condition[] leaderCondition = GetHeroLeader(sceneModeObnerixQuestCoop.PlayerPosition).GetConditionInfo(37);
			for (int i = 0; i < leaderCondition.Length; i++)
			{
				SkillData.Info info = SkillData.GetSkill(leaderCondition[i].skillId);
				float rand1 = getSkillEffectRandom1(info, MonsterModelData.PartyGroup.Hero_e);
				topoutdamageSkill += (rand1) / 100.0f;
			}
		}

		if (heroCondition.CheckCondition(37, true))
		{
			TeamCondition.Condition[] teamCondition = heroCondition.GetConditionInfo(37);
			for (int i = 0; i < teamCondition.Length; i++)
			{
				SkillData.Info info = SkillData.GetSkill(teamCondition[i].skillId);
				float rand1 = getSkillEffectRandom1(info, MonsterModelData.PartyGroup.Hero_e);
				topoutdamageSkill += (rand1) / 100.0f;
			}
		}

		//軽減
		ulong calDamage = (ulong)(dvalue * topoutdamageSkill);
		ulong adjustDamage = calDamage >= dvalue ? 0 : dvalue - calDamage;
		return adjustDamage;
	}

	/// <summary>
	/// Fall-speed rate in percent, starting at 100. It adds 10 per stack of a leader type-62
	/// condition and the leader's type-73 power. It subtracts 20 per stack of team type 55 when
	/// that power is positive, and adds an active slow-drop puzzle skill's rate. One 62 stack and
	/// two 55 stacks give 100 + 10 − 40 = 70. A negative result becomes 1, and the lock flag is
	/// passed along.
	/// </summary>
	public override void updateObnerixMinoFallingSpeed()
	{
		float fallingRate = 100f;
		bool isLockedSkill = false;
		DRASANEX.ObnerixQuest.PuzzleSkillBase slowDropSkill = null;
		TeamCondition leader = GetHeroLeader(sceneModeObnerixQuestCoop.PlayerPosition);
		if (leader.CheckCondition(62, true))
		{
			fallingRate += 10u * leader.GetTotalCount(62);
		}
		if (leader.CheckCondition(73, true))
		{
			fallingRate += leader.GetTotalPower(73);
		}
		if (heroCondition.GetTotalPower(55) > 0f)
		{
			fallingRate -= 20u * heroCondition.GetTotalCount(55);
		}
		slowDropSkill = sceneObnerixMain.getPuzzleSkillManager().GetTurnBasedSkillbyType(SkillData.SkillType.SlowDrop_e);
		if (slowDropSkill != null && !slowDropSkill.IsDone)
		{
			DRASANEX.ObnerixQuest.IFallSpeedSkill fallSpeedSkill = slowDropSkill as DRASANEX.ObnerixQuest.IFallSpeedSkill;
			if (fallSpeedSkill != null)
			{
				fallingRate += fallSpeedSkill.GetFallSpeedRate();
			}
		}
		if (sceneObnerixMain.getPuzzleSkillManager().IsLockedSkill)
		{
			isLockedSkill = true;
		}
		if (fallingRate < 0f)
		{
			fallingRate = 1f;
		}
		sceneObnerixMain.setFallingSpeedRate((int)fallingRate, isLockedSkill);
	}

	/// <summary>
	/// The line-clear animation plays only for a living hero.
	/// </summary>
	public void DoPlayLineComplete(int index)
	{
		if (CheckHeroAliveOriginalFromIndex(index))
		{
			heroModel[index].DoLineCompleteAnim();
		}
	}

	/// <summary>
	/// A hero death only returns the battle state to Idle_e here.
	/// </summary>
	public override void ChangeHeroDie()
	{
		state = Battle.Idle_e;
	}

	/// <summary>
	/// Victory staging: living non-friend heroes play their win motion, the Clear UI and three
	/// confetti effects play at one point, and the alert mask fades before the state becomes
	/// Quest_Clear_e.
	/// </summary>
	public override void ChangeQuestClear()
	{
		QuestClearReposition();
		PlayCameraAnim(4);
		PlayModelsAnim(4);
		foreach (MonsterModel model in heroModel)
		{
			if (model.IsFriend() || !model.IsAliveOriginal())
			{
				continue;
			}
			model.ChangeWin(true);
		}
		clearUI = SceneBase._guiMng.InstantiateUI("Clear", nguiABase.transform);
		LoadEffect(COMMON_EFFECT_PATH, CONFETTI4_NAME);
		LoadEffect(COMMON_EFFECT_PATH, CONFETTI5_NAME);
		LoadEffect(COMMON_EFFECT_PATH, CONFETTI6_NAME);
		Vector3 confettiPos = new Vector3(0f, 100f, -20f);
		PlayEffect(COMMON_EFFECT_PATH, CONFETTI4_NAME, nguiABase, confettiPos, 8, false);
		PlayEffect(COMMON_EFFECT_PATH, CONFETTI5_NAME, nguiABase, confettiPos, 8, false);
		PlayEffect(COMMON_EFFECT_PATH, CONFETTI6_NAME, nguiABase, confettiPos, 8, false);
		alertMask.SetRenderQueue(3000);
		alertMask.setFade(0f, 0.5f, 0.5f, new Vector3(0f, -144f, 0f), new Vector2(640f, 672f));
		State = Battle.Quest_Clear_e;
	}

	/// <summary>
	/// Counts each hero's invincible turns down and refreshes its name tag: Revival_e while turns
	/// remain, otherwise from the player's status (0 for normal, waiting to continue, or watching).
	/// Then the turn end is reported, the host resyncs HP, balloons show while enemies live, the
	/// enemy skill scan resets, and the main scene is unpaused only while both the local hero and
	/// an enemy live. A preemptive turn saves and returns to Idle_e; any other runs the base turn
	/// end.
	/// </summary>
	protected override void ProcessTurnEnd()
	{
		for (int i = 0; i < heroModel.Length; i++)
		{
			if (heroModel[i].IsInvincibleTurnCount > 0)
			{
				heroModel[i].IsInvincibleTurnCount -= 1;
			}
			if (heroModel[i].IsInvincibleTurnCount > 0)
			{
				SetName(i, NameType.Revival_e);
				continue;
			}
			ModeObnerixQuestCoop.CoopPartyInfo coopInfo = sceneModeObnerixQuestCoop.GetCoopPartyInfoFromIndex(i);
			if ((int)coopInfo.playerStatus == 0)
			{
				SetName(i, NameType.Normal_e);
			}
			else if (coopInfo.playerStatus == ModeObnerixQuestCoop.CoopPartyInfo.PlayerStatus.WaitContinue_e)
			{
				SetName(i, NameType.Die_e);
			}
			else if (coopInfo.playerStatus == ModeObnerixQuestCoop.CoopPartyInfo.PlayerStatus.Watch_e)
			{
				SetName(i, NameType.ImpossibleContinue_e);
			}
		}
		sceneModeObnerixQuestCoop.SetTurnEnd();
		SendAsyncHostData();
		if (CheckEnemyAliveOriginal())
		{
			SetSkillBalloonVisible(true);
		}
		skillEnemyUseSlot = 0;
		mEnemySkillUseModels.Clear();
		if (CheckHeroAliveOriginal() && CheckEnemyAliveOriginal())
		{
			((ObnerixMainCoop)sceneObnerixMain).AsyncUnPause();
		}
		else
		{
			((ObnerixMainCoop)sceneObnerixMain).AsyncPause();
		}
		if (sceneModeObnerixQuestCoop.IsPreemptiveSkill)
		{
			SaveWinLose();
			State = Battle.Idle_e;
			sendBattleScene(BattleSendType.AttackEnd_e);
			FadeInHideEnemyBalloon();
		}
		else
		{
			base.ProcessTurnEnd();
		}
	}

	public override void changeHeroRevival()
	{
		base.changeHeroRevival();
		// Also puts the local hero into its pre-recovery state when PlayerPosition is valid.
		if (sceneModeObnerixQuestCoop.PlayerPosition < heroModel.Length)
		{
			heroModel[sceneModeObnerixQuestCoop.PlayerPosition].SetStateRecorveryBefore();
		}
	}

	/// <summary>
	/// Hides the enemy balloons and waits in HeroRevivalWait_e.
	/// </summary>
	protected override void InitHeroRevival()
	{
		HideEnemyBalloon();
		State = Battle.HeroRevivalWait_e;
	}

	/// <summary>
	/// The local player continues. The revival is sent, all three combos and the stack multiplier
	/// are reset, and the enemy skill is cancelled. Clears are sent for disadvantage conditions
	/// that are puzzle skills. Icons and balloons are redrawn, and the battle returns to Idle_e
	/// with the default camera and model animations.
	/// </summary>
	public override void RevivalHeroContinue()
	{
		sceneModeObnerixQuestCoop.SendRevival();
		mMiracleCombo.OnFailed();
		mAggressiveCombo.OnFailed();
		mTetriBonusCombo.OnFailed();
		mStackReleaseMagni = 0f;
		DoEnemySkillCancel();
		int[] disadvantageList = heroCondition.GetDisadvantage();
		foreach (int skillId in disadvantageList)
		{
			if (CheckPazzleSkillId(skillId))
			{
				sendBattleScene(BattleSendType.ClearDebufSkill_e, 0, skillId, 0f);
			}
		}
		buffParent.SetHeroIconByBattle(heroCondition);
		buffParent.SetEnemyIconByBattle(enemyCondition);
		ShowEnemyBalloon();
		PlayCameraAnim(1);
		PlayModelsAnim(1);
		State = Battle.Idle_e;
	}

	/// <summary>
	/// Revives player index on this client. The model is revived, the coop gauge is raised by the
	/// revived HP, the balloon comes back if it holds a skill, and the local counter, gauge and
	/// HeroHP are refilled when the player is ours; a watching client gets its pause button back.
	/// One invincible turn is granted, or two when no enemy is alive, and ProcessTurnEnd counts
	/// them down.
	/// </summary>
	public void RevivalHeroContinueRecieve(int index)
	{
		if (index >= heroModel.Length)
		{
			return;
		}
		MonsterModel model = heroModel[index];
		model.Revival(false);
		model.ClearAttackData();
		heroHpMngCoop.AddValue(index, GetPartyHp(index));
		model.ChangeWinOneTime(false);
		SetSkillBalloonVisible(index, true);
		if (index == sceneModeObnerixQuestCoop.PlayerPosition)
		{
			heroHpCounter.Revival();
			heroHpGuage.Revival();
			HeroHP = GetHeroTotalMaxHp();
		}
		else if (sceneModeObnerixQuestCoop.IsWatchMode)
		{
			sceneObnerixMain.PauseButtonSetVisible(true);
		}
		model.IsInvincibleTurnCount = 1;
		if (!CheckEnemyAliveOriginal())
		{
			model.IsInvincibleTurnCount += 1;
		}
	}

	/// <summary>
	/// Returns the slot in the local player's skill models whose PostTag equals tag; −1 when it is
	/// not found or there are no models.
	/// </summary>
	protected override int GetHeroIDByPostTag(int tag)
	{
		MonsterModel[] skillModels = GetMySkillModels();
		if (skillModels == null)
		{
			return -1;
		}
		for (int i = 0; i < skillModels.Length; i++)
		{
			if ((int)skillModels[i].PostTag == tag)
			{
				return i;
			}
		}
		return -1;
	}

	public override SkillData.Info GetHeroSkillDataInfo(int id)
	{
		int slot = GetHeroIDByPostTag(id);
		if (slot == -1)
		{
			return null;
		}
		MonsterModel model = GetMySkillModelFromIndex(slot);
		if (model == null)
		{
			return null;
		}
		return SkillData.GetSkill(model.SkillID);
	}

	/// <summary>
	/// Reads StackTableCoop at the player's stack count; 0 with no party info or a count of 0 or
	/// less, and larger counts clamp to the end of the table.
	/// </summary>
	protected override float GetLineMagniForStackTable(int line, int index)
	{
		ModeObnerixQuestCoop.CoopPartyInfo coopInfo = sceneModeObnerixQuestCoop.GetCoopPartyInfoFromIndex(index);
		if (coopInfo == null)
		{
			return 0f;
		}
		int stackCount = coopInfo.stackCount;
		if (stackCount <= 0)
		{
			return 0f;
		}
		int tableIndex = Mathf.Min(stackCount - 1, StackTableCoop.Length - 1);
		return StackTableCoop[tableIndex];
	}

	/// <summary>
	/// The enemy AI lottery uses the shared RandomSeed, so clients draw the same result.
	/// </summary>
	protected override bool testEnemySkillConditions(MonsterModel model, QuestMonsterData.Monster questMonsterData)
	{
		string aiActId = model.AiActId;
		return model.LotteryAiCoop(aiActId, sceneModeObnerixQuestCoop.RandomSeed);
	}

	/// <summary>
	/// Refuses when the model or skill is missing, for leader skills, when a condition rank blocks
	/// the target group, or when either side is down. It also refuses when the model is not ready
	/// (enemies use EnableSkillTimeEnemy for the time check), for skills disabled for coop enemies,
	/// and for type 14 when CheckRecoveryMaxHp is false. The remaining refusals are type 17 when
	/// CheckUseAttackDelay is false, types 84–86, and a bound model.
	/// </summary>
	protected override bool checkEnemySkillStart(MonsterModelData.PartyGroup Group, MonsterModel model, bool checkSkillTime = true, SkillData.Info checkSkillInfo = null)
	{
		if (model == null)
		{
			return false;
		}
		SkillData.Info info = checkSkillInfo;
		if (info == null)
		{
			info = SkillData.GetSkill(model.SkillID);
		}
		if (info == null || SkillData.CheckLearderSkill(info) || CheckConditionTypeRank(info, CreateSkillTargetGroup(Group, info.target)))
		{
			return false;
		}
		bool useSkillTime;
		if (Group == MonsterModelData.PartyGroup.Enemy_e)
		{
			useSkillTime = EnableSkillTimeEnemy();
		}
		else
		{
			useSkillTime = checkSkillTime;
		}
		if (!CheckPartyAliveOriginal() || !CheckEnemyAliveOriginal() || !model.IsUseSkill(useSkillTime))
		{
			return false;
		}
		if (!CheckBanEnemySkill(info))
		{
			return false;
		}
		if (info.effectType1 == 14 && !CheckRecoveryMaxHp(Group, model, info))
		{
			return false;
		}
		if (info.effectType1 == 17 && !CheckUseAttackDelay())
		{
			return false;
		}
		if (info.effectType1 == 84 || info.effectType1 == 85 || info.effectType1 == 86)
		{
			return false;
		}
		if (IsBindSkill(Group, model))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// The beginner auto skill does not run in coop.
	/// </summary>
	protected override void UseBeginnerAutoSkill()
	{
	}

	/// <summary>
	/// Coop damage popups ignore addMessage.
	/// </summary>
	public override void PopupHeroDamage(ulong damage, ulong preDamage, MonsterModel model, string addMessage = "")
	{
		plMng.PopupDamage(damage, preDamage, model, string.Empty, true);
	}

	public override void PopupHeroRecovery(ulong recovery, MonsterModel model = null)
	{
		plMng.PopupRecovery(recovery, model, string.Empty, true);
	}

	/// <summary>
	/// Heroes qualify while any hero has HP below twice its max, matching the 2× cap in
	/// DoSkillRecoveryHeroRecieve. An enemy qualifies while below its max, and Other_e returns
	/// true.
	/// </summary>
	protected override bool CheckRecoveryMaxHp(MonsterModelData.PartyGroup group, MonsterModel model, SkillData.Info info = null)
	{
		bool ret = false;
		switch (group)
		{
			case MonsterModelData.PartyGroup.Hero_e:
				for (int i = 0; i < heroModel.Length; i++)
				{
					if (GetPartyHp(i) < GetPartyMaxHp(i) * 2)
					{
						ret = true;
						break;
					}
				}
				break;
			case MonsterModelData.PartyGroup.Enemy_e:
				if (model != null && model.OriginalHP < model.MaxHP)
				{
					ret = true;
				}
				break;
			case MonsterModelData.PartyGroup.Other_e:
				ret = true;
				break;
		}
		return ret;
	}

	/// <summary>
	/// Heals each living hero separately, using that hero's own max HP for percent heals.
	/// </summary>
	protected override void DoSkillRecovery(SkillData.Info info)
	{
		switch (getSkillTargetRecovery())
		{
			case MonsterModelData.PartyGroup.Hero_e:
				for (int i = 0; i < heroModel.Length; i++)
				{
					if (GetPartyHp(i) <= 0)
					{
						continue;
					}
					DoSkillRecoveryHero(info, i);
				}
				break;
			case MonsterModelData.PartyGroup.Enemy_e:
				DoSkillRecoveryEnemy(info);
				break;
		}
	}

	/// <summary>
	/// effectParam1_2 of 6 heals the value flat, and 15 heals that percent of max HP (20 on 1000
	/// gives 200); any other value heals 0.
	/// </summary>
	protected void DoSkillRecoveryHero(SkillData.Info info, int index)
	{
		ulong recovery = 0;
		float rand1 = getSkillEffectRandom1(info, MonsterModelData.PartyGroup.Hero_e);
		if (info.effectParam1_2 == 6)
		{
			recovery = (ulong)rand1;
		}
		else if (info.effectParam1_2 == 15)
		{
			recovery = (ulong)Mathf.Ceil(GetPartyMaxHp(index) * rand1 / 100.0f);
		}
		DoSkillRecoveryHero(recovery, index);
	}

	protected void DoSkillRecoveryHero(ulong recovery, int index)
	{
		DoSkillRecoveryHero(recovery, Vector3.zero, Vector3.zero, index);
	}

	protected void DoSkillRecoveryHero(ulong recovery, Vector3 from, Vector3 to, int index)
	{
		// Every hero heal ends in this broadcast and is applied on each client in
		// DoSkillRecoveryHeroRecieve.
		sceneModeObnerixQuestCoop.SendSkillRecoveryHero(recovery, index);
	}

	/// <summary>
	/// Caps HP at twice max: with max 1000, HP 1900 and a heal of 300, only 100 is applied, and
	/// nothing happens at or above the cap. The model, coop gauge and popup rise together, and for
	/// the local player so do HeroHP, the counter and the gauge.
	/// </summary>
	public void DoSkillRecoveryHeroRecieve(ulong recovery, int index)
	{
		if (index >= heroModel.Length)
		{
			return;
		}
		ulong hpLimit = (ulong)GetPartyMaxHp(index) * 2;
		if (GetPartyHp(index) >= hpLimit)
		{
			return;
		}
		ulong adjustRecovery = GetPartyHp(index) + recovery >= hpLimit ? hpLimit - GetPartyHp(index) : recovery;
		heroModel[index].DoRecovery(adjustRecovery, true);
		heroHpMngCoop.AddValue(index, adjustRecovery);
		PopupHeroRecovery(adjustRecovery, heroModel[index]);
		if (index == sceneModeObnerixQuestCoop.PlayerPosition)
		{
			HeroHP += (uint)adjustRecovery;
			if (heroHpCounter != null)
			{
				heroHpCounter.AddValue(adjustRecovery, true);
			}
			if (heroHpGuage != null)
			{
				heroHpGuage.AddValue(adjustRecovery);
			}
		}
	}

    /// <summary>
    /// 列消し時に使用した属性を見てプレイヤーの回復量を決定する（スキル回復量アップが使用可能の場合）
    /// </summary>
    protected override void HealMinoDrop(ObnerixBase.BlockType minoType)
    {
        // Maps the cleared block colour to a leader condition type; a colour not listed leaves
        // type 0.
        int type = 0;
        switch (minoType)
        {
            case ObnerixBase.BlockType.Red_e:
                type = 40;
                break;
            case ObnerixBase.BlockType.Yellow_e:
                type = 38;
                break;
            case ObnerixBase.BlockType.Green_e:
                type = 41;
                break;
            case ObnerixBase.BlockType.Blue_e:
                type = 43;
                break;
            case ObnerixBase.BlockType.Orange_e:
                type = 39;
                break;
            case ObnerixBase.BlockType.Purple_e:
                type = 42;
                break;
        }
        

        // The local player is healed by the sum of every matching condition's power, as one flat
        // heal.
        if (GetHeroLeader(sceneModeObnerixQuestCoop.PlayerPosition).CheckCondition(type, true))
        {
            float rate = 0.0f;
            var m = GetHeroLeader(sceneModeObnerixQuestCoop.PlayerPosition).GetConditionInfo(type);
            for (var i = 0; i < m.Length; i++)
            {
                rate += m[i].power;
            }
            this.DoSkillRecoveryHero((ulong)rate, sceneModeObnerixQuestCoop.PlayerPosition);
        }
    }

    /// <summary>
    /// PTの回復を陣営全体に送信
    /// </summary>
    protected override void DoRecoveryEnemyBoth(MonsterModel model, ulong recovery)
    {
        if (null == model)
        {
            return;
        }
		// Enemy heals are broadcast and applied in DoSkillRecoveryEnemyRecieve.
		sceneModeObnerixQuestCoop.SendSkillRecoveryEnemy( recovery, model.ModelIndex );
    }
    public void DoSkillRecoveryEnemyRecieve(ulong recovery, int index)
    {
        if( enemyModel.Length <= index )
		{
			return;
		}
		MonsterModel model = enemyModel[index];
        DoRecoveryEnemy(model, recovery);
        PopupEnemyRecovery(recovery, model, true);
    }


	/// <summary>
	/// Enemy skill damage to heroes, computed per living hero with its own defence and leader, then
	/// run through the survival chain and invincibility, broadcast, and fed to the reactive skills.
	/// With a tank, every pass hits the tank and the sum goes out once on the last index.
	/// </summary>
	protected override void DoSkillDamageHero(SkillData.Info info, MonsterModel model)
	{
		int tankPlayerIndex = GetTankPlayer();
		ulong damageTotal = 0;
		for( int i = 0; i < heroModel.Length; i ++ )
		{
			int target = i;
			if( tankPlayerIndex >= 0 )
			{
				target = tankPlayerIndex;
			}
			if( CheckHeroAliveOriginalFromIndex( target ) == false )
			{
				continue;
			}
			float rand1 = getSkillEffectRandom1(info, MonsterModelData.PartyGroup.Enemy_e);
			addDamageMessage = string.Empty;
			heroDame.damageType = 2;
			heroDame = GetCalcSkillAttack(
                GetEnemyAttackerAttack(model.Attack),	heroModel[target].Defense, heroModel[target].Defense
                , rand1 / 100.0f, ObneRixAttr.ConvertAttrToOld((uint)info.effectParam1_4), 0, enemyCondition, enemyLeader, heroCondition, GetHeroLeader(target), heroDame, false);
			if ( tankPlayerIndex < 0 )
			{
				ulong dmg = CheckDefenseDamageSkill(heroDame.damage, target, true);
				dmg = CheckInvincibleTurn(heroModel[target], dmg);
				sceneModeObnerixQuestCoop.SendSkillDamageHero( target, dmg, dmg, true );
				CheckDamageAddSkill(dmg, target);
			}
			else
			{
				damageTotal += heroDame.damage;
				if (  ( i >= heroModel.Length - 1 ) )
				{
					ulong dmg = CheckDefenseDamageSkill(damageTotal, target, true);
					dmg = CheckInvincibleTurn(heroModel[target], dmg);
					sceneModeObnerixQuestCoop.SendSkillDamageHero(target, dmg, dmg, true);
					CheckDamageAddSkill(dmg, target);
				}
			}
		}
    }

    /// <summary>指定されたスキル情報をそのまま反映させる</summary>
    protected override void DoSkillDamageEnemy(SkillData.Info info, MonsterModel model)
    {
		DebugDamageData skillDame = new DebugDamageData();
		bool isDead = false;
        float rand1 = getSkillEffectRandom1(info, MonsterModelData.PartyGroup.Hero_e);
		for (int i = 0; i < skillTarget.Length; i++)
		{
			if (skillTarget[i] == null || !skillTarget[i].IsAliveOriginal())
			{
				continue;
			}

            skillDame = new DebugDamageData();
            skillDame.damageType = 2;
            skillDame = GetEnemyDefence(skillDame);
			skillDame = GetCalcSkillAttack( GetHeroAttackerAttack(model.Attack), skillTarget[i].Defense, skillTarget[i].Defense, rand1 / 100.0f, ObneRixAttr.ConvertAttrToOld((uint)info.effectParam1_4), skillTarget[i].Attr, heroCondition, GetHeroLeader(model.ModelIndex), enemyCondition, enemyLeader, skillDame, true );
            skillDame = AdjustEnemyDamageRate(skillDame);
			skillDame.adjust = 1;
			skillDame.damage = (ulong)Mathf.Ceil(skillDame.damage * skillDame.adjust * (float)GutsMagni);
			if (isDebug && SceneBase._config.isShowConsole == true)
			{
				skillDame.notLDamage = (ulong)Mathf.Ceil((float)(skillDame.notLPreDamage * GutsMagni) * skillDame.adjust);
			}
			if (Debug.isDebugBuild && SceneBase._config.isShowConsole == true)
			{
				Debug.Log("調整倍率:" + skillDame.adjust + " その他補正後のダメージ:" + skillDame.damage ) ;
			}
			skillTarget[i].damageData = skillDame;
			sceneModeObnerixQuestCoop.SendSkillDamageEnemy(skillTarget[i].ModelIndex, skillDame.damage, skillDame.preDamage, true, skillUsePlayerIndex );
			if (skillTarget[i].OriginalHP == 0)
			{
				isDead = true;
			}
        }
		if( info.effectType1 == 90 )
		{
			if ( isDead == true )
			{
				DoQuickAttackDelay(info, skillUsePlayerIndex, skillUseSlot);
			}
		}

    }


    /// <summary>
    /// Fixed damage attack to each living hero, or summed onto the tank, with the same checks as
    /// DoSkillDamageHero. Effect type 41 then heals the casting enemy by the total sent.
    /// </summary>
    protected override void DoSkillConstantDamageHero(SkillData.Info info, MonsterModel model, uint attack)
    {
		int tankPlayerIndex = GetTankPlayer();
		ulong damageTotal = 0;
		for (int i = 0; i < heroModel.Length; i++)
		{
			int target = i;
			if (tankPlayerIndex >= 0)
			{
				target = tankPlayerIndex;
			}
			if (CheckHeroAliveOriginalFromIndex(target) == false)
			{
				continue;
			}

			addDamageMessage = string.Empty;
			heroDame.damageType = 3;
			heroDame.attack = attack;
			heroDame.damage = attack;
			heroDame.preDamage = heroDame.attack;
			heroDame.notLPreDamage = heroDame.attack;
			heroDame.mAttr = ObneRixAttr.ConvertAttrToOld((uint)info.effectParam1_4);
			heroDame.oAttr = 0;
			heroDame.attrMagni = GetAttrMagni(heroDame.mAttr, heroDame.oAttr);
			if ( tankPlayerIndex < 0 )
			{
				ulong dmg = CheckDefenseDamageSkill(heroDame.damage, target, true);
				dmg = CheckInvincibleTurn(heroModel[target], dmg);
				damageTotal += dmg;
				sceneModeObnerixQuestCoop.SendSkillDamageHero(target, dmg, dmg, true);
				CheckDamageAddSkill(dmg, target);
			}
			else
			{
				damageTotal += heroDame.damage;
				if (i >= heroModel.Length - 1)
				{
					ulong dmg = CheckDefenseDamageSkill(damageTotal, target, true);
					dmg = CheckInvincibleTurn(heroModel[target], dmg);
					damageTotal = dmg;
					sceneModeObnerixQuestCoop.SendSkillDamageHero(target, dmg, dmg, true);
					CheckDamageAddSkill(dmg, target);
				}
			}
		}
		if( info.effectType1 == 41 && damageTotal > 0 )
		{
			DoSkillRecoveryEnemy( model, damageTotal );
		}
	}

    /// <summary>指定されたスキル情報をそのまま反映させる</summary>
    protected override void DoSkillConstantDamageEnemy(SkillData.Info info, MonsterModel model, uint attack, bool waitFlag = true)
    {
        ulong adjustDamage = 0;
		DebugDamageData skillDame = new DebugDamageData();
		bool isDead = false;
		for (int i = 0; i < skillTarget.Length; i++)
		{
			if (skillTarget[i] == null || !skillTarget[i].IsAliveOriginal())
			{
				continue;
			}

            skillDame = new DebugDamageData();
            skillDame.damageType = 3;
            skillDame.attack = attack;
			skillDame.preDamage = skillDame.attack;
			skillDame.notLPreDamage = skillDame.attack;
			skillDame.mAttr = ObneRixAttr.ConvertAttrToOld((uint)info.effectParam1_4);
			skillDame.oAttr = skillTarget[i].Attr;
			skillDame.attrMagni = GetAttrMagni(skillDame.mAttr, skillDame.oAttr);
			skillDame.damage = (ulong)Mathf.Ceil(skillDame.preDamage * skillDame.attrMagni);

			if (isDebug && SceneBase._config.isShowConsole == true)
			{
				skillDame.notLDamage = (ulong)Mathf.Ceil(skillDame.notLPreDamage * skillDame.attrMagni);
			}
			if (Debug.isDebugBuild && SceneBase._config.isShowConsole == true)
			{
                Debug.Log( "属性倍率:" + skillDame.attrMagni + " その他補正後のダメージ:" + skillDame.damage ) ;
			}

            skillDame = AdjustEnemyDamageRate(skillDame);
            skillTarget[i].damageData = skillDame;
            adjustDamage = skillTarget[i].OriginalHP <= skillDame.damage ? skillTarget[i].OriginalHP : skillDame.damage;
			sceneModeObnerixQuestCoop.SendSkillDamageEnemy(skillTarget[i].ModelIndex, skillDame.damage, skillDame.preDamage, waitFlag, skillUsePlayerIndex);
			if (info.effectType1 == 41 && adjustDamage > 0)
			{
                for (int j = 0; j < heroModel.Length; j++)
                {
                    if (GetPartyHp(j) <= 0)
			        {
				        continue;
			        }
			        DoSkillRecoveryHero(skillDame.damage, j);
                }
            }
			if ( skillTarget[i].OriginalHP == 0 )
			{
				isDead = true;
			}

        }
		if ( info.effectType1 == 93 )
        {
			if ( isDead == true )
			{
				DoQuickAttackDelay(info, skillUsePlayerIndex, skillUseSlot);
			}

        }
    }

	/// <summary>
	/// Damage computed with 0 defence and empty hero conditions; otherwise the same as
	/// DoSkillDamageHero, including the tank sum.
	/// </summary>
	protected override void DoSkillDamageAPKHero(SkillData.Info info, MonsterModel model)
	{
		int tankPlayerIndex = GetTankPlayer();
		ulong damageTotal = 0;
		for (int i = 0; i < heroModel.Length; i++)
		{
			int target = i;
			if (tankPlayerIndex >= 0)
			{
				target = tankPlayerIndex;
			}
			if (CheckHeroAliveOriginalFromIndex(target) == false)
			{
				continue;
			}
			float rand1 = getSkillEffectRandom1(info, MonsterModelData.PartyGroup.Enemy_e);
			addDamageMessage = string.Empty;
			heroDame.damageType = 2;
			heroDame = GetCalcSkillAttack(GetEnemyAttackerAttack(model.Attack), 0, 0, rand1 / 100.0f, ObneRixAttr.ConvertAttrToOld((uint)info.effectParam1_4), 0, enemyCondition, enemyLeader, emptyCondition, emptyCondition, heroDame, false);
			if (tankPlayerIndex < 0)
			{
				ulong dmg = CheckDefenseDamageSkill(heroDame.damage, target, true);
				dmg = CheckInvincibleTurn(heroModel[target], dmg);
				sceneModeObnerixQuestCoop.SendSkillDamageHero(target, dmg, dmg, true);
				CheckDamageAddSkill(dmg, target);
			}
			else
			{
				damageTotal += heroDame.damage;
				if ((i >= heroModel.Length - 1))
				{
					ulong dmg = CheckDefenseDamageSkill(damageTotal, target, true);
					dmg = CheckInvincibleTurn(heroModel[target], dmg);
					sceneModeObnerixQuestCoop.SendSkillDamageHero(target, dmg, dmg, true);
					CheckDamageAddSkill(dmg, target);
				}
			}
		}
	}

	/// <summary>指定されたスキル情報をそのまま反映させる</summary>
	protected override void DoSkillDamageAPKEnemy(SkillData.Info info, MonsterModel model)
	{
		float rand1 = getSkillEffectRandom1(info, MonsterModelData.PartyGroup.Hero_e);
		ulong skillDamage;
		DebugDamageData skillDame = new DebugDamageData();
		for (int i = 0; i < skillTarget.Length; i++)
		{
			if (skillTarget[i] == null || !skillTarget[i].IsAliveOriginal())
			{
				continue;
			}

			skillDame = new DebugDamageData();
			skillDame.damageType = 2;
			skillDame = GetCalcSkillAttack(GetHeroAttackerAttack(model.Attack), 0, 0, rand1 / 100.0f, ObneRixAttr.ConvertAttrToOld((uint)info.effectParam1_4), skillTarget[i].Attr, heroCondition, GetHeroLeader(model.ModelIndex), emptyCondition, emptyCondition, skillDame, true);
			skillDame = AdjustEnemyDamageRate(skillDame);
			skillDame.adjust = 1;
			skillDamage = skillDame.preDamage;
            skillDamage = (ulong)Mathf.Ceil(skillDamage * skillDame.adjust * (float)GutsMagni);
			skillDame.damage = (ulong)Mathf.Ceil(skillDame.damage * skillDame.adjust * (float)GutsMagni);
			skillTarget[i].damageData = skillDame;
			sceneModeObnerixQuestCoop.SendSkillDamageEnemy(skillTarget[i].ModelIndex, skillDame.damage, skillDame.preDamage, false, skillUsePlayerIndex);
		}
	}


	/// <summary>
	/// Damage is attack percent of each hero's current HP, rounded up: 30 on 1000 HP gives 300.
	/// </summary>
	protected override void DoSkillRateDamageHero(SkillData.Info info, MonsterModel model, float attack)
	{
		int tankPlayerIndex = GetTankPlayer();
		ulong damageTotal = 0;
		for (int i = 0; i < heroModel.Length; i++)
		{
			int target = i;
			if (tankPlayerIndex >= 0)
			{
				target = tankPlayerIndex;
			}
			if (CheckHeroAliveOriginalFromIndex(target) == false)
			{
				continue;
			}
			addDamageMessage = string.Empty;
			heroDame.damageType = 4;
			heroDame.attack = (uint)attack;
			heroDame.preDamage = (ulong)Mathf.Ceil(GetPartyHp(target) * attack / 100.0f);
			heroDame.damage = heroDame.preDamage;
			heroDame.notLPreDamage = heroDame.preDamage;
			heroDame.mAttr = ObneRixAttr.ConvertAttrToOld((uint)info.effectParam1_4);
			heroDame.oAttr = 0;
			heroDame.attrMagni = GetAttrMagni(heroDame.mAttr, heroDame.oAttr);
			if ( tankPlayerIndex < 0 )
			{
				ulong dmg = CheckDefenseDamageSkill(heroDame.damage, target, true);
				dmg = CheckInvincibleTurn(heroModel[target], dmg);
				damageTotal += dmg;
				sceneModeObnerixQuestCoop.SendSkillDamageHero( target, dmg, dmg, true );
				CheckDamageAddSkill(dmg, target);
			}
			else
			{
				damageTotal += heroDame.damage;
				if ( ( i >= heroModel.Length - 1 ) )
				{
					ulong dmg = CheckDefenseDamageSkill(damageTotal, target, true);
					dmg = CheckInvincibleTurn(heroModel[target], dmg);
					damageTotal = dmg;
					sceneModeObnerixQuestCoop.SendSkillDamageHero(target, dmg, dmg, true);
					CheckDamageAddSkill(dmg, target);
				}
			}
		}
    }

    /// <summary>指定されたスキル情報をそのまま反映させる</summary>
    protected override void DoSkillRateDamageEnemy(SkillData.Info info, MonsterModel model, float attack, bool waitFlag = true)
    {
		DebugDamageData skillDame = new DebugDamageData();
		for (int i = 0; i < skillTarget.Length; i++)
		{
			if (skillTarget[i] == null || !skillTarget[i].IsAliveOriginal())
			{
				continue;
			}

            skillDame = new DebugDamageData();
            skillDame.damageType = 4;
            skillDame.attack = (uint)attack;
            skillDame.preDamage = (ulong)Mathf.Ceil(skillTarget[i].OriginalHP * attack / 100.0f);
			skillDame.notLPreDamage = skillDame.preDamage;
			skillDame.mAttr = ObneRixAttr.ConvertAttrToOld((uint)info.effectParam1_4);
			skillDame.oAttr = skillTarget[i].Attr;
			skillDame.attrMagni = GetAttrMagni(skillDame.mAttr, skillDame.oAttr);
			skillDame.damage = skillDame.preDamage;
            skillDame = AdjustEnemyDamageRate(skillDame);
            skillTarget[i].damageData = skillDame;

			// SkillDamageEnemy 内で enemyHpMngの更新をかける
			sceneModeObnerixQuestCoop.SendSkillDamageEnemy(skillTarget[i].ModelIndex, skillDame.damage, skillDame.preDamage, false, skillUsePlayerIndex);
        }
    }

	/// <summary>
	/// Damage is clamped to current HP and a result of 0 is ignored. With isMotion both the synced
	/// HP and the animated damage apply; otherwise only SubHitPoint runs. The bar damage uses the
	/// unclamped value and the damage total the clamped one.
	/// </summary>
	public void DoSkillDamageHeroRecieve(int index, ulong damage, ulong preDamage, bool isMotion)
    {
		if( index >= heroModel.Length )
		{
			return;
		}
		ulong adjustDamage = damage > GetPartyHp(index) ? GetPartyHp(index) : damage;
		if (adjustDamage <= 0)
		{
			return;
		}
		if( isMotion == true )
		{
            heroModel[index].DoDamageOriginal(adjustDamage);
            heroModel[index].DoDamage(adjustDamage, true);
		}
		else
		{
			heroModel[index].SubHitPoint(adjustDamage);	
		}
		if (index == sceneModeObnerixQuestCoop.PlayerPosition)
		{
			HeroHP -= (uint)adjustDamage;
		}
		ProcessHeroBarDamage(heroModel[index], damage, preDamage, string.Empty);
		addHeroTotalDamage(adjustDamage, index);
    }
	/// <summary>
	/// Applies hero skill damage to an enemy and credits skillUserIndex's attack gauge when it is 0
	/// or more; reflections and slip damage pass −1.
	/// </summary>
	public void DoSkillDamageEnemyRecieve(int index, ulong damage, ulong preDamage, bool waitFlag, int skillUserIndex)
    {
		if( index >= enemyModel.Length )
		{
			return;
		}
		DoDamageEnemy( enemyModel[index], damage, true, true );
		PopupEnemyDamage(damage, preDamage, enemyModel[index], waitFlag);
		PlayTreasureBoxDamage();
		if (skillUserIndex >= 0)
		{
            heroHpMngCoop.AddAttackValue(skillUserIndex, damage);
        }
	}

	public void DoDamageEnemyOriginalRecieve(int index, ulong damage)
	{
		if (index >= enemyModel.Length)
		{
			return;
		}
		DoDamageEnemyOriginal(enemyModel[index], damage);
	}

	/// <summary>
	/// Broadcasts a skill-time change for the using player's slot of effectParam1_1 × −0.01 (30
	/// gives −0.3). It is sent as a max-rate change for effectParam1_2 of 10–15 when the value is
	/// not negative, and as a constant change otherwise. The frames then refresh their icons.
	/// </summary>
	protected void DoQuickAttackDelay(SkillData.Info info, int playerIndex, int modelIndex)
	{
		switch (info.effectParam1_2)
		{
			case 10:
			case 11:
			case 12:
			case 13:
			case 14:
			case 15:
				if ( info.effectParam1_1 >= 0 )
				{
                    sceneModeObnerixQuestCoop.SendSkillDelayRateMax(info.effectParam1_1 * ( -0.010f ), playerIndex, modelIndex);
				}
				break;
			default:
                sceneModeObnerixQuestCoop.SendSkillDelayConst(info.effectParam1_1 * (-0.010f), playerIndex, modelIndex);
                break;
		}

		foreach (MonsterFrameBattle frame in monsterFrame)
		{
			frame.SkillIconSwitching();
		}
	}

    /// <summary>
    /// Only the owning player applies the change, to its own skill model.
    /// </summary>
    public void SkillDelayRateMaxRecieve( float delay , int playerIndex, int modelIndex)
    {
		if( playerIndex != sceneModeObnerixQuestCoop.PlayerPosition)
		{
			return;
		}
		MonsterModel model = GetSkillModelFromIndex( playerIndex, modelIndex );
		if ( model == null )
		{
			return;
		}
        model.DoSkillDelayRateMax(delay);
		foreach (MonsterFrameBattle frame in monsterFrame)
		{
			if( frame == null )
			{
				continue;
			}
			frame.SkillIconSwitching();
		}
    }

	/// <summary>
	/// Same as SkillDelayRateMaxRecieve but applies a constant change.
	/// </summary>
	public void SkillDelayConstRecieve( float delay , int playerIndex, int modelIndex)
	{
		if( playerIndex != sceneModeObnerixQuestCoop.PlayerPosition)
		{
			return;
		}
		MonsterModel model = GetSkillModelFromIndex( playerIndex, modelIndex );
		if ( model == null )
		{
			return;
		}
		model.DoSkillDelayConst(delay);
		foreach (MonsterFrameBattle frame in monsterFrame)
		{
			if( frame == null )
			{
				continue;
			}
			frame.SkillIconSwitching();
		}
	}

    /// <summary>
    /// Validates a condition change and broadcasts it instead of applying it. It is refused when
    /// the skill has no condition type, when there is no space, or when an equal or higher rank
    /// blocks it and overlap is not allowed; puzzle skills are checked against the hero conditions.
    /// Enemy skills whose CheckTurnType is false are sent with skipUpdate outside the preemptive
    /// attack turn, or always in debug.
    /// </summary>
    protected override bool ChangeStatus(SkillData.Info info, MonsterModelData.PartyGroup group, MonsterModel useMonsterModel, bool checkCondition)
    {
		TeamCondition team = group == MonsterModelData.PartyGroup.Hero_e ? heroCondition : enemyCondition;
		int convertType = ConvertSkillTypeToCondition(info);
        if( convertType == -1 )
        {
            return false;
        }
		if (SkillData.CheckPazzleSkill( info ))
		{
			team = heroCondition;
		}
		// スキルを格納するスペースがあるかチェックする
		if (!team.CheckSpace())
		{
			return false;
		}

		// 重複条件チェック
		if (checkCondition && !team.isEffectOl(info.skillId, info.effectOl) && team.CheckConditionTypeRank( info.effectOwType, info.effectOwRank ))
        {
            return false;
        }

        bool skipFlg = false;
        if (skillModel.Group == MonsterModelData.PartyGroup.Enemy_e)
        {
			if (isDebug || this.sceneModeObnerixQuest.MainTurn != ModeObnerixQuest.Turn.EnemyPreemptiveAttack_e)
			{
				if (SkillData.CheckTurnType(info) == false)
				{
					// 敵のTurn型効果を持つスキルはTurnを更新させない
					skipFlg = true;
				}
			}
		}
		bool isHero = group == MonsterModelData.PartyGroup.Hero_e;
		sceneModeObnerixQuestCoop.SendChengeStatus(isHero, info, convertType, skipFlg);
		return true;
	}

    /// <summary>
    /// Applies the condition with the coop effect value. When it is accepted, the icons and the
    /// main scene update, and the condition's useSkillSlot records skillUsePlayerIndex, which
    /// getTankIndexList reads as the owner.
    /// </summary>
    public void ChangeStatusRecieve(bool isHero, SkillData.Info info, int convertType, bool skipUpdate)
    {
		TeamCondition team = isHero == false ? enemyCondition : heroCondition;
		int type = isHero == false ? 1 : 0;
		MonsterModelData.PartyGroup group = (MonsterModelData.PartyGroup)type;
        float rand1 = getSkillEffectRandom1(info, skillModel.Group);
        int id = team.SetCondition(info.skillId, convertType, info.effectParam1_4, info.effectParam1_3, rand1, info.icon, info.effectOwType, info.effectOwRank, CheckSkillAdvantage(info), SkillData.CheckTurnType(info), skipUpdate, info.effectParam1_1, skillModel, info.effectOl);
        if( id >= 0 )
        {
            SetSkillIcon(team, group);
            sendBattleScene( BattleSendType.ChangeStatus_e, convertType, info.effectParam1_3, rand1);
			TeamCondition.Condition con = team.GetCondition(id);
			con.useSkillSlot = skillUsePlayerIndex;
        }
    }

    /// <summary>友味方が展開した場合、味方にスリップダメージを返す</summary>
    protected override void ConditionPoisonHero(bool flag)
    {
		if( !sceneModeObnerixQuestCoop.IsHost )
		{
			return;
		}
        TeamCondition.Condition[] con = null;
        con = heroCondition.GetConditionInfo(35);
        if (con != null)
        {
            foreach (TeamCondition.Condition c in con)
            {
                if (c.skipUpdate)
                {
                    continue;
                }
				for( int i = 0; i < heroModel.Length; i ++ )
				{
					ulong dmg = (ulong)c.power;
					dmg = CheckInvincibleTurn(heroModel[i], dmg);
					sceneModeObnerixQuestCoop.SendSkillDamageHero(i, dmg, dmg, true);

				}
                
            }
        }
    }

    /// <summary>敵が展開した場合、敵にスリップダメージを返す</summary>
    protected override void ConditionPoisonEnemy(bool flag)
    {
		if (!sceneModeObnerixQuestCoop.IsHost)
		{
			return;
		}
		ulong adjustDamage;
		TeamCondition.Condition[] con = null;
        con = enemyCondition.GetConditionInfo(35);
        if (con != null)
        {
            foreach (TeamCondition.Condition c in con)
            {
                if (c.skipUpdate)
                {
                    continue;
                }
                adjustDamage = AdjustEnemyDamageRate((ulong)c.power);
				for (int i = 0; i < enemyModel.Length; i ++ )
				{
					if (!enemyModel[i].IsAliveOriginal())
					{
						continue;
					}
					sceneModeObnerixQuestCoop.SendSkillDamageEnemy( i, adjustDamage, adjustDamage, flag, -1 );
				}
            }
        }
        
    }

    /// <summary>
    /// Enemy regeneration is computed on the host only; clients get 0 here and receive the heal by
    /// broadcast.
    /// </summary>
    protected override ulong ProcessRegenerationEnemy(TeamCondition.Condition[] condition)
    {
		if( !sceneModeObnerixQuestCoop.IsHost )
		{
			return 0;
		}
        return base.ProcessRegenerationEnemy(condition);
    }

    /// <summary>
    /// 回復状態計算
    /// バトル中に関係なく协力プレイ全員が回復
    /// </summary>
    protected override void ConditionRegenerationHero()
    {
		if( !sceneModeObnerixQuestCoop.IsHost )
		{
			return;
		}
		if( !CheckPartyAliveOriginal() )
		{
			return;
		}

		for (int i = 0; i < heroModel.Length; i++)
		{
			//HPが0じゃなければ回復状態
			if( GetPartyHp( i ) == 0 )
			{
				continue;
			}
			ulong damage = 0;
			TeamCondition.Condition[] con = null;
			//プレイヤー側にかかった状態を計算
			con = heroCondition.GetConditionInfo(12);
			if (con != null)
			{
                damage += ProcessRegenerationHero(con, i);
			}
			//リーダーにかかった状態を計算
			con = GetHeroLeader(i).GetConditionInfo(12);
			if (con != null)
			{
                damage += ProcessRegenerationHero(con, i);
			}
			if ( damage > 0 )
			{
				DoSkillRecoveryHero( damage, i );
			}
		}
    }
    /// <summary>
    /// Flat power for effectParam1_2 of 6 and percent of max HP for 15; skipped conditions add
    /// nothing.
    /// </summary>
    protected ulong ProcessRegenerationHero(TeamCondition.Condition[] condition, int index)
    {
        if (null == condition)
        {
            return 0;
        }
		ulong addDamage = 0;
        ulong damage = 0;
        foreach (TeamCondition.Condition c in condition)
        {
            if (c.skipUpdate)
            { // ターン経過をスキップするか
                continue;
            }
			SkillData.Info info = SkillData.GetSkill(c.skillId);
			damage = 0;
			if (info.effectParam1_2 == 6)
			{
				damage = (ulong)c.power;
			}
			else if (info.effectParam1_2 == 15)
			{
				damage = (ulong)Mathf.Ceil( GetPartyMaxHp( index ) * c.power / 100.0f );
			}
			addDamage += damage;
        }
        return addDamage;
    }

	/// <summary>
	/// Rolls per target whether the delay lands (effectRandom1 at or above the roll) and broadcasts
	/// each result.
	/// </summary>
	protected override void DoAttackDelay(SkillData.Info info)
	{
		for (int i = 0; i < skillTarget.Length; i++)
		{
			float rand = RandomGenerator.Range(1, 100);
			bool isQuickAttack = info.effectRandom1 >= rand;
			sceneModeObnerixQuestCoop.SendAddAttackDelay( isQuickAttack, skillTarget[i].ModelIndex );
		}
	}

    public void DoAttackDelayRecieve(bool result, int index)
    {
        if( index >= enemyModel.Length )
		{
			return;
		}
		if (result == true)
		{
			enemyModel[index].DoAttackDelay(1);
			ShowEnemyBalloon();
		}

		// The same projection as the balloons, 32 units lower; the clock or stopped-clock effect
		// shows there for 1.5 s.
		Vector3 point = enemyModel[index].GetRootTranslatePoint(EnemyBalloon.SkelCorrectTable[(int)enemyModel[index].SkelID - 1]);
		point = mainCamera.WorldToViewportPoint(point);
		point.x *= BattleQuest.screenSize.x;
		point.x -= BattleQuest.screenSize.x / 2;
		point.y = BattleQuest.battle_bottom_y + BattleQuest.battleField_y * point.y - 32f;
		point.z = 0;
		
		GameObject obj;
		if (result == true)
		{
			obj = SceneBase._guiMng.InstantiateUI("PuzzleSkillEffect/Clock", SceneBase._uiSysRoot.transform);
		}
		else
		{
			obj = SceneBase._guiMng.InstantiateUI("PuzzleSkillEffect/ClockStop", SceneBase._uiSysRoot.transform);
		}
		obj.transform.localPosition = point;
		GameObject.Destroy(obj, 1.5f);

    }

    /// <summary>
    /// 遅延攻撃を引く数を返す
    /// </summary>
    protected override int getAttackDelayTime()
    {
        float value = 0;
		foreach (TeamCondition team in heroLeaderList)
		{
			TeamCondition.Condition[] con = team.GetConditionInfo(1);
			for (int i = 0; i < con.Length; i++)
			{
				// The seed is reset before every roll, so within one call each roll draws the same
				// value from RandomSeed and every client counts alike.
				UnityEngine.Random.seed = sceneModeObnerixQuestCoop.RandomSeed;
				float rate = UnityEngine.Random.Range(1, 100);
				if (rate <= con[i].power)
				{
					value++;
				}
			}
		}
        return (int)value;
    }

    /// <summary>
    /// Restarts the enemy's attack countdown with delay and, when visible, shows it on that enemy's
    /// balloon.
    /// </summary>
    public void StartAttackDelayRecieve(int index, int delay, bool visible)
    {
        if (index >= enemyModel.Length)
		{
			return;
		}
		enemyModel[index].AttackCountStart(delay);
		if (visible == true)
		{
			enemyModel[index].SetAttackCountDisp();
			ShowEnemyBalloon(index);
		}
    }

    /// <summary>
    /// Halves the caster's current HP through a broadcast damage when it is above 1: 901 gives 450
    /// damage.
    /// </summary>
    protected override void DoSkillSacrifice(SkillData.Info info)
    {
		switch (this.skillModel.Group)
		{
			case MonsterModelData.PartyGroup.Hero_e:
				if (GetPartyHp(this.skillModel.ModelIndex) > 1)
				{
					ulong dmg = GetPartyHp(this.skillModel.ModelIndex) / 2;
					sceneModeObnerixQuestCoop.SendSkillDamageHero(this.skillModel.ModelIndex, dmg, dmg, false);
				}
				break;
			case MonsterModelData.PartyGroup.Enemy_e:
				if (this.skillModel.HP > 1)
				{
					ulong dmg = this.skillModel.HP / 2;
					sceneModeObnerixQuestCoop.SendSkillDamageEnemy(this.skillModel.ModelIndex, dmg, dmg, false, -1);
				}
				break;
		}      
    }

    /// <summary>スキルを使ったモデルの残りHPの割合に比例した属性や火力の攻撃をターゲットにする</summary>
    protected override void DoSkillRage(SkillData.Info info)
    {
		// スキルを利用できるキャラのHP現在値 / HP最大値 * 100 用
		float rand1 = getSkillEffectRandom1(info, skillModel.Group);
		float rand2 = rand1;
		float hpRimiderHeroRage = Mathf.Floor(Mathf.Max(0, (float)this.GetPartyHp(this.skillModel.ModelIndex) * 100f / (float)this.GetPartyMaxHp(this.skillModel.ModelIndex)));
		ulong calDamage = (ulong)Mathf.Ceil(Mathf.Min((hpRimiderHeroRage + 1000) / (hpRimiderHeroRage * hpRimiderHeroRage + 1000) * rand1, rand2));

        ulong damageRage = GetSkillAdjustAllAttack(calDamage, false);
        damageRage = AdjustEnemyDamageRate(damageRage);

        for (int i = 0; i < skillTarget.Length; i++)
        {
            if (null == skillTarget[i] || !(skillTarget[i].IsAliveOriginal()))
            {
                continue;
            }

            sceneModeObnerixQuestCoop.SendSkillDamageEnemy(skillTarget[i].ModelIndex, damageRage, damageRage, false, -1);
        }
    }

	/// <summary>
	///　生存しているなら即死ダメージチェック
	/// </summary>
	protected ulong CheckDefenseDamageSkill( ulong damage, int index, bool addDamageMessageEnable = false )
	{
		if( this.GetPartyHp( index ) > 0 )
		{
			damage = CheckToughness( damage, index );
			damage = CheckShieldAura( damage, index );
			damage = CheckSurvive( damage, addDamageMessageEnable, index );
			damage = CheckResurrection( damage, addDamageMessageEnable, index );
		}
		return damage;
	}

	/// <summary>
	/// At or below half max HP, rounded up, each leader type-45 condition cuts damage by its power
	/// percent in turn: 1000 with 30 and 20 gives 700 and then 560. The result is at least 1.
	/// </summary>
	protected ulong CheckToughness( ulong damage, int index )
	{
		float rand1 = 0;
		ulong damage2 = damage ;
		if( Math.Ceiling( this.GetPartyMaxHp( index ) * 0.5 ) >= GetPartyHp( index ) )
		{
			TeamCondition.Condition[] con2 = GetHeroLeader( index ).GetConditionInfo(45);
			for( int i = 0; i < con2.Length; i ++ )
			{
				rand1 = con2[i].power;
				damage2 = (ulong)(damage2 * (100.0f - rand1) / 100.0f);
			}
		}
		return (ulong)(damage2 > 0 ? damage2 : 1);
	}


	/// <summary>
	/// At full HP or above, each leader type-56 condition cuts damage the same way, with a minimum
	/// of 1.
	/// </summary>
	protected ulong CheckShieldAura( ulong damage, int index )
	{
		float rand1 = 0;
		ulong damage2 = damage;
		if (this.GetPartyHp(index) >= this.GetPartyMaxHp(index))
		{
			TeamCondition.Condition[] con2 = GetHeroLeader(index).GetConditionInfo(56);
			for (int i = 0; i < con2.Length; i++)
			{
				rand1 = con2[i].power;
				damage2 = (ulong)(damage2 * (100.0f - rand1) / 100.0f);
			}
		}
		return (ulong)(damage2 > 0 ? damage2 : 1);
	}

	/// <summary>
	/// When the hit would be lethal and HP is at least power percent of max, damage becomes HP − 1
	/// and a success popup is sent: HP 500 of 800 with power 50 (500 ≥ 400) turns 800 damage into
	/// 499. HP of 1 or less is left alone.
	/// </summary>
	protected ulong CheckSurvive( ulong damage, bool addDamageMessageEnable, int index )
	{
		if( GetPartyHp( index ) <= 1 )
		{
			return damage;
		}
		ulong damage2 = damage;
		if ( GetPartyHp( index ) <= damage )
		{
			TeamCondition.Condition[] con = GetHeroLeader( index ).GetConditionInfo(53);
			for ( int i = 0; i < con.Length; i ++ )
			{
				if ( GetPartyHp( index ) >= GetPartyMaxHp( index ) * con[i].power / 100 )
				{
					damage2 = GetPartyHp( index ) - 1;
					if ( addDamageMessageEnable == true )
					{
						string message = "[FF0000](" + LocalizedData.GetText( 400, con[i].skillId.ToString(), false ) + LocalizedData.GetText( 1300, "popup_success", false ) + ")";
						sceneModeObnerixQuestCoop.SendTextPopup( message );
					}
					break;
				}
			}
		}
		return damage2;
	}

	/// <summary>
	/// Same lethal check as CheckSurvive, but by chance: a roll up to power leaves 1 HP.
	/// </summary>
	protected ulong CheckResurrection( ulong damage, bool addDamageMessageEnable, int index )
	{
		if( GetPartyHp( index ) <= 1 )
		{
			return damage;
		}
		ulong damage2 = damage;
		if (GetPartyHp(index) <= damage)
		{
			TeamCondition.Condition[] con = GetHeroLeader(index).GetConditionInfo(54);
			for( int i = 0; i < con.Length; i ++ )
			{
				if( RandomGenerator.Range(1, 100) <= con[i].power )
				{
					damage2 = GetPartyHp(index) - 1;
					if ( addDamageMessageEnable == true )
					{
						string message = "[FF0000](" + LocalizedData.GetText( 400, con[i].skillId.ToString(), false ) + LocalizedData.GetText( 1300, "popup_success", false ) + ")";
						sceneModeObnerixQuestCoop.SendTextPopup( message );
					}
					break;
				}
			}
		}
		return damage2;
	}

	/// <summary>
	/// At or below a quarter of max, rounded up, adds the summed type-46 powers as a percent: max
	/// 1000, HP 200 and powers 20 and 30 turn 400 into 600.
	/// </summary>
	protected ulong CheckRevenge(ulong damage, int index)
	{
		float rand1 = 0;
		ulong revenge = 0;
		if ( Math.Ceiling( GetPartyMaxHp( index ) * 0.25 ) >= this.GetPartyHp( index ) ) //復讐心
		{
			TeamCondition.Condition[] con2 = GetHeroLeader( index ).GetConditionInfo(46);
			for (int i = 0; i < con2.Length; i++)
			{
				rand1 += con2[i].power;
			}
			revenge = (ulong)(damage * rand1 / 100.0f);
		}
		return damage + revenge;
	}

	/// <summary>
	/// The reactive skills run only while the party lives.
	/// </summary>
	protected void CheckDamageAddSkill(MonsterModelData.AttackData attackData, int index)
	{
		if( CheckPartyAliveOriginal() )
		{
			CheckCounter(attackData, index);
			CheckReflect(attackData, index);
			CheckGravityBomb(attackData, index);
		}
	}

	protected void CheckDamageAddSkill(ulong skillDamage, int index)
	{
		if ( CheckPartyAliveOriginal() )
		{
			CheckCounter( skillDamage, index );
			CheckReflect( skillDamage, index );
			CheckGravityBomb(skillDamage, index);
		}
	}

	/// <summary>
	/// 反動ダメージチェック
	/// </summary>
	protected void CheckCounter(MonsterModelData.AttackData attackData, int index)
	{
		if (attackData == null)
		{
			return;
		}
		if (attackData.Damage > 0)
		{
            switch( attackData.MyGroup)
            {
                case MonsterModelData.PartyGroup.Enemy_e:
					TeamCondition.Condition[] condition1 = heroCondition.GetConditionInfo(50);
                    TeamCondition.Condition[] condition2 = GetHeroLeader(index).GetConditionInfo(50);
					TeamCondition.Condition[] condition = new TeamCondition.Condition[condition1.Length+condition2.Length];
					Array.Copy(condition1, 0, condition, 0, condition1.Length);
					Array.Copy(condition2, 0, condition, condition1.Length, condition2.Length);
					uint counter = 0;
					uint condAttr = 0;
					ulong damage = 0;
					MonsterModel attacker = (MonsterModel)attackData.MySelf;
					if (attacker == null)
					{
						break;
					}
					foreach (TeamCondition.Condition p in condition)
                    {
                        counter = (uint)p.power;
                        ulong counterAdjust = AdjustEnemyDamageRate((ulong)counter);
                        condAttr = ObneRixAttr.ConvertAttrToOld((uint)p.attr);
                        damage = (ulong)ObneRix.Utility.CustomCeil(counter * GetAttrMagni(condAttr, attacker.Attr));
                        damage = AdjustEnemyDamageRate(damage);
                        if (damage > 0)
                        {
							sceneModeObnerixQuestCoop.SendDoDamageEnemyOriginal( attacker.ModelIndex, damage );
							attackData.SetAddSkillData(damage, counterAdjust, condAttr, MonsterModelData.AddSkillData.AddSkillType.Damage_e, (MonsterModel)attackData.data[0].Target, MonsterModelData.PartyGroup.Hero_e, (MonsterModel)attackData.MySelf, MonsterModelData.PartyGroup.Enemy_e);
                        }
                    }
                    break;
            }
		}
	}

	/// <summary>
	/// 反動ダメージチェック
	/// </summary>
	protected void CheckCounter(ulong skillDamage, int index)
	{
		if (skillDamage > 0)
		{
            switch( skillModel.Group)
            {
                case MonsterModelData.PartyGroup.Enemy_e:
					TeamCondition.Condition[] condition1 = heroCondition.GetConditionInfo(50);
					TeamCondition.Condition[] condition2 = GetHeroLeader(index).GetConditionInfo(50);
					TeamCondition.Condition[] condition = new TeamCondition.Condition[condition1.Length + condition2.Length];
					Array.Copy(condition1, 0, condition, 0, condition1.Length);
					Array.Copy(condition2, 0, condition, condition1.Length, condition2.Length);
					uint counter = 0;
					uint condAttr = 0;
					ulong damage = 0;
					foreach (TeamCondition.Condition p in condition)
                    {
                        counter = (uint)Mathf.Max(0, p.power);
                        ulong counterAdjust = AdjustEnemyDamageRate((ulong)counter);
                        condAttr = ObneRixAttr.ConvertAttrToOld((uint)p.attr);
                        damage = (ulong)ObneRix.Utility.CustomCeil(counter * GetAttrMagni(condAttr, skillModel.Attr));
                        damage = AdjustEnemyDamageRate(damage);

						sceneModeObnerixQuestCoop.SendSkillDamageEnemy( skillModel.ModelIndex, damage, counterAdjust, false, -1 );
                    }
                    break;
            }
		}
	}

    /// <summary>
    /// 跳ね返しダメージチェック
    /// </summary>
    protected void CheckReflect(MonsterModelData.AttackData attackData, int index)
    {
        if (attackData == null || attackData.MySelf == null)
        {
            return;
        }
        if (attackData.Damage > 0)
        {
            switch( attackData.MyGroup)
            {
                case MonsterModelData.PartyGroup.Enemy_e:
					TeamCondition.Condition[] condition1 = heroCondition.GetConditionInfo(51);
					TeamCondition.Condition[] condition2 = GetHeroLeader(index).GetConditionInfo(51);
					TeamCondition.Condition[] condition = new TeamCondition.Condition[condition1.Length + condition2.Length];
					Array.Copy(condition1, 0, condition, 0, condition1.Length);
					Array.Copy(condition2, 0, condition, condition1.Length, condition2.Length);
					foreach (TeamCondition.Condition p in condition)
					{
						ulong dmg = AdjustEnemyDamageRate(attackData.Damage * (ulong)p.power / 100);
						if (dmg < 1)
						{
							dmg = 1;
						}
						sceneModeObnerixQuestCoop.SendDoDamageEnemyOriginal(((MonsterModel)attackData.MySelf).ModelIndex, dmg);
						attackData.SetAddSkillData(dmg, dmg, ObneRixAttr.ConvertAttrToOld((uint)p.attr), MonsterModelData.AddSkillData.AddSkillType.Damage_e, (MonsterModel)attackData.data[0].Target, MonsterModelData.PartyGroup.Hero_e, (MonsterModel)attackData.MySelf, MonsterModelData.PartyGroup.Enemy_e);
					}
                    break;
            }
        }
    }


    /// <summary>
    /// 跳ね返しダメージチェック
    /// </summary>
    protected void CheckReflect(ulong skillDamage, int index)
    {
        if (skillDamage > 0)
        {
            switch( skillModel.Group)
            {
                case MonsterModelData.PartyGroup.Enemy_e:
					TeamCondition.Condition[] condition1 = heroCondition.GetConditionInfo(51);
					TeamCondition.Condition[] condition2 = GetHeroLeader(index).GetConditionInfo(51);
					TeamCondition.Condition[] condition = new TeamCondition.Condition[condition1.Length + condition2.Length];
					Array.Copy(condition1, 0, condition, 0, condition1.Length);
					Array.Copy(condition2, 0, condition, condition1.Length, condition2.Length);
					foreach (TeamCondition.Condition p in condition)
					{
						ulong dmg = AdjustEnemyDamageRate(skillDamage * (ulong)p.power / 100);
						if (dmg < 1)
						{
							dmg = 1;
						}
						sceneModeObnerixQuestCoop.SendSkillDamageEnemy(skillModel.ModelIndex, dmg, dmg, true, -1);
					}
                    break;
            }
        }
    }

	/// <summary>
	/// Once a hero's damage this phase reaches half its max, the team's type-44 power, adjusted as
	/// all-attack and by the enemy rate, hits every living enemy, and a delete of the condition is
	/// broadcast.
	/// </summary>
	protected void CheckGravityBomb(MonsterModelData.AttackData attackData, int index)
	{
		if( attackData == null )
		{
			return;
		}
		switch (attackData.MyGroup)
		{
			case MonsterModelData.PartyGroup.Enemy_e:
				ulong damage = GetHeroTotalDamage(index);
				uint maxhp = GetPartyMaxHp(index) / 2;
				if (damage >= maxhp)
				{
					ulong damageGB = (ulong)Mathf.Max(0, heroCondition.GetTotalPower(44));
					if( damageGB <= 0 )
					{
						break;
					}
					damageGB = GetSkillAdjustAllAttack(damageGB, true);
					damageGB = AdjustEnemyDamageRate(damageGB);
					for( int i = 0; i < enemyModel.Length; i ++ )
					{
						if ( enemyModel[i] == null || !enemyModel[i].IsAliveOriginal() )
						{
							continue;
						}
						sceneModeObnerixQuestCoop.SendDoDamageEnemyOriginal( i, damageGB );
						attackData.SetAddSkillData(damageGB, damageGB, 7u, MonsterModelData.AddSkillData.AddSkillType.Damage_e, (MonsterModel)attackData.data[0].Target, MonsterModelData.PartyGroup.Hero_e, enemyModel[i], MonsterModelData.PartyGroup.Enemy_e);
					}
                    sceneModeObnerixQuestCoop.SendDeleteCondition(44);
                }
				break;
		}
	}

	/// <summary>
	/// Skill version of the gravity bomb, sent as skill damage.
	/// </summary>
	protected void CheckGravityBomb(ulong skillDamage, int index)
	{
		switch (skillModel.Group)
		{
			case MonsterModelData.PartyGroup.Enemy_e:
				ulong damage = GetHeroTotalDamage(index);
				uint maxhp = GetPartyMaxHp(index) / 2;
				if (damage >= maxhp)
				{
					ulong damageGB = (ulong)Mathf.Max(0, heroCondition.GetTotalPower(44));
					if (damageGB <= 0)
					{
						break;
					}
					damageGB = GetSkillAdjustAllAttack(damageGB, true);
					damageGB = AdjustEnemyDamageRate(damageGB);
					for( int i = 0; i < enemyModel.Length; i ++ )
					{
						if ( enemyModel[i] == null || !enemyModel[i].IsAliveOriginal() )
						{
							continue;
						}
						sceneModeObnerixQuestCoop.SendSkillDamageEnemy( i, damageGB, damageGB, true, -1 );
					}
                    sceneModeObnerixQuestCoop.SendDeleteCondition(44);
                }
				break;
		}
	}

	/// <summary>
	/// 吸血鬼の晩餐
	/// </summary>
	protected void CheckBloodDinner(ulong stackDamage, int index)
	{
		if (stackDamage > 0)
		{
			ulong tmp = 0;
			var con = GetHeroLeader(index).GetConditionInfo(52);
			foreach (TeamCondition.Condition c in con)
			{
				// Each condition heals power percent of the stack damage, at least 1 and at most
				// 1e12: 10000 with 5 gives 500.
				var n = Mathf.Max(1, stackDamage * c.power / 100);
				n = 1e12f < n ? 1e12f : n; // 12 zero
				tmp += (ulong)(n);
			}
			if (tmp > 0)
            {
                DoSkillRecoveryHero(tmp, index);
            }
		}
	}

	/// <summary>
	/// Removes the broadcast condition type from the hero conditions.
	/// </summary>
	public void DeleteConditionRecieve(int typeID)
	{
		heroCondition.DeleteConditionWithNum(typeID);
	}

    public void TextPopupRecieve(string message)
    {
        PopupHeroText(message);
    }

    /// <summary>
    /// Needs a non-empty GameObject name and a skill that shows a popup, then broadcasts;
    /// DoSkillPopupRecieve places each popup 24 units lower per count.
    /// </summary>
    protected override bool DoSkillPopup(SkillData.Info info, int popupCount, int skipPopupCount)
    {
        string skillName = info.Name;

        if ( String.IsNullOrEmpty( this.name ) )
        {
            return false;
        }
        if (!SkillData.CheckShowPopupSkill(info))
        {
            return false;
        }
		sceneModeObnerixQuestCoop.SendSkillNamePopup(skillName, popupCount, skipPopupCount);
		return true;
    }

    public void DoSkillPopupRecieve(string skillName, int popupCount, int skipPopupCount)
	{
        var vec = new Vector3(0f, (-24 * popupCount), 0f);
		bool isPlayer = skillTargetGroup == MonsterModelData.PartyGroup.Hero_e;
		PopupCenterText(skillName, vec, isPlayer, skipPopupCount, 1f );
	}

	/// <summary>
	/// スキルの乱数調整が必要かどうか
	/// </summary>
	/// <param name="info">スキル情報</param>
	/// <returns>true:調整するスキル false:協力プレイも同様のスキル</returns>
	private bool isSkillEffectRandom1Adjust(SkillData.Info info)
	{
		bool ret = false;
		if (info != null)
		{
			switch (info.effectType1)
			{
				case 1:
				case 2:
				case 13:
				case 14:
				case 15:
				case 18:
				case 19:
				case 20:
				case 21:
				case 26:
				case 27:
				case 28:
				case 29:
				case 30:
				case 31:
				case 32:
				case 33:
				case 34:
				case 38:
				case 39:
				case 40:
				case 41:
				case 42:
				case 43:
				case 44:
				case 45:
				case 49:
				case 50:
				case 52:
				case 53:
				case 55:
				case 56:
				case 63:
				case 65:
				case 66:
				case 76:
				case 78:
				case 87:
				case 88:
				case 89:
				case 90:
				case 91:
				case 92:
				case 93:
					ret = true;
					break;
			}
		}
		return ret;
	}

	/// <summary>
	/// Effect types listed in isSkillEffectRandom1Adjust read effectRandom1CoopEnemy or
	/// effectRandom1CoopHero by the caster's group, and all others keep effectRandom1; a null skill
	/// gives 0.
	/// </summary>
	protected override float getSkillEffectRandom1(SkillData.Info info, MonsterModelData.PartyGroup group )
	{
        if (info == null)
        {
            return 0f;
        }
		bool isEnemy = MonsterModelData.PartyGroup.Enemy_e == group;

		float ret = isSkillEffectRandom1Adjust(info) ? (isEnemy ? info.effectRandom1CoopEnemy : info.effectRandom1CoopHero) : info.effectRandom1;

		return ret;
	}

    /// <summary>
    /// Host snapshot of synced HP: heroes in order, skipping null ones, and enemies with 0 for
    /// empty slots so that their indexes match enemyModel.
    /// </summary>
    public void SendAsyncHostData()
    {
        if (!sceneModeObnerixQuestCoop.IsHost)
        {
            return;
        }
        ModeObnerixQuestCoop.AsyncBattleData sendData = new ModeObnerixQuestCoop.AsyncBattleData();
        foreach (MonsterModel hero in heroModel)
        {
            if (null != hero)
            {
                sendData.heroHPList.Add(hero.OriginalHP);
            }
        }
        foreach (MonsterModel enemy in enemyModel)
        {
            if (null != enemy)
            {
                sendData.enemyHPList.Add(enemy.OriginalHP);
            }
            else
            {
                sendData.enemyHPList.Add(0);
            }
        }
        sceneModeObnerixQuestCoop.SendHostBattleData(sendData);
    }

    /// <summary>
    /// Moves each model's synced HP to the host value by forced damage or recovery; a hero
    /// recovered from 0 is also set idle. Then the gauges follow: the coop gauge per hero, the
    /// local counter and gauge, and the enemy gauges by Slot. A list shorter than the models ends
    /// that loop.
    /// </summary>
    public void AsyncHostBattleData( ModeObnerixQuestCoop.AsyncBattleData hostData )
    {
        if (hostData == null)
        {
            return;
        }
        if (hostData.heroHPList != null)
        {
            for (int i = 0; i < heroModel.Length; i++)
            {
                if (i >= hostData.heroHPList.Count)
                {
                    break;
                }
                if (null == heroModel[i])
                {
                    continue;
                }
                if (heroModel[i].OriginalHP > hostData.heroHPList[i])
                {
                    ulong damage = heroModel[i].OriginalHP - hostData.heroHPList[i];
                    heroModel[i].ForceDamage(damage);
                }
                else if (heroModel[i].OriginalHP < hostData.heroHPList[i])
                {
                    ulong recovery = hostData.heroHPList[i] - heroModel[i].OriginalHP;
                    if (heroModel[i].OriginalHP > 0)
                    {
                        heroModel[i].ForceRecovery(recovery,false);
                    }
                    else
                    {
                        heroModel[i].ForceRecovery(recovery,false);
                        heroModel[i].SetStateIdle(true);
                    }
                }

                heroModel[i].ForceAsyncHP();

                // The gauge is compared separately from the model, because the gauge value can
                // differ from OriginalHP while it animates or after local changes.
                if (heroHpMngCoop.GetValue(i) > hostData.heroHPList[i])
                {
                    ulong damage = heroHpMngCoop.GetValue(i) - hostData.heroHPList[i];
                    heroHpMngCoop.SubValue( i, damage);
                    if (i == sceneModeObnerixQuestCoop.PlayerPosition)
                    {
                        heroHpCounter.SubValue(damage);
                        heroHpGuage.SubValue(damage);
                    }
                }
                else if (heroHpMngCoop.GetValue(i) < hostData.heroHPList[i])
                {
                    ulong recovery = hostData.heroHPList[i] - heroHpMngCoop.GetValue(i);
                    heroHpMngCoop.AddValue( i, recovery );
                    if (i == sceneModeObnerixQuestCoop.PlayerPosition)
                    {
                        heroHpCounter.AddValue(recovery,false);
                        heroHpGuage.AddValue(recovery);
                    }
                }
            }
        }

        if (hostData.enemyHPList != null)
        {
            for (int i = 0; i < enemyModel.Length; i++)
            {
                if (i >= hostData.enemyHPList.Count)
                {
                    break;
                }
                if (null == enemyModel[i])
                {
                    continue;
                }
                if (enemyModel[i].OriginalHP > hostData.enemyHPList[i])
                {
                    ulong damage = enemyModel[i].OriginalHP - hostData.enemyHPList[i];
                    enemyModel[i].ForceDamage(damage);
                }
                else if (enemyModel[i].OriginalHP < hostData.enemyHPList[i])
                {
                    ulong recovery = hostData.enemyHPList[i] - enemyModel[i].OriginalHP;
                    enemyModel[i].ForceRecovery(recovery, false);
                }

                enemyModel[i].ForceAsyncHP();

                if (enemyHpMng.GetValue(enemyModel[i].Slot) > hostData.enemyHPList[i])
                {
                    ulong damage = enemyHpMng.GetValue(enemyModel[i].Slot) - hostData.enemyHPList[i];
                    enemyHpMng.SubValue(enemyModel[i].Slot, damage);
                }
                else if (enemyHpMng.GetValue(enemyModel[i].Slot) < hostData.enemyHPList[i])
                {
                    ulong recovery = hostData.enemyHPList[i] - enemyHpMng.GetValue(enemyModel[i].Slot);
                    enemyHpMng.AddValue(enemyModel[i].Slot, recovery);
                }
            }
        }
    }

	/// <summary>
	/// A hero death ends the turn.
	/// </summary>
	protected override void SetStateInHeroDie()
	{
		State = Battle.TurnEnd_e;
    }

    /// <summary>
    /// With no living enemy, the win message goes to the scene, and the camera is told no enemy is
    /// left in the idle, stack or enemy-die states. Otherwise a dead local hero sends the lose
    /// message. The result is saved unless saveFlag is false.
    /// </summary>
    protected override void SendWinLose(bool saveFlag = true)
    {
		// 陣営の生存チェック
		if (!CheckEnemyAliveOriginal())
		{
			sendBattleScene(BattleSendType.HeroWin_e);
			if ( State == Battle.Idle_e ||
				  State == Battle.BattleStack_e ||
				  State == Battle.EnemyDieWait_e || 
				  State == Battle.EnemyDieWait_e )
			{
				sceneObnerixMain.sceneControledCamera.IsNoEnemy = true;
			}
		}
		else if (!CheckHeroAliveOriginal())
		{
			sendBattleScene(BattleSendType.HeroLose_e);
		}
		if( saveFlag == true )
		{
			SaveWinLose();
		}
	}

	protected override void InitVictory()
	{
		base.InitVictory();

		sceneModeObnerixQuestCoop.CloseContinueDialog();
	}

	/// <summary>
	/// Setting the target also sends it through SendSetAttackTarget, so the lotteries can read each
	/// player's choice from coopInfo.attackTarget.
	/// </summary>
	public override int AttackTarget
	{
		set
		{
			attackTarget = value;
			sceneModeObnerixQuestCoop.SendSetAttackTarget(attackTarget);
		}

		get
		{
			return attackTarget;
		}
	}

    /// <summary>
    /// Shows the model's target marker, creating it if needed, or hides it.
    /// </summary>
    protected void SetVisibleTarget(MonsterModel model, bool flg)
    {
        if( null == model )
        {
            return;
        }
        if( flg == true )
        {
            if ( model.TargetMarker == null )
            {
                SetTargetMarker( model );
            }
            model.TargetMarker.Play();
			model.TargetMarker.ClingReposition();
        }
        else
        {
            if ( model.TargetMarker != null )
            {
                model.TargetMarker.PauseNotVisible();
                model.TargetMarker.Stop();
            }
        }
    }

	/// <summary>
	/// Sum of the three combo rates and the local leader's type-61 power, each cut to an integer.
	/// </summary>
	public override int GetHeroStackSkillBonus()
	{
		int retNum = 0;
		retNum += (int)mTetriBonusCombo.TotalRate;
		retNum += (int)mMiracleCombo.TotalRate;
		retNum += (int)mAggressiveCombo.TotalRate;
		retNum += (int)(GetHeroLeader(sceneModeObnerixQuestCoop.PlayerPosition).GetTotalPower(61));
		return retNum;
	}

	/// <summary>
	/// Closes the skill dialog when one was opened, also hiding the beginner auto-skill effect.
	/// </summary>
	public void CloseSkillDialog()
	{
		if (null != skillDialog)
		{
			HideBeginnerAutoSkillEffect();
			skillDialog.Close(true, 0.15f, false);
		}
	}

	public bool IsOpenSkillDialog()
	{
		return ((null != skillDialog) && skillDialog.IsOpenDisplay);
	}

	/// <summary>
	/// The same projection as AdjustPositionHeroHpCoop without its 10-unit shift; the index is not
	/// checked here.
	/// </summary>
	public Vector3 getHeroPosBy2D( int heroIndex )
	{
        Vector3 point = heroModel[heroIndex].GetRootTranslatePoint(Vector3.zero);
        Vector3 vp = mainCamera.WorldToViewportPoint(point);
        vp.x *= BattleQuest.screenSize.x;
        vp.x -= BattleQuest.screenSize.x / 2;
        vp.y = BattleQuest.battle_bottom_y + BattleQuest.battleField_y * vp.y;
        return vp;
	}

	/// <summary>
	/// When a disconnect happens between stack hits, the stack resumes as long as attackers remain
	/// past mStackReleaseCount and an enemy lives.
	/// </summary>
	public void OnDisconnected()
	{
		switch (state)
		{
			case Battle.BattleStackInterval_e:
				if( ((ObnerixMainCoop)sceneObnerixMain).GetAttackerCount() > mStackReleaseCount && CheckEnemyAliveOriginal() )
				{
					State = Battle.BattleStack_e;
				}
				break;
		}
	}

    /// <summary>
    /// Moves the gauges 50 units left and shows them.
    /// </summary>
    public void setQuestEndHeroHPPosition()
    {
        AdjustPositionHeroHpCoop(QUEST_END_HERO_HP_POSITION_X_OFFSET);
        SetVisibleHeroHpList(true);
    }
	/// <summary>
	/// Debug buttons shown when tapDEDamage is on, scaled from a 640×960 layout. The I: buttons cut
	/// model HP, and the O: buttons cut only the gauge (and the local counter), each by max HP / 3
	/// rounded up: 1000 gives 334.
	/// </summary>
	private void OnGUI()
	{
		if(SceneBase._config.tapDEDamage)
		{
			float adjW = (float)Screen.width / 640;
			float adjH = (float)Screen.height / 960;

			int basebtnw = (int)(154 * adjW);
			int displtbtnw = (int)(124 * adjW);
			int btnh = (int)(56 * adjH);
			int x = (int)(70 * adjW);
			int gap = 4;
			if (null != heroModel && heroModel.Length > 0)
			{
				for (int i = 0; i < heroModel.Length; i++)
				{
					if (GUI.Button(new Rect(x, (i % heroModel.Length) * (btnh + gap), basebtnw, btnh), "[" + i + "] I:" + heroModel[i].OriginalHP))
					{
						uint damage = (heroModel[i].MaxHP + 2) / 3;
						heroModel[i].SubHitPoint(damage);
					}
					if (GUI.Button(new Rect(x + basebtnw + gap, (i % heroModel.Length) * (btnh + gap), displtbtnw, btnh), "O:" + heroHpMngCoop.GetValue(i)))
					{
						uint listDamage = (heroModel[i].MaxHP + 2) / 3;
						heroHpMngCoop.SubValue(i, listDamage);

						if (i == sceneModeObnerixQuestCoop.PlayerPosition)
						{
							heroHpCounter.SubValue(listDamage);
							heroHpGuage.SubValue(listDamage);
						}
					}
				}
			}
			if (null != enemyModel && enemyModel.Length > 0)
			{
				for (int i = 0; i < enemyModel.Length; i++)
				{
					if (GUI.Button(new Rect(x + basebtnw + displtbtnw + (gap * 2), (i % enemyModel.Length) * (btnh + gap), basebtnw, btnh), "[" + i + "] I:" + enemyModel[i].OriginalHP))
					{
						uint damage = (enemyModel[i].MaxHP + 2) / 3;
						enemyModel[i].SubHitPoint(damage);
					}
					if (GUI.Button(new Rect(x + basebtnw * 2 + displtbtnw + (gap * 3), 0 + (i % enemyModel.Length) * (btnh + gap), displtbtnw, btnh), "O:" + enemyHpMng.GetValue(enemyModel[i].Slot)))
					{
						uint damage = (enemyModel[i].MaxHP + 2) / 3;
						enemyHpMng.SubValue(enemyModel[i].Slot, damage);
					}
				}
			}
		}
	}
}
