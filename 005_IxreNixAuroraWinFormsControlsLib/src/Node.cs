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
