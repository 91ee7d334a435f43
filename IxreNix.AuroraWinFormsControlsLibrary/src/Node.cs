using System.Windows.Forms;

namespace IxreNix.AuroraWinFormsControlsLibrary
{
    public enum NavigatorType
    {
        Flat,
        Hierarchical,
    }

    /// <summary>
    /// Ordered from interchange down to segment, then Error and Spacer.
    /// </summary>
    public enum NodeType
    {
        Interchange,
        FunctionalGroup,
        TransactionSet,
        Loop,
        Segment,
        Error,
        Spacer,
    }


}

namespace IxreNix.AuroraWinFormsControlsLibrary.Common
{
    /// <summary>
    /// Indexes in the navigator's image list, as the flat view uses them for loop nodes.
    /// </summary>
    public enum FileImageType
    {
        Folder_Inactive = 8,
        FolderOpen = 10,
    }
}
