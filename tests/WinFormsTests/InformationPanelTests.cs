/*
 * Shows an InformationPanel in a real window and drives it with the second claim of the shared
 * fixture. A segment refresh puts the segment panel alone in panel1 listing its elements; the loop
 * button swaps in the loop panel listing the loop's parts; refreshing with no segment keeps the
 * loop panel even when the segment button is clicked.
 */
using System.Linq;
using System.Windows.Forms;
using IxreNix.AuroraWinFormsControlsLibrary.InformationPanelControl;
using Xunit;

namespace WinFormsTests
{
    public class InformationPanelTests : IClassFixture<FaultyClaims>
    {
        private readonly FaultyClaims claims;

        public InformationPanelTests(FaultyClaims claims) => this.claims = claims;

        /// <summary>
        /// Each detail panel is expected to hold exactly one ListView; Single throws otherwise.
        /// </summary>
        private static ListView ListOf(Control panel) => panel.Controls.OfType<ListView>().Single();

        [Fact]
        public void RefreshDisplay_ShowsTheSegmentOverItsLoopAndTheButtonsSwitchBetweenThem()
        {
            var claim = claims.SecondClaim.SegmentStandard;
            var information = new InformationPanel { Dock = DockStyle.Fill };
            using (Host.Show(information))
            {
                var panel1 = information.Controls.Find("panel1", true)[0];

                information.RefreshDisplay(claim.ParentLoop, claim);
                Assert.Same(information.segmentPanel, panel1.Controls.Cast<Control>().Single());
                var elements = ListOf(information.segmentPanel).Items.Cast<ListViewItem>().ToList();
                // The first element row starts with its reference, CLM01, and its name; composite
                // parts such as CLM05-1 get rows of their own.
                Assert.Equal(new[] { "CLM01", "Claim Submitter's Identifier" }, elements[0].SubItems.Cast<ListViewItem.ListViewSubItem>().Take(2).Select(s => s.Text));
                Assert.Contains(elements, e => e.Text == "CLM05-1");

                ((Button)information.Controls.Find("loopBtn", true)[0]).PerformClick();
                Assert.Same(information.loopPanel, panel1.Controls.Cast<Control>().Single());
                // Column 1 of each loop row holds the part's id: the first is the CLM segment, and
                // nested 2400 loops are listed too.
                var parts = ListOf(information.loopPanel).Items.Cast<ListViewItem>().Select(i => i.SubItems[1].Text).ToList();
                Assert.Equal("CLM", parts[0]);
                Assert.Contains("2400", parts);

                information.RefreshDisplay(claim.ParentLoop, null);
                ((Button)information.Controls.Find("segmentBtn", true)[0]).PerformClick();
                Assert.Same(information.loopPanel, panel1.Controls.Cast<Control>().Single());
            }
        }
    }
}
