// Plays ObnerixMain's part around the quest engine for the engine tests: builds the engine as
// LoadObnerixMain does, passes the input messages on as ObnerixMain.HandleMessage does, and runs
// the input and the engine in its Update as ObnerixMain.Update does.
using System.Collections.Generic;
using DRASANEX.Messaging;
using DRASANEX.ObnerixCore;
using DRASANEX.ObnerixQuest;
using Tests.Support;
using UnityEngine;

namespace Tests.Engine
{
	public class BattleScreen : MonoBehaviour, IHandler
	{
		public QuestEngine Engine;
		/// <summary>The engine's messages to the battle screen that the tests read, in order.</summary>
		public List<KeyValuePair<int, object>> Received = new List<KeyValuePair<int, object>>();

		private QuestObnerixInput mInput;
		private int mModeTouch;
		private bool mOneTouch;
		private bool mTopOutSeen;

		/// <summary>A fresh swipe-mode quest battle on the default 8 x 14 field, its first piece falling.</summary>
		public static BattleScreen Open(uint seed)
		{
			Frames.Fresh();
			ObnerixCoreMessaging.GetServer().AllRemoveHandler();
			int modeTouch = SystemData.Option.modeTouch;
			bool oneTouch = ObnerixMain.isOneTouch;
			bool topOutSeen = SystemData.Tutorial.topOut;
			SystemData.Option.modeTouch = (int)SystemMenuOptionSetting.TouchMode.Swipe;
			ObnerixMain.isOneTouch = false;
			RandomGenerator.Initialize(seed);

			GameSession session = new GameSession();
			session.SetGravity(GravityId.Type.normal);
			session.SetIsUsingOneInputControl(false);
			BattleScreen screen = new GameObject("ObnerixMain").AddComponent<BattleScreen>();
			screen.mModeTouch = modeTouch;
			screen.mOneTouch = oneTouch;
			screen.mTopOutSeen = topOutSeen;
			screen.Engine = (QuestEngine)new QuestEngineBuilder().Build(session, 8, 14, 0, false);
			screen.mInput = new QuestObnerixInput(null);
			for (int id = 1000; id <= 1020; id++)
			{
				ObnerixCoreMessaging.GetServer().AddHandler(screen, id, false);
			}
			foreach (int id in new int[] { 1029, 1033, 1038, 1048, 1091, 1117, 1131 })
			{
				ObnerixCoreMessaging.GetServer().AddHandler(screen, id, false);
			}
			screen.Engine.HandleGameAction(1098u, null);
			screen.RunUntil(() => screen.Engine.GetState() == ObnerixCore.State.stateFalling);
			return screen;
		}

		public bool HandleMessage(int messageId, object pMessage)
		{
			if (ObnerixCoreMessage.IsInputEvent((ObnerixCoreMessage.Id)messageId))
			{
				if (Engine.CanHandleGameAction((uint)messageId))
				{
					Engine.HandleGameAction((uint)messageId, pMessage);
				}
				return false;
			}
			TetriminoLockedDownInfo locked = pMessage as TetriminoLockedDownInfo;
			if (locked != null)
			{
				// the score system resets its result after the message: keep what ObnerixMain read
				TetriminoResult result = new TetriminoResult();
				result.Assign(locked.GetTetriminoResult());
				pMessage = new TetriminoLockedDownInfo(result, locked.IsInBackToBackSequence(), locked.GetComboCount(), locked.GetCascadeLevel());
			}
			Received.Add(new KeyValuePair<int, object>(messageId, pMessage));
			if (messageId == (int)ObnerixMessage.ChangeSkillMode)
			{
				// ChangeSkillMode: the skill goes on to the engine
				Engine.HandleGameAction((uint)messageId, pMessage);
			}
			else if (messageId == (int)BattleMessage.TutorialPause)
			{
				// the top-out notice is shown and the engine waits
				Engine.HandleGameAction((uint)ObnerixCoreMessage.Id.DrawCurrentTetrimino, 0);
			}
			return false;
		}

		private void Update()
		{
			mInput.Update(true, false, false);
			Engine.Process(0, (int)(Time.deltaTime * 1000.0f));
		}

		private void OnDestroy()
		{
			mInput.Release();
			Engine.Destruct();
			SystemData.Option.modeTouch = mModeTouch;
			ObnerixMain.isOneTouch = mOneTouch;
			SystemData.Tutorial.topOut = mTopOutSeen;
		}

		/// <summary>One key press through the key controller: down in one frame, up in the next.</summary>
		public void Key(KeyCode key, int times = 1)
		{
			for (int i = 0; i < times; i++)
			{
				EngineHost.PressKey(key);
				EngineHost.RunFrame();
				EngineHost.ReleaseKey(key);
				EngineHost.RunFrame();
			}
		}

		/// <summary>Runs frames until the condition holds (at most 600 frames).</summary>
		public bool RunUntil(System.Func<bool> condition)
		{
			for (int i = 0; i < 600; i++)
			{
				if (condition())
				{
					return true;
				}
				EngineHost.RunFrame();
			}
			return condition();
		}

		public void Run(int frames)
		{
			for (int i = 0; i < frames; i++)
			{
				EngineHost.RunFrame();
			}
		}

		/// <summary>Lets the current piece lock and waits for the next one to fall.</summary>
		public bool RunToNextPiece()
		{
			return RunUntil(() => Engine.GetState() != ObnerixCore.State.stateFalling && Engine.GetState() != ObnerixCore.State.stateLock)
				&& RunUntil(() => Engine.GetState() == ObnerixCore.State.stateFalling);
		}

		/// <summary>Gives the falling piece the type, as the mino-change skills do.</summary>
		public void Piece(TetriminoId.Type type)
		{
			Engine.ChangeCurrentTetrimino(new sTetriminoInfo(type));
		}

		/// <summary>Fills a row but for the given columns.</summary>
		public void Row(int row, params int[] holes)
		{
			for (int col = 0; col < Engine.Matrix.GetNumColumns(); col++)
			{
				if (System.Array.IndexOf(holes, col) < 0)
				{
					Engine.Matrix.AddMinoAt((int)MinoType.Type.normal, col, row);
				}
			}
		}

		public string Rows(int from, int to)
		{
			string text = "";
			for (int row = from; row >= to; row--)
			{
				for (int col = 0; col < Engine.Matrix.GetNumColumns(); col++)
				{
					Mino mino = Engine.Matrix.GetAt(col, row);
					text += (mino == null) ? "." : (mino.GetMinoType() == MinoType.Type.stock) ? "=" : "#";
				}
				text += (row > to) ? "/" : "";
			}
			return text;
		}

		public int Count(int messageId)
		{
			return Received.FindAll(pair => pair.Key == messageId).Count;
		}

		public List<T> All<T>(int messageId) where T : class
		{
			List<T> list = new List<T>();
			foreach (KeyValuePair<int, object> pair in Received)
			{
				if (pair.Key == messageId && pair.Value is T)
				{
					list.Add((T)pair.Value);
				}
			}
			return list;
		}
	}
}
