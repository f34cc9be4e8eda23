/*
 * Shows one selected raid boss and runs the steps from viewing it to starting a battle against it.
 * eventStartScene builds a boss model subscene and one of two windows. If the boss can still be
 * selected, it is a pre-battle window whose buttons call ReadyToBattleStart; otherwise it is a
 * result window. When event stamina falls short, ReadyToBattleStart opens a paused RecoveryGuts
 * subscene, and EndSubSceneNotify acts on its end code. The phase field drives eventUpdateScene:
 * startBattle_e polls the guts fade and a one-second wait, then exit_e tears down the display and
 * returns endCode and useGuts through RaidBossReturn.
 */
using System;
using UnityEngine;
using ObneRix;
using ObneRix.Event;
using static ObneRix.Event.Raid;
	
	
namespace ObneRix.Event {
	public class RaidBossDetail : EventBase {

		/// <summary>
		/// Result handed back on exit: the int code is an EndCode value and useGuts is the guts
		/// amount chosen for the battle.
		/// </summary>
		public new class RaidBossReturn : SceneBase.EndResult {
			public	uint	useGuts	 = 0;

			public RaidBossReturn(int code, uint guts) : base(code) {
				useGuts	= guts;
			}
		};

		/// <summary>
		/// Input read through getIO at scene start; selectedBoss must be non-null, because
		/// transitionRaidBossInformation reads its monsterId straight away.
		/// </summary>
		public class RaidBossParam {
			public	RaidBossInfo	selectedBoss	= null;
		}

		/// <summary>
		/// Passed as an int in RaidBossReturn, so the literals 2 and 3 in EndSubSceneNotify are
		/// toBuyMino_e and toUpdateUserData_e.
		/// </summary>
		public enum EndCode {
			back_e			= 0,
			startBattle_e,
			toBuyMino_e,
			toUpdateUserData_e,
		};

		/// <summary>
		/// Only startBattle_e and exit_e do work per frame; the two display phases just wait for
		/// button or subscene events.
		/// </summary>
		private enum Phase {
			dispBossInformation_e	= 0,
			dispParticipant_e ,
			startBattle_e,
			exit_e,
		};

		private const string TITLE_NAME	= "title_event";

		private Phase				phase			= Phase.dispBossInformation_e;
		/// <summary>
		/// Reported in RaidBossReturn on every exit; it keeps 1 unless startBattle overwrites it
		/// with the confirmed amount.
		/// </summary>
		private uint				useGuts			= 1;
		/// <summary>
		/// Guts requested when stamina ran short, kept so the same battle start can be retried
		/// after RecoveryGuts ends with code 2 or 3.
		/// </summary>
		private	uint				tempUseGuts		= 0;
		private	EndCode				endCode			= EndCode.back_e;
		private MonsterDisplay		monsDispScene	= null;
		private	PrefabWindowBase	window			= null;
		/// <summary>
		/// Seconds counted after the guts fade ends; the scene exits once it reaches 1.0.
		/// </summary>
		private	float				exitWaitTimer	= 0.0f;
		
		private RaidBossInfo		selectRaidBossInfo	= null;
		private RaidEventList		raidEventList		= null;

		
		protected override void eventStartScene() {
			RaidBossParam	param	= getIO<RaidBossParam>();
			raidEventList				= Raid.GetRaidEventList();
			selectRaidBossInfo			= param.selectedBoss;

			enterTitleBar( TITLE_NAME, true, true, titleButtonDelegate );
			// The right title button is labelled as the participant button; titleButtonDelegate
			// sends its press to transitionParticipantList.
			ModeQuestMenu.titleBar.SetButtonString( MenuTitleBar.Button.right_e, MenuTitleBar.Kind.participant_e );
			ModeQuestMenu.titleBar.ButtonAnimationEnabled = false;

			transitionRaidBossInformation( selectRaidBossInfo );
		}

		protected override void eventUpdateScene() {
			switch( phase ) {
			case Phase.dispBossInformation_e:	break;
			case Phase.dispParticipant_e:		break;
			case Phase.startBattle_e:
				startBattleProc();
				break;

			case Phase.exit_e:
				exitMonsterDisplay();
				menuExit( new RaidBossReturn((int)endCode, useGuts) );
				break;
			}
		}

		/// <summary>
		/// Participant returns here after transitionParticipantList destroyed the boss view, so the
		/// view is rebuilt. RecoveryGuts was opened paused by ReadyToBattleStart, so the scene
		/// resumes first and then branches on its end code.
		/// </summary>
		protected override void EndSubSceneNotify(SceneBase endScene, SceneBase.EndResult result) {
			System.Type	type	= endScene.GetType();
			if( typeof(Participant) == type ) {
				transitionRaidBossInformation( selectRaidBossInfo );
			} else if( typeof(RecoveryGuts) == type ) {
				sceneResume();
				switch( result.EndCode ) {
				case 0:
					allUIEnabled(true);
					break;
				case 1:	// UIの状態はメニュー終了するので元に戻さない
					// Refreshes the shown user status before the mino shortage dialog, whose close
					// exits with code 2 (toBuyMino_e).
					UserData.Info statusTmp 	= UserData.GetStatus();
					ModeQuestMenu.userStatus.Status = statusTmp;
					//ミノ不足ダイアログ
					sceneDialogBox(
						"errShortageMino",
						(DialogBoxBase dlg, string key, int buttonIdx) => {
							menuExit( new RaidBossReturn(2, useGuts) );
						},
						null,
						string.Empty
					);
					break;
				case 2:
				case 3:	// パーシャル
					// Codes 2 and 3 refill event stamina to the event maximum, stamp the refresh
					// time, then retry with the saved tempUseGuts and no second confirmation.
					Raid.SetEventStamina( raidEventList.maxEventStamina );
					Raid.RefreshLastUpdateEventStaminaDate();
					allUIEnabled(true);
					ReadyToBattleStart( tempUseGuts, false );
					break;
				case 4:
				case 6:
					// Codes 4 and 6 leave the menu with code 3 (toUpdateUserData_e); code 5 only
					// re-enables the UI.
					menuExit( new RaidBossReturn(3, useGuts) );
					break;
				case 5:
					allUIEnabled(true);
					break;
				}
			}
		}

		/// <summary>
		/// Stops the boss model subscene before the base exit and passes on the base result.
		/// </summary>
		public override bool Exit() {
			if( null != monsDispScene ) {
				monsDispScene.Exit();
			}
			if( !base.Exit() ) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// Refuses while monsDispScene is still set, so exitMonsterDisplay must have cleared it
		/// first; the later call then only removes any window left over.
		/// </summary>
		public override bool Bye () {
			if( null != monsDispScene ) {
				return false;
			}
			if( !base.Bye() ) {
				return false;
			}
			exitMonsterDisplay();
			return true;
		}

		
		/// <summary>
		/// Left ends the scene as back_e on the next update; right opens the participant list.
		/// Returns true only for these two buttons.
		/// </summary>
		protected override bool titleButtonDelegate( MenuTitleBar.Button buttonSide ) {
			bool result = false;
			switch( buttonSide ){
			case MenuTitleBar.Button.left_e:
				endCode			= EndCode.back_e;
				phase			= Phase.exit_e;
				result			= true;
				break;
			case MenuTitleBar.Button.right_e:
				transitionParticipantList();
				result			= true;
				break;
			}
			return result;
		}

		/// <summary>
		/// Does nothing and returns false when the boss or event list is missing; each button acts
		/// only while the pre-battle window reports it enabled.
		/// </summary>
		private bool prefabButtonDelegate( UIMessage instance, object param ) {
			bool result = false;
			RaidMission_Information		mission		= window as RaidMission_Information;
			if( (null == selectRaidBossInfo) || (null == raidEventList) ) {
				Debug.LogWarning( "RaidBossInfo or raidEventList is null" );
				return false;
			}

			switch( instance.name ) {
			case "Button_magni_one":	// 通能獲得
				if( (null != mission) && 
					mission.GetButtonEnabled(RaidMission_Information.ButtonType.type_normal_e) ) {
					// The normal button spends the boss's own useStamina, while the full button
					// spends a fixed 3.
					ReadyToBattleStart( selectRaidBossInfo.useStamina, true );
					result = true;
				}
				break;
				
			case "Button_magni_four":	// フル獲得
				if( (null != mission) && 
					mission.GetButtonEnabled(RaidMission_Information.ButtonType.type_full_e) ) {
					ReadyToBattleStart( 3, true );
					result = true;
				}
				break;
			default:	 
				break;
			}			
			return result;
		}
		
		/// <summary>
		/// Plays the OK sound, then compares current event stamina with the cost. For example,
		/// stamina 2 with cost 3 saves 3 in tempUseGuts and opens RecoveryGuts. Otherwise the boss
		/// is rechecked: cost 0 starts at once, and a positive cost starts after an optional dialog
		/// in which button 0 cancels. A failed check shows the end-event dialog and exits as
		/// back_e.
		/// </summary>
		private void ReadyToBattleStart( uint guts, bool useGutsConfirm ) {
			uint nowStamina	= Raid.GetNowEventStamina();

			SoundManager.PlaySE( SoundManager.SEID.ok_e, 1.0f, 1.0f, 0.0f);
			
			if( nowStamina < guts ) {
				tempUseGuts = guts;
				allUIEnabled(false);
				entrySubScene<RecoveryGuts>(raidEventList);
				scenePause();
			}
			else {
				EndCheckReason	reason;
				if( Raid.CheckSelectRaidBoss( selectRaidBossInfo, out reason ) ) {
					if( 0 < guts ) {
						if( useGutsConfirm ) {	// 消費確認が必要
							sceneDialogBox( 
								"UseGutsConfirm",
								(DialogBoxBase dlg, string key, int buttonIdx) => {
									switch( buttonIdx ) {
									case 0:	// cancel
										allUIEnabled(true);
										break;
									default: // ok
										startBattle( guts );
										break;
									}
								},
								string.Empty,
								guts.ToString()
							);
						} else {	// 消費確認がいらない場合
							startBattle( guts );
						}
					}
					else {
						startBattle( 0 );
					}
				} else {
					showEndEventDialog( reason, (DialogBoxBase dlg, string key, int buttonIdx) => {
							endCode	= EndCode.back_e;
							phase	= Phase.exit_e;
						}
					);
				}
			}
		}


		/// <summary>
		/// Can be called repeatedly: it exits the model subscene, destroys the window object, and
		/// clears both references.
		/// </summary>
		private void exitMonsterDisplay() {
			if( null != monsDispScene ) {
				monsDispScene.Exit();
			}
			if( null != window ) {
				destroyUI( window.gameObject );
			}
			monsDispScene	= null;
			window			= null;
		}

		/// <summary>
		/// Without a pre-battle window it goes straight to exit, leaving endCode unchanged.
		/// Otherwise it records the guts, locks the UI and starts the fade that startBattleProc
		/// waits on.
		/// </summary>
		private void startBattle( uint guts ) {
			
			RaidMission_Information	mission	= window as RaidMission_Information;
			if( null == mission ) {
				phase	= Phase.exit_e;
				return;
			}

			useGuts	= guts;

			allUIEnabled(false);
			mission.StartGutsFadeOut( guts );
			exitWaitTimer	= 0.0f;
			phase			= Phase.startBattle_e;
		}

		/// <summary>
		/// Runs every frame in startBattle_e. It waits for the fade, asks the model subscene to
		/// exit on each frame of the wait, and after one second in total tears everything down and
		/// exits as startBattle_e.
		/// </summary>
		private void startBattleProc() {
			RaidMission_Information	mission	= window as RaidMission_Information;
			if( null == mission ) {
				endCode	= EndCode.back_e;
				phase	= Phase.exit_e;
				return;
			}

			// Uses UnityEngine.Object's bool conversion, which is also false for a destroyed
			// component.
			if( mission && !mission.IsGutsFadeEnd() ) {
				return;
			}

			if( null != monsDispScene ) {
				monsDispScene.Exit();
			}

			exitWaitTimer	+= Time.deltaTime;
			if( 1.0f > exitWaitTimer ) {
				return;
			}
			exitMonsterDisplay();
			endCode			= EndCode.startBattle_e;
			phase			= Phase.exit_e;
		}

		/// <summary>
		/// Destroys the boss view before entering Participant; EndSubSceneNotify rebuilds it when
		/// Participant ends.
		/// </summary>
		private void transitionParticipantList() {
			exitMonsterDisplay();
			Participant.ParticipantParam param = new Participant.ParticipantParam();
			param.raidId	= raidEventList.raidId;
			param.bossInfo	= selectRaidBossInfo;
			entrySubScene<Participant>(param);
			phase = Phase.dispParticipant_e;
		}

		/// <summary>
		/// Always creates a new RaidBossDisplay for the boss monster. A selectable boss gets the
		/// pre-battle window; any other boss gets the result window with no click handler.
		/// </summary>
		private void transitionRaidBossInformation( RaidBossInfo bossInfo ) {
			selectRaidBossInfo	= bossInfo;

			monsDispScene	= entrySubScene<RaidBossDisplay>(new MonsterDisplay.Param(selectRaidBossInfo.monsterId, false, 0, null, 0, true, 0));
			
			//===== ウィンドウの作成 =====
			EndCheckReason	reason;
			if( Raid.CheckSelectRaidBoss( selectRaidBossInfo, out reason ) ) {
	            RaidMission_Information	mission = createBossPreBattleWindow( selectRaidBossInfo, prefabButtonDelegate );
	            window	= mission;

	            // Under the DISCOVERER_IS_FINISHER event parameter, only a boss with CanBattle
	            // keeps its buttons; without that parameter every button stays enabled.
	            bool	isFinisher	= (null != raidEventList) && raidEventList.IsContainsExParam( "DISCOVERER_IS_FINISHER" );
	            bool	isAccess	= !isFinisher || bossInfo.CanBattle;	// 掘った人しかバトルできない（詳細／デフォ設定は戦える状態）

	            if( !isAccess ) {
	            	mission.SetButtonEnabled( RaidMission_Information.ButtonType.type_all_e , false );
	            }
			}
			else {
				RaidBoss_Result	result		= createBossBattleResultWindow( selectRaidBossInfo, null );
				result.SetBossInfo( bossInfo );
				window	= result;
			}

			allUIEnabled( true );
			ModeQuestMenu.mainMenu.Hide	= false;

			ModeQuestMenu.ticker.setMessage("raidBattleFromFriend", new string[0]);
		}

		/// <summary>
		/// Loads the prefab, adds and initialises the window component, fills it from the event
		/// list and boss, then routes its clicks to the handler.
		/// </summary>
		private RaidMission_Information createBossPreBattleWindow(RaidBossInfo info, UIMessage.EventHandler onClickDelegate) {
			GameObject	go	= loadRaidUI("RaidMission_Information", null);

			RaidMission_Information	window	= go.AddComponent<RaidMission_Information>();
			window.CallInitialize();
			window.InitWindow( raidEventList, info );

			setEventHandler( go, onClickDelegate );

			return window;
		}

		private RaidBoss_Result createBossBattleResultWindow(RaidBossInfo info, UIMessage.EventHandler onClickDelegate) {
			GameObject	go	= loadRaidUI("RaidBoss_Result", null);

			RaidBoss_Result	window	= go.AddComponent<RaidBoss_Result>();
			window.CallInitialize();
			window.SetBossInfo(info);

			// The handler is attached only when one is given.
			if( null != onClickDelegate ) {
				setEventHandler( go, onClickDelegate );
			}

			return window;
		}
	}
}
