/*
 * Runs a target program under the Win32 debugging API, either by creating it with debug flags or
 * by attaching to a running process, and drives instrumentation-based tracing through breakpoint
 * events. Create or AttachProcess starts a worker thread that launches or attaches and then stays
 * in MainEventLoop. That loop waits for each debug event, dispatches it to a handler that sets the
 * continue status, and continues it until a wait or continue call fails. Handlers fill basicInfo
 * and mainModule from the create-process event, register selected DLLs in Modules and moduleMap as
 * they load, and turn breakpoints at instrumented addresses into trace log entries. In created
 * processes, a breakpoint hit at the entry address and then one at RTLoadTrapAddr sequence the
 * loading of the runtime DLL before instrumentation; attached processes get the DLL injected
 * before attaching. ProcItem orders process entries by name and then by numeric id.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using Debug = System.Diagnostics.Debug;
using Lantero.DebugAssist;

namespace Lantero.DebugAssist
{
    /// <summary>
    /// State for one debugged target: the main process's ids and handles, its main and instrumented
    /// modules, the breakpoint table and trace timing. Event handlers run on the worker thread
    /// started by Create or AttachProcess.
    /// </summary>
    public class DAProcess
    {
        public string Name;
        public string       fullPath;
        public string commonLine;
        /// <summary>
        /// Only the ids are set when the process is created or attached; hProcess and hThread come
        /// from the create-process debug event and are cleared again on exit or termination.
        /// dwProcessId is what every handler compares against to tell the main process from
        /// children.
        /// </summary>
        public PROCESS_INFORMATION basicInfo;
        public bool traceChild;
        public Hashtable Modules;
        public Hashtable InstModules;
        public DAModule mainModule;
        /// <summary>
        /// Byte written back over the entry address when the entry breakpoint is hit in a created
        /// process.
        /// </summary>
        public byte startByte = 0;
        /// <summary>
        /// Instrumented modules keyed by the SerialNum of their debug info.
        /// </summary>
        public Hashtable moduleMap;
        /// <summary>
        /// Breakpoint address (IntPtr) to InstrumentInfo; a breakpoint at an address not in this
        /// table is continued without logging.
        /// </summary>
        public Hashtable instrumentMap;
        public bool Initialized;
        public TraceControl theControl;
		/// <summary>
		/// Survives Init(true); only Init(false) clears it.
		/// </summary>
		public IntPtr hWritePipe;
        public Hashtable childProcesses;
        public bool RTLoaded = false;
        /// <summary>
        /// Breakpoint address that marks the runtime DLL as loaded in a created process; see
        /// HandleExceptionDebugEvent.
        /// </summary>
        public IntPtr RTLoadTrapAddr = IntPtr.Zero;
        /// <summary>
        /// When not zero, a block in the target that is freed once the RT-load trap is hit.
        /// </summary>
        public IntPtr RTLoadInstAddress = IntPtr.Zero;
        public string msgBuffer = "";
        public string startupProgram = "";
        public string commandArgument = "";
        public bool bPrjEntryDirty = true;
        public IntPtr InstBlockBaseAddr = IntPtr.Zero;
        public IntPtr InstBlockCurrAddr = IntPtr.Zero;
        private bool Primary = true;
        private ProcessStatusType runStatus;
        private ProcessStartType startType;
        private bool dbgInfoLoaded;
        private DATimer daTimer = null;
        private Thread createProcThread = null;
        private Thread attachProcThread = null; 
        private int nErrorFlag = 0;
        public System.IO.FileStream logStream;
        public StreamWriter logWriter;
        public DiaProcessor diaProcessor;
        public ProjectEntry moduleList;
        public ProjectEntry extraModuleList;
        /// <summary>
        /// File name to ModuleDebugInfo for the modules chosen for instrumentation; Init creates it
        /// with default case-sensitive key comparison, so a name must match exactly.
        /// </summary>
        public Hashtable selectedModules;
        public Hashtable lineInfoMap;
        public Hashtable threadResult;
        public ArrayList threadList;
        public ResultProcessor resultProcessor;
        public bool bPrjEntryChanged;
        /// <summary>
        /// Zero until the first StartTrace call stores the timer's first poll.
        /// </summary>
        public long lTraceBaseTime = 0;
        public ProjectEntry prjHierarchy;
        public UInt32 RTTraceFlagAddr;
        public UInt32 RTLogFuncAddr;        
        public UInt32 RTThreadCountAddr;
        public UInt32 RTTraceIndexAddr;
        public UInt32 RTTraceDataAddr;
        public int InstPointCount;
        public bool bProjectsOverLimit;
        public bool bSelectedFileOverLimit;

        public DAProcess()
        {
            Init(false);
        }
        public DAProcess(string name, string fullpath, string commonline, bool tracechild)
        {
            Init(false);
            Name = name;
            fullPath = fullpath;
            commonLine = commonline;
            traceChild = tracechild;
        }
        /// <summary>
        /// Resets the process to a not-started Create state with fresh tables and a new
        /// DiaProcessor bound to this instance. With reinit true, hWritePipe keeps its value;
        /// fields not assigned here, such as theControl, resultProcessor, startupProgram,
        /// commandArgument, RTLoaded and the RT addresses, keep theirs either way.
        /// </summary>
        public void Init(bool reinit)
        {
            Name = "";
            fullPath = "";
            commonLine = "";
            traceChild = false;
            basicInfo = new PROCESS_INFORMATION();
            Modules = new Hashtable();
            Primary = true;
            runStatus = ProcessStatusType.NotStarted;
            startType = ProcessStartType.Create;
            startByte = 0;
            dbgInfoLoaded = false;
            Modules = new Hashtable();
            mainModule = new DAModule();
            childProcesses = new Hashtable();
            moduleMap = new Hashtable();
            instrumentMap = new Hashtable();
            selectedModules = new Hashtable();
            lineInfoMap = new Hashtable();
            diaProcessor = new DiaProcessor(this);
			if(!reinit)
                hWritePipe = IntPtr.Zero;
            threadResult = new Hashtable();
            threadList = new ArrayList();
            InstPointCount = 0;
            InstBlockBaseAddr = IntPtr.Zero;
            InstBlockCurrAddr = IntPtr.Zero;
            lTraceBaseTime = 0;
        }
        public bool SetupModulesForTrace()
        {
            return diaProcessor.SetupModulesForTrace();
        }
        public void StartTrace()
        {
            // Only the first call starts the timer; later calls keep the original base time, so
            // trace times stay relative to the first start.
            if (lTraceBaseTime == 0)
            {
                daTimer = new DATimer();
                lTraceBaseTime = daTimer.Poll();
            }
        }
        public void StopTrace()
        {
        }
        /// <summary>
        /// Needs StartTrace to have run first, since daTimer is null until then.
        /// </summary>
        public long GetTimeNow()
        {
            return daTimer.Poll();
        }
        public bool IsPrimary()
        {
            return this.Primary;
        }
        public void SetPrimary(bool prim)
        {
            this.Primary = prim;
        }
        public ProcessStatusType GetProcessStatus()
        {
            return this.runStatus;
        }
        public bool LoadProcessDebugInfo(bool funcOnly)
        {
            return diaProcessor.LoadProcessDebugInfo(funcOnly);
        }
        /// <summary>
        /// The worker thread both creates the process and runs MainEventLoop, because Windows
        /// delivers debug events only to the thread that created or attached the debuggee; this
        /// call returns at once while that thread blocks until debugging ends.
        /// </summary>
        public void Create()
        {
            createProcThread = new Thread(new ThreadStart(this.CreateProcessThreadFunc));
            createProcThread.Start();
            createProcThread.Priority = ThreadPriority.AboveNormal;
            this.Initialized = false;
        }
        /// <summary>
        /// The pid is stored before the thread starts, since AttachProcessThreadFunc reads it back
        /// from basicInfo.
        /// </summary>
        public void AttachProcess(uint pid)
        {
            basicInfo.dwProcessId = (int)pid;
            attachProcThread = new Thread(new ThreadStart(this.AttachProcessThreadFunc));
            attachProcThread.Start();
            attachProcThread.Priority = ThreadPriority.AboveNormal;
            this.Initialized = false;
        }
        private void CreateProcessThreadFunc()
        {
            if (!CreateProcessInternal()) return;
            // The handle in basicInfo.hThread is only filled in by the create-process debug event
            // inside MainEventLoop, so this resume runs after the event loop has returned, when the
            // exit event has closed and cleared it.
            Win32API.ResumeThread(basicInfo.hThread);
        }
        /// <summary>
        /// Both failure paths inside AttachProcessInternal already show a message box, so nothing
        /// more happens here.
        /// </summary>
        private void AttachProcessThreadFunc()
        {            
            if (!AttachProcessInternal((uint)basicInfo.dwProcessId))
            {
                // Attach process falied.
            }
        }
        private bool CreateProcessInternal()
        {
            PROCESS_INFORMATION process_info = new PROCESS_INFORMATION();
            STARTUPINFO start_info = new STARTUPINFO();
            SECURITY_ATTRIBUTES proc_attribs = new SECURITY_ATTRIBUTES();
            SECURITY_ATTRIBUTES thread_attribs = new SECURITY_ATTRIBUTES();
            proc_attribs.nLength = Marshal.SizeOf(proc_attribs);
            thread_attribs.nLength = Marshal.SizeOf(thread_attribs);
            // The program and arguments launched are startupProgram and commandArgument, not the
            // fullPath and commonLine set by the constructor.
            string msgLine = "Starting program: " + startupProgram + " " + commandArgument + "...";
            resultProcessor.AddMessageLine(msgLine);  
            // With traceChild false the flags become 3, so processes started by the target are not
            // debugged; with it true they are, and their events reach the handlers, which skip any
            // process id other than the main one.
            uint create_flags = 1;  // DEBUG_PROCESS
            if(!traceChild) create_flags |= 2;  // DEBUG_ONLY_THIS_PROCESS
            bool ok = Win32API.CreateProcess(startupProgram, commandArgument, ref proc_attribs, ref thread_attribs, false, create_flags, IntPtr.Zero, null, ref start_info, out process_info);
            string Message = "Create process failed. Please check Debug section of your startup project settings, \r\n";
            Message += "make sure startup program and command line argument are valid.";
            if(!ok)
            {
                resultProcessor.AddErrorMessageLine(Message);               
                MessageBox.Show(Message);
                return false;
            }
            // The handles returned here are closed; the ones kept in basicInfo come from the
            // create-process debug event instead.
            if(process_info.hProcess != IntPtr.Zero) Win32API.CloseHandle(process_info.hProcess);
			if(process_info.hThread != IntPtr.Zero) Win32API.CloseHandle(process_info.hThread);
            basicInfo.dwProcessId = process_info.dwProcessId;
            basicInfo.dwThreadId = process_info.dwThreadId;
			this.startType = ProcessStartType.Create;
            this.runStatus = ProcessStatusType.Running;
            msgLine = "Program: " + this.startupProgram + " " + this.commandArgument + " started successfully.";
            resultProcessor.AddMessageLine(msgLine);            
            // Blocks here until the event loop ends; the method then returns true, so
            // CreateProcessThreadFunc goes on to its resume call.
            MainEventLoop();
			return true;
        }
        private bool AttachProcessInternal(uint pid)
        {
            uint pflag = 0x1F0FFF;            
            string msgLine = "Attaching process " + pid.ToString() + "...";
            resultProcessor.AddMessageLine(msgLine);  
            IntPtr hProcess = Win32API.OpenProcess((ProcessAccessFlags)pflag, false, pid);
            basicInfo.dwProcessId = (int)pid;
            startType = ProcessStartType.Attach;
            // The instrumentation DLL is injected through a separate process handle before the
            // debugger attaches, and RTLoaded is set right away, so the RT-load breakpoint path
            // used for created processes never applies here.
            if (!NativeWrapper.LoadInstDllToAttachedProcess(hProcess))
            {
                // Inject DLL failed.
                MessageBox.Show("Load Instrumentation module failed.");
                Win32API.CloseHandle(hProcess);
                return false;
            }
            Win32API.CloseHandle(hProcess);
            RTLoaded = true;
            if(!Win32API.DebugActiveProcess(pid))
            {
                msgLine = "Attach process failed. Please check permission.";
                resultProcessor.AddErrorMessageLine(msgLine);               
                MessageBox.Show(msgLine);
                return false;
            }
            msgLine = "Process " + pid.ToString() + " attached successfully.";
            resultProcessor.AddMessageLine(msgLine);
            runStatus = ProcessStatusType.Running;
            MainEventLoop();
            return true;
        }
        /// <summary>
        /// Returns true without doing anything when no process handle is held, as after the main
        /// process's exit event cleared it. Otherwise the ids are set to -1 and the status to
        /// Exited only when the kill call succeeds.
        /// </summary>
        public bool TerminateProcess()
        {
            if(basicInfo.hProcess != IntPtr.Zero)
            {
                if(!Win32API.TerminateProcess(basicInfo.hProcess, 0)) return false;
                basicInfo.hProcess = IntPtr.Zero;
                basicInfo.dwProcessId = -1;
                basicInfo.dwThreadId = -1;
                basicInfo.hThread = IntPtr.Zero;
                this.runStatus = ProcessStatusType.Exited;
            }
            return true;
        }
        /// <summary>
        /// Picks the 32- or 64-bit event layout by pointer size and waits with a timeout of -1,
        /// which waits indefinitely. Returns null when the wait fails, which ends MainEventLoop.
        /// </summary>
        public DADebugEvent WaitForDebugEvent()
        {
            bool status = false;
            if(IntPtr.Size == 4)
            {
                DebugEvent32 debug_event = new DebugEvent32();
                status = Win32API.WaitForDebugEvent32(ref debug_event, -1);
                if(status) return new DADebugEvent(ref debug_event.header, ref debug_event.union);
            }
            else
            {
                DebugEvent64 debug_event = new DebugEvent64();
                status = Win32API.WaitForDebugEvent64(ref debug_event, -1);
                if(status) return new DADebugEvent(ref debug_event.header, ref debug_event.union);
            }
            return null;
        }
        /// <summary>
        /// Continues with whatever continueStatus the handler chose; every handler and the default
        /// case set it, so each event goes back with an explicit status.
        /// </summary>
        public bool ContinueEvent(DADebugEvent dbgEvent)
        {
            return Win32API.ContinueDebugEvent((uint)(dbgEvent.ProcessId), (uint)(dbgEvent.ThreadId), dbgEvent.continueStatus);
        }
        /// <summary>
        /// For the main process's exit event the handler runs first, closing its handles, and only
        /// then is the process detached and the debug sessions released, before the final continue
        /// call.
        /// </summary>
        private void MainEventLoop()
        {
            DADebugEvent baseEvent;
            do
            {
                baseEvent = this.WaitForDebugEvent();
                if (baseEvent == null)
                    break;
                this.HandleDebugEvent(baseEvent);
                if (baseEvent.EventCode == NativeDebugEventCode.EXIT_PROCESS_DEBUG_EVENT && baseEvent.ProcessId == basicInfo.dwProcessId)
                {
                    this.runStatus = ProcessStatusType.Exited;
                    Win32API.DebugActiveProcessStop(basicInfo.dwProcessId);
                    diaProcessor.ReleaseOpenSessions();
                }
            } while(this.ContinueEvent(baseEvent));
        }
        /// <summary>
        /// Each handler sets Event.continueStatus, which ContinueEvent then passes back; unlisted
        /// event codes are simply continued.
        /// </summary>
        private void HandleDebugEvent(DADebugEvent Event)
        {
            switch(Event.m_header.dwDebugEventCode)
            {
                case NativeDebugEventCode.CREATE_PROCESS_DEBUG_EVENT:
                    HandleCreateProcessDebugEvent(Event);
                    break;
                case NativeDebugEventCode.EXIT_PROCESS_DEBUG_EVENT:
                    HandleExitProcessDebugEvent(Event);
                    break;
                case NativeDebugEventCode.EXCEPTION_DEBUG_EVENT:
                    HandleExceptionDebugEvent(Event);
                    break;
                case NativeDebugEventCode.LOAD_DLL_DEBUG_EVENT:
                    HandleLoadDllDebugEvent(Event);
                    break;
                case NativeDebugEventCode.UNLOAD_DLL_DEBUG_EVENT:
                    HandleUnloadDllDebugEvent(Event);
                    break;
                case NativeDebugEventCode.OUTPUT_DEBUG_STRING_EVENT:
                    HandleOutputDebugStringDebugEvent(Event);
                    break;
                case NativeDebugEventCode.CREATE_THREAD_DEBUG_EVENT:
                    HandleCreateThreadDebugEvent(Event);
                    break;
                case NativeDebugEventCode.EXIT_THREAD_DEBUG_EVENT:
                    HandleExitThreadDebugEvent(Event);
                    break;
                default:
                    Event.continueStatus = ContinueStatus.DBG_CONTINUE;
                    break;
            }
        }
        /// <summary>
        /// Events from other processes only have their image file handle closed. For the main
        /// process it records its handles and image addresses, and names the main module from the
        /// process name plus .exe (a process named app becomes app.exe). It then sets up the
        /// runtime-load trap for created processes and registers the main module when it is among
        /// the selected modules.
        /// </summary>
        private void HandleCreateProcessDebugEvent(DADebugEvent Event)
        {
            Event.continueStatus = ContinueStatus.DBG_CONTINUE;
            // A child process (traced with traceChild) keeps the main process's handles and modules.
            if (Event.ProcessId != basicInfo.dwProcessId)
            {
                if (Event.m_union.CreateProcess.hFile != IntPtr.Zero && Event.m_union.CreateProcess.hFile != (IntPtr)(-1))
                    Win32API.CloseHandle(Event.m_union.CreateProcess.hFile);
                return;
            }
            basicInfo.hProcess = Event.m_union.CreateProcess.hProcess;
            basicInfo.hThread = Event.m_union.CreateProcess.hThread;
            mainModule.baseAddr = Event.m_union.CreateProcess.lpBaseOfImage;
            mainModule.lpStartAddress = Event.m_union.CreateProcess.lpStartAddress;
            if (Event.m_union.CreateProcess.hFile != IntPtr.Zero && Event.m_union.CreateProcess.hFile != (IntPtr)(-1))
                Win32API.CloseHandle(Event.m_union.CreateProcess.hFile);
            if (this.startType != ProcessStartType.Create && startType != ProcessStartType.Attach)
                this.startType = ProcessStartType.ChildProc;
            Process proc = Process.GetProcessById(basicInfo.dwProcessId);
            mainModule.Name = proc.ProcessName + ".exe";
            // If the trap setup fails in a created process, the handler stops before registering
            // the main module, and nErrorFlag is set to -1.
            if ((startType == ProcessStartType.Create) && !(NativeWrapper.SetupLoadRTTrap(this)))
            {
                // Inject DLL failed.
                MessageBox.Show("Load instrumentation module failed.");
                nErrorFlag = -1;
                return;
            }
            if (selectedModules.ContainsKey(mainModule.Name))
            {                
                mainModule.debugInfo = (ModuleDebugInfo)selectedModules[mainModule.Name];
                mainModule.SelectedForInst = true;
                mainModule.serialNum = mainModule.debugInfo.SerialNum;
                // Add throws on a serial number already present, unlike the indexer used for DLLs.
                moduleMap.Add(mainModule.serialNum, mainModule);               
            }
            // An attached process already has the runtime DLL, so instrumentation is tried right
            // away.
            if (this.startType == ProcessStartType.Attach)
                NativeWrapper.TryDoInstrumentation(this);
        }
        /// <summary>
        /// Only the main process's exit triggers the control's exit handling and the closing of its
        /// thread and process handles. The fields are cleared so TerminateProcess sees no live
        /// handle afterwards.
        /// </summary>
        private void HandleExitProcessDebugEvent(DADebugEvent Event)
        {
            Event.continueStatus = ContinueStatus.DBG_CONTINUE;
            if (Event.ProcessId != basicInfo.dwProcessId)
                return;
            theControl.ProcessProcExit();
            try
            {
                Win32API.CloseHandle(basicInfo.hThread);
                Win32API.CloseHandle(basicInfo.hProcess);
                basicInfo.hThread = IntPtr.Zero;
                basicInfo.hProcess = IntPtr.Zero;
            }
            catch (Exception)
            { 
            }
        }
        /// <summary>
        /// Non-breakpoint exceptions are returned as not handled so the target handles them itself.
        /// Breakpoints are checked in a fixed order: the entry breakpoint, then the RT-load trap,
        /// both only for processes not attached. Anything else is looked up in instrumentMap, and
        /// unknown addresses are continued without logging.
        /// </summary>
        private void HandleExceptionDebugEvent(DADebugEvent Event)
        {
            Event.continueStatus = ContinueStatus.DBG_CONTINUE;
            if (Event.m_union.Exception.ExceptionRecord.ExceptionCode == ExceptionCode.STATUS_BREAKPOINT)
            {
                if (startType != ProcessStartType.Attach && (IntPtr)Event.m_union.Exception.ExceptionRecord.ExceptionAddress == mainModule.lpStartAddress)
                {
                    // The entry byte is restored and the instruction cache flushed before the
                    // instrumentation DLL load starts, so the entry code runs as written once
                    // execution returns there. If the write fails, the handler returns with the
                    // breakpoint simply continued.
                    byte[] cb = new byte[1];
                    cb[0] = startByte;
                    if(!NativeWrapper.WriteMemory(basicInfo.hProcess, mainModule.lpStartAddress, cb)) return;
                    Win32API.FlushInstructionCache(basicInfo.hProcess, mainModule.lpStartAddress, 1);
                    NativeWrapper.LoadInstDllToProcess(this);
                    return;
                }
                else if (startType != ProcessStartType.Attach && ((IntPtr)(Event.m_union.Exception.ExceptionRecord.ExceptionAddress) == RTLoadTrapAddr))
                {
                    // Once the runtime DLL has loaded, the trace flag is set from the control and
                    // instrumentation is applied. The temporary block at RTLoadInstAddress is
                    // freed if there is one, and the thread is put back at the entry address.
                    RTLoaded = true;
                    NativeWrapper.SetTraceFlagInRT(this, theControl.IsTranceOn());
                    NativeWrapper.TryDoInstrumentation(this);
                    if(RTLoadInstAddress != IntPtr.Zero)
                        Win32API.VirtualFreeEx(basicInfo.hProcess, RTLoadInstAddress, UIntPtr.Zero, 0x8000);
                    NativeWrapper.SetThreadPC(this, Event.ThreadId, mainModule.lpStartAddress);
                    return;
                }
                // Initialized becomes true on the first breakpoint past these two startup traps.
                this.Initialized = true;
                IntPtr p = Event.m_union.Exception.ExceptionRecord.ExceptionAddress;
                if (!instrumentMap.ContainsKey(p)) return;
                InstrumentInfo instInfo = (InstrumentInfo)instrumentMap[p];
                // The thread is sent to the instrumentation block for this address before the hit
                // is logged with its boundary flag.
                NativeWrapper.SetThreadPC(this, Event.ThreadId, instInfo.blockAddr);
                DALogTrace.DoLogTrace(this, Event.m_union.Exception.ExceptionRecord.ExceptionAddress, Event.ProcessId, Event.ThreadId, instInfo.fBoundary);
            }
            else
                Event.continueStatus = ContinueStatus.DBG_EXCEPTION_NOT_HANDLED;
        }
        private void HandleLoadDllDebugEvent(DADebugEvent Event)
        {
            Event.continueStatus = ContinueStatus.DBG_CONTINUE;
            string szModuleName;
            // Looks up the DLL's name in the target from its base address; if that fails or gives
            // an empty name, nothing is registered.
            if(!NativeWrapper.GetModuleNameInProcess(basicInfo.hProcess, Event.m_union.LoadDll.lpBaseOfDll, out szModuleName)) return;
            if(szModuleName.Length == 0) return;
            // Modules are matched by plain file name; a DLL loaded again (after being freed)
            // replaces its earlier entry.
            if(selectedModules.ContainsKey(szModuleName))
            {                
                DAModule InstModule = new DAModule();
                InstModule.Name = szModuleName;
                InstModule.debugInfo = (ModuleDebugInfo)selectedModules[szModuleName];
                InstModule.baseAddr = Event.m_union.LoadDll.lpBaseOfDll;
                InstModule.hFile = Event.m_union.LoadDll.hFile;
                Modules[InstModule.Name] = InstModule;
                InstModule.serialNum = InstModule.debugInfo.SerialNum;
                moduleMap[InstModule.serialNum] = InstModule;

            }
            if (Event.m_union.LoadDll.hFile != IntPtr.Zero && Event.m_union.LoadDll.hFile != (IntPtr)(-1))
                Win32API.CloseHandle(Event.m_union.LoadDll.hFile);
            // In attached processes each DLL load retries instrumentation, so modules loaded after
            // attaching are covered too.
            if (this.startType == ProcessStartType.Attach)
                NativeWrapper.TryDoInstrumentation(this);
        }
        private void HandleUnloadDllDebugEvent(DADebugEvent Event)
        {
            Event.continueStatus = ContinueStatus.DBG_CONTINUE;
        }
        private void HandleOutputDebugStringDebugEvent(DADebugEvent Event)
        {
            Event.continueStatus = ContinueStatus.DBG_CONTINUE;
        }
        private void HandleCreateThreadDebugEvent(DADebugEvent Event)
        {
            Event.continueStatus = ContinueStatus.DBG_CONTINUE;
        }
        private void HandleExitThreadDebugEvent(DADebugEvent Event)
        {
            Event.continueStatus = ContinueStatus.DBG_CONTINUE;
        }
        public delegate int  ThreadProc(IntPtr param);
    }
    /// <summary>
    /// Sort key for process list entries: by name, then by numeric id.
    /// </summary>
    class ProcItem : IComparable
    {
        public string procId;
        public string procName;
        /// <summary>
        /// Returns 0 for null or a non-ProcItem. Equal names fall back to the difference of the
        /// parsed ids: ids 12 and 7 give 5, so 7 sorts first. An id that is not a number makes
        /// int.Parse throw.
        /// </summary>
        public int CompareTo(object obj)
        {
            int diff = 0;
            if(obj!=null && obj is ProcItem)
            {
                ProcItem other = (ProcItem)obj;
                diff = procName.CompareTo(other.procName);
                if(diff == 0) diff = int.Parse(procId) - int.Parse(other.procId);
            }
            return diff;
        }
    }
}
