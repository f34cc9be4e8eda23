using System;
using System.Collections.Generic;
using UnityEngine;
using ObneRix;

public partial class BattleQuest : SceneBase
{

	#region Private Method
	////////////////////////////////////////////////////////////
	//攻撃追撃先モンスターリスト
	////////////////////////////////////////////////////////////
	private List<AttackEnemy> getAOEAddMonsterList(int mainTarget, MonsterModel attackerModel)
	{
		//追撃先モンスターリスト
		List<AttackEnemy> addMonsterList = new List<AttackEnemy>();

		//攻撃者のパッシブスキルを取得
		var cond = attackerModel.PassiveCondition;

		//追撃パッシブスキルから追撃先最大数を取得
		var MAX_COUNT = (int)cond.GetTotalPower(TeamCondition.AOE);
		// The power total is cast to int, so a total of 2.7 allows two follow-up targets. Zero or
		// below returns the empty list before any enemy is examined. Past this point AddRate
		// becomes ExParam1 divided by -100, so 50 gives -0.5, and the initial -0.5 is always
		// replaced.
		if (0 >= MAX_COUNT) return addMonsterList;

		//追撃ダメージ比率
		var AddRate = -0.5f;
		//最終ダメージに追加パラメーターがあるなら計算;
		AddRate = (cond.GetTotalExParam1(TeamCondition.AOE) / -100f);

		//メインターゲットのSlotを見る
		var baseSlot = enemyModel[mainTarget].Slot;

		//生存モンスターリストを作成
		var lifeMonster = new Dictionary<int, MonsterModel>();

		// Candidates are keyed by Slot. Enemies that share the main target's slot, and enemies
		// that fail IsAliveOriginal, are left out.
		foreach (var chara in enemyModel)
		{
			//メインターゲットのSlotと同じモンスターは除外
			if (baseSlot == chara.Slot)
			{
				continue;
			}

			//没死モンスターは除外
			if (!chara.IsAliveOriginal())
			{
				continue;
			}

			// Dictionary.Add throws on a duplicate key, so the surviving enemies outside the main
			// slot must each have a distinct Slot.
			lifeMonster.Add(chara.Slot, chara);
		}

		//追撃先がいない場合は追撃なしで終了
		if (lifeMonster.Count == 0) return addMonsterList;

		//生存モンスターの最大Slot、最低Slotを取得
		var maxSlot = int.MinValue;
		// The slot bounds let the search skip lookups past the outermost survivors. Every
		// candidate lies within them, so the search below reaches each one once index equals its
		// distance from baseSlot.
		var minSlot = int.MaxValue;
		foreach (var slot in lifeMonster.Keys)
		{
			maxSlot = Mathf.Max(maxSlot, slot);
			minSlot = Mathf.Min(minSlot, slot);
		}

		//ターゲットを決定するために、左右にSlotをずらしながら調べていく
		var index = 0;

		//念のため無限ループしない保険を
		var indexLimit = 10000;

		// The search steps outward one slot per pass and checks right before left. With baseSlot
		// 2, survivors at 1, 3 and 4, and MAX_COUNT 2, pass one takes 3 and then 1, and the loop
		// ends with [3, 1].
		while (MAX_COUNT > addMonsterList.Count && 0 < lifeMonster.Count)
		{
			//次のインデックスへ
			index++;
			// The loop normally stops once the list is full or every candidate has been taken.
			// This cap is reached only when a survivor sits more than 10000 slots from baseSlot.
			if (indexLimit < index)
			{
				Debug.LogWarning("getAOEAddMonsterList failed.[maxDiff]");
				break;
			}

			// One variable receives the result of both TryGetValue calls in a pass.
			MonsterModel targetChara = null;

			//ターゲットSlotを右側が攻撃対象の場合を先に調べて追撃リストに加える

			//右側(つまりSlotの多いほう)
			var right = baseSlot + index;

			//右側の攻撃対象が生存モンスターリストにいるなら追撃対象にする。
			if (right <= maxSlot && lifeMonster.TryGetValue(right, out targetChara))
			{
				// Each picked enemy is removed from the candidates, which the while condition
				// relies on to end once none are left.
				addMonsterList.Add(new AttackEnemy(targetChara, AddRate));

				//右側のターゲットは追撃対象とするので生存モンスターリストから削除
				lifeMonster.Remove(right);

				//追撃最大数に達したら処理を終了
				if (MAX_COUNT <= addMonsterList.Count) break;
			}

			//ターゲットSlotを左側を調べて追撃リストに加える

			//左側(つまりSlotを減らす方向)
			var left = baseSlot - index;

			//左側の攻撃対象が生存モンスターリストにいるなら追撃対象にする。
			if (left >= minSlot && lifeMonster.TryGetValue(left, out targetChara))
			{
				// The left pick needs no count check of its own, because the while condition tests
				// the count before the next pass.
				addMonsterList.Add(new AttackEnemy(targetChara, AddRate));

				//左側のターゲットは追撃対象とするので生存モンスターリストから削除
				lifeMonster.Remove(left);
			}
		}//while

		// The list is ordered nearest first, and on equal distance the higher slot comes first.
		return addMonsterList;
	}//getAOEAddMonsterList()


	/// <summary>
	/// A null model returns before any shared state changes. Otherwise the previous stack model is
	/// replaced and the timers restart. Only types 4 and 5 produce an effect, but the combo count
	/// advances for every type.
	/// </summary>
	public void StackReleaseAttackShowTime(int type, MonsterModel model, int animPattern, int index)
	{
		if (model == null)
		{
			return;
		}
		// A friend-slot stack model that is not in motion is put back in place, and the heroes set
		// idle, before it is overwritten below.
		if ((mStackModel != null) && mStackModel.IsFriend() && !mStackModel.IsMotion)
		{
			ObjectReposition();
			ChangeHeroIdle();
		}
		string effectName = string.Empty;
		float showtime = BEGINNER_AUTO_SKILL_EFFECT_SHOW_TIME;

		mStackModel = model;
		countTime = 0f;
		stackTime = 0.6f;

		// Type 4 takes the effect name and timing from the model's sub effect. Its sound plays
		// only when isSubSe is set.
		if (type == 4)
		{
			mStackModel.DoBattleAttack();

			effectName = mStackModel.SubEffectName;
			showtime = mStackModel.SubEffectTiming;

			if (isSubSe)
			{
				PlaySE(mStackModel.GetBattleAttackSE(),
					   mStackModel.SubEffectTiming,
					   0,
					   mStackModel.SeIndex);
			}
		}
		else if (type == 5)
		{
			// Type 5 uses a fixed effect name with the default show time. Its sound plays only
			// when isStackSe is set.
			mStackModel.DoStackAttack();

			// 1攻撃になってからはこの処理でヒットエフェクトの文字列が帰ってくるのがもらえないので現状固定
			effectName = "eff_b92_001_01";
			showtime = BEGINNER_AUTO_SKILL_EFFECT_SHOW_TIME;

			if (isStackSe)
			{
				PlaySE(SoundManager.SEID.sword_L_e,
					   showtime,
					   0,
					   mStackModel.SeIndex);
			}
		}

		// Attack data is built only when an effect name exists, which means type 5, or type 4 with
		// a non-empty SubEffectName.
		if (!string.IsNullOrEmpty(effectName))
		{
			MonsterModelData.EffectData[] effectDatas = new MonsterModelData.EffectData[1] {
				CreateEffectData(type,
				effectName,
				EffectPlayer.TargetType.My_e,
				EffectPlayer.State.None_e,
				mStackModel,
				null,
				showtime
				),
			};

			MonsterModelData.AttackData attackdata = CreateAttackData(effectDatas, type, mStackModel, 0, 0);
			SetAttackData(attackdata);
		}

		// COMBO2ボールを利用する
		if (comboCount == 0)
		{
			// The first call after comboCount is reset shows the first combo pop. Later calls show
			// the running count, so the second call shows 1.
			sceneObnerixMain.DispComboPopFirst(animPattern);
		}
		else
		{
			sceneObnerixMain.ComboPopCount(comboCount, animPattern);
		}


		comboCount++;


		//一撃目の攻撃タイプタイプを情報をキャッシュしておく
		//（テトリスはキャンセルできるので、本来ならライン敵に一撃目から絶対当たる攻撃タイプを決めておいて無効化するのが理想）
		CheckLastAttackAnimePattern(model, animPattern, index);
	}

	//最後の攻撃タイプを見て（スタック演出要）にするかどうかを決める virtual用
	protected virtual void CheckLastAttackAnimePattern(MonsterModel model, int animPattern, int index)
	{
		//先手でライン演出が発生した時、後ろから押してくる突進モンスターに
		//小技できていたのを書き換えないようにするための保険

		//最後の攻撃が大技でスタック演出がでる場合のため（スタック演出はしない判定の場合ここに来ない）
		if (animPattern == 5)
		{

			// Only pattern 5 records anything. The slot list and the index list grow together, one
			// entry each per call, so positions in them match. The state then switches to
			// BattleStack_e.
			mStackSlotList.Add(model.Slot);

			//スタックを攻撃したモンスターのインデックスを保管しておく
			mStackIndexList.Add(index);

			State = Battle.BattleStack_e;
		}
	}

	protected void SetReinforcementsAttackData()
	{
		// The list is cleared before the null check, so it ends up empty when there are no
		// reinforcements.
		mReinforcementsSlotList.Clear();

		if (reinforcementsModel == null) return;

		foreach(var reinforcements in reinforcementsModel)
		{
			mReinforcementsSlotList.Add(reinforcements.Slot);
		}
	}

	// スタック解放を攻撃したモンスターを、味方枠へ移動し、
	// スタックを攻撃した味方枠モンスターを、スタック枠へ移動する
	protected void ChangeStackMember(MonsterModel model)
	{
		// Only a model posted as Friend_e hides the heroes and moves the friend into the front
		// position.
		if (model.PostTag == MonsterModel.PartyPost.Friend_e)
		{
			HideHero();

			StackFriendReposition();
		}
	}

	// スタックのモンスターを切り替えるタイミングをチェックする
	protected virtual void CheckStackFriendMonster()
	{
		// Acting only when the camera flag differs from isFriendDisplay makes each switch run once
		// per change, rather than on every call while the flag holds.
		if (!isFriendDisplay
			&& sceneObnerixMain.sceneControledCamera.IsDisplayFriend)
		{
			// 友枠が表示されたので、敵と戦っているパーティを移動
			HideHero();

			//ここに入ってくるのは1フレーム目と2フレーム目の友枠出現時のみ

			//友枠に移動するのはここしかない
			StackFriendReposition();

			isFriendDisplay = true;
		}
		else if (isFriendDisplay
				 && !sceneObnerixMain.sceneControledCamera.IsDisplayFriend)
		{
			// 2枠パーティが表示されたので、元に戻す
			ObjectReposition();
			// The party returns in the reverse order of the hide branch: positions first, then
			// shadows, then idle animation.
			ShowHeroShadow();

			ChangeHeroIdle();

			isFriendDisplay = false;
		}
	}

	// 友枠を戦える位置に移動して、アニメ、影の制御を行う
	protected void StackFriendReposition()
	{
		Transform trans = null;
		MonsterModel model = null;

		// スロットに入っている友枠を探し出す
		for (int i = 0; i < heroModel.Length; ++i)
		{
			// IsFriend is called on each entry until a friend is found, so entries up to the
			// friend must be non-null. Only the first friend in array order is moved.
			if (heroModel[i].IsFriend())
			{
				model = heroModel[i];
				break;
			}
		}

		if (model == null)	//編成に友枠がいない場合はここで終了
		{
			return;
		}

		//1列目に移動させる予定場所のGameObjectを位置書き込みのために取得
		trans = modelsParent.transform.Find(HERO_POS_NAME[0]);

		//移動制御本体（GameObjectのスロットを入れ替えて、影オブジェクト引き継ぎWrapもこれをコールして実行してる）
		model.SetParent(trans);
		// The transform is reset after reparenting so the model takes on the new parent's
		// position.
		model.ResetTransform();

		if (model.Shadow == null)
		{
			// A missing shadow is created here, because ClingReposition is called on the shadow
			// right after.
			SetShadow(model);
		}

		// 影の取る場所とかを挿げ替え
		model.Shadow.ClingReposition();
		model.SetDefaultScale(new Vector3(model.MonsterScale, model.MonsterScale, model.MonsterScale));
		model.SetActiveObject(true);

		if (model.Shadow != null)
		{
			model.Shadow.Play();
		}

		// アニメーションもNoneから戦闘用アイドルに戻す
		model.CrossFadeIdle();
	}

	// スタック時（とスタック終了時）に、モンスターを回転させる
	//スタック演出中のモンスターを自動で回転させる
	protected void RotateStackMonsters()
	{
		// The rotation arrays are indexed by a counter that skips null models. Saving and
		// restoring skip the same entries, so the indices match as long as the same entries stay
		// null.
		int i = 0;

		if (conCamera.IsStackCamera)
		{
			// On the first call with the stack camera active, the current rotation of every model
			// is saved for restoring later.
			if (!isLastCamera)
			{
				i = 0;
				foreach (MonsterModel model in heroModel)
				{
					if (model == null)
					{
						continue;
					}

					heroOriginalRotation[i] = model.transform.rotation;
					++i;
				}
				i = 0;

				foreach (MonsterModel enemy in enemyModel)
				{
					if (enemy == null)
					{
						continue;
					}

					enemyOriginalRotation[i] = enemy.transform.rotation;
					++i;
				}
			}

			if (conCamera.IsFinalPhase)
			{
				// 演出終了（攻撃で倒す場合も含む）
				i = 0;
				foreach (MonsterModel model in heroModel)
				{
					if (model == null)
					{
						continue;
					}

					// Lerp with Time.deltaTime * 10 moves about a sixth of the remaining angle per
					// frame at 60 fps, so the rotation eases back instead of snapping.
					model.transform.rotation = Quaternion.Lerp(model.transform.rotation, heroOriginalRotation[i], Time.deltaTime * 10);

					++i;
				}
				i = 0;

				foreach (MonsterModel enemy in enemyModel)
				{
					if (enemy == null)
					{
						continue;
					}

					// 倒される演出の時のみ、回転値を戻さない
					if (!enemy.IsDeadTurn)
					{
						enemy.transform.rotation = Quaternion.Lerp(enemy.transform.rotation, enemyOriginalRotation[i], Time.deltaTime * 10);
					}

					// The counter advances even for enemies that are not rotated, which keeps
					// later enemies lined up with their saved rotations.
					++i;
				}

			}
			else
			{
				// 演出中
				foreach (MonsterModel model in heroModel)
				{
					if (model == null)
					{
						continue;
					}

					// 敵が上下しても戦う側は顔を上げ下げしないように強制的に敵の足の方向を向かせる
					model.transform.LookAt(enemyModel[0].GetPosition());
				}

				// Enemies turn toward the active hero only while the battleCamera option is off.
				// Otherwise they keep their current facing.
				if (!SystemData.Option.battleCamera)
				{
					// プレイヤーを見ている敵モンスターは、味方無転を意識しない方向を見るのをやめて味方の方を見るようにする

					foreach (MonsterModel enemy in enemyModel)
					{
						if (enemy == null)
						{
							continue;
						}
						enemy.transform.LookAt(heroModel[conCamera.ActiveHero].GetPosition());
					}
				}
			}
		}
		else
		{
			// When the stack camera has just turned off, every saved rotation is applied at once.
			if (isLastCamera)
			{
				i = 0;
				foreach (MonsterModel model in heroModel)
				{
					if (model == null)
					{
						continue;
					}

					model.transform.rotation = heroOriginalRotation[i];
					++i;
				}
				i = 0;

				foreach (MonsterModel enemy in enemyModel)
				{
					if (enemy == null)
					{
						continue;
					}

					enemy.transform.rotation = enemyOriginalRotation[i];
					++i;
				}
			}
		}

		// Storing this call's camera state is what lets the next call detect entering and leaving
		// the stack camera.
		isLastCamera = conCamera.IsStackCamera;
	}
	#endregion

	#region Public Method

	#region Boss warning

	public void StartBossEmergence()
	{
		// The offset is computed once and added to every y value below, so all pieces shift
		// together.
		float addh = GetOffsetOfScreenHeight();

		BossWaningSetActive(true);
		// The repeating warning band starts here only while the state is Move_e.
		// ActivateWarningRepeat can start it later.
		if (State == Battle.Move_e)
		{
			WarningRepeat(addh);
		}

		// The ten pieces each tween between points with the same x that differ by about 245 in y.
		// The second argument steps from 0.0 to 0.9 across them, in index order from left to
		// right.
		BeginTweenPosition(bwsPos[0], 0.0f, 0.1f,
						   new Vector3(-252.5f, 581f + addh, 0f), new Vector3(-252.5f, 336.5f + addh, 0f));
		BeginTweenPosition(bwsPos[1], 0.1f, 0.1f,
						   new Vector3(-195f, 577.5f + addh, 0f), new Vector3(-195f, 333f + addh, 0f));
		BeginTweenPosition(bwsPos[2], 0.2f, 0.1f,
						   new Vector3(-137.5f, 578.5f + addh, 0f), new Vector3(-137.5f, 334f + addh, 0f));
		BeginTweenPosition(bwsPos[3], 0.3f, 0.1f,
						   new Vector3(-76f, 579f + addh, 0f), new Vector3(-76f, 334.5f + addh, 0f));
		BeginTweenPosition(bwsPos[4], 0.4f, 0.1f,
						   new Vector3(-20f, 572f + addh, 0f), new Vector3(-20f, 334f + addh, 0f));
		BeginTweenPosition(bwsPos[5], 0.5f, 0.1f,
						   new Vector3(39.5f, 578.5f + addh, 0f), new Vector3(39.5f, 334.5f + addh, 0f));
		BeginTweenPosition(bwsPos[6], 0.6f, 0.1f,
						   new Vector3(98f, 579.5f + addh, 0f), new Vector3(98f, 335f + addh, 0f));
		BeginTweenPosition(bwsPos[7], 0.7f, 0.1f,
						   new Vector3(157.5f, 579f + addh, 0f), new Vector3(157.5f, 334.5f + addh, 0f));
		BeginTweenPosition(bwsPos[8], 0.8f, 0.1f,
						   new Vector3(215.5f, 578.5f + addh, 0f), new Vector3(215.5f, 334f + addh, 0f));
		BeginTweenPosition(bwsPos[9], 0.9f, 0.1f,
						   new Vector3(273.5f, 580f + addh, 0f), new Vector3(273.5f, 335.5f + addh, 0f));
	}//StartBossEmergence()

	protected void WarningRepeat(float addh)
	{
		// Each row holds three pieces whose starting x values are about 354 apart. The top row
		// moves left by 355 and the bottom row moves right by 355, all with the same 2.0 value.
		PlayTweenPosition(bwwPos[0], 0.0f, 2.0f,
						  new Vector3(-142.5f, 400f + addh, 0f), new Vector3(-497.5f, 400f + addh, 0f));
		PlayTweenPosition(bwwPos[1], 0.0f, 2.0f,
						  new Vector3(211.5f, 400f + addh, 0f), new Vector3(-143.5f, 400f + addh, 0f));
		PlayTweenPosition(bwwPos[2], 0.0f, 2.0f,
						  new Vector3(566.5f, 400f + addh, 0f), new Vector3(210.5f, 400f + addh, 0f));

		PlayTweenPosition(bwwPos[3], 0.0f, 2.0f,
						  new Vector3(142.5f, 273f + addh, 0f), new Vector3(497.5f, 273f + addh, 0f));
		PlayTweenPosition(bwwPos[4], 0.0f, 2.0f,
						  new Vector3(-211.5f, 273f + addh, 0f), new Vector3(143.5f, 273f + addh, 0f));
		PlayTweenPosition(bwwPos[5], 0.0f, 2.0f,
						  new Vector3(-566.5f, 273f + addh, 0f), new Vector3(-210.5f, 273f + addh, 0f));
	}//WarningRepeat()

	protected void ActivateWarningRepeat(bool on)
	{
		// Nothing happens when the active state already matches. Turning the warning off only
		// starts the fade, which BossWarningUpdate finishes.
		if (VersionUtility.IsActive(bossWarning) == on)
		{
			return;
		}

		BossWaningSetActive(on);
		if (on)
		{
			WarningRepeat(GetOffsetOfScreenHeight());
		}
	}//ActivateWarningRepeat()

	protected float GetOffsetOfScreenHeight()
	{
		// Both screen dimensions must be positive before dividing. Otherwise the offset is 0.
		if ((0 < Screen.height) && (0 < Screen.width))
		{
			if (Screen.height > Screen.width)
			{
				// For a 1080x1920 portrait screen, the offset is (1.778 - 1.5) * 100, or about
				// 27.8.
				return (((float)Screen.height / Screen.width) - 1.5f) * 100f;
			}
			else
			{
				// For a 1920x1080 landscape screen, the offset is (1.778 - 0.667) * 100, or about
				// 111.1. 2f / 3 is float division, so the fraction is kept.
				return (((float)Screen.width / Screen.height) - (2f / 3)) * 100f;
			}
		}
		return 0f;
	}//GetOffsetOfScreenHeight()


	public void BossWaningSetActive(bool flg)
	{
		if (flg)
		{
			//警報のマテリアルが残ってる場合があるので状態はリセット
			bossWarningFadeAlpha = 0.0f;
			// Resetting alpha and the fade-out flag before activating makes the warning fade in
			// again from zero.
			bossWarningFadeOut = false;

			VersionUtility.SetActive(bossWarning, true);
		}
		else
		{
			// Deactivation is not done here. BossWarningUpdate disables the object once the alpha
			// has faded to zero.
			bossWarningFadeOut = true;
		}
	}//BossWaningSetActive()

	private void BossWarningUpdate()
	{

		if (null == bossWarning)
		{
			return;
		}

		//スクロールリストの意味合いも兼ねてるので、非アクティブだった場合、初期値は0で
		if (!VersionUtility.IsActive(bossWarning))
		{
			// An inactive warning keeps its alpha at 0, so the next activation starts from fully
			// transparent.
			bossWarningFadeAlpha = 0.0f;
			return;
		}

		if (bossWarningFadeOut)
		{
			//フェードアウト
			bossWarningFadeAlpha -= Time.deltaTime * 5.0f;
		}
		else
		{
			//フェードイン
			bossWarningFadeAlpha += Time.deltaTime * 5.0f;
		}
		// Alpha changes by deltaTime * 5 per call, so a full fade in or out takes about 0.2 s. It
		// is clamped to the range 0 to 1.
		bossWarningFadeAlpha = Mathf.Clamp01(bossWarningFadeAlpha);

		//なんか置き換わってた時の保険
		foreach (var sprite in bossWarningSprites)
		{
			if (null == sprite)
			{
				// Null entries in the sprite array are skipped rather than dereferenced.
				continue;
			}
			sprite.alpha = bossWarningFadeAlpha;
		}

		if (0 >= bossWarningFadeAlpha)
		{
			// Deactivation happens only here, once the alpha has reached zero.
			VersionUtility.SetActive(bossWarning, false);
		}
	}//BossWarningUpdate()
	#endregion

	#region Sound

	//演出エフェクトのSE再生変数
	protected void PlayEffectSE(string effectName, float delay, int category, int index)
	{
		if (!isEffectSe)
		{
			return;
		}
		// The effect name maps to a sound ID. none_e means the effect has no sound, so nothing is
		// registered.
		SoundManager.SEID seid = EffectPlayer.GetSeID(effectName);
		if (seid != SoundManager.SEID.none_e)
		{
			// The delay passed in is extended by the per-sound timing from seManager.
			seManager.Regist(seid, delay + seManager.GetTiming(seid), category, index);
		}

	}//PlayEffectSE()


	protected void PlayEffectSE(int id, float delay, int category, int index)
	{
		if (!isEffectSe)
		{
			return;
		}
		SoundManager.SEID seid = EffectPlayer.GetSeID(id);
		if (seid != SoundManager.SEID.none_e)
		{
			seManager.Regist(seid, delay + seManager.GetTiming(seid), category, index);
		}
	}//PlayEffectSE()


	protected void PlaySE(int id, float delay, int category, int index)
	{
		// ID 0 means no sound. Any other value is converted to a SEID by Utility.ToEnum before
		// registering.
		if (0 == id)
		{
			return;
		}
		SoundManager.SEID seid = (SoundManager.SEID)Utility.ToEnum(id, typeof(SoundManager.SEID));
		seManager.Regist(seid, delay + seManager.GetTiming(seid), category, index);
	}//PlaySE()


	public void PlaySE(SoundManager.SEID seid, float delay, int category, int index)
	{
		// The enum value 0 is treated as no sound.
		if (0 == seid)
		{
			return;
		}
		seManager.Regist(seid, delay + seManager.GetTiming(seid), category, index);
	}//PlaySE()

	//ダメージボイス
	public void PlayDamageSE(uint mAttr, uint oAttr, int category, int index)
	{

		if (!isDamageSe)
		{
			return;
		}
		// This overload forwards with a time of 0. The flag is checked again inside, with the same
		// result.
		PlayDamageSE(mAttr, oAttr, 0f, category, index);

	}//PlayDamageSE()

	//ダメージボイス
	public void PlayDamageSE(uint mAttr, uint oAttr, float time, int category, int index)
	{

		if (!isDamageSe)
		{
			return;
		}

		//スキル演出ならダメージボイスを出さない
		if (CheckSkillPerformance())
		{
			return;
		}

		// A weakness match plays damage_L_e. Any other pairing plays damage_M_e.
		if (true == ObneRixAttr.CheckWeak(mAttr, oAttr))
		{
			PlaySE(SoundManager.SEID.damage_L_e, time, category, index);
		}
		else
		{
			PlaySE(SoundManager.SEID.damage_M_e, time, category, index);
		}

	}//PlayDamageSE()

	//攻撃側のカテゴリを取得
	public int ConvertSeCategory(int attackType, MonsterModelData.PartyGroup group)
	{
		// Attack types 1 to 3 always map to category 2, whatever the group. Other types map Hero
		// to 0 and Enemy to 1, and any other group gives -1.
		switch (attackType)
		{
			//防衛時
			case 1:
			case 2:
			case 3:
				return 2;

			//攻撃時	
			default:
				switch (group)
				{
					case MonsterModelData.PartyGroup.Hero_e:
						return 0;
					case MonsterModelData.PartyGroup.Enemy_e:
						return 1;
					default:
						return -1;
				}
		}//switch
	}//ConvertSeCategory()
	#endregion

	#region Balloon
	protected virtual bool CheckEnableBalloon(int index)
	{
		// Out-of-range indices return false. An in-range index must refer to a non-null entry,
		// because its AttackWaitDisp is read.
		if (0 > index || enemyModel.Length <= index)
		{
			return false;
		}

		return 0.0f < enemyModel[index].AttackWaitDisp;
	}//CheckEnableBalloon()

	protected virtual int GetBalloonDispState(int index)
	{
		if (0 > index || enemyModel.Length <= index)
		{
			return 0;
		}

		// The cast truncates, so an AttackWaitDisp of 2.9 gives state 2.
		return (int)enemyModel[index].AttackWaitDisp;
	}//GetBalloonDispState()

	protected virtual void UpdateBalloon()
	{
		for (int i = 0; i < enemyModel.Length; i++)
		{
			if (enemyModel[i] == null || !enemyModel[i].IsAlive())
			{
				continue;
			}
			// Balloons are looked up by the model's ModelIndex, not by the loop index i.
			enemyBallon[enemyModel[i].ModelIndex].SetState(GetBalloonDispState(i));
		}
	}

	public void FadeInEnemyBalloon()
	{
		for (int i = 0; i < enemyModel.Length; i++)
		{
			FadeInEnemyBalloon(i);
		}
	}

	public virtual void FadeInEnemyBalloon(int index)
	{
		// Null entries and enemies that fail IsAliveOriginal are skipped, before the balloon is
		// positioned.
		if (enemyModel[index] == null || !enemyModel[index].IsAliveOriginal())
		{
			return;
		}
		enemyBallon[enemyModel[index].ModelIndex].SetState(GetBalloonDispState(index));

		// The skeleton table is indexed by SkelID - 1, so SkelID must be at least 1.
		Vector3 wpos = enemyModel[index].GetRootTranslatePoint(EnemyBalloon.SkelCorrectTable[(int)enemyModel[index].SkelID - 1]);
		Vector3 pos = mainCamera.WorldToViewportPoint(wpos);

		// Viewport x runs from 0 to 1 and is mapped to a screen width centered on 0. With x = 0.75
		// and a width of 720, the position is 540 - 360 = 180.
		pos.x *= screenSize.x;
		pos.x -= screenSize.x / 2;

		// Viewport y is scaled into the battle field height above battle_bottom_y, and z is fixed
		// at 30.
		pos.y = battle_bottom_y + (battleField_y * pos.y);
		pos.z = 30;
		enemyBallon[enemyModel[index].ModelIndex].SetPosition(pos, enemyModel[index].ModelIndex, enemyModel[index].SkelID);

		// Balloons that are already visible are left alone, so their fade-in does not restart.
		if (CheckEnableBalloon(index) && !enemyBallon[enemyModel[index].ModelIndex].Visible)
		{
			enemyBallon[enemyModel[index].ModelIndex].SetVisible(true);
			enemyBallon[enemyModel[index].ModelIndex].FadeInAnimation();
		}
	}//FadeInEnemyBalloon()

	protected virtual void FadeInHideEnemyBalloon()
	{
		for (int i = 0; i < enemyModel.Length; i++)
		{
			// An enemy must pass IsAlive here and also IsAliveOriginal inside FadeInEnemyBalloon
			// before its hidden, enabled balloon fades in.
			if (enemyModel[i] == null || !enemyModel[i].IsAlive())
			{
				continue;
			}

			if (!CheckEnableBalloon(i))
			{
				continue;
			}

			if (!enemyBallon[enemyModel[i].ModelIndex].Visible)
			{
				FadeInEnemyBalloon(i);
			}
		}
	}//FadeInHideEnemyBalloon()

	public virtual void FadeOutEnemyBalloon(int index)
	{
		if (enemyModel[index] == null)
		{
			return;
		}

		// Fade-out runs only for a balloon that exists and is visible.
		if (enemyBallon[enemyModel[index].ModelIndex] != null
			&& enemyBallon[enemyModel[index].ModelIndex].Visible)
		{
			enemyBallon[enemyModel[index].ModelIndex].FadeOutAnimation();
		}
	}//FadeOutEnemyBalloon()

	public virtual void HideEnemyBalloon()
	{
		for (int i = 0; i < enemyBallon.Length; i++)
		{
			// Every entry of enemyBallon is hidden, whatever the enemy models hold, so every entry
			// must be non-null.
			enemyBallon[i].SetVisible(false);
		}
	}//HideEnemyBalloon()

	protected virtual void HideEnemyBalloon(int index)
	{
		if (enemyModel[index] == null)
		{
			return;
		}
		enemyBallon[enemyModel[index].ModelIndex].SetVisible(false);
	}//HideEnemyBalloon()

	protected virtual void ShowEnemyBalloon()
	{
		for (int i = 0; i < enemyModel.Length; i++)
		{
			ShowEnemyBalloon(i);
		}
	}//ShowEnemyBalloon()

	protected virtual void ShowEnemyBalloon(int index)
	{
		if (enemyModel[index] == null || !enemyModel[index].IsAlive())
		{
			return;
		}

		if (!CheckEnableBalloon(index))
		{
			// A disabled balloon is hidden instead of shown, so this method also turns off
			// balloons whose wait display has dropped to zero.
			HideEnemyBalloon(index);
			return;
		}
		// Unlike FadeInEnemyBalloon, this shows and fades in even when the balloon is already
		// visible.
		enemyBallon[enemyModel[index].ModelIndex].SetVisible(true);
		enemyBallon[enemyModel[index].ModelIndex].FadeInAnimation();
	}//ShowEnemyBalloon()
	#endregion

	#region Damage popup
	public virtual void PopupHeroDamage(ulong damage, ulong preDamage, string addMessage = "")
	{
		// preDamage is not used. Only the damage and the message reach plMng.
		plMng.PopupHeroDamage(damage, addMessage);
	}
	public virtual void PopupHeroDamage(ulong damage, ulong preDamage, MonsterModel model, string addMessage = "")
	{
		// preDamage and model are not used. The call matches the overload above.
		plMng.PopupHeroDamage(damage, addMessage);
	}

	public virtual void PopupHeroRecovery(ulong recovery
		, MonsterModel model = null)
	{
		// The model argument is not passed on.
		plMng.PopupHeroRecovery(recovery);
	}

	public virtual void PopupEnemyDamage(ulong damage)
	{
		// Without a model, the enemy-damage popup goes through PopupEnemyDamage with no extra
		// message. The overloads that take a model use PopupDamage instead.
		plMng.PopupEnemyDamage(damage, string.Empty);
	}

	public virtual void PopupEnemyDamage(ulong damage, ulong preDamage, MonsterModel model, bool waitFlag = true)
	{
		plMng.PopupDamage(damage, preDamage, model, string.Empty, waitFlag);
	}

	public virtual void PopupEnemyDamage(ulong damage, ulong preDamage, MonsterModel model, string addMsg, bool waitFlag = true)
	{
		plMng.PopupDamage(damage, preDamage, model, addMsg, waitFlag);
	}

	public virtual void PopupEnemyRecovery(ulong recovery)
	{
		plMng.PopupEnemyRecovery(recovery);
	}

	public virtual void PopupEnemyRecovery(ulong recovery, MonsterModel model, bool waitFlag = true)
	{
		// This forwards to the message overload with an empty message.
		PopupEnemyRecovery(recovery, model, string.Empty, waitFlag);
	}

	public virtual void PopupEnemyRecovery(ulong recovery, MonsterModel model, string addMsg, bool waitFlag = true)
	{
		plMng.PopupRecovery(recovery, model, addMsg, waitFlag);
	}

	public void StartEnemyMoney(uint value, MonsterModel model)
	{
		// The money popup and the treasure money counter update together.
		plMng.PopupMoney(model, value);
		treasureInfo.CountUpMoney(value);
	}//StartEnemyMoney()

	public void PopupHeroText(string text)
	{
		plMng.PopupHeroText(text);
	}

	public void PopupEnemyText(string text, MonsterModel model, bool waitFlag = true)
	{
		plMng.PopupText(text, model, waitFlag);
	}

	public void PopupCenterText(string text, Vector3 offset, bool waitABSMode, int addWaitBufferCount, float scaleMagni = 1.0f)
	{
		plMng.PopupCenterText(text, offset, waitABSMode, addWaitBufferCount, scaleMagni);
	}//PopupCenterText()

	public void HidePopUp()
	{
		// All pending popups in plMng are cancelled.
		plMng.Cancel();
	}

	public void HideMoneyPopUp()
	{
		// Every MoneyPopUp under nguiBBase is deactivated.
		MoneyPopUp[] pop = VersionUtility.GetComponentsInChildren<MoneyPopUp>(nguiBBase);
		foreach (MoneyPopUp p in pop)
		{
			VersionUtility.SetActive(p.gameObject, false);
		}

	}//HideMoneyPopUp()
	#endregion

	#region Treasure
	private bool CheckTreasure(int bootySlot)
	{
		// In debug mode no slot is ever reported as holding treasure.
		if (isDebug)
		{
			return false;
		}

		return treasureInfo.CheckTreasure(bootySlot, currentStageNo);
	}//CheckTreasure

	private void CreateTreasureBox(Vector3 pos, Vector3 dir)
	{
		QuestMonsterData.StageInfoBase stage = questData.getMonsterInfo(currentStageNo);
		MonsterData.Info monster = MonsterData.GetMonster(stage.bootyId);

		// If the booty monster is missing, rarity defaults to 0, the first table entry.
		int rare = monster == null ? 0 : monster.rare;

		GameObject _obj = null;
		TreasureBox _treasure = null;

		// 宝箱の生成
		if (loadTreasure != null)
		{
			// A leftover load is logged, and then the reference is replaced below.
			Debug.LogError("errTreasureBoxLoad");
		}

		// Rarities past the table use its last entry. With a table length of 5, rarity 7 uses
		// index 4.
		if (rare < Resource.TreasureBox.TABLE.Length)
		{
			loadTreasure = SceneBase._resMng.LoadObject(TREASURE_PATH, Resource.TreasureBox.TABLE[rare]);
			_obj = SceneBase._resMng.CreateObject(TREASURE_PATH, Resource.TreasureBox.TABLE[rare]);
		}
		else //超高レア
		{
			loadTreasure = SceneBase._resMng.LoadObject(TREASURE_PATH, Resource.TreasureBox.TABLE[Resource.TreasureBox.TABLE.Length - 1]);
			_obj = SceneBase._resMng.CreateObject(TREASURE_PATH, Resource.TreasureBox.TABLE[Resource.TreasureBox.TABLE.Length - 1]);
		}
		// 影
		EffectPlayer _effShadow = CreateShadow();

		// The created object must carry a TreasureBox component, which Init prepares before
		// anything else is set.
		_treasure = _obj.GetComponent<TreasureBox>();
		_treasure.Init();

		sceneAddObject(gameObject, _obj);

		// The box is added to this scene object and placed on layer 9.
		sceneSetLayer(_obj, 9);

		_treasure.Pos = pos;
		// NOTE up色々と向きが逆のため
		_treasure.Angle = Quaternion.LookRotation(dir);

		// The shadow effect is placed at the box's position, and its model alpha is set fully
		// opaque.
		_treasure.Shadow = _effShadow;
		_treasure.Shadow.SetPosition(pos);
		_treasure.ShadowConfig = _effShadow.GetComponent<ShadowConfig>();
		_treasure.ShadowConfig.modelAlpha = 1.0f;

		// Appear runs only after position, angle and shadow are set.
		_treasure.Appear();

		// 宝箱情報にセット
		treasureInfo.SetTreasureBox(_treasure);
		// The box is handed to treasureInfo together with its 3D and 2D parents.
		treasureInfo.Parent3D = gameObject;
		treasureInfo.Parent2D = nguiPBase;
	}//CreateTreasureBox()

	public void CountUpStep()
	{
		treasureInfo.CountUpStep();
	}//CountUpStep

	protected virtual void InitVictory()
	{
		// Entering VictoryBefore_e restarts countTime from zero.
		State = Battle.VictoryBefore_e;
		countTime = 0.0f;
	}//InitVictory()


	public void PlayTreasureBoxDamage()
	{
		treasureInfo.PlayTreasureBoxDamage();
	}

	//おたからアイテム(宝箱から飛び上がる明るく1秒くらい光る星の演出)
	//死亡モンスターからアイテムドロップがある場合に取得
	protected MonsterModel GetTreasureDropModel()
	{
		// The first enemy in array order whose slot holds treasure is returned. The result is null
		// if there is none, or in debug mode.
		for (int i = 0; i < enemyModel.Length; i++)
		{
			if (enemyModel[i] == null)
			{
				continue;
			}

			if (CheckTreasure(enemyModel[i].Slot))
			{
				return enemyModel[i];
			}
		}
		return null;
	}

	//宝箱の破棄
	private void DestroyTreasureBox()
	{
		// Nothing happens unless a treasure was loaded. Clearing loadTreasure makes a repeated
		// call do nothing.
		if (loadTreasure != null)
		{
			SceneBase._guiMng.DestroyUI(treasureInfo.UI);
			treasureInfo.UI = null;
			treasureInfo.DestroyTreasure();
			loadTreasure = null;
			loadMoneyPop = null;
		}
	}//DestroyTreasureBox()
	#endregion

	#region Skill confirm dialog
	/*
	 * スキル確認のボタンコールバック
	 */
	protected void DialogOnClick(DialogBoxBase instance, string key, int buttonIdx)
	{
	}//DialogOnClick()

	/*
	 * スキル確認ダイアログを開く
	 */
	protected virtual void OpenSkillConfirmDialog(SkillData.Info skillInfo)
	{
		// The button is enabled only when some hero is alive and the selected hero's skill can
		// start. This chooses between the two dialog text keys.
		bool buttonEnable = true;
		String msgS = string.Empty;

		if (!CheckHeroAliveOriginal())
		{
			buttonEnable = false;
		}
		if (!checkSkillStart(MonsterModelData.PartyGroup.Hero_e, heroModel[skillUseSlot], true))
		{
			buttonEnable = false;
		}
		if (buttonEnable)
		{
			msgS = "SkillConfirm2";
		}
		else
		{
			msgS = "SkillConfirm1";
		}

		//確定ダイアログを作成
		DialogBase dialog;

		string msg = SkillInfoText.CreateSkillInfoText(skillInfo) + "\n";

		SystemData.OptionInfo opt = SystemData.Option;

		// With beginner assist on, and a skill that qualifies when HP is not checked, an assist
		// line is added and the assist effect is shown at the dialog position.
		if (opt.beginnerAssist && CheckBeginnerAutoSkill(skillInfo.skillId, false))
		{
			Localization locale = Localization.instance;
			msg += locale.Get("BegginerAssistSkill");
			ShowBeginnerAutoSkillEffect(true, BEGINNER_AUTO_SKILL_EFFECT_POS_SKILL_DIALOG);
		}

		// The dialog receives the skill text and the hero's SkillTimeMax truncated to an int. Its
		// title gets the localized name looked up by skill ID.
		dialog = sceneDialogBox(msgS, SkillConfirmDialogOnClick, null,
			new string[] {
				msg,
				((int)heroModel[skillUseSlot].SkillTimeMax).ToString(),
			}
			);

		dialog.AddOptionTextToTitle(new string[] {
			LocalizedData.GetText(400, skillInfo.skillId.ToString(), false)
		});
	}//OpenSkillConfirmDialog()

	/*
	 * スキル確認ポップアップが閉じる時のコールバック
	 */
	protected virtual void SkillConfirmDialogOnClick(DialogBoxBase instance, string key, int buttonIdx)
	{

		// The assist effect is hidden for every button before acting on it.
		HideBeginnerAutoSkillEffect();

		if (buttonIdx == 0)
		{
			// NO
			instance.Close(true, FADE_CHANGE_TIME);
			// Button 0 closes the dialog and restarts the countdown.
			sceneObnerixMain.StartCountDown();
		}
		else if (buttonIdx == 1)
		{
			// YES
			bool success = DoSkillStart(MonsterModelData.PartyGroup.Hero_e, skillUseSlot);
			// Pending attack data and effect motion are cancelled, and message 1091 is sent, only
			// when the skill actually starts.
			if (success)
			{
				CancelModelsAttackData();
				CancelEffectMotion(true);
				DRASANEX.ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend(1091, null);
			}
			// 使用したスキルのスロットをリセット
			skillUseSlot = -1;
		}
	}//SkillConfirmDialogOnClick()
	#endregion


	//スキルタイム＆わざゲージ(このフレームワークでは敵、味方はフレーム基準で非表示)
	protected virtual void UpdateSkillTime()
	{
		// Each call subtracts a fixed 1 from every frame, so the time counts calls rather than
		// seconds.
		if (monsterFrame == null)
		{
			return;
		}//if
		float delta = 1f;

		//全モンスターフレームをチェックし、ターン経過を報告して持続スキル効果への対応
		foreach (MonsterFrameBattle frame in monsterFrame)
		{
			frame.SubTime(delta);
		}
	}//UpdateSkillTime()

	//スキルタイム＆わざゲージをクリア
	protected virtual bool ClearSkillTime(MonsterModel monsterModel, bool addUseSkillCount)
	{
		if (null == monsterModel)
		{
			return false;
		}
		// The frame is found by the model's name. A missing model or frame returns false before
		// the use count changes.
		MonsterFrameBattle frame = FindMonsterFrameFromName(monsterModel.name);
		if (null == frame)
		{
			return false;
		}
		if (addUseSkillCount)
		{
			frame.AddUseSkillCount(monsterModel);
		}
		// The use count is added before clearing when requested, and the result of Clear is
		// returned.
		return frame.Clear(monsterModel);
	}//ClearSkillTime()


	//操作味方の誰かが初心者自動スキルの条件を満たしているかチェック(敵生存状態と被ダメ状態で判定するため、味方スキルコンファーム時に判定する)
	protected virtual void UseBeginnerAutoSkill()
	{
		SystemData.OptionInfo opt = SystemData.Option;

		//初心者オプションが無効ならしない
		if (!opt.beginnerAssist)
		{
			return;
		}

		//残り味方が0なら終了
		if (!CheckHeroAliveOriginal())
		{
			return;
		}

		//スキル演出か、スタック演出中ならしない
		if (CheckSkillPerformance() || CheckStackPerformance())
		{
			// Auto-use is skipped while any skill or stack performance is running.
			return;
		}

		//味方全部調べる
		for (int i = 0; i < heroModel.Length; i++)
		{
			//スキルが有効で条件を満たしてたら
			if (checkSkillStart(MonsterModelData.PartyGroup.Hero_e, heroModel[i], true) && CheckBeginnerAutoSkill(heroModel[i].SkillID, true))
			{
				//味方コンファームと同じにする(スロットだけ補完)
				skillUseSlot = i;
				bool success = DoSkillStart(MonsterModelData.PartyGroup.Hero_e, skillUseSlot);
				if (success)
				{
					CancelModelsAttackData();
					CancelEffectMotion(true);
					// This path matches the dialog's YES branch, and also pauses the skill
					// confirmation and shows the assist effect at the use-skill position.
					sceneObnerixMain.PauseSkillConfirm();
					DRASANEX.ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend(1091, null);
					ShowBeginnerAutoSkillEffect(false, BEGINNER_AUTO_SKILL_EFFECT_POS_USE_SKILL);
				}
				// 使用したスキルのスロットをリセット
				skillUseSlot = -1;
				break;
			}
		}

	}//UseBeginnerAutoSkill()

	//IDでスキルデータ参照して指定した条件を満たしているかチェック
	protected bool CheckBeginnerAutoSkill(int skillId, bool useCheck = true)
	{
		//スキルデータ
		SkillData.Info s = SkillData.GetSkill(skillId);

		//フラグ
		bool isSkillOk = false;

		// The skill returned for the ID is used directly, so the ID must exist in SkillData.
		switch (s.effectType1)
		{
			//体力半分チェックが必要なもの
			case 14:
			case EffectCode._045_BlockLineClear:
				{
					//HP半分以下の時、または使用チェックしない時のみOK
					if (GetHeroTotalMaxHp() * 0.5 >= HeroHP || !useCheck)
					{
						isSkillOk = true;
					}
					break;
				}
			//常時OK
			case 1:
			case EffectCode._013_Resurrection:
			case EffectCode._017_ResurrectionTension:
			case EffectCode._021_ResurrectionAttackUpBuf:
			case EffectCode._018_FullHPRecovery:
			case EffectCode._038_AllHPRecovery:
			case EffectCode._039_AllHPRecovery2:
			case EffectCode._019_HPRecovery:
			case EffectCode._020_HPRecoveryTension:
			case EffectCode._091_MPRecovery:
			case EffectCode._092_MPRecovery:
			case EffectCode._041_LimitGaugeAllIncrease:
			case EffectCode._076_IndependentCombo:
				{
					// These effect codes always qualify. Any other effect type returns false.
					isSkillOk = true;
					break;
				}
			//上記以外は対象外
			default:
				{
					break;
				}
		}//switch

		return isSkillOk;
	}//CheckBeginnerAutoSkill()
	#endregion
}//BattleQuest
