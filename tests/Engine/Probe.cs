using System;
using DRASANEX.ObnerixCore;
using DRASANEX.ObnerixQuest;
using Tests.Support;
using Xunit;
using Xunit.Abstractions;

namespace Tests.Engine
{
	public class Probe
	{
		private readonly ITestOutputHelper mOut;
		public Probe(ITestOutputHelper o) { mOut = o; }

		[Fact]
		public void Run()
		{
			Frames.Fresh();
			ObnerixCoreMessaging.GetServer().AllRemoveHandler();
			SystemData.Option.modeTouch = (int)SystemMenuOptionSetting.TouchMode.Swipe;
			RandomGenerator.Initialize(7u);
			GameSession session = new GameSession();
			session.SetGravity(GravityId.Type.normal);
			session.SetIsUsingOneInputControl(false);
			QuestEngine engine = (QuestEngine)new QuestEngineBuilder().Build(session, 8, 14, 0, false);
			engine.HandleGameAction(1098u, null);
			for (int i = 0; i < 5; i++)
			{
				engine.Process(0, 33);
				mOut.WriteLine(engine.GetState() + " " + engine.TetriminoManager.GetTetriminoType());
			}
			Tetrimino t = engine.TetriminoManager.GetCurrentTetrimino(false);
			for (int m = 0; m < 4; m++) mOut.WriteLine("mino " + t.GetMinoCol((Tetrimino.MinoID)m) + "," + t.GetMinoRow((Tetrimino.MinoID)m));
			engine.HandleGameAction(1003u, new MessageParam<int>(0));
			mOut.WriteLine("after hd " + engine.GetState());
			for (int i = 0; i < 40; i++)
			{
				engine.Process(0, 33);
				mOut.WriteLine(engine.GetState() + " " + engine.TetriminoManager.GetTetriminoType());
			}
			Matrix mx = engine.Matrix;
			for (int r = mx.GetNumRows() - 1; r >= 0; r--)
			{
				string s = r.ToString("00") + " ";
				for (int c = 0; c < mx.GetNumColumns(); c++) s += mx.GetAt(c, r) == null ? "." : "#";
				mOut.WriteLine(s);
			}
		}
	}
}
