/*
 * Each test loads the package into its own host and runs commands by number through Invoke. The
 * driver lambdas answer the forms that open, in the order they appear. The returned Dialogs lists
 * the form names shown and the message-box texts, and the tests compare both. Afterwards they read
 * package fields, such as daProcess and its module lists, to check what the dialogs stored.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Windows.Forms;
using Xunit;

namespace Lantero.DebugAssist.Tests
{
	/// <summary>The dialogs the package opens, driven from its commands as a user would.</summary>
	public class DialogTests
	{
		private static void Click(Form f, string button)
		{
			f.Find<Button>(button).PerformClick();
		}

		[Fact]
		public void RegisterRefusesAWrongProductId()
		{
			HostedPackage hp = HostedPackage.Load();
			Dialogs d = hp.Invoke(576, f =>
			{
				f.Find<TextBox>("txtName").Text = "Tester";
				// The ID typed here must fail the dialog's check, giving the single message
				// asserted below.
				f.Find<TextBox>("txtProductId").Text = "ABCDEF0123456789";
				Click(f, "btnOK");
				// Closing the form after OK ends the dialog even if the refusal leaves it open for
				// another try.
				f.Close();
			});
			Assert.Equal(new[] { "ActivationFrm" }, d.Forms.ToArray());
			Assert.Equal(new[] { "Invalid product ID" }, d.Messages.ToArray());
			// The refusal must leave the product unactivated.
			Assert.NotEqual(ProductState.PSTATE_ACTIVE, Licensing.prodState);
		}

		[Fact]
		public void AttachProcessListsProcessesSortedAndHandsBackTheChosenId()
		{
			HostedPackage hp = HostedPackage.Load();
			AttachProcFrm chosen = null;
			string[] shown = null;
			Dialogs d = hp.Invoke(304, f =>
			{
				chosen = (AttachProcFrm)f;
				ListBox list = f.Find<ListBox>("lstProcesses");
				shown = new string[list.Items.Count];
				list.Items.CopyTo(shown, 0);
				// Entries read "name (id)"; picking the test's own process gives a known id to
				// compare with Selection.
				list.SelectedIndex = list.Items.IndexOf(Process.GetCurrentProcess().ProcessName + " (" + Process.GetCurrentProcess().Id + ")");
				Click(f, "btnOK");
			}, f => Click(f, "btnCancel"));
			Assert.Equal((uint)Process.GetCurrentProcess().Id, chosen.Selection);
			Assert.Equal(new[] { "AttachProcFrm", "FuncOnlyFrm" }, d.Forms.ToArray());
			ArrayList names = new ArrayList();
			foreach (string s in shown)
				names.Add(s.Substring(0, s.LastIndexOf(" (")));
			ArrayList sorted = new ArrayList(names);
			// The list must already be in current-culture order by name, so sorting a copy leaves
			// it unchanged.
			sorted.Sort(StringComparer.CurrentCulture);
			Assert.Equal(sorted.ToArray(), names.ToArray());

			// Pressing OK with nothing selected is refused with a message.
			Dialogs none = hp.Invoke(304, f => Click(f, "btnOK"));
			Assert.Equal(new[] { "Invalid process ID." }, none.Messages.ToArray());
		}

		[Fact]
		public void DefaultExceptionEditsReachTheEntryAndItsExcludedFunctions()
		{
			HostedPackage hp = HostedPackage.Load();
			hp.Invoke(272, f =>
			{
				MultiStateTreeView.MultiStateTreeView tree = f.Find<MultiStateTreeView.MultiStateTreeView>("trvSelectModule");
				// This is the first project under the first root of the scope tree; btnDefExcept
				// opens the exception form that the second driver answers.
				TreeNode projectNode = tree.Nodes[0].Nodes[0];
				tree.SelectedNode = projectNode;
				Click(f, "btnDefExcept");
				tree.SelectedNode = projectNode.Nodes[0];      // leaving the node saves its edits
				Click(f, "btnOK");
			}, f =>
			{
				CheckedListBox list = f.Find<CheckedListBox>("lstExcept");
				f.Find<CheckBox>("chkInherit").Checked = false;
				// Unchecking entries 0 and 7 records those indexes in SysExceptList. With
				// inheritance off, the asserts expect GetMessageMap and OnPaint gone from the
				// excluded functions and AssertValid kept.
				list.SetItemChecked(0, false);
				list.SetItemChecked(7, false);
				Click(f, "btnOK");
			});
			// Project entries are keyed by project name.
			ProjectEntry project = (ProjectEntry)hp.Control.Field<DAProcess>("daProcess").moduleList.ChildrenHash["Sample"];
			Assert.False(project.InheritSysException);
			Assert.Equal(new object[] { 0, 7 }, project.SysExceptList.ToArray());
			Hashtable excluded = project.EvaluateSysExceptHash();
			Assert.False(excluded.ContainsKey("GetMessageMap"));
			Assert.False(excluded.ContainsKey("OnPaint"));
			Assert.True(excluded.ContainsKey("AssertValid"));
		}

		[Fact]
		public void AddModuleAndVirtualFolderAddNodesToExtraModulesAndCancelAddsNone()
		{
			HostedPackage hp = HostedPackage.Load();
			string[] extra = null;
			Dialogs d = hp.Invoke(272, f =>
			{
				MultiStateTreeView.MultiStateTreeView tree = f.Find<MultiStateTreeView.MultiStateTreeView>("trvSelectModule");
				Click(f, "btnAddModule");    // cancelled
				Click(f, "btnAddModule");    // /opt/trace/tracer.dll
				// The second root holds modules added by hand; the module just added is its first
				// child.
				TreeNode module = tree.Nodes[1].Nodes[0];
				ToolStripMenuItem addVirtual = f.Field<ToolStripMenuItem>("addVirtualToolStripMenuItem");
				// The menu handlers act on the node in the item's Tag, so Tag is set before each
				// click.
				addVirtual.Tag = module;
				addVirtual.PerformClick();  // cancelled
				addVirtual.PerformClick();  // Helpers
				addVirtual.PerformClick();  // Helpers again: refused
				foreach (string menu in new[] { "addFolderToolStripMenuItem", "addFolderIncSubToolStripMenuItem" })
				{
					ToolStripMenuItem addFolder = f.Field<ToolStripMenuItem>(menu);
					addFolder.Tag = module;
					addFolder.PerformClick();   // the folder browser is cancelled
				}
				// The new node has no image of its own: it reads and is drawn unchecked, as its entry starts.
				TreeNode helpers = module.Nodes[0];
				// A node ImageIndex of -1 means the node uses the tree's ImageIndex, so that is
				// the image it is drawn with.
				int drawn = helpers.ImageIndex < 0 ? tree.ImageIndex : helpers.ImageIndex;
				extra = new[] { tree.Nodes[1].Text, module.Text, module.Nodes.Count.ToString(), helpers.Text, tree.GetChecked(helpers) + " " + drawn };
				Click(f, "btnOK");
			},
			f => Click(f, "btnCancel"),
			f => { f.Find<TextBox>("txtModFile").Text = "/opt/trace/tracer.dll"; Click(f, "btnOK"); },
			f => { f.Find<TextBox>("txtName").Text = "Ignored"; Click(f, "btnCancel"); },
			f => { f.Find<TextBox>("txtName").Text = "Helpers"; Click(f, "btnOK"); },
			f => { f.Find<TextBox>("txtName").Text = "Helpers"; Click(f, "btnOK"); });
			// The module shows as its file name without extension plus "(module)", and the drawn
			// image index equals the Unchecked state's value.
			Assert.Equal(new[] { "Extra Modules", "tracer(module)", "1", "Helpers", "Unchecked " + (int)MultiStateTreeView.CheckState.Unchecked }, extra);
			Assert.Equal(new[] { "Folder Helpers already exists" }, d.Messages.ToArray());
			// The extra module is keyed by that same name and keeps the full path it was given.
			ProjectEntry tracer = (ProjectEntry)hp.Control.Field<DAProcess>("daProcess").extraModuleList.ChildrenHash["tracer"];
			Assert.Equal("/opt/trace/tracer.dll", tracer.ModuleFile);
			Assert.Equal(DAProjectEntryType.dfUserDefinedModule, ((ProjectEntry)tracer.ChildrenHash["Helpers"]).Type);
		}

		[Fact]
		public void BrowsingForAModuleFileWithNoneSetOpensTheFileDialog()
		{
			HostedPackage hp = HostedPackage.Load();
			Dialogs d = hp.Invoke(272, f =>
			{
				MultiStateTreeView.MultiStateTreeView tree = f.Find<MultiStateTreeView.MultiStateTreeView>("trvSelectModule");
				tree.SelectedNode = tree.Nodes[0].Nodes[0];
				// An empty module file makes Browse open the file dialog, recorded as DialogForm
				// after SetScopeFrm.
				f.Find<TextBox>("textModFile").Text = "";
				Click(f, "btnBrowse");      // the file dialog is closed unanswered
				Click(f, "btnCancel");
			});
			Assert.Equal(new[] { "SetScopeFrm", "DialogForm" }, d.Forms.ToArray());
		}

		[Fact]
		public void CancellingTheTraceModeStopsStartProcessBeforeDebugInfoLoads()
		{
			HostedPackage hp = HostedPackage.Load();
			// A start program must be set first, or command 288 only reports that none is set.
			hp.Invoke(272, f => { f.Find<TextBox>("txtStartProg").Text = "/bin/true"; Click(f, "btnOK"); });
			Dialogs d = hp.Invoke(288, f => Click(f, "btnCancel"));
			Assert.Equal(new[] { "FuncOnlyFrm" }, d.Forms.ToArray());
			DAProcess proc = hp.Control.Field<DAProcess>("daProcess");
			// Cancelling FuncOnlyFrm must stop before the debug-info loading message is logged,
			// and no process may be left running.
			Assert.DoesNotContain("Loading debug infomation", proc.msgBuffer);
			Assert.False(hp.Control.IsProcessRunning());
		}
	}
}
