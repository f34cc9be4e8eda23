/*
 * Runs the quest result screen as a phase machine under ModeQuestMenu. StartScene reads the
 * Result.Data passed in the menu parameter, copies the earned monsters and shows the player's old
 * status. UpdateScene then counts up gold and exp, may show a level-up panel, opens one treasure
 * box per earned monster, and waits for the title bar button. The screen then continues through a
 * friend request, a clear-bonus dialog, a server raid-event check, a possible boss animation and
 * dialog, and an optional review prompt, ending in menuExit. Many phases do nothing each frame and
 * are moved on by title-button taps, dialog callbacks, the packet callback or EndSubSceneNotify;
 * the single countValue is re-initialised before each animated step that reads it.
 */
using UnityEngine;
using ObneRix;

public class Result : ModeQuestMenu
{
	/// <summary>
	/// Declaration order matters: several steps advance with phase++ (fadeWait to countUpGold to
	/// countUpExp, initLevelup to levelup to initGetMonster, initGetMonster to getMonster), so
	/// inserting or reordering members changes those transitions.
	/// </summary>
	public enum Phase
	{
		fadeWait_e,
		countUpGold_e,
		countUpExp_e,
		initLevelup_e,
		levelup_e,
		initGetMonster_e,
		getMonster_e,
		getMonsterDisp_e,
		inputWait_e,
		checkMission_e,
		friendRequest_e,
		checkClearBonus_e,
		checkRaidEvent_e,
		appearanceFadeOut_e,
		raidBossAnimtion_e,
		afterAnimationFadein_e,
		raidDialog_e,
		review_e,
		toTitle_e,
		toTitleWait_e,
		show_dialog_e,
		exit_e,
	}

	/// <summary>
	/// Indices into the text label array; max_e is only the array size.
	/// </summary>
	protected enum Label
	{
		gold_e,
		exp_e,
		quest_e,
		max_e,
	}

	/// <summary>
	/// Input handed to StartScene as the menu parameter. getMonsNum must not exceed the length of
	/// getMonsList or GET_CARD_MAX, because cards and layout names are indexed up to it. A
	/// getPaidPoint of zero skips the clear-bonus dialog, and an isMaxFriend of 1 skips the friend
	/// request.
	/// </summary>
	public class Data
	{
		public UserData.Info			oldStatus;
		public UserData.Info			newStatus;
		public uint						getExp;
		public uint						getMoney;
		public int						getMonsNum;
		public uint						getPaidPoint;
		public uint						isMaxFriend;
		public UserMonsterData.Info[]	getMonsList;
		public QuestData.Info			quest;
		public MissionData.Info 		mission;
		public HelperData.Info			helper;
	}

	/// <summary>
	/// End result given to menuExit; transParam is only set by createRaidTransitionParam, otherwise
	/// it passes the field's initial value.
	/// </summary>
	public class TransitionResult : SceneBase.EndResult
	{
		public ObneRix.Event.EventTransitionParam	transParam;

		/// <summary> 遷移先(終了コード) </summary>
		public enum TransitionID
		{
			TRANSITION_STORY_QUEST		= END_CODE_TO_QUEST,		///< クエスト選択へ
			TRANSITION_SPECIAL_QUEST	= END_CODE_TO_RAID,			///< イベント(レイド)のクエストへ
			TRANSITION_FRIEND			= END_CODE_TO_MAIL_LIST,	///< フレンドのメール一覧へ
		}

		public TransitionResult( ObneRix.Event.EventTransitionParam param, int endCode ) : base( endCode )
		{
			transParam	= param;
		}
	}

	/// <summary>
	/// END_CODE_DEFAULT means no end code was chosen; getEndCode turns it into END_CODE_TO_QUEST.
	/// </summary>
	public const int END_CODE_DEFAULT						= -1;
	public const int END_CODE_TO_QUEST						= 0;
	public const int END_CODE_TO_RAID						= 1;
	public const int END_CODE_TO_MAIL_LIST					= 2;
	public const int END_CODE_TO_PVP						= 3;

	/// <summary>
	/// Sizes getCard; the two layout tables below also hold ten names each, so at most ten monsters
	/// can be shown.
	/// </summary>
	private const int GET_CARD_MAX							= 10;
	/// <summary>
	/// isReview is set when the counted-up level equals this value exactly.
	/// </summary>
	private const int REVIEW_RANK							= 100;

	private const float ICON_TO_SCALE						= 96;
	/// <summary>
	/// 96 * 0.7 = 67.2, so cards start at scale 67.2 / 96 = 0.7 and openBox grows them to 1.0.
	/// </summary>
	private const float ICON_FROM_SCALE						= ICON_TO_SCALE * 0.7f;

	protected GameObject			shineObj;

	protected GameObject			resultObj;

	protected UILabel				messageLabel;

	/// <summary>
	/// Stays END_CODE_DEFAULT unless a raid dialog or the boss encounter sub-scene sets another
	/// code.
	/// </summary>
	private int					resultEndCode				= END_CODE_DEFAULT;

	private GameObject			monsterObj;
	protected UILabel[]			text						= new UILabel[(int)Label.max_e];
	private MonsterFrame[]		getCard						= new MonsterFrame[GET_CARD_MAX];
	protected MonsterDisplay	monsterDisp;

	/// <summary>
	/// Copies of the earned monsters, one per treasure box and card, in display order.
	/// </summary>
	private UserMonsterData.Info[]	getCardInfo;

	protected int				getMoney					= 0;
	protected int				getExp						= 0;
	/// <summary>
	/// Exp needed to leave oldStatus.level; compared with oldStatus.exp, which counts exp inside
	/// the current level during the count-up.
	/// </summary>
	protected int				needExp						= 0;

	protected bool				isLevelUp					= false;
	/// <summary>
	/// Set by a tap anywhere on the result screen so openBox finishes boxes at once; cleared when a
	/// MonsterDisplay sub-scene ends.
	/// </summary>
	private bool				isSkipGetCard				= false;

	protected PacketBase	packet;

	protected ResultFriendRequest	friendRequestScene;

	protected ObneRix.Event.EventTransitionParam	transParam;

	protected ObneRix.Event.Raid.CheckRaidEventInfo	checkRaidEventInfo;

	protected HelperData.Info		tookHelper		= null;

	private Vector2	_listStartPos	= Vector2.zero;
	private Vector2	_nextItemOffset	= Vector2.zero;

	/// <summary>
	/// Sub-scene that DefaultCancel forwards to; cleared whenever any sub-scene ends.
	/// </summary>
	private SceneBase				cancalableScene;

	/// <summary>
	/// Shared by the gold count, exp count and box animation; each step calls init before use, so
	/// only one of them can run at a time.
	/// </summary>
	protected ObneRix.Event.EventUtility.CountValue	countValue			= new ObneRix.Event.EventUtility.CountValue();

	private int 				boxMax;
	private int					boxIndex;
	/// <summary>
	/// 0 means the current monster gets a MonsterDisplay once its box finishes, 2 means it is
	/// skipped; after a display it becomes 1, which matches no case in openBox and so falls through
	/// to the next box.
	/// </summary>
	private int					dispStep;

	private readonly Vector3	BoxScale		= new Vector3( 18.0f, 18.0f, 18.0f );
	protected readonly Vector3	BoxRot			=new Vector3( 344, 045.0f, 344.0f );

	protected GameObject		levelUpObj;
	protected ResultLevelUp		resultLvUp;

	protected bool				isReview		= false;
	protected UserData.Info		oldStatus		= null;
	protected UserData.Info		newStatus		= null;
	private	Data				resultData = null;
	/// <summary>
	/// Level at the start of the count-up, kept because oldStatus.level is raised while exp is
	/// counted.
	/// </summary>
	protected	uint			_oldLevel = 0;

	private TreasureBox[]		treasureBox;
	private EffectPlayer[]		shine;

	/// <summary>
	/// Column count from OrganizedListData, used with the list origin and offset to place cards and
	/// boxes.
	/// </summary>
	private int	_maxPerLine;

	protected Phase				phase = Phase.fadeWait_e;

	/// <summary>
	/// Only the name of each entry is read below, to name the created card and box objects by
	/// index.
	/// </summary>
	private class UIPartsItem
	{
		public	string		name;
		public	Vector3		pos;

		public UIPartsItem( string _name, Vector3 _pos )
		{
			name		= _name;
			pos			= _pos;
		}
	}

	private static UIPartsItem[] _monsterParts = new UIPartsItem[]
	{
		new UIPartsItem( "icon0", new Vector3( -240, -064, 0.25f ) ),
		new UIPartsItem( "icon1", new Vector3( -120, -064, 0.25f ) ),
		new UIPartsItem( "icon2", new Vector3(    0, -064, 0.25f ) ),
		new UIPartsItem( "icon3", new Vector3(  120, -064, 0.25f ) ),
		new UIPartsItem( "icon4", new Vector3(  240, -064, 0.25f ) ),
		new UIPartsItem( "icon5", new Vector3( -240, -176, 0.25f ) ),
		new UIPartsItem( "icon6", new Vector3( -120, -176, 0.25f ) ),
		new UIPartsItem( "icon7", new Vector3(    0, -176, 0.25f ) ),
		new UIPartsItem( "icon8", new Vector3(  120, -176, 0.25f ) ),
		new UIPartsItem( "icon9", new Vector3(  240, -176, 0.25f ) ),
	};

	private static UIPartsItem[] _boxParts = new UIPartsItem[]
	{
		new UIPartsItem( "box0", new Vector3( -240, -096, 0.25f ) ),
		new UIPartsItem( "box1", new Vector3( -120, -096, 0.25f ) ),
		new UIPartsItem( "box2", new Vector3(    0, -096, 0.25f ) ),
		new UIPartsItem( "box3", new Vector3(  120, -096, 0.25f ) ),
		new UIPartsItem( "box4", new Vector3(  240, -096, 0.25f ) ),
		new UIPartsItem( "box5", new Vector3( -240, -208, 0.25f ) ),
		new UIPartsItem( "box6", new Vector3( -120, -208, 0.25f ) ),
		new UIPartsItem( "box7", new Vector3(    0, -208, 0.25f ) ),
		new UIPartsItem( "box8", new Vector3(  120, -208, 0.25f ) ),
		new UIPartsItem( "box9", new Vector3(  240, -208, 0.25f ) ),
	};

	protected override void AwakeScene()
	{
		// Added at wake so the packet exists before CheckRaidEvent posts with it.
		packet		= gameObject.AddComponent<PacketBase>();
	}

	protected override void StartScene()
	{
		// StartScene expects the option to be a ModeQuest.SceneArgument whose menuParam is a
		// Result.Data; unlike getParamData, nothing here checks for null.
		ModeQuestMenu.Param param		= this.getIO<ModeQuestMenu.Param>();
		ModeQuest.SceneArgument	mqo	= param.option as ModeQuest.SceneArgument;

		// UI is built first because the quest label is filled further down and the count-up writes
		// to the gold and exp labels.
		createResultUI();

		initTitleBar("title_clear_reward", titleButtonDelegate, false);
		ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.right_e, MenuTitleBar.Kind.next_e);

		ModeQuestMenu.mainMenu.ButtonEnabled = false;
		ModeQuestMenu.userStatus.AvatarEnabled = false;

		// Badge shows SystemData.State._newHaveMonsterNum on the monster button.
		ModeQuestMenu.mainMenu.setBadgeNumber( MainMenu.Button.button_monster, SystemData.State._newHaveMonsterNum );

		resultData		= mqo.menuParam as Data;

		// Copies the earned list only; the card and box objects are built later by the
		// parameterless overload in the initGetMonster_e phase.
		initGetMonster(resultData);

		// Shows the old status in the status bar so the count-up starts from it.
		initResultData( resultData.oldStatus, resultData.newStatus, (int)resultData.getMoney, (int)resultData.getExp );

		tookHelper	= resultData.helper;

		// ミッション達成通知
		{
			string	missionName = resultData.mission.getNameFromQuestMission( resultData.quest.questId, resultData.mission.missionId );

			text[( int )Label.quest_e].text = missionName;

			// Fits the mission label to the screen width.
			ObneRix.Utility.AdjustTextWidth( text[( int )Label.quest_e], SceneBase._screen.ScreenSize.x );
		}
	}

	protected override void UpdateScene()
	{

		switch( phase )
		{
		case Phase.fadeWait_e:
			if ( sceneIsFadeEnd() )
			{
				// Starts counting from 0 to getMoney with a duration argument of 1.5.
				countValue.init(0, getMoney, 1.5f);

				phase++;
			}
			break;
			
		case Phase.countUpGold_e:				// GOLDを加算する演出
			// countUpGold reports the end state sampled before its last step, so the phase moves
			// on one frame after the final gold value has been written.
			if ( countUpGold() )
			{
				countValue.init(0, getExp, 1.5f);
				phase++;
			}
			break;
			
		case Phase.countUpExp_e:				// EXPを加算する演出
			if ( countUpExp() ) 
			{
				// After the count, the status bar is set to the server values, but only those
				// above zero.
				if ( newStatus != null )
				{
					if ( newStatus.money > 0 )
					{
						ModeQuestMenu.userStatus.Money = newStatus.money;
					}
					if ( newStatus.exp > 0 )
					{
						ModeQuestMenu.userStatus.Exp = newStatus.exp;
					}
				}
				// Without a level-up the panel is skipped and box opening starts directly.
				phase = isLevelUp ? Phase.initLevelup_e : Phase.initGetMonster_e;
			}
			break;
			
		case Phase.initLevelup_e :
			// Shows the right button so the player can dismiss the level-up panel.
			ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.right_e, true);
			
			initLevelup();
			phase++;
			break;
			
		// Waits; the right title button (or DefaultCancel) hides the panel and steps to
		// initGetMonster_e.
		case Phase.levelup_e:					// レベルアップの演出
			break;

		case Phase.initGetMonster_e:			// モンスター獲得演出用の初期化
			initGetMonster();
			phase++;
			break;

		case Phase.getMonster_e:				// モンスターの(画面下部での)獲得演出
			// openBox returns true after the last box, or at once when there are no monsters.
			if ( openBox() )
			{
				ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.right_e, true);
				phase = Phase.inputWait_e;
			}
			break;

		// Waits for the MonsterDisplay sub-scene; its end in EndSubSceneNotify returns to
		// getMonster_e.
		case Phase.getMonsterDisp_e:	// モンスターの獲得演出
			break;
			
		// Waits for the right button, which calls ToFriendRequest.
		case Phase.inputWait_e:					// 入力待ち
			break;
			
		case Phase.checkMission_e:				// ミッションの検査と通知
			break;
			
		// Ended by the friend request sub-scene closing, which EndSubSceneNotify handles in its
		// final else branch.
		case Phase.friendRequest_e:				// フレンドリクエストの処理
			break;
			
		case Phase.checkClearBonus_e:			// クリア選択ボーナスの獲得チェック
			// With no paid points this goes straight to CheckRaidEvent, which sets
			// checkRaidEvent_e; otherwise the bonus dialog's callback calls it after resuming the
			// scene.
			checkClearBonus();
			break;

		// Waits for CheckRaidEventDelegate.
		case Phase.checkRaidEvent_e:			// イベントチェック
			break;

		case Phase.appearanceFadeOut_e:			// イベントボス出現後のフェードアウト
			if( sceneIsBlackFadeEnd() )
			{
				startBossAppearance( checkRaidEventInfo );
				phase = Phase.raidBossAnimtion_e;
			}
			break;

		// Waits for the RaidbossEncounter sub-scene to end; EndSubSceneNotify then restores the
		// menus and sets afterAnimationFadein_e.
		case Phase.raidBossAnimtion_e:			// イベントボスの出現アニメーション
			break;

		case Phase.afterAnimationFadein_e:		// ボス出現アニメーションのフェードイン
			if( sceneIsBlackFadeEnd() )
			{
				bool showDialog = false;
				// The dialog is shown only for boss-type events that have a boss list, naming the
				// first boss; every other case exits.
				if( ObneRix.Event.EventCommon.isEventType_Boss( checkRaidEventInfo.eventType ) )
				{
					if( checkRaidEventInfo.raidBossList != null )
					{
						showDialog = true;

						string[] bossNameArray = { checkRaidEventInfo.raidBossList[ 0 ].BossName };

						sceneDialogBox( "bossCommingWithBossName", RaidDialogDelegate, null, bossNameArray );

						phase = Phase.raidDialog_e;
					}
				}

				if( !showDialog )
				{
					phase = Phase.exit_e;
				}
			}
			break;

		case Phase.raidDialog_e:				// ボスの出現ダイアログ
			break;

		case Phase.review_e:					// レビュー依頼
			break;

		case Phase.toTitle_e:
			// Fades out over 1 and switches to the Boot scene once the fade ends.
			sceneSetFadeOut(1f);
			phase = Phase.toTitleWait_e;
			break;

		case Phase.toTitleWait_e:
			if ( sceneIsFadeEnd() )
			{
				sceneChange("Boot", false);
			}
			break;

		case Phase.exit_e:
			// The review prompt is shown at most once: isReview is cleared here, so when
			// ReviewDialogDelegate sets exit_e again, the next pass takes the exit branch.
			if ( isReview)
			{
				phase = Phase.review_e;

				DialogBase dlg = sceneDialogBox("RequestForReview", ReviewDialogDelegate, null, new string[]{ string.Empty });
				if ( null != dlg )
				{
					dlg.SetCancelIndex( -1 );
				}
				isReview = false;
			}
			else
			{
				NetworkErrorHandler.isBattle = false;
				// Leaves with getEndCode, which is END_CODE_TO_QUEST unless a raid path chose
				// another code.
				menuExit(new TransitionResult(transParam, getEndCode()));
			}
			break;
		}
	}

	/// <summary>
	/// Destroys the shine effects, their container and the treasure boxes, clearing each slot so a
	/// second call finds nothing left.
	/// </summary>
	protected override void DestroyScene()
	{
		if ( shine != null )
		{
			for (int i = 0; i < shine.Length; ++i)
			{
				if ( shine[i] == null )
				{
					continue;
				}
				
				Destroy( shine[i].gameObject );
				shine[i] = null;
			}
			
			shine = null;
		}
		
		if ( shineObj != null )
		{
			Destroy( shineObj );
		}
		
		if ( treasureBox != null )
		{
			for (int i = 0; i < treasureBox.Length; ++i)
			{
				if ( treasureBox[i] == null )
				{
					continue;
				}
				
				Destroy( treasureBox[i].gameObject );
				treasureBox[i] = null;
			}
			
			treasureBox = null;
		}
	}

	protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result)
	{
		// Dispatches on the type of the sub-scene that ended; any type not listed falls to the
		// last branch and goes on to the clear-bonus check.
		cancalableScene		= null;
		System.Type t		= endScene.GetType();
		int endCode			= result.EndCode;
		
		Debug.Log("Result::EndSubSceneNotify");
		if (t == typeof(MonsterDisplay))
		{
			// Back from a MonsterDisplay: hides the title buttons, shows the result UI again,
			// resumes the paused shines and allows taps again; openBox then continues with
			// dispStep 1.
			ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.left_e, false);
			ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.right_e, false);
			VersionUtility.SetActive(resultObj, true);
			ResumeShine();
			ModeQuestMenu.mainMenu.ButtonEnabled = false;
			isSkipGetCard = false;
			enabledEvent( resultObj, true );
			phase = Phase.getMonster_e;
		}
		else if (t == typeof(NetworkErrorHandler))
		{
			// An error handler ending with -1 exits; any other code leaves the phase unchanged.
			if ( endCode == -1 )
			{
				phase = Phase.exit_e;
			}
		}
		else if (t == typeof(Login))
		{	// ログインなんてしてたらクエストを正常に始められない
			menuExit(new SceneBase.EndResult(END_CODE_TO_QUEST));
		}
		else if ( t == typeof(RaidbossEncounter) )
		{
			// Undoes the hiding done in startBossAppearance before fading back in.
			ModeQuestMenu.userStatus.Hide	= false;
			ModeQuestMenu.titleBar.Hide		= false;
			ModeQuestMenu.ticker.Hide		= false;
			ModeQuestMenu.mainMenu.Hide		= false;

			setBlackFadeIn( 0.5f );

			SoundManager.PlayBGM( SoundManager.BGMID.ModeQuest_e, true );

			phase = Phase.afterAnimationFadein_e;

			// A boss encounter ending with a code other than -1 sets the code this screen exits
			// with.
			if ( endCode != -1 )
			{
				setEndCode(endCode);
			}
		}
		else
		{
			phase = Phase.checkClearBonus_e;
		}
	}
	
	/// <summary>
	/// アプリ特有のタップ時処理
	/// </summary>
	protected virtual bool titleButtonDelegate(MenuTitleBar.Button buttonSide)
	{
		// Returns true when the tap was handled in the current phase; taps in other phases are
		// ignored.
		bool	ret	= false;

		if (buttonSide == MenuTitleBar.Button.right_e)
		{
			switch (phase)
			{
			case Phase.levelup_e:
				GUIManager.SetWidgetEnabled<UIWidget>(resultLvUp.gameObject, false);
				ret		= true;
				// From levelup_e this steps to initGetMonster_e.
				phase++;
				break;
				
			case Phase.inputWait_e:
				ToFriendRequest();
				ret		= true;
				break;

			case Phase.getMonsterDisp_e:
                ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.left_e, false);
				// With a display open, only Exit is called; the phase change comes later from
				// EndSubSceneNotify.
				if( monsterDisp != null )
				{
					monsterDisp.Exit();
					monsterDisp		= null;
				}
				else
				{
					phase		= Phase.getMonster_e;
				}
				ret		= true;
				break;
			}
		}
		else if (buttonSide == MenuTitleBar.Button.left_e)
		{
			switch (phase)
			{
			case Phase.friendRequest_e:
				// In the friend request, the left (back) button closes its friend monster info.
				friendRequestScene.closeFriendMonsterInfo();
				ret		= true;
				break;
			}
		}
			
		return ret;
	}

	protected int getEndCode()
	{
		// Example: a raid dialog sets 1, so 1 is returned; if nothing set a code, -1 becomes 0.
		return resultEndCode == END_CODE_DEFAULT ? END_CODE_TO_QUEST : resultEndCode;
	}

	protected void setEndCode(int endCode)
	{
		resultEndCode = endCode;
	}

	/// <summary>
	/// Null-safe read of the menu parameter; returns null if the parameter or option is missing or
	/// menuParam is not a T.
	/// </summary>
	protected T getParamData<T>() where T : class
	{
		ModeQuestMenu.Param param =  this.getIO<ModeQuestMenu.Param>();
		ModeQuest.SceneArgument mqo = param == null ? null : param.option as ModeQuest.SceneArgument;
		T tparam = mqo == null ? null : mqo.menuParam as T;
		return tparam;
	}

	protected void setMonsterNodeVisible(bool isvisible)
	{
		if (null != monsterObj)
		{
			VersionUtility.SetActive(monsterObj, isvisible);
		}
	}

	private void initGetMonster(Result.Data param)
	{
		// Copies the first getMonsNum entries and initialises each; getMonsList must hold at least
		// that many.
		getCardInfo = new UserMonsterData.Info[param.getMonsNum];

		UserMonsterData.Info[] monsList = param.getMonsList;
		for (int i=0; i<param.getMonsNum; ++i)
		{
			getCardInfo[i] = monsList[ i ];
			UserMonsterData.InitMonsterInfo( getCardInfo[i] );
		}
	}

	protected void initResultData(UserData.Info oldStat, UserData.Info newStat, int money, int exp)
	{
		// Null statuses become empty Info objects, so later code can read oldStatus and newStatus
		// without null checks.
		oldStatus			= oldStat ?? new UserData.Info();
		newStatus			= newStat ?? new UserData.Info(); 
		ModeQuestMenu.userStatus.Money	= oldStatus.money;
		ModeQuestMenu.userStatus.Level	= oldStatus.level;
		ModeQuestMenu.userStatus.setExp(oldStatus.level, oldStatus.exp);

		getMoney		= money;
		getExp			= exp;

		_oldLevel		= oldStatus.level;

		// 次のレベルアップまで必要な経験値
		needExp			= (int)UserData.CalcNextLevelExp(oldStatus.level);
	}

	protected virtual void createResultUI()
	{
		// The prefab must contain LevelUp and Monster children; they are used without null checks,
		// while Label_message and OrganizedListData are optional.
		resultObj		= loadUI("Quest/QuestResult");
		Transform childBase = resultObj.transform;

		text[(int)Label.gold_e]	= this.findComponent<UILabel>(childBase, "GoldV");
		text[(int)Label.exp_e]	= this.findComponent<UILabel>(childBase, "ExpV");
		text[(int)Label.quest_e] = this.findComponent<UILabel>(childBase, "Quest");

		Transform child = childBase.Find("Label_message");
		if (null != child)
		{
			messageLabel = child.GetComponent<UILabel>();
		}	

		child			= childBase.Find("LevelUp");
		levelUpObj		= child.gameObject;
		resultLvUp		= levelUpObj.AddComponent<ResultLevelUp>();
		GUIManager.SetWidgetEnabled<UIWidget>(levelUpObj, false);

		child			= childBase.Find("Monster");
		monsterObj		= child.gameObject;
		setMonsterNodeVisible(false);

		OrganizedListData organizedList = null;
		organizedList = childBase.GetComponent<OrganizedListData>();
		if( organizedList != null )
		{
			_listStartPos	= organizedList.ListStartPos;
			_nextItemOffset	= organizedList.NextItemOffset;
			_maxPerLine		= organizedList.maxPerLine;
		}

		shineObj	= SceneBase._guiMng.CreateObject("shineObj", SceneBase._uiSysRoot);

		Bounds bounds =  ModeQuestMenu.commonView.GameAreaBounds;
		
		// A collider sized to the game area makes a tap anywhere on the result screen call
		// screenClickDelegate; taps stay off until boxes start opening.
		BoxCollider collider = resultObj.AddComponent<BoxCollider>();
		collider.center		= bounds.center;
		collider.size		= bounds.size;
		
		this.createButtonMessage<BoxCollider>(resultObj);
		setEventHandler(resultObj, UIMessage.Event.OnClick, screenClickDelegate);

		enabledEvent( resultObj, false );
	}

	private bool screenClickDelegate(UIMessage instance, object param)
	{
		// One tap skips box animations and turns tapping off until a MonsterDisplay closes, so
		// further taps do nothing in the meantime.
		isSkipGetCard	= true;
		enabledEvent( resultObj, false );
		return false;
	}

	private void checkClearBonus()
	{
		// With no paid points the dialog is skipped and the raid check starts at once.
		if( resultData.getPaidPoint == 0 )
		{
			CheckRaidEvent();
			return;
		}

		DialogBase	dialog	= sceneDialogBox("QuestClearBonusAtResult",
		delegate(DialogBoxBase dlg, string key, int buttonIdx)
		{
			// Resumes the scene paused below and then starts the raid check, whichever button was
			// pressed.
			sceneResume();
		
			CheckRaidEvent();
		}, null,
		new string[]{ string.Empty } );

		// ポップアップ用演出の描画切り替え
		Transform topNode		= dialog.transform.Find( "DialogPanel/BonusClear" );

		// クエスト名
		Transform child		= topNode.Find( "QuestName" );
		UILabel messageLabel = null;
		if( child != null )
		{
			messageLabel			= child.GetComponent<UILabel>();
			string	missionName		= resultData.mission.getNameFromQuestMission( resultData.quest.questId, resultData.mission.missionId );
			// Fills the bonus dialog with the quest name and mission name, then the paid point
			// count.
			messageLabel.text		= string.Format( TxtLib.getStringWithEnumWithKey( TxtLib.Lib.ResultMenuLib, "messageWithQuestName" ), resultData.quest.Name, missionName );
		}

		// クリエの数
		child				= topNode.Find( "Bonus" );
		if( child != null )
		{
			messageLabel		= child.GetComponent<UILabel>();
			messageLabel.text	= string.Format( TxtLib.getStringWithEnumWithKey( TxtLib.Lib.ResultMenuLib, "messageWithCrystalMino" ), resultData.getPaidPoint );
		}

		// Pauses the scene while the bonus dialog is open; the dialog callback resumes it.
		scenePause();
	}

	/// <summary>
	/// Gold加算の更新処理
	/// </summary>
	protected virtual bool countUpGold()
	{
		// Sampled before the step, so the caller sees the end one call after the last value is
		// shown.
		bool ret = countValue.isEnd();
		ObneRix.Event.EventUtility.CountValueCount(ref countValue, Time.deltaTime);
		int i = countValue.value;
		text[(int)Label.gold_e].text = i.ToString();
		// The status bar shows old gold plus the counted part, ending at old plus earned.
		ModeQuestMenu.userStatus.Money = (uint)(oldStatus.money + i);
		return ret;
	}
	
	/// <summary>
	/// Exp加算の更新処理
	/// </summary>
	protected virtual bool countUpExp()
	{
		// The server's new level caps how far the count-up may raise the level.
		uint newStatusLevel	= (newStatus == null) ? 0 : newStatus.level;

		ObneRix.Event.EventUtility.CountValueCount(ref countValue, Time.deltaTime);
		int currentExp = countValue.value;
		text[(int)Label.exp_e].text = currentExp.ToString();
		// レベルアップを加味した上での現在のEXP
		oldStatus.exp += (uint)countValue.deltaValue;

		if ( oldStatus.exp >= needExp )
		{	// レベルアップ判定
			ModeQuestMenu.userStatus.setExp(oldStatus.level, (uint)needExp);
			if ( oldStatus.level < newStatusLevel )
			{	// サーバー上でもレベルアップしているっぽい感じするなら
				oldStatus.level++;
				oldStatus.exp -= (uint)needExp;
				needExp = (int)UserData.CalcNextLevelExp(oldStatus.level);
				isLevelUp = true;
			}
			
			// Checked only when a threshold is reached, so the prompt is set when the counted
			// level equals REVIEW_RANK at that moment.
			if (oldStatus.level == REVIEW_RANK)
			{
				isReview = true;
			}
		}
		else
		{
			ModeQuestMenu.userStatus.setExp(oldStatus.level, oldStatus.exp);
		}

		ModeQuestMenu.userStatus.Level = oldStatus.level;
		// Unlike countUpGold, this samples the end after stepping.
		return countValue.isEnd();
	}

	private void endTreasure(int index)
	{
		// Out-of-range indices are ignored; otherwise the box is forced to finish, its shine
		// hidden, and the card shown at full scale without the frame effect.
		if ( index < 0 || boxMax <= index )
		{
			return;
		}

		if ( null != treasureBox[index] )
		{
			treasureBox[index].ForceEnd();
		}
		
		if ( null != shine[index] ) 
		{
			VersionUtility.SetActive(shine[index].gameObject, false);
		}
		
		if ( null != getCard[index] )
		{
			getCard[index].FrameEffect.enabled	= false;
			getCard[index].transform.localScale	= Vector3.one;
		}
	}

	/// <summary>
	/// Driven every frame in getMonster_e, one box at a time. The current box was started with
	/// WhiteOut; once its progress passes 0.5 a shine is added. After the box stops, countValue (0
	/// to 255) fades the frame effect and scales the card from 0.7 to 1.0. At the end of the count,
	/// the monster may be shown in a MonsterDisplay, then the next box starts. Returns true after
	/// the last box.
	/// </summary>
	protected virtual bool openBox()
	{
		float scale = 1.0f;

		if ( boxMax == 0 )
		{
			return true;
		}

		if ( isSkipGetCard )
		{
			// Ends the count and the box at once, so the end-of-count branch runs in this same
			// call.
			countValue.End();
			endTreasure( boxIndex );
		}

		for (int i=0; i<treasureBox.Length; ++i)
		{
			// Every box is updated, so boxes already opened keep animating.
			treasureBox[i].UpdateBox();
		}

		if ( 0.5f < treasureBox[boxIndex].progress && shine[boxIndex] == null && !isSkipGetCard && !treasureBox[boxIndex].IsStop())
		{
			CreateShine( boxIndex, getCard[boxIndex].transform.localPosition + new Vector3(0f, 0f, -15.25f) ); 
		}

		if (treasureBox[boxIndex].IsStop())
		{
			ObneRix.Event.EventUtility.CountValueCount(ref countValue, Time.deltaTime);

			if ( getCard[boxIndex].FrameEffect )
			{
				getCard[boxIndex].FrameEffect.alpha		= 1.0f - countValue.progress;
			}
						
			scale	= Mathf.Lerp( ICON_FROM_SCALE / 96, 1.0f, countValue.progress );

			getCard[boxIndex].transform.localScale	= new Vector3(scale, scale, 1);
		}

		if (countValue.isEnd())
		{
			if ( getCard[boxIndex].FrameEffect )
			{
				getCard[boxIndex].FrameEffect.enabled	= false;
			}

			// dispStep 0 opens a MonsterDisplay and returns; when it closes, this branch runs
			// again with dispStep 1, matches no case and goes on to the next box.
			switch ( dispStep )
			{
				case 0 :
					VersionUtility.SetActive(resultObj, false);
					PauseNotVisible();
					ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.right_e, true);
					monsterDisp		= this.entrySubScene<MonsterDisplay>( new MonsterDisplay.Param( getCardInfo[boxIndex], true, 0, null, 0, true, 0 ) );
					ModeQuestMenu.userStatus.AvatarEnabled = false;
					phase		= Phase.getMonsterDisp_e;
					// Records the monster as shown; CheckResultDisp is then used to choose
					// dispStep for later boxes.
					MonsterLibraryDiscoveryFlagLocal.SetResultDisp( getCardInfo[boxIndex].monsterId );
					dispStep++;
					return false;
					
				case 2 :
					break;
			}

			boxIndex++;

			if ( boxIndex == boxMax )
			{
				return true;
			}
			
			// Example: with three monsters, when box 0 ends, boxIndex becomes 1 and
			// CheckResultDisp for monster 1 decides between dispStep 0 and 2.
			if( getCardInfo[boxIndex] != null && MonsterLibraryDiscoveryFlagLocal.CheckResultDisp( getCardInfo[boxIndex].monsterId ) )
			{
				dispStep = 0;
			}
			else
			{
				dispStep = 2;
			}

			countValue.init(0, 255, 0.5f);

			treasureBox[boxIndex].WhiteOut();
		}

		return false;
	}

	protected virtual void initLevelup()
	{
		GUIManager.SetWidgetEnabled<UIWidget>(levelUpObj, true);
		// Passes the starting level kept in _oldLevel, since oldStatus.level has already been
		// raised by the count-up.
		resultLvUp.setUserStatus(oldStatus, newStatus, _oldLevel );

		SoundManager.PlayJingle(SoundManager.JingleID.lv_up_e, true );
	}

	/// <summary>
	/// Builds one card and one treasure box per earned monster, then starts the first box. Example
	/// of the grid: with _maxPerLine 5, index 7 goes to column 2, row 1, and its box sits 32 units
	/// lower than the card.
	/// </summary>
	protected virtual void initGetMonster()
	{
		boxMax	= getCardInfo.Length;
		treasureBox = new TreasureBox[boxMax];

		for(int i=0; i<getCardInfo.Length; ++i)
		{
			MonsterData.Info info = getCardInfo[i].mstData;
			getCard[i]			= SceneBase._guiMng.CreateMonsterFrame<MonsterFrame>(monsterObj.transform);
			getCard[i].name		= _monsterParts[i].name;

			Vector3 pos	= new Vector3();

			pos.x		= (i % _maxPerLine) * _nextItemOffset.x + _listStartPos.x;
			pos.y		= (i / _maxPerLine) * _nextItemOffset.y + _listStartPos.y;
			pos.z		= 0.25f;

			getCard[i].transform.localPosition = pos;
			getCard[i].MonsterInfo				= info;

			// Cards start at 0.7 scale; openBox grows each one to 1.0 when its box stops.
			getCard[i].transform.localScale		= Vector3.one * ( ICON_FROM_SCALE / ICON_TO_SCALE );

			TweenAlpha tweenAlpha				= getCard[i].FrameEffect.GetComponent<TweenAlpha>();
			if ( tweenAlpha != null )
			{
				tweenAlpha.enabled				= false;
			}

			getCard[i].FrameEffect.enabled		= true;
			getCard[i].FrameEffect.alpha		= 1.0f;
			getCard[i].ActiveButton				= false;
			
			if ( null != getCard[i].GetComponent<Collider>() )
			{
				getCard[i].GetComponent<Collider>().enabled	= false;
			}
			
			if ( boxMax != 0 )
			{
				pos.y -= 32.0f;
				CreateTreasureBox(i, info.rare, pos);
			}
		}
		
		// With no monsters no box is started and taps stay off; openBox then returns true at once.
		if ( boxMax != 0 )
		{
			boxIndex = 0;
			if( getCardInfo[0] != null && MonsterLibraryDiscoveryFlagLocal.CheckResultDisp( getCardInfo[0].monsterId ) )
			{
				dispStep = 0;
			}
			else
			{
				dispStep = 2;
			}
			countValue.init(0, 255, 0.5f);
			// Shine slots are filled lazily by CreateShine, one per box.
			shine		= new EffectPlayer[boxMax];
			treasureBox[boxIndex].WhiteOut();
			enabledEvent( resultObj, true );
		}
		setMonsterNodeVisible(true);

		ModeQuestMenu.ticker.setMessage("getDAZEEE");

		SoundManager.PlayJingle(SoundManager.JingleID.get_monster_e, true );
	}

	protected virtual void CheckRaidEvent()
	{
		// Enters server access; CheckRaidEventDelegate leaves it when the reply arrives, and the
		// phase waits in checkRaidEvent_e until then.
		sceneEnterServerAccess();

		Debug.Log("]]] CheckRaidEvent [[[");
		
		packet.Delegate		= CheckRaidEventDelegate;
				
		//パケット
		packet.InitPacket();
		packet.post("CheckRaidEvent");

		phase = Phase.checkRaidEvent_e;
	}

	protected virtual void CheckRaidEventDelegate(PacketBase.Result resultCode, string result_data)
	{
		sceneExitServerAccess();

		// Only a success with a non-zero encount leads to the boss animation; the other results
		// handled here clear the flag and exit, except network and unknown errors, which may ask
		// the player, and unlisted results, which open the error handler.
		switch( resultCode )
		{
		case PacketBase.Result.check_interval_e:
			{// 1on1イベントそもそも開催中ではない
				Debug.Log("boss_encount CheckRaidEvent");
				SystemData.State._notCallCheckRaidEvent = false;
				phase = Phase.exit_e;
			}
			break;
		case PacketBase.Result.success_e :	checkRaidEventInfo = packet.Server.JsonDecode<ObneRix.Event.Raid.CheckRaidEventInfo>(result_data);
				SystemData.State._notCallCheckRaidEvent = false;
				if( checkRaidEventInfo.encount != 0 )
				{
					setBlackFadeOut( 0.5f );

					phase = Phase.appearanceFadeOut_e;
				}
				else
				{
					phase = Phase.exit_e;
				}
			break;
		case PacketBase.Result.boss_encount_e:
			{// 1on1死亡後に復帰
				Debug.Log("boss_encount CheckRaidEvent");
				SystemData.State._notCallCheckRaidEvent = false;
				phase = Phase.exit_e;
			}
			break;
		case PacketBase.Result.no_event_e:
		case PacketBase.Result.event_not_found_e:
			{// 1on1イベント存在しない
				Debug.Log("no_event CheckRaidEvent");
				SystemData.State._notCallCheckRaidEvent = false;
				phase = Phase.exit_e;
			}
			break;
		case PacketBase.Result.network_error_e:
		case PacketBase.Result.unknown_error_e:
			{
				// When this check with 600 passes, the error is ignored and the screen exits.
				// Otherwise the player chooses: button 0 retries through NetworkErrorHandler; any
				// other button updates the ignore timer and exits.
				if( ObneRix.Event.EventErrorTimer.checkValidIgnoreErrorTime( 600 ) )
				{
					SystemData.State._notCallCheckRaidEvent = false;
					phase = Phase.exit_e;
				}
				else
				{
					DialogBase dialog = sceneDialogBox( "confirmContinueEventError",
					(dlg, key, buttonIdx) =>
					{
						sceneResume();
						
						if( buttonIdx == 0 )
						{
							this.entrySubScene<NetworkErrorHandler>(packet);
						}
						else
						{
							ObneRix.Event.EventErrorTimer.updateValidIgnoreErrorTime();
							SystemData.State._notCallCheckRaidEvent = false;
							phase = Phase.exit_e;
						}
					}, null, new string[0] );
				}
			}
		break;
		default:
			// The error handler's end comes back through EndSubSceneNotify, where an end code of
			// -1 exits.
			this.entrySubScene<NetworkErrorHandler>(packet);
			break;
		}
	}

	private void InitFriendRequest()
	{
		// Hides the result labels, underlines, cards and level-up panel before the friend request
		// sub-scene opens.
		this.findComponent<UILabel>(resultObj.transform, "Quest").enabled = false;
		this.findComponent<UILabel>(resultObj.transform, "Exp").enabled = false;
		this.findComponent<UILabel>(resultObj.transform, "Gold").enabled = false;
		this.findComponent<UISprite>(resultObj.transform, "Exp_underline").enabled = false;
		this.findComponent<UISprite>(resultObj.transform, "Gold_underline").enabled = false;
		foreach (UILabel l in text)
		{
			if (null != l)
				l.enabled = false;
		}

		setMonsterNodeVisible(false);
		GUIManager.SetWidgetEnabled<UIWidget>(levelUpObj, false);
		if (null != messageLabel)
		{
			NGUITools.SetActive(messageLabel.gameObject, false);
		}

        ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.left_e, false);
        ModeQuestMenu.titleBar.SetButtonVisible(MenuTitleBar.Button.right_e, false);
		// The left button is relabelled as back; in friendRequest_e it closes the friend monster
		// info.
		ModeQuestMenu.titleBar.SetButtonString(MenuTitleBar.Button.left_e, MenuTitleBar.Kind.back_e);

		EntryResultFriendRequestScene ();
	}

	protected virtual void EntryResultFriendRequestScene()
	{
		friendRequestScene	= this.entrySubScene< ResultFriendRequest >( new ResultFriendRequest.Param( this.getIO<ModeQuestMenu.Param>(), tookHelper ) );
	}

	protected virtual void ToFriendRequest()
	{
		phase = Phase.friendRequest_e;
		UserData.Info status	= isLevelUp ? newStatus : oldStatus;
		if( status == null )
		{
			status	= oldStatus;
		}

		// A full friend list skips the request and goes on to the clear bonus.
		if( resultData.isMaxFriend == 1 )
		{
			phase = Phase.checkClearBonus_e;
		}
		else if( tookHelper != null && tookHelper.type != 1 )// tookHelper.type 1はククリポイント助ける
		{
			InitFriendRequest ();

			phase = Phase.friendRequest_e;
		}
		else
		{
			phase = Phase.checkClearBonus_e;
		}
	}

	protected virtual void RaidDialogDelegate(DialogBoxBase instance, string key, int idx)
	{
		// Only button index 1 with a boss list sends the player to the raid; every button then
		// exits.
		if ( idx == 1 )
		{
			// メンバー戦闘に飛ぶ場合はクエストを終了させる
			if( checkRaidEventInfo.raidBossList != null )
			{
				createRaidTransitionParam( checkRaidEventInfo.raidBossList[ 0 ] );
				setEndCode( END_CODE_TO_RAID );
			}
		}

		phase = Phase.exit_e;
	}

	protected void createRaidTransitionParam( ObneRix.Event.Raid.RaidBossInfo bossInfo )
	{
		ObneRix.Event.Raid.TransitionParam rankingTransParam = new ObneRix.Event.Raid.TransitionParam();		
		// Exiting with END_CODE_TO_RAID carries this parameter, which names the boss and the
		// BackToEventTop_e menu.
		rankingTransParam.menuId			= ObneRix.Event.EventTransitionParam.MenuId.BackToEventTop_e;
		rankingTransParam.raidBossInfo		= bossInfo;

		transParam = rankingTransParam;
	}

	protected virtual void ReviewDialogDelegate(DialogBoxBase instance, string key, int idx)
	{
		// Both branches exit; button index 2 also opens the app store first.
		if ( idx != 2)
		{
			phase = Phase.exit_e;
		}
		else
		{
			PluginInterface.LaunchAppStore("YOUR_APP_STORE_ID");
			phase = Phase.exit_e;
		}
	}

	/// <summary>
	/// Creates at most one shine per box, placed just in front of the card.
	/// </summary>
	private void CreateShine(int index, Vector3 pos)
	{
		if (shine[ index ] != null )
		{
			return;
		}

		shine[ index ] = SceneBase._resMng.CreateObject( "test_Effects/Cmn/Prefabs/Particle/", "eff_rs01_001_01" ).GetComponent<EffectPlayer>();
		shine[ index ].Init();
		sceneAddObject( shineObj, shine[ index ].gameObject );
		sceneSetLayer( shine[ index ].gameObject, 8 );

		shine[ index ].transform.localPosition = getCard[ index ].transform.localPosition + new Vector3(0f, 0f, -10.25f);
	}

	private void CreateTreasureBox(int index, int rare, Vector3 pos)
	{
		// The prefab is picked by rarity, so info.rare must be a valid index into
		// Resource.TreasureBox.TABLE.
		GameObject obj				= SceneBase._resMng.CreateObject( "Prefabs/Object/SenrihinBox/", Resource.TreasureBox.TABLE[rare] );
		treasureBox[index]			= obj.GetComponent<TreasureBox>();
		treasureBox[index].name		= _boxParts[index].name;
		treasureBox[index].Init();
		sceneAddObject( monsterObj, treasureBox[index].gameObject );
		sceneSetLayer( treasureBox[index].gameObject, 8 );

		treasureBox[index].LocalPos = pos;
		treasureBox[index].Angle  = Quaternion.Euler( BoxRot );
		treasureBox[index].Scale = BoxScale;
	}

	/// <summary>
	/// Pauses the existing shines while the MonsterDisplay hides the result UI; ResumeShine undoes
	/// this when it closes.
	/// </summary>
	protected virtual void PauseNotVisible()
	{
		for (int i = 0; i < shine.Length; ++i)
		{
			if ( shine[i] == null )
			{
				continue;
			}
			
			shine[i].PauseNotVisible();
		}
	}

	protected virtual void ResumeShine()
	{
		for (int i = 0; i < shine.Length; ++i)
		{
			if ( shine[i] == null )
			{
				continue;
			}
			
			shine[i].Resume();
		}
	}

	protected string getDifficurityKey(int dif)
	{
		// Returns the localized name for difficulty 1 to 4 and an empty string for any other
		// value.
		string		ret = string.Empty;
		int			difTxt		= 1300;
        switch (dif)
        {
        case 1:
			ret		= LocalizedData.GetText( difTxt, LocalizedData.COMMON_KEY_DIFFICURITY_EASY );
            break;

        case 2:
			ret		= LocalizedData.GetText( difTxt, LocalizedData.COMMON_KEY_DIFFICURITY_NORMAL );
            break;

        case 3:
			ret		= LocalizedData.GetText( difTxt, LocalizedData.COMMON_KEY_DIFFICURITY_HARD );
            break;

        case 4:
			ret		= LocalizedData.GetText( difTxt, LocalizedData.COMMON_KEY_DIFFICURITY_EXPERT );
            break;
        }

		return ret;
	}

	/// <summary>
	/// Opens the boss encounter sub-scene, which DefaultCancel can forward to, and hides the menus
	/// and result UI; EndSubSceneNotify shows them again when it ends.
	/// </summary>
	protected void startBossAppearance(ObneRix.Event.Raid.CheckRaidEventInfo checkRaidEventInfo)
	{
		cancalableScene = this.entrySubScene<RaidbossEncounter>(new RaidbossEncounter.Param(checkRaidEventInfo, _uiTrs));
		
		ModeQuestMenu.userStatus.Hide = true;
		ModeQuestMenu.titleBar.Hide = true;
		ModeQuestMenu.ticker.Hide = true;
		ModeQuestMenu.mainMenu.Hide = true;

        ModeQuestMenu.titleBar.SetButtonVisible( false, false );
		
		VersionUtility.SetActive(resultObj, false);
	}

	/// <summary>
	/// Forwards cancel to an open cancelable sub-scene; in the three waiting phases listed it acts
	/// like a right button tap. Always returns true.
	/// </summary>
	public override bool DefaultCancel()
	{
		if ( null != cancalableScene )
		{
			cancalableScene.DefaultCancel();
		}

		switch ( phase )
		{
		case Phase.levelup_e :
		case Phase.getMonsterDisp_e :
		case Phase.inputWait_e :
			titleButtonDelegate( MenuTitleBar.Button.right_e );
			break;
		}

		return true;
	}
}
