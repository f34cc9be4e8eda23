/*
 * A receiver that is asked whether it can handle an unsigned message id, then handles it with a
 * payload.
 */
namespace DRASANEX.ObnerixCore
{
	public interface IGameActionReceiver
	{
		bool CanHandleGameAction( uint messageId );
		bool HandleGameAction( uint messageId, object pMessage );
	}
}
