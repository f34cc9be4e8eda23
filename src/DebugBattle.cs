/*
 * Runs a client-only battle sandbox on top of BattleQuest, driven by debug callers that load
 * monsters, backgrounds and skills into it. LoadBattle builds cameras, UI roots, atlases and
 * sounds and enters Load_e. UpdateScene then advances a state machine each frame: it finishes
 * setup once the background loads, polls monster loads started by DebugLoadMonster, and steps a
 * skill through cut-in, play, return and end. Monster slots live in the five-entry heroModel and
 * enemyModel arrays, and the _load fields carry one pending load from DebugLoadMonster to
 * DebugCreateMonster. SkillEnd reports to _parent and _testSelect instead of continuing a battle.
 */
using UnityEngine;


using System;
using System.Xml.Serialization;

/// <summary>
/// デバッグ用のバトルスクリプトです。
/// このスクリプトでは演出・処理がクライアント上だけで完結し、通信は行いません。
/// </summary>
public class DebugBattle : BattleQuest
{
	/// <summary>
	/// 読み込みモード
	/// ヒーロー
	/// </summary>
	public const int LOAD_HERO = 0;
	
	/// <summary>
	/// 読み込みモード
	/// エネミー
	/// </summary>
	public const int LOAD_ENEMY = 1;
	
	/// <summary>
	/// DebugTestBase
	/// </summary>
	public DebugTestBase _parent;

	/// <summary>
	/// DebugMonsterSelect
	/// </summary>
	public DebugMonsterSelect _receiverSelect;
	
	/// <summary>
	/// DebugTestSelectBase
	/// </summary>
	public DebugTestSelectBase _testSelect;
	
	/// <summary>
	/// 読み込みのモード
	/// </summary>
	private int _loadMode;
	
	/// <summary>
	/// 読み込んだモデルデータ
	/// </summary>
	private MonsterModel _loadModel;
	
	/// <summary>
	/// 読み込んだモデルデータの位置
	/// </summary>
	private int _loadNum;
	
	/// <summary>
	/// 読み込んだモデルデータのID
	/// </summary>
	private uint _loadId;
	
	/// <summary>
	/// 読み込んだモデルデータのネーム
	/// </summary>
	private String _loadName;
	
	/// <summary>
	/// ヒーローのレベル
	/// </summary>
	private int[] _heroLevel;

	/// <summary>
	/// エネミーのレベル
	/// </summary>
	private int[] _enemyLevel;
	
	/// <summary>
	/// 起動時
	/// </summary>
	protected override void AwakeScene()
	{
		// Layer 9 is the same layer DebugCreateMonster gives each loaded monster model.
		gameObject.layer = 9;
		
		screenSize = SceneBase._config.GetComponent<ScreenSetting>().ScreenSize;
		
		playData.Clear();
		
		SoundManager.InitBattle();
		
		//バトル中に専用の音を鳴らすスクリプトを付ける
		seManager = gameObject.AddComponent<BattleSeManager>();
		
		assetBundleMng = SingletonGO<AssetBundleManager>.GetInstance();
		
		// 値の不整合を監視して、検知したら即刻強制終了させるセキュア変数の生成。
		{ _secureValueList.Add(sec_heroHp = new SecureValueMove<uint>(() => { return 1335085344U; }, 0U)); }
		{ _secureValueList.Add(sec_userAttack = new SecureValueMove<uint>(() => { return 1408642808U; }, 0U)); }
		{ _secureValueList.Add(sec_userDefense = new SecureValueMove<uint>(() => { return 4036249449U; }, 0U)); }
		{ _secureValueList.Add(sec_userHp = new SecureValueMove<uint>(() => { return 878323969U; }, 0U)); }
		{ _secureValueList.Add(sec_allEnemyHp = new SecureValueMove<uint>(() => { return 706379037U; }, 0U)); }
		
		isDebug = true;
		// DebugRecovery resets HeroHP to this same value.
		HeroHP = 9999999;
		enemyCount = 5;
	}
	
	/// <summary>
	/// 開始時
	/// </summary>
	protected override void StartScene()
	{
	}
	
	/// <summary>
	/// Update
	/// </summary>
	protected override void UpdateScene()
	{
		Single time = Time.deltaTime;
		
		// Models and popup labels are updated only once IsInit is true; effects, the effect cache
		// and shakes below run every frame regardless.
		if(IsInit)
		{
			alertMask.Update();
			
			if(heroModel != null)
			{
				for(int i = 0 ; i < heroModel.Length ; i++)
				{
					if(heroModel[i] != null)
					{
						heroModel[i].UpdateModel();
					}
				}
			}
			
			if(enemyModel != null)
			{
				for(int i = 0 ; i < enemyModel.Length ; i++)
				{
					if(enemyModel[i] != null)
					{
						enemyModel[i].UpdateModel();
					}
				}
			}
			
			plMng.UpdateMng();
		}

		//効果を更新する
		int count = 0;
		// Each queued attack accumulates its own elapsed time; after its Delay passes, each effect
		// fires once when the attack's CountTime reaches its FireTime, with IsUse marking it
		// fired. For example, with Delay 0.5 and effects at FireTime 0.6 and 1.0, the first fires
		// on the frame CountTime passes 0.6 and the attack finishes on the frame it passes 1.0.
		foreach(MonsterModelData.AttackData data in playData)
		{
			if(data == null || !data.IsUse)
			{
				continue;
			}
			
			data.CountTime += time;
			
			if(data.Delay > data.CountTime)
			{
				continue;
			}

			// count is reset per attack so it measures only this attack's fired effects.
			count = 0;
			foreach(MonsterModelData.EffectData effect in data.data)
			{
				if(!effect.IsUse && effect.FireTime <= data.CountTime)
				{
					MonsterModel tmpMe = (MonsterModel)data.MySelf;
					MonsterModel tmpTarget = (MonsterModel)effect.Target;
					
					DoEffect(effect, tmpMe, tmpTarget);
					
					if(effect.DamageMotion)
					{
						tmpTarget.DoDamageMotion();
					}

					effect.IsUse = true;
				}
				
				if(effect.IsUse)
				{
					++count;
				}
			}
			
			// Once all effects have fired, the attack is marked unused, which makes the RemoveAll
			// below drop it.
			if(count == data.data.Length)
			{
				data.IsUse = false;
			}
			
		}
		
		// Finished attacks are removed after the loop instead of inside it, since the foreach is
		// still enumerating playData there.
		playData.RemoveAll((MonsterModelData.AttackData x) => { return (x.IsUse == false); });
		
		effectCache.forEach((EffectPlayer ep) =>
		{
			ep.UpdateEffect();
			if(ep.IsComp && ep.enabled)
			{
				ep.NoneActive();		// 完了は非アクティブ
			}
		});
		
		if (null != shakeManager) {
			shakeManager.UpdateShake();
		}
		
		switch(state)
		{
		case Battle.Load_e:			//Fadeが読み込めたら
			// Stays in Load_e, retrying each frame, until CheckLoadBG reports the background
			// loaded; only then are the background built, the camera initialized and isInit set.
			if(CheckLoadBG())	//BGも読み込めたら
			{
				CreateBG();
				
				Rect tmpRect = SceneBase._config.GetComponent<ScreenSetting>().ViewRect;
				
				Initialize(tmpRect);
				
				isInit = true;
				
				state = Battle.Idle_e;
			}
			break;
			
		case Battle.Idle_e:
			break;
			
		case Battle.SkillCutIn_e:
			if(alertMask.isFadeEnd())
			{
				SkillCutInEnd();
			}
			break;
			
		case Battle.Skill_e:
			break;
			
		// The three skill-play states share one timer: countTime grows by the frame time until it
		// exceeds the skillEndTime set through SetSkillEndTime in DebugDoSkill, and then SkillBack
		// is called.
		case Battle.SkillFight_e:
		case Battle.SkillShooting_e: 
		case Battle.SkillMagic_e: 
			countTime += time;
			if( skillEndTime < countTime ){
				SkillBack();
			}
			break;
			
		case Battle.SkillInterval_e:
			break;
			
		// SkillBack_e and SkillBackEnd_e each wait for the alert mask fade to finish before moving
		// on, ending in the SkillEnd override below.
		case Battle.SkillBack_e:
			if(alertMask.isFadeEnd())
			{
				SkillBackEnd();
			}
			break;
			
		case Battle.SkillBackEnd_e:
			if(alertMask.isFadeEnd())
			{
				SkillEnd();
			}
			break;
			
		case Battle.SkillEnemyBefore_e:
			break;
			
		case Battle.DebugChangeBG_e:
			// After DebugLoadBackground starts a load, the new background is built and shown only
			// once it has finished, and _receiverSelect is told through LoadEnd.
			if(CheckLoadBG())	//BGももう読み込めたら
			{
				CreateBG();
				VisibleBG(bgID);
				_receiverSelect.LoadEnd();
				state = Battle.Idle_e;
			}
			break;
			
		case Battle.DebugLoadingMonster1_e:
			// Polls the model created by LoadingMonsterModelByModelID. When its load completes,
			// the model is placed in its slot and the selector gets the updated ID lists. Enemy
			// models are then activated, including a newly loaded enemy that DebugCreateMonster
			// left inactive.
			if(_loadModel.IsLoaded)
			{
				DebugCreateMonster();
				_receiverSelect.UpdateID(GetHeroID(), GetEnemyID());
				_loadModel.PlayAnimation(0);
				_loadModel.SetStateIdle();
				ObjectReposition();
					
				if (enemyModel != null) {
					for(int k = 0 ; k < enemyModel.Length ; k++)
					{
						if(enemyModel[k] != null){
							enemyModel[k].SetActiveObject(true);
						}
					}
				}
				ShowShadow();
				
				_receiverSelect.LoadEnd();
				state = Battle.Idle_e;
			}
			break;
			
		case Battle.DebugLoadingMosnter2_e:
			break;
		}
	}

	/// <summary>
	/// 破棄
	/// </summary>
	protected override void DestroyScene()
	{
		// Base cleanup runs first, then the puzzle sounds loaded in LoadBattle are released and
		// battle sound is shut down.
		base.DestroyScene();
		
		SoundManager.ReleasePuzzleSE();
		SoundManager.QuitBattle();		
	}
	
	/// <summary>
	/// 戦闘準備が終わっているか
	/// </summary>
	public Boolean CheckReady()
	{
		// A missing array fails only through the final check, while an existing array must hold at
		// least one counted member; so both sides need a member before this returns true.
		if(heroModel != null && !CheckHeroLoad())
		{
			return false;
		}

		if(enemyModel != null && !CheckEnemyLoad())
		{
			return false;
		}
		
		return (heroModel != null && enemyModel != null);
	}
	
	/// <summary>
	/// ヒーローのロードが終わっているか
	/// </summary>
	public Boolean CheckHeroLoad()
	{
		for(int i = 0 ; i < heroModel.Length ; ++i)
		{
			if(heroModel[i] != null)
			{
				// A friend in a hero slot does not count, so a party holding only a friend reports
				// as not loaded.
				if(heroModel[i].PostTag == MonsterModel.PartyPost.Friend_e)		// フレンドは対象外
					{ continue; }

				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// エネミーのロードが終わっているか
	/// </summary>
	public Boolean CheckEnemyLoad()
	{
		for(int i = 0 ; i < enemyModel.Length ; ++i)
		{
			if(enemyModel[i] != null)
			{
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// ステータスをいろいろ設定する
	/// </summary>
	/// <param name="heroLevel">ヒーローのレベル</param>
	/// <param name="enemyLevel">エネミーのレベル</param>
	/// <param name="heroLeader">リーダーかどうか</param>
	/// <param name="enemyLeader">リーダーかどうか</param>
	public void SetMonsterStatus(int[] heroLevel, int[] enemyLevel, int[] heroLeader, int[] enemyLeader)
	{
		// Level and leader arrays are indexed by slot, so each must have an entry for every
		// occupied slot of heroModel and enemyModel; empty slots are skipped and their entries
		// ignored.
		for(int i = 0 ; i < heroModel.Length ; i++)
		{
			if(heroModel[i] == null)
			{
				continue;
			}
			
			heroModel[i].SetMonsterStatus(MonsterData.GetMonster(heroModel[i].ID), heroLevel[i], heroLeader[i]);
		}
		
		for(int i = 0 ; i < enemyModel.Length ; i++)
		{
			if(enemyModel[i] == null)
			{
				continue;
			}
			
			enemyModel[i].SetMonsterStatus(MonsterData.GetMonster(enemyModel[i].ID), enemyLevel[i], enemyLeader[i]);
		}
		
		//呼び出し元に返す用
		_heroLevel = heroLevel;
		// The arrays are stored by reference and returned as they are by GetHeroLevel and
		// GetEnemyLevel; both return null until this has run.
		_enemyLevel = enemyLevel;
	}
	
	/// <summary>
	/// バトル中に出る画像を読む
	/// </summary>
	public void LoadBattle()
	{
		// Must be called before the battle can progress: it creates what the Load_e case and later
		// states use and finally sets state to Load_e.
		obnerixAtlas = SceneBase._resMng.LoadAtlas("quest_pazzle");

		// The array is sized by Atlas.Max_e, so an atlas kind added to the enum before Max_e gets
		// a slot.
		atlas = new UIAtlas[(int)Atlas.Max_e];
		atlas[(int)Atlas.Fade_e] = SceneBase._resMng.LoadAtlas("Fade");
		atlas[(int)Atlas.PazzlePickup] = SceneBase._resMng.LoadAtlas("pazzle_pickup");
		atlas[(int)Atlas.SkillIcon] = SceneBase._resMng.LoadAtlas("icon_skill");
		
		GameObject cam = SceneBase._resMng.CreateObject("Prefabs/Camera/", "MayaCamera");
		sceneAddObject(this.gameObject, cam);
		
		GameObject mcp = GameObject.Find("MayaCameraChild");
		mayaCamera = mcp.GetComponent<MayaCamera>();
		mayaCamera.receiver = this.gameObject;
		
		conCamera = cam.GetComponent<ControledCamera>();
		
		shakeManager = new BattleShakeManager();
		shakeManager.ShakeCamera = conCamera;
		
		mainCamera = cam.transform.Find("Camera").GetComponent<Camera>();
		
		bgID = "bg_001";
		// The default background starts loading here; the Load_e case waits for it.
		LoadingBG(bgID);
		bgResMortal = assetBundleMng.loadBGResource("bg_999");
		
		GameObject mp = SceneBase._resMng.CreateObject("Sample/", "ModelsParent");
		mp.transform.parent = transform;
		modelsParent = mp.GetComponent<ModelsParent>();
		
		GameObject skillDataPrefab = SceneBase._resMng.LoadObject("Sample/", "BattleSkillData") as GameObject;
		skillPerData = skillDataPrefab.GetComponent<BattleSkillData>();	
		
		nguiPBase = SceneBase._guiMng.CreateObject("BattlePBase", SceneBase._uiSysRoot).gameObject;
		nguiBBase = SceneBase._guiMng.CreatePanel("BattleBBase", SceneBase._uiSysRoot).gameObject;
		
		nguiPBase.transform.localPosition = new Vector3(0.0f, 0.0f, -25.0f);
		nguiBBase.transform.localPosition = new Vector3(0.0f, 0.0f, 15.0f);
		
		skillFont = SceneBase._resMng.GetFont(Resource.Font.Type.Mode48_e).font;
		
		cutinPrefab = SceneBase._guiMng.InstantiateUI("Battle/SkillCutIn", nguiBBase.transform);
		
		skillCutin = cutinPrefab.GetComponent<SkillCutIn>();
		skillCutin.Hide();

		loadEffects.Add(SceneBase._resMng.LoadObject(SHADOW_EFFECT_PATH, SHADOW_NAME));

		MakeEnemyBalloon();

		// The black alert mask created here is what the skill states wait on through isFadeEnd.
		alertMask.CreateMask(nguiBBase, Color.black);
		alertMask.setFade(0.0f, 0.0f);
		
		GameObject pl = SceneBase._resMng.CreateObject("Prefabs/UI/Battle/", "PopupLabels");
		pl.transform.parent = nguiBBase.transform;
		pl.transform.localScale = Vector3.one;
		pl.transform.localPosition = Vector3.zero;
		plMng = pl.GetComponent<PopupLabelManager>();
		
		plMng.Init(mainCamera, SceneBase._screen.ScreenSize, SceneBase._screen.designWidth, SceneBase._screen.designHeight);
		
		buffParentUI = SceneBase._guiMng.InstantiateUI("Battle/BuffIconParent", nguiBBase.transform);
		buffParent = buffParentUI.GetComponent<BattleBuffParent>();
		buffParent.Clear();
		
		// Both UI roots go on layer 8, apart from the layer 9 used for the scene object and
		// monsters.
		sceneSetLayer(nguiPBase, 8);
		sceneSetLayer(nguiBBase, 8);
		
		SoundManager.LoadPuzzleSE();
		
		SoundManager.LoadBattleSE();
		
		state = Battle.Load_e;
	}
	
	/// <summary>
	/// 初期化をする
	/// </summary>
	/// <param name="viewRect">Rect</param>
	private void Initialize(Rect viewRect)
	{
		mayaCamera.Initialize(viewRect, SceneBase._screen.designWidth);
		
		PlayCameraAnim(1);
		PlayModelsAnim(1);
	}
	
	/// <summary>
	/// Brings the slots in line with the given monster IDs, one load per call. The first hero slot,
	/// then enemy slot, whose model is missing or has another ID starts an asynchronous load and
	/// returns at once, and a 0 entry destroys that slot's model. Each array has five slots, so
	/// hero and enemy may have at most five entries. For example, hero {3,0,0,0,0} on an empty
	/// party loads ID 3 into slot 0 and returns; the next call finds slot 0 matching, clears slots
	/// 1 to 4 and goes on to the enemies.
	/// </summary>
	public void DebugLoadMonster(int[] hero, int[] enemy)
	{
		if(heroModel == null)
		{
			heroModel = new MonsterModel[5];
		}
		
		for(int i = 0 ; i < hero.Length ; ++i)
		{
			if(hero[i] != 0)		//0だったら以下を読み飛ばす
			{
				if(heroModel[i] == null || heroModel[i].ID != hero[i])
				{
					_loadModel = null;
					_loadId = (UInt32)hero[i];
					_loadMode = LOAD_HERO;
					_loadNum = i;
					_loadName = "Hero" + i;
					
					// The old model is passed so LoadingMonster can destroy it; the _load fields
					// set just above tell DebugCreateMonster where the new one goes.
					LoadingMonster(heroModel[i], MonsterData.GetMonster(_loadId).modelId);
					return;		//処理を中断する
				}
			}
			
			if(hero[i] == 0)
			{
				if(heroModel[i] != null)
				{
					heroModel[i].RemoveChrObject();
					UnityEngine.Object.Destroy(heroModel[i].gameObject);
					heroModel[i] = null;
				}
			}
		}
		
		// The enemy array is created only once every hero slot matches, because any hero load
		// returns above.
		if(enemyModel == null)
		{
			enemyModel = new MonsterModel[5];
		}
		
		for(int i = 0 ; i < enemy.Length ; ++i)
		{
			if(enemy[i] != 0)		//0だったら以下を読み飛ばす
			{
				if(enemyModel[i] == null || enemyModel[i].ID != enemy[i])
				{
					_loadModel = null;
					_loadId = (UInt32)enemy[i];
					_loadMode = LOAD_ENEMY;
					_loadNum = i;
					_loadName = "Enemy" + i;
					
					LoadingMonster(enemyModel[i], MonsterData.GetMonster(_loadId).modelId);
					return;		//処理を中断する
				}
			}
			
			if(enemy[i] == 0)
			{
				if(enemyModel[i] != null)
				{
					enemyModel[i].RemoveChrObject();
					UnityEngine.Object.Destroy(enemyModel[i].gameObject);
					enemyModel[i] = null;
				}
			}
		}
	}
	
	/// <summary>
	/// モンスター読み込み
	/// </summary>
	private void LoadingMonster(MonsterModel model, String modelID)
	{
		// Destroys the replaced model's character object and GameObject before the new load
		// begins.
		if(model != null)
		{
			UnityEngine.Object.Destroy(model.GetChrObject());
			model.RemoveChrObject();
			UnityEngine.Object.Destroy(model.gameObject);
			model.SetStateStop();
			model = null;
		}
		
		LoadingMonsterModelByModelID(modelID);
		
		// UpdateScene now polls _loadModel.IsLoaded and calls DebugCreateMonster when it becomes
		// true.
		state = Battle.DebugLoadingMonster1_e;
	}
	
	/// <summary>
	/// モンスターの作成
	/// </summary>
	private void DebugCreateMonster()
	{
		// Uses the _load fields set by DebugLoadMonster, so only one monster load may be pending
		// at a time.
		_loadModel.name = (_loadName);
		sceneAddObject(this.gameObject, _loadModel.gameObject);
		sceneSetLayer(_loadModel.gameObject, 9);
		_loadModel.SetBattleQuest(this);
		_loadModel.Initialize2();
		// The new model is hidden here; the DebugLoadingMonster1_e case activates enemy models
		// afterwards.
		_loadModel.SetActiveObject(false);

		_loadModel.SetStatus(CreateTmpStatus(_loadNum, _loadId, _loadMode));	//ステータスのセット
		// Slot numbers are one-based: array index 0 becomes slot 1.
		_loadModel.Slot = _loadNum + 1;		//モデルのスロットを設定

		// CreateTmpStatus gives Friend_e only to hero index 4.
		if(_loadModel.PostTag == MonsterModel.PartyPost.Friend_e)		// ヒーローでフレンドの場合
		{
			_loadModel.isFriend = true;
			_loadModel.SetStateFriend();
		}

		if(_loadMode == LOAD_HERO)
		{
			_loadModel.Group = MonsterModelData.PartyGroup.Hero_e;
			heroModel[_loadNum] = _loadModel;					//1人目か２人目か
		}
		
		if(_loadMode == LOAD_ENEMY)
		{
			_loadModel.Group = MonsterModelData.PartyGroup.Enemy_e;
			enemyModel[_loadNum] = _loadModel;					//1人目か２人目か
		}
		
		//モデルの位置をリセット
		_loadModel.ResetTransform();
		
	}
	
	/// <summary>
	/// 背景ロード
	/// </summary>
	/// <param name="id">背景ID</param>
	public void DebugLoadBackground(String id)
	{	
		bgID = id;
		// Only starts the load; UpdateScene's DebugChangeBG_e case shows the background once it is
		// loaded.
		LoadingBG(bgID);
		
		state = Battle.DebugChangeBG_e;
	}
	
	/// <summary>
	/// スキルを使う
	/// </summary>
	/// <param name="skilId">スキルID</param>
	public void DebugDoSkill(MonsterModelData.PartyGroup group, int num, int skilId)
	{
		SkillData.Info skill = SkillData.GetSkill(skilId);
		
		// Bit 2 of useFlag (mask 4) marks a leader skill, which this path rejects with a dialog
		// and no change of state.
		bool leaderFlag = (skill.useFlag & (1 << 2)) != 0;
		if (leaderFlag) {
 			sceneDialogBox("errCanNotBootLeaderSkill", DialogOnClick, null);
			return;
 		}
 		
		// The skill runs only if its veffect entry exists in the BattleSkillData prefab; otherwise
		// an error dialog is shown.
		if(skillPerData.CheckData(skill.veffect))
		{			
			String tmpText = SkillInfoText.CreateSkillInfoText(skill);
			skillGroup = group;
			// num must point at an occupied slot of the chosen side; DebugCheckUseSkill reports
			// whether it does.
			skillModel = (skillGroup == MonsterModelData.PartyGroup.Hero_e ? heroModel[num] : enemyModel[num]);
			skillModel.SkillID = skilId;
			
			// Integer division keeps only the part of veffect above the millions: 3001005 gives 3.
			SetSkillEndTime(skill.veffect / 1000000, false);
			
			CutInSlideIn(skill.Name, tmpText, skill.rare, skillModel.ID);
			
			// From SkillCutIn_e, UpdateScene calls SkillCutInEnd once the mask fade ends.
			state = Battle.SkillCutIn_e;
		}
		else
		{
			sceneDialogBox("errEffectDataDoesntExist", DialogOnClick, null, new String[]{String.Empty});
		}
	}
	
	/// <summary>
	/// スキルを使うことが出来るか
	/// </summary>
	/// <param name="group">敵味方どちらか</param>
	/// <param name="num">何番目のスロットか</param>
	/// <returns>使えるかどうか</returns>
	public bool DebugCheckUseSkill(MonsterModelData.PartyGroup group, int num)
	{
		// num is not range-checked, so it must be between 0 and 4 for the five-slot arrays.
		MonsterModel[] mo = (group == MonsterModelData.PartyGroup.Hero_e ? heroModel : enemyModel);
		if(mo != null)
		{
			if(mo[num] != null)
			{
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// HPやらを回復させる
	/// </summary>
	public void DebugRecovery()
	{
		// heroModel and enemyModel are used without null checks, so both arrays must already exist
		// from DebugLoadMonster.
		HeroHP = 9999999;
		
		for(int i = 0 ; i < heroModel.Length ; i++)
		{
			if(heroModel[i] == null)
			{
				continue;
			}
			
			heroModel[i].DebugRevival();
		}
		
		for(int i = 0 ; i < enemyModel.Length ; i++)
		{
			if(enemyModel[i] == null)
			{
				continue;
			}
			
			enemyModel[i].DebugRevival();
		}
	}

	/// <summary>
	/// ランダムを切り替える
	/// </summary>
	public void DebugChangeRandomFlg()
	{
		isRandom = !isRandom;
	}
	
	/// <summary>
	/// バフやデバフを解除する
	/// </summary>
	public void DebugConditionClear()
	{
		// Clears both sides' conditions and the buff icons together, so the icons match the
		// emptied lists.
		heroCondition.Clear();
		enemyCondition.Clear();
		buffParent.Clear();
	}

	/// <summary>
	/// Replaces the usual end of a skill: after the result is applied, enemies get staggered wait
	/// times and the result goes to the test UI. i counts only occupied slots, so enemies in slots
	/// 0, 2 and 3 get 0, 0.2 and 0.4 seconds.
	/// </summary>
	protected override void SkillEnd()
	{
		int i = 0;
		
		ChangeModelsIdle();
		
		//以下デバッグ用
		DoSkillResult();
		
		foreach(MonsterModel model in enemyModel)
		{
			if(model == null)
			{
				continue;
			}
			
			model.WaitTime = 0.2f * i;
			++i;
		}
		
		_parent.ShowTestResult();
		// TestEnd runs just before the state becomes DebugSkillResult_e, which no UpdateScene case
		// handles, so the scene waits there until a debug call sets another state.
		_testSelect.TestEnd();
		//以下デバッグ用おわり
		
		state = Battle.DebugSkillResult_e;
	}
	
	/// <summary>
	/// ヒーローのIDを返す
	/// </summary>
	public int[] GetHeroID()
	{
		// Always returns five entries with 0 for empty slots, and all zeros when no hero array
		// exists yet, matching the rule in DebugLoadMonster that 0 means empty.
		int[] hero = new int[5];
		
		if(heroModel == null)
		{
			return hero;
		}
		
		for(int i = 0 ; i < heroModel.Length ; i++)
		{
			if(heroModel[i] == null)
			{
				hero[i] = 0;
			}
			else
			{
				hero[i] = (int)heroModel[i].ID;
			}
		}
		return hero;
	}

	/// <summary>
	/// エネミーのIDを返す
	/// </summary>
	public int[] GetEnemyID()
	{
		int[] enemy = new int[5];
		
		if(enemyModel == null)
		{
			return enemy;
		}
		
		for(int i = 0 ; i < enemyModel.Length ; i++)
		{
			if(enemyModel[i] == null)
			{
				enemy[i] = 0;
			}
			else
			{
				enemy[i] = (int)enemyModel[i].ID;
			}
		}
		return enemy;
	}

	/// <summary>
	/// ヒーローのレベルを返す
	/// </summary>
	public int[] GetHeroLevel()
	{
		return _heroLevel;
	}

	/// <summary>
	/// エネミーのレベルを返す
	/// </summary>
	public int[] GetEnemyLevel()
	{
		return _enemyLevel;
	}
	
	/// <summary>
	/// BGIDを返す
	/// </summary>
	public String GetBGID()
	{
		return bgID;
	}
	
	/// <summary>
	/// スキルを発動させたグループを返す
	/// </summary>
	public MonsterModelData.PartyGroup GetSkillGroup()
	{
		return skillGroup;
	}
	
	/// <summary>
	/// データを返す
	/// </summary>
	public DebugDamageData GetHeroDamageData()
	{
		return heroDame;
	}
	
	/// <summary>
	/// ランダムならTrue
	/// </summary>
	public Boolean GetRandomFlg()
	{
		return isRandom;
	}
	
	/// <summary>
	/// 全体攻撃ならTrue
	/// </summary>
	public Boolean CheckTargetTypeRange()
	{
		// skillTargetType is compared as an int against the enum value.
		return (int)(SkillData.TargetType.RANGE_e) == skillTargetType;
	}
	
	/// <summary>
	/// 単体攻撃ならTrue
	/// </summary>
	public Boolean CheckTargetTypeSimple()
	{
		return (int)(SkillData.TargetType.SIMPLE_e) == skillTargetType;
	}
	
	/// <summary>
	/// テスト用
	/// </summary>
	/// <param name="team">TeamCondition</param>
	public void DebugCalcDefenseAdjust(MonsterModel model,
									   TeamCondition team,
									   TeamCondition leader, out float tm, out float addV)
	{
		// Feeds the model's own defense and attribute to the base calculation, so only the two
		// conditions vary between calls.
		GetCalcDefenseAdjust(model.Defense, model.Attr,
							 team, leader, out tm, out addV);
	}
	
    /// <summary>
    /// アイコンの読み込み
    /// </summary>
    /// <param name="ids">モンスターIDの配列</param>
	public void LoadIcon(UInt32[] ids)
	{
        AssetBundleManager abMng = SingletonGO<AssetBundleManager>.GetInstance();
        foreach (UInt32 id in ids) {
            iconRes.Add( abMng.loadIconResource(Resource.Icon.Group.monster_e, id));
        }
    }
	
	/// <summary>
	/// バトルようのテンポラリステータスを作成
	/// </summary>
	private MonsterModel.TmpMonsterStatus CreateTmpStatus(int num, UInt32 monsterId, int mode)
	{
		MonsterModel.TmpMonsterStatus tmpStatus = new MonsterModel.TmpMonsterStatus();
		MonsterData.Info tmpMonster = MonsterData.GetMonster(monsterId);
			
		tmpStatus.id = monsterId;
		tmpStatus.scale = tmpMonster.scale;
		
		// Hero indices 0 to 4 map to leader, three vanguards and friend; any other index leaves
		// postTag unset here.
		if(mode == LOAD_HERO)
		{
			switch(num)
			{
			case 0: tmpStatus.postTag = MonsterModel.PartyPost.Leader_e; break;
			
			case 1: tmpStatus.postTag = MonsterModel.PartyPost.Vanguard1_e; break;
			
			case 2: tmpStatus.postTag = MonsterModel.PartyPost.Vanguard2_e; break;
			
			case 3: tmpStatus.postTag = MonsterModel.PartyPost.Vanguard3_e; break;
			
			case 4: tmpStatus.postTag = MonsterModel.PartyPost.Friend_e; break;
			}
		}
		
		if(mode == LOAD_ENEMY)
		{
			tmpStatus.postTag = MonsterModel.PartyPost.Enemy_e;
		}
		
		return tmpStatus;
	}
	
	/// <summary>
	/// モンスターのGameObjectを作って読み込む
	/// </summary>
	/// <param name="modelID">モデルID</param>
	private void LoadingMonsterModelByModelID(String modelID)
	{
		// The string model ID is converted to the numeric ID that the icon load below needs; the
		// model itself loads by the string.
		UInt32 id = MonsterObjectManager.CreateModelID(modelID);	// 描画用ID ⇒ 読み込み用ID
		
		GameObject monsterObject = new GameObject();
		
		_loadModel = monsterObject.AddComponent<MonsterModel>();
		// Load runs as a coroutine, so the model is not ready on return; UpdateScene polls
		// IsLoaded.
		StartCoroutine(_loadModel.Load(modelID));
		
		iconRes.Add(SingletonGO<AssetBundleManager>.GetInstance().loadIconResource( Resource.Icon.Group.monster_e, id));
	}
	
	/// <summary>
	/// 画像の種類
	/// </summary>
	protected enum Atlas : int
	{
		Fade_e = 0,
		
		PazzlePickup,			//ピースを持ちあげたときのハイライト
		
		SkillIcon,				//スキルアイコン
		
		/// <summary>
		/// Max_e is the count of atlas kinds and sizes the atlas array in LoadBattle.
		/// </summary>
		Max_e
	}
}
