/*
 * Replaces the mino-rain Apply step. It chooses empty cells, queues falling-mino sprites into
 * them, and then switches the inherited state machine to FallMino. Candidates start as the gaps
 * between each column's top mino and the overall top row. Any row that the candidates would fill
 * loses one random candidate. If candidates fall short of the target, rows above the top are added
 * with one random hole each. The list is then shuffled, ordered by row, and turned into sprites
 * until the inherited count reaches the target.
 */
using System.Collections.Generic;
using UnityEngine;
using static DRASANEX.ObnerixCommon.ObnerixUtils;
using DRASANEX.ObnerixCore;

namespace DRASANEX.ObnerixQuest
{
    public class PuzzleSkillBadMinoRain : PuzzleSkillMinoRain
    {
        public PuzzleSkillBadMinoRain(SkillData.Info info, int attribute, QuestEngine engine)
            : base (info, attribute, engine)
        {
        }

        protected override ObnerixCore.State Apply(int deltaTimeMs)
        {
            mMinoSpriteList = new List<MinoSpriteManager.MinoSpriteData>();

            ObnerixCore.State res = ObnerixCore.State.statePuzzleSkill;

            // スキル重ねがけ保険
            mFallMinoNum += 3;

            List<Coord2i> cells = new List<Coord2i>();
            int cellCount = 0;

            int topRow = MatrixUtils.GetTopMinoRow(mMatrix);
            int[] generateRow = new int[mMatrix.GetNumColumns()];

            for (int col = 0; col < mMatrix.GetNumColumns(); ++col)
            {
                int topRowInCol = MatrixUtils.GetTopMinoRowInTargetColumn(mMatrix, col);
                // For each column, holds the row the next sprite will occupy, clamped to 0 through
                // half the matrix height.
                generateRow[col] = Mathf.Clamp(topRowInCol + 1, 0, mMatrix.GetNumRows() / 2);
                for (int row = topRowInCol + 1; row <= topRow; ++row)
                {
                    cells.Add(new Coord2i(col, row));
                    ++cellCount;
                }
            }

            ObnerixRandom rand = new ObnerixRandom();

            // rand is seeded from a value derived from the matrix, and it drives the row trimming,
            // the holes and the colours.
            rand.Seed((uint)QuestMatrixUtils.GetMatrixSeed(mMatrix, true));

            for (int row = 0; row <= topRow; ++row)
            {
                var checkCells = cells.FindAll(p => p.mY == row);

                if (checkCells == null || checkCells.Count <= 0)
                {
                    continue;
                }

                // If filling every candidate would complete the row, one random candidate is
                // dropped. For example, with 8 columns, 5 minos and 3 candidates, 5+3 >= 8, so one
                // candidate is removed and the row keeps a gap.
                if (MatrixUtils.GetMinoNumInTargetRow(mMatrix, row) + checkCells.Count >= mMatrix.GetNumColumns())
                {
                    int deleteIndex = (int)(rand.Rand() % checkCells.Count);

                    cells.RemoveAll(p => p == checkCells[deleteIndex]);
                    --cellCount;
                }
            }

            if (cells.Count < mFallMinoNum)
            {
                int rows = mMatrix.GetNumRows();
                int columns = mMatrix.GetNumColumns();

                // Runs only when candidates are short. It adds empty cells from rows above the top
                // row, skipping one random column per row, until the target is met or the matrix
                // ends.
                for (int row = topRow + 1; row < rows && cellCount < mFallMinoNum; ++row)
                {
                    int hole = (int)(rand.Rand() % columns);
                    for (int col = 0; col < columns; ++col)
                    {
                        if (hole == col)
                            continue;
                        Mino mino = mMatrix.GetAt(col, row);
                        if (mino == null)
                        {
                            cells.Add(new Coord2i(col, row));
                            ++cellCount;
                        }
                    }
                }
            }

            // Swaps each entry with a random one drawn from seededRand. The sort below then orders
            // the candidates by row, lowest first.
            ObnerixRandom seededRand = new ObnerixRandom();
            for (int i = 0; i < cells.Count; ++i)
            {
                Coord2i c = cells[i];
                int random = (int)seededRand.Rand() % cells.Count;
                cells[i] = cells[random];
                cells[random] = c;
            }

            cells.Sort((c1, c2) => {
                return c1.mY - c2.mY;
            });

            int halfTopRow = mMatrix.GetNumRows() / 2;

            // Each sprite raises its column's generateRow by one, so a column that reaches the
            // half row takes no more sprites. mCount caps the total at mFallMinoNum.
            for (int i = 0; i < cells.Count && mCount < mFallMinoNum; ++i)
            {
                if (generateRow[cells[i].mX] >= halfTopRow)
                    continue;

                MinoSpriteManager.MinoSpriteData md = new MinoSpriteManager.MinoSpriteData();
                md.color = (int)(rand.Rand() % 7);
                // Sprites start at the half row and end one row above the target cell in sprite
                // coordinates, while endMatrix names the cell itself.
                md.startPos = new Vector2(cells[i].mX, halfTopRow);
                md.endPos = new Vector2(cells[i].mX, cells[i].mY + 1);
                md.endMatrix = new Vector2(cells[i].mX, cells[i].mY);
                generateRow[cells[i].mX]++;
                md.speed = 200.0f;
                md.accell = 1200.0f;
                md.life = 2.0f;
                md.endEffect = 1;
                // turnSpeed falls in 8..13 or -8..-3, depending on a coin flip.
                md.turnSpeed = Random.value * 5.0f + 8.0f * (Random.value > 0.5f ? 1 : -1);
                md.fadeInTime = 0.15f;
                md.playSE = true;
                mMinoSpriteList.Add(md);

                ++mCount;
            }

            SoundManager.PlaySE(SoundManager.SEID.decide_e);

            mMatrix.NotifyObservers((int)QuestEvent.DirtyAll);
            // Hands off to the inherited FallMino phase with the timer reset.
            mState = InternalState.FallMino;
            mElapsed = 0;
            return res;
        }
    }
}
