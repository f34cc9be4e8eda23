/*
 * Pools and spawns the sprite objects for puzzle-skill mino effects under one shared root in the
 * NGUI top object. CreateMinoSprite reuses an inactive pooled object or instantiates the prefab
 * from LoadPrefab, scales it to the field's cell size and initialises it with the effect data.
 * Update moves objects that have gone inactive from the active list into the pool and drops
 * destroyed ones. When at least 180 seconds have built up, it trims a pool of more than 20 entries
 * down to 20. The cell sizes are the same as the scales in TopOutController.MinoField.
 */
using System.Collections.Generic;
using UnityEngine;
public class MinoSpriteManager : Singleton<MinoSpriteManager> , SingletonInterface
{
	/// <summary>
	/// パズルスキルのエフェクトの種類(PuzzleSkillEffectInfo.skillType): ミノが飛ぶ、ミノが砕ける.
	/// </summary>
	public enum Type
	{
		Normal = 0,
		Break,
	}

	/// <summary>
	/// Per-effect settings handed to MinoSprite.Init together with the current ObnerixMain.
	/// </summary>
	public class MinoSpriteData
	{
		public int color;
		public Vector2 startPos;
		public Vector2 endPos;
		public float speed;
		public float accell;
		public int endEffect;
		public Vector2 endMatrix;
		public float startScale = 1f;
		public float endScale = 1f;
		public float life;
		public float turnSpeed;
		public float fadeInTime;
		public float fadeOutTime;
		public bool playSE;
		public bool setAsStack;
	}
	public enum FieldSize
	{
		NORMAL,
		WIDE,
		NARROW,
		WIFI
	}
	/// <summary>
	/// Seconds between pool trims.
	/// </summary>
	private const float REFRESH_DELETE_CACHE_TIME = 180f;
	/// <summary>
	/// Number of pooled objects kept after a trim.
	/// </summary>
	private const int NO_DELETE_CACHE_COUNT = 20;
	public Object minoSprite;
	private MinoSpriteManager.FieldSize _fieldSize;
	private ObnerixMain _obnerixMain;
	/// <summary>
	/// Spawned objects are kept here until they deactivate; negativeMinoSpriteList holds the
	/// inactive ones waiting for reuse.
	/// </summary>
	private List<GameObject> activeMinoSpriteList = new List<GameObject>();
	private List<GameObject> negativeMinoSpriteList = new List<GameObject>();
	private float _refreshTimer;
	private GameObject _root;
	private Vector2 _minoSize = default(Vector2);
	public int MinoSprites
	{
		get
		{
			return this.activeMinoSpriteList.Count;
		}
	}
	public void CreateMinoSprite(MinoSpriteManager.MinoSpriteData md)
	{
		if (null == this.minoSprite)
		{
			Debug.LogError("MinoSprite is null");
			return;
		}
		// Refreshes the ObnerixMain reference and lazily creates the shared root; the root is never
		// created if no ObnerixMain exists yet.
		this.updateManageParam();
		MinoSpriteManager.FieldSize fieldSize = this._fieldSize;
		float num;
		// Picks the cell size for the field, e.g. NORMAL (and any unlisted value) gives 44 and
		// NARROW gives 58.52.
		if (fieldSize != MinoSpriteManager.FieldSize.WIDE)
		{
			if (fieldSize != MinoSpriteManager.FieldSize.WIFI)
			{
				if (fieldSize == MinoSpriteManager.FieldSize.NARROW)
				{
					num = 58.52f;
				}
				else
				{
					num = 44f;
				}
			}
			else
			{
				num = 35.2f;
			}
		}
		else
		{
			num = 29.26f;
		}
		GameObject gameObject;
		// Reuses the oldest pooled object before instantiating a new one.
		if (0 < this.negativeMinoSpriteList.Count)
		{
			gameObject = this.negativeMinoSpriteList[0];
			this.negativeMinoSpriteList.RemoveAt(0);
			VersionUtility.SetActive(gameObject, true);
		}
		else
		{
			gameObject = Singleton<ResourceManager>.GetInstance().CreateObject(this.minoSprite);
			gameObject.name = "MinoSprite";
		}
		gameObject.transform.parent = this._root.transform;
		gameObject.transform.localScale = new Vector3(num, num, 1f);
		gameObject.layer = 8;
		MinoSprite component = gameObject.GetComponent<MinoSprite>();
		component.Init(md, this._obnerixMain);
		this.activeMinoSpriteList.Add(gameObject);
	}
	private void updateManageParam()
	{
		this._obnerixMain = ObnerixMainAccessor.Main;
		if (null == this._obnerixMain)
		{
			return;
		}
		if (null == this._root)
		{
			this._root = new GameObject();
			this._root.name = "MinoSprites";
			this._root.transform.parent = Singleton<GUIManager>.GetInstance().NGUITop.transform;
			this._root.transform.localPosition = Vector3.zero;
			this._root.transform.localScale = Vector3.one;
		}
	}
	public override void Awake()
	{
	}
	public void LoadPrefab()
	{
		this.minoSprite = Resources.Load("Prefabs/UI/PuzzleSkillEffect/MinoSprite");
	}
	public bool checkNegativeObject(GameObject obj)
	{
		// Returning true removes the object from the active list: a destroyed object is simply
		// dropped, and an inactive one is moved into the pool.
		if (null == obj)
		{
			return true;
		}
		if (VersionUtility.IsActive(obj))
		{
			return false;
		}
		this.negativeMinoSpriteList.Add(obj);
		return true;
	}
	public override void Update()
	{
		this.activeMinoSpriteList.RemoveAll((GameObject obj) => this.checkNegativeObject(obj));
		this.negativeMinoSpriteList.RemoveAll((GameObject obj) => obj == null);
		this._refreshTimer += Time.deltaTime;
		// The timer resets only after a trim, so once 180 s have passed the check repeats on every
		// Update until the pool exceeds 20.
		if (REFRESH_DELETE_CACHE_TIME <= this._refreshTimer)
		{
			if (20 >= this.negativeMinoSpriteList.Count)
			{
				return;
			}
			int deleteCount = 0;
			// RemoveAll visits entries in order, so the first 20 are kept and the rest destroyed,
			// e.g. a pool of 27 loses 7.
			this.negativeMinoSpriteList.RemoveAll(delegate(GameObject obj)
			{
				if (20 > deleteCount++)
				{
					return false;
				}
				Object.Destroy(obj);
				return true;
			});
			this._refreshTimer = 0f;
		}
	}
	public void UnloadPrefab()
	{
		this.minoSprite = null;
	}
	public override void Destruct()
	{
	}
	public void SetFieldSize(MinoSpriteManager.FieldSize fieldSize)
	{
		this._fieldSize = fieldSize;
	}
	public void SetMinoSize(float x, float y)
	{
		this._minoSize.x = x;
		this._minoSize.y = y;
	}
}
