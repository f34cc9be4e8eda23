/*
 * Callbacks that receive a Unity KeyCode for key down, repeat, up and cancel events.
 */
using UnityEngine;

namespace DRASANEX.ObnerixApp
{
	public interface IKeyboardReceiver
	{
		void OnKeyDown( KeyCode key );
		void OnKeyRepeat( KeyCode key );
		void OnKeyUp( KeyCode key );
		void OnKeyCancel( KeyCode key );
	};
}
