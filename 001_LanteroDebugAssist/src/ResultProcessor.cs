using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using EnvDTE;
using Microsoft.VisualStudio.Shell;
using Lantero.DebugAssist.User_Control;

namespace Lantero.DebugAssist
{
	/// <summary>
	/// Lays out, draws and hit-tests the trace result, and writes the message panel. Each thread
	/// is a band; each open node of the thread is a row in which its children are boxes as wide
	/// as their share of the row's time.
	/// </summary>
	public class ResultProcessor
	{
		private const int Margin = 10;
		private const int TitleHeight = 18;
		private const int RowHeight = 22;
		private const int RowGap = 30;
		private const int ThreadGap = 12;
		private const int MinNodeWidth = 6;
		private const int MinRowWidth = 400;

		private DAProcess daProcess;
		private DAContentCtrl contentCtrl;
		private DAHeaderCtrl headerCtrl;
		private TextBox msgPanel;
		private Image imgPlayButton;
		private Font nodeFont = new Font("Courier New", 8, FontStyle.Regular);
		private Font titleFont = new Font("Courier New", 9, FontStyle.Bold);

		public int hoveredThread = -1;
		public ProcessedResultNode hoveredNode = null;
		public ProcessedResultNode selectedNode = null;
		public bool sliderInDrag = false;
		public bool showPlayButton = false;
		public bool Playing = false;
		public bool relationChartVisible = false;
		public ProcessedResultNode chartStart = null;
		public ArrayList chartEnds = new ArrayList();

		public ResultProcessor(DAProcess proc, DAContentCtrl content, DAHeaderCtrl header, TextBox msg)
		{
			daProcess = proc;
			contentCtrl = content;
			headerCtrl = header;
			msgPanel = msg;
			ResUtil resUtil = new ResUtil();
			resUtil.InitResources();
			imgPlayButton = resUtil.GetImage("PlayButton");
		}

		#region Messages

		public void AddMessageLine(string line)
		{
			AppendMessage(line);
		}

		public void AddWarningMessageLine(string line)
		{
			AppendMessage("Warning: " + line);
		}

		public void AddErrorMessageLine(string line)
		{
			AppendMessage("Error: " + line);
		}

		/// <summary>
		/// Appends to the message buffer and shows it; the debugger's worker threads call this too,
		/// so the panel is updated on its own thread.
		/// </summary>
		private void AppendMessage(string line)
		{
			lock (this)
			{
				daProcess.msgBuffer += line + "\r\n";
			}
			if (msgPanel.IsHandleCreated && msgPanel.InvokeRequired)
				msgPanel.BeginInvoke(new MethodInvoker(UpdateMessagePanel));
			else
				UpdateMessagePanel();
		}

		private void UpdateMessagePanel()
		{
			if (daProcess.theControl != null)
				daProcess.theControl.UpdateMessagePanel();
			else
				msgPanel.Text = daProcess.msgBuffer;
		}

		#endregion

		#region Layout

		/// <summary>
		/// Resets hover, selection, slider, play and chart state and rebuilds each thread's chain
		/// of open nodes.
		/// </summary>
		public void Init()
		{
			hoveredThread = -1;
			hoveredNode = null;
			selectedNode = null;
			sliderInDrag = false;
			showPlayButton = false;
			Playing = false;
			relationChartVisible = false;
			chartStart = null;
			chartEnds.Clear();
			for (int i = 0; i < daProcess.threadList.Count; i++)
			{
				ThreadItem tItem = (ThreadItem)daProcess.threadList[i];
				FillOpenNodeList(ref tItem);
			}
		}

		/// <summary>
		/// The open rows of a thread: the head node, then each open node's opened child.
		/// </summary>
		public void FillOpenNodeList(ref ThreadItem tItem)
		{
			tItem.openNodeList.Clear();
			ProcessedResultNode node = tItem.processedResults;
			while (node != null)
			{
				tItem.openNodeList.Add(node);
				if (node.iOpenFunc < 0 || node.iOpenFunc >= node.childNodes.Count)
					break;
				ProcessedResultNode child = (ProcessedResultNode)node.childNodes[node.iOpenFunc];
				node = child.isNodeOpen ? child : null;
			}
		}

		/// <summary>
		/// Lays out every band, row, box and expand sign, and sets the panel's scroll size.
		/// </summary>
		public void SetDocSize()
		{
			int width = Math.Max(MinRowWidth, contentCtrl.ClientSize.Width - 2 * Margin);
			int right = Margin + width;
			int y = Margin;
			for (int i = 0; i < daProcess.threadList.Count; i++)
			{
				ThreadItem tItem = (ThreadItem)daProcess.threadList[i];
				int top = y;
				y += TitleHeight;
				tItem.openExpSignList.Clear();
				for (int r = 0; r < tItem.openNodeList.Count; r++)
				{
					ProcessedResultNode node = (ProcessedResultNode)tItem.openNodeList[r];
					int x = Margin;
					for (int k = 0; k < node.childNodes.Count; k++)
					{
						ProcessedResultNode child = (ProcessedResultNode)node.childNodes[k];
						// The last child has no next sibling to measure to: it takes the rest of the row.
						int share = k + 1 < node.childNodes.Count ? (int)(child.GetPercentage() * width) : Margin + width - x;
						int w = Math.Max(MinNodeWidth, share);
						child.Rect = new Rectangle(x, y, w, RowHeight);
						x += w;
					}
					node.expRect = new Rectangle(Margin, y, Math.Max(width, x - Margin), RowHeight);
					right = Math.Max(right, node.expRect.Right);
					if (r + 1 < tItem.openNodeList.Count)
					{
						ProcessedResultNode opened = (ProcessedResultNode)node.childNodes[node.iOpenFunc];
						ExpandSign sign = new ExpandSign();
						sign.BuddyNode = opened;
						sign.BuddyNodeIndex = node.iOpenFunc;
						sign.signState = 1;
						sign.Rect = new Rectangle(opened.Rect.X + opened.Rect.Width / 2 - 5, opened.Rect.Bottom + 2, 11, 11);
						tItem.openExpSignList.Add(sign);
					}
					y += RowHeight + RowGap;
				}
				tItem.threadRect = new Rectangle(Margin / 2, top, 0, y - top);
				y += ThreadGap;
			}
			foreach (ThreadItem tItem in daProcess.threadList)
				tItem.threadRect.Width = right;
			contentCtrl.AutoScrollMinSize = new Size(right + Margin, y);
		}

		public Point PageToWorld(Point p)
		{
			return new Point(p.X - contentCtrl.AutoScrollPosition.X, p.Y - contentCtrl.AutoScrollPosition.Y);
		}

		/// <summary>Scrolls so that the world point is inside the visible part of the panel.</summary>
		public void EnsureVisible(int x, int y)
		{
			int sx = -contentCtrl.AutoScrollPosition.X;
			int sy = -contentCtrl.AutoScrollPosition.Y;
			Size view = contentCtrl.ClientSize;
			if (x < sx) sx = Math.Max(0, x - Margin);
			else if (x > sx + view.Width) sx = x - view.Width + Margin;
			if (y < sy) sy = Math.Max(0, y - Margin);
			else if (y > sy + view.Height) sy = y - view.Height + Margin;
			contentCtrl.AutoScrollPosition = new Point(sx, sy);
		}

		#endregion

		#region Drawing

		private static Brush NodeBrush(ProcessedResultNodeType type)
		{
			switch (type)
			{
				case ProcessedResultNodeType.FunctionNode: return Brushes.SteelBlue;
				case ProcessedResultNodeType.LoopHeadNode: return Brushes.Goldenrod;
				case ProcessedResultNodeType.LoopNode: return Brushes.Orange;
				default: return Brushes.LightGreen;
			}
		}

		/// <summary>
		/// The function a function node calls: the node holds the calling line, and the function
		/// it calls runs its first child. Null when there is none.
		/// </summary>
		private static FuncDebugInfo CalledFunc(ProcessedResultNode node)
		{
			return node.childNodes.Count > 0 ? ((ProcessedResultNode)node.childNodes[0]).resultData.lineDebugInfo.funcInfo : null;
		}

		private static string NodeLabel(ProcessedResultNode node)
		{
			if (node.resultData == null || node.resultData.lineDebugInfo == null)
				return "";
			LineDebugInfo line = node.resultData.lineDebugInfo;
			// A function box is named after the function it runs.
			if (node.nodeType == ProcessedResultNodeType.FunctionNode)
			{
				FuncDebugInfo func = node.childNodes.Count > 0 ? CalledFunc(node) : line.funcInfo;
				return func != null ? func.Name : "";
			}
			if (node.nodeType == ProcessedResultNodeType.LoopHeadNode)
				return "Loop Ln" + line.lineNumber;
			return "Ln" + line.lineNumber;
		}

		/// <summary>Paints the scrolled view.</summary>
		public void Draw(Graphics g, Rectangle clip)
		{
			g.Clear(contentCtrl.BackColor);
			g.TranslateTransform(contentCtrl.AutoScrollPosition.X, contentCtrl.AutoScrollPosition.Y);
			for (int i = 0; i < daProcess.threadList.Count; i++)
			{
				ThreadItem tItem = (ThreadItem)daProcess.threadList[i];
				g.DrawRectangle(i == hoveredThread ? Pens.Gray : Pens.Gainsboro, tItem.threadRect);
				g.DrawString("Thread " + tItem.threadId, titleFont, Brushes.DimGray, tItem.threadRect.X + 2, tItem.threadRect.Y + 2);
				foreach (ProcessedResultNode node in tItem.openNodeList)
				{
					g.FillRectangle(Brushes.White, node.expRect);
					foreach (ProcessedResultNode child in node.childNodes)
					{
						g.FillRectangle(NodeBrush(child.nodeType), child.Rect);
						g.DrawRectangle(child == hoveredNode ? Pens.Red : Pens.Black, child.Rect);
						string label = NodeLabel(child);
						if (child.Rect.Width > 30 && label.Length > 0)
						{
							RectangleF textRect = new RectangleF(child.Rect.X + 2, child.Rect.Y + 4, child.Rect.Width - 4, child.Rect.Height - 4);
							g.DrawString(label, nodeFont, child.nodeType == ProcessedResultNodeType.FunctionNode ? Brushes.White : Brushes.Black, textRect);
						}
					}
					g.DrawRectangle(node == selectedNode ? Pens.Blue : Pens.DarkGray, node.expRect);
					if (node == selectedNode && node.sliderPos >= 0)
					{
						g.DrawLine(Pens.Red, node.sliderPos, node.expRect.Top - 3, node.sliderPos, node.expRect.Bottom);
						g.FillRectangle(Brushes.Red, GetSliderhandleRect());
						if (showPlayButton && imgPlayButton != null)
							g.DrawImage(imgPlayButton, GetPlayButtonRect());
					}
				}
				foreach (ExpandSign sign in tItem.openExpSignList)
					sign.Draw(g);
			}
			if (relationChartVisible && chartStart != null)
			{
				using (Pen pen = new Pen(Color.Red, 1))
				{
					pen.DashStyle = DashStyle.Dash;
					Point from = new Point(chartStart.Rect.X + chartStart.Rect.Width / 2, chartStart.Rect.Y + chartStart.Rect.Height / 2);
					foreach (ProcessedResultNode end in chartEnds)
						g.DrawLine(pen, from, new Point(end.Rect.X + end.Rect.Width / 2, end.Rect.Y + end.Rect.Height / 2));
				}
			}
			g.ResetTransform();
		}

		#endregion

		#region Hit tests

		/// <summary>
		/// The thread, open row and child box under a page point; -1 or null where there is none.
		/// </summary>
		public void GetNodeByLocation(Point pt, out int iThread, out ProcessedResultNode curNode, out int iNode)
		{
			HitTest(PageToWorld(pt), false, out iThread, out curNode, out iNode);
		}

		/// <summary>
		/// As GetNodeByLocation, but a row also answers in the gap below it and a box by its x
		/// range alone, so hovering between rows still shows the nearest node.
		/// </summary>
		public void GetNodeByLocationEx(Point pt, out int iThread, out ProcessedResultNode curNode, out int iNode)
		{
			HitTest(PageToWorld(pt), true, out iThread, out curNode, out iNode);
		}

		private void HitTest(Point w, bool loose, out int iThread, out ProcessedResultNode curNode, out int iNode)
		{
			iThread = -1;
			curNode = null;
			iNode = -1;
			for (int i = 0; i < daProcess.threadList.Count; i++)
			{
				ThreadItem tItem = (ThreadItem)daProcess.threadList[i];
				if (!tItem.threadRect.Contains(w))
					continue;
				iThread = i;
				foreach (ProcessedResultNode node in tItem.openNodeList)
				{
					Rectangle row = node.expRect;
					if (loose)
						row.Height += RowGap;
					if (!row.Contains(w))
						continue;
					curNode = node;
					iNode = ChildAtX(node, w.X, loose ? -1 : w.Y);
					return;
				}
				return;
			}
		}

		private static int ChildAtX(ProcessedResultNode node, int x, int y)
		{
			for (int k = 0; k < node.childNodes.Count; k++)
			{
				Rectangle r = ((ProcessedResultNode)node.childNodes[k]).Rect;
				if (x >= r.Left && x < r.Right && (y < 0 || (y >= r.Top && y < r.Bottom)))
					return k;
			}
			return -1;
		}

		/// <summary>The child box of the selected row at page x, while the slider is dragged.</summary>
		public void GetNodeByX(int x, out int iThread, out ProcessedResultNode curNode, out int iNode)
		{
			iThread = -1;
			curNode = null;
			iNode = -1;
			if (selectedNode == null)
				return;
			for (int i = 0; i < daProcess.threadList.Count; i++)
			{
				if (((ThreadItem)daProcess.threadList[i]).openNodeList.Contains(selectedNode))
				{
					iThread = i;
					curNode = selectedNode;
					iNode = ChildAtX(selectedNode, PageToWorld(new Point(x, 0)).X, -1);
					return;
				}
			}
		}

		#endregion

		#region Slider and play

		public Rectangle GetSliderhandleRect()
		{
			if (selectedNode == null || selectedNode.sliderPos < 0)
				return Rectangle.Empty;
			return new Rectangle(selectedNode.sliderPos - 4, selectedNode.expRect.Bottom, 9, 8);
		}

		public Rectangle GetPlayButtonRect()
		{
			Rectangle handle = GetSliderhandleRect();
			return new Rectangle(handle.X + handle.Width / 2 - 8, handle.Bottom + 2, 16, 16);
		}

		/// <summary>The selected row's next child right of the slider; null at the end.</summary>
		public ProcessedResultNode GetNextNodeToPlay()
		{
			if (selectedNode == null)
				return null;
			foreach (ProcessedResultNode child in selectedNode.childNodes)
			{
				if (child.Rect.Left > selectedNode.sliderPos)
					return child;
			}
			return null;
		}

		#endregion

		#region Source, hierarchy, threads and calls

		/// <summary>Opens the node's source file at its line in the editor.</summary>
		public void GotoDocLine(ProcessedResultNode node)
		{
			if (node == null || node.resultData == null || node.resultData.lineDebugInfo == null)
				return;
			LineDebugInfo line = node.resultData.lineDebugInfo;
			if (line.funcInfo == null || line.funcInfo.fileInfo == null)
				return;
			DTE dte = (DTE)Package.GetGlobalService(typeof(DTE));
			if (dte == null)
				return;
			try
			{
				EnvDTE.Window wnd = dte.ItemOperations.OpenFile(line.funcInfo.fileInfo.Name, EnvDTE.Constants.vsViewKindCode);
				TextSelection sel = (TextSelection)wnd.Document.Selection;
				sel.GotoLine((int)line.lineNumber, true);
			}
			catch (Exception)
			{
				// A file that cannot be opened leaves the editor as it is.
			}
		}

		/// <summary>The function names from the root down to node; "" for rows that are not functions.</summary>
		public void GetFuncNodeHierarchy(ProcessedResultNode node, ArrayList list)
		{
			for (ProcessedResultNode n = node; n != null; n = n.parentNode)
			{
				FuncDebugInfo func = n.nodeType == ProcessedResultNodeType.FunctionNode ? CalledFunc(n) : null;
				list.Insert(0, func != null ? func.Name : "");
			}
		}

		/// <summary>
		/// True when the other thread ran points inside node's time span (its time up to the time of
		/// the next node after it); the other thread's shown boxes in that span go into chartEnds.
		/// </summary>
		public bool CheckCoExistingThread(ThreadItem other, ProcessedResultNode node)
		{
			if (node == null || node.resultData == null || other.resultList == null)
				return false;
			long start = node.resultData.time;
			long end = long.MaxValue;
			for (ProcessedResultNode n = node; n.parentNode != null; n = n.parentNode)
			{
				if (n.Index + 1 < n.parentNode.childNodes.Count)
				{
					end = ((ProcessedResultNode)n.parentNode.childNodes[n.Index + 1]).resultData.time;
					break;
				}
			}
			bool found = false;
			foreach (ResultPoint rp in other.resultList)
			{
				if (rp.time >= start && rp.time < end)
				{
					found = true;
					break;
				}
			}
			if (found && other.openNodeList != null)
			{
				foreach (ProcessedResultNode row in other.openNodeList)
				{
					foreach (ProcessedResultNode child in row.childNodes)
					{
						if (child.resultData.time >= start && child.resultData.time < end)
							chartEnds.Add(child);
					}
				}
			}
			return found;
		}

		/// <summary>
		/// The functions called inside node's subtree, each once, grouped by source file in file
		/// name order.
		/// </summary>
		public string GetCallList(ProcessedResultNode node)
		{
			Hashtable files = new Hashtable();
			CollectCalls(node, files);
			ArrayList items = new ArrayList(files.Values);
			items.Sort();
			string text = "";
			foreach (CallListFileItem item in items)
			{
				text += item.filename + "\r\n";
				foreach (string func in item.funcList)
					text += "    " + func + "\r\n";
			}
			return text;
		}

		private void CollectCalls(ProcessedResultNode node, Hashtable files)
		{
			foreach (ProcessedResultNode child in node.childNodes)
			{
				FuncDebugInfo func = child.nodeType == ProcessedResultNodeType.FunctionNode ? CalledFunc(child) : null;
				if (func != null)
				{
					string file = func.fileInfo != null ? func.fileInfo.Name : "";
					CallListFileItem item = (CallListFileItem)files[file];
					if (item == null)
					{
						item = new CallListFileItem();
						item.filename = file;
						files.Add(file, item);
					}
					if (!item.funcHash.ContainsKey(func.Name))
					{
						item.funcHash.Add(func.Name, func);
						item.funcList.Add(func.Name);
					}
				}
				CollectCalls(child, files);
			}
		}

		#endregion
	}
}
