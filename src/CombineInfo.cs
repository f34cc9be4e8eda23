/*
 * Shows one monster's stats in a composition panel and colors them against another monster.
 * awakeWindow builds the MonsterFrame that the Info setter drives, so the window must be awake
 * before Info is assigned. Setting Info resets label colors, fills every text field through
 * setParam and switches the frame between detail and normal view. SetDeltaParam then colors level,
 * attack and defense against a base monster. SetChangeForm swaps the change button state, header
 * sprite and title between composition and evolution.
 */
using UnityEngine;

public class CombineInfo : PrefabWindowBase
{
	public enum Delta
	{
		plus_e,
		equal_e,
		minus_e,
	}

	private UserMonsterData.Info mInfo;
	private MonsterFrame frame;
	private GameObject changeBtn;

	public UserMonsterData.Info Info
	{
		get { return mInfo; }
		set
		{
			mInfo = value;

			ClearParameterColor();
			setParam(mInfo);

			// A null Info still reaches the frame, which is put in normal view; setParam has
			// already blanked the labels.
			if ( mInfo == null )
			{
				frame.FrameViewMode = MonsterFrame.ViewMode.normal_e;
				frame.Info = mInfo;
			}
			else
			{
				frame.FrameViewMode = MonsterFrame.ViewMode.detail_e;
				frame.Info = mInfo;
			}
		}
	}

	public bool ActiveButton
	{
		// Unity's object-to-bool check yields false when the frame was never created or has been
		// destroyed.
		get { return ( bool )( frame ) ? ( frame.ActiveButton ) : ( false ); }
		set
		{
			if ( frame )
			{
				frame.ActiveButton = value;
			}
		}
	}

	public void ClearParameterColor()
	{
		string[] clearColorName = new string[]
		{
			"level", "skill_level", "attack", "defense", "exp", "cost"
		};

		foreach ( string objk in clearColorName )
		{
			getWidget<UILabel>( objk ).color = Color.white;
		}
	}
	
	public void SetDeltaParam( UserMonsterData.Info baseInfo, bool isSkillUp )
	{
		// Nothing is colored until both monsters are known, so Info must have been set first.
		if ( ( baseInfo == null ) | ( mInfo == null ) )
		{
			return;
		}

		// 装着スロットが開放されている装備モンスターであれば、スキルレベルの色は変えない
		if ( baseInfo.mstData.SpecialParam_IsAvailableSubSlot() == true )
		{
			isSkillUp = false;
		}

		// Only these four labels are recolored here; exp and cost keep whatever color
		// ClearParameterColor last gave them.
		getWidget<UILabel>( "level" ).color = getDiffParamColor( baseInfo.level, mInfo.level );
		getWidget<UILabel>( "skill_level" ).color = ( isSkillUp == false ) ? ( Color.white ) : ( Color.green );
		getWidget<UILabel>( "attack" ).color = getDiffParamColor( baseInfo.attack, mInfo.attack );
		getWidget<UILabel>( "defense" ).color = getDiffParamColor( baseInfo.defense, mInfo.defense );
	}

	/// <summary>モンスターの変化をフォームに反映させる</summary>
	public void SetChangeForm( bool isEvolution )
	{
		BoxCollider collider = findObject<BoxCollider>( "button_change" );
		if ( collider )
		{
			// The widgets under the change button get the opposite state of its collider, so in
			// evolution mode the collider takes taps while those widgets are disabled.
			GUIManager.SetWidgetEnabled<UIWidget>( collider.gameObject, !isEvolution );
			collider.enabled = isEvolution;
		}
		
		UISprite baseSprite = getWidget<UISprite>( "string_basemonster" );
		if ( baseSprite )
		{
			if ( isEvolution )
			{
				baseSprite.spriteName = "string_evolution";
			}
			else
			{
				baseSprite.spriteName = "string_basemonster";
			}
		}
		
		UILocalize localize = findObject< UILocalize >( "Label" );
		if ( localize )
		{
			if ( isEvolution )
			{
				localize.key = "EvolutionResult";
			}
			else
			{
				localize.key = "SyntheticResult";
			}
		}
	}
	/// <summary>モンスターアイコンへアクセス</summary>
	public GameObject GetMonsterIconGO()
	{
		return frame.gameObject;
	}
	/// <summary>変化モードボタンへアクセス</summary>
	public GameObject GetChangeButtonGO()
	{
		Transform tra = _windowRoot.Find("button_change");
		return tra.gameObject;
	}

	protected override void awakeWindow()
	{
		Transform tra = _windowRoot.Find("monster");
		// The frame is created from the placeholder named monster and that placeholder's parent,
		// and it takes the placeholder's name.
		frame = Singleton<GUIManager>.GetInstance().CreateMonsterFrame<MonsterFrame>( tra.parent, tra );
		frame.gameObject.name = tra.name;
	}
	
	/// <summary>
	/// Example: base level 10 and shown level 12 give green, 12 and 10 give red, and equal values
	/// give white.
	/// </summary>
	private Color getDiffParamColor( int src, int dst )
	{
		if ( src < dst )
		{
			return Color.green;
		}

		if ( src > dst )
		{
			return Color.red;
		}

		return Color.white;
	}
	
	private Color getDiffParamColor( uint src, uint dst )
	{
		if ( src < dst )
		{
			return Color.green;
		}
		
		if ( src > dst )
		{
			return Color.red;
		}
		
		return Color.white;
	}

	private void setParam( UserMonsterData.Info info )
	{
		string nameStr;
		string levelStr;
		string skillLevelStr;
		string attackStr;
		string defenseStr;
		string expStr;
		string costStr;
		string nextExpStr;
		float expBar;
		// This text is shown instead of a fraction once the skill reaches its level limit.
		string skillLevelLimit = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.MonsterMenuLib, "maxLevel");

		if ( info == null )
		{
			nameStr = string.Empty;
			levelStr = string.Empty;
			skillLevelStr = string.Empty;
			attackStr = string.Empty;
			defenseStr = string.Empty;
			expStr = string.Empty;
			costStr = string.Empty;
			nextExpStr = string.Empty;
			expBar = 0f;
		}
		else
		{
			MonsterLevelUpInfo.Info levelParam = MonsterLevelUpInfo.GetInfo( mInfo.level, mInfo.mstData.monsterLevelUpInfoId );
			
			nameStr = info.Name;
			levelStr = string.Format( "{0}/{1}", info.level, info.mstData.limitLv );
			attackStr = info.attack.ToString();
			defenseStr = info.defense.ToString();
			expStr = info.exp.ToString();
			// If there is no master record for the monster id, the cost shows 0.
			costStr = ( MonsterData.GetMonster( info.monsterId ) == null ) ? ( "0" ) : ( MonsterData.GetMonster( info.monsterId ).cost.ToString() );
			
			if ( levelParam != null )
			{
				// The fill is exp divided by the level's exp threshold, clamped to 0..1. For
				// example, 30 of 120 gives 0.25, and a threshold of 0 or less gives an empty bar.
				expBar = Mathf.Clamp01( ( levelParam.exp <= 0 ) ? ( 0 ) : ( ( float )info.exp / ( float )levelParam.exp ) );
				// At the level cap the remaining-exp text is a dash.
				nextExpStr = ( info.level < info.mstData.limitLv ) ? ( ( levelParam.exp - mInfo.exp ).ToString() ) : ( "-" );
			}
			else 
			{
				expBar = 0f;
				nextExpStr = "-";
			}

			// 装着スロットが開放されている装備モンスターであれば、スキルはない
			if (mInfo.mstData.SpecialParam_IsAvailableSubSlot())
			{
				skillLevelStr = "-";
			}
			else
			{
				SkillData.Info skillInfo = SkillData.GetSkill( info.SkillUseID );
				if ( skillInfo != null )
				{
					// Example: with a limit of 5, a skill level of 5 or more shows the maxLevel
					// text and level 3 shows 3/5. Without skill data only the bare level is shown.
					skillLevelStr = ( skillInfo.limitLv <= info.skillLvUse ) ? ( skillLevelLimit ) : ( string.Format( "{0}/{1}", info.skillLvUse, skillInfo.limitLv ) );
				}
				else
				{
					skillLevelStr = info.skillLvUse.ToString();
				}
			}
		}

		getWidget<UILabel>( "name" ).text = nameStr;
		getWidget<UILabel>( "level" ).text = levelStr;
		getWidget<UILabel>( "skill_level" ).text = skillLevelStr;
		getWidget<UILabel>( "attack" ).text = attackStr;
		getWidget<UILabel>( "defense" ).text = defenseStr;
		getWidget<UILabel>( "exp" ).text = expStr;
		getWidget<UILabel>( "cost" ).text = costStr;
		getWidget<UILabel>( "next_level" ).text = nextExpStr;
		findObject<UISlider>( "exp_bar" ).sliderValue = expBar;
	}
}
