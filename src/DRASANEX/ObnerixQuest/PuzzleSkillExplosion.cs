/*
 * Clears an expanding square of minos around the current tetrimino, one ring at a time, then
 * eliminates the tetrimino. StartApplying checks that a tetrimino is in play and sends the drop
 * effect messages. Explosion then widens the square by one cell per interval until the offset
 * passes half the bomb area. Along the way it sends border effects on message 1109 and clears
 * non-stock minos inside the square. Finally it sets the tetrimino type invalid and returns
 * stateEliminate.
 */
using System;
using DRASANEX.ObnerixCore;
using UnityEngine;

namespace DRASANEX.ObnerixQuest
{
  public class PuzzleSkillExplosion : PuzzleSkillBase
  {
    private PuzzleSkillExplosion.InternalState mState;
    private int mBombArea;
    private int mBombAreaHalf;
    private int mOffsetCount;
    private int mElapsed;
    /// <summary>
    /// Chooses which mino of the current tetrimino is the explosion centre, indexed by the
    /// tetrimino type value.
    /// </summary>
    private readonly Tetrimino.MinoID[] mCenterMinoID = new Tetrimino.MinoID[8]
    {
      Tetrimino.MinoID.minoIDTwo,
      Tetrimino.MinoID.minoIDTwo,
      Tetrimino.MinoID.minoIDTwo,
      Tetrimino.MinoID.minoIDThree,
      Tetrimino.MinoID.minoIDTwo,
      Tetrimino.MinoID.minoIDTwo,
      Tetrimino.MinoID.minoIDTwo,
      Tetrimino.MinoID.minoIDTwo
    };
    private int mExplosionTime = 200;

    public PuzzleSkillExplosion(
      SkillData.Info info,
      int attribute,
      QuestEngine engine)
      : base(info.effectType1, info.skillId, attribute, engine)
    {
      this.mState = PuzzleSkillExplosion.InternalState.Explosion;
      this.mBombArea = (int) info.effectRandom1;
      this.mBombAreaHalf = this.mBombArea / 2;
      this.mOffsetCount = 0;
      // Spreads the rings over the bomb size: bomb area 5 gives a half of 2 and an interval of
      // 1000 / 4 = 250 ms.
      this.mExplosionTime = 1000 / (this.mBombAreaHalf + 2);
      // Starting at one full interval makes the first ring, the centre cell alone, fire on the
      // first update.
      this.mElapsed = this.mExplosionTime;
    }

    public override ObnerixCore.ObnerixCore.State StartApplying(object param)
    {
      TetriminoId.Type tetriminoType = this.mEngine.GetTetriminoManager().GetTetriminoType();
      if (tetriminoType == TetriminoId.Type.typeInvalid)
      {
        // With no tetrimino in play the skill ends at once without any explosion.
        this.mIsDone = true;
        this.mState = PuzzleSkillExplosion.InternalState.Apply;
        return ObnerixCore.ObnerixCore.State.stateFalling;
      }
      ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend(1110, new DropTetriminoEffectInfo());
      ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend(1110, new DropTetriminoEffectInfo(true, Color.white, (int) this.mType));
      return ObnerixCore.ObnerixCore.State.stateFalling;
    }

    public override void StopApplying()
    {
      ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend(1110, new DropTetriminoEffectInfo(false, Color.white, (int) this.mType));
    }

    public override ObnerixCore.ObnerixCore.State UpdateState(int deltaTimeMs)
    {
      ObnerixCore.ObnerixCore.State state = ObnerixCore.ObnerixCore.State.statePuzzleSkill;
      switch (this.mState)
      {
        case PuzzleSkillExplosion.InternalState.Explosion:
          state = this.Explosion(deltaTimeMs);
          break;
      }
      return state;
    }

    private ObnerixCore.ObnerixCore.State Explosion(int deltaTimeMs)
    {
      ObnerixCore.ObnerixCore.State state = ObnerixCore.ObnerixCore.State.statePuzzleSkill;
      this.mElapsed += deltaTimeMs;
      if (this.mElapsed >= this.mExplosionTime)
      {
        this.mElapsed -= this.mExplosionTime;
        TetriminoId.Type tetriminoType = this.mEngine.GetTetriminoManager().GetTetriminoType();
        Tetrimino currentTetrimino = this.mEngine.GetTetriminoManager().GetCurrentTetrimino(false);
        int minoCol = currentTetrimino.GetMinoCol(this.mCenterMinoID[(int) tetriminoType]);
        int minoRow = currentTetrimino.GetMinoRow(this.mCenterMinoID[(int) tetriminoType]);
        // Each tick walks the whole square of radius mOffsetCount, so cells cleared on earlier
        // ticks are visited again.
        for (int row = minoRow + this.mOffsetCount; row >= minoRow - this.mOffsetCount; --row)
        {
          for (int index = minoCol - this.mOffsetCount; index <= minoCol + this.mOffsetCount; ++index)
          {
            if (this.mMatrix.IsValidColumnIndex(index) && this.mMatrix.IsValidRowIndex(row))
            {
              // Effects are sent only for border cells of the current square that lie inside the
              // matrix.
              if (row == minoRow + this.mOffsetCount || row == minoRow - this.mOffsetCount || index == minoCol + this.mOffsetCount || index == minoCol - this.mOffsetCount)
              {
                PuzzleSkillEffectInfo effectInfo = new PuzzleSkillEffectInfo(3, (object) new Vector2((float) index, (float) (row + 1)));
                ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend(1109, effectInfo);
              }
              Mino at = this.mMatrix.GetAt(index, row);
              if (at != null)
              {
                // Stock minos survive the blast; only other mino types are removed.
                if (at.GetMinoType() != MinoType.Type.stock)
                  this.mMatrix.SetAt((Mino) null, index, row);
              }
              else
                continue;
            }
          }
        }
        ++this.mOffsetCount;
        this.mMatrix.NotifyObservers(10);
      }
      // Rings run for offsets 0 through mBombAreaHalf, so bomb area 5 makes three rings before
      // this branch is taken.
      if (this.mOffsetCount > this.mBombAreaHalf)
      {
        this.mMatrix.NotifyObservers(6);
        ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend(1037, null);
        this.mEngine.TetriminoManager.SetTetriminoType(TetriminoId.Type.typeInvalid);
        this.mIsDone = true;
        state = ObnerixCore.ObnerixCore.State.stateEliminate;
      }
      // Sent on every call, including calls where no ring fires and the final one.
      ObnerixCore.ObnerixCoreMessaging.GetServer().MessageSend(1110, new DropTetriminoEffectInfo(false, Color.white, (int) this.mType));
      return state;
    }

    public override void Resume(object data)
    {
      if (data == null)
        return;
      PuzzleData.PuzzleSkillInfo puzzleSkillInfo = data as PuzzleData.PuzzleSkillInfo;
      if (puzzleSkillInfo == null)
        return;
      this.mId = puzzleSkillInfo.id;
      this.mType = (SkillData.SkillType) puzzleSkillInfo.type;
      this.mTurnCount = puzzleSkillInfo.turn;
      this.mAttribute = puzzleSkillInfo.attribute;
      // Resuming re-runs StartApplying, which ends the skill at once if no tetrimino is in play.
      this.StartApplying((object) null);
    }

    private enum InternalState
    {
      Apply,
      DropWait,
      Explosion,
    }
  }
}
