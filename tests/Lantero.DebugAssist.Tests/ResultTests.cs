/*
 * Builds small two-thread traces, writes them with BinaryFormatter and drives the hosted package's
 * menu commands to open, save, show and purge them. The tests then check the processed node tree,
 * the drawn view and the message panels. MakeTrace and Points build a Hashtable that maps each
 * thread id to an ArrayList of ResultPoint in time order. WriteTrace stores that table in the
 * solution copy. FileDialog answers the dialog a command opens by typing the path into the plain
 * editable ComboBox and clicking Open or Save. Each test loads its own HostedPackage, so files and
 * package state start fresh, and private fields are read by name through Field<T>.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Xunit;

namespace Lantero.DebugAssist.Tests
{
	/// <summary>Trace results: open, save, show, purge and explore them in the result view.</summary>
	public class ResultTests
	{
		/// <summary>
		/// Two threads: thread 100 runs main, which calls Sum, whose lines 7-8 loop twice; thread
		/// 200 runs main, which calls RunWorkers, which calls Sum, while thread 100 is inside Sum.
		/// </summary>
		public static Hashtable MakeTrace(string solutionDir)
		{
			FileDebugInfo mainFile = new FileDebugInfo { Name = Path.Combine(solutionDir, "main.cpp") };
			FileDebugInfo workerFile = new FileDebugInfo { Name = Path.Combine(solutionDir, "worker.cpp") };
			FuncDebugInfo main = new FuncDebugInfo { Name = "main", fileInfo = mainFile };
			FuncDebugInfo sum = new FuncDebugInfo { Name = "Sum", fileInfo = workerFile };
			FuncDebugInfo runWorkers = new FuncDebugInfo { Name = "RunWorkers", fileInfo = workerFile };
			// Keys are boxed thread ids; each value lists that thread's points ordered by time.
			Hashtable result = new Hashtable();
			result[100] = Points(new object[] {
				1000, main, 5, 1,  1100, main, 6, 0,  1200, sum, 5, 1,  1300, sum, 7, 0,  1400, sum, 8, 0,
				1500, sum, 7, 0,  1600, sum, 8, 0,  1700, sum, 9, 2,  1800, main, 7, 0,  1900, main, 8, 2 });
			// Thread 200's times run from 1210 to 1380, inside thread 100's stay in Sum (1200 to
			// 1700), so the two traces overlap. Nine points.
			result[200] = Points(new object[] { 1210, main, 5, 1,  1220, main, 6, 0,  1230, runWorkers, 12, 1,  1240, runWorkers, 13, 0,
				1250, sum, 5, 1,  1350, sum, 9, 2,  1360, runWorkers, 14, 2,  1370, main, 7, 0,  1380, main, 8, 2 });
			return result;
		}

		/// <summary>
		/// p.Length must be a multiple of four; otherwise p[i + 3] reads past the end and throws.
		/// </summary>
		private static ArrayList Points(object[] p)
		{
			ArrayList list = new ArrayList();
			for (int i = 0; i < p.Length; i += 4)
			{
				// A boxed int cannot be unboxed straight to uint or byte, so each value is unboxed
				// as int first and then converted.
				LineDebugInfo line = new LineDebugInfo { lineNumber = (uint)(int)p[i + 2], funcInfo = (FuncDebugInfo)p[i + 1] };
				list.Add(new ResultPoint { time = (int)p[i], lineDebugInfo = line, fboundary = (byte)(int)p[i + 3] });
			}
			return list;
		}

		public static string WriteTrace(string solutionDir)
		{
			// FileMode.Create overwrites an earlier trace.dtd in the same directory.
			string file = Path.Combine(solutionDir, "trace.dtd");
			// The using block closes the stream before the path goes to a dialog, so the package
			// can open the file.
			using (FileStream fs = new FileStream(file, FileMode.Create))
				new BinaryFormatter().Serialize(fs, MakeTrace(solutionDir));
			return file;
		}

		/// <summary>Answers an open or save file dialog with a file name.</summary>
		public static Action<Form> FileDialog(string file)
		{
			return f =>
			{
				// The first pass fills every editable ComboBox of exactly that type. Subclasses
				// and DropDownList boxes, which take no free text, are skipped.
				foreach (Control c in All(f))
				{
					ComboBox combo = c as ComboBox;
					if (combo != null && combo.DropDownStyle != ComboBoxStyle.DropDownList && combo.GetType() == typeof(ComboBox))
						combo.Text = file;
				}
				// The second pass clicks the first Open or Save button in depth-first order and
				// stops there. If there is no such button, the dialog is left open.
				foreach (Control c in All(f))
				{
					if (c is Button && (c.Text == "Open" || c.Text == "Save"))
					{
						((Button)c).PerformClick();
						return;
					}
				}
			};
		}

		/// <summary>
		/// Pre-order walk: each control is yielded before all of its descendants.
		/// </summary>
		private static System.Collections.Generic.IEnumerable<Control> All(Control parent)
		{
			foreach (Control c in parent.Controls)
			{
				yield return c;
				foreach (Control d in All(c))
					yield return d;
			}
		}

		private static ThreadItem Thread(HostedPackage hp, int index)
		{
			return (ThreadItem)hp.Control.Field<DAProcess>("daProcess").threadList[index];
		}

		/// <summary>
		/// Only direct children are read, in child order.
		/// </summary>
		private static ArrayList Types(ProcessedResultNode node)
		{
			ArrayList types = new ArrayList();
			foreach (ProcessedResultNode child in node.childNodes)
				types.Add(child.nodeType);
			return types;
		}

		[Fact]
		public void OpenResultShowsFunctionAndLoopNodes()
		{
			HostedPackage hp = HostedPackage.Load();
			// A file holding a type that no trace holds is not read.
			Hashtable foreign = MakeTrace(hp.SolutionDir);
			((ResultPoint)((ArrayList)foreign[100])[0]).lineDebugInfo.funcInfo.fileInfo.Functions["main"] = new Version(1, 0);
			string foreignFile = Path.Combine(hp.SolutionDir, "foreign.dtd");
			using (FileStream fs = new FileStream(foreignFile, FileMode.Create))
				new BinaryFormatter().Serialize(fs, foreign);
			// After the refused open, the control reports no data and holds no threads.
			hp.Invoke(528, FileDialog(foreignFile));
			Assert.False(hp.Control.onOpenedData);
			Assert.Empty(hp.Control.Field<DAProcess>("daProcess").threadList);

			Dialogs d = hp.Invoke(528, FileDialog(WriteTrace(hp.SolutionDir)));
			Assert.True(hp.Control.onOpenedData);
			DAProcess proc = hp.Control.Field<DAProcess>("daProcess");
			Assert.Equal(2, proc.threadList.Count);
			// The test does not rely on the order of the thread list, so it picks the thread whose
			// id is 100.
			ThreadItem t100 = Thread(hp, 0).threadId == 100 ? Thread(hp, 0) : Thread(hp, 1);
			// main is a function node; its line 6 calls Sum, so it opens Sum's lines, whose
			// lines 7-8 ran twice: a loop head holding the first pass (the last stays in line).
			ProcessedResultNode main = (ProcessedResultNode)t100.processedResults.childNodes[0];
			Assert.Equal(ProcessedResultNodeType.FunctionNode, main.nodeType);
			ProcessedResultNode call = (ProcessedResultNode)main.childNodes[1];
			Assert.Equal(ProcessedResultNodeType.FunctionNode, call.nodeType);
			Assert.Contains(ProcessedResultNodeType.LoopHeadNode, Types(call).ToArray());
			// If there are several loop heads, the last one found wins.
			ProcessedResultNode loopHead = null;
			foreach (ProcessedResultNode n in call.childNodes)
				if (n.nodeType == ProcessedResultNodeType.LoopHeadNode)
					loopHead = n;
			Assert.Equal(new object[] { ProcessedResultNodeType.LoopNode }, Types(loopHead).ToArray());
			Assert.Equal(2, ((ProcessedResultNode)loopHead.childNodes[0]).childNodes.Count);

			// The view lays the head row out and draws its function box in its colour.
			Bitmap bmp = new Bitmap(600, 400);
			// Drawing runs on the UI thread. It sets each node's Rect, which the asserts below
			// read.
			Ui.Run(() =>
			{
				using (Graphics g = Graphics.FromImage(bmp))
					proc.resultProcessor.Draw(g, new Rectangle(0, 0, 600, 400));
			});
			// A width above 6 keeps the pixel at (3, 3) inside the box rather than on its edge.
			Assert.True(main.Rect.Width > 6);
			Color c = bmp.GetPixel(main.Rect.X + 3, main.Rect.Y + 3);
			Assert.Equal(Color.SteelBlue.ToArgb(), c.ToArgb());
		}

		[Fact]
		public void SaveResultWritesTheTraceBackAndSaysWhenThereIsNone()
		{
			HostedPackage hp = HostedPackage.Load();
			// With no trace loaded, command 512 shows only this message, so no dialog answer is
			// given.
			Dialogs none = hp.Invoke(512);
			Assert.Equal(new[] { "No trace result to save!" }, none.Messages.ToArray());

			// A trace is loaded first, so there is something for the second 512 to write.
			hp.Invoke(528, FileDialog(WriteTrace(hp.SolutionDir)));
			string saved = Path.Combine(hp.SolutionDir, "saved.dtd");
			hp.Invoke(512, FileDialog(saved));
			Hashtable back;
			using (FileStream fs = File.OpenRead(saved))
				back = (Hashtable)new BinaryFormatter().Deserialize(fs);
			// The ten points of thread 100, as MakeTrace built them.
			Assert.Equal(10, ((ArrayList)back[100]).Count);
			// Index 4 of thread 200 is the point at 1250, where that thread first enters Sum.
			ResultPoint first = (ResultPoint)((ArrayList)back[200])[4];
			Assert.Equal("Sum", first.lineDebugInfo.funcInfo.Name);
			Assert.EndsWith("worker.cpp", first.lineDebugInfo.funcInfo.fileInfo.Name);
		}

		[Fact]
		public void ShowResultTakesPooledRecordsAndPurgeClearsThem()
		{
			HostedPackage hp = HostedPackage.Load();
			DAProcess proc = hp.Control.Field<DAProcess>("daProcess");
			hp.Invoke(352);
			FuncDebugInfo func = new FuncDebugInfo { Name = "main", fileInfo = new FileDebugInfo { Name = Path.Combine(hp.SolutionDir, "main.cpp") } };
			proc.lineInfoMap["0_4096"] = new LineDebugInfo { lineNumber = 5, RVA = 4096, funcInfo = func };
			// The 21-byte record holds an int at 0, a long at 4, ints at 12 and 16 and a byte at
			// 20. The asserts confirm that offset 0 becomes the thread id and offset 4 the time.
			// BitConverter writes in machine byte order.
			byte[] record = new byte[21];
			BitConverter.GetBytes(77).CopyTo(record, 0);
			BitConverter.GetBytes(5000L).CopyTo(record, 4);
			BitConverter.GetBytes(0).CopyTo(record, 12);
			BitConverter.GetBytes(4096).CopyTo(record, 16);
			record[20] = 1;
			// The record goes into the control's private pool; command 384 then consumes it.
			hp.Control.Field<ArrayList>("theTraceDataPoolTrap").Add(record);
			hp.Invoke(384);
			Assert.Single(proc.threadList);
			Assert.Equal(77, Thread(hp, 0).threadId);
			Assert.Equal(ProcessedResultNodeType.FunctionNode, ((ProcessedResultNode)Thread(hp, 0).processedResults.childNodes[0]).nodeType);
			// Times count from the trace's start, and showing newer records leaves earlier ones as they are.
			ResultPoint first = (ResultPoint)Thread(hp, 0).resultList[0];
			Assert.Equal(5000 - proc.lTraceBaseTime, first.time);
			// Clone gives a separate array, so only the time at offset 4 differs from the first
			// record.
			byte[] later = (byte[])record.Clone();
			BitConverter.GetBytes(6000L).CopyTo(later, 4);
			hp.Control.Field<ArrayList>("theTraceDataPoolTrap").Add(later);
			// The second 384 appends one point and leaves the first point's time unchanged.
			hp.Invoke(384);
			Assert.Equal(2, Thread(hp, 0).resultList.Count);
			Assert.Equal(5000 - proc.lTraceBaseTime, first.time);

			// The confirmation box is answered with the default OK; after that, both thread
			// collections are empty.
			Dialogs purge = hp.Invoke(389);
			Assert.Equal(new[] { "Trace result will be deleted permanently." }, purge.Messages.ToArray());
			Assert.Empty(proc.threadList);
			Assert.Empty(proc.threadResult);
		}

		[Fact]
		public void ShowMessageAndHelpBringTheirPanelsToTheFront()
		{
			HostedPackage hp = HostedPackage.Load();
			DAProcess proc = hp.Control.Field<DAProcess>("daProcess");
			Ui.Run(() =>
			{
				// Both lines are added on the UI thread, like all other window work.
				proc.resultProcessor.AddWarningMessageLine("module ignored");
				proc.resultProcessor.AddErrorMessageLine("pipe failed");
			});
			TextBox msg = hp.Control.Field<TextBox>("txtMsgPanel");
			Panel doc = hp.Control.Field<Panel>("panelDoc");
			hp.Invoke(592);
			// In WinForms, child index 0 is the front of the z-order.
			Assert.Equal(0, doc.Parent.Controls.GetChildIndex(doc));
			hp.Invoke(400);
			Assert.Equal(0, msg.Parent.Controls.GetChildIndex(msg));
			// Each line gets its prefix and a CRLF, in the order it was added.
			Assert.Contains("Warning: module ignored\r\nError: pipe failed\r\n", msg.Text);
		}
	}
}
