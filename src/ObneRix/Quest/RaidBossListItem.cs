/*
 * Shows one raid boss as a list row. AwakeItem finds the widgets, keeps the HP bar's starting
 * scale and builds a boss frame that cannot be pressed, all once. SetInfo then repaints the name,
 * discoverer, time, status sprites and HP for the given boss. Because rows are reused, each row
 * keeps a single countdown component. The status word chosen in SetInfo names both the icon sprite
 * and the colour plate sprite.
 */
using UnityEngine;
using ObneRix.Event;
using static ObneRix.Event.Raid;

namespace ObneRix.Quest {
/// <summary>
/// Raid list row for one boss: boss name, who found it, time left (or the expiry text), a status
/// colour, the boss monster and an HP bar with a number.
/// </summary>
public class RaidBossListItem : RaidListItemBase {
	/// <summary>
	/// The HP bar's x scale at full HP; the bar shrinks by changing only x.
	/// </summary>
	private const	float	HP_BAR_WIDTH			= 104.0f;
	/// <summary>
	/// HP texts longer than this many chars are scaled to HP_LABEL_SCALE_BASE divided by their
	/// length; for example, "1,234,567,890" (13 chars) gets about 16.6.
	/// </summary>
	private const	int		HP_LABEL_ADJUST_BORDER	= 9;
	private const	float	HP_LABEL_SCALE_BASE		= 216.0f;

	private RaidBossInfo		bossInfo		= null;

	private UISprite			baseSpr			= null;
	private UILabel				bossNameLabel	= null;
	private UILabel				findNameLabel	= null;
	private UILabel				textLabel		= null;
	private UILabel				timeLabel		= null;
	private UILabel				hpLabel			= null;
	private UISlicedSprite		hpBar			= null;
	private UISprite			statusSpr		= null;
	private UISlicedSprite		rankingSpr		= null;
	private MonsterFrame		monsterFrame	= null;
	private CountDownRaidTimeWithReward	countDownTime	= null;
	private Vector3				hpBarScale;

	//-----------------------------------------------------
	protected override void AwakeItem() {
		createDragObject();
		baseSpr			= findComponent<UISprite>( "background" );
		bossNameLabel	= findComponent<UILabel>( "Boss_name" );
		findNameLabel	= findComponent<UILabel>( "find" );
		hpLabel			= findComponent<UILabel>( "hp" );
		hpBar			= findComponent<UISlicedSprite>( "hpbar" );
		textLabel		= findComponent<UILabel>( "string_time" );
		timeLabel		= findComponent<UILabel>( "time" );
		statusSpr		= findComponent<UISprite>( "icon_status" );
		rankingSpr		= findComponent<UISlicedSprite>( "rank_base" );
		if( null != hpBar ) {
			// Keeping the prefab's scale means setHP changes only x, so the bar's y and z stay as
			// designed.
			hpBarScale	= hpBar.transform.localScale;
		}

		// ボスの枠は押せない(行全体のクリックで選ぶ)
		MonsterFrame.EventEnabled = true;
		monsterFrame	= createMonsterFrame( "MonsterFrame_node" );
		if( null != monsterFrame ) {
			monsterFrame.FrameViewMode	= MonsterFrame.ViewMode.boss_e;
			monsterFrame.ActiveButton	= false;
		}
		MonsterFrame.EventEnabled = false;
	}
	//-----------------------------------------------------
	protected override void DestroyItem() {
	}
	//-----------------------------------------------------
	public override UIWidget VisibleWidget {
		get { return baseSpr; }
	}
	//-----------------------------------------------------
	public RaidBossInfo Info {
		get { return bossInfo; }
		set { SetInfo( value ); }
	}
	//-----------------------------------------------------
	public override object GetInfo() {
		return bossInfo;
	}
	//-----------------------------------------------------
	public override void SetInfo( object info ) {
		bossInfo	= info as RaidBossInfo;
		if( null == bossInfo ) {
			// A null or non-RaidBossInfo value clears bossInfo and leaves the previous boss on
			// screen.
			return;
		}

		if( null != monsterFrame ) {
			MonsterData.Info monsterInfo = MonsterData.GetMonster( bossInfo.monsterId );
			if( null != monsterInfo ) {
				// An unknown monsterId keeps the frame's previous monster, but the level is still
				// set.
				monsterFrame.MonsterInfo = monsterInfo;
			}
			monsterFrame.Level = (int)bossInfo.level;
		}

		// 発見者名が空なら自分が見つけたボス
		if( null != findNameLabel ) {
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
			Utility.AdjustTextWidth( findNameLabel, 168.0f );
		}

		if( null != timeLabel ) {
			string	timeoverString	= TxtLib.getStringWithEnumWithKey( TxtLib.Lib.EventLib, "raidBossInfoWithLimitTimeOver" );
			// 報酬情報は発見者だけ
			RewardInfo	rewardInfo	= ( false == bossInfo.IsDiscoverer ) ? null : bossInfo.rewardInfo;
			// The countdown runs only while the boss has HP. A defeated boss shows the time-over
			// text in fixed colours, however much time is left.
			if( 0 < bossInfo.restHp ) {
				string	timeLeftString	= TxtLib.getStringWithEnumWithKey( TxtLib.Lib.EventLib, "raidBossInfoWithLimitTime" );
				// 行は使い回されるので、残り時間の表示は一つだけ付ける
				if( null == countDownTime ) {
					countDownTime	= timeLabel.gameObject.AddComponent<CountDownRaidTimeWithReward>();
				}
				countDownTime.enabled	= true;
				countDownTime.Init( timeLeftString, timeoverString, bossInfo.limitDate, rewardInfo, textLabel );
			}
			else {
				if( null != countDownTime ) {
					countDownTime.enabled	= false;
				}
				timeLabel.color			= new Color( 0.5372f, 0.8431f, 1.0000f, 1.0f );
				timeLabel.effectColor	= new Color( 0.0000f, 0.1215f, 0.4196f, 1.0f );
				timeLabel.text			= timeoverString;
			}
		}

		if( null != bossNameLabel ) {
			bossNameLabel.text	= bossInfo.BossName;
			Utility.AdjustTextWidth( bossNameLabel, 496.0f );
		}

		// 戦える(時間もHPも残っている)、負け(時間切れ)、勝ち(HP0)
		string	status;
		// Example: time and HP left with participateFlag gives "fought", so the sprites are
		// "icon_fought" and "color_fought". Time up with HP left gives "lose", and zero HP gives
		// "win" even before time runs out.
		if( ( 0 < bossInfo.RemainTime.TotalSeconds ) && ( 0 < bossInfo.restHp ) ) {
			status	= bossInfo.participateFlag ? "fought" : "fut";
		}
		else if( 0 < bossInfo.restHp ) {
			status	= "lose";
		}
		else {
			status	= "win";
		}
		if( null != statusSpr ) {
			statusSpr.spriteName	= "icon_" + status;
		}
		if( null != rankingSpr ) {
			rankingSpr.spriteName	= "color_" + status;
		}

		setHP( bossInfo.restHp, bossInfo.maxHp );
	}
	//-----------------------------------------------------
	private void setHP( uint rest, uint max ) {
		if( null == hpBar || null == hpLabel ) {
			return;
		}
		// 最大0なら空のバー
		if( ( 0 >= max ) || ( 0 >= rest ) ) {
			hpBarScale.x	= 0.0f;
		}
		else {
			// Example: 500 of 2000 HP gives 0.25 * 104 = 26; Clamp01 keeps a rest above max at the
			// full 104.
			hpBarScale.x	= Mathf.Clamp01( rest / (float)max ) * HP_BAR_WIDTH;
		}

		Utility.SetLabelCommaSeparatedNumString( hpLabel, rest, 98, null );
		// This replaces the x scale that AdjustTextWidth just set for width 98, and changes both x
		// and y.
		if( hpLabel.text.Length > HP_LABEL_ADJUST_BORDER ) {
			float	scale	= HP_LABEL_SCALE_BASE / hpLabel.text.Length;
			hpLabel.transform.localScale	= new Vector3( scale, scale, 1.0f );
		}
		hpBar.transform.localScale	= hpBarScale;
	}
}
}
