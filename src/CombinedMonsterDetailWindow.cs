/*
 * Extends the monster detail window for a composition result, animating the change from the
 * pre-composition monster (PreInfo) to the result (Info). The Info setter fills the labels with
 * the pre values and builds mBefore, a working copy that LevelUp steps up one level at a time, so
 * PreInfo must be set before Info. After CountUpStart, Update runs a phase machine: it waits for
 * the display to report the monster loaded, counts the exp bar up to each level threshold, pauses
 * on every level-up, and ends through Skip. CountUpDiffStatus ramps the stat difference labels
 * while a level gain is shown.
 */
using UnityEngine;

/// <summary>合成画面のモンスタークリック時に表示する詳細情報ウィンドウ</summary>
public class CombinedMonsterDetailWindow : MonsterDetailWindow
{
	/// <summary>レベルアップ時のカウントアップ演出をするフェーズ</summary>
	private enum CountUpPhase
	{
		/// <summary>
		/// Waits until the display has loaded the monster, or goes straight to Result_e on a load
		/// error.
		/// </summary>
		LoadWait_e,
		/// <summary>
		/// Sets the per-level frame budget and the exp target once, then moves to CountUp_e.
		/// </summary>
		CountUpStart_e,
		/// <summary>
		/// Advances the bar by one frame per Update. When done, it goes to LevelUp_e while levels
		/// remain and otherwise ends through Skip.
		/// </summary>
		CountUp_e,
		LevelUp_e,
		SkillUp_e,
		Result_e,	//最後にこのフェイズに入る
	}

	/// <summary>演出パーツをまとめた文字列配列</summary>
	private readonly string[] tweenParts = new string[]{ "level","attack_diff","defense_diff","hp_diff" };
	/// <summary>読み込み待ち時間</summary>
	private const float WAIT_TIME = 1f;
	/// <summary>カウントアップにかかる時間</summary>
	private const float COUNT_TIME = 2f;
	/// <summary>変更点の演出にかかる時間(最大値)</summary>
	private const float DIFF_TIME = 0.5f;
	/// <summary>カウントアップにかかるフレーム数</summary>
	private const int MAX_FRAME = 60;
	/// <summary>カウントアップの演出が行われる最低フレーム数</summary>
	private const int MIN_COUNTUP_FRAME = 2;

	/// <summary>現在のモンスターのデータ</summary>
	protected UserMonsterData.Info mBefore;
	/// <summary>経験値演出のフェーズ</summary>
	private CountUpPhase cup;
	/// <summary>待ち時間用キャッシュ変数</summary>
	private float waitTime;
	/// <summary>カウントアップ演出用のカウント変数</summary>
	private int frameCount;
	/// <summary>カウントアップの演出を行うか</summary>
	private bool isCountUp;
	/// <summary>カウントアップするレベルの数</summary>
	private int levelUpCount;
	/// <summary>変更点の演出にかかる時間</summary>
	private float diffTime;
	/// <summary>変更点の演出にかかる時間(最大値)</summary>
	private float diffTimeMax;
	/// <summary>変更点の演出にかかるフレーム数</summary>
	private int constant_frame;
	/// <summary>経験値比較用</summary>
	private int toExp;

	/// <summary>モンスター表示用クラス</summary>
	public CombinedMonsterDisplay MonsterDisplay { get; set; }

	/// <summary>モンスターの情報を取得・設定を行う</summary>
	public override UserMonsterData.Info Info
	{
		get { return mInfo; }
		set
		{
			mInfo = value;

			iconFrame.Info = mInfo;

			// mBefore starts as a copy of the result but with the pre-composition level and exp,
			// so the count-up begins where the monster was; mPreInfo must already be set.
			mBefore = new UserMonsterData.Info(mInfo);
			mBefore.level = mPreInfo.level;
			mBefore.exp = mPreInfo.exp;

			UserMonsterData.InitMonsterInfo( mBefore ); // 現在のデータを参照できるように初期化しておく

			if (getWidget<UILabel>("name") != null) getWidget<UILabel>("name").text = mInfo.Name;
			if (getWidget<UILabel>("cost") != null) getWidget<UILabel>("cost").text = mInfo.mstData.cost.ToString();

			// レベルは合成による変化を反映させるのでmInfo.levelではなくmPreInfo.levelを使う
			if (getWidget<UILabel>("level") != null) getWidget<UILabel>("level").text = string.Format("{0}", mPreInfo.level);
			if (getWidget<UILabel>("level_max") != null) getWidget<UILabel>("level_max").text = string.Format("{0}", mInfo.mstData.limitLv);
			// At or above the level cap the remaining-exp field shows a dash; otherwise it shows
			// mPreInfo.exp until the count-up replaces it.
			if (getWidget<UILabel>("next_level") != null) getWidget<UILabel>("next_level").text = mPreInfo.level>=mInfo.mstData.limitLv ? "-" :
																								  mPreInfo.exp.ToString();
			if (getWidget<UILabel>("attack") != null) getWidget<UILabel>("attack").text = mPreInfo.attack.ToString();
			if (getWidget<UILabel>("attack_diff") != null) getWidget<UILabel>("attack_diff").text = string.Empty;
			if (getWidget<UISprite>("attack_arrow") != null) getWidget<UISprite>("attack_arrow").enabled = false;
			if (getWidget<UILabel>("defense") != null) getWidget<UILabel>("defense").text = mPreInfo.defense.ToString();
			if (getWidget<UILabel>("defense_diff") != null) getWidget<UILabel>("defense_diff").text = string.Empty;
			if (getWidget<UISprite>("defense_arrow") != null) getWidget<UISprite>("defense_arrow").enabled = false;
			if (getWidget<UILabel>("hp") != null) getWidget<UILabel>("hp").text = mPreInfo.hp.ToString();
			if (getWidget<UILabel>("hp_diff") != null) getWidget<UILabel>("hp_diff").text = string.Empty;
			if (getWidget<UISprite>("hp_arrow") != null) getWidget<UISprite>("hp_arrow").enabled = false;
			SkillData.Info skill = SkillData.GetSkill(mInfo.SkillUseID);
			if (skill != null)
			{
				setSkillRarity(skill.rare);

				if (getWidget<UILabel>("skill_name") != null) getWidget<UILabel>("skill_name").text = skill.Name;
				if (getWidget<UILabel>("skill_note") != null) getWidget<UILabel>("skill_note").text = SkillInfoText.CreateSkillInfoText(skill);
			}
			else
			{
				Debug.LogWarning("スキル情報がないため、何も表示されません。");
				if (getWidget<UILabel>("skill_name") != null) getWidget<UILabel>("skill_name").text = string.Empty;
				if (getWidget<UILabel>("skill_note") != null) getWidget<UILabel>("skill_note").text = string.Empty;
			}

			//モンスタースキルとリーダースキルの切り替えを適応させる
			setViewDataType(_eViewDataType);

			//リーダースキルの表示切り替え
			skill = SkillData.GetSkill(mInfo.SkillIdLeader);
			if (skill != null)
			{
				setLeaderSkillRarity(skill.rare);
				
				if (getWidget<UILabel>("leader_skill_name") != null) getWidget<UILabel>("leader_skill_name").text = skill.Name;
				if (getWidget<UILabel>("leader_skill_note") != null) getWidget<UILabel>("leader_skill_note").text = SkillInfoText.CreateSkillInfoText(skill);
			}
			else
			{
				Debug.LogWarning("リーダースキル情報がないため、何も表示されません。");
				if (getWidget<UILabel>("leader_skill_name") != null) getWidget<UILabel>("leader_skill_name").text = string.Empty;
				if (getWidget<UILabel>("leader_skill_note") != null) getWidget<UILabel>("leader_skill_note").text = string.Empty;
			}

			// レイアウト調整
			adjustTextWidth(getWidget<UILabel>("skill_note"), 0f);
			adjustTextWidth(getWidget<UILabel>("leader_skill_note"), 0f);

			// 表示用モードの反映
			SetDetailView(mDetailType);
		}
	}

	/// <summary>経験値を平行移動させる</summary>
	private void Update()
	{
		float time = Time.time;
		MonsterLevelUpInfo.Info nowlevelParam;
		float t = 0f;

		//スキル表示の切り替え
		if(time - _time > 1.5f)
		{
			// Cycles the view type every 1.5 seconds, independent of the count-up; reaching max_e
			// wraps back to SkillLv_e.
			++_eViewDataType;

			if(_eViewDataType == ViewDataType.max_e)
				_eViewDataType = ViewDataType.SkillLv_e;

			//モンスタースキルとリーダースキルの切り替えを適応させる
			setViewDataType(_eViewDataType);
			_time = time;
		}

		// The state machine is held until CountUpStart has been called and while mPreInfo is
		// missing; a null mInfo always stops it.
		if ( ( mInfo == null ) || ( mPreInfo == null ) || (isCountUp == false) )
		{
			return;
		}

		switch ( cup )
		{
		case CountUpPhase.LoadWait_e:
			// On a load error Result_e is entered without calling Skip here, so the labels keep
			// the pre values written by Info.
			if (MonsterDisplay.IsLoadError == true)
			{
				cup = CountUpPhase.Result_e;
			}
			else if ( MonsterDisplay.IsLoadMonster() == true )
			{
				cup = CountUpPhase.CountUpStart_e;
			}
			break;

		case CountUpPhase.CountUpStart_e:
			if( mBefore.level < mInfo.level ) 
			{
				nowlevelParam = MonsterLevelUpInfo.GetInfo(mBefore.level, mInfo.mstData.monsterLevelUpInfoId);
				// The 60-frame budget is shared across the levels gained. Three levels give 20
				// frames per level; 40 levels give 1, which is raised to MIN_COUNTUP_FRAME below.
				constant_frame = MAX_FRAME / ( mInfo.level - mBefore.level );

				if(nowlevelParam != null)
				{
					// While levels remain, the bar counts toward the current level's exp
					// threshold; if the table entry is missing, the target is 0.
					toExp = nowlevelParam.exp;
				}
				else
				{
					toExp = 0;
				}
			}
			else 
			{
				constant_frame = MAX_FRAME;
				// With no level gain, the bar counts straight to the final exp over the full 60
				// frames.
				toExp = mInfo.exp;
			}

			if(constant_frame <= MIN_COUNTUP_FRAME)
				constant_frame = MIN_COUNTUP_FRAME;

			waitTime = 0f;
			frameCount = 0;
			cup = CountUpPhase.CountUp_e;
			break;
			
		case CountUpPhase.LevelUp_e:
			// waitTime holds the Time.time of the level-up, so this pauses one second while the
			// diff ramp keeps running.
			if (time - waitTime > WAIT_TIME) 
			{
				if( mBefore.level < mInfo.level ) 
				{
					nowlevelParam = MonsterLevelUpInfo.GetInfo(mBefore.level, mInfo.mstData.monsterLevelUpInfoId);

					if(nowlevelParam != null)
						toExp = nowlevelParam.exp;
					else
						toExp = 0;
				}
				else 
				{
					// Last level reached: the target is the final exp. A zero target or zero exp
					// sets constant_frame to 0; float division then makes t reach 1 on the next
					// frame, so the count ends at once.
					toExp = mInfo.exp;

					// この条件を通るということは+0のコンポーズを行った時
					// 最終形態以外はここを通らないので、問題がおきることはない
					if (toExp == 0 || mInfo.exp == 0)
						constant_frame = 0;
				}

				SetExpSlider(0f, 1f);
				frameCount = 0;
				waitTime = 0f;
				cup = CountUpPhase.CountUp_e;
			}
			break;
			
		case CountUpPhase.CountUp_e:
			int exp = 0;
			frameCount++;

			// t is the fraction of this level's frame budget used; for example, frame 10 of 20
			// gives 0.5.
			t = Mathf.Min( ( float )frameCount / ( float )constant_frame, 1f );

			if( t == 1f ) 
			{	
				// レベルが上がっている場合はレベルアップに行く
				if( mBefore.level < mInfo.level ) 
				{
					// Fills the bar before LevelUp bumps mBefore and starts the effects; cup then
					// stays in LevelUp_e until the pause ends.
					SetExpSlider(1f, 1f);
					LevelUp();
					waitTime = time;
					cup = CountUpPhase.LevelUp_e;
				}
				// レベルが上がっていない場合は終わり
				else 
				{
					// Skip writes the final values and sets Result_e itself. SetSkillLevelUp then
					// marks the display finished and plays the skill effect when one applies.
					Skip();

					// スキルレベルが増加？
					this.MonsterDisplay.SetSkillLevelUp();
					
					cup = CountUpPhase.Result_e;
				}
			}
			// 演出中
			else 
			{
				// Example: before exp 40, target 100 and t 0.5 give 70, so next_level reads 30 and
				// the bar reads 0.7 against a threshold of 100.
				exp = ( int )Mathf.Lerp((float) mBefore.exp, (float) toExp, t );
				nowlevelParam = MonsterLevelUpInfo.GetInfo( mBefore.level, mInfo.mstData.monsterLevelUpInfoId);

				if( nowlevelParam != null) 
				{
					if(getWidget<UILabel>("next_level") != null) getWidget<UILabel>("next_level").text = mBefore.level >= mInfo.mstData.limitLv ? "-" :
						                                                                                                (nowlevelParam.exp - exp).ToString();
					SetExpSlider( exp, nowlevelParam.exp );
				}
			}
			break;
		}

		// Runs after the switch on every active frame, Result_e included, so the diff labels keep
		// ramping after the count ends.
		CountUpDiffStatus();
	}

	/// <summary>
	/// カウントアップ開始
	/// </summary>
	public void CountUpStart() 
	{
		// Only sets the flag and leaves the phase as it is, so repeated calls from the display
		// each frame change nothing.
		isCountUp = true;
	}

	/// <summary>
	/// 演出を飛ばして、結果のみ表示する
	/// </summary>
	public void Skip()
	{
		// CombinedMonsterDisplay.DisplayResult also calls this to jump to the end. It can run
		// mid-animation and forces Result_e, so Update stops advancing the phases.
		MonsterLevelUpInfo.Info levelParam = MonsterLevelUpInfo.GetInfo(mInfo.level, mInfo.mstData.monsterLevelUpInfoId);

		if(getWidget<UILabel>("level") != null) getWidget<UILabel>("level").text = string.Format("{0}", mInfo.level);

		if (levelParam != null)
		{
			if (getWidget<UILabel>("next_level") != null) getWidget<UILabel>("next_level").text = mInfo.level >= mInfo.mstData.limitLv ? "-" :
				                                                                                                (levelParam.exp - mInfo.exp).ToString();
		}
		else
		{
			if (getWidget<UILabel>("next_level") != null) getWidget<UILabel>("next_level").text = "-";
		}

		if(getWidget<UILabel>("attack") != null)
		{
			getWidget<UILabel>("attack").text = mInfo.attack.ToString();
		}

		if(getWidget<UILabel>("defense") != null)
		{
			getWidget<UILabel>("defense").text = mInfo.defense.ToString();
		}

		if(getWidget<UILabel>("hp") != null)
		{
			getWidget<UILabel>("hp").text = mInfo.hp.ToString();
		}

		if(mBefore != null)
		{
			// mBefore is moved to the final level and re-initialised, so its stats match the
			// result for the diff ramp.
			mBefore.level = mInfo.level;
			UserMonsterData.InitMonsterInfo(mBefore);
		}

		if( mPreInfo != null ) 
		{
			int diff_value;
			// 演出にかかる時間をレベルアップ数から計算する
			levelUpCount = mInfo.level - mPreInfo.level;
			diff_value = SetDiffText("attack_diff", mPreInfo.attack, mInfo.attack);
			SetDiffLabel("attack_arrow", diff_value);
			diff_value = SetDiffText("defense_diff", mPreInfo.defense, mInfo.defense);
			SetDiffLabel("defense_arrow", diff_value);
			diff_value = SetDiffText("hp_diff", mPreInfo.hp, mInfo.hp);
			SetDiffLabel("hp_arrow", diff_value);

			// With diffTime at diffTimeMax, a later CountUpDiffStatus computes t as 1 whenever
			// diffTimeMax is above 0, and so shows the final differences.
			diffTime = diffTimeMax;
		}

		if (levelParam != null) 
		{
			SetExpSlider(mInfo.exp, levelParam.exp );
		}

		cup = CountUpPhase.Result_e;
	}

	/// <summary>
	/// 経験値スライダーに経験値を設定する
	/// </summary>
	/// <param name="now">今の経験値</param>
	/// <param name="max">最大経験値</param>
	private void SetExpSlider(float now, float max)
	{
		UISlider slider = findObject<UISlider>( "exp_bar" );
		
		if( slider != null) 
		{
			// A zero max gives an empty bar instead of dividing; for example, 30 of 120 gives
			// 0.25.
			slider.sliderValue = ( max == 0f ) ? 0f : now / max;
		}
	}

	/// <summary>
	/// レベルアップ演出
	/// </summary>
	private void LevelUp()
	{
		Transform tra = null;
		UITweener[] tweener = null;
		
		// levelUpCount is raised before it is passed to SetLevelUp, so the first level-up shows 1
		// and the second shows 2.
		levelUpCount++;
		mBefore.level++;
		mBefore.exp = 0;
		UserMonsterData.InitMonsterInfo(mBefore);
		
		if(getWidget<UILabel>("level") != null) getWidget<UILabel>("level").text = string.Format("{0}", mBefore.level);
		if (getWidget<UILabel>("next_level") != null) getWidget<UILabel>("next_level").text = "0";
		
		if(getWidget<UILabel>("attack") != null) getWidget<UILabel>("attack").text = mBefore.attack.ToString();
		
		if(getWidget<UILabel>("defense") != null) getWidget<UILabel>("defense").text = mBefore.defense.ToString();
		
		if(getWidget<UILabel>("hp") != null) getWidget<UILabel>("hp").text = mBefore.hp.ToString();
		
		SetExpSlider(1f, 1f);
		this.MonsterDisplay.SetLevelUp( levelUpCount );
		
		//演出開始
		foreach(string Parts in tweenParts)
		{
			tra = transform.Find(Parts);
			tweener = tra.GetComponents<UITweener>();
			
			foreach(UITweener tw in tweener)
			{
				tw.Play(true);
				tw.Reset();
			}
		}
		
		tra = transform.Find (tweenParts[0]);
		// Only the level label, the first entry, gets the up color.
		tra.GetComponent<UILabel>().color = mUpDownColor.UpColor;
		
		//演出時間を伸ばす
		diffTimeMax = diffTime + DIFF_TIME;
		SoundManager.PlayJingle( SoundManager.JingleID.lv_up_e, true );
	}

	/// <summary>
	/// レベルアップ時に上昇値を演出する。
	/// </summary>
	private void CountUpDiffStatus()
	{
		// Active only once a level gain has been counted; t is the elapsed diffTime over
		// diffTimeMax, capped at 1.
		if( (mPreInfo != null) && (0 < levelUpCount) )
		{
			int diff_value;
			float t = Mathf.Min(diffTime / diffTimeMax, 1f);
			diffTime += Time.deltaTime;

			// The interpolated stat goes to SetDiffText with the pre value. For example, pre
			// attack 100, mBefore attack 130 and t 0.5 pass 115.
			diff_value = SetDiffText("attack_diff", mPreInfo.attack, (uint) Mathf.Lerp(mPreInfo.attack, mBefore.attack, t));
			SetDiffLabel("attack_arrow", diff_value);
			diff_value = SetDiffText("defense_diff", mPreInfo.defense, (uint) Mathf.Lerp(mPreInfo.defense, mBefore.defense, t));
			SetDiffLabel("defense_arrow", diff_value);
			diff_value = SetDiffText("hp_diff", mPreInfo.hp, (uint) Mathf.Lerp(mPreInfo.hp, mBefore.hp, t));
			SetDiffLabel("hp_arrow", diff_value);
		}
	}
}
