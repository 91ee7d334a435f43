/*
 * Drives FileNavigatorTreeView in a real window against validated 837, 834 and 270 interchanges
 * and reads the resulting tree back through its inner TreeView. The tree is read right after the
 * validator is assigned, with no other call between, and options that shape the tree are set
 * before that assignment or before the window is shown. The tests cover both layouts, node labels,
 * where validation errors hang, repeated loops, toggling and display options, the bottom controls'
 * layout, moving to a line with its events and linked panels, and the spacer helper.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using IxreNix.AuroraWinFormsControlsLibrary;
using IxreNix.AuroraWinFormsControlsLibrary.InformationPanelControl;
using Xunit;

namespace WinFormsTests
{
    /// <summary>
    /// xUnit creates one FaultyClaims for the whole class, so every test here reads the same
    /// validated interchange and must not change it.
    /// </summary>
    public class NavigatorTests : IClassFixture<FaultyClaims>
    {
        private readonly FaultyClaims claims;

        public NavigatorTests(FaultyClaims claims) => this.claims = claims;

        private static FileNavigatorTreeView Navigator(NavigatorType style) =>
            new FileNavigatorTreeView { NavigationStyle = style, Dock = DockStyle.Fill };

        private static TreeView TreeOf(Control navigator) => (TreeView)navigator.Controls.Find("MainTreeView", true)[0];

        /// <summary>
        /// Single asserts the tree has exactly one top-level node, the file node.
        /// </summary>
        private static TreeNode Root(Control navigator) => TreeOf(navigator).Nodes.Cast<TreeNode>().Single();

        /// <summary>
        /// Pre-order walk: each node is yielded before all of its descendants, so tests can search
        /// the whole tree whatever its depth.
        /// </summary>
        private static IEnumerable<TreeNode> All(TreeNodeCollection nodes) =>
            nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(All(n.Nodes)));

        private static List<string> Texts(TreeNodeCollection nodes) => nodes.Cast<TreeNode>().Select(n => n.Text).ToList();

        [Fact]
        public void Flat_ListsTheEnvelopeUnderTheRootAndNestsLoopsSegmentsAndErrors()
        {
            var navigator = Navigator(NavigatorType.Flat);
            using (Host.Show(navigator))
            {
                navigator.validator = claims.Validator;

                var root = Root(navigator);
                var top = Texts(root.Nodes);
                Assert.StartsWith("built.edi", root.Text);
                // In flat style the envelope headers are the root's first three children and the
                // trailers its last three, each with its control number in parentheses.
                Assert.Equal(new[] { "[ISA] Interchange (000000001)", "[GS] Functional Group (1)", "[ST] 837 Transaction Set (0001)" }, top.Take(3));
                Assert.Equal(new[] { "[SE] Transaction Set Trailer (0001)", "[GE] Functional Group Trailer (1)", "[IEA] Interchange Control Trailer (000000001)" },
                    top.Skip(top.Count - 3));
                // Single also proves the second claim appears only once; its parents show the
                // nesting 2000B, then 2300, then the segment.
                var claim = All(root.Nodes).Single(n => n.Text == "[CLM] Claim 2, ID = CLM002");
                Assert.Equal("[Loop: 2300] Claim Information", claim.Parent.Text);
                Assert.StartsWith("[Loop: 2000B]", claim.Parent.Parent.Text);
                // The claim node's only child is the fixture's unbalanced-total error, identified
                // by image index and message text.
                var error = claim.Nodes.Cast<TreeNode>().Single();
                Assert.Equal(29, error.ImageIndex);
                Assert.Contains("does not balance", error.Text);
            }
        }

        [Fact]
        public void Hierarchical_NestsTheEnvelopeAndShowsTheErrorOfALoopsFirstSegment()
        {
            var navigator = Navigator(NavigatorType.Hierarchical);
            using (Host.Show(navigator))
            {
                navigator.validator = claims.Validator;

                var isa = Root(navigator).Nodes[0];
                // In hierarchical style the envelope nests: ISA holds GS and the IEA trailer, GS
                // holds ST and the GE trailer, and trailers are labelled name first with the id in
                // parentheses.
                Assert.Equal(new[] { "[GS] Functional Group (1)", "Interchange Control Trailer (IEA)" }, Texts(isa.Nodes));
                var gs = isa.Nodes[0];
                Assert.Equal(new[] { "[ST] 837 Transaction Set (0001)", "Functional Group Trailer (GE)" }, Texts(gs.Nodes));
                var claim = All(gs.Nodes[0].Nodes).Single(n => n.Text == "[CLM] Claim 2, ID = CLM002");
                Assert.Equal("[Loop: 2300] Claim Information", claim.Parent.Text);
                // CLM is the first segment of loop 2300, and its error is still the segment node's
                // only child.
                Assert.Contains("does not balance", claim.Nodes.Cast<TreeNode>().Single().Text);
            }
        }

        [Fact]
        public void Flat_LabelsAnEnrollmentBySetId()
        {
            // This test validates its own enrollment interchange instead of using the class
            // fixture.
            var validator = DaldeLio.Validator.GetValidator(UnitTests.GuideSamples.Enrollment834.Build());
            validator.ValidateInterchange();
            var navigator = Navigator(NavigatorType.Flat);
            using (Host.Show(navigator))
            {
                navigator.validator = validator;

                // Index 2 is the ST node, after ISA and GS; enrollments are labelled by their
                // ordinal.
                Assert.Equal("[ST] 834 Transaction Set (0001)", Root(navigator).Nodes[2].Text);
                Assert.Contains(All(Root(navigator).Nodes), n => n.Text == "[INS] Enrollment 1");
            }
        }

        /// <summary>
        /// Copies the sample's segment list, inserts the extra segments before the last one, the SE
        /// trailer, and rewrites SE01 to the new total. For example, a ten-segment set with two
        /// appended gives twelve, so SE01 becomes "12". The sample's set must end with SE for this
        /// to hold.
        /// </summary>
        private static DaldeLio.Validator Validated(UnitTests.GuideSample sample, params string[][] appended)
        {
            var set = sample.Set.ToList();
            set.InsertRange(set.Count - 1, appended);
            set[set.Count - 1][1] = set.Count.ToString();
            var validator = DaldeLio.Validator.GetValidator(UnitTests.EdiBuilder.Build(sample.Gs01, sample.Gs08, set.ToArray()));
            validator.ValidateInterchange();
            return validator;
        }

        [Theory]
        [InlineData(NavigatorType.Flat)]
        [InlineData(NavigatorType.Hierarchical)]
        public void BothViews_ShowEachRepetitionOfALoopInItsOwnNode(NavigatorType style)
        {
            // Appending a second LX and SV1 pair makes loop 2400 occur twice, once from the sample
            // and once from the appended segments.
            var validator = Validated(UnitTests.GuideSamples.Professional837,
                new[] { "LX", "2" }, new[] { "SV1", "HC:99212", "50", "UN", "1", "", "", "1" });
            var navigator = Navigator(style);
            using (Host.Show(navigator))
            {
                navigator.validator = validator;

                // Each repetition must be its own 2400 node that starts with LX and holds exactly
                // one SV1, in both styles.
                var serviceLines = All(Root(navigator).Nodes).Where(n => n.Text.StartsWith("[Loop: 2400]")).ToList();
                Assert.Equal(new[] { "[LX] Service Line Number", "[LX] Service Line Number" }, serviceLines.Select(n => n.Nodes[0].Text));
                Assert.All(serviceLines, n => Assert.Single(n.Nodes.Cast<TreeNode>(), s => s.Text.StartsWith("[SV1]")));
            }
        }

        [Fact]
        public void Hierarchical_LabelsAnEnrollmentByItsSubscriberAndPutsATraceUnderItsLevel()
        {
            var navigator = Navigator(NavigatorType.Hierarchical);
            using (Host.Show(navigator))
            {
                // The same navigator is loaded with two documents in turn, an 834 and then a 270.
                navigator.validator = Validated(UnitTests.GuideSamples.Enrollment834);

                var enrollment = All(Root(navigator).Nodes).Single(n => n.Text.StartsWith("[INS]"));
                Assert.Equal("[INS] Enrollment 1, Subscriber ID = 123456789", enrollment.Text);
                // The INS node carries the subscriber id in its label and is tagged as a segment
                // node.
                Assert.Equal(NodeType.Segment, Assert.IsType<NodeTagWrapper>(enrollment.Tag).NodeType);

                navigator.validator = Validated(UnitTests.GuideSamples.EligibilityRequest270);

                var trace = All(Root(navigator).Nodes).Single(n => n.Text.StartsWith("[TRN]"));
                // The TRN node's parent is tagged with a standard-and-segment pair; element 3 of
                // that segment is "22", which pins the level the trace was placed under.
                Assert.Equal("22", ((KeyValuePair<DaldeLio.SegmentStandard, DaldeLio.Segment>)trace.Parent.ToNodeTagWrapper().NodeTag).Value[3]);
            }
        }

        [Fact]
        public void ToggleNavigation_RebuildsTheTreeInTheOtherStyle()
        {
            var navigator = Navigator(NavigatorType.Flat);
            using (Host.Show(navigator))
            {
                navigator.validator = claims.Validator;

                // The method and the button both flip the style and rebuild: GS is a child of ISA
                // in hierarchical style and the root's second child in flat style.
                navigator.ToggleNavigation();
                Assert.Equal(NavigatorType.Hierarchical, navigator.NavigationStyle);
                Assert.Equal("[GS] Functional Group (1)", Root(navigator).Nodes[0].Nodes[0].Text);

                ((Button)navigator.Controls.Find("toggleNavigationBtn", true)[0]).PerformClick();
                Assert.Equal(NavigatorType.Flat, navigator.NavigationStyle);
                Assert.Equal("[GS] Functional Group (1)", Root(navigator).Nodes[1].Text);
            }
        }

        [Fact]
        public void DisplayFlags_LeaveOutSegmentsInLoopsAndErrors()
        {
            var navigator = Navigator(NavigatorType.Flat);
            using (Host.Show(navigator))
            {
                // Both flags are set before the validator is assigned; afterwards loop nodes must
                // hold only loops and no error node may appear anywhere.
                navigator.DisplaySegments = false;
                navigator.DisplayValidationErrors = false;
                navigator.validator = claims.Validator;

                var loops = All(Root(navigator).Nodes).Where(n => n.ToNodeTagWrapper().NodeType == NodeType.Loop).ToList();
                Assert.Contains(loops, n => n.Text == "[Loop: 2300] Claim Information");
                Assert.All(loops, loop => Assert.All(loop.Nodes.Cast<TreeNode>(), n => Assert.Equal(NodeType.Loop, n.ToNodeTagWrapper().NodeType)));
                Assert.DoesNotContain(All(Root(navigator).Nodes), n => n.ToNodeTagWrapper().NodeType == NodeType.Error);
            }
        }

        [Fact]
        public void DisplayFlags_WithLoopsHiddenListTheSegmentsOfLoopsUnderTheRoot()
        {
            var navigator = Navigator(NavigatorType.Flat);
            using (Host.Show(navigator))
            {
                // With loops hidden no loop node appears and their segments are listed under the
                // root, so the claim and both service-line SV1 segments are top-level.
                navigator.DisplayLoops = false;
                navigator.validator = claims.Validator;

                var top = Texts(Root(navigator).Nodes);
                Assert.DoesNotContain(All(Root(navigator).Nodes), n => n.ToNodeTagWrapper().NodeType == NodeType.Loop);
                Assert.Contains("[CLM] Claim 2, ID = CLM002", top);
                Assert.Equal(2, top.Count(t => t.StartsWith("[SV1]")));
            }
        }

        [Fact]
        public void CollapseLevel_ExpandsThatManyLevelsAndSetsTheSlider()
        {
            var navigator = Navigator(NavigatorType.Flat);
            // Set before the window is shown; level 1 expands the root only and moves the slider
            // to 1.
            navigator.FlatCollapseLevel = 1;
            using (Host.Show(navigator))
            {
                navigator.validator = claims.Validator;

                var root = Root(navigator);
                Assert.True(root.IsExpanded);
                Assert.DoesNotContain(root.Nodes.Cast<TreeNode>(), n => n.IsExpanded);
                Assert.Equal(1, ((TrackBar)navigator.Controls.Find("trackBar1", true)[0]).Value);
            }
        }

        [Fact]
        public void HidingBothBottomControls_GivesTheTreeTheWholeControl()
        {
            var navigator = Navigator(NavigatorType.Flat);
            using (Host.Show(navigator))
            {
                // The button toggle is called once from the control's default state; with both
                // bottom controls hidden the tree must fill the client rectangle, and bringing the
                // track bar back must shrink it.
                navigator.ShowCollapseLevelTrackBar = false;
                navigator.ToggleNavigationBtnVisibility();

                Assert.Equal(navigator.ClientRectangle, TreeOf(navigator).Bounds);
                navigator.ToggleTrackBarVisibility();
                Assert.True(navigator.ShowCollapseLevelTrackBar);
                Assert.True(TreeOf(navigator).Height < navigator.ClientSize.Height);
            }
        }

        [Fact]
        public void GoToNodeAtLine_SelectsTheSegmentRaisesTheEventsAndFillsTheInformationPanel()
        {
            var navigator = Navigator(NavigatorType.Flat);
            var information = new InformationPanel { Dock = DockStyle.Right };
            navigator.InformationPanel = information;
            using (Host.Show(navigator, information))
            {
                navigator.validator = claims.Validator;
                TreeNode changed = null;
                var line = 0;
                // Handlers are attached after the validator, so only selections made from here on
                // are recorded.
                navigator.OnNodeChange += n => changed = n;
                navigator.OnNodeChangeGetLineNumber += l => line = l;
                var claim = claims.SecondClaim;

                // Going to the claim's line selects its node, raises both events with that node
                // and line, fills the segment panel with the claim's standard, and shows loop
                // 2300.
                navigator.GoToNodeAtLine(claim.LineNumber);

                Assert.Equal("[CLM] Claim 2, ID = CLM002", TreeOf(navigator).SelectedNode.Text);
                Assert.Same(TreeOf(navigator).SelectedNode, changed);
                Assert.Equal(claim.LineNumber, line);
                Assert.Equal(claim.Line(), changed.ToNodeTagWrapper().Line);
                Assert.Same(claim.SegmentStandard, information.segmentPanel.Segment);
                Assert.Equal("2300", information.loopPanel.Loop.ID);

                // Selecting the parent loop node clears the segment panel and makes the loop panel
                // the first control in panel1.
                TreeOf(navigator).SelectedNode = changed.Parent;
                Assert.Null(information.segmentPanel.Segment);
                Assert.Same(information.loopPanel, information.Controls.Find("panel1", true)[0].Controls[0]);
            }
        }

        [Fact]
        public void ErrorsPanel_GetsTheValidatorFromTheNavigatorAndFollowsTheSelectedRow()
        {
            var navigator = Navigator(NavigatorType.Flat);
            var errors = new ErrorsDataGridViewPanel { Dock = DockStyle.Bottom };
            navigator.ErrorsDataGridViewPanel = errors;
            var lines = new List<int?>();
            // Attached before showing and before the validator, so the row selected when the grid
            // first fills is recorded too.
            errors.CurrentLineNumberChanged += (s, l) => lines.Add(l);
            using (Host.Show(navigator, errors))
            {
                navigator.validator = claims.Validator;
                // Lets pending window messages run so the grid's load and selection handling
                // finish before it is read.
                Application.DoEvents();

                var grid = errors.Controls.OfType<DataGridView>().Single();
                Assert.Equal(new[] { "LineNumber", "SegmentId", "SegmentName", "ElementId", "ElementName", "LoopId", "LoopName", "ErrorMessage" },
                    grid.Columns.Cast<DataGridViewColumn>().Select(c => c.Name));
                Assert.Equal(claims.Validator.Errors.Count(), grid.RowCount);
                // The DTP row is the fixture's field error, element DTP02 in loop 2400; the CLM
                // row is the segment error, so its ElementId is empty.
                var date = grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells["SegmentId"].Value == "DTP");
                Assert.Equal("DTP02", date.Cells["ElementId"].Value);
                Assert.Equal("Date Time Period Format Qualifier", date.Cells["ElementName"].Value);
                Assert.Equal("2400", date.Cells["LoopId"].Value);
                var claim = grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells["SegmentId"].Value == "CLM");
                Assert.Equal("", claim.Cells["ElementId"].Value);
                // Filling the grid reported the first row's line number once and nothing else.
                Assert.Equal(new int?[] { (int)grid.Rows[0].Cells["LineNumber"].Value }, lines);

                // Moving the current cell to the CLM row reports the second claim's line.
                grid.CurrentCell = claim.Cells[0];
                Assert.Equal(claims.SecondClaim.LineNumber, lines.Last());
            }
        }

        [Fact]
        public void AddSpacerIfNeeded_AddsOneNewSpacerPerBoundaryLevel()
        {
            var tree = new TreeView { Dock = DockStyle.Fill };
            using (Host.Show(tree))
            {
                StructureGeneratorHelper.AddSpacerIfNeeded(tree.Nodes, new TreeNode("[SE] x"), new TreeNode("[ST] x"));
                StructureGeneratorHelper.AddSpacerIfNeeded(tree.Nodes, new TreeNode("[GE] x"), new TreeNode("[GS] x"));
                StructureGeneratorHelper.AddSpacerIfNeeded(tree.Nodes, new TreeNode("[IEA] x"), new TreeNode("[ISA] x"));
                StructureGeneratorHelper.AddSpacerIfNeeded(tree.Nodes, new TreeNode("[ST] x"), new TreeNode("[SE] x"));

                // Distinct counts each node object once, so six separate spacer nodes were added
                // by four calls, meaning at least one call added more than one; the boundary nodes
                // passed in are not added themselves.
                Assert.Equal(6, tree.Nodes.Cast<TreeNode>().Distinct().Count());
                Assert.All(tree.Nodes.Cast<TreeNode>(), n => Assert.Equal(NodeType.Spacer, n.ToNodeTagWrapper().NodeType));
            }
        }
    }
}
