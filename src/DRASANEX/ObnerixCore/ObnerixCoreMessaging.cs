using DRASANEX.Messaging;

namespace DRASANEX.ObnerixCore
{
	/// <summary>
	/// The one message server of the engine, with the message numbers the views and skills use
	/// beside ObnerixCoreMessage.
	/// </summary>
	public class ObnerixCoreMessaging
	{
		/// <summary>
		/// Server with the short forms the engine code calls (id as enum, no payload).
		/// </summary>
		public class CoreServer : Server
		{
			public void AddHandler(IHandler handler, int messageId)
			{
				AddHandler(handler, messageId, false);
			}

			public void MessageSend(int messageId)
			{
				MessageSend(messageId, null);
			}

			public void MessageSend(ObnerixCoreMessage.Id messageId, object pMessage)
			{
				MessageSend((int)messageId, pMessage);
			}
		}

		public enum Msg
		{
			MSG_UPDATEQUEUETETRIMINO = ObnerixCoreMessage.Id.eTetriminoQueueEnqueued,
		};

		public enum TetriminoMessage
		{
			MoveTetriminoSuccess = ObnerixCoreMessage.Id.eIdTetriminoMove,
			MoveTetriminoFail = ObnerixCoreMessage.Id.eIdTetriminoMoveImpossible,
		};

		public enum DropTetriminoMessage
		{
			StartPredictSprite = 1110,
		};

		public enum AuraEffectMessage
		{
			StartEffect = ObnerixCoreMessage.Id.eIdPuzzleSkillEffect,
		};

		public enum StackEffectMessage
		{
			FinishStackEffect = ObnerixCoreMessage.Id.LineClearedEnd,
		};

		/// <summary>
		/// Battle timer commands: time up and escape (raid).
		/// </summary>
		public enum CommandID
		{
			Qtkmb = 1119,
			Qtesc = 1127,
		};

		public class eMessageType
		{
			public const int kMessageTypeAIGhostMoveUpdate = 1069;
		}

		public const int SKILL_EFFECT_SHOW = (int)ObnerixCoreMessage.Id.eIdPuzzleSkillEffect;
		public const int STATUS_UPDATE = (int)ObnerixCoreMessage.Id.LineClearedEnd;
		public const int MATRIX_UPDATE = (int)ObnerixCoreMessage.Id.eIdMatrixUpdate;
		public const int MATRIX_RIZE = (int)ObnerixCoreMessage.Id.eIdResizeField;

		private static CoreServer sServer = null;

		public static CoreServer GetServer()
		{
			if (sServer == null)
			{
				sServer = new CoreServer();
				sServer.Init();
			}
			return sServer;
		}
	}
}
