/*
 * Runs a timed camera sequence for a cooperative attack. The sequence waits, optionally sends
 * aura, then pauses until StartAttackEffect is called, then runs one camera-in, attack and damage
 * cycle for each attacker from the end of attackerList down to its start, and finally zooms out
 * and ends. PhaseUpdateCheck adds frame time and calls NextPhase when endTime is reached.
 * NextPhase picks the next phase and pushes endTime forward by that phase's duration times
 * timeRatio; a zero duration turns the stack camera off. calcStartCamera and calcEndCamera turn
 * each phase into camera position indexes, using the attacker's slot, or that slot plus
 * ATTACK_BACK_CAMERA for the damage view.
 */
using UnityEngine;

public class ControledCameraCoop : ControledCamera
{
	/// <summary>
	/// The int value of each phase is passed to GetPhaseTime, GetAnimPattern and GetAnimChara,
	/// which cast it back. Wait_e and None_e have no duration, so landing on either after a
	/// transition shuts the stack camera off.
	/// </summary>
	public enum CameraAttackPhase :int
	{
		Wait_e = 0,		//アタック演出待機
		AuraSend_e,		//オーラ送りパート
		AttackWait_e,	//アタック演出待機
		AttackStartCameraMove_e,	//敵を寄せる

		AttackStart_e,	//アタック開始　技名

		EnemyDamageCameraMove_e,	//敵を寄せる
		EnemyDamage_e,	//攻撃終了演出と同時に、ダメージ通知

		AsyncDamage_e,	//戻した後に、ダメージ終了演出

		ZoomOut_e,	//もう一度ズームアウト

		End_e,			//終了演出
		None_e,			//なし
	}
	
	// 連鎖カメラ

	private const int STACK_LEVEL_MAX = 12;
	
	// 攻撃カメラ

	private const int ATTACK_BACK_CAMERA = 10;
	private const int ATTACK_ANIME_PATTERN = 5;
	private const float ZOOM_OUT_TIME = 0.5f;			// ズームアウトにかかる時間
	private const float AURA_SEND_TIME = 2f;			// オーラ送りにかかる時間
	private const float AURA_SEND_INTERVAL = 0.5f;		// オーラが送られる間隔
	private const float ATTACK_WAIT_TIME_MAX = 1f;		// 回復したものがオーラ送り出来るまでの時間
	private const float ATTACK_CAMERA_MOVE_TIME = 0.8f;	// 相手が寄る時間
	private const float ATTACK_TIME = 2f;				// 攻撃撃つまでの時間
	private const float ATTACK_MOTION_TIME = 1f;		// 攻撃モーションにかかる時間
	private const float DAMAGE_MOTION_TIME = 3.5f;		// ダメージモーションにかかる時間
	private const float DAMAGE_ASYNC_TIME = 0.1f;		// ダメージが戻るのを待つ時間

	private const float END_TIME = 0.7f;				// 終了演出にかかる時間

	// 内部変数
	private int attackerIndex = 0;
	/// <summary>
	/// attackedPlayerNum counts attack motions started by AttackEffect, and recievedPlayerNum
	/// counts FnishAsync calls. Both reset when the attack part begins, and AsyncDamage_e holds
	/// while the first is larger.
	/// </summary>
	private int attackedPlayerNum = 0;
	private int recievedPlayerNum = 0;
	/// <summary>
	/// Holds the end camera of the phase being left. It is captured at the top of NextPhase, so
	/// phases that start or end at prePhaseCameraPos continue from where the camera stopped.
	/// </summary>
	private int prePhaseCameraPos = 0;

	private CameraAttackPhase cameraAttackPhase = CameraAttackPhase.None_e;


	/// <summary>
	/// カメラ更新
	/// </summary>
	protected override void PhaseUpdateCheck()
	{
		// 溜める待ち
		if (cameraAttackPhase == CameraAttackPhase.AttackWait_e)
			return;

		// エフェクトの時間分だけ加算
		timeElapsed += Time.deltaTime;	

		// At most one phase advances per call. NextPhase resets timeElapsed to the old endTime, so
		// any time a long frame ran past the boundary is dropped.
		if (timeElapsed >= endTime) {
			NextPhase();
		}
	}

	
	/// <summary>
	/// フェーズ更新
	/// </summary>
	private void NextPhase()
	{
		// 終了地点のカメラ位置を保存
		prePhaseCameraPos = calcEndCamera ();
		// Each case sets only the next phase. The shared block after the switch then sets that
		// phase's timing.
		switch (cameraAttackPhase) 
		{
		// タップ終了
		case CameraAttackPhase.Wait_e:
			// With no stack count the aura part is skipped, and the sequence goes straight to the
			// held AttackWait_e state.
			if(((ObnerixMainCoop)obnerixMain).GetMyStackCount() > 0)
				cameraAttackPhase = CameraAttackPhase.AuraSend_e;
			else
			{
				cameraAttackPhase = CameraAttackPhase.AttackWait_e;
				isStackCamera = false;
				// 回復を送れなかったら、終了
				((ObnerixMainCoop)obnerixMain).WaitAttackEffect();
			}
			break;
		
		// オーラ送り
		case CameraAttackPhase.AuraSend_e:
			cameraAttackPhase = CameraAttackPhase.AttackWait_e;
			isStackCamera = false;
			((ObnerixMainCoop)obnerixMain).WaitAttackEffect();
			break;
			
		// アタック開始（カメラ寄り）
		case CameraAttackPhase.AttackWait_e:
			attackerList = ((ObnerixMainCoop)obnerixMain).HeroAttackMember();
			attackedPlayerNum = 0;
			recievedPlayerNum = 0;
			// The attack part needs at least one attacker and a living enemy; otherwise it jumps
			// to End_e. For example, with attackerList {2,0,1}, attackerIndex starts at 2, so
			// camera slots 1, 0 and 2 attack in that order.
			if(attackerList != null && attackerList.Length > 0 && ((ObnerixMainCoop)obnerixMain).CheckEnemyAliveOriginal())
			{
				attackerIndex = attackerList.Length - 1;
				cameraAttackPhase = CameraAttackPhase.AttackStartCameraMove_e;
			}
			else
			{
				attackerIndex = -1;
				cameraAttackPhase = CameraAttackPhase.End_e;
			}
			break;
		
			
		// アタック開始（カメラ寄り）⇒
		case CameraAttackPhase.AttackStartCameraMove_e:
			((ObnerixMainCoop)obnerixMain).ShowPlayerName(GetAttackerIndex());
			// The phase must be AttackStart_e before AttackEffect runs, because AttackEffect reads
			// cameraAttackPhase. GetAnimPattern returns a pattern only for that phase, so the
			// other order would play no attack motion.
			cameraAttackPhase = CameraAttackPhase.AttackStart_e;
			AttackEffect();
			break;
			
		// 技の演出
		case CameraAttackPhase.AttackStart_e:
			cameraAttackPhase = CameraAttackPhase.EnemyDamageCameraMove_e;
			break;
			
		// ダメージ開始（カメラ寄り）
		case CameraAttackPhase.EnemyDamageCameraMove_e:
			cameraAttackPhase = CameraAttackPhase.EnemyDamage_e;
			break;

		// ダメージ開始 ⇒
		case CameraAttackPhase.EnemyDamage_e:
			cameraAttackPhase = CameraAttackPhase.AsyncDamage_e;
			break;
			
		// ダメージ終了待ち
		case CameraAttackPhase.AsyncDamage_e:
			// While motions started outnumber FnishAsync calls, the phase stays AsyncDamage_e. The
			// block below re-adds DAMAGE_ASYNC_TIME, so the check repeats every 0.1 s times
			// timeRatio. The break also skips HidePlayerName until the wait is over.
			if(attackedPlayerNum > recievedPlayerNum)
				break;
			else if(attackerIndex > 0 && ((ObnerixMainCoop)obnerixMain).CheckEnemyAliveOriginal())
			{
				attackerIndex--;
				cameraAttackPhase = CameraAttackPhase.AttackStartCameraMove_e;
			}
			else
				cameraAttackPhase = CameraAttackPhase.ZoomOut_e;

			((ObnerixMainCoop)obnerixMain).HidePlayerName();
			break;
			
		// ダメージ終了待ち ⇒
		case CameraAttackPhase.ZoomOut_e:
			cameraAttackPhase = CameraAttackPhase.End_e;
			break;
			
		// 終了
		case CameraAttackPhase.End_e:
			startTime = 0f;
			endTime = 0f;
			timeElapsed = 0f;
			// The enemy attack is started here only when there was no attacker.
			if(attackerList == null || attackerList.Length == 0)
				((ObnerixMainCoop)obnerixMain).StartEnemyAttack();
			cameraAttackPhase = CameraAttackPhase.None_e;
			break;
			
			
		// なし
		case CameraAttackPhase.None_e:
			break;

		// バグ
		default:
			cameraAttackPhase = CameraAttackPhase.None_e;
			break;
		}
		
		// 自動設定
		if (GetPhaseTime (stackLevel, (int)cameraAttackPhase) == 0f) {
			isStackCamera = false;
			attackerList = null;
		} else {
			// For example, with endTime 2.0, next phase AttackStart_e and timeRatio 1, startTime
			// and timeElapsed become 2.0 and endTime becomes 3.0.
			startTime = endTime;
			timeElapsed = endTime;
			endTime += GetPhaseTime(stackLevel, (int)cameraAttackPhase) * timeRatio;
		}
	}


	/// <summary>
	/// アタック演出開始
	/// </summary>
	public void StartAttackEffect()
	{
		// Has an effect only in AttackWait_e, where PhaseUpdateCheck stops the timer. It turns the
		// stack camera back on and advances at once.
		if (cameraAttackPhase == CameraAttackPhase.AttackWait_e) {
			isStackCamera = true;
			NextPhase();
		}
	}

	/// <summary>
	/// Each call marks one attacker's damage as finished for the AsyncDamage_e wait.
	/// </summary>
	public void FnishAsync()
	{
		recievedPlayerNum++;
	}

	/// <summary>
	/// 攻撃人数取得
	/// </summary>
	public int GetAttackerCount()
	{
		// Returns the number of attack motions started, not the length of attackerList.
		return attackedPlayerNum;
	}
	
	
	/// <summary>
	/// フェーズ[4]:攻撃エフェクト（アニメーション
	/// </summary>
	public void AttackEffect()
	{
		// Only AttackStart_e has a pattern, so a motion starts only in that phase. A slot past the
		// end of hero falls back to 0.
		if (GetAnimPattern (stackLevel, (int)cameraAttackPhase) > 0) {
			int heroNum = GetAnimChara(stackLevel, (int)cameraAttackPhase);
			if(heroNum >= hero.Length)
				heroNum = 0;
			MonsterModel mon = hero[heroNum];
			obnerixMain.SceneBattleQuest.StackReleaseAttackShowTime(5, mon, 5, heroNum);
			attackedPlayerNum++;
			SetDefaultRatio();
		}
	}
	
	
	/// <summary>
	/// 更新処理
	/// </summary>
	protected override void updateCameraPos()
	{
		// カメラの更新
		startCameraPos	=	calcStartCamera();
		// latestCamera tracks the end position of the current phase.
		endCameraPos	=	calcEndCamera();
		latestCamera	=	endCameraPos;
	}


	/// <summary>
	/// 初期化
	/// </summary>
	protected override void InitParam()
	{
		base.InitParam();
		// Performs the first transition, for example Wait_e to AuraSend_e. It then replaces the
		// endTime that NextPhase accumulated with the new phase's duration alone.
		NextPhase();
		endTime = GetPhaseTime(stackLevel, (int)cameraAttackPhase) * timeRatio;
	}

	/// <summary>
	/// フェーズ開始時のカメラ位置を返す
	/// </summary>
	protected override int calcStartCamera()
	{
		// Attacker phases use the slot from GetAttackerIndex, and the damage view adds
		// ATTACK_BACK_CAMERA. For example, attacker slot 2 gives position 2, then 12.
		switch (cameraAttackPhase)
		{
		case CameraAttackPhase.AuraSend_e:
			return 15;
		case CameraAttackPhase.AttackWait_e:
			return 15;
		case CameraAttackPhase.AttackStartCameraMove_e:
			return prePhaseCameraPos;
		case CameraAttackPhase.AttackStart_e:
			return GetAttackerIndex();
		case CameraAttackPhase.EnemyDamageCameraMove_e:
			return GetAttackerIndex();
		case CameraAttackPhase.EnemyDamage_e:
			return GetAttackerIndex() + ATTACK_BACK_CAMERA;
		case CameraAttackPhase.AsyncDamage_e:
			return prePhaseCameraPos;
		case CameraAttackPhase.ZoomOut_e:
			return prePhaseCameraPos;
		default:
			return 15;
		}
	}
	
	/// <summary>
	/// フェーズ終了時のカメラ位置を返す
	/// </summary>
	protected override int calcEndCamera()
	{
		// Paired with calcStartCamera, this gives the target of each pan. EnemyDamageCameraMove_e
		// moves from the slot to slot plus ATTACK_BACK_CAMERA, and ZoomOut_e returns from
		// prePhaseCameraPos to 15.
		switch (cameraAttackPhase)
		{
		case CameraAttackPhase.AuraSend_e:
			return 15;
		case CameraAttackPhase.AttackWait_e:
			return 15;
		case CameraAttackPhase.AttackStartCameraMove_e:
			return GetAttackerIndex();
		case CameraAttackPhase.AttackStart_e:
			return GetAttackerIndex();
		case CameraAttackPhase.EnemyDamageCameraMove_e:
			return GetAttackerIndex() + ATTACK_BACK_CAMERA;
		case CameraAttackPhase.EnemyDamage_e:
			return GetAttackerIndex() + ATTACK_BACK_CAMERA;
		case CameraAttackPhase.AsyncDamage_e:
			return prePhaseCameraPos;
		case CameraAttackPhase.ZoomOut_e:
			return 15;
		default:
			return 15;
		}
	}
	
	/// <summary>
	/// 次のフェーズまでの時間を返す
	/// </summary>
	protected override float GetPhaseTime(int level, int phase)
	{
		float time = 0f;
		switch ((CameraAttackPhase)phase)
		{
		case CameraAttackPhase.AuraSend_e:
			// The aura part grows with the stack level. Level 4 gives 2 + 0.5 × 4 = 4 s, and the
			// level clamp in StackCameraStart caps it at 8 s.
			time = AURA_SEND_TIME + (AURA_SEND_INTERVAL * level);
			break;
		case CameraAttackPhase.AttackWait_e:
			time = ATTACK_WAIT_TIME_MAX;
			break;
		case CameraAttackPhase.AttackStartCameraMove_e:
			time = ATTACK_CAMERA_MOVE_TIME;
			break;
		case CameraAttackPhase.AttackStart_e:
			time = ATTACK_MOTION_TIME;
			break;
		case CameraAttackPhase.EnemyDamageCameraMove_e:
			time = ATTACK_CAMERA_MOVE_TIME;
			break;
		case CameraAttackPhase.EnemyDamage_e:
			time = DAMAGE_MOTION_TIME;
			break;
		case CameraAttackPhase.AsyncDamage_e:
			time = DAMAGE_ASYNC_TIME;
			break;
		case CameraAttackPhase.ZoomOut_e:
			time = ZOOM_OUT_TIME;
			break;
		case CameraAttackPhase.End_e:
			time = END_TIME;
			break;
		// Wait_e and None_e fall here and get 0, which NextPhase treats as the end of the
		// sequence.
		default:
			break;
		}
		return time;
	}
	
	/// <summary>
	/// キャラクタアニメパターンを返す
	/// </summary>
	protected override int GetAnimPattern(int level, int phase)
	{
		switch ((CameraAttackPhase)phase)
		{
		case CameraAttackPhase.AttackStart_e:
			return 1;
		default:
			break;
		}
		return 0;
	}
	
	/// <summary>
	/// キャラクタの番号を返す
	/// </summary>
	protected override int GetAnimChara(int level, int phase)
	{
		// Returns -1 outside AttackStart_e.
		switch ((CameraAttackPhase)phase)
		{
		case CameraAttackPhase.AttackStart_e:
			return GetAttackerIndex();
		default:
			break;
		}
		return -1;
	}


	/// <summary>
	/// 連鎖演出開始
	/// </summary>
	public override void StackCameraStart(int s)
	{
		// Builds a one-entry list {0}, so slot 0 is the only attacker. The level is s-1 clamped to
		// 0..STACK_LEVEL_MAX: s=1 gives 0 and s=20 gives 12.
		attackerList = new int[1];
		attackerIndex = 0;
		stackLevel = Mathf.Clamp(s-1, 0, STACK_LEVEL_MAX);
		requestStackCamera = true;
		cameraAttackPhase = CameraAttackPhase.Wait_e;
	}
	
	/// <summary>
	/// 攻撃順を指定して演出開始
	/// </summary>
	public override void StackCameraStart(int s, int[] order)
	{
		// A null order leaves all state as it was. An empty order is accepted and later routes
		// AttackWait_e to End_e, which starts the enemy attack.
		if(order == null)
			return;
		attackerList = order;
		if(order.Length > 0)
			attackerIndex = order.Length - 1;
		else
			attackerIndex = 0;
		stackLevel = Mathf.Clamp(s-1, 0, STACK_LEVEL_MAX);
		requestStackCamera = true;
		cameraAttackPhase = CameraAttackPhase.Wait_e;
	}
	
	/// <summary>
	/// 連鎖演出終了
	/// </summary>
	public void StackCameraEnd()
	{
		// Resets to None_e directly, without passing through End_e, so StartEnemyAttack is not
		// called here.
		requestStackCamera = false;
		startTime = 0f;
		endTime = 0f;
		timeElapsed = 0f;
		attackerIndex = 0;
		attackerList = null;
		cameraAttackPhase = CameraAttackPhase.None_e;
	}
	
	/// <summary>
	/// Maps attackerIndex to a camera slot. An index outside the list, such as -1 after no
	/// attackers were found, gives slot 0.
	/// </summary>
	private int GetAttackerIndex()
	{
		if(attackerList.Length <= attackerIndex || attackerIndex < 0)
			return 0;
		return attackerList[attackerIndex];
	}
}
