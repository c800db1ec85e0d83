using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell;

namespace Lantero.DebugAssist
{
	/// <summary>
	/// The Debug Assistant tool window: hosts the TraceControl, which gets the pane as its
	/// service provider.
	/// </summary>
	[Guid("3c4f1a52-8d2e-4b7a-9f0c-6e5d2a1b7c90")]
	public class TraceWindow : ToolWindowPane
	{
		public TraceControl control;

		public TraceWindow() : base(null)
		{
			this.Caption = "Debug Assistant";
			control = new TraceControl(this);
		}

		public override IWin32Window Window
		{
			get { return control; }
		}
	}
}
