/*
 * Base class for a quest map node. It owns the node's buttons, an optional resident monster and a
 * pulsing scale animation. InitializeObject caches the required ImageButton and UIMessage and then
 * calls awakeNode. Update runs the scale animation once StartScaleAnimation has set it up, then
 * calls updateNode. OnDestroy calls destroyNode. Subclasses store their data in nodeInfo and read
 * it back typed through GetNodeInfo.
 */
using UnityEngine;

[RequireComponent(typeof(UIMessage), typeof(ImageButton))]
public abstract class QuestMapNode : InitializedObjectBase
{
	private static readonly Vector3 TAKE_SHELTER = new Vector3(80, 0, 0);
	private static readonly Vector2 QUESTNAME_DISTANCE = new Vector2(2, 2);
	private static readonly Color	  QUESTNAME_EFFECTCOLOR = new Color(0.537254901f, 0.407843137f, 0.172549020f);
	private static readonly Vector3 QUESTNAME_FONTSIZE = new Vector3(22, 22, 1);
	private const float SCALE_SPEED = 0.75f;
	private const float SCALE_MAGNITUDE = 10.0f;

	protected object nodeInfo = null;
	protected QuestMapMonster monster = null;
	protected ImageButton button = null;
	protected UIMessage message = null;
	protected ScaleAnimInfo scaleAnim = null;

	protected class ScaleAnimInfo
	{
		public Transform transform = null;
		public Vector3 originalScale = Vector3.zero;
		public float time = 0.0f;
	}

	protected virtual void awakeNode() {}
	protected virtual void updateNode() {}
	protected virtual void destroyNode() {}


	public virtual void refreshNode() { }


	public bool Enabled
	{
		// Setting the value switches the behaviour, collider, button and message together, so a
		// disabled node cannot be touched.
		get { return enabled; }
		set
		{
			enabled = value;
			collider.enabled = value;
			button.enabled = value;
			message.enabled = value;
		}
	}

	public T GetNodeInfo<T>() where T : class
	{
		return nodeInfo as T;
	}

	public void SetNodeInfo(object info)
	{
		nodeInfo	= info;
	}

	public QuestMapMonster CreateMonster(uint monsterId, Vector3 pos, Vector3 scale)
	{
		var obj = new GameObject("monster");
		var trans = obj.transform;

		// Any existing monster is destroyed first, so a node holds at most one.
		DestroyMonster();

		monster = obj.AddComponent<QuestMapMonster>();
        monster.CallInitialize();
		trans.parent = transform;
		// The given scale goes on the parent transform; the monster's own Scale is reset to one.
		trans.localScale = scale;
		trans.localPosition = Vector3.zero;

		monster.MonsterId = monsterId;
		monster.Position = pos;
		monster.Scale = Vector3.one;

		return monster;
	}

	public void DestroyMonster()
	{
		if (monster != null && monster.gameObject != null)
		{
			Destroy(monster.gameObject);
			monster = null;
		}
	}

	public void EntryMobileMonster(QuestMapMonster mob)
	{
		if (monster == null) { return; }
		// Moves the node's resident monster 80 units along x; RemoveMobileMonster moves it back to
		// the origin.
		monster.MoveTo(TAKE_SHELTER);
	}

	public void RemoveMobileMonster(QuestMapMonster mob)
	{
		if (monster == null) { return; }
		monster.MoveTo(Vector3.zero);
	}

	public void StartScaleAnimation()
	{
		// Without a "base" child the animation is turned off.
		var trans	= transform.Find("base");
		if (trans == null)
		{
			scaleAnim = null;
			return;
		}

		if (scaleAnim == null)
		{
			scaleAnim = new ScaleAnimInfo();
		}

		scaleAnim.transform = trans;
		// The original scale is taken from the current scale at each call.
		scaleAnim.originalScale = scaleAnim.transform.localScale;
		scaleAnim.time = 0.0f;
	}

	protected void scaleAnimation()
	{
		var scale = scaleAnim.originalScale;
		float time;
		float wavelength = SCALE_SPEED / 2;
		float rad;

		// Time wraps every 0.75 s. rad runs from 0 at t = 0 through π at t = 0.375 to 2π at t =
		// 0.75. So x and y grow by 10 at t = 0, by 0 at mid-cycle, and by 10 again at the end.
		time = (scaleAnim.time + Time.deltaTime) % SCALE_SPEED;
		rad = Mathf.PI + Mathf.PI * ((time - wavelength) / wavelength);
		var addx = (Mathf.Cos(rad) + 1.0f) * 0.5f * SCALE_MAGNITUDE;

		scale.x += addx;
		scale.y += addx;

		scaleAnim.transform.localScale = scale;
		scaleAnim.time = time;
	}

	protected UILabel createLabel(GameObject go, string text, UIWidget.Pivot pivot)
	{
		var l = Singleton<GUIManager>.GetInstance().CreateLabel(go, text, pivot);
		if (l != null)
		{
			// Labels get a 2-unit effect offset, a fixed effect color and a 22 × 22 local scale.
			l.effectDistance = QUESTNAME_DISTANCE;
			l.effectColor = QUESTNAME_EFFECTCOLOR;
			l.transform.localScale = QUESTNAME_FONTSIZE;
		}
		return l;
	}

	// Unity
	protected override void InitializeObject()
	{
		button = gameObject.GetComponent<ImageButton>();
		message = gameObject.GetComponent<UIMessage>();

		awakeNode();
	}

	void Update()
	{
		if (scaleAnim != null)
		{
			scaleAnimation();
		}

		updateNode();
	}

	void OnDestroy()
	{
		destroyNode();
	}
}
