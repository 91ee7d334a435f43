/*
 * Shows a validator's parsed file structure as a WinForms tree, in a flat or a hierarchical
 * layout, and ties tree selection to an information panel and to line-number events. Assigning
 * validator rebuilds the tree through UpdateTreeView, which picks a node generator by
 * NavigationStyle, expands the result to that style's collapse level and sizes the track bar to
 * the tree's depth. Moving the track bar re-applies expand and collapse to the same tree.
 * Selection goes out through OnNodeChange, OnNodeChangeGetLineNumber and InformationPanel, while
 * GoToNodeAtLine goes the other way, from a line number to a node. Layout keeps the designer
 * bounds of the tree, track bar and toggle button, and lets the tree fill the control when both of
 * the other two are hidden.
 */
using DaldeLio;
using IxreNix.AuroraWinFormsControlsLibrary.InformationPanelControl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
namespace IxreNix.AuroraWinFormsControlsLibrary
{
    public partial class FileNavigatorTreeView : UserControl
    {
        /// <summary>
        /// Receives the current validator in UpdateTreeView, but only when both this panel and a
        /// validator with a built tree are present.
        /// </summary>
        private IxreNix.AuroraWinFormsControlsLibrary.InformationPanelControl.ErrorsDataGridViewPanel _errorsDataGridViewPanel ;
        private global::DaldeLio.Validator _validator;
        /// <summary>
        /// Expand depths used when a tree is built: 3 levels for the flat style, 5 for the
        /// hierarchical one.
        /// </summary>
        private int _flatCollapseLevel = 3;
        private int _hierarchicalCollapseLevel = 5;
        /// <summary>
        /// Read only once, in InitializeLayout; after that the visibility properties read and write
        /// the child controls directly.
        /// </summary>
        private bool _showCollapseLevelTrackBar = true;
        private bool _showNavigationStyleToggle = true;
        /// <summary>
        /// Designer bounds, captured once before any layout change, so the tree can go back to its
        /// designer size after it has been stretched to fill the client area.
        /// </summary>
        private Dictionary<Control, System.Drawing.Rectangle> originalControlBounds = new Dictionary<Control, System.Drawing.Rectangle>();

        private const int WM_HSCROLL = 276; // Horizontal scroll
        private const int SB_LEFT = 0; // Scroll to very left
        [DllImport("user32.dll")]
        private static extern int SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        /// <summary>
        /// Every assignment rebuilds the tree at once; assigning null leaves only the placeholder
        /// node.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public Validator validator { get {  return  _validator; } set { this._validator = value; UpdateTreeView(); } }
        [System.ComponentModel.Browsable(false)]
        public IxreNix.AuroraWinFormsControlsLibrary.InformationPanelControl.InformationPanel InformationPanel { get; set; }

        [System.ComponentModel.Category("Navigator Properties")]
        [System.ComponentModel.DisplayName("Navigation Style")]
        [System.ComponentModel.Description("Defines the navigation style to be used within the control, such as linear or loop-based.")]
        public NavigatorType NavigationStyle { get; set; } = NavigatorType.Flat;

        [System.ComponentModel.Category("Navigator Properties")]
        [System.ComponentModel.DisplayName("Flat Collapse Level")]
        [System.ComponentModel.Description("Specifies the collapse level when NavigatorType is set to Flat.")]
        public int FlatCollapseLevel
        {
            get { return _flatCollapseLevel; }
            set
            {
                // Setting this does not rebuild anything; the new level is used by the next
                // UpdateTreeView.
                _flatCollapseLevel = value;
            }
        }
        [System.ComponentModel.Category("Navigator Properties")]
        [System.ComponentModel.DisplayName("Hierarchical Collapse Level")]
        [System.ComponentModel.Description("Specifies the collapse level when NavigatorType is set to Hierarchical.")]
        public int HierarchicalCollapseLevel
        {
            get { return _hierarchicalCollapseLevel; }
            set
            {
                _hierarchicalCollapseLevel = value;
            }
        }

        [System.ComponentModel.Category("Navigator Properties")]
        [System.ComponentModel.DisplayName("Show Collapse Level TrackBar")]
        [System.ComponentModel.Description("Determines whether the track bar for adjusting the collapse level is visible.")]
        public bool ShowCollapseLevelTrackBar
        {
            // A WinForms control reports Visible as false while its parent is not shown, so this
            // can read false even after true was set.
            get => trackBar1.Visible;
            set
            {
                trackBar1.Visible = value;
                UpdateLayout();
            }
        }

        [System.ComponentModel.Category("Navigator Properties")]
        [System.ComponentModel.DisplayName("Show Navigation Style Toggle")]
        [System.ComponentModel.Description("Determines whether the navigation style/type toggle is visible.")]
        public bool ShowNavigationStyleToggle
        {
            get => toggleNavigationBtn.Visible;
            set
            {
                toggleNavigationBtn.Visible = value;
                UpdateLayout();
            }
        }

        [System.ComponentModel.Category("Navigator Properties")]
        [System.ComponentModel.DisplayName("Show Navigation Style Toggle")]
        [System.ComponentModel.Description("Determines whether the navigation style/type toggle is visible.")]
        public IxreNix.AuroraWinFormsControlsLibrary.InformationPanelControl.ErrorsDataGridViewPanel ErrorsDataGridViewPanel
        {
            get => _errorsDataGridViewPanel;
            set
            {
                // The validator is passed to the new panel only on the next UpdateTreeView.
                _errorsDataGridViewPanel = value;
                UpdateLayout();
            }
        }



        [System.ComponentModel.Category("Navigator Properties")]
        [System.ComponentModel.DisplayName("Display Loops")]
        [System.ComponentModel.Description("Indicates whether looped paths should be displayed in the navigation view.")]
        public bool DisplayLoops { get; set; } = true;

        [System.ComponentModel.Category("Navigator Properties")]
        [System.ComponentModel.DisplayName("Display Segments")]
        [System.ComponentModel.Description("Specifies if path segments should be visible within the navigator.")]
        public bool DisplaySegments { get; set; } = true;

        [System.ComponentModel.Category("Navigator Properties")]
        [System.ComponentModel.DisplayName("Display Validation Errors")]
        [System.ComponentModel.Description("Determines if validation errors are shown to highlight issues within the navigation paths.")]
        public bool DisplayValidationErrors { get; set; } = true;

        [System.ComponentModel.Category("Navigator Properties")]
        [System.ComponentModel.DisplayName("Display Spacers")]
        [System.ComponentModel.Description("Determines if spacer nodes are shown to visually separate sections in the navigation tree.")]
        public bool DisplaySpacers { get; set; } = true;


        public FileNavigatorTreeView()
        {
         
            InitializeComponent();
            // Spacer nodes cannot be selected: the selection is cancelled before it happens, so
            // AfterSelect never sees them. Nodes with no Tag stay selectable.
            this.MainTreeView.BeforeSelect += (s, e) =>
            {
                var tagWrapper = ((NodeTagWrapper)e.Node.Tag);
                if (tagWrapper == null)
                    return;
                if(tagWrapper.NodeType == NodeType.Spacer)
                    e.Cancel = true;

            };

            // Adds a 16x16 transparent image under the key "Transparent" after the images loaded
            // by the designer.
            CreateTransparentImg();

            this.MainTreeView.AutoSize = true;
            // Left empty; the right-click menu is built fresh for each click in ShowContextMenu.
            this.MainTreeView.ContextMenuStrip = new ContextMenuStrip();
            this.MainTreeView.NodeMouseClick += MainTreeView_NodeMouseClick;

            // Runs after InitializeComponent, so the bounds it records are the designer's.
            InitializeLayout();
        }
        private void InitializeLayout()
        {
            // Only the first call records bounds; later calls must not replace them with the
            // stretched ones.
            if (originalControlBounds.Count == 0)
            {
                originalControlBounds[trackBar1] = trackBar1.Bounds;
                originalControlBounds[toggleNavigationBtn] = toggleNavigationBtn.Bounds;
                originalControlBounds[MainTreeView] = MainTreeView.Bounds;
            }
            trackBar1.Visible = _showCollapseLevelTrackBar;
            toggleNavigationBtn.Visible = _showNavigationStyleToggle;
            UpdateLayout();
        }

        private void UpdateLayout()
        {
            if (originalControlBounds.Count == 0)
            {
                originalControlBounds[trackBar1] = trackBar1.Bounds;
                originalControlBounds[toggleNavigationBtn] = toggleNavigationBtn.Bounds;
                originalControlBounds[MainTreeView] = MainTreeView.Bounds;
            }

            var showTrackBar = trackBar1.Visible;
            var showToggleBtn = toggleNavigationBtn.Visible;

            // With both controls hidden, the tree takes the whole client area. Otherwise it goes
            // back to its designer size (282x552), which leaves a strip at the bottom for the
            // controls, even when only one of them is shown.
            if (!showTrackBar && !showToggleBtn)
            {
                MainTreeView.Bounds = this.ClientRectangle;
            }
            else
            {
                MainTreeView.Bounds = originalControlBounds[MainTreeView];

                if (showTrackBar)
                {
                    trackBar1.Bounds = originalControlBounds[trackBar1];
                }
                else
                {
                    trackBar1.Visible = false;
                }

                if (showToggleBtn)
                {
                    toggleNavigationBtn.Bounds = originalControlBounds[toggleNavigationBtn];
                }
                else
                {
                    toggleNavigationBtn.Visible = false;
                }
            }
        }


        private void CreateTransparentImg()
        {
            var transparentImage = new System.Drawing.Bitmap(16, 16);

            transparentImage.MakeTransparent();

            this.imageList1.Images.Add("Transparent", transparentImage);
        }

        public void UpdateTreeView()
        {
            // TreeView structure (i.e. a TreeNode hierarchy)
            MainTreeView.Nodes.Clear();
            // The placeholder node has no Tag, so selecting it raises no events. It also has no
            // children, so GoToNodeAtLine finds nothing under it.
            if (this.validator == null || this.validator.FileLoopTreeRoot == null)
            {
                MainTreeView.Nodes.Add("Constructing file's navigator component..");
                return;
            }

            if (this.validator != null && this._errorsDataGridViewPanel != null)
                _errorsDataGridViewPanel.validator = this.validator;


            TreeNode topNode;

            int collapseLevel = 0;
            if (this.NavigationStyle == NavigatorType.Flat)
            {
                // Only the flat generator receives DisplaySpacers, so that option has no effect on
                // the hierarchical view.
                topNode = FlatFileStructureNodeGenerator.GenerateTreeView(validator, DisplayLoops, DisplaySegments, DisplayValidationErrors, DisplaySpacers);
                collapseLevel = FlatCollapseLevel;

            }
            else
            {
                topNode = HierarchicalFileStructureNodeGenerator.GenerateTreeView(validator, DisplayLoops, DisplaySegments, DisplayValidationErrors);
                collapseLevel = HierarchicalCollapseLevel;
            }

            // The tree is expanded with the unclamped level. A level deeper than the tree expands
            // every node, so clamping it afterwards for the track bar does not change what is
            // shown.
            ApplyExpandCollapseLevel(topNode, collapseLevel);
            MainTreeView.Nodes.Add(topNode);

            // Depth counts levels, with a lone root as 1. For root → loop → segment the depth is 3
            // and the track bar runs 0..2; level 2 expands the root and the loop and leaves the
            // segment collapsed.
            var maxDepth = GetMaxDepth(topNode);

            trackBar1.Minimum = 0;
            trackBar1.Maximum = maxDepth - 1;

            if (collapseLevel >= maxDepth)
            {
                collapseLevel = maxDepth - 1;
            }

            // A negative level leaves the track bar value as it was.
            if (collapseLevel < 0)
            {
                collapseLevel = 0;
            }
            else
            {
                // If the value is still outside the track bar's range, the fallback is 0.
                try
                {
                    trackBar1.Value = collapseLevel;
                }
                catch (Exception)
                {
                    trackBar1.Value = 0;
                }
            }
        }

        /// <summary>
        /// Counts the node's own level plus its deepest child chain. A null node gives 0 and a leaf
        /// gives 1.
        /// </summary>
        private int GetMaxDepth(TreeNode node)
        {
            if (node == null)
                return 0;

            int maxDepth = 0;
            foreach (TreeNode child in node.Nodes)
            {
                maxDepth = Math.Max(maxDepth, GetMaxDepth(child));
            }
            return maxDepth + 1;
        }


        /// <summary>
        /// Level n expands n levels starting at this node, and the node where the count reaches 0
        /// is collapsed. For example, level 1 expands the root and collapses each of its children.
        /// Below a collapsed node nothing is visited.
        /// </summary>
        private void ApplyExpandCollapseLevel(TreeNode node, int level)
        {
            if (level > 0)
            {
                node.Expand();
                foreach (TreeNode child in node.Nodes)
                {
                    ApplyExpandCollapseLevel(child, level - 1);
                }
            }
            else
            {
                node.Collapse();
            }
        }

        private void MainTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Only tagged nodes go further, which excludes the placeholder node.
            if (e == null || e.Node?.Tag == null)
                return;
            var tagWrapper = ((NodeTagWrapper)(e.Node.Tag));
            // Both events fire for every tagged node, in this order, before the panel is
            // refreshed.
            OnNodeChange?.Invoke(e.Node);
            OnNodeChangeGetLineNumber?.Invoke(tagWrapper.LineNumber);
            if (this.InformationPanel != null)
            {
                switch (tagWrapper.NodeTag)
                {
                    case LoopStandard loop:
                        this.InformationPanel.RefreshDisplay(loop, null);
                        break;

                    // For a segment, the panel gets the segment's standard and the loop that owns
                    // it. Tags of any other kind update no panel.
                    case KeyValuePair<SegmentStandard, Segment> segmentPair:
                        this.InformationPanel.RefreshDisplay(segmentPair.Key?.ParentLoop, segmentPair.Key);
                        break;
                }
            }
        }
        public void GoToNodeAtLine(int lineNumber)
        {
            // Lines count from 1. The search starts below the first root node, so the root itself
            // is never matched.
            if (lineNumber < 1 || MainTreeView.Nodes.Count == 0) return;

            TreeNode foundNode = FindNodeByTag(MainTreeView.Nodes[0], lineNumber);
            if (foundNode != null)
            {
                // Focus first so the tree shows the selection as active, then select the node and
                // bring it into view.
                MainTreeView.Focus();
                MainTreeView.SelectedNode = foundNode;
                TreeViewHelper.GoToNode(MainTreeView, foundNode);
            }
        }



        private TreeNode FindNodeByTag(TreeNode treeNode, int lineNumber)
        {
            var segmentAndLoopNodes = treeNode.Nodes.Cast<TreeNode>().
                             Where(n => (n.Tag as NodeTagWrapper).NodeType == NodeType.Segment || (n.Tag as NodeTagWrapper).NodeType == NodeType.Loop);

            foreach (TreeNode node in segmentAndLoopNodes)
            {
                NodeTagWrapper tag = (NodeTagWrapper)node.Tag;
                if (tag.LineNumber == lineNumber)
                    if (tag.NodeType != NodeType.Loop)
                        return node; // Found the matching node

                // Recursively search in child nodes
                if (node.Nodes.Count > 0)
                {
                    var found = FindNodeByTag(node, lineNumber);
                    if (found != null) return found;
                }
            }
            return null; // Tag not found in this subtree
        }


        /// <summary>
        /// Raised with the selected node's line number.
        /// </summary>
        public event Action<int> OnNodeChangeGetLineNumber;
        public event Action<TreeNode> OnNodeChange;

        public void ToggleNavigation()
        {
            // Flips between the two styles and rebuilds, so the tree then uses the other style's
            // collapse level.
            this.NavigationStyle = NavigationStyle == NavigatorType.Flat ?  NavigatorType.Hierarchical : NavigatorType.Flat;
            UpdateTreeView();
        }

        private void toggleNavigationBtn_Click(object sender, EventArgs e)
        {
            ToggleNavigation();
        }

        /// <summary>
        /// Raised only when the user moves the slider, not when UpdateTreeView sets Value, so a
        /// rebuild does not run this handler again.
        /// </summary>
        private void trackBar1_Scroll(object sender, EventArgs e)
        {
            if (MainTreeView.Nodes.Count > 0)
            {
                TreeNode topNode = MainTreeView.Nodes[0];
                // Applies the level to the whole current tree, from its first root down.
                ApplyExpandCollapseLevel(topNode, trackBar1.Value);
            }
        }

        public void ToggleNavigationBtnVisibility()
        {
            // Flips visibility, then re-lays out so the tree can take or give back the freed
            // space.
            toggleNavigationBtn.Visible = !toggleNavigationBtn.Visible;
            UpdateLayout();
        }

        public void ToggleTrackBarVisibility()
        {
            // Same as the toggle-button case, but for the track bar.
            trackBar1.Visible = !trackBar1.Visible;
            UpdateLayout();
        }

        private void MainTreeView_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // Setting SelectedNode raises the normal selection events, so listeners and the
                // panel follow the node that was right-clicked.
                MainTreeView.SelectedNode = e.Node;
                ShowContextMenu(e.Node, e.Location);
            }
        }

        private void ShowContextMenu(TreeNode node, System.Drawing.Point location)
        {
            // Each of the three handlers below captures this wrapper, so they act on the node that
            // was clicked even if the selection changes before the menu item is chosen.
            var nodeWrapper = node.ToNodeTagWrapper();
            // A new strip per click, so the items never pile up from earlier clicks.
            ContextMenuStrip contextMenu = new ContextMenuStrip();
            contextMenu.Items.Clear();

            contextMenu.Items.Add("Get Line Number", null, (s, ev) =>
            {
                MessageBox.Show($"Location is at line: {nodeWrapper.LineNumber}", "Node Location", MessageBoxButtons.OK, MessageBoxIcon.Information);
            });

            contextMenu.Items.Add(new ToolStripSeparator());

            contextMenu.Items.Add("Copy to Clipboard", null, (s, ev) =>
            {
                Clipboard.SetText(nodeWrapper.Line);
            });

            contextMenu.Items.Add("Write to File", null, (s, ev) =>
            {
                SaveToFile(nodeWrapper.Line);
            });

            // Shown at the click position, in the tree's coordinates.
            contextMenu.Show(MainTreeView, location);
        }

        private void SaveToFile(string text)
        {
            // Nothing is written if the dialog is cancelled. An existing file is overwritten.
            using (SaveFileDialog saveFileDialog = new SaveFileDialog())
            {
                saveFileDialog.Filter = "Text Files (*.txt)|*.txt|All Files (*.*)|*.*";
                saveFileDialog.Title = "Save Node Details";
                if (saveFileDialog.ShowDialog() == DialogResult.OK)
                {
                    System.IO.File.WriteAllText(saveFileDialog.FileName, text);
                }
            }
        }

    }

}
