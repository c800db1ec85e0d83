namespace Lantero.DebugAssist
{
    public class LoopRange
    {
        public ProcessedResultNode loopHeader;
        public int startLine = -1;
        public int endLine  = -1;
        public LoopRange(int s, int e)
        {
            startLine = s; endLine = e;
        }

        /// <summary>
        /// Check if the object is within the source range
        /// </summary>
        public bool IsInside(LoopRange obj)
        {
            bool bInside = false;
            if (obj == null) { return bInside; }
            // True when this range lies within obj, bounds inclusive; a null obj gives false.
            if (startLine >= obj.startLine && endLine <= obj.endLine)
            {
                bInside = true;
            }
            return bInside;
        }

        /// <summary>
        /// Check if the object and the source range start at the same line
        /// </summary>
        public bool IsEqual(LoopRange obj)
        {
            bool bEquival = false;
            if (obj == null) { return bEquival; }
            // Only start lines are compared, so ranges with different ends still count as equal.
            if (startLine == obj.startLine)
            {
                bEquival = true;
            }
            return bEquival;
        }
    }
}
