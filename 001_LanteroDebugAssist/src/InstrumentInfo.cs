using System;

namespace Lantero.DebugAssist
{
	/// <summary>
	/// A patched line: the module it belongs to, the block that runs its displaced code, and its
	/// function boundary bits (1 first line, 2 last line).
	/// </summary>
	public class InstrumentInfo
	{
		public DAModule module;
		public IntPtr blockAddr;
		public byte fBoundary;

		public InstrumentInfo(DAModule module, IntPtr blockAddr, byte fBoundary)
		{
			this.module = module;
			this.blockAddr = blockAddr;
			this.fBoundary = fBoundary;
		}
	}
}
