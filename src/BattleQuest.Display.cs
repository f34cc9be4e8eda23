/*
 * Builds and drives the battle scene's display side: HP bars for the party and up to five enemies,
 * stage backgrounds, a beginner-assist skill popup, effect loading and playback, model placement,
 * foot shadows, auras, target markers, scenario text, the party frames on the left of the screen,
 * and camera and model animation. Most methods share fields of the partial class, such as
 * heroModel, enemyModel, monsterFrame, effectList, loadEffects and effectCache, so the methods
 * that build these objects must run before the ones that update or show them. Effects are loaded
 * at most once per name and recorded in the parallel lists loadEffects and effectList.
 * CheckNextEffect releases those that a newer list no longer names, and every effect player
 * created here is registered in effectCache. A scenario runs as a sub scene whose touch and skip
 * delegates both end in ScenarioEnd, which hands control back through an optional end delegate.
 */
using System.Collections.Generic;
using System;
using UnityEngine;


public partial class BattleQuest : SceneBase
{
    #region << HP Bar >>

    /// <summary>
    /// Builds the shared HP bar background, the centre line, the hero frame, the hero gauge and the
    /// hero HP counter under nguiPBase, keeping each in its field. Every Y position subtracts
    /// GRID_TOP_Y_OFFSET, so the whole group moves with the grid. The gauge comes from the
    /// overridable SetHeroHpGuage, so a subclass can swap only that part.
    /// </summary>
    protected virtual void CreateHeroHpBar()
    {
        // HP数値なしバー（味方敵キャラHPバー共用部分）
        hpBack = _guiMng.CreateSprite<UISlicedSprite>("HpBack", nguiPBase, obnerixAtlas, "HpBack", new Vector3(0.0f, 175 - sceneObnerixMain.GRID_TOP_Y_OFFSET, 100.0f), UIWidget.Pivot.Center);
        // The sliced background is sized through its transform scale, here 640 by 34 units.
        hpBack.transform.localScale = new Vector3(640.0f, 34.0f, 1.0f);

        // HPバー中央ライン
        hpCenter = _guiMng.CreateSprite<UISprite>("HpCenter", nguiPBase, obnerixAtlas, "HpCenter", new Vector3(0.0f, 169.5f - sceneObnerixMain.GRID_TOP_Y_OFFSET, 0.0f), UIWidget.Pivot.Center);
        // Depth 10 draws the centre line over widgets of lower depth in the same panel.
        hpCenter.depth = 10;

        // 味方HPバーフレーム
        heroHpBack = _guiMng.CreateSprite<UISlicedSprite>("HeroHpBack", nguiPBase, obnerixAtlas, "HpFrameHero", new Vector3(-180.0f, 176 - sceneObnerixMain.GRID_TOP_Y_OFFSET, 100.0f), UIWidget.Pivot.Center);
        // The hero frame is sized the same way, 274 by 26, and sits left of centre at X -180.
        heroHpBack.transform.localScale = new Vector3(274.0f, 26.0f, 1.0f);

        // 味方HP数値なしバー（ゲージ部分）
        SetHeroHpGuage();
        
        // 味方HP表示カウンタ
        heroHpLabelUI = _guiMng.InstantiateUI("HeroHpCounter", nguiPBase.transform);
        // The prefab keeps its own authored local position. Only the grid offset is taken off Y,
        // so the counter moves together with the bars.
        heroHpLabelUI.transform.localPosition = heroHpLabelUI.transform.localPosition - new Vector3(0.0f, sceneObnerixMain.GRID_TOP_Y_OFFSET);
        // This expects the HeroHpCounter prefab to carry a HeroHpCounter component.
        heroHpCounter = heroHpLabelUI.GetComponent<HeroHpCounter>();
    }
    
    
    // HPゲージの設定 BattleQuest・BattleOrgの共通部分
    protected virtual void SetHeroHpGuage()
    {
        // The filled sprite is created at the origin with a bottom-right pivot. Its real placement
        // comes from the HpGuage constructor below.
        UIFilledSprite heroHp = _guiMng.CreateSprite<UIFilledSprite>("HeroHpGauge", nguiPBase, obnerixAtlas, "HpHero", Vector3.zero, UIWidget.Pivot.BottomRight);
        // The gauge gets position (-47, 166.5 minus the grid offset, 90), size 266 by 18 and a
        // horizontal fill, followed by the arguments 1.0 and true.
        heroHpGuage = new HpGuage(heroHp, new Vector3(-47.0f, 166.5f - sceneObnerixMain.GRID_TOP_Y_OFFSET, 90.0f),
            new Vector3(266.0f, 18.0f, 0.0f), UIFilledSprite.FillDirection.Horizontal, 1.0f, true);
        // Only the local reference is cleared here. The sprite object itself is not destroyed.
        heroHp = null;
    }
    
    
    /// <summary>
    /// Always builds five frame and gauge pairs, whatever the enemy count, and hands them to a new
    /// EnemyHpBarManger together with default scales. Every sprite is created at the origin with a
    /// top-left pivot.
    /// </summary>
    protected virtual void CreateEnemyHpBar()
    {
        // Quest・Facility共用化するために５体分にしておく
        HpGuageExtend[] guageExtend = new HpGuageExtend[5];
        UISlicedSprite[] back = new UISlicedSprite[5];
        UISlicedSprite guageExtendSprit = null;

        enemyHpMng = new EnemyHpBarManger();
        for (int i = 0; i < 5; i++)
        {
            // 敵HPバーフレーム
            back[i] = _guiMng.CreateSprite<UISlicedSprite>("EnemyHpBack" + i, nguiPBase, obnerixAtlas, "HpFrameEnemy", Vector3.zero, UIWidget.Pivot.TopLeft);
            // Frame i gets depth i and its gauge gets depth i+1, so each gauge draws over its own
            // frame. For example, enemy 2 has a frame at depth 2 and a gauge at depth 3.
            back[i].depth = i;

            // HPゲージ描画用のエントリポイント 
            guageExtendSprit = _guiMng.CreateSprite<UISlicedSprite>("EnemyGuage" + i, nguiPBase, obnerixAtlas, "HpEnemy", Vector3.zero, UIWidget.Pivot.TopLeft);
            guageExtendSprit.depth = i + 1;
            // Each gauge wraps its sprite at the origin and uses the sprite's current scale as its
            // size.
            guageExtend[i] = new HpGuageExtend(guageExtendSprit, Vector3.zero, guageExtendSprit.transform.localScale);
        }
        // The default frame scale is read from the first frame. The default gauge scale is read
        // from the gauge made on the last pass of the loop.
        enemyHpMng.SetDefaultBackScale(back[0].transform.localScale);
        enemyHpMng.SetDefaultGuageScale(guageExtendSprit.transform.localScale);
        enemyHpMng.SetGuage(guageExtend);
        enemyHpMng.SetBackGround(back);
    }
    
    
    /// <summary>
    /// First asks the manager to lay out bars for enemyCount with the grid offset. It then fills
    /// the bars with each present enemy's HP data and finally sets the target area.
    /// </summary>
    protected virtual void SetEnemyHpBar()
    {
        enemyHpMng.ChangeGuages(enemyCount, sceneObnerixMain.GRID_TOP_Y_OFFSET);

        // エネミーHPバー回って表示させるために
        // Quest・Facilityタイプ共用として5体分ないと計算が壊れるため
        // 居ない分はNULLで回る
        int index = 0;
        // index counts only non-null enemies, so the bars are filled densely. With enemyModel =
        // {A, null, B}, A fills bar 0 and B fills bar 1, and each passes its own Slot value.
        for (int i = 0; i < enemyModel.Length; i++)
        {
            if (enemyModel[i] == null)
            {
                continue;
            }
            enemyHpMng.SetValue(index, enemyModel[i].HP, enemyModel[i].MaxHP, enemyModel[i].Slot, enemyModel[i].Attr);
            index++;
        }

        // The target area is set from enemyCount, not from the number of bars filled above.
        SetTargetEnemyArea(enemyCount);
        
    }
    #endregion << HP Bar >>

    #region << BackGround >>

    /// <summary>
    /// Creates stage backgrounds from bgRes under the scene object on layer 9 and adds them to
    /// bgStage. The main background bgMortal is created only while it is still null, and it starts
    /// inactive.
    /// </summary>
    protected void CreateBG()
    {
        // 通常バックグラウンド
        for (int i = 0; i < bgRes.Count; i++)
        {
            if (bgRes[i].Error != AssetBundleResource.LoaderError.None_e)
            {
                // A failed load is only logged and skipped, so one bad bundle does not stop the
                // remaining backgrounds.
                Debug.LogWarning(string.Format("{0}は読み込めません:{1}", bgRes[i].UniqueId, bgRes[i].Error));
                continue;
            }
            // ロードしただけで既に生成していると誤認させないよう、確認する
            if (CheckCreatedBG(bgRes[i].UniqueId))
            {
                continue;
            }
            
            GameObject obj = bgRes[i].createObject();
            sceneAddObject(base.gameObject, obj);
            // Layer 9 is also the layer that the first two CreateEffect overloads use.
            sceneSetLayer(obj, 9);
            bgStage.Add(obj);
        }

        // メイン背景
        if (bgMortal == null)
        {
            if (bgResMortal.Error != AssetBundleResource.LoaderError.None_e)
            {
                Debug.LogWarning(string.Format("{0}は読み込めません:{1}", bgResMortal.UniqueId, bgResMortal.Error));
            }
            else
            {
                bgMortal = bgResMortal.createObject();
                sceneAddObject(base.gameObject, bgMortal);
                sceneSetLayer(bgMortal, 9);
                // The main background is created hidden. Nothing in this method activates it.
                VersionUtility.SetActive(bgMortal, false);
            }
        }
    }

    #endregion

    #region << BeginnerAutoSkillEffect >>
    /// <summary>
    /// 初心者モード必殺エフェクトのobjectをロードしておく
    /// </summary>
    private void LoadBeginnerAutoSkillEffect()
    {
        // 生成処理は１回のみ
        if (null != beginnerAutoSkillEffect)
        {
            // Once the effect child has been found, later calls return here without loading again.
            return;
        }
        // 初心者モードでない場合は生成しない
        if (!SystemData.Option.beginnerAssist)
        {
            return;
        }
        // The popup prefab is loaded only when the beginner assist option is on. A missing prefab
        // leaves the effect null, and Show and Update then do nothing.
        UnityEngine.Object prefab = GUIManager.GetInstance().LoadUI("Dialoges/Additional/DialogMascotHappy");
        if (null == prefab)
        {    
            return;
        }
        GameObject obj = GameObject.Instantiate(prefab) as GameObject;
        // Local position and scale are saved before reparenting and restored after. Setting
        // transform.parent keeps the world transform, which would otherwise change the authored
        // local values under nguiABase.
        Vector3 lastPos = obj.transform.localPosition;
        Vector3 lastScale = obj.transform.localScale;
        
        
        obj.name = prefab.name;
        obj.transform.parent = nguiABase.transform;
        obj.transform.localScale = lastScale;
        obj.transform.localPosition = lastPos;
        // When the prefab has no UIPanel of its own, every widget in it is pointed at nguiABase's
        // panel so that it draws there.
        if (!obj.GetComponent<UIPanel>())
        {
            UIPanel nguiPanel = nguiABase.GetComponent<UIPanel>();
            var ws = VersionUtility.GetComponentsInChildren<UIWidget>(obj);
            foreach (var item in ws)
            {
                item.panel = nguiPanel;
            }
        }

        // Only the child named DialogMascotHappy is animated. If that child is missing, the field
        // stays null and the instantiated object stays under nguiABase.
        Transform effectTrans = obj.transform.FindChild("DialogMascotHappy");
        if (null != effectTrans)
        {
            beginnerAutoSkillEffect = effectTrans.gameObject;
        }
        if (null != beginnerAutoSkillEffect)
        {
            // The child's authored scale is stored as the full size that the update grows toward
            // and wobbles around.
            beginnerAutoSkillEffectScale = beginnerAutoSkillEffect.transform.localScale;
            beginnerAutoSkillEffectSprite = beginnerAutoSkillEffect.GetComponent<UISprite>();
        }
        
        // エフェクト非表示
        HideBeginnerAutoSkillEffect();
    }

    /// <summary>
    /// オートスキルのエフェクト非表示処理
    /// </summary>
    protected void HideBeginnerAutoSkillEffect()
    {
        // The flags and the timer are reset even when the effect object is null, so the update
        // stays idle.
        isActiveBeginnerAutoSkillEffect = false;
        beginnerAutoSkillEffectTimeCount = 0f;
        isActiveBeginnerAutoSkillEffectManualFade = false;
        if (null != beginnerAutoSkillEffect)
        {
            VersionUtility.SetActiveSelf(beginnerAutoSkillEffect, false);
        }
    }
    /// <summary>
    /// オートスキルのエフェクト表示処理
    /// </summary>
    protected void ShowBeginnerAutoSkillEffect(bool manualFade, Vector3 pos) {
        // Does nothing until LoadBeginnerAutoSkillEffect has found the effect child.
        if (null == beginnerAutoSkillEffect)
        {
            return;
        }
        beginnerAutoSkillEffect.transform.localPosition = pos;
        
        // Effect開始
        isActiveBeginnerAutoSkillEffect = true;
        // When manualFade is true, the popup holds at full alpha after 2 s until
        // HideBeginnerAutoSkillEffect is called.
        isActiveBeginnerAutoSkillEffectManualFade = manualFade;
        beginnerAutoSkillEffectTimeCount = 0f;
        // The scale starts at zero so that the update grows the popup from nothing.
        beginnerAutoSkillEffect.transform.localScale = Vector3.zero;
        VersionUtility.SetActiveSelf(beginnerAutoSkillEffect, true);
    }
    /// <summary>
    /// オートスキルのエフェクト表示更新処理
    /// </summary>
    private void BeginnerAutoSkillEffectUpdate()
    {
        if (!isActiveBeginnerAutoSkillEffect || null == beginnerAutoSkillEffect)
        {
            return;
        }
        beginnerAutoSkillEffectTimeCount += Time.deltaTime;
        // The timer is normalised by BEGINNER_AUTO_SKILL_EFFECT_SHOW_TIME and then squared and
        // doubled, since rate *= rate / 0.5 gives 2r². At r = 0.5 the rate is 0.5, and full size
        // (rate 1) is reached at r ≈ 0.707.
        float rate = beginnerAutoSkillEffectTimeCount / BEGINNER_AUTO_SKILL_EFFECT_SHOW_TIME;
        rate *= rate / 0.5f;

        if (1.0f < rate) {
            // 拡大後はsin波を加算して揺らす
            float rateSin = Mathf.Min((rate - 1f) * 2f, Mathf.PI);
            float offset = Mathf.Sin(rateSin) * 0.1f; // 0.1f は　sin波の加算率
            rate = 1f + offset;
        }
        
        beginnerAutoSkillEffect.transform.localScale = beginnerAutoSkillEffectScale * rate;
        if (null != beginnerAutoSkillEffectSprite) {
            float alpha = 1f;
            // For auto fade, alpha falls linearly over 0.3 s after 2.0 s: at t = 2.15 it is 1 -
            // 0.15/0.3 = 0.5. Manual fade instead pins the timer at 2.0, so alpha stays 1 and the
            // 2.3 s hide below is never reached.
            if (2.0f < beginnerAutoSkillEffectTimeCount) {     // 2.3秒後には完全に消えている
                if (isActiveBeginnerAutoSkillEffectManualFade) {
                    // This hold happens only inside the sprite check. Without a UISprite, the
                    // timer keeps running and the popup hides at 2.3 s even in manual mode.
                    beginnerAutoSkillEffectTimeCount = 2.0f;
                }
                else {
                    alpha = 1f - (beginnerAutoSkillEffectTimeCount - 2.0f) / 0.3f;
                    alpha = Mathf.Clamp01(alpha);
                }
            }
            beginnerAutoSkillEffectSprite.alpha = alpha;
        }
        
        // Reaching 2.3 s resets the popup through the same path as an explicit hide.
        if (2.3f < beginnerAutoSkillEffectTimeCount)
        {
            HideBeginnerAutoSkillEffect();
        }
    }
    #endregion

    #region Battle Effect
    /// <summary>
    /// Linear search by object name. An empty bgStage gives false.
    /// </summary>
    private bool CheckCreatedBG(string bgid)
    {
        if (bgStage.Count == 0)
        {
            return false;
        }
        for (int i = 0; i < bgStage.Count; i++)
        {
            if (bgStage[i].name.Equals(bgid))
            {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// Each overload routes every name to LoadEffect with BATTLE_EFFECT_PATH, so duplicates and
    /// empty names are filtered there.
    /// </summary>
    private void LoadBattleEffects(List<string> list)
    {
        foreach (var name in list)
        {
            LoadEffect(BATTLE_EFFECT_PATH, name);                
        }
    }

    private void LoadBattleEffects(string[] name)
    {
        foreach (var item in name)
        {
            LoadEffect(BATTLE_EFFECT_PATH, item);                
        }
    }

    private void LoadBattleEffect(string name)
    {
        LoadEffect(BATTLE_EFFECT_PATH, name);
    }
    
    protected void LoadEffect(string path, string name)
    {
        // Skips empty names and names already in effectList. name must not be null, because Equals
        // is called on it.
        if (!name.Equals(string.Empty) && effectList.IndexOf(name) == -1)
        {
            var effectObj = _resMng.LoadObject(path, name);
            if (effectObj != null)
            {
                // loadEffects and effectList grow together, one entry each per successful load. A
                // failed load records nothing, so a later call with the same name tries again.
                loadEffects.Add(effectObj);
                effectList.Add(name);
            }
            else
            {
                Debug.LogError("load error effect:" + name);
            }
            
        }
    }

    /// <summary>
    /// Same as LoadBattleEffects, but with a caller-chosen resource path.
    /// </summary>
    private void LoadEffects(string path, string[] name)
    {
        foreach (var item in name)
        {
            LoadEffect(path, item);
        }
    }

    
    /// <summary>
    /// Releases every loaded effect that the next list does not name. The walk runs from the end so
    /// that the indices still to visit stay valid if RemoveLoadEffects shortens loadEffects.
    /// </summary>
    private void CheckNextEffect(List<string> list)
    {
        if (loadEffects.Count == 0)
        {
            return;
        }
        for (int i = loadEffects.Count - 1; 0 <= i; i--)
        {
            // Shadow, death smoke, aura and target marker effects are kept whatever the list says.
            if (loadEffects[i].name.Equals(SHADOW_NAME) || 
                loadEffects[i].name.Equals(DIE_SMOKE_NAME) ||
                loadEffects[i].name.Equals(AURA_NAME) ||
                loadEffects[i].name.Equals(TARGET_MARKER_NAME))
            {
                continue;
            }
            // For example, with loaded effects {Fire, shadow} and list {Ice}, Fire is released
            // from effectCache and removed, while the shadow stays.
            if (list.IndexOf(loadEffects[i].name) == -1)
            {
                string name = loadEffects[i].name;
                effectCache.releaseFromName(name);
                RemoveLoadEffects(name);
            }
        }
    }

    #endregion

    #region Init Methods

    /// <summary>
    /// Creates a GameObject holding a UISprite whose sprite name equals the object name, then
    /// attaches it to parent on the given layer. The overload below also sets pivot and depth
    /// before attaching.
    /// </summary>
    private GameObject CreatePartsObject(GameObject parent, UIAtlas atlas, string name, int layer)
    {
        GameObject obj = new GameObject(name);
        obj.AddComponent<UISprite>();
        var sprite = obj.GetComponent<UISprite>();
        sprite.atlas = atlas;
        sprite.spriteName = name;

        sceneAddObject(parent, obj);
        sceneSetLayer(obj, layer);
        
        return obj;
    }

    private GameObject CreatePartsObject(GameObject parent, UIAtlas atlas, string name, int layer, int depth, UIWidget.Pivot pivot)
    {
        GameObject obj = new GameObject(name);
        obj.AddComponent<UISprite>();
        var sprite = obj.GetComponent<UISprite>();
        sprite.atlas = atlas;
        sprite.spriteName = name;
        sprite.pivot = pivot;
        sprite.depth = depth;
        
        sceneAddObject(parent, obj);
        sceneSetLayer(obj, layer);
        
        return obj;
    }

    private void InitBattle()
    {
        // Models are placed before the falling speed is updated.
        ObjectReposition();
        updateObnerixMinoFallingSpeed();
    }

    /// <summary>
    /// Reparents each model to a named anchor under modelsParent, resets its transform, creates a
    /// shadow if missing and sets its default scale. Friend-post heroes are left in place and
    /// hidden. Reserves and co-op skill models are placed but hidden. Enemies are placed by slot
    /// and mirrored.
    /// </summary>
    public void ObjectReposition()
    {
        int i;
        Transform target;

        if (heroModel != null)
        {
            for (i = 0; i < heroModel.Length; i++)
            {
                if (heroModel[i] == null)
                { continue; }

                if (heroModel[i].PostTag == MonsterModel.PartyPost.Friend_e)
				{
                    // A friend-post hero is not reparented. Its shadow is still created and
                    // snapped to the model's current place before the model is hidden.
                    if (heroModel[i].Shadow == null)
					{
						SetShadow(heroModel[i]);
					}
					heroModel[i].Shadow.ClingReposition();
					heroModel[i].SetActiveObject(false);
					continue;
				}
				
                // HERO_POS_NAME is indexed by the PostTag's integer value, so that value must lie
                // within the array.
                target = modelsParent.transform.Find(HERO_POS_NAME[(int)heroModel[i].PostTag]);
                heroModel[i].SetParent(target);
                heroModel[i].ResetTransform();
                if (heroModel[i].Shadow == null)
				{
					SetShadow(heroModel[i]);
				}
                heroModel[i].Shadow.ClingReposition();
                // Heroes get a uniform positive scale from MonsterScale.
                heroModel[i].SetDefaultScale(new Vector3(heroModel[i].MonsterScale, heroModel[i].MonsterScale, heroModel[i].MonsterScale));
                heroModel[i].SetActiveObject(true);
			}
        }

        if (reinforcementsModel != null)
        {
            for (i = 0; i < reinforcementsModel.Length; i++)
            {
                if (reinforcementsModel[i] == null)
                { continue; }

                // Reserves use the same PostTag-to-anchor mapping as heroes. There is no
                // friend-post branch here.
                target = modelsParent.transform.Find(HERO_POS_NAME[(int)reinforcementsModel[i].PostTag]);
                reinforcementsModel[i].SetParent(target);
                reinforcementsModel[i].ResetTransform();
				if (reinforcementsModel[i].Shadow == null)
				{
					SetShadow(reinforcementsModel[i]);
				}
                reinforcementsModel[i].Shadow.ClingReposition();
                reinforcementsModel[i].SetDefaultScale(new Vector3(reinforcementsModel[i].MonsterScale, reinforcementsModel[i].MonsterScale, reinforcementsModel[i].MonsterScale));
                // 控えは初期状態非表示
                reinforcementsModel[i].SetActiveObject(false);
            }
        }
        
        // 協力技発動キャラを配置
        {
            // curIndex advances once per entry of coopSkillModelList, including null entries, so
            // entry n's models all go to HERO_POS_NAME[n]. With entries [null, X], X goes to
            // anchor 1. Entries at or past the array length are skipped.
            int curIndex = 0;
            foreach (var monsterModels in coopSkillModelList) {
                
                if (null != monsterModels) {
                    for(int j = 0; j < monsterModels.Length; j++)
                    {
                        if (null == monsterModels[j] || curIndex >= HERO_POS_NAME.Length) {
                            continue;
                        }

                        Transform t = modelsParent.transform.Find(HERO_POS_NAME[curIndex]);
                        monsterModels[j].SetParent(t);
                        monsterModels[j].ResetTransform();
                        if (monsterModels[j].Shadow == null) {
                            SetShadow(monsterModels[j]);
                        }
                        monsterModels[j].Shadow.ClingReposition();
                        monsterModels[j].SetDefaultScale(new Vector3(monsterModels[j].MonsterScale, monsterModels[j].MonsterScale, monsterModels[j].MonsterScale));
                        // 控えは初期状態非表示
                        monsterModels[j].SetActiveObject(false);
                    }
                }
                curIndex++;
            }
        }

        if (enemyModel != null)
        {
            for (int j = 0; j < enemyModel.Length; j++)
            {
                // 敵などが参照されていない場合処理をスキップする
                if (enemyModel[j] == null)
                { continue; }
                MonsterModel enemy = enemyModel[j];

                // 敵の位置を取得して配置する
                Transform parent = getSafeTransformFromNameIndex(enemy.Slot - 1);
                enemy.SetParent(parent);
                enemy.ResetTransform();
                if (enemy.Shadow == null)
                {
                    SetShadow(enemy);
                }
                enemy.Shadow.ClingReposition();
                // 敵は左右反転表示のため、マイナス値を指定する
                float scale = enemy.MonsterScale;
                // A negative X scale mirrors the enemy to face the party.
                enemy.SetDefaultScale(new Vector3(-scale, scale, scale));

                //オーラエフェクトがある場合は位置を合わせる
                if(enemy.Aura)
                {
                    if(enemy.AuraEffect == null)
                    {
                        // The aura is created on demand. It is checked again afterwards because
                        // creation may still leave it null.
                        SetAuraEffect(enemy);
                    }
                    if(enemy.AuraEffect != null)
                    {
                        // The aura gets the positive scale, without the mirroring applied to the
                        // model.
                        enemy.AuraEffect.transform.localScale = new Vector3(scale, scale, scale);
                    }
                }
            }
        }
    }

    #endregion

    #region Change Methods

    /// <summary>
    /// 行動キャラの足元に光る影表示
    /// </summary>
    public void ShowShadow()
    {
        // Covers heroes and enemies only. Reserves have their own method.
        ShowHeroShadow();
        ShowEnemyShadow();
    }
    
    /// <summary>
    /// プレイヤーキャラの足元に光る影表示
    /// </summary>
    public void ShowHeroShadow()
    {
        if (heroModel != null)
        {
            foreach (MonsterModel model in heroModel)
            {
                if (model == null || model.Shadow == null)
                { continue; }
				// Friend models are skipped even though ObjectReposition gives them shadows.
				if (model.IsFriend())
				{
					continue;
				}
                model.Shadow.Play();
            }
        }
    }

    /// <summary>
    /// 控えキャラの足元に光る影表示
    /// </summary>
    public void ShowReinforcementsShadow()
    {
        if (reinforcementsModel != null)
        {
            foreach (MonsterModel model in reinforcementsModel)
            {
                if (model == null || model.Shadow == null)
                { continue; }
				if (model.IsFriend())
				{
					continue;
				}
                model.Shadow.Play();
            }
        }
    }

    /// <summary>
    /// 敵キャラの足元に光る影表示
    /// </summary>
    public void ShowEnemyShadow()
    {
        if (enemyModel != null)
        {
            for (int i = 0; i < enemyModel.Length; i++)
            {
                if (enemyModel[i] == null || enemyModel[i].Shadow == null)
                { continue; }
				// Only enemies that pass IsAliveOriginal are shown. The IsDeadTurn variant below
				// shows the enemies that fell this turn.
				if (enemyModel[i].IsFriend() || !enemyModel[i].IsAliveOriginal())
				{
					continue;
				}
                enemyModel[i].Shadow.Play();
            }
        }
    }

    /// <summary>
    /// 敵キャラの足元に光る影表示_倒れたターンの敵影表示用
    /// </summary>
    public void ShowEnemyShadowByIsDeadTurn()
    {
        if (enemyModel != null)
        {
            for (int i = 0; i < enemyModel.Length; i++)
            {
                if (enemyModel[i] == null || enemyModel[i].Shadow == null)
                { continue; }
				if (enemyModel[i].IsFriend() || !enemyModel[i].IsDeadTurn)
				{
					continue;
				}
                enemyModel[i].Shadow.Play();
            }
        }
    }
    
    /// <summary>
    /// 特殊技、特殊能力持ち敵のエフェクト表示処理
    /// </summary>
    public void ShowEnemyAura()
    {
        if (enemyModel != null)
        {
            foreach (MonsterModel model in enemyModel)
            {
                // An aura plays only for a live enemy that has an AuraEffect and whose Aura flag
                // is set.
                if (model == null || model.AuraEffect == null || !model.IsAliveOriginal())
                { continue; }
                if (model.Aura)
                {
                    model.AuraEffect.Play();
                }
            }
        }
    }
    
    /// <summary>
    /// 特殊技、特殊能力持ち敵のエフェクト表示処理<br />
    /// 倒れたターンのエフェクトを表示する
    /// </summary>
    public void ShowEnemyAuraByIsDeadTurn()
    {
        if (enemyModel != null)
        {
            foreach (MonsterModel model in enemyModel)
            {
                if (model == null || model.AuraEffect == null || !model.IsDeadTurn)
                { continue; }
                if (model.Aura)
                {
                    model.AuraEffect.Play();
                }
            }
        }
    }

    /// <summary>
    /// ターゲットマーカーを表示
    /// </summary>
    public void ShowTargetMarker()
    {
        if (enemyModel != null)
        {
            for (int i = 0; i < enemyModel.Length; ++i)
            {
                if (enemyModel[i] == null || enemyModel[i].TargetMarker == null || !enemyModel[i].IsAliveOriginal())
                { continue; }
                // AttackTarget is 1-based: AttackTarget 3 plays the marker of enemyModel[2]. Other
                // enemies' markers are not touched here.
                if (AttackTarget - 1 == i)
                {
                    enemyModel[i].TargetMarker.Play();    
                }
               
            }
        }
    }
    
    /// <summary>
    /// ターゲットマーカーを表示<br />
    /// 倒れたターンのマーカーを表示する
    /// </summary>
    public void ShowTargetMarkerByIsDeadTurn()
    {
        if (enemyModel != null)
        {
            for (int i = 0; i < enemyModel.Length; ++i)
            {
                if (enemyModel[i] == null || enemyModel[i].TargetMarker == null || !enemyModel[i].IsDeadTurn)
                { continue; }
                if (AttackTarget - 1 == i)
                {
                     enemyModel[i].TargetMarker.Play();    
                }
            }
        }
    }

    /// <summary>
    /// 生きていない敵キャラなら非表示
    /// </summary>
    public void HideEnemyModel()
    {
        // enemyModel must be non-null here, because this method does not check it before the loop.
        foreach (var model in enemyModel)
        {
            if (model == null)
            { continue; }

            // 生きていなければ
            if (model.IsFriend() || !model.IsAliveOriginal())
            { model.SetActiveObject(false); }
            else
            { model.SetActiveObject(false); }
               
        }
    }

    #region シナリオ
    /// <summary>
    /// シナリオ再生
    /// </summary>
    /// <param name="textData">シナリオテキスト</param>
    /// <param name="func">シナリオ終了後に呼ばれる処理</param>
    /// <returns>再生を開始できた場合 true</returns>
    public bool StartScenario(string textData, BattleQuest.ScenarioEndDelegate func = null)
    {
        // ＵＩを生成
        scenarioTextManager = entrySubScene<ScenarioTextManager>();
        // The window is built before the text is set. If SetText fails, the sub scene is removed
        // and the field cleared, so IsScenario reports false and no delegates are registered.
        scenarioTextManager.InitWindow(nguiPBase);
        
        // テキストを決定
        if(!scenarioTextManager.SetText(textData))
        {
            // テキストが作成できなければ、解放して次の処理へ
            removeSubScene(scenarioTextManager);
            scenarioTextManager = null;
            return false;
        }
        
        // タッチされた出来事を受け付けられるように呼び出し先を登録
        scenarioTextManager.SetTransDelegate(ScenarioTouch);
        // Touch and skip both finish through ScenarioEnd.
        scenarioTextManager.SetSkipDelegate(ScenarioSkip);
        // 終了後に呼ばれるメソッド
        scenarioEndDelegate = func;

        // ボス出現警告をオフにする
        BossWaningSetActive(false);
        // Returns true once the previous end delegate has been replaced by func, which may be
        // null.
        return true;
    }

    /// <summary>
    /// Ends the scenario only when scenarioTextManager.Touch() returns true. Both handlers always
    /// return false and expect a live scenarioTextManager.
    /// </summary>
    public bool ScenarioTouch(UIMessage instance, System.Object obj)
    {
        if (scenarioTextManager.Touch())
        {
            ScenarioEnd();
        }
        return false;
    }
    
    public bool ScenarioSkip(UIMessage instance, System.Object obj)
    {
        ScenarioEnd();
        return false;
    }
    
    /// <summary>
    /// Requires a non-null scenarioTextManager, so it must run at most once per StartScenario.
    /// </summary>
    protected void ScenarioEnd()
    {
        // The manager is released before the callback runs, so the callback can start a new
        // scenario. The delegate is cleared before it runs, so a callback that sets a new end
        // delegate keeps it.
        scenarioTextManager.End();
        removeSubScene(scenarioTextManager);
        scenarioTextManager = null;
        
        BattleQuest.ScenarioEndDelegate endDelegate = scenarioEndDelegate;
        scenarioEndDelegate = null;
        if (endDelegate != null)
        {
            endDelegate();
        }
    }
    
    /// <summary>
    /// False when no scenario window exists. Otherwise the manager decides.
    /// </summary>
    public bool IsScenario()
    {
        if (scenarioTextManager == null)
        {
            return false;
        }
        return scenarioTextManager.IsScenario();    
    }

    #endregion
    
    #region << MonsterFrame >>
    /// <summary>
    /// パーティの配置を画面左側に反映させる
    /// </summary>
    protected virtual void DeployMonsterFrame()
    {
        // Resets every frame, then fills frames from heroModel. A non-friend hero goes to the
        // frame index equal to its PostTag value, and a friend goes to frame 4, so monsterFrame
        // needs at least five entries when a friend is present.
        int index = 0;
        int friendIndex = 4;

        // 一度全部消して順序を作り直し
        for (int i = 0; i < monsterFrame.Length; i++)
        {
            VersionUtility.SetActive(monsterFrame[i].gameObject, true);
            // PositionRestにより、x、Zは修正される
            monsterFrame[i].transform.localPosition = new Vector3(-252, -22 - 101 * i - sceneObnerixMain.GRID_TOP_Y_OFFSET, 40);
            // An id of -1 and a fill of 0 blank the frame until a hero claims it below.
            monsterFrame[i].SetIdAndAttribute(-1, 0, 0, 0);
            monsterFrame[i].Check = false;
            monsterFrame[i].SetFillAmount(0.0f);
        }

        // 並び替え
        for (int i = 0; i < heroModel.Length; i++)
        {
            if (heroModel[i] == null)
            { continue; }

            if (heroModel[i].PostTag != MonsterModel.PartyPost.Friend_e)
            {
                index = (int)heroModel[i].PostTag;
                // Only the leader gets the leader icon, with its own offset and size. Other posts
                // have the check hidden.
                if ((int)heroModel[i].PostTag == (int)MonsterModel.PartyPost.Leader_e)
                {
                    monsterFrame[index].Check = true;
                    monsterFrame[index].CheckSpriteName = "IconLeader";
                    monsterFrame[index].CheckPos = new Vector3(-44.0f, -37.0f, monsterFrame[index].CheckPos.z);
                    monsterFrame[index].CheckScale = new Vector3(43.0f, 30.0f, 1.0f);
                }
                else
                {
                    monsterFrame[index].Check = false;
                }
                monsterFrame[index].SetIdAndAttribute((int)heroModel[i].ID, heroModel[i].Attr, heroModel[i].Arousal, 0);
            }
            else
            {
                index = friendIndex;
                // The friend frame always shows the friend icon, with a slightly different offset
                // and size from the leader icon.
                monsterFrame[index].Check = true;
                monsterFrame[index].CheckSpriteName = "IconFriend";
                monsterFrame[index].CheckPos = new Vector3(-45.0f, -35.0f, monsterFrame[index].CheckPos.z);
                monsterFrame[index].CheckScale = new Vector3(35.0f, 37.0f, 1.0f);
                monsterFrame[index].SetIdAndAttribute((int)heroModel[i].ID, heroModel[i].Attr, heroModel[i].Arousal, 0);
            }
            // Each placed hero also initialises its skill gauge and refreshes the name-to-frame
            // cache.
            MonsterFrameInitSkillGauge(index, heroModel[i]);
        }
    }

    protected void MonsterFrameInitSkillGauge(int index, MonsterModel model)
    {
        // A null model or an index outside monsterFrame is ignored without error.
        if (null == model) {
            return;
        }
        if (0 > index || monsterFrame.Length <= index) {
            return;
        }
        monsterFrame[index].InitSkillGauge(model);
        // The cache maps model.name to a frame. Redeploying overwrites the old entry instead of
        // adding a duplicate.
        if (monsterFrameCache.ContainsKey(model.name))
        {
            monsterFrameCache[model.name] = monsterFrame[index];
        }
        else
        {
            monsterFrameCache.Add(model.name, monsterFrame[index]);
        }
    }

    /// <summary>
    /// モデル名からMonsterFrameを見つける
    /// </summary>
    /// <param name="name">モデル名</param>
    /// <returns>見つからなかった場合はnull</returns>
    protected MonsterFrameBattle FindMonsterFrameFromName(string name)
    {
        MonsterFrameBattle frame;

        // A cached frame is returned only if it still shows that model name. A stale entry falls
        // through to a full scan.
        if (monsterFrameCache.ContainsKey(name))
        {
            frame = monsterFrameCache[name];
            if (null == frame)
            {
                // A cached null means an earlier search found nothing. It stays null until
                // MonsterFrameInitSkillGauge overwrites that name.
                return null;
            }
            else if (frame.GetModelName() == name)
            {
                return frame;
            }
        }
        frame = null;
        // Linear scan in which the last frame with a matching model name wins.
        foreach (var item in monsterFrame)
        {
            if (item.GetModelName() != name)
            { continue; }
            // 同じモデル名は存在しない前提（複数あれば後に見つかった物を返す）
            frame = item;
        }
        
        // The result is cached even when it is null.
        if (monsterFrameCache.ContainsKey(name))
        {
            monsterFrameCache[name] = frame;
        }
        else
        {
            monsterFrameCache.Add(name, frame);
        }
        
        return frame;
    }

    public int GetMonsterFrameCount()
    {
        if (monsterFrame == null)
        { return 0; }
        return monsterFrame.Length;
    }

    public Vector3 GetMonsterFramePosition(int index)
    {
        if (monsterFrame == null)
        { return Vector3.zero; }
        // Returns zero when monsterFrame is null or the index is past its end.
        if (index >= monsterFrame.Length)
        { return Vector3.zero; }
        return monsterFrame[index].transform.localPosition;
    }
    #endregion
    
    #endregion

    #region Anim Methods

    /// <summary>
    /// モーション再生（1:待機　2:移動　3:陥落　他:モーションNO.）
    /// </summary>
    ///
    /// <param name="num">アニメ再生番号</param>
    protected void PlayModelsAnim(int num)
    {
        // Number 1 is idle, 2 is move and 3 is fall. Any other number is a motion number passed
        // straight to modelsParent.
        modelsParent.Play(num);
    }

    /// <summary>
    /// モーション一時停止
    /// </summary>
    private void PauseModelsAnim()
    {
        modelsParent.Pause();
    }

    /// <summary>
    /// モーション再開
    /// </summary>
    private void ResumModelsAnim()
    {
        modelsParent.Resum();
    }

    /// <summary>
    /// モーションが再生されているか返す
    /// </summary>
    ///
    /// <returns>再生中 true</returns>
    private bool IsPlayModelsAnim()
    {
        return modelsParent.IsPlay();
    }

    /// <summary>
    /// カメラアニメ再生（1:待機　2:移動　3:陥落　他:モーションNO.）
    /// </summary>
    ///
    /// <param name="num">アニメ再生番号</param>
    public void PlayCameraAnim(int num)
    {
        mayaCamera.Play(num);
    }

    /// <summary>
    /// カメラアニメ再生
    /// </summary>
    ///
    /// <param name="justice">味方:1 / 敵:2</param>
    /// <param name="type">スキル発動中:1 / 巻き込まれ:2 / それ以外:0</param>
    /// <param name="skl">スキル名</param>
    private void PlayCameraAnim(int justice, int type, int skl)
    {
        // Only the enemy side (2) sets the horizontal flip. For the ally side the flag keeps
        // whatever value it already had.
        if (justice == 2)
        {
            conCamera.HolizontalFlip = true;
        }
        mayaCamera.PlaySkillMotion(justice, type, skl);
    }

    private void PlayCameraAnim(int justice, int type, int skl, int num)
    {
        if(justice == 2)
        {
            conCamera.HolizontalFlip = true;
        }
        mayaCamera.PlaySkillMotion(justice, type, skl, num);
    }

    /// <summary>
    /// カメラスラント演出_テーブル設定用
    /// </summary>
    ///
    /// <param name="justice">味方:1 / 敵:2</param>
    /// <param name="name">スキル名</param>
    private void PlayCameraAnimaByTable(int justice, string[] name, int num)
    {
        if(justice == 2)
        {
            conCamera.HolizontalFlip = true;
        }
        // Same flip rule as above, but the camera plays the named table entries with num instead
        // of a skill motion.
        mayaCamera.PlayMagic(name, num);
    }

    /// <summary>
    /// カメラアニメ一時停止
    /// </summary>
    private void PauseCameraAnim()
    {
        mayaCamera.Pause();
    }

    /// <summary>
    /// カメラアニメ再開
    /// </summary>
    private void ResumCameraAnim()
    {
        mayaCamera.Resum();
    }

    /// <summary>
    /// カメラアニメが再生されているか返す
    /// </summary>
    ///
    /// <returns>再生中 true</returns>
    public bool IsPlayCameraAnim()
    {
        return mayaCamera.IsPlay();
    }

    /// <summary>
    /// 指定したカメラアニメが再生されているか返す
    /// </summary>
    /// <param name="type">キャラ:1 スキル:2</param>
    /// <param name="check">判定する番号</param>
    /// <returns>再生中 true</returns>
    public bool IsPlayCameraAnim(int type, int check)
    {
        return mayaCamera.IsPlay(type, check);
    }

    /// <summary>
    /// モーションを開始し、開始位置で一時停止したカメラモーション・キャラクターモーションを再生する
    /// </summary>
    public void PlayMoveAnimWithPause()
    {
        // Camera and models each start motion 2 and are paused right after starting, so both hold
        // at the start until resumed.
        PlayCameraAnim(2);
        PauseCameraAnim();
        PlayModelsAnim(2);
        PauseModelsAnim();
    }

    /// <summary>
    /// カメラアニメ・キャラアニメ　移動アニメ再生
    /// </summary>
    public void PlayMoveAnim()
    {
        PlayCameraAnim(2);
        PlayModelsAnim(2);
    }

    /// <summary>
    /// カメラアニメ・キャラアニメ　待機アニメ再生
    /// </summary>
    public void PlayIdleAnim()
    {
        PlayCameraAnim(1);
        PlayModelsAnim(1);
    }

    /// <summary>
    /// 復活モーションを開始し、開始位置で一時停止したカメラモーション・キャラクターモーションを再生する
    /// </summary>
    public void PlayRevivalAnimWithPause()
    {
        // Same start-and-hold pattern as the move version, but with motion 3.
        PlayCameraAnim(3);
        PauseCameraAnim();
        PlayModelsAnim(3);
        PauseModelsAnim();
    }
    #endregion
    
    #region << Effect >>
    /// <summary>
    /// Creates the effect under the scene object on layer 9, inactive, and targets it at target.
    /// The source model's correction offset and rotation are mirrored for enemies, then the effect
    /// is played and registered in effectCache.
    /// </summary>
    public void CreateEffect(MonsterModel model, MonsterModel target, MonsterModelData.EffectData data)
    {
        //エフェクトオブジェクト生成
        GameObject obj = _resMng.CreateObject(BATTLE_EFFECT_PATH, data.EffectName);
        sceneAddObject(base.gameObject, obj);
        sceneSetLayer(obj, 9);
        
        VersionUtility.SetActive(obj, false);

        //プレイヤー作成
        EffectPlayer player = obj.GetComponent<EffectPlayer>();
        player.Init();
        player.Target = target;
        player.ActiveAlive = data.ActiveAlive;
        player.DeadCheck = true;
        
        //表示位置調整
        Vector3 pos = player.GetCorrectionPosition(model.ID, model.SkelID) * model.MonsterScale;
        Vector3 rot = player.GetCorrectionRotation(model.ID, model.SkelID);
        if (model.Group == MonsterModelData.PartyGroup.Enemy_e)
        {
            //反転
            pos.x = -pos.x;
            // Negating pos.x together with the Y and Z rotation angles mirrors the effect across
            // X, matching the negative X scale that ObjectReposition gives enemies.
            rot.y = -rot.y;
            rot.z = -rot.z;
        }
        this.ParticlePlay(player, model, target, pos, rot, data);
        effectCache.addEffectMap(player);
    }
    
    /// <summary>
    /// Like the overload above, but the model is both source and target, ActiveAlive is left as
    /// Init sets it, and no effect data is passed on.
    /// </summary>
    public void CreateEffect(MonsterModel model, string effectName)
    {
        //エフェクトオブジェクト生成
        GameObject obj = _resMng.CreateObject(BATTLE_EFFECT_PATH, effectName);
        sceneAddObject(base.gameObject, obj);
        sceneSetLayer(obj, 9);
        
        VersionUtility.SetActive(obj, false);

        //プレイヤー作成
        EffectPlayer player = obj.GetComponent<EffectPlayer>();
        player.Init();
        player.Target = model;
        player.DeadCheck = true;
        
        //表示位置調整
        Vector3 pos = player.GetCorrectionPosition(model.ID, model.SkelID) * model.MonsterScale;
        Vector3 rot = player.GetCorrectionRotation(model.ID, model.SkelID);
        if (model.Group == MonsterModelData.PartyGroup.Enemy_e)
        {
            //反転
            pos.x = -pos.x;
            rot.y = -rot.y;
            rot.z = -rot.z;
        }
        this.ParticlePlay(player, model, model, pos, rot, null);
        effectCache.addEffectMap(player);
    }
    
    /// <summary>
    /// Places an effect under any parent and layer with no per-model correction or mirroring. The
    /// object is not deactivated first, and the position is passed on with the world flag.
    /// </summary>
    public void CreateEffect(string path, string effectName, GameObject parent, Vector3 pos, int layer, bool world)
    {
        //エフェクトオブジェクト生成
        GameObject obj = _resMng.CreateObject(path, effectName);
        sceneAddObject(parent, obj);
        sceneSetLayer(obj, layer);

        EffectPlayer player = obj.GetComponent<EffectPlayer>();
        player.Init();
        player.DeadCheck = true;
        
        this.ParticlePlay(player, pos, world);
        effectCache.addEffectMap(player);
    }
    #endregion
    
    /// <summary>
    /// 特殊能力攻撃・回復エフェクト再生
    /// </summary>
    /// <param name="data">エフェクトデータ</param>
    /// <param name="myself">自身</param>
    /// <param name="target">対象</param>
    public void DoEffect(MonsterModelData.EffectData data, MonsterModel myself, MonsterModel target)
    {
        // Target_e plays the effect on the target and My_e plays it on the caster. In both cases
        // the target is passed second, and any other PType does nothing.
        switch (data.PType)
        {
            case EffectPlayer.TargetType.Target_e:
                PlayEffect(target, target, data);
                break;
            case EffectPlayer.TargetType.My_e:
                PlayEffect(myself, target, data);
                break;
        }
    }
}
