using System.Collections;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Lantero.DebugAssist.Tests
{
	/// <summary>The package started in the devenv stand-in: window, trace scope, events and menu state.</summary>
	public class StartTests
	{
		[Fact]
		public void TraceWindowShowsTheDocumentationDialogOnlyTheFirstTime()
		{
			HostedPackage hp = HostedPackage.Load();
			// The flag is set to "true" first, so the first call shows the dialog; the call turns
			// the flag to "false", so the second call shows none.
			Licensing.RegWriteShowDoc("true");
			Dialogs first = hp.Invoke(256);
			Dialogs second = hp.Invoke(256);
			Assert.Equal(new[] { "GoDocFrm" }, first.Forms.ToArray());
			Assert.Empty(second.Forms);
			Assert.Equal("false", Licensing.RegReadShowDoc());
			// The control must be the first control on the host's selected tab.
			Assert.Same(hp.Control, hp.Host.Tabs.SelectedTab.Controls[0]);
		}

		[Fact]
		public void SetupTraceScopeSelectsTheCheckedModuleAndRestoresItOnReopen()
		{
			HostedPackage hp = HostedPackage.Load();
			string treeText = null;
			hp.Invoke(272, f =>
			{
				MultiStateTreeView.MultiStateTreeView tree = f.Find<MultiStateTreeView.MultiStateTreeView>("trvSelectModule");
				TreeNode project = tree.Nodes[0].Nodes[0];
				// The tree is solution, then project; the project's first child is Header Files
				// and its second is Source Files, whose first file is main.cpp.
				treeText = tree.Nodes[0].Text + "|" + project.Text + "|" + project.Nodes[0].Text + "|" + project.Nodes[1].Nodes[0].Text;
				tree.ToggleChecked(project.Nodes[1]);      // Source Files: main.cpp and worker.cpp
				f.Find<TextBox>("txtStartProg").Text = "/bin/true";
				f.Find<Button>("btnOK").PerformClick();
			});
			Assert.Equal("Sample (current solution)|Sample (module)|Header Files|main.cpp", treeText);
			DAProcess proc = hp.Control.Field<DAProcess>("daProcess");
			ModuleDebugInfo module = (ModuleDebugInfo)proc.selectedModules["Sample"];
			Assert.Equal(new[] { "main.cpp", "worker.cpp" }, SortedNames(module.SourceFiles));
			Assert.Equal("/bin/true", proc.startupProgram);
			// Load deletes this file beforehand, so its presence shows that this OK wrote it.
			Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(typeof(DebugAssist).Assembly.Location), "VS8.0", "TraceSetting_Sample.dat")));
			Assert.Equal(Path.Combine(hp.SolutionDir, "Debug", "Sample.exe"), SetScopeFrm.EvaluateModOutputFile("Sample", module.fullPath));

			// Reading the solution again on the same form keeps each entry's settings.
			SetScopeFrm form = hp.Control.Field<SetScopeFrm>("setScopeFrm");
			// With only one folder checked, re-reading the solution keeps the project partly
			// checked.
			Ui.Run(() => form.EnumSolutionModules());
			Assert.Equal(MultiStateTreeView.CheckState.Indeterminate, ((ProjectEntry)form.moduleList.ChildrenHash["Sample"]).checkState);

			// A project item change makes the scope stale; reopening reads the saved settings.
			hp.Host.RaiseProjectItemEvent("ItemAdded", null);
			Assert.True(proc.bPrjEntryDirty);
			string states = null;
			hp.Invoke(272, f =>
			{
				MultiStateTreeView.MultiStateTreeView tree = f.Find<MultiStateTreeView.MultiStateTreeView>("trvSelectModule");
				TreeNode project = tree.Nodes[0].Nodes[0];
				// Cancel is clicked after reading, so this look changes no settings.
				states = tree.GetChecked(project) + " " + tree.GetChecked(project.Nodes[0]) + " " + tree.GetChecked(project.Nodes[1]) + " " + f.Find<TextBox>("txtStartProg").Text;
				f.Find<Button>("btnCancel").PerformClick();
			});
			// Header Files unchecked, Source Files checked and the start program kept from the
			// saved settings.
			Assert.Equal("Indeterminate Unchecked Checked /bin/true", states);
		}

		[Fact]
		public void ExceptionsAreEditedPerNodeInheritedBelowItAndExtraNodesCanBeDeleted()
		{
			HostedPackage hp = HostedPackage.Load();
			string inherited = null;
			int extraBefore = 0, extraAfter = 0;
			ProjectEntry headerEntry = null;
			Dialogs d = hp.Invoke(272, f =>
			{
				MultiStateTreeView.MultiStateTreeView tree = f.Find<MultiStateTreeView.MultiStateTreeView>("trvSelectModule");
				TreeNode projectNode = tree.Nodes[0].Nodes[0];
				tree.SelectedNode = projectNode;
				f.Find<CheckBox>("chkFromParent").Checked = false;
				// Names in braces go to the exclusive list and the rest to the exception list, as
				// the asserts below show.
				f.Find<TextBox>("textExceptions").Text = "Foo; Bar {Baz}";
				tree.SelectedNode = projectNode.Nodes[1];    // leaving the project saves its list
				// Source Files inherits the project's list, which is shown as "Foo; Bar\r\n{Baz}".
				inherited = f.Find<TextBox>("textExceptions").Text;

				// The form this opens is answered by the second handler, which gives a module file
				// and clicks OK.
				f.Find<Button>("btnAddModule").PerformClick();
				TreeNode module = tree.Nodes[1].Nodes[0];
				extraBefore = tree.Nodes[1].Nodes.Count;
				ToolStripMenuItem delete = f.Field<ToolStripMenuItem>("deleteNodeToolStripMenuItem");
				// The menu item is handed the node to delete through its Tag before the click; the
				// confirmation box is answered OK.
				delete.Tag = module;
				delete.PerformClick();
				extraAfter = tree.Nodes[1].Nodes.Count;

				// A name taken out of the list is no longer an exception, and OK keeps the edit in view.
				TreeNode headerNode = projectNode.Nodes[0];
				headerEntry = (ProjectEntry)headerNode.Tag;
				tree.SelectedNode = headerNode;
				f.Find<CheckBox>("chkFromParent").Checked = false;
				f.Find<TextBox>("textExceptions").Text = "Qux; Quux {Corge}";
				tree.SelectedNode = projectNode.Nodes[1];
				tree.SelectedNode = headerNode;
				// Cutting the list to "Qux" before OK drops Quux and Corge from both the list and
				// its hashes.
				f.Find<TextBox>("textExceptions").Text = "Qux";
				f.Find<Button>("btnOK").PerformClick();
			}, f => { f.Find<TextBox>("txtModFile").Text = "/opt/trace/tracer.dll"; f.Find<Button>("btnOK").PerformClick(); });
			Assert.Equal("Foo; Bar\r\n{Baz}", inherited);
			DAProcess proc = hp.Control.Field<DAProcess>("daProcess");
			ProjectEntry project = (ProjectEntry)proc.moduleList.ChildrenHash["Sample"];
			Assert.Equal(new object[] { "Foo", "Bar" }, project.ExceptList.ToArray());
			Assert.Equal(new object[] { "Baz" }, project.ExclusiveList.ToArray());
			Assert.Equal(new object[] { "Qux" }, ((ProjectEntry)project.ChildrenHash["Header Files"]).ExceptList.ToArray());
			Assert.Equal(new object[] { "Qux" }, new ArrayList(headerEntry.ExceptHash.Keys).ToArray());
			Assert.Empty(headerEntry.ExclusiveHash);
			Assert.Equal(new[] { "Are you sure to delete this node and all its children?" }, d.Messages.ToArray());
			Assert.Equal(1, extraBefore);
			Assert.Equal(0, extraAfter);
			Assert.Empty(proc.extraModuleList.Children);
		}

		/// <summary>
		/// Bare file names, sorted, so the comparison depends neither on Hashtable order nor on the
		/// temp path.
		/// </summary>
		private static string[] SortedNames(Hashtable files)
		{
			ArrayList names = new ArrayList();
			foreach (string path in files.Keys)
				names.Add(Path.GetFileName(path));
			names.Sort();
			return (string[])names.ToArray(typeof(string));
		}

		[Fact]
		public void MenuStateFollowsTheProcessAndTheTrace()
		{
			HostedPackage hp = HostedPackage.Load();
			Assert.True(hp.IsEnabled(288));
			Assert.True(hp.IsEnabled(304));
			Assert.False(hp.IsEnabled(336));
			Assert.True(hp.IsEnabled(352));
			Assert.False(hp.IsEnabled(368));
			// Command 352 disables itself and enables 368; running 368 enables 352 again.
			hp.Invoke(352);
			Assert.False(hp.IsEnabled(352));
			Assert.True(hp.IsEnabled(368));
			hp.Invoke(368);
			Assert.True(hp.IsEnabled(352));
		}

		[Fact]
		public void DisposingThePackageUnhooksTheProjectItemEventsOnce()
		{
			HostedPackage hp = HostedPackage.Load();
			Assert.Equal(3, hp.Host.ProjectItemHandlerCount);
			// A second Dispose leaves the count at 0, so the handlers are unhooked only once.
			hp.Host.Package.Dispose();
			hp.Host.Package.Dispose();
			Assert.Equal(0, hp.Host.ProjectItemHandlerCount);
		}
	}
}
