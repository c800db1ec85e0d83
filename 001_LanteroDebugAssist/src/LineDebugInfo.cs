/*
 * One source line's address range: line number, RVA and byte length, linked to its function.
 */
using System;

namespace Lantero.DebugAssist
{
    [Serializable]
    public class LineDebugInfo
    {
        public uint lineNumber;
        public uint RVA;
        public uint blockSize;
        public FuncDebugInfo funcInfo;
    }
}
