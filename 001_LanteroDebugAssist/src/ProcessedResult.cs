using System;
using System.Collections;
using System.Drawing;


namespace Lantero.DebugAssist
{
    public class ExecutePoint
    {
        /// <summary>
        /// Points to a node through its thread's execution array index.
        /// </summary>
        public ProcessedResultNode Node;  //source node
        public int threadIdx = -1;  //index in thread execution array
    }
    public class ThreadItem
    {
        public int threadId;
        /// <summary>
        /// Node that is read from traced file
        /// </summary>
        public ArrayList resultList;

        /// <summary>
        /// Position in resultList up to which nodes have been processed.
        /// </summary>
        public int indexProcesssed;
        /// <summary>
        /// A node with childNodes that is processed from resultList.
        /// </summary>
        public ProcessedResultNode processedResults;
        public Rectangle threadRect;
        public ArrayList openNodeList;
        public ArrayList openExpSignList;
    }
    public class ProcessedResultNode
    {
        /// <summary>
        /// Node type.
        /// </summary>
        public ProcessedResultNodeType nodeType;


        public byte Boundary = 0;
        /// <summary>
        /// Execution data.
        /// </summary>
        public ResultPoint resultData;
        /// <summary>
        /// Index of Line in speed group.
        /// </summary>
        public int Index;

        /// <summary>
        /// childNodes of this nodeParent.
        /// </summary>
        public ArrayList childNodes = new ArrayList(); //member: ProcessedResultNode
        public ProcessedResultNode parentNode;

        public Rectangle Rect;

        public Rectangle expRect;

        public bool isNodeOpen = false;
        public int iOpenFunc = -1; //opened callInfo in resultDataMap(node.resultData.RVA)

        public int sliderPos=-1;
        public ProcessedResultNode()
        {
            Rect = new Rectangle(0, 0, 0, 0);
        }
        /// <summary>
        /// Percentage over its siblings node.
        /// </summary>
        public float GetPercentage()
        {
            float per = 0;
            if(parentNode == null) { return per; }
            if (parentNode.childNodes.Count <=1 ) { return per; }
            if (this.Index >= parentNode.childNodes.Count-1) { return per; }
            Int64 totalT = ((ProcessedResultNode)(parentNode.childNodes[parentNode.childNodes.Count - 1])).resultData.time
                - ((ProcessedResultNode)(parentNode.childNodes[0])).resultData.time;
            Int64 partT = ((ProcessedResultNode)(parentNode.childNodes[Index+1])).resultData.time
                - ((ProcessedResultNode)(parentNode.childNodes[Index])).resultData.time;
            if (totalT <= 0.0000000001)
            {
                return per;
            }
            per = (float)((double)partT / (double)totalT);
            return per;
        }


    }//end class
}
