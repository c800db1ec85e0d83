/*
 * Classifies one decoded instruction from the bit flags in legacy_type, and keeps its length,
 * bytes, address and the decode structures filled in elsewhere. The three tests read only the
 * flags 2 through 256 and 1024, 2048, 4096, 8192 and 262144; flags 1 and 512 affect none of them.
 */
using System;

namespace Lantero.DebugAssist
{
    //internal data structure for instruction decode
    internal class DAInstruction
    {
        public int Length;
        public int legacy_type;
        public byte[] Buff;

        /// <summary>
        /// True only when none of the flags 2, 4, 8, 16, 32, 64, 128 or 256 is set, so any
        /// instruction that IsRelativeAddr or IsRET reports is never instrumentable.
        /// </summary>
        public bool IsIntrumentable()
        {
            bool bInstr = false;

            if ((legacy_type & 2) == 0 &&
                (legacy_type & 4) == 0 &&
                (legacy_type & 8) == 0 &&
                (legacy_type & 16) == 0 &&
                (legacy_type & 32) == 0 &&
                (legacy_type & 64) == 0 &&
                (legacy_type & 128) == 0 &&
                (legacy_type & 256) == 0
                )
            {
                bInstr = true;
            }

            return bInstr;
        }

        public bool IsRelativeAddr()
        {
            bool bRel = false;

            //find relative jump / call
            if ((legacy_type & 2) != 0 ||
                (legacy_type & 4) != 0 ||
                (legacy_type & 8) != 0 ||
                (legacy_type & 16) != 0 ||
                (legacy_type & 32) != 0 ||
                (legacy_type & 64) != 0 ||
                (legacy_type & 128) != 0 ||
                (legacy_type & 256) != 0)
            {
                //jump to memory is always ignored
                if ((legacy_type & 1024) == 0 &&
                    (legacy_type & 2048) == 0 &&
                    (legacy_type & 4096) == 0 &&
                    (legacy_type & 8192) == 0 &&
                    (legacy_type & 262144) == 0)
                {
                    bRel = true;
                }
            }

            return bRel;
        }

        public bool IsRET()
        {
            bool bRet = false;

            //find return
            if ((legacy_type & 4) != 0 ||
                (legacy_type & 256) != 0)
            {
                bRet = true;
            }

            return bRet;
        }

        //internal data structure for instruction decode
        public ia32_prefixes Prefix = new ia32_prefixes();
        public ia32_locations Locations = new ia32_locations();
        public ia32_memacc mac = new ia32_memacc();
        public ia32_entry entry = new ia32_entry();
        public IntPtr Address;
    }
}
