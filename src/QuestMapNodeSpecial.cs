/*
 * A special event node that bobs up and down and can show a "new" icon. Its awakeNode replaces the
 * base version, so no badge is built and SetBadgeVisible does nothing here.
 */
using UnityEngine;

public class QuestMapNodeSpecial : QuestMapNodeEvent
{
	private const float	AMPLITUDE	= 4.0f;
	private const float	FREQUENCY	= 0.5f;
	private readonly Vector3	NEW_SPRITE_POS	= new Vector3(38, 44, -1);

	private Transform thisTrs = null;
	private Vector3 basePosition = Vector3.zero;
	private UISprite newSprite = null;
	private float freqTime = 0f;

	public bool IsNew
	{
		get
		{
			// False when the icon failed to load.
			return ((null != newSprite) && (newSprite.enabled));
		}

		set
		{
			if (null == newSprite) { return; }
			newSprite.enabled = value;
		}
	}

	protected override void awakeNode()
	{
		thisTrs = transform;

		// The position at awake is the bobbing centre; updateNode overwrites any later position
		// change every frame.
		basePosition = thisTrs.localPosition;

		var obj = Singleton<GUIManager>.GetInstance().InstantiateUI("Questmap_icons/icon_new", thisTrs);
		if (null != obj)
		{
			var trs = obj.transform;
			trs.localPosition = NEW_SPRITE_POS;
			newSprite = obj.GetComponent<UISprite>();
			// The icon is placed at (38, 44, -1) and starts hidden until IsNew is set.
			newSprite.enabled = false;
		}
	}

	protected override void updateNode()
	{
		// 上下に移動する動き
		var pos = basePosition;
		// freqTime advances 0.5 per second and wraps at 1, so one cycle takes 2 s. Sin moves y up
		// to 4 units above and below the base position.
		freqTime = (freqTime + FREQUENCY * Time.deltaTime) % 1.0f;
		pos.y += AMPLITUDE * Mathf.Sin(Mathf.PI * 2.0f * freqTime);

		thisTrs.localPosition = pos;
	}
}
