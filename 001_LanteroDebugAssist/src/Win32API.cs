/*
 * Declares the Win32 structures, enums and kernel32/psapi imports through which managed code
 * drives a native debugger: starting or attaching to a process, waiting for and continuing debug
 * events, reading from pipes, and reading, writing and running code in another process. The layout
 * attributes make the marshaler place each field as the Win32 headers do, so field types and order
 * must not change. DEBUG_EVENT exists in two shapes because the union's offset depends on pointer
 * size, and the matching WaitForDebugEvent import must be picked by the bitness of the running
 * process. Each event read must be answered with ContinueDebugEvent, passing the header's process
 * and thread ids, before the target runs on.
 */
using System;
using System.Runtime.InteropServices;

namespace Lantero.DebugAssist
{
	/// <summary>
	/// Filled by CreateProcess; both handles belong to the caller and are released with
	/// CloseHandle.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct PROCESS_INFORMATION
	{
		public IntPtr hProcess;
		public IntPtr hThread;
		public int dwProcessId;
		public int dwThreadId;
	}

	/// <summary>
	/// CharSet.Ansi marshals the strings as char*, matching the Ansi CreateProcess import; cb must
	/// hold Marshal.SizeOf of this struct before the call.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
	public struct STARTUPINFO
	{
		public int cb;
		public string lpReserved;
		public string lpDesktop;
		public string lpTitle;
		public int dwX;
		public int dwY;
		public int dwXSize;
		public int dwYSize;
		public int dwXCountChars;
		public int dwYCountChars;
		public int dwFillAttribute;
		public int dwFlags;
		/// <summary>
		/// WORD fields are 16 bits; widening them to int would shift every field after them.
		/// </summary>
		public short wShowWindow;
		public short cbReserved2;
		public IntPtr lpReserved2;
		public IntPtr hStdInput;
		public IntPtr hStdOutput;
		public IntPtr hStdError;
	}

	/// <summary>
	/// nLength must hold the struct's size; bInheritHandle is an int because a Win32 BOOL is four
	/// bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct SECURITY_ATTRIBUTES
	{
		public int nLength;
		public IntPtr lpSecurityDescriptor;
		public int bInheritHandle;
	}

	/// <summary>
	/// Values of DEBUG_EVENT.dwDebugEventCode; the uint base matches the DWORD it is read from.
	/// </summary>
	public enum NativeDebugEventCode : uint
	{
		EXCEPTION_DEBUG_EVENT = 1,
		CREATE_THREAD_DEBUG_EVENT = 2,
		CREATE_PROCESS_DEBUG_EVENT = 3,
		EXIT_THREAD_DEBUG_EVENT = 4,
		EXIT_PROCESS_DEBUG_EVENT = 5,
		LOAD_DLL_DEBUG_EVENT = 6,
		UNLOAD_DLL_DEBUG_EVENT = 7,
		OUTPUT_DEBUG_STRING_EVENT = 8,
		RIP_EVENT = 9
	}

	/// <summary>
	/// DBG_CONTINUE tells Windows the exception was dealt with, while DBG_EXCEPTION_NOT_HANDLED
	/// passes it on to the process's own handlers.
	/// </summary>
	public enum ContinueStatus : uint
	{
		DBG_CONTINUE = 0x00010002,
		DBG_EXCEPTION_NOT_HANDLED = 0x80010001
	}

	/// <summary>
	/// Other exception codes still arrive as plain numeric values of this enum, since a C# enum can
	/// hold any value of its base type.
	/// </summary>
	public enum ExceptionCode : uint
	{
		STATUS_BREAKPOINT = 0x80000003
	}

	/// <summary>OpenProcess's access mask; its one caller casts the mask it needs.</summary>
	[Flags]
	public enum ProcessAccessFlags : uint
	{
	}

	/// <summary>
	/// Three DWORDs make 12 bytes, which is why the 32-bit event puts its union at 12 and the
	/// 64-bit one pads to 16 for pointer alignment.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct DebugEventHeader
	{
		public NativeDebugEventCode dwDebugEventCode;
		public uint dwProcessId;
		public uint dwThreadId;
	}

	/// <summary>
	/// Windows opens hFile for the debugger to close; lpImageName is an address inside the target,
	/// and fUnicode says whether the name it leads to is wide.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct CREATE_PROCESS_DEBUG_INFO
	{
		public IntPtr hFile;
		public IntPtr hProcess;
		public IntPtr hThread;
		public IntPtr lpBaseOfImage;
		public uint dwDebugInfoFileOffset;
		public uint nDebugInfoSize;
		public IntPtr lpThreadLocalBase;
		public IntPtr lpStartAddress;
		public IntPtr lpImageName;
		public ushort fUnicode;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct EXCEPTION_RECORD
	{
		public ExceptionCode ExceptionCode;
		public uint ExceptionFlags;
		public IntPtr ExceptionRecord;
		public IntPtr ExceptionAddress;
		/// <summary>
		/// The ExceptionInformation array after this field is not declared; the union's fixed Size
		/// keeps room for it.
		/// </summary>
		public uint NumberParameters;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct EXCEPTION_DEBUG_INFO
	{
		public EXCEPTION_RECORD ExceptionRecord;
	}

	[StructLayout(LayoutKind.Sequential)]
	public struct LOAD_DLL_DEBUG_INFO
	{
		/// <summary>
		/// As with process creation, hFile is opened for the debugger to close.
		/// </summary>
		public IntPtr hFile;
		public IntPtr lpBaseOfDll;
		public uint dwDebugInfoFileOffset;
		public uint nDebugInfoSize;
		public IntPtr lpImageName;
		public ushort fUnicode;
	}

	/// <summary>
	/// The union of DEBUG_EVENT; 160 bytes covers its largest member (EXCEPTION_DEBUG_INFO with
	/// its 15 parameters) for 32 and 64 bit.
	/// </summary>
	[StructLayout(LayoutKind.Explicit, Size = 160)]
	public struct DebugEventUnion
	{
		/// <summary>
		/// All three overlay offset 0; only the member matching the header's event code holds
		/// meaningful data.
		/// </summary>
		[FieldOffset(0)] public CREATE_PROCESS_DEBUG_INFO CreateProcess;
		[FieldOffset(0)] public EXCEPTION_DEBUG_INFO Exception;
		[FieldOffset(0)] public LOAD_DLL_DEBUG_INFO LoadDll;
	}

	/// <summary>DEBUG_EVENT of a 32-bit debugger: the union follows the 12-byte header.</summary>
	[StructLayout(LayoutKind.Explicit)]
	public struct DebugEvent32
	{
		[FieldOffset(0)] public DebugEventHeader header;
		[FieldOffset(12)] public DebugEventUnion union;
	}

	/// <summary>DEBUG_EVENT of a 64-bit debugger: the union is aligned to 8 bytes.</summary>
	[StructLayout(LayoutKind.Explicit)]
	public struct DebugEvent64
	{
		[FieldOffset(0)] public DebugEventHeader header;
		[FieldOffset(16)] public DebugEventUnion union;
	}

	/// <summary>
	/// Win32 entry points (kernel32, psapi) the debugger, the trace pipes and NativeWrapper use.
	/// </summary>
	public class Win32API
	{
		/// <summary>
		/// Handle-returning calls such as CreateNamedPipe signal failure with this value, compared
		/// as new IntPtr(-1), not with zero.
		/// </summary>
		public const int INVALID_HANDLE_VALUE = -1;
		public const uint PIPE_ACCESS_INBOUND = 0x00000001;
		public const uint MEM_COMMIT = 0x1000;
		public const uint MEM_RESERVE = 0x2000;
		public const uint MEM_RELEASE = 0x8000;
		public const uint PAGE_EXECUTE_READWRITE = 0x40;
		public const uint THREAD_GET_SET_CONTEXT = 0x0018;
		public const uint INFINITE = 0xFFFFFFFF;

		/// <summary>
		/// SetLastError = true on these imports lets Marshal.GetLastWin32Error report why a call
		/// returned false or a null handle.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool CloseHandle(IntPtr hObject);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool ConnectNamedPipe(IntPtr hNamedPipe, IntPtr lpOverlapped);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool ContinueDebugEvent(uint dwProcessId, uint dwThreadId, ContinueStatus dwContinueStatus);

		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
		public static extern IntPtr CreateEvent(IntPtr lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);

		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
		public static extern IntPtr CreateNamedPipe(string lpName, uint dwOpenMode, uint dwPipeMode, uint nMaxInstances,
			uint nOutBufferSize, uint nInBufferSize, uint nDefaultTimeOut, IntPtr lpSecurityAttributes);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool CreatePipe(out IntPtr hReadPipe, out IntPtr hWritePipe, IntPtr lpPipeAttributes, uint nSize);

		/// <summary>
		/// The SECURITY_ATTRIBUTES parameters are ref, so a struct must be passed even when no
		/// attributes are wanted; null cannot be.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
		public static extern bool CreateProcess(string lpApplicationName, string lpCommandLine,
			ref SECURITY_ATTRIBUTES lpProcessAttributes, ref SECURITY_ATTRIBUTES lpThreadAttributes, bool bInheritHandles,
			uint dwCreationFlags, IntPtr lpEnvironment, string lpCurrentDirectory, ref STARTUPINFO lpStartupInfo,
			out PROCESS_INFORMATION lpProcessInformation);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool DebugActiveProcess(uint dwProcessId);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool DebugActiveProcessStop(int dwProcessId);

		/// <summary>
		/// Needed after writing code bytes with WriteProcessMemory, so the target does not execute
		/// stale instructions.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool FlushInstructionCache(IntPtr hProcess, IntPtr lpBaseAddress, int dwSize);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern IntPtr OpenProcess(ProcessAccessFlags dwDesiredAccess, bool bInheritHandle, uint dwProcessId);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool ReadFile(IntPtr hFile, byte[] lpBuffer, int nNumberOfBytesToRead, out int lpNumberOfBytesRead, IntPtr lpOverlapped);

		/// <summary>
		/// Returns the previous suspend count, or 0xFFFFFFFF on failure; a thread runs only once
		/// that count reaches zero.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern uint ResumeThread(IntPtr hThread);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool SetEvent(IntPtr hEvent);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool TerminateProcess(IntPtr hProcess, uint uExitCode);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool VirtualFreeEx(IntPtr hProcess, IntPtr lpAddress, UIntPtr dwSize, uint dwFreeType);

		/// <summary>
		/// Both imports bind the same entry point; only the struct shape differs, chosen by
		/// IntPtr.Size.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "WaitForDebugEvent", SetLastError = true)]
		public static extern bool WaitForDebugEvent32(ref DebugEvent32 lpDebugEvent, int dwMilliseconds);

		[DllImport("kernel32.dll", EntryPoint = "WaitForDebugEvent", SetLastError = true)]
		public static extern bool WaitForDebugEvent64(ref DebugEvent64 lpDebugEvent, int dwMilliseconds);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool WriteFile(IntPtr hFile, byte[] lpBuffer, int nNumberOfBytesToWrite, out int lpNumberOfBytesWritten, IntPtr lpOverlapped);

		// Used by NativeWrapper to patch and inspect the traced process.

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern IntPtr VirtualAllocEx(IntPtr hProcess, IntPtr lpAddress, UIntPtr dwSize, uint flAllocationType, uint flProtect);

		/// <summary>
		/// lpflOldProtect returns the previous protection so it can be restored after patching.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool VirtualProtectEx(IntPtr hProcess, IntPtr lpAddress, UIntPtr dwSize, uint flNewProtect, out uint lpflOldProtect);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool WriteProcessMemory(IntPtr hProcess, IntPtr lpBaseAddress, byte[] lpBuffer, int nSize, out int lpNumberOfBytesWritten);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool ReadProcessMemory(IntPtr hProcess, IntPtr lpBaseAddress, byte[] lpBuffer, int nSize, out int lpNumberOfBytesRead);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern IntPtr OpenThread(uint dwDesiredAccess, bool bInheritHandle, uint dwThreadId);

		/// <summary>
		/// The byte[] must already carry a CONTEXT laid out for the target's architecture, with
		/// ContextFlags set to say which register groups to read.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool GetThreadContext(IntPtr hThread, byte[] lpContext);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool SetThreadContext(IntPtr hThread, byte[] lpContext);

		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
		public static extern IntPtr GetModuleHandle(string lpModuleName);

		/// <summary>
		/// Export names are ANSI only, so the Ansi CharSet matches what GetProcAddress expects.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
		public static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern IntPtr CreateRemoteThread(IntPtr hProcess, IntPtr lpThreadAttributes, UIntPtr dwStackSize,
			IntPtr lpStartAddress, IntPtr lpParameter, uint dwCreationFlags, out uint lpThreadId);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern uint WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

		/// <summary>
		/// The exit code is the 32-bit value the remote thread's start routine returned, available
		/// once WaitForSingleObject reports the thread signalled.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool GetExitCodeThread(IntPtr hThread, out uint lpExitCode);

		/// <summary>
		/// Returns the name's length, or 0 on failure; the path comes in device form rather than
		/// with a drive letter.
		/// </summary>
		[DllImport("psapi.dll", SetLastError = true, CharSet = CharSet.Ansi)]
		public static extern int GetMappedFileName(IntPtr hProcess, IntPtr lpv, System.Text.StringBuilder lpFilename, int nSize);
	}
}
