/*
 * Drives a raid mission information window that shows the boss, the attack buttons and the
 * player's guts gauge. SetRaidInfo and SetBossInfo store the raid and boss data, awakeWindow finds
 * the labels and the two attack buttons and shifts them for the screen offset, and startWindow
 * builds the guts sprite array and the cost texts from that data. Each frame, updateWindow reads
 * the current stamina and recovery time from the raid list, redraws the gauge, and turns the
 * full-power button on only at full stamina. StartGutsFadeOut disables both buttons and starts a
 * one-second fade on the guts about to be spent, and IsGutsFadeEnd reports when it is done.
 * SetRaidInfo should come before startWindow, because the sprite count is fixed there and
 * updateGuts reads the list with no null check.
 */
using UnityEngine;
using static ObneRix.Event.Raid;

namespace ObneRix.Quest
{
	/// <summary>
	/// レイド用
	/// ミッション情報画面
	/// </summary>
	public class RaidMission_Information : PrefabWindowBase
	{
		/// <summary>
		/// 通常攻撃ボタンのオブジェクト名
		/// </summary>
		public const string BUTTON_OBJECT_NAME_NORMAL = "Button_magni_one";

		/// <summary>
		/// 全力攻撃ボタンのオブジェクト名
		/// </summary>
		public const string BUTTON_OBJECT_NAME_FULL = "Button_magni_four";

		/// <summary>
		/// ボタンの種類
		/// </summary>
		public enum ButtonType
		{
			type_normal_e,			// 通常
			type_full_e,			// 全力
			type_all_e				// 全部
		}

		// レイド内容
		RaidEventList raidEventList;

		// レイドボス情報
		RaidBossInfo raidBossInfo;

		// 通常戦闘越しの使用スタミナ
		uint useStamina = 1;

		/// <summary>
		/// Set only by StartGutsFadeOut; while true, calcGutsAlpha advances the fade timer and
		/// updateGuts stops changing the full-power button.
		/// </summary>
		bool isGutsFadeOut;

		// 気力風前の灯火表示切り替えフラグ
		bool isFriendHelp;

		// UIフェード時間
		float gutsAlphaTime = 0.0f;

		// 気力余り時間表示テキスト（固定表記）
		UILabel gutsRecoverLabel1;

		// 気力余り時間表示テキスト
		UILabel gutsRecoverLabel2;

		// 気力表示UI
		Transform gutsNode;

		// 気力表示用スプライト配列
		UISprite[] gutsSpr;

		// 初期化完了
		bool isInitialize;

		// 通常攻撃ボタンのノード
		Transform			normalBtnNode;
		// 通常攻撃ボタン
		ImageButton			normalBtn;

		// 全力攻撃ボタンのノード
		Transform			fullPowerBtnNode;
		// 全力攻撃ボタン
		ImageButton			fullPowerBtn;

		/// <summary>
		/// 通常戦闘時の消費スタミナ
		/// </summary>
		public uint UseStamina
		{
			get { return useStamina; }
			set { useStamina = value; }
		}

		// ---------------------------------------------
		// ボタンのアクティブフラグのセット
		// ---------------------------------------------
		public void SetButtonEnabled(ButtonType type, bool flg)
		{
			// 通常ボタン
			if (type == ButtonType.type_normal_e || type == ButtonType.type_all_e) {
				// type_all_e passes both checks, so one call sets both buttons; a button that was
				// not found in awakeWindow is skipped.
				if (null != normalBtn) {
					normalBtn.enabled = flg;
				}
			}

			// 全力ボタン
			if (type == ButtonType.type_full_e || type == ButtonType.type_all_e) {
				if (null != fullPowerBtn) {
					fullPowerBtn.enabled = flg;
				}
			}
		}

		// ---------------------------------------------
		// ボタンのアクティブフラグのゲット
		// ---------------------------------------------
		public bool GetButtonEnabled(ButtonType type)
		{
			// For type_all_e the result is true only when both buttons exist and are enabled; a
			// missing button counts as disabled.
			bool flg0, flg1;

			switch(type) {
				// 通常ボタンのアクティブ状態
				case ButtonType.type_normal_e:
					return (normalBtn != null) ? normalBtn.enabled : false;

				// 全力ボタンのアクティブ状態
				case ButtonType.type_full_e:
					return (fullPowerBtn != null) ? fullPowerBtn.enabled : false;

				// 両方のボタンのアクティブ状態
				case ButtonType.type_all_e:
					flg0 = (normalBtn != null) ? normalBtn.enabled : false;
					flg1 = (fullPowerBtn != null) ? fullPowerBtn.enabled : false;
					return flg0 && flg1;

				// 異常値
				default:
					return false;
			}
		}

		/// <summary>
		/// レイドの内容をセットする
		/// </summary>
		/// <param name="list">レイドのリスト情報</param>
		public void SetRaidInfo(RaidEventList list)
		{
			raidEventList = list;  
			// Resetting the timer here means a new raid never starts partway through an earlier
			// fade.
			gutsAlphaTime = 0.0f;	
		}

		/// <summary>
		/// レイドのボス情報をセットする
		/// </summary>
		/// <param name="info">レイドボスの情報</param>
		public void SetBossInfo(RaidBossInfo info)
		{
			raidBossInfo = info;
			// A boss cost of zero marks the friend-help state, in which IsGutsFadeEnd returns true
			// at once and updateGuts leaves the full-power button alone.
			useStamina = info.useStamina;

			// 使用スタミナ0の場合は気力風前の灯火時
			isFriendHelp = (useStamina == 0) ? true : false;
			// 全力攻撃ボタンは、使用不可に設定しておく
			if(isFriendHelp && (fullPowerBtn != null)) {
				fullPowerBtn.enabled = false;
			}

			// These four widgets are used without null checks, so the prefab must contain all of
			// them.
			UILabel bossName  = getWidget<UILabel>("name");
			UILabel restHp    = getWidget<UILabel>("hp");
			UILabel lv        = getWidget<UILabel>("level");
			UILabel limitTime = getWidget<UILabel>("time");

			bossName.text  = info.BossName;
			lv.text        = info.level.ToString();

			Utility.SetLabelCommaSeparatedNumString(restHp, info.restHp, 0x90);
			Utility.AdjustTextWidth(bossName, 480);

			// 期限付き表示にする
			CountDownRaidTime cs = limitTime.gameObject.AddComponent<CountDownRaidTime>();
			// Placeholder text handed to the countdown together with the direct-start title and
			// the boss deadline.
			string touch = "--:--:--";

			// TITLE: ダイレクト開始
			string direct = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.QuestMenuLib, "direct");

			// AddComponent runs on every call, so calling SetBossInfo again adds another countdown
			// component to the same label.
			cs.Init( direct, touch, info.limitDate);

			// モンスタースプライト表示
			MonsterFrame frame = _guiMng.CreateMonsterFrame<MonsterFrame>(transform, transform.Find("MonsterFrame"));
			if(frame != null) {
				MonsterData.Info monsterData = MonsterData.GetMonster(info.monsterId);
				frame.ActiveButton = false;
				// If the monster id is not in MonsterData, the attribute falls back to 0 and the
				// frame still gets the id.
				frame.SetIdAndAttribute((int)info.monsterId, (monsterData != null) ? monsterData.attribute : 0);
			}
		}

		/// <summary>
		/// ガッツのフェードを始める
		/// </summary>
		public void StartGutsFadeOut()
		{
			// ボタンの無効
			if(null != normalBtn) {
				normalBtn.enabled = false;
			}

			// 全力ボタンの無効
			if(null != fullPowerBtn) {
				fullPowerBtn.enabled = false;
			}

			// Both buttons stay disabled while the fade runs; the timer restarts from zero so the
			// one-second check in IsGutsFadeEnd counts from this call.
			isGutsFadeOut = true;
			gutsAlphaTime = 0.0f;
		}

		/// <summary>
		/// ガッツのフェード終了確認
		/// </summary>
		/// <returns>フェード終了か</returns>
		public bool IsGutsFadeEnd()
		{
			// 通常時、気力風前の灯火時はtrueを返却
			if(isFriendHelp) {
				// In the friend-help state the cost is zero, so no sprite is faded and there is
				// nothing to wait for.
				return true;
			}

			// フェード時間が1秒以上経過している場合はフェード終了
			return gutsAlphaTime >= 1.0f ? true : false;
		}

		/// <summary>
		/// ウィンドウ作製時の処理
		/// </summary>
		protected override void awakeWindow()
		{
			gutsNode = findObject<Transform>("guts");  

			// 残りガッツ回復時間
			gutsRecoverLabel1 = getWidget<UILabel>("string_gutsrecovery");
			gutsRecoverLabel1.text = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.EventLib, "timeRemainingGutsToRecovery");
			gutsRecoverLabel2 = getWidget<UILabel>("gutsrecovery");
			gutsRecoverLabel2.text = string.Empty;

			// 通常攻撃ボタン
			normalBtnNode = findObject<Transform>( BUTTON_OBJECT_NAME_NORMAL );
			// Missing button objects leave the button fields null, and every later use checks for
			// that.
			if(null != normalBtnNode) {
				normalBtn = normalBtnNode.GetComponent<ImageButton>();
			}

			// 全力攻撃ボタン
			fullPowerBtnNode = findObject<Transform>( BUTTON_OBJECT_NAME_FULL );
			if(null != fullPowerBtnNode) {
				fullPowerBtn = fullPowerBtnNode.GetComponent<ImageButton>();
			}

			// マルチアス化対応
			setMultiAspect();
		}

		/// <summary>
		/// ウィンドウ開始時の処理
		/// </summary>
		protected override void startWindow()
		{
			// 内容を更新
			var maxGuts = raidEventList != null ? raidEventList.maxEventStamina : 3;
			// The sprite count comes from the raid's maximum stamina, or 3 without a list. With 3
			// the loop looks up guts_01, guts_02 and guts_03, because {0:00} pads i+1 to two
			// digits.
			gutsSpr = new UISprite[maxGuts];
			for( uint i = 0; i < maxGuts;i++) {
				gutsSpr[i] = getWidget<UISprite>(string.Format("guts_{0:00}",i+1));
			}

			// 通常攻撃ボタンのアクティブ
			if( null != normalBtn ) {
				// スタミナ消費数の表示を更新
				Transform stringCost = normalBtn.transform.FindChild( "string_cost");
				if(null != stringCost) {			
					UILabel cost = stringCost.gameObject.GetComponent<UILabel>();
					if(null != cost) {
						// This local hides the field and reads the boss info directly, so the
						// normal-attack cost label shows 1 unless SetBossInfo ran before
						// startWindow.
						uint useStamina = raidBossInfo != null ? raidBossInfo.useStamina : 1;
						cost.text = string.Format(
							TxtLib.getStringWithEnumWithKey(TxtLib.Lib.EventLib, "useGutsCaution"), useStamina
						);
					}
				}
			}

			// 全力攻撃ボタンのアクティブ
			if( null != fullPowerBtn ) {
				// スタミナ消費数の表示を更新
				Transform stringCost = fullPowerBtn.transform.FindChild( "string_cost");
				if(null != stringCost) {			
					UILabel cost = stringCost.gameObject.GetComponent<UILabel>();
					if(null != cost) {
						// The full-power label shows the maximum stamina as its cost.
						cost.text = string.Format(
							TxtLib.getStringWithEnumWithKey(TxtLib.Lib.EventLib, "useGutsCaution"), maxGuts
						);
					}
				}
			}

			// ガッツ効率の文言
			UILabel ratio1 = getWidget<UILabel>("string_guts1_ratio");
			UILabel ratio3 = getWidget<UILabel>("string_guts3_ratio");

			if(null != ratio1) {
				ratio1.text = string.Format(
					TxtLib.getStringWithEnumWithKey(TxtLib.Lib.EventLib, "gutsRatio"), 1
				);
			}
			if(null != ratio3) {
				ratio3.text = string.Format(
					TxtLib.getStringWithEnumWithKey(TxtLib.Lib.EventLib, "gutsRatioWithColor"), 4
				);
			}

			// 初期化完了
			isInitialize = true;
		}

		/// <summary>
		/// ウィンドウ更新時の処理
		/// </summary>
		protected override void updateWindow()
		{
			// ガッツ更新
			updateGuts();
		}

		/// <summary>
		/// ガッツ更新
		/// </summary>
		private void updateGuts()
		{
			// gutsSpr and the cost labels only exist after startWindow, so updates before that are
			// skipped.
			if(! isInitialize) {
				return;
			}

			System.TimeSpan recoverRemaining;

			// Returns the current stamina and, through the out parameter, the time until the next
			// recovery; zero or less hides both recovery labels.
			uint nowStamina = raidEventList.CalcRemainingGutsToRecovery( out recoverRemaining );

			// 残りガッツ回復時間
			if(recoverRemaining > System.TimeSpan.Zero) {
				if(! gutsRecoverLabel1.enabled) {
					gutsRecoverLabel1.enabled = true;
				}
				if(! gutsRecoverLabel2.enabled) {
					gutsRecoverLabel2.enabled = true;
				}
				gutsRecoverLabel2.text = recoverRemaining.ToString();
			} else {
				gutsRecoverLabel1.enabled = false;
				gutsRecoverLabel2.enabled = false;
			}

			// Uses the field set by SetBossInfo or UseStamina, not the local that startWindow used
			// for its label.
			setDisplayGuts(nowStamina, useStamina);

			// 所持ガッツがMAXの時は全力攻撃ボタン、それ以外はそれ以外で通常攻撃が押せるように設定
			if(null != fullPowerBtn) {
				// 画面表示()直後は、状態を変化させない
				if(!isGutsFadeOut) {
					// 気力風前の灯火時は、状態を変化させない
					if(!isFriendHelp) {
						// With a maximum of 3, only a stamina of exactly 3 enables the button; any
						// lower value disables it.
						fullPowerBtn.enabled = (nowStamina == raidEventList.maxEventStamina) ? true : false;
					}
				}
			}		
		}

		/// <summary>
		/// ガッツをUIに表示
		/// </summary>
		/// <param name="nowStamina">現在のスタミナ.</param>
		/// <param name="useStamina">使用量.</param>
		private void setDisplayGuts(uint nowStamina, uint useStamina)
		{
			var maxGuts = raidEventList != null ? raidEventList.maxEventStamina : 3;

			for( int i = 0; i < maxGuts;i++) {
				// Draws the base gauge, for example now 2 of max 3: sprites 0 and 1 are opaque and
				// sprite 2 is hidden.
				gutsSpr[i].alpha = (i+1 <= nowStamina) ? 1.0f : 0.0f;
			}

			float gutsAlpha = calcGutsAlpha();
			if(nowStamina > 0)
			{	
				// スタミナを減らす場合
				int no = (int)nowStamina-1;
				// Walks down from the highest filled sprite and gives the next useStamina sprites
				// the fade alpha. With now 2 and use 3, sprites 1 and 0 fade and the no >= 0 check
				// stops the loop before index -1.
				for( uint i = 0; (i < useStamina) && (no >=0) ; i++ ,no--) {
					gutsSpr[no].alpha = gutsAlpha;
				}

				// ガッツがMAXの場合は全力選択分のX軸を調整する
				if(nowStamina == maxGuts) {
					// At full stamina the guts node is moved to x = 0.
					Vector3 pos = gutsNode.localPosition;
					pos.x = 0.0f;
					gutsNode.localPosition = pos;
				}
			}

		}

		/// <summary>
		/// ガッツのアルファ値:Cos曲線
		/// </summary>
		/// <returns>アルファ値</returns>
		private float calcGutsAlpha()
		{
			float alpha;
			if(isGutsFadeOut) {
				// The timer is clamped to 1, so the cosine gives alpha 1 at t 0, about 0.71 at t
				// 0.5, and 0 from one second on.
				gutsAlphaTime += Time.deltaTime;
				if( gutsAlphaTime > 1.0f) {
					gutsAlphaTime = 1.0f;
				}
				alpha = Mathf.Cos( Mathf.PI * gutsAlphaTime * 0.5f ); 
			}else {
				// 通常時
				alpha = 1.0f;
			}

			return alpha;
		}

		/// <summary>
		/// マルチアス化対応
		/// </summary>
		private void setMultiAspect()
		{
			// The offset applies only when a Configure instance with a ScreenSetting exists and
			// offsetY is positive.
			Configure configure = AccessInstance<Configure>.access();
			if( null == configure ) {
				return;
			}

			ScreenSetting screenSetting = configure.GetComponent<ScreenSetting>();
			if( null == screenSetting ) {
				return;
			}

			// 端末補正
			if( 0 < screenSetting.offsetY ) {
				// ガッツノード
				if( null != gutsNode ) {
					Vector3 pos = gutsNode.localPosition;
					gutsNode.localPosition = new Vector3( pos.x, pos.y + screenSetting.offsetY, pos.z );
				}

				// 通常ボタン
				if( null != normalBtnNode ) {
					Vector3 pos = normalBtnNode.localPosition;
					// The guts node moves up by the full offset and each button moves down by half
					// of it. For example, an offsetY of 40 raises the gauge by 40 and lowers each
					// button by 20.
					normalBtnNode.localPosition = new Vector3( pos.x, pos.y - (screenSetting.offsetY / 2), pos.z );
				}

				// 全力ボタン
				if( null != fullPowerBtnNode ) {
					Vector3 pos = fullPowerBtnNode.localPosition;
					fullPowerBtnNode.localPosition = new Vector3( pos.x, pos.y - (screenSetting.offsetY / 2), pos.z );
				}
			}
		}
	}
}
