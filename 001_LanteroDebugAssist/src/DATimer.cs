/*
 * Reads the Windows high-resolution performance counter and turns its raw ticks into nanoseconds,
 * using the counter frequency read once at construction.
 */
#region Using Directives

using System.Runtime.InteropServices;
using System.ComponentModel;

#endregion

namespace Lantero.DebugAssist
{
	internal class DATimer
	{	
		private long tbase,frequency;
		[System.Runtime.InteropServices.DllImport("KERNEL32")]
		private static extern bool QueryPerformanceCounter(out long lpPerformanceCount);

		[System.Runtime.InteropServices.DllImport("Kernel32.dll")]
		private static extern bool QueryPerformanceFrequency(out long lpFrequency);
		private decimal multiplier=1000000000M;

		public DATimer()
		{
			if(!QueryPerformanceFrequency( out frequency ) )
				throw new Win32Exception ();
			QueryPerformanceCounter(out tbase);
		}

		public long Poll()
		{
			long value=0;
			QueryPerformanceCounter(out value);
			// The counter's absolute value is scaled, not its change since construction. At
			// 10,000,000 ticks per second, a value of 20,000,000 gives 2,000,000,000.
			return (long)(value*(double)multiplier/frequency);
		}
	}


}
