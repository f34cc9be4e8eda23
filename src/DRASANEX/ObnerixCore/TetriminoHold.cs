/*
 * Keeps the held piece and whether holding is currently allowed. Swap stores the incoming piece,
 * returns the one held before and sets the hold flag from the designer constants; EnableHold or
 * SetCanHold allow holding again. An empty hold is marked by TetriminoId.Type.typeInvalid, which
 * IsHoldingTetrimino tests through TetriminoId.IsValid. Save and Load copy the held piece's type
 * and colour and the hold flag to and from the play info.
 */
using DRASANEX.DesignerConstants;

namespace DRASANEX.ObnerixCore
{
	public class TetriminoHold : Observable
	{
		sTetriminoInfo mTetriminoInfo;
		bool mCanHold;

		public TetriminoHold()
		{
			mTetriminoInfo.tetriminoType = TetriminoId.Type.typeInvalid;
			mCanHold = true;
		}

		public TetriminoId.Type GetTetriminoType()
		{
			return mTetriminoInfo.tetriminoType;
		}

		public void SetTetriminoType(TetriminoId.Type type)
		{
			mTetriminoInfo.tetriminoType = type;
		}

		public sTetriminoInfo GetTetriminoInfo()
		{
			return mTetriminoInfo;
		}

		public bool IsHoldingTetrimino()
		{
			return TetriminoId.IsValid(GetTetriminoType());
		}

		public void SetTetriminoInfo(sTetriminoInfo tetriminoInfo)
		{
			mTetriminoInfo = tetriminoInfo;
		}

		public sTetriminoInfo Swap(sTetriminoInfo tetriminoInfo)
		{
			// When nothing is held, the returned info carries typeInvalid.
			sTetriminoInfo heldTetriminoInfo = GetTetriminoInfo();
			SetTetriminoInfo(tetriminoInfo);

			// Holding again right away is only allowed when infinite holds are enabled
			mCanHold = DesignerConstantsManager.Get().GetAllowInfiniteHolds();

			return heldTetriminoInfo;
		}

		public bool CanHold()
		{
			return mCanHold;
		}

		public void SetCanHold(bool isHold)
		{
			mCanHold = isHold;
		}

		public void EnableHold()
		{
			mCanHold = true;
		}

		public virtual void Save(PuzzleData.ObnerixPlayInfo playInfo)
		{
			if (playInfo == null)
				return;

			// The hold record is always replaced; when nothing is held its fields keep their
			// defaults, canHold included.
			playInfo.holdTetrimino = new PuzzleData.TetriminoHoldInfo();

			if (mTetriminoInfo.tetriminoType != TetriminoId.Type.typeInvalid)
			{
				playInfo.holdTetrimino.type = mTetriminoInfo.tetriminoType;
				playInfo.holdTetrimino.color = mTetriminoInfo.color;
				playInfo.holdTetrimino.canHold = mCanHold;
			}
		}

		public virtual void Load(PuzzleData.ObnerixPlayInfo playInfo)
		{
			if (playInfo == null)
				return;

			// A saved empty hold changes nothing, so the current piece and hold flag remain.
			if (playInfo.holdTetrimino.type != TetriminoId.Type.typeInvalid)
			{
				mTetriminoInfo = new sTetriminoInfo(playInfo.holdTetrimino.type);
				mTetriminoInfo.color = playInfo.holdTetrimino.color;
				mCanHold = playInfo.holdTetrimino.canHold;
			}
		}
	}
}
