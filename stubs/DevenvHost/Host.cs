// Stand-in for devenv (Visual Studio 2005): registers the package as setup would, opens a
// solution, serves the services the package asks for (DTE, menu commands, solution events,
// status bar, editor) and sites the real DebugAssist package in a main window whose DebugAssist
// menu lists the package's commands. Tool windows show as tabs of that window.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using EnvDTE;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;
using Lantero.DebugAssist;
using Members = System.Collections.Generic.Dictionary<string, System.Func<object[], object>>;

namespace DevenvHost
{
	public class Host : IServiceProvider, IToolWindowHost
	{
		public const string PackageGuid = "{7a39f5aa-6a9d-4327-a5d1-12af1d789c5c}";
		public static readonly Guid CommandSet = new Guid("cea42fe4-1865-4e34-86a7-c439217dd447");
		public static readonly KeyValuePair<int, string>[] Commands = {
			new KeyValuePair<int, string>(256, "Trace Window"), new KeyValuePair<int, string>(272, "Setup Trace Scope"),
			new KeyValuePair<int, string>(288, "Start Process"), new KeyValuePair<int, string>(304, "Attach Process"),
			new KeyValuePair<int, string>(336, "Terminate Process"), new KeyValuePair<int, string>(352, "Start Trace"),
			new KeyValuePair<int, string>(368, "Stop Trace"), new KeyValuePair<int, string>(384, "Show Result"),
			new KeyValuePair<int, string>(389, "Purge Result"), new KeyValuePair<int, string>(400, "Show Message"),
			new KeyValuePair<int, string>(512, "Save Result"), new KeyValuePair<int, string>(528, "Open Result"),
			new KeyValuePair<int, string>(576, "Register"), new KeyValuePair<int, string>(592, "Help"),
		};

		public readonly SolutionModel Solution;
		public readonly DTE Dte;
		public readonly OleMenuCommandService MenuCommands;
		public readonly Form MainWindow = new Form();
		public readonly TabControl Tabs = new TabControl();
		public readonly ToolStripStatusLabel StatusText = new ToolStripStatusLabel();
		public readonly ToolStripProgressBar StatusProgress = new ToolStripProgressBar();
		public DebugAssist Package;
		/// <summary>The file and line the editor was last asked to show.</summary>
		public string EditorFile;
		public int EditorLine;

		private readonly IVsSolution vsSolution;
		private readonly IVsStatusbar statusBar;
		private readonly Dictionary<uint, IVsSolutionEvents> solutionSinks = new Dictionary<uint, IVsSolutionEvents>();
		private uint nextCookie = 1;
		private readonly List<Delegate> itemAdded = new List<Delegate>(), itemRemoved = new List<Delegate>(), itemRenamed = new List<Delegate>();

		public Host(string slnPath)
		{
			Solution = new SolutionModel(slnPath);
			MenuCommands = new OleMenuCommandService(this);
			Dte = CreateDte();
			vsSolution = ComProxy.Create<IVsSolution>(new Members {
				{ "AdviseSolutionEvents", a => { a[1] = nextCookie; solutionSinks[nextCookie++] = (IVsSolutionEvents)a[0]; return 0; } },
				{ "UnadviseSolutionEvents", a => { solutionSinks.Remove((uint)a[0]); return 0; } },
			});
			statusBar = ComProxy.Create<IVsStatusbar>(new Members {
				{ "Progress", a => { ShowProgress((int)a[1] != 0, (string)a[2], (uint)a[3], (uint)a[4]); return 0; } },
			});
			BuildMainWindow();
		}

		/// <summary>
		/// Writes what VS setup writes, so the package finds its folder: InstalledProducts names
		/// the package, whose CodeBase is the package assembly.
		/// </summary>
		public static void RegisterPackage()
		{
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\VisualStudio\8.0\InstalledProducts\DebugAssist"))
				key.SetValue("Package", PackageGuid);
			using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\VisualStudio\8.0\Packages\" + PackageGuid))
				key.SetValue("CodeBase", typeof(DebugAssist).Assembly.Location);
		}

		/// <summary>Creates the package and sites it, as devenv does on load; then the solution is open.</summary>
		public DebugAssist LoadPackage()
		{
			Package = new DebugAssist();
			Package.SetSite(this);
			foreach (IVsSolutionEvents sink in new List<IVsSolutionEvents>(solutionSinks.Values))
				sink.OnAfterOpenSolution(null, 0);
			return Package;
		}

		public object GetService(Type serviceType)
		{
			if (serviceType == typeof(DTE))
				return Dte;
			if (serviceType == typeof(IMenuCommandService))
				return MenuCommands;
			if (serviceType == typeof(SVsSolution))
				return vsSolution;
			if (serviceType == typeof(SVsStatusbar))
				return statusBar;
			if (serviceType == typeof(IToolWindowHost))
				return this;
			return null;
		}

		private DTE CreateDte()
		{
			EnvDTE.Solution solution = ComProxy.Create<EnvDTE.Solution>(new Members {
				{ "get_FullName", a => Solution.FullName },
				{ "get_IsOpen", a => true },
				{ "get_Projects", a => SolutionModel.Collection<Projects>(Solution.Projects, key => Solution.Projects.Find(p => p.Name == (string)key)) },
			});
			ProjectItemsEvents itemEvents = ComProxy.Create<ProjectItemsEvents>(new Members {
				{ "add_ItemAdded", a => { itemAdded.Add((Delegate)a[0]); return null; } },
				{ "remove_ItemAdded", a => { itemAdded.Remove((Delegate)a[0]); return null; } },
				{ "add_ItemRemoved", a => { itemRemoved.Add((Delegate)a[0]); return null; } },
				{ "remove_ItemRemoved", a => { itemRemoved.Remove((Delegate)a[0]); return null; } },
				{ "add_ItemRenamed", a => { itemRenamed.Add((Delegate)a[0]); return null; } },
				{ "remove_ItemRenamed", a => { itemRenamed.Remove((Delegate)a[0]); return null; } },
			});
			Events events = ComProxy.Create<Events>(new Members {
				{ "GetObject", a => (string)a[0] == "ProjectItemsEvents" ? itemEvents : null },
			});
			ItemOperations operations = ComProxy.Create<ItemOperations>(new Members {
				{ "OpenFile", a => OpenEditor((string)a[0]) },
			});
			return ComProxy.Create<DTE>(new Members {
				{ "get_Version", a => "8.0" },
				{ "get_Solution", a => solution },
				{ "get_Events", a => events },
				{ "get_ItemOperations", a => operations },
			});
		}

		/// <summary>The editor: a window on the file whose selection's GotoLine shows the line.</summary>
		private EnvDTE.Window OpenEditor(string file)
		{
			if (!File.Exists(file))
				throw new FileNotFoundException("The editor cannot open " + file, file);
			EditorFile = file;
			EditorLine = 1;
			TextSelection selection = ComProxy.Create<TextSelection>(new Members {
				{ "GotoLine", a => { EditorLine = (int)a[0]; StatusText.Text = "Editor: " + EditorFile + "(" + EditorLine + ")"; return null; } },
			});
			Document document = ComProxy.Create<Document>(new Members {
				{ "get_FullName", a => file },
				{ "get_Selection", a => selection },
			});
			StatusText.Text = "Editor: " + file;
			return ComProxy.Create<EnvDTE.Window>(new Members { { "get_Document", a => document } });
		}

		/// <summary>Raises ProjectItemsEvents as the solution explorer does when an item is added, removed or renamed.</summary>
		public void RaiseProjectItemEvent(string which, ProjectItem item)
		{
			List<Delegate> handlers = which == "ItemAdded" ? itemAdded : which == "ItemRemoved" ? itemRemoved : itemRenamed;
			foreach (Delegate d in handlers.ToArray())
				d.DynamicInvoke(which == "ItemRenamed" ? new object[] { item, "old" } : new object[] { item });
		}

		public int ProjectItemHandlerCount
		{
			get { return itemAdded.Count + itemRemoved.Count + itemRenamed.Count; }
		}

		private void ShowProgress(bool inProgress, string label, uint complete, uint total)
		{
			StatusText.Text = label;
			StatusProgress.Visible = inProgress && total > 0;
			if (StatusProgress.Visible)
			{
				StatusProgress.Maximum = (int)total;
				StatusProgress.Value = (int)Math.Min(complete, total);
			}
		}

		/// <summary>A frame whose Show puts the pane's window in a tab of the main window.</summary>
		public object CreateFrame(ToolWindowPane pane)
		{
			return ComProxy.Create<IVsWindowFrame>(new Members {
				{ "Show", a => { ShowToolWindow(pane); return 0; } },
			});
		}

		private void ShowToolWindow(ToolWindowPane pane)
		{
			Control control = (Control)pane.Window;
			foreach (TabPage page in Tabs.TabPages)
			{
				if (page.Controls.Contains(control))
				{
					Tabs.SelectedTab = page;
					return;
				}
			}
			TabPage tab = new TabPage(pane.Caption ?? "Tool Window");
			control.Dock = DockStyle.Fill;
			tab.Controls.Add(control);
			Tabs.TabPages.Add(tab);
			Tabs.SelectedTab = tab;
		}

		/// <summary>Asks the command for its status, as the shell does before it shows a menu.</summary>
		public MenuCommand QueryCommand(int id)
		{
			MenuCommand cmd = MenuCommands.FindCommand(new CommandID(CommandSet, id));
			if (cmd != null)
			{
				int status = cmd.OleStatus;
			}
			return cmd;
		}

		private void BuildMainWindow()
		{
			MainWindow.Text = "Visual Studio stand-in - " + Path.GetFileName(Solution.FullName);
			MainWindow.Size = new Size(1000, 640);
			MenuStrip menu = new MenuStrip();
			ToolStripMenuItem daMenu = new ToolStripMenuItem("DebugAssist");
			foreach (KeyValuePair<int, string> c in Commands)
			{
				int id = c.Key;
				ToolStripMenuItem item = new ToolStripMenuItem(c.Value);
				item.Tag = id;
				item.Click += delegate
				{
					MenuCommand cmd = MenuCommands.FindCommand(new CommandID(CommandSet, id));
					if (cmd != null && cmd.Enabled)
						cmd.Invoke();
					// Mono leaves the other windows disabled when a modal dialog ends by hiding
					// (as the trace scope dialog does); no dialog of the command is open now.
					MainWindow.Enabled = true;
				};
				daMenu.DropDownItems.Add(item);
			}
			daMenu.DropDownOpening += delegate
			{
				foreach (ToolStripMenuItem item in daMenu.DropDownItems)
				{
					MenuCommand cmd = QueryCommand((int)item.Tag);
					item.Enabled = cmd != null && cmd.Enabled;
				}
			};
			menu.Items.Add(daMenu);
			StatusStrip status = new StatusStrip();
			StatusProgress.Visible = false;
			status.Items.Add(StatusText);
			status.Items.Add(StatusProgress);
			Tabs.Dock = DockStyle.Fill;
			MainWindow.Controls.Add(Tabs);
			MainWindow.Controls.Add(status);
			MainWindow.Controls.Add(menu);
			MainWindow.MainMenuStrip = menu;
		}
	}
}
