/*
 * Shows one mission as a list row with its name, stamina, battle count, difficulty and clear mark.
 * The MissionInfo setter fills every label. While the appearance-condition text is non-empty,
 * UpdateItem switches between the name and the condition every 1.5 seconds. Clicks on the
 * clear-player sprite go to the handler set through ClearPlayerButton, with this item as the
 * argument.
 */
using UnityEngine;

public class MissionListItem : ListViewItem 
{
	public enum Disp
	{
		missionName_e,
		condition_e
	}

	private UILabel missionName;//名前

	private UILabel stamina;//スタミナ

	private UILabel round;//戦闘数

	private UISprite clearSpr;//クリアスプライト

	private UISprite baseSpr;

	private UILabel condition;//出現条件

	private UISprite clearPlayer;//クリアしたプレイヤー表示（Entrty用）
	
	private UILabel difficultyLabel;// 難易度
	
	private MissionData.Info mInfo;

	private uint requireStamina;

	private float _time = 0.0f;

	private Disp disp;

	private ListViewItem.EventHandler buttonClearPlayerDelegate;

	/// <summary>
	/// The components found here are used later without null checks, so the row prefab needs every
	/// named child.
	/// </summary>
	protected override void AwakeItem()
	{
		createDragObject();

		baseSpr = findComponent<UISprite>("Background");

		missionName = findComponent<UILabel>("Label");
		round = findComponent<UILabel>("battle");
		stamina = findComponent<UILabel>("stamina");
		clearSpr = findComponent<UISprite>("clear");
		clearSpr.enabled = false;
		condition = findComponent<UILabel>("condition");

		clearPlayer = findComponent<UISprite>("clearPlayer");
		// UIDragPanelContents lets a drag that starts on the button still scroll the list.
		clearPlayer.gameObject.AddComponent<UIDragPanelContents>();

		difficultyLabel = findComponent<UILabel>("Label_Difficulty");

		createButtonMessage<ImageButton>(clearPlayer.gameObject, itemClickDelegate);

		// The row starts by showing the mission name, which matches the starting disp value.
		VersionUtility.SetActive(condition.gameObject, false);
		disp = Disp.missionName_e;
	}
	
	protected override void UpdateItem()
	{
		// With an empty condition nothing alternates and the name stays shown. Otherwise time adds
		// up until it passes 1.5 seconds, then the two labels swap and the timer restarts from 0.
		if( !string.IsNullOrEmpty( condition.text ) )
		{
			_time += Time.deltaTime;

			if( _time > 1.5f )
			{
				switch( disp )
				{
					case Disp.missionName_e:
						VersionUtility.SetActive(missionName.gameObject, false);
						VersionUtility.SetActive(condition.gameObject, true);
						disp = Disp.condition_e;
						break;
					case Disp.condition_e:
						VersionUtility.SetActive(missionName.gameObject, true);
						VersionUtility.SetActive(condition.gameObject, false);
						disp = Disp.missionName_e;
						break;
				}

				_time = 0.0f;
			}
		}
	}

	protected override void DestroyItem()
	{

	}

	public MissionData.Info MissionInfo {
		get { return mInfo; }
		set
		{
			mInfo = value;
			// The setter expects a non-null value. The shown stamina comes from UserQuestData,
			// using the quest id and the mission's own requirement.
			requireStamina = UserQuestData.GetRequireStamina(value.questId, value.requireStamina);
			// リストラベルにミッション名を表示
			missionName.text = mInfo.getNameFromQuestMission(
				mInfo.questId, mInfo.missionId);
			stamina.text = ((int)requireStamina).ToString();
			round.text = mInfo.stageNum.ToString();

			condition.text = MissionUserConditionData.getConditionName( mInfo.userConditionId );
			difficultyLabel.text = getDifficultyString(mInfo.missionDificulty);
			// テキストが規定オーバーの場合、縮小 2014/08/28
			ObneRix.Utility.AdjustTextWidth(missionName, missionName.lineWidth);
			// The condition label is shrunk against the name label's width, because both fill the
			// same spot in turn.
			ObneRix.Utility.AdjustTextWidth(condition, missionName.lineWidth);
			ObneRix.Utility.AdjustTextWidth(difficultyLabel, difficultyLabel.lineWidth);
		}
	}

	public bool cleared {
		set { clearSpr.enabled = value; }
	}

	public override UIWidget VisibleWidget
	{
		get { return baseSpr; }
	}

	/// <summary>
	/// 要求スタミナ取得
	/// </summary>
	/// <value>The require stamina.</value>
	public uint RequireStamina {
		get { return requireStamina; }
	}

	public ListViewItem.EventHandler ClearPlayerButton
	{
		set { buttonClearPlayerDelegate = value; }
		get { return buttonClearPlayerDelegate; }
	}

	public bool EnableClearPlayerButton
	{
		get { return clearPlayer.gameObject.activeSelf; }
		set { clearPlayer.gameObject.SetActive(value); }
	}
	
	/// <summary>
	/// 難易度テキスト生成
	/// </summary>
	/// <param name="difficulty">難易度数値</param>
	/// <returns>生成した文字列</returns>
	private string getDifficultyString(int difficulty)
	{
		string key = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.QuestMenuLib, "questDifficultyLocalizeKeyFormat");
		// The localized format key gets the difficulty number, and that key is then looked up as
		// text.
		return LocalizedData.GetText(1500, string.Format(key, difficulty), true);
	}
	
	private bool itemClickDelegate(UIMessage instance, object obj)
	{
		bool ret = false;
		// Only the "clearPlayer" sprite forwards to the handler, and only if one is set; anything
		// else returns false.
		switch(instance.name)
		{
			case "clearPlayer":
				if(buttonClearPlayerDelegate != null)
				{
					ret = buttonClearPlayerDelegate(instance, this);
				}
				break;
				
		}
		return ret;
	}
}
