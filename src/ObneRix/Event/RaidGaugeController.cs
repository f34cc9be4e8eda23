/*
 * Shows the raid stamina gauge and, when the prefab contains it, the bonds combo gauge, and
 * refreshes both on each window update from the shared raid event list. InitGaugeController must
 * run first: it stores the list, looks for the optional guts and kizuna nodes, and builds their
 * icons and labels. Without a list nothing is built and updateWindow does nothing. The top screen
 * also reads the stamina fade state and the number of available helper slots from here.
 */
using System;
using UnityEngine;

namespace ObneRix.Event
{
	/// <summary>ゲージを操作するためのUIを提供する</summary>
	public class RaidGaugeController : PrefabWindowBase
	{
		private Raid.RaidEventList raidEventList;
		
		private GutsController gutsController;	// IconGutsを配置するController. gutsIconPrefabをオブジェクトとして配置する.
		private UnityEngine.Object gutsIconPrefab;
		private UILabel gutsLabel;				// ゲージの上の文字列表示

		private BondsController bondsController;
		private UnityEngine.Object bondsIconPrefab;
		private UILabel bondsLabel;
		/// <summary>
		/// Combo percent from the previous update; the merit label is rewritten only when the
		/// percent differs from it.
		/// </summary>
		private int bondsPrevGauge = 0;
		
		/// <summary>イベント情報登録</summary>
		public void SetRaidEventList(Raid.RaidEventList rel)
		{
			raidEventList = rel;
		}
		
		/// <summary>垂直位置を移動する</summary>
		public void SetOffsetY(float offsetY)
		{
			// The offset is added to the current position, so repeated calls accumulate.
			Transform trans = transform;
			Vector3 pos = trans.localPosition;
			pos.y += offsetY;
			trans.localPosition = pos;
		}

		// =====================================================
		/// <summary>プロパティーで配置した情報を元に初期化</summary>
		public void InitGaugeController(Raid.RaidEventList rel)
		{
			Transform trans = transform;

			SetRaidEventList(rel);

			// With a null list no controller is set up, and updateWindow returns early.
			if(null == rel)
			{
				return;
			}

			// ガッツ
			Transform _gutsNode = trans.Find("Node_guts");
			if(null != _gutsNode)
			{
				gutsIconPrefab = _guiMng.LoadUI(Raid.GetGUIPath(@"IconGuts"));

				gutsController = _gutsNode.GetComponentInChildren<GutsController>();
				if(null != gutsController)
				{
					gutsController.CallInitialize();
					// One stamina icon is created for each point of maxEventStamina.
					gutsController.CreateGaugeIcons<IconGuts>(raidEventList.maxEventStamina, gutsIconPrefab);
				}

				gutsLabel = getWidget<UILabel>("Label_guts");
			}
			
			// 絆comboゲージ
			Transform _bondsNode = trans.Find("Node_kizuna");
			if(null != _bondsNode)
			{
				bondsIconPrefab = _guiMng.LoadUI(Raid.GetGUIPath(@"IconBonds"));

				bondsController = _bondsNode.GetComponentInChildren<BondsController>();

				if(null != bondsController)
				{
					bondsController.CallInitialize();
					// The bonds gauge has 5 icons, matching the upper bound in
					// GetAvailableBondsGauge.
					bondsController.CreateGaugeIcons<IconBonds>(5, bondsIconPrefab);
				}

				bondsLabel = getWidget<UILabel>("Label_merit");
			}
		}

		// =====================================================
		/// <summary>ガッツ減少の開始</summary>
		public void StartUseGutsFadeOut(uint useGuts)
		{
			if(null != gutsController)
			{
				gutsController.SetUseGuts(useGuts, true);
			}
		}

		/// <summary>ガッツがフェードアウト中かどうか</summary>
		public bool IsGutsFadeOut
		{
			get
			{
				return (null != gutsController && gutsController.IsGutsFadeOut);
			}
		}

		public bool IsGutsFadeOutEnd
		{
			get
			{
				return ((gutsController == null) || gutsController.IsGutsFadeOutEnd);
			}
		}

		///////////////////////////////////////////////////////////
		/// <summary>
		/// コンボメーターに基づく救助依頼枠の上限を求める
		/// </summary>
		public int GetAvailableBondsGauge(out int bonds)
		{
			// bonds receives the raw combo percent, and the result counts whole hundreds clamped
			// to 0..5. For example, 250 gives 2 and 730 gives 5.
			bonds = 0;
			if(null == raidEventList)
			{
				return 0;
			}

			bonds = raidEventList.CalcNowComboPercent();
			return Mathf.Clamp(bonds / 100, 0, 5);
		}

		/// <summary>ガッツゲージを更新する</summary>
		private void updateGutsGauge()
		{
			// ゲージを更新する
			TimeSpan remainingGutsToRecovery;
			// Only the current stamina is used here; getGutsRecoveryString calculates the recovery
			// time again for the label.
			uint currentGuts = raidEventList.CalcRemainingGutsToRecovery(out remainingGutsToRecovery);
			
			gutsController.SetNowGuts(currentGuts);
			if(null != gutsLabel)
			{
				gutsLabel.text = getGutsRecoveryString();
			}
		}

		private void updateBondsGauge()
		{
			// A positive raidComboAddValue from the server is applied to the combo before the
			// percent is read.
			int updateBonds = raidEventList.raidComboAddValue;
			// サーバーから指定された値を加算して初期化
			if(0 < updateBonds)
			{
				raidEventList.AddRaidComboValue(updateBonds);
			}
			int bonds = raidEventList.CalcNowComboPercent();

			// コントローラーへ反映
			bondsController.SetNowBonds(bonds);

			if(null != bondsLabel)
			{
				int bondsAvailableGauge;
				int gauge = GetAvailableBondsGauge(out bondsAvailableGauge);
				int reinforceCount = Raid.GetReinforceCount(bondsAvailableGauge);
				// The label changes only when the percent differs from the previous update. It is
				// blanked while under 100 percent is available, because gauge is then 0.
				if(bonds != bondsPrevGauge)
				{
					if(0 < gauge)
					{
						string format = TxtLib.getStringWithEnumWithKey(TxtLib.Lib.EventLib, "raidBondsMerit");
						bondsLabel.text = string.Format(format, reinforceCount, getBondsPercentString());
					}
					else
					{
						bondsLabel.text = string.Empty;
					}
				}
				bondsPrevGauge = bonds;
			}
		}

		/// <summary>現在のコンボ値を文字列に変換する</summary>
		private string getBondsPercentString()
		{
			string per;
			int nowBonds = raidEventList == null ? 0 : raidEventList.CalcNowComboPercent();
			per = string.Format(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.EventLib, "bondsGaugeWithPercent"), nowBonds);
			return per;
		}

		/// <summary>回復までの残り時間を文字列に変換する</summary>
		private string getGutsRecoveryString()
		{
			string timeStr = string.Empty;

			TimeSpan remainingGutsToRecovery = TimeSpan.Zero;
			if(null != raidEventList)
			{
				raidEventList.CalcRemainingGutsToRecovery(out remainingGutsToRecovery);
			}
			// The label stays empty when nothing is left to recover or no list is set.
			if(remainingGutsToRecovery > TimeSpan.Zero)
			{
				timeStr = string.Format(TxtLib.getStringWithEnumWithKey(TxtLib.Lib.EventLib, "timeRemainingGutsToRecovery"), remainingGutsToRecovery.ToString());
			}

			return timeStr;
		}

		// ======================================
		/// <summary>Unity標準</summary>
		protected override void awakeWindow()
		{
		}
		protected override void updateWindow()
		{
			if(null == raidEventList)
			{
				return;
			}

			if(null != gutsController)
			{
				updateGutsGauge();
			}

			if(null != bondsController)
			{
				updateBondsGauge();
			}
		}
	}
}
