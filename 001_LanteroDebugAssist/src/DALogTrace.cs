using System;
using System.Threading;
using EnvDTE;
using System.Windows.Forms;


namespace Lantero.DebugAssist
{
	public class DALogTrace
	{
		public static void DoLogTrace(DAProcess daProcess, IntPtr Addr, int ProcessId, int ThreadId, byte fBoundary)
		{
			// Returns before reading the clock or writing anything when tracing is off.
			if(!daProcess.theControl.IsTranceOn()) return;

			long TimeNow = daProcess.GetTimeNow();

			//Log message format :
			//Thread ID (4 bytes)
			//Time  (8 bytes)
			//ModuleSerialNum (4 bytes)
			//Offset to the Base address (4 bytes)
			//EntrancePoint(1 bytes)
			//Total : 21 bytes

			//Looking for module
			if(!daProcess.instrumentMap.ContainsKey((object)Addr)) return;
			InstrumentInfo info = (InstrumentInfo)daProcess.instrumentMap[(object)Addr];

			// Offset is relative to the module base, e.g. address 0x401200 in a module based at
			// 0x400000 gives 0x1200.
			IntPtr offset = (IntPtr)((int)Addr - (int)info.module.baseAddr);

			//Log record length - 21 bytes
			byte[] szBuffer = new byte[21];
			
			//Copy Thread ID 4 bytes
			BitConverter.GetBytes(ThreadId).CopyTo(szBuffer,0);

			//Write time 8 bytes
			BitConverter.GetBytes(TimeNow).CopyTo(szBuffer, 4);

			//Copy Serial Num 4 bytes
			BitConverter.GetBytes(info.module.serialNum).CopyTo(szBuffer, 12);

			//Copy Offset info 4 bytes
			BitConverter.GetBytes((int)offset).CopyTo(szBuffer, 16);

			//Write the entrance(fBoundary) info 1 byte
			szBuffer[20] = fBoundary;

			int nBytesWritten;
			// Readers split the pipe into fixed 21-byte records, so field sizes and positions
			// above must stay in step. BitConverter uses machine byte order.
			Win32API.WriteFile(daProcess.hWritePipe, szBuffer, 21, out nBytesWritten, IntPtr.Zero);
		}
		

	}
}
