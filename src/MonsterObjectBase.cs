/*
 * Base component that loads a monster model with its motions and exposes position, rendering and
 * animation controls. Load is a coroutine: it asks MonsterObjectManager for the model, waits, then
 * parents the instance under this object in setupModel. It then asks MonsterMotionManager for the
 * skeleton's shared motions and registers them, preferring clips unique to the model. IsLoaded
 * turns true on failure as well, so callers must also check IsError. OnDestroy releases what Load
 * acquired and destroys the duplicated material, and motion calls quietly do nothing when a clip
 * is missing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// モンスターの3Dモデルを表示するコンポーネントの基底.
/// Loadでモデルとモーションを読み込んで子に置き、位置・色・シェーダー・モーションの操作を持ちます.
/// 戦闘用のMonsterModelはこれの派生です.
/// </summary>
public class MonsterObjectBase : MonoBehaviour
{
	/// <summary>
	/// 戦闘モーションの番号(motion_namebの添字、読み込むモーションの順).
	/// </summary>
	public enum Motion_b
	{
		/// <summary>
		/// The order must match motion_nameb and the clip order inside the battle category, because
		/// addMotionClips pairs clips and names by index.
		/// </summary>
		IDLE = 0,
		WALK,
		FRONT_STEP,
		BACK_STEP,
		ATTACK,
		ATTACK_STACK,
		DAMAGE_SMALL,
		DAMAGE_LARGE,
		BATTLE_END_WIN,
		BATTLE_END_WIN_LOOP,
		DOWN,
		ACCENT,
	}

	/// <summary> 戦闘モーションのクリップ名 </summary>
	public static readonly string[] motion_nameb =
	{
		"battle_idle",
		"battle_walk",
		"battle_step1",
		"battle_step2",
		"battle_attack1",
		"battle_attack3",
		"battle_damage1",
		"battle_damage3",
		"battle_win1",
		"battle_win1loop",
		"battle_death1",
		"battle_Accent1",
	};

	/// <summary> 必殺技モーションのクリップ名 </summary>
	public static readonly string[] motion_names =
	{
		"skill_fight1",
		"skill_fight2",
		"skill_magic1",
		"skill_magic2",
	};

	// ボーンの名前(小文字で含むかを見る)
	const string BONE_HIP		= "hip";
	const string BONE_BREAST	= "breast";
	const string BONE_ROOT		= "root";
	const string BONE_HAND_R	= "hand_r";

	// モーションのクロスフェード時間
	const float CROSS_FADE_TIME = 0.2f;

	protected Animation			anims;									///< モーション
	protected AnimationClip[]	battle_clips;							///< 戦闘モーション
	protected AnimationClip[]	skill_clips;							///< 必殺技モーション
	/// <summary>
	/// Sized from the name tables; an entry stays 0 when its clip is missing.
	/// </summary>
	protected float[]			mot_timeb = new float[motion_nameb.Length];	///< 戦闘モーションの長さ
	protected float[]			mot_times = new float[motion_names.Length];	///< 必殺技モーションの長さ

	protected MonsterModelData	mmd;									///< モデルの設定
	protected Transform			monster;								///< 読み込んだモデル(子)
	protected float				modelHeight;							///< モデルの高さ(スケール1)

	protected Transform			hipTrn;									///< 腰のボーン
	protected Transform			breastTrn;								///< 胸のボーン
	protected Transform			rootTrn;								///< ルートのボーン
	protected Transform			handRTrn;								///< 右手のボーン

	protected Renderer			comp;									///< 主の描画(スキンメッシュ)
	protected Material			material;								///< 主の描画のマテリアル
	protected Material			meshMat;								///< 複製したマテリアル(破棄する)

	/// <summary>
	/// Empty until setupModel runs, so rendering calls made before loading affect nothing.
	/// </summary>
	private Renderer[]			renderers = new Renderer[0];			///< モデルの描画すべて
	private string				modelId = string.Empty;
	private MonsterModelData.Skeleton skelId = MonsterModelData.Skeleton.Only1_e;
	private bool				isLoaded = false;
	private bool				isError = false;
	private bool				isMotionLoaded = false;

	#region 読み込み
	/// <summary>
	/// モデルとモーションを読み込み、子に置きます(コルーチン). 終わるとIsLoadedがtrue、失敗ならIsErrorもtrue.
	/// </summary>
	/// <param name="id">モデルID("mdl_0001"の形)</param>
	public IEnumerator Load(string id)
	{
		isLoaded	= false;
		isError		= false;
		// A null id becomes empty, which makes OnDestroy skip releasing a model.
		modelId		= (null != id) ? id : string.Empty;

		MonsterObjectManager objMng = Singleton<MonsterObjectManager>.GetInstance();
		objMng.LoadingModel(modelId);
		// Checks once per frame until the manager reports that loading is done.
		while (!objMng.CheckLoadedMonster())
		{
			yield return null;
		}

		GameObject model = objMng.GetModelObject(modelId);
		if (null == model)
		{
			Debug.LogError("Monster model load error : " + modelId);
			isError		= true;
			// isLoaded is also set on failure, so code waiting on IsLoaded does not wait forever.
			isLoaded	= true;
			yield break;
		}
		setupModel(model);

		// モーション(骨格ごとの共通 + モデル固有)
		MonsterMotionManager motMng = Singleton<MonsterMotionManager>.GetInstance();
		motMng.LoadingMotion(skelId);
		// Set before waiting, so OnDestroy still releases the skeleton motions if the object is
		// destroyed mid-load.
		isMotionLoaded = true;
		while (!motMng.CheckLoadedMotion())
		{
			yield return null;
		}
		AnimationClip[][] clips = motMng.GetSkeletonAnimClip(skelId);
		AnimationClip[][] unique = objMng.CreateUniqueMotion(modelId, skelId);
		addMotions(clips, unique);

		isLoaded = true;
	}

	/// <summary>
	/// 読み込んだモデルを子に置き、設定・ボーン・描画を拾います.
	/// </summary>
	private void setupModel(GameObject model)
	{
		monster = model.transform;
		// Reparents the model with a zeroed local transform and unit scale, so it sits exactly on
		// this object's origin.
		monster.parent			= transform;
		monster.localPosition	= Vector3.zero;
		monster.localRotation	= Quaternion.identity;
		monster.localScale		= Vector3.one;
		setLayer(model, gameObject.layer);

		mmd = model.GetComponent<MonsterModelData>();
		if (null == mmd)
		{
			// 設定のない(代わりの)モデルは既定の設定で扱う(モンスターのオブジェクト自身に持つ)
			mmd = gameObject.AddComponent<MonsterModelData>();
			// Gives each performance entry its own fresh default instance.
			for (int i = 0; i < mmd.performance.Length; i++)
			{
				mmd.performance[i] = new MonsterModelData.PerformanceData();
			}
		}
		skelId = mmd.skelId;

		foreach (Transform trs in VersionUtility.GetComponentsInChildren<Transform>(model))
		{
			string name = trs.name.ToLower();
			// Matching uses a lowercase substring, so "Bip_Hip_01" counts as the hip. The first
			// match for each bone wins, and because of the else-if chain one transform fills at
			// most one bone.
			if (null == hipTrn && name.Contains(BONE_HIP))
			{
				hipTrn = trs;
			}
			else if (null == breastTrn && name.Contains(BONE_BREAST))
			{
				breastTrn = trs;
			}
			else if (null == rootTrn && name.Contains(BONE_ROOT))
			{
				rootTrn = trs;
			}
			else if (null == handRTrn && name.Contains(BONE_HAND_R))
			{
				handRTrn = trs;
			}
		}

		renderers = VersionUtility.GetComponentsInChildren<Renderer>(model);
		// Prefers a skinned mesh and otherwise uses the first renderer found.
		comp = model.GetComponentInChildren<SkinnedMeshRenderer>();
		if (null == comp && 0 < renderers.Length)
		{
			comp = renderers[0];
		}
		if (null != comp)
		{
			// 色を変えるのでマテリアルを複製して持つ
			meshMat		= comp.material;
			material	= meshMat;
		}
		Bounds bounds = Bounds;
		// Measured from the world bounds right after setup, while the model's local scale is 1.
		modelHeight = bounds.size.y;

		anims = GetComponent<Animation>();
		if (null == anims)
		{
			// Reuses an existing Animation component, or adds one.
			anims = gameObject.AddComponent<Animation>();
		}
	}

	/// <summary>
	/// 共通モーションを登録します(固有モーションがあれば入れ替え).
	/// </summary>
	private void addMotions(AnimationClip[][] clips, AnimationClip[][] unique)
	{
		if (null == clips)
		{
			// Without shared clips nothing is registered, the clip arrays stay null, and every
			// motion call then finds no clip.
			return;
		}
		battle_clips	= addMotionClips(clips, unique, (int)Resource.Motion.Category.Battle_e, motion_nameb, mot_timeb);
		skill_clips		= addMotionClips(clips, unique, (int)Resource.Motion.Category.Skill_e, motion_names, mot_times);
	}

	private AnimationClip[] addMotionClips(AnimationClip[][] clips, AnimationClip[][] unique, int category, string[] names, float[] times)
	{
		// A category index past the end of the array counts as having no clips.
		AnimationClip[] common = (category < clips.Length) ? clips[category] : null;
		AnimationClip[] uniq = (null != unique && category < unique.Length) ? unique[category] : null;
		AnimationClip[] ret = new AnimationClip[names.Length];
		for (int i = 0; i < names.Length; i++)
		{
			// For each index the unique clip is used first, then the shared one. If the unique
			// array has 3 entries and the shared one has 12, indexes 0–2 come from the unique
			// clips and the rest from the shared ones; a null unique entry also falls back.
			AnimationClip clip = (null != uniq && i < uniq.Length) ? uniq[i] : null;
			if (null == clip && null != common && i < common.Length)
			{
				clip = common[i];
			}
			ret[i] = clip;
			if (null == clip)
			{
				continue;
			}
			// Registered under the fixed table name, so the motion helpers find the clip whatever
			// its own name is.
			anims.AddClip(clip, names[i]);
			times[i] = clip.length;
		}
		return ret;
	}

	void OnDestroy()
	{
		if (isMotionLoaded)
		{
			// Releases the motions acquired in Load; isMotionLoaded ensures this happens only if
			// Load requested them.
			Singleton<MonsterMotionManager>.GetInstance().ReleaseResource(skelId);
		}
		if (!string.IsNullOrEmpty(modelId))
		{
			Singleton<MonsterObjectManager>.GetInstance().ReleaseResource(modelId);
		}
		anims = null;
		if (null != meshMat)
		{
			Destroy(meshMat);
		}
	}
	#endregion

	#region 状態
	/// <summary> 読み込みが終わったか(失敗も含む) </summary>
	public bool IsLoaded
	{
		get { return isLoaded; }
	}

	/// <summary> 読み込みに失敗したか </summary>
	public bool IsError
	{
		get { return isError; }
	}

	/// <summary> モデルID </summary>
	public string ModelID
	{
		get { return modelId; }
	}

	/// <summary> 骨格 </summary>
	public MonsterModelData.Skeleton SkelID
	{
		get { return skelId; }
	}

	/// <summary> 胸のボーンがあるか </summary>
	public bool IsBreastTrn
	{
		get { return null != breastTrn; }
	}

	/// <summary> 腰のボーンがあるか </summary>
	public bool IsHipTrn
	{
		get { return null != hipTrn; }
	}

	/// <summary> 胸の位置(ワールド) </summary>
	public Vector3 GetBreastPosition()
	{
		return (null != breastTrn) ? breastTrn.position : transform.position;
	}

	/// <summary> 腰の位置(ワールド) </summary>
	public Vector3 GetHipPosition()
	{
		return (null != hipTrn) ? hipTrn.position : transform.position;
	}
	#endregion

	#region 配置
	public Vector3 LocalPos
	{
		get { return transform.localPosition; }
		set { transform.localPosition = value; }
	}

	public Quaternion LocalRot
	{
		get { return transform.localRotation; }
		set { transform.localRotation = value; }
	}

	public Vector3 LocalScale
	{
		get { return transform.localScale; }
		set { transform.localScale = value; }
	}

	/// <summary> モデルの描画範囲(ワールド). 描画がなければ位置だけ. </summary>
	public Bounds Bounds
	{
		get
		{
			// Starts as a zero-size box at the position. The first renderer's bounds replace it,
			// so the origin does not stretch the union.
			Bounds bounds = new Bounds(transform.position, Vector3.zero);
			bool first = true;
			foreach (Renderer ren in renderers)
			{
				if (null == ren)
				{
					continue;
				}
				if (first)
				{
					bounds = ren.bounds;
					first = false;
				}
				else
				{
					bounds.Encapsulate(ren.bounds);
				}
			}
			return bounds;
		}
	}

	public Matrix4x4 GetWorldToLocalMatrix()
	{
		return transform.worldToLocalMatrix;
	}

	/// <summary> 自分と子すべてのレイヤーを設定します </summary>
	public void SetLayer(int layer)
	{
		setLayer(gameObject, layer);
	}

	private static void setLayer(GameObject obj, int layer)
	{
		foreach (Transform trs in VersionUtility.GetComponentsInChildren<Transform>(obj))
		{
			trs.gameObject.layer = layer;
		}
	}
	#endregion

	#region 描画
	public void SetRendererEnable(bool enable)
	{
		foreach (Renderer ren in renderers)
		{
			if (null != ren)
			{
				ren.enabled = enable;
			}
		}
	}

	public Color GetColor()
	{
		// Reads only the main material, even though SetColor changes every renderer.
		return (null != material) ? material.color : Color.white;
	}

	public void SetColor(Color color)
	{
		foreach (Renderer ren in renderers)
		{
			if (null != ren)
			{
				// Each renderer's own material copy is changed, so shared assets stay untouched.
				ren.material.color = color;
			}
		}
	}

	public Shader GetShader()
	{
		return (null != material) ? material.shader : null;
	}

	public void SetShader(Shader shader)
	{
		if (null == shader)
		{
			return;
		}
		foreach (Renderer ren in renderers)
		{
			if (null != ren)
			{
				ren.material.shader = shader;
			}
		}
	}

	public void SetMaterialFloat(string propertyName, float value)
	{
		foreach (Renderer ren in renderers)
		{
			if (null != ren)
			{
				ren.material.SetFloat(propertyName, value);
			}
		}
	}
	#endregion

	#region モーション
	private bool hasMotion(string name)
	{
		// The indexer returns null for a name that was never added with AddClip.
		return null != anims && null != anims[name];
	}

	private void crossFade(Motion_b motion)
	{
		string name = motion_nameb[(int)motion];
		if (hasMotion(name))
		{
			anims.CrossFade(name, CROSS_FADE_TIME);
		}
	}

	private void crossFadeQueued(Motion_b motion)
	{
		string name = motion_nameb[(int)motion];
		if (hasMotion(name))
		{
			// CompleteOthers makes the fade start only after the other playing animations have
			// finished.
			anims.CrossFadeQueued(name, CROSS_FADE_TIME, QueueMode.CompleteOthers);
		}
	}

	private void play(Motion_b motion)
	{
		string name = motion_nameb[(int)motion];
		if (hasMotion(name))
		{
			anims.Play(name);
		}
	}

	private bool isPlaying(Motion_b motion)
	{
		string name = motion_nameb[(int)motion];
		// A missing clip counts as not playing, instead of being looked up on the Animation.
		return hasMotion(name) && anims.IsPlaying(name);
	}

	public void PlayIdle()				{ play(Motion_b.IDLE); }
	public void PlayWin()				{ play(Motion_b.BATTLE_END_WIN); }
	public void CrossFadeIdle()			{ crossFade(Motion_b.IDLE); }
	public void CrossFadeWalk()			{ crossFade(Motion_b.WALK); }
	public void CrossFadeStack()		{ crossFade(Motion_b.ATTACK_STACK); }
	public void CrossFadeWin()			{ crossFade(Motion_b.BATTLE_END_WIN); }
	public void CrossFadeWinLoop()		{ crossFade(Motion_b.BATTLE_END_WIN_LOOP); }
	public void CrossFadeDeath()		{ crossFade(Motion_b.DOWN); }
	public void CrossFadeDamageSmall()	{ crossFade(Motion_b.DAMAGE_SMALL); }
	public void CrossFadeQueuedIdle()	{ crossFadeQueued(Motion_b.IDLE); }
	public void CrossFadeQueuedAttack()	{ crossFadeQueued(Motion_b.ATTACK); }
	public void CrossFadeQueuedStack()	{ crossFadeQueued(Motion_b.ATTACK_STACK); }
	public void CrossFadeQueuedWin()	{ crossFadeQueued(Motion_b.BATTLE_END_WIN); }

	public bool IsPlayIdle()			{ return isPlaying(Motion_b.IDLE); }
	public bool IsPlayAttack()			{ return isPlaying(Motion_b.ATTACK); }
	public bool IsPlayStack()			{ return isPlaying(Motion_b.ATTACK_STACK); }
	public bool IsPlayWin()				{ return isPlaying(Motion_b.BATTLE_END_WIN); }

	/// <summary> 名前のモーションへクロスフェード </summary>
	public void CrossFadeAnimation(string name)
	{
		if (hasMotion(name))
		{
			anims.CrossFade(name, CROSS_FADE_TIME);
		}
	}

	/// <summary> 名前のモーションを再生中か </summary>
	public bool IsPlayAnim(string name)
	{
		return hasMotion(name) && anims.IsPlaying(name);
	}
	#endregion
}
