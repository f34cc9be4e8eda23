/*
 * Represents one monster on the battlefield: it keeps that monster's combat stats, runs its
 * animation and fade state machine, and queues and fires its attacks. Stats live in a
 * TmpMonsterStatus reached through the sec_monsterdata wrapper, and almost every property reads or
 * writes that object directly. UpdateModel must run each frame; it advances the current State,
 * compares countTime against the clip lengths that Initialize or SetAnimation stored, and finally
 * writes the tint and alpha to the material. HP is tracked twice, as hp and original, and several
 * damage, recovery and cancel methods move one value towards the other. The parent BattleQuest
 * (set by SetBattleQuest) and the ShadowConfig (set by SetShadow) are used by later calls without
 * null checks, so both setters must run before those calls.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class MonsterModel : MonsterObjectBase
{
    /// <summary>相対位置</summary>
    public enum PartyPost
    {
        /// <summary>
        /// Explicit values 0 to 11; the chosen value is stored in TmpMonsterStatus.postTag, whose
        /// default is Enemy_e.
        /// </summary>
        Leader_e = 0,
        Vanguard1_e = 1,
        Vanguard2_e = 2,
        Vanguard3_e = 3,
        Rearguard1_e = 4,
        Rearguard2_e = 5,
        Rearguard3_e = 6,
        Rearguard4_e = 7,
        Friend_e = 8,
        Enemy_e = 9,
        EnemyLeader_e = 10,
        EnemySubLeader_e = 11,
    }

    /// <summary>モーション（戦闘）</summary>
    public const int ANIM_B_IDLE   = 0;
    /// <summary>
    /// Battle motion indices into battle_clips, motion_nameb and mot_timeb; UpdateModel compares
    /// countTime with mot_timeb at these indices to decide when a motion has finished.
    /// </summary>
    public const int ANIM_B_WALK   = 1;
    public const int ANIM_B_ATTACK = 4;
    public const int ANIM_B_DAMAGE = 6;
    public const int ANIM_B_WIN    = 8;
    public const int ANIM_B_DEAD   = 9;
    public const int ANIM_B_POSE   = 5;
    /// <summary>
    /// Used only as a motion index: the clip length stored at this index is the wait used by
    /// DieBefore_e and FadeOutDieBefore_e.
    /// </summary>
    public const int BATTACK_E_MAX = 10;
	/// <summary>
	/// Number of attack slots that Initialize and Initialize2 allocate; loops over the slots use
	/// attackData.Length, so an array passed to SetAttackData may have a different size.
	/// </summary>
	public const int ATTACK_DATA_MAX = 16;

	/// <summary>
	/// The stored countType holds one of the TIMING values, and callers pass a COUNT_TYPE value to
	/// say which counter is ticking. CheckAttackCountType maps countType 1 or 2 to turn ticks and 3
	/// or 4 to time ticks, while CheckSkillCountType maps 1 or 3 to turn ticks and 2 or 4 to time
	/// ticks. For example, countType 2 moves the attack counter on turns and the skill counter on
	/// time.
	/// </summary>
	public const int COUNT_TYPE_TURN = 1;		// ターン回数で発動
	public const int COUNT_TYPE_TIME = 2;		// 時間経過で発動
    public const int TIMING_INVALID = 0;		// データ無し
    public const int TIMING_TURN_BOTH = 1;		// ターン回数で発動（ターン優先）
    public const int TIMING_TURN_TIME = 2;		// ターン回数で発動（時間）
    public const int TIMING_TIME_TURN = 3;		// 時間経過で発動（時間優先）
    public const int TIMING_TIME_BOTH = 4;		// 時間経過で発動（ターン）

    /// <summary>
    /// Bonus per past skill use in CalcSkillTimeMax: with sTimeMax 5, sTimeBase 5 and UseSkillCount
    /// 2, the result before conversion is 5 + 5 × 2 × 0.3 = 8.
    /// </summary>
    const float SKILL_TIME_USE_COUNT_BONUS_RATE = 0.3f;
    /// <summary>
    /// Upper bound used by the skill delay methods and by CalcSkillTimeMax.
    /// </summary>
    const float SKILL_TIME_MAX = 9999f;
    /// <summary>
    /// Length in seconds of both the Escape_e shrink and the ComeIn_e grow, measured by countTime.
    /// </summary>
    const float ESCAPE_FADE_TIME = 0.2f;

    /// <summary>ステートメント</summary>
    public enum State
    {
        /// <summary>動作しない</summary>
        Stop_e = 0,

        /// <summary>死亡</summary>
        Die_e,

        /// <summary>自動死亡</summary>
        FadeOutDie_e,

        /// <summary>待機</summary>
        Idel_e,
        
        /// <summary>戦闘開始待機</summary>
        Start_Wait_e,
        
        /// <summary>インフェード前</summary>
        FadeInBefore_e,
        
        /// <summary>インフェード</summary>
        FadeIn_e,

        /// <summary>アウトフェード</summary>
        FadeOut_e,

        /// <summary>攻撃待機</summary>
        BattleAttackDelay_e,

        /// <summary>攻撃開始</summary>
        BattleAttack_e,

        /// <summary>スタックアタック開始</summary>
        BattleStack_e,

        /// <summary>戦闘ダメージ</summary>
        BattleDamage_e,

        /// <summary>死亡前</summary>
        DieBefore_e,

        /// <summary>死亡前</summary>
        FadeOutDieBefore_e,

        /// <summary>フェードアウト縮小中</summary>
        DieReduction_e,

        /// <summary>勝利</summary>
        Win_e,

        /// <summary>勝利から待機に移行</summary>
        WinToIdle_e,

        /// <summary>勝利前</summary>
        WinBefore_e,

        /// <summary>スキルファイト</summary>
        SkillFight_e,
        
        /// <summary>スキルマジック</summary>
        SkillMagic_e,

        /// <summary>ポーズ</summary>
        SkillPose_e,

        /// <summary>ライン完成</summary>
        LineComplete_e,

        /// <summary>離脱</summary>
        Escape_e,
        
        /// <summary>入場</summary>
        ComeIn_e,

        /// <summary>回復前</summary>
        RecorveryBefore_e,
        
        /// <summary>フレンド</summary>
        Friend_e,
    }

    /// <summary>
    /// Combat status of this monster; every stat property reads or writes the wrapped object
    /// through Value, and UpdateModel calls UpdateSecurity on it each frame.
    /// </summary>
    protected SecureMove<TmpMonsterStatus> sec_monsterdata = new SecureMove<TmpMonsterStatus>(new TmpMonsterStatus());

    /// <summary>
    /// Holds a one-entry cache used by IsSkillLeaderSkill; it is also refreshed by UpdateSecurity
    /// each frame.
    /// </summary>
    protected SecureMove<WorkMonsterStatus> sec_workdata = new SecureMove<WorkMonsterStatus>(new WorkMonsterStatus());

    public DebugDamageData damageData = new DebugDamageData();

    /// <summary>
    /// Set from scale.y by SetDefaultScale; the death shrink, escape, come-in and revival scales
    /// are all computed from it.
    /// </summary>
    public float defaltScale = 1.0f;

    /// <summary>
    /// -1 means no AI action has been chosen. The lottery methods set it, ClearAIUniqID resets it,
    /// and AddUseActCount uses it as the dictionary key.
    /// </summary>
    private int aiUniqID = -1;

    /// <summary>
    /// RGB tint that is combined with modelAlpha and written to the material at the end of
    /// UpdateModel. Initialize turns it black, the damage flash raises the red channel, and
    /// ComeIn_e fades it from white back to black.
    /// </summary>
    private Color color = new Color(1.0f, 1.0f, 1.0f);
    /// <summary>
    /// Duration of FadeIn_e in seconds; DoFadeIn replaces it on every call.
    /// </summary>
    private float fadeTime = 2.0f;
    public Vector3 defaltPos = Vector3.zero;

    /// <summary>
    /// Backing field of Group; the setter also pushes the value into the performance entries.
    /// </summary>
    private MonsterModelData.PartyGroup group;

    protected State state = State.Stop_e;

    /// <summary>
    /// When true, the automatic zero-HP death check in UpdateModel is skipped for this monster.
    /// </summary>
    public bool isFriend = false;

    /// <summary>
    /// Seconds since the current state or motion began. State entry methods reset it, and
    /// UpdateModel compares it with the stored clip lengths.
    /// </summary>
    public float countTime = 0.0f;

    /// <summary>
    /// Queued attacks; a slot counts only while IsUse is true. Accumulation fills the first free
    /// slot, and the StartAttack, CancelAttackData and ReleaseAttack methods consume and clear
    /// slots.
    /// </summary>
    private MonsterModelData.AttackData[] attackData = new MonsterModelData.AttackData[ATTACK_DATA_MAX];

    private EffectPlayer shadow;

    private ShadowConfig sConfig;

    /// <summary>
    /// Seconds to hold off the whole update; while positive, UpdateModel returns before any state,
    /// flash or material work.
    /// </summary>
    private float wait = 0.0f;

    /// <summary>
    /// Chooses how a monster finishing BattleDamage_e at zero HP dies: true plays PlayBasicDie,
    /// false plays PlayFadeOutDie.
    /// </summary>
    private bool disableFadeOut = false;

    /// <summary>
    /// Battle controller set by SetBattleQuest. Attack resolution, enemy count balloons, cancel
    /// handling and death smoke all call into it without a null check.
    /// </summary>
    private BattleQuest parent;

    private Color col;
    /// <summary>
    /// Current opacity; it is written into the material alpha each frame and driven by the fade and
    /// death states.
    /// </summary>
    private float modelAlpha;

    /// <summary>
    /// Per-frame change of the red tint during the damage flash; isDamage keeps the flash running
    /// until the red channel falls back to 0.
    /// </summary>
    private float addValue= 0;
    private bool isDamage = false;

    /// <summary>
    /// Seconds left before a delayed attack animates; it is counted down only in
    /// BattleAttackDelay_e.
    /// </summary>
    public float attackDelay = 0.0f;

//----------------------------------------------------------------
//	相手・自分共通
//----------------------------------------------------------------
	// 静的リソース読み込み
    private static Shader shader_Trans;
    private static Shader shader_MDiffuse;
    private static Shader shader_Toon;
    private static Shader shader_ToonAddColor;

    /// <summary>
    /// Each shader getter fills its static cache on first use with Shader.Find while holding a lock
    /// on the MonsterModel type. If Find returns null, the cache stays empty and the next access
    /// searches again.
    /// </summary>
    public static Shader TRANS
    {
        get
        {
			lock (typeof( MonsterModel ))
			{
				if (null == shader_Trans)
				{
					shader_Trans = Shader.Find("Mobile/solmelix/Character/Outline Transparent");
				}
			}
            return shader_Trans;
        }
    }

    public static Shader MDIFFUSE
    {
        get
        {
			lock (typeof( MonsterModel ))
			{
				if (null == shader_MDiffuse)
				{
					shader_MDiffuse = Shader.Find("Mobile/Diffuse/Color");
				}
			}
            return shader_MDiffuse;
        }
    }

    public static Shader TOON
    {
        get
        {
			lock (typeof( MonsterModel ))
			{
				if (null == shader_Toon)
				{
					shader_Toon = Shader.Find("Mobile/solmelix/Character/Outline");
				}
			}
            return shader_Toon;
        }
    }

    public static Shader TOON_ADD_COLOR
    {
        get
        {
			lock (typeof( MonsterModel ))
			{
				if (null == shader_ToonAddColor)
				{
					shader_ToonAddColor = Shader.Find("Mobile/solmelix/Character/Outline Add Color");
				}
			}
            return shader_ToonAddColor;
        }
    }

    /// <summary>グループ</summary>
    public MonsterModelData.PartyGroup Group
    {
        get 
        {
            return this.group;
        }
        // Besides storing the group, the setter stamps it as Myself on every performance entry. If
        // mmd is still null, only the field is set, and later loading of mmd does not reapply it.
        set
        {
            this.group = value;

            if (this.mmd == null)
                return;

            foreach (MonsterModelData.PerformanceData pd in mmd.performance)
            {
                pd.Myself = this.group;
            }
        }
    }

    /// <summary>モンスターの種ID</summary>
    public uint ID        
    {
        set { this.sec_monsterdata.Value.id = value; }
        get { return this.sec_monsterdata.Value.id; }
    }

    /// <summary>ステートメント</summary>
    public State STATE 
    { 
        get { return state; } 
    }

    /// <summary>待機状態にする</summary>
    public void SetStateIdle( bool withMotion = false )
    { 
        // Only the state changes; countTime is not reset, and no motion plays unless withMotion is
        // true.
        state = State.Idel_e;
        if (withMotion)
        {
            CrossFadeIdle();
        }
    }

    /// <summary>待機状態にする</summary>
    public void SetStateFriend()
    { 
        // Friend_e counts as not alive in IsAlive, so attack waits read 0 and the automatic death
        // check is skipped.
        state = State.Friend_e;
    }

    /// <summary>待機状態にする</summary>
    public void SetStateStop()
    { 
        // Stop_e also counts as not alive.
        state = State.Stop_e;
    }

    /// <summary>待機状態にする</summary>
    public void SetStateRecorveryBefore()
    {
        state = State.RecorveryBefore_e;
    }

    /// <summary>固定ID</summary>
    public int UniqID
    {
        get 
        {
            return mmd.uniqId;
        }
    }

    //___________________________________________________

    /// <summary>アタック</summary>
    public uint Attack
    {
        get { return this.sec_monsterdata.Value.attack; }
    }

    /// <summary>ディフェンス</summary>
    public uint Defense
    {
        get { return this.sec_monsterdata.Value.defense; }
    }

    /// <summary>次のアタックまで</summary>
    public float AttackWait
    {
        set { this.sec_monsterdata.Value.nowAtkTime = value; }

        // Reports 0 whenever the state is not alive, whatever value is stored, so dead or stopped
        // monsters never appear to be waiting.
        get 
        {
            if (false == this.IsAlive())
                return 0.0f;

            return this.sec_monsterdata.Value.nowAtkTime;            
        }
    }

    /// <summary>次のアタックまで表示用</summary>
    public float AttackWaitDisp
    {
        set { this.sec_monsterdata.Value.nowDispAtkTime = value; }

        // The display value is shown one lower than stored. Time-based types (3, 4) keep the
        // fraction, turn-based types (1, 2) truncate first, and any other type gives -1. For
        // example, a stored 3.7 shows 2.7 with countType 3 and 2 with countType 1.
        get
        {
            if (false == this.IsAlive())
                return 0.0f;

            switch (this.sec_monsterdata.Value.countType)
            {
            case TIMING_TIME_TURN:
            case TIMING_TIME_BOTH:
                return this.sec_monsterdata.Value.nowDispAtkTime - 1;
            case COUNT_TYPE_TURN:
            case TIMING_TURN_TIME:
                return (int)this.sec_monsterdata.Value.nowDispAtkTime - 1;
            default:break;
            }
            return -1;
        }
    }

    /// <summary>FadeOutの拒否プロパティ</summary>
    public bool DisableFadeOut
    {
        set { this.disableFadeOut = value; }
        get { return this.disableFadeOut; }
    }

    /// <summary>ゲージ表示倍率</summary>
    public float MasterScale
    {
        set { this.sec_monsterdata.Value.scale = value; }
        get { return this.sec_monsterdata.Value.scale; }
    }

//___________________________________________________
    /// <summary>HP</summary>
    public uint HP
    {
        set 
        { 
            this.sec_monsterdata.Value.hp = value; 
        }

        get 
        { 
            return this.sec_monsterdata.Value.hp; 
        }
    }

    /// <summary>最大HP</summary>
    public uint MaxHP
    {
        set { this.sec_monsterdata.Value.maxHp = value; }
        get { return this.sec_monsterdata.Value.maxHp; }
    }

    /// <summary>最大HP（パーティデータ）</summary>
    public uint MstMaxHP
    {
        set { this.sec_monsterdata.Value.mstMaxHp = value; }
        get { return this.sec_monsterdata.Value.mstMaxHp; }
    }

    /// <summary>オリジナルHP</summary>
    public uint OriginalHP
    {
        set { this.sec_monsterdata.Value.original = value; }
        get { return this.sec_monsterdata.Value.original; }
    }

    /// <summary>リーダスキル</summary>
    public int SkillIdLeadear
    {
        get { return this.sec_monsterdata.Value.skillIdLeader; }
    }

    /// <summary>アクティブスキル</summary>
    public int SkillID
    {
        set { this.sec_monsterdata.Value.skillIdUse = value; }

        get
        {
            // In debug builds, a non-negative developer skill id from Configure overrides the
            // stored skill. IsUseSkill and IsSkillLeaderSkill see that override as well.
            if (Debug.isDebugBuild == true)
            {		// デバッグ用スキル
                var conf = AccessInstance<Configure>.access();
				var skillId = conf.getSafeDevSkillId();
				if (0 <= skillId)
				{
					return skillId;
				}
            }

            return this.sec_monsterdata.Value.skillIdUse;
        }
    }

    /// <summary>使用能力</summary>
    protected bool IsSkillLeaderSkill()
    {
        // The cache in WorkMonsterStatus avoids a SkillData lookup when the same skill id is asked
        // for again.
        return sec_workdata.Value.IsLeaderSkill(SkillID);
    }

    /// <summary>使用スキルLv</summary>
    public uint SkillLvUse
    {
        get { return this.sec_monsterdata.Value.skillLvUse; }
    }

    /// <summary>スキル発動までの時間</summary>
    public float SkillTime
    {
        set { this.sec_monsterdata.Value.sTime = value; }
        get { return this.sec_monsterdata.Value.sTime; }
    }

    /// <summary>スキル発動までの時間(最大)</summary>
    public float SkillTimeMax
    {
        set { this.sec_monsterdata.Value.sTimeMax = value; }
        get { return this.sec_monsterdata.Value.sTimeMax; }
    }

	/// <summary>スキルが最大</summary>
	public bool IsSkillTimeMax
	{
		// True whenever sTimeMax is positive, meaning the skill timer is in use; it does not test
		// whether sTime has reached any limit.
		get { return this.sec_monsterdata.Value.isSkillTimeMax(); }
	}
    /// <summary>モンスターのゲーム上のスケール</summary>
    public float MonsterScale
    {
        get { return this.MasterScale; }
    }

    /// <summary>撃破時に稼げる金額</summary>
    public uint Money
    {
        get { return this.sec_monsterdata.Value.money; }
    }

    /// <summary>オーラがあるか</summary>
    public bool Aura
    {
        // Only a stored value of exactly 1 counts as having an aura.
        get { return 1u == this.sec_monsterdata.Value.aura; }
    }

    /// <summary>頭上までの高さ</summary>
    public float Height
    {
        get;
        set;
    }

    /// <summary>迎え撃ち</summary>
    public PartyPost PostTag
    {
        set { this.sec_monsterdata.Value.postTag = value; }

        get { return this.sec_monsterdata.Value.postTag; }
    }

    /// <summary>属性</summary>
    public uint Attr
    {
        get { return this.sec_monsterdata.Value.attr; }
    }

    /// <summary>タゲエフェクトへの参照</summary>
    public EffectPlayer Shadow
    {
        get { return this.shadow; }
        set { this.shadow = value; }
    }

    /// <summary>オーラエフェクトへの参照</summary>
    public EffectPlayer AuraEffect
    {
        get;
        set;
    }

    /// <summary>ターゲットマーカー</summary>
    public EffectPlayer TargetMarker
    {
        get;
        set;
    }

    /// <summary>協力プレイヤーのID</summary>
    public int CoopPlayerID
    {
        get;
        set;
    }

    /// <summary>攻撃効果音のインデックス</summary>
    public int SeIndex
    {
        get;
        set;
    }

    /// <summary>モデル識別インデックス</summary>
    public int ModelIndex
    {
        get;
        set;
    }

    /// <summary>スロット</summary>
    public int Slot
    {
        get;
        set;
    }            

    /// <summary>モデルデータ</summary>
    public MonsterModelData ModelData
    {
        get { return this.mmd; }
    }            

    /// <summary>剣士スキルサブエフェクト（アタックポイント）</summary>
    public string SubEffectName
    {
        get
        {
            // Performance entry 2 is the one SetStatus retargets at the monster itself, so its
            // effect is reported only when that entry is in use.
            if (this.mmd.performance[2].isUse == true)
            {
                return this.mmd.performance[2].effectName;
            }
            return string.Empty;
        }
    }

    /// <summary>サブエフェクト起動タイミング</summary>
    public float SubEffectTiming
    {
        get { return this.mmd.performance[2].fireTime; }
    }

    /// <summary>モーション再生までのウェイト</summary>
    public float WaitTime
    {
        set { this.wait = value; }
    }

    /// <summary>モーション再生中か</summary>
    public bool IsWait
    {
        // True while the delay set through WaitTime is still running; during that time UpdateModel
        // does nothing else.
        get { return this.wait > 0.0f; }
    }

    /// <summary>モーション再生中か</summary>
    public bool IsMotion
    {
        get { return this.anims.isPlaying; }
    }

    /// <summary>今ターンで倒されたか</summary>
    public bool IsDeadTurn
    {
        get
        {
            return this.sec_monsterdata.Value.isDeadTurn;
        }
        set
        {
            this.sec_monsterdata.Value.isDeadTurn = value;
        }
    }

    /// <summary>無敵ターンカウント</summary>
    public int IsInvincibleTurnCount
    {
        get
        {
            return this.sec_monsterdata.Value.isInvincibleTurnCount;
        }
        set
        {
            this.sec_monsterdata.Value.isInvincibleTurnCount = value;
        }
    }

    /// <summary>AIデータセット</summary>
    public SkillAIList.Info[] AIData
    {
        get
        {
            // Looks the data up again from aiActId on every access; nothing is cached here.
            return SkillAIList.GetAIDataByActID(this.sec_monsterdata.Value.aiActId);
        }
    }

    /// <summary>AIユニークID</summary>
    public int AiUniqID
	{
		get { return this.aiUniqID; }
	}

    /// <summary>AIデータセットID</summary>
    public string AiActId
    {
        get
        {
            return this.sec_monsterdata.Value.aiActId;
        }
    }

    /// <summary>スキル使用ターン数</summary>
    public int UseSkillCount
    {
        set
        {
            this.sec_monsterdata.Value.useSkillCount = value;
        }
        get
        {
            return this.sec_monsterdata.Value.useSkillCount;
        }
    }

    /// <summary>アクション使用カウント</summary>
    public Dictionary<int, int> UseActCount
    {
        set
        {
            this.sec_monsterdata.Value.useActCount = value;
        }
        get
        {
            return this.sec_monsterdata.Value.useActCount;
        }
    }

    /// <summary>戦闘アクション回数</summary>
    public int AtkNum
    {
        set
        {
            this.sec_monsterdata.Value.atkNum = value;
        }
        get
        {
            return this.sec_monsterdata.Value.atkNum;
        }
    }

    /// <summary>スキル発動時間の基礎値</summary>
    public float SkillTimeBase
    {
        set
        {
            this.sec_monsterdata.Value.sTimeBase = value;
        }
        get
        {
            return this.sec_monsterdata.Value.sTimeBase;
        }
    }

    /// <summary>使用回数でのスキル時間の加算を利用するか</summary>
    public bool EnableSkillTimeUseCountBonus
    {
        get
        {
            // A positive sTimeBase turns on the use-count bonus; TmpMonsterStatus.Initialize sets
            // -1 to turn it off, and enableSkillTimeUseCountBonus copies sTimeMax into it.
            return 0.0f < this.sec_monsterdata.Value.sTimeBase;
        }
    }

    /// <summary>パッシブスキル一覧</summary>
    public List<int> PassiveSkillIdList
    {
        get { return this.sec_monsterdata.Value.passiveSkillIdList; }
    }

    /// <summary>パッシブスキル発動条件</summary>
    public TeamCondition PassiveCondition
    {
        get { return this.sec_monsterdata.Value.passiveCondition; }
    }

    public int Arousal
    {
        get { return sec_monsterdata.Value.arousal; }
    }

    public int ArousalMax
    {
        get { return sec_monsterdata.Value.arousalMax; }
    }

    /// <summary>スタート時のみ一度だけ呼べる</summary>
    public void Initialize()
    {
		// Fetches the Animation component, then loads battle and skill clips by SkelID and UniqID;
		// UniqID reads mmd, so model data must already be present.
		anims = this.GetComponent<Animation>();

        // バトルモーション取得
		battle_clips = Singleton<ResourceManager>.GetInstance().LoadMotion(Resource.Motion.Category.Battle_e, (int)this.SkelID, this.UniqID);
        // Each non-null clip is renamed to the motion name at its index, registered under that
        // name, and its length is saved for UpdateModel's end-of-motion checks. Null entries are
        // skipped, so their saved lengths are left unchanged.
        if (battle_clips != null)
        {
            for (int i = 0; i < battle_clips.Length; i++)
            {
                if (battle_clips[i] != null)
                {
                    battle_clips[i].name = motion_nameb[i];
                    anims.AddClip(battle_clips[i], battle_clips[i].name);
                    mot_timeb[i] = battle_clips[i].length;
                }
            }
        }

        skill_clips = Singleton<ResourceManager>.GetInstance().LoadMotion(Resource.Motion.Category.Skill_e, (int)this.SkelID, this.UniqID);
        if (skill_clips != null)
        {
            for (int i = 0; i < skill_clips.Length; i++)
            {
                if (skill_clips[i] != null)
                {
                    skill_clips[i].name = motion_names[i];
                    anims.AddClip(skill_clips[i], skill_clips[i].name);
					mot_times[i] = skill_clips[i].length;
                }
            }
        }

        // Creates fresh attack slots; ClearAttackData and the slot loops assume every entry is
        // non-null.
        for (int i = 0; i < attackData.Length; i++)
        {
            attackData[i] = new MonsterModelData.AttackData();
        }
        SetMonsterShader(TOON_ADD_COLOR);
        // The tint starts at black, and the damage flash raises its red channel from there.
        color.r = 0.0f;
        color.g = 0.0f;
        color.b = 0.0f;
    }

    /// <summary>
    /// Does the same slot, shader and tint setup as the end of Initialize, but fetches neither the
    /// Animation component nor any clips; it pairs with SetAnimation, which supplies the clips.
    /// </summary>
    public void Initialize2()
    {
        for (int i = 0; i < attackData.Length; i++)
        {
            attackData[i] = new MonsterModelData.AttackData();
        }
        SetMonsterShader(TOON_ADD_COLOR);
        color.r = 0.0f;
        color.g = 0.0f;
        color.b = 0.0f;
    }

    /// <summary>更新</summary>
    public void UpdateModel()
    {
        // Both secured status objects are refreshed before any state logic reads them.
        this.sec_monsterdata.UpdateSecurity();
        this.sec_workdata.UpdateSecurity();

        // While the wait is running, the whole update is skipped, including countTime, the damage
        // flash and the material write. Once it runs out, it is clamped to 0.
        this.wait -= Time.deltaTime;

        if (this.wait > 0.0f)
        {
            return;
        }
        else
        {
            this.wait = 0;
        }

        this.countTime += Time.deltaTime;

        switch (state)
        {
        case State.Die_e:
            break;

        case State.RecorveryBefore_e:
            break;

        // Entered from DoDieFade with alpha 1 and countTime 0. The alpha drops by 10 × countTime
        // each frame, which accumulates: at 30 fps, the first frame leaves about 0.67 and the
        // second 0, which hides the object. After 0.5 s the state becomes Stop_e.
        case State.FadeOutDie_e:
            sConfig.ShadowUpdate();
            modelAlpha -= 10.0f * countTime;
            if (modelAlpha <= 0.0f)
            {
                modelAlpha = 0.0f;
                SetActiveObject(false);
            }
            if (countTime > 0.5f)
            {
                state = State.Stop_e;
            }
            break;
        // Alpha rises linearly with countTime / fadeTime; with fadeTime 2 it is 0.5 after 1 s.
        // When it reaches 1, the opaque toon shader is restored and the monster waits in
        // Start_Wait_e.
        case State.FadeIn_e:
            modelAlpha = 1.0f / fadeTime * countTime;
            if (modelAlpha >= 1.0f)
            {
                modelAlpha = 1.0f;
                SetMonsterShader(TOON_ADD_COLOR);
                state = State.Start_Wait_e;
            }
            break;

        case State.FadeOut_e:
            // A fixed step per frame, so the fade length depends on frame rate: about 34 frames
            // from full alpha.
            modelAlpha -= 0.03f;
            if (modelAlpha <= 0.0f)
            {
                modelAlpha = 0.0f;
                state = State.Stop_e;
            }
            break;

        case State.Start_Wait_e:
            break;

        case State.Idel_e:
            break;

        // Entered from StartAttack or StartAttackCoopClient when the slot had a delay. When the
        // delay runs out, the queued idle is stopped and DoBattleAttack plays the swing, which
        // moves the state to BattleAttack_e if an attack clip exists.
        case State.BattleAttackDelay_e:
            attackDelay -= Time.deltaTime;
            if (attackDelay < 0.0f)
            {
                attackDelay = 0.0f;
                state = State.Idel_e;
                anims.Stop();
                DoBattleAttack();
            }
            break;

        case State.BattleAttack_e:
			// Returns to idle only while HP is above 0; at zero HP the state is left for the
			// automatic death check below.
			if (mot_timeb[ANIM_B_ATTACK] <= this.countTime && 0 < this.sec_monsterdata.Value.hp)
            {
                CrossFadeIdle();
                state = State.Idel_e;
            }
            break;

        case State.BattleStack_e:
			// Uses the clip length at index 5, the same clip DoStackAttack checks for.
			if (mot_timeb[ANIM_B_POSE] <= this.countTime)
            {
                CrossFadeIdle();
                state = State.Idel_e;
            }
            break;

        // After the damage clip's length has passed, a surviving monster returns to idle. A
        // defeated one drops its queued attacks and dies in the style chosen by disableFadeOut.
        case State.BattleDamage_e:
			if (mot_timeb[ANIM_B_DAMAGE] <= this.countTime)
            {
                if (0 < this.sec_monsterdata.Value.hp)
                {
                    CrossFadeIdle();
                    state = State.Idel_e;
                }
                else
                {
                    ClearAttackData();

                    if (this.disableFadeOut == true)
                    {
                        PlayBasicDie();
                    }
                    else
                    {
                        PlayFadeOutDie();
                    }
                }
            }
            break;

        case State.DieBefore_e:
			// Die_e has no update logic, so the monster rests there once the death clip's length
			// has passed.
			if (mot_timeb[BATTACK_E_MAX] <= this.countTime)
            {
                state = State.Die_e;
            }
            break;

        case State.FadeOutDieBefore_e:
			if (mot_timeb[BATTACK_E_MAX] <= this.countTime)
            {
                // The shadow starts its own shrink, and countTime restarts so that DieReduction_e
                // measures from 0.
                sConfig.DoScaleReduction();
                this.countTime = 0.0f;
                state = State.DieReduction_e;
            }
            break;

        case State.DieReduction_e:
            {
                // Scale shrinks linearly from defaltScale to 0.5 over 0.1 s. With defaltScale 1,
                // at 0.05 s: 1 − (0.5 / 0.1) × 0.05 = 0.75.
                float m = defaltScale - ((defaltScale - 0.5f) / 0.1f) * countTime;
                if (m < 0.5f)
                {
                    m = 0.5f;
                }
                if (m < 0.5f)
                {
                    m = 0.5f;
                }
                // Non-friend groups get a negative x so the model faces the other way; Revival and
                // the escape and come-in scaling use the same sign rule.
                float s = (Group != MonsterModelData.PartyGroup.Friend_e) ? -m : m;

                LocalScale = new Vector3(s, m, m);
                sConfig.ShadowUpdate();
                // At the end of the shrink, the death smoke is spawned through the parent, the
                // transparent fade starts (FadeOutDie_e), and the shadow is hidden.
                if (countTime >= 0.1)
                {
                    Disappearance();
                    DoDieFade();
                    sConfig.DoHide();
                }
            }
            break;

        case State.WinBefore_e:
            // Nothing here changes the state; it only cross-fades to idle once idle is not playing
            // and the attack clip's length has passed.
            if (!anims.IsPlaying("battle_idle"))
            {
                if (mot_timeb[ANIM_B_ATTACK] <= this.countTime)
                {
                    CrossFadeIdle();
                }
            }
            break;

        case State.Win_e:
            // While the win clip is still playing and its length has passed, this cross-fades into
            // the win loop. The state stays Win_e.
            if (anims.IsPlaying(motion_nameb[ANIM_B_WIN]))
            {
                if (mot_timeb[ANIM_B_WIN] <= this.countTime)
                {
                    CrossFadeWinLoop();
                }
            }
            break;

        case State.WinToIdle_e:
            // Entered through ChangeWinOneTime: the same check as Win_e, but it ends in idle
            // instead of the loop.
            if (anims.IsPlaying(motion_nameb[ANIM_B_WIN]))
            {
                if (mot_timeb[ANIM_B_WIN] <= this.countTime)
                {
                    state = State.Idel_e;
                    CrossFadeIdle();
                }
            }
            break;

        case State.SkillFight_e:
            // Chains skill clip 0 into clip 1. countTime started at the frame offset given to
            // DoSkillFight, so the chain point takes that offset into account.
            if (anims.IsPlaying(motion_names[0]))
            {
                if (mot_times[0] <= this.countTime)
                {
                    CrossFadeSkillAnim(1);
                }            
            }            
            break;
        case State.SkillMagic_e:
            // Chains skill clip 2 into clip 3, in the same way as SkillFight_e.
            if (anims.IsPlaying(motion_names[2]))
            {
                if (mot_times[2] <= this.countTime)
                {
                    CrossFadeSkillAnim(3);
                }            
            }            
            break;

            case State.LineComplete_e:
                // Returns to idle once IsPlayWin reports false, meaning the queued win motion
                // started by DoLineCompleteAnim has ended.
                if (!IsPlayWin())
                {
                    CrossFadeIdle();
                    state = State.Idel_e;
                }
            break;

        case State.Escape_e:
                // At the end, countTime is clamped so the final scale is (0, 2 × defaltScale, 0),
                // and the object is hidden. The state remains Escape_e, so the clamp repeats on
                // later frames.
                if (countTime >= ESCAPE_FADE_TIME)
                {
                    countTime = ESCAPE_FADE_TIME;
                    SetActiveObject(false);
                }

                {
                    // Width and depth shrink to 0 while height grows to twice defaltScale. With
                    // scale 1, at 0.1 s: r = 0.5, c = 1.5.
                    float r = defaltScale * (1.0f - countTime / ESCAPE_FADE_TIME);
                    float c = defaltScale * (1.0f + countTime / ESCAPE_FADE_TIME);
                    if (Group == MonsterModelData.PartyGroup.Friend_e)
                    {
                        LocalScale = new Vector3(r, c, r);
                    }
                    else
                    {
                        LocalScale = new Vector3(-r, c, r);
                    }
                }
            break;

        case State.ComeIn_e:
                // Clamping countTime before the colour and scale steps below makes the last frame
                // land exactly on black tint and full defaltScale. At the same time the shadow
                // plays and the state becomes idle.
                if (countTime >= ESCAPE_FADE_TIME)
                {
                    sConfig.Play();
                    countTime = ESCAPE_FADE_TIME;
                    CrossFadeIdle();
                    state = State.Idel_e;
                }

                // The tint fades from the white set by DoComeIn to black: 0.75 at 0.05 s.
                color.r = (ESCAPE_FADE_TIME - countTime) / ESCAPE_FADE_TIME;
                color.g = (ESCAPE_FADE_TIME - countTime) / ESCAPE_FADE_TIME;
                color.b = (ESCAPE_FADE_TIME - countTime) / ESCAPE_FADE_TIME;

                {
                    // This reverses the escape. Width grows from 0 and height shrinks from 2 ×
                    // defaltScale. With scale 1, at 0.05 s: r = 0.25, c = 1.75.
                    float r = (defaltScale * (countTime / ESCAPE_FADE_TIME));
                    float c = defaltScale * (1.0f + 1.0f * ((ESCAPE_FADE_TIME - countTime) / ESCAPE_FADE_TIME));
                    if (Group == MonsterModelData.PartyGroup.Friend_e)
                    {
                        LocalScale = new Vector3(r, c, r);
                    }
                    else
                    {
                        LocalScale = new Vector3(-r, c, r);
                    }
                }
            break;
        }

        // Runs after the state switch on every update. Any Enemy_e or Friend_e monster at zero HP
        // that still counts as alive therefore starts dying, whatever its state. Both death
        // entries move to states that IsAlive rejects, so this triggers once. Other groups are not
        // handled here.
        if (IsAlive() && !IsFriend())
        {
            if (group == MonsterModelData.PartyGroup.Enemy_e && this.sec_monsterdata.Value.hp <= 0)
            {
                ClearAttackData();
                PlayFadeOutDie();
            }

            if (group == MonsterModelData.PartyGroup.Friend_e && this.sec_monsterdata.Value.hp <= 0)
            {
                ClearAttackData();
                PlayBasicDie();
            }
        }

        // フェード
        if (isDamage)
        {
            color.r += addValue;

            if (color.r >= 1.0f)
            {
                color.r = 1.0f;
                addValue = -0.05f;
            }

            if (0 >= color.r)
            {
                color.r = 0.0f;
                addValue = 0;
                isDamage = false;
            }
        }

        // The material is only known after SetMonsterShader has found a renderer; until then no
        // tint or alpha is applied.
        if (this.material != null)
        {
            col = color;
            col.a = modelAlpha;
            material.color = col;
        }
    }

	void OnDestroy()
	{
		// Releases the shared model and motion resources held for this monster's ModelID and
		// SkelID.
		Singleton<MonsterObjectManager>.GetInstance().ReleaseResource( this.ModelID );
		Singleton<MonsterMotionManager>.GetInstance().ReleaseResource( this.SkelID );
		
        this.anims = null;
        if (meshMat != null)
        {
            Destroy(meshMat);
        }
	}

    /// <summary>モンスターオブジェクト</summary>
    public GameObject GetChrObject()
    {
        return monster.gameObject;
    }

    /// <summary>攻撃インジケータ</summary>
    public int GetBattleAttackSE()
    {
        return this.mmd.seID;
    }

    /// <summary>攻撃インジケータ</summary>
    public float GetBattleAttackTime()
    {
        return this.mmd.seTiming;
    }

    /// <summary>
    /// sConfig is used without null checks in FadeOutDie_e, FadeOutDieBefore_e, DieReduction_e and
    /// ComeIn_e, so this must be called before any of those states is reached.
    /// </summary>
    public void SetShadow(EffectPlayer _shadow, ShadowConfig _sConfig)
    {
        this.Shadow = _shadow;
        sConfig = _sConfig;
    }

    /// <summary>
    /// Hiding also stops the shadow, aura and target marker; showing does not restart them.
    /// </summary>
    public void SetActiveObject( bool flg )
    {
        if (this.monster != null)
        {
            VersionUtility.SetActive( this.monster.gameObject, flg );
        }

        if( flg == false )
        {
            if (sConfig != null) sConfig.Stop();
            if (AuraEffect != null) AuraEffect.Stop();
            if (TargetMarker != null) TargetMarker.Stop();
        }
    }

    /// <summary>スケール設定。モデルが負に対応</summary>
    public void SetDefaultScale(Vector3 scale)
    {
        // Height is the model height scaled by scale.y, and GetTopPosition adds it to the model
        // position. The full vector is applied, so a negative x mirrors the model.
        Height = this.modelHeight * scale.y;
        defaltScale = scale.y;
        LocalScale = scale;
    }

    /// <summary>アニメーションの追加</summary>
    public void SetAnimation(AnimationClip[][] animClip, AnimationClip[][] unique)
    {
        // unique[0] overrides battle clips and unique[1] overrides skill clips, index by index.
        // When provided, each override array must be at least as long as the matching default
        // array.
        AnimationClip[] B_Unique = null, S_Unique = null;

        // ユニーク演出がある場合は入れ替え
        if (unique != null)
        {
            B_Unique = unique[0];
            S_Unique = unique[1];
        }

        // The clip arrays are rebuilt at the default arrays' lengths; any clip left null is
        // skipped and keeps its earlier stored length.
        battle_clips = new AnimationClip[animClip[0].Length];
        skill_clips = new AnimationClip[animClip[1].Length];

        // バトル
        for (int i = 0; i < animClip[0].Length; i++)
        {
            if (B_Unique != null && B_Unique[i] != null)
            {
                battle_clips[i] = B_Unique[i];
            }
            else
            {
                battle_clips[i] = animClip[0][i];
            }

            if (battle_clips[i] == null)
            {
                continue;
            }

            // Unlike Initialize, the clip is registered under the motion name without being
            // renamed.
            this.anims.AddClip(battle_clips[i], motion_nameb[i]);
            mot_timeb[i] = battle_clips[i].length;
        }

        // 必殺技
        for (int i = 0; i < animClip[1].Length; i++)
        {
            if (S_Unique != null && S_Unique[i] != null)
            {
                skill_clips[i] = S_Unique[i];
            }
            else
            {
                skill_clips[i] = animClip[1][i];
            }

            if (skill_clips[i] == null)
            {
                continue;
            }

            this.anims.AddClip(skill_clips[i], motion_names[i]);
            mot_times[i] = skill_clips[i].length;
        }
    }

    public void RemoveChrObject()
    {
        // Drops the bone references and puts every attached effect into its None state.
        hipTrn = null;
        rootTrn = null;
        breastTrn = null;
        handRTrn = null;

        if (Shadow != null)
        {
            Shadow.NoneActive();
            Shadow.SetState(EffectPlayer.State.None_e);
        }
        if (AuraEffect != null)
        {
            AuraEffect.NoneActive();
            AuraEffect.SetState(EffectPlayer.State.None_e);
        }
        if (TargetMarker != null)
        {
            TargetMarker.NoneActive();
            TargetMarker.SetState(EffectPlayer.State.None_e);
        }
    }

    /// <summary>攻撃キャンセル</summary>
    public void ClearAttackData()
    {
        // Every slot is cleared, whatever its type or turn.
        for (int i = 0; i < attackData.Length; i++)
        {
            attackData[i].Clear();
        }
    }

    /// <summary>攻撃データ入れ替え</summary>
    public void SetAttackData(MonsterModelData.AttackData[] aDataList)
	{
		// Stores the caller's array itself, so later changes through either reference are shared.
		attackData = aDataList;
	}

	/// <summary>アタックデータ</summary>
	public void Accumulation( int type, int attr, int count, float delay, int turn, float qd_rate, float addMagni2, float atkRate=1.0f )
	{        
		// Only the first free slot is filled. If all slots are in use, nothing is queued, but
		// ClearAIUniqID still runs at the end.
		for ( int i = 0; i < attackData.Length; i++ )
		{
			if ( false == attackData[i].IsUse )
			{       
				var atkInt = (int)this.sec_monsterdata.Value.attack;
				// Attack is scaled and rounded up: attack 125 with atkRate 1.1 gives 137.5, which
				// becomes 138.
				atkInt = Mathf.CeilToInt( atkInt * atkRate ); 
				
				attackData[i].Clear();

				attackData[i].Type      = type;
				attackData[i].Attack    = (uint)atkInt;
				attackData[i].Attr		= this.sec_monsterdata.Value.attr;
				attackData[i].Magni		= 0f;
				attackData[i].MySelf    = this;
                attackData[i].Delay = delay;
                attackData[i].Turn = turn;

                switch (attackData[i].Type)
                {
                    // Type 4 is the battle attack that CheckStartAttack, StartAttack and
                    // CancelAttackData look for. It is aimed at the enemy group and carries this
                    // model's performance data.
                    case 4:

                        attackData[i].MyGroup = this.group;
                        attackData[i].TargetGroup = MonsterModelData.PartyGroup.Enemy_e;
                        attackData[i].SetBattleAttack(this.mmd.performance);
                        break;

					default:break;
				}

				// 連撃倍率（ライン倍率）
				switch (count)
				{
					// Chain multiplier: counts 1 to 4 give 1.00, 1.03, 1.05 and 1.06; 0 or less
					// gives 1.00, and anything above 4 gives 1.06.
					case 1: 	attackData[i].Magni = 1.00f;	break;
					case 2: 	attackData[i].Magni = 1.03f;	break;
					case 3:		attackData[i].Magni = 1.05f;	break;
					case 4: 	attackData[i].Magni = 1.06f;	break;
                    default:
                        if(count <= 0)                      attackData[i].Magni = 1.00f;
                        if(4 < count)                       attackData[i].Magni = 1.06f;
                        break;
				}

				// ＱＴＥ等倍率が追加
				if (qd_rate < 0f)
				{
					// A negative QTE rate is treated as 0; addMagni2 is added unclamped. With
					// count 3, qd_rate 0.2 and addMagni2 0.1, Magni is 1.35.
					qd_rate = 0f;
				}

				attackData[i].Magni += qd_rate; 

                //属性ボーナスなどで乗る倍率
                attackData[i].Magni += addMagni2;
                
				break;
			}
		}

        //戦闘アクション開始
        ClearAIUniqID();
    }

    public void AttackCountStart(int delayTime = 0)
    {
        // The counter starts from the status attackTime plus any extra delay; with attackTime 3 it
        // starts at 3. The display value is not updated here.
        this.sec_monsterdata.Value.nowAtkTime = this.sec_monsterdata.Value.attackTime + delayTime;

        //1カウント以上の場合、風船を開く
        if (this.sec_monsterdata.Value.nowAtkTime > 1f && this.Group == MonsterModelData.PartyGroup.Enemy_e)
        {
            // Only enemies whose counter starts above 1 get a balloon, addressed by ModelIndex.
            this.parent.FadeInEnemyBalloon(this.ModelIndex);
        }
    }

    public void SetAttackCountDisp()
    {
        // Copies the real counter into the display counter that AttackWaitDisp reads.
        this.sec_monsterdata.Value.nowDispAtkTime = this.sec_monsterdata.Value.nowAtkTime;
    }

    /// <summary>勝利モーション</summary>
    public void ChangeWin(bool fade = true)
    {			
        // The state becomes Win_e even without a win clip (index 8 = ANIM_B_WIN). countTime is
        // reset and the motion played only when the clip exists.
        state = State.Win_e;
        if (battle_clips != null && battle_clips[8] != null)
        {
            countTime = 0.0f;
            if (fade)
            {
                CrossFadeWin();
            }
            else
            {
                PlayWin();
            }
        }
    }

    /// <summary>勝利モーションを1度だけ。フェードなし</summary>
    public void ChangeWinOneTime(bool fade = true)
    {
        ChangeWin(fade);
		// Replaces the Win_e set by ChangeWin, so UpdateModel ends the motion in idle instead of
		// the win loop.
		state = State.WinToIdle_e;        
    }

    /// <summary>戦闘開始待機状態にする事でAIの反応を一時停止する</summary>
    public void ChangeStartWait()
    {
        state = State.Start_Wait_e;
    }

    /// <summary>アタックデータがあるか</summary>
    public bool CheckAccumulation()
    {
        // True if any slot is in use, whatever its type or turn.
        for (int i = 0; i < attackData.Length; i++)
        {
            if (attackData[i].IsUse)
            {
                return true;
            }
        }

        return false;
    }

	/// <summary>アタックデータがあるか</summary>
	public bool CheckAccumulation( int turn )
	{
		for ( int i = 0; i < attackData.Length; i++ )
		{
			// Matches slots due at or before the given turn.
			if ( attackData[i].IsUse && attackData[i].Turn <= turn )
			{
				return true;
			}
		}
		
		return false;
	}

	/// <summary>今敵モンスターが攻撃すべき状態か</summary>
	public bool CheckEnemyAttack()
	{
		// Checks only the alive state and the counter; despite the name, the group is not tested.
		if ( false == this.IsAlive() )
		{
			return false;
		}
		
		if ( 0.0f >= this.sec_monsterdata.Value.nowAtkTime )
		{
			return true;
		}
		
		return false;
	}

	/// <summary>アタックデータがあるか</summary>
	public bool CheckAttackCountType( int type )
	{
		switch (type)
		{
			case COUNT_TYPE_TURN:
				// A turn tick (type 1) matches countType 1 or 2, and a time tick (type 2) matches
				// 3 or 4; any other type returns false.
				if (COUNT_TYPE_TURN == this.sec_monsterdata.Value.countType ||
					TIMING_TURN_TIME == this.sec_monsterdata.Value.countType )
                {
                    return true;
                }
                return false;

			case COUNT_TYPE_TIME:
				if (TIMING_TIME_BOTH == this.sec_monsterdata.Value.countType||
					TIMING_TIME_TURN == this.sec_monsterdata.Value.countType )
                {
                    return true;
                }
                return false;
			
            default:break;
		}

        return false;
    }


	/// <summary>アタックデータがあるか</summary>
	public bool CheckSkillCountType( int type )
	{
		switch (type)
		{
			case COUNT_TYPE_TURN:
				// For skills, a turn tick matches countType 1 or 3, and a time tick matches 2 or
				// 4.
				if (COUNT_TYPE_TURN == this.sec_monsterdata.Value.countType ||
					TIMING_TIME_TURN == this.sec_monsterdata.Value.countType )
				{
					return true;
				}
				return false;
				
			case COUNT_TYPE_TIME:
				if (TIMING_TIME_BOTH == this.sec_monsterdata.Value.countType||
				    TIMING_TURN_TIME == this.sec_monsterdata.Value.countType )
				{
					return true;
				}
				return false;
				
			default:break;
		}
		
		return false;
	}

    /// <summary>攻撃時間</summary>
    public bool CheckStartAttack(int turn)
    {
        for (int i = 0; i < attackData.Length; i++)
        {
            // Uses the same condition as StartAttack: a used type 4 slot whose turn equals the
            // given turn exactly.
            if (attackData[i].IsUse && attackData[i].Type == 4 && attackData[i].Turn == turn)
            {
                return true;
            }
        }

        return false;
    }


    /// <summary>攻撃データの数</summary>
    public int GetAttackDataCount()
    {
        int count = 0;

        for (int i = 0; i < attackData.Length; i++)
        {
            if (attackData[i].IsUse)
            {
                count++;
            }
        }

        return count;
    }        

    /// <summary>エフェクト一覧</summary>
    public List<string> GetEffectName()
    {
        // Names come in performance order from every entry in use, so duplicates are kept.
        List<string> list = new List<string>();
        for (int i = 0; i < mmd.performance.Length; i++)
        {
            if (mmd.performance[i].isUse)
            {
                list.Add(mmd.performance[i].effectName);
            }
        }
        return list;
    }

    /// <summary>シェーダー変更</summary>
    public void SetMonsterShader(Shader shader)
    {
        // The first call looks up a SkinnedMeshRenderer among the children and caches it; if none
        // is found, neither material nor shader changes. Reading Renderer.material gives the
        // renderer its own material instance, so tint and alpha changes affect only this monster.
        if (comp == null)
        {
            SkinnedMeshRenderer smRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
            if (smRenderer != null)
            {
                comp = smRenderer;
                material = comp.material;
                comp.material.shader = shader;
            }
        }
        else
        {
            material = comp.material;
            comp.material.shader = shader;
        }
    }

    public void SetBattleQuest(BattleQuest obj)
    {
        parent = obj;
    }

    public void SetParent(Transform t)
    {
        this.transform.parent = t;
    }

    /// <summary>ステータス</summary>
    public void SetStatus(TmpMonsterStatus status)
    {
        // Copies the listed fields one by one. The attack counters, height, monsterType,
        // isDeadTurn, useActCount, atkNum and isInvincibleTurnCount are not copied. The passive
        // list and condition are reference types, so they are shared with the source status.
        this.sec_monsterdata.Value.id = status.id;
        this.sec_monsterdata.Value.modelID = status.modelID;
        this.sec_monsterdata.Value.maxHp = status.maxHp;
        this.sec_monsterdata.Value.mstMaxHp = status.mstMaxHp;
		this.sec_monsterdata.Value.hp = status.hp;
        this.sec_monsterdata.Value.original = status.original;
		this.sec_monsterdata.Value.attack = status.attack;
    	this.sec_monsterdata.Value.defense = status.defense;
        this.sec_monsterdata.Value.attackTime = status.attackTime;
		this.sec_monsterdata.Value.attr = status.attr;
        this.sec_monsterdata.Value.skillIdLeader = status.skillIdLeader;
        this.sec_monsterdata.Value.skillIdUse = status.skillIdUse;
        this.sec_monsterdata.Value.skillLvUse = status.skillLvUse;
        this.sec_monsterdata.Value.sTimeMax = status.sTimeMax;
        this.sec_monsterdata.Value.sTime = status.sTime;
        this.sec_monsterdata.Value.scale = status.scale;
        this.sec_monsterdata.Value.money = status.money;
        this.sec_monsterdata.Value.aura = status.aura;
        this.sec_monsterdata.Value.postTag = status.postTag;
        this.sec_monsterdata.Value.countType = status.countType;
        this.sec_monsterdata.Value.aiActId = status.aiActId;
        this.sec_monsterdata.Value.useSkillCount = status.useSkillCount;
        this.sec_monsterdata.Value.sTimeBase = status.sTimeBase;
        this.sec_monsterdata.Value.passiveSkillIdList = status.passiveSkillIdList;
        this.sec_monsterdata.Value.passiveCondition = status.passiveCondition;
        this.sec_monsterdata.Value.arousal = status.arousal;
        this.sec_monsterdata.Value.arousalMax = status.arousalMax;

		// Attributes 1 to 7 map to effect rows 0 to 6. Any other value, including 0 (which wraps
		// around during the uint subtraction), uses row 0.
		int attrIndex = ( int )( this.sec_monsterdata.Value.attr - 1 );	// 1originになっている部分対処
		if ( ( attrIndex < 0 ) || ( 7 <= attrIndex ) ) {
				attrIndex = 0;
		}

		string[] str = EffectPlayer.ATTACK_EFCT_NAME[attrIndex];

        // The status is already stored when mmd is null; only the effect setup is skipped.
        if (mmd == null)
            return;

        // The attribute's effect names fill the performance entries from index 0 onwards as used
        // effects aimed at the enemy group. The first two also get a 0.4 firing time.
        for (int i = 0; i < str.Length; i++)
        {
            mmd.performance[0 + i].effectName = str[i];
            mmd.performance[0 + i].type = EffectPlayer.TargetType.Target_e;
            mmd.performance[0 + i].targetGroup = MonsterModelData.PartyGroup.Enemy_e;
            mmd.performance[0 + i].isUse = true;

            if (i < 2)
            {
                mmd.performance[0 + i].fireTime = 0.4f;
            }            
        }

        // Entry 2, when in use, is turned into an effect played on the monster itself;
        // SubEffectName and SubEffectTiming read this entry.
        if (mmd.performance[2].isUse)
        {
            mmd.performance[2].type = EffectPlayer.TargetType.My_e;
            mmd.performance[2].targetGroup = MonsterModelData.PartyGroup.Other_e;
        }
    }

    /// <summary>モンスターステータス</summary>
    public void SetMonsterStatus(MonsterData.Info info ,int level , int leader , int arousal = 0 ,int arousalmax = 0)
    {
        // All four HP values start at the master HP for this level and arousal. Skill timing,
        // countType and aiActId are left as they were.
        this.sec_monsterdata.Value.id = info.monsterId;
        this.MaxHP = info.getHitPoint(level , arousal);
        this.sec_monsterdata.Value.mstMaxHp = MaxHP;
        this.sec_monsterdata.Value.hp = MaxHP;
        this.sec_monsterdata.Value.original = MaxHP;
        this.sec_monsterdata.Value.attack = info.getAttackPoint(level, arousal);
        this.sec_monsterdata.Value.defense = info.getDefensePoint(level, arousal);
		this.sec_monsterdata.Value.attr = info.attribute;
        this.sec_monsterdata.Value.skillIdLeader = leader;
        this.sec_monsterdata.Value.arousal = arousal;
        this.sec_monsterdata.Value.arousalMax = arousalmax;

    }


    public void DoFadeIn(float time)
    {
		// The object is shown with the transparent shader, and alpha 0 is written at once, so no
		// frame appears at full opacity before FadeIn_e starts raising it.
		VersionUtility.SetActive( gameObject, true );
        SetMonsterShader(TRANS);
        modelAlpha = 0.0f;
        if (material != null)
        {
            col = material.color;
            col.a = modelAlpha;
            material.color = col;
        }
        countTime = 0.0f;
        fadeTime = time;
        state = State.FadeIn_e;
    }

    /// <summary>
    /// Passing true also enters BattleDamage_e, but countTime is not reset here; DoDamageMotion
    /// resets it before calling.
    /// </summary>
    public void DoDamageFade(bool flag)
    {
        if (flag == true)
        {
            state = State.BattleDamage_e;
        }
        isDamage = true;
        color.r = 0.0f;
        // Starts the flash at black with a rise of 0.08 per frame.
        addValue = 0.05f + 0.03f;
    }
    public ulong DoDamage(ulong damage, bool mot)
    {
        // Damage is capped at the remaining HP: with hp 300 and damage 500, 300 is removed, hp
        // becomes 0, IsDeadTurn is set, and 300 is returned. A monster already at 0 takes nothing
        // and returns 0. original is not touched.
        if (0 < this.sec_monsterdata.Value.hp)
        {
            // HP 以上のダメージは無効
            ulong real_damage = (damage >= this.sec_monsterdata.Value.hp) ? this.sec_monsterdata.Value.hp : damage;

            this.sec_monsterdata.Value.hp = CommonUtility.SafeUintSubUlong(this.sec_monsterdata.Value.hp, real_damage);


            // The damage motion plays only when idle, asked for, and a damage clip exists;
            // otherwise only the red flash plays, and the state stays as it is.
            if (IsIdle() && mot != false )
            {
				if ( battle_clips != null && battle_clips[ANIM_B_DAMAGE] != null )
                {
                    DoDamageMotion();
                }
                else
                {
                    DoDamageFade(false);
                }
            }
            else
            {
                DoDamageFade(false);
            }

            if (this.sec_monsterdata.Value.hp <= 0)
            {
                this.IsDeadTurn = true;
            }

            return real_damage;
        }

        return 0;
    }

    /// <summary>実ダメージとは別の仮想HP</summary>
    public ulong DoDamageOriginal(ulong damage)
    {
        // Works on the separate original HP with the same cap; hp itself is not reduced here,
        // though IsDeadTurn is set if hp is already 0.
        if (0 < this.sec_monsterdata.Value.original)
        {
            // HP 以上のダメージは無効
            ulong real_damage = (damage >= this.sec_monsterdata.Value.original) ? this.sec_monsterdata.Value.original : damage;

            this.sec_monsterdata.Value.original = CommonUtility.SafeUintSubUlong(this.sec_monsterdata.Value.original, real_damage);

            if (this.sec_monsterdata.Value.hp <= 0)
            {
                this.IsDeadTurn = true;
            }
            return real_damage;
        }

        return 0;
    }
    public ulong SubHitPoint(ulong damage)
    {
        // The amount actually removed from original is then also subtracted from hp through
        // SafeUintSubUlong.
        ulong r = DoDamageOriginal(damage);
        sec_monsterdata.Value.hp = CommonUtility.SafeUintSubUlong(this.sec_monsterdata.Value.hp, r);

        if (this.sec_monsterdata.Value.hp <= 0)
        {
            this.IsDeadTurn = true;
        }
        return r;
    }
    /// <summary>攻撃力を考慮しないでダメージ</summary>
    public ulong ForceDamage(ulong damage)
    {
        // After original is reduced, hp is overwritten with it, so any difference between the two
        // values is discarded.
        ulong r = DoDamageOriginal(damage);
        this.sec_monsterdata.Value.hp = this.sec_monsterdata.Value.original;
        if (this.sec_monsterdata.Value.hp <= 0)
        {
            this.IsDeadTurn = true;
        }
        return r;
    }
    /// <summary>スキルエフェクトのダメージ用</summary>
    public uint GetFixDamage(uint damage)
    {
        // Only computes the capped amount; HP is not changed.
        uint r = (damage >= this.sec_monsterdata.Value.hp) ?
                    this.sec_monsterdata.Value.hp :
                    damage;

        return r;
    }

    /// <summary>HP上限を考慮しない回復</summary>
    public ulong DoRecovery(ulong recovery, bool limitOver = false)
    {
        ulong real;
        //通常処理
        if (limitOver == false)
        {
            // The limit is measured from original, not hp. With MaxHP 1000 and original 900, 300
            // recovery becomes 100; with original already at MaxHP, it becomes 0. limitOver skips
            // the cap.
            real = (OriginalHP + recovery >= MaxHP) ? ((OriginalHP >= MaxHP) ? 0 : (MaxHP - OriginalHP)) : recovery;
        }
        else
        {
            real = recovery;
        }

        // The same amount is added to both hp and original, capped at uint.MaxValue.
        this.sec_monsterdata.Value.hp = CommonUtility.SafeUintAddUlong(this.sec_monsterdata.Value.hp, real, uint.MaxValue);
        this.sec_monsterdata.Value.original = CommonUtility.SafeUintAddUlong(this.sec_monsterdata.Value.original, real, uint.MaxValue);

        return real;
    }

    public ulong ForceRecovery(ulong recovery, bool limitOver = false)
    {
        ulong real;
        //通常処理
        if (limitOver == false)
        {
            real = (OriginalHP + recovery >= MaxHP) ? ((OriginalHP >= MaxHP) ? 0 : (MaxHP - OriginalHP)) : recovery;
        }
        else
        {
            real = recovery;
        }

        // Raises original, then sets hp equal to it, discarding any earlier difference between
        // them.
        this.sec_monsterdata.Value.original = CommonUtility.SafeUintAddUlong(this.sec_monsterdata.Value.original, real, uint.MaxValue);
        this.sec_monsterdata.Value.hp = this.sec_monsterdata.Value.original;

        return real;
    }

    /// <summary>疑似HPを現在HPに指せる</summary>
    public void ForceAsyncHP()
    {
        // hp takes the original value; if that is 0, the monster is marked as defeated this turn.
        this.sec_monsterdata.Value.hp = this.sec_monsterdata.Value.original;
        if (this.sec_monsterdata.Value.hp <= 0)
        {
            this.IsDeadTurn = true;
        }
    }

    public void DoDamageMotion()
    {
        // countTime is reset before entering BattleDamage_e, so the damage clip's length is
        // measured from now.
        countTime = 0.0f;
        anims.Stop();
        CrossFadeDamageSmall();
        DoDamageFade(true);
    }

    public void DoEscape()
    {
        // UpdateModel's Escape_e branch shrinks and then hides the model.
        countTime = 0.0f;
        state = State.Escape_e;
    }

    public void DoComeIn()
    {
        countTime = 0.0f;
        color.r = 1.0f;
        color.g = 1.0f;
        color.b = 1.0f;
        // Starting scale for ComeIn_e: zero width and depth, and double height, with a white tint
        // that the update fades to black.
        LocalScale = new Vector3(0.0f, defaltScale * 2.0f, 0.0f);
        SetActiveObject(true);
        state = State.ComeIn_e;
    }

    private void DoDieFade()
    {
        // Switches to the transparent shader at full alpha so FadeOutDie_e can lower the alpha.
        SetMonsterShader(TRANS);
        modelAlpha = 1.0f;
        if (material != null)
        {
            col = material.color;
            col.a = modelAlpha;
            material.color = col;
        }
        countTime = 0.0f;
        state = State.FadeOutDie_e;
    }

    private void Disappearance()
    {
        parent.DoDieSmoke(this);
    }        

    public void DoBattleAttack()
    {
		// With an attack clip present: if the attack motion ("battle_attack1") is already playing,
		// idle is queued after it; otherwise the attack is queued. In both cases the display
		// counter is synced and the state becomes BattleAttack_e. Without the clip, it only
		// cross-fades to idle and the state is unchanged.
		if ( battle_clips != null && battle_clips[ANIM_B_ATTACK] != null )
        {
            if (anims.IsPlaying("battle_attack1"))
            {
                countTime = 0.0f;
                CrossFadeQueuedIdle();
            }
            else
            {
                countTime = 0.0f;
                CrossFadeQueuedAttack();
            }
            SetAttackCountDisp();
            state = State.BattleAttack_e;
        }
        else
        {
            CrossFadeIdle();
        }
    }

    public void DoStackAttack()
    {
        // Checks the clip at index 5, the same index whose length BattleStack_e waits for.
        if (battle_clips != null && battle_clips[5] != null)
        {
            if (anims.IsPlaying("battle_attack1"))
            {
                countTime = 0.0f;
                CrossFadeQueuedStack();
            }
            else
            {
                countTime = 0.0f;
                CrossFadeStack();
            }
            state = State.BattleStack_e;
        }
        else
        {
            CrossFadeIdle();
        }
    }

    public void DoSkillFight(int frame)
    {
        if (skill_clips != null && skill_clips[0] != null)
        {
            // Frames are converted at 30 per second (frame 15 gives 0.5 s). The clip time and
            // countTime share this offset so the chain to clip 1 lines up; nothing happens if clip
            // 0 is missing.
            countTime = frame / 30.0f;
            state = State.SkillFight_e;
            SetSkillAnimTime(0, countTime);
            CrossFadeSkillAnim(0);
        }
    }

    public void DoSkillMagic(int frame)
    {
        if (skill_clips != null && skill_clips[2] != null)
        {
            // Same as DoSkillFight but for skill clips 2 and 3.
            countTime = frame / 30.0f;
            state = State.SkillMagic_e;
            SetSkillAnimTime(2, countTime);
            CrossFadeSkillAnim(2);
        }
    }
    
    public bool DoLineCompleteAnim()
    {
        // Returns false without changing state if the win motion is already playing.
        if (IsPlayWin())
        {			
            return false;
        }

        {
            countTime = 0.0f;
            CrossFadeQueuedWin();
            state = State.LineComplete_e;
            return true;
        }
    }

    public Vector3 GetTopPosition()
    {
        Vector3 result;

        if (monster != null)
        {
            // The point above the model's position is found by adding Height; without a model the
            // origin is returned.
            Vector3 pos = monster.position;
            result = new Vector3(
                            pos.x,
                            monster.position.y + this.Height,
                            pos.z);
        }
        else
        {
            result = new Vector3(0f, 0f, 0f);
        }

        return result;
    }

    /// <summary>生存してるか</summary>
    public bool IsAlive()
    {
        // Life is judged by state, not by HP. Stop_e, the death states and Friend_e are not alive;
        // every other state, including Start_Wait_e and the fade states, is.
        switch (this.state)
        {
        case State.Stop_e:
        case State.Die_e:
        case State.FadeOutDie_e:
        case State.DieBefore_e:
        case State.FadeOutDieBefore_e:
        case State.DieReduction_e:
        case State.Friend_e:
            return false;

        default:
            return true;
        }
    }

    public bool IsAliveOriginal()
    {
        // Judged by the separate original HP only.
        return 0 < sec_monsterdata.Value.original;
    }

    /// <summary>待機状態確認</summary>
    public bool IsIdle()
    {
        return state == State.Idel_e;
    }

    /// <summary>ストップ状態確認</summary>
    public bool IsStop()
    {
        return state == State.Stop_e;
    }

    /// <summary>戦闘開始待機状態か確認</summary>
    public bool IsStartWait()
    {
        return state == State.Start_Wait_e;
    }

    /// <summary>死亡状態確認</summary>
    public bool IsDie()
    {
        return state == State.Die_e;
    }

    /// <summary>フレンドモンスターか</summary>
    public bool IsFriend()
    {
        return isFriend;
    }


    /// <summary>必殺スキルが使用可能か</summary>
    public bool IsUseSkill(bool checkTime = true)
    {
        // A SkillID of 0 means no skill. Under the debug skill-free flag, or when checkTime is
        // false, any other skill is usable. Otherwise sTime must be exactly 0, which the clamping
        // in the skill time methods can reach.
        if (SkillID == 0)
        {
            return false;
        }

        if (Debug.isDebugBuild == true)
        {
            var conf = AccessInstance<Configure>.access();
            if (conf.isSafeSkillFree() == true)
            {
                return true;
            }
        }

        if (checkTime == false)
        {
			return true;
		}

		return this.sec_monsterdata.Value.sTime == 0f;
    }

    /// <summary>攻撃まで</summary>
    public void SubAttackWait(int type, float value)
    {
        // Only counts down when the tick kind matches this monster's countType. The counter is
        // clamped at 0 (1.5 minus 2 gives 0), then copied to the display value.
        if (false == CheckAttackCountType(type))
            return;

        this.sec_monsterdata.Value.nowAtkTime -= value;
        if (this.sec_monsterdata.Value.nowAtkTime <= 0.0f)
        {
            this.sec_monsterdata.Value.nowAtkTime = 0.0f;
        }

        this.sec_monsterdata.Value.nowDispAtkTime = this.sec_monsterdata.Value.nowAtkTime;
    }

    /// <summary>必殺スキルまで</summary>
    public void SubSkillTime(int type, float value)
    {
		// Skipped when the skill timer is disabled or the tick kind does not match; unlike the
		// one-argument overload, leader skills are not excluded here.
		if ( false == this.IsSkillTimeMax ) {
			return;
		}

        if (false == CheckSkillCountType(type)) 
        {
			return;
		}
		SkillTime -= value;
        if (SkillTime < 0.0f)
        {
            SkillTime = 0.0f;
        }
	}

    /// <summary>HPがしっかり戻っているか</summary>
    public void Cancel(bool deadMotion)
    {
        // The state is not changed. A surviving monster cross-fades to idle; a defeated one is
        // only hidden, and only when deadMotion is true and the state still counts as alive.
        if (0 < this.sec_monsterdata.Value.hp)
        {
            CrossFadeIdle();
        }
        else
        {
            if (deadMotion == false) return;

            if (IsAlive())
            {
                SetActiveObject(false);
            }
        }
    }

    /// <summary>キャンセル時の回復ダメージを算出</summary>
    public ulong GetCancalDamage()
    {
        // Returns how far hp is above original and then lowers hp to original: hp 800 with
        // original 650 returns 150 and leaves 650.
        ulong dm = (this.sec_monsterdata.Value.original >= this.sec_monsterdata.Value.hp) ?
                    0 :
                    this.sec_monsterdata.Value.hp - this.sec_monsterdata.Value.original;

        this.sec_monsterdata.Value.hp = this.sec_monsterdata.Value.original;

        return dm;
    }

    /// <summary>即死させる</summary>
    public void Kill(bool visible)
    {
        // Both HP values go to 0. A visible kill leaves the monster in Idel_e, so the automatic
        // check in UpdateModel then starts its death sequence. A hidden kill goes straight to
        // Stop_e with no death motion.
        HP = 0;
        OriginalHP = 0;
        SetActiveObject(visible);
        if (visible == true)
        {
            state = State.Idel_e;
        }
        else
        {
            //今は崖の下をみてる モデルは消してる    
            state = State.Stop_e;
        }
    }

    /// <summary>アニメーション存在チェック</summary>
    private bool BattleAnimationExits(int num)
    {
        // Scans every registered AnimationState by name; the skill version below does the same
        // with the skill names.
        foreach (AnimationState item in anims)
        {
            if (item.name.Equals(motion_nameb[num]))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>アニメーション存在チェック</summary>
    private bool SkillAnimationExits(int num)
    {
        foreach (AnimationState item in anims)
        {
            if (item.name.Equals(motion_names[num]))
            {
                return true;
            }
        }
        return false;
    }

    public void PlayAnimation(int number)
    {
        // Unlike the skill versions, no existence check is made before playing.
        anims.Play(motion_nameb[number]);
    }

    public void StopAnimation()
    {
        anims.Stop();
    }

    public static string GetAnimationName(int number)
    {
        // A fixed table of 12 names for indices 0 to 11; any other index throws from the array
        // access.
        string[] data = 
        {
			"battle_idle"      ,
			"battle_walk"      ,
            "battle_step1"     ,
            "battle_step2"     ,
            "battle_attack1"   ,
            "battle_attack3"   ,
            "battle_damage1"   ,
            "battle_damage3"   ,
            "battle_win1"		,
            "battle_win1loop"	,
            "battle_death1"		,
            "battle_Accent1"
        };

        return data[number];
    }        

    public void PlayFadeOutDie()
    {
        // Alpha is set to full for the later transparent fade. FadeOutDieBefore_e waits for the
        // death clip, and an enemy's count balloon is closed.
        this.countTime = 0.0f;
        modelAlpha = 1.0f;
        state = State.FadeOutDieBefore_e;
        CrossFadeDeath();
        if (Group == MonsterModelData.PartyGroup.Enemy_e)
        {
            this.parent.FadeOutEnemyBalloon(this.ModelIndex);
        }
    }

    public void PlaySkillAnimation(int number)
    {
        if (SkillAnimationExits(number))
        {
            anims.Play(motion_names[number]);
        }
    }

    public void CrossFadeSkillAnim(int number)
    {
        if (SkillAnimationExits(number))
        {
            anims.CrossFade(motion_names[number]);
        }
    }

    public void SetSkillAnimTime(int number, float time)
    {
        // Requires the named skill clip to be registered; DoSkillFight and DoSkillMagic call it
        // only after checking that the clip exists.
        anims[motion_names[number]].time = time;
    }

    public void PlayBasicDie()
    {
        // After the death clip's length, DieBefore_e moves to Die_e with no fade or shrink.
        this.countTime = 0.0f;
        state = State.DieBefore_e;
        CrossFadeDeath();
    }

    /// <summary>復活</summary>
    public void Revival(bool fade = true)
    {
        // Restores state, visibility, both HP values, full alpha and the mirrored default scale.
        // The shader and tint are left as they were.
        state = State.Idel_e;
        SetActiveObject(true);
        HP = this.MaxHP;
        OriginalHP = this.MaxHP;
        modelAlpha = 1.0f;
        float s = (Group != MonsterModelData.PartyGroup.Friend_e) ? -defaltScale : defaltScale;
        LocalScale = new Vector3(s, defaltScale, defaltScale);

        if (fade)
        {
            CrossFadeIdle();
        }
        else
        {
            PlayIdle();
        }
    }

    /// <summary>デバッグ用復活</summary>
    public void DebugRevival()
    {
        // Same reset as Revival, but without showing the object or playing a motion.
        state = State.Idel_e;
        HP = this.MaxHP;
        OriginalHP = this.MaxHP;
        modelAlpha = 1.0f;
        float s = (Group != MonsterModelData.PartyGroup.Friend_e) ? -defaltScale : defaltScale;
        LocalScale = new Vector3(s, defaltScale, defaltScale);
    }

	/// <summary>攻撃開始</summary>
	public float StartAttack( int turn )
	{
        float addTime = 0.0f;

        for (int i = 0; i < attackData.Length; i++)
        {
			// Handles the first used type 4 slot due exactly on this turn and ignores the rest.
			// The returned time is the delay plus 0.4 s (delay 0.5 returns 0.9), or 0 if no slot
			// matched.
			if (attackData[i].IsUse && attackData[i].Type == 4 && attackData[i].Turn == turn)
            {
                bool attack = parent.DoBattleAttack(attackData[i]);
                attackDelay = attackData[i].Delay;
                addTime = attackData[i].Delay + 0.4f; //開始素振り時間
                // The slot is cleared before the result is checked, so an attack the parent
                // rejects is still used up, just without any animation.
                attackData[i].Clear();

                if (attack == false) break; //攻撃無効

                // With no delay the swing plays at once; otherwise idle is queued and
                // BattleAttackDelay_e counts the delay down.
                if (attackDelay == 0.0f)
                {
                    DoBattleAttack();
                }
                else
                {
                    CrossFadeQueuedIdle();
                    state = State.BattleAttackDelay_e;
                }
                break;
            }
        }
        return addTime;
    }
    /// <summary>攻撃開始</summary>
    public float StartAttackCoopClient(int turn)
    {
        float addTime = 0.0f;

        for (int i = 0; i < attackData.Length; i++)
        {
            // Same slot selection and animation as StartAttack, but without asking the parent to
            // resolve the attack, so the motion always plays.
            if (attackData[i].IsUse && attackData[i].Type == 4 && attackData[i].Turn == turn)
            {
                attackDelay = attackData[i].Delay;
                addTime = attackData[i].Delay + 0.4f; //開始素振り時間
                attackData[i].Clear();

                if (attackDelay == 0.0f)
                {
                    DoBattleAttack();
                }
                else
                {
                    CrossFadeQueuedIdle();
                    state = State.BattleAttackDelay_e;
                }
                break;
            }
        }
        return addTime;
    }
    public void CancelAttackData()
    {
        for (int i = 0; i < attackData.Length; i++)
        {
            // Every used type 4 slot is handed to the parent's cancel handling and then cleared,
            // whatever its turn.
            if (attackData[i].IsUse && attackData[i].Type == 4)
            {
                parent.DoCancelModelAD(attackData[i]);
                attackData[i].Clear();
            }
        }

		sec_monsterdata.Value.nowDispAtkTime = AttackWait;		// クイック魔法用つり対処
    }

	/// <summary>攻撃解約</summary>
	public void ReleaseAttack( int turn )
	{
		for ( int i = 0; i < attackData.Length; i++ )
		{
			// Type 0 slots due at or before the turn are marked cancelled, still passed to the
			// parent's attack handler, and then cleared.
			if ( attackData[i].IsUse && attackData[i].Type == 0 && attackData[i].Turn <= turn )
			{
                attackData[i].IsCancel = true;
                parent.DoBattleAttack( attackData[i] );
                attackData[i].Clear();
            }
        }

        SetAttackCountDisp();

        attackDelay = 0.0f;

        // Every state except BattleDamage_e is replaced by Idel_e.
        if (state != State.BattleDamage_e)
        {
            state = State.Idel_e;
        }
    }

    public void SetAdjustHP(uint _max)
    {
        // See TmpMonsterStatus.SetAdjustHP for the arithmetic.
        sec_monsterdata.Value.SetAdjustHP(_max);
    }

	public void AddSkillTimeMax( float val, bool resetTime, int firstTurn = -1 )
	{
		this.sec_monsterdata.Value.addSkillTimeMax( val, resetTime, firstTurn );
	}

	public void AddSkillTimeMaxRate( float val, bool resetTime, int firstTurn = -1 )
	{
		this.sec_monsterdata.Value.addSkillTimeMaxRate( val, resetTime, firstTurn );
	}

    public TmpMonsterStatus CloneStatus()
    {
        // MemberwiseClone gives a shallow copy, so the lists and dictionary inside are shared with
        // the live status.
        return this.sec_monsterdata.Value.Clone() as TmpMonsterStatus;
    }

    /// <summary>キャラクターのアタックをずらす。コボルトのスキルを参照。</summary>
    public void DoAttackDelay(int power = 1)
    {
        // Both counters move together with no upper limit.
        this.sec_monsterdata.Value.nowAtkTime += power;
        this.sec_monsterdata.Value.nowDispAtkTime += power;
    }

    /// <summary>スキルのターンを遅延(定数)</summary>
    public void DoSkillDelayConst(float power)
    {
		// Adds, then floors, then clamps to 0..SKILL_TIME_MAX: 3.5 plus 2 gives 5. The
		// timer-enabled check is not made here.
		this.SkillTime += power;

        this.SkillTime = Mathf.Floor(this.SkillTime);           // ブレイブ怠惰王対処

        if (this.SkillTime >= SKILL_TIME_MAX)
        {   //SkillTimeの上限値                    参照:mstDevilTrapBrave.csv
            this.SkillTime = SKILL_TIME_MAX;
        }
        if (this.SkillTime <= 0)
        {
            this.SkillTime = 0;
        }
	}

    /// <summary>スキルのターンを遅延(%)</summary>
    public void DoSkillDelayRate(float power)
    {
        // Grows relative to the current value: sTime 6 with power 0.5 gives 9.
        this.SkillTime += (this.SkillTime * power);
        this.SkillTime = Mathf.Floor(this.SkillTime);

        if (this.SkillTime >= SKILL_TIME_MAX)
        {   //SkillTimeの上限値                    参照:mstDevilTrapBrave.csv
            this.SkillTime = SKILL_TIME_MAX;
        }
        if (this.SkillTime <= 0)
        {
            this.SkillTime = 0;
        }
    }

    /// <summary>スキルのターンを遅延(%)MAX基準</summary>
    public void DoSkillDelayRateMax(float power)
    {
        // Grows relative to the maximum: max 8 with power 0.25 adds 2 to the current value.
        SkillTime += (SkillTimeMax * power);
        SkillTime = Mathf.Floor(SkillTime); //切り捨て

        if (SkillTime >= SKILL_TIME_MAX)
        { //SkillTimeの上限値 参照:mstDevilTrapBrave.csv
            SkillTime = SKILL_TIME_MAX;
        }
        if (SkillTime <= 0)
        {
            SkillTime = 0;
        }
    }


    /// <summary>アクションユニークID初期化</summary>
    public void ClearAIUniqID()
    {
        aiUniqID = -1;
    }

    /// <summary>抽選を行う</summary>
    public bool LotteryAi(string groupId)
    {
        // Draws one action using the attack count and no seed. A draw with a non-zero skill is
        // refused once its recorded use count reaches a positive exTurn_1; with a limit of 2 and
        // two past uses, it returns false. The skill must also exist in SkillData before SkillID
        // and aiUniqID are set.
        SkillAIList.Info info = SkillAIList.GetAIDataByLottery(groupId, this, AtkNum, false, -1);
        SkillData.Info skill = null;

        if (info == null)
        {
            return false;
        }

        // 他アクション回数制限
        if (info.skillId != 0 && UseActCount.ContainsKey(info.id))
        {
            int count = UseActCount[info.id];        
            if (info.exTurn_1 > 0)
            {
                if (count >= info.exTurn_1)
                {
                    return false;
                }
            }
        }

        skill = SkillData.GetSkill(info.skillId);
        if (skill != null)
        {
            SkillID = info.skillId;
            aiUniqID = info.id;
            return true;
        }
        return false;
    }

    /// <summary>抽選を行う</summary>
    public bool LotteryAiPvP()
    {
        // Takes a fixed entry and sets only aiUniqID; SkillID keeps its current value.
        SkillAIList.Info info = SkillAIList.GetAIDataByID(200000000);
        if (info == null)
        {
            return false;
        }

        aiUniqID = info.id;
        return true;
    }

    /// <summary>抽選を行う</summary>
    public bool LotteryAiCoop(string groupId , int seed)
    {
        // Same rules as LotteryAi, except the given seed is passed to the draw instead of -1.
        SkillAIList.Info info = SkillAIList.GetAIDataByLottery(groupId, this, AtkNum, false, seed);
        SkillData.Info skill = null;

        if (info == null)
        {
            return false;
        }

        // 他アクション回数制限
        if (info.skillId != 0 && UseActCount.ContainsKey(info.id))
        {
            int count = UseActCount[info.id];
            if (info.exTurn_1 > 0)
            {
                if (count >= info.exTurn_1)
                {
                    return false;
                }
            }
        }

        skill = SkillData.GetSkill(info.skillId);
        if (skill != null)
        {
            SkillID = info.skillId;
            aiUniqID = info.id;
            return true;
        }
        return false;
    }

    /// <summary>デバッグ用AI抽選</summary>
    public bool LotteryAiForDebug(string groupId)
    {
        // Skips both the use limit and the SkillData existence check.
        SkillAIList.Info info = SkillAIList.GetAIDataForDebug(groupId);
        if (info == null)
        {
            return false;
        }

        SkillID = info.skillId;
        aiUniqID = info.id;
        return true;
    }

    /// <summary>ユニークIDをランダムで取得</summary>
    public bool LotteryAiPreemptive(int seed = -1)
    {
        // Only type 1 entries with a skill take part, weighted by their weight.
        SkillAIList.Info[] info = this.AIData;
        List<int> idList = new List<int>();
        List<int> weightList = new List<int>();
        int[] useId;

        int total = 0;

        foreach(var d in info)
        {
            if (d.type == 1 && d.skillId != 0)
            {
                idList.Add(d.id);
                weightList.Add(d.weight);
                total += d.weight;
            }
        }
        
        if (idList.Count == 0 || total <= 0)
        {
            return false;
        }

        // When the weights add up to less than 100, a sentinel entry takes the rest, so weights
        // act as percentages. For example, weights 20 and 30 leave a 50 percent chance of choosing
        // nothing.
        if (total < 100)
	    {
            idList.Add(-10000);
            weightList.Add(100 - total);
        }

        useId = ObneRix.Utility.GetLotteryIds(idList.ToArray(), weightList.ToArray(), 1, seed);

        // Drawing the sentinel or getting no result means no preemptive action. Only aiUniqID is
        // set; SkillID is not.
        if (useId == null || useId.Length == 0 || useId[0] == -10000)
        {
            return false;
        }


        aiUniqID = useId[0];
        return true;
    }

    public void SetSkillTime(float val)
    {
        // Ignored when the skill timer is disabled or the current skill is a leader skill.
        // Negative values become 0, and there is no upper clamp.
        if (!IsSkillTimeMax)
        {
            return;
        }
		if ( IsSkillLeaderSkill() )     // リーダースキルはここでは変化しない
		{
			return;
		}
        if (val < 0f)
        {
            val = 0f;
        }
        SkillTime = val;
    }

	public void SetSkillTimeEx( float skillTime, float skillTimeBase, int useSkillCount )
	{
		// Same guards as SetSkillTime, but it also replaces the bonus base and the use count.
		if ( this.IsSkillTimeMax == false ) return;
        if (this.IsSkillLeaderSkill()) return;

		if ( skillTime < 0f ) skillTime = 0f;

		this.SkillTime = skillTime; 
		this.SkillTimeBase = skillTimeBase;
		this.UseSkillCount = useSkillCount;
	}

    /// <summary>引いた結果、最大値を超えていた場合0</summary>
    public void SubSkillTime(float val)
    {
        if (!IsSkillTimeMax)
        {
            return;
        }
		if ( IsSkillLeaderSkill() )     // リーダースキルはここでは変化しない
		{
			return;
		}
		// The result is clamped at 0, which makes IsSkillMax and IsUseSkill report the skill as
		// ready.
		val = this.SkillTime - val;
        if (val < 0f)
        {
            val = 0f;
        }
        SkillTime = val;
    }

    /// <summary>必殺スキルの最大値に達しているかどうか</summary>
    public bool IsSkillMax()
    {
        // True when the timer is enabled and has counted down to 0 or below, meaning the skill is
        // ready.
        if (!IsSkillTimeMax)
        {
            return false;
        }
        return SkillTime <= 0;
    }

    public float ResetSkillTime()
    {
		// Restarts the countdown from the maximum including the use-count bonus, and returns that
		// value.
		float ans = this.CalcSkillTimeMax();
        SkillTime = ans;
		
		return ans;
    }

    public void AddUseSkillCount()
    {
        UseSkillCount++;
    }

    public void AddUseActCount()
    {
        // Counts uses per chosen action id; if no action was chosen, the count is recorded under
        // -1.
        if (UseActCount.ContainsKey(aiUniqID))
        {
            UseActCount[aiUniqID]++;
        }
        else
        {
            UseActCount.Add(aiUniqID, 1);
        }
    }

    /// <summary>AI抽選回数</summary>
    public void AddAtkNum()
    {
        AtkNum++;
    }

    /// <summary>
    /// Without the bonus, the plain maximum is returned. With it, sTimeMax 6, sTimeBase 6,
    /// UseSkillCount 1 and addCount 1 give 6 + 6 × 2 × 0.3 = 9.6 before conversion through
    /// SafeFloatToInt. The result is capped at SKILL_TIME_MAX.
    /// </summary>
    public float CalcSkillTimeMax(int addCount = 0)
    {
		float ans = this.SkillTimeMax;
        if (EnableSkillTimeUseCountBonus == false) 
        {
            return ans;
        }

        ans += (SkillTimeBase * (UseSkillCount+addCount) * SKILL_TIME_USE_COUNT_BONUS_RATE);

        float parseFloat = CommonUtility.SafeFloatToInt(ans);
        return Mathf.Min(parseFloat, SKILL_TIME_MAX);
    }

    /// <summary>途中離脱でステータス上書き</summary>
    [System.Serializable]
	public class TmpMonsterStatus : Lib.SerializationBase, System.ICloneable
    {
		/// <summary>
		/// Field initializers give 1000 HP and 50 attack and defense. The Initialize override below
		/// sets several of these to other values.
		/// </summary>
		public uint   id                = 0;
		public uint   maxHp             = 1000;
		public uint   mstMaxHp          = 1000;
		public uint   hp                = 1000;
		public uint   original          = 1000;
        public uint   attack            = 50;
        public uint   defense           = 50;
        public uint   attr              = 0;
        public int    skillIdLeader     = 0;
        public int    skillIdUse        = 0;
        public uint   skillLvUse        = 0;
        public float  sTimeMax          = 0;
        public float  sTime             = 0;
        public float  scale             = 0;
        public uint   money             = 0;
        public uint   aura              = 0;
        public PartyPost postTag        = PartyPost.Enemy_e;
        public float  height            = 100.0f;
        public int    attackTime        = 10;
        public float  nowAtkTime        = 10;
        public float  nowDispAtkTime    = 10;
        public string modelID           = string.Empty;
        public int    countType         = COUNT_TYPE_TURN;
        public int[]  monsterType       = new int[4];
        public string aiActId           = string.Empty;
        public bool   isDeadTurn        = false;
        public int    useSkillCount     = 0;
        public float  sTimeBase         = 0;
        public List<int> passiveSkillIdList = new List<int>();
        public TeamCondition passiveCondition = new TeamCondition(MonsterModelData.PartyGroup.Other_e);
        public Dictionary<int, int> useActCount = new Dictionary<int, int>();

        public int arousal = 0 ;
        public int arousalMax = 0 ;

        public int atkNum = 0;
        public int isInvincibleTurnCount = 0; // n=1:無敵解除 n>1:無敵中

        public TmpMonsterStatus() : base() { }
        /// <summary>
        /// Serialization constructor passed through to Lib.SerializationBase.
        /// </summary>
        public TmpMonsterStatus(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        public void DebugShow()
        {
            // Logs a subset of the fields; the counters, lists and flags are not printed.
            Debug.Log("ID: " + id);
            Debug.Log("MaxHP: " + maxHp);
            Debug.Log("MstMaxHP: " + mstMaxHp);
            Debug.Log("HP:" + hp);
            Debug.Log("Original:" + original);
            Debug.Log("Attack:" + attack);
            Debug.Log("Defense:" + defense);
            Debug.Log("PostTag:" + postTag);
            Debug.Log("Height:" + height);
            Debug.Log("AttackTime:" + attackTime);
            Debug.Log("Attr:" + attr);
            Debug.Log("SkillIDL:" + skillIdLeader);
            Debug.Log("SkillIDU:" + skillIdUse);
            Debug.Log("SkillLU:" + skillLvUse);
            Debug.Log("SkillTimeMax:" + sTimeMax);
            Debug.Log("SkillTime:" + sTime);
            Debug.Log("Scale:" + scale);
            Debug.Log("Money:" + money);
            Debug.Log("Aura:" + aura);
            Debug.Log("CountType:" + countType);
            Debug.Log("AiActId:" + aiActId);
            Debug.Log("UseSkillCount:" + useSkillCount);
            Debug.Log("SkillTimeBase:" + sTimeBase);
            Debug.Log("Arousal:" + arousal);
            Debug.Log("ArousalMax:" + arousalMax);
        }

        ///<summary>変数の初期化をします。</summary>
        protected override void Initialize()
        {
            // attack becomes 0 and a random attribute from 1 to 7 is chosen (Random.Range with int
            // bounds excludes 8). sTimeMax -1 disables the skill timer and sTimeBase -1 disables
            // the use-count bonus.
            maxHp = 100;
            mstMaxHp = 100;
            hp = maxHp;
            original = maxHp;
            attack = 000;
            attr = (uint)UnityEngine.Random.Range(1, 8);
            sTimeMax = -1.0f;
            sTime = 0;
            sTimeBase = -1;
            countType = COUNT_TYPE_TURN;
            monsterType = new int[4];

            this.arousal = 0 ;
            this.arousalMax = 0;
        }

        /// <summary>スキルターンの重複を有効にします </summary>
        public void enableSkillTimeUseCountBonus()
        {
            // Makes the bonus base equal to the current maximum, which turns on
            // EnableSkillTimeUseCountBonus when that maximum is positive.
            sTimeBase = sTimeMax;
        }

		public void setSkillTimeMax( float max, bool resetTime, int firstTurn = -1 )
		{
			sTimeMax = max;
			if ( resetTime )
			{
				// When resetting, sTime starts at a positive max, or at 0. firstTurn -1 then makes
				// the skill ready at once, a positive firstTurn sets that many units, and 0 or
				// values below -1 keep the max: with max 5 and firstTurn 0, sTime is 5.
				sTime = ( 0f < max ) ? max : 0f; 
				if( firstTurn == -1 )
				{
					sTime = 0;
				}
				else if( firstTurn > 0 )
				{
					sTime = firstTurn; 
				}
			}
		}

        /// <summary>スキルターンが有効か </summary>
        public bool isSkillTimeMax()
        {
            // A positive maximum is what marks the skill timer as enabled.
            return 0f < sTimeMax;
        }

        protected override void unknownField(System.Runtime.Serialization.SerializationEntry entry)
        {
            // aiActId: 1.10.0 ～ 1.10.2 で数値型だったので文字列型に互換性を持たせる
            if (entry.Name == "aiActId" && entry.ObjectType == typeof(int))
            {
                // An aiActId stored as an int is read back as its decimal string.
                aiActId = entry.Value.ToString();
            }
        }

        public void SetHP(uint _max)
        {
            // All four HP values are set to the new maximum.
            maxHp = _max;
            mstMaxHp = _max;
			hp = maxHp;
			original = maxHp;
		}

        public void SetAdjustHP(uint _max)
        {
            // sub is the old maximum minus the new one, and maxHp ends at _max. With maxHp 1000,
            // hp 600 and _max 800, hp becomes 400 (floored at 0 when smaller). When _max is
            // larger, sub is negative and the unchecked uint arithmetic adds the difference
            // instead. mstMaxHp is not changed.
            int sub = (int)(maxHp - _max);
            maxHp -= (uint)sub;
            hp = (sub > 0 && hp < (uint)sub) ? 0 : hp - (uint)sub;
            original = (sub > 0 && original < (uint)sub) ? 0 : original - (uint)sub;
        }

        public void addSkillTimeMax( float val, bool resetTime, int firstTurn = -1 )
        {
			// Only applies when the timer is enabled. The change is floored and the result kept at
			// least 1: 5 plus -7 gives 1.
			if ( this.isSkillTimeMax() == false ) return;
			
			this.sTimeMax += Mathf.Floor( val );
			this.sTimeMax = Mathf.Max( this.sTimeMax, 1f ); //0になるとAI抽選に影響を与えてしまうため
			
			if ( resetTime )
			{
				this.sTime = this.sTimeMax;
				if( firstTurn == -1 )
				{
					this.sTime = 0;
				}
				else if( firstTurn > 0 )
				{
					this.sTime = firstTurn;
				}
            }
        }
        public void addSkillTimeMaxRate(float val, bool resetTime, int firstTurn = -1)
        {
            if (this.isSkillTimeMax() == false) return;

            // Scales and floors: 10 with -0.25 gives floor(7.5) = 7, and the result is kept at
            // least 1. The reset rules match addSkillTimeMax.
            this.sTimeMax = Mathf.Floor(this.sTimeMax + (this.sTimeMax * val));
            this.sTimeMax = Mathf.Max(this.sTimeMax, 1f); //0になるとAI抽選に影響を与えてしまうため

            if (resetTime)
            {
                this.sTime = this.sTimeMax;
                if (firstTurn == -1)
                {
                    this.sTime = 0;
                }
                else if (firstTurn > 0)
                {
                    this.sTime = firstTurn;
                }
            }
	    }
	
		public void SetRaidBossMaxHp(uint _maxHp){
			// Only the maximum values change; current HP and original are left as they are.
			maxHp = _maxHp;
			mstMaxHp = _maxHp;
		}
        public object Clone()
        {
            // Shallow copy: passiveSkillIdList, passiveCondition, useActCount and monsterType are
            // shared with the source.
            return this.MemberwiseClone();
        }
    }

    /// <summary>
    /// One-entry cache of whether the last asked skill id is a leader skill.
    /// </summary>
    public class WorkMonsterStatus : System.ICloneable
    {
        private int cache_SkillId = -1;
        private bool cache_Skill_LeaderSkill = false;

        public WorkMonsterStatus()
        {
        }

        public bool IsLeaderSkill(int skillId)
        {
            // The cache starts at id -1 with false, so asking about -1 before any other id returns
            // false without a SkillData lookup.
            if (cache_SkillId == skillId)
            {
                return cache_Skill_LeaderSkill;
            }

            cache_Skill_LeaderSkill = SkillData.CheckLearderSkill(skillId);
            cache_SkillId = skillId;

            return cache_Skill_LeaderSkill;
        }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
