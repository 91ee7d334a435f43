/*
 * Exercises FileSummary, the segment-rule editor control, ObjectInspector and TreeViewHelper, in
 * real windows where a control is involved. FileSummary is checked for totals over two
 * interchanges and for copying its shown labels after the list is emptied; the rule editor for
 * writing textbox and grid edits back into a default seed rule; the inspector for its text dump;
 * and the helper for expanding ancestors before selecting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DaldeLio;
using IxreNix.Deidentifier;
using IxreNix.Deidentifier.Configuration;
using IxreNix.AuroraWinFormsControlsLibrary;
using IxreNix.AuroraWinFormsControlsLibrary.FileSummaryControl;
using UnitTests;
using Xunit;

namespace WinFormsTests
{
    public class OtherControlsTests
    {
        [Fact]
        public void FileSummary_ShowsTotalsAndControlNumbersOfTwoInterchanges()
        {
            var sample = GuideSamples.Professional837;
            var first = sample.Build();
            // Building the set twice gives one interchange with two transaction sets, so with the
            // first interchange's one there are three, all numbered 0001.
            var second = EdiBuilder.Build(sample.Gs01, sample.Gs08, sample.Set, sample.Set);
            var summary = new FileSummary { Dock = DockStyle.Fill };
            using (Host.Show(summary))
            {
                summary.interchanges = new List<Interchange> { first, second };

                // Label texts are joined with "|", so a caption and its value show up as
                // neighbours, for example "Interchanges Count: |2|".
                var text = string.Join("|", summary.Controls.Find("panel1", true)[0].Controls.OfType<Label>().Select(l => l.Text));
                Assert.Contains("File Name: |built.edi|", text);
                // The segment count is the sum over both interchanges.
                Assert.Contains("Segments Count: |" + (first.Segments.Count + second.Segments.Count) + "|", text);
                Assert.Contains("Version: |005010X222A1|", text);
                Assert.Contains("Interchanges Count: |2|", text);
                Assert.Contains("Transaction sets Count: |3|", text);
                Assert.Contains("Transaction sets Control Numbers: |0001|0001|0001", text);
                Assert.True(summary.Controls.Find("copyBtn", true)[0].Visible);
            }
        }

        [Fact]
        public void FileSummary_CopyAfterTheListIsEmptied_CopiesTheShownLabels()
        {
            var summary = new FileSummary { Dock = DockStyle.Fill };
            using (var form = Host.Show(summary))
            using (var closer = new Timer { Interval = 100, Enabled = true })
            {
                summary.interchanges = new List<Interchange> { GuideSamples.Professional837.Build() };
                // The list is emptied after a load; the copy that follows is expected to carry the
                // labels still shown, with the first interchange's file name.
                summary.interchanges = new List<Interchange>();
                // Closes the "copied" message box, which runs its own message loop.
                closer.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f != form).ToList().ForEach(f => f.Close());

                ((Button)summary.Controls.Find("copyBtn", true)[0]).PerformClick();

                // The clipboard joins caption and value with a space instead of keeping them as
                // separate labels.
                Assert.StartsWith("File Name: built.edi", Clipboard.GetText());
            }
        }

        [Fact]
        public void RuleControl_ShowsTheFirstSeedRuleAndWritesEditsIntoIt()
        {
            // The first default seed rule is an NM1 rule, which the textbox check relies on.
            var rule = DefaultSeedProvider.LoadDefaultRules().First();
            var control = new DeIdentifierSegmentRuleControl { Dock = DockStyle.Fill };
            using (Host.Show(control))
            {
                control.SegmentRule = rule;
                var segmentId = (TextBox)control.Controls.Find("textBox1", true)[0];
                var targets = (DataGridView)control.Controls.Find("TargetElementRuleDgv", true)[0];
                var changes = 0;
                control.RuleChanged += (s, e) => changes++;

                Assert.Equal("NM1", segmentId.Text);
                // Minus one for each grid's blank row for adding new entries.
                Assert.Equal(rule.Criteria.Count, ((DataGridView)control.Controls.Find("CriteriaDgv", true)[0]).Rows.Count - 1);
                Assert.Equal(rule.Targets.Count, targets.Rows.Count - 1);

                segmentId.Text = "NM2";
                // Switching a target to a random list and naming a list makes the rule store that
                // list's values, checked by one expected entry.
                targets.Rows[0].Cells["ReplacementType"].Value = ReplacementType.RandomFromList;
                targets.Rows[0].Cells["ValuesList"].Value = "person.last_names";
                // Lets the grid and textbox change events run before the rule is read.
                Application.DoEvents();

                Assert.Equal("NM2", rule.SegmentId);
                Assert.True(changes > 0);
                Assert.Equal(ReplacementType.RandomFromList, rule.Targets[0].Replacement.Type);
                Assert.Contains("SMITH", rule.Targets[0].Replacement.Values);
                // Which value cell is editable follows the replacement type: the list cell opens
                // and the fixed value locks.
                Assert.False(targets.Rows[0].Cells["ValuesList"].ReadOnly);
                Assert.True(targets.Rows[0].Cells["FixedValue"].ReadOnly);
            }
        }

        [Fact]
        public void ObjectInspector_ListsTypePropertiesFieldsAndMethods()
        {
            // The dump has a type line, indented properties with their type in parentheses, and a
            // methods section.
            var text = ObjectInspector.InspectObject(new Uri("http://example/"));

            Assert.Contains("Type: System.Uri", text);
            Assert.Contains("  AbsolutePath (String): /", text);
            Assert.Contains("Methods:", text);
            // A null object gives a fixed message instead of a dump.
            Assert.Equal("Object is null.", ObjectInspector.InspectObject(null));
        }

        [Fact]
        public void TreeViewHelper_GoToNode_ExpandsParentsAndSelects()
        {
            var tree = new TreeView { Dock = DockStyle.Fill };
            var leaf = new TreeNode("leaf");
            var middle = new TreeNode("middle", new[] { leaf });
            tree.Nodes.Add(new TreeNode("root", new[] { middle }));
            using (Host.Show(tree))
            {
                // GoToNode expands every ancestor of the leaf, not only its parent, before
                // selecting it.
                TreeViewHelper.GoToNode(tree, leaf);

                Assert.True(middle.IsExpanded);
                Assert.True(middle.Parent.IsExpanded);
                Assert.Same(leaf, tree.SelectedNode);
            }
        }
    }
}
