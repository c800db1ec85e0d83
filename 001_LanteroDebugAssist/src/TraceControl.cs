using System;
using System.Collections;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using EnvDTE;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace Lantero.DebugAssist
{
	/// <summary>
	/// The header strip and the scrolling content panel share the window with the message text box
	/// and the help panel. Only one of the content panel, message box or help panel is in front at
	/// a time; OnHelp, OnShowMessage and DoShowResult switch between them.
	/// </summary>
	public class TraceControl : System.Windows.Forms.UserControl
	{
		#region private constants

		/// <summary>
		/// Fixed names that another process must use to open the named pipe and the named event
		/// created in SetupNamedPipe and SetupNamedEvent. The pipe name begins with the
		/// local-machine pipe prefix.
		/// </summary>
		private const string strPipename = "\\\\.\\pipe\\daassittracepipe_&_"; 
		private const string strEventname = "daassittraceevent_&_"; 
		#endregion

		#region class private member vars and objects

		/// <summary>
		/// Fonts used only by panelHeader_Paint and released in Dispose. The underlined ones mark
		/// the function and file texts whose rectangles panelHeader_MouseMove uses for tooltips.
		/// </summary>
		private Font		mainFont	= new Font("Courier New", 9, FontStyle.Regular);
		private Font		fileFont	= new Font("Courier New", 9, FontStyle.Underline);
		private Font		funcFont	= new Font("Courier New", 9, FontStyle.Underline);

		private Brush		mainBrush	= Brushes.Black;
		private Brush		fileBrush	= Brushes.Black;
		private Brush		lineBrush	= Brushes.Blue;

		private IServiceProvider serviceProvider = null;
		private bool processRunning = false;
		private bool traceOn = false;
		/// <summary>
		/// Created once in the provider constructor and reused by every OnSetupScope call, so its
		/// fields carry over between dialogs.
		/// </summary>
		private SetScopeFrm setScopeFrm;

		/// <summary>
		/// Win32 handles, where IntPtr.Zero means "not created". The anonymous pipe's write end is
		/// handed to daProcess.hWritePipe. The named pipe is read by resultThread20 and
		/// resultThread21, and the event is set in DoShowResult. Dispose closes any handle that is
		/// still non-zero.
		/// </summary>
		private IntPtr	theReadPipe		= IntPtr.Zero;
		private IntPtr	theWritePipe	= IntPtr.Zero;
		private IntPtr	theNamedPipe	= IntPtr.Zero;
		private IntPtr	theNamedEvent	= IntPtr.Zero;

	 	/// <summary>
	 	/// Holds the state that all the methods share: threadResult (thread id to point list),
	 	/// threadList (ThreadItem per thread), lineInfoMap, module lists and the runtime addresses
	 	/// read from the named pipe.
	 	/// </summary>
	 	DAProcess daProcess;

		/// <summary>
		/// Reads single 21-byte records from the anonymous pipe into theTraceDataPoolTrap.
		/// </summary>
		System.Threading.Thread resultThread;

		/// <summary>
		/// Accepts named-pipe clients; a new Thread object is made in
		/// OnStartProcess/OnAttachProcess before each Start.
		/// </summary>
		System.Threading.Thread resultThread20;

		/// <summary>
		/// Reads 21000-byte blocks from the named pipe into theTraceDataPool. It is started by
		/// resultThread20 and replaced by ProcessProcExit after it is aborted.
		/// </summary>
		System.Threading.Thread resultThread21;

		private ResultProcessor			resultProcessor;

		/// <summary>
		/// Filled by panelContent_MouseMove for the hovered node. It is read by panelHeader_Paint,
		/// which also stores the funcRect and fileRect hit areas that panelHeader_MouseMove tests.
		/// </summary>
		private HeaderData				headerData;

		/// <summary>
		/// Keeps the header tooltip from being shown again on every mouse move while the pointer
		/// stays over the same area.
		/// </summary>
		private bool					tipHeaderFile_visible = false;

		private bool					nodeTip_visible = false;

		/// <summary>
		/// Pools written by the reader threads and emptied by DepoolTraceData on the UI thread.
		/// ArrayList.Synchronized locks each single Add, RemoveAt or Count call, not a sequence of
		/// them. theTraceDataPoolTrap holds 21-byte arrays; theTraceDataPool holds 21000-byte
		/// arrays of 1000 records each.
		/// </summary>
		private ArrayList				theTraceDataPool = ArrayList.Synchronized( new ArrayList() );
		private ArrayList				theTraceDataPoolTrap = ArrayList.Synchronized( new ArrayList() );

		private object					thisLock = new object();
		
		/// <summary>
		/// Set by LoadTraceSetting only once a settings file was opened, so a missing file makes
		/// the next start or attach try to load it again.
		/// </summary>
		private bool					traceSettingLoaded = false;

		/// <summary>
		/// onOpenedData marks that the shown result came from a file, which OnStartTrace and
		/// OnPurgeResult confirm before discarding. dataModified is cleared by save and open and
		/// set by OnStartTrace.
		/// </summary>
		public bool						onOpenedData	= false;
		public string					openedFileName	= "";
		public bool						dataModified	= false;
		public bool						hasNewFlushData = false;
		#endregion


		private System.Windows.Forms.Panel panelResult;
		private Lantero.DebugAssist.User_Control.DAContentCtrl panelContent;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.ContextMenuStrip ctMenuStripMain;
		private System.Windows.Forms.ToolStripMenuItem checkThreadRelationToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem hideRelationChartToolStripMenuItem;
		private System.Windows.Forms.ToolTip tipHeaderFile;
		private System.Windows.Forms.ToolTip nodeTip;
		private Lantero.DebugAssist.User_Control.DAHeaderCtrl panelHeader;
		private TextBox txtMsgPanel;
		private ContextMenuStrip ctMenuStripMsgPanel;
		private ToolStripMenuItem copyToolStripMenuItem;
		private ToolStripMenuItem clearToolStripMenuItem;
		private ContextMenuStrip ctMenuStripDummy;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// This overload only builds the UI. daProcess, resultProcessor, setScopeFrm, headerData
		/// and the reader threads stay null, so the trace and mouse methods need the provider
		/// overload.
		/// </summary>
		public TraceControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		   	// With UserPaint, AllPaintingInWmPaint and OptimizedDoubleBuffer together, WinForms
		   	// paints the control in one buffered pass instead of erasing the background first.
		   	this.SetStyle(ControlStyles.UserPaint | 
				ControlStyles.AllPaintingInWmPaint | 
				ControlStyles.OptimizedDoubleBuffer, true);
		}

		public TraceControl(System.IServiceProvider provider)
		{
			serviceProvider = provider;

			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

		   	this.SetStyle(ControlStyles.UserPaint | 
				ControlStyles.AllPaintingInWmPaint | 
				ControlStyles.OptimizedDoubleBuffer, true);

			// All four handles start at zero; OnStartProcess, OnAttachProcess and Dispose test
			// them or overwrite them.
			theReadPipe		= IntPtr.Zero;
			theWritePipe	= IntPtr.Zero;
			theNamedPipe	= IntPtr.Zero;
			theNamedEvent   = IntPtr.Zero;

			// Every 700 ms tmrPlay_Tick advances playback by one node while playing is on.
			tmrPlay.Interval = 700;

			// The threads are only constructed here; OnStartProcess/OnAttachProcess start
			// resultThread and a fresh resultThread20, and resultThread20 starts resultThread21.
			resultThread = new System.Threading.Thread( new System.Threading.ThreadStart(this.ProcessResultThreadFunc ));

			resultThread20 = new System.Threading.Thread( new System.Threading.ThreadStart(this.ProcessResultThreadFunc20 ));

			resultThread21 = new System.Threading.Thread( new System.Threading.ThreadStart(this.ProcessResultThreadFunc21 ));

			string processStr	= "";
			string argumentStr	= "";
  			string workDirStr	= "";

			// DAProcess begins with an empty program, arguments and working folder;
			// LoadTraceSetting and OnSetupScope fill them in later.
			daProcess = new DAProcess(processStr, argumentStr, workDirStr, false);
			// resultProcessor draws into panelContent and panelHeader and writes lines to
			// txtMsgPanel. daProcess gets links back to it and to this control, so the two objects
			// refer to each other.
			resultProcessor = new ResultProcessor( daProcess, panelContent, panelHeader, txtMsgPanel );
			setScopeFrm = new SetScopeFrm(daProcess);
			daProcess.resultProcessor = resultProcessor;
			daProcess.theControl = this;

			headerData		= new HeaderData();

			// Giving txtMsgPanel and panelDoc this control as parent moves them out of
			// panelResult, so filling the control they cover the header and content panels
			// whenever they are brought to the front.
			txtMsgPanel.Parent = this;
			txtMsgPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			txtMsgPanel.BringToFront();

			panelDoc.Parent = this;
			panelDoc.Dock = System.Windows.Forms.DockStyle.Fill;
			panelDoc.SendToBack();

			string	errorStr = "";

			// The product dates are saved first and then checked; any problem text is shown in a
			// message box but does not stop construction.
			Licensing.SaveProductDates();

			Licensing.CheckProductDates( ref errorStr );

			if( errorStr.Length > 0 )
			{
				MessageBox.Show( errorStr );
			}
		}

		/// <summary>
		/// Invalidate followed by Update repaints both panels at once rather than waiting for the
		/// next idle paint.
		/// </summary>
		public void UpdateResult()
		{
			panelContent.Invalidate();
			panelContent.Update();
			panelHeader.Invalidate();
			panelHeader.Update();
		}

		/// <summary>
		/// Adds one decoded point to its thread's list and creates the list and ThreadItem the
		/// first time a thread id appears. The same ArrayList is stored in threadResult and as
		/// ThreadItem.resultList, so later adds show through both.
		/// </summary>
		public void AddResultPoint(int threadid, ResultPoint resp)
		{
			// Times are rebased on daProcess.lTraceBaseTime. For example, a raw time of 5,000,000
			// with a base of 4,200,000 is stored as 800,000.
			resp.time -= daProcess.lTraceBaseTime;

			if(daProcess.threadResult.ContainsKey(threadid))
			{
				ArrayList resList = (ArrayList)daProcess.threadResult[threadid];
				resList.Add(resp);
			}
			else
			{
				ArrayList resList = new ArrayList();
				resList.Add(resp);
				daProcess.threadResult.Add(threadid, resList);

				// indexProcesssed -1, an empty rectangle and empty open lists mark a thread that
				// ResultProcessor has not yet laid out.
				ThreadItem tItem = new ThreadItem();
				tItem.threadId = threadid;
				tItem.indexProcesssed = -1;
				tItem.resultList = resList;
				tItem.threadRect = new Rectangle(0, 0, 0, 0);
				tItem.openNodeList = new ArrayList();
				tItem.openExpSignList = new ArrayList();

				daProcess.threadList.Add(tItem);
			}
		}

		/// <summary>
		/// Drains both pools into daProcess and returns true when there was anything to drain. It
		/// returns false right away when both pools are empty, and also when a ResultPoint cannot
		/// be allocated; in that case the rest of the data stays pooled.
		/// </summary>
		public bool DepoolTraceData()
		{
			// DoShowResult uses a false result, together with forceRefresh and hasNewFlushData, to
			// skip rebuilding the trees.
			if( theTraceDataPoolTrap.Count == 0 && theTraceDataPool.Count == 0 )
			{
				return false;
			}

			bool threadSuspend  = false;
			bool threadSuspend2 = false;

			// The running reader threads are suspended while the pools are read, so no block is
			// added between reading index 0 and removing it. Each one is resumed on every exit
			// path below only if it was suspended here.
			if( resultThread.ThreadState == System.Threading.ThreadState.Running )
			{
				resultThread.Suspend();
				threadSuspend = true;
			}

			if( resultThread21.ThreadState == System.Threading.ThreadState.Running )
			{
				resultThread21.Suspend();
				threadSuspend2 = true;
			}

			// Trap records are 21 bytes each: thread id (4), time (8), line number (4), function
			// address (4), boundary flags (1), read in that order with BitConverter.
			while( theTraceDataPoolTrap.Count > 0 )
			{
				byte[] DataBuf = (byte[])theTraceDataPoolTrap[0];
				int off = 0;


				ResultPoint resp = null;

   				try 
				{
					resp = new ResultPoint();
				}
				catch( Exception )
				{
   				} 

				// The allocation is wrapped so that an out-of-memory failure becomes a message and
				// a false return instead of an exception in the UI thread.
				if( resp == null )
				{
					System.Windows.Forms.MessageBox.Show( "Not enough memory to show trace results. Please purge results and start trace again" );
					if( threadSuspend ) resultThread.Resume();
					if( threadSuspend2 ) resultThread21.Resume();
					return false;
				}


				int tid = System.BitConverter.ToInt32(DataBuf, off);
				off += 4;

				// A record whose thread id is zero is not added.
				if( tid != 0 )
				{
					resp.time = System.BitConverter.ToInt64(DataBuf, off);
					off += 8;

					int lineNumber = System.BitConverter.ToInt32(DataBuf, off);
					off += 4;

					int funcAddr = System.BitConverter.ToInt32(DataBuf, off);
					off += 4;

					resp.fboundary = DataBuf[off];
					off ++;

					IntPtr funcAddrPtr = (IntPtr)funcAddr;
					string strkey = lineNumber.ToString() + "_" + funcAddrPtr.ToString();

					// Only points whose key is in daProcess.lineInfoMap are kept; any other record
					// is dropped silently.
					if( daProcess.lineInfoMap.ContainsKey( strkey ) )
					{
						resp.lineDebugInfo = (LineDebugInfo)daProcess.lineInfoMap[strkey];
						AddResultPoint( tid, resp );
					}
				}

				// The head entry is removed only after it has been processed, so a record is never
				// lost between the read and the removal.
				theTraceDataPoolTrap.RemoveAt(0);
			}
						
			// Get an instance of the IVsStatusbar service.
			IVsStatusbar statusBar = (IVsStatusbar)Package.GetGlobalService(typeof(SVsStatusbar));

			// Build the string to display.
			uint cookie = 0;

			string msg = "DebugAssist: Retrieving trace data... ";

			// Indicate the start of the operation.
			statusBar.Progress(ref cookie, 1, "", 0, 0);

			// Each pooled block counts as 1000 steps. For example, three blocks give a total of
			// 3000, and progress reads 1000/3000, 2000/3000 and then 3000/3000.
			uint nSteps = (uint)theTraceDataPool.Count * 1000;

			int nProcessedSteps = 0;
			while( theTraceDataPool.Count > 0 )
			{
				byte[] DataBuf = (byte[])theTraceDataPool[0];
				int off = 0;

				// A 21000-byte block holds exactly 1000 of the 21-byte records, and this loop
				// walks them in order.
				for( int i = 0; i < 1000; i ++ )
				{
					ResultPoint resp = null;

   					try 
					{
						resp = new ResultPoint();
					}
					catch( Exception )
					{
   					} 

					if( resp == null )
					{
						System.Windows.Forms.MessageBox.Show( "Not enough memory to show trace results. Please purge results and start trace again" );
						if( threadSuspend ) resultThread.Resume();
						if( threadSuspend2 ) resultThread21.Resume();
						return false;
					}


					int tid = System.BitConverter.ToInt32(DataBuf, off);
					off += 4;

					// As in the trap loop, a zero thread id adds nothing.
					if( tid != 0 )
					{
						resp.time = System.BitConverter.ToInt64(DataBuf, off);
						off += 8;

						int lineNumber = System.BitConverter.ToInt32(DataBuf, off);
						off += 4;

						int funcAddr = System.BitConverter.ToInt32(DataBuf, off);
						off += 4;

						resp.fboundary = DataBuf[off];
						off ++;

						IntPtr funcAddrPtr = (IntPtr)funcAddr;
						string strkey = lineNumber.ToString() + "_" + funcAddrPtr.ToString();

						if( daProcess.lineInfoMap.ContainsKey( strkey ) )
						{
							resp.lineDebugInfo = (LineDebugInfo)daProcess.lineInfoMap[strkey];
							AddResultPoint( tid, resp );
						}
					}
				}

				nProcessedSteps += 1000;

				msg = "DebugAssist: Retrieving trace point: " + nProcessedSteps.ToString() + "/" + nSteps.ToString() + "...";
				statusBar.Progress(ref cookie, 1, msg, (uint)nProcessedSteps, nSteps);

				// Each block is removed only after its 1000 records and its progress update are
				// done.
				theTraceDataPool.RemoveAt(0);
			}			

			// Clear the progress bar.
			statusBar.Progress(ref cookie, 0, "", 0, 0);

			if( threadSuspend == true )
			{
				resultThread.Resume();
			}

			if( threadSuspend2 == true )
			{
				resultThread21.Resume();
			}

			return true;
		}

		/// <summary>
		/// Reader loop for the anonymous pipe, run on resultThread; it has no exit of its own and
		/// ends only when aborted.
		/// </summary>
		public void ProcessResultThreadFunc()
		{
			while( true )
			{
				// A fresh buffer is made for each read because the array itself is stored in the
				// pool.
				byte[] buf = new byte[21];

				int readbyte;
				bool bSuccess = Win32API.ReadFile(theReadPipe, buf, 21, out readbyte, IntPtr.Zero);

				// A read that fails or returns fewer than 21 bytes is dropped, and the loop reads
				// again.
				if( bSuccess == true && readbyte == 21 )
				{
					theTraceDataPoolTrap.Add( buf );
				} 
			}
		}

		/// <summary>
		/// Trace is marked off and the runtime's pending data is flushed before the block reader is
		/// aborted.
		/// </summary>
		public void ProcessProcExit()
		{
			traceOn = false;
			NativeWrapper.FinalFlushTraceDataInRT( daProcess );

			// A Thread object cannot be started twice, so a new unstarted resultThread21 is made
			// for the next named-pipe connection.
			resultThread21.Abort();
			resultThread21 = new System.Threading.Thread( new System.Threading.ThreadStart(this.ProcessResultThreadFunc21 ));
		}

		/// <summary>
		/// Connection loop for the named pipe: it waits for a client, reads a 20-byte header, then
		/// hands the pipe to resultThread21 and waits for it to end before accepting the next
		/// client.
		/// </summary>
		public void ProcessResultThreadFunc20()
		{
			while( true )
			{
				// Accepts a client connection.
				if( Win32API.ConnectNamedPipe( theNamedPipe, IntPtr.Zero) != true )
				{
					// Error 535 (pipe already connected) counts as a connection. Any other error
					// closes the pipe, zeroes theNamedPipe and ends this thread.
					int ret = Marshal.GetLastWin32Error();
					if( ret != 535 ) // 535 - pipe connected already.
					{
						Win32API.CloseHandle( theNamedPipe );
						theNamedPipe = IntPtr.Zero;
						break;
					}
				}

				// assume ERROR_PIPE_CONNECTED, which means client has connected. Continue processing.

				byte[] idBuf = new byte[20];

				int resBytes;
				// A short or failed header read is skipped, and the loop goes back to
				// ConnectNamedPipe.
				bool bSuccess = Win32API.ReadFile( theNamedPipe, idBuf, 20, out resBytes, IntPtr.Zero);

				if( bSuccess == true && resBytes == 20 )
				{
					int off = 0;

					// The header is five little-endian uint32 values in this order: trace flag,
					// log function, thread count, trace index and trace data addresses. They are
					// kept on daProcess for NativeWrapper calls.
					daProcess.RTTraceFlagAddr = System.BitConverter.ToUInt32(idBuf, off);
					off += 4;

					daProcess.RTLogFuncAddr = System.BitConverter.ToUInt32(idBuf, off);
					off += 4;

					daProcess.RTThreadCountAddr = System.BitConverter.ToUInt32(idBuf, off);
					off += 4;

					daProcess.RTTraceIndexAddr = System.BitConverter.ToUInt32(idBuf, off);
					off += 4;

					daProcess.RTTraceDataAddr = System.BitConverter.ToUInt32(idBuf, off);
					off += 4;

					resultThread21.Start();							

					// The client stays connected while its data is read; connect again only after that.
					resultThread21.Join();
				} 
			}
		}

		/// <summary>
		/// Block reader for the named pipe, run on resultThread21; it loops until ProcessProcExit
		/// or Dispose aborts it.
		/// </summary>
		public void ProcessResultThreadFunc21()
		{
			while( true )
			{
				// Each read gets its own 21000-byte array because the array is stored in
				// theTraceDataPool.
				byte[] DataBuf = new byte[21000];

				int resBytes;
				bool bSuccess = Win32API.ReadFile( theNamedPipe, DataBuf, 21000, out resBytes, IntPtr.Zero);

				if( bSuccess == true && resBytes == 21000 )
				{
					// Once more than 2000 blocks (over 2,000,000 records) wait in the pool,
					// further blocks are discarded. The first such block while trace is on also
					// stops the trace and writes the purge notice.
					if( theTraceDataPool.Count > 2000 )
					{
						// Checking traceOn makes the stop and the message happen once, since
						// OnStopTrace clears it.
						if( traceOn )
						{
							this.OnStopTrace();
							resultProcessor.AddErrorMessageLine( "Too many trace point hits, trace is turned off. To turn on trace, you need to Purge Trace Result first!" );
						}
					}
					else 
					{
						theTraceDataPool.Add( DataBuf );	
					}
				} 
			}
		}

		/// <summary>
		/// Replaces the whole text box content with daProcess.msgBuffer.
		/// </summary>
		public void UpdateMessagePanel()
		{
			txtMsgPanel.Text = daProcess.msgBuffer;
		}

		/// <summary>
		/// Refreshes processRunning from daProcess.GetProcessStatus on each call; only
		/// ProcessStatusType.Running counts as running.
		/// </summary>
		public bool IsProcessRunning()
		{
			processRunning = false;

			ProcessStatusType statusType = daProcess.GetProcessStatus();


			if( statusType == ProcessStatusType.Running )
			{
				processRunning = true;
			}

			return processRunning;
		}

		public bool IsTranceOn()
		{
			return traceOn;
		}


		/// <summary>
		/// Writes daProcess.threadResult (thread id to ResultPoint list) to a .dtd file chosen by
		/// the user, suggesting the last opened file name.
		/// </summary>
		public void SaveTraceData()
		{
			SaveFileDialog dlg = new SaveFileDialog();
			// If the dialog is cancelled, filename stays empty; the FileStream constructor then
			// throws for the empty path, and the catch below turns that into a quiet return.
			string filename = "";
			dlg.Filter = "DebugAssist trace data (*.dtd)|*.dtd";
			dlg.Title = "Save Trace Data As";
			dlg.FileName = openedFileName;

			if( dlg.ShowDialog() == DialogResult.OK )
			{
				filename = dlg.FileName.Trim();
				if( filename.Length == 0 )
				{
					return;
				}
			} 

			// Create overwrites an existing file; FileShare.Read lets others read it while it is
			// written.
			FileStream fs = null;
			try
			{
				fs = new FileStream( filename, FileMode.Create, FileAccess.Write, FileShare.Read );
			}
			catch( System.Exception )
			{
				return;
			}

			try
			{
				BinaryFormatter binfmt = new BinaryFormatter();
				// Simple assembly style writes assembly names without version details, so a file
				// can be read back by another build of this assembly.
				binfmt.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;

				binfmt.Serialize( fs, daProcess.threadResult );

				// dataModified is cleared only when Serialize returns; if it throws, the finally
				// still closes the file and the exception goes on to the caller.
				dataModified = false;
			} 
			finally 
			{ 
				fs.Close(); 
			}
		}

		/// <summary>
		/// Loads a .dtd file into daProcess.threadResult and rebuilds threadList from it. It
		/// returns true only when the file was read and rebuilt; the caller then redraws and sets
		/// onOpenedData.
		/// </summary>
		public bool OpenTraceData()
		{
			string filename = "";

			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = "DebugAssist trace data (*.dtd)|*.dtd|All files (*.*)|*.*";
			dlg.Title = "Open Trace Data From File";

			// A cancelled dialog, a missing file or a path that FileInfo rejects all return false
			// before anything in daProcess changes.
			if( dlg.ShowDialog() == DialogResult.OK )
			{
				filename = dlg.FileName.Trim();

				// check file exist, added 2/22/2007
				try
				{
					System.IO.FileInfo fi = new System.IO.FileInfo(filename);

					if( fi.Exists == false )
					{
						MessageBox.Show( "File does not exist" );
						return false;
					}
				}
				catch( System.Exception ) { return false; }

			} 
			else
			{
				return false;
			}

			FileStream fs = null;
			try
			{
				fs = new FileStream( filename, FileMode.Open, FileAccess.Read );
			}
			catch( System.Exception )
			{
				daProcess.startupProgram = "";
				daProcess.commandArgument = "";
				daProcess.moduleList = null;
				daProcess.extraModuleList = null;
				return false;
			}

			try
			{
				BinaryFormatter binfmt = new BinaryFormatter();
				binfmt.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;

				// TraceDataBinder limits the types the file may name to Hashtable, ArrayList and
				// this assembly's own types; any other type throws, and the catch below returns
				// false.
				binfmt.Binder = new TraceDataBinder();

				Hashtable newht = new Hashtable();
				// The resolve handler is hooked only around Deserialize, so assembly lookups are
				// redirected just while the file's types are bound.
				AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CommonUtil.CurrentDomain_AssemblyResolve);

				newht = (System.Collections.Hashtable)binfmt.Deserialize( fs );

				AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(CommonUtil.CurrentDomain_AssemblyResolve);

				// A null result leaves the previous data in place.
				if( newht == null )
				{
					return false;
				}

				// threadResult is replaced before threadList is cleared and rebuilt from it, so
				// the two again refer to the same lists.
				daProcess.threadResult = newht;

				daProcess.threadList.Clear();

				IDictionaryEnumerator	myenum = daProcess.threadResult.GetEnumerator();
     
				while( myenum.MoveNext() )
				{
					ArrayList resLt = (ArrayList)myenum.Value;

					int key = (int)myenum.Key;

					// Threads with no points get no ThreadItem, although their empty lists stay in
					// threadResult.
					if( resLt.Count == 0 )
					{
						continue;
					}

					ResultPoint resp = (ResultPoint)resLt[0];

					// Each ThreadItem starts unprocessed with empty open lists, as in
					// AddResultPoint; DoShowResult then builds its processedResults tree.
					ThreadItem tItem = new ThreadItem();
					tItem.threadId = key;
					tItem.indexProcesssed = -1;
					tItem.resultList = resLt;
					tItem.threadRect = new Rectangle(0, 0, 0, 0);
					tItem.openNodeList = new ArrayList();
					tItem.openExpSignList = new ArrayList();

					daProcess.threadList.Add(tItem);
				}

				openedFileName = filename;
				dataModified = false;
			} 
			catch( Exception )
			{
				return false;
			}
			finally 
			{ 
				fs.Close(); 
			}
			return true;
		}

		/// <summary>
		/// Saves the startup program, arguments and both module lists for the given solution under
		/// the install folder, in a subfolder named after the IDE version.
		/// </summary>
		public void SaveTraceSetting( string slnname )
		{
			string dteVersion = CommonUtil.GetDTEVersion();
			string instdir = CommonUtil.GetDebugAssistInstallDir();

			// Without an IDE version or install folder there is no place to save, so nothing is
			// written.
			if( dteVersion.Length == 0 || instdir.Length == 0 )
			{
				return;
			}

			// DirectoryInfo.Create does nothing if the folder already exists; a failure to create
			// it ends the save silently.
			DirectoryInfo di;
			try {
				di = new DirectoryInfo( instdir + "\\VS" + dteVersion );
				di.Create();
			}
			catch( Exception )
			{
				return;
			}

			slnname = slnname.Trim();
			if( slnname == null || slnname.Length == 0 )
			{
				return;
			}

			// For example, solution "MyApp" with IDE version "9.0" is saved to <install
			// dir>\VS9.0\TraceSetting_MyApp.dat.
			string filename = "TraceSetting_" + slnname + ".dat";

			string filePath = instdir + "\\VS" + dteVersion + "\\" + filename;

			FileStream fs = null;
			try
			{
				fs = new FileStream( filePath, FileMode.Create, FileAccess.Write, FileShare.Read );
			}
			catch( System.Exception )
			{
				return;
			}

			try
			{
				BinaryFormatter binfmt = new BinaryFormatter();
				binfmt.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;

				// SerializeItem carries only these four values, and LoadTraceSetting reads back
				// exactly the same ones.
				SerializeItem si = new SerializeItem();
				si.startupProgram	= daProcess.startupProgram;
				si.commandArgument	= daProcess.commandArgument;
				si.moduleList		= daProcess.moduleList;
				si.extraModuleList	= daProcess.extraModuleList;

				binfmt.Serialize( fs, si );
			} 
			finally 
			{ 
				fs.Close(); 
			}
		}

		/// <summary>
		/// Reads the settings saved by SaveTraceSetting for the given solution into daProcess.
		/// </summary>
		public void LoadTraceSetting( string slnname )
		{
			string dteVersion = CommonUtil.GetDTEVersion();
			string instdir = CommonUtil.GetDebugAssistInstallDir();

			if( dteVersion.Length == 0 || instdir.Length == 0 )
			{
				return;
			}

			slnname = slnname.Trim();
			if( slnname == null || slnname.Length == 0 )
			{
				return;
			}

			string filename = "TraceSetting_" + slnname + ".dat";

			string filePath = instdir + "\\VS" + dteVersion + "\\" + filename;

			// If the file cannot be opened, the four settings are reset to empty and null and
			// traceSettingLoaded stays false.
			FileStream fs = null;
			try
			{
				fs = new FileStream( filePath, FileMode.Open, FileAccess.Read );
			}
			catch( System.Exception )
			{
				daProcess.startupProgram = "";
				daProcess.commandArgument = "";
				daProcess.moduleList = null;
				daProcess.extraModuleList = null;
				return;
			}

			// A file that fails to deserialize leaves the earlier settings unchanged, because the
			// catch swallows the exception; traceSettingLoaded is still set below.
			try
			{
				BinaryFormatter binfmt = new BinaryFormatter();
				binfmt.AssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;

				SerializeItem si = new SerializeItem();

				AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CommonUtil.CurrentDomain_AssemblyResolve);

				si = (SerializeItem)binfmt.Deserialize( fs );

				AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(CommonUtil.CurrentDomain_AssemblyResolve);

				daProcess.startupProgram	= si.startupProgram;
				daProcess.commandArgument	= si.commandArgument;
				daProcess.moduleList		= si.moduleList;
				daProcess.extraModuleList	= si.extraModuleList;
			} 
			catch( Exception ) { ; }
			finally 
			{ 
				fs.Close(); 
			}
			
			traceSettingLoaded = true;
		}

		/// <summary>
		/// Returns the open solution's file name without ".sln", for example "C:\src\MyApp.sln"
		/// gives "MyApp". It returns an empty string when no solution is open, and the save and
		/// load methods then do nothing.
		/// </summary>
		private string GetCurrentOpenSolution()
		{
			string sln = "";
			DTE dte = (DTE)Package.GetGlobalService( typeof(DTE) );
			if( dte != null && dte.Solution != null && dte.Solution.IsOpen == true )
			{	
				try {
					System.IO.FileInfo fi = new System.IO.FileInfo( dte.Solution.FullName );
					sln = fi.Name;
					// Replace removes every ".sln" in the name, not only the extension.
					sln = sln.Replace( ".sln", "" );
				}
				catch( System.Exception ) { ; }
			}
			return sln;
		}


		/// <summary>
		/// Opens the trace scope dialog and, when the user accepts, copies its choices into
		/// daProcess, prepares the modules and saves the settings for the current solution.
		/// </summary>
		public void OnSetupScope()
		{

			string slnname = GetCurrentOpenSolution();

			// The saved settings are reloaded into the form only after project entries were marked
			// dirty or changed; otherwise the form keeps what it showed last time.
			if( daProcess.bPrjEntryDirty == true || daProcess.bPrjEntryChanged == true )
			{
				LoadTraceSetting( slnname );

				setScopeFrm.startProgram	= daProcess.startupProgram;
				setScopeFrm.commandArg		= daProcess.commandArgument;
				// The form gets clones of the module lists, so edits made in a cancelled dialog
				// never reach daProcess.
				if( daProcess.moduleList != null )
				{
					setScopeFrm.moduleList = daProcess.moduleList.Clone();
				} 
				else 
				{
					setScopeFrm.moduleList = null;
				}

				if( daProcess.extraModuleList != null )
				{
					setScopeFrm.extraModuleList	= daProcess.extraModuleList.Clone();
				} 
				else 
				{
					setScopeFrm.extraModuleList	= null;
				}
			}			

			// The form enumerates the solution's modules before every display, so projects added
			// since the last dialog appear.
			setScopeFrm.EnumSolutionModules();

			setScopeFrm.bAccept = false;

			// bPrjEntryChanged is false while the dialog is open and set to true afterwards
			// whatever the user chose.
			daProcess.bPrjEntryChanged = false;

			setScopeFrm.ShowDialog();

			daProcess.bPrjEntryChanged = true;

			if( setScopeFrm.bAccept == true )
			{
				daProcess.startupProgram	= setScopeFrm.startProgram;

				daProcess.commandArgument	= setScopeFrm.commandArg;

				// A null list from the form leaves daProcess's existing list in place rather than
				// clearing it.
				if( setScopeFrm.moduleList != null )
				{
					daProcess.moduleList = setScopeFrm.moduleList.Clone();
				}

				if( setScopeFrm.extraModuleList != null )
				{
					daProcess.extraModuleList = setScopeFrm.extraModuleList.Clone();
				}

				// The new scope is prepared and saved at once, but the message below notes that a
				// running process keeps the old one.
				daProcess.SetupModulesForTrace();	

				SaveTraceSetting( slnname );

				resultProcessor.AddMessageLine( "Trace settings have changed. Changes only take effect after restarting a process." );
			}
		}

		/// <summary>
		/// Returns false, with a message in both the panel and a box, when the startup path is
		/// empty or names no existing file.
		/// </summary>
		private bool CheckStartupProgram( string startup )
		{
			string errorMsg;
			if( startup.Length == 0 )
			{
				errorMsg = "Startup program is not set. Make sure trace settings are complete in Setup Trace Scope Windows.";

				resultProcessor.AddErrorMessageLine( errorMsg );
				MessageBox.Show( errorMsg );

				return false;
			}

			System.IO.FileInfo fi = new System.IO.FileInfo( startup );

			if( fi.Exists == false )
			{
				errorMsg = "Startup program: " + startup + " does not exist.";

				resultProcessor.AddErrorMessageLine( errorMsg );
				MessageBox.Show( errorMsg );

				return false;
			}

			return true;
		}


		/// <summary>
		/// Marks project entries dirty so that the next OnSetupScope reloads the saved settings.
		/// </summary>
		public void SetProjectItemChanged()
		{
			daProcess.bPrjEntryDirty = true;
		}


		/// <summary>
		/// Creates the inbound named pipe under strPipename with a security descriptor built from
		/// the SDDL below. It returns false after reporting an error when creation fails.
		/// </summary>
		private bool SetupNamedPipe()
		{
			SECURITY_ATTRIBUTES		securityAttr;

			// The first assignment is replaced below, where the descriptor bytes are copied to
			// unmanaged memory.
			securityAttr = new SECURITY_ATTRIBUTES();
			securityAttr.lpSecurityDescriptor = IntPtr.Zero;

			// Initialize a security descriptor whose DACL grants all access to the pipe's owner
			// (OWNER RIGHTS, S-1-3-4), the user the traced process runs as, and to no one else.
			System.Security.AccessControl.RawSecurityDescriptor rsd = new System.Security.AccessControl.RawSecurityDescriptor( 
				"D:(A;;GA;;;S-1-3-4)" );

			securityAttr.nLength				= Marshal.SizeOf( typeof(SECURITY_ATTRIBUTES) );
			// A non-zero bInheritHandle makes the pipe handle inheritable by child processes.
			securityAttr.bInheritHandle			= 1;
			securityAttr.lpSecurityDescriptor	= IntPtr.Zero;

			// The descriptor's binary form is copied into AllocHGlobal memory because
			// SECURITY_ATTRIBUTES needs a native pointer to it.
			byte[] dacl = new byte[rsd.BinaryLength];

			rsd.GetBinaryForm( dacl, 0 );

			securityAttr.lpSecurityDescriptor = Marshal.AllocHGlobal( dacl.Length );

			Marshal.Copy( dacl, 0, securityAttr.lpSecurityDescriptor, dacl.Length );

			// The structure is pinned so that its address stays fixed while CreateNamedPipe reads
			// it.
			GCHandle pinned_securityAttr = GCHandle.Alloc( securityAttr, GCHandleType.Pinned );

			// Open mode is inbound only, and pipe mode 0 selects byte mode. Up to 255 instances
			// are allowed, with 4800-byte buffers each way.
			theNamedPipe = Win32API.CreateNamedPipe(
				strPipename,				// nt6  // pipe name 
				Win32API.PIPE_ACCESS_INBOUND,				// pipe open mode 
				0,											// pipe end mode 
				255,// PIPE_UNLIMITED_INSTANCES,			// maximum number of instances 
				4800,										// output buffer size 
				4800,										// input buffer size 
				0,											// client time-out 
				pinned_securityAttr.AddrOfPinnedObject() ); // pointer to security attributes 

			// The pin and the descriptor memory are released right after the call returns; both
			// only need to live for the call itself.
			pinned_securityAttr.Free();

			Marshal.FreeHGlobal( securityAttr.lpSecurityDescriptor );
			securityAttr.lpSecurityDescriptor = IntPtr.Zero;


			// Both INVALID_HANDLE_VALUE and zero count as failure.
			if( theNamedPipe == new IntPtr( Win32API.INVALID_HANDLE_VALUE ) 
				|| theNamedPipe == IntPtr.Zero )
			{
				string errorMsg = "Create named pipe failed.";

				resultProcessor.AddErrorMessageLine( errorMsg );
				MessageBox.Show( errorMsg );
				return false;
			}

			return true;
		}

		/// <summary>
		/// Creates or opens the named auto-reset event under strEventname, starting unsignaled.
		/// DoShowResult sets it; auto-reset means each SetEvent releases one waiter.
		/// </summary>
		private bool SetupNamedEvent()
		{

			theNamedEvent = Win32API.CreateEvent(
				IntPtr.Zero,            // no security attributes 
				false,                  // auto-reset event 
				false,					// initial state is nonsignaled 
				strEventname );         // named event					

			if( theNamedEvent == new IntPtr( Win32API.INVALID_HANDLE_VALUE ) 
				|| theNamedEvent == IntPtr.Zero )
			{
				string errorMsg = "Create named event failed.";

				resultProcessor.AddErrorMessageLine( errorMsg );
				MessageBox.Show( errorMsg );
			   return false;
			}

			return true;
		}

		/// <summary>
		/// Starts the traced program. The order is license checks, daProcess.Init, settings,
		/// modules, startup check, function-only choice, debug info, then the pipes and reader
		/// threads, and finally daProcess.Create. Any failed step returns before the process is
		/// created.
		/// </summary>
		public void OnStartProcess()
		{
			// An expired state blocks the start; a date warning from CheckProductDates is shown
			// but does not.
			if( Licensing.prodState == ProductState.PSTATE_EXPIRED )
			{
				MessageBox.Show( "Debug Assistant has expired" );
				return;
			}

			string errorMsg = "";
			Licensing.CheckProductDates( ref errorMsg );

			if( errorMsg.Length > 0 )
			{
				MessageBox.Show( errorMsg );
			}

			Licensing.SaveProductDates();

			// The project and file limits apply only below the enterprise edition.
			if( Licensing.prodEdition != ProductEdition.PEDITION_ENT && daProcess.bProjectsOverLimit )
			{
				errorMsg = "Number of projects in the solution is over the limit of " + Licensing.PRJLIMIT.ToString() + ". ";
				errorMsg += "You can still trace a smaller solution. To remove the limit, Debug Assistant Enterprise Edition is required.";
				MessageBox.Show( errorMsg );
				return;
			}
			
			if( Licensing.prodEdition != ProductEdition.PEDITION_ENT && daProcess.bSelectedFileOverLimit )
			{
				errorMsg = "Number of files selected is over the limit of " + Licensing.FILELIMIT.ToString() + ". ";
				errorMsg += "Click on Setup Trace Scope button and change file selection. To remove the limit, Debug Assistant Professional Edition or above is required.";
				MessageBox.Show( errorMsg );
				return;
			}

			// This check stops the enterprise edition as well when bProjectsOverLimit is set,
			// which the first check lets through.
			if( daProcess.bProjectsOverLimit )
			{
				MessageBox.Show( "You lack the license for the solution." );
				return;
			}

			daProcess.Init(true);

			// Settings are loaded from disk only once per control, until a load succeeds; after
			// that the values from OnSetupScope or the last load are used.
			if( traceSettingLoaded == false )
			{
				string slnname = GetCurrentOpenSolution();
				LoadTraceSetting( slnname );
			}

			daProcess.SetupModulesForTrace();

			if( CheckStartupProgram( daProcess.startupProgram ) == false )
			{
				return;
			}

			// The user picks function-only tracing here; cancelling ends the start before any
			// debug info is loaded.
			CustomUI.FuncOnlyFrm fsFrm = new CustomUI.FuncOnlyFrm();
			fsFrm.ShowDialog();
			if( fsFrm.bAccept == false )
			{
				return;
			} 

			bool bFuncOnly = fsFrm.bFuncOnly;

			if( daProcess.LoadProcessDebugInfo( bFuncOnly ) == false )
			{
				return;
			}

			// The anonymous pipe and its reader are set up only when resultThread is not running;
			// the write end goes to daProcess for the traced side.
			if( resultThread.ThreadState != System.Threading.ThreadState.Running )
			{
				if( Win32API.CreatePipe( out theReadPipe, out theWritePipe, IntPtr.Zero, 0 ) == false ) 
				{
					errorMsg = "Create pipe failed.";

					resultProcessor.AddErrorMessageLine( errorMsg );
					MessageBox.Show( errorMsg );
					return;
				}

				daProcess.hWritePipe = theWritePipe;

				resultThread.Start();
			}

			// The event, the named pipe and a new resultThread20 are set up only when the
			// connection thread is not running, so repeated starts reuse a live listener.
			if( resultThread20.ThreadState != System.Threading.ThreadState.Running )
			{
				// create/open named event for daStartProc to signal

				if( SetupNamedEvent() == false )
				{
					return;
				}

				// create named pipe, for daStartProc to write back addressg of shared mem

				if( SetupNamedPipe() == false ) 
				{
					return;
				}

				resultThread20 = new System.Threading.Thread( new System.Threading.ThreadStart(this.ProcessResultThreadFunc20 ));
				resultThread20.Start();
			}

			daProcess.Create();
		}

		/// <summary>
		/// Same sequence as OnStartProcess, except that a process id comes from the attach dialog
		/// and there are no project or file limit checks or startup program check. It ends with
		/// daProcess.AttachProcess.
		/// </summary>
		public void OnAttachProcess()
		{
			if( Licensing.prodState == ProductState.PSTATE_EXPIRED )
			{
				MessageBox.Show( "Debug Assistant has expired" );
				return;
			}

			string errorMsg = "";
			Licensing.CheckProductDates( ref errorMsg );

			if( errorMsg.Length > 0 )
			{
				MessageBox.Show( errorMsg );
			}

			Licensing.SaveProductDates();

			AttachProcFrm paFrm = new AttachProcFrm();

			paFrm.ShowDialog();

			if( paFrm.Accept == false )
			{
				return;
			}

			// Selection 0 is treated as no process chosen.
			if( paFrm.Selection == 0 )
			{
				MessageBox.Show( "Invalid process ID." );
				return;
			}

			daProcess.Init(true);

			uint selProcessID = paFrm.Selection;

			if( traceSettingLoaded == false )
			{
				string slnname = GetCurrentOpenSolution();
				LoadTraceSetting( slnname );
			}

			daProcess.SetupModulesForTrace();	

			CustomUI.FuncOnlyFrm fsFrm = new CustomUI.FuncOnlyFrm();
			fsFrm.ShowDialog();
			if( fsFrm.bAccept == false )
			{
				return;
			} 

			bool bFuncOnly = fsFrm.bFuncOnly;

			if( daProcess.LoadProcessDebugInfo( bFuncOnly ) == false )
			{
				return;
			}

			if( resultThread.ThreadState != System.Threading.ThreadState.Running )
			{
				if( Win32API.CreatePipe( out theReadPipe, out theWritePipe, IntPtr.Zero, 0 ) == false ) 
				{
					MessageBox.Show( "Create pipe failed." );
					return;
				}

				daProcess.hWritePipe = theWritePipe;

				resultThread.Start();
			}

			if( resultThread20.ThreadState != System.Threading.ThreadState.Running )
			{
				// create/open named event for daStartProc to signal

				if( SetupNamedEvent() == false )
				{
					return;
				}

				// create named pipe, for daStartProc to write back addressg of shared mem

				if( SetupNamedPipe() == false ) 
				{
					return;
				}

				resultThread20 = new System.Threading.Thread( new System.Threading.ThreadStart(this.ProcessResultThreadFunc20 ));
				resultThread20.Start();
			}

			// The attach runs last, after the pipes and listener threads exist.
			daProcess.AttachProcess( selProcessID );
		}

		/// <summary>
		/// On success the running and trace flags are cleared; on failure only an error line is
		/// written and the flags stay as they were.
		/// </summary>
		public void OnTerminiateProc()
		{
			string errorMsg = "";

			if(daProcess.TerminateProcess() == false)
			{
				errorMsg = "Process can not be terminated.";

				resultProcessor.AddErrorMessageLine( errorMsg );
				return;
			} 

			errorMsg = "Process is terminated.";

			resultProcessor.AddMessageLine( errorMsg );

			processRunning = false;
			traceOn = false;
		}

		/// <summary>
		/// Turns tracing on in daProcess and in the target runtime. If a file's data is shown, the
		/// user must confirm first; the data is then cleared and the empty view redrawn.
		/// </summary>
		public void OnStartTrace()
		{
			if( onOpenedData == true ) 
			{
				if(  MessageBox.Show( "Trace data from file is open, start trace will close current data file.",
						"DebugAssist", MessageBoxButtons.OKCancel ) != DialogResult.OK )
				{
					return;
				}

				daProcess.threadList.Clear();
				daProcess.threadResult.Clear();

				this.DoShowResult( true );
			}

			onOpenedData = false;
			openedFileName = "";

			// Live tracing marks the result as modified, so OnPurgeResult will ask before
			// discarding it.
			dataModified = true;

			daProcess.StartTrace();
			NativeWrapper.SetTraceFlagInRT( daProcess, true );
			traceOn = true;
		}

		/// <summary>
		/// Also called from resultThread21 when the pool overflows.
		/// </summary>
		public void OnStopTrace()
		{
			daProcess.StopTrace();
			NativeWrapper.SetTraceFlagInRT( daProcess, false );
			traceOn = false;
		}

		public void OnRegister()
		{
			CustomUI.ActivationFrm aFrm = new CustomUI.ActivationFrm();

			aFrm.ShowDialog();
		}

		/// <summary>
		/// Brings the help panel with the documentation links to the front.
		/// </summary>
		public void OnHelp()
		{
			txtMsgPanel.SendToBack();
			panelDoc.BringToFront();
		}

		/// <summary>
		/// Refuses to save when there is no result table or it is empty.
		/// </summary>
		public void OnSaveResult()
		{
			if( daProcess.threadResult == null || daProcess.threadResult.Count == 0 )
			{
				MessageBox.Show( "No trace result to save!" );
				return;
			}

			SaveTraceData();
		}

		/// <summary>
		/// onOpenedData is set only after a successful load and redraw.
		/// </summary>
		public void OnOpenResult()
		{
			if( OpenTraceData() )
			{
				DoShowResult( true );
				onOpenedData = true;
			}
		}

		public void OnShowResult()
		{
			DoShowResult( false );
		}

		/// <summary>
		/// Pulls new data into daProcess and rebuilds every thread's ProcessedResultNode tree,
		/// unless nothing changed and no refresh was forced.
		/// </summary>
		public void DoShowResult( bool forceRefresh )
		{
			// The event is set before the pools are drained, and the 500 ms pause between them
			// lets anything the reader threads receive in that time join this drain.
			Win32API.SetEvent( theNamedEvent );
			
			// Both other panels go to the back so the content panel shows.
			txtMsgPanel.SendToBack();
			panelDoc.SendToBack();

			System.Threading.Thread.Sleep( 500 );
			NativeWrapper.ForceGCCollection();

			bool bNewData = DepoolTraceData();

			NativeWrapper.ForceGCCollection();

			// Nothing is rebuilt when forceRefresh is false, the drain found no data and no flush
			// flagged new data.
			if( forceRefresh == false && bNewData == false && hasNewFlushData == false )
			{
				return;
			}

			hasNewFlushData = false;

			// Each thread's points are sorted in place using ResultPoint's own ordering before the
			// trees are built, since the loop and function logic below depends on the sequence.
			IDictionaryEnumerator	myenum = daProcess.threadResult.GetEnumerator();
     
			while( myenum.MoveNext() )
			{
                ArrayList lt = (ArrayList)myenum.Value;
				lt.Sort();
			}

			// Get an instance of the IVsStatusbar service.
			IVsStatusbar statusBar = (IVsStatusbar)Package.GetGlobalService(typeof(SVsStatusbar));

			// Build the string to display.
			uint cookie = 0;

			string msg = "DebugAssist: Processing trace data... ";

			// Indicate the start of the operation.
			statusBar.Progress(ref cookie, 1, "", 0, 0);
			

			// The total step count is the number of points over all threads; progress is reported
			// every 1000 points.
			uint nSteps = 0;
			for( int i = 0; i < daProcess.threadList.Count; i ++ )
			{
				ThreadItem tItem = (ThreadItem)daProcess.threadList[i];

				nSteps += (uint)tItem.resultList.Count;
			}
			uint nProcessedSteps = 0;
			


			// Each thread's tree is rebuilt from scratch. The head node holds top-level function
			// nodes, function nodes hold the lines run in them, and loop head nodes hold one loop
			// node per repeated pass.
			for( int i = 0; i < daProcess.threadList.Count; i ++ )
			{
				ThreadItem tItem = (ThreadItem)daProcess.threadList[i];

				// theStack holds one Stack of LoopRange per open function. curStack is the one for
				// the current function, so loop ranges of a caller and callee stay separate.
				Stack theStack = new Stack();

				Stack curStack = null;

				ProcessedResultNode headNode = new ProcessedResultNode();
				headNode.nodeType   = ProcessedResultNodeType.HeadNode;
				headNode.parentNode = null;
				headNode.isNodeOpen = true;

				tItem.processedResults = headNode;

				// The head node is put in the open-node list so the top level is drawn expanded.
				tItem.openNodeList.Add(headNode);

				// lastNode and lastParent remember the previous point and its parent; the loop
				// test below compares the next point against them.
				ProcessedResultNode lastNode = null;
				ProcessedResultNode lastParent = null;
				ProcessedResultNode curParentNode = headNode;

				int n, j;
				for( n = tItem.resultList.Count, j = 0; j < n; j ++ )
				{
					nProcessedSteps ++;

					if( nProcessedSteps % 1000 == 0 )
					{
						msg = "DebugAssist: Processing trace point: " + nProcessedSteps.ToString() + "/" + nSteps.ToString() + "...";
						statusBar.Progress(ref cookie, 1, msg, nProcessedSteps, nSteps);
					}

					ResultPoint resp = (ResultPoint)tItem.resultList[j];

					// Every point becomes a regular node first; later steps may turn it into a
					// function node or move it under a loop node.
					ProcessedResultNode resNode = new ProcessedResultNode();
					resNode.Boundary = resp.fboundary;

					resNode.resultData = resp;
					resNode.nodeType = ProcessedResultNodeType.RegularNode;

					// Boundary bit 0x1 marks a function entry, and the first point of a thread is
					// treated the same way. A new loop-range stack is opened for that function.
					if( (resp.fboundary & 0x1) != 0 || headNode.childNodes.Count == 0 )
					{
						Stack loopRangeStack = new Stack();
						theStack.Push( loopRangeStack );
						curStack = loopRangeStack;

						// At the top level, a new function node that carries the entry point's
						// data is added under the head node.
						if(curParentNode.nodeType == ProcessedResultNodeType.HeadNode)
						{
							ProcessedResultNode newParentNode = new ProcessedResultNode();
							newParentNode.Boundary = resp.fboundary;
							newParentNode.nodeType = ProcessedResultNodeType.FunctionNode;
							newParentNode.parentNode = curParentNode;
							newParentNode.resultData = resp;
							newParentNode.Index = curParentNode.childNodes.Count;

							curParentNode.childNodes.Add(newParentNode);
							curParentNode = newParentNode;
						}
						else if( curParentNode.childNodes.Count > 0 )
						{
							// Deeper down, the caller's last line becomes the function node for
							// the call. If that line is already a function node from an earlier
							// call, a copy of it is added so each call gets its own node.
							ProcessedResultNode chkNode = (ProcessedResultNode)curParentNode.childNodes[curParentNode.childNodes.Count-1];

							if( chkNode.nodeType != ProcessedResultNodeType.FunctionNode )
							{
								chkNode.nodeType = ProcessedResultNodeType.FunctionNode;
							
								curParentNode = chkNode;
							}
							else
							{
								ProcessedResultNode newParentNode = new ProcessedResultNode();
								newParentNode.Boundary = chkNode.Boundary;
								newParentNode.parentNode = chkNode.parentNode;
								newParentNode.nodeType = ProcessedResultNodeType.FunctionNode;
								newParentNode.resultData = chkNode.resultData;
								newParentNode.Index = curParentNode.childNodes.Count;

								curParentNode.childNodes.Add(newParentNode);
								curParentNode = newParentNode;
							}

						}
					}

					// The point is added as the last child of the current function, so its Index
					// equals its position.
					resNode.parentNode = curParentNode;
					resNode.Index = curParentNode.childNodes.Count;
					curParentNode.childNodes.Add(resNode);

					bool bFunctionEnd = false;
					// Boundary bit 0x2 marks a function exit. The parent moves up one level, and
					// that function's loop-range stack is dropped so curStack again belongs to the
					// caller.
					if( (resp.fboundary & 0x2) != 0 )
					{
						if(curParentNode.parentNode != null)
						{
							curParentNode = curParentNode.parentNode;
						}

						bFunctionEnd = true;

						if( theStack.Count > 0 )
						{
							theStack.Pop();
						}
					
						if( theStack.Count > 0 )
						{
							curStack = (Stack)theStack.Peek();
						}
					}

					ProcessedResultNode curResParent = resNode.parentNode;

					// Two consecutive points in the same function, outside the top level, where
					// the line number does not increase mean a jump back, so a loop pass just
					// ended.
					if( lastNode != null && lastParent != null &&
						curResParent == lastParent && 
						resNode.parentNode.nodeType != ProcessedResultNodeType.HeadNode &&
						resNode.resultData.lineDebugInfo.lineNumber <= lastNode.resultData.lineDebugInfo.lineNumber )
					{
						// we got a loop header
						ProcessedResultNode resLoopNode = new ProcessedResultNode();
						resLoopNode.Boundary = resNode.Boundary;
						resLoopNode.nodeType = ProcessedResultNodeType.LoopNode;
						resLoopNode.parentNode = resNode;
						resLoopNode.resultData = resNode.resultData;

						uint loopBeginLineNum = resNode.resultData.lineDebugInfo.lineNumber;
						uint loopEndLineNum = lastNode.resultData.lineDebugInfo.lineNumber;

						// move loop child nodes to path
						ProcessedResultNode parentNode = resNode.parentNode;
						int idxStart = 0;
						int pos;
						int nChildCount = parentNode.childNodes.Count;
						// Scanning back from the end, the loop counts children whose lines lie in
						// the range and stops at the first one outside it. A loop head already on
						// the begin line is passed over without being counted. For 10, 11, 12, 11
						// the scan counts three and stops at 10.
						for( pos = nChildCount-1; pos >= 0; pos -- )
						{
							ProcessedResultNode tmpNode = (ProcessedResultNode)parentNode.childNodes[pos];

							if( tmpNode.resultData.lineDebugInfo.lineNumber > loopEndLineNum ||
								tmpNode.resultData.lineDebugInfo.lineNumber < loopBeginLineNum )
							{
								break;
							}

							if( tmpNode.nodeType != ProcessedResultNodeType.LoopHeadNode ||
								tmpNode.resultData.lineDebugInfo.lineNumber != loopBeginLineNum )
							{
								idxStart ++;
							}
						}

						int nLoopChildPos = 0;
						// All counted children except the last, which is the current point, move
						// into the new loop node. In the example, nodes 11 and 12 form the first
						// pass.
						for( nLoopChildPos = nChildCount - idxStart; nLoopChildPos < nChildCount - 1; nLoopChildPos ++ )
						{
							ProcessedResultNode tmpNode = (ProcessedResultNode)parentNode.childNodes[nLoopChildPos];

							tmpNode.parentNode = resLoopNode;
							tmpNode.Index = resLoopNode.childNodes.Count;
							resLoopNode.childNodes.Add( tmpNode );
						}

						// remove the loop child nodes
						for( int cleanPos = 0; cleanPos < idxStart-1; cleanPos ++ )
						{
							// The moved nodes are removed from the function. Removing idxStart-1
							// of them at Count-2 leaves the current point last: [10, 11].
							parentNode.childNodes.RemoveAt(parentNode.childNodes.Count-2);
						}

						// The current point's Index is set to its new position after the removals.
						ProcessedResultNode remainChildNode = (ProcessedResultNode)parentNode.childNodes[parentNode.childNodes.Count-1];
						remainChildNode.Index = parentNode.childNodes.Count-1;

						// The range on top of this function's stack, if any, is the loop seen most
						// recently.
						LoopRange tranLoopRange = null;
						if( curStack.Count > 0 ) 
						{
							tranLoopRange = (LoopRange)curStack.Peek();
						}

						LoopRange newLoopRange = new LoopRange( (int)loopBeginLineNum, (int)loopEndLineNum );

						// check range is inline
						if( curStack.Count > 0 && 
							tranLoopRange != null && 
							newLoopRange.IsInside(tranLoopRange) == false )
						{
							// If the new range is not inside the top range, that older loop has
							// ended and is popped, so its header is reused only for passes of the
							// same loop.
							curStack.Pop();
							if( curStack.Count > 0 ) 
							{
								tranLoopRange = (LoopRange)curStack.Peek();
							}
						}

						// A top range whose header line equals the begin line means another pass
						// of the same loop, and its loop head is reused. In the example, the next
						// 11 after 12 adds a second loop node under the same head.
						ProcessedResultNode lpCurHead = null;
						if( tranLoopRange != null && tranLoopRange.loopHeader.resultData.lineDebugInfo.lineNumber == loopBeginLineNum )
						{
							lpCurHead = tranLoopRange.loopHeader;
						}
						else
						{
							// For a newly found loop, a loop head node is inserted just before the
							// current point: [10, head, 11].
							ProcessedResultNode resLoopHead = new ProcessedResultNode();
							resLoopHead.nodeType = ProcessedResultNodeType.LoopHeadNode;
							resLoopHead.resultData = resNode.resultData;
							resLoopHead.parentNode = parentNode;
							resLoopHead.Index = parentNode.childNodes.Count - 1;

							parentNode.childNodes.Insert( parentNode.childNodes.Count-1, resLoopHead );

							lpCurHead = resLoopHead;
						}			

						resLoopNode.parentNode = lpCurHead;

						resLoopNode.Index = lpCurHead.childNodes.Count;

						lpCurHead.childNodes.Add(resLoopNode);

						// Only a range that differs from the top one is pushed, so repeated passes
						// of one loop do not stack duplicates.
						if( newLoopRange.IsEqual(tranLoopRange) == false )
						{
							newLoopRange.loopHeader = lpCurHead;

							curStack.Push(newLoopRange);
						}

					}

					// After a function exit, the next comparison is made against the last child of
					// the caller, which is the call's function node, rather than the point inside
					// the callee.
					if( bFunctionEnd == true )
					{
						if(curParentNode != null && curParentNode.childNodes.Count > 0)
						{
							lastNode = (ProcessedResultNode)curParentNode.childNodes[curParentNode.childNodes.Count-1];
							lastParent = curParentNode;
						}
					}
					else
					{
						lastParent = curResParent;
						lastNode = resNode;
					}
				}

				NativeWrapper.ForceGCCollection();

				int totalNonOK = 0;
				int ppos;
				for( ppos = 0; ppos < headNode.childNodes.Count; ppos ++ )
				{
					ProcessedResultNode ppNode = (ProcessedResultNode)headNode.childNodes[ppos];
					if( ppNode.nodeType != ProcessedResultNodeType.RegularNode )
					{
						totalNonOK += ppNode.childNodes.Count;
					}
				}				

				// The rebuilt ThreadItem is stored back in threadList.
				daProcess.threadList[i] = tItem;

				statusBar.Progress(ref cookie, 0, "", 0, 0);
			}

			// After all trees are rebuilt, ResultProcessor recomputes its layout and document size
			// before the repaint.
			resultProcessor.Init();
			resultProcessor.SetDocSize();

			UpdateResult();
		}

		/// <summary>
		/// Brings the message text box to the front over the help panel.
		/// </summary>
		public void OnShowMessage()
		{
			panelDoc.SendToBack();
			txtMsgPanel.BringToFront();
		}

		/// <summary>
		/// Draws the whole content into an off-screen bitmap the size of the panel, then copies it
		/// in one step. A zero-size panel is skipped because a Bitmap cannot have zero width or
		/// height.
		/// </summary>
		private void panelContent_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if( panelContent.Width == 0 || panelContent.Height == 0 )
			{
				return;
			}

			Bitmap		theRenderBitmap	= new Bitmap( panelContent.Width, panelContent.Height );

			Graphics	theMemGraphics	= Graphics.FromImage( theRenderBitmap );

			resultProcessor.Draw( theMemGraphics, e.ClipRectangle );

			e.Graphics.DrawImage( theRenderBitmap, 0, 0 );

			theMemGraphics.Dispose();
			theRenderBitmap.Dispose();
		}

		/// <summary>
		/// Updates the hover data, slider position and play-button flag, and invalidates only the
		/// panels whose look changed.
		/// </summary>
		private void panelContent_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			bool	bRepaint		= false;
			bool	contentRepaint	= false;
			int		iThread			= -1;
			ProcessedResultNode	curNode	= null;
			int		iNode			= -1;

			panelContent.Cursor	= System.Windows.Forms.Cursors.Default;

			// During a slider drag only the X position matters, so the node is found by X alone.
			if( resultProcessor.sliderInDrag == false ) 
			{
				resultProcessor.GetNodeByLocationEx( e.Location, out iThread, out curNode, out iNode );
			}
			else 
			{
				resultProcessor.GetNodeByX( e.Location.X, out iThread, out curNode, out iNode );
			}

			if( iThread < 0 )
			{
				return;
			}

			// mouse is moving over nodes
			if( curNode != null && resultProcessor.sliderInDrag == false && iNode >=0 && iNode < curNode.childNodes.Count )
			{
				// curNode is the parent under the pointer and iNode the index of the hovered child
				// within it.
				ProcessedResultNode resNode = (ProcessedResultNode)curNode.childNodes[iNode];

				resultProcessor.hoveredThread = iThread;

				headerData.fileInfo				= new System.IO.FileInfo( resNode.resultData.lineDebugInfo.funcInfo.fileInfo.Name );
				// Children of the head node are reported as the root node instead of by their
				// function name.
				if( curNode.nodeType == ProcessedResultNodeType.HeadNode )
				{
					headerData.funcName				= "[Root Node]";
				}
				else
				{
					headerData.funcName				= resNode.resultData.lineDebugInfo.funcInfo.Name;
				}
				headerData.lineNumber			= (int)resNode.resultData.lineDebugInfo.lineNumber;
				headerData.Pct					= resNode.GetPercentage();
				headerData.LoopNum				= -1;
				// The time is divided by 1,000,000 and shown with an "ms" suffix by
				// panelHeader_Paint; for example, 2,500,000 shows as 2.500000.
				headerData.time					= (double)resNode.resultData.time / 1000000.0;
				headerData.Parents				= "";

				// Every entry of the hierarchy except the last goes into Parents, each on its own
				// line ending in " -> ". For example, Main, Run, Step gives "\nMain -> \nRun -> ".
				ArrayList hierarchyInfo = new ArrayList();
				resultProcessor.GetFuncNodeHierarchy(curNode, hierarchyInfo);
				for( int nPos = 0; nPos < hierarchyInfo.Count-1; nPos ++ )
				{
					string str_func = (string)hierarchyInfo[nPos];
					if( str_func.Length > 0 )
					{
						headerData.Parents += "\n" + str_func + " -> ";
					}
				}
				// For a node with children that is not a head, loop head or loop node, the
				// function named by its first child is shown as the call; loop nodes show "[LOOP]"
				// instead.
				headerData.callfunc = "";
				if( resNode.childNodes.Count > 0 && 
					resNode.nodeType != ProcessedResultNodeType.HeadNode && 
					resNode.nodeType != ProcessedResultNodeType.LoopHeadNode && 
					resNode.nodeType != ProcessedResultNodeType.LoopNode )
				{
					// create sub function calls
					ProcessedResultNode first_child = (ProcessedResultNode)resNode.childNodes[0];
					headerData.callfunc = first_child.resultData.lineDebugInfo.funcInfo.Name;
				}
				if( resNode.nodeType == ProcessedResultNodeType.LoopNode ||
					resNode.nodeType == ProcessedResultNodeType.LoopHeadNode )
				{
					headerData.callfunc = "[LOOP]";
				}


				resultProcessor.hoveredNode = resNode;

				if( resNode.nodeType != ProcessedResultNodeType.RegularNode )
				{
					panelContent.Cursor	= System.Windows.Forms.Cursors.Hand;
				}
				// Loop passes are numbered from 1, so the third loop node under a loop head shows
				// as Loop3.
				if( resNode.nodeType == ProcessedResultNodeType.LoopNode )
				{
					headerData.LoopNum = iNode + 1;
				}

				bRepaint = true;
				contentRepaint = true;
			}

			// mouse is moving the point slider
			if( resultProcessor.selectedNode != null && resultProcessor.sliderInDrag == true )
			{
				// The slider moves only while the pointer is more than 5 pixels inside the
				// selected node's expanded rectangle, in world coordinates.
				int ptx = resultProcessor.PageToWorld(e.Location).X;
				if( ptx > resultProcessor.selectedNode.expRect.Left + 5 && 
					ptx < resultProcessor.selectedNode.expRect.Right - 5 )
				{
					resultProcessor.selectedNode.sliderPos = ptx;

					contentRepaint = true;

					if( curNode != null )
					{
						int showbar_y = curNode.expRect.Y;
						resultProcessor.EnsureVisible( ptx, showbar_y );
					}

					// While dragging, the source view follows the node under the slider.
					if( iThread >= 0 && curNode != null && iNode >=0 && iNode < curNode.childNodes.Count )
					{
						ProcessedResultNode resNode = (ProcessedResultNode)curNode.childNodes[iNode];
						resultProcessor.GotoDocLine(resNode);
					}
				}
			}

			// handle play button
			bool lastFlag = resultProcessor.showPlayButton;
			resultProcessor.showPlayButton = false;

			if(resultProcessor.sliderInDrag == false)
			{
				// The play button is offered while the pointer is over the slider handle, widened
				// by 2 pixels each side and extended 20 pixels down.
				Rectangle sliderHandleR = resultProcessor.GetSliderhandleRect();
				sliderHandleR.Inflate(2,  0);
				sliderHandleR.Height += 20;

				if( sliderHandleR.Contains( resultProcessor.PageToWorld(e.Location) ) == true )
				{
					resultProcessor.showPlayButton = true;

					if( lastFlag == false )
					{
						contentRepaint = true;
					}
				} 
			}

			// The content is repainted when the play button appears or disappears, not on every
			// move.
			if(lastFlag == true && resultProcessor.showPlayButton == false)
			{
				contentRepaint = true;
			}

			// draw refresh panels
			if( bRepaint == true )
			{
				panelHeader.Invalidate();
			}

			if( contentRepaint == true )
			{
				panelContent.Invalidate();
			}
		}

		/// <summary>
		/// A left click selects the parent node under the pointer, toggles a non-regular child open
		/// or shut, and starts or stops playback.
		/// </summary>
		private void panelContent_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{

			if (e.Button != System.Windows.Forms.MouseButtons.Left)
			{
				return;
			}

			int iThread				= -1;
			ProcessedResultNode curNode	= null;
			int iNode				= -1;

			bool	bRepaint		= false;
			bool	bExtentX		= false;

			resultProcessor.GetNodeByLocation( e.Location, out iThread, out curNode, out iNode );

			if( curNode != null )
			{
				resultProcessor.selectedNode = curNode;
				
				bRepaint = true;
			}

			if( iThread >= 0 && curNode != null && iNode >=0 && iNode < curNode.childNodes.Count )
			{
				ProcessedResultNode resNode = (ProcessedResultNode)curNode.childNodes[iNode];

				if( resNode.nodeType != ProcessedResultNodeType.RegularNode )
				{
					// Closing a node clears its parent's iOpenFunc. Opening one closes the child
					// recorded there first, so at most one child per parent is open.
					if( resNode.isNodeOpen == true ) 
					{
						resNode.isNodeOpen = false;

						// update parent node info
						if( resNode.parentNode != null ) 
						{
							resNode.parentNode.iOpenFunc = -1;
						}

					}  
					else 
					{
						resNode.isNodeOpen = true;

						// update parent node info
						if( resNode.parentNode != null ) 
						{
							if( resNode.parentNode.iOpenFunc >= 0 && resNode.parentNode.iOpenFunc < resNode.parentNode.childNodes.Count ) 
							{
								ProcessedResultNode prevOpenNode = (ProcessedResultNode)resNode.parentNode.childNodes[resNode.parentNode.iOpenFunc];
								if( prevOpenNode != null ) 
								{
									prevOpenNode.isNodeOpen = false;
								}
							}

							resNode.parentNode.iOpenFunc = iNode;
						}

						bExtentX = true;
					}

					// The thread's open-node list and the document size are refreshed after any
					// toggle.
					if( iThread >= 0 && iThread < daProcess.threadList.Count ) 
					{
						ThreadItem	theThread = (ThreadItem)daProcess.threadList[iThread];
						resultProcessor.FillOpenNodeList( ref theThread );
					}

					resultProcessor.SetDocSize();

					bRepaint = true;
				}
			}

			// handle play button

			if( resultProcessor.Playing == true && e.Button == MouseButtons.Left )
			{
				// Any left click while playing stops playback; a click on the play button starts
				// it only when it is not already playing.
				tmrPlay.Stop();
				resultProcessor.Playing = false;
			}

			else if( resultProcessor.showPlayButton == true && e.Button == MouseButtons.Left )
			{
				Rectangle playButtonR = resultProcessor.GetPlayButtonRect();
				if( playButtonR.Contains( resultProcessor.PageToWorld(e.Location) ) == true )
				{
					tmrPlay.Start();
					resultProcessor.Playing = true;
				}
			}

			if( bRepaint == true )
			{
				panelContent.Invalidate();
			}

			if( bExtentX == true )
			{
				// Reading AutoScrollPosition gives negative offsets, while setting it takes
				// positive ones. This scrolls back to the left edge and keeps the vertical
				// position after a node opens.
				Point panelAutoScrollPosition = new Point( 0, -panelContent.AutoScrollPosition.Y );
				panelContent.AutoScrollPosition = panelAutoScrollPosition;
			}
		}

		/// <summary>
		/// A left press on the selected node's slider handle starts a drag, which MouseUp or
		/// MouseLeave ends. A right press opens the main context menu, with items enabled for what
		/// is under the pointer.
		/// </summary>
		private void panelContent_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if( e.Button == MouseButtons.Left )
			{
				if( resultProcessor.selectedNode != null )
				{
					Rectangle sr = resultProcessor.GetSliderhandleRect();

					if( sr.Contains( resultProcessor.PageToWorld(e.Location) ) == true )
					{
						resultProcessor.sliderInDrag = true;
						return;
					}
				}
			}
			if( e.Button == MouseButtons.Right && daProcess.threadList.Count > 0 )
			{

				int				iThread = -1;
				ProcessedResultNode		curNode = null;
				int				iNode = -1; 

				System.Drawing.Point theLocation = new Point( e.X, e.Y );
				Point p = panelContent.PointToScreen(theLocation);

				resultProcessor.GetNodeByLocation( e.Location, out iThread, out curNode, out iNode );

				// The thread-relation item needs more than one thread and a node under the
				// pointer; its Tag carries the thread index and node to its click handler.
				checkThreadRelationToolStripMenuItem.Enabled = false;

				if( daProcess.threadList.Count > 1 && iThread >= 0 && 
					curNode != null && iNode >=0 && iNode < curNode.childNodes.Count )
				{
					ProcessedResultNode resNode = (ProcessedResultNode)curNode.childNodes[iNode];

					ExecutePoint ep = new ExecutePoint();
					ep.threadIdx = iThread;
					ep.Node = resNode;

					checkThreadRelationToolStripMenuItem.Tag = ep;
					checkThreadRelationToolStripMenuItem.Enabled = true;
				}


				if( resultProcessor.relationChartVisible == true )
				{
					hideRelationChartToolStripMenuItem.Enabled = true;
				}
				else
				{
					hideRelationChartToolStripMenuItem.Enabled = false;
				}

				// The function-calls item passes the parent node through its Tag.
				if( curNode != null )
				{
					functionCallsToolStripMenuItem.Tag = curNode;
					functionCallsToolStripMenuItem.Enabled = true;
				}
				else 
				{
					functionCallsToolStripMenuItem.Enabled = false;
				}

				ctMenuStripMain.Show(p);
			}

		}

		private void panelContent_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			resultProcessor.sliderInDrag = false;
		}

		private void panelContent_MouseLeave(object sender, EventArgs e)
		{
			resultProcessor.sliderInDrag = false;
		}

		/// <summary>
		/// A double click moves that node's slider to the click position and shows the source line
		/// of the child under the pointer.
		/// </summary>
		private void panelContent_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			int				iThread			= -1;
			ProcessedResultNode		curNode			= null;
			int				iNode			= -1; 

			resultProcessor.GetNodeByLocation( e.Location, out iThread, out curNode, out iNode );

			if( curNode != null )
			{
				int ptx = resultProcessor.PageToWorld(e.Location).X;
				curNode.sliderPos = ptx;

				panelContent.Invalidate();

				if( iNode >=0 && iNode < curNode.childNodes.Count )
				{
					ProcessedResultNode resNode = (ProcessedResultNode)curNode.childNodes[iNode];
					resultProcessor.GotoDocLine( resNode );
				}
			}
		}

		/// <summary>
		/// Draws one line left to right: function name, line and loop text, time and percentage,
		/// file name and call target. It keeps the function and file rectangles for
		/// panelHeader_MouseMove.
		/// </summary>
		private void panelHeader_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if( resultProcessor.hoveredNode == null )
			{
				return;
			}

			const float  x_begin = 2.0f;
			const float  y_begin= 2.0f;
			float  x_pos;
			float  y_pos;
			SizeF size;
			string outputLineInfo;
			string outputTimeMs;

			e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

			x_pos = x_begin; y_pos = y_begin;

			e.Graphics.DrawString(headerData.funcName, funcFont, Brushes.DarkBlue, new PointF(x_pos, y_pos));
			size = e.Graphics.MeasureString(headerData.funcName, funcFont);

			headerData.funcRect.X = (int)x_pos;
			headerData.funcRect.Y = (int)y_pos;
			headerData.funcRect.Width = (int)size.Width;
			headerData.funcRect.Height = (int)size.Height;

			x_pos += e.Graphics.MeasureString(headerData.funcName, funcFont).Width;

			outputLineInfo = "";
		
			// A negative LoopNum means the node is not a loop pass, so only the line is shown,
			// such as "[Ln42]"; otherwise "[Ln42, Loop3]".
			if( headerData.LoopNum < 0 )
			{
				outputLineInfo = "[Ln" + headerData.lineNumber.ToString() + "]";
			}
			else
			{
				outputLineInfo = "[Ln" + headerData.lineNumber.ToString() + ", Loop" + headerData.LoopNum.ToString() + "]";
			}
			
			e.Graphics.DrawString(outputLineInfo, mainFont , lineBrush, new PointF(x_pos, y_pos));
			x_pos += e.Graphics.MeasureString(outputLineInfo, mainFont).Width + 5;

			// The ".000000" format gives six decimals with no leading zero, for example 0.0123456
			// shows as ".012346", and "0.0%" shows 0.256 as "25.6%".
			outputTimeMs = "Time:" + headerData.time.ToString(".000000");

			outputTimeMs = outputTimeMs + "ms, Pct:" + headerData.Pct.ToString("0.0%");

			e.Graphics.DrawString(outputTimeMs, mainFont, Brushes.DarkBlue, new PointF(x_pos, y_pos));
			x_pos += e.Graphics.MeasureString(outputTimeMs, mainFont).Width;

			x_pos += 15;

			e.Graphics.DrawString(headerData.fileInfo.Name, fileFont, Brushes.DarkBlue, new PointF(x_pos, y_pos));
			size = e.Graphics.MeasureString(headerData.fileInfo.Name, fileFont);

			headerData.fileRect.X = (int)x_pos;
			headerData.fileRect.Y = (int)y_pos;
			headerData.fileRect.Width = (int)size.Width;
			headerData.fileRect.Height = (int)size.Height;

			x_pos += size.Width;
			x_pos += 15;


			e.Graphics.DrawString("[Call-> " + headerData.callfunc + "]", funcFont, Brushes.DarkBlue, new PointF(x_pos, y_pos));

		}

		/// <summary>
		/// Shows a tooltip for 2000 ms with the full file path over the file name, or the parent
		/// chain over the function name. It hides the tooltip once the pointer leaves both areas.
		/// </summary>
		private void panelHeader_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// show mouse tooltip over header file

			if( resultProcessor.hoveredNode == null )
			{
				return;
			}

			if( headerData.fileRect.Contains(e.Location) == true )
			{
				// The tooltip is shown only when the pointer enters an area, not again while it
				// stays inside.
				if( tipHeaderFile_visible == false )
				{
					tipHeaderFile.Show( headerData.fileInfo.FullName, panelHeader, new Point(e.Location.X+10, e.Location.Y+2), 2000 );
				}

				tipHeaderFile_visible = true;
			}
			else if( headerData.funcRect.Contains(e.Location) == true )
			{
				if( tipHeaderFile_visible == false )
				{
					string str_func_info = headerData.funcName;
					str_func_info += "\n" + headerData.Parents;
					tipHeaderFile.Show( str_func_info, panelHeader, new Point(e.Location.X+10, e.Location.Y+2), 2000 );
				}

				tipHeaderFile_visible = true;
			}
			else 
			{
				tipHeaderFile.Hide( panelHeader );
				tipHeaderFile_visible = false;
			}
		}

		/// <summary>
		/// Lists the other threads that ResultProcessor.CheckCoExistingThread reports as
		/// overlapping the chosen point, and shows the relation chart from that point when any do.
		/// </summary>
		private void checkThreadRelationToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			ExecutePoint	theEP	= (ExecutePoint)checkThreadRelationToolStripMenuItem.Tag;

			if( theEP == null )
			{
				return;
			}

			if( daProcess.threadList.Count < 2 )
			{
				System.Windows.Forms.MessageBox.Show( "There is only one thread during execution." );
				return;
			}

			// Any earlier chart is cleared and hidden first, so a result with no overlaps leaves
			// no stale chart.
			resultProcessor.chartStart = null;
			if( resultProcessor.chartEnds != null )
			{
				resultProcessor.chartEnds.Clear();
			}

			resultProcessor.relationChartVisible = false;

			string	strThreads	= "";
			int		nCoRuns		= 0;

			for(int i = 0; i < daProcess.threadList.Count; i ++ ) 
			{
				if( i != theEP.threadIdx ) 
				{
					ThreadItem checkItem = (ThreadItem)daProcess.threadList[i];

					if( resultProcessor.CheckCoExistingThread( checkItem, theEP.Node ) == true ) 
					{
						if( strThreads.Length == 0 ) 
						{
							strThreads += checkItem.threadId.ToString();
						} 
						else 
						{
							strThreads += ", " + checkItem.threadId.ToString();
						}

						nCoRuns ++;
					}
				}
			}

			if( nCoRuns == 0 ) 
			{
				System.Windows.Forms.MessageBox.Show( "In the scope of this trace, no thread overlaps this execution point" );
			} 
			else 
			{
				string	strMsgText	= "In the scope of this trace, this execution point overlaps with " + nCoRuns.ToString() + " thread(s): ";

				strMsgText += strThreads;

				System.Windows.Forms.MessageBox.Show( strMsgText );

				resultProcessor.chartStart = theEP.Node;
				resultProcessor.relationChartVisible = true;
			}

			panelContent.Invalidate();
		}

		private void hideRelationChartToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			resultProcessor.relationChartVisible = false;
			panelContent.Invalidate();
		}



		private void copyToolStripMenuItem_Click(object sender, EventArgs e)
		{
			Clipboard.SetText( txtMsgPanel.SelectedText );
		}

		private void clearToolStripMenuItem_Click(object sender, EventArgs e)
		{
			txtMsgPanel.Text = "";
		}
		/// <summary>
		/// txtMsgPanel's own ContextMenuStrip is the empty ctMenuStripDummy, so right clicks show
		/// ctMenuStripMsgPanel here instead. Clear is enabled only for non-empty text and Copy only
		/// for a selection.
		/// </summary>
		private void txtMsgPanel_MouseDown(object sender, MouseEventArgs e)  
		{  
			if (e.Button == MouseButtons.Right)  
			{  
				Point thePoint = new Point(e.X, e.Y);  
				Point screenPoint = txtMsgPanel.PointToScreen(thePoint);

				if( txtMsgPanel.Text.Length == 0)
				{
					clearToolStripMenuItem.Enabled = false;
				}
				else
				{
					clearToolStripMenuItem.Enabled = true;
				}

				if( txtMsgPanel.SelectedText.Length == 0)
				{
					copyToolStripMenuItem.Enabled = false;
				}
				else
				{
					copyToolStripMenuItem.Enabled = true;
				}

				ctMenuStripMsgPanel.Show(screenPoint);  
			}  
		}

		/// <summary>
		/// Each tick moves to the next node to play, shows its source line and places the slider
		/// just inside its left edge. Playback stops when there is no next node.
		/// </summary>
		private void tmrPlay_Tick(object sender, EventArgs e)
		{
			if( resultProcessor.GetNextNodeToPlay() == null )
			{
				tmrPlay.Stop();
				resultProcessor.Playing = false;
				return;
			}

			ProcessedResultNode curNode	= resultProcessor.GetNextNodeToPlay();
			resultProcessor.GotoDocLine( curNode );

			resultProcessor.selectedNode.sliderPos = curNode.Rect.Left + 1;

			// The view scrolls so the slider handle's bottom-right corner stays visible.
			Rectangle sliderHandleR = resultProcessor.GetSliderhandleRect();
			resultProcessor.EnsureVisible(sliderHandleR.Right, sliderHandleR.Bottom);

			panelContent.Invalidate();
		}

		/// <summary>
		/// Shows the call list for the right-clicked parent node in a modeless form.
		/// </summary>
		private void functionCallsToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if( functionCallsToolStripMenuItem.Tag == null )
			{
				return;
			}

			CustomUI.ShowFuncListFrm callFrm = new CustomUI.ShowFuncListFrm();
			callFrm.strText = "";

			ProcessedResultNode curNode = (ProcessedResultNode)functionCallsToolStripMenuItem.Tag;

			callFrm.strText = resultProcessor.GetCallList(curNode);

			callFrm.Show();
		}

		/// <summary>
		/// Discards all trace results, both pools and the source file lists of the selected
		/// modules, then redraws the empty view. It asks first only when the data is modified and
		/// not empty.
		/// </summary>
		public void OnPurgeResult()
		{
			if( dataModified == true &&
				daProcess.threadResult.Count > 0 )
			{
				string confirmMsg = "Trace result will be deleted permanently.";
				if( onOpenedData == true ) 
				{
					confirmMsg = "Trace data from file: " + openedFileName + " will be closed.";
				}

				if(  MessageBox.Show( confirmMsg, "DebugAssist", MessageBoxButtons.OKCancel ) != DialogResult.OK )
				{
					return;
				}
			}

			onOpenedData = false;
			openedFileName = "";
			dataModified = false;

			daProcess.threadList.Clear();
			daProcess.threadResult.Clear();

			theTraceDataPool.Clear();

			theTraceDataPoolTrap.Clear();

			// The source file lists of every selected module are emptied along with the results.
			IDictionaryEnumerator	myenum = daProcess.selectedModules.GetEnumerator();
     
			while( myenum.MoveNext() )
			{
				ModuleDebugInfo theModule = (ModuleDebugInfo)myenum.Value;				
				theModule.SourceFiles.Clear();
			}

			this.DoShowResult( true );

			NativeWrapper.ForceGCCollection();
		}

		#region designer generated
		/// <summary>
		/// Each link handler passes a fixed web address to Process.Start, which opens it with the
		/// shell's default handler.
		/// </summary>
		private void linkDoc_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			System.Diagnostics.Process.Start( "http://www.tracevendor.example/docda_toc.aspx" );	
		}

		private void linkIntro_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			System.Diagnostics.Process.Start( "http://www.tracevendor.example/products.aspx" );
		}

		private void linkStart_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			System.Diagnostics.Process.Start( "http://www.tracevendor.example/getstarted_da.aspx" );
		}

		private void linkVideo_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			System.Diagnostics.Process.Start( "http://www.tracevendor.example/davideo.html" );
		}

		private void linkWalk_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			System.Diagnostics.Process.Start( "http://www.tracevendor.example/walkthrough_da.aspx" );
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}

				// The three header fonts belong to this control and are released with it.
				mainFont.Dispose();
				fileFont.Dispose();
				funcFont.Dispose();

				// The reader threads never end by themselves: they no longer keep the IDE running.
				foreach( System.Threading.Thread t in new System.Threading.Thread[] { resultThread, resultThread20, resultThread21 } )
				{
					if( t != null && t.IsAlive )
					{
						t.IsBackground = true;
						t.Abort();
					}
				}

				// Handles are closed after the threads are aborted, so no reader is left using a
				// closed handle.
				foreach( IntPtr h in new IntPtr[] { theReadPipe, theWritePipe, theNamedPipe, theNamedEvent } )
				{
					if( h != IntPtr.Zero )
					{
						Win32API.CloseHandle( h );
					}
				}
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Designer layout: panelResult holds the header strip, a one-pixel separator, the content
		/// panel, the message box and the help panel. The context menus and tmrPlay are owned by
		/// components.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.panelResult = new System.Windows.Forms.Panel();
			this.panelContent = new Lantero.DebugAssist.User_Control.DAContentCtrl();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.panelHeader = new Lantero.DebugAssist.User_Control.DAHeaderCtrl();
			this.txtMsgPanel = new System.Windows.Forms.TextBox();
			this.ctMenuStripDummy = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.panelDoc = new System.Windows.Forms.Panel();
			this.linkDoc = new System.Windows.Forms.LinkLabel();
			this.linkWalk = new System.Windows.Forms.LinkLabel();
			this.linkStart = new System.Windows.Forms.LinkLabel();
			this.linkIntro = new System.Windows.Forms.LinkLabel();
			this.label4 = new System.Windows.Forms.Label();
			this.linkVideo = new System.Windows.Forms.LinkLabel();
			this.label3 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.ctMenuStripMain = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.checkThreadRelationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.hideRelationChartToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.functionCallsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.tipHeaderFile = new System.Windows.Forms.ToolTip(this.components);
			this.nodeTip = new System.Windows.Forms.ToolTip(this.components);
			this.ctMenuStripMsgPanel = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.clearToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.tmrPlay = new System.Windows.Forms.Timer(this.components);
			this.panelResult.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.panelDoc.SuspendLayout();
			this.ctMenuStripMain.SuspendLayout();
			this.ctMenuStripMsgPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// panelResult
			// 
			this.panelResult.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panelResult.Controls.Add(this.panelContent);
			this.panelResult.Controls.Add(this.pictureBox1);
			this.panelResult.Controls.Add(this.panelHeader);
			this.panelResult.Controls.Add(this.txtMsgPanel);
			this.panelResult.Controls.Add(this.panelDoc);
			this.panelResult.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelResult.Location = new System.Drawing.Point(0, 0);
			this.panelResult.Name = "panelResult";
			this.panelResult.Size = new System.Drawing.Size(234, 295);
			this.panelResult.TabIndex = 0;
			// 
			// panelContent
			// 
			this.panelContent.AutoScroll = true;
			this.panelContent.BackColor = System.Drawing.Color.WhiteSmoke;
			this.panelContent.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelContent.Location = new System.Drawing.Point(0, 24);
			this.panelContent.Name = "panelContent";
			this.panelContent.Size = new System.Drawing.Size(232, 269);
			this.panelContent.TabIndex = 2;
			this.panelContent.MouseLeave += new System.EventHandler(this.panelContent_MouseLeave);
			this.panelContent.Paint += new System.Windows.Forms.PaintEventHandler(this.panelContent_Paint);
			this.panelContent.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panelContent_MouseMove);
			this.panelContent.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.panelContent_MouseDoubleClick);
			this.panelContent.MouseClick += new System.Windows.Forms.MouseEventHandler(this.panelContent_MouseClick);
			this.panelContent.MouseDown += new System.Windows.Forms.MouseEventHandler(this.panelContent_MouseDown);
			this.panelContent.MouseUp += new System.Windows.Forms.MouseEventHandler(this.panelContent_MouseUp);
			// 
			// pictureBox1
			// 
			this.pictureBox1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Top;
			this.pictureBox1.Location = new System.Drawing.Point(0, 23);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(232, 1);
			this.pictureBox1.TabIndex = 1;
			this.pictureBox1.TabStop = false;
			// 
			// panelHeader
			// 
			this.panelHeader.BackColor = System.Drawing.Color.WhiteSmoke;
			this.panelHeader.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelHeader.Location = new System.Drawing.Point(0, 0);
			this.panelHeader.Name = "panelHeader";
			this.panelHeader.Size = new System.Drawing.Size(232, 23);
			this.panelHeader.TabIndex = 0;
			this.panelHeader.Paint += new System.Windows.Forms.PaintEventHandler(this.panelHeader_Paint);
			this.panelHeader.MouseMove += new System.Windows.Forms.MouseEventHandler(this.panelHeader_MouseMove);
			// 
			// txtMsgPanel
			// 
			this.txtMsgPanel.BackColor = System.Drawing.Color.WhiteSmoke;
			this.txtMsgPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.txtMsgPanel.ContextMenuStrip = this.ctMenuStripDummy;
			this.txtMsgPanel.Location = new System.Drawing.Point(27, 80);
			this.txtMsgPanel.Multiline = true;
			this.txtMsgPanel.Name = "txtMsgPanel";
			this.txtMsgPanel.ReadOnly = true;
			this.txtMsgPanel.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtMsgPanel.Size = new System.Drawing.Size(100, 20);
			this.txtMsgPanel.TabIndex = 3;
			this.txtMsgPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.txtMsgPanel_MouseDown);
			// 
			// ctMenuStripDummy
			// 
			this.ctMenuStripDummy.Name = "ctMenuStripDummy";
			this.ctMenuStripDummy.Size = new System.Drawing.Size(61, 4);
			// 
			// panelDoc
			// 
			this.panelDoc.AutoScroll = true;
			this.panelDoc.BackColor = System.Drawing.Color.WhiteSmoke;
			this.panelDoc.Controls.Add(this.linkDoc);
			this.panelDoc.Controls.Add(this.linkWalk);
			this.panelDoc.Controls.Add(this.linkStart);
			this.panelDoc.Controls.Add(this.linkIntro);
			this.panelDoc.Controls.Add(this.label4);
			this.panelDoc.Controls.Add(this.linkVideo);
			this.panelDoc.Controls.Add(this.label3);
			this.panelDoc.Controls.Add(this.label2);
			this.panelDoc.Controls.Add(this.label1);
			this.panelDoc.Location = new System.Drawing.Point(17, 13);
			this.panelDoc.Name = "panelDoc";
			this.panelDoc.Size = new System.Drawing.Size(227, 249);
			this.panelDoc.TabIndex = 4;
			// 
			// linkDoc
			// 
			this.linkDoc.AutoSize = true;
			this.linkDoc.LinkColor = System.Drawing.Color.DarkGray;
			this.linkDoc.Location = new System.Drawing.Point(520, 120);
			this.linkDoc.Name = "linkDoc";
			this.linkDoc.Size = new System.Drawing.Size(159, 13);
			this.linkDoc.TabIndex = 17;
			this.linkDoc.TabStop = true;
			this.linkDoc.Text = "Debug Assistant Documentation";
			this.linkDoc.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkDoc_LinkClicked);
			// 
			// linkWalk
			// 
			this.linkWalk.AutoSize = true;
			this.linkWalk.LinkColor = System.Drawing.Color.DarkGray;
			this.linkWalk.Location = new System.Drawing.Point(360, 120);
			this.linkWalk.Name = "linkWalk";
			this.linkWalk.Size = new System.Drawing.Size(153, 13);
			this.linkWalk.TabIndex = 16;
			this.linkWalk.TabStop = true;
			this.linkWalk.Text = "Debug Assistant Walkthroughs";
			this.linkWalk.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkWalk_LinkClicked);
			// 
			// linkStart
			// 
			this.linkStart.AutoSize = true;
			this.linkStart.LinkColor = System.Drawing.Color.DarkGray;
			this.linkStart.Location = new System.Drawing.Point(160, 120);
			this.linkStart.Name = "linkStart";
			this.linkStart.Size = new System.Drawing.Size(189, 13);
			this.linkStart.TabIndex = 15;
			this.linkStart.TabStop = true;
			this.linkStart.Text = "Debug Assistant Getting Started Guide";
			this.linkStart.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkStart_LinkClicked);
			// 
			// linkIntro
			// 
			this.linkIntro.AutoSize = true;
			this.linkIntro.LinkColor = System.Drawing.Color.DarkGray;
			this.linkIntro.Location = new System.Drawing.Point(5, 120);
			this.linkIntro.Name = "linkIntro";
			this.linkIntro.Size = new System.Drawing.Size(143, 13);
			this.linkIntro.TabIndex = 14;
			this.linkIntro.TabStop = true;
			this.linkIntro.Text = "Debug Assistant Introduction";
			this.linkIntro.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkIntro_LinkClicked);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.ForeColor = System.Drawing.Color.Gray;
			this.label4.Location = new System.Drawing.Point(5, 99);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(370, 13);
			this.label4.TabIndex = 13;
			this.label4.Text = "We also recommand you to read the following documantation on our website:";
			// 
			// linkVideo
			// 
			this.linkVideo.AutoSize = true;
			this.linkVideo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.linkVideo.LinkColor = System.Drawing.Color.DarkSalmon;
			this.linkVideo.Location = new System.Drawing.Point(350, 81);
			this.linkVideo.Name = "linkVideo";
			this.linkVideo.Size = new System.Drawing.Size(94, 13);
			this.linkVideo.TabIndex = 12;
			this.linkVideo.TabStop = true;
			this.linkVideo.Text = "Watch video now.";
			this.linkVideo.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkVideo_LinkClicked);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.ForeColor = System.Drawing.Color.Gray;
			this.label3.Location = new System.Drawing.Point(5, 81);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(227, 13);
			this.label3.TabIndex = 11;
			this.label3.Text = "Debug Assistant to trace program step by step.";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.ForeColor = System.Drawing.Color.Gray;
			this.label2.Location = new System.Drawing.Point(5, 63);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(444, 13);
			this.label2.TabIndex = 10;
			this.label2.Text = "For your convenience, we have created a video tutorial. This video demonstrates how to use";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.label1.ForeColor = System.Drawing.Color.Gray;
			this.label1.Location = new System.Drawing.Point(5, 45);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(415, 13);
			this.label1.TabIndex = 9;
			this.label1.Text = "It is important to read the documentation before using Debug Assistant! ";
			// 
			// ctMenuStripMain
			// 
			this.ctMenuStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.checkThreadRelationToolStripMenuItem,
				this.hideRelationChartToolStripMenuItem,
				this.functionCallsToolStripMenuItem});
			this.ctMenuStripMain.Name = "ctMenuStripMain";
			this.ctMenuStripMain.Size = new System.Drawing.Size(194, 70);
			// 
			// checkThreadRelationToolStripMenuItem
			// 
			this.checkThreadRelationToolStripMenuItem.Name = "checkThreadRelationToolStripMenuItem";
			this.checkThreadRelationToolStripMenuItem.Size = new System.Drawing.Size(193, 22);
			this.checkThreadRelationToolStripMenuItem.Text = "Check Thread Relation";
			this.checkThreadRelationToolStripMenuItem.ToolTipText = "Check where this execution point stands in other threads";
			this.checkThreadRelationToolStripMenuItem.Click += new System.EventHandler(this.checkThreadRelationToolStripMenuItem_Click);
			// 
			// hideRelationChartToolStripMenuItem
			// 
			this.hideRelationChartToolStripMenuItem.Name = "hideRelationChartToolStripMenuItem";
			this.hideRelationChartToolStripMenuItem.Size = new System.Drawing.Size(193, 22);
			this.hideRelationChartToolStripMenuItem.Text = "Hide Relation Chart";
			this.hideRelationChartToolStripMenuItem.Click += new System.EventHandler(this.hideRelationChartToolStripMenuItem_Click);
			// 
			// functionCallsToolStripMenuItem
			// 
			this.functionCallsToolStripMenuItem.Name = "functionCallsToolStripMenuItem";
			this.functionCallsToolStripMenuItem.Size = new System.Drawing.Size(193, 22);
			this.functionCallsToolStripMenuItem.Text = "Function Calls";
			this.functionCallsToolStripMenuItem.Click += new System.EventHandler(this.functionCallsToolStripMenuItem_Click);
			// 
			// tipHeaderFile
			// 
			this.tipHeaderFile.ShowAlways = true;
			// 
			// nodeTip
			// 
			this.nodeTip.ShowAlways = true;
			// 
			// ctMenuStripMsgPanel
			// 
			this.ctMenuStripMsgPanel.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.copyToolStripMenuItem,
				this.clearToolStripMenuItem});
			this.ctMenuStripMsgPanel.Name = "ctMenuStripMsgPanel";
			this.ctMenuStripMsgPanel.ShowImageMargin = false;
			this.ctMenuStripMsgPanel.Size = new System.Drawing.Size(86, 48);
			// 
			// copyToolStripMenuItem
			// 
			this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
			this.copyToolStripMenuItem.Size = new System.Drawing.Size(85, 22);
			this.copyToolStripMenuItem.Text = "Copy";
			this.copyToolStripMenuItem.Click += new System.EventHandler(this.copyToolStripMenuItem_Click);
			// 
			// clearToolStripMenuItem
			// 
			this.clearToolStripMenuItem.Name = "clearToolStripMenuItem";
			this.clearToolStripMenuItem.Size = new System.Drawing.Size(85, 22);
			this.clearToolStripMenuItem.Text = "Clear";
			this.clearToolStripMenuItem.Click += new System.EventHandler(this.clearToolStripMenuItem_Click);
			// 
			// tmrPlay
			// 
			this.tmrPlay.Tick += new System.EventHandler(this.tmrPlay_Tick);
			// 
			// TraceControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.panelResult);
			this.Name = "TraceControl";
			this.Size = new System.Drawing.Size(234, 295);
			this.panelResult.ResumeLayout(false);
			this.panelResult.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.panelDoc.ResumeLayout(false);
			this.panelDoc.PerformLayout();
			this.ctMenuStripMain.ResumeLayout(false);
			this.ctMenuStripMsgPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private System.Windows.Forms.Panel panelDoc;
		private System.Windows.Forms.LinkLabel linkDoc;
		private System.Windows.Forms.LinkLabel linkWalk;
		private System.Windows.Forms.LinkLabel linkStart;
		private System.Windows.Forms.LinkLabel linkIntro;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.LinkLabel linkVideo;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ToolStripMenuItem functionCallsToolStripMenuItem;
		/// <summary>
		/// Its interval is set to 700 ms by the provider constructor, not here.
		/// </summary>
		private System.Windows.Forms.Timer tmrPlay;

		#endregion
	}

	/// <summary>
	/// Lets a trace data file name only the types a saved trace holds: the thread table and its
	/// point lists (Hashtable, ArrayList) and this assembly's own classes. Any other type ends
	/// the read.
	/// </summary>
	sealed class TraceDataBinder : System.Runtime.Serialization.SerializationBinder
	{
		/// <summary>
		/// The assembly name from the stream is ignored; types are looked up only by their full
		/// name.
		/// </summary>
		public override Type BindToType( string assemblyName, string typeName )
		{
			// The two collection types are resolved by name from the core library.
			if( typeName == typeof(Hashtable).FullName || typeName == typeof(ArrayList).FullName )
			{
				return Type.GetType( typeName );
			}

			Type type = typeof(TraceDataBinder).Assembly.GetType( typeName );
			if( type == null )
			{
				// The exception stops Deserialize, and OpenTraceData's catch returns false for the
				// file.
				throw new System.Runtime.Serialization.SerializationException( "Not trace data: " + typeName );
			}
			return type;
		}
	}
}
