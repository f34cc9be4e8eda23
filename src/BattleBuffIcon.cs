/*
 * Shows one buff icon with a remaining-turn label, tinted by turn type, and plays a label
 * animation when the turn changes. A Turn equal to INVALID marks a free slot, and CheckInvalid
 * frees an icon whose turn has run down to zero or below. Set only stores values, while Create and
 * Refresh push them into the label and sprite. InitializeObject must run before any visual call,
 * because it finds the child "label" and "icon" components.
 */
using UnityEngine;
public class BattleBuffIcon : InitializedObjectBase
{
	private const int FADE_OUT = 0;
	private const int FADE_IN = 1;
	private UILabel label;
	private UISprite icon;
	private Animation anim;
	public Color stackColor = Color.yellow;
	public Color dropColor = Color.green;
	private Transform cachedTrs;
	/// <summary>
	/// Sentinel turn value meaning the icon slot is unused; IsUse compares against it.
	/// </summary>
	public static int INVALID = -1000;
	public int Turn
	{
		get;
		set;
	}
	public int IconNum
	{
		get;
		set;
	}
	public bool IsUse
	{
		get
		{
			return this.Turn != BattleBuffIcon.INVALID;
		}
	}
	public bool TurnType
	{
		get;
		set;
	}
	public bool Change
	{
		get;
		set;
	}
	public Transform CachedTrs
	{
		get
		{
			return this.cachedTrs;
		}
	}
	/// <summary>
	/// Stores values without updating the label or sprite; call Refresh to show them.
	/// </summary>
	public void Set(int turn, int icon, bool turnType, bool change)
	{
		this.Turn = turn;
		this.IconNum = icon;
		this.TurnType = turnType;
		this.Change = change;
	}
	protected override void InitializeObject()
	{
		this.cachedTrs = base.transform;
		this.label = this.cachedTrs.Find("label").GetComponent<UILabel>();
		this.icon = this.cachedTrs.Find("icon").GetComponent<UISprite>();
		this.anim = this.label.GetComponent<Animation>();
		this.anim.Stop();
	}
	public void UpdateTurn()
	{
		if (!this.IsUse)
		{
			return;
		}
		// Counts down one turn. Change is flagged only while turns remain, so the next
		// PlayChangeTurnAlpha animates the label.
		this.SetTurn(this.Turn - 1);
		if (this.Turn != 0)
		{
			this.Change = true;
		}
	}
	public bool SetTurn(int turn)
	{
		this.Turn = turn;
		this.label.text = turn.ToString();
		return turn == 0;
	}
	public void SetIcon(int num)
	{
		this.IconNum = num;
		// The number is zero-padded to two digits, e.g. 5 becomes "icon_skill_05".
		this.icon.spriteName = "icon_skill_" + this.IconNum.ToString("00");
	}
	public void Create(int turn, int num, bool type)
	{
		this.SetTurn(turn);
		this.SetIcon(num);
		this.TurnType = type;
		this.Change = false;
		this.InitColor();
	}
	public void Refresh()
	{
		this.SetTurn(this.Turn);
		this.SetIcon(this.IconNum);
		this.InitColor();
	}
	public bool CheckInvalid()
	{
		// Returns true only once per expiry, because the slot is then set to INVALID and IsUse
		// turns false.
		if (!this.IsUse || 0 < this.Turn)
		{
			return false;
		}
		this.Turn = BattleBuffIcon.INVALID;
		this.Change = false;
		return true;
	}
	public void PlayAlpha()
	{
		this.anim.Play();
	}
	public void PlayChangeTurnAlpha()
	{
		if (!this.IsUse || !this.Change)
		{
			return;
		}
		this.PlayAlpha();
		this.Change = false;
	}
	private void InitColor()
	{
		// A true TurnType uses dropColor; a false one uses stackColor.
		if (this.TurnType)
		{
			this.label.color = this.dropColor;
		}
		else
		{
			this.label.color = this.stackColor;
		}
	}
	public void DebugShow()
	{
		Debug.Log("Name:" + base.name + " Turn:" + this.Turn + " IconNum:" + this.IconNum);
	}
}
