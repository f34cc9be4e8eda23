/*
 * Messaging contract: handle a message given an integer id and an untyped payload, returning a
 * bool.
 */
namespace DRASANEX
{
	namespace Messaging
	{
		public interface IHandler
		{
			bool	HandleMessage( int messageId, object pMessage);
		}
	}
}
