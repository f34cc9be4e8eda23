using System.IO;
using System.Threading;
using Tests.Support;
using Xunit;

namespace Tests.Data
{
	public class MasterCacheTests
	{
		/// <summary>
		/// GetMasterData fetches every master from the server and keeps it; at the next boot the
		/// loads the scene runs first read each cache back, the version it then sends is current
		/// for the server, and a cache saved under another data version is not used.
		/// </summary>
		[Fact]
		public void MasterDataIsKeptForTheNextBoot()
		{
			using (GameServerProcess server = new GameServerProcess())
			{
				ServerScene scene = new ServerScene(server.BaseUrl);
				SystemData.setAccountData("1", "100000000001", "standin");
				scene.Login();
				GetMasterData.SceneParam param = new GetMasterData.SceneParam();
				param.nextScene = GetMasterData.NEXT_NONE;
				SceneBase master = scene.Controller.LoadScene("GetMasterData", true, param);
				Assert.True(Frames.RunUntil(() => master == null, 60));

				Assert.True(MonsterData.load());
				Assert.True(SkillData.load());
				Assert.True(MonsterLevelUpInfo.load());
				Assert.True(EvolutionCombineData.load());
				Assert.True(AvatarData.load());
				Assert.True(QuestData.InitDataCache());
				Assert.True(GachaList.Load());
				Assert.True(GachaTopicMonsterData.load());
				Assert.True(SkillAIList.load());
				Assert.True(EventMonsterBonusData.load());
				Assert.True(QuestMonsterBonusData.load());
				Assert.True(MonsterTypeCategoryData.load());
				Assert.True(TeamSkillConditionData.load());
				Assert.True(BonusParamData.load());
				Assert.True(EvolutionMaterialViewData.load());
				Assert.True(MissionUserConditionData.load());
				Assert.True(EmoticonData.load());
				Assert.True(MonsterData.ContainsMonster(6));
				// GetMasterData reads the caches back asynchronously.
				int loaded = 0;
				Assert.True(MonsterData.loadAsync());
				Assert.True(Frames.RunUntil(() => 0 != (loaded = MonsterData.waitload()), 10));
				Assert.Equal(1, loaded);

				scene.Post("GetMonsterList", "version", MonsterData.Version);
				Assert.Equal(PacketBase.Result.same_version_e, scene.Code);
				Assert.Equal(PacketBase.Status.complete_e, scene.Packet.status);

				Assert.True(SaveFiles.Write("MonsterList.dat", "0.0.1", new MonsterData.List(), false, DataCache.TargetDir.LibraryCaches_e));
				Assert.False(MonsterData.load());
			}
		}

		/// <summary>
		/// A pack file's entry read in parts: a part the file's buffer already holds is read at
		/// once, and the loader still asks for the next part until the entry is read.
		/// </summary>
		[Fact]
		public void PackEntryReadInPartsAsksForEachNextPart()
		{
			SaveFiles.Fresh();
			byte[] id = System.Text.Encoding.UTF8.GetBytes("entry");
			using (BinaryWriter pack = new BinaryWriter(File.Create(Singleton<FileManager>.GetInstance().LibraryPath + "test.pak")))
			{
				pack.Write("OPAK".ToCharArray()); pack.Write(1); pack.Write(1); pack.Write(2 + id.Length + 12);
				pack.Write((ushort)id.Length); pack.Write(id); pack.Write(16 + 2 + id.Length + 12); pack.Write(300); pack.Write(0u);
				pack.Write(new byte[300]);
			}
			PackFileManager.PackFile packFile = new PackFileManager.PackFile();
			Assert.True(packFile.loadHeaderFromFile("test.pak", false));
			PackFileManager.PackFileLoader loader = new PackFileManager.PackFileLoader(packFile);
			Assert.True(loader.beginLoadDataFromFileId("entry", 100));
			Assert.True(SpinWait.SpinUntil(() => loader.IsNext, 5000));
			Assert.True(loader.updateLoadDataFromFileId());
			Assert.True(SpinWait.SpinUntil(() => loader.IsNext, 5000));
			Assert.True(loader.updateLoadDataFromFileId());
			Assert.True(SpinWait.SpinUntil(() => loader.IsFinished, 5000));
			Assert.Equal(300, loader.MemoryStream.Length);
			loader.cancelLoadDataFromFileId();
		}
	}
}
