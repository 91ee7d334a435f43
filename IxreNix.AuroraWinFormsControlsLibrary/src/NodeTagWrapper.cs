using System.Collections.Generic;

namespace IxreNix.AuroraWinFormsControlsLibrary
{
    /// <summary>
    ///     This class extend the TreeNode.Tag functionality so that raw segment lines and line numbers 
    ///     can be included in the nodes.
    /// </summary>
    public class NodeTagWrapper
    {
        /// <summary>
        /// Tells readers of the tag whether NodeTag holds the Interchange, a segment key/value pair
        /// or a LoopStandard.
        /// </summary>
        public NodeType NodeType { get; set; }
        public object NodeTag { get; set; }
        public int LineNumber { get; set; }
        public string Line { get; set; }
        public List<string> Lines { get; set; }

        public override string ToString()
        {
            // Throws if Lines is null, which is the case for loop nodes since they never set
            // Lines. Line breaks at either end are trimmed so a copied block has none at the
            // edges.
            return string.Join("\r\n", Lines).Trim(new char[]{'\r', '\n'});
        }
    }
}
