/*
 * Observer that is notified through Update with a single integer parameter.
 */
namespace DRASANEX.ObnerixCore
{
	public interface IObserver
	{
		void Update( int param );
	}
}
