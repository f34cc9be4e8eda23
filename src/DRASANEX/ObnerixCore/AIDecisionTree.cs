/*
 * Scores an int feature array by walking a decision tree stored as a flat list of nodes. Each
 * inner node names one array position; the value there, minus one, picks one of ten child slots,
 * each holding the child's distance forward from the node's own list index, with zero meaning no
 * child. The walk starts at entry 0 and returns the score of the last node reached. AddNode
 * appends in order, so a node's list position must match the index it was built with.
 */
using System.Collections.Generic;
#pragma warning disable CS0219 // Some avoid to have unused private variables displayed
namespace DRASANEX.ObnerixCore {
    public class AINode {
        private static readonly int kChildrenCount = 10;

        private int mDataIndexToEvaluate;
        private float mNodeScore;
        /// <summary>
        /// List position of this node, the base child offsets are added to; the parameterless
        /// constructor leaves it 0.
        /// </summary>
        private int mIndex;
        private uint[] mChildrenOffset = new uint[kChildrenCount];


        public AINode() {
            mDataIndexToEvaluate = -1;
            mNodeScore = 0;
            for (int iter = 0; iter < kChildrenCount; iter++) {
                mChildrenOffset[iter] = 0;
            }
        }

        public AINode(int index) {
            mDataIndexToEvaluate = -1;
            mNodeScore = 0;
            for (int iter = 0; iter < kChildrenCount; iter++) {
                mChildrenOffset[iter] = 0;
            }
            mIndex = index;
        }

        public AINode GetChild(List<AINode> nodes, int[] data) {
            // A data index of -1 marks a leaf. Values 1 to 10 map to slots 0 to 9: a node at index
            // 3 reading value 2 uses slot 1, and offset 4 there gives nodes[7]. Values outside
            // 1..10 or an empty slot end the walk.
            int v = (mDataIndexToEvaluate < 0) ? -1 : data[mDataIndexToEvaluate] - 1;
            AINode child = null;

            if ((v < 0) || (kChildrenCount <= v) || (0 == mChildrenOffset[v])) {
                child = null;
            }
            else {
                child = nodes[mIndex + (int)mChildrenOffset[v]];
            }
            return child;
        }

        public float GetNodeScore() {
            return mNodeScore;
        }

        public void SetDataIndex(int dataIndex) {
            mDataIndexToEvaluate = dataIndex;
        }

        public void SetChild(int index, uint childOffset) {
            mChildrenOffset[index] = childOffset;
        }

        public void SetNodeScore(float nodeValue) {
            mNodeScore = nodeValue;
        }

        public int GetChildrenCount() {
            return kChildrenCount;
        }

        public int GetDataIndexToEvaluate() {
            return mDataIndexToEvaluate;
        }

        public uint[] GetChildrenOffset() {
            return mChildrenOffset;
        }

        /// <summary>
        /// Ten uints, a float and a uint: 40 + 4 + 4 = 48 bytes.
        /// </summary>
        public static int GetSize() {
            return (sizeof(uint)) * kChildrenCount +
                   (sizeof(float)) +
                   sizeof(uint);
        }
    }


    public class AIDecisionTree {
        // This 2 ids are the result score of ending up in the file (which is a list of computed nodes from root to leaf = Score report) ex bad = 1
        public const int kGoodId = 1;
        public const int kBadId = 2;

        private uint mNodesCount;
        private List<AINode> mFirstNode;

        public AIDecisionTree() {
            mNodesCount = 0;
            mFirstNode = new List<AINode>();
        }

        public virtual void Destruct() {
            if (null != mFirstNode) {
                mFirstNode.Clear();
                mFirstNode = null;
                mNodesCount = 0;
            }
        }

        public void Read(byte[] data, uint size) {
            // we do nothing for we have no more bin format
        }

        /// <summary>
        /// The tree needs at least one node, since the walk begins at entry 0.
        /// </summary>
        public float GetDataScore(int[] data) {
            float result = 0;
            AINode node = mFirstNode[0];
            while (node != null) {
                result = node.GetNodeScore();
                node = node.GetChild(mFirstNode, data);
            }

            return result;
        }

        public uint GetTreeSize() {
            return 0; //Unused in Unity
        }

        public void AddNode(AINode node) {
            if (null == node) {
                return;
            }
            mFirstNode.Add(node);
            mNodesCount++;
        }
    };
}
#pragma warning restore CS0219 // Some avoid to have unused private variables displayed
