/*
 * Plays the line-clear stack attack camera sequence. StackCameraStart only stores the attacker
 * order and raises a request. The next Update consumes the request through InitParam and then
 * steps through phases by time. Phase 0 zooms from the overview position to the first attacker.
 * Phases 1 to N each move from an attacker toward its enemy-side position and trigger that hero's
 * attack. Phase N+1 returns to the overview, and the first phase whose time is 0 ends the
 * sequence. Camera shake is layered on in LateUpdate as an offset that is removed before each new
 * offset is applied.
 */
using UnityEngine;

/// <summary>
/// 戦闘カメラ(MayaCameraのプレハブに付く).
/// ライン消しのスタック攻撃の演出で、フェーズごとにカメラ位置(番号)の間を動かし、攻撃するモンスターに攻撃させます.
/// カメラ位置の番号: 0～9 味方(攻撃者の番号)、10～ その敵側(+10)、15 全体.
/// 揺れ(CameraShake)と左右反転(HolizontalFlip)も持ちます.
/// </summary>
public class ControledCamera : MonoBehaviour
{
	// 全体を映すカメラ位置
	protected const int CAMERA_OVERVIEW = 15;
	// 敵側のカメラ位置(攻撃者の位置にこれを足す)
	protected const int CAMERA_ENEMY_SIDE = 10;
	// 連鎖レベルの上限
	private const int STACK_LEVEL_MAX = 12;
	// 時間の倍率の既定値
	private const float DEFAULT_TIME_RATIO = 1.0f;

	// フェーズの時間
	private const float ZOOM_IN_TIME = 0.5f;			// 最初の攻撃者へ寄る
	private const float ATTACK_TIME = 1.0f;				// 1体の攻撃
	private const float ZOOM_OUT_TIME = 0.7f;			// 全体へ戻る

	// スタック攻撃の攻撃タイプとアニメパターン(大技)
	private const int STACK_ATTACK_PATTERN = 5;

	// カメラとカメラ位置のノード
	private const string CAMERA_NODE = "Camera";
	/// <summary>
	/// Position nodes are children of this object named by number, e.g. 3 gives "CameraPos03" and
	/// 15 gives "CameraPos15". moveCamera does nothing for a number without a node.
	/// </summary>
	private const string CAMERA_POS_FORMAT = "CameraPos{0:00}";

	protected ObnerixMain obnerixMain = null;			///< パズル画面
	protected MonsterModel[] hero = null;				///< 味方のモデル
	protected int[] attackerList = null;				///< 攻撃する順(味方のPartyPost、協力プレイはプレイヤー位置)
	protected int stackLevel = 0;						///< 連鎖レベル(ライン数-1)
	protected bool requestStackCamera = false;			///< 演出開始の要求
	protected bool isStackCamera = false;				///< 演出中
	protected float timeRatio = DEFAULT_TIME_RATIO;		///< フェーズ時間の倍率
	protected float startTime = 0f;						///< フェーズの開始時刻
	protected float endTime = 0f;						///< フェーズの終了時刻
	protected float timeElapsed = 0f;					///< 演出開始からの時間
	protected int startCameraPos = CAMERA_OVERVIEW;		///< フェーズ開始時のカメラ位置
	protected int endCameraPos = CAMERA_OVERVIEW;		///< フェーズ終了時のカメラ位置
	protected int latestCamera = CAMERA_OVERVIEW;		///< 最後に向かったカメラ位置

	/// <summary>
	/// Counts up in nextPhase: 0 is the zoom-in, 1..attacker count are attacks, the next one is the
	/// zoom-out, and the one after it has time 0 and ends the sequence.
	/// </summary>
	private int cameraPhase = 0;						///< 演出のフェーズ(0 寄り、1～攻撃、最後 引き)
	private int activeHero = 0;							///< 映している味方の番号(heroの添字)
	private bool isNoEnemy = false;						///< 敵がいなくなった
	private bool holizontalFlip = false;				///< 左右反転

	private Transform cameraTrs = null;
	private Vector3 cameraBasePos = Vector3.zero;		///< 揺れの前のカメラ位置
	private Vector3 shakeOffset = Vector3.zero;
	private float shakeWidth = 0f;
	private float shakeLength = 0f;
	private float shakeTime = 0f;

	#region 公開
	/// <summary> 敵がいなくなった(残りの攻撃を飛ばして引きへ) </summary>
	public bool IsNoEnemy
	{
		get { return isNoEnemy; }
		set { isNoEnemy = value; }
	}

	/// <summary> 左右反転(敵のスキル演出) </summary>
	public bool HolizontalFlip
	{
		get { return holizontalFlip; }
		set
		{
			holizontalFlip = value;
			Vector3 scl = transform.localScale;
			// Only the sign of the root's x scale changes, so setting the flag repeatedly never
			// compounds the magnitude.
			scl.x = holizontalFlip ? -Mathf.Abs(scl.x) : Mathf.Abs(scl.x);
			transform.localScale = scl;
		}
	}

	/// <summary> 演出中か </summary>
	public bool IsStackCamera
	{
		// Also true while the request is waiting for the next Update, so callers see the sequence
		// as started right after StackCameraStart.
		get { return isStackCamera || requestStackCamera; }
	}

	/// <summary> 演出の最後(全体へ戻るところ)か </summary>
	public bool IsFinalPhase
	{
		// Phase 0 starts at the overview position, so only the zoom-out phase passes both checks.
		get { return isStackCamera && CAMERA_OVERVIEW == endCameraPos && CAMERA_OVERVIEW != startCameraPos; }
	}

	/// <summary> 映している味方の番号 </summary>
	public int ActiveHero
	{
		get { return activeHero; }
	}

	/// <summary> 友枠の味方を映しているか </summary>
	public bool IsDisplayFriend
	{
		get
		{
			if (!isStackCamera || null == hero || activeHero < 0 || hero.Length <= activeHero || null == hero[activeHero])
			{
				return false;
			}
			return MonsterModel.PartyPost.Friend_e == hero[activeHero].PostTag;
		}
	}

	/// <summary>
	/// 連鎖演出開始(攻撃するのは連鎖数に応じた味方).
	/// </summary>
	public virtual void StackCameraStart(int s)
	{
		int[] order = null;
		BattleQuest battle = getBattleQuest();
		if (null != battle && 0 < s)
		{
			order = battle.GetHeroStackMember(s);
		}
		// Without a battle, with s of 0 or less, or with no member list, the sequence still runs
		// with a single attacker at post 0.
		StackCameraStart(s, (null != order) ? order : new int[] { 0 });
	}

	/// <summary>
	/// 攻撃順を指定して連鎖演出開始.
	/// </summary>
	public virtual void StackCameraStart(int s, int[] order)
	{
		if (null == order)
		{
			return;
		}
		attackerList = order;
		// The level is clamped to 0..12. For example, s = 1 gives 0, s = 20 gives 12, and s = 0
		// gives 0.
		stackLevel = Mathf.Clamp(s - 1, 0, STACK_LEVEL_MAX);
		requestStackCamera = true;
	}

	/// <summary>
	/// 揺らします.
	/// </summary>
	/// <param name="width">揺れ幅</param>
	/// <param name="length">揺れる時間(秒)</param>
	public void CameraShake(float width, float length)
	{
		shakeWidth = width;
		shakeLength = Mathf.Max(length, 0f);
		shakeTime = shakeLength;
	}

	/// <summary>
	/// 揺れを止めます.
	/// </summary>
	public void CameraShakeEnd()
	{
		shakeTime = 0f;
		restoreShake();
	}
	#endregion

	#region 派生クラスが変える処理
	/// <summary>
	/// 演出開始時の初期化.
	/// </summary>
	protected virtual void InitParam()
	{
		findObnerixMain();
		BattleQuest battle = getBattleQuest();
		if (null != battle)
		{
			hero = battle.HeroModel;
		}
		startTime = 0f;
		endTime = 0f;
		timeElapsed = 0f;
		cameraPhase = 0;
		isNoEnemy = false;
		isStackCamera = true;
		// 連鎖は味方の演出なので反転しない
		HolizontalFlip = false;
		SetDefaultRatio();
		// The first attacker is shown from the start, before any attack phase has chosen one.
		activeHero = findHeroIndex(getAttacker(0));
		// Phase times are cumulative: endTime is the absolute time, since start, at which the
		// current phase ends.
		endTime = GetPhaseTime(stackLevel, cameraPhase) * timeRatio;
	}

	/// <summary>
	/// 時間を進め、フェーズの終わりで次のフェーズへ.
	/// </summary>
	protected virtual void PhaseUpdateCheck()
	{
		timeElapsed += Time.deltaTime;
		if (timeElapsed >= endTime)
		{
			// Only one phase advances per frame, and nextPhase snaps timeElapsed to the old
			// endTime, so a long frame delays the sequence rather than skipping phases.
			nextPhase();
		}
	}

	/// <summary>
	/// フェーズの開始・終了のカメラ位置を更新.
	/// </summary>
	protected virtual void updateCameraPos()
	{
		// Both ends are recomputed every frame from cameraPhase rather than stored per phase.
		startCameraPos = calcStartCamera();
		endCameraPos = calcEndCamera();
		latestCamera = endCameraPos;
	}

	/// <summary> フェーズ開始時のカメラ位置 </summary>
	protected virtual int calcStartCamera()
	{
		int attackCount = getAttackCount();
		if (0 == cameraPhase)
		{
			return CAMERA_OVERVIEW;
		}
		if (cameraPhase <= attackCount)
		{
			// 前の攻撃者(最初はそのまま)から
			return findHeroIndex(getAttacker(Mathf.Max(cameraPhase - 2, 0)));
		}
		// The zoom-out starts from the last attacker's enemy-side position.
		return findHeroIndex(getAttacker(attackCount - 1)) + CAMERA_ENEMY_SIDE;
	}

	/// <summary> フェーズ終了時のカメラ位置 </summary>
	protected virtual int calcEndCamera()
	{
		int attackCount = getAttackCount();
		if (0 == cameraPhase)
		{
			return findHeroIndex(getAttacker(0));
		}
		if (cameraPhase <= attackCount)
		{
			// 攻撃者から敵側へ
			return findHeroIndex(getAttacker(cameraPhase - 1)) + CAMERA_ENEMY_SIDE;
		}
		return CAMERA_OVERVIEW;
	}

	/// <summary> フェーズの時間(0なら演出終了) </summary>
	protected virtual float GetPhaseTime(int level, int phase)
	{
		int attackCount = getAttackCount();
		if (0 == phase)
		{
			return ZOOM_IN_TIME;
		}
		if (phase <= attackCount)
		{
			return ATTACK_TIME;
		}
		if (phase == attackCount + 1)
		{
			return ZOOM_OUT_TIME;
		}
		// Past the zoom-out the time is 0, which nextPhase treats as the end. Trace with 2
		// attackers at ratio 1: 0.5 + 1.0 + 1.0 + 0.7 = 3.2 seconds, and phase 4 ends the
		// sequence.
		return 0f;
	}

	/// <summary> フェーズのキャラクタアニメパターン(0はなし) </summary>
	protected virtual int GetAnimPattern(int level, int phase)
	{
		return (1 <= phase && phase <= getAttackCount()) ? STACK_ATTACK_PATTERN : 0;
	}

	/// <summary> フェーズで攻撃するキャラクタの番号(heroの添字、-1はなし) </summary>
	protected virtual int GetAnimChara(int level, int phase)
	{
		// Attack phase k belongs to attacker k-1, the same attacker calcEndCamera aims at in that
		// phase.
		if (1 <= phase && phase <= getAttackCount())
		{
			return findHeroIndex(getAttacker(phase - 1));
		}
		return -1;
	}

	/// <summary> 時間の倍率を既定に戻す </summary>
	protected void SetDefaultRatio()
	{
		timeRatio = DEFAULT_TIME_RATIO;
	}
	#endregion

	#region 内部処理
	void Start()
	{
		// The "Camera" child is what moves. The root is used only for node lookup and flipping,
		// and without this child moveCamera and the shake do nothing.
		cameraTrs = transform.Find(CAMERA_NODE);
		if (null != cameraTrs)
		{
			cameraBasePos = cameraTrs.localPosition;
		}
		findObnerixMain();
	}

	void Update()
	{
		// Clearing the flag before InitParam means a new StackCameraStart during a running
		// sequence restarts it from phase 0 on the next frame.
		if (requestStackCamera)
		{
			requestStackCamera = false;
			InitParam();
		}
		if (!isStackCamera)
		{
			return;
		}
		PhaseUpdateCheck();
		// PhaseUpdateCheck may just have ended the sequence, and nextPhase has already placed the
		// camera at the overview, so moving again is skipped.
		if (!isStackCamera)
		{
			return;
		}
		updateCameraPos();
		moveCamera();
	}

	void LateUpdate()
	{
		// Runs after Update's moveCamera, which has just written base position plus the current
		// offset, so updateShake can subtract that offset and apply a new one.
		updateShake();
	}

	/// <summary>
	/// パズル画面を探し、このカメラを登録する.
	/// </summary>
	private void findObnerixMain()
	{
		if (null == obnerixMain)
		{
			obnerixMain = ObnerixMainAccessor.Main;
		}
		// Registers this camera only when the main screen has none yet, so the first camera to
		// call this keeps the slot.
		if (null != obnerixMain && null == obnerixMain.sceneControledCamera)
		{
			obnerixMain.sceneControledCamera = this;
		}
	}

	private BattleQuest getBattleQuest()
	{
		findObnerixMain();
		return (null != obnerixMain) ? obnerixMain.SceneBattleQuest : null;
	}

	private int getAttackCount()
	{
		return (null != attackerList) ? attackerList.Length : 0;
	}

	private int getAttacker(int index)
	{
		if (null == attackerList || index < 0 || attackerList.Length <= index)
		{
			// Out-of-range or missing attackers read as post 0 instead of failing.
			return 0;
		}
		return attackerList[index];
	}

	/// <summary>
	/// 味方の配置(PartyPost)からheroの添字を探す(なければ配置の値のまま).
	/// </summary>
	private int findHeroIndex(int post)
	{
		if (null != hero)
		{
			for (int i = 0; i < hero.Length; i++)
			{
				if (null != hero[i] && (int)hero[i].PostTag == post)
				{
					return i;
				}
			}
		}
		// When no hero has this post, the post value itself is used as the index or camera number.
		return post;
	}

	/// <summary>
	/// 次のフェーズへ. 攻撃のフェーズなら攻撃させ、時間0のフェーズで演出を終える.
	/// </summary>
	private void nextPhase()
	{
		cameraPhase++;
		// 敵がいなくなったら残りの攻撃は飛ばす
		if (isNoEnemy && cameraPhase <= getAttackCount())
		{
			// With 3 attackers, if the enemies disappear during phase 1, phase 2 becomes 4, the
			// zoom-out, and the remaining attacks are never triggered.
			cameraPhase = getAttackCount() + 1;
		}

		float time = GetPhaseTime(stackLevel, cameraPhase);
		if (time <= 0f)
		{
			isStackCamera = false;
			// Clearing attackerList makes later getAttackCount calls return 0 until the next
			// start.
			attackerList = null;
			startTime = 0f;
			endTime = 0f;
			timeElapsed = 0f;
			startCameraPos = CAMERA_OVERVIEW;
			endCameraPos = CAMERA_OVERVIEW;
			// Start and end are both at the overview with a zero span, so the rate is 1 and the
			// camera snaps to the overview position.
			moveCamera();
			return;
		}
		startTime = endTime;
		// The elapsed time is set to the phase boundary so the new phase's interpolation starts at
		// 0.
		timeElapsed = endTime;
		endTime += time * timeRatio;

		int pattern = GetAnimPattern(stackLevel, cameraPhase);
		if (0 < pattern)
		{
			int heroNum = GetAnimChara(stackLevel, cameraPhase);
			// The attack is triggered once, when its phase begins. An index outside hero still
			// advances the phase but starts no attack and keeps the previous activeHero.
			if (null != hero && 0 <= heroNum && heroNum < hero.Length && null != hero[heroNum])
			{
				activeHero = heroNum;
				BattleQuest battle = getBattleQuest();
				if (null != battle)
				{
					battle.StackReleaseAttackShowTime(pattern, hero[heroNum], pattern, heroNum);
				}
			}
			SetDefaultRatio();
		}
	}

	/// <summary>
	/// カメラをフェーズの開始位置から終了位置へ、経過の割合で動かす.
	/// </summary>
	private void moveCamera()
	{
		if (null == cameraTrs)
		{
			return;
		}
		Transform from = transform.Find(string.Format(CAMERA_POS_FORMAT, startCameraPos));
		Transform to = transform.Find(string.Format(CAMERA_POS_FORMAT, endCameraPos));
		if (null == from || null == to)
		{
			return;
		}
		float span = endTime - startTime;
		// A zero span gives a rate of 1. For example, a phase from 2.0 to 3.0 with 2.25 elapsed
		// gives 0.25 of the way between the two nodes.
		float rate = (0f < span) ? Mathf.Clamp01((timeElapsed - startTime) / span) : 1f;
		cameraBasePos = Vector3.Lerp(from.localPosition, to.localPosition, rate);
		cameraTrs.localPosition = cameraBasePos + shakeOffset;
		cameraTrs.localRotation = Quaternion.Slerp(from.localRotation, to.localRotation, rate);
	}

	private void updateShake()
	{
		if (null == cameraTrs)
		{
			return;
		}
		if (shakeTime <= 0f)
		{
			return;
		}
		shakeTime -= Time.deltaTime;
		if (shakeTime <= 0f)
		{
			restoreShake();
			return;
		}
		// 揺れは時間とともに弱まる
		Vector3 basePos = cameraTrs.localPosition - shakeOffset;
		// The shake fades linearly. For example, width 0.2 and length 0.5 with 0.25 s left give a
		// radius of 0.1. A length of 0 starts with shakeTime 0, so there is no shake at all.
		float power = shakeWidth * ((0f < shakeLength) ? shakeTime / shakeLength : 0f);
		shakeOffset = Random.insideUnitSphere * power;
		cameraTrs.localPosition = basePos + shakeOffset;
	}

	private void restoreShake()
	{
		if (null != cameraTrs)
		{
			// Subtracting the offset rather than restoring a stored base keeps any position
			// moveCamera wrote since the shake started.
			cameraTrs.localPosition = cameraTrs.localPosition - shakeOffset;
		}
		shakeOffset = Vector3.zero;
	}
	#endregion
}
