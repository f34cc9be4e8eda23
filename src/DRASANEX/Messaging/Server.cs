/*
 * Routes messages by integer id to registered handlers. AddHandler files each handler under an id,
 * MessageSend calls the handlers listed for that id in registration order, and RemoveHandler drops
 * an id's entry once its list empties. Shutdown clears and then nulls the table, after which every
 * method returns without effect and IsHandlerRegistered reports false.
 */
using System.Collections.Generic;

namespace DRASANEX.Messaging
{
	public class Server
	{
		private Dictionary<int, List<IHandler>> mHandlers;

		public Server()
		{
			mHandlers = new Dictionary<int, List<IHandler>>();
		}

		public bool Init()
		{
			return true;
		}

		public bool Shutdown()
		{
			AllRemoveHandler();
			mHandlers = null;
			return true;
		}

		public void AddHandler(IHandler handler, int messageId, bool isWhat)
		{
			if (mHandlers == null)
			{
				return;
			}

			if (handler != null)
			{
				List<IHandler> handlers;
				// Duplicates are not checked, so adding the same handler twice under one id makes
				// MessageSend call it twice per send.
				if (mHandlers.TryGetValue(messageId, out handlers))
				{
					if (handlers != null)
					{
						handlers.Add(handler);
					}
				}
				else
				{
					List<IHandler> newHandlers = new List<IHandler>();
					newHandlers.Add(handler);
					mHandlers.Add(messageId, newHandlers);
				}
			}
		}

		public void RemoveHandler(IHandler handler, int messageId)
		{
			if (handler == null)
			{
				return;
			}

			if (mHandlers == null)
			{
				return;
			}

			List<IHandler> handlers;
			if (mHandlers.TryGetValue(messageId, out handlers))
			{
				if (handlers != null)
				{
					// List.Remove drops only the first match, so a handler added twice needs two
					// removals before the id's entry goes away.
					handlers.Remove(handler);
					if (handlers.Count == 0)
					{
						mHandlers.Remove(messageId);
					}
				}
			}
		}

		public void AllRemoveHandler()
		{
			if (mHandlers == null)
			{
				return;
			}

			foreach (KeyValuePair<int, List<IHandler>> pair in mHandlers)
			{
				pair.Value.Clear();
			}

			mHandlers.Clear();
		}

		public void MessageSend(int messageId, object pMessage)
		{
			if (mHandlers == null || mHandlers.Count == 0)
			{
				return;
			}

			List<IHandler> handlers;
			if (mHandlers.TryGetValue(messageId, out handlers))
			{
				if (handlers != null)
				{
					// Handlers must not add or remove handlers for this same id while being
					// called, because changing a list during foreach throws.
					foreach (IHandler handler in handlers)
					{
						handler.HandleMessage(messageId, pMessage);
					}
				}
			}
		}

		public bool IsHandlerRegistered(IHandler handler, int messageId)
		{
			if (mHandlers == null || mHandlers.Count == 0)
			{
				return false;
			}

			List<IHandler> handlers;
			if (mHandlers.TryGetValue(messageId, out handlers))
			{
				if (handlers != null)
				{
					foreach (IHandler iHandler in handlers)
					{
						// Interfaces have no == overload here, so this is reference identity: only
						// the very same handler object matches.
						if (handler == iHandler)
						{
							return true;
						}
					}
				}
			}
			return false;
		}
	}
}
