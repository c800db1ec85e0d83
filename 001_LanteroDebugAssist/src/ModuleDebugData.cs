/*
 * Holds per-module debugging state and wraps a native debug event as a header plus a union. The
 * event code, thread id and process id are read from the header, and the continue status can be
 * changed by whoever handles the event.
 */
using System;

namespace Lantero.DebugAssist {
	public class DAModule {
		public int serialNum;
		public string Name="";
		public string fullPath;
		public IntPtr baseAddr;
		public IntPtr hFile;
		public ModuleType moduleType;
		public ModuleDebugInfo debugInfo;
		public IntPtr lpStartAddress;
		public bool SelectedForInst;
		public bool Instrumented;
	};

	/// <summary>
	/// Wrapper class of DebugEvent
	/// </summary>
	public class DADebugEvent {
		public DebugEventHeader m_header;
		public DebugEventUnion m_union;
		/// <summary>
		/// Starts as DBG_EXCEPTION_NOT_HANDLED until a handler sets continueStatus.
		/// </summary>
		public ContinueStatus m_ContinueStatus = ContinueStatus.DBG_EXCEPTION_NOT_HANDLED;

		public DADebugEvent(ref DebugEventHeader header,ref DebugEventUnion union) {
			m_header = header;
			m_union = union;
		}

		public NativeDebugEventCode EventCode {
			get {return m_header.dwDebugEventCode;}
		}
		public int ThreadId {
			get { return (int)m_header.dwThreadId; }
		}
		public int ProcessId {
			get { return (int)m_header.dwProcessId; }
		}
		public ContinueStatus continueStatus {
			get { return m_ContinueStatus; }
			set { m_ContinueStatus = value;}
		}
	};
}
