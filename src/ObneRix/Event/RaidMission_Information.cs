/*
 * Drives the raid attack window. InitWindow finds the two attack buttons and wraps each in
 * AttackButton to set its magnification and cost labels. It then instantiates a raid gauge under
 * Node_gauge, applies the screen offset and fills the boss labels. Callers toggle the buttons
 * through ButtonType and run the guts fade-out, polling IsGutsFadeEnd until it finishes. Members
 * that touch a button or the gauge skip it while it is null, which holds before InitWindow or when
 * its object is not found.
 */
using UnityEngine;

namespace ObneRix.Event {
	public class RaidMission_Information : PrefabWindowBase {
		public enum ButtonType :int {
			type_normal_e = 0,
			type_full_e,
			type_all_e,
		}

		/// <summary>
		/// Wraps one button transform. A null root leaves both fields null, so enabled reads false
		/// and setting it does nothing.
		/// </summary>
		public class AttackButton {
			public Transform transform;
			public ImageButton button;

			public AttackButton(Transform root) {
				if(null == root) {
					return;
				}
				transform = root;
				button = transform.GetComponent<ImageButton>();
			}

			public bool enabled {
				get { return (null != button) && button.enabled; }
				set {
					if(null != button) {
						button.enabled = value;
					}
				}
			}

			public void SetOffsetY(float offset) {
				if(null != transform) {
					Vector3 pos = transform.localPosition;
					pos.y += offset;
					transform.localPosition = pos;
				}
			}

			/// <summary>
			/// A magnification of 0 or 1 picks the single-attack text. Higher values, such as 4,
			/// use the text that takes the magnification as {0}.
			/// </summary>
			public void SetMagnification(uint magni) {
				Transform labelTrans = transform.FindChild("string_fight");
				UILabel label = (null == labelTrans) ? null : labelTrans.GetComponent<UILabel>();
				string key = (magni <= 1) ? "raidAttackSingle" : "raidAttackWithMagni";
				if(null != label) {
					label.text = string.Format( TxtLib.getStringWithEnumWithKey(TxtLib.Lib.EventLib, key), magni );
				}
			}

			public void SetCost(uint cost) {
				Transform labelTrans = transform.FindChild("string_cost");
				UILabel label = (null == labelTrans) ? null : labelTrans.GetComponent<UILabel>();
				if(null != label) {
					label.text = string.Format( TxtLib.getStringWithEnumWithKey(TxtLib.Lib.EventLib, "useGutsCaution"), cost );
				}
			}
		}

		public const string BUTTON_OBJECT_NAME_NORMAL = "Button_magni_one";
		public const string BUTTON_OBJECT_NAME_FULL = "Button_magni_four";

		private bool isFriendHelp = false;

		private AttackButton attackButtonNormal = null;
		private AttackButton attackButtonFull = null;
		private RaidGaugeController raidGaugeController = null;

		/// <summary>
		/// type_all_e applies to both buttons; each of the other two values touches one button.
		/// </summary>
		public void SetButtonEnabled(ButtonType type, bool flg) {
			if(type == ButtonType.type_normal_e || type == ButtonType.type_all_e) {
				if(null != attackButtonNormal) {
					attackButtonNormal.enabled = flg;
				}
			}
			if(type == ButtonType.type_full_e || type == ButtonType.type_all_e) {
				if(null != attackButtonFull) {
					attackButtonFull.enabled = flg;
				}
			}
		}

		public bool GetButtonEnabled(ButtonType type) {
			switch(type) {
			case ButtonType.type_normal_e:
				return ((null != attackButtonNormal) && attackButtonNormal.enabled);
			case ButtonType.type_full_e:
				return ((null != attackButtonFull) && attackButtonFull.enabled);
			// Reports true only when both buttons exist and are enabled.
			case ButtonType.type_all_e:
				{
					bool normalEnabled = (null != attackButtonNormal) && attackButtonNormal.enabled;
					bool fullEnabled = (null != attackButtonFull) && attackButtonFull.enabled;
					return normalEnabled && fullEnabled;
				}
			}
			return false;
		}

		public void SetRaidInfo(Raid.RaidEventList list) {
			if(null != raidGaugeController) {
				raidGaugeController.SetRaidEventList(list);
			}
		}

		public void SetBossInfo(Raid.RaidBossInfo info) {
			// A boss with useStamina 0 is treated as friend help: the full attack button is
			// disabled, and IsGutsFadeEnd reports done at once.
			isFriendHelp = (info.useStamina == 0);
			if(isFriendHelp) {
				SetButtonEnabled(ButtonType.type_full_e, false);
			}

			UILabel nameLabel = getWidget<UILabel>("name");
			UILabel hpLabel = getWidget<UILabel>("hp");
			UILabel timeLabel = getWidget<UILabel>("time");
			UILabel levelLabel = getWidget<UILabel>("level");
			nameLabel.text = info.BossName;
			levelLabel.text = info.level.ToString();
			Utility.SetLabelCommaSeparatedNumString(hpLabel, info.restHp, 144, null);

			Utility.AdjustTextWidth(nameLabel, 480.0f);

			//time.
			CountDownRaidTime countDown = timeLabel.gameObject.AddComponent<CountDownRaidTime>();
			string tmpStr = "--:--:--";
			string directStr = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.QuestMenuLib, "direct");
			countDown.Init(directStr, tmpStr, info.limitDate);

			MonsterFrame mFrame = _guiMng.CreateMonsterFrame<MonsterFrame>(transform, transform.Find("MonsterFrame"));
			if(null != mFrame) {
				var bossParam = MonsterData.GetMonster(info.monsterId);
				mFrame.ActiveButton = false;
				//もしボス情報が得られていない場合はモンスター属性なしで表示する。
				mFrame.SetIdAndAttribute((int)info.monsterId, (bossParam == null) ? (uint)0 : bossParam.attribute);
			}
		}

		public void StartGutsFadeOut(uint useGuts) {
			//ゲージの削り始めのウインドウが変動するので終了までボタン触れないように。
			SetButtonEnabled(ButtonType.type_all_e, false);
			// Nothing in this class re-enables the buttons after the fade; that is left to
			// SetButtonEnabled callers.
			if(null != raidGaugeController) {
				raidGaugeController.StartUseGutsFadeOut(useGuts);
			}
		}

		public bool IsGutsFadeEnd() {
			if(isFriendHelp) {
				return true;
			}
			// Without a gauge there is nothing to wait for, so the fade counts as finished.
			return (null != raidGaugeController) ? raidGaugeController.IsGutsFadeOutEnd : true;
		}

		public void InitWindow(Raid.RaidEventList rel, Raid.RaidBossInfo info) {
			Transform trans;

			//1倍ボタン.
			trans = findObject<Transform>(BUTTON_OBJECT_NAME_NORMAL);
			if(null != trans) {
				attackButtonNormal = new AttackButton(trans);
				attackButtonNormal.SetMagnification(1);
				// Without boss info the normal button shows a cost of 1.
				attackButtonNormal.SetCost((info == null) ? 1 : info.useStamina);
			}

			//4倍ボタン.
			trans = findObject<Transform>(BUTTON_OBJECT_NAME_FULL);
			if(null != trans) {
				attackButtonFull = new AttackButton(trans);
				attackButtonFull.SetMagnification(4);
				attackButtonFull.SetCost(3);
			}

			//ゲージ.
			trans = findObject<Transform>("Node_gauge");
			if(null != trans) {
				if(null != rel) {
					// Events whose extra parameters contain USE_COMBO get the full gauge prefab;
					// the others get the guts-only one.
					string gaugeKey = (rel.IsContainsExParam("USE_COMBO")) ? "RaidGauge" : "RaidGaugeGutsOnly";
					GameObject go = _guiMng.InstantiateUI(Raid.GetGUIPath(gaugeKey), trans);
					if(null != go) {
						raidGaugeController = go.AddComponent<RaidGaugeController>();
						raidGaugeController.CallInitialize();
						raidGaugeController.InitGaugeController(rel);
					}
				}
			}

			// Runs after the gauge is created so that the gauge also receives its offset.
			setMultiAspect();

			SetRaidInfo(rel);
			// Called last so the friend-help case can disable a button that already exists.
			SetBossInfo(info);
		}

		private void setMultiAspect() {
			Configure conf = AccessInstance<Configure>.access();
			// Without Configure or ScreenSetting no offset is applied.
			if(conf == null) { 
				return;
			}
			
			ScreenSetting screenSetting = conf.GetComponent<ScreenSetting>();
			if(screenSetting == null) {
				return;
			}
			
			//要素をNodeオブジェクト内に格納し、Nodeをずらす
			if(screenSetting.offsetY > 0) {
				// With offsetY 40, the window's local y drops by 40 and the gauge gets
				// SetOffsetY(80).
				Transform t = transform;
				Vector3 pos = t.localPosition;
				pos.y -= screenSetting.offsetY;
				t.localPosition = pos;

				if(null != raidGaugeController) {
					raidGaugeController.SetOffsetY(screenSetting.offsetY * 2);
				}
			}
		}

	}
}
