/*
 * Wraps another IObnerixController and passes each lifecycle, action, game-action and status call
 * to it unchanged, so a subclass can override single virtual members and call base to keep the
 * wrapped behavior. The wrapped controller is set once by the constructor and must be non-null,
 * since every forwarding member uses it directly. OnTime and OnUserGameOver are the exceptions:
 * their bodies are empty and reach the wrapped controller only if a subclass makes them do so.
 */
namespace DRASANEX.ObnerixCore
{
    public class ObnerixControllerDecorator : IGameActionReceiver, IObnerixController
    {
        public ObnerixControllerDecorator(IObnerixController controller)
        {
            mController = controller;
        }

        public virtual void Load()
        {
            mController.Load();
        }

        public virtual void Unload()
        {
            mController.Unload();
        }

        public virtual bool IsLoaded()
        {
            return mController.IsLoaded();
        }

        public virtual void GetEntryPoints()
        {
            mController.GetEntryPoints();
        }

        public virtual void Initialize()
        {
            mController.Initialize();
        }

        public virtual void Destruct()
        {
            mController.Destruct();
        }

        public virtual void OnTime(int totalTimeMs, int deltaTimeMs)
        {
        }

        public virtual void OnAction(IEngineAction action)
        {
            mController.OnAction(action);
        }

        public virtual bool CanHandleGameAction(uint messageId)
        {
            return mController.CanHandleGameAction(messageId);
        }

        public virtual bool HandleGameAction(uint messageId, object pMessage)
        {
            return mController.HandleGameAction(messageId, pMessage);
        }

        public virtual void Process(int totalTimeMs, int deltaTimeMs)
        {
            mController.Process(totalTimeMs, deltaTimeMs);
        }

        public virtual void OnUserGameOver()
        {

        }

        public virtual bool IsDone()
        {
            return mController.IsDone();
        }

        public virtual int GetGameStatus()
        {
            return mController.GetGameStatus();
        }

		public virtual bool IsWaitingCountdown()
		{
			return mController.IsWaitingCountdown ();
		}

        /// <summary>
        /// Protected so subclasses can call members of the wrapped controller that this class does
        /// not forward.
        /// </summary>
        protected IObnerixController mController;
    };
}
