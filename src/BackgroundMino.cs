/*
 * Animates decorative falling tetromino sprites as a pooled set of child objects. Awake clones the
 * first child until there are MinoNum children, caches them, deactivates them all and launches
 * one. Update then activates an idle piece every FallInterval seconds. Each piece starts at a
 * random x on the top of FallBounds, tweens down to the bottom over FallTime, and is deactivated
 * when the tween finishes. SetType swaps the colour set of the pieces in flight.
 */
using UnityEngine;
using System.Collections.Generic;

public class BackgroundMino : MonoBehaviour {
	
	public enum Type {
		Normal_e, Coop_e
	}

	protected class MinoObject {
		public GameObject go;
		public UISprite sprite;
		public int nameIndex;
	}

	protected List<MinoObject> listMino = new List<MinoObject>();
	/// <summary>
	/// Rows are indexed by the Type value and columns by shape, so both rows need the same seven
	/// entries.
	/// </summary>
	protected static readonly string[,] spriteNames = {
		{"mino-I", "mino-J", "mino-L", "mino-O", "mino-S", "mino-T", "mino-Z"},
		{"mino-I_red", "mino-J_red", "mino-L_red", "mino-O_red", "mino-S_red", "mino-T_red", "mino-Z_red"}
	};

	public float RollTime = 0.5f;
	public float FallTime = 10.0f;
	public int MinoNum = 10;
	public Bounds FallBounds;
	private float FallInterval = 1f;
	private float Elapsed;

	private Type currentType;

	public void SetType(Type type) {
		// currentType starts at Normal_e, its default value.
		if(type == currentType) return;

		int newType = (int)type;
		listMino.ForEach((mino) =>{
			// Inactive pieces are skipped; SetAnimation picks their sprite again when they are
			// launched.
			if(mino == null || !VersionUtility.IsActive(mino.go)) return;
			mino.sprite.spriteName = spriteNames[newType, mino.nameIndex];
			mino.sprite.MakePixelPerfect();
		});

		currentType = type;
	}

	protected void createChildList()
	{
		int count = VersionUtility.GetChildCount(transform);
		// With 3 children and MinoNum 10, clones of child 0 named "…003" to "…009" are added and
		// the template becomes "…000". With 0 children, nothing is cloned.
		if(0 < count && count < MinoNum) {
			Transform to = transform.GetChild(0);
			for(int i=count; i<MinoNum; ++i) {
				GameObject d = (GameObject)Instantiate(to.gameObject);
				Transform t = gameObject.transform;
				Transform nt = d.transform;
				Vector3 v = nt.localScale;
				Vector3 p = nt.localPosition;
				// The clone's local scale and position are saved before reparenting and applied
				// again after it.
				nt.parent = t;
				nt.localScale = v;
				nt.localPosition = p;
				d.name = to.name + i.ToString("000");
			}
			to.name = to.name + "000";
		}
		listMino.Clear();
		count = VersionUtility.GetChildCount(transform);
		for(int i=0; i<count; ++i) {
			Transform t = transform.GetChild(i);
			MinoObject o = new MinoObject();
			o.go = t.gameObject;
			o.sprite = o.go.GetComponentInChildren<UISprite>();
			listMino.Add(o);
			// Being active marks a piece as in flight; inactive pieces form the pool.
			VersionUtility.SetActive(o.go, false);
		}
	}

	private void Awake() {
		createChildList();
		if(listMino != null && 0 < listMino.Count) {
			SetAnimation(listMino[0]);
			// FallTime 10 and MinoNum 10 give 1 second, so about MinoNum pieces fall at once. With
			// no children, the interval stays 1.
			FallInterval = FallTime/MinoNum;
		}
		Elapsed = 0f;
	}

	private void Update() {
		Elapsed += Time.deltaTime;
		if(FallInterval < Elapsed) {
			// Find returns null when every piece is in flight, and SetAnimation then does nothing.
			// Elapsed is reset either way.
			SetAnimation(listMino.Find((mino) => {
				return !VersionUtility.IsActive(mino.go);
			}));
			Elapsed = 0f;
		}
	}

	private void OnDestroy() {

	}
	private void OnFallEnd(UITweener tween) {
		// Deactivating the piece returns it to the pool for Update to reuse.
		if(tween) VersionUtility.SetActive(tween.gameObject, false);
	}
	
	private void SetAnimation(MinoObject mino) {
		GameObject go = mino == null ? null : mino.go;
		if(!go) return;
		VersionUtility.SetActive(go, true);
		UISprite s = mino.sprite;
		if(s) {
			// The int Range excludes its upper bound, so this gives 0 to 6.
			int nameIndex = Random.Range(0, spriteNames.GetLength(1));
			s.spriteName = spriteNames[(int)currentType, nameIndex];
			s.MakePixelPerfect();
			mino.nameIndex = nameIndex;
		}
		
		Vector3 startPos, destPos;
		Vector3 min = FallBounds.min, max = FallBounds.max;
		// The fall is straight down: same x, from the top edge (max.y) to the bottom edge (min.y).
		startPos = new Vector3(Random.Range(min.x, max.x), max.y, 0);
		destPos = new Vector3(startPos.x, min.y, 0);
		go.transform.localPosition = startPos;
		TweenPosition fall = TweenPosition.Begin(go, FallTime, destPos);
		fall.onFinished = OnFallEnd;
		Vector3 destRot = Vector3.zero, startRot = Vector3.zero;
		switch(Random.Range(0, 4)) {
		case 0: default: destRot.z = 0; break;
		case 1: destRot.z = 90; break;
		case 2: destRot.z = 180; break;
		case 3: destRot.z = -90; break;
		}
		switch(Random.Range(0, 2)) {
		case 0: default: startRot.z = destRot.z + 90; break;
		case 1: startRot.z = destRot.z - 90; break;
		}
		// The piece sits at a quarter-turn angle. After a random delay it turns 90° either way, to
		// startRot, over RollTime.
		go.transform.localRotation = Quaternion.Euler(destRot);
		TweenRotation roll = TweenRotation.Begin(go, RollTime, Quaternion.Euler(startRot));
		// A delay up to FallTime can push the turn past the point where the fall tween ends.
		roll.delay = Random.Range(0f, FallTime);
	}
}
