/*
 * Extends the mino grid so every placed mino belongs to a group, named by a group id that indexes
 * a fixed pool of MinoGroup objects, one slot per cell. Placing a piece clones its minos into one
 * fresh group; clearing a cell unsets the attachment flags its neighbours hold toward it and
 * splits off group members left with no same-group neighbour. The break methods dissolve
 * multi-mino groups of regular minos into single-mino groups. A slot counts as free while empty,
 * so ids are reused once groups empty out.
 */
using System;
using UnityEngine;

namespace DRASANEX.ObnerixCore
{
    public class GroupMatrix : Matrix
    {
        /// <summary>
        /// One group slot per cell, so even a grid where each cell holds a lone mino has a slot for
        /// each; a 10 by 20 grid gets 200 slots.
        /// </summary>
        protected readonly int     mMaxMinoGroups;
        /// <summary>
        /// Per-group capacity handed to every MinoGroup in the pool; four unless the caller passes
        /// another value.
        /// </summary>
        protected readonly int     mMaxMinoInGroups;

        protected MinoGroup[]      mGroups;

        public GroupMatrix(int matrixColumns, int matrixRows, int maxMinoInGroups = 4)
            : base(matrixColumns, matrixRows)
        {
            mMaxMinoGroups   = matrixColumns * matrixRows;
            mMaxMinoInGroups = maxMinoInGroups;

            mGroups = null;
            // The whole pool is built once here; Reset and group removal empty slots rather than
            // reallocating them.
            mGroups = new MinoGroup[mMaxMinoGroups];

            for (int i = 0; i < mMaxMinoGroups; ++i)
            {
                mGroups[i] = new MinoGroup((sbyte)mMaxMinoInGroups);
            }
        }

        /// <summary>
        /// A mino with group id -1 takes the first free slot; the IsFound check keeps a mino set
        /// again, or already added by Set, from entering its group twice. A null mino skips all
        /// group work and only clears the cell.
        /// </summary>
        public override void SetAt(Mino mino, int col, int row)
        {
            if (mino != null)
            {
                short groupID = mino.GetGroupID();
                if (groupID == -1)
                {
                    groupID = FindFreeMinoGroupID();
                    mino.SetGroupID(groupID);
                }

                if (mGroups[groupID].IsFound(mino) == false)
                    mGroups[groupID].Add(mino);
            }

            base.SetAt(mino, col, row);
        }

        public override void Set(MinoCoordsIterator it, Mino root)
        {
            // One id is taken before the loop: after the first clone is added that slot is no
            // longer empty, so every clone of this piece must share this saved id.
            short groupID = FindFreeMinoGroupID();

            while (it.IsDone() == false)
            {
                int col = it.GetCurrentCol();
                int row = it.GetCurrentRow();
                // The coordinates are read before Iterate advances the iterator, so each clone
                // lands on the cell the iterator pointed at.
                it.Iterate();

                Mino clone = root.Clone();

                mGroups[groupID].Add(clone);
                clone.SetGroupID(groupID);

                // SetAt sees the clone already in its group and does not add it again; it only
                // stores it in the grid.
                SetAt(clone, col, row);
            }

            // One notification per placed piece, after all its cells are filled, rather than one
            // per cell.
            NotifyObservers(MatrixEvents.EventId.minoGroupsChanged);
        }

        public override void Set(MinoCoordsIterator it, Mino[] mino, int minoCount)
        {
            short groupID = FindFreeMinoGroupID();
            int index     = 0;

            while (it.IsDone() == false)
            {
                Debug.Log("G_ID= " + groupID + "/it= " + index);
                int col = it.GetCurrentCol();
                int row = it.GetCurrentRow();
                it.Iterate();

                // The array is read in iterator order, so it must hold at least as many minos as
                // the iterator yields cells, each matching its coordinate's position.
                Mino clone = mino[index].Clone();

                mGroups[groupID].Add(clone);
                clone.SetGroupID(groupID);
                SetLastAddedMinoAt(clone, index);

                SetAt(clone, col, row);

                index++;
            }

            NotifyObservers(MatrixEvents.EventId.minoGroupsChanged);
        }

        public override void ClearMino(int col, int row)
        {
            // Read before clearing, because once the cell is set to null the mino is no longer
            // reachable through the grid.
            Mino clearLocationmino = GetAt(col, row);

            // Passing null skips the group logic in SetAt; the group membership is removed further
            // down.
            SetAt(null, col, row);
            if (clearLocationmino != null)
            {
                // Each case clears the flag that points back at this cell: the neighbour at row +
                // 1 loses its south flag, the one at col + 1 its west flag, the one at row - 1 its
                // first flag, and so on for the diagonals.
                for (var orient = GroupNeighbours.Type.first; orient <= GroupNeighbours.Type.southWest; ++orient)
                {
                    switch (orient)
                    {
                        case GroupNeighbours.Type.first:
                            if (IsValidColumnIndex(col) && IsValidRowIndex(row + 1))
                            {
                                Mino neighbour = GetAt(col, row + 1);
                                if (neighbour != null)
                                    neighbour.SetAttached(GroupNeighbours.Type.south, false);
                            }

                            break;

                        case GroupNeighbours.Type.east:
                            if (IsValidColumnIndex(col + 1) && IsValidRowIndex(row))
                            {
                                Mino neighbour = GetAt(col + 1, row);
                                if (neighbour != null)
                                    neighbour.SetAttached(GroupNeighbours.Type.west, false);

                            }

                            break;

                        case GroupNeighbours.Type.south:
                            if (IsValidColumnIndex(col) && IsValidRowIndex(row - 1))
                            {
                                Mino neighbour = GetAt(col, row - 1);
                                if (neighbour != null)
                                    neighbour.SetAttached(GroupNeighbours.Type.first, false);

                            }

                            break;

                        case GroupNeighbours.Type.west:
                            if (IsValidColumnIndex(col - 1) && IsValidRowIndex(row))
                            {
                                Mino neighbour = GetAt(col - 1, row);
                                if (neighbour != null)
                                    neighbour.SetAttached(GroupNeighbours.Type.east, false);

                            }

                            break;

                        //
                        // ---diagonals
                        //

                        case GroupNeighbours.Type.northWest:
                            if (IsValidColumnIndex(col - 1) && IsValidRowIndex(row + 1))
                            {
                                Mino neighbour = GetAt(col - 1, row + 1);
                                if (neighbour != null)
                                    neighbour.SetAttached(GroupNeighbours.Type.southEast, false);

                            }

                            break;

                        case GroupNeighbours.Type.northEast:
                            if (IsValidColumnIndex(col + 1) && IsValidRowIndex(row + 1))
                            {
                                Mino neighbour = GetAt(col + 1, row + 1);
                                if (neighbour != null)
                                    neighbour.SetAttached(GroupNeighbours.Type.southWest, false);

                            }

                            break;

                        case GroupNeighbours.Type.southEast:
                            if (IsValidColumnIndex(col + 1) && IsValidRowIndex(row - 1))
                            {
                                Mino neighbour = GetAt(col + 1, row - 1);
                                if (neighbour != null)
                                    neighbour.SetAttached(GroupNeighbours.Type.northWest, false);

                            }

                            break;

                        case GroupNeighbours.Type.southWest:
                            if (IsValidColumnIndex(col - 1) && IsValidRowIndex(row - 1))
                            {
                                Mino neighbour = GetAt(col - 1, row - 1);
                                if (neighbour != null)
                                    neighbour.SetAttached(GroupNeighbours.Type.northEast, false);

                            }

                            break;
                    }
                }

                //
                //--- check the case this mino is in a MinoGroup
                //

                short groupID = clearLocationmino.GetGroupID();
                // A group id of -1 marks a mino that belongs to no group, so there is nothing to
                // detach.
                if (groupID != -1)
                {
                    MinoGroup group = GetGroup(groupID);
                    group.Remove(clearLocationmino);

                    //
                    //--- if the group still have more than one mino, we need
                    //    to check if they are still linked together
                    //

                    if (group.GetMinoCount() > 1)
                    {
                        //--- iterate in each direction (from the location of the removed mino)
                        //    and maximum 4 times 
                        for (int or = 0; (or < (int)Orientation.Type.orientationCount && group.GetMinoCount() > 1); or++)
                        {
                            int orientedCol = MatrixUtils.GetRelativeCol(col, (Orientation.Type)or);
                            int orientedRow = MatrixUtils.GetRelativeRow(row, (Orientation.Type)or);

                            Mino oriented_mino = MatrixUtils.GetMino(this, orientedCol, orientedRow);
                            // Only neighbours still in the same group matter; Find returns -1 for
                            // minos outside it.
                            if (oriented_mino != null && group.Find(oriented_mino) != -1)
                            {
                                //--- we found 1 mino still in the group, check if it's isolated
                                bool split = true;
                                // The scan stops at the first same-group neighbour, since one link
                                // is enough to keep the mino in the group.
                                for (int i = 0; (i < (int)Orientation.Type.orientationCount && split != false); ++i)
                                {
                                    int relCol = MatrixUtils.GetRelativeCol(orientedCol, (Orientation.Type)i);
                                    int relRow = MatrixUtils.GetRelativeRow(orientedRow, (Orientation.Type)i);

                                    Mino currentRel_mino = MatrixUtils.GetMino(this, relCol, relRow);
                                    // The cleared cell is already null, so it never counts as a
                                    // link; split stays true only if every direction is empty or
                                    // holds another group's mino.
                                    split = currentRel_mino == null || group.Find(currentRel_mino) == -1;
                                }

                                // Only single isolated minos are moved out; two adjacent survivors
                                // cut off from the rest keep each other linked and stay in the old
                                // group.
                                if (split == true)
                                {
                                    group.Remove(oriented_mino);

                                    short groupId = FindFreeMinoGroupID();

                                    mGroups[groupId].Add(oriented_mino);
                                    oriented_mino.SetGroupID(groupId);

                                    // Each isolated mino is split off while the old group still
                                    // holds more than one. For example, clearing the middle of a
                                    // three-mino line moves one end into a new group and leaves
                                    // the other end alone in the old one.
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Indexes the pool directly with no range check; callers pass ids taken from minos or from
        /// FindFreeMinoGroupID.
        /// </summary>
        public MinoGroup GetGroup(short groupID)
        {
            return mGroups[groupID];
        }

        /// <summary>
        /// Scans every cell and splits each multi-mino group whose first member is regular into one
        /// group per mino, returning the number of extra groups made. For example, a four-mino
        /// group and a two-mino group return 3 + 1 = 4. Once a group is split, its other cells see
        /// single-mino groups and are skipped, so each group is counted once.
        /// </summary>
        public int BreakAllGroupOfRegularMino()
        {
            int minoCount;
            int totalMinoCount = 0;

            for (int row = GetNumRows() - 1; row >= 0; row--)
            {
                for (int col = 0; col < GetNumColumns(); col++)
                {
                    Mino mino = GetAt(col, row);
                    if (mino != null && mino.GetGroupID() != -1)
                    {
                        MinoGroup group = GetGroup(mino.GetGroupID());
                        Mino groupMino = group.Get(0);

                        if (group.GetMinoCount() > 1 && groupMino.GetMinoType() == MinoType.Type.regular)
                        {
                            minoCount = group.GetMinoCount();
                            totalMinoCount = totalMinoCount + minoCount - 1;

                            for (int i = 0; i < minoCount; i++)
                            {
                                // Always taking index 0 drains the old group in order; each
                                // removed mino gets the lowest empty slot, which for the last one
                                // can be its old, now empty, slot.
                                groupMino = group.Get(0);
                                group.Remove(groupMino);

                                groupMino.SetGroupID(FindFreeMinoGroupID());

                                MinoGroup newGroup = GetGroup(groupMino.GetGroupID());
                                newGroup.Add(groupMino);

                                // Only this mino's own flags are cleared here, whereas
                                // BreakRegularMinoFromGroup calls
                                // MatrixUtils.DetachMinoInAllDirection with the cell position.
                                groupMino.SetAttachedInAllDirection(false);
                            }
                        }
                    }
                }
            }
            return totalMinoCount;
        }

        /// <summary>
        /// Moves one regular mino into its own group and detaches it at the given cell; the rest of
        /// its old group stays together even if no longer connected.
        /// </summary>
        public void BreakRegularMinoFromGroup(Mino mino, int col, int row)
        {
            if (mino != null && mino.GetGroupID() != -1)
            {
                MinoGroup group = GetGroup(mino.GetGroupID());

                if (group.GetMinoCount() > 1 && mino.GetMinoType() == MinoType.Type.regular)
                {
                    group.Remove(mino);

                    // The old group held more than one mino, so it is still non-empty after the
                    // removal and the new id always differs from the old one.
                    mino.SetGroupID(FindFreeMinoGroupID());

                    MinoGroup newGroup = GetGroup(mino.GetGroupID());
                    newGroup.Add(mino);

                    MatrixUtils.DetachMinoInAllDirection(this, mino, col, row);
                }
            }
        }

        public override void Reset()
        {
            // The base reset runs first, then every group slot is emptied so all ids become free
            // again.
            base.Reset();

            for (short i = 0; i < mMaxMinoGroups; ++i)
            {
                mGroups[i].Reset();
            }
        }

        //--- overriden from base class
        protected override void OnMinoRead(Mino mino)
        {
            // Matrix hook that adds the mino to the slot named by its stored group id, so that id
            // must be a valid index rather than -1.
            mGroups[mino.GetGroupID()].Add(mino);
        }

        protected short FindFreeMinoGroupID()
        {
            // Returns the lowest-numbered empty slot, or -1 when every slot holds minos.
            for (short i = 0; i < mMaxMinoGroups; i++)
            {
                if (mGroups[i].IsEmpty() == true)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
