/*
 * Wraps one prefab instance, a "base" sprite and a "Label" text each carrying a TweenAlpha, to
 * show a turn number on a coloured background. SetPrefab must run first: it finds both parts and
 * records each tween's from and to values, which the fade methods later restore or swap. SetState
 * picks the background colour from the turn or from a forced ColorType.
 */
using UnityEngine;

public class EnemyBalloon {
	public enum ColorType {
		None_e = -1,
		Green_e,
		Yellow_e,
		Red_e,
		Black_e,
		Blue_e,
	}

	const int BG_INDEX = 0;
	const int LABEL_INDEX = 1;
	
	public GameObject Model { get; set; }
	public UISprite Bg { get; set; }
	public UILabel Label { get; set; }
	public int Turn { get; set; }

	private bool visible;
	public bool Visible { get { return visible; } }
	
	private Color[] bgColorTable = new Color[] {
		new Color(4f / 255, 145f / 255, 64f / 255),
		new Color(235f / 255, 145f / 255, 4f / 255),
		new Color(203f / 255, 11f / 255, 22f / 255),
		new Color(64f / 255, 64f / 255, 64f / 255),
		new Color(44f / 255, 98f / 255, 196f / 255),
	};
	
	/// <summary>
	/// Maps a turn number to a bgColorTable row: turns 0 and 1 use row 2, turns 2 and 3 use row 1,
	/// and turn 4 or more uses row 0.
	/// </summary>
	private int[] bgArraytable = new int[] {
		2, 2, 1, 1, 0	
	};


	// オーラ演出後補正テーブル
	public static readonly Vector3[] SkelCorrectTable = 
	{
		new Vector3(0, 9.5f, 1.8f),	// Normal_e : テーブル無し
		new Vector3(0, 7.5f, 1.5f),	// Exceed_e : テーブル無し
		new Vector3(0, 10.5f, 3f),	// Most_e   : 神化
		new Vector3(0, 8.5f, 2), // Great_e  : 擬古神化
		new Vector3(0, 12.0f, 3), // Exe_e  : 真化
		new Vector3(0, 13.5f, 6.5f), // Exe_e  : 極天
		new Vector3(0, 5.5f, 6.5f), // Exe_e  : 闇天
		new Vector3(0, 10.5f, 7), // Exe_e  : 真天
		new Vector3(0, 8.5f, 3.5f), // Exe_e  : 神化
	};	
	
	/// <summary>
	/// Index 0 (BG_INDEX) is the background and index 1 (LABEL_INDEX) the label; to and from keep
	/// the prefab's own values so repeated fades never start from a swapped pair.
	/// </summary>
	private TweenAlpha[] tal = new TweenAlpha[2];
	private float[] to = new float[2];
	private float[] from = new float[2];

	private ColorType colorType = ColorType.None_e;
	public ColorType BalloonColorType { get { return colorType; } set { colorType = value; } }

	// value : ターン
	public void SetState(int value)
	{
		// Skips work only when a number is already shown for this same turn, which is why
		// SetPrefab blanks the label first.
		if (!string.IsNullOrEmpty(Label.text) && Turn == value)
		{
			return;
		}

		if (colorType == ColorType.None_e)
		{
			// Clamps the turn into the table: turn 7 uses the last slot, giving row 0, and a
			// negative turn uses slot 0.
			int idx = bgArraytable.Length > value ? value : bgArraytable.Length-1;
			idx = idx>=0 ? idx : 0;
			Bg.color = bgColorTable[bgArraytable[idx]];
		}
		else
		{
			// A set ColorType overrides the turn; its enum value is the row, so Green_e uses row
			// 0.
			Bg.color = bgColorTable[(int)colorType];
		}
		Label.text = value.ToString();
		
		ObneRix.Utility.AdjustTextWidth(Label, 36f);
		
		Turn = value;
	}
	
	public void SetPrefab(GameObject obj)
	{
		Model = obj;
		Bg = obj.transform.Find("base").GetComponent<UISprite>();
		tal[BG_INDEX] = Bg.GetComponent<TweenAlpha>();		
		to[BG_INDEX] = tal[BG_INDEX].to;
		from[BG_INDEX] = tal[BG_INDEX].from;
		
		Label = obj.transform.Find("Label").GetComponent<UILabel>();
		tal[LABEL_INDEX] = Label.GetComponent<TweenAlpha>();
		to[LABEL_INDEX] = tal[LABEL_INDEX].to;
		from[LABEL_INDEX] = tal[LABEL_INDEX].from;
		
		Label.text = "";	
	}	
				
	public void SetPrefab(GameObject obj, int turn)
	{
		Model = obj;
		Bg = obj.transform.Find("base").GetComponent<UISprite>();
		tal[BG_INDEX] = Bg.GetComponent<TweenAlpha>();		
		to[BG_INDEX] = tal[BG_INDEX].to;
		from[BG_INDEX] = tal[BG_INDEX].from;
		
		Label = obj.transform.Find("Label").GetComponent<UILabel>();
		tal[LABEL_INDEX] = Label.GetComponent<TweenAlpha>();
		to[LABEL_INDEX] = tal[LABEL_INDEX].to;
		from[LABEL_INDEX] = tal[LABEL_INDEX].from;
		
		Label.text = "";
		
		SetState(turn);
	}

	public void SetVisible(bool flg)
	{
		VersionUtility.SetActive(Model, flg);
		visible = flg;
	}
	
	public void SetScale(Vector3 scale)
	{
		Model.transform.localScale = scale;
	}
	
	//! @brief モデル座標を設定
	public void SetPosition(Vector3 pos, int index, MonsterModelData.Skeleton skel)
	{
		Model.transform.localPosition = pos;
	}

	/// <summary>
	/// Sets visible at once, before the tweens finish; FadeOutAnimation runs the same tweens with
	/// from and to swapped.
	/// </summary>
	public void FadeInAnimation()
	{
		for ( int i = 0;  i < tal.Length; i++ )
		{
			tal[ i ].to = to[ i ];
			tal[ i ].from = from[ i ];
			UITweener.Begin<TweenAlpha>( tal[ i ].gameObject, tal[ i ].duration );
		}
		visible = true;
	}
	
	public void FadeOutAnimation()
	{
		for ( int i = 0;  i < tal.Length; i++ )
		{
			tal[ i ].to = from[ i ];
			tal[ i ].from = to[ i ];
			UITweener.Begin<TweenAlpha>( tal[ i ].gameObject, tal[ i ].duration );
		}
		visible = false;
	}
	
	public void Destroy()
	{
		if (tal != null)
		{
			for (int i = 0; i < tal.Length; i++)
				tal[i] = null;
			tal = null;
		}
		
		if (Model != null)
			UnityEngine.Object.Destroy(Model);
		Model = null;
		Bg = null;
		Label = null;
	}
}
