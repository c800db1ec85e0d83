using System.Drawing;
using System.Windows.Forms;

namespace MultiStateTreeView
{
	public enum CheckState
	{
		Unchecked,
		Checked,
		Indeterminate
	}

	/// <summary>
	/// A tree whose nodes carry a three-state check box, drawn as the node image. A click on the
	/// box checks or unchecks the node; its children follow, and each parent shows Indeterminate
	/// while its children differ. AfterCheck is raised for every node whose state changed.
	/// </summary>
	public class MultiStateTreeView : TreeView
	{
		public MultiStateTreeView()
		{
			ImageList = new ImageList();
			ImageList.ImageSize = new Size(14, 14);
			ImageList.Images.Add(DrawBox(ButtonState.Normal));
			ImageList.Images.Add(DrawBox(ButtonState.Checked));
			ImageList.Images.Add(DrawBox(ButtonState.Checked | ButtonState.Inactive));
		}

		private static Bitmap DrawBox(ButtonState state)
		{
			Bitmap bmp = new Bitmap(14, 14);
			using (Graphics g = Graphics.FromImage(bmp))
			{
				g.Clear(Color.White);
				ControlPaint.DrawCheckBox(g, 0, 0, 13, 13, state | ButtonState.Flat);
			}
			return bmp;
		}

		/// <summary>
		/// A node without an image of its own is drawn with the tree's image, and GetChecked reads it
		/// as Unchecked, so the tree's image is always the unchecked box, whatever the designer set.
		/// </summary>
		protected override void OnHandleCreated(System.EventArgs e)
		{
			ImageIndex = (int)CheckState.Unchecked;
			SelectedImageIndex = (int)CheckState.Unchecked;
			base.OnHandleCreated(e);
		}

		public void SetChecked(TreeNode node, CheckState state)
		{
			node.ImageIndex = (int)state;
			node.SelectedImageIndex = (int)state;
		}

		public CheckState GetChecked(TreeNode node)
		{
			return node.ImageIndex < 0 ? CheckState.Unchecked : (CheckState)node.ImageIndex;
		}

		/// <summary>
		/// Toggles the node as a click on its box does: Checked becomes Unchecked, any other state
		/// becomes Checked.
		/// </summary>
		public void ToggleChecked(TreeNode node)
		{
			CheckState state = GetChecked(node) == CheckState.Checked ? CheckState.Unchecked : CheckState.Checked;
			SetSubtree(node, state);
			for (TreeNode parent = node.Parent; parent != null; parent = parent.Parent)
				Change(parent, StateOfChildren(parent));
		}

		private void SetSubtree(TreeNode node, CheckState state)
		{
			Change(node, state);
			foreach (TreeNode child in node.Nodes)
				SetSubtree(child, state);
		}

		private CheckState StateOfChildren(TreeNode parent)
		{
			CheckState first = CheckState.Unchecked;
			for (int i = 0; i < parent.Nodes.Count; i++)
			{
				CheckState s = GetChecked(parent.Nodes[i]);
				if (i == 0)
					first = s;
				else if (s != first)
					return CheckState.Indeterminate;
			}
			return first;
		}

		private void Change(TreeNode node, CheckState state)
		{
			if (GetChecked(node) == state)
				return;
			SetChecked(node, state);
			OnAfterCheck(new TreeViewEventArgs(node, TreeViewAction.ByMouse));
		}

		protected override void OnNodeMouseClick(TreeNodeMouseClickEventArgs e)
		{
			// The box is the node image, left of the label.
			if (e.Button == MouseButtons.Left && e.X < e.Node.Bounds.Left && e.X >= e.Node.Bounds.Left - ImageList.ImageSize.Width - 4)
				ToggleChecked(e.Node);
			base.OnNodeMouseClick(e);
		}
	}
}
