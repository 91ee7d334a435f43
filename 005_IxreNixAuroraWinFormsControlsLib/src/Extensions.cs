using System.Windows.Forms;

namespace IxreNix.AuroraWinFormsControlsLibrary
{
	public static class Extensions
	{
		/// <summary>
		/// A null Tag returns null; a Tag of another type throws InvalidCastException.
		/// </summary>
		public static NodeTagWrapper ToNodeTagWrapper(this TreeNode node)
		{
			return (NodeTagWrapper)node.Tag;
		}
	}
}
