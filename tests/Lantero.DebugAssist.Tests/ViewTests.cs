/*
 * Drives the result view of an opened trace with mouse events and checks what the view reports:
 * the header, the open-node lists, the editor position, the slider, playback and the context menu.
 * The constructor opens the trace with a hosted command, then reads the process and the content
 * panel out of the control by field name. Mouse events go straight to the panel's protected On*
 * handlers on the UI thread, at points given in content coordinates. The tests reach nodes by
 * their index, so they depend on the shape of the trace that is written.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Lantero.DebugAssist.User_Control;
using Xunit;

namespace Lantero.DebugAssist.Tests
{
	/// <summary>Exploring an opened trace with the mouse, as in the result view.</summary>
	public class ViewTests
	{
		private readonly HostedPackage hp = HostedPackage.Load();
		private readonly DAProcess proc;
		private readonly DAContentCtrl panel;

		public ViewTests()
		{
			// Runs command 528 with a file dialog that returns the path of a trace written into
			// the solution directory; the process and panel fields are read only after this call.
			hp.Invoke(528, ResultTests.FileDialog(ResultTests.WriteTrace(hp.SolutionDir)));
			proc = hp.Control.Field<DAProcess>("daProcess");
			panel = hp.Control.Field<DAContentCtrl>("panelContent");
		}

		/// <summary>
		/// Linear search that returns null when no thread has the id; callers use the result
		/// without a check, so the trace needs threads 100 and 200.
		/// </summary>
		private ThreadItem Thread(int id)
		{
			foreach (ThreadItem t in proc.threadList)
				if (t.threadId == id)
					return t;
			return null;
		}

		/// <summary>A mouse event on the result panel, at the middle of a node's box.</summary>
		private void Mouse(string what, MouseButtons button, Point world, int clicks = 1)
		{
			Ui.Run(() =>
			{
				// AutoScrollPosition is negative once the panel scrolls, so adding it turns
				// content coordinates into client coordinates: a node at y=500 on a panel scrolled
				// down by 200 gets y=300.
				Point p = new Point(world.X + panel.AutoScrollPosition.X, world.Y + panel.AutoScrollPosition.Y);
				// For "MouseMove" this finds Control.OnMouseMove, which is then invoked directly
				// so the handler runs without real input; the wheel delta is always 0.
				MethodInfo m = typeof(Control).GetMethod("On" + what, BindingFlags.Instance | BindingFlags.NonPublic);
				m.Invoke(panel, new object[] { new MouseEventArgs(button, clicks, p.X, p.Y, 0) });
			});
		}

		private static Point Middle(ProcessedResultNode node)
		{
			// Integer division truncates: a box at X=10 with width 31 gives 10 + 15 = 25.
			return new Point(node.Rect.X + node.Rect.Width / 2, node.Rect.Y + node.Rect.Height / 2);
		}

		[Fact]
		public void HoverFillsTheHeaderAndClicksOpenAndCloseRows()
		{
			ThreadItem t = Thread(100);
			// The first child of the thread's root is taken to be the node for main.
			ProcessedResultNode main = (ProcessedResultNode)t.processedResults.childNodes[0];
			Mouse("MouseMove", MouseButtons.None, Middle(main));
			HeaderData header = hp.Control.Field<HeaderData>("headerData");
			Assert.Equal("[Root Node]", header.funcName);
			Assert.Equal(5, header.lineNumber);
			Assert.Equal("main.cpp", header.fileInfo.Name);

			Mouse("MouseClick", MouseButtons.Left, Middle(main));
			Assert.Equal(2, t.openNodeList.Count);
			ProcessedResultNode call = (ProcessedResultNode)main.childNodes[1];
			Mouse("MouseMove", MouseButtons.None, Middle(call));
			Assert.Equal("main", header.funcName);
			Assert.Equal("Sum", header.callfunc);
			Mouse("MouseClick", MouseButtons.Left, Middle(call));
			Assert.Equal(3, t.openNodeList.Count);
			Assert.Equal(2, t.openExpSignList.Count);

			// The loop has no break, so if call has several loop heads, the last one is used.
			ProcessedResultNode loopHead = null;
			foreach (ProcessedResultNode n in call.childNodes)
				if (n.nodeType == ProcessedResultNodeType.LoopHeadNode)
					loopHead = n;
			Mouse("MouseClick", MouseButtons.Left, Middle(loopHead));
			ProcessedResultNode pass = (ProcessedResultNode)loopHead.childNodes[0];
			Mouse("MouseMove", MouseButtons.None, Middle(pass));
			Assert.Equal(1, header.LoopNum);
			Assert.Equal("[LOOP]", header.callfunc);

			// Closing call drops the count back to its value after main opened, and main's
			// iOpenFunc goes back to -1.
			Mouse("MouseClick", MouseButtons.Left, Middle(call));   // a second click closes it
			Assert.Equal(2, t.openNodeList.Count);
			Assert.Equal(-1, main.iOpenFunc);

			// Three calls deep, the parents are named after the functions they run.
			ProcessedResultNode main200 = (ProcessedResultNode)Thread(200).processedResults.childNodes[0];
			Mouse("MouseClick", MouseButtons.Left, Middle(main200));
			ProcessedResultNode runWorkers = (ProcessedResultNode)main200.childNodes[1];
			Mouse("MouseClick", MouseButtons.Left, Middle(runWorkers));
			ProcessedResultNode sum = (ProcessedResultNode)runWorkers.childNodes[1];
			Mouse("MouseClick", MouseButtons.Left, Middle(sum));
			Mouse("MouseMove", MouseButtons.None, Middle((ProcessedResultNode)sum.childNodes[0]));
			Assert.Equal("Sum", header.funcName);
			// Each ancestor is written as a newline, its name, then " -> ", from the outermost
			// ancestor inward.
			Assert.Equal("\nmain -> \nRunWorkers -> ", header.Parents);
		}

		[Fact]
		public void DoubleClickShowsTheSourceLineAndPlayStepsToTheEnd()
		{
			ThreadItem t = Thread(100);
			ProcessedResultNode main = (ProcessedResultNode)t.processedResults.childNodes[0];
			Mouse("MouseClick", MouseButtons.Left, Middle(main));
			ProcessedResultNode first = (ProcessedResultNode)main.childNodes[0];
			Mouse("MouseClick", MouseButtons.Left, Middle(first));
			// The click count of 2 is passed in the event args, along with the double-click
			// handler.
			Mouse("MouseDoubleClick", MouseButtons.Left, Middle(first), 2);
			Assert.EndsWith("main.cpp", hp.Host.EditorFile);
			Assert.Equal(5, hp.Host.EditorLine);

			// Dragging the slider's handle follows the nodes under it.
			ResultProcessor rp = proc.resultProcessor;
			Rectangle grip = rp.GetSliderhandleRect();
			Mouse("MouseDown", MouseButtons.Left, new Point(grip.X + 4, grip.Y + 4));
			Assert.True(rp.sliderInDrag);
			// Count - 2 picks the second-to-last child of main.
			ProcessedResultNode last = (ProcessedResultNode)main.childNodes[main.childNodes.Count - 2];
			Mouse("MouseMove", MouseButtons.Left, Middle(last));
			Assert.Equal(Middle(last).X, main.sliderPos);
			Assert.Equal(7, hp.Host.EditorLine);
			Mouse("MouseUp", MouseButtons.Left, Middle(last));
			Assert.False(rp.sliderInDrag);

			// Puts main's slider just inside the left edge of its first child, and selects main so
			// the handle rectangle is measured on it.
			main.sliderPos = first.Rect.Left + 1;
			rp.selectedNode = main;
			Rectangle handle = rp.GetSliderhandleRect();
			Mouse("MouseMove", MouseButtons.None, new Point(handle.X + 4, handle.Y + 4));
			Assert.True(rp.showPlayButton);
			Rectangle play = rp.GetPlayButtonRect();
			Mouse("MouseClick", MouseButtons.Left, new Point(play.X + 8, play.Y + 8));
			Assert.True(rp.Playing);
			MethodInfo tick = typeof(TraceControl).GetMethod("tmrPlay_Tick", BindingFlags.Instance | BindingFlags.NonPublic);
			int steps = 0;
			// The cap of 20 ends the test if playback never stops.
			while (rp.Playing && steps < 20)
			{
				Ui.Run(() => tick.Invoke(hp.Control, new object[] { null, EventArgs.Empty }));
				steps++;
			}
			Assert.False(rp.Playing);
			Assert.Equal(main.childNodes.Count, steps);         // one step a node after the first, then the end
			Assert.Equal(8, hp.Host.EditorLine);
		}

		[Fact]
		public void ThreadRelationAndFunctionCallsFromTheContextMenu()
		{
			ThreadItem t = Thread(100);
			ProcessedResultNode main = (ProcessedResultNode)t.processedResults.childNodes[0];
			Mouse("MouseClick", MouseButtons.Left, Middle(main));
			ProcessedResultNode call = (ProcessedResultNode)main.childNodes[1];
			Mouse("MouseDown", MouseButtons.Right, Middle(call));
			Dialogs d = null;
			Ui.Run(() =>
			{
				// Closes the menu that the right-click opened before clicking its item; Dialogs
				// gathers the message boxes shown inside the using block, and they are read after
				// it.
				hp.Control.Field<ContextMenuStrip>("ctMenuStripMain").Close();
				using (d = new Dialogs())
				{
					ToolStripMenuItem check = hp.Control.Field<ToolStripMenuItem>("checkThreadRelationToolStripMenuItem");
					Assert.True(check.Enabled);
					check.PerformClick();
				}
			});
			Assert.Equal(new[] { "In the scope of this trace, this execution point overlaps with 1 thread(s): 200" }, d.Messages.ToArray());
			Assert.True(proc.resultProcessor.relationChartVisible);
			Assert.NotEmpty(proc.resultProcessor.chartEnds);
			Mouse("MouseDown", MouseButtons.Right, Middle(call));
			Ui.Run(() =>
			{
				hp.Control.Field<ContextMenuStrip>("ctMenuStripMain").Close();
				hp.Control.Field<ToolStripMenuItem>("hideRelationChartToolStripMenuItem").PerformClick();
			});
			Assert.False(proc.resultProcessor.relationChartVisible);

			string calls = null;
			Ui.Run(() =>
			{
				hp.Control.Field<ToolStripMenuItem>("functionCallsToolStripMenuItem").PerformClick();
				// The function-call list opens as a form; break leaves the loop at once because
				// closing the form changes OpenForms while it is being enumerated.
				foreach (Form f in Application.OpenForms)
				{
					CustomUI.ShowFuncListFrm list = f as CustomUI.ShowFuncListFrm;
					if (list != null)
					{
						calls = list.strText;
						list.Close();
						break;
					}
				}
			});
			// Expected format: the file path, CRLF, then each function name indented by four
			// spaces and followed by CRLF.
			Assert.Equal(System.IO.Path.Combine(hp.SolutionDir, "worker.cpp") + "\r\n    Sum\r\n", calls);
		}
	}
}
