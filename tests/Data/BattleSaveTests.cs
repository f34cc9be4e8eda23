using ObneRix;
using Xunit;

namespace Tests.Data
{
	public class BattleSaveTests
	{
		/// <summary>
		/// The battle data QuestTop saves before a battle is what Boot resumes: the main file
		/// loads, Rename moves it to the sub file that only a sub load reads, after five loads
		/// without a save the sixth is refused, and a file of another data version is not used.
		/// </summary>
		[Fact]
		public void SavedBattleIsResumedAtBoot()
		{
			SaveFiles.Fresh();
			UserData.InitData("{\"nickname\":\"Resumer\",\"level\":7}", string.Empty);
			QuestParam questParam = new QuestParam();
			questParam.initParam(42, QuestCategory.Normal_e, new QuestData.Info(), new MissionData.Info(), null, null, 5, null, 3);
			BattleInfo.CreateTmpData(BattleInfo.BattleType.normal_e, UserData.GetStatus(), questParam);
			Assert.True(BattleInfo.Save());
			BattleInfo.Clear();

			Assert.True(BattleInfo.Load());
			Assert.Equal("Resumer", BattleInfo.GetData().userInfo.nickname);
			Assert.Equal(7u, BattleInfo.GetData().userInfo.level);
			Assert.Equal(42, BattleInfo.Param.BattleId);
			Assert.Equal(3, BattleInfo.Param.ContinueLimitNum);

			// Boot renames the loaded save: the main file is gone and only a sub load finds it.
			Assert.True(BattleInfo.Rename());
			BattleInfo.Clear();
			Assert.False(BattleInfo.Load());
			Assert.Equal(BattleInfo.ErrorCode.NotFound_e, BattleInfo.Error);
			Assert.True(BattleInfo.ExistsSubData());
			BattleInfo.ChangeLoadSubData(true);
			Assert.True(BattleInfo.Load());
			Assert.Equal(42, BattleInfo.Param.BattleId);
			Assert.True(BattleInfo.Load());
			Assert.True(BattleInfo.Load());
			Assert.False(BattleInfo.Load());
			Assert.Equal(BattleInfo.ErrorCode.LoadLimit_e, BattleInfo.Error);
			BattleInfo.ChangeLoadSubData(false);

			// A save removes the sub file; a file of another data version is not used.
			Assert.True(BattleInfo.Save());
			Assert.False(BattleInfo.ExistsSubData());
			Assert.True(SaveFiles.Write("BattleData", "0.0.9", BattleInfo.GetData(), false, DataCache.TargetDir.LibraryCaches_e));
			Assert.False(BattleInfo.Load());
			Assert.Equal(BattleInfo.ErrorCode.DontUse_e, BattleInfo.Error);

			BattleInfo.AllRemoveSaveData();
		}

		/// <summary>
		/// A battle saved midway comes back with its monsters, conditions and puzzle state, and the
		/// restored random state (as BattleQuest puts it back) draws the numbers the battle would
		/// have drawn.
		/// </summary>
		[Fact]
		public void BattleSavedMidwayResumesWithItsRandomSequence()
		{
			SaveFiles.Fresh();
			RandomGenerator.Initialize(11u);
			RandomGenerator.RandomInstance.Next();
			BattleInfo.CreateTmpData(BattleInfo.BattleType.normal_e, UserData.GetStatus(), null);
			BattleInfo.Data data = BattleInfo.GetData();
			MonsterModel.TmpMonsterStatus hero = new MonsterModel.TmpMonsterStatus();
			hero.hp = 321;
			hero.passiveSkillIdList.Add(9);
			hero.useActCount[3] = 2;
			data.hero = new MonsterModel.TmpMonsterStatus[] { hero };
			data.heroCon = new TeamCondition(MonsterModelData.PartyGroup.Hero_e);
			data.obnerixInfo = new PuzzleData.ObnerixPlayInfo();
			data.obnerixInfo.topOutCount = 2;
			data.pazzle = 4;
			data.randomManager = RandomGenerator.RandomInstance;
			BattleInfo.SetPhase(BattleInfo.BattlePhase.Battle_e);
			Assert.True(BattleInfo.Save());
			uint[] expected = { RandomGenerator.RandomInstance.Next(), RandomGenerator.RandomInstance.Next() };

			BattleInfo.Clear();
			RandomGenerator.Initialize(99u);
			Assert.True(BattleInfo.Load());
			data = BattleInfo.GetData();
			Assert.Equal(BattleInfo.BattlePhase.Battle_e, data.phase);
			Assert.Equal(4, data.pazzle);
			Assert.Equal(321u, data.hero[0].hp);
			Assert.Equal(new int[] { 9 }, data.hero[0].passiveSkillIdList);
			Assert.Equal(2, data.hero[0].useActCount[3]);
			Assert.NotNull(data.heroCon);
			Assert.Equal(2u, data.obnerixInfo.topOutCount);
			RandomGenerator.RandomInstance = data.randomManager;
			Assert.Equal(expected, new uint[] { RandomGenerator.RandomInstance.Next(), RandomGenerator.RandomInstance.Next() });

			BattleInfo.AllRemoveSaveData();
		}
	}
}
