using System;
using System.Collections.Generic;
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

		/// <summary>
		/// Yields items up to and including the first one for which stop is true; when none is,
		/// yields them all.
		/// </summary>
		public static IEnumerable<T> TakeWhileIncluding<T>(this IEnumerable<T> source, Func<T, bool> stop)
		{
			foreach (var item in source)
			{
				yield return item;
				if (stop(item))
					yield break;
			}
		}
	}
}
