/// <summary>
/// Shows one owned monster's name, level over level cap, cost, attack, defense and a monster frame.
/// awakeWindow binds the labels by widget name and creates the frame at the "icon" texture, then
/// hides that texture, so it must run before Monster is set. The Monster setter writes every label
/// that was found.
/// </summary>
public class AdditionalMonster : PrefabWindowBase
{
	private UserMonsterData.Info	mInfo = null;
	public  UserMonsterData.Info	Monster
	{
		set
		{
			mInfo = value;
			if (nameLabel)
			{
				nameLabel.text = mInfo.Name;
			}
			if (levelLabel)
			{
				// Example: level 12 with a cap of 50 shows "12/50".
				levelLabel.text = string.Format("{0}/{1}", mInfo.level, mInfo.mstData.limitLv);
			}
			if (costLabel)
			{
				costLabel.text = string.Format("{0}", mInfo.mstData.cost);
			}
			if (attackLabel)
			{
				attackLabel.text = string.Format("{0}", mInfo.attack);
			}
			if (defenceLabel)
			{
				defenceLabel.text = string.Format("{0}", mInfo.defense);
			}
			if(monsterFrame)
			{
				monsterFrame.Info = mInfo;
			}
		}
		get { return mInfo; }
	}

	public MonsterListItemInfo ItemInfo
	{
		set;
		get;
	}

	private MonsterFrame monsterFrame   = null;
	private UILabel      nameLabel      = null;
	private UILabel      levelLabel     = null;
	private UILabel      costLabel      = null;
	private UILabel      attackLabel    = null;
	private UILabel      defenceLabel   = null;
	private UITexture    iconUITexture  = null;

	protected override void awakeWindow()
	{
		nameLabel   = this.getWidget<UILabel>("name");
		levelLabel  = this.getWidget<UILabel>("level");
		costLabel   = this.getWidget<UILabel>("cost");
		attackLabel = this.getWidget<UILabel>("attack");
		defenceLabel= this.getWidget<UILabel>("defence");

		iconUITexture = this.getWidget<UITexture>("icon");
		monsterFrame = GUIManager.GetInstance().CreateMonsterFrameForDialog(iconUITexture.transform.parent, iconUITexture.transform);
		// The frame is display only; its button is turned off.
		monsterFrame.ActiveButton = false;
		iconUITexture.enabled = false;
	}
	protected override void startWindow()
	{
	}

	protected override void updateWindow()
	{
	}
	protected override void destroyWindow()
	{
	}
    void OnEnable()
    {
    }
}
