/*
 * Tests the model's rules directly, with no host: exception-list lookup through ProjectEntry
 * trees, check counting, cloning, sorting, C++ extensions, loop ranges and time shares. The
 * installer test starts a process named devenv and expects Install to refuse. LicensingTests
 * deletes the trial key under the current user before and after each test and resets the static
 * product state, so trial results do not carry over between tests. Entry builds the trees the
 * first tests walk.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Lantero.DebugAssist.Tests
{
	/// <summary>The rules the jobs rest on: scope entries, file types, loops, percentages, installer.</summary>
	public class RuleTests
	{
		/// <summary>
		/// Links each entry both ways: Parent, the Children list and ChildrenHash by name.
		/// Hashtable.Add throws on a second child with the same name.
		/// </summary>
		private static ProjectEntry Entry(string name, DAProjectEntryType type, ProjectEntry parent)
		{
			ProjectEntry pe = new ProjectEntry();
			pe.Name = name;
			pe.Type = type;
			pe.FilePath = "/src/" + name;
			if (parent != null)
			{
				pe.Parent = parent;
				parent.Children.Add(pe);
				parent.ChildrenHash.Add(name, pe);
			}
			return pe;
		}

		[Fact]
		public void ExceptionListsComeFromTheNearestAncestorThatDoesNotInherit()
		{
			ProjectEntry root = Entry("Sample.sln", DAProjectEntryType.Unkown, null);
			ProjectEntry module = Entry("Sample", DAProjectEntryType.pjCppProject, root);
			ProjectEntry folder = Entry("Source Files", DAProjectEntryType.fdVirtualFolder, module);
			ProjectEntry file = Entry("main.cpp", DAProjectEntryType.flPhysicalFile, folder);
			root.ExceptList.Add("RootFunc");
			// The module stops inheriting, so the file two levels below gets the module's list and
			// never sees RootFunc.
			module.InheritException = false;
			module.ExceptList.Add("ModuleFunc");
			module.InheritSysException = false;
			module.SysExceptList.Add(7);

			ArrayList list = null, excl = null, sys = null;
			Hashtable hash = null, exclHash = null, sysHash = null;
			// The ref arguments start as null, and the method fills them.
			file.GetExceptList(ref list, ref hash, ref excl, ref exclHash);
			Assert.Equal(new object[] { "ModuleFunc" }, list.ToArray());
			folder.GetSysExceptList(ref sys, ref sysHash);
			// Same means the module's own list object, not a copy of it.
			Assert.Same(module.SysExceptList, sys);
			Assert.False(sysHash.ContainsKey("OnPaint"));     // the inherited list switches it off
			Assert.True(sysHash.ContainsKey("AssertValid"));

			// With inheritance back on, the lookup passes the module and reaches the root.
			module.InheritException = true;
			file.GetExceptList(ref list, ref hash, ref excl, ref exclHash);
			Assert.Equal(new object[] { "RootFunc" }, list.ToArray());

			ArrayList none = null;
			// The root has no parent, and the result is an empty list, not null.
			root.GetParentSysExceptList(ref none);
			Assert.Empty(none);
		}

		[Fact]
		public void CloneCopiesTheTreeAndCountingStopsAtUncheckedNodes()
		{
			ProjectEntry module = Entry("Sample", DAProjectEntryType.pjCppProject, null);
			ProjectEntry folder = Entry("Source Files", DAProjectEntryType.fdVirtualFolder, module);
			ProjectEntry a = Entry("a.cpp", DAProjectEntryType.flPhysicalFile, folder);
			ProjectEntry b = Entry("b.cpp", DAProjectEntryType.flPhysicalFile, module);
			module.checkState = MultiStateTreeView.CheckState.Indeterminate;
			a.checkState = MultiStateTreeView.CheckState.Checked;
			b.checkState = MultiStateTreeView.CheckState.Checked;
			module.ExceptList.Add("f");
			// "f" is added twice; the clone holds it only once (see below).
			module.ExceptList.Add("f");

			Assert.Equal(1, module.GetTotalChecked());    // the unchecked folder hides a.cpp
			folder.checkState = MultiStateTreeView.CheckState.Checked;
			// Once the folder is checked, both a.cpp and b.cpp count.
			Assert.Equal(2, module.GetTotalChecked());

			ProjectEntry copy = module.Clone();
			ProjectEntry copiedFolder = (ProjectEntry)copy.ChildrenHash["Source Files"];
			// The copied children point to the copy, not to the original tree.
			Assert.Same(copy, copiedFolder.Parent);
			Assert.NotSame(folder, copiedFolder);
			Assert.Equal(new object[] { "f" }, copy.ExceptList.ToArray());
			Assert.Equal(2, copy.GetTotalChecked());
		}

		[Fact]
		public void EntriesSortByTypeThenNameThenPath()
		{
			ProjectEntry file = Entry("a.cpp", DAProjectEntryType.flPhysicalFile, null);
			ProjectEntry folder = Entry("z", DAProjectEntryType.fdVirtualFolder, null);
			ProjectEntry project = Entry("b", DAProjectEntryType.pjCppProject, null);
			ProjectEntry sameName = Entry("a.cpp", DAProjectEntryType.flPhysicalFile, null);
			sameName.FilePath = "/other/a.cpp";
			ArrayList list = new ArrayList { file, folder, sameName, project };
			// Types order project, folder, file. The two a.cpp entries then order by path, so
			// "/other/a.cpp" comes before "/src/a.cpp".
			list.Sort();
			Assert.Equal(new object[] { project, folder, sameName, file }, list.ToArray());
		}

		[Fact]
		public void CppFilesAreKnownByExtension()
		{
			// Matching ignores case (".CPP" passes); plain C and C# extensions fail.
			Assert.True(CodeFileType.IsCppFile(".CPP"));
			Assert.True(CodeFileType.IsCppFile(".hpp"));
			Assert.False(CodeFileType.IsCppFile(".c"));
			Assert.False(CodeFileType.IsCppFile(".cs"));
			Assert.False(CodeFileType.IsCppFile(".txt"));
		}

		[Fact]
		public void LoopRangesNestByLinesAndMatchByStart()
		{
			LoopRange outer = new LoopRange(10, 20);
			// IsInside holds with equal bounds and fails when the start lies before the outer
			// start; a null outer gives false.
			Assert.True(new LoopRange(12, 15).IsInside(outer));
			Assert.True(new LoopRange(10, 20).IsInside(outer));
			Assert.False(new LoopRange(9, 15).IsInside(outer));
			Assert.False(outer.IsInside(null));
			// IsEqual compares starts only, so (10, 12) equals (10, 20).
			Assert.True(new LoopRange(10, 12).IsEqual(outer));
			Assert.False(new LoopRange(11, 20).IsEqual(outer));
		}

		[Fact]
		public void PercentageIsTheShareOfTheParentsTime()
		{
			ProcessedResultNode parent = new ProcessedResultNode();
			long[] times = { 100, 130, 200 };
			foreach (long t in times)
			{
				ProcessedResultNode child = new ProcessedResultNode();
				child.resultData = new ResultPoint { time = t };
				child.parentNode = parent;
				child.Index = parent.childNodes.Count;
				parent.childNodes.Add(child);
			}
			// The share is the gap to the next sibling over the span from first to last child. For
			// child 0: (130 - 100) / (200 - 100) = 0.3. The last child and a node with no parent
			// give 0.
			Assert.Equal(0.3f, ((ProcessedResultNode)parent.childNodes[0]).GetPercentage(), 3);
			Assert.Equal(0.7f, ((ProcessedResultNode)parent.childNodes[1]).GetPercentage(), 3);
			Assert.Equal(0f, ((ProcessedResultNode)parent.childNodes[2]).GetPercentage());
			Assert.Equal(0f, parent.GetPercentage());
		}

		[Fact]
		public void InstallerRefusesWhileVisualStudioRuns()
		{
			string devenv = Path.Combine(Path.GetTempPath(), "devenv");
			// Copying sleep under the name devenv gives a running process with that name for 30
			// seconds.
			File.Copy("/bin/sleep", devenv, true);
			using (Process p = Process.Start(devenv, "30"))
			{
				try
				{
					// The pause lets the process start before Install looks for it.
					System.Threading.Thread.Sleep(200);
					Exception ex = Assert.ThrowsAny<Exception>(() => new Misc.DebugAssistInstaller().Install(new Hashtable()));
					Assert.Contains("close all Visual Studio instances", ex.Message);
				}
				finally
				{
					// The process is killed in finally, so it does not outlive a failed assertion.
					p.Kill();
				}
			}
		}
	}

	/// <summary>The trial licence, in the tests' own registry.</summary>
	public class LicensingTests : IDisposable
	{
		public LicensingTests()
		{
			// Passing false means no exception when the key is absent.
			Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\SSVDK\DS3.5\Auth", false);
		}

		public void Dispose()
		{
			Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\SSVDK\DS3.5\Auth", false);
			// prodState is static, so it is reset here or the next test would inherit the expired
			// state.
			Licensing.prodState = ProductState.PSTATE_PREACTIVE;
		}

		[Fact]
		public void TheTrialWarnsOnceAndExpiresAfterItsEndDate()
		{
			// The first start records the trial and warns; the same day it does not warn again.
			Dialogs dialogs = null;
			TraceControl control = null;
			Ui.Run(() => { using (dialogs = new Dialogs()) control = new TraceControl(null); });
			Assert.Equal(new[] { "Debug Assistant will expire in 30 days" }, dialogs.Messages.ToArray());
			Assert.Equal(ProductState.PSTATE_PREACTIVE, Licensing.prodState);
			string error = "";
			Assert.True(Licensing.CheckProductDates(ref error));
			Assert.Equal("", error);

			// An end date in the past makes the check fail, set the error and mark the product
			// expired.
			Licensing.RegWriteExpireDate("2000/01/01");
			Assert.False(Licensing.CheckProductDates(ref error));
			Assert.Equal("Debug Assistant has expired", error);
			Assert.Equal(ProductState.PSTATE_EXPIRED, Licensing.prodState);

			// An expired trial starts nothing.
			Ui.Run(() => { using (dialogs = new Dialogs()) control.OnStartProcess(); });
			// The message is shown and no form is opened.
			Assert.Equal(new[] { "Debug Assistant has expired" }, dialogs.Messages.ToArray());
			Assert.Empty(dialogs.Forms);
		}
	}
}
