/*
 * Holds integer counts and two type fields for a move, with the constructor calling Reset so
 * counts start at zero and both type fields at -1.
 */
namespace DRASANEX.ObnerixCore
{
    public class AISimpleMoveData
    {

        public int numRowsToComplete;
        public int numSpacesBlocked;
        public int numNeighborMinos;
        public int numNeighborEdges;
        public int holdType;
        public int queueType;
        /// <summary>
        /// Reset leaves idealPos untouched, so it keeps its previous value across resets and is 0
        /// only on a new instance.
        /// </summary>
        public int idealPos;

        public AISimpleMoveData()
        {
            Reset();
        }


        public void Reset()
        {
            numNeighborMinos   = 0;
            numNeighborEdges   = 0;
            numRowsToComplete  = 0;
            numSpacesBlocked   = 0;
            holdType = -1;
            queueType = -1;
        }

    }
}
