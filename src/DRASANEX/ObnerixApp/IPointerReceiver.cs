/*
 * Pointer callbacks that take integer x and y coordinates and return bools, plus queries for touch
 * registration and whether pausing is allowed.
 */
namespace DRASANEX.ObnerixApp
{
	public interface IPointerReceiver
	{
		bool OnPointerDown( int x, int y );
		bool OnPointerMove( int x, int y );
		bool OnPointerUp( int x, int y );
		bool OnPointerCancel( int x, int y );

		bool NeedToRegisterForTouch();
		bool IsAllowPause();
	}
}
