/*
 * Shows a friend's leader monster in a detail window. Assigning Info fills the name, level, stats,
 * skill names, arousal and total power, and draws the skill and leader skill rarity as rows of
 * star sprites. awakeWindow must run first: it builds the monster frame and the star container
 * objects, and it hides the template star sprites after saving their positions. The skill level
 * and the skill turn count share one label, and updateWindow switches between them every 1.5
 * seconds through setViewDataType, which does nothing until Info has been set.
 */
using UnityEngine;

/// <summary>
///  モンスター詳細画面ウインドウクラス.
/// </summary>
public class FriendMonsterDetailWindow : PrefabWindowBase
{
	/// <summary>
	/// 表示データのタイプ.
	/// </summary>
	private enum ViewDataType
	{
		/// <summary>
		/// SkillLv_e and Turn_e are the two readouts updateWindow cycles through; max_e only marks
		/// the end so the cycle can wrap back to 0.
		/// </summary>
		SkillLv_e = 0,		//!< 現在のスキルレベル.
		Turn_e,				//!< スキルの実行までに必要なターン数.
		max_e,
	}

	// ------------------------------------------------------------

	/// <summary>
	/// アイコン取得
	/// </summary>
	/// <value>The monster icon.</value>
	public UITexture MonsterIcon
	{
		get
		{
			// iconFrame is null until awakeWindow has run.
			return iconFrame.CharaIcon;
		}
	}

	/// <summary>
	/// インフォ格納.
	/// </summary>
	private FriendData.Info mInfo;

	/// <summary>
	/// インフォ プロパティ
	/// </summary>
	/// <value>The info.</value>
	public FriendData.Info Info
	{
		get
		{
			return mInfo;
		}
		set
		{
			// The setter writes everything into widgets at once and needs mInfo and mInfo.leader
			// non-null. The name, level, stat labels and the leader skill name are used without
			// null checks, so they must exist in the prefab.
			mInfo	=	value;	

			iconFrame.FriendInfo = mInfo;
			this.getWidget<UILabel>("name").text = mInfo.leader.Name;
			this.getWidget<UILabel>("level").text = string.Format("{0}",mInfo.leader.level);
			// level_max shows limitLv from the monster's master data, next to the current level.
			this.getWidget<UILabel>("level_max").text = string.Format("{0}",mInfo.leader.mstData.limitLv);
			this.getWidget<UILabel>("attack").text = mInfo.leader.attack.ToString();
			this.getWidget<UILabel>("defense").text = mInfo.leader.defense.ToString();
			this.getWidget<UILabel>("hp").text = mInfo.leader.hp.ToString();
			
			SkillData.Info skillInfo	=	null;

			// SkillUseID is the active skill; an unknown ID blanks the name but leaves any stars
			// drawn by an earlier Info in place.
			skillInfo	=	SkillData.GetSkill( mInfo.leader.SkillUseID );
			if( skillInfo != null )
			{
				setSkillRarity(skillInfo.rare);				
				if( null != this.getWidget<UILabel>("skill_name") )
				{
					this.getWidget<UILabel>("skill_name").text = skillInfo.Name;
				}
			}
			else if( null != this.getWidget<UILabel>("skill_name") )
			{
				this.getWidget<UILabel>("skill_name").text = string.Empty;
			}

			// レベルに関わる箇所を調整するためここで再調整
			setViewDataType(_eViewDataType);

			// リーダースキル
			{
				// Same steps as for the active skill, using SkillIdLeader and the separate leader
				// star templates and container.
				skillInfo = SkillData.GetSkill(mInfo.leader.SkillIdLeader);
				if (skillInfo != null)
				{
					setLeaderSkillRarity(skillInfo.rare);

					if (null != this.getWidget<UILabel>("leader_skill_name"))
					{
						this.getWidget<UILabel>("leader_skill_name").text = skillInfo.Name;
					}
				}
				else
				{
					if (null != this.getWidget<UILabel>("leader_skill_name"))
					{
						this.getWidget<UILabel>("leader_skill_name").text = string.Empty;
					}
				}
			}
			
			// arousal is cast to int for the frame, and the arousal up effect is turned off in
			// this window.
			iconFrame.SetArousal((int)mInfo.leader.arousal, mInfo.leader.mstData.arousalMax);
			iconFrame.SetArousalUpEffect(false);

			Localization localization=Localization.instance;
			
			UILabel tpLabel	= this.getWidget<UILabel>("string_total");		
			UILabel numLabel	= this.getWidget<UILabel>("totalpower");
			
			// Total power and its caption are only written when both labels exist.
			if(null!=tpLabel && null!= numLabel){
				tpLabel.text	=localization.Get("TotalPowerForFriend");
				TeamTotalPower.SetLabelTotalPower( numLabel, mInfo.totalPower);
			}				
			
		}
	}
	
	/// <summary>
	/// Getter and setter both guard against a null iconFrame, so they can be used before
	/// awakeWindow; the getter then reports false.
	/// </summary>
	public bool IsIconActiveButton
	{
		get
		{
			return ( null != iconFrame && iconFrame.ActiveButton );
		}
		set
		{
			if( null != iconFrame )
			{
				iconFrame.ActiveButton = value;
			}
		}
	}
	
	/// <summary>
	/// MonsterFrame
	/// </summary>
	private MonsterFrame iconFrame;

	/// <summary>
	/// スキル レアリティ スプライト.
	/// </summary>
	private UISprite skillRarity1Sprite = null;
	
	/// <summary>
	/// スキル レアリティ スプライト.
	/// </summary>
	private UISprite skillRarity5Sprite = null;
	
	/// <summary>
	/// スキル レアリティ オブジェクト.
	/// </summary>
	private GameObject skillRarityObject = null;
	
	/// <summary>
	/// スキル レアリティ デフォルト位置.
	/// </summary>
	private Vector3 skillRare1DefaultPos;
	
	/// <summary>
	/// スキル レアリティ デフォルト位置.
	/// </summary>
	private Vector3 skillRare5DefaultPos;


	/// <summary>
	/// リーダースキル レアリティ スプライト.
	/// </summary>
	private UISprite leaderSkillRarity1Sprite	=	null;
	
	/// <summary>
	/// リーダースキル レアリティ スプライト.
	/// </summary>
	private UISprite leaderSkillRarity5Sprite	=	null;
	
	/// <summary>
	/// リーダースキル レアリティ オブジェクト.
	/// </summary>
	private GameObject leaderSkillRarityObject	=	null;
	
	/// <summary>
	/// リーダースキル レアリティ デフォルト位置.
	/// </summary>
	private Vector3 leaderSkillRare1DefaultPos;
	
	/// <summary>
	/// リーダースキル レアリティ デフォルト位置.
	/// </summary>
	private Vector3 leaderSkillRare5DefaultPos;
	
	// ------------------------
	
	/// <summary>
	/// 現在表示しているデータのタイプ.
	/// </summary>
	private ViewDataType _eViewDataType		=	ViewDataType.SkillLv_e;
	
	/// <summary>
	/// Time.time of the last readout switch; updateWindow measures the 1.5 second interval from it.
	/// </summary>
	private float _time;
	
	/// <summary>
	/// InitWindow
	/// </summary>
	protected override void awakeWindow()
	{
		// The MonsterFrame child is only a placeholder: its widgets are hidden and a real
		// MonsterFrame is created at its transform.
		Transform	iconIntPos		=	_windowRoot.Find( "MonsterFrame" );
		GUIManager.SetWidgetEnabled<UIWidget>( iconIntPos.gameObject as GameObject, false );

		iconFrame			=	GUIManager.GetInstance().CreateMonsterFrame<MonsterFrame>( _windowRoot, iconIntPos );
		iconFrame.FrameViewMode = MonsterFrame.ViewMode.detail_e;

		// アイコン情報用
		skillRarityObject	=	GUIManager.GetInstance().CreateObject( "skillRarityObject", gameObject );
		// Empty containers that will parent the star sprites; setSkillRarity and
		// setLeaderSkillRarity destroy and recreate them on each redraw.
		leaderSkillRarityObject = GUIManager.GetInstance().CreateObject( "leaderSkillRarityObject", gameObject );

		// アイコン関係Spriteの取得.		
		skillRarity1Sprite	=	this.getWidget<UISprite>("skill_rare1");
		// Each of the four star sprites is a template: its local position becomes the anchor of
		// its first star, and it stays hidden until a rarity needs it.
		skillRarity5Sprite	=	this.getWidget<UISprite>("skill_rare5");
		leaderSkillRarity1Sprite	=	this.getWidget<UISprite>("leader_skill_rare1");
		leaderSkillRarity5Sprite	=	this.getWidget<UISprite>("leader_skill_rare5");

		// A missing template is skipped here; the rarity method for that pair then returns early
		// and draws no stars.
		if( skillRarity1Sprite )
		{
			// レアリティ格納場所に元のスプライトを格納しておく.
			skillRare1DefaultPos	=	skillRarity1Sprite.transform.localPosition;
			
			// 表示しっぱなしなので、元のデータを非表示にする.
			skillRarity1Sprite.enabled	=	false;
		}

		if( skillRarity5Sprite )
		{
			// レアリティ格納場所に元のスプライトを格納しておく.
			skillRare5DefaultPos	=	skillRarity5Sprite.transform.localPosition;
			
			// 表示しっぱなしなので、元のデータを非表示にする.
			skillRarity5Sprite.enabled	=	false;
		}

		if( leaderSkillRarity1Sprite )
		{
			// レアリティ格納場所に元のスプライトを格納しておく.
			leaderSkillRare1DefaultPos = leaderSkillRarity1Sprite.transform.localPosition;
			
			// 表示しっぱなしなので、元のデータを非表示にする.
			leaderSkillRarity1Sprite.enabled	=	false;
		}

		if( leaderSkillRarity5Sprite )
		{
			// レアリティ格納場所に元のスプライトを格納しておく.
			leaderSkillRare5DefaultPos = leaderSkillRarity5Sprite.transform.localPosition;
			
			// 表示しっぱなしなので、元のデータを非表示にする.
			leaderSkillRarity5Sprite.enabled	=	false;
		}
		
		// 表示する情報を決める.
		_eViewDataType				=	ViewDataType.SkillLv_e;
		// mInfo is still null here, so setViewDataType returns at once; the Info setter redraws
		// the readout later.
		setViewDataType( ViewDataType.SkillLv_e );

		// Starts the 1.5 second readout timer.
		_time = Time.time;
	}
	
	/// <summary>
	/// StartWindow
	/// </summary>
	protected override void startWindow()
	{
	}
	
	/// <summary>
	/// Example: with _time at 10.0, the first frame after Time.time passes 11.5 moves SkillLv_e to
	/// Turn_e. The next switch comes 1.5 seconds after that frame, and Turn_e incremented to max_e
	/// wraps back to SkillLv_e.
	/// </summary>
	protected override void updateWindow()
	{
		float nowTime = Time.time;
		
		if(nowTime - _time > 1.5f)
		{
			_eViewDataType++;
			if(_eViewDataType == ViewDataType.max_e)
			{
				_eViewDataType = ViewDataType.SkillLv_e;
			}
			setViewDataType(_eViewDataType);
		
			_time = nowTime;
		}
	}
	
	/// <summary>
	/// DestroyWindow
	/// </summary>
	protected override void destroyWindow()
	{
		// 何もすることはない…
	}
	
	/// <summary>
	/// レアリティ情報の設定.
	/// </summary>
	/// <param name="rare">レアリティの情報.</param>
	private void setSkillRarity( int rare )
	{
		// Both templates must exist, otherwise no stars are drawn.
		if( !skillRarity5Sprite || !skillRarity1Sprite )
		{
			return;
		}
		
		// Rarity splits into five-star and one-star sprites: rare 7 gives one five-star plus two
		// one-stars, and rare 10 gives two five-stars and none.
		int rare5Num	=	rare	/	5;	// ★5の数.
		int rare1Num	=	rare	%	5;	// ★1の数.
		
		// ★情報を表示する場所.
		Vector3 offsetPos	=	Vector3.zero;
		
		float rare5Size		=	skillRarity5Sprite.transform.localScale.x;
		
		// Stars are spaced by 0.7 of each template's x scale, and the one-stars continue the
		// five-stars' offset. Example with rare 7 and both scales 20: the five-star sits at its
		// default, the offset grows to 14, and the one-star template and one clone sit at their
		// default plus 14 and 28 in x. Each star beyond the first of its kind is a clone of the
		// template.
		float rare1Size		=	skillRarity1Sprite.transform.localScale.x;
		
		// すでに作成している場合は削除する(ページは行きかえりできるため).
		if( 0 < VersionUtility.GetChildCount( skillRarityObject.transform ) )
		{
			GUIManager.GetInstance().SetParent( gameObject, skillRarity1Sprite.gameObject );
			GUIManager.GetInstance().SetParent( gameObject, skillRarity5Sprite.gameObject );
			Destroy( skillRarityObject );
			skillRarityObject	=	GUIManager.GetInstance().CreateObject( "skillRarityObject", gameObject );
		}
		
		// ★情報の表示用親オブジェクトの初期化.
		skillRarityObject.transform.localPosition	=	Vector3.zero;
		
		// 親設定.
		GUIManager.GetInstance().SetParent( skillRarityObject, skillRarity1Sprite.gameObject );
		// After this the templates live under the container, which is what the child count check
		// detects on the next call.
		GUIManager.GetInstance().SetParent( skillRarityObject, skillRarity5Sprite.gameObject );
		
		// ★5の表示.
		if( 0 < rare5Num )
		{
			// 表示オン.
			skillRarity5Sprite.enabled	=	true;
			
			// デフォルトの座標を設定.
			skillRarity5Sprite.transform.localPosition	=
				skillRare5DefaultPos	+	offsetPos;
			
			// 表示場所をずらす.
			offsetPos.x	+=	rare5Size	*	0.7f;
			
			// 残りの★5を作成.
			for( int i = 1; i < rare5Num; ++i )
			{
				// ★情報を作成.
				UISprite sprite		=	Instantiate( skillRarity5Sprite ) as UISprite;
				
				// 親.
				GUIManager.GetInstance().SetParent( skillRarityObject, sprite.gameObject );
				
				// デフォルトの座標を設定.
				sprite.transform.localPosition	=
					skillRare5DefaultPos	+	offsetPos;
				
				// 表示場所をずらす.
				offsetPos.x	+=	rare5Size	*	0.7f;
			}
		}
		
		// ★1の表示.
		if( 0 < rare1Num )
		{
			// 表示オン.
			skillRarity1Sprite.enabled	=	true;
			
			// デフォルトの座標を設定.
			skillRarity1Sprite.transform.localPosition	=
				skillRare1DefaultPos	+	offsetPos;
			
			// 表示場所をずらす.
			offsetPos.x	+=	rare1Size	*	0.7f;
			
			// 残りの★1を作成.
			for( int i = 1; i < rare1Num; ++i )
			{
				// ★情報を作成.
				UISprite sprite		=	Instantiate( skillRarity1Sprite ) as UISprite;
				
				// 親.
				GUIManager.GetInstance().SetParent( skillRarityObject, sprite.gameObject );
				
				// デフォルトの座標を設定.
				sprite.transform.localPosition	=
					skillRare1DefaultPos	+	offsetPos;
				
				// 表示場所をずらす.
				offsetPos.x	+=	rare1Size	*	0.7f;
			}
		}
	}
	
	/// <summary>
	/// レアリティ情報の設定.
	/// </summary>
	/// <param name="rare">レアリティの情報.</param>
	private void setLeaderSkillRarity(int rare)
	{
		// Same steps as setSkillRarity, applied to the leader skill's own templates, default
		// positions and container.
		if (!leaderSkillRarity5Sprite || !leaderSkillRarity1Sprite)
		{
			return;
		}

		int rare5Num = rare / 5;	// ★5の数.
		int rare1Num = rare % 5;	// ★1の数.

		// ★情報を表示する場所.
		Vector3 offsetPos = Vector3.zero;

		float rare5Size = leaderSkillRarity5Sprite.transform.localScale.x;

		float rare1Size = leaderSkillRarity1Sprite.transform.localScale.x;

		// すでに作成している場合は削除する(ページは行きかえりできるため).
		if (0 < VersionUtility.GetChildCount(leaderSkillRarityObject.transform))
		{
			GUIManager.GetInstance().SetParent(gameObject, leaderSkillRarity1Sprite.gameObject);
			GUIManager.GetInstance().SetParent(gameObject, leaderSkillRarity5Sprite.gameObject);
			Destroy(leaderSkillRarityObject);
			leaderSkillRarityObject = GUIManager.GetInstance().CreateObject("leaderSkillRarityObject", gameObject );
		}

		// ★情報の表示用親オブジェクトの初期化.
		leaderSkillRarityObject.transform.localPosition = Vector3.zero;

		// 親設定.
		GUIManager.GetInstance().SetParent(leaderSkillRarityObject, leaderSkillRarity1Sprite.gameObject);
		GUIManager.GetInstance().SetParent(leaderSkillRarityObject, leaderSkillRarity5Sprite.gameObject);

		// ★5の表示.
		if (0 < rare5Num)
		{
			// 表示オン.
			leaderSkillRarity5Sprite.enabled = true;

			// デフォルトの座標を設定.
			leaderSkillRarity5Sprite.transform.localPosition =
				leaderSkillRare5DefaultPos + offsetPos;

			// 表示場所をずらす.
			offsetPos.x += rare5Size * 0.7f;

			// 残りの★5を作成.
			for (int i = 1; i < rare5Num; ++i)
			{
				// ★情報を作成.
				UISprite sprite = Instantiate(leaderSkillRarity5Sprite) as UISprite;

				// 親.
				GUIManager.GetInstance().SetParent(leaderSkillRarityObject, sprite.gameObject);

				// デフォルトの座標を設定.
				sprite.transform.localPosition =
					leaderSkillRare5DefaultPos + offsetPos;

				// 表示場所をずらす.
				offsetPos.x += rare5Size * 0.7f;
			}
		}

		// ★1の表示.
		if (0 < rare1Num)
		{
			// 表示オン.
			leaderSkillRarity1Sprite.enabled = true;

			// デフォルトの座標を設定.
			leaderSkillRarity1Sprite.transform.localPosition =
				leaderSkillRare1DefaultPos + offsetPos;

			// 表示場所をずらす.
			offsetPos.x += rare1Size * 0.7f;

			// 残りの★1を作成.
			for (int i = 1; i < rare1Num; ++i)
			{
				// ★情報を作成.
				UISprite sprite = Instantiate(leaderSkillRarity1Sprite) as UISprite;

				// 親.
				GUIManager.GetInstance().SetParent(leaderSkillRarityObject, sprite.gameObject);

				// デフォルトの座標を設定.
				sprite.transform.localPosition =
					leaderSkillRare1DefaultPos + offsetPos;

				// 表示場所をずらす.
				offsetPos.x += rare1Size * 0.7f;
			}
		}
	}
	
	/// <summary>
	/// 表示するデータのタイプを設定.
	/// </summary>
	/// <param name="eViewDataType">表示するデータのタイプ.</param>
	private void setViewDataType( ViewDataType eViewDataType )
	{
		// Shows one readout in the shared skill_level label and turns on the matching caption
		// sprite, text_skill_Lv or text_turn, while hiding the other.
		UISprite sprite	=	null;
		UILabel	label		=	null;
		string	viewDataStr	=	string.Empty;
		
		// データがないため、表示もしない.
		if( mInfo == null )
		{
			// Returning here also leaves _eViewDataType unchanged.
			return;
		}
		
		SkillData.Info skillInfo	=	SkillData.GetSkill(mInfo.leader.SkillUseID);
		// Without skill data the caption still switches, but the label is left empty.
		if( skillInfo == null )
		{
			Debug.LogWarning("スキル情報がないため、何も表示されません。");
		}

		// テキストのアイコン表示.
		switch( eViewDataType )
		{
		case ViewDataType.SkillLv_e:

			sprite	=	getWidget<UISprite>("text_turn");
			if( sprite != null )
			{
				VersionUtility.SetActive( sprite.gameObject , false);
			}
			
			sprite	=	getWidget<UISprite>("text_skill_Lv");
			if( sprite != null )
			{
				VersionUtility.SetActive( sprite.gameObject , true);
			}


			// 現在のスキルレベル.
			if( skillInfo != null )
			{
				// For example skill level 3 with a limit of 10 shows "3/10".
				viewDataStr	=	string.Format( "{0}/{1}", mInfo.leader.skillLvUse, skillInfo.limitLv ) ;
			}
			
			break;
			
		case ViewDataType.Turn_e:
			
			sprite	=	getWidget<UISprite>("text_skill_Lv");
			if( sprite != null )
			{
				VersionUtility.SetActive( sprite.gameObject , false);
			}
			
			sprite	=	getWidget<UISprite>("text_turn");
			if( sprite != null )
			{
				VersionUtility.SetActive( sprite.gameObject , true);
			}
			
			
			// スキルの実行までのターン数.
			if( skillInfo != null )
			{
				// The turn count comes from ModeObnerixQuest.CalcSkillTimeMax at the current skill
				// level, cast to int for display.
				int time	=	(int)ModeObnerixQuest.CalcSkillTimeMax(skillInfo, (uint)mInfo.leader.skillLvUse);
				viewDataStr	=	time.ToString();
			}

			break;
			
		// Only reachable with max_e or a cast value; it logs the type and pauses the editor
		// through Debug.Break.
		default:
			viewDataStr	=	string.Empty;
			Debug.LogError( "不明なデータタイプ(" + eViewDataType + ")を検出しました。" );
			Debug.Break();
			break;
		}
		
		// 表示する文字列の設定.
		label		=	getWidget<UILabel>("skill_level");
		// A missing skill_level label skips the text, but the readout type is still recorded, so
		// the updateWindow cycle keeps going.
		if( label != null )
		{
			label.text	=	viewDataStr;
		}
		
		// 表示している情報を設定.
		_eViewDataType	=	eViewDataType;
	}
	
}
