/*
 * Shows one raid boss row with monster frame, level, name, finder name, remaining time or a
 * time-over text, a status icon and band, and a scaled HP bar. updateItemContents redraws
 * everything from the bound RaidBossInfo each time, and setHP sizes the bar and label.
 */
using UnityEngine;

using ObneRix;
using ObneRix.Event;
using static ObneRix.Event.Raid;

public class RaidBossListItem : EventListItemBase {

	/// <summary>
	/// The bar's full x scale; HP labels longer than 9 characters are shrunk so their scale times
	/// length equals 216.
	/// </summary>
	private const	float	HP_BAR_WIDTH		= 104.0f;
	private const	int		HP_LABEL_ADJUST_BORDER	= 9;
	private const	float	HP_LABEL_SCALE_BASE	= 216.0f;


	private	RaidBossInfo	bossInfo	= null;

	private UILabel				bossNameLabel	= null;
	private	UILabel				findNameLabel	= null;
	private	UILabel				textLabel		= null;
	private UILabel				timeLabel		= null;
	private UILabel				hpLabel			= null;
	private	UISlicedSprite		hpBar			= null;
	private UISprite			statusSpr		= null;
	private	UISlicedSprite		rankingSpr		= null;
	private	CountDownRaidTimeWithReward countDownTime	= null;

	private	Vector3				hpBarScale;
	
	protected override bool MonsterFrameDefaultEnabled	{ get { return false; } }
	protected override MonsterFrame.ViewMode DefaultViewMode	{ get { return MonsterFrame.ViewMode.boss_e; } }

	protected override void postAwakeItem() {
		
		bossNameLabel	= findComponent<UILabel>( "Boss_name" );
		findNameLabel	= findComponent<UILabel>( "find" );
		hpLabel			= findComponent<UILabel>( "hp" );
		hpBar			= findComponent<UISlicedSprite>( "hpbar" );
		textLabel		= findComponent<UILabel>( "string_time" );
		timeLabel		= findComponent<UILabel>( "time" );
		statusSpr		= findComponent<UISprite>( "icon_status" );
		rankingSpr		= findComponent<UISlicedSprite>( "rank_base" );

		// Keeps the bar's original y and z scale, so setHP only has to change x.
		hpBarScale		= hpBar.transform.localScale;
	}

	public RaidBossInfo Info {
		get { return getInfo<RaidBossInfo>(); }
		set { setInfo(value); }
	}

	protected override void updateItemContents() {
		bossInfo = getInfo<RaidBossInfo>();
		if( null == bossInfo ) {
			return;
		}

		MonsterData.Info monsterInfo = MonsterData.GetMonster(bossInfo.monsterId);
		if( null != monsterInfo )
		{
			monsterFrame.MonsterInfo = monsterInfo;
		}
		monsterFrame.Level = (int)bossInfo.level;

		// An empty finder name means the player found the boss: a localized "me" text in red.
		// Other finders' names are shown in blue.
		if( string.IsNullOrEmpty( bossInfo.userName ) ) {
			findNameLabel.text			= TxtLib.getStringWithEnumWithKey( TxtLib.Lib.EventLib, "raidBossInfoWithFindNameMe" );
			findNameLabel.color			= new Color( 1.0000f, 0.3725f, 0.3725f, 1.0f );
			findNameLabel.effectColor	= new Color( 0.3490f, 0.0000f, 0.0000f, 1.0f );
		}
		else {
			findNameLabel.text			= bossInfo.userName;
			findNameLabel.color			= new Color( 0.5372f, 0.8431f, 1.0000f, 1.0f );
			findNameLabel.effectColor	= new Color( 0.0000f, 0.1215f, 0.4196f, 1.0f );
		}
		
		Utility.AdjustTextWidth( findNameLabel, 168.0f);

		if( null != timeLabel ) {
			string	timeoverString	= TxtLib.getStringWithEnumWithKey( TxtLib.Lib.EventLib, "raidBossInfoWithLimitTimeOver" );
			// The countdown gets reward info only when the player is the discoverer.
			RewardInfo	rewardInfo	= (false == bossInfo.IsDiscoverer) ? null : bossInfo.rewardInfo;
			if( null != countDownTime ) {
				Destroy( countDownTime );
				countDownTime	= null;
			}
			// A live boss gets a countdown component fed the limit date, replacing any earlier
			// one; a defeated boss shows the time-over text in blue.
			if( 0 < bossInfo.restHp ) {
				string	timeLeftString	= TxtLib.getStringWithEnumWithKey( TxtLib.Lib.EventLib, "raidBossInfoWithLimitTime" );

				// Adds a new component on every refresh of a live boss; the earlier one is removed above.
				countDownTime	= timeLabel.gameObject.AddComponent<CountDownRaidTimeWithReward>();
				countDownTime.Init( timeLeftString, timeoverString, bossInfo.limitDate, rewardInfo, textLabel );
			} else {
				timeLabel.color			= new Color( 0.5372f, 0.8431f, 1.0000f, 1.0f );
				timeLabel.effectColor	= new Color( 0.0000f, 0.1215f, 0.4196f, 1.0f );
				timeLabel.text			= timeoverString;
			}
		}

		bossNameLabel.text				= bossInfo.BossName;
		Utility.AdjustTextWidth( bossNameLabel, 496.0f );
		
		// Time left and HP left gives "fought" or "fut" depending on participation; time out with
		// HP left gives "lose"; zero HP gives "win".
		if( (0 < bossInfo.RemainTime.TotalSeconds) && (0 < bossInfo.restHp) ) {
			if( bossInfo.participateFlag ) {
				statusSpr.spriteName		= "icon_fought";
				rankingSpr.spriteName		= "color_fought";
			} else {
				statusSpr.spriteName		= "icon_fut";
				rankingSpr.spriteName		= "color_fut";
			}		
		} else if( 0 < bossInfo.restHp ) {
			statusSpr.spriteName		= "icon_lose";
			rankingSpr.spriteName		= "color_lose";
		} else {
			statusSpr.spriteName		= "icon_win";
			rankingSpr.spriteName		= "color_win";
		}

		setHP( bossInfo.restHp, bossInfo.maxHp );
	}

	/// <summary>
	/// A zero max or zero rest empties the bar; otherwise, for example, rest 500 of max 1000 gives
	/// 0.5 × 104 = 52. The ratio is clamped, so rest above max stays at 104.
	/// </summary>
	private void setHP( uint rest, uint max ) {
		if( (0 >= max) || (0 >= rest) ) {
			hpBarScale.x	= 0.0f;
		} else {
			hpBarScale.x	= Mathf.Clamp01( rest / (float)max ) * HP_BAR_WIDTH;
		}

		Utility.SetLabelCommaSeparatedNumString( hpLabel, rest , 98, null);
		if( hpLabel.text.Length > HP_LABEL_ADJUST_BORDER ) {
			hpLabelAdjustScale();
		}

		hpBar.transform.localScale	= hpBarScale;
	}

	/// <summary>
	/// Shrinks long labels in proportion; for example, a 12-character label gets scale 216 / 12 =
	/// 18 on x and y.
	/// </summary>
	private void hpLabelAdjustScale() {
		float	scale	= HP_LABEL_SCALE_BASE / hpLabel.text.Length;
		hpLabel.transform.localScale	= new Vector3( scale, scale, 1.0f );
	}
}
