using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Iced.Intel;
using Decoder = Iced.Intel.Decoder;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Lantero.DebugAssist.Tests")]

namespace Lantero.DebugAssist
{
	/// <summary>
	/// The native side of tracing: module headers, the debuggee's memory and threads, loading the
	/// runtime module (daStartProc.dll) into the traced process and patching its source lines.
	/// </summary>
	public static class NativeWrapper
	{
		/// <summary>Size of each block of memory allocated in the process for instrumentation blocks.</summary>
		private const int InstBlockChunk = 0x10000;
		/// <summary>Size of one trace record written by the runtime and by DALogTrace.</summary>
		private const int RecordSize = 21;
		private const int RecordsPerChunk = 1000;

		public static void ForceGCCollection()
		{
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
		}

		/// <summary>
		/// Reads a module file's headers: a valid PE has "MZ" and "PE\0\0" at e_lfanew; the optional
		/// header's Magic tells 32-bit (0x10b) from 64-bit (0x20b); a module is native when its CLR
		/// runtime header directory (entry 14) is empty.
		/// </summary>
		public static bool GetModuleProperty(string path, out ModuleProp prop)
		{
			prop = new ModuleProp();
			byte[] data;
			try
			{
				using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					data = new byte[Math.Min(fs.Length, 64 * 1024)];
					fs.Read(data, 0, data.Length);
				}
			}
			catch (Exception)
			{
				return false;
			}
			if (data.Length < 64)
				return false;
			int pos = 0;
			IMAGE_DOS_HEADER dos = new IMAGE_DOS_HEADER();
			dos.FromByteArray(data, ref pos);
			if (dos.e_magic != 0x5A4D || dos.e_lfanew + 26 > data.Length)
				return false;
			pos = (int)dos.e_lfanew;
			if (BitConverter.ToInt32(data, pos) != 0x00004550)
				return false;
			short magic = BitConverter.ToInt16(data, pos + 24);
			IMAGE_DATA_DIRECTORY clr;
			if (magic == 0x20b && pos + 264 <= data.Length)
			{
				IMAGE_NT_HEADERS64 nt = new IMAGE_NT_HEADERS64();
				nt.FromByteArray(data, ref pos);
				clr = nt.OptionalHeader.DataDirectory_14;
				prop.Target = TargetType.CPU_64;
			}
			else if (magic == 0x10b && pos + 248 <= data.Length)
			{
				IMAGE_NT_HEADERS32 nt = new IMAGE_NT_HEADERS32();
				nt.FromByteArray(data, ref pos);
				clr = nt.OptionalHeader.DataDirectory_14;
				prop.Target = TargetType.CPU_32;
			}
			else
				return false;
			prop.bValidPE = true;
			prop.bNative = clr.VirtualAddress == 0 && clr.Size == 0;
			return true;
		}

		/// <summary>Writes into the debuggee, making the pages writable around the write.</summary>
		public static bool WriteMemory(IntPtr hProcess, IntPtr address, byte[] bytes)
		{
			uint oldProtect;
			bool unprotected = Win32API.VirtualProtectEx(hProcess, address, (UIntPtr)bytes.Length, Win32API.PAGE_EXECUTE_READWRITE, out oldProtect);
			int written;
			bool ok = Win32API.WriteProcessMemory(hProcess, address, bytes, bytes.Length, out written) && written == bytes.Length;
			if (unprotected)
				Win32API.VirtualProtectEx(hProcess, address, (UIntPtr)bytes.Length, oldProtect, out oldProtect);
			return ok;
		}

		private static byte[] ReadMemory(IntPtr hProcess, IntPtr address, int size)
		{
			byte[] buf = new byte[size];
			int read;
			if (!Win32API.ReadProcessMemory(hProcess, address, buf, size, out read) || read != size)
				return null;
			return buf;
		}

		/// <summary>
		/// Saves the entry point's first byte in startByte and puts a breakpoint there, so the
		/// debugger gets control once the process has initialised and can load the runtime module.
		/// </summary>
		public static bool SetupLoadRTTrap(DAProcess daProcess)
		{
			IntPtr entry = daProcess.mainModule.lpStartAddress;
			byte[] b = ReadMemory(daProcess.basicInfo.hProcess, entry, 1);
			if (b == null)
				return false;
			daProcess.startByte = b[0];
			if (!WriteMemory(daProcess.basicInfo.hProcess, entry, new byte[] { 0xCC }))
				return false;
			Win32API.FlushInstructionCache(daProcess.basicInfo.hProcess, entry, 1);
			return true;
		}

		/// <summary>Full path of the runtime module, which ships beside this assembly.</summary>
		public static string GetRuntimeModulePath()
		{
			return Path.Combine(Path.GetDirectoryName(typeof(NativeWrapper).Assembly.Location), "daStartProc.dll");
		}

		private static IntPtr GetLoadLibraryA()
		{
			return Win32API.GetProcAddress(Win32API.GetModuleHandle("kernel32.dll"), "LoadLibraryA");
		}

		/// <summary>
		/// Writes the runtime module's path and a stub "push path; call LoadLibraryA; int3" into
		/// the process and moves the main thread there. The int3 (RTLoadTrapAddr) tells the
		/// debugger the module is loaded.
		/// </summary>
		public static bool LoadInstDllToProcess(DAProcess daProcess)
		{
			IntPtr hProcess = daProcess.basicInfo.hProcess;
			IntPtr mem = Win32API.VirtualAllocEx(hProcess, IntPtr.Zero, (UIntPtr)4096, Win32API.MEM_COMMIT | Win32API.MEM_RESERVE, Win32API.PAGE_EXECUTE_READWRITE);
			if (mem == IntPtr.Zero)
				return false;
			uint stub = (uint)mem.ToInt64();
			uint pathAddr = stub + 64;
			byte[] code = new byte[64];
			code[0] = 0x68;
			BitConverter.GetBytes(pathAddr).CopyTo(code, 1);
			code[5] = 0xE8;
			BitConverter.GetBytes((uint)GetLoadLibraryA().ToInt64() - (stub + 10)).CopyTo(code, 6);
			code[10] = 0xCC;
			byte[] path = Encoding.Default.GetBytes(GetRuntimeModulePath() + "\0");
			if (!WriteMemory(hProcess, mem, code) || !WriteMemory(hProcess, (IntPtr)pathAddr, path))
				return false;
			Win32API.FlushInstructionCache(hProcess, mem, code.Length);
			daProcess.RTLoadInstAddress = mem;
			daProcess.RTLoadTrapAddr = (IntPtr)(stub + 10);
			return SetThreadPC(daProcess, daProcess.basicInfo.dwThreadId, mem);
		}

		/// <summary>
		/// Loads the runtime module into a running process through a remote thread on LoadLibraryA;
		/// false when it did not load.
		/// </summary>
		public static bool LoadInstDllToAttachedProcess(IntPtr hProcess)
		{
			if (hProcess == IntPtr.Zero)
				return false;
			byte[] path = Encoding.Default.GetBytes(GetRuntimeModulePath() + "\0");
			IntPtr mem = Win32API.VirtualAllocEx(hProcess, IntPtr.Zero, (UIntPtr)path.Length, Win32API.MEM_COMMIT | Win32API.MEM_RESERVE, Win32API.PAGE_EXECUTE_READWRITE);
			if (mem == IntPtr.Zero)
				return false;
			bool loaded = false;
			if (WriteMemory(hProcess, mem, path))
			{
				uint tid;
				IntPtr hThread = Win32API.CreateRemoteThread(hProcess, IntPtr.Zero, UIntPtr.Zero, GetLoadLibraryA(), mem, 0, out tid);
				if (hThread != IntPtr.Zero)
				{
					uint module;
					Win32API.WaitForSingleObject(hThread, Win32API.INFINITE);
					loaded = Win32API.GetExitCodeThread(hThread, out module) && module != 0;
					Win32API.CloseHandle(hThread);
				}
			}
			Win32API.VirtualFreeEx(hProcess, mem, UIntPtr.Zero, Win32API.MEM_RELEASE);
			return loaded;
		}

		/// <summary>Sets a thread's EIP (x86 CONTEXT: ContextFlags at 0, Eip at 0xB8).</summary>
		public static bool SetThreadPC(DAProcess daProcess, int threadId, IntPtr address)
		{
			IntPtr hThread = Win32API.OpenThread(Win32API.THREAD_GET_SET_CONTEXT, false, (uint)threadId);
			if (hThread == IntPtr.Zero)
				return false;
			byte[] context = new byte[716];
			BitConverter.GetBytes(0x00010001).CopyTo(context, 0);   // CONTEXT_CONTROL
			bool ok = Win32API.GetThreadContext(hThread, context);
			if (ok)
			{
				BitConverter.GetBytes((uint)address.ToInt64()).CopyTo(context, 0xB8);
				ok = Win32API.SetThreadContext(hThread, context);
			}
			Win32API.CloseHandle(hThread);
			return ok;
		}

		/// <summary>The file name, without folder, of the image mapped at baseOfDll.</summary>
		public static bool GetModuleNameInProcess(IntPtr hProcess, IntPtr baseOfDll, out string name)
		{
			name = "";
			StringBuilder sb = new StringBuilder(1024);
			if (Win32API.GetMappedFileName(hProcess, baseOfDll, sb, sb.Capacity) <= 0)
				return false;
			string full = sb.ToString();
			name = full.Substring(full.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
			return true;
		}

		/// <summary>Turns the runtime's trace flag on or off once the runtime has reported it.</summary>
		public static bool SetTraceFlagInRT(DAProcess daProcess, bool on)
		{
			if (daProcess.RTTraceFlagAddr == 0)
				return false;
			return WriteMemory(daProcess.basicInfo.hProcess, (IntPtr)daProcess.RTTraceFlagAddr, BitConverter.GetBytes(on ? 1 : 0));
		}

		/// <summary>
		/// Patches the lines its function holds, of each loaded module that has debug info and is not
		/// instrumented yet.
		/// </summary>
		public static void TryDoInstrumentation(DAProcess daProcess)
		{
			if (!daProcess.RTLoaded)
				return;
			IntPtr hProcess = daProcess.basicInfo.hProcess;
			foreach (DAModule module in daProcess.moduleMap.Values)
			{
				if (module.debugInfo == null || module.Instrumented)
					continue;
				string prefix = module.serialNum.ToString() + "_";
				foreach (DictionaryEntry entry in daProcess.lineInfoMap)
				{
					if (!((string)entry.Key).StartsWith(prefix))
						continue;
					LineDebugInfo line = (LineDebugInfo)entry.Value;
					ArrayList lines = line.funcInfo.Lines;
					// With funcOnly, a line its function no longer holds is not traced.
					if (!lines.Contains(line))
						continue;
					byte boundary = 0;
					if (lines.Count > 0 && lines[0] == line)
						boundary |= 1;
					if (lines.Count > 0 && lines[lines.Count - 1] == line)
						boundary |= 2;
					InstrumentLine(daProcess, module, line, boundary);
				}
				Win32API.FlushInstructionCache(hProcess, IntPtr.Zero, 0);
				module.Instrumented = true;
			}
		}

		private static void InstrumentLine(DAProcess daProcess, DAModule module, LineDebugInfo line, byte boundary)
		{
			IntPtr hProcess = daProcess.basicInfo.hProcess;
			uint address = (uint)module.baseAddr.ToInt64() + line.RVA;
			int readSize = (int)Math.Max(line.blockSize, 1) + 15;
			byte[] code = ReadMemory(hProcess, (IntPtr)address, readSize);
			if (code == null)
				return;
			List<DAInstruction> instrs = DecodeInstructions(code, address, (int)Math.Max(line.blockSize, 1));
			if (instrs.Count == 0)
				return;

			List<DAInstruction> displaced = daProcess.RTLogFuncAddr != 0 ? SelectDisplaced(instrs, line.blockSize) : null;
			uint block = AllocBlock(daProcess, 128);
			if (block == 0)
				return;
			if (displaced != null)
			{
				byte[] body = BuildLogBlock(block, displaced, daProcess.RTLogFuncAddr, module.serialNum, line.RVA, boundary);
				if (body == null || !WriteMemory(hProcess, (IntPtr)block, body))
					return;
				int n = 0;
				foreach (DAInstruction di in displaced)
					n += di.Length;
				byte[] patch = new byte[n];
				for (int i = 5; i < n; i++)
					patch[i] = 0x90;
				patch[0] = 0xE9;
				BitConverter.GetBytes(block - (address + 5)).CopyTo(patch, 1);
				WriteMemory(hProcess, (IntPtr)address, patch);
				daProcess.InstBlockCurrAddr = (IntPtr)(block + body.Length);
			}
			else
			{
				byte[] body = BuildTrapBlock(block, instrs[0]);
				if (body == null || !WriteMemory(hProcess, (IntPtr)block, body))
					return;
				WriteMemory(hProcess, (IntPtr)address, new byte[] { 0xCC });
				daProcess.instrumentMap[(IntPtr)address] = new InstrumentInfo(module, (IntPtr)block, boundary);
				daProcess.InstBlockCurrAddr = (IntPtr)(block + body.Length);
			}
		}

		/// <summary>
		/// The next free place for a block of at most size bytes, allocating a new chunk in the
		/// process when the current one is full.
		/// </summary>
		private static uint AllocBlock(DAProcess daProcess, int size)
		{
			long used = daProcess.InstBlockCurrAddr.ToInt64() - daProcess.InstBlockBaseAddr.ToInt64();
			if (daProcess.InstBlockBaseAddr == IntPtr.Zero || used + size > InstBlockChunk)
			{
				IntPtr mem = Win32API.VirtualAllocEx(daProcess.basicInfo.hProcess, IntPtr.Zero, (UIntPtr)InstBlockChunk,
					Win32API.MEM_COMMIT | Win32API.MEM_RESERVE, Win32API.PAGE_EXECUTE_READWRITE);
				if (mem == IntPtr.Zero)
					return 0;
				daProcess.InstBlockBaseAddr = mem;
				daProcess.InstBlockCurrAddr = mem;
			}
			return (uint)daProcess.InstBlockCurrAddr.ToInt64();
		}

		/// <summary>
		/// The leading instructions to move into a logging block: non-branching ones covering at
		/// least the 5 bytes of a jump, all within the line's block; null when the line does not
		/// begin so.
		/// </summary>
		internal static List<DAInstruction> SelectDisplaced(List<DAInstruction> instrs, uint blockSize)
		{
			List<DAInstruction> displaced = new List<DAInstruction>();
			int n = 0;
			foreach (DAInstruction di in instrs)
			{
				if (n >= 5)
					break;
				if (!di.IsIntrumentable() || n + di.Length > blockSize)
					return null;
				displaced.Add(di);
				n += di.Length;
			}
			return n >= 5 ? displaced : null;
		}

		/// <summary>
		/// Decodes 32-bit instructions from code (which starts at address ip) that begin within the
		/// first maxBytes bytes, classifying each by its flow (legacy_type) as DAInstruction reads it.
		/// </summary>
		internal static List<DAInstruction> DecodeInstructions(byte[] code, uint ip, int maxBytes)
		{
			List<DAInstruction> list = new List<DAInstruction>();
			Decoder decoder = Decoder.Create(32, new ByteArrayCodeReader(code), ip);
			while (decoder.IP - ip < (ulong)Math.Min(maxBytes, code.Length))
			{
				Instruction instr = decoder.Decode();
				if (instr.IsInvalid)
					break;
				DAInstruction di = new DAInstruction();
				di.Address = (IntPtr)instr.IP32;
				di.Length = instr.Length;
				di.Buff = new byte[instr.Length];
				Array.Copy(code, (int)(instr.IP32 - ip), di.Buff, 0, instr.Length);
				di.legacy_type = LegacyType(instr);
				list.Add(di);
			}
			return list;
		}

		/// <summary>
		/// Flow bits as DAInstruction tests them: 2 call, 4 near return, 8 jump, 16 conditional
		/// jump, 64 interrupt or exception, 256 far return; 1024 marks a target not given by a
		/// relative displacement (register, memory, stack or far pointer).
		/// </summary>
		private static int LegacyType(Instruction instr)
		{
			const int indirect = 1024;
			bool far = instr.Op0Kind == OpKind.FarBranch16 || instr.Op0Kind == OpKind.FarBranch32;
			switch (instr.FlowControl)
			{
				case FlowControl.Call: return 2 | (far ? indirect : 0);
				case FlowControl.IndirectCall: return 2 | indirect;
				case FlowControl.UnconditionalBranch: return 8 | (far ? indirect : 0);
				case FlowControl.IndirectBranch: return 8 | indirect;
				case FlowControl.ConditionalBranch: return 16;
				case FlowControl.Return: return (instr.Mnemonic == Mnemonic.Retf ? 256 : 4) | indirect;
				case FlowControl.Interrupt:
				case FlowControl.Exception:
				case FlowControl.XbeginXabortXend: return 64 | indirect;
				default: return 0;
			}
		}

		private static Instruction Redecode(DAInstruction di)
		{
			return Decoder.Create(32, new ByteArrayCodeReader(di.Buff), (ulong)di.Address.ToInt64()).Decode();
		}

		private static byte[] Encode(uint blockAddr, List<Instruction> instrs)
		{
			CodeWriterImpl writer = new CodeWriterImpl();
			string error;
			BlockEncoderResult result;
			if (!BlockEncoder.TryEncode(32, new InstructionBlock(writer, instrs, blockAddr), out error, out result))
				return null;
			return writer.ToArray();
		}

		/// <summary>
		/// A block that saves registers and flags, calls the runtime's log function with (module
		/// serial, offset, boundary), restores them, runs the displaced instructions and jumps back
		/// after them.
		/// </summary>
		internal static byte[] BuildLogBlock(uint blockAddr, List<DAInstruction> displaced, uint logFunc, int serial, uint offset, byte boundary)
		{
			List<Instruction> instrs = new List<Instruction>();
			instrs.Add(Instruction.Create(Code.Pushad));
			instrs.Add(Instruction.Create(Code.Pushfd));
			instrs.Add(Instruction.Create(Code.Pushd_imm8, (int)boundary));
			instrs.Add(Instruction.Create(Code.Pushd_imm32, (int)offset));
			instrs.Add(Instruction.Create(Code.Pushd_imm32, serial));
			instrs.Add(Instruction.CreateBranch(Code.Call_rel32_32, logFunc));
			instrs.Add(Instruction.Create(Code.Add_rm32_imm8, Register.ESP, 12));
			instrs.Add(Instruction.Create(Code.Popfd));
			instrs.Add(Instruction.Create(Code.Popad));
			uint next = 0;
			foreach (DAInstruction di in displaced)
			{
				instrs.Add(Redecode(di));
				next = (uint)di.Address.ToInt64() + (uint)di.Length;
			}
			instrs.Add(Instruction.CreateBranch(Code.Jmp_rel32_32, next));
			return Encode(blockAddr, instrs);
		}

		/// <summary>
		/// A block for a line patched with int3: its first instruction re-encoded for the block's
		/// address, then a jump back to the instruction after it unless it returns.
		/// </summary>
		internal static byte[] BuildTrapBlock(uint blockAddr, DAInstruction first)
		{
			List<Instruction> instrs = new List<Instruction>();
			instrs.Add(Redecode(first));
			if (!first.IsRET())
				instrs.Add(Instruction.CreateBranch(Code.Jmp_rel32_32, (uint)first.Address.ToInt64() + (uint)first.Length));
			return Encode(blockAddr, instrs);
		}

		private sealed class CodeWriterImpl : CodeWriter
		{
			private readonly List<byte> bytes = new List<byte>();
			public override void WriteByte(byte value) { bytes.Add(value); }
			public byte[] ToArray() { return bytes.ToArray(); }
		}

		/// <summary>
		/// At process exit, reads the records the runtime still holds (count at RTTraceIndexAddr,
		/// records at RTTraceDataAddr) and adds them as result points.
		/// </summary>
		public static void FinalFlushTraceDataInRT(DAProcess daProcess)
		{
			if (daProcess.RTTraceIndexAddr == 0 || daProcess.RTTraceDataAddr == 0)
				return;
			IntPtr hProcess = daProcess.basicInfo.hProcess;
			byte[] idx = ReadMemory(hProcess, (IntPtr)daProcess.RTTraceIndexAddr, 4);
			if (idx == null)
				return;
			int count = Math.Min(BitConverter.ToInt32(idx, 0), RecordsPerChunk);
			if (count <= 0)
				return;
			byte[] data = ReadMemory(hProcess, (IntPtr)daProcess.RTTraceDataAddr, count * RecordSize);
			if (data == null)
				return;
			for (int i = 0; i < count; i++)
			{
				int off = i * RecordSize;
				int tid = BitConverter.ToInt32(data, off);
				if (tid == 0)
					continue;
				string key = BitConverter.ToInt32(data, off + 12).ToString() + "_" + BitConverter.ToUInt32(data, off + 16).ToString();
				if (!daProcess.lineInfoMap.ContainsKey(key))
					continue;
				ResultPoint resp = new ResultPoint();
				resp.time = BitConverter.ToInt64(data, off + 4);
				resp.fboundary = data[off + 20];
				resp.lineDebugInfo = (LineDebugInfo)daProcess.lineInfoMap[key];
				daProcess.theControl.AddResultPoint(tid, resp);
			}
			daProcess.theControl.hasNewFlushData = true;
		}
	}
}
