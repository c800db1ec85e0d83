using System;

namespace Lantero.DebugAssist
{
    /// <summary>
    /// A simple object to store one receive tracing data.
    /// </summary>
    [Serializable]
    public class ResultPoint : System.IComparable
    {
        /// <summary>
        /// counter value of executed instruciton pointer(time)
        /// </summary>
        public Int64 time;

        /// <summary>
        /// Is the point at boundary 
        /// </summary>
        public byte fboundary;

        public LineDebugInfo lineDebugInfo;

        /// <summary>
        /// Orders points by time; a null or foreign object compares as equal.
        /// </summary>
        public int CompareTo (object obj)
        {
            int rtn = 0;
            if(obj!=null && obj is ResultPoint)
            {
                ResultPoint obj1 = (ResultPoint)obj;
                rtn = this.time.CompareTo(obj1.time);
            }
            return rtn;
        }
    } // end class
}
