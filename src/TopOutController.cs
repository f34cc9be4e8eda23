/*
 * Plays the top-out animation by rebuilding the puzzle field as physics objects and letting them
 * fall. TopOutStart runs a coroutine that clears old minos, then goes from the bottom row up. It
 * instantiates a kinematic mino at each cell whose Field_buf colour is non-negative, waits
 * falloutSpeed seconds between rows, and ends at freezeDone. DropOutStart turns them into
 * gravity-driven bodies with random mass and drag and sets dropDone. Update then waits until every
 * mino is destroyed, or destroys them all after 10 seconds, and sets fin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class TopOutController : MonoBehaviour
{
	/// <summary>
	/// Grid geometry for one field size: the column and row counts, the top-left cell position, and
	/// the cell size used as both spacing and mino scale.
	/// </summary>
	public class MinoField
	{
		private int _column;
		private int _row;
		private float _ZeroX;
		private float _ZeroY;
		private float _Scales;
		private Vector3[,] _grids;
		private float _scale;
		private TopOutController.FieldState _state;
		public int column
		{
			get
			{
				return this._column;
			}
		}
		public int row
		{
			get
			{
				return this._row;
			}
		}
		public float scale
		{
			get
			{
				return this._Scales;
			}
		}
		public TopOutController.FieldState state
		{
			get
			{
				return this._state;
			}
		}
		public MinoField(int myState = 0)
		{
			// An unknown integer falls into the NORMAL layout, while _state keeps the cast value.
			this._state = (TopOutController.FieldState)myState;
			switch (this._state)
			{
			case TopOutController.FieldState.WIDE:
				this._column = 12;
				this._row = 21;
				this._ZeroX = -161.37f;
				this._ZeroY = 132.37f;
				this._Scales = 29.26f;
				break;
			case TopOutController.FieldState.NARROW:
				this._column = 6;
				this._row = 11;
				this._ZeroX = -146.74f;
				this._ZeroY = 142.74f;
				this._Scales = 58.52f;
				break;
			case TopOutController.FieldState.WIFI:
				this._column = 10;
				this._row = 18;
				this._ZeroX = -159.4f;
				this._ZeroY = 147.6f;
				this._Scales = 35.2f;
				break;
			case TopOutController.FieldState.NORMAL:
			default:
				this._column = 8;
				this._row = 14;
				this._ZeroX = -155f;
				this._ZeroY = 126f;
				this._Scales = 44f;
				break;
			}
			this._grids = new Vector3[this._column, this._row];
			this.InitGridsAndPositions();
		}
		private void InitGridsAndPositions()
		{
			// Rows go downward from ZeroY and columns rightward from ZeroX, e.g. NORMAL cell (1,
			// 2) is at (-155 + 44, 126 - 88) = (-111, 38), with z always -50.
			float num = this._ZeroY;
			for (int i = 0; i < this._row; i++)
			{
				float num2 = this._ZeroX;
				for (int j = 0; j < this._column; j++)
				{
					Vector3 value = new Vector3(num2, num, -50f);
					this._grids[j, i] = value;
					num2 += this._Scales;
				}
				num -= this._Scales;
			}
		}
		public Vector3 GetGrid(int col, int row)
		{
			// Out-of-range indices log an error and return the zero vector; only the column case
			// also pauses the editor.
			if (0 > col || this._column <= col)
			{
				Debug.LogError("Out of range GetGrid col");
				Debug.Break();
				return default(Vector3);
			}
			if (0 > row || this._row <= row)
			{
				Debug.LogError("Out of range GetGrid row");
				return default(Vector3);
			}
			return this._grids[col, row];
		}
	}
	public enum TopOutProgress
	{
		yet,
		startable,
		freezing,
		freezeDone,
		dropping,
		dropDone,
		fin
	}
	public enum FieldState
	{
		NORMAL,
		WIDE,
		NARROW,
		WIFI
	}
	private const float TOP_OUT_TIME_LIMIT = 10f;
	private TopOutController.TopOutProgress _prog;
	private List<GameObject> minos = new List<GameObject>();
	public GameObject mino;
	private ObnerixMain obnerixMain;
	public bool isFinTopOut;
	/// <summary>
	/// Ranges from which Drop picks each Rigidbody's mass, drag and angular drag.
	/// </summary>
	[SerializeField]
	public float minMass;
	[SerializeField]
	public float maxMass;
	[SerializeField]
	public float minDrag;
	[SerializeField]
	public float maxDrag;
	[SerializeField]
	public float angMinDrag;
	[SerializeField]
	public float angMaxDrag;
	public TopOutController.MinoField currentField;
	/// <summary>
	/// One MinoField per FieldState, keyed by the enum name and built on first use.
	/// </summary>
	private Dictionary<string, TopOutController.MinoField> FieldSetDict;
	private float dropTimer;
	[SerializeField]
	public float falloutSpeed;
	public TopOutController.TopOutProgress prog
	{
		get
		{
			return this._prog;
		}
	}
	private void Awake()
	{
		this.isFinTopOut = false;
		this._prog = TopOutController.TopOutProgress.yet;
		// Selects a field here so that currentField exists before any top-out starts.
		this.ChangeToNewField(TopOutController.FieldState.NORMAL);
	}
	private void Start()
	{
		this.ResetMinos();
	}
	private void InitializeFieldSetDict()
	{
		this.FieldSetDict = new Dictionary<string, TopOutController.MinoField>();
		string[] names = Enum.GetNames(typeof(TopOutController.FieldState));
		string[] array = names;
		for (int i = 0; i < array.Length; i++)
		{
			string text = array[i];
			TopOutController.MinoField minoField = new TopOutController.MinoField((int)Enum.Parse(typeof(TopOutController.FieldState), text));
			this.FieldSetDict.Add(text, minoField);
		}
	}
	private void Update()
	{
		if (this._prog != TopOutController.TopOutProgress.dropDone)
		{
			return;
		}
		this.dropTimer += Time.deltaTime;
		// After 10 s the minos are destroyed and the list is emptied, so the check below finds
		// none and fin is set in the same frame.
		if (10f < this.dropTimer)
		{
			Debug.LogError("Top out Timeout");
			Debug.Break();
			this.DestroyAllMinos();
		}
		// Any mino not yet destroyed keeps the controller in dropDone; Unity's destroyed objects
		// compare equal to null.
		using (List<GameObject>.Enumerator enumerator = this.minos.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				GameObject current = enumerator.Current;
				if (null != current)
				{
					return;
				}
			}
		}
		this._prog = TopOutController.TopOutProgress.fin;
	}
	private bool DestroyMino(GameObject obj)
	{
		UnityEngine.Object.Destroy(obj);
		return true;
	}
	private void DestroyAllMinos()
	{
		// Destroys every mino and empties the list in one pass.
		this.minos.RemoveAll((GameObject obj) => this.DestroyMino(obj));
	}
	private void CreateMinos(int row)
	{
		if (null == this.obnerixMain)
		{
			this.obnerixMain = ObnerixMainAccessor.Main;
		}
		if (null == this.obnerixMain)
		{
			Debug.LogError("CreateMinos");
			Debug.Break();
			return;
		}
		for (int i = 0; i < this.currentField.column; i++)
		{
			// A negative colour marks an empty cell, which gets no mino.
			if (this.obnerixMain.Field_buf[i, row].color >= 0)
			{
				GameObject gameObject = UnityEngine.Object.Instantiate(this.mino) as GameObject;
				gameObject.transform.parent = base.gameObject.transform;
				gameObject.transform.localScale = new Vector3(this.currentField.scale, this.currentField.scale, 1f);
				gameObject.transform.localPosition = this.currentField.GetGrid(i, row);
				gameObject.name = i.ToString() + ":" + row.ToString();
				Rigidbody component = gameObject.GetComponent<Rigidbody>();
				// Kinematic and asleep, so the mino stays fixed until Drop enables physics.
				component.useGravity = false;
				component.isKinematic = true;
				component.Sleep();
				this.minos.Add(gameObject);
			}
		}
	}
	public void ResetMinos()
	{
		this._prog = TopOutController.TopOutProgress.startable;
	}
	public void ChangeToNewField(TopOutController.FieldState state = TopOutController.FieldState.NORMAL)
	{
		if (this.FieldSetDict == null)
		{
			this.InitializeFieldSetDict();
		}
		string key = state.ToString();
		if (this.FieldSetDict.ContainsKey(key))
		{
			this.currentField = this.FieldSetDict[key];
		}
		else
		{
			this.currentField = null;
			Debug.LogError("Out of range FieldSetDict " + key);
			Debug.Break();
		}
	}
	public void TopOutStart()
	{
		base.StartCoroutine(this.TopOut());
	}
	public void DropOutStart()
	{
		this.Drop();
	}
	private IEnumerator TopOut()
	{
		this.isFinTopOut = false;
		this._prog = TopOutController.TopOutProgress.freezing;
		this.DestroyAllMinos();
		// Starts at the bottom row, because row 0 is the top of the grid.
		int i = this.currentField.row - 1;
		while (i >= 0)
		{
			this.CreateMinos(i);
			// With a falloutSpeed of zero or less, every row is built in the same frame.
			if (0f < this.falloutSpeed)
			{
				yield return new WaitForSeconds(this.falloutSpeed);
			}
			i--;
		}
		// Waits one frame before reporting freezeDone.
		yield return true;
		this._prog = TopOutController.TopOutProgress.freezeDone;
		yield break;
	}
	private void Drop()
	{
		this._prog = TopOutController.TopOutProgress.dropping;
		using (List<GameObject>.Enumerator enumerator = this.minos.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				GameObject current = enumerator.Current;
				if (!(null == current))
				{
					Rigidbody component = current.GetComponent<Rigidbody>();
					component.useGravity = true;
					component.isKinematic = false;
					if (component.IsSleeping())
					{
						component.WakeUp();
					}
					component.mass = UnityEngine.Random.Range(this.minMass, this.maxMass);
					component.drag = UnityEngine.Random.Range(this.minDrag, this.maxDrag);
					component.angularDrag = UnityEngine.Random.Range(this.angMinDrag, this.angMaxDrag);
				}
			}
		}
		// isFinTopOut turns true when the drop begins, not when the minos are gone; prog reaches
		// fin later in Update.
		this.isFinTopOut = true;
		this._prog = TopOutController.TopOutProgress.dropDone;
		this.dropTimer = 0f;
	}
	public void Die()
	{
		this.DestroyAllMinos();
		UnityEngine.Object.Destroy(base.gameObject);
	}
}
