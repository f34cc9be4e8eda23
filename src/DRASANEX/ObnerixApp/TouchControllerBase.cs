/*
 * Base pointer receiver whose default handlers do nothing and return false; subclasses override
 * the ones they need. IsActive is the shared on/off switch: SetActive writes it, and each pointer
 * handler in the subclasses returns early while it is false.
 */
namespace DRASANEX.ObnerixApp
{
    public class TouchControllerBase : IPointerReceiver
    {
        /// <summary>
        /// Starts false; both subclasses here set it to true in their constructors.
        /// </summary>
        protected bool IsActive;

        public TouchControllerBase(ObnerixBase main)
        {
        }

        public virtual void Destruct()
        {
        }

        public virtual void Load()
        {
        }

        public virtual void Unload()
        {
        }

        public virtual bool OnPointerDown(int x, int y)
        {
            return false;
        }

        public virtual bool OnPointerMove(int x, int y)
        {
            return false;
        }

        public virtual bool OnPointerUp(int x, int y)
        {
            return false;
        }

        public virtual bool OnPointerCancel(int x, int y)
        {
            return false;
        }

        public virtual bool NeedToRegisterForTouch()
        {
          return true;
        }

        public virtual bool IsAllowPause()
        {
            return false;
        }

        public virtual void SetActive(bool isActive)
        {
            IsActive = isActive;
        }

        public virtual void ResetTouchState()
        {
        }
    }
}
