namespace DRASANEX.ObnerixCore
{
	/// <summary>
	/// Ids of the messages between the engine, its controllers and ObnerixMain. They start at
	/// ObnerixConstants.kFirstObnerixCoreMessage; the inputs hold the block ObnerixMain forwards
	/// to its controller (up to eIdInputLast). Callers also send some of these by number, so the
	/// numbers are fixed here. Names that mean the same message share a value.
	/// </summary>
	public class ObnerixCoreMessage
	{
		public enum Id
		{
			eIdUndefined = -1,

			// Player input (forwarded to the controller).
			eIdFirst = ObnerixConstants.kFirstObnerixCoreMessage,
			eIdInputMove = eIdFirst,
			eIdInputTetriminoPosition = 1001,
			eIdInputRotation = 1002,
			InputRotateLeft = eIdInputRotation,
			eIdInputHardDrop = 1003,
			eIdInputSoftDrop = 1004,
			eIdInputHold = 1005,
			InputHold = eIdInputHold,
			eIdInputGhostClick = 1006,
			eIdInputDirectAccess = 1007,
			eIdInputFlick = 1008,
			eIdInputReverse = 1009,
			eIdInputDirectAccessDone = 1010,
			eIdInputLastOneChoice = 1011,
			eIdToggleAIPlayMode = 1012,
			PointerTouchControlsSuppressMsg = 1013,
			eIdInputSelectGhost = 1014,
			eIdInputLast = eIdInputSelectGhost,

			// Controller changes.
			TutorialGameTouchControllerChange = 1015,
			TutorialGameEasyTouchControllerChange = 1016,
			ZoneChangeMessage = 1017,
			InGamePlayerInputRecycle = 1018,

			// Game flow requests handled by the engine.
			eIdEnterGameScene = 1021,
			eIdStartOrResumeGame = 1023,
			// ObnerixMainWiFi ends its play with 1095 (a top-out's result wait, a network error); 1094 pauses.
			eIdGameEnd = 1095,
			eIdGameReset = 1027,

			// Battle side (ObnerixMain) notices.
			AllClear = 1022,
			TopOut = 1029,
			EnterGameOver = 1033,
			InputLineFix = 1048,
			StockReleasableEggDisp = 1051,
			LineClearedEnd = 1117,

			// Queue.
			eIdTetriminoDequeued = 1034,
			eTetriminoQueueDequeued = eIdTetriminoDequeued,
			eTetriminoQueueEnqueued = 1035,
			messageViewUpdateNext = eTetriminoQueueEnqueued,
			messageSkillHideNext = 1114,

			// Piece life.
			eIdEnterFallingState = 1036,
			TetriminoLocked = 1037,
			eIdLockUpDone = TetriminoLocked,
			eScorePieceLockedDown = TetriminoLocked,
			TetriminoLockedDown = 1038,
			eScoreUpdatePoints = TetriminoLockedDown,

			eIdTetriminoMove = 1039,
			eIdTetriminoMoveImpossible = 1040,
			eIdTetriminoRotation = 1041,
			eIdTetriminoRotationImpossible = 1042,
			eIdTetriminoHeld = 1043,
			eIdTetriminoHeldImpossible = 1044,
			eIdHardDrop = 1045,
			eScoreBackToBackTracked = eIdHardDrop,
			eIdSoftDrop = 1046,
			eComboTracked = eIdSoftDrop,
			eIdRotationSpecialMove = 1047,
			eScoreTetriminoLocked = eIdRotationSpecialMove,
			eIdOneTouchGhostPercentageWhenSelected = 1049,
			eScoreTimeUpdateCurrentTime = eIdOneTouchGhostPercentageWhenSelected,

			// State entries.
			eIdEnterGenerate = 1050,
			eIdEnterFalling = 1052,
			eIdEnterLock = 1053,
			eIdEnterEliminate = 1054,
			eIdEnterGravitation = 1055,
			eIdEnterCompletion = 1057,
			eIdEnterReady = 1059,
			eIdEnterWaiting = 1060,
			eIdEnterGameOver = 1061,
			eIdGameOver = 1063,
			eIdPause = 1024,

			// Line clears.
			eIdLineClearDetected = 1064,
			eIdLineCleared = 1065,
			eScoreCascadeOperationDone = eIdLineCleared,
			eIdLineClearFlash = 1066,
			eIdClearLine = 1067,
			eIdNoLinesCleared = 1071,
			eIdEliminateStateDone = 1072,
			eIdIsAllCleared = 1073,
			eScoreAllClearTracked = eIdIsAllCleared,

			// Score and timer.
			eScoreUpdateLevelGoal = 1074,
			eIdTimerTick = 1075,

			// Matrix views.
			MatrixChanged = 1076,
			TetriminoChanged = 1077,
			eIdMatrixUpdate = 1078,
			eIdResizeField = 1079,

			// Line stack and skills.
			eIdStockReleaseStart = 1080,
			eIdStockEffectStart = 1082,
			eIdPlayQuakeStockDownStart = 1083,
			eIdPlayQuakeStockDownStartStep1 = 1084,
			eIdPlayQuakeStockDownEnd = 1085,
			DrawCurrentTetrimino = 1094,
			eIdPuzzleSkillEffect = 1109,

			// Wi-Fi battle penalties.
			eIdWiFiDisplayAttackTarget = 1096,
			eIdWiFiPenaltyMinoNoticeUpdate = 1097,
			eIdWiFiClearedPenaltyNoticeUpdate = 1098,
			eIdWiFiReceivedPenalty = 1099,
			eIdWiFiNoPenaltyExist = 1100,
			eIdWiFiSendPenaltyComp = 1101,
		};

		/// <summary>
		/// True for the player input block that ObnerixMain hands to its controller.
		/// </summary>
		public static bool IsInputEvent(Id id)
		{
			return id >= Id.eIdFirst && id <= Id.eIdInputLast;
		}

		public static bool IsValid(Id id)
		{
			return id >= Id.eIdFirst;
		}
	}

	/// <summary>
	/// Message payload holding one value.
	/// </summary>
	public class MessageParam<T>
	{
		public T Param;

		public MessageParam(T param)
		{
			Param = param;
		}
	}

	/// <summary>
	/// The game actions the one-input (one-touch) falling state takes and sends; they share the
	/// numbers of the matching core messages.
	/// </summary>
	public class GameActionDefine
	{
		public const int MSG_ONEINPUTCONTROL_RECEIVE_KEYDOWN_LEFT_OR_RIGHT = (int)ObnerixCoreMessage.Id.eIdInputTetriminoPosition;
		public const int MSG_ONEINPUTCONTROL_RECEIVE_DIRECT_ACCESS = (int)ObnerixCoreMessage.Id.eIdInputDirectAccess;
		public const int MSG_ONEINPUTCONTROL_RECEIVE_FLICK = (int)ObnerixCoreMessage.Id.eIdInputFlick;
		public const int MSG_ONEINPUTCONTROL_RECEIVE_REVERSE = (int)ObnerixCoreMessage.Id.eIdInputReverse;
		public const int MSG_ONEINPUTCONTROL_RECEIVE_DIRECT_ACCESS_DONE = (int)ObnerixCoreMessage.Id.eIdInputDirectAccessDone;
		public const int MSG_ONEINPUTCONTROL_RECEIVE_LASTONETCHOICE = (int)ObnerixCoreMessage.Id.eIdInputLastOneChoice;
		public const int MSG_CHEAT_PLAY_ONETOUCH = 1019;
		public const int MSG_COMPETITION_POWER_UP_PLAYER = 1020;
		public const int MSG_CHEAT_RESET_MARATHON_TIMER = 1028;
		public const int MSG_GAMESTATE_CHANGED_FLAGUE = 1030;
		public const int MSG_ONEINPUTCONTROL_SEND_TIMELEFTUPDATED = 1031;
		public const int MSG_ONEINPUTCONTROL_SEND_MEANSTIMERESUMED = 1032;
		public const int MSG_ONEINPUTCONTROL_SEND_FLICK = 1058;
		public const int MSG_SCORE_SOFT_DROP = (int)ObnerixCoreMessage.Id.eIdSoftDrop;
	}

	/// <summary>
	/// Flick directions of the one-touch recycle.
	/// </summary>
	public class RecycleParameter
	{
		public enum Id
		{
			flickNone = 0,
			flickLeft,
			flickRight,
			reverse,
		};
	}

	/// <summary>
	/// Rotation direction carried by eIdTetriminoRotation.
	/// </summary>
	public class TetriminoRotationMessage
	{
		public enum Type
		{
			clockwise = 0,
			counterClockwise,
		};
	}

	/// <summary>
	/// Observer notices of the matrix (NotifyObservers parameters).
	/// </summary>
	public class UpdateNotification
	{
		public enum Id
		{
			first = 0,
			tetriminoMove = first,
			tetriminoSpawn,
			tetriminoSpawnFail,
			tetriminoCurrentChange,
			obnerixResume,
			mattixGravity,
			gameStateIntroduction,
			gameStateReady,
			count,
		};
	}

	/// <summary>
	/// Observer notices of the hold and queue panels.
	/// </summary>
	public class TetriminoPanelUpdate
	{
		public enum Id
		{
			tetrimino = 0,
		};
	}

	public class MatrixMessage
	{
		public enum Event
		{
			eIdMatrixModified = UpdateNotification.Id.count,
		};
	}

	public class MatrixEvents
	{
		public class EventId
		{
			public const int minoGroupsChanged = (int)MatrixMessage.Event.eIdMatrixModified + 1;
		}
	}

	public class MatrixObserver
	{
		public const int MSG_MATRIX_TETRIMINO_MOVE = (int)UpdateNotification.Id.tetriminoMove;
	}
}
