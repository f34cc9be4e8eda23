/*
 * Forwards every gravity call to the IGravityImpl installed with SetImpl. The only state it keeps
 * itself is a flag telling whether minos have been marked since the last ApplyGravity or reset.
 */
namespace DRASANEX.ObnerixCore
{
	public class Gravity
	{
		public Gravity()
		{
			this.mImpl = null;
			this.mAreMinosMarked = false;
		}

		/// <summary>
		/// Must be called before any other method; until then mImpl is null and each forwarding
		/// call would throw a NullReferenceException.
		/// </summary>
		public void SetImpl(IGravityImpl impl)
		{
			if (this.mImpl != null)
			{
				this.mImpl = null;
			}
			this.mImpl = impl;
		}

		public virtual void MarkFreeFallingMinos(Matrix matrix)
		{
			this.mAreMinosMarked = true;
			this.mImpl.MarkFreeFallingMinos(matrix);
		}

		public virtual bool ApplyGravity(Matrix matrix)
		{
			// Applying gravity consumes the marking, so AreMinosMarkedForFreeFalling reports false
			// until the next MarkFreeFallingMinos.
			this.mAreMinosMarked = false;
			return this.mImpl.ApplyGravity(matrix);
		}

		public virtual bool IsLineClearPossibleAfterGravitation()
		{
			return this.mImpl.IsLineClearPossibleAfterGravitation();
		}

		public virtual bool CanAtLeastOneMinoFall(Matrix matrix)
		{
			return this.mImpl.CanAtLeastOneMinoFall(matrix);
		}

		public virtual bool AreMinosMarkedForFreeFalling()
		{
			return this.mAreMinosMarked;
		}

		public virtual void ResetMinosMarkedForFreeFallingFlag()
		{
			this.mAreMinosMarked = false;
		}
 
		public virtual void Reset(Matrix matrix)
		{
			this.ResetMinosMarkedForFreeFallingFlag();
			this.mImpl.Reset(matrix);
		}
 
 		private IGravityImpl mImpl;
		// Keeps track of whether the minos were marked as free falling.
		private bool mAreMinosMarked;
 
	}
}
