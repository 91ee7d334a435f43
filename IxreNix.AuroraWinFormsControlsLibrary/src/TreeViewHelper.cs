using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace IxreNix.AuroraWinFormsControlsLibrary
{
	public static class TreeViewHelper
	{
		private const int WM_HSCROLL = 0x0114;
		private const int WM_VSCROLL = 0x0115;
		private const int SB_THUMBPOSITION = 4;
		private const int SB_LEFT = 0;
		private const int SB_TOP = 6;

		[DllImport("user32.dll", EntryPoint = "SendMessage")]
		private static extern int SendMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

		/// <summary>
		/// Scrolls the treeview so the passed-in node is visible.
		/// The node's parents are expanded, the node is selected,
		/// and the tree is scrolled vertically and left-aligned.
		/// </summary>
		public static void GoToNode(TreeView treeView, TreeNode node)
		{
			if (treeView == null || node == null)
				return;

			// Expand first, because NextVisibleNode skips the children of collapsed nodes, so the
			// offset count depends on it.
			ExpandParents(node);
			ScrollToNodeVertically(treeView, node);
			ResetHorizontalScroll(treeView);
		}

		private static void ExpandParents(TreeNode node)
		{
			for (TreeNode parent = node.Parent; parent != null; parent = parent.Parent)
			{
				parent.Expand();
			}
		}

		private static void ScrollToNodeVertically(TreeView treeView, TreeNode node)
		{
			treeView.SelectedNode = node;

			// The thumb position is absolute, so the rows are counted from the tree's first node,
			// not from TopNode, which selecting the node can already have scrolled.
			int offset = CalculateVerticalOffset(treeView.Nodes[0], node);
			if (offset != 0)
			{
				// The high word carries the position and the low word carries the scroll code. For
				// example, an offset of 3 gives 0x00030004.
				SendMessage(treeView.Handle, WM_VSCROLL, SB_THUMBPOSITION + (offset << 16), 0);
			}
		}

		private static int CalculateVerticalOffset(TreeNode firstVisible, TreeNode target)
		{
			int offset = 0;
			for (TreeNode node = firstVisible; node != null && node != target; node = node.NextVisibleNode)
			{
				offset++;
			}
			return offset;
		}

		private static void ResetHorizontalScroll(TreeView treeView)
		{
			// This step comes last, so the tree ends at the left edge after the vertical scroll.
			SendMessage(treeView.Handle, WM_HSCROLL, SB_LEFT, 0);
		}
	}
}
