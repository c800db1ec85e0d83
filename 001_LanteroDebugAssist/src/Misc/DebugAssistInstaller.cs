using System;
using System.Collections;
using System.Configuration.Install;
using System.ComponentModel;

using System.Windows.Forms;


namespace Lantero.DebugAssist.Misc
{
	/// <summary>
	/// Installer that checks no Visual Studio instance is running.
	/// </summary>
	[RunInstaller(true)]
	public class DebugAssistInstaller : Installer
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion

		public DebugAssistInstaller()
		{
			// This call is required by the Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Refuses to install while any devenv process runs. Throwing InstallException aborts the
		/// install.
		/// </summary>
		public override void Install(IDictionary stateSaver)
		{
			System.Diagnostics.Process[] localAll = System.Diagnostics.Process.GetProcesses();
			foreach(System.Diagnostics.Process p in localAll)
			{
				// Uppercased so the match ignores case. ProcessName has no ".exe" suffix.
				string name = p.ProcessName.ToUpper();
				if(name.CompareTo("DEVENV") == 0)
				{
					throw new InstallException("Please close all Visual Studio instances before install this package.");
				}
			}
			// Runs only after the check passes, so nested installers never start while the
			// environment is open.
			base.Install (stateSaver);
		}
	}
}
