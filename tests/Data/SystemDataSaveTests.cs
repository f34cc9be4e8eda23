using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests.Data
{
	public class SystemDataSaveTests
	{
		/// <summary>
		/// What the game saves through SystemData's setters is what loadData reads back, and
		/// loading hands the options on to the systems that use them.
		/// </summary>
		[Fact]
		public void SavedSystemDataIsReadBack()
		{
			SaveFiles.Fresh();

			SystemData.setAccountData("7", "200000000007", "secret7");
			SystemData.setSystemExData("7", "code7");
			SystemData.addPaymentProduct("ticket7");
			SystemData.OptionInfo option = new SystemData.OptionInfo();
			option.enableBGM = false;
			option.modeTouch = (int)SystemMenuOptionSetting.TouchMode.Swipe;
			option.sendBattleData = false;
			SystemData.Option = option;
			SystemData.TutorialInfo tutorial = new SystemData.TutorialInfo();
			tutorial.nickname = "Nick";
			tutorial.forceMission = SystemData.TutorialInfo.FORCE_MISSION_B;
			tutorial.partnerMonsterIdList = new List<int> { 3, 4 };
			SystemData.Tutorial = tutorial;
			SystemData.StateInfo state = new SystemData.StateInfo();
			state._newHaveMonsterNum = 2;
			state._cashCachaIdList = new List<uint> { 5 };
			state._continueBattleKey = "key";
			state._pvpRequestId = "pvp";
			state._newsIds = "1,2";
			state._isCoopQuest = true;
			SystemData.State = state;

			// On Android the files go to Documents under persistentDataPath; the system and ex files
			// keep a backup, the others do not.
			Assert.True(File.Exists(Path.Combine(EngineHost.PersistentDataPath, "Documents", "ObneRix.sys")));
			Assert.True(File.Exists(SaveFiles.Doc("ObneRix.2nd")));
			Assert.True(File.Exists(SaveFiles.Doc("ObneRixEx.sys")) && File.Exists(SaveFiles.Doc("ObneRixEx.2nd")));
			Assert.False(File.Exists(SaveFiles.Doc("Option.2nd")));

			// Changes made on the live objects are not saved.
			SystemData.Account.password = "changed";
			SystemData.Option.enableBGM = true;
			SystemData.Tutorial.nickname = "changed";
			SystemData.State._isCoopQuest = false;

			SystemData.loadData();

			Assert.Equal("200000000007", SystemData.Account.gameuser_id);
			Assert.Equal("secret7", SystemData.Account.password);
			Assert.Equal("code7", SystemData.SystemEx.secret_code);
			Assert.True(SystemData.IsPurchased("ticket7"));
			Assert.False(SystemData.Option.enableBGM);
			Assert.Equal((int)SystemMenuOptionSetting.TouchMode.Swipe, SystemData.Option.modeTouch);
			Assert.Equal("Nick", SystemData.Tutorial.nickname);
			Assert.Equal(SystemData.TutorialInfo.FORCE_MISSION_B, SystemData.Tutorial.forceMission);
			Assert.Equal(new List<int> { 3, 4 }, SystemData.Tutorial.partnerMonsterIdList);
			Assert.Equal(2, SystemData.State._newHaveMonsterNum);
			Assert.Equal(new List<uint> { 5 }, SystemData.State._cashCachaIdList);
			Assert.Equal("key", SystemData.State._continueBattleKey);
			Assert.Equal("pvp", SystemData.State._pvpRequestId);
			Assert.Equal("1,2", SystemData.State._newsIds);
			Assert.True(SystemData.State._isCoopQuest);

			Assert.False(SoundManager.enabledBGM);
			Assert.False(ObnerixMain.isOneTouch);
			Assert.False(BattleQuest.isSendBattleData);

			// A cleared purchase stays cleared after loading.
			SystemData.ClearPurchased("ticket7");
			SystemData.loadData();
			Assert.False(SystemData.IsPurchased("ticket7"));

			SystemData.Option = new SystemData.OptionInfo();
			SystemData.loadData();
		}

		/// <summary>
		/// The system file is read from its backup when the original is missing or damaged, and
		/// each copy is written again from the other; a damaged file without a backup is left
		/// unread.
		/// </summary>
		[Fact]
		public void SystemFileFallsBackToItsBackup()
		{
			SaveFiles.Fresh();
			SystemData.setAccountData("8", "200000000008", "secret8");
			byte[] saved = File.ReadAllBytes(SaveFiles.Doc("ObneRix.sys"));
			Assert.Equal(saved, File.ReadAllBytes(SaveFiles.Doc("ObneRix.2nd")));

			// Original missing.
			File.Delete(SaveFiles.Doc("ObneRix.sys"));
			SystemData.Account.password = "changed";
			SystemData.loadData();
			Assert.Equal("secret8", SystemData.Account.password);
			Assert.Equal(saved, File.ReadAllBytes(SaveFiles.Doc("ObneRix.sys")));

			// Original damaged.
			SaveFiles.Damage("ObneRix.sys");
			SystemData.Account.password = "changed";
			SystemData.loadData();
			Assert.Equal("secret8", SystemData.Account.password);
			Assert.Equal(saved, File.ReadAllBytes(SaveFiles.Doc("ObneRix.sys")));

			// Backup damaged.
			SaveFiles.Damage("ObneRix.2nd");
			SystemData.loadData();
			Assert.Equal("secret8", SystemData.Account.password);
			Assert.Equal(saved, File.ReadAllBytes(SaveFiles.Doc("ObneRix.2nd")));

			// Both gone: the account in memory stays.
			File.Delete(SaveFiles.Doc("ObneRix.sys"));
			File.Delete(SaveFiles.Doc("ObneRix.2nd"));
			SystemData.loadData();
			Assert.Equal("secret8", SystemData.Account.password);

			// The option file has no backup: a damaged one is not read and the options stay.
			SystemData.OptionInfo option = new SystemData.OptionInfo();
			option.enableSe = false;
			SystemData.Option = option;
			SaveFiles.Damage("Option.sys");
			SystemData.loadData();
			Assert.Same(option, SystemData.Option);
			Assert.False(File.Exists(SaveFiles.Doc("Option.2nd")));
		}

		/// <summary>
		/// Files written by older versions: the old system format is read and saved again in the
		/// current one, an older state level fills only the fields it knows, an unknown option
		/// object falls back to the defaults, and ex data of another account is cleared.
		/// </summary>
		[Fact]
		public void OlderSaveFormatsAreMigrated()
		{
			SaveFiles.Fresh();
			SystemData.setSystemExData("other", "code");

			SystemDataDefine.Save_v042 old = new SystemDataDefine.Save_v042();
			old.account.app_id = "9";
			old.account.gameuser_id = "200000000009";
			old.account.password = "secret9";
			Assert.True(SaveFiles.Write(SystemData.systemDataFile, "0.4.2", old, true));

			// What memory holds before loading.
			SystemData.StateInfo live = new SystemData.StateInfo();
			live._newsIds = "stale";
			live._isCoopQuest = true;
			SystemData.State = live;
			SystemData.OptionInfo option = new SystemData.OptionInfo();
			option.enableSe = false;
			SystemData.Option = option;

			SystemDataDefine.State_v01515 oldState = new SystemDataDefine.State_v01515();
			oldState._newHaveMonster = true;
			oldState._notificationId = 4;
			oldState._noStartBattleResponse = true;
			oldState._continueBattleCount = 2;
			oldState._pvpRequestArenaId = "arena";
			Assert.True(SaveFiles.Write(SystemData.stateDataFile, "0.15.15", oldState, false));
			Assert.True(SaveFiles.Write(SystemData.optionDataFile, "9.9.9", "not an option", false));

			SystemData.loadData();

			Assert.Equal("200000000009", SystemData.Account.gameuser_id);
			Assert.Equal("secret9", SystemData.Account.password);
			string version;
			object current = SaveFiles.Read(SystemData.systemDataFile, out version);
			Assert.Equal(SystemData.systemDataVer, version);
			Assert.Equal("secret9", Assert.IsType<SystemDataDefine.Save_v087>(current).account.password);

			Assert.True(SystemData.State._newHaveMonster);
			Assert.Equal(4, SystemData.State._notificationId);
			Assert.True(SystemData.State._noStartBattleResponse);
			Assert.Equal(2, SystemData.State._continueBattleCount);
			Assert.Equal("arena", SystemData.State._pvpRequestArenaId);
			Assert.Equal(string.Empty, SystemData.State._newsIds);
			Assert.False(SystemData.State._isCoopQuest);

			Assert.NotSame(option, SystemData.Option);
			Assert.True(SystemData.Option.enableSe);

			Assert.Equal("9", SystemData.SystemEx.app_id);
			Assert.Equal(string.Empty, SystemData.SystemEx.secret_code);
			current = SaveFiles.Read(SystemData.systemExDataFile, out version);
			Assert.Equal("9", Assert.IsType<SystemDataDefine.SystemExData>(current).app_id);

			SystemData.clearStartBattleInfo();
		}
	}
}
