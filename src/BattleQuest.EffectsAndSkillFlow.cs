/*
 * Holds shared battle-scene helpers: calls by reflection, position tweens, effect playback with
 * reuse through effectCache, shadows and cling effects on models, showing and hiding models, enemy
 * damage and recovery on both the virtual and the shown HP, and the skill flow. A skill runs
 * through DoSkillStart (checks and cut-in), SkillCutInEnd (targeting, placing models, queueing
 * effects), SkillBack and SkillBackEnd (fade out, restore models and camera, free skill effects)
 * and DoSkillEnd, which waits for the fade and then calls SkillEnd. Each step sets State to the
 * phase that follows. Effects queued with SetAttackData are collected in playData.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// 戦闘シーン: 他の部分から呼ばれるが、どの部分にも無かったメンバー.
/// </summary>
public partial class BattleQuest : SceneBase
{
	#region Message

	/// <summary>
	/// 相手オブジェクトの関数を名前で呼び出し、その戻り値を返す
	/// </summary>
	protected TResult sendMessage<TResult, TParam>(string func, object target, TParam param)
	{
		// The method is found by name with one parameter of type TParam, public or not, on the
		// target's runtime type. A null target or a missing method returns default(TResult).
		if (target == null)
		{
			return default(TResult);
		}
		MethodInfo method = target.GetType().GetMethod(func,
			BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
			null, new Type[] { typeof(TParam) }, null);
		if (method == null)
		{
			Debug.LogError("sendMessage: " + func + " not found");
			return default(TResult);
		}
		object ret = method.Invoke(target, new object[] { param });
		// A void method, or one returning another type, also gives default(TResult), so callers
		// cannot tell it from a real default return value.
		return (ret is TResult) ? (TResult)ret : default(TResult);
	}

	#endregion

	#region Tween

	protected TweenPosition AddTweenPosition(GameObject obj, UITweener.Method method)
	{
		// Each call adds a new component, so calling this twice on one object gives two tweens.
		TweenPosition tween = obj.AddComponent<TweenPosition>();
		tween.method = method;
		// Stays still until Begin/PlayTweenPosition starts it.
		tween.enabled = false;
		return tween;
	}

	/// <summary>
	/// 一度だけ from から to へ動かす
	/// </summary>
	protected void BeginTweenPosition(TweenPosition tween, float delay, float duration, Vector3 from, Vector3 to)
	{
		if (tween == null)
		{
			return;
		}
		// Once replaces whatever style was set before, unlike PlayTweenPosition.
		tween.style = UITweener.Style.Once;
		PlayTweenPosition(tween, delay, duration, from, to);
	}

	/// <summary>
	/// 設定済みのスタイル（Loop など）のまま from から to へ動かす
	/// </summary>
	protected void PlayTweenPosition(TweenPosition tween, float delay, float duration, Vector3 from, Vector3 to)
	{
		if (tween == null)
		{
			return;
		}
		tween.delay = delay;
		tween.duration = duration;
		tween.from = from;
		tween.to = to;
		// Puts the object at the start point at once, so it does not stay at its old position
		// during the delay.
		tween.position = from;
		tween.Reset();
		// Play(true) runs forward from the start that Reset restored.
		tween.Play(true);
	}

	#endregion

	#region Effect

	/// <summary>
	/// モデルに付くエフェクトを配置して再生する
	/// </summary>
	protected void ParticlePlay(EffectPlayer player, MonsterModel model, MonsterModel target, Vector3 pos, Vector3 rot, MonsterModelData.EffectData data)
	{
		if (player == null || model == null)
		{
			return;
		}
		// A clinging effect follows the model, so pos and rot are not used for it. Any other
		// effect is placed at the model's point for its type, turned to the model's forward, then
		// moved by pos and turned by rot.
		if (player.IsClingFlg(model.ID, model.SkelID))
		{
			// Follows the model every frame.
			player.ChangeCling(EffectPlayer.State.Cling_e, model, model.ID, model.SkelID);
			player.ClingReposition();
		}
		else
		{
			EffectPlayer.Type type = player.GetType(model.ID, model.SkelID);
			player.SetState(EffectPlayer.State.None_e);
			player.SetLocalPosition(GetModelPositionByType(model, type));
			player.SetRotate(Quaternion.LookRotation(model.GetForward()));
			player.Translate(pos);
			player.Rotate(rot);
		}
		player.Play();
		// A straight shot flies from where it was placed to the target's centre.
		if (data != null && data.State == EffectPlayer.State.TargetStraight_e && target != null)
		{
			player.SetState(EffectPlayer.State.TargetStraight_e, GetModelPositionByType(target, EffectPlayer.Type.Center_e));
		}
	}

	/// <summary>
	/// 座標指定のエフェクトを再生する
	/// </summary>
	protected void ParticlePlay(EffectPlayer player, Vector3 pos, bool world)
	{
		if (player == null)
		{
			return;
		}
		// world picks world coordinates, otherwise coordinates relative to the parent.
		if (world)
		{
			player.SetPosition(pos);
		}
		else
		{
			player.SetLocalPosition(pos);
		}
		player.Play();
	}

	private Vector3 GetModelPositionByType(MonsterModel model, EffectPlayer.Type type)
	{
		// Each axis is asked of the model separately for the same point type.
		return new Vector3(model.GetPositionByType(type, EffectPlayer.TARGET_X),
						   model.GetPositionByType(type, EffectPlayer.TARGET_Y),
						   model.GetPositionByType(type, EffectPlayer.TARGET_Z));
	}

	/// <summary>
	/// 使い終わったエフェクトがあれば使い回し、無ければ作って再生する
	/// </summary>
	public void PlayEffect(MonsterModel model, MonsterModel target, MonsterModelData.EffectData data)
	{
		if (model == null || data == null || string.IsNullOrEmpty(data.EffectName))
		{
			return;
		}
		// findDisable returns an idle player with this name. A new one is created only when none
		// is idle, so repeated hits reuse instances.
		EffectPlayer player = effectCache.findDisable(data.EffectName);
		if (player == null)
		{
			CreateEffect(model, target, data);
			return;
		}
		player.Target = target;
		player.ActiveAlive = data.ActiveAlive;
		PlayCachedEffect(player, model, target, data);
	}

	public void PlayEffect(MonsterModel model, string effectName)
	{
		if (model == null || string.IsNullOrEmpty(effectName))
		{
			return;
		}
		EffectPlayer player = effectCache.findDisable(effectName);
		if (player == null)
		{
			CreateEffect(model, effectName);
			return;
		}
		player.Target = model;
		PlayCachedEffect(player, model, model, null);
	}

	public void PlayEffect(string path, string effectName, GameObject parent, Vector3 pos, int layer, bool world)
	{
		if (string.IsNullOrEmpty(effectName))
		{
			return;
		}
		EffectPlayer player = effectCache.findDisable(effectName);
		// A cached player under another parent is not reused, and a new one is created under the
		// requested parent.
		if (player == null || player.transform.parent != parent.transform)
		{
			CreateEffect(path, effectName, parent, pos, layer, world);
			return;
		}
		ParticlePlay(player, pos, world);
	}

	/// <summary>
	/// CreateEffect と同じ位置補正で、キャッシュ済みのエフェクトを再生する
	/// </summary>
	private void PlayCachedEffect(EffectPlayer player, MonsterModel model, MonsterModel target, MonsterModelData.EffectData data)
	{
		// Offsets depend on model and skeleton, and the position offset scales with the model: an
		// offset of 0.5 on a model of scale 2 becomes 1.
		Vector3 pos = player.GetCorrectionPosition(model.ID, model.SkelID) * model.MonsterScale;
		Vector3 rot = player.GetCorrectionRotation(model.ID, model.SkelID);
		// Enemies face the other way, so x of the position and the y and z turns change sign.
		if (model.Group == MonsterModelData.PartyGroup.Enemy_e)
		{
			//反転
			pos.x = -pos.x;
			rot.y = -rot.y;
			rot.z = -rot.z;
		}
		ParticlePlay(player, model, target, pos, rot, data);
	}

	/// <summary>
	/// 全エフェクトを止めて非表示にする
	/// </summary>
	protected void NoneActiveAllEffect()
	{
		effectCache.forEach((EffectPlayer ep) => {
			// Only players that are enabled are stopped.
			if (ep.enabled)
			{
				ep.NoneActive();
			}
		});
	}

	/// <summary>
	/// 再生待ちの攻撃データを捨てる
	/// </summary>
	protected void PlayDataClear()
	{
		playData.Clear();
	}

	/// <summary>
	/// 読み込み済みエフェクトの一覧から外す
	/// </summary>
	protected void RemoveLoadEffects(string name)
	{
		loadEffects.RemoveAll((UnityEngine.Object obj) => {
			// Entries whose object was already destroyed, which compare equal to null in Unity,
			// are dropped too.
			return obj == null || obj.name.Equals(name);
		});
		effectList.Remove(name);
	}

	/// <summary>
	/// スキル用に読み込んだエフェクトを解放する
	/// </summary>
	protected void RemoveRegistEffects()
	{
		foreach (string name in removeEffect)
		{
			effectCache.releaseFromName(name);
			RemoveLoadEffects(name);
		}
		removeEffect.Clear();
	}

	/// <summary>
	/// スキル演出のエフェクトを読み込み、スキル終了時に解放するよう登録する
	/// </summary>
	protected void RegistSkillEffects(string[] names)
	{
		if (names == null)
		{
			return;
		}
		foreach (string name in names)
		{
			// Names already loaded are skipped, so effects loaded elsewhere in the battle are
			// never queued for release.
			if (string.IsNullOrEmpty(name) || effectList.IndexOf(name) != -1)
			{
				continue;
			}
			LoadEffect(BATTLE_EFFECT_PATH, name);
			// The name is queued for release only if loading actually added it to effectList.
			if (effectList.IndexOf(name) != -1)
			{
				removeEffect.Add(name);
			}
		}
	}

	protected MonsterModelData.EffectData CreateEffectData(int type, string effectName, EffectPlayer.TargetType pType, EffectPlayer.State state, MonsterModel myself, MonsterModel target, float fireTime)
	{
		// Builds an effect entry with no damage: attack, multiplier and damage are all zero. A
		// null target makes the target group the user's own group.
		MonsterModelData.EffectData data = new MonsterModelData.EffectData();
		data.Type = type;
		data.Attr = (int)myself.Attr;
		data.Attack = 0;
		data.Magni = 0f;
		data.IsUse = false;
		data.EffectName = effectName;
		data.Pos = Vector3.zero;
		data.Angle = Vector3.zero;
		data.State = state;
		data.PType = pType;
		data.Myself = myself.Group;
		data.Target = target;
		data.TargetGroup = (target != null) ? target.Group : myself.Group;
		data.FireTime = fireTime;
		data.Damage = 0;
		data.PreDamage = 0;
		data.DamageMotion = false;
		data.isCancel = false;
		data.EffectID = EffectPlayer.GetEffectID(effectName);
		return data;
	}

	protected MonsterModelData.AttackData CreateAttackData(MonsterModelData.EffectData[] effectData, int type, MonsterModel myself, int turn, float delay)
	{
		MonsterModelData.AttackData attack = new MonsterModelData.AttackData();
		attack.Attack = myself.Attack;
		attack.Attr = myself.Attr;
		attack.Type = type;
		attack.Turn = turn;
		attack.Delay = delay;
		attack.MySelf = myself;
		attack.MyGroup = myself.Group;
		// The target group is the user's own side. Each EffectData carries its own target.
		attack.TargetGroup = myself.Group;
		attack.data = effectData;
		// Carries no damage; PlayAttackDataList only plays its effects.
		attack.IsUse = true;
		return attack;
	}

	/// <summary>
	/// 攻撃データを再生リストに積む
	/// </summary>
	protected void SetAttackData(MonsterModelData.AttackData attack)
	{
		if (attack == null || attack.data == null)
		{
			return;
		}
		// The timer restarts from zero, so the entry plays from its start every time it is queued.
		attack.CountTime = 0f;
		attack.IsUse = true;
		playData.Add(attack);
	}

	/// <summary>
	/// 敵が倒れたときの煙
	/// </summary>
	public void DoDieSmoke(MonsterModel model)
	{
		if (model == null)
		{
			return;
		}
		// Plays the smoke and its sound, then stops the enemy's aura and marker. The model itself
		// is not hidden here.
		PlayEffect(model, DIE_SMOKE_NAME);
		PlayEffectSE(DIE_SMOKE_NAME, 0f, BattleSeManager.CATEGORY_ENEMY, model.SeIndex);
		if (model.AuraEffect != null)
		{
			model.AuraEffect.Stop();
		}
		if (model.TargetMarker != null)
		{
			model.TargetMarker.Stop();
		}
	}

	#endregion

	#region Model parts

	/// <summary>
	/// 足元の影を作る（エフェクトキャッシュには入れない）
	/// </summary>
	protected EffectPlayer CreateShadow()
	{
		GameObject obj = _resMng.CreateObject(SHADOW_EFFECT_PATH, SHADOW_NAME);
		sceneAddObject(base.gameObject, obj);
		// Layer 9, the same layer used for cling effects below.
		sceneSetLayer(obj, 9);
		EffectPlayer shadow = obj.GetComponent<EffectPlayer>();
		shadow.Init();
		ShadowConfig config = obj.GetComponent<ShadowConfig>();
		if (config != null)
		{
			config.modelAlpha = 1.0f;
		}
		return shadow;
	}

	protected void SetShadow(MonsterModel model)
	{
		EffectPlayer shadow = CreateShadow();
		shadow.Target = model;
		// The shadow always follows its model, so ClingReposition can place it.
		shadow.ChangeCling(EffectPlayer.State.Cling_e, model, model.ID, model.SkelID);
		ShadowConfig config = shadow.GetComponent<ShadowConfig>();
		if (config != null)
		{
			// The shadow size is taken from the model's skeleton.
			config.DefaltScale = config.GetSize(model.SkelID);
			config.Play();
		}
		model.SetShadow(shadow, config);
	}

	/// <summary>
	/// 特殊技持ちの敵のオーラ
	/// </summary>
	protected void SetAuraEffect(MonsterModel model)
	{
		model.AuraEffect = CreateClingEffect(model, AURA_NAME);
		// The aura is attached either way, but it only starts playing while the enemy is alive by
		// virtual HP.
		if (model.AuraEffect != null && model.IsAliveOriginal())
		{
			model.AuraEffect.Play();
		}
	}

	/// <summary>
	/// 攻撃対象マーカー（SetTargetEnemy が再生する）
	/// </summary>
	protected void SetTargetMarker(MonsterModel model)
	{
		// The marker is created and attached but not played.
		model.TargetMarker = CreateClingEffect(model, TARGET_MARKER_NAME);
	}

	private EffectPlayer CreateClingEffect(MonsterModel model, string effectName)
	{
		// Returns null when the prefab cannot be created. Callers check for that before using the
		// result.
		GameObject obj = _resMng.CreateObject(BATTLE_EFFECT_PATH, effectName);
		if (obj == null)
		{
			return null;
		}
		sceneAddObject(base.gameObject, obj);
		sceneSetLayer(obj, 9);
		EffectPlayer player = obj.GetComponent<EffectPlayer>();
		player.Init();
		player.Target = model;
		player.ChangeCling(EffectPlayer.State.Cling_e, model, model.ID, model.SkelID);
		player.ClingReposition();
		return player;
	}

	#endregion

	#region Visible

	public void HideHero()
	{
		foreach (MonsterModel model in heroModel)
		{
			if (model == null)
			{
				continue;
			}
			// Shadows are stopped together with the models.
			model.SetActiveObject(false);
			if (model.Shadow != null)
			{
				model.Shadow.Stop();
			}
		}
	}

	/// <summary>
	/// 味方を表示する。withFriend が false ならフレンドは隠したまま
	/// </summary>
	public void VisibleHero(bool withFriend)
	{
		foreach (MonsterModel model in heroModel)
		{
			if (model == null)
			{
				continue;
			}
			// Non-friends are always shown, friends only when withFriend is true. Dead heroes are
			// shown as well.
			model.SetActiveObject(withFriend || !model.IsFriend());
		}
	}

	public void HideEnemy()
	{
		HideEnemyModel();
		HideEnemyBalloon();
	}

	/// <summary>
	/// 生きている敵だけを表示する
	/// </summary>
	public void VisibleEnemy()
	{
		foreach (MonsterModel model in enemyModel)
		{
			if (model == null)
			{
				continue;
			}
			// Only non-friend enemies alive by virtual HP are shown.
			model.SetActiveObject(!model.IsFriend() && model.IsAliveOriginal());
		}
	}

	/// <summary>
	/// 生きている敵と、このターンに倒れた敵を表示する
	/// </summary>
	public void VisibleEnemyByIsDeadTurn()
	{
		foreach (MonsterModel model in enemyModel)
		{
			if (model == null)
			{
				continue;
			}
			// IsDeadTurn keeps enemies that fell this turn visible, together with their shadow,
			// aura and marker.
			model.SetActiveObject(!model.IsFriend() && (model.IsAliveOriginal() || model.IsDeadTurn));
		}
		ShowEnemyShadowByIsDeadTurn();
		ShowEnemyAuraByIsDeadTurn();
		ShowTargetMarkerByIsDeadTurn();
	}

	/// <summary>
	/// 味方の勝利ポーズ
	/// </summary>
	protected void WinHero()
	{
		foreach (MonsterModel model in heroModel)
		{
			// Friends skip the win pose.
			if (model == null || model.IsFriend())
			{
				continue;
			}
			model.ChangeWin();
		}
	}

	#endregion

	#region Damage

	/// <summary>敵にダメージを与える</summary>
	/// <param name="isMotion">被ダメージ時のダメモ再生を行うかどうか</param>
	/// <param name="isDamageOriginal">元の値（仮想HP）にもダメージを与えるかどうか</param>
	/// <return>与えたダメージ</return>
	protected virtual ulong DoDamageEnemy(MonsterModel model, ulong damage, bool isMotion, bool isDamageOriginal = true)
	{
		if (model == null)
		{
			return 0;
		}
		// dd is the damage the model reports as applied, which may be less than requested. The HP
		// gauge drops by dd, not by damage.
		ulong dd;
		if (isDamageOriginal)
		{
			dd = model.SubHitPoint(damage);
			if (isMotion)
			{
				model.DoDamageMotion();
			}
		}
		else
		{
			// The virtual HP was taken when the attack was decided; only the shown HP drops here.
			dd = model.DoDamage(damage, isMotion);
		}
		// The gauge moves only when something was applied.
		if (enemyHpMng != null && dd > 0)
		{
			enemyHpMng.SubValue(model.Slot, dd);
		}
		return dd;
	}

	/// <summary>敵の仮想HPだけを減らす（表示は演出時）</summary>
	protected virtual ulong DoDamageEnemyOriginal(MonsterModel model, ulong damage)
	{
		if (model == null)
		{
			return 0;
		}
		// The gauge does not change here. It moves later, when DoDamageEnemy runs with
		// isDamageOriginal false.
		return model.DoDamageOriginal(damage);
	}

	/// <summary>キャンセルで表示HPを仮想HPへ戻す</summary>
	protected virtual ulong DoCancelDamageEnemy(MonsterModel model)
	{
		if (model == null)
		{
			return 0;
		}
		// The amount the model reports for the cancel is also taken off the gauge.
		ulong dd = model.GetCancalDamage();
		if (enemyHpMng != null && dd > 0)
		{
			enemyHpMng.SubValue(model.Slot, dd);
		}
		return dd;
	}

	/// <summary>
	/// 敵の両方のHPへ即時ダメージ。isPopup ならダメージ表示と被ダメモーション
	/// </summary>
	protected ulong DoDamageEnemyBoth(MonsterModel model, ulong damage, ulong preDamage, bool isPopup, int seId = 0, int seCategory = -1, int seIndex = -1)
	{
		// The popup shows the applied amount dd, not the requested one.
		ulong dd = DoDamageEnemy(model, damage, isPopup, true);
		if (isPopup && model != null)
		{
			PopupEnemyDamage(dd, preDamage, model, true);
			PlaySE(seId, 0f, seCategory, seIndex);
		}
		return dd;
	}

	protected void DoDamageEnemySubHitPoint(MonsterModel model, ulong damage, ulong preDamage, bool isPopup, int seId = 0, int seCategory = -1, int seIndex = -1, bool isPopupOnly = false)
	{
		DoDamageEnemySubHitPoint(model, damage, preDamage, isPopup, seId, seCategory, seIndex, string.Empty, isPopupOnly);
	}

	/// <summary>
	/// 敵の両方のHPを減らす。isPopupOnly なら表示だけで HP は減らさない
	/// （スタック解放は基本ダメージを表示し、追加分込みの値で HP を減らす）
	/// </summary>
	protected virtual void DoDamageEnemySubHitPoint(MonsterModel model, ulong damage, ulong preDamage, bool isPopup, int seId, int seCategory, int seIndex, string addMessage, bool isPopupOnly)
	{
		if (model == null)
		{
			return;
		}
		// The damage motion is off here, whatever isPopup is.
		if (!isPopupOnly)
		{
			DoDamageEnemy(model, damage, false, true);
		}
		if (isPopup)
		{
			// Unlike DoDamageEnemyBoth, the popup shows the requested damage. With isPopupOnly
			// that is the shown base value, while the HP is lowered by another call.
			PopupEnemyDamage(damage, preDamage, model, addMessage, true);
			PlaySE(seId, 0f, seCategory, seIndex);
		}
	}

	/// <summary>敵を回復する（上限あり）</summary>
	protected virtual void DoRecoveryEnemy(MonsterModel model, ulong recovery)
	{
		// Enemies dead by virtual HP are not healed.
		if (model == null || !model.IsAliveOriginal())
		{
			return;
		}
		// real is the amount actually healed after the cap, and the gauge rises only by that.
		ulong real = model.DoRecovery(recovery);
		if (enemyHpMng != null && real > 0)
		{
			enemyHpMng.AddValue(model.Slot, real);
		}
	}

	/// <summary>敵の回復と回復表示</summary>
	protected virtual void DoRecoveryEnemyBoth(MonsterModel model, ulong recovery)
	{
		DoRecoveryEnemy(model, recovery);
		if (model != null)
		{
			// The popup shows the requested amount, even when the enemy was dead or capped.
			PopupEnemyRecovery(recovery, model, true);
		}
	}

	#endregion

	#region Attack

	/// <summary>
	/// 味方の通常攻撃を始め、最後のヒットまでの時間を返す
	/// </summary>
	protected virtual float StartHeroAttack(int turn)
	{
		float maxWaitTime = 0f;
		// No attacks start while the party is down.
		if (!CheckPartyAliveOriginal())
		{
			return maxWaitTime;
		}
		// Only models that queued an attack for this turn start one.
		for (int i = 0; i < heroModel.Length; i++)
		{
			if (heroModel[i] == null)
			{
				continue;
			}
			// Keeps the longest wait: starts returning 0.8, 1.5 and 0.0 give 1.5.
			maxWaitTime = Mathf.Max(maxWaitTime, heroModel[i].StartAttack(turn));
		}
		return maxWaitTime;
	}

	/// <summary>
	/// 敵の通常攻撃を始め、最後のヒットまでの時間を返す
	/// </summary>
	protected virtual float StartEnemyAttack(int turn)
	{
		float maxWaitTime = 0f;
		// Gravity bomb counts only the damage of this attack phase.
		resetHeroTotalDamage();
		// Enemies are walked from the last slot to the first, and only living ones attack.
		for (int i = enemyModel.Length - 1; i >= 0; i--)
		{
			if (enemyModel[i] != null && enemyModel[i].IsAliveOriginal())
			{
				maxWaitTime = Mathf.Max(maxWaitTime, enemyModel[i].StartAttack(turn));
			}
		}
		return maxWaitTime;
	}

	/// <summary>
	/// ターン終了：操作可能へ戻す
	/// </summary>
	protected virtual void ProcessTurnEnd()
	{
		// Enemy skill users are forgotten at every turn end.
		mEnemySkillUseModels.Clear();
		SaveWinLose();
		State = Battle.Idle_e;
		sendBattleScene(BattleSendType.AttackEnd_e);
		FadeInHideEnemyBalloon();
	}

	/// <summary>
	/// コンティニューで味方を復活させて戦闘へ戻す
	/// </summary>
	public virtual void RevivalHeroContinue()
	{
		// The party shares one HP, so reviving refills it and puts the heroes back to idle.
		foreach (MonsterModel model in heroModel)
		{
			if (model != null)
			{
				model.ClearAttackData();
			}
		}
		ChangeHeroIdle();
		heroHpCounter.Revival();
		heroHpGuage.Revival();
		// HP is refilled to the total maximum after the counter and gauge are revived.
		HeroHP = GetHeroTotalMaxHp();
		mMiracleCombo.OnFailed();
		mAggressiveCombo.OnFailed();
		mTetriBonusCombo.OnFailed();
		mStackReleaseMagni = 0f;
		// Any pending enemy skill is cancelled.
		DoEnemySkillCancel();
		// Debuffs that act on the puzzle are lifted together with the revival.
		int[] disadvantageList = heroCondition.GetDisadvantage();
		foreach (int skillId in disadvantageList)
		{
			// Only skills that CheckPazzleSkillId accepts are sent to the puzzle side to be
			// cleared.
			if (CheckPazzleSkillId(skillId))
			{
				sendBattleScene(BattleSendType.ClearDebufSkill_e, 0, skillId, 0f);
			}
		}
		buffParent.SetHeroIconByBattle(heroCondition);
		buffParent.SetEnemyIconByBattle(enemyCondition);
		ShowHeroShadow();
		ShowEnemyBalloon();
		PlayCameraAnim(1);
		PlayModelsAnim(1);
		// Idle is set last, after all restoring is done.
		State = Battle.Idle_e;
	}

	#endregion

	#region Skill

	protected int getSkillModelSkillId()
	{
		return (skillModel != null) ? skillModel.SkillID : 0;
	}

	protected string getSkillInfoText(MonsterModelData.PartyGroup group, SkillData.Info info)
	{
		if (info == null)
		{
			return string.Empty;
		}
		return SkillInfoText.CreateSkillInfoText(info);
	}

	/// <summary>
	/// スキル対象が敵味方どちらのグループか（3,4 が相手側）
	/// </summary>
	protected MonsterModelData.PartyGroup CreateSkillTargetGroup(MonsterModelData.PartyGroup group, int target)
	{
		// Only the enemy-team and enemy-single targets switch sides. A hero skill with
		// SKILLT_ENEMY_SINGLE gives Enemy_e, and every other target stays with the user's group.
		if (target == SKILLT_ENEMY_TEAM || target == SKILLT_ENEMY_SINGLE)
		{
			// Other_e matches no case and is returned unchanged.
			switch (group)
			{
				case MonsterModelData.PartyGroup.Hero_e:
					return MonsterModelData.PartyGroup.Enemy_e;
				case MonsterModelData.PartyGroup.Enemy_e:
					return MonsterModelData.PartyGroup.Hero_e;
			}
		}
		return group;
	}

	/// <summary>敵のスキルに駆動時間を考慮させるかどうか（通常の敵は AI で使う）</summary>
	protected virtual bool EnableSkillTimeEnemy()
	{
		return false;
	}

	/// <summary>スキル使用KPIの記録</summary>
	protected virtual void countUpSkillUse(MonsterModelData.PartyGroup Group, MonsterModel model)
	{
		if (Group == MonsterModelData.PartyGroup.Hero_e)
		{
			Singleton<KPIManager>.GetInstance().CountUpSkillUse(model.Slot);
			Singleton<AchievementCountManager>.GetInstance().CountUp(AchievementCountManager.SKILL);
		}
	}

	/// <summary>
	/// 味方のスキルが使えるか
	/// </summary>
	protected virtual bool checkSkillStart(MonsterModelData.PartyGroup Group, MonsterModel model, bool checkSkillTime, SkillData.Info checkSkillInfo = null)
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
		// Leader skills, and skills that CheckConditionTypeRank flags for the target side, are
		// never usable.
		if (info == null || SkillData.CheckLearderSkill(info) || CheckConditionTypeRank(info, CreateSkillTargetGroup(Group, info.target)))
		{
			return false;
		}
		// Both sides need a living member, and the model must be ready under the skill-time rule.
		if (!CheckPartyAliveOriginal() || !CheckEnemyAliveOriginal() || !model.IsUseSkill(checkSkillTime))
		{
			return false;
		}
		if (!CheckBanSkill(info))
		{
			return false;
		}
		// Effect types 14 and 17 need their extra checks to pass.
		if (info.effectType1 == 14 && !CheckRecoveryMaxHp(Group, model, info))
		{
			return false;
		}
		if (info.effectType1 == 17 && !CheckUseAttackDelay())
		{
			return false;
		}
		// A bound model cannot use its skill.
		return !IsBindSkill(Group, model);
	}

	/// <summary>
	/// 敵のスキルが使えるか
	/// </summary>
	protected virtual bool checkEnemySkillStart(MonsterModelData.PartyGroup Group, MonsterModel model, bool checkSkillTime = true, SkillData.Info checkSkillInfo = null)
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
		// Enemies use their own skill-time rule. Heroes use the caller's flag.
		bool useSkillTime = (Group == MonsterModelData.PartyGroup.Enemy_e) ? EnableSkillTimeEnemy() : checkSkillTime;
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
		// Battle-time skills are for the player side only.
		if (info.effectType1 == 84 || info.effectType1 == 85 || info.effectType1 == 86)
		{
			return false;
		}
		return !IsBindSkill(Group, model);
	}

	/// <summary>
	/// スキル発動（カットイン開始）
	/// </summary>
	protected virtual bool DoSkillStart(MonsterModelData.PartyGroup Group, MonsterModel model)
	{
		if (model == null)
		{
			return false;
		}
		SkillData.Info sInfo = SkillData.GetSkill(model.SkillID);
		if (sInfo == null)
		{
			return false;
		}
		// Cleared first, so a failed check leaves no skill group set.
		skillGroup = MonsterModelData.PartyGroup.Other_e;
		bool flg;
		// Every group except Enemy_e uses the hero check, with skill time on.
		if (Group != MonsterModelData.PartyGroup.Enemy_e)
		{
			flg = checkSkillStart(Group, model, true, null);
		}
		else
		{
			flg = checkEnemySkillStart(Group, model, true, null);
		}
		if (flg)
		{
			string info = getSkillInfoText(Group, sInfo);
			skillGroup = Group;
			skillModel = model;
			sendBattleScene(BattleSendType.SkillStart_e);
			CutInSlideIn(sInfo.Name, info, sInfo.rare, skillModel.ID);
			// The length passed is veffect / 1000000. A result of 0 or less makes SetSkillEndTime
			// pick the short default.
			SetSkillEndTime(sInfo.veffect / 1000000, true);
			State = Battle.SkillCutIn_e;
			countUpSkillUse(skillGroup, model);
			return true;
		}
		// A failed check plays the refusal sound and leaves skillGroup as Other_e.
		SoundManager.PlaySE(SoundManager.SEID.decision_not_e, 1.0f, 1.0f, 0.0f);
		return false;
	}

	/// <summary>
	/// 味方スロット番号でのスキル発動
	/// </summary>
	protected bool DoSkillStart(MonsterModelData.PartyGroup Group, int slot)
	{
		MonsterModel[] models = (Group == MonsterModelData.PartyGroup.Enemy_e) ? enemyModel : heroModel;
		// An empty array or a slot out of range returns false without any sound.
		if (models == null || slot < 0 || slot >= models.Length)
		{
			return false;
		}
		return DoSkillStart(Group, models[slot]);
	}

	/// <summary>
	/// スキル演出の長さ（秒）。長さが無ければ既定値、isShort なら短い既定値
	/// </summary>
	protected void SetSkillEndTime(float time, bool isShort)
	{
		// A time of 2.5 is kept as 2.5. A time of 0 gives SKILL_MSHORT_TIME when isShort is true,
		// otherwise SKILL_TIME.
		if (0f < time)
		{
			skillEndTime = time;
		}
		else
		{
			skillEndTime = isShort ? SKILL_MSHORT_TIME : SKILL_TIME;
		}
	}

	/// <summary>
	/// スキルカットインを出し、画面を暗くする
	/// </summary>
	protected void CutInSlideIn(string skillName, string skillInfo, int rare, uint monsterId)
	{
		// Without a skill model the cut-in uses the default party post.
		MonsterModel.PartyPost post = (skillModel != null) ? skillModel.PostTag : default(MonsterModel.PartyPost);
		skillCutin.Play(skillName, skillInfo, rare, monsterId, post);
		HideEnemyBalloon();
		// The mask goes to render queue 4000 and fades in over CUTIN_TIME across the fixed upper
		// area. countTime restarts to time the cut-in.
		alertMask.SetRenderQueue(4000);
		alertMask.setFade(0f, 1f, CUTIN_TIME, new Vector3(0f, 380f, 0f), new Vector2(640f, 376f));
		countTime = 0f;
	}

	/// <summary>
	/// カットイン終了：対象を決めて演出を始める
	/// </summary>
	protected virtual void SkillCutInEnd()
	{
		skillCutin.Hide();
		// The skill is looked up again from skillModel, so a missing model is treated like a
		// missing skill.
		SkillData.Info info = (skillModel != null) ? SkillData.GetSkill(skillModel.SkillID) : null;
		if (info == null || !SkillTargeting(skillGroup, info))
		{
			// No one to aim at: the performance is skipped and the result hits nobody.
			skillTarget = new MonsterModel[0];
			SkillBack();
			return;
		}
		// The treasure box stays hidden until SkillBackEnd shows it again.
		treasureInfo.SetVisibleBox(false);
		SkillReposition(skillGroup, skillModel);
		PlaySkillPerformance(info);
		countTime = 0f;
		alertMask.setFade(1f, 0f, 0.2f, new Vector3(0f, 380f, 0f), new Vector2(640f, 376f));
		// A skill aimed at the other side is a fight; one for the own side is magic.
		if (skillTargetGroup != skillGroup)
		{
			SoundManager.LoadSkillSE(SoundManager.SkillType.fight_e);
			skillModel.DoSkillFight(0);
			State = Battle.SkillFight_e;
		}
		else
		{
			SoundManager.LoadSkillSE(SoundManager.SkillType.magic_e);
			skillModel.DoSkillMagic(0);
			State = Battle.SkillMagic_e;
		}
	}

	/// <summary>
	/// スキル演出データのエフェクトを使用者と対象へ再生する
	/// </summary>
	private void PlaySkillPerformance(SkillData.Info info)
	{
		// Without performance data no effects are queued, but the skill flow still goes on.
		if (skillPerData == null || !skillPerData.CheckData(info.veffect))
		{
			return;
		}
		// Team targets (type 1) use the large ranged effects. Single targets, self targets and the
		// puzzle targets (which leave -1) use the small simple ones.
		int sml = (skillTargetType == 1) ? BattleSkillData.LARGE : BattleSkillData.SMALL;
		int range = (skillTargetType == 1) ? BattleSkillData.RANGE : BattleSkillData.SIMPLE;
		string[] selfNames = skillPerData.GetEffectName(info.veffect, sml, range, BattleSkillData.EffectType.Hit_e);
		float[] selfTimes = skillPerData.GetFireTime(info.veffect, sml, range, BattleSkillData.EffectType.Hit_e);
		RegistSkillEffects(selfNames);
		for (int i = 0; i < selfNames.Length; i++)
		{
			// Each hit effect on the user gets its own attack entry with its own fire time and no
			// target.
			MonsterModelData.EffectData data = CreateEffectData(0, selfNames[i], EffectPlayer.TargetType.My_e, EffectPlayer.State.None_e, skillModel, null, selfTimes[i]);
			SetAttackData(CreateAttackData(new MonsterModelData.EffectData[] { data }, 0, skillModel, 0, 0f));
			PlayEffectSE(selfNames[i], selfTimes[i], BattleSeManager.CATEGORY_SKILL, skillModel.SeIndex);
		}
		if (skillTarget == null)
		{
			return;
		}
		BattleSkillData.EffectType[] types = { BattleSkillData.EffectType.ShotStraight_e, BattleSkillData.EffectType.TargetALL_e, BattleSkillData.EffectType.HighLowALL_e };
		foreach (BattleSkillData.EffectType type in types)
		{
			string[] names = skillPerData.GetEffectName(info.veffect, sml, range, type);
			float[] times = skillPerData.GetFireTime(info.veffect, sml, range, type);
			RegistSkillEffects(names);
			for (int i = 0; i < names.Length; i++)
			{
				foreach (MonsterModel target in skillTarget)
				{
					// Dead targets get no effect, but the sound still plays once for each effect
					// name.
					if (target == null || !target.IsAliveOriginal())
					{
						continue;
					}
					// Straight shots start at the user and fly to the target. The other types play
					// on the target.
					EffectPlayer.State state = (type == BattleSkillData.EffectType.ShotStraight_e) ? EffectPlayer.State.TargetStraight_e : EffectPlayer.State.None_e;
					EffectPlayer.TargetType pType = (type == BattleSkillData.EffectType.ShotStraight_e) ? EffectPlayer.TargetType.My_e : EffectPlayer.TargetType.Target_e;
					MonsterModelData.EffectData data = CreateEffectData(0, names[i], pType, state, skillModel, target, times[i]);
					SetAttackData(CreateAttackData(new MonsterModelData.EffectData[] { data }, 0, skillModel, 0, 0f));
				}
				PlayEffectSE(names[i], times[i], BattleSeManager.CATEGORY_SKILL, skillModel.SeIndex);
			}
		}
	}

	/// <summary>
	/// スキル対象を決める
	/// </summary>
	protected virtual bool SkillTargeting(MonsterModelData.PartyGroup group, SkillData.Info info)
	{
		MonsterModel[] own = (group == MonsterModelData.PartyGroup.Enemy_e) ? enemyModel : heroModel;
		MonsterModel[] other = (group == MonsterModelData.PartyGroup.Enemy_e) ? heroModel : enemyModel;
		int target;
		// Stays -1 unless a case sets it. The puzzle-type targets leave it that way.
		skillTargetType = -1;
		switch (info.target)
		{
			case SKILLT_HERO_TEAM:
				skillTarget = own;
				skillTargetType = 1;
				break;
			case SKILLT_HERO_SINGLE:
				// A single target on the user's own side is drawn by lottery. A negative result
				// means no valid target, and targeting fails.
				target = (group == MonsterModelData.PartyGroup.Enemy_e) ? LotteryEnemyBySkill(info, skillModel, false) : LotteryHero(skillModel, false);
				if (0 > target)
				{
					return false;
				}
				skillTarget = new MonsterModel[] { own[target] };
				skillTargetType = 0;
				break;
			case SKILLT_ENEMY_TEAM:
				skillTarget = other;
				skillTargetType = 1;
				break;
			case SKILLT_ENEMY_SINGLE:
				target = (group == MonsterModelData.PartyGroup.Enemy_e) ? LotteryHero(skillModel, true) : LotteryEnemyBySkill(info, skillModel, true);
				if (0 > target)
				{
					return false;
				}
				skillTarget = new MonsterModel[] { other[target] };
				skillTargetType = 0;
				break;
			case SKILLT_PAZZLE:
			case SKILLT_TARGET_7:
			case SKILLT_TARGET_8:
				skillTarget = own;
				break;
			default:
				// Any other target value aims at the user alone.
				skillTarget = new MonsterModel[] { skillModel };
				skillTargetType = 0;
				break;
		}
		// Must follow the switch, because SkillCutInEnd compares this group with skillGroup to
		// choose fight or magic.
		skillTargetGroup = CreateSkillTargetGroup(group, info.target);
		return true;
	}

	/// <summary>
	/// スキル演出用の配置（敵のスキルは使用者を中央へ）
	/// </summary>
	protected virtual void SkillReposition(MonsterModelData.PartyGroup group, MonsterModel model)
	{
		// Models moved by the stack performance go back onto their anchors first.
		foreach (MonsterModel member in heroModel)
		{
			if (member == null)
			{
				continue;
			}
			// Every hero goes back onto its anchor with a positive scale.
			member.ResetTransform();
			member.SetDefaultScale(new Vector3(member.MonsterScale, member.MonsterScale, member.MonsterScale));
		}
		foreach (MonsterModel member in enemyModel)
		{
			if (member == null)
			{
				continue;
			}
			member.ResetTransform();
			// Enemies get a negative x scale, so they face the other way.
			member.SetDefaultScale(new Vector3(-member.MonsterScale, member.MonsterScale, member.MonsterScale));
		}
		switch (group)
		{
			case MonsterModelData.PartyGroup.Hero_e:
				// A friend has no anchor of its own, so it steps into the fifth hero slot.
				if (model.IsFriend())
				{
					model.SetParent(modelsParent.transform.Find(HERO_POS_NAME[4]));
					model.ResetTransform();
					model.SetDefaultScale(new Vector3(model.MonsterScale, model.MonsterScale, model.MonsterScale));
				}
				model.SetActiveObject(true);
				break;
			case MonsterModelData.PartyGroup.Enemy_e:
				// The user takes ENEMY_POS_NAME[2]; the others spread by the living count.
				int[][] indexArr = new[] { new int[0], new[] { 0 }, new[] { 0, 4 }, new[] { 0, 1, 3 }, new[] { 0, 1, 3, 4 } };
				// With cnt living enemies the others use row cnt-1. For 3 living enemies the user
				// goes to position 2 and the other two take positions 0 and 1 from row {0,1,3}.
				int cnt = GetAliveEnmyCount();
				int enemyPos = 0;
				for (int i = 0; i < enemyModel.Length; i++)
				{
					if (enemyModel[i] == null || !enemyModel[i].IsAliveOriginal())
					{
						continue;
					}
					Transform target;
					if (enemyModel[i] == model)
					{
						target = modelsParent.transform.Find(ENEMY_POS_NAME[2]);
					}
					else
					{
						// Enemies beyond what the row holds keep their current anchor and are not
						// moved.
						if (cnt < 1 || indexArr[cnt - 1].Length <= enemyPos)
						{
							continue;
						}
						target = modelsParent.transform.Find(ENEMY_POS_NAME[indexArr[cnt - 1][enemyPos]]);
						enemyPos++;
					}
					enemyModel[i].SetParent(target);
					enemyModel[i].ResetTransform();
					// Aura models get a fixed mirrored unit scale instead of MonsterScale, and
					// receive an aura if they have none yet.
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
	/// スキル演出終了：画面を暗くして元に戻す準備
	/// </summary>
	protected void SkillBack()
	{
		// The mask fades to opaque over 0.2 seconds so the restore below happens hidden.
		alertMask.SetRenderQueue(4000);
		alertMask.setFade(0f, 1f, 0.2f, new Vector3(0f, 380f, 0f), new Vector2(640f, 376f));
		State = Battle.SkillBack_e;
	}

	/// <summary>
	/// 暗転中にモデルとカメラを元へ戻す
	/// </summary>
	protected virtual void SkillBackEnd()
	{
		// While hidden, effects stop, queued entries are dropped, queued sounds are cancelled and
		// any shake ends.
		NoneActiveAllEffect();
		PlayDataClear();
		seManager.Cancel();
		if (shakeManager != null)
		{
			shakeManager.ShakeEnd();
		}
		PlayModelsAnim(1);
		PlayCameraAnim(1);
		VisibleBG(bgID);
		VersionUtility.SetActive(bgMortal, false);
		VisibleEnemy();
		// Puts every model back on its own anchor; friends are hidden again there.
		ObjectReposition();
		for (int i = 0; i < heroModel.Length; i++)
		{
			// Only living non-friend heroes restart animation 0, while every enemy does.
			if (heroModel[i] != null && !heroModel[i].IsFriend() && heroModel[i].IsAliveOriginal())
			{
				heroModel[i].PlayAnimation(0);
			}
		}
		for (int i = 0; i < enemyModel.Length; i++)
		{
			if (enemyModel[i] != null)
			{
				enemyModel[i].PlayAnimation(0);
			}
		}
		ShowEnemyBalloon();
		treasureInfo.SetVisibleBox(true);
		if (conCamera != null)
		{
			conCamera.HolizontalFlip = false;
		}
		// Skill-loaded effects are freed now that none of them is playing.
		RemoveRegistEffects();
		SoundManager.ReleaseSkillSE();
		alertMask.SetRenderQueue(4000);
		alertMask.setFade(1f, 0f, 0.2f, new Vector3(0f, 380f, 0f), new Vector2(640f, 376f));
		State = Battle.SkillBackEnd_e;
	}

	/// <summary>
	/// 明転を待ってスキル効果を反映する
	/// </summary>
	protected virtual void DoSkillEnd()
	{
		// The treasure box goes back to where its enemy dropped it.
		if (treasureInfo.IsTreasure)
		{
			// The box follows the dropping enemy's current position and facing.
			MonsterModel dropModel = GetTreasureDropModel();
			if (null != dropModel)
			{
				treasureInfo.BoxPos = dropModel.GetPosition();
				treasureInfo.BoxAngle = dropModel.GetForward();
			}
		}
		// SkillEnd runs only after the fade has finished. Until then each call only moves the box.
		if (alertMask.isFadeEnd())
		{
			SkillEnd();
		}
	}

	#endregion
}
