using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.ComponentModel.Design;

using System.Windows.Forms;
using Microsoft.Win32;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

using EnvDTE;
using Lantero.DebugAssist.CustomUI;

namespace Lantero.DebugAssist 
{
	/// <summary>
	/// This is the class that implements the package exposed by this assembly.
	///
	/// The minimum requirement for a class to be considered a valid package for Visual Studio
	/// is to implement the IVsPackage interface and register itself with the shell.
	/// This package uses the helper classes defined inside the Managed Package Framework (MPF)
	/// to do it: it derives from the Package class that provides the implementation of the 
	/// IVsPackage interface and uses the registration attributes defined in the framework to
	/// register itself and its components with the shell.
	/// </summary>

	// This attribute tells the PkgDef creation utility (CreatePkgDef.exe) that this class is a package.
	[PackageRegistration(UseManagedResourcesOnly = true)]
	// This attribute is used to register the informations needed to show the this package in the Help/About dialog of Visual Studio.
	[InstalledProductRegistration(false, "#110", "#112", "1.0", IconResourceID = 301)]
	// In order be loaded inside Visual Studio in a machine that has not the VS SDK installed, 
	// package needs to have a valid load key (it can be requested at http://msdn.microsoft.com/vstudio/extend/). This attributes tells the shell that this package has a load key embedded in its resources.
	[ProvideLoadKey("Standard", "3.5", "Debug Assistant", "Lantero Software", 104)]
	[ProvideToolWindowAttribute(typeof(TraceWindow), Style = Microsoft.VisualStudio.Shell.VsDockStyle.Tabbed, Window = "{34E76E81-EE4A-11D0-AE2E-00A0C90FFFC3}")]
	// This attribute is needed to let the shell know that this package exposes some menus.
	[ProvideMenuResource(1000, 1)]
	[DefaultRegistryRootAttribute("Software\\Microsoft\\VisualStudio\\8.0")]
	[Guid("7a39f5aa-6a9d-4327-a5d1-12af1d789c5c")]
	public sealed partial class DebugAssist : Package, IVsSolutionEvents3  
	{
		#region Member Field
		//traceWnd is guaranteed not null and valid
		private TraceWindow		traceWnd = null;
		private EnvDTE.ProjectItemsEvents	projectItemsEvents = null;
		private uint solutionEventsCookie;
		#endregion

		#region Constructor

		public DebugAssist() 
		{
			Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, "Entering constructor for: {0}", this.ToString()));
		}

		#endregion


		#region UI functions

		/// <summary>
		/// Creates the single tool window instance at package load so traceWnd is set before any
		/// command or solution event handler uses it. Throws rather than continuing with a null
		/// window, because the solution and project item handlers dereference traceWnd.control
		/// without checking.
		/// </summary>
		private void CreateTraceToolWindow()
		{
            // Get the instance number 0 of this tool window. This window is single instance, so this instance
            // is actually the only one.
			traceWnd = (TraceWindow)this.FindToolWindow(typeof(TraceWindow), 0, true);
			if ((null == traceWnd) || (null == traceWnd.Frame))
				throw new COMException("Can not create trace window.");
		}

		/// <summary>
		/// Fetches the same instance 0 as CreateTraceToolWindow and makes it visible;
		/// FindToolWindow with create set to true only builds a new window if none exists yet.
		/// </summary>
		private void ShowTraceToolWindow()
		{
            // Get the instance number 0 of this tool window. This window is single instance, so this instance
            // is actually the only one.
			traceWnd = (TraceWindow)this.FindToolWindow(typeof(TraceWindow), 0, true);
			if ((null == traceWnd) || (null == traceWnd.Frame))
				throw new COMException("Can not create trace window.");
			// Bring the tool window so it's visible in Visual Studio
			IVsWindowFrame windowFrame = (IVsWindowFrame)traceWnd.Frame;
			// A failing HRESULT from Show becomes an exception instead of leaving the window
			// hidden without notice.
			ErrorHandler.ThrowOnFailure(windowFrame.Show());
		}

		#endregion
		/////////////////////////////////////////////////////////////////////////////
		// Overriden Package Implementation


		#region Package Members

		/// <summary>
		/// Initialization of the package; this method is called right after the package is sited, so this is the place
		/// where you can put all the initialization code that rely on services provided by VisualStudio.
		/// </summary>
		protected override void Initialize()
		{
			Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, "Entering Initialize() of: {0}", this.ToString()));
			// Base initialization must run first so GetService can return shell services such as
			// the menu command service.
			base.Initialize();

            // Create the window and cache a reference
			CreateTraceToolWindow();

			// Add our command handlers for menu (commands must exist in the .vsct file)
			OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
			// Without the menu command service no commands are registered, but event subscriptions
			// below still happen.
			if ( null != mcs ) {
				// Create the command for the tool window
				CommandID toolwndCommandID = new CommandID(GuidList.guidDebugAssistCmdSet, 256);
				MenuCommand menuToolWin = new OleMenuCommand(new EventHandler( MenuItemCallback_ShowTrace),toolwndCommandID);
				mcs.AddCommand( menuToolWin );

				// Set up Scope menu.
				CommandID cmdScope = new CommandID(GuidList.guidDebugAssistCmdSet, 272);
				MenuCommand menuScope = new OleMenuCommand( new EventHandler(MenuItemCallback_Scope), cmdScope);
				mcs.AddCommand( menuScope);

				// Set up command for starting trace process
				CommandID cmdStartProcess = new CommandID(GuidList.guidDebugAssistCmdSet, 288);
				var menuStartProcess = new OleMenuCommand( new EventHandler(MenuItemCallback_StartProcess), cmdStartProcess);
				// BeforeQueryStatus runs each time the shell asks for the command state, so
				// enablement follows the live process state instead of a value fixed at startup.
				menuStartProcess.BeforeQueryStatus += new EventHandler(OnBeforeQueryStatus_StartProcess);
				mcs.AddCommand(menuStartProcess);

				// Set up command for attaching trace process
				CommandID cmdAttachProcess = new CommandID(GuidList.guidDebugAssistCmdSet, 304);
				var menuAttachProcess = new OleMenuCommand( new EventHandler(MenuItemCallback_AttachProcess), cmdAttachProcess);
				menuAttachProcess.BeforeQueryStatus += new EventHandler(OnBeforeQueryStatus_AttachProcess);
				mcs.AddCommand(menuAttachProcess);

				// Set up command for terminating trace process
				CommandID cmdTerminateProc = new CommandID(GuidList.guidDebugAssistCmdSet, 336);
				var menuTerminateProc = new OleMenuCommand( new EventHandler(MenuItemCallback_TerminateProc), cmdTerminateProc);
				menuTerminateProc.BeforeQueryStatus += new EventHandler(OnBeforeQueryStatus_TerminateProc);
				mcs.AddCommand(menuTerminateProc);

				// Set up command for starting trace
				CommandID cmdStartTrace = new CommandID(GuidList.guidDebugAssistCmdSet, 352);
				var menuStartTrace = new OleMenuCommand( new EventHandler(MenuItemCallback_StartTrace), cmdStartTrace);
				menuStartTrace.BeforeQueryStatus += new EventHandler(OnBeforeQueryStatus_StartTrace);
				mcs.AddCommand(menuStartTrace);

				// Set up command for stoping trace.
				CommandID cmdStopTrace = new CommandID(GuidList.guidDebugAssistCmdSet, 368);
				var menuStopTrace = new OleMenuCommand( new EventHandler(MenuItemCallback_StopTrace), cmdStopTrace);
				menuStopTrace.BeforeQueryStatus += new EventHandler(OnBeforeQueryStatus_StopTrace);
				mcs.AddCommand(menuStopTrace);

				// Set up command for showing result.
				CommandID cmdShowResult = new CommandID(GuidList.guidDebugAssistCmdSet, 384);
				var menuShowResult = new OleMenuCommand( new EventHandler(MenuItemCallback_ShowResult), cmdShowResult);
				mcs.AddCommand(menuShowResult);

                // Set up command for purge result
                CommandID cmdPurgeResult = new CommandID(GuidList.guidDebugAssistCmdSet, 389);
                var menuPurgeResult = new OleMenuCommand(new EventHandler(MenuItemCallback_PurgeResult), cmdPurgeResult);
                mcs.AddCommand(menuPurgeResult);

				// Set up command for showing message.
				CommandID cmdShowMessage = new CommandID(GuidList.guidDebugAssistCmdSet, 400);
				var menuShowMessage = new OleMenuCommand( new EventHandler(MenuItemCallback_ShowMessage), cmdShowMessage);
				mcs.AddCommand(menuShowMessage);

				// Set up command for saving result.
				CommandID cmdSaveResult = new CommandID(GuidList.guidDebugAssistCmdSet, 512);
				var menuSaveResult = new OleMenuCommand( new EventHandler(MenuItemCallback_SaveResult), cmdSaveResult);
				mcs.AddCommand(menuSaveResult);

				// Set up command for loading result.
				CommandID cmdOpenResult = new CommandID(GuidList.guidDebugAssistCmdSet, 528);
				var menuOpenResult = new OleMenuCommand( new EventHandler(MenuItemCallback_OpenResult), cmdOpenResult);
				mcs.AddCommand(menuOpenResult);

				// Set up command for product registration.
				CommandID cmdRegister = new CommandID(GuidList.guidDebugAssistCmdSet, 576);
				var menuRegister = new OleMenuCommand( new EventHandler(MenuItemCallback_Register), cmdRegister);
				mcs.AddCommand(menuRegister);

				// Set up command for Help
				CommandID cmdHelp = new CommandID(GuidList.guidDebugAssistCmdSet, 592);
				MenuCommand menuHelp = new OleMenuCommand( new EventHandler(MenuItemCallback_Help), cmdHelp);
				mcs.AddCommand( menuHelp);
			}
			// Subscribed after the tool window exists, because every handler of these events calls
			// into traceWnd.control.
			AdviseProjectItemEvents();
			AdviseSolutionEvents();
		}
		#endregion


		#region Event handling

		/// <summary>
		/// Looks up a command registered in Initialize by its id within the package command set and
		/// sets its enabled state. Returns false if no such command is registered. Assumes the menu
		/// command service is available; a null service throws here.
		/// </summary>
		public bool EnableCommand(int cmdID, bool fEnableCmd)
		{
			bool bEnabled = false;
			var oleMenuCommandService = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
			var cmdID2 = new CommandID(GuidList.guidDebugAssistCmdSet, cmdID);
			var cmd2 = oleMenuCommandService.FindCommand(cmdID2);
			if (cmd2 != null) {
				cmd2.Enabled = fEnableCmd;
				bEnabled = true;
			}
			return bEnabled;
		}

		private void MenuItemCallback_Scope(object sender, EventArgs e)
		{
			if ((null == traceWnd) || (null == traceWnd.control))
				return;

			traceWnd.control.OnSetupScope();
		}

		private void MenuItemCallback_ShowTrace(object sender, EventArgs e)
		{
			// The documentation dialog is shown only until it has been seen once; after that the
			// stored flag is "false" and the window opens directly. The comparison is
			// case-insensitive because the value is lowercased first.
			var showDoc = Licensing.RegReadShowDoc();
			showDoc = showDoc.ToLower();
			if (showDoc != "false") {
				// Show documentation/instruction (as web page)
				var dlg = new GoDocFrm();
				dlg.ShowDialog();
				Licensing.RegWriteShowDoc("false");
			}

			ShowTraceToolWindow();
		}

		private void MenuItemCallback_StartProcess(object sender, EventArgs e)
		{
			if ((null == traceWnd) || (null == traceWnd.control))
				return;

			traceWnd.control.OnStartProcess();
			// Disables Start Process right away when a process was started, without waiting for
			// the next status query.
			if (traceWnd.control.IsProcessRunning()) {
				EnableCommand(288, false);
				return;
			}
		}
		/// <summary>
		/// Start Process and Attach Process are enabled only while no traced process runs;
		/// Terminate is the opposite, so at most one process is traced at a time.
		/// </summary>
		private void OnBeforeQueryStatus_StartProcess(object sender, EventArgs e) 
		{
			if ((null == traceWnd) || (null == traceWnd.control))
				return;

			if (traceWnd.control.IsProcessRunning()) {
				EnableCommand(288, false);
				return;
			}		
			else
				EnableCommand(288, true);
		}

		private void MenuItemCallback_AttachProcess(object sender, EventArgs e)
		{
			if ((null == traceWnd) || (null == traceWnd.control))
				return;

			traceWnd.control.OnAttachProcess();
		}
		private void OnBeforeQueryStatus_AttachProcess(object sender, EventArgs e) 
		{
			if ((null == traceWnd) || (null == traceWnd.control))
				return;

			if (traceWnd.control.IsProcessRunning()) {
				EnableCommand(304, false);
				return;
			}		
			else
				EnableCommand(304, true);
		}				

		private void MenuItemCallback_TerminateProc(object sender, EventArgs e)
		{
			if ((null == traceWnd) || (null == traceWnd.control))
				return;

			traceWnd.control.OnTerminiateProc();
		}

		private void OnBeforeQueryStatus_TerminateProc(object sender, EventArgs e)
		{
			if ((null == traceWnd) || (null == traceWnd.control))
				return;

			if (traceWnd.control.IsProcessRunning()) {
				EnableCommand(336, true);
				return;
			}
			else
				EnableCommand(336, false);
		}

		private void MenuItemCallback_StartTrace(object sender, EventArgs e)
		{
			if ((null == traceWnd) || (null == traceWnd.control))
				return;

			traceWnd.control.OnStartTrace();
		}
		/// <summary>
		/// Start Trace and Stop Trace mirror each other: exactly one of them is enabled, depending
		/// on whether tracing is on.
		/// </summary>
		private void OnBeforeQueryStatus_StartTrace(object sender, EventArgs e) 
		{
			if ((null == traceWnd) || (null == traceWnd.control))
				return;

			if (!traceWnd.control.IsTranceOn()) {
				EnableCommand(352, true);	
				return;
			}
			else
				EnableCommand(352, false);	
		}	

		private void MenuItemCallback_StopTrace(object sender, EventArgs e)
		{
			if ((null == traceWnd) || (null == traceWnd.control))
				return;

			traceWnd.control.OnStopTrace();
		}	
		private void OnBeforeQueryStatus_StopTrace(object sender, EventArgs e) 
		{
			if ((null == traceWnd) || (null == traceWnd.control))
				return;

			if (traceWnd.control.IsTranceOn()) {
				EnableCommand(368, true);	
				return;
			}
			else
				EnableCommand(368, false);	
		}	

		private void MenuItemCallback_ShowResult(object sender, EventArgs e) {
			if ((null == traceWnd) || (null == traceWnd.control))
				return;
			traceWnd.control.OnShowResult();
		}

		private void MenuItemCallback_PurgeResult(object sender, EventArgs e) {
			if ((null == traceWnd) || (null == traceWnd.control))
				return;
			traceWnd.control.OnPurgeResult();
		}

		private void MenuItemCallback_ShowMessage(object sender, EventArgs e)
		{
			if ((null == traceWnd) || (null == traceWnd.control))
				return;

			traceWnd.control.OnShowMessage();
		}

		private void MenuItemCallback_SaveResult(object sender, EventArgs e)
		{
			if ((null == traceWnd) || (null == traceWnd.control))
				return;

			traceWnd.control.OnSaveResult();
		}
		
		private void MenuItemCallback_OpenResult(object sender, EventArgs e)
		{
			if ((null == traceWnd) || (null == traceWnd.control))
				return;

			traceWnd.control.OnOpenResult();
		}
		
		private void MenuItemCallback_Register(object sender, EventArgs e)
		{
			if ((null == traceWnd) || (null == traceWnd.control))
				return;

			traceWnd.control.OnRegister();
		}
		private void MenuItemCallback_Help(object sender, EventArgs e)
		{
			// Help shows the tool window first so the help output appears in a visible window.
			ShowTraceToolWindow();
			if ((null == traceWnd) || (null == traceWnd.control))
				return;

			traceWnd.control.OnHelp();
		}
		#endregion

		#region Unadvise events when package is disposed
		// Release all COM events and stuff.
		protected override void Dispose( bool disposing )
		{
			// Events are unadvised before the base dispose, while the services are still there;
			// both unadvise helpers guard against repeated calls, since the cookie is reset to zero
			// and the events object is cleared.
			UnAdviseProjectItemEvents();
			UnAdviseSolutionEvents();
			base.Dispose( disposing );
		}
		#endregion

		#region ProjectItem events
		/// <summary>
		/// Fetched lazily and kept in a field; the field reference also keeps the DTE events object
		/// alive, so handlers attached to it are not dropped when it would otherwise be collected.
		/// </summary>
		private EnvDTE.ProjectItemsEvents ProjectItemsEvents
		{
			get
			{
				if (projectItemsEvents == null)
				{
                    // Retrieve the Active Design-time Environment (DTE): the top-level extensibility object.
					EnvDTE.DTE dte = this.GetService(typeof(DTE)) as EnvDTE.DTE;
                    // Retrieve the ProjectItemsEvents object. ProjectItemsEvents handles project item events that do not haveu/i. TreeView handles their u/i events.
					projectItemsEvents = dte.Events.GetObject("ProjectItemsEvents") as EnvDTE.ProjectItemsEvents;
				}
				return projectItemsEvents;
			}
		}
		private void ProjectItemsEvents_ItemRenamed(EnvDTE.ProjectItem item, string oldName)
		{
			traceWnd.control.SetProjectItemChanged();
		}
		private void ProjectItemsEvents_ItemRemoved(EnvDTE.ProjectItem item)
		{
			traceWnd.control.SetProjectItemChanged();
		}
		private void ProjectItemsEvents_ItemAdded(EnvDTE.ProjectItem item)
		{
			traceWnd.control.SetProjectItemChanged();
		}
		#endregion


		#region ISolutionEvents
		/// <summary>
		/// The solution events cookie is kept so UnAdviseSolutionEvents can detach; zero means not
		/// subscribed.
		/// </summary>
		private void AdviseSolutionEvents()
		{
			IVsSolution solution = GetService(typeof(SVsSolution)) as IVsSolution;
			solution.AdviseSolutionEvents((IVsSolutionEvents)this, out solutionEventsCookie);
		}

		private void UnAdviseSolutionEvents()
		{
			IVsSolution solution = GetService(typeof(SVsSolution)) as IVsSolution;

			if (solution != null)
			{
				// A zero cookie means never advised or already unadvised, so the call is skipped
				// and a second dispose does nothing.
				if (solutionEventsCookie != (uint)0)
				{
					solution.UnadviseSolutionEvents(solutionEventsCookie);
					solutionEventsCookie = 0;
				}
			}
		}
		#region IVsSolutionEvents Members

		public int OnAfterCloseSolution(object pUnkReserved)
		{
			return VSConstants.S_OK;
		}

		public int OnAfterLoadProject(IVsHierarchy pStubHierarchy, IVsHierarchy pRealHierarchy)
		{
			// Any change to which projects or items are loaded marks the trace view as stale,
			// because results may refer to code that is no longer present in the same form.
			traceWnd.control.SetProjectItemChanged();
			return VSConstants.S_OK;
		}

		public int OnAfterOpenProject(IVsHierarchy pHierarchy, int fAdded)
		{
			traceWnd.control.SetProjectItemChanged();
			return VSConstants.S_OK;
		}

		public int OnAfterOpenSolution(object pUnkReserved, int fNewSolution)
		{
			traceWnd.control.SetProjectItemChanged();
			return VSConstants.S_OK;
		}

		public int OnBeforeCloseProject(IVsHierarchy pHierarchy, int fRemoved)
		{
			traceWnd.control.SetProjectItemChanged();
			return VSConstants.S_OK;
		}

		public int OnBeforeCloseSolution(object pUnkReserved)
		{
			traceWnd.control.SetProjectItemChanged();
			return VSConstants.S_OK;
		}

		public int OnBeforeUnloadProject(IVsHierarchy pRealHierarchy,
			IVsHierarchy pStubHierarchy)
		{
			traceWnd.control.SetProjectItemChanged();
			return VSConstants.S_OK;
		}

		/// <summary>
		/// Query events always return S_OK and leave pfCancel untouched, so this package never
		/// vetoes closing or unloading.
		/// </summary>
		public int OnQueryCloseProject(IVsHierarchy pHierarchy,
			int fRemoving, ref int pfCancel)
		{
			return VSConstants.S_OK;
		}

		public int OnQueryCloseSolution(object pUnkReserved, ref int pfCancel)
		{
			return VSConstants.S_OK;
		}

		public int OnQueryUnloadProject(IVsHierarchy pRealHierarchy,
			ref int pfCancel)
		{
			return VSConstants.S_OK;
		}

		#endregion

		#region IVsSolutionEvents3 Members

		public int OnAfterClosingChildren(IVsHierarchy pHierarchy)
		{
			return VSConstants.S_OK;
		}

		public int OnAfterMergeSolution(object pUnkReserved)
		{
			traceWnd.control.SetProjectItemChanged();
			return VSConstants.S_OK;
		}

		public int OnAfterOpeningChildren(IVsHierarchy pHierarchy)
		{
			return VSConstants.S_OK;
		}

		public int OnBeforeClosingChildren(IVsHierarchy pHierarchy)
		{
			return VSConstants.S_OK;
		}

		public int OnBeforeOpeningChildren(IVsHierarchy pHierarchy)
		{
			return VSConstants.S_OK;
		}

		#endregion
		#endregion
	}
}
