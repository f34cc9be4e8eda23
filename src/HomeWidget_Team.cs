/*
 * Shows the player's deck of up to four monsters as 3D models on a turntable that the user can
 * drag to rotate. On release it eases to the nearest quarter turn, and a click opens monster
 * formation. initialize builds a separate 3D root, loads the camera prefab, places one node per
 * deck slot and starts a loading coroutine for each model. Each UpdateWidget call rotates the
 * turntable, then turns every loaded model toward the camera, shades it by how far forward it
 * stands and toggles its aura. The input handlers and rotateProc share inputInfo and rotateInfo.
 */
using System.Collections;
using UnityEngine;
using ObneRix;

public class HomeWidget_Team : HomeWidget
{
	private const string SHADER_NAME = "Mobile/solmelix/Character/Outline";

	private class Monster
	{
		public MonsterData.Info minfo;
		public Transform node;
		public MonsterObjectBase mob;
		public MonsterAura aura;
		public bool isLoadComplete = false;
		public bool isPlayAura = false;

		public bool enabled
		{
			set
			{
				if (null != this.mob)
				{
					this.mob.SetRendererEnable(value);
				}
				// The aura is toggled only while it is playing, so showing the widget does not
				// restart a stopped aura.
				if (this.isPlayAura && null != this.aura)
				{
					VersionUtility.SetActive(this.aura.gameObject, value);
				}
			}
		}
	}

	private struct InputInfo
	{
		public bool isPress;
		public float distance;
	}

	private struct RotateInfo
	{
		public Quaternion rotate;
		public Quaternion target;
	}

	private Camera mainCamera;
	private Transform cameraTrs;

	private Transform rootNode;
	private Transform lookAtNode;
	private Transform rotateNode;
	private InputInfo inputInfo;
	private RotateInfo rotateInfo;
	private Shader normalShader;

	/// <summary>
	/// Indexed by deck slot; slots without a usable model stay null and every loop skips them.
	/// </summary>
	private Monster[] deckMonster = new Monster[4];

	/// <summary>
	/// Local position of the widget, whose box collider of INPUT_AREA_SIZE defines the drag and
	/// click area.
	/// </summary>
	private readonly Vector3 INPUT_AREA_POS = new Vector3(0, 108, 5);
	private readonly Vector3 INPUT_AREA_SIZE = new Vector3(640, 320, 1);

	public HomeWidget_Team() { }

	protected override void initialize()
	{
		var deckMonsIDs = UserData.GetDeck(-1);

		cachedTrs.localPosition = INPUT_AREA_POS;
		initInput();

		this.normalShader = Shader.Find(SHADER_NAME);

		// ルートオブジェクトの作成
		var loadObj = new GameObject("HomeWidget_Team_3D");
		// The root is created with no parent, so it is not destroyed with the widget;
		// destroyComponent removes it.
		this.rootNode = loadObj.transform;
		this.resetTransform(rootNode);

		// ロード開始
		loadObj = loadHomeUI("WidgetTeam", this.rootNode);
		this.mainCamera = loadObj.GetComponentInChildren<Camera>();
		this.cameraTrs = (null == this.mainCamera) ? null : this.mainCamera.transform;
		this.lookAtNode = this.cameraTrs.Find("LookAt");
		this.rotateNode = loadObj.transform.Find("center");

		// 所持編成情報からモデル生成
		for (int i = 0; i < 4; ++i)
		{
			var mons_info = UserMonsterData.GetMonster(deckMonsIDs[i]);
			// Slots with no monster, no master data or an empty modelId are left null.
			if (null == mons_info || null == mons_info.mstData)
			{
				continue;
			}

			if (string.IsNullOrEmpty(mons_info.mstData.modelId))
			{
				continue;
			}

			var mons = new Monster();
			loadObj = createChildObject(i.ToString(), this.rotateNode);
			mons.node = loadObj.transform;
			mons.mob = loadObj.AddComponent<MonsterObjectBase>();
			mons.minfo = mons_info.mstData;
			this.deckMonster[i] = mons;

			// Models load at the same time as coroutines; initPosition below places the nodes
			// before loading finishes.
			StartCoroutine(this.loadModel(mons));
		}

		// 初期座標
		this.initPosition();
		this.initRotation();
	}

	protected override void setMultiAspect()
	{
		var aspect = screenSetting.AspectRatio;
		// Zero is replaced by 1 so the division below cannot divide by zero.
		if (aspect == 0f)
		{
			aspect = 1f;
		}
		if (null != this.rotateNode)
		{
			var pos = rotateNode.localPosition / aspect;
			rotateNode.localPosition = pos;
		}
	}

	public override void UpdateWidget()
	{
		// Until the camera is found, nothing rotates or updates.
		if (null == this.cameraTrs)
		{
			return;
		}

		this.rotateProc();
		foreach (var mons in this.deckMonster)
		{
			this.updateMonster(mons);
		}
	}

	protected override void destroyComponent()
	{
		if (null != this.rootNode)
		{
			Destroy(rootNode.gameObject);
		}
	}

	/// <summary>
	/// Does not call the base; visibility works through the input collider and the monster
	/// renderers.
	/// </summary>
	public override void ShowWidget(bool isShow)
	{
		if (null == this.rootNode)
		{
			return;
		}

		if (null != collider)
		{
			collider.enabled = isShow;
		}
		foreach (var mons in deckMonster)
		{
			if (null == mons)
			{
				continue;
			}
			mons.enabled = isShow;
		}
	}

	/// <summary>
	/// Failed loads also count as complete, and with no monsters the result is true.
	/// </summary>
	public bool IsLoadEnd()
	{
		foreach (var mons in deckMonster)
		{
			if (null == mons)
			{
				continue;
			}
			if (!mons.isLoadComplete)
			{
				return false;
			}
		}
		return true;
	}

	private bool inputDragEventHandler(UIMessage instance, object param)
	{
		if (null == param)
		{
			return false;
		}

		// The horizontal drag since the press adds up here.
		var pos = (Vector2)param;
		this.inputInfo.distance += pos.x;
		return false;
	}

	private bool inputPressEventHandler(UIMessage instance, object param)
	{
		this.inputInfo.isPress = true;
		this.inputInfo.distance = 0.0f;
		// The rotation at the press is the base that calcNowRotate applies the drag to.
		rotateInfo.rotate = rotateNode.localRotation;
		return false;
	}

	private bool inputReleaseEventHandler(UIMessage instance, object param)
	{
		var nowRot = this.calcNowRotate();
		var targetRot = nowRot;
		var nowDir = nowRot * Vector3.forward;
		float dot = -1f;
		// Picks, out of 0, 90, 180 and 270 degrees, the one whose forward is closest to the
		// current forward. Facing 100 degrees gives the largest dot at 90 (about 0.98), so the
		// target is 90.
		for (int i = 0; i < 4; ++i)
		{
			var tr = Quaternion.AngleAxis(90 * i, Vector3.up);
			var tempDir = tr * Vector3.forward;
			float temp = Vector3.Dot(nowDir, tempDir);
			if (temp > dot)
			{
				dot = temp;
				targetRot = tr;
			}
		}
		rotateInfo.rotate = nowRot;
		rotateInfo.target = targetRot;
		inputInfo.isPress = false;
		inputInfo.distance = 0.0f;
		return false;
	}

	private bool inputClickEventHandler(UIMessage instance, object param)
	{
		return transitionModeQuest(ModeQuest.MenuId.Monster_e, new MonsterTop.SubParam(MonsterTop.EditMode.Formation_e));
	}

	private void rotateProc()
	{
		if (inputInfo.isPress)
		{
			rotateNode.localRotation = this.calcNowRotate();
		}
		else
		{
			var nowRot = rotateNode.localRotation;
			// Turns at most 12 degrees per update, then lands exactly on the target once it is
			// within 12.
			if (Quaternion.Angle(nowRot, rotateInfo.target) > 12f)
			{
				rotateNode.localRotation = Quaternion.RotateTowards(nowRot, rotateInfo.target, 12f);
			}
			else
			{
				rotateNode.localRotation = rotateInfo.target;
			}
		}
	}

	private Quaternion calcNowRotate()
	{
		// A drag of 85% of the view width turns the turntable by 180 degrees. If that width were
		// 640, a 272-unit drag to the right gives a rate of -0.5, which is -90 degrees.
		var rate = -inputInfo.distance / (screenSetting.ViewScreenSize.x * 0.85f);
		var rotAngle = 180f * rate;
		return Quaternion.AngleAxis(rotAngle, Vector3.up) * rotateInfo.rotate;
	}

	private void updateMonster(Monster mons)
	{
		this.lookAtCamera(mons);
		this.depthProcess(mons);
	}

	private void lookAtCamera(Monster mons)
	{
		if (null == mons || null == mons.node || !mons.isLoadComplete)
		{
			return;
		}
		// The model faces the camera's LookAt child when present, otherwise the camera itself.
		mons.node.LookAt(this.lookAtNode ?? this.cameraTrs);
	}

	private void depthProcess(Monster mons)
	{
		if (null == rotateNode || null == mons || null == mons.node || null == mons.mob)
		{
			return;
		}

		var pos = mons.node.localPosition;
		// A Vector3 becomes a Vector4 with w 0 here, so only rotation and scale apply; the dot
		// then measures how far the node points toward -Z.
		var wpos = rotateNode.localToWorldMatrix * pos;
		wpos.Normalize();
		var dot = Vector3.Dot(Vector3.back, wpos);

		// A dot of 1 gives full brightness, 0 gives 0.5, and -1 is held at 0.4.
		var light = Mathf.Max((dot * 0.5f) + 0.5f, 0.4f);
		var color = new Color(light, light, light, 1f);
		mons.mob.SetColor(color);

		var angle = 25f;
		var cos = Mathf.Cos(angle * Mathf.Deg2Rad);
		// The aura plays unless the node is within 25 degrees of +Z (dot below about -0.906), and
		// it changes only when that state flips.
		var isAura = (dot > -cos);
		if (isAura != mons.isPlayAura)
		{
			this.playAura(mons, !isAura);
		}
	}

	private void playAura(Monster mons, bool isStop = false)
	{
		if (null == mons || null == mons.aura)
		{
			return;
		}

		// Without master data the aura is always stopped.
		if (null == mons.minfo || isStop)
		{
			mons.aura.ExitEffect();
			mons.isPlayAura = false;
		}
		else
		{
			mons.aura.SetAuraEffect((int)mons.minfo.attribute, mons.minfo.rare);
			mons.isPlayAura = true;
		}
	}

	private void resetTransform(Transform trs)
	{
		trs.localPosition = Vector3.zero;
		trs.localRotation = Quaternion.identity;
		trs.localScale = Vector3.one;
	}

	private IEnumerator loadModel(Monster mons)
	{
		MonsterObjectBase mob = mons.mob;
		mons.isLoadComplete = false;

		StartCoroutine(mob.Load(mons.minfo.modelId));
		while (!mob.IsLoaded)
		{
			yield return null;
		}

		// Set before the error check so IsLoadEnd does not wait forever on a failed model; failed
		// models get no setup and no aura.
		mons.isLoadComplete = true;

		if (!mob.IsError)
		{
			this.createModel(mons);
			this.createAura(mons);
			mob.PlayIdle();
			this.updateMonster(mons);
		}
	}

	private void createModel(Monster mons)
	{
		MonsterObjectBase mob = mons.mob;
		mob.LocalPos = Vector3.zero;
		mob.LocalScale = Vector3.one * mons.minfo.scale;
		mob.LocalRot = Quaternion.identity;
		mob.SetLayer(9);
		mob.SetShader(this.normalShader);
	}

	private void createAura(Monster mons)
	{
		var offset = new Vector3(0f, 14f, -20f);
		var obj = Singleton<ResourceManager>.GetInstance().CreateObject("Prefabs/Object/MonsterDetail/", "MonsterAura");
		obj.layer = this.rotateNode.gameObject.layer;
		var aura = obj.GetComponent<MonsterAura>();
		if (aura)
		{
			var tr = aura.transform;
			var scale = tr.localScale;
			// Setting parent keeps the world transform, so the prefab's local scale is restored
			// right after.
			tr.parent = mons.node;
			tr.localPosition = offset;
			tr.localScale = scale;
			tr.localRotation = Quaternion.AngleAxis(180f, Vector3.up);
			mons.aura = aura;
		}
	}

	private void initPosition()
	{
		var tempLen = deckMonster.Length;
		var tempPosLen = 11f;
		var tempAngleLen = 1f / tempLen;
		var tempPos = Vector3.back * tempPosLen;
		var tempScale = new Vector3(1f, 1f, 0.5f);

		for (int i = 0; i < tempLen; ++i)
		{
			var mons = deckMonster[i];
			if (null == mons || null == mons.node)
			{
				continue;
			}
			// Nodes sit evenly 90 degrees apart on a circle of radius 11 around the centre,
			// starting at -Z, with depth halved; empty slots keep their angle free.
			mons.node.localPosition = Quaternion.AngleAxis(360f * tempAngleLen * i, Vector3.up) * tempPos;
			mons.node.localScale = tempScale;
		}
	}

	private void initInput()
	{
		// An existing collider that is not a BoxCollider gives null here, and then no input events
		// are bound.
		var collider = (null != base.collider) ? base.collider as BoxCollider : base.gameObject.AddComponent<BoxCollider>();
		if (null == collider)
		{
			return;
		}

		collider.center = Vector3.zero;
		collider.size = INPUT_AREA_SIZE;

		inputInfo.isPress = false;
		inputInfo.distance = 0.0f;
		bindInputEvent(gameObject, UIMessage.Event.OnClick, this.inputClickEventHandler);
		bindInputEvent(gameObject, UIMessage.Event.OnDrag, this.inputDragEventHandler);
		bindInputEvent(gameObject, UIMessage.Event.OnPress, this.inputPressEventHandler);
		bindInputEvent(gameObject, UIMessage.Event.OnRelease, this.inputReleaseEventHandler);
	}

	private void initRotation()
	{
		// The start and target are both the unrotated pose, so the turntable starts still.
		rotateInfo.rotate = Quaternion.AngleAxis(0, Vector3.up);
		rotateInfo.target = rotateInfo.rotate;
	}
}
