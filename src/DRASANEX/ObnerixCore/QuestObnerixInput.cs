/*
 * Turns raw Unity input into the puzzle's pointer and key events each frame. Touches, or the left
 * mouse button when there are no touches, go to the QuestTouchEventListener singleton. Keys from
 * KeyDefine go to the KeyboardEventListener, where the controller created in the constructor is
 * registered. ChangeTouchMode must run before touches reach any controller: it builds the swipe or
 * one-touch controller and registers it with the touch listener. Release undoes every
 * registration. The class also relays MSG_DATA_INPUT messages back to the core's message server.
 */
using UnityEngine;
using DRASANEX.ObnerixApp;
using DRASANEX.ObnerixQuest;

namespace DRASANEX.ObnerixCore
{
	/// <summary>
	/// パズル画面の入力: 画面のタッチ(マウス)とキーを毎フレーム読み、今の操作方法の
	/// タッチコントローラ(スワイプ: TouchController、ワンタッチ: OneTouchController)と
	/// キーコントローラに渡します.
	/// </summary>
	public class QuestObnerixInput : DRASANEX.Messaging.IHandler
	{
		// マウスで押している指の番号
		private const uint MOUSE_POINTER_ID = 0;

		// 読むキー(KeyDefineのキー)
		private static readonly KeyCode[] INPUT_KEYS =
		{
			(KeyCode)KeyDefine.ROTATE_CW_KEY1, (KeyCode)KeyDefine.ROTATE_CW_KEY2, (KeyCode)KeyDefine.ROTATE_CW_KEY3,
			(KeyCode)KeyDefine.ROTATE_CW_KEY4, (KeyCode)KeyDefine.ROTATE_CW_KEY5,
			(KeyCode)KeyDefine.ROTATE_CCW_KEY1, (KeyCode)KeyDefine.ROTATE_CCW_KEY2, (KeyCode)KeyDefine.ROTATE_CCW_KEY3,
			(KeyCode)KeyDefine.SOFT_DROP_KEY1, (KeyCode)KeyDefine.SOFT_DROP_KEY2,
			(KeyCode)KeyDefine.HARD_DROP_KEY1, (KeyCode)KeyDefine.HARD_DROP_KEY2,
			(KeyCode)KeyDefine.HOLD_KEY1,
			(KeyCode)KeyDefine.MOVE_LEFT_KEY1, (KeyCode)KeyDefine.MOVE_LEFT_KEY2,
			(KeyCode)KeyDefine.MOVE_RIGHT_KEY1, (KeyCode)KeyDefine.MOVE_RIGHT_KEY2,
		};

		private ObnerixBase mBase;
		private TouchControllerBase mTouchController;
		private ObnerixKeyController mKeyController;
		private bool mIsOneTouch;
		private bool mMouseDown;
		/// <summary>
		/// Mouse moves are reported only when the position differs from this value, so a held,
		/// still mouse sends no move events.
		/// </summary>
		private Vector3 mLastMousePosition;

		public QuestObnerixInput(ObnerixBase main)
		{
			mBase = main;
			mKeyController = new ObnerixKeyController();
			SimpleSingletonFromEA<KeyboardEventListener>.Get().RegisterForKeyboardEvent(mKeyController);
			// Registered with the core server, so this object must be released through Release,
			// which removes the handler.
			ObnerixCoreMessaging.GetServer().AddHandler(this, (int)MessageTypes.MSG_DATA_INPUT, false);
		}

		/// <summary>
		/// 画面の部品(ホールドなど)からの入力: 入力の番号をエンジンの入力のメッセージにして送ります.
		/// </summary>
		public bool HandleMessage(int messageId, object pMessage)
		{
			if (messageId != (int)MessageTypes.MSG_DATA_INPUT)
			{
				return false;
			}
			MessageParam<int> param = pMessage as MessageParam<int>;
			if (null != param)
			{
				// The payload's int is sent as a message id of its own with no data. The message
				// counts as handled even when the payload is not a MessageParam<int>.
				ObnerixCoreMessaging.GetServer().MessageSend(param.Param, null);
			}
			return true;
		}

		public bool IsOneTouch { get { return mIsOneTouch; } }

		/// <summary>
		/// 操作方法を切り替えます. 前のコントローラはタッチの登録を外して破棄します.
		/// </summary>
		public void ChangeTouchMode(bool isOneTouch, ObnerixBase main, bool isHoldAvailable)
		{
			if (null != main)
			{
				mBase = main;
			}
			// The old controller is unregistered and destroyed before the new one is built, so
			// only one controller is ever registered.
			ReleaseTouchController();

			mIsOneTouch = isOneTouch;
			if (isOneTouch)
			{
				mTouchController = new OneTouchController(mBase);
			}
			else
			{
				TouchController controller = new TouchController(mBase);
				controller.SetHoldEnable(isHoldAvailable);
				mTouchController = controller;
			}
			// Load runs before registration, so touch events never reach a controller that has not
			// loaded.
			mTouchController.Load();
			if (mTouchController.NeedToRegisterForTouch())
			{
				SimpleSingletonFromEA<QuestTouchEventListener>.Get().RegisterForTouchEvent(mTouchController);
			}
		}

		/// <summary>
		/// 今のタッチを取り消し、コントローラの状態を戻します.
		/// </summary>
		public void TouchControllerReset()
		{
			SimpleSingletonFromEA<QuestTouchEventListener>.Get().ResetTouchEvent();
			// Clearing mMouseDown means a button still held after the reset produces no up or move
			// events until it is pressed again.
			mMouseDown = false;
			if (null != mTouchController)
			{
				mTouchController.ResetTouchState();
			}
		}

		public void TouchControllerActive(bool isActive)
		{
			if (null != mTouchController)
			{
				mTouchController.SetActive(isActive);
			}
		}

		/// <summary>
		/// 1フレームの入力. dropEnableがfalseの間は、ポーズ中に受けるコントローラだけに届きます.
		/// 画面が暗転している間(black)は何も渡しません.
		/// </summary>
		public void Update(bool dropEnable, bool isPause, bool black)
		{
			if (black)
			{
				if (mMouseDown)
				{
					// A pointer held while the screen goes black is cancelled, so it does not stay
					// pressed once input resumes.
					TouchControllerReset();
				}
				return;
			}

			QuestTouchEventListener listener = SimpleSingletonFromEA<QuestTouchEventListener>.Get();
			// When any touch exists, the mouse is not read that frame, so the mouse pointer id 0
			// is never mixed with finger 0.
			if (Input.touchCount > 0)
			{
				for (int i = 0; i < Input.touchCount; ++i)
				{
					Touch touch = Input.GetTouch(i);
					uint id = (uint)touch.fingerId;
					Vector2 pos = touch.position;
					switch (touch.phase)
					{
					case TouchPhase.Began:
						listener.OnPointerDown(null, id, pos.x, pos.y, dropEnable, isPause);
						break;
					case TouchPhase.Moved:
					// A finger held still is forwarded as a move every frame, unlike the mouse,
					// which sends moves only on change.
					case TouchPhase.Stationary:
						listener.OnPointerMove(null, id, pos.x, pos.y, dropEnable, isPause);
						break;
					case TouchPhase.Ended:
						listener.OnPointerUp(null, id, pos.x, pos.y, dropEnable, isPause);
						break;
					case TouchPhase.Canceled:
						listener.OnPointerCancel(null, id, pos.x, pos.y, dropEnable, isPause);
						break;
					}
				}
			}
			else
			{
				Vector3 mouse = Input.mousePosition;
				if (Input.GetMouseButtonDown(0))
				{
					mMouseDown = true;
					mLastMousePosition = mouse;
					listener.OnPointerDown(null, MOUSE_POINTER_ID, mouse.x, mouse.y, dropEnable, isPause);
				}
				else if (mMouseDown && Input.GetMouseButtonUp(0))
				{
					mMouseDown = false;
					listener.OnPointerUp(null, MOUSE_POINTER_ID, mouse.x, mouse.y, dropEnable, isPause);
				}
				else if (mMouseDown && mouse != mLastMousePosition)
				{
					mLastMousePosition = mouse;
					listener.OnPointerMove(null, MOUSE_POINTER_ID, mouse.x, mouse.y, dropEnable, isPause);
				}
			}

			// キーは落下できる間だけ
			if (dropEnable && !isPause)
			{
				KeyboardEventListener keys = SimpleSingletonFromEA<KeyboardEventListener>.Get();
				// Each key gets either a down or an up event per frame, checked in table order.
				foreach (KeyCode key in INPUT_KEYS)
				{
					if (Input.GetKeyDown(key))
					{
						keys.OnKeyDown(null, key);
					}
					else if (Input.GetKeyUp(key))
					{
						keys.OnKeyUp(null, key);
					}
				}
			}
		}

		/// <summary>
		/// 入力をやめます(タッチとキーの登録を外す).
		/// </summary>
		public void Release()
		{
			ObnerixCoreMessaging.GetServer().RemoveHandler(this, (int)MessageTypes.MSG_DATA_INPUT);
			ReleaseTouchController();
			// The key controller is unregistered only once. After Release no keys reach a
			// controller, because only the constructor creates one.
			if (null != mKeyController)
			{
				SimpleSingletonFromEA<KeyboardEventListener>.Get().UnRegisterForKeyboardEvent(mKeyController);
				mKeyController = null;
			}
		}

		private void ReleaseTouchController()
		{
			if (null == mTouchController)
			{
				return;
			}
			SimpleSingletonFromEA<QuestTouchEventListener>.Get().UnRegisterForTouchEvent(mTouchController);
			mTouchController.Unload();
			// Destruct follows Unload; the reference is cleared so a second release does nothing.
			mTouchController.Destruct();
			mTouchController = null;
		}
	}
}
