/*
 * The native layer is exercised directly. PE headers written to temp files are read back by
 * GetModuleProperty, the Win32 debug-event structures are checked against their native field
 * offsets, and blocks built by NativeWrapper are disassembled with Iced and compared as text. The
 * hosted tests run commands through Invoke and read the DAProcess fields: the trace base time, a
 * source lookup without debug data, and a start-process run. That run is followed by trace records
 * sent through both the anonymous pipe and the named pipe. WaitFor pumps the UI thread while it
 * polls, since records and message boxes arrive from worker threads.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Iced.Intel;
using Xunit;

namespace Lantero.DebugAssist.Tests
{
	/// <summary>The Windows layer: module headers, instrumentation blocks, the trace pipes, starting a process.</summary>
	public class NativeTests
	{
		/// <summary>
		/// Builds a minimal PE: "MZ" at 0, e_lfanew at offset 60 pointing to 0x80, the PE signature
		/// there, and the optional-header magic 4 + 20 bytes later at 0x98 (0x10b for PE32, 0x20b
		/// for PE32+).
		/// </summary>
		private static string WritePe(short magic, bool managed)
		{
			byte[] pe = new byte[0x200];
			pe[0] = (byte)'M'; pe[1] = (byte)'Z';
			BitConverter.GetBytes(0x80).CopyTo(pe, 60);
			BitConverter.GetBytes(0x00004550).CopyTo(pe, 0x80);
			BitConverter.GetBytes(magic).CopyTo(pe, 0x98);
			// Data directories start 96 bytes into a PE32 optional header and 112 into PE32+.
			// Entry 14, at 8 bytes each, is the CLR header, so for PE32 it sits at 0x98 + 96 + 112
			// = 0x168.
			int clrDirectory = 0x98 + (magic == 0x20b ? 112 : 96) + 14 * 8;
			if (managed)
			{
				// A nonzero CLR directory entry makes the module managed, which GetModuleProperty
				// reports as bNative False.
				BitConverter.GetBytes(0x2008).CopyTo(pe, clrDirectory);
				BitConverter.GetBytes(0x48).CopyTo(pe, clrDirectory + 4);
			}
			string file = Path.GetTempFileName();
			File.WriteAllBytes(file, pe);
			return file;
		}

		private static string Describe(string file)
		{
			ModuleProp prop;
			NativeWrapper.GetModuleProperty(file, out prop);
			return prop.bValidPE + " " + prop.bNative + " " + prop.Target;
		}

		[Fact]
		public void ModulePropertiesComeFromThePeHeaders()
		{
			Assert.Equal("True True CPU_32", Describe(WritePe(0x10b, false)));
			Assert.Equal("True True CPU_64", Describe(WritePe(0x20b, false)));
			Assert.Equal("True False CPU_32", Describe(WritePe(0x10b, true)));
			string text = Path.GetTempFileName();
			// Text that does not start with MZ must be rejected: the call returns false and
			// bValidPE stays false.
			File.WriteAllText(text, "not a module at all, just some text that is long enough to hold a DOS header....");
			Assert.False(NativeWrapper.GetModuleProperty(text, out ModuleProp prop));
			Assert.False(prop.bValidPE);
			// The runtime module the build makes is a native 32-bit Windows DLL.
			Assert.Equal("True True CPU_32", Describe(NativeWrapper.GetRuntimeModulePath()));
		}

		[Fact]
		public void DebugEventsHaveTheirNativeLayout()
		{
			// DEBUG_EVENT's code, process id and thread id take 12 bytes. The 64-bit union holds
			// pointers and is aligned to 16, while the 32-bit one stays at 12.
			Assert.Equal(12, (int)System.Runtime.InteropServices.Marshal.OffsetOf(typeof(DebugEvent32), "union"));
			Assert.Equal(16, (int)System.Runtime.InteropServices.Marshal.OffsetOf(typeof(DebugEvent64), "union"));
			int pointer = IntPtr.Size;
			// These offsets follow this process's pointer size. Two DWORDs and a pointer come
			// before ExceptionAddress; four handles or pointers, two DWORDs and lpThreadLocalBase
			// come before lpStartAddress; and hFile comes before lpBaseOfDll.
			Assert.Equal(8 + pointer, (int)System.Runtime.InteropServices.Marshal.OffsetOf(typeof(EXCEPTION_RECORD), "ExceptionAddress"));
			Assert.Equal(5 * pointer + 8, (int)System.Runtime.InteropServices.Marshal.OffsetOf(typeof(CREATE_PROCESS_DEBUG_INFO), "lpStartAddress"));
			Assert.Equal(pointer, (int)System.Runtime.InteropServices.Marshal.OffsetOf(typeof(LOAD_DLL_DEBUG_INFO), "lpBaseOfDll"));
		}

		/// <summary>
		/// Decodes 32-bit code starting at ip, one NASM-syntax line per instruction with an h hex
		/// suffix, until the decoder's IP passes the end of the bytes.
		/// </summary>
		private static List<string> Disassemble(byte[] code, uint ip)
		{
			List<string> text = new List<string>();
			Decoder decoder = Decoder.Create(32, new ByteArrayCodeReader(code), ip);
			NasmFormatter formatter = new NasmFormatter();
			formatter.Options.HexSuffix = "h";
			while (decoder.IP < ip + (uint)code.Length)
			{
				StringOutput output = new StringOutput();
				formatter.Format(decoder.Decode(), output);
				text.Add(output.ToStringAndReset());
			}
			return text;
		}

		[Fact]
		public void ALineStartingWithPlainInstructionsGetsALoggingBlock()
		{
			// The bytes are mov eax,[ebp+8] (3 bytes), push ebx (1), mov ecx,5 (5) and ret (1):
			// ten bytes and four instructions at 0x401000.
			byte[] code = { 0x8B, 0x45, 0x08, 0x53, 0xB9, 0x05, 0x00, 0x00, 0x00, 0xC3 };
			List<DAInstruction> instrs = NativeWrapper.DecodeInstructions(code, 0x401000, 10);
			Assert.Equal(4, instrs.Count);
			// Whole instructions are taken until they cover the 5 bytes of a rel32 jmp. 3 + 1 = 4
			// falls short and mov ecx,5 brings it to 9, so three are displaced.
			List<DAInstruction> displaced = NativeWrapper.SelectDisplaced(instrs, 10);
			Assert.Equal(3, displaced.Count);
			Assert.Null(NativeWrapper.SelectDisplaced(instrs, 6));      // the 5 bytes must lie within the line
			byte[] block = NativeWrapper.BuildLogBlock(0x500000, displaced, 0x10001000, 2, 0x1000, 1);
			// Registers and flags are saved around the call, and its three arguments are pushed
			// last first and removed with add esp,0Ch (3 × 4 bytes). The displaced instructions
			// then run, and the jmp resumes at 0x401009, just past them.
			Assert.Equal(new[] {
				"pusha", "pushf", "push 1", "push 1000h", "push 2", "call 10001000h", "add esp,0Ch", "popf", "popa",
				"mov eax,[ebp+8]", "push ebx", "mov ecx,5", "jmp 00401009h" }, Disassemble(block, 0x500000).ToArray());
		}

		[Fact]
		public void BranchesAndReturnsGetATrapBlockReEncodedForItsAddress()
		{
			// call 00402000h; jmp short 00401012h; ret
			List<DAInstruction> call = NativeWrapper.DecodeInstructions(new byte[] { 0xE8, 0xFB, 0x0F, 0x00, 0x00 }, 0x401000, 5);
			// E8 with rel32 0xFFB at 0x401000 targets 0x401005 + 0xFFB = 0x402000. It is not
			// instrumentable, so SelectDisplaced gives null for it.
			Assert.True(call[0].IsRelativeAddr());
			Assert.False(call[0].IsIntrumentable());
			Assert.Null(NativeWrapper.SelectDisplaced(call, 5));
			// The trap block re-encodes the call for 0x500000 so it still reaches 0x402000, then
			// jumps back to 0x401005, the next original instruction.
			Assert.Equal(new[] { "call 00402000h", "jmp 00401005h" }, Disassemble(NativeWrapper.BuildTrapBlock(0x500000, call[0]), 0x500000).ToArray());

			List<DAInstruction> jump = NativeWrapper.DecodeInstructions(new byte[] { 0xEB, 0x10 }, 0x401000, 2);
			Assert.True(jump[0].IsRelativeAddr());
			// EB 10 targets 0x401002 + 0x10 = 0x401012, which is kept after the move, and the
			// block then returns to 0x401002.
			Assert.Equal(new[] { "jmp 00401012h", "jmp 00401002h" }, Disassemble(NativeWrapper.BuildTrapBlock(0x500000, jump[0]), 0x500000).ToArray());

			List<DAInstruction> ret = NativeWrapper.DecodeInstructions(new byte[] { 0xC3 }, 0x401000, 1);
			Assert.True(ret[0].IsRET());
			Assert.False(ret[0].IsRelativeAddr());
			// A ret gets no jump back, since control never falls through it.
			Assert.Equal(new[] { "ret" }, Disassemble(NativeWrapper.BuildTrapBlock(0x500000, ret[0]), 0x500000).ToArray());

			List<DAInstruction> indirect = NativeWrapper.DecodeInstructions(new byte[] { 0xFF, 0x10 }, 0x401000, 2);   // call [eax]
			// call [eax] reads its target from memory, so it is neither relative nor a return.
			Assert.False(indirect[0].IsRelativeAddr());
			Assert.False(indirect[0].IsRET());
		}

		[Fact]
		public void StartTraceTakesItsBaseTimeOnce()
		{
			HostedPackage hp = HostedPackage.Load();
			DAProcess proc = hp.Control.Field<DAProcess>("daProcess");
			// Command 352 turns tracing on and sets a nonzero lTraceBaseTime.
			hp.Invoke(352);
			long baseTime = proc.lTraceBaseTime;
			Assert.NotEqual(0, baseTime);
			Assert.True(hp.Control.IsTranceOn());
			hp.Invoke(368);
			Thread.Sleep(10);
			// After command 368 and a 10 ms pause, running 352 again must keep the first base time
			// while the clock moves past it.
			hp.Invoke(352);
			Assert.Equal(baseTime, proc.lTraceBaseTime);
			Assert.True(proc.GetTimeNow() > baseTime);
		}

		[Fact]
		public void SourceLinesOfAModuleWithoutDebugDataAreNotFound()
		{
			HostedPackage hp = HostedPackage.Load();
			DAProcess proc = hp.Control.Field<DAProcess>("daProcess");
			// The module's file and PDB folder don't exist, so no debug data loads and the lookup
			// must fail with line -1.
			proc.selectedModules["Sample"] = new ModuleDebugInfo { Name = "Sample", fullPath = "/nowhere/Sample.exe", dbgAltFolder = "/nowhere/pdb" };
			string file, func;
			int line;
			Assert.False(proc.diaProcessor.GetSourceLineFromRVA("Sample", (IntPtr)0x1000, out file, out line, out func));
			Assert.Equal(-1, line);
		}

		private static void WaitFor(Func<bool> condition)
		{
			// The UI thread keeps handling its messages meanwhile, so its dialog drivers answer.
			for (int i = 0; i < 200 && !condition(); i++)
			{
				Ui.Run(Application.DoEvents);
				Thread.Sleep(25);
			}
			// After 200 polls 25 ms apart, about 5 seconds, the condition is asserted once more,
			// so a timeout fails the test.
			Assert.True(condition());
		}

		/// <summary>Written to the named pipe as the runtime module does; kept open as the runtime keeps it.</summary>
		private static FileStream runtimePipe;

		[Fact]
		public void StartProcessEndsInTheCreateProcessErrorAndTracePipesCarryRecords()
		{
			HostedPackage hp = HostedPackage.Load();
			DAProcess proc = hp.Control.Field<DAProcess>("daProcess");
			// With no start program set, command 288 only shows this message.
			Dialogs none = hp.Invoke(288);
			Assert.Equal(new[] { "Startup program is not set. Make sure trace settings are complete in Setup Trace Scope Windows." }, none.Messages.ToArray());

			hp.Invoke(272, f => { f.Find<TextBox>("txtStartProg").Text = "/bin/true"; f.Find<Button>("btnOK").PerformClick(); });
			Dialogs start = null;
			// This Dialogs is created on the UI thread before the start, so it answers with OK the
			// message box that the worker thread raises.
			Ui.Run(() => start = new Dialogs(f => f.Find<Button>("btnOK").PerformClick()));
			hp.Invoke(288, f => f.Find<Button>("btnOK").PerformClick());
			WaitFor(() => start.Messages.Count == 1);      // the worker thread's message box was answered
			// The start reaches debug-info loading, then ends in the create-process error.
			Assert.Contains("Loading debug infomation for all selected modules...", proc.msgBuffer);
			Assert.Contains("Error: Create process failed.", proc.msgBuffer);
			Ui.Run(() => start.Dispose());
			Assert.False(hp.Control.IsProcessRunning());

			// A breakpoint hit logged by the debugger reaches the results through the anonymous pipe.
			hp.Invoke(352);
			// The hit at 0x401000 lies 0x1000 = 4096 past the module base 0x400000, and the line
			// map key pairs the module's serial number 0 with that RVA.
			DAModule module = new DAModule { Name = "Sample.exe", baseAddr = (IntPtr)0x400000, serialNum = 0 };
			FuncDebugInfo func = new FuncDebugInfo { Name = "main", fileInfo = new FileDebugInfo { Name = Path.Combine(hp.SolutionDir, "main.cpp") } };
			proc.lineInfoMap["0_4096"] = new LineDebugInfo { lineNumber = 5, RVA = 4096, funcInfo = func };
			proc.instrumentMap[(IntPtr)0x401000] = new InstrumentInfo(module, (IntPtr)0x500000, 1);
			// Logs a hit at that address from thread 4242, which must later appear in threadList.
			DALogTrace.DoLogTrace(proc, (IntPtr)0x401000, 1, 4242, 1);
			WaitFor(() => hp.Control.Field<System.Collections.ArrayList>("theTraceDataPoolTrap").Count == 1);

			// The runtime module connects to the named pipe, sends its five addresses, then a chunk.
			runtimePipe = new FileStream("/tmp/daassittracepipe_&_", FileMode.Open, FileAccess.Write);
			// Five addresses, 0x10000 to 0x50000; the second becomes RTLogFuncAddr, as checked
			// below.
			byte[] header = new byte[20];
			for (int i = 0; i < 5; i++)
				BitConverter.GetBytes((uint)(0x10000 * (i + 1))).CopyTo(header, 4 * i);
			runtimePipe.Write(header, 0, 20);
			byte[] chunk = new byte[21000];
			// The record at the start of the chunk holds thread 4343, a time 500 after the base,
			// then 0 and 4096 as in the line map key, and a byte of 1.
			BitConverter.GetBytes(4343).CopyTo(chunk, 0);
			BitConverter.GetBytes(proc.lTraceBaseTime + 500).CopyTo(chunk, 4);
			BitConverter.GetBytes(0).CopyTo(chunk, 12);
			BitConverter.GetBytes(4096).CopyTo(chunk, 16);
			chunk[20] = 1;
			runtimePipe.Write(chunk, 0, chunk.Length);
			runtimePipe.Flush();
			WaitFor(() => hp.Control.Field<System.Collections.ArrayList>("theTraceDataPool").Count == 1);
			Assert.Equal(0x20000u, proc.RTLogFuncAddr);

			// While the runtime stays connected, the pipe's threads wait instead of spinning.
			TimeSpan cpu = Process.GetCurrentProcess().TotalProcessorTime;
			Thread.Sleep(1000);
			// The bound is half the sleep, so a thread spinning on the pipe for the whole second
			// would exceed it.
			Assert.InRange((Process.GetCurrentProcess().TotalProcessorTime - cpu).TotalMilliseconds, 0, 500);

			// After command 384, threadList must hold the thread of each record: 4242 from the
			// debugger's log and 4343 from the runtime's chunk.
			hp.Invoke(384);
			List<int> threads = new List<int>();
			foreach (ThreadItem t in proc.threadList)
				threads.Add(t.threadId);
			threads.Sort();
			Assert.Equal(new[] { 4242, 4343 }, threads.ToArray());
		}
	}
}
